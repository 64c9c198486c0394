using System;

namespace ModuleManagement.Commands
{
    /// <summary>
    /// This class serves as a container for commands used by Genotyping
    /// </summary>
    public class GenotypingCommand
    {
        #region GUID

        /// <summary>
        /// View identifier in GUID string form; a module that registers or looks up this view must
        /// use exactly this text, so changing it breaks that match.
        /// </summary>
        public const string GUID_TableView = "B1F99B22-CCEE-49f5-931B-997EB9753895";
        /// <summary>
        /// This value is identical to MeltingCurveCommand.GUID_CallMapViewer, so both classes name
        /// the same call map view. Change both together or neither, or the two modules stop
        /// resolving to one view.
        /// </summary>
        public const string GUID_CallMapView = "B798A569-A217-410b-B7E2-460DAAA3ABCD";

        /// <summary>
        /// Identifier for the genotyping analysis task, kept in the same GUID string form as the
        /// view identifiers above.
        /// </summary>
        public const string GUID_AnalysisTask = "9F6101F7-4C47-4e28-87E8-0E27992DBEFD";
        #endregion

        #region Command Strings
        // RunTaskMgr Commands
        public const string CMD_NeedBackgroundWalker = "RUN_TASK::NeedBackgroundWorker";
        /// <summary>
        /// Shares the "RUN_TASK::" prefix with the threshold and baseline run commands further
        /// down. The full string is the key, so each value under this prefix must stay unique.
        /// </summary>
        public const string CMD_NeedToPerformAnalysis = "RUN_TASK::NeedToPerformAnalysis";
        /// <summary>
        /// A query about the current data state, unlike the RUN_TASK keys further down that start a
        /// calculation.
        /// </summary>
        public const string CMD_IsDataProcessed = "RUN_TASK::IsDataProcessed";
        /// <summary>
        /// Pairs with CMD_IsDataProcessed. Each is its own key, so a handler has to answer both.
        /// </summary>
        public const string CMD_CanDataBeProcessed = "RUN_TASK::CanDataBeProcessed";

        // FileManager commands

        /// <summary>
        /// This command retrieves an array which contains the labels used for the
        /// summary table
        /// </summary>
        public const string CMD_GetSummaryTableHeaders = "SUMMARY_TABLE_HEADERS";
        /// <summary>
        /// This command retrieves Sample ID
        /// </summary>
        public const string CMD_GetSummary2Tag = "SAMPLE";

        /// <summary>
        /// This command retrieves one of the corner coordinates of the rectangle
        /// which encompases the chip run reading in the X-Y plane.  The
        /// top left corner in this case.
        /// </summary>
        public const string CMD_GetCornerTopLeft = "CORNER::TOP_LEFT";

        /// <summary>
        /// This command retrieves one of the corner coordinates of the rectangle
        /// which encompases the chip run reading in the X-Y plane.  The
        /// top right corner in this case.
        /// </summary>
        public const string CMD_GetCornerTopRight = "CORNER::TOP_RIGHT";

        /// <summary>
        /// This command retrieves one of the corner coordinates of the rectangle
        /// which encompases the chip run reading in the X-Y plane.  The
        /// bottom left corner in this case.
        /// </summary>
        public const string CMD_GetCornerBottomLeft = "CORNER::BOTTOM_LEFT";

        /// <summary>
        /// This command retrieves one of the corner coordinates of the rectangle
        /// which encompases the chip run reading in the X-Y plane.  The
        /// bottom right corner in this case.
        /// </summary>
        public const string CMD_GetCornerBottomRight = "CORNER::BOTTOM_RIGHT";

        /// <summary>
        /// This command retrieves the first reference image from the unprocessed
        /// tiff associated with the current chip run.
        /// </summary>
        public const string CMD_GetFirstReferenceImage = "UNPROCESSED_TIFF";

        /// <summary>
        /// This command returns the protocol object that is bound to a specific chip run
        /// </summary>
        public const string CMD_GetProtocolObject = "ModelProtocol";

        /// <summary>
        /// This command returns the chip run file/chip run object that is bound to a specific chip run
        /// </summary>
        public const string CMD_GetChipRunObject = "ChipRun Object";

        /// <summary>
        /// This command returns the file/framework object that is bound to a specific chip run
        /// </summary>
        public const string CMD_GetFrameWorkObject = "Framework Object";


        /// <summary>
        /// This command returns Table Headers
        /// </summary>
        public const string CMD_GetTableHeaders = "TABLE_HEADERS";

        /// <summary>
        /// This command returns the Graph Headers
        /// </summary>
        public const string CMD_GetGraphHeaders = "GRAPH_HEADERS";

        /// <summary>
        /// This command returns the Graph Banner
        /// </summary>
        public const string CMD_GetGraphBanner = "GRAPH_BANNER";

        /// <summary>
        /// This command retrieves an array which contains the names of the
        /// probes used for this chip run.  For example EvaGreen, FAM, ROX, etc.
        /// </summary>
        public const string CMD_GetProbeTypeNames = "ProbeTypeNames";



        /// <summary>
        /// This command returns the entire set of samples and their locations on the
        /// chip run.
        /// </summary>
        public const string CMD_GetAllData = "DATA::ALL";

        /// <summary>
        /// Block-level counterpart of CMD_GetAllData ("DATA::ALL"), in the same "DATA::" family.
        /// Pairs with CMD_GetBlockSize and CMD_GetBlockGridLocations for block layouts.
        /// </summary>
        public const string CMD_GetBlockData = "DATA::BLOCK";

        /// <summary>
        /// This command returns the entire set of samples and their locations on the
        /// chip run, but has some samples summarized.
        /// </summary>
        public const string CMD_GetSummaryData = "DATA::SUMMARY";

        /// <summary>
        /// This command returns the complete set of SNP Calls (including NTC, NAC)
        /// </summary>
        public const string CMD_GetFinalSNPCalls = "DATA::FINAL CALLS";

        /// <summary>
        /// This command returns the complete set of cluster confidence values
        /// </summary>
        public const string CMD_GetClusterConfidenceValues = "DATA::CLUSTER CONFIDENCE";

        /// <summary>
        /// This command returns an array of string which contains the various attribute names 
        /// that are used for attribute viewing
        /// </summary>
        public const string CMD_GetAttributeNodes = "GET_ATTRIBUTE_NODES";

        /// <summary>
        /// This command is used to get information about the sample plate mapping to a chip run.
        /// It returns a List of string array, as long as there are machine reads, with the index to the
        /// container (chambers, wells or samples)
        /// </summary>
        public const string CMD_GetSampleMapping = "Sample Plate To Chip Mapping";

        /// <summary>
        /// This command is used to get information about the reagent plate mapping to a chip run.
        /// This is essentially a copy of CMD_GetSampleMapping except for reagents
        /// </summary>
        public const string CMD_GetReagentMapping = "Reagent Plate To Chip Mapping";

        /// <summary>
        /// This command is used to retrieve heat map layout information
        /// </summary>
        public const string CMD_GetHeatMapLayoutInfo = "HeatMap Layout Info";

        /// <summary>
        /// This command is used to reset curve colors
        /// </summary>
        public const string CMD_ResetCurveColors = "Reset Curve Colors";

        /// <summary>
        /// This command is used to retrieve heat map layout methods.
        /// </summary>
        public const string CMD_GetHeatMapLayoutMethods = "HeatMap Layout Methods";

        /// <summary>
        /// This command is used to retrieve whether the chip run file is read only for deleting samples
        /// </summary>
        public const string CMD_GetChipRunFileReadOnlyStatus = "Is Chip Run File Read Only";

        /// <summary>
        /// This command is used to retrieve whether the genotyping call can be changed
        /// </summary>
        public const string CMD_CanChangeCall = "Can Call Be Changed";

        /// <summary>
        /// This command is used to retrieve the number of sample keys for the selected SNP in genotyping
        /// </summary>
        public const string CMD_GetSNPKeyStringLength = "Get SNP Key String Length";

        /// <summary>
        /// This command is used to retrieve the adpater corresponding to the assay database for genotyping
        /// </summary>
        public const string CMD_GetAssayDatabaseAdaptor = "Get Assay Database Adaptor";

        /// <summary>
        /// This command is used to create the assay database adaptor for genotyping
        /// </summary>
        public const string CMD_CreateAssayDatabaseAdaptor = "Create Assay Database Adaptor";

        /// <summary>
        /// This command is used to retrieve the number of clusters label assay with chip run information by assay name
        /// </summary>
        public const string CMD_GetClusterWithChipRunInfoByAssayName = "Get Cluster With ChipRun Info By Assay Name";

        /// <summary>
        /// This command is used to retrieve whether the number of clusters labeled assay with chip run information by assay name
        /// </summary>
        public const string CMD_GetIsChipRunContainsAssayClassifiers = "Get Is Chip Run Contains Assay Classifiers";

        /// <summary>
        /// This command is used to retrieve whether the chip run file contains the adaptive assay evidence for adding result to database
        /// </summary>
        public const string CMD_GetIsChipRunContainsAdaptiveAssayClassifiers = "Get Is Chip Run Contains Adaptive Assay Classifiers";

        /// <summary>
        /// This command is used to retrieve the database usage state from assay classifier
        /// </summary>
        public const string CMD_GetUseDatabaseFromAssayClassifier = "Get Use Database From Assay Classifiers";

        /// <summary>
        /// This command is used to convert sample mode experiment to chip run for analysis
        /// </summary>
        public const string CMD_ConvertToMoreSampleChipRun = "Convert To More Sample Chip Run";

        /// <summary>
        /// This command is used to retrieve the keys for samples having control type
        /// </summary>
        public const string CMD_GetControlKeys = "Get Keys of Samples with Control Type";

        /// <summary>
        /// This command is used to check whether samples with control type exist
        /// </summary>
        public const string CMD_HasControls = "Samples has Control Type";

        /// <summary>
        /// This command is used to retrieve the keys for sample id/name of selected sample key across assays
        /// </summary>
        public const string CMD_GetKeysForSelectedSampleKey = "Get keys across assays for selected sample key from an assasy";

        /// <summary>
        /// This command is used to retrieve the length of SNP key strings
        /// </summary>
        public const string CMD_GetSNPIDNumberOfDigits = "Get SNP ID Number Of Digits";

        /// <summary>
        /// This command is used to check whether the assay name contains pan framework data
        /// </summary>
        public const string CMD_GetIsPanelFrameworkDataExists = "Get is panel framework data exists";

        //Analysis commands
        /// <summary>
        /// This command is used to get the reason xaml for calculatecurvedata 
        /// </summary>
        public const string CMD_ShowAnalysisMessageIfNeeded = "SHOW_ANALYSIS_MESSAGE_IF_NEEDED";

        /// <summary>
        /// This command is used to reset the flag to NONE for calculatecurve data 
        /// </summary>
        public const string CMD_ResetAnalysisFlag = "RESET_ANALYSIS_FLAG";

        /// <summary>
        /// This command is used to set the flag that the sample name is modified for calculatecurvedata
        /// </summary>
        public const string CMD_SetSampleContentModifiedForAnalysis = "Sample Content Modified For Analysis";

        /// <summary>
        /// This command is used to set the flag that the reagent name is modified for calculatecurvedata
        /// </summary>
        public const string CMD_SetReagentContentModifiedForAnalysis = "Reagent Content Modified For Analysis";

        /// <summary>
        /// This command sets one of the corner coordinates of the rectangle
        /// which encompases the chip run reading in the X-Y plane.  The
        /// top left corner in this case.
        /// </summary>
        public const string CMD_SetCornerTopLef = "CORNER::TOP_LEFT";

        /// <summary>
        ///This command sets one of the corner coordinates of the rectangle
        ///which encompases the chip run reading in the X-Y plane.  The
        ///top right corner in this case.
        /// </summary>
        public const string CMD_SetCornerTopRight = "CORNER::TOP_RIGHT";

        /// <summary>
        /// This command sets one of the corner coordinates of the rectangle
        /// which encompases the chip run reading in the X-Y plane.  The
        /// bottom left corner in this case.
        /// </summary>
        public const string CMD_SetCornerBottomLef = "CORNER::BOTTOM_LEFT";

        /// <summary>
        /// This command sets one of the corner coordinates of the rectangle
        /// which encompases the chip run reading in the X-Y plane.  The
        /// bottom right corner in this case.
        /// </summary>
        public const string CMD_SetCornerBottomRight = "CORNER::BOTTOM_RIGHT";

        /// <summary>
        /// This command updates sample information through rpc
        /// </summary>
        public const string CMD_UpdateSampleInfo = "UPDATA_SAMPLE_INFO";

        /// <summary>
        /// This command updates reagent information through rpc
        /// </summary>
        public const string CMD_UpdateReagentInfo = "UPDATA_REAGENT_INFO";

        /// <summary>
        /// This command sets the data for presentation through rpc and this triggers the recalculate in UI
        /// </summary>
        public const string CMD_SetDataPresentation = "DATA_PRESENTATION";

        // this section is the SNPCT command for a new Genotype CT function.

        /// <summary>
        /// This command runs the genotyping curve data task with automatic threshold setting
        /// </summary>
        public const string CMD_RunCtThresholdGlobal_Auto = "RUN_TASK::AUTO_GLOBAL";

        /// <summary>
        /// This command runs the genotyping curve data task with automatic threshold setting per detector
        /// </summary>
        public const string CMD_RunCtThresholdDetector_Auto = "RUN_TASK::AUTO_DETECTOR";

        /// <summary>
        /// This command runs the genotyping curve data task with manual threshold setting
        /// </summary>
        public const string CMD_RunCtThresholdGlobal_Manual = "RUN_TASK::MANUAL_GLOBAL";

        /// <summary>
        /// This command runs the genotyping curve data task with manual threshold setting per detector
        /// </summary>
        public const string CMD_RunCtThresholdDetector_Manual = "RUN_TASK::MANUAL_DETECTOR";

        // RunCtThreshold
        /// <summary>
        /// This command runs the genotyping curve data task to default value
        /// </summary>
        public const string CMD_RunCtThreshold_Default = "RUN_TASK::DEFAULT";

        /// <summary>
        /// This command runs the genotyping curve data task with baseline removal
        /// </summary>
        public const string CMD_RunBaselineRemoval = "RUN_TASK::RUN_BASELINE_REMOVAL";


        /// <summary>
        /// This command set the task parameters which can be the initial input or invalid results stored in file, 
        /// and update the clustering task after calculations
        /// </summary>
        public const string CMD_UpdateTask = "UPDATETASK";

        /// <summary>
        /// This command sets the manual SNP Calls through rpc
        /// </summary>
        public const string CMD_SetManualSNPCalls = "DATA::MANUAL SNP CALLS";

        /// <summary>
        /// This command clears the manual SNP Calls through rpc for selected key
        /// </summary>
        public const string CMD_ClearManualSNPCalls = "DATA::CLEAR MANUAL SNP CALLS";

        /// <summary>
        /// This command clears all the manual SNP Calls through rpc
        /// </summary>
        public const string CMD_ClearAllManualSNPCalls = "DATA::CLEAR ALL MANUAL SNP CALLS";

        /// <summary>
        /// This command sets the cross talk coefficients through rpc
        /// </summary>
        public const string CMD_SetCrossTalkManualCoefficients = "PARAMETERS::CROSS TALK COEFF";

        /// <summary>
        /// This command sets the cycle index through rpc for genotyping to recalculate the single mode for application
        /// </summary>
        public const string CMD_SetSingleCycleIndex = "PARAMETERS::SINGLE CYCLE INDEX";

        /// <summary>
        /// This command sets Show/Hide invalid through rpc
        /// </summary>
        public const string CMD_SetShowHideInvalid = "DATA::SHOW_HIDE_INVALID";

        /// <summary>
        /// This command is used to this update the assay database through rpc
        /// </summary>
        public const string CMD_UpdateAssayDatabase = "Update Assay Database";

        /// <summary>
        /// This command is used to add the assay names with allele A fluorescence data exceeded outlier threshold to Adaptive Assay Database
        /// </summary>
        public const string CMD_AddAssayNamesToAdaptiveAssayDatabase = "Add Assay Names to Adaptive Assay Database";

        /// <summary>
        /// This command is used to set the backgroundworker instance through RPC for analysis in worker thread
        /// </summary>
        public const string CMD_SetBackgroundWorker = "Set Background Worker";

        /// <summary>
        /// This command is used to set the clear assay classifier update state through RPC
        /// </summary>
        public const string CMD_SetClearAssayClassifier = "Set Clear Assay Classifier";

        /// <summary>
        /// This command is used to set the Close Assay Database completion state through RPC
        /// </summary>
        public const string CMD_SetCloseAssayDatabase = "Set Close Assay Database";

        /// <summary>
        /// This command is used to check whether the chip run data can be added to the assay database
        /// </summary>
        public const string CMD_CanAddToDatabase = "Can Add Chip Run Data to Assay Database";

        /// <summary>
        /// This command is used to reset two ethnicity and unique to add results into database
        /// </summary>
        public const string CMD_SetEthnicityAndUniquenessDataTable = "Reset Ethnicity and Uniqueness Data Table";
        #endregion Command Strings

        #region Other commands for Data transfer
        /// <summary>
        /// This command is used to retrieve cluster data at a specified SNP
        /// </summary>
        public const string CMD_GetClusterDataSNPKMeans = "DATA::SNP_KMEANS";

        /// <summary>
        /// This command is used to retrieve cluster data at a specified SNP
        /// </summary>
        public const string CMD_GetClusterDataSNPDetails = "DATA::SNP_DETAILS";

        /// <summary>
        /// This command is used to determine the PCR cycle used for autocalling.
        /// </summary>
        public const string CMD_GetPCRCycleUsedForAnalysis = "DATA::SNP_ANALYSIS_CYCLE";

        /// <summary>
        /// This command is used to determine the confidence threshold used for cluster assignment.
        /// </summary>
        public const string CMD_GetConfidenceThreshold = "DATA::SNP_CONFIDENCE_THRESHOLD";

        /// <summary>
        /// This command is used to be able to map the Allele A and Allele B letters to
        /// the locations on ther chip run.
        /// </summary>
        public const string CMD_GetAllele1Label = "DATA::SNP_ALLELE1_LABEL";

        /// <summary>
        /// This command is used to be able to map the Allele A and Allele B letters to
        /// the locations on ther chip run.
        /// </summary>
        public const string CMD_GetAllele2Label = "DATA::SNP_ALLELE2_LABEL";

        /// <summary>
        /// This command is used to be able to map the Allele A and Allele B letters to
        /// the locations on ther chip run.
        /// </summary>
        public const string CMD_GetAllele1Color = "DATA::SNP_ALLELE1_COLOR";

        /// <summary>
        /// This command is used to be able to map the Allele A and Allele B letters to
        /// the locations on ther chip run.
        /// </summary>
        public const string CMD_GetAllele2Color = "DATA::SNP_ALLELE2_COLOR";

        /// <summary>
        /// This command retrieves the X axis label.
        /// </summary>
        public const string CMD_GetXAxisLabel = "DATA::X_AXIS_LABEL";

        /// <summary>
        /// This command is used to get the y-axis label for ScatterPlotViewer
        /// </summary>
        public const string CMD_GetYAxisLabel = "DATA::Y_AXIS_LABEL";

        /// <summary>
        /// This command retrieves the scatter plot title.
        /// </summary>
        public const string CMD_GetScatterPlotTitle = "DATA::SCATTER_PLOT_TITLE";

        /// <summary>
        /// This command retrieves the sample scatter plot title.
        /// </summary>
        public const string CMD_GetSampleScatterPlotTitle = "DATA::SAMPEL_SCATTER_PLOT_TITLE";


        /// <summary>
        /// This command retrieves the axis range.
        /// </summary>
        public const string CMD_GetAxisRange = "DATA::SCATTER_PLOT_AXIS_RANGE";

        /// <summary>
        ///  This command retrieves the axis range for SampleScatterPlotViewer
        /// </summary>
        public const string CMD_GetSampleAxisRange = "DATA::SAMPLE_SCATTER_PLOT_AXIS_RANGE";

        /// <summary>
        /// This command is issued to content controls in NewExperiment to determine if 
        /// the data is from a completed run and can be analyzed.
        /// </summary>
        public const string CMD_CanDataBeAnalyzed = "DATA::CAN_DATA_BE_ANALYZED";

        /// <summary>
        /// This command is to obtain hte type of normalization used for the data
        /// </summary>
        public const string CMD_GetNormalizationMethod = "DATA::NORMALIZATION METHOD";
        /// <summary>
        /// This command is to check whether the assay database exists
        /// </summary>
        public const string CMD_GetAssayDatabaseExists = "DATA::ASSAY_DATABASE_EXISTS";

        /// <summary>
        /// Get the Normalization Method List for reset value of Normalization Method- use by OptionsGenotyping
        /// </summary>
        public const string CMD_GetNormalizationMethodList = "DATA::NORMALIZATION METHOD LIST";

        /// <summary>
        /// Get the flag of Global NTC Normalization is checked
        /// </summary>
        public const string CMD_GetIsGlobalNTCNormalization = "Get Is Global NTC Normalization";

        /// <summary>
        /// This command is to check whether there is global NTC normalization data in parameter store
        /// </summary>
        public const string CMD_GetHasGlobalNTCNormalizationData = "Get Has Global NTC Normalization Data";

        /// <summary>
        /// Get the Global NTC parameter data - use by OptionsGenotyping
        /// </summary>
        public const string CMD_GetGlobalNTCFromParameterStore = "Get Global NTC From Parameter Store";


        /// <summary>
        /// This command is to obtain the sample scatter plot's x-axis label
        /// </summary>
        public const string CMD_GetSampleXAxisLabel = "DATA::SAMPLE_X_AXIS_LABEL";

        /// <summary>
        /// This command is to obtain the sample scatter plot's y-axis label
        /// </summary>
        public const string CMD_GetSampleYAxisLabel = "DATA::SAMPLE_Y_AXIS_LABEL";

        /// <summary>
        /// This command is to obtain the sample names for Hematology from detector keys
        /// </summary>
        public const string CMD_GetChamberKeysFromDetectorKey = "TRANSLATE_DETECTOR_KEYS";

        /// <summary>
        /// This command is to get the grid locations for the chamber layout
        /// </summary>
        public const string CMD_GetGridLocations = "Grid Locations";

        /// <summary>
        /// This command is to get the array of all target hits
        /// </summary>
        public const string CMD_GetTargetHits = "Target Hits";

        /// <summary>
        /// Gets the chamber size
        /// </summary>
        public const string CMD_GetChamberSize = "Chamber Size";

        /// <summary>
        /// Gets the block size
        /// </summary>
        public const string CMD_GetBlockSize = "Block Size";

        /// <summary>
        /// This command is to get the grid locations for the chamber layout for blocks
        /// </summary>
        public const string CMD_GetBlockGridLocations = "Block Grid Locations";

        /// <summary>
        /// This command is to get the graph banner data
        /// </summary>
        public const string CMD_GetGraphViewBannerData = "GRAPH_VIEW_BANNER_DATA";

        /// <summary>
        /// This command is to get genotyping data using SNP key
        /// </summary>
        public const string CMD_GetClusterDataSNPAt = "CLUSTER_DATA_SNP_AT";

        /// <summary>
        /// This command is to get genotyping data using Sample key
        /// </summary>
        public const string CMD_GetClusterDataSampleAt = "CLUSTER_DATA_SAMPLE_AT";

        /// <summary>
        /// This command is to get secondary header info
        /// </summary>
        public const string CMD_GetSecondaryTableHeader = "Get Secondary Table Header";

        /// <summary>
        /// This command is to get secondary table data
        /// </summary>
        public const string CMD_GetSecondaryTableData = "Get Secondary Table Data";

        /// <summary>
        /// This command is to get Covariance data using SNP key
        /// </summary>
        public const string CMD_GetCovarianceDataSNPAt = "COVARIANCE_DATA_SNP_AT";

        /// <summary>
        /// This command is to get array name from SNP key
        /// </summary>
        public const string CMD_GetArrayNameFromSNPKey = "Get Array Name From SNP Key";

        /// <summary>
        /// This command is to get reagent keys from container cell (column and row)
        /// </summary>
        public const string CMD_GetReagentKeysFromContainerCellColumnRow = "Get Reagent Keys From Container Column Row";

        /// <summary>
        /// This command is to get sample keys from container cell (column and row)
        /// </summary>
        public const string CMD_GetSampleKeysFromContainerCellColumnRow = "Get Sample Keys From Container Column Row";

        /// <summary>
        /// Gets the AutoScaleAxis steps for the Scatter Plot Chart
        /// </summary>
        public const string CMD_GetAutoScaleAxisSteps = "Get Auto Scale Axis Steps";

        /// <summary>
        /// This command is get the axis range of the clustering plot by ID
        /// </summary>
        public const string CMD_GetAxisRangeAt = "SCATTER_PLOT_AXIS_RANGE_BY_SNP";

        /// <summary>
        /// This command is get the axis range of the clustering plot by sample ID
        /// </summary>
        public const string CMD_GetSampleAxisRangeAt = "SCATTER_SAMPLE_PLOT_AXIS_RANGE_BY_SNP";

        /// <summary>
        /// This command is get the count of clusters using the type as 'allele'
        /// </summary>
        public const string CMD_GetNumberOfAlleleClusters = "Get Number Of Allele Clusters";

        /// <summary>
        /// MeltingCurveCommand.CMD_GetToolTip has the same "TOOL_TIP" value. A receiver that
        /// handles both modules cannot tell them apart by key alone.
        /// </summary>
        public const string CMD_GetToolTip = "TOOL_TIP";

        /// <summary>
        /// This command is to get genotyping QC flag data using SNP key
        /// </summary>
        public const string CMD_GetQCFlagDataSNPAt = "Get QC Panel Flagged Data SNP At";

        /// <summary>
        /// This command is to get genotyping QC flag data using Sample key
        /// </summary>
        public const string CMD_GetQCFlagDataSampleAt = "Get QC Panel Flagged Data Sample At";

        /// <summary>
        /// The string value does not repeat the member name, so a search by value will not find
        /// this constant under "Cycle". Keep the value in step with whatever handles it.
        /// </summary>
        public const string CMD_GetCycleTrajectoryDataSNPAt = "Get Cluster Center Trajectories At";

        /// <summary>
        /// Per-cycle form of CMD_GetClusterDataSNPAt ("CLUSTER_DATA_SNP_AT"). The "_CYCLE" suffix
        /// keeps the two keys distinct.
        /// </summary>
        public const string CMD_GetClusterDataSNPCycleAt = "CLUSTER_DATA_SNP_CYCLE_AT";

        /// <summary>
        /// Per-cycle form of CMD_GetCovarianceDataSNPAt. Keep it paired with
        /// CMD_GetClusterDataSNPCycleAt so cluster and covariance data are asked for at the same
        /// cycle.
        /// </summary>
        public const string CMD_GetCovarianceDataSNPCycleAt = "COVARIANCE_DATA_SNP_CYCLE_AT";
        #endregion others commands for data transfer

        #region Manual Quality
        /// <summary>
        /// The value is the bare word "DATA", with no "::" suffix. It is a different key from every
        /// "DATA::..." command only when keys are compared as whole strings.
        /// </summary>
        public const string CMD_SetManualQuality = "DATA";
        #endregion
    }
}

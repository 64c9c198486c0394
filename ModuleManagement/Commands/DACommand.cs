using System;
using System.Drawing;
namespace ModuleManagement.Commands
{
    #region Digital Array Gene Expression commands
    /// <summary>
    /// This class defines commands related to Digital Array Gene Expression
    /// </summary>
    public class DACommand
    {
        #region Common View GUIDs
        /// <summary>
        /// Defines GUID of Table View
        /// </summary>
        public const string GUID_TableView = "B1F99B22-CCEE-49f5-931B-997EB9753895";
        /// <summary>
        /// Defines GUID of Block Graphic View
        /// </summary>
        public const string GUID_BlockGraphicView = "6B2BDE01-0956-4444-A61C-1A7542FD68F7";
        /// <summary>
        /// Defines GUID of Heat Map View
        /// </summary>
        public const string GUID_HeatMapView = "154456CF-EE80-4d88-A1E1-BDBCFD301159";
        #endregion

        #region Analysis Views GUIDs
        /// <summary>
        /// Defines GUID For Analysis Task
        /// </summary>
        public const string GUID_AnalysisTask = "9F6101F7-4C47-4e28-87E8-0E27992DBEFD";
        #endregion

        #region Run Task CMD
        /// <summary>
        /// This Command is used to determine if a worker thread should run to perform analysis.
        /// </summary>
        public const string CMD_NeedBackgroundWalker = "RUN_TASK::NeedBackgroundWorker";
        /// <summary>
        /// This Command is used to initiate the analysis of chamberID from DP.
        /// </summary>
        public const string CMD_NeedToPerformAnalysis = "RUN_TASK::NeedToPerformAnalysis";
        /// <summary>
        /// This Command is to determine if the data has been processed.
        /// </summary>
        public const string CMD_IsDataProcessed = "RUN_TASK::IsDataProcessed";
        /// <summary>
        /// This Command is to determine if the data can be processed.
        /// </summary>
        public const string CMD_CanDataBeProcessed = "RUN_TASK::CanDataBeProcessed";
        #endregion

        #region Threshold CMD
        /// <summary>
        /// This Command is to Get Global Threshold.
        /// </summary>
        public const string CMD_GetThresholdGlobal = "CT_THRESHOLD::GLOBAL";
        /// <summary>
        /// This Command is to Get Threshold with Different Detectors.
        /// </summary>
        public const string CMD_GetThresholdDetectors = "CT_THRESHOLD::DETECTORS";
        #endregion

        #region Quality Threshold CMD
        /// <summary>
        /// This Command is to get quality threshold.
        /// </summary>
        public const string CMD_GetQualityThreshold = "QUALITY_THRESHOLD"; 
        #endregion

        #region Corner Calculation CMD
        /// <summary>
        /// TOP_LEFT corner of Chips
        /// </summary>
        public const string CMD_GetCornerTopLeft = "CORNER::TOP_LEFT";
        /// <summary>
        /// TOP_RIGHT corner of Chips
        /// </summary>
        public const string CMD_GetCornerTopRight = "CORNER::TOP_RIGHT";
        /// <summary>
        /// BOTTOM_LEFT corner of Chips
        /// </summary>
        public const string CMD_GetCornerBottomLeft = "CORNER::BOTTOM_LEFT";
        /// <summary>
        /// BOTTOM_RIGHT corner of Chips
        /// </summary>
        public const string CMD_GetCornerBottomRight = "CORNER::BOTTOM_RIGHT";
        #endregion


        #region Get First Reference Image
        /// <summary>
        /// This command requests the first reference image and returns if the file is available.
        /// </summary>
        public const string CMD_GetFirstReferenceImage = "UNPROCESSED_TIFF";
        #endregion

        #region Protocol CMD
        /// <summary>
        /// This Command is to get the protocol object.
        /// </summary>
        public const string CMD_GetProtocolObject = "ModelProtocol";
        #endregion

        #region Chip Run Command
        /// <summary>
        /// This Command is used to get the Chip Run Object.
        /// </summary>
        public const string CMD_GetChipRunObject = "ChipRun Object";
        #endregion

        #region Pelmemex Framework Object
        /// <summary>
        /// This Command is used to get the Pelmemex Framework Object.
        /// </summary>
        public const string CMD_GetFrameWorkObject = "Framework Object";
        #endregion

        #region Default Threshold Method
        /// <summary>
        /// This Command is used to get the default threshold central tendency method.
        /// </summary>
        public const string CMD_GetDefaultThresholdMethod = "CT_THRESHOLD_METHOD";
        #endregion

        #region Get Baseline Method
        /// <summary>
        /// This command is to get Baseline Method.
        /// </summary>
        public const string CMD_GetBaselineMethod = "Baseline_Method";
        #endregion

        #region Get Table Header
        /// <summary>
        /// This Comment is to get Table Header.
        /// </summary>
        public const string CMD_GetTableHeaders = "TABLE_HEADERS";
        #endregion

        #region Get Summary Table Header
        /// <summary>
        /// This Comment is to get Summary Table Headers.
        /// </summary>
        public const string CMD_GetSummaryTableHeaders = "SUMMARY_TABLE_HEADERS"; 
        #endregion

        #region Get Graph Header
        /// <summary>
        /// This Comment is to get Graph Headers.
        /// </summary>
        public const string CMD_GetGraphHeaders = "GRAPH_HEADERS";
        #endregion

        #region Get Graph Banner
        /// <summary>
        /// This Comment is to get Graph Banner.
        /// </summary>
        public const string CMD_GetGraphBanner = "GRAPH_BANNER";
        #endregion

        #region Tool Tip CMD
        /// <summary>
        /// This command is used to build new Tool Tip
        /// </summary>
        public const string CMD_GetToolTip = "TOOL_TIP";
        #endregion

        /// <summary>
        /// This must stay the same text as CommonCommand.CMD_GetProbeTypeNames and
        /// GECommand.CMD_GetProbeTypeNames, because one handler serves all three through the shared
        /// string.
        /// </summary>
        public const string CMD_GetProbeTypeNames = "ProbeTypeNames";

        #region Get Data CMD
        /// <summary>
        /// This Comment is to get All Data.
        /// </summary>
        public const string CMD_GetAllData = "DATA::ALL";
        /// <summary>
        /// This Comment is to get Block Data.
        /// </summary>
        public const string CMD_GetBlockData = "DATA::BLOCK";
        /// <summary>
        /// This Comment is to get Summary Data.
        /// </summary>
        public const string CMD_GetSummaryData = "DATA::SUMMARY";
        #endregion

        /// <summary>
        /// The value matches GECommand.CMD_GetAttributeNodes, where the sample attributes form the
        /// top nodes of the returned list and the detector attributes sit one level below. Keep the
        /// two strings equal so one handler answers both classes.
        /// </summary>
        public const string CMD_GetAttributeNodes = "GET_ATTRIBUTE_NODES";

        #region Get Sample Plate To Chip Mapping
        /// <summary>
        /// This Comment is to get Sample Plate To Chip Mapping.
        /// </summary>
        public const string CMD_GetSampleMapping = "Sample Plate To Chip Mapping";
        #endregion

        #region Get Reagent Plate To Chip Mapping
        /// <summary>
        /// This Comment is to get Reagent Plate To Chip Mapping.
        /// </summary>
        public const string CMD_GetReagentMapping = "Reagent Plate To Chip Mapping";
        #endregion

        #region Get HeatMap Layout Info
        /// <summary>
        /// This Comment is to get the HeatMap layout info.
        /// </summary>
        public const string CMD_GetHeatMapLayoutInfo = "HeatMap Layout Info";
        #endregion

        #region ResetCurveColors
        /// <summary>
        /// This command resets SampleDetector colors to default for currently selected view for 
        /// specified set of columns.
        /// </summary>
        public const string CMD_ResetCurveColors = "Reset Curve Colors";
        #endregion

        #region Get HeatMap Layout Methods
        /// <summary>
        /// This Comment is to get the HeatMap layout methods.
        /// </summary>
        public const string CMD_GetHeatMapLayoutMethods = "HeatMap Layout Methods"; 
        #endregion

        #region File I/O Operation
        /// <summary>
        /// This command is to determine if the chip run file is read only.
        /// </summary>
        public const string CMD_GetChipRunFileReadOnlyStatus = "Is Chip Run File Read Only";
        #endregion

        #region Run Analysis CMD
        /// <summary>
        /// This Command is sending the request to check whether using run rules or analysis rules.
        /// </summary>
        public const string CMD_ShowAnalysisMessageIfNeeded = "SHOW_ANALYSIS_MESSAGE_IF_NEEDED";

        /// <summary>
        /// This Command is sending the request to reset analysis flag.
        /// </summary>
        public const string CMD_ResetAnalysisFlag = "RESET_ANALYSIS_FLAG";
        #endregion

        #region Set SampleContent CMD
        /// <summary>
        /// This Comment is to set SampleContent Modified flag.
        /// </summary>
        public const string CMD_SetSampleContentModifiedForAnalysis = "Sample Content Modified For Analysis";
        #endregion

        #region Set ReagentContent CMD
        /// <summary>
        /// This Comment is to set ReagentContent Modified flag.
        /// </summary>
        public const string CMD_SetReagentContentModifiedForAnalysis = "Reagent Content Modified For Analysis";
        #endregion

        #region Set Manual Corner
        /// <summary>
        /// TOP_LEFT corner of Chips
        /// </summary>
        public const string CMD_SetCornerTopLef = "CORNER::TOP_LEFT";
        /// <summary>
        /// TOP_RIGHT corner of Chips
        /// </summary>
        public const string CMD_SetCornerTopRight = "CORNER::TOP_RIGHT";
        /// <summary>
        /// BOTTOM_LEFT corner of Chips
        /// </summary>
        public const string CMD_SetCornerBottomLef = "CORNER::BOTTOM_LEFT";
        /// <summary>
        /// BOTTOM_RIGHT corner of Chips
        /// </summary>
        public const string CMD_SetCornerBottomRight = "CORNER::BOTTOM_RIGHT";
        #endregion

        #region Update Sample Info CMD
        /// <summary>
        /// This command is to continue analysis when some attributed are changed.
        /// </summary>
        public const string CMD_UpdateSampleInfo = "UPDATA_SAMPLE_INFO";
        #endregion

        #region Update Reagent Info CMD
        /// <summary>
        /// This command is to continue analysis when some attributed are changed.
        /// </summary>
        public const string CMD_UpdateReagentInfo = "UPDATA_REAGENT_INFO";
        #endregion

        #region Set Data Presentation CMD
        /// <summary>
        /// This command is to set SNP or CNV or CNV ddCt
        /// </summary>
        public const string CMD_SetDataPresentation = "DATA_PRESENTATION";
        #endregion

        #region Run CtThreshold - Global - Auto
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with settings, Global & Auto.
        /// </summary>
        public const string CMD_RunCtThresholdGlobal_Auto = "RUN_TASK::AUTO_GLOBAL";
        #endregion

        #region Run CtThreshold - Panel - Auto
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with settings, Assay & Auto.
        /// </summary>
        public const string CMD_RunCtThresholdPanel_Auto = "RUN_TASK::AUTO_PANEL";
        #endregion

        #region Run CtThreshold - Global - Manual
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with settings, Global & Manual.
        /// </summary>
        public const string CMD_RunCtThresholdGlobal_Manual = "RUN_TASK::MANUAL_GLOBAL";
        #endregion

        #region Run CtThreshold - Panel - Manual
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with settings, Assay & Manual.
        /// </summary>
        public const string CMD_RunCtThresholdPanel_Manual = "RUN_TASK::MANUAL_PANEL";
        #endregion

        #region Run Ct Threshold - Default
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with default settings.
        /// </summary>
        public const string CMD_RunCtThreshold_Default = "RUN_TASK::DEFAULT";
        #endregion

        #region Run Baseline Removal
        /// <summary>
        /// This keeps the shared "RUN_TASK::" prefix used by every run command in this class. The
        /// text equals GECommand.CMD_RunBaselineRemoval, so one handler serves both.
        /// </summary>
        public const string CMD_RunBaselineRemoval = "RUN_TASK::RUN_BASELINE_REMOVAL";
        #endregion

        #region Task Table Update
        /// <summary>
        /// This command is to update Task.
        /// </summary>
        public const string CMD_UpdateTask = "UPDATETASK";
        #endregion

        /// <summary>
        /// This command is to minimum ct threshold and maximum ct threshold for a particular run
        /// </summary>
        public const string CMD_SetMinMaxCtThresholds = "SET MIN MAX CT THRESHOLDS";

        /// <summary>
        /// This command is to set the crosstalk component of a particular detector
        /// </summary>
        public const string CMD_SetCrossTalkComponent = "SET CROSS TALK COMPONENT";

        #region TRANSLATE_DETECTOR_KEYS CMD
        /// <summary>
        /// This Comment is to get chamberKeys from detectorKeys
        /// </summary>
        public const string CMD_GetChamberKeysFromDetectorKey = "TRANSLATE_DETECTOR_KEYS"; 
        #endregion

        #region Get Grid Location
        /// <summary>
        /// This Comment is to get Grid Locations.
        /// </summary>
        public const string CMD_GetGridLocations = "Grid Locations";
        #endregion

        #region Get Target Hits
        /// <summary>
        /// This Comment is to get Target Hits.
        /// </summary>
        public const string CMD_GetTargetHits = "Target Hits";
        #endregion Get Target Hits

        #region Get Chamber Height-Width
        /// <summary>
        /// This Comment is to get Chamber Height-Width.
        /// </summary>
        public const string CMD_GetChamberSize = "Chamber Size";
        #endregion

        #region Get Block Height-Width
        /// <summary>
        /// This Comment is to get Block Height-Width.
        /// </summary>
        public const string CMD_GetBlockSize = "Block Size";
        #endregion

        #region Get Block Grid Location
        /// <summary>
        /// This Comment is to get Block Grid Locations.
        /// </summary>
        public const string CMD_GetBlockGridLocations = "Block Grid Locations"; 
        #endregion

        #region Get Banner Data
        /// <summary>
        /// This command is to get Banner Data.
        /// </summary>
        public const string CMD_GetBlockBannerData = "Get Block Banner Data"; 
        #endregion

        #region Command To Set Manual Quality
        /// <summary>
        /// Command To Set Manual Quality of the Selected Chamber.
        /// </summary>
        public const string CMD_SetManualQuality = "DATA";
        #endregion

        #region Command To Set Target Detection Limits
        /// <summary>
        /// Command to set the min limit of Target Detection
        /// </summary>
        public const string CMD_SetTargetDetectionMin = "TARGETDETECTIONMIN";
        #endregion 

        #region Command To Set Target Detection Limits
        /// <summary>
        /// Command to set the max limit of Target Detection
        /// </summary>
        public const string CMD_SetTargetDetectionMax = "TARGETDETECTIONMAX";
        #endregion 

        #region Command To Get Target Detection Min Max Values
        /// <summary>
        /// Command to Get the min value of Target Detection
        /// </summary>
        public const string CMD_GetTargetDetectionMin = "TARGETDETECTIONMIN";
        #endregion 

        #region Command To Get Target Detection Min Max Values
        /// <summary>
        /// Command to Get the max value of Target Detection
        /// </summary>
        public const string CMD_GetTargetDetectionMax = "TARGETDETECTIONMAX";
        #endregion 

        #region Command To Set Ratio Detection Limits
        /// <summary>
        /// Command to set the limit of Ratio Detection
        /// </summary>
        public const string CMD_SetRatioDetection = "RATIODETECTION";
        #endregion 

        #region Command To Get Ratio Detection Limits
        /// <summary>
        /// Command to get the limit of Ratio Detection
        /// </summary>
        public const string CMD_GetRatioDetection = "RATIODETECTION";
        #endregion 

    }
    #endregion
}

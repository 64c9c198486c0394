using System;
using System.Collections.Generic;
using System.Drawing;
namespace ModuleManagement.Commands
{
    #region Genotyping Commands
    /// <summary>
    /// This class defines commands that are used to perform operation related to Genotyping.
    /// </summary>
    public class GECommand
    {
        #region Common View GUIDs
        /// <summary>
        /// Defines GUID of Table View
        /// </summary>
        public const string GUID_TableView = "B1F99B22-CCEE-49f5-931B-997EB9753895";
        /// <summary>
        /// Defines GUID of Heat Map View
        /// </summary>
        public const string GUID_HeatMapView = "D2FE2C21-3AF4-4B92-B64A-046A97972FF5";
        #endregion

        #region Analysis Views GUIDs
        /// <summary>
        /// Defines GUID For Analysis Task
        /// </summary>
        public const string GUID_AnalysisTask = "71EDA8D2-0779-490f-9DA0-B7547BC3EE68";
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

        #region Get CNV Secondary Analysis Table Header
        /// <summary>
        /// This command gets the table headers for the CNV Secondary Analysis Result Tab.
        /// </summary>
        public const string CMD_GetCNVSecondaryTableHeaders = "CNV_SECONDARY_TABLE_HEADERS"; 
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
        /// This value must stay equal to CommonCommand.CMD_GetProbeTypeNames and
        /// DACommand.CMD_GetProbeTypeNames. The three constants name one command and are told apart
        /// only by the string they hold.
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
        /// <summary>
        /// This key differs from CMD_GetHeatMapLayoutInfo only by the "Summary" prefix with no
        /// space before "HeatMap". A handler that matches on a substring rather than the whole
        /// string would catch both, so keep the comparisons exact.
        /// </summary>
        public const string CMD_GetSummaryHeatMapLayoutInfo = "SummaryHeatMap Layout Info";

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

        #region Individual Baseline Algorithm
        /// <summary>
        /// Gets a value indicating whether Individual Baseline Algorithm exists.
        /// </summary>
        public const string CMD_GetHaveIndvBaselineAlgorithm = "Have Individual Baseline Algorithm";
        #endregion

        #region Manual Threshold Algorithm
        /// <summary>
        /// Call to reset Individual Init Manual Threshold Algorithm to Default.
        /// </summary>
        public const string CMD_ResetInitManualThresholdAlgorithm = "Reset Init Manual Threshold Algorithm";
        #endregion

        #region Set CanDataBeAnalyzed command
        /// <summary>
        /// This key shares the "DATA::" prefix with the data requests above, but its text is unique
        /// here, so it routes apart from CMD_GetAllData and the other DATA keys. Its sibling
        /// CMD_CanDataBeProcessed uses the "RUN_TASK::" prefix, so the two are separate keys.
        /// </summary>
        public const string CMD_CanDataBeAnalyzed = "DATA::CAN_DATA_BE_ANALYZED";
        #endregion

        #region CNV
        /// <summary>
        /// This command gets the histogram data for a given CNV sample determined by the sample chipID and targetIDs.
        /// Getting a targetID of 0 means SampleDetector_0 -- the summary detector.
        /// The return two-dimensional data contains the calls (rows), copy count numbers(columns), and the actual numbers.
        /// </summary>
        public const string CMD_GetSampleCNVSummaryHistogramData = "Get Sample CNV Summary Histogram Data";

        /// <summary>
        /// This command gets the attribute nodes for each CNV SampleDetector pair.  The sample attributes are
        /// the top nodes of the List and the detector attributes are the second level nodes.
        /// </summary>
        public const string CMD_GetAttributeNodes = "GET_ATTRIBUTE_NODES";

        /// <summary>
        /// This command gets the CNV detector data for CNV analysis.
        /// </summary>
        public const string CMD_GetCNVDetectorData = "DATA::CNVDETECTOR";
        #endregion

        /// <summary>
        /// This command gets the axis range for the current view.  Use Enum RANGE to determine the axis.
        /// </summary>
        public const string CMD_GetAxisRange = "DATA::FULL_RANGE";

        /// <summary>
        /// This command changes a CNV triplet threshold value for one CNV assay to CTD by Detector.
        /// </summary>
        public const string CMD_CNVThreshold = "CNV_THRESHOLD";

        /// <summary>
        /// This command get chamber keys by Sample Detector-Pair Key.
        /// </summary>
        public const string CMD_GetChamberKeysBySampleDetectorPairKey = "Get Chamber Keys by Sample Detector-Pair Key";

        /// <summary>
        /// This command gets if Use All Reference Detectors is supported.
        /// </summary>
        public const string CMD_GetIsSupportingUseAllReferenceDetectors = "Get Is Supporting Use All Reference Detectors";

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

        #region Run CtThreshold - Detector - Auto
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with settings, Detector & Auto.
        /// </summary>
        public const string CMD_RunCtThresholdDetector_Auto = "RUN_TASK::AUTO_DETECTOR";
        #endregion

        #region Run CtThreshold - Global - Manual
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with settings, Global & Manual.
        /// </summary>
        public const string CMD_RunCtThresholdGlobal_Manual = "RUN_TASK::MANUAL_GLOBAL";
        #endregion

        #region Run CtThreshold - Detector - Manual
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with settings, Detector & Manual.
        /// </summary>
        public const string CMD_RunCtThresholdDetector_Manual = "RUN_TASK::MANUAL_DETECTOR";
        #endregion

        #region Run CtThreshold - Default
        /// <summary>
        /// This Command is used to initiate the analysis of CtThreshold with default settings.
        /// </summary>
        public const string CMD_RunCtThreshold_Default = "RUN_TASK::DEFAULT";
        #endregion

        #region Run Baseline Removal
        /// <summary>
        /// Every CtThreshold run key in this class starts with "RUN_TASK::". This entry keeps that
        /// prefix so that any code grouping run tasks by that prefix picks up baseline removal as
        /// well.
        /// </summary>
        public const string CMD_RunBaselineRemoval = "RUN_TASK::RUN_BASELINE_REMOVAL";
        #endregion

        #region Task Table Update
        /// <summary>
        /// This command is to update Task.
        /// </summary>
        public const string CMD_UpdateTask = "UPDATETASK";
        #endregion

        #region OpticalUniformityCals
        /// <summary>
        /// This key's text is used by no other command in these files. Renaming it changes only the
        /// one command it names.
        /// </summary>
        public const string CMD_OpticalUniformityCals = "Optical Uniformity Calibration";
        #endregion

        #region Run Data correction
        /// <summary>
        /// This command is to see if a CNV call can be changed (ie saved via the view code in DA).
        /// </summary>
        public const string CMD_CanChangeCall = "Can Call Be Changed";

        /// <summary>
        /// This command is to get the CNV key string length.
        /// </summary>
        public const string CMD_GetCNVKeyStringLength = "Get CNV Key String Length";

        /// <summary>
        /// This command is to clear all previously set manual CNV triplets.
        /// </summary>
        public const string CMD_ClearAllManualCNVCalls = "Clear All Manual CNV Calls";
        #endregion

        #region SHOW_HIDE_INVALID CMD
        /// <summary>
        /// This Comment is to set SHOW_HIDE_INVALID Flag
        /// </summary>
        public const string CMD_SetShowHideInvalid = "DATA::SHOW_HIDE_INVALID"; 
        #endregion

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

        #region Get Data for Graph View Banner
        /// <summary>
        /// This comment is to set Data to Graph View Banner
        /// </summary>
        public const string CMD_GetGraphViewBannerData = "GRAPH_VIEW_BANNER_DATA"; 
        #endregion

        #region Get CNV Call Data
        /// <summary>
        /// The text "Get CNV Call Data At" must differ from the manual CNV call keys below. A
        /// dispatcher tells the get and set sides apart only by this string.
        /// </summary>
        public const string CMD_GetCNVCallDataAt = "Get CNV Call Data At";
        #endregion

        #region Get AutoRange by Dye
        /// <summary>
        /// This command gets the Y axis based on the current detector dye.
        /// </summary>
        public const string CMD_GetAxisRangeAt = "AUTO_RANGE_BY_DETECTOR"; 
        #endregion

        #region Command To Set Manual Quality
        /// <summary>
        /// Command To Set Manual Quality of the Selected Chamber.
        /// </summary>
        public const string CMD_SetManualQuality = "DATA";
        #endregion

        #region CNV Manual Command
        /// <summary>
        /// This command is to clear all previously set manual CNV calls.
        /// </summary>
        public const string CMD_ClearManualCNVCalls = "Clear Manual CNV Calls";

        /// <summary>
        /// This command is to set manual CNV calls.
        /// </summary>
        public const string CMD_SetManualCNVCalls = "Set Manual CNV Calls";

        #endregion
    }

    #endregion
}

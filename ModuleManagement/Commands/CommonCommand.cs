using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace ModuleManagement.Commands
{
    #region Common Commands
    /// <summary>
    /// This class defines commands that are used to handle common behavior among different application
    /// </summary>
    public class CommonCommand
    {
        #region View GUIDs
        /// <summary>
        /// Defines GUID of Table View
        /// </summary>
        public const string GUID_TableView = "B1F99B22-CCEE-49f5-931B-997EB9753895";
        /// <summary>
        /// Defines GUID of Image View
        /// </summary>
        public const string GUID_ImageView = "3A1E34D3-A98C-417f-B578-3E7412833343";
        /// <summary>
        /// Defines GUID of Heat Map View
        /// </summary>
        public const string GUID_HeatMapView = "D2FE2C21-3AF4-4B92-B64A-046A97972FF5";

        /// <summary>
        /// Defines GUID of Multi Heat Map View.
        /// </summary>
        public const string GUID_MultiHeatMapView = "154456CF-EE80-4d88-A1E1-BDBCFD301159";
        #endregion

        #region Application Type CMD
        /// <summary>
        /// This command is to get the application type.
        /// </summary>
        public const string CMD_GetApplicationType = "Application Type";
        #endregion

        #region Image Overlay Chamber Graphic Type CMD
        /// <summary>
        /// This command is to send the overlay chamber graphic type - Box or Pentagon
        /// </summary>
        public const string CMD_GetImageOverlayChamberGraphicType = "Image Overlay Graphic Type";
        #endregion

        #region Chamber Size CMD
        /// <summary>
        /// This command is to set the Chamber Size
        /// </summary>
        public const string CMD_GetChamberSize = "Chamber Size";
        #endregion

        #region Tool Tip CMD
        /// <summary>
        /// This command is used to build new Tool Tip
        /// </summary>
        public const string CMD_GetToolTip = "TOOL_TIP";
        #endregion

        #region Legend Control CMD
        /// <summary>
        /// This Command is used to get Legend Control
        /// </summary>
        public const string CMD_GetLegendControl = "GetLegendControl";
        #endregion

        #region Color CMD
        /// <summary>
        /// This Command is to get a Color based on input condition
        /// </summary>
        public const string CMD_GetColor = "GETCOLOR";
        #endregion

        #region Can File Save As CMD
        /// <summary>
        /// This command is to say if the file can be 'save as' or not.
        /// </summary>
        public const string CMD_GetCanFileSaveAs = "Can File Save As";
        #endregion

        #region Chip Run CMD
        /// <summary>
        /// This command sets the Barcode value for chip run
        /// </summary>
        public const string CMD_GetChipRunBarcode = "CHIP_RUN_BARCODE";
        /// <summary>
        /// This Comment is to set the absolute path of Chip Run.
        /// </summary>
        public const string CMD_GetChipRunPath = "CHIP_RUN_PATH";
        /// <summary>
        /// This Comment is to set the opened message for chip run.
        /// </summary>
        public const string CMD_GetChipRunOpenedMessage = "CHIP_RUN_Opened Message";
        #endregion

        #region Heat Map CMD
        /// <summary>
        /// This command gets the valid unidirectional minimum value
        /// </summary>
        public const string CMD_GetHeatMapUniDirectionMinValue = "Get Heat Map UniDirectional Min Value";

        /// <summary>
        /// This command gets the valid unidirectional maximum value
        /// </summary>
        public const string CMD_GetHeatMapUniDirectionMaxValue = "Get Heat Map UniDirectional Max Value";

        /// <summary>
        /// This command gets the valid bidirectional minimum value
        /// </summary>
        public const string CMD_GetHeatMapBiDirectionMinValue = "Get Heat Map BiDirectional Min Value";

        /// <summary>
        /// This command gets the valid bidirectional maximum value
        /// </summary>
        public const string CMD_GetHeatMapBiDirectionMaxValue = "Get Heat Map BiDirectional Max Value";
        #endregion

        #region Calibration CMD
        /// <summary>
        /// This command is to get the calibration curve fitting methods.
        /// </summary>
        public const string CMD_GetCalibrationFittingMethods = "Get Calibration Curve Fitting Methods";

        /// <summary>
        /// This command is to get the multi-layered dataset that represents the assay-reagent column.
        /// </summary>
        public const string CMD_GetAssayColumnCollection = "Get Multi-layered Dataset that Represents Assay-Reagent Column";

        /// <summary>
        /// This command is to get the check states in the list of calibrators.
        /// </summary>
        public const string CMD_GetCalibratorListStates = "Get Check States In List for Calibrators";

        /// <summary>
        /// This command is to find if there is any calibrator in the chip.
        /// </summary>
        public const string CMD_IsCalibratorAvailable = "Find If There Is Any Calibrator In The Chip";

        /// <summary>
        /// This command is to get the data points for the specified column.
        /// </summary>
        public const string CMD_GetCalibrationDataPoints = "Get Data Points For Specified Column";

        /// <summary>
        /// This command is to get the data points of the calibration fitted curve for the specified column.
        /// </summary>
        public const string CMD_GetCalibrationFittedCurveDataPoints = "Get Data Points For Calibration Fitted Curve Specified Column";

        /// <summary>
        /// This command is to get the grid definition from chip definition.
        /// </summary>
        public const string CMD_GetGridDefinition = "Get Grid Definition from Chip Definition and GetCorner Calculation";

        /// <summary>
        /// This command is to register the grid with all chambers and return overall grid.
        /// </summary>
        public const string CMD_RegisterGridWithAllChambers = "Register Grid with All Chambers";

        /// <summary>
        /// This command is to get the error in combined chip run.
        /// </summary>
        public const string CMD_GetCombinedChipRunError = "Get Combined Chip Run Error";
        /// <summary>
        /// These four keys are matched as whole strings, so the sentence text, including its final
        /// period, is the key itself. Any change to a letter, the spacing or the punctuation gives
        /// a different key, and a plug-in that still compares against the old text no longer
        /// matches. The X and Y pair differ only in that one letter, so a copy of one line that
        /// keeps the wrong axis letter makes two commands share a key.
        /// </summary>
        public const string CMD_GetCalibrationCurveXDecimals = "Get the decimal required for X axis on logarithmic curve.";
        /// <summary>
        /// The Y-axis decimals key differs from the X-axis key only in the axis letter. Keep the
        /// two strings distinct so a handler can tell the axes apart.
        /// </summary>
        public const string CMD_GetCalibrationCurveYDecimals = "Get the decimal required for Y axis on logarithmic curve.";
        /// <summary>
        /// The log-base keys follow the same sentence-as-key pattern as the decimals keys above.
        /// The wording "log base" is the only part that separates them from those keys.
        /// </summary>
        public const string CMD_GetCalibrationCurveXLogBase = "Get the log base required for X axis on logarithmic curve.";
        /// <summary>
        /// The Y log-base key pairs with the X key above, and again only the axis letter separates
        /// them. An edit to one of the two should be mirrored in the other.
        /// </summary>
        public const string CMD_GetCalibrationCurveYLogBase = "Get the log base required for Y axis on logarithmic curve.";


        /// <summary>
        /// This command is to get the curve function used for calibration.
        /// </summary>
        public const string CMD_GetCalibrationCurveFunction = "Get the curve function used for calibration.";

        /// <summary>
        /// This command gets the column grid value from the list of sample ids.
        /// </summary>
        public const string CMD_GetCalibrationCurveColumnGridLabel = "Get column grid label.";

        /// <summary>
        /// This command gets the row grid value from the list of sample ids.
        /// </summary>
        public const string CMD_GetCalibrationCurveRowGridLabel = "Get row grid label.";

        /// <summary>
        /// This command gets the chip row from the inlet row.
        /// </summary>
        public const string CMD_GetCalibrationCurveConvertIDFromInletToChip = "Get convert row to chip row.";

        /// <summary>
        /// This command is to get the R-squared value for the calibration curve.
        /// </summary>
        public const string CMD_GetCalibrationCurveRSquaredValue = "Get the R-squared value for the calibration curve.";
        #endregion

        #region Quality Control Rules Service Commands
        /// <summary>
        /// This command gets the quality control rules service, since it needs to be shared in KEE and VTE app & views.
        /// </summary>
        public const string CMD_GetQualityControlRulesService = "Get Quality Control Rules Service";
        #endregion

        #region Accelerator Key Commands
        /// <summary>
        /// This command get the chip run accelerator key strings to share with each applications by DP each time.
        /// </summary>
        public const string CMD_GetChipRunAcceleratorKeyStrings = "Get Chip Run Accelerator Key Strings";

        /// <summary>
        /// This command gets the chip run accelerator used flags for sharing them with applications.
        /// </summary>
        public const string CMD_GetChipRunAcceleratorUsedFlags = "Get Chip Run Accelerator Used Flags";
        #endregion

        #region IsMyKey
        /// <summary>
        /// This command asks an app dll "IsMyKey"
        /// </summary>
        public const string IsMyKey = "IS_MY_KEY";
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

        #region Chip Run Command
        /// <summary>
        /// This Command is used to get the Chip Run Object.
        /// </summary>
        public const string CMD_GetChipRunObject = "ChipRun Object";
        #endregion

        #region File I/O Operation
        /// <summary>
        /// This command is to determine if the chip run file is read only.
        /// </summary>
        public const string CMD_GetChipRunFileReadOnlyStatus = "Is Chip Run File Read Only";
        #endregion

        #region View Remove Operation
        /// <summary>
        /// This command is to determine if a view can be removed.
        /// </summary>
        public const string CMD_GetViewCanBeRemoved = "Can View Be Removed";
        #endregion

        #region Task Table Update
        /// <summary>
        /// This command is to update Task.
        /// </summary>
        public const string CMD_UpdateTask = "UPDATETASK";
        #endregion

        /// <summary>
        /// This value is the same "ProbeTypeNames" text as the entries in GECommand and DACommand,
        /// so one handler written against that text answers through any of the three classes.
        /// Renaming it here alone would split that shared key.
        /// </summary>
        public const string CMD_GetProbeTypeNames = "ProbeTypeNames";

        #region Get Number of PCR Cycle
        /// <summary>
        /// This Comment is to get the number of cycles loaded in the ae data data file.
        /// </summary>
        public const string CMD_GetNumberPCRCycles = "DATA::NUMBER_OF_CYCLES"; 
        #endregion

        #region Common Option Dialogs
        /// <summary>
        /// This Comment is to get all pages for the Common Option Dialog.
        /// </summary>
        public const string CMD_GetOptionsDialogPages = "OPTIONS::GETDIALOGPAGES"; 
        #endregion

        #region Get Grid Location
        /// <summary>
        /// This Comment is to get Block Grid Locations.
        /// </summary>
        public const string CMD_GetBlockGridLocations = "Block Grid Locations";

        /// <summary>
        /// This command returns ArrayList of Grid Location object
        /// </summary>
        public const string CMD_GetGridLocations = "Grid Locations";
        #endregion

        #region Get Chamber polygon
        /// <summary>
        /// "Chamber Polygon" sits alongside the shorter keys "Chamber Size" and "Grid Locations".
        /// Because keys are compared as whole strings, its text must not be cut down to one of
        /// those existing values.
        /// </summary>
        public const string CMD_GetChamberPolygon = "Chamber Polygon";
        #endregion
        #region Command to get banner data
        /// <summary>
        /// This command is to get Banner Data.
        /// </summary>
        public const string CMD_GetBannerData = "Get Banner Data";
        #endregion

        #region Get GIF Image
        /// <summary>
        /// This key asks for the classification image. Its text is unique within this class, and
        /// that must stay true for a dispatcher to route it on its own.
        /// </summary>
        public const string CMD_GetClassificationImage = "Get Classification Image";
        #endregion

        #region Get Attribute Tree Node Key
        /// <summary>
        /// This Comment is to get Attribute Tree Node Key.
        /// </summary>
        public const string CMD_GetAttributeTreeNodeKey = "Get Attribute Tree Node Key";
        #endregion

        /// <summary>
        /// This command checks to see if the sample names for the detectors are the same and returns true if they are the same.
        /// </summary>
        public const string CMD_IsProbeTypeGroup = "Is Probe Type Group";

        /// <summary>
        /// Gets Number Of Decimals For Data
        /// </summary>
        public const string CMD_GetDataDecimals = "Get Data Decimals";

        #region Get Whether the Analysis Method is Supported
        /// <summary>
        /// This Comment is to get Whether the Analysis Method is Supported.
        /// </summary>
        public const string CMD_IsAnalysisMethodSupported = "Is Analysis Method Supported"; 
        #endregion

        #region Get Chip Run Comment At
        /// <summary>
        /// This Comment is to get Get Chip Run Comment At Index.
        /// </summary>
        public const string CMD_GetChipRunCommentAt = "Get Chip Run Comment At";
        #endregion

        #region Set Config File CMD
        /// <summary>
        /// This Command is sending the path of analysis config file to the plugin.
        /// </summary>
        public const string CMD_SetConfigFile = "ANALYSIS_CONFIG_FILE"; 
        #endregion

        #region Set Secondary Config File CMD
        /// <summary>
        /// This Command is sending the path of secondary analysis config file to the plugin.
        /// </summary>
        public const string CMD_SetSecondaryAnalysisConfigFile = "SECONDARY_ANALYSIS_CONFIG_FILE";
        #endregion

        #region Set Endpoint Config File CMD
        /// <summary>
        /// This Command is sending the path of endpoint analysis config file to the plugin.
        /// </summary>
        public const string CMD_SetEndPointConfigFile = "ENDPOINT_ANALYSIS_CONFIG_FILE"; 
        #endregion
        #region Set Application Version CMD
        /// <summary>
        /// This Command is sending the application version to the plugin.
        /// </summary>
        public const string CMD_SetApplicationVersion = "Application Version";
        #endregion

        #region Set Clear All User Calls
        /// <summary>
        /// This Command is to send command to clear all user calls.
        /// </summary>
        public const string CMD_ClearAllUserCalls = "ClearAllUserCalls"; 
        #endregion

        #region Set Force Manual Corner Finding
        /// <summary>
        /// This Command is to set the force manual corner finding boolean.
        /// </summary>
        public const string CMD_SetForceManualCornerFinding = "Force Manual Corner Finding";
        #endregion

        #region Set boundaries
        /// <summary>
        /// This Command is to set the corners manually.
        /// </summary>
        public const string CMD_SetFourCorners = "Set Four Corners for Manual Corner Finding";

        /// <summary>
        /// This Command is to set the chamber locations based on the manual corner finding.
        /// </summary>
        public const string CMD_SetChamberLocations = "Set Chamber Locations From Manual Corner Finding";
        #endregion

        #region Set Corners Were Manually Found
        /// <summary>
        /// This Command is to set the corners were manually found Boolean.
        /// </summary>
        public const string CMD_SetCornersWereManuallyFound = "Set Corners Were Manually Found"; 
        #endregion

        #region Set Chip Run Analysis Rules
        /// <summary>
        /// This command sets the quality control rules service that will be sent to each plug in each time.
        /// </summary>
        public const string CMD_SetQualityControlRulesService = "Set Quality Control Rules Service";

        /// <summary>
        /// This command resets the quality control rules service back to default rules in each plug in.
        /// </summary>
        public const string CMD_ResetQualityControlRulesService = "Reset Quality Control Rules Service";
        #endregion

        #region Set Accelerator Key Commands
        /// <summary>
        /// This command set the chip run accelerator key strings from DP.
        /// </summary>
        public const string CMD_SetChipRunAcceleratorKeyStrings = "Set Chip Run Acclerator Key Strings";

        /// <summary>
        /// This command sets the chip run accelerator used flags from DP.
        /// </summary>
        public const string CMD_SetChipRunAcceleratorUsedFlags = "Set Chip Run Acclerator Used Flags";
        #endregion

        /// <summary>
        /// This command is to set the combined chip run.
        /// </summary>
        public const string CMD_SetCombinedChipRun = "Set Combined Chip Run";

        /// <summary>
        /// This command is used in calibration to send data to the tableview.
        /// </summary>
        public const string CMD_SetChipRunSampleIDs = "Set Chip Run Sample IDs";


        #region Set CNV ddCt config file path for CNV ddCt Analysis
        /// <summary>
        /// Sets CNV ddCt analysis configuration file
        /// </summary>
        public const string CMD_SetCNVddCtAnalysisConfigFile = "Set CNV ddCt ANALYSIS CONFIG_FILE";
        #endregion

        #region Calibration Curve Commands
        /// <summary>
        /// This command is to set the range for x axis.
        /// </summary>
        public const string CMD_SetCalibrationCurveSetXRange = "Set x range.";

        /// <summary>
        /// This command is to set the flip boolean for calibration curve.
        /// </summary>
        public const string CMD_SetCalibrationCurveFlipSelectedBoolean = "Flip selected boolean.";
        #endregion

        #region Set Custom Heat Map Layout Command
        /// <summary>
        /// Sets custom heat map layout
        /// </summary>
        public const string CMD_SetCustomHeatMapLayout = "Set Custom HeatMap Layout";
        #endregion

        #region Set Chip Run Comment CMD
        /// <summary>
        /// This Comment is to set the Chip Run Comment At Index.
        /// </summary>
        public const string CMD_SetChipRunCommentAt = "Set Chip Run Comment At"; 
        #endregion

        #region  UpdateRowData
        /// <summary>
        /// This command is to update row data
        /// </summary>
        public const string CMD_UpdateRowData = "UpdateRowData"; 
        #endregion

        #region UpdateSummaryRowData
        /// <summary>
        /// This command is to update summary row data
        /// </summary>
        public const string CMD_UpdateSummaryRowData = "UpdateSummaryRowData"; 
        #endregion

        #region UpdateCalibratorRowData
        /// <summary>
        /// This command is to update calibrator row data
        /// </summary>
        public const string CMD_UpdateCalibratorRowData = "UpdateCalibratorRowData"; 
        #endregion
    }
    #endregion
}

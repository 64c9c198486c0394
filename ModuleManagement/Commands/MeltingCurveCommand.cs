using System;

namespace ModuleManagement.Commands
{
    /// <summary>
    /// This class serves as a container for commands used by Melting Curve
    /// </summary>
    public class MeltingCurveCommand
    {
        #region GUID

        /// <summary>
        /// View identifier for the melting-curve assay table and graph, in the same GUID string
        /// form as the genotyping view identifiers.
        /// </summary>
        public const string GUID_AssayTableGraphView = "9FD38A44-B004-451d-B748-8855F7ACB936";

        /// <summary>
        /// This is the same value as GenotypingCommand.GUID_CallMapView, so genotyping and melting
        /// curve share one call map view identifier.
        /// </summary>
        public const string GUID_CallMapViewer = "B798A569-A217-410b-B7E2-460DAAA3ABCD";
        #endregion GUID

        #region Command Strings
        /// <summary>
        /// This command is used to retrieve whether the melting curve call can be changed
        /// </summary>

        public const string CMD_CanChangeCall = "Can Call Be Changed";


        /// <summary>
        /// This value differs from the genotyping "DATA::SNP_CONFIDENCE_THRESHOLD", so each
        /// module's confidence threshold is requested under its own key.
        /// </summary>
        public const string CMD_GetConfidenceThreshold = "DATA::MC_CONFIDENCE_THRESHOLD";

        /// <summary>
        /// CMD_SetPeakDetectionMin below uses this same "PEAKDETECTIONMIN" string. The key alone
        /// does not say whether the value is being read or written.
        /// </summary>
        public const string CMD_GetPeakDetectionMin = "PEAKDETECTIONMIN";

        /// <summary>
        /// This value is shared with CMD_SetPeakDetectionMax, as with the minimum pair. Keep min
        /// and max distinct so the two bounds are not swapped.
        /// </summary>
        public const string CMD_GetPeakDetectionMax = "PEAKDETECTIONMAX";

        /// <summary>
        /// Melting-curve counterpart of GenotypingCommand.CMD_GetSNPKeyStringLength, with its own
        /// key text so the two do not collide.
        /// </summary>
        public const string CMD_GetAssayKeyStringLength = "Get Assay Key String Length";

        /// <summary>
        /// This command returns an array of string which contains the ATTRIBUTE names
        /// </summary>
        public const string CMD_GetAttributeNodes = "GET_ATTRIBUTE_NODES";

        /// <summary>
        /// This command returns the Graph Headers
        /// </summary>
        public const string CMD_GetGraphHeaders = "GRAPH_HEADERS";

        /// <summary>
        /// This command is to get the data for temperature range by calling PresentationManager
        /// </summary>
        public const string CMD_GetCurrentlySelectedAttributeNameAndTemperatureRange = "Get Currently Selected Attribute Name and Temperature Range";

        /// <summary>
        /// This command is to get the data for temperature divide by calling PresentationManager
        /// </summary>
        public const string CMD_GetTemperatureDivideByCurrentlySelectedAssay = "Get Temperature Divide by Currently Selected Assay";


        /// <summary>
        /// This command is to get the temperature using index for GenotypingCurveViewerBase
        /// </summary>
        public const string CMD_GetTemperatureFromCycleNumber = "Get Temperature From Cycle Number";

        /// <summary>
        /// This command is to get the index using temperature for GenotypingCurveViewerBase
        /// </summary>
        public const string CMD_GetCycleNumberFromTemperature = "Get Cycle Number From Temperature";

        /// <summary>
        /// This command is to get whether has dual peaks for curve view attribute.
        /// </summary>
        public const string CMD_GetIsDualPeaks = "Get Is Dual Peaks";

        //Analysis
        public const string CMD_CanDataBeAnalyzed = "DATA::CAN_DATA_BE_ANALYZED";

        /// <summary>
        /// This command is to get the sample name length
        /// </summary>
        public const string CMD_GetSNPIDNumberOfDigits = "Get SNP ID Number Of Digits";

        /// <summary>
        /// This command is to get the data for curve viewer
        /// </summary>
        public const string CMD_GetAssayCurveDataAt = "Get Melting Curve Data by Assay";

        /// <summary>
        /// This command is to get the tooltip
        /// </summary>
        public const string CMD_GetToolTip = "TOOL_TIP";

        /// <summary>
        /// This command is to get the secondary table header data
        /// </summary>
        public const string CMD_GetSecondaryTableHeader = "Get Secondary Table Header";

        /// <summary>
        /// This command is to get the secondary table data
        /// </summary>
        public const string CMD_GetSecondaryTableData = "Get Secondary Table Data";

        /// <summary>
        /// This command is to get the chart title
        /// </summary>
        public const string CMD_GetMeltingCurveChartTitleAt = "Get Melting Curve Chart Title At";

        /// <summary>
        /// This value is identical to CMD_GetPeakDetectionMin. Changing one without the other
        /// splits get and set onto different keys.
        /// </summary>
        public const string CMD_SetPeakDetectionMin = "PEAKDETECTIONMIN";

        /// <summary>
        /// This value is identical to CMD_GetPeakDetectionMax, so get and set share one key, and
        /// the two must change together.
        /// </summary>
        public const string CMD_SetPeakDetectionMax = "PEAKDETECTIONMAX";

        /// <summary>
        /// This command sets the manual MC Calls through rpc
        /// </summary>
        public const string CMD_SetManualMCCalls = "DATA::MANUAL MC CALLS";

        /// <summary>
        /// This command clears the manual MC Calls through rpc for selected key
        /// </summary>
        public const string CMD_ClearManualMCCalls = "DATA::CLEAR MANUAL MC CALLS";

        /// <summary>
        /// This command clears all the manual MC Calls through rpc
        /// </summary>
        public const string CMD_ClearAllManualMCCalls = "DATA::CLEAR ALL MANUAL MC CALLS";

        /// <summary>
        /// This command adds the eventhandler to SubAnaysisTypeChanged event
        /// </summary>
        public const string CMD_AddRequestSubAnalysisTypeEvent = "Add Request Sub-Analysis Type Event Hander";

        /// <summary>
        /// This command is to remove the eventhandler from SubAnaysisTypeChanged event
        /// </summary>
        public const string CMD_RemoveRequestSubAnalysisTypeEvent = "Remove Request Sub-Analysis Type Event Hander";

        /// <summary>
        /// This command sets Show/Hide invalid through rpc
        /// </summary>
        public const string CMD_SetShowHideInvalid = "DATA::SHOW_HIDE_INVALID";

        /// <summary>
        /// This command sets Selection Highlighting through rpc
        /// </summary>
        public const string CMD_SetSelectionHighlighting = "DATA::SELECTION_HIGHLIGHTING";

        /// <summary>
        /// This command is to set the data to AssayCurveViewer
        /// </summary>
        public const string CMD_SetAssayCurveDataTitles = "Set Assay Curve Data Titles";

        /// <summary>
        /// This command is to set whether to show TmState for curve chart
        /// </summary>
        public const string CMD_SetShowTmState = "Set Show Tm State";

        /// <summary>
        /// This command is to ask ResetTempeatureRangeForAllAssays to PresentationManager
        /// </summary>
        public const string CMD_ResetTemepratureRangeForAllAssays = "RESET_TEMPERATURE_RANGE_FOR_ALL_ASSAYS";

        /// <summary>
        /// This command is to ask TemperatureRange to PresentationManager
        /// </summary>
        public const string CMD_SetTemperatureRangeByAssay = "SET_TEMPERATURE_RANGE_BY_ASSAY";

        /// <summary>
        /// This command is to ask TemperatureDivide to PresentationManager
        /// </summary>
        public const string CMD_SetTemperatureDivideByAssay = "SET_TEMPERATURE_DIVIDE_BY_ASSAY";
        #endregion Command Strings
    }
}

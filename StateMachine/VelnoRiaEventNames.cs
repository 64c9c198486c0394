/*
 * Plain string constants for the instrument's event names. C# const values are copied into every
 * assembly that uses them at compile time. After changing a value, every project that references
 * it must be rebuilt, or old and new names will stop matching. Receivers compare the string
 * values, not the identifiers. An identifier can be renamed freely, but its value is part of the
 * protocol.
 */
namespace StateMachine
{
    /// <summary>
    /// Names of the instrument events. Each value is the name the VelnoRiaExecutor registers with
    /// the VelnoRia environment, the name the server dispatches to its clients and the name the
    /// GUI and remote clients match, so every value must stay distinct.
    /// </summary>
    public static class VelnoRiaEventNames
    {
        public const string TurnOn = "TURN_ON";
        public const string TurnOff = "TURN_OFF";
        public const string Error = "ERROR";
        public const string MajorError = "MAJOR_ERROR";
        public const string BootInitDone = "BOOT_INIT_DONE";
        /// <summary>
        /// Power-detection events. The Ack and Cancel values are separate replies to the
        /// power-present event.
        /// </summary>
        public const string PowerPresent = "POWER_PRESENT";
        public const string PowerNotPresent = "POWER_NOT_PRESENT";
        public const string PowerPresentAck = "POWER_PRESENT_ACK";
        public const string PowerPresentCancel = "POWER_PRESENT_CANCEL";
        /// <summary>
        /// The update request and its completion are distinct values, so the two steps can be told
        /// apart.
        /// </summary>
        public const string UpdateFirmware = "UPDATE_FIRMWARE";
        public const string UpdateFirmwareDone = "UPDATE_FIRMWARE_DONE";
        public const string BootDone = "BOOT_DONE";
        public const string ShutdownDone = "SHUTDOWN_DONE";
        public const string Eject = "EJECT";
        public const string EjectDone = "EJECT_DONE";
        public const string GoIdle = "GO_IDLE";
        /// <summary>
        /// Chip-loading sequence: loading with or without a chip, detection, then the barcode
        /// outcome. In several of these the identifier and the value are worded differently, for
        /// example DetectedChip is "CHIP_DETECTED".
        /// </summary>
        public const string LoadChip = "LOAD_CHIP";
        public const string LoadNoChip = "LOAD_NO_CHIP";
        public const string CheckingChip = "CHECKING_CHIP";
        public const string NoChip = "NO_CHIP";
        public const string DetectedChip = "CHIP_DETECTED";
        public const string BarcodeLoadingDone = "LOADING_BARCODE_DONE";
        public const string BarcodeRead = "BARCODE_SCANNED";
        public const string BarcodeReadFailed = "BARCODE_SCAN_FAILED";
        public const string RunLoadingDone = "LOADING_RUN_DONE";
        /// <summary>
        /// THERMOCYLER is spelled this way in both identifier and value; matching requires this
        /// exact spelling.
        /// </summary>
        public const string EngageThermocyler = "ENGAGE_THERMOCYLER";
        public const string ThermocylerEngaged = "THERMOCYLER_ENGAGED";
        public const string ChipHasTape = "CHIP_TAPE_DETECTED";
        public const string ChipBadVacuum = "CHIP_VACUUM_BAD";
        public const string ThermocylerDisengaged = "THERMOCYLER_DISENGAGED";
        /// <summary>
        /// The kind of run loaded (new, template, recovery, calibration or automation protocol) is
        /// carried by which event fires. Invalid parameters have their own value.
        /// </summary>
        public const string NewRunLoaded = "NEW_RUN_LOADED";
        public const string TemplateLoaded = "TEMPLATE_LOADED";
        public const string RecoveryLoaded = "RECOVERY_LOADED";
        public const string CalibrationLoaded = "CALIBRATION_LOADED";
        public const string AutomationProtocolLoaded = "AUTOMATION_PROTOCOL_LOADED";
        public const string InvalidLoadParameters = "INVALID_LOAD_PARAMETERS";
        public const string StartRecoveryRun = "START_RECOVERY_RUN";
        public const string CancelRun = "CANCEL_RUN";
        /// <summary>
        /// Protocol outcomes. Here the value puts PROTOCOL first while some identifiers put it
        /// last, for example InvalidProtocol is "PROTOCOL_INVALID".
        /// </summary>
        public const string InvalidProtocol = "PROTOCOL_INVALID";
        public const string AbortProtocol = "PROTOCOL_ABORT";
        public const string ProtocolValidated = "PROTOCOL_VALIDATED";
        public const string ProtocolCalibrated = "PROTOCOL_CALIBRATED";
        public const string ProtocolParsed = "PROTOCOL_PARSED";
        /// <summary>
        /// Separate failure events for the automatic exposure, focus and capture-time steps.
        /// </summary>
        public const string AutoExposureFailed = "AUTO_EXPOSURE_FAILED";
        public const string AutoFocusFailed = "AUTO_FOCUS_FAILED";
        public const string CaptureTimeFailed = "CAPTURE_TIME_FAILED";
        public const string NoInstructionEvent = "NO_INSTRUCTION";
        public const string SetTemperatureDone = "SET_TEMPERATURE_DONE";
        public const string ReadTemperatureDone = "READ_TEMPERATURE_DONE";
        public const string CaptureDone = "CAPTURE_DONE";
        /// <summary>
        /// The save results use the value prefix RUN_, although the identifiers say Protocol.
        /// </summary>
        public const string ProtocolSaveDone = "RUN_SAVE_DONE";
        public const string ProtocolSaveError = "RUN_SAVE_ERROR";
        /// <summary>
        /// Retry and ignore-failure events exist for both saving and copying, so each failed step
        /// can be repeated or skipped separately.
        /// </summary>
        public const string SaveRetry = "SAVE_RETRY";
        public const string SaveIgnoreFailed = "SAVE_IGNORE_FAILED";
        public const string CopySuccess = "COPY_SUCCESS";
        public const string CopyFailed = "COPY_FAILED";
        public const string CopyRetry = "COPY_RETRY";
        public const string CopyIgnoreFailed = "COPY_IGNORE_FAILED";
        public const string RunDone = "RUN_DONE";
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Automation;

// This file provides a client that a PAM Control Module can use to control either a
// Velnoria or EP1 running VelnoRia and Helios GT control software.
// The Automation namespace includes classes for the remoting code.


namespace VelnoRia_EP1_Remote
{
    #region Error codes definitions

    // Exception error codes
    public enum RemoteInstrumentError
    {
        //
        // Summary:
        //     No Error
        NoError = 0,
        //
        // Summary:
        //     Other error
        Others = 1,

        //
        // Summary:
        //     Failed to shutdown the Velnoria server
        ShutdownError = 2,
        //
        // Summary:
        //     Failed to execute command
        FailedToExecuteCommand = 2001,
        //
        // Summary:
        //     IFC present, error close chip run
        IFCPresent = 2002,
        //
        // Summary:
        //     No IFC was detected, or IFC was in wrong orientation
        NoIFCorWrongOrientation = 2006,
        //
        // Summary:
        //     A chip barcode has been detected, but it could not be decoded.
        ReadBarcodeFailed = 2008,
        //
        // Summary:
        //     A chip barcode has been detected, but it cannot be recognized as a valid Pelmemex
        //     chip barcode.
        UnknownBarcode = 2009,
        //
        // Summary:
        //     Insufficient vacuum detected on the IFC.
        InsufficientVacuum = 2010,
        //
        // Summary:
        //     Automatic exposure has failed.
        AutoExposureFailed = 2012,
        //
        // Summary:
        //     Autofocus has failed.
        AutoFocusFailed = 2013,
        //
        // Summary:
        //     Capture time too long or too short.
        CaptureTimeFailed = 2014,
        //
        // Summary:
        //     A Microfluidic Control Lines may have failed to be set into requested state.
        InvalidMethod = 2015,
        //
        // Summary:
        //     IFC may be old version with antibody/sample pressure port swapped
        InvalidLoadParameter = 2016,
        //
        // Summary:
        //     IFC not loaded because tape on IFC.
        ChipHasTape = 2017,
        //
        // Summary:
        //     Chip run template full path is not defined
        ChipRunTemplateNotDefined = 2018,
        //
        // Summary:
        //     Chip run destination folder is not defined
        ChipRunFolderNotDefined = 2019,
        //
        // Summary:
        //     Shuttle cover got opened
        ShuttleCoverOpen = 2020,
        //
        // Summary:
        //     Light box door got opened
        LightBoxOpen = 2021,
    }

    #endregion
    
    #region Types definitions
    // Indicate product type
    public enum InstrumentType
    {
        /// <summary>
        /// The numeric values are fixed so that they stay stable across the remoting boundary. The
        /// default enum value 0 is not defined.
        /// </summary>
        Velnoria = 1,
        EP1 = 2,
        Unknown = 3,
    }

    #endregion

}

namespace VelnoRia_EP1_Remote
{
    /// <summary>
    /// Remote client for one instrument server. Instrument commands go through base.Execute,
    /// readings through base.Get and settings through base.Set, each keyed by the string name the
    /// server expects. Connect must succeed before any of these calls are used.
    /// </summary>
    public class PelmemexClient : AutomationAdapter
    {
        public enum VelnoRiaStatus {IDLE, EJECTING, RETRACTING, LOADING, ENGAGING, 
            DISENGAGING, RUNNING, EJECTED, LOADED, ENGAGED, HARDWARE_CLOSED, 
            OPENING_HARDWARE, CLOSING_HARDWARE};

        #region Variables
        /// <summary>
        /// Set true once base.Connect returns, and cleared by Disconnect or by any failure inside
        /// Connect.
        /// </summary>
        private bool isConnected;                           // Indicate if connect to Velnoria.
        /// <summary>
        /// True only while the server lock taken in Connect is held. Disconnect clears it after
        /// Release.
        /// </summary>
        private bool isLocked;                              // Indicate if locked server.
        #endregion

        #region Constructor
        public PelmemexClient(string relativeAddress, int port) : base(relativeAddress, port) { }
        #endregion

        #region Private methods and event handler for self-defendent at remoting.
        
        private void PelmemexClient_AutomationEvent(IAutomationServer sender, AutomationEventHandlerArgs args)
        {
            return;
        }
        #endregion

        #region Properties
        public bool IsConnected
        {
            get { return isConnected; }
        }

        public bool IsLocked
        {
            get { return isLocked; }
        }
        #endregion

        #region Implemented accessed methods from AutomationAdapter base class
        // These methods are derived from Automation.dll in remoting, to implement connect, disconnect and lock.
        public override void Connect(string serverAddress, int port, string serverRelativeAddress)
        {
            try
            {
                base.Connect(serverAddress, port, serverRelativeAddress);

                isConnected = true;

                // The lock is taken right after connecting. If it is refused, the connection just
                // opened is closed again, so no caller is left connected but unlocked.
                if (!base.Lock())
                {
                    isLocked = false;

                    // Disconnect runs while isConnected is true and isLocked is false, so it only
                    // calls base.Disconnect and skips Release.
                    Disconnect();

                    // This throw is caught by the handler below, which clears both flags and
                    // rethrows it. Callers therefore only ever see a RemotingException from
                    // Connect, whatever base call failed.
                    throw new System.Runtime.Remoting.RemotingException();
                }

                isLocked = true;
            }
            catch (Exception exc)
            {
                // Both flags are cleared on any failure, even if base.Connect had already
                // succeeded. A later Disconnect then skips Release and base.Disconnect for this
                // attempt.
                isConnected = false;
                isLocked = false;

                // Only the message is carried over. The original exception type and stack trace
                // are lost.
                throw new System.Runtime.Remoting.RemotingException(exc.Message);
            }            
        }

        public override void Disconnect()
        {
            // Release comes before Disconnect because it needs the live connection. Each step runs
            // only while its own flag is set, so a second Disconnect call does nothing.
            if (isLocked)
            {
                base.Release();

                isLocked = false;
            }

            // If connected then disconnect.
            if (isConnected)
            {
                base.Disconnect();

                isConnected = false;
            }
        }

        public override void OnEvent(IAutomationServer sender, string eventCategory, string eventName, object eventMessage)
        {
            base.OnEvent(sender, eventCategory, eventName, eventMessage);
        }

        // Eject command
        public ExecuteResult Eject()
        {
            return base.Execute("EJECT", null);
        }

        // Engage command
        public ExecuteResult Engage()
        {
            return base.Execute("ENGAGE", null);
        }

        // Retract command
        public ExecuteResult Retract()
        {
            return base.Execute("RETRACT", null);
        }

        // Turn on lamp command for VelnoRia or EP1.
        public ExecuteResult LampOn()
        {
            return base.Execute("LAMP_ON", null);
        }        

        // Load chip
        public ExecuteResult LoadChip()
        {
            return base.Execute("LOAD", null);
        }

        // Load with no chip.
        public ExecuteResult LoadNoChip()
        {
            return base.Execute("LOAD_NO_CHIP", null);
        }

        // Load with barcode
        public ExecuteResult LoadWithBarcode(string barcode)
        {
            // Commands that take arguments send them as an object array in the order the server
            // expects. Commands without arguments pass null instead of an empty array.
            object[] parameters = new object[1];

            parameters[0] = barcode;

            return base.Execute("LOAD_WITH_BARCODE", parameters);
        }
     
        // Create a new run in the given path.
        public ExecuteResult CreateNewRun(string path)
        {
            object[] parameters = new object[1];

            parameters[0] = path;
            return base.Execute("CREATE_NEW_RUN", parameters);
        }

        // Specify a project full path and a chip run output folder, and run the project.
        public ExecuteResult RunIFCProject(string projectFullPath, string chipRunFolder)
        {
            // Order matters: the project path goes first and the output folder second.
            object[] parameters = new object[2];

            parameters[0] = projectFullPath;
            parameters[1] = chipRunFolder;
            return base.Execute("RUN_PROJECT", parameters);
        }

        // Specify a chip run template full path and a chip run output folder, and run the chip run.
        public ExecuteResult RunIFCChipRun(string chipRunTemplateFullPath, string chipRunFolder)
        {
            // Order matters: the template path goes first and the output folder second.
            object[] parameters = new object[2];

            parameters[0] = chipRunTemplateFullPath;
            parameters[1] = chipRunFolder;
            return base.Execute("RUN_CHIP_RUN", parameters);
        }

        // Abort currently running protocol.
        public ExecuteResult AbortRunProtocol()
        {
            return base.Execute("ABORT_PROTOCOL", null);
        }        

        // Skip the wait for system ready.
        public ExecuteResult SkipWait()
        {
            return base.Execute("SKIP_WAIT_FOR_SYSTEM_READY", null);
        }

        // Manual check chip presence or not.
        public ExecuteResult CheckChip()
        {
            return base.Execute("CHECK_CHIP_PRESENCE", null);
        }

        // Determine to ignore failure when Velnoria failed to save chip run.
        public ExecuteResult IgnoreChipRunSaveFailure()
        {
            return base.Execute("SAVE_IGNORE_FAILED", null);
        }

        // Determine to ignore failure when Velnoria failed to copy chip run.
        public ExecuteResult IgnoreChipRunCopyFailure()
        {
            return base.Execute("COPY_IGNORE_FAILED", null);
        }

        // Get barcode string,after loading IFC successfully.
        public string GetBarcode()
        {
            // The direct casts throw InvalidCastException if the server returns a different type.
            // Casting a null to bool in the same way throws NullReferenceException.
            return (string)base.Get("BARCODE");
        }

        // Get status string.
        public string GetStatus()
        {
            return (string)base.Get("STATUS");
        }

        // Get last error string.
        public string GetLastError()
        {
            return (string)base.Get("LAST_ERROR");
        }

        // Get main switch is off or not.
        public bool IsOff()
        {
            // The unboxing cast throws if the server returns null or a value that is not a bool.
            return (bool)base.Get("IS_OFF");
        }

        // Get lamp status string.
        public string GetLampStatus()
        {
            return (string)base.Get("LAMP_STATUS_STRING");
        }

        // Return firmware version.
        public string GetFirmwareVersion()
        {
            return (string)base.Get("FIRMWARE_VERSION");
        }

        // Check is barcode scanner hardware available or not.
        public bool IsBarcodeScannerUnavailable()
        {
            // Keys with the "Environment." prefix are passed to the server unchanged, just like
            // the plain keys.
            return (bool)base.Get("Environment.BarcodeScannerUnavailable");
        }

        // Get list of velnoria's application types
        public object GetVelnoriaApplicationTypes()
        {
            return base.Get("VELNORIA_APPLICATION_TYPES");
        }

        // Check IFC definition file found in Velnoria system or not.
        public bool ChipDefinitionFound()
        {
            return (bool)base.Get("CHIP_DEFINITION_FOUND");
        }

        // Get Chip Definition List
        public object GetChipDefinitionList()
        {
            return base.Get("CHIP_DEFINITION_LIST");
        }

        // Check Velnoria support chip run recovery or not
        public bool HasChipRunRecovery()
        {
            return (bool)base.Get("Environment.HasChipRunRecovery");
        }

        // Get Product type
        public InstrumentType GetInstrumentType()
        {
            // The instrument's type string is matched exactly. Any other value, including
            // different letter case, maps to Unknown. A null result also falls through to the
            // default case.
            switch ((string)base.Get("TYPE_OF_INSTRUMENT"))
            {
                case "VELNORIA":
                    return InstrumentType.Velnoria;
                case "EP1":
                    return InstrumentType.EP1;
                default:
                    return InstrumentType.Unknown;
            }
        }

        // Check instrument have LED light or not.
        public bool HasLEDLight()
        {
            return (bool)base.Get("Environment.IsLEDIllumination");
        }

        // Get status of EP1 light box door open or not.
        public bool IsLightBoxOpen()
        {
            // The light box door and shuttle cover are only queried on EP1. Every other type,
            // Unknown included, reports false without asking the server. Each call also makes an
            // extra round trip to read the instrument type.
            if (GetInstrumentType() == InstrumentType.EP1)
            {
                return (bool)base.Get("IS_LIGHT_BOX_OPEN");
            }
            else
                return false;
        }

        // Get status of EP1 shuttle cover open or not.
        public bool IsShuttleCoverOpen()
        {
            if (GetInstrumentType() == InstrumentType.EP1)
            {
                return (bool)base.Get("IS_SHUTTLE_COVER_OPEN");
            }
            else
                return false;
        }

        // Check Lamp is ready to do amplification or not.
        public bool IsLampReady()
        {
            // Zero or a negative remaining warm-up time counts as ready. For example, 0 s or -3 s
            // gives true, and 0.5 s gives false.
            if (((TimeSpan)base.Get("LAMP_WARMUP_REMAINING_TIME")).TotalSeconds <= 0)
            {
                return true;
            }
            else
                return false;
        }

        // Check camera is ready or not.
        public bool IsCameraReady()
        {
            return (bool)base.Get("Environment.IsCameraReady");
        }

        // Check is lamp locked or not.
        public bool IsLampLocked()
        {
            return (bool)base.Get("Environment.IsLampLocked");
        }

        // Lamp warm up needs time, so provide warm up remaining time
        public TimeSpan GetLampWarmupRemainingTime()
        {
            // Same key as IsLampReady. A value of zero or below means warm-up is complete.
            return (TimeSpan)base.Get("LAMP_WARMUP_REMAINING_TIME");
        }

        // Check system ready to do amplification command or not.
        public bool IsSystemReady()
        {
            // Both the camera and the lamp must be ready. The camera is checked first, and if it
            // is not ready the lamp is never queried.
            if (!IsCameraReady())
            {
                return false;
            }

            if (!IsLampReady())
            {
                return false;
            }

            return true;
        }

        // Remaining protocol run time.
        public TimeSpan GetProtocolRemainedRunTime()
        {
            // The server may return null when no time applies. Both this method and
            // GetProtocolEstimatedTime map null to TimeSpan.Zero, so callers cannot tell "no
            // value" apart from a real zero.
            TimeSpan? ts = (TimeSpan?)base.Get("REMAINING_TIME");

            if (ts != null)
            {
                return (TimeSpan)ts;
            }
            else
                return TimeSpan.Zero;
        }

        // Get estimated protocol time
        public TimeSpan GetProtocolEstimatedTime()
        {
            TimeSpan? ts = (TimeSpan?)base.Get("Environment.ProtocolEstimatedTime");

            if (ts != null)
            {
                return (TimeSpan)ts;
            }
            else
                return TimeSpan.Zero;
        }

        // Check IFC is supported: chip definition found and no chip block tracking.
        public bool IsIFCSupported()
        {
            // The block-tracking flag is only read when a chip definition was found. An IFC counts
            // as supported only if a definition exists and block tracking is off.
            bool isSupported = (bool)base.Get("CHIP_DEFINITION_FOUND");

            if (isSupported)
            {
                isSupported = (!(bool)base.Get("IS_CHIP_BLOCK_TRACKING"));
            }

            return isSupported;
        }

        // Check chip is present or not.
        public bool? GetChipPresenceStatus()
        {
            // The nullable result keeps null, which means the server gave no presence reading.
            // That is distinct from false, which means no chip.
            return (bool?)base.Get("CHIP_PRESENCE");
        }

        // Lamp service warning, to let user know it's time to replace the lamp.
        // Instruments with LED illumination report no warning.
        public bool HasLampServiceWarnning()
        {
            // LED instruments return false without reading the lamp service flag at all.
            if (HasLEDLight())
            {
                return false;
            }

            return (bool)base.Get("LAMP_SERVICE_WARNNING");
        }

        // Skip barcode scan or not.
        public void SetSkipBarcodeScan(bool skip)
        {
            base.Set("SKIP_BARCODE_SCAN", skip);
        }

        // Reset chip present status.
        public void ResetChipPresentStatus()
        {
            // The key is sent with a null value, which acts as a trigger and carries no data.
            base.Set("RESET_CHIP_PRESENT", null);
        }
        #endregion
    }
}

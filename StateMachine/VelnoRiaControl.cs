#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using Pelmemex.VelnoRia.DataModel.SystemCalibrations;
using Pelmemex.VelnoRia.Instruments;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.FunctionalControls;

#endregion

namespace StateMachine
{
    /// <summary>
    /// The constructor only loads data and configuration and throws ApplicationException when the
    /// chemistry or the system configuration cannot be loaded. No device is driven until BootInit
    /// and Boot run.
    /// </summary>
    public class VelnoRiaControl : VelnoRia
    {
        #region Private Data Members

        /// <summary>
        /// Cached controller singletons. They stay null until InitInstrumentsControls fills them,
        /// and that runs from SystemInit inside BootInit. Every hardware method below dereferences
        /// these fields directly, so calling one before BootInit throws NullReferenceException;
        /// only Shutdown's vacuum step catches that.
        /// </summary>
        private   ControlBarcode ObjControlBarcode;
        private   ControlEmissionFilter ObjControlEmissionFilter;
        private   ControlEmissionShutter ObjControlEmissionShutter;
        private   ControlExcitationFilter ObjControlExcitationFilter;
        private   ControlExcitationShutter ObjControlExcitationShutter;
        private   ControlGripper ObjControlGripper;
        private   ControlImageCapture ObjControlImageCapture;
        private   ControlLightSource ObjControlLightSource;
        private   ControlThermoCycler ObjControlThermoCycler;
        private   ControlTransfer ObjControlTransfer;
        private   ControlVacuumChuck ObjControlVacuumChuck;
        private   ControlZStage ObjControlZStage;
        /// <summary>
        /// Used by BootInit to reset the run status after IO init. RunStatusStart, RunStatusDone
        /// and RunStatusError fetch the same singleton again instead of using this field.
        /// </summary>
        private   Functional_ChipRunStatus_Control ObjControlChipRunStatus;
        /// <summary>
        /// Assigned in BootInit, not in InitInstrumentsControls, because it is fetched only when
        /// the IO stage starts.
        /// </summary>
        private   Functional_IO_CONTROL ObjFunctional_IO_CONTROL;
        /// <summary>
        /// Assigned during Boot's capture test. Monitor calls GetCCDTemperature on it, so Monitor
        /// needs Boot to have got at least that far.
        /// </summary>
        private   FunctionalImageCapture ObjFunctionalImageCapture;
        /// <summary>
        /// A field initializer, so the instance exists before the constructor body runs
        /// ReadSystemParameters on it. Later code reads MonitorInputs, SystemConfig,
        /// FocusWavelengthOffsets and ReferenceWaveLength from this same instance.
        /// </summary>
        private   SystemConfigManager ObjSystemConfigManager = SystemConfigManager.GetSingleton();
        /// <summary>
        /// When true, Capture stamps the time of each successful capture into captureTimes,
        /// ParseProtocol clears that list at the start of a run, and a final (non-recovery)
        /// SaveChipRun writes it out through SaveCaptureTimings. Being static, it applies to every
        /// instance at once.
        /// </summary>
        private static bool doCaptureTimings = false;
        /// <summary>
        /// The last status GetLampStatus computed. It is handed back unchanged when a later status
        /// read throws, so callers still get a value.
        /// </summary>
        private   LampStatus LastLampStatus;
        /// <summary>
        /// Capture timestamps for the current run, filled only while doCaptureTimings is true.
        /// </summary>
        private List<DateTime> captureTimes = new List<DateTime>();
        /// <summary>
        /// Set in Boot just after Z_INIT succeeds and before homing. Shutdown closes the motion
        /// card only when this is set, so a shutdown before that point skips the close.
        /// </summary>
        private bool afterOasisInit;
        /// <summary>
        /// Set in Boot when gripper_disable.txt exists. DetectChip, CheckChip, EngageThermocyler
        /// and DisengageThermocyler then skip closing the gripper and sensing the chip. Nothing in
        /// this class sets it back to false once a boot has set it, except the catch in Boot.
        /// </summary>
        private bool disableGripper;

        #endregion

        #region Constructor

        /// <summary>
        /// Construction order matters: directories first, then the registry key, chip definitions,
        /// chemistry data, system parameters and monitor inputs, and last the configuration header
        /// in the log. Failure to load chemistry data or system parameters throws, so no
        /// half-configured instance is returned.
        /// </summary>
        public VelnoRiaControl() : base()
        {
            Logger.Log.Append("Creating VelnoRia");

            // Initialises the application folders before anything reads them: the log header at
            // the end of this constructor and the transition-table file paths in SystemInit both
            // come from XML_FILE_PATH and DATA_FILE_PATH.
            DATA_FILE_PATH.InitAppDirectories();
            XML_FILE_PATH.InitAppDirectories();
            // Sets the application key that the later RegistryAccess reads and writes in this
            // class use. IsVelnoRiaHD sets the same value again right before its own read.
            RegistryAccess.ApplicationKey = "VelnoRia Data Collection";

            // Retrieve list of chips applicable to system
            VelnoRiaChip objVelnoRiaChip = new VelnoRiaChip();
            // Called on an instance, but it fills the static chip list that NumOfChips and
            // CurrestSelectedChip read in the loop below.
            objVelnoRiaChip.RetrieveChipDefinitions();

            // Copies each chip definition by selecting its index through the static
            // CurrentSelectedChipIndex and reading the selected chip. The static selection is
            // therefore left on the last index afterwards. With zero chips the list stays empty,
            // and every later Find on it returns null.
            for (int i = 0; i < VelnoRiaChip.NumOfChips; i++)
            {
                VelnoRiaChip.CurrentSelectedChipIndex = i;
                this.chipDefinitions.Add(VelnoRiaChip.CurrestSelectedChip);
            }

                // load chemistry data
                if (!AppDataCollection.GetSingleton().RetrievePreDefinedAppData(false))
                    throw new ApplicationException("Could not load chemistry data");


            // Get reference to ChemistryData 
            this.dyes = ChemistryData.DyeArray;
            // dyes and probes come from ChemistryData after RetrievePreDefinedAppData has
            // succeeded. Otherwise the constructor has already thrown.
            this.probes = ChemistryData.ProbeTypeArray;



            // ReadSystemParameters signals success only with 1. Any other result throws, so
            // MonitorInputs and the other configuration are never used unloaded.
            if (ObjSystemConfigManager.ReadSystemParameters() != 1)
                throw new ApplicationException("VelnoRia configuration could not be loaded");

            // create monitor inputs from configured values
            foreach (MonitorInput input in ObjSystemConfigManager.MonitorInputs)
            {
                // Each configured input gets a UnitValue whose unit depends on its type. A type
                // not listed in the switch keeps a UnitValue with no unit assigned.
                UnitValue u = new UnitValue();
                switch (input.Type)
                {
                    case MonitorInputType.Current:
                        u.Unit = SIUnits.Volt;
                        break;
                    case MonitorInputType.Temperature:
                        u.Unit = SIUnits.Celsius;
                        break;
                    // Vacuum readings are kept in kilopascal: the Pascal unit is combined with the
                    // kilo prefix.
                    case MonitorInputType.Vacuum:
                        u.Unit = SIUnits.Pascal;
                        u.Prefix = SIPrefixes.kilo;
                        break;
                }
                // a configured input replaces the entry the VelnoRia base made for a required input
                this.monitorValues[input.Name] = new MonitorInputValue(input, u);
                Logger.Log.Append("Adding Monitor Input", input.Name);
            }

            // Builds the software-configuration header for the log. Entries whose value is
            // HeaderSeparator act as section titles, and the key order is the order the entries
            // are added.
            Dictionary<string, object> description = new Dictionary<string, object>();
            description.Add("Application Paths", Logger.Log.HeaderSeparator);
            description.Add("Application Program Directory", DATA_FILE_PATH.ApplicationProgramFolderPath);
            description.Add("Application Data Directory", XML_FILE_PATH.AppDataPath);
            description.Add("Chip Definitions Directory", XML_FILE_PATH.ChipDefinitionsPath);
            description.Add("Configuration Prefix", XML_FILE_PATH.ConfigPrefixPath);

            description.Add("Chip Definitions", Logger.Log.HeaderSeparator);
            foreach (ChipDefinition chipDefinition in this.chipDefinitions)
            {
                // Dictionary.Add throws on a duplicate key, so identical name, GUID and
                // description strings get a numeric suffix. If "Chip - g - d " is taken, "Chip - g
                // - d 2" is tried, then "Chip - g - d 3", and so on until a free key is found.
                string keyname = chipDefinition.Name + " - "+chipDefinition.GUID+" - " + chipDefinition.Description + " ";
                int count = 2;
                if (description.ContainsKey(keyname))
                {
                    while (description.ContainsKey(keyname+count.ToString()))
                    {
                        count++;
                    }
                    keyname += count.ToString();
                }
                description.Add(keyname, chipDefinition.Type);
            }

            description.Add("Chemistry Definitions", Logger.Log.HeaderSeparator);

            // Dyes and probes are numbered from 1 in list order, giving keys such as "Dye 1" and
            // "Probe 1". The counter is reset to 1 before the probe loop so the two sequences do
            // not run on from each other.
            int i2 = 1;
            foreach (Dye dye in this.dyes)
            {
                string keyname = "Dye " + i2.ToString();
                description.Add(keyname, dye.Name);
                i2++;
            }
            i2 = 1;
            foreach (ProbeType probe in this.probes)
            {
                string keyname = "Probe " + i2.ToString();
                description.Add(keyname, probe.Name);
                i2++;
            }

            // log this hardware configuration to the system log and override existing headers if need be
            Logger.Log.AppendHeader("VelnoRia Software Configuration", description);

        }

        #endregion


        /// <summary>
        /// Fetches the twelve device controllers and the chip-run status control into their fields.
        /// The IO and functional image-capture objects are fetched later, in BootInit and Boot.
        /// </summary>
        public void InitInstrumentsControls()
        {
            ObjControlBarcode = ControlBarcode.GetSingleton();
            ObjControlEmissionFilter = ControlEmissionFilter.GetSingleton();
            ObjControlEmissionShutter = ControlEmissionShutter.GetSingleton();
            ObjControlExcitationFilter = ControlExcitationFilter.GetSingleton();
            ObjControlExcitationShutter = ControlExcitationShutter.GetSingleton();
            ObjControlGripper = ControlGripper.GetSingleton();
            ObjControlImageCapture = ControlImageCapture.GetSingleton();
            ObjControlLightSource = ControlLightSource.GetSingleton();
            ObjControlThermoCycler = ControlThermoCycler.GetSingleton();
            ObjControlTransfer = ControlTransfer.GetSingleton();
            ObjControlVacuumChuck = ControlVacuumChuck.GetSingleton();
            ObjControlZStage = ControlZStage.GetSingleton();
            ObjControlChipRunStatus = Functional_ChipRunStatus_Control.GetSingleton();
        }

        /// <summary>
        /// Caches the controllers and then loads each controller's transition table from its own
        /// XML file, before BootInit sets the simulation mode and before any SetState call names a
        /// state. It returns true unconditionally.
        /// </summary>
        private bool SystemInit()
        {
            InitInstrumentsControls();

            // Each controller reads the XML file named after it. The later SetState and Transit
            // calls name states such as BARCODE_INIT and Z_HOME, and these tables are loaded
            // before any of them.
            ObjControlBarcode.RegisterTransitionTable(XML_FILE_PATH.BarcodeXmlFile);
            ObjControlEmissionFilter.RegisterTransitionTable(XML_FILE_PATH.EmissionFilterXmlFile);
            ObjControlEmissionShutter.RegisterTransitionTable(XML_FILE_PATH.EmissionShutterXmlFile);
            ObjControlExcitationFilter.RegisterTransitionTable(XML_FILE_PATH.ExcitationFilterXmlFile);
            ObjControlExcitationShutter.RegisterTransitionTable(XML_FILE_PATH.ExcitationShutterXmlFile);
            ObjControlGripper.RegisterTransitionTable(XML_FILE_PATH.GripperXmlFile);
            ObjControlImageCapture.RegisterTransitionTable(XML_FILE_PATH.ImageCaptureXmlFile);
            ObjControlLightSource.RegisterTransitionTable(XML_FILE_PATH.LightSourceXmlFile);
            ObjControlThermoCycler.RegisterTransitionTable(XML_FILE_PATH.ThermoCyclerXmlFile);
            ObjControlTransfer.RegisterTransitionTable(XML_FILE_PATH.TransferXmlFile);
            ObjControlVacuumChuck.RegisterTransitionTable(XML_FILE_PATH.VacuumChuckXmlFile);
            ObjControlZStage.RegisterTransitionTable(XML_FILE_PATH.ZStageXmlFile);

            return true;
        }

        /// <summary>
        /// Applies one simulation mode to all twelve device controllers. The chip-run status
        /// control is not included. The fields must already be filled by SystemInit. BootInit
        /// passes eSimulationMode.Off, and the method always returns true.
        /// </summary>
        public bool SetOperationMode(eSimulationMode simulationMode)
        {
            ObjControlBarcode.SimulationMode = simulationMode;
            ObjControlEmissionFilter.SimulationMode = simulationMode;
            ObjControlEmissionShutter.SimulationMode = simulationMode;
            ObjControlExcitationFilter.SimulationMode = simulationMode;
            ObjControlExcitationShutter.SimulationMode = simulationMode;
            ObjControlGripper.SimulationMode = simulationMode;
            ObjControlImageCapture.SimulationMode = simulationMode;
            ObjControlLightSource.SimulationMode = simulationMode;
            ObjControlThermoCycler.SimulationMode = simulationMode;
            ObjControlTransfer.SimulationMode = simulationMode;
            ObjControlVacuumChuck.SimulationMode = simulationMode;
            ObjControlZStage.SimulationMode = simulationMode;

            return true;
        }

        /// <summary>
        /// First boot stage: builds and configures the controllers, then resets and initialises the
        /// IO cards. It appends BootInitDone only when every stage passed; otherwise it appends
        /// Error and returns. Log contexts nest as BootInit around Construction and then IO.
        /// Failure paths end with End(2), where success paths call End() for the inner context and
        /// again for the outer one.
        /// </summary>
        public override void BootInit()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("BootInit");


            Logger.Log.Append("Initializing System Components");

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Construction");

            // On failure lastError is set before the event is appended, so whoever reacts to Error
            // can already read the reason.
            if (!SystemInit())
            {
                this.lastError="Could not initialize system components";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(Events[VelnoRiaEventNames.Error]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }

            if (!SetOperationMode(eSimulationMode.Off))
            {
                this.lastError="Could not set operation mode";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(Events[VelnoRiaEventNames.Error]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();


            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("IO");

            Logger.Log.Append("Initializing IO");
            // The IO singleton is reset on both channels before InitIOControls, so initialisation
            // starts from the reset state instead of whatever the cards last held.
            ObjFunctional_IO_CONTROL = Functional_IO_CONTROL.GetSingleton();
            ObjFunctional_IO_CONTROL.Reset(eNI_Pelmemex_Channels.eBoth);
            if (!ObjFunctional_IO_CONTROL.InitIOControls())
            {
                this.lastError = "IO could not be properly initialized";
                Logger.Log.Append(Logger.LogEventLevel.Error, "IO could not be properly initialized");
                AppendEvent(this.Events[VelnoRiaEventNames.Error]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            else
            {
                // The run status is reset only after IO init succeeds.
                ObjControlChipRunStatus.ResetRunStatus();
                Logger.Log.Append("IO was properly initialized");
            }
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            // Appended only when both the construction and the IO stage got through. The outer
            // BootInit context is ended afterwards.
            AppendEvent(this.Events[VelnoRiaEventNames.BootInitDone]);

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Needs a monitor input named "24V" in monitorValues; without it the method appends
        /// MajorError. The reading itself comes straight from the analog channel "24V" of the IO
        /// card, not from monitorValues. PowerPresent or PowerNotPresent is appended depending on
        /// the tolerance check below.
        /// </summary>
        public override void VerifyPower()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("VerifyPower");


            NI6229_IO_Control objInstance = NI6229_IO_Control.GetSingleton();
            if (!this.monitorValues.ContainsKey("24V"))
            {
                this.lastError = "24V monitoring input is not defined. Unable to verify power";
                Logger.Log.AppendError(this.lastError);
                AppendEvent(Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            else 
            {
                // Power counts as present only when the reading is strictly within 0.5 of 24. For
                // example, 23.6 gives |−0.4| < 0.5, so present; 23.5 gives exactly 0.5, so not
                // present, and the same holds for 24.5.
                if (Math.Abs((decimal)objInstance.GetAIChannelValue("24V") - 24.0m) < 0.5m)
                {
                    AppendEvent(Events[VelnoRiaEventNames.PowerPresent]);
                }
                else
                {
                    this.lastError = "Instrument power was not detected";
                    AppendEvent(Events[VelnoRiaEventNames.PowerNotPresent]);
                }
    
            }
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

        }


        /// <summary>
        /// Second boot stage. In order it brings up the barcode reader, thermocycler (and its
        /// firmware), vacuum, arc lamp, Z axis, gripper, transfer axis, emission and excitation
        /// filters, camera and shutters, then runs a one-frame capture test, closes the
        /// thermocycler and runs the wavelength test. The first failing step appends an error event
        /// and returns, leaving every later device uninitialised. BootDone is appended only at the
        /// end.
        /// </summary>
        public override void Boot()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Boot");

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("BarcodeReader");

            Logger.Log.Append("Initializing Barcode Reader");
            string BarcodeReaderState;
            // SetState returns -1 on failure. The BARCODE_DISABLE attempt in the else-if runs only
            // when BARCODE_INIT succeeded, so a reader that initialised is left disabled until
            // LoadChipToBarcode enables it.
            if (ObjControlBarcode.SetState(STATE_NAME.BARCODE_INIT) == -1)
            {
                // barcodeScannerRequired is a nullable bool with three cases. False takes this
                // branch and only warns. True appends Error and stops the boot. Null warns, marks
                // the scanner unavailable and lets the boot continue.
                if (barcodeScannerRequired != null && !barcodeScannerRequired.Value)
                {
                    // Reaching this means that this chip run was recovered and had originally not required a barcode scanner....
                    // Therefore, we will not fail the system and will pretend that is no barcode scanner
                    Logger.Log.Append(Logger.LogEventLevel.Warning, "Barcode reader could not be properly initialized but will not be used. Barcode scanning is now deactivated.");
                    this.skipBarcodeScan = true;
                    this.barcodeScannerRequired = true;
                    this.barcodeScannerUnavailable=true;
                }
                else
                {
                    BarcodeReaderState = "Barcode Reader is NOT detected.";
                    this.lastError = BarcodeReaderState;

                    // Only an explicit true requirement is fatal. When the value is null, the boot
                    // continues with the scanner marked unavailable.
                    if (barcodeScannerRequired != null && barcodeScannerRequired.Value)
                    {
                        Logger.Log.Append(Logger.LogEventLevel.Error, "Barcode reader could not be properly initialized and was specifically required.");
                        AppendEvent(this.Events[VelnoRiaEventNames.Error]);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                        return;

                    }
                    else
                    {
                        Logger.Log.Append(Logger.LogEventLevel.Warning, "Barcode reader could not be properly initialized and was not specifically required. Barcode scanning is now deactivated and user will need to provide barcode");
                        this.barcodeScannerUnavailable = true;
                    }
                }

            }
            else if (ObjControlBarcode.SetState(STATE_NAME.BARCODE_DISABLE) == -1)
            {
                // Same three-way handling as a failed init, applied when the reader initialised
                // but could not be disabled afterwards.
                if (barcodeScannerRequired != null && !barcodeScannerRequired.Value)
                {
                    // Reaching this means that this chip run was recovered and had originally not required a barcode scanner....
                    // Therefore, we will not fail the system and will pretend that is no barcode scanner
                    Logger.Log.Append(Logger.LogEventLevel.Warning, "Barcode reader could not be properly initialized but will not be used. Barcode scanning is now deactivated.");
                    this.skipBarcodeScan = true;
                    this.barcodeScannerRequired = true;
                    this.barcodeScannerUnavailable = true;
                }
                else
                {
                    BarcodeReaderState = "Barcode Reader is found, but Disable the Barcode Reader failed.";
                    this.lastError = BarcodeReaderState;
                    if (barcodeScannerRequired != null && barcodeScannerRequired.Value)
                    {
                        Logger.Log.Append(Logger.LogEventLevel.Error, "Barcode reader could not be properly initialized and was specifically required.");
                        AppendEvent(this.Events[VelnoRiaEventNames.Error]);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                        return;
                    }
                    else
                    {
                        Logger.Log.Append(Logger.LogEventLevel.Warning, "Barcode reader could not be properly initialized and was not specifically required. Barcode scanning is now deactivated and user will need to provide barcode");
                        this.barcodeScannerUnavailable = true;
                    }
                }

            }
            else
            {

                // BarcodeReaderState is only read to fill lastError on the failure branches. On
                // success it is assigned but not used.
                BarcodeReaderState = "Barcode Reader is initialized Successfully.";
                Logger.Log.Append("Barcode reader was properly initialized");
            }
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            // The thermocycler's MajorError event is routed to cycler_MajorError, which turns it
            // into a MajorError event of this object. Boot adds this subscription each time it
            // runs, and no method here removes it.
            Functional_ThermalCycler objThermocycler = Functional_ThermalCycler.GetSingleton();
            objThermocycler.MajorError += new EventHandler(cycler_MajorError);
            
            // Init and the firmware check both need the thermocycler singleton before the vacuum,
            // lamp and motion steps. A failure here appends ERROR by string key and returns.
            if (!objThermocycler.Init(0,0))
            {
                this.lastError = "Error initializing thermocyler";
                Logger.Log.Append(Logger.LogEventLevel.Error, "Thermocycler could not be properly initialized");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }

            // An update appends UpdateFirmware before flashing and UpdateFirmwareDone after it, on
            // both the success and the failure branch. On failure ERROR is appended before
            // UpdateFirmwareDone, so listeners still see a matched pair.
            if (objThermocycler.NeedFirmwareUpdate())
            {
                this.AppendEvent(this.Events[VelnoRiaEventNames.UpdateFirmware]);
                if (!objThermocycler.UpdateFirmware())
                {
                    this.lastError = "Error updating thermocyler firmware";
                    Logger.Log.Append(Logger.LogEventLevel.Error, "Thermocycler firmware could not be updated");
                    this.AppendEvent(this.Events["ERROR"]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);

                    this.AppendEvent(this.Events[VelnoRiaEventNames.UpdateFirmwareDone]);
                    return;
                }
                else
                {
                    this.AppendEvent(this.Events[VelnoRiaEventNames.UpdateFirmwareDone]);
                }
            }

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Vacuum");

            Logger.Log.Append("Releasing vacuum");
            // The vacuum is released by running VACUUM_INIT followed by VACUUM_ON_OFF. The same
            // pair is used in Shutdown, in DisengageThermocyler, and to back out of a failed
            // vacuum in EngageThermocyler. These failure branches log at the default level and
            // leave lastError unchanged.
            if (ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_INIT) == -1)
            {
                Logger.Log.Append("The vacuum could not be released");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;

            }

            if (ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_ON_OFF) == -1)
            {
                Logger.Log.Append("The vacuum could not be released");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("The vacuum was properly released");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();


            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ArcLamp");

            Logger.Log.Append("Initializing arc lamp");
            // Initialises the arc lamp through the light-source controller. Switching the lamp on
            // and off later goes through Lamp_IO_Control instead.
            if (ObjControlLightSource.SetState(STATE_NAME.LAMP_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "The arc lamp could not be properly initialized");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;

            }
            Logger.Log.Append("The arc lamp was properly initialized");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ZAxis");

            Logger.Log.Append("Initializing and moving Z axis to home position");
            // Z_INIT must succeed before Z_HOME. The flag is set between the two, so Shutdown
            // closes the motion card even when homing fails.
            if (ObjControlZStage.SetState(STATE_NAME.Z_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Z axis could not be properly initialized");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            afterOasisInit = true;
            if (ObjControlZStage.SetState(STATE_NAME.Z_HOME) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Z axis could not be properly homed");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Z axis was properly initialized and homed");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();


            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Gripper");

            Logger.Log.Append("Initializing gripper");
            // The gripper is initialised and then opened, so it starts released before any chip is
            // loaded.
            if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Gripper could not be properly initialized");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Releasing gripper");
            if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_OPEN) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Gripper could not be released");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;

            }
            Logger.Log.Append("Gripper was properly initialized and released");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();





            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("TransferAxis");
            // The transfer axis is initialised and then sent to TRANSFER_RETRACT, which this code
            // logs as homing. LoadChipToBarcode and LoadChipToRun rely on that same retract state.
            if (ObjControlTransfer.SetState(STATE_NAME.TRANSFER_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Transfer axis could not be properly initialized");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;

            }

            Logger.Log.Append("Homing transfer axis");
            if (ObjControlTransfer.SetState(STATE_NAME.TRANSFER_RETRACT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Transfer axis could not be homed");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Transfer axis was properly initialized and homed");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();





            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("EmissionFilter");
            // Both filter wheels are initialised and then homed before the capture test, because
            // the test and every later capture position them by index.
            if (ObjControlEmissionFilter.SetState(STATE_NAME.EMISSIONFILTER_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Emission filter could not be properly initialized");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;

            }

            Logger.Log.Append("Homing emission filter");
            if (ObjControlEmissionFilter.SetState(STATE_NAME.EMISSIONFILTER_HOME) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Emission filter could not be homed");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Emission filter was properly initialized and homed");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();


            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ExcitationFilter");

            if (ObjControlExcitationFilter.SetState(STATE_NAME.EXCITATIONFILTER_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Excitation filter could not be properly initialized");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;

            }

            Logger.Log.Append("Homing excitation filter");
            if (ObjControlExcitationFilter.SetState(STATE_NAME.EXCITATIONFILTER_HOME) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Excitation filter could not be homed");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Excitation filter was properly initialized and homed");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();






            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Camera");
            // The camera must be initialised and configured before the capture test arms it.
            if (ObjControlImageCapture.SetState(STATE_NAME.ICAPTURE_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Camera could not be properly initialized");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }

            Logger.Log.Append("Configuring camera");
            if (ObjControlImageCapture.SetState(STATE_NAME.ICAPTURE_CONFIG) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Camera could not be configured");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Camera was properly initialized and configured");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            Logger.Log.Append("Testing image capture sequence");
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("CaptureTest");

            // The capture test needs both shutters initialised. It then drives the same sequence
            // CaptureInternal uses for a real image: open the excitation shutter, wait, arm,
            // start, close the shutter, stop and fetch the image.
            if (ObjControlEmissionShutter.SetState(STATE_NAME.EMISSIONSHUTTER_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not initialize emission shutter");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;

            }

            if (ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATIONSHUTTER_INIT) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not initialize excitation shutter");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;

            }
            Logger.Log.Append("Emission and excitation shutters initialized");

            // The second argument is the slot CaptureInternal fills with an image's exposure time,
            // so the test frame uses 0.5.
            if (ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATIONSHUTTER_OPEN_CMD, 0.5f, 0) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not trigger excitation shutter opening");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            if (ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATIONSHUTTER_WAIT_OPEN) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not open excitation shutter");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Excitation shutter opened");


            if (ObjControlImageCapture.SetState(STATE_NAME.CAPTURE_ARM) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not arm camera for image capture");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }

            if (ObjControlImageCapture.SetState(STATE_NAME.CAPTURE_START) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not start image capture");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Image capture started");

            // The excitation shutter is closed after the capture starts and before it is stopped,
            // the same order as in CaptureInternal.
            if (ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATIONSHUTTER_CLOSE) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not close excitation shutter");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }

            if (ObjControlImageCapture.SetState(STATE_NAME.CAPTURE_STOP) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not stop image capture");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            Logger.Log.Append("Image capture stopped");

            // Saving to file is switched off only around the test frame's transfer, so the test
            // image is not written. It is switched back on both on the failure path and after
            // success.
            ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            ObjFunctionalImageCapture.SaveImageDataToFile = false;
            if (ObjControlImageCapture.SetState(STATE_NAME.CAPTURE_GETIMAGE) == -1)
            {
                Logger.Log.Append(Logger.LogEventLevel.Error, "Could not transfer image data from camera");
                ObjFunctionalImageCapture.SaveImageDataToFile = true;
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            ObjFunctionalImageCapture.SaveImageDataToFile = true;

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Thermocycler");

            // Deactivates the thermocycler after its boot checks. An exception counts the same as
            // a false result, and both abort the boot with ERROR.
            bool thermoCloseResult = false;
            try
            {
                // Close the cycler
                thermoCloseResult = Functional_ThermalCycler.GetSingleton().SetActive(false);
            }
            catch
            {
                thermoCloseResult = false;
            }

            if (!thermoCloseResult)
            {
                this.lastError = "Error closing thermocyler";
                Logger.Log.Append(Logger.LogEventLevel.Error, "Thermocycler could not be properly closed.");
                AppendEvent(this.Events["ERROR"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }

            Logger.Log.Append("Thermocycler was properly initialized");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();


            string wlsResult = string.Empty;
            // The status sign decides the outcome: above zero the returned text is logged and the
            // boot continues, below zero the boot fails with Error, and zero continues without
            // logging.
            int wlsStatus = ExcitationWaveLengthSelectionTesting.GetSingleton().ValidWaveLengthSelection(ref wlsResult);

            if (wlsStatus > 0)
            {
                Logger.Log.Append(wlsResult);
            }
            else if (wlsStatus < 0)
            {
                this.LastError = "Wavelength Testing Failed.  Please try again.";
                Logger.Log.Append(Logger.LogEventLevel.Error, "Wavelength Testing Failed");
                this.AppendEvent(this.Events[VelnoRiaEventNames.Error]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                return;
            }
            // BootDone is appended before the gripper-disable check and the hardware header are
            // processed.
            this.AppendEvent(this.Events[VelnoRiaEventNames.BootDone]);

            // Check to see if this instrument has the gripper disabled.
            try
            {
                // The mere presence of this file in the application folder disables the gripper.
                // An exception from the check leaves disableGripper false. An absent file leaves
                // the field as it was.
                if (File.Exists(Path.Combine(DATA_FILE_PATH.ApplicationFolderPath, "gripper_disable.txt")))
                {
                    disableGripper = true;
                    Logger.Log.Append("Gripper is disabled");
                }
            }
            catch
            {
                disableGripper = false;
            }


            Logger.Log.Append("The system was sucessfully booted. (Hardware configuration follows)");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            // log this hardware configuration to the system log and override existing headers if need be
            Dictionary<string, object> description = new Dictionary<string, object>();
            // The hardware configuration header is written with an empty dictionary, so it carries
            // only its title.
            Logger.Log.AppendHeader("VelnoRia Hardware Configuration", description);
        }

        /// <summary>
        /// Runs when the thermocycler raises MajorError. It logs the cycler's own last error and
        /// appends MajorError to this object's events.
        /// </summary>
        void cycler_MajorError(object sender, EventArgs e)
        {
            Logger.Log.Append(Logger.LogEventLevel.Error,string.Format("Cycler error {0}", Functional_ThermalCycler.GetSingleton().GetLastError()));

            this.AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
        }

        /// <summary>
        /// Best-effort shutdown after an error. RunStatusError and Shutdown each run in their own
        /// try, so an exception in one does not skip the other. ShutdownDone is appended here even
        /// if Shutdown threw before appending its own.
        /// </summary>
        public override void ShutdownError()
        {
            try
            {
                RunStatusError();
            }
            catch
            {
            }
            try
            {
                Shutdown();
            }
            catch
            {

            }

            this.AppendEvent(this.Events[VelnoRiaEventNames.ShutdownDone]);
        }

        /// <summary>
        /// Shuts the hardware down in a fixed order: clear monitor values, release the vacuum,
        /// wait, stop the time dispatcher, power down the thermocycler, switch the lamp to its
        /// countdown and LED off, close the IO cards and, if it was opened, the motion card. Only
        /// the vacuum step is guarded. An exception in any later call ends the method before
        /// ShutdownDone; ShutdownError catches that case.
        /// </summary>
        public override void Shutdown()
        {


            // Clears every monitor value to null before touching hardware. IsCameraReady reads the
            // CCD temperature's Value and throws while it is null.
            foreach (MonitorInputValue value in this.monitorValues.Values)
            {
                // nullify values
                value.Update(null);
            }

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Shutdown");

            Logger.Log.Append("Releasing vacuum");
            try
            {

                // Exceptions are swallowed here, including the NullReferenceException raised when
                // SystemInit never ran.
                ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_INIT);
                ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_ON_OFF);
            }
            catch
            {
            }



            // Blocks the calling thread for two seconds after the vacuum commands and before the
            // time dispatcher is stopped.
            System.Threading.Thread.Sleep(2000);

            Logger.Log.Append("Stopping time dispatcher");
            TimeDispatcher.GetSingleton().Stop();


            Logger.Log.Append("Setting thermocycler to default temperature");
            // Puts the thermocycler controller in its default configuration and then cuts power
            // through TurnThermocyclerOff, which also closes the cycler.
            ObjControlThermoCycler.SetState(STATE_NAME.THERMOCYCLER_DEFCONFIG);
            TurnThermocyclerOff();

            Logger.Log.Append("Activate lamp count-down");
            Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
            // Shutdown enables the service countdown that LockLamp disables and turns off LED
            // power. The arc lamp's own on/off state is not changed here.
            objLampControl.EnableLampServiceCountdown(true);
            objLampControl.LEDLampPower(false);


            Logger.Log.Append("Closing IO channels");
            Functional_IO_CONTROL.CloseINCardsControl();


            Logger.Log.Append("Closing Oasis card");
            // Closes the motion card only when Boot got past Z_INIT.
            if (afterOasisInit)
            {
                Oasis4i_Control.CloseMotionCard();
            }

            this.AppendEvent(this.Events[VelnoRiaEventNames.ShutdownDone]);

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        private void CloseInstrumentsControls()
        {
        }

        /// <summary>
        /// Switches the arc lamp through Lamp_IO_Control. Switching off also clears lampLocked.
        /// </summary>
        public override void SwitchLamp(bool onOff)
        {
            Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
            if (onOff)
                objLampControl.TurnLamp(Lamp_IO_Control.eLampState.ON);
            else
            {
                objLampControl.TurnLamp(Lamp_IO_Control.eLampState.OFF);
                // Once unlocked, lamp read failures and out-of-range monitor values become fatal
                // again in GetLampStatus, GetLampWarmUpRemainingTime and Monitor.
                this.lampLocked = false;
            }

        }

        // make sure that is the lamp is in the process of warming up, it will not abort the run
        public override void LockLamp(bool b)
        {
            // Locking disables the lamp service countdown and sets lampLocked, which makes lamp
            // read failures non-fatal and lets Monitor continue past out-of-range values.
            // EngageThermocyler locks the lamp after switching it on; DisengageThermocyler unlocks
            // it without switching it off.
            Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
            objLampControl.EnableLampServiceCountdown(!b);
            this.lampLocked = b;
        }

        /// <summary>
        /// These three forward run start, success and error to the chip-run status singleton.
        /// BootInit resets that status after IO init.
        /// </summary>
        public override void RunStatusStart()
        {
            Functional_ChipRunStatus_Control.GetSingleton().RunStarted();
        }

        public override void RunStatusDone()
        {
            Functional_ChipRunStatus_Control.GetSingleton().RunSuccessful();
        }

        public override void RunStatusError()
        {
            Functional_ChipRunStatus_Control.GetSingleton().RunError();
        }

        /// <summary>
        /// Returns the status of the arc lamp
        /// </summary>
        /// <returns>The status</returns>
        public override LampStatus GetLampStatus()
        {
            // Maps the lamp state to OFF, READY or WARMING_UP and caches the result in
            // LastLampStatus. On an exception the cached value is returned, so the caller sees the
            // previous status, or the default LampStatus when none was computed yet.
            try
            {
                Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
                // Starts as UNKNOWN. If the read leaves it unchanged, it is treated as on and
                // falls through to the readiness check.
                Lamp_IO_Control.eLampState eLampState = Lamp_IO_Control.eLampState.UNKNOWN;
                objLampControl.GetLampStatus(ref eLampState);
                // Only OFF counts as off. Every other state, including UNKNOWN, is reported as
                // READY or WARMING_UP depending on GetLampReadyStatus.
                if (eLampState == Lamp_IO_Control.eLampState.OFF)
                {
                    this.LastLampStatus = LampStatus.OFF;
                    return this.LastLampStatus;
                }
                else
                {
                    TimeSpan TimeSpanLampWarmUpRemaining = new TimeSpan();
                    if (objLampControl.GetLampReadyStatus(ref TimeSpanLampWarmUpRemaining))
                    {
                        this.LastLampStatus = LampStatus.READY;
                        return this.LastLampStatus;
                    }
                    else
                    {
                        this.LastLampStatus = LampStatus.WARMING_UP;
                        return this.LastLampStatus;
                    }
                }
            }
            catch (Exception e)
            {
                // While the lamp is locked, a read failure is logged at Info and the last status
                // is returned with no event.
                if (lampLocked)
                {
                    // do not flag this as a bad error
                    Logger.Log.Append(Logger.LogEventLevel.Info, "GetLampStatus() failed during lamp Locked: "+e.Message);
                    return this.LastLampStatus;
                }
                // Unlocked, a read failure is fatal: lastError is set and MajorError appended
                // before the cached status is returned.
                this.lastError = "GetLampStatus() failed: " + e.Message;
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return this.LastLampStatus;
            }
        }

        /// <summary>
        /// Returns time remaining for the lamp
        /// </summary>
        /// <returns>The time remaining</returns>
        public override TimeSpan GetLampCountDownRemainingTime()
        {
            Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
            // The countdown arrives as seconds in a double and is split into hours, minutes and
            // seconds, truncating any fraction. For 3725.7 the result is 1 h, (62 % 60) = 2 min
            // and (3725 % 60) = 5 s, giving 1:02:05. Hours are not reduced modulo 24: 90000 s
            // gives TimeSpan(25, 0, 0), which is one day and one hour.
            double iCountDownRemaining = 0;
            objLampControl.GetLampCountDownRemaining(ref iCountDownRemaining);
            return new TimeSpan(
                (int)(iCountDownRemaining / 3600),
                (int)(iCountDownRemaining / 60) % 60,
                (int)(iCountDownRemaining) % 60);
        }

        /// <summary>
        /// Returns the lamp warm up remaining time
        /// </summary>
        /// <returns>The warm up remaining time</returns>
        public override TimeSpan GetLampWarmUpRemainingTime()
        {
            // Returns only the TimeSpan that GetLampReadyStatus fills through its ref argument and
            // ignores its bool result. On an exception it returns whatever the TimeSpan held,
            // which is zero unless the call had already written to it.
            Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
            TimeSpan TimeSpanLampWarmUpRemaining = new TimeSpan();
            try
            {
                objLampControl.GetLampReadyStatus(ref TimeSpanLampWarmUpRemaining);
                return TimeSpanLampWarmUpRemaining;
            }
            catch (Exception e)
            {
                // Same lock rule as GetLampStatus: a failure while locked is logged at Info and
                // returns without an event. Unlocked, it sets lastError and appends MajorError.
                if (lampLocked)
                {
                    // do not flag this as a bad error
                    Logger.Log.Append(Logger.LogEventLevel.Info, "GetLampWarmUpRemainingTime() failed during lamp Locked:" + e.Message);
                    return TimeSpanLampWarmUpRemaining;
                }
                this.lastError = "GetLampWarmUpRemainingTime() failed: " + e.Message;
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return TimeSpanLampWarmUpRemaining;
            }
        }

        /// <summary>
        /// Reset the lamp count down timer by switching the lamp on
        /// </summary>
        public override void ResetLampCountDownTimer()
        {
            // Resetting the countdown is done by switching the lamp on, which does not touch
            // lampLocked.
            SwitchLamp(true);
        }

        /// <summary>
        /// Resets the lamp life time.
        /// </summary>
        public override void ResetLampLifetime()
        {
            Lamp_IO_Control lampIOControl = Lamp_IO_Control.GetSingleton();
            lampIOControl.ResetLifeTime();
        }

        /// <summary>
        /// Return information on hardware lamp.
        /// Lamp lifetime is defined in hardware as well.
        /// </summary>
        /// <returns></returns>
        public override LampInformation? GetLampInformation()
        {
            // Returns null when either lifetime value cannot be read, so callers must handle a
            // missing result. temp is reused for both reads, and each read overwrites it.
            Lamp_IO_Control lampIOControl = Lamp_IO_Control.GetSingleton();
            LampInformation result = new LampInformation();
            double temp = 0;

            // Get both lifetime and used lifetime from hardware and convert to hours from seconds
            if (lampIOControl.GetExpectedLifeTime(ref temp))
            {
                // Hardware values are seconds; integer division truncates to whole hours, so 7199
                // s gives 1 h and 3599 s gives 0.
                result.Lifetime = (int)(temp / 3600);
            }
            else
            {
                return null;
            }
            
            if (lampIOControl.GetUsedTime(ref temp))
            {
                // Used lifetime is converted the same way. Remaining lifetime is then clamped at
                // zero: a lifetime of 1000 h with 1200 h used gives 0 rather than −200.
                result.UsedLifetime = (int)(temp / 3600);
            }
            else
            {
                return null;
            }

            // Generated reminaing lamp life.
            result.RemainingLifetime = Math.Max(0, result.Lifetime - result.UsedLifetime);

            // And finally, get values of day and after hour timers.
            int dayTimer = 0, idleTimer = 0;
            // The result of GetIdleTimes is not checked. If it does not set the two counters, both
            // timers are reported as 0.
            lampIOControl.GetIdleTimes(ref dayTimer, ref idleTimer);
            result.AfterHourTimer = idleTimer;
            result.DayTimer = dayTimer;
            return result;
        }


        /// <summary>
        /// Sets the time of day to start the after hour time count countdown
        /// </summary>
        /// <param name="time">The time of the day</param>
        public override void SetLampAfterHourTime(DateTime time)
        {
            Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
            objLampControl.SetLampAfterHourTime(time);

        }

        /// <summary>
        /// Gets the time of day to start the after hour time count countdown
        /// </summary>
        /// <returns>The time of each day</returns>
        public override DateTime GetLampAfterHourTime()
        {
            Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
            return objLampControl.GetLampAfterHourTime();
        }

        /// <summary>
        /// Clears any pending abort and resets the activity text to Idle before moving. It then
        /// ejects the tray and opens the gripper; either failure appends MajorError and returns
        /// before EjectDone.
        /// </summary>
        public override void Eject()
        {
            IsAbortRequested = false;
            CurrentActivity = "Idle";

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Eject");

            if (ObjControlTransfer.SetState(STATE_NAME.TRANSFER_EJECT) == -1)
            {
                this.lastError = "Major error while ejecting transfer tray";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            // Opening to eGripperPos.Open releases anything the gripper holds, so a chip on the
            // ejected tray is free to be removed.
            if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Open, 0) == -1)
            {
                this.lastError = "Major error while releasing gripper";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                this.AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            AppendEvent(this.Events[VelnoRiaEventNames.EjectDone]);
            Logger.Log.Append("Transfer tray was properly ejected");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Retracts the tray and reports RunLoadingDone, the same event LoadChipToRun appends when
        /// it finishes.
        /// </summary>
        public override void Retract()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Retract");
            if (ObjControlTransfer.SetState(STATE_NAME.TRANSFER_RETRACT) == -1)
            {
                this.lastError = "Major error while retracting transfer tray";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            AppendEvent(this.Events[VelnoRiaEventNames.RunLoadingDone]);
            Logger.Log.Append("Transfer tray was properly retracted");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// With the gripper enabled, closes it to the Loaded position and asks it whether a chip is
        /// held. With no chip it reopens the gripper and appends NoChip. With a chip it leaves the
        /// gripper closed and appends DetectedChip.
        /// </summary>
        public override void DetectChip()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ChipDetection");
            if (!disableGripper)
            {
                // A failure to close is a hardware fault and appends MajorError, unlike a missing
                // chip, which appends NoChip.
                if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Loaded, 0) == -1)
                {
                    this.lastError = "Gripper could not be closed";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }

                if (!this.ObjControlGripper.IsChipLoaded())
                {
                    if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Open, 0) == -1)
                    {
                        this.lastError = "Gripper could not be released";
                        Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                        AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return;
                    }
                    // A chip missing or placed the wrong way both read as not loaded.
                    // IsChipPresent is cleared before NoChip is appended.
                    this.lastError = "No IFC or incorrect IFC orientation detected";
                    Logger.Log.Append(this.lastError);
                    this.IsChipPresent = false;
                    AppendEvent(this.Events[VelnoRiaEventNames.NoChip]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }
                else
                {
                    this.IsChipPresent = true;
                    Logger.Log.Append("Chip was properly detected");
                }
            }
            else
            {
                // With the gripper disabled, the gripper is opened without checking the result,
                // IsChipPresent is left unchanged, and DetectedChip is appended regardless.
                this.ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Open, 0);
                Logger.Log.Append("Gripper is disabled");
            }
            AppendEvent(this.Events[VelnoRiaEventNames.DetectedChip]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Senses the chip the same way as DetectChip but always reopens the gripper afterwards,
        /// and only updates IsChipPresent. On success it appends no event; only a gripper failure
        /// appends MajorError.
        /// </summary>
        public override void CheckChip()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("CheckingChip");
            if (!disableGripper)
            {
                if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Loaded, 0) == -1)
                {
                    this.lastError = "Gripper could not be closed";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }

                // IsChipPresent is set before the gripper is reopened, so it reflects the reading
                // even if the release that follows fails.
                if (!this.ObjControlGripper.IsChipLoaded())
                {
                    this.IsChipPresent = false;
                }
                else
                {
                    this.IsChipPresent = true;
                }
                if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Open, 0) == -1)
                {
                    this.lastError = "Gripper could not be released";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }

            }
            else
            {
                this.ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Open, 0);
                Logger.Log.Append("Gripper is disabled");
            }
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }


        /// <summary>
        /// Enables the barcode reader and then retracts the tray, so the chip is carried past an
        /// active reader. Success appends BarcodeLoadingDone; either failure appends MajorError.
        /// </summary>
        public override void LoadChipToBarcode()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("LoadChipToBarcode");
            // Uses Transit rather than SetState, as ScanChip does for BARCODE_GET and
            // BARCODE_DISABLE.
            if (ObjControlBarcode.Transit(STATE_NAME.BARCODE_ENABLE) == -1)
            {
                this.lastError = "Barcode reader could not be enabled";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            // force transfer axis to the home position, even if already there

            if (ObjControlTransfer.SetState(STATE_NAME.TRANSFER_RETRACT) == -1)
            {
                this.lastError = "The transfer tray could not be moved in";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            
            Logger.Log.Append("Chip was properly loaded to barcode");
            AppendEvent(Events[VelnoRiaEventNames.BarcodeLoadingDone]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Reads the barcode, always tries to disable the reader afterwards, then checks the length
        /// and looks up the matching chip definition. BarcodeRead is appended even when no chip
        /// definition matches.
        /// </summary>
        public override void ScanChip()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ScanChipBarcode");
            // A failed read is remembered here instead of returning at once, so the reader is
            // still disabled before the method returns.
            bool scanningSucceeded = true;

            // From the Manual "barcode scanner will timeout after approx. 10 seconds".
            if (ObjControlBarcode.Transit(STATE_NAME.BARCODE_GET) == -1)
            {
                this.lastError = "Unable to read string from the barcode eeader.";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.BarcodeReadFailed]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                scanningSucceeded = false;
            }
            else
            {
                // ScanBarcode is only replaced on a successful read. After a failed read it keeps
                // its previous value.
                this.ScanBarcode = ObjControlBarcode.BarcodeString;
            }

            // A failed disable appends MajorError and returns even when the read succeeded, and by
            // then ScanBarcode already holds the new value.
            if (ObjControlBarcode.Transit(STATE_NAME.BARCODE_DISABLE) == -1)
            {
                this.lastError = "Failed to disable the Barcode Reader.";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            // BarcodeReadFailed was already appended above, so a failed read only returns here.
            if (scanningSucceeded == false)
            {
                return;
            }

            Logger.Log.Append("Chip barcode was properly read",
                Logger.Log.FormatContent("Barcode", ScanBarcode));

            // Barcodes shorter than 10 characters are rejected: a 9-character code fails and a
            // 10-character code passes.
            if (ScanBarcode.Length < 10)
            {
                this.lastError = "Invalid barcode length (< 10)";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError,
                    Logger.Log.FormatContent("Length", this.ScanBarcode.Length));
                AppendEvent(this.Events[VelnoRiaEventNames.BarcodeReadFailed]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            // List.Find returns the first definition that claims the barcode, or null when none
            // does. The null is stored too, replacing any earlier definition, and ValidateProtocol
            // later rejects a run with no chip definition.
            this.chipDefinition = chipDefinitions.Find(definition => definition.IsMyManufactureID(ScanBarcode));
            if (chipDefinition == null)
                Logger.Log.Append(Logger.LogEventLevel.Warning, "No matching chip definition found");
            else
                Logger.Log.Append(Logger.LogEventLevel.Debug, "Matching chip definition found",
                    Logger.Log.FormatContent("Name", chipDefinition.Type));
            this.AppendEvent(this.Events[VelnoRiaEventNames.BarcodeRead]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Checks the barcode held in chipBarcode, copies it into ScanBarcode, and looks up its
        /// chip definition. Results use the string-keyed events BARCODE_INVALID and BARCODE_VALID,
        /// not VelnoRiaEventNames.
        /// </summary>
        public override void ValidateBarcode()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("BarcodeValidation");
            // Null and empty are both rejected before the length check, so Length is never read on
            // null.
            if (string.IsNullOrEmpty(this.chipBarcode))
            {
                this.lastError = "Empty barcode";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                this.AppendEvent(this.Events["BARCODE_INVALID"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            // Add some basic barcode barcode QC checking
            if (this.chipBarcode.Length < 10)
            {
                // Same 10-character minimum as ScanChip: "ABC123456" (9) is invalid and
                // "ABC1234567" (10) passes.
                this.lastError = "Invalid barcode length (< 10)";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError,
                    Logger.Log.FormatContent("Length", this.chipBarcode.Length));
                AppendEvent(this.Events["BARCODE_INVALID"]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            Logger.Log.Append("Barcode was validated", Logger.Log.FormatContent("Barcode", this.chipBarcode));

            // The lookup result goes into a local first, then becomes the run's chip definition
            // even when it is null; only a warning is logged for null.
            ChipDefinition chipDefinition = this.chipDefinitions.Find(definition => definition.IsMyManufactureID(this.chipBarcode));

            // Copying into ScanBarcode makes a typed barcode take the same path as a scanned one:
            // ParseProtocol writes ScanBarcode into the chip run, and CalibrateCapture checks its
            // prefix.
            this.ScanBarcode = this.chipBarcode;
            this.chipDefinition = chipDefinition;

            if (chipDefinition == null)
                Logger.Log.Append(Logger.LogEventLevel.Warning, "No matching chip definition found");
            else
                Logger.Log.Append(Logger.LogEventLevel.Debug, "Matching chip definition found",
                    Logger.Log.FormatContent("Name", chipDefinition.Type));
            // A valid barcode with no matching chip definition still gets BARCODE_VALID.
            this.AppendEvent(Events["BARCODE_VALID"]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Makes sure the tray is retracted before a run, then appends RunLoadingDone.
        /// </summary>
        public override void LoadChipToRun()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("LoadChipToRun");

            // Unlike LoadChipToBarcode, which always sends TRANSFER_RETRACT, this skips the
            // command when the controller already reports that state.
            if (this.ObjControlTransfer.CurrentState != STATE_NAME.TRANSFER_RETRACT)
            {
                if (ObjControlTransfer.SetState(STATE_NAME.TRANSFER_RETRACT) == -1)
                {
                    this.lastError = "Transfer tray could not be moved in";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }
            }

            Logger.Log.Append("Chip was properly loaded");
            AppendEvent(this.Events[VelnoRiaEventNames.RunLoadingDone]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Prepares the chip for a run. In order it activates the thermocycler at 20, opens the
        /// gripper, lowers Z to the vacuum position, confirms a chip with the gripper, and pulls
        /// and verifies the vacuum. On success it appends ThermocylerEngaged and switches the lamp
        /// on and locks it. Hardware failures append MajorError; a missing chip appends ChipHasTape
        /// and a weak vacuum ChipBadVacuum.
        /// </summary>
        public override void EngageThermocyler()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("EngageThermocycler");
            Functional_ThermalCycler objThermocycler = Functional_ThermalCycler.GetSingleton();
            // SetActive(true) must succeed before SetTemperature is sent to the cycler.
            if (!objThermocycler.SetActive(true))
            {
                this.lastError = "Thermocycler could not be initialized";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            if (!objThermocycler.SetTemperature(20f, Functional_ThermalCycler.eSetTemperatureState.Power_On))
            {
                this.lastError = "Unable to set thermocycler to default temperature";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            Logger.Log.Append("Thermocycler was properly initialized");


            // The gripper is opened before Z moves, so it is released while Z travels.
            if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Open, 0) == -1)
            {
                this.lastError = "Gripper could not be released";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            Logger.Log.Append("Gripper was properly released");


            // Z_MOVE only starts the motion; the Z_WAIT transit below blocks until the position is
            // reached or fails.
            if (ObjControlZStage.SetState(STATE_NAME.Z_MOVE, eZStagePos.Vacuum_On, 0) == -1)
            {
                this.lastError = "Z Axis could not be moved to the vacuum_on position";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;

            }
            Logger.Log.Append("Z Axis move to the vacuum_on position was properly started");


            if (ObjControlZStage.Transit(STATE_NAME.Z_WAIT) == -1)
            {
                this.lastError = "Z Axis could not reach the vacuum_on position";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            Logger.Log.Append("Z Axis reached the vacuum_on position");



            if (!disableGripper)
            {

                // The chip is sensed only after Z has reached the vacuum position.
                if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Loaded, 0) == -1)
                {
                    this.lastError = "The gripper could not be closed";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }
                Logger.Log.Append("The gripper was properly closed");
                // The sensing result is read while the gripper is closed and kept in a local, so
                // the gripper can be reopened before the result is acted on.
                bool isChipLoaded = this.ObjControlGripper.IsChipLoaded();

                if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Open, 0) == -1)
                {
                    this.lastError = "The gripper could not be released";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }

                if (!isChipLoaded)
                {
                    this.lastError = "No chip was detected";
                    Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                    // A missing chip is reported through ChipHasTape, with lastError set to "No
                    // chip was detected". The vacuum is not engaged on this path.
                    this.AppendEvent(this.Events[VelnoRiaEventNames.ChipHasTape]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;

                }
            }
            else
            {
                // With the gripper disabled, chip sensing is skipped and the vacuum step runs
                // without it.
                Logger.Log.Append("Gripper is disabled");
            }
            // VACUUM_INIT is followed by the VACUUM_WAIT_ON transit, which fails when the holding
            // level is not reached.
            if (ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_INIT) == -1)
            {
                this.lastError = "Error initializing vacuum";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            if (ObjControlVacuumChuck.Transit(STATE_NAME.VACUUM_WAIT_ON) == -1)
            {
                // Backs out of a weak vacuum with the same INIT then ON_OFF pair used to release
                // it elsewhere. Only a failure of the second step is treated as fatal.
                ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_INIT);
                if (ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_ON_OFF) == -1)
                {
                    this.lastError = "Vacuum could not be turned off";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }

                // A weak vacuum is a warning with its own event, ChipBadVacuum, not MajorError.
                this.lastError = "The minimum holding vacuum level could not be reached";
                Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.ChipBadVacuum]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            Logger.Log.Append("Vacuum was properly set and minimum holding vacuum level was reached");

            // ThermocylerEngaged is appended before the lamp is switched on and locked.
            AppendEvent(Events[VelnoRiaEventNames.ThermocylerEngaged]);
            SwitchLamp(true);   
            LockLamp(true);
            Logger.Log.Append("Thermocycler was properly engaged");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Powers the thermocycler down in two steps: close the cycler, ignoring any exception,
        /// then force its power output low through the IO card. Only a failure of the power output
        /// appends MajorError. Shutdown, SetCalibrationTemperature and the temperature methods call
        /// this after their own errors, so a caller can see both events.
        /// </summary>
        public void TurnThermocyclerOff()
        {
            try
            {
                Functional_ThermalCycler.GetSingleton().Close();
            }
            catch
            {
            }

            // insure that the power to the thermocycler is off
            try
            {
                // Drives the ThermalCyclerPowerC digital output false, whether or not Close
                // succeeded.
                NI6229_IO_Control.GetSingleton().SetDOChannel(ePelmemex_Signal_Names.ThermalCyclerPowerC, false);
            }
            catch
            {
                this.lastError = "Thermocycler power could not be turned off";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            Logger.Log.Append("Thermocycler power was turned off");
            
        }

        /// <summary>
        /// Releases the chip after a run. It marks the run successful, clears the abort flag and
        /// current instruction and temperature, deactivates the cycler if open, releases the
        /// vacuum, raises Z to home, closes the gripper unless disabled, and unlocks the lamp. Any
        /// hardware failure appends MajorError and stops the sequence.
        /// </summary>
        public override void DisengageThermocyler()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("DisengageThermocycler");


            // The run is marked successful first, before any hardware step can fail.
            this.RunStatusDone();

            IsAbortRequested = false;
            currentInstruction = null;
            currentTemperature = null;

            var objInstance = Functional_ThermalCycler.GetSingleton();

            // SetActive(false) is attempted only when the cycler reports open. An exception from
            // it is fatal here, unlike in Boot.
            if (objInstance.IsOpen)
            {
                try
                {
                    objInstance.SetActive(false);
                }
                catch
                {
                    this.lastError = "Thermocycler communication could not be set to inactive";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }



            }

            // Same VACUUM_INIT then VACUUM_ON_OFF release pair as in Boot, with each step checked
            // separately.
            if (ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_INIT) == -1)
            {
                this.lastError = "Vacuum could not be released";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;

            }

            if (ObjControlVacuumChuck.SetState(STATE_NAME.VACUUM_ON_OFF) == -1)
            {
                this.lastError = "Vacuum could not be released";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            Logger.Log.Append("Vacuum was properly released");

            // Z_MOVE starts the move to Home and the Z_WAIT transit below waits for it to finish.
            if (ObjControlZStage.SetState(STATE_NAME.Z_MOVE, eZStagePos.Home, 0.01f) == -1)
            {
                this.lastError = "Z Axis could not be moved to home position";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;

            }

            if (ObjControlZStage.Transit(STATE_NAME.Z_WAIT) == -1)
            {
                this.lastError = "Z Axis could not reach home position";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            Logger.Log.Append("Z Axis was properly moved to home position");

            // The gripper is closed to the Loaded position after Z is home, unless disabled.
            if (!disableGripper)
            {

                if (ObjControlGripper.SetState(STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Loaded, 0) == -1)
                {
                    this.lastError = "Gripper could not be closed";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }
                Logger.Log.Append("Gripper was closed");
            }
            else
            {
                Logger.Log.Append("Gripper is disabled");
            }   

            // Unlocking re-enables the lamp service countdown but leaves the lamp switched on.
            LockLamp(false);
            AppendEvent(this.Events[VelnoRiaEventNames.ThermocylerDisengaged]);
            Logger.Log.Append("Thermocycler was properly disengaged");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        #region Protocol Methods

        #region Validate Methods

        /// <summary>
        /// Checks chipRunInformation against the chip definition and its own rules. The first
        /// failed check appends InvalidProtocol and returns. When all pass, it classifies the
        /// protocol and computes the calibration temperature, then appends ProtocolValidated.
        /// </summary>
        public override void ValidateProtocol()
        {
            // Clears any earlier abort and publishes the Validating activity at progress 0 before
            // any check runs.
            IsAbortRequested = false;
            currentActivity = "Validating...";
            currentProgress = 0;
            OnActivityUpdated();

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ProtocolValidation");

            
            // Auto exposure is only allowed with auto focus; auto focus alone is accepted.
            if (this.chipRunInformation.AutoExposure && !this.chipRunInformation.AutoFocus)
            {
                this.lastError = "Cannot auto expose without auto focus";
                Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.InvalidProtocol]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            // ScanChip and ValidateBarcode store null when no definition matches; that run is
            // stopped here.
            if (this.chipDefinition == null)
            {

                this.lastError = "The chip definition is missing or was not defined";
                Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                this.AppendEvent(Events[VelnoRiaEventNames.InvalidProtocol]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            // The chip definition holds a bit mask of supported applications, and the requested
            // application is cast to uint and ANDed with it. For example, a mask of 6 rejects an
            // application value of 1 (6 & 1 = 0) and accepts 2 (6 & 2 = 2).
            if ((chipDefinition.ApplicationTypes & (uint)chipRunInformation.Application) == 0)
            {
                this.lastError = "Incompatible application types between chip definition and requested application";
                Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.InvalidProtocol]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            // A reference dye is required because every capture set builds its first image from
            // it.
            if (this.chipRunInformation.ReferenceDye == null)
            {
                this.lastError = "Invalid Reference Dye";
                Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                this.AppendEvent(Events[VelnoRiaEventNames.InvalidProtocol]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            // At least one probe is needed. The GE application needs at least two.
            if (this.chipRunInformation.Probes.Count < 1)
            {
                this.lastError = "Less than one probe selected";
                Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.InvalidProtocol]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            if (this.chipRunInformation.Application == VelnoRiaApplications.GE && this.chipRunInformation.Probes.Count < 2)
            {
                this.lastError = "SNP application needs at least 2 probes";
                Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.InvalidProtocol]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            // Manual exposure needs an exposure per probe, because ParseProtocol indexes
            // ProbesExposure by each probe. With auto exposure, CalibrateCapture fills that table
            // later.
            if (!this.chipRunInformation.AutoExposure)
            {
                foreach (ProbeType probe in this.chipRunInformation.Probes)
                {
                    if (!this.chipRunInformation.ProbesExposure.ContainsKey(probe))
                    {
                        this.lastError = "No exposure defined for probe " + probe.Name;
                        Logger.Log.Append(Logger.LogEventLevel.Warning, this.lastError);
                        AppendEvent(this.Events[VelnoRiaEventNames.InvalidProtocol]);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return;
                    }
                }
            }

            // Check if protocol model is a meltin curve
            this.IsMeltingProtocol = this.chipRunInformation.Protocol.IsMeltingProtocol();
            // Protocols that are not real-time qPCR are treated as end-point protocols.
            this.IsEndPointProtocol = !this.chipRunInformation.Protocol.IsForRealTimeQPCR();
            // Check temperature at which to calibrate (for auto focus and auto exposure)
            this.chipRunInformation.CalibrationTemperature = (decimal)chipRunInformation.Protocol.GetMinCaptureImageTemperature();

            // The registry may lower the cap on the calibration temperature. A missing value is
            // written back as "20.0".
            decimal MaxCalibrationTemperature = 20.0m;
            string CalTemp;
            if (RegistryAccess.GetValue(RegistryAccess.MaxCalibrationTemperature, out CalTemp))
            {
                // decimal.TryParse sets its out value to 0 when parsing fails, so the cap is reset
                // to 20 explicitly; otherwise a bad registry string would cap calibration at 0.
                if (!decimal.TryParse(CalTemp, out MaxCalibrationTemperature))
                {
                    MaxCalibrationTemperature = 20.0m;
                }
            }
            else
            {
                MaxCalibrationTemperature = 20.0m;
                RegistryAccess.SetValue(RegistryAccess.MaxCalibrationTemperature, "20.0");
            }

            // The lowest capture temperature is capped by the registry maximum and then floored at
            // 20. With a minimum capture of 60: a cap of 20 gives 20, and a cap of 50 gives 50.
            // With a minimum capture of 15 and a cap of 50, min gives 15 and the floor lifts it to
            // 20.
            chipRunInformation.CalibrationTemperature = Math.Min(chipRunInformation.CalibrationTemperature, MaxCalibrationTemperature);
            chipRunInformation.CalibrationTemperature = Math.Max(chipRunInformation.CalibrationTemperature, 20.0m); // Hard limit at room temp.

            // Hard limit to Room temp for PCR runs.
            if (ChipRunInformation.Protocol.IsMeltingProtocol() && ChipRunInformation.Protocol.ContainAmplificationBeforeCapture() == false)
            {
                // A melting protocol with no amplification before capture calibrates at its lowest
                // capture temperature, overriding both the cap and the floor.
                chipRunInformation.CalibrationTemperature = (decimal)chipRunInformation.Protocol.GetMinCaptureImageTemperature();
            }

            // Hard limit to last thermal mix when using direct capture technology.
            double TMTemp = ChipRunInformation.Protocol.GetLastThermalMixTemperature();
            // A thermal-mix temperature above zero wins over every earlier rule. It uses the lower
            // of that temperature and the lowest capture temperature: 55 and 60 give 55.
            if (TMTemp > 0)
            {
                chipRunInformation.CalibrationTemperature = Math.Min((decimal)TMTemp, (decimal)chipRunInformation.Protocol.GetMinCaptureImageTemperature()); 
            }

            // Let the lamp service know a scan was performed on this instrument.  system counts are used for
            // hardware replacement criteria.
            try
            {
                // Counts the chip scan on the lamp service. A failure is only logged and the
                // validation still succeeds.
                Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
                objLampControl.IncrementScanChipCount();
            }
            catch (Exception ex)
            {
                Logger.Log.AppendError("Unable to increment chip scan counter through lamp service: " + ex.Message);
                // Treat as success.  Minimal affect on system.  Invalid values
                // will dissapear as during replacement, since values must always
                // increase on the service.
            }
            AppendEvent(this.Events[VelnoRiaEventNames.ProtocolValidated]);
            Logger.Log.Append("Protocol was validated");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Passes through the thermocycler's tolerance. SetCalibrationTemperature uses it to decide
        /// that the target is reached.
        /// </summary>
        public override decimal TemperatureTolerance
        {
            get
            {
                return Functional_ThermalCycler.GetSingleton().TemperatureTolerance;
            }
        }

        /// <summary>
        /// Turns the validated protocol into the instruction queue and creates the chip run. Steps:
        /// build a timed model, compensate or unroll it, cut it at the resume point, enqueue per
        /// slice a SetTemperature, a Wait and an optional Capture, compute the estimated times,
        /// then fill the chip run from the run information, template or recovery data and the
        /// camera. It appends ProtocolParsed on success and InvalidProtocol when the model or a
        /// capture item cannot be built.
        /// </summary>
        public override void ParseProtocol()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ProtocolParsing");

            // The model takes the first and remaining capture times from CalibrateCapture's timing
            // calibration, or the values already in chipRunInformation.
            ProtocolModelTemplate model = chipRunInformation.Protocol.GetExpertTimeModel( 
                (double)chipRunInformation.CaptureTimeFirst, 
                (double)chipRunInformation.CaptureTimeRemaining);

            ProtocolModelTemplate compensatedModel = null;


            // Check the system level registry key that will force the compensation for the chip.  This can be used
            // to disable compensation for specific run types or all runs on the system.
            bool IsForcePCRCompensation;
            // Compensation is skipped only when the cycler asks to skip it and the
            // ForcePCRCompensation registry value is not true. In every other case the model is
            // compensated.
            IsForcePCRCompensation = RegistryAccess.IsValueTrue(RegistryAccess.ForcePCRCompensation);
            if (Functional_ThermalCycler.GetSingleton().SkipCompensation && !IsForcePCRCompensation)
            {
                // Set PCR Compensation to 1
                compensatedModel = ProtocolModelTranslator.UnrollModel(model);
                Logger.Log.Append("Use Defined PCR Protocol");
            }
            else
            {
                compensatedModel = ProtocolModelTranslator.CompensateModel(model);
                Logger.Log.Append("Use Compensated PCR Protocol");
            }
            // Both translations may return null, and a null model stops parsing with
            // InvalidProtocol.
            if (compensatedModel == null)
            {
                this.lastError = "Could not build compensated protocol model";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                AppendEvent(this.Events[VelnoRiaEventNames.InvalidProtocol]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            Logger.Log.Append("Temperature compensated protocol model was properly built");

            ProtocolModelTemplate sectionedModel;
            bool allCaptureImages = true;
            // With no start location the whole model runs. Otherwise only slices at or after the
            // start are kept, to resume an interrupted run.
            if (this.chipRunInformation.StartLocation == null)
            {
                sectionedModel = compensatedModel;
            }
            else
            {
                // The copy keeps the model's settings but starts with no segments. Kept segments
                // are rebuilt with their name, PCR cycle and repeat and only the slices that pass
                // the test below.
                sectionedModel = new ProtocolModelTemplate(compensatedModel);
                sectionedModel.Segments.Clear();
                for (int i = 0; i < compensatedModel.Segments.Count; i++)
                {
                    ProtocolSegmentTemplate segment = (ProtocolSegmentTemplate)compensatedModel.Segments[i];
                    ProtocolSegmentTemplate keptSegment = new ProtocolSegmentTemplate();
                    keptSegment.Name = segment.Name;
                    keptSegment.PCRCycle = segment.PCRCycle;
                    keptSegment.Repeat = segment.Repeat;
                    bool keptSegmentHasSlices = false;
                    for (int j = 0; j < segment.Slices.Count; j++)
                    {
                        ProtocolSliceTemplate slice = (ProtocolSliceTemplate)segment.Slices[j];
                        bool keepSlice = false;
                        // Slices are compared by original segment index, then repeat, then slice
                        // index. For a start of (2,1,3): (3,0,0) and (2,2,0) are kept, (2,1,3) is
                        // kept, and (2,1,2) and (1,5,9) are dropped.
                        if (slice.ProtocolLocation.OriginalProtocolSegmentIndex > this.chipRunInformation.StartLocation.Value.OriginalProtocolSegmentIndex)
                        {
                            keepSlice = true;
                        }
                        else if (slice.ProtocolLocation.OriginalProtocolSegmentIndex == this.chipRunInformation.StartLocation.Value.OriginalProtocolSegmentIndex)
                        {
                            if (slice.ProtocolLocation.OriginalProtocolRepeat > this.chipRunInformation.StartLocation.Value.OriginalProtocolRepeat)
                            {
                                keepSlice = true;
                            }
                            else if (slice.ProtocolLocation.OriginalProtocolRepeat == this.chipRunInformation.StartLocation.Value.OriginalProtocolRepeat)
                            {
                                if (slice.ProtocolLocation.OriginalProtocolSliceIndex >= this.chipRunInformation.StartLocation.Value.OriginalProtocolSliceIndex)
                                {
                                    keepSlice = true;
                                }
                            }
                        }
                        if (keepSlice)
                        {
                            keptSegment.Slices.Add(slice);
                            keptSegmentHasSlices = true;
                        }
                        else if (slice.CaptureImage)
                        {
                            // A dropped slice that captured images marks that captures already
                            // exist from the interrupted run. The first resumed capture can then
                            // reuse the reference image at index 0 of the recovered images instead
                            // of taking a new one.
                            allCaptureImages = false;
                        }

                    }
                    // Segments with no kept slices are left out entirely, so
                    // sectionedModel.Segments may hold fewer entries than the compensated model.
                    if (keptSegmentHasSlices)
                    {
                        sectionedModel.Segments.Add(keptSegment);
                    }
                }
            }

            // The cycler's maximum design temperature caps every requested slice temperature
            // below.
            decimal maxDesignTmp = Functional_ThermalCycler.GetSingleton().GetMaxDesignTemperature();

            int nbCaptureCycles = 0;

            decimal? tmpWaitingForTemperatureFrom = null;
            // Clears the queue from any previous run before new instructions are added.
            instructions.Clear();

            // build the protocol instructions or all the images sets are captured
            int ImageSetsCount = sectionedModel.GetNumberOfImageSets();
            // Only for barcodes starting with "510" and more than one image set. The first set
            // keeps full exposure and the rest are scaled linearly from 0.2 upward.
            double[] AutoExposureScaling = null;
            if (ScanBarcode != null && ScanBarcode.StartsWith("510") && ImageSetsCount > 1)
            {
                AutoExposureScaling = new double[ImageSetsCount];
                AutoExposureScaling[0] = 1.0;
                // step spreads 0.6 over the sets after the first one. Five sets: step = 0.6/3 =
                // 0.2, giving 1.0, 0.2, 0.4, 0.6, 0.8. Two sets: step = 0, giving 1.0, 0.2. The
                // entries are indexed by nbCaptureCycles, the number of capture instructions built
                // so far.
                double step = ImageSetsCount > 2 ? (1-0.20-0.20)/(ImageSetsCount-2) : 0;
                for (int i=1; i < ImageSetsCount; i++)
                {
                    AutoExposureScaling[i] = 0.2+(i-1)*step;
                }
            }

            for (int iSegment = 0; iSegment < sectionedModel.Segments.Count; iSegment++)
            {
                ProtocolSegmentTemplate segment = (ProtocolSegmentTemplate)(sectionedModel.Segments[iSegment]);
                for (int iSlices = 0; iSlices < segment.Slices.Count; iSlices++)
                {
                    ProtocolSliceTemplate slice = (ProtocolSliceTemplate)(segment.Slices[iSlices]);
                    string Description = this.GetOriginalSliceDescription(chipRunInformation.Protocol, slice);


                    #region Set Temperature

                    SetTemperatureInstruction setTemperatureInstruction = new SetTemperatureInstruction();
                    // The commanded temperature never exceeds the design maximum. A slice at 105
                    // with a maximum of 99 is sent as 99.
                    setTemperatureInstruction.Temperature = Math.Min((decimal)slice.Temperature, maxDesignTmp);
                    setTemperatureInstruction.RampRate = slice.RampRate;
                    setTemperatureInstruction.Wait = slice.WaitToReachTemp;
                    setTemperatureInstruction.Location = slice.ProtocolLocation;
                    setTemperatureInstruction.PCRCycle = slice.PCRCycleIndex;
                    setTemperatureInstruction.LocationDescription = Description;

                    // The first slice has no previous temperature, so its EstimatedTime is left
                    // unset. Later slices divide a rise by 2.5 and a fall by 1.5, truncating
                    // toward zero.
                    if (tmpWaitingForTemperatureFrom != null)
                    {
                        decimal deltaTmp = setTemperatureInstruction.Temperature - tmpWaitingForTemperatureFrom.Value;
                        if (deltaTmp >= decimal.Zero)
                        {
                            // Rising from 60 to 95: 35 / 2.5 = 14.
                            setTemperatureInstruction.EstimatedTime = (int)(deltaTmp / (decimal)2.5);
                        }
                        else
                        {
                            // Falling from 95 to 60: −35 / 1.5 = −23.33, truncated to −23 and
                            // negated to 23.
                            setTemperatureInstruction.EstimatedTime = -(int)(deltaTmp / (decimal)1.5);
                        }
                    }
                    ProtocolSliceTemplate sliceFullModel;
                    sliceFullModel = GetOriginalSlice(chipRunInformation.Protocol, slice);
                    // The next estimate and the capture label start from the original slice's
                    // temperature when that slice has no TempIncrementEndSlice, and from the
                    // capped commanded temperature otherwise.
                    if (sliceFullModel.TempIncrementEndSlice == null)
                    {
                        tmpWaitingForTemperatureFrom = (decimal)(sliceFullModel.Temperature);
                    }
                    else
                    {
                        tmpWaitingForTemperatureFrom = setTemperatureInstruction.Temperature;
                    }


                    // Instructions are queued in execution order: set temperature, wait, then the
                    // optional capture of the same slice.
                    instructions.Enqueue(setTemperatureInstruction);

                    #endregion

                    #region Wait
                    // The hold time is also its own time estimate.
                    WaitInstruction waitInstruction = new WaitInstruction();
                    waitInstruction.WaitTime = slice.Duration;
                    waitInstruction.Location = slice.ProtocolLocation;
                    waitInstruction.PCRCycle = slice.PCRCycleIndex;
                    waitInstruction.LocationDescription = Description;
                    waitInstruction.EstimatedTime = waitInstruction.WaitTime;
                    instructions.Enqueue(waitInstruction);

                    #endregion

                    #region Capture
                    // A capture instruction holds one reference image (real or duplicated)
                    // followed by one image per probe, in probe order. SaveAbortedChipRun and
                    // SaveChipRun rely on that probes + 1 set size when trimming incomplete sets.
                    if (slice.CaptureImage)
                    {
                        CaptureInstruction captureInstruction = new CaptureInstruction();
                        captureInstruction.Location = slice.ProtocolLocation;
                        captureInstruction.PCRCycle = slice.PCRCycleIndex;
                        // The label carries the temperature the slice settles at, rounded to two
                        // decimals. The no-temperature branch is not taken here, because the value
                        // was assigned just above.
                        if (tmpWaitingForTemperatureFrom != null)
                            captureInstruction.LocationDescription = slice.Name + " - Capturing @ " +
                                                                     new UnitValue(SIUnits.Celsius,
                                                                                   Decimal.Round(tmpWaitingForTemperatureFrom.Value,
                                                                                                 2));
                        else
                        {
                            captureInstruction.LocationDescription = slice.Name + " - Capturing";

                        }
                        // After the first capture, reuse the first reference dye image when only the first reference is captured
                        if (!allCaptureImages &&
                            ((chipRunInformation.Application == VelnoRiaApplications.Digital_PCR) 
                            || (chipRunInformation.Application == VelnoRiaApplications.PCR_ROX) 
                            || (chipRunInformation.Application == VelnoRiaApplications.Basic_SNP)) 
                            && this.chipRunInformation.CaptureFirstReferenceOnly)
                        {
                            // Digital PCR, PCR ROX and Basic SNP runs that capture only the first
                            // reference image reuse image index 0 for every later set, instead of
                            // exposing the reference dye again. CaptureInternal copies that
                            // image's metadata.
                            DuplicateReferenceImageItem item = new DuplicateReferenceImageItem();
                            item.SourceIndex = 0;   // append to the very first capture
                            item.Path = chipRunInformation.Path;
                            item.Dye = chipRunInformation.ReferenceDye;
                            captureInstruction.Images.Add(item);
                        }
                        else
                        {
                            // get the image from the passive reference dye info
                            CaptureImageItem item = new CaptureImageItem();
                            // The reference exposure is scaled by the same set factor as the
                            // probes when scaling is active.
                            item.ExposureTime = this.chipRunInformation.ReferenceDyeExposure;
                            if (AutoExposureScaling != null)
                            {
                                item.ExposureTime *= System.Convert.ToDecimal(AutoExposureScaling[nbCaptureCycles]);
                            }

                            item.Path = chipRunInformation.Path;
                            item.Dye = chipRunInformation.ReferenceDye;
                            // BuildCaptureImageItem sets the filters and focus. If a filter or
                            // focus offset is missing the run is rejected as invalid.
                            if (!this.BuildCaptureImageItem(item,
                                                            chipRunInformation.ReferenceDye.dEmissionFilterWaveLength,
                                                            chipRunInformation.ReferenceDye.dExcitationFilterWaveLength))
                            {
                                this.AppendEvent(this.Events[VelnoRiaEventNames.InvalidProtocol]);
                                return;
                            }
                            captureInstruction.Images.Add(item);
                        }
                        // After the first capture every later capture takes the duplicate branch,
                        // provided the application and CaptureFirstReferenceOnly allow it.
                        allCaptureImages = false;

                        foreach (ProbeType probe in chipRunInformation.Probes)
                        {
                            CaptureImageItem item = new CaptureImageItem();
                            // ProbesExposure must hold every probe, or the indexer throws.
                            // ValidateProtocol checks this for manual exposure, and
                            // CalibrateCapture fills it in its auto-exposure and default branches.
                            item.ExposureTime = chipRunInformation.ProbesExposure[probe];
                            if (AutoExposureScaling != null)
                            {
                                item.ExposureTime *= System.Convert.ToDecimal(AutoExposureScaling[nbCaptureCycles]);
                            }
                            item.Path = chipRunInformation.Path;
                            item.Dye = probe.ReporterDye;
                            if (!this.BuildCaptureImageItem(item, probe.ReporterDye.dEmissionFilterWaveLength,
                                                            probe.ReporterDye.dExcitationFilterWaveLength))
                            {
                                this.AppendEvent(this.Events[VelnoRiaEventNames.InvalidProtocol]);
                                return;
                            }
                            captureInstruction.Images.Add(item);
                        }

                        nbCaptureCycles++;
                        // The first capture is estimated with the longer first-capture time, and
                        // every later one with the remaining time. Both are truncated to whole
                        // seconds.
                        if (nbCaptureCycles == 1)
                        {
                            captureInstruction.EstimatedTime = (int)chipRunInformation.CaptureTimeFirst;
                        }
                        else
                        {
                            captureInstruction.EstimatedTime = (int)chipRunInformation.CaptureTimeRemaining;
                        }

                        instructions.Enqueue(captureInstruction);
                    }
                    #endregion
                }
            }

            // The total instruction count and zero progress are set before the time estimates are
            // computed.
            this.totalNbInstructions = this.instructions.Count;
            currentInstructionCounter = 0;
            currentProgress = 0;

            int estimatedSeconds = 0;
            // Enumerating the queue does not dequeue. The estimates of all instructions are summed
            // as seconds into the protocol estimate.
            foreach (VelnoRiaInstruction instruction in instructions)
            {
                estimatedSeconds += instruction.EstimatedTime;
            }
            this.protocolEstimatedTime = TimeSpan.FromSeconds(estimatedSeconds);
            // Each instruction gets the time left including itself. With estimates 10, 30 and 5
            // the total is 45 and the remaining times are 45, 35 and 5.
            foreach (VelnoRiaInstruction instruction in instructions)
            {
                instruction.RemainingTime = estimatedSeconds;
                estimatedSeconds -= instruction.EstimatedTime;
            }

            Logger.Log.Append("VelnoRia Instruction were successfully generated from the compensated protocol model",
                              Logger.Log.FormatContent("Estimated Time in minutes", protocolEstimatedTime.Value.TotalMinutes),
                              Logger.Log.FormatContent("Number of instructions", totalNbInstructions));

            // build the chip run object
            Logger.Log.Append("Creating chip run object");
            // The chip run is created through ChipRunControl and then fetched from it.
            // CaptureInternal's duplicate check indexes this object's image list.
            ChipRunControl.GetSingleton().CreateChipRun();


            // object responsible of the storing the captured images
            this.chipRun = ChipRunControl.GetSingleton().GetCurrentChipRun();

            // System identity and configuration come from the configuration manager loaded in the
            // constructor.
            this.chipRun.SystemID = this.ObjSystemConfigManager.GetSystemID();
            this.chipRun.SystemConfig = this.ObjSystemConfigManager.SystemConfig;
            this.chipRun.UserName = Environment.UserName;

            chipRun.ApplicationType = chipRunInformation.Application;
            chipRun.PassiveReferenceDye = chipRunInformation.ReferenceDye;
            chipRun.probeTypeArray = chipRunInformation.Probes.ToArray();


            this.chipRun.ModelProtocol = chipRunInformation.Protocol;

            // CalibrateCapture removes a leading thermal-mix segment from the protocol before
            // parsing. Inserting it at index 0 of ModelProtocol puts it back in the saved model.
            if (this.hotMixSegment != null)
            {
                // add the thermal mix segment back to the model
                chipRun.ModelProtocol.Segments.Insert(0, this.hotMixSegment);
            }


            // The run is labelled with ScanBarcode, which holds either the scanned or the
            // validated typed barcode.
            chipRun.Barcode = this.ScanBarcode;


            chipRun.StartTime = DateTime.Now;
            chipRun.Name = chipRunInformation.Name;
            chipRun.Description = chipRunInformation.Description;
            chipRun.ProjectPath = chipRunInformation.ParsedPath;
            chipRun.Filename = DATA_FILE_PATH.ChipRunFileName;
            chipRun.chipDefinition = this.chipDefinition;

            // LastLocation starts as a new ProtocolLocation for the run.
            chipRunInformation.LastLocation = new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolLocation();
            chipRunInformation.Barcode = this.ScanBarcode;

            // A recovered run inherits the images, start time and application data of the crashed
            // run, so the saved run covers both parts. With UseTemplate, the containers also come
            // from the recovered run rather than from templateChipRun.
            if (chipRunInformation.Recover)
            {
                Logger.Log.Append("Adding recovery information to chip run");
                // Recovered images are appended to the new chip run's image list. The
                // duplicate-reference branch of ParseProtocol reads index 0 of this list.
                this.chipRun.ImageDataArrayList.AddRange(this.recoveryChipRun.ImageDataArrayList);
                this.chipRun.iNumOfImageData = chipRun.ImageDataArrayList.Count;
                this.chipRun.StartTime = this.recoveryChipRun.StartTime;
                this.chipRun.ApplicationData = this.recoveryChipRun.ApplicationData;

                if (this.chipRunInformation.UseTemplate)
                {
                    Logger.Log.Append("Adding information from recovery template");
                    this.chipRun.reagentContainer = this.recoveryChipRun.reagentContainer;
                    this.chipRun.sampleContainer = this.recoveryChipRun.sampleContainer;
                    this.chipRun.UpdatePassiveReferenceInSampleContainer();
                    this.chipRun.UpdateProbeTypesInReagentContainer();
                }
            }
            else if (this.chipRunInformation.UseTemplate)
            {
                // Template containers are copied and then updated for the current reference dye
                // and probes. Template application data is taken only when the new chip run
                // reports it compatible.
                Logger.Log.Append("Adding information from chip run template");
                this.chipRun.reagentContainer = this.templateChipRun.reagentContainer;
                this.chipRun.sampleContainer = this.templateChipRun.sampleContainer;
                this.chipRun.UpdatePassiveReferenceInSampleContainer();
                this.chipRun.UpdateProbeTypesInReagentContainer();
                if (chipRun.IsApplicationDataCompatible(templateChipRun.ApplicationData))
                {
                    this.chipRun.ApplicationData = this.templateChipRun.ApplicationData;
                }
            }
            else if (this.chipRunInformation.Application == VelnoRiaApplications.Digital_PCR)
            {
                // Without a template, Digital PCR and GE runs wrap their setup in new application
                // data. When the setup is null, no application data is assigned.
                if (this.chipRunInformation.DIDSetup != null)
                {
                    DAAppData daAppData = new DAAppData();
                    daAppData.AppTemplate = this.chipRunInformation.DIDSetup;
                    this.chipRun.ApplicationData = daAppData;
                }
            }
            else if (this.chipRunInformation.Application == VelnoRiaApplications.GE)
            {
                if (this.chipRunInformation.GenotypeSetup != null)
                {
                    GenoTypeAppData genoTypeAppData = new GenoTypeAppData();
                    genoTypeAppData.LabelSetup = this.chipRunInformation.GenotypeSetup;
                    this.chipRun.ApplicationData = genoTypeAppData;
                }
            }


            // adding the camera configuration to the chip run
            Logger.Log.Append("Adding camera configuration information to chip run object");
            // The camera description is copied field by field from the SystemCamera singleton into
            // a CameraBase stored with the chip run.
            SystemCamera objSystemCamera = SystemConfigManager.GetSingleton().CameraInfo;
            objSystemCamera = SystemCamera.GetSingleton();

            Pelmemex.VelnoRia.DataModel.Images.CameraBase cameraBase
                = new Pelmemex.VelnoRia.DataModel.Images.CameraBase();
            cameraBase.ActiveArea = objSystemCamera.ActiveArea;
            cameraBase.AmplifierParamsArray = objSystemCamera.AmplifierParamsArray;
            cameraBase.DefectivePixels = objSystemCamera.DefectivePixels;
            cameraBase.BitsPerColorPlane = objSystemCamera.BitsPerColorPlane;
            cameraBase.ColorFormat = objSystemCamera.ColorFormat;
            cameraBase.ElementSizeInbytes = objSystemCamera.ElementSizeInbytes;
            cameraBase.ImageRotationRelatedToChipDefinition = objSystemCamera.ImageRotationRelatedToChipDefinition;
            cameraBase.NumberOfXAmplifier = objSystemCamera.NumberOfXAmplifier;
            cameraBase.NumberOfYAmplifier = objSystemCamera.NumberOfYAmplifier;
            cameraBase.ManufactureName = objSystemCamera.ManufactureName;
            cameraBase.ModelName = objSystemCamera.ModelName;
            cameraBase.PixelResolution = objSystemCamera.PixelResolution;
            cameraBase.SerialNo = objSystemCamera.SerialNo;
            cameraBase.size = objSystemCamera.size;
            cameraBase.TopLeftOfROI = objSystemCamera.TopLeftOfROI;

            chipRun.CCDCamera = cameraBase;

            // Add build/product version information to chiprun
            // GetVersionAndBuild
            string pVersion = null;
            string pBuild = null;
            // Version and build strings come from the product version and the entry assembly's
            // version through Utilities.GetVersionAndBuild.
            Utilities.GetVersionAndBuild(System.Windows.Forms.Application.ProductVersion, System.Reflection.Assembly.GetEntryAssembly().GetName().Version, out pVersion, out pBuild);
            chipRun.AcqBuild = pBuild;
            chipRun.AcqVersion = pVersion;

            // No instruction is current until the queue starts executing.
            currentInstruction = null;

            // Timings are cleared here only while timing capture is enabled.
            if (doCaptureTimings)
            {
                this.captureTimes.Clear();
            }

            // ProtocolParsed is appended only after the queue and the chip run are fully built.
            AppendEvent(this.Events[VelnoRiaEventNames.ProtocolParsed]);
            Logger.Log.Append("Protocol was successfully parsed and chip run object fully created");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        // sets the information that a capture image item needs for an image that
        // can be captured
        private bool BuildCaptureImageItem(CaptureImageItem item, double emissionWavelength, double excitationWavelength)
        {
            // Finds the first user-selectable emission and excitation filter whose wavelength
            // exactly equals the dye's, and computes the Z focus position for that emission
            // wavelength. It returns false with lastError set when a filter or the focus offset
            // cannot be found. chipDefinition must be non-null, which ValidateProtocol ensures.
            FunctionalEmissionFilterWheel objEmissionFilterWheel = FunctionalEmissionFilterWheel.GetSingleton();
            FunctionalExcitationFilterWheel objExcitationFilterWheel = FunctionalExcitationFilterWheel.GetSingleton();

            bool bFound = false;

            foreach (FilterTypeParameters parameters in objEmissionFilterWheel.EM_FilterTypeParameters)
            {
                // Wavelengths are compared as doubles with ==, so a dye wavelength must match the
                // configured filter value exactly, and filters not marked UserSelectable never
                // match.
                if (parameters.Wavelength == emissionWavelength && parameters.UserSelectable)
                {
                    item.EmissionFilter = parameters;
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
            {
                lastError = "Could not find emission filter";
                Logger.Log.Append(Logger.LogEventLevel.Error, lastError,
                                  Logger.Log.FormatContent("Emission wavelength", emissionWavelength));
                return false;
            }

            bFound = false;
            // Same search on the excitation wheel; bFound was reset above so the emission result
            // does not carry over.
            foreach (FilterTypeParameters parameters in objExcitationFilterWheel.EX_FilterTypeParameters)
            {
                if (parameters.Wavelength == excitationWavelength && parameters.UserSelectable)
                {
                    item.ExcitationFilter = parameters;
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
            {
                lastError = "Could not find excitation filter";
                Logger.Log.Append(Logger.LogEventLevel.Error, lastError,
                                  Logger.Log.FormatContent("Emission wavelength", excitationWavelength));
                return false;
            }

            double wavelengthOffset = 0;
            // Interpolates, and extrapolates if needed, a focus offset from the configured
            // wavelength and offset tables relative to ReferenceWaveLength, evaluated at the
            // chosen emission filter's wavelength.
            if (!Utilities.GetApproximationAtXWithReference(
                ObjSystemConfigManager.FocusWavelengthOffsets.WaveLengthOffsets.dWavelengthArray,
                ObjSystemConfigManager.FocusWavelengthOffsets.WaveLengthOffsets.dOffsetArray,
                ObjSystemConfigManager.FocusWavelengthOffsets.iNumberOfOffsets,
                ObjSystemConfigManager.FocusWavelengthOffsets.InterpolationMethod,
                ObjSystemConfigManager.FocusWavelengthOffsets.ExtrapolationMethod,
                ObjSystemConfigManager.ReferenceWaveLength,
                item.EmissionFilter.Wavelength,
                ref wavelengthOffset))
            {
                lastError = "Could not get wavelength offset";
                Logger.Log.Append(Logger.LogEventLevel.Error, lastError,
                                  Logger.Log.FormatContent("Emission wavelength", emissionWavelength),
                                  Logger.Log.FormatContent("Excitation wavelength", excitationWavelength));
                return false;
            }

            // Focus = calibrated focus + the chip's post-focus offset + the wavelength offset. For
            // example 5.00 + 0.10 + 0.02 = 5.12.
            item.FocusPosition = chipRunInformation.Focus + (decimal)chipDefinition.AcquisitionSettings.PostFocusOffset + (decimal)wavelengthOffset;

            // compensate focus
            if (this.chipRunInformation.Protocol.ConstrainedModel)
            {
                // For constrained models a temperature term is added: PCRRunZOffset × (lowest
                // capture temperature − calibration temperature) / 40. With an offset of 0.2,
                // capture at 60 and calibration at 20, that is 0.2 × 40 / 40 = 0.2.
                double compensatedFocusOffset = Functional_ThermalCycler.GetSingleton().PCRRunZOffset *
                    ((this.chipRunInformation.Protocol.GetMinCaptureImageTemperature() - (double)chipRunInformation.CalibrationTemperature) / 40.0);
                item.FocusPosition += (decimal)compensatedFocusOffset;

            }
            Logger.Log.Append("Image focus position calculated",
                              Logger.Log.FormatContent("Emission wavelength", emissionWavelength),
                              Logger.Log.FormatContent("Excitation wavelength", excitationWavelength),
                              Logger.Log.FormatContent("Focus position", item.FocusPosition));

            return true;
        }

        /// <summary>
        /// Requests a move to the ZVacuum position.  Can be used by other commands after calibrate is executed.
        /// </summary>
        /// <returns></returns>
        private string MoveToVacuumOn()
        {
            // Returns an event name rather than appending one: "OK" on success and MajorError when
            // Z cannot start or finish the move. The calibration failure paths in CalibrateCapture
            // use it to return Z to the vacuum position before reporting.
            if (ObjControlZStage.SetState(STATE_NAME.Z_MOVE, eZStagePos.Vacuum_On, 0) == -1)
            {
                this.lastError = "Z Axis could not be moved to the vacuum_on position";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                // this is already rebooting instrument, do not call shutdown
                return  VelnoRiaEventNames.MajorError;
            }
            Logger.Log.Append("Z Axis move to the vacuum_on position was properly started");

            if (ObjControlZStage.Transit(STATE_NAME.Z_WAIT) == -1)
            {
                this.lastError = "Z Axis could not reach the vacuum_on position";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                // this is already rebooting instrument, do not call shutdown
                return VelnoRiaEventNames.MajorError;
            }

            // "OK" is compared by callers as a plain string and is not an event key.
            return "OK";
        }

        

        /// <summary>
        /// Sets the thermocycler to the calibration temperature and waits until it is reached.
        /// </summary>
        /// <returns>
        /// False if the temperature could not be set or reached; the error events are then appended.</returns>
        public bool SetCalibrationTemperature()
        {
            return SetCalibrationTemperature(chipRunInformation.CalibrationTemperature);
        }

        /// <summary>
        /// Sets the cycler to calTemp and blocks, polling once per second, until the reading is
        /// within TemperatureTolerance, for at most two minutes. Any failure appends Error, powers
        /// the cycler off and returns false. CalibrateCapture calls it for each thermal-mix slice.
        /// </summary>
        public bool SetCalibrationTemperature(decimal calTemp)
        {
            // Power_On is passed with the temperature, as in SetTemperature and EngageThermocyler.
            if (!Functional_ThermalCycler.GetSingleton().SetTemperature((float)calTemp, Functional_ThermalCycler.eSetTemperatureState.Power_On))
            {
                lastError = "Failed to set thermocycler temperature for calibration";
                Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                this.AppendEvent(this.Events[VelnoRiaEventNames.Error]);
                this.TurnThermocyclerOff();
                return false;
            }

            // Wait for the temperature to reach the calibration temperature before taking any images
            int startWait = System.Environment.TickCount;
            // Elapsed time comes from Environment.TickCount in milliseconds. The int subtraction
            // wraps in unchecked arithmetic, so it still measures correctly across a TickCount
            // rollover.
            while (true)
            {
                float temp = 0;
                if (!Functional_ThermalCycler.GetSingleton().GetTemperature(ref temp))
                {
                    lastError = "Failed to read temperature from thermocycler";
                    Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                    this.AppendEvent(this.Events[VelnoRiaEventNames.Error]);
                    this.TurnThermocyclerOff();
                    return false;
                }

                // Inclusive tolerance check: target 60 with tolerance 0.5 accepts 59.5 through
                // 60.5, so a reading of 59.6 ends the wait.
                if (Math.Abs((decimal)temp - calTemp) <= this.TemperatureTolerance)
                {
                    break;
                }

                // The timeout is checked after the temperature test, so a reading taken exactly at
                // the limit can still succeed.
                if (Environment.TickCount - startWait > (2 * 60 * 1000)) // two minutes
                {
                    lastError = "Thermocycler did not reach temperature in less than 2 minutes";
                    Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                    this.AppendEvent(this.Events[VelnoRiaEventNames.Error]);
                    this.TurnThermocyclerOff();
                    return false;
                }
                // One reading per second, so the two-minute limit allows about 120 reads.
                System.Threading.Thread.Sleep(1000);

            }

            return true;
        }
        
        /// <summary>
        /// Prepares imaging before the run. It sizes the camera, marks the run started, runs any
        /// leading thermal mix, runs auto focus and exposure (or applies defaults), restores the
        /// camera, and optionally times one full capture set. It appends ProtocolCalibrated on
        /// success and an error or abort event otherwise. Its focus, exposure and capture-time
        /// results feed ParseProtocol.
        /// </summary>
        public override void CalibrateCapture()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Calibration");

            SystemCamera camera = SystemCamera.GetSingleton();
            // Reloads the camera information before any resize, so the sizes below start from the
            // configured full area.
            camera.ForceRetrieveSystemCameraInfo();

            // Barcodes starting with "510" get a 1 ms minimum exposure and a full-frame camera.
            // Other chips with block tracking crop the camera to the first active block.
            if (ScanBarcode != null && ScanBarcode.StartsWith("510"))
            {
                // allow 1 ms exposure times to avoid Nucleon lamp minimum growing to 2 seconds on PCRonCHIP 9600 chips
                Pelmemex.VelnoRia.Systems.SystemConfigManager.SetMinimumExpos(0.001);
                // SNP Assay wells are tiny, override the chip definition and collect a full frame image for autofocus
                camera.SetToFullSize();
            }
            else if (this.ChipDefinition.ChipBlockTracking)
            {
                // while the calibration is run on a single block, we always initiate it with block 1 since if block 1 is not
                // present, an exception will occur at some point
                int activeBlockLeft = 0, activeBlockTop = 0, activeBlockWidth = 0, activeBlockHeight = 0;
                // Computes the first active block's rectangle inside the active area, accounting
                // for the camera rotation and pixel resolution. The crop is then offset by the
                // active area's origin.
                this.ChipDefinition.CamberInformation.GetBlockLocation(
                    this.chipRunInformation.FirstActiveBlocks, true, 1.0, camera.ActiveArea.Width, camera.ActiveArea.Height,
                    camera.ImageRotationRelatedToChipDefinition, camera.PixelResolution.X, camera.PixelResolution.Y,
                    ref activeBlockLeft, ref activeBlockTop, ref activeBlockWidth, ref activeBlockHeight);

                camera.SetSize(camera.ActiveArea.X + activeBlockLeft, camera.ActiveArea.Y + activeBlockTop, activeBlockWidth, activeBlockHeight);
            }

            // The run is marked started before the thermal mix, so later failures reported through
            // RunStatusError apply to this run.
            this.RunStatusStart();
            
            // The protocol is used as is here; compensation happens later in ParseProtocol.
            ProtocolModelTemplate compensatedModel = chipRunInformation.Protocol;

            #region Thermal Mix
            // A thermal mix is a first segment named "thermal mix", compared case-insensitively,
            // with at least one slice.
            bool thermalMix = false;
            this.hotMixSegment = null;
            this.IsRunningHotMix = false;
            if (compensatedModel.Segments.Count > 0)
            {
                ProtocolSegmentTemplate firstSegment = compensatedModel.Segments[0] as ProtocolSegmentTemplate;
                if (string.Compare(firstSegment.Name, "thermal mix", true) == 0 && firstSegment.Slices.Count > 0)
                {
                    // found thermal mix segment
                    this.hotMixSegment = firstSegment;
                    thermalMix = true;
                }
            }
            if (thermalMix)
            {
                // A recovered run skips the thermal mix, since it already ran. The segment is
                // still removed below either way.
                if (!chipRunInformation.Recover)
                {
                    Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("HotMix");
                    this.IsRunningHotMix = true;
                    // create an empty run since no calibration images are required.  Just in case this was not available
                    // in the recovery run.
                    ChipRunControl.GetSingleton().CreateChipRun();
                    // A fresh chip run is created before the mix. The comment above it notes that
                    // no calibration images are needed here.
                    this.chipRun = ChipRunControl.GetSingleton().GetCurrentChipRun();

                    currentProgress = 0;
                    // The estimate covers the whole protocol, thermal mix included, truncated to
                    // whole seconds.
                    double estimatedSeconds = compensatedModel.GetEstimatedProtocolTime();
                    this.protocolEstimatedTime = new TimeSpan(0, 0, (int)estimatedSeconds);
                    HotMixElapsedSeconds = 0;

                    int elapsedSeconds = 0;
                    // Each slice is reached through SetCalibrationTemperature and then held for
                    // its duration, counted from the moment the temperature was reached.
                    for (int i = 0; i < hotMixSegment.Slices.Count; i++)
                    {
                        ProtocolSliceTemplate slice = hotMixSegment.Slices[i] as ProtocolSliceTemplate;
                        // round the temperature to two decimals (some precision is lost when converting from double to decimal)
                        decimal tmp = Decimal.Round((decimal)slice.Temperature, 2);
                        // Duration is in seconds. The activity text shows minutes to one decimal,
                        // so 90 s reads as 1.5 minutes.
                        int duration = slice.Duration;

                        currentActivity = string.Format("Thermal Mix: {0} at @{1} for {2} minutes", slice.Name,
                            new UnitValue(SIUnits.Celsius, tmp),
                            Math.Round(duration / 60.0, 1));
                        OnActivityUpdated();

                        // A failure here has already appended Error and powered the cycler off
                        // inside SetCalibrationTemperature. MajorError is appended on top.
                        if (!SetCalibrationTemperature(tmp))
                        {
                            this.IsRunningHotMix = false;
                            this.lastError = "Unable to reach Thermal Mix temperature";
                            Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                            this.AppendEvent(VelnoRiaEventNames.MajorError);
                            Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                            return;
                        }

                        DateTime start = DateTime.Now;
                        TimeSpan elapsedTime;
                        do
                        {
                            // Break from calibration if an abort is requested
                            if (IsAbortRequested)
                            {
                                // An abort clears the request and returns without appending an
                                // event. The thermal-mix segment stays in the protocol on this
                                // path.
                                IsAbortRequested = false;
                                this.IsRunningHotMix = false;
                                return;
                            }
                            System.Threading.Thread.Sleep(1000);
                            OnActivityUpdated();
                            elapsedTime = DateTime.Now - start;

                            // Elapsed seconds add up over slices. With slices of 120 s and 60 s,
                            // 30 s into the second one the counter reads 150.
                            this.HotMixElapsedSeconds = elapsedSeconds + ((int)elapsedTime.TotalSeconds);

                        } while (elapsedTime.TotalSeconds < duration);

                        // The full nominal duration is added, not the measured time, so the
                        // counter stays aligned to the slice boundaries.
                        elapsedSeconds += duration;
                    }
                    this.IsRunningHotMix = false;
                }
                // The first segment is removed from the protocol, recovered or not. ParseProtocol
                // puts it back only into the saved chip-run model.
                chipRunInformation.Protocol.Segments.RemoveAt(0);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            }
            #endregion

            // run autofocus and autoexposure

            if (chipRunInformation.AutoExposure && chipRunInformation.AutoFocus)
            {
                // With both auto options set, a single AutoExposureControl run yields the focus
                // and all exposures. The configuration below selects its starting exposures.
                Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("AutoFocusExposure");
                currentActivity = "Running auto-focus and auto-exposure";
                currentProgress = 0;
                OnActivityUpdated();
                AutoExposureControl objAutoExposureControl = new AutoExposureControl();
                objAutoExposureControl.VelnoRia = this;

                // Set the configuration options.  Presence of amplification steps determines methodology.
                if (this.chipRunInformation.Protocol.ContainAmplificationBeforeCapture())
                {
                    // With amplification before capture, the reference dye's initial exposure
                    // settings are not used as the starting point.
                    objAutoExposureControl.UseReferenceDyeInitialExposureSettings = false;
                }
                else
                {
                    // Direct End point and melt curves only.  Both have captures at lower temperatures
                    objAutoExposureControl.UseReferenceDyeInitialExposureSettings = true;
                }
                objAutoExposureControl.ChipDefinition = chipDefinition;
                objAutoExposureControl.PassiveReferenceDye = chipRunInformation.ReferenceDye;
                objAutoExposureControl.Probes = chipRunInformation.Probes;
                string res;
                // Any exception is mapped to AutoFocusFailed, so res always holds an event name
                // that Events can look up.
                try
                {
                    res = objAutoExposureControl.RunAutoExposure();
                    if (res != "OK")
                    {
                        lastError = "ERROR in Auto Focus/Exposure " + objAutoExposureControl.LastError;
                    }

                }
                catch (Exception exp)
                {

                    // The exception message goes into lastError.
                    res = VelnoRiaEventNames.AutoFocusFailed;
                    lastError = "ERROR in Auto Focus/Exposure (" + exp.Message + ")";
                }
                // MajorError is reported as is. Other failures first mark the run in error, unless
                // the user aborted or cancelled, and move Z back to the vacuum position. If that
                // move fails, its MajorError is reported instead of res.
                if (res != "OK")
                {
                    if (res != VelnoRiaEventNames.MajorError)
                    {
                        if ((res != VelnoRiaEventNames.AbortProtocol) && (res != VelnoRiaEventNames.CancelRun))
                        {
                            this.RunStatusError();
                        }

                        string recoverResult = this.MoveToVacuumOn();
                        if (recoverResult != "OK")
                        {
                            this.AppendEvent(this.Events[recoverResult]);
                            Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                            return;
                        }
                    }
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    // res is used as a key into Events, so RunAutoExposure must return "OK" or a
                    // known event name.
                    this.AppendEvent(this.Events[res]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                    return;
                }
                // Auto results replace any manual values. The probe table is cleared first so
                // removed probes leave no stale entries.
                chipRunInformation.ReferenceDyeExposure = objAutoExposureControl.ReferenceExposure;
                chipRunInformation.ProbesExposure.Clear();
                foreach (KeyValuePair<ProbeType, decimal> result in objAutoExposureControl.ProbeExposures)
                {
                    chipRunInformation.ProbesExposure.Add(result.Key, result.Value);
                }
                chipRunInformation.Focus = (decimal)objAutoExposureControl.BestFineFocus;

                // create the log string
                object[] logParameters = new object[chipRunInformation.ProbesExposure.Count + 2];
                // The log array holds focus and reference exposure in its first two slots and one
                // slot per probe after them, so it is sized as the probe count plus two.
                logParameters[0] = Logger.Log.FormatContent("Best fine focus position", chipRunInformation.Focus);
                logParameters[1] = Logger.Log.FormatContent("Reference dye exposure", chipRunInformation.ReferenceDyeExposure);
                int i = 2;
                foreach (KeyValuePair<ProbeType, decimal> probeExposure in chipRunInformation.ProbesExposure)
                {
                    logParameters[i] = Logger.Log.FormatContent(probeExposure.Key.Name + " exposure", probeExposure.Value);
                    ++i;
                }
                Logger.Log.Append("Auto focus-exposure successfully completed",
                                  logParameters);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            }
            else if (chipRunInformation.AutoFocus)
            {
                // With auto focus only, exposures keep their manual values and just the focus is
                // measured.
                Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("AutoFocus");
                currentActivity = "Running auto-focus";
                currentProgress = 0;
                OnActivityUpdated();
                AutoFocusControl objAutoFocusControl = new AutoFocusControl();
                objAutoFocusControl.VelnoRia = this;
                objAutoFocusControl.ChipDefinition = chipDefinition;

                // Set the configuration options.  Presence of amplification steps determines methodology.
                if (this.chipRunInformation.Protocol.ContainAmplificationBeforeCapture())
                {
                    objAutoFocusControl.UseReferenceDyeInitialExposureSettings = false;
                }
                else
                {
                    // Direct End point and melt curves only.  Both have captures at lower temperatures
                    objAutoFocusControl.UseReferenceDyeInitialExposureSettings = true;
                }

                objAutoFocusControl.PassiveReferenceDye = chipRunInformation.ReferenceDye;
                // RunAutoFocus is not wrapped in try, so an exception from it leaves this method
                // without an event.
                string res = objAutoFocusControl.RunAutoFocus();
                if (res != "OK")
                {
                    if (res != VelnoRiaEventNames.MajorError)
                    {
                        // Unlike the combined path, only AbortProtocol skips RunStatusError here;
                        // CancelRun still marks the run in error.
                        if (res != VelnoRiaEventNames.AbortProtocol)
                        {
                            this.RunStatusError();
                        }

                        string recoverResult = this.MoveToVacuumOn();
                        if (recoverResult != "OK")
                        {
                            this.AppendEvent(this.Events[recoverResult]);
                            Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                            return;
                        }
                    }

                    lastError = "Error in auto-focus";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    this.AppendEvent(this.Events[res]);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                    return;
                }
                chipRunInformation.Focus = (decimal)objAutoFocusControl.BestFineFocus;
                Logger.Log.Append("Auto focus successfully completed",
                                  Logger.Log.FormatContent("Best fine focus", chipRunInformation.Focus));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            }
            else if (!chipRunInformation.Recover)
            {
                // With no auto calibration on a fresh run, every image uses 0.1 exposure and the Z
                // stage's default focus. A recovered run keeps the values loaded from its recovery
                // file.
                chipRunInformation.ReferenceDyeExposure = 0.1M;
                chipRunInformation.ProbesExposure.Clear();
                foreach (ProbeType probe in chipRunInformation.Probes)
                {
                    chipRunInformation.ProbesExposure.Add(probe, 0.1M);
                }
                chipRunInformation.Focus = (decimal)Functional_Z_Stage_Control.GetSingleton().DefaultFocusPosition;
            }

            // Block tracking cropped the camera for calibration, so the full area is reloaded and
            // image capture is reinitialised before real captures.
            if (this.ChipDefinition.ChipBlockTracking)
            {
                // restore camera to the full size area.
                camera.ForceRetrieveSystemCameraInfo();

                // set back to initial values.
                FunctionalImageCapture.GetSingleton().InitHardware(eSimulationMode.Off);
            }

            // produce the final calibration setup
            if (chipRunInformation.AutoCaptureTime)
            {
                // Timing calibration captures one complete set the way the run will. The measured
                // times become the CaptureTimeFirst and CaptureTimeRemaining that ParseProtocol
                // uses for its estimates.
                Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("CaptureTime");
                currentActivity = "Calibrating Capture Time";
                OnActivityUpdated();
                // Both times are zeroed first, so a failed calibration leaves zeros rather than
                // stale values.
                chipRunInformation.CaptureTimeFirst = 0.0M;
                chipRunInformation.CaptureTimeRemaining = 0.0M;
                // evaluate the amount of time to capture all of the images

                // set the instruction to log the time required
                int tickCount = Environment.TickCount;
                // The timer was started before the image items are built, so building them counts
                // toward the measured time.
                CaptureInstruction captureInstruction = new CaptureInstruction();
                // Digital PCR with first-reference-only leaves the reference out of the timed set;
                // every other run includes it first.
                if (!(this.chipRunInformation.Application == VelnoRiaApplications.Digital_PCR &&
                      this.chipRunInformation.CaptureFirstReferenceOnly))
                {
                    CaptureImageItem referenceItem = new CaptureImageItem();
                    referenceItem.ExposureTime = this.chipRunInformation.ReferenceDyeExposure;
                    referenceItem.Dye = chipRunInformation.ReferenceDye;
                    if (!this.BuildCaptureImageItem(referenceItem, chipRunInformation.ReferenceDye.dEmissionFilterWaveLength,
                                                    chipRunInformation.ReferenceDye.dExcitationFilterWaveLength))
                    {
                        lastError = "Could not build reference capture settings";
                        Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                        Logger.Log.Append(Logger.LogEventLevel.Error, "Image capture time calibration failed");
                        this.AppendEvent(this.Events[VelnoRiaEventNames.CaptureTimeFailed]);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                        return;
                    }
                    captureInstruction.Images.Add(referenceItem);
                }

                // Probe items use the calibrated exposures; a probe missing from ProbesExposure
                // throws here.
                foreach (ProbeType probe in this.chipRunInformation.Probes)
                {
                    CaptureImageItem probeItem = new CaptureImageItem();
                    probeItem.ExposureTime = this.chipRunInformation.ProbesExposure[probe];
                    probeItem.Dye = probe.ReporterDye;
                    if (!this.BuildCaptureImageItem(probeItem, probe.ReporterDye.dEmissionFilterWaveLength,
                                                    probe.ReporterDye.dExcitationFilterWaveLength))
                    {
                        lastError = "Could not build probe capture settings";
                        Logger.Log.Append(Logger.LogEventLevel.Error, lastError,
                                          Logger.Log.FormatContent("Probe", probe.Name));
                        Logger.Log.Append(Logger.LogEventLevel.Error, "Image capture time calibration failed");
                        this.AppendEvent(this.Events[VelnoRiaEventNames.CaptureTimeFailed]);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                        return;
                    }
                    captureInstruction.Images.Add(probeItem);
                }

                // capture the set of images
                int ReferenceCaptureTime = 0;

                // save is false, so the timed images are not written to file. ReferenceCaptureTime
                // receives the duration of whichever item is first in the list.
                TriggerEvent captureResult = CaptureInternal(captureInstruction, false, ref ReferenceCaptureTime);
                if (captureResult != null)
                {
                    // An Error result becomes CaptureTimeFailed after marking the run in error.
                    // Other results, such as MajorError from hardware, are appended as returned.
                    if (captureResult == this.Events[VelnoRiaEventNames.Error])
                    {
                        if ((captureResult != this.Events[VelnoRiaEventNames.AbortProtocol]) &&
                            (captureResult != this.Events[VelnoRiaEventNames.CancelRun]))
                        {
                            this.RunStatusError();
                        }

                        this.AppendEvent(this.Events[VelnoRiaEventNames.CaptureTimeFailed]);
                    }
                    else
                    {
                        this.AppendEvent(captureResult);
                    }
                    Logger.Log.Append(Logger.LogEventLevel.Error, "Image capture time calibration failed");
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
                    return;
                }

                // evaluate the time required per image set
                int calibrateCaptureTime = Environment.TickCount - tickCount;
                // The whole set's time becomes CaptureTimeFirst, in seconds: 12400 ms gives 12.4.
                chipRunInformation.CaptureTimeFirst = (decimal)(calibrateCaptureTime / 1000.0); // milliseconds to seconds
                // With first-reference-only, later sets leave out one real reference exposure.
                // With a total of 12400 ms and a first item of 3100 ms, CaptureTimeRemaining is
                // 9.3; otherwise it equals the first-set time.
                if (this.chipRunInformation.CaptureFirstReferenceOnly)
                {
                    chipRunInformation.CaptureTimeRemaining = (decimal)((calibrateCaptureTime - ReferenceCaptureTime) / 1000.0);
                }
                else
                {
                    chipRunInformation.CaptureTimeRemaining = (decimal)(calibrateCaptureTime / 1000.0);
                }
            }
            // Both times are logged even when auto capture time is off, showing the values carried
            // over.
            Logger.Log.Append("Image capture time calibration successfully completed",
                              Logger.Log.FormatContent("Capture time First", chipRunInformation.CaptureTimeFirst));
            Logger.Log.Append("Image capture time calibration successfully completed",
                              Logger.Log.FormatContent("Capture time Remaining", chipRunInformation.CaptureTimeRemaining));
            // ProtocolCalibrated signals that ParseProtocol can build instructions from these
            // results.
            this.AppendEvent(this.Events[VelnoRiaEventNames.ProtocolCalibrated]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End(2);
            return;
        }

        #endregion

        #endregion

        #region Capture methods

        /// <summary>
        /// Captures every item of one instruction in order and returns null on success, or the
        /// event the caller should append: Error for a bad duplicate, MajorError for hardware. It
        /// leaves CurrentDataIndex and SaveImageDataToFile set on the image-capture singleton.
        /// ReferenceCaptureCount ends as the duration in milliseconds of the first item.
        /// </summary>
        TriggerEvent CaptureInternal(CaptureInstruction instruction, bool save, ref int ReferenceCaptureCount)
        {

            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("InternalCapture");


            // update the current capture dataindex
            FunctionalImageCapture.GetSingleton().CurrentDataIndex = instruction.PCRCycle;

            // Holds the start tick for now. It becomes a duration once the first item finishes.
            ReferenceCaptureCount = System.Environment.TickCount;

            // save image data
            FunctionalImageCapture.GetSingleton().SaveImageDataToFile = save;

            int eventCode;

            int image_index = 0;

            // image_index counts both real and duplicated items, so "index 0" always means the
            // first entry of Images.
            foreach (CaptureImageItem image in instruction.Images)
            {
                // Duplicated items copy an existing image's metadata instead of exposing again.
                // The pixel data is not copied here, and FileName is shared with the source.
                if (image is DuplicateReferenceImageItem)
                {
                    #region duplicate
                    DuplicateReferenceImageItem item = image as DuplicateReferenceImageItem;
                    Logger.Log.Append("Duplicating dye",
                                      Logger.Log.FormatContent("Dye name", image.Dye.Name),
                                      Logger.Log.FormatContent("Source Index", item.SourceIndex));
                    // The source must already be in the chip run. For a fresh run that is the
                    // first set's reference image; for a recovered run, the first recovered image.
                    if (item.SourceIndex >= this.chipRun.ImageDataArrayList.Count)
                    {
                        lastError = "Duplicate image could not be found in source images";
                        Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return this.Events[VelnoRiaEventNames.Error];
                    }

                    BMImage source = (BMImage)chipRun.ImageDataArrayList[item.SourceIndex];
                    // Dye names must match, so a duplicate never replaces a probe image with a
                    // different dye.
                    if (source.DyeUsed.Name != item.Dye.Name)
                    {
                        lastError = "Duplicate image dye did not match source image dye";
                        Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return this.Events[VelnoRiaEventNames.Error];
                    }

                    BMImage duplicate = new BMImage();
                    duplicate.ActiveArea = source.ActiveArea;
                    duplicate.AmplifierParamsArray = source.AmplifierParamsArray;
                    duplicate.BitsPerColorPlane = source.BitsPerColorPlane;
                    duplicate.ColorFormat = source.ColorFormat;
                    duplicate.DoseMeterReading = source.DoseMeterReading;
                    duplicate.DyeUsed = source.DyeUsed;
                    duplicate.ElementSizeInbytes = source.ElementSizeInbytes;
                    duplicate.EmissionFilter = source.EmissionFilter;
                    duplicate.ExcitationFilter = source.ExcitationFilter;
                    duplicate.ExposureTime = source.ExposureTime;
                    // The duplicate carries the source's file name, so it refers to the same
                    // stored image file.
                    duplicate.FileName = source.FileName;
                    duplicate.ImageRotationRelatedToChipDefinition = source.ImageRotationRelatedToChipDefinition;
                    duplicate.ImageType = source.ImageType;
                    duplicate.m_NumberOfXAmplifier = source.m_NumberOfXAmplifier;
                    duplicate.m_NumberOfYAmplifier = source.m_NumberOfYAmplifier;
                    duplicate.NumberOfXAmplifier = source.NumberOfXAmplifier;
                    duplicate.NumberOfYAmplifier = source.NumberOfYAmplifier;
                    duplicate.PixelResolution = source.PixelResolution;
                    duplicate.Position = source.Position;
                    duplicate.size = source.size;
                    // DataIndex is the only value changed from the source, placing the copy in
                    // this instruction's PCR cycle.
                    duplicate.DataIndex = instruction.PCRCycle;

                    // Insert returning false is reported as Error, as for the other duplicate
                    // failures.
                    if (!ChipRunControl.GetSingleton().Insert(duplicate))
                    {
                        lastError = "Could not insert duplicate image in chip run";
                        Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return this.Events[VelnoRiaEventNames.Error];
                    }

                    // move on to next capture item
                    if (image_index == 0)
                    {
                        // A duplicated first item takes almost no time, so the reference duration
                        // is close to zero in that case.
                        ReferenceCaptureCount = Environment.TickCount - ReferenceCaptureCount;
                    }

                    image_index++;
                    continue;
                    #endregion
                }
                Logger.Log.Append("Capturing dye",
                                  Logger.Log.FormatContent("Dye name", image.Dye.Name),
                                  Logger.Log.FormatContent("Exposure", image.ExposureTime),
                                  Logger.Log.FormatContent("Focus", image.FocusPosition),
                                  Logger.Log.FormatContent("Emission filter", image.EmissionFilter.Name),
                                  Logger.Log.FormatContent("Excitation filter", image.ExcitationFilter.Name));

                #region Setting Excitation/Emission Filters
                // Filter positions are 1-based here and sent 0-based: position 3 is commanded as
                // 2. A position of 0 or less leaves that wheel where it is.
                if (image.ExcitationFilter.Position > 0)
                {
                    // The position command and the IS_DONE state are separate steps, so the wheel
                    // is confirmed in place before the shutter opens.
                    eventCode = this.ObjControlExcitationFilter.SetState(STATE_NAME.EXCITATIONFILTER_SET_POSITION_CMD, image.ExcitationFilter.Position - 1, 0);
                    if (eventCode == -1)
                    {
                        this.lastError = "Failed to set excitation filter";
                        Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError,
                                          Logger.Log.FormatContent("Filter position", image.ExcitationFilter.Position - 1));
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return this.Events[VelnoRiaEventNames.MajorError];
                    }
                    eventCode = this.ObjControlExcitationFilter.SetState(STATE_NAME.EXCITATIONFILTER_IS_DONE);
                    if (eventCode == -1)
                    {
                        this.lastError = "Excitation filter was unable to reach position";
                        Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError,
                                          Logger.Log.FormatContent("Filter position", image.ExcitationFilter.Position - 1));
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return this.Events[VelnoRiaEventNames.MajorError];
                    }
                }

                // The emission wheel follows the same 1-based rule and the same
                // command-then-confirm steps.
                if (image.EmissionFilter.Position > 0)
                {
                    eventCode = this.ObjControlEmissionFilter.SetState(STATE_NAME.EMISSIONFILTER_SET_POSITION_CMD, image.EmissionFilter.Position - 1, 0);
                    if (eventCode == -1)
                    {
                        this.lastError = "Failed to set emission filter";
                        Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError,
                                          Logger.Log.FormatContent("Filter position", image.EmissionFilter.Position - 1));
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return this.Events[VelnoRiaEventNames.MajorError];
                    }
                    eventCode = this.ObjControlEmissionFilter.SetState(STATE_NAME.EMISSIONFILTER_IS_DONE);
                    if (eventCode == -1)
                    {
                        this.lastError = "Emission filter was unable to reach position";
                        Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError,
                                          Logger.Log.FormatContent("Filter position", image.EmissionFilter.Position - 1));
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return this.Events[VelnoRiaEventNames.MajorError];
                    }
                }
                #endregion

                #region Set the Z Axis and wait until home. We need the Z axis to go to its focus position
                // Z moves to this image's own focus position for every item, since focus differs
                // by emission wavelength.
                if (this.ObjControlZStage.SetState(STATE_NAME.Z_MOVE, eZStagePos.Focus, (double)image.FocusPosition) == -1)
                {
                    this.lastError = "Failed to move Z axis to focus position " + image.FocusPosition;
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];

                }

                if (this.ObjControlZStage.Transit(STATE_NAME.Z_WAIT) == -1)
                {
                    this.lastError = "Z axis was unable to reach position " + image.FocusPosition;
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];
                }


                #endregion

                #region Capture the image

                // The exposure time is passed when the shutter is opened, and WAIT_OPEN blocks
                // until it is open.
                if (ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATIONSHUTTER_OPEN_CMD, (double)image.ExposureTime, 0) == -1)
                {
                    this.lastError = "Failed to open excitation shutter";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError,
                                      Logger.Log.FormatContent("Exposure", image.ExposureTime));
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];

                }

                if (ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATIONSHUTTER_WAIT_OPEN) == -1)
                {
                    this.lastError = "Excitation shutter could complete opening";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];
                }

                // Filter names and the exposure go into the image type the camera states receive.
                // The dye name becomes the image type name.
                IMAGE_TYPE imageTypeWC = new IMAGE_TYPE();
                imageTypeWC.EmFilterInfo.ExposureTime = (double)image.ExposureTime;
                imageTypeWC.ExFilterInfo.ExposureTime = (double)image.ExposureTime;
                imageTypeWC.ImageTypeName = image.Dye.Name;
                imageTypeWC.EmFilterInfo.FilterName = image.EmissionFilter.Name;
                imageTypeWC.ExFilterInfo.FilterName = image.ExcitationFilter.Name;
                // The same object is passed to all four camera states, so arming, starting,
                // stopping and fetching share one description.
                object imageType = imageTypeWC;

                // Camera order: arm, start, and later stop and fetch, with the shutter closed
                // between start and stop.
                eventCode = this.ObjControlImageCapture.SetState(STATE_NAME.CAPTURE_ARM, imageType, null);
                if (eventCode == -1)
                {
                    this.lastError = "Failed to arm camera for capture";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];
                }

                eventCode = this.ObjControlImageCapture.SetState(STATE_NAME.CAPTURE_START, imageType, null);
                if (eventCode == -1)
                {
                    this.lastError = "Failed to start image capture in camera";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];
                }

                eventCode = this.ObjControlImageCapture.SetState(STATE_NAME.CAPTURE_STOP, imageType, null);
                if (eventCode == -1)
                {
                    this.lastError = "Failed to stop image capture Image in camera";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];
                }

                eventCode = this.ObjControlImageCapture.SetState(STATE_NAME.CAPTURE_GETIMAGE, imageType, null);
                if (eventCode == -1)
                {
                    this.lastError = "Failed to transfer image data from camera";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];
                }

                // The shutter is closed after the image is fetched; the boot test closes it before
                // stopping instead.
                if (ObjControlExcitationShutter.SetState(STATE_NAME.EXCITATIONSHUTTER_CLOSE) == -1)
                {
                    this.lastError = "Failed to close excitation shutter";
                    Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return this.Events[VelnoRiaEventNames.MajorError];

                }
                #endregion


                // Ends the reference timing after the first item, so ReferenceCaptureCount holds
                // its duration.
                if (image_index == 0)
                {
                    ReferenceCaptureCount = Environment.TickCount - ReferenceCaptureCount;
                }

                image_index++;
            }

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            Logger.Log.Append("Capture successfully completed");

            // null is the success signal, distinct from every event in Events.
            return null;
        }

        /// <summary>
        /// Runs one capture instruction of the queue with images saved to file, logs the last
        /// monitor readings, and then appends CaptureDone or the failure event CaptureInternal
        /// returned.
        /// </summary>
        public override void Capture(CaptureInstruction instruction)
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("Capture");

            // The reference time is not used here; the ref argument is required by
            // CaptureInternal.
            int ReferenceCaptureTime = 0;

            // capture images
            TriggerEvent captureResult = this.CaptureInternal(instruction, true, ref ReferenceCaptureTime);

            #region Monitor

            // read monitor values
            foreach (KeyValuePair<string, MonitorInputValue> item in this.monitorValues)
            {
                // Monitor values are not re-read here; this logs the readings from the last
                // Monitor call, skipping inputs whose value is null.
                UnitValue u = item.Value.UnitValue;
                if (u.Value.HasValue)
                {
                    Logger.Log.Append(string.Format("Monitored input {0} = {1}", item.Value.Name, u));
                }
            }
            #endregion

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            // A timestamp is recorded only for successful captures while timing capture is
            // enabled.
            if (captureResult == null)
            {
                if (doCaptureTimings)
                {
                    this.captureTimes.Add(DateTime.Now);
                }

                AppendEvent(Events[VelnoRiaEventNames.CaptureDone]);
            }
            else
            {
                AppendEvent(captureResult);
            }
        }

        #endregion
        /// <summary>
        /// Sets the cycler ramp rate. A failure appends Error and powers the cycler off; success
        /// appends no event.
        /// </summary>
        public override void SetRampRate(int rate)
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("SetRampRate");
            Logger.Log.Append("Setting ramp rate", Logger.Log.FormatContent("Rate", rate));

            // The log context is ended before TurnThermocyclerOff runs.
            if (!Functional_ThermalCycler.GetSingleton().SetTemeratureRampRate(rate))
            {
                this.lastError = "Failed to set ramp rate in thermocycler";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                this.AppendEvent(Events[VelnoRiaEventNames.Error]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                this.TurnThermocyclerOff();
                return;
            }
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Sends the target temperature with Power_On and appends SetTemperatureDone as soon as the
        /// command is accepted, without waiting for the temperature. Failure appends Error and
        /// powers the cycler off.
        /// </summary>
        public override void SetTemperature(decimal temp)
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("SetTemperature");

            Logger.Log.Append("Setting temperature", Logger.Log.FormatContent("Temperature", temp));

            if (!Functional_ThermalCycler.GetSingleton().SetTemperature((float)temp,
                Functional_ThermalCycler.eSetTemperatureState.Power_On))
            {
                this.lastError = "Failed to set temperature in thermocycler";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                this.AppendEvent(Events[VelnoRiaEventNames.Error]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                this.TurnThermocyclerOff();
                return;
            }
            AppendEvent(this.Events[VelnoRiaEventNames.SetTemperatureDone]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Reads the cycler temperature into currentTemperature and appends ReadTemperatureDone. A
        /// failed read appends Error and powers the cycler off, leaving currentTemperature
        /// unchanged.
        /// </summary>
        public override void ReadTemperature()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ReadTemperature");

            Logger.Log.Append("Reading temperature");

            float temp = 0;
            if (!Functional_ThermalCycler.GetSingleton().GetTemperature(ref temp))
            {
                this.lastError = "Failed to read temperature from thermocycler";
                Logger.Log.Append(Logger.LogEventLevel.Error, this.lastError);
                this.AppendEvent(this.Events[VelnoRiaEventNames.Error]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                this.TurnThermocyclerOff();
                return;
            }
            // The float reading is converted to decimal, the type the rest of the run uses.
            currentTemperature = (decimal)temp;
            Logger.Log.Append("Temperature successfully read",
                              Logger.Log.FormatContent("Temperature", currentTemperature));
            AppendEvent(this.Events[VelnoRiaEventNames.ReadTemperatureDone]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        public override void ReadTemperatureWait()
        {
            // Blocks for the cycler's read interval, passed to Thread.Sleep as milliseconds, to
            // pace ReadTemperature calls.
            System.Threading.Thread.Sleep(Functional_ThermalCycler.GetSingleton().ThermalCycler.ReadTemperatureInterval());
        }

        /// <summary>
        /// Refreshes monitor values from the camera and IO card, checks each against its allowed
        /// range, and checks the lamp fan. It appends MONITOR_READ_DONE, or MajorError when a value
        /// is out of range while the lamp is unlocked or the fan has failed.
        /// </summary>
        public override void Monitor()
        {
            double ccdTemp = 0;
            // The CCD temperature is stored only when the read succeeds. Otherwise the previous
            // value stays.
            if (ObjFunctionalImageCapture.GetCCDTemperature(out ccdTemp))
            {
                monitorValues[RequiredMonitorInputTypes.CCDTemperature.ToString()].Update((decimal)ccdTemp);
            }

            #region Monitor the power supply, lamp and vacuum sensor voltages

            // read monitor values
            NI6229_IO_Control objInstance = NI6229_IO_Control.GetSingleton();
            // Every IO monitor input name must also be a key in monitorValues, or the indexer
            // throws.
            foreach (string s in objInstance.MonitorInputs.Keys)
            {
                // IsVelnoRiaHD reads the registry on each access, so here it is evaluated once per
                // input on every Monitor call.
                if (IsVelnoRiaHD)
                {
                    // HD vacuum is read from the thermocycler
                    if (s == RequiredMonitorInputTypes.Vacuum.ToString())
                    {
                        // On HD systems the vacuum comes from the thermocycler and is negated.
                        // When the cycler cannot read vacuum, VacuumValue is 0 and 0 is stored.
                        monitorValues[s].Update(-VacuumValue);
                        continue;
                    }
                }
                // Other inputs take the raw analog value of the channel with the same name.
                monitorValues[s].Update((decimal)objInstance.GetAIChannelValue(s));
            }

            #endregion

            // Range errors are checked after every value has been updated, so the log shows the
            // current readings.
            foreach (KeyValuePair<string, MonitorInputValue> item in this.monitorValues)
            {
                if (item.Value.Error)
                {
                    Logger.Log.Append(Logger.LogEventLevel.Error,
                                      "Monitored Value " + item.Key + " is outside of allowed range",
                                      Logger.Log.FormatContent("Value", item.Value.UnitValue),
                                      Logger.Log.FormatContent("Minimum", item.Value.Min),
                                      Logger.Log.FormatContent("Maximum", item.Value.Max));

                    // If the lamp is locked, this is a good sign that the current state is managing 
                    // the monitor errors.  Therefore we need to bypass the run termination and suppress
                    // the lamp error.  This permits FC Interactive to "see" the error as well.

                    if (!this.lampLocked)
                    {
                        // Unlocked, the first out-of-range value ends the check with MajorError.
                        // Locked, each is only logged, the loop continues, and MONITOR_READ_DONE
                        // is still appended.
                        this.RunStatusError();
                        AppendEvent(this.Events[VelnoRiaEventNames.MajorError]);
                        return;
                    }
                }
            }

            #region Verify Lamp Fan is operational

            // The fan check runs only when no unlocked range error returned first, and it applies
            // even while the lamp is locked.
            Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();

            // if fan is not operational
            if (!objLampControl.IsLampFanOK())
            {
                // A fan failure switches the lamp off, which also clears lampLocked, before the
                // run is marked in error.
                Logger.Log.Append(Logger.LogEventLevel.Error,"Lamp fan failure - immediate lamp and instrument shutdown");
                this.lastError = "Lamp fan is not properly working and could result in lamp overheating - Please contact technical support to get the lamp fan replaced";
                SwitchLamp(false);  
                // The failure is recorded in the local machine registry.
                RegistryAccess.SetLocalMachineValue(RegistryAccess.LastLampFanFailure, "ERROR");
                RunStatusError();
                AppendEvent(Events[VelnoRiaEventNames.MajorError]);
                return;
            }
            #endregion

            // Appended by string key, not through VelnoRiaEventNames.
            this.AppendEvent(this.Events["MONITOR_READ_DONE"]);
        }

        /// <summary>
        /// Compares the last CCD temperature with the camera's ready temperature. Nullable.Value
        /// throws InvalidOperationException when no reading is stored, for example after Shutdown
        /// nulls every value.
        /// </summary>
        public override bool IsCameraReady
        {
            get
            {
                SystemCamera objSystemCamera = SystemCamera.GetSingleton();
                // Strict comparison: with a ready temperature of −20 and tolerance 2, −18.5 is
                // ready (1.5 < 2) but −18 is not (2 is not < 2).
                return (Math.Abs((double)this.monitorValues[RequiredMonitorInputTypes.CCDTemperature.ToString()].UnitValue.Value.Value -
                        objSystemCamera.CCDReadyTemerature) <
                        objSystemCamera.CCDReadyTemeratureTolerance);
            }
        }

        /// <summary>
        /// Vacuum comes from the thermocycler when it can measure it; otherwise 0 is returned.
        /// </summary>
        public override decimal VacuumValue
        {
            get
            {
                Functional_ThermalCycler objInstance = Functional_ThermalCycler.GetSingleton();
                if (objInstance.CanReadVacuum)
                {
                    return objInstance.VacuumValue();

                }
                // 0 here means no reading, and it cannot be told apart from a real 0.
                return 0;
            }
        }

        /// <summary>
        /// False whenever the cycler cannot read vacuum, whatever is actually on the chuck.
        /// </summary>
        public override bool VacuumChipPresent
        {
            get
            {
                Functional_ThermalCycler objInstance = Functional_ThermalCycler.GetSingleton();
                return (objInstance.CanReadVacuum && objInstance.IsVacuumSensed());
            }
        }

        public override bool IsLEDIllumination
        {
            get
            {
                Lamp_IO_Control objLampControl = Lamp_IO_Control.GetSingleton();
                return objLampControl.IsLampLEDIllumination();
            }
        }

        /// <summary>
        /// HD is true only when the registry value equals "TRUE" ignoring case. Missing, empty or
        /// any other text gives false. The value is re-read on every access.
        /// </summary>
        public virtual bool IsVelnoRiaHD
        {
            get
            {
                string HDSystem = "";
                // Sets the application key before the read, so it does not rely on the key the
                // constructor set.
                RegistryAccess.ApplicationKey = "VelnoRia Data Collection";
                RegistryAccess.GetLocalMachineValue(RegistryAccess.HDSystem, ref HDSystem);
                if ( !string.IsNullOrEmpty(HDSystem) && (HDSystem.ToUpper() == "TRUE" ))
                {
                   return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Passes through the thermocycler firmware version.
        /// </summary>
        public override string FirmwareVersion
        {
            get
            {
                return Functional_ThermalCycler.GetSingleton().GetFirmwareVersion();
            }
        }

        /// <summary>
        /// Upper end of the ready band: ready temperature plus tolerance, so −20 and 2 give −18.
        /// IsCameraReady treats the limit itself as not ready.
        /// </summary>
        public override decimal GetMaximumCameraTemperature()
        {
            SystemCamera objSystemCamera = SystemCamera.GetSingleton();

            return (decimal)objSystemCamera.CCDReadyTemerature + (decimal)objSystemCamera.CCDReadyTemeratureTolerance;
        }

        /// <summary>
        /// Lower end of the same band: −20 and 2 give −22.
        /// </summary>
        public override decimal GetMinimumCameraTemperature()
        {
            SystemCamera objSystemCamera = SystemCamera.GetSingleton();

            return (decimal)objSystemCamera.CCDReadyTemerature - (decimal)objSystemCamera.CCDReadyTemeratureTolerance;
        }

        /// <summary>
        /// Writes one capture timestamp per line, as DateTime ticks, to timings.txt in the cache or
        /// the project folder, replacing any existing file. Any exception is logged and not
        /// rethrown.
        /// </summary>
        private void SaveCaptureTimings()
        {
            try
            {
                StreamWriter logWriter;
                // Uses the same folder choice as the chip-run save, so the timings sit next to the
                // data.
                if (!chipRunInformation.UseCache)
                {
                    logWriter = File.CreateText(Path.Combine(chipRunInformation.ParsedPath, "timings.txt"));
                }
                else
                {
                    logWriter = File.CreateText(Path.Combine(chipRunInformation.CachePath, "timings.txt"));
                }

                foreach (DateTime time in this.captureTimes)
                {
                    logWriter.WriteLine(time.Ticks);
                }
                logWriter.Close();
            }
            catch
            {
                Logger.Log.AppendError("Unable to save capture timings");
            }
        }


        /// <summary>
        /// Saves what an aborted run collected. It trims incomplete image sets, saves the run if
        /// any images remain, and clears recovery pointers for a recovered run. Exceptions are
        /// logged, and ProtocolSaveDone is appended in every case, including when there is no chip
        /// run.
        /// </summary>
        public override void SaveAbortedChipRun()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("SavingAbortedChipRun");

            try
            {
                // Cannot assume that we will know the elapsed time between end of run and capture completion.  A power cycle, crash will change it.
                protocolEstimatedTime = null;

                // With no chip run, nothing is saved but ProtocolSaveDone is still appended.
                if (this.chipRun != null)
                {
                    // EndTime is stamped at the time of saving.
                    this.chipRun.EndTime = System.DateTime.Now;

                    // Remove any incomplete image sets so they are not saved
                    int NumCapturesPerSet = this.chipRun.probeTypeArray.Length + 1;
                    // A set holds one reference image plus one per probe. With 2 probes that is 3
                    // per set: 8 collected images give 2 full sets (6 images), and the last 2 are
                    // removed.
                    int NumImagesInsideSet = this.chipRun.ImageDataArrayList.Count / NumCapturesPerSet;
                    if (this.chipRun.ImageDataArrayList.Count > NumImagesInsideSet * NumCapturesPerSet)
                    {
                        Logger.Log.Append("Found incomplete image set",
                                          Logger.Log.FormatContent("Number of images collected", 
                                            this.chipRun.ImageDataArrayList.Count),
                                          Logger.Log.FormatContent("Number of full sets", NumImagesInsideSet),
                                          Logger.Log.FormatContent("Number of images per set", NumCapturesPerSet));
                        // Only the trailing partial set is removed. Earlier sets must be complete
                        // for this to hold.
                        this.chipRun.ImageDataArrayList.RemoveRange(NumImagesInsideSet * NumCapturesPerSet, this.chipRun.ImageDataArrayList.Count - NumImagesInsideSet * NumCapturesPerSet);
                    }

                    this.chipRun.iNumOfImageData = this.chipRun.ImageDataArrayList.Count;
                    // The image count is refreshed after trimming and before the dose meter values
                    // are normalised.
                    this.chipRun.CalculateNormalizedDoseMeterValues();

                    // finalize run when enough images have been gathered
                    if (this.chipRun.iNumOfImageData > 0)
                    {
                        // An aborted run is saved only when at least one full set remains, and
                        // never with the abnormal-termination note.
                        if (this.chipRunInformation.UseCache)
                        {
                            Logger.Log.Append("Saving chip run in cache directory", Logger.Log.FormatContent("Cache path", chipRunInformation.CachePath));
                            // data is saved in the cache first
                            saveChipRunData(chipRunInformation.CachePath, false);
                        }
                        else
                        {
                            Logger.Log.Append("Saving chip run to destination directory", Logger.Log.FormatContent("Path", chipRunInformation.ParsedPath));
                            // the path for the data is predefined
                            saveChipRunData(chipRunInformation.ParsedPath, false);
                        }
                    }

                    // Clear out the recovery information since we know we are done
                    if (chipRunInformation.Recover)
                    {
                        // Blank registry values mark that no crashed run is waiting for recovery.
                        RegistryAccess.SetValue(RegistryAccess.LastCrashedProjectPath, "");
                        RegistryAccess.SetValue(RegistryAccess.LastCrashedChipRunFileName, "");
                        chipRunInformation.Recover = false;
                    }

                    Logger.Log.Append("Aborted Chip run properly saved");
                }
            }
            catch (Exception exp)
            {
                lastError = "Error saving aborted chip run: " + exp.Message;

                Logger.Log.Append(Logger.LogEventLevel.Error, lastError);

            }

            // ProtocolSaveDone is appended even when saving threw, so an aborted run always moves
            // on.
            AppendEvent(Events[VelnoRiaEventNames.ProtocolSaveDone]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            // Forces a garbage collection after the save, as SaveChipRun does.
            GC.Collect();
        }

        /// <summary>
        /// Saves the running or finished chip run. With saveRecovery it also writes
        /// ChipRunRecovery.xml and registry pointers so the run can be resumed; otherwise it clears
        /// recovery state left by a recovered run. A failure appends ProtocolSaveError instead of
        /// ProtocolSaveDone.
        /// </summary>
        public override void SaveChipRun(bool saveRecovery)
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("SavingChipRun");
            try
            {
                // Cannot assume that we will know the elapsed time between end of run and capture completion.  A power cycle, crash will change it.
                protocolEstimatedTime = null;

                // Unlike SaveAbortedChipRun, there is no null check. A missing chip run throws and
                // is reported as ProtocolSaveError.
                this.chipRun.EndTime = System.DateTime.Now;

                // Remove any incomplete image sets so they are not saved
                int NumCapturesPerSet = this.chipRun.probeTypeArray.Length + 1;
                // Same set trimming as SaveAbortedChipRun: probes + 1 images per set, partial
                // trailing set dropped.
                int NumImagesInsideSet = this.chipRun.ImageDataArrayList.Count / NumCapturesPerSet;
                if (this.chipRun.ImageDataArrayList.Count > NumImagesInsideSet * NumCapturesPerSet)
                {
                    Logger.Log.Append("Found incomplete image set",
                                      Logger.Log.FormatContent("Number of images collected", this.chipRun.ImageDataArrayList.Count),
                                      Logger.Log.FormatContent("Number of full sets", NumImagesInsideSet),
                                      Logger.Log.FormatContent("Number of images per set", NumCapturesPerSet));
                    this.chipRun.ImageDataArrayList.RemoveRange(NumImagesInsideSet * NumCapturesPerSet, this.chipRun.ImageDataArrayList.Count - NumImagesInsideSet * NumCapturesPerSet);
                }

                this.chipRun.iNumOfImageData = this.chipRun.ImageDataArrayList.Count;
                this.chipRun.CalculateNormalizedDoseMeterValues();
                if (chipRunInformation.UseCache)
                {
                    Logger.Log.Append("Saving chip run in cache directory", Logger.Log.FormatContent("Cache path", chipRunInformation.CachePath));
                    // data is saved in the cache first
                    saveChipRunData(chipRunInformation.CachePath, saveRecovery);
                }
                else
                {
                    Logger.Log.Append("Saving chip run to destination directory", Logger.Log.FormatContent("Path", chipRunInformation.ParsedPath));
                    // the path for the data is predefined
                    saveChipRunData(chipRunInformation.ParsedPath, saveRecovery);
                }
                // The post-processing program runs here only when data was saved straight to its
                // final folder. For cached runs, MoveChipRunFromCache starts it after the move.
                if (!string.IsNullOrEmpty(chipRunInformation.PostProcessingExecutable) && !chipRunInformation.UseCache)
                {
                    try
                    {
                        // Arguments are the barcode, the quoted project path and the configured
                        // extra argument. The program is started without the shell, and a start
                        // failure is only logged.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(chipRunInformation.PostProcessingExecutable,
                                                                                                  string.Format(" {0} \"{1}\" {2}", chipRunInformation.Barcode, chipRunInformation.ParsedPath, chipRunInformation.PostProcessingArgument))
                            { UseShellExecute = false });
                    }
                    catch (Exception exp)
                    {
                        Logger.Log.AppendError("Unable to run post-process",
                                               chipRunInformation.PostProcessingExecutable,
                                               chipRunInformation.PostProcessingArgument,
                                               exp.ToString());
                    }
                }
                // Timings are written only on a final save, not on a recovery checkpoint.
                if (doCaptureTimings)
                {
                    if (!saveRecovery)
                    {
                        SaveCaptureTimings();
                    }
                }
                if (saveRecovery)
                {
                    Logger.Log.Append("Saving recovery information");
                    // Auto focus, exposure and capture time are turned off before saving, so a
                    // resumed run keeps the saved focus, exposures and capture times instead of
                    // recalibrating.
                    this.chipRunInformation.AutoCaptureTime = false;
                    this.chipRunInformation.AutoExposure = false;
                    this.chipRunInformation.AutoFocus = false;
                    this.chipRunInformation.Recover = true;

                    // The recovery file goes in the folder the data was saved to, the cache or the
                    // project path.
                    string recoveryPath = this.chipRunInformation.UseCache ? this.chipRunInformation.CachePath : this.chipRunInformation.ParsedPath;

                    // The registry pointers below record the folder and file name of the recovery
                    // file written here.
                    this.chipRunInformation.Save(Path.Combine(recoveryPath, "ChipRunRecovery.xml"));
                    // save path and filename to the registry
                    RegistryAccess.SetValue(RegistryAccess.LastCrashedProjectPath, recoveryPath);
                    RegistryAccess.SetValue(RegistryAccess.LastCrashedChipRunFileName, "ChipRunRecovery.xml");

                }
                else if (this.chipRunInformation.Recover)
                {
                    // Clear out the recovery information since we know we are done
                    RegistryAccess.SetValue(RegistryAccess.LastCrashedProjectPath, "");
                    // A recovered run that finishes normally clears both pointers and its Recover
                    // flag.
                    RegistryAccess.SetValue(RegistryAccess.LastCrashedChipRunFileName, "");
                    chipRunInformation.Recover = false;
                }
                Logger.Log.Append("Chip run properly saved");
            }
            catch (Exception exp)
            {
                lastError = "Error saving chip run: " + exp.Message;

                Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                // lastError and ProtocolSaveError report a failed save, and no GC.Collect is run
                // on this path.
                AppendEvent(Events[VelnoRiaEventNames.ProtocolSaveError]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            this.AppendEvent(this.Events[VelnoRiaEventNames.ProtocolSaveDone]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            GC.Collect();
        }

        /// <summary>
        /// Copies the cached run to the project path, overwriting existing files, and deletes the
        /// cache. It then starts the post-processing program if one is configured. Any exception
        /// appends CopyFailed; success appends CopySuccess.
        /// </summary>
        public override void MoveChipRunFromCache()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("MoveChipRunFromCache");
            try
            {
                Logger.Log.Append("Moving chip run",
                                  Logger.Log.FormatContent("Source", chipRunInformation.CachePath),
                                  Logger.Log.FormatContent("Destination", chipRunInformation.ParsedPath));
                // CopyDirectory from the Visual Basic file-system library copies the whole tree
                // with overwrite enabled.
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(chipRunInformation.CachePath, chipRunInformation.ParsedPath, true);
                // The cache is deleted only after the copy returned without an exception.
                Directory.Delete(chipRunInformation.CachePath, true);

                // The program is started with the same arguments as in SaveChipRun, now that the
                // data is in its final folder.
                if (!string.IsNullOrEmpty(chipRunInformation.PostProcessingExecutable))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(chipRunInformation.PostProcessingExecutable,
                                                                                                  string.Format(" {0} \"{1}\" {2}", chipRunInformation.Barcode, chipRunInformation.ParsedPath, chipRunInformation.PostProcessingArgument))
                            { UseShellExecute = false });
                    }
                    catch (Exception exp)
                    {
                        Logger.Log.AppendError("Unable to run post-process",
                                               chipRunInformation.PostProcessingExecutable,
                                               chipRunInformation.PostProcessingArgument,
                                               exp.ToString());
                    }
                }
            }
            catch (Exception exp)
            {
                lastError = "Error moving chip run from cache to final destination: " + exp.Message;
                AppendEvent(Events[VelnoRiaEventNames.CopyFailed]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }
            Logger.Log.Append("Chip run successfully moved");
            AppendEvent(Events[VelnoRiaEventNames.CopySuccess]);
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Writes chip-run data into directory_name. Without block tracking this is one chiprun
        /// file plus the system calibrations. With block tracking, each active block gets its own
        /// subfolder holding cropped images, a chip run for that block's chamber definition, copied
        /// files and calibrations; the chip-usage database is then updated and the original files
        /// are removed, or a recovery file is written when saveForRecovery is set.
        /// </summary>
        private void saveChipRunData(string directory_name, bool saveForRecovery)
        {
            // A recovery save appends a note with the current time to the description, on a new
            // line when one already exists.
            if (saveForRecovery)
            {
                if (!string.IsNullOrEmpty(chipRun.Description))
                {
                    chipRun.Description = chipRun.Description + "\n";
                }
                chipRun.Description += "ChipRun was abnormally terminated at " + System.DateTime.Now.ToString();
            }
            // Are blocks being tracked?  Test run and chip defs from the chiprun - not globals.  must be saved
            if (chipRun.chipDefinition.ChipBlockTracking)
            {
                // Retrieve the global chip definition - with chambers.
                ChipDefinition GlobalChipDef = chipRun.chipDefinition;
                // GlobalChipDef keeps the whole-chip definition, because chipRun.chipDefinition is
                // swapped to each chamber's definition inside the loop. On the non-recovery path
                // it is left as the last active chamber's.
                SystemCamera Camera = SystemCamera.GetSingleton();

                // Runs over every block index and skips blocks marked inactive in
                // chipRunInformation.ActiveBlocks.
                for (int BlockIndex = 0; BlockIndex < this.chipRunInformation.ActiveBlocks.Length; BlockIndex++)
                {
                    // Skip the block if it is not active in the current chipRun - skip
                    if (this.chipRunInformation.ActiveBlocks[BlockIndex] == true)
                    {
                        // Get the definition for the chip type and block 
                        ChipDefinition ChamberDef = VelnoRiaChip.GetChipDef(GlobalChipDef.CamberInformation.BlockInfoArray[BlockIndex].BlockChipDef);

                        // Set Chamber definition onto chiprun so its data is saved in chiprun.xml
                        chipRun.chipDefinition = ChamberDef;

                        // create directory for it, named the same as the chamber
                        string sub_directory_name = Path.Combine(directory_name, GlobalChipDef.CamberInformation.BlockInfoArray[BlockIndex].BlockTitle);
                        // If the directory exists, then move the chip run into a renamed direcory...- name the repeat scans.
                        string old_directory_name = "";
                        // A block folder that already exists is kept, and the next free rescan
                        // name is used: with "Block A" taken, "Block A ReScan-1" is tried, then
                        // "Block A ReScan-2". old_directory_name ends as the last existing folder.
                        int rescan_count = 1;
                        while (Directory.Exists(sub_directory_name))
                        {
                            old_directory_name = sub_directory_name;
                            sub_directory_name = Path.Combine(directory_name, GlobalChipDef.CamberInformation.BlockInfoArray[BlockIndex].BlockTitle + " ReScan-" + rescan_count);
                            rescan_count++;

                        }

                        {
                            // If a recovery chip run - do not make a new files and move any files
                            if (!this.chipRunInformation.Recover)
                            {
                                // A fresh save creates the new block folder. A recovery save
                                // reuses old_directory_name, the newest existing folder for that
                                // block from the earlier save.
                                DATA_FILE_PATH.CreateUserDefinedProjectFolders(sub_directory_name, true, false);
                            }
                            else
                            {
                                // reuse the prior entered path
                                sub_directory_name = old_directory_name;
                            }

                            // move each chamber's active area into a new camera definition.  this is used when processing the images for analysis.  The camera
                            // container must be fully describe the size of the image being cropped.
                            int blockLeft = 0, blockTop = 0, blockWidth = 0, blockHeight = 0;
                            // Get the block information
                            GlobalChipDef.CamberInformation.GetBlockLocation(BlockIndex, true, 1.0,
                                                                             Camera.ActiveArea.Width, Camera.ActiveArea.Height,
                                                                             Camera.ImageRotationRelatedToChipDefinition,
                                                                             Camera.PixelResolution.X,
                                                                             Camera.PixelResolution.Y,
                                                                             ref blockLeft,
                                                                             ref blockTop,
                                                                             ref blockWidth,
                                                                             ref blockHeight);

                            // Update the camera area to match the block camera area - used when chiprun is again loaded into memory
                            chipRun.CCDCamera.ActiveArea = new Rectangle(Camera.ActiveArea.X + blockLeft,
                                                                         Camera.ActiveArea.Y + blockTop,
                                                                         blockWidth,
                                                                         blockHeight);
                            // Copy the non-image data files to the new directory/ move them if they were never opened
                            string[] FilesToCopy = Directory.GetFiles(directory_name);
                            // Copies the top-level files of directory_name into the block folder,
                            // overwriting, except the two recovery files. Copy errors are ignored
                            // file by file.
                            if (FilesToCopy != null)
                            {
                                foreach (string file_name in FilesToCopy)
                                {
                                    string just_name = Path.GetFileName(file_name);
                                    // File names are compared case-insensitively by upper-casing
                                    // both sides.
                                    if (just_name.ToUpper() != DATA_FILE_PATH.ChipRunRecoveryFileNameWithoutPath.ToUpper() &&
                                        just_name.ToUpper() != DATA_FILE_PATH.ChipRunRecoveryXMLFileNameWithoutPath.ToUpper())
                                    {
                                        try
                                        {
                                            // copy non image data files.
                                            File.Copy(Path.Combine(directory_name, just_name), Path.Combine(sub_directory_name, just_name), true);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }

                            // moved the new block region into a new image and save, clear the new image's memory
                            // it is assumed this follows the pattern of reference/probe1/probe2/repeat to move sequentially through the chip run image storage location
                            List<string> origImageFileNames = new List<string>();
                            // Each image is cropped to the block and saved under the block's Data
                            // folder with the block's abbreviated title added to its name. The
                            // chip run then temporarily points at those files.
                            foreach (ImageBase image in chipRun.ImageDataArrayList)
                            {
                                // For example "img001.tif" with abbreviated title "A" becomes
                                // "img001_A.tif".
                                string newFileName = Path.GetFileNameWithoutExtension(image.FileName) + "_" +
                                                    GlobalChipDef.CamberInformation.BlockInfoArray[BlockIndex].AbreviatedTitle +
                                                    Path.GetExtension(image.FileName);

                                // Move the cropped image to the new directory location with a new file name
                                string checkFile = Path.Combine(Path.Combine(sub_directory_name, "Data"), newFileName);
                                // An existing cropped file is not regenerated, so a repeated save
                                // into the same folder skips the load and crop.
                                if (!File.Exists(checkFile))
                                {
                                    // Loads the original full image from the Data folder of
                                    // directory_name, crops it to the block rectangle computed
                                    // above, and saves it to the block folder.
                                    image.LoadFromFile(Path.Combine(Path.Combine(directory_name, "Data"), image.FileName));
                                    // create a container for the cropped image and populate with active block information.  The size of the image
                                    // is now the same as the camera area.  This does not account for rotation.
                                    image.CropImage(blockLeft, blockTop, blockWidth, blockHeight);
                                    // save the new image to the hard disk
                                    image.SaveAs(checkFile);
                                }
                                // Save the original name so that it can be reset.
                                origImageFileNames.Add(image.FileName);
                                // Change where the the name of the file the image will be saved to
                                image.FileName = newFileName;
                                // make sure the image is flushed from being reused in the same directory
                                image.PixelData = null;
                            }
                            // Change the chip run run name to match the chamber.
                            string origRunName = chipRun.Name;
                            // The run name gets the block title for this block's file only. The
                            // name and image file names are restored after saving, so the next
                            // block starts from the originals.
                            chipRun.Name = origRunName + " " + GlobalChipDef.CamberInformation.BlockInfoArray[BlockIndex].BlockTitle;
                            // Put the chip run file into the new directory location
                            ChipRun.SaveAs(chipRun, Path.Combine(sub_directory_name, DATA_FILE_PATH.ChipRunFileNameWithoutPath));
                            // close the file stream so that it will be replaced by the next pass of the loop.
                            chipRun.CloseFile();
                            // Each block folder receives the system calibration files for this
                            // system ID.
                            OpticalUniformityCorrection.CopySystemCalsToChipRun(chipRun.SystemID, sub_directory_name);
                            // reset the chip run name to the original value -for the next cycle thru the loop
                            chipRun.Name = origRunName;
                            // Reset the image file names to be restored back to the original value for the next cycle through the loop.
                            for (int origFileIndex = 0; origFileIndex < origImageFileNames.Count; origFileIndex++)
                            {
                                (chipRun.ImageDataArrayList[origFileIndex] as ImageBase).FileName = origImageFileNames[origFileIndex];
                            }
                        }
                    }
                }
                // After the chamber based chip runs are complete - Update the usage table with the date, error usage, date, 
                // block title, barcode
                GlobalChipDef.CamberInformation.GetBlockAbreviatedNames();
                // The usage table is updated once after all blocks, with the barcode, active
                // blocks, block abbreviations, run start and the chip's expiration days.
                ChipUsageDB.UpdateChipUsage(chipRun.Barcode, chipRunInformation.ActiveBlocks, GlobalChipDef.CamberInformation.GetBlockAbreviatedNames(), chipRun.StartTime, GlobalChipDef.ExpirationDays);

                // A recovery save restores the whole-chip definition and writes the recovery
                // chip-run file in the main folder, keeping the original data for a later resume.
                if (saveForRecovery)
                {
                    chipRun.chipDefinition = GlobalChipDef;
                    ChipRun.SaveAs(chipRun, Path.Combine(directory_name, DATA_FILE_PATH.ChipRunRecoveryFileNameWithoutPath));
                    // close the file stream so that it will be replaced by the next pass of the loop.
                    chipRun.CloseFile();
                }
                else
                {
                    // Now delete the original data files in the Data directory
                    try
                    {
                        // A final save deletes the top-level files and the Data folder of
                        // directory_name, leaving only the block subfolders. Any error stops the
                        // cleanup silently.
                        string[] FilesToCopy = Directory.GetFiles(directory_name);
                        if (FilesToCopy != null)
                        {
                            foreach (string file_name in FilesToCopy)
                            {
                                string just_name = Path.GetFileName(file_name);
                                File.Delete(Path.Combine(directory_name, just_name));
                            }
                        }
                        Directory.Delete(Path.Combine(directory_name, "Data"), true);
                    }
                    catch
                    {
                    }
                }
                // Forces a collection after the block loop, which loads each image's pixel data
                // and then releases it.
                System.GC.Collect();
            }
            else
            {
                // Without block tracking, the chip run is written once into directory_name and the
                // system calibrations are copied next to it.
                ChipRun.SaveAs(chipRun, Path.Combine(directory_name, DATA_FILE_PATH.ChipRunFileNameWithoutPath));
                chipRun.CloseFile();
                OpticalUniformityCorrection.CopySystemCalsToChipRun(chipRun.SystemID, directory_name);
            }
        }
    }
}

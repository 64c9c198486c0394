using System;
using System.Collections.Generic;
using System.IO;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using Pelmemex.VelnoRia.Systems;

namespace StateMachine
{
    /// <summary>
    /// The instrument environment the VelnoRiaExecutor drives: VelnoRiaControl (hardware),
    /// VelnoRiaSimulation and VelnoRiaAutomaticSimulation override the hardware operations; this
    /// base holds the run state and the run set-up (new run, template, recovery, automation,
    /// protocol and calibration loading) and feeds the protocol's instructions one by one. Each
    /// operation reports its outcome by raising the event the executor's transitions wait for.
    /// </summary>
    public abstract class VelnoRia : AsynchronousEnvironment, IVelnoRia
    {
        #region Fields
        protected ChipRunInformation chipRunInformation;
        protected ChipRun chipRun;
        protected ChipRun recoveryChipRun;
        protected ChipRun templateChipRun;
        protected string lastError;
        protected Queue<VelnoRiaInstruction> instructions = new Queue<VelnoRiaInstruction>();
        protected List<ChipDefinition> chipDefinitions = new List<ChipDefinition>();
        protected ChipDefinition chipDefinition;
        protected string chipBarcode;
        protected Dye[] dyes;
        protected ProbeType[] probes;
        protected string currentActivity;
        protected int? currentProgress;
        protected decimal? currentTemperature;
        protected VelnoRiaInstruction currentInstruction;
        protected int currentInstructionCounter;
        protected int totalNbInstructions;
        protected TimeSpan? protocolEstimatedTime;
        protected Dictionary<string, MonitorInputValue> monitorValues = new Dictionary<string, MonitorInputValue>();
        protected bool? barcodeScannerRequired;
        protected bool skipBarcodeScan;
        protected bool barcodeScannerUnavailable;
        protected bool lampLocked;
        protected ProtocolSegmentTemplate hotMixSegment;
        private DateTime instructionStartTime;
        #endregion

        public event EventHandler MonitorUpdated;
        public event EventHandler ActivityUpdated;

        /// <summary>
        /// Creates the monitor entries every environment reads (RequiredMonitorInputTypes) before
        /// any reading, so that Monitor() and the system-ready check find them.
        /// </summary>
        protected VelnoRia()
        {
            foreach (RequiredMonitorInputTypes type in Enum.GetValues(typeof(RequiredMonitorInputTypes)))
            {
                MonitorInput input = new MonitorInput();
                input.Name = type.ToString();
                UnitValue unit = new UnitValue(SIUnits.Celsius);
                input.Type = MonitorInputType.Temperature;
                if (type == RequiredMonitorInputTypes.Vacuum)
                {
                    unit = new UnitValue(SIUnits.Pascal, SIPrefixes.kilo);
                    input.Type = MonitorInputType.Vacuum;
                }
                monitorValues.Add(input.Name, new MonitorInputValue(input, unit));
            }
        }

        #region Hardware operations (overridden by each environment)
        public abstract void BootInit();
        public abstract void VerifyPower();
        public abstract void Boot();
        public abstract void Shutdown();
        public abstract void ShutdownError();
        public abstract void Eject();
        public abstract void Retract();
        public abstract void DetectChip();
        public abstract void CheckChip();
        public abstract void LoadChipToBarcode();
        public abstract void ScanChip();
        public abstract void ValidateBarcode();
        public abstract void LoadChipToRun();
        public abstract void EngageThermocyler();
        public abstract void DisengageThermocyler();
        public abstract void ValidateProtocol();
        public abstract void ParseProtocol();
        public abstract void CalibrateCapture();
        public abstract void Capture(CaptureInstruction instruction);
        public abstract void SetTemperature(decimal temp);
        public abstract void SetRampRate(int rate);
        public abstract void ReadTemperature();
        public abstract void ReadTemperatureWait();
        public abstract void Monitor();
        public abstract void SaveChipRun(bool saveRecovery);
        public abstract void SaveAbortedChipRun();
        public abstract void MoveChipRunFromCache();
        public abstract void SwitchLamp(bool onOff);
        public abstract void LockLamp(bool b);
        public abstract void RunStatusStart();
        public abstract void RunStatusDone();
        public abstract void RunStatusError();
        public abstract LampStatus GetLampStatus();
        public abstract TimeSpan GetLampWarmUpRemainingTime();
        public abstract TimeSpan GetLampCountDownRemainingTime();
        public abstract void ResetLampCountDownTimer();
        public abstract void ResetLampLifetime();
        public abstract LampInformation? GetLampInformation();
        public abstract DateTime GetLampAfterHourTime();
        public abstract void SetLampAfterHourTime(DateTime time);
        public abstract decimal GetMaximumCameraTemperature();
        public abstract decimal GetMinimumCameraTemperature();
        public abstract bool IsCameraReady { get; }
        public abstract bool IsLEDIllumination { get; }
        public abstract string FirmwareVersion { get; }

        /// <summary>Whether the instrument is the HD model (thermocycler vacuum sensor).</summary>
        public virtual bool IsVelnoRiaHD
        {
            get { return false; }
        }

        /// <summary>Vacuum reading of the chip holder; no reading without hardware.</summary>
        public virtual decimal VacuumValue
        {
            get { return 0; }
        }

        /// <summary>Whether the vacuum holds a chip; without hardware a chip is taken as held.</summary>
        public virtual bool VacuumChipPresent
        {
            get { return true; }
        }

        /// <summary>How close (in °C) the block must come to a set point before the run goes on.</summary>
        public virtual decimal TemperatureTolerance
        {
            get { return 0.5m; }
        }
        #endregion

        #region Run state
        public ChipRun CurrentChipRun
        {
            get { return chipRun; }
        }

        public ChipRunInformation ChipRunInformation
        {
            get { return chipRunInformation; }
        }

        public ChipDefinition ChipDefinition
        {
            get { return chipDefinition; }
            set { chipDefinition = value; }
        }

        public List<ChipDefinition> ChipDefinitions
        {
            get { return chipDefinitions; }
        }

        public Dye[] Dyes
        {
            get { return dyes; }
        }

        public ProbeType[] Probes
        {
            get { return probes; }
        }

        /// <summary>The instructions of the parsed protocol still to run.</summary>
        public Queue<VelnoRiaInstruction> Instructions
        {
            get { return instructions; }
        }

        public VelnoRiaInstruction CurrentInstruction
        {
            get { return currentInstruction; }
        }

        public decimal? CurrentTemperature
        {
            get { return currentTemperature; }
        }

        /// <summary>What the instrument is doing, for the clients; setting it tells them.</summary>
        public string CurrentActivity
        {
            get { return currentActivity; }
            set
            {
                currentActivity = value;
                OnActivityUpdated();
            }
        }

        /// <summary>Percentage of the protocol's instructions done; null when no protocol runs.</summary>
        public int? CurrentProgress
        {
            get { return currentProgress; }
        }

        public string LastError
        {
            get { return lastError; }
            set { lastError = value; }
        }

        /// <summary>Barcode read from the chip (or taken from a valid given barcode).</summary>
        public string ScanBarcode { get; set; }

        /// <summary>Barcode given for the chip to load (LOAD_WITH_BARCODE, Set("BARCODE")).</summary>
        public string ChipBarcode
        {
            get { return chipBarcode; }
            set { chipBarcode = value; }
        }

        /// <summary>When set, a scanned barcode that differs from ChipBarcode stops the load.</summary>
        public bool BarcodeMustMatch { get; set; }

        /// <summary>Whether the system needs a barcode scanner; null when the system does not say.</summary>
        public bool? BarcodeScannerRequired
        {
            get { return barcodeScannerRequired; }
        }

        public bool BarcodeScannerUnavailable
        {
            get { return barcodeScannerUnavailable; }
        }

        public bool SkipBarcodeScan
        {
            get { return skipBarcodeScan; }
            set { skipBarcodeScan = value; }
        }

        public bool? IsChipPresent { get; set; }

        public bool IsAbortRequested { get; set; }

        /// <summary>When set, the run being saved keeps its recovery information (run error).</summary>
        public bool SaveRecovery { get; set; }

        /// <summary>Set while a run loaded by RUN_PROTOCOL/RUN_PROJECT/RUN_CHIP_RUN is under way.</summary>
        public bool UseAutomationFile { get; protected set; }

        public bool IsMeltingProtocol { get; set; }

        public bool IsEndPointProtocol { get; set; }

        public bool IsRunningHotMix { get; set; }

        public int HotMixElapsedSeconds { get; set; }

        public bool IsLampLocked
        {
            get { return lampLocked; }
        }

        public Dictionary<string, MonitorInputValue> MonitoredValues
        {
            get { return monitorValues; }
        }

        /// <summary>Whether the current run is written to the local cache first and moved at the end.</summary>
        public bool UseCache
        {
            get { return chipRunInformation != null && chipRunInformation.UseCache; }
        }

        /// <summary>The local folder holding the cache of runs whose destination is on the network.</summary>
        public string CachePath
        {
            get { return Path.Combine(DATA_FILE_PATH.DataFilePath, "Cache"); }
        }

        public TimeSpan? ProtocolEstimatedTime
        {
            get { return protocolEstimatedTime; }
        }

        /// <summary>
        /// Time left in the protocol: the remaining time of the current instruction (which includes
        /// the instructions after it) less the time it has already run, never less than what the
        /// instructions after it need. Before the first instruction, the estimated protocol time
        /// (less the thermal mix already done); zero once every instruction has run.
        /// </summary>
        public TimeSpan? ProtocolRemainingTime
        {
            get
            {
                VelnoRiaInstruction instruction = currentInstruction;
                if (instruction != null)
                {
                    int elapsed = (int)(DateTime.Now - instructionStartTime).TotalSeconds;
                    return TimeSpan.FromSeconds(instruction.RemainingTime - Math.Min(Math.Max(elapsed, 0), instruction.EstimatedTime));
                }
                if (totalNbInstructions > 0 && currentInstructionCounter >= totalNbInstructions)
                {
                    // every instruction has run
                    return TimeSpan.Zero;
                }
                if (protocolEstimatedTime != null && IsRunningHotMix)
                {
                    return protocolEstimatedTime.Value - TimeSpan.FromSeconds(HotMixElapsedSeconds);
                }
                return protocolEstimatedTime;
            }
        }

        /// <summary>Whether a run stopped by an error left recovery information to resume from.</summary>
        public bool HasChipRunRecovery
        {
            get
            {
                string file = ChipRunRecoveryFile;
                return file != null && File.Exists(file);
            }
        }

        /// <summary>The run information saved by the run that stopped on an error; null when there is none.</summary>
        public ChipRunInformation LastChipRunRecovery
        {
            get
            {
                if (!HasChipRunRecovery)
                {
                    return null;
                }
                try
                {
                    return ChipRunInformation.Load(ChipRunRecoveryFile, dyes, probes);
                }
                catch (Exception ex)
                {
                    Logger.Log.AppendError("Unable to read chip run recovery", ex.Message);
                    return null;
                }
            }
        }

        private static string ChipRunRecoveryFile
        {
            get
            {
                string path, file;
                if (!RegistryAccess.GetValue(RegistryAccess.LastCrashedProjectPath, out path) || string.IsNullOrEmpty(path)
                    || !RegistryAccess.GetValue(RegistryAccess.LastCrashedChipRunFileName, out file) || string.IsNullOrEmpty(file))
                {
                    return null;
                }
                return Path.Combine(path, file);
            }
        }
        #endregion

        #region Run set-up
        /// <summary>
        /// READY_PROTOCOL: starts a new run to be written in projectPath; the protocol follows with
        /// LoadProtocol. Raises NEW_RUN_LOADED, or INVALID_LOAD_PARAMETERS without a path.
        /// </summary>
        public virtual bool CreateNewRun(string projectPath)
        {
            UseAutomationFile = false;
            if (string.IsNullOrEmpty(projectPath))
            {
                return InvalidLoadParameters("No chip run path was given");
            }
            chipRunInformation = new ChipRunInformation();
            chipRunInformation.Path = projectPath;
            chipRunInformation.UseTemplate = false;
            chipRunInformation.Recover = false;
            Logger.Log.Append("New chip run created", Logger.Log.FormatContent("Path", projectPath));
            AppendEvent(Events[VelnoRiaEventNames.NewRunLoaded]);
            return true;
        }

        /// <summary>
        /// READY_PROTOCOL: starts a run from a chip run (.bml) whose set-up (protocol, dyes,
        /// containers) it reuses, written in the template's folder. Raises TEMPLATE_LOADED, or
        /// INVALID_LOAD_PARAMETERS when the template cannot be read.
        /// </summary>
        public virtual void CreateRunFromTemplate(string templatePath)
        {
            UseAutomationFile = false;
            if (LoadTemplate(templatePath, null))
            {
                AppendEvent(Events[VelnoRiaEventNames.TemplateLoaded]);
            }
        }

        /// <summary>
        /// READY_PROTOCOL: takes up the run that stopped on an error where it stopped. Raises
        /// RECOVERY_LOADED, or INVALID_LOAD_PARAMETERS when there is nothing to recover.
        /// </summary>
        public virtual void CreateRunFromRecovery()
        {
            UseAutomationFile = false;
            ChipRunInformation information = LastChipRunRecovery;
            if (information == null)
            {
                InvalidLoadParameters("No chip run to recover");
                return;
            }
            string folder = Path.GetDirectoryName(ChipRunRecoveryFile);
            try
            {
                recoveryChipRun = ChipRun.Open(Path.Combine(folder, DATA_FILE_PATH.ChipRunRecoveryFileNameWithoutPath), false);
                recoveryChipRun.CloseFile();
            }
            catch (Exception ex)
            {
                InvalidLoadParameters("Unable to read the recovered chip run: " + ex.Message);
                return;
            }
            chipRunInformation = information;
            chipRunInformation.Recover = true;
            chipRunInformation.StartLocation = chipRunInformation.LastLocation;
            if (chipRunInformation.UseCache)
            {
                // the recovery was saved in the cache folder, where the run goes on
                chipRunInformation.CachePath = folder;
            }
            Logger.Log.Append("Chip run recovery loaded", Logger.Log.FormatContent("Path", folder));
            AppendEvent(Events[VelnoRiaEventNames.RecoveryLoaded]);
        }

        /// <summary>RECOVERY_LOADED: starts the recovered run (START_RECOVERY_RUN).</summary>
        public virtual void StartRecoveryRun()
        {
            AppendEvent(Events[VelnoRiaEventNames.StartRecoveryRun]);
        }

        /// <summary>
        /// NEW_RUN_LOADED: takes the run set-up (protocol, application, dyes, probes) for the new
        /// run and starts it (PROTOCOL_LOADED); a set-up without protocol, reference dye or probes
        /// raises INVALID_LOAD_PARAMETERS.
        /// </summary>
        public virtual void LoadProtocol(ProtocolInformation protocol)
        {
            ChipRunInformation information = protocol as ChipRunInformation;
            if (information == null || information.Protocol == null || information.ReferenceDye == null || information.Probes == null || information.Probes.Count == 0)
            {
                InvalidLoadParameters("The protocol, reference dye or probes are missing");
                return;
            }
            if (string.IsNullOrEmpty(information.Path) && chipRunInformation != null)
            {
                information.Path = chipRunInformation.Path;
            }
            information.UseTemplate = false;
            information.Recover = false;
            chipRunInformation = information;
            PrepareCache();
            AppendEvent(Events["PROTOCOL_LOADED"]);
        }

        /// <summary>
        /// TEMPLATE_LOADED: takes the run set-up chosen for the template run and starts it; the
        /// calibration of the template run is redone (CALIBRATION_LOADED).
        /// </summary>
        public virtual void LoadProtocolTemplate(ProtocolInformation information)
        {
            ChipRunInformation template = information as ChipRunInformation;
            if (template == null || template.Protocol == null || template.ReferenceDye == null || template.Probes == null || template.Probes.Count == 0)
            {
                InvalidLoadParameters("The protocol, reference dye or probes are missing");
                return;
            }
            template.UseTemplate = true;
            template.Recover = false;
            if (string.IsNullOrEmpty(template.TemplatePath) && chipRunInformation != null)
            {
                template.TemplatePath = chipRunInformation.TemplatePath;
            }
            chipRunInformation = template;
            PrepareCache();
            AppendEvent(Events[VelnoRiaEventNames.CalibrationLoaded]);
        }

        /// <summary>
        /// TEMPLATE_LOADED: runs the template with the given exposures, focus and capture times
        /// instead of calibrating them again (CALIBRATION_LOADED).
        /// </summary>
        public virtual void LoadCalibration(CalibrationInformation calibration)
        {
            if (chipRunInformation == null)
            {
                InvalidLoadParameters("No chip run to calibrate");
                return;
            }
            chipRunInformation.AutoExposure = false;
            chipRunInformation.AutoFocus = false;
            chipRunInformation.AutoCaptureTime = false;
            chipRunInformation.ReferenceDyeExposure = calibration.ReferenceDyeExposure;
            chipRunInformation.ProbesExposure.Clear();
            foreach (KeyValuePair<ProbeType, decimal> exposure in calibration.ProbesExposure)
            {
                chipRunInformation.ProbesExposure.Add(exposure.Key, exposure.Value);
            }
            chipRunInformation.Focus = calibration.Focus;
            chipRunInformation.CaptureTimeFirst = calibration.CaptureTimeFirst;
            chipRunInformation.CaptureTimeRemaining = calibration.CaptureTimeRemaining;
            PrepareCache();
            AppendEvent(Events[VelnoRiaEventNames.CalibrationLoaded]);
        }

        /// <summary>
        /// READY_PROTOCOL, automation: runs the run set-up saved in the file runID
        /// (AUTOMATION_PROTOCOL_LOADED).
        /// </summary>
        public virtual void RunAutomationProtocol(string runID)
        {
            RunAutomationProject(runID, null);
        }

        /// <summary>
        /// READY_PROTOCOL, automation: runs the run set-up saved in projectPath, writing the run in
        /// chipRunFolder when one is given (AUTOMATION_PROTOCOL_LOADED).
        /// </summary>
        public virtual void RunAutomationProject(string projectPath, string chipRunFolder)
        {
            ChipRunInformation information;
            try
            {
                information = ChipRunInformation.Load(projectPath, dyes, probes);
            }
            catch (Exception ex)
            {
                InvalidLoadParameters("Unable to read the project " + projectPath + ": " + ex.Message);
                return;
            }
            if (information == null || information.Protocol == null)
            {
                InvalidLoadParameters("The project " + projectPath + " holds no protocol");
                return;
            }
            if (!string.IsNullOrEmpty(chipRunFolder))
            {
                information.Path = chipRunFolder;
            }
            information.UseTemplate = false;
            information.Recover = false;
            chipRunInformation = information;
            StartAutomation();
        }

        /// <summary>
        /// READY_PROTOCOL, automation: runs the chip run templatePath again on this chip, writing
        /// the run in chipRunFolder (AUTOMATION_PROTOCOL_LOADED).
        /// </summary>
        public virtual void RunAutomationChipRun(string templatePath, string chipRunFolder)
        {
            if (LoadTemplate(templatePath, chipRunFolder))
            {
                StartAutomation();
            }
        }

        private void StartAutomation()
        {
            UseAutomationFile = true;
            PrepareCache();
            AppendEvent(Events[VelnoRiaEventNames.AutomationProtocolLoaded]);
        }

        /// <summary>Reads the template chip run and makes the run information from it.</summary>
        private bool LoadTemplate(string templatePath, string chipRunFolder)
        {
            try
            {
                templateChipRun = ChipRun.Open(templatePath, false);
                templateChipRun.CloseFile();
            }
            catch (Exception ex)
            {
                templateChipRun = null;
                return InvalidLoadParameters("Unable to read the chip run " + templatePath + ": " + ex.Message);
            }
            ChipRunInformation information = new ChipRunInformation();
            information.UseTemplate = true;
            information.Recover = false;
            information.TemplatePath = templatePath;
            information.Name = templateChipRun.Name;
            information.Description = templateChipRun.Description;
            information.Path = string.IsNullOrEmpty(chipRunFolder) ? Path.GetDirectoryName(templatePath) : chipRunFolder;
            information.Application = templateChipRun.ApplicationType;
            information.Protocol = templateChipRun.ModelProtocol;
            information.ReferenceDye = templateChipRun.PassiveReferenceDye;
            information.Probes.Clear();
            information.Probes.AddRange(templateChipRun.probeTypeArray);
            chipRunInformation = information;
            return true;
        }

        private bool InvalidLoadParameters(string error)
        {
            lastError = error;
            Logger.Log.Append(Logger.LogEventLevel.Error, error);
            AppendEvent(Events[VelnoRiaEventNames.InvalidLoadParameters]);
            return false;
        }

        /// <summary>
        /// A run whose destination is on the network is written in a folder of the local cache and
        /// moved there at the end (MoveChipRunFromCache).
        /// </summary>
        private void PrepareCache()
        {
            chipRunInformation.UseCache = IsNetworkPath(chipRunInformation.Path);
            if (chipRunInformation.UseCache)
            {
                chipRunInformation.CachePath = Path.Combine(CachePath, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
                Directory.CreateDirectory(chipRunInformation.CachePath);
            }
        }

        private static bool IsNetworkPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (path.StartsWith(@"\\") || path.StartsWith("//"))
            {
                return true;
            }
            try
            {
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The run folder with its tags replaced: {Barcode} (the chip's barcode), {Name} (the run
        /// name), {Date} (yyyyMMdd) and {Time} (HHmmss), in any letter case, and environment
        /// variables (%NAME%).
        /// </summary>
        public string ProcessTags(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            DateTime now = DateTime.Now;
            string parsed = System.Environment.ExpandEnvironmentVariables(path);
            parsed = ReplaceTag(parsed, "{Barcode}", ScanBarcode ?? "");
            parsed = ReplaceTag(parsed, "{Name}", chipRunInformation != null ? chipRunInformation.Name ?? "" : "");
            parsed = ReplaceTag(parsed, "{Date}", now.ToString("yyyyMMdd"));
            parsed = ReplaceTag(parsed, "{Time}", now.ToString("HHmmss"));
            return parsed;
        }

        private static string ReplaceTag(string text, string tag, string value)
        {
            int index;
            while ((index = text.IndexOf(tag, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                text = text.Substring(0, index) + value + text.Substring(index + tag.Length);
            }
            return text;
        }
        #endregion

        #region Instructions
        /// <summary>
        /// READ_INSTRUCTION: takes the next instruction of the parsed protocol (INSTRUCTION), or
        /// ends the protocol when none is left (NO_INSTRUCTION); progress, activity and the point
        /// a recovery would restart from follow the instruction. Raises INSTRUCTION_LOAD_ERROR
        /// when the instruction cannot be taken.
        /// </summary>
        public virtual void LoadNextInstruction()
        {
            try
            {
                if (instructions.Count == 0)
                {
                    currentInstruction = null;
                    currentProgress = 100;
                    AppendEvent(Events[VelnoRiaEventNames.NoInstructionEvent]);
                    return;
                }
                VelnoRiaInstruction instruction = instructions.Dequeue();
                currentInstructionCounter++;
                instructionStartTime = DateTime.Now;
                currentInstruction = instruction;
                if (instruction is SetTemperatureInstruction)
                {
                    // a slice starts with its set point: a recovery restarts from this slice
                    chipRunInformation.LastLocation = instruction.Location;
                }
                if (totalNbInstructions > 0)
                {
                    currentProgress = (currentInstructionCounter - 1) * 100 / totalNbInstructions;
                }
                CurrentActivity = instruction.LocationDescription;
                AppendEvent(Events["INSTRUCTION"]);
            }
            catch (Exception ex)
            {
                lastError = "Unable to load the next instruction: " + ex.Message;
                Logger.Log.Append(Logger.LogEventLevel.Error, lastError);
                AppendEvent(Events["INSTRUCTION_LOAD_ERROR"]);
            }
        }

        /// <summary>The slice of the protocol as entered that a slice of the expanded protocol comes from.</summary>
        protected ProtocolSliceTemplate GetOriginalSlice(ProtocolModelTemplate protocol, ProtocolSliceTemplate slice)
        {
            ProtocolLocation location = slice.ProtocolLocation;
            if (location.OriginalProtocolSegmentIndex >= 0 && location.OriginalProtocolSegmentIndex < protocol.Segments.Count)
            {
                ProtocolSegmentTemplate segment = (ProtocolSegmentTemplate)protocol.Segments[location.OriginalProtocolSegmentIndex];
                if (location.OriginalProtocolSliceIndex >= 0 && location.OriginalProtocolSliceIndex < segment.Slices.Count)
                {
                    return (ProtocolSliceTemplate)segment.Slices[location.OriginalProtocolSliceIndex];
                }
            }
            return slice;
        }

        /// <summary>Where a slice stands in the protocol as entered, e.g. "PCR (3/40) - Anneal".</summary>
        protected string GetOriginalSliceDescription(ProtocolModelTemplate protocol, ProtocolSliceTemplate slice)
        {
            ProtocolLocation location = slice.ProtocolLocation;
            ProtocolSliceTemplate original = GetOriginalSlice(protocol, slice);
            if (location.OriginalProtocolSegmentIndex >= 0 && location.OriginalProtocolSegmentIndex < protocol.Segments.Count)
            {
                ProtocolSegmentTemplate segment = (ProtocolSegmentTemplate)protocol.Segments[location.OriginalProtocolSegmentIndex];
                return string.Format("{0} ({1}/{2}) - {3}", segment.Name, location.OriginalProtocolRepeat + 1, Math.Max(segment.Repeat, 1), original.Name);
            }
            return original.Name;
        }
        #endregion

        #region Notifications
        public void OnActivityUpdated()
        {
            EventHandler handler = ActivityUpdated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Called by the monitor machine after each completed reading.</summary>
        public void OnMonitorUpdated(object sender, EventArgs e)
        {
            EventHandler handler = MonitorUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }
}

/*
 * Simulates the instrument for the state machine. Each hardware override either does nothing, sets
 * a flag, or appends the event a device step would raise, so the event-driven run sequence can run
 * without hardware. Test code shapes the outcomes through public fields such as chipInside,
 * WillScanGood, ThermocylerNotSettingTemp and SimulatedCameraTemp. Temperature follows a timer
 * that steps a simulated value toward the last target set. The lamp moves between off, warming and
 * ready by comparing stored timestamps with the clock when its status getters are called.
 * ParseProtocol turns the run's protocol into a queue of temperature, wait and capture
 * instructions with time estimates and builds the chip run record, using the exposures and capture
 * times that CalibrateCapture fills in.
 */
using System;
using System.IO;
using System.Threading;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using Pelmemex.VelnoRia.Systems;

namespace StateMachine
{
    /// <summary>
    /// Summary description for VelnoRiaSimulation.
    /// </summary>
    public class VelnoRiaSimulation : VelnoRia
    {

        #region Unhandled exception handler
        /// <summary>
        /// Records a generic error text and hands the exception to the executor (MAJOR_ERROR).
        /// </summary>
        public override void OnUnhandledException(Exception ex)
        {
            // The message is stored before the base handler runs, so the base already sees this
            // text; the exception's own message is not kept in lastError.
            lastError = "Internal error";
            base.OnUnhandledException(ex);
        }
        #endregion

        #region chipSimulation
        /// <summary>
        /// Whether a chip counts as loaded; PutChip and RemoveChip toggle it, and DetectChip and
        /// CheckChip report it.
        /// </summary>
        public bool chipInside;
        public bool willVacuumGood;
        /// <summary>
        /// Chooses the ScanChip outcome: true copies ChipBarcode into ScanBarcode and raises the
        /// read event, false clears ScanBarcode and raises the read-failed event.
        /// </summary>
        public bool WillScanGood;

        /// <summary>
        /// Loads a simulated chip: the barcode given here is what ScanChip reports, and chipInside
        /// makes DetectChip succeed.
        /// </summary>
        public void PutChip(string barcode, bool willVacuum)
        {
            ChipBarcode = barcode;

            chipInside = true;
            willVacuumGood = willVacuum;
        }

        /// <summary>
        /// Reverses PutChip, so a later DetectChip reports NO_CHIP and CheckChip sets presence to
        /// false.
        /// </summary>
        public void RemoveChip()
        {
            chipInside = false;

            ChipBarcode = "";

            willVacuumGood = false;
        }
        #endregion

        #region TempResponseSimulation
        /// <summary>
        /// Periodic timer created by EngageThermocyler and disposed by DisengageThermocyler; each
        /// tick runs SetTempCallback on a thread-pool thread, so simulatedTemp also changes outside
        /// the calling thread.
        /// </summary>
        System.Threading.Timer setTempTimer;

        /// <summary>
        /// When true, SetTempCallback leaves simulatedTemp unchanged, so ReadTemperature keeps
        /// returning the old value as if the block never reached its target.
        /// </summary>
        public bool ThermocylerNotSettingTemp = false;

        /// <summary>
        /// Feeds both IsCameraReady and the CCD temperature reported by Monitor; the default 20
        /// lies outside the ready band, so the camera reads as not ready until a test sets a value
        /// near -5.
        /// </summary>
        public decimal SimulatedCameraTemp = 20.0m;
        /// <summary>
        /// Value that ReadTemperature copies into currentTemperature; only EngageThermocyler and
        /// the timer callback change it.
        /// </summary>
        private decimal simulatedTemp;
        /// <summary>
        /// Set by SetTemperature and approached step by step by the timer callback.
        /// </summary>
        private decimal targetTemp;
        /// <summary>
        /// Timer due time and period in milliseconds, read only when EngageThermocyler creates the
        /// timer, so a change takes effect on the next engage.
        /// </summary>
        public int SetTemperatureDelay = 1000;
        #endregion

        #region LampSimulation
        /// <summary>
        /// Lamp state, moved between OFF, WARMING_UP and READY by SwitchLamp and the two
        /// remaining-time getters.
        /// </summary>
        LampStatus simulatedLampStatus;
        /// <summary>
        /// Start of the two-minute warm-up window checked by GetLampWarmUpRemainingTime.
        /// </summary>
        DateTime lampOnTime;
        /// <summary>
        /// Start of the ten-minute countdown after which an unlocked lamp is set to OFF.
        /// </summary>
        DateTime lampOffTime;
        #endregion

        /// <summary>
        /// Configuration singleton; the constructor loads system parameters into it.
        /// </summary>
        SystemConfigManager ObjSystemConfigManager = SystemConfigManager.GetSingleton();

        /// <summary>
        /// Loads everything the simulated run needs up front: app directories, chip definitions,
        /// chemistry data and system configuration. A failure in chemistry or configuration loading
        /// throws ApplicationException, so no instance exists without them.
        /// </summary>
        public VelnoRiaSimulation()
        {

            DATA_FILE_PATH.InitAppDirectories();
            XML_FILE_PATH.InitAppDirectories();
            RegistryAccess.ApplicationKey = "VelnoRia Data Collection";
            VelnoRiaChip rev1 = new VelnoRiaChip();
            rev1.RetrieveChipDefinitions();

            // The definition list is filled by moving the static selection index through every
            // chip and reading the selected chip each time; when there is at least one chip, the
            // selection is left on the last one.
            for (int i = 0; i < VelnoRiaChip.NumOfChips; i++)
            {
                VelnoRiaChip.CurrentSelectedChipIndex = i;
                chipDefinitions.Add(VelnoRiaChip.CurrestSelectedChip);
            }

            // Chemistry data must load before DyeArray and ProbeTypeArray are read below; a false
            // return aborts construction.
            if (false == AppDataCollection.GetSingleton().RetrievePreDefinedAppData(false))
            {
                throw new ApplicationException("Could not load chemistry data");
            }

            dyes = ChemistryData.DyeArray;
            probes = ChemistryData.ProbeTypeArray;

            // ReadSystemParameters signals success with 1; any other value aborts construction.
            if (1 != ObjSystemConfigManager.ReadSystemParameters())
            {
                throw new ApplicationException("VelnoRia configuration could not be loaded");
            }

        }

        /// <summary>
        /// Ready means strictly within 0.5 of -5, the band bounded by GetMinimumCameraTemperature
        /// and GetMaximumCameraTemperature. For example -5.2 gives 0.2, ready; the default 20 gives
        /// 25, not ready; exactly -4.5 gives 0.5, not ready because the test is strict.
        /// </summary>
        public override bool IsCameraReady
        {
            get
            {
                return Math.Abs(SimulatedCameraTemp + 5.0m) < 0.5m ;
            }

        }

        public override bool IsLEDIllumination
        {
            get
            {
                return false ;
            }

        }

        public override bool IsVelnoRiaHD
        {
            get
            {
                return false ;
            }

        }

        /// <summary>
        /// The simulation reports no firmware version, so callers receive null.
        /// </summary>
        public override string FirmwareVersion
        {
            get
            {
                return null;
            }

        }

        /// <summary>
        /// The range -5.5 to -4.5 formed with GetMinimumCameraTemperature is the same band
        /// IsCameraReady tests.
        /// </summary>
        public override decimal GetMaximumCameraTemperature()
        {
            return new decimal(-4.5);
        }

        public override decimal GetMinimumCameraTemperature()
        {
            return new decimal(-5.5);
        }

        public override void BootInit()
        {
        }

        public override void VerifyPower()
        {
        }

        /// <summary>
        /// Resets chip presence to unknown (null) until DetectChip or CheckChip sets it.
        /// </summary>
        public override void Boot()
        {
            IsChipPresent = null;
        }

        public override void Shutdown()
        {
        }

        public override void ShutdownError()
        {
        }

        /// <summary>
        /// Ejecting clears a pending abort and returns the activity text to Idle; chip state is
        /// untouched, so RemoveChip must be called separately to empty the simulated slot.
        /// </summary>
        public override void Eject()
        {

            IsAbortRequested = false;
            CurrentActivity = "Idle";

        }

        public override void Retract()
        {
        }

        /// <summary>
        /// Unlike CheckChip, this raises CHIP_DETECTED or NO_CHIP so the state machine advances;
        /// the missing-chip path also leaves a user-facing message in lastError.
        /// </summary>
        public override void DetectChip()
        {
            if (chipInside)
            {
                IsChipPresent = true ;
                AppendEvent(Events["CHIP_DETECTED"]);
            }
            else
            {
                IsChipPresent = false;
                lastError = "No IFC or incorrect IFC orientation detected.";
                AppendEvent(Events["NO_CHIP"]);
            }
        }
        /// <summary>
        /// Updates presence only and raises no event, so callers must read IsChipPresent
        /// themselves.
        /// </summary>
        public override void CheckChip()
        {
            if (chipInside)
            {
                IsChipPresent = true ;
            }
            else
            {
                IsChipPresent = false ;
            }
        }

        public override void LoadChipToBarcode()
        {
        }

        /// <summary>
        /// The definition whose IsMyManufactureID accepts the barcode becomes chipDefinition; if
        /// Find yields none (null), ValidateProtocol later stops with InvalidProtocol.
        /// </summary>
        public override void ScanChip()
        {
            if (WillScanGood)
            {
                ScanBarcode = ChipBarcode;
                ChipDefinition d = chipDefinitions.Find(delegate(ChipDefinition definition) { return definition.IsMyManufactureID(ScanBarcode); });
                chipDefinition = d;
                AppendEvent(Events[VelnoRiaEventNames.BarcodeRead]);
            }
            else
            {
                ScanBarcode = "";
                AppendEvent(Events[VelnoRiaEventNames.BarcodeReadFailed]);
            }
        }

        /// <summary>
        /// Checks the stored chipBarcode rather than a scan result: null, empty or shorter than 10
        /// characters raises BARCODE_INVALID and returns, leaving ScanBarcode and chipDefinition as
        /// they were. A 9-character code is rejected, a 10-character one passes. On success the
        /// barcode becomes ScanBarcode, which ParseProtocol writes into the chip run.
        /// </summary>
        public override void ValidateBarcode()
        {

            if (string.IsNullOrEmpty(chipBarcode) || chipBarcode.Length < 10)
            {
                AppendEvent(Events["BARCODE_INVALID"]);
                return;
            }

            ChipDefinition d = chipDefinitions.Find(delegate(ChipDefinition definition) { return definition.IsMyManufactureID(chipBarcode); });
            ScanBarcode = chipBarcode;
            chipDefinition = d;
            AppendEvent(Events["BARCODE_VALID"]);
        }

        public override void LoadChipToRun()
        {
        }

        /// <summary>
        /// Both the reported and simulated temperatures start at 21.1. targetTemp is not reset, so
        /// the first tick moves the simulation toward the last target set, or zero if
        /// SetTemperature has not been called yet.
        /// </summary>
        public override void EngageThermocyler()
        {
            currentTemperature = new decimal(21.1);
            simulatedTemp = new decimal(21.1);
            setTempTimer = new System.Threading.Timer(SetTempCallback, null, SetTemperatureDelay, SetTemperatureDelay);
        }

        /// <summary>
        /// Clears a pending abort, makes the temperature unknown again and stops the timer created
        /// by EngageThermocyler, which must have run first for the timer to exist.
        /// </summary>
        public override void DisengageThermocyler()
        {
            IsAbortRequested = false;
            currentTemperature = null;
            setTempTimer.Dispose();
        }

        public override void Capture(CaptureInstruction instruction)
        {

        }

        /// <summary>
        /// Blocks the caller for half a second, then reports the value the timer callback has
        /// reached so far, which can lag the target by several ticks.
        /// </summary>
        public override void ReadTemperature()
        {
            System.Threading.Thread.Sleep(500);
            currentTemperature = simulatedTemp;
            AppendEvent(Events[VelnoRiaEventNames.ReadTemperatureDone]);
        }

        /// <summary>
        /// Only records the target and raises SET_TEMPERATURE_DONE at once; the simulated
        /// temperature moves later on timer ticks, so callers that need the block at temperature
        /// must poll ReadTemperature.
        /// </summary>
        public override void SetTemperature(decimal temp)
        {
            targetTemp = temp;
            AppendEvent(Events["SET_TEMPERATURE_DONE"]);
        }

        /// <summary>
        /// Only delays the caller by half a second; no event is raised and no value changes.
        /// </summary>
        public override void ReadTemperatureWait()
        {
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Moves simulatedTemp toward targetTemp once per tick: a gap of 25 or less is closed in
        /// one tick, a larger one shrinks by 15. From 21.1 to 95 the values go 36.1, 51.1, 66.1,
        /// 81.1, then 95, so five ticks, about five seconds at the default period. Cooling works
        /// the same way through Math.Sign.
        /// </summary>
        void SetTempCallback(object obj)
        {
            if (ThermocylerNotSettingTemp ==true) return;
            if (simulatedTemp == targetTemp) return;

            if (Math.Abs(simulatedTemp - targetTemp) <= 25)
            {

                simulatedTemp = targetTemp;

            }
            else
            {
                simulatedTemp = simulatedTemp + Math.Sign(targetTemp - simulatedTemp) * (decimal)15.0;
            }

        }

        public override void SetRampRate(int rate)
        {
        }

        /// <summary>
        /// Always returns true here, so the InvalidProtocol branches in ParseProtocol that test it
        /// are not taken in this class.
        /// </summary>
        private bool BuildCaptureImageItem(CaptureImageItem item, double emissionWavelength, double excitationWavelength)
        {
            return true;
        }

        /// <summary>
        /// Resets abort and progress and notifies listeners before checking; a missing chip
        /// definition ends validation with InvalidProtocol. Otherwise the melting and end-point
        /// flags come from the protocol, ParsedPath is the run path passed through ProcessTags, and
        /// ProtocolValidated is raised.
        /// </summary>
        public override void ValidateProtocol()
        {
            IsAbortRequested = false;
            currentActivity = "Validating...";
            currentProgress = 0;
            OnActivityUpdated();
            if (chipDefinition == null)
            {
                lastError = "The chip definition is missing or was not defined";
                AppendEvent(Events[VelnoRiaEventNames.InvalidProtocol]);
                return;
            }                     

            IsMeltingProtocol = chipRunInformation.Protocol.IsMeltingProtocol();
            IsEndPointProtocol = (!(chipRunInformation.Protocol.IsForRealTimeQPCR()));
            chipRunInformation.ParsedPath = ProcessTags(chipRunInformation.Path);

            AppendEvent(Events[VelnoRiaEventNames.ProtocolValidated]);
        }

        ///  <summary>
        ///  ParseProtocol() - parses the user selected protocol.  This can be either from
        ///  a predefined user protocol or a new user created and saved protocol.  The
        ///  background activity that we present in this method is for resuming a protocol
        ///  on the PCR part only and does not consider the BCR part.
        ///  </summary>
        public override void ParseProtocol()
        {
            // Compensate the protocol
            ProtocolModelTemplate compensatedModelProtocol = ProtocolModelTranslator.CompensateModel(chipRunInformation.Protocol.GetExpertTimeModel((double)chipRunInformation.CaptureTimeFirst, (double)chipRunInformation.CaptureTimeRemaining));
            // A null model stops parsing before any instruction is queued, and the VelnoRia log
            // context is ended along with the InvalidProtocol event.
            if (compensatedModelProtocol == null)
            {
                lastError = "Could not build compensated protocol model";
                AppendEvent(Events[VelnoRiaEventNames.InvalidProtocol]);
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return;
            }

            ProtocolModelTemplate protocolModel = compensatedModelProtocol;
            // A resume copies the model and rebuilds its segment list, keeping each slice whose
            // original position (segment index, then repeat, then slice index) is at or after
            // StartLocation. With StartLocation 2/1/3, slice 2/1/3 is kept, 2/1/2 is dropped,
            // 2/2/0 and 3/0/0 are kept. Rebuilt segments copy only Name, PCRCycle and Repeat, and
            // a segment left without slices is omitted.
            if (chipRunInformation.StartLocation != null)
            {       // We are about to resume the protocol
                protocolModel = new ProtocolModelTemplate(compensatedModelProtocol);
                protocolModel.Segments.Clear();

                // Remove unwanted segments and slices
                for (int i = 0; i < compensatedModelProtocol.Segments.Count; i++)
                {
                    ProtocolSegmentTemplate originalSegment = (ProtocolSegmentTemplate)compensatedModelProtocol.Segments[i];
                    ProtocolSegmentTemplate segment = new ProtocolSegmentTemplate();
                    segment.Name = originalSegment.Name;
                    segment.PCRCycle = originalSegment.PCRCycle;
                    segment.Repeat = originalSegment.Repeat;
                    bool addSegment = false;
                    for (int j = 0; j < originalSegment.Slices.Count; j++)
                    {
                        ProtocolSliceTemplate slice = (ProtocolSliceTemplate)originalSegment.Slices[j];
                        bool addSlice = false;
                        if (slice.ProtocolLocation.OriginalProtocolSegmentIndex > chipRunInformation.StartLocation.Value.OriginalProtocolSegmentIndex)
                        {
                            addSlice = true;
                        }
                        else if (slice.ProtocolLocation.OriginalProtocolSegmentIndex == chipRunInformation.StartLocation.Value.OriginalProtocolSegmentIndex)
                        {
                            if (slice.ProtocolLocation.OriginalProtocolRepeat > chipRunInformation.StartLocation.Value.OriginalProtocolRepeat)
                            {
                                addSlice = true;
                            }
                            else if (slice.ProtocolLocation.OriginalProtocolRepeat == chipRunInformation.StartLocation.Value.OriginalProtocolRepeat)
                            {
                                if (slice.ProtocolLocation.OriginalProtocolSliceIndex >= chipRunInformation.StartLocation.Value.OriginalProtocolSliceIndex)
                                {
                                    addSlice = true;
                                }
                            }
                        }
                        if (addSlice)
                        {
                            segment.Slices.Add(slice);
                            addSegment = true;
                        }
                    }
                    if (addSegment)
                    {
                        protocolModel.Segments.Add(segment);
                    }
                }
            }


            // Counts probe images over all capture instructions; it decides below which capture
            // time estimate applies.
            int numberOfPCRImagesCaptured = 0;
            // Null until the first slice is handled, so the first temperature instruction gets no
            // ramp estimate.
            decimal? previousSliceTemperature = null;

            // Create temperature and image capture instructions
            instructions.Clear();
            for (int i = 0; i < protocolModel.Segments.Count; i++)
            {
                ProtocolSegmentTemplate segment = (ProtocolSegmentTemplate)protocolModel.Segments[i];
                for (int j = 0; j < segment.Slices.Count; j++)
                {
                    ProtocolSliceTemplate slice = (ProtocolSliceTemplate)segment.Slices[j];
                    string sliceDescription = GetOriginalSliceDescription(chipRunInformation.Protocol, slice);

                    // Create temperature instruction
                    SetTemperatureInstruction setTemperatureInstruction = new SetTemperatureInstruction();
                    setTemperatureInstruction.Temperature = Convert.ToDecimal(slice.Temperature);
                    setTemperatureInstruction.RampRate = slice.RampRate;
                    setTemperatureInstruction.Wait = slice.WaitToReachTemp;
                    setTemperatureInstruction.Location = slice.ProtocolLocation;
                    setTemperatureInstruction.PCRCycle = slice.PCRCycleIndex;
                    setTemperatureInstruction.LocationDescription = sliceDescription;

                    // Ramp estimate in seconds assumes 2.5 degrees per second heating and 1.5
                    // cooling, truncated by the cast. From 60 to 95 the gap 35 gives 14; from 95
                    // to 60 the gap -35 gives -23.33, truncated to -23 and negated to 23.
                    if (previousSliceTemperature.HasValue)
                    {
                        decimal tempDiff = setTemperatureInstruction.Temperature - previousSliceTemperature.Value;
                        if (tempDiff >= 0)
                        {
                            setTemperatureInstruction.EstimatedTime = (int)(tempDiff / (Convert.ToDecimal(2.5)));
                        }
                        else
                        {
                            setTemperatureInstruction.EstimatedTime = -(int)(tempDiff / (Convert.ToDecimal(1.5)));
                        }
                    }
                    previousSliceTemperature = setTemperatureInstruction.Temperature;
                    instructions.Enqueue(setTemperatureInstruction);

                    // Create wait instruction
                    WaitInstruction waitInstruction = new WaitInstruction();
                    // The hold time is also the estimate, counted in the same seconds as the
                    // protocol total.
                    waitInstruction.WaitTime = slice.Duration;
                    waitInstruction.Location = slice.ProtocolLocation;
                    waitInstruction.PCRCycle = slice.PCRCycleIndex;
                    waitInstruction.LocationDescription = sliceDescription;
                    waitInstruction.EstimatedTime = waitInstruction.WaitTime;
                    instructions.Enqueue(waitInstruction);

                    // A capture instruction holds the reference dye image first and then one image
                    // per probe, using the exposures CalibrateCapture stored in
                    // chipRunInformation.
                    if (slice.CaptureImage)
                    {       // Create image capture instruction
                        CaptureInstruction capturePCRInstruction = new CaptureInstruction();
                        capturePCRInstruction.Location = slice.ProtocolLocation;
                        capturePCRInstruction.PCRCycle = slice.PCRCycleIndex;
                        capturePCRInstruction.LocationDescription = slice.Name + " - Capturing";

                        CaptureImageItem refDyeImageItem = new CaptureImageItem();
                        refDyeImageItem.ExposureTime = chipRunInformation.ReferenceDyeExposure;
                        refDyeImageItem.Path = chipRunInformation.Path;
                        refDyeImageItem.Dye = chipRunInformation.ReferenceDye;
                        


                        if (!BuildCaptureImageItem(refDyeImageItem, chipRunInformation.ReferenceDye.dEmissionFilterWaveLength,
                                                                    chipRunInformation.ReferenceDye.dExcitationFilterWaveLength))
                        {
                            AppendEvent(Events[VelnoRiaEventNames.InvalidProtocol]);
                            return;
                        }

                        capturePCRInstruction.Images.Add(refDyeImageItem);

                        foreach (ProbeType probeType in chipRunInformation.Probes)
                        {
                            CaptureImageItem probeImageItem = new CaptureImageItem();
                            probeImageItem.ExposureTime = chipRunInformation.ProbesExposure[probeType];
                            probeImageItem.Path = chipRunInformation.Path;
                            probeImageItem.Dye = probeType.ReporterDye;

                            if (!BuildCaptureImageItem(probeImageItem, probeType.ReporterDye.dEmissionFilterWaveLength,
                                                                       probeType.ReporterDye.dExcitationFilterWaveLength))
                            {
                                AppendEvent(Events[VelnoRiaEventNames.InvalidProtocol]);
                                return;
                            }
                            capturePCRInstruction.Images.Add(probeImageItem);

                            numberOfPCRImagesCaptured++;
                        }

                        // numberOfPCRImagesCaptured counts probe images, so with one probe per
                        // capture only the first capture takes CaptureTimeFirst and every later
                        // one CaptureTimeRemaining.
                        if (numberOfPCRImagesCaptured == 1) // First PCR image has to recalibrate exposure
                        {
                            capturePCRInstruction.EstimatedTime = (int)(chipRunInformation.CaptureTimeFirst);
                        }
                        else
                        {       // Not the first PCR image
                            capturePCRInstruction.EstimatedTime = (int)(chipRunInformation.CaptureTimeRemaining);
                        }

                        instructions.Enqueue(capturePCRInstruction);
                    }
                }
            }

            // Counters restart so progress is measured against this freshly built queue.
            totalNbInstructions = instructions.Count;
            currentInstructionCounter = 0;
            currentProgress = 0;

            // The total estimate is summed in seconds; each instruction then gets the estimated
            // time left including itself. Estimates 10, 30 and 5 give a total of 45 and
            // RemainingTime values 45, 35 and 5.
            int estimatedTotalTime = 0;
            foreach (VelnoRiaInstruction bi in instructions)
            {
                estimatedTotalTime += bi.EstimatedTime;
            }

            protocolEstimatedTime = new TimeSpan(0, 0, estimatedTotalTime);

            foreach (VelnoRiaInstruction bi in instructions)
            {
                bi.RemainingTime = estimatedTotalTime;
                estimatedTotalTime -= bi.EstimatedTime;
            }

            // Build chiprun object and chiprun general components
            ChipRunControl.GetSingleton().CreateChipRun();
            // The run just created is filled with run metadata; ScanBarcode comes from ScanChip or
            // ValidateBarcode, and the file name from DATA_FILE_PATH.
            chipRun = ChipRunControl.GetSingleton().GetCurrentChipRun();
            chipRun.SystemID = System.Environment.MachineName;
            chipRun.UserName = System.Environment.UserName;
            chipRun.ApplicationType = chipRunInformation.Application;
            chipRun.PassiveReferenceDye = chipRunInformation.ReferenceDye;
            chipRun.probeTypeArray = (chipRunInformation.Probes.ToArray());
            chipRun.ModelProtocol = chipRunInformation.Protocol;
            chipRun.Barcode = ScanBarcode;
            chipRun.StartTime = System.DateTime.Now;
            chipRun.Name = chipRunInformation.Name;
            chipRun.Description = chipRunInformation.Description;
            chipRun.ProjectPath = chipRunInformation.ParsedPath;
            chipRun.Filename = DATA_FILE_PATH.ChipRunFileName;
            chipRun.chipDefinition = chipDefinition;
            // LastLocation starts as a new, empty location for this run.
            chipRunInformation.LastLocation = new ProtocolLocation();
            chipRunInformation.Barcode = ScanBarcode;

            // Recovery keeps the images already collected, their count and the original start
            // time, and with a template takes containers and application data from the recovered
            // run rather than templateChipRun. A new run with a template copies the containers and
            // takes the template's application data only if IsApplicationDataCompatible accepts
            // it.
            if (chipRunInformation.Recover)
            {       // Resuming a chiprun
                chipRun.ImageDataArrayList.AddRange(recoveryChipRun.ImageDataArrayList);
                chipRun.iNumOfImageData = chipRun.ImageDataArrayList.Count;
                chipRun.StartTime = recoveryChipRun.StartTime;
                if (chipRunInformation.UseTemplate)
                {
                    chipRun.ApplicationData = recoveryChipRun.ApplicationData;
                    chipRun.reagentContainer = recoveryChipRun.reagentContainer;
                    chipRun.sampleContainer = recoveryChipRun.sampleContainer;  // May become a warning to user whenever the template
                    chipRun.UpdatePassiveReferenceInSampleContainer();  // differs from the one recovered
                    chipRun.UpdateProbeTypesInReagentContainer();
                }
            }
            else if (chipRunInformation.UseTemplate)
            {
                chipRun.reagentContainer = templateChipRun.reagentContainer;
                chipRun.sampleContainer = templateChipRun.sampleContainer;
                chipRun.UpdatePassiveReferenceInSampleContainer();
                chipRun.UpdateProbeTypesInReagentContainer();
                if (chipRun.IsApplicationDataCompatible(templateChipRun.ApplicationData))
                {
                    chipRun.ApplicationData = templateChipRun.ApplicationData;
                }
            }

            // The camera description is transferred property by property from the camera singleton
            // into a new CameraBase attached to the run.
            SystemCamera camera = SystemCamera.GetSingleton();

            CameraBase camBase = new CameraBase();
            camBase.ActiveArea = camera.ActiveArea;
            camBase.AmplifierParamsArray = camera.AmplifierParamsArray;
            camBase.DefectivePixels = camera.DefectivePixels;
            camBase.BitsPerColorPlane = camera.BitsPerColorPlane;
            camBase.ColorFormat = camera.ColorFormat;
            camBase.ElementSizeInbytes = camera.ElementSizeInbytes;
            camBase.ImageRotationRelatedToChipDefinition = camera.ImageRotationRelatedToChipDefinition;
            camBase.NumberOfXAmplifier = camera.NumberOfXAmplifier;
            camBase.NumberOfYAmplifier = camera.NumberOfYAmplifier;
            camBase.ManufactureName = camera.ManufactureName;
            camBase.ModelName = camera.ModelName;
            camBase.PixelResolution = camera.PixelResolution;
            camBase.SerialNo = camera.SerialNo;
            camBase.size = camera.size;
			
            chipRun.CCDCamera = camBase;

            // Cleared before ProtocolParsed is raised, so no instruction from an earlier run is
            // current when the new queue is used.
            currentInstruction = null;


            AppendEvent(Events[VelnoRiaEventNames.ProtocolParsed]);

        }


        /// <summary>
        /// Runs an optional thermal mix, then stores fixed calibration results. A first segment
        /// named thermal mix, compared case-insensitively and having at least one slice, is run
        /// here slice by slice as timed waits and then removed from the protocol, so ParseProtocol
        /// does not queue it again. ParseProtocol reads the capture times and exposures set at the
        /// end.
        /// </summary>
        public override void CalibrateCapture()
        {
            {
                ProtocolModelTemplate modelProtocol = chipRunInformation.Protocol;
                bool existsHotMix = false;

                this.IsRunningHotMix = false;
                this.hotMixSegment = null;

                if (modelProtocol.Segments.Count > 0)
                {
                    ProtocolSegmentTemplate segment = modelProtocol.Segments[0] as ProtocolSegmentTemplate;
                    if (string.Compare(segment.Name, "thermal mix", true) == 0 && segment.Slices.Count > 0)
                    {
                        existsHotMix = true;
                        this.hotMixSegment = segment;
                    }
                }

                ///  Do the hot mix
                if (existsHotMix)
                {
                    this.IsRunningHotMix = true;
                    this.currentProgress = 0;
                    // This estimate is replaced when ParseProtocol sums its instructions.
                    double estimatedTime = modelProtocol.GetEstimatedProtocolTime();
                    this.protocolEstimatedTime = new TimeSpan(0, 0, (int)estimatedTime);
                    this.HotMixElapsedSeconds = 0;

                    int baseTime = 0;   // Represents the elapsed time during hot mixing considering all segments so far
                    for (int i = 0; i < this.hotMixSegment.Slices.Count; i++)
                    {
                        ProtocolSliceTemplate slice = this.hotMixSegment.Slices[i] as ProtocolSliceTemplate;
                        decimal temp = Decimal.Round((decimal)slice.Temperature, 2);

                        int dur = slice.Duration;
                        this.currentActivity = string.Format("Thermal Mix: {0} at @{1} for {2} minutes", slice.Name, new UnitValue(SIUnits.Celsius, temp), Math.Round((double)dur / 60, 1));
                        OnActivityUpdated();

                        // Each slice waits its Duration in seconds, polling once a second; with
                        // slices of 60 and 120 seconds, 30 seconds into the second gives
                        // HotMixElapsedSeconds of 90.
                        DateTime startTime = System.DateTime.Now;
                        TimeSpan elapsedTime;
                        do
                        {
                            // An abort clears the request and the hot-mix flag and returns without
                            // calibrating, so capture times and exposures keep their previous
                            // values and the thermal mix segment stays in the protocol.
                            if (this.IsAbortRequested)
                            {
                                this.IsAbortRequested = false;
                                this.IsRunningHotMix = false;
                                return;
                            }
                            System.Threading.Thread.Sleep(1000);    // Check for abort every second and update UI
                            OnActivityUpdated();

                            elapsedTime = System.DateTime.Now - startTime;
                            this.HotMixElapsedSeconds = baseTime + (int)elapsedTime.TotalSeconds;
                        } while (!(elapsedTime.TotalSeconds >= dur));     // Needed in case OS clock changes during hot mixing

                        baseTime += dur;
                    }

                    this.IsRunningHotMix = false;
                    //ensure the remain protocol model will not hot mix again
                    chipRunInformation.Protocol.Segments.RemoveAt(0);
                }
            }

            CurrentActivity = "Calibrating...";
            currentProgress = 0;
            OnActivityUpdated();

            // Calibration results are fixed values. Both capture times are equal, so the
            // first-capture estimate in ParseProtocol matches the rest, and exposures are rebuilt
            // per probe from an empty map so probes no longer in the run leave no entry.
            chipRunInformation.CaptureTimeRemaining = chipRunInformation.CaptureTimeFirst = new decimal(5.74);
            chipRunInformation.ProbesExposure.Clear();

            foreach (ProbeType probeType in chipRunInformation.Probes)
            {
                chipRunInformation.ProbesExposure.Add(probeType, new decimal(2.2256));
            }
            chipRunInformation.ReferenceDyeExposure = new decimal(1.12);
            chipRunInformation.Focus = new decimal(1.02);
        }

        public override void SaveChipRun(bool saveRecovery)
        {

        }

        public override void SaveAbortedChipRun()
        {
        }

        public override void MoveChipRunFromCache()
        {
        }

        /// <summary>
        /// Checks on every poll for a shutdown-error file on drive C; when it exists MajorError is
        /// raised, and the readings and MONITOR_READ_DONE still follow. The CCD value follows
        /// SimulatedCameraTemp and the heat sink is fixed at 27.
        /// </summary>
        public override void Monitor()
        {
            if ( File.Exists("C:\\ShutdownError.txt") )
            {
                RunStatusError();
                AppendEvent( Events[VelnoRiaEventNames.MajorError] );
            }
            monitorValues[RequiredMonitorInputTypes.CCDTemperature.ToString()].Update(SimulatedCameraTemp);
            monitorValues[RequiredMonitorInputTypes.HeatSinkTemperature.ToString()].Update(new decimal(27.0));
            AppendEvent(Events["MONITOR_READ_DONE"]);
        }

        /// <summary>
        /// Switching on from OFF starts warm-up; from READY it only restarts the warm-up timestamp,
        /// and while WARMING_UP nothing changes. Switching off sets OFF and unlocks, so a later
        /// countdown expiry can act again.
        /// </summary>
        public override void SwitchLamp(bool onOff)
        {
            if (onOff)
            {
                if (simulatedLampStatus == LampStatus.OFF || simulatedLampStatus == LampStatus.READY)
                {
                    lampOnTime = System.DateTime.Now;
                    if (simulatedLampStatus == LampStatus.OFF)
                    {
                        simulatedLampStatus = LampStatus.WARMING_UP;
                    }
                }
            }
            else
            {
                simulatedLampStatus = LampStatus.OFF;
                this.lampLocked = false;
            }
        }

        /// <summary>
        /// Unlocking starts the ten-minute countdown from now; while locked,
        /// GetLampCountDownRemainingTime does not switch the lamp off.
        /// </summary>
        public override void LockLamp(bool b)
        {
            this.lampLocked = b;
            if (!b)
            {
                lampOffTime = System.DateTime.Now;
            }
        }

        public override void RunStatusStart()
        {
        }

        public override void RunStatusDone()
        {
        }

        public override void RunStatusError()
        {
        }

        public override LampStatus GetLampStatus()
        {
            return simulatedLampStatus;
        }

        /// <summary>
        /// The change to READY happens only here, once two minutes since lampOnTime have passed;
        /// that same call starts the countdown and returns zero instead of a negative span. Status
        /// becomes READY whatever it was before, so this getter drives the lamp state.
        /// </summary>
        public override TimeSpan GetLampWarmUpRemainingTime()
        {

            TimeSpan remain = this.lampOnTime + new TimeSpan(0, 2, 0) - System.DateTime.Now;
            if (remain.Ticks <= 0)
            {
                simulatedLampStatus = LampStatus.READY;
                lampOffTime = System.DateTime.Now;
                return new TimeSpan(0);
            }
            return remain;
        }

        /// <summary>
        /// Returns the raw span, which goes negative once ten minutes have passed; the lamp turns
        /// OFF then only while unlocked. With lampOffTime 11 minutes ago and no lock, the result is
        /// minus one minute and the status becomes OFF.
        /// </summary>
        public override TimeSpan GetLampCountDownRemainingTime()
        {
            TimeSpan remain = lampOffTime + new TimeSpan(0, 10, 0) - System.DateTime.Now;
            if (remain.Ticks <= 0 && this.lampLocked == false)
            {
                simulatedLampStatus = LampStatus.OFF;
            }
            return remain;
        }

        /// <summary>
        /// Restarts the ten-minute window, postponing the automatic switch-off.
        /// </summary>
        public override void ResetLampCountDownTimer()
        {
            lampOffTime = System.DateTime.Now;
        }

        public override void ResetLampLifetime()
        {
        }

        /// <summary>
        /// Fixed values in which used plus remaining equals the lifetime: 121 + 179 = 300.
        /// </summary>
        public override LampInformation? GetLampInformation()
        {
            LampInformation info = new LampInformation();
            info.Lifetime = 300;
            info.UsedLifetime = 121;
            info.RemainingLifetime = 179;
            return info;
        }

        /// <summary>
        /// Today's date at 17:00 local time; SetLampAfterHourTime below does not change it.
        /// </summary>
        public override DateTime GetLampAfterHourTime()
        {
            DateTime dt = DateTime.Today;
            return new DateTime(dt.Year, dt.Month, dt.Day, 17, 0, 0);
        }

        public override void SetLampAfterHourTime(DateTime time)
        {
        }

    }	//		class VelnoRiaSumulation
}		//	namespace

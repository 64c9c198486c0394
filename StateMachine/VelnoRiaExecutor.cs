/*
 * Drives the instrument through power-up, chip loading, barcode checks, thermocycler engagement,
 * protocol execution, result saving and shutdown, alongside a periodic input monitor, three timers
 * and a shot-by-shot analysis pipeline. The constructor picks a hardware or simulated environment,
 * creates nodes and events as locals, and attaches entry, exit and transition actions that call
 * into that environment; BuildAnalysis then builds the analysis machine. The machines cooperate
 * only through events: VELNORIA raises analysis Start, NewShot and Abort, the monitor's
 * MONITOR_READ_DONE drives VELNORIA's polling states, and timer timeouts raise WAIT_DONE, ERROR or
 * MAJOR_ERROR. Shared flags on the environments, such as SkipBarcodeScan, SaveRecovery,
 * CurrentInstruction and the analysis completion flags, are written by actions and read by
 * junction guards. VelnoRiaStatus turns the active VELNORIA node into a coarse status through
 * statusDictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Event = StateMachine.TriggerEvent;

namespace StateMachine
{
    /// <summary>
    /// Builds the hierarchical state machines for the instrument (VELNORIA), its input monitor, the
    /// analysis pipeline and the timers, and registers them with the executor. The whole graph is
    /// wired in the constructor, so states, events and transitions cannot be added after
    /// construction without going through these locals.
    /// </summary>
    public class VelnoRiaExecutor : AsynchronousExecutor
    {
        /// <summary>
        /// Typed view of the inherited Environment, assigned once in the constructor; the
        /// DelegateCommands and DelegateConditions below close over it, so actions and guards read
        /// and write the same instrument object.
        /// </summary>
        private VelnoRia bm;
        /// <summary>
        /// Maps VELNORIA nodes, junctions included, to the status that VelnoRiaStatus reports. It
        /// is filled only in the constructor, and Dictionary.Add throws on a repeated key, so each
        /// node can be added only once.
        /// </summary>
        private Dictionary<Node, VelnoRiaStatus> statusDictionary = new Dictionary<Node, VelnoRiaStatus>();

        public VelnoRiaStatus VelnoRiaStatus
        {
            // Reads the active state of the VELNORIA machine only. A null active state means the
            // machine has not entered any state yet and is reported as HARDWARE_CLOSED, which is
            // the same status the OFF state maps to.
            get
            {
                State currentActiveState = CurrentActiveStates[velnoria];

                if (currentActiveState == null)
                {
                    return VelnoRiaStatus.HARDWARE_CLOSED;
                }
                else if (statusDictionary.ContainsKey(currentActiveState))
                {
                    // For example, if READY_RUN is the active node the lookup gives LOADED, and if
                    // READ_INSTRUCTION is active it gives RUNNING.
                    return statusDictionary[currentActiveState];
                }
                else
                {
                    // Reached for nodes that were never keyed, such as the composite machines ON,
                    // BOOT_STARTUP_SEQUENCE, PROTOCOL_LOADING and PROTOCOL_RUNNING themselves.
                    return VelnoRiaStatus.IDLE;
                }
            }
        }

        /// <summary>
        /// The read-only properties below return the machines, timers and environments built in the
        /// constructor, so callers can raise events on them or inspect them. None of their backing
        /// fields is reassigned after construction.
        /// </summary>
        public StateMachine MonitorMachine
        {
            get
            {
                return monitor;
            }
        }

        public StateMachine VelnoRiaMachine
        {
            get
            {
                return velnoria;
            }
        }

        public StateMachine Analysis
        {
            get
            {
                return analysis;
            }
        }

        public TimerStateMachine WaitTimerMachine
        {
            get
            {
                return waitTimer;
            }
        }

        public TimerStateMachine MonitorTimerMachine
        {
            get
            {
                return monitorTimer;
            }
        }

        /// <summary>
        /// Returns the set-temperature watchdog, the five-minute timer that turns a slow
        /// temperature ramp into ERROR.
        /// </summary>
        public TimerStateMachine ThermocylerWatchdogTimer
        {
            get
            {
                return setTemperatureTimerWatchdog;
            }
        }

        /// <summary>
        /// Returns the two-hour watchdog that is armed after protocol validation; its timeout
        /// raises MAJOR_ERROR.
        /// </summary>
        public TimerStateMachine SystemReadyWatchdogTimer
        {
            get
            {
                return systemReadyTimerWatchdog;
            }
        }

        public VelnoRia VelnoRiaEnvironment
        {
            get
            {
                return bm;
            }
        }

        public VelnoRiaAnalysis AnalysisEnvironment
        {
            get
            {
                return analysisEnvironment;
            }
        }

        /// <summary>
        /// Registered as a second environment in the constructor; BuildAnalysis adds the ANALYSIS
        /// events to it, and its IsAnalysisCompleted and AnalysisHadErrors flags guard VELNORIA's
        /// ANALYSIS_STATUS_CHECK junction.
        /// </summary>
        private VelnoRiaAnalysis analysisEnvironment;

        /// <summary>
        /// Times WAIT_INSTRUCTION delays; its due time is rewritten each time that state is
        /// entered.
        /// </summary>
        private TimerStateMachine waitTimer;

        /// <summary>
        /// Sets the period of the input monitor; it is restarted each time MONITOR_IDLE is entered.
        /// </summary>
        private TimerStateMachine monitorTimer;

        private TimerStateMachine setTemperatureTimerWatchdog;

        private TimerStateMachine systemReadyTimerWatchdog;
        
        /// <summary>
        /// Defaults to Real mode, which uses VelnoRiaControl and VelnoRiaAnalysisEnvironment rather
        /// than a simulation.
        /// </summary>
        public VelnoRiaExecutor() : this(VelnoRiaExecutorMode.Real)
        {

        }

        /// <summary>
        /// Builds the graph in a fixed order: environments first, then timers and machines, nodes
        /// with their statuses, events, actions, containment, transitions, the monitor and watchdog
        /// regions, registration, and finally the analysis machine. Later sections attach more
        /// actions to nodes and transitions created earlier, so the entry actions of one state can
        /// be spread over several places in this constructor.
        /// </summary>
        public VelnoRiaExecutor(VelnoRiaExecutorMode mode)
        {
            name = "VelnoRia";
            // Both simulation modes share VelnoRiaAnalysisSimulation and differ only in the
            // instrument environment. Any value outside the three modes throws ArgumentException
            // before any machine is built.
            switch (mode)
            {
                case VelnoRiaExecutorMode.Simulation:
                    Environment = new VelnoRiaSimulation();
                    analysisEnvironment = new VelnoRiaAnalysisSimulation();
                    break;
                case VelnoRiaExecutorMode.AutomaticSimulation:
                    Environment = new VelnoRiaAutomaticSimulation();
                    analysisEnvironment = new VelnoRiaAnalysisSimulation();
                    break;
                case VelnoRiaExecutorMode.Real:
                    Environment = new VelnoRiaControl();
                    analysisEnvironment = new VelnoRiaAnalysisEnvironment();
                    break;
                default:
                    throw new ArgumentException("Unknown running mode");
            }

            // Every branch assigns a VelnoRia subtype, so bm is non-null here. The constructor
            // dereferences bm throughout and relies on that.
            bm = Environment as VelnoRia;
            // The analysis environment is registered as a second environment so that events raised
            // by analysisEnvironment reach the ANALYSIS machine.
            AddEnvironment(analysisEnvironment);

            // TIMER_WAIT_INSTRUCTION starts with a due time of 10000. The WAIT_INSTRUCTION entry
            // action overwrites DueTime with the instruction's WaitTime times 1000 before starting
            // the timer, so this value holds only until the first wait.
            waitTimer = new TimerStateMachine();
            waitTimer.Name = "TIMER_WAIT_INSTRUCTION";
            waitTimer.DueTime = 10000;

            // The two watchdogs, the monitor and its timer are only created here. Their names and
            // due times are set in their own regions near the end of the constructor, while
            // waitTimer, ANALYSIS and VELNORIA are configured right away.
            systemReadyTimerWatchdog = new TimerStateMachine();
            setTemperatureTimerWatchdog = new TimerStateMachine();
            monitor = new StateMachine();
            monitorTimer = new TimerStateMachine();
            analysis = new StateMachine();
            analysis.Name = "ANALYSIS";
            velnoria = new StateMachine();
            velnoria.Name = "VELNORIA";

            // Each VELNORIA node is created and keyed in statusDictionary right away. Several
            // nodes share one status: the four boot-sequence states all report OPENING_HARDWARE
            // and both shutdown states report CLOSING_HARDWARE, so VelnoRiaStatus alone cannot
            // tell them apart.
            State hardwareOff = new State("OFF");
            statusDictionary.Add(hardwareOff, VelnoRiaStatus.HARDWARE_CLOSED);
            StateMachine bootStartupMachine = new StateMachine();
            bootStartupMachine.Name = "BOOT_STARTUP_SEQUENCE";
            State bootedUp = new State("BOOTING");
            statusDictionary.Add(bootedUp, VelnoRiaStatus.OPENING_HARDWARE);
            State preBooted = new State("PRE_BOOTING");
            statusDictionary.Add(preBooted, VelnoRiaStatus.OPENING_HARDWARE);
            State verifyingPower = new State("VERIFYING_POWER");
            statusDictionary.Add(verifyingPower, VelnoRiaStatus.OPENING_HARDWARE);
            State waitingForPowerAck = new State("WAITING_FOR_POWER_ACK");
            statusDictionary.Add(waitingForPowerAck, VelnoRiaStatus.OPENING_HARDWARE);
            State shuttingDown = new State("SHUTTING_DOWN");
            statusDictionary.Add(shuttingDown, VelnoRiaStatus.CLOSING_HARDWARE);
            State forceShuttingDown = new State("FORCE_SHUTTING_DOWN");
            statusDictionary.Add(forceShuttingDown, VelnoRiaStatus.CLOSING_HARDWARE);

            // These are the ON sub-machine's chip-handling nodes. Everything between detecting a
            // chip and reaching READY_RUN reports LOADING, the barcode junctions included, while
            // READY_RUN itself reports LOADED.
            StateMachine velnoriaOnMachine = new StateMachine();
            velnoriaOnMachine.Name = "ON";
            State idle = new State("IDLE");
            statusDictionary.Add(idle, VelnoRiaStatus.IDLE);
            State ejecting = new State("EJECTING");
            statusDictionary.Add(ejecting, VelnoRiaStatus.EJECTING);
            State retracting = new State("RETRACTING");
            statusDictionary.Add(retracting, VelnoRiaStatus.RETRACTING);
            State ejected = new State("EJECTED");
            statusDictionary.Add(ejected, VelnoRiaStatus.EJECTED);
            State processingBarcodeChip = new State("PROCESSING_BARCODE_CHIP");
            statusDictionary.Add(processingBarcodeChip, VelnoRiaStatus.LOADING);
            State detectingChip = new State("DETECTING_CHIP");
            statusDictionary.Add(detectingChip, VelnoRiaStatus.LOADING);
            // Junctions take no event, so their outgoing transitions are chosen by conditions
            // alone. They are keyed as well, so a status exists for them if one is ever the active
            // node.
            TransitionJunction beforeBarcodeScanJunction = new TransitionJunction();
            beforeBarcodeScanJunction.Name = "BEFORE_BARCODE_SCAN_JUNCTION";
            statusDictionary.Add(beforeBarcodeScanJunction, VelnoRiaStatus.LOADING);
            State barcodeLoading = new State("BARCODE_LOADING");
            statusDictionary.Add(barcodeLoading, VelnoRiaStatus.LOADING);
            State barcodeScan = new State("BARCODE_SCAN");
            statusDictionary.Add(barcodeScan, VelnoRiaStatus.LOADING);
            State barcodeError = new State("BARCODE_ERROR");
            statusDictionary.Add(barcodeError, VelnoRiaStatus.LOADING);
            TransitionJunction barcodeJunction = new TransitionJunction();
            statusDictionary.Add(barcodeJunction, VelnoRiaStatus.LOADING);
            barcodeJunction.Name = "BARCODE_JUNCTION";
            State runLoading = new State("RUN_LOADING");
            statusDictionary.Add(runLoading, VelnoRiaStatus.LOADING);
            State readyRun = new State("READY_RUN");
            statusDictionary.Add(readyRun, VelnoRiaStatus.LOADED);

            // EJECT_JUNCTION merges the eject requests from BARCODE_ERROR and READY_RUN into one
            // path to EJECTING, and it reports EJECTING for that reason.
            TransitionJunction ejectJunction = new TransitionJunction();
            ejectJunction.Name = "EJECT_JUNCTION";
            statusDictionary.Add(ejectJunction, VelnoRiaStatus.EJECTING);

            State engaging = new State("THERMOCYLER_ENGAGING");
            statusDictionary.Add(engaging, VelnoRiaStatus.ENGAGING);

            // Run-selection states. Recovery, template and new run report RUNNING, while
            // READY_PROTOCOL reports ENGAGED because it is entered on ThermocylerEngaged.
            StateMachine protocolLoadingMachine = new StateMachine();
            State recoveryLoaded = new State("RECOVERY_LOADED");
            statusDictionary.Add(recoveryLoaded, VelnoRiaStatus.RUNNING);
            State templateLoaded = new State("TEMPLATE_LOADED");
            statusDictionary.Add(templateLoaded, VelnoRiaStatus.RUNNING);
            State newRunLoaded = new State("NEW_RUN_LOADED");
            statusDictionary.Add(newRunLoaded, VelnoRiaStatus.RUNNING);
            protocolLoadingMachine.Name = "PROTOCOL_LOADING";
            TransitionJunction protocolLoadErrorJunction = new TransitionJunction();
            statusDictionary.Add(protocolLoadErrorJunction, VelnoRiaStatus.RUNNING);
            protocolLoadErrorJunction.Name = "PROTOCOL_ERROR_JUNCTION";
            State readyProtocol = new State("READY_PROTOCOL");
            statusDictionary.Add(readyProtocol, VelnoRiaStatus.ENGAGED);

            StateMachine protocolRunningMachine = new StateMachine();
            protocolRunningMachine.Name = "PROTOCOL_RUNNING";
            State protocolRunningTemp = new State("PROTOCOL_RUNNING_TEMP");
            // Three disengage states send the same DisengageThermocyler command but lead to
            // different places. THERMOCYLER_DISENGAGING returns to READY_RUN without saving and
            // reports RUNNING. The end-of-protocol state goes on to the analysis check and the
            // save, and the abort state goes to PROTOCOL_ABORTED_SAVING; these two report
            // DISENGAGING.
            State disengagingAtEnd = new State("THERMOCYLER_DISENGAGING");
            statusDictionary.Add(disengagingAtEnd, VelnoRiaStatus.RUNNING);
            State disengagingAtEndOfProtocol = new State("END_OF_PROTOCOL_THERMOCYLER_DISENGAGING");
            statusDictionary.Add(disengagingAtEndOfProtocol, VelnoRiaStatus.DISENGAGING);
            State disengageOnProtocolAbort = new State("PROTOCOL_ABORTED_THERMOCYLER_DISENGAGING");
            statusDictionary.Add(disengageOnProtocolAbort, VelnoRiaStatus.DISENGAGING);
            State protocolAborted = new State("PROTOCOL_ABORTED_SAVING");
            statusDictionary.Add(protocolAborted, VelnoRiaStatus.RUNNING);
            State protocolParsing = new State("PROTOCOL_PARSING");
            statusDictionary.Add(protocolParsing, VelnoRiaStatus.RUNNING);
            State protocolCalibrated = new State("PROTOCOL_CALIBRATING");
            statusDictionary.Add(protocolCalibrated, VelnoRiaStatus.RUNNING);
            State protocolValidating = new State("PROTOCOL_VALIDATING");
            statusDictionary.Add(protocolValidating, VelnoRiaStatus.RUNNING);
            // WAIT_FOR_SYSTEM_READY and SYSTEM_READY_CHECK form a polling loop between validation
            // and calibration, driven by monitor reads.
            State waitForSystemReady = new State("WAIT_FOR_SYSTEM_READY");
            statusDictionary.Add(waitForSystemReady, VelnoRiaStatus.RUNNING);
            TransitionJunction systemReadyCheck = new TransitionJunction();
            statusDictionary.Add(systemReadyCheck, VelnoRiaStatus.RUNNING);
            systemReadyCheck.Name = "SYSTEM_READY_CHECK";

            // PROTOCOL_SAVING and PROTOCOL_SAVING_FAILED form a retry loop inside ON. The copy
            // states below do the same for moving a cached run.
            State protocolSaving = new State("PROTOCOL_SAVING");
            statusDictionary.Add(protocolSaving, VelnoRiaStatus.RUNNING);
            State protocolSavingFailed = new State("PROTOCOL_SAVING_FAILED");
            statusDictionary.Add(protocolSavingFailed, VelnoRiaStatus.RUNNING);
            // The two MAJOR_ERROR save states live directly in VELNORIA, not in ON. This lets them
            // be entered from inside ON on MAJOR_ERROR and then leave for FORCE_SHUTTING_DOWN
            // without ON's own MAJOR_ERROR transition firing first.
            State protocolSavingMajorError = new State("PROTOCOL_SAVING_MAJOR_ERROR");
            statusDictionary.Add(protocolSavingMajorError, VelnoRiaStatus.RUNNING);

            State protocolSavingMajorErrorNoRecover = new State("PROTOCOL_SAVING_MAJOR_ERROR_NORECOVER");
            statusDictionary.Add(protocolSavingMajorErrorNoRecover, VelnoRiaStatus.RUNNING);
            // ANALYSIS_WAITING_COMPLETION and ANALYSIS_STATUS_CHECK loop until the ANALYSIS
            // machine has set IsAnalysisCompleted or AnalysisHadErrors.
            State protocolRead = new State("ANALYSIS_WAITING_COMPLETION");
            statusDictionary.Add(protocolRead, VelnoRiaStatus.RUNNING);
            TransitionJunction analysisSatusCheck = new TransitionJunction();
            analysisSatusCheck.Name = "ANALYSIS_STATUS_CHECK";
            statusDictionary.Add(analysisSatusCheck, VelnoRiaStatus.RUNNING);
            State protocolCopying = new State("PROTOCOL_COPYING");
            statusDictionary.Add(protocolCopying, VelnoRiaStatus.RUNNING);
            State protocolCopyingMajor = new State("PROTOCOL_COPYING_MAJOR_ERROR");
            statusDictionary.Add(protocolCopyingMajor, VelnoRiaStatus.RUNNING);
            State protocolCopyingFailed = new State("PROTOCOL_COPYING_FAILED");
            statusDictionary.Add(protocolCopyingFailed, VelnoRiaStatus.RUNNING);
            TransitionJunction protocolSavingJunction = new TransitionJunction();
            statusDictionary.Add(protocolSavingJunction, VelnoRiaStatus.RUNNING);
            protocolSavingJunction.Name = "PROTOCOL_SAVING_JUNCTION";

            // Instruction-loop nodes for PROTOCOL_RUNNING. READ_INSTRUCTION loads the next
            // instruction and the junctions dispatch on its type or its Wait flag. Each
            // instruction state then returns through whichInstructionJunction, which leads back to
            // READ_INSTRUCTION.
            State readInstruction = new State("READ_INSTRUCTION");
            statusDictionary.Add(readInstruction, VelnoRiaStatus.RUNNING);
            TransitionJunction instructionJunction = new TransitionJunction();
            statusDictionary.Add(instructionJunction, VelnoRiaStatus.RUNNING);
            TransitionJunction whichInstructionJunction = new TransitionJunction();
            statusDictionary.Add(whichInstructionJunction, VelnoRiaStatus.RUNNING);
            TransitionJunction setTemperatureJunction = new TransitionJunction();
            statusDictionary.Add(setTemperatureJunction, VelnoRiaStatus.RUNNING);
            TransitionJunction readTemperatureJunction = new TransitionJunction();
            statusDictionary.Add(readTemperatureJunction, VelnoRiaStatus.RUNNING);
            State waitInstruction = new State("WAIT_INSTRUCTION");
            statusDictionary.Add(waitInstruction, VelnoRiaStatus.RUNNING);
            State setTemperatureInstruction = new State("SET_TEMPERATURE_INSTRUCTION");
            statusDictionary.Add(setTemperatureInstruction, VelnoRiaStatus.RUNNING);
            State readTemperatureInstruction = new State("READ_TEMPERATURE_INSTRUCTION");
            statusDictionary.Add(readTemperatureInstruction, VelnoRiaStatus.RUNNING);
            State captureInstruction = new State("CAPTURE_INSTRUCTION");
            statusDictionary.Add(captureInstruction, VelnoRiaStatus.RUNNING);

            // The transitions below match events by these TriggerEvent objects. Instruction-loop
            // events come first, then the power, chip, run and save events.
            TriggerEvent instructionsLoadedEvent = new TriggerEvent("INSTRUCTION");
            TriggerEvent instructionLoadErrorEvent = new TriggerEvent("INSTRUCTION_LOAD_ERROR");
            TriggerEvent noMoreInstructionsEvent = new TriggerEvent("NO_INSTRUCTION");
            TriggerEvent waitInstructionTimeoutEvent = new TriggerEvent("WAIT_INSTRUCTION_TIMEOUT");
            TriggerEvent setTemperatureCommandSentEvent = new TriggerEvent("SET_TEMPERATURE_DONE");
            TriggerEvent readCommandSentEvent = new TriggerEvent("READ_TEMPERATURE_DONE");
            TriggerEvent waitDoneEvent = new TriggerEvent("WAIT_DONE");
            TriggerEvent captureDoneEvent = new TriggerEvent("CAPTURE_DONE");

            
            TriggerEvent turnOnEvent = new TriggerEvent("TURN_ON");
            TriggerEvent turnOffEvent = new TriggerEvent("TURN_OFF");
            TriggerEvent errorEvent = new TriggerEvent("ERROR");
            TriggerEvent majorErrorEvent = new TriggerEvent("MAJOR_ERROR");
            TriggerEvent bootUpDone = new TriggerEvent("BOOT_DONE");

            // Events named through VelnoRiaEventNames are also raised elsewhere by that constant,
            // so their strings must stay in step with it.
            TriggerEvent bootInitDone = new TriggerEvent(VelnoRiaEventNames.BootInitDone);
            TriggerEvent powerPresent = new TriggerEvent(VelnoRiaEventNames.PowerPresent);
            TriggerEvent powerNotPresent = new TriggerEvent(VelnoRiaEventNames.PowerNotPresent);
            TriggerEvent powerPresentAck = new TriggerEvent(VelnoRiaEventNames.PowerPresentAck);
            TriggerEvent powerPresentCancel = new TriggerEvent(VelnoRiaEventNames.PowerPresentCancel);
            TriggerEvent updateFirmware = new TriggerEvent(VelnoRiaEventNames.UpdateFirmware);
            TriggerEvent updateFirmwareDone = new TriggerEvent(VelnoRiaEventNames.UpdateFirmwareDone);
            TriggerEvent shutdownDone = new TriggerEvent(VelnoRiaEventNames.ShutdownDone);
            TriggerEvent ejectEvent = new TriggerEvent("EJECT");
            TriggerEvent goIdleEvent = new TriggerEvent(VelnoRiaEventNames.GoIdle);
            TriggerEvent ejectDone = new TriggerEvent("EJECT_DONE");
            // Three insertion events choose three paths out of EJECTED. LOAD_CHIP goes through
            // detection and a barcode scan, LOAD_CHIP_WITH_BARCODE validates a supplied barcode
            // and skips the scan, and LoadNoChip retracts straight back to IDLE.
            TriggerEvent insertChipEvent = new TriggerEvent("LOAD_CHIP");
            TriggerEvent insertChipEventNoBarcode = new TriggerEvent(VelnoRiaEventNames.LoadNoChip);
            TriggerEvent checkChipEvent = new TriggerEvent("CHECKING_CHIP");
            TriggerEvent insertChipWithBarcodeEvent = new TriggerEvent("LOAD_CHIP_WITH_BARCODE");
            TriggerEvent noChipEvent = new TriggerEvent("NO_CHIP");
            TriggerEvent chipDetectedEvent = new TriggerEvent("CHIP_DETECTED");
            TriggerEvent barcodeValidEvent = new TriggerEvent("BARCODE_VALID");
            TriggerEvent barcodeInvalidEvent = new TriggerEvent("BARCODE_INVALID");
            TriggerEvent loadBarcodeDoneEvent = new TriggerEvent("LOADING_BARCODE_DONE");
            TriggerEvent barcodeScanedEvent = new TriggerEvent("BARCODE_SCANNED");
            TriggerEvent barcodeScanFailedEvent = new TriggerEvent("BARCODE_SCAN_FAILED");
            TriggerEvent barcodeIgnoreEvent = new TriggerEvent("BARCODE_IGNORE");
            TriggerEvent loadRunDone = new TriggerEvent("LOADING_RUN_DONE");
            // ENGAGE_THERMOCYLER starts the engage from READY_RUN. Its three completion events
            // split into a normal engage and two outcomes, chip tape or bad vacuum, that disengage
            // again.
            TriggerEvent engageCommandSent = new TriggerEvent("ENGAGE_THERMOCYLER");
            TriggerEvent engageCommandCompleted = new TriggerEvent(VelnoRiaEventNames.ThermocylerEngaged);
            TriggerEvent engageCommandCompletedWithChipInstructions = new TriggerEvent("CHIP_TAPE_DETECTED");
            TriggerEvent disengageCommandCompleted = new TriggerEvent("THERMOCYLER_DISENGAGED");
            TriggerEvent engageCommandCompletedWithNoVacuum = new TriggerEvent(VelnoRiaEventNames.ChipBadVacuum);

            // Run-selection events. AutomationProtocolLoaded bypasses the recovery, template or
            // new-run choice, while the other loaded events each pick one of those states.
            TriggerEvent protocolLoadedEvent = new TriggerEvent(VelnoRiaEventNames.AutomationProtocolLoaded);
            TriggerEvent newRunLoadedEvent = new TriggerEvent(VelnoRiaEventNames.NewRunLoaded);
            TriggerEvent recoveryLoadedEvent = new TriggerEvent(VelnoRiaEventNames.RecoveryLoaded);
            TriggerEvent calibrationLoadedEvent = new TriggerEvent(VelnoRiaEventNames.CalibrationLoaded);
            TriggerEvent invalidLoadParametersEvent = new TriggerEvent(VelnoRiaEventNames.InvalidLoadParameters);
            TriggerEvent startRecoveryEvent = new TriggerEvent(VelnoRiaEventNames.StartRecoveryRun);
            TriggerEvent templateLoadedEvent = new TriggerEvent(VelnoRiaEventNames.TemplateLoaded);
            TriggerEvent cancelRunEvent = new TriggerEvent(VelnoRiaEventNames.CancelRun);

            // Events for the protocol pipeline, which a run normally meets in this order:
            // validated, system ready, calibrated, parsed, then saved, or one of the copy and save
            // retry outcomes.
            TriggerEvent protocolInvalidEvent = new TriggerEvent("PROTOCOL_INVALID");
            TriggerEvent skipWaitForSystemReadyEvent = new TriggerEvent("SKIP_WAIT_FOR_SYSTEM_READY");
            TriggerEvent systemNotReadyEvent = new TriggerEvent("SYSTEM_NOT_READY");
            TriggerEvent systemReadyEvent = new TriggerEvent("SYSTEM_READY");
            TriggerEvent runAbortEvent = new TriggerEvent("PROTOCOL_ABORT");
            TriggerEvent protocolParsedEvent = new TriggerEvent("PROTOCOL_PARSED");
            TriggerEvent protocolLoadedInstructionsEvent = new TriggerEvent("PROTOCOL_LOADED");
            TriggerEvent protocolValidatedEvent = new TriggerEvent("PROTOCOL_VALIDATED");
            TriggerEvent protocolCalibratedEvent = new TriggerEvent("PROTOCOL_CALIBRATED");
            TriggerEvent protocolSavedEvent = new TriggerEvent(VelnoRiaEventNames.ProtocolSaveDone);
            TriggerEvent errorSavingEvent = new TriggerEvent(VelnoRiaEventNames.ProtocolSaveError);
            TriggerEvent copyRetryEvent = new TriggerEvent(VelnoRiaEventNames.CopyRetry);
            TriggerEvent copyFailedEvent = new TriggerEvent(VelnoRiaEventNames.CopyFailed);
            TriggerEvent copySuccessful = new TriggerEvent(VelnoRiaEventNames.CopySuccess);
            TriggerEvent copyIgnoreFailed = new TriggerEvent(VelnoRiaEventNames.CopyIgnoreFailed);
            TriggerEvent saveRetryEvent = new TriggerEvent(VelnoRiaEventNames.SaveRetry);
            TriggerEvent saveIgnoreFailed = new TriggerEvent(VelnoRiaEventNames.SaveIgnoreFailed);
            TriggerEvent autoExposureFailedEvent = new TriggerEvent(VelnoRiaEventNames.AutoExposureFailed);
            TriggerEvent autoFocusFailedEvent = new TriggerEvent(VelnoRiaEventNames.AutoFocusFailed);
            TriggerEvent captureTimeFailedEvent = new TriggerEvent(VelnoRiaEventNames.CaptureTimeFailed);

            // RunDone is raised only by the two transitions into READY_RUN from
            // PROTOCOL_SAVING_JUNCTION and from a successful copy. The ignore-failure exits do not
            // raise it.
            TriggerEvent runFinishedEvent = new TriggerEvent(VelnoRiaEventNames.RunDone);

            // Registers the VELNORIA events with the instrument environment bm. The monitor events
            // are added to bm later, in the Monitor region, while the analysis events go to
            // analysisEnvironment in BuildAnalysis instead.
            bm.AddEvent(turnOnEvent);
            bm.AddEvent(turnOffEvent);
            bm.AddEvent(errorEvent);
            bm.AddEvent(majorErrorEvent);
            bm.AddEvent(bootUpDone);
            bm.AddEvent(bootInitDone);
            bm.AddEvent(powerPresent);
            bm.AddEvent(powerNotPresent);
            bm.AddEvent(powerPresentAck);
            bm.AddEvent(powerPresentCancel);
            bm.AddEvent(updateFirmware);
            bm.AddEvent(updateFirmwareDone);
            bm.AddEvent(shutdownDone);
            bm.AddEvent(ejectEvent);
            bm.AddEvent(goIdleEvent);
            bm.AddEvent(ejectDone);
            bm.AddEvent(insertChipEvent);
            bm.AddEvent(insertChipEventNoBarcode);
            bm.AddEvent(insertChipWithBarcodeEvent);
            bm.AddEvent(noChipEvent);
            bm.AddEvent(chipDetectedEvent);
            bm.AddEvent(loadBarcodeDoneEvent);
            bm.AddEvent(barcodeScanedEvent);
            bm.AddEvent(barcodeValidEvent);
            bm.AddEvent(barcodeInvalidEvent);
            bm.AddEvent(barcodeScanFailedEvent);
            bm.AddEvent(barcodeIgnoreEvent);
            bm.AddEvent(loadRunDone);
            bm.AddEvent(engageCommandSent);
            bm.AddEvent(engageCommandCompleted);
            bm.AddEvent(engageCommandCompletedWithChipInstructions);
            bm.AddEvent(disengageCommandCompleted);
            bm.AddEvent(engageCommandCompletedWithNoVacuum);
            bm.AddEvent(protocolLoadedEvent);
            bm.AddEvent(newRunLoadedEvent);
            bm.AddEvent(recoveryLoadedEvent);
            bm.AddEvent(templateLoadedEvent);
            bm.AddEvent(calibrationLoadedEvent);
            bm.AddEvent(startRecoveryEvent);
            bm.AddEvent(cancelRunEvent);
            bm.AddEvent(invalidLoadParametersEvent);
            bm.AddEvent(runAbortEvent);
            bm.AddEvent(protocolParsedEvent);
            bm.AddEvent(protocolValidatedEvent);
            bm.AddEvent(skipWaitForSystemReadyEvent);
            bm.AddEvent(systemNotReadyEvent);
            bm.AddEvent(systemReadyEvent);
            bm.AddEvent(protocolCalibratedEvent);
            bm.AddEvent(autoExposureFailedEvent);
            bm.AddEvent(autoFocusFailedEvent);
            bm.AddEvent(captureTimeFailedEvent);
            bm.AddEvent(protocolInvalidEvent);
            bm.AddEvent(protocolLoadedInstructionsEvent);
            bm.AddEvent(protocolSavedEvent);
            bm.AddEvent(errorSavingEvent);
            bm.AddEvent(copyFailedEvent);
            bm.AddEvent(copySuccessful);
            bm.AddEvent(copyRetryEvent);
            bm.AddEvent(copyIgnoreFailed);
            bm.AddEvent(saveRetryEvent);
            bm.AddEvent(saveIgnoreFailed);
            bm.AddEvent(instructionsLoadedEvent);
            bm.AddEvent(instructionLoadErrorEvent);
            bm.AddEvent(noMoreInstructionsEvent);
            bm.AddEvent(waitInstructionTimeoutEvent);
            bm.AddEvent(setTemperatureCommandSentEvent);
            bm.AddEvent(readCommandSentEvent);
            bm.AddEvent(waitDoneEvent);
            bm.AddEvent(captureDoneEvent);
            bm.AddEvent(runFinishedEvent);

            // CHECKING_CHIP is registered but no transition uses it. It is handled only by the
            // IDLE and EJECTED event actions, which match VelnoRiaEventNames.CheckingChip.
            bm.AddEvent(checkChipEvent);

            // On entering SHUTTING_DOWN, these actions ask the instrument to shut down, stop a
            // pending wait-instruction timer and tell the ANALYSIS machine to abort, in the order
            // added. The state leaves for OFF on ShutdownDone.
            shuttingDown.EntryActions.Add(new CommandAction(new DelegateCommand("Shutdown", bm.Shutdown)));
            shuttingDown.EntryActions.Add(new TriggerEventAction(waitTimer, TimerTriggerEvents.Stop));
            shuttingDown.EntryActions.Add(new TriggerEventAction(VelnoRiaAnalysisEventNames.Abort));

            // Boot-sequence entry commands: PRE_BOOTING runs BootInit, VERIFYING_POWER runs
            // VerifyPower and BOOTING runs Boot. WAITING_FOR_POWER_ACK has no entry command and
            // only waits for PowerPresentAck or PowerPresentCancel.
            bootedUp.EntryActions.Add(new CommandAction(new DelegateCommand("Boot", bm.Boot)));
            preBooted.EntryActions.Add(new CommandAction(new DelegateCommand("Boot Init", bm.BootInit)));
            verifyingPower.EntryActions.Add(new CommandAction(new DelegateCommand("Verify Power", bm.VerifyPower)));
            // FORCE_SHUTTING_DOWN mirrors SHUTTING_DOWN but calls ShutdownError. It is the target
            // of ERROR or MAJOR_ERROR during boot, of PowerPresentCancel, of MAJOR_ERROR in ON and
            // of both major-error save states.
            forceShuttingDown.EntryActions.Add(new CommandAction(new DelegateCommand("Force Shutdown", bm.ShutdownError)));
            forceShuttingDown.EntryActions.Add(new TriggerEventAction(waitTimer, TimerTriggerEvents.Stop));
            forceShuttingDown.EntryActions.Add(new TriggerEventAction(VelnoRiaAnalysisEventNames.Abort));
            // Runs on leaving FORCE_SHUTTING_DOWN, and the only exit built here is ShutdownDone
            // into OFF. The service is killed only if SiLAService reports it alive.
            forceShuttingDown.ExitActions.Add(new CommandAction(new DelegateCommand("Close SiLA App", () =>
            {
                if (SiLAService.IsSilaServiceAlive())
                {
                    SiLAService.KillSilaService();
                }
            })));
            // EJECTING runs Eject and waits for EJECT_DONE. Entering EJECTED clears ScanBarcode
            // and ChipDefinition, so the next chip starts without the previous chip's data, which
            // matters for the later BarcodeMustMatch comparison.
            ejecting.EntryActions.Add(new CommandAction(new DelegateCommand("Eject", bm.Eject)));
            ejected.EntryActions.Add(new CommandAction(new DelegateCommand("Reset chip informations", () =>
                {
                    bm.ScanBarcode = "";
                    bm.ChipDefinition = null;
                })));
            // RETRACTING is entered only from EJECTED on LoadNoChip and returns to IDLE on
            // LOADING_RUN_DONE.
            retracting.EntryActions.Add(new CommandAction(new DelegateCommand("Retracting", bm.Retract)));
            // Loading entry commands and the events each state leaves on: DETECTING_CHIP leaves on
            // CHIP_DETECTED or NO_CHIP, BARCODE_LOADING on LOADING_BARCODE_DONE, BARCODE_SCAN on
            // BARCODE_SCANNED or BARCODE_SCAN_FAILED, and RUN_LOADING on LOADING_RUN_DONE.
            detectingChip.EntryActions.Add(new CommandAction(new DelegateCommand("Detect Chip", bm.DetectChip)));
            barcodeLoading.EntryActions.Add(new CommandAction(new DelegateCommand("Load Chip to Barcode", bm.LoadChipToBarcode)));
            barcodeScan.EntryActions.Add(new CommandAction(new DelegateCommand("Scan Chip", bm.ScanChip)));
            runLoading.EntryActions.Add(new CommandAction(new DelegateCommand("Load Chip to Run", bm.LoadChipToRun)));
            // All three disengage states send DisengageThermocyler on entry and leave on
            // THERMOCYLER_DISENGAGED. Only their second entry action, which closes the ChipRun log
            // section and sets the activity text, differs.
            disengagingAtEnd.EntryActions.Add(new CommandAction(new DelegateCommand("Disengage thermocyler", bm.DisengageThermocyler)));
            disengagingAtEndOfProtocol.EntryActions.Add(new CommandAction(new DelegateCommand("Disengage thermocyler at end of protocol", bm.DisengageThermocyler)));
            disengageOnProtocolAbort.EntryActions.Add(new CommandAction(new DelegateCommand("Disengage thermocyler on protocol abort", bm.DisengageThermocyler)));
            // For the plain disengage, reached after an engage failure, an instruction load error
            // or an abort while waiting for system ready, the activity becomes Chip Run Aborted
            // only when IsAbortRequested is set. Otherwise the activity text is left unchanged.
            disengagingAtEnd.EntryActions.Add(new CommandAction(new DelegateCommand("Exit Log Activation", () => { if (VelnoRiaEnvironment.IsAbortRequested) { bm.CurrentActivity = "Chip Run Aborted"; } Logger.Log.ActiveLog.ExitActivationSection("ChipRun"); })));
            // The transition that leads here sets SaveRecovery just before entry: true after ERROR
            // in PROTOCOL_RUNNING, false after NO_INSTRUCTION. So an ERROR gives Chip Run Error
            // and a normal end gives Chip Run Completed.
            disengagingAtEndOfProtocol.EntryActions.Add(new CommandAction(new DelegateCommand("Exit Log Activation at end of protocol", () =>
                {
                  if (bm.SaveRecovery)
                {
                    bm.CurrentActivity = "Chip Run Error";
                }
                else
                {
                    bm.CurrentActivity = "Chip Run Completed";
                }
                    Logger.Log.ActiveLog.ExitActivationSection("ChipRun");
               })));
            // Always marks the run as aborted. This state is reached only through PROTOCOL_ABORT
            // from the loading, validation, calibration, parsing or running stages.
            disengageOnProtocolAbort.EntryActions.Add(new CommandAction(new DelegateCommand("Exit Log Activation at end of aborted protocol", () =>
               {
                           bm.CurrentActivity = "Chip Run Aborted";
                Logger.Log.ActiveLog.ExitActivationSection("ChipRun");
              })));
            // Containment: VELNORIA holds OFF, ON, the boot sequence, both shutdown states and the
            // two major-error save states. ON holds the chip, protocol and save states, and
            // PROTOCOL_LOADING and PROTOCOL_RUNNING hold the run-selection and instruction-loop
            // nodes.
            velnoria.States.Add(hardwareOff);
            velnoria.States.Add(velnoriaOnMachine);
            bootStartupMachine.States.Add(bootedUp);
            bootStartupMachine.States.Add(preBooted);
            bootStartupMachine.States.Add(waitingForPowerAck);
            bootStartupMachine.States.Add(verifyingPower);
            velnoria.States.Add(bootStartupMachine);
            velnoria.States.Add(shuttingDown);
            velnoria.States.Add(forceShuttingDown);
            velnoria.States.Add(protocolSavingMajorError);
            velnoria.States.Add(protocolSavingMajorErrorNoRecover);
            velnoriaOnMachine.States.Add(idle);
            velnoriaOnMachine.States.Add(ejecting);
            velnoriaOnMachine.States.Add(retracting);
            velnoriaOnMachine.States.Add(ejected);
            velnoriaOnMachine.States.Add(processingBarcodeChip);
            velnoriaOnMachine.States.Add(detectingChip);
            velnoriaOnMachine.States.Add(beforeBarcodeScanJunction);
            velnoriaOnMachine.States.Add(barcodeLoading);
            velnoriaOnMachine.States.Add(runLoading);
            velnoriaOnMachine.States.Add(barcodeScan);
            velnoriaOnMachine.States.Add(barcodeError);
            velnoriaOnMachine.States.Add(barcodeJunction);
            velnoriaOnMachine.States.Add(readyRun);
            velnoriaOnMachine.States.Add(protocolLoadingMachine);
            velnoriaOnMachine.States.Add(engaging);
            velnoriaOnMachine.States.Add(disengagingAtEnd);
            velnoriaOnMachine.States.Add(ejectJunction);
            velnoriaOnMachine.States.Add(protocolParsing);
            velnoriaOnMachine.States.Add(protocolValidating);
            velnoriaOnMachine.States.Add(waitForSystemReady);
            velnoriaOnMachine.States.Add(systemReadyCheck);
            velnoriaOnMachine.States.Add(protocolCalibrated);
            velnoriaOnMachine.States.Add(protocolRunningMachine);
            velnoriaOnMachine.States.Add(protocolSaving);
            velnoriaOnMachine.States.Add(protocolAborted);
            velnoriaOnMachine.States.Add(protocolSavingFailed);
            velnoriaOnMachine.States.Add(protocolRead);
            velnoriaOnMachine.States.Add(analysisSatusCheck);
            velnoriaOnMachine.States.Add(protocolSavingJunction);
            velnoriaOnMachine.States.Add(protocolCopying);
            velnoriaOnMachine.States.Add(protocolCopyingFailed);
            protocolLoadingMachine.States.Add(protocolLoadErrorJunction);
            protocolLoadingMachine.States.Add(readyProtocol);
            protocolLoadingMachine.States.Add(recoveryLoaded);
            protocolLoadingMachine.States.Add(templateLoaded);
            protocolLoadingMachine.States.Add(newRunLoaded);

            protocolRunningMachine.States.Add(readInstruction);
            protocolRunningMachine.States.Add(instructionJunction);
            protocolRunningMachine.States.Add(setTemperatureJunction);
            protocolRunningMachine.States.Add(readTemperatureJunction);
            protocolRunningMachine.States.Add(whichInstructionJunction);
            protocolRunningMachine.States.Add(setTemperatureInstruction);
            protocolRunningMachine.States.Add(waitInstruction);
            protocolRunningMachine.States.Add(readTemperatureInstruction);
            protocolRunningMachine.States.Add(captureInstruction);

            // The two end-of-run disengage states belong to ON, not to PROTOCOL_RUNNING. Reaching
            // them therefore leaves PROTOCOL_RUNNING and runs its exit actions, which stop the
            // wait timer and the thermocycler watchdog.
            velnoriaOnMachine.States.Add(disengagingAtEndOfProtocol);
            velnoriaOnMachine.States.Add(disengageOnProtocolAbort);

            // Any unhandled exception inside the VELNORIA machine is turned into MAJOR_ERROR and
            // follows the major-error paths below.
            velnoria.AddEventAction(UnhandledExceptionEvent.DefaultName, new TriggerEventAction(majorErrorEvent));

            // TURN_ON enters the boot sequence at PRE_BOOTING directly, because
            // BOOT_STARTUP_SEQUENCE is given no default transition. Trace: BootInitDone goes to
            // VERIFYING_POWER; PowerNotPresent waits for PowerPresentAck and then verifies again;
            // PowerPresent goes on to BOOTING.
            velnoria.Transitions.Add(new Transition(hardwareOff, preBooted, turnOnEvent));
            // ERROR or MAJOR_ERROR anywhere in the boot sequence forces a shutdown rather than
            // returning to OFF directly.
            velnoria.Transitions.Add(new Transition()
            {
                SourceNode = bootStartupMachine,
                DestinationNode = forceShuttingDown,
                Events = new List<Event>() { errorEvent, majorErrorEvent }
            });

            bootStartupMachine.Transitions.Add(new Transition(preBooted, verifyingPower, bootInitDone));
            bootStartupMachine.Transitions.Add(new Transition(verifyingPower, bootedUp, powerPresent));
            bootStartupMachine.Transitions.Add(new Transition(verifyingPower, waitingForPowerAck, powerNotPresent));
            bootStartupMachine.Transitions.Add(new Transition(waitingForPowerAck, verifyingPower, powerPresentAck));
            velnoria.Transitions.Add(new Transition(bootStartupMachine, forceShuttingDown, powerPresentCancel));
            // BOOT_DONE leaves BOOTING for ON, which starts in IDLE and, through ON's entry
            // action, starts the monitor.
            velnoria.Transitions.Add(new Transition()
            {
                SourceNode = bootedUp,
                DestinationNode = velnoriaOnMachine,
                Events = new List<Event>() { bootUpDone }
            });
            // The normal and the forced shutdown both end in OFF on ShutdownDone; only TURN_OFF
            // from ON takes the normal path.
            velnoria.Transitions.Add(new Transition(velnoriaOnMachine, shuttingDown, turnOffEvent));
            velnoria.Transitions.Add(new Transition(shuttingDown, hardwareOff, shutdownDone));
            velnoria.Transitions.Add(new Transition(velnoriaOnMachine, forceShuttingDown, majorErrorEvent));
            velnoria.Transitions.Add(new Transition(forceShuttingDown, hardwareOff, shutdownDone));

            // Default transitions give the initial child: VELNORIA starts in OFF and ON starts in
            // IDLE.
            velnoria.Transitions.Add(new Transition()
            {
                SourceNode = State.DefaultState,
                DestinationNode = hardwareOff
            });
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = State.DefaultState,
                DestinationNode = idle
            });
            // IDLE leaves only on EJECT. CHECKING_CHIP is handled in place by an event action that
            // calls CheckChip without changing state.
            velnoriaOnMachine.Transitions.Add(new Transition(idle, ejecting, ejectEvent));
            idle.AddEventAction(VelnoRiaEventNames.CheckingChip, new CommandAction(new DelegateCommand("Checking IFC presence", () => { bm.CheckChip(); })));
            // EJECT_DONE reaches EJECTED, where the chip insertion event decides the next path.
            velnoriaOnMachine.Transitions.Add(new Transition(ejecting, ejected, ejectDone));
            velnoriaOnMachine.Transitions.Add(new Transition(ejected, retracting, insertChipEventNoBarcode));
            velnoriaOnMachine.Transitions.Add(new Transition(retracting, idle, loadRunDone));
            // Guard trace: with BarcodeScannerRequired null or true and the scanner available, the
            // guard gives true. With Required false, or BarcodeScannerUnavailable true, it gives
            // false, and LOAD_CHIP then has no transition out of EJECTED. The action clears
            // SkipBarcodeScan so that BEFORE_BARCODE_SCAN_JUNCTION leads to the scan.
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = ejected,
                DestinationNode = detectingChip,
                Events = new List<Event>() { { insertChipEvent } },
                Condition = new DelegateCondition(() =>
                {
                    if (bm.BarcodeScannerRequired != null) // check whether a BarcodeScanner is required
                    {
                        if (!((bool)bm.BarcodeScannerRequired))
                        {
                                return false;
                        }
                    }
                    if (bm.BarcodeScannerUnavailable)
                    {
                        return false;
                    }
                    return true;
                }),
                TransitionActions = new List<Action>() { new CommandAction(new DelegateCommand("Do not skip scan", () => { bm.SkipBarcodeScan = false; })) }
            });
            ejected.AddEventAction(VelnoRiaEventNames.CheckingChip, new CommandAction(new DelegateCommand("Checking IFC presence", () => { bm.CheckChip(); })));
            // ValidateBarcode checks a barcode supplied with the insertion. BARCODE_INVALID
            // returns to EJECTED, and BARCODE_VALID moves on to chip detection with
            // SkipBarcodeScan set, so the physical scan is bypassed.
            velnoriaOnMachine.Transitions.Add(new Transition(ejected, processingBarcodeChip, insertChipWithBarcodeEvent));
            processingBarcodeChip.EntryActions.Add(new CommandAction(new DelegateCommand("Validate barcode", bm.ValidateBarcode)));
            velnoriaOnMachine.Transitions.Add(new Transition(processingBarcodeChip, ejected, barcodeInvalidEvent));
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = processingBarcodeChip,
                DestinationNode = detectingChip,
                Events = new List<Event>() { barcodeValidEvent },
                TransitionActions = new List<Action>() { new CommandAction(new DelegateCommand("Skip scan", () => { bm.SkipBarcodeScan = true; })) }
            });
            
            // NO_CHIP returns to EJECTED, where a new insertion event can be sent.
            velnoriaOnMachine.Transitions.Add(new Transition(detectingChip, ejected, noChipEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(detectingChip, beforeBarcodeScanJunction, chipDetectedEvent));
            // Only the guarded exit to RUN_LOADING reads SkipBarcodeScan. When that flag is false,
            // only the unguarded exit to BARCODE_LOADING applies.
            velnoriaOnMachine.Transitions.Add(new Transition(beforeBarcodeScanJunction, barcodeLoading));
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = beforeBarcodeScanJunction,
                DestinationNode = runLoading,
                Condition = new DelegateCondition(() => { return bm.SkipBarcodeScan; })
            });
            // Scan path: LOADING_BARCODE_DONE starts the scan, BARCODE_SCANNED reaches
            // BARCODE_JUNCTION and BARCODE_SCAN_FAILED goes to BARCODE_ERROR.
            velnoriaOnMachine.Transitions.Add(new Transition(barcodeLoading, barcodeScan, loadBarcodeDoneEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(barcodeScan, barcodeJunction, barcodeScanedEvent));
            // The guarded exit needs BarcodeMustMatch set and ChipBarcode different from
            // ScanBarcode. With BarcodeMustMatch false, any scan result leaves only the unguarded
            // exit to RUN_LOADING.
            velnoriaOnMachine.Transitions.Add(new Transition(barcodeJunction, runLoading));
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = barcodeJunction,
                DestinationNode = barcodeError,
                Condition = new DelegateCondition(() =>
                    {
                        return bm.BarcodeMustMatch && bm.ChipBarcode != bm.ScanBarcode;
                    })
            });
            // From BARCODE_ERROR, BARCODE_IGNORE loads the chip anyway, while EJECT goes through
            // EJECT_JUNCTION to EJECTING.
            velnoriaOnMachine.Transitions.Add(new Transition(barcodeScan, barcodeError, barcodeScanFailedEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(barcodeError, runLoading, barcodeIgnoreEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(barcodeError, ejectJunction, ejectEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(ejectJunction, ejecting));
            // Ejecting from READY_RUN calls LockLamp(false), undoing the lock set when the chip
            // reached READY_RUN. The GoIdle exit does the same on its way to IDLE.
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = readyRun,
                DestinationNode = ejectJunction,
                Events = new List<Event>() { ejectEvent },
                TransitionActions = new List<Action>() { new CommandAction(new DelegateCommand("Enable count-down", () => { bm.LockLamp(false); })) }

            });
            // Only the entry into READY_RUN from RUN_LOADING turns the lamp on and locks it. The
            // other paths into READY_RUN, such as after saving or after a failed engage, do not
            // run this action.
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = runLoading,
                DestinationNode = readyRun,
                Events = new List<Event>() { loadRunDone },
                TransitionActions = new List<Action>() { new CommandAction(new DelegateCommand("Turn Lamp On and disable count-down", () => { bm.SwitchLamp(true); bm.LockLamp(true); })) }
            });
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = readyRun,
                DestinationNode = idle,
                Events = new List<Event>() { goIdleEvent },
                TransitionActions = new List<Action>() { new CommandAction(new DelegateCommand("Enable count-down", () => { bm.LockLamp(false); })) }

            });
            // The engage command runs as a transition action, not as an entry action of
            // THERMOCYLER_ENGAGING, so it is sent only on this path from READY_RUN.
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = readyRun,
                DestinationNode = engaging,
                Events = new List<Event>() { engageCommandSent },
                TransitionActions = new List<Action>() { new CommandAction(new DelegateCommand("Engage Thermocyler", bm.EngageThermocyler)) }
            });
            // ThermocylerEngaged moves to READY_PROTOCOL inside PROTOCOL_LOADING.
            // CHIP_TAPE_DETECTED or ChipBadVacuum disengage again and return to READY_RUN without
            // starting a run.
            velnoriaOnMachine.Transitions.Add(new Transition(engaging, readyProtocol, engageCommandCompleted));
            velnoriaOnMachine.Transitions.Add(new Transition(engaging, disengagingAtEnd, engageCommandCompletedWithChipInstructions));
            velnoriaOnMachine.Transitions.Add(new Transition(engaging, disengagingAtEnd, engageCommandCompletedWithNoVacuum));
            // PROTOCOL_ABORT during loading, calibration, parsing, validation or instruction
            // execution leads to the abort disengage, then PROTOCOL_ABORTED_SAVING, then
            // PROTOCOL_SAVING_JUNCTION. An abort in WAIT_FOR_SYSTEM_READY is handled separately
            // and disengages without saving.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolLoadingMachine,
                    DestinationNode = disengageOnProtocolAbort,
                    Events = new List<Event>() { runAbortEvent },
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = protocolCalibrated,
                DestinationNode = disengageOnProtocolAbort,
                Events = new List<Event>() { runAbortEvent }
            });
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = protocolCalibrated,
                DestinationNode = disengageOnProtocolAbort,
                Events = new List<Event>() { runAbortEvent }
            });
            // PROTOCOL_INVALID during parsing returns to run selection through
            // PROTOCOL_ERROR_JUNCTION instead of disengaging.
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = protocolParsing,
                DestinationNode = protocolLoadErrorJunction,
                Events = new List<Event>() { protocolInvalidEvent }
            });
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = protocolParsing,
                DestinationNode = disengageOnProtocolAbort,
                Events = new List<Event>() { runAbortEvent }
            });
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = protocolValidating,
                DestinationNode = disengageOnProtocolAbort,
                Events = new List<Event>() { runAbortEvent }
            });
        
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = protocolRunningMachine,
                DestinationNode = disengageOnProtocolAbort,
                Events = new List<Event>() { runAbortEvent }
            });
            // ERROR inside PROTOCOL_RUNNING, for example from the thermocycler watchdog, ends the
            // run as a failure. SaveRecovery becomes true before entry, so PROTOCOL_SAVING later
            // calls SaveChipRun(true). The error LED is set and analysis is aborted; if the
            // analyzer is in ANALYSIS_ON, this sets AnalysisHadErrors and lets
            // ANALYSIS_STATUS_CHECK proceed.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolRunningMachine,
                    DestinationNode = disengagingAtEndOfProtocol,
                    Events = new List<Event>() { errorEvent },
                    TransitionActions = new List<Action>()
                    {
                        new CommandAction(new DelegateCommand("Set saverecovery to true", () => bm.SaveRecovery = true)),
                        new CommandAction(new DelegateCommand("Turn error LED on", bm.RunStatusError)),
                        new TriggerEventAction(VelnoRiaAnalysisEventNames.Abort),
                    }
                });
            // NO_INSTRUCTION is the normal end. With SaveRecovery false, PROTOCOL_SAVING calls
            // SaveChipRun(false), and with UseCache set the saving junction goes on to copy the
            // run from cache.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = readInstruction,
                    DestinationNode = disengagingAtEndOfProtocol,
                    Events = new List<Event>() { noMoreInstructionsEvent },
                    TransitionActions = new List<Action>() 
                    { 
                        new CommandAction(new DelegateCommand("Set saverecovery to false", () => bm.SaveRecovery = false)),
                    }
                });
            // INSTRUCTION_LOAD_ERROR disengages and returns to READY_RUN without saving and
            // without the analysis check.
            velnoriaOnMachine.Transitions.Add(new Transition(readInstruction, disengagingAtEnd, instructionLoadErrorEvent));
            // After the abort disengage, the aborted run is saved; ProtocolSaveDone then joins the
            // normal saving junction.
            velnoriaOnMachine.Transitions.Add(new Transition(disengageOnProtocolAbort, protocolAborted, disengageCommandCompleted));

            // The end-of-protocol disengage waits for the analysis, through ANALYSIS_STATUS_CHECK,
            // before saving.
            velnoriaOnMachine.Transitions.Add(new Transition(disengagingAtEndOfProtocol, analysisSatusCheck, disengageCommandCompleted));
                
            // SaveChipRun reads SaveRecovery at entry time, so a SaveRetry from
            // PROTOCOL_SAVING_FAILED saves again with the same flag.
            protocolSaving.EntryActions.Add(new CommandAction(new DelegateCommand("Saving Chip Run", () => { bm.SaveChipRun(bm.SaveRecovery); })));
            protocolAborted.EntryActions.Add(new CommandAction(new DelegateCommand("Saving Aborted Chip Run", () => { bm.SaveAbortedChipRun(); })));
            velnoriaOnMachine.Transitions.Add(new Transition(protocolSaving, protocolSavingJunction, protocolSavedEvent));
            // Moves on to PROTOCOL_SAVING once the ANALYSIS machine has set either flag. Otherwise
            // only the unguarded exit to ANALYSIS_WAITING_COMPLETION applies.
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = analysisSatusCheck,
                DestinationNode = protocolSaving,
                Condition = new DelegateCondition(() => analysisEnvironment.IsAnalysisCompleted || analysisEnvironment.AnalysisHadErrors)
            });
            velnoriaOnMachine.Transitions.Add(new Transition(analysisSatusCheck, protocolRead));
            // The waiting state is re-checked on each MONITOR_READ_DONE and on the analysis
            // SaveError, Error, Abort and Saved events. The event is named by string because the
            // monitor's TriggerEvent object is created later with the same name. Trace: analysis
            // raises Saved, its transition sets IsAnalysisCompleted, and the check leads to
            // PROTOCOL_SAVING; if the flag is not yet set, the next monitor read checks again.
            Transition analysisWaitingToStatusCheck = new Transition(protocolRead, analysisSatusCheck, "MONITOR_READ_DONE");
            analysisWaitingToStatusCheck.AddEvent(VelnoRiaAnalysisEventNames.SaveError);
            analysisWaitingToStatusCheck.AddEvent(VelnoRiaAnalysisEventNames.Error);
            analysisWaitingToStatusCheck.AddEvent(VelnoRiaAnalysisEventNames.Abort);
            analysisWaitingToStatusCheck.AddEvent(VelnoRiaAnalysisEventNames.Saved);
            velnoriaOnMachine.Transitions.Add(analysisWaitingToStatusCheck);
            // Analysis Abort is raised on entering validation, READY_PROTOCOL and both abort-style
            // disengages, so an analyzer still in ANALYSIS_ON goes to ANALYSIS_CLEANING. In
            // ANALYSIS_OFF or ANALYSIS_CLEANING the event has no transition.
            protocolValidating.EntryActions.Add(new TriggerEventAction(VelnoRiaAnalysisEventNames.Abort));
            readyProtocol.EntryActions.Add(new TriggerEventAction(VelnoRiaAnalysisEventNames.Abort));
            disengagingAtEnd.EntryActions.Add(new TriggerEventAction(VelnoRiaAnalysisEventNames.Abort));
            disengageOnProtocolAbort.EntryActions.Add(new TriggerEventAction(VelnoRiaAnalysisEventNames.Abort));

            // With UseCache set and SaveRecovery false, the run is copied from cache. Otherwise
            // only the unguarded exit added below applies, which goes straight to READY_RUN and
            // raises RunDone.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                   SourceNode = protocolSavingJunction,
                   DestinationNode = protocolCopying,
                   Condition = new DelegateCondition(() => bm.UseCache && !bm.SaveRecovery)
                });
            // Copy outcomes: success returns to READY_RUN and raises RunDone. Failure waits in
            // PROTOCOL_COPYING_FAILED, where CopyRetry re-enters PROTOCOL_COPYING and runs
            // MoveChipRunFromCache again, and CopyIgnoreFailed returns to READY_RUN without
            // RunDone.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolCopying,
                    DestinationNode = readyRun,
                    Events = new List<Event>() { copySuccessful},
                    TransitionActions = new List<Action>() { new TriggerEventAction(runFinishedEvent)}
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolCopying,
                    DestinationNode = protocolCopyingFailed,
                    Events = new List<Event>() { copyFailedEvent}
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolCopyingFailed,
                    DestinationNode = protocolCopying,
                    Events = new List<Event>() { copyRetryEvent}
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolCopyingFailed,
                    DestinationNode = readyRun,
                    Events = new List<Event>() { copyIgnoreFailed}
                });
            protocolCopying.EntryActions.Add(new CommandAction(new DelegateCommand("Copying Chip Run from Cache", () => { bm.MoveChipRunFromCache(); })));

            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolSavingJunction,
                    DestinationNode = readyRun,
                    TransitionActions = new List<Action>() { new TriggerEventAction(runFinishedEvent)}
                });
            // Save outcomes mirror the copy loop. ProtocolSaveError waits for SaveRetry, which
            // re-enters PROTOCOL_SAVING, or for SaveIgnoreFailed, which returns to READY_RUN
            // without RunDone and without the copy step.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolSaving,
                    DestinationNode = protocolSavingFailed,
                    Events = new List<Event>() { errorSavingEvent}
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolSavingFailed,
                    DestinationNode = protocolSaving,
                    Events = new List<Event>() { saveRetryEvent}
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolSavingFailed,
                    DestinationNode = readyRun,
                    Events = new List<Event>() { saveIgnoreFailed }
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                   SourceNode = protocolAborted,
                   DestinationNode = protocolSavingJunction,
                   Events = new List<Event>() { protocolSavedEvent }
                });
            // THERMOCYLER_DISENGAGING goes back to READY_RUN, so the chip stays loaded and a new
            // engage can be sent.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                   SourceNode = disengagingAtEnd,
                   DestinationNode = readyRun,
                   Events = new List<Event>() { disengageCommandCompleted }
                });
            // An automation protocol skips run selection and goes straight to validation.
            velnoriaOnMachine.Transitions.Add(new Transition(readyProtocol, protocolValidating, protocolLoadedEvent));
            // Manual selection from READY_PROTOCOL: each event picks recovery, template or new
            // run, and CancelRun from any of them returns to READY_PROTOCOL.
            protocolLoadingMachine.Transitions.Add(new Transition(readyProtocol, recoveryLoaded, recoveryLoadedEvent));
            protocolLoadingMachine.Transitions.Add(new Transition(readyProtocol, templateLoaded, templateLoadedEvent));
            protocolLoadingMachine.Transitions.Add(new Transition(readyProtocol, newRunLoaded, newRunLoadedEvent));

            // PROTOCOL_ERROR_JUNCTION returns to the selection state that matches the run
            // settings, and exactly one guard holds. With UseAutomationFile true it goes to
            // READY_PROTOCOL with a Chip Run Error activity. Otherwise, Recover true gives
            // RECOVERY_LOADED, Recover false with UseTemplate true gives TEMPLATE_LOADED, and both
            // false gives NEW_RUN_LOADED. ChipRunInformation is read only when UseAutomationFile
            // is false.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolLoadErrorJunction,
                    DestinationNode = recoveryLoaded,
                    Condition = new DelegateCondition(() => { return !bm.UseAutomationFile && bm.ChipRunInformation.Recover; })
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolLoadErrorJunction,
                    DestinationNode = templateLoaded,
                    Condition = new DelegateCondition(() => { return !bm.UseAutomationFile && !bm.ChipRunInformation.Recover && bm.ChipRunInformation.UseTemplate; })
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolLoadErrorJunction,
                    DestinationNode = newRunLoaded,
                    Condition = new DelegateCondition(() => { return !bm.UseAutomationFile && !bm.ChipRunInformation.Recover && !bm.ChipRunInformation.UseTemplate; })
                });
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = protocolLoadErrorJunction,
                    DestinationNode = readyProtocol,
                    Condition = new DelegateCondition(() => { return bm.UseAutomationFile; }),
                    TransitionActions = new List<Action>() { new CommandAction(new DelegateCommand("Set chip run error", () => { bm.CurrentActivity = "Chip Run Error"; })) }

                });

            protocolLoadingMachine.Transitions.Add(new Transition(recoveryLoaded, readyProtocol, cancelRunEvent));
            protocolLoadingMachine.Transitions.Add(new Transition(templateLoaded, readyProtocol, cancelRunEvent));
            protocolLoadingMachine.Transitions.Add(new Transition(newRunLoaded, readyProtocol, cancelRunEvent));
            // Each selection state starts validation on its own event: StartRecoveryRun,
            // CalibrationLoaded and PROTOCOL_LOADED respectively.
            velnoriaOnMachine.Transitions.Add(new Transition(recoveryLoaded, protocolValidating, startRecoveryEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(templateLoaded, protocolValidating, calibrationLoadedEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(newRunLoaded, protocolValidating, protocolLoadedInstructionsEvent));
            // Validation entry first closes and reopens the ChipRun log section, so a run retried
            // through PROTOCOL_ERROR_JUNCTION starts a fresh section, and then runs
            // ValidateProtocol. The analysis Abort added earlier is a further entry action of this
            // same state.
            protocolValidating.EntryActions.Add(new CommandAction(new DelegateCommand("Validating Protocol", () =>
                {
                    Logger.Log.ActiveLog.ExitActivationSection("ChipRun");
                    Logger.Log.ActiveLog.EnterActivationSection("ChipRun");
                })));
            protocolValidating.EntryActions.Add(new CommandAction(new DelegateCommand("Validating Protocol", () => { bm.ValidateProtocol(); })));
            // The two-hour system-ready watchdog starts only on the validated exit from
            // validation, so a protocol invalid or abort exit leaves it stopped. It is stopped on
            // entering calibration, on abort while waiting, and on leaving ON.
            velnoriaOnMachine.Transitions.Add(new Transition(protocolValidating, protocolLoadErrorJunction, protocolInvalidEvent));
            // Trace: after validation the check fails and WAIT_FOR_SYSTEM_READY polls. If neither
            // readiness nor SKIP_WAIT_FOR_SYSTEM_READY arrives within 7200000, the watchdog raises
            // MAJOR_ERROR.
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = protocolValidating,
                DestinationNode = systemReadyCheck,
                Events = new List<Event>() { protocolValidatedEvent },
                TransitionActions = new List<Action>() { new TriggerEventAction("Starting System Ready Timer", systemReadyTimerWatchdog, TimerTriggerEvents.Start) }
            });

            // Guard trace: with no CCDTemperature value it gives false. With the lamp OFF it
            // switches the lamp on but still gives false, since READY is required. With
            // IsCameraReady true and the lamp READY it gives true. Switching the lamp is a side
            // effect of evaluating the guard, so it can happen on each re-check.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                   SourceNode = systemReadyCheck,
                   DestinationNode = protocolCalibrated,
                   Condition = new DelegateCondition(() =>
                        {
                            UnitValue cameraTemperature = bm.MonitoredValues["CCDTemperature"].UnitValue;
                            if (cameraTemperature.Value == null)
                            {
                                return false;
                            }
                            LampStatus lampStatus = bm.GetLampStatus();
                            if (lampStatus == LampStatus.OFF)
                            {
                                bm.SwitchLamp(true);
                            }
                            return bm.IsCameraReady && lampStatus == LampStatus.READY;
                        })
                });
            // Fallback exit taken when the readiness guard fails.
            velnoriaOnMachine.Transitions.Add(new Transition(systemReadyCheck, waitForSystemReady));
            // Each entry raises SYSTEM_NOT_READY and resets the activity text. Each
            // MONITOR_READ_DONE re-enters through SYSTEM_READY_CHECK, so both actions run again on
            // every failed poll.
            waitForSystemReady.EntryActions.Add(new TriggerEventAction(systemNotReadyEvent));
            waitForSystemReady.EntryActions.Add(new CommandAction(new DelegateCommand("Update activity to waiting", () => { bm.CurrentActivity = "Waiting for Camera and Lamp to be ready"; })));
            velnoriaOnMachine.Transitions.Add(new Transition(waitForSystemReady, systemReadyCheck, "MONITOR_READ_DONE"));
            // An abort while waiting uses THERMOCYLER_DISENGAGING rather than the abort save path.
            // The activity becomes Chip Run Aborted and the chip returns to READY_RUN without
            // saving.
            velnoriaOnMachine.Transitions.Add(new Transition()
                {
                    SourceNode = waitForSystemReady,
                    DestinationNode = disengagingAtEnd,
                    Events = new List<Event>() { runAbortEvent},
                    TransitionActions = new List<Action>()
                    {
                        new TriggerEventAction("Stop System Ready Timer", systemReadyTimerWatchdog, TimerTriggerEvents.Stop),
                        new CommandAction(new DelegateCommand("Update activity to abort chip run.", () => { bm.CurrentActivity = "Chip Run Aborted"; })),
                    }
                });
            // SKIP_WAIT_FOR_SYSTEM_READY bypasses the readiness check and goes straight to
            // calibration.
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = waitForSystemReady,
                DestinationNode = protocolCalibrated,
                Events = new List<Event>() { skipWaitForSystemReadyEvent },
            });
            // Calibration entry raises SYSTEM_READY, stops the watchdog and then starts
            // CalibrateCapture. Any of the three calibration failure events sends the run back
            // through PROTOCOL_ERROR_JUNCTION.
            protocolCalibrated.EntryActions.Add(new TriggerEventAction(systemReadyEvent));
            protocolCalibrated.EntryActions.Add(new TriggerEventAction("Stop System Ready Timer", systemReadyTimerWatchdog, TimerTriggerEvents.Stop));
            protocolCalibrated.EntryActions.Add(new CommandAction(new DelegateCommand("Calibrating for Protocol", () => { bm.CalibrateCapture(); })));
            velnoriaOnMachine.Transitions.Add(new Transition(protocolCalibrated, protocolParsing, protocolCalibratedEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(protocolCalibrated, protocolLoadErrorJunction, autoExposureFailedEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(protocolCalibrated, protocolLoadErrorJunction, autoFocusFailedEvent));
            velnoriaOnMachine.Transitions.Add(new Transition(protocolCalibrated, protocolLoadErrorJunction, captureTimeFailedEvent));

            // Parsing runs ParseProtocol on entry. PROTOCOL_PARSED enters the instruction loop and
            // raises the analysis Start, which moves ANALYSIS from ANALYSIS_OFF to
            // ANALYSIS_CREATING.
            protocolParsing.EntryActions.Add(new CommandAction(new DelegateCommand("Parsing Protocol", () => { bm.ParseProtocol(); })));
            velnoriaOnMachine.Transitions.Add(new Transition()
            {
                SourceNode = protocolParsing,
                DestinationNode = readInstruction,
                Events = new List<Event>() { protocolParsedEvent },
                TransitionActions = new List<Action>() {new TriggerEventAction(VelnoRiaAnalysisEventNames.Start)}
            });

            // LoadNextInstruction sets CurrentInstruction. INSTRUCTION then dispatches on its
            // runtime type at instructionJunction, while NO_INSTRUCTION or INSTRUCTION_LOAD_ERROR
            // leave the loop.
            readInstruction.EntryActions.Add(new CommandAction(new DelegateCommand("Load Next Instruction", bm.LoadNextInstruction)));
            protocolRunningMachine.Transitions.Add(new Transition(readInstruction, instructionJunction, instructionsLoadedEvent));
            protocolRunningMachine.Transitions.Add(new Transition()
            {
                SourceNode = instructionJunction,
                DestinationNode = waitInstruction,
                Condition = new DelegateCondition(() => { return bm.CurrentInstruction is WaitInstruction; })
            });
            protocolRunningMachine.Transitions.Add(new Transition()
            {
                SourceNode = instructionJunction,
                DestinationNode = setTemperatureInstruction,
                Condition = new DelegateCondition(() => { return bm.CurrentInstruction is SetTemperatureInstruction; })
            });
            protocolRunningMachine.Transitions.Add(new Transition()
            {
                SourceNode = instructionJunction,
                DestinationNode = captureInstruction,
                Condition = new DelegateCondition(() => { return bm.CurrentInstruction is CaptureInstruction; })
            });
            // After a capture, the analysis NewShot event is raised so that an analyzer in
            // ANALYSIS_IDLE loads the new shot while the instruction loop goes on.
            protocolRunningMachine.Transitions.Add(new Transition()
            {
                SourceNode = captureInstruction,
                DestinationNode = whichInstructionJunction,
                Events = new List<Event>() { captureDoneEvent },
                TransitionActions = new List<Action>() { new TriggerEventAction(VelnoRiaAnalysisEventNames.NewShot) }
            });
            // Entry actions read CurrentInstruction at run time, so they act on whatever
            // LoadNextInstruction set last. For SET_TEMPERATURE_INSTRUCTION, the ramp rate is sent
            // before the temperature, in the order added.
            captureInstruction.EntryActions.Add(new CommandAction(new DelegateCommand("Capturing", () => { bm.Capture(bm.CurrentInstruction as CaptureInstruction); })));
            setTemperatureInstruction.EntryActions.Add(new CommandAction(new DelegateCommand("Setting Ramp Rate", () => { bm.SetRampRate(((SetTemperatureInstruction)bm.CurrentInstruction).RampRate); })));
            setTemperatureInstruction.EntryActions.Add(new CommandAction(new DelegateCommand("Setting Temperature", () => { bm.SetTemperature(((SetTemperatureInstruction)bm.CurrentInstruction).Temperature); })));
            // SET_TEMPERATURE_DONE reaches setTemperatureJunction. With the instruction's Wait
            // flag set, the guarded exit reads the temperature until the target is reached and
            // starts the thermocycler watchdog. Otherwise only the unguarded exit to the next
            // instruction applies.
            protocolRunningMachine.Transitions.Add(new Transition(setTemperatureInstruction, setTemperatureJunction, setTemperatureCommandSentEvent));
            Transition setJunctionToReadTemperatureInstruction = new Transition()
            {
                SourceNode = setTemperatureJunction,
                DestinationNode = readTemperatureInstruction,
                Condition = new DelegateCondition(() => { return ((SetTemperatureInstruction)bm.CurrentInstruction).Wait; })
            };
            protocolRunningMachine.Transitions.Add(setJunctionToReadTemperatureInstruction);
            protocolRunningMachine.Transitions.Add(new Transition()
                {
                   SourceNode = setTemperatureJunction,
                   DestinationNode = whichInstructionJunction
                });

            // Each entry calls ReadTemperatureWait and then ReadTemperature; looping back here
            // from readTemperatureJunction runs both again.
            readTemperatureInstruction.EntryActions.Add(new CommandAction(new DelegateCommand("Reading Temperature", () => { bm.ReadTemperatureWait(); bm.ReadTemperature(); })));
            protocolRunningMachine.Transitions.Add(new Transition(readTemperatureInstruction, readTemperatureJunction, readCommandSentEvent));
            Transition readJunctionToWhichInstructionJunction = new Transition()
            {
                SourceNode = readTemperatureJunction,
                DestinationNode = whichInstructionJunction,
            };
            protocolRunningMachine.Transitions.Add(readJunctionToWhichInstructionJunction);
            // Keeps reading while the difference exceeds TemperatureTolerance. Trace with target
            // 95 and tolerance 0.5: a reading of 93.2 gives 1.8, so the state is re-entered. A
            // reading of 94.8 gives 0.2, so the target is logged as reached and only the exit to
            // whichInstructionJunction applies, which stops the watchdog. A difference equal to
            // the tolerance counts as reached.
            protocolRunningMachine.Transitions.Add(new Transition()
            {
                SourceNode = readTemperatureJunction,
                DestinationNode = readTemperatureInstruction,
                Condition = new DelegateCondition(() =>
                    {
                        SetTemperatureInstruction setTemperatureInstruction = bm.CurrentInstruction as SetTemperatureInstruction;
                        bool continueReading = Math.Abs(setTemperatureInstruction.Temperature - bm.CurrentTemperature.Value) > bm.TemperatureTolerance;
                        if (!continueReading)
                        {
                            Logger.Log.Append("Target temperature reached", Logger.Log.FormatContent("Target", setTemperatureInstruction.Temperature));
                        }
                        return continueReading;
                    })
            });
            // Trace: a WaitTime of 30 sets DueTime to 30000 and logs Waiting for 30 seconds. The
            // timer start is queued as an event rather than run inline.
            waitInstruction.EntryActions.Add(new CommandAction(new DelegateCommand("Setting Timer", () => {
                waitTimer.DueTime = ((WaitInstruction)bm.CurrentInstruction).WaitTime * 1000;
                Logger.Log.Append("Waiting for " + (waitTimer.DueTime / 1000).ToString() + " seconds");
                QueueEvent(new TriggerEventArgs(waitTimer, TimerTriggerEvents.Start));
            })));
            // The timeout raises WAIT_DONE, which takes WAIT_INSTRUCTION to
            // whichInstructionJunction and from there unconditionally back to READ_INSTRUCTION.
            waitTimer.TimeoutActions.Add(new TriggerEventAction(waitDoneEvent));

            protocolRunningMachine.Transitions.Add(new Transition(waitInstruction, whichInstructionJunction, waitDoneEvent));
            protocolRunningMachine.Transitions.Add(new Transition(whichInstructionJunction, readInstruction));
            // Leaving PROTOCOL_RUNNING by any exit, whether abort, error, major error or normal
            // end, stops the wait timer and ends the VelnoRia log context. The thermocycler
            // watchdog stop is added to these same exit actions further down.
            protocolRunningMachine.ExitActions.Add(new TriggerEventAction("Triggering wait timer stop", waitTimer, TimerTriggerEvents.Stop));
            protocolRunningMachine.ExitActions.Add(new CommandAction(new DelegateCommand("Exiting log context", () => {
                Logger.Log.ActiveLog.GetContext("VelnoRia").End(3);
            })));

            #region Monitor
            // Monitor cycle: MONITOR_IDLE starts the 3000 timer, and MONITOR_TIMEOUT enters
            // MONITOR_READING, which calls bm.Monitor. MONITOR_READ_DONE returns to idle, calling
            // OnMonitorUpdated and restarting the timer through idle's entry. MONITOR_STOP from
            // either active state returns to MONITOR_OFF, which stops the timer.
            State monitor_idle = new State("MONITOR_IDLE");
            State monitor_reading = new State("MONITOR_READING");
            State monitor_off = new State("MONITOR_OFF");
            TriggerEvent monitorStartEvent = new TriggerEvent("MONITOR_START");
            TriggerEvent monitorStopEvent = new TriggerEvent("MONITOR_STOP");
            TriggerEvent monitorReadDoneEvent = new TriggerEvent("MONITOR_READ_DONE");
            TriggerEvent monitorTimeoutEvent = new TriggerEvent("MONITOR_TIMEOUT");
            monitorTimer.Name = "VELNORIA_MONITOR_TIMER";
            monitorTimer.DueTime = 3000;
            monitorTimer.TimeoutActions.Add(new TriggerEventAction(monitor, monitorTimeoutEvent));
            monitor_off.EntryActions.Add(new TriggerEventAction("Triggering monitor timer stop", monitorTimer, TimerTriggerEvents.Stop));
            monitor_idle.EntryActions.Add(new TriggerEventAction("Triggering monitor timer start", monitorTimer, TimerTriggerEvents.Start));

            monitor.Name = "VELNORIA_MONITOR";
            monitor.States.Add(monitor_off);
            monitor.States.Add(monitor_idle);
            monitor.States.Add(monitor_reading);
            // Registered with bm like the VELNORIA events; VELNORIA's two polling transitions use
            // the same MONITOR_READ_DONE name.
            bm.AddEvent(monitorReadDoneEvent);
            bm.AddEvent(monitorTimeoutEvent);
            bm.AddEvent(monitorStartEvent);
            bm.AddEvent(monitorStopEvent);

            monitor.Transitions.Add(new Transition(State.DefaultState, monitor_off));
            monitor.Transitions.Add(new Transition(monitor_off, monitor_idle, monitorStartEvent));
            monitor.Transitions.Add(new Transition(monitor_reading, monitor_off, monitorStopEvent));
            monitor.Transitions.Add(new Transition(monitor_idle, monitor_off, monitorStopEvent));
            monitor.Transitions.Add(new Transition(monitor_idle, monitor_reading, monitorTimeoutEvent));
            // OnMonitorUpdated runs as a transition action, so it fires once per completed read
            // and not when the monitor is stopped mid-read.
            monitor.Transitions.Add(new Transition()
            {
                SourceNode = monitor_reading,
                DestinationNode = monitor_idle,
                Events = new List<Event>() { monitorReadDoneEvent },
                TransitionActions = new List<Action>() { new EventAction(monitor, new EventHandler(bm.OnMonitorUpdated)) }
            });
            monitor_reading.EntryActions.Add(new CommandAction(new DelegateCommand("Reading Monitor Inputs", bm.Monitor)));
            // The monitor polls only while ON is active, because ON's entry sends MONITOR_START
            // and its exit sends MONITOR_STOP. The polling loops in WAIT_FOR_SYSTEM_READY and
            // ANALYSIS_WAITING_COMPLETION therefore depend on being inside ON.
            velnoriaOnMachine.EntryActions.Add(new TriggerEventAction("Triggering monitor start", monitor, monitorStartEvent));
            velnoriaOnMachine.ExitActions.Add(new TriggerEventAction("Triggering monitor stop", monitor, monitorStopEvent));
            velnoriaOnMachine.ExitActions.Add(new TriggerEventAction("Triggering System Ready Timer stop", systemReadyTimerWatchdog, TimerTriggerEvents.Stop));
            #endregion

            #region Thermocyler watchdog
            // 300000 is five minutes, matching the logged message. On timeout, LastError is set
            // and ERROR is raised; inside PROTOCOL_RUNNING that ERROR ends the run with
            // SaveRecovery true.
            setTemperatureTimerWatchdog.Name = "SET_TEMPERATURE_WATCHDOG_TIMER";
            setTemperatureTimerWatchdog.DueTime = 300000;
            setTemperatureTimerWatchdog.TimeoutActions.Add(new CommandAction(new DelegateCommand("Set thermocycler error",
                                                        () =>
                                                        {
                                                            Logger.Log.AppendError("Thermocycler was unable to reach temperature in less than five minute");
                                                            bm.LastError = "Thermocycler was unable to reach temperature in less than five minute";
                                                        })));
            setTemperatureTimerWatchdog.TimeoutActions.Add(new TriggerEventAction(errorEvent));
            // The watchdog runs only while waiting for a temperature. It starts on the Wait exit
            // of setTemperatureJunction and stops once the target is reached or PROTOCOL_RUNNING
            // is left.
            setJunctionToReadTemperatureInstruction.TransitionActions.Add(new TriggerEventAction("Triggering Thermocyler watchdog timer start", setTemperatureTimerWatchdog, TimerTriggerEvents.Start));
            readJunctionToWhichInstructionJunction.TransitionActions.Add(new TriggerEventAction("Triggering Thermocyler watchdog timer stop", setTemperatureTimerWatchdog, TimerTriggerEvents.Stop));
            protocolRunningMachine.ExitActions.Add(new TriggerEventAction("Triggering Thermocyler watchdog timer stop", setTemperatureTimerWatchdog, TimerTriggerEvents.Stop));
            #endregion
            
            #region SystemReady watchdog
            // 7200000 is two hours. Its timeout raises MAJOR_ERROR, which, while ON is active, for
            // example still in WAIT_FOR_SYSTEM_READY, leads to FORCE_SHUTTING_DOWN.
            systemReadyTimerWatchdog.Name = "WAIT_FOR_SYSTEM_READY_WATCHDOG_TIMER";
            systemReadyTimerWatchdog.DueTime = 7200000;
            systemReadyTimerWatchdog.TimeoutActions.Add(new TriggerEventAction(majorErrorEvent));
            #endregion
            
            // MAJOR_ERROR during the end-of-protocol disengage or the instruction loop calls
            // SaveChipRun(true) before shutting down. During ANALYSIS_WAITING_COMPLETION it calls
            // SaveChipRun(false). Either save outcome, done or error, ends in FORCE_SHUTTING_DOWN.
            velnoria.Transitions.Add(new Transition(disengagingAtEndOfProtocol, protocolSavingMajorError, majorErrorEvent));
            velnoria.Transitions.Add(new Transition(protocolRunningMachine, protocolSavingMajorError, majorErrorEvent));

            velnoria.Transitions.Add(new Transition(protocolSavingMajorError, forceShuttingDown, protocolSavedEvent));
            velnoria.Transitions.Add(new Transition(protocolSavingMajorError, forceShuttingDown, errorSavingEvent));
            protocolSavingMajorError.EntryActions.Add(new CommandAction(new DelegateCommand("Saving Chip Run on Major Error", () => { bm.SaveChipRun(true); })));
            velnoria.Transitions.Add(new Transition(protocolRead, protocolSavingMajorErrorNoRecover, majorErrorEvent));
            velnoria.Transitions.Add(new Transition(protocolSavingMajorErrorNoRecover, forceShuttingDown, protocolSavedEvent));
            velnoria.Transitions.Add(new Transition(protocolSavingMajorErrorNoRecover, forceShuttingDown, errorSavingEvent));
            protocolSavingMajorErrorNoRecover.EntryActions.Add(new CommandAction(new DelegateCommand("Saving Chip Run on Major Error No Recover", () => { bm.SaveChipRun(false); })));

            // Registers the timers, the monitor and VELNORIA with the executor; ANALYSIS is added
            // in BuildAnalysis.
            StateMachines.Add(systemReadyTimerWatchdog);
            StateMachines.Add(setTemperatureTimerWatchdog);
            StateMachines.Add(monitorTimer);
            StateMachines.Add(waitTimer);
            StateMachines.Add(monitor);
            StateMachines.Add(velnoria);

            // Analysis is built last because its entry actions read bm and analysisEnvironment, both of which are
            // already set up at this point.
            BuildAnalysis();
        }

        /// <summary>
        /// Created in the constructor and exposed through VelnoRiaMachine, MonitorMachine and
        /// Analysis.
        /// </summary>
        private StateMachine velnoria;
        private StateMachine monitor;
        private StateMachine analysis;
        /// <summary>
        /// Builds the ANALYSIS machine on analysisEnvironment. Start creates an analyzer, each
        /// NewShot loads and processes shots until NoMoreShots returns it to idle, and Finish saves
        /// the results. Abort or Error from anywhere in ANALYSIS_ON goes to cleaning. Every way out
        /// of ANALYSIS_ON sets IsAnalysisCompleted and AnalysisHadErrors so that exactly one of
        /// them is true, which is what VELNORIA's ANALYSIS_STATUS_CHECK waits for.
        /// </summary>
        private void BuildAnalysis()
        {
            State analysisOff = new State("ANALYSIS_OFF");
            State analysisCreating = new State("ANALYSIS_CREATING");
            StateMachine analysisOnMachine = new StateMachine();
            analysisOnMachine.Name = "ANALYSIS_ON";
            State analysisIdle = new State("ANALYSIS_IDLE");
            State analysisLoadingNextShot = new State("ANALYSIS_LOADING_NEXT_SHOT");
            State analysisProcessingNextShot = new State("ANALYSIS_PROCESSING_SHOT");
            State analysisSaving = new State("ANALYSIS_SAVING");
            State analysisCleaning = new State("ANALYSIS_CLEANING");

            // ANALYSIS_ON is given no default transition; it is entered only at ANALYSIS_CREATING,
            // through Start from ANALYSIS_OFF.
            analysis.States.Add(analysisOff);
            analysis.States.Add(analysisOnMachine);
            analysis.States.Add(analysisCleaning);

            analysisOnMachine.States.Add(analysisCreating);
            analysisOnMachine.States.Add(analysisSaving);
            analysisOnMachine.States.Add(analysisIdle);
            analysisOnMachine.States.Add(analysisLoadingNextShot);
            analysisOnMachine.States.Add(analysisProcessingNextShot);

            // Registered before its transitions exist; the graph is filled in afterwards through
            // these same node objects.
            StateMachines.Add(analysis);

            TriggerEvent startEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.Start);
            TriggerEvent errorEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.Error);
            TriggerEvent abortEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.Abort);
            TriggerEvent readyEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.Ready);
            TriggerEvent stopEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.Stopped);
            TriggerEvent newShotEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.NewShot);
            TriggerEvent noMoreShotsEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.NoMoreShots);
            TriggerEvent moreShotsEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.MoreShots);
            TriggerEvent processedEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.Processed);
            TriggerEvent finishEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.Finish);
            TriggerEvent savedEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.Saved);
            TriggerEvent saveErrorEvent = new TriggerEvent(VelnoRiaAnalysisEventNames.SaveError);
            // The analysis events are registered with analysisEnvironment, while VELNORIA raises
            // Start, NewShot and Abort by name.
            analysisEnvironment.AddEvent(startEvent);
            analysisEnvironment.AddEvent(errorEvent);
            analysisEnvironment.AddEvent(abortEvent);
            analysisEnvironment.AddEvent(readyEvent);
            analysisEnvironment.AddEvent(stopEvent);
            analysisEnvironment.AddEvent(newShotEvent);
            analysisEnvironment.AddEvent(noMoreShotsEvent);
            analysisEnvironment.AddEvent(moreShotsEvent);
            analysisEnvironment.AddEvent(processedEvent);
            analysisEnvironment.AddEvent(finishEvent);
            analysisEnvironment.AddEvent(savedEvent);
            analysisEnvironment.AddEvent(saveErrorEvent);

            Transition defaultToAnalysisOff = new Transition(State.DefaultState, analysisOff);
            analysis.Transitions.Add(defaultToAnalysisOff);
            analysis.Transitions.Add(new Transition(analysisOff, analysisCreating, startEvent));
            // Abort and Error leave from any ANALYSIS_ON sub-state and mark the analysis as
            // failed, with IsAnalysisCompleted false and AnalysisHadErrors true.
            Transition analysisOnToAnalysisCleaningAbort = new Transition(analysisOnMachine, analysisCleaning, abortEvent);
            analysisOnToAnalysisCleaningAbort.TransitionActions.Add(new CommandAction(analysisEnvironment, new DelegateCommand("Setting analysis error flag to true (due to abort)", () => { analysisEnvironment.IsAnalysisCompleted = false; analysisEnvironment.AnalysisHadErrors = true; })));
            analysis.Transitions.Add(analysisOnToAnalysisCleaningAbort);
            Transition analysisOnToAnalysisCleaningError = new Transition(analysisOnMachine, analysisCleaning, errorEvent);
            analysisOnToAnalysisCleaningError.TransitionActions.Add(new CommandAction(analysisEnvironment, new DelegateCommand("Setting analysis error flag to true", () => { analysisEnvironment.IsAnalysisCompleted = false; analysisEnvironment.AnalysisHadErrors = true; })));
            analysis.Transitions.Add(analysisOnToAnalysisCleaningError);
            // Stopped returns from cleaning to ANALYSIS_OFF. Start is accepted only there, so a
            // new analysis needs the previous one to have stopped.
            analysis.Transitions.Add(new Transition(analysisCleaning, analysisOff, stopEvent));

            // Shot-loop trace: Ready leads to ANALYSIS_IDLE and NewShot loads a shot. MoreShots
            // processes it and Processed loads again. NoMoreShots returns to ANALYSIS_IDLE to wait
            // for the next capture, while Finish moves to ANALYSIS_SAVING.
            analysisOnMachine.Transitions.Add(new Transition(analysisCreating, analysisIdle, readyEvent));
            analysisOnMachine.Transitions.Add(new Transition(analysisIdle, analysisLoadingNextShot, newShotEvent));
            analysisOnMachine.Transitions.Add(new Transition(analysisLoadingNextShot, analysisProcessingNextShot, moreShotsEvent));
            analysisOnMachine.Transitions.Add(new Transition(analysisProcessingNextShot, analysisLoadingNextShot, processedEvent));
            analysisOnMachine.Transitions.Add(new Transition(analysisLoadingNextShot, analysisIdle, noMoreShotsEvent));
            analysisOnMachine.Transitions.Add(new Transition(analysisLoadingNextShot, analysisSaving, finishEvent));
            // Saved marks success, with IsAnalysisCompleted true and AnalysisHadErrors false, and
            // SaveError marks failure. Both go to cleaning, where DestroyAnalyzer runs.
            Transition analysisSavingToAnalysisCleaningFinished = new Transition(analysisSaving, analysisCleaning, savedEvent);
            analysisSavingToAnalysisCleaningFinished.TransitionActions.Add(new CommandAction(analysisEnvironment, new DelegateCommand("Setting analysis completed flag to true", () => { analysisEnvironment.IsAnalysisCompleted = true; analysisEnvironment.AnalysisHadErrors = false; })));
            analysis.Transitions.Add(analysisSavingToAnalysisCleaningFinished);
            Transition analysisSavingToAnalysisCleaningError = new Transition(analysisSaving, analysisCleaning, saveErrorEvent);
            analysisSavingToAnalysisCleaningError.TransitionActions.Add(new CommandAction(analysisEnvironment, new DelegateCommand("Setting analysis error flag to true", () => { analysisEnvironment.IsAnalysisCompleted = false; analysisEnvironment.AnalysisHadErrors = true; })));
            analysis.Transitions.Add(analysisSavingToAnalysisCleaningError);

            // Runs before CreateAnalyzer, the next entry action, so the analyzer sees the path,
            // shot count and flags. Trace: instructions SetTemperature, Capture, Wait, Capture
            // give NumberOfShots 2. The run file goes under CachePath when
            // ChipRunInformation.UseCache is set, otherwise under ParsedPath. Both flags are
            // cleared for the new run, and IsResuming follows ChipRunInformation.Recover.
            analysisCreating.EntryActions.Add(new CommandAction(bm, new DelegateCommand("Initializing Analyzer Settings", () =>
                {
                    analysisEnvironment.ChipRun = bm.CurrentChipRun;
                    if (bm.ChipRunInformation.UseCache)
                    {
                        analysisEnvironment.ChipRunPath = Path.Combine(bm.ChipRunInformation.CachePath, Pelmemex.VelnoRia.Common.DATA_FILE_PATH.ChipRunFileNameWithoutPath);
                    }
                    else
                    {
                        analysisEnvironment.ChipRunPath = Path.Combine(bm.ChipRunInformation.ParsedPath, Pelmemex.VelnoRia.Common.DATA_FILE_PATH.ChipRunFileNameWithoutPath);
                    }
                    Logger.Log.Append("Analyzer chip path set to " + analysisEnvironment.ChipRunPath);
                    int nrOfShots = 0;
                    foreach (VelnoRiaInstruction instruction in bm.Instructions)
                    {
                        if (instruction is CaptureInstruction)
                        {
                            nrOfShots++;
                        }
                    }
                    analysisEnvironment.NumberOfShots = nrOfShots;
                    analysisEnvironment.IsAnalysisCompleted = false;
                    analysisEnvironment.AnalysisHadErrors = false;
                    analysisEnvironment.IsResuming = bm.ChipRunInformation.Recover;
                    Logger.Log.Append("Analyzer number of shots set to " + nrOfShots.ToString());
                })));
            analysisCreating.EntryActions.Add(new CommandAction(bm, new DelegateCommand("Creating Analyzer", analysisEnvironment.CreateAnalyzer)));
            // The shot actions only call the environment; the machine moves on only when
            // MoreShots, NoMoreShots, Finish or Processed arrives.
            analysisLoadingNextShot.EntryActions.Add(new CommandAction(analysisEnvironment, new DelegateCommand("Loading next shot into analyzer", () => { analysisEnvironment.LoadNextShot(); })));
            analysisProcessingNextShot.EntryActions.Add(new CommandAction(analysisEnvironment, new DelegateCommand("Procesisng shots", () => { analysisEnvironment.ProcessShots(); })));
            analysisSaving.EntryActions.Add(new CommandAction(analysisEnvironment, new DelegateCommand("Saving analysis results", () => {analysisEnvironment.Save(); })));
            // Cleaning destroys the analyzer on entry, whether it was reached by success, save
            // error, error or abort.
            analysisCleaning.EntryActions.Add(new CommandAction(analysisEnvironment, new DelegateCommand("Cleaning analyzer", () => { analysisEnvironment.DestroyAnalyzer(); } )));
        }
    }
}

/*
 * Builds the hierarchical GUI state machine for the instrument application and wires every state,
 * event, transition and action in the constructor. The flow runs from splash and power checks,
 * through slave mode and the new-run and resume wizards, to the running chip run, saving, copying,
 * shutdown and exit. At run time each action either calls the automation adapter (Execute, Get,
 * Set, Lock, Release) or updates forms through the shared GUIEnvironment. GUIEnvironment also
 * holds the run being edited (ChipRunInformation, barcode, chip definition, IsResuming), which
 * later actions read back. Helper methods load or resume projects, copy a loaded template and
 * decide whether slave mode may be left.
 */
using System;
using System.Diagnostics;
using VelnoRiaDataCollection.Properties;
using Pelmemex.VelnoRia.Common;
using System.Threading;
using Automation;
using StateMachine;
using Pelmemex.VelnoRia.DataModel;

namespace VelnoRiaDataCollection
{
    ///<summary>	
    ///</summary>
    public class GUIExecutor : AsynchronousExecutor
    {
        /// <summary>
        /// Adapter to the instrument. Every device command, property read and write, and the Lock
        /// and Release pair used around slave mode goes through it. Its runtime type decides
        /// between local and remote behaviour in several places, for example TURN_OFF versus
        /// TRY_GO_IDLE on shutdown.
        /// </summary>
        private IAutomationAdapter velnoria;
        public IAutomationAdapter VelnoRiaServer { get { return velnoria; } }

        /// <summary>
        /// Holds the forms and the run being edited. Actions write the barcode, chip definition,
        /// ChipRunInformation and IsResuming here so that later states and the wizard pages can
        /// read them.
        /// </summary>
        private GUIEnvironment guiEnvironment;
        /// <summary>
        /// True only when the adapter is a GUILocalClient. Slave mode can only be entered in that
        /// case, because the SlaveOn transition's condition makes the same test.
        /// </summary>
        public bool IsLocal { get { return velnoria is GUILocalClient; } }
        public GUIEnvironment GUIEnvironment { get { return guiEnvironment; } }

        /// <summary>
        /// Root machine named APP_GUI. It owns boot, the shutdown state, the main flow and the
        /// closed state, and it is the only machine added to the executor's StateMachines.
        /// </summary>
        private StateMachine.StateMachine gui;
        public StateMachine.StateMachine Gui { get { return gui; } }

        /// <summary>
        /// Building the graph issues no device commands: every adapter call sits inside an action
        /// or a condition. The order is to create the states, nest them into their machines, then
        /// add events, transitions and actions. The adapter passed in is kept for the executor's
        /// lifetime and is dereferenced by almost every action, so it must not be null.
        /// </summary>
        public GUIExecutor(IAutomationAdapter velnoria)
            : base()
        {
            #region Define variables, states & transitions

            this.velnoria = velnoria;
            guiEnvironment = new GUIEnvironment(this);
            // Registers the GUI environment as the executor's environment. The trigger events
            // created below are added to this same object.
            this.Environment = guiEnvironment;

            // Boot sub-machine. splashStart and verifyPowerMessage are its only states, so its
            // entry, event and exit actions cover the whole splash period whichever of the two is
            // current.
            StateMachine.StateMachine boot = new StateMachine.StateMachine { Name = "STARTUP" };
            State splashStart = new State("SPLASH_START");
            State verifyPowerMessage = new State("VERIFY_POWER_MESSAGE");
            State shutdownStart = new State("SPLASH_SHUTDOWN");

            // mainFlow holds the wizard plus the states outside it: slave mode, the no-network
            // message, and the running, ending, saving and copying states. Transitions between
            // wizard pages and runningPage are therefore registered on mainFlow.
            StateMachine.StateMachine mainFlow = new StateMachine.StateMachine { Name = "APP_RUNNING" };
            StateMachine.StateMachine wizard = new StateMachine.StateMachine { Name = "WIZARD_RUNNING" };
            State serverActivated = new State("SERVER_ACTIVATED");
            State noNetworkMessage = new State("NO_NETWORK_MESSAGE");
            // Junctions have no trigger event; the transitions leaving them are guarded by
            // conditions. This one splits SlaveOn into slave mode or a no-network message.
            TransitionJunction startServerJunction = new TransitionJunction { Name = "START_SERVER_JUNCTION" };

            State startPage = new State("START_PAGE");
            State startPageEjected = new State("START_PAGE_EJECTED");
            State startPageEjecting = new State("START_PAGE_EJECTING");
            State startPageRetracting = new State("START_PAGE_RETRACTING");

            State chipEjecting = new State("CHIP_EJECTING");
            State chipLoaded = new State("CHIP_LOADED");
            // Checks after loading whether the chip's definition was found. Selecting a definition
            // later loops back here so the check is made again.
            TransitionJunction chipLoadedJunction = new TransitionJunction { Name = "CHIP_LOADED_JUNCTION" };
            State chipLoadedNoDefinition = new State("CHIP_LOADED_NO_CHIP_DEFINITION");
            State chipLoading = new State("CHIP_LOADING");
            State afterChipLoading = new State("AFTER_RUN_CHIP_LOADING");
            State afterChipEjecting = new State("AFTER_RUN_CHIP_EJECTING");
            State noChipMessage = new State("NO_CHIP_MESSAGE");
            State invalidBarcodeMessage = new State("INVALID_BARCODE_MESSAGE");
            State barcodeReadTimedOut = new State("SCAN_BARCODE_FAILED_MESSAGE");
            State chipLoadingFailed = new State("CHIP_LOADING_FAILED_MESSAGE");
            State trayOut = new State("TRAY_OUT");
            // Second junction, reached on next from chipLoaded. It picks between the project page
            // and the resume path.
            TransitionJunction chipLoadedJunctionFinal = new TransitionJunction { Name = "CHIP_LOADED_JUNCTION" };

            State projectPage = new State("PROJECT_PAGE");
            State projectLoading = new State("PROJECT_LOADING");
            State resumeProjectLoading = new State("RESUME_PROJECT_LOADING");
            State resumeProjectLoadingError = new State("RESUME_PROJECT_LOADING_ERROR");
            State projectLoadingError = new State("PROJECT_LOADING_ERROR");
            State applicationPage = new State("APPLICATION_PAGE");
            State protocolPage = new State("PROTOCOL_PAGE");

            State chipRunPage = new State("CHIPRUN_PAGE");
            State chipRunCalibrationError = new State("CHIP_RUN_CALIBRATION_ERROR");
            State chipRunProtocolError = new State("CHIP_RUN_PROTOCOL_ERROR");
            State finishRunPage = new State("FINISH_RUN_PAGE");
            State removeChipPage = new State("REMOVE_CHIP_PAGE");
            State runningPage = new State("CHIPRUN_RUNNING_PAGE");
            State abortingRun = new State("ABORTING_RUN");
            State endingRun = new State("ENDING_RUN");
            State endingRunWitherror = new State("ENDING_RUN_ERROR");
            State savingRun = new State("SAVING_RUN");
            // After saving, this junction leads either straight to the finish page or first
            // through copying from the cache.
            TransitionJunction savingRunJunction = new TransitionJunction { Name = "SAVING_RUN_JUNCTION" };
            State savingRunFailed = new State("SAVING_RUN_FAILED");
            State copyingRun = new State("COPYING_RUN");
            State copyingRunFailed = new State("COPYING_RUN_FAILED");
            State invalidProtocolMessage = new State("INVALID_PROTOCOL_MESSAGE");

            State appClosed = new State("APP_CLOSED");

            #region Wizard
            // Wizard states: start page variants, chip eject and load handling, project,
            // application and protocol pages, and the pages around a run. runningPage and the
            // post-run ending and saving states are not in this list.
            wizard.States.Add(startPage);
            wizard.States.Add(startPageEjected);
            wizard.States.Add(startPageEjecting);
            wizard.States.Add(startPageRetracting);

            wizard.States.Add(chipEjecting);
            wizard.States.Add(chipLoaded);
            wizard.States.Add(chipLoadedJunction);
            wizard.States.Add(chipLoadedNoDefinition);
            wizard.States.Add(chipLoading);
            wizard.States.Add(afterChipLoading);
            wizard.States.Add(afterChipEjecting);
            wizard.States.Add(noChipMessage);
            wizard.States.Add(invalidBarcodeMessage);
            wizard.States.Add(barcodeReadTimedOut);
            wizard.States.Add(chipLoadingFailed);
            wizard.States.Add(trayOut);
            wizard.States.Add(chipLoadedJunctionFinal);

            wizard.States.Add(projectPage);
            wizard.States.Add(projectLoading);
            wizard.States.Add(resumeProjectLoading);
            wizard.States.Add(resumeProjectLoadingError);
            wizard.States.Add(projectLoadingError);
            wizard.States.Add(applicationPage);
            wizard.States.Add(protocolPage);

            wizard.States.Add(chipRunPage);
            wizard.States.Add(chipRunCalibrationError);
            wizard.States.Add(chipRunProtocolError);
            wizard.States.Add(finishRunPage);
            wizard.States.Add(removeChipPage);
            wizard.States.Add(invalidProtocolMessage);
            #endregion 

            #region Main Flow
            // The wizard is itself a state of mainFlow. A gui-level transition such as boot to
            // startPage therefore crosses two levels of nesting.
            mainFlow.States.Add(wizard);
            mainFlow.States.Add(serverActivated);
            mainFlow.States.Add(startServerJunction);
            mainFlow.States.Add(noNetworkMessage);
            mainFlow.States.Add(runningPage);
            mainFlow.States.Add(abortingRun);
            mainFlow.States.Add(endingRun);
            mainFlow.States.Add(endingRunWitherror);
            mainFlow.States.Add(savingRun);
            mainFlow.States.Add(savingRunJunction);
            mainFlow.States.Add(savingRunFailed);
            mainFlow.States.Add(copyingRun);
            mainFlow.States.Add(copyingRunFailed);
            #endregion

            boot.States.Add(splashStart);
            boot.States.Add(verifyPowerMessage);

            // APP_GUI is the top machine, holding boot, shutdown, main flow and closed.
            // Transitions that must leave any nested state, such as the error, exit and major
            // error paths, are registered here.
            gui = new StateMachine.StateMachine { Name = "APP_GUI" };
            gui.States.Add(boot);
            gui.States.Add(shutdownStart);
            gui.States.Add(mainFlow);
            gui.States.Add(appClosed);

            // Only gui is added to the executor; the nested machines are reached through it.
            this.StateMachines.Add(gui);

            //events
            TriggerEvent next = new TriggerEvent(GUIEventNames.NextStep);
            TriggerEvent previous = new TriggerEvent(GUIEventNames.PreviousStep);
            TriggerEvent load = new TriggerEvent("LOAD");
            TriggerEvent loadWithBarcode = new TriggerEvent("LOAD_WITH_BARCODE");
            TriggerEvent chipDefinitionSelected = new TriggerEvent("CHIP_DEFINITION_SELECTED");
            TriggerEvent eject = new TriggerEvent("EJECT");
            TriggerEvent newRun = new TriggerEvent(GUIEventNames.NewRun);
            TriggerEvent moreRun = new TriggerEvent("MORE_RUN");
            TriggerEvent noMoreRun = new TriggerEvent("NO_MORE_RUN");
            TriggerEvent resumeRun = new TriggerEvent(GUIEventNames.ResumeRun);
            TriggerEvent startRun = new TriggerEvent("START_RUN");
            TriggerEvent finishRun = new TriggerEvent("FINISH_RUN");
            TriggerEvent finishRunKeepInside = new TriggerEvent("FINISH_RUN_KEEP_INSIDE");
            TriggerEvent abortRun = new TriggerEvent("ABORT_RUN");
            TriggerEvent exit = new TriggerEvent(GUIEventNames.Exit);
            TriggerEvent slaveOn = new TriggerEvent(GUIEventNames.SlaveOn);
            TriggerEvent slaveOff = new TriggerEvent(GUIEventNames.SlaveOff);
            TriggerEvent messageAck = new TriggerEvent(GUIEventNames.MessageAck);
            TriggerEvent messageIgnore = new TriggerEvent(GUIEventNames.MessageIgnore);
            TriggerEvent messageCloseAck = new TriggerEvent(GUIEventNames.MessageCloseAck);

            // Registers the trigger events created above with the environment. Device-originated
            // events that later transitions use, from VelnoRiaEventNames or literals such as
            // READY_FOR_RUN, are passed as name strings and are not added here.
            guiEnvironment.AddEvent(next);
            guiEnvironment.AddEvent(previous);
            guiEnvironment.AddEvent(load);
            guiEnvironment.AddEvent(loadWithBarcode);
            guiEnvironment.AddEvent(chipDefinitionSelected);
            guiEnvironment.AddEvent(eject);
            guiEnvironment.AddEvent(newRun);
            guiEnvironment.AddEvent(moreRun);
            guiEnvironment.AddEvent(noMoreRun);
            guiEnvironment.AddEvent(resumeRun);
            guiEnvironment.AddEvent(startRun);
            guiEnvironment.AddEvent(finishRun);
            guiEnvironment.AddEvent(finishRunKeepInside);
            guiEnvironment.AddEvent(abortRun);
            guiEnvironment.AddEvent(exit);
            guiEnvironment.AddEvent(slaveOn);
            guiEnvironment.AddEvent(slaveOff);
            guiEnvironment.AddEvent(messageAck);
            guiEnvironment.AddEvent(messageIgnore);

            //transitions
            gui.Transitions.Add(new Transition(State.DefaultState, splashStart));
            #endregion

            #region Splash
            // These actions belong to the composite boot machine rather than to splashStart, so
            // they cover the whole splash period. Returning to splashStart from the power message
            // stays inside boot.
            boot.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show start splash window",
                        () =>
                        {
                            guiEnvironment.SplashForm.ShowPowerMessage(false);
                            guiEnvironment.ShowSplash();
                            guiEnvironment.ShutdownForm.ErrorVisibility = false;
                            // IS_OFF must come back as a boxed bool, because the direct cast
                            // throws on null or on any other type. When the device is off it is
                            // turned on. When it is already on, READY_FOR_EJECT is queued at once,
                            // so the gui-level transition from boot to startPage can fire without
                            // waiting.
                            if ((bool)velnoria.Get("IS_OFF"))
                            {
                                velnoria.Execute("TURN_ON", null);
                            }
                            else
                            {
                                QueueEvent("READY_FOR_EJECT");
                            }
                            guiEnvironment.SplashForm.UpdateMessage("Starting Velnoria...");
                        }
                    )
                )
            );

            // At boot, ACTIVITY_UPDATED only relays ACTIVITY to the splash. mainFlow registers its
            // own handler for the same event name that builds a fuller status line.
            boot.AddEventAction("ACTIVITY_UPDATED",
                new CommandAction(
                    new DelegateCommand("Update booting activity",
                        () =>
                        {
                            string activity = velnoria.Get("ACTIVITY") as string;
                            guiEnvironment.UpdateSplashMessage(activity);
                        }
                    )
                )
            );
                            
            
            // The splash is hidden on any way out of boot, whether to the start page or to
            // shutdown after an error.
            boot.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide start splash window",
                        guiEnvironment.HideSplash
                    )
                )
            );

            // PowerNotPresent during the splash opens the power message. PowerPresent hides the
            // text but does not leave verifyPowerMessage; that state is left only on the user's
            // ack or ignore.
            boot.Transitions.Add(new Transition(splashStart, verifyPowerMessage, StateMachine.VelnoRiaEventNames.PowerNotPresent));

            verifyPowerMessage.EntryActions.Add(
                           new CommandAction(
                               new DelegateCommand("Show verify power message",
                                   () =>
                                   {
                                       guiEnvironment.SplashForm.ShowPowerMessage(true);
                                   }
                               )
                           )
                       );

            // Registered on boot, so PowerPresent hides the power message whichever boot state is
            // current.
            boot.AddEventAction(StateMachine.VelnoRiaEventNames.PowerPresent,
                            new CommandAction(
                                new DelegateCommand("Hide verify power message",
                                    () =>
                                    {
                                        guiEnvironment.SplashForm.ShowPowerMessage(false);
                                    }
                                )
                            )
                        );

            // Acknowledging the power message returns to splashStart and sends POWER_PRESENT_ACK
            // to the device.
            Transition powerAck = new Transition(verifyPowerMessage, splashStart, GUIEventNames.MessageAck);
            powerAck.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger power ack",
                        () =>
                        {
                            velnoria.Execute("POWER_PRESENT_ACK", null);
                        }
                    )
                )
            );
            boot.Transitions.Add(powerAck);

            // Ignoring the message sends POWER_PRESENT_CANCEL and also returns to splashStart. The
            // error transition below also listens for a PowerPresentCancel event, which leads from
            // boot to shutdown.
            Transition cancelPowerAck = new Transition(verifyPowerMessage, splashStart, GUIEventNames.MessageIgnore);
            cancelPowerAck.TransitionActions.Add(
                        new CommandAction(
                            new DelegateCommand("Trigger power cancel",
                                () =>
                                {
                                    velnoria.Execute("POWER_PRESENT_CANCEL", null);
                                }
                            )
                        )
                    );
            boot.Transitions.Add(cancelPowerAck);

            //FW Update event handling
            boot.AddEventAction(StateMachine.VelnoRiaEventNames.UpdateFirmware,
                new CommandAction(
                    new DelegateCommand("Show update firmware message",
                        () =>
                        {                            
                            // Firmware update progress is shown on the splash. The done event
                            // clears the message with an empty text.
                            guiEnvironment.SplashForm.ShowUpdateFwmMessage(true, "Firmware update is in progress.  Please wait.", false);
                        }
                    )
                )
            );

            boot.AddEventAction(StateMachine.VelnoRiaEventNames.UpdateFirmwareDone,
                new CommandAction(
                    new DelegateCommand("Show update firmware done message",
                        () =>
                        {                            
                            guiEnvironment.SplashForm.ShowUpdateFwmMessage(false, "", false);

                        }
                    )
                )
            );
                                    

            #region Transition handling    
            // READY_FOR_EJECT ends boot and goes to the wizard's start page. That target lies in
            // mainFlow, whose entry action shows the main window.
            gui.Transitions.Add(new Transition(boot, startPage, "READY_FOR_EJECT"));
            #endregion
            
            #endregion

            #region Shutdown
            // Error, MajorError and PowerPresentCancel during boot all lead to shutdown with the
            // error panel visible. In appClosed, that ErrorVisibility flag decides whether forms
            // are closed and Application.Exit is called.
            Transition error = new Transition(boot, shutdownStart, StateMachine.VelnoRiaEventNames.Error);
            error.AddEvent(StateMachine.VelnoRiaEventNames.MajorError);
            error.AddEvent(StateMachine.VelnoRiaEventNames.PowerPresentCancel);
            error.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Show error message",
                        () =>
                        {
                            guiEnvironment.ShutdownForm.ErrorVisibility = true;
                        }
                    )
                )
            );
            gui.Transitions.Add(error);

            // Shutdown entry runs two actions in the order added. First the main form is allowed
            // to exit and the shutdown window is shown; then the device is turned off or asked to
            // go idle.
            shutdownStart.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show shutdown window",
                        () =>
                        {
                            guiEnvironment.MainForm.AllowExit();
                            guiEnvironment.ShowShutdown();
                        }
                    )
                )
            );

            shutdownStart.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Turning off velnoria",
                        () =>
                        {
                            // A local client sends TURN_OFF and then waits for ShutdownDone to
                            // arrive as an event. A remote client only sends TRY_GO_IDLE and
                            // queues ShutdownDone itself, so shutdown moves on to appClosed
                            // without waiting for a device reply.
                            if (velnoria is GUILocalClient)
                            {
                                velnoria.Execute("TURN_OFF", null);
                            }
                            else
                            {
                                velnoria.Execute("TRY_GO_IDLE", null);
                                QueueEvent(VelnoRiaEventNames.ShutdownDone);                                
                            }
                        }
                    )
                )
            );

            shutdownStart.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide shutdown window",
                        guiEnvironment.HideShutdown
                    )
                )
            );

            // ShutdownDone is the only transition out of shutdown, and it leads to the closed
            // state.
            gui.Transitions.Add(new Transition(shutdownStart, appClosed, StateMachine.VelnoRiaEventNames.ShutdownDone));
            #endregion

            #region APP & Wizards

            #region Startup & shutdown
            // Teardown order: quit the environment, stop this executor and the environment, then
            // disconnect. Forms are closed and the application exited only when no error panel is
            // visible.
            appClosed.EntryActions.Add(
                        new CommandAction(
                            new DelegateCommand("Quit application",
                                () =>
                                {
                                    guiEnvironment.Quit();
                                    TriggerStop();
                                    guiEnvironment.TriggerStop();
                                    Program.Disconnect();
                                    
                                    //if there's an error, the mainform is hidden, so we cannot call backto do the exit properly
                                    if (!guiEnvironment.ShutdownForm.ErrorVisibility)
                                    {
                                        Program.CloseForms();
                                        System.Windows.Forms.Application.Exit();
                                    }
                                }
                            )
                        )
                    );

            // The main window is shown when mainFlow is entered and hidden when it is left. Among
            // the transitions defined here, mainFlow is left only toward shutdown, by exit from
            // the wizard or by a major error.
            mainFlow.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show main window",
                        () =>
                        {
                            guiEnvironment.ShowMainForm();
                        }
                    )
                )
            );

            mainFlow.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide main window",
                        guiEnvironment.HideMainForm
                    )
                )
            );

            // Each hide call sits in its own try block, so a failure in one does not stop the
            // others from running.
            mainFlow.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide any dialog forms",
                        () =>
                        {
                            try
                            {
                                guiEnvironment.MainForm.HideMessage();
                            }
                            catch
                            {
                                ;
                            }
                            try
                            {
                                guiEnvironment.MainForm.HideMessageBox();
                            }
                            catch
                            {
                                ;
                            }
                            try
                            {
                                guiEnvironment.MainForm.HideSystemNotReady();
                            }
                            catch
                            {
                                ;
                            }
                        }
                    )
                )
            );
            #endregion

            #region StartPage
            // MONITOR_UPDATED refreshes the monitor values in every mainFlow state, including
            // slave mode and the running states.
            mainFlow.AddEventAction("MONITOR_UPDATED",
                new CommandAction(
                    new DelegateCommand("Update monitor values",
                        () =>
                        {
                            guiEnvironment.UpdateMonitor();
                        }
                    )
                )
            );

            // Builds a status line from LOCATION, PCR_CYCLE_DISPLAY and ACTIVITY, then adds the
            // PROGRESS value and the remaining protocol time.
            mainFlow.AddEventAction("ACTIVITY_UPDATED",
                 new CommandAction(
                     new DelegateCommand("Update activity message",
                         () =>
                         {
                             string statusMsg = "";
                             string location = velnoria.Get("LOCATION") as string;
                             string activity = velnoria.Get("ACTIVITY") as string;
                             // Example: location Lid, cycle 3 and activity Heating give "Lid - PCR
                             // cycle #3 - Heating". Cycle 0 or null gives "Lid - Heating", and a
                             // null location gives just "Heating". A non-null cycle text must be
                             // an integer, because int.Parse is used.
                             if (location != null)
                             {
                                 string cycle = velnoria.Get("PCR_CYCLE_DISPLAY") as string;
                                 if (cycle != null && int.Parse(cycle) > 0)
                                 {
                                     statusMsg = String.Format("{0} - PCR cycle #{1} - {2}", location, cycle, activity);
                                 }
                                 else
                                 {
                                     statusMsg = String.Format("{0} - {1}", location, activity);
                                 }
                             }
                             else
                             {
                                 statusMsg = activity;
                             }

                             // get the progress percent value
                             string progressStr = velnoria.Get("PROGRESS") as string;
                             int progress = 0;
                             if (progressStr != null)
                             {
                                 // TryParse sets progress to 0 when the text is not a number. So
                                 // "42" gives 42, while a missing or malformed value shows 0.
                                 Int32.TryParse(progressStr, out progress);
                             }
                             
                             guiEnvironment.UpdateActivity(statusMsg, progress);
                             // The as-cast gives null when the remaining time is absent or is not
                             // a TimeSpan, and that null is passed on to ShowFinishTime.
                             guiEnvironment.MainForm.ShowFinishTime(velnoria.Get("Environment.ProtocolRemainingTime") as TimeSpan?);
                         }
                     )
                 )
            );

            // Every list the wizard pages choose from is read again each time the start page is
            // entered, so changes on the device side between runs are picked up.
            startPage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show startup page",
                        () =>
                        {
                            // Environment.BarcodeScannerUnavailable must be a boxed bool, because
                            // the direct cast throws on null.
                            guiEnvironment.BarcodeScannerUnavailable = (bool)velnoria.Get("Environment.BarcodeScannerUnavailable");

                            // Each list is read with as, so a missing value or a wrong type leaves
                            // the matching environment property null.
                            VelnoRiaApplicationItem[] apps = velnoria.Get("VELNORIA_APPLICATION_TYPES") as VelnoRiaApplicationItem[];
                            guiEnvironment.Applications = apps;
                            ProbeType[] probes = velnoria.Get("PROBES") as ProbeType[];
                            guiEnvironment.Probes = probes;
                            Dye[] dyes = velnoria.Get("REFERENCE_DYES") as Dye[];
                            guiEnvironment.ReferenceDyes = dyes;
                            ChipDefinitionItem[] chipDefs = velnoria.Get("CHIP_DEFINITION_LIST") as ChipDefinitionItem[];
                            guiEnvironment.ChipDefinitions = chipDefs;

                            guiEnvironment.MainForm.ShowStartup(true);
                            // When a recovery record exists, it is stored in LastChipRunRecovery;
                            // resumeLoad and ejectedLoad later put it into ChipRunInformation.
                            // Otherwise the page is told there is nothing to resume, and
                            // LastChipRunRecovery keeps its previous value.
                            if ((bool)(velnoria.Get("Environment.HasChipRunRecovery")))
                            {
                                guiEnvironment.LastChipRunRecovery = velnoria.Get("Environment.LastChipRunRecovery") as ChipRunInformation;
                                guiEnvironment.MainForm.StartupPage.ShowRecovery(guiEnvironment.LastChipRunRecovery);
                            }
                            else
                            {
                                guiEnvironment.MainForm.StartupPage.ShowRecovery(null);
                            }

                            LampInformation? lampInformation = (LampInformation?)velnoria.Get("LAMP_INFORMATION");
                            // The warning shows when lamp data exists and the used lifetime is not
                            // below the rated lifetime. For example, 1000 used of 1000 shows it,
                            // 999 of 1000 does not, and no data shows nothing.
                            guiEnvironment.MainForm.StartupPage.ShowLampWarning(lampInformation.HasValue && !(lampInformation.Value.UsedLifetime < lampInformation.Value.Lifetime));
                        }
                    )
                )
            );
            #endregion


            #region Startup & eject tray, back to startup screen
            // Ejects from the start page without starting a run. EJECT is sent and the eject
            // message stays up until EjectDone lands on startPageEjected.
            wizard.Transitions.Add(new Transition(startPage, startPageEjecting, eject));

            wizard.Transitions.Add(new Transition(startPageEjecting, startPageEjected, VelnoRiaEventNames.EjectDone));

            // Entry runs the EJECT command before the message is shown; the exit action hides the
            // message whichever way the state is left.
            startPageEjecting.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Eject",
                        () =>
                        {
                            velnoria.Execute("EJECT", null);
                        }
                    )
                )
            );

            startPageEjecting.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Eject Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowEjectLoadMessage(true);
                        }
                    )
                )
            );

            startPageEjecting.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Eject Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideEjectLoadMessage();
                        }
                    )
                )
            );
            #endregion            

            #region Startup & retract tray back
            // From the ejected start page, load retracts the empty tray with LOAD_NO_CHIP, and
            // RunLoadingDone then returns to startPage.
            wizard.Transitions.Add(new Transition(startPageEjected, startPageRetracting, load));

            startPageRetracting.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Retract",
                        () =>
                        {
                            velnoria.Execute("LOAD_NO_CHIP", null);
                        }
                    )
                )
            );

            startPageRetracting.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Retract Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessage("Retracting...");
                        }
                    )
                )
            );

            startPageRetracting.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Retract Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessage();
                        }
                    )
                )
            );

            // RunLoadingDone closes the retract path; the exit action above hides "Retracting..."
            // on the way out.
            wizard.Transitions.Add(new Transition(startPageRetracting, startPage, VelnoRiaEventNames.RunLoadingDone));
            #endregion


            #region Startup(main)-Server activation & slave woninitialization
            // SlaveOn leads out of the start page only, and only for a local client. A remote
            // client stays where it is.
            Transition serverMode = new Transition(startPage, startServerJunction, GUIEventNames.SlaveOn);
            serverMode.Condition = new DelegateCondition(() => { return this.velnoria is GUILocalClient; });
            mainFlow.Transitions.Add(serverMode);

            //if local, then go to junction
            Transition runJunction = new Transition(startServerJunction, serverActivated);
            // With auto-start on, slave mode needs an available network. With auto-start off, the
            // check is skipped and the condition is always true.
            runJunction.Condition = new DelegateCondition(() =>
                                                         {
                                                             if (guiEnvironment.AutoStartSiLAService)
                                                                 return NetworkCheck.IsNetworkAvailable();
                                                             return true;
                                                         });
            mainFlow.Transitions.Add(runJunction);


            //else server mode not started because of no internet connection
            Transition noRun = new Transition(startServerJunction, noNetworkMessage);
            // Unconditional exit from the junction, used for the no-network case. Acknowledging
            // the message box returns to the start page.
            mainFlow.Transitions.Add(noRun);

            noNetworkMessage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show No Network Connection Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("Unable to start slave mode as there is no network connection.");
                        }
                    )
                )
            );

            noNetworkMessage.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide No Network Connection Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );

            mainFlow.Transitions.Add(new Transition(noNetworkMessage, startPage, GUIEventNames.MessageAck));


            // Leaving slave mode requires that the local client holds no lock and that
            // AllowToExitSlave agrees. The as-cast is not null here, because serverActivated is
            // entered only through the local-client SlaveOn transition. On the way out, the SiLA
            // service process is killed.
            Transition backToClientMode = new Transition(serverActivated, startPage, GUIEventNames.SlaveOff);
            backToClientMode.Condition = new DelegateCondition(() => { return !(this.velnoria as GUILocalClient).HasLock && AllowToExitSlave(); });
            backToClientMode.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Exit sila driver",
                        () =>
                        {
                            SiLAService.KillSilaService();
                        }
                    )
                )
            );
            mainFlow.Transitions.Add(backToClientMode);
            #endregion


            #region Server mode internal transition
            // Explains a refused SlaveOff when auto-start is on. If the status allows exit but a
            // lock is still held, the user is told to quit the SiLA application. If the status
            // forbids exit, the reason is shown and the service is restarted when no lock is held.
            // With auto-start off nothing is shown, because AllowToExitSlave is then true and only
            // HasLock decides.
            serverActivated.AddEventAction(GUIEventNames.SlaveOff,
                    new CommandAction(
                        new DelegateCommand("Show error if there is still client locking",
                                () =>
                                {
                                    if (guiEnvironment.AutoStartSiLAService)
                                    {
                                        if (AllowToExitSlave())
                                        {
                                            if ((velnoria as GUILocalClient).HasLock)
                                            {
                                                guiEnvironment.MainForm.ShowMessageBox("Quit SiLA service application before exiting from slave mode.");
                                            }
                                        }
                                        else
                                        {
                                            guiEnvironment.MainForm.ShowMessageBox("Make sure chip run is stopped and IFC is not engaged with tray retracted before exiting slave mode.");
                                            if (!(velnoria as GUILocalClient).HasLock)
                                            {
                                                StartSilaService();
                                            }
                                        }
                                    }
                                }
                        )
                    )
            );

            // On ack, the message box is hidden only while a lock is held or the SiLA service is
            // alive.
            serverActivated.AddEventAction(GUIEventNames.MessageAck, 
                new CommandAction(
                    new DelegateCommand("Hide message box",
                        () =>

                        {
                            if ((velnoria as GUILocalClient).HasLock || SiLAService.IsSilaServiceAlive())
                            {
                                guiEnvironment.MainForm.HideMessageBox();
                            }
                        }
                    )
                )
            );


            // Entering slave mode swaps the startup page for the slave page and calls Release. The
            // exit action calls Lock, so every stay in slave mode ends with Lock being called
            // again.
            serverActivated.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Enter Slave mode",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowStartup(false);
                            guiEnvironment.MainForm.ShowSlavePage(true);
                            velnoria.Release();
                            guiEnvironment.ForceUpdateLampForm();

                            if (guiEnvironment.AutoStartSiLAService)
                            {
                                StartSilaService();
                            }
                        }
                    )
                )
            );

            serverActivated.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Exit Slave mode",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowSlavePage(false);
                            guiEnvironment.MainForm.ShowStartup(true);
                            velnoria.Lock();
                            guiEnvironment.ForceUpdateLampForm();
                        }
                    )
                )
            );
            #endregion


            #region Read and Validated events
            // In slave mode the GUI only mirrors the device. Protocol validation, eject and
            // readiness events copy run data from the adapter and refresh the form.
            serverActivated.AddEventAction(StateMachine.VelnoRiaEventNames.ProtocolValidated,
                 new CommandAction(
                     new DelegateCommand("Show automation protocol",
                         () =>
                         {
                             guiEnvironment.ChipRunInformation = velnoria.Get("Environment.ChipRunInformation") as ChipRunInformation;
                             guiEnvironment.ChipDefinitionName = velnoria.Get("CHIP_DEFINITION_NAME") as string;
                             guiEnvironment.ScanBarcode = velnoria.Get("BARCODE") as string;

                             guiEnvironment.MainForm.UpdateState();                             
                             guiEnvironment.MainForm.UpdateProtocol();
                         }
                     )
                 )
            );

            // After an eject, the mirrored run is cleared: empty barcode and definition name, a
            // fresh ChipRunInformation and default application types.
            serverActivated.AddEventAction(StateMachine.VelnoRiaEventNames.EjectDone,
                 new CommandAction(
                     new DelegateCommand("Reset Chip Run",
                         () =>
                         {
                             guiEnvironment.ScanBarcode = "";
                             guiEnvironment.ChipRunInformation = new ChipRunInformation();
                             guiEnvironment.ChipDefinitionName = "";
                             guiEnvironment.ChipDefinitionApplicationTypes = default(VelnoRiaApplications);
                             guiEnvironment.MainForm.UpdateState();                             
                             guiEnvironment.MainForm.UpdateProtocol();
                         }
                     )
                 )
            );

            // READY_FOR_EJECT in slave mode refreshes only the barcode and definition name,
            // leaving ChipRunInformation as it was.
            serverActivated.AddEventAction("READY_FOR_EJECT",
                 new CommandAction(
                     new DelegateCommand("Reset Chip Run",
                         () =>
                         {
                             guiEnvironment.ScanBarcode = velnoria.Get("BARCODE") as string;
                             guiEnvironment.ChipDefinitionName = velnoria.Get("CHIP_DEFINITION_NAME") as string;                             
                             guiEnvironment.MainForm.UpdateState();
                         }
                     )
                 )
            );

            #endregion



            #region Wizard Start
            // Exit from any wizard state goes straight to shutdown. The running, saving and slave
            // states lie outside the wizard and are not sources of this transition.
            gui.Transitions.Add(new Transition(wizard, shutdownStart, exit));
            #endregion


            #region MainForm Internal transitions
            // MajorError anywhere in mainFlow leads to shutdown with the error panel shown. A
            // plain Error during a run is handled instead by runFailed.
            Transition mainError = new Transition(mainFlow, shutdownStart, StateMachine.VelnoRiaEventNames.MajorError);
            mainError.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Show major error message",
                        () =>
                        {
                            guiEnvironment.ShutdownForm.ErrorVisibility = true;
                        }
                    )
                )
            );
            gui.Transitions.Add(mainError);
            #endregion


            #region Exit to StartPage
            // Going back from the tray-out page returns to the ejected start page, hides the
            // wizard and shows the startup page.
            Transition ejectedBack = new Transition(trayOut, startPageEjected, previous);
            ejectedBack.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide wizard page and show startup page",
                        () =>
                        {
                            guiEnvironment.MainForm.SwitchPage(WizardPages.None);
                            guiEnvironment.MainForm.ShowStartup(true);
                        }
                    )
                )
            );
            wizard.Transitions.Add(ejectedBack);
            #endregion


            #region Wizard Portion

            #region Main flow transition
            // New run from the start page ejects the tray first through chipEjecting.
            // ejectedNewRunLoad starts with the tray already out and goes straight to trayOut. The
            // actions run in the order added: hide startup, enable barcode scanning, lamp on, show
            // the new run page with IsResuming false, reset the run.
            Transition newRunLoad = new Transition(startPage, chipEjecting, newRun);
            newRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide startup page",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowStartup(false);
                        }
                    )
                )
            );

            newRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set VelnoRia to NOT skip barcode scan",
                        () =>
                        {
                            velnoria.Set("SKIP_BARCODE_SCAN", false);
                        }
                    )
                )
            );

            newRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Turn the lamp on",
                        () =>
                        {
                            velnoria.Execute("LAMP_ON", null);
                        }
                    )
                )
            );

            newRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Show new run page",
                        () =>
                        {
                            guiEnvironment.IsResuming = false;
                            guiEnvironment.MainForm.SwitchPage(WizardPages.NewRun);
                        }
                    )
                )
            );

            // Creates an empty ChipRunInformation, applies the project settings, then refreshes
            // the protocol viewer.
            newRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Reset chip run information and reset protocol viewer",
                        () =>
                        {
                            guiEnvironment.ChipRunInformation = new ChipRunInformation();
                            guiEnvironment.ApplyProjectSetting();
                            guiEnvironment.MainForm.UpdateProtocol();
                        }
                    )
                )
            );
            wizard.Transitions.Add(newRunLoad);


            // Same five actions as newRunLoad. Only the source and target differ, because the tray
            // is already out.
            Transition ejectedNewRunLoad = new Transition(startPageEjected, trayOut, newRun);
            ejectedNewRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide startup page",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowStartup(false);
                        }
                    )
                )
            );

            ejectedNewRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set VelnoRia to NOT skip barcode scan",
                        () =>
                        {
                            velnoria.Set("SKIP_BARCODE_SCAN", false);
                        }
                    )
                )
            );

            ejectedNewRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Turn the lamp on",
                        () =>
                        {
                            velnoria.Execute("LAMP_ON", null);
                        }
                    )
                )
            );

            ejectedNewRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Show new run page",
                        () =>
                        {
                            guiEnvironment.IsResuming = false;
                            guiEnvironment.MainForm.SwitchPage(WizardPages.NewRun);
                        }
                    )
                )
            );

            ejectedNewRunLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Reset chip run information and reset protocol viewer",
                        () =>
                        {
                            guiEnvironment.ChipRunInformation = new ChipRunInformation();
                            guiEnvironment.ApplyProjectSetting();
                            guiEnvironment.MainForm.UpdateProtocol();
                        }
                    )
                )
            );
            wizard.Transitions.Add(ejectedNewRunLoad);

            // EjectDone ends ejecting; in trayOut the barcode becomes editable.
            wizard.Transitions.Add(new Transition(chipEjecting, trayOut, VelnoRiaEventNames.EjectDone));

            // Named "Eject or Disengage", but only EJECT is sent; a later READY_FOR_EJECT sends it
            // again.
            chipEjecting.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Eject or Disengage",
                        () =>
                        {
                            velnoria.Execute("EJECT", null);
                        }
                    )
                )
            );

            chipEjecting.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Eject Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowEjectLoadMessage(true);
                        }
                    )
                )
            );

            // Leaving chipEjecting clears any missing-definition state from an earlier load
            // attempt, so the next load starts without a selected definition.
            chipEjecting.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Eject Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideEjectLoadMessage();
                            guiEnvironment.ChipDefinitionMissing = false;
                            guiEnvironment.MissingChipDefinitionSelectedID = null;
                        }
                    )
                )
            );

            // If the device signals READY_FOR_EJECT while in chipEjecting, EJECT is sent again.
            chipEjecting.AddEventAction("READY_FOR_EJECT",
                 new CommandAction(
                     new DelegateCommand("Trigger Eject only",
                         () =>
                         {
                             velnoria.Execute("EJECT", null);
                         }
                     )
                 )
            );

            // Resume from the start page. The barcode scan is skipped, the run comes from
            // LastChipRunRecovery, and IsResuming is set true. That flag later sends
            // chipLoadedJunctionFinal toward resumeProjectLoading, blocks going back from the chip
            // run page, and makes runningPage send RESUME_PROTOCOL.
            Transition resumeLoad = new Transition(startPage, chipEjecting, resumeRun);
            resumeLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide startup page",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowStartup(false);
                        }
                    )
                )
            );

            resumeLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set VelnoRia to skip barcode scan",
                        () =>
                        {
                            velnoria.Set("SKIP_BARCODE_SCAN", true);
                        }
                    )
                )
            );

            resumeLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Turn the lamp on",
                        () =>
                        {
                            velnoria.Execute("LAMP_ON", null);
                        }
                    )
                )
            );

            // ChipRunInformation is a reference type, so this assignment shares the recovery
            // object: later edits to the run also change LastChipRunRecovery.
            resumeLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set chip run information from recovery",
                        () =>
                        {
                            guiEnvironment.ChipRunInformation = guiEnvironment.LastChipRunRecovery;
                            guiEnvironment.ScanBarcode = "";
                            guiEnvironment.ChipDefinitionName = "";
                            guiEnvironment.MainForm.UpdateState(); 
                            guiEnvironment.MainForm.UpdateProtocol();
                        }
                    )
                )
            );

            resumeLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Show resume run page",
                        () =>
                        {
                            guiEnvironment.IsResuming = true;
                            guiEnvironment.MainForm.SwitchPage(WizardPages.ResumeRun);
                        }
                    )
                )
            );
            wizard.Transitions.Add(resumeLoad);


            // Resume counterpart of ejectedNewRunLoad. The tray is already out, so it goes to
            // trayOut directly.
            Transition ejectedLoad = new Transition(startPageEjected, trayOut, resumeRun);
            ejectedLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide startup page",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowStartup(false);
                        }
                    )
                )
            );

            ejectedLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set VelnoRia to skip barcode scan",
                        () =>
                        {
                            velnoria.Set("SKIP_BARCODE_SCAN", true);
                        }
                    )
                )
            );

            ejectedLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Turn the lamp on",
                        () =>
                        {
                            velnoria.Execute("LAMP_ON", null);
                        }
                    )
                )
            );

            ejectedLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set chip run information from recovery",
                        () =>
                        {
                            guiEnvironment.ChipRunInformation = guiEnvironment.LastChipRunRecovery;
                            guiEnvironment.ScanBarcode = "";
                            guiEnvironment.ChipDefinitionName = "";
                            guiEnvironment.MainForm.UpdateState(); 
                            guiEnvironment.MainForm.UpdateProtocol();
                        }
                    )
                )
            );

            ejectedLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Show resume run page",
                        () =>
                        {
                            guiEnvironment.IsResuming = true;
                            guiEnvironment.MainForm.SwitchPage(WizardPages.ResumeRun);
                        }
                    )
                )
            );
            wizard.Transitions.Add(ejectedLoad);

            
            // A plain load sends LOAD with no arguments.
            Transition trayOutLoad = new Transition(trayOut, chipLoading, load);
            trayOutLoad.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Load",
                        () =>
                        {
                            velnoria.Execute("LOAD", null);
                        }
                    )
                )
            );
            wizard.Transitions.Add(trayOutLoad);

            // Loading with a typed barcode first clears the missing-definition state, then passes
            // ChipBarcode as the single argument.
            Transition trayOutLoadWithBarcode = new Transition(trayOut, chipLoading, loadWithBarcode);
            trayOutLoadWithBarcode.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Load with Barcode",
                        () =>
                        {
                            guiEnvironment.ChipDefinitionMissing = false;
                            guiEnvironment.MissingChipDefinitionSelectedID = null;
                            velnoria.Execute("LOAD_WITH_BARCODE", new string[] { guiEnvironment.ChipBarcode });
                        }
                    )
                )
            );
            wizard.Transitions.Add(trayOutLoadWithBarcode);

            // The load states pass false to ShowEjectLoadMessage, while the eject states pass
            // true.
            chipLoading.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Load Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowEjectLoadMessage(false);
                        }
                    )
                )
            );
            chipLoading.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Load Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideEjectLoadMessage();
                        }
                    )
                )
            );

            // The after-run load retracts the empty tray with LOAD_NO_CHIP, then RunLoadingDone
            // returns to the start page.
            afterChipLoading.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Load after Run",
                        () =>
                        {
                            velnoria.Execute("LOAD_NO_CHIP", null);
                        }
                    )
                )
            );

            afterChipLoading.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Load Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowEjectLoadMessage(false);
                        }
                    )
                )
            );
            afterChipLoading.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Load Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideEjectLoadMessage();
                        }
                    )
                )
            );

            // While loading, READY_FOR_EJECT is answered with ENGAGE; READY_FOR_RUN then moves on
            // to the junction.
            chipLoading.AddEventAction("READY_FOR_EJECT",
                new CommandAction(
                    new DelegateCommand("Trigger Thermocyler Engage",
                        () =>
                        {
                            velnoria.Execute("ENGAGE", null);
                        }
                    )
                )
            );

            wizard.Transitions.Add(new Transition(chipLoading, chipLoadedJunction, "READY_FOR_RUN"));

            // CHIP_DEFINITION_FOUND must be a boxed bool. When it is false, this transition leads
            // to chipLoadedNoDefinition; the unconditional transition registered further down
            // leads to chipLoaded.
            Transition chipLoadedJunValid = new Transition(chipLoadedJunction, chipLoadedNoDefinition);
            chipLoadedJunValid.Condition = new DelegateCondition(() => { return (!(bool)(velnoria.Get("CHIP_DEFINITION_FOUND"))); });
            wizard.Transitions.Add(chipLoadedJunValid);

            // Two entry actions run here. This one marks the definition as missing and clears any
            // selection; the later one reads the barcode and enables the page's selection events.
            chipLoadedNoDefinition.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Set chip definition missing flag",
                        () =>
                        {
                            guiEnvironment.ChipDefinitionMissing = true;
                            guiEnvironment.MissingChipDefinitionSelectedID = null;
                        }
                    )
                )
            );


            // Choosing a definition writes its ID to the device and returns to the junction, which
            // reads CHIP_DEFINITION_FOUND again. If the definition is still not found, the missing
            // state is entered again.
            Transition loadedNoDef = new Transition(chipLoadedNoDefinition, chipLoadedJunction, chipDefinitionSelected);
            loadedNoDef.TransitionActions.Add(
                new DelegateAction("Set chip definition id", 
                    (senv) =>
                    {
                        velnoria.Set("CHIP_DEFINITION_ID", guiEnvironment.MissingChipDefinitionSelectedID);
                    }
                )
            );
            wizard.Transitions.Add(loadedNoDef);

            // The same selection event is accepted from chipLoaded, so a found definition can
            // still be replaced and checked again.
            Transition loadedOK = new Transition(chipLoaded, chipLoadedJunction, chipDefinitionSelected);
            loadedOK.TransitionActions.Add(
                new DelegateAction("Set chip definition id",
                    (senv) =>
                    {
                        velnoria.Set("CHIP_DEFINITION_ID", guiEnvironment.MissingChipDefinitionSelectedID);
                    }
                )
            );
            wizard.Transitions.Add(loadedOK);

            wizard.Transitions.Add(new Transition(chipLoadedJunction, chipLoaded));

            wizard.Transitions.Add(new Transition(chipLoaded, chipEjecting, eject));
            wizard.Transitions.Add(new Transition(chipLoadedNoDefinition, chipEjecting, eject));


            // Load failures: no chip returns to trayOut for another try. Vacuum or tape problems
            // and barcode scan failures eject the chip first. An invalid barcode returns to
            // trayOut.
            wizard.Transitions.Add(new Transition(chipLoading, noChipMessage, StateMachine.VelnoRiaEventNames.NoChip));

            noChipMessage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show No Chip Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("No Chip was detected. Make sure chip is properly inserted in tranfer tray and with the correct orientation.");
                        }
                    )
                )
            );
            noChipMessage.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide No Chip Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );


            wizard.Transitions.Add(new Transition(noChipMessage, trayOut, GUIEventNames.MessageAck));

            wizard.Transitions.Add(new Transition(chipLoading, chipLoadingFailed, VelnoRiaEventNames.ChipBadVacuum));
            wizard.Transitions.Add(new Transition(chipLoading, chipLoadingFailed, VelnoRiaEventNames.ChipHasTape));            

            chipLoadingFailed.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Chip load failed Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("The chip could not be properly loaded. Make sure the chip tape is completely removed and surfaces are clean. Click OK to eject the chip and check it. When done, try loading chip again.");
                        }
                    )
                )
            );
            chipLoadingFailed.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Chip load failed Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );

            wizard.Transitions.Add(new Transition(chipLoadingFailed, chipEjecting, GUIEventNames.MessageAck));

            wizard.Transitions.Add(new Transition(chipLoading, barcodeReadTimedOut, VelnoRiaEventNames.BarcodeReadFailed));
            barcodeReadTimedOut.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show scan barcode failed Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("The chip barcode could not be properly scanned or is invalid. You must enter the barcode manually");
                        }
                    )
                )
            );
            barcodeReadTimedOut.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide scan barcode failed Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );
            wizard.Transitions.Add(new Transition(barcodeReadTimedOut, chipEjecting, GUIEventNames.MessageAck));

            wizard.Transitions.Add(new Transition(chipLoading, invalidBarcodeMessage, "BARCODE_INVALID"));
            invalidBarcodeMessage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show invalid barcode Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("This barcode is invalid or no chip definition is matching the barcode.");
                        }
                    )
                )
            );
            invalidBarcodeMessage.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide invalid barcode Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );

            

            wizard.Transitions.Add(new Transition(invalidBarcodeMessage, trayOut, GUIEventNames.MessageAck));

            // CHIP_DEFINITION_APPLICATION_TYPES is unboxed directly to VelnoRiaApplications, so it
            // must be present and of that type. AllowEvents is switched on last, after the barcode
            // and state are shown.
            chipLoaded.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Retrieve chip definition and barcode",
                        () =>
                        {
                            guiEnvironment.ChipDefinitionName = velnoria.Get("CHIP_DEFINITION_NAME") as string;
                            guiEnvironment.ChipDefinitionApplicationTypes = (VelnoRiaApplications) velnoria.Get("CHIP_DEFINITION_APPLICATION_TYPES");
                            guiEnvironment.ScanBarcode = velnoria.Get("BARCODE") as string;
                            (guiEnvironment.MainForm.WizardPages[WizardPages.NewRun] as NewRunPage).SetBarcode(guiEnvironment.ScanBarcode);
                            guiEnvironment.MainForm.UpdateState();
                            (guiEnvironment.MainForm.WizardPages[WizardPages.NewRun] as NewRunPage).AllowEvents = true;
                        }
                    )
                )
            );

            // Without a definition, the barcode is still read and shown, and selection events are
            // enabled so the user can pick a definition.
            chipLoadedNoDefinition.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Retrieve barcode and enable chip selection event",
                        () =>
                        {
                            guiEnvironment.ScanBarcode = velnoria.Get("BARCODE") as string;
                            (guiEnvironment.MainForm.WizardPages[WizardPages.NewRun] as NewRunPage).SetBarcode(guiEnvironment.ScanBarcode);
                            (guiEnvironment.MainForm.WizardPages[WizardPages.NewRun] as NewRunPage).AllowEvents = true;
                            guiEnvironment.MainForm.UpdateState();
                        }
                    )
                )
            );

            // Selection events are switched off again once the missing-definition state is left.
            chipLoadedNoDefinition.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Disable Chip Selection Event",
                        () =>
                        {
                            (guiEnvironment.MainForm.WizardPages[WizardPages.NewRun] as NewRunPage).AllowEvents = false;
                        }
                    )
                )
            );

            // Barcode editing is possible only while the tray is out; the exit action switches it
            // off again.
            trayOut.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Enable new run barcode edit",
                        () =>
                        {
                            (guiEnvironment.MainForm.WizardPages[WizardPages.NewRun] as NewRunPage).EnableBarcodeEdit(true);
                        }
                    )
                )
            );

            // Fields are cleared only for a new run. When resuming, they keep the recovery data
            // set on the way here.
            trayOut.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Reset new run fields",
                        () =>
                        {
                            if (!guiEnvironment.IsResuming)
                            {
                                guiEnvironment.ScanBarcode = "";                                
                                guiEnvironment.ChipRunInformation.Name = "";
                                guiEnvironment.ChipDefinitionName = "";
                                guiEnvironment.ChipDefinitionApplicationTypes = default(VelnoRiaApplications);
                                (guiEnvironment.MainForm.WizardPages[WizardPages.NewRun] as NewRunPage).ResetChipInformations();
                                guiEnvironment.MainForm.UpdateState();
                            }
                        }
                    )
                )
            );

            trayOut.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Disable new run barcode edit",
                        () =>
                        {
                            (guiEnvironment.MainForm.WizardPages[WizardPages.NewRun] as NewRunPage).EnableBarcodeEdit(false);
                        }
                    )
                )
            );

            // next from a loaded chip goes to the final junction.
            wizard.Transitions.Add(new Transition(chipLoaded, chipLoadedJunctionFinal, next));

            // Going back from the project page clears Path and ParsedPath and re-enters
            // chipLoaded, whose entry action reads the definition and barcode again.
            Transition projectBack = new Transition(projectPage, chipLoaded, previous);
            projectBack.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Show new run page",
                        () =>
                        {
                            guiEnvironment.ChipRunInformation.ParsedPath = null;
                            guiEnvironment.ChipRunInformation.Path = null;
                            guiEnvironment.MainForm.SwitchPage(WizardPages.NewRun);
                        }
                    )
                )
            );
            wizard.Transitions.Add(projectBack);

            // Unconditional exit to the project page; the conditional exit below leads to resume
            // loading when IsResuming is true.
            wizard.Transitions.Add(new Transition(chipLoadedJunctionFinal, projectPage));
            Transition chipLoadedToPageFinal = new Transition(chipLoadedJunctionFinal, resumeProjectLoading);
            chipLoadedToPageFinal.Condition = new DelegateCondition(() => { return guiEnvironment.IsResuming; });
            wizard.Transitions.Add(chipLoadedToPageFinal);

            #endregion            


            #region Project Load Handling
            // Each wizard page state only switches the visible page on entry; data is applied on
            // the next transition out of it.
            projectPage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show project page",
                        () =>
                        {
                            guiEnvironment.MainForm.SwitchPage(WizardPages.Project);
                        }
                    )
                )
            );

            // next applies the project page before projectLoading is entered, so LoadProject uses
            // the values just applied.
            Transition newProject = new Transition(projectPage, projectLoading, next);
            newProject.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Apply project page changes",
                        () =>
                        {
                            (guiEnvironment.MainForm.WizardPages[WizardPages.Project] as ProjectPage).Apply();
                        }
                    )
                )
            );
            wizard.Transitions.Add(newProject);

            projectLoading.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Load project",
                        LoadProject
                    )
                )
            );

            resumeProjectLoading.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Load recovery project",
                        ResumeProject
                    )
                )
            );

            // A new run leads straight to the application page. A template first has its content
            // copied into the edited run.
            wizard.Transitions.Add(new Transition(projectLoading, applicationPage, VelnoRiaEventNames.NewRunLoaded));

            Transition templateToApp = new Transition(projectLoading, applicationPage, VelnoRiaEventNames.TemplateLoaded);
            templateToApp.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Copy template to chip run information",
                        CopyTemplate
                    )
                )
            );
            wizard.Transitions.Add(templateToApp);

            // A loaded recovery jumps straight to the chip run page, skipping the project,
            // application and protocol pages.
            wizard.Transitions.Add(new Transition(resumeProjectLoading, chipRunPage, VelnoRiaEventNames.RecoveryLoaded));

            wizard.Transitions.Add(new Transition(resumeProjectLoading, resumeProjectLoadingError, VelnoRiaEventNames.InvalidLoadParameters));
            resumeProjectLoadingError.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Recovery Load Error Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("Unable to load the chip run recovery information for the following reasons:\n " + velnoria.Get("LAST_ERROR"));
                        }
                    )
                )
            );
            resumeProjectLoadingError.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Recovery Load Error Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );

            // On a failed recovery load, the acknowledgement returns to chipLoaded, where next can
            // be tried again.
            wizard.Transitions.Add(new Transition(resumeProjectLoadingError, chipLoaded, messageAck));           

            // Invalid project parameters show LAST_ERROR, and the acknowledgement returns to the
            // project page.
            wizard.Transitions.Add(new Transition(projectLoading, projectLoadingError, VelnoRiaEventNames.InvalidLoadParameters));
            wizard.Transitions.Add(new Transition(projectLoadingError, projectPage, messageAck));
            projectLoadingError.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show project loading error",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("Project settings are incorrect:\n" + velnoria.Get("LAST_ERROR"));
                        }
                    )
                )
            );
            projectLoadingError.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide project loading error",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );

            applicationPage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show application page",
                        () =>
                        {
                            guiEnvironment.MainForm.SwitchPage(WizardPages.Application);
                        }
                    )
                )
            );

            // Each next applies the page being left before the following page is shown.
            Transition appPageNext = new Transition(applicationPage, protocolPage, next);
            appPageNext.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Apply application page changes",
                        () =>
                        {
                            (guiEnvironment.MainForm.WizardPages[WizardPages.Application] as ApplicationPage).Apply();
                        }
                    )
                )
            );
            wizard.Transitions.Add(appPageNext);

            protocolPage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show protocol page",
                        () =>
                        {
                            guiEnvironment.MainForm.SwitchPage(WizardPages.Protocol);
                        }
                    )
                )
            );

            Transition protocolPageNext = new Transition(protocolPage, chipRunPage, next);
            protocolPageNext.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Apply protocol page changes",
                        () =>
                        {
                            (guiEnvironment.MainForm.WizardPages[WizardPages.Protocol] as ProtocolPage).Apply();
                        }
                    )
                )
            );
            wizard.Transitions.Add(protocolPageNext);

            // Going back from application to project sends CANCEL_RUN; the run was created in
            // projectLoading on the way forward.
            Transition appBack = new Transition(applicationPage, projectPage, previous );
            appBack.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Cancel the run",
                        () =>
                        {
                            velnoria.Execute("CANCEL_RUN", null);
                        }
                    )
                )
            );
            wizard.Transitions.Add(appBack);

            // Going back from protocol to application needs no device command.
            wizard.Transitions.Add(new Transition(protocolPage, applicationPage, previous));

            // previous from the chip run page is refused while resuming, because resume reached
            // that page directly from recovery loading, without the protocol page.
            Transition protocolBack = new Transition(chipRunPage, protocolPage, previous);
            protocolBack.Condition = new DelegateCondition(() => { return !guiEnvironment.IsResuming; });
            wizard.Transitions.Add(protocolBack);
            #endregion

            #region Chip Run protocol handling            
            chipRunPage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show chip run page",
                        () =>
                        {
                            guiEnvironment.MainForm.SwitchPage(WizardPages.ChipRun);
                        }
                    )
                )
            );

            // Registered on mainFlow because runningPage lies outside the wizard.
            mainFlow.Transitions.Add(new Transition(chipRunPage, runningPage, startRun));

            // Calibration failures (auto-exposure, auto-focus, capture time) and an invalid
            // protocol leave the run for a wizard error page. Acknowledging returns to the chip
            // run page, from which startRun can be sent again.
            mainFlow.Transitions.Add(new Transition(runningPage, chipRunCalibrationError, StateMachine.VelnoRiaEventNames.AutoExposureFailed));
            mainFlow.Transitions.Add(new Transition(runningPage, chipRunCalibrationError, StateMachine.VelnoRiaEventNames.AutoFocusFailed));
            mainFlow.Transitions.Add(new Transition(runningPage, chipRunCalibrationError, StateMachine.VelnoRiaEventNames.CaptureTimeFailed));
            mainFlow.Transitions.Add(new Transition(runningPage, chipRunProtocolError, StateMachine.VelnoRiaEventNames.InvalidProtocol));

            wizard.Transitions.Add(new Transition(chipRunCalibrationError, chipRunPage, messageAck));
            wizard.Transitions.Add(new Transition(chipRunProtocolError, chipRunPage, messageAck));

            chipRunCalibrationError.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show calibration error",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("Calibration failed:\n" + velnoria.Get("LAST_ERROR")??"");
                        }
                    )
                )
            );
            chipRunCalibrationError.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide calibration error",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );
            chipRunProtocolError.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show protocol error",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("The protocol is invalid:\n" + velnoria.Get("LAST_ERROR")??"");
                        }
                    )
                )
            );
            chipRunProtocolError.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide protocol error",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );

            // Chooses the start command: RESUME_PROTOCOL when resuming, otherwise
            // LOAD_PROTOCOL_TEMPLATE or LOAD_PROTOCOL, passing the edited run as its
            // ProtocolInformation. The elapsed timer starts after the command is sent and stops in
            // the exit action.
            runningPage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Protocol Start",
                        () =>
                        {
                            if (guiEnvironment.IsResuming)
                            {
                                velnoria.Execute("RESUME_PROTOCOL", null);
                            }
                            else if (guiEnvironment.ChipRunInformation.UseTemplate)
                            {
                                ProtocolInformation protocol = guiEnvironment.ChipRunInformation;
                                velnoria.Execute("LOAD_PROTOCOL_TEMPLATE", new object[] { protocol });
                            }
                            else
                            {
                                ProtocolInformation protocol = guiEnvironment.ChipRunInformation;
                                velnoria.Execute("LOAD_PROTOCOL", new object[] { protocol });
                            }

                            guiEnvironment.MainForm.EnableElapsedTimer(true);
                        }
                    )
                )
            );
            
            // System readiness, calibration and real-time analysis events only refresh the form
            // while the run is in progress.
            runningPage.AddEventAction("SYSTEM_NOT_READY",
                 new CommandAction(
                     new DelegateCommand("Display system not ready",
                         () =>
                         {
                             guiEnvironment.MainForm.ShowSystemNotReady();
                         }
                     )
                 )
            );

            runningPage.AddEventAction("SYSTEM_READY",
                 new CommandAction(
                     new DelegateCommand("Hide system not ready",
                         () =>
                         {
                             guiEnvironment.MainForm.HideSystemNotReady();
                         }
                     )
                 )
            );

            runningPage.AddEventAction(StateMachine.VelnoRiaEventNames.ProtocolCalibrated,
                 new CommandAction(
                     new DelegateCommand("Update auto-exposure times",
                         () =>
                         {
                             guiEnvironment.MainForm.UpdateAutoExposureTimes();
                         }
                     )
                 )
            );

            runningPage.AddEventAction(StateMachine.VelnoRiaAnalysisEventNames.Ready,
                new CommandAction(
                    new DelegateCommand("Update real-time analysis display",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowAnalysis();
                        }
                    )
                )
            );

            runningPage.AddEventAction("ANALYSIS_ERROR",
                new CommandAction(
                    new DelegateCommand("Show real-time analysis error",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowAnalysisError();
                        }
                    )
                )
            );

            runningPage.AddEventAction("ANALYSIS_UPDATED",
                new CommandAction(
                    new DelegateCommand("Show real-time analysis error",
                        () =>
                        {
                            guiEnvironment.MainForm.UpdateAnalysis();
                        }
                    )
                )
            );

            // Any way out of running stops the timer and hides the not-ready notice, so neither is
            // left on screen on error pages.
            runningPage.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Stop elapsed timer",
                        () =>
                        {
                            guiEnvironment.MainForm.EnableElapsedTimer(false);
                            guiEnvironment.MainForm.HideSystemNotReady();
                        }
                    )
                )
            );


            // Three transitions end a run, each setting TerminationReason: PROTOCOL_DONE as
            // Success, Error as Error, and abortRun as Abort. Each waits in its own message state
            // until ThermocylerDisengaged, then goes to saving.
            Transition runCompleted = new Transition(runningPage, endingRun, "PROTOCOL_DONE");
            runCompleted.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set termination reason to success",
                        () =>
                        {
                            guiEnvironment.TerminationReason = ChipRunTerminationReason.Success;
                        }
                    )
                )
            );
            mainFlow.Transitions.Add(runCompleted);

            endingRun.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Ending Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessage("Ending...");
                        }
                    )
                )
            );
            endingRun.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Ending Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessage();
                        }
                    )
                )
            );

            // Saving starts only after the thermocycler is disengaged.
            mainFlow.Transitions.Add( new Transition(endingRun, savingRun, VelnoRiaEventNames.ThermocylerDisengaged));

            savingRun.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Saving Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessage("Saving...");
                        }
                    )
                )
            );
            savingRun.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Saving Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessage();
                        }
                    )
                )
            );




            // A successful save goes to the junction; a save error asks the user to retry or
            // ignore.
            mainFlow.Transitions.Add(new Transition(savingRun, savingRunJunction, VelnoRiaEventNames.ProtocolSaveDone));
            mainFlow.Transitions.Add(new Transition(savingRun, savingRunFailed, VelnoRiaEventNames.ProtocolSaveError));

            // Offers the buttons Retry save and Ignore. By the transitions below, messageAck
            // retries and messageIgnore gives up.
            savingRunFailed.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Saving Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("There was an error while trying to save the chip run bml file. Check if the destination folder is still accessible and have enough space. You can retry saving, or ignore this error. By ignoring this error, you will lose your chip run file", "Retry save", "Ignore");
                        }
                    )
                )
            );

            savingRunFailed.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Saving Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );

            // Retry sends SAVE_RETRY and re-enters savingRun, which shows "Saving..." again.
            Transition savingRetry = new Transition(savingRunFailed, savingRun, messageAck);
            savingRetry.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Save Retry",
                         () =>
                         {
                             velnoria.Execute("SAVE_RETRY", null); 
                         }
                    )
                )
            );
            mainFlow.Transitions.Add(savingRetry);

            // Ignore sends SAVE_IGNORE_FAILED and continues to the junction as if saving had
            // completed.
            Transition savingIgnore = new Transition(savingRunFailed, savingRunJunction, messageIgnore);
            savingIgnore.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Save Ignore",
                         () =>
                         {
                             velnoria.Execute("SAVE_IGNORE_FAILED", null);
                         }
                    )
                )
            );
            mainFlow.Transitions.Add(savingIgnore);

            // Unconditional exit to the finish page. The hasCache exit below requires the cache to
            // be in use and no recovery save.
            mainFlow.Transitions.Add(new Transition(savingRunJunction, finishRunPage));

            Transition hasCache = new Transition(savingRunJunction, copyingRun);
            // Both values must be boxed bools. The condition holds only when UseCache is true and
            // SaveRecovery is false; any other pair fails it.
            hasCache.Condition = new DelegateCondition(() => { return (bool)velnoria.Get("Environment.UseCache") && !(bool)velnoria.Get("Environment.SaveRecovery"); });
            mainFlow.Transitions.Add(hasCache);
            mainFlow.Transitions.Add(new Transition(copyingRun, finishRunPage, VelnoRiaEventNames.CopySuccess));

            mainFlow.Transitions.Add(new Transition(copyingRun, copyingRunFailed, VelnoRiaEventNames.CopyFailed));

            copyingRunFailed.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Copying Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessageBox("There was an error while transferring the data from the cache to the final destination. Check if the destination folder is still accessible and have enough space. You can retry copying, or ignore this error. By ignoring this error, you will have to manually move the files from the cache located on " + velnoria.Get("CACHE_PATH"), "Retry Copy", "Ignore");
                        }
                    )
                )
            );

            copyingRunFailed.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Copying Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );

            // Copy failures offer the same retry-or-ignore choice as save failures. Ignore ends on
            // the finish page, and the message shows the cache path where the files remain.
            Transition copyingRetry = new Transition(copyingRunFailed, copyingRun, messageAck);
            copyingRetry.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Copy Retry",
                         () =>
                         {
                             velnoria.Execute("COPY_RETRY", null);
                         }
                    )
                )
            );
            mainFlow.Transitions.Add(copyingRetry);

            Transition copyingIgnore = new Transition(copyingRunFailed, finishRunPage, messageIgnore);
            copyingIgnore.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Copy Ignore",
                         () =>
                         {
                             velnoria.Execute("COPY_IGNORE_FAILED", null);
                         }
                    )
                )
            );
            mainFlow.Transitions.Add(copyingIgnore);

            // Error is handled here only while running; during boot, Error leads to shutdown
            // instead.
            Transition runFailed = new Transition(runningPage, endingRunWitherror, StateMachine.VelnoRiaEventNames.Error);
            runFailed.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set termination reason to error",
                        () =>
                        {
                            guiEnvironment.TerminationReason = ChipRunTerminationReason.Error;
                        }
                    )
                )
            );
            mainFlow.Transitions.Add(runFailed);

            endingRunWitherror.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Ending on Error Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessage("Error - Aborting...");
                        }
                    )
                )
            );
            endingRunWitherror.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Ending on Error Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessage();
                        }
                    )
                )
            );

            mainFlow.Transitions.Add(new Transition(endingRunWitherror, savingRun, VelnoRiaEventNames.ThermocylerDisengaged));


            // abortRun records Abort and enters abortingRun, whose entry sends ABORT_PROTOCOL
            // before showing "Aborting...".
            Transition runAborted = new Transition(runningPage, abortingRun, abortRun);
            runAborted.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Set termination reason to abort",
                        () =>
                        {
                            guiEnvironment.TerminationReason = ChipRunTerminationReason.Abort;
                        }
                    )
                )
            );
            mainFlow.Transitions.Add(runAborted);

            abortingRun.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Abort Run",
                        () =>
                        {
                            velnoria.Execute("ABORT_PROTOCOL", null);
                        }
                    )
                )
            );

            abortingRun.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Aborting Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowMessage("Aborting...");
                        }
                    )
                )
            );

            abortingRun.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Aborting Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessage();
                        }
                    )
                )
            );

            // All three ending paths wait for ThermocylerDisengaged before saving.
            mainFlow.Transitions.Add(new Transition(abortingRun, savingRun, VelnoRiaEventNames.ThermocylerDisengaged));

            finishRunPage.EntryActions.Add(
               new CommandAction(
                   new DelegateCommand("Show finish page",
                       () =>
                       {
                           guiEnvironment.MainForm.SwitchPage(WizardPages.Finish);
                       }
                   )
               )
           );

            // finishRun ejects the chip after the run. finishRunKeepInside sends GO_IDLE and
            // returns to the start page without ejecting.
            Transition finishNext = new Transition(finishRunPage, afterChipEjecting, finishRun);
            wizard.Transitions.Add(finishNext);

            Transition finishIdle = new Transition(finishRunPage, startPage, finishRunKeepInside);
            finishIdle.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Go to idle state",
                        () =>
                        {
                            velnoria.Execute("GO_IDLE", null); 
                        }
                    )
                )
            );
            wizard.Transitions.Add(finishIdle);


            afterChipEjecting.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Trigger Eject after Run",
                        () =>
                        {
                            velnoria.Execute("EJECT", null);
                        }
                    )
                )
            );            
            
            afterChipEjecting.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Eject Message",
                        () =>
                        {
                            guiEnvironment.MainForm.ShowEjectLoadMessage(true);
                        }
                    )
                )
            );
            afterChipEjecting.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Eject Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideEjectLoadMessage();
                        }
                    )
                )
            );


            // EjectDone after the run opens the remove-chip prompt.
            wizard.Transitions.Add(new Transition(afterChipEjecting, removeChipPage, VelnoRiaEventNames.EjectDone));

            removeChipPage.EntryActions.Add(
                new CommandAction(
                    new DelegateCommand("Show Remove Chip Message",
                        () =>
                        {
                            // By the transitions below, acknowledging retracts the empty tray and
                            // returns to the start page, while ignoring leaves the tray out on
                            // startPageEjected.
                            guiEnvironment.MainForm.ShowMessageBox("Please remove the chip. If you have another chip to run, click on 'Continue with Another Chip Run' to leave the tray ejected. Otherwise, click on 'Done for Now'.", "Done for Now", "Continue with Another Chip Run");
                        }
                    )
                )
            );
            removeChipPage.ExitActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide Remove Chip Message",
                        () =>
                        {
                            guiEnvironment.MainForm.HideMessageBox();
                        }
                    )
                )
            );


            wizard.Transitions.Add(new Transition(removeChipPage, afterChipLoading, messageAck));
            wizard.Transitions.Add(new Transition(afterChipLoading, startPage, VelnoRiaEventNames.RunLoadingDone));

            Transition finishLeave = new Transition(removeChipPage, startPageEjected, messageIgnore);
            finishLeave.TransitionActions.Add(
                new CommandAction(
                    new DelegateCommand("Hide wizard page and show startup page",
                        () =>
                        {
                            guiEnvironment.MainForm.SwitchPage(WizardPages.None);
                            guiEnvironment.MainForm.ShowStartup(true);
                        }
                    )
                )
            );
            wizard.Transitions.Add(finishLeave);

            #endregion            

            #endregion


            #endregion
            #region Exception handling
            // Last-resort handler on the root machine for unhandled exceptions. Each step sits in
            // its own try block, so one failing step does not stop the later ones: power off or go
            // idle, stop, disconnect, close forms, exit. The process is ended with FailFast only
            // if Application.Exit itself throws.
            gui.AddEventAction(UnhandledExceptionEvent.DefaultName,
                new CommandAction(
                    new DelegateCommand("Turning off velnoria and triggering application exit",
                        () =>
                        {
                            try
                            {
                                if (velnoria is GUILocalClient)
                                {
                                    velnoria.Execute("TURN_OFF", null);
                                }
                                else
                                {
                                    velnoria.Execute("TRY_GO_IDLE", null);
                                }
                            }
                            catch
                            {
                                ;
                            }
                            try
                            {
                                guiEnvironment.Quit();
                                TriggerStop();
                                guiEnvironment.TriggerStop();
                            }
                            catch
                            {
                                ;
                            }
                            try
                            {
                                Program.Disconnect();
                            }
                            catch
                            {
                                ;
                            }


                            try
                            {
                                Program.CloseForms();
                            }
                            catch
                            {
                                ;
                            }
                            try
                            {
                                System.Windows.Forms.Application.Exit();
                            }
                            catch
                            {
                                // FailFast ends the process at once, with no further cleanup.
                                System.Environment.FailFast("Unhandled exception and unable to exit application - Critical error");
                            }
                        }
                    )
                )
            );
            #endregion
        }

        #region Utility functions
        /// <summary>
        /// Entry action of resumeProjectLoading. The device answers with RecoveryLoaded or
        /// InvalidLoadParameters, and that event decides the next state.
        /// </summary>
        private void ResumeProject()
        {
            velnoria.Execute("CREATE_FROM_RESUME", null);
        }

        /// <summary>
        /// Entry action of projectLoading. Without a template, the run is created at
        /// ChipRunInformation.Path; with one, it is created from TemplatePath. NewRunLoaded,
        /// TemplateLoaded or InvalidLoadParameters then decides the next state.
        /// </summary>
        private void LoadProject()
        {
            if (!guiEnvironment.ChipRunInformation.UseTemplate)
            {
                velnoria.Execute("CREATE_NEW_RUN", new string[] { guiEnvironment.ChipRunInformation.Path });
            }
            else
            {
                velnoria.Execute("CREATE_FROM_TEMPLATE", new string[] { guiEnvironment.ChipRunInformation.TemplatePath });
            }
        }

        /// <summary>
        /// Runs on the TemplateLoaded transition. It reads the run the device built from the
        /// template and copies its fields into the run edited in the GUI, keeping the same
        /// ChipRunInformation object.
        /// </summary>
        private void CopyTemplate()
        {
            // info must be non-null and must have a ReferenceDye, because both are dereferenced
            // below without checks.
            ChipRunInformation info = velnoria.Get("Environment.ChipRunInformation") as ChipRunInformation;

            guiEnvironment.ChipRunInformation.UseTemplate = true;
            guiEnvironment.ChipRunInformation.Name = info.Name;
            guiEnvironment.ChipRunInformation.Description = info.Description;
            // Path and ParsedPath are both set to the template's path.
            guiEnvironment.ChipRunInformation.ParsedPath = guiEnvironment.ChipRunInformation.Path = info.Path;
            guiEnvironment.ChipRunInformation.Application = info.Application;
            guiEnvironment.ChipRunInformation.Protocol = info.Protocol;
            guiEnvironment.ChipRunInformation.DIDSetup = info.DIDSetup;
            guiEnvironment.ChipRunInformation.GenotypeSetup = info.GenotypeSetup;
            guiEnvironment.ChipRunInformation.PostProcessingExecutable = info.PostProcessingExecutable;
            guiEnvironment.ChipRunInformation.PostProcessingArgument = info.PostProcessingArgument;

            //try and find reference dye
            guiEnvironment.ChipRunInformation.ReferenceDye = guiEnvironment.FindReferenceDyeByName(info.ReferenceDye.Name);

            //try and find probes
            guiEnvironment.ChipRunInformation.Probes.Clear();
            // Probes are matched by name against the environment's list, and unknown ones are
            // dropped. For example, template probes A, B and C with only A and C known give a list
            // of A then C.
            foreach (ProbeType p in info.Probes)
            {
                ProbeType probe = guiEnvironment.FindProbeByName(p.Name);

                if (probe != null)
                {
                    guiEnvironment.ChipRunInformation.Probes.Add(probe);
                }
            }


            // Refreshes the protocol viewer once the copy is complete.
            guiEnvironment.MainForm.UpdateProtocol();
        }
        #endregion

        // Launch sila service application
        private void StartSilaService()
        {
            // When a process is returned, its main window is pushed to the bottom of the window
            // stack; a null result skips that step.
            Process sila = SiLAService.StartSilaService();
            if (sila != null)
            {
                StackWindows.SetWindowBottomost(sila.MainWindowHandle);
            }

        }

        /// <summary>
        /// Used by the slave-mode exit condition and by the SlaveOff action. With auto-start off,
        /// exit is always allowed. Otherwise STATUS must be LOADED or IDLE, so RUNNING, any other
        /// text or null returns false.
        /// </summary>
        public bool AllowToExitSlave()
        {
            if (!guiEnvironment.AutoStartSiLAService)
            {
                return true;
            }

            string velnoriaStatus = velnoria.Get("STATUS") as string;

            if (velnoriaStatus == "LOADED" || velnoriaStatus == "IDLE")
            {
                return true;
            }

            return false;
        }

    }
}

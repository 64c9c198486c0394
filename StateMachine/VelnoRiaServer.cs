/*
 * Exposes a state-machine executor to automation clients. It subscribes to the executor's
 * environment, analysis and state events and republishes each one through DispatchEvent as a
 * category string plus an event name. Client commands go to Execute, which mostly checks the
 * current state or asks the executor whether an event would be accepted, then queues that event.
 * Set and Get read and write environment values by string key. The constructor fills the lookup
 * tables and the application-type list, so every handler and Get relies on them being complete
 * before events arrive. The destructor stops the optional HTTP status handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Automation;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;

namespace StateMachine
{
	/// <summary>
	/// Commands, parameters and events all pass through the executor given to the constructor; this
	/// class keeps no run state of its own except lookup tables and the application-type list.
	/// </summary>
	public class VelnoRiaServer : AutomationServer
	{
		/// <summary>
		/// Stays null when HTTP status is not supported or when creating or starting the handler
		/// throws; the destructor checks for null before stopping it.
		/// </summary>
		private VelnoRiaStatusHttpHandler httpHandler = null;

		/// <summary>
		/// Filled once in the constructor with every VelnoRiaApplications value except GeneEx, and
		/// returned as-is by Get("VELNORIA_APPLICATION_TYPES").
		/// </summary>
		private VelnoRiaApplicationItem[] velnoriaApplicationTypes;
		/// <summary>
		/// Every command, Get and Set reads state through this executor; it is assigned before any
		/// event subscription, because the subscriptions are made on its environments.
		/// </summary>
		private VelnoRiaExecutor executor;
		public VelnoRiaExecutor Executor
		{
			get 
			{ 
				return executor; 
			}
		}

		/// <summary>
		/// Appends a fixed suffix, so "abc" gives "abc - from VelnoRiaServer"; the ECHO command
		/// sends this text back as an event.
		/// </summary>
		public string Echo(string s)
		{
			return s + " - from VelnoRiaServer";
		}

		/// <summary>
		/// Maps a trigger event object, not its name, to the name it is republished under; only the
		/// handler that translates names reads it.
		/// </summary>
		private Dictionary<TriggerEvent, string> triggerEventTranslations = new Dictionary<TriggerEvent, string>();
		/// <summary>
		/// Category for each trigger event name subscribed to VelnoRiaServer_Triggered. A name
		/// missing here is republished as INTERNAL. Dictionary.Add throws on a duplicate key, so
		/// each name can be registered only once.
		/// </summary>
		private Dictionary<string, VelnoRiaEventCategories> triggerEventCategories = new Dictionary<string, VelnoRiaEventCategories>();
		/// <summary>
		/// Category for translated names; a translated name missing here, such as PROTOCOL_STARTED
		/// or PROTOCOL_DONE, is republished as INTERNAL.
		/// </summary>
		private Dictionary<string, VelnoRiaEventCategories> translatedEventCategories = new Dictionary<string, VelnoRiaEventCategories>();
		/// <summary>
		/// Passes a fixed name and number to the base server. It then hooks the HTTP handler, the
		/// environment, analysis and state events, and builds the application-type list. Each
		/// subscription below pairs with a category entry, so adding an event means adding both
		/// lines.
		/// </summary>
		public VelnoRiaServer(VelnoRiaExecutor executor)
            : base("velnoriaserver.rem", 8000)
		{
			// record the executor
			this.executor = executor;

			// create and start the http server
			if( AutomationStatusHttpHandler.IsSupported )
			{
				try
				{
					// Any exception from construction or Start is swallowed below, so a failing
					// status handler never stops the automation server from being created.
					httpHandler = new VelnoRiaStatusHttpHandler( executor );
					httpHandler.Start();
				}
				catch
				{
					// Resetting to null also clears a handler that was created but whose Start
					// threw, so the destructor will not try to stop it.
					httpHandler = null;
				}
			}

			// register for monitor and activity updates
			executor.VelnoRiaEnvironment.MonitorUpdated += new EventHandler(VelnoRiaEnvironment_MonitorUpdated);
			// Monitor updates go out as INTERNAL and activity updates as STATUS; both handlers
			// send only a fixed name, so clients must call Get to read the changed values.
			executor.VelnoRiaEnvironment.ActivityUpdated += new EventHandler(VelnoRiaEnvironment_ActivityUpdated);

			// register for notifications for analysis
			executor.AnalysisEnvironment.ProcessListChanged += new EventHandler(AnalysisEnvironment_ProcessListChanged);
			// The two analysis events use their own handlers with fixed INTERNAL categories, so
			// they are not entered in triggerEventCategories.
			executor.AnalysisEnvironment.Events[VelnoRiaAnalysisEventNames.Error].Triggered += new TriggerEventHandler(AnalysisError_Triggered);
			executor.AnalysisEnvironment.Events[VelnoRiaAnalysisEventNames.Ready].Triggered += new TriggerEventHandler(AnalysisReady_Triggered);

			// register other triggered events
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.BootDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			// Each name is mapped to STATUS, ERROR or INTERNAL; this category becomes the first
			// argument passed to DispatchEvent when the event fires.
			triggerEventCategories.Add(VelnoRiaEventNames.BootDone, VelnoRiaEventCategories.STATUS);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.BootInitDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.BootInitDone, VelnoRiaEventCategories.STATUS);
            this.executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.UpdateFirmware].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
            triggerEventCategories.Add(VelnoRiaEventNames.UpdateFirmware, VelnoRiaEventCategories.STATUS);
            this.executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.UpdateFirmwareDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add( VelnoRiaEventNames.UpdateFirmwareDone, VelnoRiaEventCategories.STATUS );
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.PowerNotPresent].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.PowerNotPresent, VelnoRiaEventCategories.STATUS);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.PowerPresent].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.PowerPresent, VelnoRiaEventCategories.STATUS);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.PowerPresentCancel].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.PowerPresentCancel, VelnoRiaEventCategories.STATUS);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.Error].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.Error, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.MajorError].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.MajorError, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.EjectDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.EjectDone, VelnoRiaEventCategories.STATUS);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.RunLoadingDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.RunLoadingDone, VelnoRiaEventCategories.INTERNAL);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.NoChip].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.NoChip, VelnoRiaEventCategories.ERROR);
			// This event is looked up and registered by a literal name rather than a
			// VelnoRiaEventNames member; the same literal must be used as the category key for the
			// lookup to match.
			executor.VelnoRiaEnvironment.Events["BARCODE_INVALID"].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add("BARCODE_INVALID", VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ChipBadVacuum].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.ChipBadVacuum, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ChipHasTape].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.ChipHasTape, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.BarcodeReadFailed].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.BarcodeReadFailed, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ShutdownDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.ShutdownDone, VelnoRiaEventCategories.STATUS);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.InvalidProtocol].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.InvalidProtocol, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.AutoExposureFailed].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.AutoExposureFailed, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.AutoFocusFailed].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.AutoFocusFailed, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.CaptureTimeFailed].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.CaptureTimeFailed, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ThermocylerDisengaged].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.ThermocylerDisengaged, VelnoRiaEventCategories.INTERNAL);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ThermocylerEngaged].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.ThermocylerEngaged, VelnoRiaEventCategories.INTERNAL);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.TemplateLoaded].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.TemplateLoaded, VelnoRiaEventCategories.INTERNAL);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.NewRunLoaded].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.NewRunLoaded, VelnoRiaEventCategories.INTERNAL);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.RecoveryLoaded].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.RecoveryLoaded, VelnoRiaEventCategories.INTERNAL);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.InvalidLoadParameters].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.InvalidLoadParameters, VelnoRiaEventCategories.ERROR);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ProtocolValidated].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.ProtocolValidated, VelnoRiaEventCategories.INTERNAL);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ProtocolCalibrated].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.ProtocolCalibrated, VelnoRiaEventCategories.INTERNAL);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.RunDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add(VelnoRiaEventNames.RunDone, VelnoRiaEventCategories.STATUS);
			// The two ready events also use literal names and are published as STATUS, next to the
			// READY_FOR_EJECT and READY_FOR_RUN events sent on state entry.
			executor.VelnoRiaEnvironment.Events["SYSTEM_READY"].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add("SYSTEM_READY", VelnoRiaEventCategories.STATUS);
			executor.VelnoRiaEnvironment.Events["SYSTEM_NOT_READY"].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			triggerEventCategories.Add("SYSTEM_NOT_READY", VelnoRiaEventCategories.STATUS);
			this.executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ProtocolSaveDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			this.triggerEventCategories.Add(VelnoRiaEventNames.ProtocolSaveDone, VelnoRiaEventCategories.INTERNAL);
			this.executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ProtocolSaveError].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			this.triggerEventCategories.Add(VelnoRiaEventNames.ProtocolSaveError, VelnoRiaEventCategories.ERROR);
			this.executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.CopySuccess].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
            this.triggerEventCategories.Add(VelnoRiaEventNames.CopySuccess, VelnoRiaEventCategories.INTERNAL);
            this.executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.CopyFailed].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered);
			this.triggerEventCategories.Add(VelnoRiaEventNames.CopyFailed, VelnoRiaEventCategories.ERROR);
			
			// register other triggered events which map to new events
			triggerEventTranslations.Add(executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.RunLoadingDone], "LOADED");
			// RunLoadingDone is subscribed twice, once to VelnoRiaServer_Triggered and once to the
			// translating handler, so each firing dispatches two events: its own name as INTERNAL
			// and "LOADED" as STATUS.
			translatedEventCategories.Add("LOADED", VelnoRiaEventCategories.STATUS);
			// No category is added for PROTOCOL_STARTED or PROTOCOL_DONE, so the translating
			// handler publishes them with the default INTERNAL category.
			triggerEventTranslations.Add(executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ProtocolParsed], "PROTOCOL_STARTED");
			triggerEventTranslations.Add(executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.NoInstructionEvent], "PROTOCOL_DONE");
			// Only the three events added to triggerEventTranslations above are attached to this
			// handler, so its dictionary lookup finds a name for every event it receives.
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.RunLoadingDone].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered_Translate);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.ProtocolParsed].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered_Translate);
			executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.NoInstructionEvent].Triggered += new TriggerEventHandler(VelnoRiaServer_Triggered_Translate);
			

			// register for state change notifications
			executor.FindState("READY_RUN").Entered += new EventHandler(VelnoRiaServer_ReadyRun);
			// Entering READY_RUN or IDLE both publish READY_FOR_EJECT, matching the two states
			// that Get("READY_FOR_EJECT") reports as true.
			executor.FindState("IDLE").Entered += new EventHandler(VelnoRiaServer_ReadyRun);
			executor.FindState("READY_PROTOCOL").Entered += new EventHandler(VelnoRiaServer_ReadyProtocol);

			// build the list of VelnoRia Application Types
			VelnoRiaApplications[] types = (VelnoRiaApplications[])Enum.GetValues(typeof(VelnoRiaApplications));
			// Sized one less than the number of enum values because GeneEx is skipped below; j
			// counts the filled slots, so the array is packed without gaps.
			velnoriaApplicationTypes = new VelnoRiaApplicationItem[types.Length - 1];
			int j = 0;
			for (int i = 0; i < types.Length; i++)
			{
				// GeneEx never appears in the published list; every other value gets an item whose
				// probe limits come from ChipRun's per-type rules.
				if (types[i] != VelnoRiaApplications.GeneEx)
				{
					VelnoRiaApplicationItem item = new VelnoRiaApplicationItem();
					item.Name = ChipRun.GetApplicationTypeName(types[i]);
					item.ApplicationType = types[i];
					// Types that do not allow single color need at least 2 probes; all other types
					// need 1.
					if (!ChipRun.ApplicationTypeAllowSingleColor(types[i]))
					{
						item.MinimumNumberOfProbes = 2;
					}
					else
					{
						item.MinimumNumberOfProbes = 1;
					}
					// Types without multiple color allow at most 1 probe. Multi-color types allow
					// 16, except GenotypingSNP, which is capped at 2.
					if (!ChipRun.ApplicationTypeAllowMultipleColor(types[i]))
					{
						item.MaximumNumberOfProbes = 1;
					}
					else
					{
						// Example: a GenotypingSNP type that allows both single and multiple color
						// gets a range of 1 to 2 probes, while another multi-color, single-color
						// type gets 1 to 16.
						if (item.ApplicationType == VelnoRiaApplications.GenotypingSNP)
						{
							item.MaximumNumberOfProbes = 2;
						}
						else
						{
							item.MaximumNumberOfProbes = 16;
						}
					}
					// Copied from ChipRun when the list is built, so a client reading the list
					// does not need to call ChipRun itself.
					item.RequireRealTimePCR = ChipRun.ApplicationTypeRequireRealTimeQPCR(types[i]);

					// j only advances for values that are kept, so after the loop j equals
					// velnoriaApplicationTypes.Length when GeneEx occurs exactly once in the enum.
					velnoriaApplicationTypes[j] = item;
					j++;
				}
			}
            
		}


		/// <summary>
		/// Republishes the analysis Ready trigger under its own event name, always with the
		/// INTERNAL category.
		/// </summary>
		private void AnalysisReady_Triggered(object sender, TriggerEventArgs args)
		{
			DispatchEvent(VelnoRiaEventCategories.INTERNAL.ToString(), VelnoRiaAnalysisEventNames.Ready);
		}

		private void AnalysisError_Triggered(object sender, TriggerEventArgs args)
		{
			DispatchEvent(VelnoRiaEventCategories.INTERNAL.ToString(), "ANALYSIS_ERROR");
		}
		/// <summary>
		/// Fires on any change to the analysis process list; clients receive only ANALYSIS_UPDATED
		/// and read the lists with Get("BLOCK_ITEMS"), "SAMPLE_ITEMS" or "ASSAY_ITEMS".
		/// </summary>
		private void AnalysisEnvironment_ProcessListChanged(object sender, EventArgs e)
		{
			DispatchEvent(VelnoRiaEventCategories.INTERNAL.ToString(), "ANALYSIS_UPDATED");
		}

		/// <summary>
		/// Shared by the READY_RUN and IDLE state Entered events; the sender is not examined, so
		/// both states produce the same event.
		/// </summary>
		private void VelnoRiaServer_ReadyRun(object sender, EventArgs e)
		{
			DispatchEvent(VelnoRiaEventCategories.STATUS.ToString(), "READY_FOR_EJECT");
		}

		/// <summary>
		/// Raised on entry to READY_PROTOCOL, the state that the CREATE_* and RUN_* commands
		/// require before they act.
		/// </summary>
		private void VelnoRiaServer_ReadyProtocol(object sender, EventArgs e)
		{
			DispatchEvent(VelnoRiaEventCategories.STATUS.ToString(), "READY_FOR_RUN");
		}

		private void VelnoRiaEnvironment_ActivityUpdated(object sender, EventArgs e)
		{
			DispatchEvent(VelnoRiaEventCategories.STATUS.ToString(), "ACTIVITY_UPDATED");
		}

		private void VelnoRiaEnvironment_MonitorUpdated(object sender, EventArgs e)
		{
			DispatchEvent(VelnoRiaEventCategories.INTERNAL.ToString(), "MONITOR_UPDATED");
		}

		/// <summary>
		/// Looks up the category by the trigger event's name and defaults to INTERNAL. For example,
		/// EjectDone goes out as STATUS, and a name never added to the table goes out as INTERNAL.
		/// </summary>
		private void VelnoRiaServer_Triggered(object sender, TriggerEventArgs args)
		{
			VelnoRiaEventCategories category;
			string stringCategory = VelnoRiaEventCategories.INTERNAL.ToString();
			if (triggerEventCategories.TryGetValue(args.TriggerEvent.Name, out category))
			{
				stringCategory = category.ToString();
			}
			DispatchEvent(stringCategory, args.TriggerEvent.Name, null);
		}

		private void VelnoRiaServer_Triggered_Translate(object sender, TriggerEventArgs args)
		{
			// The key is the trigger event object itself, the same objects that were added from
			// the Events collection in the constructor.
			string name = triggerEventTranslations[args.TriggerEvent];
			VelnoRiaEventCategories category;
			string stringCategory = VelnoRiaEventCategories.INTERNAL.ToString();
			if (translatedEventCategories.TryGetValue(name, out category))
			{
				stringCategory = category.ToString();
			}
			DispatchEvent(stringCategory, name, null);
		}

		// executes the provided command and returns true if successful; false otherwise
		protected override ExecuteResult Execute( string command, object[] arguments )
		{
			// implement the various commands
			if( command == "ECHO" )
			{
				// Commands are compared one by one as exact, case-sensitive strings, and the first
				// match returns. ECHO reads only arguments[0], casts it to string, and sends the
				// echoed text back through DispatchEvent.
				DispatchEvent( "ECHO", Echo((string) arguments[0]) );
				return ExecuteResult.OK;
			}
			// START_EXECUTOR and STOP_EXECUTOR call the executor directly and always report OK.
			if( command == "START_EXECUTOR" )
			{
				executor.Start();
				return ExecuteResult.OK;
			}
			if( command == "STOP_EXECUTOR" )
			{
				executor.Stop();
				return ExecuteResult.OK;
			}
			// Pattern used by most commands below: ask the executor whether the event would be
			// accepted in the current state, return INVALIDSTATE without queuing if not, otherwise
			// queue it and return OK. The queued event is handled later, so OK means accepted, not
			// finished.
			if (command == "POWER_PRESENT_ACK")
			{
				// operator acknowledges loss of power 
				// test out state machine event
				if (!executor.PreviewTriggerEventWithoutCondition(VelnoRiaEventNames.PowerPresentAck))
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// queue event handled in state machine "onPowerPresent"
				executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.PowerPresentAck]);
				return ExecuteResult.OK;
			}
			if (command == "POWER_PRESENT_CANCEL")
			{
				// operator cancel loss of power 
				// test out state machine event
				if (!executor.PreviewTriggerEventWithoutCondition(VelnoRiaEventNames.PowerPresentCancel))
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// queue event handled in state machine "onPowerPresentCancel"
				executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.PowerPresentCancel]);
				return ExecuteResult.OK;
			}
			// TurnOn is queued only when the machine is in OFF; in any other state nothing is
			// queued, yet the command still returns OK.
			if( command == "TURN_ON" || command == "OPEN_HARDWARE")
			{
				// State machine currently in an OFF state, turn it on.
				// Only allow TurnOn command when the state machine is 
				// in the correct state.
				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name == "OFF")
				{    // queue event handled in state machine "onTurnOn"
					executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.TurnOn]);
				}
				return ExecuteResult.OK;
			}
			// TURN_OFF is queued without any state check and always returns OK; whether it has any
			// effect is left to the state machine.
			if( command == "TURN_OFF" || command == "CLOSE_HARDWARE")
			{
				// queue event handled in state machine "onTurnOff"
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.TurnOff] );
				return ExecuteResult.OK;
			}
			// Eject is tried first. If it is not allowed, AbortProtocol is tried as a fallback,
			// and INVALIDSTATE is returned only when neither event would be accepted. This check
			// uses PreviewTriggerEvent, unlike the PreviewTriggerEventWithoutCondition used
			// elsewhere.
			if( command == "EJECT_ISENGAGE" || command == "EJECT")
			{
				// abort run and remove chip from block
				if (executor.PreviewTriggerEvent(VelnoRiaEventNames.Eject))
				{
					// queue event handled in state machine "onEject"
					// Chip is ejected at any point in the process.  Works like
					// an emergency stop and normal eject call.
					executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.Eject]);
					return ExecuteResult.OK;
				}
				else if (executor.PreviewTriggerEvent(VelnoRiaEventNames.AbortProtocol))
				{
					// Eject has no effect when running, but Abort will if chip
					// is still engaged.
					// queue event handled in state machine "onAbortProtocol"
					executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.AbortProtocol]);
					return ExecuteResult.OK;
				}
				else
				{
					return ExecuteResult.INVALIDSTATE;
				}
			}
			// TRY_GO_IDLE queues GoIdle with no preview and always returns OK; GO_IDLE below
			// checks the event first and can return INVALIDSTATE.
			if( command == "TRY_GO_IDLE" )
			{
				// queue event handled in state machine "onGoIdle"
				// "Try" to puts the system back in idle.  If the system is 
				// in 'MINORERROR' state it will come back to idle.
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.GoIdle] );
				return ExecuteResult.OK;
			}
			
			if( command == "GO_IDLE" )
			{

				if (!executor.PreviewTriggerEventWithoutCondition(VelnoRiaEventNames.GoIdle))
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// queue event handled in state machine "onGoIdle"
				// Waits until condition guard is clear, then puts the system back in idle.
				executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.GoIdle]);
				return ExecuteResult.OK;
			}
			
			// LOAD and LOAD_NO_CHIP / RETRACT follow the preview-then-queue pattern with different
			// events; neither takes arguments.
			if( command == "LOAD" )
			{

				if (!executor.PreviewTriggerEventWithoutCondition(VelnoRiaEventNames.LoadChip))
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// queue event handled in state machine "onLoad"
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.LoadChip] );
				return ExecuteResult.OK;
			}
			if( command == "LOAD_NO_CHIP" || command == "RETRACT" )
			{

				if (!executor.PreviewTriggerEventWithoutCondition(VelnoRiaEventNames.LoadNoChip))
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// queue event handled in state machine "onLoadNoChip"
				executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.LoadNoChip]);
				return ExecuteResult.OK;
			}
			// The four lamp commands call the environment synchronously; any exception becomes
			// FAILED instead of reaching the caller.
			if( command == "LAMP_ON" )
			{
				// turn lamp on
				try
				{
					executor.VelnoRiaEnvironment.SwitchLamp(true);
					return ExecuteResult.OK;
				}
				catch(Exception)
				{
					return ExecuteResult.FAILED;
				}
			}
			if( command == "LAMP_OFF" )
			{
				// turn lamp off
				try
				{
					executor.VelnoRiaEnvironment.SwitchLamp(false);
					return ExecuteResult.OK;
				}
				catch(Exception)
				{
					return ExecuteResult.FAILED;
				}
			}
			if( command == "LOCK_LAMP" )
			{
				// lock the lamp on
				try
				{
					executor.VelnoRiaEnvironment.LockLamp(true);
					return ExecuteResult.OK;
				}
				catch(Exception)
				{
					return ExecuteResult.FAILED;
				}
			}
			if( command == "RELEASE_LAMP" )
			{
				// release the lamp
				try
				{
					executor.VelnoRiaEnvironment.LockLamp(false);
					return ExecuteResult.OK;
				}
				catch(Exception)
				{
					return ExecuteResult.FAILED;
				}
			}
			if( command == "RESET_LAMP_COUNTDOWN_TIMER" )
			{
				// reset the lamp countdown timer
				try
				{
					executor.VelnoRiaEnvironment.ResetLampCountDownTimer();
					return ExecuteResult.OK;
				}
				catch(Exception)
				{
					return ExecuteResult.FAILED;
				}
			}
			if( command == "RESET_LAMP_LIFETIME" )
			{
				// reset the lamp lifetime
				try
				{
					executor.VelnoRiaEnvironment.ResetLampLifetime();
					return ExecuteResult.OK;
				}
				catch(Exception)
				{
					return ExecuteResult.FAILED;
				}
			}
			

			// Warnings about the camera or lamp not being ready are only logged; the skip event is
			// queued in either case and the command returns OK.
			if( command == "SKIP_WAIT_FOR_SYSTEM_READY" )
			{
				if (!executor.VelnoRiaEnvironment.IsCameraReady)
				{
					Logger.Log.Append("User ignored 'Camera No Ready' warning");
				}
				if (executor.VelnoRiaEnvironment.GetLampStatus() != LampStatus.READY)
				{
					Logger.Log.Append("User ignored 'Lamp No Ready' warning");
				}

				executor.QueueEvent(executor.Environment.Events["SKIP_WAIT_FOR_SYSTEM_READY"]);
				return ExecuteResult.OK;
			}

            // The barcode is stored before the state check, so it stays set on the environment
            // even when INVALIDSTATE is returned.
            if (command == "LOAD_WITH_BARCODE")
				{
					// make sure one and only one argument was supplied
					if ( arguments.Length == 0 || arguments[0] == null || !(arguments[0] is string) )
					{
						// no or invalid barcode string specified
						return ExecuteResult.INVALIDARGUMENTS;
					}

					// record the barcode for the upcoming load
					executor.VelnoRiaEnvironment.ChipBarcode = (string) arguments[0];

					if (!executor.PreviewTriggerEventWithoutCondition("LOAD_CHIP_WITH_BARCODE"))
					{
						return ExecuteResult.INVALIDSTATE;
					}

					// queue event handled in state machine "onLoad"
					executor.QueueEvent(executor.Environment.Events["LOAD_CHIP_WITH_BARCODE"]);
					return ExecuteResult.OK;
				}

			// ENGAGE checks EngageThermocyler before queuing; PREPARE_RUN_PROTOCOL below queues
			// the same event with no check.
			if( command == "ENGAGE" )
			{

				if (!executor.PreviewTriggerEventWithoutCondition(VelnoRiaEventNames.EngageThermocyler))
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// queue event handled in state machine "onPrepareRunProtocol"
				executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.EngageThermocyler]);
				return ExecuteResult.OK;
			}
			if( command == "ABORT_PROTOCOL" || command == "ABORT_RUN" )
			{

				if (!executor.PreviewTriggerEventWithoutCondition(VelnoRiaEventNames.AbortProtocol))
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// Set only after the preview succeeds, and before the event is queued, so the
				// state machine can see the flag when it handles AbortProtocol.
				executor.VelnoRiaEnvironment.IsAbortRequested = true;

				// queue event handled in state machine "onAbortProtocol"
				executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.AbortProtocol]);
				return ExecuteResult.OK;
			}
			if( command == "PREPARE_RUN_PROTOCOL" )
			{
				// queue event handled in state machine "onPrepareRunProtocol"
				executor.QueueEvent(executor.Environment.Events[VelnoRiaEventNames.EngageThermocyler]);
				return ExecuteResult.OK;
			}
			// Arguments are validated before the state, so a wrong type returns INVALIDARGUMENTS
			// even in the wrong state. The protocol is loaded synchronously, not queued as an
			// event, and only in NEW_RUN_LOADED.
			if( command == "LOAD_PROTOCOL" )
			{
				// make sure one and only one argument was supplied
				if ( arguments.Length == 0 || arguments[0] == null || !(arguments[0] is ProtocolInformation) )
				{
					// no or invalid eearguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "NEW_RUN_LOADED")
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// load RealTime protocol object
				ProtocolInformation protocolInformation = (ProtocolInformation) arguments[0];
				executor.VelnoRiaEnvironment.LoadProtocol(protocolInformation);

				return ExecuteResult.OK;
			}
			// Template and calibration loads both require TEMPLATE_LOADED and differ only in the
			// argument type and the environment method they call.
			if( command == "LOAD_PROTOCOL_TEMPLATE" )
			{
				// make sure one and only one argument was supplied
				if ( arguments.Length == 0 || arguments[0] == null || !(arguments[0] is ProtocolInformation) )
				{
					// no or invalid eearguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "TEMPLATE_LOADED")
				{
					return ExecuteResult.INVALIDSTATE;
                }

				// load RealTime protocol object
                ProtocolInformation protocolInformation = (ProtocolInformation)arguments[0];
                executor.VelnoRiaEnvironment.LoadProtocolTemplate(protocolInformation);

				return ExecuteResult.OK;
			}
			if( command == "LOAD_PROTOCOL_CALIBRATION" )
			{
				// make sure one and only one argument was supplied
				if ( arguments.Length == 0 || arguments[0] == null || !(arguments[0] is CalibrationInformation) )
				{
					// no or invalid arguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "TEMPLATE_LOADED")
				{
					return ExecuteResult.INVALIDSTATE;
                }

				// load RealTime protocol object
                CalibrationInformation calibrationInformation = (CalibrationInformation)arguments[0];
                executor.VelnoRiaEnvironment.LoadCalibration(calibrationInformation);

				return ExecuteResult.OK;
			}
			// The string argument is a path; ChipRunInformation.Load reads it with the
			// environment's current dyes and probes, so both must already be available. Any
			// exception from loading propagates to the caller.
			if( command == "LOAD_PROTOCOL_FROM_PATH" )
			{
				// make sure only one argument was supplied
				if ( arguments.Length == 0 || arguments[0] == null || !(arguments[0] is string) )
				{
					// no or invalid number of arguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "NEW_RUN_LOADED")
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// load the protocol from the specified path
				ChipRunInformation chipRunInformation = ChipRunInformation.Load((string) arguments[0], executor.VelnoRiaEnvironment.Dyes, executor.VelnoRiaEnvironment.Probes);

				// load the protocol contents
				executor.VelnoRiaEnvironment.LoadProtocol(chipRunInformation);
				
				return ExecuteResult.OK;
			}
			// Allowed only from RECOVERY_LOADED; the recovery run is started directly rather than
			// through a queued event.
			if( command == "RESUME_PROTOCOL" )
			{
				if ( executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "RECOVERY_LOADED" )
				{
					return ExecuteResult.INVALIDSTATE;
				}

				executor.VelnoRiaEnvironment.StartRecoveryRun();

                return ExecuteResult.OK; 
			}
			// CREATE_NEW_RUN, CREATE_FROM_TEMPLATE and CREATE_FROM_RESUME all require
			// READY_PROTOCOL; the first two take one non-null string argument, and the last takes
			// none.
			if( command == "CREATE_NEW_RUN" )
			{
				// make sure only one argument was supplied
				if( arguments.Length == 0 || arguments[0] == null || !(arguments[0] is string) )
				{
					// no or invalid number of arguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "READY_PROTOCOL")
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// create a new run with specified project/chip/run
				executor.VelnoRiaEnvironment.CreateNewRun((string) arguments[0]);

				return ExecuteResult.OK;
			}
			if( command == "CREATE_FROM_TEMPLATE" )
			{
				// make sure only one argument was supplied
				if( arguments.Length == 0 || arguments[0] == null || !(arguments[0] is string) )
				{
					// no or invalid number of arguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "READY_PROTOCOL")
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// create a new run from the template
				executor.VelnoRiaEnvironment.CreateRunFromTemplate((string) arguments[0]);

				return ExecuteResult.OK;
			}
			if( command == "CREATE_FROM_RESUME" )
			{
				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "READY_PROTOCOL")
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// create a new run from the last machine state/protocol
				executor.VelnoRiaEnvironment.CreateRunFromRecovery();

				return ExecuteResult.OK;
			}
			// The run ID is read before the state check, but nothing is started unless the machine
			// is in READY_PROTOCOL.
			if( command == "RUN_PROTOCOL" )
			{
				// make sure only one argument was supplied
				if( arguments.Length == 0 || arguments[0] == null || !(arguments[0] is string) )
				{
					// no or invalid number of arguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				string runID = (string)arguments[0];

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "READY_PROTOCOL")
				{
					return ExecuteResult.INVALIDSTATE;
				}

				executor.VelnoRiaEnvironment.RunAutomationProtocol(runID);
				return ExecuteResult.OK;
			}
			// Exactly two non-null string arguments are required, so a third argument is rejected
			// as well. RUN_PROJECT below checks its arguments the same way.
			if( command == "RUN_CHIP_RUN" )
			{
				// make sure two arguments were supplied
				if( arguments.Length != 2 || arguments[0] == null || !(arguments[0] is string) || arguments[1] == null || !(arguments[1] is string))
				{
					// no or invalid number of arguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				string projectName = (string)arguments[0];
				string chipRunName = (string)arguments[1];

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "READY_PROTOCOL")
				{
					return ExecuteResult.INVALIDSTATE;
				}

				executor.VelnoRiaEnvironment.RunAutomationChipRun(projectName, chipRunName);
				return ExecuteResult.OK;
			}
			if (command == "RUN_PROJECT")
			{
				// make sure two arguments were supplied
				if (arguments.Length != 2 || arguments[0] == null || !(arguments[0] is string) || arguments[1] == null || !(arguments[1] is string))
				{
					// no or invalid number of arguments
					return ExecuteResult.INVALIDARGUMENTS;
				}

				string projectName = (string)arguments[0];
				string chipRunName = (string)arguments[1];

				if (executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "READY_PROTOCOL")
				{
					return ExecuteResult.INVALIDSTATE;
				}

				executor.VelnoRiaEnvironment.RunAutomationProject(projectName, chipRunName);
				return ExecuteResult.OK;
			}
			// The retry, cancel and ignore commands queue their events with no state check and
			// always return OK.
			if( command == "CANCEL_RUN" )
			{
				// queue event handled in state machine "onCancelRun"
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.CancelRun] );
				return ExecuteResult.OK;
			}
			if( command == "SAVE_RETRY" )
			{
				// queue event handled in state machine "onSaveRetry"
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.SaveRetry] );
				return ExecuteResult.OK;
			}
			if( command == "COPY_RETRY" )
			{
				// queue event handled in state machine "onCopyRetry"
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.CopyRetry] );
				return ExecuteResult.OK;
			}
			if( command == "SAVE_IGNORE_FAILED" || command == "IGNORE_SAVE_ERROR" )
			{
				// queue event handled in state machine "onSaveIgnoreFailed"
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.SaveIgnoreFailed] );
				return ExecuteResult.OK;
			}
			if( command == "COPY_IGNORE_FAILED" || command == "IGNORE_COPY_ERROR" )
			{
				// queue event handled in state machine "onCopyIgnoreFailed"
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.CopyIgnoreFailed] );
				return ExecuteResult.OK;
			}
			
			// Chip presence can be checked only from IDLE or EJECTED; every other state returns
			// INVALIDSTATE.
			if ( command == "CHECK_CHIP_PRESENCE" )
			{
				if ( executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "IDLE" && executor.CurrentActiveStates[executor.VelnoRiaMachine].Name != "EJECTED" )
				{
					return ExecuteResult.INVALIDSTATE;
				}

				// queue event handled in state machine "onCheckingChip"
				executor.QueueEvent( executor.Environment.Events[VelnoRiaEventNames.CheckingChip] );
				return ExecuteResult.OK;
			}
			// Reached only when no command string matched, including a command sent with the wrong
			// case.
			return ExecuteResult.NOTIMPLEMENTED;
		}

		// Set batch parameters.  These are all set at one time in a batch
		protected override void Set( string parameter, object value )
		{
			// Run Information

			// “BARCODE” - barcode assigned to the upcoming run; this barcode may be automatically read by a connected barcode scanner or may be set manually using this command.
			if( parameter == "BARCODE" )
			{
				// Each value is cast directly to the type the key expects, such as string, bool or
				// DateTime; a value of another type throws InvalidCastException.
				executor.VelnoRiaEnvironment.ChipBarcode = (string) value;
				return;
			}

			if( parameter == "SKIP_BARCODE_SCAN" )
			{
				executor.VelnoRiaEnvironment.SkipBarcodeScan = (bool) value;
				return;
			}

			// The first chip definition whose ManufactureID equals the given id is selected. When
			// none matches, List.Find returns null and ChipDefinition is cleared, which the
			// CHIP_DEFINITION_* getters treat as no chip definition.
			if ( parameter == "CHIP_DEFINITION_ID" )
			{
				string id = (string) value;
				executor.VelnoRiaEnvironment.ChipDefinition = executor.VelnoRiaEnvironment.ChipDefinitions.Find(
					delegate( ChipDefinition definition )
					{
						return ( definition.ManufactureID == id );
					});
				return;
			}

			if (parameter == "LAMP_AFTER_HOUR_TIME")
			{
				executor.VelnoRiaEnvironment.SetLampAfterHourTime((DateTime) value);
				return;
			}

			// The value is ignored for this key; setting it only triggers the reset, just like the
			// RESET_LAMP_LIFETIME command.
			if (parameter == "RESET_LAMP_LIFETIME")
			{
				executor.VelnoRiaEnvironment.ResetLampLifetime();
				return;
			}

			// Clears the stored presence to null, which Get("CHIP_PRESENCE") then returns until a
			// new value is set.
			if (parameter == "RESET_CHIP_PRESENT")
			{
				executor.VelnoRiaEnvironment.IsChipPresent = null;
				return;
			}

			// Keys are matched exactly; any other key throws, so the batch caller sees an unknown
			// parameter as an exception.
			throw new ArgumentException("Unknown Parameter");
		}

		// Gets a state value
		public override object Get( string parameter )
		{
			// “READY_FOR_EJECT” - return ready for eject status
			if( parameter == "READY_FOR_EJECT" )
			{
				// Returns the strings "True" or "False", not a bool. A null current state gives
				// "False", and only READY_RUN or IDLE give "True".
				if ( executor.VelnoRiaMachine.CurrentState == null )
				{
					return "False";
				}
				return ( executor.VelnoRiaMachine.CurrentState.Name == "READY_RUN" 
					|| executor.VelnoRiaMachine.CurrentState.Name == "IDLE" ).ToString();
			}
			
			// “IS_OFF” - return OFF status
			if( parameter == "IS_OFF" )
			{
				// Unlike READY_FOR_EJECT, this returns a boolean and reads the active state
				// through CurrentActiveStates.
				return executor.CurrentActiveStates[executor.VelnoRiaMachine].Name == "OFF";
			}

			// "LAMP_STATUS" - return lamp status enum
			if (parameter == "LAMP_STATUS")
			{
				return executor.VelnoRiaEnvironment.GetLampStatus();
			}

			// "LAMP_STATUS_STRING" - return lamp status string
			if (parameter == "LAMP_STATUS_STRING")
			{
				LampStatus lampstatus = executor.VelnoRiaEnvironment.GetLampStatus();
				return lampstatus.ToString();
			}

			// "LAMP_AFTER_HOUR_TIME" - return lamp after timer time
			if (parameter == "LAMP_AFTER_HOUR_TIME")
			{
				return executor.VelnoRiaEnvironment.GetLampAfterHourTime();
			}

			// “STATUS” - status enum value (e.g., Readying, Ejecting, Ready, Running, Cancelling, etc.)
			if (parameter == "STATUS")
			{
				VelnoRiaStatus status = executor.VelnoRiaStatus;
				return status.ToString();
			}

			// “LAMP_WARMUP_REMAINING_TIME” - timer showing the remaining warm-up time for the lamp during offline status.
			if( parameter == "LAMP_WARMUP_REMAINING_TIME" )
			{
				return executor.VelnoRiaEnvironment.GetLampWarmUpRemainingTime();
			}

			// "LAMP_COUNTDOWN_REMAINING_TIME" - timer showing the remaining using countdown time for the lamp during Standyby status.
			if (parameter == "LAMP_COUNTDOWN_REMAINING_TIME")
			{
				return executor.VelnoRiaEnvironment.GetLampCountDownRemainingTime();
			}

			// “LAMP_INFORMATION” - hardware structure reporting lamp information
			if (parameter == "LAMP_INFORMATION")
			{
				return executor.VelnoRiaEnvironment.GetLampInformation();
			}
			
			// “LAMP_SERVICE_WARNING” - boolean value indicating whether lamp service is needed
			if( parameter == "LAMP_SERVICE_WARNNING" )
			{
				// The lamp information is nullable. Null, or used lifetime at or below lifetime,
				// gives false: lifetime 1000 with used 1000 gives false, and used 1001 gives true.
				LampInformation? lampInfo = executor.VelnoRiaEnvironment.GetLampInformation();
				if (lampInfo != null)
				{
					if (lampInfo.Value.UsedLifetime > lampInfo.Value.Lifetime)
					{
						return true;
					}
				}
				return false;
			}

			// “LAST_ERROR” - string describing the last error/faulting (e.g., insufficient vacuum, obscured lamp, error code, etc.)
			if( parameter == "LAST_ERROR" || parameter == "LAST_ERROR_DESCRIPTION" )
			{
				// Both key spellings return the same environment value; the analysis keys below
				// read the analysis environment's LastError instead.
				return executor.VelnoRiaEnvironment.LastError;
			}
			if( parameter == "LAST_ANALYSIS_ERROR" || parameter == "LAST_ANALYSIS_ERROR_DESCRIPTION" )
			{
				return executor.AnalysisEnvironment.LastError;
			}

			// "BARCODE" - string value of the last chip barcode scanned
			if( parameter == "BARCODE" )
			{
				return executor.VelnoRiaEnvironment.ScanBarcode;
			}


			// “IS_CHIP_BLOCK_TRACKING” - boolean value reflecting whether or not the chip definition is marked as block tracking.
			if( parameter == "IS_CHIP_BLOCK_TRACKING" )
			{
				// A missing chip definition reads as false rather than throwing;
				// CHIP_DEFINITION_FOUND and CHIP_DEFINITION_NAME guard for null the same way.
				if (executor.VelnoRiaEnvironment.ChipDefinition != null)
				{
					return executor.VelnoRiaEnvironment.ChipDefinition.ChipBlockTracking;
				}
				else
				{
					return false;
				}
			}
			// “CHIP_DEFINITION” - returns the type of chip inserted (e.g., 135.48, 192.24, etc.)
			if( parameter == "CHIP_DEFINITION" )
			{
				return executor.VelnoRiaEnvironment.ChipDefinition;
			}
			
			if ( parameter == "CHIP_DEFINITION_FOUND" )
			{
				return executor.VelnoRiaEnvironment.ChipDefinition != null;
			}

			if ( parameter == "CHIP_DEFINITION_NAME" )
			{
				if(executor.VelnoRiaEnvironment.ChipDefinition != null)
				{
					return executor.VelnoRiaEnvironment.ChipDefinition.Type;
				}
				else
				{
					return "";
				}
			}

			if ( parameter == "CHIP_DEFINITION_APPLICATION_TYPES" )
			{
				// With no chip definition this returns the enum's default value. Otherwise
				// ApplicationTypes is cast to VelnoRiaApplications, so several types can come back
				// combined in one value.
				if (executor.VelnoRiaEnvironment.ChipDefinition == null)
				{
					return default(VelnoRiaApplications);
				}
				return (VelnoRiaApplications) executor.VelnoRiaEnvironment.ChipDefinition.ApplicationTypes;
			}

			if( parameter == "CHIP_DEFINITION_LIST" )
			{
				// Projects each definition to just its ManufactureID and Type; the ID is the value
				// that Set("CHIP_DEFINITION_ID") matches against.
				return executor.VelnoRiaEnvironment.ChipDefinitions.ConvertAll<ChipDefinitionItem>(
					delegate(ChipDefinition definition)
					{
						return new ChipDefinitionItem
						{
							ID = definition.ManufactureID,
							Type = definition.Type
						};
					}).ToArray();
			}

			if ( parameter == "VELNORIA_APPLICATION_TYPES" )
			{
				return velnoriaApplicationTypes;
			}


			if ( parameter == "PROBES" )
			{
				return executor.VelnoRiaEnvironment.Probes;
			}

			if ( parameter == "REFERENCE_DYES" )
			{
				// Returns a new array of only the dyes flagged as usable as passive reference, in
				// the environment's order; an empty array when none qualify.
				List<Dye> dyes = new List<Dye>();
				foreach ( Dye dye in executor.VelnoRiaEnvironment.Dyes )
				{
					if ( dye.bCanBeUsedAsPassiveReference )
					{
						dyes.Add(dye);
					}
				}
				return dyes.ToArray();
			}

			if ( parameter == "GENOTYPE_SETUPS" )
			{
				List<GenoTypeLabelingSetup> setups = new List<GenoTypeLabelingSetup>();
				// Every .glb file in the genotype label folder is opened; files that throw or open
				// as null are skipped silently, so the result may hold fewer setups than there are
				// files.
				string[] files = Directory.GetFiles(DATACOLLECTION_WRITTABLE_FILE_PATH.GenoTypeLabelPath, "*.glb");
				foreach (string file in files)
				{
					try
					{
						GenoTypeLabelingSetup setup = GenoTypeLabelingSetup.Open(file);
						if ( setup != null )
						{
							setups.Add(setup);
						}
					}
					catch {}
				}
				return setups.ToArray();
			}
			
			// “LOCATION” - current run/protocol location (e.g., repeat 3, step 2, slice 4)
			
			if( parameter == "LOCATION" )
			{
				// Location indexes are zero-based and shown one-based: repeat 2, segment 0, slice
				// 3 gives "3:1:4". Null when no instruction is current.
				if ( executor.VelnoRiaEnvironment.CurrentInstruction != null )
				{
					ProtocolLocation location = executor.VelnoRiaEnvironment.CurrentInstruction.Location;
					return string.Format("{0}:{1}:{2}", location.OriginalProtocolRepeat+1, location.OriginalProtocolSegmentIndex+1, location.OriginalProtocolSliceIndex+1);
				}
				else
				{
					return null;
				}
			}
			
			// “REMAINING_TIME” - current remaining time
			if ( parameter == "REMAINING_TIME" )
				{
				    return executor.VelnoRiaEnvironment.ProtocolRemainingTime;
				}
			// “PCR_CYCLE” - current location within the PCR steps (e.g., 4 of 30)
			if ( parameter == "PCR_CYCLE" )
			{
				// PCRCycle is zero-based, so cycle 3 is returned as "4"; null when no instruction
				// is current.
				if ( executor.VelnoRiaEnvironment.CurrentInstruction != null )
				{
					return (executor.VelnoRiaEnvironment.CurrentInstruction.PCRCycle + 1).ToString();
				}
				else
				{
					return null;
				}
			}
			
			if ( parameter == "PCR_CYCLE_DISPLAY" )
			{
				if ( executor.VelnoRiaEnvironment.CurrentInstruction != null )
				{
					// Melting and end-point protocols report "-1" instead of a cycle number; other
					// protocols report the same one-based cycle as PCR_CYCLE.
					if ( executor.VelnoRiaEnvironment.IsMeltingProtocol || executor.VelnoRiaEnvironment.IsEndPointProtocol )
					{
						return "-1";
					}
					return (executor.VelnoRiaEnvironment.CurrentInstruction.PCRCycle + 1).ToString();
				}
				else
				{
					return null;
				}
			}

			// “Current activity” - string describing current activity (e.g., Loading Chip, Ejecting Chip, Sealing Inlet Holes, Equilizing Probe Concentration, Imaging, etc.)
			if ( parameter == "ACTIVITY" )
			{
				return executor.VelnoRiaEnvironment.CurrentActivity;
			}

			if (parameter.StartsWith("Monitor."))
			{
				// Only the second dot-separated part is used as the key: "Monitor.Temp" and
				// "Monitor.Temp.X" both read the "Temp" entry.
				string[] names = parameter.Split(new char[] { '.' });
				return executor.VelnoRiaEnvironment.MonitoredValues[names[1]].UnitValue;
			}

            // "CACHE_PATH" - path to where the cache is stored on the VelnoRia
            if (parameter == "CACHE_PATH")
            {
                return executor.VelnoRiaEnvironment.CachePath;
            }

			// “PROGRESS” - current run/protocol progress (e.g., 34%, 45%, etc.)
			if (parameter == "PROGRESS")
			{
				// Progress is nullable; without a value this returns null rather than a string.
				if (executor.VelnoRiaEnvironment.CurrentProgress.HasValue)
				{
					return executor.VelnoRiaEnvironment.CurrentProgress.Value.ToString();
				}
				else
				{
					return null;
				}
				
			}
			
			// “IS_CHIP_BLOCK_BASED” - boolean value reflecting whether or not the chip definition is block based.
			if ( parameter == "IS_CHIP_BLOCK_BASED" )
			{
				// Block-based means more than one block: a 1 by 1 layout gives false, and 2 by 1
				// or larger gives true.
				if (executor.VelnoRiaEnvironment.ChipDefinition != null)
				{
					return ( executor.VelnoRiaEnvironment.ChipDefinition.CamberInformation.NumOfBlocks.X * executor.VelnoRiaEnvironment.ChipDefinition.CamberInformation.NumOfBlocks.Y ) > 1;
				}
				else
				{
					return false;
				}
			}
			
			// “MAX_CAMERA_TEMP” - returns the highest temperature for all cameras in the Velnoria
			if ( parameter == "MAX_CAMERA_TEMP" )
			{
				return executor.VelnoRiaEnvironment.GetMaximumCameraTemperature();
			}
			// “MIN_CAMERA_TEMP” - returns the lowest temperature for all cameras in the Velnoria
			if ( parameter == "MIN_CAMERA_TEMP" )
			{
				return executor.VelnoRiaEnvironment.GetMinimumCameraTemperature();
			}

			// "SYSTEM_READY_STATUS" - returns lamp status and camera temperatures
			if (parameter == "SYSTEM_READY_STATUS")
			{
				// Collects lamp readiness, camera readiness and both camera temperature limits in
				// one object, so one call answers what SKIP_WAIT_FOR_SYSTEM_READY logs about.
				SystemReadyStatus status =
					new SystemReadyStatus()
					{
						IsLampReady = executor.VelnoRiaEnvironment.GetLampStatus() == LampStatus.READY,
						MaxCameraTemperature = executor.VelnoRiaEnvironment.GetMaximumCameraTemperature(),
						MinCameraTemperature = executor.VelnoRiaEnvironment.GetMinimumCameraTemperature(),
						IsCameraReady = executor.VelnoRiaEnvironment.IsCameraReady,
					};

				return status;
			}

			if (parameter == "BLOCK_ITEMS")
			{
				return executor.AnalysisEnvironment.Blocks;
			}

			if (parameter == "SAMPLE_ITEMS")
			{
				return executor.AnalysisEnvironment.Samples;
			}

			if (parameter == "ASSAY_ITEMS")
			{
				return executor.AnalysisEnvironment.Assays;
			}

			if (parameter == "ANALYSIS_NUMBER_OF_SHOTS")
			{
				return executor.AnalysisEnvironment.NumberOfShots;
			}

			if (parameter == "EXPOSURE_TIMES")
			{
				// Slot 0 holds the reference dye exposure, followed by one slot per probe in list
				// order; with 3 probes the array has 4 entries.
				decimal[] exposures = new decimal[1 + executor.VelnoRiaEnvironment.ChipRunInformation.Probes.Count];
				exposures[0] = executor.VelnoRiaEnvironment.ChipRunInformation.ReferenceDyeExposure;
				for ( int i = 0; i < (executor.VelnoRiaEnvironment.ChipRunInformation.Probes.Count); i++)
				{
					// Each probe's exposure is looked up by using the probe itself as the key into
					// ProbesExposure.
					exposures[i+1] = executor.VelnoRiaEnvironment.ChipRunInformation.ProbesExposure[executor.VelnoRiaEnvironment.ChipRunInformation.Probes[i]];
				}

				return exposures;
			}

			if (parameter.StartsWith("Environment."))
			{
				// Walks a chain of properties by reflection, starting at the executor's
				// environment: "Environment.A.B" reads property A, then property B of that value.
				// Each name must be a public property of the previous value's runtime type.
				object deep = executor.Environment;
				string[] names = parameter.Remove(0, "Environment.".Length).Split(new char[] { '.' });
				for (int i = 0; i < names.Length; i++)
				{
					deep = deep.GetType().GetProperty(names[i]).GetValue(deep, null);
				}
				return deep;
			}

			// "FIRMWARE_VERSION" - firmware version of the thermocycler
			if (parameter == "FIRMWARE_VERSION")
			{
				return executor.VelnoRiaEnvironment.FirmwareVersion;
			}

			// "IS_LIGHT_BOX_OPEN", "IS_SHUTTLE_COVER_OPEN" - EP1 doors; the VelnoRia has neither
			if (parameter == "IS_LIGHT_BOX_OPEN" || parameter == "IS_SHUTTLE_COVER_OPEN")
			{
				// Always false for both keys.
				return false;
			}

			// gets if chip is present in VelnoRia chip holder
			if (parameter == "CHIP_PRESENCE")
			{
				return executor.VelnoRiaEnvironment.IsChipPresent;
			}

			// “TYPE_OF_INSTRUMENT” - velnoria
			if (parameter == "TYPE_OF_INSTRUMENT")
			{
				return "VELNORIA";
			}


			// Only exact keys and the two prefixes above are recognized; anything else throws.
			throw new ArgumentException("Unknown Parameter");
		}

		// Gets a state value
		public override object Get( string parameter, object[] arguments )
		{
			// Each data key expects arguments[0] to be the item and arguments[1] an int index;
			// other types throw InvalidCastException on the cast.
			if (parameter == "BLOCK_DATA")
			{
				BlockItem blockItem = (BlockItem) arguments[0];
				int index = (int) arguments[1];
				return executor.AnalysisEnvironment.GetBlockData(blockItem, index);
			}

			if (parameter == "SAMPLE_DATA")
			{
				SampleItem sampleItem = (SampleItem) arguments[0];
				int index = (int) arguments[1];
				return executor.AnalysisEnvironment.GetSampleData(sampleItem, index);
			}

			if (parameter == "ASSAY_DATA")
			{
				AssayItem assayItem = (AssayItem) arguments[0];
				int index = (int) arguments[1];
				return executor.AnalysisEnvironment.GetAssayData(assayItem, index);
			}

			// Keys without arguments are not tried here; they must go through the single-argument
			// Get.
			throw new ArgumentException("Unknown Parameter");
		}
		/// <summary>
		/// Runs on finalization, so stopping the HTTP handler happens only when the garbage
		/// collector collects the server.
		/// </summary>
		~VelnoRiaServer()
		{
			// Null when the handler was never started or failed to start; any error while stopping
			// is swallowed so the finalizer never throws.
			if( httpHandler != null )
			{
				// try and stop the http handler; ignore any errors
				try
				{
					httpHandler.Stop();
				}
				catch
				{
				}
			}
		}
	}
}

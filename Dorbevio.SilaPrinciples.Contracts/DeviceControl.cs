/*
 * Runs device control commands (identification, status, reset, lock, unlock, initialize, pause,
 * continue, abort) against a state machine, a lock object and a shared list of running commands.
 * Each command method checks its request id and lock id on the calling thread. The asynchronous
 * commands then return AsynchronousCommandAccepted at once and do the work on a Task. That Task
 * registers the command's description, changes state, builds a result and reports it through an
 * IDeviceCommand's ResponseAction or an event receiver proxy, then removes the description. The
 * CommandDescription list is the registry of running commands: request ids are checked against it,
 * GetStatus returns it as sub-states, and Reset clears it. Reset stores the event receiver
 * endpoint that every later response event goes to, and every command stamps its synchronous
 * response duration in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Dorbevio.API.Tracing.Logging;
using Dorbevio.API.Utilities.Utility.Converter;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
using Dorbevio.SilaPrinciples.Contracts.DeviceCommands;
using System.ServiceModel;

namespace Dorbevio.SilaPrinciples.Contracts
{
    /// <summary>
    /// One instance is shared by the request thread and by every background task it starts, since
    /// each task lambda captures this. Properties such as DeviceId, ResetData, StateWatcher and
    /// EventReceiverEndpointAddress can therefore change while a task is still running.
    /// </summary>
    public class DeviceControl
    {
        /// <summary>
        /// Single logger for the class, used by the background tasks to trace start, finish,
        /// sending and send failures of each command.
        /// </summary>
        private static readonly ILog Log = LogProvider.GetLoggerFor(typeof(DeviceControl));

	    /// <summary>
	    /// The caller supplies both state machines. The command list and the lock are created here,
	    /// so CommandDescription is non-null after construction unless a derived class replaces it
	    /// through the protected setter. DeviceIdentification, DeviceId, the endpoint address,
	    /// ResetData and StateWatcher stay null until Configure or Reset assigns them.
	    /// </summary>
	    public DeviceControl(SilaStateMachine silaStateMachine, SilaSubStateMachine silaSubStateMachine)
	    {
	        StateMachine = silaStateMachine;
	        SubStateMachine = silaSubStateMachine;
	        CommandDescription = new List<ComplexTypes.CommandDescription>();
	        DeviceLock = new DeviceLock();
	    }

        #region Public Properties
        
        /// <summary>
        /// Set only by Configure. Every background task and the success path of
        /// GetDeviceIdentification read its SiLADeviceClass, so Configure has to run before those
        /// commands, or the dereference throws a NullReferenceException.
        /// </summary>
        public ComplexTypes.SiLA_DeviceIdentification DeviceIdentification { get; private set; }

	    /// <summary>
	    /// Assigned from the deviceId argument of Reset inside its background task, so it is null
	    /// until the first reset task reaches that point. CheckDeviceIdOk calls Equals on it and
	    /// therefore needs a value first.
	    /// </summary>
	    public string DeviceId { get; protected set; }

        /// <summary>
        /// Snapshot of the arguments of the last reset that reached standby. A reset that fails
        /// leaves the earlier snapshot in place.
        /// </summary>
        public ResetData ResetData { get; set; }

        /// <summary>
        /// Holds the lock state that GetStatus reports through Locked and PmsId. CheckLockOk is
        /// consulted on the calling thread, but Lock and Unlock are only called from the background
        /// tasks in this class.
        /// </summary>
        protected DeviceLock DeviceLock { get; set; }

        /// <summary>
        /// Destination of every response event sent through EventReceiverClientProxy here,
        /// including those of LockDevice, UnlockDevice, Pause, DoContinue and the proxy paths of
        /// Initialize and Abort. Reset assigns it synchronously, before its task starts.
        /// </summary>
        public EndpointAddress EventReceiverEndpointAddress { get; set; }

        /// <summary>
        /// Commands ask it with CanSet during the synchronous admission checks. SetState and
        /// ErrorMe are only called from inside the background tasks.
        /// </summary>
        public SilaStateMachine StateMachine { get; protected set; }

        public SilaSubStateMachine SubStateMachine { get; protected set; }

        /// <summary>
        /// Replaced on each reset that reaches standby: the old watcher is stopped and a new one
        /// for that reset's event receiver URI is created and started.
        /// </summary>
        public StateWatcher StateWatcher { get; protected set; }

        /// <summary>
        /// Shared by the request thread and the background tasks, so every use locks the list itself.
        /// </summary>
        public List<ComplexTypes.CommandDescription> CommandDescription { get; protected set; }

        #endregion


        #region Public Methods

        /// <summary>
        /// Only stores the identification; nothing here checks its contents, and a later call
        /// simply overwrites it.
        /// </summary>
        public void Configure(ComplexTypes.SiLA_DeviceIdentification deviceIdentification)
        {
            DeviceIdentification = deviceIdentification;
        }

        /// <summary>
        /// The answer comes entirely from DeviceLock, which decides what counts as a matching lock
        /// id.
        /// </summary>
        public bool CheckLockOk(string lockId)
        {
            return DeviceLock.CheckLockOk(lockId);
        }

        /// <summary>
        /// The comparison uses the invariant culture and ignores case, so a stored "Dev-1" matches
        /// a requested "DEV-1".
        /// </summary>
        public bool CheckDeviceIdOk(string deviceId)
        {
	        return DeviceId.Equals(deviceId, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A request id passes only when no description with that id is currently in the list. Ids
        /// therefore have to be unique among running commands, not over all time: once
        /// RemoveCommand or ResetCommands drops a description, its id can be used again. Example:
        /// with a running command of requestId 5 in the list, asking for 5 returns false and a null
        /// description, while asking for 6 returns true and a new description holding only
        /// requestId 6. The new description is not added here; callers add it later, usually inside
        /// their task.
        /// </summary>
        public bool CheckRequestIdOk(int requestId, out ComplexTypes.CommandDescription commandDescription)
        {
            // Guards the lock statement below, which throws on a null object, in case a derived
            // class sets the list to null through the protected setter.
            if (CommandDescription == null)
            {
                commandDescription = null;
                return false;
            }

            ComplexTypes.CommandDescription firstRequestIdIsAlreadyInCommandDescription;
            // Every reader and writer of the list locks the list instance itself, so this search
            // cannot overlap Add, Remove, Clear or ToArray on another thread.
            lock (CommandDescription)
            {
                firstRequestIdIsAlreadyInCommandDescription = CommandDescription.FirstOrDefault(x => x.requestId == requestId);
            }
            // No match means the id is free; any existing entry with that id makes the request
            // invalid.
            var requestIdIsValid = (firstRequestIdIsAlreadyInCommandDescription == null);
            if (requestIdIsValid)
            {
                // Only requestId is set; the caller fills in commandName before the description
                // becomes visible in the list.
                commandDescription = new ComplexTypes.CommandDescription { requestId = requestId };
                return true;
            }

            commandDescription = null;
            return false;
        }

        /// <summary>
        /// Adding a description that Contains already finds is skipped, so registering the same
        /// instance twice, as a retry could, still leaves one entry.
        /// </summary>
        public void AddCommand(ComplexTypes.CommandDescription commandDescription)
        {
            lock (CommandDescription)
            {
                if (!CommandDescription.Contains(commandDescription))
                {
                    CommandDescription.Add(commandDescription);
                }
            }
        }

        /// <summary>
        /// Removing a description that is no longer present does nothing. That happens, for
        /// example, when Reset's ResetCommands cleared the list while this command was still
        /// running.
        /// </summary>
        public void RemoveCommand(ComplexTypes.CommandDescription commandDescription)
        {
            lock (CommandDescription)
            {
                if (CommandDescription.Contains(commandDescription))
                {
                    CommandDescription.Remove(commandDescription);
                }
            }
        }

        /// <summary>
        /// Empties the registry of running commands, which also frees every request id currently in
        /// use for CheckRequestIdOk. Tasks that are still running call RemoveCommand later and find
        /// nothing to remove.
        /// </summary>
        public void ResetCommands()
        {
            lock (CommandDescription)
            {
                CommandDescription.Clear();
            }
        }

        #endregion

        #region SiLA Commands

        /// <summary>
        /// Synchronous command. The out value is assigned before the request id check, so the
        /// caller receives the stored identification even when the check fails. The description
        /// built by the check is never added to the list, so this request never shows up as a
        /// sub-state and its id stays free afterwards.
        /// </summary>
        public ComplexTypes.SiLAReturnValue GetDeviceIdentification(int requestId, string lockId,
                                                                    out ComplexTypes.SiLA_DeviceIdentification
                                                                        deviceIdentification)
        {
            deviceIdentification = DeviceIdentification;
            ComplexTypes.CommandDescription commandDescription;
            var requestIdIsValid = CheckRequestIdOk(requestId, out commandDescription);
            if (!requestIdIsValid)
            {
                return new ComplexTypes.SiLAReturnValue
                           {
                               returnCode = ReturnCodes.ErrorOnRequestId,
                               message = string.Format("{0} error on request id", MethodInfo.GetCurrentMethod().Name)
                           };
            }

            // The success path reads DeviceIdentification.SiLADeviceClass, so it needs Configure
            // to have run; the error path does not touch it.
            return new ComplexTypes.SiLAReturnValue
                       {
                           returnCode = ReturnCodes.Success,
                           deviceClass = DeviceIdentification.SiLADeviceClass,
                           message = string.Format("{0} success", MethodInfo.GetCurrentMethod().Name),
                       };
        }

        /// <summary>
        /// Synchronous and takes no lock id. The out parameters must be assigned on every return
        /// path, so the error branch fills them with placeholders. On success the request's own
        /// description is added before the snapshot and removed after it, so the returned
        /// sub-states always include this GetStatus call itself.
        /// </summary>
        public ComplexTypes.SiLAReturnValue GetStatus(int requestId, out string deviceId, out State state,
                                                      out ComplexTypes.CommandDescription[] subStates, out bool locked,
                                                      out string pmsId, out DateTime currentTime)
        {
            // Taken at entry so the duration written in the outer finally covers validation and
            // the whole snapshot.
            var startTime = DateTime.Now;
            // Non-null from the start because the outer finally writes duration into whatever
            // object response holds at that moment, on every return path.
            var response =  new ComplexTypes.SiLAReturnValue();
            try
            {
                ComplexTypes.CommandDescription commandDescription;
                var requestIdIsValid = CheckRequestIdOk(requestId, out commandDescription);
                if (!requestIdIsValid)
                {
                    // On a bad request id the caller still gets the current state, the lock flag
                    // and the current time, but an empty device id and null sub-states and PMS id.
                    deviceId = string.Empty;
                    state = StateMachine.CurrentState;
                    subStates = null;
                    locked = DeviceLock.Locked;
                    pmsId = null;
                    currentTime = DateTime.Now;
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnRequestId,
                                       message = string.Format("{0} error on request id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                // The name is set before AddCommand so the entry already carries it in the
                // sub-state snapshot taken below.
                commandDescription.commandName = MethodInfo.GetCurrentMethod().Name;
                AddCommand(commandDescription);
                // This inner finally removes the description even if reading the state machine or
                // the lock throws, so a failed status call never leaves its request id occupied.
                try
                {
                    deviceId = DeviceId;
                    state = StateMachine.CurrentState;
                    // ToArray under the lock gives a snapshot that later adds and removes cannot
                    // change. Example: while a Reset with id 3 is running and this call has id 4,
                    // the array holds two descriptions, Reset and GetStatus.
                    lock (CommandDescription)
                    {
                        subStates = CommandDescription.ToArray();
                    }
                    locked = DeviceLock.Locked;
                    pmsId = DeviceLock.PmsId;
                    currentTime = DateTime.Now;
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.Success,
                                       message = string.Format("{0} success", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }
                finally
                {
                    RemoveCommand(commandDescription);
                }
            }
            finally
            {
                // Runs after either return statement has set response, so the duration lands in
                // the object actually returned, whether it is an error or a success.
                var endTime = DateTime.Now;
                response.duration = (endTime - startTime).ToIso8601();
            }
        }

        /// <summary>
        /// The synchronous part checks, in order, the request id, the lock id, that the state
        /// machine would allow resetting, and that eventReceiverUri parses. Each failure returns
        /// its own code and starts no task. On success the endpoint is stored at once and the rest
        /// runs in the background. With sendResponse false no result event is sent at all, and the
        /// retry loop makes one pass, because only ResponseAction sets tryExecuteCommandAgain.
        /// </summary>
        public ComplexTypes.SiLAReturnValue Reset(int requestId, string lockId, string deviceId, string eventReceiverUri,
                                                  string pmsId, TimeSpan errorHandlingTimeout, bool simulationMode, IDeviceCommand resetDeviceCommand, bool sendResponse)
        {
            var startTime = DateTime.Now;
            var response = new ComplexTypes.SiLAReturnValue();
            try
            {
                ComplexTypes.CommandDescription commandDescription;
                var requestIdIsValid = CheckRequestIdOk(requestId, out commandDescription);
                if (!requestIdIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnRequestId,
                                       message = string.Format("{0} error on request id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                var lockIsValid = CheckLockOk(lockId);
                if (!lockIsValid)
                {
                    response =  new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnLockId,
                                       message = string.Format("{0} error on lock id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                // The task captures this same description, so the name set here is what its log
                // lines and the sub-state list show.
                commandDescription.commandName = MethodInfo.GetCurrentMethod().Name;

                // CanSet only asks whether the transition is allowed; the task performs
                // SetState(resetting) itself later.
                if (!StateMachine.CanSet(State.resetting))
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.CommandNotAllowedInThisState,
                                       message =
                                           string.Format("{0} command not allowed in this state",
                                                         MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                // The EndpointAddress constructor throws for a null or malformed URI string. The
                // catch turns any such exception into InvalidCommandParameter, with the exception
                // message appended, before anything has been changed.
                try
                {
                    var endpointAddress = new EndpointAddress(eventReceiverUri);
                    // Stored on the shared property before the task starts. From here on, response
                    // events of every other command also go to this receiver, not only this
                    // reset's own event.
                    EventReceiverEndpointAddress = endpointAddress;
                }
                catch (Exception ex)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.InvalidCommandParameter,
                                       message =
                                           string.Format("{0} parameter eventReceiverUri is invalid. Reason: {1}",
                                                         MethodInfo.GetCurrentMethod().Name, ex.Message)
                                   };
                    return response;
                }

                // StartNew queues the lambda and returns without waiting. The returned Task is not
                // kept, so the caller learns the outcome only from the response event.
                var taskFactory = new TaskFactory();
                taskFactory.StartNew(() =>
                {
                    // Clearing first drops every description registered so far, including those of
                    // other commands that are still running. The reset's own description is then
                    // added, so a GetStatus right afterwards lists only the reset and any command
                    // added later.
                    ResetCommands();
                    // Names the pool thread after the command, which helps when reading logs and
                    // debugging. Thread names can be set only once, so a reused pool thread that
                    // already has a name keeps it.
                    if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;
                    AddCommand(commandDescription);
                    Log.WriteDebug(">> {0} invoke command started", commandDescription.commandName);

                    // Set once before the loop and not reset per attempt, so a retried reset
                    // reports the total time since the first attempt started.
                    var start = DateTime.Now;
                    bool tryExecuteCommandAgain;
                    // Each pass is one complete attempt: state change, lock handling, device
                    // action and reporting. The flag is cleared at the top, so only a
                    // ResponseAction that sets it again causes another pass.
                    do
                    {
                        tryExecuteCommandAgain = false;

                        //Reset context variables
                        StateMachine.SetState(State.resetting);
                        // A fresh return value and response data are built for every pass, so a
                        // retry never carries over the message or code of the previous attempt.
                        var asyncReturnValue = new ComplexTypes.SiLAReturnValue
                                               {
                                                   deviceClass = DeviceIdentification.SiLADeviceClass,
                                               };
                        var responseData = new ComplexTypes.ResponseData();
                        // DeviceId takes the requested value only here, inside the task.
                        // CheckDeviceIdOk keeps comparing against the old id until the task
                        // reaches this line.
                        DeviceId = deviceId;
                        // If the caller's lockId no longer passes the lock check at this point,
                        // the device is unlocked; a lockId that still passes leaves the current
                        // lock as it is. The same lockId already passed synchronously, so this
                        // branch runs only when CheckLockOk now answers differently than it did
                        // before the task started.
                        if (!CheckLockOk(lockId))
                        {
                            DeviceLock.Unlock();
                        }
                        // Without a device command the reset counts as successful, and the state
                        // machine alone decides the outcome.
                        var result = true;
                        if (resetDeviceCommand != null)
                        {
                            // An exception from CommandAction is not caught here; it leaves the
                            // lambda before any result is reported and before RemoveCommand runs.
                            result = resetDeviceCommand.CommandAction(requestId);
                        }
                        if (result)
                        {
                            // Standby is checked after the device action. An action that leaves
                            // the machine in a state from which standby is not allowed ends with
                            // ErrorMe and FinishedWithWarning, not with an exception.
                            var switchToStandby = StateMachine.CanSet(State.standby);
                            if (!switchToStandby)
                            {
                                asyncReturnValue.message = "Unable switched to STANDBY state through reset.";
                                StateMachine.ErrorMe((asyncReturnValue.message));
                                var end1 = DateTime.Now;
                                asyncReturnValue.returnCode = ReturnCodes.FinishedWithWarning;
                                // XmlConvert.ToString writes the elapsed time as an xs:duration,
                                // so 1.5 seconds becomes "PT1.5S". The debug log below turns it
                                // back into a TimeSpan with TimeSpanEx.ToTimeSpan.
                                asyncReturnValue.duration = XmlConvert.ToString(end1 - start);
                            }
                            else
                            {
                                StateMachine.SetState(State.standby);
                                // ResetData is replaced only on this success path, so the reset
                                // arguments survive only when standby was actually reached.
                                ResetData = new ResetData
                                            {
                                                PmsId = pmsId,
                                                ErrorHandlingTimeout = errorHandlingTimeout,
                                                SimulationMode = simulationMode,
                                                ResetDeviceCommand = resetDeviceCommand
                                            };
                                // The previous watcher is stopped before the reference is
                                // replaced, so the old one is not left running next to the new
                                // one.
                                if (StateWatcher != null)
                                {
                                    StateWatcher.StopWatcher();
                                }
                                // The watcher gets the raw eventReceiverUri string, not the parsed
                                // EndpointAddress that was stored synchronously.
                                StateWatcher = new StateWatcher(eventReceiverUri);
                                StateWatcher.StartWatcher();
                                var end = DateTime.Now;
                                asyncReturnValue.returnCode = ReturnCodes.AsynchronousCommandHasFinished;
                                asyncReturnValue.message = "Successfully switched to STANDBY state through reset.";
                                asyncReturnValue.duration = XmlConvert.ToString(end - start);
                            }
                        }
                        else
                        {
                            // A false result from the device action leaves the state at resetting,
                            // records the error message with ErrorMe and reports
                            // FinishedWithWarning.
                            asyncReturnValue.message = "Reset command failed.";
                            StateMachine.ErrorMe((asyncReturnValue.message));
                            var end = DateTime.Now;
                            asyncReturnValue.returnCode = ReturnCodes.FinishedWithWarning;
                            asyncReturnValue.duration = XmlConvert.ToString(end - start);
                        }
                        Log.WriteDebug("== {0} execution finished {1}", commandDescription.commandName, TimeSpanEx.ToTimeSpan(asyncReturnValue.duration));

                        // When false, neither ResponseAction nor the proxy runs; the outcome is
                        // visible only in the state machine, the log and ResetData.
                        if (sendResponse)
                        {
                            // A device command takes over reporting. Its ResponseAction gets the
                            // description, the return value and the response data by reference,
                            // and through tryExecuteCommandAgain decides whether the whole
                            // attempt, including SetState(resetting) and CommandAction, runs
                            // again.
                            if (resetDeviceCommand != null)
                            {
                                resetDeviceCommand.ResponseAction(requestId, this, ref commandDescription,
                                                                  ref asyncReturnValue, ref responseData,
                                                                  out tryExecuteCommandAgain);
                            }
                            else
                            {
                                // Default path: a new proxy to the stored endpoint sends
                                // ResponseEvent once, with no retry.
                                EventReceiverClientProxy proxy = null;
                                try
                                {
                                    // The inner catch handles failures both in creating the proxy
                                    // and in sending, and the outer finally closes a proxy that
                                    // was created, whether sending worked or not.
                                    try
                                    {
                                        proxy = new EventReceiverClientProxy(EventReceiverEndpointAddress);
                                        Log.WriteDebug(
                                            "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                            commandDescription.commandName, requestId, asyncReturnValue,
                                            responseData);

                                        proxy.ResponseEvent(requestId, asyncReturnValue, responseData);

                                        Log.WriteDebug(
                                            "== {0} response event sent.",
                                            commandDescription.commandName);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteErrorException(String.Format(
                                            "== {0} ",
                                            commandDescription.commandName),
                                                                ex);
                                        // A delivery failure puts the state machine into error
                                        // even though the reset itself may have reached standby.
                                        StateMachine.ErrorMe(ex.Message);
                                    }
                                }
                                finally
                                {
                                    if (proxy != null)
                                    {
                                        proxy.Close();
                                    }
                                }
                            }
                        }
                    } while (tryExecuteCommandAgain);

                    // Removed once after the loop, not per attempt, so the reset stays visible in
                    // GetStatus through every retry.
                    RemoveCommand(commandDescription);

                    Log.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);
                });

                // Returned as soon as the task is queued, possibly before any of its work has run;
                // the final result arrives only through the response event.
                response = new ComplexTypes.SiLAReturnValue
                               {
                                   returnCode = ReturnCodes.AsynchronousCommandAccepted
                               };
                return response;
            }
            finally
            {
                // Covers only the synchronous admission time; the background work is timed
                // separately in the task's own duration.
                var endTime = DateTime.Now;
                response.duration = (endTime - startTime).ToIso8601();
            }
        }

        /// <summary>
        /// Check order is lock id, then request id, then event receiver URI, with no state check. The
        /// lock is applied in the background after code 2 has been returned.
        /// </summary>
        public ComplexTypes.SiLAReturnValue LockDevice(int requestId, string lockId, TimeSpan lockTimeout,
                                                       string eventReceiverUri,
                                                       string pmsId)
        {
            var startTime = DateTime.Now;
            var response = new ComplexTypes.SiLAReturnValue();
            try
            {
                // Because the lock is checked first, a request that fails both checks gets
                // ErrorOnLockId, never ErrorOnRequestId.
                var lockIsValid = CheckLockOk(lockId);
                if (!lockIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnLockId,
                                       message = string.Format("{0} error on lock id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                // Same request id rule as everywhere else: the id has to be free in the
                // running-command list, and the new description is added only once the task
                // starts.
                var requestIdIsValid = CheckRequestIdOk(requestId, out ComplexTypes.CommandDescription commandDescription);
                if (!requestIdIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnRequestId,
                                       message =
                                           string.Format("{0} error on request id",
                                                         MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                commandDescription.commandName = MethodInfo.GetCurrentMethod().Name;

                // The URI is parsed before the task starts, as in Reset, so an invalid address is
                // reported synchronously with code 11 and the device is not locked.
                EndpointAddress lockEventReceiverEndpointAddress;
                try
                {
                    lockEventReceiverEndpointAddress = new EndpointAddress(eventReceiverUri);
                }
                catch (Exception ex)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.InvalidCommandParameter,
                                       message =
                                           string.Format("{0} parameter eventReceiverUri is invalid. Reason: {1}",
                                                         MethodInfo.GetCurrentMethod().Name, ex.Message)
                                   };
                    return response;
                }

                var taskFactory = new TaskFactory();
                // Unlike Reset, this task does not clear the registry and has no retry loop and no
                // device command; it locks once, reports once and removes its description.
                taskFactory.StartNew(() =>
                                         {
                                             if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;
                                             AddCommand(commandDescription);
                                             Log.WriteDebug(">> {0} invoke command started", commandDescription.commandName);
                                             var start = DateTime.Now;
                                             var asyncReturnValue = new ComplexTypes.SiLAReturnValue
                                                                    {
                                                                        deviceClass = DeviceIdentification.SiLADeviceClass,
                                                                    };
                                             var responseData = new ComplexTypes.ResponseData();
                                             // The parsed receiver address, the timeout and this
                                             // instance go to the lock together. Until this call
                                             // runs, CheckLockOk keeps answering as it did when
                                             // the command was accepted.
                                             DeviceLock.Lock(lockId, pmsId, lockEventReceiverEndpointAddress,
                                                             lockTimeout, this);
                                             Log.WriteDebug("== {0} execution finished {1}", commandDescription.commandName, TimeSpanEx.ToTimeSpan(asyncReturnValue.duration));
                                             // Success is reported whatever Lock did, because its
                                             // outcome is not inspected here.
                                             asyncReturnValue.returnCode = ReturnCodes.AsynchronousCommandHasFinished;
                                             asyncReturnValue.message = "Successfully locked the device.";
                                             var end = DateTime.Now;
                                             asyncReturnValue.duration = XmlConvert.ToString(end - start);
                                             Log.WriteDebug("== {0} execution finished {1}", commandDescription.commandName, TimeSpanEx.ToTimeSpan(asyncReturnValue.duration));

                                             EventReceiverClientProxy proxy = null;
                                             try
                                             {
                                                 // Sent to EventReceiverEndpointAddress, the address
                                                 // stored by Reset, not to
                                                 // lockEventReceiverEndpointAddress parsed from this
                                                 // request.
                                                 proxy =
                                                     new EventReceiverClientProxy(EventReceiverEndpointAddress);
                                                 Log.WriteDebug(
                                                     "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                     commandDescription.commandName, requestId, asyncReturnValue,
                                                     responseData);
                                                 proxy.ResponseEvent(requestId, asyncReturnValue, responseData);
                                                 Log.WriteDebug(
                                                     "== {0} response event sent.",
                                                     commandDescription.commandName);
                                             }
                                             catch (Exception ex)
                                             {
                                                 Log.WriteErrorException(String.Format(
                                                                             "== {0} ",
                                                                             commandDescription.commandName),
                                                                         ex);
                                                 // As in the other tasks, a failed delivery is logged
                                                 // and also puts the state machine into error.
                                                 StateMachine.ErrorMe(ex.Message);
                                             }
                                             finally
                                             {
                                                 if (proxy != null)
                                                 {
                                                     proxy.Close();
                                                 }
                                             }

                                             // Removed after the send attempt, so the lock command
                                             // stays listed in GetStatus until its event has been
                                             // sent or has failed.
                                             RemoveCommand(commandDescription);

                                             Log.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);
                                        
                                         }

                    );

                // Unlike UnlockDevice, Pause and DoContinue, this accepted response carries no
                // message.
                response = new ComplexTypes.SiLAReturnValue
                               {
                                   returnCode = ReturnCodes.AsynchronousCommandAccepted
                               };
                return response;
            }
            finally
            {
                var endTime = DateTime.Now;
                response.duration = (endTime - startTime).ToIso8601();
            }
        }

        /// <summary>
        /// Checks the request id, then the lock id, then whether the state machine would allow
        /// initializing. When the state machine refuses, CommandNotAllowedInThisState is returned
        /// without a message and no task starts. On acceptance the task enters initializing, runs
        /// the optional device action and moves to idle on success, with retries driven by the
        /// device command's ResponseAction.
        /// </summary>
        public ComplexTypes.SiLAReturnValue Initialize(int requestId, string lockId,
                                                       IDeviceCommand initializeDeviceCommand)
        {
            var startTime = DateTime.Now;
            var response = new ComplexTypes.SiLAReturnValue();
            try
            {
                ComplexTypes.CommandDescription commandDescription;
                var requestIdIsValid = CheckRequestIdOk(requestId, out commandDescription);
                if (!requestIdIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnRequestId,
                                       message = string.Format("{0} error on request id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                var lockIsValid = CheckLockOk(lockId);
                if (!lockIsValid)
                {
                    response =  new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnLockId,
                                       message = string.Format("{0} error on lock id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                // Only this branch names the description and starts work; otherwise the
                // description is dropped and its request id stays free.
                if (StateMachine.CanSet(State.initializing))
                {
                    commandDescription.commandName = MethodInfo.GetCurrentMethod().Name;
                    var taskFactory = new TaskFactory();
                    // Built as an Action and started afterwards, which behaves the same as the
                    // inline lambdas in the other commands.
                    Action action = () =>
                                        {
                                            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;
                                            AddCommand(commandDescription);
                                            Log.WriteDebug(">> {0} invoke command started", commandDescription.commandName);
                                            var start = DateTime.Now;
                                            bool tryExecuteCommandAgain;
                                            do
                                            {
                                                tryExecuteCommandAgain = false;
                                                // The preset returnCode is overwritten by each
                                                // branch below, so it only matters if none of them
                                                // ran.
                                                var asyncReturnValue = new ComplexTypes.SiLAReturnValue
                                                                       {
                                                                           deviceClass = DeviceIdentification.SiLADeviceClass,
                                                                           returnCode = ReturnCodes.AsynchronousCommandHasFinished,
                                                                       };
                                                var responseData = new ComplexTypes.ResponseData();

                                                //Reset context variables
                                                StateMachine.SetState(State.initializing);

                                                // After entering initializing, the machine must also
                                                // allow idle. If it does not, the device action is
                                                // skipped, the state stays at initializing, and the
                                                // event reports CommandNotAllowedInThisState without
                                                // calling ErrorMe.
                                                if (!StateMachine.CanSet(State.idle))
                                                {
                                                    var end1 = DateTime.Now;
                                                    asyncReturnValue.returnCode = ReturnCodes.CommandNotAllowedInThisState;
                                                    asyncReturnValue.message =
                                                        "Failed to switch to IDLE state through initialize.";
                                                    asyncReturnValue.duration = XmlConvert.ToString(end1 - start);
                                                }
                                                else
                                                {
                                                    var result = true;
                                                    // A missing device command counts as success, so
                                                    // initialization then reduces to the state changes
                                                    // initializing then idle.
                                                    if (initializeDeviceCommand != null)
                                                    {
                                                        // An exception from CommandAction is not caught
                                                        // here; it ends the lambda before reporting and
                                                        // removal.
                                                        result = initializeDeviceCommand.CommandAction(requestId);
                                                    }

                                                    if (result)
                                                    {
                                                        StateMachine.SetState(State.idle);
                                                        var end = DateTime.Now;
                                                        asyncReturnValue.returnCode = ReturnCodes.AsynchronousCommandHasFinished;
                                                        asyncReturnValue.message =
                                                            "Successfully switched to IDLE state through initialize.";
                                                        asyncReturnValue.duration = XmlConvert.ToString(end - start);
                                                    }
                                                    else
                                                    {
                                                        // A false result keeps the state at initializing,
                                                        // records the error with ErrorMe and reports
                                                        // FinishedWithWarning.
                                                        asyncReturnValue.message = "Initialize command failed.";
                                                        StateMachine.ErrorMe(asyncReturnValue.message);
                                                        var end = DateTime.Now;
                                                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithWarning;
                                                        asyncReturnValue.duration = XmlConvert.ToString(end - start);
                                                    }
                                                }

                                                Log.WriteDebug("== {0} execution finished {1}", commandDescription.commandName, TimeSpanEx.ToTimeSpan(asyncReturnValue.duration));

                                                // Unlike Reset there is no sendResponse switch, so
                                                // one of the two reporting paths runs on every pass:
                                                // the device command's ResponseAction, which can
                                                // also ask for a retry, or the proxy.
                                                if (initializeDeviceCommand != null)
                                                {
                                                    initializeDeviceCommand.ResponseAction(requestId, this, ref commandDescription,
                                                                                           ref asyncReturnValue,
                                                                                           ref responseData,
                                                                                           out
                                                                                               tryExecuteCommandAgain);
                                                }
                                                else
                                                {
                                                    EventReceiverClientProxy proxy = null;
                                                    try
                                                    {
                                                        try
                                                        {
                                                            proxy =
                                                                new EventReceiverClientProxy(
                                                                    EventReceiverEndpointAddress);
                                                            Log.WriteDebug(
                                                                "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                                commandDescription.commandName, requestId,
                                                                asyncReturnValue, responseData);
                                                            proxy.ResponseEvent(requestId, asyncReturnValue,
                                                                                responseData);
                                                            Log.WriteDebug(
                                                                "== {0} response event sent.",
                                                                commandDescription.commandName);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // The log entry carries the command name as a prefix
                                                            // before the exception details.
                                                            Log.WriteErrorException(String.Format(
                                                                                        "== {0} ",
                                                                                        commandDescription.
                                                                                            commandName),
                                                                                    ex);
                                                            StateMachine.ErrorMe(ex.Message);
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        if (proxy != null)
                                                        {
                                                            proxy.Close();
                                                        }
                                                    }
                                                }

                                            }
                                            while (tryExecuteCommandAgain);

                                            // Removed once after the last pass, so the initialize
                                            // command stays listed during retries.
                                            RemoveCommand(commandDescription);

                                            Log.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);
                                        };
                    taskFactory.StartNew(action);
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.AsynchronousCommandAccepted
                                   };
                    return response;
                }

                // The refusal is returned synchronously; the duration is still set by the finally
                // below.
                response = new ComplexTypes.SiLAReturnValue
                               {
                                   returnCode = ReturnCodes.CommandNotAllowedInThisState
                               };
                return response;
            }
            finally
            {
                var endTime = DateTime.Now;
                response.duration = (endTime - startTime).ToIso8601();
            }
        }

        /// <summary>
        /// Checks the lock id before the request id, like LockDevice, and makes no state check. The
        /// unlock happens inside the task, so the device stays locked until that task runs.
        /// </summary>
        public ComplexTypes.SiLAReturnValue UnlockDevice(int requestId, string lockId)
        {
            var startTime = DateTime.Now;
            var response = new ComplexTypes.SiLAReturnValue();
            try
            {
                var lockIsValid = CheckLockOk(lockId);
                if (!lockIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnLockId,
                                       message = string.Format("{0} error on lock id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                var requestIdIsValid = CheckRequestIdOk(requestId, out ComplexTypes.CommandDescription commandDescription);
                if (!requestIdIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnRequestId,
                                       message =
                                           string.Format("{0} error on request id",
                                                         MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                // The name is set on the request thread before the task captures the description.
                commandDescription.commandName = MethodInfo.GetCurrentMethod().Name;
                var taskFactory = new TaskFactory();
                taskFactory.StartNew(() =>
                                         {
                                             if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;
                                             AddCommand(commandDescription);
                                             Log.WriteDebug(">> {0} invoke command started", commandDescription.commandName);
                                             var start = DateTime.Now;
                                             var asyncReturnValue = new ComplexTypes.SiLAReturnValue
                                                                    {
                                                                        deviceClass = DeviceIdentification.SiLADeviceClass,
                                                                    };
                                             var responseData = new ComplexTypes.ResponseData();
                                             // Unlock takes no id, so once the task runs whatever
                                             // lock is held is released; the lock id was verified
                                             // only in the synchronous check.
                                             DeviceLock.Unlock();
                                             // Success is reported without inspecting anything
                                             // that Unlock did.
                                             asyncReturnValue.returnCode = ReturnCodes.AsynchronousCommandHasFinished;
                                             asyncReturnValue.message = "Successfully unlocked the device.";
                                             var end = DateTime.Now;
                                             asyncReturnValue.duration = XmlConvert.ToString(end - start);

                                             Log.WriteDebug("== {0} execution finished {1}", commandDescription.commandName, TimeSpanEx.ToTimeSpan(asyncReturnValue.duration));

                                             EventReceiverClientProxy proxy = null;
                                             try
                                             {
                                                 proxy =
                                                     new EventReceiverClientProxy(EventReceiverEndpointAddress);
                                                 Log.WriteDebug(
                                                     "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                     commandDescription.commandName, requestId, asyncReturnValue,
                                                     responseData);
                                                 proxy.ResponseEvent(requestId, asyncReturnValue, responseData);
                                                 Log.WriteDebug(
                                                     "== {0} response event sent.",
                                                     commandDescription.commandName);
                                             }
                                             catch (Exception ex)
                                             {
                                                 // Only the exception is logged here, without the
                                                 // command-name prefix that Reset, LockDevice and
                                                 // Initialize use.
                                                 Log.WriteErrorException(ex);
                                                 StateMachine.ErrorMe(ex.Message);
                                             }
                                             finally
                                             {
                                                 if (proxy != null)
                                                 {
                                                     proxy.Close();
                                                 }
                                             }

                                             // Removed after the send attempt, so the unlock stays
                                             // visible as a sub-state until its event has been
                                             // sent or has failed.
                                             RemoveCommand(commandDescription);

                                             Log.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);

                                         }

                    );

                response = new ComplexTypes.SiLAReturnValue
                               {
                                   returnCode = ReturnCodes.AsynchronousCommandAccepted,
                                   message =
                                       string.Format(
                                           "{0} asynchronous command asynchronous command accepted",
                                           MethodInfo.GetCurrentMethod().Name)
                               };
                return response;
            }
            finally
            {
                var endTime = DateTime.Now;
                response.duration = (endTime - startTime).ToIso8601();
            }
        }

        /// <summary>
        /// Checks the lock id, then the request id, with no synchronous state check. Whether
        /// pausing is allowed is found out only inside the task from the result of SetState, so a
        /// refused pause still gets AsynchronousCommandAccepted first and
        /// CommandNotAllowedInThisState later in the event.
        /// </summary>
        public ComplexTypes.SiLAReturnValue Pause(int requestId, string lockId)
        {
            var startTime = DateTime.Now;
            var response = new ComplexTypes.SiLAReturnValue();
            try
            {
                var lockIsValid = CheckLockOk(lockId);
                if (!lockIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnLockId,
                                       message = string.Format("{0} error on lock id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                var requestIdIsValid = CheckRequestIdOk(requestId, out ComplexTypes.CommandDescription commandDescription);
                if (!requestIdIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnRequestId,
                                       message =
                                           string.Format("{0} error on request id",
                                                         MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                commandDescription.commandName = MethodInfo.GetCurrentMethod().Name;
                var taskFactory = new TaskFactory();
                taskFactory.StartNew(() =>
                                         {
                                             if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;
                                             AddCommand(commandDescription);
                                             Log.WriteDebug(">> {0} invoke command started", commandDescription.commandName);
                                             var start = DateTime.Now;
                                             var asyncReturnValue = new ComplexTypes.SiLAReturnValue
                                                                    {
                                                                        deviceClass = DeviceIdentification.SiLADeviceClass,
                                                                    };
                                             var responseData = new ComplexTypes.ResponseData();
                                             // The bool from SetState serves as the permission
                                             // test here; there is no CanSet beforehand.
                                             var result = StateMachine.SetState(State.paused);
                                             if (result)
                                             {
                                                 asyncReturnValue.returnCode = ReturnCodes.AsynchronousCommandHasFinished;
                                                 asyncReturnValue.message = "Successfully paused the device.";
                                             }
                                             else
                                             {
                                                 // The message names the current state through its
                                                 // enum name. For example, in standby it reads
                                                 // "Unable to pause device while in state standby.".
                                                 asyncReturnValue.returnCode = ReturnCodes.CommandNotAllowedInThisState;
                                                 asyncReturnValue.message =
                                                     string.Format("Unable to pause device while in state {0}.",
                                                                   StateMachine.CurrentState);
                                             }
                                             var end = DateTime.Now;
                                             asyncReturnValue.duration = XmlConvert.ToString(end - start);

                                             Log.WriteDebug("== {0} execution finished {1}", commandDescription.commandName, TimeSpanEx.ToTimeSpan(asyncReturnValue.duration));

                                             EventReceiverClientProxy proxy = null;
                                             try
                                             {
                                                 proxy =
                                                     new EventReceiverClientProxy(EventReceiverEndpointAddress);
                                                 Log.WriteDebug(
                                                     "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                     commandDescription.commandName, requestId, asyncReturnValue,
                                                     responseData);
                                                 proxy.ResponseEvent(requestId, asyncReturnValue, responseData);
                                                 Log.WriteDebug(
                                                     "== {0} response event sent.",
                                                     commandDescription.commandName);
                                             }
                                             catch (Exception ex)
                                             {
                                                 // A delivery failure is logged and also puts the
                                                 // state machine into error, which replaces the state
                                                 // that was just set.
                                                 Log.WriteErrorException(ex);
                                                 StateMachine.ErrorMe(ex.Message);
                                             }
                                             finally
                                             {
                                                 if (proxy != null)
                                                 {
                                                     proxy.Close();
                                                 }
                                             }

                                             // Removed after reporting, in the same order as the
                                             // other single-pass commands.
                                             RemoveCommand(commandDescription);

                                             Log.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);

                                         }

                    );

                response = new ComplexTypes.SiLAReturnValue
                               {
                                   returnCode = ReturnCodes.AsynchronousCommandAccepted,
                                   message =
                                       string.Format(
                                           "{0} asynchronous command asynchronous command accepted",
                                           MethodInfo.GetCurrentMethod().Name)
                               };
                return response;
            }
            finally
            {
                var endTime = DateTime.Now;
                response.duration = (endTime - startTime).ToIso8601();
            }
        }

        /// <summary>
        /// Continue means a transition to idle, attempted inside the task. As with Pause, the
        /// synchronous part checks only the lock id and the request id, so a refused continue is
        /// seen only in the response event.
        /// </summary>
        public ComplexTypes.SiLAReturnValue DoContinue(int requestId, string lockId)
        {
            var startTime = DateTime.Now;
            var response = new ComplexTypes.SiLAReturnValue();
            try
            {
                var lockIsValid = CheckLockOk(lockId);
                if (!lockIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnLockId,
                                       message = string.Format("{0} error on lock id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                var requestIdIsValid = CheckRequestIdOk(requestId, out ComplexTypes.CommandDescription commandDescription);
                if (!requestIdIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnRequestId,
                                       message =
                                           string.Format("{0} error on request id",
                                                         MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                commandDescription.commandName = MethodInfo.GetCurrentMethod().Name;
                var taskFactory = new TaskFactory();
                taskFactory.StartNew(() =>
                                         {
                                             if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;
                                             AddCommand(commandDescription);
                                             Log.WriteDebug(">> {0} invoke command started", commandDescription.commandName);
                                             var start = DateTime.Now;
                                             var asyncReturnValue = new ComplexTypes.SiLAReturnValue
                                                                    {
                                                                        deviceClass = DeviceIdentification.SiLADeviceClass,
                                                                    };
                                             var responseData = new ComplexTypes.ResponseData();
                                             // Any state from which the state machine allows idle
                                             // is accepted here, not only paused; what is allowed
                                             // is decided by the state machine.
                                             var result = StateMachine.SetState(State.idle);
                                             if (result)
                                             {
                                                 asyncReturnValue.returnCode = ReturnCodes.AsynchronousCommandHasFinished;
                                                 asyncReturnValue.message = "Successfully continued the device.";
                                             }
                                             else
                                             {
                                                 // The message reports the state that refused, for
                                                 // example "Unable to continue device while in state
                                                 // busy.".
                                                 asyncReturnValue.returnCode = ReturnCodes.CommandNotAllowedInThisState;
                                                 asyncReturnValue.message =
                                                     string.Format("Unable to continue device while in state {0}.",
                                                                   StateMachine.CurrentState);
                                             }
                                             var end = DateTime.Now;
                                             asyncReturnValue.duration = XmlConvert.ToString(end - start);

                                             Log.WriteDebug("== {0} execution finished {1}", commandDescription.commandName, TimeSpanEx.ToTimeSpan(asyncReturnValue.duration));

                                             EventReceiverClientProxy proxy = null;
                                             try
                                             {
                                                 proxy =
                                                     new EventReceiverClientProxy(EventReceiverEndpointAddress);
                                                 Log.WriteDebug(
                                                     "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                     commandDescription.commandName, requestId, asyncReturnValue,
                                                     responseData);
                                                 proxy.ResponseEvent(requestId, asyncReturnValue, responseData);
                                                 Log.WriteDebug(
                                                     "== {0} response event sent.",
                                                     commandDescription.commandName);
                                             }
                                             catch (Exception ex)
                                             {
                                                 // Same handling as Pause: the exception alone is
                                                 // logged and the state machine goes into error.
                                                 Log.WriteErrorException(ex);
                                                 StateMachine.ErrorMe(ex.Message);
                                             }
                                             finally
                                             {
                                                 if (proxy != null)
                                                 {
                                                     proxy.Close();
                                                 }
                                             }

                                             RemoveCommand(commandDescription);

                                             Log.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);

                                         }

                    );

                response = new ComplexTypes.SiLAReturnValue
                               {
                                   returnCode = ReturnCodes.AsynchronousCommandAccepted,
                                   message =
                                       string.Format(
                                           "{0} asynchronous command asynchronous command accepted",
                                           MethodInfo.GetCurrentMethod().Name)
                               };
                return response;
            }
            finally
            {
                var endTime = DateTime.Now;
                response.duration = (endTime - startTime).ToIso8601();
            }   
        }

        /// <summary>
        /// Checks the request id, then the lock id, then whether the state machine would allow
        /// busy. Abort is admitted only when it would, and the task then sets busy before running
        /// the abort action. On success the state moves to idle; on failure, or without an abort
        /// action, it stays busy and the event reports why.
        /// </summary>
        public ComplexTypes.SiLAReturnValue Abort(int requestId, string lockId, IDeviceCommand abortDeviceCommand)
        {
            var startTime = DateTime.Now;
            var response = new ComplexTypes.SiLAReturnValue();
            try
            {
                ComplexTypes.CommandDescription commandDescription;
                var requestIdIsValid = CheckRequestIdOk(requestId, out commandDescription);
                if (!requestIdIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnRequestId,
                                       message = string.Format("{0} error on request id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                var lockIsValid = CheckLockOk(lockId);
                if (!lockIsValid)
                {
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.ErrorOnLockId,
                                       message = string.Format("{0} error on lock id", MethodInfo.GetCurrentMethod().Name)
                                   };
                    return response;
                }

                if (StateMachine.CanSet(State.busy))
                {
                    // Named only on the accepted path, just before the task captures the
                    // description.
                    commandDescription.commandName = MethodInfo.GetCurrentMethod().Name;
                    var taskFactory = new TaskFactory();
                    Action action = () =>
                                        {
                                            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;
                                            AddCommand(commandDescription);
                                            Log.WriteDebug(">> {0} invoke command started", commandDescription.commandName);
                                            var start = DateTime.Now;
                                            bool tryExecuteCommandAgain;
                                            do
                                            {
                                                tryExecuteCommandAgain = false;
                                                var asyncReturnValue = new ComplexTypes.SiLAReturnValue
                                                                       {
                                                                           deviceClass = DeviceIdentification.SiLADeviceClass,
                                                                           returnCode = ReturnCodes.AsynchronousCommandHasFinished,
                                                                       };
                                                var responseData = new ComplexTypes.ResponseData();

                                                //Reset context variables
                                                StateMachine.SetState(State.busy);

                                                //Abort command
                                                if (abortDeviceCommand != null)
                                                {
                                                    // Starts as false, so only a CommandAction that
                                                    // returns true counts as success.
                                                    var result = false;
                                                    // Exceptions from the abort action are caught and
                                                    // counted as failure, unlike in Reset and
                                                    // Initialize, where an exception from CommandAction
                                                    // leaves the task.
                                                    try
                                                    {
                                                        result = abortDeviceCommand.CommandAction(requestId);
                                                    }
                                                    catch (Exception)
                                                    {
                                                        result = false;
                                                    }

                                                    if (result)
                                                    {
                                                        // Only a successful abort action moves the state on
                                                        // to idle; the failure branches keep the busy state
                                                        // set above.
                                                        StateMachine.SetState(State.idle);
                                                        var end = DateTime.Now;
                                                        // Only the successful branch puts an item into the
                                                        // response data; the failure branches send it empty.
                                                        responseData.AddItem(7);
                                                        asyncReturnValue.returnCode = ReturnCodes.AsynchronousCommandHasFinished;
                                                        asyncReturnValue.message = "Abort successful: Switched to IDLE state through abort. Abort Action returned true.";
                                                        asyncReturnValue.duration = XmlConvert.ToString(end - start);
                                                    }
                                                    else
                                                    {
                                                        var end = DateTime.Now;
                                                        // A failed abort is reported with
                                                        // FinishedWithWarning, and ErrorMe is not called, so
                                                        // the state machine stays in busy rather than in
                                                        // error.
                                                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithWarning;
                                                        asyncReturnValue.message = "Unable to Abort: Abort Action returned failed/false.";
                                                        asyncReturnValue.duration = XmlConvert.ToString(end - start);
                                                    }
                                                }
                                                else
                                                {
                                                    // Without an abort action the state stays at the
                                                    // busy set above, and the event reports
                                                    // CommandNotAllowedInThisState after the command was
                                                    // already accepted.
                                                    var end = DateTime.Now;
                                                    asyncReturnValue.returnCode = ReturnCodes.CommandNotAllowedInThisState;
                                                    asyncReturnValue.message =
                                                        "Unable to Abort: No Abort Action defined. Unable to switch to IDLE state through abort.";
                                                    asyncReturnValue.duration = XmlConvert.ToString(end - start);
                                                }
                                                

                                                // This log line also records the return code, which
                                                // makes the three outcomes of an abort easy to tell
                                                // apart in the log.
                                                Log.WriteDebug("== {0} execution finished {1} with result {2}", commandDescription.commandName, TimeSpanEx.ToTimeSpan(asyncReturnValue.duration), asyncReturnValue.returnCode);


                                                // With an abort action, its ResponseAction both
                                                // reports and decides about a retry. Without one, a
                                                // single proxy event is sent and the loop ends after
                                                // one pass.
                                                if (abortDeviceCommand != null)
                                                {
                                                    abortDeviceCommand.ResponseAction(requestId, this, ref commandDescription,
                                                                                           ref asyncReturnValue,
                                                                                           ref responseData,
                                                                                           out
                                                                                               tryExecuteCommandAgain);
                                                }
                                                else
                                                {
                                                    EventReceiverClientProxy proxy = null;
                                                    try
                                                    {
                                                        proxy =
                                                            new EventReceiverClientProxy(EventReceiverEndpointAddress);
                                                        Log.WriteDebug(
                                                            "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                            commandDescription.commandName, requestId,
                                                            asyncReturnValue, responseData);
                                                        proxy.ResponseEvent(requestId, asyncReturnValue,
                                                                            responseData);
                                                        Log.WriteDebug(
                                                            "== {0} response event sent.",
                                                            commandDescription.commandName);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.WriteErrorException(String.Format("== {0} ",commandDescription.commandName),
                                                                                ex);
                                                        StateMachine.ErrorMe(ex.Message);
                                                    }
                                                    finally
                                                    {
                                                        if (proxy != null)
                                                        {
                                                            proxy.Close();
                                                        }
                                                    }
                                                }
                                            }
                                            while (tryExecuteCommandAgain);

                                            // Removed once after the loop, so the abort stays
                                            // listed through every retry.
                                            RemoveCommand(commandDescription);

                                            Log.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);
                                        };
                    taskFactory.StartNew(action);
                    response = new ComplexTypes.SiLAReturnValue
                                   {
                                       returnCode = ReturnCodes.AsynchronousCommandAccepted
                                   };
                    return response;
                }

                // Refusal by CanSet(busy); the description is dropped and the request id stays
                // free.
                response = new ComplexTypes.SiLAReturnValue
                               {
                                   returnCode = ReturnCodes.CommandNotAllowedInThisState
                               };
                return response;
            }
            finally
            {
                var endTime = DateTime.Now;
                response.duration = (endTime - startTime).ToIso8601();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Computes both checks before choosing a code, so a lock failure wins over a request
        /// failure. Example: a bad lock id together with a duplicate request id gives ErrorOnLockId
        /// and "Error on lock id"; a good lock id with a duplicate request id gives
        /// ErrorOnRequestId; with both fine, an operationName of "Foo" gives
        /// AsynchronousCommandAccepted and "Foo asynchronous command accepted". A null requestId
        /// skips the request check entirely.
        /// </summary>
        private ComplexTypes.SiLAReturnValue ToDoDefault(string lockId, int? requestId, string operationName)
        {
            var commandResult = new ComplexTypes.SiLAReturnValue();
            // The lock check runs first and unconditionally; its result is applied last, so it
            // overrides the request id outcome below.
            var lockIsValid = CheckLockOk(lockId);
            var requestIsValid = true;

            ComplexTypes.CommandDescription commandDescription = null;
            if (requestId != null)
            {
                // CheckRequestIdOk hands back a non-null description only when the id is free, so
                // a non-null description below means a valid request.
                requestIsValid = CheckRequestIdOk(requestId.Value, out commandDescription);
            }

            // The description is added and removed within this one call, so it sits in the
            // running-command list only briefly and frees its id again before returning.
            if (commandDescription != null)
            {
                AddCommand(commandDescription);
            }

            // The code is built in layers: start from accepted, replace with the request error if
            // that check failed, then with the lock error if that failed, so the last failing
            // check decides.
            commandResult.returnCode = ReturnCodes.AsynchronousCommandAccepted;
            commandResult.returnCode = requestIsValid ? commandResult.returnCode : ReturnCodes.ErrorOnRequestId;
            commandResult.returnCode = lockIsValid ? commandResult.returnCode : ReturnCodes.ErrorOnLockId;

            // The message is layered in the same order as the code, so code and message always
            // describe the same outcome.
            commandResult.message = string.Format("{0} asynchronous command accepted", operationName);
            commandResult.message = requestIsValid ? commandResult.message : "Error on request id";
            commandResult.message = lockIsValid ? commandResult.message : "Error on lock id";

            // Removal is skipped when no description was added, which happens with a null or
            // duplicate request id.
            if (commandDescription != null)
            {
                RemoveCommand(commandDescription);
            }

            return commandResult;
        }

        #endregion
    }
}

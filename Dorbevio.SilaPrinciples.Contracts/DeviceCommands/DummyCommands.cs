/*
 * Simulates device commands by holding the device busy for a given time, for use where no real
 * device action exists. Both public paths first check the request id, then the lock, then whether
 * busy may be set, all on the caller's thread, and return an accepted or rejected code at once. On
 * acceptance a background task adds the command to the device's command list and sets busy. It
 * then sleeps in abort-polling steps, marks the command finished, returns to idle and reports
 * through a new event receiver proxy. DummyBusyCommand sends a plain response event, while
 * DummyErrorCommand first sends an error event with continuation tasks and picks the final return
 * code from the task the receiver chose; in both, the command is removed from the list at the end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Dorbevio.API.Tracing.Logging;
using Dorbevio.API.Utilities.Utility.Converter;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
using Dorbevio.SilaPrinciples.Contracts.Properties;

namespace Dorbevio.SilaPrinciples.Contracts.DeviceCommands
{
    /// <summary>
    /// Simulated commands that keep the device busy for a given time and then report through the
    /// event receiver, either normally or with an error that needs recovery.
    /// </summary>
    public static class DummyCommands
    {
        /// <summary>
        /// Shared by all methods here; each entry carries the command name so runs that overlap can
        /// be told apart in the log.
        /// </summary>
        static readonly ILog Logger = LogProvider.GetLoggerFor(typeof(DummyCommands));

        /// <summary>
        /// Delegates to the TimeSpan overload, so the checks, the timing and the method name in
        /// reply messages all come from that overload.
        /// </summary>
        public static SiLAReturnValue DummyBusyCommand(
            DeviceControl deviceControl,
            int requestId, string lockId, int durationMilliseconds, string commandName)
        {
            // Milliseconds overload. For example, 1750 becomes a TimeSpan of 1.75 s.
            return DummyBusyCommand(deviceControl, requestId, lockId, new TimeSpan(0,0,0,0, durationMilliseconds),
                                    commandName);
        }
        /// <summary>
        /// Same acceptance flow as DeviceCommandExecutionHelper.ExecuteDeviceCommand, but the work
        /// is simulated with sleeps and a fixed dummy response payload.
        /// </summary>
        public static SiLAReturnValue DummyBusyCommand(DeviceControl deviceControl, int requestId, string lockId, TimeSpan duration, string commandName)
        {
            // Taken before any check, so the duration written in finally covers the checks and, on
            // acceptance, starting the task, but never the simulated work.
            DateTime startDateTime = DateTime.Now;
            // Every return path replaces this instance; it only matters if an exception escapes
            // the try, when finally still writes a duration into it and the exception propagates.
            SiLAReturnValue responseBasicReturnValue = new SiLAReturnValue();

            try
            {
                Action deviceAction = null;
                // Filled by CheckRequestIdOk and captured by the background lambda, which passes
                // it to AddCommand and RemoveCommand.
                CommandDescription commandDescription;

                // The first failing check decides the code; for example, a bad request id on a
                // locked device yields RequestIdNotValid, not DeviceLocked.
                if (!deviceControl.CheckRequestIdOk(requestId, out commandDescription))
                {
                    // GetCurrentMethod gives DummyBusyCommand here, also when the call came
                    // through the millisecond overload.
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.RequestIdNotValid,
                        message = string.Format("{0} error on request id", System.Reflection.MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }

                // Reached only with a valid request id; a lock mismatch returns DeviceLocked
                // before the state is looked at.
                if (!deviceControl.CheckLockOk(lockId))
                {
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.DeviceLocked,
                        message = string.Format("{0} error on lock id", System.Reflection.MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }

                // CanSet does not change the state; busy is set later inside the task, after the
                // command has been added to the list.
                if (deviceControl.StateMachine.CanSet(State.busy))
                {
                    // Unlike the helper, which uses the command type's name, the caller supplies
                    // the name used in logs, messages and the thread name.
                    commandDescription.commandName = commandName;
                    var factory = new TaskFactory();
                    if (deviceAction == null)
                    {
                        // The lambda is the whole background run; it captures deviceControl,
                        // requestId, duration and commandDescription from this call.
                        deviceAction = (() =>
                        {
                            // A thread's Name can be set only once, so the null check avoids an
                            // InvalidOperationException on a pool thread that already has a name.
                            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;

                            // The abort command flags only commands in this list, so an abort that
                            // arrives before the task reaches this line does not affect this
                            // command.
                            deviceControl.AddCommand(commandDescription);
                            Logger.WriteDebug(">> {0} invoke command started", commandDescription.commandName);

                            SiLAReturnValue asyncReturnValue;

                            // Timing starts after registration, so time spent waiting for the task
                            // to start is not part of the reported duration.
                            DateTime dtStart = DateTime.Now;

                            // Only deviceClass is set here; returnCode and message are filled
                            // later and keep their defaults if the run is aborted.
                            asyncReturnValue = new SiLAReturnValue()
                            {
                                deviceClass = deviceControl.DeviceIdentification.SiLADeviceClass
                            };
                            // Fixed sample payload of an int, a string and a bool, sent unchanged
                            // in the response event.
                            ResponseData responseData = new ResponseData()
                            {
                                Items = new object[] { 1, "Dummy", true } 
                            };

                            
                            // This is where the device actually becomes busy, after the command is
                            // already listed and can be aborted.
                            deviceControl.StateMachine.SetState(State.busy);

                            
                            // The wait is split into 500 ms steps so an abort is noticed within
                            // about half a second. For example, 1750 ms gives 3 cycles of 500 ms
                            // and a last delay of 250 ms.
                            int cycles = Convert.ToInt32(duration.TotalMilliseconds)/500;
                            // Math.Max keeps the last delay at zero or above when the duration is
                            // negative, because % keeps the sign of the dividend. Thread.Sleep
                            // rejects negative values other than -1.
                            int lastDelay = Math.Max(0, Convert.ToInt32(duration.TotalMilliseconds) % 500);
                            // Any duration under 500 ms gives zero cycles, so the loop is skipped
                            // and only lastDelay is slept.
                            for (int i = 0; i < cycles; i++)
                            {
                                // After an abort the loop still runs through its remaining counts
                                // but no longer sleeps, so it ends almost at once.
                                if (!commandDescription.AbortRequested)
                                {
                                    Thread.Sleep(500);
                                }
                            }
                            // Checked once more so an abort during the last 500 ms step skips the
                            // remainder; an abort during the remainder itself cannot shorten it.
                            if (!commandDescription.AbortRequested)
                            {
                                Thread.Sleep(lastDelay);
                            }
                            // Unlike the helper, the state returns to idle before the response
                            // event is sent, so a new command can be accepted while this one is
                            // still reporting.
                            commandDescription.ExecutionFinished = true;


                            deviceControl.StateMachine.SetState(State.idle);

                            DateTime dtEnd = DateTime.Now;

                            // Covers only the simulated wait, as an xs:duration string; a full
                            // 1750 ms run gives about 1.75 s, while an abort during the first step
                            // gives about 0.5 s.
                            asyncReturnValue.duration = System.Xml.XmlConvert.ToString(dtEnd - dtStart);
                            
                            // An aborted run sends no response event and only logs the abort.
                            if (commandDescription.AbortRequested)
                            {
                                // No returnCode or message is set on this path, and no proxy is
                                // created.
                                Logger.WriteDebug("== {0} execution aborted {1}",
                                                  commandDescription.commandName, asyncReturnValue.duration.ToTimeSpan());
                            }
                            else
                            {
                                // Set only when the run was not aborted; this is the code the
                                // receiver sees in the response event.
                                asyncReturnValue.returnCode = ReturnCodes.FinishedWithoutWarning;
                                asyncReturnValue.message =
                                    string.Format("{0} asynchronous command has finished",
                                                  commandDescription.commandName);
                                Logger.WriteDebug("== {0} execution finished {1}", 
                                                  commandDescription.commandName, asyncReturnValue.duration.ToTimeSpan());

                                // Declared outside the try so finally can close it; it stays null
                                // if the constructor throws.
                                EventReceiverClientProxy eventReceiverClient = null;

                                // Stays null if sending fails, which the log line after the block
                                // then shows.
                                SiLAReturnValue responseReturnValue = null;

                                try
                                {
                                    // A new proxy for each response, built from the endpoint
                                    // address held by deviceControl.
                                    eventReceiverClient = new EventReceiverClientProxy(deviceControl.EventReceiverEndpointAddress);

                                    Logger.WriteDebug(
                                        "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                      commandDescription.commandName, requestId, asyncReturnValue, responseData);
                                    // The receiver's answer is only logged; it changes neither the
                                    // state nor the command's outcome.
                                    responseReturnValue = eventReceiverClient.ResponseEvent(requestId, asyncReturnValue, responseData);
                                    Logger.WriteDebug("== {0} response event sent.", commandDescription.commandName);
                                }
                                catch (Exception e)
                                {
                                    // Logged with the command name as prefix before the state
                                    // change below.
                                    Logger.WriteErrorException(string.Format("== {0} ", commandDescription.commandName), e);
                                    // If sending the response fails, the device moves to error
                                    // even though the simulated work completed.
                                    deviceControl.StateMachine.SetState(State.inError);
                                }
                                finally
                                {
                                    if (eventReceiverClient != null)
                                    {
                                        eventReceiverClient.Close();
                                    }
                                }

                                // Logged after the proxy is closed, whether sending succeeded or
                                // not.
                                Logger.WriteDebug("ResponseReturnValue is {0}", responseReturnValue);

                            }

                            // Removed on every path, including abort and send failure, so the
                            // command list does not keep finished commands.
                            deviceControl.RemoveCommand(commandDescription);
                            Logger.WriteDebug("<< {0} invoke command finished.", commandDescription.commandName);
                        });
                    }

                    // The returned task is not kept, so nothing waits on it; the result reaches
                    // the client only through the event receiver.
                    factory.StartNew(deviceAction);

                    // Accepted means only that the task was started; the outcome arrives later as
                    // an event.
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.CommandAccepted,
                        message = string.Format("{0} asynchronous command accepted", System.Reflection.MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }
                else
                {
                    // When busy may not be set, nothing is registered or started and no event
                    // follows.
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.CommandNotAccepted_StateNotAllowed,
                        message = string.Format("{0} Command not allowed in this state", System.Reflection.MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }
            }
            finally
            {
                // Runs on every return, so rejections also report how long the synchronous call
                // took; the background work is never included.
                DateTime endDateTime = DateTime.Now;
                responseBasicReturnValue.duration = (endDateTime - startDateTime).ToIso8601();
            }
        }


        /// <summary>
        /// Runs like DummyBusyCommand, then raises an error event offering repeat or ignore, and
        /// reports a final result that depends on the task chosen.
        /// </summary>
        public static SiLAReturnValue DummyErrorCommand(DeviceControl deviceControl, int requestId, string lockId, TimeSpan duration, string commandName)
        {
            // Same acceptance path as DummyBusyCommand; only the background work after the
            // simulated wait differs.
            DateTime startDateTime = DateTime.Now;
            SiLAReturnValue responseBasicReturnValue = new SiLAReturnValue();

            try
            {
                Action deviceAction = null;
                CommandDescription commandDescription;

                // Same check order of request id, lock and state; the first failure decides the
                // code and nothing is started.
                if (!deviceControl.CheckRequestIdOk(requestId, out commandDescription))
                {
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.RequestIdNotValid,
                        message = string.Format("{0} error on request id", System.Reflection.MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }

                if (!deviceControl.CheckLockOk(lockId))
                {
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.DeviceLocked,
                        message = string.Format("{0} error on lock id", System.Reflection.MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }

                // Only a check; the busy state is set inside the task after the command is listed.
                if (deviceControl.StateMachine.CanSet(State.busy))
                {
                    // Caller-supplied name, as in DummyBusyCommand, used in logs, messages and the
                    // thread name.
                    commandDescription.commandName = commandName;
                    var factory = new TaskFactory();
                    if (deviceAction == null)
                    {
                        deviceAction = (() =>
                        {
                            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;

                            // Listed before busy is set, so the abort command can flag this run
                            // during its wait.
                            deviceControl.AddCommand(commandDescription);
                            Logger.WriteDebug(">> {0} invoke command started", commandDescription.commandName);

                            SiLAReturnValue asyncReturnValue;

                            // Start of timing, and also the base for the duration recomputed after
                            // the error event returns.
                            DateTime dtStart = DateTime.Now;

                            asyncReturnValue = new SiLAReturnValue()
                            {
                                deviceClass = deviceControl.DeviceIdentification.SiLADeviceClass
                            };
                            // Same fixed payload as DummyBusyCommand, sent with every final
                            // response event.
                            ResponseData responseData = new ResponseData()
                            {
                                Items = new object[] { 1, "Dummy", true } 
                            };

                            
                            deviceControl.StateMachine.SetState(State.busy);

                            
                            // Same 500 ms abort-polling split as in DummyBusyCommand.
                            int cycles = Convert.ToInt32(duration.TotalMilliseconds)/500;
                            // Convert.ToInt32 rounds a fractional millisecond total to the nearest
                            // integer, halves to even, before splitting; 999.5 ms becomes 1000,
                            // giving 2 cycles and no remainder.
                            int lastDelay = Math.Max(0, Convert.ToInt32(duration.TotalMilliseconds) % 500);
                            // The same polling applies here, and an abort during this wait also
                            // means no error event is raised later.
                            for (int i = 0; i < cycles; i++)
                            {
                                if (!commandDescription.AbortRequested)
                                {
                                    Thread.Sleep(500);
                                }
                            }
                            if (!commandDescription.AbortRequested)
                            {
                                Thread.Sleep(lastDelay);
                            }
                            // Marks the run finished before idle, so an abort sent from here on
                            // skips this command, even while the error event below waits for a
                            // choice.
                            commandDescription.ExecutionFinished = true;


                            // Idle is set before the error event, so the device can accept new
                            // commands while the receiver is still choosing a continuation task.
                            deviceControl.StateMachine.SetState(State.idle);

                            DateTime dtEnd = DateTime.Now;

                            // First duration, covering only the simulated wait; it is sent with
                            // the error event and replaced once the receiver answers.
                            asyncReturnValue.duration = System.Xml.XmlConvert.ToString(dtEnd - dtStart);
                            
                            // An aborted run raises no error event and sends no response event.
                            if (commandDescription.AbortRequested)
                            {
                                Logger.WriteDebug("== {0} execution aborted {1}",
                                                  commandDescription.commandName, asyncReturnValue.duration.ToTimeSpan());
                            }
                            else
                            {
                                // This is the provisional result sent with the error event; the
                                // branches below overwrite returnCode once a continuation task is
                                // known.
                                asyncReturnValue.returnCode = ReturnCodes.FinishedWithWarning;
                                // The message set here goes unchanged into every final response;
                                // the branches below change only returnCode.
                                asyncReturnValue.message =
                                    string.Format("{0} asynchronous command has finished with warning",
                                                  commandDescription.commandName);
                                Logger.WriteDebug(
                                    "== {0} execution finished. Regular time {1}. But configured to raise error.", 
                                    commandDescription.commandName,
                                    asyncReturnValue.duration.ToTimeSpan());

                                // One proxy carries both the error event and the final response
                                // event and is closed once in finally.
                                EventReceiverClientProxy eventReceiverClient = null;

                                SiLAReturnValue responseReturnValue = null;

                                try
                                {
                                    // If the constructor throws, no event is sent and the catch
                                    // below moves the device to error.
                                    eventReceiverClient = new EventReceiverClientProxy(deviceControl.EventReceiverEndpointAddress);

                                    // The extension strings are sample device-specific data sent
                                    // with the continuation task.
                                    ContinuationTaskTask task1 = new ContinuationTaskTask()
                                    {
                                        TaskType = Resources.TaskRepeatTitle,
                                        TaskText = Resources.TaskRepeatText,
                                        Extension = new string[] { /* device specific */ "Task1Ex1", "Task1Ex2" }
                                    };
                                    // Second offered choice; it also becomes the default task
                                    // below.
                                    ContinuationTaskTask task2 = new ContinuationTaskTask()
                                    {
                                        TaskType = Resources.TaskIgnoreTitle,
                                        TaskText = Resources.TaskIgnoreText,
                                        Extension = new string[] { /* device specific */ "Task2Ex1", "Task2Ex2" }
                                    };
                                    // Ignore is the default, so a timeout lets the command finish
                                    // without a warning.
                                    ContinuationTaskDefaultTask defaultTask = new ContinuationTaskDefaultTask(task2)
                                    {
                                        AutomaticAfterTimeout = true,
                                        UserInteractionTimeout = TimeSpan.FromSeconds(10).ToIso8601()
                                    };

                                    // Offers repeat and ignore in that order, with a fixed error
                                    // text for the user.
                                    ContinuationTask continuationTask = new ContinuationTask()
                                    {
                                        DefaultTask = defaultTask,
                                        ErrorMessage = "An error occured while performing the command. Please select from the provided list of recovery commands to proceed the workflow.",
                                        Task = new[] { task1, task2 },
                                        Extension = new string[] { /* device specific */ "RootEx1", "RootEx2" }
                                    };

                                    Logger.WriteDebug(
                                        "== {0} sending error event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                      commandDescription.commandName, requestId, asyncReturnValue, responseData);
                                    // Returns once the receiver answers; the ref lets the receiver
                                    // write its choice back into continuationTask.SelectedTask.
                                    responseReturnValue = eventReceiverClient.ErrorEvent(requestId, asyncReturnValue, ref continuationTask);

                                    // Read right after the call; null means the receiver chose
                                    // nothing.
                                    ContinuationTaskSelectedTask selectedTask = continuationTask.SelectedTask;

                                    Logger.WriteDebug("== {0} error event sent with result={1}.",
                                                      commandDescription.commandName, responseReturnValue);

                                    // The duration sent in the final response includes the time
                                    // spent waiting for the user's choice, counted from dtStart.
                                    DateTime failureDateTime = DateTime.Now;
                                    // For example, a 2 s wait followed by 5 s until the receiver
                                    // answers reports about 7 s.
                                    asyncReturnValue.duration = XmlConvert.ToString(failureDateTime - dtStart);

                                    // With no choice the default task, ignore, is used, so a
                                    // timeout ends without a warning.
                                    if (selectedTask == null)
                                    {
                                        Logger.WriteDebug(
                                            "== {0} user selected no continuation task due to timeout. Using default task {1}",
                                                          commandDescription.commandName, continuationTask.DefaultTask);
                                        // Built from the default task, so its TaskType is the
                                        // ignore title.
                                        selectedTask = new ContinuationTaskSelectedTask(continuationTask.DefaultTask);
                                    }

                                    // The receiver may return a task type that was not offered, so
                                    // abort, cancel, retry, skip and continue are also recognised.
                                    if (selectedTask.TaskType == Resources.TaskAbortTitle ||
                                        selectedTask.TaskType == Resources.TaskCancelTitle)
                                    {
                                        // Neither abort nor cancel is offered here, so this branch
                                        // runs only if the receiver returns one of those types
                                        // anyway.
                                        Logger.WriteDebug("== {0} user selected {1} continuation task.",
                                                          commandDescription.commandName, selectedTask.TaskType);

                                        // The warning code tells the client the command did not
                                        // complete cleanly.
                                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithWarning;
                                        Logger.WriteDebug("== {0} flagged as {1}.",
                                                          commandDescription.commandName, ReturnCodes.FinishedWithWarning);

                                        Logger.WriteDebug(
                                            "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                          commandDescription.commandName, requestId, asyncReturnValue,
                                                          responseData);
                                        // Final response event carrying the warning code and the
                                        // duration that includes the wait for a choice.
                                        responseReturnValue = eventReceiverClient.ResponseEvent(requestId,
                                                                                                asyncReturnValue,
                                                                                                responseData);

                                        Logger.WriteDebug(
                                            "== {0} response event sent with result={1}.",
                                                          commandDescription.commandName, responseReturnValue);
                                    }
                                    else if (selectedTask.TaskType == Resources.TaskRepeatTitle ||
                                             selectedTask.TaskType == Resources.TaskRetryTitle)
                                    {
                                        // Repeat the command...
                                        // Will not perform checks for error again.
                                        Logger.WriteDebug("== {0} user selected {1} continuation task.",
                                                          commandDescription.commandName, selectedTask.TaskType);
                                        // Logged before the repeat sleep starts, so the log shows
                                        // when the repeat began.
                                        Logger.WriteDebug(
                                            "== {0} will be repeated without additional error handling (will pass after repeat).",
                                                          commandDescription.commandName);

                                        // A repeat sleeps for the whole duration again without
                                        // abort polling or a second error, and then always
                                        // succeeds. This extra time is not added to the reported
                                        // duration, which was set before the choice was handled.
                                        Thread.Sleep(duration);

                                        // Set after the repeat sleep, so the response event goes
                                        // out only once the repeat has finished.
                                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithoutWarning;

                                        Logger.WriteDebug(
                                            "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                          commandDescription.commandName, requestId, asyncReturnValue,
                                                          responseData);
                                        responseReturnValue = eventReceiverClient.ResponseEvent(requestId,
                                                                                                asyncReturnValue,
                                                                                                responseData);

                                        Logger.WriteDebug(
                                            "== {0} response event sent with result={1}.",
                                                          commandDescription.commandName, responseReturnValue);
                                    }
                                    else if (selectedTask.TaskType == Resources.TaskIgnoreTitle ||
                                             selectedTask.TaskType == Resources.TaskSkipTitle ||
                                             selectedTask.TaskType == Resources.TaskContinueTitle)
                                    {
                                        // Ignore the error...
                                        Logger.WriteDebug("== {0} user selected {1} continuation task.",
                                                          commandDescription.commandName, selectedTask.TaskType);
                                        // Ignore, skip and continue all end the same way: no
                                        // further work and no warning.
                                        Logger.WriteDebug("== {0} will be skipped without additional error handling.",
                                                          commandDescription.commandName);

                                        // Regular case...
                                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithoutWarning;

                                        Logger.WriteDebug(
                                            "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                          commandDescription.commandName, requestId, asyncReturnValue,
                                                          responseData);
                                        responseReturnValue = eventReceiverClient.ResponseEvent(requestId,
                                                                                                asyncReturnValue,
                                                                                                responseData);

                                        Logger.WriteDebug(
                                            "== {0} response event sent with result={1}.",
                                                          commandDescription.commandName, responseReturnValue);
                                    }
                                    else
                                    {
                                        // Ignore the error...
                                        Logger.WriteDebug(
                                            "== {0} user selected {1} continuation task. Will be treated as \"{2}\"",
                                                          commandDescription.commandName, selectedTask.TaskType,
                                                          Resources.TaskIgnoreTitle);

                                        // Regular case...
                                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithoutWarning;

                                        // Any type not recognised above gets the same outcome and
                                        // response event as ignore.
                                        Logger.WriteDebug(
                                            "== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                                          commandDescription.commandName, requestId, asyncReturnValue,
                                                          responseData);
                                        responseReturnValue = eventReceiverClient.ResponseEvent(requestId,
                                                                                                asyncReturnValue,
                                                                                                responseData);

                                        Logger.WriteDebug("== {0} response event sent with result={1}.",
                                                          commandDescription.commandName, responseReturnValue);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Logged with the command name; if the exception came from the
                                    // error event, no final response event is sent.
                                    Logger.WriteErrorException(string.Format("== {0} ", commandDescription.commandName), e);
                                    // A failure while sending the error or response event moves
                                    // the device to error. The state was already set to idle
                                    // before these events were sent.
                                    deviceControl.StateMachine.SetState(State.inError);
                                }
                                finally
                                {
                                    // Closed only if construction succeeded; the same proxy served
                                    // every event sent above.
                                    if (eventReceiverClient != null)
                                    {
                                        eventReceiverClient.Close();
                                    }
                                }

                            }
                            // Removed on every path, whether aborted, answered or failed, so the
                            // abort command no longer sees it.
                            deviceControl.RemoveCommand(commandDescription);
                            Logger.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);
                        });
                    }

                    // Same unobserved start as in DummyBusyCommand; the caller has its answer
                    // before the error event is raised.
                    factory.StartNew(deviceAction);

                    // Accepted although this run will raise an error; the error reaches the client
                    // only as an event.
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.CommandAccepted,
                        message = string.Format("{0} asynchronous command accepted", System.Reflection.MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }
                else
                {
                    // Rejected for the current state; no task runs and no event follows.
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.CommandNotAccepted_StateNotAllowed,
                        message = string.Format("{0} Command not allowed in this state", System.Reflection.MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }
            }
            finally
            {
                DateTime endDateTime = DateTime.Now;
                // Written on every path, rejections included; it excludes the wait, the error
                // event and any repeat.
                responseBasicReturnValue.duration = (endDateTime - startDateTime).ToIso8601();
            }
        }
    }

}

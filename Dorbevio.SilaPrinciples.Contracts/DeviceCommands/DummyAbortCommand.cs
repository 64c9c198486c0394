/*
 * Sets the abort flag on every command registered with a DeviceControl that has not finished, then
 * reports its own result to the event receiver. CommandAction stores any exception in the err
 * field, and ResponseAction reads that field. With no error it sends a single response event. With
 * an error it sends an error event that offers an abort continuation task, then takes the user's
 * choice or the default task. It finishes with a response event marked FinishedWithWarning for
 * abort or cancel and FinishedWithoutWarning otherwise. ResponseAction therefore has to follow
 * CommandAction on the same instance, which is the order ExecuteDeviceCommand uses.
 */
using System;
using System.Linq;
using Dorbevio.API.Tracing.Logging;
using Dorbevio.API.Utilities.Utility.Converter;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
using Dorbevio.SilaPrinciples.Contracts.Properties;

namespace Dorbevio.SilaPrinciples.Contracts.DeviceCommands
{
    public class DummyAbortCommand : IDeviceCommand
    {
        /// <summary>
        /// CommandAction scans the command list of this DeviceControl, while ResponseAction uses
        /// its own deviceControl parameter for the endpoint and the state machine.
        /// </summary>
        DeviceControl deviceControl;
        /// <summary>
        /// Set only when CommandAction throws and not cleared when it succeeds, so once set, every
        /// later ResponseAction on this instance takes the error path.
        /// </summary>
        Exception err;

        public DummyAbortCommand(DeviceControl deviceControl)
        {
            this.deviceControl = deviceControl;
        }
        /// <summary>
        /// Returns true once the flags are set and false after an exception. ExecuteDeviceCommand
        /// does not read this value; it only relies on err through ResponseAction.
        /// </summary>
        public bool CommandAction(int requestId)
        {
            bool rv;
            try
            {
                // Locking the collection excludes only other code that locks the same object while
                // it adds, removes or enumerates commands.
                lock (deviceControl.CommandDescription)
                {
                    // Finished commands are skipped. The flag is only a request: each command's
                    // loop in ExecuteDeviceCommand checks AbortRequested after its CommandAction
                    // returns.
                    foreach (var item in deviceControl.CommandDescription.Where( x => !x.ExecutionFinished))
                    {
                        item.AbortRequested = true;
                    }
                }
                rv = true ;
            }
            catch (Exception e)
            {
                err = e;
                Logger.WriteErrorException(e);
                rv = false;
            }
            return rv;
        }

        public void ResponseAction(int requestId,
                                   DeviceControl deviceControl,
                                   ref CommandDescription commandDescription,
                                   ref SiLAReturnValue asyncReturnValue,
                                   ref ResponseData responseData,
                                   out bool repeatCommand)
        {
            // Starts as null so that the finally block closes the proxy only if it was actually
            // created.
            EventReceiverClientProxy eventReceiverClient = null;

            SiLAReturnValue responseReturnValue = null;

            try
            {
                // Each response opens a new proxy to the receiver endpoint, and the finally block
                // closes it.
                eventReceiverClient = new EventReceiverClientProxy(deviceControl.EventReceiverEndpointAddress);

                // With no stored error, the asyncReturnValue prepared by the caller, already
                // FinishedWithoutWarning, is sent unchanged in one response event.
                if (err == null)
                {
                    repeatCommand = false;
                    Logger.WriteDebug("== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                      commandDescription.commandName, requestId, asyncReturnValue, responseData);
                    responseReturnValue = eventReceiverClient.ResponseEvent(requestId, asyncReturnValue, responseData);
                    Logger.WriteDebug("== {0} response event sent.", commandDescription.commandName);
                }
                else
                {
                    // Marks the start of error handling; this time is added to the duration at the
                    // end of this branch.
                    DateTime repeatBeginDt = DateTime.Now;

                    // The stored exception's message is used as the continuation task's
                    // ErrorMessage.
                    string dateBasedId = err.Message;
                    // Abort is the only task offered, with its title and text taken from
                    // resources.
                    ContinuationTaskTask task1 = new ContinuationTaskTask()
                    {
                        TaskType = Resources.TaskAbortTitle,
                        TaskText = string.Format(Resources.TaskAbortText, commandDescription.commandName),
                        Extension = new string[] {}
                    };
                    // The default task wraps the same abort task and runs automatically if the
                    // user does not choose within 10 seconds, sent as PT10S.
                    ContinuationTaskDefaultTask defaultTask = new ContinuationTaskDefaultTask(task1)
                    {
                        AutomaticAfterTimeout = true,
                        UserInteractionTimeout = TimeSpan.FromSeconds(10).ToIso8601()
                    };

                    ContinuationTask continuationTask = new ContinuationTask()
                    {
                        DefaultTask = defaultTask,
                        ErrorMessage = dateBasedId,
                        Task = new[] {task1},
                        Extension = new string[] {}
                    };

                    Logger.WriteDebug("== {0} sending error event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                      commandDescription.commandName, requestId, asyncReturnValue, responseData);
                    // The continuation task is passed by ref so that the receiver can return the
                    // user's choice in SelectedTask.
                    responseReturnValue = eventReceiverClient.ErrorEvent(requestId, asyncReturnValue, ref continuationTask);

                    ContinuationTaskSelectedTask selectedTask = continuationTask.SelectedTask;

                    Logger.WriteDebug("== {0} error event sent with result={1}.", commandDescription.commandName,
                                      responseReturnValue);
                    // A missing selection is treated as a timeout, so the default abort task is
                    // used.
                    if (selectedTask == null)
                    {
                        Logger.WriteDebug(
                            "== {0} user selected no continuation task due to timeout. Using default task {1}",
                            commandDescription.commandName, continuationTask.DefaultTask);
                        selectedTask = new ContinuationTaskSelectedTask(continuationTask.DefaultTask);
                    }

                    // Tasks are matched by their TaskType string against the resource titles, so
                    // only abort or cancel lead to FinishedWithWarning.
                    if (selectedTask.TaskType == Resources.TaskAbortTitle ||
                        selectedTask.TaskType == Resources.TaskCancelTitle)
                    {
                        repeatCommand = false;
                        Logger.WriteDebug("== {0} continuation task {1} will be performed.",
                                          commandDescription.commandName, selectedTask.TaskType);

                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithWarning;
                        Logger.WriteDebug("== {0} flagged as {1}.",
                                          commandDescription.commandName, ReturnCodes.FinishedWithWarning);

                        Logger.WriteDebug("== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                          commandDescription.commandName, requestId, asyncReturnValue, responseData);
                        responseReturnValue = eventReceiverClient.ResponseEvent(requestId,
                                                                                asyncReturnValue,
                                                                                responseData);

                        Logger.WriteDebug("== {0} response event sent with result={1}.",
                                          commandDescription.commandName, responseReturnValue);
                    }
                    else
                    {
                        // Ignore the error...
                        repeatCommand = false;
                        // Any other task type is handled as ignore: the command is reported as
                        // finished without warning.
                        Logger.WriteDebug(
                            "== {0} user selected {1} continuation task. Will be treated as \"{2}\"",
                            commandDescription.commandName, selectedTask.TaskType,
                            Resources.TaskIgnoreTitle);

                        // Regular case...
                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithoutWarning;

                        Logger.WriteDebug("== {0} sending response event. requestId={1} | asyncReturnValue={2} | responseData={3}",
                                          commandDescription.commandName, requestId, asyncReturnValue, responseData);
                        responseReturnValue = eventReceiverClient.ResponseEvent(requestId,
                                                                                asyncReturnValue,
                                                                                responseData);

                        Logger.WriteDebug("== {0} response event sent with result={1}.",
                                          commandDescription.commandName, responseReturnValue);
                    }

                    DateTime repeatEndDt = DateTime.Now;

                    // For example, a duration of PT2S and 10.5 s of error handling give PT12.5S.
                    TimeSpan actualDuration = repeatEndDt - repeatBeginDt;

                    // Update asyncReturnValue.duration to include the time spent on error handling...
                    asyncReturnValue.duration = System.Xml.XmlConvert.ToString(TimeSpanEx.ToTimeSpan(asyncReturnValue.duration) + actualDuration);
                }
            }
            catch (Exception e)
            {
                // repeatCommand has to be assigned on this path too. Any failure, including one
                // from an event call, puts the device in error, and the response event may not
                // have been sent.
                repeatCommand = false;
                Logger.WriteErrorException(string.Format("== {0} ", commandDescription.commandName), e);
                deviceControl.StateMachine.ErrorMe(e.Message);
            }
            finally
            {
                if (eventReceiverClient != null)
                {
                    eventReceiverClient.Close();
                }
            }

            // Logs the last receiver reply, which is null if an exception happened before any
            // event was sent.
            Logger.WriteDebug("== {0} ResponseReturnValue is {1}",
                              commandDescription.commandName, responseReturnValue);

        }
        static readonly ILog Logger = LogProvider.GetLoggerFor(typeof(DummyAbortCommand));

    }
}

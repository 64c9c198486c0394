/*
 * Validates an asynchronous device command and, if it is accepted, starts it on a background task,
 * returning a SiLAReturnValue at once. The request id, lock id and whether the state machine may
 * move to busy are checked in that order, and the first failure decides the return code. An
 * accepted command runs on a task that registers its CommandDescription with DeviceControl, sets
 * busy, and repeats CommandAction then ResponseAction while the response asks for a repeat. It
 * then marks the description finished, sets idle and removes it. The immediate reply always gets a
 * duration in the finally block.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Dorbevio.API.Tracing.Logging;
using Dorbevio.API.Utilities.Utility.Converter;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;

namespace Dorbevio.SilaPrinciples.Contracts.DeviceCommands
{
    public static class DeviceCommandExecutionHelper
    {
        static readonly ILog Logger = LogProvider.GetLoggerFor(typeof(DeviceCommandExecutionHelper));

        /// <summary>
        /// Returns RequestIdNotValid, DeviceLocked, CommandNotAccepted_StateNotAllowed or
        /// CommandAccepted. CommandAccepted only means the task was queued; the command's outcome
        /// is reported later by its ResponseAction.
        /// </summary>
        public static SiLAReturnValue ExecuteDeviceCommand(
            DeviceControl deviceControl,
            int requestId, string lockId, IDeviceCommand deviceCommand)
        {
            DateTime startDateTime = DateTime.Now;
            SiLAReturnValue responseBasicReturnValue = new SiLAReturnValue();

            try
            {
                Action deviceAction = null;
                CommandDescription commandDescription;

                // The id is checked before the lock, so a bad id combined with a wrong lock
                // reports RequestIdNotValid. The commandDescription filled here is the one the
                // task registers, updates and removes.
                if (!deviceControl.CheckRequestIdOk(requestId, out commandDescription))
                {
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.RequestIdNotValid,
                        message = string.Format("{0} error on request id", MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }

                if (!deviceControl.CheckLockOk(lockId))
                {
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.DeviceLocked,
                        message = string.Format("{0} error on lock id", MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }

                // This only tests the transition to busy; busy is actually set later, on the
                // worker task.
                if (deviceControl.StateMachine.CanSet(State.busy))
                {
                    // The command's class name becomes the description name, which is used for the
                    // thread name and in every log line of the run.
                    commandDescription.commandName = deviceCommand.GetType().Name;
                    var factory = new TaskFactory();
                    if (deviceAction == null)
                    {
                        deviceAction = (() =>
                        {
                            // Thread.Name can be assigned only once, so a worker thread that
                            // already has a name keeps it.
                            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = commandDescription.commandName;

                            // Registering the description lets an abort command find it among
                            // deviceControl.CommandDescription and set its AbortRequested flag.
                            deviceControl.AddCommand(commandDescription);
                            Logger.WriteDebug(">> {0} invoke command started", commandDescription.commandName);

                            SiLAReturnValue asyncReturnValue;

                            DateTime beginDateTime = DateTime.Now;

                            // Only deviceClass is set here; returnCode and message are filled in
                            // after a pass that was not aborted.
                            asyncReturnValue = new SiLAReturnValue()
                            {
                                deviceClass = deviceControl.DeviceIdentification.SiLADeviceClass
                            };
                            // An empty Items array is the default response data; ResponseAction
                            // receives it by ref and may replace it.
                            ResponseData responseData = new ResponseData()
                            {
                                Items = new object[] { }
                            };


                            deviceControl.StateMachine.SetState(State.busy);

                            bool repeatCommand = false;
                            DateTime endDateTime;
                            try
                            {
                                // beginDateTime is set once, so on a repeat the duration covers
                                // all passes. For example, a 2 s first pass and a 3 s repeat give
                                // PT5S on the second pass.
                                do
                                {
                                    deviceCommand.CommandAction(requestId);
                                    endDateTime = DateTime.Now;

                                    asyncReturnValue.duration = XmlConvert.ToString(endDateTime - beginDateTime);

                                    // An aborted pass skips ResponseAction and stops the loop, so
                                    // no response event is sent from this path and returnCode
                                    // stays unset.
                                    if (commandDescription.AbortRequested)
                                    {
                                        repeatCommand = false;
                                        Logger.WriteDebug("== {0} execution aborted {1}",
                                                          commandDescription.commandName, asyncReturnValue.duration.ToTimeSpan());
                                    }
                                    else
                                    {
                                        asyncReturnValue.returnCode = ReturnCodes.FinishedWithoutWarning;
                                        asyncReturnValue.message =
                                            string.Format("{0} asynchronous command has finished",
                                                          commandDescription.commandName);
                                        Logger.WriteDebug("== {0} execution finished {1}", 
                                                          commandDescription.commandName, asyncReturnValue.duration.ToTimeSpan());

                                        // ResponseAction may change the description, return value
                                        // and response data through ref, and its repeatCommand
                                        // output decides whether CommandAction runs again.
                                        deviceCommand.ResponseAction(requestId, deviceControl, ref commandDescription, ref asyncReturnValue, ref responseData, out repeatCommand);

                                    }
                                } while (repeatCommand);
                            }
                            catch (Exception ex)
                            {
                                // A command or response action that throws puts the device in error, which
                                // the state watcher reports, and the command is still removed below.
                                Logger.WriteErrorException(string.Format("== {0} ", commandDescription.commandName), ex);
                                deviceControl.StateMachine.ErrorMe(ex.Message);
                            }
                            // These steps run after both normal completion and a caught exception,
                            // so the device returns to idle and the description is removed in both
                            // cases.
                            commandDescription.ExecutionFinished = true;

                            deviceControl.StateMachine.SetState(State.idle);

                            deviceControl.RemoveCommand(commandDescription);
                            Logger.WriteDebug("<< {0} invoke command finished", commandDescription.commandName);
                        });
                    }

                    // Fire and forget: the task is not observed; an exception from the command's
                    // actions is caught inside deviceAction and puts the device in error.
                    factory.StartNew(deviceAction);

                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.CommandAccepted,
                        message = string.Format("{0} asynchronous command accepted", MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }
                else
                {
                    responseBasicReturnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.CommandNotAccepted_StateNotAllowed,
                        message = string.Format("{0} Command not allowed in this state", MethodBase.GetCurrentMethod().Name)
                    };
                    return responseBasicReturnValue;
                }
            }
            finally
            {
                // This duration covers only validation and queueing, not the command run, and is
                // formatted as ISO 8601.
                DateTime endDateTime = DateTime.Now;
                responseBasicReturnValue.duration = (endDateTime - startDateTime).ToIso8601();
            }
        }

    }

}

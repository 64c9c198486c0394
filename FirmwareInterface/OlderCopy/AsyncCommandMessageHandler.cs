/*
 * Tracks commands sent to the firmware by message ID until a Done or Error reply arrives. Begin
 * gives the command a new ID, registers a CommandResult under that ID in a locked dictionary, and
 * sends the command with tracking. OnHandleMessage runs on the receive thread; it fills in the
 * result or error code, changes State and sets the command's event. Wait blocks on that event for
 * up to a timeout. End removes the entry and returns the result or throws
 * ErrorCommandMessageException. The calls are meant to come in the order Begin, Wait, End.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;

namespace FirmwareInterface
{
    public class CommandMessage : Message
    {
    }

    /// <summary>
    /// Holds the name of the original command and the parameters copied from its Done reply.
    /// </summary>
    public class CommandMessageResult
    {
        public string Name { get; private set; }
        public List<MessageParameter> Parameters
        {
            get { return parameters; }
        }

        private List<MessageParameter> parameters = new List<MessageParameter>();

        public CommandMessageResult(string name)
        {
            this.Name = name;
        }
    }

    /// <summary>
    /// Per-command record shared by the caller's thread and the receive thread. State goes from
    /// Running to Done or Error. WaitHandle is manual-reset, so once it is set it stays set, and a
    /// Wait called after completion returns at once.
    /// </summary>
    internal class CommandResult
    {
        public CommandMessage OriginalCommand;
        public CommandMessageResult Result;
        public CommandMessageStates State;
        public Nullable<int> ErrorCode;

        public ManualResetEvent WaitHandle;
    }

    public class ErrorCommandMessageException : Exception
    {
        public int ErrorCode { get; private set; }

        public ErrorCommandMessageException(int errorCode)
        {
            this.ErrorCode = errorCode;
        }
    }

    public class TimeoutCommandMessageException : Exception
    {
        public CommandMessage CommandMessage { get; private set; }

        public TimeoutCommandMessageException(CommandMessage cm)
        {
            this.CommandMessage = cm;
        }
    }

    public class AsyncCommandMessageHandler : AsyncMessageHandler
    {
        /// <summary>
        /// One auto-reset event is set on every command completion. Wait uses the handle of its own
        /// command, so a completion of another command does not wake it.
        /// </summary>
        protected EventWaitHandle commandWaitHandle; // object/event to we can wait for responses to commands.
        
        /// <summary>
        /// Keyed by message ID and always accessed under a lock on itself. IDs wrap after 64, so
        /// Add throws ArgumentException if an earlier command with the same ID is still registered.
        /// </summary>
        private Dictionary<int, CommandResult> commandResults = new Dictionary<int, CommandResult>();

        public AsyncCommandMessageHandler(List<MessageInterface> messageInterfaces): base(messageInterfaces)
        {
            commandWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        /// <summary>
        /// The entry is registered before Send, so a reply that arrives quickly on the receive
        /// thread still finds it.
        /// </summary>
        public void Begin(CommandMessage command)
        {
            CommandResult commandResult = new CommandResult();
            commandResult.State = CommandMessageStates.Running;
            commandResult.OriginalCommand = command;
            commandResult.ErrorCode = null;
            commandResult.Result = null;
            commandResult.WaitHandle = new ManualResetEvent(false);

            // Overwrites any ID the caller set; the value comes from the shared 1..64 cycle.
            command.ID = GenerateMessageID();

            lock (commandResults)
            {
                commandResults.Add(command.ID, commandResult);
            }

            // Passes track as true, so the base handler records the command for resend until it is
            // acked, if it qualifies (ID above 0, not debug, type Normal).
            Send(command, true);
        }

        /// <summary>
        /// Returns true if the command left Running within the timeout and false on timeout. Throws
        /// ArgumentException if the command was never begun or has already been ended.
        /// </summary>
        public bool Wait(CommandMessage command, int timeout)
        {
            CommandResult commandResult = null;

            // check command exists
            lock (commandResults)
            {
                if (!commandResults.TryGetValue(command.ID, out commandResult))
                    commandResult = null;
            }

            if (commandResult == null)
                throw new ArgumentException("Invalid command");

            int tickStart, tickStop;
            int totalTicks = 0;

            tickStart = Environment.TickCount;
            // Time already spent is subtracted from each new wait. Example: timeout 5000; if
            // WaitOne returns after 1200 ms while State is still Running, totalTicks becomes 1200
            // and the next wait is 3800 ms.
            while (commandResult.State == CommandMessageStates.Running && totalTicks < timeout)
            {
                // wait for a signal or timeout
                if (!commandResult.WaitHandle.WaitOne(timeout - totalTicks))
                    return false; // timeout

                // check if command done
                if (commandResult.State != CommandMessageStates.Running)
                    return true;

                // if still running, signal was received that wasn't the expected one (so count ticks as well).
                tickStop = Environment.TickCount;
                totalTicks = tickStop - tickStart;
            }

            // Reached when the loop does not run or runs out of time. A command already finished
            // before Wait is called returns true even with timeout 0.
            return commandResult.State != CommandMessageStates.Running;
        }

        /// <summary>
        /// Removes the entry whatever the outcome. If the command is still Running, ErrorCode and
        /// Result are both null, so End returns null, and a later reply for that ID is ignored by
        /// OnHandleMessage.
        /// </summary>
        public CommandMessageResult End(CommandMessage command)
        {
            CommandResult commandResult = null;

            lock (commandResults)
            {
                if (commandResults.TryGetValue(command.ID, out commandResult))
                {
                    commandResults.Remove(command.ID);
                    if (commandResult.ErrorCode != null)
                        throw new ErrorCommandMessageException(commandResult.ErrorCode.Value);
                    else
                        return commandResult.Result;
                }
                else
                    throw new ArgumentException("Invalid command");
            }
        }

        /// <summary>
        /// Called from the base receive thread for Normal, Done and Error messages. Normal messages
        /// go to the base handler to raise MessageReceived. Done and Error are matched by ID, and
        /// replies with no registered ID are dropped.
        /// </summary>
        protected override void OnHandleMessage(Message message)
        {
            if (message.MessageType == MessageTypes.Normal)
            {
                base.OnHandleMessage(message);
                return;
            }

            CommandResult commandResult = null;

            lock (commandResults)
            {
                if (!commandResults.TryGetValue(message.ID, out commandResult))
                    commandResult = null;
            }

            if (commandResult != null)
            {
                if (message.MessageType == MessageTypes.Done)
                {
                    commandResult.ErrorCode = null;
                    commandResult.Result = new CommandMessageResult(commandResult.OriginalCommand.Name);
                    foreach (MessageParameter parameter in message.Parameters)
                    {
                        commandResult.Result.Parameters.Add(parameter);
                    }

                    // State is set only after Result is filled, so a waiter that sees a state
                    // other than Running reads a complete result. Both events are then set.
                    commandResult.State = CommandMessageStates.Done;
                    commandResult.WaitHandle.Set();
                    commandWaitHandle.Set();
                }
                else if (message.MessageType == MessageTypes.Error)
                {
                    // The error code is taken from the first parameter, read as an IntParameter.
                    int errorCode = (message.Parameters[0] as IntParameter).Value;
                    commandResult.ErrorCode = errorCode;
                    commandResult.Result = null;
                    commandResult.State = CommandMessageStates.Error;
                    commandResult.WaitHandle.Set();
                    commandWaitHandle.Set();
                }
            }
        }
    }
}

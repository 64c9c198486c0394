/*
 * Blocking front end: Execute runs Begin, Wait and End while holding a static lock, so only one
 * command is outstanding at a time across all instances. It returns the reply's result, or throws
 * TimeoutCommandMessageException on timeout; an Error reply surfaces as
 * ErrorCommandMessageException from End.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace FirmwareInterface
{
    public class SyncCommandMessageHandler : AsyncCommandMessageHandler
    {
        /// <summary>
        /// In milliseconds; static, so changing it affects every instance.
        /// </summary>
        public static int DefaultTimeout = 10000; // milliseconds

        public SyncCommandMessageHandler(List<MessageInterface> messageInterfaces) : base(messageInterfaces)
        {
        }

        public CommandMessageResult Execute(CommandMessage command, int timeout)
        {
            CommandMessageResult result = new CommandMessageResult("None");
            lock (syncLock)
            {
                this.Begin(command);

                bool success;
                success = this.Wait(command, timeout);

                // get result from command queue
                result = this.End(command);

                // End has already removed the entry, so a reply that comes after a timeout is
                // dropped by OnHandleMessage.
                if (!success) // test timeout
                {
                    throw new TimeoutCommandMessageException(command);
                }
            }

            return result;
        }

        public CommandMessageResult Execute(CommandMessage command)
        {
            return Execute(command, DefaultTimeout);
        }

        /// <summary>
        /// Static, so commands from separate handler instances are serialized as well.
        /// </summary>
        private static object syncLock = new object();
    }
}

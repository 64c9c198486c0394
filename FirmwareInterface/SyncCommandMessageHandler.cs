/*
 * Turns the begin/wait/end command cycle into one blocking call that returns the reply or throws
 * on device error or timeout.
 */
using System.Collections.Generic;

namespace FirmwareInterface
{
	public class SyncCommandMessageHandler : AsyncCommandMessageHandler
	{
		public static int DefaultTimeout = 10000; // 10 seconds
		
		public SyncCommandMessageHandler(List<MessageInterface> messageInterfaces) : base(messageInterfaces)
		{
		}
		
		private static object syncLock = new object();
		
		public CommandMessageResult Execute(CommandMessage command, int timeout)
		{
			CommandMessageResult cmdr = new CommandMessageResult("None");
			
			// The static lock serializes commands across all handlers. End runs before the timeout
			// check, so the pending entry is removed even on timeout.
			lock(syncLock)
			{
				Begin(command);
				bool res = Wait(command, timeout);
				cmdr = End(command);
				if(!res) throw new TimeoutCommandMessageException(command);
			}
			return cmdr;
		}
		
		public CommandMessageResult Execute(CommandMessage command)
		{
			return Execute(command, SyncCommandMessageHandler.DefaultTimeout);
		}
		
	}
}

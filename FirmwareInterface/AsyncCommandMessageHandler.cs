using System;
using System.Collections.Generic;
using System.Threading;

namespace FirmwareInterface
{
	/// <summary>
	/// Tracks each sent command by its ID until a Done or Error message with the same ID arrives.
	/// For one command, call Begin, then Wait, then End, in that order.
	/// </summary>
	public class AsyncCommandMessageHandler : AsyncMessageHandler
	{
		protected EventWaitHandle commandWaitHandle = null;
		
		private Dictionary<int, CommandResult> commandResults = new Dictionary<int, CommandResult>();
		
		public AsyncCommandMessageHandler(List<MessageInterface> messageInterfaces) : base(messageInterfaces)
		{
			// This auto-reset handle is set on every completion. Wait uses the handle of its own
			// command, so a completion of another command does not wake it.
			this.commandWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
		}

		
		public void Begin(CommandMessage command)
		{
			CommandResult cmdr = new CommandResult();
			cmdr.State = CommandMessageStates.Running;
			cmdr.OriginalCommand = command;
			cmdr.ErrorCode = null;
			cmdr.Result = null;
			cmdr.WaitHandle = new ManualResetEvent(false);
			
			// no problem sending for all interfaces, because if there is only one interface in the list
			// then the ID will be replaced by that of the interface
			command.ID = this.GenerateMessageID();
			lock(commandResults)
			{
				// Dictionary.Add throws on a duplicate key, so an ID must not be reused while a
				// command with that ID is still pending.
				commandResults.Add(command.ID, cmdr);
			}
			Send(command, true);
		}
		
		public bool Wait(CommandMessage command, int timeout)
		{
			CommandResult cmdr = null;
			lock(commandResults)
			{
				if(!commandResults.TryGetValue(command.ID, out cmdr))
					cmdr = null;
			}
			
			if(cmdr == null)
				throw new ArgumentException("Invalid command");
			
			int tick = Environment.TickCount;
			int totalDelay = 0;
			
			while(cmdr.State == CommandMessageStates.Running && totalDelay < timeout)
			{
				// Returns false as soon as the handle is not signalled within the remaining time.
				// The state is not checked again after such a timeout.
				if(!cmdr.WaitHandle.WaitOne(timeout - totalDelay, false))
					return false;
				if(cmdr.State != CommandMessageStates.Running)
					return true;
				
				totalDelay = Environment.TickCount - tick;
			}
			
			// A reply that came before the wait began has already finished the command.
			return cmdr.State != CommandMessageStates.Running;
		}
		
		public CommandMessageResult End(CommandMessage command)
		{
			CommandResult cmdr = null;
			lock(commandResults)
			{
				if(commandResults.TryGetValue(command.ID, out cmdr))
				{
					commandResults.Remove(command.ID);
					// The entry is removed before the error is thrown, so End can only be called
					// once per command. If the command timed out while still Running, End returns
					// the null Result.
					if(cmdr.ErrorCode.HasValue)
						throw new ErrorCommandMessageException(cmdr.ErrorCode.Value);
					return cmdr.Result;
				}
				else
					throw new ArgumentException("Invalid command");
			}

		}
		
		protected override void OnHandleMessage(Message message)
		{
			if(message.MessageType == MessageTypes.Normal)
			{
				// normal messages go into the received message queue
				base.OnHandleMessage(message);
			}
			else
			{
				// Done or Error messages finish a command and set the result (CommandMessageResult)
				CommandResult cmdr = null;
				lock(commandResults)
				{
					// Done and Error messages whose ID has no pending entry are dropped without
					// any notice.
					if(!commandResults.TryGetValue(message.ID, out cmdr))
						cmdr = null;
				}
				
				if(cmdr != null)
				{
					if(message.MessageType == MessageTypes.Done)
					{
						cmdr.ErrorCode = null;
						cmdr.Result = new CommandMessageResult(cmdr.OriginalCommand.Name);
						
						foreach(MessageParameter param in message.Parameters)
							cmdr.Result.Parameters.Add(param);
						// State is set last, after Result or ErrorCode, because Wait and End
						// decide on State alone.
						cmdr.State = CommandMessageStates.Done;
                        cmdr.WaitHandle.Set();
                        this.commandWaitHandle.Set();
					}
					else if (message.MessageType == MessageTypes.Error)
					{
						// Error replies must carry an IntParameter first. Any other reply shape
						// throws here on the receive path.
						int errcode = ((IntParameter)message.Parameters[0]).Value;
						cmdr.ErrorCode = errcode;
						cmdr.Result = null;
						cmdr.State = CommandMessageStates.Error;
                        cmdr.WaitHandle.Set();
                        this.commandWaitHandle.Set();
					}
				}
			}
		}
		
	}
}

/*
 * Wraps a Command as an action. Do queues the command on an AsynchronousEnvironment, whose command
 * thread runs it later, and appending clears the command's cancellation flag. When no name is set,
 * the command's name is used.
 */
using System;
using System.Drawing.Design;

namespace StateMachine
{
	public class CommandAction : Action 
	{
		Command command;

		public Command Command { get { return command; } set { command = value; } }
		public override string Name { 
			get 
			{ 
				if (name != null)
					return name; 
				if (command != null)
					return command.Name;
				return null;
			} 
			set 
			{
				base.Name = value;
			}
		}

		public override void Do(StateMachineEnvironment environment)
		{
			// Any other environment type, or null, throws, since only AsynchronousEnvironment has
			// a command queue.
			if (!(environment is AsynchronousEnvironment))
				throw new ArgumentException("Environment must be asynchronous for command actions");
			((AsynchronousEnvironment) environment).AppendCommand(command);
		}
		
		public CommandAction()
		{
		}

		public CommandAction(StateMachineEnvironment target, Command command)
		{
			this.targetEnvironment = target;
			this.command = command;
		}

		public CommandAction(Command command)
		{
			this.targetEnvironment = null;
			this.command = command;
		}
	}
}

/*
 * A command whose Run ignores the environment and calls the handler. An unset handler throws
 * NullReferenceException, which CommandThread catches and logs.
 */
namespace StateMachine
{
	public class DelegateCommand : RobotCommand
	{
		DelegateCommandHandler handler;

		public DelegateCommandHandler Handler { get { return handler; } set { handler = value; } }
		
		public DelegateCommand()
		{
		}

		public DelegateCommand(string name, DelegateCommandHandler h)
		{
			this.name = name;
			this.handler = h;
		}

		public override void Run(StateMachineEnvironment env)
		{
			handler();
		}
	}
}

/*
 * An asynchronous environment and a command type that add nothing to their bases.
 */
using Logger;

namespace StateMachine
{
	public class RobotEnvironment : AsynchronousEnvironment
	{
		public RobotEnvironment() : base()
		{
		}
	}

	public class RobotCommand : Command
	{
	}
}

/*
 * A trigger event preset with the name COMMAND_FAILED.
 */
namespace StateMachine
{
	public class CommandFailedEvent : TriggerEvent
	{
		public CommandFailedEvent()
		{
			this.Name = "COMMAND_FAILED";
		}
	}
}

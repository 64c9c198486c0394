namespace StateMachine
{
	/// <summary>
	/// Event triggered by command execution
	/// </summary>
	public class CommandCompletedEvent : TriggerEvent
	{
		/// <summary>
		/// No name is set here, so callers must assign one for the event to be matched.
		/// </summary>
		public CommandCompletedEvent()
		{
		}
	}
}

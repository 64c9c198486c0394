namespace StateMachine
{
	/// <summary>
	/// Event raised if unhandled exception occurs during main command thread
	/// </summary>
	public class UnhandledExceptionEvent : TriggerEvent 
	{
		/// <summary>
		/// Static and writable, so changing it renames events created afterwards.
		/// </summary>
		public static string DefaultName = "UNHANDLED_EXCEPTION";

		public UnhandledExceptionEvent()
		{
            Name = DefaultName;
		}
	}
}

/*
 * A command whose Run looks up the environment event named TriggerEventName and appends it.
 */
namespace StateMachine
{
	public class UserCommand : Command
	{
		string triggerEventName;

		public string TriggerEventName
		{
			get { return triggerEventName; }
			set { triggerEventName = value; }
		}

		public override void Run(StateMachineEnvironment env)
		{
			env.AppendEvent(env.Events[triggerEventName]);
		}
	}
}

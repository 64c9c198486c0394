/*
 * Carries one trigger event plus an optional state through EventTriggered and the executor's
 * queue. The constructors leave SourceEnvironment null until a caller sets it, and the trigger
 * event cannot change afterwards.
 */
namespace StateMachine {
	using System;

	public class TriggerEventArgs : EventArgs {
		private StateMachineEnvironment sourceEnvironment;
		private State state;
		private TriggerEvent triggerEvent;

		public StateMachineEnvironment SourceEnvironment {
			get { return this.sourceEnvironment; }
            set { this.sourceEnvironment = value; }
		}

		public State State {
			get { return this.state; }
            set { this.state = value; }
		}

		public TriggerEvent TriggerEvent {
			get { return this.triggerEvent; }
		}

		public TriggerEventArgs(TriggerEvent triggerEvent) : this(null, triggerEvent) {}

		public TriggerEventArgs(State state, TriggerEvent triggerEvent) {
			this.state = state;
			this.triggerEvent = triggerEvent;
		}
	}
}

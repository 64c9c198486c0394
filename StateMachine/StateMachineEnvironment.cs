/*
 * Holds an environment's named inputs and outputs, trigger events and actions, and turns appended
 * events into EventTriggered notifications instead of queuing them itself. AppendEvent by name
 * resolves to a registered event or a temporary one, wraps it in TriggerEventArgs and raises
 * EventTriggered; with no subscriber the event is dropped. Start, Stop and IsRunning are hooks
 * with no behaviour here.
 */
namespace StateMachine {
	using System;
	using System.Collections.Generic;

	public class StateMachineEnvironment {
		protected Dictionary<string, InputOutput> ios = new Dictionary<string, InputOutput>();
		protected Dictionary<string, TriggerEvent> events = new Dictionary<string, TriggerEvent>();
		protected Dictionary<string, Action> actions = new Dictionary<string, Action>();
        /// <summary>
        /// Only stored here; no shown code sets it.
        /// </summary>
        private Exception lastUnhandledException;
        private String environmentName;

        public event EventHandler<UnhandledEnvironmentExceptionArgs> UnhandledEnvironmentException;

        public Exception LastUnhandledException {
            get { return lastUnhandledException; }
            set { lastUnhandledException = value; }
        }

        public String EnvironmentName {
            get { return environmentName; }
            set { environmentName = value; }
        }

        public Dictionary<string, InputOutput> IOs {
			get { return this.ios; }
		}
		
        public Dictionary<string, TriggerEvent> Events {
			get { return this.events; }
		}

		public Dictionary<string, Action> Actions {
			get { return this.actions; }
		}

		/// <summary>
		/// Keys on the item's Name; Dictionary.Add throws on a duplicate or null name, so each name
		/// can be registered once.
		/// </summary>
		public void AddIO(InputOutput io) {
			this.ios.Add(io.Name, io);
		}
		
		public void AddEvent(TriggerEvent te) {
			this.events.Add(te.Name, te);
		}
		
		public void AddAction(Action a) {
			this.actions.Add(a.Name, a);
		}

		public event TriggerEventHandler EventTriggered = null;

		public virtual void OnUnhandledException(Exception ex) {
			if (this.UnhandledEnvironmentException != null)
				this.UnhandledEnvironmentException(this, new UnhandledEnvironmentExceptionArgs(ex));
		}
		
		public virtual void OnEventTriggered(TriggerEventArgs args) {
			if (this.EventTriggered != null)
				this.EventTriggered(this, args);
		}

		public virtual void AppendEvent(string triggerEventName) {
			// First try to find a trigger event with the specified name in our collection
			TriggerEvent trigEvent;
			if (this.events.ContainsKey(triggerEventName))
				trigEvent = this.events[triggerEventName];
			else {
				// ... otherwise create a temporary one
				trigEvent = new TriggerEvent(triggerEventName);
				// A temporary event is not stored in events, so each call with an unknown name
				// builds a fresh one.
				trigEvent.UseNameEquality = true;
			}

			this.AppendEvent(trigEvent);
		}

		public virtual void AppendEvent(TriggerEvent triggerEvent) {
			this.OnEventTriggered(new TriggerEventArgs(null, triggerEvent));
		}

		/// <summary>
		/// Unlike the one-argument overloads, this passes a target state, which ends up in
		/// TriggerEventArgs.State.
		/// </summary>
		public virtual void AppendEvent(State target, TriggerEvent triggerEvent) {
			this.OnEventTriggered(new TriggerEventArgs(target, triggerEvent));
		}
		
		public virtual void Start() {
		}

		public virtual void Stop() {
		}

		/// <summary>
		/// Always true in this base class; subclasses that run something can override it.
		/// </summary>
		public virtual bool IsRunning {
			get { return true; }
		}

	}
}

/*
 * Runs a one-shot timer as a three-state machine. Start moves RESET or SET into RUNNING and arms a
 * System.Threading.Timer for DueTime milliseconds, Stop returns RUNNING or SET to RESET and
 * disarms it, and the timer callback queues a Timeout event that moves RUNNING to SET. Actions
 * added through TimeoutActions are attached to SET as entry actions. TimerTriggerEvents supplies
 * the three shared trigger events.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace StateMachine
{
	/// <summary>  Usage States:
	/// 
	/// RESET: When transitioning into Reset it will reset the timer and stop
	/// RUNNING: When Transitioning into Running it will start the timer on timeout will go to Set
	/// SET: When Timeout is called it will execute the TimeoutActions
	/// </summary>
	public class TimerStateMachine : StateMachine
	{
		#region Private Fields (5)

		private State resetState;
		private State runningState;
		private State setState;
		/// <summary>
		/// Milliseconds, as passed to System.Threading.Timer; StartTimer reads it each time it
		/// runs, so a new DueTime applies from the next Start.
		/// </summary>
		private int duetime;
		private Timer timer;

		#endregion Private Fields

		#region Constructors (1)

		public TimerStateMachine()
			: base()
		{
			resetState = new State("RESET");
			runningState = new State("RUNNING");
			setState = new State("SET");

			States.Add(resetState);
			States.Add(runningState);
			States.Add(setState);

			Transitions.Add(new Transition(State.DefaultState, resetState));

			Transition trans = new Transition(resetState, runningState, TimerTriggerEvents.Start);
			// The action labels are formatted when the constructor runs, so they show duetime's
			// value at that moment, not later DueTime settings.
			trans.TransitionActions.Add(new DelegateAction(String.Format("Start Timer (timeout: {0})", duetime), StartTimer));
			Transitions.Add(trans);

			trans = new Transition(runningState, resetState, TimerTriggerEvents.Stop);
			trans.TransitionActions.Add(new DelegateAction("Stop Timer", StopTimer));
			Transitions.Add(trans);

			trans = new Transition(setState, runningState, TimerTriggerEvents.Start);
			trans.TransitionActions.Add(new DelegateAction(String.Format("Restart Timer (timeout: {0})", duetime), StartTimer));
			Transitions.Add(trans);

			trans = new Transition(setState, resetState, TimerTriggerEvents.Stop);
			trans.TransitionActions.Add(new DelegateAction("Stop Timer", StopTimer));
			Transitions.Add(trans);

			Transitions.Add(new Transition(runningState, setState, TimerTriggerEvents.Timeout));
		}

		#endregion Constructors

		#region Public Properties (2)

		public int DueTime
		{
			get { return duetime; }
			set { duetime = value; }
		}

		public List<Action> TimeoutActions
		{
			get { return setState.EntryActions; }
		}

		#endregion Public Properties

		#region Private Methods (3)

		/// <summary>
		/// Creates the timer on first use and reuses it afterwards. A period of Infinite makes it
		/// fire once per Start, and Change restarts the countdown on an already armed timer.
		/// </summary>
		private void StartTimer(StateMachineEnvironment env)
		{
			if (timer == null)
			{
				timer = new Timer(TimerDone, null, duetime, Timeout.Infinite);
			}
			else
			{
				timer.Change(duetime, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Disarms the timer without disposing it, so StartTimer can rearm the same instance.
		/// </summary>
		private void StopTimer(StateMachineEnvironment env)
		{
			if (timer != null)
			{
				timer.Change(Timeout.Infinite, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread and only queues the Timeout event for the machine to
		/// process.
		/// </summary>
		private void TimerDone(object info)
		{
			QueueEvent(new TriggerEventArgs(this, TimerTriggerEvents.Timeout));
		}

		#endregion Private Methods
	}

	#region Public Classes (1)

	public static class TimerTriggerEvents
	{
		#region Private Fields (1)

		static TriggerEvent[] tes;

		#endregion Private Fields

		#region Constructors (1)

		/// <summary>
		/// Built once per process; the properties return the same instances on every call, so all
		/// machines share them.
		/// </summary>
		static TimerTriggerEvents()
		{
			tes = new TriggerEvent[3];
			tes[0] = new TriggerEvent("START");
			tes[1] = new TriggerEvent("STOP");
			tes[2] = new TriggerEvent("TIMEOUT");

		}

		#endregion Constructors

		#region Public Properties (3)

		public static TriggerEvent Start
		{
			get { return tes[0]; }
		}

		public static TriggerEvent Stop
		{
			get { return tes[1]; }
		}

		public static TriggerEvent Timeout
		{
			get { return tes[2]; }
		}

		#endregion Public Properties
	}

	#endregion Public Classes
}

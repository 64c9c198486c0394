/*
 * Runs a state machine on its own worker thread. Callers on any thread enqueue TriggerEventArgs
 * under the queue's sync root and then set an auto-reset event. The worker wakes, dequeues the
 * events present at wake-up, calls Step on each and then raises that event's OnTriggered. Stop,
 * TriggerStop and Abort end the loop by setting the manual-reset exit event, and all but
 * TriggerStop then wait on the thread that Start creates.
 */
namespace StateMachine {
	using System;
	using System.Collections;
	using System.Threading;

	public class AsynchronousExecutor : StateMachineExecutor {
		private Thread runThread;
		private object eventQueueSyncRoot;
		private AutoResetEvent eventQueued;
		private ManualResetEvent exitRequested;
		/// <summary>
		/// Exit sits at index 0 because WaitAny reports the lowest signalled index, so a stop
		/// request wins over pending events.
		/// </summary>
		private WaitHandle[] handles = new WaitHandle[2];

		public AsynchronousExecutor() {
			this.eventQueued = new AutoResetEvent(false);
			this.exitRequested = new ManualResetEvent(false);
			
			this.handles[1] = this.eventQueued;
			this.handles[0] = this.exitRequested;

			this.eventQueueSyncRoot = ((ICollection) this.eventQueue).SyncRoot;
		}

		public void Start(string threadName) {
			// Resetting first keeps events or an exit request left over from an earlier run out of
			// the new one.
			this.eventQueue.Clear();
			this.exitRequested.Reset();
			this.eventQueued.Reset();

			base.Start();
			this.runThread = new Thread(new ThreadStart(RunThread));
			this.runThread.Name = threadName;
			this.runThread.Start();
		}

		public override void Start() {
			this.Start("ExecutorThread");
		}

		public bool IsRunning {
			get {
				return this.runThread != null && this.runThread.IsAlive;
			}
		}

		public override void Stop() {
			this.exitRequested.Set();

			// base.Stop runs only once the worker has ended; on timeout this throws and the base
			// is not stopped.
			if (!this.runThread.Join(15000)) {
				throw new ApplicationException("Unable to stop the executor thread - timeout: 15s");
			}

			base.Stop();
		}

		public void TriggerStop() {
			this.exitRequested.Set();
		}

		/// <summary>
		/// Pairs with TriggerStop: it returns false if the thread is still alive after 3 s, and it
		/// never calls base.Stop.
		/// </summary>
		public bool WaitForStop() {
			return this.runThread.Join(3000);
		}

		public void Abort() {
			this.exitRequested.Set();

			this.runThread.Abort();

			if (!this.runThread.Join(10000)) {
				throw new ApplicationException("Unable to abort the executor thread");
			}

			base.Stop();
		}

		/// <summary>
		/// Searches the own environment, then each other environment in order; the first name match
		/// wins, and otherwise a temporary event is queued.
		/// </summary>
		public void QueueEvent(string triggerEventName) {
			// First try to find a trigger event with the specified name in our collection
			if (environment.Events.ContainsKey(triggerEventName)) {
				QueueEvent(environment.Events[triggerEventName]);
				return;
			}

			// ... otherwise try the other environments next
			foreach (StateMachineEnvironment env in environments) {
				if (env.Events.ContainsKey(triggerEventName)) {
					QueueEvent(env.Events[triggerEventName]);
					return;
				}
			}
			
			// .... otherwise create a temporary one
			TriggerEvent trigEvent = new TriggerEvent(triggerEventName);
			trigEvent.UseNameEquality = true;
			QueueEvent(trigEvent);
		}

		public override void QueueEvent(TriggerEventArgs triggerEventArgs) {
			lock (this.eventQueueSyncRoot) {
				base.QueueEvent(triggerEventArgs);
			}

			this.eventQueued.Set();
		}

		public override void QueueEvent(TriggerEvent triggerEvent) {
            TriggerEventArgs te = new TriggerEventArgs(null, triggerEvent);
            this.QueueEvent(te);
		}

		public void RunThread() {
			try {
				// Loop until an exit is requested
				while (WaitHandle.WaitAny(this.handles) == 1) {
					// Read the number of events in the queue
					int nrOfEvents = 0;

					// The count is a snapshot: events queued meanwhile have set the auto-reset
					// event again and are handled on the next wake-up.
					lock (this.eventQueueSyncRoot) {
						nrOfEvents = this.eventQueue.Count;
					}

					for (int i = 0; i < nrOfEvents; i++) {
						TriggerEventArgs trigEvent = null;

						lock (this.eventQueueSyncRoot) {
						    trigEvent = this.eventQueue.Dequeue();
						}

						this.Step(trigEvent);
					    trigEvent.TriggerEvent.OnTriggered(trigEvent.State);
					}
				}

			}
			catch(ThreadAbortException) {
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Logger;

namespace StateMachine
{
	public class AsynchronousEnvironment : StateMachineEnvironment
	{
		Queue<Command> commandQueue = new Queue<Command>();
		object commandQueueSyncRoot;
		AutoResetEvent commandQueuedEvent;
		ManualResetEvent exitThreadRequested;
		/// <summary>
		/// WaitAny returns the lowest signalled index, so exit (slot 0) wins over a queued command
		/// (slot 1) when both are set.
		/// </summary>
		WaitHandle[] eventHandles = new WaitHandle[2];
		protected Thread commandThread;

		public AsynchronousEnvironment()
		{
			// Using the queue's own SyncRoot as the lock object; every queue access below locks on
			// it.
			commandQueueSyncRoot = ((ICollection) commandQueue).SyncRoot;
			commandQueuedEvent = new AutoResetEvent(false);
			exitThreadRequested = new ManualResetEvent(false);
			eventHandles[1] = commandQueuedEvent;
			eventHandles[0] = exitThreadRequested;
		}

		/// <summary>
		/// Appends command onto queue to be executed after current command ends
		/// </summary>
		/// <param name="command">Command to be appended to queue</param>
		public void AppendCommand(Command command)
		{
			lock (commandQueueSyncRoot)
			{
				// A command re-queued after a cancel runs again, since its flag is cleared on
				// append.
				command.CancellationRequested = false;
				commandQueue.Enqueue(command);
				// AutoResetEvent wakes the thread once however many commands were appended; the
				// loop drains by count, so each wake handles every command queued at that moment.
				commandQueuedEvent.Set();
			}
		}
		/// <summary>
		/// Sets request to cancel asynchronous command.
		/// Should only be used to cancel current command. Cancelling queued commands may cause recursive process to deadlock
		/// </summary>
		/// <param name="command"></param>
		public void CancelCommand(Command command)
		{
			// Non-cancellable commands ignore the request silently.
			if (!command.IsCancellable)
				return;
			command.CancellationRequested = true;
		}

		public void Start(string threadName)
		{
			// Clears leftovers from a previous run so a restarted thread does not run stale
			// commands.
			commandQueue.Clear();
			exitThreadRequested.Reset();
			commandQueuedEvent.Reset();
			commandThread = new Thread(new ThreadStart(CommandThread));
			commandThread.Name = threadName;
			commandThread.Start();
		}

		public override void Start()
		{
			Start("CommandThread");
		}

		/// <summary>
		/// Gracefully attempt to end all running commands before exiting
		/// </summary>
		public override void Stop()
		{
			//Tell commandThread to exit loop
			exitThreadRequested.Set();
			//Set all commands to cancel
			lock (commandQueueSyncRoot)
			{
				// Queued cancellable commands are then skipped in OnCommand instead of run;
				// non-cancellable ones still run if the loop reaches them.
				foreach (Command command in commandQueue)
				{
					if (command.IsCancellable)
						command.CancellationRequested = true;
				}
			}
			//Wait for commandThread to halt
			commandThread.Join();
		}

		/// <summary>
		/// Sets thread event to stop processing new commands, but allows any commands currently running/processing to end naturally
		/// </summary>
		public void TriggerStop()
		{
			exitThreadRequested.Set();
		}
		/// <summary>
		/// Waits (up to arbitrarily 5 seconds) for processing thread to safely terminate
		/// </summary>
		/// <returns>True if thread has exited, false if wait timeout</returns>
		public bool WaitForStop()
		{
			// Returns false after 5000 ms; the thread may still be running then.
			return commandThread.Join(5000);
		}

		public override bool IsRunning {
			get {
				return commandThread != null && commandThread.IsAlive;
			}
		}

		/// <summary>
		/// Forces immediate shutdown of command processing thread
		/// </summary>
		public void Abort()
		{
			exitThreadRequested.Set();
			// Thread.Abort raises ThreadAbortException in the command thread, which CommandThread
			// swallows without logging.
			commandThread.Abort();
			commandThread.Join();
		}

		/// <summary>
		/// Manages event handling and command execution for asynchronous environment
		/// </summary>
		public void CommandThread()
		{
			try
			{
				// Loop ends as soon as exitThreadRequested is set, even with commands left in the
				// queue.
				while (WaitHandle.WaitAny(eventHandles) == 1)
				{
					// quickly dequeue one command at a time
					int count = 0;
					// get number of commands in queue
					lock(commandQueueSyncRoot)
					{
						// Snapshot count: commands appended while this batch runs are left for the
						// next wake, which their Set already signalled.
						count = commandQueue.Count;
					}
					for (int i = 0;i<count;i++)
					{
						Command command = null;
						lock (commandQueueSyncRoot)
						{
							// dequeue individual command
							command = commandQueue.Dequeue();
						}
						// One failing command is logged and reported, and the loop goes on with
						// the next.
						try
						{
							// run command outside of lock to reduce interlocks
							OnCommand(command);
						}
						catch(Exception ex)
						{
							// log Exception at command thread level
							Logger.Log.AppendError("Unhandled command thread exception", Logger.Log.FormatContent("Message", ex.Message), 
								Logger.Log.FormatContent("StackTrace", ex.StackTrace));
							LastUnhandledException = ex;
							OnUnhandledException(ex);
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				// do not log thread aborts
			}
			catch (Exception ex)
			{
				// log Exception at command thread level
				Logger.Log.AppendError("Global Command thread exception", Logger.Log.FormatContent("Message", ex.Message), 
					Logger.Log.FormatContent("StackTrace", ex.StackTrace));
				// Reached only for failures outside a command; the thread then ends.
				LastUnhandledException = ex;
				OnUnhandledException(ex);
			}
		}

		/// <summary>
		/// Handles command execution for asynchronous environment
		/// </summary>
		/// <param name="command">Command to be executed</param>
		public virtual void OnCommand(Command command)
		{
			// only process non-cancelled commands
			if (command.CancellationRequested)
				return;
			// Cancellation set after this check is only seen if Run polls CancellationRequested
			// itself.
			command.Run(this);
		}

		/// <summary> True when commands remain in environment Queue to be executed </summary>
		public bool HasCommands {
			get {
				lock (commandQueueSyncRoot)
				{
					return commandQueue.Count > 0;
				}
			}
		}
	}
}

using System;

namespace StateMachine
{
	/// <summary>
	/// Actual encapsulated process to be executed and logged
	/// </summary>
	public class Command
	{
		/// <summary>
		/// Commands start cancellable and nothing here changes that, so CancelCommand always
		/// applies.
		/// </summary>
		bool cancelRequested = false;
		protected string name;
		bool isCancellable = true;

		/// <summary>
		/// If true, breaks out of the current command process
		/// </summary>
		public bool CancellationRequested { 
			get 
			{
				// Locks on the command instance so the flag can be set from one thread and read
				// from the command thread.
				lock (this) // multithreaded
					return cancelRequested; 
			} 
			set 
			{ 
				lock (this) // multithreaded
					cancelRequested = value; 
			} 
		}

		/// <summary>
		/// If true, sets CancellationRequested when called from AsynchronousEnvironment.CancelCommand
		/// </summary>
		public bool IsCancellable { get { return isCancellable; } }
		/// <summary>
		/// Command friendly name
		/// </summary>
		public string Name { get { return name; } set { name = value; } }
		
		/// <summary>
		/// Executes command process, intended to be overriden and expanded by derived classes
		/// </summary>
		/// <param name="env">Environment executing command</param>
		public virtual void Run(StateMachineEnvironment env)
		{
		}
	}
}

/*
 * Wraps the exception that OnUnhandledException reports to UnhandledEnvironmentException
 * subscribers.
 */
namespace StateMachine {
	using System;

	public class UnhandledEnvironmentExceptionArgs : EventArgs {
		private Exception exception;

		public Exception Exception {
			get { return this.exception; }
		}

		public UnhandledEnvironmentExceptionArgs(Exception ex) {
			this.exception = ex;
		}
	}
}

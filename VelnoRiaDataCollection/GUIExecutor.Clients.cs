/*
 * Connects a GUI executor to an automation server, either remotely through the adapter base or
 * in-process against a VelnoRiaServer, and feeds server events to it by name. Both clients take
 * the server lock during Connect, then start the executor's environment and the executor itself.
 * Disconnect releases the lock before leaving the server. The local client tags every lock,
 * execute and set call with one fixed address and a per-instance guid. StackWindows separately
 * pushes a window to the bottom of the z-order.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using StateMachine;
using Exception = System.Exception;
using Microsoft.Win32;
using System.Windows.Forms;
using Automation;

namespace VelnoRiaDataCollection
{
	public class StackWindows
	{
		// P/Invoke declarations
		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		private const uint SWP_NOSIZE = 0x0001;
		private const uint SWP_NOMOVE = 0x0002;
		private const uint SWP_NOACTIVATE = 0x0010;
		private static readonly nint HWND_BOTTOM = 1;

		public static void SetWindowBottomost(nint hWnd)
		{
			// With SWP_NOMOVE and SWP_NOSIZE the zero position and size arguments are ignored, so
			// only the z-order changes, and SWP_NOACTIVATE keeps focus where it was.
			SetWindowPos(hWnd, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
		}
	}

	public class GUIClient : AutomationAdapter
	{
		GUIExecutor executor;

		public GUIClient() : base("velnoriagui.rem", 7999)
		{
		}

		public override void Connect(string serverAddress, int port, string serverRelativeAddress)
		{
			base.Connect(serverAddress, port, serverRelativeAddress);

			// On a failed lock the connection is torn down before throwing, and executor stays
			// null, so OnEvent then only passes events to the base.
			if (!Lock())
			{
				Release();
				Disconnect();
				throw new CannotLockException();
			}

			// The executor is built only once the lock is held, and its environment is started
			// before the executor.
			executor = new GUIExecutor(this);
			executor.Environment.Start();
			executor.Start("GUI.Executor");
		}

		public override void Disconnect()
		{
			Release();
			base.Disconnect();
		}

		public override void OnEvent(IAutomationServer sender, string eventCategory, string eventName, object eventMessage)
		{
			// Only the event name reaches the executor; category and message go to the base
			// handler alone.
			if (executor != null)
				executor.QueueEvent(eventName);
			base.OnEvent(sender, eventCategory, eventName, eventMessage);
		}

		public bool WaitForStop()
		{
			// The two waits are separate statements, so the environment wait still runs when the
			// executor wait returns false.
			bool done = executor.WaitForStop();
			bool done2 = executor.GUIEnvironment.WaitForStop();

			return done && done2;
		}
	}

	public class GUILocalClient : IAutomationAdapter, IAutomationClient
	{
		GUIExecutor executor;

		IAutomationServer server;
		public bool IsAlive
		{
			get { return true; }
		}

		public bool HasLock
		{
			get
			{
				return server.HasLock;
			}
		}

		StateMachine.VelnoRiaServer velnoria;

		public VelnoRiaServer VelnoRiaServer { get { return velnoria; } }

		public GUILocalClient(StateMachine.VelnoRiaServer localServer)
		{
			velnoria = localServer;
			server = localServer;
			executor = new GUIExecutor(this);
			// Each instance gets a new guid, which with the fixed "velnoriagui.local" address
			// identifies it in every server call below.
			guid = Guid.NewGuid().ToString();
		}

		string guid;
		public void Connect()
		{
			server.AttachClient("velnoriagui.local", guid, this);
			Lock();

			(executor.Environment as AsynchronousEnvironment).Start("GUI");
			// The lock is requested and the environment started under "GUI" before the executor
			// starts.
			executor.Start("GUI.Executor");
		}

		public void Disconnect()
		{
			// The lock is released while the client is still attached under this guid.
			Release();
			server.DetachClient("velnoriagui.local", guid);
		}

		public bool WaitForStop()
		{
			bool done = executor.WaitForStop();
			bool done2 = executor.GUIEnvironment.WaitForStop();

			return done && done2;
		}

		#region IAutomationAdapter Members

		public void Connect(string serverAddress, int port, string serverRelativeAddress)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public string GetAddress()
		{
			return "velnoriagui.local";
		}

		public void OnEvent(IAutomationServer sender, string eventCategory, string eventName, object eventMessage)
		{
			if (executor != null)
			{
				executor.QueueEvent(eventName);
			}
		}

		public bool Lock()
		{
			return server.Lock("velnoriagui.local", guid);
		}

		public void Release()
		{
			server.Release("velnoriagui.local", guid);
		}

		public ExecuteResult Execute(string command, object[] arguments)
		{
			return server.Execute("velnoriagui.local", guid, command, arguments);
		}

		public void Set(string parameter, object value)
		{
			server.Set("velnoriagui.local", guid, parameter, value);
		}

		public object Get(string parameter)
		{
			// Reads pass neither address nor guid, unlike Execute and Set.
			return server.Get(parameter);
		}

		public object Get(string parameter, object[] arguments)
		{
			return server.Get(parameter, arguments);
		}

		#endregion
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Automation;
using StateMachine;
using VelnoRiaDataCollection;
using Xunit;

namespace VelnoRia.Tests
{
    public class GuiTests
    {
        // Starts the program (Main) in an application folder of its own, with the netsh stand-in on PATH.
        static Process StartProgram(string args, out string log)
        {
            string app = Path.Combine(Path.GetTempPath(), "velnoria-main-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            Directory.CreateDirectory(Path.Combine(app, "SystemConfig"));
            string stubs = Path.GetDirectoryName(typeof(GuiTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(stubs, "stubs", "bin")))
                stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(Path.GetDirectoryName(typeof(GuiTests).Assembly.Location), "VelnoRiaDataCollection.exe") + " " + args)
            {
                WorkingDirectory = Path.Combine(app, "bin"),
                UseShellExecute = false
            };
            start.EnvironmentVariables["PATH"] = Path.Combine(stubs, "stubs", "bin") + ":" + start.EnvironmentVariables["PATH"];
            log = Path.Combine(app, "Log", "ApplicationLog.txt");
            return Process.Start(start);
        }

        // Main shows the argument error and writes it to <application folder>/Log/ApplicationLog.txt.
        [Theory]
        [InlineData("-connect", "Missing argument on -connect flag")]
        [InlineData("-mode fast", "Possible values are: simulation, automaticsimulation and real")]
        public void MainRefusesBadArguments(string args, string message)
        {
            string log;
            using (Process program = StartProgram(args, out log))
            {
                string text = "";
                for (int i = 0; i < 300 && !text.Contains(message); i++)
                {
                    Thread.Sleep(100);
                    try { text = File.ReadAllText(log); } catch (IOException) { }
                }
                program.Kill();
                Assert.Contains("invalid command line arguments | " , text);
                Assert.Contains(message, text);
            }
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static void WaitUntilFree(int port)
        {
            for (int i = 0; i < 240; i++)
            {
                try
                {
                    TcpListener listener = new TcpListener(IPAddress.Any, port);
                    listener.Start();
                    listener.Stop();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(500);
                }
            }
        }

        // Runs the context's message loop on its own thread, as Main does, and waits for the main
        // window to show the start page. (Mono posts Application.Exit's quit to the thread that
        // first used WinForms in the process, which in a test run isn't this one: the loop is
        // ended by closing a hidden form made its main form.)
        static MainForm RunUntilStartPage(Func<VelnoRiaApplicationContext> create, out Thread ui, out VelnoRiaApplicationContext context, out Form host)
        {
            VelnoRiaApplicationContext made = null;
            Form loop = null;
            // Mono's WinForms ties messages to the thread that first used it: that must be a test
            // thread that lives on, not this loop's thread, which ends with the test.
            using (Control first = new Control()) { IntPtr handle = first.Handle; }
            Exception error = null;
            ui = new Thread(() =>
            {
                try
                {
                    made = create();
                    made.MainForm = loop = new Form { StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(-200, -200), Size = new System.Drawing.Size(10, 10) };
                    Application.Run(made);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            MainForm found = null;
            for (int i = 0; i < 900 && found == null && error == null; i++)
            {
                Thread.Sleep(100);
                foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
                {
                    MainForm main = form as MainForm;
                    if (main != null && (bool)main.Invoke((Func<bool>)(() => main.Visible && main.StartupPage.Visible)))
                        found = main;
                }
            }
            context = made;
            host = loop;
            if (error != null)
                throw new InvalidOperationException("The context did not start", error);
            return found;
        }

        // Closing the window asks the GUI to exit: the instrument is turned off (local) or left
        // idle (remote), then the GUI's threads stop.
        static void Exit(MainForm main, VelnoRiaApplicationContext context, Form host, Thread ui)
        {
            main.Invoke((MethodInvoker)main.Close);
            bool stopped = false;
            for (int i = 0; i < 12 && !stopped; i++)
                stopped = context.WaitForStop();
            Assert.True(stopped);
            try { host.Invoke((MethodInvoker)host.Close); } catch (Exception) { }
            Assert.True(ui.Join(30000));
            Application.DoEvents();   // takes away the quit Application.Exit left on the first WinForms thread
        }

        [Fact]
        public void LocalContextBootsToTheStartPageInAutomaticSimulation()
        {
            ServicePointManager.DefaultConnectionLimit = 64;
            if (Logger.Log.ActiveLog.GetContext("VelnoRia") == null)
                Logger.Log.ActiveLog.AddContext(new Logger.LogContext("VelnoRia"));
            WaitUntilFree(8000);
            Thread ui;
            Form host;
            VelnoRiaApplicationContext context = null;
            try
            {
                MainForm main = RunUntilStartPage(() => new VelnoRiaApplicationContext(VelnoRiaExecutorMode.AutomaticSimulation), out ui, out context, out host);
                Assert.NotNull(main);
                VelnoRiaServer server = (VelnoRiaServer)Field<IAutomationServer>(context, "server");
                Assert.Equal("IDLE", server.Get("STATUS"));
                Assert.True(server.HasLock);
                Exit(main, context, host, ui);
                Assert.Equal("HARDWARE_CLOSED", server.Get("STATUS"));
            }
            finally
            {
                if (context != null)
                {
                    context.StopServer();
                    FirstPartsTests.DropChannels(Field<IAutomationServer>(context, "server") as MarshalByRefObject);
                }
            }
        }

        [Fact]
        public void RemoteClientAttachesToARunningServerAndASecondLockIsRefused()
        {
            ServicePointManager.DefaultConnectionLimit = 64;
            if (Logger.Log.ActiveLog.GetContext("VelnoRia") == null)
                Logger.Log.ActiveLog.AddContext(new Logger.LogContext("VelnoRia"));
            // The server side as the local context builds it, without its own GUI.
            VelnoRiaExecutor executor = new VelnoRiaExecutor(VelnoRiaExecutorMode.AutomaticSimulation);
            ((AsynchronousEnvironment)executor.Environment).Start("VelnoRia");
            executor.AnalysisEnvironment.Start("VelnoRia.Analysis");
            executor.Start("VelnoRia.Executor");
            VelnoRiaServer server = null;
            Thread ui;
            Form host;
            VelnoRiaApplicationContext context = null;
            try
            {
                WaitUntilFree(7999);
                server = StateMachineTests.WhenFree(() => new VelnoRiaServer(executor));
                MainForm main = RunUntilStartPage(() => new VelnoRiaApplicationContext("127.0.0.1"), out ui, out context, out host);
                Assert.NotNull(main);
                Assert.True(server.HasLock);
                Assert.False(server.Lock("velnoriagui.local", "another client"));
                Exit(main, context, host, ui);
                context.Detach();
                Assert.False(server.HasLock);

                // Main started with -connect takes the lock and runs its window's loop until exit
                // (its client channel needs the port this process's client held).
                GUIClient client = Field<GUIClient>(context, "client");
                System.Runtime.Remoting.RemotingServices.Disconnect(client);
                System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(System.Runtime.Remoting.Channels.ChannelServices.GetChannel("ZenbevikRemoteClient"));
                context = null;
                WaitUntilFree(7999);
                string log;
                using (Process program = StartProgram("-connect 127.0.0.1", out log))
                {
                    for (int i = 0; i < 300 && !server.HasLock; i++)
                        Thread.Sleep(100);
                    Assert.True(server.HasLock);
                    Thread.Sleep(10000);   // a Main that skipped the loop would have given up by now
                    Assert.False(program.HasExited);
                    program.Kill();
                }
            }
            finally
            {
                executor.Stop();
                ((AsynchronousEnvironment)executor.Environment).Stop();
                executor.AnalysisEnvironment.Stop();
                if (context != null)
                    FirstPartsTests.DropChannels(server, Field<GUIClient>(context, "client"));
                else if (server != null)
                    FirstPartsTests.DropChannels(server);
            }
        }
    }
}

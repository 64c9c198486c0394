/*
 * Drives VelnoRiaExecutor's state machine in its two simulation modes. Commands go either through
 * the automation server, as a locked GUI client sends them, or straight onto the executor as
 * queued events. WaitFor polls the machine's active state name after each step. Start, Stop and
 * WhenFree are shared with the SiLA tests. The full-run test goes from TURN_ON through a two-cycle
 * protocol to RUN_DONE, then checks refusals and locking. The other tests check that plain
 * simulation waits for queued events and that an invalid protocol leaves the watchdog in RESET.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Automation;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using StateMachine;
using Xunit;

namespace VelnoRia.Tests
{
    public class StateMachineTests
    {
        // A local client of the server, as VelnoRiaDataCollection's GUILocalClient is.
        class LocalClient : IAutomationClient
        {
            /// <summary>
            /// A concurrent queue is used because the server may still be raising events while the
            /// test reads them.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Events = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public void Connect(string serverAddress, int port, string serverRelativeAddress) { }
            public void Disconnect() { }
            /// <summary>
            /// This address must match the one passed to AttachClient, Lock and Execute so that the
            /// server treats all three as the same client.
            /// </summary>
            public string GetAddress() { return "velnoriagui.local"; }
            public bool IsAlive { get { return true; } }
            public void OnEvent(IAutomationServer sender, string eventCategory, string eventName, object eventMessage) { Events.Enqueue(eventName); }
        }

        internal static VelnoRiaExecutor Start(VelnoRiaExecutorMode mode)
        {
            // VelnoRiaDataCollection's Main opens the "VelnoRia" log context the executor writes in
            if (Logger.Log.ActiveLog.GetContext("VelnoRia") == null)
                Logger.Log.ActiveLog.AddContext(new Logger.LogContext("VelnoRia"));
            // The environments are started before the executor and stopped after it, so the
            // executor never runs without them.
            VelnoRiaExecutor executor = new VelnoRiaExecutor(mode);
            ((AsynchronousEnvironment)executor.Environment).Start("VelnoRia");
            executor.AnalysisEnvironment.Start("VelnoRia.Analysis");
            executor.Start("VelnoRia.Executor");
            return executor;
        }

        internal static void Stop(VelnoRiaExecutor executor)
        {
            executor.Stop();
            ((AsynchronousEnvironment)executor.Environment).Stop();
            executor.AnalysisEnvironment.Stop();
        }

        static string State(VelnoRiaExecutor executor)
        {
            // The executor has several machines active at once. This reads VelnoRiaMachine's
            // state, while the last test reads the watchdog timer's.
            return executor.CurrentActiveStates[executor.VelnoRiaMachine].Name;
        }

        /// <summary>
        /// Polls every 50 ms until the name matches or the deadline passes. The final Assert.Equal
        /// then reports the expected and actual state on a timeout.
        /// </summary>
        static void WaitFor(VelnoRiaExecutor executor, string state, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (State(executor) != state && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.Equal(state, State(executor));
        }

        [Fact]
        public void AutomaticSimulationRunsAWholeRunThroughTheServer()
        {
            ServicePointManager.DefaultConnectionLimit = 64;
            VelnoRiaExecutor executor = Start(VelnoRiaExecutorMode.AutomaticSimulation);
            VelnoRiaServer server = null;
            AutomationAdapter second = null;
            try
            {
                server = WhenFree(() => new VelnoRiaServer(executor)); // the server's fixed port; another test run on this machine may hold it
                LocalClient gui = new LocalClient();
                server.AttachClient("velnoriagui.local", "gui", gui);
                Assert.True(server.Lock("velnoriagui.local", "gui"));
                Func<string, object[], ExecuteResult> execute = (command, args) => server.Execute("velnoriagui.local", "gui", command, args);
                // OK means the command was accepted, not that the state was reached, which is why
                // every command is followed by WaitFor.
                Assert.Equal(ExecuteResult.OK, execute("TURN_ON", null));
                WaitFor(executor, "IDLE");
                Assert.Equal(ExecuteResult.OK, execute("EJECT", null));
                WaitFor(executor, "EJECTED");
                Assert.Equal(ExecuteResult.OK, execute("LOAD_WITH_BARCODE", new object[] { "1130107033" }));
                WaitFor(executor, "READY_RUN");
                Assert.Equal("1130107033", server.Get("BARCODE"));
                Assert.Equal(ExecuteResult.OK, execute("ENGAGE", null));
                WaitFor(executor, "READY_PROTOCOL");

                string folder = Path.Combine(Path.GetTempPath(), "velnoria-run-" + Guid.NewGuid().ToString("N"));
                // The run folder is a fresh temp path unique to this run.
                Assert.Equal(ExecuteResult.OK, execute("CREATE_NEW_RUN", new object[] { folder }));
                WaitFor(executor, "NEW_RUN_LOADED");

                ChipRunInformation run = new ChipRunInformation();
                run.Name = "sim";
                run.Path = folder;
                run.ReferenceDye = Array.Find(executor.VelnoRiaEnvironment.Dyes, d => d.bCanBeUsedAsPassiveReference);
                run.Probes.Add(executor.VelnoRiaEnvironment.Probes[0]);
                // Two repeats, each capturing once in Anneal, for both the reference dye and one
                // probe, give the 2 × 2 image arrays checked after the run.
                ProtocolSegmentTemplate pcr = new ProtocolSegmentTemplate { Name = "PCR", PCRCycle = true, Repeat = 2 };
                pcr.Slices.Add(new ProtocolSliceTemplate { Name = "Melt", Temperature = 95, Duration = 1 });
                pcr.Slices.Add(new ProtocolSliceTemplate { Name = "Anneal", Temperature = 60, Duration = 1, CaptureImage = true });
                run.Protocol.Segments.Add(pcr);
                Assert.Equal(ExecuteResult.OK, execute("LOAD_PROTOCOL", new object[] { run }));
                WaitFor(executor, "WAIT_FOR_SYSTEM_READY"); // the simulated camera stays at 20 °C
                Assert.Equal(ExecuteResult.OK, execute("SKIP_WAIT_FOR_SYSTEM_READY", null));
                // The whole protocol runs before READY_RUN returns, hence the longer 90 s wait.
                WaitFor(executor, "READY_RUN", 90);

                // RUN_DONE can arrive after the state change, so it is polled for up to 100 × 50
                // ms = 5 s.
                for (int i = 0; i < 100 && !gui.Events.Contains("RUN_DONE"); i++)
                    Thread.Sleep(50);
                Assert.Contains("RUN_DONE", gui.Events);
                ChipRun chipRun = executor.VelnoRiaEnvironment.CurrentChipRun;
                Assert.Equal(folder, chipRun.ProjectPath);
                Assert.Equal(2 * 2, chipRun.ImageDataArrayList.Count); // 2 captures of reference + probe
                Assert.Equal("100", server.Get("PROGRESS"));
                Assert.True((bool)server.Get("Environment.IsLampLocked"));
                Assert.Equal("LOADED", server.Get("STATUS"));

                // TURN_ON is refused (not queued) when the instrument is not OFF.
                bool turnedOn = false;
                // The handler is attached before TURN_ON is sent, so it sees any TurnOn the
                // command might trigger. Its staying false after 500 ms shows nothing was queued.
                executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.TurnOn].Triggered += (s, a) => turnedOn = true;
                Assert.Equal(ExecuteResult.OK, execute("TURN_ON", null));
                Thread.Sleep(500);
                Assert.False(turnedOn);
                Assert.Equal("READY_RUN", State(executor));

                // A second (remote) client can't take the lock the GUI holds.
                second = new AutomationAdapter("second.rem", FreePort());
                // The second client connects over the network to the server's fixed port 8000, not
                // through the local attach.
                second.Connect("127.0.0.1", 8000, "velnoriaserver.rem");
                Assert.False(second.Lock());
                // Without the lock, the second client's EJECT answers INVALIDSTATE.
                Assert.Equal(ExecuteResult.INVALIDSTATE, second.Execute("EJECT", null));
            }
            finally
            {
                // The executor is stopped before channels are dropped, and the second client's
                // channel is dropped only if it was created.
                Stop(executor);
                if (second != null)
                    FirstPartsTests.DropChannels(server, second);
                else if (server != null)
                    FirstPartsTests.DropChannels(server);
            }
        }

        [Fact]
        public void PlainSimulationWaitsForItsEvents()
        {
            VelnoRiaExecutor executor = Start(VelnoRiaExecutorMode.Simulation);
            try
            {
                executor.QueueEvent(VelnoRiaEventNames.TurnOn);
                WaitFor(executor, "PRE_BOOTING");
                // One second with no event leaves the machine in PRE_BOOTING. Plain Simulation
                // advances only on queued events.
                Thread.Sleep(1000);
                Assert.Equal("PRE_BOOTING", State(executor));
                executor.QueueEvent(VelnoRiaEventNames.BootInitDone);
                WaitFor(executor, "VERIFYING_POWER");
                executor.QueueEvent(VelnoRiaEventNames.PowerNotPresent);
                WaitFor(executor, "WAITING_FOR_POWER_ACK");
                executor.QueueEvent(VelnoRiaEventNames.PowerPresentCancel);
                WaitFor(executor, "FORCE_SHUTTING_DOWN");
            }
            finally
            {
                Stop(executor);
            }
        }

        [Fact]
        public void AnInvalidProtocolLeavesTheSystemReadyWatchdogStopped()
        {
            VelnoRiaExecutor executor = Start(VelnoRiaExecutorMode.AutomaticSimulation);
            string folder = Path.Combine(Path.GetTempPath(), "velnoria-run-" + Guid.NewGuid().ToString("N"));
            try
            {
                // In AutomaticSimulation, the single queued TurnOn event is enough to carry the
                // machine to IDLE.
                executor.QueueEvent(VelnoRiaEventNames.TurnOn);
                WaitFor(executor, "IDLE");
                executor.QueueEvent(VelnoRiaEventNames.Eject);
                WaitFor(executor, "EJECTED");
                executor.VelnoRiaEnvironment.ChipBarcode = "1234567890"; // a chip no definition claims
                executor.QueueEvent("LOAD_CHIP_WITH_BARCODE");
                WaitFor(executor, "READY_RUN");
                executor.QueueEvent(VelnoRiaEventNames.EngageThermocyler);
                WaitFor(executor, "READY_PROTOCOL");
                Assert.True(executor.VelnoRiaEnvironment.CreateNewRun(folder));
                WaitFor(executor, "NEW_RUN_LOADED");

                bool invalid = false;
                // Subscribing before LoadProtocol ensures the trigger cannot be missed.
                executor.VelnoRiaEnvironment.Events[VelnoRiaEventNames.InvalidProtocol].Triggered += (s, a) => invalid = true;
                // Unlike the full-run test, no segment is added to this run's protocol.
                ChipRunInformation run = new ChipRunInformation { Name = "sim", Path = folder };
                run.ReferenceDye = Array.Find(executor.VelnoRiaEnvironment.Dyes, d => d.bCanBeUsedAsPassiveReference);
                run.Probes.Add(executor.VelnoRiaEnvironment.Probes[0]);
                executor.VelnoRiaEnvironment.LoadProtocol(run);
                for (int i = 0; i < 100 && !invalid; i++)
                    Thread.Sleep(50);
                Assert.True(invalid);
                // The invalid load leaves the machine in NEW_RUN_LOADED.
                WaitFor(executor, "NEW_RUN_LOADED");
                // Allowing 500 ms gives a wrongly started watchdog time to leave RESET before it
                // is checked.
                Thread.Sleep(500);
                Assert.Equal("RESET", executor.CurrentActiveStates[executor.SystemReadyWatchdogTimer].Name);
            }
            finally
            {
                Stop(executor);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        // Binds once the port is free: a free port seen first may be taken by another run before the bind.
        internal static T WhenFree<T>(Func<T> bind)
        {
            // Attempts 0 to 239 that throw SocketException are retried after 500 ms, up to 120 s
            // in all. At i = 240 the filter is false and the exception propagates. Any other
            // exception propagates at once.
            for (int i = 0; ; i++)
            {
                try
                {
                    return bind();
                }
                catch (SocketException) when (i < 240)
                {
                    Thread.Sleep(500);
                }
            }
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

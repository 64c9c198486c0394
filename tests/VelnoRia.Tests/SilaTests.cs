/*
 * xUnit tests for the SiLA driver layer: a Reset sent through a hosted service proxy to a
 * simulated program server, lock handling in VelnoriaDriver and DeviceLock, how
 * DeviceCommandExecutionHelper handles a repeat interrupted by an abort and a command that throws,
 * concurrent status queries against the running-command list, and a remote status the client does
 * not know. Tests that open Automation channels drop them before and after, because those channel
 * names are fixed per process. Several tests walk a fresh state machine to idle with ToIdle before
 * running commands. Where the checked work finishes on another thread, they poll in bounded sleep
 * loops.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Automation;
using Dorbevio.SilaPrinciples.Contracts;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
using Dorbevio.SilaPrinciples.Contracts.DeviceCommands;
using Pelmemex.VelnoriaSilaDriver.Service;
using StateMachine;
using VelnoRia_EP1_Remote;
using VelnoriaSilaDriver.Common.Contracts.ClientProxies;
using Xunit;

namespace VelnoRia.Tests
{
    public class SilaTests
    {
        /// <summary>
        /// Hosts the driver at an HTTP URI on a free port and sends Reset through the client proxy.
        /// It waits up to 10 s for the driver's StateWatcher to appear, then checks that the server
        /// holds the lock, the lamp went from OFF to WARMING_UP, and GetStatus reports the device
        /// id given to Reset.
        /// </summary>
        [Fact]
        public void ProxyResetReachesTheProgramServer()
        {
            FirstPartsTests.DropChannels(); // Automation's channels have fixed names: one of each per process
            VelnoRiaExecutor executor = StateMachineTests.Start(VelnoRiaExecutorMode.AutomaticSimulation);
            VelnoRiaServer server = null;
            var driver = new VelnoriaDriver(new RemoteInterface()); // the program's server on 127.0.0.1:8000
            ServiceHost host = null;
            try
            {
                server = StateMachineTests.WhenFree(() => new VelnoRiaServer(executor));
                // its callback channel on a free port instead of the fixed 7999, so that test runs side by side don't clash
                typeof(RemoteInterface).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(driver.Remote, new PelmemexClient("velnoriaremote.rem", FreePort()));
                // Each FreePort call gives its own port, so the service URI, the callback channel
                // and the event receiver URI all differ; nothing in this test listens on the event
                // receiver port.
                var uri = new Uri("http://localhost:" + FreePort() + "/VelnoriaDriver");
                host = Program.Open(driver, uri);
                var proxy = new VelnoriaDriverClientProxy(new EndpointAddress(uri));
                Assert.Equal(LampStatus.OFF, server.Get("LAMP_STATUS"));
                Assert.Equal(2, proxy.Reset(1, null, "VelnoRia", "http://localhost:" + FreePort() + "/events", "pms", "PT1M", false).returnCode);
                // Polls at most 100 times at 100 ms, about 10 s; if StateWatcher never appears the
                // loop just ends and the next asserts fail.
                for (int i = 0; i < 100 && driver.DeviceControl.StateWatcher == null; i++) Thread.Sleep(100); // reset done
                Assert.True(server.HasLock);
                Assert.Equal(LampStatus.WARMING_UP, server.Get("LAMP_STATUS")); // the Reset's LAMP_ON
                Assert.Equal(1, proxy.GetStatus(2, out string deviceId, out var state, out var subStates, out bool locked, out string pmsId, out DateTime now).returnCode);
                Assert.Equal("VelnoRia", deviceId);
                proxy.Abort();
            }
            finally
            {
                // Each teardown step checks what was created, so a failure partway through setup
                // still releases the watcher, host, remote connection and executor it did get.
                if (driver.DeviceControl.StateWatcher != null) driver.DeviceControl.StateWatcher.StopWatcher();
                if (host != null) host.Close();
                driver.Remote.Disconnect();
                StateMachineTests.Stop(executor);
                // When the server was built it is passed to DropChannels too; otherwise the same
                // argument-free call as at the start is made.
                if (server != null) FirstPartsTests.DropChannels(server); else FirstPartsTests.DropChannels();
            }
        }

        /// <summary>
        /// Binding port 0 on loopback lets the operating system pick an unused port, which is read
        /// back and released at once for the caller to bind again.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The first lock uses id "A" with the duration "PT0S", zero in ISO 8601 form. Once that
        /// lock has taken effect, a lock with id "B" must be refused with ErrorOnLockId.
        /// </summary>
        [Fact]
        public void LockRefusesASecondLockId()
        {
            var driver = new VelnoriaDriver(new RemoteInterface());
            Assert.Equal(2, driver.LockDevice(1, "A", "PT0S", "http://localhost:18434/events", "pms").returnCode);
            // Waits up to 5 s, in 100 ms steps, until CheckLockOk("B") turns false, meaning the
            // first lock is in force before the second request is sent.
            for (int i = 0; i < 50 && driver.DeviceControl.CheckLockOk("B"); i++) Thread.Sleep(100);
            Assert.Equal(ReturnCodes.ErrorOnLockId, driver.LockDevice(2, "B", "PT0S", "http://localhost:18434/events", "pms").returnCode);
        }

        /// <summary>
        /// A lock whose event receiver is not a URI is refused. After 300 ms no command is listed
        /// as running, and request id 1 is then accepted again, so the refused call kept nothing.
        /// </summary>
        [Fact]
        public void ALockWithAMalformedEventReceiverUriIsRefusedAndKeepsNoRequestId()
        {
            var driver = new VelnoriaDriver(new RemoteInterface());
            Assert.Equal(ReturnCodes.InvalidCommandParameter, driver.LockDevice(1, "A", "PT0S", "not a uri", "pms").returnCode);
            Thread.Sleep(300);
            Assert.Empty(driver.DeviceControl.CommandDescription);
            Assert.Equal(2, driver.LockDevice(1, "A", "PT0S", "http://localhost:18434/events", "pms").returnCode);
        }

        /// <summary>
        /// A new driver has not been reset, so ReadPlate must be turned down because of the state
        /// alone.
        /// </summary>
        [Fact]
        public void CommandBeforeResetIsRefusedForItsState()
        {
            var driver = new VelnoriaDriver(new RemoteInterface());
            Assert.Equal(ReturnCodes.CommandNotAllowedInThisState, driver.ReadPlate(1, null).returnCode);
        }

        /// <summary>
        /// Takes a 300 ms timed lock, moves the machine to idle so its countdown runs, then relocks
        /// with the same id for one minute. After 1 s, well past the first timeout, the lock must
        /// still be held, so the first timer must not release the second lock.
        /// </summary>
        [Fact]
        public void ASecondTimedLockOutlastsTheFirstOnesTimeout()
        {
            var machine = new VelnoriaStateMachine();
            var control = new DeviceControl(machine, new VelnoriaSubStateMachine());
            var receiver = new EndpointAddress("http://localhost:18434/events");
            var deviceLock = new DeviceLock();
            deviceLock.Lock("A", "pms", receiver, TimeSpan.FromMilliseconds(300), control);
            ToIdle(machine); // the lock's countdown runs while the device is idle
            deviceLock.Lock("A", "pms", receiver, TimeSpan.FromMinutes(1), control);
            Thread.Sleep(1000);
            Assert.True(deviceLock.Locked);
            deviceLock.Unlock();
        }

        /// <summary>
        /// A one-minute lock is unlocked and then replaced by a lock with TimeSpan.Zero, which the
        /// test name calls permanent. State changes afterwards, on a fresh machine walked to idle,
        /// must leave that lock held.
        /// </summary>
        [Fact]
        public void StateChangesAfterATimedLockWasUnlockedAndAPermanentOneTaken()
        {
            var receiver = new EndpointAddress("http://localhost:18434/events");
            var deviceLock = new DeviceLock();
            deviceLock.Lock("A", "pms", receiver, TimeSpan.FromMinutes(1), null);
            deviceLock.Unlock();
            deviceLock.Lock("A", "pms", receiver, TimeSpan.Zero, null);
            ToIdle(new VelnoriaStateMachine());
            Assert.True(deviceLock.Locked);
            deviceLock.Unlock();
        }

        /// <summary>Asks for one repeat; an abort arrives while that repeat runs.</summary>
        class RepeatedOnceThenAborted : IDeviceCommand
        {
            /// <summary>
            /// Needed so the second run can send the abort through the same DeviceControl that is
            /// running this command.
            /// </summary>
            readonly DeviceControl control;
            /// <summary>
            /// Counts CommandAction calls; the test expects exactly 2.
            /// </summary>
            public int Runs;
            public RepeatedOnceThenAborted(DeviceControl control) { this.control = control; }
            public bool CommandAction(int requestId)
            {
                // On the second run the abort is issued from inside the running command, so it
                // lands while a repeat is in progress.
                if (++Runs == 2) new DummyAbortCommand(control).CommandAction(0); // the abort flags the running command
                if (Runs > 50) throw new InvalidOperationException("still repeating"); // ends a loop that never stops
                return true;
            }
            public void ResponseAction(int requestId, DeviceControl deviceControl, ref CommandDescription commandDescription,
                ref SiLAReturnValue asyncReturnValue, ref ResponseData responseData, out bool repeatCommand)
            {
                // Always asks for a repeat, so only the abort can end the loop, or the throw after
                // 50 runs.
                repeatCommand = true;
            }
        }

        [Fact]
        public void AnAbortDuringARepeatEndsTheCommand()
        {
            var machine = new VelnoriaStateMachine();
            var control = new DeviceControl(machine, new VelnoriaSubStateMachine());
            control.Configure(new SiLA_DeviceIdentification { DeviceName = "VelnoRia" });
            ToIdle(machine);
            var command = new RepeatedOnceThenAborted(control);
            Assert.Equal(ReturnCodes.CommandAccepted, DeviceCommandExecutionHelper.ExecuteDeviceCommand(control, 1, null, command).returnCode);
            // Waits up to 5 s until the second run has happened and the machine is back in idle.
            for (int i = 0; i < 50 && (command.Runs < 2 || machine.CurrentState != Dorbevio.SilaPrinciples.Contracts.State.idle); i++) Thread.Sleep(100);
            // The extra 200 ms gives a third run time to show up if the abort failed to stop the
            // repeat.
            Thread.Sleep(200);
            Assert.Equal(2, command.Runs);
            Assert.Equal(Dorbevio.SilaPrinciples.Contracts.State.idle, machine.CurrentState);
            Assert.Empty(control.CommandDescription);
        }

        /// <summary>Its device call fails with an exception.</summary>
        class Throwing : IDeviceCommand
        {
            /// <summary>
            /// Throws on every run, so each execution goes down the helper's failure path.
            /// </summary>
            public bool CommandAction(int requestId) { throw new InvalidOperationException("device call failed"); }
            public void ResponseAction(int requestId, DeviceControl deviceControl, ref CommandDescription commandDescription,
                ref SiLAReturnValue asyncReturnValue, ref ResponseData responseData, out bool repeatCommand)
            {
                repeatCommand = false;
            }
        }

        /// <summary>
        /// The exception's message must become the state machine's StatusErrorMessage, the machine
        /// must end in inError, and no command may remain listed.
        /// </summary>
        [Fact]
        public void ACommandThatThrowsPutsTheDeviceInErrorAndEnds()
        {
            var machine = new VelnoriaStateMachine();
            var control = new DeviceControl(machine, new VelnoriaSubStateMachine());
            control.Configure(new SiLA_DeviceIdentification { DeviceName = "VelnoRia" });
            ToIdle(machine);
            Assert.Equal(ReturnCodes.CommandAccepted, DeviceCommandExecutionHelper.ExecuteDeviceCommand(control, 1, null, new Throwing()).returnCode);
            for (int i = 0; i < 50 && machine.CurrentState != Dorbevio.SilaPrinciples.Contracts.State.inError; i++) Thread.Sleep(100);
            Thread.Sleep(200);
            Assert.Equal(Dorbevio.SilaPrinciples.Contracts.State.inError, machine.CurrentState);
            Assert.Equal("device call failed", machine.StatusErrorMessage);
            Assert.Empty(control.CommandDescription);
        }

        /// <summary>
        /// Parallel.For runs i from 1 to 19999, its upper bound being exclusive. The 9999 even
        /// values query status, and each must return Success while the 10000 odd values each add
        /// and then remove their own command. Since every add is paired with a remove, the list
        /// must end empty.
        /// </summary>
        [Fact]
        public void StatusQueriesWhileCommandsComeAndGoLeaveTheRunningListRight()
        {
            var control = new DeviceControl(new VelnoriaStateMachine(), new VelnoriaSubStateMachine());
            Parallel.For(1, 20000, i =>
            {
                if (i % 2 == 0)
                    Assert.Equal(ReturnCodes.Success, control.GetStatus(i, out _, out _, out _, out _, out _, out _).returnCode);
                else
                {
                    var command = new CommandDescription { requestId = i }; // as each command's task adds itself at its start and removes itself at its end
                    control.AddCommand(command);
                    control.RemoveCommand(command);
                }
            });
            Assert.Empty(control.CommandDescription);
        }

        /// <summary>
        /// Steps through resetting, standby, initializing and idle in that order, asserting each
        /// SetState returns true, so a machine that refuses a step fails the test here.
        /// </summary>
        static void ToIdle(SilaStateMachine machine)
        {
            foreach (var state in new[] { Dorbevio.SilaPrinciples.Contracts.State.resetting, Dorbevio.SilaPrinciples.Contracts.State.standby,
                                          Dorbevio.SilaPrinciples.Contracts.State.initializing, Dorbevio.SilaPrinciples.Contracts.State.idle })
                Assert.True(machine.SetState(state));
        }

        /// <summary>
        /// Answers Get with the current Status for the "STATUS" parameter and with true for any
        /// other parameter. It starts as "EJECTED".
        /// </summary>
        class StatusServer : AutomationServer
        {
            public string Status = "EJECTED";
            public StatusServer(int port) : base("status.rem", port) { }
            public override object Get(string parameter) { return parameter == "STATUS" ? Status : (object)true; }
        }

        /// <summary>
        /// Connects a RemoteInterface to the StatusServer, with its callback client moved to a free
        /// port. It then switches the status to one the client does not list and expects
        /// PrepareForInput to return false with FailedToExecuteCommand as the last error.
        /// </summary>
        [Fact]
        public void AnUnlistedStatusFailsTheCommandInsteadOfEndingTheProcess()
        {
            FirstPartsTests.DropChannels();
            int port = FreePort();
            var server = new StatusServer(port);
            var client = new PelmemexClient("velnoriaremote.rem", FreePort());
            var remote = new RemoteInterface { Port = port, RelativeAddress = "status.rem" };
            typeof(RemoteInterface).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(remote, client);
            try
            {
                // Connect runs while the status is still "EJECTED".
                Assert.True(remote.Connect());
                server.Status = "SELF_TEST"; // a status name the client's list lacks
                Assert.False(remote.PrepareForInput()); // the presence check's worker thread meets it
                Assert.Equal(RemoteInstrumentError.FailedToExecuteCommand, remote.LastRemoteErrorCode);
            }
            finally
            {
                // The known status is put back before Disconnect, so the disconnect does not meet
                // the unlisted one.
                server.Status = "EJECTED";
                remote.Disconnect();
                FirstPartsTests.DropChannels(server, client);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Threading;
using Automation;
using Dorbevio.SilaPrinciples.Contracts;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
using Pelmemex.VelnoriaSilaDriver.Service;
using VelnoRia_EP1_Remote;
using VelnoriaSilaDriver.Common.Contracts.ClientProxies;
using Xunit;

namespace VelnoRia.Tests
{
    public class SilaTests
    {
        // Stands for the program's VelnoRiaServer (not in the build yet): answers 019's reads, records commands.
        class ProgramServer : AutomationServer
        {
            public readonly List<string> Commands = new List<string>();
            public ProgramServer(int port) : base("velnoriaserver.rem", port) { }
            protected override ExecuteResult Execute(string command, object[] arguments) { lock (Commands) Commands.Add(command); return ExecuteResult.OK; }
            public override object Get(string parameter) { return parameter == "STATUS" ? "EJECTED" : (object)false; }
        }

        [Fact]
        public void ProxyResetReachesTheProgramServer()
        {
            FirstPartsTests.DropChannels(); // 030's channels have fixed names: one of each per process
            try
            {
                int port = FreePort();
                var server = new ProgramServer(port);
                var remote = new RemoteInterface { Port = port };
                // its callback channel on a free port instead of the fixed 7999, so that test runs side by side don't clash
                typeof(RemoteInterface).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(remote, new PelmemexClient("velnoriaremote.rem", FreePort()));
                var driver = new VelnoriaDriver(remote);
                var uri = new Uri("http://localhost:" + FreePort() + "/VelnoriaDriver");
                var host = Program.Open(driver, uri);
                var proxy = new VelnoriaDriverClientProxy(new EndpointAddress(uri));
                Assert.Equal(2, proxy.Reset(1, null, "VelnoRia", "http://localhost:" + FreePort() + "/events", "pms", "PT1M", false).returnCode);
                for (int i = 0; i < 100 && driver.DeviceControl.StateWatcher == null; i++) Thread.Sleep(100); // reset done
                Assert.Contains("LAMP_ON", server.Commands);
                Assert.Equal(1, proxy.GetStatus(2, out string deviceId, out State state, out var subStates, out bool locked, out string pmsId, out DateTime now).returnCode);
                Assert.Equal("VelnoRia", deviceId);
                driver.DeviceControl.StateWatcher.StopWatcher();
                proxy.Abort();
                host.Close();
                driver.Remote.Disconnect();
                RemotingServices.Disconnect(server);
            }
            finally
            {
                FirstPartsTests.DropChannels();
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void LockRefusesASecondLockId()
        {
            var driver = new VelnoriaDriver(new RemoteInterface());
            Assert.Equal(2, driver.LockDevice(1, "A", "PT0S", "http://localhost:18434/events", "pms").returnCode);
            for (int i = 0; i < 50 && driver.DeviceControl.CheckLockOk("B"); i++) Thread.Sleep(100);
            Assert.Equal(ReturnCodes.ErrorOnLockId, driver.LockDevice(2, "B", "PT0S", "http://localhost:18434/events", "pms").returnCode);
        }

        [Fact]
        public void CommandBeforeResetIsRefusedForItsState()
        {
            var driver = new VelnoriaDriver(new RemoteInterface());
            Assert.Equal(ReturnCodes.CommandNotAllowedInThisState, driver.ReadPlate(1, null).returnCode);
        }
    }
}

using System;
using System.ServiceModel;
using System.Windows.Forms;
using VelnoRia_EP1_Remote;
using VelnoriaSilaDriver.Common.Contracts.ServiceContract;

namespace Pelmemex.VelnoriaSilaDriver.Service
{
    /// <summary>
    /// Hosts the SiLA driver on loopback until its (minimized) window is closed, which is how
    /// StateMachine.SiLAService.KillSilaService ends it; then releases the program's remoting lock.
    /// </summary>
    public static class Program
    {
        public const string Address = "http://localhost:7100/VelnoriaDriver";

        public static ServiceHost Open(VelnoriaDriver driver, Uri address)
        {
            var host = new ServiceHost(driver, address);
            host.AddServiceEndpoint(typeof(IVelnoriaDriver), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
            host.Open();
            return host;
        }

        [STAThread]
        public static void Main()
        {
            var driver = new VelnoriaDriver(new RemoteInterface());
            var host = Open(driver, new Uri(Address));
            Application.Run(new Form { Text = "VelnoRia SiLA driver " + Address, WindowState = FormWindowState.Minimized });
            host.Close();
            driver.Remote.Disconnect();
        }
    }
}

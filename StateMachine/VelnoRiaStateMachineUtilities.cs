/*
 * Collects static helpers that manage the SiLA service process, pick a local IPv4 address, map SI
 * unit and prefix enums to symbols and scale factors, and store measured values in base units. The
 * service helpers find the process by the executable's file name without its extension, and
 * StartSilaService stops any running copy before launching a new one.
 * GetLocalHostIPFromNetworkInterface passes the active interfaces from GetNetworkAvailable to
 * SelectSingleConnection, which reads the address through RetrieveIPFromNetworkInterface.
 * UnitValue stores its number in base units and uses UnitHelper's tables, filled once in a static
 * constructor, to scale it for display.
 */
using System;
using System.Diagnostics; // Process
using System.IO;                // Path
using Pelmemex.VelnoRia.Common;  // DATA_FILE_PATH
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Linq;  // Enumerable
using System.Runtime.InteropServices;   // DllImport
using System.Text;  // StringBuilder

namespace StateMachine
{
    public class SiLAService
    {
		/// <summary>
		/// Kill SiLA Service the closes main window
		/// This one will give a chance to app to do thing such as RequestLeaveSafePosition
		/// </summary>
        public static void KillSilaService()
        {
            DATA_FILE_PATH.InitAppDirectories();
            string path = Path.Combine(DATA_FILE_PATH.ApplicationFolderPath, "SilaService");
            string serviceExe = Path.Combine(path, @"Pelmemex.VelnoriaSilaDriver.Service.exe");

            // Processes are matched by name only, so any running process with this name is closed,
            // whatever folder it was started from.
            string processName = Path.GetFileNameWithoutExtension(serviceExe);
            Process[] allDriverProcesses = Process.GetProcessesByName(processName);
            foreach (Process driverProd in allDriverProcesses)
            {
                // CloseMainWindow asks the process to exit through its main window, which gives it
                // a chance to shut down in an orderly way before any forced kill.
                driverProd.CloseMainWindow();
                // Waits a short time for a graceful exit, then ends the process if it is still
                // running.
                if (!driverProd.WaitForExit(2000))
                {
                    driverProd.Kill();
                    // After Kill, the untimed wait blocks until the process has actually ended, so
                    // a caller such as StartSilaService does not launch a new copy while the old
                    // one is still running.
                    driverProd.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Reports true when at least one process with the service's name is running.
        /// </summary>
        public static bool IsSilaServiceAlive()
        {
            DATA_FILE_PATH.InitAppDirectories();
            string path = Path.Combine(DATA_FILE_PATH.ApplicationFolderPath, "SilaService");
            string serviceExe = Path.Combine(path, @"Pelmemex.VelnoriaSilaDriver.Service.exe");

            string processName = Path.GetFileNameWithoutExtension(serviceExe);
            Process[] allDriverProcesses = Process.GetProcessesByName(processName);
            
            if (allDriverProcesses != null && allDriverProcesses.Length > 0) { return true; }

            return false;
        }

        /// <summary>
        /// Start SiLA Service as low priority app
        /// </summary>
        /// <returns>A Process handle represents SiLA Service or Null for fail</returns>
        public static Process StartSilaService()
        {
            // Stopping any running instance first means that the process returned is the only copy
            // with this name.
            if (IsSilaServiceAlive())
            {
                KillSilaService();
            }
            DATA_FILE_PATH.InitAppDirectories();
            string silaServicePath = Path.Combine(DATA_FILE_PATH.ApplicationFolderPath, "SilaService");
            string serviceExe = Path.Combine(silaServicePath, @"Pelmemex.VelnoriaSilaDriver.Service.exe");
            Process ret;

            if (Directory.Exists(silaServicePath))
            {
                if (File.Exists(serviceExe))
                {
                    try
                    {
                        ProcessStartInfo si = new ProcessStartInfo();
                        si.FileName = serviceExe;
                        si.WindowStyle = ProcessWindowStyle.Minimized;
                        // EnableRaisingEvents lets a caller holding the returned Process subscribe
                        // to its Exited event.
                        Process driverProcess = new Process() { StartInfo = si, EnableRaisingEvents = true };
                        driverProcess.Start();
                        // The two-second pause runs before the handle is returned, so every
                        // successful start blocks the caller for at least that long.
                        System.Threading.Thread.Sleep(2000);    //let process settle
                        Logger.Log.Append("Started SiLA Service.");
                        ret = driverProcess;
                        }
                    catch (Exception ex)
                    {
                        Logger.Log.Append(Logger.LogEventLevel.Critical, "Unable to start SiLA Serivce: " + ex.Message);
                        ret = null;
                        }
                    }
                else
                {
                    Logger.Log.Append(Logger.LogEventLevel.Critical, "SiLA service application not exist.");
                    // A missing folder or executable returns null straight away and logs a
                    // critical entry. A start that throws also yields null, through ret.
                    return null;
                    }
                }
            else
            {
                Logger.Log.Append(Logger.LogEventLevel.Critical, "SiLA service folder not exist.");
                return null;
                }

            return ret;
        }
    }

    public class NetworkCheck
    {

        /// <summary>
        /// Takes the first IPv4 address that DNS resolution of the host name returns, and returns
        /// "?" when there is none.
        /// </summary>
        public static string GetLocalHostIP()
        {
            // Get host name
            string strHostName = System.Net.Dns.GetHostName();
            // Find host by name
            System.Net.IPHostEntry iphostentry = System.Net.Dns.GetHostEntry(strHostName);

            string localIP = "?";
            // Enumerate IP addresses
            foreach (System.Net.IPAddress ipaddress in iphostentry.AddressList)
            {
                // Only return IPv4 addresses
                if (ipaddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIP = ipaddress.ToString();
                    break;
                }

            }// enum IP addresses

            return localIP;

        }

        /// <summary>
        /// Returns null when no suitable interface is found or none of the chosen interfaces has an
        /// IPv4 address.
        /// </summary>
        public static string GetLocalHostIPFromNetworkInterface()
        {
            /*get all available network connections*/
            List<NetworkInterface> nis = GetNetworkAvailable();
            return SelectSingleConnection(nis);
        }

        public static List<NetworkInterface> GetNetworkAvailable()
        {
            List<NetworkInterface> nis = new List<NetworkInterface>();

            // When the platform reports no network at all, the result is an empty list, never
            // null.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return nis;
            }

            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only interfaces that are up and are neither tunnel nor loopback are kept.
                if (ni.OperationalStatus == OperationalStatus.Up &&
                    (ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel) &&
                    (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    var v4stat = ni.GetIPv4Statistics();
                    // The interface must also have both received and sent IPv4 bytes. An adapter
                    // that is up but has carried no traffic in one direction is skipped.
                    if (v4stat.BytesReceived > 0 && v4stat.BytesSent > 0)
                    {
                        nis.Add(ni);
                    }
                }
            }
            return nis;
        }

        public static string RetrieveIPFromNetworkInterface(NetworkInterface ni)
        {
            string ipaddr = null;
            // Returns the first IPv4 unicast address on the interface, or null if it has only
            // other address families.
            foreach (var item in ni.GetIPProperties().UnicastAddresses)
            {
                if (item.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ipaddr = item.Address.ToString();
                    return ipaddr;
                }
            }
            return ipaddr;
        }

        public static string SelectSingleConnection(List<NetworkInterface> nis)
        {
            string ipaddr = null;
            NetworkInterface ni = null;

            // An empty list gives null. A single interface is used whatever its type. With
            // several, the first Ethernet interface wins, then the first Wi-Fi one. If the list
            // holds neither type, null is returned, even though interfaces exist.
            if (nis.Count > 0)
            {
                if (nis.Count == 1)
                {
                    ipaddr = RetrieveIPFromNetworkInterface(nis[0]);
                }
                else
                {
                    //prefer wired connection over wireless connection
                    ni = nis.FirstOrDefault(item => item.NetworkInterfaceType == NetworkInterfaceType.Ethernet);

                    if (ni == null)
                    {
                        //if null, Select wireless connection
                        ni = nis.FirstOrDefault(item => item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
                    }
                    if (ni != null)
                    {
                        ipaddr = RetrieveIPFromNetworkInterface(ni);
                        return ipaddr;
                    }
                }
            }
            return ipaddr;
        }

        /// <summary>
        /// True when GetNetworkAvailable finds at least one active interface with traffic in both
        /// directions.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            bool result = false;
            List<NetworkInterface> nis = GetNetworkAvailable();

            if (nis != null && nis.Count > 0)
            {
                result = true;
            }

            return result;
        }
    }

    public static class UnitHelper
    {
        /// <summary>
        /// Every SIUnits member gets a symbol, and every SIPrefixes member gets both a symbol and a
        /// scale factor. Lookups for defined enum values therefore always succeed, while an
        /// undefined value cast to the enum throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<SIUnits, string> Symbols = new Dictionary<SIUnits, string>();
        public static readonly Dictionary<SIPrefixes, string> Prefixes = new Dictionary<SIPrefixes, string>();
        public static readonly Dictionary<SIPrefixes, decimal> Scaling = new Dictionary<SIPrefixes, decimal>();


        static UnitHelper()
        {
            Symbols.Add(SIUnits.None, "");
            Symbols.Add(SIUnits.Ampere, "A");
            Symbols.Add(SIUnits.Meter, "m");
            Symbols.Add(SIUnits.Gram, "g");
            Symbols.Add(SIUnits.Second, "s");
            Symbols.Add(SIUnits.Candela, "cd");
            Symbols.Add(SIUnits.Kelvin, "K");
            Symbols.Add(SIUnits.Mole, "mol");
            Symbols.Add(SIUnits.Volt, "V");
            Symbols.Add(SIUnits.Hertz, "Hz");
            Symbols.Add(SIUnits.Celsius, "°C");
            Symbols.Add(SIUnits.Watt, "W");
            Symbols.Add(SIUnits.Pascal, "Pa");


            Prefixes.Add(SIPrefixes.None, "");
            Prefixes.Add(SIPrefixes.tera, "T");
            Prefixes.Add(SIPrefixes.giga, "G");
            Prefixes.Add(SIPrefixes.mega, "M");
            Prefixes.Add(SIPrefixes.kilo, "k");
            Prefixes.Add(SIPrefixes.centi, "c");
            Prefixes.Add(SIPrefixes.milli, "m");
            Prefixes.Add(SIPrefixes.micro, "µ");
            Prefixes.Add(SIPrefixes.nano, "n");
            Prefixes.Add(SIPrefixes.pico, "p");

            // Each factor turns a prefixed number into base units. For example, kilo is 1000, so
            // 2.5 kilo becomes 2500 in the base unit.
            Scaling.Add(SIPrefixes.None, 1.0m);
            Scaling.Add(SIPrefixes.tera, 1000000000000m);
            Scaling.Add(SIPrefixes.giga, 1000000000m);
            Scaling.Add(SIPrefixes.mega, 1000000m);
            Scaling.Add(SIPrefixes.kilo, 1000m);
            Scaling.Add(SIPrefixes.centi, 0.01m);
            Scaling.Add(SIPrefixes.milli, 0.001m);
            Scaling.Add(SIPrefixes.micro, 0.000001m);
            Scaling.Add(SIPrefixes.nano, 0.000000001m);
            Scaling.Add(SIPrefixes.pico, 0.000000000001m);

        }


        /// <summary>
        /// Returns a SI unit as a string with appropiate symbol and prefix applied
        /// </summary>
        public static string ToString(SIUnits unit, SIPrefixes prefix)
        {

            string prefixString = Prefixes[prefix];

            string unitString = Symbols[unit];

            // The prefix symbol goes before the unit symbol. For example, kilo and Pascal give
            // "kPa", and None with None gives an empty string.
            return prefixString + unitString;
        }
    }

    [Serializable]
    public struct UnitValue
    {
        private decimal? rawValue;
        /// <summary>
        /// The value in terms of the base SI unit without prefix applied, use this for operation
        /// </summary>
        public decimal? RawValue { get { return rawValue; } set { rawValue = value; } }

        /// <summary>
        /// Represents the value with the scaling defined by the custom prefix applied for dispaly purposes.  This cannot
        /// be used for calculations
        /// </summary>
        public decimal? Value 
        {
            get
            {
                if (rawValue == null)
                {
                    return null;
                }

                // The value is stored in base units and divided by the prefix factor on read. For
                // example, a raw 1500 with a kilo prefix reads as 1.5. Changing Prefix later keeps
                // the raw value, so only the displayed number changes.
                decimal scaling = UnitHelper.Scaling[prefix];

                return rawValue / scaling;
            }

            set
            {
                if (value != null)
                {
                    decimal scaling = UnitHelper.Scaling[prefix];
                    // Writing a value multiplies it by the current prefix factor. Setting Prefix
                    // after Value would reinterpret the stored amount rather than rescale it.
                    rawValue = value * scaling;
                }
                else
                {
                    rawValue = null;
                }
            }
        }

        private SIUnits unit;
        public SIUnits Unit { get { return unit; } set { unit = value; } }

        private SIPrefixes prefix;
        public SIPrefixes Prefix { get { return prefix; } set { prefix = value; } }

        public string PrefixedUnit
        {
            get 
            {
                return UnitHelper.ToString(unit, prefix);
            }
        }

        public override string ToString()
        {
            // A value that has never been set, including on a default-constructed struct, is shown
            // as "?".
            if (Value == null)
            {
                return "?";
            }

            return Value.Value.ToString() + " " + PrefixedUnit;
        }

        /// <summary>
        /// Provides the scaled value formatted with the given format string, followed by the prefixed unit
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string ToString(string format)
        {
            if (Value == null)
            {
                return "?";
            }

            return Value.Value.ToString(format) + " " + PrefixedUnit;
        }
        /// <summary>
        /// Creates a new UnitValue but an empty value provided unit and prefix information
        /// </summary>
        /// <param name="unit"></param> 
        /// <param name="prefix"></param>
        public UnitValue(SIUnits unit, SIPrefixes prefix)
        {
            this.unit = unit;
            this.prefix = prefix;
            rawValue = null;
        }

        /// <summary>
        /// Create a new UnitValue with a value scaled to a custom prefix.  Output displays use scaled value
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="prefix"></param>
        /// <param name="value"></param>
        public UnitValue(SIUnits unit, SIPrefixes prefix, decimal value)
        {
            // A struct constructor must assign every field before calling an instance member such
            // as the Value setter, hence the placeholder zero. Prefix is also assigned before
            // Value, so the setter scales by the intended factor. For example, milli and Volt with
            // 5 store a raw 0.005, which reads back as 5 with the unit "mV".
            this.rawValue = 0.0m;
            this.unit = unit;
            this.prefix = prefix;
            Value = value;
        }

        /// <summary>
        /// Creates an unscaled (SIPrefixes.None) unit
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="value"></param>
        public UnitValue(SIUnits unit, decimal value)
        {
            // Zero is assigned first for the same struct-assignment rule. With no prefix the
            // factor is 1, so the raw value equals the given value.
            this.rawValue = 0.0m;
            this.unit = unit;
            this.prefix = SIPrefixes.None;
            Value = value;
        }

        public UnitValue(SIUnits unit)
        {
            this.unit = unit;
            this.prefix = SIPrefixes.None;
            this.rawValue = null;
        }

    }

    public class Win32API
    {
        /// <summary>
        /// With SetLastError set, the Win32 error code can be read through
        /// Marshal.GetLastWin32Error when the call returns false.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(
                        string lpDirectoryName, out ulong lpFreeBytesAvailable,
                        out ulong lpTotalNumberOfBytes,
                        out ulong lpTotalNumberOfFreeBytes);
    }


}

/*
 * A TCP client for a local lamp service that sends one text command per request and turns the
 * one-line reply into a bool, TimeSpan, DateTime or integers. The port comes from a
 * registry-backed config read in the constructor, and the server name is set on the instance. All
 * commands go through SendServerCmd, which opens the socket lazily, keeps it open for later calls,
 * and drops it after any failure so the next call reconnects. Most public methods wrap failures in
 * ArgumentOutOfRangeException, using the raw reply as the parameter name. A separate static named
 * semaphore backs AcquireLampLock and ReleaseLampLock.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Forms;
using static Pelmemex.VelnoRia.LampService.Lamp;
using System.Globalization;

namespace Pelmemex.VelnoRia.LampService
{
    public class LampClient
    {
        /// <summary>
        /// Serializes SendServerCmd, so the one shared connection never carries two interleaved
        /// request/reply exchanges.
        /// </summary>
        private object syncObject = new object();
        private LampClientConfig configLamp;
        private TcpClient client;
        private NetworkStream stream;
        private StreamWriter serverStreamWriter;
        private StreamReader serverStreamReader;
        /// <summary>
        /// Static, so every LampClient in the process shares one semaphore handle.
        /// </summary>
        static Semaphore semaphoreLamp;
        private string server = "localhost";
        /// <summary>
        /// Counts failed ping attempts, not failed PingServer calls: one call can add up to three.
        /// </summary>
        private int pingFailureCount;

        /// <summary>
        /// If the registry holds no config, defaults are used and saved; a failed save is only
        /// logged, and the instance still works with the defaults in memory.
        /// </summary>
        public LampClient()
        {
            configLamp = LampClientConfig.ReadFromRegistry();

            if (configLamp == null)
            {
                configLamp = new LampClientConfig();
                try
                {
                    configLamp.WriteToRegistry();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Could not write data from registry  " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The port is read only when a new connection is opened, so changing it does not affect an
        /// already open socket. If the registry write in the setter throws, the new value is
        /// already in memory.
        /// </summary>
        public int PortNumber
        {
            get
            {
                return configLamp.Port;
            }
            set
            {
                configLamp.Port = value;
                // update the registry also
                configLamp.WriteToRegistry();
            }
        }

        /// <summary>
        /// Like the port, this is used only when SendServerCmd opens a new connection.
        /// </summary>
        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        /// <summary>
        /// Creates or opens the machine-wide named semaphore with initial count 0 and maximum 1,
        /// and stores its handle in the static field. No wait is made on it, so true means only
        /// that the handle was obtained. On failure it shows a message box and returns false.
        /// </summary>
        static private bool AcquireLampSemaphore()
        {
            bool bAcquire = false;
            try
            {
                bool createdNew;

                String account = Environment.UserDomainName + "\\" + Environment.UserName;
                // Create a security identifier for the Everyone group.
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                SemaphoreSecurity semaphoreSecurity = new SemaphoreSecurity();
                semaphoreSecurity.AddAccessRule(new SemaphoreAccessRule(sid, SemaphoreRights.ReadPermissions, AccessControlType.Allow));
                semaphoreSecurity.AddAccessRule(new SemaphoreAccessRule(account, SemaphoreRights.FullControl, AccessControlType.Allow));

                semaphoreLamp = new Semaphore(0, 1, @"Global\B0224D3C-F460-470b-8260-AC20DCA6156B", out createdNew, semaphoreSecurity);
                bAcquire = true;
            }
            catch (WaitHandleCannotBeOpenedException wex)
            {
                MessageBox.Show("Error getting semaphore WaitHandleCannotBeOpenedException " + wex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting semaphore " + ex.Message);
            }
            return bAcquire;
        }

        /// <summary>
        /// Closes the shared handle if there is one and always returns true. The static field keeps
        /// the closed handle.
        /// </summary>
        static private bool ReleaseLampSemaphore()
        {
            bool bRelease = true;
            try
            {

                if (semaphoreLamp != null)
                {
                    semaphoreLamp.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return bRelease;
        }

        /// <summary>
        /// Sends "Cmd" or "Cmd|data" as one line and returns the single reply line, which is null
        /// if the server closed the stream. For example, Command.SetAfterHourTime with "17:00" goes
        /// out as "SetAfterHourTime|17:00".
        /// </summary>
        private string SendServerCmd(Command cmd, string data = null)
        {
            string cmdResult = "";

            lock (syncObject)
            {
                // Thrown before the try block, so an open connection is not torn down by this
                // check.
                if (configLamp.Port < 0)
                {
                    throw new Exception("Port is not defined for LampClient");
                }

                try
                {
                    if (client == null)
                    {
                        IPAddress[] localIPs = Dns.GetHostAddresses("localhost");
                        // The client binds locally to the first address "localhost" resolves to,
                        // at the config port plus 2. With port 5000, it binds to local port 5002
                        // and connects to the server on 5000.
                        client = new TcpClient(new IPEndPoint(localIPs[0], this.configLamp.Port + 2));
                        client.Connect(server, this.configLamp.Port);
                        // Five-second limits, so a silent server turns into an exception instead
                        // of blocking while the lock is held.
                        client.ReceiveTimeout = 5000;
                        client.SendTimeout = 5000;
                        stream = client.GetStream();
                        serverStreamWriter = new StreamWriter(stream);
                        serverStreamReader = new StreamReader(stream);
                    }

                    if (data == null)
                    {
                        serverStreamWriter.WriteLine(cmd.ToString());
                    }
                    else
                    {
                        serverStreamWriter.WriteLine(String.Format("{0}|{1}", cmd.ToString(), data));
                    }
                    // Without the flush, the command could stay buffered and ReadLine would wait
                    // until the timeout.
                    serverStreamWriter.Flush();
                    cmdResult = serverStreamReader.ReadLine();
                }
                catch (Exception ex)
                {
                    // Resetting client to null makes the next call build a new socket, writer and
                    // reader rather than reuse a broken stream.
                    if (client != null)
                    {
                        client.Client.Close();
                    }
                    client = null;
                    throw (ex);
                }
            }
            return cmdResult;
        }

        /// <summary>
        /// Returns true only for a Success reply. Send failures, a null reply or an unparseable
        /// reply all surface as ArgumentOutOfRangeException.
        /// </summary>
        public bool StartMonitoring()
        {
            bool bStartMonitoringOK = false;
            string cmdResult = null;
            try
            {
                cmdResult = SendServerCmd(Command.StartMonitoring);
                Lamp.Status result = (Lamp.Status)Enum.Parse(typeof(Lamp.Status), cmdResult);
                if (result == Status.Success)
                    bStartMonitoringOK = true;
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }

            return bStartMonitoringOK;
        }

        /// <summary>
        /// Tries up to three times and stops at the first Success. A reply that parses but is not
        /// Success retries without counting as a failure. With a fresh counter, ten fully failing
        /// calls reach 30, the eleventh still pings and reaches 33, then calls bringing the count
        /// to 34 through 59 return at once, and the call reaching 60 pings again.
        /// </summary>
        public bool PingServer()
        {
            bool bOK = false;

            // After more than 30 failed attempts a call returns false at once and counts on; only
            // the call that brings the count to a multiple of 30 pings again, and a successful
            // ping resets the counter.
            if (pingFailureCount > 30 && ++pingFailureCount % 30 != 0)
            {
                // avoid ping too often
                return false;
            }

            for (int count=0; count<3; count++)
            {
                try
                {
                    string result = SendServerCmd(Command.Ping);
                    if ((Lamp.Status)Enum.Parse(typeof(Lamp.Status), result) == Status.Success)
                    {
                        bOK = true;
                        pingFailureCount = 0;
                        return bOK;
                    }
                }
                catch (Exception)
                {
                    pingFailureCount++;
                }
            }

            return bOK;
        }

        /// <summary>
        /// Depends only on whether the semaphore handle could be created or opened.
        /// </summary>
        public bool AcquireLampLock()
        {
            if (!AcquireLampSemaphore())
                return false;
            return true;
        }
        
        public bool ReleaseLampLock()
        {
            ReleaseLampSemaphore();
            return true;
        }

        /// <summary>
        /// Never throws: returns false on a send failure or a reply that bool.Parse rejects, and
        /// true with the parsed value otherwise.
        /// </summary>
        public bool TryIsLampFanOK(out bool result)
        {
            result = false;
            string cmdResult = null;
            try
            {
                cmdResult = SendServerCmd(Command.IsLampFanOK);
                try
                {
                    result = bool.Parse(cmdResult);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An unparseable or non-Success reply gives false, while a send failure throws with a null
        /// parameter name because cmdResult was never assigned.
        /// </summary>
        public bool TurnLampOn()
        {
            bool bOK = false;
            string cmdResult = null;

            try
            {
                cmdResult = SendServerCmd(Command.TurnLampOn);
                try
                {
                    Lamp.Status result = (Lamp.Status)Enum.Parse(typeof(Lamp.Status), cmdResult);
                    if (result == Status.Success)
                        bOK = true;
                }
                catch (Exception)
                {
                    bOK = false;
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }
            return bOK;
        }

        /// <summary>
        /// Defaults to sending the command.
        /// </summary>
        public bool TurnLampOff()
        {
            return TurnLampOff( true);
        }

        public bool TurnLampOff(bool bImmediately)
        {
            // With bImmediately false nothing is sent and the result is true; otherwise only a
            // Success reply yields true.
            bool bOK = !bImmediately;
            string cmdResult = null;

            try
            {
                if (bImmediately)
                {
                    cmdResult = SendServerCmd(Command.TurnLampOff);
                    try
                    {
                        Lamp.Status result = (Lamp.Status)Enum.Parse(typeof(Lamp.Status), cmdResult);
                        if (result == Status.Success)
                            bOK = true;
                    }
                    catch
                    {
                        bOK = false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }
            return bOK;
        }

        /// <summary>
        /// Unlike the other commands, send failures here propagate as they are, not wrapped in
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool RefreshAfterHourTime()
        {
            bool bOK = false;

            try
            {
                string cmdResult = SendServerCmd(Command.RefreshAfterHourTime);

                try
                {
                    Lamp.Status result = (Lamp.Status)Enum.Parse(typeof(Lamp.Status), cmdResult);
                    if (result == Status.Success)
                        bOK = true;
                }
                catch
                {
                    bOK = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return bOK;
        }

        /// <summary>
        /// Same pattern as RefreshAfterHourTime: false for a bad or non-Success reply, and send
        /// exceptions rethrown unwrapped.
        /// </summary>
        public bool ResetLifetimeCount()
        {
            bool bOK = false;

            try
            {
                string cmdResult = SendServerCmd(Command.ResetLifetime);

                try
                {
                    Lamp.Status result = (Lamp.Status)Enum.Parse(typeof(Lamp.Status), cmdResult);
                    if (result == Status.Success)
                        bOK = true;
                }
                catch
                {
                    bOK = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return bOK;
        }

        /// <summary>
        /// The reply is read as seconds with an invariant-culture double, so "3600.5" becomes 1
        /// hour and 0.5 seconds. A null reply becomes zero, while a non-numeric reply throws.
        /// </summary>
        public TimeSpan GetBulbLifetime()
        {
            TimeSpan totalTime;
            string cmdResult = null;
            try
            {
                cmdResult = SendServerCmd(Command.GetLifetime);
                totalTime = TimeSpan.FromSeconds(Convert.ToDouble(cmdResult, CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }

            return totalTime;
        }

        /// <summary>
        /// Same seconds parsing as GetBulbLifetime, applied to the session time reply.
        /// </summary>
        public TimeSpan GetSessionTime()
        {
            TimeSpan sessionTime;
            string cmdResult = null;

            try
            {
                cmdResult = SendServerCmd(Command.GetSessionTime);
                sessionTime = TimeSpan.FromSeconds(Convert.ToDouble(cmdResult, CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }
            return sessionTime;
        }

        /// <summary>
        /// Same seconds parsing as GetBulbLifetime, applied to the remaining time reply.
        /// </summary>
        public TimeSpan GetRemainingTime()
        {
            TimeSpan totalTime;
            string cmdResult = null;
            try
            {
                cmdResult = SendServerCmd(Command.GetRemainingTime);
                totalTime = TimeSpan.FromSeconds(Convert.ToDouble(cmdResult, CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }

            return totalTime;
        }

        /// <summary>
        /// Same seconds parsing as GetBulbLifetime, applied to the countdown reply.
        /// </summary>
        public TimeSpan GetCountDownTime()
        {
            TimeSpan totalTime;
            string cmdResult = null;
            try
            {
                cmdResult = SendServerCmd(Command.GetCountDownTime);
                totalTime = TimeSpan.FromSeconds(Convert.ToDouble(cmdResult, CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }

            return totalTime;
        }

        /// <summary>
        /// Any parsed State other than On gives false. A reply that is not a State name throws.
        /// </summary>
        public bool IsLampOn()
        {
            bool bLampOn = false;
            string cmdResult = null;

            try
            {
                cmdResult = SendServerCmd(Command.GetLampState);
                State result = (State)Enum.Parse(typeof(State), cmdResult);
                if (result == State.On)
                    bLampOn = true;
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }

            return bLampOn;
        }

        public void SetAfterHourTime(DateTime value)
        {
            string cmdResult = null;
            try
            {
                // ToShortTimeString follows the current culture, so the text sent may be "17:00"
                // or "5:00 PM". The reply is ignored.
                cmdResult = this.SendServerCmd( Command.SetAfterHourTime, value.ToShortTimeString());
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }
        }

        public DateTime GetAfterHourTime()
        {
            // 5pm
            string cmdResult = null;
            try
            {
                cmdResult = SendServerCmd(Command.GetAfterHourTime);
                DateTime dt;
                // Parsed with the current culture. A time-only reply gets today's date.
                if (DateTime.TryParse(cmdResult, out dt))
                    return dt;
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }
            // Fallback when the reply is null or unparseable; only the time of day differs from a
            // real reply.
            return (new DateTime(2007, 1, 1, 17, 0, 0));
        }

        /// <summary>
        /// Makes two separate round trips. An unparseable reply (TryParse leaves 0) is replaced by
        /// 14400 for day and 3600 for afterHour. It returns true whenever both sends succeed and
        /// otherwise throws, so it never returns false. If the second send fails, day has already
        /// been set.
        /// </summary>
        public bool GetIdleTimes(ref int day, ref int afterHour)
        {
             day = 0;
             afterHour = 0;
             bool bOK = false;
            string cmdResult = null;


            try
            {
                cmdResult = SendServerCmd(Command.GetShutdownLampAfterIdleSeconds);
                if (!int.TryParse(cmdResult, out day))
                    day = 14400;

                cmdResult = SendServerCmd(Command.GetShutdownLampAfterHourSeconds);
                if (!int.TryParse(cmdResult, out afterHour))
                    afterHour = 3600;

                bOK = true;
            }
            catch (Exception ex)
            {
                throw new ArgumentOutOfRangeException(cmdResult, ex);
            }

            return bOK;

        }
    }
}

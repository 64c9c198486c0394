using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Timers;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.FunctionalControls;
using System.IO;
using System.Security.AccessControl;
using System.Globalization;

namespace Pelmemex.VelnoRia.LampService
{
    public class LampServer
    {
        public Lamp.State LampState { get { return stateLamp; } }
        private Lamp.State stateLamp;
        private TcpListener listener;
        private System.Timers.Timer lampFanStatusCheck;
        private System.Timers.Timer timerLampInUseCheck;
        private System.Timers.Timer timerLampShutdown;
        private DateTime timeStartSession;  //the time when lamp is started from OFF state
        private DateTime timeStartCountDown; //time to start shutdown
        private LampServerConfig configLamp;
        private bool LampMonitoringStarted;
        private Object syncLock = new Object();
        private bool isLampFanOK = true;

        public LampServer()
        {
            // The stored settings are used when present, and defaults otherwise. Both are written
            // back, so the registry always holds a complete set.
            configLamp = LampServerConfig.ReadFromRegistry();
            if (configLamp == null)
            {
                configLamp = new LampServerConfig();
            }

            try
            {
                configLamp.WriteToRegistry();
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not save to registry " + e.Message);
            }
        }

        public void Start()
        {
            StartListener();

            //every time initialisation
            timerLampInUseCheck = new System.Timers.Timer();
            timerLampInUseCheck.Elapsed += new ElapsedEventHandler(OnLampInUseTimerEvent);
            // The configured check interval is in seconds, and the timer needs milliseconds.
            timerLampInUseCheck.Interval = configLamp.CheckLampStateInterval * 1000;
            timerLampInUseCheck.Enabled = true;

            timerLampShutdown = new System.Timers.Timer();
            timerLampShutdown.Elapsed += new ElapsedEventHandler(OnLampShutdownTimer);
            timerLampShutdown.Interval = GetShutdownTimeInSeconds() * 1000; // VALUE IS IN SECONDS
            // The shutdown timer fires once per countdown; it is re-armed only by TurnLampOn or
            // the in-use check.
            timerLampShutdown.AutoReset = false;
            timerLampShutdown.Enabled = false;


            lampFanStatusCheck = new System.Timers.Timer();
            lampFanStatusCheck.Elapsed += new ElapsedEventHandler(lampFanStatusCheck_Elapsed);
            lampFanStatusCheck.Interval = 2500;
            lampFanStatusCheck.Enabled = true;

            // The starting state is Unknown, and StartMonitoring moves it to Off only if the
            // hardware call succeeds.
            stateLamp = Lamp.State.Unknown;
            StartMonitoring();
        }

        /// <summary>
        /// The fan is checked only while the lamp is ON, in use or not. When the lamp is off, the
        /// fan always reports OK.
        /// </summary>
        private void lampFanStatusCheck_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Check lamp fan only if lamp is on
            if (stateLamp == Lamp.State.On)
            {
                if (!Lamp_IO_Control.GetSingleton().IsLampFanOK())
                {
                    //if lamp fan is not ok
                    isLampFanOK = false;
                    // A failed fan turns the lamp off at once. This call runs outside syncLock,
                    // unlike the other callers of TurnLampOff.
                    TurnLampOff();
                }
                else//if return to normal
                    isLampFanOK = true;
            }
            else//always return true if lamp is off
                isLampFanOK = true;
        }

        ////This method is called when countdown to lamp shutt down reaches.
        private void OnLampShutdownTimer(Object source, ElapsedEventArgs e)
        {
            // Until StartMonitoring succeeds, the hardware is not in a known state, so timer
            // events do nothing.
            if (!LampMonitoringStarted)
                return;

            lock (syncLock)
            {
                TurnLampOff();
            }
        }

        //This method is called when the timer elapses
        //it will check for lamp in use and then set the shutdown timer
        private void OnLampInUseTimerEvent(Object source, ElapsedEventArgs e)
        {
            if (!LampMonitoringStarted)
                return;

            lock (syncLock)
            {
                Console.WriteLine("\n-------Lamp Check---------");
                Console.WriteLine("Lamp State = " + stateLamp.ToString());
                // The time, state and result of each check are written to the registry, which
                // leaves a record of the last check outside the console.
                configLamp.CheckLampLastRun = DateTime.Now;
                configLamp.CheckLampLastLampState = stateLamp.ToString();
                configLamp.WriteToRegistry();

                // The handle is opened only to test whether it exists. It is closed in the finally
                // block on every path, including the early returns.
                Semaphore semaphore = null; // initialized outside try block for exception safety
                try
                {
                    // OpenExisting() can throw WaitHandleCannotBeOpenedException - we'll just treat this as SEMAPHORE NOT OPENED
                    semaphore = Semaphore.OpenExisting("Global\\B0224D3C-F460-470b-8260-AC20DCA6156B", SemaphoreRights.ReadPermissions);
                    configLamp.LastSempaphoreFound = DateTime.Now;
                    configLamp.WriteToRegistry();
                    Console.WriteLine("    Semaphore found" + DateTime.Now.ToString());

                    // The semaphore being present means the lamp is in use, so any pending
                    // shutdown countdown is cancelled. It starts again on a later check once the
                    // semaphore is gone.
                    if (timerLampShutdown.Enabled)
                    {
                        Console.WriteLine("%%%% Disabling Shutdown Timer");
                        timerLampShutdown.Enabled = false;
                        configLamp.CheckLampLastRunResult = "Semaphore found - stopping timer";
                        configLamp.WriteToRegistry();
                    }
                    else
                    {
                        configLamp.CheckLampLastRunResult = "Semaphore found - timer already stopped";
                        configLamp.WriteToRegistry();
                    }

                    return;
                }
                catch (WaitHandleCannotBeOpenedException)//This is an expected exception if ACQ engine is not running - namely, when in IDLE and SHUTDOWN states
                {
                    configLamp.CheckLampLastRunResult = "Semaphore NOT Found " + DateTime.Now.ToString();
                    configLamp.WriteToRegistry();
                    // A countdown starts only when the lamp is ON and no countdown is running, so
                    // repeated checks with the semaphore missing do not keep pushing the shutdown
                    // further out.
                    if (!timerLampShutdown.Enabled && stateLamp == Lamp.State.On)
                    {
                        Console.WriteLine("%%%% Shutting down lamp in " + GetShutdownTimeInSeconds().ToString(CultureInfo.InvariantCulture) + " seconds");
                        timeStartCountDown = DateTime.Now;
                        timerLampShutdown.Enabled = false; //stop the timer
                        timerLampShutdown.Interval = GetShutdownTimeInSeconds() * 1000; //value is in seconds
                        timerLampShutdown.Enabled = true;//start the timer
                    }
                    else /* workaround to adjust _variable_ lamp shutdown timer in case we obtained a different values of the interval duration from NVRAM */
                    {
                        // While a countdown is already running, it is shortened when the current
                        // timeout would end sooner than the remaining time, and it is never
                        // lengthened. Example: a 3600 s countdown started 600 s ago ends in 3000
                        // s; if the timeout is now 900 s, the timer restarts at 900 s.
                        int idle_time = GetShutdownTimeInSeconds() * 1000; //value is in seconds
                        if (timerLampShutdown.Enabled)
                        {
                            DateTime timer_end_time = timeStartCountDown;
                            timer_end_time = timer_end_time.AddMilliseconds(timerLampShutdown.Interval);
                            DateTime new_end_time = DateTime.Now;
                            new_end_time = new_end_time.AddMilliseconds(idle_time);
                            if (timer_end_time > new_end_time)
                            {
                                timerLampShutdown.Enabled = false; //stop the timer
                                timerLampShutdown.Interval = idle_time;
                                timeStartCountDown = DateTime.Now;
                                timerLampShutdown.Enabled = true; //restart the timer
                            }
                        }
                    }

                    return;
                }
                catch (Exception ex)
                {
                    configLamp.CheckLampLastRunResult = "Semaphore ERRROR - " + ex.Message;
                    configLamp.WriteToRegistry();
                    Console.WriteLine("Unexpected Exception - " + ex.Message);
                    return;
                }
                finally
                {
                    if (semaphore != null)
                        semaphore.Close();
                }
            }
        }

        protected void OnAcceptTcpClient(IAsyncResult r)
        {
            // The next accept is posted right away, before this client's loop runs, so a
            // long-lived client does not block new connections.
            TcpClient remoteClient;
            try
            {
                remoteClient = listener.EndAcceptTcpClient(r);
            }
            catch (ObjectDisposedException)
            {
                return; // Stop or Shutdown closed the listener
            }

            // Set accept our next client.
            listener.BeginAcceptTcpClient(
                new AsyncCallback(OnAcceptTcpClient), null);

            NetworkStream ns = null;

            try
            {
                ns = remoteClient.GetStream();
                StreamWriter sw = new StreamWriter(ns);
                StreamReader sr = new StreamReader(ns);
                // One command per line, and one response line per command, until the client closes
                // the stream.
                while (true)
                {
                    // Read the command.
                    string rcv_data = sr.ReadLine();

                    // End of stream means the client disconnected.
                    if (rcv_data == null)
                        break;

                    string strResp = "";
                    // Commands take the same lock as the timer callbacks, so state, timers and
                    // counters are not changed by both at once.
                    lock(syncLock)
                    {
                        strResp = ProcessCommand(rcv_data);
                    }

                    sw.WriteLine(strResp);
                    sw.Flush();

                    // Each reply is followed by a 100 ms pause, which caps how fast one client can
                    // send commands.
                    Thread.Sleep(100);
                }

                ns.Close();
                remoteClient.Close();
            }
            catch
            {
                // Client disconnected.
                try
                {
                    if (ns != null)
                        ns.Close();
                    remoteClient.Close();
                }
                catch
                {
                }
            }
        }

        protected void StartListener()
        {
            try
            {
                // Start listening for connections.
                IPAddress localAddr = Dns.GetHostEntry("localhost").AddressList[0];
                listener = new TcpListener(localAddr, configLamp.Port);
                listener.Start();

                // Set the event to handle new clients.
                listener.BeginAcceptTcpClient(new AsyncCallback(OnAcceptTcpClient), null);

                Console.WriteLine("Starting listener on port : " + configLamp.Port + "\n");
            }
            catch (SocketException se)
            {
                Console.WriteLine(se.Message);
            }
        }

        public void Stop()
        {
            lock (syncLock)
            {
                TurnLampOff();
            }
            listener.Stop();
        }

        public void Shutdown()
        {
            // Progress markers are written at each stage so an interrupted shutdown shows how far
            // it got.
            Microsoft.Win32.RegistryKey key = LampServerConfig.OpenAppRegKeyForWriting();   // Note that this could be null on catastrophic failure

            if (key != null)
                key.SetValue("LampShutdown", "About to shutdown - " + DateTime.Now.ToString(CultureInfo.InvariantCulture));

            // The lifetime is added only while monitoring is active and the lamp is ON, which
            // matches the rule in TurnLampOff.
            if (stateLamp == Lamp.State.On && LampMonitoringStarted)
            {
                lock (syncLock)
                {
                    // The current session's running time is saved before the state changes to
                    // Off. Otherwise the hours since the lamp was last turned on would be lost.
                    TimeSpan elapsed = DateTime.Now - timeStartSession;
                    configLamp.BulbLifetimeSecs += elapsed.TotalSeconds;
                    configLamp.WriteToRegistry();
                }
            }

            if (key != null)
                key.SetValue("LampShutdown", "Registery saved - " + DateTime.Now.ToString(CultureInfo.InvariantCulture));

            // The state is set to Off without sending an off command to the hardware.
            stateLamp = Lamp.State.Off;
            timerLampShutdown.Enabled = false;

            lampFanStatusCheck.Enabled = false;

            listener.Stop();

            if (key != null)
                key.SetValue("LampShutdown", "Completed - " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
        }

        public void Suspend()
        {
            lampFanStatusCheck.Enabled = false;
        }

        public void Resume()
        { 
            lampFanStatusCheck.Enabled = true;
        }

        protected String ProcessCommand(String strCmd)
        {
            String response = "";

            Console.WriteLine("\n-------Message Received-------");
            Console.WriteLine("Message received : " + strCmd);
            Lamp.Command cmd = Lamp.Command.Ping;
            try
            {
                // A command is either a bare name or "NAME|param". A line with more than one '|'
                // is parsed as a whole and fails as an unknown name.
                String[] words = strCmd.Split('|');
                String strParams = null;
                if (2 == words.Length)
                {
                    // Enum.Parse here is case-sensitive and also accepts numeric strings, so a
                    // number outside the defined values reaches the default case.
                    cmd = (Lamp.Command)Enum.Parse(typeof(Lamp.Command), words[0]);
                    strParams = words[1];
                }
                else
                    cmd = (Lamp.Command)Enum.Parse(typeof(Lamp.Command), strCmd);


                switch (cmd)
                {
                    case Lamp.Command.IsLampFanOK:
                        response = isLampFanOK.ToString();
                        break;

                    case Lamp.Command.Noop:
                        response = Lamp.Status.Success.ToString();
                        break;

                    case Lamp.Command.StartMonitoring:
                        if (StartMonitoring())
                            response = Lamp.Status.Success.ToString();
                        else
                            response = Lamp.Status.Failure.ToString();
                        break;

                    case Lamp.Command.GetLampState:
                        response = stateLamp.ToString();
                        break;

                    case Lamp.Command.GetSessionTime:
                        {
                            if (stateLamp == Lamp.State.On)
                            {
                                TimeSpan elapsed = (DateTime.Now - timeStartSession);
                                response = elapsed.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                                response = "0";
                        }
                        break;

                    case Lamp.Command.GetRemainingTime:
                        response = GetShutdownTimeInSeconds().ToString(CultureInfo.InvariantCulture);
                        break;

                    case Lamp.Command.GetCountDownTime:
                        {
                            if (stateLamp == Lamp.State.On)
                            {
                                // The remaining time is worked out from the current timeout, not
                                // from the timer's actual Interval. After the timeout changes, the
                                // two can differ, and the result goes negative once the countdown
                                // has overrun.
                                TimeSpan ts = new TimeSpan(0, 0, GetShutdownTimeInSeconds());
                                ts -= (DateTime.Now - timeStartCountDown);
                                response = ts.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                                response = "0";
                        }
                        break;

                    case Lamp.Command.GetLifetime:
                        if (stateLamp == Lamp.State.On)
                        {
                            response = ((DateTime.Now - timeStartSession).TotalSeconds + configLamp.BulbLifetimeSecs).ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            response = configLamp.BulbLifetimeSecs.ToString(CultureInfo.InvariantCulture);
                        }
                        break;

                    case Lamp.Command.ResetLifetime:
                        configLamp.BulbLifetimeSecs = 0;
                        configLamp.WriteToRegistry();
                        response = Lamp.Status.Success.ToString();
                        break;

                    case Lamp.Command.RefreshAfterHourTime:
                        configLamp.RefreshAfterHourTime();
                        response = Lamp.Status.Success.ToString();
                        break;

                    case Lamp.Command.IncrementChipScanCount:
                        // No response text is set, so the client receives an empty line.
                        LampServerConfig.IncrementChipScanCount();
                        break;

                    case Lamp.Command.TurnLampOff:
                        if (TurnLampOff())
                            response = Lamp.Status.Success.ToString();
                        else
                            response = Lamp.Status.Failure.ToString();
                        break;

                    case Lamp.Command.TurnLampOn:
                        if (TurnLampOn())
                            response = Lamp.Status.Success.ToString();
                        else
                            response = Lamp.Status.Failure.ToString();
                        break;

                    case Lamp.Command.Ping:
                        response = Lamp.Status.Success.ToString();
                        break;

                    case Lamp.Command.GetShutdownLampAfterHourSeconds:
                        response = configLamp.ShutdownLampAfterHourSeconds.ToString();
                        break;

                    case Lamp.Command.GetShutdownLampAfterIdleSeconds:
                        response = configLamp.ShutdownLampAfterIdleSeconds.ToString();
                        break;

                    case Lamp.Command.GetAfterHourTime:
                        {
                            DateTime dt = configLamp.AfterHourTime;
                            response = dt.ToShortTimeString();
                        }
                        break;

                    case Lamp.Command.SetAfterHourTime:
                        if (strParams != null)
                        {
                            Console.WriteLine("     Setting after hour time to " + strParams);
                            DateTime dt;
                            if (DateTime.TryParse(words[1], out dt))
                            {
                                configLamp.AfterHourTime = dt;
                                configLamp.WriteToRegistry();
                                Console.WriteLine("     Saved to registry");
                            }
                        }
                        // The client receives an empty line whether or not the time parsed.
                        break;

                    default:
                        response = Lamp.Status.UnrecognizedCommand.ToString();
                        break;
                }
            }
            catch (Exception)
            {
                response = Lamp.Status.UnrecognizedCommand.ToString();
            }

            Console.WriteLine("     Responding to client : " + response);
            Console.WriteLine("--------------------------");

            // and complete the response
            return response;
        }

        protected bool StartMonitoring()
        {
            // Repeated StartMonitoring commands return success without sending the off command to the
            // hardware again.
            if (LampMonitoringStarted)
                return true;

            bool bSuccess = true;
            try
            {
                // The bulb is forced off when monitoring starts, so the state Off always matches
                // the hardware.
                Lamp_IO_Control.GetSingleton().TurnLamp(Lamp_IO_Control.eLampState.eBulb_Off);
                stateLamp = Lamp.State.Off;
                LampMonitoringStarted = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("******* EXCEPTION FROM NI ****** " + e.Message);
                stateLamp = Lamp.State.Unknown;
                bSuccess = false;
            }

            return bSuccess;
        }

        protected bool TurnLampOn()
        {
            if (!LampMonitoringStarted)
                return false;

            try
            {
                Console.WriteLine("     Turning the Lamp ON");
                Lamp_IO_Control.GetSingleton().TurnLamp(Lamp_IO_Control.eLampState.eBulb_On);
                // The session start is kept when the lamp is already ON, so a repeated
                // TurnLampOn does not drop the hours already run from the bulb lifetime. The
                // countdown is still restarted.
                if (stateLamp != Lamp.State.On)  //when lamp is not ON, set session start time 
                    timeStartSession = System.DateTime.Now;

                timeStartCountDown = System.DateTime.Now;
                timerLampShutdown.Enabled = false; //stop the timer
                timerLampShutdown.Interval = GetShutdownTimeInSeconds() * 1000; //value is in seconds
                timerLampShutdown.Enabled = true;//start the timer
                stateLamp = Lamp.State.On;
            }
            catch (Exception e)
            {
                Console.WriteLine("******* EXCEPTION FROM NI ****** " + e.Message);
                return false;
            }

            return true;
        }

        protected bool TurnLampOff()
        {
            //call this method just in case if the lamp went
            //again on.
            if (!LampMonitoringStarted)
                return false;

            try
            {
                Console.WriteLine("     Turning the Lamp OFF");
                Lamp_IO_Control.GetSingleton().TurnLamp(Lamp_IO_Control.eLampState.eBulb_Off);
                // Running hours are added only when the lamp leaves the ON state, so turning it
                // off twice does not count the same session twice.
                if (stateLamp == Lamp.State.On)
                {
                    TimeSpan elapsed = DateTime.Now - timeStartSession;
                    configLamp.BulbLifetimeSecs += elapsed.TotalSeconds;
                    configLamp.WriteToRegistry();
                }

                stateLamp = Lamp.State.Off;
                timerLampShutdown.Enabled = false; //stop the timer
            }
            catch (Exception e)
            {
                Console.WriteLine("******* EXCEPTION FROM NI ****** " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a timeout in seconds, and callers multiply it by 1000 for the timer Interval.
        /// Because the value depends on the time of day, the same session can get a different
        /// timeout on each check.
        /// </summary>
        protected int GetShutdownTimeInSeconds()
        {
            DateTime dt = DateTime.Now;

            // if we are later than after hour time, but before midnight
            if (dt.Hour > configLamp.AfterHourTime.Hour ||
             (dt.Hour == configLamp.AfterHourTime.Hour && dt.Minute >= configLamp.AfterHourTime.Minute))
                return configLamp.ShutdownLampAfterHourSeconds;

            // If we are between midnight & after hour time
            // Note that we can't think of this condition as the negation of the other one, because we might be exactly
            // at the after hour time (perfectly valid), and that wouldn't be covered by this statement.
            return configLamp.ShutdownLampAfterIdleSeconds;
        }
    }
}

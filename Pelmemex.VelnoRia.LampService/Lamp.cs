using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;

namespace Pelmemex.VelnoRia.LampService
{
    /// <summary>
    /// This class is the common base class for the LampServer and LampClient so that both sides 
    /// agree on the communication interface and provide sufficient decoupling.
    /// </summary>
    public class Lamp
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Lamp()
        {
           
        }

        #endregion

        #region Enumerations

        public enum State
        {
            Unknown,
            On,
            Off
        }

        /// <summary>
        /// These numeric values are part of the reply code exchanged between server and client, so
        /// existing members must keep their values.
        /// </summary>
        public enum Status
        {
            Success = 0,
            Failure = 1,
            UnrecognizedCommand = 2
                , InvalidParameter = 3
        }
        /// <summary>
        /// Commands travel as their names (one text line each), so the client and the server must
        /// use these same names.
        /// </summary>
        public enum Command
        {
            /// <summary>
            /// NoOp - No command will be executed
            /// </summary>
            Noop,
            /// <summary>
            /// Simple check to verify server process is alive
            /// </summary>
            Ping,
            /// <summary>
            /// Turns lamp ON, an error will be returned if already ON
            /// </summary>
            TurnLampOn,
            /// <summary>
            /// Turn lamp OFF, an error will be returned if already OFF
            /// </summary>
            TurnLampOff,
            /// <summary>
            /// Lamp Monitoring must be running in order for this to return a valid value
            /// </summary>
            GetLampState,
            /// <summary>
            /// Returns the elapsed time value which is restarted for every execution of this program
            /// </summary>
            GetSessionTime,
            /// <summary>
            /// Returns the lifetime value which is only reset when ResetLifetime command is executed
            /// </summary>
            GetLifetime,
            /// <summary>
            /// Start monitoring the state of the lamp and optionally shutting it down after specified time
            /// </summary>
            StartMonitoring,
            /// <summary>
            /// Resets the bulb life to full
            /// </summary>
            ResetLifetime,
            /// <summary>
            /// Returns the remaining lamp time before expiration
            /// </summary>
            GetRemainingTime,
            /// <summary>
            /// Returns the remaining lamp time IF the shutdown process will be activated after idle time.
            /// </summary>
            GetCountDownTime,
            /// <summary>
            /// This must be run to have a valid afterhourtime
            /// </summary>
            RefreshAfterHourTime,
            IncrementChipScanCount,
            IsLampFanOK,
            GetShutdownLampAfterHourSeconds,
            GetShutdownLampAfterIdleSeconds,
            SetAfterHourTime,
            GetAfterHourTime
        }

        #endregion
    }
    /// <summary>
    /// This class encapsulates the information that is used by the lamp management software
    /// when it is running on the server.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class LampServerConfig
    {
        #region Member Variables

        /// <summary>IP Port which the lamp monitoring software listens for connections at.</summary>
        private int port = 7890;

        /// <summary>
        /// Amount of time the lamp should stay powered on contiguously before being shutdown.  The
        /// remaining time that the lamp is actually able to run may vary based on the true memory
        /// of when it was last running.
        /// The lifetime is calculated near startup of the LampMonitorProcess. Every subsequent check of the 
        /// lamp state will decrement this amount by CheckLampStateInterval
        /// </summary>
        private double secondsBulbLifetime;

        /// <summary>
        /// If a bulb is left running but not used for any length of time and the bulb is not about to
        /// expire then the lamp will be shutdown after this much time has elapsed while the lamp
        /// is running idle.
        /// </summary>
        private int secondsShutdownLampAfterIdle = 14400;

        /// <summary>
        /// Amount of time to wait after 5pm to shutdown the lamp.
        /// </summary>
        private int secondsShutdownLampAfterHour = 3600;

        /// <summary>
        /// Since it takes some time to get the current state of the lamp and record its current
        /// lifetime, the check frequency determines how often these various checks will happen.
        /// If the interval of the checks is longer than one hour then for servers that do not
        /// have the 'shutdown lamp after hour' feature enabled, it will remain on for all night
        /// wasting electricity and bulb lifetime.
        /// </summary>
        private int secondsCheckLampState = 10;

        /// <summary>Last time the lamp was checked.</summary>
        private DateTime checkLampLastRun = new DateTime(2007, 1, 1, 17, 0, 0);

        /// <summary>The last DateTime there was a scan.  Could be a stage, select, dry or the scan itself.</summary>
        private DateTime lastSempaphoreFound = DateTime.MinValue;

        /// <summary>Most recent results from calling CheckLamp.</summary>
        private string checkLampLastRunResult = string.Empty;

        /// <summary>Most recent state of the lamp detected when checking.</summary>
        private string checkLampLastLampState = string.Empty;

        /// <summary>Time of day after which to turn off lamp if after hour scanning has occurred.
        /// This is calculated from the ShutdownLampAfterHourHour and
        /// ShutdownLampAfterHourMinute and is always relative to the day
        /// after the last almost scan.</summary>
        private DateTime afterHourTime = new DateTime(2007, 1, 1, 17, 0, 0);

        #endregion Member Variables
        #region Constructors

        public LampServerConfig()
        {
        }
        #endregion


        #region Properties

        [XmlElement()]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        [XmlElement()]
        public double BulbLifetimeSecs
        {
            get { return secondsBulbLifetime; }
            set { secondsBulbLifetime = value; }
        }

        [XmlElement()]
        public int ShutdownLampAfterIdleSeconds
        {
            get { return secondsShutdownLampAfterIdle; }
            set { secondsShutdownLampAfterIdle = value; }
        }

        [XmlElement()]
        public int ShutdownLampAfterHourSeconds
        {
            get { return secondsShutdownLampAfterHour; }
            set { secondsShutdownLampAfterHour = value; }
        }

        [XmlElement()]
        public int CheckLampStateInterval
        {
            get { return secondsCheckLampState; }
            set { secondsCheckLampState = value; }
        }

        [XmlElement()]
        public DateTime CheckLampLastRun
        {
            get { return checkLampLastRun; }
            set { checkLampLastRun = value; }
        }

        [XmlElement()]
        public DateTime LastSempaphoreFound
        {
            get { return lastSempaphoreFound; }
            set { lastSempaphoreFound = value; }
        }

        [XmlElement()]
        public string CheckLampLastRunResult
        {
            get { return checkLampLastRunResult; }
            set { checkLampLastRunResult = value; }
        }

        [XmlElement()]
        public string CheckLampLastLampState
        {
            get { return checkLampLastLampState; }
            set { checkLampLastLampState = value; }
        }

        [XmlElement()]
        public DateTime AfterHourTime
        {
            get { return afterHourTime; }
            set {afterHourTime = value; }
        }
        

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// DEPRECATED FUNCTION
        /// </summary>
        public static LampServerConfig LoadFromFile_deprecated(string strFilename)
        {
            LampServerConfig config = null;

            try
            {
                FileStream fs = new FileStream(strFilename, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(LampServerConfig));
                config = (LampServerConfig)serializer.Deserialize(fs);
                fs.Close();
            }
            catch
            {
                /* Intentionally ignore this exception, a null may be returned */
            }

            return config;
        }
        /// <summary>
        /// DEPRECATED FUNCTION
        /// </summary>
        public bool SaveToFile_deprecated(string strFilename)
        {
            try
            {
                TextWriter writer = new StreamWriter(strFilename);
                XmlSerializer serializer = new XmlSerializer(typeof(LampServerConfig));
                serializer.Serialize(writer, this);
                writer.Close();
            }
            catch (Exception e)
            {
                throw(e);
            }

            return true;
        }
        /// <summary>
        /// This opens, and creates if missing, Software\Pelmemex\VelnoRia\LampService under
        /// HKEY_LOCAL_MACHINE with write access. Writing under HKLM needs elevated rights. Any
        /// failure, such as access being denied, is swallowed and returns null, so callers must
        /// check for null. None of the keys opened along the way are disposed.
        /// </summary>
        public static RegistryKey OpenAppRegKeyForWriting()
        {
            RegistryKey res = null;
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                if (lm != null)
                {
                    RegistryKey soft = lm.OpenSubKey("Software", true);
                    if (soft != null)
                    {
                        RegistryKey fluid = soft.CreateSubKey("Pelmemex");
                        if (fluid != null)
                        {
                            RegistryKey bm = fluid.CreateSubKey("VelnoRia");
                            if (bm != null)
                            {
                                res = bm.CreateSubKey("LampService");
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return res;
        }
        /// <summary>
        /// Get the Lamp Server specific entries under the Pelmemex SOFTWARE key.
        /// </summary>
        public static RegistryKey GetAppRegKey()
        {
            RegistryKey res = null;
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                if (lm != null)
                {
                    RegistryKey soft = lm.OpenSubKey("Software", false);
                    if (soft != null)
                    {
                        RegistryKey flu = soft.OpenSubKey("Pelmemex", false);
                        if (flu != null)
                        {
                            RegistryKey bm = flu.OpenSubKey("VelnoRia", false);
                            if (bm != null)
                            {
                                res = bm.OpenSubKey("LampService", false);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Read the AfterHourTime value from the Registry.
        /// </summary>
        /// <returns>DateTime of after hour time.</returns>
        public DateTime ReadAfterHourTime()
        {
            RegistryKey key = GetAppRegKey();
            if (key != null)
            {
                // When the key exists but has no AfterHourTime value, the default 5:00 PM is
                // formatted as a short time and parsed again. It comes back as 5:00 PM on today's
                // date, not on the fixed 2007 date returned when the key is missing.
                return DateTime.Parse((string)key.GetValue("AfterHourTime", new DateTime(2007, 1, 1, 17, 0, 0).ToShortTimeString()));
            }
            else
            {
                return new DateTime(2007, 1, 1, 17, 0, 0);
            }
        }
        public void WriteAfterHourTime(DateTime time)
        {
            RegistryKey key = OpenAppRegKeyForWriting();
            if (key != null)
            {
                // Only the hour and minute survive here. The date and seconds of the given time
                // are dropped, and the string follows the current culture's short-time pattern.
                key.SetValue("AfterHourTime", time.ToShortTimeString());
            }
        }

        public static void IncrementChipScanCount()
        {
            RegistryKey key = OpenAppRegKeyForWriting();
            if (key != null)
            {
                // The counter must be a DWORD for this cast to work, and it is written back as
                // one. The read and write are separate steps, so two callers at the same moment
                // can lose one increment. Going past int.MaxValue wraps to a negative number
                // without any error.
                int scanCount = (int) key.GetValue("ChipScanCounter", 0);
                scanCount++;
                key.SetValue("ChipScanCounter", scanCount, RegistryValueKind.DWord);
            }
        }
        /// <summary>
        /// This starts from the field defaults and replaces only the values present in the
        /// registry. If the key is missing, the defaults come back unchanged. The check-state and
        /// last-semaphore fields are never read from the registry.
        /// </summary>
        public static LampServerConfig ReadFromRegistry()
        {
            LampServerConfig config = new LampServerConfig();
            RegistryKey key = GetAppRegKey();
            if (key != null)
            {
                // GetValue returns an object, and the cast only succeeds when the stored value is
                // a DWORD. A string or QWORD value makes this throw InvalidCastException, and
                // nothing here catches it.
                config.Port = (int)key.GetValue("Port", config.Port);

                // The registry holds this value as a string in invariant-culture form, not as a
                // DWORD, so it is read as text and parsed with the same culture WriteToRegistry
                // uses. If the value is missing, the current default is formatted and parsed
                // straight back, which gives 0.
                string bulbLifeAttempt = (string)key.GetValue("BulbLifetimeSecs", config.BulbLifetimeSecs.ToString(CultureInfo.InvariantCulture)); 
                config.BulbLifetimeSecs = Convert.ToDouble(bulbLifeAttempt, CultureInfo.InvariantCulture);

                config.ShutdownLampAfterIdleSeconds = (int)key.GetValue("ShutdownLampAfterIdleSeconds", config.ShutdownLampAfterIdleSeconds);
                config.CheckLampStateInterval = (int)key.GetValue("CheckLampStateInterval", config.CheckLampStateInterval);
                // Only the time of day is stored, for example "5:00 PM" under en-US.
                // DateTime.Parse puts that time on today's date, so the 2007 date of the default
                // is lost once a value is read. Both the format and the parse use the current
                // culture, so a value written under one culture can fail to parse under another.
                config.AfterHourTime = DateTime.Parse((string)key.GetValue("AfterHourTime", config.AfterHourTime.ToShortTimeString()));
                config.ShutdownLampAfterHourSeconds = (int)key.GetValue("ShutdownLampAfterHourSeconds", config.ShutdownLampAfterHourSeconds);
            }

            return config;
        }

        /// <summary>
        /// Write entire configuration to the registry.  Mind you this executable is expected to be running as a service
        /// so it must be running with elevated credentials.
        /// </summary>
        public bool WriteToRegistry()
        {
            bool result = false;
            RegistryKey key = OpenAppRegKeyForWriting();

            if (key != null)
            {
                // Passing an int makes SetValue store a DWORD, which is the kind the (int) casts
                // in ReadFromRegistry need.
                key.SetValue("Port", Port);
                // Writing with the invariant culture keeps the decimal point as '.', so the value
                // reads back the same on a machine with any regional settings.
                key.SetValue("BulbLifetimeSecs", BulbLifetimeSecs.ToString(CultureInfo.InvariantCulture));
                key.SetValue("ShutdownLampAfterIdleSeconds", ShutdownLampAfterIdleSeconds);
                key.SetValue("ShutdownLampAfterHourSeconds", ShutdownLampAfterHourSeconds);
                key.SetValue("CheckLampStateInterval", CheckLampStateInterval);
                // This uses the same short-time text that ReadFromRegistry and ReadAfterHourTime
                // parse. If the format changes here, those readers must change with it.
                key.SetValue("AfterHourTime", AfterHourTime.ToShortTimeString());
                // This value and the next three are written, but ReadFromRegistry never reads them
                // back, so they do not round-trip through the registry. The value names here are
                // LastSemaphoreFound and CheckLampLastRunResults, which differ from the property
                // names.
                key.SetValue("CheckLampLastRun", CheckLampLastRun.ToString());
                key.SetValue("LastSemaphoreFound", LastSempaphoreFound.ToString());
                key.SetValue("CheckLampLastRunResults", CheckLampLastRunResult);
                key.SetValue("CheckLampLastLampState", CheckLampLastLampState);
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Utility function to deal with performing a read from the registry without loading the entire configuration each time.
        /// This implies that the AfterHourTime is accurate but must be synchronized with the actual lamp monitor process via 
        /// some mechanism.
        /// </summary>
        public void RefreshAfterHourTime()
        {
            AfterHourTime = ReadAfterHourTime();
        }
        #endregion
    }
    /// <summary>
    /// This class encapsulates the configuration sent via registry entries and populated into this
    /// class to provide a centralized mechanism for accessing / default values for configuration
    /// information.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class LampClientConfig
    {
        #region Member Variables

        /// <summary>IP Port that the lamp monitoring software is listening at.</summary>
        private int port = 7890;

        #endregion Member Variables

        #region Properties

        [XmlElement()]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// This opens the same LampService key the server config uses, so the client and server
        /// share one Port value.
        /// </summary>
        public static RegistryKey OpenAppRegKeyForWriting()
        {
            RegistryKey res = null;
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                if (lm != null)
                {
                    RegistryKey soft = lm.OpenSubKey("Software", true);
                    if (soft != null)
                    {
                        RegistryKey fluid = soft.CreateSubKey("Pelmemex");
                        if (fluid != null)
                        {
                            RegistryKey bm = fluid.CreateSubKey("VelnoRia");
                            if (bm != null)
                            {
                                res = bm.CreateSubKey("LampService");
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return res;
        }
        /// <summary>
        /// Get the Lamp Server specific entries under the Pelmemex SOFTWARE key.
        /// </summary>
        public static RegistryKey GetAppRegKey()
        {
            RegistryKey res = null;
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                if (lm != null)
                {
                    RegistryKey soft = lm.OpenSubKey("Software", false);
                    if (soft != null)
                    {
                        RegistryKey flu = soft.OpenSubKey("Pelmemex", false);
                        if (flu != null)
                        {
                            RegistryKey bm = flu.OpenSubKey("VelnoRia", false);
                            if (bm != null)
                            {
                                res = bm.OpenSubKey("LampService", false);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Write entire configuration to the registry.  Mind you this executable is expected to be running as a service
        /// so it must be running with elevated credentials.
        /// </summary>
        public bool WriteToRegistry()
        {
            bool result = false;
            RegistryKey key = OpenAppRegKeyForWriting();

            if (key != null)
            {
                key.SetValue("Port", Port);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// If the key is missing, or Port is not set, this falls back to 7890, which matches the
        /// server default.
        /// </summary>
        public static LampClientConfig ReadFromRegistry()
        {
            LampClientConfig config = new LampClientConfig();
            RegistryKey key = GetAppRegKey();
            if (key != null)
            {
                config.Port = (int)key.GetValue("Port", config.Port);
            }

            return config;
        }
        /// <summary>
        /// DEPRECATED FUNCTION
        /// </summary>
        public static LampClientConfig LoadFromFile_DEPRECATED(string strFilename)
        {
            LampClientConfig config = null;

            try
            {
                FileStream fs = new FileStream(strFilename, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(LampClientConfig));
                config = (LampClientConfig)serializer.Deserialize(fs);
                fs.Close();
            }
            catch
            {
                /* Intentionally ignore this exception, a null may be returned */
            }

            return config;
        }
        /// <summary>
        /// DEPRECATED FUNCTION
        /// </summary>
        public bool SaveToFile_DEPRECATED(string strFilename)
        {
            try
            {
                TextWriter writer = new StreamWriter(strFilename);
                XmlSerializer serializer = new XmlSerializer(typeof(LampClientConfig));
                serializer.Serialize(writer, this);
                writer.Close();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion Public Methods
    }
}

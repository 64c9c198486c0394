/*
 * Drives the excitation lamp in one of two modes chosen from the configured lamp type. For
 * "SutterArcLamp" (also the default when no type is configured) commands go to the lamp service
 * through LampClient when it answers a ping, and otherwise fall back to the digital I/O channels
 * inherited from the base class. For any other type the lamp is switched by the power port and
 * state is only tracked locally, so most queries return fixed values. InitClientControl must run
 * before the service-backed calls: it creates the client, reads the configuration that selects the
 * mode, and enables the lamp power line.
 */
using System;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.LampService;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class Lamp_IO_Control : NI6229_IO_Control_V2
    {
        #region enum

        public enum eLightSourceXmlElements
        {
            Light_Source
        }
        public enum eLightSourceXmlAttributes
        {
            Warm_Up_Time,
            Expected_Life_Time,
            LampType
        }

        /// <summary>
        /// ON and OFF are the only distinct values besides UNKNOWN; every alias compares equal to
        /// one of them, so switches on ON or OFF also match LAMP_ON, eBulb_On, WarmUp and the off
        /// aliases.
        /// </summary>
        public enum eLampState
        {
            ON, OFF,
            // the names callers use (StateMachine, LampService, Instruments)
            UNKNOWN, LAMP_ON = ON, eBulb_On = ON, WarmUp = ON, LAMP_OFF = OFF, eBulb_Off = OFF, Off = OFF
        }

        #endregion // enum
        #region member variables

        private eLampState m_LampStatus = eLampState.OFF;

        private LampClient ObjLampClient = null;
        private bool bIsInitialized = false;
        /// <summary>
        /// Counts consecutive fan failures answered with a power cycle; IsLampFanOK allows three
        /// before it reports a failure.
        /// </summary>
        private int numRetry = 0;
        /// <summary>
        /// Time of the first failure in the current series; starting far in the past lets the first
        /// good reading reset the counter at once.
        /// </summary>
        private DateTime LastFailure = new DateTime(2000, 1, 1);
        #endregion

        private string m_szLampType = null;

        private bool m_bLampOnOffByShutter = false;

        /// <summary>
        /// Warm-up threshold compared against the service's session time; it is replaced by the
        /// configured value when one is present.
        /// </summary>
        private int m_iWarmupTime = 1200;  // seconds

        /// <summary>
        /// Default used when the configuration gives no expected lifetime.
        /// </summary>
        private int m_iExpectedLifeTime = 3600000;

        #region Singleton

        /// <summary>
        /// This variable stores the mutex object.
        /// </summary>
        private static object syncLock = new object();

        private static object instance;

        private Lamp_IO_Control()
        {

        }

        /// <summary>
        /// This method ensures that only one instance of the object is created.
        /// </summary>
        /// <returns>The instance of the object.</returns>
        public static Lamp_IO_Control GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new Lamp_IO_Control();
                    }
                }
            }
            return (Lamp_IO_Control)instance;
        }

        /// <summary>
        /// Releases the singleton instance of the object.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
            }
        }


        #endregion

        ~Lamp_IO_Control()
        {
            ObjLampClient = null;
        }

        /// <summary>
        /// Calling this again after it has succeeded does nothing. ReadLightSourceData has to run
        /// before LEDLampPower, because the shutter-mode flag is false until the lamp type is read,
        /// and LEDLampPower would then skip the port.
        /// </summary>
        public void InitClientControl()
        {
            if (bIsInitialized)
                return;

            if (ObjLampClient == null)
            {
                ObjLampClient = new LampClient();
            }

            ReadLightSourceData();

            LEDLampPower(true); // enables the Lamp LED to be turned on and off

            bIsInitialized = true;
        }

        /// <summary>
        /// Used to turn on and off the Lamp LED
        /// </summary>
        /// <param name="on"></param>
        public bool LEDLampPower(bool on)
        {
            #region New Shutter Based
            // In shutter mode it drives the power port and returns the requested state rather than
            // the port call's result; in service mode it does nothing and returns false.
            if (m_bLampOnOffByShutter)
            {
                SetChannelDO(LAMP_PWR_CTRL_PORT, on);
                return on;
            }
            #endregion
            return false;
        }

        /// <summary>
        /// In service mode a failed fan reading triggers an off/on power cycle and is reported as
        /// OK for up to three consecutive failures. Example: the first failure records the time,
        /// sets the count to 1 and returns true; the fourth failure in a row returns false. A good
        /// reading more than one hour after the series began resets the count to 0.
        /// </summary>
        public bool IsLampFanOK()
        {
            #region New Shutter Based
            if (m_bLampOnOffByShutter)
                return true;
            #endregion

            bool ret_val = false;

            bool bServerMethodSuccess = false;

            if (IsServerAvailable())
                bServerMethodSuccess = ObjLampClient.TryIsLampFanOK(out ret_val);

            // The I/O port is read whenever the service is unreachable or its query does not
            // succeed.
            if (!bServerMethodSuccess)
                GetChannelDI(LAMP_FAN_OK_PORT, ref ret_val);

            if (!ret_val)
            {
                if (numRetry == 0)
                    LastFailure = DateTime.Now;
            }

            if ((ret_val) && ((DateTime.Now - LastFailure).TotalHours > 1))
                numRetry = 0;

            if ((!ret_val) && (numRetry < 3))
            {
                numRetry++;
                TurnLamp(eLampState.OFF);
                TurnLamp(eLampState.ON);
                ret_val = true;
                Logger.Log.AppendError("Lamp Fan Monitor Error", "Fan failure detected (retry #" + numRetry + ")");
            }

            return ret_val;
        }


        /// <summary>
        /// In shutter mode only the requested state is recorded. UNKNOWN matches no case, so it
        /// returns false but is still stored as the current status, as is any state whose command
        /// failed.
        /// </summary>
        public bool TurnLamp(eLampState LampControl)
        {
            #region New Shutter Based
            if (m_bLampOnOffByShutter)
            {
                m_LampStatus = LampControl;
                return true;
            }
            #endregion

            bool ret_val = false;

            switch (LampControl)
            {
                case eLampState.ON:

                    if (IsServerAvailable())
                    {
                        ret_val = ObjLampClient.TurnLampOn();
                    }
                    else
                    {
                        ret_val = SetChannelDO(LAMP_PWR_CTRL_PORT, true);
                    }

                    break;
                case eLampState.OFF:
                    if (IsServerAvailable())
                    {
                        ret_val = ObjLampClient.TurnLampOff();
                    }
                    else
                    {
                        ret_val = SetChannelDO(LAMP_PWR_CTRL_PORT, false);
                    }
                    break;
            }

            m_LampStatus = LampControl;
            return ret_val;
        }

        /// <summary>
        /// Returns true only when the resulting state is ON. When the service answers, its reading
        /// also refreshes the cached state used later if the service becomes unreachable.
        /// </summary>
        public bool GetLampStatus(ref eLampState LampStatus)
        {
            #region New Shutter Based
            if (m_bLampOnOffByShutter)
            {
                LampStatus = m_LampStatus;
                return true;
            }
            #endregion

            bool ret_val = false;
            if (IsServerAvailable())
            {
                if (ObjLampClient.IsLampOn())
                    LampStatus = eLampState.ON;
                else
                    LampStatus = eLampState.OFF;
                m_LampStatus = LampStatus; //keep internal copy of the LampStatus.
            }
            else
            {
                LampStatus = m_LampStatus; //if the client is not available then the internal copy is returned.         
            }
            if (LampStatus == eLampState.ON)
                ret_val = true;

            return ret_val;
        }

        /// <summary>
        /// Returns false and -1 seconds whenever the service is not used (shutter mode or an
        /// unreachable service).
        /// </summary>
        public bool GetCountDownTime(ref double countdown_time)
        {
            #region New Shutter Based
            if (m_bLampOnOffByShutter)
            {
                countdown_time = -1;
                return false;
            }
            #endregion

            bool ret_val = false;

            if (IsServerAvailable())
            {
                TimeSpan ts = ObjLampClient.GetCountDownTime();
                countdown_time = ts.TotalSeconds;
                ret_val = true;
            }
            else
            {
                countdown_time = -1; //This value means that the countdown is no being monitor by the lamp driver/client.
            }
            return ret_val;
        }

        /// <summary>
        /// Retrieve the lamp idle off times on modules allowed
        /// </summary>
        /// <param name="day"></param>
        /// <param name="afterHour"></param>
        /// <returns></returns>
        public bool GetIdleTimes(ref int day, ref int afterHour)
        {
            #region New Shutter Based
            if (m_bLampOnOffByShutter)
            {
                day = 0;
                afterHour = 0;
                return false;
            }
            #endregion

            // This path calls the client without the availability check used elsewhere, so
            // InitClientControl must have created the client first.
            return ObjLampClient.GetIdleTimes(ref day, ref afterHour);
            
        }

        /// <summary>
        /// Reports the service's bulb lifetime in seconds, or -1 with false when it cannot be read.
        /// </summary>
        public bool GetUsedTime(ref double used_time)
        {
            #region New Shutter Based
            if (m_bLampOnOffByShutter)
            {
                used_time = -1;
                return false;
            }
            #endregion


            bool ret_val = false;
            if (IsServerAvailable())
            {
                TimeSpan ts = ObjLampClient.GetBulbLifetime();
                used_time = ts.TotalSeconds;
                ret_val = true;
            }
            else
            {
                used_time = -1; 
            }
            return ret_val;
        }

        /// <summary>
        /// Gets the expected lifetime of the lamp
        /// </summary>
        /// <param name="life_time"></param>
        /// <returns></returns>
        public bool GetExpectedLifeTime(ref double life_time)
        {
            life_time = m_iExpectedLifeTime;
            return true;
        }

        /// <summary>
        /// True means the lamp is ready. With the service reachable, a session time longer than
        /// m_iWarmupTime seconds gives a zero TimeSpan; otherwise the remainder is computed from a
        /// fixed 20 minutes. Example: a session of 300 s gives 15 minutes and false.
        /// </summary>
        public bool GetLampReadyStatus(ref TimeSpan ts)
        {
            #region New Shutter Based
            if (m_bLampOnOffByShutter)
            {
                ts = new TimeSpan();
                return true;
            }
            #endregion

            bool ret_val = false;

            eLampState lamp_status = eLampState.OFF;
            // The result is not used here, but when the service answers this call refreshes the
            // cached lamp state.
            GetLampStatus(ref lamp_status);

            if (IsServerAvailable())
            {
                TimeSpan ret_ts = ObjLampClient.GetSessionTime();

                if (ret_ts.TotalSeconds > m_iWarmupTime)
                {
                    ts = new TimeSpan();
                    ret_val = true;
                }
                else  // return the remaining time of a 20 minute warm up.
                {
                    ts = new TimeSpan(0, 20, 0);
                    ts = ts.Subtract(ret_ts);
                }
            }
            else  // Always return true if no lamp service available
            {
                ts = new TimeSpan();
                ret_val = true;
            }

            return ret_val;
        }

        public bool GetLampCountDownRemaining(ref double time_remaining)
        {
            #region New Shutter Based
            if (m_bLampOnOffByShutter)
            {
                time_remaining = 0;
                return true;
            }
            #endregion

            // When the service is unreachable the caller's value is left unchanged and false is
            // returned.
            bool ret_val = false;
            if (IsServerAvailable())
            {
                TimeSpan countdown_TimeSpan = ObjLampClient.GetRemainingTime();
                time_remaining = countdown_TimeSpan.TotalSeconds;
                ret_val = true;
            }


            return ret_val;
        }

        /// <summary>
        /// Unlike most members this does not check shutter mode; it only requires a reachable
        /// service.
        /// </summary>
        public bool ResetLifeTime()
        {
            bool ret_val = false;
            if (IsServerAvailable())
            {
                ObjLampClient.ResetLifetimeCount();
                ret_val = true;
            }

            return ret_val;
        }

        /// <summary>
        /// Refreshing right after setting the after-hour time makes the service pick up the new
        /// value.
        /// </summary>
        public void SetLampAfterHourTime(DateTime time)
        {
            if (IsServerAvailable())
            {
                ObjLampClient.SetAfterHourTime(time);
                ObjLampClient.RefreshAfterHourTime();
            }
        }

        public void IncrementScanChipCount() // Currently supports one chip for each application method created
        {
            if (IsServerAvailable())
            {
                ObjLampClient.RefreshAfterHourTime();
            }
        }

        public DateTime GetLampAfterHourTime()
        {
            // A fixed fallback DateTime is returned when the service cannot be reached.
            if (IsServerAvailable())
            {
                return ObjLampClient.GetAfterHourTime();
            }
            else return new DateTime(2007, 1, 1, 17, 0, 0);
        }

        /// <summary>
        /// Enabling the countdown releases the service's lamp lock, and disabling it acquires the
        /// lock; without a reachable service nothing happens.
        /// </summary>
        public void EnableLampServiceCountdown(bool enable)
        {
            if (!IsServerAvailable())
                return;
            if (enable)
                ObjLampClient.ReleaseLampLock();
            else
                ObjLampClient.AcquireLampLock();
        }

        /// <summary>
        /// This and the two members below lazily read the configuration if the lamp type has not
        /// been loaded; fan control and LED illumination are always opposite answers for the same
        /// type.
        /// </summary>
        public bool RequireFanControl()
        {
            if (string.IsNullOrEmpty(m_szLampType))
            {
                ReadLightSourceData();
            }
            return (m_szLampType == "SutterArcLamp");
        }

        public bool IsLampLEDIllumination()
        {
            if (string.IsNullOrEmpty(m_szLampType))
            {
                ReadLightSourceData();
            }
            return (m_szLampType != "SutterArcLamp");
        }

        public string LampType()
        {
            if (string.IsNullOrEmpty(m_szLampType))
            {
                ReadLightSourceData();
            }
            return m_szLampType;
        }

        #region private methods

        /// <summary>
        /// A ping is sent on every call, so each service-backed member pays for one round trip
        /// before its own request.
        /// </summary>
        private bool IsServerAvailable()
        {
            if (ObjLampClient == null)
                return false;

            if (!ObjLampClient.PingServer())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Besides loading the lamp type, this sets the shutter-mode flag, so it decides which path
        /// every other member takes. A missing warm-up time or expected lifetime is logged and
        /// replaced by its default.
        /// </summary>
        private void ReadLightSourceData()
        {
            SystemConfigManager config_manager = SystemConfigManager.GetSingleton();

            string element;
            if (!config_manager.GetAttributeValue(eLightSourceXmlElements.Light_Source.ToString(), eLightSourceXmlAttributes.LampType.ToString(), ref m_szLampType))
            {
                m_szLampType = "SutterArcLamp";   // For backward compatibility
            }
            #region New Shutter Based
            m_bLampOnOffByShutter = (m_szLampType != "SutterArcLamp");
            #endregion

            if (!config_manager.GetAttributeValue(eLightSourceXmlElements.Light_Source.ToString(), eLightSourceXmlAttributes.Warm_Up_Time.ToString(), ref m_iWarmupTime))
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eLightSourceXmlElements.Light_Source.ToString() + "->" + eLightSourceXmlAttributes.Warm_Up_Time.ToString());

                m_iWarmupTime = 1200; // Default to 20min if no warm up time is listed in xml
            }

            if (!config_manager.GetAttributeValue(eLightSourceXmlElements.Light_Source.ToString(), eLightSourceXmlAttributes.Expected_Life_Time.ToString(), ref m_iExpectedLifeTime))
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eLightSourceXmlElements.Light_Source.ToString() + "->" + eLightSourceXmlAttributes.Expected_Life_Time.ToString());

                m_iExpectedLifeTime = 3600000; // Default if no expected life time is listed in xml
            }

        }


        #endregion // private methods

    }
}

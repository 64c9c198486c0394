/*
 * Base thermal-cycler device whose members are virtual so that device classes can replace them.
 * Most defaults do nothing or return false, zero, an empty string or null, so a plain instance
 * reports itself closed and Start fails. Callers set PortName (COM1 until changed) before Start,
 * then read and set temperatures and convert between design and actual temperatures. The default
 * GetError returns m_sLastError, and OnMajorError lets derived classes raise the MajorError event.
 */
using System;

namespace FunctionalControls.Thermocycler
{
    public class BaseThermalCycler
    {
        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        public virtual bool IsOpen
        {
            get { return false; }
        }

        /// <summary>
        /// GetError returns this text by default; it stays empty unless a derived class writes to
        /// it.
        /// </summary>
        protected string m_sLastError = "";
        private string portName = "COM1";

        public event EventHandler MajorError;

        /// <summary>
        /// Raises MajorError with this instance as sender and empty arguments; the null check skips
        /// the call when no handler is attached.
        /// </summary>
        protected void OnMajorError()
        {
            if (MajorError != null)
                MajorError(this, EventArgs.Empty);
        }

        public BaseThermalCycler()
        {
        }

        public virtual bool Start()
        {
            return false;
        }

        public virtual bool NeedToUpdateFirmware(string fpath)
        {
            return false;
        }

        public virtual String UpdateFirmware(string filepath)
        {
            return null;
        }

        public virtual String GetVersion()
        {
            return "";
        }

        public virtual string GetError()
        {
            return m_sLastError;
        }

        public virtual void Stop()
        {
        }

        public virtual void Abort()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void SetActive(bool bActive)
        {
        }

        public virtual bool CanReadVacuum
        {
            get { return false; }
        }

        public virtual bool SkipCompensation
        {
            get { return false; }
        }

        public virtual bool IsVacuumSensed()
        {
            return false;
        }

        public virtual decimal VacuumValue()
        {
            return 0;
        }

        public virtual bool IsAtmSensed()  // ATM: Atmospheric pressure - open to atmoshpere
        {
            return false;
        }
        public virtual double ReadVacuum()
        {
            return 0;
        }

        public virtual decimal ReadTemperature()
        {
            return 0;
        }

        public virtual int ReadTemperatureInterval()
        {
            //returns the desired read interval of temperature in millseconds
            return 1000;
        }

        public virtual void SetTemperature(decimal temp)
        {
        }


        /// <summary>
        /// By default the output is set to 0 and false is returned, so callers must check the flag
        /// before they use the converted value.
        /// </summary>
        public virtual bool ConvertDesignToActualTemperature(decimal design_temperature, ref decimal actual_temperature)
        {
            actual_temperature = 0;

            return false;
        }

        public virtual bool ConvertActualToDesignTemperature(decimal actual_temperature, ref decimal design_temperature)
        {
            design_temperature = 0;

            return false;
        }

        /// <summary>
        /// The default limit is the identity: the cycler's own limit is returned unchanged, with no
        /// calibration applied.
        /// </summary>
        public virtual decimal GetMaxDesignTemperature(decimal maxTCTemperature)
        {
            return maxTCTemperature;
        }

        public virtual decimal GetMinDesignTemperature(decimal minTCTemperature)
        {
            return minTCTemperature;
        }

        public virtual void SetRamp(int ramp)
        {
        }
    }
}

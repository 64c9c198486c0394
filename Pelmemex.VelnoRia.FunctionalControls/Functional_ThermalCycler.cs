using System;
using System.IO;
using FunctionalControls.Thermocycler;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// Singleton over the instrument's thermal cycler (FunctionalControls.Thermocycler's PelmemexCycler, or the Eppendorf one
    /// when the Pelmemex board does not start). Temperatures here are design (chip) temperatures;
    /// the cycler converts them to and from its own (chuck) temperatures.
    /// </summary>
    public class Functional_ThermalCycler
    {
        public enum eSetTemperatureState { Power_On, NoHold, Hold }

        private static readonly object syncLock = new object();
        private static Functional_ThermalCycler instance;
        private string lastError = "";

        /// <summary>Folder holding version.txt, bootloader.hex and firmware.hex.</summary>
        public static string FirmwarePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware");

        public BaseThermalCycler ThermalCycler { get; private set; }
        public event EventHandler MajorError;
        public float CurrentTCTemperatureSetting { get; private set; }
        public decimal TemperatureTolerance { get; set; } = 1.0M;
        public double PCRRunZOffset { get; set; }
        /// <summary>Highest design temperature a protocol may ask for.</summary>
        public decimal MaxTCTemperature { get; set; } = 100M;
        public int HoldTimeoutSeconds { get; set; } = 300;

        public static Functional_ThermalCycler GetSingleton()
        {
            lock (syncLock)
            {
                if (instance == null)
                    instance = new Functional_ThermalCycler();
                return instance;
            }
        }

        public static void ReleaseSingleton()
        {
            lock (syncLock)
                instance = null;
        }

        /// <summary>
        /// Starts the cycler. The ramp-step and gain arguments belong to an older cycler; the
        /// current ones take their settings from their configuration files.
        /// </summary>
        public bool Init(int rampSteps, int gainTicksPerDegree)
        {
            if (IsOpen)
                return true;
            if (Start(ThermalCycler ?? new PelmemexCycler()))
                return true;
            try
            {
                // IsOpen below tells whether the Eppendorf cycler's port opened.
                Start(new Eppendorf());
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
            }
            return IsOpen;
        }

        private bool Start(BaseThermalCycler cycler)
        {
            if (cycler != ThermalCycler)
            {
                if (ThermalCycler != null)
                    ThermalCycler.MajorError -= OnMajorError;
                cycler.MajorError += OnMajorError;
                ThermalCycler = cycler;
            }
            try
            {
                if (cycler.Start())
                    return true;
                lastError = cycler.GetError();
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                Logger.Log.AppendError("Thermal cycler did not start: " + ex.Message);
            }
            return false;
        }

        private void OnMajorError(object sender, EventArgs e)
        {
            if (MajorError != null)
                MajorError(this, e);
        }

        public bool IsOpen { get { return ThermalCycler != null && ThermalCycler.IsOpen; } }
        public bool CanReadVacuum { get { return ThermalCycler != null && ThermalCycler.CanReadVacuum; } }
        public bool SkipCompensation { get { return ThermalCycler != null && ThermalCycler.SkipCompensation; } }
        public bool IsVacuumSensed() { return ThermalCycler.IsVacuumSensed(); }
        public bool IsAtmSensed() { return ThermalCycler.IsAtmSensed(); }
        public decimal VacuumValue() { return ThermalCycler.VacuumValue(); }

        public bool NeedFirmwareUpdate()
        {
            return ThermalCycler.NeedToUpdateFirmware(FirmwarePath);
        }

        /// <summary>
        /// The boot loader needs the serial port, so the cycler is closed while the firmware is
        /// written and started again afterwards.
        /// </summary>
        public bool UpdateFirmware()
        {
            ThermalCycler.Stop();
            string error = ThermalCycler.UpdateFirmware(FirmwarePath);
            if (error != null)
            {
                lastError = error;
                Logger.Log.AppendError("Firmware update failed: " + error);
            }
            return Start(ThermalCycler) && error == null;
        }

        public bool SetActive(bool bActive)
        {
            return Try(() => ThermalCycler.SetActive(bActive));
        }

        public bool SetTemeratureRampRate(int rate)
        {
            return Try(() => ThermalCycler.SetRamp(rate));
        }

        /// <summary>Hold also waits until the cycler has reached the temperature.</summary>
        public bool SetTemperature(float temp, eSetTemperatureState state)
        {
            decimal actual = 0;
            if (!ThermalCycler.ConvertDesignToActualTemperature((decimal)temp, ref actual))
                actual = (decimal)temp;
            if (!Try(() => ThermalCycler.SetTemperature(actual)))
                return false;
            CurrentTCTemperatureSetting = temp;
            return state != eSetTemperatureState.Hold || HoldTemperature(temp, 0);
        }

        /// <summary>
        /// Waits until the temperature read is within the allowed error of temp (the tolerance
        /// when allowedError is 0 or less); false on a read failure or after HoldTimeoutSeconds.
        /// </summary>
        public bool HoldTemperature(float temp, int allowedError)
        {
            decimal tolerance = allowedError > 0 ? allowedError : TemperatureTolerance;
            DateTime end = DateTime.Now.AddSeconds(HoldTimeoutSeconds);
            float current = 0;
            while (GetTemperature(ref current))
            {
                if (Math.Abs((decimal)current - (decimal)temp) <= tolerance)
                    return true;
                if (DateTime.Now > end)
                {
                    lastError = "Temperature " + temp + " not reached within " + HoldTimeoutSeconds + " s";
                    return false;
                }
                System.Threading.Thread.Sleep(ThermalCycler.ReadTemperatureInterval());
            }
            return false;
        }

        public bool GetTemperature(ref float temp)
        {
            decimal actual = 0;
            if (!Try(() => actual = ThermalCycler.ReadTemperature()))
                return false;
            decimal design = 0;
            temp = (float)(ThermalCycler.ConvertActualToDesignTemperature(actual, ref design) ? design : actual);
            return true;
        }

        public decimal GetMaxDesignTemperature()
        {
            return ThermalCycler.GetMaxDesignTemperature(MaxTCTemperature);
        }

        public string GetFirmwareVersion()
        {
            return ThermalCycler == null ? "" : ThermalCycler.GetVersion();
        }

        public string GetLastError()
        {
            return lastError;
        }

        public void Close()
        {
            if (ThermalCycler != null && ThermalCycler.IsOpen)
                ThermalCycler.Stop();
        }

        private bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                Logger.Log.AppendError("Thermal cycler: " + ex.Message);
                return false;
            }
        }
    }
}

/*
 * Holds instrument hardware settings, such as serial ports, I/O line numbers, delays, heater
 * positions and supported chip prefixes, as read/write properties so that XmlSerializer can load,
 * save and copy them. Load and Duplicate both end in AfterLoad, which returns the same instance.
 * Calibration is kept apart: it is set only through ApplyCalibration and, being read-only and
 * XmlIgnore, is neither written by Save nor carried over by Duplicate. GetCalibratedTemperature
 * fits a polynomial to the calibration points once and caches the coefficients until the next
 * ApplyCalibration.
 */
using DotNetMatrix;
using Systems;

namespace TCInstrument
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    public class HardwareConfiguration
    {

        // Timeouts
        private int ackTimeout = 5000;

        private int commandTimeout = 5000;

        // Board serial port
        private string boardSerialPort = "COM2";

        private int boardSerialPortSpeed = 57600;

        // Barcode reader serial port
        private string barcodeReaderSerialPort = "COM3";

        private int barcodeReaderSerialPortSpeed = 19200;

        private int boardResetLine = 0;

        private int barcodeReaderPowerLine = 2;

        private int barcodeReaderLightLine = 1;

        // Delays
        private int bootDelay = 6;

        private int vacuumReleaseDelay = 3;

        private int vacuumEngageDelay = 3;

        // Checks
        private decimal vacuumThreshold = 7;

        private bool hasBarcode = false;

        /// <summary>
        /// Empty by default, and SupportsChip treats an empty list as accepting any barcode.
        /// </summary>
        private List<string> supportedChips = new List<string>();

        private string name;

        /// <summary>
        /// Empty on a plain instance; CreateDefaultConfiguration adds four entries.
        /// </summary>
        private List<SystemConfigManager.HeaterInfo> heaterInfos = new List<SystemConfigManager.HeaterInfo>();

        private int lidFanFrequency = 320;

        /// <summary>
        /// Not serialized, and set only through ApplyCalibration.
        /// </summary>
        private SystemConfigManager.HardwareCalibrationConfiguration calibration = null;

        /// <summary>
        /// Cached polynomial coefficients from the last fit; null means no fit has been made yet
        /// for the current calibration.
        /// </summary>
        [XmlIgnore]
        private double[] calibrationFactors = null;

        public int AckTimeout
        {
            get { return ackTimeout; }
            set { ackTimeout = value; }
        }

        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        public string BoardSerialPort
        {
            get { return boardSerialPort; }
            set { boardSerialPort = value; }
        }

        public int BoardSerialPortSpeed
        {
            get { return boardSerialPortSpeed; }
            set { boardSerialPortSpeed = value; }
        }

        public string BarcodeReaderSerialPort
        {
            get { return barcodeReaderSerialPort; }
            set { barcodeReaderSerialPort = value; }
        }

        public int BarcodeReaderSerialPortSpeed
        {
            get { return barcodeReaderSerialPortSpeed; }
            set { barcodeReaderSerialPortSpeed = value; }
        }

        public int BoardResetLine
        {
            get { return boardResetLine; }
            set { boardResetLine = value; }
        }

        public int BarcodeReaderPowerLine
        {
            get { return barcodeReaderPowerLine; }
            set { barcodeReaderPowerLine = value; }
        }

        public int BarcodeReaderLightLine
        {
            get { return barcodeReaderLightLine; }
            set { barcodeReaderLightLine = value; }
        }

        public int BootDelay
        {
            get { return bootDelay; }
            set { bootDelay = value; }
        }

        public int VacuumReleaseDelay
        {
            get { return vacuumReleaseDelay; }
            set { vacuumReleaseDelay = value; }
        }

        public int VacuumEngageDelay
        {
            get { return vacuumEngageDelay; }
            set { vacuumEngageDelay = value; }
        }

        public decimal VacuumThreshold
        {
            get { return vacuumThreshold; }
            set { vacuumThreshold = value; }
        }

        public bool HasBarcode
        {
            get { return hasBarcode; }
            set { hasBarcode = value; }
        }

        public List<string> SupportedChips
        {
            get { return supportedChips; }
            set { supportedChips = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }


        public List<SystemConfigManager.HeaterInfo> HeaterInfos
        {
            get { return heaterInfos; }
            set { heaterInfos = value; }
        }

        public int LidFanFrequency
        {
            get { return lidFanFrequency; }
            set { lidFanFrequency = value; }
        }

        [XmlIgnore]
        public SystemConfigManager.HardwareCalibrationConfiguration Calibration
        {
            get { return calibration; }
        }

        /// <summary>
        /// Returns this unchanged, so that Load and Duplicate can chain it.
        /// </summary>
        public HardwareConfiguration AfterLoad()
            {
            return this;
        }

        public static HardwareConfiguration Load(string path)
        {
            // A missing file throws from File.OpenRead, and XML that does not match the type
            // throws from the serializer; no defaults are substituted.
            return ((HardwareConfiguration) Storage.LoadXml(typeof (HardwareConfiguration), path)).AfterLoad();
        }

        public void Save(string path)
        {
            Storage.SaveXml(this, path);
        }

        /// <summary>
        /// Rules in order: without a barcode reader, with no listed chips, or with an empty
        /// barcode, the check passes. Otherwise the barcode must start with a listed prefix; for
        /// example, prefix AB accepts AB123 and rejects XAB1.
        /// </summary>
        public bool SupportsChip(string barcode)
        {
            if (!hasBarcode)
            {
                return true;
            }

            if (supportedChips.Count == 0 || string.IsNullOrEmpty(barcode))
            {
                return true;
            }

            foreach (string chip in supportedChips)
            {
                if (barcode.StartsWith(chip))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deep copy through an in-memory XML round trip. Only serialized properties survive, so
        /// the copy has a null Calibration and an empty cache.
        /// </summary>
        public HardwareConfiguration Duplicate()
        {
            XmlSerializer serializer = new XmlSerializer(typeof (HardwareConfiguration));
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, this);
            stream.Position = 0;
            return ((HardwareConfiguration) serializer.Deserialize(stream)).AfterLoad();
        }

        /// <summary>
        /// Four heaters at the corners (-1,-1), (1,-1), (1,1) and (-1,1), indexed 0 to 3 in that
        /// order.
        /// </summary>
        public static HardwareConfiguration CreateDefaultConfiguration()
        {
            HardwareConfiguration config = new HardwareConfiguration();
            config.LidFanFrequency = 320;
            SystemConfigManager.HeaterInfo info = new SystemConfigManager.HeaterInfo();
            info.Index = 0;
            info.X = -1;
            info.Y = -1;
            config.HeaterInfos.Add(info);
            info = new SystemConfigManager.HeaterInfo();
            info.Index = 1;
            info.X = 1;
            info.Y = -1;
            config.HeaterInfos.Add(info);
            info = new SystemConfigManager.HeaterInfo();
            info.Index = 2;
            info.X = 1;
            info.Y = 1;
            config.HeaterInfos.Add(info);
            info = new SystemConfigManager.HeaterInfo();
            info.Index = 3;
            info.X = -1;
            info.Y = 1;
            config.HeaterInfos.Add(info);
            return config;
        }

        public void ApplyCalibration(SystemConfigManager.HardwareCalibrationConfiguration cal)
        {
            calibration = cal;
            // Clears the cache so that the next GetCalibratedTemperature refits against the new
            // points; passing null turns calibration off.
            calibrationFactors = null;
        }

        public double GetCalibratedTemperature(double temperature)
        {
            // A missing, empty or mismatched point list means no calibration, and the input is
            // returned as is.
            if (calibration == null || calibration.ChipTemps == null ||
                calibration.ChuckTemps == null || calibration.ChipTemps.Length == 0 ||
                calibration.ChuckTemps.Length == 0 ||
                calibration.ChipTemps.Length != calibration.ChuckTemps.Length)
            {
                return temperature;
            }

            if (calibrationFactors == null)
            {
                // Chip temperatures are the inputs and chuck temperatures the outputs, so the fit
                // maps a chip reading to a chuck value.
                double[] x = new double[calibration.ChipTemps.Length];
                double[] y = new double[calibration.ChuckTemps.Length];
                for (int i = 0; i < x.Length; i++)
                {
                    x[i] = (double) calibration.ChipTemps[i];
                    y[i] = (double) calibration.ChuckTemps[i];
                }

                // Computed once per calibration; later calls reuse the cached coefficients.
                calibrationFactors = LeastSquareSolver.Solve(x, y, calibration.PolynomialDegree);
            }

            // If the solver gives null, the cache stays empty, so the next call tries the fit
            // again and this call returns the input unchanged.
            if (calibrationFactors != null)
            {
                return LeastSquareSolver.Evaluate(calibrationFactors, (double) temperature);
            }
            return temperature;
        }
    }
}

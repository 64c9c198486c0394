using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Systems.SystemConfigManager;
using System.IO;

namespace FunctionalControls.Thermocycler
{
    /// <summary>
    /// Class to hold general Thermocycler setup information.
    /// </summary>
    public class HardwareConfiguration
    {
    
        /// <summary>
        /// Gets or sets the AckTimeout
        /// </summary>
        public int AckTimeout
        {
            get { return ackTimeout; }
            set { ackTimeout = value; }
        }
        /// <summary>
        /// Gets or sets the CommandTimeout
        /// </summary>
        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }
        /// <summary>
        /// Gets or sets the BoardSerialPort
        /// </summary>
        public string BoardSerialPort
        {
            get { return boardSerialPort; }
            set { boardSerialPort = value; }
        }
        /// <summary>
        /// Gets or sets the BoardSerialPortSpeed
        /// </summary>
        public int BoardSerialPortSpeed
        {
            get { return boardSerialPortSpeed; }
            set { boardSerialPortSpeed = value; }
        }
        /// <summary>
        /// Gets or sets the BarcodeReaderSerialPort
        /// </summary>
        public string BarcodeReaderSerialPort
        {
            get { return barcodeReaderSerialPort; }
            set { barcodeReaderSerialPort = value; }
        }
        /// <summary>
        /// Gets or sets the BarcodeReaderSerialPortSpeed
        /// </summary>
        public int BarcodeReaderSerialPortSpeed
        {
            get { return barcodeReaderSerialPortSpeed; }
            set { barcodeReaderSerialPortSpeed = value; }
        }
        /// <summary>
        /// Gets or sets the BoardResetLine
        /// </summary>
        public int BoardResetLine
        {
            get { return boardResetLine; }
            set { boardResetLine = value; }
        }
        /// <summary>
        /// Gets or sets the BarcodeReaderPowerLine
        /// </summary>
        public int BarcodeReaderPowerLine
        {
            get { return barcodeReaderPowerLine; }
            set { barcodeReaderPowerLine = value; }
        }
        /// <summary>
        /// Gets or sets the BarcodeReaderLightLine
        /// </summary>
        public int BarcodeReaderLightLine
        {
            get { return barcodeReaderLightLine; }
            set { barcodeReaderLightLine = value; }
        }
        /// <summary>
        /// Gets or sets the BootDelay
        /// </summary>
        public int BootDelay
        {
            get { return bootDelay; }
            set { bootDelay = value; }
        }
        /// <summary>
        /// Gets or sets the VacuumReleaseDelay
        /// </summary>
        public int VacuumReleaseDelay
        {
            get { return vacuumReleaseDelay; }
            set { vacuumReleaseDelay = value; }
        }
        /// <summary>
        /// Gets or sets the VacuumEngageDelay
        /// </summary>
        public int VacuumEngageDelay
        {
            get { return vacuumEngageDelay; }
            set { vacuumEngageDelay = value; }
        }
        /// <summary>
        /// Gets or sets the VacuumThreshold
        /// </summary>
        public decimal VacuumThreshold
        {
            get { return vacuumThreshold; }
            set { vacuumThreshold = value; }
        }
        /// <summary>
        /// Gets or sets the HasBarcode
        /// </summary>
        public bool HasBarcode
        {
            get { return hasBarcode; }
            set { hasBarcode = value; }
        }
        /// <summary>
        /// Gets or sets the SupportedChips
        /// </summary>
        public List<string> SupportedChips
        {
            get { return supportedChips; }
            set { supportedChips = value; }
        }
        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Gets or sets the HeaterInfos
        /// </summary>
        public List<HeaterInfo> HeaterInfos
        {
            get { return heaterInfos; }
            set { heaterInfos = value; }
        }
        /// <summary>
        /// Gets or sets the LidFanFrequency
        /// </summary>
        public int LidFanFrequency
        {
            get { return lidFanFrequency; }
            set { lidFanFrequency = value; }
        }
        /// <summary>
        /// Gets or sets the LidFanThreshold
        /// </summary>
        public int LidFanThreshold
        {
            get { return lidFanThreshold; }
            set { lidFanThreshold = value; }
        }
        /// <summary>
        /// Gets or sets the HeakSinkFanThreshold
        /// </summary>
        public int HeakSinkFanThreshold
        {
            get { return heakSinkFanThreshold; }
            set { heakSinkFanThreshold = value; }
        }
        /// <summary>
        /// Gets or sets the ChassisFanThreshold
        /// </summary>
        public int ChassisFanThreshold
        {
            get { return chassisFanThreshold; }
            set { chassisFanThreshold = value; }
        }

        /// <summary>
        /// Gets the Calibration
        /// </summary>
        [XmlIgnore]
        public HardwareCalibrationConfiguration Calibration
        {
            get { return calibration; }
        }

        /// <summary>
        /// XmlSerializer creates the object with the default constructor first, so these initial
        /// values remain for any element missing from the file.
        /// </summary>
        private int ackTimeout = 5000;
        private int commandTimeout = 5000;
        private string boardSerialPort = "COM2";
        private int boardSerialPortSpeed = 57600;
        private string barcodeReaderSerialPort = "COM3";
        private int barcodeReaderSerialPortSpeed = 19200;
        private int boardResetLine = 0;
        private int barcodeReaderPowerLine = 2;
        private int barcodeReaderLightLine = 1;
        private int bootDelay = 6;
        private int vacuumReleaseDelay = 3;
        private int vacuumEngageDelay = 3;
        private decimal vacuumThreshold = 10M;
        // Chip model has barcode
        private bool hasBarcode = false;
        // Chip model barcode supported list
        private List<string> supportedChips = new List<string>();
        /// <summary>
        /// Name has no default and stays null unless it is set or loaded.
        /// </summary>
        private string name;
        private List<HeaterInfo> heaterInfos = new List<HeaterInfo>();
        private int lidFanFrequency = 300;
        private int lidFanThreshold = 100;
        private int heakSinkFanThreshold = 10;
        private int chassisFanThreshold = 10;
        //PCR Cal Settings
        [XmlIgnore]
        private HardwareCalibrationConfiguration calibration;
        /// <summary>
        /// The cached fit results depend on the current calibration and are cleared whenever it
        /// changes.
        /// </summary>
        [XmlIgnore]
        private double[] calibrationFactors = null;
        [XmlIgnore]
        private double[] inverseCalibrationFactors = null;

        /// <summary>
        /// Completes the configuration after it has been loaded.
        /// </summary>
        /// <returns>The <see cref="HardwareConfiguration"/></returns>
        public HardwareConfiguration AfterLoad()
        {
            // Both Load and Duplicate pass their result through here. It currently changes nothing
            // and returns the same instance so calls can be chained.
            return this;
        }
      
        /// <summary>
        /// Loads using the specified path
        /// </summary>
        /// <param name="path">The path<see cref="string"/></param>
        /// <returns> The <see cref="HardwareConfiguration"/></returns>
        public static HardwareConfiguration Load(string path)
        {
            // Only serialized properties are restored. Calibration is not saved or loaded, so it
            // has to be applied again after every Load.
            return ((HardwareConfiguration)Storage.LoadXml(typeof(HardwareConfiguration), path)).AfterLoad();
        }
        /// <summary>
        /// Saves using the specified path
        /// </summary>
        /// <param name="path">The path<see cref="string"/></param>
        public void Save(string path)
        {
            Storage.SaveXml(this, path);
        }
        /// <summary>
        /// Checks whether the chip with the specified barcode is supported.
        /// </summary>
        /// <param name="barcode">The barcode<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool SupportsChip(string barcode)
        {
            // A chip is accepted whenever barcodes are off, no prefixes are listed, or the barcode
            // is null or empty; only a non-empty barcode checked against a non-empty list can be
            // rejected.
            if (!hasBarcode)
                return true;

            if (supportedChips.Count == 0 || String.IsNullOrEmpty(barcode))
                return true;

            // Entries are prefixes, not whole barcodes, and the first match accepts the chip. The
            // single-argument StartsWith compares using the current culture.
            foreach (var prefix in supportedChips)
            {
                if (barcode.StartsWith(prefix))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Duplicates this instance of HardwareConfiguration.
        /// </summary>
        /// <returns>The <see cref="HardwareConfiguration"/></returns>
        public HardwareConfiguration Duplicate()
        {

            HardwareConfiguration retVal;
            //copy  

            XmlSerializer serializer = new XmlSerializer(typeof(HardwareConfiguration));

            // The copy is a round trip through XmlSerializer, so lists and heater entries are new
            // objects. Calibration is not serialized, so the copy has no calibration and converts
            // temperatures unchanged until ApplyCalibration is called on it.
            MemoryStream ms = new MemoryStream();

            serializer.Serialize(ms, this);

            // The stream must be rewound after writing; otherwise Deserialize starts reading at
            // the end.
            ms.Position = 0;

            retVal = (HardwareConfiguration)serializer.Deserialize(ms);

            return retVal.AfterLoad();
        }

        /// <summary>
        /// Creates the default configuration.
        /// </summary>
        /// <returns>The <see cref="HardwareConfiguration"/></returns>
        public static HardwareConfiguration CreateDefaultConfiguration()
        {
            HardwareConfiguration retVal = new HardwareConfiguration();

            // The lid fan frequency here differs from the field's initial value of 300. A config
            // built this way therefore differs from one created with new or loaded from a file
            // that lacks that element.
            retVal.LidFanFrequency = 320;
            retVal.LidFanThreshold = 100;
            retVal.HeakSinkFanThreshold = 10;
            retVal.ChassisFanThreshold = 10;

            // Four heaters are placed at the corners at plus or minus one on each axis, with
            // indices 0 to 3 running around the corners in order.
            HeaterInfo hinfo = new HeaterInfo();
            hinfo.Index = 0;
            hinfo.X = -1;
            hinfo.Y = -1;
            retVal.HeaterInfos.Add(hinfo);

            hinfo = new HeaterInfo();
            hinfo.Index = 1;
            hinfo.X = 1;
            hinfo.Y = -1;
            retVal.HeaterInfos.Add(hinfo);

            hinfo = new HeaterInfo();
            hinfo.Index = 2;
            hinfo.X = 1;
            hinfo.Y = 1;
            retVal.HeaterInfos.Add(hinfo);

            hinfo = new HeaterInfo();
            hinfo.Index = 3;
            hinfo.X = -1;
            hinfo.Y = 1;
            retVal.HeaterInfos.Add(hinfo);
            
            return retVal;
        }

        /// <summary>
        /// Applies the calibration using the specified cal
        /// </summary>
        /// <param name="cal">The cal<see cref="Systems.SystemConfigManager.HardwareCalibrationConfiguration"/></param>
        public void ApplyCalibration(HardwareCalibrationConfiguration cal)
        {
            // Clearing both cached fits makes the next conversion in each direction refit from the
            // new points; without this the old curves would still be used.
            this.calibration = cal;

            calibrationFactors = null;
            inverseCalibrationFactors = null;
        }
        /// <summary>
        /// Gets the chip to chuck temperature using the specified temperature.
        /// </summary>
        /// <param name="temperature">The temperature<see cref="double"/></param>
        /// <returns>The <see cref="double"/></returns>
        public double GetChipToChuckTemperature(double temperature)
        {
            // With no calibration, missing or empty point lists, or lists of unequal length, the
            // input is returned unchanged.
            if (calibration == null || calibration.ChipTemps == null || calibration.ChuckTemps == null ||
                calibration.ChipTemps.Length == 0 || calibration.ChuckTemps.Length == 0 || (calibration.ChipTemps.Length != calibration.ChuckTemps.Length))
                return temperature;

            // initialize the curve-fit factors
            if (calibrationFactors == null)
            {
                // The fit is computed once and cached. If Solve returns null, the cache stays
                // empty, so every later call refits and logs the error again.
                double[] cx = new double[calibration.ChipTemps.Length];
                double[] cy = new double[calibration.ChuckTemps.Length];
                for (int i = 0; i < cx.Length; i++)
                {
                    cx[i] = (double)calibration.ChipTemps[i];
                    cy[i] = (double)calibration.ChuckTemps[i];
                }

                // Fits chuck temperature as a polynomial of chip temperature. For example, a
                // degree 1 fit through chip 30 and 90 with chuck 32 and 95 gives chuck = 1.05 *
                // chip + 0.5, so chip 60 maps to chuck 63.5.
                calibrationFactors = DotNetMatrix.LeastSquareSolver.Solve(cx, cy, calibration.PolynomialDegree);
            }

            if (calibrationFactors != null)
            {
                return DotNetMatrix.LeastSquareSolver.Evaluate(calibrationFactors, temperature);
            }
            else
            {
                Logger.Log.AppendError("Unable to fit Calibration Data"); // problem fitting
                return temperature;
            }
        }

        /// <summary>
        /// Gets the chuck to chip temperature using the specified temperature.
        /// </summary>
        /// <param name="temperature">The temperature<see cref="double"/></param>
        /// <returns>The <see cref="double"/></returns>
        public double GetChuckToChipTemperature(double temperature)
        {
            // Same guard as the chip-to-chuck direction, so both directions agree on when
            // calibration applies.
            if (calibration == null || calibration.ChipTemps == null || calibration.ChuckTemps == null ||
                calibration.ChipTemps.Length == 0 || calibration.ChuckTemps.Length == 0 || (calibration.ChipTemps.Length != calibration.ChuckTemps.Length))
                return temperature;

            // initialize the curve-fit factors
            if (inverseCalibrationFactors == null)
            {
                // This direction is a separate least-squares fit with the axes swapped, not the
                // algebraic inverse of the forward curve. With higher degrees or scattered points,
                // a round trip through both methods need not return the starting value.
                double[] cx = new double[calibration.ChipTemps.Length];
                double[] cy = new double[calibration.ChuckTemps.Length];
                for (int i = 0; i < cx.Length; i++)
                {
                    // chuckTemp = f(chipTemp)
                    cx[i] = (double)calibration.ChipTemps[i];
                    cy[i] = (double)calibration.ChuckTemps[i];
                }

                // solve for chipTemp = f'(chuckTemp)
                inverseCalibrationFactors = DotNetMatrix.LeastSquareSolver.Solve(cy, cx, calibration.PolynomialDegree);

                if (inverseCalibrationFactors != null)
                {
                    // The factors are logged only when a new fit succeeds, not on every
                    // conversion.
                    Logger.Log.Append(String.Format("Solved calibration length: {0}", inverseCalibrationFactors.Length));

                    for (int j = 0; j < inverseCalibrationFactors.Length; j++)
                        Logger.Log.Append(String.Format("Solved calibration factor {0}: {1}", j, inverseCalibrationFactors[j]));
                }
            }

            if (inverseCalibrationFactors != null)
            {
                // evaluate to get chipTemp = f(chuckTemp)
                return DotNetMatrix.LeastSquareSolver.Evaluate(inverseCalibrationFactors, temperature);
            }
            else
            {
                Logger.Log.AppendError("Unable to fit Calibration Data"); // problem fitting
                return temperature;
            }
        }
    }

    /// <summary>
    /// Defines the <see cref="TCObject" />
    /// </summary>
    [Serializable]
    public class TCObject
    {
        /// <summary>
        /// The fields are protected so derived classes can set them directly without going through
        /// the properties.
        /// </summary>
        protected string name;
        protected int index;

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Gets or sets the Index
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }
    }
}

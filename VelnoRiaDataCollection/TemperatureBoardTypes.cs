/*
 * Defines serializable calibration records and the board configuration that holds lists of them,
 * plus conversions that scale raw ADC counts by a reference value. A calibration point pairs a
 * temperature with an array of values. Coefficient records hold a coefficient array with an Sns
 * number, plus a table number for calibration tables, and render the array as one delimited
 * string. In the configuration, the calibration points and both calibration coefficient tables can
 * only be filled in place, while the uniformity and spatial-array tables can also be replaced
 * whole.
 */
using System;
using System.Collections.Generic;

namespace VelnoRiaDataCollection
{
    /* Type used to load from csv containing the Calibration Temperature Points */
    [Serializable]
    public class TemperatureBoardCalibrationPoint
    {
        public double Temperature { get; set; }
        public double[] Values { get; set; }
    }

    /* Type used to serialize Calibration Coefficients */
    [Serializable]
    public partial class TemperatureBoardCalCoefficientsRecord
    {
        public double[] Coefficients { get; set; }
        public int Table { get; set; }
        public int Sns { get; set; }
        /// <summary>
        /// Joins the coefficients with serializedDelimiter; with a comma, {1.5, 2} becomes "1.5,2".
        /// A null Coefficients array makes String.Join throw ArgumentNullException.
        /// </summary>
        public string AllCoefficients => String.Join(serializedDelimiter, Coefficients);
    }

    /* Type used to serialize Spatial Array Coefficients */
    [Serializable]
    public partial class TemperatureBoardSACompensationCoefficientsRecord
    {
        public double[] Coefficients { get; set; }
        public int Sns { get; set; }
        public string AllCoefficients => String.Join(serializedDelimiter, Coefficients);
    }

    /* Uniformity Coefficients used to serialize */
    [Serializable]
    public partial class TemperatureBoardUniCoefficientsRecord
    {
        public double[] Coefficients { get; set; }
        public int Sns { get; set; }
        public string AllCoefficients => String.Join(serializedDelimiter, Coefficients);
    }

    /* Type used to serialize temperature board information */
    [Serializable]
    public class TemperatureBoardConfiguration
    {
        private const double maxADCValue = 268435456.0;
        private const double currentFeedbackMaxADCValue = 7864320.0;

        public int SerialNumber { get; set; }
        public DateTime CalibrationDate { get; set; }
        public int SensorCount { get; set; }
        public int SensorType { get; set; }
        public int SavedDataType { get; set; }
        public string IHSType { get; set; }
        public int UniformityCompensationType { get; set; }
        public int SACompensationType { get; set; }
        /// <summary>
        /// No setter, so callers add points to the list created at construction.
        /// </summary>
        public List<TemperatureBoardCalibrationPoint> Calibrations {
            get { return calibrations; }
        }
        public List<TemperatureBoardUniCoefficientsRecord> UniCoffTable {
            get { return uniCoffTable; }
            set { uniCoffTable = value;}
        }
        public List<TemperatureBoardCalCoefficientsRecord> CalibCoffTable1 {
            get { return calibCoffTable1; }
        }
        public List<TemperatureBoardCalCoefficientsRecord> CalibCoffTable2 {
            get { return calibCoffTable2; }
        }
        public List<TemperatureBoardSACompensationCoefficientsRecord> SACompCoffTable1 {
            get { return saCompCoffTable1; }
            set { saCompCoffTable1 = value; }
        }
        public List<TemperatureBoardSACompensationCoefficientsRecord> SACompCoffTable2 {
            get { return saCompCoffTable2; }
            set { saCompCoffTable2 = value; }
        }

        public double GetRTDValue(double rawValue, double reference)
        {
            // Scales the reference by the count's fraction of maxADCValue; a raw count of
            // 134217728 with reference 1000 gives 500.
            return (reference * rawValue / maxADCValue);
        }
        public double GetLogThermistorValue(double rawValue, double reference)
        {
            // Natural log of the same scaled value; a raw count of zero gives negative infinity
            // and a negative count gives NaN.
            return Math.Log(reference * rawValue / maxADCValue);
        }
        public double GetLogThermistorValue(double rawValue, double parallelResistor, double reference)
        {
            // Uses the smaller currentFeedbackMaxADCValue divisor; reference 1000 and raw 3932160
            // give 500.
            double currentFeedbackSensorResistance = (reference * rawValue / currentFeedbackMaxADCValue);
            // Clamping keeps the denominator below from going negative; a value equal to
            // parallelResistor makes it zero, so the division and the log both give positive
            // infinity.
            if (currentFeedbackSensorResistance > parallelResistor)
                currentFeedbackSensorResistance = parallelResistor;
            // Solves the parallel-resistor relation for the resistance in parallel with
            // parallelResistor; a measured 500 with a parallel 1000 gives 1000, whose log is about
            // 6.908.
            return Math.Log(currentFeedbackSensorResistance * parallelResistor / (parallelResistor - currentFeedbackSensorResistance));
        }

        /// <summary>
        /// Each list starts empty, so the getters return a usable list unless a setter later
        /// assigns null.
        /// </summary>
        private List<TemperatureBoardCalibrationPoint> calibrations = new List<TemperatureBoardCalibrationPoint>();
        private List<TemperatureBoardUniCoefficientsRecord>  uniCoffTable = new List<TemperatureBoardUniCoefficientsRecord>();
        private List<TemperatureBoardCalCoefficientsRecord>  calibCoffTable1 = new List<TemperatureBoardCalCoefficientsRecord>();
        private List<TemperatureBoardCalCoefficientsRecord>  calibCoffTable2 = new List<TemperatureBoardCalCoefficientsRecord>();
        private List<TemperatureBoardSACompensationCoefficientsRecord>  saCompCoffTable1 = new List<TemperatureBoardSACompensationCoefficientsRecord>();
        private List<TemperatureBoardSACompensationCoefficientsRecord>  saCompCoffTable2 = new List<TemperatureBoardSACompensationCoefficientsRecord>();
    }
}

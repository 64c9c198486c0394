using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Systems.SystemConfigManager
{
    /// <summary>
    /// One thermocycler heater and its corner on the chuck (X and Y are -1 or 1).
    /// </summary>
    [Serializable]
    public class HeaterInfo
    {
        public int Index;
        public int X;
        public int Y;
    }

    /// <summary>
    /// Correction factors of one heater: A * t^2 + B * t + C.
    /// </summary>
    [Serializable]
    public class HeaterCalibration
    {
        public int Index;
        public decimal A;
        public decimal B;
        public decimal C;
    }

    /// <summary>
    /// Thermocycler calibration: chip against chuck temperatures (fitted with a polynomial of
    /// PolynomialDegree), the heater factors and the current and ramp-rate adjusts. Kept as XML in
    /// the TC calibration file and as a binary copy in the board's EEPROM; GetCode1/GetCode2 tell
    /// whether the two hold the same calibration.
    /// </summary>
    [Serializable]
    public class HardwareCalibrationConfiguration
    {
        public decimal[] ChipTemps;
        public decimal[] ChuckTemps;
        public decimal[] DefaultTemps;
        public decimal AmbientTemp;
        public int PolynomialDegree;
        public List<HeaterCalibration> HeaterCalibrations = new List<HeaterCalibration>();
        public decimal HeatingAdjust;
        public decimal CoolingAdjust;
        public decimal HeatingRampRateDelta;
        public decimal CoolingRampRateDelta;

        public static HardwareCalibrationConfiguration Load(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(HardwareCalibrationConfiguration));
            using (FileStream stream = File.OpenRead(path))
            {
                return (HardwareCalibrationConfiguration)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Chip and chuck temperatures equal at the standard points, so temperatures pass through
        /// unchanged; no heater factors.
        /// </summary>
        public static HardwareCalibrationConfiguration CreateDefaultConfiguration()
        {
            HardwareCalibrationConfiguration config = new HardwareCalibrationConfiguration();
            config.DefaultTemps = new decimal[] { 10, 35, 60, 95 };
            config.ChipTemps = new decimal[] { 10, 35, 60, 95 };
            config.ChuckTemps = new decimal[] { 10, 35, 60, 95 };
            config.PolynomialDegree = 2;
            return config;
        }

        /// <summary>
        /// Low and high halves of a 32-bit FNV-1a hash over the temperature points, the degree and
        /// the heater factors; the adjusts are stored on the board apart and are left out.
        /// </summary>
        public UInt16 GetCode1()
        {
            return (UInt16)(GetCode() & 0xFFFF);
        }

        public UInt16 GetCode2()
        {
            return (UInt16)(GetCode() >> 16);
        }

        private uint GetCode()
        {
            StringBuilder sb = new StringBuilder();
            AppendValues(sb, ChipTemps);
            AppendValues(sb, ChuckTemps);
            sb.Append(PolynomialDegree).Append('|');
            foreach (HeaterCalibration hc in HeaterCalibrations)
            {
                sb.Append(hc.Index).Append(':');
                AppendValues(sb, new decimal[] { hc.A, hc.B, hc.C });
            }
            uint hash = 2166136261;
            foreach (char c in sb.ToString())
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }

        private static void AppendValues(StringBuilder sb, decimal[] values)
        {
            if (values != null)
            {
                // Through double, so 35 and 35.0 give the same text.
                foreach (decimal v in values)
                    sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)).Append(',');
            }
            sb.Append('|');
        }
    }
}

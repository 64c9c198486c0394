/*
 * Builds calibration working state from a thermocycler hardware configuration. The constructor
 * fills the inherited temperature arrays and polynomial degree, then adds one per-heater record
 * for each heater in the configuration, keyed by that heater's index. Each per-heater record has
 * temperature and correction lists that start empty.
 */
using FunctionalControls.Thermocycler;
using System.Collections.Generic;
using Systems.SystemConfigManager;

namespace VelnoRiaDataCollection
{
    public class ActiveHardwareCalibrationInfo : HardwareCalibrationConfiguration
    {
        public List<ActiveHeaterCalibrationInfo> Heaters = new List<ActiveHeaterCalibrationInfo>();
        public int CurrentIndex { get; set; }

        public ActiveHardwareCalibrationInfo(FunctionalControls.Thermocycler.HardwareConfiguration baseConfig)
        {
            CurrentIndex = 0;
            // Configured defaults are used only when there are at least two of them; a null
            // calibration, a null array or a single value falls back to the four-point list.
            if (baseConfig.Calibration != null && baseConfig.Calibration.DefaultTemps != null && baseConfig.Calibration.DefaultTemps.Length >= 2)
            {
                DefaultTemps = baseConfig.Calibration.DefaultTemps;
            }
            else
            {
                DefaultTemps = new decimal[] { 10, 35, 60, 95 };
            }
            // Chuck and chip temperatures ignore the configuration and always get the same fixed
            // four points.
            ChuckTemps = new decimal[] { 10, 35, 60, 95 };
            ChipTemps = new decimal[] { 10, 35, 60, 95 };
            PolynomialDegree = 2;
            // Heaters keeps the order of HeaterInfos, so list position and heater Index may
            // differ.
            foreach (HeaterInfo heaterInfo in baseConfig.HeaterInfos)
            {
                ActiveHeaterCalibrationInfo newActive = new ActiveHeaterCalibrationInfo();
                newActive.Index = heaterInfo.Index;
                this.Heaters.Add(newActive);
            }

        }
    }

    public class ActiveHeaterCalibrationInfo 
    {
        public int Index { get; set; }
        public List<decimal> Temps = new List<decimal>();
        public List<decimal> Corrections = new List<decimal>();
        public decimal A;
        public decimal B;
        public decimal C;
        public decimal CurrentCorrection;
    }
}

using System;
using System.Collections.Generic;
using Pelmemex.VelnoRia.DataModel;

namespace Systems.SystemConfigManager
{
    /// <summary>
    /// Spectral cross-talk between dyes: the share of a source dye's signal that is read in the
    /// image of a target dye at equal dose. The coefficients come from the system XML kept with
    /// the chip run (SpectralCrossTalk element, children with SourceDye, TargetDye and dSlope); a
    /// pair that is not listed has no cross-talk.
    /// </summary>
    public partial class SpectralCrossTalk
    {
        private Dictionary<string, double> m_Slopes = new Dictionary<string, double>();

        /// <summary>
        /// The part of the source dye's signal to take off the target's signal: the coefficient,
        /// scaled by the dose of the target image over the dose of the source image.
        /// </summary>
        public double GetSpectralCrossTalkSlope(Dye sourceDye, double sourceDoseMeterReading, Dye targetDye, double targetDoseMeterReading)
        {
            double slope;
            if (!m_Slopes.TryGetValue(sourceDye.Name + "|" + targetDye.Name, out slope))
                return 0.0;
            return sourceDoseMeterReading > 0 ? slope * targetDoseMeterReading / sourceDoseMeterReading : slope;
        }

        /// <summary>
        /// Least-squares line read = slope * source + offset through the paired signals.
        /// </summary>
        public static void CalcSpectralCrossTalk(double[] source, double[] read, out double slope, out double offset)
        {
            int n = Math.Min(source.Length, read.Length);
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                sx += source[i];
                sy += read[i];
                sxx += source[i] * source[i];
                sxy += source[i] * read[i];
            }
            double d = n * sxx - sx * sx;
            slope = d != 0 ? (n * sxy - sx * sy) / d : 0.0;
            offset = n > 0 ? (sy - slope * sx) / n : 0.0;
        }
    }
}

using System;

using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.AnalysisEngine.ExternalLib;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public class BivariateStudent
    {
        /// <summary>
        /// quantile function for bivariate student (see K. P. Hadeler (1991) : Random Draws From the Planar Student t Distribution, OR Spektrum, Vol. 13, p 207-213) for definition
        /// The orientation of the bivariate student depends on the orientation of the Fisher-Snedecor distribution specified by Hadeler
        /// Here we adapt Hadeler's parameterization to our own
        /// As is the case with the radial gaussian distribution, the resulting distribution is isotropic (i.e. symmetric about the directions parallel to the x and y axes)
        /// </summary>
        public static double QuantileFunction(double p, double d1, double d2)
        {
            // An infinite second degree of freedom reduces to the Rayleigh (radial Gaussian)
            // quantile sqrt(-2 ln(1-p)); p=0.5 gives about 1.177.
            if (double.IsPositiveInfinity(d2))
            {
                return Math.Sqrt(-2 * Math.Log(1 - p));
            }
            else
            {
                // avoid NaN error
                if (p == 0.0)
                {
                    return 0.0;
                }
                else
                {
                    double s2 = d1; // Hadeler s2

                    // Radius is sqrt(F quantile * d1), the inverse of the CDF below, which
                    // evaluates F at Delta^2 / d1.
                    return Math.Sqrt(FisherSnedecor.QuantileFunction(p, d1, d2) * s2);
                }
            }
        }


        /// <summary>
        /// cumulative distribution function for bivariate student (see K. P. Hadeler (1991) : Random Draws From the Planar Student t Distribution, OR Spektrum, Vol. 13, p 207-213) for definition
        /// The orientation of the bivariate student depends on the orientation of the Fisher-Snedecor distribution specified by Hadeler
        /// Here we adapt Hadeler's parameterization to our own
        /// As is the case with the radial gaussian distribution, the resulting distribution is isotropic (i.e. symmetric about the directions parallel to the x and y axes)
        /// </summary>
        public static double CumulativeDistributionFunction(double Delta, double d1, double d2)
        {
            if (double.IsPositiveInfinity(d2))
            {
                // Rayleigh CDF 1 - exp(-Delta^2/2); Delta=1 gives about 0.393.
                return 1.0 - Math.Exp(-Math.Pow(Delta, 2.0) / 2.0);
            }
            else
            {
                double s2 = d1; // Hadeler s2

                return FisherSnedecor.CumulativeDistributionFunction(Math.Pow(Delta, 2.0) / s2, d1, d2);
            }
        }
    }
}

using System;

namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    /// <summary>Logarithm of the gamma function for any real argument that is not a pole.</summary>
    public static class Gamma
    {
        /// <summary>Returns log|Gamma(x)|; sign receives the sign of Gamma(x) (+1 or -1).</summary>
        public static double Log(double x, ref double sign)
        {
            if (x > 0.0)
            {
                sign = 1.0;
                return MathNet.Numerics.SpecialFunctions.GammaLn(x);
            }
            // Reflection: Gamma(x) Gamma(1 - x) = pi / sin(pi x), with Gamma(1 - x) > 0 here.
            double s = Math.Sin(Math.PI * x);
            sign = s < 0.0 ? -1.0 : 1.0;
            return Math.Log(Math.PI) - Math.Log(Math.Abs(s)) - MathNet.Numerics.SpecialFunctions.GammaLn(1.0 - x);
        }
    }
}

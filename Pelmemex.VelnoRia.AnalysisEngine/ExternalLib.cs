// The numerics library the analysis framework names ExternalLib (namespace
// Pelmemex.VelnoRia.AnalysisEngine.ExternalLib): the members called, handed on to MathNet.Numerics.
namespace Pelmemex.VelnoRia.AnalysisEngine.ExternalLib
{
    /// <summary>The F distribution with d1 and d2 degrees of freedom.</summary>
    public static class FisherSnedecor
    {
        public static double CumulativeDistributionFunction(double x, double d1, double d2)
        {
            return MathNet.Numerics.Distributions.FisherSnedecor.CDF(d1, d2, x);
        }

        public static double QuantileFunction(double p, double d1, double d2)
        {
            return MathNet.Numerics.Distributions.FisherSnedecor.InvCDF(d1, d2, p);
        }
    }

    public static class Precision
    {
        /// <summary>True when a and b agree to within double precision (relative, or absolute near 0).</summary>
        public static bool AlmostEqual(double a, double b)
        {
            return MathNet.Numerics.Precision.AlmostEqual(a, b);
        }
    }

    public static class ErrorFunction
    {
        public static double ErfInv(double z)
        {
            return MathNet.Numerics.SpecialFunctions.ErfInv(z);
        }
    }
}

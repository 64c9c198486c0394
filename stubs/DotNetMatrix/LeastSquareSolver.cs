// Stand-in for DotNetMatrix's LeastSquareSolver: least-squares polynomial fit, written from its
// callers. Coefficients come lowest order first (index 0 the offset, index 1 the slope).
using System;
using MathNet.Numerics;

namespace DotNetMatrix
{
    public static class LeastSquareSolver
    {
        public static double[] Solve(double[] x, double[] y, int degree)
        {
            return Fit.Polynomial(x, y, degree);
        }

        /// <summary>As Solve; rSquared receives the coefficient of determination of the fit.</summary>
        public static double[] Solve(double[] x, double[] y, int degree, ref double rSquared)
        {
            double[] coeffs = Solve(x, y, degree);
            double[] fitted = new double[x.Length];
            for (int i = 0; i < x.Length; i++) fitted[i] = Evaluate(coeffs, x[i]);
            rSquared = GoodnessOfFit.CoefficientOfDetermination(fitted, y);
            return coeffs;
        }

        public static double Evaluate(double[] coeffs, double x)
        {
            return Polynomial.Evaluate(x, coeffs);
        }
    }
}

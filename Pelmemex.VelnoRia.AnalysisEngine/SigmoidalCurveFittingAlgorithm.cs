// Sigmoidal fit of one PCR amplification curve (namespace
// Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm), written from the chamber
// finder's calls: a four-parameter logistic F(t) = a + b / (1 + exp(-(t - c) / g)) is fitted by
// least squares (Levenberg-Marquardt of MathNet.Numerics), Cq is the cycle of the fit's largest second derivative (or the
// baseline intercept of the tangent at the inflection point).
using System;
using System.Linq;

namespace Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm
{
    public class PCRCurveFitting
    {
        public bool UseInterceptOfInflectionPointTangentAsCq { get; set; }
        /// <summary>First cycle (0-based) used for the fit and the baseline.</summary>
        public int BaselineStartIndex { get; set; }
        /// <summary>A curve rising less than this (relative to the largest rise given) does not amplify.</summary>
        public double RnMaxMinDiffThreshold { get; set; }
        public double CqLowerBound { get; set; }
        public double CqUpperBound { get; set; }
        public double MaximumErrorForConvergence { get; set; }
        public int xChamberIndex { get; set; }
        public int yChamberIndex { get; set; }

        /// <summary>a, b, c, g of the fit; null when no fit was made.</summary>
        public double[] Parameters { get; private set; }
        public double Cq { get; private set; }
        /// <summary>Amplification efficiency at Cq (relative increase per cycle of the fitted rise).</summary>
        public double E { get; private set; }
        /// <summary>R² of the fit.</summary>
        public double QualityScore { get; private set; }
        /// <summary>Fitted fluorescence at Cq and at the inflection point, baseline removed.</summary>
        public double F_Cq { get; private set; }
        public double F_m { get; private set; }
        /// <summary>The curve less the fitted baseline a.</summary>
        public double[] dRn { get; private set; }

        /// <summary>
        /// Fits the curve; false (Cq NaN) when it does not rise by RnMaxMinDiffThreshold of
        /// maxCurveExpression, the fit fails or Cq falls outside [CqLowerBound, CqUpperBound].
        /// </summary>
        public bool RunFirstDerivative(double[] curve, double maxCurveExpression)
        {
            Parameters = null;
            Cq = E = QualityScore = F_Cq = F_m = double.NaN;
            int start = Math.Min(BaselineStartIndex, curve.Length - 1);
            double[] t = Enumerable.Range(start, curve.Length - start).Select(i => (double)i).ToArray();
            double[] f = curve.Skip(start).ToArray();
            double min = f.Min(), max = f.Max();
            dRn = curve.Select(v => v - min).ToArray();
            if (maxCurveExpression <= 0 || (max - min) / maxCurveExpression < RnMaxMinDiffThreshold || t.Length < 5)
            {
                return false;
            }
            // start: baseline at the minimum, rise to the maximum, midpoint where half the rise is reached
            double c0 = t[Array.FindIndex(f, v => v >= min + (max - min) / 2)];
            Func<double, double, double, double, double, double> model = (x, a, b, c, g) => a + b / (1 + Math.Exp(-(x - c) / g));
            double pa, pb, pc, pg;
            try
            {
                double[] p = LeastSquaresCurveFit.Fit((x, q) => model(x, q[0], q[1], q[2], q[3]), t, f, new double[] { min, max - min, c0, 1.5 });
                pa = p[0]; pb = p[1]; pc = p[2]; pg = Math.Abs(p[3]);
            }
            catch (Exception)
            {
                return false;
            }
            if (double.IsNaN(pc) || pg < 1e-6)
            {
                return false;
            }
            Parameters = new double[] { pa, pb, pc, pg };
            double ssRes = 0, ssTot = 0, mean = f.Average();
            for (int i = 0; i < t.Length; i++)
            {
                ssRes += Math.Pow(f[i] - model(t[i], pa, pb, pc, pg), 2);
                ssTot += Math.Pow(f[i] - mean, 2);
            }
            QualityScore = ssTot > 0 ? Math.Max(0, 1 - ssRes / ssTot) : 0;
            double cq = UseInterceptOfInflectionPointTangentAsCq ? pc - 2 * pg : pc - pg * Math.Log(2 + Math.Sqrt(3));
            F_m = model(pc, 0, pb, pc, pg);
            F_Cq = model(cq, 0, pb, pc, pg);
            E = model(cq + 1, 0, pb, pc, pg) / F_Cq - 1;
            dRn = curve.Select(v => v - pa).ToArray();
            if (cq < CqLowerBound || cq > CqUpperBound)
            {
                return false;
            }
            Cq = cq;
            return true;
        }
    }

    /// <summary>Levenberg-Marquardt least-squares fit of a model's parameters to points (MathNet.Numerics).</summary>
    internal static class LeastSquaresCurveFit
    {
        internal static double[] Fit(Func<double, double[], double> model, double[] x, double[] y, double[] start)
        {
            var build = MathNet.Numerics.LinearAlgebra.Vector<double>.Build;
            var objective = MathNet.Numerics.Optimization.ObjectiveFunction.NonlinearModel(
                (p, xs) => build.Dense(xs.Count, i => model(xs[i], p.ToArray())), build.DenseOfArray(x), build.DenseOfArray(y));
            var result = new MathNet.Numerics.Optimization.LevenbergMarquardtMinimizer(maximumIterations: 1000).FindMinimum(objective, build.DenseOfArray(start));
            return result.MinimizingPoint.ToArray();
        }
    }
}

/*
 * Fits a Gaussian mixture by variational Bayes. The constructor turns each point's valid
 * ClusterIndex into a one-hot responsibility, and Run then alternates Expectation and Maximization
 * until the responsibilities settle. Maximization asks a GaussianSufficientStatistics object, read
 * through the virtual Statistics property, for per-component counts, means and scatters. It turns
 * them into posterior parameters held in alpha_k, beta_k, nu_k, m_k and W_k, and writes centres,
 * covariances and mixing coefficients back into the shared components. Expectation reads those
 * arrays to recompute each included point's responsibilities and label, so Maximization must run
 * first, which Run ensures. Subclasses can change how points count through Weight, LogRho and
 * UpdateComponentShape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DotNetMatrix;
using MathNet.Numerics;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringAlgorithms;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing.VariationalBayesEMGMM
{
    /// <summary>
    /// Dirichlet (alpha_0) and Gaussian-Wishart (m_0, beta_0, nu_0, W_0) priors of a K component
    /// mixture; m_0_k, when set, gives each component its own prior mean.
    /// </summary>
    public class GaussianMixturePriorHyperparameters
    {
        public GaussianMixturePriorHyperparameters(double alpha_0, GeneralMatrix m_0, double beta_0, double nu_0, GeneralMatrix W_0, int K)
        {
            this.alpha_0 = alpha_0;
            this.m_0 = m_0;
            this.beta_0 = beta_0;
            this.nu_0 = nu_0;
            this.W_0 = W_0;
            this.K = K;
        }

        public double alpha_0 { get; set; }
        public GeneralMatrix m_0 { get; set; }
        public double beta_0 { get; set; }
        public double nu_0 { get; set; }
        public GeneralMatrix W_0 { get; set; }
        public int K { get; set; }
        public List<GeneralMatrix> m_0_k { get; set; }

        public GeneralMatrix PriorMean(int k)
        {
            // Falls back to the shared m_0 when no per-component list is set or when the list is
            // shorter than K. For example, with two entries and K = 3, component 2 uses m_0.
            return (m_0_k != null && k < m_0_k.Count) ? m_0_k[k] : m_0;
        }
    }

    /// <summary>
    /// Responsibility-weighted counts, means and covariances of the model's data points.
    /// N_k counts the responsibilities; WeightedN_k, x_bar and S use them times Weight(n, k).
    /// </summary>
    public class GaussianSufficientStatistics
    {
        protected readonly MixtureModel mixtureModel;

        public GaussianSufficientStatistics(GaussianMixtureModel mixtureModel) : this((MixtureModel)mixtureModel) { }

        protected GaussianSufficientStatistics(MixtureModel mixtureModel)
        {
            this.mixtureModel = mixtureModel;
        }

        public double[] N_k { get; private set; }
        public double[] WeightedN_k { get; private set; }
        public GeneralMatrix[] x_bar { get; private set; }
        public GeneralMatrix[] S { get; private set; }

        /// <summary>
        /// The default weight of 1 makes WeightedN_k equal N_k. Derived statistics can return other
        /// weights; these change the means, scatters and beta, but never N_k, which drives alpha
        /// and nu.
        /// </summary>
        protected virtual double Weight(int n, int k)
        {
            return 1.0;
        }

        public void Calculate()
        {
            List<IDataPoint> points = mixtureModel.DataPoints;
            int K = mixtureModel.MixtureComponents.Count;
            // D comes from the first point, so the model must hold at least one point, and all
            // points must have the same dimension; an empty list throws here.
            int D = points[0].Coordinates.RowDimension;
            N_k = new double[K];
            WeightedN_k = new double[K];
            x_bar = new GeneralMatrix[K];
            S = new GeneralMatrix[K];
            for (int k = 0; k < K; k++)
            {
                GeneralMatrix sum = new GeneralMatrix(D, 1);
                for (int n = 0; n < points.Count; n++)
                {
                    double r = points[n].Responsibilities[k];
                    N_k[k] += r;
                    double w = r * Weight(n, k);
                    WeightedN_k[k] += w;
                    sum.AddEquals(points[n].Coordinates.Multiply(w));
                }
                // A component with no weight keeps a zero mean instead of dividing by zero; S
                // below does the same.
                x_bar[k] = WeightedN_k[k] > 0.0 ? sum.MultiplyEquals(1.0 / WeightedN_k[k]) : sum;
                GeneralMatrix scatter = new GeneralMatrix(D, D);
                for (int n = 0; n < points.Count; n++)
                {
                    double w = points[n].Responsibilities[k] * Weight(n, k);
                    // Zero weights are skipped so the outer product is formed only for points that
                    // contribute to this component.
                    if (w == 0.0)
                    {
                        continue;
                    }
                    GeneralMatrix d = points[n].Coordinates - x_bar[k];
                    scatter.AddEquals((d * d.Transpose()).MultiplyEquals(w));
                }
                // S is the weighted covariance about x_bar, divided by WeightedN_k rather than by
                // WeightedN_k - 1.
                S[k] = WeightedN_k[k] > 0.0 ? scatter.MultiplyEquals(1.0 / WeightedN_k[k]) : scatter;
            }
        }
    }

    /// <summary>
    /// Variational Bayes EM fit of a Gaussian mixture (Bishop, PRML 10.2). Points start from their
    /// ClusterIndex (one-hot responsibilities); points without a valid index take no part in the
    /// fit and keep index -1. Components, mixing coefficients and the points' labels are updated in
    /// place: Center = m_k, Covariance = (nu_k W_k)^-1, pi_k = alpha_k / sum(alpha).
    /// </summary>
    public class VariationalBayesEMGMMClusteringAlgorithm : ClusteringAlgorithmBase
    {
        /// <summary>
        /// Convergence threshold, compared with the largest change of any single responsibility in
        /// one E step.
        /// </summary>
        private const double Tolerance = 1e-6;
        protected readonly List<IDataPoint> dataPoints;
        protected readonly List<IMixtureComponent> mixtureComponents;
        protected readonly GaussianMixturePriorHyperparameters priors;
        protected readonly GeneralMatrix mixingCoefficients;
        protected readonly int K;
        protected readonly int D;
        /// <summary>
        /// included[n] marks points whose starting ClusterIndex lay in 0..K-1; only these points
        /// are relabelled by Expectation.
        /// </summary>
        protected readonly bool[] included;
        protected double[] alpha_k, beta_k, nu_k;
        protected GeneralMatrix[] m_k, W_k;

        public VariationalBayesEMGMMClusteringAlgorithm(List<IDataPoint> dataPoints, List<IMixtureComponent> mixtureComponents,
            GaussianMixturePriorHyperparameters priors, GeneralMatrix mixingCoefficients)
        {
            this.dataPoints = dataPoints;
            this.mixtureComponents = mixtureComponents;
            this.priors = priors;
            this.mixingCoefficients = mixingCoefficients;
            K = mixtureComponents.Count;
            // The dimension is taken from the prior mean, so point coordinates must be D x 1 and
            // W_0 must be D x D.
            D = priors.m_0.RowDimension;
            included = new bool[dataPoints.Count];
            for (int n = 0; n < dataPoints.Count; n++)
            {
                IDataPoint point = dataPoints[n];
                if (point.NumberOfMixtureComponents != K)
                {
                    point.NumberOfMixtureComponents = K;
                }
                included[n] = point.ClusterIndex >= 0 && point.ClusterIndex < K;
                if (included[n])
                {
                    // A valid label becomes a one-hot start with full weight, and the first
                    // Maximization builds the posteriors from it.
                    point.Responsibilities[point.ClusterIndex] = 1.0;
                    point.r_nk = 1.0;
                }
            }
        }

        public event MixtureModelRepaintEventHandler MixtureModelRepaint;

        /// <summary>
        /// Must be set before Run or Maximization, since both call Calculate on it; it should cover
        /// the same points and components as this algorithm.
        /// </summary>
        public GaussianSufficientStatistics GaussianSufficientStatistics { get; set; }

        protected virtual GaussianSufficientStatistics Statistics { get { return GaussianSufficientStatistics; } }

        /// <summary>Posterior Dirichlet and Gaussian-Wishart parameters from the current responsibilities.</summary>
        public void Maximization()
        {
            GaussianSufficientStatistics stats = Statistics;
            stats.Calculate();
            alpha_k = new double[K];
            beta_k = new double[K];
            nu_k = new double[K];
            m_k = new GeneralMatrix[K];
            W_k = new GeneralMatrix[K];
            // W_0 is inverted once per M step and the result is shared by all components.
            GeneralMatrix W_0_inv = priors.W_0.Inverse();
            double alphaSum = 0.0;
            for (int k = 0; k < K; k++)
            {
                double N = stats.N_k[k];
                double Nw = stats.WeightedN_k[k];
                GeneralMatrix m_0 = priors.PriorMean(k);
                // Counts add to alpha and nu, while weighted counts add to beta (PRML 10.58 to
                // 10.63). For example, beta_0 = 1 and Nw = 4 give beta_k = 5 and m_k = (m_0 + 4
                // x_bar)/5, a mean pulled a fifth of the way back toward the prior.
                alpha_k[k] = priors.alpha_0 + N;
                beta_k[k] = priors.beta_0 + Nw;
                nu_k[k] = priors.nu_0 + N;
                m_k[k] = (m_0.Multiply(priors.beta_0) + stats.x_bar[k].Multiply(Nw)).MultiplyEquals(1.0 / beta_k[k]);
                GeneralMatrix d = stats.x_bar[k] - m_0;
                // The inverse of W_k sums the inverse prior scale, the weighted scatter, and the
                // outer product of the gap between the data mean and the prior mean, scaled by
                // beta_0 Nw/(beta_0 + Nw).
                GeneralMatrix W_inv = W_0_inv + stats.S[k].Multiply(Nw)
                    + (d * d.Transpose()).MultiplyEquals(priors.beta_0 * Nw / (priors.beta_0 + Nw));
                W_k[k] = W_inv.Inverse();
                IGaussianMixtureComponent component = (IGaussianMixtureComponent)mixtureComponents[k];
                // Center gets a copy, so later edits to the component do not alter m_k.
                component.Center = m_k[k].Copy();
                component.Covariance = W_inv.Multiply(1.0 / nu_k[k]);
                alphaSum += alpha_k[k];
            }
            for (int k = 0; k < K; k++)
            {
                // These are the expected mixing weights; for example, alpha values of 4 and 8 give
                // 1/3 and 2/3. mixingCoefficients needs at least K rows.
                mixingCoefficients[k, 0] = alpha_k[k] / alphaSum;
            }
            // Subclass hook, called after all components and coefficients have been updated.
            UpdateComponentShape();
        }

        /// <summary>New responsibilities; returns the largest change of any responsibility.</summary>
        public double Expectation()
        {
            double alphaSum = 0.0;
            for (int k = 0; k < K; k++) alphaSum += alpha_k[k];
            double[] ElnPi = new double[K];
            double[] ElnLambda = new double[K];
            for (int k = 0; k < K; k++)
            {
                // Expected log weight and expected log precision determinant, from PRML 10.65 and
                // 10.66; the digamma arguments stay positive only while nu_k > D - 1.
                ElnPi[k] = SpecialFunctions.DiGamma(alpha_k[k]) - SpecialFunctions.DiGamma(alphaSum);
                double s = D * Math.Log(2.0) + Math.Log(W_k[k].Determinant());
                for (int i = 1; i <= D; i++) s += SpecialFunctions.DiGamma((nu_k[k] + 1 - i) / 2.0);
                ElnLambda[k] = s;
            }
            double maxChange = 0.0;
            double[] lnRho = new double[K];
            for (int n = 0; n < dataPoints.Count; n++)
            {
                if (!included[n]) continue;
                IDataPoint point = dataPoints[n];
                double max = double.NegativeInfinity;
                for (int k = 0; k < K; k++)
                {
                    GeneralMatrix d = point.Coordinates - m_k[k];
                    // Expected squared distance from PRML 10.64: D/beta_k accounts for uncertainty
                    // in the mean, plus nu_k times the distance measured with W_k.
                    double quad = D / beta_k[k] + nu_k[k] * (d.Transpose() * W_k[k] * d)[0, 0];
                    lnRho[k] = LogRho(n, k, ElnPi[k], ElnLambda[k], quad);
                    max = Math.Max(max, lnRho[k]);
                }
                double sum = 0.0;
                // Subtracting the largest log rho before exponentiating keeps exp from
                // underflowing. For example, log rho values of -1000 and -1001 become 1 and 0.368,
                // which normalise to 0.731 and 0.269.
                for (int k = 0; k < K; k++) sum += Math.Exp(lnRho[k] - max);
                int best = 0;
                for (int k = 0; k < K; k++)
                {
                    double r = Math.Exp(lnRho[k] - max) / sum;
                    maxChange = Math.Max(maxChange, Math.Abs(r - point.Responsibilities[k]));
                    point.Responsibilities[k] = r;
                    // Responsibilities[best] already holds its new value, so ties keep the lower
                    // index and the label goes to the most probable component.
                    if (r > point.Responsibilities[best]) best = k;
                }
                point.ClusterIndex = best;
                // r_nk holds the responsibility of the chosen label.
                point.r_nk = point.Responsibilities[best];
            }
            return maxChange;
        }

        /// <summary>log rho_nk of PRML (10.46), quad being E[(x_n - mu_k)' Lambda_k (x_n - mu_k)].</summary>
        protected virtual double LogRho(int n, int k, double ElnPi, double ElnLambda, double quad)
        {
            // The -D/2 ln(2 pi) term is the same for every component and cancels when Expectation
            // normalises.
            return ElnPi + 0.5 * ElnLambda - 0.5 * D * Math.Log(2.0 * Math.PI) - 0.5 * quad;
        }

        protected virtual void UpdateComponentShape() { }

        /// <summary>Alternates E and M steps until no responsibility changes by more than 1e-6.</summary>
        public override bool Run(BackgroundWorker backgroundWorker)
        {
            // alpha_k stays null until the first M step, so a fresh instance first builds
            // posteriors from the one-hot starting labels; later calls to Run continue from the
            // last posteriors.
            if (alpha_k == null)
            {
                Maximization();
            }
            // With CalculateResponsibilitiesOnly set, points are relabelled once under the current
            // posteriors and the components are left as they are.
            if (CalculateResponsibilitiesOnly)
            {
                Expectation();
                return true;
            }
            for (int iteration = 0; iteration < MaximumNumberOfIterations; iteration++)
            {
                if (backgroundWorker != null && backgroundWorker.WorkerSupportsCancellation && backgroundWorker.CancellationPending)
                {
                    return false;
                }
                // The change comes from the E step, and the following M step brings posteriors and
                // components into line with the final responsibilities.
                double change = Expectation();
                Maximization();
                if (MixtureModelRepaint != null)
                {
                    MixtureModelRepaint(this, new MixtureModelRepaintEventArgs(null, null, false, iteration));
                }
                // True means the fit converged; reaching MaximumNumberOfIterations or cancelling
                // returns false, with the last state left in place.
                if (change < Tolerance)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

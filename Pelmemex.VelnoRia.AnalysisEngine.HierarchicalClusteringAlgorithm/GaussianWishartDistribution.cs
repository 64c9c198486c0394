/*
 * Scores a set of D×1 column vectors under a Gaussian–Wishart prior: it computes the log marginal
 * likelihood of the set and, for tree leaves, a confidence value per leaf. The prior
 * hyperparameters m_0, beta_0, nu_0 and W_0_inv are either passed in or learned by the single-list
 * constructor. That constructor runs a fixed number of alternating E_Step/M_Step rounds and then
 * adopts the resulting posterior as the prior. CalculateLogMarginalLikelihood reads the prior and
 * rebuilds W_k_inv through Calculate_W_k_inv, which refreshes x_bar first.
 * CalculateDataConfidences runs MAP estimation before scoring, because scoring reads mu_hat and
 * sigma_hat, and it works only on an instance built from leaves.
 */
using System;
using System.Collections.Generic;

using DotNetMatrix;

namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    public class GaussianWishartDistribution
    {
        /// <summary>
        /// Each entry is a D×1 column vector; every constructor reads D from the first entry, so
        /// the list must not be empty.
        /// </summary>
        private List<GeneralMatrix> dataList;
        /// <summary>
        /// D and N are kept as doubles because they enter the formulas directly, and they are cast
        /// to int wherever they size a matrix.
        /// </summary>
        private double D;
        private double N;
        /// <summary>
        /// MAP estimates written by CalculateMaximumAPosterioriEstimates and read by
        /// SetLeafConfidencesFromBivariateNormal, so the former must run first.
        /// </summary>
        private GeneralMatrix mu_hat;
        private GeneralMatrix sigma_hat;
        /// <summary>
        /// Set only by the constructor that takes tree nodes; the other constructors leave it null.
        /// </summary>
        private List<TreeNode> leaves;
        private const double EPSILON = 1e-12;
        /// <summary>
        /// Fixed number of E_Step/M_Step rounds; the loop runs all of them with no early stop.
        /// </summary>
        private const int MAXIMUM_NUMBER_OF_ITERATION = 30;
        /// <summary>
        /// Posterior values last written by E_Step; after learning, m_0 and W_0_inv refer to the
        /// same objects as m_k and W_k_inv.
        /// </summary>
        private GeneralMatrix m_k;
        private GeneralMatrix W_k_inv;
        private double beta_k;
        private double nu_k;

        /// <summary>
        /// Prior hyperparameters: degrees of freedom nu_0, mean scale beta_0, prior mean m_0 and
        /// inverse scale matrix W_0_inv.
        /// </summary>
        public double nu_0 { get; set; }
        public double beta_0 { get; set; }
        public GeneralMatrix m_0 { get; set; }
        public GeneralMatrix W_0_inv { get; set; }
        /// <summary>
        /// Mean of dataList, recomputed by Calculate_x_bar every time W_k_inv is built.
        /// </summary>
        public GeneralMatrix x_bar { get; set; }

        /// <summary>
        /// Learns all four prior hyperparameters from the data itself; leaves stays null, so only
        /// the likelihood methods apply to this instance.
        /// </summary>
        public GaussianWishartDistribution(List<GeneralMatrix> dataList)
        {
            this.dataList = dataList;
            this.N = this.dataList.Count;
            this.D = this.dataList[0].RowDimension;
            LearningGaussianWishartHyperParameters();
        }

        /// <summary>
        /// Uses the given prior without learning; the data list reference is stored as passed.
        /// </summary>
        public GaussianWishartDistribution(double nu_0, double beta_0, GeneralMatrix m_0,
            GeneralMatrix W_0_inv, List<GeneralMatrix> dataList)
        {
            this.nu_0 = nu_0;
            this.beta_0 = beta_0;
            this.m_0 = m_0;
            this.W_0_inv = W_0_inv;
            this.dataList = dataList;
            this.N = this.dataList.Count;
            this.D = this.dataList[0].RowDimension;
        }

        /// <summary>
        /// Collects each leaf's SubspaceData as a sample vector; every leaf must be a
        /// BayesianTreeNode, since the as-cast yields null otherwise and the property access then
        /// throws.
        /// </summary>
        public GaussianWishartDistribution(double nu_0, double beta_0, GeneralMatrix m_0,
            GeneralMatrix W_0_inv, List<TreeNode> leaves)
        {
            this.nu_0 = nu_0;
            this.beta_0 = beta_0;
            this.m_0 = m_0;
            this.W_0_inv = W_0_inv;
            this.leaves = leaves;
            this.dataList = new List<GeneralMatrix>();
            foreach (TreeNode leaf in this.leaves)
            {
                GeneralMatrix subspaceData = (leaf as BayesianTreeNode).SubspaceData;
                this.dataList.Add(subspaceData);
            }
            this.N = this.dataList.Count;
            this.D = this.dataList[0].RowDimension;
        }

        /// <summary>
        /// Returns −(N·D/2)·log π plus the log ratio of the Gaussian–Wishart normalizers between
        /// prior and posterior. Example: N = 3 and D = 2 give a first term of −3·log π ≈ −3.434.
        /// </summary>
        public double CalculateLogMarginalLikelihood()
        {
            double logPDGammaFunction = -(N * D / 2) * Math.Log(Math.PI);
            double logGaussianWishartNormalizationRatio = CalculateLogGaussianWishartNormalizationRatio();
            return logPDGammaFunction + logGaussianWishartNormalizationRatio;
        }

        /// <summary>
        /// Order matters: the MAP step sets mu_hat and sigma_hat, which the confidence step reads.
        /// </summary>
        public void CalculateDataConfidences()
        {
            CalculateMaximumAPosterioriEstimates();
            SetLeafConfidencesFromBivariateNormal();
        }

        private double CalculateLogGaussianWishartNormalizationRatio()
        {
            // Posterior counts are computed as locals here, so the nu_k and beta_k fields are left
            // unchanged.
            double nu_k = nu_0 + N;
            // The first local holds log Γ_D(nu_k/2) and the second log Γ_D(nu_0/2), so their
            // difference is the posterior-over-prior gamma ratio.
            double logGamma_Dnu_0 = LogGamma_D(nu_k / 2);
            double logGamma_Dnu_k = LogGamma_D(nu_0 / 2);
            double logGammaRatio = logGamma_Dnu_0 - logGamma_Dnu_k;

            // Math.Log returns NaN for a negative determinant and −∞ for a zero one, so W_0_inv
            // and W_k_inv need positive determinants for a finite result.
            double logDetW_0_inv = Math.Log(W_0_inv.Determinant());
            double logDetW_k_inv = Calculate_logDetW_k_inv();
            double logWishartRatio = (nu_0 / 2) * logDetW_0_inv - (nu_k / 2) * logDetW_k_inv;

            double beta_k = beta_0 + N;
            double log_beta_0 = Math.Log(beta_0);
            double log_beta_k = Math.Log(beta_k);
            // Example: beta_0 = 1, N = 3 and D = 2 give (2/2)·(log 1 − log 4) ≈ −1.386.
            double logBetaRatio = (D / 2) * (log_beta_0 - log_beta_k);

            return logGammaRatio + logWishartRatio + logBetaRatio;
        }

        /// <summary>
        /// Log of the multivariate gamma function: D(D−1)/4·log π plus the sum over i = 1..D of log
        /// Γ(alpha + (1−i)/2). Example: D = 2 and alpha = 1.5 give (1/2)·log π + log Γ(1.5) + log
        /// Γ(1).
        /// </summary>
        private double LogGamma_D(double alpha)
        {
            double logGammaMultivariate = D * (D - 1) / 4.0 * Math.Log(Math.PI);
            for (int i = 1; i <= D; i++)
            {
                double x = (2.0 * alpha + 1.0 - i) / 2.0;
                double sign = 0.0;
                logGammaMultivariate += Gamma.Log(x, ref sign);
            }
            return logGammaMultivariate;
        }

        private double Calculate_logDetW_k_inv()
        {
            GeneralMatrix W_k_inv = Calculate_W_k_inv();
            return Math.Log(W_k_inv.Determinant());
        }

        /// <summary>
        /// Posterior inverse scale: W_0_inv plus the scatter around x_bar plus the prior-mean
        /// correction. x_bar must be refreshed first because both helper sums read it.
        /// </summary>
        private GeneralMatrix Calculate_W_k_inv()
        {
            Calculate_x_bar();
            GeneralMatrix NS_k = Calculate_NS_k();
            GeneralMatrix S = Calculate_S_prior();
            GeneralMatrix W_k_inv = W_0_inv + NS_k + S;
            return W_k_inv;
        }

        private void Calculate_x_bar()
        {
            x_bar = new GeneralMatrix((int)D, 1, 0);
            // With a single vector, x_bar is bound to that vector object itself rather than to a
            // new sum.
            if (dataList.Count == 1)
            {
                x_bar = dataList[0];
            }
            else
            {
                // Example: vectors (1, 2) and (3, 6) sum to (4, 8), and scaling by 1/N = 0.5 gives
                // x_bar = (2, 4).
                for (int i = 0; i < N; i++)
                {
                    GeneralMatrix x_i = dataList[i];
                    x_bar.AddEquals(x_i);
                }
                x_bar.MultiplyEquals(1.0 / N);
            }
        }

        /// <summary>
        /// Scatter Σ(x_i − x_bar)(x_i − x_bar)ᵀ with no division by N; it is the zero matrix when N
        /// = 1.
        /// </summary>
        private GeneralMatrix Calculate_NS_k()
        {
            GeneralMatrix NS = new GeneralMatrix((int)D, (int)D, 0);
            for (int i = 0; i < N; i++)
            {
                GeneralMatrix x_i_x_bar = dataList[i].Subtract(x_bar);
                GeneralMatrix x_i_x_bar_multiply_x_i_x_bar_transpose = x_i_x_bar.Multiply(x_i_x_bar.Transpose());
                NS.AddEquals(x_i_x_bar_multiply_x_i_x_bar_transpose);
            }
            return NS;
        }

        /// <summary>
        /// Correction β0·N/(β0+N)·(m_0 − x_bar)(m_0 − x_bar)ᵀ. Example: beta_0 = 1 and N = 3 give a
        /// scale of 0.75.
        /// </summary>
        private GeneralMatrix Calculate_S_prior()
        {
            GeneralMatrix m_0_minus_x_bar = m_0.Subtract(x_bar);
            GeneralMatrix m_0_minus_x_bar_transpose = m_0_minus_x_bar.Multiply(m_0_minus_x_bar.Transpose());
            double scale = (beta_0 * N) / (beta_0 + N);
            GeneralMatrix s = m_0_minus_x_bar_transpose.MultiplyEquals(scale);
            return s;
        }

        /// <summary>
        /// Starts from the sample mean and biased covariance, alternates E_Step and M_Step for the
        /// fixed count, then keeps the last posterior as the prior. beta_0 and nu_0 keep their
        /// initialized values throughout.
        /// </summary>
        private void LearningGaussianWishartHyperParameters()
        {
            GeneralMatrix mu = CalculateSampleMean();
            GeneralMatrix S = CalculateSampleCovariance(mu);
            InitializeGaussianWishartHyperparameters(mu, S);
            for (int i = 0; i < MAXIMUM_NUMBER_OF_ITERATION; i++)
            {
                E_Step(mu, S);
                M_Step(mu, S);
            }
            ReCalculateInitialHyperparameters(mu, S);
        }

        private GeneralMatrix CalculateSampleMean()
        {
            // Per-coordinate mean that reads only column 0 of each vector.
            double[][] values = new double[(int)D][];
            for (int d = 0; d < D; d++)
            {
                values[d] = new double[1];
                double x_d = 0;
                for (int i = 0; i < N; i++)
                {
                    x_d += dataList[i].GetElement(d, 0);
                }
                values[d][0] = x_d / N;
            }
            return new GeneralMatrix(values, (int)D, 1);
        }

        /// <summary>
        /// Biased covariance: it divides by N rather than N − 1.
        /// </summary>
        private GeneralMatrix CalculateSampleCovariance(GeneralMatrix mu)
        {
            GeneralMatrix S = new GeneralMatrix((int)D, (int)D, 0);
            for (int i = 0; i < N; i++)
            {
                GeneralMatrix x_mu = dataList[i].Subtract(mu);
                GeneralMatrix x_mu_multiply_x_mu_transpose = x_mu.Multiply(x_mu.Transpose());
                S.AddEquals(x_mu_multiply_x_mu_transpose);
            }
            S.MultiplyEquals(1.0 / N);
            return S;
        }

        private void InitializeGaussianWishartHyperparameters(GeneralMatrix mu, GeneralMatrix S)
        {
            // Cloned so that M_Step's in-place writes into mu do not also change m_0.
            m_0 = (GeneralMatrix)mu.Clone();
            W_0_inv = GeneralMatrix.Identity((int)D, (int)D);
            W_0_inv.MultiplyEquals(0.0001);
            // This makes beta_0 equal 0.0001 times the average sample variance: with variances 4
            // and 6 and D = 2, trace(S·W_0_inv) = 0.001, so beta_0 = 0.0005.
            beta_0 = S.Multiply(W_0_inv).Trace() / D;
            // With nu_0 = D, M_Step's divisor nu_k − D equals N.
            nu_0 = D;
        }

        /// <summary>
        /// Conjugate update that treats mu and S as the data mean and covariance: m_k = (β0·m_0 +
        /// N·mu)/β_k and W_k_inv = W_0_inv + N·S + (β0·N/β_k)(m_0 − mu)(m_0 − mu)ᵀ.
        /// </summary>
        private void E_Step(GeneralMatrix mu, GeneralMatrix S)
        {
            nu_k = nu_0 + N;
            beta_k = beta_0 + N;

            // Multiply returns a new matrix, so AddEquals below grows that new matrix and m_0
            // stays intact.
            GeneralMatrix m_0_times_beta_0 = m_0.Multiply(beta_0);
            GeneralMatrix mu_times_N = (mu.Multiply(N));
            m_k = m_0_times_beta_0.AddEquals(mu_times_N);
            m_k.MultiplyEquals(1.0 / beta_k);

            GeneralMatrix S_times_N = S.Multiply(N);
            GeneralMatrix m_0_minus_mu = m_0.Subtract(mu);
            GeneralMatrix m_0_minus_mu_transpose = m_0_minus_mu.Multiply(m_0_minus_mu.Transpose());
            m_0_minus_mu_transpose.MultiplyEquals((beta_0 / beta_k) * N);
            W_k_inv = W_0_inv + S_times_N + m_0_minus_mu_transpose;
        }

        private void M_Step(GeneralMatrix mu, GeneralMatrix S)
        {
            // Builds new mu and S, then copies them into the caller's matrices so the next
            // E_Step reads the updated values.
            GeneralMatrix muTarget = mu;
            GeneralMatrix STarget = S;
            // The new mean blends the data mean and m_k: (N·mean + β0·m_k)/β_k.
            mu = (CalculateSampleMean().Multiply(N)) + (m_k.Multiply(beta_0));
            mu.MultiplyEquals(1.0 / beta_k);

            // The new S is (scatter around the new mu + β0(mu − m_k)(mu − m_k)ᵀ + W_k_inv)/(nu_k −
            // D).
            S = new GeneralMatrix((int)D, (int)D, 0);
            for (int i = 0; i < N; i++)
            {
                GeneralMatrix x_mu = dataList[i] - mu;
                GeneralMatrix x_mu_multiply_x_mu_transpose = x_mu.Multiply(x_mu.Transpose());
                S.AddEquals(x_mu_multiply_x_mu_transpose);
            }

            GeneralMatrix mu_minus_m_k = mu.Subtract(m_k);
            GeneralMatrix mu_minus_m_k_transpose = mu_minus_m_k.Multiply(mu_minus_m_k.Transpose());
            mu_minus_m_k_transpose.MultiplyEquals(beta_0);

            S.AddEquals(mu_minus_m_k_transpose);
            S.AddEquals(W_k_inv);

            double S_divisor = nu_k - D;
            S.MultiplyEquals(1.0 / S_divisor);
            // Rebinding the parameters above does not reach the caller, hence the element-wise
            // copy into the original objects.
            muTarget.SetMatrix(0, (int)D - 1, 0, 0, mu);
            STarget.SetMatrix(0, (int)D - 1, 0, (int)D - 1, S);
        }

        /// <summary>
        /// The final posterior becomes the prior: m_0 and W_0_inv now share the m_k and W_k_inv
        /// objects.
        /// </summary>
        private void ReCalculateInitialHyperparameters(GeneralMatrix mu, GeneralMatrix S)
        {
            m_0 = m_k;
            W_0_inv = W_k_inv;
        }

        /// <summary>
        /// Computes mu_hat = (2·Σx + β0·m_0)/(β_k + N). sigma_hat is the scatter around mu_hat plus
        /// a β_k-weighted mean correction plus W_k_inv, all divided by N + nu_k − D. Example in one
        /// dimension: data 1 and 3, m_0 = 0 and beta_0 = 2 give β_k = 4 and mu_hat = 8/6 ≈ 1.333.
        /// </summary>
        private void CalculateMaximumAPosterioriEstimates()
        {
            GeneralMatrix x_sum = new GeneralMatrix((int)D, 1, 0);
            foreach (GeneralMatrix x_i in dataList)
            {
                x_sum.AddEquals(x_i);
            }
            beta_k = beta_0 + N;
            GeneralMatrix m_0_times_beta_0 = m_0.Multiply(beta_0);
            // AddEquals works on the new matrix from Multiply, so sigma_m_0_and_x = β0·m_0 + Σx
            // and m_0 is not changed.
            GeneralMatrix sigma_m_0_and_x = m_0_times_beta_0.AddEquals(x_sum);
            mu_hat = x_sum.Add(sigma_m_0_and_x);
            mu_hat.MultiplyEquals(1.0 / (beta_k + N));
            sigma_hat = new GeneralMatrix((int)D, (int)D, 0);
            for (int i = 0; i < N; i++)
            {
                GeneralMatrix x_mu = dataList[i].Subtract(mu_hat);
                GeneralMatrix x_mu_multiply_x_mu_transpose = x_mu.Multiply(x_mu.Transpose());
                sigma_hat.AddEquals(x_mu_multiply_x_mu_transpose);
            }
            GeneralMatrix sigma = sigma_m_0_and_x.Multiply(1.0 / beta_k);
            GeneralMatrix mu_minus_sigma_m_0_and_x = mu_hat.Subtract(sigma);
            GeneralMatrix mu_minus_sigma_m_0_and_x_transpose = mu_minus_sigma_m_0_and_x.Multiply(mu_minus_sigma_m_0_and_x.Transpose());
            GeneralMatrix mu_minus_sigma_m_0_and_x_transpose_multiply_beta = mu_minus_sigma_m_0_and_x_transpose.Multiply(beta_k);
            sigma_hat.AddEquals(mu_minus_sigma_m_0_and_x_transpose_multiply_beta);
            // Calculate_W_k_inv also refreshes x_bar; this local shadows the W_k_inv field, which
            // keeps its value.
            GeneralMatrix W_k_inv = Calculate_W_k_inv();
            sigma_hat.AddEquals(W_k_inv);
            double nu_k = nu_0 + N;
            // nu_k here is a local; the divisor must be nonzero, and N = 3, nu_0 = 2, D = 2 give 3
            // + 5 − 2 = 6.
            double divisor = N + nu_k - D;
            sigma_hat.MultiplyEquals(1.0 / divisor);
        }

        /// <summary>
        /// Scores each leaf as 100·exp(−d²/2), where d² is the squared Mahalanobis distance from
        /// mu_hat taken in sigma_hat's eigenbasis. A leaf at mu_hat scores 100; projections 1 and 0
        /// with eigenvalues 1 and 4 score 100·e^−0.5 ≈ 60.7.
        /// </summary>
        private void SetLeafConfidencesFromBivariateNormal()
        {
            EigenvalueDecomposition e = sigma_hat.Eigen();
            GeneralMatrix eigenVectors = e.GetV();
            GeneralMatrix eigenValues = e.D;
            // Takes rows 0–1 of the first two eigenvector columns; the products with the 1×D row b
            // below conform only when D = 2.
            GeneralMatrix eigenVector0 = eigenVectors.GetMatrix(0, 1, 0, 0);
            GeneralMatrix eigenVector1 = eigenVectors.GetMatrix(0, 1, 1, 1);
            double eigenValue0 = eigenValues.GetElement(0, 0);
            double eigenValue1 = eigenValues.GetElement(1, 1);
            foreach (TreeNode leaf in leaves)
            {
                GeneralMatrix leafMinusMean = (leaf as BayesianTreeNode).SubspaceData;
                GeneralMatrix a = leafMinusMean - mu_hat;
                GeneralMatrix b = a.Transpose();
                GeneralMatrix x0 = b * eigenVector0;
                GeneralMatrix x1 = b * eigenVector1;
                double distance = Math.Exp(-(Math.Pow(x0.GetElement(0, 0), 2) / eigenValue0 +
                    Math.Pow(x1.GetElement(0, 0), 2) / eigenValue1) / 2) * 100;
                (leaf as BayesianTreeNode).Confidence = distance;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using DotNetMatrix;
using MathNet.Numerics;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.Common.ImagingProcessing.VariationalBayesEMGMM;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing.VariationalBayesEMSMM
{
    /// <summary>The Gaussian mixture priors plus the starting degrees of freedom nu_s_0_k of each component.</summary>
    public class StudentMixturePriorHyperparameters : GaussianMixturePriorHyperparameters
    {
        public StudentMixturePriorHyperparameters(double alpha_0, GeneralMatrix m_0, double beta_0, double nu_0, GeneralMatrix W_0, double nu_s_0, int K)
            : base(alpha_0, m_0, beta_0, nu_0, W_0, K)
        {
            nu_s_0_k = new double[K];
            for (int k = 0; k < K; k++) nu_s_0_k[k] = nu_s_0;
        }

        public double[] nu_s_0_k { get; private set; }
    }

    /// <summary>Sufficient statistics weighted by the expected scales E[u_nk] of the Student model.</summary>
    public class StudentSufficientStatistics : GaussianSufficientStatistics
    {
        public StudentSufficientStatistics(StudentMixtureModel mixtureModel) : base(mixtureModel) { }

        /// <summary>E[u_nk]; null before the first expectation step, meaning 1 everywhere.</summary>
        public double[,] E_u { get; set; }

        protected override double Weight(int n, int k)
        {
            return E_u == null ? 1.0 : E_u[n, k];
        }
    }

    /// <summary>
    /// Variational Bayes EM fit of a Student t mixture: each point has a latent scale u_nk with
    /// E[u_nk] = (nu + D) / (nu + delta²), and the degrees of freedom Nu_s of each component are
    /// re-estimated after every maximization step.
    /// </summary>
    public class VariationalBayesEMSMMClusteringAlgorithm : VariationalBayesEMGMMClusteringAlgorithm
    {
        private double[,] E_lnu;

        public VariationalBayesEMSMMClusteringAlgorithm(List<IDataPoint> dataPoints, List<IMixtureComponent> mixtureComponents,
            StudentMixturePriorHyperparameters priors, GeneralMatrix mixingCoefficients)
            : base(dataPoints, mixtureComponents, priors, mixingCoefficients) { }

        public StudentSufficientStatistics StudentSufficientStatistics { get; set; }

        protected override GaussianSufficientStatistics Statistics { get { return StudentSufficientStatistics; } }

        private double Nu(int k)
        {
            return ((IStudentMixtureComponent)mixtureComponents[k]).Nu_s;
        }

        protected override double LogRho(int n, int k, double ElnPi, double ElnLambda, double quad)
        {
            double nu = Nu(k);
            if (StudentSufficientStatistics.E_u == null)
            {
                StudentSufficientStatistics.E_u = new double[dataPoints.Count, K];
                E_lnu = new double[dataPoints.Count, K];
            }
            StudentSufficientStatistics.E_u[n, k] = (nu + D) / (nu + quad);
            E_lnu[n, k] = SpecialFunctions.DiGamma((nu + D) / 2.0) - Math.Log((nu + quad) / 2.0);
            return ElnPi + 0.5 * ElnLambda + SpecialFunctions.GammaLn((nu + D) / 2.0) - SpecialFunctions.GammaLn(nu / 2.0)
                - 0.5 * D * Math.Log(nu * Math.PI) - 0.5 * (nu + D) * Math.Log(1.0 + quad / nu);
        }

        /// <summary>
        /// Solves 1 + ln(nu/2) - psi(nu/2) + sum_n r_nk (E[ln u_nk] - E[u_nk]) / N_k = 0 for each
        /// component that holds at least one point, by bisection in [0.01, 1000].
        /// </summary>
        protected override void UpdateComponentShape()
        {
            if (E_lnu == null) return;
            for (int k = 0; k < K; k++)
            {
                double N = 0.0, c = 0.0;
                for (int n = 0; n < dataPoints.Count; n++)
                {
                    double r = dataPoints[n].Responsibilities[k];
                    N += r;
                    c += r * (E_lnu[n, k] - StudentSufficientStatistics.E_u[n, k]);
                }
                if (N < 1.0) continue;
                c /= N;
                Func<double, double> f = nu => 1.0 + Math.Log(nu / 2.0) - SpecialFunctions.DiGamma(nu / 2.0) + c;
                double lo = 0.01, hi = 1000.0;
                if (f(hi) >= 0.0) { ((IStudentMixtureComponent)mixtureComponents[k]).Nu_s = hi; continue; }
                if (f(lo) <= 0.0) { ((IStudentMixtureComponent)mixtureComponents[k]).Nu_s = lo; continue; }
                for (int i = 0; i < 100; i++)
                {
                    double mid = 0.5 * (lo + hi);
                    if (f(mid) > 0.0) lo = mid; else hi = mid;
                }
                ((IStudentMixtureComponent)mixtureComponents[k]).Nu_s = 0.5 * (lo + hi);
            }
        }
    }
}

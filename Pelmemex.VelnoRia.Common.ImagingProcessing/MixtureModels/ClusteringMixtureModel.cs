/*
 * Holds observations with per-component responsibilities, Gaussian and Student t components that
 * score a point by its squared Mahalanobis distance from the centre, and a model that bundles
 * points, components, mixing coefficients and a clustering algorithm. Both component types share
 * SquaredMahalanobis, which yields NaN when the covariance determinant is not positive. Likelihood
 * then returns density 0, and the Student CDF returns 1. The model itself computes nothing: Run
 * only forwards to the algorithm passed in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DotNetMatrix;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringAlgorithms;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel
{
    /// <summary>
    /// One observation (a D x 1 column) with its hard label, the responsibility of that label and
    /// the responsibilities for every component.
    /// </summary>
    public interface IDataPoint
    {
        GeneralMatrix Coordinates { get; }
        int ClusterIndex { get; set; }
        double r_nk { get; set; }
        int NumberOfMixtureComponents { get; set; }
        double[] Responsibilities { get; }
    }

    [Serializable]
    public class DataPoint : IDataPoint
    {
        /// <summary>
        /// Starts empty rather than null, so Responsibilities can be read before the component
        /// count is set.
        /// </summary>
        private double[] responsibilities = new double[0];

        /// <summary>
        /// An Index of -1 marks a point built without a position.
        /// </summary>
        public DataPoint(GeneralMatrix coordinates) : this(coordinates, -1) { }

        public DataPoint(GeneralMatrix coordinates, int index)
        {
            Coordinates = coordinates;
            Index = index;
            // -1 means no hard label has been assigned yet.
            ClusterIndex = -1;
        }

        public GeneralMatrix Coordinates { get; private set; }
        public int Index { get; private set; }
        public int ClusterIndex { get; set; }
        public double r_nk { get; set; }

        /// <summary>Setting it sizes the responsibilities, one per component.</summary>
        public int NumberOfMixtureComponents
        {
            get { return responsibilities.Length; }
            // Each set replaces the array with a zeroed one, so earlier responsibilities are lost
            // even when the count is unchanged; a negative count throws OverflowException.
            set { responsibilities = new double[value]; }
        }

        public double[] Responsibilities { get { return responsibilities; } }
    }

    public interface IMixtureComponent
    {
        GeneralMatrix Center { get; set; }
    }

    public interface IGaussianMixtureComponent : IMixtureComponent
    {
        GeneralMatrix Covariance { get; set; }
        double Likelihood(GeneralMatrix x);
    }

    public interface IStudentMixtureComponent : IGaussianMixtureComponent
    {
        double Nu_s { get; set; }
        double CumulativeDistributionFunction(GeneralMatrix x);
    }

    /// <summary>Multivariate normal component N(mu, sigma).</summary>
    [Serializable]
    public class GaussianMixtureComponent : IGaussianMixtureComponent
    {
        public GaussianMixtureComponent(GeneralMatrix mu, GeneralMatrix sigma)
        {
            Center = mu;
            Covariance = sigma;
        }

        public GeneralMatrix Center { get; set; }
        public GeneralMatrix Covariance { get; set; }

        /// <summary>Squared Mahalanobis distance of x from the centre, or NaN for a singular covariance.</summary>
        protected double SquaredMahalanobis(GeneralMatrix x, out double determinant)
        {
            determinant = Covariance.Determinant();
            // The negated comparison also rejects a NaN determinant, not only zero or negative
            // ones, so the inverse below is only taken for a positive determinant.
            if (!(determinant > 0.0))
            {
                return double.NaN;
            }
            GeneralMatrix d = x - Center;
            // d is D x 1, so the product is 1 x 1 and [0, 0] is the scalar; with identity
            // covariance and d = (3, 4) it is 25.
            return (d.Transpose() * Covariance.Inverse() * d)[0, 0];
        }

        /// <summary>Density at x; a component without spread (singular covariance) has density 0.</summary>
        public virtual double Likelihood(GeneralMatrix x)
        {
            double determinant;
            double delta2 = SquaredMahalanobis(x, out determinant);
            if (double.IsNaN(delta2))
            {
                return 0.0;
            }
            int D = x.RowDimension;
            // Example: D = 1, unit variance, x at the centre gives exp(0) / sqrt(2π) ≈ 0.399.
            return Math.Exp(-0.5 * delta2) / Math.Sqrt(Math.Pow(2.0 * Math.PI, D) * determinant);
        }
    }

    /// <summary>Multivariate Student t component with centre, scale matrix and Nu_s degrees of freedom.</summary>
    [Serializable]
    public class StudentMixtureComponent : GaussianMixtureComponent, IStudentMixtureComponent
    {
        public StudentMixtureComponent(GeneralMatrix mu, GeneralMatrix sigma, double nu_s) : base(mu, sigma)
        {
            Nu_s = nu_s;
        }

        public double Nu_s { get; set; }

        public override double Likelihood(GeneralMatrix x)
        {
            double determinant;
            double delta2 = SquaredMahalanobis(x, out determinant);
            // A non-positive or NaN Nu_s would make the log terms below undefined, so the density
            // is 0 instead.
            if (double.IsNaN(delta2) || !(Nu_s > 0.0))
            {
                return 0.0;
            }
            int D = x.RowDimension;
            // Computed as a log so the gamma functions cannot overflow for large Nu_s. Example: D
            // = 1, Nu_s = 1, unit scale, x at the centre gives 0 - 0.572 - 0.572 = -1.145, and exp
            // of that is 1/π ≈ 0.318.
            double logDensity = MathNet.Numerics.SpecialFunctions.GammaLn((Nu_s + D) / 2.0)
                - MathNet.Numerics.SpecialFunctions.GammaLn(Nu_s / 2.0)
                - 0.5 * D * Math.Log(Nu_s * Math.PI) - 0.5 * Math.Log(determinant)
                - 0.5 * (Nu_s + D) * Math.Log(1.0 + delta2 / Nu_s);
            return Math.Exp(logDensity);
        }

        /// <summary>
        /// Probability mass within the ellipsoid through x: delta²/D follows an F(D, Nu_s) law.
        /// </summary>
        public double CumulativeDistributionFunction(GeneralMatrix x)
        {
            double determinant;
            double delta2 = SquaredMahalanobis(x, out determinant);
            if (double.IsNaN(delta2) || !(Nu_s > 0.0))
            {
                // A degenerate component or invalid Nu_s reports the full mass, 1.
                return 1.0;
            }
            int D = x.RowDimension;
            // Example: D = 2 and delta² = 4 evaluate the F(2, Nu_s) distribution at 2.
            return MathNet.Numerics.Distributions.FisherSnedecor.CDF(D, Nu_s, delta2 / D);
        }
    }

    /// <summary>
    /// Data points, components and their mixing coefficients (a K x 1 matrix), fitted by the
    /// clustering algorithm (none for a model that is only evaluated).
    /// </summary>
    public class MixtureModel
    {
        public MixtureModel(List<IDataPoint> dataPoints, ClusteringAlgorithmBase clusteringAlgorithm,
            GeneralMatrix mixingCoefficients, List<IMixtureComponent> mixtureComponents)
        {
            DataPoints = dataPoints;
            ClusteringAlgorithm = clusteringAlgorithm;
            MixingCoefficients = mixingCoefficients;
            MixtureComponents = mixtureComponents;
        }

        public List<IDataPoint> DataPoints { get; private set; }
        public ClusteringAlgorithmBase ClusteringAlgorithm { get; private set; }
        public GeneralMatrix MixingCoefficients { get; private set; }
        public List<IMixtureComponent> MixtureComponents { get; private set; }

        public IDataPoint GetDataPoint(int index)
        {
            // The List indexer throws ArgumentOutOfRangeException for an index outside the points.
            return DataPoints[index];
        }

        /// <summary>Fits the model; false when the algorithm did not converge or was cancelled.</summary>
        public bool Run(BackgroundWorker backgroundWorker = null)
        {
            // The worker, null included, is passed through unchanged, and the result is whatever
            // the algorithm returns.
            return ClusteringAlgorithm.Run(backgroundWorker);
        }
    }

    public class GaussianMixtureModel : MixtureModel
    {
        public GaussianMixtureModel(List<IDataPoint> dataPoints, ClusteringAlgorithmBase clusteringAlgorithm,
            GeneralMatrix mixingCoefficients, List<IMixtureComponent> mixtureComponents)
            : base(dataPoints, clusteringAlgorithm, mixingCoefficients, mixtureComponents) { }
    }

    public class StudentMixtureModel : MixtureModel
    {
        public StudentMixtureModel(List<IDataPoint> dataPoints, ClusteringAlgorithmBase clusteringAlgorithm,
            GeneralMatrix mixingCoefficients, List<IMixtureComponent> mixtureComponents)
            : base(dataPoints, clusteringAlgorithm, mixingCoefficients, mixtureComponents) { }
    }
}

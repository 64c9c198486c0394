// Bayesian genotyping clustering of two-dye SNP data (namespace
// Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms), written from the chamber
// finder's calls: data filters take out the points near the no-template (NTC) centre, then a
// three-component variational-Bayes mixture (ImagingProcessing's VariationalBayesEM[G|S]MM) is fitted and its
// components are named allele X, XY and Y by their angle (X along the first dye axis).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DotNetMatrix;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.Common.ImagingProcessing.VariationalBayesEMGMM;
using Pelmemex.VelnoRia.Common.ImagingProcessing.VariationalBayesEMSMM;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms
{
    public enum StatisticalDistributionType
    {
        Gaussian,
        UsingTCorrelation,
    }

    /// <summary>Distribution fitted to the genotype clusters, the angle and the channel data.</summary>
    public class StatisticalDistributionOptions
    {
        public StatisticalDistributionType DiploidDistributionType { get; set; }
        public StatisticalDistributionType AngleDistributionType { get; set; }
        public StatisticalDistributionType ChannelDistributionType { get; set; }
    }

    /// <summary>A filter that takes data points out of the clustering (their ClusterIndex set to -1).</summary>
    public interface IDataFilter
    {
        bool UseFilter { get; set; }

        void Apply(List<IDataPoint> dataPoints);
    }

    public interface IDataFilterService
    {
        void AddFilter(IDataFilter filter);

        /// <summary>Runs every filter in use, in the order added.</summary>
        void Apply(List<IDataPoint> dataPoints);
    }

    public class DataFilterService : IDataFilterService
    {
        private readonly List<IDataFilter> m_filters = new List<IDataFilter>();

        public void AddFilter(IDataFilter filter)
        {
            m_filters.Add(filter);
        }

        public void Apply(List<IDataPoint> dataPoints)
        {
            foreach (IDataFilter filter in m_filters)
            {
                if (filter.UseFilter) filter.Apply(dataPoints);
            }
        }
    }

    /// <summary>Base of the filters that work around the NTC centre.</summary>
    public abstract class NTCCenterFilter : IDataFilter
    {
        protected readonly double m_x, m_y;

        protected NTCCenterFilter(double ntcCenterX, double ntcCenterY)
        {
            m_x = ntcCenterX;
            m_y = ntcCenterY;
        }

        public bool UseFilter { get; set; }

        public abstract void Apply(List<IDataPoint> dataPoints);

        protected double Distance(IDataPoint p)
        {
            return Math.Sqrt(Math.Pow(p.Coordinates[0, 0] - m_x, 2) + Math.Pow(p.Coordinates[1, 0] - m_y, 2));
        }
    }

    /// <summary>Takes out points no farther from the origin than the NTC centre (no signal).</summary>
    public class NullDataFilter : NTCCenterFilter
    {
        public NullDataFilter(double ntcCenterX, double ntcCenterY) : base(ntcCenterX, ntcCenterY) { }

        public override void Apply(List<IDataPoint> dataPoints)
        {
            double r = Math.Sqrt(m_x * m_x + m_y * m_y);
            foreach (IDataPoint p in dataPoints)
            {
                if (Math.Sqrt(p.Coordinates[0, 0] * p.Coordinates[0, 0] + p.Coordinates[1, 0] * p.Coordinates[1, 0]) <= r) p.ClusterIndex = -1;
            }
        }
    }

    /// <summary>Takes out points whose nearest neighbour is the NTC centre rather than another point.</summary>
    public class RadialNearestNeighborFilter : NTCCenterFilter
    {
        public RadialNearestNeighborFilter(double ntcCenterX, double ntcCenterY) : base(ntcCenterX, ntcCenterY) { }

        public override void Apply(List<IDataPoint> dataPoints)
        {
            foreach (IDataPoint p in dataPoints)
            {
                double ntc = Distance(p), nearest = double.MaxValue;
                foreach (IDataPoint q in dataPoints)
                {
                    if (q != p) nearest = Math.Min(nearest, Math.Sqrt(Math.Pow(p.Coordinates[0, 0] - q.Coordinates[0, 0], 2) + Math.Pow(p.Coordinates[1, 0] - q.Coordinates[1, 0], 2)));
                }
                if (ntc < nearest) p.ClusterIndex = -1;
            }
        }
    }

    /// <summary>Takes out points within half the NTC centre's distance from the origin of it (the NTC cluster).</summary>
    public class NullClusterFilter : NTCCenterFilter
    {
        public NullClusterFilter(double ntcCenterX, double ntcCenterY) : base(ntcCenterX, ntcCenterY) { }

        public override void Apply(List<IDataPoint> dataPoints)
        {
            double r = Math.Sqrt(m_x * m_x + m_y * m_y) / 2;
            foreach (IDataPoint p in dataPoints)
            {
                if (Distance(p) <= r) p.ClusterIndex = -1;
            }
        }
    }

    /// <summary>
    /// Keeps at most limit points in the clustering, taking every k-th of the rest out, after
    /// points closer than mean + variance to one another have been thinned.
    /// </summary>
    public class SubsamplingFilter : IDataFilter
    {
        private readonly double m_mean, m_variance;
        private readonly int m_limit;

        public SubsamplingFilter(double mean, double variance, int limit)
        {
            m_mean = mean;
            m_variance = variance;
            m_limit = limit;
        }

        public bool UseFilter { get; set; }

        public void Apply(List<IDataPoint> dataPoints)
        {
            List<IDataPoint> kept = dataPoints.FindAll(p => p.ClusterIndex != -1);
            if (kept.Count <= m_limit) return;
            double step = (double)kept.Count / m_limit;
            int next = 0;
            for (int i = 0; i < kept.Count; i++)
            {
                if (i == (int)(next * step)) next++;
                else kept[i].ClusterIndex = -1;
            }
        }
    }

    /// <summary>Fits the genotype clusters of one assay's data points (2 x 1 coordinates: dye 1, dye 2).</summary>
    public class GenotypingClusteringAlgorithm
    {
        private const int NumberOfGenotypes = 3;
        private readonly List<IDataPoint> m_dataPoints;
        private readonly StatisticalDistributionOptions m_options;

        public GenotypingClusteringAlgorithm(List<IDataPoint> dataPoints, StatisticalDistributionOptions options)
        {
            m_dataPoints = dataPoints;
            m_options = options;
            DataFilterService = new DataFilterService();
        }

        public IDataFilterService DataFilterService { get; private set; }

        /// <summary>Centres to start from (the predicted XX, XY and YY centres), when set.</summary>
        public ClustersInSingleSNP ClustersInSingleSNP { get; set; }

        public MixtureModel MixtureModel { get; private set; }

        /// <summary>Genotype (AlleleIdentification: X 0, XY 1, Y 2) of each mixture component.</summary>
        public List<int> ComponentIndexToClusterIDMap { get; private set; }

        /// <summary>False when fewer points than genotypes stay after filtering or the fit does not converge.</summary>
        public bool Run(BackgroundWorker backgroundWorker)
        {
            double[][] starts = StartCenters();
            foreach (IDataPoint p in m_dataPoints) p.ClusterIndex = Nearest(p, starts);
            DataFilterService.Apply(m_dataPoints);
            List<IDataPoint> used = m_dataPoints.FindAll(p => p.ClusterIndex >= 0);
            if (used.Count < NumberOfGenotypes) return false;

            GeneralMatrix mean = new GeneralMatrix(2, 1);
            foreach (IDataPoint p in used) mean.AddEquals(p.Coordinates);
            mean.MultiplyEquals(1.0 / used.Count);
            GeneralMatrix spread = new GeneralMatrix(2, 2);
            foreach (IDataPoint p in used)
            {
                GeneralMatrix d = p.Coordinates - mean;
                spread.AddEquals(d * d.Transpose());
            }
            spread.MultiplyEquals(1.0 / used.Count);
            spread.AddEquals(GeneralMatrix.Identity(2, 2).Multiply(1e-6));

            List<IMixtureComponent> components = new List<IMixtureComponent>();
            GeneralMatrix mixing = new GeneralMatrix(NumberOfGenotypes, 1, 1.0 / NumberOfGenotypes);
            bool student = m_options != null && m_options.DiploidDistributionType == StatisticalDistributionType.UsingTCorrelation;
            for (int k = 0; k < NumberOfGenotypes; k++)
            {
                GeneralMatrix centre = new GeneralMatrix(new double[][] { new double[] { starts[k][0] }, new double[] { starts[k][1] } });
                components.Add(student ? new StudentMixtureComponent(centre, spread.Copy(), 10) : new GaussianMixtureComponent(centre, spread.Copy()));
            }
            GeneralMatrix W_0 = spread.Inverse().Multiply(1.0 / 3);
            if (student)
            {
                StudentMixturePriorHyperparameters priors = new StudentMixturePriorHyperparameters(1e-3, mean, 1e-3, 3, W_0, 10, NumberOfGenotypes);
                VariationalBayesEMSMMClusteringAlgorithm algorithm = new VariationalBayesEMSMMClusteringAlgorithm(m_dataPoints, components, priors, mixing);
                StudentMixtureModel model = new StudentMixtureModel(m_dataPoints, algorithm, mixing, components);
                algorithm.StudentSufficientStatistics = new StudentSufficientStatistics(model);
                MixtureModel = model;
            }
            else
            {
                GaussianMixturePriorHyperparameters priors = new GaussianMixturePriorHyperparameters(1e-3, mean, 1e-3, 3, W_0, NumberOfGenotypes);
                VariationalBayesEMGMMClusteringAlgorithm algorithm = new VariationalBayesEMGMMClusteringAlgorithm(m_dataPoints, components, priors, mixing);
                GaussianMixtureModel model = new GaussianMixtureModel(m_dataPoints, algorithm, mixing, components);
                algorithm.GaussianSufficientStatistics = new GaussianSufficientStatistics(model);
                MixtureModel = model;
            }
            bool converged = MixtureModel.Run(backgroundWorker);

            // Components are named by the angle of their centre: smallest X, middle XY, largest Y.
            List<int> order = new List<int> { 0, 1, 2 };
            order.Sort((a, b) => Angle(((IGaussianMixtureComponent)components[a]).Center).CompareTo(Angle(((IGaussianMixtureComponent)components[b]).Center)));
            ComponentIndexToClusterIDMap = new List<int>(new int[NumberOfGenotypes]);
            for (int i = 0; i < NumberOfGenotypes; i++) ComponentIndexToClusterIDMap[order[i]] = i;
            return converged;
        }

        /// <summary>The predicted centres when given, else points at 0, 45 and 90 degrees at the data's mean radius.</summary>
        private double[][] StartCenters()
        {
            ClustersInSingleSNP c = ClustersInSingleSNP;
            if (c != null && c.m_predictedCenterXX != null && c.m_predictedCenterXY != null && c.m_predictedCenterYY != null)
            {
                return new double[][] { c.m_predictedCenterXX, c.m_predictedCenterXY, c.m_predictedCenterYY };
            }
            double radius = 0;
            foreach (IDataPoint p in m_dataPoints) radius += Math.Sqrt(p.Coordinates[0, 0] * p.Coordinates[0, 0] + p.Coordinates[1, 0] * p.Coordinates[1, 0]);
            radius /= Math.Max(1, m_dataPoints.Count);
            double diagonal = radius / Math.Sqrt(2);
            return new double[][] { new double[] { radius, 0 }, new double[] { diagonal, diagonal }, new double[] { 0, radius } };
        }

        private static int Nearest(IDataPoint p, double[][] centres)
        {
            int best = 0;
            double bestDistance = double.MaxValue;
            for (int k = 0; k < centres.Length; k++)
            {
                double d = Math.Pow(p.Coordinates[0, 0] - centres[k][0], 2) + Math.Pow(p.Coordinates[1, 0] - centres[k][1], 2);
                if (d < bestDistance) { bestDistance = d; best = k; }
            }
            return best;
        }

        private static double Angle(GeneralMatrix centre)
        {
            return Math.Atan2(centre[1, 0], centre[0, 0]);
        }
    }
}

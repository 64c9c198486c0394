/*
 * Clusters one-dimensional values into copy-number groups with variational Bayes EM, using
 * Gaussian or Student components as chosen at construction. Run builds the model in a fixed order:
 * K from the largest valid value, one data point per value with a rounded starting label, equal
 * mixing weights, prior components and hyperparameters centred near each copy number, and then the
 * clustering algorithm bound to the model with one Maximization call. It then runs up to 600
 * iterations when there is data, and maps each fitted component to a copy number by the nearest
 * prior centre. The centers array, mixingCoefficients, N and mixtureComponents are shared across
 * these steps, so each later step depends on the earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DotNetMatrix;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringAlgorithms;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.Common.ImagingProcessing.VariationalBayesEMSMM;
using Pelmemex.VelnoRia.Common.ImagingProcessing.VariationalBayesEMGMM;
using System.ComponentModel;

namespace CNVddCtClusteringAlgorithms
{
    public class CNVddCtClusteringAlgorithm
    {
        /// <summary>
        /// Allows copy numbers 0..7, so at most 8 components. BayesDecisionTheory reads the same
        /// value.
        /// </summary>
        private static int MAXIMUM_COPY_NUMBER = 7;
        private static int MAXIMUM_NUMBER_OF_COMPONENTS = MAXIMUM_COPY_NUMBER + 1;
        private double[] data;
        private List<IDataPoint> dataPoints;
        /// <summary>
        /// Count of points with a label of 0 or more. It turns mixing weights into expected sample
        /// counts, both for the Student prior and in the component matching.
        /// </summary>
        private double N;
        private double[] N_k;
        private int K;
        private List<IMixtureComponent> mixtureComponents;
        private MixtureModel mixtureModel;
        private GeneralMatrix mixingCoefficients;
        private GaussianMixturePriorHyperparameters mixturePriorHyperparameters;
        private ClusteringAlgorithmBase clusteringAlgorithm;
        private BackgroundWorker backgroundWorker;
        private List<int> componentIndexToClusterIDMap = new List<int>();
        private StatisticalDistributionType statisticalDistributionType;
        public MixtureModelRepaintEventHandler MixtureModelRepaint;

        public List<int> ComponentIndexToClusterIDMap
        {
            get { return componentIndexToClusterIDMap; }
        }
        public MixtureModel MixtureModel
        {
            get { return mixtureModel; }
        }
        public static int MaximumCopyNumber
        {
            get { return MAXIMUM_COPY_NUMBER; }
        }

        public CNVddCtClusteringAlgorithm(double[] data, StatisticalDistributionType statisticalDistributionType)
        {
            this.data = data;
            this.statisticalDistributionType = statisticalDistributionType;
        }

        /// <summary>
        /// backgroundWorker may be null; it is stored and passed on to mixtureModel.Run. With no
        /// data the iterations are skipped, but the component map is still rebuilt.
        /// </summary>
        public void Run(BackgroundWorker backgroundWorker = null)
        {
            this.backgroundWorker = backgroundWorker;
            SetupMixtureModel();
            if (dataPoints.Count > 0)
            {
                // a hard coded number for a sweet spot
                mixtureModel.ClusteringAlgorithm.MaximumNumberOfIterations = 600;
                // A false result only writes a trace warning; the map is still built afterwards.
                if (!mixtureModel.Run(this.backgroundWorker))
                {
                    Trace.WriteLine("Warning: VB-EM-GMM/SMM clustering failed to converge!");
                }
            }
            SetComponentIndexToClusterIDMap();
        }

        private void SetupMixtureModel()
        {
            SetKFromDataRange();
            SetDataPointsToMixtureModelAndCalculateN_k();
            SetPriors();
            ConnectAlgorithmAndMixtureModel();
        }
        /// <summary>
        /// Values of 999 (failed) and negative values such as -1 (N/A) are ignored when finding the
        /// largest value. For example, {0.8, 3.4, 999} gives ceil(4.4) = 5 components. With no
        /// valid value, or with empty data, K stays 8.
        /// </summary>
        private void SetKFromDataRange()
        {
            K = MAXIMUM_NUMBER_OF_COMPONENTS;
            double maximum = double.MinValue;
            for (int i = 0; i < data.Length; i++)
            {
                // Failed: 999
                // N/A: -1
                if (data[i] >= 0.0 && data[i] != 999 && data[i] > maximum)
                {
                    maximum = data[i];
                }
            }
            if (data.Length != 0)
            {
                if (maximum != double.MinValue)
                {
                    K = (int)Math.Ceiling(maximum + 1);
                }
                K = Math.Min(K, MAXIMUM_NUMBER_OF_COMPONENTS);
            }
        }
        private void SetDataPointsToMixtureModelAndCalculateN_k()
        {
            N_k = new double[K];
            N_k.Initialize();
            dataPoints = new List<IDataPoint>();
            for (int i = 0; i < data.Length; i++)
            {
                IDataPoint dataPoint = new DataPoint(new GeneralMatrix(new double[][] { new double[] { data[i] } }));
                dataPoint.NumberOfMixtureComponents = K;
                // The rounded value becomes the label. A rounded 999 becomes -1, anything above 7
                // is capped at 7, and negatives other than -1 become 0. Points labelled -1 are
                // kept in dataPoints but are not counted in N_k or N.
                int clusterIndex = (int)Math.Round(data[i]);
                clusterIndex = (clusterIndex == 999) ? -1 : clusterIndex;
                clusterIndex = Math.Min(clusterIndex, MAXIMUM_NUMBER_OF_COMPONENTS - 1);
                dataPoint.ClusterIndex = (clusterIndex < 0 && clusterIndex != -1) ? 0 : clusterIndex;
                if (dataPoint.ClusterIndex >= 0)
                {
                    N_k[dataPoint.ClusterIndex]++;
                }
                dataPoints.Add(dataPoint);
            }
            N = 0.0;
            for (int k = 0; k < K; k++)
            {
                N += N_k[k];
            }
        }
        private void SetPriors()
        {
            SetMixingCoefficients();
            SetComponentPriors();
        }
        /// <summary>
        /// Sets equal weights of 1/K in a K×1 matrix. This must run before SetComponentPriors,
        /// because the Student priors read these weights.
        /// </summary>
        private void SetMixingCoefficients()
        {
            double[][] mixingProportions = new double[K][];
            for (int k = 0; k < K; k++)
            {
                mixingProportions[k] = new double[] { 1.0 / K };
            }
            mixingCoefficients = new GeneralMatrix(mixingProportions);
        }
        private double[] centers;
        /// <summary>
        /// Prior centres are whole numbers up to 2, then step by 0.75: k = 3 gives 2.75, k = 4
        /// gives 3.5 and k = 7 gives 5.75. Every component gets variance 0.0625, a standard
        /// deviation of 0.25. The centers field is reused by SetHyperParameters and
        /// SetComponentIndexToClusterIDMap.
        /// </summary>
        private void SetComponentPriors()
        {
            centers = new double[K];
            double[] variances = new double[K];
            double scale = 0.75;
            for (int k = 0; k < K; k++)
            {
                double center = k;
                if (k > 2)
                {
                    center = 2 + (k - 2) * scale;
                }
                centers[k] = center;
                variances[k] = 0.25 * 0.25;
            }
            mixtureComponents = new List<IMixtureComponent>();
            for (int k = 0; k < K; k++)
            {
                IMixtureComponent mixtureComponent = CreateMixtureComponent(centers[k], variances[k]);
                if (mixtureComponent != null)
                {
                    mixtureComponents.Add(mixtureComponent);
                }
            }
            SetHyperParameters();
        }
        /// <summary>
        /// Returns null for any type other than the two handled, and such a component is not added
        /// to the list.
        /// </summary>
        private IMixtureComponent CreateMixtureComponent(double center, double variance)
        {
            if (statisticalDistributionType == StatisticalDistributionType.Gaussian)
            {
                return CreateGaussianMixtureComponent(center, variance);
            }
            else if (statisticalDistributionType == StatisticalDistributionType.Student)
            {
                return CreateStudentMixtureComponent(center, variance);
            }
            return null;
        }
        private IGaussianMixtureComponent CreateGaussianMixtureComponent(double center, double variance)
        {
            GeneralMatrix mu = new GeneralMatrix(new double[][] { new double[] { center } });
            GeneralMatrix sigma_squared = new GeneralMatrix(new double[][] { new double[] { variance } });
            return new GaussianMixtureComponent(mu, sigma_squared);
        }
        private IStudentMixtureComponent CreateStudentMixtureComponent(double center, double variance)
        {
            GeneralMatrix mu = new GeneralMatrix(new double[][] { new double[] { center } });
            GeneralMatrix sigma_squared = new GeneralMatrix(new double[][] { new double[] { variance } });
            // Nu_S starts at 0; for Student components SetHyperParameters later overwrites it for
            // each component.
            double Nu_S = 0;
            return new StudentMixtureComponent(mu, sigma_squared, Nu_S);
        }
        /// <summary>
        /// Builds one prior mean matrix per component from centers. The fixed values are m_0 = 5,
        /// beta_0 = 1 / 0.3² ≈ 11.11, v_0 = 20 and ml = 1 / (0.0625 × 20) = 0.8.
        /// </summary>
        private void SetHyperParameters()
        {
            double m_0 = 5.0;
            GeneralMatrix ml_k = GeneralMatrix.Create(new double[][] { new double[1] });
            List<GeneralMatrix> m_0_k = new List<GeneralMatrix>();
            for (int k = 0; k < K; k++)
            {
                // ml_k ends up holding the last component's centre and only feeds the constructor.
                // The list m_0_k, assigned right after, holds every centre.
                ml_k = new GeneralMatrix(new double[][] { new double[] { centers[k] } });
                m_0_k.Add(ml_k);
            }
            double expectedThreshold = 0.3;
            double beta_0 = 1.0 / Math.Pow(expectedThreshold, 2);
            double expectedVariance = 0.25 * 0.25;
            double v_0 = 20.0;
            double betaIV = expectedVariance * v_0;
            GeneralMatrix ml = GeneralMatrix.Create(new double[][] { new double[] { 1.0 / betaIV } });
            if (statisticalDistributionType == StatisticalDistributionType.Gaussian)
            {
                this.mixturePriorHyperparameters = new GaussianMixturePriorHyperparameters(m_0, ml_k, beta_0, v_0, ml, K);
                this.mixturePriorHyperparameters.m_0_k = m_0_k;
            }
            else if (statisticalDistributionType == StatisticalDistributionType.Student)
            {
                double nu_s_0 = 0;
                this.mixturePriorHyperparameters = new StudentMixturePriorHyperparameters(m_0, ml_k, beta_0, v_0, ml, nu_s_0, K);
                this.mixturePriorHyperparameters.m_0_k = m_0_k;
                for (int k = 0; k < K; k++)
                {
                    // Each component's nu_s_0 is its mixing weight times N; for example, K = 4 and
                    // N = 100 give 25. The value is written to both the hyperparameters and the
                    // component.
                    nu_s_0 = mixingCoefficients[k, 0] * N;
                    (mixturePriorHyperparameters as StudentMixturePriorHyperparameters).nu_s_0_k[k] = nu_s_0;
                    (mixtureComponents[k] as IStudentMixtureComponent).Nu_s = nu_s_0;
                }
            }
        }
        /// <summary>
        /// In both branches the model must exist before the sufficient-statistics object, which is
        /// built from the model and then handed to the algorithm. Maximization is called once, and
        /// only when there are data points, before Run starts iterating.
        /// </summary>
        private void ConnectAlgorithmAndMixtureModel()
        {
            if (statisticalDistributionType == StatisticalDistributionType.Gaussian)
            {
                this.clusteringAlgorithm = new Pelmemex.VelnoRia.Common.ImagingProcessing.VariationalBayesEMGMM.VariationalBayesEMGMMClusteringAlgorithm(
                    dataPoints, mixtureComponents, this.mixturePriorHyperparameters, mixingCoefficients);
                this.clusteringAlgorithm.CalculateResponsibilitiesOnly = false;
                this.mixtureModel = new GaussianMixtureModel(dataPoints, this.clusteringAlgorithm, mixingCoefficients, mixtureComponents);
                (this.clusteringAlgorithm as VariationalBayesEMGMMClusteringAlgorithm).GaussianSufficientStatistics = new GaussianSufficientStatistics(this.mixtureModel as GaussianMixtureModel);
                if (dataPoints.Count > 0)
                {
                    (this.clusteringAlgorithm as VariationalBayesEMGMMClusteringAlgorithm).Maximization();
                }
            }
            else if (statisticalDistributionType == StatisticalDistributionType.Student)
            {
                this.clusteringAlgorithm = new VariationalBayesEMSMMClusteringAlgorithm(
                    dataPoints, mixtureComponents, this.mixturePriorHyperparameters as StudentMixturePriorHyperparameters, mixingCoefficients);
                this.clusteringAlgorithm.CalculateResponsibilitiesOnly = false;
                this.mixtureModel = new StudentMixtureModel(dataPoints, this.clusteringAlgorithm, mixingCoefficients, mixtureComponents);
                (this.clusteringAlgorithm as VariationalBayesEMSMMClusteringAlgorithm).StudentSufficientStatistics = new StudentSufficientStatistics(this.mixtureModel as StudentMixtureModel);
                if (dataPoints.Count > 0)
                {
                    (this.clusteringAlgorithm as VariationalBayesEMSMMClusteringAlgorithm).Maximization();
                }
            }
        }
        /// <summary>
        /// Rebuilds the component map before forwarding, so listeners receive the current model
        /// together with an up-to-date map.
        /// </summary>
        private void clusteringAlgorithm_MixtureModelRepaint(object sender, MixtureModelRepaintEventArgs args)
        {
            if (this.MixtureModelRepaint != null)
            {
                SetComponentIndexToClusterIDMap();
                this.MixtureModelRepaint(sender, new MixtureModelRepaintEventArgs(this.mixtureModel, componentIndexToClusterIDMap, false, null));
            }
        }

        /// <summary>
        /// Every component starts at -1, meaning no copy number. Each copy number, in priority
        /// order, claims the nearest unassigned component to its prior centre. For example, with K
        /// = 4, copy number 3 looks near 2.75, so a fitted centre of 2.9 (distance 0.15) is
        /// accepted once 2 has taken its own component.
        /// </summary>
        private void SetComponentIndexToClusterIDMap()
        {
            componentIndexToClusterIDMap.Clear();
            foreach (IMixtureComponent mixtureComponent in this.mixtureComponents)
            {
                componentIndexToClusterIDMap.Add(-1);
            }
            // Copy numbers are matched in this priority order, so 2 takes its nearest component
            // first; entries at or above K are skipped.
            int[] targetCopyNumbers = new int[] { 2, 3, 1, 4, 0, 5, 6, 7, 8, 9, 10 };
            List<int> assignedComponents = new List<int>();
            for (int i = 0; i < targetCopyNumbers.Length; i++)
            {
                int targetCopyNumber = targetCopyNumbers[i];
                if (targetCopyNumber >= this.centers.Length)
                {
                    continue;
                }
                double center = this.centers[targetCopyNumber];
                int componentIndexBestMatchTargetCopyNumber = FindComponentIndexBestMatchTargetCopyNumber(center, assignedComponents);
                if (componentIndexBestMatchTargetCopyNumber != -1)
                {
                    componentIndexToClusterIDMap[componentIndexBestMatchTargetCopyNumber] = targetCopyNumber;
                    assignedComponents.Add(componentIndexBestMatchTargetCopyNumber);
                }
            }
        }
        /// <summary>
        /// The first argument is a prior centre, not a copy number. Assigned components are
        /// skipped, and so are components whose weight × N is below 1, so near-empty components get
        /// no copy number. Ties go to the lowest index because the comparison is strict. A best
        /// distance above 0.75 returns -1, while exactly 0.75 is still accepted.
        /// </summary>
        private int FindComponentIndexBestMatchTargetCopyNumber(double targetCopyNumber, List<int> assignedComponents)
        {
            double minDiff = double.MaxValue;
            double maxDif = 0.75;
            int minIndex = -1;
            for (int k = 0; k < mixtureComponents.Count; k++)
            {
                if (!assignedComponents.Contains(k))
                {
                    double numSamples = mixingCoefficients[k, 0] * N;
                    if (LessThan(numSamples, 1.0))
                    {
                        continue;
                    }
                    double componentCenter = (mixtureComponents[k] as IGaussianMixtureComponent).Center[0, 0];
                    double diff = Math.Abs(targetCopyNumber - componentCenter);
                    if (diff < minDiff)
                    {
                        minDiff = diff;
                        minIndex = k;
                    }
                }
            }
            if (minDiff > maxDif)
            {
                minIndex = -1;
            }
            return minIndex;
        }
        /// <summary>
        /// Builds a K×K cost matrix with row j for component j and column i for copy number i. Each
        /// cost is the squared distance between the centre and i, divided by the square root of the
        /// weight; for example, centre 2.1, i = 2 and weight 0.25 give 0.01 / 0.5 = 0.02. Returns
        /// the solver's map from component index to copy number.
        /// </summary>
        private int[] RunHungarianAlgorithm(int K)
        {
            double[,] costMatrix = new double[K, K];
            for (int i = 0; i < K; i++)
            {
                double targetCopyNumber = i;
                for (int j = 0; j < K; j++)
                {
                    double diffSquared = Math.Pow((mixtureComponents[j] as IGaussianMixtureComponent).Center[0, 0] - targetCopyNumber, 2);
                    double pi = mixingCoefficients[j, 0];
                    double cost = diffSquared / Math.Sqrt(pi);
                    // A weight of exactly 0 makes the quotient infinite or undefined, so the cost
                    // is set to 25 instead.
                    if (ApproximatelyEqual(pi, 0))
                    {
                        cost = 25.0;
                    }
                    costMatrix[j, i] = cost;
                }
            }
            HungarianAlgorithm clusteringAlgorithm = new HungarianAlgorithm(costMatrix);
            int[] map = clusteringAlgorithm.Run();
            return map;
        }
        private bool ApproximatelyEqual(double a, double b)
        {
            if (a == b) { return true; }
            double diff = 0.0;
            if (Math.Abs(b) > Math.Abs(a))
            {
                diff = Math.Abs((a - b) / b);
            }
            else
            {
                diff = Math.Abs((a - b) / a);
            }
            double epsilon = 0.000000000001;
            if (diff < epsilon) { return true; }
            return false;
        }
        /// <summary>
        /// These helpers use the same relative tolerance. For example, LessThan is true only when a
        /// is below b by more than that tolerance.
        /// </summary>
        private bool GreaterOrEqualThan(double a, double b)
        {
            return ApproximatelyEqual(a, b) || a > b;
        }
        private bool LessOrEqualThan(double a, double b)
        {
            return ApproximatelyEqual(a, b) || a < b;
        }
        private bool GreaterThan(double a, double b)
        {
            return !ApproximatelyEqual(a, b) && a > b;
        }
        private bool LessThan(double a, double b)
        {
            return !ApproximatelyEqual(a, b) && a < b;
        }
    }
}

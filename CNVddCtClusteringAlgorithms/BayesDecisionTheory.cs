/*
 * Labels one-dimensional values by their nearest whole copy number, then moves each value once to
 * the Gaussian component with the highest weighted likelihood, without iterating. Run sets the
 * component count K from the largest value, gives each value a starting label, sets equal mixing
 * weights, fits one component per label centred on the whole number k, and then recomputes labels,
 * responsibilities and components. The fields dataPoints, K, N and mixtureComponents carry state
 * from one step to the next, so the steps must run in Run's order. The finished result is read
 * through MixtureModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using DotNetMatrix;

namespace CNVddCtClusteringAlgorithms
{
    public class BayesDecisionTheory
    {
        /// <summary>
        /// Read from CNVddCtClusteringAlgorithm's static field, so both classes share the copy
        /// number limit of 7 and the component limit of 8.
        /// </summary>
        private static int MAXIMUM_COPY_NUMBER = CNVddCtClusteringAlgorithm.MaximumCopyNumber;
        private static int MAXIMUM_NUMBER_OF_COMPONENTS = MAXIMUM_COPY_NUMBER + 1;
        private double[] data;
        private List<IDataPoint> dataPoints;
        private int N;
        private int K;
        private List<IMixtureComponent> mixtureComponents;
        private MixtureModel mixtureModel;
        private GeneralMatrix mixingCoefficients;
        /// <summary>
        /// The constructor fills this with the identity map 0..7, and nothing else in this class
        /// changes it.
        /// </summary>
        private List<int> componentIndexToClusterIDMap = new List<int>();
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

        public BayesDecisionTheory(double[] data)
        {
            this.data = data;
            this.componentIndexToClusterIDMap.Clear();
            for (int k = 0; k <= MaximumCopyNumber; k++)
            {
                this.componentIndexToClusterIDMap.Add(k);
            }
        }

        public void Run()
        {
            SetNumberOfMixtureComponents();
            int[] N_k = InitializeLabels();
            double[][] pi_k = CalculateMixingProportions();
            SetupMixtureComponents(N_k);
            CalculatePosterior(pi_k);
        }

        /// <summary>
        /// K = ceil(max + 1), capped at 8. For example, a largest value of 2.2 gives ceil(3.2) = 4
        /// components for copy numbers 0 to 3. Empty data leaves K at 8.
        /// </summary>
        private void SetNumberOfMixtureComponents()
        {
            double maximum = double.MinValue;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > maximum)
                {
                    maximum = data[i];
                }
            }
            K = MAXIMUM_NUMBER_OF_COMPONENTS;
            if (maximum != double.MinValue)
            {
                K = (int)Math.Ceiling(maximum + 1);
            }
            K = Math.Min(K, MAXIMUM_NUMBER_OF_COMPONENTS);
        }
        /// <summary>
        /// Each starting label is the rounded value, capped at 7. A label of -1 stays unlabelled
        /// and is left out of the counts, and any other negative label becomes 0. For example,
        /// {0.1, 1.9, 2.2, -1} with K = 4 gives labels 0, 2, 2, -1, N_k = {1, 0, 2, 0} and N = 3.
        /// </summary>
        private int[] InitializeLabels()
        {
            int[] N_k = new int[K];
            N_k.Initialize();
            dataPoints = new List<IDataPoint>();
            for (int i = 0; i < data.Length; i++)
            {
                IDataPoint dataPoint = new DataPoint(new GeneralMatrix(new double[][] { new double[] { data[i] } }));
                dataPoint.NumberOfMixtureComponents = K;
                int clusterIndex = (int)Math.Round(data[i]);
                clusterIndex = Math.Min(clusterIndex, MAXIMUM_NUMBER_OF_COMPONENTS - 1);
                dataPoint.ClusterIndex = (clusterIndex < 0 && clusterIndex != -1) ? 0 : clusterIndex;
                if (dataPoint.ClusterIndex >= 0)
                {
                    N_k[dataPoint.ClusterIndex]++;
                }
                dataPoints.Add(dataPoint);
            }
            N = 0;
            for (int k = 0; k < K; k++)
            {
                N += N_k[k];
            }
            return N_k;
        }
        /// <summary>
        /// Returns a K×1 jagged array with every row set to 1/K, e.g. 0.25 for K = 4. The same
        /// array is used in the posterior step and becomes the model's mixing matrix.
        /// </summary>
        private double[][] CalculateMixingProportions()
        {
            double[][] pi_k = new double[K][];
            for (int k = 0; k < K; k++)
            {
                pi_k[k] = new double[] { 1.0 / K };
            }
            return pi_k;
        }
        /// <summary>
        /// Centre k is fixed at the whole number k. Its variance is the mean squared distance from
        /// k of the points labelled k; for example, 1.9 and 2.2 under label 2 give (0.01 + 0.04) /
        /// 2 = 0.025. A label with no points gets variance 0. Each call replaces the whole
        /// component list.
        /// </summary>
        private void SetupMixtureComponents(int[] N_k)
        {
            double[] centers = new double[K];
            double[] variances = new double[K];
            for (int k = 0; k < K; k++)
            {
                centers[k] = k;
                if (N_k[k] == 0)
                {
                    variances[k] = 0.0;
                    continue;
                }
                double center = centers[k];
                double variance = 0;
                foreach (IDataPoint dataPoint in dataPoints)
                {
                    if (dataPoint.ClusterIndex == k)
                    {
                        double x = dataPoint.Coordinates[0, 0];
                        variance += Math.Pow(x - center, 2);
                    }
                }
                variances[k] = variance / N_k[k];
            }
            mixtureComponents = new List<IMixtureComponent>();
            for (int k = 0; k < K; k++)
            {
                GeneralMatrix center = new GeneralMatrix(new double[][] { new double[] { centers[k] } });
                GeneralMatrix variance = new GeneralMatrix(new double[][] { new double[] { variances[k] } });
                IMixtureComponent mixtureComponent = new GaussianMixtureComponent(center, variance);
                mixtureComponents.Add(mixtureComponent);
            }
        }
        /// <summary>
        /// For each point, picks the component with the largest likelihood × weight as its new
        /// label. It stores in r_nk that term's share of the sum over the included components; for
        /// example, terms 0.6 and 0.2 give 0.6 / 0.8 = 0.75. r_nk stays 0 when either the maximum
        /// or the sum is zero.
        /// </summary>
        private void CalculatePosterior(double[][] pi_k)
        {
            int[] N_k = new int[K];
            N_k.Initialize();
            for (int n = 0; n < dataPoints.Count; n++)
            {
                IDataPoint dataPoint = dataPoints[n];
                double numerator_max = double.MinValue;
                double denominator_sum = 0;
                int maxIndex = -1;
                for (int k = 0; k < K; k++)
                {
                    double likelihood = ((mixtureComponents[k] as IGaussianMixtureComponent).Likelihood(dataPoint.Coordinates));
                    double pi = pi_k[k][0];
                    // A zero weight or an undefined likelihood excludes a component from both the
                    // maximum and the normaliser.
                    if (!ApproximatelyEqual(pi, 0) && !double.IsNaN(likelihood))
                    {
                        double numerator = likelihood * pi;
                        denominator_sum += numerator;
                        if (numerator > numerator_max)
                        {
                            maxIndex = k;
                            numerator_max = numerator;
                        }
                    }
                }
                dataPoint.ClusterIndex = maxIndex;
                N_k[maxIndex]++;
                double denominator = 0;
                if (!ApproximatelyEqual(numerator_max, 0) && !ApproximatelyEqual(denominator_sum, 0))
                {
                    denominator = numerator_max / denominator_sum;
                }
                dataPoint.r_nk = denominator;
            }
            // The counts from the new labels drive the refit below, so the variances follow the
            // posterior labels while the centres stay whole numbers.
            this.N = 0;
            for (int k = 0; k < K; k++)
            {
                this.N += N_k[k];
            }
            SetupMixtureComponents(N_k);
            this.mixingCoefficients = new GeneralMatrix(pi_k);
            // The model receives null as its clustering algorithm. It only packages the labelled
            // points, the weights and the refitted components.
            mixtureModel = new MixtureModel(dataPoints, null, mixingCoefficients, mixtureComponents);
        }
        /// <summary>
        /// Relative comparison: the difference divided by the larger magnitude must be under 1e-12.
        /// Against 0, any non-zero value gives a ratio of 1, so a comparison with 0 is true only
        /// for an exact zero.
        /// </summary>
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
    }
}

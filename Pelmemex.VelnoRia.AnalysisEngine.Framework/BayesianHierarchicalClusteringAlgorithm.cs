/*
 * Clusters N samples, each a curve of d points, and labels each sample as one of three genotypes
 * (left homozygous, heterozygous, right homozygous) or as a no-call, with a confidence value.
 * AdaptData must run first. It transposes and scales the raw rows into a d x N matrix X, then
 * projects each column onto two fixed bell-shaped factors to give a 2 x N matrix x. RunAlgorithm
 * then sets Gaussian-Wishart priors from x and builds a dendrogram over X and x. It cuts the tree
 * into clusters, matches each cluster's mean curve to a genotype by comparing the signal between
 * its two dominant peaks, and computes per-sample confidences. SetResults then walks the stored
 * root and writes labels and confidences into arrays indexed by leaf ID; the priors and root are
 * instance state shared by these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm;
using DotNetMatrix;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public class BayesianHierarchicalClusteringAlgorithm
    {
        // priors for hyperparameters
        private class Priors
        {
            public double alpha_0 { get; set; }
            /// <summary>
            /// Holds one 2 x 1 prior mean per genotype, and the genotype index chosen for a cluster
            /// (0, 1 or 2) indexes this list directly.
            /// </summary>
            public List<GeneralMatrix> m_0 { get; set; }
            public GeneralMatrix W_0_inv { get; set; }
            public double beta_0 { get; set; }
            public double nu_0 { get; set; }
        }
        /// <summary>
        /// Filled by SetupPriorHyperParameters on each RunAlgorithm. alpha_0 goes only to the
        /// clustering constructor, while nu_0, beta_0, W_0_inv and one entry of m_0 are reused by
        /// GaussianWishartDistribution when confidences are computed.
        /// </summary>
        private Priors priors = new Priors();

        // algorithm
        private BayesianTreeNode root;
        /// <summary>
        /// Label given to samples left uncalled: every sample when only one cluster is found,
        /// unmatched clusters, and clusters whose N is 1.
        /// </summary>
        private const int noCallIndex = -1;
        /// <summary>
        /// Serves as the starting maximum in SearchHighestProbability, so only strictly larger
        /// scores are picked, and as the near-zero guard in CalculateHeterozygousProbability.
        /// </summary>
        private const Double EPSILON = 0.000000000001;
        /// <summary>
        /// When on, DetectBumps subtracts a straight baseline drawn between the end points of each
        /// half curve before summing it.
        /// </summary>
        private bool linearBackgroundSubtraction = false;
        private bool LinearBackgroundSubtraction
        {
            get { return linearBackgroundSubtraction; }
            set { linearBackgroundSubtraction = value; }
        }
        /// <summary>
        /// Peak heights and peak-window means subtract the baseline only when this flag and
        /// linearBackgroundSubtraction are both on.
        /// </summary>
        private bool useLinearBackgroundSubtractionToCalculateProbability = false;
        /// <summary>
        /// DetectBumps flags a half curve whose summed signal is below this fraction of its
        /// end-to-end triangle area.
        /// </summary>
        private const Double SIGNAL_NOISE_RATIO_THRESHOLD = 0.05; // five percent threshold

        #region Bayesian Hierarchical Clustering Algorithm
        /// <summary>
        /// X is the d x N scaled data and x its 2 x N factor coordinates; both must be passed
        /// unchanged to RunAlgorithm.
        /// </summary>
        public void AdaptData(Double[][] data, out GeneralMatrix X, out GeneralMatrix x)
        {
            X = SetData(data);
            x = DimensionalReduction(X);
        }
        /// <summary>
        /// Any exception, including those thrown when no cluster is found or the peaks lie too
        /// close together, yields false and leaves numberOfClusters unchanged. On success it
        /// returns the number of clusters cut from the dendrogram.
        /// </summary>
        public bool RunAlgorithm(GeneralMatrix X, GeneralMatrix x, ref int numberOfClusters)
        {
            bool result = true;
            try
            {
                // Priors must be set before Run, because the clustering object is constructed from
                // them.
                SetupPriorHyperParameters(x);
                result = Run(X, x);
                numberOfClusters = SetFinalClusterIndices(X);
            }
            catch
            {
                result = false;
                return result;
            }
            return result;
        }

        /// <summary>
        /// Returns false if no dendrogram exists yet. The caller must size both arrays so that
        /// every leaf ID is a valid index.
        /// </summary>
        public bool SetResults(ref int[] labels, ref Double[] confidences)
        {
            if (root == null) { return false; }
            SetTreeNodeResults(root, ref labels, ref confidences);
            return true;
        }
        #endregion Bayesian Hierarchical Clustering Algorithm
        #region Set Data
        /// <summary>
        /// Set the normalized data input of top level node of the tree for clustering.
        /// </summary>
        /// <param name="data">the raw data</param>
        private GeneralMatrix SetData(Double[][] data)
        {
            // input
            int N = data.GetLength(0);
            // d is taken from the first row, so data needs at least one row, and every row must
            // hold at least d values.
            int d = data[0].GetLength(0);

            // normalization algorithm 2 => normalization size and intensity.
            Double[][] newData = new Double[d][];
            // The output is transposed: row i holds feature i across all N samples, so each column
            // of the result is one sample.
            for (int i = 0; i < d; i++)
            {
                newData[i] = new Double[N];
            }
            // Scaling divides by the single largest value in the whole data set, so that value
            // becomes 1; for example, a maximum of 400 turns 200 into 0.5, and the relative shapes
            // of all samples are kept.
            Double max = Double.MinValue;
            for (int i = 0; i < d; i++)
            {
                for (int j = 0; j < N; j++)
                {
                    Double value = data[j][i];
                    newData[i][j] = data[j][i];
                    if (value > max)
                    {
                        max = value;
                    }
                }
            }
            for (int i = 0; i < d; i++)
            {
                for (int j = 0; j < N; j++)
                {
                    newData[i][j] /= max;
                }
            }

            return new GeneralMatrix(newData, d, N);
        }
        #endregion Set Data
        #region Dimensional Reduction by Factor Analysis Modeling
        /// <summary>
        /// Projects each d-point column of X onto the two factor shapes and returns their
        /// coefficients as a 2 x N matrix, one column per sample.
        /// </summary>
        private GeneralMatrix DimensionalReduction(GeneralMatrix X)
        {
            // factor analyzers
            List<GeneralMatrix> factorAnalyzers = DesignFactorAnalyzers(X);

            // dimensional reduced data
            GeneralMatrix x = GetSubspaceData(X, factorAnalyzers);

            return x;
        }

        /// <summary>
        /// Design matrix L_i for the ith factor analyzers
        /// </summary>
        /// <param name="X">1 x 128</param>
        /// <returns></returns>
        private List<GeneralMatrix> DesignFactorAnalyzers(GeneralMatrix X)
        {
            // Builds two d x 1 bell curves, one per expected peak, each rescaled so its largest
            // entry is 1.
            int N = X.ColumnDimension;
            int d = X.RowDimension;
            List<GeneralMatrix> factorAnalyzers = new List<GeneralMatrix>();

            // Normalized normal distribution PDF
            // 1 / sqrt (2 * pi * sigma^2) * exp (-(x-mu)^2/(2 * sigma^2))
            double variance = d / 6.0;
            // variance is squared in the exponent, so it sets the curve width directly; for d =
            // 128 it is about 21.3 points. The denominator cancels once NormalizeToUnity rescales
            // the curve.
            double denominator = 1.0 / Math.Sqrt(2.0 * Math.PI * variance * variance);
            {   // left peak
                double center = d / 4.0;
                Double[][] m = new double[d][];
                for (int i = 0; i < d; i++)
                {
                    m[i] = new double[1];
                    // The center is pushed out by 10 percent, so for d = 128 the left curve peaks
                    // near 35.2 and the right curve near 105.6.
                    double dx = center * 1.1 - i; // symmetric peak adjustment
                    double exponent = -dx * dx / (2.0 * variance * variance);
                    double value = denominator * Math.Exp(exponent);
                    m[i][0] = value;
                }
                NormalizeToUnity(ref m);
                factorAnalyzers.Add(new GeneralMatrix(m)); // add L1
            }
            {   // right peak
                double center = d * 3.0 / 4.0;
                Double[][] m = new double[d][];
                for (int i = 0; i < d; i++)
                {
                    m[i] = new double[1];
                    double dx = center * 1.1 - i; // symmetric peak adjustment
                    double exponent = -dx * dx / (2.0 * variance * variance);
                    double value = denominator * Math.Exp(exponent);
                    m[i][0] = value;
                }
                NormalizeToUnity(ref m);
                factorAnalyzers.Add(new GeneralMatrix(m)); // add L2
            }

            return factorAnalyzers;
        }
        /// <summary>
        /// Divides a d x 1 column by its largest entry so the peak becomes exactly 1.
        /// </summary>
        private void NormalizeToUnity(ref Double[][] m)
        {
            int d = m.GetLength(0);
            Double max = Double.MinValue;
            for (int i = 0; i < d; i++)
            {
                if (m[i][0] > max)
                {
                    max = m[i][0];
                }
            }
            for (int i = 0; i < d; i++)
            {
                m[i][0] /= max;
            }
        }

        private GeneralMatrix GetSubspaceData(GeneralMatrix X, List<GeneralMatrix> factorAnalyzers)
        {
            int d = X.RowDimension;
            // Solve fits the two coefficients that best reproduce each column of X from the two
            // curves; for d above 2 this is a least-squares fit.
            GeneralMatrix df = GetCoefficientMatrix(factorAnalyzers, d);
            GeneralMatrix x = df.Solve(X);

            return x;
        }

        /// <summary>
        /// Places factor j as column j of a d x 2 design matrix.
        /// </summary>
        private GeneralMatrix GetCoefficientMatrix(List<GeneralMatrix> factorAnalyzers, int d)
        {
            int dj = factorAnalyzers.Count;
            GeneralMatrix coefMat = new GeneralMatrix(d, dj);
            for (int j = 0; j < dj; j++)
            {
                coefMat.SetMatrix(0, d - 1, j, j, factorAnalyzers[j]);
            }
            return coefMat;
        }
        #endregion Dimensional Reduction by Factor Analysis Modeling
        #region Set Prior Hyperparameters
        private void SetupPriorHyperParameters(GeneralMatrix x)
        {
            // input: factor analysis model data
            int d = x.ColumnDimension;
            // dDx is the row count of x, the number of factor coordinates (2 here). It must be at
            // least 2, because each prior mean writes entries 0 and 1.
            int dDx = x.RowDimension;
            // input: prior configuration
            priors.alpha_0 = 226;
            priors.W_0_inv = GeneralMatrix.Identity(dDx, dDx);
            priors.W_0_inv.MultiplyEquals(0.001); // 0.001
            priors.nu_0 = dDx;
            priors.beta_0 = 0.0001; // 0.0001
            // priors.m_0
            priors.m_0 = new List<GeneralMatrix>();
            // m[0] -- {1, 0}
            Double[][] m = new Double[dDx][];
            for (int i = 0; i < dDx; i++)
            {
                m[i] = new double[1];
            }
            // Prior mean for genotype index 0 puts all weight on the left factor.
            m[0][0] = 1.0;
            m[1][0] = 0.0;
            priors.m_0.Add(new GeneralMatrix(m));
            // m[1] -- {0.5, 0.5}
            m = new Double[dDx][];
            for (int i = 0; i < dDx; i++)
            {
                m[i] = new double[1];
            }
            // Prior mean for genotype index 1 splits weight equally between both factors.
            m[0][0] = 0.5;
            m[1][0] = 0.5;
            priors.m_0.Add(new GeneralMatrix(m));
            // m[2] -- {0, 1}
            m = new double[dDx][];
            for (int i = 0; i < dDx; i++)
            {
                m[i] = new double[1];
            }
            // Prior mean for genotype index 2 puts all weight on the right factor.
            m[0][0] = 0.0;
            m[1][0] = 1.0;
            priors.m_0.Add(new GeneralMatrix(m));
        }
        #endregion Set Prior Hyperparameters
        #region Merge Data into Dendrogram Rooted in Top Tree Node
        private bool Run(GeneralMatrix X, GeneralMatrix x)
        {
            BayesianHierarchicalClustering clustering = new BayesianHierarchicalClustering(priors.alpha_0, priors.nu_0, priors.beta_0, priors.m_0, priors.W_0_inv);
            // The dendrogram is built from both the scaled curves X and their factor coordinates
            // x.
            clustering.Initialize(X, x);
            ProximityMetricDelegate callback = null; // no callback
            // Clearing root first means SetResults returns false if Merge throws before a new tree
            // exists.
            root = null; // release current dendrogram
            // Merge is reached through the IHierarchicalClustering interface, and the cast
            // requires it to return a BayesianTreeNode.
            root = (BayesianTreeNode)((IHierarchicalClustering)clustering).Merge(callback); // build dendrogram

            // Always true when no exception escapes; failures surface through the catch in
            // RunAlgorithm.
            return true;
        }
        #endregion Merge Data into Dendrogram Rooted in Top Tree Node
        #region Find Clusters on the Dendrogram and Set Indices of Each Cluster on the Tree
        private int SetFinalClusterIndices(GeneralMatrix X)
        {
            // Returns 0 without a tree and throws when the tree yields no clusters, which
            // RunAlgorithm turns into false.
            if (root == null) { return 0; }
            // find the clusters
            List<BayesianTreeNode> clusterTopTreeNodes = root.FindClusterTopTreeNodes();
            if (clusterTopTreeNodes.Count < 1)
                throw new Exception("No cluster has been found.");
            // assign cluster index
            if (clusterTopTreeNodes.Count == 1)
            {
                // With a single cluster every sample becomes a no-call, and confidences are not
                // recomputed in this branch.
                root.SetClusterIndices(noCallIndex);
            }
            else
            {
                // Assignment must come before confidences, because the confidence step reads each
                // cluster's ClusterIndex.
                AssignClusterIndices(X, clusterTopTreeNodes);
                CalculateDataConfidencesPerCluster(clusterTopTreeNodes);
            }
            return clusterTopTreeNodes.Count;
        }

        #region Assign cluster indices.
        private void AssignClusterIndices(GeneralMatrix X, List<BayesianTreeNode> clusterTopTreeNodes)
        {
            // calculate probabilities
            int numberOfGenotypes = 2; // heterogeneous and nonheterogeneous ( homozygous like wild type in CNV)
            int numberOfClusters = clusterTopTreeNodes.Count; // 3 or more than 3
            // Row 0 flags a flat or missing left peak and row 1 the right one, with one column per
            // cluster.
            Boolean[,] peakDeviationTable = new bool[numberOfGenotypes, numberOfClusters];
            int d = X.RowDimension;
            int N = X.ColumnDimension;
            GeneralMatrix contingencyTable
                = CalculateGenotypeContingencyTable(clusterTopTreeNodes, d, N, ref peakDeviationTable);
            // find best fit in table
            IdentifyGenotypes(clusterTopTreeNodes, contingencyTable, peakDeviationTable);
        }
        /// <summary>
        /// Returns a 3 x clusters table holding, per mean curve, the scores for left homozygous,
        /// heterozygous and right homozygous, and fills the peak flags as a side effect.
        /// </summary>
        private GeneralMatrix CalculateGenotypeContingencyTable(List<BayesianTreeNode> clusterTopTreeNodes, int d, int N, ref bool[,] peakDeviationTable)
        {
            // calculate each cluster mean
            List<GeneralMatrix> meanCurves = CalculateMeanCurves(clusterTopTreeNodes, d, N);
            // detect on curve bumps or missing peaks
            DetectBumps(meanCurves, ref peakDeviationTable);
            // detect peaks in curves
            List<int> peakLocations = DetectMaximumPeakLocationsFromAllCurves(meanCurves);
            // calculate area under curve for half width in each curve starting from each peak position
            List<double> leftPeakAreas = new List<double>();
            List<double> rightPeakAreas = new List<double>();
            // The peak positions chosen across all curves fix one shared window, so every cluster
            // is measured over the same points.
            CalculateLeftAndRightPeakAreasPerCurve(d, meanCurves, peakLocations, leftPeakAreas, rightPeakAreas);
            // assign area ratio to each genotype from left and right areas
            GeneralMatrix genotypeProbability
                = CalculateProbabilityFromPeakAreas(meanCurves, leftPeakAreas, rightPeakAreas);
            return genotypeProbability;
        }
        private void DetectBumps(List<GeneralMatrix> meanCurves, ref bool[,] peakDeviationTable)
        {
            int numberOfGenotypes = peakDeviationTable.GetLength(0);
            int numberOfClusters = peakDeviationTable.GetLength(1);
            int dim = meanCurves[0].RowDimension;
            // Each mean curve is split at dim / 2 and each half is tested separately, with the
            // point at dim / 2 serving as the right end of the left half and the start of the
            // right half.
            int halfWidth = dim / 2;
            for (int i = 0; i < numberOfClusters; i++)
            {
                GeneralMatrix curve = meanCurves[i];
                Double startLeft = curve.GetElement(0, 0);
                Double endLeft = curve.GetElement(halfWidth, 0);
                
                // The reference is a triangle whose width is halfWidth and whose height is the
                // rise between the half's end points. For example, halfWidth 64 with ends 0.1 and
                // 0.5 gives 12.8, so the half is flagged when its sum is under 0.64. Equal end
                // values make this zero, and a positive sum then divides to infinity and is not
                // flagged.
                Double startLeftEnd = Math.Abs(endLeft - startLeft) * halfWidth / 2;
                Double sumLeft = 0.0;
                for (int j = 0; j < halfWidth; j++)
                {
                    Double value = curve.GetElement(j, 0);
                    if (linearBackgroundSubtraction)
                    {
                        Double ysbl = (endLeft - startLeft) * j / halfWidth + startLeft;
                        value -= ysbl;
                    }
                    sumLeft += value;
                }
                if (sumLeft / startLeftEnd < SIGNAL_NOISE_RATIO_THRESHOLD)
                {
                    peakDeviationTable[0, i] = true; // curve ends high: bump.
                }
                
                Double startRight = endLeft;
                Double endRight = curve.GetElement(dim - 1, 0);
                Double startRightEnd = Math.Abs(endRight - startRight) * halfWidth / 2;
                Double sumRight = 0.0;
                for (int j = halfWidth; j < dim; j++)
                {
                    Double value = curve.GetElement(j, 0);
                    if (linearBackgroundSubtraction)
                    {
                        Double ysbl = (endRight - startRight) * (j - halfWidth) / halfWidth + startRight;
                        value -= ysbl;
                    }
                    sumRight += value;
                }
                if (sumRight / startRightEnd < SIGNAL_NOISE_RATIO_THRESHOLD)
                {
                    peakDeviationTable[1, i] = true; // curve ends high: bump.
                }
            }
        }
        /// <summary>
        /// Averages the leaf Data of each cluster, which must be d x 1, into one mean curve per
        /// cluster, kept in the order of the list.
        /// </summary>
        private List<GeneralMatrix> CalculateMeanCurves(List<BayesianTreeNode> clusterTopTreeNodes, int d, int N)
        {
            List<GeneralMatrix> meanCurves = new List<GeneralMatrix>();
            foreach (BayesianTreeNode node in clusterTopTreeNodes)
            {
                List<TreeNode> leaves = new List<TreeNode>();
                node.GetLeaves(leaves);
                int i = 1;
                GeneralMatrix meanCurve = new GeneralMatrix(d, i, 0.0);
                foreach (TreeNode leaf in leaves)
                {
                    // Intensity and Size
                    meanCurve.AddEquals(leaf.Data);
                }
                meanCurve.MultiplyEquals(1.0 / leaves.Count);

                meanCurves.Add(meanCurve);
            }
            return meanCurves;
        }
        /// <summary>
        /// Counts the leaves under each cluster top node, in list order.
        /// </summary>
        private List<int> ClusterMemberCounts(List<BayesianTreeNode> clusterTopTreeNodes)
        {
            List<int> members = new List<int>();
            foreach (BayesianTreeNode node in clusterTopTreeNodes)
            {
                int N = 0;
                node.CountLeaves(ref N);
                members.Add(N);
            }
            return members;
        }
        /// <summary>
        /// Returns two indices in ascending order: the position of the tallest peak in one half and
        /// the tallest in the other half, taken from different curves.
        /// </summary>
        private List<int> DetectMaximumPeakLocationsFromAllCurves(List<GeneralMatrix> meanCurves)
        {
            int numberOfGenotypes = 2;
            int numberOfClusters = meanCurves.Count;

            GeneralMatrix peaks = new GeneralMatrix(numberOfGenotypes, numberOfClusters);
            GeneralMatrix locations = new GeneralMatrix(numberOfGenotypes, numberOfClusters);

            // find left and right maximal peaks and their locations for all curves
            DetectPeaksHeightsAndLocations(meanCurves, peaks, locations);

            // Left peaks vs right peaks on genotypes as maximum.
            List<int> peakLocations = AssignLeftAndRightPeaksByHeights(meanCurves, peaks, locations);

            return peakLocations;
        }

        private void DetectPeaksHeightsAndLocations(List<GeneralMatrix> meanCurves, GeneralMatrix peakContingencyTable, GeneralMatrix locationTable)
        {
            int col = 0;
            int rowLeft = 0;
            int rowRight = 1;
            foreach (GeneralMatrix curve in meanCurves)
            {
                // For each curve, row 0 records the maximum and its index in the left half [0,
                // dim/2), and row 1 does the same for the right half [dim/2, dim); columns follow
                // the curve order.
                int dim = curve.RowDimension;
                int halfDim = dim / 2;
                Double lmax = Double.MinValue;
                Double startLeft = curve.GetElement(0, 0);
                Double endLeft = curve.GetElement(halfDim, 0);
                int llocation = -1;
                for (int i = 0; i < halfDim; i++)
                {
                    Double value = curve.GetElement(i, 0);
                    if (useLinearBackgroundSubtractionToCalculateProbability && linearBackgroundSubtraction)
                    {
                        Double ysbl = (endLeft - startLeft) * i / halfDim + startLeft;
                        value -= ysbl;
                    }
                    if (value > lmax)
                    {
                        lmax = value;
                        llocation = i;
                    }
                }
                peakContingencyTable.SetElement(rowLeft, col, lmax);
                locationTable.SetElement(rowLeft, col, llocation);

                Double rmax = Double.MinValue;
                Double startRight = endLeft;
                Double endRight = curve.GetElement(dim - 1, 0);
                int rlocation = -1;
                for (int i = halfDim; i < dim; i++)
                {
                    Double value = curve.GetElement(i, 0);
                    if (useLinearBackgroundSubtractionToCalculateProbability && linearBackgroundSubtraction)
                    {
                        Double ysbl = (endRight - startRight) * i / halfDim + startRight;
                        value -= ysbl;
                    }
                    if (value > rmax)
                    {
                        rmax = value;
                        rlocation = i;
                    }
                }
                peakContingencyTable.SetElement(rowRight, col, rmax);
                locationTable.SetElement(rowRight, col, rlocation);
                
                ++col;
            }
        }
        private List<int> AssignLeftAndRightPeaksByHeights(List<GeneralMatrix> meanCurves,
            GeneralMatrix peakContingencyTable, GeneralMatrix locationTable)
        {
            int numberOfGenotypes = 2;
            int numberOfClusters = meanCurves.Count;

            List<int> peakLocations = new List<int>();
            List<int> assignedLocationIndices = new List<int>();
            List<int> assignedCurveIndices = new List<int>();

            // Greedy matching: each pass takes the highest remaining height whose half and curve
            // are both unused, and stops after two assignments or four passes. For example, left
            // heights 0.9, 0.2, 0.1 and right heights 0.3, 0.8, 1.0 pick the right peak of curve 2
            // first, then the left peak of curve 0.
            for (int i = 0; assignedLocationIndices.Count < numberOfGenotypes && i < 2 * numberOfGenotypes; i++)
            {
                double max = Double.MinValue;
                int locationIndex = -1;
                int curveIndex = -1;
                for (int j = 0; j < numberOfGenotypes; j++)
                {
                    if (!assignedLocationIndices.Contains(j))
                    {
                        for (int k = 0; k < numberOfClusters; k++)
                        {
                            if (!assignedCurveIndices.Contains(k))
                            {
                                Double value = peakContingencyTable.GetElement(j, k);
                                if (value > max)
                                {
                                    max = value;
                                    locationIndex = j;
                                    curveIndex = k;
                                }
                            }
                        }
                    }
                }
                if (locationIndex != -1 && curveIndex != -1)
                {
                    assignedLocationIndices.Add(locationIndex);
                    assignedCurveIndices.Add(curveIndex);
                    int location = Convert.ToInt32(locationTable.GetElement(locationIndex, curveIndex));
                    peakLocations.Add(location);
                }
            }
            // Left-half indices are always below right-half ones, so sorting puts the left peak
            // first, as the window code expects.
            peakLocations.Sort();

            return peakLocations;
        }

        private void CalculateLeftAndRightPeakAreasPerCurve(int d, List<GeneralMatrix> meanCurves,
            List<int> peakLocations, List<double> leftPeakAreas, List<double> rightPeakAreas)
        {
            // The window is centered midway between the peaks and spans one peak-to-peak gap. For
            // example, peaks at 35 and 105 give center 70 and halfWidth 35, so the left side
            // covers points 35 to 69 and the right side 70 to 104.
            int center = (peakLocations[1] + peakLocations[0]) / 2;
            int halfWidth = (peakLocations[1] - peakLocations[0] + 1) / 2;
            // Peaks two or fewer points apart give halfWidth below 2 and throw, which RunAlgorithm
            // reports as false.
            if (halfWidth < 2)
            {
                throw new Exception("Peak spacing error.");
            }
            int leftStart = center - halfWidth;
            int rightEnd = center + halfWidth;
            leftStart = Math.Max(0, leftStart);
            rightEnd = Math.Min(d, rightEnd);
            foreach (GeneralMatrix curve in meanCurves)
            {
                double leftIntegral = 0.0;
                Double startLeft = curve.GetElement(0, 0);
                Double endLeft = curve.GetElement(center, 0);
                for (int i = leftStart; i < center; i++)
                {
                    Double value = curve.GetElement(i, 0);
                    if (useLinearBackgroundSubtractionToCalculateProbability && linearBackgroundSubtraction)
                    {
                        Double ysbl = (endLeft - startLeft) * i / center + startLeft;
                        value -= ysbl;
                    }
                    leftIntegral += value;
                }
                // Dividing by the point count makes each value a mean height rather than a sum,
                // even when clamping shortens one side.
                leftIntegral = leftIntegral / (center - leftStart);
                leftPeakAreas.Add(leftIntegral);
                double rightIntegral = 0.0;
                Double startRight = endLeft;
                Double endRight = curve.GetElement(rightEnd - 1, 0);
                for (int i = center; i < rightEnd; i++)
                {
                    Double value = curve.GetElement(i, 0);
                    if (useLinearBackgroundSubtractionToCalculateProbability && linearBackgroundSubtraction)
                    {
                        Double ysbl = (endRight - startRight) * i / center + startRight;
                        value -= ysbl;
                    }
                    rightIntegral += value;
                }
                rightIntegral = rightIntegral / (rightEnd - center);
                rightPeakAreas.Add(rightIntegral);
            }
        }

        private GeneralMatrix CalculateProbabilityFromPeakAreas(List<GeneralMatrix> meanCurves,
            List<double> leftPeakAreas, List<double> rightPeakAreas)
        {
            int numberOfClusters = meanCurves.Count;
            GeneralMatrix probability = new GeneralMatrix(3, numberOfClusters, 0.0); // 0 left homozygous, 1 heterozygous, 2 right homozygous
            for (int i = 0; i < numberOfClusters; i++)
            {
                double p = CalculateHeterozygousProbability(i, leftPeakAreas, rightPeakAreas);
                // assign probabilities
                SetGenotypesProbabilities(i, probability, p, leftPeakAreas, rightPeakAreas);
            }

            return probability;
        }

        /// <summary>
        /// Returns the ratio of the smaller window mean to the larger, after clamping negatives to
        /// 0. For example, 0.3 and 0.6 give 0.5, equal means give 1, and both near zero give 0.
        /// </summary>
        private double CalculateHeterozygousProbability(int curveIndex,
            List<double> leftPeakAreas, List<double> rightPeakAreas)
        {
            double lim = Math.Min(leftPeakAreas[curveIndex], rightPeakAreas[curveIndex]);
            double lmax = Math.Max(leftPeakAreas[curveIndex], rightPeakAreas[curveIndex]);
            lim = Math.Max(lim, 0.0);
            lmax = Math.Max(lmax, 0.0);
            if (lmax < EPSILON)
            {
                lim = 0.0;
                lmax = EPSILON;
            }
            double p = lim / lmax;
            return p;
        }

        /// <summary>
        /// The heterozygous row gets p, the side with the larger mean gets 1 - p, and the other
        /// homozygous row gets 0, with ties going to the right. For example, left 0.6 and right 0.3
        /// give 0.5, 0.5 and 0.
        /// </summary>
        private void SetGenotypesProbabilities(int curveIndex, GeneralMatrix probability,
            double heterozygousProbability, List<double> leftPeakAreas, List<double> rightPeakAreas)
        {
            int leftIndex = 0;
            int heteroIndex = 1;
            int rightIndex = 2;

            probability.SetElement(heteroIndex, curveIndex, heterozygousProbability);

            double p = 1.0 - heterozygousProbability;
            if (leftPeakAreas[curveIndex] > rightPeakAreas[curveIndex])
            {
                probability.SetElement(leftIndex, curveIndex, p);
                probability.SetElement(rightIndex, curveIndex, 0.0);
            }
            else
            {
                probability.SetElement(leftIndex, curveIndex, 0.0);
                probability.SetElement(rightIndex, curveIndex, p);
            }
        }

        private void IdentifyGenotypes(List<BayesianTreeNode> clusterTopTreeNodes,
            GeneralMatrix contingencyTable, Boolean[,] peakDeviationTable)
        {
            // Repeatedly picks the highest-scoring pair of an unassigned cluster and an unassigned
            // genotype and labels that cluster, so each genotype goes to at most one cluster.
            int genotypeCount = contingencyTable.RowDimension;
            int curveCount = contingencyTable.ColumnDimension;
            List<int> assignedGenotypeIndices = new List<int>();
            List<int> assignedTopTreeNodeIndices = new List<int>();
            // assign each curve to one or none genotype.
            int maxLoopCount = curveCount * genotypeCount;
            // Passes are capped at twice clusters times genotypes, and a pass that finds no
            // candidate changes nothing. The loop ends once every cluster or all three genotypes
            // are taken.
            for (int i = 0; i < maxLoopCount * 2; i++)
            {
                // filter too small nodes
                int populationThreshold = GetTopTreeNodesPopulationThreshold(clusterTopTreeNodes, assignedTopTreeNodeIndices);
                // find max probability
                int selectedGenotypeIndex = -1;
                int selectedTopTreeNodeIndex = -1;
                double maximumProbability = SearchHighestProbability(ref selectedGenotypeIndex, ref selectedTopTreeNodeIndex,
                    contingencyTable, assignedGenotypeIndices, assignedTopTreeNodeIndices, populationThreshold,
                    clusterTopTreeNodes, peakDeviationTable);
                // assign TopTreeNode clusterIndex
                if (selectedGenotypeIndex != -1 && selectedTopTreeNodeIndex != -1)
                {
                    AssignTopTreeNodeClusterIndex(selectedGenotypeIndex, selectedTopTreeNodeIndex, maximumProbability,
                        clusterTopTreeNodes, assignedGenotypeIndices, assignedTopTreeNodeIndices);
                }
                // all curves or all genotypes have been assigned
                if (assignedTopTreeNodeIndices.Count >= curveCount || assignedGenotypeIndices.Count >= genotypeCount)
                {
                    break;
                }
            }
            // set unassigned TreeNode clusterIndex
            SetUnassignedTreeNodes(clusterTopTreeNodes, assignedTopTreeNodeIndices);
        }
        private int GetTopTreeNodesPopulationThreshold(List<BayesianTreeNode> clusterTopTreeNodes,
            List<int> assignedTopTreeNodeIndices)
        {
            // Returns min(5, floor(0.25 x the largest N among unassigned nodes)); for example, 40
            // gives 5 and 12 gives 3. It is recomputed each pass, so it can fall as large clusters
            // are assigned.
            int max_population_threshold = 5;
            int max_population = 0;
            int cnt = 0;
            foreach (BayesianTreeNode node in clusterTopTreeNodes)
            {
                if (!assignedTopTreeNodeIndices.Contains(cnt++) && node.N > max_population)
                {
                    max_population = node.N;
                }
            }
            double nodeSizeFraction = 0.25;
            int population_threshold = (int)(max_population * nodeSizeFraction);
            return Math.Min(max_population_threshold, population_threshold);
        }
        private double SearchHighestProbability(ref int genotypeIndex, ref int topTreeNodeIndex,
            GeneralMatrix contingencyTable, List<int> assignedGenotypeIndices, List<int> assignedTopTreeNodeIndices,
            int populationThreshold, List<BayesianTreeNode> clusterTopTreeNodes, bool[,] peakDeviationTable)
        {
            int genotypeCount = contingencyTable.RowDimension;
            int curveCount = contingencyTable.ColumnDimension;
            // Starting at EPSILON means a pair is chosen only if its score is strictly above it;
            // otherwise the ref indices keep the values passed in (-1 from the caller).
            double maximumProbability = EPSILON;
            for (int j = 0; j < curveCount; j++)
            {
                // Clusters with N below the threshold are skipped, as are genotypes whose needed
                // peak was flagged by DetectBumps.
                if (!assignedTopTreeNodeIndices.Contains(j) && clusterTopTreeNodes[j].N >= populationThreshold) // remove small clusters
                {
                    for (int i = 0; i < genotypeCount; i++)
                    {
                        bool hasGoodPeaks = HasGoodPeak(i, j, peakDeviationTable);
                        if (hasGoodPeaks && !assignedGenotypeIndices.Contains(i))
                        {
                            double probability = contingencyTable.GetElement(i, j);
                            if (probability > maximumProbability)
                            {
                                maximumProbability = probability;
                                genotypeIndex = i;
                                topTreeNodeIndex = j;
                            }
                        }
                    }
                }
            }
            return maximumProbability;
        }
        private bool HasGoodPeak(int genotypeIndex, int topTreeNodeIndex, bool[,] peakDeviationTable)
        {
            // Left homozygous needs a clean left half, right homozygous a clean right half, and
            // heterozygous both; any other index passes.
            bool hasGoodPeak = true;
            if (genotypeIndex == 0) // left homo
            {
                hasGoodPeak &= !peakDeviationTable[0, topTreeNodeIndex];
            }
            else if (genotypeIndex == 1) // hetero
            {
                hasGoodPeak &= !peakDeviationTable[0, topTreeNodeIndex] && !peakDeviationTable[1, topTreeNodeIndex];
            }
            else if (genotypeIndex == 2) // right homo
            {
                hasGoodPeak &= !peakDeviationTable[1, topTreeNodeIndex];
            }
            return hasGoodPeak;
        }
        private void AssignTopTreeNodeClusterIndex(int genotypeIndex, int topTreeNodeIndex, double maximumProbability,
            List<BayesianTreeNode> clusterTopTreeNodes, List<int> assignedGenotypeIndices,
            List<int> assignedTopTreeNodeIndices)
        {
            double threshold = EPSILON;
            // The pair is marked as used even when the cluster ends up a no-call, so it is never
            // picked again.
            assignedGenotypeIndices.Add(genotypeIndex);
            assignedTopTreeNodeIndices.Add(topTreeNodeIndex);
            if (maximumProbability > threshold)
            {
                clusterTopTreeNodes[topTreeNodeIndex].SetClusterIndices(genotypeIndex);
            }
            else
            {
                clusterTopTreeNodes[topTreeNodeIndex].SetClusterIndices(noCallIndex);
            }
        }
        private void SetUnassignedTreeNodes(List<BayesianTreeNode> clusterTopTreeNodes,
            List<int> assignedTopTreeNodeIndices)
        {
            for (int i = 0; i < clusterTopTreeNodes.Count; i++)
            {
                // Clusters never matched, and any matched cluster whose N is 1, become no-calls.
                if (!assignedTopTreeNodeIndices.Contains(i) || clusterTopTreeNodes[i].N == 1) // not assigned or single member
                {
                    clusterTopTreeNodes[i].SetClusterIndices(noCallIndex);
                }
            }
        }
        private void CalculateDataConfidencesPerCluster(List<BayesianTreeNode> clusterTopTreeNodes)
        {
            // Must run after IdentifyGenotypes, since each cluster's ClusterIndex selects its
            // prior mean.
            foreach (BayesianTreeNode cluster in clusterTopTreeNodes)
            {
                List<TreeNode> leaves = new List<TreeNode>();
                cluster.GetLeaves(leaves);
                int clusterIndex = cluster.ClusterIndex;
                if (clusterIndex == noCallIndex)
                {
                    foreach (TreeNode node in leaves)
                    {
                        (node as BayesianTreeNode).Confidence = 0.0;
                    }
                }
                else // given genotype
                {
                    // The genotype index 0, 1 or 2 picks the matching prior mean from m_0.
                    GeneralMatrix m_0 = priors.m_0[clusterIndex];
                    GaussianWishartDistribution gwd = new GaussianWishartDistribution(priors.nu_0,
                        priors.beta_0, m_0, priors.W_0_inv, leaves);
                    gwd.CalculateDataConfidences();

                    // adjust confidence for better visualization
                    foreach (BayesianTreeNode node in leaves)
                    {
                        // Raising the percentage to the power 0.1 lifts low values sharply: 1
                        // becomes about 63.1, 50 becomes about 93.3, and 100 stays 100.
                        Double confidence = Math.Pow(node.Confidence / 100.0, 0.1) * 100.0;
                        node.Confidence = confidence;
                    }
                }
            }
        }
        #endregion
        private void SetTreeNodeResults(BayesianTreeNode treeNode, ref int[] labels, ref Double[] confidences)
        {
            // Walks the dendrogram depth first and writes each leaf's label and confidence at the
            // index given by its ID; a leaf whose ID does not convert to an integer is skipped.
            if (treeNode.IsLeaf)
            {
                int id = -1;
                try
                {
                    id = Convert.ToInt32(treeNode.ID);
                }
                catch
                {
                    return;
                }
                labels[id] = treeNode.ClusterIndex;
                confidences[id] = treeNode.Confidence;
            }
            else
            {
                SetTreeNodeResults((BayesianTreeNode)treeNode.Left, ref labels, ref confidences);
                SetTreeNodeResults((BayesianTreeNode)treeNode.Right, ref labels, ref confidences);
            }
        }
        #endregion Find Clusters on the Dendrogram and Set Indices of Each Cluster on the Tree
    }
}

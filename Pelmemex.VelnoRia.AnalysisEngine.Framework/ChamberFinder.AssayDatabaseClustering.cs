/*
 * Fits the stored assay database to the current run and then uses it to call genotypes for each
 * SNP. GetClusterCenters pairs each qualifying SNP's three database cluster centers with the three
 * centers predicted for this run. CalculateAffineParametersInClosedForm turns those pairs into a
 * per-axis scale and offset, and SetAffineTransformationToDatabase hands that same scale and
 * offset to every assay's classifier. CalculateMatchingScore rates how well each SNP's predicted
 * centers sit next to the matching database centers, and that score gates which SNPs join the fit.
 * KMeansClusteringWithDatabase copies database centers and covariances into the shared output
 * cluster model, then relabels chambers with method A (AssayDatabaseFor1StepSoftClustering) or
 * method B (AssayDatabaseForLabelingFollowedByGenotypeMatching).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Pelmemex.VelnoRia.Common;

using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Common.ImagingProcessing;

using C1DDouble = Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1DDouble;
using ClustersInSingleSNP = Pelmemex.VelnoRia.DataModel.AnalysisDataType.ClustersInSingleSNP;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Builds matched point lists for the affine fit. For each qualifying SNP it appends three
        /// database centers to x/y and the three centers predicted for this run to X/Y, in the
        /// order XX, XY, YY, so x[k], y[k] and X[k], Y[k] describe the same genotype cluster. A SNP
        /// qualifies only when its classifier and its cluster model both have exactly three
        /// clusters, all three fitted centers are non-null and non-NaN, and any passed score is
        /// above 0.5. N is the number of pairs, three per SNP; snpIndex and assayInletIndices
        /// repeat each SNP's values three times to stay aligned.
        /// </summary>
        private Tuple<int, double[], double[], double[], double[], int[], int[]> GetClusterCenters(AssayClassifiers assayClassifiers,
                                                                                                   C2DClusterModel snpOutputClusterModel,
                                                                                                   C1DDouble snpPanelMatchingScore = null)
        {
            // Step 1: Global NTC Normalization for Auto x Auto clusters within same dataset
            bool isGlobalNTCNormalization = IsGlobalNTCNormalization();

            // x and y take database coordinates and X and Y the run-predicted coordinates; all six
            // lists grow by three per accepted SNP, so index k lines up across them.
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();
            List<double> XList = new List<double>();
            List<double> YList = new List<double>();
            List<int> snpIndexList = new List<int>();
            List<int> assayInletIndexList = new List<int>();
            // Captured by the callback and raised by three per accepted SNP, so at the end it
            // equals the length of every returned array.
            int N = 0;
            ForEachAssay((int snp, AssayChambersIterator assayChambersIterator) =>
            {
                int assayInletIndex = assayChambersIterator.AssayInletIndex;
                AssayClusterInfo assayInfo = assayClassifiers.GetClassifierByInletIndex(assayInletIndex);
                // Only three-cluster assays take part; returning false here adds nothing to any
                // list for this SNP.
                if (assayInfo == null || assayInfo.NumberOfClusters != 3)
                    return false;

                // m_data[snp] is read before the null test, so snpOutputClusterModel and its
                // m_data must themselves be non-null.
                ClustersInSingleSNP snpClusterModel = snpOutputClusterModel.m_data[snp];
                // All three fitted centers must exist and hold no NaN, because they may be copied
                // into the predicted centers below and then serve as fit targets.
                if (snpClusterModel == null ||
                    snpClusterModel.m_numAutoClusters != 3 ||
                    IsNullClusterCenter(snpClusterModel.m_clusterCenter[0]) ||
                    IsNullClusterCenter(snpClusterModel.m_clusterCenter[1]) ||
                    IsNullClusterCenter(snpClusterModel.m_clusterCenter[2]))
                    return false;

                // With a score array passed, the SNP is dropped when its score is 0.5 or less, and
                // also when tempSnpPanelMatchingScore exists and holds 0.5 or less for it, so both
                // scores must pass.
                if (snpPanelMatchingScore != null)
                {
                    if (snpPanelMatchingScore.m_data[snp] <= 0.5 ||
                        (tempSnpPanelMatchingScore != null && tempSnpPanelMatchingScore[snp] <= 0.5))
                        return false;
                }

                int numberOfClusters = 3;
                for (int clusterIndex = 0; clusterIndex < numberOfClusters; clusterIndex++)
                {
                    // Database rows 0, 1 and 2 are paired with the XX, XY and YY predicted centers
                    // appended below, so the row order must match that order.
                    double databaseClusterCenterX = assayInfo.ClusterCenters[clusterIndex][0];
                    xList.Add(databaseClusterCenterX);
                    double databaseClusterCenterY = assayInfo.ClusterCenters[clusterIndex][1];
                    yList.Add(databaseClusterCenterY);
                }

                // A predicted center that is already set, for example by
                // SetAssayClassifierInfoToOutput, is kept; only a null field is filled from the
                // fitted center with the same index. The guard above already rejected null or NaN
                // centers, so the inner copy always happens here.
                if (snpClusterModel.m_predictedCenterXX == null)
                {
                    snpClusterModel.m_predictedCenterXX = new double[2];
                    if (!IsNullClusterCenter(snpClusterModel.m_clusterCenter[0]))
                    {
                        snpClusterModel.m_predictedCenterXX[0] = snpClusterModel.m_clusterCenter[0][0];
                        snpClusterModel.m_predictedCenterXX[1] = snpClusterModel.m_clusterCenter[0][1];
                    }
                }
                // This writes into the shared cluster model, so after this call
                // CalculateMatchingScore and GetDatabaseClusterCenters no longer skip this SNP for
                // a null predicted center.
                double[] predictedXX = snpClusterModel.m_predictedCenterXX;
                XList.Add(predictedXX[0]);
                YList.Add(predictedXX[1]);
                snpIndexList.Add(snp);
                assayInletIndexList.Add(assayInletIndex);

                if (snpClusterModel.m_predictedCenterXY == null)
                {
                    snpClusterModel.m_predictedCenterXY = new double[2];
                    if (!IsNullClusterCenter(snpClusterModel.m_clusterCenter[1]))
                    {
                        snpClusterModel.m_predictedCenterXY[0] = snpClusterModel.m_clusterCenter[1][0];
                        snpClusterModel.m_predictedCenterXY[1] = snpClusterModel.m_clusterCenter[1][1];
                    }
                }
                double[] predictedXY = snpClusterModel.m_predictedCenterXY;
                XList.Add(predictedXY[0]);
                YList.Add(predictedXY[1]);
                snpIndexList.Add(snp);
                assayInletIndexList.Add(assayInletIndex);

                if (snpClusterModel.m_predictedCenterYY == null)
                {
                    snpClusterModel.m_predictedCenterYY = new double[2];
                    if (!IsNullClusterCenter(snpClusterModel.m_clusterCenter[2]))
                    {
                        snpClusterModel.m_predictedCenterYY[0] = snpClusterModel.m_clusterCenter[2][0];
                        snpClusterModel.m_predictedCenterYY[1] = snpClusterModel.m_clusterCenter[2][1];
                    }
                }
                double[] predictedYY = snpClusterModel.m_predictedCenterYY;
                XList.Add(predictedYY[0]);
                YList.Add(predictedYY[1]);
                snpIndexList.Add(snp);
                assayInletIndexList.Add(assayInletIndex);

                // Three pairs per SNP; two accepted SNPs leave N at 6.
                N += numberOfClusters;
                return true;
            });

            double[] x = xList.ToArray();
            double[] y = yList.ToArray();
            double[] X = XList.ToArray();
            double[] Y = YList.ToArray();
            int[] snpIndex = snpIndexList.ToArray();
            int[] assayInletIndices = assayInletIndexList.ToArray();

            return new Tuple<int, double[], double[], double[], double[], int[], int[]>(N, x, y, X, Y, snpIndex, assayInletIndices);
        }

        /// <summary>
        /// A center counts as missing when the array is null or either of its first two coordinates
        /// is NaN; indexes 0 and 1 are read, so a non-null array needs at least two elements.
        /// </summary>
        private bool IsNullClusterCenter(double[] clusterCenter)
        {
            return (clusterCenter == null ||
                    double.IsNaN(clusterCenter[0]) ||
                    double.IsNaN(clusterCenter[1]));
        }

        /// <summary>
        /// Fits X = A[0,0]*x + t[0] and Y = A[1,1]*y + t[1] by matching the mean and standard
        /// deviation of each axis separately; A has no off-diagonal terms, so there is no rotation
        /// or shear. Example: x = {0, 2} and X = {10, 14} give means 1 and 12 and variances 1 and
        /// 4, so the scale is sqrt(4)/sqrt(1) = 2 and the offset is 12 - 2*1 = 10, which maps 0 to
        /// 10 and 2 to 14.
        /// </summary>
        private Tuple<double[,], double[]> CalculateAffineParametersInClosedForm(double N, double[] x, double[] y, double[] X, double[] Y)
        {
            var centroids = CalculateCentroids(N, x, y, X, Y);
            var varainces = CalculateVariances(N, x, y, X, Y, centroids);
            return CalculateAffineParametersFromMeans(centroids, varainces);
        }

        /// <summary>
        /// Averages the first N entries of each array; Item1 is the source (x, y) mean and Item2
        /// the target (X, Y) mean. N must not exceed the array lengths, and with N = 0 every
        /// division is 0/0, so all four means come out NaN.
        /// </summary>
        private Tuple<double[], double[]> CalculateCentroids(double N, double[] x, double[] y, double[] X, double[] Y)
        {
            double xBar = 0.0, yBar = 0.0, XBar = 0.0, YBar = 0.0;
            for (int k = 0; k < N; ++k)
            {
                xBar = xBar + x[k];
                yBar = yBar + y[k];
                XBar = XBar + X[k];
                YBar = YBar + Y[k];
            }
            double[] source = new double[2] { xBar / N, yBar / N };
            double[] target = new double[2] { XBar / N, YBar / N };
            return new Tuple<double[], double[]>(source, target);
        }

        /// <summary>
        /// Population variances, divided by N rather than N - 1, taken about the given centroids.
        /// Because source and target use the same divisor, that choice cancels in the ratio of
        /// standard deviations taken later.
        /// </summary>
        private Tuple<double[], double[]> CalculateVariances(double N, double[] x, double[] y, double[] X, double[] Y, Tuple<double[], double[]> centroids)
        {
            double xBar = centroids.Item1[0];
            double yBar = centroids.Item1[1];
            double XBar = centroids.Item2[0];
            double YBar = centroids.Item2[1];
            double variance_x = 0.0, variance_y = 0.0, variance_X = 0.0, variance_Y = 0.0;
            for (int k = 0; k < N; ++k)
            {
                double x_centered = x[k] - xBar;
                double y_centered = y[k] - yBar;
                variance_x = variance_x + (x_centered * x_centered);
                variance_y = variance_y + (y_centered * y_centered);
                double X_centered = X[k] - XBar;
                double Y_centered = Y[k] - YBar;
                variance_X = variance_X + (X_centered * X_centered);
                variance_Y = variance_Y + (Y_centered * Y_centered);
            }

            // Item1 holds the x and y variances and Item2 the X and Y variances, the layout
            // CalculateAffineParametersFromMeans reads.
            double[] sourceMeans = new double[2] { variance_x / N, variance_y / N };
            double[] targetMeans = new double[2] { variance_X / N, variance_Y / N };
            return new Tuple<double[], double[]>(sourceMeans, targetMeans);
        }

        /// <summary>
        /// Builds the diagonal scale as target over source standard deviation, plus the offset that
        /// carries the source mean onto the target mean. If a source axis has zero variance, as
        /// when every source value on it is equal, the division gives infinity or NaN, and that
        /// value flows into t as well.
        /// </summary>
        private Tuple<double[,], double[]> CalculateAffineParametersFromMeans(Tuple<double[], double[]> centroids, Tuple<double[], double[]> varainces)
        {
            double xBar = centroids.Item1[0];
            double yBar = centroids.Item1[1];
            double XBar = centroids.Item2[0];
            double YBar = centroids.Item2[1];
            double variance_x = varainces.Item1[0];
            double variance_y = varainces.Item1[1];
            double variance_X = varainces.Item2[0];
            double variance_Y = varainces.Item2[1];

            double[,] A = new double[2, 2];
            A[0, 0] = Math.Sqrt(variance_X) / Math.Sqrt(variance_x);
            A[1, 1] = Math.Sqrt(variance_Y) / Math.Sqrt(variance_y);
            A[0, 1] = A[1, 0] = 0.0;
            double[] t = new double[2];
            // Chosen so that A times the source mean plus t equals the target mean exactly on each
            // axis.
            t[0] = XBar - (A[0, 0] * xBar);
            t[1] = YBar - (A[1, 1] * yBar);
            return new Tuple<double[,], double[]>(A, t);
        }


        /// <summary>
        /// Gives every assay the same fitted transform: the diagonal of A becomes the two scales, t
        /// becomes the two offsets, and the three dosemeter factors are set to 1. Only A[0,0] and
        /// A[1,1] are read, which are the only entries CalculateAffineParametersFromMeans can make
        /// non-zero. Each assay's transform goes through AccumulativeUpdateNormalizationOfOneAssay,
        /// so calling this twice passes the transform to each assay twice.
        /// </summary>
        private void SetAffineTransformationToDatabase(AssayClassifiers assayClassifiers, double[,] A, double[] t)
        {
            // Step 1: Global NTC Normalization for Auto x Auto clusters within same dataset
            bool isGlobalNTCNormalization = IsGlobalNTCNormalization();

            ForEachAssay((int snp, AssayChambersIterator assayChambersIterator) =>
            {
                int assayInletIndex = assayChambersIterator.AssayInletIndex;

                // A new NormalizationInfo per assay, so no two assays are handed the same object.
                NormalizationInfo normInfo = new NormalizationInfo();
                double transA1 = t[0];

                double transA2 = t[1];

                double scaleA1 = A[0, 0];
                double scaleA2 = A[1, 1];

                normInfo.scaleA1 = scaleA1;
                normInfo.scaleA2 = scaleA2;

                normInfo.transA1 = transA1;
                normInfo.transA2 = transA2;

                normInfo.dosemeterRef = 1;
                normInfo.dosemeterA1 = 1;
                normInfo.dosemeterA2 = 1;

                assayClassifiers.AccumulativeUpdateNormalizationOfOneAssay(normInfo, assayInletIndex);
                return true;
            });
        }

        /// <summary>
        /// Lists database centers, three per qualifying SNP in row order 0, 1, 2, for SNPs that
        /// pass the same cluster-count tests as GetClusterCenters. Here a SNP also needs all three
        /// predicted centers already set, and the score test reads only the passed array, not
        /// tempSnpPanelMatchingScore. Item1 holds the x coordinates and Item2 the y coordinates.
        /// </summary>
        private Tuple<double[], double[]> GetDatabaseClusterCenters(AssayClassifiers assayClassifiers,
                                                                    C2DClusterModel snpOutputClusterModel,
                                                                    C1DDouble snpPanelMatchingScore = null)
        {
            // Step 1: Global NTC Normalization for Auto x Auto clusters within same dataset
            bool isGlobalNTCNormalization = IsGlobalNTCNormalization();
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();

            ForEachAssay((int snp, AssayChambersIterator assayChambersIterator) =>
            {
                int numberOfClusters = 3;

                int assayInletIndex = assayChambersIterator.AssayInletIndex;
                AssayClusterInfo assayInfo = assayClassifiers.GetClassifierByInletIndex(assayInletIndex);
                if (assayInfo == null || assayInfo.NumberOfClusters != numberOfClusters)
                    return false;

                ClustersInSingleSNP snpClusterModel = snpOutputClusterModel.m_data[snp];
                if (snpClusterModel == null || snpClusterModel.m_numAutoClusters != numberOfClusters ||
                    snpClusterModel.m_predictedCenterXX == null || snpClusterModel.m_predictedCenterXY == null || snpClusterModel.m_predictedCenterYY == null)
                    return false;

                if (snpPanelMatchingScore != null && snpPanelMatchingScore.m_data[snp] <= 0.5)
                    return false;

                for (int clusterIndex = 0; clusterIndex < numberOfClusters; clusterIndex++)
                {
                    double databaseClusterCenterX = assayInfo.ClusterCenters[clusterIndex][0];
                    xList.Add(databaseClusterCenterX);
                    double databaseClusterCenterY = assayInfo.ClusterCenters[clusterIndex][1];
                    yList.Add(databaseClusterCenterY);
                }

                return true;
            });

            double[] X = xList.ToArray();
            double[] Y = yList.ToArray();
            return new Tuple<double[], double[]>(X, Y);
        }

        /// <summary>
        /// Scores how well each three-cluster SNP's predicted centers line up with the database
        /// centers. Each term has the form (d_other - d_own)/max(d_other, d_own), where d_own is
        /// the distance to the database center the predicted center should match and d_other the
        /// distance to a neighbor. The term lies in [-1, 1] and is positive only when the predicted
        /// center is nearer its own center. The smallest of the four terms is mapped by (s + 1)/2
        /// into [0, 1], so a score above 0.5 means every checked predicted center is nearer its own
        /// database center.
        /// </summary>
        private void CalculateMatchingScore(AssayClassifiers assayClassifiers,
                                            C2DClusterModel snpOutputClusterModel,
                                            C1DDouble snpPanelMatchingScore,
                                            bool firstPass)
        {
            int numberOfClusters = 3;
            ForEachAssay((int snp, AssayChambersIterator assayChambersIterator) =>
            {
                int assayInletIndex = assayChambersIterator.AssayInletIndex;
                AssayClusterInfo assayInfo = assayClassifiers.GetClassifierByInletIndex(assayInletIndex);
                if (assayInfo == null || assayInfo.NumberOfClusters != numberOfClusters)
                    return false;

                ClustersInSingleSNP snpClusterModel = snpOutputClusterModel.m_data[snp];
                if (snpClusterModel == null || snpClusterModel.m_numAutoClusters != numberOfClusters ||
                    snpClusterModel.m_predictedCenterXX == null || snpClusterModel.m_predictedCenterXY == null || snpClusterModel.m_predictedCenterYY == null)
                    return false;

                // On later passes a SNP already at 0.5 or below is set to -1 and not rescored, so
                // once it fails it keeps failing. On the first pass every SNP is rescored. This
                // test reads only the passed array, not tempSnpPanelMatchingScore.
                if (!firstPass && snpPanelMatchingScore != null && snpPanelMatchingScore.m_data != null && snpPanelMatchingScore.m_data[snp] <= 0.5)
                {
                    snpPanelMatchingScore.m_data[snp] = -1; //unqualified
                    return false;
                }

                double[] predictedXX = snpClusterModel.m_predictedCenterXX;
                double[] predictedXY = snpClusterModel.m_predictedCenterXY;
                double[] predictedYY = snpClusterModel.m_predictedCenterYY;

                double[][] databaseClusterCenters = assayInfo.ClusterCenters;
                double[][,] covariances = new double[][,]
                {
                    assayInfo.A1A1.GetPoolCovariance(),
                    assayInfo.A1A2.GetPoolCovariance(),
                    assayInfo.A2A2.GetPoolCovariance(),
                };

                // i, j and k index database center rows 0, 1 and 2, which the XX, XY and YY
                // predicted centers are expected to match.
                int i = 0, j = 1, k = 2;
                double distance_predictedXX_to_databaseClusterCenters_i = Math.Sqrt(Math.Pow(predictedXX[0] - databaseClusterCenters[i][0], 2) + Math.Pow(predictedXX[1] - databaseClusterCenters[i][1], 2));
                double distance_predictedXX_to_databaseClusterCenters_j = Math.Sqrt(Math.Pow(predictedXX[0] - databaseClusterCenters[j][0], 2) + Math.Pow(predictedXX[1] - databaseClusterCenters[j][1], 2));
                // XX term, positive when predictedXX is nearer row i than row j. Example:
                // distances 1 to row i and 4 to row j give (4 - 1)/4 = 0.75. Row k is not compared
                // for XX.
                double matchingScore = (distance_predictedXX_to_databaseClusterCenters_j - distance_predictedXX_to_databaseClusterCenters_i) / (Math.Max(distance_predictedXX_to_databaseClusterCenters_i, distance_predictedXX_to_databaseClusterCenters_j));

                double distance_predictedXY_to_databaseClusterCenters_i = Math.Sqrt(Math.Pow(predictedXY[0] - databaseClusterCenters[i][0], 2) + Math.Pow(predictedXY[1] - databaseClusterCenters[i][1], 2));
                double distance_predictedXY_to_databaseClusterCenters_j = Math.Sqrt(Math.Pow(predictedXY[0] - databaseClusterCenters[j][0], 2) + Math.Pow(predictedXY[1] - databaseClusterCenters[j][1], 2));
                // XY is checked against both neighbors: nearer row j than row i here, and nearer
                // row j than row k in the next term.
                matchingScore = Math.Min(matchingScore, (distance_predictedXY_to_databaseClusterCenters_i - distance_predictedXY_to_databaseClusterCenters_j) / (Math.Max(distance_predictedXY_to_databaseClusterCenters_i, distance_predictedXY_to_databaseClusterCenters_j)));

                double distance_predictedXY_to_databaseClusterCenters_k = Math.Sqrt(Math.Pow(predictedXY[0] - databaseClusterCenters[k][0], 2) + Math.Pow(predictedXY[1] - databaseClusterCenters[k][1], 2));
                matchingScore = Math.Min(matchingScore, (distance_predictedXY_to_databaseClusterCenters_k - distance_predictedXY_to_databaseClusterCenters_j) / (Math.Max(distance_predictedXY_to_databaseClusterCenters_k, distance_predictedXY_to_databaseClusterCenters_j)));

                double distance_predictedYY_to_databaseClusterCenters_j = Math.Sqrt(Math.Pow(predictedYY[0] - databaseClusterCenters[j][0], 2) + Math.Pow(predictedYY[1] - databaseClusterCenters[j][1], 2));
                double distance_predictedYY_to_databaseClusterCenters_k = Math.Sqrt(Math.Pow(predictedYY[0] - databaseClusterCenters[k][0], 2) + Math.Pow(predictedYY[1] - databaseClusterCenters[k][1], 2));
                // YY term, positive when predictedYY is nearer row k than row j; row i is not
                // compared for YY.
                matchingScore = Math.Min(matchingScore, (distance_predictedYY_to_databaseClusterCenters_j - distance_predictedYY_to_databaseClusterCenters_k) / (Math.Max(distance_predictedYY_to_databaseClusterCenters_j, distance_predictedYY_to_databaseClusterCenters_k)));

                // The result goes to the passed array when it has data, otherwise to
                // tempSnpPanelMatchingScore. Example: a smallest term of 0.75 stores (0.75 + 1)/2
                // = 0.875, while a smallest term of -0.2 stores 0.4, which fails the 0.5 cut.
                if (snpPanelMatchingScore != null && snpPanelMatchingScore.m_data != null)
                    snpPanelMatchingScore.m_data[snp] = (matchingScore + 1) / 2;
                else
                    tempSnpPanelMatchingScore[snp] = (matchingScore + 1) / 2;

                return true;
            });
        }

        /// <summary>
        /// Runs database-guided genotype calling for each assay that has a classifier.
        /// SetAssayClassifierInfoToOutput first copies database centers and axes into the output
        /// model, then RunKMeansClusteringAlgorithmWithDatabase computes the calls and writes the
        /// chosen method's results. Both methods are enabled, and UseDatabaseOnlyForLabeling only
        /// picks which results are written: method B when true, method A when false.
        /// </summary>
        private void KMeansClusteringWithDatabase(AssayClassifiers assayClassifiers,
                                                  bool UseDatabaseOnlyForLabeling,
                                                  int numPoints, C2DBool badChambers,
                                                  Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble snpRatioData,
                                                  Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DClusterModel snpOutputClusterModel,
                                                  bool isAdaptiveAssayDatabase, double dMinimumAutoThre)
        {
            bool methodA = true;
            bool methodB = true;
            bool chooseMethodA = !UseDatabaseOnlyForLabeling;
            bool chooseMethodB = UseDatabaseOnlyForLabeling;
            ForEachAssay((int snp, AssayChambersIterator assayChambersIterator) =>
            {
                int assayInletIndex = assayChambersIterator.AssayInletIndex;
                AssayClusterInfo assayInfo = assayClassifiers.GetClassifierByInletIndex(assayInletIndex);
                if (assayInfo == null)
                    return false;

                ClusterVectors predicted;
                ClusterMatrices axis, pool;
                // Must run before the clustering call, which scores against the centers and
                // covariances returned here and reads the labels already in the output model.
                SetAssayClassifierInfoToOutput(snp, assayInfo, snpOutputClusterModel, out predicted, out axis, out pool);

                RunKMeansClusteringAlgorithmWithDatabase(snp, numPoints, badChambers, assayChambersIterator,
                                                         snpRatioData, snpOutputClusterModel,
                                                         methodA, methodB, chooseMethodA, chooseMethodB,
                                                         assayInfo, predicted, pool, isAdaptiveAssayDatabase, dMinimumAutoThre);
                return true;
            });
        }

        /// <summary>
        /// Overwrites the SNP's predicted centers with the database allele-based centers, so the
        /// fitted-center defaults set by GetClusterCenters do not survive this call. The pooled
        /// covariances are returned for confidence scoring, and each is reduced to a 2x2 axis
        /// matrix whose row 0 is written as the major axis and row 1 as the minor axis. The out
        /// axis keeps database order; only the copy written to the output model swaps XX and YY
        /// when isCallOrderSwitch is set, and the predicted centers are never swapped.
        /// </summary>
        private void SetAssayClassifierInfoToOutput(int snp,
                                                    AssayClusterInfo assayInfo,
                                                    C2DClusterModel snpOutputClusterModel,
                                                    out ClusterVectors predicted,
                                                    out ClusterMatrices axis,
                                                    out ClusterMatrices pool)
        {
            double[] predictedCenterXX = assayInfo.A1A1.AlleleBasedCenter;
            double[] predictedCenterXY = assayInfo.A1A2.AlleleBasedCenter;
            double[] predictedCenterYY = assayInfo.A2A2.AlleleBasedCenter;
            predicted = new ClusterVectors(predictedCenterXX, predictedCenterXY, predictedCenterYY);
            snpOutputClusterModel.m_data[snp].m_predictedCenterXX = predicted.XX;
            snpOutputClusterModel.m_data[snp].m_predictedCenterXY = predicted.XY;
            snpOutputClusterModel.m_data[snp].m_predictedCenterYY = predicted.YY;

            double[,] poolCovAA = assayInfo.A1A1.GetPoolCovariance();
            double[,] poolCovAB = assayInfo.A1A2.GetPoolCovariance();
            double[,] poolCovBB = assayInfo.A2A2.GetPoolCovariance();
            pool = new ClusterMatrices(poolCovAA, poolCovAB, poolCovBB);

            double[,] majorMinorAxesCovAA = Clustering.ComputeMajorMinorAxis(poolCovAA);
            double[,] majorMinorAxesCovAB = Clustering.ComputeMajorMinorAxis(poolCovAB);
            double[,] majorMinorAxesCovBB = Clustering.ComputeMajorMinorAxis(poolCovBB);
            axis = new ClusterMatrices(majorMinorAxesCovAA, majorMinorAxesCovAB, majorMinorAxesCovBB);

            // Fresh two-element arrays on every call, filled coordinate by coordinate in the loop
            // below.
            snpOutputClusterModel.m_data[snp].m_majorAxisXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_majorAxisXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_majorAxisYY = new double[2];

            snpOutputClusterModel.m_data[snp].m_minorAxisXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisYY = new double[2];

            for (int k = 0; k < 2; k++)
            {
                snpOutputClusterModel.m_data[snp].m_majorAxisXY[k] = axis.XY[0, k];
                snpOutputClusterModel.m_data[snp].m_minorAxisXY[k] = axis.XY[1, k];
                snpOutputClusterModel.m_data[snp].m_majorAxisXX[k] = isCallOrderSwitch ? axis.YY[0, k] : axis.XX[0, k];
                snpOutputClusterModel.m_data[snp].m_minorAxisXX[k] = isCallOrderSwitch ? axis.YY[1, k] : axis.XX[1, k];
                snpOutputClusterModel.m_data[snp].m_majorAxisYY[k] = isCallOrderSwitch ? axis.XX[0, k] : axis.YY[0, k];
                snpOutputClusterModel.m_data[snp].m_minorAxisYY[k] = isCallOrderSwitch ? axis.XX[1, k] : axis.YY[1, k];
            }
        }

        /// <summary>
        /// Computes method A calls, and method B calls when possible, for one SNP into local
        /// arrays, then records how far method A agrees with the existing labels. It then writes
        /// the chosen method's calls and confidences into the output model. Chamber index i counts
        /// positions of assayChambersIterator and is used to index m_pointLabels, so the iterator
        /// must yield the chambers in the same order and number as numPoints.
        /// </summary>
        private void RunKMeansClusteringAlgorithmWithDatabase(int snp,
                                                              int numPoints,
                                                              C2DBool badChambers,
                                                              AssayChambersIterator assayChambersIterator,
                                                              Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble snpRatioData,
                                                              Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DClusterModel snpOutputClusterModel,
                                                              bool methodA,
                                                              bool methodB,
                                                              bool chooseMethodA,
                                                              bool chooseMethodB,
                                                              AssayClusterInfo assayInfo,
                                                              ClusterVectors predicted,
                                                              ClusterMatrices pool,
                                                              bool isAdaptiveAssayDatabase,
                                                              double dMinimumAutoThre)
        {
            // Every chamber starts as NonCharacteristic with confidence 0, so a chamber that a
            // method does not visit keeps those values.
            int[] methodA_autocalls = new int[numPoints];
            double[] methodA_conf = new double[numPoints];
            int[] methodB_autocalls = new int[numPoints];
            double[] methodB_conf = new double[numPoints];
            for (int chamberIndex = 0; chamberIndex < numPoints; chamberIndex++)
            {
                methodA_autocalls[chamberIndex] = (int)G5ClusterCode.NonCharacteristic;
                methodA_conf[chamberIndex] = 0.0;
                methodB_autocalls[chamberIndex] = (int)G5ClusterCode.NonCharacteristic;
                methodB_conf[chamberIndex] = 0.0;
            }

            // Counts chambers already labelled 3. Method B is skipped only when there are none of
            // these and the classifier has no NTC points.
            int numInterRefiningPoints = 0;
            for (int chamberIndex = 0; chamberIndex < numPoints; chamberIndex++)
            {
                if (snpOutputClusterModel.m_data[snp].m_pointLabels[chamberIndex] == 3)
                    numInterRefiningPoints++;
            }
            bool doMethodB = true;
            if (numInterRefiningPoints == 0 && (assayInfo.NTC == null || assayInfo.NTC.numPoints == 0))
                doMethodB = false;

            double sumConfA = 0;
            if (methodA)
            {
                AssayDatabaseFor1StepSoftClustering(snp, assayChambersIterator, snpOutputClusterModel, snpRatioData, assayInfo, predicted, pool, ref methodA_autocalls, ref methodA_conf, ref sumConfA, badChambers, isAdaptiveAssayDatabase, dMinimumAutoThre);
            }

            double sumConfB = 0;
            if (methodB && doMethodB)
            {
                AssayDatabaseForLabelingFollowedByGenotypeMatching(snp, assayChambersIterator, snpOutputClusterModel, snpRatioData, assayInfo, ref methodB_autocalls, ref methodB_conf, ref sumConfB, badChambers);
            }

            // Agreement is measured before the labels are overwritten below. Over chambers not
            // labelled 3, it is the percentage whose method A call equals the current label.
            // Chambers that method A skips keep their current label in methodA_autocalls, so bad,
            // masked and label-5 chambers count as agreements. Example: 40 such chambers with 30
            // matches give 75; with no such chambers the result is 0.
            double compare2Truth = 0;
            double inclueNoneAutocallNum = 0;
            for (int chamberIndex = 0; chamberIndex < numPoints; chamberIndex++)
            {
                if (snpOutputClusterModel.m_data[snp].m_pointLabels[chamberIndex] != 3)
                {
                    inclueNoneAutocallNum++;
                    if (methodA_autocalls[chamberIndex] == snpOutputClusterModel.m_data[snp].m_pointLabels[chamberIndex])
                        compare2Truth++;
                }
            }

            assayInfo.AnalysisCompatibility = inclueNoneAutocallNum > 0 ? (compare2Truth / inclueNoneAutocallNum * 100.0) : 0;

            // Bad chambers and chambers labelled 5 or 3 keep their existing label and confidence,
            // and every other chamber takes the chosen method's result. If method B was chosen but
            // skipped, its arrays still hold NonCharacteristic and 0, and those values are
            // written.
            int i = 0;
            foreach (Point point in assayChambersIterator)
            {
                int row = point.X;
                int column = point.Y;
                if ((badChambers != null && badChambers.m_data[row, column]) ||
                    (snpOutputClusterModel.m_data[snp].m_pointLabels[i] == 5 ||
                     snpOutputClusterModel.m_data[snp].m_pointLabels[i] == 3))
                {
                    i++;
                    continue;
                }
                if (chooseMethodA)
                {
                    snpOutputClusterModel.m_data[snp].m_pointLabels[i] = methodA_autocalls[i];
                    snpOutputClusterModel.m_data[snp].m_autoCallConfidence[i] = methodA_conf[i]; ;
                }
                else if (chooseMethodB)
                {
                    snpOutputClusterModel.m_data[snp].m_pointLabels[i] = methodB_autocalls[i];
                    snpOutputClusterModel.m_data[snp].m_autoCallConfidence[i] = methodB_conf[i];
                }
                i++;
            }
        }

        /// <summary>
        /// Method A runs two rounds of soft assignment for one SNP. Round one scores each eligible
        /// chamber against the database-predicted centers. Round two recomputes each genotype
        /// center as the mean of the chambers round one gave it and scores again against those
        /// means; both rounds use the database pooled covariances. Results go into
        /// methodA_autocalls and methodA_conf by iterator position, sumConfA ends as the sum of
        /// round-two confidences only, and the return value is always ANALYSIS_NORMAL.
        /// </summary>
        private eAnalysisERROR AssayDatabaseFor1StepSoftClustering(int snp,
                                                                   AssayChambersIterator assayChambersIterator,
                                                                   C2DClusterModel snpOutputClusterModel,
                                                                   Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble snpRatioData,
                                                                   AssayClusterInfo assayInfo,
                                                                   ClusterVectors predicted,
                                                                   ClusterMatrices pool,
                                                                   ref int[] methodA_autocalls,
                                                                   ref double[] methodA_conf,
                                                                   ref double sumConfA,
                                                                   C2DBool badChambers,
                                                                   bool isAdaptiveAssayDatabase,
                                                                   double dMinimumAutoThre)
        {
            // With the adaptive database on,
            // FilterDataPointsInTransformedDatabaseGenotypeCentersSpace receives the mask by
            // reference, and any chamber flagged in it is treated like a bad chamber in every loop
            // below. Otherwise the mask stays null and no chamber is masked.
            bool[] isOffDatabaseMask = null;
            if (isAdaptiveAssayDatabase)
            {
                FilterDataPointsInTransformedDatabaseGenotypeCentersSpace(snp, assayChambersIterator, assayInfo, predicted, badChambers, snpOutputClusterModel, snpRatioData, ref isOffDatabaseMask, dMinimumAutoThre);
            }
            // Whether each database cluster has points. These flags are passed into every
            // confidence call in both rounds and also decide which clusters get a round-one score.
            bool clusterAA_hasPoints = (!assayInfo.A1A1.IsEmptyClusterWithZeroPoints());
            bool clusterAB_hasPoints = (!assayInfo.A1A2.IsEmptyClusterWithZeroPoints());
            bool clusterBB_hasPoints = (!assayInfo.A2A2.IsEmptyClusterWithZeroPoints());

            int i = 0;
            foreach (Point point in assayChambersIterator)
            {
                int row = point.X;
                int column = point.Y;
                // Each chamber first takes its existing label and zero confidence, so a skipped
                // chamber keeps its label in the method A output.
                methodA_autocalls[i] = snpOutputClusterModel.m_data[snp].m_pointLabels[i];
                methodA_conf[i] = 0;
                // Bad, label-5, label-3 and masked chambers are left out of both rounds and of
                // sumConfA. The same test is repeated in all three loops, so a change to it must
                // be made in each.
                if ((badChambers != null && badChambers.m_data[row, column]) ||
                    (snpOutputClusterModel.m_data[snp].m_pointLabels[i] == 5 ||
                     snpOutputClusterModel.m_data[snp].m_pointLabels[i] == 3 ||
                     (isOffDatabaseMask != null && isOffDatabaseMask[i])))
                {
                    i++;
                    continue;
                }

                // A database cluster with no points is not scored and keeps -1.
                double conf_lhsCluster = -1.0;
                if (!assayInfo.A1A1.IsEmptyClusterWithZeroPoints())
                {
                    conf_lhsCluster = Clustering.AutoCallConfidenceBasedOnCenters(
                     snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column], snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column], 0, // 0 == G5ClusterCode.HomozygAA
                     predicted.XX, predicted.XY, predicted.YY,
                     pool.XX, pool.XY, pool.YY,
                     clusterAA_hasPoints, clusterAB_hasPoints, clusterBB_hasPoints);
                }
                double conf_midCluster = -1.0;
                if (!assayInfo.A1A2.IsEmptyClusterWithZeroPoints())
                {
                    conf_midCluster = Clustering.AutoCallConfidenceBasedOnCenters(
                     snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column], snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column], 1, // 1 == G5ClusterCode.HetroGeneous
                     predicted.XX, predicted.XY, predicted.YY,
                     pool.XX, pool.XY, pool.YY,
                     clusterAA_hasPoints, clusterAB_hasPoints, clusterBB_hasPoints);
                }
                double conf_rhsCluster = -1.0;
                if (!assayInfo.A2A2.IsEmptyClusterWithZeroPoints())
                {
                    conf_rhsCluster = Clustering.AutoCallConfidenceBasedOnCenters(
                     snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column], snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column], 2, // 2 == G5ClusterCode.HomogozBB
                     predicted.XX, predicted.XY, predicted.YY,
                     pool.XX, pool.XY, pool.YY,
                     clusterAA_hasPoints, clusterAB_hasPoints, clusterBB_hasPoints);
                }
                // The maximum equals one of the three inputs, so an equality test below matches
                // unless a score is NaN, in which case the existing label stays. Ties go to AA,
                // then AB, then BB by test order. If all three clusters are empty, every score is
                // -1 and the chamber is called AA with confidence -1.
                double allele_conf = Math.Max(Math.Max(conf_lhsCluster, conf_midCluster), conf_rhsCluster);

                if (allele_conf == conf_lhsCluster)
                {
                    methodA_autocalls[i] = (int)G5ClusterCode.HomozygAA;
                }
                else if (allele_conf == conf_midCluster)
                {
                    methodA_autocalls[i] = (int)G5ClusterCode.HetroGeneous;
                }
                else if (allele_conf == conf_rhsCluster)
                {
                    methodA_autocalls[i] = (int)G5ClusterCode.HomogozBB;
                }

                methodA_conf[i] = allele_conf;

                sumConfA += methodA_conf[i];
                i++;
            }

            // Round two recomputes each genotype center as the plain mean of the chamber ratios
            // that round one assigned to it, over the same eligible chambers.
            ClusterVectors this_predicted = new ClusterVectors();
            ClusterNumbers this_predictedN = new ClusterNumbers();
            i = 0;
            foreach (Point point in assayChambersIterator)
            {
                int row = point.X;
                int column = point.Y;
                if ((badChambers != null && badChambers.m_data[row, column]) ||
                    (snpOutputClusterModel.m_data[snp].m_pointLabels[i] == 5 ||
                     snpOutputClusterModel.m_data[snp].m_pointLabels[i] == 3 ||
                     (isOffDatabaseMask != null && isOffDatabaseMask[i])))
                {
                    i++;
                    continue;
                }
                if (methodA_autocalls[i] == (int)G5ClusterCode.HomozygAA)
                {
                    this_predicted.XX[0] += snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column];
                    this_predicted.XX[1] += snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column];
                    this_predictedN.XX++;
                }
                else if (methodA_autocalls[i] == (int)G5ClusterCode.HetroGeneous)
                {
                    this_predicted.XY[0] += snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column];
                    this_predicted.XY[1] += snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column];
                    this_predictedN.XY++;
                }
                else if (methodA_autocalls[i] == (int)G5ClusterCode.HomogozBB)
                {
                    this_predicted.YY[0] += snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column];
                    this_predicted.YY[1] += snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column];
                    this_predictedN.YY++;
                }
                i++;
            }

            // Only non-empty sums are divided, which avoids 0/0. A genotype with no chambers keeps
            // a count of 0, which stops it from being scored below. Example: AA chambers at (0.2,
            // 0.8) and (0.4, 0.6) give a center of (0.3, 0.7).
            if (this_predictedN.XX > 0)
            {
                this_predicted.XX[0] /= this_predictedN.XX;
                this_predicted.XX[1] /= this_predictedN.XX;
            }
            if (this_predictedN.XY > 0)
            {
                this_predicted.XY[0] /= this_predictedN.XY;
                this_predicted.XY[1] /= this_predictedN.XY;
            }
            if (this_predictedN.YY > 0)
            {
                this_predicted.YY[0] /= this_predictedN.YY;
                this_predicted.YY[1] /= this_predictedN.YY;
            }

            // Reset so that sumConfA reports only the second round.
            sumConfA = 0;
            i = 0;
            foreach (Point point in assayChambersIterator)
            {
                int row = point.X;
                int column = point.Y;
                if ((badChambers != null && badChambers.m_data[row, column]) ||
                    (snpOutputClusterModel.m_data[snp].m_pointLabels[i] == 5 ||
                     snpOutputClusterModel.m_data[snp].m_pointLabels[i] == 3 ||
                     (isOffDatabaseMask != null && isOffDatabaseMask[i])))
                {
                    i++;
                    continue;
                }

                // A genotype that round one left empty keeps -1 here even when its database
                // cluster had points, while the has-points flags passed in still come from the
                // database.
                double conf_lhsCluster = -1;
                if (this_predictedN.XX > 0)
                {
                    conf_lhsCluster = Clustering.AutoCallConfidenceBasedOnCenters(
                     snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column], snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column], 0, // 0 == G5ClusterCode.HomozygAA
                     this_predicted.XX, this_predicted.XY, this_predicted.YY,
                     pool.XX, pool.XY, pool.YY,
                     clusterAA_hasPoints, clusterAB_hasPoints, clusterBB_hasPoints);
                }
                double conf_midCluster = -1;
                if (this_predictedN.XY > 0)
                {
                    conf_midCluster = Clustering.AutoCallConfidenceBasedOnCenters(
                     snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column], snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column], 1, // 1 == G5ClusterCode.HetroGeneous
                     this_predicted.XX, this_predicted.XY, this_predicted.YY,
                     pool.XX, pool.XY, pool.YY,
                     clusterAA_hasPoints, clusterAB_hasPoints, clusterBB_hasPoints);
                }
                double conf_rhsCluster = -1;
                if (this_predictedN.YY > 0)
                {
                    conf_rhsCluster = Clustering.AutoCallConfidenceBasedOnCenters(
                     snpRatioData.m_data[(int)ChannelType.X_CHANNEL].m_data[row, column], snpRatioData.m_data[(int)ChannelType.Y_CHANNEL].m_data[row, column], 2, // 2 == G5ClusterCode.HomogozBB
                     this_predicted.XX, this_predicted.XY, this_predicted.YY,
                     pool.XX, pool.XY, pool.YY,
                     clusterAA_hasPoints, clusterAB_hasPoints, clusterBB_hasPoints);
                }
                // Same tie order and all-empty case as round one. A chamber can change genotype
                // between rounds when the recomputed centers move away from the database ones.
                double this_allele_conf = Math.Max(Math.Max(conf_lhsCluster, conf_midCluster), conf_rhsCluster);

                if (this_allele_conf == conf_lhsCluster)
                {
                    methodA_autocalls[i] = (int)G5ClusterCode.HomozygAA;
                }
                else if (this_allele_conf == conf_midCluster)
                {
                    methodA_autocalls[i] = (int)G5ClusterCode.HetroGeneous;
                }
                else if (this_allele_conf == conf_rhsCluster)
                {
                    methodA_autocalls[i] = (int)G5ClusterCode.HomogozBB;
                }

                methodA_conf[i] = this_allele_conf;

                sumConfA += methodA_conf[i];
                i++;
            }
            return eAnalysisERROR.ANALYSIS_NORMAL;
        }
    }
}

/*
 * Static routines that group two-channel measurements and melting curves into genotype clusters
 * and score those clusters. Two paths run side by side. CurveBottomUpClustering merges curves
 * bottom-up, picks one of the saved clusterings by an elbow threshold, and names each cluster by
 * comparing the two halves of a window around the mean curves' peaks. The routines that take a
 * ClusterInfo pick a cluster count from runs of kMeansClusteringAlgo, check the result with t,
 * Hotelling and ellipse-overlap tests, and compute fuzzy-membership call confidences. Points
 * appear both as Cartesian pairs and as polar pairs of angle in degrees and radius; the shared
 * public static radiusWeight scales the radius only in the array conversions, so it must not
 * change between a conversion and its inverse.
 */
using System;
using System.Collections;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    #region Class header
    // ******************************************************************************
    /// <summary>
    ///     
    ///  Class that implements computation of various clustering related metrics
    /// 
    /// </summary>
    // ******************************************************************************
    #endregion Class header
    public class Clustering
    {
        //** This constant denotes the weight given to fluorescence (radial distance)
        //** dimension in polar coordinates, while computing distances 
        public static double radiusWeight = 10; 

        #region Nested types
        /// <summary>
        /// Node of the bottom-up clustering. Its distances row is indexed by position in the live
        /// cluster list, so HierarchicalAgglomerative must update and trim every row whenever the
        /// list changes, or the indices stop matching the clusters they describe.
        /// </summary>
        private class BottomUpCluster
        {
            /// <summary>
            /// Boxed int indices into the data array given to CurveBottomUpClustering; after
            /// ComputeMeltingCurveCallConfidences, callConfidences[j] belongs to the curve at
            /// memberIndices[j].
            /// </summary>
            public ArrayList memberIndices;
            /// <summary>
            /// Element-wise mean of all member curves; merges keep it exact by weighting each side
            /// by its member count.
            /// </summary>
            public double[] averageCurve;
            /// <summary>
            /// Boxed doubles holding squared L2 distances, where entry k is the distance from this
            /// cluster's mean to the mean of the cluster at list position k, and the entry for its
            /// own position is 0.
            /// </summary>
            public ArrayList distances;
            public double[] callConfidences;
            /// <summary>
            /// Assigned only by ComputeGenotypeOfCurve; until then it holds the enum's zero value,
            /// Allele11.
            /// </summary>
            public MCAClusteringGenotypingDiploidCallDefinition alleleType;

            /// <summary>
            /// Snapshots saved by HierarchicalAgglomerative need their own arrays and lists,
            /// because later merges rewrite averageCurve and append to memberIndices in place;
            /// alleleType is not carried over and stays at its default in the copy.
            /// </summary>
            public BottomUpCluster Copy()
            {
                BottomUpCluster copy = new BottomUpCluster();
                copy.memberIndices = (ArrayList)memberIndices.Clone();
                copy.averageCurve = new double[averageCurve.Length];
                Array.Copy(averageCurve, copy.averageCurve, averageCurve.Length);
                copy.callConfidences = new double[callConfidences.Length];
                Array.Copy(callConfidences, copy.callConfidences, callConfidences.Length);
                copy.distances = (ArrayList)distances.Clone();
                return copy;
            }
        }

        /// <summary>
        /// Per-point labels for ClusterInfo data: 0 to 2 are cluster indices, -1 marks points that
        /// AssignOutliersToClusters reassigns, and 3 marks NTC; the confidence routines skip labels
        /// -1 and 3 by their raw numbers.
        /// </summary>
        public enum CallTypes : int
        {
            Outlier = -1,
            Call0 = 0,
            Call1 = 1,
            Call2 = 2,
            CallNTC = 3,
        }

        /// <summary>
        /// CurveBottomUpClustering writes these values as ints into its labels array; among them,
        /// only Allele11, Allele12 and Allele22 are assigned in this class.
        /// </summary>
        public enum MCAClusteringGenotypingDiploidCallDefinition : int
        {
            Blank = -4,
            Invalid = -3,
            NTC = -2,
            NoCall = -1,
            Allele11 = 0,
            Allele12 = 1,
            Allele22 = 2,
        }

        /// <summary>
        /// The alias members reuse the values of the members above them, so a switch cannot list an
        /// alias and its original as separate cases, because they are the same constant.
        /// </summary>
        public enum QuadrantCallTypes : int
        {
            Other = -1,
            Call10 = 0,
            Call11 = 1,
            Call01 = 2,
            CallNTC = 3,
            CallNoCall = 4,
            CallInvalid = 5,
            // Names used by the analysis framework (Pelmemex.VelnoRia.AnalysisEngine.Framework) for the same calls.
            QuadrantCallType_X = Call10,
            QuadrantCallType_XY = Call11,
            QuadrantCallType_Y = Call01,
            QuadrantCallType_NTC = CallNTC,
            QuadrantCallType_UNKNOWN = CallNoCall,
            QuadrantCallType_EMPTY = Other,
        }
        #endregion Nested types

       #region Step1: Utility Functions
        #region Conversion to and from Polar and Cartesian coordinate systems
        /// <summary>
        /// Converts each [x, y] row to [angle in degrees, radius × radiusWeight]. Math.Atan(1) is
        /// π/4, so multiplying by 45/Atan(1) turns radians into degrees, and the angle lies in the
        /// range Atan2 gives, -180 to 180. Example with radiusWeight 10: (1, 1) becomes (45,
        /// 14.142). Only the first row's length is checked.
        /// </summary>
        public static double[][] ConvertToPolarCoordinates(double[][] data)
        {
            int numPoints = data.GetLength(0);
            // An empty array, or a first row that is not two long, returns null instead of
            // throwing, so callers must test the result.
            if (numPoints == 0) { return null; }
            int dimension = data[0].Length;
            if (dimension != 2) { return null; }

            double[][] result = new double[numPoints][];

            for (int i = 0; i < numPoints; i++)
            {
                result[i] = new double[dimension];
                // Atan2(y, x) measures from the first-channel axis: a point on that axis gives 0
                // and one on the second-channel axis gives 90.
                result[i][0] = Math.Atan2(data[i][1], data[i][0]) * 45.0 / Math.Atan(1);
                result[i][1] = Math.Sqrt(data[i][0] * data[i][0] + data[i][1] * data[i][1]);
                // The weight makes radial differences count more against angle differences in
                // Euclidean distances taken on these points.
                result[i][1] *= radiusWeight;
            }

            return result;
        }
        /// <summary>
        /// Single-point form without radiusWeight: (3, 4) becomes (53.13, 5). Its radius is not
        /// comparable with the array form's, so pair it only with the single-point
        /// ConvertToCartesianCoordinates.
        /// </summary>
        public static double[] ConvertToPolarCoordinates(double[] data)
        {
            if (data.Length != 2) { return null; }

            return new double[] { Math.Atan2(data[1], data[0]) * 45.0 / Math.Atan(1), Math.Sqrt(data[0] * data[0] + data[1] * data[1]) };
        }
        /// <summary>
        /// Inverse of the array polar conversion: the radius is divided by radiusWeight before cos
        /// and sin, so (45, 14.142) with weight 10 returns to (1, 1). The round trip holds only if
        /// radiusWeight is unchanged in between.
        /// </summary>
        public static double[][] ConvertToCartesianCoordinates(double[][] data)
        {
            int numPoints = data.GetLength(0);
            if (numPoints == 0) { return null; }
            int dimension = data[0].Length;
            if (dimension != 2) { return null; }

            double[][] result = new double[numPoints][];

            for (int i = 0; i < numPoints; i++)
            {
                result[i] = new double[dimension];
                result[i][0] = (data[i][1] / radiusWeight) * Math.Cos(data[i][0] * Math.Atan(1) / 45.0);
                result[i][1] = (data[i][1] / radiusWeight) * Math.Sin(data[i][0] * Math.Atan(1) / 45.0);
            }

            return result;
        }
        /// <summary>
        /// Unweighted inverse of the single-point conversion: (90, 2) gives about (0, 2), with the
        /// x part only near zero because cos of π/2 is not exactly 0 in floating point.
        /// </summary>
        public static double[] ConvertToCartesianCoordinates(double[] data)
        {
            if (data.Length != 2) { return null; }

            return new double[] { data[1] * Math.Cos(data[0] * Math.Atan(1) / 45.0), data[1] * Math.Sin(data[0] * Math.Atan(1) / 45.0) };
        }
        #endregion Conversion to and from Polar and Cartesian coordinate systems

        #region Basic Matrix Operations
        //** Handles only the linear functions (dimensions[1] = 2)
        public static double ComputeSlope(double[,] data, bool isXX)
        {
            int numPoints = data.GetLength(0);
            // Builds the design matrix [1, x] and target y for a straight-line fit. isXX true fits
            // column 1 against column 0, and false fits column 0 against column 1.
            DotNetMatrix.GeneralMatrix Data = new DotNetMatrix.GeneralMatrix(numPoints, 2);
            DotNetMatrix.GeneralMatrix RefData = new DotNetMatrix.GeneralMatrix(numPoints, 1);
            for (int i = 0; i < numPoints; i++)
            {
                Data.Array[i][0] = 1;
                if (isXX)
                {
                    Data.Array[i][1] = data[i, 0];
                    RefData.Array[i][0] = data[i, 1];
                }
                else
                {
                    Data.Array[i][1] = data[i, 1];
                    RefData.Array[i][0] = data[i, 0];
                }
            }

            // Data is numPoints × 2, so its Inverse applied to RefData yields the 2 × 1
            // least-squares coefficients [intercept; slope], and row 1 is the slope. Example with
            // isXX true and points (0,1), (1,3), (2,5): intercept 1, slope 2. The fit needs at
            // least two distinct x values.
            DotNetMatrix.GeneralMatrix slope = (Data.Inverse() * RefData);
            return slope.Array[1][0];
        }

        /// <summary>
        /// Collects the rows labelled clusterIdx among the first numPoints labels and inverts their
        /// scatter through the jagged-array overload. The first pass counts so the array is sized
        /// exactly, and the collected rows are the same row arrays as in cluster.dataPoints, not
        /// copies.
        /// </summary>
        public static double[,] InverseCovarianceMatrix2x2(ClusterInfo cluster, int clusterIdx)
        {
            int size = 0;
            for (int i = 0; i < cluster.numPoints; i++)
            {
                if (cluster.pointLabels[i] == clusterIdx)
                {
                    size++;
                }
            }

            double[][] data = new double[size][];
            // size is reused as the write position for the second pass.
            size = 0;
            for (int i = 0; i < cluster.numPoints; i++)
            {
                if (cluster.pointLabels[i] == clusterIdx)
                {
                    data[size] = cluster.dataPoints[i];
                    size++;
                }
            }

            return InverseCovarianceMatrix2x2(data);
        }

        /// <summary>
        /// Population covariance (divided by N) of the first two columns, returned as a symmetric 2
        /// × 2 matrix. Null input gives the zero matrix; an empty array gives NaN entries from the
        /// 0/0 means. Example: (0,0), (2,0), (0,2), (2,2) has means 1 and 1 and gives [[1, 0], [0,
        /// 1]].
        /// </summary>
        public static double[,] CovarianceMatrix2x2(double[][] data)
        {
            //** Should not be called!
            if (data == null)
            {
                double[,] result1 = { { 0.0, 0.0 }, { 0.0, 0.0 } };
                result1[0, 1] = 0.0;
                result1[1, 1] = 0.0;
                return result1;
            }

            double meanX = 0.0, meanY = 0.0;
            int numPoints = data.GetLength(0);
            for (int i = 0; i < numPoints; i++)
            {
                meanX += data[i][0];
                meanY += data[i][1];
            }
            meanX /= numPoints;
            meanY /= numPoints;

            double covXX = 0.0;
            double covYY = 0.0;
            double covXY = 0.0;
            for (int i = 0; i < numPoints; i++)
            {
                covXX += (data[i][0] - meanX) * (data[i][0] - meanX);
                covYY += (data[i][1] - meanY) * (data[i][1] - meanY);
                covXY += (data[i][0] - meanX) * (data[i][1] - meanY);
            }

            // covXY fills both off-diagonal cells, which keeps the matrix symmetric as
            // InverseMatrix2x2 and the eigen and SVD helpers expect.
            double[,] result = { { covXX / (numPoints), covXY / (numPoints) }, { covXY / (numPoints), covYY / (numPoints) } };
            return result;
        }
        #endregion Basic Matrix Operations


        #endregion Step1: Utility Functions

        #region Step2: Initialization by Hierarchical agglomerative clustering
        /// <summary>
        /// Genotypes melting curves. labels and confidences must already be at least data.Length
        /// long, and data must have at least one row because data[0] is read. With fewer than three
        /// curves every label is 0, numClusters is 1 and confidences are left as they are.
        /// Otherwise the curves are merged bottom-up, one saved clustering is chosen with threshold
        /// dThre, and each curve receives its cluster's allele type and its own confidence. Returns
        /// false if a helper fails or a member index is out of range.
        /// </summary>
        public static bool CurveBottomUpClustering(double[][] data, ref int[] labels, ref double[] confidences, out int numClusters, double dThre)
        {
            ArrayList BottomUpClusters = new ArrayList();
            // Set before the early return so that short input reports one cluster.
            numClusters = 1;
            int numCurves = data.Length;
            int dimension = data[0].Length;
            // Labels are cleared before the size check so that short input still comes back fully
            // labelled, with 0, the value of Allele11.
            for (int i = 0; i < numCurves; i++) { labels[i] = 0; }
            if (numCurves < 3) { return true; }

            // One singleton cluster per curve. The mean is a copy of the curve, so later merges
            // never write into data.
            for (int i = 0; i < numCurves; i++)
            {
                BottomUpCluster BUC = new BottomUpCluster();
                BUC.memberIndices = new ArrayList();
                BUC.memberIndices.Add(i);
                BUC.averageCurve = new double[dimension];
                for (int j = 0; j < dimension; j++) { BUC.averageCurve[j] = data[i][j]; }
                BUC.distances = new ArrayList();
                // Single-slot placeholder so Copy has an array to duplicate;
                // ComputeMeltingCurveCallConfidences later replaces it with one slot per member.
                BUC.callConfidences = new double[1];
                BottomUpClusters.Add(BUC);
            }

            //** Compute distances between Each Cluster centroid and other cluster center.
            for (int i = 0; i < numCurves; i++)
            {
                BottomUpCluster cluster1 = (BottomUpCluster)BottomUpClusters[i];
                for (int j = 0; j < numCurves; j++)
                {
                    BottomUpCluster cluster2 = (BottomUpCluster)BottomUpClusters[j];
                    double dist = L2distance(cluster1.averageCurve, cluster2.averageCurve);
                    cluster1.distances.Add(dist);
                }
            }

            //** After this step, BottomUpClusters will contain one global cluster
            ArrayList ListOfClusterings = new ArrayList();
            // Merges down to one cluster and saves a snapshot each time three or fewer clusters
            // remain, so the list holds the 3-, 2- and 1-cluster results in that order for four or
            // more curves, and only the 2- and 1-cluster results for exactly three.
            bool ret = HierarchicalAgglomerative(ref BottomUpClusters, ref ListOfClusterings, 3);
            if (!ret) { return ret; }
            ArrayList bestCluster = null;
            // bestCluster becomes one of the saved snapshots, not the live list, which by now
            // holds a single cluster.
            ret = SelectBestClustering(ref data, ref ListOfClusterings, ref bestCluster, dThre);
            if (!ret) { return ret; }
            numClusters = bestCluster.Count;

            //** Find the Call Confidence for each curve
            ComputeMeltingCurveCallConfidences(data, bestCluster);

            //** Genotype each curve
            ComputeGenotypeOfCurve(bestCluster);

            //** Generate the labeling, and the confidences
            for (int i = 0; i < bestCluster.Count; i++)
            {
                BottomUpCluster BUC = (BottomUpCluster)bestCluster[i];
 
                for (int j = 0; j < BUC.memberIndices.Count; j++)
                {
                    int index = (int)BUC.memberIndices[j];
                    // An out-of-range index stops with false, leaving the labels written so far in
                    // place.
                    if ((index >= 0) && (index < numCurves))
                    {
                        labels[index] = (int)BUC.alleleType;
                        confidences[index] = BUC.callConfidences[j];
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Assigns each cluster a distinct allele type. The peak position of every mean curve is
        /// found; a window is centred at the midpoint of the earliest and latest peaks, with a
        /// half-width equal to their spread, and each curve's mean over the window's first half and
        /// its second half is taken. Their min/max ratio scores heterozygous, and one minus it
        /// scores the homozygous type of the larger half. A greedy pass then hands out the best
        /// remaining (cluster, type) pair until every cluster has one.
        /// </summary>
        private static void ComputeGenotypeOfCurve(ArrayList clusters)
        {
            //** Mask = First half
            double[] max1 = new double[clusters.Count];
            //** Mask = Second half
            double[] max = new double[clusters.Count];
            //** Away from mean
            double[] maxDisp = new double[clusters.Count];
            //** Position with maxDisp
            int[] maxPos = new int[clusters.Count];

            for (int i = 0; i < clusters.Count; i++)
            {
                BottomUpCluster BUC = (BottomUpCluster)clusters[i];
                // Peak search: the strict comparison keeps the earliest index among equal maxima.
                maxDisp[i] = BUC.averageCurve[0];
                maxPos[i] = 0;

                for (int j = 0; j < BUC.averageCurve.Length; j++)
                {
                    if (BUC.averageCurve[j] > maxDisp[i])
                    {
                        maxDisp[i] = BUC.averageCurve[j];
                        maxPos[i] = j;
                    }
                }
            }

            //** Initialize
            int[] maxPos_sorted = new int[clusters.Count];
            int[] maxPos_indices = new int[clusters.Count];
            for (int i = 0; i < clusters.Count; i++)
            {
                maxPos_sorted[i] = maxPos[i];
                maxPos_indices[i] = i;
            }

            //** Sort based on position with the biggest Max.
            Array.Sort(maxPos_sorted, maxPos_indices);

            // Integer division. Example: peaks at 20, 30 and 40 give mean 30 and halfMask 20, so
            // the first half covers [10, 30) and the second half covers [30, 50), each clipped to
            // the curve length.
            int mean = (maxPos_sorted[clusters.Count - 1] + maxPos_sorted[0]) / 2;
            int halfMask = maxPos_sorted[clusters.Count - 1] - maxPos_sorted[0];

            for (int i = 0; i < clusters.Count; i++)
            {
                BottomUpCluster BUC = (BottomUpCluster)clusters[i];
                max1[i] = 0.0;

                int end = mean;
                int mask2End = end + halfMask;
                // Both windows are clipped to the array bounds, so clusters near the ends average
                // over fewer points.
                mask2End = Math.Min(mask2End, BUC.averageCurve.Length);

                int start = end - halfMask;
                start = Math.Max(0, start);

                for (int j = start; j < end; j++) { max1[i] += BUC.averageCurve[j]; }
                // Every cluster is averaged over the same positions, so the half means can be
                // compared between clusters.
                max1[i] /= (end - start);

                max[i] = 0;
                for (int j = end; j < mask2End; j++) { max[i] += BUC.averageCurve[j]; }
                max[i] /= (mask2End - end);
            }

            //** We start with the one with the biggest confidence, i.e. smallest min/max
            double[,] conf = new double[clusters.Count, 3];
            for (int i = 0; i < clusters.Count; i++)
            {
                // For non-negative curves the ratio lies in [0, 1]: near 1 the halves are
                // balanced, near 0 one half dominates.
                double miniMax = Math.Min(max[i], max1[i]) / Math.Max(max[i], max1[i]);
                conf[i, 0] = miniMax;
                // Only the homozygous column of the larger half gets 1 − ratio, and the other
                // column is 0. Example: halves 4 and 1 give ratio 0.25 and the row [0.25, 0.75,
                // 0].
                if (max[i] < max1[i])
                {
                    conf[i, 1] = 1 - miniMax;
                    conf[i, 2] = 0;
                }
                else
                {
                    conf[i, 2] = 1 - miniMax;
                    conf[i, 1] = 0;
                }
            }

            int count = 0;
            bool[,] doneAlleles = new bool[clusters.Count, 3];
            for (int i = 0; i < clusters.Count; i++)
            {
                for (int j = 0; j < 3; j++) { doneAlleles[i, j] = false; }
            }

            // Each pass assigns exactly one cluster, so the loop runs once per cluster; with at
            // most three clusters, none runs out of allele types.
            while (count < clusters.Count)
            {
                double foundConfidence = -1.0;
                int foundCluster = 0;
                int foundAllele = 0;
                for (int i = 0; i < clusters.Count; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Starting from -1 lets any non-negative unused score win. Ties go to the
                        // earlier cluster and then to the lower column, because the comparison is
                        // strict.
                        if ((conf[i, j] > foundConfidence) && (!doneAlleles[i, j]))
                        {
                            foundConfidence = conf[i, j];
                            foundCluster = i;
                            foundAllele = j;
                        }
                    }
                }

                BottomUpCluster BUC = (BottomUpCluster)clusters[foundCluster];
                // Column 0 means heterozygous (Allele12), column 1 first-half dominant (Allele11),
                // column 2 second-half dominant (Allele22). Example: A = [0.25, 0.75, 0] and B =
                // [0.25, 0, 0.75]; A takes Allele11 first, and B then takes Allele22.
                switch (foundAllele)
                {
                    case 0: BUC.alleleType = MCAClusteringGenotypingDiploidCallDefinition.Allele12; break;
                    case 1: BUC.alleleType = MCAClusteringGenotypingDiploidCallDefinition.Allele11; break;
                    case 2: BUC.alleleType = MCAClusteringGenotypingDiploidCallDefinition.Allele22; break;
                }

                //** Remove the cluster and the allele from possibilities
                for (int i = 0; i < clusters.Count; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Blocks the whole row of the chosen cluster and the whole column of the
                        // chosen type, so no type is given twice.
                        if ((i == foundCluster) || (j == foundAllele))
                        {
                            doneAlleles[i, j] = true;
                        }
                    }
                }

                count++;
            }
        }

        /// <summary>
        /// For each member curve, computes the squared distance d_k to every cluster mean and sets
        /// confidence = 100 / Σ (d_own / d_k)², skipping zero distances. Because L2distance is
        /// already squared, this is a fourth power of the Euclidean ratio. Example: own 1 and other
        /// 3 give 1 + 1/9 = 1.111, so 90. A curve exactly on its own mean gets sum 0 and so 100.
        /// </summary>
        private static void ComputeMeltingCurveCallConfidences(double[][] data, ArrayList clusters)
        {
            // Reused across members; each member overwrites every entry before reading it.
            double[] distances = new double[clusters.Count];
            for (int i = 0; i < clusters.Count; i++)
            {
                BottomUpCluster BUC = (BottomUpCluster)clusters[i];
                BUC.callConfidences = new double[BUC.memberIndices.Count];
                for (int j = 0; j < BUC.memberIndices.Count; j++)
                {
                    for (int k = 0; k < clusters.Count; k++)
                    {
                        BottomUpCluster BUC1 = (BottomUpCluster)clusters[k];
                        distances[k] = L2distance(data[(int)BUC.memberIndices[j]], BUC1.averageCurve);
                    }
                    double sum = 0;
                    if (distances[i] > 0)
                    {
                        for (int k = 0; k < clusters.Count; k++)
                        {
                            if (distances[k] > 0) { sum += Math.Pow(distances[i] / distances[k], 2.0); }
                        }
                    }
                    double callConf = 1.0;
                    if (sum > 0) { callConf = 1.0 / sum; }
                    BUC.callConfidences[j] = callConf * 100;
                }
            }
        }

        /// <summary>
        /// Centroid-style agglomeration: repeatedly merges the two live clusters whose means are
        /// closest in squared distance until only one remains, mutating clusters in place. Each
        /// time the count is at or below max_num_clusters, deep copies are appended to
        /// ListOfClusterings. Returns false only when no pair has a distance below the 1E49 start
        /// value, for example when all distances are NaN.
        /// </summary>
        private static bool HierarchicalAgglomerative(ref ArrayList clusters, ref ArrayList ListOfClusterings, int max_num_clusters)
        {
            while (clusters.Count > 1)
            {
                //** Find the smallest distance cluster
                double smallestDistance = 1E49;
                int foundIdx1 = -1;
                int foundIdx2 = -1;
                for (int i = 0; i < clusters.Count; i++)
                {
                    BottomUpCluster BUC1 = (BottomUpCluster)clusters[i];

                    // Only the upper triangle is scanned. The merge updates both the row and the
                    // column for Cluster1, so the entry read here for the lower index is kept
                    // current.
                    for (int j = i + 1; j < clusters.Count; j++)
                    {
                        double dist = (double)BUC1.distances[j];
                        if (dist < smallestDistance)
                        {
                            smallestDistance = dist;
                            foundIdx1 = i;
                            foundIdx2 = j;
                        }
                    }
                }

                if ((foundIdx1 < 0) || (foundIdx2 < 0)) { return false; }

                //** Fold cluster2 into cluster1
                BottomUpCluster Cluster1 = (BottomUpCluster)clusters[foundIdx1];
                BottomUpCluster Cluster2 = (BottomUpCluster)clusters[foundIdx2];
                int m1 = Cluster1.memberIndices.Count;
                int m2 = Cluster2.memberIndices.Count;
                // Weighting by member counts keeps the merged mean equal to the mean of all member
                // curves. Example: m1 = 2 and m2 = 1 give weight 2/3, so the new mean is 2/3 of
                // Cluster1's mean plus 1/3 of Cluster2's.
                double weight1 = (double)m1 / (m1 + m2);
                for (int j = 0; j < Cluster1.averageCurve.Length; j++)
                {
                    Cluster1.averageCurve[j] = (weight1) * Cluster1.averageCurve[j] + (1.0 - weight1) * Cluster2.averageCurve[j];
                }
                // m1 and m2 were read before this append, so the weights above use the sizes
                // before the merge.
                for (int i = 0; i < Cluster2.memberIndices.Count; i++)
                {
                    Cluster1.memberIndices.Add(Cluster2.memberIndices[i]);
                }

                //** Update all the distances
                for (int i = 0; i < clusters.Count; i++)
                {
                    BottomUpCluster BUC = (BottomUpCluster)clusters[i];
                    double dist = L2distance(Cluster1.averageCurve, BUC.averageCurve);
                    Cluster1.distances[i] = dist;
                    BUC.distances[foundIdx1] = dist;
                }

                //** Remove Cluster2 from further consideration
                clusters.RemoveAt(foundIdx2);
                for (int i = 0; i < clusters.Count; i++)
                {
                    BottomUpCluster BUC = (BottomUpCluster)clusters[i];
                    BUC.distances.RemoveAt(foundIdx2);
                }

                //** Save this clustering if within the range
                if (clusters.Count <= max_num_clusters)
                {
                    ArrayList Clusters = new ArrayList();
                    for (int i = 0; i < clusters.Count; i++)
                    {
                        BottomUpCluster BUC = (BottomUpCluster)clusters[i];
                        Clusters.Add(BUC.Copy());
                    }
                    ListOfClusterings.Add(Clusters);
                }
            }

            return true;
        }

        /// <summary>
        /// For each saved clustering, sums each cluster's mean squared distance from members to
        /// mean, expresses the total as a percent of the last (single-cluster) total, and takes the
        /// relative change between neighbours. The first index whose change exceeds MIN_ELBOW_DROP
        /// is chosen, otherwise index 0, which is the clustering with the most clusters. data is
        /// only read.
        /// </summary>
        private static bool SelectBestClustering(ref double[][] data, ref ArrayList ListOfClusterings, ref ArrayList bestCluster, double MIN_ELBOW_DROP)
        {
            double[] separation = new double[ListOfClusterings.Count];
            for (int i = 0; i < ListOfClusterings.Count; i++)
            {
                ArrayList Clusters = (ArrayList)ListOfClusterings[i];
                separation[i] = 0;
                for (int j = 0; j < Clusters.Count; j++)
                {
                    double clusterSeparation = 0;
                    BottomUpCluster BUC = (BottomUpCluster)Clusters[j];

                    for (int k = 0; k < BUC.memberIndices.Count; k++)
                    {
                        clusterSeparation += L2distance(data[(int)BUC.memberIndices[k]], BUC.averageCurve);                        
                    }
                    clusterSeparation /= BUC.memberIndices.Count;

                    separation[i] += clusterSeparation;
                }
            }

            for (int i = 0; i < separation.Length; i++)
            {
                // Normalising by the last entry leaves the single-cluster clustering at 100.
                // Example: 10, 12 and 50 become 20, 24 and 100.
                separation[i] = (separation[i] / separation[separation.Length - 1]) * 100.0;
            }

            //** Compute the relative drops in the variance
            double[] cost_drop = new double[ListOfClusterings.Count - 1];
            for (int i = 0; i < separation.Length - 1; i++)
            {
                // The change is relative to the entry with one cluster fewer. Continuing the
                // example: (24 − 20)/24 = 0.167 and (100 − 24)/100 = 0.76. A threshold of 0.5
                // picks index 1, the 2-cluster snapshot; a threshold of 0.1 picks index 0.
                cost_drop[i] = (separation[i + 1] - separation[i]) / separation[i + 1];
            }

            //** Find the first drop that is bigger than the threshold
            int foundIdx = 0;
            for (int i = 0; i < cost_drop.Length; i++)
            {
                if (cost_drop[i] > MIN_ELBOW_DROP)
                {
                    foundIdx = i;
                    break;
                }
            }

            //** Best Clusters are those WITHOUT loss much more variance than the current one
            int selectedIndex = foundIdx;
            bestCluster = (ArrayList)ListOfClusterings[selectedIndex];
            return true;
        }
        /// <summary>
        /// Squared distance over x's length, so y must be at least as long; squaring keeps the
        /// ordering of distances, which is all the nearest-pair search and the confidences need.
        /// </summary>
        private static double L2distance(double[] x, double[] y)
        {
            //** We do not need to find the sqrt, since it will not affect the minimum.

            double distance = 0;
            for (int i = 0; i < x.Length; i++)
            {
                distance += (x[i] - y[i]) * (x[i] - y[i]);
            }
            return distance;
        }

        #endregion Step2: Initialization by Hierarchical agglomerative clustering

        #region Step3: Predict the Prior Cluster Center Locations
        //** Solves for the permutation matrix (PP) and the rotation matrix (RR):
        //** rho' = rho PP + RR
        public static bool PredictionOfClusterCenters(double[] meanXX, double[] meanXY, double[] meanYY, double[] foundCenterXX, double[] foundCenterXY, double[] foundCenterYY,
                                ref double[] predictedXX, ref double[] predictedXY, ref double[] predictedYY)
        {
            // Fits a mapping from three expected means to three found centers in single-point
            // polar form: one least-squares scale for the radii and a least-squares line (scale
            // and offset) for the angles. The fitted values are returned in Cartesian form. Any
            // exception, including a null polar result for an input that is not two long, returns
            // false without touching the ref outputs.
            try
            {
                double[] polarMeanXX = ConvertToPolarCoordinates(meanXX);
                double[] polarMeanXY = ConvertToPolarCoordinates(meanXY);
                double[] polarMeanYY = ConvertToPolarCoordinates(meanYY);
                double[] polarFoundCenterXX = ConvertToPolarCoordinates(foundCenterXX);
                double[] polarFoundCenterXY = ConvertToPolarCoordinates(foundCenterXY);
                double[] polarFoundCenterYY = ConvertToPolarCoordinates(foundCenterYY);

                DotNetMatrix.GeneralMatrix rho = new DotNetMatrix.GeneralMatrix(3, 1);
                DotNetMatrix.GeneralMatrix rho_prime = new DotNetMatrix.GeneralMatrix(3, 1);
                rho.Array[0][0] = polarMeanXX[1];
                rho.Array[1][0] = polarMeanXY[1];
                rho.Array[2][0] = polarMeanYY[1];
                rho_prime.Array[0][0] = polarFoundCenterXX[1];
                rho_prime.Array[1][0] = polarFoundCenterXY[1];
                rho_prime.Array[2][0] = polarFoundCenterYY[1];
                // rho is 3 × 1, so its Inverse is the least-squares pseudo-inverse and PP is a 1 ×
                // 1 scale (ρ·ρ′)/(ρ·ρ). Example: radii 1, 2, 3 found at 2, 4, 6 give PP = 2.
                DotNetMatrix.GeneralMatrix PP = rho.Inverse() * rho_prime;

                DotNetMatrix.GeneralMatrix H = new DotNetMatrix.GeneralMatrix(3, 2);
                DotNetMatrix.GeneralMatrix W = new DotNetMatrix.GeneralMatrix(3, 1);
                H.Array[0][0] = polarMeanXX[0];
                H.Array[1][0] = polarMeanXY[0];
                H.Array[2][0] = polarMeanYY[0];
                H.Array[0][1] = 1;
                H.Array[1][1] = 1;
                H.Array[2][1] = 1;
                W.Array[0][0] = polarFoundCenterXX[0];
                W.Array[1][0] = polarFoundCenterXY[0];
                W.Array[2][0] = polarFoundCenterYY[0];
                // H has rows [angle, 1], so RR holds [slope; offset] of the angle line fitted by
                // least squares.
                DotNetMatrix.GeneralMatrix RR = H.Inverse() * W;

                // polarPredictedXY holds the three fitted radii and polarPredictedXX the three
                // fitted angles; rows 0, 1 and 2 belong to XX, XY and YY, as the assignments below
                // unpack.
                DotNetMatrix.GeneralMatrix polarPredictedXY = rho * PP;
                DotNetMatrix.GeneralMatrix polarPredictedXX = H * RR;

                double[] PredictedXX = new double[2];
                double[] PredictedXY = new double[2];
                double[] PredictedYY = new double[2];
                PredictedXX[0] = polarPredictedXX.Array[0][0];
                PredictedXY[0] = polarPredictedXX.Array[1][0];
                PredictedYY[0] = polarPredictedXX.Array[2][0];
                PredictedXX[1] = polarPredictedXY.Array[0][0];
                PredictedXY[1] = polarPredictedXY.Array[1][0];
                PredictedYY[1] = polarPredictedXY.Array[2][0];
                // Each ref output is replaced by a new array rather than filled in place.
                predictedXX = ConvertToCartesianCoordinates(PredictedXX);
                predictedXY = ConvertToCartesianCoordinates(PredictedXY);
                predictedYY = ConvertToCartesianCoordinates(PredictedYY);
                
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion Step3: Predict the Prior Cluster Center Locations
        

        #region Step4: Find the correlation matrices
        /// <summary>
        /// Inverts the 2 × 2 matrix of centred sums of squares, which are not divided by N, in
        /// closed form, so the result equals the inverse covariance divided by N. Example: (0,0),
        /// (2,0), (0,2), (2,2) give sums 4, 4 and 0, determinant 16 and inverse [[0.25, 0], [0,
        /// 0.25]]. A determinant at or below 1e-20, empty data (NaN determinant) or an exception
        /// gives the zero matrix, which SquaredMahalanobisDistance reads as unusable.
        /// </summary>
        public static double[,] InverseCovarianceMatrix2x2(double[][] data)
        {

            try
            {
                double meanX = 0.0, meanY = 0.0;
                int numPoints = data.GetLength(0);
                for (int i = 0; i < numPoints; i++)
                {
                    meanX += data[i][0];
                    meanY += data[i][1];
                }
                meanX /= numPoints;
                meanY /= numPoints;

                double covXX = 0.0;
                double covYY = 0.0;
                double covXY = 0.0;
                for (int i = 0; i < numPoints; i++)
                {
                    covXX += (data[i][0] - meanX) * (data[i][0] - meanX);
                    covYY += (data[i][1] - meanY) * (data[i][1] - meanY);
                    covXY += (data[i][0] - meanX) * (data[i][1] - meanY);
                }

                double[,] inverse = new double[2, 2];
                inverse[0, 0] = 0.0;
                inverse[0, 1] = 0.0;
                inverse[1, 0] = 0.0;
                inverse[1, 1] = 0.0;
                double determinant = covXX * covYY - covXY * covXY;
                double epsilon = 1e-20;
                if (determinant > epsilon)
                {
                    inverse[0, 0] = covYY / determinant;
                    inverse[1, 1] = covXX / determinant;
                    inverse[0, 1] = -covXY / determinant;
                    inverse[1, 0] = -covXY / determinant;
                }
                return inverse;
            }
            catch
            {
                double[,] result = { { 0.0, 0.0 }, { 0.0, 0.0 } };
                return result;
            }
            
        }

        /// <summary>
        /// Pearson correlation r of a and b from one pass of sums, returned as [[1, r], [r, 1]]; b
        /// must be at least as long as a. Example: a = 1, 2, 3 and b = 2, 4, 6 give (28 − 24)/√(2 ·
        /// 8) = 1. A constant input makes the denominator zero and r non-finite.
        /// </summary>
        public static double[,] ComputeCorrelationMatrix(double[] a, double[] b)
        {
            double Ex = 0.0;
            double Ey = 0.0;
            double E_xx = 0.0;
            double E_yy = 0.0;
            double Exy = 0.0;
            int N;
            for (N = 0; N < a.Length; N++)
            {
                double x = a[N];
                double y = b[N];
                Ex += x;
                Ey += y;
                E_xx += x * x;
                E_yy += y * y;
                Exy += x * y;
            }
            double Nd = a.Length;
            double R = (Exy - Ex * Ey / Nd) / Math.Sqrt((E_xx - (Ex * Ex) / Nd) * (E_yy - (Ey * Ey) / Nd));

            double[,] rhoMat = { { 1.0, 0.0 }, { R, 0.0 } };
            rhoMat[0, 1] = R;
            rhoMat[1, 1] = 1.0;
            return rhoMat;
        }

        //** Uses the DotNetMatrix library to compute singular value decompositions
        //   among other Matrix operations. Refer to http://math.nist.gov/javanumerics/jama/ for more information
        //   on the library itself.
        //** Computes inverse of a 2x2 matrix efficiently
        public static double[,] InverseMatrix2x2(double[,] A)
        {
            try
            {
                // Closed-form inverse from the determinant when it exceeds 1e-20. A smaller or
                // negative determinant, or an exception such as null input, leaves the zero matrix
                // that SquaredMahalanobisDistance treats as a sentinel. Example: [[2, 0], [0, 4]]
                // has determinant 8 and gives [[0.5, 0], [0, 0.25]].
                double[,] result = new double[2, 2];
                result[0, 0] = 0.0;
                result[0, 1] = 0.0;
                result[1, 0] = 0.0;
                result[1, 1] = 0.0;
                double determinant = A[0, 0] * A[1, 1] - A[0, 1] * A[1, 0];
                double epsilon = 1e-20;
                if (determinant > epsilon)
                {
                    result[0, 0] = A[1, 1] / determinant;
                    result[1, 1] = A[0, 0] / determinant;
                    result[0, 1] = -A[1, 0] / determinant;
                    result[1, 0] = -A[0, 1] / determinant;
                }
                return result;
            }
            catch
            {
                double[,] result = { { 0.0, 0.0 }, { 0.0, 0.0 } };
                return result;
            }
        }

        /// <summary>
        /// Matrix square root through SVD: replaces the two singular values on the diagonal of S
        /// with their square roots and multiplies U · S · V as the library returns them. Example:
        /// [[4, 0], [0, 9]] comes back as [[2, 0], [0, 3]].
        /// </summary>
        public static double[,] SquareRootMatrix2x2(double[,] A)
        {
            DotNetMatrix.GeneralMatrix Amat = new DotNetMatrix.GeneralMatrix(2, 2);
            Amat.Array[0][0] = A[0, 0];
            Amat.Array[0][1] = A[0, 1];
            Amat.Array[1][0] = A[1, 0];
            Amat.Array[1][1] = A[1, 1];
            DotNetMatrix.SingularValueDecomposition SVD = new DotNetMatrix.SingularValueDecomposition(Amat);
            DotNetMatrix.GeneralMatrix S = SVD.S;
            S.Array[0][0] = Math.Sqrt(S.Array[0][0]);
            S.Array[1][1] = Math.Sqrt(S.Array[1][1]);
            DotNetMatrix.GeneralMatrix Result = (SVD.GetU() * S * SVD.GetV());
            double[,] resultArray = { { Result.Array[0][0], 0.0 }, { Result.Array[1][0], 0.0 } };
            resultArray[0, 1] = Result.Array[0][1];
            resultArray[1, 1] = Result.Array[1][1];
            return resultArray;
        }

        /// <summary>
        /// Eigen-decomposes a 2 × 2 matrix, normally a covariance, and returns two axis vectors as
        /// rows: row 0 is the eigenvector of the larger eigenvalue scaled by its square root, and
        /// row 1 is the other one. For a covariance these are the semi-axes of the one-sigma
        /// ellipse. Example: [[4, 0], [0, 1]] gives row 0 = (±2, 0) and row 1 = (0, ±1).
        /// </summary>
        public static double[,] ComputeMajorMinorAxis(double[,] A)
        {
            DotNetMatrix.GeneralMatrix Amat = new DotNetMatrix.GeneralMatrix(2, 2);
            Amat.Array[0][0] = A[0, 0];
            Amat.Array[0][1] = A[0, 1];
            Amat.Array[1][0] = A[1, 0];
            Amat.Array[1][1] = A[1, 1];
            DotNetMatrix.EigenvalueDecomposition EigVal = new DotNetMatrix.EigenvalueDecomposition(Amat);
            DotNetMatrix.GeneralMatrix D = EigVal.D;
            DotNetMatrix.GeneralMatrix V = EigVal.GetV();
            double r = 1.0;

            double[,] resultArray = new double[2, 2];
            double sqrt0;
            // Negative eigenvalues, from rounding or a non-covariance input, get a zero-length
            // axis instead of a NaN square root.
            if (D.Array[0][0] >= 0)
            {
                sqrt0 = Math.Sqrt(D.Array[0][0]);
            }
            else
            {
                sqrt0 = 0.0;
            }
            double sqrt1;
            if (D.Array[1][1] >= 0)
            {
                sqrt1 = Math.Sqrt(D.Array[1][1]);
            }
            else
            {
                sqrt1 = 0.0;
            }
            // V stores eigenvectors as columns, so column 0 pairs with D[0][0] and column 1 with
            // D[1][1]; the branch puts the larger eigenvalue's vector in row 0 whichever order the
            // library returns them in.
            if (D.Array[0][0] > D.Array[1][1])
            {
                resultArray[0, 0] = V.Array[0][0] * sqrt0 * r;
                resultArray[0, 1] = V.Array[1][0] * sqrt0 * r;
                resultArray[1, 0] = V.Array[0][1] * sqrt1 * r;
                resultArray[1, 1] = V.Array[1][1] * sqrt1 * r;
            }
            else
            {
                resultArray[1, 0] = V.Array[0][0] * sqrt0 * r;
                resultArray[1, 1] = V.Array[1][0] * sqrt0 * r;
                resultArray[0, 0] = V.Array[0][1] * sqrt1 * r;
                resultArray[0, 1] = V.Array[1][1] * sqrt1 * r;
            }
            return resultArray;
        }
        #endregion Step4: Find the correlation matrices


        #region Step5: Update the Membership Functions
        #endregion Step5: Update the Membership Functions

        #region Step6: Update the cluster centers

        #region Unused
        public static double[,] PoolCovarianceMatrices(double[,] G,  double[,] A, int Gsize, int Asize, double Gwt, double Awt)
        {
            double[,] C = new double[2, 2];

            C[0, 0] = 0.0;
            C[1, 0] = 0.0;
            C[0, 1] = 0.0;
            C[1, 1] = 0.0;
            if ((Gwt * Gsize + Awt * Asize) > 0.0)
            {
                C[0, 0] = (Gwt * Gsize * G[0, 0] + Awt * Asize * A[0, 0]) / (Gwt * Gsize + Awt * Asize);
                C[1, 0] = (Gwt * Gsize * G[1, 0] + Awt * Asize * A[1, 0]) / (Gwt * Gsize + Awt * Asize);
                C[0, 1] = (Gwt * Gsize * G[0, 1] + Awt * Asize * A[0, 1]) / (Gwt * Gsize + Awt * Asize);
                C[1, 1] = (Gwt * Gsize * G[1, 1] + Awt * Asize * A[1, 1]) / (Gwt * Gsize + Awt * Asize);
            }

            return C;
        }
        #endregion Unused

        #region After the Voting, use new evidence to make updates
        /// <summary>
        /// Builds the correlation matrix of the reference vectors a and b, inverts it, takes its
        /// matrix square root, and applies that 2 × 2 mix to every (aData[i], bData[i]) pair in
        /// place, with negative results set to 0. With r = 0 the mix is the identity and the data
        /// only loses negatives. With |r| = 1 the inverse is the zero matrix, so every output
        /// becomes 0. bData must be at least as long as aData.
        /// </summary>
        public static void CrossTalkDecorrelation(double[] a, double[] b, ref double[] aData, ref double[] bData)
        {
            double[,] corr = SquareRootMatrix2x2(InverseMatrix2x2(Clustering.ComputeCorrelationMatrix(a, b)));
            int numPoints = aData.Length;
            //** Repeat for each Well in the Current ImageSet
            for (int i = 0; i < numPoints; i++)
            {
                double FAM = aData[i] * corr[0, 0] + bData[i] * corr[1, 0];
                double VIC = aData[i] * corr[1, 0] + bData[i] * corr[1, 1];
                if (FAM < 0.0) { FAM = 0.0; }
                if (VIC < 0.0) { VIC = 0.0; }
                aData[i] = FAM;
                bData[i] = VIC;
            }
        }
        #endregion After the Voting, use new evidence to make updates
        #endregion Step6: Update the cluster centers

        #region Step7: Various distance metrics
        /// <summary>
        /// Sums (a[i] − b[i])² over a's length, each term multiplied by weights[i] when weights is
        /// given. Example: (1, 2) against (4, 6) gives 9 + 16 = 25, or 9 + 4 = 13 with weights (1,
        /// 0.25).
        /// </summary>
        public static double SquaredEuclideanDistance(double[] a, double[] b, double[] weights)
        {
            double d = 0.0;

            for (int i = 0; i < a.Length; i++)
            {
                if (weights == null)
                {
                    d += (a[i] - b[i]) * (a[i] - b[i]);
                }
                else
                {
                    d += weights[i] * (a[i] - b[i]) * (a[i] - b[i]);
                }
            }

            return d;
        }

        /// <summary>
        /// Square root of the weighted squared distance; the example above gives 5.
        /// </summary>
        public static double EuclideanDistance(double[] a, double[] b, double[] weights)
        {
            double d = SquaredEuclideanDistance(a, b, weights);

            return Math.Sqrt(d);
        }

        /// <summary>
        /// Quadratic form dᵀWd on the first two coordinates only, adding both off-diagonal cells.
        /// Null weights fall back to squared Euclidean, and an all-zero matrix, which the inverse
        /// helpers return when inversion fails, gives -1. Example: d = (1, 2) with W = diag(0.5,
        /// 0.25) gives 0.5 + 1 = 1.5.
        /// </summary>
        public static double SquaredMahalanobisDistance(double[] a, double[] b, double[,] weights)
        {
            double d = 0.0;

            if (weights == null)
            {
                for (int i = 0; i < a.Length; i++)
                {
                    d += (a[i] - b[i]) * (a[i] - b[i]);
                }
            }
            else if ((weights[0, 0] == 0.0) && (weights[0, 1] == 0.0) && (weights[1, 0] == 0.0) && (weights[1, 1] == 0.0))
            {
                d = -1.0;
            }
            else
            {
                double d0 = a[0] - b[0];
                double d1 = a[1] - b[1];
                d = d0 * d0 * weights[0, 0] + d0 * d1 * (weights[0, 1] + weights[1, 0]) + d1 * d1 * weights[1, 1];
            }

            return d;
        }

        public static double MahalanobisDistance(double[] a, double[] b, double[,] weights)
        {
            double d = SquaredMahalanobisDistance(a, b, weights);
            // The root is taken only for non-negative values, so the -1 sentinel passes through
            // unchanged.
            if (d >= 0.0)
            {
                d = Math.Sqrt(d);
            }

            return d;
        }
        #endregion Step7: Various distance metrics

        #region Step7: Assign Outliers to clusters
        //** Assignment is done based on Euclidean Distances (Could be one of the other ways too)
        public static void AssignOutliersToClusters(ClusterInfo cluster)
        {
            // Relabels every point labelled Outlier with the index of the nearest of the first
            // numSpecifiedClusters centers, by Euclidean distance weighted with
            // cluster.distanceWeights. Ties keep the lower index, and other labels are left alone.
            for (int i = 0; i < cluster.numPoints; i++)
            {
                if (cluster.pointLabels[i] == (int)Clustering.CallTypes.Outlier)
                {
                    double SmallestDistance = EuclideanDistance(cluster.dataPoints[i], cluster.clusterCenters[0], cluster.distanceWeights);
                    int Cluster_no = 0;
                    for (int j = 1; j < cluster.numSpecifiedClusters; j++)
                    {
                        double distance = EuclideanDistance(cluster.dataPoints[i], cluster.clusterCenters[j], cluster.distanceWeights);
                        if (distance < SmallestDistance)
                        {
                            SmallestDistance = distance;
                            Cluster_no = j;
                        }
                    }
                    cluster.pointLabels[i] = Cluster_no;
                }
            }

        }
        #endregion Step7: Assign Outliers to clusters

        #region Within cluster scatter
        /// <summary>
        /// Within-cluster scatter: each axis is weighted by the inverse of its variance over the
        /// whole data set, weighted distances are summed over all ordered pairs of members of each
        /// cluster, each cluster's sum is divided by its size, and the total over clusters is
        /// halved. Example: a two-point cluster at weighted distance 2 has ordered-pair sum 4,
        /// divided by 2 gives 2, and halved gives 1. Cost grows with the square of numPoints for
        /// each cluster.
        /// </summary>
        public static double ComputeWithinScatter(ClusterInfo cluster)
        {
            double scatter = 0.0;
            double[,] covMat = Clustering.CovarianceMatrix2x2(cluster.dataPoints);
            double[] weights = new double[2];
            weights[0] = 1.0 / covMat[0, 0];
            weights[1] = 1.0 / covMat[1, 1];

            for (int k = 0; k < cluster.numSpecifiedClusters; k++)
            {
                double clusterSum = 0.0;
                int clusterSize = 0;
                for (int i = 0; i < cluster.numPoints; i++)
                {
                    if (cluster.pointLabels[i] == k)
                    {
                        clusterSize++;
                        for (int j = 0; j < cluster.numPoints; j++)
                        {
                            if (cluster.pointLabels[j] == k)
                            {
                                double distance = EuclideanDistance(cluster.dataPoints[i], cluster.dataPoints[j], weights);
                                // Skips zero distances, from self pairs and duplicate points; a
                                // NaN distance also fails the test and is skipped.
                                if (distance > 0.0)
                                {
                                    clusterSum += distance;
                                }
                            }
                        }
                    }
                }
                if (clusterSize > 0)
                {
                    scatter += clusterSum / clusterSize;
                }
            }
            scatter = 0.5 * scatter;
            return scatter;
        }

        /// <summary>
        /// Unweighted form that divides by the number of ordered pairs, self pairs included even
        /// though they add nothing. Example: two points 2 apart give a sum of 4 over 4 pairs, so 1,
        /// halved to 0.5.
        /// </summary>
        public static double ComputeWithinScatterPerPair(ClusterInfo cluster)
        {
            double scatter = 0.0;
            for (int k = 0; k < cluster.numSpecifiedClusters; k++)
            {
                double clusterSum = 0.0;
                int numPairs = 0;
                for (int i = 0; i < cluster.numPoints; i++)
                {
                    if (cluster.pointLabels[i] == k)
                    {
                        for (int j = 0; j < cluster.numPoints; j++)
                        {
                            if (cluster.pointLabels[j] == k)
                            {
                                double distance = EuclideanDistance(cluster.dataPoints[i], cluster.dataPoints[j], null);
                                if (distance > 0.0)
                                {
                                    clusterSum += distance;
                                }
                                numPairs++;
                            }
                        }
                    }
                }
                if (numPairs > 0)
                {
                    scatter += clusterSum / numPairs;
                }
            }
            scatter = 0.5 * scatter;
            return scatter;
        }
        #endregion Within cluster scatter

        #region Clustering based on Gap Statistic Method
        /// <summary>
        /// Chooses a cluster count by a gap-statistic scheme. For each k from numMinClusters to
        /// numMaxClusters, kMeansClusteringAlgo runs 20 times on the data and the weighted
        /// within-scatter is recorded; this is the plain value, not a logarithm, despite the array
        /// names. For the reference curve, five uniform [0,1) data sets of the same size are
        /// clustered once each. The reference is rescaled to meet the real curve at the first k,
        /// and the result is stored in cluster.numAutoClusters. The three ref arrays are replaced
        /// with new arrays sized numMax − numMin + 1.
        /// </summary>
        public static void FindNumberOfClustersGapStatisticBased(ClusterInfo cluster, ref double[] logWithinClusterScatter, ref double[] logRefScatter, ref double[] gapStatistic)
        {
            logWithinClusterScatter = new double[cluster.numMaxClusters - cluster.numMinClusters + 1];
            gapStatistic = new double[cluster.numMaxClusters - cluster.numMinClusters + 1];
            logRefScatter = new double[cluster.numMaxClusters - cluster.numMinClusters + 1];

            //** Estimate Wk given the number of times
            kMeansClusteringAlgo kmeans = new kMeansClusteringAlgo();
            kmeans.Cluster = cluster;

            // The scatter is computed on cluster right after each k-means run, whose cluster count
            // is set through kmeans.Cluster.
            for (int i = cluster.numMinClusters; i <= cluster.numMaxClusters; i++)
            {
                kmeans.Cluster.numSpecifiedClusters = i;
                kmeans.RunSeveralTimes(20, false);
                double wk = Clustering.ComputeWithinScatter(cluster);

                logWithinClusterScatter[i - cluster.numMinClusters] = wk;
            }

            //** Estimate Wkb's given the number of times
            double[] mean = new double[cluster.numDimensions];
            double[] spread = new double[cluster.numDimensions];
            for (int i = 0; i < cluster.numDimensions; i++)
            {
                mean[i] = 0.0;
                spread[i] = 1.0;
            }
            kMeansClusteringAlgo kmeans1 = new kMeansClusteringAlgo();
            ClusterInfo randomCluster = new ClusterInfo();
            double[] deviation = new double[cluster.numMaxClusters - cluster.numMinClusters + 1];
            for (int i = cluster.numMinClusters; i <= cluster.numMaxClusters; i++)
            {
                double sumWkb = 0.0;
                double squaresWkb = 0.0;
                int numberOfIterations = 5;
                for (int j = 0; j < numberOfIterations; j++)
                {
                    // A new random data set is drawn for every repetition, so the reference
                    // average varies from call to call.
                    double[][] data = Clustering.GenerateRandomData(cluster.numDimensions, cluster.numPoints, mean, spread);
                    randomCluster.dataPoints = data;
                    kmeans1.Cluster = randomCluster;
                    kmeans1.Cluster.numSpecifiedClusters = i;
                    kmeans1.RunSeveralTimes(1, false);
                    double tempWkb = Clustering.ComputeWithinScatter(randomCluster);
                    sumWkb += tempWkb;
                    squaresWkb += tempWkb * tempWkb;
                }
                logRefScatter[i - cluster.numMinClusters] = sumWkb / numberOfIterations;
                // Population standard deviation of the five reference scatters, inflated by √(1 +
                // 1/5) to allow for the finite number of reference draws.
                deviation[i - cluster.numMinClusters] = Math.Sqrt((squaresWkb - sumWkb * sumWkb / numberOfIterations) / numberOfIterations);
                deviation[i - cluster.numMinClusters] *= Math.Sqrt(1 + 1.0 / numberOfIterations);
            }

            // Scales the reference curve so its first entry equals the real curve's first entry,
            // making the gap at numMinClusters exactly 0. Example: real 8 and reference 4 give
            // Ratio 2, and every reference value and deviation doubles.
            double Ratio = logWithinClusterScatter[0] / logRefScatter[0];
            for (int i = 0; i < logRefScatter.Length; i++)
            {
                logRefScatter[i] = logRefScatter[i] * Ratio;
                gapStatistic[i] = logRefScatter[i] - logWithinClusterScatter[i];
                deviation[i] = deviation[i] * Ratio;
            }

            //** Find the number of clusters that minimize Gap statistic (First local minimumn )
            int firstLocalMin = cluster.numMaxClusters;
            for (int i = cluster.numMinClusters; i < cluster.numMaxClusters; i++)
            {
                // Takes the first k whose gap is at least the next gap minus the next deviation.
                if (gapStatistic[i - cluster.numMinClusters] >= gapStatistic[i - cluster.numMinClusters + 1] - deviation[i - cluster.numMinClusters + 1])
                {
                    firstLocalMin = i;
                    break;
                }
            }

            int numClusters = 0;
            //** Find the number of clusters that maximize Gap statistic (global maximum)
            int globalMax = 0;
            double globalMaxValue = -1E+49;
            for (int i = cluster.numMinClusters; i <= cluster.numMaxClusters; i++)
            {
                // Using >= lets a later k win a tie, so the largest of equal maxima is kept.
                if (gapStatistic[i - cluster.numMinClusters] >= globalMaxValue)
                {
                    globalMax = i;
                    globalMaxValue = gapStatistic[i - cluster.numMinClusters];
                }
            }

            //** Find Correlation Coefficient
            double sumx = 0.0, sumy = 0.0, sumx2 = 0.0, sumy2 = 0.0, sumxy = 0.0;
            for (int i = cluster.numMinClusters; i <= cluster.numMaxClusters; i++)
            {
                double x = logRefScatter[i - cluster.numMinClusters];
                double y = logWithinClusterScatter[i - cluster.numMinClusters];

                sumx += x;
                sumy += y;
                sumx2 += x * x;
                sumy2 += y * y;
                sumxy += (x * y);
            }

            double N = logWithinClusterScatter.Length;
            // Pearson correlation between the reference and real scatter curves; a value above
            // 0.99 means the real curve follows the shape of the uniform-data curve.
            double r = (sumxy - sumx * sumy / N) / (Math.Sqrt((sumx2 - sumx * sumx / N) * (sumy2 - sumy * sumy / N)));

            if ((r > 0.99) && (firstLocalMin == cluster.numMinClusters))
            {
                //** Include the case for only one cluster
                numClusters = cluster.numMinClusters;
            }
            else
            {
                //** include the case for all points in one cluster though logscatter plot for two and more
                //   dimensions are always linear
                numClusters = globalMax;
            }
            // The choice is written only to numAutoClusters; numSpecifiedClusters keeps whatever
            // the last k-means loop set.
            cluster.numAutoClusters = numClusters;
        }
        #endregion

        #region Clustering based on Angle thresholds
        public static void FindNumberOfClustersAngleBased(ref ClusterInfo cluster)
        {
            // Default when no tested count passes, which is 1 whatever numMinClusters is.
            int numGoodClusters = 1;
            // The Cartesian copy is made once, before the loop, so ValidCluster pairs its fixed
            // points with the labels k-means writes into cluster; it must list the same points in
            // the same order.
            ClusterInfo clusterCart = cluster.ConvertToCartesian();

            // Counts are tried from the largest downward and the loop stops at the first valid
            // one, so the highest valid count wins; numMinClusters itself is never tried.
            for (int i = cluster.numMaxClusters; i >= cluster.numMinClusters + 1; i--)
            {
                kMeansClusteringAlgo kmeans = new kMeansClusteringAlgo();
                cluster.numSpecifiedClusters = i;
                kmeans.Cluster = cluster;
                kmeans.RunSeveralTimes(50, false);
                // The overlap total ValidCluster returns is not used here; only the validity flag
                // it writes is read.
                ValidCluster(cluster, clusterCart, 10.0);

                if (clusterCart.valid)
                {
                    numGoodClusters = i;
                    break;
                }
            }

            cluster.numAutoClusters = numGoodClusters;
            cluster.numSpecifiedClusters = numGoodClusters;
        }

        /// <summary>
        /// Scores a clustering against a 7 × 7 regular grid with the same width and height as the
        /// data, treated as one cluster: confidence = (grid scatter − actual scatter) / grid
        /// scatter × 100, floored at 2. Example: grid 50 and actual 20 give 60; an actual scatter
        /// above the grid's gives the floor of 2.
        /// </summary>
        public static void ComputeClusteringConfidence(ClusterInfo cluster)
        {
            //** Compute the Spread (within Scaatter): 0.5 * (rms of (cluster size * sum of (Euclidean distance (polar) to other points within the cluster))) among all clusters , polar coordinate system
            double spreadClusters = Clustering.ComputeWithinScatter(cluster);

            //** Compute the outside scatter with one cluster
            double min_x = cluster.dataPoints[0][0];
            double min_y = cluster.dataPoints[0][1];
            double max_x = cluster.dataPoints[0][0];
            double max_y = cluster.dataPoints[0][1];
            for (int i = 0; i < cluster.numPoints; i++)
            {
                if (cluster.dataPoints[i][0] < min_x) { min_x = cluster.dataPoints[i][0]; }
                if (cluster.dataPoints[i][1] < min_y) { min_y = cluster.dataPoints[i][1]; }
                if (cluster.dataPoints[i][0] > max_x) { max_x = cluster.dataPoints[i][0]; }
                if (cluster.dataPoints[i][1] > max_y) { max_y = cluster.dataPoints[i][1]; }
            }
            int numberOfInnerPointsX = 7;
            int numberOfInnerPointsY = 7;
            double deltax = (max_x - min_x) / (numberOfInnerPointsX - 1);
            double deltay = (max_y - min_y) / (numberOfInnerPointsY - 1);
            ClusterInfo localCluster = new ClusterInfo();

            double[][] data = new double[numberOfInnerPointsX * numberOfInnerPointsY][];
            for (int i = 0; i < numberOfInnerPointsX * numberOfInnerPointsY; i++)
            {
                data[i] = new double[2];
            }
            for (int i = 0; i < numberOfInnerPointsX; i++)
            {
                for (int j = 0; j < numberOfInnerPointsY; j++)
                {
                    // The grid starts at the origin, not at the data minimum; ComputeWithinScatter
                    // depends only on point differences and per-axis variances, so the offset does
                    // not change k1.
                    data[i * numberOfInnerPointsY + j][0] = i * deltax;
                    data[i * numberOfInnerPointsY + j][1] = j * deltay;
                }
            }
            localCluster.dataPoints = data;

            localCluster.numSpecifiedClusters = 1;
            for (int i = 0; i < numberOfInnerPointsX * numberOfInnerPointsY; i++)
            {
                localCluster.pointLabels[i] = 0;
            }
            double k1 = Clustering.ComputeWithinScatter(localCluster);
            double confidence = (k1 - spreadClusters) / k1 * 100.0;
            confidence = Math.Max(2.0, confidence);

            cluster.clusterConfidence = confidence;
        }

        #region Clustering detects something wrong in the data
        /// <summary>
        /// Returns true if the NTC points or the clusters look implausible. In the first mode, an
        /// NTC closer to some cluster center than to the origin sets the flag. In the second mode,
        /// a cluster center lying within allowedDist of the origin sets it. In both modes, each
        /// pair of clusters is also tested for ellipse overlap from its own covariance.
        /// </summary>
        public static bool DetectBadDataOrBadNTC(ClusterInfo cluster, double[][] NTCdata, bool globalNTCNormalization)
        {
            bool IamWrong = false;

            if (!globalNTCNormalization)
            {
                for (int i = 0; i < NTCdata.GetLength(0); i++)
                {
                    double closest = 1E+49;
                    for (int j = 0; j < cluster.numSpecifiedClusters; j++)
                    {
                        // NTCdata and clusterCenters must be in the same coordinate system, since
                        // they are compared directly.
                        double distance = EuclideanDistance(NTCdata[i], cluster.clusterCenters[j], null);
                        if (distance < closest)
                        {
                            closest = distance;
                        }
                    }
                    double[] defaultOrigin = new double[] { 0.0, 0.0 };
                    double distance1 = EuclideanDistance(NTCdata[i], defaultOrigin, null);
                    if (closest < distance1)
                    {
                        IamWrong = true;
                    }
                }
            }
            else
            {
                double[] origin = new double[] { 0.0, 0.0 };
                double smallestdist = double.MaxValue;
                for (int j = 0; j < cluster.numSpecifiedClusters; j++)
                {
                    double distance = EuclideanDistance(origin, cluster.clusterCenters[j], null);
                    if (distance < smallestdist)
                    {
                        smallestdist = distance;
                    }
                }
                double allowedDist = 0.1414213562373095;
                if (smallestdist < allowedDist)
                {
                    IamWrong = true;
                }
            }

            for (int i = 0; i < cluster.numSpecifiedClusters - 1; i++)
            {
                // ExtractSingleClusterCartesianData returns rows of cluster.dataPoints as they
                // are, so the ellipses are built in whatever coordinates the cluster holds.
                double[,] eigenVecsI = Clustering.ComputeMajorMinorAxis(Clustering.CovarianceMatrix2x2(ExtractSingleClusterCartesianData(cluster, i)));
                for (int j = i + 1; j < cluster.numSpecifiedClusters; j++)
                {
                    double[,] eigenVecsJ = Clustering.ComputeMajorMinorAxis(Clustering.CovarianceMatrix2x2(ExtractSingleClusterCartesianData(cluster, j)));
                    if (EllipseOverlap2(eigenVecsI, eigenVecsJ, cluster.clusterCenters[i], cluster.clusterCenters[j]))
                    {
                        IamWrong = true;
                    }
                }
            }

            return IamWrong;
        }
        #endregion Clustering detects something wrong in the data

        #region Evidence Computation: Finding overlap
        /// <summary>
        /// Sums two kinds of overlap depth: how far the origin lies inside each cluster's
        /// three-sigma ellipse, and the pairwise MoreExactEllipseOverlap2 amounts. The origin term
        /// sits in the outer loop, so it covers clusters 0 to numSpecifiedClusters − 2, and with
        /// one cluster the result is 0.
        /// </summary>
        public static double ClusterOverlapAmount(ClusterInfo cluster)
        {
            double anyOverlap = 0.0;
            for (int i = 0; i < cluster.numSpecifiedClusters - 1; i++)
            {
                double[,] eigenVecsI = Clustering.ComputeMajorMinorAxis(Clustering.CovarianceMatrix2x2(ExtractSingleClusterCartesianData(cluster, i)));
                double[] NTC = new double[2] { 0.0, 0.0 };
                anyOverlap += PointInsideTheEllipse(eigenVecsI, cluster.clusterCenters[i], NTC);

                for (int j = i + 1; j < cluster.numSpecifiedClusters; j++)
                {
                    double[,] eigenVecsJ = Clustering.ComputeMajorMinorAxis(Clustering.CovarianceMatrix2x2(ExtractSingleClusterCartesianData(cluster, j)));
                    double overlap = 0.0;
                    MoreExactEllipseOverlap2(eigenVecsI, eigenVecsJ, cluster.clusterCenters[i], cluster.clusterCenters[j], out overlap);
                    anyOverlap += overlap;
                }
            }
            return anyOverlap;
        }

        /// <summary>
        /// Tests the three pairs in turn and stops at the first overlapping pair.
        /// </summary>
        public static bool EllipseOverlap(double[,] axisXX, double[,] axisXY, double[,] axisYY,
                                double[] centerXX, double[] centerXY, double[] centerYY)
        {
            bool isOverlapping = false;

            isOverlapping = Clustering.EllipseOverlap2(axisXX, axisXY, centerXX, centerXY);
            if (!isOverlapping)
            {
                isOverlapping = Clustering.EllipseOverlap2(axisXX, axisYY, centerXX, centerYY);
                if (!isOverlapping)
                {
                    isOverlapping = Clustering.EllipseOverlap2(axisXY, axisYY, centerXY, centerYY);
                }
            }
            return isOverlapping;
        }

        /// <summary>
        /// Each axis length is the length of a row vector from ComputeMajorMinorAxis. The test
        /// reports overlap when the centers are closer than the longer of the two row-1 lengths.
        /// Example: lengths 1 and 2 with centers 1.5 apart give true.
        /// </summary>
        public static bool EllipseOverlap2(double[,] axis, double[,] axis1, double[] cen, double[] cen1)
        {
            bool isOverlapping = false;
            double width0 = (axis[0, 0] * axis[0, 0] + axis[0, 1] * axis[0, 1]);
            double height0 = (axis[1, 0] * axis[1, 0] + axis[1, 1] * axis[1, 1]);
            width0 = Math.Sqrt(width0);
            height0 = Math.Sqrt(height0);

            double width1 = (axis1[0, 0] * axis1[0, 0] + axis1[0, 1] * axis1[0, 1]);
            double height1 = (axis1[1, 0] * axis1[1, 0] + axis1[1, 1] * axis1[1, 1]);
            width1 = Math.Sqrt(width1);
            height1 = Math.Sqrt(height1);
            if (EuclideanDistance(cen, cen1, null) < Math.Max(height0, height1))
            {
                isOverlapping = true;
            }
            return isOverlapping;       
        }

        /// <summary>
        /// Samples five points of each ellipse (its center and the four ends of its axes at three
        /// times their length) and sums how deep they lie inside the other ellipse. overlapAmount
        /// is the larger of the two sums, and true means it is positive.
        /// </summary>
        public static bool MoreExactEllipseOverlap2(double[,] axis, double[,] axis1, double[] cen, double[] cen1, out double overlapAmount)
        {
            bool isOverlapping = false;
            overlapAmount = 0.0;

            double multiplier = 3;
            
            double[] point = new double[2];
            double ammnt1 = 0.0;

            point[0] = cen[0] - axis[0, 0] * multiplier;
            point[1] = cen[1] - axis[0, 1] * multiplier;
            ammnt1 += PointInsideTheEllipse(axis1, cen1, point);
            point[0] = cen[0] + axis[0, 0] * multiplier;
            point[1] = cen[1] + axis[0, 1] * multiplier;
            ammnt1 += PointInsideTheEllipse(axis1, cen1, point);
            point[0] = cen[0] - axis[1, 0] * multiplier;
            point[1] = cen[1] - axis[1, 1] * multiplier;
            ammnt1 += PointInsideTheEllipse(axis1, cen1, point);
            point[0] = cen[0] + axis[1, 0] * multiplier;
            point[1] = cen[1] + axis[1, 1] * multiplier;
            ammnt1 += PointInsideTheEllipse(axis1, cen1, point);
            ammnt1 += PointInsideTheEllipse(axis1, cen1, cen);

            double ammnt2 = 0.0;
            point[0] = cen1[0] - axis1[0, 0] * multiplier;
            point[1] = cen1[1] - axis1[0, 1] * multiplier;
            ammnt2 += PointInsideTheEllipse(axis, cen, point);
            point[0] = cen1[0] + axis1[0, 0] * multiplier;
            point[1] = cen1[1] + axis1[0, 1] * 0.5; // it is not typo. safety precaution
            ammnt2 += PointInsideTheEllipse(axis, cen, point);
            point[0] = cen1[0] - axis1[1, 0] * multiplier;
            point[1] = cen1[1] - axis1[1, 1] * multiplier;
            ammnt2 += PointInsideTheEllipse(axis, cen, point);
            point[0] = cen1[0] + axis1[1, 0] * multiplier;
            point[1] = cen1[1] + axis1[1, 1] * multiplier;
            ammnt2 += PointInsideTheEllipse(axis, cen, point);
            ammnt2 += PointInsideTheEllipse(axis, cen, cen1);

            overlapAmount = Math.Max(ammnt1, ammnt2);
            if (overlapAmount > 0)
            {
                isOverlapping = true;
            }
            return isOverlapping;
        }

        /// <summary>
        /// Treats the ellipse as having semi-axes 3·|row 0| and 3·|row 1|, with foci along row 0 at
        /// distance c = √(a² − b²) from the center, and returns max(0, 2a / (distance sum to the
        /// foci) − 1). This is 0 on or outside the boundary and grows toward the center. Example: a
        /// = 5 and b = 3 give c = 4; the center has a sum of 8, so 10/8 − 1 = 0.25.
        /// </summary>
        private static double PointInsideTheEllipse(double[,] axis, double[] cen, double[] point)
        {
            double percentDistance = 0.0;
            double multiplier = 3;



            double width = Math.Sqrt(axis[0, 0] * axis[0, 0] + axis[0, 1] * axis[0, 1]);
            double height = Math.Sqrt(axis[1, 0] * axis[1, 0] + axis[1, 1] * axis[1, 1]);
            width *= multiplier;
            height *= multiplier;

            // Checked before the square root, which would give NaN when row 1 is the longer axis;
            // that case returns 0.
            if (width * width - height * height < 0.0)
            {
                return 0.0;
            }
            double focalLength = Math.Sqrt(width * width - height * height);
            if (width == 0)
            {
                return 0.0;
            }
            double percentFocal = focalLength / width;


            double[] focalPoint1 = new double[2];
            double[] focalPoint2 = new double[2];

            focalPoint1[0] = cen[0] - axis[0, 0] * multiplier * percentFocal;
            focalPoint1[1] = cen[1] - axis[0, 1] * multiplier * percentFocal;
            focalPoint2[0] = cen[0] + axis[0, 0] * multiplier * percentFocal;
            focalPoint2[1] = cen[1] + axis[0, 1] * multiplier * percentFocal;



            double distance1 = Clustering.EuclideanDistance(point, focalPoint1, null);
            double distance2 = Clustering.EuclideanDistance(point, focalPoint2, null);
            percentDistance = 2 * width / (distance1 + distance2);
            percentDistance--;

            percentDistance = Math.Max(0.0, percentDistance);


            return percentDistance;
        }
        #endregion Clustering detects something wrong in the data

        #endregion Clustering based on Angle thresholds

        #region Random Data (for testing)
        /// <summary>
        /// Fills a numPoints × numDimensions array with values drawn uniformly from [mean[j],
        /// mean[j] + spread[j]); mean and spread must have at least numDimensions entries. A new
        /// Random is created on every call.
        /// </summary>
        public static double[][] GenerateRandomData(int numDimensions, int numPoints, double[] mean, double[] spread)
        {
            //** Initialize the double array container
            double[][] randomData = new double[numPoints][];
            for (int i = 0; i < numPoints; i++)
            {
                randomData[i] = new double[numDimensions];
            }
            Random random1 = new Random();
            for (int i = 0; i < numPoints; i++)
            {
                for (int j = 0; j < numDimensions; j++)
                {
                    double number = random1.NextDouble();
                    number = number * spread[j] + mean[j];
                    randomData[i][j] = number;
                }
            }

            return randomData;
        }
        #endregion

        #region Helper methods (Cartesian data extraction, ellipse features ...)
        /// <summary>
        /// Rows whose label equals clusterIdx, counted first so the array is sized exactly; the
        /// rows are shared with cluster.dataPoints, and no members gives an empty array.
        /// </summary>
        private static double[][] ExtractSingleClusterCartesianData(ClusterInfo cluster, int clusterIdx)
        {
            int size = 0;
            for (int i = 0; i < cluster.numPoints; i++)
            {
                if (cluster.pointLabels[i] == clusterIdx)
                {
                    size++;
                }
            }

            double[][] data = new double[size][];
            size = 0;
            for (int i = 0; i < cluster.numPoints; i++)
            {
                if (cluster.pointLabels[i] == clusterIdx)
                {
                    data[size] = cluster.dataPoints[i];
                    size++;
                }
            }

            return data;
        }
        
        /// <summary>
        /// Area and thinness of a cluster's one-sigma ellipse. A covariance with |determinant|
        /// below 1e-10 gives 0 for both. Otherwise area is the product of the semi-axis lengths
        /// (without the factor π) and thinness is (a − b)/(a + b). Example: covariance diag(4, 1)
        /// gives a = 2 and b = 1, so area 2 and thinness 1/3.
        /// </summary>
        private static void EllipseFeatures(double[][] data, ref double area, ref double thinness)
        {
            double[,] covariance = Clustering.CovarianceMatrix2x2(data);
            if (Math.Abs(covariance[0, 0] * covariance[1, 1] - covariance[1, 0] * covariance[0, 1]) < 1e-10)
            {
                area = 0;
                thinness = 0;
                return;
            }
            double[,] eigenVecs = Clustering.ComputeMajorMinorAxis(covariance);
 
            //** Area = (a * b), where a and b are ellipse major minor axis
            double majorAxis = eigenVecs[0, 0] * eigenVecs[0, 0] + eigenVecs[0, 1] * eigenVecs[0, 1];
            double minorAxis = eigenVecs[1, 0] * eigenVecs[1, 0] + eigenVecs[1, 1] * eigenVecs[1, 1];
            majorAxis = Math.Sqrt(majorAxis);
            minorAxis = Math.Sqrt(minorAxis);
            area = majorAxis * minorAxis;

            //** Thinness to indicate the eccentricity of the ellipse, 0 .. 1 (Circle has zero, skewed towards 1)
            thinness = (majorAxis - minorAxis) / (majorAxis + minorAxis);            
        }
        #endregion

        #region Cluster validity test
        /// <summary>
        /// Decides whether a labelled clustering is acceptable and writes the result to both
        /// cluster.valid and clusterCart.valid. cluster must hold polar points with the angle in
        /// column 0 of each center, and clusterCart the same points in Cartesian form in the same
        /// order. The checks are: no empty cluster, sorted center angles at least
        /// angleSeparationThreshold apart, and, for each pair of angle-neighbours, a t-test on
        /// member angles and a Hotelling test on scaled Cartesian points combined with gap and
        /// block rules. Returns the sum of the neighbours' Hotelling statistics.
        /// </summary>
        public static double ValidCluster(ClusterInfo cluster, ClusterInfo clusterCart, double angleSeparationThreshold)
        {
            bool VALID_CLUSTER = true; //** Initialize with Valid cluster

            double anyOverlap = 0.0;


            //** Each Cluster should have some members
            for (int i = 0; i < cluster.numSpecifiedClusters; i++)
            {
                int sizeThisCluster = 0;
                for (int j = 0; j < cluster.numPoints; j++)
                {
                    if (cluster.pointLabels[j] == i)
                    {
                        sizeThisCluster++;
                    }
                }
                // One empty cluster marks the result invalid but does not stop the later checks.
                if (sizeThisCluster < 1)
                {
                    VALID_CLUSTER = false;
                }
            }

            //** Each Cluster is OK if it is not bloated and is not of very small area                      
            double[] clusterArea = new double[cluster.numSpecifiedClusters];
            double[] clusterThinness = new double[cluster.numSpecifiedClusters];
            if (VALID_CLUSTER)
            {
                for (int i = 0; i < cluster.numSpecifiedClusters; i++)
                {
                    int sizeThisCluster = 0;
                    for (int j = 0; j < cluster.numPoints; j++)
                    {
                        if (cluster.pointLabels[j] == i)
                        {
                            sizeThisCluster++;
                        }
                    }

                    double[][] data = new double[sizeThisCluster][];
                    sizeThisCluster = 0;
                    for (int j = 0; j < cluster.numPoints; j++)
                    {
                        if (cluster.pointLabels[j] == i)
                        {
                            data[sizeThisCluster] = clusterCart.dataPoints[j];
                            sizeThisCluster++;
                        }
                    }

                    double area = 0.0;
                    double thinness = 0.0;
                    // Ellipse features need at least three points; smaller clusters keep area and
                    // thinness at 0.
                    if (sizeThisCluster > 2)
                    {
                        EllipseFeatures(data, ref area, ref thinness);
                    }
                    clusterArea[i] = area;
                    clusterThinness[i] = thinness;
                }
                
            }

            //** (MCA2) IF none of the clusters are within required angle separation, all of them must be the same! Invalid!
            //** (Fluorm IFC) Given the threshold angle, no two clusters must be within that threshold * 2.
            double[] PolarClusterCentersX = new double[cluster.numSpecifiedClusters];
            int[] sortedIndices = new int[cluster.numSpecifiedClusters];
            for (int i = 0; i < cluster.numSpecifiedClusters;i++)
            {
                PolarClusterCentersX[i] = cluster.clusterCenters[i][0];
                sortedIndices[i] = i;
            }
            // Sorts the center angles ascending and moves the cluster indices with them, so
            // PolarClusterCentersX[i] and sortedIndices[i] describe the same cluster.
            Array.Sort(PolarClusterCentersX, sortedIndices);
            for (int i = 0; i < cluster.numSpecifiedClusters - 1; i++)
            {
                double minAngle = angleSeparationThreshold;
                // Example with threshold 10: centers at 5, 12 and 60 fail, because 12 − 5 = 7.
                if (PolarClusterCentersX[i + 1] - PolarClusterCentersX[i] < minAngle)
                {
                    VALID_CLUSTER = false;
                }
            }



            //** In MCA, The clusters must be placed around the x-axis in polar coordinates (at 0, 45, 90 degrees with respect to X axis)
            //   The threhold can be increased to handle up-to 7 clusters - but we want to stick to three.  
            double[] thresholds = new double[3];
            thresholds[0] = 10.0;
            thresholds[1] = 45.0;
            thresholds[2] = 80.0;

            //** Performs Hotelling's T2 test
            double[,] covMat = Clustering.CovarianceMatrix2x2(clusterCart.dataPoints);
            
            for (int i = 0; i < cluster.numSpecifiedClusters - 1; i++)
            {
                int idx = sortedIndices[i];
                int nextIdx = sortedIndices[i + 1];
                int size = 0;
                int sizex = 0;
                for (int k = 0; k < cluster.numPoints; k++)
                {
                    if (cluster.pointLabels[k] == idx)
                    {
                        size++;
                    }
                    if (cluster.pointLabels[k] == nextIdx)
                    {
                        sizex++;
                    }
                }
                double[] data = new double[size];
                double[][] data1 = new double[size][];
                double[] datax = new double[sizex];
                double[][] data21 = new double[sizex][];
                int sizexx = 0;
                int sizexy = 0;
                for (int k = 0; k < cluster.numPoints; k++)
                {
                    if (cluster.pointLabels[k] == idx)
                    {
                        data1[sizexx] = new double[2];
                        data1[sizexx][0] = clusterCart.dataPoints[k][0] / (covMat[0, 0]);
                        data1[sizexx][1] = clusterCart.dataPoints[k][1] / (covMat[1, 1]);
                        data[sizexx++] = cluster.dataPoints[k][0];
                    }
                    if (cluster.pointLabels[k] == nextIdx)
                    {
                        data21[sizexy] = new double[2];
                        data21[sizexy][0] = clusterCart.dataPoints[k][0] / (covMat[0, 0]);
                        data21[sizexy][1] = clusterCart.dataPoints[k][1] / (covMat[1, 1]);
                        datax[sizexy++] = cluster.dataPoints[k][0];
                    }
                }
                bool isDifferent = true;
                // The t-test uses only the member angles, column 0 of the polar points, of the two
                // neighbouring clusters.
                double overl = StudentTtest(data, datax, ref isDifferent);         // Alpha = 0.05, 8/10 passed, 2/10 rejected
                bool isDifferentHotellings = true;
                double T2stat = HotellingT2test(data1, data21, ref isDifferentHotellings); // Alpha = 0.005, 8/10 passed, 2/10 typo rejected        
                // A side with fewer than two points makes HotellingT2test return -1, which is
                // added to the total as it is.
                anyOverlap += T2stat;

                System.Array.Sort(data);         
                System.Array.Sort(datax);
                bool isCluster2PointsWithinThresh = true;
                // After sorting, compares the lowest angle of the upper cluster with the highest
                // angle of the lower one; a gap below the threshold, or an overlap, which gives a
                // negative gap, clears the flag.
                if ((data.Length >= 1) && (datax.Length >= 1) && (datax[0] - data[data.Length - 1] < angleSeparationThreshold))
                {
                    isCluster2PointsWithinThresh = false;
                }
                if (!isCluster2PointsWithinThresh)
                {
                    // Positive statistics exclude the -1 returned for clusters too small to test.
                    if ((overl > 0 && isDifferent) || (T2stat > 0 && isDifferentHotellings))
                    {
                        // Allow Clustering even if CX and CY is 3 X angleSeparationThreshold degrees apart.
                        if (PolarClusterCentersX[i+1] - PolarClusterCentersX[i] < 3.0 * angleSeparationThreshold)  
                        {
                            VALID_CLUSTER = false;
                            continue;
                        }
                    }
                }

                //** If they are in the same threshold block, they must be different to be considered valid.
                int block0 = ClusterBasedOnAngles(PolarClusterCentersX[i], thresholds);
                int block1 = ClusterBasedOnAngles(PolarClusterCentersX[i+1], thresholds);
                if (block0 == block1)
                {
                    // Example with threshold 10: two centers in the same block closer than 13.5
                    // degrees are rejected when either test flag is set.
                    if ((isDifferentHotellings || isDifferent) && (PolarClusterCentersX[i+1] - PolarClusterCentersX[i] < 1.35 * angleSeparationThreshold))
                    {
                        VALID_CLUSTER = false;
                    }
                }
            }

            cluster.valid = VALID_CLUSTER;
            clusterCart.valid = VALID_CLUSTER;
            return anyOverlap;
        }
        


        #endregion Cluster validity test

        #region Confidences
        /// <summary>
        /// Writes a fuzzy-membership confidence for each point into cluster.callConfidence.
        /// Distances are Euclidean, with each axis weighted by the inverse of its whole-data
        /// variance; points labelled -1 or 3 get 2 instead. For the others, confidence = 1 / Σ_k
        /// (d_own / d_k)², clamped to [0, 1] and scaled to percent. Example: own 1 with others 2
        /// and 4 gives 1 + 0.25 + 0.0625 = 1.3125, so about 76.2. Labels must be below
        /// numSpecifiedClusters.
        /// </summary>
        public static void ComputeAutoCallConfidence(ClusterInfo cluster)
        {
            double[,] distLabel1 = new double[cluster.numPoints, cluster.numSpecifiedClusters];

            double[,] covMat = Clustering.CovarianceMatrix2x2(cluster.dataPoints);
            double[] weights = new double[2];
            // Weight based on Standard deviation
            weights[0] = (1.0 / (covMat[0, 0])); //** More weight for smaller covariances
            weights[1] = (1.0 / (covMat[1, 1])); //** More weight for smaller covariances

            //** Compute the distances between the points and the clusters
            for (int j = 0; j < cluster.numSpecifiedClusters; j++)
            {
                for (int i = 0; i < cluster.numPoints; i++)
                {
                    distLabel1[i, j] = EuclideanDistance(cluster.dataPoints[i], cluster.clusterCenters[j], weights);
                }
            }

            //** How far a point is from a cluster, specified on the exponent.
            double DE = 2.0;
            // Find the Fuzzy Membership for this cluster only if the metric is valid
            for (int i = 0; i < cluster.numPoints; i++)
            {
                if ((cluster.pointLabels[i] != -1) && (cluster.pointLabels[i] != 3))
                {
                    double thisDistance = distLabel1[i, cluster.pointLabels[i]];
                    double callConf = -1.0;
                    if (thisDistance < 0)
                    {
                        callConf = 1.0;
                    }
                    else
                    {
                        double sum = 0.0;
                        for (int k = 0; k < cluster.numSpecifiedClusters; k++)
                        {
                            //** If the both distances are 0, then the given point is built from the centroids, which are in local minima of the overall energy
                            //   and thus the corresponding exponent is (-1 * 2)
                            double exponent = 0.0;
                            if ((distLabel1[i, k] == 0.0) && (thisDistance == 0.0))
                            {
                                exponent = 1.0;
                            }
                            else if (distLabel1[i, k] > 0.0)
                            {
                                // A center at zero distance while the point's own distance is
                                // positive adds nothing to the sum. A point lying on its own
                                // center gets a sum of 1 from its own term and zeros from the
                                // others, and so 100.
                                exponent = thisDistance / distLabel1[i, k];
                            }
                            exponent = Math.Pow(exponent, DE);
                            sum += exponent;
                        }
                        callConf = 1.0 / sum;
                    }
                    callConf = Math.Min(1.0, callConf);
                    callConf = Math.Max(0.0, callConf);
                    cluster.callConfidence[i] = callConf * 100;
                }
                else
                {
                    cluster.callConfidence[i] = 2;
                }
            }
        }

        /// <summary>
        /// Nearest of three centers by squared distance between single-point polar forms, where the
        /// angle is in degrees and the radius is not weighted. XX gives Call10 and XY gives Call11;
        /// every other case, ties included, gives Call01. Example: a point on the first-channel
        /// axis with centers at angles 0, 45 and 90 and equal radii gives Call10.
        /// </summary>
        public static QuadrantCallTypes RecomputeAutoCalls(double x, double y, double[] centerXX, double[] centerXY, double[] centerYY, double[,] covXX, double[,] covXY, double[,] covYY)
        {
            double[] newPoint = new double[2] { x, y };
            double distanceX = Clustering.SquaredEuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerXX), null);
            double distanceY = Clustering.SquaredEuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerXY), null);
            double distance = Clustering.SquaredEuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerYY), null);
            QuadrantCallTypes callType = QuadrantCallTypes.Other;
            if ((distanceX < distanceY) && (distanceX < distance))
            {
                callType = QuadrantCallTypes.Call10;
            }
            else if ((distanceY < distanceX) && (distanceY < distance))
            {
                callType = QuadrantCallTypes.Call11;
            }
            else
            {
                callType = QuadrantCallTypes.Call01;
            }
            return callType;
        }

        /// <summary>
        /// Averages AverageFuzzyMembership over all points, but only points not labelled -1 or 3
        /// add to the sum, so outliers and NTCs pull the average down. Example: four points, three
        /// at 90, give 270/4 = 67.5.
        /// </summary>
        public static double AverageAutoCallConfidence(ClusterInfo cluster)
        {
            double sum = 0.0;
            for (int i = 0; i < cluster.numPoints; i++)
            {
                int labeli = cluster.pointLabels[i];
                if ((labeli != -1) && (labeli != 3)) // Deal with Outliers and the NTCs
                {
                    double dist = AverageFuzzyMembership(cluster.dataPoints[i], labeli, cluster.clusterCenters);
                    sum += dist;
                }
            }
            return sum / cluster.numPoints;
        }

        /// <summary>
        /// Membership of pt in cluster among all centers: 100 / Σ_k (d_own / d_k)² with unweighted
        /// Euclidean distances, clamped to [0, 100]; cluster must be a valid index into centers. A
        /// center at zero distance counts 1 if the own distance is also zero and 0 otherwise, and a
        /// zero sum gives 0.
        /// </summary>
        public static double AverageFuzzyMembership(double[] pt, int cluster, double[][] centers)
        {
            int numClusters = centers.GetLength(0);
            double distLabel = -1.0;

            ArrayList distances = new ArrayList();
            for (int i = 0; i < numClusters; i++)
            {
                double[] center = centers[i];
                double dist = EuclideanDistance(pt, center, null);
                distances.Add(dist);
            }

            distLabel = (double)distances[cluster];
            
            double callConf = 0.0;
            if (distLabel < 0.0)
            {
                return 0.0;
            }
            else
            {
                double DE = 2;
                double sum = 0.0;
                for (int k = 0; k < numClusters; k++)
                {
                    double exponent = 0.0;
                    if (((double)distances[k] == 0.0) && (distLabel == 0.0))
                    {
                        exponent = 1.0;
                    }
                    else if ((double)distances[k] > 0.0)
                    {
                        exponent = distLabel / (double)distances[k];
                    }
                    exponent = Math.Pow(exponent, DE);
                    sum += exponent;
                }

                if (sum > 0.0)
                {
                    callConf = 1.0 / sum;
                }
                else
                {
                    callConf = 0.0;
                }
                callConf = Math.Min(1.0, callConf);
                callConf = Math.Max(0.0, callConf);
                callConf *= 100.0;
            }
            return callConf;

        }

        /* 
         * Method = 1 Clusters close together have a lower amount of overlap, thus receive higher confidences
         * Method = 2 should not be used. Does not take into account the actual shape of the cluster, and clusters
         * close to one another that do not overlap, receive lower confidence values.
         */
        public static double AutoCallConfidenceBasedOnCenters(double x, double y, int cluster, double[] centerXX, double[] centerXY, double[] centerYY, double[,] covXX, double[,] covXY, double[,] covYY)
        {
            // Method 1 and 2 were selected to be averaged because they were the most representative
            double confPolar = CalculateConfidenceBasedOnCenters(x, y, cluster, centerXX, centerXY, centerYY, covXX, covXY, covYY, 1, 3.0);
            double confCart = CalculateConfidenceBasedOnCenters(x, y, cluster, centerXX, centerXY, centerYY, covXX, covXY, covYY, 2, 3.0);
            // Both inputs lie in [0, 100], so their equal-weight mean does too.
            return 0.5 * confPolar + 0.5 * confCart;
        }
        
        /// <summary>
        /// Variant that knows which of the three centers exist: none gives 0 and a single one gives
        /// 100. All three give the same result as the overload without flags, and two use the
        /// flagged helper, whose sum leaves out the missing center.
        /// </summary>
        public static double AutoCallConfidenceBasedOnCenters(double x, double y, int cluster, double[] centerXX, double[] centerXY, double[] centerYY, 
                double[,] covXX, double[,] covXY, double[,] covYY, bool validXX, bool validXY, bool validYY)
        {
            // Method 1 and 2 were selected to be averaged because they were the most representative
            
            int numValid = 0;
            if (validXX) { numValid++; }
            if (validXY) { numValid++; }
            if (validYY) { numValid++; }
            if (numValid == 0) { return 0.0; }
            if (numValid == 1) { return 100.0; }

            double result = 0.0;
            if (numValid == 3)
            {
                double confPolar = CalculateConfidenceBasedOnCenters(x, y, cluster, centerXX, centerXY, centerYY, covXX, covXY, covYY, 1, 3.0);
                double confCart = CalculateConfidenceBasedOnCenters(x, y, cluster, centerXX, centerXY, centerYY, covXX, covXY, covYY, 2, 3.0);
                result = 0.5 * confPolar + 0.5 * confCart;
            }
            else if (numValid == 2)
            {
                double confPolar = CalculateConfidenceBasedOnCenters(x, y, cluster, centerXX, centerXY, centerYY, covXX, covXY, covYY, 1, 3.0, validXX, validXY, validYY);
                double confCart = CalculateConfidenceBasedOnCenters(x, y, cluster, centerXX, centerXY, centerYY, covXX, covXY, covYY, 2, 3.0, validXX, validXY, validYY);
                result = 0.5 * confPolar + 0.5 * confCart; // Line here to produce Confidence when One cluster is missing
            }
            return result;           
        }

        /// <summary>
        /// Confidence that (x, y) belongs to center 0 (XX), 1 (XY) or 2 (YY), using distances
        /// chosen by method: 1 is polar Euclidean (single-point form, unweighted radius), 2 is
        /// Cartesian Euclidean, 3 is squared Mahalanobis with each center's inverted covariance.
        /// The result is 100 / Σ term, clamped to [0, 100]. Example with dpower 3: own 1 with
        /// others 2 and 2 gives 1 + 0.125 + 0.125 = 1.25, so 80. Any other cluster index leaves the
        /// own distance at -1 and returns 0.
        /// </summary>
        private static double CalculateConfidenceBasedOnCenters(double x, double y, int cluster, double[] centerXX, double[] centerXY, double[] centerYY, double[,] covXX, double[,] covXY, double[,] covYY,
                                  int method, double dpower)
        {
            double[] newPoint = new double[2] { x, y };
            double distanceX = 0.0;
            double distanceY = 0.0;
            double distance = 0.0;
            switch (method)
            {
                case 1: //** Euclidean Distance in POLAR space, based on distances to centers only
                    distanceX = EuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerXX), null);
                    distanceY = EuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerXY), null);
                    distance = EuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerYY), null);
                    break;
                case 2: //** Euclidean Distance in CARTESIAN space, based on distances to centers only
                    distanceX = EuclideanDistance(newPoint, centerXX, null);
                    distanceY = EuclideanDistance(newPoint, centerXY, null);
                    distance = EuclideanDistance(newPoint, centerYY, null);
                    break;
                case 3: //** Mahalanobis Distance in CARTESIAN space, based on distances to centers, also takes cluster shape into account
                    distanceX = SquaredMahalanobisDistance(newPoint, centerXX, InverseMatrix2x2(covXX));
                    distanceY = SquaredMahalanobisDistance(newPoint, centerXY, InverseMatrix2x2(covXY));
                    distance = SquaredMahalanobisDistance(newPoint, centerYY, InverseMatrix2x2(covYY));
                    break;
            }
            double thisDistance = -1.0;
            if (cluster == 0) { thisDistance = distanceX; }
            else if (cluster == 1) { thisDistance = distanceY; }
            else if (cluster == 2) { thisDistance = distance; }


            double callConf = 0.0;
            // Only method 3 can give a negative own distance, when that center's covariance cannot
            // be inverted; the confidence is then 0.
            if (thisDistance < 0.0)
            {
                return 0.0;
            }
            else
            {
                double DE = dpower;  // Instead of computing this all the time, it's only used for DE=3 (Coarse), 2 (Medium), and 1.5 (Fine) sensitivities
                double sumX = 0.0;
                // Each term is (own/d)^DE for a positive d. It is 1 when both distances are zero,
                // 0 for a negative (uninvertible) distance, and 1e11 when the point sits exactly
                // on another center, which drives the confidence to nearly 0. A point on its own
                // center gets 1 + 0 + 0, so 100.
                if (distanceX > 0.0)
                {
                    sumX = Math.Pow(thisDistance / distanceX, DE);
                }
                else if ((distanceX == 0.0) && (thisDistance == 0.0))
                {
                    sumX = 1.0;
                }
                else if ((distanceX == 0.0) && (cluster != 0))
                {
                    sumX = 100000000000.0;
                }

                double sumY = 0.0;
                if (distanceY > 0.0)
                {
                    sumY = Math.Pow(thisDistance / distanceY, DE);
                }
                else if ((distanceY == 0.0) && (thisDistance == 0.0))
                {
                    sumY = 1.0;
                }
                else if ((distanceY == 0.0) && (cluster != 1))
                {
                    sumY = 100000000000.0;
                }

                double sumXY = 0.0;
                if (distance > 0.0)
                {
                    sumXY = Math.Pow(thisDistance / distance, DE);
                }
                else if ((distance == 0.0) && (thisDistance == 0.0))
                {
                    sumXY = 1.0;
                }
                else if ((distance == 0.0) && (cluster != 2))
                {
                    sumXY = 100000000000.0;
                }
                double sum = sumX + sumY + sumXY;
                callConf = 1.0 / sum;

                callConf = Math.Min(1.0, callConf);
                callConf = Math.Max(0.0, callConf);
                callConf *= 100.0;

            }
            return callConf;
        }

        /// <summary>
        /// Same scoring with invalid centers excluded: their distances stay 0 and their terms are
        /// skipped in the sum. Example with validYY false and dpower 3: own 1 (XX) and XY at 2 give
        /// 1 + 0.125 = 1.125, so about 88.9.
        /// </summary>
        private static double CalculateConfidenceBasedOnCenters(double x, double y, int cluster, double[] centerXX, double[] centerXY, double[] centerYY, double[,] covXX, double[,] covXY, double[,] covYY,
                          int method, double dpower, bool validXX, bool validXY, bool validYY)
        {
            double[] newPoint = new double[2] { x, y };
            double distanceX = 0.0;
            double distanceY = 0.0;
            double distance = 0.0;
            switch (method)
            {
                case 1: //** Euclidean Distance in POLAR space, based on distances to centers only
                    if (validXX) 
                    {   
                        distanceX = EuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerXX), null);
                    }
                    if (validXY) 
                    {
                        distanceY = EuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerXY), null);
                    }
                    if (validYY) 
                    {
                        distance = EuclideanDistance(ConvertToPolarCoordinates(newPoint), ConvertToPolarCoordinates(centerYY), null);
                    }
                    break;
                case 2: //** Euclidean Distance in CARTESIAN space, based on distances to centers only
                    if (validXX) 
                    {
                        distanceX = EuclideanDistance(newPoint, centerXX, null);
                    }
                    if (validXY) 
                    {
                        distanceY = EuclideanDistance(newPoint, centerXY, null);
                    }
                    if (validYY) 
                    {
                        distance = EuclideanDistance(newPoint, centerYY, null);
                    }
                    break;
                case 3: //** Mahalanobis Distance in CARTESIAN space, based on distances to centers, also takes cluster shape into account
                    if (validXX) 
                    {
                        distanceX = SquaredMahalanobisDistance(newPoint, centerXX, InverseMatrix2x2(covXX));
                    }
                    if (validXY) 
                    {
                        distanceY = SquaredMahalanobisDistance(newPoint, centerXY, InverseMatrix2x2(covXY));
                    }
                    if (validYY) 
                    {
                        distance = SquaredMahalanobisDistance(newPoint, centerYY, InverseMatrix2x2(covYY));
                    }
                    break;
            }
            double thisDistance = -1.0;
            if (cluster == 0) { thisDistance = distanceX; }
            else if (cluster == 1) { thisDistance = distanceY; }
            else if (cluster == 2) { thisDistance = distance; }


            double callConf = 0.0;
            if (thisDistance < 0.0)
            {
                return 0.0;
            }
            else
            {
                double DE = dpower;  // Instead of computing this all the time, it's only used for DE=3 (Coarse), 2 (Medium), and 1.5 (Fine) sensitivities
                double sumX = 0.0;
                if (validXX)
                {
                    if (distanceX > 0.0)
                    {
                        sumX = Math.Pow(thisDistance / distanceX, DE);
                    }
                    else if ((distanceX == 0.0) && (thisDistance == 0.0))
                    {
                        sumX = 1.0;
                    }
                    else if ((distanceX == 0.0) && (cluster != 0))
                    {
                     sumX = 100000000000.0;
                    }
                }

                double sumY = 0.0;
                if (validXY)
                {
                    if (distanceY > 0.0)
                    {
                        sumY = Math.Pow(thisDistance / distanceY, DE);
                    }
                    else if ((distanceY == 0.0) && (thisDistance == 0.0))
                    {
                        sumY = 1.0;
                    }
                    else if ((distanceY == 0.0) && (cluster != 1))
                    {
                        sumY = 100000000000.0;
                    }
                }

                double sumXY = 0.0;
                if (validYY)
                {
                    if (distance > 0.0)
                    {
                        sumXY = Math.Pow(thisDistance / distance, DE);
                    }
                    else if ((distance == 0.0) && (thisDistance == 0.0))
                    {
                        sumXY = 1.0;
                    }
                    else if ((distance == 0.0) && (cluster != 2))
                    {
                        sumXY = 100000000000.0;
                    }
                }
                double sum = sumX + sumY + sumXY;
                callConf = 1.0 / sum;

                callConf = Math.Min(1.0, callConf);
                callConf = Math.Max(0.0, callConf);
                callConf *= 100.0;

            }
            return callConf;
        }


        #endregion Confidences

        #region Auto call using angle based results or using 2D PDF under gaussian distributions
        /// <summary>
        /// Returns the first coordinate of each of the first numSpecifiedClusters centers, which is
        /// the angle when the centers are polar, sorted ascending. Example: 80, 5 and 45 give 5,
        /// 45, 80.
        /// </summary>
        public static double[] AllelicAngleBasedThresholds(ClusterInfo cluster)
        {
            int k = cluster.numSpecifiedClusters;
            double[] foundRho = new double[k];
            for (int i = 0; i < k; i++)
            {
                foundRho[i] = cluster.clusterCenters[i][0];
            }
            int[] indices = new int[k]; ;
            for (int i = 0; i < k; i++)
            {
                indices[i] = i;
            }
            System.Array.Sort(foundRho, indices);
            return foundRho;
        }

        /// <summary>
        /// Returns true when R[0] is more than 8 times the fourth root of Σ (R − mean)⁴ / (N − 1)
        /// and also more than gap/3. R[0] is the first element as passed, not the smallest, unless
        /// the caller sorted R. Fewer than two values give false. Example: R = 10, 10 has zero
        /// spread, so it passes whenever gap is below 30.
        /// </summary>
        public static bool VarianceTestForClusterCloseToNTC(double[] R, double gap)
        {
            bool isNTC = false;                                        
            double N = R.Length;                                        
            if (N < 2)
            {
                return isNTC;
            }
            double sum_of_squares = 0;
            double sum = 0;
            for (int j = 0; j < N; j++)
            {
                sum_of_squares += R[j] * R[j];
                sum += R[j];
            }
            var mean = sum / N;

            var variance = (sum_of_squares - mean * mean * N) / (N - 1);

            double quad_sum = 0;
            for (int j = 0; j < N; j++)
            {
                quad_sum += Math.Pow(R[j] - mean, 4);
            }
            var kurtosis = Math.Pow(quad_sum / (N - 1), 0.25);
            
            var r = R[0];    // First minima

            if (r > 8 * kurtosis && r > gap / 3)
            {
                isNTC = true;
            }

            return isNTC;
        }

        /// <summary>
        /// Two-sample t statistic: |mean difference| divided by the square root of the pooled
        /// variance (divisor N1 + N2 − 1) times (1/N1 + 1/N2). The statistic is compared with a
        /// table entry chosen by degrees of freedom and multiplied by 1.5, and significant is set
        /// true when it is below that value. Fewer than two values on either side returns -1 and
        /// leaves significant unchanged. Example: 1, 3 against 5, 7 gives pooled 4/3 and r ≈ 3.46,
        /// compared with entry 1.
        /// </summary>
        private static double StudentTtest(double[] R, double[] RRef, ref bool significant)
        {
            double N1 = R.Length;
            double N2 = RRef.Length;
            if ((N1 < 2) || (N2 < 2))
            {
                return -1;
            }
            double sum_of_squares = 0;
            double sum = 0;
            for (int j = 0; j < N1; j++)
            {
                sum_of_squares += R[j] * R[j];
                sum += R[j];
            }
            var mean1 = sum / N1;
            var sigmaSq1 = (sum_of_squares - mean1 * mean1 * N1) / (N1 - 1);

            sum_of_squares = 0;
            sum = 0;
            for (int j = 0; j < N2; j++)
            {
                sum_of_squares += RRef[j] * RRef[j];
                sum += RRef[j];
            }
            var mean2 = sum / N2;
            var sigmaSq2 = (sum_of_squares - mean2 * mean2 * N2) / (N2 - 1);

            var defVar = ((N1 - 1) * sigmaSq1 + (N2 - 1) * sigmaSq2) / (N1 + N2 - 1) * (1 / N1 + 1 / N2);
            defVar = Math.Sqrt(defVar);
            var r = Math.Abs(mean1 - mean2) / defVar;
            double[] referenceTvalues95percent = {636,31,13,8.6,6.8,5.9,5.4,5.0,4.8,4.6,4.43,4.32,4.0,3.0}; 
            double changeIn3Sigma = 1.5;
            int degreesOfFreedom = (int)(N1 + N2 - 2);
            double compareValue;
            // Degrees of freedom start at 2 because each side has at least two values. Entries 1
            // to 10 are used by count, counts from 12 to 24 share entry 11, and larger counts
            // share entry 12.
            if (degreesOfFreedom <= 11)
            {
                compareValue = referenceTvalues95percent[degreesOfFreedom - 1] * changeIn3Sigma;
            }
            else if (degreesOfFreedom < 25)
            {
                compareValue = referenceTvalues95percent[11] * changeIn3Sigma;
            }
            else
            {
                compareValue = referenceTvalues95percent[12] * changeIn3Sigma;
            }
            if (r < compareValue)
            {
                significant = true; // Using T statistic with alpha = 0.05
            }
            else
            {
                significant = false;
            }
            return r;
        }

        //** Practically the same as StudentTtest. But works in 2-dimensions
        private static double HotellingT2test(double[][] R, double[][] RRef, ref bool significant)
        {
            // Two-sample Hotelling-type statistic on 2-D points: the per-sample population
            // covariances are added and divided by N1 + N2 − 2, inverted, and used in a quadratic
            // form of the mean difference. That form is scaled by N1·N2/(N1 + N2) and by (N1 + N2
            // − 3)/((N1 + N2 − 2)·2). significant is set true when the result is below the table
            // entry. A singular pooled covariance inverts to zeros, so T2 is 0 and significant is
            // true. Fewer than two points on either side returns -1.
            double N1 = R.Length;
            double N2 = RRef.Length;
            if ((N1 < 2) || (N2 < 2))
            {
                return -1;
            }
            double sum1x = 0;
            double sum1y = 0;
            double sum2x = 0;
            double sum2y = 0;
            for (int j = 0; j < N1; j++)
            {
                sum1x += R[j][0];
                sum1y += R[j][1];
            }

            for (int j = 0; j < N2; j++)
            {
                sum2x += RRef[j][0];
                sum2y += RRef[j][1];
            }

            var mean1x = sum1x / (N1);
            var mean1y = sum1y / (N1);
            var mean2x = sum2x / (N2);
            var mean2y = sum2y / (N2);

            var diffX = mean1x - mean2x;
            var diffY = mean1y - mean2y;

            double[,] CovM1 = Clustering.CovarianceMatrix2x2(R);
            double[,] CovM2 = Clustering.CovarianceMatrix2x2(RRef);

            double[,] pooledCov = new double[2, 2];
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    pooledCov[i, j] = CovM1[i, j] + CovM2[i, j];
                    pooledCov[i, j] /= (N1 + N2 - 2);
                }
            }

            double[,] pooledCovInverse = Clustering.InverseMatrix2x2(pooledCov);
            double tempx = diffX * pooledCovInverse[0, 0] + diffY * pooledCovInverse[1, 0];
            double tempy = diffX * pooledCovInverse[0, 1] + diffY * pooledCovInverse[1, 1];
            double mult = tempx * diffX + tempy * diffY;

            mult = (N1 * N2) / (N1 + N2) * mult;

            var n = 2;
            var T2 = mult * (N1 + N2 - n - 1) / ((N1 + N2 - 2) * n);

            double[] referenceF2values95percent = { 5000, 100, 30, 18, 14, 9.5, 8.6, 8.0, 7.5, 7.2, 6.9, 6.0, 5.0 };
            // With at least two points per side this is at least 1, so index degreesOfFreedom − 1
            // is never negative.
            int degreesOfFreedom = (int)(N1 + N2 - 1 - n);
            double compareValue;
            double default_multiplier = 1.0;
            if (degreesOfFreedom <= 11)
            {
                compareValue = referenceF2values95percent[degreesOfFreedom - 1] * default_multiplier;
            }
            else if (degreesOfFreedom < 25)
            {
                compareValue = referenceF2values95percent[11] * default_multiplier;
            }
            else
            {
                compareValue = referenceF2values95percent[12] * default_multiplier;
            }
            if (T2 < compareValue)
            {
                significant = true; // Using T statistic with alpha = 0.05
            }
            else
            {
                significant = false;
            }
            return T2;
        }

        /// <summary>
        /// Scores the angle against three anchors: d0 grows below the middle anchor, d2 grows above
        /// it, and d1 peaks at it. The index of the largest score is returned, with ties going to
        /// the lower index. Example with anchors 10/45/80: 20 gives d0 ≈ 0.71 and so 0, 40 gives d1
        /// ≈ 0.86 and so 1, and 70 gives d2 ≈ 0.71 and so 2. The boundary between 0 and 1 lies
        /// halfway between the first two anchors.
        /// </summary>
        private static int ClusterBasedOnAngles(double angle, double[] thresholds)
        {
            // Determine the biggest block of assignment
            double d0 = (thresholds[1] - angle) / (thresholds[1] - thresholds[0]);
            double d1;
            if (angle < thresholds[1])
            {
                d1 = 1 - (thresholds[1] - angle) / (thresholds[1] - thresholds[0]);
            }
            else
            {
                d1 = 1 - (angle - thresholds[1]) / (thresholds[2] - thresholds[1]);
            }
            double d2 = (angle - thresholds[1]) / (thresholds[2] - thresholds[1]);
            int categorization;
            double dmax = Math.Max(d0, Math.Max(d1, d2)); // Can be costomized or parameterized
            if (d0 == dmax)
            {
                categorization = 0;
            }
            else if (d1 == dmax)
            {
                categorization = 1;
            }
            else
            {
                categorization = 2;
            }

            return categorization;
        }

        //** This assignment is in order of CX, then CY then CXY, so we dont' need to sort.
        public static QuadrantCallTypes[] AllelicDatabaseCenterMatching(int numDBcenters, int numFoundClusters, double[][] centersDB, double[][] centersFound, 
                                                    QuadrantCallTypes[] callsDB, QuadrantCallTypes[] callsFound)
        {
            //** Call each cluster by nearest allele call.
            QuadrantCallTypes[] calls = new QuadrantCallTypes[numFoundClusters];
            // Starts from the found calls. When database centers exist, each found center takes
            // the call of its nearest database center by unweighted Euclidean distance, so two
            // found clusters can end up with the same call. Index -1, which keeps the found call,
            // occurs only when every distance is at least 1e49 or NaN.
            for (int j = 0; j < numFoundClusters; j++)
            {
                calls[j] = callsFound[j];
            }
            if (numDBcenters == 0)
            {
                return calls;
            }
            for (int j = 0; j < numFoundClusters; j++)
            {
                double distanceSmaller = 1e49;
                int foundIdx = -1;
                for (int c = 0; c < numDBcenters; c++)
                {
                    double dist = EuclideanDistance(centersFound[j], centersDB[c], null);
                    if (dist < distanceSmaller)
                    {
                        distanceSmaller = dist;
                        foundIdx = c;
                    }
                }
                if (foundIdx != -1)
                {
                    calls[j] = callsDB[foundIdx];
                }
                else
                {
                    calls[j] = callsFound[j];
                }
            }

            return calls;
        }

        /// <summary>
        /// Names clusters by the order of their center angles. Three clusters are named Call10,
        /// Call11 and Call01 from the lowest angle up. Two are each classified by
        /// ClusterBasedOnAngles, and a shared block is resolved so they differ. One is classified
        /// alone. Any other count leaves every entry at the enum's zero value, Call10. numClusters
        /// is read and never changed.
        /// </summary>
        public static QuadrantCallTypes[] AllelicAngleBasedHeuristic(double[][] centers, ref int numClusters, double[] thresholds)
        {
            QuadrantCallTypes[] calls = new QuadrantCallTypes[numClusters];
            //** Based on Angle, call them 10, 11 and 01 etc. The result is valid
            double[] foundRho = new double[numClusters];
            for (int i = 0; i < numClusters; i++)
            {
                foundRho[i] = centers[i][0];
            }
            int[] indices = new int[numClusters];
            for (int i = 0; i < numClusters; i++)
            {
                indices[i] = i;
            }
            System.Array.Sort(foundRho, indices);
            QuadrantCallTypes[] unik = new QuadrantCallTypes[3] { QuadrantCallTypes.Call10, QuadrantCallTypes.Call11, QuadrantCallTypes.Call01 };
            switch (numClusters)
            {
                case 3:
                    {
                        int categorization0 = 0;
                        int categorization1 = 1;
                        int categorization2 = 2;
                        calls[indices[0]] = unik[categorization0];
                        calls[indices[1]] = unik[categorization1];
                        calls[indices[2]] = unik[categorization2];
                    }
                    break;
                case 2:
                    {
                        int categorization0 = ClusterBasedOnAngles(foundRho[0], thresholds);
                        int categorization1 = ClusterBasedOnAngles(foundRho[1], thresholds);
                        // Resolving a shared block: both 0 moves the upper one to Call11. Both 2
                        // moves the lower one to 1 and then applies the rule for both 1: if the
                        // lower angle is strictly closer to 45 the upper gets 2, otherwise the
                        // lower gets 0. Example: both 2 at 60 and 75 gives Call11 and Call01; both
                        // 1 at 40 and 50 ties on distance, so they become Call10 and Call11.
                        if (categorization0 == categorization1)
                        {
                            if (categorization0 == 0)
                            {
                                categorization1 = 1;
                            }
                            if (categorization0 == 2)
                            {
                                categorization0 = 1;
                            }
                            if (categorization0 == 1) // Impossible to happen generally. Only case for coarse sensitivity
                            {
                                if (Math.Abs(foundRho[0] - 45) < Math.Abs(foundRho[1] - 45))
                                {
                                    categorization1 = 2;
                                }
                                else
                                {
                                    categorization0 = 0;
                                }
                            }
                        }
                        calls[indices[0]] = unik[categorization0];
                        calls[indices[1]] = unik[categorization1];
                    }
                    break;
                case 1:
                    {
                        int categorization0 = ClusterBasedOnAngles(foundRho[0], thresholds);
                        calls[indices[0]] = unik[categorization0];
                    }
                    break;
            }

            return calls;

        }
        #endregion Auto call using angle based results or using 2D PDF under gaussian distributions

    }
}

/*
 * Groups data points into a fixed number of clusters by running k-means many times and keeping the
 * best run, writing labels and centers back into the shared ClusterInfo object. RunSeveralTimes
 * first labels the points that must stay out of clustering (3 for a low-radius group or an
 * out-of-range first coordinate, -1 for isolated points). On each pass it restores those labels,
 * seeds centers either at random well-separated points or by jittering predefined centers, and
 * calls Run, which alternates ComputeNewClusterLabels and ComputeNewCentroids until labels stop
 * changing. Each pass is scored with AverageAutoCallConfidence and ComputeWithinScatterPerPair,
 * averaged over the stored and ConvertToCartesian forms, and the best labels and centers are
 * restored at the end. Per-cluster distance outliers are then marked -1, and points nearer the
 * origin than to any center are relabelled 3. Cluster must be set before any other call, and
 * SetClusterCenters, when used, must come before RunSeveralTimes.
 */
namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    using System;
    using System.Linq;
    using ClusteringCodes = Pelmemex.VelnoRia.Common.ImagingProcessing;

    /// <summary>
    /// K-means clustering algorithm.
    /// </summary>
    public class kMeansClusteringAlgo
    {
        /// <summary>
        /// Seeded with a fixed value, so each new instance draws the same sequence. It is shared by
        /// all seeding and jitter methods, so the draws of one pass depend on how many values
        /// earlier passes used.
        /// </summary>
        private Random myRdn = new Random(10);
        /// <summary>
        /// Set by SetClusterCenters; when true, RunSeveralTimes jitters the stored centers on each
        /// pass instead of picking random seed points.
        /// </summary>
        private bool usePreDefinedCenters;
        /// <summary>
        /// Upper bound on label/centroid rounds in Run; zero or a negative value makes Run do no
        /// rounds at all.
        /// </summary>
        private int numOfIterations;
        /// <summary>
        /// Every method reads and writes this object's labels and centers in place, so it must be
        /// set before any other call.
        /// </summary>
        private ClusterInfo cluster;
        /// <summary>
        /// A new two-element array holds (0, 0), the origin that ConstrainedCenterGrouping measures
        /// each point against.
        /// </summary>
        private double[] constrainedClusterCenter = new double[2];
        public kMeansClusteringAlgo()
        {
            this.cluster = null;
            this.numOfIterations = 32;
            this.usePreDefinedCenters = false;
        }

        /// <summary>
        /// Gets the cluster information.
        /// </summary>
        public ClusterInfo Cluster
        {
            get
            {
                return this.cluster;
            }

            // Replacing the object does not reset usePreDefinedCenters; call SetClusterCenters
            // again if the new data needs different centers.
            set 
            {
                this.cluster = value;
            }
        }

        /// <summary>
        /// Gets/sets the maximum number of iterations used in the k means clustering algorithm.
        /// </summary>
        public int NumberOfIterations 
        {
            get 
            { 
                return this.numOfIterations; 
            }

            set 
            {
                this.numOfIterations = value;
            }
        }

        /// <summary>
        /// Set the preddefined clusters.
        /// </summary>
        /// <param name="predefinedClusters">Predefined clusters.</param>
        public void SetClusterCenters(double[][] predefinedClusters)
        {
            // Copies numDimensions values from each of the first numSpecifiedClusters rows into
            // the existing center arrays, so Cluster must already be set and every row must be at
            // least that long. RunSeveralTimes takes these values once as the base that it jitters
            // on every pass.
            if (predefinedClusters != null)
            {
                for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                {
                    Array.Copy(predefinedClusters[i], this.cluster.clusterCenters[i], this.cluster.numDimensions);
                }       

                this.usePreDefinedCenters = true;
            }
            else
            {
                // A null argument switches back to random seeding but leaves the current center
                // values as they are.
                this.usePreDefinedCenters = false;
            }
        }

        /// <summary>
        /// Run the clustering step several times (number of passes are decided automatically)
        /// </summary>
        /// <param name="numMinPasses">Run at least this many passes</param>
        /// <param name="checkRadialOutlier">Check if there are radial oulitiers.</param>
        public void RunSeveralTimes(int numMinPasses, bool checkRadialOutlier = false)
        {
            // Needs Cluster with pointLabels, dataPoints and clusterCenters sized to numPoints and
            // numSpecifiedClusters. All labels are overwritten below, so labels from before the
            // call are lost.
            int[] bestLabels = new int[this.cluster.numPoints];
            double[][] bestClusterCenters = new double[this.cluster.numSpecifiedClusters][];
            double[][] centersPerturb = new double[this.cluster.numSpecifiedClusters][];

            for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
            {
                bestClusterCenters[i] = new double[this.cluster.numDimensions];
                centersPerturb[i] = new double[this.cluster.numDimensions];
            }

            // Start values: the first pass is accepted when its confidence is above -1 and not
            // exactly 0, and its scatter is below 1e+49.
            double smallestWithinScatter = 1e+49;
            double mostConfidence = 0;
            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                // Every point starts as cluster 0, so only the 3 and -1 marks set below make a
                // label differ, and Run starts from a defined label set.
                this.cluster.pointLabels[i] = 0;
            }

            // First, figure out points which are too close to the origin and can't be from
            // another well. These points shouldn't affect the clustering
            Tuple<double[], int[]> radiusArrays = MarkPointsWhichAreTooCloseToOriginRadiusClustering();
            // Log radii in ascending order; sortedIndices at the same position gives the point
            // each entry came from.
            double[] sortedRadiusArray = radiusArrays.Item1;
            int[] sortedIndices = radiusArrays.Item2;

            bool[] radiusOutlierCandidates = null;
            // The radial test only narrows the nearest-neighbour test. With it, a point needs both
            // flags to be dropped; without it (null), the nearest-neighbour test alone decides.
            if (checkRadialOutlier)
            {
                radiusOutlierCandidates = RadiusOutlierCandidates(sortedRadiusArray, sortedIndices);
            }

            // Remove points which are too close to another point or which are scattered too far
            MarkOutliersToDiscardFromClustering(radiusOutlierCandidates);           

            // Save off clustering where all markings which have to do with checking for outlier
            // and points too close to origin and removal of those points from doing clustering
            // are included so they don't need to be recomputed for each pass.
            int[] saveClusterPointlabels = new int[this.cluster.numPoints];
            // Each pass restores these labels, so the 3 and -1 marks survive every Run and only
            // usable points receive cluster labels.
            Array.Copy(this.cluster.pointLabels, saveClusterPointlabels, this.cluster.numPoints);

            // Count how many points are usable for clustering
            int numPointsForClustering = 0;
            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                if ((this.cluster.pointLabels[i] != -1) && (this.cluster.pointLabels[i] != 3))
                {
                    numPointsForClustering++;
                }
            }

            // The distance at 30% of the sorted pairwise list of usable points. Seed sets with any
            // two centers closer than this are rejected by InitializeClusterCentersHeuristically.
            double clusterRadiusThreshold = GetKthDistance(0.3);

            bool performClustering = true;

            // The heuristic seeding keeps drawing until it finds enough unused points, so it must
            // not run with fewer usable points than clusters. In that case no pass runs and the
            // fallback saved below is the result.
            if (numPointsForClustering < this.cluster.numSpecifiedClusters)
            {
                // Since we need at least this many points to perform clustering. Don't perform clustering
                performClustering = false;
            }

            // Save off the labels from previous clustering, regardless of whether if 
            // it was good or bad.
            Array.Copy(this.cluster.pointLabels, bestLabels, this.cluster.numPoints);
            // Fallback result when no pass is accepted: the current labels (0, 3 or -1) and the
            // centers as they stand before any pass.
            for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
            {
                Array.Copy(this.cluster.clusterCenters[i], bestClusterCenters[i], this.cluster.numDimensions);
            }

            for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
            {
                // Base copy of the centers (the predefined ones when SetClusterCenters was used),
                // so every pass jitters the same base rather than the previous pass's result.
                Array.Copy(this.cluster.clusterCenters[i], centersPerturb[i], this.cluster.numDimensions);
            }
            
            int numPasses = GuesstimateNumberOfNeededPasses(numMinPasses, this.cluster.numPoints);

            for (int numPass = 0; performClustering && numPass < numPasses; numPass++)
            {
                // Restores the 3 and -1 marks and resets usable points to 0, so no pass depends on
                // the labels of an earlier one.
                Array.Copy(saveClusterPointlabels, this.cluster.pointLabels, this.cluster.numPoints);
                if (!this.usePreDefinedCenters)
                {
                    InitializeClusterCentersHeuristically(clusterRadiusThreshold);
                }
                else
                {
                    // The base centers are restored before jittering, so each pass's offset is
                    // drawn fresh around the same starting point.
                    for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                    {
                        Array.Copy(centersPerturb[i], this.cluster.clusterCenters[i], this.cluster.numDimensions);
                    }                  

                    PerturbPredefinedClusterCenters();
                }
      
               
                Run();
                // Confidence is scored on both the stored coordinates and the ConvertToCartesian
                // form, weighted equally.
                double averageAutoCallConfidence = (0.5 * ClusteringCodes.Clustering.AverageAutoCallConfidence(this.cluster)) + (0.5 * ClusteringCodes.Clustering.AverageAutoCallConfidence(this.cluster.ConvertToCartesian()));
                double clusterThresholdOverlap = ClusteringCodes.Clustering.ClusterOverlapAmount(this.cluster.ConvertToCartesian());

                // This next if statement checks if the average auto call confidence improves by over a certain amount.
                if (averageAutoCallConfidence > (mostConfidence - 1) && mostConfidence - averageAutoCallConfidence != 0)
                {
                    // Reached only when the new confidence is above the best so far minus 1 and
                    // differs from it, so a less confident pass can still win on smaller scatter.
                    // Worked example: with best scatter 10 and confidence 0.8, a pass with scatter
                    // 10.4 and confidence 0.85 is within 5% (10.4 < 10.5) and more confident, so
                    // it is kept. A pass with scatter 10.6 and confidence 0.9 is rejected.
                    double withinScatter = (0.5 * ClusteringCodes.Clustering.ComputeWithinScatterPerPair(this.cluster.ConvertToCartesian())) + (0.5 * ClusteringCodes.Clustering.ComputeWithinScatterPerPair(this.cluster));

                    // Tolerance for within scatter when the auto call confidence is better.
                    bool insideToleranceRange = (withinScatter < (1.05 * smallestWithinScatter));

                    // Else less spread out but auto call confidence is better 
                    if ((withinScatter < smallestWithinScatter) || ((averageAutoCallConfidence > mostConfidence) && insideToleranceRange))
                    {

                        // Copy the labels
                        Array.Copy(this.cluster.pointLabels, bestLabels, this.cluster.numPoints);

                        // Copy the cluster center locations.
                        for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                        {
                            Array.Copy(this.cluster.clusterCenters[i], bestClusterCenters[i], this.cluster.numDimensions);
                        }

                        // The accepted pass becomes the bar for later passes, including the 5%
                        // scatter tolerance.
                        smallestWithinScatter = withinScatter;
                        mostConfidence = averageAutoCallConfidence;
                    }
                }
            }

            // Save best answer
            Array.Copy(bestLabels, this.cluster.pointLabels, this.cluster.numPoints);

            // Copy the cluster center locations.
            for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
            {
                // The best labels and centers replace whatever the last pass left. MarkOutliers
                // must follow this restore because it measures distances to these centers.
                // ConstrainedCenterGrouping runs last, so its 3 labels can override -1 marks.
                Array.Copy(bestClusterCenters[i], this.cluster.clusterCenters[i], this.cluster.numDimensions);
            }

            // Mark additional outliers 
            MarkOutliers();

            // Now group points which belong to center
            ConstrainedCenterGrouping();
        }

        /// <summary>
        /// Worked examples: 3000 points gives (62 + 1) * 16 = 1008, capped to 1000. 47 points gives
        /// 16, and numMinPasses = 50 would raise that to 50. numMinPasses is applied after the cap,
        /// so the result can exceed 1000.
        /// </summary>
        private int GuesstimateNumberOfNeededPasses(int numMinPasses, int numPoints)
        {
            // Use having at least 48 points in each cluster to be stable.
            int rougAppropriateNumPointsInCluster = 48;

            // Default value starts at (the number of points) / 48 + 1, with a further factor of 16. Eg. if there are 960
            // points, 336 (21 * 16) runs will be made. We do not however, do more than 1000.
            int numPasses = ((numPoints / rougAppropriateNumPointsInCluster) + 1) * 16;
            numPasses = Math.Min(numPasses, 1000);

            // Use these many minimum passes as indicated in the external setting. If this is say 6, we run at least 6 passes irrespective
            // of numpoints. 
            numPasses = Math.Max(numMinPasses, numPasses);

            return numPasses;
        }

        // Find the distance at fraction k of all sorted pairwise distances. Used for checking separation between clusters
        private double GetKthDistance(double k)
        {
            // Find distances between all usable points
            double[] distances = new double[this.cluster.numPoints * this.cluster.numPoints];
            // Self-pairs are included and every other pair appears twice, so n usable points give
            // n*n entries with at least n zeros. For n = 10 and k = 0.3, the result is the square
            // root of the entry at index 30 of 100. Distances use the stored coordinates with no
            // weights, the same space in which InitializeClusterCentersHeuristically compares
            // seeds.
            int numDist = 0;
            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                if ((this.cluster.pointLabels[i] != -1) && (this.cluster.pointLabels[i] != 3))
                {
                    for (int j = 0; j < this.cluster.numPoints; j++)
                    {
                        if ((this.cluster.pointLabels[j] != -1) && (this.cluster.pointLabels[j] != 3))
                        {
                            // Squared distances are sorted; the square root is taken only of the selected one.
                            distances[numDist] = ClusteringCodes.Clustering.SquaredEuclideanDistance(this.cluster.dataPoints[i], this.cluster.dataPoints[j], null);
                            numDist++;
                        }
                    }
                }
            }

            // Only the filled prefix is sorted; the array was sized for all points, including
            // excluded ones.
            Array.Sort(distances, 0, numDist);
            int answerLocation = (int)(numDist * k);
            // The index is floored, and the square root is applied only to the selected squared
            // distance.
            return Math.Sqrt(distances[answerLocation]);
        }

        /// <summary>
        /// Works on the ConvertToCartesian form. It relabels as 3 every point that is closer to the
        /// origin than to any center and within half the largest center radius. All points are
        /// checked, including those already labelled -1 or 3, so an outlier near the origin can
        /// become 3. Example: if the farthest center is 10 from the origin, a point 4 from the
        /// origin and 6 from its nearest center becomes 3, while one 4 from the origin and 3 from a
        /// center keeps its label.
        /// </summary>
        private void ConstrainedCenterGrouping()
        {
            ClusterInfo clusterCart = this.cluster.ConvertToCartesian();

            // First, find maximum radial distance of the cluster centers. 
            double largestRadiusArea = double.MinValue;
            for (int i = 0, l = clusterCart.numSpecifiedClusters; i < l; i++)
            {
                double[] ptAtCurrCenter = clusterCart.clusterCenters[i];
                // Only the first two coordinates enter this radius, whatever numDimensions is.
                double currentRadius = Math.Sqrt((ptAtCurrCenter[0] * ptAtCurrCenter[0]) + (ptAtCurrCenter[1] * ptAtCurrCenter[1]));
                if (currentRadius > largestRadiusArea)
                {
                    largestRadiusArea = currentRadius;
                }
            }
            
            // Second, for each point, compute the distance from the specific point
            // to the 0,0 and to all clusters. If the distance to 0,0 is smaller than to all the clusters
            // and within half the largest center radius, the point is marked as belonging to the center group.
            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                double minDistToCenter = ClusteringCodes.Clustering.EuclideanDistance(clusterCart.dataPoints[i], clusterCart.clusterCenters[0], null);

                for (int j = 1; j < this.cluster.numSpecifiedClusters; j++)
                {
                    double distToCenter = ClusteringCodes.Clustering.EuclideanDistance(clusterCart.dataPoints[i], clusterCart.clusterCenters[j], null);
                    if (distToCenter < minDistToCenter)
                    {
                        minDistToCenter = distToCenter;
                    }
                }

                double distToCenterImplied = ClusteringCodes.Clustering.EuclideanDistance(clusterCart.dataPoints[i], this.constrainedClusterCenter, null);

                // We need to care about distance to center, because we do not want to mark points which are close to center (but still within minDistToCenter)
                if (((distToCenterImplied <= (largestRadiusArea / 2)) && (distToCenterImplied < minDistToCenter)))
                {
                    this.cluster.pointLabels[i] = 3;
                }
            }
        }

        /// <summary>
        /// Gives each center's share of the labelled points: the count of label i over the total
        /// count of labels 0 to numCenters-1. Labels outside that range, such as -1, are left out
        /// of both counts. Example: labels 0, 0, 1, -1 give 2/3 and 1/3. With no such labels the
        /// division is 0 by 0, which yields NaN.
        /// </summary>
        private double[] CalculateMixingPorportions(ClusterInfo clusterCart)
        {
            int numCenters = clusterCart.clusterCenters.Length;
            int numPts = clusterCart.numPoints;
            int[] numPointsPerCenter = new int[numCenters];
            numPointsPerCenter.Initialize();
            int totalNumPoints = 0;

            for (int i = 0; i < numCenters; i++)
            {
                for (int j = 0; j < numPts; j++)
                {
                    if (clusterCart.pointLabels[j] == i)
                    {
                        numPointsPerCenter[i]++;
                    }
                }

                totalNumPoints += numPointsPerCenter[i];
            }

            double[] mixingPorportions = new double[numCenters];
            for (int i = 0; i < numCenters; i++)
            {
                mixingPorportions[i] = numPointsPerCenter[i] / (double)totalNumPoints;
            }

            return mixingPorportions;
        }

        /// <summary>
        /// Flags points whose log radius lies more than three standard deviations from the mean of
        /// all points, using population statistics (divided by n). The input is the sorted array,
        /// so sortIndices maps each flag back to the point's original index. Example: a mean of 2.0
        /// and a deviation of 0.5 flag points below 0.5 or above 3.5.
        /// </summary>
        private bool[] RadiusOutlierCandidates(double[] radiusArray, int[] sortIndices)
        {
            bool[] radiusOutlierCandidates = new bool[radiusArray.Length];
            radiusOutlierCandidates.Initialize();

            double numPointsInRadiusArray = radiusArray.Length;
            double mean = 0;
            double sumSquare = 0;

            for (int i = 0; i < (int)numPointsInRadiusArray; i++)
            {
                double currentElement = radiusArray[i];
                mean += currentElement;
                sumSquare += Math.Pow(currentElement, 2);
            }

            // Compute standard deviation
            double expectedValue = mean / numPointsInRadiusArray;
            // Population variance is taken as the mean of squares minus the squared mean.
            double varianceEstimator = Math.Sqrt((sumSquare / numPointsInRadiusArray) - Math.Pow(expectedValue, 2));

            for (int i = 0; i < (int)numPointsInRadiusArray; i++)
            {
                if (Math.Abs(radiusArray[i] - expectedValue) > (3 * varianceEstimator))
                {
                    radiusOutlierCandidates[sortIndices[i]] = true;
                }
            }

            return radiusOutlierCandidates;
        }

        /// <summary>
        /// Drops isolated points. For each point not labelled 3, it finds the nearest other non-3
        /// point in the ConvertToCartesian form. Points whose nearest-neighbour distance exceeds
        /// the mean plus 8 standard deviations of all such distances are labelled -1. Example: a
        /// mean of 1.0 and a deviation of 0.5 give a cut-off of 5.0.
        /// </summary>
        private void MarkOutliersToDiscardFromClustering(bool[] radiusOutlierCandidates)
        {
            ClusterInfo cart = this.cluster.ConvertToCartesian();
            double mean = 0;
            double sumSquare = 0;
            double count = 0;

            // Store the minimum distance for each point.
            double[] minDistances = new double[this.cluster.numPoints];

            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                double minDist = 1e+49;
                // Points labelled 3 are neither measured nor used as neighbours; they get a
                // placeholder 0 that the statistics below skip.
                if (this.cluster.pointLabels[i] != 3)
                {
                    for (int j = 0; j < this.cluster.numPoints; j++)
                    {
                        if (i != j)
                        {
                            if (this.cluster.pointLabels[j] != 3)
                            {
                                double distance = ClusteringCodes.Clustering.EuclideanDistance(cart.dataPoints[i], cart.dataPoints[j], null);
                                if (distance < minDist)
                                {
                                    minDist = distance;
                                }
                            }
                        }
                    }

                    minDistances[i] = minDist;
                    count++;
                }
                else
                {
                    minDistances[i] = 0;
                }
            }

            // Compute mean and standard deviation
            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                if (this.cluster.pointLabels[i] != 3)
                {
                    mean += minDistances[i];
                    sumSquare += (minDistances[i] * minDistances[i]);
                }
            }

            if (count > 0)
            {
                double expectedValue = mean / count;
                // Sum of squares minus count times the squared mean; dividing by count on the next
                // line gives the population variance.
                double varianceEstimator = sumSquare - (count * expectedValue * expectedValue);
                varianceEstimator = Math.Sqrt(varianceEstimator / count);

                for (int i = 0; i < this.cluster.numPoints; i++)
                {
                    if (this.cluster.pointLabels[i] != 3)
                    {
                        if (minDistances[i] > ((8 * varianceEstimator) + expectedValue))
                        {
                            // A null array means no radial check was requested, so the distance
                            // test alone decides.
                            if (radiusOutlierCandidates == null || radiusOutlierCandidates[i])
                            {
                                this.cluster.pointLabels[i] = -1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds a low-radius group and labels it 3. Radii are log(1 + second coordinate) of every
        /// point, sorted together with their indices. Each split i puts the first i sorted values
        /// in a lower group. Its cost is each group's sum of absolute differences over all ordered
        /// pairs, divided by that group's size. Returns the sorted radii and their point indices
        /// for RadiusOutlierCandidates.
        /// </summary>
        private Tuple<double[], int[]> MarkPointsWhichAreTooCloseToOriginRadiusClustering()
        {
            double[] radiusArray = new double[this.cluster.numPoints];
            int[] indexValues = new int[this.cluster.numPoints];

            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                double radiusValue = Math.Log(1 + this.cluster.dataPoints[i][1]);
                radiusArray[i] = radiusValue;
                indexValues[i] = i;
            }

            // Concurrently sort
            Array.Sort(radiusArray, indexValues);

            double currentOptimalThreshold = 1e+49;
            int currentOptimalThresholdValue = -1;
            bool shouldBreakLoopPrematurely = false;

            // The scan stops at the first split that does not lower the cost. Example with sorted
            // values 0.1, 0.2, 3.0, 3.1: costs are 5.9 at i = 0, about 3.87 at i = 1, 0.2 at i = 2
            // (0.2/2 + 0.2/2) and about 3.87 at i = 3. The scan stops there with
            // currentOptimalThresholdValue = 1. Each split takes numPoints squared steps.
            for (int i = 0; !shouldBreakLoopPrematurely && (i < this.cluster.numPoints); i++)
            {
                double smallerVarianceVal = 0;
                double biggerVarianceVal = 0;

                for (int j = 0; j < this.cluster.numPoints; j++)
                {
                    for (int k = 0; k < this.cluster.numPoints; k++)
                    {
                        if ((j < i) && (k < i))
                        {
                            smallerVarianceVal += Math.Abs(radiusArray[j] - radiusArray[k]);
                        }

                        if ((j >= i) && (k >= i))
                        {
                            biggerVarianceVal += Math.Abs(radiusArray[j] - radiusArray[k]);
                        }
                    }
                }

                double varianceAsFunctionOfThreshold = 0;
                if (i > 0)
                {
                    varianceAsFunctionOfThreshold += smallerVarianceVal / i;
                }

                if ((this.cluster.numPoints - i) > 0)
                {
                    varianceAsFunctionOfThreshold += biggerVarianceVal / (this.cluster.numPoints - i);
                }

                if (varianceAsFunctionOfThreshold < currentOptimalThreshold)
                {
                    currentOptimalThreshold = varianceAsFunctionOfThreshold;
                    // Stores i - 1, the last index of the lower group; -1 means the best split
                    // left the lower group empty. The largest accepted i is numPoints - 1, so the
                    // value is at most numPoints - 2, which keeps radiusArray[i + 1] in range
                    // below.
                    currentOptimalThresholdValue = i - 1;
                }
                else
                {
                    shouldBreakLoopPrematurely = true;
                }
            }

            // A point is too close to origin if has separation from remaining points
            // and there aren't any other wells with similar radius.
            double largestSpacing = radiusArray[0];
            // largestSpacing is the smallest log radius, the gap between zero and the lowest
            // point. largestSpacing2 is the gap just above the chosen split: 3.0 - 0.2 = 2.8 in
            // the example.
            double largestSpacing2 = 0;
            if ((currentOptimalThresholdValue < (this.cluster.numPoints - 1))
                && (currentOptimalThresholdValue >= 0))
            {
                largestSpacing2 = radiusArray[currentOptimalThresholdValue + 1] - radiusArray[currentOptimalThresholdValue];
            }

            double largestSpacingTooCloseToOrigin = largestSpacing2;

            // Find largest spacing. Then remove any points below the position of that spacing.
            int indexFromWhereToMarkTooCloseToOrigin = currentOptimalThresholdValue;
            // Finds the widest gap at or below the split; >= lets a later gap of equal width win.
            // In the example, the 0.1 gap at index 0 loses and the 2.8 gap at index 1 wins, so
            // indices 0 and 1 become candidates.
            for (int i = 0; i <= currentOptimalThresholdValue; i++)
            {
                if ((radiusArray[i + 1] - radiusArray[i]) >= largestSpacingTooCloseToOrigin)
                {
                    indexFromWhereToMarkTooCloseToOrigin = i;
                    largestSpacingTooCloseToOrigin = radiusArray[i + 1] - radiusArray[i];
                }
            }

            bool clusterRadiusArrayFailsThreeStdAway = false;
            // The lower group is considered only when its widest gap exceeds the distance from
            // zero to the lowest point (0.1 < 2.8 in the example). Even then,
            // VarianceTestForClusterCloseToNTC on the group's values can block the marking.
            if (largestSpacing < largestSpacingTooCloseToOrigin)
            {
                double[] clusterRadiusArray = new double[indexFromWhereToMarkTooCloseToOrigin + 1];

                for (int i = 0; i <= indexFromWhereToMarkTooCloseToOrigin; i++)
                {
                    clusterRadiusArray[i] = radiusArray[i];
                }

                clusterRadiusArrayFailsThreeStdAway = ClusteringCodes.Clustering.VarianceTestForClusterCloseToNTC(clusterRadiusArray, largestSpacingTooCloseToOrigin);
            }

            if ((largestSpacing < largestSpacingTooCloseToOrigin) && (!clusterRadiusArrayFailsThreeStdAway))
            {
                // Mark all points closest to origin
                for (int i = 0; i <= indexFromWhereToMarkTooCloseToOrigin; i++)
                {
                    // Marks by original point index, since sorting permuted the positions.
                    this.cluster.pointLabels[indexValues[i]] = 3;
                }
            }

            // Points whose x value lies outside the accepted range are kept out of all clusters.
            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                // Applied to every point regardless of the radius test; the bounds are exclusive,
                // so values of exactly -30 and 120 stay usable.
                if ((this.cluster.dataPoints[i][0] < -30) 
                       || (this.cluster.dataPoints[i][0] > 120))
                {
                    this.cluster.pointLabels[i] = 3;
                }
            }

            return new Tuple<double[], int[]>(radiusArray, indexValues);
        }

        /// <summary>
        /// Labels -1 the points with a small second coordinate. The mean and population deviation
        /// come only from points whose first coordinate is between 0 and 90 inclusive. Any point
        /// below the smaller of mean - 2.5 deviations and 30% of the mean is marked. Example: mean
        /// 100 and deviation 10 give min(75, 30) = 30. When bCheckForWithinQuadrant is true, points
        /// whose first coordinate lies outside 0 to 90 are marked as well. With no point in that
        /// range, nothing is marked.
        /// </summary>
        private void MarkOutliersWhichAreTooCloseToOrigin(bool bCheckForWithinQuadrant)
        {
            double sumOfRadialDists = 0;
            double sumSquareOfRadialDists = 0;
            double numCountOfWellsWithinFirstFewQuads = 0;

            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                // If this well is within 90 degrees to the right of y axis.
                if ((this.cluster.dataPoints[i][0] >= 0) && (this.cluster.dataPoints[i][0] <= 90))
                {
                    double value = this.cluster.dataPoints[i][1];
                    sumOfRadialDists += value;
                    sumSquareOfRadialDists += value * value;
                    numCountOfWellsWithinFirstFewQuads++;
                }
            }

            if (numCountOfWellsWithinFirstFewQuads > 0)
            {
                // compute mean
                double mean = sumOfRadialDists / numCountOfWellsWithinFirstFewQuads;

                // Compute standard deviation
                double standardDev = sumSquareOfRadialDists - (numCountOfWellsWithinFirstFewQuads * mean * mean);
                standardDev = Math.Sqrt(standardDev / numCountOfWellsWithinFirstFewQuads);

                for (int i = 0; i < this.cluster.numPoints; i++)
                {
                    if ((this.cluster.dataPoints[i][1] < Math.Min((mean - (2.5 * standardDev)), (mean * 0.3))) 
                        || (bCheckForWithinQuadrant && ((this.cluster.dataPoints[i][0] < 0) || (this.cluster.dataPoints[i][0] > 90))))
                    {
                        this.cluster.pointLabels[i] = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Mark outliers,
        /// </summary>
        private void MarkOutliers()
        {
            // numStds doubles as a minimum size: a cluster needs more than 3 members before its
            // points are tested. Distances use distanceWeights in the stored coordinates, with
            // population deviation. The absolute deviation is tested, so points unusually close to
            // their center are marked as well as far ones. Example: a mean distance of 2.0 and a
            // deviation of 0.5 mark members below 0.5 or above 3.5.
            double numStds = 3;
            for (int j = 0; j < this.cluster.numSpecifiedClusters; j++)
            {
                double mean = 0;
                double sumSquare = 0;
                double count = 0;

                for (int i = 0; i < this.cluster.numPoints; i++)
                {
                    if (this.cluster.pointLabels[i] == j)
                    {
                        double distance = ClusteringCodes.Clustering.EuclideanDistance(this.cluster.dataPoints[i], this.cluster.clusterCenters[j], this.cluster.distanceWeights);
                        mean += distance;
                        count++;
                    }
                }

                if (count > numStds)
                {
                    double expectedValue = mean / count;

                    // mean is reused here to accumulate squared deviations from the first-pass
                    // mean.
                    mean = 0;
                    for (int i = 0; i < this.cluster.numPoints; i++)
                    {
                        if (this.cluster.pointLabels[i] == j)
                        {
                            double distance = ClusteringCodes.Clustering.EuclideanDistance(this.cluster.dataPoints[i], this.cluster.clusterCenters[j], this.cluster.distanceWeights);
                            mean += ((distance - expectedValue) * (distance - expectedValue));
                        }
                    }

                    double varianceEstimator = Math.Sqrt(mean / count);
                    
                    for (int i = 0; i < this.cluster.numPoints; i++)
                    {
                        if (this.cluster.pointLabels[i] == j)
                        {
                            double distance = ClusteringCodes.Clustering.EuclideanDistance(this.cluster.dataPoints[i], this.cluster.clusterCenters[j], this.cluster.distanceWeights);
                            if (Math.Abs(distance - expectedValue) > (numStds * varianceEstimator))
                            {
                                this.cluster.pointLabels[i] = -1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the kmeans until cluster center locations no longer move
        /// </summary>
        public void Run()
        {
            // null dataset or no dimenions or empty clusters or no clusters
            // Return
            if ((this.cluster.dataPoints == null) || (this.cluster.numDimensions == 0) || (this.cluster.numSpecifiedClusters == 0))
            {
                return;
            }

            // Each round relabels usable points to their nearest center, then moves each center to
            // its members' mean. The loop ends after numOfIterations rounds or when a round
            // changes no label. Labels 3 and -1 never change here, so they never delay
            // convergence. After at least one round, the centers come from the final labels,
            // except for clusters left empty.
            int[] oldLabels = new int[this.cluster.numPoints];
            bool bSame = false;

            for (int counter = 0; ((counter < this.numOfIterations) && (!bSame)); counter++)
            {
                Array.Copy(this.cluster.pointLabels, oldLabels, this.cluster.numPoints);
                ComputeNewClusterLabels();
                ComputeNewCentroids();

                bSame = true;
                for (int i = 0; i < this.cluster.numPoints; i++)
                {
                    if (oldLabels[i] != this.cluster.pointLabels[i])
                    {
                        bSame = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the clusters center locations
        /// </summary>
        public void InitializeClusterCentersRandomly()
        {
            // null dataset or no dimenions or empty clusters or no clusters
            // Return
            if ((this.cluster.dataPoints == null) || (this.cluster.numDimensions == 0) || (this.cluster.numSpecifiedClusters == 0))
            {
                return;
            }

            // Picks numSpecifiedClusters distinct points at random, redrawing any index already
            // taken, and copies them as centers. Unlike the heuristic seeding, it ignores 3 and -1
            // labels. With fewer points than clusters, center i copies point min(numPoints - 1,
            // i), so the extra centers repeat the last point.
            if (this.cluster.numPoints >= this.cluster.numSpecifiedClusters)
            {
                bool[] bUsed = new bool[this.cluster.numPoints];
                for (int i = 0; i < this.cluster.numPoints; i++)
                {
                    bUsed[i] = false;
                }

                for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                {
                    int iPt = this.myRdn.Next(this.cluster.numPoints);
                    while (bUsed[iPt])
                    {
                        iPt = myRdn.Next(this.cluster.numPoints);
                    }

                    bUsed[iPt] = true;
                    for (int j = 0; j < this.cluster.numDimensions; j++)
                    {
                        this.cluster.clusterCenters[i][j] = this.cluster.dataPoints[iPt][j];
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                {
                    for (int j = 0; j < this.cluster.numDimensions; j++)
                    {
                        this.cluster.clusterCenters[i][j] = this.cluster.dataPoints[Math.Min(this.cluster.numPoints - 1, i)][j];
                    }
                }
            }
        }

        /// <summary>
        /// Perturbs the predefined cluster center locations
        /// </summary>
        public void PerturbPredefinedClusterCenters()
        {
            // null dataset or no dimenions or empty clusters or no clusters
            // Return
            if ((this.cluster.dataPoints == null) || (this.cluster.numDimensions == 0) || (this.cluster.numSpecifiedClusters == 0))
            {
                return;
            }

            // Each center is jittered in place. The first coordinate moves by a uniform amount in
            // [-5, 5), and the second by one in [-0.1*radiusWeight, 0.1*radiusWeight). Example: a
            // draw of 0.75 shifts the first coordinate by 0.75*10 - 5 = 2.5. Only the first two
            // coordinates change.
            double normalRadius = 5;
            double normalPhase = 0.1 * ClusteringCodes.Clustering.radiusWeight;

            if (this.cluster.numPoints >= this.cluster.numSpecifiedClusters)
            {
                for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                {
                    double perturbationFactorRadius = this.myRdn.NextDouble();
                    perturbationFactorRadius = (perturbationFactorRadius * 2 * normalRadius) - normalRadius;
                    this.cluster.clusterCenters[i][0] = this.cluster.clusterCenters[i][0] +
                        perturbationFactorRadius;

                    double perturbationFactorPhase = this.myRdn.NextDouble();
                    perturbationFactorPhase = (perturbationFactorPhase * 2 * normalPhase) - normalPhase;

                    this.cluster.clusterCenters[i][1] = this.cluster.clusterCenters[i][1] +
                        perturbationFactorPhase;
                }
            }
            else
            {
                // With fewer points than clusters, the centers are replaced by data points as in
                // InitializeClusterCentersRandomly, discarding the predefined values.
                for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                {
                    for (int j = 0; j < this.cluster.numDimensions; j++)
                    {
                        this.cluster.clusterCenters[i][j] = this.cluster.dataPoints[Math.Min(this.cluster.numPoints - 1, i)][j];
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the clusters center locations
        /// </summary>
        public void InitializeClusterCentersHeuristically(double oneThirdDistance)
        {
            // null dataset or no dimenions or empty clusters or no clusters
            // Return
            if ((this.cluster.dataPoints == null) || (this.cluster.numDimensions == 0) || (this.cluster.numSpecifiedClusters == 0))
            {
                return;
            }

            // Each attempt picks numSpecifiedClusters distinct points not labelled 3 or -1. The
            // whole pick restarts if any two centers are closer than oneThirdDistance, measured
            // unweighted in the stored coordinates. The inner pick loop only ends on an unused
            // index, so enough usable points must exist; RunSeveralTimes checks this before
            // calling. The numPoints test here also counts excluded points.
            if (this.cluster.numPoints >= this.cluster.numSpecifiedClusters)
            {
                bool[] bUsed = new bool[this.cluster.numPoints];
                bool repeatIterationOfSeedingAlgorithm = true;

                while (repeatIterationOfSeedingAlgorithm)
                {
                    // bUsed is rebuilt on every attempt, so the points picked in a rejected
                    // attempt become available again.
                    for (int i = 0; i < this.cluster.numPoints; i++)
                    {
                        if ((this.cluster.pointLabels[i] == 3) || (this.cluster.pointLabels[i] == -1))
                        {
                            bUsed[i] = true;
                        }
                        else
                        {
                            bUsed[i] = false;
                        }
                    }

                    for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                    {
                        int iPt = this.myRdn.Next(this.cluster.numPoints);
                        while (bUsed[iPt])
                        {
                            iPt = myRdn.Next(this.cluster.numPoints);
                        }

                        bUsed[iPt] = true;
                        for (int j = 0; j < this.cluster.numDimensions; j++)
                        {
                            this.cluster.clusterCenters[i][j] = this.cluster.dataPoints[iPt][j];
                        }
                    }

                    bool locationsAreTooCloseToEachother = false;
                    
                    for (int i = 0; i < this.Cluster.numSpecifiedClusters; i++)
                    {
                        for (int j = i + 1; j < this.Cluster.numSpecifiedClusters; j++)
                        {
                            if (ClusteringCodes.Clustering.EuclideanDistance(this.cluster.clusterCenters[i], this.cluster.clusterCenters[j], null)
                                        < oneThirdDistance)
                            {
                                locationsAreTooCloseToEachother = true;
                                // break leaves only the inner loop; the flag alone forces a new
                                // attempt.
                                break;
                            }
                        }
                    }

                    if (!locationsAreTooCloseToEachother)
                    {
                        repeatIterationOfSeedingAlgorithm = false;
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.cluster.numSpecifiedClusters; i++)
                {
                    for (int j = 0; j < this.cluster.numDimensions; j++)
                    {
                        this.cluster.clusterCenters[i][j] = this.cluster.dataPoints[Math.Min(this.cluster.numPoints - 1, i)][j];
                    }
                }
            }
        }

        /// <summary>
        /// Computes the new cluster label. For each datapoint, finds the nearest cluster center and assigns the label
        /// ot the cluster center
        /// </summary>
        public void ComputeNewClusterLabels()
        {
            // Points labelled -1 or 3 keep their labels. Distances use the stored coordinates with
            // distanceWeights. On a tie the lower-numbered center is kept, because only a strictly
            // smaller distance replaces the current best.
            ClusterInfo cartesian = this.cluster.ConvertToCartesian();
            for (int i = 0; i < this.cluster.numPoints; i++)
            {
                // Compute new cluster based on new locations if point isn't marked as outlier or excluded.
                if ((this.cluster.pointLabels[i] != -1) && (this.cluster.pointLabels[i] != 3))
                {
                    // Start assuming cluster 0, keep track of closest distance found so far
                    double closestFound = ClusteringCodes.Clustering.EuclideanDistance(this.cluster.dataPoints[i], this.cluster.clusterCenters[0], this.cluster.distanceWeights);
                    int indexClosestCluster = 0;

                    for (int j = 1; j < this.cluster.numSpecifiedClusters; j++)
                    {
                        double distance = ClusteringCodes.Clustering.EuclideanDistance(this.cluster.dataPoints[i], this.cluster.clusterCenters[j], this.cluster.distanceWeights);
                        if (distance < closestFound)
                        {
                            closestFound = distance;
                            indexClosestCluster = j;
                        }
                    }
                    
                    this.cluster.pointLabels[i] = indexClosestCluster;
                }
            }
        }

        /// <summary>
        /// Each center moves to the mean of its members' coordinates. A center with no members
        /// keeps its previous position instead of dividing by zero. Example: members (2, 4) and (4,
        /// 8) put the center at (3, 6).
        /// </summary>
        public void ComputeNewCentroids()
        {
            for (int j = 0; j < this.cluster.numSpecifiedClusters; j++)
            {
                double[] sum = new double[this.cluster.numDimensions];
                for (int k = 0; k < this.cluster.numDimensions; k++)
                {
                    sum[k] = 0;
                }

                double count = 0;
                for (int i = 0; i < this.cluster.numPoints; i++)
                {
                    if (this.cluster.pointLabels[i] == j)
                    {
                        for (int k = 0; k < this.cluster.numDimensions; k++)
                        {
                            sum[k] = sum[k] + this.cluster.dataPoints[i][k];
                        }

                        count++;
                    }
                }

                for (int k = 0; k < this.cluster.numDimensions; k++)
                {
                    if (count > 0)
                    {
                        this.cluster.clusterCenters[j][k] = sum[k] / count;
                    }
                }
            }
        }
    }
}

/*
 * Runs clustering on a thinned copy of a large point set. DownSample copies every step-th point of
 * MegaCluster, together with its cluster limits and distance weights, into a new SmallCluster.
 * After SmallCluster's centres are found, UpSample copies its cluster count and centres back and
 * labels every MegaCluster point with its nearest centre.
 */
namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    using System;

    /// <summary>
    /// Down-sampling of a large cluster set for k-means: SmallCluster keeps every k-th point of
    /// MegaCluster (at most MaximumNumberOfPoints); UpSample labels every point of MegaCluster with
    /// its nearest centre of SmallCluster. Both in Cartesian coordinates.
    /// </summary>
    [Serializable]
    public class SamplingCluster
    {
        public const int MaximumNumberOfPoints = 500;

        public ClusterInfo MegaCluster;
        public ClusterInfo SmallCluster;

        public void DownSample()
        {
            double[][] points = MegaCluster.dataPoints;
            // step is the ceiling of Length/500. For example, 1234 points give step 3 and keep 412
            // points (0, 3, ..., 1233); an empty set gives step 1 and keeps none.
            int step = Math.Max(1, (points.Length + MaximumNumberOfPoints - 1) / MaximumNumberOfPoints);
            double[][] kept = new double[(points.Length + step - 1) / step][];
            for (int i = 0; i < kept.Length; i++)
            {
                kept[i] = points[i * step];
            }
            SmallCluster = new ClusterInfo();
            SmallCluster.dataPoints = kept;
            SmallCluster.numMinClusters = MegaCluster.numMinClusters;
            SmallCluster.numMaxClusters = MegaCluster.numMaxClusters;
            SmallCluster.distanceWeights = MegaCluster.distanceWeights;
        }

        public void UpSample()
        {
            double[][] centres = SmallCluster.clusterCenters;
            MegaCluster.SpecifiedNumberOfClusters = SmallCluster.SpecifiedNumberOfClusters;
            double[][] points = MegaCluster.dataPoints;
            for (int n = 0; n < points.Length; n++)
            {
                int best = 0;
                double bestDistance = double.MaxValue;
                for (int k = 0; k < centres.Length; k++)
                {
                    double d = 0;
                    // Plain squared Euclidean distance; when two centres tie, the lower index
                    // wins.
                    for (int j = 0; j < points[n].Length; j++) d += Math.Pow(points[n][j] - centres[k][j], 2);
                    if (d < bestDistance) { bestDistance = d; best = k; }
                }
                // MegaCluster's pointLabels and clusterCenters must already be sized for its
                // points and for the centres.
                MegaCluster.pointLabels[n] = best;
            }
            for (int k = 0; k < centres.Length; k++)
            {
                MegaCluster.clusterCenters[k] = (double[])centres[k].Clone();
            }
        }
    }
}

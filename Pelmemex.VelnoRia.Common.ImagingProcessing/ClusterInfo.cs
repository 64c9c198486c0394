/*
 * A container for one clustering result: points, labels, per-point confidences, cluster centres
 * and cluster-count settings. Two property setters keep the arrays sized to the points and the
 * cluster count. The two conversion methods return copies in the other coordinate system and leave
 * this instance unchanged.
 */
namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    using System;

    /// <summary>
    /// The data points of one clustering run with their labels, centres and confidences. Setting
    /// dataPoints sizes pointLabels and callConfidence and sets numPoints and numDimensions;
    /// setting the number of clusters (or the points) sizes clusterCenters to match.
    /// </summary>
    [Serializable]
    public class ClusterInfo
    {
        /// <summary>
        /// Backing store for dataPoints. Assigning it directly skips the resizing that the property
        /// setter does.
        /// </summary>
        private double[][] points;
        public double[][] clusterCenters;
        public int[] pointLabels;
        public int numPoints;
        public int numDimensions;
        private int specifiedClusters;
        public int numMinClusters;
        public int numMaxClusters;
        public int numAutoClusters;
        public double[] distanceWeights;
        public double[] callConfidence;
        public double clusterConfidence;
        public bool valid;

        public double[][] dataPoints
        {
            get { return this.points; }
            set
            {
                this.points = value;
                this.numPoints = value == null ? 0 : value.Length;
                // The dimension count is taken from the first row only, so all rows are expected
                // to have that length.
                this.numDimensions = this.numPoints == 0 ? 0 : value[0].Length;
                // Labels and confidences are always replaced with new zeroed arrays, even when the
                // point count does not change.
                this.pointLabels = new int[this.numPoints];
                this.callConfidence = new double[this.numPoints];
                this.SizeClusterCenters();
            }
        }

        public int numSpecifiedClusters
        {
            get { return this.specifiedClusters; }
            set
            {
                this.specifiedClusters = value;
                this.SizeClusterCenters();
            }
        }

        /// <summary>
        /// Alias for numSpecifiedClusters, so it also resizes the centres.
        /// </summary>
        public int SpecifiedNumberOfClusters
        {
            get { return this.numSpecifiedClusters; }
            set { this.numSpecifiedClusters = value; }
        }

        /// <summary>
        /// Keeps the existing centres, and their values, when their count and the first centre's
        /// length already match. Otherwise it makes zeroed centres; for example, 3 clusters of 2
        /// dimensions give three {0, 0} arrays.
        /// </summary>
        private void SizeClusterCenters()
        {
            if (this.clusterCenters != null && this.clusterCenters.Length == this.specifiedClusters
                && (this.specifiedClusters == 0 || (this.clusterCenters[0] != null && this.clusterCenters[0].Length == this.numDimensions)))
            {
                return;
            }
            this.clusterCenters = new double[this.specifiedClusters][];
            for (int i = 0; i < this.specifiedClusters; i++)
            {
                this.clusterCenters[i] = new double[this.numDimensions];
            }
        }

        /// <summary>A copy with points and centres turned from Cartesian to polar coordinates (Clustering.ConvertToPolarCoordinates).</summary>
        public ClusterInfo ConvertToPolar()
        {
            // Starts from the Cartesian copy to get cloned labels and confidences, then replaces
            // its points and centres with this instance's own coordinates converted to polar.
            ClusterInfo result = this.ConvertToCartesian();
            // Sets the field rather than the property, so numPoints, labels and confidences are
            // kept. Null or empty points are passed through as they are.
            result.points = this.points == null || this.points.Length == 0 ? this.points : Clustering.ConvertToPolarCoordinates(this.points);
            if (this.clusterCenters != null && this.clusterCenters.Length > 0 && this.clusterCenters[0] != null)
            {
                result.clusterCenters = Clustering.ConvertToPolarCoordinates(this.clusterCenters);
            }
            return result;
        }

        /// <summary>
        /// A copy with points and centres turned from polar (angle in degrees, weighted radius)
        /// back to Cartesian coordinates, as Clustering.ConvertToCartesianCoordinates does.
        /// </summary>
        public ClusterInfo ConvertToCartesian()
        {
            // A shallow copy: distanceWeights, and any array not replaced below, stays shared with
            // this instance.
            ClusterInfo result = (ClusterInfo)this.MemberwiseClone();
            if (this.points != null && this.points.Length > 0)
            {
                result.points = Clustering.ConvertToCartesianCoordinates(this.points);
            }
            if (this.pointLabels != null)
            {
                result.pointLabels = (int[])this.pointLabels.Clone();
            }
            if (this.callConfidence != null)
            {
                result.callConfidence = (double[])this.callConfidence.Clone();
            }
            // If there are no centres or the first one is null, the copy shares this instance's
            // centre array.
            if (this.clusterCenters != null && this.clusterCenters.Length > 0 && this.clusterCenters[0] != null)
            {
                result.clusterCenters = Clustering.ConvertToCartesianCoordinates(this.clusterCenters);
            }
            return result;
        }
    }
}

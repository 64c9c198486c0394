/*
 * Declares the clustering contract: Initialize loads samples, and Merge builds the tree with a
 * caller-supplied metric that maps two data matrices to a number.
 */
using DotNetMatrix;

namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    public delegate double ProximityMetricDelegate(GeneralMatrix data1, GeneralMatrix data2);

    public interface IHierarchicalClustering
    {
        void Initialize(GeneralMatrix data);
        TreeNode Merge(ProximityMetricDelegate proximityMetric);
    }
}

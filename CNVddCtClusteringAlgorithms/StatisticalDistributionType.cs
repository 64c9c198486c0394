/*
 * Chooses Gaussian or Student mixture components for copy-number clustering.
 */
namespace CNVddCtClusteringAlgorithms
{
    public enum StatisticalDistributionType
    {
        Gaussian,
        Student
    }
}

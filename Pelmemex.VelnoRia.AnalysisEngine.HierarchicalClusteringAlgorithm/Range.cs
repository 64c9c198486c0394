/*
 * Holds a minimum and maximum pair; TreeNode uses it for the span of leaf locations under a node.
 */
namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    [System.Serializable]
    public class Range
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public Range(double min, double max)
        {
            this.Min = min;
            this.Max = max;
        }
    }
}

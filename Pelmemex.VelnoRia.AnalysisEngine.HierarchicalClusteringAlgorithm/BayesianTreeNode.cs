using System.Collections.Generic;

using DotNetMatrix;

namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    /// <summary>
    /// Dendrogram node of Bayesian hierarchical clustering (Heller and Ghahramani 2005). It keeps
    /// log d_k, the log marginal likelihoods of its data under one cluster (H1) and under its
    /// subtree, and the log odds that its data form one cluster.
    /// </summary>
    public class BayesianTreeNode : TreeNode
    {
        public BayesianTreeNode(GeneralMatrix data) : base(data)
        {
        }

        public double Confidence { get; set; }
        public double LogD { get; set; }
        public double LogLikelihoodH1 { get; set; }
        public double LogLikelihoodTree { get; set; }

        /// <summary>log(r_k / (1 - r_k)), r_k being the posterior probability of the merge.</summary>
        public double MergeLogOdds { get; set; }

        /// <summary>
        /// The highest nodes whose merge is more likely than not (r_k &gt; 0.5), or leaves: one
        /// per cluster, from left to right.
        /// </summary>
        public List<BayesianTreeNode> FindClusterTopTreeNodes()
        {
            List<BayesianTreeNode> tops = new List<BayesianTreeNode>();
            FindClusterTopTreeNodes(tops);
            return tops;
        }

        private void FindClusterTopTreeNodes(List<BayesianTreeNode> tops)
        {
            if (IsLeaf || MergeLogOdds > 0.0)
            {
                tops.Add(this);
                return;
            }
            ((BayesianTreeNode)Left).FindClusterTopTreeNodes(tops);
            ((BayesianTreeNode)Right).FindClusterTopTreeNodes(tops);
        }

        /// <summary>Gives this node and every node below it the cluster index.</summary>
        public void SetClusterIndices(int clusterIndex)
        {
            ClusterIndex = clusterIndex;
            if (!IsLeaf)
            {
                ((BayesianTreeNode)Left).SetClusterIndices(clusterIndex);
                ((BayesianTreeNode)Right).SetClusterIndices(clusterIndex);
            }
        }

        /// <summary>Adds the number of leaves under this node to count.</summary>
        public void CountLeaves(ref int count)
        {
            if (IsLeaf)
            {
                count++;
                return;
            }
            ((BayesianTreeNode)Left).CountLeaves(ref count);
            ((BayesianTreeNode)Right).CountLeaves(ref count);
        }
    }
}

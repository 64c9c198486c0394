/*
 * Bayesian hierarchical clustering in which Initialize turns each sample column into a leaf node
 * with its own prior and likelihood terms. Every pair of current nodes is scored by building a
 * candidate merged node and keeping its merge log odds. Merge2TreeNodes swaps the chosen pair for
 * the merged node, and RecalculateProximityMatrix scores only that new node against the rest. Each
 * node carries LogD and LogLikelihoodTree, which its parent's calculation reads, so Initialize
 * must run before any scoring. The constructor also sets ReverseProximity.
 */
using System;
using System.Collections.Generic;

using DotNetMatrix;

namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    /// <summary>
    /// Bayesian hierarchical clustering (Heller and Ghahramani 2005) with a Gaussian-Wishart
    /// cluster model on the subspace data. The pair merged next is the one with the largest log
    /// odds of forming one cluster; the prior mean of a cluster is each of m_0 with equal weight.
    /// </summary>
    public class BayesianHierarchicalClustering : HierarchicalClustering
    {
        /// <summary>
        /// Concentration parameter; it enters every node's prior as log(alpha_0) plus lnΓ(N).
        /// </summary>
        private readonly double alpha_0;
        private readonly double nu_0;
        private readonly double beta_0;
        /// <summary>
        /// Prior means. The marginal likelihood of a node is averaged over all of them with weight
        /// 1/Count.
        /// </summary>
        private readonly List<GeneralMatrix> m_0;
        private readonly GeneralMatrix W_0_inv;

        public BayesianHierarchicalClustering(double alpha_0, double nu_0, double beta_0, List<GeneralMatrix> m_0, GeneralMatrix W_0_inv)
        {
            this.alpha_0 = alpha_0;
            this.nu_0 = nu_0;
            this.beta_0 = beta_0;
            this.m_0 = m_0;
            this.W_0_inv = W_0_inv;
            ReverseProximity = true;
        }

        /// <summary>Columns of X are the samples, the same columns of x their subspace data.</summary>
        public void Initialize(GeneralMatrix X, GeneralMatrix x)
        {
            int d = X.RowDimension;
            int dx = x.RowDimension;
            for (int i = 0; i < X.ColumnDimension; i++)
            {
                // Column i of X as a d×1 matrix becomes the leaf's data.
                BayesianTreeNode node = new BayesianTreeNode(X.GetMatrix(0, d - 1, i, i));
                node.SubspaceData = x.GetMatrix(0, dx - 1, i, i);
                node.N = 1;
                node.Proximity = 0.0;
                node.ID = i.ToString();
                node.ConstrainParentChild = ConstrainParentChild;
                // For a leaf d = alpha_0, which keeps the merged-node recursion for d consistent.
                node.LogD = Math.Log(alpha_0);
                node.LogLikelihoodH1 = LogMarginalLikelihood(node);
                // A leaf has no split, so its tree likelihood is just its single-cluster
                // likelihood.
                node.LogLikelihoodTree = node.LogLikelihoodH1;
                node.MergeLogOdds = double.PositiveInfinity;
                treeNodes.Add(node);
            }
        }

        /// <summary>
        /// Collects the data under the node through GetDataList and fits one Gaussian-Wishart
        /// marginal likelihood per prior mean. It returns the log of their average: for logs -10
        /// and -12 this gives -10 + log(1 + e^-2) - log 2 ≈ -10.566.
        /// </summary>
        private double LogMarginalLikelihood(TreeNode node)
        {
            List<GeneralMatrix> dataList = new List<GeneralMatrix>();
            node.GetDataList(dataList);
            double[] logs = new double[m_0.Count];
            for (int c = 0; c < m_0.Count; c++)
            {
                logs[c] = new GaussianWishartDistribution(nu_0, beta_0, m_0[c], W_0_inv, dataList).CalculateLogMarginalLikelihood();
            }
            return LogSumExp(logs) - Math.Log(m_0.Count);
        }

        /// <summary>
        /// Subtracts the maximum before exponentiating so that large negative logs do not
        /// underflow; (0, 0) gives log 2 ≈ 0.693. When every value is -∞, or there are none, it
        /// returns -∞ instead of computing -∞ minus -∞.
        /// </summary>
        private static double LogSumExp(params double[] values)
        {
            double max = double.NegativeInfinity;
            foreach (double v in values) max = Math.Max(max, v);
            if (double.IsNegativeInfinity(max)) return max;
            double sum = 0.0;
            foreach (double v in values) sum += Math.Exp(v - max);
            return max + Math.Log(sum);
        }

        private BayesianTreeNode CreateMergedNode(BayesianTreeNode a, BayesianTreeNode b)
        {
            double n = a.N + b.N;
            // The centre is the N-weighted mean of the children; a = 2 with N 1 and b = 6 with N 3
            // give 0.25·2 + 0.75·6 = 5.
            BayesianTreeNode node = new BayesianTreeNode(a.Data.Multiply(a.N / n).Add(b.Data.Multiply(b.N / n)));
            node.Left = a;
            node.Right = b;
            node.N = a.N + b.N;
            node.ConstrainParentChild = ConstrainParentChild;
            // log(alpha_0·Γ(n)), computed with MathNet's GammaLn so that large n does not
            // overflow.
            double logPrior = Math.Log(alpha_0) + MathNet.Numerics.SpecialFunctions.GammaLn(node.N);
            node.LogD = LogSumExp(logPrior, a.LogD + b.LogD);
            // Gives pi = alpha_0Γ(n)/d and 1 - pi = d_a·d_b/d. With alpha_0 = 1 and two leaves,
            // logPrior is 0, LogD is log 2, and pi is 0.5.
            double logPi = logPrior - node.LogD;
            double logOneMinusPi = a.LogD + b.LogD - node.LogD;
            node.LogLikelihoodH1 = LogMarginalLikelihood(node);
            double logSplit = logOneMinusPi + a.LogLikelihoodTree + b.LogLikelihoodTree;
            // Tree likelihood is pi·p(data | one cluster) + (1 - pi)·p(left tree)·p(right tree),
            // combined in log space.
            node.LogLikelihoodTree = LogSumExp(logPi + node.LogLikelihoodH1, logSplit);
            // Positive when the one-cluster term outweighs the split term.
            node.MergeLogOdds = logPi + node.LogLikelihoodH1 - logSplit;
            return node;
        }

        /// <summary>
        /// Fills only the lower triangle (i &gt; j), scoring each pair by building a full candidate
        /// node. The candidate itself is discarded and only its log odds are kept.
        /// </summary>
        protected override void CalculateProximityMatrix(ProximityMetricDelegate proximityMetric)
        {
            int n = treeNodes.Count;
            proximityMatrix = new ProximityMatrix(n);
            for (int i = 1; i < n; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    proximityMatrix[i, j] = CreateMergedNode((BayesianTreeNode)treeNodes[i], (BayesianTreeNode)treeNodes[j]).MergeLogOdds;
                }
            }
        }

        /// <summary>
        /// Removes the nodes by reference, so the index shift after the first removal does not
        /// matter. The merged node always goes last in treeNodes.
        /// </summary>
        protected override void Merge2TreeNodes(int node1Index, int node2Index, double proximity)
        {
            BayesianTreeNode treeNode1 = (BayesianTreeNode)treeNodes[node1Index];
            BayesianTreeNode treeNode2 = (BayesianTreeNode)treeNodes[node2Index];
            BayesianTreeNode newNode = CreateMergedNode(treeNode1, treeNode2);
            newNode.Proximity = proximity;
            treeNodes.Remove(treeNode1);
            treeNodes.Remove(treeNode2);
            treeNodes.Add(newNode);
        }

        protected override void RecalculateProximityMatrix(int node1Index, int node2Index, ProximityMetricDelegate proximityMetric)
        {
            proximityMatrix.RemovePair(node1Index, node2Index);
            int n = treeNodes.Count;
            // Reads the merged node from the last slot, where Merge2TreeNodes appended it, so this
            // must run after that call.
            BayesianTreeNode newNode = (BayesianTreeNode)treeNodes[n - 1];
            for (int j = 0; j < n - 1; j++)
            {
                proximityMatrix[n - 1, j] = CreateMergedNode(newNode, (BayesianTreeNode)treeNodes[j]).MergeLogOdds;
            }
        }
    }
}

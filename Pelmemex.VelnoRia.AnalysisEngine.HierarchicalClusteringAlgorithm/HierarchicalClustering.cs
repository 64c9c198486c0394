/*
 * Builds an agglomerative clustering tree from the columns of a matrix. Initialize turns each
 * column into a leaf TreeNode. Merge then repeatedly finds the closest pair in a lower-triangular
 * ProximityMatrix, replaces the pair with a parent appended to treeNodes, shrinks the matrix and
 * fills in the parent's row, until one root remains. Matrix indices must stay aligned with
 * treeNodes positions, so the list and the matrix drop merged entries in the same way.
 * ReverseProximity switches the search from the smallest to the largest value.
 */
using System;
using System.Collections.Generic;

using DotNetMatrix;

namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    public class HierarchicalClustering : IHierarchicalClustering
    {
        /// <summary>
        /// Working list of current cluster roots; its order must match the proximity matrix
        /// indices.
        /// </summary>
        protected List<TreeNode> treeNodes = new List<TreeNode>();
        protected ProximityMatrix proximityMatrix;

        public List<TreeNode> TreeNodes
        {
            get { return treeNodes; }
        }

        /// <summary>
        /// Copied onto every node created, where it enables parent-child spacing during
        /// normalization.
        /// </summary>
        public bool ConstrainParentChild { get; set; }

        /// <summary>
        /// When true, the largest matrix value is taken as the closest pair.
        /// </summary>
        public bool ReverseProximity { get; set; }

        /// <summary>
        /// Each column becomes one leaf, so rows are features and columns are samples; the leaf ID
        /// is the column index as text. Nodes are appended to any already in the list.
        /// </summary>
        public virtual void Initialize(GeneralMatrix data)
        {
            int columnDimension = data.ColumnDimension;
            int rowDimension = data.RowDimension;
            for (int i = 0; i < columnDimension; i++)
            {
                TreeNode node = new TreeNode(data.GetMatrix(0, rowDimension - 1, i, i));
                node.N = 1;
                node.Proximity = 0.0;
                node.ID = i.ToString();
                node.ConstrainParentChild = ConstrainParentChild;
                treeNodes.Add(node);
            }
        }

        /// <summary>
        /// Returns null for no nodes, and returns the lone node without layout when there is one.
        /// Each loop pass removes two roots and adds one, so n leaves take n − 1 merges.
        /// </summary>
        public virtual TreeNode Merge(ProximityMetricDelegate proximityMetric)
        {
            if (treeNodes.Count < 1)
            {
                return null;
            }
            if (treeNodes.Count == 1)
            {
                return treeNodes[0];
            }
            
            CalculateProximityMatrix(proximityMetric);
            while (treeNodes.Count > 1)
            {
                int node1 = -1, node2 = -1;
                double proximity = 0.0;
                FindClosetPair(ref node1, ref node2, ref proximity);
                // The indices stay −1 when no value beats the starting sentinel, for instance when
                // every stored proximity is NaN, since NaN fails both comparisons.
                if (node1 == -1 || node2 == -1)
                {
                    throw new Exception("Error: can not find a closest pair!");
                }
                Merge2TreeNodes(node1, node2, proximity);
                RecalculateProximityMatrix(node1, node2, proximityMetric);
            }
            // Layout runs once on the final root, after every merge.
            treeNodes[0].SetupTreeNodes();
            return treeNodes[0];
        }

        /// <summary>
        /// Fills only the lower triangle (i &gt; j), giving n(n−1)/2 metric calls; 4 leaves give 6.
        /// </summary>
        protected virtual void CalculateProximityMatrix(ProximityMetricDelegate proximityMetric)
        {
            int n = treeNodes.Count;
            proximityMatrix = new ProximityMatrix(n);
            for (int i = 1; i < n; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    // The metric receives copies, so it can change its arguments without touching
                    // node data.
                    GeneralMatrix data1 = treeNodes[i].Data.Copy();
                    GeneralMatrix data2 = treeNodes[j].Data.Copy();

                    double proximity = 0;
                    proximity = proximityMetric(data1, data2);
                    proximityMatrix[i, j] = proximity;
                }
            }
        }

        /// <summary>
        /// Gathers the leaf vectors under each node through GetDataList and packs them column by
        /// column into a featureCount × leafCount matrix.
        /// </summary>
        private void GetDataForPearsonCorrelationProximityMetric(GeneralMatrix data1, GeneralMatrix data2, TreeNode treeNode1, TreeNode treeNode2)
        {
            int featureCount = treeNode1.Data.RowDimension;

            //Get data1
            List<GeneralMatrix> dataList = new List<GeneralMatrix>();
            treeNode1.GetDataList(dataList);
            data1 = new GeneralMatrix(featureCount, dataList.Count);
            for (int i = 0; i < dataList.Count; i++)
            {
                data1.SetMatrix(0, featureCount - 1, i, i, dataList[i]);
            }

            //Get data2
            dataList.Clear();
            treeNode2.GetDataList(dataList);
            data2 = new GeneralMatrix(featureCount, dataList.Count);
            for (int i = 0; i < dataList.Count; i++)
            {
                data2.SetMatrix(0, featureCount - 1, i, i, dataList[i]);
            }
        }

        /// <summary>
        /// Scans the lower triangle with strict comparisons, so ties keep the first pair met in
        /// row-then-column order; node1Index is always greater than node2Index.
        /// </summary>
        protected void FindClosetPair(ref int node1Index, ref int node2Index, ref double proximity)
        {
            // Sentinel start, so any finite value replaces it.
            proximity = ReverseProximity ? double.MinValue : double.MaxValue;
            int n = treeNodes.Count;
            for (int i = 1; i < n; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    double currentProximity = proximityMatrix[i, j];
                    if (!ReverseProximity)
                    {
                        if (currentProximity < proximity)
                        {
                            proximity = currentProximity;
                            node1Index = i;
                            node2Index = j;
                        }
                    }
                    else if (currentProximity > proximity)
                    {
                        proximity = currentProximity;
                        node1Index = i;
                        node2Index = j;
                    }
                }
            }
        }

        /// <summary>
        /// The parent's Data is the N-weighted average of its children and its N is their sum.
        /// Example: N = 3 with data 1 and N = 1 with data 5 give 0.75·1 + 0.25·5 = 2 and N = 4.
        /// </summary>
        protected virtual void Merge2TreeNodes(int node1Index, int node2Index, double proximity)
        {
            TreeNode treeNode1 = treeNodes[node1Index];
            TreeNode treeNode2 = treeNodes[node2Index];
 
            TreeNode newNode = new TreeNode(GetWeightedAverageData(treeNode1, treeNode2));
            newNode.Left = treeNode1;
            newNode.Right = treeNode2;
            newNode.N = newNode.Left.N + newNode.Right.N;
            newNode.Proximity = proximity;
            newNode.ConstrainParentChild = ConstrainParentChild;
            // Removing by reference keeps the survivors in their old relative order, and appending
            // puts the parent last, which is the layout RemovePair and RecalculateProximityMatrix
            // expect.
            treeNodes.Remove(treeNode1);
            treeNodes.Remove(treeNode2);
            treeNodes.Add(newNode);
        }

        private GeneralMatrix GetWeightedAverageData(TreeNode treeNode1, TreeNode treeNode2)
        {
            double treeNode1SampleSize = treeNode1.N;
            double treeNode2SampleSize = treeNode2.N;
            double totalSampleSize = treeNode1SampleSize + treeNode2SampleSize;

            double treeNode1PriorMultiplier = treeNode1SampleSize / totalSampleSize;
            double treeNode2PriorMultiplier = treeNode2SampleSize / totalSampleSize;

            GeneralMatrix treeNode1DataFull = treeNode1.Data.Multiply(treeNode1PriorMultiplier);
            GeneralMatrix treeNode2DataFull = treeNode2.Data.Multiply(treeNode2PriorMultiplier);

            return treeNode1DataFull.Add(treeNode2DataFull);
        }

        /// <summary>
        /// RemovePair drops both merged rows and leaves an empty last row, which is then filled
        /// with the metric between the new last node and every other root. Pairs not involving the
        /// new node keep their stored values.
        /// </summary>
        protected virtual void RecalculateProximityMatrix(int node1Index, int node2Index, ProximityMetricDelegate proximityMetric)
        {
            proximityMatrix.RemovePair(node1Index, node2Index);
            int n = treeNodes.Count;
            GeneralMatrix newTreeNodeData = treeNodes[n - 1].Data.Copy();
            int i = n - 1;
            for (int j = 0; j < n - 1; j++)
            {
                GeneralMatrix data = treeNodes[j].Data.Copy();

                double proximity = proximityMetric(newTreeNodeData, data);
                proximityMatrix[i, j] = proximity;
            }
        }
    }
}

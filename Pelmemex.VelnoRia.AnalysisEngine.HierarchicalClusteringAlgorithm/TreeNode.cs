/*
 * Represents one node of a binary clustering tree and lays it out and draws it as a dendrogram.
 * Leaves carry a sample vector in Data; internal nodes carry two children, the merge Proximity and
 * the leaf count N. SetupTreeNodes must run on the root before Draw: it rescales every Proximity
 * to 0–1 for the horizontal axis, spaces the leaves evenly on the vertical axis and places each
 * parent midway between its children. Draw then recurses, and each internal node draws the bracket
 * joining its two children.
 */
using System.Collections.Generic;
using System.Drawing;

using DotNetMatrix;
using System;

namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    public class TreeNode
    {
        /// <summary>
        /// Drawing scale, set from the rectangle each time Draw reaches this node.
        /// </summary>
        protected float scaleX;
        protected float scaleY;
        private string id = string.Empty;
        protected Pen blackPen = new Pen(Color.Black);
        protected Pen redPen = new Pen(Color.Red);

        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        public TreeNode Left { get; set; }  // left child
        public TreeNode Right { get; set; } // right child
        /// <summary>
        /// Merge2TreeNodes always sets both children, and the recursive methods here assume both
        /// exist on any non-leaf.
        /// </summary>
        public bool IsLeaf
        {
            get
            {
                return Left == null && Right == null;
            }
        }
        public GeneralMatrix Data { get; set; }
        /// <summary>
        /// When set, GetDataList uses this instead of Data for a leaf.
        /// </summary>
        public GeneralMatrix SubspaceData { get; set; }
        public GeneralMatrix Proximities { get; set; }
        /// <summary>
        /// Merge distance for internal nodes and 0 for leaves from Initialize; SetupTreeNodes
        /// overwrites it with a 0–1 value.
        /// </summary>
        public double Proximity { get; set; }
        public bool ReverseProximity { get; set; }
        public double Location { get; set; } // displayed position in tree between 0 and 1
        public Range Range { get; set; }
        public int ClusterIndex { get; set; }
        /// <summary>
        /// Number of leaves under this node: 1 for a leaf and the children's sum after a merge.
        /// </summary>
        public int N { get; set; }
        public bool ConstrainParentChild { get; set; }

        public TreeNode(GeneralMatrix data)
        {
            this.Data = data;   //We need the feature vectors for calculating class centers.
        }
        /// <summary>
        /// Appends leaf vectors in left-to-right order. GetDataList is not virtual, so a call
        /// through a BayesianTreeNode reference binds to a GetDataList declared by that type, if
        /// there is one, instead of this method.
        /// </summary>
        public void GetDataList( List<GeneralMatrix> dataList)
        {
            if (!IsLeaf)
            {
                BayesianTreeNode leftNode = Left as BayesianTreeNode;
                if (leftNode != null)
                {
                   leftNode.GetDataList(dataList);
                }
                else
                {
                    Left.GetDataList(dataList);
                }
                
                BayesianTreeNode rightNode = Right as BayesianTreeNode;
                if (rightNode != null)
                {
                    rightNode.GetDataList(dataList);
                }
                else
                {
                    Right.GetDataList(dataList);
                }
            }
            else
            {
                GeneralMatrix leafData = (SubspaceData != null) ? SubspaceData : Data; 
                dataList.Add(leafData);
            }
        }

        /// <summary>
        /// Each child's own Draw call sets that child's scale before its points are computed;
        /// leaves draw nothing.
        /// </summary>
        public virtual void Draw(Graphics g, Rectangle rectangle)
        {
            scaleX = rectangle.Width;
            scaleY = rectangle.Height;
            if (!IsLeaf)
            {
                PointF[] points = GetDrawPoints();
                g.DrawLines(blackPen, points);
                Left.Draw(g, rectangle);
                Right.Draw(g, rectangle);
            }
        }

        /// <summary>
        /// Order matters: proximities are normalized first, and leaf locations must exist before
        /// parents are placed from them.
        /// </summary>
        public void SetupTreeNodes()
        {
            SetTreeProximities();
            SetLeavesLocations();
            SetTreeNodesLocations();
        }

        /// <summary>
        /// Reads every row of column 0 of each leaf's Data; the caller seeds min and max, for
        /// example with double.MaxValue and double.MinValue.
        /// </summary>
        public void GetDataMinMax(ref double min, ref double max)
        {
            if (IsLeaf)
            {
                int n = Data.RowDimension;
                for (int i = 0; i < n; i++)
                {
                    double v = Data.GetElement(i, 0);
                    if (v > max)
                    {
                        max = v;
                    }
                    if (v < min)
                    {
                        min = v;
                    }
                }
                return;
            }
            Left.GetDataMinMax(ref min, ref max);
            Right.GetDataMinMax(ref min, ref max);
        }

        public void GetLeaves(List<TreeNode> leaves)
        {
            if (IsLeaf)
            {
                leaves.Add(this);
            }
            else
            {
                Left.GetLeaves(leaves);
                Right.GetLeaves(leaves);
            }
        }

        private void SetLeavesLocations()
        {
            List<TreeNode> leaves = new List<TreeNode>();
            GetLeaves(leaves);
            // Leaves get the centers of equal slots, so 4 leaves get 0.125, 0.375, 0.625 and
            // 0.875.
            double size = 1.0 / leaves.Count;
            double current = size / 2.0;
            for (int i = 0; i < leaves.Count; i++)
            {
                leaves[i].Location = current;
                leaves[i].Range = new Range(current, current);
                current += size;
            }
        }

        /// <summary>
        /// Runs post-order so children are placed first; a parent sits midway between its children,
        /// and its Range covers both children's Ranges.
        /// </summary>
        private void SetTreeNodesLocations()
        {
            if (!IsLeaf)
            {
                Left.SetTreeNodesLocations();
                Right.SetTreeNodesLocations();
                Location = (Left.Location + Right.Location) / 2.0;
                Range = new Range(Math.Min(Left.Range.Min, Right.Range.Min), Math.Max(Left.Range.Max, Right.Range.Max));
            }
        }

        /// <summary>
        /// The arguments are crossed: max starts at double.MaxValue and binds to the callee's min,
        /// so it ends as the smallest proximity, while min ends as the largest. The second call
        /// crosses them back, so NormalizeTreeProximities receives (smallest, largest).
        /// </summary>
        protected virtual void SetTreeProximities()
        {
            double min = double.MinValue;
            double max = double.MaxValue;
            GetTreeProximitiesMinMax(ref max, ref min);
            NormalizeTreeProximities(max, min);
        }

        protected virtual void GetTreeProximitiesMinMax(ref double min, ref double max)
        {
            if (Proximity > max)
            {
                max = Proximity;
            }
            if (Proximity < min)
            {
                min = Proximity;
            }
            if (!IsLeaf)
            {
                Left.GetTreeProximitiesMinMax(ref min, ref max);
                Right.GetTreeProximitiesMinMax(ref min, ref max);
            }
        }

        /// <summary>
        /// Maps this node first and then its children, so the spacing check compares mapped values.
        /// With ConstrainParentChild, a parent within 0.03 of a child takes that child's value and
        /// the child drops by 0.03: parent 0.5 and right 0.49 become parent 0.49 and right 0.46.
        /// </summary>
        protected virtual void NormalizeTreeProximities(double min, double max)
        {
            MapProximity(min, max);
            if (!IsLeaf)
            {
                //Quick and dirty fix for proximity issue where child is further away than parent
                Left.NormalizeTreeProximities(min, max);
                Right.NormalizeTreeProximities(min, max);
                if (ConstrainParentChild)
                {
                    if (Proximity - Right.Proximity < 0.03)
                    {
                        Proximity = Right.Proximity;
                        Right.Proximity -= 0.03;
                    }
                    if (Proximity - Left.Proximity < 0.03)
                    {
                        Proximity = Left.Proximity;
                        Left.Proximity -= 0.03;
                    }
                }
            }
        }

        //Maps actual proximity to an index between 0 and 1 so it can be located
        //at an appropriate place in the range scaledY to 0.
        private void MapProximity(double min, double max)
        {
            // Example: a range of 2 to 8 maps 5 to (5 − 2)/6 = 0.5; in reverse mode, a range of −9
            // to 0 maps −3 to (0 − (−3))/9 ≈ 0.333.
            double divisor = (max - min);
            if (!ReverseProximity)
            {
                Proximity -= min;
            }
            else //reverse the proximity values  0, -3, -6, -9  become 0, 3, 6, 9
            {
                Proximity = max - Proximity;
            }
            Proximity /= divisor;
        }

        /// <summary>
        /// Returns a bracket that starts at the left child's depth, runs across to this node's
        /// depth, down to the right child's row and back out to the right child. x = (1 −
        /// proximity)·width, so a node mapped to 0 sits at the right edge and one mapped to 1 at
        /// the left edge; y = location·height.
        /// </summary>
        protected virtual PointF[] GetDrawPoints()
        {
            PointF[] points = new PointF[4];
            points[0].X = (1 - (float)Left.Proximity) * scaleX;
            points[0].Y = (float)Left.Location * scaleY;
            points[1].X = (1 - (float)Proximity) * scaleX;
            points[1].Y = (float)Left.Location * scaleY;
            points[2].X = (1 - (float)Proximity) * scaleX;
            points[2].Y = (float)Right.Location * scaleY;
            points[3].X = (1 - (float)Right.Proximity) * scaleX;
            points[3].Y = (float)Right.Location * scaleY;
            return points;
        }
    }
}

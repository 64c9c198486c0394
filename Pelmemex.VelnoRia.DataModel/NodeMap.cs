using System;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// Maps each element's local node numbers to global node numbers on a row-major node lattice.
    /// </summary>
    public class NodeMap
    {
        private int n;
        private int m;
        private int nen;
        private int numberOfElements;
        private int numberOfNodes;
        private int[,] localToGlobal;
        public int[,] LocalToGlobal
        {
            get
            {
                return this.localToGlobal;
            }
        }
        public int NumberOfNodes
        {
            get
            {
                return this.numberOfNodes;
            }
        }

        public NodeMap(int n, int m, int nen)
        {
            this.n = n;
            this.m = m;
            this.nen = nen;
            this.numberOfElements = this.n * this.m;
            if (nen == 4)
            {
                // A lattice of (n+1) by (m+1) nodes. For example, n = m = 2 gives 9 nodes.
                this.numberOfNodes = (this.n + 1) * (this.m + 1);
                Generate4NodeBicubicHermiteElementMapping();
            }
            else if (nen == 9)
            {
                var n9 = this.n * 2 + 1;
                var m9 = this.m * 2 + 1;
                // Corners, edge midpoints and centres form a (2n+1) by (2m+1) lattice. For
                // example, n = 2 and m = 3 give 5 * 7 = 35 nodes.
                this.numberOfNodes = n9 * m9;
                Generate9NodeLagrageElementMapping();
            }
            else
            {
                throw new Exception("Number of element nodes not supported!");
            }
        }

        private void Generate4NodeBicubicHermiteElementMapping()
        {
            // Total number of elements = n * m
            localToGlobal = new int[this.numberOfElements, nen];
            int count = 0;
            for (int i = 0; i < n; i++)
            {
                // For each row
                var firstOne = (m + 1) * i;
                for (int j = 0; j < m; j++)
                {
                    // For each column
                    var index = firstOne + j;
                    localToGlobal[count, 0] = index;
                    localToGlobal[count, 1] = index + 1;
                    // The row stride here uses m + 1 nodes, the lattice width.
                    localToGlobal[count, 2] = index + (m + 1) + 1;
                    localToGlobal[count, 3] = index + (m + 1);
                    count++;
                }
            }
        }

        private void Generate9NodeLagrageElementMapping()
        {
            // Total number of elements = n * m
            localToGlobal = new int[numberOfElements, nen];
            // The lattice row stride is built from m, which sets the element columns. Each
            // element steps 2 nodes across and 2 * n9 nodes down. For example, with n = m = 1, n9
            // = 3 and element 0 has corners 0, 2, 8, 6 and centre 4.
            var n9 = m * 2 + 1;
            int count = 0;
            for (int i = 0; i < n; i++)
            {
                // For each row of 9-node elements
                var firstOneInARow = n9 * 2 * i;
                for (int j = 0; j < m; j++)
                {
                    // For each column of 9-node elements
                    var multiplier = 2 * j;
                    var firstIndexInThis9NodeElement = firstOneInARow + multiplier;
                    localToGlobal[count, 0] = firstIndexInThis9NodeElement;
                    localToGlobal[count, 1] = firstIndexInThis9NodeElement + 2;
                    // Local nodes 2 and 3 are two lattice rows further on, so local "upper" nodes
                    // fall in the next lattice rows.
                    localToGlobal[count, 2] = firstIndexInThis9NodeElement + n9 * 2 + 2;
                    localToGlobal[count, 3] = firstIndexInThis9NodeElement + n9 * 2;
                    localToGlobal[count, 4] = firstIndexInThis9NodeElement + 1;
                    localToGlobal[count, 5] = firstIndexInThis9NodeElement + n9 + 2;
                    localToGlobal[count, 6] = firstIndexInThis9NodeElement + n9 * 2 + 1;
                    localToGlobal[count, 7] = firstIndexInThis9NodeElement + n9;
                    localToGlobal[count, 8] = firstIndexInThis9NodeElement + n9 + 1;
                    count++;
                }
            }
        }

        /// <summary>
        /// Get local node index for a global node within an element.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="N"></param>
        /// <returns></returns>
        public int GlobalNodeToLocalNodeIndex(int e, int N)
        {
            for (int i = 0; i < nen; i++)
            {
                if (localToGlobal[e, i] == N)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

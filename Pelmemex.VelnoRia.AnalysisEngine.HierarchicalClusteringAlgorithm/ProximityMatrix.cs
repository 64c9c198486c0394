/*
 * Stores pairwise proximities for n items as a jagged lower triangle, where row i holds the
 * entries for columns 0 to i−1. The indexer hides the triangle by swapping indices, so [i, j] and
 * [j, i] reach the same cell and the diagonal reads as 0. After a merge, RemovePair shrinks the
 * matrix by one: it drops two items, shifts the survivors down and leaves a zero-filled last row
 * for the merged item.
 */
namespace Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm
{
    public class ProximityMatrix
    {
        /// <summary>
        /// proximities[i] has i entries, and proximities[0] stays null.
        /// </summary>
        private double[][] proximities;
        /// <summary>
        /// Snapshot of the old triangle, read by RemovePair while it builds the smaller one.
        /// </summary>
        private double[][] copy;

        /// <summary>
        /// Example: [1, 3] and [3, 1] both reach proximities[3][1]; writes to [i, i] are ignored.
        /// </summary>
        public double this[int i, int j]
        {
            get
            {
                if (i == j)
                {
                    return 0;
                }
                else if (i < j)
                {
                    return proximities[j][i];
                }
                else
                {
                    return proximities[i][j];
                }
            }
            set
            {
                if (i == j)
                {
                    return;
                }
                else if (i < j)
                {
                    proximities[j][i] = value;
                }
                else
                {
                    proximities[i][j] = value;
                }
            }
        }

        public ProximityMatrix(int size)
        {
            proximities = new double[size][];
            // Only the lower triangle is stored, so "rows" have ascending numbers of entries
            for (int i = 1; i < size; i++)
            {
                proximities[i] = new double[i];
            }
        }

        /// <summary>
        /// Shrinks from n to n − 1 items. Example: with 5 items, removing 1 and 3 keeps old items
        /// 0, 2 and 4 as new 0, 1 and 2. New row 1 copies old row 2 and new row 2 copies old row 4,
        /// with columns mapped the same way, and row 3 stays zero for the merged item.
        /// </summary>
        public void RemovePair(int index1, int index2)
        {
            if (index1 == index2)
            {
                return;
            }
            // The skip logic below relies on index1 < index2.
            if (index1 > index2)
            {
                int temp = index1;
                index1 = index2;
                index2 = temp;
            }
            Copy();
            int n = proximities.Length - 1;
            proximities = new double[n][];
            for (int i = 1; i < n; i++)
            {
                proximities[i] = new double[i];
            }
            
            // Only rows 1 to n − 2 are copied; the last row belongs to the new item and is filled
            // by the caller.
            for (int i = 1; i < n - 1; i++)
            {
                // Indices below index1 map to themselves, those from index1 on skip one removed
                // item, and those reaching index2 skip both.
                int j = i;
                if (i >= index1)
                {
                    j = i + 1;
                    if (i + 1 >= index2)
                    {
                        j = i + 2;
                    }
                }
                for (int index = 0; index < i; index++)
                {
                    int k = index;
                    if (index >= index1)
                    {
                        k = index + 1;
                        if (index + 1 >= index2)
                        {
                            k = index + 2;
                        }
                    }
                    proximities[i][index] = copy[j][k];
                }
            }
        }

        private void Copy()
        {
            int n = proximities.Length;
            copy = new double[n][];
            // Only the lower triangle is stored, so "rows" have ascending numbers of entries
            // Except for the extra blank line in front
            for (int i = 1; i < n; i++)
            {
                copy[i] = new double[i];
            }
            
            for (int i = 1; i < n; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    copy[i][j] = proximities[i][j];
                }
            }
        }
    }
}

/*
 * Evaluates the four-node Hermite bicubic shape functions of a square element at one fixed local
 * point, given to the constructor. It uses them either to fill a row of a global shape matrix or
 * to interpolate from a global solution vector. Each node carries four unknowns stored
 * consecutively from global node index times four: value, slope along zai, slope along eta and
 * cross derivative. NodeMap supplies the local-to-global node numbers for the chosen element, and
 * N, dN and d2N give the factors for the four unknowns.
 */
using System;

namespace Pelmemex.VelnoRia.DataModel 
{
    // This class provides shape function interface of the Hermite Bi-Cubic axis aligned element.
    // Assumed the order of the nodes (node all together form 4 vertices of a square) is as follow:
    //        4------3
    //        |      |
    //        1------2
    public class FE_Q4HermiteShape
    {
        // Two condinates in i-j normalized unaligned element coordinate system.
        private double zai;
        private double eta;
        private double zai_2;
        private double eta_2;

        private int numberOfNodes = 4;
        private int dof = 4;     // number of degrees of freedom at a node: one pixel intensity + one 1st order derivative w.r.t. zai + one 1st order derivative w.r.t eta + one 2nd order derivative w.r.t zai and eta.

        public int NumberOfNodes
        {
            get { return numberOfNodes; }
        }
        public int NumberOfDegreesOfFreedom
        {
            get { return dof; }
        }

        /// <summary>
        /// The point is fixed for the object's life, so evaluating at another point needs a new
        /// instance.
        /// </summary>
        public FE_Q4HermiteShape((double, double) Zai)
        {
            zai = Zai.Item1;
            eta = Zai.Item2;
            zai_2 = Math.Pow(zai, 2);
            eta_2 = Math.Pow(eta, 2);
        }

        /// <summary>Compute the shape matrix on a location in an element.
        /// </summary>
        /// <param name="shapeMatrix">The matrix to be set with shape function values and then return to user.</param>
        /// <param name="elementIndex">The element index in which the given shape function value and location (zai, eta) are valid.</param>
        public void SetShapeMatrix(DotNetMatrix.GeneralMatrix shapeMatrix, int rowIndex, int elementIndex, NodeMap nodeMap, double factor = 1)
        {
            // Columns for local node k start at LocalToGlobal[element, k] * 4, so global node 5
            // fills columns 20 to 23. Those columns receive N, the zai and eta slope factors and
            // the cross factor, each scaled by factor. Values are added to what the matrix already
            // holds, so repeated calls on one row sum their contributions.
            for (int localNodeIndex = 0; localNodeIndex < numberOfNodes; localNodeIndex++)
            {
                int globalColumnIndex = nodeMap.LocalToGlobal[elementIndex, localNodeIndex] * dof;

                double[] shapeFactors = new double[4];
                shapeFactors[0] = N(localNodeIndex);
                // first order derivative factor w.r.t zai
                shapeFactors[1] = dN(localNodeIndex).Item1;
                // first order derivative factor w.r.t eta         
                shapeFactors[2] = dN(localNodeIndex).Item2;
                // Second order derivative factor w.r.t zai and eta          
                shapeFactors[3] = d2N(localNodeIndex).Item3;
                for (int d = 0; d < dof; d++)
                {
                    double temp = shapeMatrix.GetElement(rowIndex, globalColumnIndex + d) + shapeFactors[d] * factor;
                    shapeMatrix.SetElement(rowIndex, globalColumnIndex + d, temp);
                }
            }
        }

        // Use the assumed local node order.
        // Interpolate at the location Zai in the e-th element.
        public double Interpolate(DotNetMatrix.GeneralMatrix X_a, int e, NodeMap nodeMap)
        {
            // Sums the same four factors per node against the X_a entries at the column offsets
            // SetShapeMatrix uses, reading column 0 of X_a as the solution vector.
            double value = 0;
            for (int localNodeIndex = 0; localNodeIndex < numberOfNodes; localNodeIndex++)
            {
                int globalColumnIndex = nodeMap.LocalToGlobal[e, localNodeIndex] * dof;
                value += N(localNodeIndex) * X_a[globalColumnIndex, 0] + dN(localNodeIndex).Item1 * X_a[globalColumnIndex + 1, 0] + dN(localNodeIndex).Item2 * X_a[globalColumnIndex + 2, 0] + d2N(localNodeIndex).Item3 * X_a[globalColumnIndex + 3, 0];
            }

            return value;
        }

        // Shape function values at a given node.
        // N1 - N4 has order (iii) in the Hermite Bi-Cubic paper.
        public double N(int nodeIndex)
        {
            // Nodes run 0 at (-1, -1), 1 at (1, -1), 2 at (1, 1) and 3 at (-1, 1). Each value
            // function is 1 at its own node and 0 at the others: at (-1, -1), node 0 gives 4 * 1 *
            // 4 * 1 / 16 = 1, while node 1 has the factor (zai + 1)^2 = 0. Other indices give NaN.
            if (nodeIndex == 0)
            {
                return (zai_2 - 2 * zai + 1) * (zai + 2) * (eta_2 - 2 * eta + 1) * (eta + 2) / 16.0;
            }
            else if (nodeIndex == 1)
            {
                return -(zai_2 + 2 * zai + 1) * (zai - 2) * (eta_2 - 2 * eta + 1) * (eta + 2) / 16.0;
            }
            else if (nodeIndex == 2)
            {
                return (zai_2 + 2 * zai + 1) * (zai - 2) * (eta_2 + 2 * eta + 1) * (eta - 2) / 16.0;
            }
            else if (nodeIndex == 3)
            {
                return -(zai_2 - 2 * zai + 1) * (zai + 2) * (eta_2 + 2 * eta + 1) * (eta - 2) / 16.0;
            }
            else
            {
                return Double.NaN;
            }
        }

        // First order derivatives w.r.t zai and eta.
        public (double, double) dN(int nodeIndex)
        {
            // These factors vanish at every node, yet their slope at their own node is 1. For node
            // 0, (zai - 1)^2 (zai + 1) / 4 has derivative 1 at zai = -1, and the eta part (eta -
            // 1)^2 (eta + 2) / 4 equals 1 at eta = -1.
            if (nodeIndex == 0)
            {
                double dN1_dzai = (zai_2 - 2 * zai + 1) * (zai + 1) * (eta_2 - 2 * eta + 1) * (eta + 2) / 16.0;
                double dN1_deta = (zai_2 - 2 * zai + 1) * (zai + 2) * (eta_2 - 2 * eta + 1) * (eta + 1) / 16.0;
                return (dN1_dzai, dN1_deta);
            }
            else if (nodeIndex == 1)
            {
                double dN2_dzai = (zai_2 + 2 * zai + 1) * (zai - 1) * (eta_2 - 2 * eta + 1) * (eta + 2) / 16.0;
                double dN2_deta = -(zai_2 + 2 * zai + 1) * (zai - 2) * (eta_2 - 2 * eta + 1) * (eta + 1) / 16.0;
                return (dN2_dzai, dN2_deta);
            }
            else if (nodeIndex == 2)
            {
                double dN3_dzai = -(zai_2 + 2 * zai + 1) * (zai - 1) * (eta_2 + 2 * eta + 1) * (eta - 2) / 16.0;
                double dN3_deta = -(zai_2 + 2 * zai + 1) * (zai - 2) * (eta_2 + 2 * eta + 1) * (eta - 1) / 16.0;
                return (dN3_dzai, dN3_deta);
            }
            else if (nodeIndex == 3)
            {
                double dN4_dzai = -(zai_2 - 2 * zai + 1) * (zai + 1) * (eta_2 + 2 * eta + 1) * (eta - 2) / 16.0;
                double dN4_deta = (zai_2 - 2 * zai + 1) * (zai + 2) * (eta_2 + 2 * eta + 1) * (eta - 1) / 16.0;
                return (dN4_dzai, dN4_deta);
            }
            else
            {
                return (Double.NaN, Double.NaN);
            }
        }

        // Second order derivative w.r.t (zai, eta) at each node.
        public (double, double, double) d2N(int nodeIndex)
        {
            // Only the third item is computed; the first two stay NaN, and SetShapeMatrix and
            // Interpolate read only Item3. For node 0 it is (zai - 1)^2 (zai + 1) / 4 times (eta -
            // 1)^2 (eta + 1) / 4, the product of the two one-dimensional slope factors.
            double d2N_dzai = Double.NaN;
            double d2N_deta = Double.NaN;
            if (nodeIndex == 0)
            {
                double d2N1_dzaideta = (zai_2 - 2 * zai + 1) * (zai + 1) * (eta_2 - 2 * eta + 1) * (eta + 1) / 16.0;
                return (d2N_dzai, d2N_deta, d2N1_dzaideta);
            }
            else if (nodeIndex == 1)
            {
                double d2N2_dzaideta = (zai_2 + 2 * zai + 1) * (zai - 1) * (eta_2 - 2 * eta + 1) * (eta + 1) / 16.0;
                return (d2N_dzai, d2N_deta, d2N2_dzaideta);
            }
            else if (nodeIndex == 2)
            {
                double d2N3_dzaideta = (zai_2 + 2 * zai + 1) * (zai - 1) * (eta_2 + 2 * eta + 1) * (eta - 1) / 16.0;
                return (d2N_dzai, d2N_deta, d2N3_dzaideta);
            }
            else if (nodeIndex == 3)
            {
                double d2N4_dzaideta = (zai_2 - 2 * zai + 1) * (zai + 1) * (eta_2 + 2 * eta + 1) * (eta - 1) / 16.0;
                return (d2N_dzai, d2N_deta, d2N4_dzaideta);
            }
            else
            {
                return (Double.NaN, Double.NaN, Double.NaN);
            }
        }
    }
}

using DotNetMatrix;
using System;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// 2D finite element that has Q9 bi-quadratic Lagrange interpolants that
    /// can interpolate the value within the body of the element (4) using n9
    /// value that has been calculated at its nodes plus the value calculated
    /// at the center of the element.
    /// </summary>
    public class FE_BiquadraticQ9
    {
        /// <summary>
        /// Local node order for N, dN and d2N, which must match NodeMap's local index order: 0–3
        /// corners (lower left, lower right, upper right, upper left), 4–7 edge midpoints (bottom,
        /// right, top, left), 8 centre.
        /// </summary>
        private double zai; // Zai is a natural coordinate : -1 <= zai <= +1
        private double eta; // Eta is a natural coordinate : -1 <= eta <= +1
        private double zai_2; // Zai to the power of 2
        private double eta_2; // Eta to the power of 2
        public int NumberOfNodes
        {
            get
            {
                return this.numberOfNodes;
            }
        }
        private int numberOfNodes = 9;
        public FE_BiquadraticQ9((double Zai, double Eta) Zai)
        {
            zai = Zai.Zai;
            eta = Zai.Eta;
            zai_2 = Math.Pow(zai, 2); // x
            eta_2 = Math.Pow(eta, 2); // y
        }

        /// <summary>
        /// Adds to the existing row entries instead of overwriting them, so calls for elements
        /// sharing a data point build up one row.
        /// </summary>
        public void SetShapeMatrix(GeneralMatrix shapeMatrix, int rowIndex, int elementIndex, NodeMap nodeMap, double factor = 1.0)
        {
            for (int i = 0; i < numberOfNodes; i++)
            {
                var globalColumnIndex = nodeMap.LocalToGlobal[elementIndex, i];
                var value = shapeMatrix.GetElement(rowIndex, globalColumnIndex);
                value += N(i) * factor;
                shapeMatrix.SetElement(rowIndex, globalColumnIndex, value);
            }
        }

        public void SetShapeMatrixConstantSlopeConstraint(GeneralMatrix shapeMatrix, int rowIndex, int elementIndex, NodeMap nodeMap, double factor, int derivativeIndex)
        {
            for (int i = 0; i < numberOfNodes; i++)
            {
                var globalColumnIndex = nodeMap.LocalToGlobal[elementIndex, i];
                var value = shapeMatrix.GetElement(rowIndex, globalColumnIndex);
                (var Nzz, var Nee, var Nze) = d2N(i);
                // derivativeIndex 0 picks the second derivative in zai. Any other value picks the
                // one in eta.
                var x = derivativeIndex == 0 ? Nzz : Nee;
                value += x * factor;
                shapeMatrix.SetElement(rowIndex, globalColumnIndex, value);
            }
        }

        public double Interpolate(GeneralMatrix X_a, int e, NodeMap nodeMap)
        {
            double yHat = 0; // interpolated value at a specified location in an element
            for (int i = 0; i < numberOfNodes; i++)
            {
                var globalIndex = nodeMap.LocalToGlobal[e, i];
                yHat += N(i) * X_a[globalIndex, 0];
            }

            return yHat;
        }

        /// <summary>
        /// Each function is 1 at its own node and 0 at the other eight. For example, N(8) at (0,0)
        /// is 1 and every corner function there is 0. The nine values sum to 1 everywhere. An index
        /// outside 0–8 gives NaN.
        /// </summary>
        public double N(int nodeIndex)
        {
            // lower left node
            if (nodeIndex == 0)
            {
                return (zai_2 - zai) * (eta_2 - eta) / 4;
            }

            // lower right node
            if (nodeIndex == 1)
            {
                return (zai_2 + zai) * (eta_2 - eta) / 4;
            }

            // upper right node
            if (nodeIndex == 2)
            {
                return (zai_2 + zai) * (eta_2 + eta) / 4;
            }

            // upper left node
            if (nodeIndex == 3)
            {
                return (zai_2 - zai) * (eta_2 + eta) / 4;
            }

            // bottom boundary node
            if (nodeIndex == 4)
            {
                return (1 - zai_2) * (eta_2 - eta) / 2;
            }

            // right boundary node
            if (nodeIndex == 5)
            {
                return (zai_2 + zai) * (1 - eta_2) / 2;
            }

            // top boundary node
            if (nodeIndex == 6)
            {
                return (1 - zai_2) * (eta_2 + eta) / 2;
            }

            // left boundary node
            if (nodeIndex == 7)
            {
                return (zai_2 - zai) * (1 - eta_2) / 2;
            }

            // center node
            if (nodeIndex == 8)
            {
                return (1 - zai_2) * (1 - eta_2);
            }

            return double.NaN;
        }

        /// <summary>
        /// Returns the partial derivatives in zai and eta of N(nodeIndex), in natural coordinates,
        /// not scaled by element size.
        /// </summary>
        public (double, double) dN(int nodeIndex)
        {
            // lower left node
            if (nodeIndex == 0)
            {
                double x = (2 * zai - 1) * (eta_2 - eta) / 4;
                double y = (zai_2 - zai) * (2 * eta - 1) / 4;
                return (x, y);
            }

            // lower right node
            if (nodeIndex == 1)
            {
                double x = (2 * zai + 1) * (eta_2 - eta) / 4;
                double y = (zai_2 + zai) * (2 * eta - 1) / 4;
                return (x, y);
            }

            // upper right node
            if (nodeIndex == 2)
            {
                double x = (2 * zai + 1) * (eta_2 + eta) / 4;
                double y = (zai_2 + zai) * (2 * eta + 1) / 4;
                return (x, y);
            }

            // upper left node
            if (nodeIndex == 3)
            {
                double x = (2 * zai + -1) * (eta_2 + eta) / 4;
                double y = (zai_2 - zai) * (2 * eta + 1) / 4;
                return (x, y);
            }

            // bottom boundary node
            if (nodeIndex == 4)
            {
                double x = -zai * (eta_2 - eta);
                double y = (1 - zai_2) * (2 * eta - 1) / 2;
                return (x, y);
            }

            // right boundary node
            if (nodeIndex == 5)
            {
                double x = (2 * zai + 1) * (1 - eta_2) / 2;
                double y = -(zai_2 + zai) * eta;
                return (x, y);
            }

            // top boundary node
            if (nodeIndex == 6)
            {
                double x = -zai * (eta_2 + eta);
                double y = (1 - zai_2) * (2 * eta + 1) / 2;
                return (x, y);
            }

            // left boundary node
            if (nodeIndex == 7)
            {
                double x = (2 * zai - 1) * (1 - eta_2) / 2;
                double y = (zai_2 - zai) * -eta;
                return (x, y);
            }

            // center node
            if (nodeIndex == 8)
            {
                double x = -2 * zai * (1 - eta_2);
                double y = (1 - zai_2) * -2 * eta;
                return (x, y);
            }

            return (double.NaN, double.NaN);
        }

        /// <summary>
        /// Returns the second derivatives in zai and in eta, plus a mixed term that is always
        /// returned as 0.
        /// </summary>
        public (double, double, double) d2N(int nodeIndex)
        {
            // lower left node
            if (nodeIndex == 0)
            {
                double x = (eta_2 - eta) / 2;
                double y = (zai_2 - zai) / 2;
                return (x, y, 0);
            }

            // lower right node
            if (nodeIndex == 1)
            {
                double x = (eta_2 - eta) / 2;
                double y = (zai_2 + zai) / 2;
                return (x, y, 0);
            }

            // upper right node
            if (nodeIndex == 2)
            {
                double x = (eta_2 + eta) / 2;
                double y = (zai_2 + zai) / 2;
                return (x, y, 0);
            }

            // upper left node
            if (nodeIndex == 3)
            {
                double x = (eta_2 + eta) / 2;
                double y = (zai_2 - zai) / 2;
                return (x, y, 0);
            }

            // bottom boundary node
            if (nodeIndex == 4)
            {
                double x = -(eta_2 - eta);
                double y = 1 - zai_2;
                return (x, y, 0);
            }

            // right boundary node
            if (nodeIndex == 5)
            {
                double x = 1 - eta_2;
                double y = -(zai_2 + zai);
                return (x, y, 0);
            }

            // top boundary node
            if (nodeIndex == 6)
            {
                double x = -(eta_2 + eta);
                double y = 1 - zai_2;
                return (x, y, 0);
            }
            // left boundary node
            if (nodeIndex == 7)
            {
                double x = 1 - eta_2;
                double y = -(zai_2 - zai);
                return (x, y, 0);
            }

            // center node
            if (nodeIndex == 8)
            {
                double x = -2 * (1 - eta_2);
                double y = -2 * (1 - zai_2);
                return (x, y, 0);
            }

            return (double.NaN, double.NaN, double.NaN);
        }
    }
}

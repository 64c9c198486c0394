/*
 * Evaluates a surface over the square [-1, 1] x [-1, 1] as a weighted sum of sixteen cubic shape
 * functions, with the weights held in u. Each evaluation first writes a location through the Zai
 * setter, which also caches the squared coordinates. It then calls N for each of the sixteen
 * indices, so N always works on the last location written. GenerateSurface samples the surface on
 * a grid and keeps that grid, which GetLastError later subtracts from data of the same size.
 * Normalize rescales u in place so the surface averages one.
 */
using System;
using System.Drawing;

namespace Pelmemex.VelnoRia.DataModel 
{
    public class BicubicSurface
    {
        /// <summary>
        /// zai and eta are the current evaluation point, and zai_2 and eta_2 are their squares. The
        /// Zai setter keeps all four in step, and the N1 - N16 getters read them.
        /// </summary>
        private double zai;
        private double eta;
        private double zai_2;
        private double eta_2;
        /// <summary>
        /// Holds the last grid built by GenerateSurface. It stays null until that method runs, and
        /// GetLastError reads it.
        /// </summary>
        private double[,] surface;

        public double[] u { get; set; }    // Control point variables - it must be a 1D array of length 16.
        /// <summary>
        /// Values pass through PointF, so the coordinates are held at float precision even though
        /// the fields are doubles.
        /// </summary>
        public PointF Zai
        {
            get { return new PointF((float)zai, (float)eta); }
            set
            {
                zai = value.X;
                eta = value.Y;
                zai_2 = zai * zai;
                eta_2 = eta * eta;
            }
        }
        /// <summary>
        /// Keeps the given array reference, so Normalize rescales the caller's own array.
        /// </summary>
        public BicubicSurface(double[] u)
        {
            this.u = u;
        }

        /// <summary>
        /// Maps pixel coordinates linearly onto [-1, 1]: x = 0 gives -1, x = imageWidth / 2 gives
        /// 0, and x = imageWidth gives 1, and the same holds for y. The result is the sum of N(i) *
        /// u[i] over i = 0 to 15, so u needs at least sixteen entries. The call leaves the
        /// evaluation point set to the mapped location.
        /// </summary>
        public double CalculateValueFromImagePixelCoordinates(double x, double y, double imageWidth, double imageHeight)
        {
            double zai = x / imageWidth * 2 - 1;
            double eta = y / imageHeight * 2 - 1;
            Zai = new PointF((float)zai, (float)eta);
            int numberOfControlPoints = 16;
            double value = 0;
            for (int controlPointIndex = 0; controlPointIndex < numberOfControlPoints; controlPointIndex++)
            {
                value += N(controlPointIndex) * u[controlPointIndex];
            }

            return value;
        }

        // Normalize the surface so that the mean value is one.
        public void Normalize()
        {
            // Uses a nine-point product rule with three points per axis, at 0 and ±sqrt(3/5). Each
            // weight is the product of two one-dimensional weights, for example 5/9 * 5/9 = 25/81
            // for a corner point. The nine weights sum to 4, the area of the square.
            int nInt = 9;
            float temp = (float)Math.Sqrt(3.0 / 5.0);
            PointF[] sampleLocationsByNormalizedCoordinates = { new PointF(-temp, -temp), new PointF(0, -temp), new PointF(temp, -temp), new PointF(-temp, 0), new PointF(0, 0), new PointF(temp, 0), new PointF(-temp, temp), new PointF(0, temp), new PointF(temp, temp) };
            double[] weightFactors = { 0.30864197530864196, 0.4938271604938272, 0.30864197530864196, 0.4938271604938272, 0.7901234567901234, 0.4938271604938272, 0.30864197530864196, 0.4938271604938272, 0.30864197530864196 };
            int n = 4;
            double nodalValuesMultipledByIntegralWeights = 0;
            for (int k = 0; k < nInt; k++)
            {
                Zai = sampleLocationsByNormalizedCoordinates[k];
                double nodalValue = 0;
                for (int nI = 0; nI < n * n; nI++)
                {
                    nodalValue += N(nI) * u[nI];
                }
                nodalValuesMultipledByIntegralWeights += weightFactors[k] * nodalValue;
            }
            // Dividing the weighted sum of surface values by 4, the area of the square, gives the
            // mean value. Every u entry is then divided by that mean, so a mean of zero would turn
            // every entry infinite or NaN.
            double nodalValuesMultipledByIntegralWeightsAverage = nodalValuesMultipledByIntegralWeights / n;
            for (int m = 0; m < n * n; m++)
            {
                u[m] /= nodalValuesMultipledByIntegralWeightsAverage;
            }
        }

        // Generate a surface of the given dimensions.
        public double[,] GenerateSurface(int row, int column)
        {
            // Replaces the stored surface, so a later GetLastError compares data against this
            // grid.
            surface = new double[row, column];
            int n = 4;
            // Sets the spacing so the sample points cover -1 to 1 inclusive. For example, column =
            // 5 gives deltaX = 0.5, and zai takes -1, -0.5, 0, 0.5 and 1. Rows step eta and
            // columns step zai. With a single row or column the spacing is infinite, but only the
            // -1 point is then evaluated.
            double deltaX = 2.0 / (column - 1);
            double deltaY = 2.0 / (row - 1);
            double eta = -1;
            for (int r = 0; r < row; r++)
            {
                double zai = -1;
                for (int c = 0; c < column; c++)
                {
                    Zai = new PointF((float)zai, (float)eta);
                    surface[r, c] = 0;
                    for (int nI = 0; nI < n * n; nI++)
                    {
                        surface[r, c] += N(nI) * u[nI];
                    }
                    zai += deltaX;
                }
                eta += deltaY;
            }

            return surface;
        }

        // Return the last error surface so that user can witness the last calculation error in the least square process.
        public double[,] GetLastError(double[,] data)
        {
            // data must be at least as large as the last generated surface in both dimensions. NaN
            // entries count as zero error, and every other entry gives data minus surface.
            int rows = data.GetLength(0);
            int columns = data.GetLength(1);
            double[,] errorSurface = new double[rows, columns];
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    if (!Double.IsNaN(data[row, column]))
                    {
                        errorSurface[row, column] = data[row, column] - surface[row, column];
                    }
                    else
                    {
                        errorSurface[row, column] = 0;
                    }
                }
            }

            return errorSurface;
        }

        #region Shape Functions
        // N1 - N16 has order (iv) in the Hermite Bi-Cubic paper
        // Shape functions N1 - N4 for the four corner nodes.
        internal double N(int nodeIndex)
        {
            if (nodeIndex == 0)
            {
                return N1;
            }
            else if (nodeIndex == 1)
            {
                return N2;
            }
            else if (nodeIndex == 2)
            {
                return N3;
            }
            else if (nodeIndex == 3)
            {
                return N4;
            }
            else if (nodeIndex == 4)
            {
                return N5;
            }
            else if (nodeIndex == 5)
            {
                return N6;
            }
            else if (nodeIndex == 6)
            {
                return N7;
            }
            else if (nodeIndex == 7)
            {
                return N8;
            }
            else if (nodeIndex == 8)
            {
                return N9;
            }
            else if (nodeIndex == 9)
            {
                return N10;
            }
            else if (nodeIndex == 10)
            {
                return N11;
            }
            else if (nodeIndex == 11)
            {
                return N12;
            }
            else if (nodeIndex == 12)
            {
                return N13;
            }
            else if (nodeIndex == 13)
            {
                return N14;
            }
            else if (nodeIndex == 14)
            {
                return N15;
            }
            else if (nodeIndex == 15)
            {
                return N16;
            }
            else
            {
                return Double.NaN;
            }
        }

        private double N1
        {
            // Each corner function is a cubic in zai times a cubic in eta. It equals 1 at its own
            // corner and 0 at the other three grid values among -1, -1/3, 1/3 and 1 on each axis.
            // For N1 at (-1, -1) the value is 2 * 8 * 2 * 8 / 256 = 1.
            get { return (1 - zai) * (9 * zai_2 - 1) * (1 - eta) * (9 * eta_2 - 1) / 256.0; }
        }
        private double N2
        {
            get { return (1 + zai) * (9 * zai_2 - 1) * (1 - eta) * (9 * eta_2 - 1) / 256.0; }
        }
        private double N3
        {
            get { return (1 - zai) * (9 * zai_2 - 1) * (1 + eta) * (9 * eta_2 - 1) / 256.0; }
        }
        private double N4
        {
            get { return (1 + zai) * (9 * zai_2 - 1) * (1 + eta) * (9 * eta_2 - 1) / 256.0; }
        }

        // Shape functions N5 - N12 for the mid-side nodes.
        private double N5
        {
            // Each mid-side function pairs a cubic that is 1 at -1/3 or 1/3 on one axis with a
            // corner cubic on the other axis. For N5 at (-1/3, -1) the value is 27 * (2/3) * (8/9)
            // * 2 * 8 / 256 = 1.
            get { return 27 * (1.0f / 3.0f - zai) * (1 - zai_2) * (1 - eta) * (9 * eta_2 - 1) / 256.0; }
        }
        private double N6
        {
            get { return 27 * (1 + zai) * (9 * zai_2 - 1) * (1.0f / 3.0f - eta) * (1 - eta_2) / 256.0; }
        }
        private double N7
        {
            get { return 27 * (1.0f / 3.0f + zai) * (1 - zai_2) * (1 + eta) * (9 * eta_2 - 1) / 256.0; }
        }
        private double N8
        {
            get { return 27 * (1 - zai) * (9 * zai_2 - 1) * (1.0f / 3.0f + eta) * (1 - eta_2) / 256.0; }
        }
        private double N9
        {
            get { return 27 * (1.0f / 3.0f + zai) * (1 - zai_2) * (1 - eta) * (9 * eta_2 - 1) / 256.0; }
        }
        private double N10
        {
            get { return 27 * (1 + zai) * (9 * zai_2 - 1) * (1.0f / 3.0f + eta) * (1 - eta_2) / 256.0; }
        }
        private double N11
        {
            get { return 27 * (1.0f / 3.0f - zai) * (1 - zai_2) * (1 + eta) * (9 * eta_2 - 1) / 256.0; }
        }
        private double N12
        {
            get { return 27 * (1 - zai) * (9 * zai_2 - 1) * (1.0f / 3.0f - eta) * (1 - eta_2) / 256.0; }
        }

        // Shape functions N13 - N16 for the inner nodes.
        private double N13
        {
            get
            {
                // Each inner function is 1 at one of the four points (±1/3, ±1/3). For N13 at
                // (-1/3, -1/3) the value is 729 * (2/3) * (8/9) * (2/3) * (8/9) / 256 = 1.
                return 729 * (1.0f / 3.0f - zai) * (1 - zai_2) * (1.0f / 3.0f - eta) * (1 - eta_2) / 256.0;
            }
        }
        private double N14
        {
            get
            {
                return 729 * (1.0f / 3.0f + zai) * (1 - zai_2) * (1.0f / 3.0f - eta) * (1 - eta_2) / 256.0;
            }
        }
        private double N15
        {
            get
            {
                return 729 * (1.0f / 3.0f + zai) * (1 - zai_2) * (1.0f / 3.0f + eta) * (1 - eta_2) / 256.0;
            }
        }
        private double N16
        {
            get
            {
                return 729 * (1.0f / 3.0f - zai) * (1 - zai_2) * (1.0f / 3.0f + eta) * (1 - eta_2) / 256.0;
            }
        }
    #endregion
    }

}

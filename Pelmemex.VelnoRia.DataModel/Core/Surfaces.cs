using System;
using System.Drawing;
using DotNetMatrix;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// Biquadratic surface over the image: the 9 Q9 Lagrange shape functions of FE_BiquadraticQ9
    /// weighted by the nodal values u, in natural coordinates (-1..1 across the image). The
    /// 9-node sibling of BicubicSurface.
    /// </summary>
    public class BiquadraticSurface
    {
        public double[] u { get; set; }    // nodal values, 9 of them

        public BiquadraticSurface(double[] u)
        {
            this.u = u;
        }

        private double Value(double zai, double eta)
        {
            FE_BiquadraticQ9 element = new FE_BiquadraticQ9((zai, eta));
            double value = 0;
            for (int i = 0; i < 9; i++)
            {
                value += element.N(i) * u[i];
            }
            return value;
        }

        public double CalculateValueFromImagePixelCoordinates(double x, double y, double imageWidth, double imageHeight)
        {
            return Value(x / imageWidth * 2 - 1, y / imageHeight * 2 - 1);
        }

        /// <summary>Scales the nodal values so that the mean of the surface (3x3 Gauss quadrature) is one.</summary>
        public void Normalize()
        {
            double g = Math.Sqrt(3.0 / 5.0);
            double[] points = { -g, 0, g };
            double[] weights = { 5.0 / 9.0, 8.0 / 9.0, 5.0 / 9.0 };
            double integral = 0;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    integral += weights[i] * weights[j] * Value(points[i], points[j]);
                }
            }
            double mean = integral / 4.0;
            for (int m = 0; m < u.Length; m++)
            {
                u[m] /= mean;
            }
        }

        /// <summary>The surface sampled on a row x column grid spanning the image.</summary>
        public double[,] GenerateSurface(int row, int column)
        {
            double[,] surface = new double[row, column];
            for (int r = 0; r < row; r++)
            {
                for (int c = 0; c < column; c++)
                {
                    surface[r, c] = Value(-1 + 2.0 * c / (column - 1), -1 + 2.0 * r / (row - 1));
                }
            }
            return surface;
        }
    }

    /// <summary>The 9 biquadratic shape values at a point: one row of the least-squares design matrix.</summary>
    public class Q9Shapes
    {
        private readonly FE_BiquadraticQ9 element;

        public Q9Shapes(PointF p)
        {
            element = new FE_BiquadraticQ9((p.X, p.Y));
        }

        public void SetShapeMatrix(GeneralMatrix matrix, int row)
        {
            for (int i = 0; i < 9; i++)
            {
                matrix.SetElement(row, i, element.N(i));
            }
        }
    }

    /// <summary>The 16 bicubic shape values of BicubicSurface at a point: one row of the least-squares design matrix.</summary>
    public class Q16Shapes
    {
        private readonly BicubicSurface surface = new BicubicSurface(null);

        public Q16Shapes(PointF p)
        {
            surface.Zai = p;
        }

        public void SetShapeMatrix(GeneralMatrix matrix, int row)
        {
            for (int i = 0; i < 16; i++)
            {
                matrix.SetElement(row, i, surface.N(i));
            }
        }
    }

    /// <summary>
    /// Maps the image position of an inlet's chambers to the inlet. Rotating the image by 180
    /// degrees reverses both the sample and the reagent order; by 90 degrees the samples' (the
    /// rows at 0 degrees become reversed columns), by 270 the reagents'.
    /// </summary>
    public class SampleLocator
    {
        private readonly int count;
        private readonly bool reversed;

        public SampleLocator(ChipDefinition chipDefinition, int rotationDegrees)
        {
            count = chipDefinition.sampleContainer.iNumberOfWells;
            int r = ((rotationDegrees % 360) + 360) % 360;
            reversed = r == 90 || r == 180;
        }

        /// <summary>Sample inlet (zero based) of the sample at an image index.</summary>
        public int ImageToInlet(int imageIndex)
        {
            int i = imageIndex % count;
            return reversed ? count - 1 - i : i;
        }
    }

    /// <summary>Maps the image position of a reagent (assay) to its reagent inlet; see SampleLocator.</summary>
    public class AssayLocator
    {
        private readonly int count;
        private readonly bool reversed;

        public AssayLocator(ChipDefinition chipDefinition, int rotationDegrees)
        {
            count = chipDefinition.reagentContainer.iNumberOfWells;
            int r = ((rotationDegrees % 360) + 360) % 360;
            reversed = r == 180 || r == 270;
        }

        /// <summary>Reagent inlet (zero based) of the assay at an image index.</summary>
        public int ImageToInlet(int imageIndex)
        {
            int i = imageIndex % count;
            return reversed ? count - 1 - i : i;
        }
    }
}

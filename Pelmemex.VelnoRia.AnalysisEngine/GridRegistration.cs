// Grid registration of high-density chips (namespace Pelmemex.VelnoRia.AnalysisEngine.GridRegistration)
// and the 2-D interpolation functions the chamber finder fits chamber positions with. Written from
// the chamber finder's calls: a grid of blocks of cells is placed over the bright chamber area of
// the image (or the image region of interest), cells spread evenly.
using System;
using System.Collections.Generic;
using System.Drawing;
using DotNetMatrix;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;

namespace Pelmemex.VelnoRia.AnalysisEngine.GridRegistration
{
    /// <summary>Interpolation scheme of a cell: the node layout of its shape functions.</summary>
    public enum CellInterpolationScheme
    {
        LINEAR,
        BILINEAR,
        QUADRATIC8,
        QUADRATIC9,
        QUADRATIC12,
        QUADRATIC16,
        iBLR,
        iBCI,
        cellInterpolationSchemeAuto,
    }

    public enum InterpolationPartitionType
    {
        SingleBlockPartition,
        FourBlocksPartition,
    }

    /// <summary>Layout of the grid to register: blocks of cells of chambers, sizes in pixels.</summary>
    public class Options
    {
        public int NumberOfBlockColumns = 1;
        public int NumberOfBlockRows = 1;
        public int NumberOfCellColumns = 1;
        public int NumberOfCellRows = 1;
        public int NumberOfChamberColumns = 1;
        public int NumberOfChamberRows = 1;
        public SizeF ChamberSize;
        public SizeF CellSize;
        public SizeF ChamberSpacings;
        public Size InterBlockSpacings;
        public bool UseImageROI;
        public Rectangle ImageROI;
    }

    /// <summary>One registered cell: its centre in pixels.</summary>
    public class Cell
    {
        public PointF Center;
    }

    /// <summary>A block of cells, indexed [row, column].</summary>
    public class Block
    {
        private readonly Cell[,] m_cells;

        public Block(int rows, int columns)
        {
            m_cells = new Cell[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    m_cells[r, c] = new Cell();
        }

        public Cell this[int row, int column] { get { return m_cells[row, column]; } }
    }

    /// <summary>The blocks of the chip, indexed [row, column], registered on one image.</summary>
    public class Grid
    {
        public Options Options { get; private set; }
        private readonly BMImage m_image;
        private Rectangle m_featureROI = Rectangle.Empty;
        private Block[,] m_blocks;

        public Grid(Options options, BMImage image, CellInterpolationScheme firstScheme, CellInterpolationScheme secondScheme)
        {
            Options = options;
            m_image = image;
        }

        public Block this[int row, int column] { get { return m_blocks[row, column]; } }

        /// <summary>The area where the chambers are expected, grown by a margin on each side.</summary>
        public void SetFeatureROIWithMargins(Rectangle featureROI, int margin)
        {
            m_featureROI = Rectangle.Inflate(featureROI, margin, margin);
        }

        /// <summary>
        /// Places every block's cells: the bright chamber area inside the search region (image ROI,
        /// feature ROI or whole image) is split into the blocks, cells evenly spread in each.
        /// False when the image holds no contrast.
        /// </summary>
        public bool Registration()
        {
            ushort[] pixels = m_image.PixelData as ushort[];
            if (pixels == null) return false;
            int w = m_image.size.Width, h = m_image.size.Height;
            Rectangle search = new Rectangle(0, 0, w, h);
            if (Options.UseImageROI) search = Rectangle.Intersect(search, Options.ImageROI);
            else if (m_featureROI != Rectangle.Empty) search = Rectangle.Intersect(search, m_featureROI);
            double[] cols = new double[search.Width], rows = new double[search.Height];
            for (int y = 0; y < search.Height; y++)
                for (int x = 0; x < search.Width; x++)
                {
                    double v = pixels[(y + search.Top) * w + x + search.Left];
                    cols[x] += v;
                    rows[y] += v;
                }
            int x0, x1, y0, y1;
            if (!Span(cols, out x0, out x1) || !Span(rows, out y0, out y1)) return false;
            int bc = Options.NumberOfBlockColumns, br = Options.NumberOfBlockRows;
            int cc = Options.NumberOfCellColumns, cr = Options.NumberOfCellRows;
            double cellW = (x1 - x0 + 1.0) / (bc * cc), cellH = (y1 - y0 + 1.0) / (br * cr);
            m_blocks = new Block[br, bc];
            for (int bR = 0; bR < br; bR++)
                for (int bC = 0; bC < bc; bC++)
                {
                    Block block = new Block(cr, cc);
                    for (int r = 0; r < cr; r++)
                        for (int c = 0; c < cc; c++)
                            block[r, c].Center = new PointF(
                                (float)(search.Left + x0 + ((bC * cc) + c + 0.5) * cellW),
                                (float)(search.Top + y0 + ((bR * cr) + r + 0.5) * cellH));
                    m_blocks[bR, bC] = block;
                }
            return true;
        }

        private static bool Span(double[] profile, out int first, out int last)
        {
            double min = double.MaxValue, max = double.MinValue;
            foreach (double v in profile) { min = Math.Min(min, v); max = Math.Max(max, v); }
            double level = (min + max) / 2;
            first = Array.FindIndex(profile, v => v > level);
            last = Array.FindLastIndex(profile, v => v > level);
            return max > min && first >= 0;
        }
    }

    /// <summary>
    /// A 2-D shape-function interpolation at one point of the normalised cell [-1,1]x[-1,1]: node k
    /// has degrees of freedom 2k (x) and 2k+1 (y).
    /// </summary>
    public interface IInterpolation2D
    {
        /// <summary>Writes the shape-function values into rows 2*index (x) and 2*index+1 (y) of matrix.</summary>
        void SetShapeMatrix(GeneralMatrix matrix, int index);

        /// <summary>The interpolated point for the node values X_a (a column of 2 values per node).</summary>
        PointF Interpolate(GeneralMatrix X_a);
    }

    /// <summary>Lagrange shape functions from a node set and a polynomial basis (one monomial per node).</summary>
    public abstract class ShapeFunctionInterpolation2D : IInterpolation2D
    {
        private readonly double[] m_shape;

        protected ShapeFunctionInterpolation2D(PointF point, double[][] nodes, int[][] monomials)
        {
            int n = nodes.Length;
            // V[i][j] = monomial j at node i; shape functions N = p(point) * V^-1
            GeneralMatrix V = new GeneralMatrix(n, n);
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    V.Array[i][j] = Math.Pow(nodes[i][0], monomials[j][0]) * Math.Pow(nodes[i][1], monomials[j][1]);
            GeneralMatrix p = new GeneralMatrix(1, n);
            for (int j = 0; j < n; j++)
                p.Array[0][j] = Math.Pow(point.X, monomials[j][0]) * Math.Pow(point.Y, monomials[j][1]);
            GeneralMatrix N = p.Multiply(V.Inverse());
            m_shape = new double[n];
            for (int k = 0; k < n; k++) m_shape[k] = N.Array[0][k];
        }

        public void SetShapeMatrix(GeneralMatrix matrix, int index)
        {
            for (int k = 0; k < m_shape.Length; k++)
            {
                matrix.Array[2 * index][2 * k] = m_shape[k];
                matrix.Array[2 * index + 1][2 * k + 1] = m_shape[k];
            }
        }

        public PointF Interpolate(GeneralMatrix X_a)
        {
            double x = 0, y = 0;
            for (int k = 0; k < m_shape.Length; k++)
            {
                x += m_shape[k] * X_a.Array[2 * k][0];
                y += m_shape[k] * X_a.Array[2 * k + 1][0];
            }
            return new PointF((float)x, (float)y);
        }

        /// <summary>Tensor nodes and monomials of order n per axis (n nodes evenly on [-1,1]).</summary>
        protected static double[][] TensorNodes(int n)
        {
            List<double[]> nodes = new List<double[]>();
            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                    nodes.Add(new double[] { -1 + 2.0 * i / (n - 1), -1 + 2.0 * j / (n - 1) });
            return nodes.ToArray();
        }

        protected static int[][] TensorMonomials(int n)
        {
            List<int[]> m = new List<int[]>();
            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                    m.Add(new int[] { i, j });
            return m.ToArray();
        }

        /// <summary>Serendipity nodes of order n: the tensor nodes on the cell's edge.</summary>
        protected static double[][] EdgeNodes(int n)
        {
            return Array.FindAll(TensorNodes(n), p => Math.Abs(p[0]) == 1 || Math.Abs(p[1]) == 1);
        }
    }

    public class BilinearQ4 : ShapeFunctionInterpolation2D
    {
        public BilinearQ4(PointF point) : base(point, TensorNodes(2), TensorMonomials(2)) { }
    }

    public class BiquadraticQ9 : ShapeFunctionInterpolation2D
    {
        public BiquadraticQ9(PointF point) : base(point, TensorNodes(3), TensorMonomials(3)) { }
    }

    public class BicubicQ16 : ShapeFunctionInterpolation2D
    {
        public BicubicQ16(PointF point) : base(point, TensorNodes(4), TensorMonomials(4)) { }
    }

    public class BiquadraticQ8 : ShapeFunctionInterpolation2D
    {
        public BiquadraticQ8(PointF point)
            : base(point, EdgeNodes(3), new int[][] { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 0, 1 }, new[] { 2, 0 }, new[] { 1, 1 }, new[] { 0, 2 }, new[] { 2, 1 }, new[] { 1, 2 } }) { }
    }

    public class BicubicQ12 : ShapeFunctionInterpolation2D
    {
        public BicubicQ12(PointF point)
            : base(point, EdgeNodes(4), new int[][] { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 0, 1 }, new[] { 2, 0 }, new[] { 1, 1 }, new[] { 0, 2 }, new[] { 3, 0 }, new[] { 2, 1 }, new[] { 1, 2 }, new[] { 0, 3 }, new[] { 3, 1 }, new[] { 1, 3 } }) { }
    }
}

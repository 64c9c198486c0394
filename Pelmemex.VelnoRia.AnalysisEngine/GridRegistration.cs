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
            if (!Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer.BrightSpan(cols, out x0, out x1)
                || !Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer.BrightSpan(rows, out y0, out y1)) return false;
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

namespace Pelmemex.VelnoRia.AnalysisEngine.GridRegistration
{
    using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;

    /// <summary>
    /// Least-squares fit of chamber positions by cell shape functions over the chamber grid (one
    /// partition, or four quadrants), to put back chambers found off their place.
    /// </summary>
    public class LeastSquaresInterpolation2D
    {
        private readonly int m_rows, m_columns;
        private readonly SizeF m_nominalChamberSpacing;
        private readonly CellInterpolationScheme m_scheme;
        private readonly InterpolationPartitionType m_partition;

        public LeastSquaresInterpolation2D(int numberOfChamberRows, int numberOfChamberColumns, C2DBoxData output, SizeF nominalBlockSize,
            SizeF nominalChamberSpacing, bool isHighDensityChip, CellInterpolationScheme scheme, InterpolationPartitionType partition)
        {
            m_rows = numberOfChamberRows;
            m_columns = numberOfChamberColumns;
            m_nominalChamberSpacing = nominalChamberSpacing;
            m_scheme = scheme == CellInterpolationScheme.cellInterpolationSchemeAuto ? CellInterpolationScheme.QUADRATIC16 : scheme;
            m_partition = partition;
        }

        /// <summary>
        /// Moves every chamber more than a quarter of the chamber spacing from the fitted grid to
        /// its fitted place and measures it there again. Chambers are twinColumns side by side per
        /// grid column; each twin column is fitted on its own.
        /// </summary>
        public void ResetDeviantTwinChambers(C2DBoxData output, int twinColumns, ChipRunWrapper wrapper)
        {
            int parts = m_partition == InterpolationPartitionType.FourBlocksPartition ? 2 : 1;
            int partRows = m_rows / parts, partColumns = m_columns / parts;
            for (int twin = 0; twin < twinColumns; twin++)
                for (int pr = 0; pr < parts; pr++)
                    for (int pc = 0; pc < parts; pc++)
                        ResetPart(output, twin, twinColumns, pr * partRows, pc * partColumns, partRows, partColumns, wrapper);
        }

        private void ResetPart(C2DBoxData output, int twin, int twinColumns, int row0, int column0, int rows, int columns, ChipRunWrapper wrapper)
        {
            if (rows < 4 || columns < 4) return;
            int n = rows * columns;
            Func<PointF, IInterpolation2D> create = p => m_scheme == CellInterpolationScheme.BILINEAR ? (IInterpolation2D)new BilinearQ4(p)
                : m_scheme == CellInterpolationScheme.QUADRATIC9 ? new BiquadraticQ9(p) : (IInterpolation2D)new BicubicQ16(p);
            int dof = 2 * (m_scheme == CellInterpolationScheme.BILINEAR ? 4 : m_scheme == CellInterpolationScheme.QUADRATIC9 ? 9 : 16);
            GeneralMatrix A = new GeneralMatrix(2 * n, dof), b = new GeneralMatrix(2 * n, 1);
            int k = 0;
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++, k++)
                {
                    CBoxData chamber = output.m_data[(column0 + c) * twinColumns + twin, row0 + r];
                    create(Design(r, c, rows, columns)).SetShapeMatrix(A, k);
                    b.Array[2 * k][0] = chamber.wellx;
                    b.Array[2 * k + 1][0] = chamber.welly;
                }
            GeneralMatrix X_a = A.Solve(b);
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                {
                    CBoxData chamber = output.m_data[(column0 + c) * twinColumns + twin, row0 + r];
                    PointF fitted = create(Design(r, c, rows, columns)).Interpolate(X_a);
                    if (Math.Abs(fitted.X - chamber.wellx) > m_nominalChamberSpacing.Width / 4 || Math.Abs(fitted.Y - chamber.welly) > m_nominalChamberSpacing.Height / 4)
                    {
                        chamber.wellx = (ushort)(fitted.X + 0.5f);
                        chamber.welly = (ushort)(fitted.Y + 0.5f);
                        chamber.ave = wrapper.GetWellAverage(chamber.wellx, chamber.welly);
                    }
                }
        }

        private static PointF Design(int row, int column, int rows, int columns)
        {
            return new PointF(column / (columns - 1.0f) * 2 - 1, row / (rows - 1.0f) * 2 - 1);
        }
    }
}

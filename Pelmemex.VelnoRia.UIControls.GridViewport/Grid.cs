/*
 * Maps a rows-by-columns array of blocks, each holding its own array of chambers, onto a
 * deformable quadrilateral. Every block and chamber gets a design location in the natural square
 * from -1 to 1, which a four- or nine-point Lagrange mapping of the handle array x turns into a
 * model position. The constructors fill the handles, create the blocks and then compute the
 * chamber design locations in that order, because each step reads what the previous one wrote.
 * Shape, rotation and viewport changes are pushed down to every block, and drawing walks the same
 * arrays. ConstrainChamberCenters fits a nine-point mapping to a sample of the current chamber
 * centers by least squares and pulls outlying chambers onto it, reporting progress and checking
 * for cancellation through an optional BackgroundWorker.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
    public class Grid : Quadrilateral
    {
        /// <summary>
        /// Indexed [block row, block column] and sized from NumberOfBlockRows and
        /// NumberOfBlockColumns when InitializeChildElements runs; every loop in this class walks
        /// it with those two counts.
        /// </summary>
        private Block[,] blocks;
        /// <summary>
        /// Optional; when null, progress reports are skipped and cancellation is never seen.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        public int NumberOfBlockRows { get; set; }
        public int NumberOfBlockColumns { get; set; }

        /// <summary>
        /// Chamber counts per block, not per grid; they stay 1 when the first constructor is used.
        /// </summary>
        private int numberOfChamberRows = 1;
        private int numberOfChamberColumns = 1;

        /// <summary>
        /// Physical size of one chamber in the same units as gridSize; divided by gridSize it gives
        /// the chamber half-width in design units.
        /// </summary>
        private SizeF chamberSize = SizeF.Empty;
        private SizeF gridSize = new SizeF(0f, 0f);
        private SizeF blockSize = new SizeF(0f, 0f);

        /// <summary>
        /// Fraction of a pair of even spacings (2 × spacexEven) placed between an even chamber
        /// column and the odd one after it when columns are uneven; the remaining fraction becomes
        /// the gap to the next even column, and the two gaps swap for odd block columns in the
        /// IsHD200kv_1_1 layout.
        /// </summary>
        private const float unevenColumnSpacingRatio = 0.39873418f;

        /// <summary>
        /// Exposes the array itself, so callers read or replace entries without the index clamping
        /// the indexer applies.
        /// </summary>
        public Block[,] Block { get { return blocks; } }

        /// <summary>
        /// Out-of-range indices are clamped to the nearest edge block instead of throwing, e.g.
        /// [-2, 7] on a grid of 1 row and 2 columns returns blocks[0, 1].
        /// </summary>
        public Block this[int row, int column]
        {
            get
            {
                ContrainsIndices(ref row, ref column);
                return blocks[row, column];
            }
            set
            {
                ContrainsIndices(ref row, ref column);
                blocks[row, column] = value;
            }
        }

        /// <summary>
        /// The setter stores the viewport in the base first and then hands the same instance to
        /// every block, so SetShape can repeat this propagation by assigning Viewport to itself.
        /// </summary>
        public override Viewport Viewport
        {
            get { return base.Viewport; }
            set
            {
                base.Viewport = value;
                for(int i = 0; i < NumberOfBlockRows; i++)
                {
                    for(int j = 0; j < NumberOfBlockColumns; j++)
                    {
                        blocks[i, j].Viewport = Viewport;
                    }
                }
            }
        }

        /// <summary>
        /// The getter reads the first reference handle x0[0], while the setter writes X[0] and
        /// rebuilds the handle positions around it from half of gridSize; blocks and chambers are
        /// not moved by this setter.
        /// </summary>
        public PointF Center
        {
            get { return new PointF(x0[0].X, x0[0].Y); }
            set
            {
                X[0] = value;
                float halfWidth = gridSize.Width / 2f;
                float halfHeight = gridSize.Height / 2f;
                SetInitialHandlesMaterialCoordinates(X[0], halfWidth, halfHeight);
            }
        }

        /// <summary>
        /// Changing the size only recomputes the handles around X[0]; block and chamber design
        /// locations derived from the old size are left as they are.
        /// </summary>
        public SizeF GridSize
        {
            get { return gridSize; }
            set {
                gridSize.Width = value.Width;
                gridSize.Height = value.Height;
                float halfWidth = gridSize.Width / 2f;
                float halfHeight = gridSize.Height / 2f;
                SetInitialHandlesMaterialCoordinates(X[0], halfWidth, halfHeight);
            }
        }

        /// <summary>
        /// Setting this does not re-place existing blocks or chambers.
        /// </summary>
        public SizeF BlockSize
        {
            get { return blockSize; }
            set { blockSize = value;
              
            }
        }

        /// <summary>
        /// When true, the constrain pass reports progress and can be cancelled through
        /// BackgroundWorker; when false, both are skipped even if a worker is set.
        /// </summary>
        public bool ConstrainChambersOnBackground { get; set; }

        public BackgroundWorker BackgroundWorker { get { return backgroundWorker; } set { backgroundWorker = value; } }

        /// <summary>
        /// This constructor builds the blocks with the default chamber layout before the chamber
        /// design pass runs.
        /// </summary>
        public Grid(int numberOfBlockRows, int numberOfBlockColumns, SizeF blockSize, SizeF gridSize, PointF center, float angle)
        {
            this.gridSize = gridSize;
            Angle = angle;
            NumberOfBlockRows = numberOfBlockRows;
            NumberOfBlockColumns = numberOfBlockColumns;
            // X must exist with the center in slot 0 before the handle coordinates are set up from
            // it.
            X = new PointF[10];
            X[0] = center;
            float halfWidth = this.gridSize.Width / 2f;
            float halfHeight = this.gridSize.Height / 2f;
            SetInitialHandlesMaterialCoordinates(X[0], halfWidth, halfHeight);
            // The deformed handles x start as a copy of the reference positions x0, and the
            // Lagrange mappings in InitializeChildElements read x, so this copy has to come first.
            u = new PointF[TotalHandles];
            x = new PointF[10];
            for (int i = 0; i < TotalHandles; i++)
            {
                x[i] = x0[i];
            }

            // BlockSize must be set before InitializeChildElements, which derives block spacing
            // from it.
            BlockSize = blockSize;
            InitializeChildElements();
     
            bool unevenColumns = false; //controlled by follow-on constructor
            // With chamber counts left at 1 and an empty chamber size, cw and ch are 0, so each
            // block gets one chamber at its minimum design corner (ix - halfWidth, jy -
            // halfHeight).
            SetDesignLocationsForUniformLagrangeInterpolatedMaterialConfiguration(unevenColumns);
        }

        /// <summary>
        /// Same set-up order as the first constructor, with chamber counts, chamber size and the
        /// uneven-column choice supplied; the chamber fields must be stored before
        /// InitializeChildElements, which passes them to every new Block.
        /// </summary>
        public Grid(int numberOfBlockRows,
                        int numberOfBlockColumns,
                        SizeF blockSize,
                        SizeF gridSize,
                        PointF center,
                        float angle,
                        int numberOfChamberRows,
                        int numberOfChamberColumns,
                        SizeF chamberSize,
                        bool unevenColumns)
        {
  
            this.gridSize = gridSize;
            Angle = angle;
            NumberOfBlockRows = numberOfBlockRows;
            NumberOfBlockColumns = numberOfBlockColumns;
            X = new PointF[10];
            X[0] = center;
            float halfWidth = this.gridSize.Width / 2f;
            float halfHeight = this.gridSize.Height / 2f;
            SetInitialHandlesMaterialCoordinates(X[0], halfWidth, halfHeight);
            u = new PointF[TotalHandles];
            x = new PointF[10];
            for (int i = 0; i < TotalHandles; i++)
            {
                x[i] = x0[i];
            }

            this.numberOfChamberRows = numberOfChamberRows;
            this.numberOfChamberColumns = numberOfChamberColumns;
            this.chamberSize = chamberSize;
            BlockSize = blockSize;
            InitializeChildElements();
            SetDesignLocationsForUniformLagrangeInterpolatedMaterialConfiguration(unevenColumns);
        }

        /// <summary>
        /// Re-places every block from its fixed DesignCenter through the current handles x, using
        /// the nine-point mapping only when a viewport is set and biquadratic. Any pending rotation
        /// dAngle is then pushed down: during a drag each block is rotated about x[0] and takes the
        /// same dAngle, and on finalizing the block also commits Angle + dAngle and clears its own
        /// dAngle so the rotation is not applied twice.
        /// </summary>
        public override void UpdateChildElements(bool finalizingRotate, PointF rotationCenter)
        {
            ILagrange L = null;
            if(Viewport != null && Viewport.Shape == Shape.Biquadratic)
            {
                L = new LagrangeQ9(x);
            }
            else
            {
                L = new LagrangeQ4(x);
            }
      
            for (int i = 0; i < NumberOfBlockRows; i++)
            {
                for (int j = 0; j < NumberOfBlockColumns; j++)
                {
                    PointF designCenter = blocks[i, j].DesignCenter;
                    PointF modelLocation = L.GetInteriorPoint(designCenter);
                    blocks[i, j].Center = modelLocation;

                    // calculate rotation angles
     
                    if (Math.Abs(dAngle) > EPSILON)
                    {
                        if (!finalizingRotate)
                        {                            
                            blocks [i,j].RotateFromParent(x[0],dAngle); // rotate center to desired position
                            blocks [i,j].dAngle = dAngle; // child has 100% of parent rotation
                            blocks [i,j].UpdateChildElements(finalizingRotate,x[0]);
                        }
                        else
                        {
                            blocks [i,j].FinalizeRotateFromParent(x[0],dAngle); // rotate center to desired position
                            blocks [i,j].dAngle = dAngle; // child has 100% of parent rotation
                            blocks [i,j].UpdateChildElements(finalizingRotate,x[0]);
                            // Committed only after the block's own children have been updated with
                            // the pending dAngle.
                            blocks [i,j].Angle = Angle + dAngle;
                            blocks [i,j].dAngle = 0f;                            
                        }
                    }
                    else
                    {
                        blocks [i,j].UpdateChildElements(finalizingRotate,x[0]);
                    }
                }
            }
        }

        /// <summary>
        /// For a grid the design locations set here are those of the chambers inside each block;
        /// block design centers are set earlier in InitializeChildElements.
        /// </summary>
        protected override void SetDesignLocationsForUniformLagrangeInterpolatedMaterialConfiguration(bool unevenColumns)
        {
            SetDesignLocationsForChambers(unevenColumns);
        }

        /// <summary>
        /// Writes UniformDesignCenter for every chamber in design units, where the whole grid spans
        /// -1 to 1 on each axis. The ratio r = blockSize/gridSize is the block half-width in those
        /// units, so the first block center sits at -1 + r and the others are spaced 2(1 - r)/(n -
        /// 1) apart, putting the outer block edges on -1 and 1. Example: blocks 40 wide in a grid
        /// 100 wide with 2 columns give r = 0.4 and centers -0.6 and 0.6.
        /// </summary>
        private void SetDesignLocationsForChambers(bool unevenColumns)
        {
            var grid = new SizeF(blockSize.Width / gridSize.Width, blockSize.Height / gridSize.Height);
            float halfWidth = grid.Width;
            float halfHeight = grid.Height;

            float starti = -1f + halfWidth;
            float startj = -1f + halfHeight;
            float wi = 0.0f;
            if (NumberOfBlockColumns > 1)
            {
                wi = 2f * (1f - grid.Width) / (NumberOfBlockColumns - 1);
            }
            float hj = 0.0f;
            if (NumberOfBlockRows > 1)
            {
                hj = 2f * (1f - grid.Height) / (NumberOfBlockRows - 1);
            }

            // chamberSize/gridSize is likewise the chamber half-width in design units, and
            // chambers are spread so the outer chamber edges touch the block edges. Continuing the
            // example, chambers 4 wide give cw = 0.04, and 3 chamber columns give spacing 2(0.4 -
            // 0.04)/2 = 0.36, so the block at -0.6 gets chambers at -0.96, -0.6 and -0.24.
            SizeF chamberGrid = new SizeF(chamberSize.Width / gridSize.Width, chamberSize.Height / gridSize.Height);
            float cw = chamberGrid.Width;
            float ch = chamberGrid.Height;

            float spacexEven = 0.0f;
            // A single chamber column or row leaves the spacing at 0, so every chamber in that
            // direction takes the origin coordinate.
            if (numberOfChamberColumns > 1)
            {
                spacexEven = 2f * (halfWidth - cw) / (numberOfChamberColumns - 1);
            }

            float spaceyEven = 0.0f;
            if (numberOfChamberRows > 1)
            {
                spaceyEven = 2f * (halfHeight - ch) / (numberOfChamberRows - 1);
            }

            float spacexOdd = 0.0f;
            float spacexDefect = 0.0f;
            // The two uneven gaps add up to two even spacings, so every even chamber column stays
            // where the uniform layout puts it and only the odd columns shift.
            if (unevenColumns)
            {
                spacexOdd = spacexEven * 2f * unevenColumnSpacingRatio;
                spacexDefect = spacexEven * 2f * (1f-unevenColumnSpacingRatio);
            }

            for (int i = 0; i < NumberOfBlockRows; i++)
            {
                for (int j = 0; j < NumberOfBlockColumns; j++)
                {
                    Block block = blocks[i, j];
                    float ix = starti + wi * j;
                    float jy = startj + hj * i;

                    bool even = true;
                    // Block columns alternate only in the IsHD200kv_1_1 layout, where odd block
                    // columns take the two gaps in swapped order; otherwise every block puts
                    // spacexOdd after each even chamber column.
                    if(unevenColumns && IsHD200kv_1_1())
                    {
                        even = j % 2 == 0;
                    }

                    float spacex = (even) ? spacexOdd : spacexDefect;
                    // First chamber center: the block's minimum edge moved in by one chamber
                    // half-width.
                    float xOrigin = ix - halfWidth + cw;
                    float yOrigin = jy - halfHeight + ch;

                    for (int p = 0; p < numberOfChamberRows; p++)
                    {
                        for (int q = 0; q < numberOfChamberColumns; q++)
                        {
                            float xq = 0f;
                            if (unevenColumns)
                            {
                                if(q % 2 == 0)
                                {
                                    xq = xOrigin + spacexEven * q;
                                }
                                else
                                {
                                    // An odd column is placed from the even column before it by
                                    // the uneven gap instead of by spacexEven.
                                    xq = xOrigin + spacexEven * (q - 1) + spacex;
                                }
                            }
                            else
                            {
                                xq = xOrigin + spacexEven * q;
                            }
                            
                            float yp = yOrigin + spaceyEven * p;
                            block.Chambers[p, q].UniformDesignCenter = new PointF(xq, yp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for exactly one block row and two block columns with chamber totals of 398
        /// columns and 507 rows, that is 199 chamber columns and 507 chamber rows per block; the
        /// two methods below test the same block layout with other column totals.
        /// </summary>
        private bool IsHD200kv_1_1()
        {
            return NumberOfBlockColumns == 2 && NumberOfBlockRows == 1 && numberOfChamberColumns * NumberOfBlockColumns == 398 && numberOfChamberRows * NumberOfBlockRows == 507;
        }
        private bool IsHD200kv_1_2_v_2_2()
        {
            return NumberOfBlockColumns == 2 && NumberOfBlockRows == 1 && numberOfChamberColumns * NumberOfBlockColumns == 396 && numberOfChamberRows * NumberOfBlockRows == 507;
        }
        private bool IsHD200kv_3_3()
        {
            return NumberOfBlockColumns == 2 && NumberOfBlockRows == 1 && numberOfChamberColumns * NumberOfBlockColumns == 348 && numberOfChamberRows * NumberOfBlockRows == 507;
        }

        /// <summary>
        /// Clamps into 0..count - 1; the Max calls run first, so with zero rows or columns the
        /// result is -1 and the array access that follows throws.
        /// </summary>
        private void ContrainsIndices(ref int row, ref int column)
        {
            row = Math.Max(0, row);
            column = Math.Max(0, column);
            row = Math.Min(row, NumberOfBlockRows - 1);
            column = Math.Min(column, NumberOfBlockColumns - 1);
        }

        /// <summary>
        /// Replaces the block array with new blocks built from the current counts, BlockSize,
        /// chamber settings and handles x. Each block's design center is the first center from
        /// CalculateDesignElementUnitCell plus its index times the spacing, and it is stored on the
        /// block. The block's initial model center is that point mapped through the Lagrange
        /// interpolation, and every block starts at angle 0.
        /// </summary>
        private void InitializeChildElements()
        {
            ILagrange L = null;
            if (Viewport != null && Viewport.Shape == Shape.Biquadratic)
            {
              L = new LagrangeQ9(x);
            }
            else
            {
                L = new LagrangeQ4(x);
            }

            blocks = new Block[NumberOfBlockRows, NumberOfBlockColumns];
            RectangleF unit = CalculateDesignElementUnitCell();
            float angle = 0f;
            bool isYLocationCheck = true;
            for (int i = 0; i < NumberOfBlockRows; i++)
            {
                // j is the design y of block row i, not a column index.
                float j = unit.Y + i * unit.Height;
                for (int k = 0; k < NumberOfBlockColumns; k++)
                {
                    // This local x shadows the handle field; L already captured the field array
                    // when it was constructed above.
                    float x = unit.X + k * unit.Width;
                    PointF designCenter = new PointF(x, j);
                    PointF modelLocation = L.GetInteriorPoint(designCenter);
                    Block child = new Block(i,
                                            k,
                                            numberOfChamberRows,
                                            numberOfChamberColumns,
                                            chamberSize,
                                            isYLocationCheck,
                                            BlockSize,
                                            modelLocation,
                                            angle);
                    child.DesignCenter = designCenter;
                    blocks[i, k] = child;
                }
            }
        }

        /// <summary>
        /// Returns the first block center in design units as X and Y and the center-to-center
        /// spacing as Width and Height, not the block size; with one row or column the spacing in
        /// that direction is 0. Example: r = 0.25 with 3 columns gives X = -0.75 and Width = 2 ×
        /// 0.75 / 2 = 0.75, so centers -0.75, 0 and 0.75.
        /// </summary>
        private RectangleF CalculateDesignElementUnitCell()
        {
            var grid = new SizeF(BlockSize.Width / gridSize.Width, BlockSize.Height / gridSize.Height);
            float halfWidth = grid.Width;
            float halfHeight = grid.Height;

            float belowXThreshold = -1f + halfWidth;
            float belowYThreshold = -1f + halfHeight;

            float wi = 0.0f;
            if (NumberOfBlockColumns > 1)
            {
                wi = 2f * (1f - grid.Width) / (NumberOfBlockColumns - 1);
            }
            float hj = 0.0f;
            if (NumberOfBlockRows > 1)
            {
                hj = 2f * (1f - grid.Height) / (NumberOfBlockRows - 1);
            }

            RectangleF unit = new RectangleF(belowXThreshold, belowYThreshold, wi, hj);

            return unit;
        }

        /// <summary>
        /// Compares Shape enum values, so a shape counts as degenerated when it is ordered before
        /// PreviousShape.
        /// </summary>
        private bool IsDegenerated(Shape shape)
        {
            return shape < PreviousShape;
        }

        /// <summary>
        /// Lets the base switch the handles first, then zeroes du and records each handle's
        /// displacement u from its current position x and reference X.
        /// </summary>
        private void SetupNewShapeHandles(Shape shape, bool topLevel, bool degenerated)
        {
            base.SetShape(shape, topLevel, degenerated);
            du = new PointF(0f, 0f);
            for (int handle = 0; handle < TotalHandles; handle++)
            {
                u[handle] = Subtract(x[handle], X[handle]);
            }
        }

        /// <summary>
        /// The passed degenerated flag is replaced by one recomputed from the shape order. After
        /// the grid's own handles change, each block is updated with topLevel false. When
        /// degenerated, each block is first re-centered on its design center through the new
        /// handles and given the grid's whole Angle as dAngle before its own SetShape runs.
        /// Reassigning Viewport at the end hands it to every block again through the setter.
        /// </summary>
        public override void SetShape(Shape shape, bool topLevel, bool degenerated)
        {
            degenerated = IsDegenerated(shape);
            SetupNewShapeHandles(shape, topLevel, degenerated);
            topLevel = false;

            ILagrange L = null;
            if (degenerated)
            {
                if (Viewport != null && Viewport.Shape == Shape.Biquadratic)
                {
                    L = new LagrangeQ9(x);
                }
                else
                {
                    L = new LagrangeQ4(x);
                }
            }

            for (int i = 0; i < NumberOfBlockRows; i++)
            {
                for (int j = 0; j < NumberOfBlockColumns; j++)
                {
                    Block child = blocks[i, j];
                    if (degenerated)
                    {
                        PointF designCenter = child.DesignCenter;
                        PointF modelLocation = L.GetInteriorPoint(designCenter);
                        child.Center = modelLocation;
                        child.dAngle = Angle;
                    }
                    child.SetShape(shape, topLevel, degenerated);
                }
            }
            if (Viewport != null)
            {
                Viewport = Viewport;
            }
        }

        protected override void DrawChildElements(Graphics graphics)
        {
            for (int i = 0; i < NumberOfBlockRows; i++)
            {
                for (int j = 0; j < NumberOfBlockColumns; j++)
                {
                    Block child = blocks[i, j];
                    // Null entries are skipped, so a partly filled block array can still be drawn.
                    if (child != null)
                    {
                        child.Draw(graphics);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one curve per block column and one per block row through the block centers, each
        /// sampled at 20 evenly spaced design points from -1 to 1 and mapped through the current
        /// interpolation, so the lines bend with a biquadratic shape.
        /// </summary>
        protected override void DrawChildElementsReferenceLines(Graphics graphics)
        {
            Pen pen = new Pen(this.DrawColor, PenWidth);
            RectangleF unit = CalculateDesignElementUnitCell();
            ILagrange L = null;
            if (Viewport != null && Viewport.Shape == Shape.Biquadratic)
            {
                L = new LagrangeQ9(x);
            }
            else
            {
                L = new LagrangeQ4(x);
            }

            int numberOfPoints = 20;
            // A step of 2/19 makes the last sample land exactly on 1: -1 + 19 × 2/19.
            float increment = 2f / (numberOfPoints - 1);

            for (int i = 0; i < NumberOfBlockColumns; i++)
            {
                float ix = unit.X + i * unit.Width;
                PointF[] points = new PointF[numberOfPoints];
                for (int j = 0; j < numberOfPoints; j++)
                {
                    float y = -1f + j * increment;
                    PointF location = L.GetInteriorPoint(new PointF(ix, y));
                    points[j] = location;
                }
                GraphicsPath path = new GraphicsPath();
                path.AddLines(points);
                DrawPath(graphics, pen, path);
             }


            for (int j = 0; j < NumberOfBlockRows; j++)
            {
                float jy = unit.Y + j * unit.Height;
                PointF[] points = new PointF[numberOfPoints];
                for (int i = 0; i < numberOfPoints; i++)
                {
                    float x = -1f + i * increment;
                    PointF location = L.GetInteriorPoint(new PointF(x, jy));
                    points[i] = location;
                }
                GraphicsPath path = new GraphicsPath();
                path.AddLines(points);
                DrawPath(graphics, pen, path);
            }

            pen.Dispose();
        }

        /// <summary>
        /// Draws every chamber as a rectangle of chamberSize centered on its interpolated design
        /// location and converted to viewport coordinates. Unlike the methods above, this reads
        /// Viewport.Shape without a null check, so Viewport must be set before it runs.
        /// </summary>
        protected override void DrawUniformLagrangeInterpolatedChambers(Graphics graphics)
        {
            // Assumes all pens and colors are the same.
            Pen pen = new Pen(blocks[0, 0].Chambers[0, 0].DrawColor, PenWidth);

            ILagrange L = null;
            if (Viewport.Shape != Shape.Biquadratic)
            {
                L = new LagrangeQ4(x);
            }
            else
            {
                L = new LagrangeQ9(x);
            }

            for (int blockRow = 0; blockRow < NumberOfBlockRows; blockRow++)
            {
                for (int blockColumn = 0; blockColumn < NumberOfBlockColumns; blockColumn++)
                {
                    Block block = blocks[blockRow, blockColumn];

                    for (int chamberRow = 0; chamberRow < numberOfChamberRows; chamberRow++)
                    {
                        for (int chamberColumn = 0; chamberColumn < numberOfChamberColumns; chamberColumn++)
                        {
                            Chamber chamber = block.Chambers[chamberRow, chamberColumn];
                            PointF modelLocation = L.GetInteriorPoint(chamber.UniformDesignCenter);
                            // The top-left corner is taken in model units before conversion, and
                            // width and height are converted separately, so the rectangle stays
                            // axis-aligned and does not rotate with the grid.
                            float left = modelLocation.X - chamberSize.Width / 2f;
                            float top = modelLocation.Y - chamberSize.Height / 2f;
                            Point viewportLocation = Viewport.ImageToViewport(new PointF(left, top));
                            graphics.DrawRectangle(pen, (float)viewportLocation.X, (float)viewportLocation.Y, Viewport.ImageToViewport(chamberSize.Width), Viewport.ImageToViewport(chamberSize.Height));
                        }
                    }
                }
            }
            pen.Dispose();
        }

        /// <summary>
        /// Moves every chamber center to its UniformDesignCenter mapped through the current
        /// handles, overwriting any position set earlier, including by the constrain pass.
        /// </summary>
        protected override void UpdateChildElementsWithUniformLagrangeInterpolation()
        {
            ILagrange L = null;
            if (Viewport.Shape != Shape.Biquadratic)
            {
                L = new LagrangeQ4(x);
            }
            else
            {
                L = new LagrangeQ9(x);
            }

            for (int blockRow = 0; blockRow < NumberOfBlockRows; blockRow++)
            {
                for (int blockColumn = 0; blockColumn < NumberOfBlockColumns; blockColumn++)
                {
                    Block block = blocks[blockRow, blockColumn];
                    for (int chamberRow = 0; chamberRow < numberOfChamberRows; chamberRow++)
                    {
                        for (int chamberColumn = 0; chamberColumn < numberOfChamberColumns; chamberColumn++)
                        {
                            Chamber chamber = block.Chambers[chamberRow, chamberColumn];
                            chamber.Center = L.GetInteriorPoint(chamber.UniformDesignCenter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fits nine control points so that a nine-point Lagrange mapping of the sampled chambers'
        /// design locations matches their current centers in the least-squares sense, then snaps
        /// outliers to that fit. Both matrices are built with the same sampling rule and loop
        /// order, so row k of S and row k of N describe the same chamber. A null from building
        /// either matrix means cancellation and returns before any chamber moves.
        /// </summary>
        public override void ConstrainChamberCenters()
        {
            int NS = GetNumberOfSamples();

            #region Set up least square fit: S = [N][x]
            try
            {
                DotNetMatrix.GeneralMatrix S = FormChamberCentersMatrix(NS);
                if (S == null)
                {
                    return;
                }
                DotNetMatrix.GeneralMatrix N = FormShapeFunctionsMatrix(NS);
                if (N == null)
                {
                    return;
                }
                // The solution is 9×2, one row per control point with X and Y columns; this local
                // x shadows the handle field.
                DotNetMatrix.GeneralMatrix x = N.Solve(S);
                if (x == null)
                {
                    return;
                }
                ConstrainChamberCentersFromRecalculated(x);
            }

            catch (Exception exception)
            {
                throw exception;
            }
            #endregion
        }

        /// <summary>
        /// Picks chambers on a lattice of every eighth global row and column, plus every eighth
        /// chamber along the four outer edges of the whole grid, with global indices combining
        /// block and chamber indices. Example: one block of 20×20 chambers gives 9 lattice points
        /// at rows and columns 0, 8 and 16, plus 3 on the last row and 3 on the last column, 15 in
        /// all; the far corner (19, 19) is not sampled.
        /// </summary>
        private bool SamplingRule( int blockRow, int blockColumn, int chamberRow, int chamberColumn)
        {
            int sampleInterval = 8;
            int recalculatedRow = blockRow * numberOfChamberRows + chamberRow;
            int recalculatedColumn = blockColumn * numberOfChamberColumns + chamberColumn;

            bool isEdge = ((recalculatedRow == 0 || recalculatedRow == NumberOfBlockRows * numberOfChamberRows - 1) && recalculatedColumn % sampleInterval == 0) ||
                           ((recalculatedColumn == 0 || recalculatedColumn == NumberOfBlockColumns * numberOfChamberColumns - 1) && recalculatedRow % sampleInterval == 0);
            bool isGridPoint = recalculatedRow % sampleInterval == 0 && recalculatedColumn % sampleInterval == 0;

            return (isEdge || isGridPoint);
        }

        /// <summary>
        /// Counts with the same rule and loops, so the matrices get exactly one row per sampled
        /// chamber.
        /// </summary>
        private int GetNumberOfSamples()
        {
            int count = 0;
             for (int blockRow = 0; blockRow < NumberOfBlockRows; blockRow++)
            {
                for (int blockColumn = 0; blockColumn < NumberOfBlockColumns; blockColumn++)
                {
                    for (int chamberRow = 0; chamberRow < numberOfChamberRows; chamberRow++)
                    {
                        for (int chamberColumn = 0; chamberColumn < numberOfChamberColumns; chamberColumn++)
                        {
                            if (SamplingRule(blockRow, blockColumn, chamberRow, chamberColumn))
                            {
                                count++;
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Maps step 0..totalSteps - 1 onto previous..previous + quota percent and caps the result
        /// at 100. Example: previous 70, quota 5, step 2 of 5 gives 70 + 5 × 2/4 = 72.5, truncated
        /// to 72; with a single step the full quota is added.
        /// </summary>
        private void ReportProgress(int previousProgressPercentage, int progressQuota, int step, int totalSteps)
        {
            if (backgroundWorker == null)
            {
                return;
            }
            float normalizedStep = (totalSteps > 1) ? (float)(step) / (float)(totalSteps - 1) : 1f;
            int progressPercentage = (int)(progressQuota * normalizedStep + previousProgressPercentage);
            progressPercentage = (progressPercentage > 100) ? 100 : progressPercentage;
            string userState = "Constrain chambers...";
            backgroundWorker.ReportProgress(progressPercentage, userState);
        }


        /// <summary>
        /// Builds the NS×2 right-hand side from the current Center of each sampled chamber,
        /// checking for cancellation once per block row and returning null if it is pending.
        /// </summary>
        private DotNetMatrix.GeneralMatrix FormChamberCentersMatrix(int numberOfSamples)
        {
            #region constants
            int Ndim = 2;           
            // Reports within 70–75 percent; the shape-function and recalculation passes use 75–80
            // and 85–100.
            int progressPercentage = 70;
            int progressQuota = 5;
            #endregion

            // [s] = [N][x]
            DotNetMatrix.GeneralMatrix S = new DotNetMatrix.GeneralMatrix(numberOfSamples, Ndim);

            int row = 0;
            for (int blockRow = 0; blockRow < NumberOfBlockRows; blockRow++)
            {
                if (backgroundWorker != null && backgroundWorker.CancellationPending && ConstrainChambersOnBackground)
                {
                    return null;
                }
                if (ConstrainChambersOnBackground)
                {
                    ReportProgress(progressPercentage, progressQuota, blockRow, NumberOfBlockRows);
                }

                for (int blockColumn = 0; blockColumn < NumberOfBlockColumns; blockColumn++)
                {
                    Block block = blocks[blockRow, blockColumn];
                    for (int chamberRow = 0; chamberRow < numberOfChamberRows; chamberRow++)
                    {
                        for (int chamberColumn = 0; chamberColumn < numberOfChamberColumns; chamberColumn++)
                        {
                            if (SamplingRule(blockRow, blockColumn, chamberRow, chamberColumn))
                            {
                                Chamber chamber = block.Chambers[chamberRow, chamberColumn];
                                S.Array[row][0] = chamber.Center.X;
                                S.Array[row][1] = chamber.Center.Y;
                                row++;
                            }
                        }
                    }
                }
            }
            return S;
        }

        /// <summary>
        /// Builds the NS×9 matrix of nine-point shape functions at each sampled chamber's design
        /// location. LagrangeQ9 is used whatever the viewport shape, because the fit always solves
        /// for nine control points.
        /// </summary>
        private DotNetMatrix.GeneralMatrix FormShapeFunctionsMatrix(int numberOfSamples)
        {
            #region constants           
            int Nxia = 9;
            int progressPercentage = 75;
            int progressQuota = 5;
            #endregion

            DotNetMatrix.GeneralMatrix N = new DotNetMatrix.GeneralMatrix(numberOfSamples, Nxia);

            ILagrange L = new LagrangeQ9(x);

            int row = 0;
            for (int blockRow = 0; blockRow < NumberOfBlockRows; blockRow++)
            {
                if (backgroundWorker != null && backgroundWorker.CancellationPending && ConstrainChambersOnBackground)
                {
                    return null;
                }
                if (ConstrainChambersOnBackground)
                {
                    ReportProgress(progressPercentage, progressQuota, blockRow, NumberOfBlockRows);
                }

                for (int blockColumn = 0; blockColumn < NumberOfBlockColumns; blockColumn++)
                {
                    Block block = blocks[blockRow, blockColumn];
                    for (int chamberRow = 0; chamberRow < numberOfChamberRows; chamberRow++)
                    {
                        for (int chamberColumn = 0; chamberColumn < numberOfChamberColumns; chamberColumn++)
                        {
                            if (SamplingRule(blockRow, blockColumn, chamberRow, chamberColumn))
                            {
                                var designLocation = block.Chambers[chamberRow, chamberColumn].UniformDesignCenter;
                                // row advances only for sampled chambers, keeping it aligned with
                                // the rows written in FormChamberCentersMatrix.
                                L.SetShapeFunctions(N, row++, designLocation);
                            }
                        }
                    }
                }
            }
            return N;
        }

        /// <summary>
        /// Reorders the fitted rows into a point array for LagrangeQ9: the ninth row becomes point
        /// 0 and rows 0–7 become points 1–8, so this order has to match the column order
        /// LagrangeQ9.SetShapeFunctions writes.
        /// </summary>
        private void ConstrainChamberCentersFromRecalculated(DotNetMatrix.GeneralMatrix controlPoints)
        {
            PointF[] recalculatedControlPoints = new PointF[9];
            recalculatedControlPoints[0].X = (float)controlPoints.Array[8][0];
            recalculatedControlPoints[0].Y = (float)controlPoints.Array[8][1];

            for (int j = 1; j < 9; j++)
            {
                recalculatedControlPoints[j].X = (float)controlPoints.Array[j - 1][0];
                recalculatedControlPoints[j].Y = (float)controlPoints.Array[j - 1][1];
            }
            ILagrange L = new LagrangeQ9(recalculatedControlPoints);

            #region constants
            int progressPercentage = 85;
            int progressQuota = 15;
            #endregion

            for (int blockRow = 0; blockRow < NumberOfBlockRows; blockRow++)
            {
                // Cancellation stops after the current block row, leaving chambers in earlier rows
                // already moved.
                if (backgroundWorker != null && backgroundWorker.CancellationPending && ConstrainChambersOnBackground)
                {
                    return;
                }
                if (ConstrainChambersOnBackground)
                {
                    ReportProgress(progressPercentage, progressQuota, blockRow, NumberOfBlockRows);
                }

                for (int blockColumn = 0; blockColumn < NumberOfBlockColumns; blockColumn++)
                {
                    Block block = blocks[blockRow, blockColumn];
                    for (int chamberRow = 0; chamberRow < numberOfChamberRows; chamberRow++)
                    {
                        for (int chamberColumn = 0; chamberColumn < numberOfChamberColumns; chamberColumn++)
                        {
                            Chamber chamber = block.Chambers[chamberRow, chamberColumn];
                            var designLocation = chamber.UniformDesignCenter;
                            var modelLocation = L.GetInteriorPoint(designLocation);
                            float dx = Math.Abs(modelLocation.X - chamber.Center.X);
                            float dy = Math.Abs(modelLocation.Y - chamber.Center.Y);
                            // Every chamber is checked, not only the sampled ones, and it moves to
                            // its fitted location only if it is off by more than a quarter chamber
                            // size on either axis. Example: with 8×8 chambers an offset of (1.9,
                            // 1.9) stays, while (1.5, 2.5) snaps because 2.5 > 2.
                            if (dx > chamberSize.Width / 4f || dy > chamberSize.Height / 4f)
                            {
                                chamber.Center = modelLocation;
                            }
                        }
                    }
                }
            }        
        }
    }
}

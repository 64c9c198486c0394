// Stand-in for the native grid finder (GridFinderManagedLayer over GridFinderUnManagedLayer, a
// C++ library that is not here). Plain managed code: it places the chip's chamber grid in the
// image handed in from the chamber geometry (chambers per block, blocks, chamber size and pitch)
// and the bright area of the image (the chambers shine above the chip's background).
using System;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    public class GridFinderManagedLayer
    {
        public enum EGridFinderResults { SUCCESS, FAILED }

        public enum EChipTypes { eStandardChip, eDIDChip, VELNORIA_192_24 }

        /// <summary>Chamber positions of one block, [row, column] in pixels; corners [column, row] (0 first, 1 last).</summary>
        public class GridFinderManagedVelnoRiaOutputs
        {
            public int[,] CornerXPositions;
            public int[,] CornerYPositions;
            public int[,] WellXPositions;
            public int[,] WellYPositions;
            public int NumberOfFoundRows;
            public int NumberOfFoundColumns;
            public int NumberOfRowsMissingInBeginningOrEnd;
            public int NumberOfColumnsMissingInBeginningOrEnd;
        }

        /// <summary>One output per block, block columns first.</summary>
        public class BlockGridFinderManagedVelnoRiaOutputs
        {
            public GridFinderManagedVelnoRiaOutputs[] ArrayBlockOutputs;
        }

        public delegate void ManagedProgressCallback(int percent, string message);

        public event ManagedProgressCallback MyManagedProgressCallback;

        public EChipTypes ChipType { get; set; }

        private BMImage m_image;
        private ChipDefinition.ChamberInfo m_chamberInfo;
        private int m_sensitivity;
        private GridFinderManagedVelnoRiaOutputs m_results;
        private BlockGridFinderManagedVelnoRiaOutputs m_blockResults;

        public void SetImage(BMImage image) { m_image = image; }

        public void SetMaskImage(byte[] mask) { }

        public void SetChamberInfo(ChipDefinition.ChamberInfo chamberInfo) { m_chamberInfo = chamberInfo; }

        public void SetSensitivity(int sensitivity) { m_sensitivity = sensitivity; }

        public GridFinderManagedVelnoRiaOutputs GetVelnoRiaResults() { return m_results; }

        public BlockGridFinderManagedVelnoRiaOutputs GetVelnoRiaBlockResults() { return m_blockResults; }

        /// <summary>Chamber geometry in pixels along the image's axes (chip axes swapped for a camera turned by 90 or 270 degrees).</summary>
        private struct Geometry
        {
            public int cx, cy, bx, by;
            public double sizeX, sizeY, pitchX, pitchY, blockX, blockY;
        }

        private Geometry ImageGeometry()
        {
            double resX = m_image.PixelResolution.X > 0 ? m_image.PixelResolution.X : 1;
            double resY = m_image.PixelResolution.Y > 0 ? m_image.PixelResolution.Y : 1;
            ChipDefinition.ChamberInfo c = m_chamberInfo;
            Geometry g = new Geometry
            {
                cx = c.NumOfChambersPerBlock.X, cy = c.NumOfChambersPerBlock.Y,
                bx = Math.Max(1, c.NumOfBlocks.X), by = Math.Max(1, c.NumOfBlocks.Y),
                sizeX = c.ChamberSize.dX, sizeY = c.ChamberSize.dY,
                pitchX = c.Intra_Block_ChamberSpacing.dX, pitchY = c.Intra_Block_ChamberSpacing.dY,
                blockX = c.Inter_Block_Spacing.dX, blockY = c.Inter_Block_Spacing.dY,
            };
            int rotation = (int)(m_image.ImageRotationRelatedToChipDefinition + 0.5) % 360;
            if (rotation == 90 || rotation == 270)
            {
                g = new Geometry { cx = g.cy, cy = g.cx, bx = g.by, by = g.bx, sizeX = g.sizeY, sizeY = g.sizeX, pitchX = g.pitchY, pitchY = g.pitchX, blockX = g.blockY, blockY = g.blockX };
            }
            g.sizeX /= resX; g.pitchX /= resX; g.blockX /= resX;
            g.sizeY /= resY; g.pitchY /= resY; g.blockY /= resY;
            return g;
        }

        /// <summary>
        /// Finds the whole chip as one grid (all blocks' chambers); corners are chamber top-left
        /// points. Rows and columns are missing when the bright area is shorter than the chip.
        /// </summary>
        public EGridFinderResults Run()
        {
            double left, top, right, bottom;
            if (!FindBrightArea(out left, out top, out right, out bottom))
            {
                return EGridFinderResults.FAILED;
            }
            Geometry g = ImageGeometry();
            int nx = g.cx * g.bx, ny = g.cy * g.by;
            m_results = PlaceGrid(left, top, right, bottom, nx, ny);
            double spanX = (g.bx - 1) * g.blockX + (g.cx - 1) * g.pitchX, spanY = (g.by - 1) * g.blockY + (g.cy - 1) * g.pitchY;
            m_results.NumberOfColumnsMissingInBeginningOrEnd = g.pitchX > 0 ? Math.Max(0, (int)Math.Round((spanX - (right - left)) / g.pitchX)) : 0;
            m_results.NumberOfRowsMissingInBeginningOrEnd = g.pitchY > 0 ? Math.Max(0, (int)Math.Round((spanY - (bottom - top)) / g.pitchY)) : 0;
            m_results.NumberOfFoundColumns = nx - m_results.NumberOfColumnsMissingInBeginningOrEnd;
            m_results.NumberOfFoundRows = ny - m_results.NumberOfRowsMissingInBeginningOrEnd;
            if (MyManagedProgressCallback != null) MyManagedProgressCallback(100, "Grid found");
            return EGridFinderResults.SUCCESS;
        }

        /// <summary>Finds each block's grid: the bright area split into the blocks at the block pitch.</summary>
        public EGridFinderResults RunOnBlocks()
        {
            double left, top, right, bottom;
            if (!FindBrightArea(out left, out top, out right, out bottom))
            {
                return EGridFinderResults.FAILED;
            }
            Geometry g = ImageGeometry();
            double spanX = (g.bx - 1) * g.blockX + (g.cx - 1) * g.pitchX, spanY = (g.by - 1) * g.blockY + (g.cy - 1) * g.pitchY;
            double scaleX = spanX > 0 ? (right - left) / spanX : 1, scaleY = spanY > 0 ? (bottom - top) / spanY : 1;
            m_blockResults = new BlockGridFinderManagedVelnoRiaOutputs();
            m_blockResults.ArrayBlockOutputs = new GridFinderManagedVelnoRiaOutputs[g.bx * g.by];
            for (int i = 0; i < g.bx; i++)
            {
                for (int j = 0; j < g.by; j++)
                {
                    double l = left + i * g.blockX * scaleX, t = top + j * g.blockY * scaleY;
                    m_blockResults.ArrayBlockOutputs[i * g.by + j] = PlaceGrid(l, t, l + (g.cx - 1) * g.pitchX * scaleX, t + (g.cy - 1) * g.pitchY * scaleY, g.cx, g.cy);
                }
            }
            if (MyManagedProgressCallback != null) MyManagedProgressCallback(100, "Grid found");
            return EGridFinderResults.SUCCESS;
        }

        /// <summary>
        /// Centres of the first and last chamber columns and rows: the span of the rows and columns
        /// whose mean intensity stands above halfway between the image's darkest and brightest
        /// profile values, less half a chamber at each end.
        /// </summary>
        private bool FindBrightArea(out double left, out double top, out double right, out double bottom)
        {
            left = top = right = bottom = 0;
            ushort[] pixels = m_image == null ? null : m_image.PixelData as ushort[];
            if (pixels == null || m_chamberInfo == null) return false;
            int w = m_image.size.Width, h = m_image.size.Height;
            double[] cols = new double[w], rows = new double[h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    cols[x] += pixels[y * w + x];
                    rows[y] += pixels[y * w + x];
                }
            int x0, x1, y0, y1;
            if (!BrightSpan(cols, out x0, out x1) || !BrightSpan(rows, out y0, out y1)) return false;
            Geometry g = ImageGeometry();
            left = x0 + g.sizeX / 2 - 0.5; right = x1 - g.sizeX / 2 + 0.5;
            top = y0 + g.sizeY / 2 - 0.5; bottom = y1 - g.sizeY / 2 + 0.5;
            return right >= left && bottom >= top;
        }

        internal static bool BrightSpan(double[] profile, out int first, out int last)
        {
            double min = double.MaxValue, max = double.MinValue;
            foreach (double v in profile) { min = Math.Min(min, v); max = Math.Max(max, v); }
            double level = (min + max) / 2;
            first = Array.FindIndex(profile, v => v > level);
            last = Array.FindLastIndex(profile, v => v > level);
            return max > min && first >= 0;
        }

        /// <summary>Chamber centres spread evenly from (left, top) to (right, bottom); corners at the corner chambers' top-left.</summary>
        private GridFinderManagedVelnoRiaOutputs PlaceGrid(double left, double top, double right, double bottom, int nx, int ny)
        {
            GridFinderManagedVelnoRiaOutputs o = new GridFinderManagedVelnoRiaOutputs();
            o.NumberOfFoundColumns = nx;
            o.NumberOfFoundRows = ny;
            o.WellXPositions = new int[ny, nx];
            o.WellYPositions = new int[ny, nx];
            for (int r = 0; r < ny; r++)
                for (int c = 0; c < nx; c++)
                {
                    o.WellXPositions[r, c] = (int)Math.Round(nx > 1 ? left + c * (right - left) / (nx - 1) : (left + right) / 2);
                    o.WellYPositions[r, c] = (int)Math.Round(ny > 1 ? top + r * (bottom - top) / (ny - 1) : (top + bottom) / 2);
                }
            Geometry g = ImageGeometry();
            int halfX = (int)(g.sizeX / 2), halfY = (int)(g.sizeY / 2);
            o.CornerXPositions = new int[2, 2];
            o.CornerYPositions = new int[2, 2];
            for (int c = 0; c < 2; c++)
                for (int r = 0; r < 2; r++)
                {
                    o.CornerXPositions[c, r] = o.WellXPositions[r * (ny - 1), c * (nx - 1)] - halfX;
                    o.CornerYPositions[c, r] = o.WellYPositions[r * (ny - 1), c * (nx - 1)] - halfY;
                }
            return o;
        }
    }
}

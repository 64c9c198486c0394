/*
 * Locates the chamber grid in a chip image and turns a registered grid into per-block chamber
 * corner and well positions. GetInitialGridSizeFromChipDefinition converts the physical chamber
 * size and spacings into an expected grid size and chamber pitch in pixels.
 * ProjectedLineIntensities sums the image into column and row profiles.
 * SearchFreatureROIFromOptimalGridSize takes that size, pitch and those profiles, tries grid sizes
 * around the expected one by sliding each over the profiles with MatchGridTemplateToImage, and
 * keeps the size where the intensity gained per added pitch drops sharply.
 * GetGridRegistrationResults reads cell centers from a Grid into a
 * BlockGridFinderManagedVelnoRiaOutputs, switching to fixed two-block or 52-panel layouts when
 * IsHD200k is true; in those layouts each cell center lies between two chambers, and positions are
 * written as chamber top-left corners.
 */
using Pelmemex.VelnoRia.AnalysisEngine.GridRegistration;
using static Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer;
using Pelmemex.VelnoRia.DataModel;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;
using Pelmemex.VelnoRia.DataModel.Images;
using Logger;
using System.Drawing;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Computes the expected pixel size of the whole chamber grid and the chamber pitch from
        /// chip-definition lengths and the image's pixel resolution, returning both through the ref
        /// parameters, whose incoming values are ignored.
        /// </summary>
        private void GetInitialGridSizeFromChipDefinition(BMImage myBMimg, ChamberInfo algoParameters, AnalysisEngine.GridRegistration.Options options, ref Size initialGridSize, ref SizeF chamberSpacings)
        {
            // Dividing a chip-definition length by these resolutions converts it to pixels.
            double TempDou2 = myBMimg.PixelResolution.X;
            double TempDou3 = myBMimg.PixelResolution.Y;
            bool bUseChipDef = true;
            // Only a rotation of exactly 0 or 180 selects the else branch; any other value,
            // including 90 and 270, takes the first branch.
            if ((0d == myBMimg.ImageRotationRelatedToChipDefinition) || (180d == myBMimg.ImageRotationRelatedToChipDefinition))
            {
                bUseChipDef = false;
            }
            double sizeChamberInPixelsY;
            double sizeChamberInPixelsX;
            double horizontalChamberSpacing;
            double verticalChamberSpacing;
            double horizontalBlockSpacing;
            double verticalBlockSpacing;
                
            if (bUseChipDef)
            {
                // In this branch the image-horizontal quantities come from the dY components
                // divided by the Y resolution, and the image-vertical ones from dX divided by the
                // X resolution.
                sizeChamberInPixelsY = algoParameters.ChamberSize.dY / TempDou3;
                sizeChamberInPixelsX = algoParameters.ChamberSize.dX / TempDou2;
                horizontalChamberSpacing = algoParameters.Intra_Block_ChamberSpacing.dY / TempDou3;
                verticalChamberSpacing = algoParameters.Intra_Block_ChamberSpacing.dX / TempDou2;
                horizontalBlockSpacing = algoParameters.Inter_Block_Spacing.dY / TempDou3;
                verticalBlockSpacing = algoParameters.Inter_Block_Spacing.dX / TempDou2;
            }
            else
            {
                // With no quarter-turn, image-horizontal quantities come from dX over the X
                // resolution and image-vertical ones from dY over the Y resolution.
                sizeChamberInPixelsY = algoParameters.ChamberSize.dX / TempDou2;
                sizeChamberInPixelsX = algoParameters.ChamberSize.dY / TempDou3;
                horizontalChamberSpacing = algoParameters.Intra_Block_ChamberSpacing.dX / TempDou2;
                verticalChamberSpacing = algoParameters.Intra_Block_ChamberSpacing.dY / TempDou3;
                horizontalBlockSpacing = algoParameters.Inter_Block_Spacing.dX / TempDou2;
                verticalBlockSpacing = algoParameters.Inter_Block_Spacing.dY / TempDou3;
            }

            // The pitch is later used by the size search as the step between candidate grid sizes.
            chamberSpacings = new SizeF((float)horizontalChamberSpacing, (float)verticalChamberSpacing);

            // A block spans (columns - 1) pitches plus one chamber; e.g. pitch 10 px, 5 cell
            // columns and an 8 px chamber give 10 * 4 + 8 = 48 px.
            double blockWidth = (horizontalChamberSpacing) * (options.NumberOfCellColumns - 1) + sizeChamberInPixelsY;
            double blockHeight = (verticalChamberSpacing) * (options.NumberOfCellRows - 1) + sizeChamberInPixelsX;
            // Block gaps are added the same way and the result truncated; e.g. the 48 px block
            // with 2 block columns and a 60 px block spacing gives 108, and 108.9 would also give
            // 108.
            int Width = (int)(blockWidth + (horizontalBlockSpacing) * (options.NumberOfBlockColumns - 1));
            int Height = (int)(blockHeight + (verticalBlockSpacing) * (options.NumberOfBlockRows - 1));
            initialGridSize = new Size(Width, Height);
        }


        /// <summary>
        /// Sums pixel intensities along one axis: Vertical yields one total per image column, any
        /// other direction one total per image row.
        /// </summary>
        private float[] ProjectedLineIntensities(BMImage myBMimg, ProjectionDirection direction)
        {
            int imageWidth = myBMimg.size.Width;
            int imageHeight = myBMimg.size.Height;

            float[] projection = null;
            // The cast throws InvalidCastException unless the pixel data is a ushort array; pixels
            // are read row by row with a stride of imageWidth.
            ushort[] pixelData = (ushort[])myBMimg.PixelData;

            // Example: a 3x2 image with rows 1 2 3 and 4 5 6 gives 5, 7, 9 for Vertical and 6, 15
            // for Horizontal.
            if (direction == ProjectionDirection.Vertical)
            {
                projection = new float[imageWidth];

                for (int col = 0; col < imageWidth; col++)
                {
                    projection[col] = 0;
                }

                for (int col = 0; col < imageWidth; col++)
                {
                    for (int row = 0; row < imageHeight; row++)
                    {
                        projection[col] += pixelData[row * imageWidth + col];
                    }
                }
            }
            else
            {
                projection = new float[imageHeight];

                for (int row = 0; row < imageHeight; row++)
                {
                    projection[row] = 0;
                }

                for (int row = 0; row < imageHeight; row++)
                {
                    for (int col = 0; col < imageWidth; col++)
                    {
                        projection[row] += pixelData[row * imageWidth + col];
                    }
                }
            }

            return projection;
        }


        /// <summary>
        /// Picks grid width and height separately by testing eleven sizes around the initial size,
        /// recording how much the best window sum grows per added pitch, and choosing the last size
        /// before that growth falls off; the returned rectangle places that size at the
        /// best-matching offsets, or is Rectangle.Empty when no size qualifies.
        /// </summary>
        private Rectangle SearchFreatureROIFromOptimalGridSize(Size initialGridSize, SizeF chamberSpacings, BMImage myBMimg, float[] horizontalLine, float[] verticalLine)
        {
            Rectangle berthed = Rectangle.Empty;
            int imageWidth = myBMimg.size.Width;
            int imageHeight = myBMimg.size.Height;
            // An expected grid larger than the image on either axis cannot be slid over the
            // profiles.
            if ((initialGridSize.Width > imageWidth) || (initialGridSize.Height > imageHeight))
            {   // a very small sized image. Do not support it.
                return berthed;
            }

            Size mygridsize = Size.Empty;
            int left = 0;     // left-most chamber column
            int top = 0;      // top-most chamber row
            float maximum = float.NegativeInfinity;

            float differenceMaximum = float.NegativeInfinity;
            float gridWidth = 0;
            float gridHeight = 0;

            // Candidates run from 5 pitches smaller to 5 pitches larger than the initial size, so
            // the delta arrays hold 11 entries.
            int adjustment = 5;
            float[] horizontalDeltas = new float[adjustment * 2 + 1];
            float[] verticalDeltas = new float[adjustment * 2 + 1];
            for (int increment = -adjustment; increment <= adjustment; increment++)
            {
                // Adding 0.5 before the int cast at the next step rounds a positive size to the
                // nearest pixel.
                gridWidth = initialGridSize.Width + chamberSpacings.Width * increment + 0.5f;
                gridHeight = initialGridSize.Height + chamberSpacings.Height * increment + 0.5f;

                mygridsize = new Size((int)gridWidth, (int)gridHeight);

                // The previous size's best sums are kept because MatchGridTemplateToImage
                // overwrites the ref argument with the best sum for the current size, ignoring its
                // incoming value.
                float tempMax = maximum;
                float tempDifferenceMaximum = differenceMaximum;

                // The offsets found in this loop only serve to produce the sums; both are reset
                // before the selection loop.
                left = MatchGridTemplateToImage(mygridsize, imageWidth, imageHeight, horizontalLine, ProjectionDirection.Vertical, ref maximum);
                top = MatchGridTemplateToImage(mygridsize, imageWidth, imageHeight, verticalLine, ProjectionDirection.Horizontal, ref differenceMaximum);

                // Each delta is the gain from the previous size to this one, stored one slot
                // lower; e.g. sums 1000 at increment -5 and 1300 at -4 put 300 in slot 0. The
                // first size, and any size that fits nowhere (best sum negative infinity), leave
                // the slot at 0, which also keeps the index from reaching -1.
                if (tempMax != float.NegativeInfinity && (maximum != float.NegativeInfinity))
                    horizontalDeltas[increment + adjustment - 1] = maximum - tempMax;

                if ((tempDifferenceMaximum != float.NegativeInfinity) && (differenceMaximum != float.NegativeInfinity))
                    verticalDeltas[increment + adjustment - 1] = differenceMaximum - tempDifferenceMaximum;
            }

            bool horizontalWidthFound = false;
            bool verticalHeightFound = false;

            left = -1;
            top = -1;
            // A candidate is accepted when the average gain so far exceeds 1.75 times the next
            // gain.
            float expecgteddifferenceScaleFactor = 1.75f;
            // Counts how many deltas have been summed so far and divides both the horizontal and
            // the vertical totals.
            int effectiveVerticalWarning = 1;
            float totalHorizontalDelta = 0f;
            float totalVerticalDelta = 0f;
            gridWidth = 0;
            gridHeight = 0;

            // Increments -3 to 3 read slots 2 to 8 as the running gain and slots 3 to 9 as the
            // next gain; slots 0 and 1 never enter the average.
            for (int increment = -adjustment + 2; increment < adjustment - 1; increment++)
            {
                totalHorizontalDelta += horizontalDeltas[increment + adjustment];
                float averageHorizontalDifference = totalHorizontalDelta / effectiveVerticalWarning;
                // Example: gains 100, 100, 100 then 40 give an average of 100, above 1.75 * 40 =
                // 70, so the size reached by the last averaged gain, increment + 1 pitches, is
                // chosen.
                if ((!horizontalWidthFound) && (averageHorizontalDifference > expecgteddifferenceScaleFactor * horizontalDeltas[increment + adjustment + 1]))
                {
                    gridWidth = initialGridSize.Width + chamberSpacings.Width * (increment + 1) + 0.5f;
                    // Height 0 is passed because the Vertical path reads only the width; the
                    // two-argument overload returns the offset and drops the sum.
                    left = MatchGridTemplateToImage(new Size((int)gridWidth, 0), imageWidth, imageHeight, horizontalLine, ProjectionDirection.Vertical);
                    horizontalWidthFound = true;
                }

                totalVerticalDelta += verticalDeltas[increment + adjustment];
                float averageVerticalDifference = totalVerticalDelta / effectiveVerticalWarning;
                if ((!verticalHeightFound) && (averageVerticalDifference > expecgteddifferenceScaleFactor * verticalDeltas[increment + adjustment + 1]))
                {
                    gridHeight = initialGridSize.Height + chamberSpacings.Height * (increment + 1) + 0.5f;
                    // Width 0 is passed because the Horizontal path reads only the height.
                    top = MatchGridTemplateToImage(new Size(0, (int)gridHeight), imageWidth, imageHeight, verticalLine, ProjectionDirection.Horizontal);
                    verticalHeightFound = true;
                }

                // The grid size is set only when both axes have been chosen; if one axis never
                // meets the test, the loop ends with that offset still -1.
                if (horizontalWidthFound && verticalHeightFound)
                {
                    mygridsize = new Size((int)gridWidth, (int)gridHeight);
                    break;
                }

                effectiveVerticalWarning++;
            }

            // A -1 here means that axis never met the drop test within the tested range.
            if (left == -1 || top == -1)
            {
                return berthed;
            }

            berthed = new Rectangle(left, top, mygridsize.Width, mygridsize.Height);

            return berthed;
        }

        /// <summary>
        /// Same search, for callers that need only the offset.
        /// </summary>
        private int MatchGridTemplateToImage(Size gridSize, int imageWidth, int imageHeight, float[] line, ProjectionDirection direction)
        {
            float maximumSum = 0;
            return MatchGridTemplateToImage(gridSize, imageWidth, imageHeight, line, direction, ref maximumSum);
        }

        /// <summary>
        /// Slides a window of the grid's extent along the profile and returns the start with the
        /// largest sum, writing that sum to maximumSum. A strict comparison keeps the earliest
        /// start on ties. When the grid is as large as the image on that axis or larger, no start
        /// is tried, the result is int.MinValue and maximumSum is negative infinity.
        /// </summary>
        private int MatchGridTemplateToImage(Size gridSize, int imageWidth, int imageHeight, float[] line, ProjectionDirection direction, ref float maximumSum)
        {
            int bestLocation = int.MinValue;
            float maximum = float.NegativeInfinity;

            if (direction == ProjectionDirection.Vertical)
            {
                // Starts run from 0 to imageWidth - gridSize.Width - 1, so the highest index read
                // is imageWidth - 2. Example: profile 1 5 5 1 0 with width 2 tests starts 0 to 2
                // with sums 6, 10, 6 and returns 1 with sum 10.
                for (int left = 0; left < imageWidth - gridSize.Width; left++)
                {
                    float sum = 0;
                    for (int col = 0; col < gridSize.Width; col++)
                    {
                        sum += line[col + left];
                    }

                    if (sum > maximum)
                    {
                        maximum = sum;
                        bestLocation = left;
                    }
                }
            }
            else
            {
                // Same search over row totals, with starts from 0 to imageHeight - gridSize.Height
                // - 1.
                for (int top = 0; top < imageHeight - gridSize.Height; top++)
                {
                    float sum = 0;
                    for (int row = 0; row < gridSize.Height; row++)
                    {
                        sum += line[row + top];
                    }

                    if (sum > maximum)
                    {
                        maximum = sum;
                        bestLocation = top;
                    }
                }
            }

            maximumSum = maximum;
            return bestLocation;
        }

        /// <summary>
        /// Builds the per-block output from a registered grid: the 200k path uses its own fixed
        /// layouts, otherwise one output entry is made for each block of the grid.
        /// </summary>
        private BlockGridFinderManagedVelnoRiaOutputs GetGridRegistrationResults(BMImage myBMimg, Grid grid, ChamberInfo algoParameters)
        {
            BlockGridFinderManagedVelnoRiaOutputs results = new BlockGridFinderManagedVelnoRiaOutputs();

            if (IsHD200k())
            {
                Set200kResults(results, myBMimg, grid, algoParameters);
            }
            else
            {
                int numChamberColumnsPerCell = grid.Options.NumberOfCellColumns;
                int numChamberRowsPerCell = grid.Options.NumberOfCellRows;
                int numCellColumnsPerBlock = grid.Options.NumberOfBlockColumns;
                int numCellRowsPerBlock = grid.Options.NumberOfBlockRows;
                // Entries are filled column by column, so index = columnIndex *
                // numCellRowsPerBlock + rowIndex; with 3 rows, grid[1, 1] lands at index 4.
                results.ArrayBlockOutputs = new GridFinderManagedVelnoRiaOutputs[numCellColumnsPerBlock * numCellRowsPerBlock];

                // Half the chamber size in pixels, rounded: a 20-unit chamber at 2 units per pixel
                // is 10 px, half 5, and 5.5 truncates to 5; a 9 px chamber gives 4.5 + 0.5 = 5.
                int halfChamberPixelWidthX = (int)((algoParameters.ChamberSize.dX / myBMimg.PixelResolution.X) / 2.0 + 0.5);
                int halfChamberPixelWidthY = (int)((algoParameters.ChamberSize.dY / myBMimg.PixelResolution.Y) / 2.0 + 0.5);
                // With the camera at 90 or 270 degrees the chip's X and Y run along the image's Y
                // and X, so the two half sizes trade places.
                if (m_chipRun.IsCameraRotated90or270Degrees())
                {
                    int tempSwap = halfChamberPixelWidthX;
                    halfChamberPixelWidthX = halfChamberPixelWidthY;
                    halfChamberPixelWidthY = tempSwap;
                }
                int bestBlockResultIndex = 0;
                for (int columnIndex = 0; columnIndex < numCellColumnsPerBlock; columnIndex++)
                {
                    for (int rowIndex = 0; rowIndex < numCellRowsPerBlock; rowIndex++)
                    {
                        results.ArrayBlockOutputs[bestBlockResultIndex] = new GridFinderManagedVelnoRiaOutputs();

                        Block block = grid[rowIndex, columnIndex];

                        // Both helpers receive the same output entry, block, half sizes and
                        // chamber counts per cell.
                        SetCornerChambersUpperLeft(
                            results.ArrayBlockOutputs[bestBlockResultIndex],
                            halfChamberPixelWidthX,
                            halfChamberPixelWidthY,
                            block,
                            numChamberColumnsPerCell,
                            numChamberRowsPerCell);

                        SetAllChamberCenters(
                            results.ArrayBlockOutputs[bestBlockResultIndex],
                            halfChamberPixelWidthX,
                            halfChamberPixelWidthY,
                            block,
                            numChamberColumnsPerCell,
                            numChamberRowsPerCell);

                        bestBlockResultIndex++;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Sets up the fixed 200k layout: chamber rows come from m_iNumYWells, and a middle chamber
        /// column index from half of m_iNumXWells, or 199 for the 52-panel chip. An even middle
        /// index goes to the two-block path; an odd one goes to Set200KV1_1, which also handles the
        /// 52-panel layout.
        /// </summary>
        private void Set200kResults(BlockGridFinderManagedVelnoRiaOutputs results, BMImage myBMimg, Grid grid, ChamberInfo algoParameters)
        {
            int blockRows = 1;
            int blockColumns = 2;
            int cellRowsPerBlock = 1;
            int cellColumnsPerBlock = 2;
            // With a single block row, a block holds every chamber row.
            int chamberRowsPerBlock = m_iNumYWells / blockRows;
            int middleColumnIndex = m_iNumXWells / cellColumnsPerBlock;
            if (Is200k52Panels())
            {
                middleColumnIndex = 199;
            }
            // Examples: 400 wells across gives a middle index of 200, which is even; 398 gives
            // 199, which is odd.
            bool evenBlockColumns = (middleColumnIndex % blockColumns == 0);
            int middleCellColumnIndex = -1;
            // For an odd middle index, e.g. 199, the middle cell column is 199 / 2 = 99 and
            // blockColumns drops to 1, so chamberColumnsPerBlock below is the whole 199; for an
            // even one, e.g. 200, it is 200 / 2 = 100.
            if (!evenBlockColumns)
            {   // each block column is 1 cell column
                middleCellColumnIndex = middleColumnIndex / blockColumns;
                blockColumns = 1;
            }
            int chamberColumnsPerBlock = middleColumnIndex / blockColumns;
            // Same rounded half chamber size as in GetGridRegistrationResults, swapped the same
            // way for a rotated camera.
            int chamberHalfWidth = (int)((algoParameters.ChamberSize.dX / myBMimg.PixelResolution.X) / 2.0 + 0.5);
            int chamberHalfHeight = (int)((algoParameters.ChamberSize.dY / myBMimg.PixelResolution.Y) / 2.0 + 0.5);
            if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                int tempSwap = chamberHalfWidth;
                chamberHalfWidth = chamberHalfHeight;
                chamberHalfHeight = tempSwap;
            }
            // Each cell center lies between two chambers; subtracting this half pitch gives the
            // left chamber's center and adding it gives the right one's.
            float chamberSpacingHalfWidth = (float)grid.Options.ChamberSpacings.Width / 2.0f;
            if (!evenBlockColumns)
            {
                // Arguments bind by position: the callee's chamberRowsPerCell gets
                // cellRowsPerBlock (1), chamberColumnsPerCell gets cellColumnsPerBlock (2), and
                // its cellRowsPerBlock and cellColumnsPerBlock get the chamber counts computed
                // here.
                Set200KV1_1(results, grid, cellRowsPerBlock, cellColumnsPerBlock, chamberRowsPerBlock, chamberColumnsPerBlock, blockRows, blockColumns, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth, middleCellColumnIndex);
            }
            else // even block columns, e.g. 200k v1.2, v2.2, v3.3
            {
                // The same positional binding applies, so the callee multiplies 1 by the chamber
                // row count and 2 by the per-block chamber column count.
                Set200KV1_2_V2_2_V3_3(results, grid, cellRowsPerBlock, cellColumnsPerBlock, chamberRowsPerBlock, chamberColumnsPerBlock, blockRows, blockColumns, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth);
            }
        }

        /// <summary>
        /// With the arguments from Set200kResults, the block has m_iNumYWells chamber rows and 2 *
        /// (middle / 2) chamber columns, e.g. 200 for 400 wells across. Initialization must run
        /// first, because both setters write into the arrays it allocates.
        /// </summary>
        private void Set200KV1_2_V2_2_V3_3(BlockGridFinderManagedVelnoRiaOutputs results, Grid grid, int chamberRowsPerCell, int chamberColumnsPerCell, int cellRowsPerBlock, int cellColumnsPerBlock, int blockRows, int blockColumns, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth)
        {
            int chamberRowsPerBlock = chamberRowsPerCell * cellRowsPerBlock;
            int chamberColumnsPerBlock = chamberColumnsPerCell * cellColumnsPerBlock;

            Initialize200kResults(results, chamberRowsPerBlock, chamberColumnsPerBlock, blockRows, blockColumns);

            SetAllBlockCornerChambers(results, grid, cellRowsPerBlock, cellColumnsPerBlock, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth);

            SetAllBlockAllChambersCorner(results, grid, chamberRowsPerBlock, chamberColumnsPerBlock, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth);
        }

        /// <summary>
        /// Replaces ArrayBlockOutputs with blockRows * blockColumns fresh entries; corner arrays
        /// are 2x2, indexed by column side then row side, and well arrays are indexed by chamber
        /// row then chamber column.
        /// </summary>
        private void Initialize200kResults(BlockGridFinderManagedVelnoRiaOutputs results, int chamberRowsPerBlock, int chamberColumnsPerBlock, int blockRows, int blockColumns)
        {
            int numBlocks = blockRows * blockColumns;
            results.ArrayBlockOutputs = new GridFinderManagedVelnoRiaOutputs[numBlocks];
            for (int blockIndex = 0; blockIndex < numBlocks; ++blockIndex)
            {
                results.ArrayBlockOutputs[blockIndex] = new GridFinderManagedVelnoRiaOutputs();
                results.ArrayBlockOutputs[blockIndex].CornerXPositions = new int[2, 2];
                results.ArrayBlockOutputs[blockIndex].CornerYPositions = new int[2, 2];
                results.ArrayBlockOutputs[blockIndex].WellXPositions = new int[chamberRowsPerBlock, chamberColumnsPerBlock];
                results.ArrayBlockOutputs[blockIndex].WellYPositions = new int[chamberRowsPerBlock, chamberColumnsPerBlock];
            }
        }

        /// <summary>
        /// Writes the four corner chamber positions of exactly two blocks, taken from grid row 0,
        /// columns 0 and 1; the grid and ArrayBlockOutputs must both hold at least two blocks.
        /// Index [0, *] is the left side and [*, 1] the bottom.
        /// </summary>
        private void SetAllBlockCornerChambers(BlockGridFinderManagedVelnoRiaOutputs results, Grid grid, int cellRowsPerBlock, int cellColumnsPerBlock, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth)
        {
            for (int blockColumnIndex = 0; blockColumnIndex < 2; blockColumnIndex++)
            {
                GridFinderManagedVelnoRiaOutputs blockResults = results.ArrayBlockOutputs[blockColumnIndex];
                Block block = grid[0, blockColumnIndex];
                int firstCellRow = 0;
                int lastCellRow = cellRowsPerBlock - 1;
                int firstCellColumn = 0;
                int lastCellColumn = cellColumnsPerBlock - 1;
                // topLeftChamberLocation receives each corner cell's Center in turn; the corner
                // value is derived from it.
                PointF topLeftChamberLocation = block[firstCellRow, firstCellColumn].Center;
                // Left corners take the left chamber of the first cell column; the values are the
                // chamber's top-left corner, rounded to the nearest pixel.
                blockResults.CornerXPositions[0, 0] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
                blockResults.CornerYPositions[0, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
                
                topLeftChamberLocation = block[lastCellRow, firstCellColumn].Center;
                blockResults.CornerXPositions[0, 1] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
                blockResults.CornerYPositions[0, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);

                topLeftChamberLocation = block[firstCellRow, lastCellColumn].Center;
                // Right corners take the right chamber of the last cell column, e.g. cell 99 of
                // 100, which is chamber column 199.
                blockResults.CornerXPositions[1, 0] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
                blockResults.CornerYPositions[1, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
                
                topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
                blockResults.CornerXPositions[1, 1] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5);
                blockResults.CornerYPositions[1, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5);
            }
        }

        /// <summary>
        /// Writes the top-left corner of every chamber in both blocks: chamber row r uses cell row
        /// r, and chamber column c uses cell c / 2, taking the left chamber for even c and the
        /// right one for odd c; e.g. c = 5 maps to the right chamber of cell 2.
        /// </summary>
        private void SetAllBlockAllChambersCorner(BlockGridFinderManagedVelnoRiaOutputs results, Grid grid, int chamberRowsPerBlock, int chamberColumnsPerBlock, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth)
        {
            for (int blockColumnIndex = 0; blockColumnIndex < 2; blockColumnIndex++)
            {
                Block block = grid[0, blockColumnIndex];
                GridFinderManagedVelnoRiaOutputs blockResults = results.ArrayBlockOutputs[blockColumnIndex];
                for (int chamberRow = 0; chamberRow < chamberRowsPerBlock; chamberRow++)
                {
                    for (int chamberColumn = 0; chamberColumn < chamberColumnsPerBlock; chamberColumn++)
                    {
                        int cellRow = chamberRow;
                        int cellColumn = chamberColumn / 2;
                        PointF chamberCenter = block[cellRow, cellColumn].Center;
                        bool evenColumn = chamberColumn % 2 == 0;
                        double chamberLeft = chamberCenter.X;
                        if (evenColumn)
                        {
                            chamberLeft -= chamberSpacingHalfWidth;
                        }
                        else
                        {
                            chamberLeft += chamberSpacingHalfWidth;
                        }
                        // Adding 0.5 before the int cast rounds a non-negative position to the
                        // nearest pixel.
                        chamberLeft = chamberLeft - chamberHalfWidth + 0.5;
                        double chamberTop = chamberCenter.Y - chamberHalfHeight + 0.5f;
                        blockResults.WellXPositions[chamberRow, chamberColumn] = (int)chamberLeft;
                        blockResults.WellYPositions[chamberRow, chamberColumn] = (int)chamberTop;
                    }
                }
            }
        }

        /// <summary>
        /// With the positional binding from Set200kResults, chamberRowsPerCell is 1,
        /// chamberColumnsPerCell is 2, cellRowsPerBlock is m_iNumYWells and cellColumnsPerBlock is
        /// the odd middle index. Every output block is read from the single Block at grid[0, 0].
        /// </summary>
        private void Set200KV1_1(
            BlockGridFinderManagedVelnoRiaOutputs results, 
            Grid grid,
            int chamberRowsPerCell, 
            int chamberColumnsPerCell, 
            int cellRowsPerBlock, 
            int cellColumnsPerBlock, 
            int blockRows, 
            int blockColumns, 
            int chamberHalfWidth, 
            int chamberHalfHeight, 
            float chamberSpacingHalfWidth, 
            int middleCellColumnIndex)
        {
            Block block = grid[0, 0]; 
            int chamberRowsPerBlock = chamberRowsPerCell * cellRowsPerBlock;
            // The 52-panel chip is split into 13 panel rows by 4 panel columns; (2 * 199 - 2) / 4
            // gives 99 chamber columns per panel and m_iNumYWells / 13 chamber rows. The writers
            // fill 39 rows, so m_iNumYWells / 13 must be at least 39.
            if (Is200k52Panels())
            {
                blockRows = 13;
                blockColumns = 4;
                int chamberColumnsPerBlock = (chamberColumnsPerCell * cellColumnsPerBlock - 2) / blockColumns;
                chamberRowsPerBlock = chamberRowsPerBlock / blockRows;
                Initialize200kResults(results, chamberRowsPerBlock, chamberColumnsPerBlock, blockRows, blockColumns);
                // Each pass fills the four panels of one panel row.
                for (int blockRow = 0; blockRow < blockRows; blockRow++)
                {
                    SetOneRowBlocksCornerChambersFor52Panels(blockRow, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth, block, results.ArrayBlockOutputs);
                    SetOneRowBlocksAllChambersFor52Panels(blockRow, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth, block, results.ArrayBlockOutputs);
                }
            }
            else
            {
                // Here 2 * 199 / 2 gives 199 chamber columns per block, and blockColumns becomes
                // 2, so two outputs are allocated, each m_iNumYWells by 199.
                int chamberColumnsPerBlock = chamberColumnsPerCell * cellColumnsPerBlock / 2;
                blockColumns = 2;
                Initialize200kResults(results, chamberRowsPerBlock, chamberColumnsPerBlock, blockRows, blockColumns);

                int numCellRows = cellRowsPerBlock;
                int numCellColumns = cellColumnsPerBlock;

                // Both output blocks are read from the same Block; the first ends at
                // middleCellColumnIndex, and the second is set from that index onward by its own
                // helpers.
                GridFinderManagedVelnoRiaOutputs firstBlockResults = results.ArrayBlockOutputs[0];
                SetFirstBlockCornerChambers(block, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth, numCellRows, numCellColumns, middleCellColumnIndex, firstBlockResults);
                SetFirstBlockAllChambers(block, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth, chamberRowsPerBlock, chamberColumnsPerBlock, firstBlockResults);

                GridFinderManagedVelnoRiaOutputs secondBlockResults = results.ArrayBlockOutputs[1];
                SetSecondBlockCornerChambers(block, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth, numCellRows, numCellColumns, middleCellColumnIndex, secondBlockResults);
                SetSecondBlockAllChambers(block, chamberHalfWidth, chamberHalfHeight, chamberSpacingHalfWidth, chamberRowsPerBlock, chamberColumnsPerBlock, secondBlockResults);
            }
        }

        /// <summary>
        /// Writes corner chambers for the four panels of one panel row. Panel row r covers cell
        /// rows 39r to 39r + 38, e.g. r = 2 covers 78 to 116, and panel column k goes to output
        /// index 13k + r. Numbering chambers as 2c for the left and 2c + 1 for the right chamber of
        /// cell c, the panels span chambers 0 to 98, 99 to 197, 200 to 298 and 299 to 397; the two
        /// chambers of cell 99 fall in no panel.
        /// </summary>
        private void SetOneRowBlocksCornerChambersFor52Panels(int blockRow, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth, Block block, GridFinderManagedVelnoRiaOutputs[] blockResultsArray)
        {
            int cellsPerChamber = 39; 
            int middleColumnIndex = 49;
            GridFinderManagedVelnoRiaOutputs currentBlockResults = blockResultsArray[blockRow];
            int firstCellRow = blockRow * cellsPerChamber;
            int firstCellColumn = 0;
            PointF topLeftChamberLocation = block[firstCellRow, firstCellColumn].Center;
            // In the first panel every corner uses the left chamber, because its right edge is the
            // left chamber of cell 49 (chamber 98).
            currentBlockResults.CornerXPositions[0, 0] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[0, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            int lastCellRow = firstCellRow + cellsPerChamber - 1;
            int lastCellColumn = firstCellColumn;
            topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[0, 1] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[0, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            firstCellRow = blockRow * cellsPerChamber;
            lastCellColumn = firstCellColumn + middleColumnIndex;
            topLeftChamberLocation = block[firstCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[1, 0] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[1, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            lastCellRow = firstCellRow + cellsPerChamber - 1;
            lastCellColumn = firstCellColumn + middleColumnIndex;
            topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[1, 1] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[1, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);

            // The second panel starts at the right chamber of cell 49 and ends at the right
            // chamber of cell 98, so every corner adds the half pitch.
            currentBlockResults = blockResultsArray[13 + blockRow];
            firstCellRow = blockRow * cellsPerChamber;
            firstCellColumn = middleColumnIndex;
            topLeftChamberLocation = block[firstCellRow, firstCellColumn].Center;
            currentBlockResults.CornerXPositions[0, 0] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[0, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            lastCellRow = firstCellRow + cellsPerChamber - 1;
            lastCellColumn = firstCellColumn;
            topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[0, 1] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[0, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            firstCellRow = blockRow * cellsPerChamber;
            lastCellColumn = firstCellColumn + middleColumnIndex;
            topLeftChamberLocation = block[firstCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[1, 0] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[1, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            lastCellRow = firstCellRow + cellsPerChamber - 1;
            lastCellColumn = firstCellColumn + middleColumnIndex;
            topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[1, 1] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[1, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);

            // The third panel uses left chambers of cells 100 through 149.
            currentBlockResults = blockResultsArray[26 + blockRow];
            firstCellRow = blockRow * cellsPerChamber;
            firstCellColumn = 100;
            topLeftChamberLocation = block[firstCellRow, firstCellColumn].Center;
            currentBlockResults.CornerXPositions[0, 0] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[0, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            lastCellRow = firstCellRow + cellsPerChamber - 1;
            lastCellColumn = firstCellColumn;
            topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[0, 1] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[0, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            firstCellRow = blockRow * cellsPerChamber;
            lastCellColumn = firstCellColumn + middleColumnIndex;
            topLeftChamberLocation = block[firstCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[1, 0] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[1, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            lastCellRow = firstCellRow + cellsPerChamber - 1;
            lastCellColumn = firstCellColumn + middleColumnIndex;
            topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[1, 1] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[1, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);

            // The fourth panel uses right chambers of cells 149 through 198, so the Block needs at
            // least 199 cell columns and, with row 12 reaching cell row 506, at least 507 cell
            // rows.
            currentBlockResults = blockResultsArray[39 + blockRow];
            firstCellRow = blockRow * cellsPerChamber;
            firstCellColumn = 149;
            topLeftChamberLocation = block[firstCellRow, firstCellColumn].Center;
            currentBlockResults.CornerXPositions[0, 0] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[0, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            lastCellRow = firstCellRow + cellsPerChamber - 1;
            lastCellColumn = firstCellColumn;
            topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[0, 1] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[0, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
            firstCellRow = blockRow * cellsPerChamber;
            lastCellColumn = firstCellColumn + middleColumnIndex;
            topLeftChamberLocation = block[firstCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[1, 0] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5);
            currentBlockResults.CornerYPositions[1, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5);
            lastCellRow = firstCellRow + cellsPerChamber - 1;
            lastCellColumn = firstCellColumn + middleColumnIndex;
            topLeftChamberLocation = block[lastCellRow, lastCellColumn].Center;
            currentBlockResults.CornerXPositions[1, 1] = (int)(topLeftChamberLocation.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            currentBlockResults.CornerYPositions[1, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
        }

        /// <summary>
        /// Fills the 39 by 99 well arrays of the four panels in one panel row, using the same
        /// chamber ranges as the corner routine so corner and well positions agree.
        /// </summary>
        private void SetOneRowBlocksAllChambersFor52Panels(int blockRow, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth, Block block, GridFinderManagedVelnoRiaOutputs[] blockResultsArray)
        {
            int cellsPerChamber = 39;
            int outBlockWelColumns = 99;
            GridFinderManagedVelnoRiaOutputs currentBlockResults = blockResultsArray[blockRow];
            int firstCellRow = blockRow * cellsPerChamber;
            // The first panel maps chamber column c to cell c / 2, left chamber for even c; c = 98
            // gives the left chamber of cell 49.
            for (int chamberRow = 0; chamberRow < cellsPerChamber; chamberRow++)
            {
                for (int chamberColumn = 0; chamberColumn < outBlockWelColumns; chamberColumn++)
                {
                    int cellRow = firstCellRow + chamberRow;
                    int cellColumn = chamberColumn / 2;
                    PointF chamberCenter = block[cellRow, cellColumn].Center;
                    bool evenColumn = chamberColumn % 2 == 0;
                    double chamberLeft = chamberCenter.X;
                    if (evenColumn)
                    {
                        chamberLeft -= chamberSpacingHalfWidth;
                    }
                    else
                    {
                        chamberLeft += chamberSpacingHalfWidth;
                    }
                    chamberLeft = chamberLeft - chamberHalfWidth + 0.5;
                    double chamberTop = chamberCenter.Y - chamberHalfHeight + 0.5f;
                    currentBlockResults.WellXPositions[chamberRow, chamberColumn] = (int)chamberLeft;
                    currentBlockResults.WellYPositions[chamberRow, chamberColumn] = (int)chamberTop;
                }
            }
            currentBlockResults = blockResultsArray[13 + blockRow];
            int firstCellColumn = 49;
            for (int chamberRow = 0; chamberRow < cellsPerChamber; chamberRow++)
            {
                for (int chamberColumn = 0; chamberColumn < outBlockWelColumns; chamberColumn++)
                {
                    int cellRow = firstCellRow + chamberRow;
                    // The second panel starts at cell 49 and reverses the parity: c = 0 is the
                    // right chamber of cell 49, c = 1 the left chamber of cell 50, and c = 98 the
                    // right chamber of cell 98.
                    int columnAdjustment = (chamberColumn + 1) / 2;
                    int cellColumn = firstCellColumn + columnAdjustment;
                    PointF chamberCenter = block[cellRow, cellColumn].Center;
                    bool evenColumn = chamberColumn % 2 == 0;
                    double chamberLeft = chamberCenter.X;
                    if (!evenColumn)
                    {
                        chamberLeft -= chamberSpacingHalfWidth;
                    }
                    else
                    {
                        chamberLeft += chamberSpacingHalfWidth;
                    }
                    chamberLeft = chamberLeft - chamberHalfWidth + 0.5;
                    double chamberTop = chamberCenter.Y - chamberHalfHeight + 0.5f;
                    currentBlockResults.WellXPositions[chamberRow, chamberColumn] = (int)chamberLeft;
                    currentBlockResults.WellYPositions[chamberRow, chamberColumn] = (int)chamberTop;
                }
            }

            currentBlockResults = blockResultsArray[26 + blockRow];
            firstCellColumn = 100;
            for (int chamberRow = 0; chamberRow < cellsPerChamber; chamberRow++)
            {
                for (int chamberColumn = 0; chamberColumn < outBlockWelColumns; chamberColumn++)
                {
                    int cellRow = firstCellRow + chamberRow;
                    // The third panel maps c to cell 100 + c / 2 with even c on the left, so c =
                    // 98 is the left chamber of cell 149.
                    int columnAdjustment = chamberColumn / 2;
                    int cellColumn = firstCellColumn + columnAdjustment;
                    PointF chamberCenter = block[cellRow, cellColumn].Center;
                    bool evenColumn = chamberColumn % 2 == 0;
                    double chamberLeft = chamberCenter.X;
                    if (evenColumn)
                    {
                        chamberLeft -= chamberSpacingHalfWidth;
                    }
                    else
                    {
                        chamberLeft += chamberSpacingHalfWidth;
                    }
                    chamberLeft = chamberLeft - chamberHalfWidth + 0.5;
                    double chamberTop = chamberCenter.Y - chamberHalfHeight + 0.5f;
                    currentBlockResults.WellXPositions[chamberRow, chamberColumn] = (int)chamberLeft;
                    currentBlockResults.WellYPositions[chamberRow, chamberColumn] = (int)chamberTop;
                }
            }

            currentBlockResults = blockResultsArray[39 + blockRow];
            firstCellColumn = 149;
            for (int chamberRow = 0; chamberRow < cellsPerChamber; chamberRow++)
            {
                for (int chamberColumn = 0; chamberColumn < outBlockWelColumns; chamberColumn++)
                {
                    int cellRow = firstCellRow + chamberRow;
                    // The fourth panel repeats the second panel's mapping from cell 149, so c = 98
                    // is the right chamber of cell 198.
                    int columnAdjustment = (chamberColumn + 1) / 2;
                    int cellColumn = firstCellColumn + columnAdjustment;
                    PointF chamberCenter = block[cellRow, cellColumn].Center;
                    bool evenColumn = chamberColumn % 2 == 0;
                    double chamberLeft = chamberCenter.X;
                    if (!evenColumn)
                    {
                        chamberLeft -= chamberSpacingHalfWidth;
                    }
                    else
                    {
                        chamberLeft += chamberSpacingHalfWidth;
                    }
                    chamberLeft = chamberLeft - chamberHalfWidth + 0.5;
                    double chamberTop = chamberCenter.Y - chamberHalfHeight + 0.5f;
                    currentBlockResults.WellXPositions[chamberRow, chamberColumn] = (int)chamberLeft;
                    currentBlockResults.WellYPositions[chamberRow, chamberColumn] = (int)chamberTop;
                }
            }
        }

        /// <summary>
        /// Writes the corners of the first block in the odd-middle layout; every corner uses a left
        /// chamber, so with middleCellColumnIndex 99 the block spans chamber columns 0 through 198,
        /// which is 199 columns, matching the per-block count from Set200KV1_1. Bottom corners read
        /// cell row cellRows - 1.
        /// </summary>
        private void SetFirstBlockCornerChambers(Block block, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth, int cellRows, int cellColumns, int middleCellColumnIndex, GridFinderManagedVelnoRiaOutputs firstBlockResults)
        {
            PointF topLeftChamberLocation = block[0, 0].Center;
            firstBlockResults.CornerXPositions[0, 0] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            firstBlockResults.CornerYPositions[0, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);

            topLeftChamberLocation = block[cellRows - 1, 0].Center;
            firstBlockResults.CornerXPositions[0, 1] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            firstBlockResults.CornerYPositions[0, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);

            topLeftChamberLocation = block[0, middleCellColumnIndex].Center;
            firstBlockResults.CornerXPositions[1, 0] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            firstBlockResults.CornerYPositions[1, 0] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);

            topLeftChamberLocation = block[cellRows - 1, middleCellColumnIndex].Center;
            firstBlockResults.CornerXPositions[1, 1] = (int)(topLeftChamberLocation.X - chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            firstBlockResults.CornerYPositions[1, 1] = (int)(topLeftChamberLocation.Y - chamberHalfHeight + 0.5f);
        }
    }
}

/*
 * Turns grid-registration cell centres into integer top-left chamber pixel positions, and checks
 * detected block corners against the chip's nominal layout. Positions are written into
 * GridFinderManagedVelnoRiaOutputs arrays. Some methods allocate those arrays and others expect
 * them already allocated. CheckValidityOfCorners builds ideal corner coordinates from
 * chipDefinition spacings and fits them to the detected points by least squares. It flags detected
 * corners that stray from the fit and fills undetected ones from the fit. Other members shift
 * ratio data so it is not negative, copy immuno sample text from m_chipRun into the output
 * containers, and forward progress to an optional callback.
 */
using System.Collections;
using System.Drawing;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Each grid cell holds a pair of chambers side by side, so chamber column j reads cell
        /// column j / 2 and is offset left or right by half the inter-chamber spacing. It writes
        /// into WellXPositions and WellYPositions, which must already be at least
        /// chamberRowsPerBlock by chamberColumnsPerBlock.
        /// </summary>
        private void SetFirstBlockAllChambers(AnalysisEngine.GridRegistration.Block block, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth, int chamberRowsPerBlock, int chamberColumnsPerBlock,
            Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs firstBlockResults)
        {
            for (int i = 0; i < chamberRowsPerBlock; i++)
            {
                for (int j = 0; j < chamberColumnsPerBlock; j++)
                {
                    int y = i;
                    // Integer division maps chamber columns 0 and 1 to cell 0, columns 2 and 3 to
                    // cell 1, and so on.
                    int x = (j / 2);
                    PointF ptTemp = block[y, x].Center;
                    bool bEvenCol = ((j % 2) == 0);
                    double dXPos = (double)ptTemp.X;
                    if (bEvenCol)
                    {
                        //left most of two columns, move to edge of chamber (spacing is from edge of part to edge of part)
                        dXPos -= chamberSpacingHalfWidth;
                    }
                    else
                    {
                        //right most of two columns, move to edge of chamber (spacing is from edge of part to edge of part)
                        dXPos += chamberSpacingHalfWidth;
                    }
                    //move to corner of chamber
                    dXPos -= chamberHalfWidth;
                    //move to pixel center
                    dXPos += 0.5;
                    //move to corner of chamber, sub pixel movement covered by spacing
                    double dYPos = (double)ptTemp.Y - chamberHalfHeight + 0.5f;

                    // Adding 0.5 and then casting to int rounds to the nearest pixel for positive
                    // values. Example: centre X 100.0, spacing half 3.5, half width 10 gives 87
                    // for even j (100 - 3.5 - 10 + 0.5) and 94 for odd j. Centre Y 50.2 with half
                    // height 10 gives 40.7, which becomes 40.
                    firstBlockResults.WellXPositions[i, j] = (int)dXPos;
                    firstBlockResults.WellYPositions[i, j] = (int)dYPos;
                }
            }
        }

        // block is normal, cells are expanded by factor
        private void SetSecondBlockCornerChambers(AnalysisEngine.GridRegistration.Block block, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth, int cellRows, int cellColumns, int middleCellColumnIndex,
            Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs secondBlockResults)
        {
            // CornerXPositions and CornerYPositions are not allocated here and must already be 2
            // by 2. The first index is left (0) or right (1) and the second is top (0) or bottom
            // (1). Every corner adds chamberSpacingHalfWidth, so each one takes the right-hand
            // chamber of its cell's pair. The left corners read middleCellColumnIndex and the
            // right corners read the last cell column.
            PointF ptTemp = block[0, middleCellColumnIndex].Center;
            //left most/top most, move to edge of chamber (spacing is from edge of part to edge of part)
            secondBlockResults.CornerXPositions[0, 0] = (int)(ptTemp.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            secondBlockResults.CornerYPositions[0, 0] = (int)(ptTemp.Y - chamberHalfHeight + 0.5f);

            // Bottom corners come from the last cell row, cellRows - 1, so cellRows must be at
            // least 1.
            ptTemp = block[cellRows - 1, middleCellColumnIndex].Center;
            //left most/bottom most, move to edge of chamber (spacing is from edge of part to edge of part)
            secondBlockResults.CornerXPositions[0, 1] = (int)(ptTemp.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            secondBlockResults.CornerYPositions[0, 1] = (int)(ptTemp.Y - chamberHalfHeight + 0.5f);

            ptTemp = block[0, cellColumns - 1].Center;
            //right most/top most, move to edge of chamber (spacing is from edge of part to edge of part)
            secondBlockResults.CornerXPositions[1, 0] = (int)(ptTemp.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            secondBlockResults.CornerYPositions[1, 0] = (int)(ptTemp.Y - chamberHalfHeight + 0.5f);

            ptTemp = block[cellRows - 1, cellColumns - 1].Center;
            //right most/bottom most, move to edge of chamber (spacing is from edge of part to edge of part)
            secondBlockResults.CornerXPositions[1, 1] = (int)(ptTemp.X + chamberSpacingHalfWidth - chamberHalfWidth + 0.5f);
            secondBlockResults.CornerYPositions[1, 1] = (int)(ptTemp.Y - chamberHalfHeight + 0.5f);
        }

        // block is normal, cells are expanded by factor
        private void SetSecondBlockAllChambers(AnalysisEngine.GridRegistration.Block block, int chamberHalfWidth, int chamberHalfHeight, float chamberSpacingHalfWidth, int chamberRowsPerBlock, int chamberColumnsPerBlock,
            Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs secondBlockResults)
        {
            for (int i = 0; i < chamberRowsPerBlock; i++)
            {
                for (int j = 0; j < chamberColumnsPerBlock; j++)
                {
                    int y = i;
                    // The cell column starts at the fixed offset 99 and is shifted by one relative
                    // to the first block. j = 0 reads cell 99 and takes its right chamber, j = 1
                    // and j = 2 read the left and right chambers of cell 100, and j = 3 starts
                    // cell 101. The block must therefore have at least 100 +
                    // chamberColumnsPerBlock / 2 cell columns.
                    int x = ((j + 1) / 2) + 99;
                    PointF ptTemp = block[y, x].Center;
                    // Parity is taken on j + 1, so even j here takes the right-hand offset, the
                    // opposite of SetFirstBlockAllChambers.
                    bool bEvenCol = (((j + 1) % 2) == 0);
                    double dXPos = (double)ptTemp.X;
                    if (bEvenCol)
                    {
                        //left most of two columns, move to edge of chamber (spacing is from edge of part to edge of part)
                        dXPos -= chamberSpacingHalfWidth;
                    }
                    else
                    {
                        //right most of two columns, move to edge of chamber (spacing is from edge of part to edge of part)
                        dXPos += chamberSpacingHalfWidth;
                    }
                    // The step moves from the chamber's centre to its left edge, and adding 0.5
                    // before the int cast rounds to the nearest pixel.
                    dXPos -= chamberHalfWidth;
                    dXPos += 0.5;
                    //move up 1/2 chamber height 
                    double dYPos = (double)ptTemp.Y - chamberHalfHeight + 0.5f;

                    // The target arrays are not allocated here and must already be sized for every
                    // (i, j).
                    secondBlockResults.WellXPositions[i, j] = (int)dXPos;
                    secondBlockResults.WellYPositions[i, j] = (int)dYPos;
                }
            }
        }

        /// <summary>
        /// Allocates fresh 2 by 2 corner arrays, replacing any existing ones. It then takes the
        /// corner chambers from cells (0,0), (last row,0), (0,last column) and (last row,last
        /// column). It rounds each centre first and then subtracts the half sizes. With no pair
        /// offset, each cell is one chamber here.
        /// </summary>
        private void SetCornerChambersUpperLeft(Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs results, int chamberHalfWidth, int chamberHalfHeight, AnalysisEngine.GridRegistration.Block block, int chamberColumns, int chamberRows)
        {
            //set corner positions
            results.CornerXPositions = new int[2, 2];
            results.CornerYPositions = new int[2, 2];
            int chRow = 0;
            int chCol = 0;
            PointF chlIDUL = block[chRow, chCol].Center;
            // Example: centre (100.6, 50.4) with half sizes 10 and 8 rounds to (101, 50) and
            // stores (91, 42).
            results.CornerXPositions[0, 0] = (int)(chlIDUL.X + 0.5f) - chamberHalfWidth;
            results.CornerYPositions[0, 0] = (int)(chlIDUL.Y + 0.5f) - chamberHalfHeight;
            chRow = chamberRows - 1;
            chCol = 0;
            PointF chlIDLL = block[chRow, chCol].Center;
            results.CornerXPositions[0, 1] = (int)(chlIDLL.X + 0.5f) - chamberHalfWidth;
            results.CornerYPositions[0, 1] = (int)(chlIDLL.Y + 0.5f) - chamberHalfHeight;
            chRow = 0;
            chCol = chamberColumns - 1;
            PointF chlIDUR = block[chRow, chCol].Center;
            results.CornerXPositions[1, 0] = (int)(chlIDUR.X + 0.5f) - chamberHalfWidth;
            results.CornerYPositions[1, 0] = (int)(chlIDUR.Y + 0.5f) - chamberHalfHeight;
            chRow = chamberRows - 1;
            chCol = chamberColumns - 1;
            PointF chlIDLR = block[chRow, chCol].Center;
            results.CornerXPositions[1, 1] = (int)(chlIDLR.X + 0.5f) - chamberHalfWidth;
            results.CornerYPositions[1, 1] = (int)(chlIDLR.Y + 0.5f) - chamberHalfHeight;
        }

        /// <summary>
        /// Allocates new WellXPositions and WellYPositions of chamberRows by chamberColumns,
        /// discarding earlier contents. It fills each entry from the matching block cell, indexed
        /// [row, column], one chamber per cell.
        /// </summary>
        private void SetAllChamberCenters(Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs results, int chamberHalfWidth, int chamberHalfHeight, AnalysisEngine.GridRegistration.Block block, int chamberColumns, int chamberRows)
        {
            //set interior positions
            results.WellXPositions = new int[chamberRows, chamberColumns];
            results.WellYPositions = new int[chamberRows, chamberColumns];
            for (int y = 0; y < chamberRows; y++)
            {
                for (int x = 0; x < chamberColumns; x++)
                {
                    PointF position = block[y, x].Center;
                    results.WellXPositions[y, x] = (int)(position.X + 0.5f) - chamberHalfWidth; //round, X is center of chamber, move to corner
                    results.WellYPositions[y, x] = (int)(position.Y + 0.5f) - chamberHalfHeight; //round, Y is center of chamber, move to corner
                }
            }
        }

        /// <summary>
        /// Skips colour 0. For every other colour and every well, it replaces both first-index
        /// planes 0 and 1 with plane 1 minus plane 0. It then shifts all of those values by the
        /// same amount so the smallest becomes 0.
        /// </summary>
        private Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR DIDCalculateT0Tn(DataModel.AnalysisDataType.C2D2DDouble ratio)
        {
            // The minimum starts at 0, so the later shift only changes data when at least one
            // difference is negative. Example: differences -2 and 3 give a minimum of -2, and they
            // become 0 and 5. Differences 1 and 3 stay unchanged.
            double dMinSubtracted = 0.0;
            for (int j = 1; j < m_iNumColors; j++)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        // The difference is read before either plane is overwritten. Writing plane
                        // 0 first would make plane 1's value equal to the difference, but the
                        // subtraction has already happened, so the order is safe for this one
                        // well.
                        double dSubtracted = ratio.m_data[1, j].m_data[x, y] - ratio.m_data[0, j].m_data[x, y];
                        if (dSubtracted < dMinSubtracted)
                        {
                            dMinSubtracted = dSubtracted;
                        }

                        ratio.m_data[0, j].m_data[x, y] = dSubtracted;
                        ratio.m_data[1, j].m_data[x, y] = dSubtracted;
                    }
                }
            }

            // The second pass cannot be merged with the first, because the global minimum is only
            // known once every colour and well has been visited.
            for (int j = 1; j < m_iNumColors; j++)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        ratio.m_data[0, j].m_data[x, y] -= dMinSubtracted;
                        ratio.m_data[1, j].m_data[x, y] -= dMinSubtracted;
                    }
                }
            }

            // No failing path exists, so the method always returns eAE_ERROR_NULL.
            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.eAE_ERROR_NULL;
        }

        /// <summary>
        /// A false entry in incorrectFlags marks a detected corner. Flags and pts are indexed 4 *
        /// (bX * m_iNumYBlocks + bY) + c, with c as 0 top-left, 1 bottom-left, 2 top-right and 3
        /// bottom-right. Undetected entries of pts are overwritten with fitted positions, even when
        /// the result is false.
        /// </summary>
        private bool CheckValidityOfCorners(ref Point[] pts, bool[] incorrectFlags)
        {//This version is called in a 2x2 blocks context.
            // A single block needs no cross-block check, so it returns true without touching pts.
            if (((m_iNumXBlocks == 1) && (m_iNumYBlocks == 1)))
            {
                return true;
            }
            int numBlocksFullyDetected = 0;
            int numBlocksPartiallyDetected = 0;
            int i;
            // The flags are counted separately in the first half and the second half of the array.
            for (i = 0; (i < incorrectFlags.Length / 2); i++)
            {
                if ((!incorrectFlags[i]))
                {
                    numBlocksFullyDetected++;
                }
            }
            for (i = (incorrectFlags.Length / 2); (i < incorrectFlags.Length); i++)
            {
                if ((!incorrectFlags[i]))
                {
                    numBlocksPartiallyDetected++;
                }
            }

            // The method rejects the input when neither half has at least four detected corners.
            // Example: 3 in the first half and 4 in the second passes.
            if ((numBlocksFullyDetected < 4) && (numBlocksPartiallyDetected < 4))
            {
                return false;
            }


            // This total sets the row count of the fit matrices, one row per detected corner
            // across both halves.
            int numBlocksDetected = 0;
            for (i = 0; (i < incorrectFlags.Length); i++)
            {
                if ((!incorrectFlags[i]))
                {
                    numBlocksDetected++;
                }
            }

            DataModel.Images._PixelResolution pixelResolution = new DataModel.Images._PixelResolution();
            // A missing camera, or a resolution of zero on either axis, falls back to the fixed
            // 15.15 on both axes, which also prevents division by zero below.
            if (((m_chipRun != null) && (m_chipRun.CCDCamera != null)))
            {
                pixelResolution = m_chipRun.CCDCamera.PixelResolution;
                if (((pixelResolution.X == 0) || (pixelResolution.Y == 0)))
                {
                    pixelResolution.X = 15.15;
                    pixelResolution.Y = 15.15;
                }
            }
            else
            {
                pixelResolution.X = 15.15;
                pixelResolution.Y = 15.15;
            }

            int blockSpacingX;
            int blockSpacingY;
            int blockWidth;
            int blockHeight;
            double chamberHalfWidth;
            double chamberHalfHeight;
            // With the camera rotated 90 or 270 degrees, image X uses the chip's Y measurements
            // and image Y uses the chip's X measurements. Block width is (chambers - 1) times the
            // intra-block spacing plus one chamber size, converted to pixels and rounded.
            if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                blockSpacingX = (int)(m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dY / pixelResolution.Y + 0.5);
                blockSpacingY = (int)(m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dX / pixelResolution.X + 0.5);
                blockWidth = (int)((m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY / pixelResolution.Y + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY / pixelResolution.Y + 0.5);
                blockHeight = (int)((m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX / pixelResolution.X + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX / pixelResolution.X + 0.5);
            }
            else
            {
                blockSpacingX = (int)(m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dX / pixelResolution.X + 0.5);
                blockSpacingY = (int)(m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dY / pixelResolution.Y + 0.5);
                blockWidth = (int)((m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX / pixelResolution.X + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX / pixelResolution.X + 0.5);
                blockHeight = (int)((m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY / pixelResolution.Y + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY / pixelResolution.Y + 0.5);
            }

            // Both tolerances hold ChamberSize divided by the resolution, rounded to a whole
            // pixel. They are stored as double for the distance test.
            chamberHalfWidth = (int)(m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX / pixelResolution.X + 0.5);
            chamberHalfHeight = (int)(m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY / pixelResolution.Y + 0.5);

            bool bCornersCorrect = true;

            // Each template and correct row is an ideal corner in homogeneous form (x, y, 1). The
            // detect rows hold the matching measured (x, y).
            DotNetMatrix.GeneralMatrix matrixTemplate = new DotNetMatrix.GeneralMatrix(numBlocksDetected, 3);
            DotNetMatrix.GeneralMatrix matrixCorrect = new DotNetMatrix.GeneralMatrix((m_iNumXBlocks * m_iNumYBlocks * 4), 3);
            DotNetMatrix.GeneralMatrix matrixDetect = new DotNetMatrix.GeneralMatrix(numBlocksDetected, 2);
            int numTemp = 0;
            for (int bX = 0; (bX < m_iNumXBlocks); bX++)
            {
                for (int bY = 0; (bY < m_iNumYBlocks); bY++)
                {
                    for (int c = 0; (c < 4); c++)
                    {
                        // The ideal corner is the block's origin (bX * blockSpacingX, bY *
                        // blockSpacingY), plus blockWidth when c is 2 or 3 and plus blockHeight
                        // when c is 1 or 3. Example: bX = 1, bY = 0, c = 3 gives (blockWidth +
                        // blockSpacingX, blockHeight).
                        int pp = (4 * ((bX * m_iNumYBlocks) + bY) + c);
                        matrixCorrect.Array[pp][0] = ((double)(((c / 2) * blockWidth) + (bX * blockSpacingX)));
                        matrixCorrect.Array[pp][1] = ((double)(((c % 2) * blockHeight) + (bY * blockSpacingY)));
                        matrixCorrect.Array[pp][2] = 1.0;
                        // Only detected corners enter the fit, in the same loop order used later
                        // to walk matrixDetect with numTemp.
                        if ((!incorrectFlags[pp]))
                        {
                            matrixTemplate.Array[numTemp][0] = ((double)(((c / 2) * blockWidth) + (bX * blockSpacingX)));
                            matrixTemplate.Array[numTemp][1] = ((double)(((c % 2) * blockHeight) + (bY * blockSpacingY)));
                            matrixTemplate.Array[numTemp][2] = 1.0;
                            matrixDetect.Array[numTemp][0] = ((double)(pts[((4 * ((bX * m_iNumYBlocks) + bY)) + c)].X));
                            matrixDetect.Array[numTemp][1] = ((double)(pts[((4 * ((bX * m_iNumYBlocks) + bY)) + c)].Y));
                            numTemp++;
                        }
                    }
                }
            }

            // Template times affine equals detect. For a non-square template, DotNetMatrix's
            // Inverse gives a least-squares solution, producing a 3 by 2 affine map from ideal to
            // image coordinates.
            DotNetMatrix.GeneralMatrix matrixAff = (matrixTemplate.Inverse() * matrixDetect);
            // Applying the map back to the detected corners' ideal positions gives the fitted
            // points used for the residuals. Applying it to every ideal corner gives the positions
            // used to fill undetected corners.
            DotNetMatrix.GeneralMatrix matrixDetect2 = (matrixTemplate * matrixAff);
            DotNetMatrix.GeneralMatrix matrixCorrect2 = (matrixCorrect * matrixAff);
            // The allowed residual length is the diagonal of the tolerance box. Example: 10 and 8
            // give about 12.81.
            double dl1 = System.Math.Sqrt(((chamberHalfWidth * chamberHalfWidth)
                            + (chamberHalfHeight * chamberHalfHeight)));

            numTemp = 0;
            for (i = 0; (i < (m_iNumXBlocks * m_iNumYBlocks * 4)); i++)
            {
                if ((!incorrectFlags[i]))
                {
                    double dX = (matrixDetect2.Array[numTemp][0]
                            - matrixDetect.Array[numTemp][0]);
                    double dY = (matrixDetect2.Array[numTemp][1]
                            - matrixDetect.Array[numTemp][1]);
                    // A residual fails if its length exceeds the diagonal or either axis exceeds
                    // its own tolerance. With tolerances 10 and 8, (9, 7) passes and (11, 0) fails
                    // on X. The loop continues after a failure so that missing corners are still
                    // filled.
                    if (((System.Math.Sqrt(((dX * dX)
                                        + (dY * dY))) > dl1) || ((System.Math.Abs(dX) > chamberHalfWidth) || (System.Math.Abs(dY) > chamberHalfHeight))))
                    {
                        bCornersCorrect = false;
                    }

                    numTemp++;
                }
                else
                {
                    // The fitted position is rounded to the nearest pixel. The array elements are
                    // changed in place.
                    pts[i].X = (int)(matrixCorrect2.Array[i][0] + 0.5);
                    pts[i].Y = (int)(matrixCorrect2.Array[i][1] + 0.5);
                }
            }

            // True only when every detected corner lies within tolerance of the fit.
            return bCornersCorrect;
        }

        /// <summary>
        /// Returns eAE_DM_IS_NULLPOINTER without writing anything when there is no chip run.
        /// Otherwise it fills the ten output containers, which must sit at positions 0 to 9 of
        /// output with these exact types, from m_chipRun for every well.
        /// </summary>
        public Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR FillImmunoSampleInfo(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            if (m_chipRun == null)
            {
                return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.eAE_DM_IS_NULLPOINTER;
            }

            // The containers are cast directly, so a wrong type at any position throws. Only
            // cChamberID is later checked for null.
            DataModel.AnalysisDataType.C2DString cSampleName = ((DataModel.AnalysisDataType.C2DString)(output[0]));
            DataModel.AnalysisDataType.C2DDouble dConcentration = ((DataModel.AnalysisDataType.C2DDouble)(output[1]));
            DataModel.AnalysisDataType.C1D2DString cSecondaryColName = ((DataModel.AnalysisDataType.C1D2DString)(output[2]));
            DataModel.AnalysisDataType.C2DString cChamberID = ((DataModel.AnalysisDataType.C2DString)(output[3]));
            DataModel.AnalysisDataType.C2DString cSecondaryColType = ((DataModel.AnalysisDataType.C2DString)(output[4]));
            DataModel.AnalysisDataType.C1D2DString cSecondaryColNameForDF = ((DataModel.AnalysisDataType.C1D2DString)(output[5]));
            DataModel.AnalysisDataType.C1D2DString cPrimaryColName = ((DataModel.AnalysisDataType.C1D2DString)(output[6]));
            DataModel.AnalysisDataType.C1D2DString cPrimaryColType = ((DataModel.AnalysisDataType.C1D2DString)(output[7]));
            DataModel.AnalysisDataType.C2DString cRowID = ((DataModel.AnalysisDataType.C2DString)(output[8]));
            DataModel.AnalysisDataType.C2DString cColID = ((DataModel.AnalysisDataType.C2DString)(output[9]));

            // Per-colour tables are sized m_iNumXWells by m_iNumYWells and indexed [x, y],
            // matching the well loops below.
            ArrayList alDim = new ArrayList();
            alDim.Add(m_iNumXWells);
            alDim.Add(m_iNumYWells);
            // Missing per-colour tables are created for every colour index. Existing tables are
            // kept and overwritten cell by cell.
            for (int i = 0; i < m_iNumColors; i++)
            {
                if (cPrimaryColName.m_data[i] == null)
                {
                    cPrimaryColName.m_data[i] = new DataModel.AnalysisDataType.C2DString(alDim);
                    cPrimaryColName.m_data[i].Init();
                }

                if (cPrimaryColType.m_data[i] == null)
                {
                    cPrimaryColType.m_data[i] = new DataModel.AnalysisDataType.C2DString(alDim);
                    cPrimaryColType.m_data[i].Init();
                }

                if (cSecondaryColName.m_data[i] == null)
                {
                    cSecondaryColName.m_data[i] = new DataModel.AnalysisDataType.C2DString(alDim);
                    cSecondaryColName.m_data[i].Init();
                }

                if (cSecondaryColNameForDF.m_data[i] == null)
                {
                    cSecondaryColNameForDF.m_data[i] = new DataModel.AnalysisDataType.C2DString(alDim);
                    cSecondaryColNameForDF.m_data[i].Init();
                }
            }

            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    // Row-level names, types and IDs are one value per well, shared by all
                    // colours.
                    cSampleName.m_data[i, j] = m_chipRun.GetImmunoRowName(i, j);
                    cSecondaryColType.m_data[i, j] = m_chipRun.GetImmunoRowTypeName(i, j);
                    cRowID.m_data[i, j] = m_chipRun.GetImmunoRowID(i, j);
                    cColID.m_data[i, j] = m_chipRun.GetImmunoColumnID(i, j);

                    // Colour-level names are filled for indices 0 to m_iNumColors - 2, each taken
                    // from probeTypeArray[k]. probeTypeArray must therefore have at least
                    // m_iNumColors - 1 entries, and the table at index m_iNumColors - 1 is left as
                    // initialised.
                    for (int k = 0; k < (m_iNumColors - 1); k++)
                    {
                        cSecondaryColName.m_data[k].m_data[i, j] = m_chipRun.GetImmunoColumnName(i, j, m_chipRun.probeTypeArray[k].Name, "Secondary");
                        cSecondaryColNameForDF.m_data[k].m_data[i, j] = m_chipRun.GetImmunoColumnTypeName(i, j, m_chipRun.probeTypeArray[k].Name, "Secondary");
                        cPrimaryColName.m_data[k].m_data[i, j] = m_chipRun.GetImmunoColumnName(i, j, m_chipRun.probeTypeArray[k].Name, "Primary");
                        cPrimaryColType.m_data[k].m_data[i, j] = m_chipRun.GetImmunoColumnTypeName(i, j, m_chipRun.probeTypeArray[k].Name, "Primary");
                    }

                    // The chamber ID output may be absent, and it is then skipped for every well.
                    if (cChamberID != null)
                    {
                        cChamberID.m_data[i, j] = m_chipRun.GetChamberID(i, j);
                    }
                }
            }

            // Every path past the null check returns eAE_ERROR_NULL.
            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.eAE_ERROR_NULL;
        }

        public void SetProgress(int nPercentage, string szMessage)
        {
            // Reporting is optional. With no callback attached, the call does nothing.
            if (m_backendReportProgress != null)
            {
                m_backendReportProgress(this, new ModuleManagement.VelnoRiaProgressEventArgs(nPercentage, szMessage));
            }
        }
    }
}

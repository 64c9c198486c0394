using System;
using System.Drawing;
using System.IO;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using HC = Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm;
using GM = DotNetMatrix.GeneralMatrix;
using Pelmemex.VelnoRia.AnalysisEngine.GridRegistration;
namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        bool GetGap( int[] nHist, 
                            int nHistSize, 
                            int nTotalCount,
                            int nGapSize, 
                            ref double dGapPos )
        {
            bool bFound = false;
            dGapPos = -1.0;

            int i, j;
            int nNumOfSlots = nHistSize - nGapSize + 1;
            double[] dGapEnergy = new double[nNumOfSlots];
            for (i = 0; i < nNumOfSlots; i++)
            {
                dGapEnergy[i] = 0.0;
                for (j = 0; j < nGapSize; j++)
                {
                    dGapEnergy[i] += nHist[i + j];
                }
            }
            double dGapMaxEnergy = 0.0;
            int nGapMaxEnergy = -1;
            for (i = 0; i < nNumOfSlots; i++)
            {
                if (dGapEnergy[i] > dGapMaxEnergy)
                {
                    dGapMaxEnergy = dGapEnergy[i];
                    nGapMaxEnergy = i + nGapSize / 2;
                }
            }

            double dEnergy1, dEnergy2, dEnergy;
            double dMaxEnergy1 = -1.0;
            int nMaxEnergy1 = -1;
            for (i = nGapMaxEnergy; i < nNumOfSlots; i++)
            {
                dEnergy1 = dGapEnergy[i];
                dEnergy2 = 0.0;
                for (j = i + nGapSize; j < nHistSize; j++)
                {
                    dEnergy2 += nHist[j];
                }
                dEnergy = dEnergy2 - dEnergy1;
                if (dEnergy > 0.0 && dEnergy > dMaxEnergy1)
                {
                    dMaxEnergy1 = dEnergy;
                    nMaxEnergy1 = i;
                    if (dEnergy1 == 0.0)
                        break;
                }
            }

            double dMaxEnergy2 = -1.0;
            int nMaxEnergy2 = -1;
            for (i = 1; i <= nGapMaxEnergy - nGapSize; i++)
            {
                dEnergy1 = dGapEnergy[i];
                dEnergy2 = 0.0;
                for (j = 0; j < i; j++)
                {
                    dEnergy2 += nHist[j];
                }
                dEnergy = dEnergy2 - dEnergy1;
                if (dEnergy > 0.0 && dEnergy > dMaxEnergy2)
                {
                    dMaxEnergy2 = dEnergy;
                    nMaxEnergy2 = i;
                    if (dEnergy1 == 0.0)
                        break;
                }
            }

            if (nMaxEnergy1 >= 0 && nMaxEnergy2 < 0)
            {
                bFound = true;
                dGapPos = nMaxEnergy1 + nGapSize / 2.0;
            }
            else if (nMaxEnergy2 >= 0 && nMaxEnergy1 < 0)
            {
                bFound = true;
                dGapPos = nMaxEnergy2 + nGapSize / 2.0;
            }
            else if (nMaxEnergy2 >= 0 && nMaxEnergy1 >= 0)
            {
                bFound = true;
                if (dMaxEnergy2 > dMaxEnergy1)
                {
                    dGapPos = nMaxEnergy2 + nGapSize / 2.0;
                }
                else
                {
                    dGapPos = nMaxEnergy1 + nGapSize / 2.0;
                }
            }

            return bFound;
        }
        bool GetHistogram( C2D2DDouble ratioValues, 
                                C1D2DByte manCall, 
                                int ic, 
                                int x0, int y0, 
                                int x1, int y1, 
                                int nHistSize, 
                                double dMin, double dMax,
                                ref double dAve,
                                ref double dSTD,
                                ref int[] nHist,
                                ref double dInc,
                                ref int nTotalCount )
        {
            nTotalCount = 0;
            dAve = 0.0;
            for (int x = x0; x <= x1; x++)
            {
                for (int y = y0; y < y1; y++)
                {
                    if ((manCall.m_data[ic].m_data[x, y] & 1) == 1)
                    {
                        dAve += ratioValues.m_data[0, ic].m_data[x, y];
                        nTotalCount++;
                    }
                }
            }

            if (dMax <= dMin || nTotalCount < 2)
                return false;

            dAve = (double)dAve / nTotalCount;
            dSTD = 0.0;
            dInc = (dMax - dMin) / (nHistSize - 1);
            int i;
            for (i = 0; i < nHistSize; i++)
                nHist[i] = 0;
            for (int x = x0; x <= x1; x++)
            {
                for (int y = y0; y < y1; y++)
                {
                    if ((manCall.m_data[ic].m_data[x, y] & 1) == 1)
                    {
                        i = (int)((ratioValues.m_data[0, ic].m_data[x, y] - dMin) / dInc);
                        if (i >= nHistSize)
                            i = nHistSize - 1;
                        nHist[i] += 1;
                        dSTD += (ratioValues.m_data[0, ic].m_data[x, y] - dAve) * (ratioValues.m_data[0, ic].m_data[x, y] - dAve);
                    }
                }
            }
            dSTD = Math.Sqrt(dSTD / nTotalCount);
            return true;
        }

        private bool IsVelnoriaXSystem()
        {
            return HasVelnoriaXTab();
        }

        private bool HasVelnoriaXTab()
        {
            if (isVelnoriaXTagChecked)
            {
                return has_velnoriaXtag;
            }
            bool hasTag = false;
            int nRef = 0;
            if (m_chiprunWrapper.m_strReferences.Count > 0)
            {
                string bmlPath = m_chiprunWrapper.m_strBMLFolder;
                string bmImageName = (string)m_chiprunWrapper.m_strReferences[nRef];
                if (!String.IsNullOrEmpty(bmlPath) && !String.IsNullOrEmpty(bmImageName))
                {
                    using (Stream stream = new System.IO.FileStream(System.IO.Path.Combine(bmlPath, "Data", bmImageName), System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // TIFF tag 700 (XMP) of the first frame, read through System.Drawing.
                        using (System.Drawing.Image BitmapFromStream = System.Drawing.Image.FromStream(stream, false, false))
                        {
                            if (Array.IndexOf(BitmapFromStream.PropertyIdList, 700) >= 0)
                            {
                                hasTag = true;
                            }
                        }

                    }
                }
            }
            isVelnoriaXTagChecked = true;
            has_velnoriaXtag = hasTag;
            return has_velnoriaXtag;
        }

        private bool IsEP1System()
        {
            if (m_chipRun.CCDCamera != null)
            {
                bool hasSmallHeight = m_chipRun.CCDCamera.ActiveArea.Width < 2000; // This is height of image
                bool hasTag = HasEP1Tag();
                return hasSmallHeight || hasTag;
            }
            return false;
        }

        private bool HasEP1Tag()
        {
            if (isEP1TagChecked)
            {
                return has_ep1tag;
            }
            bool hasTag = false;
            int nRef = 0;
            string bmImageName = string.Empty;
            if (m_chiprunWrapper.m_strReferences.Count > 0)
            {
                bmImageName = (string)m_chiprunWrapper.m_strReferences[nRef];
                if (!String.IsNullOrEmpty(bmImageName))
                {
                    hasTag = m_chipRun.FindBMImageFromFileName(bmImageName).IsEP1;
                }
            }
            isEP1TagChecked = true;
            has_ep1tag = hasTag;
            return has_ep1tag;
        }
        protected eAnalysisERROR ChamberFindingBlockBased(
                                                        string strImageFileName,
                                                        C2DBoxData input,
                                                        ref C2DBoxData output,
                                                        int interpolationFactor,
                                                        int sensitivity,
                                                        bool isFirstReferenceImage)
        {
            
            BMImage bmImage = m_chipRun.FindBMImageFromFileName(strImageFileName);
            if (m_bPlaceGridInPlace)
            {
                if (bmImage == null)
                {
                    // Failed to load the image.
                    return eAnalysisERROR.ANLY_CAMERA_GENERAL_ERROR;
                }

                for (int blockIndexX = 0; blockIndexX < m_iNumXBlocks; blockIndexX++)
                {
                    for (int blockIndexY = 0; blockIndexY < m_iNumYBlocks; blockIndexY++)
                    {
                        int nNumChipCols = 0;
                        int nNumChipRows = 0;
                        int nCol = 0;
                        int nRow = 0;
                        double dAX = 0;
                        double dAY = 0;
                        double dIX = 0;
                        double dIY = 0;
                        double dBlockIntervalX = 0;
                        double dBlockIntervalY = 0;
                        m_chipRun.GetImageChamberNumberRowsAndColumns(out nNumChipRows, out nNumChipCols);
                        nNumChipCols = nNumChipCols / m_iNumXBlocks;
                        nNumChipRows = nNumChipRows / m_iNumYBlocks;
                        m_chipRun.GetImageChamberSizeAndInterval(out nCol, out nRow, out dAX, out dAY);
                        m_chipRun.GetImageBlockIntervals(out dBlockIntervalX, out dBlockIntervalY);
                        int nBlockTLCornerX = (int)((bmImage.size.Width - ((m_iNumXBlocks - 1) * dBlockIntervalX + (nNumChipCols - 1) * dAX + nCol)) / 2.0);
                        int nBlockTLCornerY = (int)((bmImage.size.Height - ((m_iNumYBlocks - 1) * dBlockIntervalY + (nNumChipRows - 1) * dAY + nRow)) / 2.0);
                        for (int nR = 0; nR < nNumChipCols; nR++)
                            for (int nC = 0; nC < nNumChipRows; nC++)
                            {
                                int overallRow = blockIndexX * nNumChipCols + nR;
                                int overallCol = blockIndexY * nNumChipRows + nC;
                                output.m_data[overallRow, overallCol] = new CBoxData();
                                output.m_data[overallRow, overallCol].ave = 1;
                                output.m_data[overallRow, overallCol].aveBg = 0;
                                output.m_data[overallRow, overallCol].bwellfound = true;
                                output.m_data[overallRow, overallCol].wellx = (ushort)(nBlockTLCornerX + blockIndexX * dBlockIntervalX + nR * dAX);
                                output.m_data[overallRow, overallCol].welly = (ushort)(nBlockTLCornerY + blockIndexY * dBlockIntervalY + nC * dAY);
                            }
                    } // for blockIndexY
                } // for blockIndexX
                return eAnalysisERROR.ANLY_NOERROR;
            }
            if (bmImage == null || !bmImage.LoadFromFile(m_chiprunWrapper.m_strDataFolder + strImageFileName))
            {
                // Failed to load the image.
                return eAnalysisERROR.ANLY_CAMERA_GENERAL_ERROR;
            }

            int nImageWidth = bmImage.size.Width;
            int nImageHeight = bmImage.size.Height;
            m_chiprunWrapper.SetImageDimension(nImageWidth, nImageHeight);
            int nTotalNumberOfBlocks = (Int32)m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.X * m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.Y;
            Point[] pts = new Point[4 * nTotalNumberOfBlocks];

            //If this is a second or higher reference image processing, then references of predicted well locations can be added to provide better estimation of the chamber locations in block based grid finder
            int[,] predictedWellLocsX = new int[m_iNumYWells, m_iNumXWells];
            int[,] predictedWellLocsY = new int[m_iNumYWells, m_iNumXWells];
           
            if (input == null)
            {
                bool foundBubbles = false;
                if (!m_bHasChipConrners)
                {
                    eAnalysisERROR nRetVal = FindFourCornersBlockBased(bmImage, ref pts, sensitivity, ref predictedWellLocsX, ref predictedWellLocsY);
                    if ( nRetVal != eAnalysisERROR.ANLY_NOERROR)
                    {
                        bmImage.PixelData = null;
                        return nRetVal;
                    }
                    int[] ptsArray = new int[8 * nTotalNumberOfBlocks];

                    for (int i = 0; i < 8 * nTotalNumberOfBlocks; i = i + 2)
                    {
                        ptsArray[i] = pts[i / 2].X;
                    }
                    for (int i = 1; i < 8 * nTotalNumberOfBlocks; i = i + 2)
                    {
                        ptsArray[i] = pts[i / 2].Y;

                    }
                   
                    if (IsHighDensityChip())       // For HD chip, user predicted well location as reference for better chamber matching
                    {
                        m_chiprunWrapper.InputPredictedWellLocations(predictedWellLocsX, predictedWellLocsY);
                    }
                    m_chiprunWrapper.InputChipCornersBlockBased(ptsArray);
                }

                if (!m_chiprunWrapper.FindWellsFromBMImage(
                                bmImage,
                                output,
                                GetInterpolationFactor(interpolationFactor),
                                isFirstReferenceImage,
                                !m_bCornersWereManuallyFound,
                                foundBubbles))
                {
                    bmImage.PixelData = null;
                    return eAnalysisERROR.ANLY_NOT_ENOUGH_EXCITATIONS;
                }
                if (!m_bHasChipConrners && !ValidateRoxChambersAfterWellFinding(output, bmImage))
                {
                    output = null;
                    return eAnalysisERROR.ANLY_BAD_CHIP_CONDITION;
                }
                m_bHasChipConrners = true;
                if (IsHD24x2() || IsHD2x1())     // control the well locations for 2 columns to have the same x-axis
                {
                    bool isRelaxed = true;
                    this.ResetDeviantChambers(output, isRelaxed);
                }
                else if (IsHD200k())    // control well location for 96.96 (2 columns) to have the same x-axis. 
                {
                    if (Is200k52Panels()) // 4K and 200K_52 will not need this
                    {
                        // Do not edit
                    }
                    else
                    {
                        ResetDeviantChambersWithTwinColumns(output);
                    }
                }
            }
            else
            {
                if (!m_chiprunWrapper.FindWellsFromBMImageUseReference(
                            bmImage, 
                            input, 
                            output,
                            GetInterpolationFactor(interpolationFactor)))
                {
                    bmImage.PixelData = null;
                    return eAnalysisERROR.ANLY_NOT_ENOUGH_EXCITATIONS;
                }
                if (IsHD24x2() || IsHD2x1())
                {
                    ResetDeviantChambers(output, false);
                }
                else if (IsHD200k()) // control well location for 96.96 (2 columns) to have the same x-axis. 
                {
                    if (Is200k52Panels()) // 4K and 200K_52 will not need this
                    {
                        // Do not edit
                    }
                    else
                    {
                        ResetDeviantChambersWithTwinColumns(output);
                    }
                }
            }
            bmImage.PixelData = null;
            return eAnalysisERROR.ANLY_NOERROR;
        }

        private bool ValidateRoxChambersAfterWellFinding(C2DBoxData boxData, BMImage bmImage)
        {
            bool chamberValidationPassed = ValidateROXOverlappingChambersAfterWellFinding(boxData);
            if (!chamberValidationPassed)
                return chamberValidationPassed;
            //7.5.0 defect fix where ROX chambers are being placed outside the ROI
            chamberValidationPassed &= ValidateBoundaryChambersAwayFromImageMarginsAfterWellFinding(boxData, bmImage);
            return chamberValidationPassed;
        }

        private bool ValidateROXOverlappingChambersAfterWellFinding(C2DBoxData boxData)
        {
            double chabmerSpacingX = 0, chabmerSpacingY = 0;
            GetChamberSize(ref chabmerSpacingX, ref chabmerSpacingY);
            
            double[] xDistance = new double[8];
            double[] yDistance = new double[8];
            for (int Y = 0; Y < m_iNumYWells; Y++)
            {
                for (int X = 0; X < m_iNumXWells; X++)
                {
                    double myWellx = boxData.m_data[X, Y].wellx;
                    double myWelly = boxData.m_data[X, Y].welly;
                    for (int i = 0; i < 8; i++)
                    {
                        int Xi = X;
                        int Yi = Y;
                        xDistance[i] = Double.NaN;
                        yDistance[i] = Double.NaN;
                        GetNeighborIndices(i, X, Y, ref Xi, ref Yi);
                        if (Xi != X || Yi != Y)
                        {
                            double distX = boxData.m_data[Xi, Yi].wellx;
                            double distY = boxData.m_data[Xi, Yi].welly;
                            xDistance[i] = Math.Abs( myWellx - distX);
                            yDistance[i] = Math.Abs(myWelly - distY);
                            if (xDistance[i] <= chabmerSpacingX && yDistance[i] <= chabmerSpacingY)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        private void GetNeighborIndices(int i, int X, int Y, ref int Xi, ref int Yi)
        {
            if (i == 0 && X > 0 && Y > 0)
            {
                Xi = Xi - 1;
                Yi = Yi - 1;
                return;
            }
            if (i == 1 && X > 0 && Y < m_iNumYWells - 1)
            {
                Xi = Xi - 1;
                Yi = Yi + 1;
                return;
            }
            if (i == 2 && X < m_iNumXWells - 1 && Y < m_iNumYWells - 1)
            {
                Xi = Xi + 1;
                Yi = Yi + 1;
                return;
            }
            if (i == 3 && X < m_iNumXWells - 1 && Y > 0)
            {
                Xi = Xi + 1;
                Yi = Yi - 1;
                return;
            }
            if (i == 4 && X > 0)
            {
                Xi = Xi - 1;
                return;
            }
            if (i == 5 && Y < m_iNumYWells - 1)
            {
                Yi = Yi + 1;
                return;
            }
            if (i == 6 && X < m_iNumXWells - 1)
            {
                Xi = Xi + 1;
                return;
            }
            if (i == 7 && Y > 0)
            {
                Yi = Yi - 1;
                return;
            }
        }

        private void GetChamberSpacings(ref double chabmerSpacingX, ref double chabmerSpacingY)
        {
            double pixelX = 0, pixelY = 0, channelWidth = 0, channelPitch = 0, channelIntervalX = 0, channelIntervalY = 0;
            int chambersX = 0, chambersY = 0;
            GetChipConfigurationParameters(ref pixelX, ref pixelY, ref channelWidth, ref channelPitch, ref channelIntervalX, ref channelIntervalY, ref chabmerSpacingX, ref chabmerSpacingY, ref chambersX, ref chambersY);
        }

        private bool ValidateBoundaryChambersAwayFromImageMarginsAfterWellFinding(C2DBoxData boxData, BMImage bmImage)
        {
            var width = bmImage.size.Width;
            var height = bmImage.size.Height;
            double invalidMargin = 1;   // distance to the image margin
            double cSizeX = 1, cSizeY = 1;
            GetChamberSize(ref cSizeX, ref cSizeY);
            cSizeX += invalidMargin;
            cSizeY += invalidMargin;
            for (int Y = 0; Y < m_iNumYWells; Y++)
            {
                if (boxData.m_data[0, Y].wellx < invalidMargin)
                {
                    return false;
                }
                if (boxData.m_data[m_iNumXWells - 1, Y].wellx > width - cSizeX)
                {
                    // pixel relative to the bottom right corner
                    return false;
                }
            }
            for (int X = 0; X < m_iNumXWells; X++)
            {
                if (boxData.m_data[X, 0].welly < invalidMargin)
                {
                    return false;
                }
                if (boxData.m_data[X, m_iNumYWells - 1].welly > height - cSizeY)
                {
                    // pixel relative to the bottom right corner
                    return false;
                }
            }
            return true;
        }

        private eAnalysisERROR FindFourCornersBlockBased(BMImage myBMimg, 
                                                        ref Point[] pts, 
                                                        int sensitivity, 
                                                        ref int[,] wellLocsX,
                                                        ref int[,] wellLocsY)
        {
            if (m_fw.ForceManualFinding)
                return eAnalysisERROR.ERROR_MANUAL_FINDING;

            ChipDefinition.ChamberInfo myChamberInfo = m_chipRun.chipDefinition.CamberInformation;
            _PixelResolution pr = myBMimg.PixelResolution;
            if (pr.X == 0.0 || pr.Y == 0.0)
            {
                pr.X = 15.15;
                pr.Y = 15.15;
                myBMimg.PixelResolution = pr;
            }

            // run grid finder for block based chambers
            GridFinderManagedLayer.BlockGridFinderManagedVelnoRiaOutputs outputs = null;
            if (IsHighDensityChip())
            {
                if ((outputs = RunGridRegistration(myBMimg, myChamberInfo)) == null)
                {
                    return eAnalysisERROR.ANLY_BAD_CHIP_CONDITION;
                }
            }
            else
            {
                if (sensitivity > 0)
                {
                    myGridFinder.SetSensitivity(sensitivity);
                }
                myGridFinder.SetImage(myBMimg);
                myGridFinder.SetChamberInfo(myChamberInfo);

                if (IsBuslineRemovalRequired())
                {
                    myGridFinder.ChipType = GridFinderManagedLayer.EChipTypes.VELNORIA_192_24;
                }
                myGridFinder.RunOnBlocks();
                outputs = myGridFinder.GetVelnoRiaBlockResults();
            }
            // Rotated 90 degrees, then original block is col_row
            // Not rotated or rotated 180 degrees, original block is row_col
            bool[] skipFittingForThisBlock = new bool[pts.Length];
            for (int i = 0; i < skipFittingForThisBlock.Length; i++)
            {
                skipFittingForThisBlock[i] = false;
            }
            int NumOfChambersXPerBlock = myChamberInfo.NumOfChambersPerBlock.X;
            int NumOfChambersYPerBlock = myChamberInfo.NumOfChambersPerBlock.Y;
            if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                NumOfChambersXPerBlock = myChamberInfo.NumOfChambersPerBlock.Y;
                NumOfChambersYPerBlock = myChamberInfo.NumOfChambersPerBlock.X;
            }

            for (int blockIndexX = 0; blockIndexX < outputs.ArrayBlockOutputs.Length; blockIndexX++)
            {
                GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs output = outputs.ArrayBlockOutputs[blockIndexX];
                int CToAdd = blockIndexX / m_iNumYBlocks;
                int RToAdd = blockIndexX % m_iNumYBlocks;
                int nCAdd;
                int nRAdd;
                nCAdd = CToAdd * NumOfChambersXPerBlock;
                nRAdd = RToAdd * NumOfChambersYPerBlock;

                for (int r = 0; r < NumOfChambersYPerBlock; r++)
                {
                    for (int c = 0; c < NumOfChambersXPerBlock; c++)
                    {
                        if (output.WellXPositions.Length > 0 && output.WellYPositions.Length > 0)
                        {
                            wellLocsX[r + nRAdd,c + nCAdd] = output.WellXPositions[r,c];
                            wellLocsY[r + nRAdd,c + nCAdd] = output.WellYPositions[r,c];
                        }
                    }
                }

                pts[blockIndexX * 4].X = output.CornerXPositions[0, 0];
                pts[blockIndexX * 4].Y = output.CornerYPositions[0, 0];
                pts[blockIndexX * 4 + 1].X = output.CornerXPositions[0, 1];
                pts[blockIndexX * 4 + 1].Y = output.CornerYPositions[0, 1];
                pts[blockIndexX * 4 + 2].X = output.CornerXPositions[1, 0];
                pts[blockIndexX * 4 + 2].Y = output.CornerYPositions[1, 0];
                pts[blockIndexX * 4 + 3].X = output.CornerXPositions[1, 1];
                pts[blockIndexX * 4 + 3].Y = output.CornerYPositions[1, 1];

                // Get Corners for context image coordinates system.
                if (m_chipRun.IsCameraRotated90or270Degrees())
                {
                    pts[blockIndexX * 4 + 1].Y += (Int32)(myChamberInfo.ChamberSize.dX / pr.X);
                    pts[blockIndexX * 4 + 3].Y += (Int32)(myChamberInfo.ChamberSize.dX / pr.X);
                    pts[blockIndexX * 4 + 2].X += (Int32)(myChamberInfo.ChamberSize.dY / pr.Y);
                    pts[blockIndexX * 4 + 3].X += (Int32)(myChamberInfo.ChamberSize.dY / pr.Y);
                }
                else
                {
                    pts[blockIndexX * 4 + 1].Y += (Int32)(myChamberInfo.ChamberSize.dY / pr.Y);
                    pts[blockIndexX * 4 + 3].Y += (Int32)(myChamberInfo.ChamberSize.dY / pr.Y);
                    pts[blockIndexX * 4 + 2].X += (Int32)(myChamberInfo.ChamberSize.dX / pr.X);
                    pts[blockIndexX * 4 + 3].X += (Int32)(myChamberInfo.ChamberSize.dX / pr.X);
                }

                if ((m_iNumXBlocks > 1) || (m_iNumYBlocks > 1))
                {
                    if (output.NumberOfColumnsMissingInBeginningOrEnd != 0 || output.NumberOfRowsMissingInBeginningOrEnd != 0)
                    {
                        for (int cc = 0; cc < 4; cc++)
                        {
                            skipFittingForThisBlock[blockIndexX * 4 + cc] = true;
                        }
                        continue;
                    }
                }

                if (output.NumberOfColumnsMissingInBeginningOrEnd != 0 || output.NumberOfRowsMissingInBeginningOrEnd != 0)
                {
                    return eAnalysisERROR.ANLY_BAD_CHIP_CONDITION;
                }
                // Check whether output is compatible with chip configuration
                if (m_chipRun.IsCameraRotated90or270Degrees())
                {
                    if (output.NumberOfFoundColumns > myChamberInfo.NumOfChambersPerBlock.Y || output.NumberOfFoundRows > myChamberInfo.NumOfChambersPerBlock.X)
                        return eAnalysisERROR.ANLY_BAD_CHIP_CONDITION;
                }
                else
                {
                    if (output.NumberOfFoundColumns > myChamberInfo.NumOfChambersPerBlock.X || output.NumberOfFoundRows > myChamberInfo.NumOfChambersPerBlock.Y)
                        return eAnalysisERROR.ANLY_BAD_CHIP_CONDITION;
                }
            } // for blockIndex

            if (IsHighDensityChip())
            {
                // Not needed for HD chip and it is only implemented for non-HD chip settings
            }
            else
            {
                if (!CheckValidityOfCorners(ref pts, skipFittingForThisBlock))
                {
                    return eAnalysisERROR.ANLY_BAD_CHIP_CONDITION;
                }
            }
            return eAnalysisERROR.ANLY_NOERROR;
        }

        private bool IsBuslineRemovalRequired()
        {
            int nTotalNumberOfBlocks = (Int32)m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.X * m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.Y;
            return (m_chipRun.chipDefinition.CamberInformation.TotalNumberOfChambers == 4608 || m_chipRun.chipDefinition.CamberInformation.TotalNumberOfChambers == 6144) && nTotalNumberOfBlocks == 2;

        }

        private void ResetDeviantChambers(C2DBoxData output, bool isRelaxed = false)
        {
            int numberOfChamberColumns = m_iNumXWells/m_iNumXBlocks;
            int numberOfChamberRows = m_iNumYWells/m_iNumYBlocks;
            for (int columnIndex = 0; columnIndex < m_iNumXBlocks; ++columnIndex)
            {
                for (int rowIndex = 0; rowIndex < m_iNumYBlocks; ++rowIndex)
                {
                    DeviantChambersCorrectionPerBlock(output, rowIndex, columnIndex, numberOfChamberRows, numberOfChamberColumns, isRelaxed);
                }
            }
        }

        private void DeviantChambersCorrection(C2DBoxData output, bool isRelaxed)
        {
            int blockRowIndex = 0;
            int blockColumnIndex = 0;
            int numberOfChamberColumns = m_iNumXWells;
            int numberOfChamberRows = m_iNumYWells;
            DeviantChambersCorrectionPerBlock(output, blockRowIndex, blockColumnIndex, numberOfChamberRows, numberOfChamberColumns, isRelaxed);
        }

        private void DeviantChambersCorrectionPerBlock(C2DBoxData output, int blockRowIndex, int blockColumnIndex, int numberOfChamberRows, int numberOfChamberColumns, bool isRelaxed)
        {
            int N = numberOfChamberRows * numberOfChamberColumns;
            int blockColumnOffset = blockColumnIndex * numberOfChamberColumns;
            int blockRowOffset = blockRowIndex * numberOfChamberRows;
            CellInterpolationScheme cellInterpolationScheme = CellInterpolationScheme.QUADRATIC16;
            GM matrix = CalculateLeastSquares2DInterpolationControlPointsCoordinates(cellInterpolationScheme, output, N, numberOfChamberRows, numberOfChamberColumns, blockRowOffset, blockColumnOffset);

            // Correct deviant chambers if any
            CorrectDeviantChambers(cellInterpolationScheme, matrix, output, numberOfChamberRows, numberOfChamberColumns, blockRowOffset, blockColumnOffset, isRelaxed);
        }
        private GM CalculateLeastSquares2DInterpolationControlPointsCoordinates(CellInterpolationScheme cellInterpolationScheme, C2DBoxData output, int N, int numberOfChamberRows, int numberOfChamberColumns, int blockRowOffset, int blockColumnOffset)
        {
            int totalNumberOfDegreesOfFreedom = GetTotalNumberOfDegreesOfFreedom(cellInterpolationScheme);
            GM b = FormDataPointsVector(N, numberOfChamberRows, numberOfChamberColumns, blockRowOffset, blockColumnOffset, output.m_data);
            GM A = FormShapeMatrix(N, totalNumberOfDegreesOfFreedom, numberOfChamberRows, numberOfChamberColumns, cellInterpolationScheme, output.m_data);
            GM solutionMatrix = A.Solve(b);
            return solutionMatrix;
        }
        private int GetTotalNumberOfDegreesOfFreedom(CellInterpolationScheme cellInterpolationScheme)
        {
            return cellInterpolationScheme != CellInterpolationScheme.LINEAR ? GetNumberOfNodes(cellInterpolationScheme) * 2 : 6;
        }
        private int GetNumberOfNodes(CellInterpolationScheme cellInterpolationScheme)
        {
            if (cellInterpolationScheme == CellInterpolationScheme.BILINEAR)
            {
                return 4;
            }
            if (cellInterpolationScheme == CellInterpolationScheme.QUADRATIC9)
            {
                return 9;
            }
            if (cellInterpolationScheme == CellInterpolationScheme.QUADRATIC16)
            {
                return 16;
            }
            if (cellInterpolationScheme == CellInterpolationScheme.QUADRATIC8)
            {
                return 8;
            }
            if (cellInterpolationScheme == CellInterpolationScheme.QUADRATIC12)
            {
                return 12;
            }
            return 0;
        }
        private GM FormDataPointsVector(int N, int numberOfChamberRows, int numberOfChamberColumns, int blockRowOffset, int blockColumnOffset, CBoxData[,] boxDataArray)
        {
            GM b = new GM(N * 2, 1);
            int Zai = 0;
            for (int r = 0; r < numberOfChamberRows; r++)
            {
                for (int c = 0; c < numberOfChamberColumns; c++)
                {
                    int X = blockColumnOffset + c;
                    int Y = blockRowOffset + r;
                    CBoxData data = boxDataArray[X, Y];
                    float chamberX = data.wellx;
                    float chamberY = data.welly;
                    int i = Zai * 2;
                    b.Array[i][0] = chamberX;
                    b.Array[i + 1][0] = chamberY;
                    Zai++;
                }
            }
            return b;
        }
        private GM FormShapeMatrix(int N, int totalNumberOfDegreesOfFreedom, int numberOfChamberRows, int numberOfChamberColumns, CellInterpolationScheme cellInterpolationScheme, CBoxData[,] boxDataArray)
        {
            GM matrix = new GM(N * 2, totalNumberOfDegreesOfFreedom);
            int Zai = 0;
            for (int r = 0; r < numberOfChamberRows; r++)
            {
                for (int c = 0; c < numberOfChamberColumns; c++)
                {
                    PointF design = GetDesignLocation(r, c, numberOfChamberRows, numberOfChamberColumns);
                    IInterpolation2D interpolation2DFunction = CreateInterpolationFunction(design, cellInterpolationScheme);
                    interpolation2DFunction.SetShapeMatrix(matrix, Zai);
                    ++Zai;
                }
            }
            return matrix;
        }
        private IInterpolation2D CreateInterpolationFunction(PointF Zai, CellInterpolationScheme cellInterpolationScheme)
        {
            IInterpolation2D interpolation = null;
            if (cellInterpolationScheme == CellInterpolationScheme.BILINEAR)
            {
                interpolation = new BilinearQ4(Zai);
            }
            else if (cellInterpolationScheme == CellInterpolationScheme.QUADRATIC9)
            {
                interpolation = new BiquadraticQ9(Zai);
            }
            else if (cellInterpolationScheme == CellInterpolationScheme.QUADRATIC16)
            {
                interpolation = new BicubicQ16(Zai);
            }
            else if (cellInterpolationScheme == CellInterpolationScheme.QUADRATIC8)
            {
                interpolation = new BiquadraticQ8(Zai);
            }
            else if (cellInterpolationScheme == CellInterpolationScheme.QUADRATIC12)
            {
                interpolation = new BicubicQ12(Zai);
            }

            return interpolation;
        }
    }

}

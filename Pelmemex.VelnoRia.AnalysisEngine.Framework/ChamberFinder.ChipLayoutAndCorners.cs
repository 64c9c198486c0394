/*
 * Chip geometry and per-well scoring for ChamberFinder. Four chip corners come from the grid
 * finder. The chip definition's spacings and sizes become pixel dimensions, scaled by a resolution
 * taken from those corners. Chamber matching is passed to the native ChipRunWrapper, with progress
 * and cancellation wired through. Other helpers score wells (uniformity, dimness), median-filter
 * ratio series across shots, and pick histogram thresholds. All of them read shared state:
 * m_chipRun and its chip definition, chipCorners, and the well, shot and colour counts.
 * MatchChambers returns false until chipCorners has been set, and GetChipConfigurationParameters
 * assumes the corner order that find_four_corners produces.
 */
using System;

using System.Drawing;

using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm;
using ModuleManagement;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.Protocol;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;

using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Relays native progress to this finder's own ReportProgressEvent; does nothing when no
        /// handler is attached.
        /// </summary>
        private void OnReportProgress(int n, string s)
        {
            if (ReportProgressEvent != null)
            {
                ReportProgressEvent(n, s);
            }
        }

        /// <summary>
        /// Polled through OnCancellationPending, which MatchChambers hooks onto the wrapper for the
        /// length of the well search.
        /// </summary>
        public event CancellationPendingDelegate CancellationPendingEvent;

        /// <summary>
        /// With no subscriber, cancellation is never requested (false); otherwise the subscriber's
        /// answer is returned as is.
        /// </summary>
        private bool OnCancellationPending()
        {
            bool bCancel = false;
            if (CancellationPendingEvent != null)
            {
                bCancel = CancellationPendingEvent();
            }
            return bCancel;
        }

        /// <summary>
        /// Runs the native well search over the image into output. It fails straight away if
        /// chipCorners is still null, because the corners have to be known first.
        /// </summary>
        bool MatchChambers(BMImage bmImage, C2DBoxData output)
        {
            if (chipCorners == null)
                return false;

            bool result = true;

            // Starting interpolation factor; GetInterpolationFactor lowers it to 2 on large well
            // grids.
            int interpFactor = 4;
            bool chLayout = true;

            // The handlers are attached only for this one call and detached afterwards, so the
            // wrapper does not keep calling back into this finder later.
            m_chiprunWrapper.ReportProgressEvent += new ChipRunWrapper.ReportProgressDelegate(OnReportProgress);
            m_chiprunWrapper.CancellationPendingEvent += new ChipRunWrapper.CancellationPendingDelegate(OnCancellationPending);
            bool refandindvAliC = false; // ref. and indiv. alignments can be correlated.
            bool applyCorr = true;
            // The flags passed in are: chamber layout on, the negation of refandindvAliC (so
            // true), and the correction applied. A false return marks the match as failed but
            // still reaches the unsubscribe below.
            if (false == m_chiprunWrapper.FindWellsFromBMImage(bmImage, output, this.GetInterpolationFactor(interpFactor), chLayout, !refandindvAliC, applyCorr))
            {
                result = false;
            }

            // Removing works with a fresh delegate instance, because delegate equality compares
            // the target object and the method.
            m_chiprunWrapper.ReportProgressEvent -= new ChipRunWrapper.ReportProgressDelegate(OnReportProgress);
            m_chiprunWrapper.CancellationPendingEvent -= new ChipRunWrapper.CancellationPendingDelegate(OnCancellationPending);
            return result;
        }

        /// <summary>
        /// Turns the chip definition into pixel sizes for the whole chip, one block, one well and
        /// the chamber pitch. Each length in definition units is divided by a resolution in
        /// definition units per pixel.
        /// </summary>
        void GetChipConfigurationParameters(ref double totalWidth, ref double totalHeight, ref double blockWidth, ref double blockHeight, ref double wellWidth, ref double wellHeight, ref double intraChamberDeltaX, ref double intraChamberDeltaY, ref int numChambersX, ref int numChambersY)
        {
            int NX_chambers = m_iNumXBlocks;
            int NY_chambers = m_iNumYBlocks;
            double interBlockSpacing_X, interBlockSpacing_Y, chamberSize_X, chamberSize_Y;
            double intraBlockSpacing_X, intraBlockSpacing_Y, blockSize_X, blockSize_Y;
            ChipDefinition.ChamberInfo chamberInformation = m_chipRun.chipDefinition.CamberInformation;

            // A detectable count of zero means the full chambers-per-block count is used instead.
            int x1 = (chamberInformation.NumOfXDetectableChambersPerBlock == 0 ? chamberInformation.NumOfChambersPerBlock.X : chamberInformation.NumOfXDetectableChambersPerBlock);
            int y1 = (chamberInformation.NumOfYDetectableChambersPerBlock == 0 ? chamberInformation.NumOfChambersPerBlock.Y : chamberInformation.NumOfYDetectableChambersPerBlock);
            // With the camera rotated 90 or 270 degrees, every X quantity is read from the
            // definition's Y value and vice versa, so the outputs stay in image axes.
            if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                interBlockSpacing_X = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dY;
                interBlockSpacing_Y = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dX;
                numChambersX = y1;
                numChambersY = x1;

                intraBlockSpacing_X = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY;
                intraBlockSpacing_Y = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX;
                chamberSize_X = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
                chamberSize_Y = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;

                // Block extent is (n-1) pitches plus one chamber. For example, 10 chambers at
                // pitch 100 with size 50 give 9*100+50 = 950.
                blockSize_X = (y1 - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
                blockSize_Y = (x1 - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
            }
            else
            {
                interBlockSpacing_X = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dX;
                interBlockSpacing_Y = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dY;
                numChambersX = x1;
                numChambersY = y1;

                intraBlockSpacing_Y = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY;
                intraBlockSpacing_X = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX;
                chamberSize_Y = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
                chamberSize_X = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;

                blockSize_X = (x1 - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
                blockSize_Y = (y1 - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
            }

            double widthOfChipToUse_pixels = 0;
            double heightOfChipToUse_pixels = 0;

            // The corners are ordered so that 0–2 and 1–3 span the width, and 0–1 and 2–3 span the
            // height. Each extent is the mean of the two opposite edges, which evens out slight
            // skew.
            if(chipCorners != null)
            {
                double imageWidth_pixels1 = Math.Sqrt((double)((chipCorners[0].X - chipCorners[2].X) * (chipCorners[0].X - chipCorners[2].X) + (chipCorners[0].Y - chipCorners[2].Y) * (chipCorners[0].Y - chipCorners[2].Y)));
                double imageWidth_pixels2 = Math.Sqrt((double)((chipCorners[1].X - chipCorners[3].X) * (chipCorners[1].X - chipCorners[3].X) + (chipCorners[1].Y - chipCorners[3].Y) * (chipCorners[1].Y - chipCorners[3].Y)));
                double imageHeight_pixels1 = Math.Sqrt((double)((chipCorners[0].X - chipCorners[1].X) * (chipCorners[0].X - chipCorners[1].X) + (chipCorners[0].Y - chipCorners[1].Y) * (chipCorners[0].Y - chipCorners[1].Y)));
                double imageHeight_pixels2 = Math.Sqrt((double)((chipCorners[2].X - chipCorners[3].X) * (chipCorners[2].X - chipCorners[3].X) + (chipCorners[2].Y - chipCorners[3].Y) * (chipCorners[2].Y - chipCorners[3].Y)));
                widthOfChipToUse_pixels = (imageWidth_pixels1 + imageWidth_pixels2) / 2;
                heightOfChipToUse_pixels = (imageHeight_pixels1 + imageHeight_pixels2) / 2;
            }

            // Whole-chip extent is (blocks-1) inter-block gaps plus (chambers-1) pitches plus one
            // chamber. For example, 2 blocks at gap 1000 with the block above give 1000+900+50 =
            // 1950.
            double calculatedWidth_nanoliters = (NX_chambers - 1) * interBlockSpacing_X;
            calculatedWidth_nanoliters += (numChambersX - 1) * intraBlockSpacing_X;
            calculatedWidth_nanoliters += chamberSize_X;

            double calculatedHeight_nanoliters = (NY_chambers - 1) * interBlockSpacing_Y;
            calculatedHeight_nanoliters += (numChambersY - 1) * intraBlockSpacing_Y;
            calculatedHeight_nanoliters += chamberSize_Y;

            Pelmemex.VelnoRia.DataModel.Images._PixelResolution res = new Pelmemex.VelnoRia.DataModel.Images._PixelResolution();

            // When corners are known, one square resolution is the mean of the width and height
            // ratios. For example, 1950/195 and 1950/195 give 10 units per pixel. Otherwise the
            // camera's resolution is used, and the fixed 15.15 is used when that is missing or
            // zero.
            if (widthOfChipToUse_pixels != 0 && heightOfChipToUse_pixels != 0)
            {
                res.X = res.Y = ((calculatedWidth_nanoliters / widthOfChipToUse_pixels) + (calculatedHeight_nanoliters / heightOfChipToUse_pixels)) / 2;
            }
            else if (m_chipRun != null && m_chipRun.CCDCamera != null)
            {
                res = m_chipRun.CCDCamera.PixelResolution;
                if (res.X == 0.0 || res.Y == 0.0)
                {
                    res.X = 15.15;
                    res.Y = 15.15;
                }
            }
            else
            {
                res.X = 15.15;
                res.Y = 15.15;
            }

            totalWidth = calculatedWidth_nanoliters / res.X;
            totalHeight = calculatedHeight_nanoliters / res.Y;

            blockWidth = blockSize_X / res.X;
            blockHeight = blockSize_Y / res.Y;

            intraChamberDeltaX = intraBlockSpacing_X / res.X;
            intraChamberDeltaY = intraBlockSpacing_Y / res.Y;

            wellWidth = chamberSize_X / res.X;
            wellHeight = chamberSize_Y / res.Y;
        }

        /// <summary>
        /// Index 0 is always accepted. Any other reference is used only when its name differs from
        /// reference 0, so a duplicate of the main reference is skipped.
        /// </summary>
        private bool UseReferenceImage(int index)
        {
            if (index == 0)
                return true; // no penalty for using main reference

            return (m_chiprunWrapper.m_strReferences[index] != m_chiprunWrapper.m_strReferences[0]);
        }

        private bool IsDIDChip()
        {
            return m_chipRun.IsDIDChipRun();
        }

        /// <summary>
        /// True only for DID chip runs in which every entry of threshold row 1 is the panel marker,
        /// from column GetBlockCount() up to the last well column. An empty range counts as true.
        /// </summary>
        private bool IsCtThresholdPanelBased(C2DDouble threshold)
        {
            if (IsDIDChip() == false)
                return false;
            int xStart = m_chipRun.GetBlockCount();
            for (int i = xStart; i < m_iNumXWells; ++i)
            {
                if (threshold.m_data[1, i] != PanelBasedThresholdIndicator)
                    return false;            
            }
            return true;
        }

        /// <summary>
        /// Caps the factor at 2 when the grid has more than 20000 wells. For example, 148*275 =
        /// 40700 wells turns a requested 4 into 2.
        /// </summary>
        private int GetInterpolationFactor(int interpFactor)
        {
            int numOfXYWells = m_iNumXWells * m_iNumYWells;
            if (numOfXYWells > 20000) //200k
                return Math.Min(interpFactor, 2);
            return interpFactor;
        }

        /// <summary>
        /// Copies src into dest; note that CopyToThis is called on the destination.
        /// </summary>
        private void CopyData(C2DBoxData src, C2DBoxData dest)
        {
            dest.CopyToThis(src);
        }

        /// <summary>
        /// Returns the ratio value above which about dPercentTile percent of the qualifying wells
        /// lie. Only wells inside the inclusive rectangle x0..x1, y0..y1 count, and only if their
        /// value exceeds 0.0001 and their quality meets the framework threshold.
        /// </summary>
        private double AutoPanelThresholdByPercentile(C1D2DDouble th3, C1D2DDouble quality, int x0, int y0,
            int x1, int y1, int iColor, double dPercentTile)
        {
            double min = 100000000;
            double max = 0;
            const int NUM_BINS = 1000;
            int num = 0;

            double backgroundOffset = 0.1;
            C2DDouble th3s = th3.m_data[iColor];
            double minQuality = m_fw.QualityThreshold();

            for (int i = x0; i <= x1; ++i)
            {
                for (int k = y0; k <= y1; ++k)
                {
                    if (th3s.m_data[i, k] > 0.0001 && quality.m_data[iColor].m_data[i, k] >= minQuality)
                    {
                        if (th3s.m_data[i, k] < min)
                            min = th3s.m_data[i, k];
                        if (th3s.m_data[i, k] > max)
                            max = th3s.m_data[i, k];
                        num++;
                    }
                }
            }
            // With no qualifying well, the 0.1 background offset is returned. With a single
            // distinct value, that value is returned; this also keeps scale from dividing by zero.
            if (num == 0)
                return backgroundOffset;
            if (min == max)
                return min;

            // scale maps min to bin 0 and max exactly to bin 999, so every qualifying value falls
            // inside the 1000 bins.
            double scale = (NUM_BINS - 1) / (max - min);
            int[] count = new int[NUM_BINS];
            for (int i = 0; i < NUM_BINS; ++i)
                count[i] = 0;
            num = 0;

            for (int i = x0; i <= x1; ++i)
            {
                for (int k = y0; k <= y1; ++k)
                {
                    if (th3s.m_data[i, k] > 0.0001 && quality.m_data[iColor].m_data[i, k] >= minQuality)
                    {
                        ++(count[(int)((th3s.m_data[i, k] - min) * scale)]);
                        num++;
                    }
                }
            }

            double dRet = backgroundOffset;
            if (num > 0)
            {
                // Counts are gathered from the top bin downward until they reach num*percent/100.
                // For example, with 1000 values 0..999 (one per bin) and 5 percent, the target is
                // 50: bins 999..950 are added, i ends at 949, and the result is 950. The walk
                // stops before bin 0, so the lowest result is min plus one bin width.
                int numTh = (int)(num * dPercentTile / 100);
                int numAcc = count[NUM_BINS - 1];
                int i = NUM_BINS - 2;
                while (numAcc < numTh && i > 0)
                {
                    numAcc += count[i];
                    i--;
                }
                dRet = min + (i + 1) / scale;
            }
            return dRet;
        }

        /// <summary>
        /// True when any of the three high-density layout checks matches. The | operator evaluates
        /// all three.
        /// </summary>
        bool IsHighDensityChip()
        {
            return IsHD24x2() | IsHD2x1() | IsHD200k();
        }
        /// <summary>
        /// Each layout check compares the block grid and, where given, the well grid against the
        /// exact counts written in it.
        /// </summary>
        bool IsHD24x2()
        {
            return (m_iNumXBlocks == 2 && m_iNumYBlocks == 24);
        }
        bool IsHD2x1()
        {
            return m_iNumXBlocks == 2 && m_iNumYBlocks == 1 && m_iNumXWells == 148 && m_iNumYWells == 275;
        }
        bool IsHD200kV1_1()
        {
            return m_iNumXBlocks == 2 && m_iNumYBlocks == 1 && m_iNumXWells == 398 && m_iNumYWells == 507;
        }
        bool IsHD200kV1_2And2_2()
        {
            return m_iNumXBlocks == 2 && m_iNumYBlocks == 1 && m_iNumXWells == 396 && m_iNumYWells == 507;
        }
        bool IsHD200kV3_3()
        {
            return m_iNumXBlocks == 2 && m_iNumYBlocks == 1 && m_iNumXWells == 348 && m_iNumYWells == 507;
        }
        bool IsHD200kV4_5()
        {
            return m_iNumXBlocks == 2 && m_iNumYBlocks == 1 && m_iNumXWells == 348 && m_iNumYWells == 561;
        }
        bool IsHD200k()
        {
            // Besides the four listed grids, any run whose barcode starts with the fixed prefix
            // also counts, as Is200k52Panels does.
            return (IsHD200kV1_1() || IsHD200kV1_2And2_2() || IsHD200kV3_3() || IsHD200kV4_5()) | m_chipRun.Barcode.StartsWith("8899"); // panels
        }
        /// <summary>
        /// Matches a definition with a single block of 96 by 96 chambers.
        /// </summary>
        bool IsM96ChipRun()
        {
            return (m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.X == 1 && m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.Y == 1 &&
                m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X == 96 && m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y == 96);
        }
        bool Is200k52Panels()
        {
            return m_chipRun.Barcode.StartsWith("8899");
        }

        /// <summary>
        /// Finds the four chip corners in pts. A forced manual setting returns the manual-finding
        /// code without searching. Every other failure is reported as ERROR_WRONG_CHIPTYPE.
        /// </summary>
        private ErrorHandle.eAnalysisERROR FindFourCorners(BMImage myBMimg, ref Point[] pts, int sensitivity)
        {
            if (m_fw.ForceManualFinding)
                return eAnalysisERROR.ERROR_FIND_CORNERS_MANUALLY;
            ErrorHandle.eAnalysisERROR result = find_four_corners(myBMimg, ref pts, sensitivity);
            // For the 96x96 layout only, a wrong-chip result is retried once with the chamber
            // width raised by 30. The width is restored right after the retry, so later geometry
            // uses the defined size.
            if (result == eAnalysisERROR.ERROR_FIND_CORNERS_WRONGCHIP && IsM96ChipRun())
            {
                m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX += 30;
                result = find_four_corners(myBMimg, ref pts, sensitivity);
                m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX -= 30;
            }
            if (result != eAnalysisERROR.ERROR_NoError)
                result = eAnalysisERROR.ERROR_WRONG_CHIPTYPE;
            return result;
        }

        /// <summary>
        /// Configures the grid finder from the chip definition and runs it, then reads back the
        /// four corners. The definition is changed temporarily so the finder sees one detectable
        /// grid, and each change is undone before returning.
        /// </summary>
        private eAnalysisERROR find_four_corners(BMImage myBMimg, ref Point[] pts, int sensitivity)
        {
            ChipDefinition.ChamberInfo chamberInfo = m_chipRun.chipDefinition.CamberInformation;
            Pelmemex.VelnoRia.DataModel.Images._PixelResolution resolution = myBMimg.PixelResolution;
            // A missing resolution is replaced with 15.15 and written back to the image, so the
            // finder and the corner offsets below do not divide by zero.
            if (resolution.X == 0.0 || resolution.Y == 0.0)
            {
                resolution.X = 15.15;
                resolution.Y = 15.15;
                myBMimg.PixelResolution = resolution;
            }

            // A sensitivity of 0 or less leaves the finder's current sensitivity unchanged.
            if (sensitivity > 0)
            {
                myGridFinder.SetSensitivity(sensitivity);
            }

            myGridFinder.SetImage(myBMimg);

            int nPointsPerBlock_X = chamberInfo.NumOfChambersPerBlock.X;
            int numBlocks_X = chamberInfo.NumOfBlocks.X;
            double interBlockSpacing_X = chamberInfo.Inter_Block_Spacing.dX;
            double intraBlockSpacing_X = chamberInfo.Intra_Block_ChamberSpacing.dX;
            int nPointsPerBlock_Y = chamberInfo.NumOfChambersPerBlock.Y;
            int numBlocks_Y = chamberInfo.NumOfBlocks.Y;
            double interBlockSpacing_Y = chamberInfo.Inter_Block_Spacing.dY;
            double intraBlockSpacing_Y = chamberInfo.Intra_Block_ChamberSpacing.dY;

            // The original chamber counts are saved here because the branches below overwrite
            // them, and the error paths must restore them.
            int actualNumOfChamberPerBlockXBeforeChange = chamberInfo.NumOfChambersPerBlock.X;
            int actualNumOfChamberPerBlockYBeforeChange = chamberInfo.NumOfChambersPerBlock.Y;

            bool blockInterlacedInBothDirection = m_chipRun.chipDefinition.CamberInformation.IsBlockInterlaced();
            // Interlaced blocks along the one multi-block axis are merged into a single block:
            // chambers are multiplied, the gap is zeroed and the pitch is divided. For example, 2
            // blocks of 10 at pitch 100 become 20 chambers at pitch 50. Interlacing on both axes
            // at once throws.
            if (blockInterlacedInBothDirection)
            {
                if (numBlocks_X > 1 && numBlocks_Y > 1)
                {
                    throw new System.Exception("Interlaced blocks in both directions not allowed.");
                }
                else if (numBlocks_X > 1 && numBlocks_Y == 1)
                {
                    chamberInfo.NumOfChambersPerBlock.X *= numBlocks_X;
                    chamberInfo.NumOfBlocks.X = 1;
                    chamberInfo.Inter_Block_Spacing.dX = 0;
                    chamberInfo.Intra_Block_ChamberSpacing.dX /= numBlocks_X;
                }
                else if (numBlocks_X == 1 && numBlocks_Y > 1)
                {
                    chamberInfo.NumOfChambersPerBlock.Y *= numBlocks_Y;
                    chamberInfo.NumOfBlocks.Y = 1;
                    chamberInfo.Inter_Block_Spacing.dY = 0;
                    chamberInfo.Intra_Block_ChamberSpacing.dY /= numBlocks_Y;
                }
            }
            else 
            {
                // Without interlacing, nonzero detectable counts replace the chamber counts, so
                // the finder looks only for the detectable grid.
                if (chamberInfo.NumOfXDetectableChambersPerBlock != 0)
                {
                    chamberInfo.NumOfChambersPerBlock.X = chamberInfo.NumOfXDetectableChambersPerBlock;
                }
                if (chamberInfo.NumOfYDetectableChambersPerBlock != 0)
                {
                    chamberInfo.NumOfChambersPerBlock.Y = chamberInfo.NumOfYDetectableChambersPerBlock;
                }
            }
            myGridFinder.SetChamberInfo(chamberInfo);

            // Chips that need bus-line removal are given the DID chip type before Run.
            if (IsBuslineRemovalRequired())
            {
                myGridFinder.ChipType = GridFinderManagedLayer.EChipTypes.eDIDChip;
            }

            myGridFinder.Run();

            GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs output = myGridFinder.GetVelnoRiaResults();

            // Output index [0,0] becomes pts[0], [0,1] becomes pts[1], [1,0] becomes pts[2] and
            // [1,1] becomes pts[3]. This is the order GetChipConfigurationParameters relies on.
            pts[0].X = output.CornerXPositions[0, 0];
            pts[0].Y = output.CornerYPositions[0, 0];
            pts[1].X = output.CornerXPositions[0, 1];
            pts[1].Y = output.CornerYPositions[0, 1];
            pts[2].X = output.CornerXPositions[1, 0];
            pts[2].Y = output.CornerYPositions[1, 0];
            pts[3].X = output.CornerXPositions[1, 1];
            pts[3].Y = output.CornerYPositions[1, 1];

            // The lower corners (1, 3) are moved down, and the right corners (2, 3) moved right,
            // by one chamber size in whole pixels. Rotation swaps which size goes on which axis.
            // For example, 50/10 moves them 5 pixels.
            if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                pts[1].Y += (int)(chamberInfo.ChamberSize.dX / resolution.X);
                pts[3].Y += (int)(chamberInfo.ChamberSize.dX / resolution.X);
                pts[2].X += (int)(chamberInfo.ChamberSize.dY / resolution.Y);
                pts[3].X += (int)(chamberInfo.ChamberSize.dY / resolution.Y);
            }
            else
            {
                pts[1].Y += (int)(chamberInfo.ChamberSize.dY / resolution.Y);
                pts[3].Y += (int)(chamberInfo.ChamberSize.dY / resolution.Y);
                pts[2].X += (int)(chamberInfo.ChamberSize.dX / resolution.X);
                pts[3].X += (int)(chamberInfo.ChamberSize.dX / resolution.X);
            }

            eAnalysisERROR resultCode = ErrorHandle.eAnalysisERROR.ERROR_NoError;
            // Missing rows or columns at either end, or more found than expected, mean the grid
            // does not fit this chip. When rotated, columns are checked against the Y count and
            // rows against the X count.
            if ((output.NumberOfColumnsMissingInBeginningOrEnd != 0) || (output.NumberOfRowsMissingInBeginningOrEnd != 0))
            {
                chamberInfo.NumOfChambersPerBlock.X = actualNumOfChamberPerBlockXBeforeChange;
                chamberInfo.NumOfChambersPerBlock.Y = actualNumOfChamberPerBlockYBeforeChange;

                resultCode = ErrorHandle.eAnalysisERROR.ERROR_FIND_CORNERS_WRONGCHIP;
            }
            else if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                if (output.NumberOfFoundColumns > chamberInfo.NumOfChambersPerBlock.Y || output.NumberOfFoundRows > chamberInfo.NumOfChambersPerBlock.X)
                {
                    chamberInfo.NumOfChambersPerBlock.X = actualNumOfChamberPerBlockXBeforeChange;
                    chamberInfo.NumOfChambersPerBlock.Y = actualNumOfChamberPerBlockYBeforeChange;

                    resultCode = ErrorHandle.eAnalysisERROR.ERROR_FIND_CORNERS_WRONGCHIP;
                }
            }
            else
            {
                if (output.NumberOfFoundColumns > chamberInfo.NumOfChambersPerBlock.X || output.NumberOfFoundRows > chamberInfo.NumOfChambersPerBlock.Y)
                {
                    chamberInfo.NumOfChambersPerBlock.X = actualNumOfChamberPerBlockXBeforeChange;
                    chamberInfo.NumOfChambersPerBlock.Y = actualNumOfChamberPerBlockYBeforeChange;

                    resultCode = ErrorHandle.eAnalysisERROR.ERROR_FIND_CORNERS_WRONGCHIP;
                }
            }

            // Undoes the interlace merge using the values saved before it. Any pts already written
            // stay as they are.
            if (blockInterlacedInBothDirection)
            {
                if (numBlocks_X > 1 && numBlocks_Y == 1)
                {
                    chamberInfo.NumOfChambersPerBlock.X = nPointsPerBlock_X;
                    chamberInfo.NumOfBlocks.X = numBlocks_X;
                    chamberInfo.Inter_Block_Spacing.dX = interBlockSpacing_X;
                    chamberInfo.Intra_Block_ChamberSpacing.dX = intraBlockSpacing_X;
                }
                else if (numBlocks_X == 1 && numBlocks_Y > 1)
                {
                    chamberInfo.NumOfChambersPerBlock.Y = nPointsPerBlock_Y;
                    chamberInfo.NumOfBlocks.Y = numBlocks_Y;
                    chamberInfo.Inter_Block_Spacing.dY = interBlockSpacing_Y;
                    chamberInfo.Intra_Block_ChamberSpacing.dY = intraBlockSpacing_Y;
                }
            }
            else
            {
                // Restores counts only where a detectable count had replaced them; a count
                // restored on an error path is just set again.
                if (chamberInfo.NumOfXDetectableChambersPerBlock != 0)
                {
                    chamberInfo.NumOfChambersPerBlock.X = actualNumOfChamberPerBlockXBeforeChange;
                }
                if (chamberInfo.NumOfYDetectableChambersPerBlock != 0)
                {
                    chamberInfo.NumOfChambersPerBlock.Y = actualNumOfChamberPerBlockYBeforeChange;
                }
            }
            return resultCode;
        }

        /// <summary>
        /// Scores each found well by stderrWell/ave, mapped linearly so that dZero gives 0 and dOne
        /// gives 1, clamped outside that range. For example, dZero 0.1 and dOne 0.3 with a ratio of
        /// 0.2 give 0.5. Wells not found, or with ave 0, score 0.
        /// </summary>
        private eAnalysisERROR Uniformity(Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DBoxData pBoxData,
            double dOne,
            double dZero,
            C2DDouble uniform)
        {
            // Nearly equal bounds are pulled apart by a millionth of dOne, so scale stays finite.
            if (Math.Abs(dZero - dOne) < 0.000001 * dOne)
                dOne = dZero + 0.000001 * dOne;
            double scale = 1 / (dOne - dZero);
            for (int ic = 0; ic < m_iNumXWells; ic++)
            {
                for (int jx = 0; jx < m_iNumYWells; jx++)
                {
                    uniform.m_data[ic, jx] = 0.0;
                    if (pBoxData.m_data[ic, jx].bwellfound && pBoxData.m_data[ic, jx].ave != 0)
                    {
                        double units = pBoxData.m_data[ic, jx].stderrWell / pBoxData.m_data[ic, jx].ave;
                        if (units < dZero)
                            uniform.m_data[ic, jx] = 0;
                        else if (units > dOne)
                            uniform.m_data[ic, jx] = 1;
                        else
                            uniform.m_data[ic, jx] = (units - dZero) * scale;
                    }
                }
            }

            return ErrorHandle.eAnalysisERROR.ERROR_NoError;
        }

        /// <summary>
        /// Scores each well's background-subtracted signal in units of the local background spread.
        /// The spread is the sample standard deviation of aveBg over the found wells in the 3x3
        /// neighbourhood. The score is mapped to 0..1 between dZero and dOne, like Uniformity.
        /// </summary>
        private eAnalysisERROR DimWell(C2DBoxData pBoxData,
            double dOne,
            double dZero,
            ref C2DDouble dimwell)
        {
            if (Math.Abs(dZero - dOne) < 0.000001 * dOne)
                dOne = dZero + 0.000001 * dOne;

            double scale = 1 / (dOne - dZero);
            int iFill = 0;
            int jy, ic, ix;
            for (ic = 0; ic < m_iNumXWells; ic++)
            {
                for (jy = 0; jy < m_iNumYWells; jy++)
                {
                    dimwell.m_data[ic, jy] = 0.0;
                }
            }

            // Only interior wells have a full 3x3 neighbourhood. A neighbourhood with fewer than
            // two found wells cannot give a sample deviation, so the well keeps the 0 set above.
            for (ic = 1; ic < m_iNumXWells - 1; ic++)
            {
                for (jy = 1; jy < m_iNumYWells - 1; jy++)
                {
                    iFill = 0;
                    double bgsum = 0.0, varisum = 0;
                    for (ix = -1; ix <= 1; ix++)
                    {
                        for (int jx = -1; jx <= 1; jx++)
                        {
                            if (pBoxData.m_data[ic + ix, jy + jx].bwellfound)
                            {
                                bgsum += pBoxData.m_data[ic + ix, jy + jx].aveBg;
                                iFill++;
                                varisum += pBoxData.m_data[ic + ix, jy + jx].aveBg * pBoxData.m_data[ic + ix, jy + jx].aveBg;
                            }
                        }
                    }
                    if (iFill < 2) continue;

                    double avebg = bgsum / iFill;

                    // Sample variance comes from the sums as (sum of squares - sum*mean)/(n-1).
                    // For example, backgrounds 1, 2, 3 give (14-12)/2 = 1, so the spread is 1.
                    double stdbg = Math.Sqrt((varisum - bgsum * avebg) / (iFill - 1));
                    double ave = pBoxData.m_data[ic, jy].ave - pBoxData.m_data[ic, jy].aveBg;
                    ave = ave / stdbg;
                    if (ave > dOne)
                        dimwell.m_data[ic, jy] = 1.0;
                    else if (ave < dZero)
                        dimwell.m_data[ic, jy] = 0.0;
                    else
                        dimwell.m_data[ic, jy] = (ave - dZero) * scale;
                }
            }

            // Border columns copy their inner neighbour first, then border rows. Because rows come
            // second, each corner takes the value of its diagonal interior well.
            ic = 0;
            for (jy = 0; jy < m_iNumYWells; jy++)
                dimwell.m_data[ic, jy] = dimwell.m_data[ic + 1, jy];
            ic = m_iNumXWells - 1;
            for (jy = 0; jy < m_iNumYWells; jy++)
                dimwell.m_data[ic, jy] = dimwell.m_data[ic - 1, jy];
            jy = 0;
            for (ic = 0; ic < m_iNumXWells; ic++)
                dimwell.m_data[ic, jy] = dimwell.m_data[ic, jy + 1];
            jy = m_iNumYWells - 1;
            for (ic = 0; ic < m_iNumXWells; ic++)
                dimwell.m_data[ic, jy] = dimwell.m_data[ic, jy - 1];
            return ErrorHandle.eAnalysisERROR.ERROR_NoError;
        }
        /// <summary>
        /// Replaces each interior shot k with the median of shots k-1, k, k+1 for every well and
        /// every colour from 1 up; colour 0 is skipped. It returns early for the 400x276x4 digital
        /// PCR format or when there are fewer than 10 shots.
        /// </summary>
        private void MedianFilter3(C2D2DDouble ratio)
        {
            if (m_chipRun.ApplicationType == VelnoRiaApplications.eApplicationDigitalPCRChip400x276x4Format || m_iNumShoots < 10)
                return;
            double[] ra = new double[m_iNumShoots];
            int ic, jx;
            double v1, v2, v3;
            for (int dy = 1; dy < m_iNumColors; dy++)
            {
                int iFix = 0;
                for (ic = 0; ic < m_iNumXWells; ic++)
                {
                    for (jx = 0; jx < m_iNumYWells; jx++)
                    {
                        for (int k = 1; k < m_iNumShoots - 1; k++)
                        {
                            v1 = ratio.m_data[k - 1, dy].m_data[ic, jx];
                            v2 = ratio.m_data[k, dy].m_data[ic, jx];
                            v3 = ratio.m_data[k + 1, dy].m_data[ic, jx];
                            // Median of three: whichever value lies between the other two is kept.
                            // For example, 5, 9, 6 gives 6.
                            if ((v1 >= v2 && v1 <= v3) || (v1 >= v3 && v1 <= v2))
                            {
                                ra[k] = v1;
                            }
                            else if ((v2 >= v1 && v2 <= v3) || (v2 >= v3 && v2 <= v1))
                            {
                                ra[k] = v2;
                            }
                            else
                            {
                                ra[k] = v3;
                            }
                        }
                        // The medians are written back only after the full pass. Every window
                        // therefore uses the original values, unlike MedianRecursiveFilter3.
                        for (int k = 1; k < m_iNumShoots - 1; k++)
                        {
                            ratio.m_data[k, dy].m_data[ic, jx] = ra[k];
                        }
                        // check the first cycle
                        if (m_iNumShoots > 2)
                        {
                            double f1_f0 = Math.Abs(ratio.m_data[0, dy].m_data[ic, jx] - ratio.m_data[1, dy].m_data[ic, jx]);
                            double f1_f2 = Math.Abs(ratio.m_data[2, dy].m_data[ic, jx] - ratio.m_data[1, dy].m_data[ic, jx]);
                            // The first shot is replaced by the second when its jump to shot 1 is
                            // more than three times the step from shot 1 to shot 2. Each
                            // replacement is counted.
                            if (f1_f0 > 3 * f1_f2)
                            {
                                ratio.m_data[0, dy].m_data[ic, jx] = ratio.m_data[1, dy].m_data[ic, jx];
                                iFix++;
                            }
                        }
                    }
                }
                // If more than half of all wells in a colour needed that replacement, the first
                // shot of every well in the colour is replaced by the second.
                if (iFix > m_iNumXWells * m_iNumYWells / 2)
                {
                    for (ic = 0; ic < m_iNumXWells; ic++)
                    {
                        for (jx = 0; jx < m_iNumYWells; jx++)
                            ratio.m_data[0, dy].m_data[ic, jx] = ratio.m_data[1, dy].m_data[ic, jx];
                    }
                }
            }
        }
        
        /// <summary>
        /// Same three-point median over shots as MedianFilter3, for colours from 1 up. It writes in
        /// place, so each window sees the already-filtered previous shot, and it has no shot-count
        /// or application guard.
        /// </summary>
        private void MedianRecursiveFilter3(C2D2DDouble ratio)
        {
            int ic, jx;
            double v1, v2, v3;
            for (int dy = 1; dy < m_iNumColors; dy++)
            {
                for (ic = 0; ic < m_iNumXWells; ic++)
                {
                    for (jx = 0; jx < m_iNumYWells; jx++)
                    {
                        for (int k = 1; k < m_iNumShoots - 1; k++) // forget the boundary points
                        {
                            v1 = ratio.m_data[k - 1, dy].m_data[ic, jx];
                            v2 = ratio.m_data[k, dy].m_data[ic, jx];
                            v3 = ratio.m_data[k + 1, dy].m_data[ic, jx];
                            if ((v1 >= v2 && v1 <= v3) || (v1 >= v3 && v1 <= v2))
                            {
                                ratio.m_data[k, dy].m_data[ic, jx] = v1;
                            }
                            else if ((v2 >= v1 && v2 <= v3) || (v2 >= v3 && v2 <= v1))
                            {
                                ratio.m_data[k, dy].m_data[ic, jx] = v2;
                            }
                            else
                            {
                                ratio.m_data[k, dy].m_data[ic, jx] = v3;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an image chamber position to its reagent inlet. The 1-based sub-block index becomes
        /// a 0-based reagent index.
        /// </summary>
        private int GetReagentIndexFromImageIndex(int x, int y)
        {
            int blockLocationX, subBlockIndex;
            m_chipRun.ChamberImageIndexToInletIndex(x, y, null, out blockLocationX, out subBlockIndex);
            return subBlockIndex - 1; //change to 0-based
        }

        /// <summary>
        /// Writes one CSV line per shot and colour: shot, colour, then the wellx,welly pair of
        /// every chamber. Rows are outer and columns inner. The grid size is the full
        /// blocks-times-chambers count from the definition.
        /// </summary>
        private void SaveRippingResultsForDebugging(C2D2DBoxData ddBox, string filename)
        {
            int width = m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.X * m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X;
            int height = m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.Y * m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y;
            System.IO.StreamWriter logWriter = new System.IO.StreamWriter(filename, false);

            for (int i = 0; i < m_iNumShoots; ++i)
            {
                for (int j = 0; j < m_iNumColors; ++j)
                {
                    logWriter.Write(i);
                    logWriter.Write(",");
                    logWriter.Write(j);

                    for (int y = 0; y < height; ++y)
                    {
                        for (int x = 0; x < width; ++x)
                        {
                            CBoxData cbox = ddBox.m_data[i, j].m_data[x, y];
                            int wellx = cbox.wellx;
                            int welly = cbox.welly;
                            logWriter.Write(",");
                            logWriter.Write(wellx);
                            logWriter.Write(",");
                            logWriter.Write(welly);
                        }
                    }
                    logWriter.WriteLine();
                }
            }
            logWriter.Close();
        }

        /// <summary>
        /// Finds the range of shot-0 ratios in colour ic, taking only wells whose manual-call byte
        /// has bit 0 set. With no such well, dMin stays 1e10 and dMax stays 0.
        /// </summary>
        private void GetRatioMaxMin(C2D2DDouble ratioValues, C1D2DByte manCall, int ic, ref double dMin, ref double dMax)
        {
            dMin = 10000000000.0;
            dMax = 0.0;
            for (int i = 0; i < m_iNumXWells; ++i)
            {
                for (int j = 0; j < m_iNumYWells; ++j)
                {
                    if ((manCall.m_data[ic].m_data[i, j] & 1) == 1)
                    {
                        if (dMin > ratioValues.m_data[0, ic].m_data[i, j])
                            dMin = ratioValues.m_data[0, ic].m_data[i, j];
                        if (dMax < ratioValues.m_data[0, ic].m_data[i, j])
                            dMax = ratioValues.m_data[0, ic].m_data[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// Picks a ratio cut for colour ic over the given rectangle from a 100-bin histogram
        /// between dMin and dMax. If no histogram can be built, it returns 1.
        /// </summary>
        private double CalculateRatioThreshold(C2D2DDouble ratioValues, C1D2DByte manCall, int ic, int x0, int y0,
            int x1, int y1, double dMin, double dMax, bool bGlobalAnalysis)
        {
            double iThreshold = 1;
            const int numBins = 100;
            int[] hist = new int[numBins];
            int count = 0;
            double mean = 0;
            double sigma = 0;
            double binWidth = 0;
            if (GetHistogram(ratioValues, manCall, ic, x0, y0, x1, y1, numBins, dMin, dMax,
                ref mean, ref sigma, ref hist, ref binWidth, ref count))
            {
                double ratio = 0;
                // A gap found in the histogram wins: its bin position is turned back into a ratio.
                // For example, position 42 with bin width 0.02 and dMin 0.5 gives 1.34.
                if (GetGap(hist, numBins, count, 10, ref ratio))
                {
                    iThreshold = ratio * binWidth + dMin;
                }
                else if (bGlobalAnalysis)
                    iThreshold = Math.Min(mean + 5 * sigma, dMax);
                else
                {
                    // Locally, the mean is compared with the centre of the range dMin to dMax. Below it, the
                    // threshold sits 5σ above the mean, capped at dMax. Otherwise it sits 5σ
                    // below, floored at 0.
                    double midPoint = (dMax + dMin) / 2;
                    if (mean < midPoint)
                        iThreshold = Math.Min((mean + 5 * sigma), dMax);
                    else
                        iThreshold = Math.Max(0, mean - 5 * sigma);
                }
            }
            return iThreshold;
        }
    }
}

/*
 * Computes per-chamber neighbourhood statistics and scores, sets up per-panel thresholds and
 * target-hit counts, and prepares image-based grid registration. The neighbour methods collect
 * ring-shaped lists of interior and edge chambers, which CalculateNearestChambersStatistics
 * reduces to means and standard deviations for the two score functions. The public panel methods
 * take ArrayList inputs and fill ArrayList outputs, working on colour channels from index 1
 * upward. Their data types line up: per-well ratio thresholds feed RatioTargetHitMarking, its
 * boolean hits feed TargetHitCountingPerBlock, and those counts feed
 * CtTargetConcentrationComputingPerBlock. Grid registration enhances a reloaded image, then builds
 * options, a Grid and its region of interest before calling Registration.
 */
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.AnalysisEngine.GridRegistration;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using static Pelmemex.VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.ErrorHandle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Pelmemex.VelnoRia.DataModel.Images;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;
using Point = System.Drawing.Point;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Adds rings around (x, y) one layer at a time, inside the inclusive bounds x0..x1 and
        /// y0..y1. Interior chambers go to nearestChambersIndices and chambers on a bound edge go
        /// to nearestBoundaryChambersIndices. Both lists are appended to and never cleared here.
        /// </summary>
        private void GetNearestChambersIndices(int x, int y, int x0, int x1, int y0, int y1, List<ChamberIndices> nearestChambersIndices, List<ChamberIndices> nearestBoundaryChambersIndices)
        {
            // Runs at least two layers, then keeps growing until nine interior neighbours exist.
            // Example at (5,5) with bounds 0..10: layer 1 adds four chambers, and layer 2 adds
            // eight top/bottom and four side chambers. That gives 16, so the loop ends after layer
            // 2.
            for (int layer = 1; nearestChambersIndices.Count < 9 || layer <= 2; layer++)
            {
                AddTopAndBottomLayersOfChambers(x, y, x0, x1, y0, y1, layer, nearestChambersIndices, nearestBoundaryChambersIndices);
                AddLeftAndRightLayersOfChambers(x, y, x0, x1, y0, y1, layer, nearestChambersIndices, nearestBoundaryChambersIndices);
            }
        }

        /// <summary>
        /// Handles the top and bottom rows of one ring layer.
        /// </summary>
        private void AddTopAndBottomLayersOfChambers(int x, int y, int x0, int x1, int y0, int y1, int layer, List<ChamberIndices> nearestChambersIndices, List<ChamberIndices> nearestBoundaryChambersIndices)
        {
            // Columns run from x - layer up to but not including x + layer. For each column, row y
            // - layer and row y + layer are both visited.
            for (int xx = x - layer; xx < x + layer; xx++)
            {
                // Columns outside x0..x1 add nothing.
                if (xx < x0 || xx > x1)
                    continue;

                // A row beyond y0 adds nothing. A row exactly on y0 goes to the boundary list
                // whatever its column.
                int yy = y - layer;
                if (yy > y0)
                {
                    // Even strictly inside the row bounds, a chamber in column x0 or x1 counts as
                    // boundary, not interior.
                    if (xx != x0 && xx != x1)
                        nearestChambersIndices.Add(new ChamberIndices(xx, yy));
                    else
                        nearestBoundaryChambersIndices.Add(new ChamberIndices(xx, yy));
                }
                else if (yy == y0)
                {
                    nearestBoundaryChambersIndices.Add(new ChamberIndices(xx, yy));
                }

                // Mirror of the top row, tested against y1.
                yy = y + layer;
                if (yy < y1)
                {
                    if (xx != x0 && xx != x1)
                        nearestChambersIndices.Add(new ChamberIndices(xx, yy));
                    else
                        nearestBoundaryChambersIndices.Add(new ChamberIndices(xx, yy));
                }
                else if (yy == y1)
                {
                    nearestBoundaryChambersIndices.Add(new ChamberIndices(xx, yy));
                }
            }
        }

        /// <summary>
        /// Handles the left and right columns of one ring layer; the corner rows are already
        /// covered by the top/bottom pass.
        /// </summary>
        private void AddLeftAndRightLayersOfChambers(int x, int y, int x0, int x1, int y0, int y1, int layer, List<ChamberIndices> nearestChambersIndices, List<ChamberIndices> nearestBoundaryChambersIndices)
        {
            // Rows run from y - (layer - 1) to below y + (layer - 1). So layer 1 adds no side
            // chambers, and layer 2 adds rows y - 1 and y.
            for (int yy = y - (layer - 1); yy < y + (layer - 1); yy++)
            {
                if (yy < y0 || yy > y1)
                    continue;

                // Same classification with the axes swapped. Strictly inside x0..x1 and off rows
                // y0/y1 is interior, exactly on x0 or x1 is boundary, and beyond the bound is
                // dropped.
                int xx = x - layer;
                if (xx > x0)
                {
                    if (yy != y0 && yy != y1)
                        nearestChambersIndices.Add(new ChamberIndices(xx, yy));
                    else
                        nearestBoundaryChambersIndices.Add(new ChamberIndices(xx, yy));
                }
                else if (xx == x0)
                {
                    nearestBoundaryChambersIndices.Add(new ChamberIndices(xx, yy));
                }

                xx = x + layer;
                if (xx < x1)
                {
                    if (yy != y0 && yy != y1)
                        nearestChambersIndices.Add(new ChamberIndices(xx, yy));
                    else
                        nearestBoundaryChambersIndices.Add(new ChamberIndices(xx, yy));
                }
                else if (xx == x1)
                {
                    nearestBoundaryChambersIndices.Add(new ChamberIndices(xx, yy));
                }
            }
        }

        /// <summary>
        /// Means must be computed first because the standard deviation pass measures spread around
        /// them.
        /// </summary>
        private void CalculateNearestChambersStatistics(int x, int y, List<ChamberIndices> nearestChambersIndices, List<ChamberIndices> nearestBoundaryChambersIndices, 
                                                        C2D2DBoxData rippingValues, 
                                                        ref double foregroundMean, ref double foregroundStdDev, ref double backgroundMean, ref double backgroundStdDev, 
                                                        ref double backgroundBoundaryMean, ref double backgroundBoundaryStdDev)
        {
            CalculateNearestChambersMean(x, y, nearestChambersIndices, nearestBoundaryChambersIndices, rippingValues, ref foregroundMean, ref backgroundMean, ref backgroundBoundaryMean);
            CalculateNearestChambersStandardDeviation(x, y, nearestChambersIndices, nearestBoundaryChambersIndices, rippingValues, foregroundMean, backgroundMean, backgroundBoundaryMean, ref foregroundStdDev, ref backgroundStdDev, ref backgroundBoundaryStdDev);
        }

        /// <summary>
        /// Averages chamber foreground (ave) and background (aveBg) over the interior neighbours.
        /// Boundary neighbours contribute only their background. Only element [0,0] of
        /// rippingValues is read, indexed by chamber X and Y.
        /// </summary>
        private void CalculateNearestChambersMean(int x, int y, List<ChamberIndices> nearestChambersIndices, List<ChamberIndices> nearestBoundaryChambersIndices, C2D2DBoxData rippingValues, ref double foregroundMean, ref double backgroundMean, ref double backgroundBoundaryMean)
        {
            // Count as a double, so the divisions below are floating-point.
            double sum = nearestChambersIndices.Count;
            foregroundMean = 0.0;
            backgroundMean = 0.0;
            foreach (var chamberIndices in nearestChambersIndices)
            {
                var boxData = rippingValues.m_data[0, 0].m_data[chamberIndices.X, chamberIndices.Y];
                foregroundMean += boxData.ave;
                backgroundMean += boxData.aveBg;
            }

            foregroundMean /= sum;
            backgroundMean /= sum;

            // With no boundary chambers, backgroundBoundaryMean keeps whatever value the caller
            // passed in.
            if (nearestBoundaryChambersIndices.Count > 0)
            {
                backgroundBoundaryMean = 0.0;
                foreach (var chamberBoundaryIndices in nearestBoundaryChambersIndices)
                {
                    var boundaryBoxData = rippingValues.m_data[0, 0].m_data[chamberBoundaryIndices.X, chamberBoundaryIndices.Y];
                    backgroundBoundaryMean += boundaryBoxData.aveBg;
                }

                backgroundBoundaryMean /= nearestBoundaryChambersIndices.Count;
            }
        }

        /// <summary>
        /// Population standard deviation: it divides by the count, not count - 1. Example:
        /// foreground values 8, 10 and 12 with mean 10 give sqrt(8 / 3) ≈ 1.63.
        /// </summary>
        private void CalculateNearestChambersStandardDeviation(int x, int y, List<ChamberIndices> nearestChambersIndices, List<ChamberIndices> nearestBoundaryChambersIndices, C2D2DBoxData rippingValues, double foregroundMean, double backgroundMean, double backgroundBoundaryMean, ref double foregroundStdDev, ref double backgroundStdDev, ref double backgroundBoundaryStdDev)
        {
            double sum = nearestChambersIndices.Count;
            foregroundStdDev = 0.0;
            backgroundStdDev = 0.0;
            foreach (var chamberIndices in nearestChambersIndices)
            {
                var boxData = rippingValues.m_data[0, 0].m_data[chamberIndices.X, chamberIndices.Y];
                double foreground = (double)boxData.ave;
                foregroundStdDev += (foreground - foregroundMean) * (foreground - foregroundMean);
                double background = (double)boxData.aveBg;
                backgroundStdDev += (background - backgroundMean) * (background - backgroundMean);
            }

            // As with the mean, backgroundBoundaryStdDev is left untouched when there are no
            // boundary chambers.
            if (nearestBoundaryChambersIndices.Count > 0)
            {
                backgroundBoundaryStdDev = 0.0;
                foreach (var chamberBoundaryIndices in nearestBoundaryChambersIndices)
                {
                    var boundaryBoxData = rippingValues.m_data[0, 0].m_data[chamberBoundaryIndices.X, chamberBoundaryIndices.Y];
                    double background = (double)boundaryBoxData.aveBg;
                    backgroundBoundaryStdDev += (background - backgroundBoundaryMean) * (background - backgroundBoundaryMean);
                }
            }

            foregroundStdDev = Math.Sqrt(foregroundStdDev / sum);
            backgroundStdDev = Math.Sqrt(backgroundStdDev / sum);
            if (nearestBoundaryChambersIndices.Count > 0)
            {
                backgroundBoundaryStdDev = Math.Sqrt(backgroundBoundaryStdDev / nearestBoundaryChambersIndices.Count);
            }
        }

        /// <summary>
        /// Maps foreground onto 0..1 against two background thresholds. It returns 0 at or below
        /// mean + low·std, 1 at or above mean + up·std, and a linear ramp between. Only the
        /// background mean is blended with the boundary mean; the standard deviation stays the
        /// neighbourhood one.
        /// </summary>
        private double CalculateSignalToNoiseScore(double foreground, bool isCurrentChamberNearBoundary, double backgroundMean, double backgroundStdDev, double backgroundBoundaryMean, double backgroundBoundaryStdDev, double bkStdLowThre, double bkStdUpThre)
        {
            double score = 0.0;
            // The blend is skipped when either boundary statistic is NaN, and the neighbourhood
            // background mean is used unchanged.
            if (!double.IsNaN(backgroundBoundaryMean) && !double.IsNaN(backgroundBoundaryStdDev))
            {
                double weight = 0.5;
                // A chamber near the boundary leans harder on the boundary background. Example:
                // mean 100 and boundary mean 120 give 110 at weight 0.5 and 116 at weight 0.8.
                if (isCurrentChamberNearBoundary)
                {
                    weight = 0.8;
                }
                backgroundMean = backgroundMean * (1.0 - weight) + backgroundBoundaryMean * weight;
            }

            // Example: mean 100, std 10, low 2, up 4 give thresholds 120 and 140, so a foreground
            // of 130 scores (130 - 120) / 20 = 0.5.
            double backgroundThresTmp = backgroundMean + bkStdLowThre * backgroundStdDev;
            double backgroundThresTmp2 = backgroundMean + bkStdUpThre * backgroundStdDev;

            if (foreground >= backgroundThresTmp2)
            {
                score = 1.0;
            }
            else if (foreground > backgroundThresTmp && foreground < backgroundThresTmp2)
            {
                score = (foreground - backgroundThresTmp) / (backgroundThresTmp2 - backgroundThresTmp);
            }
            return score;
        }

        /// <summary>
        /// Scores how far foreground falls below the neighbourhood foreground mean, from 1 (not
        /// below) to 0 (far below). Each threshold is the larger of a std-based band and a fixed
        /// fraction of the mean.
        /// </summary>
        private double CalculateSignalScore(double foreground, double foregroundMean, double foregroundStdDev, double vStdLowThre, double vStdUpThre)
        {
            double score = 1.0;
            // Example: mean 1000, std 50, low 2, up 6 give vThre = max(100, 200) = 200 and vThre2
            // = max(300, 700) = 700. A foreground of 550 has diff 450 and scores 1 - 250 / 500 =
            // 0.5.
            double vThre = Math.Max(vStdLowThre * foregroundStdDev, foregroundMean * 0.2);
            double vThre2 = Math.Max(vStdUpThre * foregroundStdDev, foregroundMean * 0.7);
            double diff = foregroundMean - foreground;
            // Foreground above the mean gives a negative diff and scores 1. A diff exactly equal
            // to vThre matches no branch and keeps the initial 1.0.
            if (diff < vThre)
            {
                score = 1.0;
            }
            else if (diff > vThre && diff < vThre2)
            {
                score = 1.0 - (diff - vThre) / (vThre2 - vThre);
            }
            else if (diff >= vThre2)
            {
                score = 0.0; // negative signal
            }
            return score;
        }
        /// <summary>
        /// Fills output[0] as [channel, block] with one automatic threshold per block.
        /// AutoPanelThresholdByPercentile is called with the Ct inputs, the block's image bounding
        /// box and the fixed argument 70.
        /// </summary>
        public eAnalysisERROR  AutoCtThresholdPanel(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            C1D2DDouble inputCt = (C1D2DDouble)input[0];
            C1D2DDouble inputSingleCt = (C1D2DDouble)input[1];
            C2DDouble outputCtWellBased = (C2DDouble)output[0];

            int numOfBlocks = m_chipRun.GetBlockCount();
            // Channel 0 is never written here; every method below also starts at channel 1.
            for (int channel = 1; channel < m_iNumColors; channel++)
            {
                for (int iBlock = 0; iBlock < numOfBlocks; iBlock++)
                {
                    int iTR = 0;
                    int iTC = 0;
                    int iBR = 0;
                    int iBC = 0;
                    m_chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(iBlock, ref iTR, ref iTC, ref iBR, ref iBC);
                    double ctValue = AutoPanelThresholdByPercentile(inputCt, inputSingleCt, iTR, iTC, iBR, iBC, channel, 70);
                    outputCtWellBased.m_data[channel, iBlock] = ctValue;
                }

                // Columns from the block count up to m_iNumXWells receive
                // PanelBasedThresholdIndicator, so output[0] must have at least m_iNumXWells
                // columns.
                for (int iBlock = numOfBlocks; iBlock < m_iNumXWells; iBlock++)
                {
                    outputCtWellBased.m_data[channel, iBlock] = PanelBasedThresholdIndicator;
                }
            }
            // The integer 0 is cast to eAnalysisERROR as the result.
            return 0;
        }

        /// <summary>
        /// Takes one threshold per channel and block from pars, in channel-major order, and writes
        /// it into output[0].
        /// </summary>
        public eAnalysisERROR InputCtThresholdPanel(ArrayList pars, ArrayList input, ref ArrayList output)
        {
           
            C2DDouble iFAMROX = (C2DDouble)output[0]; 
            int numOfBlocks = m_chipRun.GetBlockCount();
            int count = 0;
            for (int channel = 1; channel < m_iNumColors; channel++)
            {
                for (int iBlock = 0; iBlock < numOfBlocks; iBlock++)
                {
                    // The loop counter is a zero-based numeric ID; adding one and mapping gives
                    // the block's position in the output columns.
                    int index = m_chipRun.GetDIDBlockIndexFromBlockNumericID(iBlock + 1);
                    // The counter carries over across channels. If pars is short, the last entry
                    // is reused: with 2 channels × 3 blocks and 4 pars, the fifth and sixth blocks
                    // both read pars[3].
                    int k = Math.Min(count++, pars.Count - 1);
                    // With manual initialisation, pars is first synced from the current output
                    // rounded to 3 decimals. Writing it back then leaves the output equal to that
                    // rounded value.
                    if (m_fw.m_appDefinition.m_bInitManualThreshold)
                    {
                        pars[k] = Math.Round(iFAMROX.m_data[channel, index], 3);
                    }

                    // Each pars entry must be a boxed double, because this unboxing cast throws
                    // InvalidCastException on any other type.
                    double cTValue = (double)pars[k];
                    iFAMROX.m_data[channel, index] = cTValue;
                }

                for (int iBlock = numOfBlocks; iBlock < m_iNumXWells; iBlock++)
                {
                    iFAMROX.m_data[channel, iBlock] = PanelBasedThresholdIndicator;
                }

            }

            return 0;
        }

        /// <summary>
        /// Builds per-well ratio thresholds: one automatic value per block, copied into every well
        /// of that block. Note the (input, pars, output) parameter order.
        /// </summary>
        public eAnalysisERROR RatioAutoThresholdPanel(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2D2DDouble inRationInfo = (C2D2DDouble)input[0];
            C1D2DByte inSingleSample = (C1D2DByte)input[1];
            double inTH = (double)pars[0];
            C1D2DDouble outRationTh = (C1D2DDouble)output[0];

            ArrayList localPars = new ArrayList();
            localPars.Add(m_iNumXWells);
            localPars.Add(m_iNumYWells);
            int numOfBlocks = m_chipRun.GetBlockCount();
           for (int channel = 1; channel < m_iNumColors; channel++)
            {
                // Each channel's well grid (m_iNumXWells × m_iNumYWells) is allocated only when
                // absent, so an existing grid is reused and overwritten.
                if (outRationTh.m_data[channel] == null)
                {
                    outRationTh.m_data[channel] = new C2DDouble(localPars);
                    outRationTh.m_data[channel].Init();
                }
                double roundLb = 0;
                double roundHb = 0;
                // The lower and upper bounds are computed once per channel over the whole input
                // and shared by every block's threshold.
                GetRatioMaxMin(inRationInfo, inSingleSample, channel, ref roundLb, ref roundHb);
                for (int iBlock = 0; iBlock < numOfBlocks; iBlock++)
                {
                    int iTR = 0;
                    int iTC = 0;
                    int iBR = 0;
                    int iBC = 0;
                    // The block loop index is passed directly as the block index here, without the
                    // numeric-ID mapping used in the user-threshold methods.
                    m_chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(iBlock, ref iTR, ref iTC, ref iBR, ref iBC);
                    double thre = CalculateRatioThreshold(inRationInfo, inSingleSample, channel, iTR, iTC, iBR, iBC, roundLb, roundHb, false);
                    // Bounding box corners are inclusive on both axes.
                    for (int xPos = iTR; xPos <= iBR; xPos++)
                    {
                        for (int yPos = iTC; yPos <= iBC; yPos++)
                        {
                            outRationTh.m_data[channel].m_data[xPos, yPos] = thre;
                        }
                    }
                }
            }

            return 0;

        }
        /// <summary>
        /// Writes user thresholds from pars into every well of each block, one pars entry per
        /// channel and block, clamped to the last entry as in InputCtThresholdPanel.
        /// </summary>
        public eAnalysisERROR RatioUserThresholdPanel(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C1D2DDouble ratioTh = (C1D2DDouble)output[0];

            ArrayList localPars = new ArrayList();
            localPars.Add(m_iNumXWells);
            localPars.Add(m_iNumYWells);
            int numOfBlocks = m_chipRun.GetBlockCount();

            int parIndex = 0;
            for (int channel = 1; channel < m_iNumColors; channel++)
            {
                if (ratioTh.m_data[channel] == null)
                {
                    ratioTh.m_data[channel] = new C2DDouble(localPars);
                    ratioTh.m_data[channel].Init();
                }

                for (int iBlockMW = 0; iBlockMW < numOfBlocks; iBlockMW++)
                {
                    int k = Math.Min(parIndex++, pars.Count - 1);

                    int iTR = 0;
                    int iTC = 0;
                    int iBR = 0;
                    int iBC = 0;
                    // Maps the one-based numeric block ID to the block index used for the bounding
                    // box.
                    int iBlock = m_chipRun.GetDIDBlockIndexFromBlockNumericID(iBlockMW + 1);
                    m_chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(iBlock, ref iTR, ref iTC, ref iBR, ref iBC);

                    for (int ii = iTR; ii <= iBR; ii++)
                    {
                        for (int jj = iTC; jj <= iBC; jj++)
                        {
                            // With manual initialisation, each well is rounded to 3 decimals in
                            // place. pars[k] is overwritten well by well, so it ends holding the
                            // last well's value (bottom-right corner of the block).
                            if(m_fw.m_appDefinition.m_bInitManualThreshold)
                            {
                                pars[k] = Math.Round(ratioTh.m_data[channel].m_data[ii, jj], 3);
                            }

                            double rationUserTH = (double)pars[k];
                            ratioTh.m_data[channel].m_data[ii, jj] = rationUserTH;
                        }
                    }
                }

            }

            return 0;
        }

        /// <summary>
        /// Marks a well as a hit for a channel when its ratio is at or above that well's threshold
        /// and bit 0 of its single-sample byte is set. Every well gets true or false, so no stale
        /// value survives.
        /// </summary>
        public eAnalysisERROR RatioTargetHitMarking(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2D2DDouble inRationInfo = (C2D2DDouble)input[0];
            C1D2DByte inSingleSample = (C1D2DByte)input[1];
            C1D2DDouble inTH = (C1D2DDouble)input[2];
            C1D2DBool outTargetHitNoUnkUT = (C1D2DBool)output[0];


            ArrayList localPars = new ArrayList();
            localPars.Add(m_iNumXWells);
            localPars.Add(m_iNumYWells);

            for (int channel = 1; channel < m_iNumColors; channel++)
            {
                if (outTargetHitNoUnkUT.m_data[channel] == null)
                {
                    outTargetHitNoUnkUT.m_data[channel] = new C2DBool(localPars);
                    outTargetHitNoUnkUT.m_data[channel].Init();
                }

                for (int ii = 0; ii < m_iNumXWells; ii++)
                {
                    for (int jj = 0; jj < m_iNumYWells; jj++)
                    {
                        // Ratios are read only from the first row (index 0) of the two-dimensional
                        // ratio container.
                        if (inRationInfo.m_data[0, channel].m_data[ii, jj] >= inTH.m_data[channel].m_data[ii, jj] && (inSingleSample.m_data[channel].m_data[ii, jj] & 1) != 0)
                        {
                            outTargetHitNoUnkUT.m_data[channel].m_data[ii, jj] = true;
                        }
                        else
                        {
                            outTargetHitNoUnkUT.m_data[channel].m_data[ii, jj] = false;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Counts hit wells per channel and per block into output[0], indexed [channel, block].
        /// </summary>
        public eAnalysisERROR TargetHitCountingPerBlock(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C1D2DBool inTargetHitNoUnkOut = (C1D2DBool)input[0];
            C2DInt outNumOfTargetHitNoUnkUT = (C2DInt)output[0];

            // The loop below only increments, so the output must be initialised before counting.
            outNumOfTargetHitNoUnkUT.Init();

            for (int x = 0; x < m_iNumXWells; x++)
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    for (int channel = 1; channel < m_iNumColors; channel++)
                    {
                        if (inTargetHitNoUnkOut.m_data[channel].m_data[x, y])
                        {
                            // The block is looked up from the well's position on every hit.
                            int samIdx = m_chipRun.GetBlockIndex(x, y);
                            outNumOfTargetHitNoUnkUT.m_data[channel, samIdx]++;
                        }
                    }
                }
            }

            return 0;
        }
        /// <summary>
        /// Writes each block's hit count, converted to double, as the per-block value and stores
        /// the unit string from pars[0] in output[1].
        /// </summary>
        public eAnalysisERROR CtTargetConcentrationComputingPerBlock(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2DInt inNumOfTargetHitNoUnkUT = (C2DInt)input[0];
            C1D2DDouble inAmount = (C1D2DDouble)input[1];
            string inTargetConcentrationUnitStr = (string)pars[0];
            C2DDouble outTargetConcentrationNoUnkUT = (C2DDouble)output[0];
            C1DString outTargetConcentrationUnitStr = (C1DString)output[1];

            ArrayList localPars = new ArrayList();
            localPars.Add(m_iNumColors);
            localPars.Add(m_iNumXBlocks * m_iNumYBlocks);
            // A new grid is sized [colours, XBlocks × YBlocks] only when output[0] is null.
            if (outTargetConcentrationNoUnkUT == null)
            {
                outTargetConcentrationNoUnkUT = new C2DDouble(localPars);
                outTargetConcentrationNoUnkUT.Init();
            }

            for (int channel = 1; channel < m_iNumColors; channel++)
            {
                for (int bId = 0; bId < m_iNumXBlocks * m_iNumYBlocks; bId++)
                {
                    outTargetConcentrationNoUnkUT.m_data[channel, bId] = inNumOfTargetHitNoUnkUT.m_data[channel, bId];

                }
            }

            // Only element 0 of the unit output is set.
            outTargetConcentrationUnitStr.m_data[0] = inTargetConcentrationUnitStr;

            return 0;
        }

        /// <summary>
        /// Returns null if the image cannot be loaded or registration fails. Otherwise it returns
        /// results built from the caller's image, not the enhanced one.
        /// </summary>
        private BlockGridFinderManagedVelnoRiaOutputs RunGridRegistration(BMImage myBMimg, ChamberInfo algoParameters)
        {
            BMImage cornerEnhancedImage;
            cornerEnhancedImage = ImageCornerEnhancement(myBMimg.FileName);
            if (cornerEnhancedImage == null)
            {
                return null;
            }
            // The enhanced image is a fresh load from file. Resolution and rotation are copied
            // onto it because SetOptions reads both when building grid options.
            cornerEnhancedImage.PixelResolution = myBMimg.PixelResolution;
            cornerEnhancedImage.ImageRotationRelatedToChipDefinition = myBMimg.ImageRotationRelatedToChipDefinition;


            Grid grid = CreateGrid(cornerEnhancedImage, algoParameters);
            var success = grid.Registration();

            if (success == true)
            {
                return GetGridRegistrationResults(myBMimg, grid, algoParameters);
            }

            return null;
        }

        /// <summary>
        /// Loads the image from the data folder twice. The first copy is minimum-filtered, and also
        /// smoothed on chips that are not high density. The second, untouched copy is flat-fielded
        /// with the first passed in, and is returned.
        /// </summary>
        private BMImage ImageCornerEnhancement(string imageFileName)
        {
            string imageFileFullName = System.IO.Path.Combine(m_chiprunWrapper.m_strDataFolder, imageFileName);

            BMImage originalBMimg = new BMImage();
            if (!originalBMimg.LoadFromFile(imageFileFullName))
            {
                return null;
            }

            // The filter window depends on the chip type.
            Size size = IsHD200k() ? new Size(7, 7) : new Size(10, 6);
            int width = originalBMimg.size.Width;
            int height = originalBMimg.size.Height;
            ushort[] pixels = (ushort[])originalBMimg.PixelData;

            ImageStatistics.MinimumFiltering(ref pixels, width, height, size);

            BMImage newBMimg = new BMImage();
            if (!newBMimg.LoadFromFile(imageFileFullName))
            {
                return null;
            }

            // Smoothing applies only to chips that are not high density.
            if (!IsHighDensityChip())
            {
                ImageStatistics.SmoothImageWithBiQuadraticFitting(originalBMimg);
            }
            ImageStatistics.FlatFielding(newBMimg, originalBMimg);

            return newBMimg;
        }

        /// <summary>
        /// Builds options, constructs the grid, and then sets its region of interest. That step
        /// comes last because it calls into the constructed grid.
        /// </summary>
        private Grid CreateGrid(BMImage myBMimg, ChamberInfo algoParameters)
        {
            Options options = new Options();
            
            SetOptions(options, myBMimg, algoParameters);
            // The first scheme is iBCI in every case; only the second depends on whether the chip
            // is HD200k.
            CellInterpolationScheme cellInterpolationScheme = IsHD200k() ? CellInterpolationScheme.iBLR : CellInterpolationScheme.iBCI;
            Grid grid = new Grid(options, myBMimg, CellInterpolationScheme.iBCI, cellInterpolationScheme);
            SetFeatureROIWithMargins(grid, myBMimg, algoParameters, options);

            return grid;
        }

        /// <summary>
        /// Fills block, cell and chamber-size options from the chip definition. Rotations of
        /// exactly 0 or 180 keep the axes; any other rotation swaps X and Y.
        /// </summary>
        private void SetOptions(Options options, BMImage myBMimg, ChamberInfo algoParameters)
        { 
            double ImageRotation = myBMimg.ImageRotationRelatedToChipDefinition;

            if (ImageRotation == 0.0 || ImageRotation == 180.0)
            {
                options.NumberOfBlockColumns = algoParameters.NumOfBlocks.X;
                options.NumberOfBlockRows = algoParameters.NumOfBlocks.Y;
                options.NumberOfCellColumns = algoParameters.NumOfChambersPerBlock.X;
                options.NumberOfCellRows = algoParameters.NumOfChambersPerBlock.Y;
                if (IsHD200k())
                {
                    int dX = (int)algoParameters.Inter_Block_Spacing.dX;
                    int dY = (int)algoParameters.Inter_Block_Spacing.dY;
                    options.InterBlockSpacings = new Size(dX, dY);
                }
                // Physical chamber size is divided by pixel resolution and truncated. Example: 60
                // / 5 gives 12 pixels, and 62 / 5 also gives 12.
                int chamberSizeInPixelsX = (int)(algoParameters.ChamberSize.dX / myBMimg.PixelResolution.X);
                int chamberSizeInPixelsY = (int)(algoParameters.ChamberSize.dY / myBMimg.PixelResolution.Y);
                options.ChamberSize = new Size(chamberSizeInPixelsX, chamberSizeInPixelsY);

            }
            else
            {
                // Swapped path: definition Y becomes grid columns and X becomes rows, including
                // the inter-block spacing on HD200k.
                options.NumberOfBlockColumns = algoParameters.NumOfBlocks.Y;
                options.NumberOfBlockRows = algoParameters.NumOfBlocks.X;
                options.NumberOfCellColumns = algoParameters.NumOfChambersPerBlock.Y;
                options.NumberOfCellRows = algoParameters.NumOfChambersPerBlock.X;
                if (IsHD200k())
                {
                    int dX = (int)algoParameters.Inter_Block_Spacing.dY;
                    int dY = (int)algoParameters.Inter_Block_Spacing.dX;
                    options.InterBlockSpacings = new Size(dX, dY);
                }
                int chamberSizeInPixelsX = (int)(algoParameters.ChamberSize.dX / myBMimg.PixelResolution.X);
                int chamberSizeInPixelsY = (int)(algoParameters.ChamberSize.dY / myBMimg.PixelResolution.Y);
                // Pixel sizes are computed in image axes as above, then swapped when stored.
                options.ChamberSize = new Size(chamberSizeInPixelsY, chamberSizeInPixelsX);
            }

            // Runs after the axis mapping, so the adjustments act on the already rotated counts.
            ModifyFor200kChipWithAdditionalCellHierarchy(options, myBMimg);
        }

        /// <summary>
        /// Chips that are not HD200k get one chamber per cell, with cell size equal to chamber
        /// size. HD200k chips get block and cell counts reshaped, then split into two chamber
        /// columns with fixed spacing and cell size.
        /// </summary>
        private void ModifyFor200kChipWithAdditionalCellHierarchy(Options options, BMImage myBMimg)
        {
            if (!IsHD200k())
            {
                options.NumberOfChamberColumns = 1;
                options.NumberOfChamberRows = 1;
                options.CellSize = options.ChamberSize;
                return;
            }
            //HD200k
            if (Is200k52Panels())
            {
                //HD200K_v1_2 Annotation: modification of the grid options for HD200k with HEX1.2 chip definition since it is really GF 10x5
                options.NumberOfCellColumns *= options.NumberOfBlockColumns;
                options.NumberOfCellColumns += 2; //for ioden
                // Example: 4 block columns of 12 cells give 48 + 2 = 50 columns, and rows multiply
                // the same way. The whole panel then becomes a single block.
                options.NumberOfCellRows *= options.NumberOfBlockRows;
                options.NumberOfBlockColumns = 1;
                options.NumberOfBlockRows = 1;
            }
            else
            {
                //compute 10*6 version
                options.NumberOfBlockRows = 1;
                // Block columns are set to 2 before the V1_1 branch, so that branch doubles the
                // cell columns and collapses back to one block column.
                options.NumberOfBlockColumns = 2;
                if (IsHD200kV1_1())
                {
                    options.NumberOfCellColumns *= options.NumberOfBlockColumns;
                    options.NumberOfBlockColumns = 1;
                }
            }
            //split one grid into two chambers
            options.NumberOfChamberColumns = 2;
            options.NumberOfChamberRows = 1;
            // Integer division drops an odd remainder. Example: 50 columns give 25 per chamber
            // column, and 51 would also give 25. For V1_1, 20 columns doubled to 40 return to 20.
            options.NumberOfCellColumns = options.NumberOfCellColumns / options.NumberOfChamberColumns;
            options.NumberOfCellRows = options.NumberOfCellRows / options.NumberOfChamberRows;

            // Spacing and cell size are fixed per chip version and override the chamber-size cell
            // size set earlier.
            if (!IsHD200kV4_5())
            {
                float pitch = 6.96f;
                options.ChamberSpacings = new SizeF(pitch, pitch); // this effects grid lines position in left and right blue panel

                float cellWidth = 11.500f;
                float cellHight = 4.500f;
                options.CellSize = new SizeF(cellWidth, cellHight);
            }
            else
            {
                float pitch = 8.00f;
                float pitch1 = 6.33f;
                options.ChamberSpacings = new SizeF(pitch, pitch1); // this effects grid lines position in left and right blue panel

                float cellWidth = 13.22f;
                float cellHight = 5.000f;
                options.CellSize = new SizeF(cellWidth, cellHight);
            }
        }

        /// <summary>
        /// HD200k chips use an image ROI in options: the whole image, or a fixed rectangle for
        /// V4_5. Other chips estimate a feature ROI and set it on the grid with a margin converted
        /// to pixels.
        /// </summary>
        private void SetFeatureROIWithMargins(Grid grid, BMImage myBMimg, ChamberInfo algoParameters, Options options)
        {
            if (IsHD200k())
            {
                if (!IsHD200kV4_5())
                {
                    options.UseImageROI = true;
                    options.ImageROI = new Rectangle(0, 0, myBMimg.size.Width, myBMimg.size.Height);
                }
                else
                {
                    options.UseImageROI = true;
                    options.ImageROI = new Rectangle(30, 10, 3520, 3565);
                }
            }
            else
            {
                double marginImage = 200;
                double minResolutionUnits = 15.000000000001;
                // Resolutions strictly above this limit get the larger 250 margin.
                if (myBMimg.PixelResolution.X > minResolutionUnits)
                {
                    marginImage = 250;
                }
                // Example: 200 at resolution 10 gives 20 pixels; 250 at resolution 16 gives
                // 15.625, truncated to 15.
                int marginImageInPixels = (int)(marginImage / myBMimg.PixelResolution.X);
                
                Rectangle estimatedFeatureROI = EstimateFeatureROI(myBMimg, algoParameters, options);
                // An empty estimate leaves the grid's feature ROI unset.
                if (estimatedFeatureROI != Rectangle.Empty)
                {
                    grid.SetFeatureROIWithMargins(estimatedFeatureROI, marginImageInPixels);
                }
            }
        }

        /// <summary>
        /// Derives the expected grid layout from the chip definition and line-intensity projections
        /// of the image, then searches for the feature rectangle.
        /// </summary>
        private Rectangle EstimateFeatureROI(BMImage myBMimg, ChamberInfo algoParameters, Options options)
        {
            Size   optimalNumberOfGridCellsBlock = Size.Empty;
            SizeF  optimalGridCellSize = SizeF.Empty;

            GetInitialGridSizeFromChipDefinition(myBMimg, algoParameters, options, ref optimalNumberOfGridCellsBlock, ref optimalGridCellSize);
            // Each projection variable is paired with the opposite ProjectionDirection value, so
            // keep this pairing when editing the search call.
            var projectionHorizontal = ProjectedLineIntensities(myBMimg, ProjectionDirection.Vertical);
            var projectionVertical   = ProjectedLineIntensities(myBMimg, ProjectionDirection.Horizontal);

            Rectangle featureROI = SearchFreatureROIFromOptimalGridSize(optimalNumberOfGridCellsBlock, optimalGridCellSize, myBMimg, projectionHorizontal, projectionVertical);
            return featureROI;
        }

    }
}

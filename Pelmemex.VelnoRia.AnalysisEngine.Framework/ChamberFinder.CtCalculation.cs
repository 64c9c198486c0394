/*
 * Computes per-channel Ct thresholds, Ct values and curve quality scores for the chamber grid, as
 * one part of the partial ChamberFinder class. The auto-threshold path works per color channel and
 * per reagent. It histograms the curve-fit thresholds of the chambers that pass the quality and
 * sample/detector filters, then picks a percentile-based value. NTC/NEC reagents instead receive
 * the lowest threshold calculated for their channel. Ct seeds CtsOut with each chamber's
 * threshold, hands it to the native wrapper, then marks results under 0.1 as 999. The quality
 * methods treat 999 as "no Ct" and score those chambers 0. Helpers that walk assays set the shared
 * ChipAssaysIterator to NotSpecified ordering and restore it afterwards, so assay indices computed
 * in different methods refer to the same image order.
 */
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>
    ///  A class of finding the chambers.
    /// </summary>
    public partial class ChamberFinder
    {
        #region Ct threshold estimate

        /// <summary>
        /// The algorithm converts ydata to ydata_thresholded
        /// </summary>
        public eAnalysisERROR AutoCtThresholdDetectors_Distribution(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            //Required Objects
            C1D2DDouble th3 = input[0] as C1D2DDouble;
            C1D2DDouble quality = input[1] as C1D2DDouble;
            if (this.DerivativeCurveFittingUsed())
            {
                // With derivative curve fitting enabled, th3 and quality are prepared before any
                // histogram is built from them.
                this.InitializeThresholdsAndQualities(th3, quality);
            }
            // thresholdsOut is indexed [color, assayIndex], where assayIndex is the image-order
            // assay position produced by GetAssayChamberLocationsWithMatchedReagentName.
            C2DDouble thresholdsOut = output[0] as C2DDouble;
            int numberOfAssays = m_chipRun.ChipAssaysIterator.NumberOfAssays;

            // Must run before the loop writes per-assay thresholds into thresholdsOut for
            // numberOfAssays assays.
            this.Initialize2DCtThreshold(thresholdsOut, numberOfAssays);

            // Channel 0 is skipped here and in every channel loop of this file, so only channels
            // 1..m_iNumColors-1 get thresholds, Cts or qualities.
            for (int color = 1; color < (int)m_iNumColors; color++)
            {
                string probeTypeName = m_fw.ProbeTypeNames[color];
                List<string> reagentNames = m_chipRun.GetReagentNames(probeTypeName);
                // 999 is a sentinel meaning no non-NTC/NEC reagent of this channel produced a
                // usable threshold yet; it is replaced by the smallest real threshold found.
                double alternatelyUsedNTCThreshold = 999;
                // Set when the channel has at least one NTC/NEC reagent; only then is the second
                // pass over the reagents run.
                bool didNotCalculateNTCThreshold = false;
                for (int reagentIndex = 0; reagentIndex < reagentNames.Count; reagentIndex++)
                {
                    string probeReagentName = reagentNames[reagentIndex];
                    List<int> assayIndicesWithReagent = new List<int>();
                    List<Point> assayChamberLocations = new List<Point>();
                    // Fills both lists in one walk: the chamber points carrying this reagent, and
                    // each image-order assay index containing at least one of them.
                    this.GetAssayChamberLocationsWithMatchedReagentName(probeTypeName, probeReagentName, assayChamberLocations, assayIndicesWithReagent);
                    // Reagent types are compared as strings against the enum names, so any type
                    // other than NTC and NEC takes the percentile path.
                    if (m_chipRun.GetReagentTypeNameFromName(probeTypeName, probeReagentName) != eDetectorType.NTC.ToString() && m_chipRun.GetReagentTypeNameFromName(probeTypeName, probeReagentName) != eDetectorType.NEC.ToString())
                    {
                        double ctThreshold = 0.1;
                        double percentile = 70; //hard coded
                        // Passing false means every reagent type passes the Control filter; only
                        // the quality, threshold and NTC/NA filters in the histogram helpers
                        // restrict the chambers.
                        ctThreshold = this.AutoThresholdByPercentile(th3, quality, assayChamberLocations, color, percentile, false);
                        foreach (int assayIndex in assayIndicesWithReagent)
                        {
                            thresholdsOut.m_data[color, assayIndex] = ctThreshold;
                        }
                        // The lowest calculated threshold is used for the NTC/NEC reagents.
                        if (ctThreshold != 0.1 && alternatelyUsedNTCThreshold > ctThreshold)
                        {
                            // Example: reagents yielding 0.3, 0.1 and 0.2 leave 0.2 here, because
                            // a result equal to 0.1 is treated as the no-data fallback and
                            // ignored.
                            alternatelyUsedNTCThreshold = ctThreshold;
                        }
                    }
                    else
                    {
                        didNotCalculateNTCThreshold = true;
                    }
                }
                if (didNotCalculateNTCThreshold)
                {
                    if (alternatelyUsedNTCThreshold == 999)
                    {
                        // No reagent in this channel produced a real threshold, so NTC/NEC
                        // reagents fall back to the same 0.1 default.
                        alternatelyUsedNTCThreshold = 0.1;
                    }
                    // A second pass is needed because the minimum over non-NTC reagents is only
                    // known after all of them have been processed.
                    for (int reagentIndex = 0; reagentIndex < reagentNames.Count; reagentIndex++)
                    {
                        string probeReagentName = reagentNames[reagentIndex];
                        List<int> assayIndicesWithReagent = new List<int>();
                        List<Point> assayChamberLocations = new List<Point>();
                        // Locations are recomputed rather than kept from the first pass; only the
                        // assay indices are used here.
                        this.GetAssayChamberLocationsWithMatchedReagentName(probeTypeName, probeReagentName, assayChamberLocations, assayIndicesWithReagent);
                        if (m_chipRun.GetReagentTypeNameFromName(probeTypeName, probeReagentName) == eDetectorType.NTC.ToString() || m_chipRun.GetReagentTypeNameFromName(probeTypeName, probeReagentName) == eDetectorType.NEC.ToString())
                        {
                            foreach (int assayIndex in assayIndicesWithReagent)
                            {
                                thresholdsOut.m_data[color, assayIndex] = alternatelyUsedNTCThreshold;
                            }
                        }
                    }
                }
            }

            return eAnalysisERROR.SUCCESS;
        }

        /// <summary>
        /// Given a probe color name and reagent name, this method will return lists of all the locations and image crop indices that
        /// corresponds to probeTypeName and probeReagentName.  This will be used to group reagents together for auto threshold.
        /// This method requires that m_chipRun's ChipAssaysIterator be of type Cropped.
        /// </summary>
        /// <param name="probeTypeName"> The probe color to pair with the reagent name. </param>
        /// <param name="probeReagentName">The reagent name that will be the criteria of chamber location</param>
        /// <param name="assayChamberLocations"> Returned list of locations matching color and reagent. </param>
        /// <param name="assayImageIndices"> Returned list of indices for each crop assay that contains at least one location. </param>
        private void GetAssayChamberLocationsWithMatchedReagentName(string probeTypeName, string probeReagentName,
            List<Point> assayChamberLocations, List<int> assayImageIndices)
        {
            // The iterator is shared state of m_chipRun, so its ordering is changed for this walk
            // and put back at the end.
            ChipAssaysIterator assaysIter = m_chipRun.ChipAssaysIterator;
            ChipIteratorOrdering originalOrdering = assaysIter.Ordering;
            // NotSpecified ordering makes assayImageIndex follow image order, matching the indices
            // used by GetAssayIndexInImageOrderFromChamberLocation.
            assaysIter.Ordering = ChipIteratorOrdering.NotSpecified;
            int assayImageIndex = 0;
            foreach (AssayChambersIterator assayChambersIter in assaysIter)
            {
                foreach (Point locationPoint in assayChambersIter)
                {
                    int x = locationPoint.X;
                    int y = locationPoint.Y;
                    string reagentName = m_chipRun.GetReagentName(x, y, probeTypeName);
                    // A chamber without a reagent name matches a null or empty probeReagentName,
                    // so null and "" are treated as the same name.
                    if ((string.IsNullOrEmpty(reagentName) && string.IsNullOrEmpty(probeReagentName)) ||
                        reagentName == probeReagentName)
                    {
                        assayChamberLocations.Add(locationPoint);
                        // Keeps each assay index once, even when several of its chambers match.
                        if (!assayImageIndices.Contains(assayImageIndex))
                        {
                            assayImageIndices.Add(assayImageIndex);
                        }
                    }
                }
                // Counts every assay, matched or not, so the index stays the assay's position in
                // image order.
                assayImageIndex++;
            }
            // Restoring the caller's ordering keeps later iterations over ChipAssaysIterator
            // unaffected by this scan.
            assaysIter.Ordering = originalOrdering;
        }

        /// <summary>
        /// Return the the threshold of the color probe plane according to the percentile combining all chambers. 
        /// </summary>
        /// <param name="th3"> The third threshold generated by the curve fitting algorithm. </param>
        /// <param name="quality"> The quality score of Ct curves</param>
        /// <param name="color"> The fluorescence channel </param>
        /// <param name="percentile"> The percentile used to pick the threshold </param>
        /// <returns> The returned threshold value </returns>
        private double AutoThresholdByPercentile(C1D2DDouble th3, C1D2DDouble quality, List<Point> assayChamberLocations, int color, double percentile, bool ctrl_assay_only)
        {
            // The range [minimum, maximum] is split into 1000 bins; with a range of 1.0 each bin
            // spans about 0.001.
            int NBINS = 1000;
            C2DDouble thresholds = th3.m_data[color];
            // Chambers whose quality is below this value are left out of both the min/max pass and
            // the histogram.
            double minimumAcceptableQuality = m_fw.QualityThreshold();
            int N = 0;

            // The minimum starts high and the maximum at zero, so the first qualifying threshold
            // sets both.
            double minimum = 100000000;
            double maximum = 0;
            // This will set minimum, maximum, and N
            this.GetHistogramMinMaxForAutoThreshold(assayChamberLocations, quality, thresholds, color, minimumAcceptableQuality, ref minimum, ref maximum, ctrl_assay_only, ref N);
            if (N == 0)
            {
                // No qualifying chamber, so the 0.1 default is returned; the caller reads exactly
                // 0.1 as "not calculated".
                return 0.1;
            }
            if (minimum == maximum)
            {
                // All qualifying thresholds are equal; returning early also avoids dividing by a
                // zero range below.
                return minimum;
            }

            // Maps minimum to bin 0 and maximum to bin 999. Example: minimum 0.2, maximum 1.2
            // gives binInterval 999, so a threshold of 0.7 lands in bin (int)499.5 = 499.
            double binInterval = (NBINS - 1) / (maximum - minimum);
            // N is recounted while binning; the filters are the same as in the min/max pass, so
            // the count matches it.
            int[] bins = this.BuildHistogramForAutoThreshold(assayChamberLocations, NBINS, binInterval, minimum, maximum, quality, thresholds, color, minimumAcceptableQuality, ctrl_assay_only, ref N); //This will set the value of N

            return this.GetAutoThresholdByPercentile(bins, NBINS, N, minimum, binInterval, percentile);
        }

        private void GetHistogramMinMaxForAutoThreshold(List<Point> assayChamberLocations, C1D2DDouble quality, C2DDouble thresholds, int color, double minimumAcceptableQuality, ref double minimum, ref double maximum, bool ctrl_assay_only, ref int N)
        {
            // The chip run's probe type list is indexed from zero for channel 1, hence color - 1.
            string probeTypeName = m_chipRun.GetProbeTypeNames()[color - 1];
            // A null list means the whole m_iNumXWells by m_iNumYWells grid is scanned; otherwise
            // only the given points are examined.
            if (assayChamberLocations == null)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        // When ctrl_assay_only is false, every reagent passes this test.
                        bool reagentIsControl = ctrl_assay_only ? m_chipRun.GetReagentTypeName(x, y, probeTypeName) == eDetectorType.Control.ToString() : true;
                        // Chambers whose sample type is NA or NTC are excluded.
                        bool sampleIsNonNTC = m_chipRun.GetSampleTypeName(x, y) != eDNASampleType.NA.ToString() && m_chipRun.GetSampleTypeName(x, y) != eDNASampleType.NTC.ToString();
                        // NTC and NEC detectors are excluded so that the threshold reflects
                        // regular reagents only.
                        bool detectorIsNonNTC = m_chipRun.GetReagentTypeName(x, y, probeTypeName) != eDetectorType.NTC.ToString() && m_chipRun.GetReagentTypeName(x, y, probeTypeName) != eDetectorType.NEC.ToString();
                        // Thresholds at or below 0.0001 are treated as missing; the quality plane
                        // is read for the same color as the threshold plane.
                        if (thresholds.m_data[x, y] > 0.0001 && detectorIsNonNTC && sampleIsNonNTC && reagentIsControl && quality.m_data[color].m_data[x, y] >= minimumAcceptableQuality)
                        {
                            if (thresholds.m_data[x, y] < minimum)
                            {
                                minimum = thresholds.m_data[x, y];
                            }

                            if (thresholds.m_data[x, y] > maximum)
                            {
                                maximum = thresholds.m_data[x, y];
                            }

                            // N counts the chambers that contribute; the caller returns 0.1 when
                            // it stays zero.
                            N++;
                        }
                    }
                }
            }
            else
            {
                // A point listed twice is counted twice here and binned twice in
                // BuildHistogramForAutoThreshold.
                foreach (Point assayChamberLocation in assayChamberLocations)
                {
                    int x = assayChamberLocation.X;
                    int y = assayChamberLocation.Y;
                    bool reagentIsControl = ctrl_assay_only ? m_chipRun.GetReagentTypeName(x, y, probeTypeName) == eDetectorType.Control.ToString() : true;
                    bool sampleIsNonNTC = m_chipRun.GetSampleTypeName(x, y) != eDNASampleType.NA.ToString() && m_chipRun.GetSampleTypeName(x, y) != eDNASampleType.NTC.ToString();
                    bool detectorIsNonNTC = m_chipRun.GetReagentTypeName(x, y, probeTypeName) != eDetectorType.NTC.ToString() && m_chipRun.GetReagentTypeName(x, y, probeTypeName) != eDetectorType.NEC.ToString();
                    if (thresholds.m_data[x, y] > 0.0001 && detectorIsNonNTC && sampleIsNonNTC && reagentIsControl && quality.m_data[color].m_data[x, y] >= minimumAcceptableQuality)
                    {
                        if (thresholds.m_data[x, y] < minimum)
                        {
                            minimum = thresholds.m_data[x, y];
                        }

                        if (thresholds.m_data[x, y] > maximum)
                        {
                            maximum = thresholds.m_data[x, y];
                        }

                        N++;
                    }
                }
            }
        }

        private int[] BuildHistogramForAutoThreshold(List<Point> assayChamberLocations, int numberOfBins, double binInterval, double minimum, double maximum, C1D2DDouble quality, C2DDouble thresholds, int color, double minimumAcceptableQuality, bool ctrl_assay_only, ref int N)
        {
            int[] bins = new int[numberOfBins];
            for (int i = 0; i < numberOfBins; i++)
            {
                bins[i] = 0;
            }
            // N is reset so that it counts only the chambers actually placed into bins.
            N = 0;
            string probeTypeName = m_chipRun.GetProbeTypeNames()[color - 1];
            if (assayChamberLocations == null)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        bool reagentIsControl = ctrl_assay_only ? m_chipRun.GetReagentTypeName(x, y, probeTypeName) == eDetectorType.Control.ToString() : true;
                        bool sampleIsNonNTC = m_chipRun.GetSampleTypeName(x, y) != eDNASampleType.NA.ToString() && m_chipRun.GetSampleTypeName(x, y) != eDNASampleType.NTC.ToString();
                        bool detectorIsNonNTC = m_chipRun.GetReagentTypeName(x, y, probeTypeName) != eDetectorType.NTC.ToString() && m_chipRun.GetReagentTypeName(x, y, probeTypeName) != eDetectorType.NEC.ToString();
                        if (thresholds.m_data[x, y] > 0.0001 && detectorIsNonNTC && sampleIsNonNTC && reagentIsControl && quality.m_data[color].m_data[x, y] >= minimumAcceptableQuality)
                        {
                            // Truncation toward zero gives bin 0 for the minimum and
                            // numberOfBins-1 for the maximum, so every index stays within the
                            // array.
                            bins[(int)((thresholds.m_data[x, y] - minimum) * binInterval)]++;
                            N++;
                        }
                    }
                }
            }
            else
            {
                foreach (Point assayChamberLocation in assayChamberLocations)
                {
                    int x = assayChamberLocation.X;
                    int y = assayChamberLocation.Y;
                    bool reagentIsControl = ctrl_assay_only ? m_chipRun.GetReagentTypeName(x, y, probeTypeName) == eDetectorType.Control.ToString() : true;
                    bool sampleIsNonNTC = m_chipRun.GetSampleTypeName(x, y) != eDNASampleType.NA.ToString() && m_chipRun.GetSampleTypeName(x, y) != eDNASampleType.NTC.ToString();
                    bool detectorIsNonNTC = m_chipRun.GetReagentTypeName(x, y, probeTypeName) != eDetectorType.NTC.ToString() && m_chipRun.GetReagentTypeName(x, y, probeTypeName) != eDetectorType.NEC.ToString();
                    if (thresholds.m_data[x, y] > 0.0001 && detectorIsNonNTC && sampleIsNonNTC && reagentIsControl && quality.m_data[color].m_data[x, y] >= minimumAcceptableQuality)
                    {
                        // Same binning rule as the full-grid branch, applied only to the listed
                        // points.
                        bins[(int)((thresholds.m_data[x, y] - minimum) * binInterval)]++;
                        N++;
                    }
                }
            }

            return bins;
        }

        /// <summary>
        /// Walks the histogram from the top bin downward, adding counts until at least b chambers
        /// are covered or bin 0 is reached. It returns the lower edge of the last bin added, so
        /// about percentile percent of the chambers lie at or above the result.
        /// </summary>
        private double GetAutoThresholdByPercentile(int[] bins, int numberOfBins, int N, double minimum, double binInterval, double percentile)
        {
            double threshold = 0.1;
            if (N > 0)
            {
                // Integer truncation: N = 5 with percentile 70 gives b = 3.
                int b = (int)(N * percentile / 100);
                int num = bins[numberOfBins - 1];
                int bin;
                // Example: N = 10 and b = 7 with 7 chambers in bin 999: the loop never runs, bin
                // stays 998, and the threshold is minimum + 999/binInterval, which equals maximum.
                // Bin 0 is never added, so the result is never below the lower edge of bin 1.
                for (bin = numberOfBins - 2; num < b && bin > 0; num += bins[bin--]) ;
                // (bin + 1) is the last bin added, because bin was decremented after its count was
                // summed.
                threshold = minimum + (bin + 1) / binInterval;
            }

            return threshold;
        }


        /// <summary>
        /// True only when the framework and its APP exist, an algorithm named
        /// "DerivativeCurveFitting" is found (index 0 or higher), and that algorithm's UseAlgorithm
        /// flag is set.
        /// </summary>
        private bool DerivativeCurveFittingUsed()
        {
            int derivativeCurveFittingAlgIndex = -1;
            if (null != m_fw && null != m_fw.APP)
            {
                derivativeCurveFittingAlgIndex = m_fw.APP.GetAlgoirthmIndexFromName("DerivativeCurveFitting");
            }
            else
            {
                return false;
            }

            return
                derivativeCurveFittingAlgIndex >= 0 &&
                m_fw.APP.m_algList[derivativeCurveFittingAlgIndex].UseAlgorithm
            ;
        }

        #endregion

        #region Ct calculation
        /// <summary>
        /// The algorithm converts  ct curves to Cts
        /// </summary>
        public eAnalysisERROR Ct(ArrayList input, ref ArrayList output, ArrayList pars)
        {
            //Required Objects
            C2D2DDouble ctCurvesIn = input[0] as C2D2DDouble;
            C2DDouble thresholdsIn = input[1] as C2DDouble;
            //Output Objects
            C1D2DDouble CtsOut = output[0] as C1D2DDouble;
            // The Ct threshold output and the E output are optional; whether each is present is
            // decided by output.Count.
            C1D2DDouble CtThresholdOut = null;
            if (output.Count > 1)
            {
                CtThresholdOut = output[1] as C1D2DDouble;
            }
            C1D2DDouble E = null;
            if (output.Count > 2)
            {
                E = output[2] as C1D2DDouble;
            }
            // Allocates only the channel planes that are still null, so planes already present in
            // the outputs are reused as they are.
            InitializeCtCalucationOutputData(CtsOut, CtThresholdOut, E);

            // Panel-based calculation is considered only for the DigitalPCR application; every
            // other application takes the all-chambers path.
            bool didApplication = m_chipRun.ApplicationType == VelnoRiaApplications.DigitalPCR;

            if (didApplication)
            {
                // Even for DigitalPCR, thresholds that are not panel based fall back to the
                // all-chambers path, with per-chamber threshold lookup by x index.
                if (IsCtThresholdPanelBased(thresholdsIn))
                {
                    PanelBasedCtCalculation(ctCurvesIn, thresholdsIn, CtsOut, CtThresholdOut);
                }
                else
                {
                    CtCalculationAllChambers(ctCurvesIn, thresholdsIn, CtsOut, CtThresholdOut, didApplication);
                }
            }
            else
            {
                CtCalculationAllChambers(ctCurvesIn, thresholdsIn, CtsOut, CtThresholdOut, didApplication);
            }
            return eAnalysisERROR.SUCCESS;
        }

        private void InitializeCtCalucationOutputData(C1D2DDouble CtsOut, C1D2DDouble CtThresholdOut, C1D2DDouble E)
        {
            #region Construct the output data types
            ArrayList tmp = new ArrayList();
            tmp.Add(m_iNumXWells);
            tmp.Add(m_iNumYWells);
            // for all different color channels, initialize Cts
            for (int iC = 1; iC < (int)m_iNumColors; iC++)
            {
                if (CtsOut.m_data[iC] == null)
                {
                    CtsOut.m_data[iC] = new C2DDouble(tmp);
                    CtsOut.m_data[iC].Init();
                }
                if (CtThresholdOut != null && CtThresholdOut.m_data[iC] == null)
                {
                    CtThresholdOut.m_data[iC] = new C2DDouble(tmp);
                    CtThresholdOut.m_data[iC].Init();
                }
                if (E != null && E.m_data[iC] == null)
                {
                    E.m_data[iC] = new C2DDouble(tmp);
                    E.m_data[iC].Init();
                }
            }
            #endregion
        }

        /// <summary>
        /// For each channel and each block, the block's single threshold thresholdsIn[iC, blockNum]
        /// and its image bounding box are passed to the native CtPanel, which writes Cts into
        /// CtsOut.
        /// </summary>
        private void PanelBasedCtCalculation(C2D2DDouble ctCurvesIn, C2DDouble thresholdsIn, C1D2DDouble CtsOut, C1D2DDouble CtThresholdOut)
        {
            int blockCount = m_chipRun.GetBlockCount();
            for (int iC = 1; iC < (int)m_iNumColors; iC++)
            {
                for (int blockNum = 0; blockNum < blockCount; blockNum++)
                {
                    int xMin = 0, yMin = 0, xMax = 0, yMax = 0;
                    // The bounding box limits come back through the ref arguments and are used
                    // inclusively in the loops below.
                    m_chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(blockNum, ref xMin, ref yMin, ref xMax, ref yMax);
                    m_chiprunWrapper.CtPanel(thresholdsIn.m_data[iC, blockNum], iC, xMin, yMin, xMax, yMax,
                        ctCurvesIn, CtsOut);
                    for (int kOut = xMin; kOut <= xMax; kOut++)
                    {
                        for (int lOut = yMin; lOut <= yMax; lOut++)
                        {
                            // Cts under 0.1 are replaced by 999, the marker the quality methods
                            // test for as "no Ct".
                            if (CtsOut.m_data[iC].m_data[kOut, lOut] < 0.1)
                            {
                                CtsOut.m_data[iC].m_data[kOut, lOut] = 999;
                            }
                            if (CtThresholdOut != null)
                            {
                                // Every chamber inside the block reports the block's threshold.
                                CtThresholdOut.m_data[iC].m_data[kOut, lOut] = thresholdsIn.m_data[iC, blockNum];
                            }
                        }// endfor L
                    }// endfor K	
                }
            }
        }

        // This method is the implementation before we had panel-based analysis.
        // It supports all chambers being analyzed together, or when chambers were
        // analyzed as part of with of the applications geometries.
        private void CtCalculationAllChambers(C2D2DDouble ctCurvesIn, C2DDouble thresholdsIn, C1D2DDouble CtsOut, C1D2DDouble CtThresholdOut, bool didApplication)
        {
            // Records which threshold column each chamber used, so the threshold output can be
            // filled after the native call has overwritten CtsOut.
            int[,,] ctThresholdIndices = new int[m_iNumColors, m_iNumXWells, m_iNumYWells];
            for (int color = 1; color < (int)m_iNumColors; color++)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        // For DigitalPCR the threshold column is the chamber's x index; otherwise
                        // it is the image-order index of the assay containing the chamber.
                        int iterationIndex = x;
                        if (!didApplication)
                        {
                            // Each call rescans the assays from the start until it finds the
                            // chamber.
                            iterationIndex = this.GetAssayIndexInImageOrderFromChamberLocation(x, y);
                        }
                        ctThresholdIndices[color, x, y] = iterationIndex;
                        // CtsOut is seeded with each chamber's threshold before the native Ct
                        // call, which takes CtsOut and leaves the Cts in it.
                        CtsOut.m_data[color].m_data[x, y] = thresholdsIn.m_data[color, iterationIndex];
                    }// endfor y
                }// endfor x
            }// endfor iC

            // This must run after the seeding loop and before the 999 replacement below.
            m_chiprunWrapper.Ct(ctCurvesIn, CtsOut);
            for (int color = 1; color < (int)m_iNumColors; color++)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        // Same rule as the panel path: results under 0.1 become 999.
                        if (CtsOut.m_data[color].m_data[x, y] < 0.1)
                        {
                            CtsOut.m_data[color].m_data[x, y] = 999;
                        }
                        if (CtThresholdOut != null)
                        {
                            int iterationIndex = ctThresholdIndices[color, x, y];
                            CtThresholdOut.m_data[color].m_data[x, y] = thresholdsIn.m_data[color, iterationIndex];
                        }
                    }// endfor y
                } //endfor x
            }// endfor iC
        }

        /// <summary>
        /// Returns the image-order position of the first assay whose chambers include (x, y), or -1
        /// when none does.
        /// </summary>
        private int GetAssayIndexInImageOrderFromChamberLocation(int x, int y)
        {
            int assayIndexInImageOrder = -1;
            // Retrieve assays in image order.
            ChipAssaysIterator assaysIter = m_chipRun.ChipAssaysIterator;
            ChipIteratorOrdering originalOrdering = assaysIter.Ordering;
            // Same NotSpecified ordering as GetAssayChamberLocationsWithMatchedReagentName, so
            // both produce matching assay indices.
            assaysIter.Ordering = ChipIteratorOrdering.NotSpecified;
            int imageIndex = 0;
            foreach (AssayChambersIterator assayChambersIter in assaysIter)
            {
                foreach (Point imageCoordinate in assayChambersIter)
                {
                    if (x == imageCoordinate.X && y == imageCoordinate.Y)
                    {
                        assayIndexInImageOrder = imageIndex;
                        break;
                    }
                }
                // Exits the outer loop once the inner loop has found the point, so imageIndex is
                // not advanced past the matching assay.
                if (assayIndexInImageOrder != -1)
                {
                    break;
                }
                imageIndex++;
            }
            // The caller's ordering is restored before returning.
            assaysIter.Ordering = originalOrdering;
            return assayIndexInImageOrder;
        }
        #endregion

        #region Quality Score methods

        /// <summary>
        /// For each chamber with a Ct, the quality is the smaller of th2 and rampQuality, rounded
        /// to two decimals; chambers whose Ct is 999 get 0.
        /// </summary>
        public eAnalysisERROR QualityScore_MinimumOfTwoWithCt(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //Needed Inputs
            C1D2DDouble th2 = (C1D2DDouble)input[0];
            C1D2DDouble rampQuality = (C1D2DDouble)input[1];
            C1D2DDouble Cts = (C1D2DDouble)input[2];
            //QC Outputs
            C1D2DDouble th1 = (C1D2DDouble)output[0];
            //--- Initialize the output
            ArrayList tmp = new ArrayList();
            tmp.Add(m_iNumXWells);
            tmp.Add(m_iNumYWells);
            // Only missing channel planes of th1 are allocated; existing ones are written over
            // cell by cell below.
            for (int iC = 1; iC < (int)m_iNumColors; iC++)
            {
                if (th1.m_data[iC] == null)
                {
                    th1.m_data[iC] = new C2DDouble(tmp);
                    th1.m_data[iC].Init();
                }
            }
            for (int iC = 1; iC < (int)m_iNumColors; iC++)
            {
                for (int iX = 0; iX < (int)m_iNumXWells; iX++)
                {
                    for (int iY = 0; iY < (int)m_iNumYWells; iY++)
                    {
                        // 999 is the no-Ct marker set by the Ct methods.
                        if (Cts.m_data[iC].m_data[iX, iY] != 999)
                        {
                            th1.m_data[iC].m_data[iX, iY] = th2.m_data[iC].m_data[iX, iY];
                            if (rampQuality.m_data[iC].m_data[iX, iY] < th2.m_data[iC].m_data[iX, iY])
                            {
                                th1.m_data[iC].m_data[iX, iY] = rampQuality.m_data[iC].m_data[iX, iY];
                            }
                            // round quality to 2 digits
                            th1.m_data[iC].m_data[iX, iY] = (int)(th1.m_data[iC].m_data[iX, iY] * 100 + 0.5) / 100.0;
                        }
                        else
                        {
                            th1.m_data[iC].m_data[iX, iY] = 0;
                        }
                    }// endfor iY
                }// endfor iX
            } //endfor iC

            return eAnalysisERROR.SUCCESS;
        }

        /// <summary>
        /// Chooses between the derivative-baseline and linear-baseline scoring using the
        /// framework's baseline method setting.
        /// </summary>
        public eAnalysisERROR QualityScore_ClippedWithCt(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            if (this.m_fw.IsDerivativeBaselineMethod())
            {
                return this.LinearDerivativeBaselineQuality(input, pars, ref output);
            }

            return this.LinearBaselineQuality(input, pars, ref output);
        }

        private eAnalysisERROR LinearBaselineQuality(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //Needed Inputs
            C1D2DDouble th2 = (C1D2DDouble)input[0];
            C1D2DDouble cts = (C1D2DDouble)input[1];
            C1D2DDouble exponentialAmpSize = null;
            C2D2DDouble expSizes = null;
            // The exponential-size inputs are optional and are read only when at least four inputs
            // are supplied.
            if (input.Count >= 4)
            {
                exponentialAmpSize = input[2] as C1D2DDouble;
                expSizes = input[3] as C2D2DDouble;
            }

            double exponentRatioThreshold = 0.5;
            if (pars != null && pars.Count > 0)
            {
                // pars[0] is unboxed directly, so it must hold a boxed double; otherwise the 0.5
                // default applies.
                exponentRatioThreshold = (double)pars[0];
            }

            //QC Outputs
            C1D2DDouble overallCurveQuality = (C1D2DDouble)output[0];
            //--- Initialize the output
            ArrayList tmp = new ArrayList(); // dimensions
            tmp.Add(m_iNumXWells);
            tmp.Add(m_iNumYWells);
            for (int iC = 1; iC < (int)m_iNumColors; iC++)
            {
                if (overallCurveQuality.m_data[iC] == null)
                {
                    overallCurveQuality.m_data[iC] = new C2DDouble(tmp);
                    overallCurveQuality.m_data[iC].Init();
                }
            }

            // Amplitude scaling is applied only when both optional exponential inputs are present
            // and the derivative baseline method is not in use.
            bool scalingPotentialJunk =
                !this.m_fw.IsDerivativeBaselineMethod() &&
                exponentialAmpSize != null &&
                expSizes != null
            ;

            // A single buffer of one value per shot is reused for every chamber.
            double[] vals = new double[m_iNumShoots];
            CtCurveQualityMetric curve = new CtCurveQualityMetric();
            // need to exclude the Passive reference
            for (int iC = 1; iC < (int)m_iNumColors; iC++)
            {
                for (int iX = 0; iX < (int)m_iNumXWells; iX++)
                {
                    for (int iY = 0; iY < (int)m_iNumYWells; iY++)
                    {
                        double ct = cts.m_data[iC].m_data[iX, iY];
                        if (ct != 999)
                        {
                            // evaluate the baseline fit quality
                            if (this.corners != null && this.Rn != null)
                            {
                                // by default - use original corner (either fixed or user selected)
                                int corner = this.corners.m_data[iC].m_data[iX, iY];
                                // A refit happens when the Ct falls outside [corner, corner + 15)
                                // or the corner is below 3. Example: with corner 10, a Ct of 12
                                // keeps the corner, while a Ct of 8 or 26 triggers a refit.
                                if (!(ct >= corner && ct < corner + 15) || corner < 3)
                                {
                                    // perform non-linear least squares with fallbacked corner
                                    // get well values
                                    for (int k = 0; k < m_iNumShoots; k++)
                                    {
                                        // Rn is indexed [shot, color], giving this chamber's value
                                        // for each shot.
                                        vals[k] = this.Rn.m_data[k, iC].m_data[iX, iY];
                                    }
                                    corner = this.SetCornerFromBaselineFromNonlinearLeastSquareProject(vals, corner);

                                    // The quality metric is evaluated with the refitted corner.
                                    curve.Corner = corner; // set the quality fallback corner

                                    double quality = curve.GetQualityMetric(vals);
                                    // rampQuality keeps the larger of its stored value and the new
                                    // quality, so a refit never lowers it.
                                    this.rampQuality.m_data[iC].m_data[iX, iY] = Math.Max(this.rampQuality.m_data[iC].m_data[iX, iY], quality);

                                    // th2 is an input but is overwritten here with
                                    // min(amplificationQuality, refit quality), and the value used
                                    // further down is this updated one.
                                    th2.m_data[iC].m_data[iX, iY] = this.amplificationQuality.m_data[iC].m_data[iX, iY];
                                    if (quality < this.amplificationQuality.m_data[iC].m_data[iX, iY])
                                    {
                                        th2.m_data[iC].m_data[iX, iY] = quality;
                                    }
                                }
                            }

                            if (scalingPotentialJunk)
                            {
                                // Starts from this chamber's own size and raises it to the largest
                                // per-shot size, so the ratio below is at most 1 when these sizes
                                // are positive.
                                double exponentialEndpoints = exponentialAmpSize.m_data[iC].m_data[iX, iY];

                                for (int i = 0; i < this.m_iNumShoots; i++)
                                {
                                    if (expSizes.m_data[i, iC].m_data[iX, iY] > exponentialEndpoints)
                                    {
                                        exponentialEndpoints = expSizes.m_data[i, iC].m_data[iX, iY];
                                    }
                                }

                                double ratio = exponentialAmpSize.m_data[iC].m_data[iX, iY] / exponentialEndpoints;
                                double ampScaleFactor = 1.0;
                                if (ratio > exponentRatioThreshold)
                                {
                                    // A ratio at or below the threshold keeps the factor at 1;
                                    // above it, the factor falls linearly to 0 at ratio 1.
                                    // Example: threshold 0.5 and ratio 0.8 give 1 - 0.3/0.5 = 0.4.
                                    ampScaleFactor = 1.0 - (ratio - exponentRatioThreshold) / (1.0 - exponentRatioThreshold);
                                }

                                // The quality is capped by the scale factor and then rounded to
                                // two decimals like the other scores.
                                overallCurveQuality.m_data[iC].m_data[iX, iY] = Math.Min(th2.m_data[iC].m_data[iX, iY], ampScaleFactor);
                                overallCurveQuality.m_data[iC].m_data[iX, iY] = (int)(overallCurveQuality.m_data[iC].m_data[iX, iY] * 100 + 0.5) / 100.0;
                            }
                            else
                            {
                                // Without scaling, th2 is copied unrounded.
                                overallCurveQuality.m_data[iC].m_data[iX, iY] = th2.m_data[iC].m_data[iX, iY];
                            }
                        }
                        else
                        {
                            // Chambers without a Ct score 0.
                            overallCurveQuality.m_data[iC].m_data[iX, iY] = 0;
                        }
                    }// endfor iY
                }// endfor iX
            } //endfor iC

            return eAnalysisERROR.SUCCESS;
        }

        #endregion
    }// end class ChamberFinder
}

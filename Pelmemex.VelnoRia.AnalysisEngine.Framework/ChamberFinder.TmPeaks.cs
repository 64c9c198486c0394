using System;
using System.Collections;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>
    ///     ChamberFinder class.
    /// </summary>
    public partial class ChamberFinder
    {
        /// <summary>
        /// CalculateQPCRTmsPeaks
        /// </summary>
        /// <param name="c">The channel index.</param>
        /// <param name="dStartSearch"></param>
        /// <param name="dEndSearch"></param>
        /// <param name="nPeakDistance"></param>
        /// <param name="nOneD"></param>
        /// <param name="nSensitivity"></param>
        /// <param name="nSensitivityRange"></param>
        /// <param name="dMin"></param>
        /// <param name="dInc"></param>
        /// <param name="dSensScaler"></param>
        /// <param name="dSTD"></param>
        /// <param name="peakRatioThreshold"></param>
        /// <param name="derivative"></param>
        /// <param name="tms"></param>
        /// <param name="tms2"></param>
        /// <param name="peakRatio"></param>
        /// <param name="validratio"></param>
        private void CalculateQPCRTmsPeaks(
            int c,
            double dStartSearch,
            double dEndSearch,
            int nPeakDistance,
            int nOneD,
            int nSensitivity,
            int nSensitivityRange,
            double dMin,
            double dInc,
            double dSensScaler,
            double dSTD,
            double peakRatioThreshold,
            C2D2DDouble derivative,
            C1D2DDouble tms,
            C1D2DDouble tms2,
            C1D2DDouble peakRatio,
            C1D2DByte validratio)
        {
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    for (int x = 0; x < m_iNumXWells; x++)
                    {
                        double dStart, dEnd;
                        // GetTemperatureRange always returns true, so the search window is always
                        // replaced by the per-assay range, or by the full curve when no parameter
                        // exists.
                        if (GetTemperatureRange(c, x, y, out dStart, out dEnd))
                        {
                            dStartSearch = dStart;
                            dEndSearch = dEnd;
                        }

                        double dPeakThreshold = GetPeakThreshold(c, x, y);
                        // The first search uses the outer rounding (Floor/Ceiling), so every
                        // fractional range bound is covered by whole sample indices.
                        int nIndexStart = (int)Math.Floor(dStartSearch);
                        int nIndexEnd = (int)Math.Ceiling(dEndSearch);

                        double peak1 = 0.0;
                        double peak2 = 0.0;
                        SetMeltingTemperatureAndPeak(
                                c,
                                x,
                                y,
                                nIndexStart,
                                nIndexEnd,
                                dStartSearch,
                                dEndSearch,
                                dPeakThreshold,
                                derivative,
                                tms,
                                out peak1,
                                nPeakDistance,
                                nOneD,
                                nSensitivity,
                                nSensitivityRange,
                                dSensScaler,
                                dInc,
                                dSTD,
                                true);

                        //  for the search_in_range = false; exclude the peak reside in between start and end.
                        // there might be some out-of-predefined-range peaks with high levels
                        nIndexStart = (int)Math.Ceiling(dStartSearch);
                        // The second search uses the inner rounding (Ceiling/Floor), so the
                        // excluded window is the narrowest set of whole indices inside the range
                        // and the outside search reaches as close to the range as possible.
                        nIndexEnd = (int)Math.Floor(dEndSearch);
                        SetMeltingTemperatureAndPeak(
                                        c,
                                        x,
                                        y,
                                        nIndexStart,
                                        nIndexEnd,
                                        dStartSearch,
                                        dEndSearch,
                                        0,
                                        derivative,
                                        tms2,
                                        out peak2,
                                        nPeakDistance,
                                        nOneD,
                                        nSensitivity,
                                        nSensitivityRange,
                                        dSensScaler,
                                        dInc,
                                        dSTD,
                                        false);//no peak threshold, so set to 0

                        // there might be false positive in the first search of peaks
                        // and the later search for peaks will be useless
                        if (peak2 == 0.0)
                        {
                            nIndexStart = Math.Max(0, nIndexStart - 2);
                            nIndexEnd = Math.Min(m_iNumShoots - 1, nIndexEnd + 2);
                            SetMeltingTemperatureAndPeak(
                                        c,
                                        x,
                                        y,
                                        nIndexStart,
                                        nIndexEnd,
                                        dStartSearch,
                                        dEndSearch,
                                        0.0,
                                        derivative,
                                        tms2,
                                        out peak2,
                                        nPeakDistance,
                                        nOneD,
                                        nSensitivity,
                                        nSensitivityRange,
                                        dSensScaler,
                                        dInc,
                                        dSTD,
                                        false);//no peak threshold, so set to 0
                        }

                        // peak1 is the in-range peak area and peak2 is the out-of-range peak area;
                        // the ratio is the in-range share, so it is 1 when nothing lies outside
                        // and 0 when nothing lies inside.
                        if (peak1 == 0.0)
                        {
                            peakRatio.m_data[c].m_data[x, y] = 0.0;
                        }
                        else if (peak2 == 0.0)
                        {
                            peakRatio.m_data[c].m_data[x, y] = 1.0;
                        }
                        else
                        {
                            // For example, peak1 3 and peak2 1 give a ratio of 0.75.
                            peakRatio.m_data[c].m_data[x, y] = peak1 / (peak1 + peak2);
                        }

                        // A zero ratio is always invalid even when peakRatioThreshold is 0 or
                        // less.
                        if (peakRatio.m_data[c].m_data[x, y] == 0.0 || peakRatio.m_data[c].m_data[x, y] < peakRatioThreshold)
                        {
                            validratio.m_data[c].m_data[x, y] = 0;
                        }
                        else
                        {
                            validratio.m_data[c].m_data[x, y] = 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the temperature divide.
        /// </summary>
        /// <param name="c">The c channel index.</param>
        /// <param name="x">The x coordinate on the chip.</param>
        /// <param name="y">The y coordinate on the chip.</param>
        /// <returns></returns>
        private double GetTemperatureDivide(int c, int x, int y)
        {
            int reagentIndex = GetReagentIndexFromImageIndex(x, y);

            double retValue = 0.0;

            IParameterStore store = m_chipRun as IParameterStore;
            if (store != null && store.Params != null)
            {
                Parameter divideParam = store.Params[(BaseParameters)BaseParameters.MELTING_CURVE_BASED__INLET_RANGES];
                if (divideParam != null)
                {
                    Parameter probeParam = null;
                    if (IsDIDChip())
                    {
                      // Parameter keys have the form "<probe type name>::<qualifier>", and c is
                      // 1-based against probeTypeArray, so c must be 1 or greater.
                      String probeKey =  String.Format("{0}::{1}", m_chipRun.probeTypeArray[c - 1].Name,m_chipRun.GetDIDBlockID(x,y));
                      probeParam = divideParam[probeKey];
                    }
                    else if (UsesInletRangesParameter())
                    {
                        // Inlet numbers in keys are 1-based, while reagentIndex is 0-based.
                        string probeKey = String.Format("{0}::{1}", m_chipRun.probeTypeArray[c - 1].Name, reagentIndex + 1);
                        probeParam = divideParam[probeKey];
                    }
                    else
                    {
                        // A missing reagent name becomes the empty key suffix, so the lookup finds
                        // the parameter registered under "<probe>::" if one exists.
                        string reagentName = m_chipRun.GetReagentName(x, y, m_chipRun.probeTypeArray[c - 1].Name);
                        if (reagentName == null)
                        {
                            reagentName = "";
                        }
                        string probeKey = String.Format("{0}::{1}",
                        m_chipRun.probeTypeArray[c - 1].Name,
                        reagentName);
                        probeParam = divideParam[probeKey];
                    }
                    if (probeParam != null)
                    {
                        return probeParam.DivideDoubleValue;
                    }
                }
            }

            return retValue;
        }

      
        /// <summary>
        /// Indicates whether the inlet ranges parameter is used.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the inlet ranges parameter is used; otherwise, <c>false</c>.
        /// </returns>
        private bool UsesInletRangesParameter()
        {
            if (m_chipRun == null)
            {
              return false;
            }
            if (m_chipRun.ApplicationData == null)
            {
              return false;
            }
            MeltingCurveAppData appData = m_chipRun.ApplicationData as MeltingCurveAppData;
            if (appData == null)
            {
              return false;
            }
            // The inlet-number key scheme applies to every melting-curve analysis type except T21;
            // T21 uses reagent-name keys.
            if (appData.AnalysisType != MeltingCurveAnalysisType.T21)
            {
              return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the temperature range.
        /// </summary>
        /// <param name="c">The c channel index.</param>
        /// <param name="x">The x index on the chip.</param>
        /// <param name="y">The y index on the chip.</param>
        /// <param name="lowerBound">The lower index bound.</param>
        /// <param name="upperBound">The upper index bound.</param>
        /// <returns></returns>
        private bool GetTemperatureRange(int c, int x, int y, out double lowerBound, out double upperBound)
        {
            double tmMax = 0, tmMin = 0, tmInc = 0;
            m_fw.m_chipRun.GetMeltingTemperatureRange(ref tmMax, ref tmMin, ref tmInc);
            lowerBound = 0.0;
            // The default range spans the whole curve in index units; tmInc of 0 would make this
            // infinite, which ConstrainBounds then clamps only if a range parameter exists.
            upperBound = (tmMax - tmMin) / tmInc;
            SetLowerUpperBoundsFromParameterStore(c, x, y, tmMin, tmMax, tmInc, ref lowerBound, ref upperBound);
            return true;
        }

        /// <summary>
        /// Gets the peak threshold.
        /// </summary>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index on the chip.</param>
        /// <param name="y">The y index on the chip.</param>
        /// <returns></returns>
        private double GetPeakThreshold(int c, int x, int y)
        {
            int reagentIndex = -1;
            if (!IsDIDChip())
            {
                reagentIndex = GetReagentIndexFromImageIndex(x, y);
            }
            else
            {
                reagentIndex = m_chipRun.GetBlockIndex(x, y);
            }
            return GetAssayPeakThreshold(c, reagentIndex);
        }

        /// <summary>
        /// Gets the assay peak threshold.
        /// </summary>
        /// <param name="c">The c channel.</param>
        /// <param name="assayInletIndex">Index of the assay inlet.</param>
        /// <returns></returns>
        private double GetAssayPeakThreshold(int c, int assayInletIndex)
        {
            // An inlet index of -1 means no assay was found, so no threshold is applied.
            if (assayInletIndex == -1)
            {
                return 0.0;
            }

            IParameterStore store = m_chipRun as IParameterStore;
            if (store != null && store.Params != null)
            {
                Parameter thresholdParam = store.Params[(BaseParameters)BaseParameters.INLET__nMCA_ERROR_Threshhold];
                if (thresholdParam != null)
                {
                    Parameter probeParam = null;
                    if (IsDIDChip())
                    {
                        string probeKey = String.Format("{0}::{1}", m_chipRun.probeTypeArray[c - 1].Name,m_chipRun.GetDIDBlockIDFromBlockNumbericID(m_chipRun.GetDIDBlockNumericIDFromBlockIndex(assayInletIndex)));
                        probeParam = thresholdParam[probeKey];
                    }
                    else if (UsesInletRangesParameter())
                    {
                        string probeKey = String.Format("{0}::{1}", m_chipRun.probeTypeArray[c - 1].Name, assayInletIndex + 1);
                        probeParam = thresholdParam[probeKey];
                    }
                    else
                    {
                        // Reagent-mix keys use the reagent's own probe type and name for channel
                        // c; without a mix, the inlet's index name is used instead.
                        ReagentMix mix = m_chipRun.GetReagentMixByInlet(assayInletIndex + 1);
                        if (mix != null)
                        {
                            string probeKey = String.Format("{0}::{1}",
                            mix.ReagentArray[c - 1].GetProbeTypeName(),
                            mix.ReagentArray[c - 1].Name);
                            probeParam = thresholdParam[probeKey];
                        }
                        else
                        {
                            string reagentIndexName = m_chipRun.GetReagentInletIndexName(assayInletIndex + 1, true);
                            string probeKey = String.Format("{0}::{1}",
                            m_chipRun.probeTypeArray[c - 1].Name,
                            reagentIndexName);
                            probeParam = thresholdParam[probeKey];
                        }
                    }
                    if (probeParam != null)
                    {
                        return probeParam.DoubleValue;
                    }
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Sets the lower upper bounds from parameter store.
        /// </summary>
        /// <param name="c">The c channel index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <param name="dXMin">The XMin.</param>
        /// <param name="dXMax">The XMAx.</param>
        /// <param name="dXInc">The XInc.</param>
        /// <param name="lowerBound">The lower bounds.</param>
        /// <param name="upperBound">The upper bounds.</param>
        private void SetLowerUpperBoundsFromParameterStore(int c, int x, int y, double dXMin, double dXMax, double dXInc, ref double lowerBound, ref double upperBound)
        {
            int reagentIndex = -1;
            if (!IsDIDChip())
            {
                reagentIndex = GetReagentIndexFromImageIndex(x, y);
            }
            else
            {
                reagentIndex = m_chipRun.GetBlockIndex(x, y);
            }
            IParameterStore store = m_chipRun as IParameterStore;
            if (store != null && store.Params != null)
            {
                Parameter rangeParam = store.Params[(BaseParameters)BaseParameters.MELTING_CURVE_BASED__INLET_RANGES];
                if (rangeParam != null)
                {
                    Parameter probeParam = GetRangeParameter(rangeParam, c, x, y, reagentIndex);
                    if (probeParam != null)
                    {
                        double probeMin = probeParam.DoubleValue;
                        double probeMax = probeParam.MaxDoubleValue;
                        // The range is converted from temperature into fractional sample indices;
                        // for example, a min of 50, an XMin of 40 and an XInc of 0.5 give index
                        // 20.
                        lowerBound = (probeMin - dXMin) / dXInc;
                        upperBound = (probeMax - dXMin) / dXInc;

                        ConstrainBounds(ref lowerBound, ref upperBound);

                        // Writing back changes the shared parameter, narrowing the stored min/max
                        // to the part of the range that lies on the sampled curve; later calls
                        // read the narrowed values.
                        probeParam.Value = Math.Max((lowerBound * dXInc) + dXMin, probeParam.DoubleValue);
                        probeParam.MaxValue = Math.Min((upperBound * dXInc) + dXMin, probeParam.MaxDoubleValue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the range parameter.
        /// </summary>
        /// <param name="baseRangeParam">The base range param.</param>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <param name="reagentIndex">Index of the reagent.</param>
        /// <returns></returns>
        private Parameter GetRangeParameter(Parameter baseRangeParam, int c, int x, int y, int reagentIndex)
        {
            Parameter probeParam = null;
            if (IsDIDChip())
            {
                string probeKey = String.Format("{0}::{1}", m_chipRun.probeTypeArray[c - 1].Name, m_chipRun.GetDIDBlockID(x,y));
                    probeParam = baseRangeParam[probeKey];
            }
            else if (UsesInletRangesParameter())
            {
                string probeKey = String.Format("{0}::{1}", m_chipRun.probeTypeArray[c - 1].Name, reagentIndex + 1);
                probeParam = baseRangeParam[probeKey];
            }
            else
            {
                string reagentName = m_chipRun.GetReagentName(x, y, m_chipRun.probeTypeArray[c - 1].Name);
                if (reagentName == null)
                {
                    reagentName = "";
                }
                string probeKey = String.Format("{0}::{1}",
                m_chipRun.probeTypeArray[c - 1].Name,
                reagentName);
                probeParam = baseRangeParam[probeKey];
            }
            return probeParam;
        }

        /// <summary>
        /// Constrains the bounds.
        /// </summary>
        /// <param name="lowerBound">The lower bounds.</param>
        /// <param name="upperBound">The upper bounds.</param>
        private void ConstrainBounds(ref double lowerBound, ref double upperBound)
        {
            // Reversed bounds are swapped, then both are clamped to [0, m_iNumShoots - 1].
            if (upperBound < lowerBound)
            {
                double temp = upperBound;
                upperBound = lowerBound;
                lowerBound = temp;
            }
            lowerBound = Math.Max(0, lowerBound);
            lowerBound = Math.Min(m_iNumShoots - 1, lowerBound);
            upperBound = Math.Max(0, upperBound);
            upperBound = Math.Min(m_iNumShoots - 1, upperBound);
        }

        /// <summary>
        /// Summations the standard deviation on peak.
        /// </summary>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="derivative">The derivative.</param>
        /// <param name="nPeakDistance">The peak distance.</param>
        /// <param name="nOneD">The one D.</param>
        /// <param name="nSensitivityRange">The sensitivity range.</param>
        /// <param name="sdSTD">The sd STD.</param>
        /// <param name="nSTDCount">The number of STD.</param>
        /// <param name="dSTD">The STD.</param>
        private void SumStandardDeviationOnPeak(
            int c,
            int x,
            int y,
            int start,
            int end,
            C2D2DDouble derivative,
            int nPeakDistance,
            int nOneD,
            int nSensitivityRange,
            ref double sdSTD,
            ref int nSTDCount,
            ref double dSTD)
        {
            int nMaxLoc = start;
            double dMaxVal = System.Double.NegativeInfinity;
            for (int t = start; t <= end; t++)
            {
                double dLargestDiff = GetDifference(derivative, t, nPeakDistance, nOneD, c, x, y);
                if (dLargestDiff > dMaxVal)
                {
                    dMaxVal = dLargestDiff;
                    nMaxLoc = t;
                }
            }
            double dSTDTemp = GetSensitivityStd(derivative, nSensitivityRange, nMaxLoc, c, x, y);

            // Only a positive noise estimate is accumulated; dSTD keeps the most recent positive
            // value and sdSTD with nSTDCount allows an average.
            if (dSTDTemp > 0.0)
            {
                sdSTD += dSTDTemp;
                dSTD = dSTDTemp;
                nSTDCount++;
            }
        }

        /// <summary>
        /// Sets the melting temperature.
        /// </summary>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="lowerBound">The lower bounds.</param>
        /// <param name="upperBound">The upper bounds.</param>
        /// <param name="peakThreshold">The peak threshold.</param>
        /// <param name="derivative">The derivative.</param>
        /// <param name="tms">The TMS.</param>
        /// <param name="clusteringLabels">The clustering labels.</param>
        /// <param name="callConfidences">The call confidences.</param>
        /// <param name="nPeakDistance">The peak distance.</param>
        /// <param name="nOneD">The one D.</param>
        /// <param name="nSensitivity">The sensitivity.</param>
        /// <param name="nSensitivityRange">The sensitivity range.</param>
        /// <param name="dSensScaler">The sensitivity scaler.</param>
        /// <param name="dInc">The inc.</param>
        /// <param name="dSTD">The STD.</param>
        /// <param name="search_in_range">if set to <c>true</c> [search in range].</param>
        private void SetMeltingTemperature(
            int c,
            int x,
            int y,
            int start,
            int end,
            double lowerBound,
            double upperBound,
            double peakThreshold,
            C2D2DDouble derivative,
            C1D2DDouble tms,
            C1D2DInt clusteringLabels,
            C1D2DDouble callConfidences,
            int nPeakDistance,
            int nOneD,
            int nSensitivity,
            int nSensitivityRange,
            double dSensScaler,
            double dInc,
            double dSTD,
            bool search_in_range)
        {
            int maxLoc = 0;
            double maxDiff = 0.0;
            if (search_in_range)
            {
                maxLoc = start;
                maxDiff = GetDifference(derivative, maxLoc, nPeakDistance, nOneD, c, x, y);
                for (int t = start; t <= end; t++)
                {
                    double diff = GetDifference(derivative, t, nPeakDistance, nOneD, c, x, y);
                    if (diff > maxDiff)
                    {
                        maxDiff = diff;
                        maxLoc = t;
                    }
                }
            }
            else
            {
                maxLoc = 0;
                maxDiff = GetDifference(derivative, maxLoc, nPeakDistance, nOneD, c, x, y);
                for (int t = 0; t < start; t++)
                {
                    double diff = GetDifference(derivative, t, nPeakDistance, nOneD, c, x, y);
                    if (diff > maxDiff)
                    {
                        maxDiff = diff;
                        maxLoc = t;
                    }
                }
                for (int t = end + 1; t < m_iNumShoots; t++)
                {
                    double diff = GetDifference(derivative, t, nPeakDistance, nOneD, c, x, y);
                    if (diff > maxDiff)
                    {
                        maxDiff = diff;
                        maxLoc = t;
                    }
                }
            }

            double tm = -1.0;
            // The peak is re-centred on the local maximum before validation, so maxLoc may move up
            // to nPeakDistance points and leave [start, end].
            maxLoc = GetMaximaLoc(derivative, maxLoc, nPeakDistance, nOneD, c, x, y);
            double confidence = 0.0;
            if (IsValidPeak(
                derivative,
                nSensitivity,
                nSensitivityRange,
                dSensScaler,
                dSTD,
                maxLoc,
                nPeakDistance,
                nOneD,
                c,
                x,
                y,
                out confidence))
            {
                int nPeakFitRadius = 2;
                int nPeakFitLength = nPeakFitRadius * 2 + 1;
                tm = maxLoc;
                // A 5-point quadratic fit needs two samples on each side; at the edges the integer
                // maxLoc is used as the temperature.
                if (maxLoc >= nPeakFitRadius && maxLoc < m_iNumShoots - nPeakFitRadius)
                {
                    double[] y_ = new double[nPeakFitLength];
                    for (int t = 0; t < nPeakFitLength; t++)
                    {
                        y_[t] = derivative.m_data[maxLoc - nPeakFitRadius + t, c].m_data[x, y];
                    }
                    // The fit returns a position within the 5-sample window, so the window's first
                    // index is added back to get a fractional sample index.
                    tm = m_chiprunWrapper.CalculateTmUseSecondDegreePolynomialFit(y_, nPeakFitLength) + maxLoc - nPeakFitRadius;
                }

                clusteringLabels.m_data[c].m_data[x, y] = 0;
                callConfidences.m_data[c].m_data[x, y] = confidence;
            }
            else
            {
                clusteringLabels.m_data[c].m_data[x, y] = 1;
            }

            // Set value of 999
            // If it is out of range;
            // If it is not a valid peak; or
            // The difference is <= 1.
            if (tm > 0.0 && Math.Abs(tm - maxLoc) * dInc <= 1.0
                && tm >= lowerBound && tm <= upperBound)
            {
                tms.m_data[c].m_data[x, y] = m_chipRun.GetMeltingTemperature(tm);
            }
            else
            {
                tms.m_data[c].m_data[x, y] = 999;
                // An out-of-range temperature also clears the confidence that a valid peak set
                // above.
                callConfidences.m_data[c].m_data[x, y] = 0.0;
            }

            // This check runs after the range test and overrides it, so a peak below the per-assay
            // height threshold is always reported as 999 even when it lies in range.
            if (derivative.m_data[maxLoc, c].m_data[x, y] < peakThreshold)
            {
                tms.m_data[c].m_data[x, y] = 999;
                callConfidences.m_data[c].m_data[x, y] = 0.0;
            }
        }

        /// <summary>
        /// Sets the melting temperature and peak.
        /// </summary>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="lowerBound">The lower bounds.</param>
        /// <param name="upperBound">The upper bounds.</param>
        /// <param name="peakThreshold">The peak threshold.</param>
        /// <param name="derivative">The derivative.</param>
        /// <param name="tms">The TMS.</param>
        /// <param name="peak">The peak.</param>
        /// <param name="nPeakDistance">The peak distance.</param>
        /// <param name="nOneD">The one D.</param>
        /// <param name="nSensitivity">The sensitivity.</param>
        /// <param name="nSensitivityRange">The sensitivity range.</param>
        /// <param name="dSensScaler">The sensitivity scaler.</param>
        /// <param name="dInc">The inc.</param>
        /// <param name="dSTD">The STD.</param>
        /// <param name="search_in_range">if set to <c>true</c> [search in range].</param>
        private void SetMeltingTemperatureAndPeak(
            int c,
            int x,
            int y,
            int start,
            int end,
            double lowerBound,
            double upperBound,
            double peakThreshold,
            C2D2DDouble derivative,
            C1D2DDouble tms,
            out double peak,
            int nPeakDistance,
            int nOneD,
            int nSensitivity,
            int nSensitivityRange,
            double dSensScaler,
            double dInc,
            double dSTD,
            bool search_in_range)
        {
            peak = 0.0;
            int maxLoc = 0;
            double maxDiff = 0.0;
            if (search_in_range)
            {
                maxLoc = start;
                maxDiff = GetDifference(derivative, maxLoc, nPeakDistance, nOneD, c, x, y);
                for (int t = start; t <= end; t++)
                {
                    double diff = GetDifference(derivative, t, nPeakDistance, nOneD, c, x, y);
                    if (diff > maxDiff)
                    {
                        maxDiff = diff;
                        maxLoc = t;
                    }
                }
            }
            else
            {
                // Outside-range search covers [0, start] and [end, m_iNumShoots), so the boundary
                // indices start and end are included here; SetMeltingTemperature uses < start and
                // > end instead.
                maxLoc = 0;
                maxDiff = GetDifference(derivative, maxLoc, nPeakDistance, nOneD, c, x, y);
                for (int t = 0; t <= start; t++)
                {
                    double diff = GetDifference(derivative, t, nPeakDistance, nOneD, c, x, y);
                    if (diff > maxDiff)
                    {
                        maxDiff = diff;
                        maxLoc = t;
                    }
                }
                for (int t = end; t < m_iNumShoots; t++)
                {
                    double diff = GetDifference(derivative, t, nPeakDistance, nOneD, c, x, y);
                    if (diff > maxDiff)
                    {
                        maxDiff = diff;
                        maxLoc = t;
                    }
                }
            }

            double tm = -1.0;
            maxLoc = GetMaximaLoc(derivative, maxLoc, nPeakDistance, nOneD, c, x, y);
            double confidence = 0.0;
            if (IsValidPeak(
                derivative,
                nSensitivity,
                nSensitivityRange,
                dSensScaler,
                dSTD,
                maxLoc,
                nPeakDistance,
                nOneD,
                c,
                x,
                y,
                out confidence))
            {
                int nPeakFitRadius = 2;
                int nPeakFitLength = nPeakFitRadius * 2 + 1;
                tm = maxLoc;
                if (maxLoc >= nPeakFitRadius && maxLoc < m_iNumShoots - nPeakFitRadius)
                {
                    double[] y_ = new double[nPeakFitLength];
                    for (int t = 0; t < nPeakFitLength; t++)
                    {
                        y_[t] = derivative.m_data[maxLoc - nPeakFitRadius + t, c].m_data[x, y];
                    }
                    tm = m_chiprunWrapper.CalculateTmUseSecondDegreePolynomialFit(y_, nPeakFitLength) + maxLoc - nPeakFitRadius;
                }
            }

            // An in-range search accepts a temperature only inside [lowerBound, upperBound]; an
            // outside search accepts one only outside it.
            if (search_in_range)
            {
                if (tm > 0.0 && Math.Abs(tm - maxLoc) * dInc <= 1.0
                    && tm >= lowerBound && tm <= upperBound)
                {
                    tms.m_data[c].m_data[x, y] = m_chipRun.GetMeltingTemperature(tm);
                    // NOTE: I changed pre-condition for ... to x < start(and x > end)
                    // because when the parameter tmLower was 45 ,and tmUpper 60, the
                    // function would not report data where tm was below 50(similarly above 60)
                    // Moreover, pleae note that latter than this code block, there is a procedure
                    // like-this to handle this situation just ZERO it.

                    if (search_in_range)
                    {
                        // When the fitted tm lies within the bounds but outside the integer window
                        // [start, end], the temperature is taken from the integer maxLoc instead.
                        if (tm < start || tm > end)
                        { tms.m_data[c].m_data[x, y] = m_chipRun.GetMeltingTemperature(maxLoc); }
                        else { }
                    }
                    // May be chagned in future , in order to strict the search_in_range
                    if (!search_in_range)
                    {
                        if (tm > start && tm < end)
                        {
                            tms.m_data[c].m_data[x, y] = m_chipRun.GetMeltingTemperature(maxLoc);
                        }
                    }
                    peak = getPeakValue(maxLoc, nPeakDistance, nOneD, c, x, y, derivative);
                }
                else
                {
                    tms.m_data[c].m_data[x, y] = 999.0;
                    peak = 0.0;
                }
            }
            else
            {
                if (tm > 0.0 && Math.Abs(tm - maxLoc) * dInc <= 1.0)
                {
                    // Outside search: a peak drifting back into the excluded range is discarded,
                    // so peak2 never counts the in-range peak twice.
                    if (tm < lowerBound || tm > upperBound)
                    {
                        tms.m_data[c].m_data[x, y] = m_chipRun.GetMeltingTemperature(tm);
                        // NOTE: I changed pre-condition for ... to x < start(and x > end)
                        // because when the parameter tmLower was 45 ,and tmUpper 60, the
                        // function would not report data where tm was below 50(similarly above 60)
                        // Moreover, pleae note that latter than this code block, there is a procedure
                        // like-this to handle this situation just ZERO it.

                        if (search_in_range)
                        {
                            if (tm < start || tm > end)
                            { tms.m_data[c].m_data[x, y] = m_chipRun.GetMeltingTemperature((double)maxLoc); }
                            else { }
                        }
                        // May be chagned in future , in order to strict the search_in_range
                        if (!search_in_range)
                        {
                            if (tm > start && tm < end)
                            {
                                tms.m_data[c].m_data[x, y] = m_chipRun.GetMeltingTemperature((double)maxLoc);
                            }
                        }
                        peak = getPeakValue(maxLoc, nPeakDistance, nOneD, c, x, y, derivative);
                    }
                    else
                    {
                        tms.m_data[c].m_data[x, y] = 999.0;
                        peak = 0.0;
                    }
                }
                else
                {
                    // Must be something wrong! I suggest not modify the param of function!
                    // To write a temp value is BAD!
                    tms.m_data[c].m_data[x, y] = 999.0;
                    peak = 0.0;
                }
            }
            // peakThreshold is 0 for outside searches, so only a negative derivative at maxLoc
            // clears those results.
            if (derivative.m_data[maxLoc, c].m_data[x, y] < peakThreshold)
            {
                tms.m_data[c].m_data[x, y] = 999.0;
                peak = 0.0;
            }
        }

        /// <summary>
        /// Gets the peak value.
        /// </summary>
        /// <param name="nMaxLoc">The maximal loc.</param>
        /// <param name="nPeakDistance">The peak distance.</param>
        /// <param name="nOneD">The one D.</param>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <param name="derivative">The derivative.</param>
        /// <returns></returns>
        private double getPeakValue(int nMaxLoc, int nPeakDistance, int nOneD, int c, int x, int y, C2D2DDouble derivative)
        {
            //if only one point left, than we use the original "right" way to calculate the delta, right?
            int nStart = Math.Max(nOneD, nMaxLoc - nPeakDistance);
            int nEnd = Math.Min(m_iNumShoots - nOneD - 1, nMaxLoc + nPeakDistance);
            double dLargestDiff = 0.0;
            double sum = 0.0;
            double minValue;
            int lid = 0, rid = 0;
            //
            //	Investigate points that are lower than our reported peak to cacluate the area
            //
            sum = derivative.m_data[nMaxLoc, c].m_data[x, y];
            minValue = derivative.m_data[nMaxLoc, c].m_data[x, y];
            lid = nMaxLoc;
            // Points are summed only while the curve keeps descending away from the peak, so the
            // area stops at the first valley on each side.
            for (int t = nMaxLoc - 1; t >= nStart; t--)
            {
                if (derivative.m_data[t, c].m_data[x, y] > minValue)
                {
                    break;
                }
                sum = sum + derivative.m_data[t, c].m_data[x, y];
                minValue = derivative.m_data[t, c].m_data[x, y];
                lid = t;
            }
            minValue = derivative.m_data[nMaxLoc, c].m_data[x, y];
            rid = nMaxLoc;
            //
            //	Investigate points that are lower than our reported peak to cacluate the area
            //
            for (int t = nMaxLoc + 1; t <= nEnd; t++)
            {
                if (derivative.m_data[t, c].m_data[x, y] > minValue)
                {
                    break;
                }
                sum = sum + derivative.m_data[t, c].m_data[x, y];
                minValue = derivative.m_data[t, c].m_data[x, y];
                rid = t;
            }
            //
            //	Set final Delta
            //
            dLargestDiff = sum - (derivative.m_data[lid, c].m_data[x, y] + derivative.m_data[rid, c].m_data[x, y]) * (rid - lid + 1) / 2;
            // A negative area from a chord lying above the summed points is reported as no peak.
            if (dLargestDiff < 0)
            {
                dLargestDiff = 0.0;
            }
            return dLargestDiff;
        }
        /// <summary>
        /// Gets the difference.
        /// </summary>
        /// <param name="dCurves">The d curves.</param>
        /// <param name="nMaxLoc">The maximal loc.</param>
        /// <param name="nPeakDistance">The peak distance.</param>
        /// <param name="nOneD">The one D.</param>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <returns></returns>
        private double GetDifference(C2D2DDouble dCurves, int nMaxLoc, int nPeakDistance, int nOneD, int c, int x, int y)
        {
            // The walk is kept nOneD points away from both ends of the curve; nMaxLoc itself is
            // not clamped, so a caller must pass an index inside [0, m_iNumShoots).
            int nStart = Math.Max(nOneD, nMaxLoc - nPeakDistance);
            int nEnd = Math.Min(m_iNumShoots - nOneD - 1, nMaxLoc + nPeakDistance);
            double minValue;
            minValue = dCurves.m_data[nMaxLoc, c].m_data[x, y];
            int minleftIndex = nMaxLoc;
            // This walks left while the curve keeps falling or stays flat and stops at the first
            // rise, so minleftIndex is the nearest local minimum within nPeakDistance points.
            for (int t = nMaxLoc - 1; t >= nStart; t--)
            {
                if (dCurves.m_data[t, c].m_data[x, y] > minValue)
                {
                    break;
                }
                minValue = dCurves.m_data[t, c].m_data[x, y];
                minleftIndex = t;
            }


            minValue = dCurves.m_data[nMaxLoc, c].m_data[x, y];
            int minrightIndex = nMaxLoc;
            for (int t = nMaxLoc + 1; t <= nEnd; t++)
            {
                if (dCurves.m_data[t, c].m_data[x, y] > minValue)
                {
                    break;
                }
                minValue = dCurves.m_data[t, c].m_data[x, y];
                minrightIndex = t;
            }
            // Prominence is the height above the higher of the two valley floors, which is the
            // smaller of the two drops; a point on a slope scores 0 or less because one side has
            // no drop.
            return Math.Min(
                    dCurves.m_data[nMaxLoc, c].m_data[x, y] - dCurves.m_data[minleftIndex, c].m_data[x, y],
                    dCurves.m_data[nMaxLoc, c].m_data[x, y] - dCurves.m_data[minrightIndex, c].m_data[x, y]);
        }

        /// <summary>
        /// Gets the maxima loc.
        /// </summary>
        /// <param name="dCurves">The d curves.</param>
        /// <param name="nMaxLoc">The maximal loc.</param>
        /// <param name="nPeakDistance">The peak distance.</param>
        /// <param name="nOneD">The one D.</param>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <returns></returns>
        private int GetMaximaLoc(C2D2DDouble dCurves, int nMaxLoc, int nPeakDistance, int nOneD, int c, int x, int y)
        {
            int nStart = Math.Max(nOneD, nMaxLoc - nPeakDistance);
            int nEnd = Math.Min(m_iNumShoots - nOneD - 1, nMaxLoc + nPeakDistance);
            double dLargestDiff = dCurves.m_data[nMaxLoc, c].m_data[x, y];
            int nRetMaxLoc = nMaxLoc;
            // The search finds the raw maximum of the curve within nPeakDistance of the candidate,
            // so the location moves from the most prominent point to the true local top.
            for (int t = nStart; t <= nEnd; t++)
            {
                // This is redundant given nOneD is 0 or more, but it keeps the indexing inside the
                // array if nOneD is negative.
                if (t >= 0 && t < m_iNumShoots)
                {
                    if (dCurves.m_data[t, c].m_data[x, y] > dLargestDiff)
                    {
                        dLargestDiff = dCurves.m_data[t, c].m_data[x, y];
                        nRetMaxLoc = t;
                    }
                }
            }
            return nRetMaxLoc;
        }

        /// <summary>
        /// Gets the sensitivity STD.
        /// </summary>
        /// <param name="dCurves">The d curves.</param>
        /// <param name="nSensitivityRange">The sensitivity range.</param>
        /// <param name="nMaxLoc">The maximal loc.</param>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <returns></returns>
        private double GetSensitivityStd(C2D2DDouble dCurves, int nSensitivityRange, int nMaxLoc, int c, int x, int y)
        {
            double dInc = 0.0;
            double Tmax = 0.0;
            double Tmin = 0.0;

            // The first two out values are received here as (Tmin, Tmax), while
            // GetTemperatureRange receives the same call as (tmMax, tmMin); only dInc is used
            // here.
            m_chipRun.GetMeltingTemperatureRange(ref Tmin, ref Tmax, ref dInc);

            // The window offsets are converted from degrees to sample counts; for example, with
            // nSensitivityRange 3 and dInc 0.5, nStart is 6 and nEnd is 10, so samples 6 to 10
            // points on each side of the peak are used.
            int nStart = Math.Max(1, (int)(nSensitivityRange / dInc + 0.5));
            int nEnd = Math.Max(1, (int)((nSensitivityRange + 2) / dInc + 0.5));
            double sum = 0.0;
            double sum_sq = 0.0;
            int num = 0;
            double ret;
            for (int t = nMaxLoc - nEnd; t <= nMaxLoc - nStart; t++)
            {
                // Samples before index 0 are skipped rather than clamped, so a peak near the start
                // can use fewer points or none on the left.
                if (t >= 0)
                {
                    sum = sum + dCurves.m_data[t, c].m_data[x, y];
                    sum_sq = sum_sq + dCurves.m_data[t, c].m_data[x, y] * dCurves.m_data[t, c].m_data[x, y];
                    num++;
                }
            }
            ret = 0.0;
            // The population standard deviation needs at least two samples; with fewer, that side
            // adds nothing.
            if (num > 1)
            {
                // This takes the variance as E[x^2] - E[x]^2 over num samples; rounding can make
                // it slightly negative, and Math.Sqrt then returns NaN.
                ret = Math.Sqrt((sum_sq - sum * sum / num) / num);
            }
            sum = 0.0;
            sum_sq = 0.0;
            num = 0;
            for (int t = nMaxLoc + nStart; t <= nMaxLoc + nEnd; t++)
            {
                if (t < m_iNumShoots)
                {
                    sum += dCurves.m_data[t, c].m_data[x, y];
                    sum_sq = sum_sq + dCurves.m_data[t, c].m_data[x, y] * dCurves.m_data[t, c].m_data[x, y];
                    num++;
                }
            }
            if (num > 1)
            {
                // When both sides produce a value the result is their mean; when only one side
                // does, that side's value is used alone.
                if (ret > 0.0)
                {
                    ret = (ret + Math.Sqrt((sum_sq - sum * sum / num) / num)) / 2.0;
                }
                else
                {
                    ret = Math.Sqrt((sum_sq - sum * sum / num) / num);
                }
            }
            return ret;
        }

        /// <summary>
        /// Determines whether [is valid peak] [the specified confidence].
        /// </summary>
        /// <param name="dCurves">The d curves.</param>
        /// <param name="nSensitivity">The sensitivity.</param>
        /// <param name="nSensitivityRange">The sensitivity range.</param>
        /// <param name="dSensScaler">The sensitivity scaler.</param>
        /// <param name="dSTD">The STD.</param>
        /// <param name="nMaxLoc">The maximal loc.</param>
        /// <param name="nPeakDistance">The peak distance.</param>
        /// <param name="nOneD">The one D.</param>
        /// <param name="c">The c index.</param>
        /// <param name="x">The x index.</param>
        /// <param name="y">The y index.</param>
        /// <param name="confidence">The confidence.</param>
        /// <returns></returns>
        private bool IsValidPeak(
            C2D2DDouble dCurves,
            int nSensitivity,
            int nSensitivityRange,
            double dSensScaler,
            double dSTD,
            int nMaxLoc,
            int nPeakDistance,
            int nOneD,
            int c,
            int x,
            int y,
            out double confidence)
        {
            // Signal-to-noise is the peak prominence from GetDifference divided by dSTD; a dSTD of
            // zero gives infinity or NaN, and NaN fails the threshold test, so the peak counts as
            // invalid.
            double signalNoiseRatio = GetDifference(dCurves, nMaxLoc, nPeakDistance, nOneD, c, x, y) / dSTD;
            confidence = CalculateConfidenceFromSignalNoiseRatio(signalNoiseRatio);
            // The threshold rises steeply as nSensitivity falls; with dSensScaler 0, nSensitivity
            // 10 gives 1/40 = 0.025, and nSensitivity 5 gives 6^3/40 = 5.4.
            double threshold = dSensScaler + Math.Pow(10.0 - nSensitivity + 1, 3) / 40.0;
            return signalNoiseRatio > threshold;
        }

        /// <summary>
        /// Calculates the confidence from signal noise ratio.
        /// </summary>
        /// <param name="signalNoiseRatio"></param>
        /// <returns></returns>
        private double CalculateConfidenceFromSignalNoiseRatio(double signalNoiseRatio)
        {
            // Negative ratios are clamped to zero, so confidence always lies in [0, 100).
            double dSNR = Math.Max(0, signalNoiseRatio);
            double x1 = 0.6;

            // The confidence equals tanh(0.3 * SNR) * 100; for example, an SNR of 5 gives about
            // 90.5 and an SNR of 0 gives 0.
            double exp_neg_x = Math.Exp(-dSNR * x1);
            return ((1.0 - exp_neg_x) / (1.0 + exp_neg_x)) * 100;
        }

        #region Genotyping folder Merged

        /// <summary>
        /// Melting Curve Clustering
        /// </summary>
        /// <param name="input">input Data list</param>
        /// <param name="output">output Data list</param>
        /// <param name="pars">eparameter setting</param>
        /// <returns></returns>
        public eAnalysisERROR MeltingCurveClustering(ArrayList input, ref ArrayList output, ArrayList pars)
        {
            C2D2DDouble pDerivative = (C2D2DDouble)input[0];
            C1D2DDouble pClusteringCenter = (C1D2DDouble)input[1];
            C1D2DInt pClusteringLabels = (C1D2DInt)input[2];

            // Inputs must arrive in this fixed order, and a wrong type at any slot throws
            // InvalidCastException.
            C2DString pT99LabelPerserved = (C2DString)input[3];

            C2DDouble pNormRFU = (C2DDouble)input[4];
            C2DDouble pPassiveRefDataCrossTalkCorrected = (C2DDouble)input[5];

            C1D2DInt pClusteringLabelsOut = (C1D2DInt)output[0];
            C1D2DDouble pMaxLossHarmonicGainRatio = (C1D2DDouble)output[1];

            // Channel 0 is skipped; output buffers are allocated only when missing, so buffers the
            // caller supplied are reused.
            for (int s = 1; s < m_iNumColors; s++)
            {
                C2DDouble temp = pDerivative.m_data[0, s];
                if (pClusteringLabelsOut.m_data[s] == null)
                {
                    pClusteringLabelsOut.m_data[s] = new C2DInt(temp.Dim);
                    pClusteringLabelsOut.m_data[s].Init();
                }
                if (pMaxLossHarmonicGainRatio.m_data[s] == null)
                {
                    pMaxLossHarmonicGainRatio.m_data[s] = new C2DDouble(temp.Dim);
                    pMaxLossHarmonicGainRatio.m_data[s].Init();
                }
            }
            MeltingCurveAppData pAppData = m_chipRun.ApplicationData as MeltingCurveAppData;
            if (pAppData != null)
            {
                // Only NPT analysis runs clustering; other types leave the outputs initialised and
                // still report success.
                switch (pAppData.GetAnalysisObject().AnalysisType)
                {
                    case MeltingCurveAnalysisType.NPT:
                        {
                            MCA_Genotyping_Diploid_Clustering(pDerivative, pClusteringCenter, pClusteringLabels, pT99LabelPerserved,
                                                              pNormRFU,
                                                              pPassiveRefDataCrossTalkCorrected,
                                                              ref pClusteringLabelsOut,
                                                              ref pMaxLossHarmonicGainRatio);
                            break;
                        }
                }
            }
            return eAnalysisERROR.E_SUCCESS;
        }
        #endregion
    }

}

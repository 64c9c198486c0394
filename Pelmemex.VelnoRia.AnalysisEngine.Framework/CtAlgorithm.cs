/*
 * Finds a threshold cycle (Ct) in an amplification curve using settings held in static fields, so
 * every caller shares them and the constructor sets nothing. InitPars loads those settings from a
 * list. CtValue may first subtract a straight line fitted over the baseline cycles, then may
 * subtract the mean level of a second window, clamping at zero. It then derives a threshold from
 * the baseline window of the resulting curve and interpolates the first cycle that crosses it.
 */
using System;
using System.Linq;
using System.Collections;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.AnalysisEngine.ExternalLib;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public class CtAlgorithm
    {
        #region MemberVariables

        /// <summary>
        /// Each value is the 1-based position of its setting in the list passed to InitPars, which
        /// reads it at index value − 1.
        /// </summary>
        public enum MC
        {
            DeltaRN = 1,
            RemoveTrend = 2,
            PreprocessBadWells = 3,
            RemoveBadCurves = 4,
            ChipAveCorrection = 5,
            DeltaRNBegin = 6,
            DeltaRNEnd = 7,
            BaselineBegin = 8,
            BaselineEnd = 9,
            BaselineMultiple = 10,
            SDMultiple = 11,
            ThresholdOffset = 12
        };
        public static bool m_bDeltaRN = false;
        public static bool m_bRemoveTrend = false;
        public static bool m_bPreprocessBadWells = false;
        public static bool m_bRemoveBadCurves = false;
        public static bool m_bChipAveCorrection = false;
        public static int m_iDeltaRNBegin = 3;
        public static int m_iDeltaRNEnd = 15;
        public static int m_iBaselineBegin = 3;
        public static int m_iBaselineEnd = 15;
        public static double m_dBaselineMultiple = 1.0;
        public static double m_dSDMultiple = 5.0;
        public static double m_dThresholdOffset = 0;

        #endregion

        #region MemberFunctions

        public CtAlgorithm()
        {
        }

        /// <summary>
        /// Needs at least 12 entries; with fewer it returns eCtAlgAllocateMemoryFail and changes
        /// nothing. The first nine entries must be boxed int and the last three boxed double, since
        /// unboxing to any other type throws InvalidCastException. Any nonzero int turns a switch
        /// on.
        /// </summary>
        public static eAnalysisERROR InitPars(ArrayList alPars)
        {
            if (alPars.Count < 12)
            {
                return eAnalysisERROR.eCtAlgAllocateMemoryFail;
            }

            m_bDeltaRN = (int)alPars[(int)MC.DeltaRN - 1] == 0 ? false : true;
            m_bRemoveTrend = (int)alPars[(int)MC.RemoveTrend - 1] == 0 ? false : true;
            m_bPreprocessBadWells = (int)alPars[(int)MC.PreprocessBadWells - 1] == 0 ? false : true;
            m_bRemoveBadCurves = (int)alPars[(int)MC.RemoveBadCurves - 1] == 0 ? false : true;
            m_bChipAveCorrection = (int)alPars[(int)MC.ChipAveCorrection - 1] == 0 ? false : true;
            m_iDeltaRNBegin = (int)alPars[(int)MC.DeltaRNBegin - 1];
            m_iDeltaRNEnd = (int)alPars[(int)MC.DeltaRNEnd - 1];
            m_iBaselineBegin = (int)alPars[(int)MC.BaselineBegin - 1];
            m_iBaselineEnd = (int)alPars[(int)MC.BaselineEnd - 1];
            m_dBaselineMultiple = (double)alPars[(int)MC.BaselineMultiple - 1];
            m_dSDMultiple = (double)alPars[(int)MC.SDMultiple - 1];
            m_dThresholdOffset = (double)alPars[(int)MC.ThresholdOffset - 1];

            return eAnalysisERROR.eSuccessful;
        }

        public static eAnalysisERROR CtValue(double[] pData, ref double[] pOutput, ref double dCt)
        {
            eAnalysisERROR iResult = eAnalysisERROR.eSuccessful;
            double[] pBaselineRemoved = null;
            double[] pDeltaRN = null;
            double[] pInput = pData;

            // dCt stays 0 when no crossing is found, and also when the curve is already at or
            // above the threshold at m_iBaselineEnd.
            dCt = 0.0;
            if (m_bRemoveTrend == true)
            {
                iResult = BaselineRemoval(pData, ref pBaselineRemoved);
                if (iResult != eAnalysisERROR.eSuccessful) return iResult;
                pInput = pBaselineRemoved;
            }

            if (m_bDeltaRN == true)
            {
                iResult = DeltatRN(pInput, ref pDeltaRN);
                if (iResult != eAnalysisERROR.eSuccessful) return iResult;
                pInput = pDeltaRN;
            }

            double dTreshold = 0;
            iResult = Threshold(pInput, ref dTreshold);
            if (iResult != eAnalysisERROR.eSuccessful) return iResult;

            // When neither step is enabled, pOutput refers to the caller's own pData array.
            pOutput = pInput;

            if (pInput[m_iBaselineEnd] >= dTreshold)
            {
                return eAnalysisERROR.eSuccessful;
            }

            // The check above ensures index m_iBaselineEnd is below the threshold, so the first
            // hit comes later and i − 1 is valid. The crossing is linearly interpolated: threshold
            // 4.5 with 3 at cycle 19 and 6 at cycle 20 gives 19 + 1.5/3 = 19.5. Near-equal
            // neighbours give i − 0.5 instead of dividing by almost zero.
            for (int i = m_iBaselineEnd; i < pInput.Length; i++)
            {
                if (pInput[i] >= dTreshold)
                {
                    double tmp1 = pInput[i];
                    double tmp2 = pInput[i - 1];
                    if (Math.Abs(tmp1 - tmp2) < 0.000001)
                    {
                        dCt = i - 0.5;
                    }
                    else
                    {
                        dCt = (i - 1) + (dTreshold - pInput[i - 1]) / (tmp1 - tmp2);
                    }
                    break;
                }
            }

            return eAnalysisERROR.eSuccessful;
        }
        
        /// <summary>
        /// Base line removing
        /// </summary>
        public static eAnalysisERROR BaselineRemoval(double[] pData, ref double[] pOutput)
        {
            // A non-null pOutput is reused and must be at least as long as pData.
            if (pOutput == null) { pOutput = new double[pData.Length]; }

            // The fit covers cycles m_iBaselineBegin to m_iBaselineEnd inclusive, with the cycle
            // index as x; the defaults 3 and 15 give 13 points.
            double[] pData_x = new double[m_iBaselineEnd - m_iBaselineBegin + 1];
            double[] pData_y = new double[m_iBaselineEnd - m_iBaselineBegin + 1];
            for (int i = m_iBaselineBegin; i <= m_iBaselineEnd; i++)
            {
                pData_x[i - m_iBaselineBegin] = i;
                pData_y[i - m_iBaselineBegin] = pData[i];
            }

            double[] arrCoef = null;
            eAnalysisERROR iResult = AlgHelper.LeastSquareFitLine(pData_x, pData_y, ref arrCoef);
            if (iResult != eAnalysisERROR.eSuccessful)
            {
                return iResult;
            }

           
            for (int i = 0; i < m_iBaselineBegin; i++)
            {
                pOutput[i] = 0;
            }

            // arrCoef[0] is used as the intercept and arrCoef[1] as the slope. With intercept 1
            // and slope 0.1, a value of 5 at cycle 20 becomes 5 − 1 − 2 = 2.
            for (int i = m_iBaselineBegin; i < pData.Length; i++)
            {
                pOutput[i] = pData[i] - arrCoef[0] - arrCoef[1] * i; 
            }

            return eAnalysisERROR.eSuccessful;
        }
        
        public static eAnalysisERROR Threshold(double[] pData, ref double dTreshold)
        {
            double mean = 0, stdDev = 0, median = 0, min = 0, max = 0; dTreshold = 0;
            // The baseline window must lie inside pData, or indexing throws
            // IndexOutOfRangeException.
            double[] pBaseline = new double[m_iBaselineEnd - m_iBaselineBegin + 1];
            for (int i = m_iBaselineBegin; i <= m_iBaselineEnd; i++)
            {
                pBaseline[i - m_iBaselineBegin] = pData[i];
            }
           
            // On failure the error is passed on and dTreshold stays 0.
            eAnalysisERROR iResult = AlgHelper.BasicSatistics(pBaseline, ref mean, ref stdDev, ref median, ref min, ref max);
            if (iResult != eAnalysisERROR.eSuccessful)
            {
                return iResult;
            }
            
            // BasicSatistics fills its outputs as median, mean, SD, so here stdDev holds the mean
            // and median the SD: the threshold is m_dBaselineMultiple times the baseline's mean
            // plus m_dSDMultiple times its SD. With the defaults (1, 5, 0), a mean of 2 and SD 0.5
            // give 2 + 2.5 = 4.5.
            dTreshold = m_dBaselineMultiple * stdDev + median * m_dSDMultiple + m_dThresholdOffset;

            return (eAnalysisERROR.eSuccessful);
        }
        #endregion
        
        public static eAnalysisERROR DeltatRN(double[] pData, ref double[] pOutput)
        {
            if (pOutput == null) { pOutput = new double[pData.Length]; }

            // A reversed window copies the input unchanged and returns eCtAlgDeltaRNFail, which
            // CtValue passes back without a Ct.
            if (m_iDeltaRNEnd < m_iDeltaRNBegin)
            {
                for (int i = 0; i < pData.Length; i++)
                {
                    pOutput[i] = pData[i];
                }

                return eAnalysisERROR.eCtAlgDeltaRNFail;
            }

            double baseline = 0;
            for (int i = m_iDeltaRNBegin; i <= m_iDeltaRNEnd; i++)
            {
                baseline += pData[i];
            }

            // Takes the mean over the inclusive window, then subtracts it from every point and
            // clamps anything at or below it to 0. A mean of 2 turns 1.5 into 0 and 5 into 3.
            baseline /= (m_iDeltaRNEnd - m_iDeltaRNBegin) + 1;
            for (int i = 0; i < pData.Length; i++)
            {
                if (pData[i] > baseline)
                {
                    pOutput[i] = pData[i] - baseline;
                }
                else
                {
                    pOutput[i] = 0;
                }
            }


            return eAnalysisERROR.eSuccessful;
        }
    }
}

/*
 * Implements ChamberFinder pipeline steps that share one calling shape: positional ArrayList
 * entries are cast to typed matrices, missing per-color output slabs are allocated to the well
 * grid, and the step returns ePASS or an error code. Corner detection and two quality scorers feed
 * a step that keeps the smaller of ramp and amplification quality. The baseline removal variants
 * pass Rn, corners and input thresholds to the native wrapper, which fills the curves and
 * thresholds. Threshold steps fill a [color, assay] or [color, X well] matrix, either from
 * parameters or from a percentile estimate over chamber data. Every loop over colors starts at 1,
 * so color row 0 is never written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using System.Windows.Forms;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.Common.ImagingProcessing;


namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {

        //--------------------------------------------------------------------
        //  Corner detection
        //--------------------------------------------------------------------
        public eAnalysisERROR CornerPoint(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // Input 0 holds one 2D well slab per [shot, color]. The outputs are filled in place,
            // so the caller must pass containers that already exist.
            C2D2DDouble Rn = (C2D2DDouble)input[0];
            C1D2DInt corners = (C1D2DInt)output[0];
            C1D2DDouble amplificationQuality = (C1D2DDouble)output[1];
            this.amplificationQuality = amplificationQuality;
            // The parameter layout is: pars[0] and pars[1] are the upper and lower quality bounds,
            // pars[2] is the detection threshold, and pars[3] is the manual corner Ct.
            int iCornerDetectionThreshold = (int)pars[2];
            int iManualCornerCt = (int)pars[3];
            // Any negative manual corner Ct is replaced by the shot count. For example, -1 with 40
            // shots becomes 40.
            if (iManualCornerCt < 0)
            {
                iManualCornerCt = m_iNumShoots;
            }
            int iSlidingWindowSize = 3;
            // Optional trailing parameters follow: the window size at index 4, and global maximum
            // and minimum at indexes 5 and 6. The maximum and minimum default to NaN when absent.
            if (pars.Count > 4)
            {
                iSlidingWindowSize = (int)pars[4];
            }
            double dGlobalMaximum = pars.Count > 5 ? (double)pars[5] : double.NaN;		// log scale
            double dGlobalMinimum = pars.Count > 6 ? (double)pars[6] : double.NaN;		// log scale

            // The window is clamped to at least 2, so a configured 0 or 1 runs as 2.
            if (iSlidingWindowSize < 2) iSlidingWindowSize = 2;

            // The bounds are compared on a log10 scale, and dSlope maps the lower bound to 0 and
            // the upper bound to 1. For example, bounds 1000 and 10 give logs 3 and 1, so the
            // slope is 1 / (3 - 1) = 0.5.
            double dLog_0 = System.Math.Log10((double)pars[0]);
            double dLog_1 = System.Math.Log10((double)pars[1]);

            double dSlope = 1.0 / (dLog_0 - dLog_1);

            // Every per-color slab is sized m_iNumXWells by m_iNumYWells and indexed [x, y].
            ArrayList arrDim = new ArrayList();
            arrDim.Add(m_iNumXWells);
            arrDim.Add(m_iNumYWells);

            // Only missing slabs are created. Existing ones are reused, and the wrapper and the
            // loop below overwrite their values.
            for (int ican = 1; ican < m_iNumColors; ican++)
            {
                if (corners.m_data[ican] == null)
                {
                    corners.m_data[ican] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DInt(arrDim);
                    corners.m_data[ican].Init();
                }

                if (amplificationQuality.m_data[ican] == null)
                {
                    amplificationQuality.m_data[ican] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(arrDim);
                    amplificationQuality.m_data[ican].Init();
                }
            }

            // The wrapper writes corners and raw amplification quality for the wells. The loop
            // below then rescales that quality in place into the range 0 to 1.
            m_chiprunWrapper.CornerPoint(iCornerDetectionThreshold, iManualCornerCt, iSlidingWindowSize, Rn, corners, amplificationQuality);


            for (int c = 0; c < m_iNumXWells; c++)
            {
                for (int r = 0; r < m_iNumYWells; r++)
                {
                    for (int ic = 1; ic < m_iNumColors; ic++)
                    {

                        // Raw quality below pars[1] becomes 0, and raw quality above pars[0]
                        // becomes 1. Values between are placed linearly on the log scale; with
                        // bounds 10 and 1000, a raw value of 100 gives (2 - 1) * 0.5 = 0.5. A
                        // value exactly equal to a bound takes the log branch and yields exactly 0
                        // or 1.
                        if (amplificationQuality.m_data[ic].m_data[c, r] < (double)pars[1])
                        {
                            amplificationQuality.m_data[ic].m_data[c, r] = 0.0;
                        }
                        else
                        {
                            if (amplificationQuality.m_data[ic].m_data[c, r] > (double)pars[0])
                            {
                                amplificationQuality.m_data[ic].m_data[c, r] = 1.0;
                            }
                            else
                            {
                                double dLog_x = System.Math.Log10(amplificationQuality.m_data[ic].m_data[c, r]);
                                amplificationQuality.m_data[ic].m_data[c, r] = (dLog_x - dLog_1) * dSlope;
                            }
                        }
                    }
                }
            }

            return eAnalysisERROR.ePASS;
        }


        //--------------------------------------------------------------------
        //  Calculate quality score
        //--------------------------------------------------------------------
        public eAnalysisERROR Quality_QualityMetric(ArrayList input, ArrayList pars, ref ArrayList output)
        {

            // Input 0 is read as [shot, color] slabs. Each well's curve is gathered into one array
            // of m_iNumShoots values before scoring.
            C2D2DDouble filteredRn = (C2D2DDouble)input[0];
            C1D2DDouble amplificationQuality = (C1D2DDouble)output[0];


            ArrayList arrDim = new ArrayList();
            arrDim.Add(m_iNumXWells);
            arrDim.Add(m_iNumYWells);



            // Only absent color slabs are allocated, so a reused output keeps its old values until
            // the loop below overwrites each well.
            for (int ican = 1; ican < m_iNumColors; ican++)
            {
                if (amplificationQuality.m_data[ican] == null)
                {
                    amplificationQuality.m_data[ican] = new C2DDouble(arrDim);
                    amplificationQuality.m_data[ican].Init();
                }
            }


            int c;
            int r;
            // One metric object and one buffer are shared by all wells. The buffer has exactly
            // m_iNumShoots entries and is fully overwritten before each call.
            CtCurveQualityMetric qualityMetric = new CtCurveQualityMetric();

            double[] curveToFit = new double[m_iNumShoots];

            for (int ican = 1; ican < m_iNumColors; ican++)
            {


                for (c = 0; c < m_iNumXWells; c++)
                {
                    for (r = 0; r < m_iNumYWells; r++)
                    {
                        for (int z_ctc = 0; z_ctc < m_iNumShoots; z_ctc++)
                        {
                            curveToFit[z_ctc] = filteredRn.m_data[z_ctc, ican].m_data[c, r];
                        }

                        // The score is stored as returned, with no clamping or log rescaling as in
                        // CornerPoint.
                        amplificationQuality.m_data[ican].m_data[c, r] = qualityMetric.GetQualityMetric(curveToFit);
                    }
                }
            }

            return eAnalysisERROR.ePASS;

        }


        //--------------------------------------------------------------------
        //  Calculate quality score with corner
        //--------------------------------------------------------------------
        public eAnalysisERROR Quality_QualityMetricWithCorner(ArrayList input, ArrayList pars, ref ArrayList output)
        {

            C2D2DDouble filteredRn = (C2D2DDouble)input[0];
            // Input 1 carries one integer corner per well and color.
            C1D2DInt corners = (C1D2DInt)input[1];
            C1D2DDouble rampQuality = (C1D2DDouble)output[0];
            // The curves, corners and output are also kept in this instance's fields.
            Rn = filteredRn;
            this.corners = corners;
            this.rampQuality = rampQuality;

            ArrayList arrDim = new ArrayList();
            arrDim.Add(m_iNumXWells);
            arrDim.Add(m_iNumYWells);



            for (int ican = 1; ican < m_iNumColors; ican++)
            {

                if (rampQuality.m_data[ican] == null)
                {
                    rampQuality.m_data[ican] = new C2DDouble(arrDim);
                    rampQuality.m_data[ican].Init();
                }
            }


            int c;
            int r;
            CtCurveQualityMetric qualityMetric = new CtCurveQualityMetric();

            double[] curveToFit = new double[m_iNumShoots];

            for (int ican = 1; ican < m_iNumColors; ican++)
            {


                for (c = 0; c < m_iNumXWells; c++)
                {
                    for (r = 0; r < m_iNumYWells; r++)
                    {
                        // The buffer is refilled from the per-shot slabs for this well and color
                        // before scoring.
                        for (int si = 0; si < m_iNumShoots; si++)
                        {
                            curveToFit[si] = filteredRn.m_data[si, ican].m_data[c, r];
                        }
                        // The corner is set per well right before scoring, because the metric
                        // object is shared across all wells and colors.
                        qualityMetric.Corner = corners.m_data[ican].m_data[c, r];
                        rampQuality.m_data[ican].m_data[c, r] = qualityMetric.GetQualityMetric(curveToFit);
                    }
                }
            }

            return eAnalysisERROR.ePASS;
        }



        //--------------------------------------------------------------------
        //  Combine ramp and amplification quality by taking the minimum
        //--------------------------------------------------------------------
        public eAnalysisERROR QualityScore_MinimumOfTwo(ArrayList input, ArrayList pars, ref ArrayList output)
        {


            // Input 0 is ramp quality and input 1 is amplification quality. The output receives
            // the smaller of the two for each well.
            int MC, c, r;
            C1D2DDouble rampQuality = (C1D2DDouble)input[0];
            C1D2DDouble amplificationQuality = (C1D2DDouble)input[1];
            C1D2DDouble combinedQuality = (C1D2DDouble)output[0];

            ArrayList arrDim = new ArrayList();
            arrDim.Add(m_iNumXWells);
            arrDim.Add(m_iNumYWells);

            for (MC = 1; MC < m_iNumColors; MC++)
            {
                if (combinedQuality.m_data[MC] == null)
                {
                    combinedQuality.m_data[MC] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(arrDim);
                    combinedQuality.m_data[MC].Init();
                }
            }

            for (MC = 1; MC < m_iNumColors; MC++)
            {


                for (c = 0; c < m_iNumXWells; c++)
                {
                    for (r = 0; r < m_iNumYWells; r++)
                    {
                        // The ramp value is written first and replaced only when amplification is
                        // strictly smaller. A NaN amplification value therefore leaves the ramp
                        // value in place, because the comparison is false.
                        combinedQuality.m_data[MC].m_data[c, r] = rampQuality.m_data[MC].m_data[c, r];
                        if (amplificationQuality.m_data[MC].m_data[c, r] < rampQuality.m_data[MC].m_data[c, r])
                        {
                            combinedQuality.m_data[MC].m_data[c, r] = amplificationQuality.m_data[MC].m_data[c, r];
                        }

                        // This rounds to two decimals by adding 0.5 and truncating. For example,
                        // 0.456 gives 45.6 + 0.5 = 46.1, which truncates to 46 and becomes 0.46.
                        // The int cast truncates toward zero, so this half-up rounding holds for
                        // non-negative scores.
                        combinedQuality.m_data[MC].m_data[c, r] = (int)(combinedQuality.m_data[MC].m_data[c, r] * 100 + 0.5) / 100.0;
                    }
                }
            }

            return eAnalysisERROR.ePASS;
        }



        #region BaselineAndThreshold

        //--------------------------------------------------------------------
        //  Baseline Removal and thresholds finding
        //--------------------------------------------------------------------
        public eAnalysisERROR BaselineRemoval(ArrayList input, ArrayList pars, ref ArrayList output)
        {


            // The inputs are Rn, the combined corners and the input thresholds. The outputs are
            // the per-shot curves and the per-color thresholds.
            C2D2DDouble Rn = (C2D2DDouble)input[0];
            C1D2DInt combinedCorners = (C1D2DInt)input[1];
            C1D2DDouble inputThresholds = (C1D2DDouble)input[2];
            C2D2DDouble ctCurves = (C2D2DDouble)output[0];
            C1D2DDouble ctThresholds = (C1D2DDouble)output[1];

            // The output slabs must exist before the native call, which writes into them.
            InitializeBaselineOutputs(ctCurves, ctThresholds);

            // pars[2] is passed unchanged. A negative pars[3] is replaced by the shot count, as in
            // CornerPoint.
            int iManualCornerCt = (int)pars[2];

            int iPreliminaryCornerCt = (int)pars[3];
            if (iPreliminaryCornerCt < 0)
            {
                iPreliminaryCornerCt = m_iNumShoots;
            }

            // This call passes the manual value first and the preliminary value second. The
            // constant and derivative variants below pass preliminary first.
            m_chiprunWrapper.BaselineRemovalAndThresholds(iManualCornerCt,
                                                           iPreliminaryCornerCt,
                                                           Rn, combinedCorners, inputThresholds,
                                                           ctCurves, ctThresholds); 

            return eAnalysisERROR.ePASS;
            }

        /// <summary>
        /// Allocates only null slabs: one per shot and color for the curves and one per color for
        /// the thresholds, each sized to the well grid. Existing slabs keep their contents, and
        /// color 0 is left untouched.
        /// </summary>
        private void InitializeBaselineOutputs(C2D2DDouble ctcurves,
                                               C1D2DDouble ctThresholds)
        {
            ArrayList arrDim = new ArrayList();
            arrDim.Add(m_iNumXWells);
            arrDim.Add(m_iNumYWells);

            for (int ican = 1; ican < m_iNumColors; ican++)
            {
                for (int z_bw = 0; z_bw < m_iNumShoots; z_bw++)
                {
                    if (ctcurves.m_data[z_bw, ican] == null)
                    {
                        ctcurves.m_data[z_bw, ican] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(arrDim);
                        ctcurves.m_data[z_bw, ican].Init();
                    }
                }

                if (ctThresholds.m_data[ican] == null)
                {
                    ctThresholds.m_data[ican] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(arrDim);
                    ctThresholds.m_data[ican].Init();
                }
            }        
        }

        /// <summary>
        /// Returns early when the last baseline step used this same method with the same quality
        /// threshold and control flag. The three cache fields are shared with
        /// BaselineIndvLinearRemoval, so switching between the two methods reruns the work.
        /// </summary>
        public eAnalysisERROR BaselineConstantRemoval(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // If this is a no change request jump out here.
            if (szLastBaselineRemoveMethod == "Constant" &&
                dLastQualityScore == m_fw.QualityThreshold() &&
                bLastCtThresholdByControl == m_fw.IsCtThresholdByControl())
                return eAnalysisERROR.ePASS;

            // Records this request as the latest before any work is done. The wrapper's
            // threshold-finding mode is then set from the same control flag.
            szLastBaselineRemoveMethod = "Constant";
            dLastQualityScore = m_fw.QualityThreshold();
            bLastCtThresholdByControl = m_fw.IsCtThresholdByControl();
            m_chiprunWrapper.SetThresholdFindingR(m_fw.IsCtThresholdByControl());
            
            C2D2DDouble Rn = (C2D2DDouble)input[0];
            C1D2DInt combinedCorners = (C1D2DInt)input[1];
            C1D2DDouble inputThresholds = (C1D2DDouble)input[2];
            C2D2DDouble ctCurves = (C2D2DDouble)output[0];
            C1D2DDouble ctThresholds = (C1D2DDouble)output[1];

            InitializeBaselineOutputs(ctCurves, ctThresholds);

            // Fixed values are used here: preliminary 0 and manual equal to the shot count. pars
            // is not read.
            int preliminaryCornerCt = 0;
            int manualCornerCt = m_iNumShoots;

            m_chiprunWrapper.BaselineConstantRemovalAndThresholds(preliminaryCornerCt,
                                                                   manualCornerCt,
                                                                   Rn, combinedCorners,
                                                                   inputThresholds,
                                                                   ctCurves, ctThresholds); 

            return eAnalysisERROR.ePASS;
            }

        /// <summary>
        /// Builds a [sample, chamber, 2] array holding X at index 0 and Y at index 1. Each sample
        /// may yield at most NumberOfAssaysPerSample chambers, because that count sizes the second
        /// dimension.
        /// </summary>
        private int[,,] GetChamberLocationsSampleBySample()
        {
            ChipSamplesIterator sampleIterator = ChipSamplesIterator;
            int sampleCount = sampleIterator.NumberOfSamples;
            int chambersCountPerSample = sampleIterator.NumberOfAssaysPerSample;
            int locationComponents = 2; // x, y
            int[,,] sampleChamberLocations =
                    new int[sampleCount, chambersCountPerSample, locationComponents];
            
            // Forward ordering is forced so the sample and chamber indices follow forward order.
            // The previous ordering is put back before returning.
            ChipIteratorOrdering savedOrdering = sampleIterator.Ordering;
            sampleIterator.Ordering = ChipIteratorOrdering.Forward;

            int sampleIndex = 0;
            foreach (SampleChambersIterator sampleChamberIt in sampleIterator)
            {
                int pcrIndex = 0;
                foreach (Point chamberData in sampleChamberIt)
                {
                    sampleChamberLocations[sampleIndex, pcrIndex, 0] = chamberData.X;
                    sampleChamberLocations[sampleIndex, pcrIndex, 1] = chamberData.Y;
                    ++pcrIndex;
                }
                ++sampleIndex;
            }

            sampleIterator.Ordering = savedOrdering;

            return sampleChamberLocations;
        }

        /// <summary>
        /// Uses the same early-exit cache as the constant variant, keyed by its own method tag.
        /// </summary>
        public eAnalysisERROR BaselineIndvLinearRemoval(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // If this is a no change request jump out here.
            if (szLastBaselineRemoveMethod == "Indv Linear" && 
                dLastQualityScore == m_fw.QualityThreshold() &&
                bLastCtThresholdByControl == m_fw.IsCtThresholdByControl())
                return eAnalysisERROR.ePASS;

            szLastBaselineRemoveMethod = "Indv Linear";
            dLastQualityScore = m_fw.QualityThreshold();
            bLastCtThresholdByControl = m_fw.IsCtThresholdByControl();
            m_chiprunWrapper.SetThresholdFindingR(m_fw.IsCtThresholdByControl());

            C2D2DDouble Rn = (C2D2DDouble)input[0];
            C1D2DInt combinedCorners = (C1D2DInt)input[1];
            C1D2DDouble inputThresholds = (C1D2DDouble)input[2];
            C2D2DDouble ctCurves = (C2D2DDouble)output[0];
            C1D2DDouble ctThresholds = (C1D2DDouble)output[1];

            InitializeBaselineOutputs(ctCurves, ctThresholds);
            
            int preliminaryCornerCt = 0;
            int manualCornerCt = m_iNumShoots;

            // Slope removal is on by default. It is turned off only when the registry value read
            // here is exactly the string "True" and Control is the only modifier key held at call
            // time. Holding Control plus Shift, for example, does not match.
            bool ctbaselineRemove_slope = true;

            string szRnD;
            bool bRn = false;
            if (RegistryAccess.GetValue(RegistryAccess.ExportRnDData, out szRnD) && szRnD == "True")
            {
                bRn = true;
            }

            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control && bRn)
            {
                ctbaselineRemove_slope = false;
            }

            m_chiprunWrapper.DerivativeConstantRemovalAndThresholds(preliminaryCornerCt,
                                                                     manualCornerCt,
                                                                     ctbaselineRemove_slope,
                                                                     Rn, combinedCorners,
                                                                     inputThresholds,
                                                                     ctCurves, ctThresholds); 

            return eAnalysisERROR.ePASS;
            }

        /// <summary>
        /// This method takes pars first and input second, unlike the baseline steps. Its output is
        /// a single C2DDouble matrix rather than per-color slabs.
        /// </summary>
        public eAnalysisERROR InputCtThresholdGlobal(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            C2DDouble ctThresholds = (C2DDouble)output[0];

            // In this branch the matrix is not reallocated, so it must already be at least
            // m_iNumColors by m_iNumXWells. Each color takes pars[color - 1], and colors past the
            // parameter count reuse the last parameter. With 2 parameters, colors 1, 2 and 3 take
            // pars[0], pars[1] and pars[1].
            if (m_chipRun.ApplicationType == VelnoRiaApplications.STAGE_3)
            {
                for (int color = 1; color < m_iNumColors; ++color)
                {
                    // use one threshold for the whole run
                    for (int chamberX = 0; chamberX < m_iNumXWells; ++chamberX)
                    {
                        ctThresholds.m_data[color, chamberX] = (double)pars[Math.Min(color - 1, pars.Count - 1)];
                    }
                }
            }
            else
            {
                // Otherwise the matrix is replaced by a zeroed [m_iNumColors, assay count] array.
                // Every assay of a color then receives that color's parameter, and row 0 stays 0.
                int numberOfAssays = m_chipRun.ChipAssaysIterator.NumberOfAssays;
                Initialize2DCtThreshold(ctThresholds, numberOfAssays);

                // initialize threshold matrix values [Num of Colors, Assay Count] to the threshold based on color 
                for (int chamberColor = 1; chamberColor < m_iNumColors; ++chamberColor)
                {
                    // Use color assigned threshold, unless
                    // there are more colors than detectors, use what last color is assigned
                    int colorIndex = Math.Min(chamberColor - 1, pars.Count - 1);
                    double displayThreshold = (double)pars[colorIndex];

                    for (int assayNum = 0; assayNum < numberOfAssays; ++assayNum)
                    {
                        ctThresholds.m_data[chamberColor, assayNum] = displayThreshold;
                    }
                }
            }
            return eAnalysisERROR.ePASS;
        }

        public eAnalysisERROR InputCtThresholdDetectors(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            C2DDouble ctThresholds = (C2DDouble)output[0];
            int numberOfAssays = m_chipRun.ChipAssaysIterator.NumberOfAssays;

            // A null output or null data is reported as success with nothing written.
            if (ctThresholds == null || ctThresholds.m_data == null) return eAnalysisERROR.ePASS;

            // The matrix is reallocated only when its shape is wrong and manual initialization is
            // off. With manual initialization on, the existing values are kept because
            // Set2DThresholds reads them back.
            bool thresholdsNeedsResizing =
                ((ctThresholds.m_data.GetLength(0) != m_iNumColors ||
                  ctThresholds.m_data.GetLength(1) != numberOfAssays))
                && m_fw.m_appDefinition.m_bInitManualThreshold == false;

            if (thresholdsNeedsResizing)
            {
                // resize threshold array, sized based on the number of assays
                Initialize2DCtThreshold(ctThresholds, numberOfAssays);
            }
                                    
            // detectorIndex advances across all colors and their reagents, so pars needs one
            // threshold per reagent in that order. For example, color 1 with reagents A and B and
            // color 2 with reagent C use pars[0], pars[1] and pars[2].
            int detectorIndex = 0;

            // assign detector set thresholds to their appropriate location (assay) in the run
            for (int color = 1; color < m_iNumColors; ++color)
            {
                // The probe type name list is indexed directly by color.
                string probeTypeName = m_fw.ProbeTypeNames[color];
                List<string> reagents = m_chipRun.GetReagentNames(probeTypeName);

                for (int reagentIndex = 0; reagentIndex < reagents.Count; ++reagentIndex)
                {
                    string reagent = reagents[reagentIndex];
                    Set2DThresholdByReagentName(ctThresholds, pars, color, detectorIndex, probeTypeName, reagent);
                    ++detectorIndex;
                }
            }

            return eAnalysisERROR.ePASS;
        }

        private void Set2DThresholdByReagentName(C2DDouble ctThresholds, 
                                                  ArrayList pars, 
                                                  int color, 
                                                  int detectorIndex, 
                                                  string probeTypeName,
                                                  string probeReagentName)
        {
            // get the assay index for the specified Reagent within the specified ProbeType.
            // the call returns a List, since more than one assay can contain the same Reagent.
            List<int> assayIndices = GetAssayIndicesWithMatchedReagentName(probeTypeName, probeReagentName);
            // Every assay whose first chamber carries the reagent gets the same detector
            // threshold. If no assay matches, nothing is written.
            foreach(int assayIndex in assayIndices)
            {
                // set the new thresholds into the output C2DDouble threshold matrix
                Set2DThresholds(ctThresholds, pars, color, detectorIndex, assayIndex);
            }
        }

                                  
        /// <summary>
        /// Returns the forward-order positions of assays whose first chamber has the given reagent
        /// under the probe type. Only it[0] of each assay is checked. A null or empty reagent on
        /// both sides counts as a match, so null matches empty.
        /// </summary>
        private List<int> GetAssayIndicesWithMatchedReagentName(string probeTypeName, string probeReagentName)
        {
            ChipAssaysIterator chipAssayIterator = m_chipRun.ChipAssaysIterator;

            List<int> assayImageIndices = new List<int>();

            // Forward ordering makes the counted position line up with the assay column index of
            // the threshold matrix. The saved ordering is restored after the loop.
            ChipIteratorOrdering saveOrdering = ChipAssaysIterator.Ordering;
            ChipAssaysIterator.Ordering = ChipIteratorOrdering.Forward;

            int assayImageIndex = 0;

            // Iterate through the chip's AssayChambersIterator/chambers defined in PelmemexProject.xml.
            // ChipIteratorBase inherits from IEnumerable allowing iterators to be filled in a foreach
            // loop provide facilties to modify context of chamber/assay depending on what is needed
            foreach (AssayChambersIterator it in chipAssayIterator)
            {
                // Get the chamber (X and Y chamber locations) from the current assay iterator
                // Get the reagent name from the assay chamber location based on the detector.
                Point chamberLocation = it[0];
                int chamberX = chamberLocation.X;
                int chamberY = chamberLocation.Y;

                string currentReagentName = m_chipRun.GetReagentName(chamberX,
                                                                     chamberY,
                                                                     probeTypeName);

                bool noReagentsListed = string.IsNullOrEmpty(currentReagentName) && string.IsNullOrEmpty(probeReagentName);
                bool reagentExist = currentReagentName == probeReagentName;

                if (noReagentsListed || reagentExist)
                {
                    assayImageIndices.Add(assayImageIndex);
                }
                ++assayImageIndex;
            }

            // Restore original setting
            ChipAssaysIterator.Ordering = saveOrdering;

            return assayImageIndices;
        }
        
        /// <summary>
        /// The threshold flows in one of two directions depending on manual initialization: matrix
        /// to pars, or pars to matrix.
        /// </summary>
        private void Set2DThresholds(C2DDouble ctThresholds, 
                                     ArrayList pars,
                                     int color,
                                     int detectorIndex,
                                     int assayImageIndex)
        {
            // number of decimals kept for a manually initialized threshold
            int precision = 5;

            // Round the stored threshold, write it back into pars, then store the
            // rounded value in the matrix so both stay in sync.
            if( m_fw.m_appDefinition.m_bInitManualThreshold )
            {
                // For example, a stored 0.1234567 becomes 0.12346 in both pars[detectorIndex] and
                // the matrix cell.
                double threshref = ctThresholds.m_data[color, assayImageIndex];
                pars[detectorIndex] =
                      System.Math.Round(threshref, precision);
                ctThresholds.m_data[color, assayImageIndex] = (double)pars[detectorIndex];
            }
            else
            {
                // Without manual initialization, the parameter value is copied into the cell
                // unchanged.
                double newThreshold = (double)pars[detectorIndex];
                ctThresholds.m_data[color, assayImageIndex] = newThreshold;
            }

        }


        /// <summary>
        /// These two entry points differ only in whether the estimate may be restricted to control
        /// reagents.
        /// </summary>
        public eAnalysisERROR AutoCtThresholdGlobal(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            return AutoCtThresholdGlobal_Distribution(pars, input, false, ref output);
         }

         public eAnalysisERROR AutoCtThresholdByControlGlobal(ArrayList pars, ArrayList input, ref ArrayList output)
         {
             return AutoCtThresholdGlobal_Distribution(pars, input, true, ref output);
         }

         /// <summary>
         /// Reads thresholds and qualities from input and writes one global value per color into
         /// the output matrix. A NaN estimate ends the step with eCTDATA, and colors already
         /// processed keep their written values.
         /// </summary>
         public eAnalysisERROR AutoCtThresholdGlobal_Distribution(ArrayList pars, ArrayList input, bool ctrl_assay_only, ref ArrayList output)
         {
            // input are ctThresholds and qualities
            // trick here is we are using outputs as inputs
            C1D2DDouble thresholds = (C1D2DDouble)input[0];
            C1D2DDouble qualities = (C1D2DDouble)input[1];

            // If derivative curve fitting is used, the thresholds and qualities will not be NULL.  So you
            // need to instead check that the thresholds array are created.  The contents are currently
            // unnecessary, but checking its size is enough to get the current behavior intact.
            if (DerivativeCurveFittingUsed())
            {
                // create all necessary sized arrays to compute the new threshold.
                InitializeThresholdsAndQualities(thresholds, qualities);
            }
                            
            
            // The output matrix is replaced or resized in both branches below before values are
            // written.
            C2DDouble ctThresholds = (C2DDouble)output[0];
            List<Point> chamberLocations = null; // NOt Needed for the calculation
            
            // In this branch the matrix becomes [colors, X wells], and a null location list is
            // passed to the estimator.
            if (m_chipRun.ApplicationType == VelnoRiaApplications.STAGE_3)
            {
                Initialize2DCtThreshold(ctThresholds, m_iNumXWells);
                double globalThreshold = double.NaN;
                for (int color = 1; color < m_iNumColors; ++color)
                {
                    // Use only 70% of the data to estimate the intensity distribution of positiv reactions
                    globalThreshold = AutoThresholdByPercentile(thresholds, qualities, chamberLocations, color, 70, false);
                    // A NaN estimate for any color stops the whole step with eCTDATA.
                    if (double.IsNaN(globalThreshold))
                    {
                        return eAnalysisERROR.eCTDATA;
                    }

                    // Apply the treshold to the whole array
                    for (int c = 0; c < m_iNumXWells; ++c)
                    {
                        ctThresholds.m_data[color, c] = globalThreshold;
                    }
                }
            }
            else
            {
                // Stage 5
                int numberOfAssays = m_chipRun.ChipAssaysIterator.NumberOfAssays;
                // The matrix is first sized to the assay count and seeded from the parameters of
                // the algorithm named "InputCtThresholdDetectors". If that name is not in the
                // list, no resize or seeding happens. The per-color loop below then overwrites
                // each seeded cell.
                Resize2DThresholdDataAndSetAlgorithmDefaults(ctThresholds, "InputCtThresholdDetectors");
                ChipIteratorOrdering saveOrdering = ChipAssaysIterator.Ordering;
                ChipAssaysIterator.Ordering = ChipIteratorOrdering.Forward;

                // Collect the chamber locations of all assays
                chamberLocations = new List<Point>();

                // The chamber locations of every assay are pooled into one list, so one percentile
                // estimate per color covers the whole chip rather than each assay.
                for (int assayIndex = 0; assayIndex < numberOfAssays; ++assayIndex)
                {
                    foreach(Point pt in ChipAssaysIterator[assayIndex])
                    {
                        chamberLocations.Add(pt);
                    }
                }

                double globalThreshold = double.NaN;
                for (int color = 1; color < m_iNumColors; ++color)
                {
                    // Use only 70% of the data to estimate the intensity distribution of positive reactions
                    bool ctrl_assay_only_check = false;
                    if (ctrl_assay_only)
                    {
                        // In control mode the probe type name is looked up at color - 1. The
                        // restriction applies only when that probe type's reagents include a
                        // control.
                        string color_str = m_chipRun.GetProbeTypeNames()[color - 1];
                        ctrl_assay_only_check = m_chipRun.ReagentContainControl(color_str);
                    }

                    globalThreshold = AutoThresholdByPercentile(thresholds, qualities, chamberLocations, color, 70, ctrl_assay_only_check);
                    if (double.IsNaN(globalThreshold))
                    {
                        return eAnalysisERROR.eCTDATA;
                    }

                    // apply the threshold to the whole array
                    for (int assayIndex = 0; assayIndex < numberOfAssays; ++assayIndex)
                    {
                        // Every assay column of this color receives the same global value.
                        ctThresholds.m_data[color, assayIndex] = globalThreshold;
                    }
                }
                // Restores the ordering saved before the locations were pooled.
                ChipAssaysIterator.Ordering = saveOrdering;
            }

            return eAnalysisERROR.ePASS;
            }

        /// <summary>
        /// Allocates any missing per-color slab in both inputs at well-grid size. Existing slabs
        /// are left as they are.
        /// </summary>
        private void InitializeThresholdsAndQualities(C1D2DDouble thresholds, C1D2DDouble qualities)
        {
            ArrayList arrDim = new ArrayList();
            arrDim.Add(m_iNumXWells);
            arrDim.Add(m_iNumYWells);

            for (int ican = 1; ican < m_iNumColors; ican++)
            {
                if (thresholds.m_data[ican] == null)
                {
                    thresholds.m_data[ican] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(arrDim);
                    thresholds.m_data[ican].Init();
                }

                if (qualities.m_data[ican] == null)
                {
                    qualities.m_data[ican] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(arrDim);
                    qualities.m_data[ican].Init();
                }
            }
        }

        /// <summary>
        /// Seeds each assay column from the named algorithm's parameters by position, clamping to
        /// the last parameter. With 3 parameters and 5 assays, assays 3 and 4 both use parameter 2.
        /// Every color row receives the same values.
        /// </summary>
        private void Resize2DThresholdDataAndSetAlgorithmDefaults(C2DDouble ctThreshold, string algorithmName)
        {
            int algorithmIndex = GetAlgoirthmIndexFromName(algorithmName);

            if (algorithmIndex != -1)
            {
                CZenrevioAlgorithm alogorithm = m_fw.m_appDefinition.m_algList[algorithmIndex];
                int maxDetectorIndex = alogorithm.Parameters.Count - 1;
                int assayCount = m_chipRun.ChipAssaysIterator.NumberOfAssays;
                Initialize2DCtThreshold(ctThreshold, assayCount);

                // initialize threshold matrix values [Num of Colors, Assay Count] to the threshold based on color 
                for (int color = 1; color < m_iNumColors; ++color)
                {
                    for (int assayNum = 0; assayNum < assayCount; ++assayNum)
                    {
                        int detectorIndex = Math.Min(assayNum, maxDetectorIndex);
                        double displayThreshold = (double)alogorithm.Parameters[detectorIndex];
                        ctThreshold.m_data[color, assayNum] = displayThreshold;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces both Dim and the data with a fresh [m_iNumColors, numberOfAssays] array of
        /// zeros, discarding any previous contents.
        /// </summary>
        private void Initialize2DCtThreshold(C2DDouble ctThresholds, int numberOfAssays)
        {
            ctThresholds.Dim = new ArrayList();
            ctThresholds.Dim.Add(m_iNumColors);
            ctThresholds.Dim.Add(numberOfAssays);
            ctThresholds.m_data = new double[m_iNumColors, numberOfAssays];
            ctThresholds.m_data.Initialize();
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. The first match wins, and -1 is returned
        /// when none matches.
        /// </summary>
        public int GetAlgoirthmIndexFromName(string strAlgName)
        {
            int iAlgIndex = -1;
            for (int id = 0; id < m_fw.m_appDefinition.m_algList.Length; id++)
            {
                if (strAlgName == m_fw.m_appDefinition.m_algList[id].Name)
                {
                    iAlgIndex = id;
                    break;
                }
            }
            return iAlgIndex;
        }

        /// <summary>
        /// Delegates directly to the detector-wise distribution method with the same arguments.
        /// </summary>
        public eAnalysisERROR AutoCtThresholdDetectors(ArrayList pars, ArrayList input, ref ArrayList output)
         {
             return AutoCtThresholdDetectors_Distribution(pars, input, ref output);
         }
         #endregion

     }
}

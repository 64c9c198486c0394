/*
 * Turns per-chamber detection calls and Cq values into per-assay detection counts, per-well
 * reference names and delta-Cq results with an optional N0 calibration, indexed by dye channel
 * from 1 upward. Each public step takes input, pars and output ArrayLists, casts the entries it
 * needs by position, writes into per-channel slots of the output containers and returns an
 * eAnalysisERROR. Both delta-Cq entry points share DeltaCtCalculation, which checks that the run
 * has the right kind of reference, sets up or clears the output grids, and then computes values
 * before calls. The Sample entry can go on to CalculateN0, which averages each well's reference
 * chambers and caches the result per probe type, reagent and sample. When the needed reference is
 * missing, the affected outputs are set to null rather than filled.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.DataModel;
using DotNetMatrix;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Counts, per dye channel and per assay, how many chambers carry a true call in each of
        /// three boolean grids, and writes the tallies into the three per-channel count arrays of
        /// output.
        /// </summary>
        public eAnalysisERROR CallStatistics(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // The three input grids are indexed per channel and then by the chamber's x, y
            // position.
            C1D2DBool detectedCall = (C1D2DBool)input[0];             // all calls, 2D array for each dye
            C1D2DBool detectedCallByType = (C1D2DBool)input[1];       // target or reference
            C1D2DBool detectedPooledCallByType = (C1D2DBool)input[2]; // pooled target or pooled reference
     
            // Output entries must already hold C1D1DInt containers; only their per-channel slots
            // are replaced here.
            C1D1DInt detected = (C1D1DInt)output[0];
            C1D1DInt detectedByType = (C1D1DInt)output[1];
            C1D1DInt detectedPooledByType = (C1D1DInt)output[2];

            // Initialize detected information
            ArrayList alDetected = new ArrayList();
            // The single dimension is the assay count, so each channel gets one counter per assay,
            // and Init is called on it before any increment.
            int numAssays = ChipAssaysIterator.NumberOfAssays;
            alDetected.Add(numAssays);
            // Channel loops start at 1, so slot 0 of each output is not assigned here.
            for (int v = 1; v < m_iNumColors; v++ )
            {
                detected.m_data[v] = new C1DInt(alDetected);
                detected.m_data[v].Init();

                detectedByType.m_data[v] = new C1DInt(alDetected);
                detectedByType.m_data[v].Init();

                detectedPooledByType.m_data[v] = new C1DInt(alDetected);
                detectedPooledByType.m_data[v].Init();
            }
            
            ChipAssaysIterator assayIterator = this.m_chipRun.ChipAssaysIterator;
            ChipIteratorOrdering originalIteratorOrder = this.ChipAssaysIterator.Ordering;
            // The iterator ordering is switched to ByRows before the enumeration below.
            this.ChipAssaysIterator.Ordering = ChipIteratorOrdering.ByRows;

            for (int v = 1; v < m_iNumColors; v++)
            {
                // Both flags are reset for each channel. Once a by-type grid is found null for
                // this channel, its flag skips every later lookup instead of dereferencing null.
                bool bTargetDetected = true;
                bool bRefDetected = true;

                int assayCount = 0;
                // assayCount is the assay's position in the enumeration order and indexes each
                // count array; for example, the third assay enumerated adds to index 2.
                foreach (AssayChambersIterator chambersIterator in assayIterator)
                {
                    foreach (Point point in chambersIterator)
                    {
                        // detected
                        int x = point.X;
                        int y = point.Y;

                        // Each chamber of the assay is counted at most once per grid, so a count
                        // ranges from 0 to the assay's chamber count.
                        if (detectedCall.m_data[v].m_data[x, y])
                        {
                            detected.m_data[v].m_data[assayCount]++;
                        }

                        // detected by type
                        if (bTargetDetected)
                        {
                            // The null test sits inside the per-chamber loop, so it runs on the
                            // first chamber of the channel and turns the flag off before any
                            // access.
                            if (bTargetDetected && detectedCallByType.m_data[v] == null)
                            {
                                bTargetDetected = false;
                            }

                            if (bTargetDetected && detectedCallByType.m_data[v].m_data[x, y])
                            {
                                detectedByType.m_data[v].m_data[assayCount]++;
                            }
                        }

                        // detected by pooled type
                        if (bRefDetected)
                        {
                            if (bRefDetected && detectedPooledCallByType.m_data[v] == null)
                            {
                                bRefDetected = false;
                            }

                            // Same guard as the by-type grid, applied to the pooled grid.
                            if (bRefDetected && detectedPooledCallByType.m_data[v].m_data[x, y])
                            {
                                detectedPooledByType.m_data[v].m_data[assayCount]++;
                            }
                        }
                    }
                    assayCount++;
                }

                // A channel whose by-type grid was null ends with a null count slot instead of the
                // array allocated above.
                if (!bTargetDetected)
                {
                    detectedByType.m_data[v] = null;
                }

                if (!bRefDetected)
                {
                    detectedPooledByType.m_data[v] = null;
                }
            }

            return eAnalysisERROR.ERROR_NONE;
        }

        /// <summary>
        /// Copies the sample reference name of every well into the X-by-Y string grid in output[0].
        /// When the chip run has no sample reference, output[0] itself is replaced by null.
        /// </summary>
        public eAnalysisERROR FillSampleReferenceInfo(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // input list is empty

            if (!m_chipRun.SampleContainReference())
            {
                output[0] = null;
                return eAnalysisERROR.ERROR_NONE;
            }

            // output[0] must already hold a C2DString sized to the well grid.
            C2DString sampleReference = (C2DString)output[0];

            for (int x = 0; x < m_iNumXWells; x++)
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    sampleReference.m_data[x, y] = m_chipRun.GetSampleReferenceName(x, y);
                }
            }

            return eAnalysisERROR.ERROR_NONE;
        }
        /// <summary>
        /// Builds one X-by-Y grid of reagent reference names per dye channel in output[0],
        /// expanding "All" to the full list of references for the channel's probe type.
        /// </summary>
        public eAnalysisERROR FillReagentReferenceInfo(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // input list is empty

            C1D2DString reagentReference = (C1D2DString)output[0];
            // Only the probe type of dye 1 is checked. If it has no reagent reference, every
            // channel slot from 1 up is nulled and nothing else is written.
            if (!m_chipRun.ReagentContainReference(m_chipRun.GetProbeTypeNameFromDyeName(m_strDyeNames[1])))
            {
                for (int v = 1; v < m_iNumColors; v++)
                {
                    reagentReference.m_data[v] = null;
                }
                return eAnalysisERROR.ERROR_NONE;
            }

            ArrayList alDimensions = new ArrayList();
            alDimensions.Add(m_iNumXWells);
            alDimensions.Add(m_iNumYWells);

            // The joined list is computed once per channel so it is not rebuilt for every well.
            string[] allReferenceDetectorNames = new string[m_iNumColors];

            for (int v = 1; v < m_iNumColors; v++)
            {
                string probeTypeName = m_fw.ProbeTypeNames[v];
                allReferenceDetectorNames[v] = GetAllReferenceDetectorNames(probeTypeName);
            }

            for (int v = 1; v < m_iNumColors; v++)
            {
                // Existing grids are reused; only missing slots are allocated with the X-by-Y
                // dimensions.
                if (reagentReference.m_data[v] == null)
                {
                    reagentReference.m_data[v] = new C2DString(alDimensions);
                    reagentReference.m_data[v].Init();
                }

                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        string probeTypeName = m_fw.ProbeTypeNames[v];
                        string reagentReferenceName = m_chipRun.GetReagentReferenceName(x, y, probeTypeName);
                        // The literal "All" is replaced by the comma-joined list for the channel's
                        // probe type; for example, references R1 and R2 give "R1,R2". Any other
                        // name is stored unchanged.
                        if (reagentReferenceName == "All")
                        {
                            reagentReferenceName = allReferenceDetectorNames[v];
                        }
                        reagentReference.m_data[v].m_data[x, y] = reagentReferenceName;
                    }
                }
            }

            return eAnalysisERROR.ERROR_NONE;
        }

        /// <summary>
        /// Joins the reagent reference names for a probe type with commas and no spaces, in list
        /// order. An empty list gives an empty string.
        /// </summary>
        private string GetAllReferenceDetectorNames(string probeTypeName)
        {
            string allReferenceDetectorNames = string.Empty;
            List<string> allReferenceDetectorList = m_fw.m_chipRun.GetAllReagentReferences(probeTypeName) as List<string>;
            int i = 0;
            foreach (string referenceDetectorName in allReferenceDetectorList)
            {
                allReferenceDetectorNames += referenceDetectorName;
                // A comma is appended after every name except the last. With three names, the
                // comma is added when i is 0 and 1, giving two commas.
                if (i < (allReferenceDetectorList.Count - 1))
                {
                    allReferenceDetectorNames += ",";
                }
                ++i;
            }
            return allReferenceDetectorNames;
        }

        /// <summary>
        /// Runs the delta-Cq pass in Sample mode. Only when that pass returns ERROR_NONE and
        /// derivative curve fitting is in use does it follow with the N0 calibration over the same
        /// input and output lists.
        /// </summary>
        public eAnalysisERROR DeltaCtSampleCalculation(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            DeltaCtCalculateTypes deltaCtCalculationType = DeltaCtCalculateTypes.Sample;
            eAnalysisERROR analysisError = DeltaCtCalculation(input, output, deltaCtCalculationType);
            if (analysisError != eAnalysisERROR.ERROR_NONE)
            {
                return analysisError;
            }

            // ignore this step if DerivativeCurveFittingUsed is false.
            if (DerivativeCurveFittingUsed() == false) 
            {
                return analysisError;
            }
            
            // CalculateN0 reads the same input and output lists by position, with its own meaning
            // for each entry.
            return CalculateN0(input, pars, ref output);
        }

        /// <summary>
        /// For each channel and well, derives a calibrated N0 from the means of the well's sample
        /// references and writes it into output[7]. Wells with Cq 999, without reference locations,
        /// or without a usable calibrator get 0.
        /// </summary>
        private eAnalysisERROR CalculateN0(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C1D2DDouble Cq = (C1D2DDouble)input[0];                        // Cq
            C1D2DDouble E = (C1D2DDouble)input[1];                         // Baseline standardized E sequence (E = (Eff - 1)*100)
            C1D2DBool sampleUsed = (C1D2DBool)input[2];                   // s_baseline_curve_detected
            C1D2DByte ctManualCall = (C1D2DByte)input[3];                  // ucManualFilter

            C1D2DDouble McqUsed = null;
            // input[4] is optional; when it is absent, McqUsed stays null.
            if (input.Count > 4)
            {
                McqUsed = (C1D2DDouble)input[4];                           // s_baseline_curve_N0_mcq
            }

            C1D2DDouble N0 = (C1D2DDouble)output[0];                       // s_baseline_curve_N0_calib
            C1D2DDouble N0PassQC = (C1D2DDouble)output[1];                 // s_baseline_curve_N0_pass_qc
            C1D2DBool modelQC = (C1D2DBool)output[2];                      // s_baseline_model_qc_call
            C1D2DByte baselineManualCall = (C1D2DByte)output[3];           // ucManualFilter

            C1D2DDouble baselineN0MhalfCq = null;
            // output[7] is read only when output holds more than seven entries; otherwise
            // baselineN0MhalfCq stays null.
            if (output.Count > 4)
            {
                C1D2DString totalReferenceCount = (C1D2DString)output[4];
                C1D2DString passReferenceCount = (C1D2DString)output[5];
                C1D2DString usedReferenceCount = (C1D2DString)output[6];
                if (output.Count > 7)
                {
                    baselineN0MhalfCq = (C1D2DDouble)output[7];            // n0_mhalf_cq
                }
            }

            // Without sample references, the N0 slots are nulled and the method returns ERROR_NONE
            // without computing anything.
            if (!SetupN0OutputData(baselineN0MhalfCq))
            {
                return eAnalysisERROR.ERROR_NONE;
            }

            // Cache of calibrator results keyed by probe type, reagent and sample, so wells that
            // share all three compute their reference means once.
            Hashtable hashSampleCalibratorData = new Hashtable();

            ChamberFinder.SampleCalibratorData sampleCalibratorData = null;

            for (int color = 1; color < m_iNumColors; color++)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        // A well whose Cq is 999 gets 0 in both its N0 cell and its cell in E, and
                        // is skipped.
                        if (SetOutputDataForInvalidCq(color, x, y, Cq, E, baselineN0MhalfCq))
                        {
                            continue;
                        }
                        bool bIsCalcuationNeeded = true;

                        List<Tuple<Point, int>> references = new List<Tuple<Point, int>>();
                        bool bGetReferenceSampleLocations = GetReferenceLocations(color, x, y, ref references, DeltaCtCalculateTypes.Sample);
                        if (!bGetReferenceSampleLocations)
                        {
                            baselineN0MhalfCq.m_data[color].m_data[x, y] = 0;
                            continue;
                        }

                        // A cached entry is reused as it stands; its NaN fields, if any, decide
                        // the outcome in the check below.
                        string key = ComposeKeyForSampleCalibratorHastable(color, x, y);
                        sampleCalibratorData = (ChamberFinder.SampleCalibratorData)hashSampleCalibratorData[key];
                        if (sampleCalibratorData != null)
                        {
                            bIsCalcuationNeeded = true;
                        }
                        else
                        {
                            sampleCalibratorData = new ChamberFinder.SampleCalibratorData();

                            int n0 = 0;
                            // The first pass uses only references whose manual call passes bit 0.
                            // If none qualifies, n0 is still 0, so the second pass with
                            // usePassedReference false takes every reference whose Cq is not near
                            // 999.
                            bool usePassedReference = true;
                            bIsCalcuationNeeded = CalculateSampleCalibratorData(usePassedReference, ref n0, color, x, y, references, Cq,
                                                                                    McqUsed, E, ctManualCall, sampleCalibratorData);
                            if (!bIsCalcuationNeeded) //if we don't have enough discretion information, we reset to use all references to calculate N0.
                            {
                                usePassedReference = false;
                                bIsCalcuationNeeded = CalculateSampleCalibratorData(usePassedReference, ref n0, color, x, y, references, Cq,
                                                                                    McqUsed, E, ctManualCall, sampleCalibratorData);
                            }

                            // The result is cached even when both passes fail, so later wells with
                            // the same key get NaN means, and therefore a 0 result, without
                            // recomputing.
                            if (!hashSampleCalibratorData.ContainsKey(key))
                            {
                                hashSampleCalibratorData.Add(key, sampleCalibratorData);
                            }
                        }

                        // All three means must be numbers and the well's own Cq must not be 999;
                        // any failure writes 0.
                        if (bIsCalcuationNeeded && sampleCalibratorData != null && !Double.IsNaN(sampleCalibratorData.MeanCq) &&
                            !Double.IsNaN(sampleCalibratorData.MeanE) && !Double.IsNaN(sampleCalibratorData.CalibratorFactor) && Cq.m_data[color].m_data[x, y] != 999)
                        {
                            double cq = Cq.m_data[color].m_data[x, y];
                            double calibratorFactor = sampleCalibratorData.CalibratorFactor;
                            double meanE = sampleCalibratorData.MeanE;
                            double meanCq = sampleCalibratorData.MeanCq;
                            // N0 = CalibratorFactor * (1 + MeanE)^(MeanCq - cq). For example,
                            // factor 2, MeanE 1, MeanCq 20 and cq 22 give 2 * 2^-2 = 0.5, so a Cq
                            // later than the reference mean lowers N0.
                            baselineN0MhalfCq.m_data[color].m_data[x, y] = calibratorFactor * Math.Pow(1 + meanE, meanCq - cq);
                        }
                        else
                        {
                            baselineN0MhalfCq.m_data[color].m_data[x, y] = 0;
                        }
                    }
                }
            }

            return eAnalysisERROR.ERROR_NONE;
        }

        /// <summary>
        /// Returns false and nulls any existing per-channel N0 slots when the chip run has no
        /// sample reference. Otherwise it allocates missing X-by-Y grids for channels 1 and up and
        /// returns true.
        /// </summary>
        private bool SetupN0OutputData(C1D2DDouble N0)
        {
            if (!m_chipRun.SampleContainReference())
            {
                for (int c = 1; c < m_iNumColors; c++)
                {
                    if (N0 != null && N0.m_data != null)
                    {
                        N0.m_data[c] = null;
                    }
                }
                return false;
            }

            ArrayList alDimensions = new ArrayList();
            alDimensions.Add(m_iNumXWells);
            alDimensions.Add(m_iNumYWells);

            for (int v = 1; v < m_iNumColors; v++)
            {
                // On this path N0 is dereferenced without the null check used above, so it must be
                // non-null.
                if (N0.m_data[v] == null)
                {
                    N0.m_data[v] = new C2DDouble(alDimensions);
                    N0.m_data[v].Init();
                }
            }

            return true;
        }

        /// <summary>
        /// When the Cq at (color, x, y) equals 999, writes 0 into both given grids at that cell and
        /// returns true; otherwise it leaves them unchanged and returns false.
        /// </summary>
        private bool SetOutputDataForInvalidCq(int color, int x, int y, C1D2DDouble cq, C1D2DDouble cqQuality, C1D2DDouble N0)
        {
            bool bIsInvalidCq = false;
            if (cq.m_data[color].m_data[x, y] == 999)
            {
                N0.m_data[color].m_data[x, y] = 0;
                cqQuality.m_data[color].m_data[x, y] = 0;
                bIsInvalidCq = true;
            }
            return bIsInvalidCq;
        }

        /// <summary>
        /// Averages, over the qualifying references, the cq value, the E value and the sample
        /// relative concentration reported by the chip run, and stores them as MeanCq, MeanE and
        /// CalibratorFactor. When no reference qualifies, it stores NaN in all three and returns
        /// false.
        /// </summary>
        private bool CalculateSampleCalibratorData(bool usePassedReference, ref int n0, int color, int x, int y, List<Tuple<Point, int>> references, C1D2DDouble cq,
                                                    C1D2DDouble E, C1D2DDouble cqQuality, C1D2DByte ctManualCall, ChamberFinder.SampleCalibratorData sampleCalibratorData)
        {
            bool bIsCalculationNeeded = true;

            int referenceIndex = 0;
            double averageCq = 0;
            double averageE = 0;
            double averageSampleRelativeConc = 0;
            foreach (Tuple<Point, int> t in references)
            {
                Point point = t.Item1;
                int well = t.Item2;

                int referenceX = point.X;
                int referenceY = point.Y;
                // A reference counts only when its Cq is not approximately 999.
                bool bMcqNumberValid = !ApproximatelyEqual(cq.m_data[color].m_data[referenceX, referenceY], 999);
                // Bit 0 of the manual call byte is the pass flag; for example, 3 passes and 2 does
                // not.
                bool itemPassFilter = (ctManualCall.m_data[color].m_data[referenceX, referenceY] & 1) != 0;
                bool itemUsed = false;
                if (itemPassFilter && bMcqNumberValid)
                {
                    // n0 counts passing references only in the first pass. It is returned through
                    // ref, which is how the second pass sees whether the first found any.
                    if (usePassedReference)
                    {
                        ++n0;
                    }
                    itemUsed = true;
                }
                else if (!itemPassFilter && bMcqNumberValid)
                {
                    if (!usePassedReference) //we are having no references pass any filter, we will try to use any reference instead
                    {
                        // In the fallback pass n0 is 0 and is never incremented, so every valid
                        // non-passing reference is included alongside passing ones.
                        if (n0 == 0)
                        {
                            itemUsed = true;
                        }
                    }
                }

                if (itemUsed)
                {
                    averageCq += cq.m_data[color].m_data[referenceX, referenceY];
                    averageE += E.m_data[color].m_data[referenceX, referenceY];
                    averageSampleRelativeConc += m_chipRun.GetSampleRelativeConc(referenceX, referenceY);
                    ++referenceIndex;
                }
            }

            if (referenceIndex > 0)
            {
                // For example, two used references with Cq 20 and 22 give MeanCq 21.
                sampleCalibratorData.MeanCq = averageCq / referenceIndex;
                sampleCalibratorData.MeanE = averageE / referenceIndex;
                sampleCalibratorData.CalibratorFactor = averageSampleRelativeConc / referenceIndex;
            }
            else
            {
                sampleCalibratorData.MeanCq = sampleCalibratorData.MeanE = sampleCalibratorData.CalibratorFactor = Double.NaN;
                bIsCalculationNeeded = false;
            }

            return bIsCalculationNeeded;
        }
        /// <summary>
        /// Builds the cache key from the channel's probe type name and the well's reagent and
        /// sample names, joined by "$:$". A null or empty name becomes empty; for example, probe P,
        /// reagent R and no sample give "P$:$R$:$".
        /// </summary>
        private string ComposeKeyForSampleCalibratorHastable(int color, int x, int y)
        {
            string probeTypeName = m_fw.ProbeTypeNames[color];
            string sampleName = m_chipRun.GetSampleName(x, y);
            if (String.IsNullOrEmpty(sampleName))
            {
                sampleName = String.Empty;
            }
            string reagentName = m_chipRun.GetReagentName(x, y, probeTypeName);
            if (String.IsNullOrEmpty(reagentName))
            {
                reagentName = String.Empty;
            }

            string key = probeTypeName + "$:$" + reagentName + "$:$" + sampleName;
            return key;
        }

        /// <summary>
        /// Runs the delta-Cq pass in Reagent mode, with no N0 step.
        /// </summary>
        public eAnalysisERROR DeltaCtReagentCalculation(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            DeltaCtCalculateTypes deltaCtCalculationType = DeltaCtCalculateTypes.Reagent;
            return DeltaCtCalculation(input, output, deltaCtCalculationType);
        }

        /// <summary>
        /// Shared body of both delta-Cq entry points. It reads Cq, Cq quality, quality call and
        /// manual mask from input[0] to input[3], prepares the per-channel output grids, and fills
        /// delta-Cq and quality values before deriving the calls from them.
        /// </summary>
        private eAnalysisERROR DeltaCtCalculation(ArrayList input, ArrayList output, DeltaCtCalculateTypes deltaCtCalculationType)
        {
            C1D2DDouble ct = (C1D2DDouble)input[0];                           // Cq
            C1D2DDouble ctQuality = (C1D2DDouble)input[1];                    // Cq Quality
            C1D2DBool ctQualityCall = (C1D2DBool)input[2];                    // Cq Quality call
            C1D2DByte ctManualCall = (C1D2DByte)input[3];                     // ucManulMask

            C1D2DDouble dCt = (C1D2DDouble)output[0];                         // _deltaCt
            C1D2DDouble dCtQuality = (C1D2DDouble)output[1];                  // _deltaCtQuality
            C1D2DBool dCtQualityCall = (C1D2DBool)output[2];                  // _deltaCtQualityCall
            C1D2DByte dCtManualCall = (C1D2DByte)output[3];                   // _deltaCtManualCall         

            C1D2DString dCtTotalReferenceCount = null;                // dct_reference_total_num
            C1D2DString dCtPassReferenceCount = null;                // dct_reference_used_num
            C1D2DString dCtUsedReferenceCount = null;                // dct_reference_passed_num

            // The three reference-count grids are optional and stay null when output holds only
            // four entries; the clear and initialize helpers skip them when null.
            if (output.Count > 4)
            {
                dCtTotalReferenceCount = (C1D2DString)output[4];      // dct_reference_total_num
                dCtPassReferenceCount = (C1D2DString)output[5];       // dct_reference_used_num
                dCtUsedReferenceCount = (C1D2DString)output[6];       // dct_reference_passed_num
            }

            // When the mode has no reference to compare against, the outputs are nulled and
            // ERROR_NONE is still returned, so the return code alone does not show whether
            // anything was computed.
            if (!SetupDeltaCtOutpuData(dCt, dCtQuality, dCtQualityCall, dCtManualCall, deltaCtCalculationType, dCtTotalReferenceCount, dCtPassReferenceCount, dCtUsedReferenceCount))
            {
                return eAnalysisERROR.ERROR_NONE;
            }

            // Reference index tables on the chip run are initialized before the delta-Cq step that
            // follows.
            m_chipRun.InitReferenceImageIndexHashTables();

            //Calcuate DeltaCt and quality score for both curves
            CalculateDeltaCtAndQualityScore(ct, ctQuality, ctManualCall, dCt, dCtQuality, deltaCtCalculationType, dCtTotalReferenceCount, dCtPassReferenceCount, dCtUsedReferenceCount);
            // Runs after the delta-Cq step because it takes dCt and dCtQuality as filled there.
            CalculateAutoAndManualDeltaCtCalls(ct, ctManualCall, dCt, dCtQuality, dCtQualityCall, dCtManualCall, deltaCtCalculationType);
            return eAnalysisERROR.ERROR_NONE;
        }
        /// <summary>
        /// Decides by mode whether delta-Cq can be computed: Sample mode needs a sample reference
        /// and Reagent mode needs a reference detector. If not, it clears the outputs and returns
        /// false; otherwise it allocates missing grids and returns true.
        /// </summary>
        private bool SetupDeltaCtOutpuData(C1D2DDouble dCt, C1D2DDouble dCtQuality, C1D2DBool dCtQualityCall, C1D2DByte dCtManualCall, DeltaCtCalculateTypes deltaCtCalculationType,
                                            C1D2DString dCtTotalReferenceCount, C1D2DString dCtPassReferenceCount, C1D2DString dCtUsedReferenceCount)
        {
            if ((deltaCtCalculationType == DeltaCtCalculateTypes.Sample && !m_chipRun.SampleContainReference()) ||
                (deltaCtCalculationType == DeltaCtCalculateTypes.Reagent && !HasReferenceDetector()))
            {
                ClearDeltaCtOutputData(dCt, dCtQuality, dCtQualityCall, dCtManualCall, dCtTotalReferenceCount, dCtPassReferenceCount, dCtUsedReferenceCount);
                return false;
            }

            InitializeDeltaCtOutputData(dCt, dCtQuality, dCtQualityCall, dCtManualCall, dCtTotalReferenceCount, dCtPassReferenceCount, dCtUsedReferenceCount);
            return true;
        }

        /// <summary>
        /// For CNV runs, more than two probe type names means a reference detector is present; with
        /// exactly two, the answer depends on whether probe type 1 has a reagent reference; with
        /// fewer, it is false. Every other application checks probe type 1 alone.
        /// </summary>
        private bool HasReferenceDetector()
        {
            bool hasReferenceDetector = false;

            if (m_fw.m_chipRun.ApplicationType == VelnoRiaApplications.CNV)
            {
                //		If m_prDyeNames.GetSize() > 2 then obiously CNV dose have reference detector or all dye detectors are reference detectors
                //		else we have only one dye detector, if it is reference detector, then we only have one reference detector here
                //		If it is sample dye detector, then CNV has no reference detector
                if (m_fw.ProbeTypeNames.Length > 2)
                {
                    hasReferenceDetector = true;
                }
                else if (m_fw.ProbeTypeNames.Length == 2 && m_chipRun.ReagentContainReference(m_fw.ProbeTypeNames[1]))
                {
                    hasReferenceDetector = true;
                }
            }
            else
            {
                hasReferenceDetector = m_chipRun.ReagentContainReference(m_fw.ProbeTypeNames[1]);
            }

            return hasReferenceDetector;
        }
        /// <summary>
        /// Sets channels 1 and up of every given output to null. Each container is skipped if it or
        /// its data array is null, so the optional count grids may be passed as null.
        /// </summary>
        private void ClearDeltaCtOutputData(C1D2DDouble dCt, C1D2DDouble dCtQuality, C1D2DBool dCtQualityCall, C1D2DByte dCtManualCall,
                                                C1D2DString dCtTotalReferenceCount, C1D2DString dCtPassReferenceCount, C1D2DString dCtUsedReferenceCount)
        {
            for (int color = 1; color < m_iNumColors; ++color)
            {
                if (dCt != null && dCt.m_data != null)
                {
                    dCt.m_data[color] = null;
                }
                if (dCtQuality != null && dCtQuality.m_data != null)
                {
                    dCtQuality.m_data[color] = null;
                }
                if (dCtQualityCall != null && dCtQualityCall.m_data != null)
                {
                    dCtQualityCall.m_data[color] = null;
                }
                if (dCtManualCall != null && dCtManualCall.m_data != null)
                {
                    dCtManualCall.m_data[color] = null;
                }
                if (dCtTotalReferenceCount != null && dCtTotalReferenceCount.m_data != null)
                {
                    dCtTotalReferenceCount.m_data[color] = null;
                }
                if (dCtPassReferenceCount != null && dCtPassReferenceCount.m_data != null)
                {
                    dCtPassReferenceCount.m_data[color] = null;
                }
                if (dCtUsedReferenceCount != null && dCtUsedReferenceCount.m_data != null)
                {
                    dCtUsedReferenceCount.m_data[color] = null;
                }
            }
        }
        /// <summary>
        /// Allocates an X-by-Y grid for each channel slot that is still null, leaving existing
        /// grids in place. The four main outputs must be non-null, while the three count containers
        /// are skipped when null.
        /// </summary>
        private void InitializeDeltaCtOutputData(C1D2DDouble dCt, C1D2DDouble dCtQuality, C1D2DBool dCtQualityCall, C1D2DByte dCtManualCall, C1D2DString dCtTotalReferenceCount, C1D2DString dCtPassReferenceCount,
                                                    C1D2DString dCtUsedReferenceCount)
        {
            ArrayList alDimensions = new ArrayList();
            alDimensions.Add(m_iNumXWells);
            alDimensions.Add(m_iNumYWells);

            for (int color = 1; color < m_iNumColors; ++color)
            {
                if (dCt.m_data[color] == null)
                {
                    dCt.m_data[color] = new C2DDouble(alDimensions);
                    dCt.m_data[color].Init();
                }

                if (dCtQuality.m_data[color] == null)
                {
                    dCtQuality.m_data[color] = new C2DDouble(alDimensions);
                    dCtQuality.m_data[color].Init();
                }

                if (dCtQualityCall.m_data[color] == null)
                {
                    dCtQualityCall.m_data[color] = new C2DBool(alDimensions);
                    dCtQualityCall.m_data[color].Init();
                }

                if (dCtManualCall.m_data[color] == null)
                {
                    dCtManualCall.m_data[color] = new C2DByte(alDimensions);
                    dCtManualCall.m_data[color].Init();
                }

                if (dCtTotalReferenceCount != null && dCtTotalReferenceCount.m_data[color] == null)
                {
                    dCtTotalReferenceCount.m_data[color] = new C2DString(alDimensions);
                    dCtTotalReferenceCount.m_data[color].Init();
                }
                if (dCtPassReferenceCount != null && dCtPassReferenceCount.m_data[color] == null)
                {
                    dCtPassReferenceCount.m_data[color] = new C2DString(alDimensions);
                    dCtPassReferenceCount.m_data[color].Init();
                }
                if (dCtUsedReferenceCount != null && dCtUsedReferenceCount.m_data[color] == null)
                {
                    dCtUsedReferenceCount.m_data[color] = new C2DString(alDimensions);
                    dCtUsedReferenceCount.m_data[color].Init();
                }
            }
        }

        /// <summary>
        /// Picks the delta-Cq routine by application type. Gene Expression, and CNV with
        /// m_iNumColors equal to 2, use the RT routine with the count grids; CNV with any other
        /// value uses the reference-channel routine without them. Any other application type
        /// computes nothing here, leaving the grids as initialized.
        /// </summary>
        private void CalculateDeltaCtAndQualityScore(C1D2DDouble ct, C1D2DDouble ctQuality, C1D2DByte ctManualCall,
                                                        C1D2DDouble dCt, C1D2DDouble dCtQualityCall,
                                                        DeltaCtCalculateTypes deltaCtCalculationType,
                                                        C1D2DString dCtTotalReferenceCount, C1D2DString dCtPassReferenceCount,
                                                        C1D2DString dCtUsedReferenceCount)
        {
            if (m_chipRun.ApplicationType == VelnoRiaApplications.GeneExpression)
            {

                CalculateDeltaCtAndQualityScoreForRT(ct, ctQuality, ctManualCall, dCt, dCtQualityCall,
                                                        deltaCtCalculationType, dCtTotalReferenceCount, dCtPassReferenceCount, dCtUsedReferenceCount);
            }
            else if (m_chipRun.ApplicationType == VelnoRiaApplications.CNV)
            {
                // An m_iNumColors of 2 means a single dye channel, at index 1, since channel loops
                // start at 1.
                if (m_iNumColors == 2)
                {// single reference detection, ususally happended in polaris support non-human organisms
                    CalculateDeltaCtAndQualityScoreForRT(ct, ctQuality, ctManualCall, dCt, dCtQualityCall,
                                                            deltaCtCalculationType, dCtTotalReferenceCount, dCtPassReferenceCount, dCtUsedReferenceCount);
                }
                else
                {
                    CalculateDeltaCtAndQualityScoreForCNVReferenceChannel(ct, ctQuality, ctManualCall, dCt, dCtQualityCall,
                                                                            deltaCtCalculationType);
                }
            }
        }
    }
}

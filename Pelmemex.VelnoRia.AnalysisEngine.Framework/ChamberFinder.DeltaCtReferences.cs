/*
 * Computes delta-Ct values, delta-Ct quality scores and the manual-call flags derived from them
 * for every well of each detector channel from index 1 up, by subtracting a mean reference Ct from
 * each well's Ct. For RT runs, a well's references come from GetReferenceLocations and are split
 * into detector groups, and the reference Ct is the mean of the per-group means. Passed references
 * are tried first, and all valid-Ct references are the fallback. The CNV path instead computes the
 * target channel's delta-Ct from the reference channel's Cts at the same locations.
 * CalculateAutoAndManualDeltaCtCalls then turns the delta-Ct results into quality calls and
 * manual-call bits, and FillSampleDetectorPairKeys rebuilds the chamber grouping for CNV
 * per-reaction runs and flags when manual calls need resetting.
 */
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework {
    public partial class ChamberFinder {

        /// <summary>
        /// This function calculates delta-ct and delta-ct quality score where the Ct value could be 999 
        /// </summary>
        private void CalculateDeltaCtAndQualityScoreForRT(C1D2DDouble ct, C1D2DDouble ctQuality, C1D2DByte ctManualCall, C1D2DDouble dCt, C1D2DDouble dCtQuality, DeltaCtCalculateTypes deltaCtCalculationType, C1D2DString dCtTotalReferenceCount, C1D2DString dCtPassReferenceCount, C1D2DString dCtUsedReferenceCount) {

            // Cache local to one call, keyed by calculation type, detector, reagent and target.
            // Wells that share a key reuse the first computed reference means and count strings
            // instead of walking their references again.
            Hashtable referenceMeanCtHashtable = new Hashtable();

            // Channel index 0 is skipped; only channels 1 through m_iNumColors - 1 get delta-Ct
            // outputs.
            for (int color = 1; color < m_iNumColors; color++) {
                for (int x = 0; x < m_iNumXWells; x++) {
                    for (int y = 0; y < m_iNumYWells; y++) {
                        // For a Ct of exactly 999 this already writes 999 and 0 to the outputs, so
                        // the invalid branch below only has to fill the count strings.
                        bool invalidCt = SetOutputDataForInvalidCt(color, x, y, ct, dCt, dCtQuality);

                        List<Tuple<Point, int>> references = new List<Tuple<Point, int>>();
                        // A fresh list is built per well because GetReferenceLocations appends to
                        // the list it is given.
                        bool referenceLocationFound = GetReferenceLocations(color, x, y, ref references, deltaCtCalculationType);

                        // Without references, the well's delta-Ct is 999 with quality 0 and its
                        // count strings are blanked; later branches test referenceLocationFound
                        // and do nothing more for it.
                        if (!referenceLocationFound) {
                            dCt.m_data[color].m_data[x, y] = 999;
                            dCtQuality.m_data[color].m_data[x, y] = 0;
                            if (dCtTotalReferenceCount != null && dCtTotalReferenceCount.m_data[color] != null && dCtTotalReferenceCount.m_data[color].m_data != null) {
                                dCtTotalReferenceCount.m_data[color].m_data[x, y] = string.Empty;
                            }
                            if (dCtPassReferenceCount != null && dCtPassReferenceCount.m_data != null && dCtPassReferenceCount.m_data[color].m_data != null) {
                                dCtPassReferenceCount.m_data[color].m_data[x, y] = string.Empty;
                            }
                            if (dCtUsedReferenceCount != null && dCtUsedReferenceCount.m_data != null && dCtUsedReferenceCount.m_data[color].m_data != null) {
                                dCtUsedReferenceCount.m_data[color].m_data[x, y] = string.Empty;
                            }
                        }
                        double meanOfAllMeanReferenceCtValues, meanOfAllMeanReferenceCtQualities;

                        // An invalid Ct gets no delta-Ct, but the reference count strings are
                        // still filled so the display shows how many references exist and pass.
                        if (invalidCt) {
                            if (referenceLocationFound) {
                                if (dCtTotalReferenceCount != null && dCtTotalReferenceCount.m_data[color] != null && dCtTotalReferenceCount.m_data[color].m_data != null) {
                                    string totalCountString = GetTotalCountStringPerDetector(references);
                                    dCtTotalReferenceCount.m_data[color].m_data[x, y] = totalCountString;
                                }
                                bool usePassedReferences = true;
                                // The first attempt counts only references whose Pass bit is set
                                // and writes into the pass count. If it reports failure, a second
                                // attempt writes all valid-Ct references into the used count.
                                referenceLocationFound = CalculateInvalidCtReferenceCountForRT(usePassedReferences, color, x, y, references, ct, ctManualCall, dCtPassReferenceCount);

                                if (referenceLocationFound == false) {
                                    usePassedReferences = false;
                                    referenceLocationFound = CalculateInvalidCtReferenceCountForRT(usePassedReferences, color, x, y, references, ct, ctManualCall, dCtUsedReferenceCount);

                                } else {
                                    // When passed references were sufficient, the used count is
                                    // the same set, so the pass string is copied across.
                                    if (dCtUsedReferenceCount != null && dCtPassReferenceCount != null && dCtUsedReferenceCount.m_data != null && dCtPassReferenceCount.m_data != null && dCtUsedReferenceCount.m_data[color].m_data != null && dCtPassReferenceCount.m_data[color].m_data != null) {
                                        dCtUsedReferenceCount.m_data[color].m_data[x, y] = dCtPassReferenceCount.m_data[color].m_data[x, y];
                                    }
                                }
                            }
                        } else {
                            // Reset per well so a cache hit or a fresh calculation starts from
                            // zero.
                            meanOfAllMeanReferenceCtValues = 0d;
                            meanOfAllMeanReferenceCtQualities = 0d;
                            if (referenceLocationFound) {
                                if (dCtTotalReferenceCount != null && dCtTotalReferenceCount.m_data[color] != null && dCtTotalReferenceCount.m_data[color].m_data != null) {
                                    string totalCountString = GetTotalCountStringPerDetector(references);
                                    dCtTotalReferenceCount.m_data[color].m_data[x, y] = totalCountString;
                                }

                                bool usePassedReferences = true;

                                // Detector, reagent and target names form the cache key; null or
                                // empty names become empty strings so the key stays well formed.
                                string detectorName = m_fw.ProbeTypeNames[color];
                                string targetName = m_chipRun.GetSampleName(x, y);
                                if (string.IsNullOrEmpty(targetName)) {
                                    targetName = String.Empty;
                                }
                                string reagentName = m_chipRun.GetReagentName(x, y, detectorName);
                                if (string.IsNullOrEmpty(reagentName)) {
                                    reagentName = string.Empty;
                                }

                                // "DeltaCT Type : Detector : Reagent : Target"
                                string hashTableKey = deltaCtCalculationType.ToString() + "$:$" + detectorName + "$:$" + reagentName + "$:$" + targetName;
                                // A null result means no earlier well with the same key has
                                // produced reference means yet.
                                ReferenceMeanCt refMeanCt = (ReferenceMeanCt) referenceMeanCtHashtable[hashTableKey];

                                if (refMeanCt != null) {
                                    // A cache hit copies the stored means and count strings and
                                    // counts as found without recomputing.
                                    SetFromReferenceMeanCtHashtable(refMeanCt, color, x, y, ref meanOfAllMeanReferenceCtValues, ref meanOfAllMeanReferenceCtQualities, dCtPassReferenceCount, dCtUsedReferenceCount);
                                    referenceLocationFound = true;

                                } else {
                                    // Group count is the last reference's group index plus one, so
                                    // references are expected to end with the highest group. N0
                                    // collects passed-reference counts per group on the first call
                                    // and is reused unchanged by the fallback call.
                                    int max = references[references.Count - 1].Item2 + 1;
                                    int[] N0 = new int[max];
                                    N0.Initialize();

                                    // Passed-only attempt: succeeds only if every detector group
                                    // has at least one reference with the Pass bit set and a Ct
                                    // other than 999.
                                    referenceLocationFound = CalculateReferenceDeltaCtAndQualityScoresForRT(usePassedReferences, color, x, y, references, ct, ctQuality, ctManualCall, N0, max, ref meanOfAllMeanReferenceCtValues, ref meanOfAllMeanReferenceCtQualities, dCtPassReferenceCount);

                                    if (referenceLocationFound) {
                                        if (dCtUsedReferenceCount != null && dCtPassReferenceCount != null && dCtUsedReferenceCount.m_data != null && dCtPassReferenceCount.m_data != null && dCtUsedReferenceCount.m_data[color].m_data != null && dCtPassReferenceCount.m_data[color].m_data != null) {
                                            dCtUsedReferenceCount.m_data[color].m_data[x, y] = dCtPassReferenceCount.m_data[color].m_data[x, y];
                                        }
                                        // Hashtable.Add throws on a duplicate key, so the entry is
                                        // stored only when absent.
                                        if (!referenceMeanCtHashtable.ContainsKey(hashTableKey)) {
                                            AddToReferenceMeanCtHashtable(referenceMeanCtHashtable, hashTableKey, color, x, y, meanOfAllMeanReferenceCtValues, meanOfAllMeanReferenceCtQualities, dCtPassReferenceCount, dCtUsedReferenceCount);
                                        }
                                    } else {
                                        // Fallback: means are reset and the same N0 is passed in,
                                        // so groups that had passed references keep using only
                                        // those, while groups with none take every valid-Ct
                                        // reference.
                                        usePassedReferences = false;
                                        meanOfAllMeanReferenceCtValues = 0;
                                        meanOfAllMeanReferenceCtQualities = 0;
                                        referenceLocationFound = CalculateReferenceDeltaCtAndQualityScoresForRT(usePassedReferences, color, x, y, references, ct, ctQuality, ctManualCall, N0, max, ref meanOfAllMeanReferenceCtValues, ref meanOfAllMeanReferenceCtQualities, dCtUsedReferenceCount);
                                        // Only a successful result is cached; a failed key is
                                        // retried for the next well that shares it.
                                        if (referenceLocationFound && !referenceMeanCtHashtable.ContainsKey(hashTableKey)) {
                                            AddToReferenceMeanCtHashtable(referenceMeanCtHashtable, hashTableKey, color, x, y, meanOfAllMeanReferenceCtValues, meanOfAllMeanReferenceCtQualities, dCtPassReferenceCount, dCtUsedReferenceCount);
                                        }
                                    }
                                }
                            }

                            if (referenceLocationFound) {
                                // Delta-Ct is this well's Ct minus the reference mean, and its
                                // quality is capped by the well's own quality.
                                CalculatedCtValueAndQuality(color, x, y, meanOfAllMeanReferenceCtValues, meanOfAllMeanReferenceCtQualities, ct, ctQuality, ctManualCall, dCt, dCtQuality);
                            } else {
                                dCt.m_data[color].m_data[x, y] = 999;
                                dCtQuality.m_data[color].m_data[x, y] = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a cached result into the ref outputs and writes the cached pass and used count
        /// strings for this well when those arrays exist.
        /// </summary>
        private void SetFromReferenceMeanCtHashtable(ReferenceMeanCt referenceMeanCt, int color, int x, int y, ref double meanOfAllMeanReferenceCtValues, ref double meanOfAllMeanReferenceCtQualities, C1D2DString dCtPassReferenceCount, C1D2DString dCtUsedReferenceCount) {
            meanOfAllMeanReferenceCtValues = referenceMeanCt.MeanOfAllMeanCtValues;
            meanOfAllMeanReferenceCtQualities = referenceMeanCt.MeanOfAllMeanCtQualities;
            if (dCtPassReferenceCount != null && dCtPassReferenceCount.m_data[color] != null && dCtPassReferenceCount.m_data[color].m_data != null) {
                dCtPassReferenceCount.m_data[color].m_data[x, y] = referenceMeanCt.PassCount;
            }
            if (dCtUsedReferenceCount != null && dCtUsedReferenceCount.m_data[color] != null && dCtUsedReferenceCount.m_data[color].m_data != null) {
                dCtUsedReferenceCount.m_data[color].m_data[x, y] = referenceMeanCt.UsedCount;
            }
        }

        /// <summary>
        /// Snapshots the means together with the pass and used strings just written for this well,
        /// so later wells with the same key receive identical outputs. A missing count array is
        /// stored as an empty string.
        /// </summary>
        private void AddToReferenceMeanCtHashtable(Hashtable referenceMeanHashtable, string key, int color, int x, int y, double meanOfAllMeanReferenceCtValues, double meanOfAllMeanReferenceCtQualities, C1D2DString dCtPassReferenceCount, C1D2DString dCtUsedReferenceCount) {
            ReferenceMeanCt referenceMeanCt = new ReferenceMeanCt() {
                MeanOfAllMeanCtValues = meanOfAllMeanReferenceCtValues,
                MeanOfAllMeanCtQualities = meanOfAllMeanReferenceCtQualities,
                PassCount = (dCtPassReferenceCount != null && dCtPassReferenceCount.m_data[color] != null && dCtPassReferenceCount.m_data[color].m_data != null) ? dCtPassReferenceCount.m_data[color].m_data[x, y] : string.Empty,
                UsedCount = (dCtUsedReferenceCount != null && dCtUsedReferenceCount.m_data[color] != null && dCtUsedReferenceCount.m_data[color].m_data != null) ? dCtUsedReferenceCount.m_data[color].m_data[x, y] : string.Empty
            };
            referenceMeanHashtable.Add(key, referenceMeanCt);
        }
        /// <summary>
        /// Get the Reference Ct Values count string formated per probe type.
        /// </summary>
        /// <param name="references"></param>
        /// <returns>return formated string</returns>
        private string GetTotalCountStringPerDetector(List<Tuple<Point, int>> references) {
            // Builds a comma-separated count of references per detector group. For example, groups
            // [0, 0, 1, 2] give a group count of 3 and counts 2, 1, 1, so the result is "2, 1, 1";
            // a group with no references shows 0.
            string formatedString = string.Empty;
            // Runtime channel group mapping and Refrence detector max may not be same 
            // Hence detectors group count should be based on runtime channel group mapping.
            int detectorCount = references[references.Count - 1].Item2 + 1;
            int[] detectorwisecount = new int[detectorCount];
            foreach (Tuple<Point, int> item in references) {
                int currentDetectorGroup = item.Item2;
                // Group indexes must lie below the last reference's index plus one, or this
                // indexing goes out of range.
                detectorwisecount[currentDetectorGroup]++;
            }

            for (int detectoridx = 0; detectoridx < detectorCount; detectoridx++) {
                if (detectoridx > 0) {
                    formatedString += ", ";
                }
                formatedString += detectorwisecount[detectoridx].ToString();
            }
            return formatedString;
        }

        /// <summary>
        /// This function sets the Invalid ct output values(Ct,DeltaCt,DeltaCtQuality) 
        /// </summary>
        /// <param name="color"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="ct"></param>
        /// <param name="dCt"></param>
        /// <param name="dCtQuality"></param>
        /// <returns>returns true if its invalid ct value (999.0)</returns>
        private bool SetOutputDataForInvalidCt(int color, int x, int y, C1D2DDouble ct, C1D2DDouble dCt, C1D2DDouble dCtQuality) {
            // Uses an exact comparison with 999 as the invalid-Ct marker. It writes the invalid
            // outputs only in that case and leaves the outputs untouched otherwise.
            bool isInvalidCt= false;
            if (ct.m_data[color].m_data[x, y] == 999) {
                dCt.m_data[color].m_data[x, y] = 999;
                dCtQuality.m_data[color].m_data[x, y] = 0;
                isInvalidCt = true;
            }
            return isInvalidCt;
        }
        /// <summary>
        /// This function sets the reference details for the current delta Ct and delta Ct Quality calculation.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="references"></param>
        /// <returns>True if there are reference details for the current dCt calculation</returns>
        private bool GetReferenceLocations(int color, int x, int y, ref List<Tuple<Point, int>> references, DeltaCtCalculateTypes deltaCtCalculationType) {
            // The detector name is looked up by channel index and selects which references the
            // chip run returns.
            string currentDetectorName = m_fw.ProbeTypeNames[color];

            // Target-type references are active sample references, all placed in detector group 0,
            // so the later per-group logic sees a single group.
            if (deltaCtCalculationType == DeltaCtCalculateTypes.Target) {
                bool useActiveStatus = true;
                List<Point> referenceSamples = new List<Point>();
                m_chipRun.GetSampleReferenceImageIndexes(x, y, currentDetectorName, useActiveStatus, ref referenceSamples);
                foreach(Point p in referenceSamples) {
                    references.Add(new Tuple<Point, int>(p, 0));
                }
            } else {
                // Reagent-type references come from the chip run with their own detector group
                // indexes.
                m_chipRun.GetReagentReferenceImageIndexes(x, y, currentDetectorName, ref references);
            }

            // Handling Invalid Data Coming from Analysis
            if (references.Count == 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function calculates the invalid Ct reference count based on either used references or passed references.
        /// This will also update the input Ct Reference count array
        /// </summary>
        /// <param name="usePassedReference"> Pass either used references or passed references</param>
        /// <param name="color"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="references"></param>
        /// <param name="ct"></param>
        /// <param name="ctManualCall"></param>
        /// <param name="dCtReferenceCount"></param>
        /// <returns>returns true if we have atleast one reference per each channel</returns>
        private bool CalculateInvalidCtReferenceCountForRT(bool usePassedReference, int color, int x, int y, List<Tuple<Point, int>> references, C1D2DDouble ct, C1D2DByte ctManualCall, C1D2DString dCtReferenceCount) {
            // Counts references per detector group and writes a comma-separated count string into
            // the given array.
            bool haveReference = false;

            int max = references[references.Count - 1].Item2 + 1;
            int[] validReferenceCountPerDetector = new int[max];
            validReferenceCountPerDetector.Initialize();
            int[] count = new int[max];
            count.Initialize();

            foreach (Tuple<Point, int> item in references) {
                Point loc = item.Item1;
                int detectorGroup = item.Item2;

                int i = loc.X;
                int j = loc.Y;

                // A reference counts as valid only if its Ct in this channel is not approximately
                // 999.
                bool valid = !ApproximatelyEqual(ct.m_data[color].m_data[i, j], 999);

                if (usePassedReference) {
                    // In passed mode, the pass tally counts every reference with the Pass bit,
                    // even one whose Ct is 999. Validity for the count array then also requires
                    // the Pass bit.
                    bool isPassed = ((ctManualCall.m_data[color].m_data[i, j] & (byte)Constants.CtManualCall.Pass) != 0);

                    if (isPassed) {
                        validReferenceCountPerDetector[detectorGroup]++;
                    }
                    valid &= isPassed;
                }

                if (valid) {
                    count[detectorGroup]++;
                }
            }

            for (int detector = 0; detector < max; detector++) {
                count[detector] = 0;
            }
            // The string written is the pass tally in passed mode and the per-group count array
            // otherwise.
            if (dCtReferenceCount != null && dCtReferenceCount.m_data[color] != null && dCtReferenceCount.m_data[color].m_data != null) {
                if (usePassedReference) {
                    dCtReferenceCount.m_data[color].m_data[x, y] = GetCountStringPerDetector(validReferenceCountPerDetector);
                } else {
                    dCtReferenceCount.m_data[color].m_data[x, y] = GetCountStringPerDetector(count);
                }
            }
            haveReference = true;
            // Success requires a non-zero count in every detector group, not just one reference
            // overall.
            for (int detector = 0; detector < max; detector++) {
                if (count[detector] == 0) {
                    haveReference = false;
                    break;
                }
            }
            if (haveReference) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// This function calculates the invalid Ct reference mean ct value(for RT only)
        /// Also updates the Ct reference count array based on either used references or passed references
        /// </summary>
        /// <param name="usePassedReference"> Pass either used references or passed references</param>
        /// <param name="color"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="references"></param>
        /// <param name="ct"></param>
        /// <param name="ctQuality"></param>
        /// <param name="ctManualCall"></param>
        /// <param name="N0"></param>
        /// <param name="numberOfReferenceDetectors"></param>
        /// <param name="meanOfAllMeanReferenceCtValues"></param>
        /// <param name="meanOfAllMeanReferenceCtQualities"></param>
        /// <param name="dCtReferenceCount"></param>
        /// <returns>returns true if we have atleast one reference per each channel</returns>
        private bool CalculateReferenceDeltaCtAndQualityScoresForRT(bool usePassedReference, int color, int x, int y, List<Tuple<Point, int>> references, C1D2DDouble ct, C1D2DDouble ctQuality, C1D2DByte ctManualCall, int[] N0, int numberOfReferenceDetectors, ref double meanOfAllMeanReferenceCtValues, ref double meanOfAllMeanReferenceCtQualities, C1D2DString dCtReferenceCount) {
            // Sums Ct and quality per detector group over the selected references, writes a count
            // string, and on success returns the average of the per-group mean Ct and mean
            // quality.
            bool haveReference = false;
            double[] meanCtValuePerDetector = new double[numberOfReferenceDetectors];
            meanCtValuePerDetector.Initialize();
            double[] meanCtqualityPerDetector = new double[numberOfReferenceDetectors];
            meanCtqualityPerDetector.Initialize();
            int[] count = new int[numberOfReferenceDetectors];
            count.Initialize();
            
            foreach (Tuple<Point, int> item in references) {
                Point loc = item.Item1;
                int detectorGroup = item.Item2;
                int i = loc.X;
                int j = loc.Y;

                // A reference contributes only if its Ct is not approximately 999.
                bool valid = !ApproximatelyEqual(ct.m_data[color].m_data[i, j], 999);
                byte manualCall = ctManualCall.m_data[color].m_data[i, j];

                bool isPassed = ((manualCall & (byte)Constants.CtManualCall.Pass) != 0);

                bool isValidCtPerDetector = false; ;
                // Passed references with a valid Ct are always used. In passed mode they are also
                // tallied in N0, which the caller keeps for the fallback call.
                if (isPassed && valid) {
                    if (usePassedReference) {
                        N0[detectorGroup]++;
                    }
                    isValidCtPerDetector = true;
                }


                // Current reference in grid is Invalid in Grid Manual adjustment File 
                // First Assignment fails, second assignment - all the references are invalid 
                // Is also invalid 
                if ((!isPassed && valid) && (!usePassedReference) && (N0[detectorGroup] == 0)) {
                    isValidCtPerDetector = true;
                }
                if (isValidCtPerDetector) {
                    meanCtValuePerDetector[detectorGroup] += ct.m_data[color].m_data[i, j];

                    double currentQuality = ctQuality.m_data[color].m_data[i, j];
                    // When every bit of the Valid mask is set, the manual call overrides the
                    // stored quality: 1.0 if the Pass-masked byte equals 1, otherwise 0.
                    int mask = ((int)Constants.CtManualCall.Valid);
                    if ((ctManualCall.m_data[color].m_data[i, j] & mask) == mask) {
                        if (((ctManualCall.m_data[color].m_data[i, j] & (byte)Constants.CtManualCall.Pass)) == 1) {
                            currentQuality = 1.0;
                        } else {
                            currentQuality = 0;
                        }
                    }
                    meanCtqualityPerDetector[detectorGroup] += currentQuality;
                    count[detectorGroup]++;
                }
            }

            // Passed mode reports N0, the passed valid counts; fallback mode reports the per-group
            // counts actually used.
            if (dCtReferenceCount != null && dCtReferenceCount.m_data[color] != null && dCtReferenceCount.m_data[color].m_data != null) {
                if (usePassedReference) {
                    dCtReferenceCount.m_data[color].m_data[x, y] = GetCountStringPerDetector(N0);
                } else {
                    dCtReferenceCount.m_data[color].m_data[x, y] = GetCountStringPerDetector(count);
                }
            }

            // Any detector group with no usable reference makes the whole well fail, and the ref
            // outputs are left as passed in.
            haveReference = true;
            for (int detectorBlockIdx = 0; detectorBlockIdx < numberOfReferenceDetectors; detectorBlockIdx++) {
                if (count[detectorBlockIdx] == 0) {
                    haveReference = false;
                    break;
                }
            }
            if (haveReference) {
                meanOfAllMeanReferenceCtValues = 0;
                meanOfAllMeanReferenceCtQualities = 0;
                // Each group is weighted equally regardless of how many references it has. For
                // example, group 0 with Cts 20 and 22 (mean 21) and group 1 with Ct 24 give (21 +
                // 24) / 2 = 22.5.
                for (int detectorBlockIdx = 0; detectorBlockIdx < numberOfReferenceDetectors; detectorBlockIdx++) {
                    meanOfAllMeanReferenceCtValues += meanCtValuePerDetector[detectorBlockIdx] / count[detectorBlockIdx];
                    meanOfAllMeanReferenceCtQualities += meanCtqualityPerDetector[detectorBlockIdx] / count[detectorBlockIdx];
                }
                meanOfAllMeanReferenceCtValues /= numberOfReferenceDetectors;
                meanOfAllMeanReferenceCtQualities /= numberOfReferenceDetectors;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates the final delta Ct value and its quality score.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="ct"></param>
        /// <param name="ctQuality"></param>
        /// <param name="ctManualCall"></param>
        /// <param name="dCt"></param>
        /// <param name="dCtQuality"></param>
        private void CalculatedCtValueAndQuality(int color,int x,int y, double meanOfAllMeanReferenceCtValues, double meanOfAllMeanReferenceCtQualities,C1D2DDouble ct, C1D2DDouble ctQuality, C1D2DByte ctManualCall, C1D2DDouble dCt, C1D2DDouble dCtQuality) {
            // For a well with Ct 30 and a reference mean of 22.5, delta-Ct is 7.5.
            dCt.m_data[color].m_data[x, y] = ct.m_data[color].m_data[x, y] - meanOfAllMeanReferenceCtValues;
            // Quality starts as the reference mean quality and is lowered below to the well's own
            // quality if that is smaller.
            dCtQuality.m_data[color].m_data[x, y] = meanOfAllMeanReferenceCtQualities;

            double ctQualityValue = ctQuality.m_data[color].m_data[x, y];
            int mask = ((int)Constants.CtManualCall.Valid);
            // The same manual override applies to the well's own quality: all Valid bits set turns
            // it into 1.0 or 0 according to the Pass-masked byte.
            if ((ctManualCall.m_data[color].m_data[x, y] & mask) == mask) {
                if (((ctManualCall.m_data[color].m_data[x, y] & (byte)Constants.CtManualCall.Pass)) == 1) {
                    ctQualityValue = 1.0;
                } else {
                    ctQualityValue = 0;
                }
            }
           
            if (dCtQuality.m_data[color].m_data[x, y] > ctQualityValue) {
                dCtQuality.m_data[color].m_data[x, y] = ctQualityValue;
            }
        }
        /// <summary>
        /// Creates the string from the count integer array. This will be used for display output values
        /// </summary>
        /// <param name="N"></param>
        /// <returns>return CSV formated string; empty if the array is empty</returns>
        private string GetCountStringPerDetector(int[] N) {
            // Joins the array with ", ". For example, [3, 0, 2] gives "3, 0, 2", and an empty
            // array gives an empty string.
            string str = string.Empty;
            int max = N.Length;
            for (int i = 0; i < max; i++) {
                if (i > 0) {
                    str += ", ";
                }
                str += N[i].ToString();
            }
            return str;
        }

        /// <summary>
        /// This function calculates ddCt and ddCt Quality score for CNV control channel. 
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="ctQuality"></param>
        /// <param name="ctManualCall"></param>
        /// <param name="dCt"></param>
        /// <param name="dCtQuality"></param>
        /// <param name="deltaCtCalculationType"></param>
        private void CalculateDeltaCtAndQualityScoreForCNVReferenceChannel(C1D2DDouble ct, C1D2DDouble ctQuality, C1D2DByte ctManualCall, C1D2DDouble dCt, C1D2DDouble dCtQuality, DeltaCtCalculateTypes deltaCtCalculationType) {
            // All results for this path are written to the CNV target detector channel; the
            // reference channel outputs are set to 999 and 0 by the helper.
            int targetDetectorChannel = GetCNVddCtTargetDetectorChannelIndex();
            GetCNVddCtReferenceDetectorChannelIndex();

            for (int x = 0; x < m_iNumXWells; x++) {
                for (int y = 0; y < m_iNumYWells; y++) {

                    // A well whose target Ct is 999 is left with the invalid outputs and no
                    // reference lookup.
                    bool invalidCt = SetOutputDataForInvalidCt(targetDetectorChannel, x, y, ct, dCt, dCtQuality);

                    if (!invalidCt) {
                        List<Tuple<Point, int>> references = new List<Tuple<Point, int>>();
                        // References are located using the target channel's detector name, while
                        // their Cts are read from the reference channel by the helper.
                        bool GetReferenceLocations = this.GetReferenceLocations(targetDetectorChannel, x, y, ref references, deltaCtCalculationType);

                        if (GetReferenceLocations) {
                            // Passed references are tried first, then any reference with a valid
                            // Ct.
                            bool usePassedReference = true;

                            // Check Valid Ct value for reference detector and validity marking
                            GetReferenceLocations = CalculateReferenceDeltaCtAndQualityScoresForCNVReferenceChannel(usePassedReference, x, y, references, ct, ctQuality, ctManualCall, dCt, dCtQuality);

                            if (!GetReferenceLocations) {
                                usePassedReference = false;
                                GetReferenceLocations = CalculateReferenceDeltaCtAndQualityScoresForCNVReferenceChannel(usePassedReference, x, y, references, ct, ctQuality, ctManualCall, dCt, dCtQuality);
                            }
                        }

                        // Covers both no references found and both attempts failing.
                        if (!GetReferenceLocations) {
                            dCt.m_data[targetDetectorChannel].m_data[x, y] = 999;
                            dCtQuality.m_data[targetDetectorChannel].m_data[x, y] = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This function updates the DeltaCt from the CNV Control channel.
        /// All the reference ddCt calculation will be updated in target detector channel.
        /// </summary>
        /// <param name="usePassedReference"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="references"></param>
        /// <param name="ct"></param>
        /// <param name="ctQuality"></param>
        /// <param name="ctManualCall"></param>
        /// <param name="dCt"></param>
        /// <param name="dCtQuality"></param>
        /// <returns></returns>
        private bool CalculateReferenceDeltaCtAndQualityScoresForCNVReferenceChannel(bool usePassedReference, int x, int y, List<Tuple<Point, int>> references, C1D2DDouble ct, C1D2DDouble ctQuality, C1D2DByte ctManualCall, C1D2DDouble dCt, C1D2DDouble dCtQuality) {
            // Averages the reference channel's Ct and quality over the selected references as a
            // single pool, ignoring detector groups. It writes the target channel's delta-Ct and
            // quality for this well.
            bool foundValidReference = false;
            int targetDetectorChannel = GetCNVddCtTargetDetectorChannelIndex();
            int referenceDetectorChannel = GetCNVddCtReferenceDetectorChannelIndex();
            
            double meanCtValue = 0.0;
            double meanCtQuality = 0.0;
            int validReferenceCount = 0;
            foreach (Tuple<Point, int> item in references) {
                Point loc = item.Item1;
                int i = loc.X;
                int j = loc.Y;

                bool valid = !ApproximatelyEqual(ct.m_data[referenceDetectorChannel].m_data[i, j], 999);

                // In passed mode a reference also needs the Pass bit in the reference channel's
                // manual call.
                if (usePassedReference) {
                    bool isPassed = ((ctManualCall.m_data[referenceDetectorChannel].m_data[i, j] & (byte)Constants.CtManualCall.Pass) != 0);
                    valid &= isPassed;
                }

                if (valid) {
                    meanCtValue += ct.m_data[referenceDetectorChannel].m_data[i, j];

                    double currentQuality = ctQuality.m_data[referenceDetectorChannel].m_data[i, j];
                    int mask = ((int)Constants.CtManualCall.Valid);
                    // Manual override of reference quality: when all Valid bits are set, the
                    // quality becomes 1.0 or 0 according to the Pass-masked byte.
                    if ((ctManualCall.m_data[referenceDetectorChannel].m_data[i, j] & mask) == mask) {
                        if (((ctManualCall.m_data[referenceDetectorChannel].m_data[i, j] & (byte)Constants.CtManualCall.Pass)) == 1) {
                            currentQuality = 1.0;
                        } else {
                            currentQuality = 0;
                        }
                    }
                    meanCtQuality += currentQuality;
                    validReferenceCount++;
                }
            }

            // With references Cts 20 and 22 the mean is 21, so a target Ct of 27 gives a delta-Ct
            // of 6.
            if (validReferenceCount > 0) {
                double meanCtValueForCurrentSample = meanCtValue / validReferenceCount;
                dCt.m_data[targetDetectorChannel].m_data[x, y] = ct.m_data[targetDetectorChannel].m_data[x, y] - meanCtValueForCurrentSample;

                double meanQualityScoreForCurrentSample = meanCtQuality / validReferenceCount;
                double ctQualityValue = ctQuality.m_data[targetDetectorChannel].m_data[x, y];
                int mask = ((int)Constants.CtManualCall.Valid);
                if ((ctManualCall.m_data[targetDetectorChannel].m_data[x, y] & mask) == mask) {
                    if (((ctManualCall.m_data[targetDetectorChannel].m_data[x, y] & (byte)Constants.CtManualCall.Pass)) == 1) {
                        ctQualityValue = 1.0;
                    } else {
                        ctQualityValue = 0;
                    }
                }


                // The well's quality is the smaller of its own (possibly overridden) target
                // quality and the mean reference quality.
                dCtQuality.m_data[targetDetectorChannel].m_data[x, y] = Math.Min(ctQualityValue, meanQualityScoreForCurrentSample);
                foundValidReference = true;
            } else {
                dCt.m_data[targetDetectorChannel].m_data[x, y] = 999;
                dCtQuality.m_data[targetDetectorChannel].m_data[x, y] = 0;
            }
            // The reference channel gets the invalid outputs at every call, whichever way the
            // target result went.
            dCt.m_data[referenceDetectorChannel].m_data[x, y] = 999;
            dCtQuality.m_data[referenceDetectorChannel].m_data[x, y] = 0;


            return foundValidReference;
        }

        private void CalculateAutoAndManualDeltaCtCalls(C1D2DDouble ct, C1D2DByte ctManualCall, C1D2DDouble dCt, C1D2DDouble dCtQuality, C1D2DBool dCtQualityCall, C1D2DByte dCtManualCall, DeltaCtCalculateTypes deltaCtCalculationType) {
            // A single threshold from the framework applies to every channel and well.
            double qualityThreshold = m_fw.QualityThreshold(); ;

            for (int color = 1; color < m_iNumColors; color++) {
                for (int x = 0; x < m_iNumXWells; x++) {
                    for (int y = 0; y < m_iNumYWells; y++) {
                        // The quality call is true when delta-Ct quality reaches the threshold,
                        // with equality counting as a pass.
                        dCtQualityCall.m_data[color].m_data[x, y] = ((dCtQuality.m_data[color].m_data[x, y] >= qualityThreshold) ? true : false);

                        // Checks whether the well's references fail manually; that result forces
                        // the delta-Ct manual call to not-pass below.
                        bool referenceManualFail = ReagentReferenceManualFailCall(color, x, y, ct, ctManualCall, dCt, dCtQuality, deltaCtCalculationType);

                        // Only the Reagent calculation type is a non-final step, which lets a
                        // reference failure set the propagation bit on the delta-Ct call.
                        bool finalStep = !(deltaCtCalculationType == DeltaCtCalculateTypes.Reagent);

                        // The Ct manual call is passed by ref because its propagation bit is read
                        // and then cleared in place.
                        SetCtDerivativesManualCall(ref ctManualCall.m_data[color].m_data[x, y], dCt.m_data[color].m_data[x, y], dCtQuality.m_data[color].m_data[x, y], referenceManualFail, dCtQualityCall.m_data[color].m_data[x, y], ref dCtManualCall.m_data[color].m_data[x, y],finalStep);
                    }
                }
            }
        }

        /// <summary>
        /// Checks for manual failure in the reference reagents based on dCt calculation type
        /// 1. If dCt Calculation type is Target, then it doesn't have any reference to worry about.
        /// 2. If dCt Calculation type is Reagent, then it should have atleast one reference. Also all the references should pass this manual call criteria: Reference Detector channel Last Manual Call ->(not empty || NoCall || Fail); 
        /// </summary>
        /// <param name="color"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="ct"></param>
        /// <param name="ctManualCall"></param>
        /// <param name="dCt"></param>
        /// <param name="dCtQuality"></param>
        /// <param name="deltaCtCalculationType"></param>
        /// <returns>returns true if the reference is manual failed</returns>
        private bool ReagentReferenceManualFailCall(int color, int x, int y, C1D2DDouble ct, C1D2DByte ctManualCall, C1D2DDouble dCt, C1D2DDouble dCtQuality, DeltaCtCalculateTypes deltaCtCalculationType) {
            // Both colors default to the current channel; CNV per-reaction runs with more than two
            // probe names replace them with the target and reference channels.
            int targetColor = color;
            int refereneceColor = color;

            // CNV Control Channel SNR woes -> Failing a target manually shouldn't fail the dCt call. 
            // Hence override color values to reference and target directly when its CNV channel.
            if ((m_chipRun.ApplicationType == Constants.ApplicationTypes.CNVPerReaction) && m_fw.ProbeTypeNames.Length > 2) {
                targetColor = GetCNVddCtTargetDetectorChannelIndex();
                refereneceColor = GetCNVddCtReferenceDetectorChannelIndex();
            }

            List<Tuple<Point, int>> references = new List<Tuple<Point, int>>();
            bool referenceAvailable = GetReferenceLocations(targetColor, x, y, ref references, deltaCtCalculationType);

            // No references means nothing can fail manually, so the answer is false.
            if (!referenceAvailable) {
                return false;
            }

            // Group count is the last reference's group index plus one, as in the other per-group
            // methods.
            int max = references[references.Count - 1].Item2 + 1;
            bool[] foundPassedLabelCallForTargets = new bool[max];
            foundPassedLabelCallForTargets.Initialize();
            foreach (Tuple<Point, int> item in references) {
                Point loc = item.Item1;
                int detectorBlockIdx = item.Item2;

                int i = loc.X;
                int j = loc.Y;

                // A group is flagged when one of its references has a valid Ct, all Valid bits set
                // and no Pass bit, using the variables as they are named.
                bool valid = !ApproximatelyEqual(ct.m_data[refereneceColor].m_data[i, j], 999);
                bool isValid = ((ctManualCall.m_data[refereneceColor].m_data[i, j] & (byte)Constants.CtManualCall.Pass) != 0);
                bool isFailed = ((ctManualCall.m_data[refereneceColor].m_data[i, j] & (byte)Constants.CtManualCall.Valid) == ((byte)Constants.CtManualCall.Valid));

                if (valid && !isValid && isFailed) {
                    foundPassedLabelCallForTargets[detectorBlockIdx] = true;
                }
            }

            bool[] isValidReferenceFoundInEachDetector = new bool[max];
            isValidReferenceFoundInEachDetector.Initialize();
            // Separately records, per group, whether any reference carries the Pass bit,
            // regardless of its Ct.
            foreach (Tuple<Point, int> item in references) {
                Point loc = item.Item1;
                int detectorBlockIdx = item.Item2;
                int i = loc.X;
                int j = loc.Y;
                byte currentTargetManualCall = ctManualCall.m_data[refereneceColor].m_data[i, j];
                if ((currentTargetManualCall & (byte)Constants.CtManualCall.Pass) != 0) {
                    isValidReferenceFoundInEachDetector[detectorBlockIdx] = true;
                }
            }

            bool isReagentFailed = false;
            // The reagent fails if any flagged group has no reference with the Pass bit; a group
            // with a passed reference cancels its flag.
            for (int detectorBlockIdx = 0; detectorBlockIdx < max; detectorBlockIdx++) {
                if (foundPassedLabelCallForTargets[detectorBlockIdx] && !isValidReferenceFoundInEachDetector[detectorBlockIdx]) {
                    isReagentFailed = true;
                    break;
                }
            }

            return isReagentFailed;
        }


        private void SetCtDerivativesManualCall(ref byte xManualCall, double dx, double dxQuality, bool referenceManualFail, bool dxQualityCall, ref byte dxManualCall, bool finalStep = true) {
            // The propagation bit is read from the source call before it is cleared, so it affects
            // only this one derivation.
            bool sampledManualCallOverridePropagation = ((xManualCall & (byte)(Constants.CtManualCall.ValidPropagation)) == (byte)(Constants.CtManualCall.ValidPropagation));
            UnsetPropagationBit(ref xManualCall);
            // Manual override is enabled only when every bit of the Valid mask is set on the
            // source call.
            bool sampledManualCallOverrideEnabled = ((xManualCall & (byte)Constants.CtManualCall.Valid) == (byte)Constants.CtManualCall.Valid);

            // An invalid delta-Ct, a propagated failure or a reference manual failure always
            // clears Pass. The Manual bit is kept only when the source was a manual non-pass.
            if (ApproximatelyEqual(dx, 999) || sampledManualCallOverridePropagation || referenceManualFail) {
                UnsetPassBit(ref dxManualCall);
                bool sampledManualCallPass = ((xManualCall & (byte)Constants.CtManualCall.Pass) != 0);
                if (sampledManualCallOverrideEnabled && !sampledManualCallPass) {
                    SetManualBit(ref dxManualCall);
                } else {
                    UnsetManualBit(ref dxManualCall);
                }

                // Propagation is set only for a reference failure in a non-final step, so a later
                // derivation step also fails.
                if (referenceManualFail && !finalStep) {
                    SetPropagationBit(ref dxManualCall);
                }
            } else {
                // With a manual pass on the source, the quality call decides both the Manual and
                // Pass bits; a manual non-pass gives Manual set and Pass cleared.
                if (sampledManualCallOverrideEnabled) {
                    if (((xManualCall & (byte)Constants.CtManualCall.Pass) != 0)) {
                        if (dxQualityCall) {
                            SetManualBit(ref dxManualCall);
                            SetPassBit(ref dxManualCall);
                        } else {
                            UnsetManualBit(ref dxManualCall);
                            UnsetPassBit(ref dxManualCall);
                        }
                    } else {
                        SetManualBit(ref dxManualCall);
                        UnsetPassBit(ref dxManualCall);
                    }
                } else {
                    // Without override, Pass requires both a source pass and a quality call at or
                    // above the threshold.
                    UnsetManualBit(ref dxManualCall);
                    if (((xManualCall & (byte)Constants.CtManualCall.Pass) != 0) && dxQualityCall) {
                        SetPassBit(ref dxManualCall);
                    } else {
                        UnsetPassBit(ref dxManualCall);
                    }
                }
            }
        }

        /// <summary>
        /// These helpers set or clear one named flag group in a manual-call byte in place; each
        /// clear ANDs with the byte-cast complement, so other bits are kept.
        /// </summary>
        private void SetPropagationBit(ref byte manualCall) {
            manualCall |= (byte)Constants.CtManualCall.ValidPropagation;
        }

        private void UnsetPropagationBit(ref byte manualCall) {
            manualCall &= (byte)~Constants.CtManualCall.ValidPropagation;
        }

        private void SetManualBit(ref byte manualCall) {
            manualCall |= (byte)Constants.CtManualCall.Valid;
        }
        private void UnsetManualBit(ref byte manualCall) {
            manualCall &= (byte)~Constants.CtManualCall.Valid;
        }
        private void SetPassBit(ref byte manualCall) {
            manualCall |= (byte)Constants.CtManualCall.Pass;
        }
        private void UnsetPassBit(ref byte manualCall) {
            manualCall &= (byte)~Constants.CtManualCall.Pass;
        }
        /// <summary>
        /// Calculated the Varient columns sample detector pair keys to handle sample detector pair based analysis result
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pars"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public eAnalysisERROR FillSampleDetectorPairKeys(ArrayList input, ArrayList pars, ref ArrayList output) {
            // No need to run this function for anything except CNV per reaction
            if ((m_fw.m_chipRun.ApplicationType) != Constants.ApplicationTypes.CNVPerReaction) {
                // Every application type other than CNV per reaction returns success without
                // touching the outputs or flags.
                return eAnalysisERROR.ANALYSIS_OK;
            }

            // Input order: sample names first, then reagent names; output order: common images,
            // then chamber X and Y indices.
            C1D2DString sampleNames = (C1D2DString)input[0];
            C1D2DString reagentNames = (C1D2DString)input[1];

            C1DString commonImages = (C1DString)output[0];
            C1DString sampleChamberXIndices = (C1DString)output[1];
            C1DString sampleChamberYIndices = (C1DString)output[2];

            // Copies the current common image names before the rebuild so they can be compared
            // with the rebuilt list afterwards.
            string[] currentCommonImages = null;
            if (commonImages != null && commonImages.m_data != null) {
                currentCommonImages = new string[commonImages.m_data.Length];
                for (int commonImageIdx = 0; commonImageIdx < commonImages.m_data.Length; commonImageIdx++) {
                    currentCommonImages[commonImageIdx] = commonImages.m_data[commonImageIdx];
                }
            }

            // The grouping dictionary is replaced on each call, so groups from a previous run do
            // not carry over.
            chamberGroupDictionary = new OrderedDictionary<string, List<Tuple<int, int>>>();

            CreateChamberDictionary(sampleNames, reagentNames);
            // The overload with the three output arrays fills them from the dictionary just built.
            FillSampleDetectorPairKeys(commonImages, sampleChamberXIndices, sampleChamberYIndices);
            // The manual-call reset flag is raised when there was no earlier image list, when its
            // length changed, or when any entry differs at the same position.
            manualCallResetFlag = false;
            if (currentCommonImages == null || currentCommonImages.Length != commonImages.m_data.Length) {
                manualCallResetFlag = true;
            } else {
                for (int commonImageIdx = 0; commonImageIdx < commonImages.m_data.Length; commonImageIdx++) {
                    if (currentCommonImages[commonImageIdx] != commonImages.m_data[commonImageIdx]) {
                        manualCallResetFlag = true;
                        break;
                    }
                }
            }
            return eAnalysisERROR.ANALYSIS_OK;
        }
    }



}

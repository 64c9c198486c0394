/*
 * Groups chip wells by sample, target detector and reference detector, and computes delta-delta-Ct
 * values, quality scores, calls and fold changes for every colour channel from 1 upward.
 * CreateChamberDictionary builds chamberGroupDictionary from per-well keys.
 * FillSampleDetectorPairKeys flattens those keys into three string arrays: the full keys, the
 * distinct samples and the distinct detector pairs. DeltaDeltaCtCalculation unpacks its input and
 * output lists, clears or allocates the per-channel output grids, empties the two reference hash
 * tables, then walks every sample and assay chamber for each channel. Reference averages are
 * cached in referenceSample_dCtReagentHashTable by reagent, reference and sample name, so each is
 * computed once until the tables are next emptied.
 */
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        #region private void CreateChamberDictionary(C1D2DString detectorNames, C1D2DString detectorTypes)  ...
        /// <summary>
        /// Walks every well with x as the outer loop and y as the inner loop, and appends each
        /// well's (x, y) pair to the list under its composed key, creating the list the first time
        /// a key is seen. Wells whose key comes back empty are left out of every group. Nothing
        /// here empties chamberGroupDictionary, so groups accumulate onto whatever it already
        /// holds.
        /// </summary>
        private void CreateChamberDictionary(C1D2DString detectorNames, C1D2DString detectorTypes)
        {
            for (int x = 0; x < m_iNumXWells; ++x)
            {
                for (int y = 0; y < m_iNumYWells; ++y)
                {
                    // An empty key covers wells of type NRC or Reference, wells with an NRC
                    // sample, and wells without a target detector name.
                    string sampleDetectorKey = ComposeSampleDetectorPairKey(detectorNames, detectorTypes, x, y);
                    if (string.IsNullOrEmpty(sampleDetectorKey))
                        continue;

                    List<Tuple<int, int>> sampleDetectorList = null;
                    if (!chamberGroupDictionary.ContainsKey(sampleDetectorKey))
                    {
                        sampleDetectorList = new List<Tuple<int, int>>();
                        chamberGroupDictionary.Add(sampleDetectorKey, sampleDetectorList);
                    }
                    else
                    {
                        sampleDetectorList = chamberGroupDictionary[sampleDetectorKey];
                    }
                    // Each group keeps its wells in visit order.
                    sampleDetectorList.Add(new Tuple<int, int>(x, y));
                }
            }
        }
        #endregion

        #region private string ComposeSampleDetectorPairKey(C1D2DString detectorNames, C1D2DString detectorTypes, int x, int y) ...
        /// <summary>
        /// Builds "sample::target::reference" for a well, or "sample::target::" when no reference
        /// name is found. For example, sample S1, target GeneA and reference RefB give
        /// "S1::GeneA::RefB". The trailing separator keeps three fields after splitting, and
        /// CreateDetectorPairKeysForFrameworkData reads fields 1 and 2. An empty return means the
        /// well is excluded from grouping.
        /// </summary>
        private string ComposeSampleDetectorPairKey(C1D2DString detectorNames, C1D2DString detectorTypes, int x, int y)
        {
            int target_color = GetCNVddCtTargetDetectorChannelIndex();
            // Type and name arrays are indexed by channel first, then by well x and y.
            string targetDetectorType = detectorTypes.m_data[target_color].m_data[x, y];
            if (targetDetectorType == "NRC" || targetDetectorType == "Reference")
                return string.Empty;

            if (m_chipRun.GetSampleTypeName(x, y) == eDNASampleType.NRC.ToString())  // NRC wells are not included in group dictionary.
                return string.Empty;

            string targetDetectorName = detectorNames.m_data[target_color].m_data[x, y];
            if (string.IsNullOrEmpty(targetDetectorName))
                return string.Empty;

            // The reference part is appended below; an early return after this point keeps the key
            // with an empty reference field.
            string sampleDetectorKey = m_chipRun.GetSampleName(x, y) + "::" + targetDetectorName + "::";

            int reference_color = GetCNVddCtReferenceDetectorChannelIndex();
            string referenceDetectorName = string.Empty;
            // With three channels, the reference name is read from the detector names at the
            // reference channel. With two channels, it comes from the run's reagent reference name
            // for the probe type at that channel.
            if (m_iNumColors == 3)
            {
                referenceDetectorName = detectorNames.m_data[reference_color].m_data[x, y];
                if (string.IsNullOrEmpty(referenceDetectorName))
                    return sampleDetectorKey;

                sampleDetectorKey += referenceDetectorName;
            }
            else if (m_iNumColors == 2)
            {
                string referenceName = m_fw.ProbeTypeNames[reference_color];
                referenceDetectorName = m_chipRun.GetReagentReferenceName(x, y, referenceName);
                if (string.IsNullOrEmpty(referenceDetectorName))
                    return sampleDetectorKey;

                sampleDetectorKey += referenceDetectorName;
            }
            else
            {
                // Any other channel count throws, but only for wells that passed the exclusions
                // above; excluded wells return before the channel count is checked.
                throw new Exception("Number of colors should be either 2 or 3");
            }

            return sampleDetectorKey;
        } 
        #endregion

        #region private void FillSampleDetectorPairKeys(C1DString CNVSampleDetectorPairKeys, C1DString CNVSampleKeys, C1DString CNVDetectorPairKeys) ... 
        /// <summary>
        /// Order matters. The sample and detector-pair arrays are derived by splitting the strings
        /// the first call writes into CNVSampleDetectorPairKeys, so that array must be filled
        /// before the other two are built.
        /// </summary>
        private void FillSampleDetectorPairKeys(C1DString CNVSampleDetectorPairKeys, C1DString CNVSampleKeys, C1DString CNVDetectorPairKeys)
        {
            CreateSampleDetectorPairKeysForFrameworkData(CNVSampleDetectorPairKeys);
            CreateSampleKeysForFrameworkData(CNVSampleDetectorPairKeys, CNVSampleKeys);
            CreateDetectorPairKeysForFrameworkData(CNVSampleDetectorPairKeys, CNVDetectorPairKeys);
        }
        #endregion

        #region private void CreateSampleDetectorPairKeysForFrameworkData(C1DString CNVSampleDetectorPairKeys) ...
        /// <summary>
        /// Resizes the output array only when its length differs from the number of keys, calls
        /// Init before writing, and copies the keys in the dictionary's enumeration order. With an
        /// empty dictionary, the array is sized to zero and nothing is written.
        /// </summary>
        private void CreateSampleDetectorPairKeysForFrameworkData(C1DString CNVSampleDetectorPairKeys)
        {
            int count = chamberGroupDictionary.Keys.Count;

            if ((int)CNVSampleDetectorPairKeys.Dim[0] != count)
            {
                ArrayList dims = new System.Collections.ArrayList();
                dims.Add(count);
                CNVSampleDetectorPairKeys.InitDim(dims);
            }

            CNVSampleDetectorPairKeys.Init();

            int k = 0;

            foreach (string sampleDetectorPairKey in chamberGroupDictionary.Keys)
            {
                CNVSampleDetectorPairKeys.m_data[k++] = sampleDetectorPairKey;
            }
        }
        #endregion

        #region private void CreateSampleKeysForFrameworkData(C1DString CNVSampleDetectorPairKeys) ...
        /// <summary>
        /// Takes the first "::" field of each full key and keeps the distinct names in first-seen
        /// order; keys "S1::A::R", "S1::B::R" and "S2::A::R" give S1, S2. It reads as many entries
        /// as the dictionary has keys, so CNVSampleDetectorPairKeys must have just been filled from
        /// that dictionary.
        /// </summary>
        private void CreateSampleKeysForFrameworkData(C1DString CNVSampleDetectorPairKeys, C1DString CNVSampleKeys)
        {
            int totalSampleDetectorPairCount = chamberGroupDictionary.Keys.Count;

            List<string> sampleNames = new List<string>();
            for (int i = 0; i < totalSampleDetectorPairCount; ++i)
            {
                // Field 0 is the sample name. An empty sample name gives an empty entry, which is
                // kept like any other distinct value.
                string sampleName = Regex.Split(CNVSampleDetectorPairKeys.m_data[i], "::", RegexOptions.None)[0];
                if (!sampleNames.Contains(sampleName))
                {
                    sampleNames.Add(sampleName);
                }
            }

            int sampleKeyCount = sampleNames.Count;

            // Same resize-then-Init pattern as for the full keys, so the array length equals the
            // distinct sample count.
            if ((int)CNVSampleKeys.Dim[0] != sampleKeyCount)
            {
                ArrayList dims = new System.Collections.ArrayList();
                dims.Add(sampleKeyCount);
                CNVSampleKeys.InitDim(dims);
            }

            CNVSampleKeys.Init();

            for (int k = 0; k < sampleKeyCount; ++k)
            {
                CNVSampleKeys.m_data[k] = sampleNames[k];
            }
        }
        #endregion

        #region private void CreateDetectorPairKeysForFrameworkData(C1DString CNVSampleDetectorPairKeys) ...
        /// <summary>
        /// Rejoins fields 1 and 2 of each full key as "target::reference" and keeps the distinct
        /// pairs in first-seen order; "S1::A::R" and "S2::A::R" both give "A::R". A key with an
        /// empty reference yields "A::", which counts as a pair of its own.
        /// </summary>
        private void CreateDetectorPairKeysForFrameworkData(C1DString CNVSampleDetectorPairKeys, C1DString CNVDetectorPairKeys)
        {
            int totalSampleDetectorPairCount = chamberGroupDictionary.Keys.Count;

            List<string> detectorPairNames = new List<string>();
            for (int i = 0; i < totalSampleDetectorPairCount; ++i)
            {
                // Regex.Split keeps the trailing empty field, so "S1::A::" splits into three parts
                // and index 2 exists.
                string[] detectorNames = Regex.Split(CNVSampleDetectorPairKeys.m_data[i], "::", RegexOptions.None);
                string detectorPairName = detectorNames[1] + "::" + detectorNames[2];
                if (!detectorPairNames.Contains(detectorPairName))
                {
                    detectorPairNames.Add(detectorPairName);
                }
            }

            int detectorParirKeyCount = detectorPairNames.Count;

            if ((int)CNVDetectorPairKeys.Dim[0] != detectorParirKeyCount)
            {
                ArrayList dims = new System.Collections.ArrayList();
                dims.Add(detectorParirKeyCount);
                CNVDetectorPairKeys.InitDim(dims);
            }

            CNVDetectorPairKeys.Init();

            for (int k = 0; k < detectorParirKeyCount; ++k)
            {
                CNVDetectorPairKeys.m_data[k] = detectorPairNames[k];
            }
        }
        #endregion

        #region public eAnalysisERROR DeltaDeltaCtCalculation(ArrayList input, ArrayList pars, ref ArrayList output)  ...
        /// <summary>
        /// Calculate delta delta ct values and their quality scores.
        /// The formulas for ddCt and ddCtQuality are
        ///     ddCtForSampleA = dCtForSampleA - dCt(reference, Sample)
        ///     ddCtQualityForSampleA = Qs if dCtQualityForSampleA >= Qs, and = dCtQualityForSampleA if dCtQualityForSampleA < Qs
        ///     where Qs is the dCt score for reference
        /// </summary>
        public eAnalysisERROR DeltaDeltaCtCalculation(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            #region get the inputs and outputs;
            // Input and output positions are fixed. Inputs 0 to 7 and outputs 0 to 3 are required.
            // Output 4 (fold change) is used only when the list has more than four entries.
            // Outputs 5 to 7 (reference counts) are read together only when it has more than five.
            C1D2DDouble dCtReagent             = (C1D2DDouble)(input[0]);
            C1D2DDouble dCtQualityReagent      = (C1D2DDouble)input[4];
            C1D2DDouble signalMax              = (C1D2DDouble)(input[1]);
            C1D2DBool dCtManualCallReagent     = (C1D2DBool)(input[2]);
            C1D2DByte dCtManualCodeReagent     = (C1D2DByte)(input[3]);
            C1D2DDouble signalMin              = (C1D2DDouble)(input[5]);
            C1D2DBool molecularShortSignal     = (C1D2DBool)(input[6]);
            C1D2DByte propagationManualBits    = (C1D2DByte)(input[7]);

            C1D2DDouble ddCt                   = (C1D2DDouble)output[0];
            C1D2DDouble ddCtQuality            = (C1D2DDouble)output[1];
            C1D2DBool ddCtQualityCall          = (C1D2DBool)output[2];
            C1D2DByte ddCtManualCall           = (C1D2DByte)output[3];
            C1D2DDouble foldChange             = output.Count <= 4 ? null : (C1D2DDouble)output[4];
            C1D2DString ddCtTotalReferenceCount = null;
            C1D2DString ddCtPassReferenceCount  = null;
            C1D2DString ddCtUsedReferenceCount  = null;
            if(output.Count > 5)
            {
                ddCtTotalReferenceCount         = (C1D2DString)output[5];
                ddCtPassReferenceCount          = (C1D2DString)output[6];
                ddCtUsedReferenceCount          = (C1D2DString)output[7];    
            }
            #endregion

            // Only channel 1 is tested here. When its dCt or quality grid is missing, all ddCt
            // outputs are nulled, propagation bits are cleared, and the call still reports
            // success.
            if (dCtReagent.m_data[1] == null || dCtQualityReagent.m_data[1] == null)
            {
                ClearDeltaDeltaCtOutputData(ddCt, ddCtQuality, ddCtQualityCall, ddCtManualCall, foldChange, ddCtTotalReferenceCount, ddCtPassReferenceCount, ddCtUsedReferenceCount);
                ClearAllPropagationBits(propagationManualBits);
                return eAnalysisERROR.SUCCESS;
            }

            // A false return means the outputs were cleared because there is no reference detector
            // or no sample reference; this case also returns success rather than an error.
            if (!SetupDeltaDeltaCtOutputData(propagationManualBits, ddCt, ddCtQuality, ddCtQualityCall, ddCtManualCall, foldChange, ddCtTotalReferenceCount, ddCtPassReferenceCount, ddCtUsedReferenceCount))
            {
                return eAnalysisERROR.SUCCESS;
            }

            // Sample Reference Ct and Quality  
            m_chipRun.InitReferenceImageIndexHashTables();
            // Both caches are emptied on each call, so reference averages and replicate lists from
            // an earlier call are not reused.
            referenceSample_dCtReagentHashTable.Clear();
            referenceSampleReagentReplicatedLocationsHashTable.Clear();

            #region Delta Delta Ct calulation

            // The framework quality threshold is passed down as the cutoff for the ddCt quality
            // call.
            double MaxQualityScore = m_fw.QualityThreshold();
            int assayCount = ChipSamplesIterator.NumberOfAssaysPerSample;
            int sampleCount = ChipSamplesIterator.NumberOfSamples;

            // Channel 0 is not written by this loop; only channels 1 and up get ddCt results,
            // matching the range the clear and initialize helpers cover.
            for (int color = 1; color < m_iNumColors; ++color)
            {
                for (int sampleIndex = 0; sampleIndex < sampleCount; ++sampleIndex)
                {
                    for (int assayIndex = 0; assayIndex < assayCount; ++assayIndex)
                    {
                        // Sample and assay indices are mapped to a well in row-major order,
                        // whatever ordering the iterators currently have.
                        Point location = GetChamberLocationByAssaySampleIndices(assayIndex, sampleIndex);
                        int x = location.X;
                        int y = location.Y;

                        CalculateDeltaDeltaCt(color, x, y, MaxQualityScore, dCtQualityReagent, signalMin, 
                            propagationManualBits, ddCt, ddCtQuality, ddCtQualityCall, ddCtManualCall, 
                            foldChange, ddCtTotalReferenceCount, ddCtPassReferenceCount, ddCtUsedReferenceCount);
                    }
                }
            }
            #endregion

            return eAnalysisERROR.SUCCESS;
        }
        #endregion


        #region private bool SetupDeltaDeltaCtOutputData(C1D2DDouble ddCt, C1D2DDouble ddCtQuality, C1D2DBool ddCtQualityCall, C1D2DByte ddCtManualCall)

        /// <summary>
        /// Clears every output and returns false when the framework has no reference detector or
        /// the run's samples contain no reference. Otherwise it allocates any missing output grids
        /// and returns true, leaving existing grids with their old contents. On the false path, the
        /// byte grid in the first parameter has its propagation bits cleared.
        /// </summary>
        private bool SetupDeltaDeltaCtOutputData(C1D2DByte dCtManualCallReagent, 
                                                 C1D2DDouble ddCt, C1D2DDouble ddCtQuality, C1D2DBool ddCtQualityCall, C1D2DByte ddCtManualCall,
                                                 C1D2DDouble foldChange,
                                                 C1D2DString ddCtTotalReferenceCount, 
                                                 C1D2DString ddCtPassReferenceCount, 
                                                 C1D2DString ddCtUsedReferenceCount)
        {
            if (!HasReferenceDetector() || !m_chipRun.SampleContainReference())
            {
                ClearDeltaDeltaCtOutputData(ddCt, ddCtQuality, ddCtQualityCall, ddCtManualCall, foldChange, ddCtTotalReferenceCount, ddCtPassReferenceCount, ddCtUsedReferenceCount);
                ClearAllPropagationBits(dCtManualCallReagent);
                return false;
            }

            InitializeDeltaDeltaCtOutputData(ddCt, ddCtQuality, ddCtQualityCall, ddCtManualCall, foldChange, ddCtTotalReferenceCount, ddCtPassReferenceCount, ddCtUsedReferenceCount);
            return true;
        }
        #endregion

        #region private void ClearDeltaDeltaCtOutputData(C1D2DDouble ddCt, C1D2DDouble ddCtQuality, C1D2DBool ddCtQualityCall, C1D2DByte ddCtManualCall)
        /// <summary>
        /// Sets each output's grid to null for channels 1 and up. Any output, or its channel array,
        /// may be null and is then skipped, so optional outputs can be passed as null.
        /// </summary>
        private void ClearDeltaDeltaCtOutputData(C1D2DDouble ddCt, C1D2DDouble ddCtQuality, C1D2DBool ddCtQualityCall, C1D2DByte ddCtManualCall, 
            C1D2DDouble foldChange, 
            C1D2DString ddCtTotalReferenceCount,
            C1D2DString ddCtPassReferenceCount,
            C1D2DString ddCtUsedReferenceCount)
        {
            for (int color = 1; color < m_iNumColors; ++color)
            {
                if (ddCt != null && ddCt.m_data != null)
                {
                    // A null channel entry is what makes InitializeDeltaDeltaCtOutputData allocate
                    // that grid again later.
                    ddCt.m_data[color] = null;
                }
                if (ddCtQuality != null && ddCtQuality.m_data != null)
                {
                    ddCtQuality.m_data[color] = null;
                }
                if (ddCtQualityCall != null && ddCtQualityCall.m_data != null)
                {
                    ddCtQualityCall.m_data[color] = null;
                }
                if (ddCtManualCall != null && ddCtManualCall.m_data != null)
                {
                    ddCtManualCall.m_data[color] = null;
                }
                if (foldChange != null && foldChange.m_data != null)
                {
                    foldChange.m_data[color] = null;
                }
                if (ddCtTotalReferenceCount != null && ddCtTotalReferenceCount.m_data != null)
                {
                    ddCtTotalReferenceCount.m_data[color] = null;
                }
                if (ddCtPassReferenceCount != null && ddCtPassReferenceCount.m_data != null)
                {
                    ddCtPassReferenceCount.m_data[color] = null;
                }
                if (ddCtUsedReferenceCount != null && ddCtUsedReferenceCount.m_data != null)
                {
                    ddCtUsedReferenceCount.m_data[color] = null;
                }
            }
        }
        #endregion

        #region private void ClearAllPropagationBits(C1D2DByte dCtManualCallReagent)
        /// <summary>
        /// For channels 1 and up, passes every well's byte to UnsetPropagationBit. A null grid or a
        /// null channel is skipped.
        /// </summary>
        private void ClearAllPropagationBits(C1D2DByte dCtManualCallReagent)
        {
            if (dCtManualCallReagent == null || dCtManualCallReagent.m_data == null)
                return;

            for (int color = 1; color < m_iNumColors; ++color)
            {
                if (dCtManualCallReagent.m_data[color] != null && dCtManualCallReagent.m_data[color].m_data != null)
                {
                    for (int x = 0; x < m_iNumXWells; ++x)
                    {
                        for (int y = 0; y < m_iNumYWells; ++y)
                        {
                            UnsetPropagationBit(ref dCtManualCallReagent.m_data[color].m_data[x, y]);
                        }
                    }
                }
            }
        } 
        #endregion

        #region private void InitializeDeltaDeltaCtOutputData(...)
        /// <summary>
        /// For each channel from 1 up, allocates an X-by-Y grid only where none exists yet, and
        /// calls Init on new grids only. The four required outputs are dereferenced without null
        /// checks, while fold change and the three count outputs are skipped when null. One dims
        /// list is shared by all the constructors.
        /// </summary>
        private void InitializeDeltaDeltaCtOutputData(C1D2DDouble ddCt, C1D2DDouble ddCtQuality, C1D2DBool ddCtQualityCall, C1D2DByte ddCtManualCall, 
            C1D2DDouble foldChange,
            C1D2DString ddCtTotalReferenceCount,
            C1D2DString ddCtPassReferenceCount,
            C1D2DString ddCtUsedReferenceCount)
        {
            ArrayList dims = new ArrayList();
            dims.Add(m_iNumXWells);
            dims.Add(m_iNumYWells);

            for (int color = 1; color < m_iNumColors; ++color)
            {
                if (ddCt.m_data[color] == null)
                {
                    // New grids cover the whole well grid, so any (x, y) on the chip can be
                    // written, whether or not the well belongs to a group.
                    ddCt.m_data[color] = new C2DDouble(dims);
                    ddCt.m_data[color].Init();
                }
                if (ddCtQuality.m_data[color] == null)
                {
                    ddCtQuality.m_data[color] = new C2DDouble(dims);
                    ddCtQuality.m_data[color].Init();
                }
                if (ddCtQualityCall.m_data[color] == null)
                {
                    ddCtQualityCall.m_data[color] = new C2DBool(dims);
                    ddCtQualityCall.m_data[color].Init();
                }
                if (ddCtManualCall.m_data[color] == null)
                {
                    ddCtManualCall.m_data[color] = new C2DByte(dims);
                    ddCtManualCall.m_data[color].Init();
                }
                if (foldChange != null && foldChange.m_data[color] == null)
                {
                    foldChange.m_data[color] = new C2DDouble(dims);
                    foldChange.m_data[color].Init();
                }
                if (ddCtTotalReferenceCount != null && ddCtTotalReferenceCount.m_data[color] == null)
                {
                    ddCtTotalReferenceCount.m_data[color] = new C2DString(dims);
                    ddCtTotalReferenceCount.m_data[color].Init();
                }
               
                if (ddCtPassReferenceCount != null && ddCtPassReferenceCount.m_data[color] == null)
                {
                    ddCtPassReferenceCount.m_data[color] = new C2DString(dims);
                    ddCtPassReferenceCount.m_data[color].Init();
                }
                
                if (ddCtUsedReferenceCount != null && ddCtUsedReferenceCount.m_data[color] == null)
                {
                    ddCtUsedReferenceCount.m_data[color] = new C2DString(dims);
                    ddCtUsedReferenceCount.m_data[color].Init();
                }
            }
        }
        #endregion

        #region private Point GetChamberLocationByAssaySampleIndices(int assayIndex, int sampleIndex)
        /// <summary>
        /// Switches the chip iterator, and then the sample iterator it returns, to row-major order
        /// just for the lookup, restoring each previous ordering afterwards. Callers get the same
        /// well for the same indices whatever ordering other code has set.
        /// </summary>
        private Point GetChamberLocationByAssaySampleIndices(int assayIndex, int sampleIndex)
        {
            ChipIteratorOrdering oldChipOrdering = ChipSamplesIterator.Ordering;
            ChipSamplesIterator.Ordering = ChipIteratorOrdering.RowsMajor;
            // The sample iterator is fetched while the chip iterator is row-major, so sampleIndex
            // counts samples in that order.
            SampleChambersIterator assaysIterator = ChipSamplesIterator[sampleIndex];
            ChipSamplesIterator.Ordering = oldChipOrdering;

            ChipIteratorOrdering oldAssaysOrdering = assaysIterator.Ordering;
            assaysIterator.Ordering = ChipIteratorOrdering.RowsMajor;
            Point location = assaysIterator[assayIndex];
            assaysIterator.Ordering = oldAssaysOrdering;

            return location;
        }
        #endregion

        #region private void CalculateSampleReferencesDeltaCtValuesAndQualityScores(...)
        /// <summary>
        /// Overload without count strings. It passes hasCounts as false, so total, pass and used
        /// counts are not computed and the local strings are discarded.
        /// </summary>
        private void CalculateSampleReferencesDeltaCtValuesAndQualityScores(List<Point> sampleReferencelocations, int color,
            C1D2DDouble dCtReagent, C1D2DByte dCtManualCallReagent, C1D2DDouble dCtQualityReagent,
            ref int N, ref double referencedCt, ref double referenceQuality)
        {
            string ddCtTotalReferenceCount = null;
            string ddCtPassReferenceCount  = null;
            string ddCtUsedReferenceCount  = null;
            bool hasCounts = false;
            CalculateSampleReferencesDeltaCtValuesAndQualityScores(sampleReferencelocations, color, dCtReagent, dCtManualCallReagent, dCtQualityReagent, 
                  ref N, ref referencedCt, ref referenceQuality, ref ddCtTotalReferenceCount, ref ddCtPassReferenceCount, ref ddCtUsedReferenceCount, hasCounts);
        }

        /// <summary>
        /// Averages the dCt and quality of the reference replicates for one sample on one channel.
        /// A replicate is used only if its dCt is not approximately 999 and its manual-call byte
        /// has bit 0 set. Sums are added onto the incoming N, referencedCt and referenceQuality, so
        /// nonzero starting values are folded into the average. Example: replicates with dCt 1.1,
        /// 0.9 and 999, all with bit 0 set, give N 2, referencedCt 1.0, total count "3", and pass
        /// and used counts "2".
        /// </summary>
        private void CalculateSampleReferencesDeltaCtValuesAndQualityScores(List<Point> sampleReferencelocations, int color,
            C1D2DDouble dCtReagent, C1D2DByte dCtManualCallReagent, C1D2DDouble dCtQualityReagent,
            ref int N, ref double referencedCt, ref double referenceQuality,
            ref string ddCtTotalReferenceCount,
            ref string ddCtPassReferenceCount,
            ref string ddCtUsedReferenceCount, bool hasCounts = true)
        {
            string reagentName = m_fw.ProbeTypeNames[color];

            // An empty location list yields zero results and "0" counts without reading or writing
            // either cache.
            if (sampleReferencelocations.Count < 1)
            {
                N = 0;
                referencedCt = 0;
                referenceQuality = 0;

                ddCtTotalReferenceCount = "0";
                ddCtPassReferenceCount = "0";
                ddCtUsedReferenceCount = "0";

                return;
            }

            // Names for the cache keys come from the first location only. Any later list whose
            // first well has the same reagent, reference and sample names gets the cached result.
            Point sampleReferenceLocation1 = sampleReferencelocations[0];
            int x1 = sampleReferenceLocation1.X;
            int y1 = sampleReferenceLocation1.Y;
            string sampleName = m_chipRun.GetSampleName(x1, y1);
            if (string.IsNullOrEmpty(sampleName))
            {
                sampleName = string.Empty;
            }
            string referenceName = m_chipRun.GetReagentName(x1, y1, reagentName);
            if (string.IsNullOrEmpty(referenceName))
            {
                referenceName = string.Empty;
            }
            // Null or empty names become empty strings, so wells lacking a name share one key per
            // reagent.
            string referenceSample_dCtReagentKey = reagentName + "$:$" + referenceName + "$:$" + sampleName;
            ReferenceSampleDeltaCtReagent referenceSampleDeltaCt_Reagent = (ReferenceSampleDeltaCtReagent)referenceSample_dCtReagentHashTable[referenceSample_dCtReagentKey];
            // A cache hit returns the stored average and count strings, including the null counts
            // stored by a call made without counts.
            if (referenceSampleDeltaCt_Reagent != null)
            {
                N = referenceSampleDeltaCt_Reagent.N;
                referencedCt = referenceSampleDeltaCt_Reagent.referencedCt;
                referenceQuality = referenceSampleDeltaCt_Reagent.referenceQuality;

                ddCtTotalReferenceCount = referenceSampleDeltaCt_Reagent.ddCtTotalReferenceCount;
                ddCtPassReferenceCount = referenceSampleDeltaCt_Reagent.ddCtPassReferenceCount;
                ddCtUsedReferenceCount = referenceSampleDeltaCt_Reagent.ddCtUsedReferenceCount;

                return;
            }

            string sample = m_chipRun.GetSampleName(x1, y1);
            if (string.IsNullOrEmpty(sample))
            {
                sample = string.Empty;
            }
            string assay = m_chipRun.GetReagentName(x1, y1, reagentName);
            if (string.IsNullOrEmpty(assay))
            {
                assay = string.Empty;
            }
            // Built the same way as the result key above, but looked up in
            // referenceSampleReagentReplicatedLocationsHashTable, which caches the pooled
            // replicate list.
            string replicateKey = reagentName + "$:$" + assay + "$:$" + sample;
            List<Point> replicatedObjectsList = (List<Point>)referenceSampleReagentReplicatedLocationsHashTable[replicateKey];

            if (replicatedObjectsList == null)
            {
                replicatedObjectsList = new List<Point>();

                foreach (Point location in sampleReferencelocations)
                {
                    int x = location.X;
                    int y = location.Y;

                    List<Point> replicateImageIndexes = new List<Point>();
                    // Replicate positions for every reference location are pooled into one list;
                    // any positions returned for more than one location are kept each time.
                    m_chipRun.GetRegentReplicateImageIndexes(x, y, reagentName, replicateImageIndexes);
                    replicatedObjectsList.AddRange(replicateImageIndexes);
                }

                referenceSampleReagentReplicatedLocationsHashTable.Add(
                    replicateKey, replicatedObjectsList
                    );
            }

            foreach (Point point in replicatedObjectsList)
            {
                int x2 = point.X;
                int y2 = point.Y;

                // Values approximately equal to 999 are skipped; SetInvalidDeltaDeltaCtOutputData
                // writes that same 999 into ddCt.
                bool dCtAvailable1 = !ApproximatelyEqual(dCtReagent.m_data[color].m_data[x2, y2], 999d);
                // Bit 0 of the reagent's manual-call byte must be set for the replicate to count.
                bool dCtManualCall = (dCtManualCallReagent.m_data[color].m_data[x2, y2] & 1) != 0;

                if (dCtAvailable1 && dCtManualCall)
                {
                    referencedCt = referencedCt + dCtReagent.m_data[color].m_data[x2, y2];
                    referenceQuality = referenceQuality + dCtQualityReagent.m_data[color].m_data[x2, y2];
                    N = N + 1;
                }
            }
            // calculate the averages
            if (N > 0)
            {
                // When N is zero there is no division, referencedCt and referenceQuality keep
                // their incoming values, and the pass and used counts stay as passed in.
                referencedCt = referencedCt / N;
                referenceQuality = referenceQuality / N;
                if (hasCounts)
                {
                    // Pass and used counts are always the same number here.
                    ddCtUsedReferenceCount = ddCtPassReferenceCount = N.ToString();
                }
            }

            if (hasCounts)
            {
                // The total counts every pooled replicate, including those skipped above.
                ddCtTotalReferenceCount = replicatedObjectsList.Count.ToString();
            }

            ReferenceSampleDeltaCtReagent newReferenceSampleDeltaCT_Reagent = new ReferenceSampleDeltaCtReagent();
            newReferenceSampleDeltaCT_Reagent.N = N;
            newReferenceSampleDeltaCT_Reagent.referencedCt = referencedCt;
            newReferenceSampleDeltaCT_Reagent.referenceQuality = referenceQuality;
            newReferenceSampleDeltaCT_Reagent.ddCtTotalReferenceCount = ddCtTotalReferenceCount;
            newReferenceSampleDeltaCT_Reagent.ddCtPassReferenceCount = ddCtPassReferenceCount;
            newReferenceSampleDeltaCT_Reagent.ddCtUsedReferenceCount = ddCtUsedReferenceCount;

            // Add would throw on an existing key, but a cached key returns earlier, so each key is
            // stored once until the table is cleared.
            referenceSample_dCtReagentHashTable.Add(referenceSample_dCtReagentKey, newReferenceSampleDeltaCT_Reagent);
        }
        #endregion

        #region private void SetInvalidDeltaDeltaCtOutputData(...)
        /// <summary>
        /// Marks one well's ddCt as unavailable: ddCt 999, quality 0, call false, pass and
        /// propagation bits cleared, and fold change -1 when that output exists. The ddCt manual
        /// bit copies bit 0x02 of the reagent's manual-call byte, read after that byte's
        /// propagation bit has been cleared.
        /// </summary>
        private void SetInvalidDeltaDeltaCtOutputData(int color, int x, int y, C1D2DByte dCtManualCallReagent, 
            C1D2DDouble ddCt, C1D2DDouble ddCtQuality, C1D2DBool ddCtQualityCall, C1D2DByte ddCtManualCall, 
            C1D2DDouble foldChange)
        {
            UnsetPropagationBit(ref dCtManualCallReagent.m_data[color].m_data[x, y]);

            ddCt.m_data[color].m_data[x, y] = 999d;
            ddCtQuality.m_data[color].m_data[x, y] = 0;
            ddCtQualityCall.m_data[color].m_data[x, y] = false;
            UnsetPassBit(ref ddCtManualCall.m_data[color].m_data[x, y]);
           
            if ((dCtManualCallReagent.m_data[color].m_data[x, y] & 0x02) == 0x02)
            {
                SetManualBit(ref ddCtManualCall.m_data[color].m_data[x, y]);
            }
            else
            {
                UnsetManualBit(ref ddCtManualCall.m_data[color].m_data[x, y]);
            }
            UnsetPropagationBit(ref ddCtManualCall.m_data[color].m_data[x, y]);
            if (foldChange != null)
            {
                foldChange.m_data[color].m_data[x, y] = -1;
            }
        } 
        #endregion

        #region private void CalculateDeltaDeltaCtOutputData(...) ...
        /// <summary>
        /// Computes one well's ddCt as its dCt minus the reference average, and its quality as the
        /// smaller of the well's dCt quality and the reference quality. Example: dCt 3.2 against a
        /// reference of 1.0 gives ddCt 2.2. Qualities 0.9 and 0.7 give 0.7, and the call is true
        /// when 0.7 reaches the threshold.
        /// </summary>
        private void CalculateDeltaDeltaCtOutputData(int color, int x, int y, double qualityThreshold, 
            double referenceSample_dCtReagent, double referenceSample_dCtReagentQuality,
            C1D2DDouble dCtReagent, C1D2DDouble dCtQualityReagent, C1D2DByte dCtManualCallReagent, 
            C1D2DDouble ddCt, C1D2DDouble ddCtQuality, C1D2DBool ddCtQualityCall, C1D2DByte ddCtManualCall, 
            C1D2DDouble foldChange)
        {
            ddCt.m_data[color].m_data[x, y] = dCtReagent.m_data[color].m_data[x, y] - referenceSample_dCtReagent;

            ddCtQuality.m_data[color].m_data[x, y] = referenceSample_dCtReagentQuality;

            // On equal qualities the reference value stays; either way the result is the minimum
            // of the two.
            if (dCtQualityReagent.m_data[color].m_data[x, y] < referenceSample_dCtReagentQuality)
            {
                ddCtQuality.m_data[color].m_data[x, y] = dCtQualityReagent.m_data[color].m_data[x, y];
            }

            ddCtQualityCall.m_data[color].m_data[x, y] = ddCtQuality.m_data[color].m_data[x, y] >= qualityThreshold;

            // The ddCt manual-call byte is written by SetCtDerivativesManualCall from the well's
            // reagent byte, the new ddCt, quality and call, and the reference failure flag.
            bool referenceSampledCtReagentManualFail = ReferenceSampledCtReagentManualFail(color, x, y, dCtReagent, dCtManualCallReagent);
            SetCtDerivativesManualCall(ref dCtManualCallReagent.m_data[color].m_data[x, y], 
                ddCt.m_data[color].m_data[x, y], 
                ddCtQuality.m_data[color].m_data[x, y], 
                referenceSampledCtReagentManualFail, 
                ddCtQualityCall.m_data[color].m_data[x, y], 
                ref ddCtManualCall.m_data[color].m_data[x, y], 
                true);

            if (foldChange != null)
            {
                double ddct = ddCt.m_data[color].m_data[x, y];
                // Fold change is 2 to the power of minus ddCt: ddCt 0 gives 1, 1 gives 0.5, -1
                // gives 2, and 2.2 gives about 0.22.
                foldChange.m_data[color].m_data[x, y] = Math.Pow(2.0, -ddct);
            }
        }
        #endregion
    }
}

/*
 * Pipeline steps for chamber analysis and SNP genotyping share one signature: typed grids are read
 * from input, scalars from pars, and grids in output are filled in place. Missing output planes
 * are allocated as m_iNumXWells × m_iNumYWells grids before they are written. The steps compute a
 * weighted quality score, ratio thresholds and Ct thresholds, copy per-chamber sample metadata
 * from m_chipRun, reset manual calls, normalize raw data against color 0, and pick one cycle per
 * assay from the parameter store. Most loops start at color 1. The NTC normalization path resets
 * class-level NTC fields, calculates NTC statistics, then standardizes each channel using them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.Common;
using System.Drawing;
using Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm;



namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        #region Entry point Methods
        /// <summary>
        /// Quality score module - It calculates a weighted sum of four intensity values per chamber
        /// </summary>
        /// <param name="input">input[0..3]: intensity data and their background data</param>
        /// <param name="pars">pars[0..3]: weights of the four intensity values</param>
        /// <param name="output">output[0]: weighted quality score</param>
        /// <returns></returns>
        public eAnalysisERROR QualityScore_WeightedFour(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //build datatype array
            ArrayList DataDims = new ArrayList();
            // Dimension list for new C2DDouble planes, X first then Y, matching the m_data[x, y]
            // indexing used throughout.
            DataDims.Add(m_iNumXWells);
            DataDims.Add(m_iNumYWells);

            int i;

            //parsing input data
            double rox1, rox2, roy1, roy2;
            // Each weight pairs with the input of the same index: pars[0] with input[0], pars[1]
            // with input[1], pars[2] with input[2], pars[3] with input[3]. The values are unboxed
            // as double, so a boxed int in pars throws InvalidCastException.
            rox1 = (double)pars[0];
            roy1 = (double)pars[1];
            rox2 = (double)pars[2];
            roy2 = (double)pars[3];

            C1D2DDouble snrmItensity = (C1D2DDouble)input[0];
            C1D2DDouble snrmItensity_back = (C1D2DDouble)input[1];
            C1D2DDouble snp3Itensity = (C1D2DDouble)input[2];
            C1D2DDouble snp3Itensity_back = (C1D2DDouble)input[3];
            // output[0] must already hold a C1D2DDouble; its planes are filled in place, so the
            // caller reads the result through the same object.
            C1D2DDouble snrm = (C1D2DDouble)output[0];
     
            //NOTE: skip inlet 0 because we don't have shoot for it
            for (i = 1; i < m_iNumColors; i++) 
            {
                // Only missing planes are allocated; an existing plane is reused and fully
                // overwritten below.
                if (snrm.m_data[i] == null)
                {
                    snrm.m_data[i] = new C2DDouble(DataDims);
                    snrm.m_data[i].Init();
                }
            }

            for (i = 1; i < m_iNumColors; i++)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for(int y = 0; y < m_iNumYWells; y++)
                    {
						// If any of the four values is -1.0, that marker is propagated instead of
						// a sum. Example with weights 1, -1, 1, -1 and values 100, 20, 80, 10: the
						// score is 100 - 20 + 80 - 10 = 150, but a -1.0 in any slot gives -1.0.
						if (snp3Itensity_back.m_data[i].m_data[x,y] == -1.0 || snrmItensity.m_data[i].m_data[x,y] == -1.0 ||
                            snrmItensity_back.m_data[i].m_data[x,y] == -1.0 || snp3Itensity.m_data[i].m_data[x,y] == -1.0)
                        {
                            snrm.m_data[i].m_data[x,y] = -1.0;
                        }
                        else
                        {
                            snrm.m_data[i].m_data[x, y] = snrmItensity.m_data[i].m_data[x, y] * rox1 + snrmItensity_back.m_data[i].m_data[x, y] * roy1 + snp3Itensity.m_data[i].m_data[x,y]* rox2 + snp3Itensity_back.m_data[i].m_data[x,y] * roy2;
                        }
					}
                }
            }

            return eAnalysisERROR.eAnalysisERR_NOERR;
        }

        /// <summary>
        /// Get ratio threshold based auto-thresholding algorithm, it calculates the threshold
        /// using whole-chip data
        /// </summary>
        /// <param name="input">input[0] = ratio data</param>
        /// <param name="pars">pars[0] = multiple for peak separation</param>
        /// <param name="output">Ratio threshold</param>
        public eAnalysisERROR RatioAutoThresholdGlobal(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //Parse input data
            C2D2DDouble linearGroupingRatioData = (C2D2DDouble)input[0];
            // The chamber category grid is passed to both helpers below along with the ratio data
            // for the current color.
            C1D2DByte chamberCategory = (C1D2DByte)input[1];
            double alpha = (double)pars[0];

            //Parse output
            C1D2DDouble thresholdPerAssay = (C1D2DDouble)output[0];

            // Grid size used to allocate any missing threshold plane.
            ArrayList dims = new ArrayList(); dims.Add(m_iNumXWells); dims.Add(m_iNumYWells);

            //NOTE: skip inlet 0 because we don't have shoot for it
            for (int i = 1; i < m_iNumColors; i++)
            {
                if (thresholdPerAssay.m_data[i] == null)
                {
                    thresholdPerAssay.m_data[i] = new C2DDouble(dims);
                    thresholdPerAssay.m_data[i].Init();
                }

                // GetRatioMaxMin fills max and min for color i. Those bounds and the whole-chip
                // rectangle (0,0) to (X-1, Y-1) are passed to CalculateRatioThreshold, which
                // returns one threshold for the color.
                double max = 0.0, min = 0.0;
                GetRatioMaxMin(linearGroupingRatioData, chamberCategory, i, ref max, ref min);
                double threshold = CalculateRatioThreshold(linearGroupingRatioData, chamberCategory, i, 0, 0, m_iNumXWells-1, m_iNumYWells-1, max, min, true);

                // The single threshold is copied into every chamber of plane i, so the output
                // keeps the per-chamber grid shape.
                for (int j = 0; j < m_iNumXWells; j++)
                {
                    for (int k = 0; k < m_iNumYWells; k++)
                    {
                        thresholdPerAssay.m_data[i].m_data[j, k] = threshold;
                    }
                }
            }

            return eAnalysisERROR.eAnalysisERR_NOERR;
        }

        /// <summary>
        /// Set Ratio threshold with the user specified values
        /// </summary>
        /// <param name="input">none</param>
        /// <param name="pars"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public eAnalysisERROR RatioUserThresholdGlobal(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //Parse output
            C1D2DDouble thresholdPerAssay = (C1D2DDouble)output[0];

            // Grid size used to allocate any missing threshold plane; input is not read by this
            // method.
            ArrayList dims = new ArrayList(); dims.Add(m_iNumXWells); dims.Add(m_iNumYWells);

            //NOTE: skip inlet 0 because we don't have shoot for it
            for (int i = 1; i < m_iNumColors; i++)
            {
                if (thresholdPerAssay.m_data[i] == null)
                {
                    thresholdPerAssay.m_data[i] = new C2DDouble(dims);
                    thresholdPerAssay.m_data[i].Init();
                }

                // Color i takes pars[i-1], clamped to the last entry. With three values and colors
                // 1 to 4: color 1 gets pars[0], color 2 gets pars[1], and colors 3 and 4 both get
                // pars[2]. An empty pars gives index -1, and the lookup throws.
                double thresholdAssay = (double)pars[Math.Min(i - 1, pars.Count - 1)];

                for (int k = 0; k < m_iNumXWells; k++)
                {
                    for (int l = 0; l < m_iNumYWells; l++)
                    {
                        thresholdPerAssay.m_data[i].m_data[k, l] = thresholdAssay;
                    }
                }
            }
            
            return eAnalysisERROR.eAnalysisERR_NOERR;
        }



        /// <summary>
        /// Get Ct threshold based on Global auto-thresholding algorithm
        /// This algorithm apply one same threshold to all chambers
        /// </summary>
        /// <param name="input">intput[0]: single cycle data</param>
        /// <param name="output">output[0]: ct threshold</param>
        /// <returns></returns>
        public eAnalysisERROR AutoCtThresholdGlobal_Average(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            //Parse input data
            C1D2DDouble singleCycleData = (C1D2DDouble)input[0];
            // output[0] is indexed [color, x], so it needs at least m_iNumColors rows and
            // m_iNumXWells columns.
            C2DDouble fitCtThreshold = (C2DDouble)output[0];

            for (int i = 1; i < m_iNumColors; i++)
            {
                int Num = 0;
                double sum = 0.0;
                for (int j = 0; j < m_iNumXWells; j++)
                {
                    for (int k = 0; k < m_iNumYWells; k++)
                    {
                        // Only values above 1e-6 count, so zeros, negatives and -1.0 markers are
                        // left out of the mean. Example: 0, 2, 4, -1 gives Num = 2, sum = 6, mean
                        // = 3.
                        if (singleCycleData.m_data[i].m_data[j, k] > 0.000001)
                        {
                            Num++;
                            sum += singleCycleData.m_data[i].m_data[j, k];
                        }
                    }
                }

                // A color with no positive values keeps whatever its row already held.
                if (Num == 0)
                {
                    continue;
                }
                double mean = sum / (double)Num;

                // The whole-chip mean is written to every X column of the color's row.
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    fitCtThreshold.m_data[i, x] = mean;
                }

            }

            return eAnalysisERROR.eAnalysisERR_NOERR;
        }


        /// <summary>
        /// Get Ct threshold based on Global auto-thresholding algorithm
        /// This algorithm apply one same threshold to all chambers for the same detector one same X-well
        /// </summary>
        /// <param name="input">intput[0]: single cycle data</param>
        /// <param name="output">output[0]: ct threshold</param>
        /// <returns></returns>
        public eAnalysisERROR AutoCtThresholdDetectors_Average(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            //Parse input data
            C1D2DDouble singleCycleData = (C1D2DDouble)input[0];
            C2DDouble fitCtThreshold = (C2DDouble)output[0];

            // Count and sum are reset for each X column at the start of the inner loop, so each
            // (color, x) entry averages only that column.
            int aa = 0;
            double tt = 0;

            for (int i = 1; i < m_iNumColors; i++)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    aa = 0;
                    tt = 0;
                    for (int j = 0; j < m_iNumYWells; j++)
                    {
                        // Same 1e-6 cutoff as the global variant, but applied over the Y chambers
                        // of one X column. Example: Y values 3, 0, 5 give (3 + 5) / 2 = 4.
                        if (singleCycleData.m_data[i].m_data[x, j] > 0.000001)
                        {
                            aa++;
                            tt += singleCycleData.m_data[i].m_data[x, j];
                        }
                    }

                    // A column with no positive values leaves its existing entry unchanged.
                    if (aa != 0)
                    {
                        fitCtThreshold.m_data[i, x] = tt / aa; ;
                    }
                }
            }

            return eAnalysisERROR.eAnalysisERR_NOERR;
        }
        #endregion Entry point Methods

        #region NTC
        /// <summary>
        /// Pass-through to the chip run's iterator; null while m_chipRun is unset.
        /// </summary>
        public ChipAssaysIterator ChipAssaysIterator
        {
            get
            {
                if (m_chipRun != null)
                    return m_chipRun.ChipAssaysIterator;
                return null;
            }
        }

        /// <summary>
        /// Pass-through to the chip run's samples iterator; null while m_chipRun is unset.
        /// </summary>
        public ChipSamplesIterator ChipSamplesIterator
        {
            get
            {
                if (m_chipRun != null)
                    return m_chipRun.ChipSamplesIterator;
                return null;
            }
        }
        #endregion NTC

        #region SNP genotyping

        public eAnalysisERROR FillSNPInfo(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            return eAnalysisERROR.eAnalysisERR_NOERR;
        }

        /// <summary>
        /// Copies sample name, sample type, reagent mix name and chamber ID for each chamber, plus
        /// a reagent name per color, from m_chipRun into the output grids. Outputs 0 to 4 are
        /// required. Its return value is whatever SetChipRunSampleIDs returns.
        /// </summary>
        public eAnalysisERROR FillSNPSampleInfo(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            if (m_chipRun == null)
            {
                return eAnalysisERROR.eAnalysisERR_CHIPRUN_DATA_MISSING;
            }

            C2DString sampleName = (C2DString)output[0];
            C2DString sampleType = (C2DString)output[1];
            C2DString reagentMixName = (C2DString)output[2];
            C1D2DString reagentName = (C1D2DString)output[3];
            C2DString chamberID = (C2DString)output[4];
            C2DString combinedRunName = null; 
            C2DString combinedRunBarcode = null;

            // Combined-run grids are read only when output has at least seven entries; otherwise
            // both stay null and are skipped below.
            if (output.Count > 6)
            {
                combinedRunName = (C2DString)output[5];
                combinedRunBarcode = (C2DString)output[6];
            }
            
            ArrayList DataDims = new ArrayList();
            IsAssayAsColumn();
            DataDims.Add(this.m_iNumXWells);
            DataDims.Add(this.m_iNumYWells);

            //NOTE: skip inlet 0 because we don't have shoot for it
            for (int i = 1; i < m_iNumColors; i++)
            {
                if (reagentName.m_data[i] == null)
                {
                    reagentName.m_data[i] = new C2DString(DataDims);
                    reagentName.m_data[i].Init();
                }
            }

            // Maps color index to probe name: slot 0 stays null, and probes from probeTypeArray
            // fill slots 1, 2, … in their order, so the k-th probe names color k.
            string[] probeNames = new string[10];

            //make sure all probe name is created
            int myColor = 1;
            foreach (ProbeType probe in m_chipRun.probeTypeArray)
            {
                probeNames[myColor] = probe.Name;
                myColor++;
            }

            // The "as" cast yields null when the application data is not GenoTypeAppData; the
            // combined-run grids are then left untouched.
            GenoTypeAppData appData = m_chipRun.ApplicationData as GenoTypeAppData;

            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    sampleName.m_data[i,j] = m_chipRun.GetSampleName(i,j);
                    sampleType.m_data[i,j] = m_chipRun.GetSampleTypeName(i,j);
                    reagentMixName.m_data[i, j] = m_chipRun.GetReagentMixName(i,j);
                    chamberID.m_data[i, j] = m_chipRun.GetChamberID(i, j);
                    for (int k = 1; k < m_iNumColors; k++)
                    {
                        // The reagent name for each color is looked up by chamber and by the probe
                        // name mapped to that color.
                        reagentName.m_data[k].m_data[i,j] = m_chipRun.GetReagentName(i,j,probeNames[k]);
                    }

                    // Three cases apply to each chamber. With no grids, nothing is written. With
                    // composite data carrying both name and barcode lists, the values come from
                    // the chamber's source run. With composite data lacking those lists, empty
                    // strings are written. With no appData or no composite, the chamber is left as
                    // it was.
                    if (combinedRunName == null)
                    {
                        // No combined run grids were passed, so there is nothing to fill.
                    }
                    else if (appData != null && appData.CompositeChipRun != null && appData.CompositeChipRun.ChipRunNames != null && appData.CompositeChipRun.ChipRunBarcodes != null)
                    {
                        // Index of the original chip run that this chamber came from; it is used
                        // for both the name list and the barcode list.
                        int idx = Get1DChipRunIndex(i, j, appData.CompositeChipRun);
                        combinedRunName.m_data[i, j] = appData.CompositeChipRun.ChipRunNames[idx];
                        combinedRunBarcode.m_data[i, j] = appData.CompositeChipRun.ChipRunBarcodes[idx];
                    }
                    else if (appData != null && appData.CompositeChipRun != null) //fill with empty string
                    {
                        combinedRunName.m_data[i, j] = "";
                        combinedRunBarcode.m_data[i, j] = "";
                    }
                }
            }
            return SetChipRunSampleIDs();


        }

        /// <summary>
        /// Gets the sample-ID grid, which may be recreated, then copies each chamber's sample ID
        /// from m_fw.ChipRunObject into it. A null grid returns CHIPRUN_DATA_MISSING. A null chip
        /// run leaves the grid unfilled but still reports no error.
        /// </summary>
        private eAnalysisERROR SetChipRunSampleIDs()
        {
            ChipRunSampleIDs chipRunSampleIDs = GetChipRunSampleIDs();

            if (chipRunSampleIDs == null)
            {
                return eAnalysisERROR.eAnalysisERR_CHIPRUN_DATA_MISSING;
            }

            ChipRun chipRun = m_fw.ChipRunObject;
            if (chipRun != null)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        string sampleID = chipRun.GetSampleID(x, y);
                        chipRunSampleIDs[x, y] = sampleID;
                    }
                }
            }

            return eAnalysisERROR.eAnalysisERR_NOERR;
        }

        /// <summary>
        /// The stored grid is reused only when it exists and matches the current X × Y size.
        /// Otherwise a new blank grid of that size replaces it, and the earlier IDs are dropped.
        /// </summary>
        private ChipRunSampleIDs GetChipRunSampleIDs()
        {
            ChipRun chipRun = m_fw.ChipRunObject;

            // If this condition is true, means either user upload a new sample table, or ADM change the X/Y well numbers.
            if (chipRun.ChipRunSampleIDs == null || chipRun.ChipRunSampleIDs.SampleIDs == null
                || chipRun.ChipRunSampleIDs.SampleIDs.GetLength(0) != this.m_iNumXWells
                || chipRun.ChipRunSampleIDs.SampleIDs.GetLength(1) != this.m_iNumYWells)
            {
                chipRun.ChipRunSampleIDs = new ChipRunSampleIDs(this.m_iNumXWells, this.m_iNumYWells);
            }

            return chipRun.ChipRunSampleIDs;
        }

        /// <summary>
        /// Maps a chamber to the tile of the original chip run it belongs to, then finds that tile
        /// among ChipRunLocs. Example: 48 X wells over 2 runs gives 24 per run, so x = 30 falls in
        /// tile 1. 48 Y wells over 2 runs puts y = 10 in tile 0, which becomes 2 - 1 - 0 = 1 when
        /// the camera is rotated. The result is the index of Point(1, 1), or -1 when no location
        /// matches.
        /// </summary>
        private int Get1DChipRunIndex(int x, int y, CompositeChipRunData compositeChipRunData)
        {
            int numXOrginalChipRuns = compositeChipRunData.NumOfXOrginalChipRuns;
            int numYOrginalChipRuns = compositeChipRunData.NumOfYOrginalChipRuns;

            int numXChamberPerChipRun = this.m_iNumXWells / numXOrginalChipRuns;
            int numYChamberPerChipRun = this.m_iNumYWells / numYOrginalChipRuns;

            int index1XChipRun = x / numXChamberPerChipRun;
            int index1YChipRun = y / numYChamberPerChipRun;
            
            // With a 90° or 270° camera rotation, the Y tile order is reversed before matching
            // against the stored locations.
            if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                index1YChipRun = numYOrginalChipRuns - 1 - index1YChipRun;
            }

            //check which chipRun does the well belong to.
            for (int i = 0; i < compositeChipRunData.ChipRunLocs.Length; i++)
            {
                Point location = compositeChipRunData.ChipRunLocs[i];
                if (location.X == index1XChipRun && location.Y == index1YChipRun)
                {
                    return i;
                }
            }
            return -1;
        }
        #region InitializeManualCalls
        // Initialize SNP Manual Calls if they don't exist
        public eAnalysisERROR InitializeManualCalls(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // Casting a null entry yields null without an exception, which drives the creation
            // branch below.
            C2DInt snpManualCalls = (C2DInt)output[0];
            ArrayList DataDims = new ArrayList();
            DataDims.Add(m_iNumXWells);
            DataDims.Add(m_iNumYWells);

            if (snpManualCalls == null)
            {
                snpManualCalls = new C2DInt(DataDims);
                snpManualCalls.Init();
                // A newly created grid is stored back into output[0] so the caller receives it.
                output[0] = snpManualCalls;
            }

            // Every chamber is set to -1, whether the grid was just created or already held calls.
            for (int x = 0; x < m_iNumXWells; x++)
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    snpManualCalls.m_data[x, y] = -1;
                }
            }

            return eAnalysisERROR.eAnalysisERR_NOERR;
        }
        #endregion InitializeManualCalls
        #region SNPRatioOfReferences
        /// <summary>
        /// Apply data normalization using X-reference
        /// </summary>
        /// <param name="input">[0] - Raw Data</param>
        /// <param name="pars"></param>
        /// <param name="output">[0] - Data after reference normalization</param>
        /// <returns></returns>
        public eAnalysisERROR SNPRatioOfReferences(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // Raw shoot data indexed [shoot, color]; color 0 serves as the reference channel for
            // the division below.
            C2D2DUshort RawDataShortInput = (C2D2DUshort)input[0];
            C2D2DDouble SNPX1ReferenceNormalizedData = (C2D2DDouble)output[0];

            //build datatype array
            ArrayList DataDims = new ArrayList();
            DataDims.Add(m_iNumXWells);
            DataDims.Add(m_iNumYWells);

            // Planes are allocated for every shoot and color, including color 0, which is never
            // written after Init.
            for (int i = 0; i < m_iNumShoots; i++)
            {
                for (int j = 0; j < m_iNumColors; j++)
                {
                    if (SNPX1ReferenceNormalizedData.m_data[i, j] == null)
                    {
                        SNPX1ReferenceNormalizedData.m_data[i, j] = new C2DDouble(DataDims);
                        SNPX1ReferenceNormalizedData.m_data[i, j].Init();
                    }
                }
            }

            for (int shootIndex = 0; shootIndex < m_iNumShoots; shootIndex++)
            {
                //NOTE: skip inlet 0 because we don't have shoot for it
                for (int j = 1; j < m_iNumColors; j++)
                {
                    for (int k = 0; k < m_iNumXWells; k++)
                    {
                        for (int l = 0; l < m_iNumYWells; l++)
                        {
                            // A color is divided by the reference only when the reference is
                            // positive; otherwise the raw value is copied unchanged. The double
                            // cast avoids integer division. Example: reference 200 and value 500
                            // give 2.5; reference 0 and value 500 give 500.
                            if (RawDataShortInput.m_data[shootIndex, 0].m_data[k, l] > 0)
                            {
                                SNPX1ReferenceNormalizedData.m_data[shootIndex, j].m_data[k, l] = ((double)RawDataShortInput.m_data[shootIndex, j].m_data[k, l]) / RawDataShortInput.m_data[shootIndex, 0].m_data[k, l];
                            }
                            else
                            {
                                SNPX1ReferenceNormalizedData.m_data[shootIndex, j].m_data[k, l] = RawDataShortInput.m_data[shootIndex, j].m_data[k, l];
                            }
                        }
                    }
                }

            }

            return eAnalysisERROR.eAnalysisERR_NOERR;
        }
        #endregion SNPRatioOfReferences

        #region SNPSelectCyclePoint
        /// <summary>
        /// Select intensity data for one cycle for the following analysis and visualization
        /// </summary>
        /// <param name="input">[0] - Intensity data at all cycles</param>
        /// <param name="pars">[0] - Mode, 0 = apply user selected cycle for SNP algorithm; 1 = Apply variable cycle select to SNP calling</param>
        /// <param name="output">[0] - Intensity data at the decided single-cycle</param>
        /// <returns></returns>
        public eAnalysisERROR SelectCyclePoint(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //Parse input data
            C2D2DDouble SNPBeforeNormalizationData = (C2D2DDouble)input[0];
            // pars[0] is an unboxed int; -1 selects the last shoot, and any other value is passed
            // through as the default cycle.
            int cycleNumber = ((int)pars[0] == -1) ? m_iNumShoots - 1 : (int)pars[0];
            C1D2DDouble SNPDataSingleCycle = (C1D2DDouble)output[0];

            // One cycle index per assay, taken from the parameter store or filled with the default
            // cycle.
            int[] bestCyclesToUse = GetBestCyclesFromParameterStore(cycleNumber);

            ArrayList DataDims = new ArrayList();
            DataDims.Add(m_iNumXWells);
            DataDims.Add(m_iNumYWells);
            //NOTE: do not remove color 0, DataExplorer expects to have inlet 0
            for (int j = 0; j < m_iNumColors; j++)
            {
                if (SNPDataSingleCycle.m_data[j] == null)
                {
                    SNPDataSingleCycle.m_data[j] = new C2DDouble(DataDims);
                    SNPDataSingleCycle.m_data[j].Init();
                }
            }
            for (int j = 0; j < m_iNumColors; j++)
            {
                for (int k = 0; k < m_iNumXWells; k++)
                {
                    for (int l = 0; l < m_iNumYWells; l++)
                    {
                        // Each chamber reads the cycle chosen for its assay, so chambers of
                        // different assays can come from different cycles of the [cycle, color]
                        // input.
                        int reagentIdx = GetReagentIndexFromImageIndex(k, l);
                        int currentCycle = bestCyclesToUse[reagentIdx];

                        SNPDataSingleCycle.m_data[j].m_data[k, l] = SNPBeforeNormalizationData.m_data[currentCycle, j].m_data[k, l];
                    }
                }
            }

            return eAnalysisERROR.eAnalysisERR_NOERR;

        }

        /// <summary>
        /// The SNPSelectBestCycle parameter sets the mode. A value of 0 uses one fixed cycle for
        /// every assay: SNPBestCycle if it is stored, else the default. Any other value reads a
        /// per-assay list from SNPAssayCyclesToUse. Missing parameters are created and added to
        /// m_chipRun's Params, so the method changes the store as a side effect.
        /// </summary>
        private int[] GetBestCyclesFromParameterStore(int defaultCycleIndex = -1)
        {
            int[] bestCyclesToUse = null;

            //Client-side default to last cycle if upstream passes in  invalid defaultCycleIndex
            if (defaultCycleIndex == -1)
            {
                defaultCycleIndex = m_iNumShoots - 1;
            }

            int nAssays = m_chipRun.GetNumberOfAssays();


            Parameter parameterSNPBestCycle = GetParameter(BaseParameters.SNPSelectBestCycle);
            if (parameterSNPBestCycle == null)
            {
                // A new mode parameter gets DefaultValue -1 before being registered; its IntValue
                // then decides the branch below.
                parameterSNPBestCycle = new Parameter(BaseParameters.SNPSelectBestCycle.ToString());
                parameterSNPBestCycle.DefaultValue = -1;
                ((IParameterStore)m_chipRun).Params.Add(parameterSNPBestCycle);

            }
            if (parameterSNPBestCycle.IntValue == 0)
            // fixed best cycle usage
            {
                int givenBestCycle = defaultCycleIndex;
                Parameter parameterBestCycle = GetParameter(BaseParameters.SNPBestCycle);
                if (parameterBestCycle != null)
                {
                    givenBestCycle = parameterBestCycle.IntValue;
                }
                bestCyclesToUse = new int[nAssays];
                for (int assayNum = 0; assayNum < nAssays; assayNum++)
                {
                    bestCyclesToUse[assayNum] = givenBestCycle;
                }
            }
            else
            // variable best cycles
            {
                Parameter assayCyclesToUse = GetParameter(BaseParameters.SNPAssayCyclesToUse);
                // if variable best cycles but no data, initialize
                if (assayCyclesToUse == null)
                {
                    assayCyclesToUse = new Parameter(BaseParameters.SNPAssayCyclesToUse.ToString());
                    ((IParameterStore)m_chipRun).Params.Add(assayCyclesToUse);
                }
                // A missing list, or one whose length differs from the assay count, is rebuilt
                // with the default cycle for every assay. Example: with 4 assays and a stored list
                // of 3, the list becomes [d, d, d, d], and the earlier choices are lost.
                if ((assayCyclesToUse.SelectionValues == null) || (assayCyclesToUse.SelectionValues.Count != nAssays))
                {
                    assayCyclesToUse.SelectionValues = new ArrayList();
                    for (int assayNum = 0; assayNum < nAssays; assayNum++)
                    {
                        assayCyclesToUse.SelectionValues.Add(defaultCycleIndex);
                    }
                }
                // now assayCyclesToUse is ready to use
                bestCyclesToUse = new int[nAssays];
                for (int assayNum = 0; assayNum < nAssays; assayNum++)
                {
                    // List entries are unboxed as int, so each must be stored as a boxed int.
                    bestCyclesToUse[assayNum] = (int)assayCyclesToUse.SelectionValues[assayNum];
                }
            }
            return bestCyclesToUse;
        }


        /// <summary>
        /// Returns null when m_chipRun is not an IParameterStore or when the indexer lookup throws;
        /// the exception is swallowed.
        /// </summary>
        private Parameter GetParameter(BaseParameters baseParameters)
        {
            IParameterStore ips = m_chipRun as IParameterStore;
            if (ips != null)
            {
                Parameter selectBestCycleForSSM = null;
                try
                {
                    selectBestCycleForSSM = ips.Params[baseParameters];
                }
                catch
                {
                }
                return selectBestCycleForSSM;
            }
            return null;
        }
        #endregion SNPSelectCyclePoint

        /// <summary>
        /// A chamber is good only when its manual call is not 5, its sample name is not "INVALID"
        /// in any letter case, and, when bad-chamber data is supplied, it is not flagged in that
        /// grid.
        /// </summary>
        bool IsGoodChamber(int x, int y, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers)
        {
            bool isInvalidSample = SampleNameAnnotatedAsInvalid(x, y);

            return ((snpManualCalls.m_data[x, y] != 5) &&
                    (isInvalidSample == false) &&
                    (!badChamberDataExists || (badChamberDataExists && !badChambers.m_data[x, y])));
        }

        private bool SampleNameAnnotatedAsInvalid(int x, int y)
        {
            string sampleName = m_chipRun.GetSampleName(x, y);
            bool isInvalidSample = false;

            // ToUpper makes "invalid", "Invalid" and "INVALID" all match; null or empty names are
            // never invalid.
            if ((!string.IsNullOrEmpty(sampleName)) && (sampleName.ToUpper() == "INVALID"))
            {
                isInvalidSample = true;
            }

            return isInvalidSample;
        }

        bool IsNTC(int x, int y, C2DString sampleType)
        {
            // Exact, case-sensitive comparison against the enum member's name text.
            return (sampleType.m_data[x, y] == eDNASampleType.NTC.ToString());
        }

        /// <summary>
        /// Good NTCs and good samples split the good chambers: each good chamber falls in exactly
        /// one of the two, depending on IsNTC.
        /// </summary>
        bool IsGoodNTC(int x, int y, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers)
        {
            return (IsNTC(x, y, sampleType) && IsGoodChamber(x, y, snpManualCalls, badChamberDataExists, badChambers));
        }

        bool IsGoodSample(int x, int y, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers)
        {
            return (!IsNTC(x,y,sampleType) && IsGoodChamber(x,y, snpManualCalls, badChamberDataExists, badChambers));
        }


        bool IsInvalidAssay(int assay_inlet_index)
        {
            // The zero-based assay index maps to inlet index + 1 for the reagent-mix lookup.
            ReagentMix reagentMix = m_chipRun.GetReagentMixByInlet(assay_inlet_index+1);
            if (reagentMix == null || reagentMix.Name == null)
            {
                // A missing mix or mix name counts as valid.
                return false;
            }
            return (reagentMix.Name.ToUpper() == "INVALID");
        }

        public eAnalysisERROR SNPRatioDataNormalization(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // pars[0] is an unboxed int method code. Both SNP3 NTC variants run the same routine,
            // and any other code returns FDLM_METHOD_DNE.
            int normMethod = (int)pars[0];
            if (normMethod == (int)SNPGenoRawNormalizationMethod.NoNormalization)
            {
                return SNPRatioNoNormalization(input, ref output);
            }
            else if (normMethod == (int)SNPGenoRawNormalizationMethod.SNP3NTCNormalization || normMethod == (int)SNPGenoRawNormalizationMethod.SNP3NTCVectorRotation)
            {
                return SNPRatioNTCNormalization(input, ref output);
            }

            return eAnalysisERROR.eAnalysisERR_FDLM_METHOD_DNE;

        }


        private eAnalysisERROR SNPRatioNTCNormalization(ArrayList input, ref ArrayList output, bool calc_trajectory = false)
        {
            //Parse input data
            C1D2DDouble snpBeforeNormalizationData = (C1D2DDouble)input[0];
            // Expected inputs: [0] single-cycle data, [1] manual calls, [2] sample types, and an
            // optional [3] bad-chamber grid.
            C2DInt snpManualCalls = (C2DInt)input[1];
            C2DString sampleType = (C2DString)input[2];

            bool badChamberDataExists = false;
            C2DBool badChambers = null;
            // A fourth input entry is enough to switch on bad-chamber filtering in the chamber
            // checks.
            if (input.Count >= 4)
            {
                badChamberDataExists = true;
                badChambers = (C2DBool)input[3];
            }


            C1D2DDouble normalizedSNPData = (C1D2DDouble)output[0];

            bool useGlobalNTC = IsGlobalNTCNormalization();
            bool useAssayDatabase = false;
            AssayClassifiers assayClassification;
            GetAssayDatabaseAndUsage(ref useAssayDatabase, out assayClassification);

            ChipAssaysIterator chipAssayIt = ChipAssaysIterator; // Reference to ChipRunObject
            // The assay count sizes every per-assay NTC and offset array below.
            int numSNPs = chipAssayIt.NumberOfAssays;

            int numAssaysWithData = chipAssayIt.NumberOfSamplesPerAssay;

            //Initialize output
            ArrayList DataDims = new ArrayList();
            DataDims.Add(this.m_iNumXWells);
            DataDims.Add(this.m_iNumYWells);
            // Planes are allocated for all colors, including 0.
            for (int i = 0; i < m_iNumColors; i++)
            {
                if (normalizedSNPData.m_data[i] == null)
                {
                    normalizedSNPData.m_data[i] = new C2DDouble(DataDims);
                    normalizedSNPData.m_data[i].Init();
                }
            }

            
            bool skipINVALIDAssay = false;
            int valid_sample_count = 0;
            // Class-level NTC state is reset on every call so that values from an earlier run
            // cannot carry into this one. The global NTC starts at NTC_OFFSET, and the raw global
            // values start at double.MinValue.
            meanNTCXs = new double[numSNPs];
            meanNTCYs = new double[numSNPs];
            validNTC = new bool[numSNPs];
            meanOfMeanNTCXs = 0;
            meanOfMeanNTCYs = 0;
            globalNTC_X = NTC_OFFSET;
            globalNTC_Y = NTC_OFFSET;
            rawGlobalNTCX = double.MinValue;
            rawGlobalNTCY = double.MinValue;

            // Must run before standardization, which consumes the NTC means, flags and valid count
            // produced here. skipINVALIDAssay is filled through the parameter named
            // bContainAnyNTCs.
            CalculateNTCForNormalization(numSNPs, sampleType, snpBeforeNormalizationData, 
                snpManualCalls, badChamberDataExists, badChambers, ref valid_sample_count, ref skipINVALIDAssay, 
                useAssayDatabase, assayClassification);

            snpOffsetX = new double[numSNPs];
            snpOffsetY = new double[numSNPs];
            //Initialize offset values for each snp and calculate meanNTC averaging valid NTCs for each SNP 
            double scaleX = 1;
            double scaleY = 1;
            StandardizationChannelByChannel(
                chipAssayIt, 
                sampleType, 
                snpBeforeNormalizationData, 
                snpManualCalls, 
                badChamberDataExists, 
                badChambers, 
                normalizedSNPData, 
                valid_sample_count, 
                skipINVALIDAssay, 
                useGlobalNTC,
                ref scaleX, 
                ref scaleY);

            // With calc_trajectory set, results are computed but the global NTC and database
            // transformation parameters are not written back.
            if (!calc_trajectory)
            {
                SetGlobalNTCToParameterStore();
            }

            if (useAssayDatabase && !calc_trajectory)
            {
                SetTransformationParametersForDatabase(assayClassification, skipINVALIDAssay, useGlobalNTC, scaleX, scaleY);
            }

            return eAnalysisERROR.eAnalysisERR_NOERR;
        }

        /// <summary>
        /// Runs three NTC steps in a fixed order. The first computes per-assay means, counts valid
        /// points, sets the flag and collects the good NTC points into good_ntc_list. The second
        /// derives the global NTC from that list and the chamber grids. The third computes the mean
        /// of means across numSNPs assays.
        /// </summary>
        private void CalculateNTCForNormalization(
            int numSNPs,
            C2DString sampleType,
            C1D2DDouble singleCycleData,
            C2DInt snpManualCalls,
            bool badChamberDataExists,
            C2DBool badChambers,
            ref int validPointCount,
            ref bool bContainAnyNTCs,
            bool useAssayDatabase,
            AssayClassifiers assayClassifiers)
        {
            List<PointF> good_ntc_list = new List<PointF>();

            CalculateMeanOfNTCForNormalization(sampleType, singleCycleData, snpManualCalls, badChamberDataExists, badChambers, ref validPointCount, ref bContainAnyNTCs,
                good_ntc_list, useAssayDatabase, assayClassifiers);

            CalculateGlobalNTCForNormalization(good_ntc_list, singleCycleData, sampleType, snpManualCalls, badChamberDataExists, badChambers);

            CalculateMeanOfMeanNTCForNormalization(numSNPs);
        }
    }
    #endregion SNP genotyping
}

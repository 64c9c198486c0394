/*
 * Turns per-well box measurements from a chip run into per-shoot, per-colour values for later
 * analysis, and fills per-well sample and reagent labels. Two ratio routines divide each colour's
 * net signal by a per-well reference level taken from colour 0 over a chosen shoot range. Two
 * cross-talk routines separate the mixing between colours 1 and 2: one fits trajectory slopes, the
 * other runs background subtraction, dose-meter normalisation, flat-field correction and
 * decorrelation in fixed order on ushort data. Chamber finding locates wells in one image, either
 * from chip corners or from a reference layout. Shifted-chamber marking splits the wells into
 * block column ranges. All of it shares the chip run and the well, colour and shoot counts held by
 * the class.
 */
using System;
using System.Drawing;
using System.Collections;
using DotNetMatrix;

using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder


    {
        #region Ratio calculation

        /// <summary>
        /// Computes, for colours 1 and up, the background-corrected signal of each well divided by
        /// that well's average background-corrected colour 0 signal over the reference shoots,
        /// optionally dose-meter normalised. Results are clamped below at the default value and
        /// then median filtered. Colour 0 of the output is never written.
        /// </summary>
        public eAnalysisERROR RatioByBkdgAndReferenceAverage(ArrayList input, ref ArrayList output, ArrayList pars)
        {

            C2D2DBoxData ddBox = (C2D2DBoxData)input[0];
            C2D2DDouble ddDouble = (C2D2DDouble)output[0];
            // Per-well reference level, indexed [x well, y well], held as an integer so each
            // shot's contribution and the final average are both rounded or truncated.
            int[,] fit = new int[m_iNumXWells, m_iNumYWells];

            // Parameter slots 3 and 4 give an inclusive shoot range and slot 5 the floor and
            // fallback value; slots 0 to 2 are not read here.
            int ReferenceStart = (int)pars[3];
            int ReferenceEnd = (int)pars[4];
            double ratioDefaultValueForNP = (double)pars[5];
            // Slot 6 is read as an int flag, and GetUseDoseMeter decides from it whether
            // dose-meter readings are applied.
            bool doseMeterRequirement = GetUseDoseMeter((int)pars[6] != 0);

            int iColor, iShoot, i, j;
            // Number of reference shoots in the inclusive range, e.g. 2 to 4 gives 3.
            int hhold = ReferenceEnd - ReferenceStart + 1;

            for (j = 0; j < m_iNumXWells; j++)
                for (i = 0; i < m_iNumYWells; i++)
                {
                    fit[j, i] = 0;
                    for (iShoot = ReferenceStart; iShoot <= ReferenceEnd; iShoot++)
                    {
                        double doseMeterReading = 1.0;
                        if (doseMeterRequirement == true)
                        {
                            doseMeterReading = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], iShoot).NormalizedDoseMeterReading;
                            // A zero reading is replaced by 1 so the division leaves the value
                            // unchanged rather than failing.
                            if (doseMeterReading == 0) doseMeterReading = 1.0;
                        }

                        // Adding 0.5 before the int cast rounds positive values to nearest, e.g.
                        // 99.6 becomes 100; negative nets are truncated toward zero instead.
                        fit[j, i] += (int)((ddBox.m_data[iShoot, 0].m_data[j, i].ave - ddBox.m_data[iShoot, 0].m_data[j, i].aveBg) / doseMeterReading + 0.5);

                    }
                    // Integer division truncates, e.g. shot values 10, 11 and 13 sum to 34 and
                    // give 34 / 3 = 11.
                    fit[j, i] /= hhold;
                }

            // Colour 0 serves only as the reference, so ratios start at colour 1.
            for (iColor = 1; iColor < m_iNumColors; iColor++)
            {
                for (iShoot = 0; iShoot < m_iNumShoots; iShoot++)
                {
                    C2DBoxData emData = ddBox.m_data[iShoot, iColor];

                    // Output grids are allocated on first use with the input grid's dimensions, so
                    // a preallocated grid is reused and overwritten.
                    if (ddDouble.m_data[iShoot, iColor] == null)
                    {
                        ddDouble.m_data[iShoot, iColor] = new C2DDouble(emData.Dim);
                        ddDouble.m_data[iShoot, iColor].Init();
                    }

                    double doseMeterReading = 1.0;
                    if (doseMeterRequirement == true)
                    {
                        double doseMeterReading0 = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], iShoot).NormalizedDoseMeterReading;
                        double doseMeterReading1 = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[iColor], iShoot).NormalizedDoseMeterReading;
                        // Only the current colour's reading for this shoot divides the ratio.
                        doseMeterReading = doseMeterReading1;

                        if (doseMeterReading == 0) doseMeterReading = 1.0;
                    }

                    for (j = 0; j < m_iNumXWells; j++)
                        for (i = 0; i < m_iNumYWells; i++)
                        {
                            // A zero reference level selects the default instead of dividing; a
                            // non-zero negative level still divides and flips the sign.
                            if (fit[j, i] == 0) ddDouble.m_data[iShoot, iColor].m_data[j, i] = ratioDefaultValueForNP;
                            else
                            {
                                ddDouble.m_data[iShoot, iColor].m_data[j, i] = ((double)(emData.m_data[j, i].ave - emData.m_data[j, i].aveBg)) / (double)fit[j, i];
                            }
                            // The dose division is also applied to the default, then the floor
                            // clamp runs, so no stored value is below ratioDefaultValueForNP.
                            ddDouble.m_data[iShoot, iColor].m_data[j, i] /= doseMeterReading;
                            if (ddDouble.m_data[iShoot, iColor].m_data[j, i] < ratioDefaultValueForNP) ddDouble.m_data[iShoot, iColor].m_data[j, i] = ratioDefaultValueForNP;
                        }
                };
            };
            // Smoothing runs once over every shoot and colour after all ratios are stored.
            MedianFilter3(ddDouble);
            return 0;
        }

        /// <summary>
        /// Same reference level and output rules as RatioByBkdgAndReferenceAverage, but the
        /// numerator subtracts a per-colour baseline, the average raw signal of that colour over
        /// the reference shoots, instead of each box's own background.
        /// </summary>
        public eAnalysisERROR RatioByReferenceAverage(ArrayList input, ref ArrayList output, ArrayList pars)
        {

            C2D2DBoxData ddBox = (C2D2DBoxData)input[0];
            C2D2DDouble ddDouble = (C2D2DDouble)output[0];
            int[,] fit = new int[m_iNumXWells, m_iNumYWells];
            // Per-well baseline for the current colour, recomputed at the start of each colour's
            // pass.
            int[,] subtract = new int[m_iNumXWells, m_iNumYWells];
            int ReferenceStart = (int)pars[3];
            int ReferenceEnd = (int)pars[4];
            double ratioDefaultValueForNP = (double)pars[5];
            bool doseMeterRequirement = GetUseDoseMeter((int)pars[6] != 0);

            int iColor, iShoot, i, j;
            int hhold = ReferenceEnd - ReferenceStart + 1;

            for (j = 0; j < m_iNumXWells; j++)
                for (i = 0; i < m_iNumYWells; i++)
                {
                    fit[j, i] = 0;
                    for (iShoot = ReferenceStart; iShoot <= ReferenceEnd; iShoot++)
                    {
                        double doseMeterReading = 1.0;
                        if (doseMeterRequirement == true)
                        {
                            doseMeterReading = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], iShoot).NormalizedDoseMeterReading;
                            if (doseMeterReading == 0) doseMeterReading = 1.0;

                            fit[j, i] += (int)((ddBox.m_data[iShoot, 0].m_data[j, i].ave - ddBox.m_data[iShoot, 0].m_data[j, i].aveBg) / doseMeterReading + 0.5);
                            // The continue keeps each shot from being added twice; with or without
                            // the dose meter each shot adds the same expression once.
                            continue;
                        }

                        fit[j, i] += (int)((ddBox.m_data[iShoot, 0].m_data[j, i].ave - ddBox.m_data[iShoot, 0].m_data[j, i].aveBg) / doseMeterReading + 0.5);

                    }
                    fit[j, i] /= hhold;
                }

            for (iColor = 1; iColor < m_iNumColors; iColor++)
            {
                for (j = 0; j < m_iNumXWells; j++)
                    for (i = 0; i < m_iNumYWells; i++)
                    {
                        subtract[j, i] = 0;
                        for (iShoot = ReferenceStart; iShoot <= ReferenceEnd; iShoot++)
                        {
                            double doseMeterReading = 1.0;
                            if (doseMeterRequirement == true)
                            {
                                doseMeterReading = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[iColor], iShoot).NormalizedDoseMeterReading;
                                if (doseMeterReading == 0) doseMeterReading = 1.0;

                                // The baseline uses the raw average without box background,
                                // divided by this colour's reading for the shot, then rounded.
                                subtract[j, i] += (int)(ddBox.m_data[iShoot, iColor].m_data[j, i].ave / doseMeterReading + 0.5);
                                continue;
                            }

                            subtract[j, i] += (int)(ddBox.m_data[iShoot, iColor].m_data[j, i].ave / doseMeterReading + 0.5);
                        }
                        // Truncating average, e.g. 301 + 299 + 305 = 905 over 3 shoots gives 301.
                        subtract[j, i] /= hhold;
                    }

                for (iShoot = 0; iShoot < m_iNumShoots; iShoot++)
                {
                    C2DBoxData emData = ddBox.m_data[iShoot, iColor];

                    if (ddDouble.m_data[iShoot, iColor] == null)
                    {
                        ddDouble.m_data[iShoot, iColor] = new C2DDouble(emData.Dim);
                        ddDouble.m_data[iShoot, iColor].Init();
                    }

                    double doseMeterReading = 1.0;
                    if (doseMeterRequirement == true)
                    {
                        double doseMeterReading0 = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], iShoot).NormalizedDoseMeterReading;
                        double doseMeterReading1 = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[iColor], iShoot).NormalizedDoseMeterReading;
                        doseMeterReading = doseMeterReading1;

                        if (doseMeterReading == 0) doseMeterReading = 1.0;
                    }

                    for (j = 0; j < m_iNumXWells; j++)
                        for (i = 0; i < m_iNumYWells; i++)
                        {
                            if (fit[j, i] == 0) ddDouble.m_data[iShoot, iColor].m_data[j, i] = ratioDefaultValueForNP;
                            else
                            {
                                // Example: average 450, baseline 300, reference level 75 gives
                                // (450 - 300) / 75 = 2.0, before the dose division and floor.
                                ddDouble.m_data[iShoot, iColor].m_data[j, i] = ((double)(emData.m_data[j, i].ave - subtract[j, i])) / (double)fit[j, i];
                            }
                            ddDouble.m_data[iShoot, iColor].m_data[j, i] /= doseMeterReading;
                            if (ddDouble.m_data[iShoot, iColor].m_data[j, i] < ratioDefaultValueForNP) ddDouble.m_data[iShoot, iColor].m_data[j, i] = ratioDefaultValueForNP;
                        }
                };
            };
            MedianFilter3(ddDouble);
            return 0;
        }
        #endregion

        #region FillSampleInfo
        /// <summary>
        /// Copies sample and reagent names, types, concentrations and optional IDs from the chip
        /// run into the output grids for every well. Outputs 0 to 4 are required; chamber IDs need
        /// at least 6 outputs and the two chip-based IDs at least 8.
        /// </summary>
        public eAnalysisERROR FillSampleInfo(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // Without a chip run nothing is filled and this error is returned.
            if (m_chipRun == null) return eAnalysisERROR.UNLOCK_CHIP_DEFINITION;

            C2DString emString = (C2DString)output[0];
            C2DString emType = (C2DString)output[1];
            C2DDouble emConc = (C2DDouble)output[2];
            C1D2DString emReagentname = (C1D2DString)output[3];
            C1D2DString emReagentType = (C1D2DString)output[4];
            C2DString emChamberID = null;
            C2DString emChipSampleID = null;
            C2DString emChipReagentID = null;

            if (output.Count >= 6) emChamberID = (C2DString)output[5];
            if (output.Count >= 8) { emChipSampleID = (C2DString)output[6]; emChipReagentID = (C2DString)output[7]; }

            // Dimension list [x wells, y wells] used to build any missing per-colour reagent
            // grids.
            ArrayList hgArray = new ArrayList();
            hgArray.Add(m_iNumXWells);
            hgArray.Add(m_iNumYWells);
            // Reagent data exists only for colours 1 and up; slot 0 stays as given.
            for (int i = 1; i < m_iNumColors; i++)
            {
                if (emReagentname.m_data[i] == null)
                {
                    emReagentname.m_data[i] = new C2DString(hgArray);
                    emReagentname.m_data[i].Init();
                }
                if (emReagentType.m_data[i] == null)
                {
                    emReagentType.m_data[i] = new C2DString(hgArray);
                    emReagentType.m_data[i].Init();
                }
            }

            // Probe names are stored from index 1 so probeType[l] lines up with colour l, colour 0
            // having no probe.
            string[] probeType = new string[10];
            int ii = 1;
            foreach (ProbeType p in m_chipRun.probeTypeArray)
            {
                probeType[ii] = p.Name;
                ii++;
            }

            for (int i = 0; i < m_iNumXWells; i++)
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    // Grids are indexed [x well, y well] and each is filled straight from the chip
                    // run's per-well getters.
                    emString.m_data[i, j] = m_chipRun.GetSampleName(i, j);
                    emType.m_data[i, j] = m_chipRun.GetSampleTypeName(i, j);
                    emConc.m_data[i, j] = m_chipRun.GetSampleRelativeConc(i, j);
                    for (int l = 1; l < m_iNumColors; l++)
                    {
                        emReagentname.m_data[l].m_data[i, j] = m_chipRun.GetReagentName(i, j, probeType[l]);
                        emReagentType.m_data[l].m_data[i, j] = m_chipRun.GetReagentTypeName(i, j, probeType[l]);
                    }

                    if (emChamberID != null)
                        emChamberID.m_data[i, j] = m_chipRun.GetChamberID(i, j);

                    if (emChipSampleID != null)
                        emChipSampleID.m_data[i, j] = m_chipRun.GetChipBasedSampleID(i, j);
                    if (emChipReagentID != null)
                        emChipReagentID.m_data[i, j] = m_chipRun.GetChipBasedReagentID(i, j);
                }
            return 0;
        }
        #endregion

        #region CrossTalk correction
        /// <summary>
        /// Estimates the cross-talk between colours 1 and 2 from well trajectories, builds a 2x2
        /// mixing matrix from the average slopes, and writes its inverse applied to every shoot.
        /// Needs at least three colours; output grids for every colour are allocated, but only
        /// colours 1 and 2 are written.
        /// </summary>
        public eAnalysisERROR AutoCrossTalkCorrectionTrajectory(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2D2DDouble emOutput = (C2D2DDouble)output[0];
            C2D2DDouble emInput = (C2D2DDouble)input[0];

            ArrayList hgArray = new ArrayList();
            hgArray.Add(m_iNumXWells);
            hgArray.Add(m_iNumYWells);
            for (int s = 0; s < m_iNumShoots; s++)
            {
                for (int c = 0; c < m_iNumColors; c++)
                {
                    // Missing output grids are created as x wells by y wells.
                    if (emOutput.m_data[s, c] == null)
                    {
                        emOutput.m_data[s, c] = new C2DDouble(hgArray);
                        emOutput.m_data[s, c].Init();
                    }
                }
            }

            double slope0 = 0.0;
            double slope1 = 0.0;
            int negativeSlopNumber = 0;
            int posiitiveSlopNumber = 0;
            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    // The well is classified by where its signal ends, at the last shoot.
                    int ii = m_iNumShoots - 1;
                    // Atan2(colour 2, colour 1) gives the angle of the end point in the colour 1
                    // and colour 2 plane, 0 along colour 1 and 90 along colour 2.
                    double angle = Math.Atan2(emInput.m_data[ii, 2].m_data[i, j], emInput.m_data[ii, 1].m_data[i, j]);
                    // Atan2(1, 1) is pi/4, so this scales radians to degrees, e.g. pi/6 becomes
                    // 30.
                    angle = angle * 45.0 / Math.Atan2(1.0, 1.0);
                    // Wells ending between 30 and 60 degrees carry both colours comparably and are
                    // left out of the fit; 30 itself counts as colour 1 and 60 as colour 2.
                    if (angle > 30 && angle < 60) continue;
                    bool isNeg = (angle <= 30);
                    bool isPos = (angle >= 60);
                    // Trajectory of this well over all shoots, column 0 colour 1 and column 1
                    // colour 2, each value passed through float.
                    double[,] hh = new double[m_iNumShoots, 2];


                    for (int k = 0; k < m_iNumShoots; k++)
                    {
                        hh[k, 0] = (float)emInput.m_data[k, 1].m_data[i, j];
                        hh[k, 1] = (float)emInput.m_data[k, 2].m_data[i, j];
                    }
                    // The isNeg flag tells ComputeSlope which group this well belongs to; the
                    // slope is summed per group and later averaged.
                    double slope = Clustering.ComputeSlope(hh, isNeg);

                    if (isNeg)
                    {
                        negativeSlopNumber++;
                        slope0 += slope;
                    }
                    else if (isPos)
                    {
                        posiitiveSlopNumber++;
                        slope1 += slope;
                    }
                };
            }

            // Mixing model: observed colour 1 = true colour 1 + mean colour-2-group slope times
            // colour 2, and the reverse for colour 2.
            GeneralMatrix A = new GeneralMatrix(2, 2);
            A.Array[0][0] = 1;
            A.Array[0][1] = slope1 / posiitiveSlopNumber;
            A.Array[1][0] = slope0 / negativeSlopNumber;
            A.Array[1][1] = 1;

            // Example: mean slopes 0.2 and 0.1 give det 0.98 and inverse (1/0.98)[[1, -0.2],
            // [-0.1, 1]], so corrected colour 1 = (c1 - 0.2 c2) / 0.98.
            GeneralMatrix B = A.Inverse();

            for (int s = 0; s < m_iNumShoots; s++)
            {
                for (int i = 0; i < m_iNumYWells; i++)
                {
                    for (int j = 0; j < m_iNumXWells; j++)
                    {
                        // Applies the inverse to each well's colour 1 and colour 2 pair of each
                        // shoot; both outputs read the original input values.
                        emOutput.m_data[s, 1].m_data[j, i] =
                            B.Array[0][0] * emInput.m_data[s, 1].m_data[j, i] +
                            B.Array[0][1] * emInput.m_data[s, 2].m_data[j, i];

                        emOutput.m_data[s, 2].m_data[j, i] =
                            B.Array[1][0] * emInput.m_data[s, 1].m_data[j, i] +
                            B.Array[1][1] * emInput.m_data[s, 2].m_data[j, i];
                    };
                }
            }
            return 0;
        }
        #endregion

        #region AutoCrossTalkandBackgroundCorrection


        /// <summary>
        /// Produces background-subtracted, dose-normalised, flat-field corrected and cross-talk
        /// corrected ushort values from box data. Each step reads what the previous one wrote, so
        /// the order matters; background subtraction overwrites every value and must come first.
        /// </summary>
        public eAnalysisERROR AutoCrossTalkAndBackgroundCorrection(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2D2DBoxData emInput = (C2D2DBoxData)input[0];
            C2D2DUshort emOutput = (C2D2DUshort)output[0];
            // Parameter slot 0 selects how many final shoots train the cross-talk step; see
            // CrossTalkCorrectionOnLastCycle for the accepted values.
            int numberOfLastCycles = (int)pars[0];

            InitializeCorrectedData(ref emOutput);
            BackgroundSubtraction(emInput, emOutput);
            DoesMeterNormalization(emInput, emOutput);
            FlatFieldCorrection(emInput, emOutput);
            CrossTalkCorrectionOnLastCycle(numberOfLastCycles, emOutput);
            return 0;
        }
        #endregion


        /// <summary>
        /// Creates any missing grid for every shoot and colour, sized x wells by y wells; existing
        /// grids are kept.
        /// </summary>
        private void InitializeCorrectedData(ref C2D2DUshort correctedData)
        {
            ArrayList hgArray = new ArrayList();
            hgArray.Add(m_iNumXWells);
            hgArray.Add(m_iNumYWells);
            for (int s = 0; s < m_iNumShoots; s++)
            {
                for (int c = 0; c < m_iNumColors; c++)
                {
                    if (correctedData.m_data[s, c] == null)
                    {
                        correctedData.m_data[s, c] = new C2DUshort(hgArray);
                        correctedData.m_data[s, c].Init();
                    }
                }
            }
        }

        /// <summary>
        /// Writes ave minus aveBg for every shoot, colour and well, clamped at zero and rounded,
        /// e.g. 120.4 - 20.0 = 100.4 stores 100 and a negative net stores 0.
        /// </summary>
        private void BackgroundSubtraction(C2D2DBoxData ddBox, C2D2DUshort correctedData)
        {


            for (int s = 0; s < m_iNumShoots; s++)
            {
                for (int c = 0; c < m_iNumColors; c++)
                {
                    for (int i = 0; i < m_iNumYWells; i++)
                    {
                        for (int j = 0; j < m_iNumXWells; j++)
                        {
                            double correcV = ddBox.m_data[s, c].m_data[j, i].ave - ddBox.m_data[s, c].m_data[j, i].aveBg;
                            if (correcV < 0) correcV = 0;
                            correctedData.m_data[s, c].m_data[j, i] = (ushort)(correcV + 0.5);
                        }
                    }
                }
            }
        }

        private void DoesMeterNormalization(C2D2DBoxData ddBox, C2D2DUshort correctedData)
        {
            CompositeChipRunData ccrData = null;
            GenoTypeAppData gta = m_chipRun.ApplicationData as GenoTypeAppData;
            if (gta != null) ccrData = gta.CompositeChipRun;
            // Only genotype data with a composite chip run is normalised here; otherwise values
            // pass through unchanged.
            if (ccrData == null) return;

            // With a composite run present, the factors come from the per-chip-run branch of
            // GetCombinedDoseMeterNormalizationFactors.
            double[,,] doseMeterNormalizationFactor = GetCombinedDoseMeterNormalizationFactors();
           
            for (int s = 0; s < m_iNumShoots; s++)
            {
                for (int c = 0; c < m_iNumColors; c++)
                {
                    for (int i = 0; i < m_iNumYWells; i++)
                    {
                        for (int j = 0; j < m_iNumXWells; j++)
                        {
                            double averageValue = correctedData.m_data[s, c].m_data[j, i];
                            // Maps the well to the chip run it came from within the composite run,
                            // selecting that run's factor.
                            int index1D = Get1DChipRunIndex(j, i, ccrData);
                            // Example: value 550 with factor 1.1 gives 500.
                            double correctedValue = averageValue / doseMeterNormalizationFactor[c, index1D, s];
                            correctedData.m_data[s, c].m_data[j, i] = (ushort)(correctedValue + 0.5);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds factors indexed [colour, chip run, shoot]. For a composite run each factor is
        /// that chip run's reading for the image divided by the colour's combined average;
        /// otherwise one chip run is used with each image's normalised reading, and zero replaced
        /// by 1.
        /// </summary>
        private double[,,] GetCombinedDoseMeterNormalizationFactors()
        {
            CompositeChipRunData ccrData = GetCompositeChipRunData();


            // A single slot is used when there is no composite run.
            int numberOfCCRChipRun = 1;
            if (ccrData != null) numberOfCCRChipRun = ccrData.ChipRunFileNames.Length;

            double[,,] doseMeterNormalizationFactor = new double[m_iNumColors, numberOfCCRChipRun, m_iNumShoots];

            if (ccrData != null)
            {
                double[] averageDoseMeterReadings = m_chipRun.GetCombinedChipRunAverageDoseMeterReading();
                for (int s = 0; s < m_iNumShoots; s++)
                {
                    for (int c = 0; c < m_iNumColors; c++)
                    {
                        // Converts colour and shoot into the image's position in the reading
                        // arrays.
                        int index1D = m_chipRun.FindImageArrayIndexFromDyeAndIndex(m_strDyeNames[c], s);
                        for (int chipRun = 0; chipRun < numberOfCCRChipRun; chipRun++)
                        {
                            // Example: reading 1.2 against a colour average of 1.0 gives factor
                            // 1.2.
                            doseMeterNormalizationFactor[c, chipRun, s] = ccrData.DoseMeterReadings[chipRun][index1D] / averageDoseMeterReadings[c];
                        }
                    }
                }
            }
            else
            {
                for (int s = 0; s < m_iNumShoots; s++)
                {
                    for (int c = 0; c < m_iNumColors; c++)
                    {
                        BMImage image = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[c], s);
                        doseMeterNormalizationFactor[c, 0, s] = image.NormalizedDoseMeterReading;
                        // Zero becomes 1 so the later division leaves the value unchanged.
                        if (doseMeterNormalizationFactor[c, 0, s] == 0) doseMeterNormalizationFactor[c, 0, s] = 1;
                    }
                }
            }
            return doseMeterNormalizationFactor;
        }


        /// <summary>
        /// Returns the composite run of the first matching application data type, checked as
        /// genotype, real-time, then melting curve; null when none matches or it has none.
        /// </summary>
        private CompositeChipRunData GetCompositeChipRunData()
        {
            CompositeChipRunData ccrData = null;

            GenoTypeAppData gta = m_chipRun.ApplicationData as GenoTypeAppData;
            if (gta != null) ccrData = gta.CompositeChipRun;
            else
            {
                RealTimeAppData rta = m_chipRun.ApplicationData as RealTimeAppData;
                if (rta != null) ccrData = rta.CompositeChipRun;
                else
                {
                    MeltingCurveAppData mca = m_chipRun.ApplicationData as MeltingCurveAppData;
                    if (mca != null) ccrData = mca.CompositeChipRun;
                }
            }
            return ccrData;
        }

        /// <summary>
        /// Divides colours 1 and up by a uniformity surface evaluated at each well's position;
        /// colour 0 and any colour with no surface model are left as is.
        /// </summary>
        private void FlatFieldCorrection(C2D2DBoxData ddBox, C2D2DUshort correctedData)
        {

            for (int s = 0; s < m_iNumShoots; s++)
            {
                for (int c = 0; c < m_iNumColors; c++)
                {
                    double offsetX = 0.0;
                    double offsetY = 0.0;
                    SurfaceModel sm = null;
                    // Skipped when the chip run has no uniformity data.
                    if (m_chipRun.UniformityNormalization != null && c != 0)
                    {
                        // Colour c is matched to probe c - 1, the same offset FillSampleInfo uses.
                        sm = m_chipRun.UniformityNormalization.GetSurfModel("", m_chipRun.probeTypeArray[c - 1].ReporterDye, m_chipRun.PassiveReferenceDye);
                        // Well positions are offset by the camera's active area origin before the
                        // surface is evaluated.
                        offsetX = m_chipRun.CCDCamera.ActiveArea.Left;
                        offsetY = m_chipRun.CCDCamera.ActiveArea.Top;

                        if (sm != null)
                        {
                            for (int i = 0; i < m_iNumYWells; i++)
                            {
                                for (int j = 0; j < m_iNumXWells; j++)
                                {
                                    double correctedValue = correctedData.m_data[s, c].m_data[j, i];
                                    // Positions come from colour 0's box of the same shoot, so
                                    // every colour is corrected at the same spot.
                                    double flatValue = sm.Calc(ddBox.m_data[s, 0].m_data[j, i].wellx + offsetX,
                                        ddBox.m_data[s, 0].m_data[j, i].welly + offsetY);
                                    correctedValue /= flatValue;
                                    // Negative results store 0; others round, e.g. 1000 / 1.25
                                    // stores 800.
                                    if (correctedValue < 0) correctedData.m_data[s, c].m_data[j, i] = 0;
                                    else correctedData.m_data[s, c].m_data[j, i] = (ushort)(correctedValue + 0.5);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decorrelates colours 1 and 2 using the final shoots as training data and applies the
        /// result to every shoot. Runs only with exactly three colours and numberOfLastCycles of -1
        /// or above zero.
        /// </summary>
        private void CrossTalkCorrectionOnLastCycle(int numberOfLastCycles, C2D2DUshort correctedData)
        {

            if (m_iNumColors == 3 && numberOfLastCycles != 0 && numberOfLastCycles >= -1)
            {
                int startShoot;
                // -1 selects the last five shoots, a positive n the last n, e.g. 40 shoots with -1
                // gives start 35.
                if (numberOfLastCycles == -1) startShoot = m_iNumShoots - 5;
                else startShoot = m_iNumShoots - numberOfLastCycles;

                // When fewer shoots exist than requested, all shoots are used.
                if (startShoot < 0) startShoot = 0;

                // Training sample count, e.g. 5 shoots on an 8 by 12 grid gives 480 values per
                // colour.
                int size0 = (m_iNumShoots - startShoot) * m_iNumXWells * m_iNumYWells;


                // The full set holds every shoot and is rewritten in place by the decorrelation.
                int size = m_iNumShoots * m_iNumXWells * m_iNumYWells;

                double[] sample1Dye1 = new double[size0];
                double[] sample1Dye2 = new double[size0];
                double[] sample2Dye1 = new double[size];
                double[] sample2Dye2 = new double[size];


                int index0 = 0;
                int index = 0;
                for (int s = 0; s < m_iNumShoots; s++)
                {
                    for (int i = 0; i < m_iNumXWells; i++)
                    {
                        for (int j = 0; j < m_iNumYWells; j++)
                        {
                            // Both sets are filled in the same shoot, x, y order, so the training
                            // set is the tail of the full set.
                            if (s >= startShoot)
                            {
                                sample1Dye1[index0] = correctedData.m_data[s, 1].m_data[i, j];
                                sample1Dye2[index0] = correctedData.m_data[s, 2].m_data[i, j];
                                index0++;
                            }
                            sample2Dye1[index] = correctedData.m_data[s, 1].m_data[i, j];
                            sample2Dye2[index] = correctedData.m_data[s, 2].m_data[i, j];
                            index++;
                        }
                    }
                }

                // The training arrays feed the decorrelation; the full arrays are passed by ref
                // and receive the corrected values.
                Clustering.CrossTalkDecorrelation(sample1Dye1, sample1Dye2, ref sample2Dye1, ref sample2Dye2);

                // The write-back walks the same order used to fill the arrays, so each index
                // returns to its own well, shoot and colour.
                index0 = 0;
                for (int s = 0; s < m_iNumShoots; s++)
                {
                    for (int i = 0; i < m_iNumXWells; i++)
                    {
                        for (int j = 0; j < m_iNumYWells; j++)
                        {
                            correctedData.m_data[s, 1].m_data[i, j] = (ushort)(sample2Dye1[index0] + 0.5);
                            correctedData.m_data[s, 2].m_data[i, j] = (ushort)(sample2Dye2[index0] + 0.5);
                            index0++;
                        }
                    }
                }
            }
        }
        #region ChamberFinding
        /// <summary>
        /// Loads one image and finds its wells into output, either from chip corners when no
        /// reference layout is given or by following the reference layout. Corners are found once
        /// and kept for later calls. Pixel data is released before returning on most paths.
        /// </summary>
        protected eAnalysisERROR ChamberFinding(string strImageFileName, C2DBoxData input, ref C2DBoxData output, int interpolationFactor, int sensitivity, bool isFirstReferenceImage)
        {
            BMImage bmImage = m_chipRun.FindBMImageFromFileName(strImageFileName);
            // A missing image record or a failed load both return CANNOT_OPEN_FILE.
            if (bmImage == null || bmImage.LoadFromFile(m_chiprunWrapper.m_strDataFolder + strImageFileName) == false)
                return eAnalysisERROR.CANNOT_OPEN_FILE;

            int iImageWidth = bmImage.size.Width;
            int iImageHeight = bmImage.size.Height;
            // The native wrapper is told the image size before any corner or well search.
            m_chiprunWrapper.SetImageDimension(iImageWidth, iImageHeight);

            //-----Four corner Chips
            Point[] p = new Point[4];


            // No reference layout: wells are found from chip corners.
            if (input == null)
            {

                // Corners are searched only until one call has succeeded; later calls reuse those
                // stored in the wrapper.
                if (!m_bHasChipConrners)
                {

                    eAnalysisERROR e = FindFourCorners(bmImage, ref p, sensitivity);

                    if (e != eAnalysisERROR.NOERROR)
                    {
                        bmImage.PixelData = null;
                        return e;
                    }


                    // Corners are packed as x0, y0, x1, y1 and so on, the layout InputChipCorners
                    // receives.
                    int[] pCorner = new int[8];
                    for (int i = 0; i < 8; i += 2) pCorner[i] = p[i / 2].X;
                    for (int i = 1; i < 8; i += 2) pCorner[i] = p[i / 2].Y;
                    m_chiprunWrapper.InputChipCorners(pCorner);
                }

                bool includeDefaultWellSize = false;
                if (IsVelnoriaXSystem())
                    m_chiprunWrapper.SetIsVelnoriaX();
                // A failed well search releases the pixels and returns SEGMENTATION_FAULT.
                if (!m_chiprunWrapper.FindWellsFromBMImage(bmImage, output, GetInterpolationFactor(interpolationFactor), isFirstReferenceImage, ! m_bCornersWereManuallyFound, includeDefaultWellSize))
                {
                    bmImage.PixelData = null;
                    return eAnalysisERROR.SEGMENTATION_FAULT;
                }
                // Validation runs only on the call that first found the corners; on failure output
                // is cleared and a validation error is returned.
                if (!m_bHasChipConrners && !ValidateRoxChambersAfterWellFinding(output, bmImage))
                {
                    output = null;
                    return eAnalysisERROR.CHAMBER_FINDER_VALIDATION_FAILED;
                } 
                // Marks corners as known so later images skip corner finding and validation.
                m_bHasChipConrners = true;

            }
            else
            {
                // With a reference layout, wells are found relative to it instead of the corners.
                if (!m_chiprunWrapper.FindWellsFromBMImageUseReference(bmImage, input, output, GetInterpolationFactor(interpolationFactor)))
                {
                    bmImage.PixelData = null;
                    return eAnalysisERROR.SEGMENTATION_FAULT;
                }
            }

            // Deviant chamber correction runs only when no detectable chamber counts are set,
            // blocks have more than two chambers on both axes, and blocks are not interlaced.
            var camberInfo = m_chipRun.chipDefinition.CamberInformation;
            bool hasXDetectableChambers = 
                camberInfo.NumOfXDetectableChambersPerBlock != 0 || 
                camberInfo.NumOfYDetectableChambersPerBlock != 0;
            bool hasMultipleChambers = 
                camberInfo.NumOfChambersPerBlock.X > 2 && 
                camberInfo.NumOfChambersPerBlock.Y > 2;

            if (!hasXDetectableChambers && hasMultipleChambers && !m_chipRun.chipDefinition.CamberInformation.IsBlockInterlaced())
            {
                bool knownMissingChambersOnly = true;
                DeviantChambersCorrection(output, knownMissingChambersOnly);
            }


            // Drops the pixel buffer now that the well data has been extracted.
            bmImage.PixelData = null;

            return eAnalysisERROR.NOERROR;
        }
        #endregion

        #region ShiftedChambers

        /// <summary>
        /// Marks shifted chambers for a single chip run covering all Y wells. Converted more-sample
        /// runs and genotype runs with a composite run return NOERROR without marking.
        /// </summary>
        public eAnalysisERROR MarkShiftedChambers(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            if (m_chipRun.IsConvertedMoreSampleChipRun())
                // already handled when creating more sample chip run
                return eAnalysisERROR.NOERROR;

            GenoTypeAppData gta = m_chipRun.ApplicationData as GenoTypeAppData;
            int numChipRuns = 1;
            int numYWellsPerChipRun = m_iNumYWells;
            if (gta != null && gta.CompositeChipRun != null)
                return eAnalysisERROR.NOERROR;

            // numChipRuns is fixed at 1, so exactly one pass runs with chip index 0; its result is
            // not checked.
            for (int i = 0; i < numChipRuns; i++)
            {
                MarkShiftedChambersOneChipRun(input, pars, ref output, numYWellsPerChipRun, i);
            }

            return eAnalysisERROR.NOERROR;
        }

        /// <summary>
        /// Splits this chip run's Y wells into one equal column range per X block and marks each
        /// range in turn.
        /// </summary>
        private eAnalysisERROR MarkShiftedChambersOneChipRun(ArrayList input, ArrayList pars, ref ArrayList output, int nNumYWellsPerChipRun, int thisChipIdx)
        {
            // Column offset of this chip run, e.g. index 0 starts at 0.
            int yBeginColumnIndex = nNumYWellsPerChipRun * thisChipIdx;
            int numBlocksX = m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.X;
            // && binds tighter than ||: more than one Y block always throws, and more than one X
            // block throws unless the rounded camera rotation is 270.
            if (m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.Y > 1
                || numBlocksX > 1
                && Convert.ToInt32(m_chipRun.CCDCamera.ImageRotationRelatedToChipDefinition + 0.5) != 270
                )
                throw new Exception("Mark Shift chambers does not handle multiple Y blocks or multiple X blocks with camera rotation not equal to 270.");
            // Integer division, e.g. 96 Y wells over 2 X blocks gives 48 per block.
            int numberYWellsPerBlock = nNumYWellsPerChipRun / numBlocksX;
            int yEndColumnIndex = yBeginColumnIndex + numberYWellsPerBlock;
            // Each pass moves the range forward by one block width, e.g. 0 to 48 then 48 to 96.
            for (int i = 0; i < numBlocksX; i++)
            {
                MarkShiftedChambersOneBlock(input, pars, ref output, yBeginColumnIndex, yEndColumnIndex, numberYWellsPerBlock);
                yBeginColumnIndex = yEndColumnIndex;
                yEndColumnIndex += numberYWellsPerBlock;
            }

            return eAnalysisERROR.NOERROR;
        }

        #endregion
    }
}

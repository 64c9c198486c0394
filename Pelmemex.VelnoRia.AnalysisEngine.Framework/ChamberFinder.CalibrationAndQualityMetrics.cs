/*
 * Fits and applies a per-assay standard curve and scores chamber quality for a chip run.
 * CalibrationModelComputation averages the manually passed, valid Ct values of each standard
 * sample and fits Ct = cM·log10(conc) + cP by weighted least squares. It writes two coefficients
 * per non-zero color into a C2DCalibrationModel, and CalibrationModelApplication reads a model in
 * that layout to turn each chamber's Ct into a linear quantity. The Quality methods map a
 * per-chamber measure through two thresholds to a 0 to 1 score per color, and
 * QualityScore_MinimumOfFour keeps the lowest of four such maps. All of them read shared run state
 * (m_chipRun, m_iNumColors, m_iNumXWells, m_iNumYWells, m_iNumShoots) and take data as positional
 * ArrayList entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.Common;
using DotNetMatrix;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        #region Calibration

        /// <summary>
        /// Identifies invalid reference chambers for calibration depending on Manual Call (if replicte chambers are manually failed, then disable the calibration) 
        /// </summary>        
        private bool ReferenceSampledCtReagentManualFail(int color, int x, int y, C1D2DDouble dCtReagent, C1D2DByte dCtManualCallReagent)
        {
            List<System.Drawing.Point> indexes = new List<System.Drawing.Point>();
            bool printReagent = false;
            string probeName = m_fw.ProbeTypeNames[color];
            // A false result from the lookup means the chamber has no sample-reference image
            // entries for this probe, so it is not reported as a failed reference.
            if (!m_chipRun.GetSampleReferenceImageIndexes(x, y, probeName, printReagent, ref indexes))
                return false;

            // The reference name falls back in two steps: a StdRef sample with no reference name
            // uses its own sample name, and anything still empty becomes string.Empty so it can
            // take part in the key below.
            string sampleReferenceName = m_chipRun.GetSampleReferenceName(x, y);
            if (String.IsNullOrEmpty(sampleReferenceName) == true)
            {
                string sampleTypeName = m_chipRun.GetSampleTypeName(x, y);
                if (sampleTypeName == eDNASampleType.StdRef.ToString())
                    sampleReferenceName = m_chipRun.GetSampleName(x, y);

                if (String.IsNullOrEmpty(sampleReferenceName) == true)
                    sampleReferenceName = string.Empty;
            }

            // The reagent name is normalized the same way, so a chamber without a reagent for this
            // probe contributes an empty segment to the key.
            string reagentName = m_chipRun.GetReagentName(x, y, probeName);
            if (String.IsNullOrEmpty(reagentName) == true)
                reagentName = string.Empty;

            //look up all chamers with the same reagents
            string key = probeName + "$:$" + reagentName + "$:$" + sampleReferenceName;
            // The key joins probe, reagent and reference name with "$:$", e.g. probe P1, reagent
            // R1 and reference S1 give "P1$:$R1$:$S1". The table must have been filled with keys
            // in the same format, otherwise the null check throws.
            List<System.Drawing.Point> replicatedChamberList = (List<System.Drawing.Point>)referenceSampleReagentReplicatedLocationsHashTable[key];                
            if (replicatedChamberList == null)
                throw new Exception("Sample references' replicated reagents hashtable doesn't contain key of " + probeName + ", " + reagentName + ", " + sampleReferenceName);

            //check the replicated chambers: up voting
            bool missingCtValueExist = false;
            // First pass stops at the first replicate that has a Ct other than the 999 value
            // (which the code treats as no valid Ct), is not manually passed and carries the
            // ManualFail flag.
            foreach (System.Drawing.Point p in replicatedChamberList)
            {
                int xl = p.X;
                int yl = p.Y;
                bool validCt = !ApproximatelyEqual(dCtReagent.m_data[color].m_data[xl, yl], 999);
                bool manualPass = ((dCtManualCallReagent.m_data[color].m_data[xl, yl] & (byte)eChamberCallAttribute.ManualPass) != 0);
                bool manualFail = ((dCtManualCallReagent.m_data[color].m_data[xl, yl] & (byte)eChamberCallAttribute.ManualFail) == (byte)eChamberCallAttribute.ManualFail);
                // Example: replicate A has Ct 25 and ManualFail, B has Ct 999, C has Ct 26 and no
                // flags. A sets missingCtValueExist, and the result is true unless some replicate
                // carries ManualPass.
                if (validCt && !manualPass && manualFail)
                {
                    missingCtValueExist = true;
                    break;
                }
            }

            //check the replicated chambers: Pass(P) has ultimate power
            bool manualPassTrue = false;
            // Second pass looks for any manually passed replicate. Because the loop breaks on the
            // first pass, manualPassTrue ends true exactly when one exists; an empty list leaves
            // both flags false and the method returns false.
            foreach (System.Drawing.Point p in replicatedChamberList)
            {
                int xl = p.X;
                int yl = p.Y;
                manualPassTrue = ((dCtManualCallReagent.m_data[color].m_data[xl, yl] & (byte)eChamberCallAttribute.ManualPass) != 0);
                if (manualPassTrue)
                {
                    break;
                }
            }
            
            //reagentMissing is true iff not Manual Passed chamber and with missing Ct exists             
            return (missingCtValueExist && !manualPassTrue);
        }

        /// <summary>
        /// input[5] holds per-color manual call flags and input[6] per-color Ct values, both
        /// indexed [color][x, y]. output[0] is the model that receives, for each assay row, cM and
        /// cP of every color from 1 upward.
        /// </summary>
        public eAnalysisERROR CalibrationModelComputation(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2DString pdx_probe_BaseToProcess = (C2DString)input[0];
            C2DString p2dsx_probe_FRToProcess = (C2DString)input[1];

            C2DDouble p2dlf_refChamberCorrected = (C2DDouble)input[2];

            C1D2DString dcch_reagentNames = (C1D2DString)input[3];
            C1D2DString dcch_sampleNames = (C1D2DString)input[4];
            C1D2DByte dManual = (C1D2DByte)input[5];
            C1D2DDouble dct = (C1D2DDouble)input[6];

            C2DCalibrationModel dcal = (C2DCalibrationModel)output[0];

            //update model dimensions
            int numberOfCoeffients = 2;
            // Color 0 gets no coefficients. With 3 colors this gives (3-1)*2 = 4 slots per assay
            // row: cM and cP of color 1 at 0 and 1, of color 2 at 2 and 3.
            int totalNumberOfCoefficients = (m_iNumColors - 1) * numberOfCoeffients;

            // numberOfAssays sets the number of model rows. Rows are later addressed by a
            // reagent's position in GetReagentNames, not by chip position.
            ChipAssaysIterator chipAssaysIterator = this.m_chipRun.ChipAssaysIterator;
            int numberOfAssays = chipAssaysIterator.NumberOfAssays;
            int numberOfSamplesPerAssay = chipAssaysIterator.NumberOfSamplesPerAssay;

            //Initialize all data of the calibration model to 0
            InitializeCalibrationModelData(dcal, numberOfAssays, totalNumberOfCoefficients);

            //Return if the uploaded chip library does not contain standards
            if (!m_chipRun.SampleContainStandards())
                return eAnalysisERROR.PASSED;

            // The model is zeroed before the standards check, so a run without standards still
            // leaves an all-zero model of the right size. colorPaired indexes probe names, Ct and
            // manual call arrays, while color = colorPaired - 1 only positions the coefficient
            // pair.
            for (int colorPaired = 1; colorPaired < m_iNumColors; colorPaired++)
            {
                int color = colorPaired - 1;
                //index number offset for 2 coefficients in calibration model for each color
                int cMinusOffset = color * numberOfCoeffients;
                //get the current probe type name
                string probeTypeName = m_fw.ProbeTypeNames[colorPaired];
                //get the probe reagent names
                List<string> probeReagentNames = m_chipRun.GetReagentNames(probeTypeName);
                // There is one model row per reagent of this probe type, and uniqueAssayIndex is
                // the reagent's position in this list.
                int numberOfUniqueAssays = probeReagentNames.Count;

                //calculate standard samples for the current probe type name and the current standard sample concentration
                List<string> unique_standard_sample_names;
                List<double> standard_sample_concentrations;
                int numberOfUniqueStandardSamples;

                //get the unique standard sample names and concentrations
                numberOfUniqueStandardSamples = m_chipRun.GetStandardSampleNamesAndConcentrations(out unique_standard_sample_names, out standard_sample_concentrations);

                // The arrays are indexed [standard sample, assay]. After
                // CalculateStandardSampleMeanAndVariance the first holds the mean Ct, the second
                // the standard deviation and the third the number of good chambers.
                double[,] standard_sample_mean_array = new double[numberOfUniqueStandardSamples, numberOfUniqueAssays];
                double[,] standard_sample_variance_array = new double[numberOfUniqueStandardSamples, numberOfUniqueAssays];
                double[,] standard_container_count_array = new double[numberOfUniqueStandardSamples, numberOfUniqueAssays];
                //calculate the mean and variance of the good reference ct for each pair of standard sample and assay. 
                CalculateStandardSampleMeanAndVariance(standard_sample_mean_array, standard_sample_variance_array, standard_container_count_array,
                    dManual,
                    dct,
                    probeTypeName,
                    colorPaired, probeReagentNames, numberOfUniqueAssays,
                    unique_standard_sample_names, standard_sample_concentrations, numberOfUniqueStandardSamples);

                //calculate calibration model coefficients for the current assay
                for (int uniqueAssayIndex = 0; uniqueAssayIndex < numberOfUniqueAssays; uniqueAssayIndex++)
                {
                    string probeReagentName = probeReagentNames[uniqueAssayIndex];
                    GeneralMatrix matrix_soln;
                    // Any exception from counting or solving, including one raised by the matrix
                    // solve, leaves zero coefficients for this assay instead of failing the whole
                    // step.
                    try
                    {
                        //count the rank of the chamber
                        int rankCount = CountRank(standard_container_count_array, standard_sample_concentrations, uniqueAssayIndex, numberOfUniqueStandardSamples);
                        // if there are at least 2 valid standards, 
                        if (rankCount >= numberOfCoeffients)
                        {
                            //solve the least square problem
                            matrix_soln = SolveLeastSquaresByAssay(standard_sample_mean_array, standard_sample_variance_array, standard_container_count_array,
                                uniqueAssayIndex,
                                rankCount,
                                probeTypeName, probeReagentName,
                                unique_standard_sample_names, standard_sample_concentrations, numberOfUniqueStandardSamples);

                            // The solution is a 2x1 column: row 0 is the slope cM against
                            // log10(concentration), row 1 the intercept cP.
                            double cM = matrix_soln.Array[0][0];
                            double cP = matrix_soln.Array[1][0];

                            dcal.m_data[uniqueAssayIndex][cMinusOffset] = cM;
                            dcal.m_data[uniqueAssayIndex][1 + cMinusOffset] = cP;
                        }
                        else
                        {
                            // Fewer than two usable standards cannot fix a line, so both
                            // coefficients are set to zero; CalibrationModelApplication reports -1
                            // for chambers whose cM is zero.
                            dcal.m_data[uniqueAssayIndex][cMinusOffset] = 0;
                            dcal.m_data[uniqueAssayIndex][1 + cMinusOffset] = 0;
                        }
                    }
                    catch
                    {
                        dcal.m_data[uniqueAssayIndex][cMinusOffset] = 0;
                        dcal.m_data[uniqueAssayIndex][1 + cMinusOffset] = 0;
                    }
                }
            }
            return eAnalysisERROR.PASSED;
        }

        /// <summary>
        /// The outer array is reallocated only when the assay count differs from m_iNumXWells;
        /// otherwise the existing outer array is reused and must already have numberOfAssays rows.
        /// Every row is replaced by a fresh array of totalNumberOfCoefficients zeros, so no old
        /// coefficients survive.
        /// </summary>
        private void InitializeCalibrationModelData(C2DCalibrationModel calibModel, int numberOfAssays, int totalNumberOfCoefficients)
        {
            if (numberOfAssays != m_iNumXWells)
                calibModel.m_data = new double[numberOfAssays][];

            for (int u = 0; u < numberOfAssays; u++)
            {
                calibModel.m_data[u] = new double[totalNumberOfCoefficients];
                for (int index = 0; index < totalNumberOfCoefficients; index++)
                    calibModel.m_data[u][index] = 0;
            }
        }
        
        /// <summary>
        /// Merge values from reference standard chambers that belong to the same standard sample
        /// </summary>        
        private void CalculateStandardSampleMeanAndVariance(double[,] meanArray, double[,] varArray, double[,] countArray,
            C1D2DByte Manual, C1D2DDouble ctValues, string probeTypeName, 
            int color, List<string> probeReagentNames, int numberOfUniqueAssays,
            List<string> standardSampleNames, List<double> standardSampleConcentrations, int numberOfUniqueStandardSamples)
        {
            // For each assay and standard sample pair, the chambers are those matching probe,
            // reagent, standard name and concentration. Only chambers that pass the ManualPass
            // test and have a Ct other than 999 contribute to the sum, sum of squares and count.
            for (int assayIndex = 0; assayIndex < numberOfUniqueAssays; assayIndex++)
            {
                for (int sampleIndex = 0; sampleIndex < numberOfUniqueStandardSamples; sampleIndex++)
                {
                    string standardSampleName = standardSampleNames[sampleIndex];
                    double concentration = standardSampleConcentrations[sampleIndex];
                    string probeReagentName = probeReagentNames[assayIndex];

                    //get matched reference chamber locations
                    //based on matched probe name and probe reagent name, sample name(standard sample), and concentration
                    List<System.Drawing.Point> referenceChamberList = m_chipRun.GetMatchedChamberLocations(
                        probeTypeName, probeReagentName, standardSampleName, concentration);

                    // Cells are reset here, so the caller's freshly allocated arrays need no
                    // clearing.
                    meanArray[sampleIndex, assayIndex] = 0;
                    varArray[sampleIndex, assayIndex] = 0;
                    countArray[sampleIndex, assayIndex] = 0;
                    //for each matched reference chamber 
                    foreach (System.Drawing.Point p in referenceChamberList)
                    {
                        int x = p.X;
                        int y = p.Y;
                        //if the chamber is manually passed
                        if ((Manual.m_data[color].m_data[x, y] & (byte)eChamberCallAttribute.ManualPass) == 1)
                        {
                            double ct = ctValues.m_data[color].m_data[x, y];
                            //and ct value is within valid range
                            if (!ApproximatelyEqual(ct, 999))
                            {
                                //calculate the accumulated mean, variance and count
                                meanArray[sampleIndex, assayIndex] += ct;
                                varArray[sampleIndex, assayIndex] += ct * ct;
                                countArray[sampleIndex, assayIndex] += 1;
                            }
                        }
                    }

                    //when there is more than 1 good reference ct for the current standard sample and assay
                    if (countArray[sampleIndex, assayIndex] > 1)
                    {
                        // With n > 1, the sum of squares becomes the population standard deviation
                        // sqrt((Σct² - (Σct)²/n)/n), and the sum becomes the mean. Example: Cts 20
                        // and 22 give Σ = 42 and Σ² = 884; 884 - 882 = 2, 2/2 = 1, so std is 1 and
                        // the mean is 21. With n = 1 the cells keep the raw Ct and its square, and
                        // with n = 0 they stay zero; SolveLeastSquaresByAssay reads the spread
                        // only when n > 1.
                        varArray[sampleIndex, assayIndex] -= (meanArray[sampleIndex, assayIndex] * meanArray[sampleIndex, assayIndex] / countArray[sampleIndex, assayIndex]);
                        varArray[sampleIndex, assayIndex] /= countArray[sampleIndex, assayIndex];
                        varArray[sampleIndex, assayIndex] = Math.Sqrt(varArray[sampleIndex, assayIndex]);
                        meanArray[sampleIndex, assayIndex] /= countArray[sampleIndex, assayIndex];
                    }
                }
            }
        }

        /// <summary>
        /// Count the valid matrix for regression analysis (no nan, greate than zero) 
        /// </summary>        
        private int CountRank(double[,] countArray, List<double> standardSampleConcentrations,
            int uniqueAssayIndex, int numberOfUniqueStandardSamples)
        {
            // This counts the standards of this assay that have at least one good chamber and a
            // positive concentration. SolveLeastSquaresByAssay uses the same filter to pick its
            // rows, so the count equals the number of rows it fills.
            int rankCount = 0;
            for (int sampleIndex = 0; sampleIndex < numberOfUniqueStandardSamples; sampleIndex++)
            {
                double concentration = standardSampleConcentrations[sampleIndex];
                if ((countArray[sampleIndex, uniqueAssayIndex] != 0) && (concentration > 0))
                    rankCount += 1;
            }
            return rankCount;
        }
        
        /// <summary>
        /// Find the least square solution of the problem A x = B for each probe reagent type
        /// within loop for each probe type basis
        /// where A is the matrix of [ log(conc)  1 ] for each standard sample concentration (concentration is neither 0 or negative)
        /// where A is weighted by 1/sqrt(std) * count, std is the standard deviation of reference ct value for each standard sample, and count is the number of good reference ct for each standard sample
        /// x is the calibration coefficients, y = cM log(conc) + cP
        /// B is the mean of reference ct value for each standard sample
        /// B is weighted by 1/sqrt(std) * count, std is the standard deviation of reference ct value for each standard sample, and count is the number of good reference ct for each standard sample
        /// </summary>        
        private GeneralMatrix SolveLeastSquaresByAssay(double[,] meanArray, double[,] varArray, double[,] countArray,
            int uniqueAssayIndex, int rankCount, string probeTypeName, string probeReagentName, List<string> standardSampleNames, List<double> standardSampleConcentrations, int numberOfUniqueStandardSamples)
        {
            // A is rankCount x 2 and B is rankCount x 1. r advances only for rows that pass the
            // filter below, and it reaches exactly rankCount because CountRank applies the same
            // test.
            GeneralMatrix A = new GeneralMatrix(rankCount, 2);
            GeneralMatrix B = new GeneralMatrix(rankCount, 1);
            int r = 0;
            for (int sampleIndex = 0; sampleIndex < numberOfUniqueStandardSamples; sampleIndex++)
            {
                string standardSampleName = standardSampleNames[sampleIndex];
                double concentration = standardSampleConcentrations[sampleIndex];

                //get reference chamber indexes: no need
                List<System.Drawing.Point> referenceChamberList = m_chipRun.GetMatchedChamberLocations(
                    probeTypeName, probeReagentName, standardSampleName, concentration);

                // This skips standards with no good chamber or with a non-positive concentration,
                // whose log10 would be undefined.
                if (((countArray[sampleIndex, uniqueAssayIndex]) == 0) || (concentration <= 0))
                    continue;          

                // The weight is count divided by the square root of the varArray value, which
                // holds a standard deviation here; it applies only when count > 1 and that value
                // is positive. Example: count 4 and std 0.25 give 4 / 0.5 = 8. Otherwise the row
                // keeps weight 1.
                double wei = 1;
                if ((countArray[sampleIndex, uniqueAssayIndex] > 1) && (varArray[sampleIndex, uniqueAssayIndex] > 0))
                {
                    wei = 1 / Math.Sqrt(varArray[sampleIndex, uniqueAssayIndex]) * countArray[sampleIndex, uniqueAssayIndex];
                }
                // Row r is wei·[log10(conc), 1] with target wei·mean Ct, so the fit is mean Ct ≈
                // cM·log10(conc) + cP. Example: concentration 1000 contributes log10 = 3 in the
                // first column.
                A.Array[r][0] = wei * Math.Log10(concentration);
                A.Array[r][1] = wei * 1;
                B.Array[r][0] = wei * meanArray[sampleIndex, uniqueAssayIndex];
                r++;
            }
            // DotNetMatrix's Inverse solves against the identity and uses QR when A has more rows
            // than columns, so A.Inverse() * B is the least-squares [cM; cP]. With exactly two
            // rows it is the exact solution, and a rank-deficient A throws, which the caller turns
            // into zero coefficients.
            return (A.Inverse() * B);
        }

        /// <summary>
        /// FIVE_PARAMETERS_REGRESSION
        /// </summary>
        private eAnalysisERROR FiveParametersRegression(int NPT, ref double[] initial, int N, double[] xdata, double[] ydata)
        {
            return eAnalysisERROR.PASSED;
        }

        #endregion

        #region Reagent finder

        /// <summary>
        /// Apply calibrated model CalibModel[x, y] + CalibModel[2x-1, 2y-1] * log(ct) to all chambers with a valid Ct
        /// </summary>        
        public eAnalysisERROR CalibrationModelApplication(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // input[5] is a model in the layout CalibrationModelComputation writes, and input[6]
            // holds Ct per color. output[0] receives one quantity per chamber for colors 1 upward.
            C2DString pdx_probe_BaseToProcess = (C2DString)input[0];
            C2DString p2dsx_probe_FRToProcess = (C2DString)input[1];

            C2DDouble p2dlf_refChamberCorrected = (C2DDouble)input[2];

            C1D2DString dcch_reagentNames = (C1D2DString)input[3];
            C1D2DString dcch_sampleNames = (C1D2DString)input[4];
            C2DCalibrationModel dcal = (C2DCalibrationModel)input[5];
            C1D2DDouble dct = (C1D2DDouble)input[6];

            C1D2DDouble dcq = (C1D2DDouble)output[0];

            //each color share the same calibration model with 2 coefficients
            int numberOfCoeffients = 2;

            ChipAssaysIterator chipAssaysIterator = this.m_chipRun.ChipAssaysIterator;
            int numberOfAssays = chipAssaysIterator.NumberOfAssays;
            int numberOfSamplesPerAssay = chipAssaysIterator.NumberOfSamplesPerAssay;

            // Output arrays for missing colors are created with the chip's well dimensions;
            // existing ones are reused as they are.
            ArrayList pser_output_array_initializer = new ArrayList();
            pser_output_array_initializer.Add(this.m_iNumXWells);
            pser_output_array_initializer.Add(this.m_iNumYWells);

            //create the output arrays of all colors
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                if (dcq.m_data[color] == null)
                {
                    dcq.m_data[color] = new C2DDouble(pser_output_array_initializer);
                    dcq.m_data[color].Init();
                }
            }

            //Return if the uploaded chip library does not contain standards
            if (!m_chipRun.SampleContainStandards())
                return eAnalysisERROR.PASSED;

            // Returning before this loop for runs without standards leaves the output arrays as
            // created or as passed in.
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                // Reagent names come from probeTypeArray[color-1], and the coefficients of data
                // color c sit at offset (c-1)*2, the same pair layout the computation writes.
                List<string> reagentNames = this.m_chipRun.GetReagentNames(m_chipRun.probeTypeArray[color-1].Name);
                int cMinusOffset = (color-1) * numberOfCoeffients;

                //set iterator order
                ChipIteratorOrdering order = chipAssaysIterator.Ordering;
                // The shared iterator's ordering is switched for this walk and put back after each
                // color, so later users of ChipAssaysIterator see their previous ordering again.
                chipAssaysIterator.Ordering = ChipIteratorOrdering.ColumnsByRows;

                //iterator over all assays
                foreach (AssayChambersIterator assayIterator in chipAssaysIterator)
                {
                    // GetModelIndex maps the assay's inlet to the reagent's position in
                    // reagentNames, which is the model row. IndexOf gives -1 when the name is
                    // absent, and indexing dcal with -1 throws.
                    int modelIndex = GetModelIndex(reagentNames, m_chipRun.probeTypeArray[color-1].Name, assayIterator.AssayInletIndex);

                    //iterator over the assays samples
                    foreach (Point pos in assayIterator)
                    {
                        int x = pos.X;
                        int y = pos.Y;
                        double ct = dct.m_data[color].m_data[x, y];

                        // ApproximatelyEqual is used instead of == for the floating comparison
                        // against 999.
                        if (!ApproximatelyEqual(ct, 999))
                        {
                            double cM = dcal.m_data[modelIndex][cMinusOffset];
                            double cP = dcal.m_data[modelIndex][1 + cMinusOffset];

                            double q = -1;

                            // This inverts Ct = cM·log10(q) + cP as q = 10^((Ct - cP)/cM), with
                            // the exponent clamped to [-100, 100] so Math.Pow stays finite.
                            // Example: cM -3.3, cP 35 and Ct 28.4 give (28.4 - 35)/-3.3 = 2, so q
                            // = 100. A zero slope leaves q at -1.
                            if (Math.Abs(cM) > 0)
                            {
                                q = (1 / cM) * (ct - cP);
                                q = Math.Min(100, q);
                                q = Math.Max(-100, q);

                                //convert to linear space
                                q = Math.Pow(10, q);
                            }

                            dcq.m_data[color].m_data[x, y] = q;
                        }
                        else
                        {
                            //chambers without Ct are always reported as -1
                            dcq.m_data[color].m_data[x, y] = -1;
                        }
                    }
                }
                //restore iterator order
                chipAssaysIterator.Ordering = order;
            }
            return eAnalysisERROR.PASSED;
        }

        /// <summary>
        /// Return the index number for getting the correct calibration model values based on the reagent
        /// </summary>        
        private int GetModelIndex(List<string> reagent_names, string probe_name, int reagent_indx)
        {
            // GetReagentMixByInlet takes the 1-based inlet number, while
            // GetReagentNameByInletIndex takes the 0-based index. Without a reagent mix, the name
            // comes straight from the inlet; with one, the mix's reagent for this probe is used.
            // The result is the name's position in reagent_names, or -1.
            ReagentMix reagent_mix = m_chipRun.GetReagentMixByInlet(reagent_indx + 1);
            if (reagent_mix == null)
                return reagent_names.IndexOf(m_chipRun.GetReagentNameByInletIndex(reagent_indx, probe_name));
            else
                return reagent_names.IndexOf(reagent_mix.GetReagent(probe_name).Name);
        }

        #endregion

        #region Quality Metrics

        /// <summary>
        /// Similar to chamber uniformity old method, except varaition is measured as coeffienct of variation (std/mean)
        /// </summary>        
        public eAnalysisERROR Quality_ChamberUniformityByCV(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //input
            C2D2DBoxData p2dx_Level = (C2D2DBoxData)input[0];
            //output
            C1D2DDouble p23df_qualityfiltertemp = (C1D2DDouble)output[0];

            // The pars layout is shared by the quality methods: pars[0] and pars[1] are
            // thresholds, pars[2] and pars[3] a shoot range, and a negative end means all shoots.
            // The score below is taken from the first shoot only.
            int start = (int)pars[2];
            int end = (int)pars[3];
            if (end < 0)
                end = this.m_iNumShoots;

            //eparameters
            double th1 = (double)pars[0];
            double th2 = (double)pars[1];

            // This keeps th1 - th2 away from zero. When th2 is not clearly above th1, th1 is moved
            // just above th2, so for a positive th1 Den stays finite and the ramp collapses to a
            // step at th2.
            if (th2 - th1 < 0.000001 * th1)
                th1 = th2 + 0.000001 * th1;

            // Den is negative when th1 < th2, so (th - th2)*Den falls from 1 at th1 to 0 at th2.
            double Den = 1.0 / (th1 - th2);

            //create output array
            ArrayList outputArrayInitializer = new ArrayList();
            outputArrayInitializer.Add(this.m_iNumXWells);
            outputArrayInitializer.Add(this.m_iNumYWells);

            //initialize the output quality values to zero
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                if (p23df_qualityfiltertemp.m_data[color] == null)
                {
                    p23df_qualityfiltertemp.m_data[color] = new C2DDouble(outputArrayInitializer);
                    p23df_qualityfiltertemp.m_data[color].Init();
                }
            }

            //compute coefficent of variation of chambers on the first shoot
            int sless = 0;
            int level = 0;
            for (int x = 0; x < this.m_iNumXWells; x++)
            {
                for (int y = 0; y < this.m_iNumYWells; y++)
                {
                    // Only chambers found on shoot 0, level 0 with a nonzero ave are scored; the
                    // others keep whatever value the output already holds.
                    if (p2dx_Level.m_data[sless, level].m_data[x, y].bwellfound &&
                            p2dx_Level.m_data[sless, level].m_data[x, y].ave != 0)
                    {
                        // The CV here is stderrWell / ave. Example: with th1 0.05 and th2 0.15, CV
                        // 0.10 gives (0.10 - 0.15)/(0.05 - 0.15) = 0.5, CV 0.20 gives 0 and CV
                        // 0.02 gives 1.
                        double th = p2dx_Level.m_data[sless, level].m_data[x, y].stderrWell / p2dx_Level.m_data[sless, level].m_data[x, y].ave;
                        double v1;

                        if (th > th2)
                            v1 = 0;
                        else if (th < th1)
                            v1 = 1;
                        else
                            v1 = (th - th2) * Den;

                        //apply to all colors
                        for (int color = 1; color < this.m_iNumColors; color++)
                            p23df_qualityfiltertemp.m_data[color].m_data[x, y] = v1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// CV of background chambers averages across shoots should be small. CV calculated based on 1-stdev is used.
        /// Most noise comes from Filter wheel, not likely to be additive.
        /// </summary>        
        public eAnalysisERROR Quality_ReferenceStabilityByCV(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C1D2DDouble p23df_qualityfiltertemp = (C1D2DDouble)output[0];

            //create output array
            ArrayList outputArrayInitializer = new ArrayList();
            outputArrayInitializer.Add(this.m_iNumXWells);
            outputArrayInitializer.Add(this.m_iNumYWells);

            //initialize the output quality values to zero
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                if (p23df_qualityfiltertemp.m_data[color] == null)
                {
                    p23df_qualityfiltertemp.m_data[color] = new C2DDouble(outputArrayInitializer);
                    p23df_qualityfiltertemp.m_data[color].Init();
                }
            }

            int start = (int)pars[2];
            int end = (int)pars[3];
            if (end < 0)
                end = this.m_iNumShoots;

            // At least two shoots are needed, both to measure a spread and because the standard
            // deviation below divides by counts - 1.
            if (end - start < 2)
                return eAnalysisERROR.PASSED;

            //eparameters
            double th1 = (double)pars[0];
            double th2 = (double)pars[1];

            C2D2DBoxData p2dx_background = (C2D2DBoxData)input[0];

            double data, data2;
            int counts;

            double Mean, Var;
            double th;

            double diff;

            // This is the same ramp as the uniformity score: 1 below th1, 0 above th2 and linear
            // between.
            double Den = 1.0 / (th1 - th2);

            for (int x = 0; x < this.m_iNumXWells; x++)
            {
                for (int y = 0; y < this.m_iNumYWells; y++)
                {
                    data = 0;
                    data2 = 0;
                    counts = 0;

                    // The signal is ave - aveBg per shoot. The loop stops at the first shoot where
                    // the chamber is not found, and the chamber is scored only if every shoot in
                    // [start, end) was found.
                    for (int s = start; s < end; s++)
                    {
                        if (!p2dx_background.m_data[s, 0].m_data[x, y].bwellfound)
                            break;
                        else
                        {
                            counts++;
                            diff = p2dx_background.m_data[s, 0].m_data[x, y].ave - p2dx_background.m_data[s, 0].m_data[x, y].aveBg;
                            data += diff;
                            data2 += (diff * diff);
                        }
                    }

                    if (counts >= end - start)
                    {
                        Mean = data / counts;
                        // This is the sample standard deviation from the running sums, (Σd² -
                        // Σd·mean)/(n-1), stored in Var. Example: diffs 10, 12 and 14 give Σ = 36,
                        // Σ² = 440 and mean 12; (440 - 432)/2 = 4, std 2, CV 2/12 ≈ 0.167.
                        Var = Math.Sqrt((data2 - data * Mean) / (counts - 1));
                        // Means below 1e-6, including negative ones, are not scored, which avoids
                        // dividing by a near-zero mean; such chambers keep their previous value.
                        if (!(Mean < 0.000001))
                        {
                            th = Var / Mean;

                            double v1;
                            if (th > th2)
                                v1 = 0;
                            else if (th < th1)
                                v1 = 1;
                            else
                                v1 = (th - th2) * Den;

                            for (int color = 1; color < this.m_iNumColors; color++)
                                p23df_qualityfiltertemp.m_data[color].m_data[x, y] = v1;
                        }

                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// variation of the chambers across shoots should be small. simply the standard deviation 
        /// </summary>
        public eAnalysisERROR Quality_ChamberLocationConsistency(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // pars[2] and pars[3] give the shoot range [minIndx, maxIndx), and a negative maxIndx
            // means all m_iNumShoots shoots.
            int minIndx = (int)pars[2];
            int maxIndx = (int)pars[3];
            if (maxIndx < 0)
                maxIndx = this.m_iNumShoots;

            C1D2DDouble p23df_qualityfiltertemp = (C1D2DDouble)output[0];

            double th1 = (double)pars[0];
            double th2 = (double)pars[1];
            int shoot;

            C2D2DBoxData p2dx_background = (C2D2DBoxData)input[0];

            // The position buffers hold one entry per shoot in the range, indexed from 0, and are
            // reused for every chamber.
            double[] wellx = new double[(maxIndx - minIndx)];
            double[] welly = new double[(maxIndx - minIndx)];

            //create output array
            ArrayList outputArrayInitializer = new ArrayList();
            outputArrayInitializer.Add(this.m_iNumXWells);
            outputArrayInitializer.Add(this.m_iNumYWells);

            //initialize the output quality values to zero
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                if (p23df_qualityfiltertemp.m_data[color] == null)
                {
                    p23df_qualityfiltertemp.m_data[color] = new C2DDouble(outputArrayInitializer);
                    p23df_qualityfiltertemp.m_data[color].Init();
                }
            }

            double Den = 1.0 / (th1 - th2);
            double Var1 = 0;
            double Var2 = 0;
            double Var = 0;
            int counts = 0;

            //for each chamber location returns max standard deviation seen across shoots of the 2 lsqfit left, top curves
            for (int x = 0; x < this.m_iNumXWells; x++)
            {
                for (int y = 0; y < this.m_iNumYWells; y++)
                {
                    counts = 0;
                    // This collects wellx and welly for each shoot and stops at the first shoot
                    // where the chamber was not found. A chamber is scored only when all shoots in
                    // the range were found, so the buffers are then fully written for this
                    // chamber.
                    for (shoot = minIndx; shoot < maxIndx; shoot++)
                    {
                        if (!p2dx_background.m_data[shoot, 0].m_data[x, y].bwellfound)
                            break;
                        else
                        {
                            welly[shoot - minIndx] = p2dx_background.m_data[shoot, 0].m_data[x, y].welly;
                            wellx[shoot - minIndx] = p2dx_background.m_data[shoot, 0].m_data[x, y].wellx;
                            counts++;
                        }
                    }

                    if (counts >= maxIndx - minIndx)
                    {
                        // The wrapper takes its deviation argument by value and returns the
                        // result, so Var1 and Var2 are taken from the return values.
                        Var1 = m_chiprunWrapper.MaxDeviationFromFitting(wellx, minIndx, maxIndx, Var1);
                        Var2 = m_chiprunWrapper.MaxDeviationFromFitting(welly, minIndx, maxIndx, Var2);
                        // The score uses the larger of the two deviations, so a chamber is judged
                        // by its worse axis.
                        Var = Var1;
                        if (Var2 > Var)
                            Var = Var2;

                        double tv1 = 0;
                        // Example: th1 1, th2 3 and deviation 2 give (2 - 3)/(1 - 3) = 0.5; a
                        // deviation above 3 scores 0 and one below 1 scores 1.
                        if (Var > th2)
                        {
                            tv1 = 0;
                        }
                        else if (Var < th1)
                        {
                            tv1 = 1;
                        }
                        else
                        {
                            tv1 = (Var - th2) * Den;
                        }

                        //apply to all colors
                        for (int color = 1; color < this.m_iNumColors; color++)
                            p23df_qualityfiltertemp.m_data[color].m_data[x, y] = tv1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Scores chambers by the largest windowed slope of the log signal across shoots
        /// </summary>        
        public eAnalysisERROR Quality_AmplificationBySlope(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            int minIndx = (int)pars[2];
            int maxIndx = (int)pars[3];
            if (maxIndx < 0)
                maxIndx = this.m_iNumShoots;

            // nWindow defaults to 3, can be set through pars[4], and is raised to at least 2.
            int nWindow = 3;
            if (pars.Count > 4)
            {
                nWindow = (int)pars[4];
            }

            if (nWindow < 2)
            {
                nWindow = 2;
            }

            int color, x, y, shoot;
            C1D2DDouble p2dVal = (C1D2DDouble)output[0];

            double th1 = (double)pars[0];
            double th2 = (double)pars[1];

            // input[0] is indexed [shoot, color] and gives one value per chamber. xfit and yfit
            // hold one entry per shoot of the range plus one.
            C2D2DDouble p2dx_W = (C2D2DDouble)input[0];
            double[] xfit = new double[(maxIndx - minIndx + 1)];
            double[] yfit = new double[(maxIndx - minIndx + 1)];

            //create output array
            ArrayList outputArrayInitializer = new ArrayList();
            outputArrayInitializer.Add(this.m_iNumXWells);
            outputArrayInitializer.Add(this.m_iNumYWells);

            //initialize the output quality values to zero
            for (color = 1; color < this.m_iNumColors; color++)
            {
                if (p2dVal.m_data[color] == null)
                {
                    p2dVal.m_data[color] = new C2DDouble(outputArrayInitializer);
                    p2dVal.m_data[color].Init();
                }
            }

            double xTemp;
            // Thresholds are compared in log10 space. Example: th1 0.1 and th2 0.01 give temp1 -1,
            // temp2 -2 and Den 1, so a windowed slope of -1.5 scores 0.5.
            double temp2 = Math.Log10(th2);
            double temp1 = Math.Log10(th1);
            double Den = 1.0 / (temp1 - temp2);

            for (color = 1; color < this.m_iNumColors; color++)
            {
                for (x = 0; x < this.m_iNumXWells; x++)
                    for (y = 0; y < this.m_iNumYWells; y++)
                    {
                        int yless = color;

                        // Ranges shorter than two shoots are skipped, leaving the chamber's score
                        // as it was.
                        if ((maxIndx - minIndx) < 2)
                        {
                            continue;
                        }
                        else
                        {
                            shoot = minIndx;
                            while (shoot < maxIndx)
                            {
                                // Signal values at or below 1e-6 are raised to 1e-6 before log10,
                                // so the log never sees zero or negatives and bottoms out at -6.
                                xTemp = p2dx_W.m_data[shoot, yless].m_data[x, y];
                                if (xTemp <= 0.000001) xTemp = 0.000001;
                                yfit[shoot - minIndx] = Math.Log10(xTemp);
                                shoot++;
                            }

                            // xfit[i] becomes the central difference (yfit[i+1] - yfit[i-1]) / 2
                            // for i from 1 up to the range length minus one; xfit[0] is not
                            // written.
                            double maxDer = 0;
                            shoot = 1;
                            while (shoot < (maxIndx - minIndx))
                            {
                                xfit[shoot] = (yfit[shoot + 1] - yfit[shoot - 1]) / (2);
                                if (xfit[shoot] > maxDer)
                                    maxDer = xfit[shoot];
                                shoot++;
                            }

                            double maxDer2 = 0;
                            // The windowed pass starts its best value from 0. Only a window whose
                            // average beats the current best, and in which at least nWindow - 1
                            // slopes reach temp2, can raise it.
                            maxDer = 0;

                            // The range must exceed nWindow by at least one shoot, otherwise the
                            // chamber keeps its previous score. Example: 10 shoots and nWindow 3
                            // give window starts 1 to 6, covering slopes 1 to 8.
                            if ((maxIndx - minIndx - nWindow) >= 1)
                            {
                                shoot = 1;
                                while (shoot < (maxIndx - minIndx - nWindow))
                                {
                                    maxDer2 = 0;
                                    int miniCounts = 0;
                                    for (int shootMini = shoot; shootMini < (shoot + nWindow); shootMini++)
                                    {
                                        maxDer2 += xfit[shootMini];
                                        if (xfit[shootMini] >= temp2)
                                            miniCounts++;
                                    }
                                    maxDer2 /= nWindow;
                                    if ((maxDer < maxDer2) && (miniCounts >= (nWindow - 1)))
                                    {
                                        maxDer = maxDer2;
                                    }
                                    shoot++;
                                }

                                // Mapping: a best slope above temp1 scores 1, one below temp2
                                // scores 0, and values between are linear.
                                if (maxDer > temp1)
                                {
                                    xTemp = 1;
                                }
                                else if (maxDer < temp2)
                                {
                                    xTemp = 0;
                                }
                                else
                                {
                                    xTemp = (maxDer - temp2) * Den;
                                }

                                p2dVal.m_data[color].m_data[x, y] = xTemp;
                            }
                        }
                    }
            }
            return eAnalysisERROR.PASSED;
        }

        /// <summary>
        /// Scores chamber brightness against the local background on the first shoot
        /// </summary>        
        public eAnalysisERROR Quality_BrightnessByStdLocalBackground(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //create output array
            ArrayList outputArrayInitializer = new ArrayList();
            outputArrayInitializer.Add(this.m_iNumXWells);
            outputArrayInitializer.Add(this.m_iNumYWells);

            // pars[2] and pars[3] are read in the shared layout, but the box data scored below is
            // the one at indexes [0, 0].
            int startImage = (int)pars[2];
            int endImage = (int)pars[3];
            if (endImage < 0)
                endImage = this.m_iNumShoots;

            double th1 = (double)pars[0];
            double th2 = (double)pars[1];

            C2D2DBoxData p23dfBoxData = (C2D2DBoxData)input[0];
            C1D2DDouble p23df_qualityfiltertemp = (C1D2DDouble)output[0];

            //initialize the output quality values to zero
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                if (p23df_qualityfiltertemp.m_data[color] == null)
                {
                    p23df_qualityfiltertemp.m_data[color] = new C2DDouble(outputArrayInitializer);
                    p23df_qualityfiltertemp.m_data[color].Init();
                }
            }

            //define wells values as their local background             
            int start = 0, end = 0;
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                // DimWell receives the same box data and thresholds for every color and writes
                // into that color's output array by ref.
                DimWell(p23dfBoxData.m_data[start, end], th1, th2, ref p23df_qualityfiltertemp.m_data[color]);
            }

            return eAnalysisERROR.PASSED;
        }
        
        public eAnalysisERROR QualityScore_MinimumOfFour(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            //create output array
            ArrayList outputArrayInitializer = new ArrayList();
            outputArrayInitializer.Add(this.m_iNumXWells);
            outputArrayInitializer.Add(this.m_iNumYWells);

            // The four inputs are per-color score maps indexed [color][x, y], like the outputs of
            // the quality methods.
            C1D2DDouble p2d_chamberflags = (C1D2DDouble)input[0];
            C1D2DDouble p2d_ctlogconsistency = (C1D2DDouble)input[1];
            C1D2DDouble p2d_fovflag = (C1D2DDouble)input[2];
            C1D2DDouble p2d_NTCflag = (C1D2DDouble)input[3];
            C1D2DDouble p2dQF = (C1D2DDouble)output[0];

            //initialize the output quality values to zero
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                // Unlike the quality methods, this always replaces the output arrays, so earlier
                // results for colors 1 upward are discarded; color 0 is left untouched.
                p2dQF.m_data[color] = new C2DDouble(outputArrayInitializer);
                p2dQF.m_data[color].Init();
            }

            double minValue;
            for (int color = 1; color < this.m_iNumColors; color++)
            {
                for (int x = 0; x < this.m_iNumXWells; x++)
                {
                    for (int y = 0; y < this.m_iNumYWells; y++)
                    {
                        // Starting from 1 caps the result, so the score is min(1, four inputs).
                        // Example: 0.9, 0.4, 1 and 0.7 give 0.4.
                        minValue = 1;
                        if (p2d_ctlogconsistency.m_data[color].m_data[x, y] < minValue)
                            minValue = p2d_ctlogconsistency.m_data[color].m_data[x, y];
                        if (p2d_chamberflags.m_data[color].m_data[x, y] < minValue)
                            minValue = p2d_chamberflags.m_data[color].m_data[x, y];
                        if (p2d_fovflag.m_data[color].m_data[x, y] < minValue)
                            minValue = p2d_fovflag.m_data[color].m_data[x, y];
                        if (p2d_NTCflag.m_data[color].m_data[x, y] < minValue)
                            minValue = p2d_NTCflag.m_data[color].m_data[x, y];

                        p2dQF.m_data[color].m_data[x, y] = minValue;
                    }
                }
            }

            return eAnalysisERROR.PASSED;
        }
        #endregion
    }
}

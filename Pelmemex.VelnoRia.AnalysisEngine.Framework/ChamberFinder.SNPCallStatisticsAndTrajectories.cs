using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using System;
using System.Collections;
using System.Drawing;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        #region Public methods

        /// <summary>
        /// Calculates per assay SNP call statistics i.e. call rate and mean confidence.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pars"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public eAnalysisERROR SNPCallStatistics(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            #region setup and reset

            // Inputs are read by position: final calls, automatic calls and automatic confidence
            // are required. The other five entries are read only when the list holds more than
            // three items.
            C2DInt snpFinalCalls = (C2DInt)input[0];
            C2DInt snpAutoCalls = (C2DInt)input[1];
            C2DDouble snpAutoConfidence = (C2DDouble)input[2];

            C1D2DDouble snpRatioDataNormalized = null;
            C2DInt snpManualCalls = null;
            C2DString sampleType = null;
            bool badChamberDataExists = false;
            C2DClusterModel snpClusterModel = null;
            C2DBool badChambers = null;
            // The extra inputs are used only by CalculateNTCConfidence. With a three-item input
            // they stay null and badChamberDataExists stays false.
            if (input.Count > 3)
            {
                snpRatioDataNormalized = (C1D2DDouble)input[3];
                snpManualCalls = (C2DInt)input[4];
                sampleType = (C2DString)input[5];
                badChamberDataExists = true;
                badChambers = (C2DBool)input[6];
                snpClusterModel = (C2DClusterModel)input[7];
            }

            int numAssays = this.ChipAssaysIterator.NumberOfAssays;

            // Each output is resized to one entry per assay. The totals below are built with +=,
            // so each entry must start at zero. snpCallRate first holds a count of genotype calls
            // and is turned into a percentage after the chamber loop.
            C1DDouble snpCallRate = (C1DDouble)output[0];
            this.ModifyOutputC1DDoubleDimension(snpCallRate, numAssays);

            C1DDouble snpCallConf = (C1DDouble)output[1];
            this.ModifyOutputC1DDoubleDimension(snpCallConf, numAssays);

            C1DInt snpCall11 = (C1DInt)output[2];
            this.ModifyOutputC1DIntDimension(snpCall11, numAssays);

            C1DInt snpCall12 = (C1DInt)output[3];
            this.ModifyOutputC1DIntDimension(snpCall12, numAssays);

            C1DInt snpCall22 = (C1DInt)output[4];
            this.ModifyOutputC1DIntDimension(snpCall22, numAssays);

            C1DInt snpCallNTC = (C1DInt)output[5];
            this.ModifyOutputC1DIntDimension(snpCallNTC, numAssays);

            C1DInt snpCallNoCall = (C1DInt)output[6];
            this.ModifyOutputC1DIntDimension(snpCallNoCall, numAssays);

            C1DInt snpCallInvalid = (C1DInt)output[7];
            this.ModifyOutputC1DIntDimension(snpCallInvalid, numAssays);

            C1DDouble ntcConfidence = null;
            // The ninth output, NTC confidence, is optional. When it is absent, the NTC pass at
            // the end is skipped.
            if (output.Count > 8)
            {
                ntcConfidence = (C1DDouble)output[8];
                this.ModifyOutputC1DDoubleDimension(ntcConfidence, numAssays);
            }
            #endregion

            // This is the nominal number of chambers per assay from the iterator, not a count of
            // chambers visited. It is the starting point for the call-rate denominator.
            int numPoints = this.ChipAssaysIterator.NumberOfSamplesPerAssay;



            this.ForEachAssay(
                (int snp, AssayChambersIterator assayChambersIterator) =>
                {
                    int validCount = 0;

                    // Each point is a grid coordinate into the call and confidence arrays for one
                    // chamber of the current assay.
                    foreach (Point point in assayChambersIterator)
                    {
                        int x = point.X;
                        int y = point.Y;
                        // Only codes 0–2 count toward the call rate. Codes 3, 4 and 5 go to the
                        // NTC, no-call and invalid tallies, and any other value is counted
                        // nowhere.
                        if (snpFinalCalls.m_data[x, y] == 0)
                        {
                            snpCall11.m_data[snp] += 1;
                            snpCallRate.m_data[snp] += 1;
                        }
                        else if (snpFinalCalls.m_data[x, y] == 1)
                        {
                            snpCall12.m_data[snp] += 1;
                            snpCallRate.m_data[snp] += 1;
                        }
                        else if (snpFinalCalls.m_data[x, y] == 2)
                        {
                            snpCall22.m_data[snp] += 1;
                            snpCallRate.m_data[snp] += 1;
                        }
                        else if (snpFinalCalls.m_data[x, y] == 3)
                        {
                            snpCallNTC.m_data[snp] += 1;
                        }
                        else if (snpFinalCalls.m_data[x, y] == 4)
                        {
                            snpCallNoCall.m_data[snp] += 1;
                        }
                        else if (snpFinalCalls.m_data[x, y] == 5)
                        {
                            snpCallInvalid.m_data[snp] += 1;
                        }

                        // The mean confidence adds the automatic confidence of chambers whose
                        // final call matches a genotype automatic call. Chambers where the final
                        // call moved away from a genotype automatic call add to the divisor but
                        // not the sum. Example: agreeing chambers at 90 and 80 plus one overridden
                        // chamber give (90+80)/3 ≈ 56.67.
                        if ((snpFinalCalls.m_data[x, y] == snpAutoCalls.m_data[x, y]) && (snpFinalCalls.m_data[x, y] != 4) && (snpFinalCalls.m_data[x, y] != 5) && (snpFinalCalls.m_data[x, y] != 3))
                        {
                            snpCallConf.m_data[snp] += snpAutoConfidence.m_data[x, y];
                            validCount += 1;
                        }
                        else if ((snpFinalCalls.m_data[x, y] != snpAutoCalls.m_data[x, y]) && (snpAutoCalls.m_data[x, y] != 4) && (snpAutoCalls.m_data[x, y] != 5) && (snpAutoCalls.m_data[x, y] != 3))
                        {
                            validCount += 1;
                        }
                    }

                    // The denominator drops NTC and invalid chambers but keeps no-calls. For
                    // example, 48 chambers with 4 NTC and 2 invalid give 42, so 38 genotype calls
                    // yield 100*38/42 ≈ 90.48.
                    int upied = numPoints-snpCallNTC.m_data[snp]-snpCallInvalid.m_data[snp];
                    // A zero or negative denominator sets the rate to 0 instead of dividing.
                    if (upied > 0)
                    {
                        snpCallRate.m_data[snp] = 100.0 * snpCallRate.m_data[snp] / upied;
                    }
                    else
                    {
                        snpCallRate.m_data[snp] = 0;
                    }
                    // With no qualifying chamber, the mean confidence is reported as 0.
                    if (validCount > 0)
                    {
                        snpCallConf.m_data[snp] = snpCallConf.m_data[snp] / validCount;
                    }
                    else
                    {
                        snpCallConf.m_data[snp] = 0;
                    }

                    return true;
                });

            // This runs after the per-assay means are complete. It overwrites snpAutoConfidence at
            // good NTC chambers, so those new values do not reach the means above.
            if (IsGlobalNTCNormalization() && ntcConfidence != null)
            {
                CalculateNTCConfidence(snpAutoConfidence, snpRatioDataNormalized, snpManualCalls, sampleType,
                    badChamberDataExists,badChambers,snpClusterModel, ntcConfidence);
            }

            return eAnalysisERROR.E_SUCCESS;
        }

        /// <summary>
        /// For each assay, scores every chamber accepted by IsGoodNTC against the global NTC center
        /// and the assay's three predicted cluster centers. It writes each score back into
        /// snpAutoConfidence and keeps the assay's lowest score in ntcConfidence.
        /// </summary>
        private void CalculateNTCConfidence(C2DDouble snpAutoConfidence, C1D2DDouble snpRatioDataNormalized, C2DInt snpManualCalls, C2DString sampleType,
            bool badChamberDataExists, C2DBool badChambers, C2DClusterModel snpClusterModel, C1DDouble ntcConfidence)
        {
            ForEachAssay(
                (int snp, AssayChambersIterator assayChambersIterator) =>
                {
                    // Elements 0 and 1 of each predicted center are used as its x and y
                    // coordinates in the ratio plane.
                    double[] XX = snpClusterModel.m_data[snp].m_predictedCenterXX;
                    double[] XY = snpClusterModel.m_data[snp].m_predictedCenterXY;
                    double[] YY = snpClusterModel.m_data[snp].m_predictedCenterYY;

                    // Starting at 100, the top of the 0–100 scale, means an assay with no good NTC
                    // chamber reports 100.
                    ntcConfidence.m_data[snp] = 100.0;

                    foreach (Point point in assayChambersIterator)
                    {
                        int x = point.X;
                        int y = point.Y;

                        if( IsGoodNTC(x,y,sampleType,snpManualCalls,badChamberDataExists,badChambers) )
                        {
                            // Normalized colors 1 and 2 are the chamber's x and y coordinates,
                            // matching the axes of the cluster centers.
                            double vx = snpRatioDataNormalized.m_data[1].m_data[x, y];
                            double vy = snpRatioDataNormalized.m_data[2].m_data[x, y];

                            double conf = CalculateNTCDataPointConfidence(vx, vy, XX, XY, YY);
                            snpAutoConfidence.m_data[x, y] = conf;

                            // Keeping the minimum makes the assay's NTC confidence equal to its
                            // worst-scoring good NTC chamber.
                            if ( ntcConfidence.m_data[snp] > conf)
                            {
                                ntcConfidence.m_data[snp] = conf;
                            }
                        }
                    }

                    return true;
                });
        }

        /// <summary>
        /// Returns 1/(1 + Σ (dNTC/dk)^3) over the three cluster centers k. A point on the NTC
        /// center scores 1, and the score falls toward 0 as the point moves closer to the clusters
        /// than to the NTC center. A point exactly on a cluster center makes that ratio infinite,
        /// giving 0.
        /// </summary>
        private double CalculateNTCDataPointConfidence(double vx, double vy, double [] XX, double [] XY, double [] YY )
        {
            double distNTC =
                EuclideanDistance(vx, vy, globalNTC_X, globalNTC_Y);
            double distA = EuclideanDistance(vx, vy, XX[0], XX[1]);
            double distB = EuclideanDistance(vx, vy, XY[0], XY[1]);
            double distC = EuclideanDistance(vx, vy, YY[0], YY[1]);

            // This exponent is applied to each distance ratio; a larger value makes the score
            // change more steeply as a ratio passes 1.
            double rScale = 3;

            // Example: if dNTC is half of each cluster distance, the score is 1/(1+3*0.125) =
            // 1/1.375 ≈ 0.7273.
            double confidence = 1.0 /
                 (
                 Math.Pow(1.0, rScale) +
                 Math.Pow(distNTC / (distA), rScale) +
                 Math.Pow(distNTC / (distB), rScale) +
                 Math.Pow(distNTC / (distC), rScale) 
                 )
                 ;

            // Clamping keeps the score inside [0, 1] before scaling.
            confidence = Math.Min(confidence, 1.0);
            confidence = Math.Max(confidence, 0.0);
            // Scales to 0–100 with two decimals, rounding half up by adding 0.5 before truncation.
            // For example, 0.72727 becomes 7273.2, then 7273, then 72.73.
            confidence = 10000.0 * confidence + 0.5;

            confidence = (double)(((int)(confidence)) / 100.0);

            return confidence;            
        }


        /// <summary>
        /// Calculates per sample SNP call statistics i.e. call rate and mean confidence.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pars"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public eAnalysisERROR SampleCallStatistics(ArrayList input,
            ArrayList pars, ref ArrayList output)
        {
            // Takes the same three required inputs as the per-assay version. The optional fourth
            // input, allele names, only affects the heterozygous ratio.
            C2DInt snpFinalCalls = (C2DInt)input[0];
            C2DInt snpAutoCalls = (C2DInt)input[1];
            C2DDouble snpAutoConfidence = (C2DDouble)input[2];
            C1D2DString alleleName = null;
            if (input.Count > 3)
            {
                alleleName = (C1D2DString)input[3];
            }

            // The per-sample outputs are sized by the well count in the chip definition.
            int numSamples = m_chipRun.chipDefinition.sampleContainer.iNumberOfWells;

            C1DDouble sampleCallRate = (C1DDouble)output[0];
            this.ModifyOutputC1DDoubleDimension(sampleCallRate, numSamples);

            C1DDouble sampleCallConf = (C1DDouble)output[1];
            this.ModifyOutputC1DDoubleDimension(sampleCallConf, numSamples);

            // The heterozygous-ratio output is optional and is filled only when present.
            C1DDouble sampleHetRatio = null;
            if (output.Count > 2)
            {
                sampleHetRatio = (C1DDouble)output[2];
                this.ModifyOutputC1DDoubleDimension(sampleHetRatio, numSamples);
            }

            // The nominal number of assays per sample is the starting point for the call-rate
            // denominator.
            int numPoints = this.ChipSamplesIterator.NumberOfAssaysPerSample;

            this.ForEachSample(
                (int sample, SampleChambersIterator sampleChambersIterator) =>
                {
                    int validCount = 0;
                    int ntcCount = 0;
                    int hetCount = 0;
                    int mutCount = 0;
                    foreach (Point point in sampleChambersIterator)
                    {
                        int x = point.X;
                        int y = point.Y;

                        // A chamber counts as a candidate variant when its color-1 allele name is
                        // longer than one character and starts with ">". Otherwise it is treated
                        // as wild type, including when no allele names were supplied.
                        bool wildType = true;
                        if (alleleName != null && alleleName.m_data[1].m_data[x, y] != null)
                        {
                            String name = alleleName.m_data[1].m_data[x, y];
                            if (name.Length > 1 && name.StartsWith(">"))
                            {
                                wildType = false; // candidate variant
                            }
                        }

                        // For wild-type assays code 2 counts as mutant, and for candidate variants
                        // code 0 does; code 1 always counts as heterozygous. Unlike the per-assay
                        // statistics, code 3 counts as a call here, only code 5 leaves the
                        // denominator, and code 4 is in neither.
                        if (snpFinalCalls.m_data[x, y] == 0)
                        {
                            sampleCallRate.m_data[sample] += 1;
                            if (!wildType)
                                mutCount += 1;

                        }
                        else if (snpFinalCalls.m_data[x, y] == 1)
                        {
                            sampleCallRate.m_data[sample] += 1;
                            hetCount += 1;
                        }
                        else if (snpFinalCalls.m_data[x, y] == 2)
                        {
                            sampleCallRate.m_data[sample] += 1;
                            if (wildType)
                                mutCount += 1;
                        }
                        else if (snpFinalCalls.m_data[x, y] == 3)
                        {
                            sampleCallRate.m_data[sample] += 1;
                        }
                        else if (snpFinalCalls.m_data[x, y] == 5)
                        {
                            // 5 = invalid call
                            ntcCount += 1;
                        }

                        // Same confidence rule as the per-assay statistics: overridden genotype
                        // auto-calls raise the divisor without adding confidence.
                        if ((snpFinalCalls.m_data[x, y] == snpAutoCalls.m_data[x, y]) && (snpFinalCalls.m_data[x, y] != 4) && (snpFinalCalls.m_data[x, y] != 5) && (snpFinalCalls.m_data[x, y] != 3))
                        {
                            sampleCallConf.m_data[sample] += snpAutoConfidence.m_data[x, y];
                            validCount += 1;
                        }
                        else if ((snpFinalCalls.m_data[x, y] != snpAutoCalls.m_data[x, y]) && (snpAutoCalls.m_data[x, y] != 4) && (snpAutoCalls.m_data[x, y] != 5) && (snpAutoCalls.m_data[x, y] != 3))
                        {
                            validCount += 1;
                        }
                    }

                    // Example: 96 assays per sample with 3 code-5 chambers and 90 calls give
                    // 100*90/93 ≈ 96.77.
                    int occupied = numPoints - ntcCount;

                    if (occupied > 0)
                    {
                        sampleCallRate.m_data[sample] = 100.0 * sampleCallRate.m_data[sample] / occupied;
                    }
                    else
                    {
                        sampleCallRate.m_data[sample] = 0;
                    }

                    if (validCount > 0)
                    {
                        sampleCallConf.m_data[sample] = sampleCallConf.m_data[sample] / validCount;
                    }
                    else
                    {
                        sampleCallConf.m_data[sample] = 0;
                    }

                    // This is heterozygous calls divided by mutant calls; for example, 6
                    // heterozygous and 4 mutant give 1.5. With neither kind the value is 1, and
                    // with heterozygous but no mutant calls it is 999.
                    if (sampleHetRatio != null)
                    {
                        if( mutCount == 0 && hetCount == 0 )
                        {
                            sampleHetRatio.m_data[sample] = 1;
                        }
                        else if (mutCount == 0 )
                        {
                            sampleHetRatio.m_data[sample] = 999;
                        }
                        else
                        {
                            sampleHetRatio.m_data[sample] = ((double)hetCount) / ((double)mutCount);
                        }
                    }
                    return true;

                });
            return eAnalysisERROR.E_SUCCESS;
        }
        // Trajectory

        // Calculate Cluster Trajectory
        // pars - no parameters
        // input:
        //      SNPFinalCalls[NumXWells,NumYWells]
        //      SNPRatioData[NSHOOTFiles][NumColors][NumXWells][NumYWells]
        // output:
        //      SNPClusterTrajectory[NSHOOTFiles][NumAssays][4][2]           Need to call OutputArrayList is resized
        //      normalized SNPRatioData[NSHOOTFiles][NumColors][NumXWells][NumYWells]
        public eAnalysisERROR CalcClusterTrajectory(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // With a single shot there is no trajectory, so this returns success without resizing
            // or filling either output.
            if (m_iNumShoots == 1)
            {
                return eAnalysisERROR.E_SUCCESS;
            }

            int numberOfAssays = m_chipRun.GetNumberOfAssays();
            C2DInt snpFinalCalls = (C2DInt)input[0];
            C2D2DDouble snpRatioData = (C2D2DDouble)input[1];
            // For each cycle and assay, the trajectory holds a 4×2 block: the mean x and y of the
            // chambers with each call code 0–3.
            C2D2DDouble clusterTraj = (C2D2DDouble)output[0];
            int numberOfCalls = 4;
            int numberOfValuesPerPoint = 2;

            ModifyOutputC2D2DDoubleDimension(clusterTraj, m_iNumShoots, numberOfAssays, numberOfCalls, numberOfValuesPerPoint);

            C2D2DDouble normRatioData = (C2D2DDouble)output[1];
            // The normalized data is sized to all colors over the whole grid for every cycle. It
            // is filled by NormalizePerAssayAtSelectedCycles before the averaging below reads it.
            ModifyOutputC2D2DDoubleDimension(normRatioData, m_iNumShoots, m_iNumColors, m_iNumXWells, m_iNumYWells);

            NormalizePerAssayAtSelectedCycles(snpRatioData, normRatioData);

            int[,] validSamples = new int[numberOfAssays, numberOfCalls];
            for (int i = 0; i < numberOfAssays; i++)
            {
                for (int j = 0; j < numberOfCalls; j++)
                {
                    validSamples[i, j] = 0;
                }
            }

            // Every chamber on the grid is visited; only codes 0–3 contribute, so no-call and
            // invalid chambers are skipped.
            for (int x = 0; x < m_iNumXWells; x++)
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    int targetCall = snpFinalCalls.m_data[x, y];
                    if ((targetCall == 3) || (targetCall == 0) || (targetCall == 1) || (targetCall == 2))
                    {
                        int assayNumber = GetReagentIndexFromImageIndex(x, y);
                        // Normalized colors 1 and 2 are added to the chamber's call row in every
                        // cycle. The chamber is counted only at cycle 0 because it adds to all
                        // cycles equally.
                        for (int cycle = 0; cycle < m_iNumShoots; cycle++)
                        {
                            clusterTraj.m_data[cycle, assayNumber].m_data[targetCall, 0] += normRatioData.m_data[cycle, 1].m_data[x, y];
                            clusterTraj.m_data[cycle, assayNumber].m_data[targetCall, 1] += normRatioData.m_data[cycle, 2].m_data[x, y];

                            if (cycle == 0)
                            {
                                validSamples[assayNumber, targetCall]++;
                            }
                        }
                    }
                }
            }

            // Sums become means. For example, three call-1 chambers with x values 1.0, 1.2 and 1.4
            // in a cycle give 1.2. A group with no chambers is not divided and keeps its
            // accumulated value.
            for (int a = 0; a < numberOfAssays; a++)
            {

                for (int c = 0; c < numberOfCalls; c++)
                {
                    for (int cycle = 0; cycle < m_iNumShoots; cycle++)
                    {
                        if (validSamples[a, c] > 0)
                        {
                            clusterTraj.m_data[cycle, a].m_data[c, 0] /= validSamples[a, c];
                            clusterTraj.m_data[cycle, a].m_data[c, 1] /= validSamples[a, c];
                        }

                    }
                }
            }
            return eAnalysisERROR.E_SUCCESS;
        }

        /// <summary>
        /// Reads NORMALIZATION_METHOD from the chip run's parameter store. It returns 0, which
        /// callers treat as no normalization, when the store or the parameter is null.
        /// </summary>
        private int GetNormalizationMethodIndex()
        {
            int normalizationMethodType = 0;
            Parameter paramNormMethod = null;
            IParameterStore parameterStore = m_chipRun;
            if (parameterStore != null)
            {
                paramNormMethod = (Parameter)parameterStore.Params[BaseParameters.NORMALIZATION_METHOD];
                if (paramNormMethod != null)
                {
                    normalizationMethodType = paramNormMethod.IntValue;
                }
            }
            return normalizationMethodType;
        }

        /// <summary>
        /// With method 0 it copies colors 0–2 unchanged. Otherwise colors 1 and 2 become (raw −
        /// offset) × scale + NTC_OFFSET, and color 0 is still copied. One x/y scale pair covers the
        /// whole chip, while offsets vary by assay and cycle. Example: raw 1.2, offset 0.2 and
        /// scale 1.5 give 1.5 + NTC_OFFSET.
        /// </summary>
        private void NormalizePerAssayAtSelectedCycles(C2D2DDouble ratioData, C2D2DDouble normRatioData)
        {
            bool noNormalization = GetNormalizationMethodIndex() == 0;

            double selectedCycleScaleX = 1;
            double selectedCycleScaleY = 1;
            double[][][] cycleAssayOffsets = null;
            if (!noNormalization)
            {

                int numberOfAssays = m_chipRun.GetNumberOfAssays();
                // Both helpers read affineParameters right after running SNPRatioNTCNormalization.
                // The scales are taken first because the offset pass runs that call again for
                // every cycle.
                CacluateScaleFactorsFromBestOrLastCycle(ratioData, ref selectedCycleScaleX, ref selectedCycleScaleY);
                CalculateOffsetsPerAssayPerCycle(ratioData, numberOfAssays, out cycleAssayOffsets);
            }

            for (int cycle = 0; cycle < m_iNumShoots; cycle++)
            {
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        if (noNormalization)
                        {
                            normRatioData.m_data[cycle, 0].m_data[x, y] = ratioData.m_data[cycle, 0].m_data[x, y];
                            normRatioData.m_data[cycle, 1].m_data[x, y] = ratioData.m_data[cycle, 1].m_data[x, y];
                            normRatioData.m_data[cycle, 2].m_data[x, y] = ratioData.m_data[cycle, 2].m_data[x, y];
                        }
                        else
                        {
                            // Offsets are indexed by the reagent index of the chamber's assay,
                            // matching how CalculateOffsetsPerAssayPerCycle stores them.
                            int assayChamberIndex = GetReagentIndexFromImageIndex(x, y);
                            double scaleX = selectedCycleScaleX;
                            double scaleY = selectedCycleScaleY;
                            // offset for each assay at each cycle
                            double offsetX = cycleAssayOffsets[cycle][assayChamberIndex][0];
                            double offsetY = cycleAssayOffsets[cycle][assayChamberIndex][1];

                            normRatioData.m_data[cycle, 0].m_data[x, y] = ratioData.m_data[cycle, 0].m_data[x, y];
                            normRatioData.m_data[cycle, 1].m_data[x, y] = (ratioData.m_data[cycle, 1].m_data[x, y] - offsetX) * scaleX + NTC_OFFSET;
                            normRatioData.m_data[cycle, 2].m_data[x, y] = (ratioData.m_data[cycle, 2].m_data[x, y] - offsetY) * scaleY + NTC_OFFSET;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs SNPRatioNTCNormalization on data where each chamber takes its assay's best cycle.
        /// It then uses entries 0 and 3 of row 0 of affineParameters as the x and y scales. With
        /// method 0 the ref values are left as passed in.
        /// </summary>
        private void CacluateScaleFactorsFromBestOrLastCycle(C2D2DDouble ratioData, ref double selectedCycleScaleX, ref double selectedCycleScaleY)
        {
            if (GetNormalizationMethodIndex() != 0)
            {
                ArrayList input = GetSNPRatioNTCNormalizationInputArrayForSelectedCycle(ratioData, -1);
                ArrayList output = CreateDummyOutputForSNPRatioNTCNormalization();
                // The output list is only a scratch target; the result used is the
                // affineParameters field read next.
                SNPRatioNTCNormalization(input, ref output,true);

                int referenceCallCode = 0;
               
                selectedCycleScaleX = affineParameters[referenceCallCode][0];
                selectedCycleScaleY = affineParameters[referenceCallCode][3];
            }
        }

        /// <summary>
        /// For each cycle, runs SNPRatioNTCNormalization on that cycle alone and collects entries 4
        /// and 5 of each assay's affineParameters row as x and y offsets.
        /// </summary>
        private void CalculateOffsetsPerAssayPerCycle(C2D2DDouble ratioData, int numberOfAssays, out double[][][] cycleAssayOffsets)
        {
            int numberOfValuesPerPoint = 2;
            cycleAssayOffsets = new double[m_iNumShoots][][];

            // The dummy array is filled during the passes and copied into cycleAssayOffsets after
            // all cycles are done.
            double[][][] dummy = new double[m_iNumShoots][][];
            int cycle;
            for (cycle = 0; cycle < m_iNumShoots; cycle++)
            {
                cycleAssayOffsets[cycle] = new double[numberOfAssays][];
                for (int i = 0; i < numberOfAssays; i++)
                {
                    cycleAssayOffsets[cycle][i] = new double[numberOfValuesPerPoint];
                }

                dummy[cycle] = new double[numberOfAssays][];
                for (int i = 0; i < numberOfAssays; i++)
                {
                    dummy[cycle][i] = new double[numberOfValuesPerPoint];
                }

                ArrayList input = GetSNPRatioNTCNormalizationInputArrayForSelectedCycle(ratioData, cycle);
                ArrayList output = CreateDummyOutputForSNPRatioNTCNormalization();
                SNPRatioNTCNormalization(input, ref output,true);

                // The delegate reads the shared cycle variable, so it relies on ForEachAssay
                // invoking it before the outer loop moves on.
                this.ForEachAssay(
                    (int assayChamberIndex, AssayChambersIterator assayChambersIterator) =>
                    {
                        // The assay's first chamber gives its reagent index, which reorders values
                        // from iterator order in affineParameters into reagent-index order in the
                        // offsets. Each assay must have at least one chamber.
                        Point firstPoint = assayChambersIterator[0];
                        int x = firstPoint.X;
                        int y = firstPoint.Y;

                        int assayIndex = GetReagentIndexFromImageIndex(x, y);

                        dummy[cycle][assayIndex][0] = affineParameters[assayChamberIndex][4];
                        dummy[cycle][assayIndex][1] = affineParameters[assayChamberIndex][5];
                        return true;
                    });
            }
            // Copies the offsets per cycle and assay.
            for (cycle = 0; cycle < m_iNumShoots; cycle++)
            {
                for (int i = 0; i < numberOfAssays; i++)
                {
                    cycleAssayOffsets[cycle][i][0] = dummy[cycle][i][0];
                    cycleAssayOffsets[cycle][i][1] = dummy[cycle][i][1];
                }
            }
        }

        /// <summary>
        /// Builds an empty color-indexed list of grids shaped like the ratio data, to serve as the
        /// output slot for SNPRatioNTCNormalization.
        /// </summary>
        private ArrayList CreateDummyOutputForSNPRatioNTCNormalization()
        {
            C1D2DDouble newRatioData = new C1D2DDouble(m_fw.m_appDefinition.m_alDims);
            newRatioData.Init();

            for (int c = 0; c < m_iNumColors; c++)
            {
                newRatioData.m_data[c] = new C2DDouble(new ArrayList(new int[] { m_iNumXWells, m_iNumYWells }));
                newRatioData.m_data[c].Init();
            }
            return new ArrayList(new C1D2DDouble[] { newRatioData });
        }

        /// <summary>
        /// A cycle of −1 selects each assay's best cycle; any other value selects that fixed cycle.
        /// The four-item list (ratio data, manual calls, sample types, shifted-chamber flags) is
        /// the input layout passed to SNPRatioNTCNormalization, with the last three fetched by name
        /// from the app definition.
        /// </summary>
        private ArrayList GetSNPRatioNTCNormalizationInputArrayForSelectedCycle(C2D2DDouble ratioData, int cycle = -1)
        {
            C1D2DDouble normRatioData = null;
            if (cycle == -1)
            {
                bool useBestCycle = true;
                normRatioData = GetSingleCycleData(ratioData, useBestCycle, -1);
            }
            else
            {
                normRatioData = GetSingleCycleData(ratioData, cycle);
            }

            int dataIndex = m_fw.m_appDefinition.GetDataIndexFromName("SNPManualCalls");
            C2DInt SNPManualCalls = (C2DInt)m_fw.m_appDefinition.m_dataObjectList[dataIndex];
            dataIndex = m_fw.m_appDefinition.GetDataIndexFromName("SampleType");
            C2DString sampleType = (C2DString)m_fw.m_appDefinition.m_dataObjectList[dataIndex];
            dataIndex = m_fw.m_appDefinition.GetDataIndexFromName("ShiftedChambers");
            C2DBool shifts = (C2DBool)m_fw.m_appDefinition.m_dataObjectList[dataIndex];

            return new ArrayList(new object[] { normRatioData, SNPManualCalls, sampleType, shifts });
        }

        /// <summary>
        /// This overload always uses the given cycle and never looks up best cycles.
        /// </summary>
        private C1D2DDouble GetSingleCycleData(C2D2DDouble ratioData, int cycle)
        {
            bool useBestCycle = false;
            return GetSingleCycleData(ratioData, useBestCycle, cycle);
        }

        /// <summary>
        /// Builds a color-indexed grid for one cycle, copying only colors 1 and 2 from the ratio
        /// data; color 0 keeps whatever Init gave it. Best cycles come from the parameter store
        /// only when useBestCycle is set.
        /// </summary>
        private C1D2DDouble GetSingleCycleData(C2D2DDouble ratioData, bool useBestCycle, int cycle = -1)
        {
            int[] assayBestCycleNumbers = null;
            if (useBestCycle)
            {
                assayBestCycleNumbers = GetBestCyclesFromParameterStore(-1);
            }

            ChipAssaysIterator chipAssayIt = this.ChipAssaysIterator; 
            int numberOfAssays = chipAssayIt.NumberOfAssays;
            int numPoints = chipAssayIt.NumberOfSamplesPerAssay;

            C1D2DDouble singleCycleData = new C1D2DDouble(m_fw.m_appDefinition.m_alDims);
            singleCycleData.Init();

            for (int color = 0; color < m_iNumColors; color++)
            {
                singleCycleData.m_data[color] = new C2DDouble(new ArrayList(new int[] { m_iNumXWells, m_iNumYWells }));
                singleCycleData.m_data[color].Init();
            }

            for (int x = 0; x < m_iNumXWells; x++)
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    // An explicit cycle wins even when useBestCycle is set. Only −1 triggers a
                    // per-chamber choice.
                    int selectedCycle = cycle;
                    if (selectedCycle == -1)
                    {
                        selectedCycle = GetCycleIndex(x, y, useBestCycle, assayBestCycleNumbers);
                    }
                    singleCycleData.m_data[1].m_data[x, y] = ratioData.m_data[selectedCycle, 1].m_data[x, y];
                    singleCycleData.m_data[2].m_data[x, y] = ratioData.m_data[selectedCycle, 2].m_data[x, y];
                }
            }

            return singleCycleData;
        }

        /// <summary>
        /// Defaults to the last cycle (for example, 9 of 10 shots). With useBestCycle, the assay's
        /// best cycle is used instead, looked up by reagent index.
        /// </summary>
        private int GetCycleIndex(int x, int y, bool useBestCycle, int[] assayBestCyles)
        {
            int cycle = m_iNumShoots-1;
            if (useBestCycle)
            {
                int assayIndex = GetReagentIndexFromImageIndex(x, y);
                cycle = assayBestCyles[assayIndex];
            }
            return cycle;
        }

        // Calculate Cluster Trajectory Covariance Axes
        // pars - no parameters
        // input:
        //      SNPFinalCalls[NumXWells,NumYWells]
        //      SNPClusterTrajectory[NSHOOTFiles][NumAssays][4][2]
        //      normalized SNPRatioData[NSHOOTFiles][NumColors][NumXWells][NumYWells]
        // output:
        //      SNPClusterCovTrajectory[NSHOOTFiles][NumAssays][Calls*2][2]           Need to call OutputArrayList is resized
        public eAnalysisERROR CalcClusterTrajectoryCovarianceAxes(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // Same single-shot early return as CalcClusterTrajectory, leaving the output unsized.
            if (m_iNumShoots == 1)
            {
                return eAnalysisERROR.E_SUCCESS;
            }

            int numberOfAssays = m_chipRun.GetNumberOfAssays();
            C2DInt snpFinalCalls = (C2DInt)input[0];
            // Input order is calls, then trajectory at index 1, then normalized data at index 2.
            C2D2DDouble normRatioData = (C2D2DDouble)input[2];
            C2D2DDouble clusterTraj = (C2D2DDouble)input[1];
            C2D2DDouble clusterTrajCovarianceAxes = (C2D2DDouble)output[0];
            int numberOfCalls = 4;
            int numberOfDimensions = 2;

            // The output holds, per cycle and assay, numberOfCalls × numberOfDimensions rows of
            // two values. SetupTrajectorCovarianceEllipseMajorMinorAxes fills them from the
            // covariance.
            ModifyOutputC2D2DDoubleDimension(
                clusterTrajCovarianceAxes,
                m_iNumShoots,
                numberOfAssays,
                numberOfCalls*numberOfDimensions,
                numberOfDimensions);

            int[,] N;
            double[,,,] covariance;
            // N and covariance are produced together here and consumed by the axis step below.
            CalculateSampleSizeAndCovariance(
                snpFinalCalls,
                normRatioData,
                clusterTraj,
                numberOfAssays,
                numberOfCalls,
                numberOfDimensions,
                out N,
                out covariance);

            SetupTrajectorCovarianceEllipseMajorMinorAxes(
                covariance,
                numberOfAssays,
                numberOfCalls,
                numberOfDimensions,
                clusterTrajCovarianceAxes);

            return eAnalysisERROR.E_SUCCESS;
        }

        /// <summary>
        /// First gathers per-call counts and uncentred sums of x², y² and xy. It then hands these,
        /// with the trajectory means, to CalculateTrajectoryCovarianceFromSufficientStatistics,
        /// which receives the same covariance array.
        /// </summary>
        private void CalculateSampleSizeAndCovariance(
               C2DInt snpFinalCalls,
               C2D2DDouble normRatioData,
               C2D2DDouble clusterTraj,
               int numberOfAssays,
               int numberOfCalls,
               int numberOfSpatialDimensions,
               out int[,] N,
               out double[,,,] covariance)
        {
            CalculateTrajectorySufficientStatistics(
                snpFinalCalls,
                normRatioData,
                numberOfAssays,
                numberOfCalls,
                numberOfSpatialDimensions,
                out N,
                out covariance);

            CalculateTrajectoryCovarianceFromSufficientStatistics(
                clusterTraj,
                numberOfAssays,
                numberOfCalls,
                N,
                covariance);

        }

        private void CalculateTrajectorySufficientStatistics(
                C2DInt snpFinalCalls,
                C2D2DDouble normRatioData,
                int numberOfAssays,
                int numberOfCalls,
                int numberOfSpatialDimensions,
                out int[,] N,
                out double[,,,] covariance)
        {
            // New arrays start at zero, so the counts and sums build up from zero.
            N = new int[numberOfAssays, numberOfCalls];
            N.Initialize();

            int numberOfSumsSQ = 3; // 0 = xx, 1 = yy, 2 = xy
            // The third dimension is sized calls × dimensions, but this pass writes only indices
            // 0–3, one per call code.
            covariance = new double[m_iNumShoots, numberOfAssays, (numberOfCalls * numberOfSpatialDimensions), numberOfSumsSQ];
            covariance.Initialize();

            for (int x = 0; x < this.m_iNumXWells; x++)
            {
                for (int y = 0; y < this.m_iNumYWells; y++)
                {
                    int targetCall = snpFinalCalls.m_data[x, y];
                    // Only call codes 0–3 contribute, the same chambers that were averaged into
                    // the trajectory.
                    if ((targetCall == 3) || (targetCall == 0) || (targetCall == 1) || (targetCall == 2))
                    {
                        int assayIndex = GetReagentIndexFromImageIndex(x, y);
                        for (int cycle = 0; cycle < m_iNumShoots; cycle++)
                        {
                            double xval = normRatioData.m_data[cycle, 1].m_data[x, y];
                            double yval = normRatioData.m_data[cycle, 2].m_data[x, y];
                            covariance[cycle, assayIndex, targetCall, 0] += xval * xval; // x*x
                            covariance[cycle, assayIndex, targetCall, 1] += yval * yval; // y*y
                            covariance[cycle, assayIndex, targetCall, 2] += xval * yval; // x*y
                        }
                        // A chamber is counted once, outside the cycle loop, because it
                        // contributes to every cycle's sums.
                        N[assayIndex, targetCall] += 1;
                    }
                }
            }
        }
    }
    #endregion
}

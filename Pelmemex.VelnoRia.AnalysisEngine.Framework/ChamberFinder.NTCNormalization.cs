/*
 * Normalizes two-channel chamber intensities by subtracting an NTC baseline, scaling each channel
 * and shifting each assay so no value stays below zero. The two channels are planes 1 and 2 of the
 * cycle data, and plane 0 is copied through unchanged. CalculateMeanOfNTCForNormalization fills
 * per-assay NTC means, validNTC flags and a list of NTC points, and the mean-of-means and
 * global-NTC steps derive fallback and chip-wide baselines from them. GetNTCForNormalization picks
 * one of these baselines per assay for StandardizationChannelByChannel, which writes the
 * normalized planes, affineParameters and snpOffsetX/Y. SetTransformationParametersForDatabase
 * then writes the matching scale, translation and dose-meter values into the assay classifiers.
 * These steps share class fields, so the baselines must exist before GetNTCForNormalization is
 * called and the offsets before the database parameters are set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Range = Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm.Range;


namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// For each assay, averages channels 1 and 2 over its good NTC chambers into
        /// meanNTCXs/meanNTCYs and sets validNTC. Every good NTC chamber is also appended to
        /// ntcList. Good non-NTC chambers of valid assays are counted into validPointCount, which
        /// StandardizationChannelByChannel later uses to size its data array. The count is added to
        /// the incoming value rather than restarted from zero.
        /// </summary>
        private void CalculateMeanOfNTCForNormalization(DataModel.AnalysisDataType.C2DString sampleType, DataModel.AnalysisDataType.C1D2DDouble singleCycleData, DataModel.AnalysisDataType.C2DInt snpManualCalls, bool badChamberDataExists, DataModel.AnalysisDataType.C2DBool badChambers,
            ref int validPointCount, ref bool bContainAnyNTCs, List<PointF> ntcList, bool useAssayDatabase, DataModel.AssayClassifiers assayClassifiers)
        {
            // save as local variables for lambda expression
            var validPointCount_ = validPointCount;
            // This is only ever set to true, so a caller passing true gets true back even when no
            // NTC is found.
            var bContainAnyNTCs_ = bContainAnyNTCs;
            ForEachAssay((snpIndex, assayChambersIterator) =>
            {
                double meanNTCInSnpX = 0, meanNTCInSnpY = 0;
                double countNTCs = 0;
                // Being invalid only stops the chamber from counting toward validPointCount; NTC
                // chambers of an invalid assay are still averaged and added to ntcList.
                bool isInvalidAssay = IsInvalidAssay(assayChambersIterator.AssayInletIndex);

                foreach (Point pt in assayChambersIterator)
                {
                    var row = pt.X;
                    var col = pt.Y;

                    if (IsGoodChamber(row, col, snpManualCalls, badChamberDataExists, badChambers))
                    {
                        if (IsNTC(row, col, sampleType))
                        {
                            // Sums are divided by countNTCs below; for NTC X values 1.0, 1.2 and
                            // 1.4 the assay mean becomes 3.6 / 3 = 1.2.
                            meanNTCInSnpX += singleCycleData.m_data[1].m_data[row, col];
                            meanNTCInSnpY += singleCycleData.m_data[2].m_data[row, col];
                            countNTCs++;
                            bContainAnyNTCs_ = true;
                            ntcList.Add(new PointF((float)singleCycleData.m_data[1].m_data[row, col], (float)singleCycleData.m_data[2].m_data[row, col]));
                        }
                        else
                        {
                            // Only non-NTC chambers are counted, matching the points that
                            // SubtractNTCBeforeStandardizationByChannel fills later.
                            if (!isInvalidAssay)
                                validPointCount_++;
                        }
                    }
                }

                if (countNTCs > 0)
                {
                    meanNTCXs[snpIndex] = meanNTCInSnpX / countNTCs;
                    meanNTCYs[snpIndex] = meanNTCInSnpY / countNTCs;
                    validNTC[snpIndex] = true;
                }
                else
                {
                    // With validNTC false, GetNTCForNormalization falls back to
                    // meanOfMeanNTCXs/Ys, unless the database branch below supplies a value.
                    meanNTCXs[snpIndex] = 0;
                    meanNTCYs[snpIndex] = 0;
                    validNTC[snpIndex] = false;

                    // If there are no NTCs use data from the assay database
                    if (useAssayDatabase)
                    {
                        var assayInletIndex = assayChambersIterator.AssayInletIndex;
                        var assayClassifier = assayClassifiers.GetClassifierByInletIndex(assayInletIndex);
                        // The fallback needs a classifier for this inlet whose NTC holds at least
                        // one point. Its AlleleBasedCenter elements 0 and 1 become the assay's X
                        // and Y baseline, and the assay then counts as having a valid NTC.
                        if ((assayClassifier != null) && (assayClassifier.NTC != null) && (assayClassifier.NTC.numPoints > 0))
                        {
                            // no alignment is needed for the NTC
                            var ntcSumA1ratio = assayClassifier.NTC.AlleleBasedCenter;
                            meanNTCXs[snpIndex] = ntcSumA1ratio[0];
                            meanNTCYs[snpIndex] = ntcSumA1ratio[1];
                            validNTC[snpIndex] = true;
                            bContainAnyNTCs_ = true;
                        }
                    }
                }

                return true;
            });
            // restore from local
            validPointCount = validPointCount_;
            bContainAnyNTCs = bContainAnyNTCs_;
        }

        /// <summary>
        /// Sets the chip-wide NTC used when global NTC normalization is on. With NTC points
        /// present, it picks one of them through GetGlobalNTCForNormalization. With none, it takes
        /// the per-axis minima over good samples.
        /// </summary>
        private void CalculateGlobalNTCForNormalization(List<PointF> ntcList, DataModel.AnalysisDataType.C1D2DDouble singleCycleData, DataModel.AnalysisDataType.C2DString sampleType, DataModel.AnalysisDataType.C2DInt snpManualCalls, bool badChamberDataExists, DataModel.AnalysisDataType.C2DBool badChambers)
        {
            PointF globalNTC = PointF.Empty;

            if (ntcList.Count == 0)
            {
                // To handle the case when there are no NTC's on the chip then calculate the minimum X, Y
                PointF minCoordinates = GetMinimumXYFromValidDataPoints(singleCycleData, sampleType, snpManualCalls, badChamberDataExists, badChambers);
                // The X and Y minima can come from different chambers. If no chamber passes
                // IsGoodSample, both stay float.MaxValue.
                globalNTC = new PointF(minCoordinates.X, minCoordinates.Y);
            }
            else
            {
                globalNTC = GetGlobalNTCForNormalization(ntcList.ToArray());
            }

            // The raw pair is kept as is, while globalNTC_X/Y is later replaced by
            // ResetBelowZeroDataForGlobalNTC. GetNTCForNormalization reads the raw pair unless
            // afterResetGlobal is set.
            rawGlobalNTCX = globalNTC_X = globalNTC.X;
            rawGlobalNTCY = globalNTC_Y = globalNTC.Y;
        }

        /// <summary>
        /// Scans every chamber of every assay and keeps the smallest channel 1 value and the
        /// smallest channel 2 value among good samples, each tracked on its own.
        /// </summary>
        private PointF GetMinimumXYFromValidDataPoints(DataModel.AnalysisDataType.C1D2DDouble singleCycleData, DataModel.AnalysisDataType.C2DString sampleType, DataModel.AnalysisDataType.C2DInt snpManualCalls, bool badChamberDataExists, DataModel.AnalysisDataType.C2DBool badChambers)
        {
            var minimumXYValues = new PointF(float.MaxValue, float.MaxValue);
            ForEachAssay((snpIndex, assayChambersIterator) =>
            {
                foreach (Point pt in assayChambersIterator)
                {
                    var row = pt.X;
                    var col = pt.Y;

                    if (IsGoodSample(row, col, sampleType, snpManualCalls, badChamberDataExists, badChambers))
                    {
                        var valueAx1 = (float)singleCycleData.m_data[1].m_data[row, col];
                        if (valueAx1 < minimumXYValues.X)
                            minimumXYValues.X = valueAx1;

                        var valueAx2 = (float)singleCycleData.m_data[2].m_data[row, col];
                        if (valueAx2 < minimumXYValues.Y)
                            minimumXYValues.Y = valueAx2;
                    }
                }
                return true;
            });

            return minimumXYValues;
        }

        /// <summary>
        /// Averages the per-assay NTC means over assays whose validNTC is true. The result is the
        /// baseline for assays without one. Values are added onto the current meanOfMeanNTCXs/Ys
        /// fields, so those must start at zero for a plain average. For example, valid X means 1.0
        /// and 1.4 give 1.2.
        /// </summary>
        private void CalculateMeanOfMeanNTCForNormalization(int numSNPs)
        {
            double numValidSnpsWithNTCPointSet = 0;
            for (int i = 0; i < numSNPs; i++)
            {
                if (validNTC[i])
                {
                    meanOfMeanNTCXs += meanNTCXs[i];
                    meanOfMeanNTCYs += meanNTCYs[i];
                    numValidSnpsWithNTCPointSet++;
                }
            }

            // With no valid assay the fields are left undivided rather than divided by zero.
            if (numValidSnpsWithNTCPointSet > 0)
            {
                meanOfMeanNTCXs /= numValidSnpsWithNTCPointSet;
                meanOfMeanNTCYs /= numValidSnpsWithNTCPointSet;
            }
        }

        /// <summary>
        /// Runs the channel standardization in a fixed order. First it subtracts NTCs into data,
        /// then derives scaleX/scaleY from those points and allocates affineParameters. After that
        /// it writes the normalized planes while recording per-assay minima, then shifts each assay
        /// by its minima. Last, it derives the adjusted global NTC from the resulting offsets.
        /// </summary>
        private void StandardizationChannelByChannel(DataModel.ChipAssaysIterator chipAssaysIterator, DataModel.AnalysisDataType.C2DString sampleType, DataModel.AnalysisDataType.C1D2DDouble singleCycleData, DataModel.AnalysisDataType.C2DInt snpManualCalls, bool badChamberDataExists, DataModel.AnalysisDataType.C2DBool badChambers,
            DataModel.AnalysisDataType.C1D2DDouble snpRatioDataNormalized, int validPointCount, bool bContainAnyNTCs, bool globalNTCNormalization, ref double scaleX, ref double scaleY)
        {
            // One row per point counted by CalculateMeanOfNTCForNormalization. The number of
            // chambers accepted below must not exceed validPointCount.
            double[][] data = new double[validPointCount][];

            SubtractNTCBeforeStandardizationByChannel(chipAssaysIterator, sampleType, singleCycleData, snpManualCalls, badChamberDataExists, badChambers, globalNTCNormalization, data);

            CalculateScaleFactorsForTwoAngleGroups(data, validPointCount, out scaleX, out scaleY);

            // This must run before ScaleDataChanelToChannel, because it reallocates
            // affineParameters and the scaling step then writes slots 4 and 5 of each row.
            ResetAffineParameters(chipAssaysIterator, scaleX, scaleY);

            int numSNPs = chipAssaysIterator.NumberOfAssays;
            double[] minX = new double[numSNPs];
            double[] minY = new double[numSNPs];
            ScaleDataChanelToChannel(chipAssaysIterator, singleCycleData, snpManualCalls, snpRatioDataNormalized, validPointCount, bContainAnyNTCs, globalNTCNormalization, scaleX, scaleY, minX, minY);

            ResetNTCOffsetsByMinimumIntensityValues(snpRatioDataNormalized, minX, minY);         // move each snp down or up to etier no signal on any x or y axis
            // Reads the snpOffsetX/Y values just written by
            // ResetNTCOffsetsByMinimumIntensityValues, so it must come after that call.
            ResetBelowZeroDataForGlobalNTC();
        }

        /// <summary>
        /// Fills data with NTC-subtracted channel 1 and 2 values for good samples of valid assays,
        /// in enumeration order. These points are used only to derive the scale factors.
        /// </summary>
        private void SubtractNTCBeforeStandardizationByChannel(DataModel.ChipAssaysIterator chipAssaysIterator, DataModel.AnalysisDataType.C2DString sampleType, DataModel.AnalysisDataType.C1D2DDouble singleCycleData, DataModel.AnalysisDataType.C2DInt snpManualCalls, bool badChamberDataExists, DataModel.AnalysisDataType.C2DBool badChambers, bool globalNTCNormalization, double[][] data)
        {
            int validDataPointIndex = 0;
            // iterate through snp: note snp might be assay while undetermined; we nedd to skip undetermined NTC
            int assayIndex = 0;

            // assayIndex advances for every assay, invalid ones included, so it matches the
            // assay's position in the per-assay arrays.
            foreach (DataModel.AssayChambersIterator assayChambersIterator in chipAssaysIterator)
            {

                bool isInvalidAssay = IsInvalidAssay(assayChambersIterator.AssayInletIndex);

                foreach (Point pt in assayChambersIterator)
                {
                    var row = pt.X;
                    var col = pt.Y;

                    if (IsGoodSample(row, col, sampleType, snpManualCalls, badChamberDataExists, badChambers) && (!isInvalidAssay))
                    {
                        // Every path of GetNTCForNormalization either assigns both values or
                        // throws, so these starting values are always replaced.
                        double ntcX = NTC_OFFSET;
                        double ntcY = NTC_OFFSET;
                        GetNTCForNormalization(assayIndex, ref ntcX, ref ntcY);

                        data[validDataPointIndex] = new double[2];
                        data[validDataPointIndex][0] = singleCycleData.m_data[1].m_data[row, col] - ntcX;     // subtract ntcA1
                        data[validDataPointIndex][1] = singleCycleData.m_data[2].m_data[row, col] - ntcY;     // subtract ntcA2
                        validDataPointIndex++;
                    }
                }

                assayIndex++;
            }
        }

        /// <summary>
        /// Splits points into two groups by whether their angle is below the mean angle. Group 1
        /// supplies X values and group 2 supplies Y values. Each scale is the reciprocal of mean
        /// plus 2.33 standard deviations. For example, a group 1 mean of 2.0 with sigma 0.5 gives
        /// scaleX = 1 / (2.0 + 1.165) ≈ 0.316.
        /// </summary>
        private void CalculateScaleFactorsForTwoAngleGroups(double[][] data, int validPointCount, out double scaleX, out double scaleY)
        {
            double[][] dataPolar = Clustering.ConvertToPolarCoordinates(data);
            double meanAngle = CalculateMeanAngle(dataPolar, validPointCount);

            //Prepare the groups of points for simple regression
            double SumPointsX1 = 0.0;
            double SumPointsY1 = 0.0;
            double SumPointsX1_squared = 0.0;
            double SumPointsY1_squared = 0.0;
            double count1 = 0.0;
            double count2 = 0.0;
            for (int index = 0; index < validPointCount; index++)
            {
                // The comparison uses the unclamped angle, although CalculateMeanAngle clamps each
                // angle to 0..90 before averaging.
                if (dataPolar[index][0] < meanAngle)   //for Group 1
                {
                    SumPointsX1_squared += (data[index][0] * data[index][0]);
                    SumPointsX1 += data[index][0];
                    count1++;
                }
                else                                  //for Group 2
                {
                    SumPointsY1_squared += (data[index][1] * data[index][1]);
                    SumPointsY1 += data[index][1];
                    count2++;
                }
            }

            // Population standard deviation from running sums: sqrt((Σx² − (Σx)²/n) / n).
            double SigmaX1 = Math.Sqrt((SumPointsX1_squared - SumPointsX1 * SumPointsX1 / count1) / count1);
            double SigmaX2 = Math.Sqrt((SumPointsY1_squared - SumPointsY1 * SumPointsY1 / count2) / count2);

            double MeanX1 = SumPointsX1 / count1;
            double MeanX2 = SumPointsY1 / count2;

            // A group mean that is not positive leaves the scale at 1.0, so that channel is not
            // rescaled.
            if (MeanX1 > 0)
            {
                scaleX = 1.0 / (MeanX1 + 2.33 * SigmaX1);
            }
            else
            {
                scaleX = 1.0;
            }

            if (MeanX2 > 0)
            {
                scaleY = 1.0 / (MeanX2 + 2.33 * SigmaX2);
            }
            else
            {
                scaleY = 1.0;
            }
        }

        /// <summary>
        /// Averages the first polar component with each value clamped to 0..90. For example, angles
        /// 100, −5 and 45 contribute 90, 0 and 45, giving 135 / 3 = 45.
        /// </summary>
        private double CalculateMeanAngle(double[][] dataPolar, int validPointCount)
        {
            double meanAngle = 0.0;
            for (int index = 0; index < validPointCount; index++)
            {
                if (dataPolar[index][0] > 90.0)
                {
                    meanAngle += 90.0;
                }
                else if (dataPolar[index][0] < 0.0)
                {
                    meanAngle += 0.0;
                }
                else
                {
                    meanAngle += dataPolar[index][0];
                }
            }

            meanAngle /= validPointCount;

            return meanAngle;
        }

        /// <summary>
        /// Writes the normalized value for every chamber of each assay, bad or not, as (raw − NTC)
        /// × scale. NTC_OFFSET is added when any NTC exists or global mode is on. It also records
        /// each assay's baseline in affineParameters and the assay's minimum normalized X and Y.
        /// </summary>
        private void ScaleDataChanelToChannel(DataModel.ChipAssaysIterator chipAssaysIterator, DataModel.AnalysisDataType.C1D2DDouble singleCycleData, DataModel.AnalysisDataType.C2DInt snpManualCalls,
            DataModel.AnalysisDataType.C1D2DDouble snpRatioDataNormalized, int validPointCount, bool bContainAnyNTCs, bool globalNTCNormalization, double scaleX, double scaleY, double[] minX, double[] minY)
        {
            ForEachAssay((snpIndex, assayChambersIterator) =>
            {
                double ntcX = NTC_OFFSET;
                double ntcY = NTC_OFFSET;

                GetNTCForNormalization(snpIndex, ref ntcX, ref ntcY);

                // Slots 4 and 5 hold the subtracted baseline next to the scales that
                // ResetAffineParameters put in slots 0 and 3.
                affineParameters[snpIndex][4] = ntcX;
                affineParameters[snpIndex][5] = ntcY;

                // If every chamber of an assay is skipped by the test below, its minimum stays at
                // +infinity, and the assay later gets a zero offset.
                minX[snpIndex] = double.PositiveInfinity;
                minY[snpIndex] = double.PositiveInfinity;

                foreach (Point pt in assayChambersIterator)
                {
                    var row = pt.X;
                    var col = pt.Y;

                    // Plane 0 is copied without scaling or offset.
                    snpRatioDataNormalized.m_data[0].m_data[row, col] = singleCycleData.m_data[0].m_data[row, col];

                    // For example, raw 3.0, ntcX 1.0 and scaleX 0.5 give 1.0 before NTC_OFFSET is
                    // added.
                    var normalizedX = (singleCycleData.m_data[1].m_data[row, col] - ntcX) * scaleX;
                    if (bContainAnyNTCs | globalNTCNormalization)
                    {
                        normalizedX += NTC_OFFSET;
                    }
                    // Chambers whose manual-call value equals 5 are still written but do not
                    // affect the minimum.
                    if ((normalizedX < minX[snpIndex]) && (snpManualCalls.m_data[row, col] != 5 /* Manual Call? */))
                    {
                        minX[snpIndex] = normalizedX;
                    }
                    snpRatioDataNormalized.m_data[1].m_data[row, col] = normalizedX;

                    var normalizedY = (singleCycleData.m_data[2].m_data[row, col] - ntcY) * scaleY;
                    if (bContainAnyNTCs | globalNTCNormalization)
                    {
                        normalizedY += NTC_OFFSET;
                    }
                    if ((normalizedY < minY[snpIndex]) && (snpManualCalls.m_data[row, col] != 5 /* Manual Call? */))
                    {
                        minY[snpIndex] = normalizedY;
                    }
                    snpRatioDataNormalized.m_data[2].m_data[row, col] = normalizedY;
                }

                return true;
            });
        }

        /// <summary>
        /// Gives each assay a six-slot row with scaleX in slot 0 and scaleY in slot 3. The other
        /// slots stay zero until ScaleDataChanelToChannel fills slots 4 and 5.
        /// </summary>
        private void ResetAffineParameters(DataModel.ChipAssaysIterator chipAssaysIterator, double scaleX, double scaleY)
        {
            int numSNPs = chipAssaysIterator.NumberOfAssays;
            affineParameters = new double[numSNPs][];
            for (int i = 0; i < numSNPs; i++)
            {
                affineParameters[i] = new double[6];
                affineParameters[i].Initialize();
                affineParameters[i][0] = scaleX;
                affineParameters[i][3] = scaleY;
            }
        }

        /// <summary>
        /// Stick to zero for each SNP; Keep NTCs of all SNPs in grid.
        /// </summary>
        private void ResetNTCOffsetsByMinimumIntensityValues(DataModel.AnalysisDataType.C1D2DDouble snpRatioDataNormalized, double[] minX, double[] minY)
        {
            // For GT performance runs every offset stays zero, so only the clamp below changes
            // values.
            bool isGTPerformanceRuns = m_chipRun.IsGTPerformanceRun();

            ForEachAssay((snpIndex, assayChambersIterator) =>
            {
                snpOffsetX[snpIndex] = 0;
                // When the minimum is negative, the offset is that minimum minus 0.01, so
                // subtracting it lifts the lowest point to 0.01. For example, minX −0.3 gives an
                // offset of −0.31, so 1.0 becomes 1.31.
                if (minX[snpIndex] < 0 && !isGTPerformanceRuns)
                {
                    snpOffsetX[snpIndex] = Math.Min(minX[snpIndex], 0) - 0.01;
                }

                snpOffsetY[snpIndex] = 0;
                if (minY[snpIndex] < 0 && !isGTPerformanceRuns)
                {
                    snpOffsetY[snpIndex] = Math.Min(minY[snpIndex], 0) - 0.01;
                }

                foreach (Point pt in assayChambersIterator)
                {
                    var row = pt.X;
                    var col = pt.Y;
                    snpRatioDataNormalized.m_data[1].m_data[row, col] -= snpOffsetX[snpIndex];
                    snpRatioDataNormalized.m_data[2].m_data[row, col] -= snpOffsetY[snpIndex];

                    // Clamps the values that were not lifted above zero, such as excluded chambers
                    // or any value in a GT performance run.
                    if (snpRatioDataNormalized.m_data[1].m_data[row, col] < 0.0)
                    {
                        snpRatioDataNormalized.m_data[1].m_data[row, col] = 0.0;
                    }
                    if (snpRatioDataNormalized.m_data[2].m_data[row, col] < 0.0)
                    {
                        snpRatioDataNormalized.m_data[2].m_data[row, col] = 0.0;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Make NTC above zero; set global NTCs above zero; keep SNPs below zero;
        /// </summary>
        private void ResetBelowZeroDataForGlobalNTC()
        {
            // Finds the most negative offset across assays. Every offset is zero or negative, so
            // the adjusted global NTC is never below NTC_OFFSET.
            double globalOffsetX = double.MaxValue;
            double globalOffsetY = double.MaxValue;
            for (int i = 0; i < ChipAssaysIterator.NumberOfAssays; i++)
            {
                if (snpOffsetX[i] < globalOffsetX)
                {
                    globalOffsetX = snpOffsetX[i];
                }
                if (snpOffsetY[i] < globalOffsetY)
                {
                    globalOffsetY = snpOffsetY[i];
                }
            }

            // For example, offsets 0, −0.31 and −0.12 give globalNTC_X = NTC_OFFSET + 0.31.
            // rawGlobalNTCX is left unchanged.
            globalNTC_X = NTC_OFFSET - globalOffsetX;
            globalNTC_Y = NTC_OFFSET - globalOffsetY;
        }

        /// <summary>
        /// Dose-meter readings default to 1.0 and are then read from the run. Each assay's
        /// normalization is first written with identity scale and translation, then written again
        /// with the final transform.
        /// </summary>
        private void SetTransformationParametersForDatabase(DataModel.AssayClassifiers assayClassifiers, bool bContainAnyNTCs, bool globalNTCNormalization, double scaleX, double scaleY)
        {
            double dDoseMeterReporterFAM = 1.0;
            double dDoseMeterReporterVIC = 1.0;
            double dDoseMeterReference = 1.0;

            // save doesMeters in assay classifiers
            InitializeDoseMeterToAssayDatabase(assayClassifiers, ref dDoseMeterReporterFAM, ref dDoseMeterReporterVIC, ref dDoseMeterReference);

            SetDoseMeterAndTransformParameters(assayClassifiers, bContainAnyNTCs, globalNTCNormalization, scaleX, scaleY, dDoseMeterReporterFAM, dDoseMeterReporterVIC, dDoseMeterReference);
        }

        /// <summary>
        /// Reads the dose-meter readings, stores them in every assay's normalization with scale 1
        /// and translation 0, and returns them through the ref parameters.
        /// </summary>
        private void InitializeDoseMeterToAssayDatabase(DataModel.AssayClassifiers assayClassifiers, ref double dDoseMeterReporterFAM, ref double dDoseMeterReporterVIC, ref double dDoseMeterReference)
        {
            GetDoseMeterReadings(ref dDoseMeterReference, ref dDoseMeterReporterFAM, ref dDoseMeterReporterVIC);

            // Ref parameters cannot be captured inside a lambda, so copies are used and written
            // back afterward.
            double dDoseMeterReference_ = dDoseMeterReference;
            double dDoseMeterReporterFAM_ = dDoseMeterReporterFAM;
            double dDoseMeterReporterVIC_ = dDoseMeterReporterVIC;
            ForEachAssay((snpIndex, assayChambersIterator) =>
            {
                var normInfo = new DataModel.NormalizationInfo();
                normInfo.scaleA1 = 1.0;
                normInfo.scaleA2 = 1.0;
                normInfo.transA1 = 0.0;
                normInfo.transA2 = 0.0;
                normInfo.dosemeterRef = dDoseMeterReference_;
                normInfo.dosemeterA1 = dDoseMeterReporterFAM_;
                normInfo.dosemeterA2 = dDoseMeterReporterVIC_;
                int inletIndex = assayChambersIterator.AssayInletIndex;
                assayClassifiers.UpdateNormalizationOfOneAssay(normInfo, inletIndex);
                return true;
            });
            dDoseMeterReference = dDoseMeterReference_;
            dDoseMeterReporterFAM = dDoseMeterReporterFAM_;
            dDoseMeterReporterVIC = dDoseMeterReporterVIC_;
        }

        /// <summary>
        /// For each assay, builds scale and translation values that map a raw value to its
        /// normalized value as raw × scale + trans. This matches ScaleDataChanelToChannel followed
        /// by the per-assay offset shift, without the clamp at zero.
        /// </summary>
        private void SetDoseMeterAndTransformParameters(DataModel.AssayClassifiers assayClassifiers, bool bContainAnyNTCs, bool globalNTCNormalization, double scaleX, double scaleY,
            double dDoseMeterReporterFAM, double dDoseMeterReporterVIC, double dDoseMeterReference)
        {
            ForEachAssay((snp, assayChambersIterator) =>
            {
                double ntcX = NTC_OFFSET;
                double ntcY = NTC_OFFSET;

                GetNTCForNormalization(snp, ref ntcX, ref ntcY);

                // save the NTC to the assay database
                int inletIndex = assayChambersIterator.AssayInletIndex;
                var normInfo = new DataModel.NormalizationInfo();
                normInfo.dosemeterRef = dDoseMeterReference;
                normInfo.dosemeterA1 = dDoseMeterReporterFAM;
                normInfo.dosemeterA2 = dDoseMeterReporterVIC;

                // With NTCs present, AlignNTCs chooses between a target derived from the
                // classifier's stored NTC and this run's own baseline.
                if (bContainAnyNTCs)
                {
                    if (assayClassifiers.AlignNTCs)
                    {
                        SetDatabaseTransformParameterForAlignNTC(assayClassifiers, normInfo, inletIndex,
                            scaleX, scaleY, snpOffsetX[snp], snpOffsetY[snp], dDoseMeterReporterFAM, dDoseMeterReporterVIC, dDoseMeterReference);
                    }
                    else
                    {
                        normInfo.scaleA1 = scaleX;
                        normInfo.scaleA2 = scaleY;
                        // For example, ntcX 1.0, scaleX 0.5 and offset −0.31 give transA1 = −0.5 +
                        // NTC_OFFSET + 0.31.
                        normInfo.transA1 = -ntcX * scaleX + NTC_OFFSET - snpOffsetX[snp];
                        normInfo.transA2 = -ntcY * scaleY + NTC_OFFSET - snpOffsetY[snp];
                    }
                }
                else
                {
                    normInfo.scaleA1 = scaleX;
                    normInfo.scaleA2 = scaleY;
                    normInfo.transA1 = -ntcX * scaleX - snpOffsetX[snp];
                    normInfo.transA2 = -ntcY * scaleY - snpOffsetY[snp];

                    // This mirrors the condition in ScaleDataChanelToChannel, where NTC_OFFSET is
                    // added when any NTC exists or global mode is on.
                    if (globalNTCNormalization)
                    {
                        normInfo.transA1 += NTC_OFFSET;
                        normInfo.transA2 += NTC_OFFSET;
                    }
                }

                // set NTC normalization data to AssayClassifier
                assayClassifiers.UpdateNormalizationOfOneAssay(normInfo, inletIndex);

                return true;
            });
        }

        /// <summary>
        /// Sets the scales directly and sets each translation to NTC_OFFSET minus a target taken
        /// from the classifier's stored NTC, minus the assay offset. With no classifier or no
        /// stored NTC points the target is zero, so the translation is NTC_OFFSET − offset.
        /// </summary>
        private void SetDatabaseTransformParameterForAlignNTC(DataModel.AssayClassifiers assayClassifiers, DataModel.NormalizationInfo normalizationInfo, int assayInletIndex,
            double scaleX, double scaleY, double offsetX, double offsetY, double dDoseMeterReporterFAM, double dDoseMeterReporterVIC, double dDoseMeterReference)
        {
            normalizationInfo.scaleA1 = scaleX;
            normalizationInfo.scaleA2 = scaleY;

            double ntcSumA1 = 0.0;
            double ntcSumA2 = 0.0;

            var assayClassifier = assayClassifiers.GetClassifierByInletIndex(assayInletIndex);
            if (assayClassifier != null)
            {
                // Reporter-to-reference dose-meter ratio times the channel scale.
                // GetDoseMeterReadings replaces a zero reference with 1.0, so this division never
                // divides by zero.
                double ntcSumA1_orig = dDoseMeterReporterFAM / dDoseMeterReference * scaleX;
                double ntcSumA2_orig = dDoseMeterReporterVIC / dDoseMeterReference * scaleY;

                // since NTC for this assay is different from the default NTC of percassay database added last run
                // let's use this to refine its NTC if valid
                if (assayClassifier.NTC != null && assayClassifier.NTC.numPoints > 0)
                {
                    // The stored sums are divided by their point count and then multiplied by the
                    // ratio above.
                    ntcSumA1 = assayClassifier.NTC.ntcSumA1 / (double)assayClassifier.NTC.numPoints;          // average of ntcSumA1
                    ntcSumA2 = assayClassifier.NTC.ntcSumA2 / (double)assayClassifier.NTC.numPoints;          // average of ntcSumA2

                    ntcSumA1 *= ntcSumA1_orig;
                    ntcSumA2 *= ntcSumA2_orig;
                }
            }

            var ntcTargetX = NTC_OFFSET - ntcSumA1;
            var ntcTargetY = NTC_OFFSET - ntcSumA2;
            normalizationInfo.transA1 = -offsetX + ntcTargetX; ;
            normalizationInfo.transA2 = -offsetY + ntcTargetY;
        }

        /// <summary>
        /// Reads the run's NTC normalization parameter on every call. It returns false when the
        /// parameter store or the parameter is missing.
        /// </summary>
        private bool IsGlobalNTCNormalization()
        {
            bool globalNTCNormalization = false;

            IParameterStore ips = m_chipRun;
            if (ips != null)
            {
                Parameter param = ips.Params[BaseParameters.RS_NTCNormalization];
                if (param != null)
                {
                    globalNTCNormalization = (Convert.ToInt32(param.Value) == (int)CommonLib.Enum.NTC_NORMALIZATION_PARAM_VALUES.GLOBAL_NTC);
                }
            }

            return globalNTCNormalization;
        }

        /// <summary>
        /// Writes the adjusted global NTC into the run's parameter store, adding the parameter
        /// first if it is absent.
        /// </summary>
        private void SetGlobalNTCToParameterStore()
        {
            IParameterStore ips = m_chipRun;
            if (ips != null)
            {
                Parameter param = ips.Params[BaseParameters.RS_GlobalNTC];
                if (param == null)
                {
                    param = new Parameter(BaseParameters.RS_GlobalNTC.ToString());
                    ips.Params.Add(param);
                }

                // GetGlobalNTCFromParameterStore reads Min back as X and Max as Y.
                param.ValueRange = new Range(globalNTC_X, globalNTC_Y);
            }
        }

        /// <summary>
        /// Returns false and leaves globalNTC_X/Y untouched when the store or the parameter is
        /// missing.
        /// </summary>
        private bool GetGlobalNTCFromParameterStore()
        {
            IParameterStore ips = m_chipRun;
            if (ips == null)
            {
                return false;
            }

            Parameter param = ips.Params[BaseParameters.RS_GlobalNTC];

            if (param == null)
            {
                return false;
            }

            globalNTC_X = param.ValueRange.Min;
            globalNTC_Y = param.ValueRange.Max;
            return true;
        }

        /// <summary>
        /// Sorts the NTC points by distance from the origin and skips those within EPSILON of it.
        /// It then picks the point at index count/4, kept within the remaining range. The caller
        /// passes it a non-empty array only.
        /// </summary>
        private PointF GetGlobalNTCForNormalization(PointF[] array)
        {
            int lower = 0;
            int upper = array.Length - 1;
            QuickSort(array, lower, upper);

            // Scans from the far end for the last near-origin point; lower starts just after it,
            // capped at the last index.
            for (int i = (array.Length - 1); i >= 0; i--)
            {
                if (GetRadius(array[i]) < EPSILON)
                {
                    lower = i + 1;
                    lower = Math.Min(lower, (array.Length - 1));
                    break;
                }
            }

            // For 20 points with none near zero, lower is 0 and gng is 20 / 4 = 5. For 3 near-zero
            // points, lower is 3, and gng is 17 / 4 = 4, then raised to 4 by Max.
            int gng = (upper - lower + 1) / 4;
            gng = Math.Max(gng, lower);
            gng = Math.Min(gng, upper);

            float xValGlobal = (float)array[gng].X;
            float yValGlobal = (float)array[gng].Y;

            return (new PointF(xValGlobal, yValGlobal));
        }

        /// <summary>
        /// Euclidean distance from the origin, which is the sort key for QuickSort and Pivot.
        /// </summary>
        private double GetRadius(PointF point)
        {
            double x = point.X;
            double y = point.Y;
            return Math.Sqrt((x * x) + (y * y));
        }

        /// <summary>
        /// Recursive in-place quicksort of the range lower..upper by ascending radius; ranges of
        /// fewer than two elements return at once.
        /// </summary>
        private void QuickSort(PointF[] array, int lower, int upper)
        {
            if (lower < upper)
            {
                int Pivot_ = Pivot(array, lower, upper);
                QuickSort(array, lower, Pivot_ - 1);
                QuickSort(array, Pivot_ + 1, upper);
            }
        }

        /// <summary>
        /// Partitions around the radius of array[lower]. Points with radius not above the pivot
        /// move left and larger ones move right. The pivot then goes to index down, which is
        /// returned.
        /// </summary>
        private int Pivot(PointF[] array, int lower, int upper)
        {
            int up;
            int down;
            up = lower + 1;
            var temp = GetRadius(array[lower]);
            down = upper;
            do
            {
                while (up <= down && GetRadius(array[up]) <= temp)
                {
                    up++;
                }

                // Both loops stop when up passes down, which ends the partition.
                while (up <= down && GetRadius(array[down]) > temp)
                {
                    down--;
                }

                if (up < down)
                {
                    Swap(array, up, down);
                    up++;
                    down--;
                }
            }

            while (up <= down);

            // Moves the pivot into its final sorted position between the two partitions.
            Swap(array, lower, down);
            return (down);
        }

        private void Swap(PointF[] array, int left, int right)
        {
            PointF temp = new PointF(array[left].X, array[left].Y);
            array[left] = new PointF(array[right].X, array[right].Y);
            array[right] = new PointF(temp.X, temp.Y);
        }

        /// <summary>
        /// Picks the baseline for one assay. In global mode it uses the raw global NTC, or the
        /// adjusted one when afterResetGlobal is set. Otherwise it uses the assay's own NTC mean if
        /// validNTC is set, and the mean of means if not.
        /// </summary>
        private void GetNTCForNormalization(int snp, ref double ntcX, ref double ntcY, bool afterResetGlobal = false)
        {
            if (IsGlobalNTCNormalization())
            {
                if (afterResetGlobal)
                {
                    ntcX = globalNTC_X;
                    ntcY = globalNTC_Y;
                }
                else
                {
                    // Both raw values equal to double.MinValue mean the global NTC has not been
                    // computed yet.
                    if ((rawGlobalNTCX == double.MinValue) && (rawGlobalNTCY == double.MinValue))
                    {
                        throw new Exception("GetNTCForNormalization() method can't be called at this point; the global NTC has yet to be calculated.");
                    }
                    ntcX = rawGlobalNTCX;
                    ntcY = rawGlobalNTCY;
                }
            }
            else if (validNTC[snp])
            {
                // Requires CalculateMeanOfNTCForNormalization to have filled this assay's entries.
                ntcX = meanNTCXs[snp];
                ntcY = meanNTCYs[snp];
            }
            else
            {
                // Requires CalculateMeanOfMeanNTCForNormalization to have run for this value to be
                // meaningful.
                ntcX = meanOfMeanNTCXs;
                ntcY = meanOfMeanNTCYs;
            }
        }

        /// <summary>
        /// Returns reference, FAM and VIC dose-meter values from the combined run average or from
        /// each dye's image at the chosen cycle index. Any zero result is replaced by 1.0.
        /// </summary>
        private void GetDoseMeterReadings(ref double dDoseMeterReference, ref double dDoseMeterReporterFAM, ref double dDoseMeterReporterVIC)
        {
            // The last shot is the default. A SelectCyclePoint algorithm's first parameter
            // overrides it unless that parameter is negative.
            var iSelectCyclePointAlgoIndex = m_iNumShoots - 1;
            var iSelectCyclePointIndex = m_fw.m_appDefinition.GetAlgoirthmIndexFromName("SelectCyclePoint");
            if (iSelectCyclePointIndex != -1)
            {
                iSelectCyclePointAlgoIndex = (int)m_fw.m_appDefinition.m_algList[iSelectCyclePointIndex].Parameters[0];
                if (iSelectCyclePointAlgoIndex < 0)
                {
                    iSelectCyclePointAlgoIndex = m_iNumShoots - 1;
                }
            }

            var appData = m_fw.m_chipRun.ApplicationData as Pelmemex.VelnoRia.DataModel.GenoTypeAppData;
            var labelSetUp = appData.LabelSetup;

            // S6352: SWIFT is always CompositeRun; by this time SWIFT data will have been combined.
            // In normalization we need to calculate the average doseMeter readings across all the input images.
            if (appData.CompositeChipRun != null)
            {
                // Elements 0, 1 and 2 of the combined average are taken as reference, FAM and VIC.
                double[] doseMeters = m_fw.m_chipRun.GetCombinedChipRunAverageDoseMeterReading();
                dDoseMeterReference = doseMeters[0];
                dDoseMeterReporterFAM = doseMeters[1];
                dDoseMeterReporterVIC = doseMeters[2];
            }
            else
            {
                Pelmemex.VelnoRia.DataModel.Images.BMImage bm_ref = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], iSelectCyclePointAlgoIndex);
                // Each value is the image's dose-meter reading divided by its normalized reading,
                // using dye names 0, 1 and 2 for reference, FAM and VIC.
                dDoseMeterReference = bm_ref.DoseMeterReading / bm_ref.NormalizedDoseMeterReading;

                Pelmemex.VelnoRia.DataModel.Images.BMImage bm_FAM = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[1], iSelectCyclePointAlgoIndex);
                dDoseMeterReporterFAM = bm_FAM.DoseMeterReading / bm_FAM.NormalizedDoseMeterReading;

                Pelmemex.VelnoRia.DataModel.Images.BMImage bm_VIC = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[2], iSelectCyclePointAlgoIndex);
                dDoseMeterReporterVIC = bm_VIC.DoseMeterReading / bm_VIC.NormalizedDoseMeterReading;
            }

            // Replacing zero with 1.0 keeps later ratios such as FAM / reference finite.
            if (dDoseMeterReference == 0.0)
            {
                dDoseMeterReference = 1.0;
            }
            if (dDoseMeterReporterFAM == 0.0)
            {
                dDoseMeterReporterFAM = 1.0;
            }
            if (dDoseMeterReporterVIC == 0.0)
            {
                dDoseMeterReporterVIC = 1.0;
            }
        }

        /// <summary>
        /// Copies every color plane of the input ratio data into the output unchanged. Missing
        /// output planes are first allocated at m_iNumXWells × m_iNumYWells.
        /// </summary>
        public ErrorHandle.eAnalysisERROR SNPRatioDataIdentityComputation(System.Collections.ArrayList input, System.Collections.ArrayList pars, ref System.Collections.ArrayList output)
        {
            DataModel.AnalysisDataType.C1D2DDouble input_SNPRatioUncorrected = (DataModel.AnalysisDataType.C1D2DDouble)input[0];
            DataModel.AnalysisDataType.C1D2DDouble output_SNPRatioFinal = (DataModel.AnalysisDataType.C1D2DDouble)output[0];

            System.Collections.ArrayList output_size = new System.Collections.ArrayList();
            output_size.Add(m_iNumXWells);
            output_size.Add(m_iNumYWells);

            for (int nColors = 0; nColors < m_iNumColors; nColors++)
            {
                if (output_SNPRatioFinal.m_data[nColors] == null)
                {
                    output_SNPRatioFinal.m_data[nColors] = new DataModel.AnalysisDataType.C2DDouble(output_size);
                    output_SNPRatioFinal.m_data[nColors].Init();
                }
            }

            // The input must have a plane for each of the m_iNumColors colors covering the full
            // well grid.
            for (int nColors = 0; nColors < m_iNumColors; nColors++)
            {
                for (int nRow = 0; nRow < m_iNumXWells; nRow++)
                    for (int nCol = 0; nCol < m_iNumYWells; nCol++)
                        output_SNPRatioFinal.m_data[nColors].m_data[nRow, nCol] = input_SNPRatioUncorrected.m_data[nColors].m_data[nRow, nCol];
            }

            // Always returns error code 0.
            return (ErrorHandle.eAnalysisERROR)0;
        }

        /// <summary>
        /// Copies the input ratio planes to the output in the same way as
        /// SNPRatioDataIdentityComputation, allocating any missing output planes first.
        /// </summary>
        public ErrorHandle.eAnalysisERROR SNPRatioDataManualCorrection(System.Collections.ArrayList input, System.Collections.ArrayList pars, ref System.Collections.ArrayList output)
        {
            DataModel.AnalysisDataType.C1D2DDouble input_SNPRatio_Uncorrected = (DataModel.AnalysisDataType.C1D2DDouble)input[0];
            DataModel.AnalysisDataType.C1D2DDouble output_SNPRatio_Final = (DataModel.AnalysisDataType.C1D2DDouble)output[0];
            // pars must hold at least four boxed doubles, since each element is unboxed with a
            // direct cast.
            double dMeanNtcA1Ratio = (double)pars[0];
            double dMeanNtcA2Ratio = (double)pars[1];
            double dScaleA1 = (double)pars[2];
            double dScaleA2 = (double)pars[3];

            System.Collections.ArrayList output_size = new System.Collections.ArrayList();
            output_size.Add(m_iNumXWells);
            output_size.Add(m_iNumYWells);

            for (int nColors = 0; nColors < m_iNumColors; nColors++)
            {
                if (output_SNPRatio_Final.m_data[nColors] == null)
                {
                    output_SNPRatio_Final.m_data[nColors] = new DataModel.AnalysisDataType.C2DDouble(output_size);
                    output_SNPRatio_Final.m_data[nColors].Init();
                }
            }

            for (int nColors = 0; nColors < m_iNumColors; nColors++)
            {
                for (int nRow = 0; nRow < m_iNumXWells; nRow++)
                    for (int nCol = 0; nCol < m_iNumYWells; nCol++)
                        output_SNPRatio_Final.m_data[nColors].m_data[nRow, nCol] = input_SNPRatio_Uncorrected.m_data[nColors].m_data[nRow, nCol];
            }
            return (ErrorHandle.eAnalysisERROR)0;
        }

    }
}

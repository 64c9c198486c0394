/*
 * Finds chambers whose detected image position strays too far from a grid fitted to the chip, and
 * computes per sample–detector copy-number results from per-chamber Ct data.
 * CorrectDeviantChambers compares each detected chamber position in a C2DBoxData block with a
 * position interpolated from the fitted parameters X_a. It uses CalculateAveragedSpacings and
 * GetDesignLocation to do this, and overwrites any chamber that is too far off.
 * ResetDeviantChambersWithTwinColumns instead hands the whole grid to LeastSquaresInterpolation2D.
 * CNVddCtCalculation unpacks positional input and output lists, resizes and seeds the outputs,
 * then calls CalculateAllCNVMeanValueQualityScoreCall. That method runs
 * CalculateCNVMeanValueQualityScoreCall four times to get group means and then turns ΔΔCt into a
 * copy-number value. Prediction, final calls and min/max ranges follow in that order, and every
 * step shares chamberGroupDictionary as the map from key to chamber list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using CNVddCtClusteringAlgorithms;
using DotNetMatrix;
using Pelmemex.VelnoRia.AnalysisEngine.GridRegistration;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using Systems;
using Pelmemex.VelnoRia.Common;
using static System.Math;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
/// <summary>
/// Chamber Finder commmand class
/// </summary>
    public partial class ChamberFinder
    {
        // ***************************************************************************************************
        // private methods
        // ***************************************************************************************************

        #region private methods

        /// <summary>
        /// CorrectDeviantChambers
        /// </summary>
#pragma warning disable 675
        private void CorrectDeviantChambers(CellInterpolationScheme cellInterpolationScheme, GeneralMatrix X_a, C2DBoxData output, int numberOfChamberRows, int numberOfChamberColumns, int blockRowOffset, int blockColumnOffset, bool isRelaxed)
#pragma warning restore 675
        {
            // The chip type picks both the spacing source and the deviation rule used inside the
            // loop below.
            var isHighDensityChip = IsHighDensityChip();

            // Only the pair that matches the chip type gets filled. The other pair stays 0 and is
            // never read.
            float averateSpacing_x = 0, averageSpacing_y = 0;
            double nominalSpacing_x = 0, nominalSpacing_y = 0;

            if (isHighDensityChip)
            {
                // High-density chips measure spacing from the fitted corner positions in X_a
                // rather than from the chip definition.
                CalculateAveragedSpacings(X_a, numberOfChamberRows, numberOfChamberColumns, out averateSpacing_x,
                    out averageSpacing_y);
            }
            else
            {
                // Other chips use the nominal chamber size, filled through the ref arguments.
                GetChamberSize(ref nominalSpacing_x, ref nominalSpacing_y);
            }

            // Indices here are local to the block. blockRowOffset and blockColumnOffset map them
            // onto the whole-chip output further down.
            for (var chamberRowIndex = 0; chamberRowIndex < numberOfChamberRows; chamberRowIndex++)
            {
                for (var chamberColumnIndex = 0; chamberColumnIndex < numberOfChamberColumns; chamberColumnIndex++)
                {
                    // The chamber's place in the ideal grid is given in normalized coordinates,
                    // from -1 at the first row or column to +1 at the last.
                    var designWell = GetDesignLocation(chamberRowIndex, chamberColumnIndex, numberOfChamberRows,
                        numberOfChamberColumns);
                    
                    var interpolationFunction = CreateInterpolationFunction(designWell, cellInterpolationScheme);

                    // Evaluating the interpolation function against the fitted parameters X_a
                    // gives the expected pixel position of this chamber.
                    var interpolatedWell = interpolationFunction.Interpolate(X_a);

                    var wellX = interpolatedWell.X;
                    var wellY = interpolatedWell.Y;

                    // output.m_data is indexed column first, then row, so the absolute column
                    // index is used as the first subscript.
                    var chamberColumnAbsoluteIndex = blockColumnOffset + chamberColumnIndex;
                    var chamberRowAbsoluteIndex = blockRowOffset + chamberRowIndex;

                    // Only the size of the offset matters, so drift in either direction counts the
                    // same.
                    var deltaX = Abs(wellX - output.m_data[chamberColumnAbsoluteIndex, chamberRowAbsoluteIndex].wellx);
                    var deltaY = Abs(wellY - output.m_data[chamberColumnAbsoluteIndex, chamberRowAbsoluteIndex].welly);

                    var isDeviant = false;

                    if (isHighDensityChip)
                    {
                        //Use great threshold for outliers. Do not use the outlier definition used in generic case but tighter criteria.  
                        //The histogram of HD200 IFC data shows that 99.9% chambers are within [-2/3C, 2/3C] where C is the ideal chamber grid spacing
                        var thresholdFactor = 0.6667f; //2/3

                        // The strict factor is much tighter. With an averaged spacing of 10 px,
                        // the relaxed limit is about 6.67 px and the strict limit is 2.5 px on
                        // each axis.
                        if (!isRelaxed)
                            thresholdFactor = 0.25f; //1/4

                        isDeviant = deltaX > averateSpacing_x * thresholdFactor || deltaY > averageSpacing_y * thresholdFactor;
                    }
                    else
                    {
                        // For other chips a chamber is deviant when either axis is off by more
                        // than a third of the nominal chamber size. For example, a size of 9 px
                        // gives a limit of about 3 px.
                        var thresholdFactor = 0.3333f;

                        isDeviant = deltaX > thresholdFactor * nominalSpacing_x || deltaY > thresholdFactor * nominalSpacing_y;
                    }


                    // A deviant chamber takes the interpolated position in place of its detected
                    // one. All other chambers keep their detected values.
                    if (isDeviant)
                    {
                        // Adding 0.5 before the ushort cast rounds to the nearest pixel. For
                        // example, 12.6 becomes 13.1, which truncates to 13.
                        output.m_data[chamberColumnAbsoluteIndex, chamberRowAbsoluteIndex].wellx = (ushort)(wellX + 0.5f);
                        output.m_data[chamberColumnAbsoluteIndex, chamberRowAbsoluteIndex].welly = (ushort)(wellY + 0.5f);
                        // The well average is read again at the new position so that intensity and
                        // location stay consistent.
                        output.m_data[chamberColumnAbsoluteIndex, chamberRowAbsoluteIndex].ave =
                            m_chiprunWrapper.GetWellAverage((ushort)(wellX + 0.5f), (ushort)(wellY + 0.5f));
                        // Clearing bwellfound marks the chamber as placed by interpolation rather
                        // than found in the image.
                        output.m_data[chamberColumnAbsoluteIndex, chamberRowAbsoluteIndex].bwellfound = false;
                    }
                }
            }
        }

        /// <summary>
        /// CalculateAveragedSpacings
        /// </summary>
        private void CalculateAveragedSpacings(GeneralMatrix X_a, int numberOfChamberRows,
            int numberOfChamberColumns, out float spacingX, out float spacingY)
        {
            // X_a stores four corner points as consecutive (x, y) pairs in column 0, at rows 0/1,
            // 2/3, 4/5 and 6/7.
            const int CRNR1 = 0;
            const int CRNR2 = 2;
            const int CRNR3 = 4;
            const int CRNR4 = 6;

            var x_crnr1 = (float)X_a[CRNR1, 0];
            var y_crnr1 = (float)X_a[CRNR1 + 1, 0];

            var x_crnr2 = (float)X_a[CRNR2, 0];
            var y_crnr2 = (float)X_a[CRNR2 + 1, 0];

            var x_crnr3 = (float)X_a[CRNR3, 0];
            var y_crnr3 = (float)X_a[CRNR3 + 1, 0];

            var x_crnr4 = (float)X_a[CRNR4, 0];
            var y_crnr4 = (float)X_a[CRNR4 + 1, 0];

            // spacing along the x and y axes of the array
            var dimensionX = (x_crnr2 - x_crnr1 + (x_crnr4 - x_crnr3)) / 2.0f;
            // The y extent averages corner 1 to corner 3 and corner 2 to corner 4, while the x
            // extent above averages 1 to 2 and 3 to 4. So corners 1 and 2 share a row, and corners
            // 1 and 3 share a column.
            var dimensionY = (y_crnr3 - y_crnr1 + (y_crnr4 - y_crnr2)) / 2.0f;

            // The extent spans count minus one gaps. For example, corners 1000 px apart across 101
            // columns give a spacing of 10 px.
            spacingX = dimensionX / (numberOfChamberColumns - 1);
            spacingY = dimensionY / (numberOfChamberRows - 1);
        }


        /// <summary>
        /// Maps a chamber index linearly onto [-1, 1] on each axis, with the first index at -1 and
        /// the last at +1. For example, column 2 of 5 gives 2/4·2−1 = 0, the centre.
        /// </summary>
        private PointF GetDesignLocation(int chamberRowIndex, int chamberColumnIndex, int numberOfChamberRows,
            int numberOfChamberColumns)
        {
            var dX = (chamberColumnIndex / (numberOfChamberColumns - 1.0f)) * 2.0f - 1.0f;
            var dY = (chamberRowIndex / (numberOfChamberRows - 1.0f)) * 2.0f - 1.0f;

            return new PointF(dX, dY);
        }

        /// <summary>
        /// ResetDeviantChambersWithTwinColumns()
        /// </summary>
        /// <param name="output"></param>
        private void ResetDeviantChambersWithTwinColumns(C2DBoxData output)
        {
            int numberOfChamberRows = m_iNumYWells;
            // The column count is half of m_iNumXWells. Integer division means an odd count rounds
            // down.
            int numberOfChamberColumns = m_iNumXWells / 2;

            // twinColumns is handed to ResetDeviantTwinChambers. It is 1 for the HD200 v1.1 layout
            // and 2 for any other chip.
            int twinColumns = 1; // for HD200 it is single column twin.

            if (!IsHD200kV1_1())
            {
                twinColumns = 2; // for the other chips twin columns are two. 
            }

            // Casting to float before dividing keeps the ratio of chamber size to camera pixel
            // resolution fractional.
            var pixelSizeX = (float)m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX /
                             m_chipRun.CCDCamera.PixelResolution.X;

            var pixelSizeY = (float)m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY /
                             m_chipRun.CCDCamera.PixelResolution.Y;

            // If camera is rotated, swap the pixel sizes
            if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                // A 90° or 270° camera rotation swaps image axes relative to the chip, so the two
                // per-axis values are exchanged.
                var tmp = pixelSizeX;
                pixelSizeX = pixelSizeY;
                pixelSizeY = tmp;
            }

            var nominalBlockSize = new SizeF((float)pixelSizeX, (float)pixelSizeY);

            // The nominal chamber spacing is fixed at 6.96 on both axes, whatever the chip
            // definition says.
            var nominalChamberSpacing = new SizeF(6.96f, 6.96f);

            var partitionType = InterpolationPartitionType.FourBlocksPartition;

            // For HD200 v4.5 the computed block size is replaced by fixed values, and the grid is
            // fitted as a single block instead of four.
            if (IsHD200kV4_5())
            {
                //this is approximately correct for a stand alone block in HDx4.5
                nominalBlockSize = new SizeF(8.0f, 6.33f);
                partitionType = InterpolationPartitionType.SingleBlockPartition;
            }

            var isHighDensityChip = true;

            // The interpolator is always built in high-density mode with the automatic cell
            // scheme, using the sizes and partition chosen above.
            var lsqInterpolation2D = new LeastSquaresInterpolation2D(numberOfChamberRows, numberOfChamberColumns, output, nominalBlockSize, nominalChamberSpacing, isHighDensityChip, CellInterpolationScheme.cellInterpolationSchemeAuto, partitionType);

            // The interpolator performs the deviant reset over the whole output grid, using
            // twinColumns and the chip-run wrapper.
            lsqInterpolation2D.ResetDeviantTwinChambers(output, twinColumns, m_chiprunWrapper);
        }
        #endregion

        // ***************************************************************************************************
        // public methods
        // ***************************************************************************************************
        #region public methods
        /// <summary>
        /// CNV ddCt calculation
        /// </summary>
        /// <param name="input">input objects</param>
        /// <param name="pars">parameters</param>
        /// <param name="output">output</param>
        /// <returns>error code</returns>
        public eAnalysisERROR CNVddCtCalculation(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // These negative sentinels share the copy-number arrays. -3 means no manual call, -2
            // means a called value that failed the quality threshold, and -1 means no call was
            // made.
            const int noManualCall = -3;
            const int ampDoesNotQualify = -2;
            const int notCalled = -1;

            // ddCt calculation
            if (m_fw.m_chipRun.ApplicationType != ApplicationType.CNV_QuantStudio)
            {
                // Other application types return success at once and leave every output untouched.
                return eAnalysisERROR.eAnalysisERROR_NONE;
            }

            // pars and input are read by fixed position. A wrong element type at any index throws
            // InvalidCastException during these casts.
            var qualityThreshold = (double)pars[0];
            var ctValues = (C1D2DDouble)input[0];
            var ctQualityScore = (C1D2DDouble)input[1];
            var ctAuxiliaryValues = (C1D2DDouble)input[2];
            var ctQualityPass = (C1D2DBool)input[3];
            var ctQualityManual = (C1D2DByte)input[4];
            var deltaCtReagent = (C1D2DDouble)input[5];
            var deltaCtReagentQualityScore = (C1D2DDouble)input[6];
            var deltaCtReagentQualityPass = (C1D2DBool)input[7];
            var deltaCtReagentQualityManual = (C1D2DByte)input[8];
            var deltaDeltaCt = (C1D2DDouble)input[9];
            var cnvRelativeValues = (C1D2DDouble)input[10];
            var deltaDeltaCtQualityScore = (C1D2DDouble)input[11];
            var deltaDeltaCtQualityPass = (C1D2DBool)input[12];
            var deltaDeltaCtQualityManual = (C1D2DByte)input[13];
            var CNVSampleDetectorPairKeys = (C1DString)input[14];
            var RowIdxTask = (C1DString)input[15];
            var ColIdxTask = (C1DString)input[16];

            // Most per-group outputs are sized to the number of sample–detector keys in
            // chamberGroupDictionary.
            var chamberGroupCount = chamberGroupDictionary.Count;

            var cnvValue = (C1DDouble)output[0];

            // resize to the number of sample detector pairs.
            ModifyOutputDimension(cnvValue, chamberGroupCount);

            var predictedCopyNumber = (C1DInt)output[1];

            // resize to the number of sample detector pairs.
            ModifyOutputDimension(predictedCopyNumber, chamberGroupCount);

            var modifiedPredictedCopyNumber = (C1DInt)output[2];
            
            // Manual calls survive between runs. The array is rebuilt and filled with -3 only when
            // it has never been allocated or a reset was requested.
            if (modifiedPredictedCopyNumber.m_data == null || manualCallResetFlag)
            {
                ModifyOutputDimension(modifiedPredictedCopyNumber, chamberGroupCount);

                for (var index = 0; index < chamberGroupCount; ++index)
                {
                    modifiedPredictedCopyNumber.m_data[index] = noManualCall;
                }
            }


            // The reset request is one-shot and is cleared once the manual calls have been wiped.
            if (manualCallResetFlag)
            {
                manualCallResetFlag = false;
            }


            var finalCopyNumber = (C1DInt)output[3];

            // resize to the number of sample detector pairs.
            ModifyOutputDimension(finalCopyNumber, chamberGroupCount);

            var confidenceScore = (C1DDouble)output[4];

            // resize to the number of sample detector pairs.
            ModifyOutputDimension(confidenceScore, chamberGroupCount);

            var confidenceScoreManual = (C1DByte)output[5];

            ModifyOutputDimension(confidenceScoreManual, chamberGroupCount);

            var CtCNVTargets  = (C1DDouble)output[6];

            // resize to the number of sample detector pairs.
            ModifyOutputDimension(CtCNVTargets, chamberGroupCount);

            var cnvMinimum = (C1DDouble)output[7];
            // resize to the number of sample detector pairs.
            ModifyOutputDimension(cnvMinimum, chamberGroupCount);

            var cnvMaximum = (C1DDouble)output[8];
            // resize to the number of sample detector pairs.
            ModifyOutputDimension(cnvMaximum, chamberGroupCount);

            var cnvRange = (C1DDouble)output[9];

            ModifyOutputDimension(cnvRange, chamberGroupCount);

            var cnMuCtTargets  = (C1DDouble)output[10];
            
            ModifyOutputDimension(cnMuCtTargets, chamberGroupCount);

            var cnMuCtTargetsQualityScore = (C1DDouble)output[11];

            ModifyOutputDimension(cnMuCtTargetsQualityScore, chamberGroupCount);

            var cnMuCtTargetsQualityCall = (C1DBool)output[12];

            ModifyOutputDimension(cnMuCtTargetsQualityCall, chamberGroupCount);

            var cnMuCtTargetsQualityManaul = (C1DByte)output[13];

            ModifyOutputDimension(cnMuCtTargetsQualityManaul, chamberGroupCount);

            var cnMuCtReferences  = (C1DDouble)output[14];

            ModifyOutputDimension(cnMuCtReferences, chamberGroupCount);

            var cnMuCtReferencesQualityScore = (C1DDouble)output[15];

            ModifyOutputDimension(cnMuCtReferencesQualityScore, chamberGroupCount);

            var cnMuCtReferencesQualityCall = (C1DBool)output[16];

            ModifyOutputDimension(cnMuCtReferencesQualityCall, chamberGroupCount);

            var cnMuCtReferencesQualityManaul = (C1DByte)output[17];

            ModifyOutputDimension(cnMuCtReferencesQualityManaul, chamberGroupCount);

            var cnDeltaCt  = (C1DDouble)output[18];

            ModifyOutputDimension(cnDeltaCt, chamberGroupCount);

            var cnDeltaCtQualityScore = (C1DDouble)output[19];

            ModifyOutputDimension(cnDeltaCtQualityScore, chamberGroupCount);

            var cnDeltaCtQualityCall = (C1DBool)output[20];

            ModifyOutputDimension(cnDeltaCtQualityCall, chamberGroupCount);

            var cnDeltaCtQualityManaul = (C1DByte)output[21];

            ModifyOutputDimension(cnDeltaCtQualityManaul, chamberGroupCount);

            var cnDeltaDeltaCt  = (C1DDouble)output[22];

            ModifyOutputDimension(cnDeltaDeltaCt, chamberGroupCount);

            var cnDeltaDeltaCtQualityScore = (C1DDouble)output[23];

            ModifyOutputDimension(cnDeltaDeltaCtQualityScore, chamberGroupCount);

            var cnDeltaDeltaCtQualityCall = (C1DBool)output[24];

            ModifyOutputDimension(cnDeltaDeltaCtQualityCall, chamberGroupCount);

            var cnDeltaDeltaCtQualityManaul = (C1DByte)output[25];

            ModifyOutputDimension(cnDeltaDeltaCtQualityManaul, chamberGroupCount);

            // The triplet outputs are sized by the row and column task index lists rather than by
            // the group count.
            var RowIdxTaskLen = RowIdxTask.m_data.GetLength(0);
            var ColIdxTaskLen = ColIdxTask.m_data.GetLength(0);

            var cnvValueTriplets = (C2DInt)output[26];
            ModifyOutputDimension(cnvValueTriplets, RowIdxTaskLen, ColIdxTaskLen);

            var predictedCopyNumberTriplets = (C2DBool)output[27];
            ModifyOutputDimension(predictedCopyNumberTriplets, RowIdxTaskLen, ColIdxTaskLen);

            var confidenceScoreTriplets = (C2DDouble)output[28];
            ModifyOutputDimension(confidenceScoreTriplets, RowIdxTaskLen, ColIdxTaskLen);

            // One mixture-model entry is kept per column task.
            var pars2 = (C1DMixtureModel)output[29];
            // resize to the ColIdxTask pars
            ModifyOutputDimension(pars2, ColIdxTaskLen);

            var cnReplicateCount = (C1DInt)output[30];
            // resize to the number of sample detector pairs.
            ModifyOutputDimension(cnReplicateCount, chamberGroupCount);

            var cnReplicateUsedCount = (C1DInt)output[31];
            ModifyOutputDimension(cnReplicateUsedCount, chamberGroupCount);

            #region Initialization
            // Every per-group output is seeded before any calculation, so groups that the later
            // steps skip keep these defaults.
            var maximumCopyNumber = CNVddCtClusteringAlgorithm.MaximumCopyNumber;

            for (var chamberGroupIndex = 0; chamberGroupIndex < chamberGroupCount; ++chamberGroupIndex)
            {
                cnvValue.m_data[chamberGroupIndex] = maximumCopyNumber;
                predictedCopyNumber.m_data[chamberGroupIndex] = notCalled;
                if (manualCallResetFlag)
                {
                    modifiedPredictedCopyNumber.m_data[chamberGroupIndex] = noManualCall;
                }
                confidenceScore.m_data[chamberGroupIndex] = 0;
                confidenceScoreManual.m_data[chamberGroupIndex] = 0;
                // 999 is the same value the mean calculations treat as invalid.
                CtCNVTargets.m_data[chamberGroupIndex] = 999;
                cnMuCtTargetsQualityScore.m_data[chamberGroupIndex] = 0;
                cnMuCtTargetsQualityCall.m_data[chamberGroupIndex] = false;
                cnMuCtTargetsQualityManaul.m_data[chamberGroupIndex] = 0;
                cnMuCtReferencesQualityScore.m_data[chamberGroupIndex] = 0;
                cnMuCtReferencesQualityCall.m_data[chamberGroupIndex] = false;
                cnMuCtReferencesQualityManaul.m_data[chamberGroupIndex] = 0;
                cnDeltaCtQualityScore.m_data[chamberGroupIndex] = 0;
                cnDeltaCtQualityCall.m_data[chamberGroupIndex] = false;
                cnDeltaCtQualityManaul.m_data[chamberGroupIndex] = 0;
                cnDeltaDeltaCtQualityScore.m_data[chamberGroupIndex] = 0;
                cnDeltaDeltaCtQualityCall.m_data[chamberGroupIndex] = false;
                cnDeltaDeltaCtQualityManaul.m_data[chamberGroupIndex] = 0;
                cnReplicateCount.m_data[chamberGroupIndex] = 0;
                cnReplicateUsedCount.m_data[chamberGroupIndex] = 0;
            }

            #endregion

            // This call fills the four per-group means with their qualities, calls and replicate
            // counts, and writes the doubled copy-number estimate into cnvValue.
            CalculateAllCNVMeanValueQualityScoreCall(
                CNVSampleDetectorPairKeys,
                ctValues,
                ctQualityScore,
                ctQualityManual,
                deltaCtReagent,
                deltaCtReagentQualityScore,
                deltaCtReagentQualityManual,
                deltaDeltaCt,
                deltaDeltaCtQualityScore,
                deltaDeltaCtQualityManual,
                cnMuCtTargets,
                cnMuCtTargetsQualityScore,
                cnMuCtTargetsQualityCall,
                cnMuCtTargetsQualityManaul,
                cnMuCtReferences,
                cnMuCtReferencesQualityScore,
                cnMuCtReferencesQualityCall,
                cnMuCtReferencesQualityManaul,
                cnDeltaCt,
                cnDeltaCtQualityScore,
                cnDeltaCtQualityCall,
                cnDeltaCtQualityManaul,
                cnDeltaDeltaCt,
                cnDeltaDeltaCtQualityScore,
                cnDeltaDeltaCtQualityCall,
                cnDeltaDeltaCtQualityManaul,
                cnvValue,
                cnReplicateCount,
                cnReplicateUsedCount
            );

            // Prediction runs after cnvValue is filled and receives the task index lists, pars2,
            // predictedCopyNumber, confidenceScore and CtCNVTargets.
            CalculatePredictedCopyNumber(
                cnvValue,
                RowIdxTask,
                ColIdxTask,
                CNVSampleDetectorPairKeys,
                pars2,
                predictedCopyNumber,
                confidenceScore,
                CtCNVTargets
            );

            // A manual call wins whenever one exists. Otherwise the predicted call is used,
            // subject to the quality threshold.
            for (var chamberGroupIndex = 0; chamberGroupIndex < chamberGroupCount; ++chamberGroupIndex)
            {
                if (modifiedPredictedCopyNumber.m_data[chamberGroupIndex] != noManualCall)
                {
                    finalCopyNumber.m_data[chamberGroupIndex] = modifiedPredictedCopyNumber.m_data[chamberGroupIndex];
                }
                else
                {
                    var isValidCN = predictedCopyNumber.m_data[chamberGroupIndex] != notCalled;

                    finalCopyNumber.m_data[chamberGroupIndex] = predictedCopyNumber.m_data[chamberGroupIndex];
                    // Only real calls are downgraded. For example, a prediction of 2 with
                    // confidence 0.4 and threshold 0.5 becomes -2, while -1 stays -1 at any
                    // confidence. A confidence exactly equal to the threshold also fails.
                    if (isValidCN && confidenceScore.m_data[chamberGroupIndex] <= qualityThreshold)
                    {
                        finalCopyNumber.m_data[chamberGroupIndex] = ampDoesNotQualify;
                    }
                }
            }

            // Calculate and set CNVMinMaxRange
            var cnvddCtTargetDetectorChannelIndex =
                GetCNVddCtTargetDetectorChannelIndex();

            // The min, max and range outputs are derived from the relative CNV values on the
            // target detector channel.
            SetCNVMinMaxRange(
                CNVSampleDetectorPairKeys,
                cnvRelativeValues,
                cnvddCtTargetDetectorChannelIndex,
                cnvMinimum,
                cnvMaximum,
                cnvRange
            );

            return eAnalysisERROR.eAnalysisERROR_NONE;
        }

        /// <summary>
        /// Calculates the value, quality and status for all four CNV score types. 
        /// </summary>
        private void CalculateAllCNVMeanValueQualityScoreCall(C1DString CNVSampleDetectorPairKeys, C1D2DDouble ctValues, C1D2DDouble ctQualityScore, C1D2DByte ctQualityManual, C1D2DDouble deltaCtReagent, C1D2DDouble deltaCtReagentQualityScore, C1D2DByte deltaCtReagentQualityManual, C1D2DDouble deltaDeltaCt, C1D2DDouble deltaDeltaCtQualityScore, C1D2DByte deltaDeltaCtQualityManual, C1DDouble cnMuCtTargets, C1DDouble cnMuCtTargetsQualityScore, C1DBool cnMuCtTargetsQualityCall, C1DByte cnMuCtTargetsQualityManaul, C1DDouble cnMuCtReferences, C1DDouble cnMuCtReferencesQualityScore, C1DBool cnMuCtReferencesQualityCall, C1DByte cnMuCtReferencesQualityManaul, C1DDouble cnDeltaCt, C1DDouble cnDeltaCtQualityScore, C1DBool cnDeltaCtQualityCall, C1DByte cnDeltaCtQualityManaul, C1DDouble cnDeltaDeltaCt, C1DDouble cnDeltaDeltaCtQualityScore, C1DBool cnDeltaDeltaCtQualityCall, C1DByte cnDeltaDeltaCtQualityManaul, C1DDouble cnCalculated, C1DInt cnReplicateCount, C1DInt cnReplicateUsedCount)
        {
            // A value approximately equal to 999 marks a missing or invalid result in both the
            // inputs and the means.
            const double cnInvalid = 999.0;

            var cnvddCtTargetDetectorChannelIndex = GetCNVddCtTargetDetectorChannelIndex();

            // The first pass averages raw Ct on the target detector channel.
            CalculateCNVMeanValueQualityScoreCall(
                CNVSampleDetectorPairKeys,
                ctValues,
                ctQualityScore,
                ctQualityManual,
                cnvddCtTargetDetectorChannelIndex,
                cnMuCtTargets,
                cnMuCtTargetsQualityScore,
                cnMuCtTargetsQualityCall,
                cnMuCtTargetsQualityManaul,
                null,
                null
            );

            var cnvddCtReferenceDetectorChannelIndex =
                GetCNVddCtReferenceDetectorChannelIndex();

            // The second pass averages raw Ct on the reference detector channel.
            CalculateCNVMeanValueQualityScoreCall(
                CNVSampleDetectorPairKeys,
                ctValues,
                ctQualityScore,
                ctQualityManual,
                cnvddCtReferenceDetectorChannelIndex,
                cnMuCtReferences,
                cnMuCtReferencesQualityScore,
                cnMuCtReferencesQualityCall,
                cnMuCtReferencesQualityManaul,
                null,
                null
            );

            // The third pass averages reagent ΔCt, which is read on the target channel.
            CalculateCNVMeanValueQualityScoreCall(
                CNVSampleDetectorPairKeys,
                deltaCtReagent,
                deltaCtReagentQualityScore,
                deltaCtReagentQualityManual,
                cnvddCtTargetDetectorChannelIndex,
                cnDeltaCt,
                cnDeltaCtQualityScore,
                cnDeltaCtQualityCall,
                cnDeltaCtQualityManaul,
                null,
                null
            );

            // Only the ΔΔCt pass records how many replicates each group has and how many were
            // used.
            CalculateCNVMeanValueQualityScoreCall(
                CNVSampleDetectorPairKeys,
                deltaDeltaCt,
                deltaDeltaCtQualityScore,
                deltaDeltaCtQualityManual,
                cnvddCtTargetDetectorChannelIndex,
                cnDeltaDeltaCt,
                cnDeltaDeltaCtQualityScore,
                cnDeltaDeltaCtQualityCall,
                cnDeltaDeltaCtQualityManaul,
                cnReplicateCount,
                cnReplicateUsedCount
            );

            var maximumCopyNumber = CNVddCtClusteringAlgorithm.MaximumCopyNumber;

            var rows = CNVSampleDetectorPairKeys.m_data.Length;
            // Twice the maximum copy number serves as a marker for "no usable data". The doubling
            // loop below leaves it unchanged.
            var cnCalculatedDenominator = maximumCopyNumber * 2.0;

            for (var chamberGroupIndex = 0; chamberGroupIndex < rows; ++chamberGroupIndex)
            {
                var sampleDetectorPairKey = CNVSampleDetectorPairKeys.m_data[chamberGroupIndex];
                // An empty chamber group gets the no-data marker straight away.
                if (chamberGroupDictionary[sampleDetectorPairKey].Count < 1)
                {
                    cnCalculated.m_data[chamberGroupIndex] = cnCalculatedDenominator;
                }
                else
                {
                    // A valid ΔΔCt gives the relative quantity 2^(−ΔΔCt). For example, ΔΔCt = 0
                    // gives 1 and ΔΔCt = 1 gives 0.5.
                    if (!ApproximatelyEqual(cnDeltaDeltaCt.m_data[chamberGroupIndex], cnInvalid))
                    {
                        var x = -cnDeltaDeltaCt.m_data[chamberGroupIndex];
                        cnCalculated.m_data[chamberGroupIndex] = Pow(2, x);
                    }
                    else if (ApproximatelyEqual(cnMuCtReferences.m_data[chamberGroupIndex],
                                 cnInvalid))
                    {
                        // Without a valid reference mean the value is set to -1, which the
                        // doubling loop skips.
                        cnCalculated.m_data[chamberGroupIndex] = -1.0;
                    }
                    else if (!ApproximatelyEqual(cnMuCtTargets.m_data[chamberGroupIndex],
                                 cnInvalid))
                    {
                        // With a valid reference and a valid target but no ΔΔCt, the estimate is
                        // 0.
                        cnCalculated.m_data[chamberGroupIndex] = 0.0;
                    }
                    else
                    {
                        // Any remaining case, a valid reference with no valid target, gets the
                        // no-data marker.
                        cnCalculated.m_data[chamberGroupIndex] = cnCalculatedDenominator;
                    }
                }
            }

            for (var chamberGroupIndex = 0; chamberGroupIndex < rows; ++chamberGroupIndex)
            {
                // Ordinary estimates are doubled to a copy number and capped at the maximum plus
                // one. For example, 0.5 becomes 1 and 1 becomes 2, while 0 stays 0 and -1 and the
                // marker are skipped.
                if (!(cnCalculated.m_data[chamberGroupIndex] < 0.0)
                    && !ApproximatelyEqual(cnCalculated.m_data[chamberGroupIndex], cnCalculatedDenominator))
                {
                    cnCalculated.m_data[chamberGroupIndex] *= 2.0;
                    cnCalculated.m_data[chamberGroupIndex] = Min(maximumCopyNumber + 1.0,
                        cnCalculated.m_data[chamberGroupIndex]);
                }
            }
        }

        /// <summary>
        /// Calculates the mean value and quality score.
        /// </summary>
        private void CalculateCNVMeanValueQualityScoreCall(C1DString CNVSampleDetectorPairKeys, C1D2DDouble value1D2DDouble, C1D2DDouble quality1D2DDouble, C1D2DByte man1D2DByte, int channelIndex, C1DDouble mean1DDouble, C1DDouble quality1DDouble, C1DBool call1DBool, C1DByte man1DByte, C1DInt cnReplicateCount, C1DInt cnReplicateUsedCount)
        {
            // Values approximately equal to 999 are left out of every mean.
            const double cnInvalid = 999.0;

            // A group's call is true only when its averaged quality is strictly above this
            // threshold.
            var cnQualityThreshold = m_fw.QualityThreshold();

            var rows = CNVSampleDetectorPairKeys.m_data.Length;

            for (var chamberGroupIndex = 0; chamberGroupIndex < rows; ++chamberGroupIndex)
            {
                var sampleDetectorPairKey = CNVSampleDetectorPairKeys.m_data[chamberGroupIndex];

                var chamberGroup = chamberGroupDictionary[sampleDetectorPairKey];
                var count = chamberGroup.Count;
                // An empty group gets only the invalid mean. Its quality, call and manual byte
                // keep the values the caller seeded.
                if (count < 1)
                {
                    mean1DDouble.m_data[chamberGroupIndex] = cnInvalid;
                }
                else
                {
                    // The replicate count is the full group size, taken before count is reused
                    // below to tally the chambers actually averaged.
                    if (cnReplicateCount != null) cnReplicateCount.m_data[chamberGroupIndex] = count;
                    var sum = 0.0;
                    var sumQuality = 0.0;
                    count = 0;
                    foreach (var cp in chamberGroup)
                    {
                        var chamberRowIndex = cp.Item1;
                        var chamberColumnIndex = cp.Item2;

                        // Values are looked up by channel first, then by the chamber's row and
                        // column from the group tuple.
                        var value = value1D2DDouble.m_data[channelIndex].m_data[chamberRowIndex, chamberColumnIndex];

                        var isValid = !ApproximatelyEqual(value, cnInvalid);

                        if (man1D2DByte != null && man1D2DByte.m_data != null && channelIndex < man1D2DByte.m_data.Length && man1D2DByte.m_data[channelIndex] != null && man1D2DByte.m_data[channelIndex].m_data != null && chamberGroupIndex < man1D2DByte.m_data[channelIndex].m_data.Length)
                        {
                            // When a manual-flag array is present for the channel, bit 0 of the
                            // chamber's flag byte must also be set. A cleared bit drops that
                            // chamber from the mean.
                            var isManEnabled = (man1D2DByte.m_data[channelIndex].m_data[chamberRowIndex, chamberColumnIndex] & 1) != 0;
                            isValid = isValid && isManEnabled;
                        }

                        if (isValid)
                        {                            
                            sum += value;
                            // Quality is summed only when a quality array is present. Without one,
                            // sumQuality stays 0 and the averaged quality is 0.
                            if (quality1D2DDouble != null && quality1D2DDouble.m_data != null && channelIndex < quality1D2DDouble.m_data.Length && quality1D2DDouble.m_data[channelIndex] != null && quality1D2DDouble.m_data[channelIndex].m_data != null && chamberGroupIndex < quality1D2DDouble.m_data[channelIndex].m_data.Length) 
                            {
                                sumQuality += quality1D2DDouble.m_data[channelIndex].m_data[chamberRowIndex, chamberColumnIndex];
                            }
                            ++count;
                        }
                    }
                    // The used count can be less than the replicate count. For example, values
                    // 25.1, 999 and 25.3 give 3 replicates, 2 used and a mean of 25.2.
                    if (cnReplicateUsedCount != null) cnReplicateUsedCount.m_data[chamberGroupIndex] = count;

                    if (count > 0)
                    {
                        if (mean1DDouble != null && mean1DDouble.m_data != null && chamberGroupIndex < mean1DDouble.m_data.Length)
                        {
                            // Both the mean and the averaged quality divide by the number of
                            // chambers that passed the filters, not by the group size.
                            var mean = sum / count;
                            mean1DDouble.m_data[chamberGroupIndex] = mean;
                        }
                        if (quality1DDouble != null && quality1DDouble.m_data != null && chamberGroupIndex < quality1DDouble.m_data.Length) 
                        {
                            var quality = sumQuality / count;

                            quality1DDouble.m_data[chamberGroupIndex] = quality;
                            if (call1DBool != null && call1DBool.m_data != null && chamberGroupIndex < call1DBool.m_data.Length)
                            {
                                call1DBool.m_data[chamberGroupIndex] = quality1DDouble.m_data[chamberGroupIndex] > cnQualityThreshold;
                            }

                            // Bit 1 of the group's manual byte marks a user edit. When it is set,
                            // the byte is kept; otherwise it is overwritten with the new call as 1
                            // or 0.
                            var notEditedFlag = 2;

                            if (man1DByte != null && man1DByte.m_data != null && chamberGroupIndex < man1DByte.m_data.Length && (man1DByte.m_data[chamberGroupIndex] & notEditedFlag) != notEditedFlag)
                            {
                                man1DByte.m_data[chamberGroupIndex] = call1DBool.m_data[chamberGroupIndex] ? (byte)1 : (byte)0;
                            }
                        }
                    }
                    else
                    {
                        // When no chamber passed, the group is reset to an invalid mean, zero
                        // quality, a false call and a cleared manual byte. An edited flag is
                        // cleared too.
                        if (mean1DDouble != null && mean1DDouble.m_data != null && chamberGroupIndex < mean1DDouble.m_data.Length)
                        {
                            mean1DDouble.m_data[chamberGroupIndex] = cnInvalid;
                        }
                        if (quality1DDouble != null && quality1DDouble.m_data != null && chamberGroupIndex < quality1DDouble.m_data.Length)
                        {
                            quality1DDouble.m_data[chamberGroupIndex] = 0.0;
                        }
                        if (call1DBool != null && call1DBool.m_data != null && chamberGroupIndex < call1DBool.m_data.Length)
                        {
                            call1DBool.m_data[chamberGroupIndex] = false;
                        }
                        if (man1DByte != null && man1DByte.m_data != null && chamberGroupIndex < man1DByte.m_data.Length)
                        {
                            man1DByte.m_data[chamberGroupIndex] = 0;
                        }
                    }
                }
            }
        }
        #endregion
    }
}

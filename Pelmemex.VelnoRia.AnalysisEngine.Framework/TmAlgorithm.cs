/*
 * Turns the per-cycle fluorescence ratio images of a melting run into negated first-derivative
 * images, one plane per cycle and color, plus a cycle-index window for each color and sample.
 * Initialize must run first, because it builds the normalized Gaussian weights and the
 * Savitzky-Golay coefficients that every later step reads. CalculateDerivative drives the rest:
 * for each color and each assay or block it fills fData, takes the window from a stored
 * COOLED_TEMPERATURE_RANGES parameter or detects it from run lengths, optionally removes an
 * exponential baseline and normalizes, then differentiates. fData and dfData are shared buffers,
 * overwritten for each pair, so rows must be produced and consumed in the same chamber order.
 */
using System;
using System.Drawing;
using DotNetMatrix;
using Pelmemex.VelnoRia.DataModel;
using System.Collections.Generic;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>
    /// Holds one chip run's geometry, temperature mapping and filter coefficients. It reuses its
    /// fData and dfData fields as scratch buffers, so one instance handles one color and sample at
    /// a time, and each step relies on the step before it having filled those buffers.
    /// </summary>
    public class TmAlgorithm
    {
        /// <summary>
        /// Supplies the chamber iterators, block bounding boxes, reagent lookups, the parameter
        /// store and the index-to-temperature mapping used throughout. Every method that reads it
        /// assumes it is non-null, except UsesInletRangesParameter, which checks.
        /// </summary>
        Pelmemex.VelnoRia.DataModel.ChipRun chipRun = null;

        /// <summary>
        /// Sets the size of the cycle dimension of fData and dfData and bounds every cycle loop, so
        /// ratio must hold a plane for each cycle index below it.
        /// </summary>
        int numberOfCycles = int.MinValue;  // This is only the max bound number of cycles since different assays may have different number of cycles.
        /// <summary>
        /// Color loops start at 1, so plane 0 is never processed. Color c maps to entry c - 1 of
        /// probeTypeArray and ReagentArray.
        /// </summary>
        int numberOfColors = int.MinValue;
        int numberOfXWells = int.MinValue;
        int numberOfYWells = int.MinValue;

        // No auto-detection of range for gene expression; no auto-detection of range for user-defined labels in melting curve
        bool forceAutoDetection = false;
        /// <summary>
        /// When true, CalculateDerivative copies the raw ratios and takes the window only from the
        /// stored parameter. When false, it first runs smoothing, range detection, baseline removal
        /// and normalization.
        /// </summary>
        bool tmAnalysis = false;

        // Used by native TM Alg.
        Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp.ChipRunWrapper chipRunWrapper;
        /// <summary>
        /// Supplies each color's start and end temperature, which CalculateDerivative turns into
        /// the starting cycle window.
        /// </summary>
        CZenrevioAlgFW fw = null;
        /// <summary>
        /// Magnitudes at or below this count as zero. It guards the divisions in edge rescaling,
        /// normalization and exponential fitting.
        /// </summary>
        const double EPSILON = 1.0e-12;
        /// <summary>
        /// Compared against dC_, which is scaled so that its largest absolute value per sample is
        /// 1. A cycle counts as flat when its value lies within 1% of that peak.
        /// </summary>
        const double runLengthThreshold = 0.01;

        /// <summary>
        /// Normalized Gaussian weights of length 2 * gaussianFilterHalfSize + 1, centered at index
        /// gaussianFilterHalfSize. Null until Initialize runs.
        /// </summary>
        double[] gaussian = null;
        /// <summary>
        /// Derivative coefficients with leftFilterSize + rightFilterSize + 1 entries. Entry
        /// leftFilterSize weights the center cycle, and lower entries weight earlier cycles.
        /// </summary>
        double[] savitzkyGolay = null;

        // For caching mFilteredData from GaussianFiltering() for use in CalculateFirstDerivatives().
        double[,] fData = null;
        /// <summary>
        /// Derivative per chamber row and cycle, reallocated on every CalculateFirstDerivatives
        /// call. Row d lines up with row d of fData.
        /// </summary>
        double[,] dfData = null;
        /// <summary>
        /// Half width of the Gaussian window. Cycles closer than this to either end of the run get
        /// a shrunken window.
        /// </summary>
        int gaussianFilterHalfSize = int.MinValue;
        int gaussianFilterSize = int.MinValue;
        /// <summary>
        /// Number of cycles before and after the center in the derivative window.
        /// SetupSavitzkyGolayFilter may widen it, and it must always fit the length of
        /// savitzkyGolay.
        /// </summary>
        int leftFilterSize = int.MinValue;
        int rightFilterSize = int.MinValue;

        /// <summary>
        /// Every non-block path takes its assay counts, samples per assay and chamber positions
        /// from this iterator.
        /// </summary>
        public ChipAssaysIterator ChipAssaysIterator => chipRun.ChipAssaysIterator;

        /// <summary>
        /// Temperature at cycle index 0. Together with incT it converts fw temperatures to indices
        /// as (T - minT) / incT.
        /// </summary>
        double minT = double.NaN;
        double maxT = double.NaN;
        double incT = double.NaN;
        /// <summary>
        /// Also decides whether DetectRunLength scans forward or backward, and from which end of
        /// the run the first bound is searched.
        /// </summary>
        bool unlabeledProbeMethod = true;  // Melting curve goes up over time for unlabeled probe method and goes down for all other methods

        /// <summary>
        /// Only stores its arguments. The filter arrays and sizes stay unset until Initialize is
        /// called.
        /// </summary>
        public TmAlgorithm(ChipRun chipRun, ChipRunWrapper chipRunWrapper, CZenrevioAlgFW fw,
            int numberOfCycles, int numberOfColors, int numberOfXWells, int numberOfYWells,
            double minT, double maxT, double incT, bool forceAutoDetection, bool unlabeledProbeMethod, bool tmAnalysis)
        {
            this.chipRun = chipRun;
            this.chipRunWrapper = chipRunWrapper;
            this.fw = fw;
            this.numberOfCycles = numberOfCycles;
            this.numberOfColors = numberOfColors;
            this.numberOfXWells = numberOfXWells;
            this.numberOfYWells = numberOfYWells;
            this.minT = minT;
            this.maxT = maxT;
            this.incT = incT;
            this.forceAutoDetection = forceAutoDetection;
            this.unlabeledProbeMethod = unlabeledProbeMethod;
            this.tmAnalysis = tmAnalysis;
        }

        /// <summary>
        /// Builds both filters. The ref sizes come back widened when degreeOfPolynomials does not
        /// fit the window. Example: left 2, right 2 and degree 6 give a 5-point window, which is
        /// too small, so the size becomes 7, left becomes (int)(3.5 + 0.5) = 4, right becomes 4,
        /// and the final window has 9 points.
        /// </summary>
        public void Initialize(int filterHalfLength, double sigmaInCycles, int orderOfDerivatives, int degreeOfPolynomials,
            ref int leftFilterSize, ref int rightFilterSize)
        {
            SetupGaussianFilter(filterHalfLength, sigmaInCycles);
            SetupSavitzkyGolayFilter(orderOfDerivatives, degreeOfPolynomials, ref leftFilterSize, ref rightFilterSize);
        }

        /// <summary>
        /// True when the run has more than one block and the chip type contains none of the three
        /// listed strings. The result switches every buffer between per-block bounding-box
        /// addressing and per-assay iterator addressing.
        /// </summary>
        bool IsDIDChip()
        {
            return (chipRun.GetBlockCount() > 1 &&
                (!chipRun.chipDefinition.Type.Contains("FR192.24 (160x)") &&
                 !chipRun.chipDefinition.Type.Contains("192.24 (166x)") &&
                 !chipRun.chipDefinition.Type.Contains("192.24 (169x)")));
        }

        /// <summary>
        /// Entry point. Processes every color from 1 and, for each color, every block or assay. A
        /// sample is handled when assayOrBlockIndex is -1 or its dirty flag is set; the flag array
        /// is read only when the index is not -1. For each handled pair it stores the window bounds
        /// as cycle indices at [c, s] and writes negated derivatives into derivative. The
        /// non-tmAnalysis path also fills origionalDerivative.
        /// </summary>
        public void CalculateDerivative(int assayOrBlockIndex, bool[] mappedDirtyAssayFlags,
            C2D2DDouble ratio, C2DString sampleType, C2D2DDouble derivative, C2D2DDouble origionalDerivative,
            C2DDouble assayRange2DLowerBound, C2DDouble assayRange2DUpperBound)
        {
            // Creates any missing derivative plane with the dimensions of its ratio plane. Planes
            // that already exist keep their values, and only the chambers processed later get
            // overwritten.
            InitializeOutputDerivativeData(ratio, derivative);

            // Get Ranges from CZenrevioAlgFW::MeltingTMRange(). The precalculated fw.MeltingTMRange() 
            // returns an array with start round down and end round up. We are going to use these
            // as realMinT and realMaxT to adjust or verify our own calculated range in the run.
            for (int c = 1; c < numberOfColors; c++)
            {
                double tempMin = minT;  // Start temperature of all cycles
                double tempMax = maxT;  // End temperature of all cycles
                fw.MeltingTMRange(c, ref tempMin, ref tempMax);

                // Example: minT 40, incT 0.5 and tempMin 55 give (55 - 40) / 0.5 = 30. The cast
                // truncates toward zero and the clamp keeps the result at least 0. The upper index
                // is capped at numberOfCycles - 1, so with 121 cycles a tempMax of 100 gives 120.
                // Both indices are computed once per color, before the sample loop.
                int lowerBound = Math.Max(0, (int)((tempMin - minT) / incT));  // Convert temperature to array index
                int upperBound = Math.Min(numberOfCycles - 1, (int)((tempMax - minT) / incT));

                // DID chips are processed block by block and other chips assay by assay, so s is
                // either a block index or an assay chamber index.
                int totalSampleCount = chipRun.GetBlockCount();
                if (!IsDIDChip())
                {
                    totalSampleCount = ChipAssaysIterator.NumberOfAssays;
                }
                for (int s = 0; s < totalSampleCount; s++)
                {
                    if (assayOrBlockIndex == -1 || mappedDirtyAssayFlags[s])
                    {
                        // These start as the fw window and are replaced by the stored or
                        // detected window on either path.
                        double realMinT = lowerBound;
                        double realMaxT = upperBound;

                        // On the tmAnalysis path fData gets unsmoothed ratios. The double overload
                        // of GetAssayRange leaves realMinT and realMaxT at the fw window unless a
                        // stored parameter exists for this color and sample.
                        if (tmAnalysis)
                        {
                            // Must come before CalculateNegativeFirstDerivatives, which
                            // differentiates whatever fData holds.
                            GetFData(ratio, c, s);
                            GetAssayRange(c, s, ref realMinT, ref realMaxT);
                        }
                        else
                        {
                            // FirstDerivativesPreprocessor works in whole cycles, so the fw window
                            // is rounded first. The detected or stored window it returns then
                            // replaces the fw window.
                            int detectedLowerBound = (int)Math.Round(realMinT);
                            int detectedUpperBound = (int)Math.Round(realMaxT);
                            FirstDerivativesPreprocessor(sampleType, ratio, c, s, ref detectedLowerBound, ref detectedUpperBound, origionalDerivative);
                            realMinT = detectedLowerBound;
                            realMaxT = detectedUpperBound;
                        }
                        assayRange2DLowerBound.m_data[c, s] = realMinT;
                        assayRange2DUpperBound.m_data[c, s] = realMaxT;

                        // On the non-tmAnalysis path fData has by now had its baseline removed and
                        // been normalized. These derivatives therefore differ from the ones copied
                        // to origionalDerivative before those steps.
                        CalculateNegativeFirstDerivatives(derivative, c, s);
                    }
                }
            }
        }

        /// <summary>
        /// Maps an image chamber index to a zero-based reagent inlet index. GetAssayRange stops
        /// when this returns -1.
        /// </summary>
        int GetReagentIndexFromImageIndex(int chamberIndex)
        {
            return chipRun.GetReagentIndexFromImageIndex(chamberIndex);
        }

        /// <summary>
        /// Chooses the form of the parameter key. It is true only for melting-curve app data whose
        /// analysis type is not genotyping, and then keys are the dye name plus the one-based inlet
        /// number. Otherwise keys use the reagent name or the inlet's name.
        /// </summary>
        bool UsesInletRangesParameter()
        {
            if (chipRun == null)
                return false;

            if (chipRun.ApplicationData == null)
                return false;

            var appDataAsCast = chipRun.ApplicationData as MeltingCurveAppData;
            if (appDataAsCast == null)
                return false;

            return (appDataAsCast.AnalysisType != MeltingCurveAnalysisType.GenotypingAssay);
        }

        void GetAssayRange(int c, int assayChamberIndex, ref int lowerBound, ref int upperBound)
        {
            double doubleLowerBound = 0;
            double doubleUpperBound = 0;

            GetAssayRange(c, assayChamberIndex, ref doubleLowerBound, ref doubleUpperBound);

            lowerBound = (int)Math.Round(doubleLowerBound);
            upperBound = (int)Math.Round(doubleUpperBound);
        }

        /// <summary>
        /// Replaces the bounds only when a stored range is found; any early return leaves the
        /// caller's values as they were. A found range is converted from temperatures to cycle
        /// indices, constrained and written back. Example: offset 40, scale 0.5 and a stored 55 to
        /// 110 with 121 cycles give 30 and 140. The upper value is clamped to 120, so the
        /// parameter's maximum is rewritten to 100.
        /// </summary>
        void GetAssayRange(int c, int assayChamberIndex, ref double lowerBound, ref double upperBound)
        {
            int reagentInletIndex = -1;
            // On DID chips the block index doubles as the inlet index, with no image-to-reagent
            // lookup.
            if (IsDIDChip())
            {
                reagentInletIndex = assayChamberIndex;
            }
            else
            {
                reagentInletIndex = GetReagentIndexFromImageIndex(assayChamberIndex);
            }
            // Without an inlet there is no key to look up, so the bounds stay as they were passed
            // in.
            if (reagentInletIndex == -1)
                return;

            // Chip runs that are not parameter stores, or that have no parameters, keep the
            // passed-in window.
            var parameterStore = chipRun as IParameterStore;
            if (parameterStore == null || parameterStore.Params == null)
                return;

            var cooledTemperatureRanges = parameterStore.Params[BaseParameters.COOLED_TEMPERATURE_RANGES];
            if (cooledTemperatureRanges == null)
                return;

            Parameter parameter = null;
            // Inlet numbers in keys and in GetReagentMixByInlet are one-based, which is why 1 is
            // added to the zero-based index.
            if (UsesInletRangesParameter())
            {
                // COOLED_TEMPERATURE_RANGES::DyeName::InletIndex, e.g. COOLED_TEMPERATURE_RANGES::FAM::1 COOLED_TEMPERATURE_RANGES::VIC::1 ...
                string key = string.Format("{0}::{1}", chipRun.probeTypeArray[c - 1].Name, reagentInletIndex + 1);
                parameter = cooledTemperatureRanges[key];
            }
            else
            {
                // When this inlet has a reagent mix, the key uses the probe type and name of
                // reagent c - 1. Without one, it falls back to the dye name and the inlet's name.
                ReagentMix reagentMix = chipRun.GetReagentMixByInlet(reagentInletIndex + 1);
                if (reagentMix != null)
                {
                    // COOLED_TEMPERATURE_RANGES::DyeName::ReagentName, e.g. COOLED_TEMPERATURE_RANGES::FAM::GT1 COOLED_TEMPERATURE_RANGES::VIC::GT2 ...
                    string reagentKey = string.Format("{0}::{1}", reagentMix.ReagentArray[c - 1].GetProbeTypeName(), reagentMix.ReagentArray[c - 1].Name);
                    parameter = cooledTemperatureRanges[reagentKey];
                }
                else
                {
                    // COOLED_TEMPERATURE_RANGES::DyeName::1-A, e.g. COOLED_TEMPERATURE_RANGES::FAM::1-A COOLED_TEMPERATURE_RANGES::VIC::1-B ...
                    string reagentInletIndexName = chipRun.GetReagentInletIndexName(reagentInletIndex + 1, true);
                    string reagentKey = string.Format("{0}::{1}", chipRun.probeTypeArray[c - 1].Name, reagentInletIndexName) ;
                    parameter = cooledTemperatureRanges[reagentKey];
                }
            }
            if (parameter != null)
            {
                double minimum = parameter.DoubleValue;
                double maximum = parameter.MaxDoubleValue;
                double scale = 0;
                double offset = 0;
                double cycles = 0;
                // Supplies offset and scale for temperature = offset + index * scale. The inverse
                // applied below turns stored temperatures into fractional cycle indices.
                chipRun.GetMeltingTemperatureRange(ref cycles, ref offset, ref scale);
                lowerBound = (minimum - offset) / scale;
                upperBound = (maximum - offset) / scale;

                // Swaps reversed bounds and clamps both into [0, numberOfCycles - 1] before they
                // are used or saved.
                ConstrainBounds(ref lowerBound, ref upperBound);

                // Writes back the clamped range, so a stored range that reaches past the run is
                // trimmed in the parameter itself.
                parameter.Value = lowerBound * scale + offset;
                parameter.MaxValue = upperBound * scale + offset;
            }
        }

        /// <summary>
        /// Switches the shared iterator to by-assay-chamber ordering only for this lookup, then
        /// restores it. The enumeration order of the returned iterator assigns the row numbers d in
        /// fData and dfData, so the steps that fill rows and the steps that read them must use the
        /// same index to stay aligned.
        /// </summary>
        AssayChambersIterator GetAssayChambersIterator(int assayChamberIndex)
        {
            ChipIteratorOrdering iteratorOrdering = ChipAssaysIterator.Ordering;
            ChipAssaysIterator.Ordering = ChipIteratorOrdering.ByAssayChambersIndex;
            AssayChambersIterator iterator = ChipAssaysIterator[assayChamberIndex];

            ChipAssaysIterator.Ordering = iteratorOrdering; // Restore the iterator to whatever it was.
            return iterator;
        }

        /// <summary>
        /// Recomputes dfData from fData for this chamber, then writes each row's negated values
        /// into the derivative planes at that chamber's image positions. Rows are matched to
        /// positions by enumeration order: iterator order for assays, and x-outer, y-inner
        /// bounding-box order for blocks. GetFData uses the same two orders.
        /// </summary>
        void CalculateNegativeFirstDerivatives(C2D2DDouble derivative, int c, int assayChamberIndex)
        {
            // Set and calculate the negatives of the original first derivatives.
            CalculateFirstDerivatives(assayChamberIndex);
            if (!IsDIDChip())
            {
                AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(assayChamberIndex);
                int d = 0;
                // Row d of dfData belongs to the d-th enumerated chamber. point.X indexes the
                // first dimension of each plane.
                foreach (Point point in assayChamberIterator)
                {
                    // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                    int x = point.X;
                    int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                    for (int cycle = 0; cycle < numberOfCycles; cycle++)
                    {
                        // Only chamber positions are written; all other pixels of each plane keep
                        // their values.
                        derivative.m_data[cycle, c].m_data[x, y] = -dfData[d, cycle];  // Calculate negative first derivatives to display.
                    }
                    ++d;
                }
            }
            else
            {
                int blockIndex = assayChamberIndex;
                int xMin = -1;
                int yMin = -1;
                int xMax = -1;
                int yMax = -1;
                // Covers the block's inclusive bounding box. Rows count with x outer and y inner,
                // so a 3 by 4 box gives rows 0 to 11.
                chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(blockIndex, ref xMin, ref yMin, ref xMax, ref yMax);
                int d = 0;
                for (int x = xMin; x <= xMax; x++)
                {
                    for (int y = yMin; y <= yMax; y++)
                    {
                        for (int cycle = 0; cycle < numberOfCycles; cycle++)
                        {
                            derivative.m_data[cycle, c].m_data[x, y] = -dfData[d, cycle];
                        }
                        ++d;
                    }
                }
            }
        }

        /// <summary>
        /// Convolves each fData row with savitzkyGolay into a newly allocated dfData. Interior
        /// cycles use the full window. Cycles within the window width of either end use a symmetric
        /// window shrunk to fit, rescaled to match the full window. Cycle 0 is finally replaced by
        /// a fixed weighted combination of cycles 1 to 4, so at least five cycles are needed. fData
        /// must already hold this chamber's rows.
        /// </summary>
        void CalculateFirstDerivatives(int assayChamberIndex)
        {
            double savgolNumerator;
            double savgolValue;
            int numberOfSamplesPerAssay;
            int numberOfChambersPerBlock;
            if (!IsDIDChip())
            {
                numberOfSamplesPerAssay = ChipAssaysIterator.NumberOfSamplesPerAssay;
                dfData = new double[numberOfSamplesPerAssay, numberOfCycles];
            }
            else
            {
                // A DID block has one row per chamber in the block, X times Y.
                numberOfChambersPerBlock = chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X * chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y;
                dfData = new double[numberOfChambersPerBlock, numberOfCycles];
            }
            // savgolNumerator is the sum over k = 1 to rightFilterSize of
            // savitzkyGolay[leftFilterSize + k] * k, the full window's right-side response to a
            // ramp. With left = right = 2 it is c[3] * 1 + c[4] * 2. Each shrunken window is
            // scaled to this reference.
            savgolNumerator = 0.0;
            savgolValue = 0;
            int savgolCounter;
            for (savgolCounter = leftFilterSize + 1; savgolCounter < leftFilterSize + rightFilterSize + 1; savgolCounter++)
            {
                savgolValue += 1.0;
                savgolNumerator += savitzkyGolay[savgolCounter] * savgolValue;
            }
            int sampleCounter;
            if (!IsDIDChip())
            {
                for (sampleCounter = 0; sampleCounter < ChipAssaysIterator.NumberOfSamplesPerAssay; sampleCounter++)
                {
                    for (int cycleCounter = 0; cycleCounter < numberOfCycles; cycleCounter++)
                    {
                        dfData[sampleCounter, cycleCounter] = 0.0;
                        // Edge case: the full window would run past cycle 0 or past the last
                        // cycle.
                        if (cycleCounter < leftFilterSize || cycleCounter > (numberOfCycles - 1 - rightFilterSize))
                        {
                            int deltaLeftRightFilterSize = 0;  // Indicates how much the shrinking needs to be.
                            int localLeftFilterSize = leftFilterSize;  // Indicates how much the shrinking needs to be.
                            double savgolLocalNumerator = 0.0;

                            // The half width shrinks to the distance from the nearer end, and the
                            // coefficient index starts at delta so the middle of the coefficient
                            // array is used. Example: leftFilterSize 3 and cycle 1 give delta 2,
                            // half width 1, cycles 0 to 2 and coefficients 2 to 4. With 50 cycles,
                            // cycle 48 gives the same window shape over cycles 47 to 49.
                            if (cycleCounter < localLeftFilterSize)
                            {
                                deltaLeftRightFilterSize = localLeftFilterSize - cycleCounter; // When the cycle count needs to be shrunk at the beginning
                            }
                            else
                            {
                                if (cycleCounter > numberOfCycles - 1 - localLeftFilterSize)
                                {
                                    deltaLeftRightFilterSize = cycleCounter - (numberOfCycles - 1 - localLeftFilterSize); // When the cycle count needs to be shrunk at the end
                                }
                            }

                            if (deltaLeftRightFilterSize != 0)
                            {
                                localLeftFilterSize -= deltaLeftRightFilterSize;
                            }

                            int localSavgolCounter = deltaLeftRightFilterSize;
                            savgolValue = 0.0;
                            for (savgolCounter = cycleCounter - localLeftFilterSize; savgolCounter <= cycleCounter + localLeftFilterSize; savgolCounter++)
                            {
                                // Only coefficients right of center enter the local numerator,
                                // weighted 1, 2 and so on. In the example above only coefficient 4
                                // qualifies, so the local numerator is c[4] while the full one is
                                // c[4] + 2c[5] + 3c[6], and the result is multiplied by their
                                // ratio.
                                if (localSavgolCounter > leftFilterSize)
                                {
                                    savgolValue += 1.0;
                                    savgolLocalNumerator += savitzkyGolay[localSavgolCounter] * savgolValue;
                                }

                                dfData[sampleCounter, cycleCounter] += savitzkyGolay[localSavgolCounter] * fData[sampleCounter, savgolCounter];
                                localSavgolCounter++;

                            }
                            // Skipped when the local numerator is not above EPSILON. This includes
                            // cycle 0, whose one-point window has no coefficient right of center.
                            if (savgolLocalNumerator > EPSILON)
                                dfData[sampleCounter, cycleCounter] *= (savgolNumerator / savgolLocalNumerator);  // for making the magnitude of end derivatives comparable to the middle
                        }
                        else
                        {
                            int s = 0;
                            // Interior case: coefficient s runs from 0 to leftFilterSize +
                            // rightFilterSize over cycles cycle - leftFilterSize to cycle +
                            // rightFilterSize.
                            for (savgolCounter = cycleCounter - leftFilterSize; savgolCounter <= cycleCounter + rightFilterSize; savgolCounter++)
                            {
                                dfData[sampleCounter, cycleCounter] += savitzkyGolay[s++] * fData[sampleCounter, savgolCounter];
                            }
                        }
                    }

                    // Overwrites cycle 0 once the whole row is done, using the derivatives already
                    // computed at cycles 1 to 4.
                    dfData[sampleCounter, 0] = (0.257 * dfData[sampleCounter, 1] - 0.086 * dfData[sampleCounter, 2] -
                      0.143 * dfData[sampleCounter, 3] + 0.086 * dfData[sampleCounter, 4]) / 0.886;
                }

            }
            else
            {
                // Same arithmetic as the assay branch, with rows taken from the block's bounding
                // box in x-outer, y-inner order.
                int blockIndex = assayChamberIndex;
                int xMin = -1;
                int yMin = -1;
                int xMax = -1;
                int yMax = -1;
                chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(blockIndex, ref xMin, ref yMin, ref xMax, ref yMax);
                sampleCounter = 0;
                for (int x = xMin; x <= xMax; x++)
                {
                    for (int y = yMin; y <= yMax; y++)
                    {
                        for (int cycleCounter = 0; cycleCounter < numberOfCycles; cycleCounter++)
                        {
                            dfData[sampleCounter, cycleCounter] = 0.0;
                            if (cycleCounter < leftFilterSize || cycleCounter > (numberOfCycles - 1 - rightFilterSize))
                            {
                                int deltaLeftRightFilterSize = 0;  // Indicates how much the shrinking needs to be.
                                int localLeftFilterSize = leftFilterSize;  // Indicates how much the shrinking needs to be.
                                double savgolLocalNumerator = 0.0;

                                if (cycleCounter < localLeftFilterSize)
                                {
                                    deltaLeftRightFilterSize = localLeftFilterSize - cycleCounter; // When the cycle count needs to be shrunk at the beginning
                                }
                                else
                                {
                                    if (cycleCounter > numberOfCycles - 1 - localLeftFilterSize)
                                    {
                                        deltaLeftRightFilterSize = cycleCounter - (numberOfCycles - 1 - localLeftFilterSize); // When the cycle count needs to be shrunk at the end
                                    }
                                }

                                if (deltaLeftRightFilterSize != 0)
                                {
                                    localLeftFilterSize -= deltaLeftRightFilterSize;
                                }

                                int localSavgolCounter = deltaLeftRightFilterSize;
                                savgolValue = 0.0;
                                for (savgolCounter = cycleCounter - localLeftFilterSize; savgolCounter <= cycleCounter + localLeftFilterSize; savgolCounter++)
                                {
                                    if (localSavgolCounter > leftFilterSize)
                                    {
                                        savgolValue += 1.0;
                                        savgolLocalNumerator += savitzkyGolay[localSavgolCounter] * savgolValue;
                                    }

                                    dfData[sampleCounter, cycleCounter] += savitzkyGolay[localSavgolCounter] * fData[sampleCounter, savgolCounter];
                                    localSavgolCounter++;

                                }
                                if (savgolLocalNumerator > EPSILON)
                                    dfData[sampleCounter, cycleCounter] *= (savgolNumerator / savgolLocalNumerator);  // for making the magnitude of end derivatives comparable to the middle
                            }
                            else
                            {
                                int s = 0;
                                for (savgolCounter = cycleCounter - leftFilterSize; savgolCounter <= cycleCounter + rightFilterSize; savgolCounter++)
                                {
                                    dfData[sampleCounter, cycleCounter] += savitzkyGolay[s++] * fData[sampleCounter, savgolCounter];
                                }
                            }
                        }

                        // Runs once per chamber row, after that row's cycle loop, as in the assay
                        // branch.
                        dfData[sampleCounter, 0] = (0.257 * dfData[sampleCounter, 1] - 0.086 * dfData[sampleCounter, 2] -
                          0.143 * dfData[sampleCounter, 3] + 0.086 * dfData[sampleCounter, 4]) / 0.886;
                        sampleCounter++;
                    }
                }
            }
        }

        /// <summary>
        /// Each weight is exp(-((i - half) / sigma)^2) divided by the sum of all weights, so the
        /// weights add up to 1. Example: half 2 and sigma 1 give raw weights 0.018, 0.368, 1,
        /// 0.368, 0.018, which sum to 1.772. The center weight becomes 0.564 and its neighbours
        /// become 0.208 and 0.010.
        /// </summary>
        void SetupGaussianFilter(int filterHalfLength, double sigmaInCycles)
        {
            gaussianFilterHalfSize = filterHalfLength;
            gaussianFilterSize = 2 * gaussianFilterHalfSize + 1;
            gaussian = new double[gaussianFilterSize];

            double sum = 0.0;
            for (int cycleCounter = 0; cycleCounter < gaussianFilterSize; cycleCounter++)
            {
                double gau = Math.Pow((cycleCounter - gaussianFilterHalfSize) / ((double)(sigmaInCycles)), 2);
                gaussian[cycleCounter] = Math.Exp(-gau);

                sum += gaussian[cycleCounter];
            }

            for (int cycleCounter = 0; cycleCounter < gaussianFilterSize; cycleCounter++)
            {
                gaussian[cycleCounter] /= sum;
            }
        }

        /// <summary>
        /// Keeps the requested sizes unless degreeOfPolynomials is greater than left + right. In
        /// that case the window is rebuilt symmetric, each side half of degree + 1 rounded up, and
        /// the new sizes go back through the ref parameters. The coefficient array always has the
        /// final length left + right + 1, which the native call fills.
        /// </summary>
        void SetupSavitzkyGolayFilter(int orderOfDerivatives, int degreeOfPolynomials, ref int leftFilterSize,
            ref int rightFilterSize)
        {
            this.leftFilterSize = leftFilterSize;
            this.rightFilterSize = rightFilterSize;

            // Make sure the filter range is wide enough (at least the degree of polynomial plus one)
            int savitzkyGolaySize = this.leftFilterSize + this.rightFilterSize + 1;
            if (degreeOfPolynomials > savitzkyGolaySize - 1)
            {
                savitzkyGolaySize = degreeOfPolynomials + 1;
                this.leftFilterSize = (int)(1.0 * savitzkyGolaySize / 2.0 + 0.5);
                this.rightFilterSize = this.leftFilterSize;
                savitzkyGolaySize = this.leftFilterSize * 2 + 1;
                leftFilterSize = this.leftFilterSize;
                rightFilterSize = this.rightFilterSize;
            }

            savitzkyGolay = new double[savitzkyGolaySize];

            // Receives the window sizes actually used, matching the array length.
            chipRunWrapper.LocalPolynomialRegressionCoefficients(savitzkyGolay, this.leftFilterSize, this.rightFilterSize, orderOfDerivatives, degreeOfPolynomials);
        }

        /// <summary>
        /// Loops over the same colors, from 1, and the same cycles as CalculateDerivative, so every
        /// plane written later exists. ratio must have a non-null plane for each of them.
        /// </summary>
        void InitializeOutputDerivativeData(C2D2DDouble ratio, C2D2DDouble derivative)
        {
            for (int c = 1; c < numberOfColors; c++)
            {
                for (int cycle = 0; cycle < numberOfCycles; cycle++)
                {
                    C2DDouble ratioData = ratio.m_data[cycle, c];

                    if (derivative.m_data[cycle, c] == null)
                    {
                        derivative.m_data[cycle, c] = new C2DDouble(ratioData.Dim);
                        derivative.m_data[cycle, c].Init();
                    }
                }
            }
        }

        void SmoothEndCyclesDerivatives(int sampleCount, int numberOfEndPoints)
        {
            numberOfEndPoints = gaussian.Length / 2;
            double[] tempDerivatives = new double[numberOfEndPoints];

            int tempDerivativesCounter = 0;
            for (int cycleCounter = numberOfCycles - numberOfEndPoints; cycleCounter < numberOfCycles; cycleCounter++)
            {
                int cycleCounter2 = 0;
                tempDerivatives[tempDerivativesCounter] = 0.0;
                double ws = 0.0;
                for (int cycle = cycleCounter - numberOfEndPoints; cycle <= cycleCounter + numberOfEndPoints; cycle++)
                {
                    if (cycle < numberOfCycles)
                    {
                        tempDerivatives[tempDerivativesCounter] += gaussian[cycleCounter2] * dfData[sampleCount, cycle];
                        ws += gaussian[cycleCounter2];
                    }
                    cycleCounter2++;
                }
                tempDerivatives[tempDerivativesCounter] = tempDerivatives[tempDerivativesCounter] / ws;
                tempDerivativesCounter++;
            }

            tempDerivativesCounter = 0;
            for (int cycleCounter = numberOfCycles - numberOfEndPoints; cycleCounter < numberOfCycles; cycleCounter++)
            {
                dfData[sampleCount, cycleCounter] = tempDerivatives[tempDerivativesCounter++];
            }
        }

        /// <summary>
        /// Runs the full non-tmAnalysis pipeline for one color and chamber, in the order it needs.
        /// It smooths the ratios into fData, differentiates them into dfData, and copies the
        /// negated derivatives to origionalDerivative. It then settles the window and subtracts the
        /// exponential baseline using the derivative at the window ends. Finally it rescales each
        /// row by its range inside the window. The bounds come back as cycle indices.
        /// </summary>
        void FirstDerivativesPreprocessor(C2DString sampleType, C2D2DDouble ratio, int c, int assayChamberIndex, ref int lowerBound,
            ref int upperBound, C2D2DDouble origionalDerivative)
        {
            GaussianFiltering(ratio, c, assayChamberIndex);
            CalculateFirstDerivatives(assayChamberIndex);
            SetOrigionalFirstOrderDerivative(c, assayChamberIndex, ratio, origionalDerivative);

            // Detection reads both dfData and fData, so it must follow the two steps above. A
            // usable stored range returns without reading either.
            RangeDetection(sampleType, c, assayChamberIndex, ref lowerBound, ref upperBound);

            // Reads dfData at the two bounds, so the bounds must be final before this call.
            bool[] validCurves = RemoveBaselineMeltingCurveExponential(c, assayChamberIndex, sampleType, lowerBound, upperBound);

            // Normalize each assay
            PerAssayNormalization(sampleType, lowerBound, upperBound, validCurves);
        }

        /// <summary>
        /// Writes the negated pre-baseline derivatives at each chamber position, creating any
        /// missing plane with its ratio plane's size. Rows follow this chamber's iterator order.
        /// </summary>
        void SetOrigionalFirstOrderDerivative(int c, int assayChamberIndex, C2D2DDouble ratio, C2D2DDouble origionalDerivative)
        {
            AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(assayChamberIndex);
            int d = 0;
            foreach (Point point in assayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X;
                int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                for (int cycle = 0; cycle < numberOfCycles; cycle++) // Calculate derivatives of smoothed fluorescence curves
                {
                    C2DDouble ratioData = ratio.m_data[cycle, c];

                    if (origionalDerivative.m_data[cycle, c] == null)
                    {
                        origionalDerivative.m_data[cycle, c] = new C2DDouble(ratioData.Dim);
                        origionalDerivative.m_data[cycle, c].Init();
                    }

                    origionalDerivative.m_data[cycle, c].m_data[x, y] = -dfData[d, cycle];  // Calculate negative first derivatives to display.
                }
                d++;
            }
        }

        /// <summary>
        /// Fits a decaying exponential whose derivative matches dfData at both bounds: a =
        /// ln(d[upper] / d[lower]) / (upper - lower) and C = d[lower] / a, so a * C * e^(a(t -
        /// lower)) equals d[lower] at lower and d[upper] at upper. The ratio must be below 1 and
        /// both ends must exceed EPSILON in size. Example: -0.02 and -0.005 twenty cycles apart
        /// give a = ln 0.25 / 20 = -0.0693 and C = 0.289.
        /// </summary>
        void CalculateExponentialCoefficients(int sampleIndex, int lowerBound, int upperBound, ref bool validCurve, ref double a, ref double C)
        {
            // Calculate the exponential decay coefficients for both ends
            if (Math.Abs(dfData[sampleIndex, lowerBound]) > EPSILON &&
                Math.Abs(dfData[sampleIndex, upperBound]) > EPSILON &&
                dfData[sampleIndex, upperBound] / dfData[sampleIndex, lowerBound] < 1.0)
            {
                a = Math.Log(dfData[sampleIndex, upperBound] / dfData[sampleIndex, lowerBound]) / (upperBound - lowerBound);
                C = dfData[sampleIndex, lowerBound] / a;

                // If either a or C equals NaN, mark the as invalid curve
                try
                {
                    if (double.IsNaN(a) || double.IsNaN(C))
                    {
                        validCurve = false;
                    }
                }
                catch
                {
                    validCurve = false;
                }
            }
            else
            {
                validCurve = false;
            }
        }
        /// <summary>
        /// Subtracts C * e^(a(cycle - lowerBound)) from every cycle of each fData row whose fit
        /// succeeds, and returns which rows were fitted. Rows that fail keep their data. When
        /// upperBound is not above lowerBound, every flag is set false and the method returns on
        /// the first row, leaving fData unchanged. With zero samples it returns an empty array.
        /// </summary>
        public bool[] RemoveBaselineMeltingCurveExponential(int c, int x,
            C2DString sampleType, int lowerBound, int upperBound)
        {
            // METHODOLOGY
            // This function finds the baseline component of the progressive
            // melting curve and subtracts it from the fluorescence curves.

            // Assumption on the known sample array size from velnoria

            // Allocate buffer for storing the valid curves
            int numberOfSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;
            // Every row starts valid; only a failed fit clears its flag.
            bool[] validCurves = new bool[numberOfSamples];
            for (int sampleIndex = 0; sampleIndex < numberOfSamples; sampleIndex++)
            {
                validCurves[sampleIndex] = true;
            }

            // Calculate the exponential decay for each sample
            for (int sampleIndex = 0; sampleIndex < numberOfSamples; sampleIndex++)
            {
                double a = 0.0;
                double C = 0.0;

                //Here the reverse range detection is comming into handy. Similar to interpolation method
                if (upperBound > lowerBound)
                {
                    CalculateExponentialCoefficients(sampleIndex, lowerBound, upperBound, ref validCurves[sampleIndex], ref a, ref C);
                }
                else
                {
                    for (int sIndex = 0; sIndex < numberOfSamples; sIndex++)
                    {
                        validCurves[sIndex] = false;
                    }
                    return validCurves;
                }
                

                if (validCurves[sampleIndex])
                {
                    // fData.GetLength(1) is numberOfCycles, so the baseline is removed across the
                    // whole run, not only inside the window.
                    for (int cycle = 0; cycle < fData.GetLength(1); cycle++)
                    {
                        double exponentialValue = 0.0;
                        exponentialValue = C * Math.Exp(a * (cycle - lowerBound));
                        fData[sampleIndex, cycle] -= exponentialValue; // removing the exponential curve
                    }
                }
            }

            // Only the curve is changed in this function
            return validCurves;
        }

        void SmoothExponentialBackgroundSubtractedfData(bool[] validCurves)
        {
            int numberOfSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;
            double[,] gaussianSmoothedfData = new double[numberOfSamples, numberOfCycles];

            for (int sampleIndex = 0; sampleIndex < numberOfSamples; sampleIndex++)
            {
                if (validCurves[sampleIndex])
                {
                    for (int cycle = 0; cycle < numberOfCycles; cycle++)
                    {
                        gaussianSmoothedfData[sampleIndex, cycle] = 0.0;
                        if (cycle < gaussianFilterHalfSize || cycle > (numberOfCycles - 1 - gaussianFilterHalfSize))
                        {
                            int deltaHalfFilterSize = 0;
                            int gaussianCycleLocalHalfSize = gaussianFilterHalfSize;

                            if (cycle < gaussianCycleLocalHalfSize)
                            {
                                deltaHalfFilterSize = gaussianCycleLocalHalfSize - cycle;
                            }
                            else
                            {
                                if (cycle > (numberOfCycles - 1 - gaussianCycleLocalHalfSize))
                                {
                                    deltaHalfFilterSize = cycle - (numberOfCycles - 1 - gaussianCycleLocalHalfSize);
                                }
                            }

                            if (deltaHalfFilterSize != 0)
                            {
                                gaussianCycleLocalHalfSize -= deltaHalfFilterSize;
                            }
                            int deltaGaussianFilterCounter = deltaHalfFilterSize;

                            double localNumberOfSamples = 0.0;

                            for (int cycleCounter = cycle - gaussianCycleLocalHalfSize; cycleCounter <= cycle + gaussianCycleLocalHalfSize; cycleCounter++)
                            {
                                if (cycleCounter >= 0 && cycleCounter <= (numberOfCycles - 1))
                                {
                                    gaussianSmoothedfData[sampleIndex, cycle] += gaussian[deltaGaussianFilterCounter] * fData[sampleIndex, cycleCounter];
                                    localNumberOfSamples += gaussian[deltaGaussianFilterCounter];
                                }

                                deltaGaussianFilterCounter++;
                            }

                            if (localNumberOfSamples > EPSILON)
                                gaussianSmoothedfData[sampleIndex, cycle] /= localNumberOfSamples;
                        }
                        else
                        {
                            int gaussianFilterCounter = 0;
                            for (int gaussianCounter = cycle - gaussianFilterHalfSize; gaussianCounter <= cycle + gaussianFilterHalfSize; gaussianCounter++)
                            {
                                gaussianSmoothedfData[sampleIndex, cycle] += gaussian[gaussianFilterCounter++] * (fData[sampleIndex, gaussianCounter]);
                            }
                        }
                    }
                }
            }

            // The fData becomes the smoothed curves corresponding to tempA
            for (int sampleIndex = 0; sampleIndex < numberOfSamples; sampleIndex++)
            {
                if (validCurves[sampleIndex])
                {
                    for (int cycle = 0; cycle < numberOfCycles; cycle++)
                    {
                        fData[sampleIndex, cycle] = gaussianSmoothedfData[sampleIndex, cycle];
                    }
                }
            }
        }

        /// <summary>
        /// Sets the window for one color. Unless forceAutoDetection is set, a stored and already
        /// initialized range for this color and inlet wins and the method returns. Otherwise it
        /// builds, per sample, the ratio of derivative to value for each cycle, convolved with
        /// savitzkyGolay and scaled to a peak magnitude of 1. It then measures flat runs, picks
        /// both bounds from the longest average runs, and saves them as the stored range.
        /// </summary>
        void RangeDetection(C2DString sampleType, int c, int assayChamberIndex, ref int lowerBound, ref int upperBound)
        {
            int reagentInletIndex = GetReagentIndexFromImageIndex(assayChamberIndex);

            if (!forceAutoDetection)
            {
                // Every break falls through to automatic detection; only a usable parameter
                // reaches the return.
                while (true) // dummy loop trick to allow getting out of it all
                {
                    IParameterStore parameterStore = chipRun as IParameterStore;
                    if (parameterStore == null || parameterStore.Params == null)
                        break;

                    var cooledTemperatureRanges = parameterStore.Params[BaseParameters.COOLED_TEMPERATURE_RANGES];
                    if (cooledTemperatureRanges == null)
                        break;

                    Parameter parameter = null;
                    if (UsesInletRangesParameter())
                    {
                        // COOLED_TEMPERATURE_RANGES::DyeName::InletIndex, e.g. COOLED_TEMPERATURE_RANGES::FAM::1 COOLED_TEMPERATURE_RANGES::VIC::1 ...
                        string key = string.Format("{0}::{1}", chipRun.probeTypeArray[c - 1].Name, reagentInletIndex + 1);
                        parameter = cooledTemperatureRanges[key];
                    }
                    else
                    {
                        ReagentMix reagentMix = chipRun.GetReagentMixByInlet(reagentInletIndex + 1);
                        if (reagentMix != null)
                        {
                            // COOLED_TEMPERATURE_RANGES::DyeName::ReagentName, e.g. COOLED_TEMPERATURE_RANGES::FAM::GT1 COOLED_TEMPERATURE_RANGES::VIC::GT2 ...
                            string reagentKey = string.Format("{0}::{1}", reagentMix.ReagentArray[c - 1].GetProbeTypeName(), reagentMix.ReagentArray[c - 1].Name);
                            parameter = cooledTemperatureRanges[reagentKey];
                        }
                        else
                        {
                            // COOLED_TEMPERATURE_RANGES::DyeName::1-A, e.g. COOLED_TEMPERATURE_RANGES::FAM::1-A COOLED_TEMPERATURE_RANGES::VIC::1-B ...
                            string reagentInletIndexName = chipRun.GetReagentInletIndexName(reagentInletIndex + 1, true); // Only look for C##\## pattern for overlay lookup
                            string reagentKey = string.Format("{0}::{1}", chipRun.probeTypeArray[c - 1].Name, reagentInletIndexName);
                            parameter = cooledTemperatureRanges[reagentKey];
                        }
                    }
                    // A parameter flagged NeedsInitialization has no range yet. Detection then
                    // runs and SetDetectedRanges clears the flag, so later calls with the same key
                    // reuse that range.
                    if (parameter == null || parameter.NeedsInitialization)
                        break;

                    double minimum = parameter.DoubleValue;
                    double maximum = parameter.MaxDoubleValue;
                    double scale = 0;
                    double offset = 0;
                    double cycles = 0;
                    chipRun.GetMeltingTemperatureRange(ref cycles, ref offset, ref scale); // For converting back and forth between index and temperature
                    double lowerBoundTemp = (minimum - offset) / scale;  // Convert temperature to array index
                    double upperBoundTemp = (maximum - offset) / scale;
                    ConstrainBounds(ref lowerBoundTemp, ref upperBoundTemp);

                    // Update the parameter values, rounding here instead of truncating.
                    parameter.Value = lowerBoundTemp * scale + offset;
                    parameter.MaxValue = upperBoundTemp * scale + offset;

                    // Math.Round rounds halves to even, so 30.5 gives 30 and 31.5 gives 32.
                    lowerBound = (int)Math.Round(lowerBoundTemp);  // Convert temperature to array index
                    upperBound = (int)Math.Round(upperBoundTemp);

                    return;
                }
            }

            double[] runLengths = new double[numberOfCycles]; // Use to record the length of the run sequency at each cycle
            for (int cycle = 0; cycle < numberOfCycles; cycle++)
            {
                runLengths[cycle] = 0.0;
            }
            // bar_Q is reused for each sample. dC_ has one row per sample, and the rows of
            // standards stay zero.
            double[] bar_Q = new double[numberOfCycles];
            int totalNumberOfSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;
            double[,] dC_ = new double[totalNumberOfSamples, numberOfCycles];

            // Rows d follow the enumeration of the iterator for assay chamber index 0, and
            // standards are recognised from sampleType at those positions.
            AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(0);
            int d = 0;
            int actualNumberOfSamples = 0;
            foreach (Point point in assayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X;
                int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                if (sampleType.m_data[x, y] == eDNASampleType.STANDARD.ToString())
                {
                    d++;
                    continue; // We don't need standards; one or two standards in the chips in different positions make it better
                }

                actualNumberOfSamples++;
                for (int cycle = 0; cycle < numberOfCycles; cycle++) // Calculate derivatives of smoothed fluorescence curves
                {
                    // The derivative divided by the smoothed value, which gives the relative
                    // change per cycle.
                    bar_Q[cycle] = dfData[d, cycle] / fData[d, cycle]; // This is to get the mChi (derivative) 
                }
                double C;
                // Gausian smoothing and normalize magnitude to max(,~k) <-- so it should be + or -1.
                C = Double.NegativeInfinity;
                for (int cycle = 0; cycle < numberOfCycles; cycle++)
                {
                    int s = 0;
                    dC_[d, cycle] = 0.0;
                    // Convolves bar_Q with the savitzkyGolay coefficients, repeating bar_Q[0]
                    // before the start and the last value past the end, and keeps the largest
                    // absolute result in C.
                    for (int k = cycle - leftFilterSize; k <= cycle + rightFilterSize; k++)
                    {
                        double bar_QTemp;
                        if (k <= 0)
                            bar_QTemp = bar_Q[0];
                        else if (k >= numberOfCycles)
                            bar_QTemp = bar_Q[numberOfCycles - 1];
                        else
                            bar_QTemp = bar_Q[k];

                        dC_[d, cycle] += savitzkyGolay[s++] * bar_QTemp; // Smoothed
                    }

                    if (Math.Abs(dC_[d, cycle]) > C)
                        C = Math.Abs(dC_[d, cycle]);
                }

                for (int cycle = 0; cycle < numberOfCycles; cycle++)
                {
                    dC_[d, cycle] /= C; // normalize to abs max 1. loss of one sign info should be ok.
                }
                d++;
            }

            // For each cycle
            d = 0;
            // The rows of standards are all zero, which never starts a run, so they add nothing to
            // the sums.
            for (; d < totalNumberOfSamples; d++)
            {
                for (int cycle = 0; cycle < numberOfCycles; cycle++)
                {
                    int c_ = DetectRunLength(d, cycle, dC_);
                    runLengths[cycle] += c_; // What is the point? average of all samples -- to get the run length average 
                }
            }

            // Average the run lengths for consistency, in case the cycle numbers of samples are not equal
            for (int cycle = 0; cycle < numberOfCycles; cycle++)
            {
                // The average is taken over non-standard samples only.
                runLengths[cycle] /= actualNumberOfSamples;
            }

            // Always detect the first lower bound first as we usually find a long run length on the unlabeled side first
            DetectFirstBound(sampleType, dC_, runLengths, ref lowerBound, ref upperBound);
            // The second search starts relative to the first bound, so these two calls must run in
            // this order. The final pair is then saved as this color's stored range.
            DetectSecondBound(sampleType, dC_, runLengths, ref lowerBound, ref upperBound);
            SetDetectedRanges(c, reagentInletIndex, lowerBound, upperBound);

        }

        /// <summary>
        /// Example: 140 and 30 with 121 cycles are first swapped to 30 and 140, then the upper
        /// value is clamped to 120.
        /// </summary>
        void ConstrainBounds(ref double lowerBound, ref double upperBound)
        {
            if (upperBound < lowerBound)
            {
                double t = upperBound;
                upperBound = lowerBound;
                lowerBound = t;
            }

            lowerBound = Math.Max(0, lowerBound);
            lowerBound = Math.Min(numberOfCycles - 1, lowerBound);

            upperBound = Math.Max(0, upperBound);
            upperBound = Math.Min(numberOfCycles - 1, upperBound);
        }

        // 1st Non-Specific-Peak Detection Step
        // We want to find the beginning of the wide, shallow hump associated with formation of DNA primer-dimer, a nonspecific product.
        // Going from 100?C down from 40?C, the first occurance of a melting pattern that persist at least half of the distance
        // between 100?C and 40?C is found. The first drop (negative ?R/?T) immediately following that run length is not included
        // (the start is therefore at the lower temperature of the drop).
        void DetectFirstBound(C2DString sampleType, double[,] dC_, double[] runLengths,
            ref int lowerBound, ref int upperBound)
        {
            // Searches the first numberOfCycles / 3 cycles from the start for the unlabeled probe
            // method, or the same number counted back from the end otherwise. With fewer than 3
            // cycles nothing is searched and the bounds stay unchanged.
            int halfNumberOfCycles = numberOfCycles / 3; // empirically determined
            double[] tempArray = new double[halfNumberOfCycles];

            if (unlabeledProbeMethod)
            {
                for (int i = 0; i < halfNumberOfCycles; i++) // Save the values in a dArray
                {
                    tempArray[i] = runLengths[i];
                }
            }
            else
            {
                for (int i = numberOfCycles - 1; i > numberOfCycles - 1 - halfNumberOfCycles; i--)
                {
                    tempArray[numberOfCycles - 1 - i] = runLengths[i];
                }
            }

            // Sorting a copy in ascending order puts the largest run length last. The scan then
            // takes the first cycle, in search order, that holds that value. Example: with 90
            // cycles, 30 are searched. If the maximum sits at cycle 12 and the mean run from there
            // is 9, lowerBound becomes 12 + 9 / 2 = 16.
            QuickSort(tempArray, 0, halfNumberOfCycles - 1);

            // Save this the longest run length
            int runLengthForSampleMeanAverage = 0;

            if (unlabeledProbeMethod)
            {
                for (int cycle = 0; cycle < halfNumberOfCycles; cycle++)
                {
                    if (runLengths[cycle] == tempArray[halfNumberOfCycles - 1]) // This is the max value, based on if we sorted in ascending order
                    {
                        runLengthForSampleMeanAverage = DetectSampleMeanRunLength(sampleType, cycle, dC_);
                        lowerBound = cycle + runLengthForSampleMeanAverage / 2; // Longest index
                        return;
                    }
                }
            }
            else
            {
                for (int cycle = numberOfCycles - 1; cycle > numberOfCycles - 1 - halfNumberOfCycles; cycle--)
                {
                    if (runLengths[cycle] == tempArray[halfNumberOfCycles - 1]) // This is the max value, based on if we sorted in ascending order
                    {
                        runLengthForSampleMeanAverage = DetectSampleMeanRunLength(sampleType, cycle, dC_);
                        // Mirror case: the bound moves down by half the mean run length from the
                        // cycle found near the end.
                        upperBound = cycle - runLengthForSampleMeanAverage / 2; // Longest index
                        return;
                    }
                }
            }
        }

        // 2nd Non-Specific-Peak Detection Step
        void DetectSecondBound(C2DString sampleType, double[,] dC_, double[] runLengths,
            ref int lowerBound, ref int upperBound)
        {
            int halfNumberOfCycles = numberOfCycles / 3; // empirically determined
            double[] tempArray = new double[halfNumberOfCycles];

            // The unlabeled search starts numberOfCycles / 3 / 2 cycles above the first bound and
            // runs to the last cycle. Example: 90 cycles and lowerBound 16 start it at 31 and
            // search 59 cycles.
            int minAccessedValue = unlabeledProbeMethod ? lowerBound + halfNumberOfCycles/2 : upperBound - halfNumberOfCycles/4; // empirically determined
            int halfNumberOfCyclesRemaining = numberOfCycles - minAccessedValue;
            tempArray = new double[halfNumberOfCyclesRemaining];
            if (unlabeledProbeMethod)
            {
                for (int i = minAccessedValue; i < numberOfCycles; i++) // Save the values in a dArray
                {
                    tempArray[i - minAccessedValue] = runLengths[i];
                }
            }
            else
            {
                int minAccessedValue2 = numberOfCycles - 1 - minAccessedValue - halfNumberOfCycles;
                minAccessedValue2 = Math.Max(-1, minAccessedValue2);
                for (int i = numberOfCycles - 1 - minAccessedValue; i > minAccessedValue2; i--)
                {
                    tempArray[numberOfCycles - 1 - minAccessedValue - i] = runLengths[i];
                }
            }

            // The largest run length ends up last. The first matching cycle from the search start
            // gives the second bound, half its mean run length further on in the search direction.
            QuickSort(tempArray, 0, halfNumberOfCyclesRemaining - 1);

            // Save this the longest run length
            int runLengthForSampleMeanAverage = 0;

            if (unlabeledProbeMethod)
            {
                for (int cycle = minAccessedValue; cycle < numberOfCycles; cycle++)
                {
                    if (runLengths[cycle] == tempArray[halfNumberOfCyclesRemaining - 1]) // This is the max value, based on if we sorted in ascending order
                    {
                        runLengthForSampleMeanAverage = DetectSampleMeanRunLength(sampleType, cycle, dC_);
                        upperBound = cycle + runLengthForSampleMeanAverage / 2;
                        return;
                    }
                }
            }
            else
            {
                for (int cycle = numberOfCycles - 1 - minAccessedValue; cycle >= 0; cycle--)
                {
                    if (runLengths[cycle] == tempArray[halfNumberOfCyclesRemaining - 1]) // This is the max value, based on if we sorted in ascending order
                    {
                        runLengthForSampleMeanAverage = DetectSampleMeanRunLength(sampleType, cycle, dC_);
                        lowerBound = cycle - runLengthForSampleMeanAverage / 2;
                        return;
                    }
                }
            }
        }

        Reagent GetReagentByProbeAndImageIndices(int c, int chamberIndex)
        {
            int reagentInletIndex = GetReagentIndexFromImageIndex(chamberIndex);
            ReagentMix reagentMix = chipRun.GetReagentMixByInlet(reagentInletIndex + 1);
            if (reagentMix != null)
            {
                return reagentMix.ReagentArray[c - 1];
            }
            return null;
        }

        /// <summary>
        /// Saves a detected window as temperatures, index * scale + offset, and clears
        /// NeedsInitialization so later RangeDetection calls with the same key reuse it. Example:
        /// bounds 16 and 100 with offset 40 and scale 0.5 store 48 and 90. Does nothing without a
        /// parameter store or a matching parameter.
        /// </summary>
        void SetDetectedRanges(int c, int assayInletIndex, int lowerBound, int upperBound)
        {
            var parameterStore = chipRun as IParameterStore;
            if (parameterStore == null || parameterStore.Params == null)
                return;

            var cooledTemperatureRanges = parameterStore.Params[BaseParameters.COOLED_TEMPERATURE_RANGES];
            if (cooledTemperatureRanges == null)
                return;

            Parameter parameter = null;
            if (UsesInletRangesParameter())
            {
                // COOLED_TEMPERATURE_RANGES::DyeName::InletIndex, e.g. COOLED_TEMPERATURE_RANGES::FAM::1 COOLED_TEMPERATURE_RANGES::VIC::1 ...
                string key = string.Format("{0}::{1}", chipRun.probeTypeArray[c - 1].Name, assayInletIndex + 1);
                parameter = cooledTemperatureRanges[key];
            }
            else
            {
                ReagentMix reagentMix = chipRun.GetReagentMixByInlet(assayInletIndex + 1);
                if (reagentMix != null)
                {
                    // COOLED_TEMPERATURE_RANGES::DyeName::ReagentName, e.g. COOLED_TEMPERATURE_RANGES::FAM::GT1 COOLED_TEMPERATURE_RANGES::VIC::GT2 ...
                    string reagentKey = string.Format("{0}::{1}", reagentMix.ReagentArray[c - 1].GetProbeTypeName(), reagentMix.ReagentArray[c - 1].Name);
                    parameter = cooledTemperatureRanges[reagentKey];
                }
                else
                {
                    // COOLED_TEMPERATURE_RANGES::DyeName::1-A, e.g. COOLED_TEMPERATURE_RANGES::FAM::1-A COOLED_TEMPERATURE_RANGES::VIC::1-B ...
                    string reagentInletIndexName = chipRun.GetReagentInletIndexName(assayInletIndex + 1, true);
                    string reagentKey = string.Format("{0}::{1}", chipRun.probeTypeArray[c - 1].Name, reagentInletIndexName);
                    parameter = cooledTemperatureRanges[reagentKey];
                }
            }

            if (parameter != null)
            {
                double offset = 0.0;
                double scale = 0.0;
                double cycles = 0.0;
                chipRun.GetMeltingTemperatureRange(ref cycles, ref offset, ref scale);

                parameter.Value = lowerBound * scale + offset;
                parameter.MaxValue = upperBound * scale + offset;

                parameter.NeedsInitialization = false;
            }
        }

        // Calculate run length at the sample-cycle pair
        // A run length is a length of time (or number of cycles) in which consecutive values are
        // less than or equal to approximately 0.01?, the threshold value used to find constant sections in the melting curve.
        int DetectRunLength(int sampleIndex, int s, double[,] dC_)
        {
            // Counts consecutive cycles from s, s included, whose absolute dC_ value is within the
            // threshold. It goes forward for the unlabeled probe method and backward otherwise,
            // and the run only starts if the value at s is positive. Example: values 0.004,
            // -0.002, 0.009, 0.05 from s give a count of 3.
            int localRunLength = 0; // Store the run length

            if (dC_[sampleIndex, s] > 0.0 && Math.Abs(dC_[sampleIndex, s]) <= runLengthThreshold)
            {
                if (unlabeledProbeMethod)
                {
                    for (int actualRunLength = s; actualRunLength < numberOfCycles; actualRunLength++)
                    {
                        if (!(Math.Abs(dC_[sampleIndex, actualRunLength]) <= runLengthThreshold))
                            break;
                        localRunLength++;
                    }
                }
                else
                {
                    for (int actualRunLength = s; actualRunLength >= 0; actualRunLength--)
                    {
                        if (!(Math.Abs(dC_[sampleIndex, actualRunLength]) <= runLengthThreshold))
                            break;
                        localRunLength++;
                    }
                }
            }

            return localRunLength;
        }

        /// <summary>
        /// Averages, over non-standard samples, the forward run length starting at cycle s, with
        /// the same positive-start rule as DetectRunLength. The scan is forward for either probe
        /// method. Integer division truncates, so runs totalling 25 over 4 samples give 6. Returns
        /// 0 when every sample is a standard.
        /// </summary>
        int DetectSampleMeanRunLength(C2DString sampleType, int s, double[,] dC_)
        {
            int runLength = 0; // Store the run length

            int totalNumberOfSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;
            int newNumberOfSamples = 0;
            int actualNumberOfSamples = 0;

            AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(0);
            foreach (Point point in assayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X;
                int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                if (sampleType.m_data[x, y] == eDNASampleType.STANDARD.ToString())
                {
                    // The rows of standards are still counted, so the row index keeps matching the
                    // enumeration order used to fill dC_.
                    newNumberOfSamples++;
                    continue; // We don't need standards; one or two standards in the chips in different positions make it better
                }

                if (dC_[newNumberOfSamples, s] > 0.0 && Math.Abs(dC_[newNumberOfSamples, s]) <= runLengthThreshold)
                {
                    for (int calculatedLongestRunLength = s; calculatedLongestRunLength < numberOfCycles; calculatedLongestRunLength++)
                    {
                        if (!(Math.Abs(dC_[newNumberOfSamples, calculatedLongestRunLength]) <= runLengthThreshold))
                            break;

                        runLength++;
                    }
                }

                ++actualNumberOfSamples;
                ++newNumberOfSamples;
            } // End of Number of Samples For Loop

            if (actualNumberOfSamples == 0)
                return 0;

            return (runLength / actualNumberOfSamples);
        }

        /// <summary>
        /// Copies unsmoothed ratio values into a new fData, one row per chamber of the assay or
        /// block, in the same row order the derivative writers use.
        /// </summary>
        void GetFData(C2D2DDouble ratio, int c, int assayChamberIndex)
        {
            int totalSamples = -1;
            if(IsDIDChip())
            {
                totalSamples = chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X * chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y;
            }
            else
            {
                totalSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;
            }
            fData = new double[totalSamples, numberOfCycles];
            if (!IsDIDChip())
            {
                AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(assayChamberIndex);
                int d = 0;
                foreach (Point point in assayChamberIterator)
                {
                    // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                    int x = point.X;
                    int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                    for (int cycleCounter = 0; cycleCounter < numberOfCycles; cycleCounter++)
                    {
                        C2DDouble ratioData = ratio.m_data[cycleCounter, c];
                        double rDvalue = ratioData.m_data[x, y];
                        fData[d, cycleCounter] = rDvalue;
                    }
                    ++d;
                }
            }
            else
            {
                // On DID chips the chamber index is a block index. The whole bounding box is read
                // in x-outer, y-inner order.
                int blockIndex = assayChamberIndex;
                int xMin = -1;
                int yMin = -1;
                int xMax = -1;
                int yMax = -1;
                chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(blockIndex, ref xMin, ref yMin, ref xMax, ref yMax);
                int d = 0;
                for (int x = xMin; x <= xMax; x++)
                {
                    for (int y = yMin; y <= yMax; y++)
                    {
                        for (int cycle = 0; cycle < numberOfCycles; cycle++)
                        {
                            C2DDouble ratioData = ratio.m_data[cycle, c];
                            double rDvalue = ratioData.m_data[x, y];
                            fData[d, cycle] = rDvalue;
                        }
                        ++d;
                    }
                }
            }
        }

        /// <summary>
        /// Fills a new fData with Gaussian-smoothed ratio values for each chamber of this assay.
        /// Near the ends the window shrinks symmetrically and the result is divided by the sum of
        /// the weights used, so the weights applied always add up to 1. Example with half 2 and
        /// sigma 1: cycle 1 uses weights 0.208, 0.564, 0.208 over cycles 0 to 2, divided by 0.979.
        /// Cycle 0 uses only the center weight, so it keeps its raw value. DID chips return at once
        /// without touching fData.
        /// </summary>
        void GaussianFiltering(C2D2DDouble ratio, int c, int assayChamberIndex)
        {
            if (IsDIDChip())
            {
                return;
            }
            int numberOfSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;
            fData = new double[numberOfSamples, numberOfCycles];
            AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(assayChamberIndex);
            int d = 0;
            foreach (Point point in assayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X;
                int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                for (int cycleCounter = 0; cycleCounter < numberOfCycles; cycleCounter++)
                {
                    fData[d, cycleCounter] = 0.0;
                    if (cycleCounter < gaussianFilterHalfSize || cycleCounter > (numberOfCycles - 1 - gaussianFilterHalfSize))
                    {
                        int deltaHalfFilterSize = 0;
                        int gaussianCycleLocalHalfSize = gaussianFilterHalfSize;

                        if (cycleCounter < gaussianCycleLocalHalfSize)
                        {
                            deltaHalfFilterSize = gaussianCycleLocalHalfSize - cycleCounter;
                        }
                        else
                        {
                            if (cycleCounter > (numberOfCycles - 1 - gaussianCycleLocalHalfSize))
                            {
                                deltaHalfFilterSize = cycleCounter - (numberOfCycles - 1 - gaussianCycleLocalHalfSize);
                            }
                        }

                        if (deltaHalfFilterSize != 0)
                        {
                            gaussianCycleLocalHalfSize -= deltaHalfFilterSize;
                        }
                        int deltaGaussianFilterCounter = deltaHalfFilterSize;

                        double localNumberOfSamples = 0.0;

                        for (int localCycleCounter = cycleCounter - gaussianCycleLocalHalfSize; localCycleCounter <= cycleCounter + gaussianCycleLocalHalfSize; localCycleCounter++)
                        {
                            if (localCycleCounter >= 0 && localCycleCounter <= (numberOfCycles - 1))
                            {
                                C2DDouble ratioData = ratio.m_data[localCycleCounter, c];
                                double rDvalue = ratioData.m_data[x, y];
                                fData[d, cycleCounter] += gaussian[deltaGaussianFilterCounter] * rDvalue;
                                localNumberOfSamples += gaussian[deltaGaussianFilterCounter];
                            }

                            deltaGaussianFilterCounter++;
                        }

                        if (localNumberOfSamples > EPSILON)
                            fData[d, cycleCounter] /= localNumberOfSamples;

                    }
                    else
                    {
                        int gaussianFilterCounter = 0;
                        for (int cycleCounter2 = (cycleCounter - gaussianFilterHalfSize); cycleCounter2 <= (cycleCounter + gaussianFilterHalfSize); cycleCounter2++)
                        {
                            C2DDouble ratioData = ratio.m_data[cycleCounter2, c];
                            double rDvalue = ratioData.m_data[x, y];
                            fData[d, cycleCounter] += gaussian[gaussianFilterCounter++] * (rDvalue);
                        }
                    }
                }


                ++d;
            }
        }

        // Normalize each assay
        void PerAssayNormalization(C2DString sampleType, int lowerBound, int upperBound, bool[] validCurves)
        {
            IntensityRangesNormalization(sampleType, lowerBound, upperBound, validCurves);
        }

        /// <summary>
        /// Maps each row to (value - window minimum) / window range, so a non-standard curve with a
        /// positive range runs from 0 to 1 inside the window. Standards, and rows whose range is
        /// below EPSILON, use the median range of the others instead, floored at EPSILON. Example:
        /// a window minimum of 2 and maximum of 6 turn a value of 5 into 0.75.
        /// </summary>
        void IntensityRangesNormalization(C2DString sampleType,
            int lowerBound, int upperBound, bool[] validCurves)
        {
            int totalNumberOfSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;

            double[] valMin = new double[totalNumberOfSamples];
            double[] valMax = new double[totalNumberOfSamples];
            IntensityRangesMinMax(lowerBound, upperBound, ref valMin, ref valMax);

            double[] ranges = new double[totalNumberOfSamples];
  
            AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(0);
            int d = 0;
            foreach (Point point in assayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X;
                int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                if (sampleType.m_data[x, y] == eDNASampleType.STANDARD.ToString())
                {
                    ++d;
                    continue; // We don't need standards; one or two standards in the chips in different positions make it better
                }

                // Standards keep a range of 0 here, which GetMedianRange leaves out along with the
                // other zero ranges.
                ranges[d] = valMax[d] - valMin[d];

                ++d;
            }

            double medianRange = GetMedianRange(ranges);
            if (medianRange < EPSILON) // Do not want to divide by zero somewhere in case the overlay is bad somehow
            {
                medianRange = EPSILON;
            }

            AssayChambersIterator secondAssayChamberIterator = GetAssayChambersIterator(0);
            d = 0;
            foreach (Point point in secondAssayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X; // x is row
                int y = point.Y; // y is column - These correspond to their respective rows and columns in the image result after this.

                double range = ranges[d];
                if (sampleType.m_data[x, y] == eDNASampleType.STANDARD.ToString() || range < EPSILON) // Use the median range if set currently to zero due to no change amongst the margin temperatures
                    range = medianRange;

                for (int e = 0; e < numberOfCycles; e++)
                {
                    double normailizedfData = fData[d, e];
                    // valMin[d] is the row's own window minimum, so the rows of standards are also
                    // shifted to start at 0 inside the window.
                    normailizedfData = (normailizedfData - valMin[d]) / range;
                    fData[d, e] = normailizedfData;
                }

                ++d;
            }
        }

        /// <summary>
        /// Scans all rows, standards included, over cycles lowerBound to upperBound inclusive,
        /// tracking each row's smallest and largest fData value.
        /// </summary>
        void IntensityRangesMinMax(int lowerBound, int upperBound, ref double[] valMin, ref double[] valMax)
        {
            int totalNumberOfSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;
            for (int sampleIndex = 0; sampleIndex < totalNumberOfSamples; sampleIndex++)
            {
                valMin[sampleIndex] = double.PositiveInfinity;
                valMax[sampleIndex] = double.NegativeInfinity;
            }

            for (int sampleIndex = 0; sampleIndex < totalNumberOfSamples; sampleIndex++)
            {
                for (int cycle = 0; cycle < numberOfCycles; cycle++)
                {
                    if (cycle >= lowerBound && cycle <= upperBound)
                    {
                        if (fData[sampleIndex, cycle] < valMin[sampleIndex])
                        {
                            valMin[sampleIndex] = fData[sampleIndex, cycle];
                        }

                        if (fData[sampleIndex, cycle] > valMax[sampleIndex])
                        {
                            valMax[sampleIndex] = fData[sampleIndex, cycle];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sorts a copy in ascending order so zero ranges come first, then finds the first index
        /// after the last value below EPSILON. It returns an element of that nonzero tail, chosen
        /// from half the tail's count and clamped into the tail. When every range is zero, the last
        /// element, which is zero, is returned and the caller substitutes EPSILON.
        /// </summary>
        double GetMedianRange(double[] ranges)
        {
            double[] mRanges = new double[ranges.Length];
            Array.Copy(ranges, mRanges, ranges.Length);

            int lowerIndex = 0;
            int upperIndex = mRanges.Length - 1;
            QuickSort(mRanges, lowerIndex, upperIndex);

            //exclude zero ranges in the end of the array
            int lastNonZeroRangeIndex;
            for (lastNonZeroRangeIndex = mRanges.Length - 1; lastNonZeroRangeIndex >= 0; lastNonZeroRangeIndex--)
            {
                if (mRanges[lastNonZeroRangeIndex] < EPSILON)
                {
                    lowerIndex = lastNonZeroRangeIndex + 1;
                    lowerIndex = Math.Min(lowerIndex, mRanges.Length - 1);
                    break;
                }
            }

            int medianIndex = (upperIndex - lowerIndex + 1) / 2;
            medianIndex = Math.Max(medianIndex, lowerIndex);
            medianIndex = Math.Min(medianIndex, upperIndex);
            return (mRanges[medianIndex]);
        }

        #region QuickSort
        /// <summary>
        /// Sorts array[lower..upper] in place in ascending order, with both bounds inclusive. A
        /// range of one element or less is left alone, so a call with upper = -1 on an empty array
        /// does nothing.
        /// </summary>
        void QuickSort(double[] array, int lower, int upper)
        {
            if (lower < upper)
            {
                int pivot = Pivot(array, lower, upper);
                QuickSort(array, lower, pivot - 1);
                QuickSort(array, pivot + 1, upper);
            }
        }

        /// <summary>
        /// Uses array[lower] as the pivot, moves values at or below it to the left and larger ones
        /// to the right, then swaps the pivot into the meeting point and returns its index.
        /// Example: 3, 1, 4, 2 swaps 4 and 2 to give 3, 1, 2, 4, then swaps the pivot to give 2, 1,
        /// 3, 4 and returns 2.
        /// </summary>
        int Pivot(double[] array, int lower, int upper)
        {
            int left = lower + 1;
            double pivotValue = array[lower];
            int right = upper;

            while (left <= right)
            {
                while (left <= right && array[left] <= pivotValue)
                {
                    left++;
                }

                while (left <= right && array[right] > pivotValue)
                {
                    right--;
                }

                if (left < right)
                {
                    Swap(array, left, right);
                    left++;
                    right--;
                }
            }
            Swap(array, lower, right);
            return right;
        }

        void Swap(double[] array, int left, int right)
        {
            double temp = array[left];
            array[left] = array[right];
            array[right] = temp;
        }
        #endregion

        void TemperatureShift(C2DString sampleType, int lowerBound, int upperBound)
        {
            double[] fractionalShifts = FractionalShiftsByFittingParabola(sampleType, lowerBound, upperBound, 0.075);
            ExecuteFractionalShifting(sampleType, ref fractionalShifts);
        }

        double[] FractionalShiftsByFittingParabola(C2DString sampleType, int lowerBound,
            int upperBound, double maximumIntensity)
        {
            int totalNumberOfSamples = ChipAssaysIterator.NumberOfSamplesPerAssay;
            double[] fractionalShifts = new double[totalNumberOfSamples];
            for (int sampleIndex = 0; sampleIndex < totalNumberOfSamples; sampleIndex++)
            {
                fractionalShifts[sampleIndex] = 0.0;
            }

            AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(0);
            int sampleIndex2 = 0;
            foreach (Point point in assayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X;
                int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                if (sampleType.m_data[x, y] == eDNASampleType.STANDARD.ToString())
                {
                    fractionalShifts[sampleIndex2] = -1;            // Do not do anything about standards
                    sampleIndex2++;
                    continue;
                }

                int firstIndex = -1;
                double[] lowerCurvePointsArray = CollectLowerCurvePoints(sampleIndex2, lowerBound, upperBound, maximumIntensity, ref firstIndex);

                if (lowerCurvePointsArray.Length < 3)
                {
                    fractionalShifts[sampleIndex2] = -1;  // If a curve is too short to provide 3 points, skip parabola fitting
                }
                else
                {
                    CalculateFractionalShifts(ref lowerCurvePointsArray, sampleIndex2, firstIndex, maximumIntensity, ref fractionalShifts);
                }
                sampleIndex2++;
            }
            
            return fractionalShifts;
        }

        double[] CollectLowerCurvePoints(int sampleIndex, int lowerBound, int upperBound, 
            double maximumIntensity, ref int firstIndex)
        {
            // Collect values from lower bound to upper bound
            // so that adjusted Rfu > 0 and its value is smaller than half maximum intensity for parabola fitting
            List<double> lowerCurvePoints = new List<double>();
            for (int cycle = 0; cycle < numberOfCycles; cycle++)
            {
                if (cycle >= lowerBound && cycle <= upperBound && fData[sampleIndex, cycle] <= maximumIntensity)
                {
                    if (firstIndex == -1)
                    {
                        firstIndex = cycle;
                    }
                    lowerCurvePoints.Add(fData[sampleIndex, cycle]);

                    // strictly speaking, this is not needed as cycle > upperbound exits the loop, too.
                    if (fData[sampleIndex, cycle] < maximumIntensity * 0.1)
                    {
                        break;
                    }
                }
            }
            return lowerCurvePoints.ToArray();
        }

        void CalculateFractionalShifts(ref double[] lowerCurvePointsArray, int sampleIndex, int firstIndex, 
            double maximumIntensity, ref double[] fractionalShifts)
        {
            // Math.NET Numerics does not have Column Matrix class like GeneralMatrix.
            GeneralMatrix At_d = new GeneralMatrix(3, 1);
            GeneralMatrix At_A = new GeneralMatrix(3, 3);
            ComputeNormalEquationMatricesForQuadraticCurve(At_A, At_d, ref lowerCurvePointsArray);

            GeneralMatrix beta = At_A.Inverse() * At_d;

            // If b^2 - 4ac < 0, the equation cannot be solved in real numbers

            double a = beta.Array[0][0] - maximumIntensity / 2.0;
            double b = beta.Array[1][0];
            double c = beta.Array[2][0];
            double squareRootTerm = b * b - 4.0 * c * a;
            if (squareRootTerm < EPSILON || Math.Abs(c) < EPSILON)
            {
                fractionalShifts[sampleIndex] = firstIndex;  // set the shifting to zero to more or less follow the removal of the exponential curve
                return;
            }

            double squareRoot = Math.Sqrt(squareRootTerm);
            double numerator = (c >= 0.0) ? (-b - squareRoot) : (-b + squareRoot);
            double x = numerator / (2.0 * c);
            fractionalShifts[sampleIndex] = x + firstIndex;
        }

        void ComputeNormalEquationMatricesForQuadraticCurve(GeneralMatrix At_A, GeneralMatrix At_d, ref double[] lowerCurvePointsArray)
        {
            // Initialization
            for (int row = 0; row < 3; row++)
            {
                At_d.Array[row][0] = 0.0;
                for (int column = 0; column < 3; column++)
                {
                    At_A.Array[row][column] = 0.0;
                }
            }

            double s0 = lowerCurvePointsArray.Length;

            At_A.Array[0][0] = s0;

            for (int curvePointIndex = 0; curvePointIndex < lowerCurvePointsArray.Length; curvePointIndex++)
            {
                double x = (double)curvePointIndex;
                double y = lowerCurvePointsArray[curvePointIndex];
                double xy = x * y;

                At_d.Array[0][0] += y;
                At_d.Array[1][0] += xy;
                At_d.Array[2][0] += x * xy;

                double x2 = x * x;
                double x3 = x * x2;
                double x4 = x * x3;

                At_A.Array[0][1] += x;
                At_A.Array[0][2] += x2;
                At_A.Array[1][2] += x3;
                At_A.Array[2][2] += x4;
            }

            At_A.Array[1][1] = At_A.Array[0][2];
            At_A.Array[1][0] = At_A.Array[0][1];
            At_A.Array[2][0] = At_A.Array[0][2];
            At_A.Array[2][1] = At_A.Array[1][2];
        }

        void ExecuteFractionalShifting(C2DString sampleType, ref double[] fractionalShifts)
        {
            // Find the average shift value as the shift reference value
            // Standards or invalid assays does not get fractional shift
            double averageShift = 0.0; // Use this to store the average shift value since it is really hard to find representative standard to respresent the 'standard' line 
            AssayChambersIterator assayChamberIterator = GetAssayChambersIterator(0);
            int numberOfValidAssays = 0;
            int sampleIndex = 0;
            foreach (Point point in assayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X;
                int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                if ((sampleType.m_data[x, y] == eDNASampleType.STANDARD.ToString()) || (fractionalShifts[sampleIndex] == -1))
                {
                    ++sampleIndex;
                    continue;
                }

                averageShift += fractionalShifts[sampleIndex];
                ++numberOfValidAssays;
                ++sampleIndex;
            }
            averageShift /= numberOfValidAssays;

            sampleIndex = 0;
            foreach (Point point in assayChamberIterator)
            {
                // C# row-major or C-order of the matrix - wrong semantic - should be X, Y and not Y, X.
                int x = point.X;
                int y = point.Y; // These correspond to their respective rows and columns in the image result after this.

                if (sampleType.m_data[x, y] == eDNASampleType.STANDARD.ToString() || fractionalShifts[sampleIndex] == -1)
                {
                    ++sampleIndex;
                    continue;
                }

                double[] shiftedData = new double[numberOfCycles];

                double currentAdjustedFractionalShift = fractionalShifts[sampleIndex] - averageShift;
                int roundedCurrentAdjustedFractionalShift = (int)(currentAdjustedFractionalShift + 0.5);
                double fractionalPartCurrentAdjustedFractionalShift = roundedCurrentAdjustedFractionalShift - currentAdjustedFractionalShift;
                for (int cycle = 0; cycle < numberOfCycles; cycle++)
                {
                    if (roundedCurrentAdjustedFractionalShift > 0 && cycle < roundedCurrentAdjustedFractionalShift)
                    {
                        shiftedData[cycle] = fData[sampleIndex, 0];
                    }
                    else if (roundedCurrentAdjustedFractionalShift < 0 && cycle > (numberOfCycles - 1 - roundedCurrentAdjustedFractionalShift))
                    {
                        shiftedData[cycle] = fData[sampleIndex, (numberOfCycles - 1)];
                    }
                    else if (currentAdjustedFractionalShift >= 0)
                    {
                        int leftCycle = cycle + roundedCurrentAdjustedFractionalShift;
                        int rightCycle = leftCycle + 1;
                        ConstrainIndices(ref leftCycle, ref rightCycle);

                        // linear interpolation
                        shiftedData[cycle] = (1 - fractionalPartCurrentAdjustedFractionalShift) * fData[sampleIndex, leftCycle] + fractionalPartCurrentAdjustedFractionalShift * fData[sampleIndex, rightCycle];
                    }
                    else
                    {
                        int rightCycle = cycle + roundedCurrentAdjustedFractionalShift;
                        int leftCycle = rightCycle - 1;
                        ConstrainIndices(ref leftCycle, ref rightCycle);

                        // Same interpolation, index calculation is slightly different
                        shiftedData[cycle] = fractionalPartCurrentAdjustedFractionalShift * fData[sampleIndex, leftCycle] + (1 - fractionalPartCurrentAdjustedFractionalShift) * fData[sampleIndex, rightCycle];
                    }
                }

                for (int cycle = 0; cycle < numberOfCycles; cycle++)
                {
                    fData[sampleIndex, cycle] = shiftedData[cycle];
                }

                ++sampleIndex;
            }
        }
                
        void ConstrainIndices(ref int left, ref int right)
        {
            left = Math.Max(0, left);
            left = Math.Min(numberOfCycles - 1, left);

            right = Math.Max(0, right);
            right = Math.Min(numberOfCycles - 1, right);
        }
    }
}

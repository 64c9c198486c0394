using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using CNVddCtClusteringAlgorithms;
using ModuleManagement;
using ModuleManagement.Exceptions;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>
    /// The members of the chamber finder the algorithm table calls that no other slice holds:
    /// primary ripping (chambers found on each shot's passive-reference image), secondary ripping
    /// (every dye's image measured at those chambers), their real-time forms (only the shots in
    /// ShotIndexesToProcess), linear baseline removal, single-row interlaced ripping, predicted
    /// copy numbers and delta-delta Ct of one chamber.
    /// </summary>
    public partial class ChamberFinder
    {
        /// <summary>
        /// Finds the chambers on the passive-reference image of every shot. pars: interpolation
        /// factor and grid-finding sensitivity (ints, both optional). Output: C2D2DBoxData [shot, 0].
        /// </summary>
        public eAnalysisERROR PrimaryRippingM1(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            return PrimaryRipping(input, pars, ref output, false);
        }

        public eAnalysisERROR RealTimePrimaryRippingM1(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            return PrimaryRipping(input, pars, ref output, true);
        }

        /// <summary>Measures the dye images of every shot at the chambers primary ripping found. Output: C2D2DBoxData [shot, dye].</summary>
        public eAnalysisERROR SecondaryRippingM1(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            return SecondaryRipping(pars, output, false);
        }

        public eAnalysisERROR RealTimeSecondaryRippingM1(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            return SecondaryRipping(pars, output, true);
        }

        private void GetRippingParameters(ArrayList pars, out int interpolationFactor, out int sensitivity)
        {
            interpolationFactor = 1;
            sensitivity = -1;
            if (pars != null && pars.Count > 0 && pars[0] is int) interpolationFactor = (int)pars[0];
            if (pars != null && pars.Count > 1 && pars[1] is int) sensitivity = (int)pars[1];
        }

        private eAnalysisERROR PrimaryRipping(ArrayList input, ArrayList pars, ref ArrayList output, bool realTime)
        {
            if (m_chipRun.chipDefinition.CamberInformation.IsBlockInterlaced())
            {
                return PrimaryRippingM1InterlaceBlockBased(input, pars, ref output, realTime);
            }
            int interpolationFactor, sensitivity;
            GetRippingParameters(pars, out interpolationFactor, out sensitivity);
            m_bHasChipConrners = m_chiprunWrapper.m_bHasChipConrners;
            m_bCornersWereManuallyFound = m_chiprunWrapper.m_bCornersWereManuallyFound;

            C2D2DBoxData ddBox = (C2D2DBoxData)output[0];
            ArrayList al = new ArrayList();
            al.Add(m_iNumXWells);
            al.Add(m_iNumYWells);
            C2DBoxData firstFound = FirstRippedShot(ddBox, 0);
            for (int s = 0; s < m_iNumShoots && s < m_chiprunWrapper.m_strReferences.Count; s++)
            {
                if (realTime && !shotIndexesToProcess.Contains(s))
                {
                    continue;
                }
                ReportRippingProgress(100 * s / Math.Max(1, m_iNumShoots), strPrimaryMessages);
                C2DBoxData box = new C2DBoxData(al);
                box.Init();
                string imageName = (string)m_chiprunWrapper.m_strReferences[s];
                // A shot whose reference is the first one's image, or a later shot once chambers
                // are known, is measured at the known chambers instead of searching again.
                C2DBoxData guide = firstFound != null && (s > 0 || !UseReferenceImage(s)) ? firstFound : null;
                eAnalysisERROR error = IsBlockBasedRipping()
                    ? ChamberFindingBlockBased(imageName, guide, ref box, interpolationFactor, sensitivity, firstFound == null)
                    : ChamberFinding(imageName, guide, ref box, interpolationFactor, sensitivity, firstFound == null);
                if (error != eAnalysisERROR.NOERROR)
                {
                    return error;
                }
                ddBox.m_data[s, 0] = box;
                if (firstFound == null)
                {
                    firstFound = box;
                }
            }
            m_chiprunWrapper.m_bHasChipConrners = m_bHasChipConrners;
            ReportRippingProgress(100, strPrimaryMessages);
            return eAnalysisERROR.NOERROR;
        }

        private eAnalysisERROR SecondaryRipping(ArrayList pars, ArrayList output, bool realTime)
        {
            int interpolationFactor, sensitivity;
            GetRippingParameters(pars, out interpolationFactor, out sensitivity);
            C2D2DBoxData ddBox = (C2D2DBoxData)output[0];
            ArrayList al = new ArrayList();
            al.Add(m_iNumXWells);
            al.Add(m_iNumYWells);
            for (int s = 0; s < m_iNumShoots; s++)
            {
                if (realTime && !shotIndexesToProcess.Contains(s))
                {
                    continue;
                }
                C2DBoxData reference = ddBox.m_data[s, 0];
                if (reference == null)
                {
                    return eAnalysisERROR.eAnalysisERR_CHIPRUN_DATA_MISSING;
                }
                for (int color = 1; color < m_iNumColors; color++)
                {
                    if (s >= m_chiprunWrapper.m_strTargets[color - 1].Count)
                    {
                        return eAnalysisERROR.eAnalysisERR_CHIPRUN_DATA_MISSING;
                    }
                    ReportRippingProgress(100 * (s * (m_iNumColors - 1) + color - 1) / Math.Max(1, m_iNumShoots * (m_iNumColors - 1)), strSecondaryMessages);
                    C2DBoxData box = new C2DBoxData(al);
                    box.Init();
                    string imageName = (string)m_chiprunWrapper.m_strTargets[color - 1][s];
                    eAnalysisERROR error = IsBlockBasedRipping()
                        ? ChamberFindingBlockBased(imageName, reference, ref box, interpolationFactor, sensitivity, false)
                        : ChamberFinding(imageName, reference, ref box, interpolationFactor, sensitivity, false);
                    if (error != eAnalysisERROR.NOERROR)
                    {
                        return error;
                    }
                    ddBox.m_data[s, color] = box;
                }
            }
            ReportRippingProgress(100, strSecondaryMessages);
            return eAnalysisERROR.NOERROR;
        }

        /// <summary>The first shot already ripped for the colour (earlier real-time passes), or null.</summary>
        private C2DBoxData FirstRippedShot(C2D2DBoxData ddBox, int color)
        {
            for (int s = 0; s < m_iNumShoots; s++)
            {
                if (ddBox.m_data[s, color] != null && ddBox.m_data[s, color].m_data[0, 0] != null)
                {
                    return ddBox.m_data[s, color];
                }
            }
            return null;
        }

        private bool IsBlockBasedRipping()
        {
            return m_iNumXBlocks * m_iNumYBlocks > 1;
        }

        private void ReportRippingProgress(int percent, string message)
        {
            if (m_backendReportProgress != null)
            {
                try
                {
                    m_backendReportProgress(this, new VelnoRiaProgressEventArgs(percent, message));
                }
                catch
                {
                    throw new PelmemexProgressReportException("Progress failed at " + message);
                }
            }
        }

        /// <summary>
        /// Rips shot s of a chip whose blocks are interlaced, ripped as one block into
        /// ddBoxInterlaced: the chambers are searched up to maxIterationTimes times while at least
        /// iDotStopCriteria of them are found, each pass starting from the last one's chambers.
        /// </summary>
        private eAnalysisERROR RipSingleRowInterlaceBlock(int maxIterationTimes, int iDotStopCriteria, double progressUnit, ArrayList al, int s, C2D2DBoxData ddBoxInterlaced)
        {
            string imageName = (string)m_chiprunWrapper.m_strReferences[s];
            C2DBoxData box = ddBoxInterlaced.m_data[s, 0];
            C2DBoxData guide = box.m_data[0, 0] != null ? box : null;
            for (int iteration = 0; iteration < Math.Max(1, maxIterationTimes); iteration++)
            {
                C2DBoxData found = new C2DBoxData(al);
                found.Init();
                eAnalysisERROR error = ChamberFinding(imageName, guide, ref found, 1, iDotStopCriteria, guide == null);
                if (error != eAnalysisERROR.NOERROR)
                {
                    return error;
                }
                int count = 0;
                foreach (CBoxData chamber in found.m_data)
                {
                    if (chamber != null && chamber.bwellfound) count++;
                }
                ddBoxInterlaced.m_data[s, 0] = found;
                guide = found;
                if (count < iDotStopCriteria)
                {
                    break;
                }
            }
            ReportRippingProgress((int)((s + 1) * progressUnit), strPrimaryMessages);
            return eAnalysisERROR.EA_NO_ERROR;
        }

        /// <summary>
        /// Removes a straight baseline from every curve (fitted up to its corner cycle, at least
        /// pars[0] and at most pars[1] cycles) and sets the curves' thresholds.
        /// </summary>
        public eAnalysisERROR BaselineLinearRemoval(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            if (szLastBaselineRemoveMethod == "Linear" &&
                dLastQualityScore == m_fw.QualityThreshold() &&
                bLastCtThresholdByControl == m_fw.IsCtThresholdByControl())
                return eAnalysisERROR.ePASS;

            szLastBaselineRemoveMethod = "Linear";
            dLastQualityScore = m_fw.QualityThreshold();
            bLastCtThresholdByControl = m_fw.IsCtThresholdByControl();
            m_chiprunWrapper.SetThresholdFindingR(m_fw.IsCtThresholdByControl());

            C2D2DDouble Rn = (C2D2DDouble)input[0];
            C1D2DInt combinedCorners = (C1D2DInt)input[1];
            C1D2DDouble inputThresholds = (C1D2DDouble)input[2];
            C2D2DDouble ctCurves = (C2D2DDouble)output[0];
            C1D2DDouble ctThresholds = (C1D2DDouble)output[1];

            InitializeBaselineOutputs(ctCurves, ctThresholds);

            int minLength = pars != null && pars.Count > 0 ? (int)pars[0] : 3;
            int maxLength = pars != null && pars.Count > 1 ? (int)pars[1] : m_iNumShoots;
            if (maxLength < 0)
            {
                maxLength = m_iNumShoots;
            }
            m_chiprunWrapper.BaselineLinearRemovalAndThresholds(0, m_iNumShoots, minLength, maxLength,
                                                                 Rn, combinedCorners, inputThresholds,
                                                                 ctCurves, ctThresholds);
            return eAnalysisERROR.ePASS;
        }

        /// <summary>
        /// The corner (last baseline cycle) of a curve: the first cycle from 3 on that stands more
        /// than five times the baseline's scatter above the line through the cycles before it; the
        /// given corner when none does.
        /// </summary>
        private int SetCornerFromBaselineFromNonlinearLeastSquareProject(double[] vals, int corner)
        {
            for (int k = 3; k < vals.Length; k++)
            {
                double sx = 0, sy = 0, sxx = 0, sxy = 0;
                for (int i = 0; i < k; i++) { sx += i; sy += vals[i]; sxx += i * i; sxy += i * vals[i]; }
                double d = k * sxx - sx * sx;
                double slope = d != 0 ? (k * sxy - sx * sy) / d : 0;
                double offset = (sy - slope * sx) / k;
                double r = 0;
                for (int i = 0; i < k; i++) r += Math.Pow(vals[i] - offset - slope * i, 2);
                double scatter = Math.Max(Math.Sqrt(r / k), 1e-6 * Math.Max(1.0, Math.Abs(offset)));
                if (vals[k] - (offset + slope * k) > 5 * scatter)
                {
                    return k;
                }
            }
            return corner;
        }

        /// <summary>
        /// Intensities from a biquadratic surface fitted to one chamber in every intervalWidth
        /// columns and intervalLength rows (the others, and bad chambers, left out of the fit).
        /// </summary>
        private double[,] InterpolateIntensitiesFrom2DArrayOfBiquadraticSurface(C2DBool badChambers, int cycle, int intervalWidth, int intervalLength,
                                                                                  ref double[,] intensities, ref int[,,] chamberCoordinates)
        {
            double[,] sampled = new double[m_iNumXWells, m_iNumYWells];
            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    bool used = i % intervalWidth == 0 && j % intervalLength == 0 && !badChambers.m_data[i, j];
                    sampled[i, j] = used ? intensities[i, j] : double.NaN;
                }
            }
            return InterpolateIntensitiesFromBiquadraticSurface(badChambers, cycle, ref sampled, ref chamberCoordinates);
        }

        /// <summary>Reagent inlet of the assay at an image index (assays in image order).</summary>
        private int GetReagentIndexFromImageIndex(int imageIndex)
        {
            return m_chipRun.GetReagentIndexFromImageIndex(imageIndex);
        }

        /// <summary>
        /// Copy number of every sample-detector pair from its CNV value: the pairs of each
        /// target::reference detector pair (ColIdxTask) are clustered by the chosen call algorithm
        /// (rounding, Bayes decision or variational-Bayes clustering); the fitted model is kept in
        /// pars per detector pair.
        /// </summary>
        private void CalculatePredictedCopyNumber(C1DDouble cnvValue, C1DString rowIdxTask, C1DString colIdxTask, C1DString sampleDetectorPairKeys,
            C1DMixtureModel pars, C1DInt predictedCopyNumber, C1DDouble confidenceScore, C1DDouble zScore)
        {
            var groups = GetSampleDataPointsPerTargetReferenceDetectorPair(colIdxTask, sampleDetectorPairKeys, cnvValue);
            CNVCallAlgorithm callAlgorithm = GetCNVCallAlgorithm();
            for (int i = 0; i < colIdxTask.m_data.Length; i++)
            {
                double[] data = groups.Item1[i].ToArray();
                MixtureModel mixtureModel;
                List<int> map;
                if (data.Length > 0 && callAlgorithm == CNVCallAlgorithm.VariationalBayesClustering)
                {
                    CNVddCtClusteringAlgorithm clustering = new CNVddCtClusteringAlgorithm(data, StatisticalDistributionType.Gaussian);
                    clustering.Run();
                    mixtureModel = clustering.MixtureModel;
                    map = clustering.ComponentIndexToClusterIDMap;
                }
                else if (data.Length > 0 && callAlgorithm == CNVCallAlgorithm.BayesianDecisionTheory)
                {
                    BayesDecisionTheory decision = new BayesDecisionTheory(data);
                    decision.Run();
                    mixtureModel = decision.MixtureModel;
                    map = decision.ComponentIndexToClusterIDMap;
                }
                else
                {
                    Tuple<MixtureModel, List<int>> rounded = RoundingToCopyNumbers(data);
                    mixtureModel = rounded.Item1;
                    map = rounded.Item2;
                }
                pars.m_data[i] = CreateMixtureModelProxy(data, mixtureModel, map);
                AssignCopyNumber(mixtureModel.DataPoints.ToArray(), groups.Item2[i], groups.Item3[i], cnvValue, mixtureModel, map,
                    predictedCopyNumber, confidenceScore, zScore);
            }
        }

        /// <summary>
        /// Delta-delta Ct of one chamber: its delta Ct less the mean delta Ct of the same assay on
        /// the reference samples (passed replicates), with the lower of the two qualities; invalid
        /// when the chamber has no delta Ct or no reference passed.
        /// </summary>
        private void CalculateDeltaDeltaCt(int color, int x, int y, double qualityThreshold,
            C1D2DDouble dCtQualityReagent, C1D2DDouble dCtReagent, C1D2DByte dCtManualCallReagent,
            C1D2DDouble ddCt, C1D2DDouble ddCtQuality, C1D2DBool ddCtQualityCall, C1D2DByte ddCtManualCall, C1D2DDouble foldChange,
            C1D2DString ddCtTotalReferenceCount, C1D2DString ddCtPassReferenceCount, C1D2DString ddCtUsedReferenceCount)
        {
            List<Point> referenceSamples = new List<Point>();
            m_chipRun.GetSampleReferenceImageIndexes(x, y, m_fw.ProbeTypeNames[color], true, ref referenceSamples);
            int N = 0;
            double referencedCt = 0, referenceQuality = 0;
            string total = null, passed = null, used = null;
            CalculateSampleReferencesDeltaCtValuesAndQualityScores(referenceSamples, color, dCtReagent, dCtManualCallReagent, dCtQualityReagent,
                ref N, ref referencedCt, ref referenceQuality, ref total, ref passed, ref used);
            if (ddCtTotalReferenceCount != null)
            {
                ddCtTotalReferenceCount.m_data[color].m_data[x, y] = total ?? "0";
                ddCtPassReferenceCount.m_data[color].m_data[x, y] = passed ?? "0";
                ddCtUsedReferenceCount.m_data[color].m_data[x, y] = used ?? "0";
            }
            if (N == 0 || ApproximatelyEqual(dCtReagent.m_data[color].m_data[x, y], 999d))
            {
                SetInvalidDeltaDeltaCtOutputData(color, x, y, dCtManualCallReagent, ddCt, ddCtQuality, ddCtQualityCall, ddCtManualCall, foldChange);
            }
            else
            {
                CalculateDeltaDeltaCtOutputData(color, x, y, qualityThreshold, referencedCt, referenceQuality,
                    dCtReagent, dCtQualityReagent, dCtManualCallReagent, ddCt, ddCtQuality, ddCtQualityCall, ddCtManualCall, foldChange);
            }
        }
    }
}

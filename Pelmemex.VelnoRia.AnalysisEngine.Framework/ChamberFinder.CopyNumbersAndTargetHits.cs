/*
 * Converts per-sample delta-delta fold values into copy-number calls and fills the per-chamber
 * outputs of the analysis pipeline: sample and reagent info, smoothed amplification curves, target
 * hit marks and end-point quality scores. For copy numbers, values are first grouped by
 * target/reference detector pair. Each group is then rounded into a one-dimensional Gaussian
 * mixture model, which also replaces the shared dataPoints field, and its cluster indices and
 * responsibilities are written back into the call, confidence and z-score arrays by sample
 * position. The public methods follow one convention: ArrayList input, pars and output, with
 * missing per-colour output arrays allocated on demand. Colour index 0 is never processed, so
 * colours run from 1 to m_iNumColors - 1.
 */
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using CNVddCtClusteringAlgorithms;
using DotNetMatrix;
using Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        // The input data array represent an array of copy numbers. Each data element can be treated 
        // as a data point in the CNV analysis. The output is a single dimen mixture model.
        private Tuple<MixtureModel, List<int>> RoundingToCopyNumbers(double[] data)
        {
            // Copy numbers run from 0 to MaximumCopyNumber inclusive, so there is one more
            // possible cluster than the maximum value.
            var maximumCopyNumber = CNVddCtClusteringAlgorithm.MaximumCopyNumber;
            var numCopyNumbers = maximumCopyNumber + 1;
            var K = 0;
            var max = double.MinValue;

            // On empty data max stays at double.MinValue, which is the signal checked below.
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > max)
                {
                    max = data[i];
                }
            }

            // The component count K is one more than the ceiling of the largest value, and all
            // copy numbers are used when there is no data. Both cases are capped at
            // numCopyNumbers. Example: a largest value of 2.3 gives ceil(3.3) = 4 components
            // (0..3), while 2.0 gives 3.
            K = numCopyNumbers;
            if (max != double.MinValue)
            {
                K = (int)Math.Ceiling(max + 1);
            }

            K = Math.Min(K, numCopyNumbers);

            var sampleCounts = new int[K];
            sampleCounts.Initialize();

            // Replaces the shared dataPoints field on every call. The mixture model built below
            // holds this same list.
            dataPoints = new List<IDataPoint>();
            for (int i = 0; i < data.Length; i++)
            {
                // Each value becomes a 1x1 matrix so it can be fed to the matrix-based mixture
                // components.
                IDataPoint dataPoint = new DataPoint(new GeneralMatrix(new double[][] { new[] { data[i] } }));
                dataPoint.NumberOfMixtureComponents = K;

                // Rounding uses Math.Round's default round-half-to-even, so 2.5 goes to cluster 2
                // and 3.5 to 4, and results above the maximum copy number are capped to it. A
                // rounded -1 stays -1 and marks the point invalid, while every other negative goes
                // to cluster 0. Example: -0.4 gives 0, -0.7 gives -1, and -1.6 gives -2, which
                // then becomes 0.
                int ytmp = (int)Math.Round(data[i]);
                ytmp = Math.Min(ytmp, maximumCopyNumber);
                dataPoint.ClusterIndex = (ytmp < 0 && ytmp != -1) ? 0 : ytmp;
                
                // Invalid points (-1) are left out of the per-cluster counts and so also out of
                // the variances.
                if (dataPoint.ClusterIndex >= 0)
                {
                    sampleCounts[dataPoint.ClusterIndex]++;
                }
                dataPoints.Add(dataPoint);
            }

            var mu = new double[K];
            var var = new double[K];

            // Component k is centred exactly on the integer k. Its variance is the mean squared
            // distance of its assigned values from k, and it is set to 0 when nothing was
            // assigned. Example: values 1.9 and 2.2 in cluster 2 give (0.01 + 0.04) / 2 = 0.025.
            for (int k = 0; k < K; k++)
            {
                mu[k] = k;

                if (sampleCounts[k] == 0)
                {
                    var[k] = 0;
                }
                else
                {
                    var samplesValue = mu[k];
                    var error = (double)0;
                    foreach (var dataPoint in dataPoints)
                    {
                        if (dataPoint.ClusterIndex == k)
                        {
                            var dataPointValue = dataPoint.Coordinates[0, 0];
                            error += Math.Pow(dataPointValue - samplesValue, 2);
                        }

                    }

                    var[k] = (error / sampleCounts[k]);
                }


            }
            var mixtureComponentsTmp = new List<IMixtureComponent>();

            for (int k = 0; k < K; k++)
            {
                var muMatrix = new GeneralMatrix(new double[][] { new[] { mu[k] } });
                var varMatrix = new GeneralMatrix(new double[][] { new[] { var[k] } });
                IMixtureComponent mixtureComponent = new GaussianMixtureComponent(muMatrix, varMatrix);

                mixtureComponentsTmp.Add(mixtureComponent);
            }
            // Mixing coefficients are equal, 1/K each, stored as a K x 1 column matrix.
            var mixingCoefficientsTmp = new double[K][];

            for (int i = 0; i < K; i++)
            {
                mixingCoefficientsTmp[i] = new[] { 1.0 / K };
            }
            var mixingCoefficientMatrix = new GeneralMatrix(mixingCoefficientsTmp);

            // The responsibility is normalised only over the assigned component and its immediate
            // neighbours k-1 and k+1 where they exist, not over all K. Example: a point in cluster
            // 2 gets L2 / (L1 + L2 + L3). Invalid points get 0.
            foreach (var dataPoint in dataPoints)
            {
                var k = dataPoint.ClusterIndex;
                if (k == -1)
                {
                    dataPoint.r_nk = 0;
                }
                else
                {
                    var coordinates = dataPoint.Coordinates;
                    var sum = (double)0;
                    var gmc = mixtureComponentsTmp[k] as IGaussianMixtureComponent;

                    var l = gmc.Likelihood(coordinates);
                    sum += l;

                    var km1 = k - 1;
                    if (km1 >= 0)
                    {
                        gmc = mixtureComponentsTmp[km1] as IGaussianMixtureComponent;
                        sum += gmc.Likelihood(coordinates);
                    }
                    var kp1 = k + 1;
                    if (kp1 < K)
                    {
                        gmc = mixtureComponentsTmp[kp1] as IGaussianMixtureComponent;
                        sum += gmc.Likelihood(coordinates);
                    }

                    dataPoint.r_nk = l / sum;
                }
            }
            var mixtureModel = new MixtureModel(dataPoints, null, mixingCoefficientMatrix, mixtureComponentsTmp);

            // Identity map from component index to cluster ID, so a later map[clusterIndex] lookup
            // yields the copy number equal to the index.
            var componentIndexToClusterIDMap = new List<int>();
            componentIndexToClusterIDMap.Clear();
            for (int i = 0; i < K; i++)
            {
                componentIndexToClusterIDMap.Add(i);
            }

            return new Tuple<MixtureModel, List<int>>(mixtureModel, componentIndexToClusterIDMap);
        }

        private CNVCallAlgorithm GetCNVCallAlgorithm()
        {
            // Rounding is the fallback whenever the chip run or m_fw is missing or data is not
            // processed. It is also used when the run exposes no parameter store or the algorithm
            // parameter is absent.
            if (m_chipRun == null || m_fw == null)
            {
                return CNVCallAlgorithm.Rounding;
            }

            if (m_fw != null && !m_fw.DataProcessed)
            {
                return CNVCallAlgorithm.Rounding;
            }

            var ps = m_chipRun as IParameterStore;
            if (ps == null)
            {
                return CNVCallAlgorithm.Rounding;
            }

            var cnvCallAlgorithm = ps.Params[BaseParameters.CNVddCtClusteringAlgorithm];
            if (cnvCallAlgorithm == null)
            {
                return CNVCallAlgorithm.Rounding;
            }
            // Any stored integer is cast to the enum without a range check.
            return (CNVCallAlgorithm)cnvCallAlgorithm.IntValue;
        }

        private Tuple<List<List<double>>, List<List<int>>, List<List<int>>> GetSampleDataPointsPerTargetReferenceDetectorPair(
            C1DString CNVDetectorPairKeys,
            C1DString CNVSampleDetectorPairKeys,
            C1DDouble cnCalculated)
        {
            var maximumCopyNumber = CNVddCtClusteringAlgorithm.MaximumCopyNumber;
            var sampleDataPointsPerTargetReferenceDetectorPair = new List<List<double>>();
            var sampleDataPointsIndicesPerTargetReferenceDetectorPair = new List<List<int>>();
            var invalidSampleInvalidDetectorPairIndices = new List<List<int>>();
            int i = 0;
            int j = 0;

            // One entry per detector pair key is added to each of the three lists, so they stay
            // parallel to CNVDetectorPairKeys. Every pass rescans all sample keys.
            for (i = 0; i < CNVDetectorPairKeys.m_data.Length; i++)
            {
                var detectorPairKey = CNVDetectorPairKeys.m_data[i];
                var pairDataPoints = new List<double>();
                var indicesPerDetectorPair = new List<int>();
                var invalidIndicesPerDetectorPair = new List<int>();

                for (j = 0; j < CNVSampleDetectorPairKeys.m_data.Length; j++)
                {
                    // cnCalculated is indexed by sample position, so it must have at least as many
                    // entries as CNVSampleDetectorPairKeys.
                    double DeltaDeltaFoldValue = cnCalculated.m_data[j];
                    // Sample keys must have at least three "::"-separated fields. Fields 1 and 2
                    // are rejoined to form the pair key, so "a::b::c" matches pair "b::c".
                    string[] strings = Regex.Split((string)CNVSampleDetectorPairKeys.m_data[j], @"::", RegexOptions.None);
                    var detectorPairString = strings[1] + "::" + strings[2];
                    if (detectorPairString == detectorPairKey)
                    {
                        // A value approximately equal to -1 is recorded as an invalid sample
                        // position and is not added as a data point. The stored indices are
                        // positions in the sample arrays, not in the group.
                        if(ApproximatelyEqual(DeltaDeltaFoldValue, -1))
                        {
                            invalidIndicesPerDetectorPair.Add(j);
                            continue;
                        }
                        pairDataPoints.Add(DeltaDeltaFoldValue);
                        indicesPerDetectorPair.Add(j);
                    }
                        
                }
                sampleDataPointsPerTargetReferenceDetectorPair.Add(pairDataPoints);
                sampleDataPointsIndicesPerTargetReferenceDetectorPair.Add(indicesPerDetectorPair);
                invalidSampleInvalidDetectorPairIndices.Add(invalidIndicesPerDetectorPair);

            }

            return new Tuple<List<List<double>>, List<List<int>>, List<List<int>>>(sampleDataPointsPerTargetReferenceDetectorPair, sampleDataPointsIndicesPerTargetReferenceDetectorPair, invalidSampleInvalidDetectorPairIndices);
        }

        private IGaussianMixtureComponent CreateGaussianMixtureComponent(double center, double variance)
        {
            var centerMatrix = new GeneralMatrix(new double[][] { new[] { center } });
            var varianceMatrix = new GeneralMatrix(new double[][] { new[] { variance } });
            IGaussianMixtureComponent gm = new GaussianMixtureComponent(centerMatrix, varianceMatrix);
            return gm;

        }
        /// <summary>
        /// Copies the mixture model into flat arrays on a MixtureModelProxy. The point order and
        /// count of mixtureModel.DataPoints must match data, because labels are read by the same
        /// index.
        /// </summary>
        private MixtureModelProxy CreateMixtureModelProxy(double[] data, MixtureModel mixtureModel, List<int> componentIndexToClusterIDMap)
        {
            var maximumCopyNumber = CNVddCtClusteringAlgorithm.MaximumCopyNumber;

            var mixtureModelProxy = new MixtureModelProxy();

            int dimension = 1;
            mixtureModelProxy.D = dimension;

            mixtureModelProxy.DataPoints = new double[data.Length][];
            mixtureModelProxy.DataPointLabels = new int[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                mixtureModelProxy.DataPoints[i] = new double[dimension];
                var dataPointValue = data[i];
                mixtureModelProxy.DataPoints[i][0] = dataPointValue;

                // Values approximately at the maximum copy number are labelled with that number
                // directly, bypassing their cluster. Otherwise the cluster index goes through the
                // map, and -1 passes through unchanged.
                if (ApproximatelyEqual(dataPointValue, maximumCopyNumber))
                {
                    mixtureModelProxy.DataPointLabels[i] = maximumCopyNumber;
                }
                else
                {
                    int label = mixtureModel.DataPoints[i].ClusterIndex;
                    if (label != -1)
                    {
                        label = componentIndexToClusterIDMap[label];
                    }
                    mixtureModelProxy.DataPointLabels[i] = label;
                }
            }

            // Arrays are sized by the component count, not by the largest label.
            mixtureModelProxy.K = mixtureModel.MixtureComponents.Count;
            mixtureModelProxy.MixingCoefficients = new double[mixtureModelProxy.K];
            mixtureModelProxy.Centers = new double[mixtureModelProxy.K][];
            mixtureModelProxy.Covarainces = new double[mixtureModelProxy.K][][];
            mixtureModelProxy.nu = new double[mixtureModelProxy.K];

            for (int i = 0; i < mixtureModelProxy.K; i++)
            {
                mixtureModelProxy.MixingCoefficients[i] = mixtureModel.MixingCoefficients[i, 0];
                mixtureModelProxy.Centers[i] = new double[dimension];
                mixtureModelProxy.Centers[i][0] = mixtureModel.MixtureComponents[i].Center[0, 0];
                var gm = mixtureModel.MixtureComponents[i] as GaussianMixtureComponent;
                // Covariance is filled only for Gaussian components and nu only for Student
                // components. Otherwise the covariance entry stays null and nu stays 0.
                if (gm != null)
                {
                    mixtureModelProxy.Covarainces[i] = new double[dimension][];
                    mixtureModelProxy.Covarainces[i][0] = new double[dimension];
                    mixtureModelProxy.Covarainces[i][0][0] = gm.Covariance[0, 0];

                    var gm2 = gm as StudentMixtureComponent;
                    if (gm2 != null)
                    {
                        mixtureModelProxy.nu[i] = gm2.Nu_s;
                    }
                }
            }

            return mixtureModelProxy;
        }

        private void AssignCopyNumber(
            IDataPoint[] iDataPoints, 
            List<int> sampleDetectorPairsIndices,
            List<int> invalidSampleDetectorPairsIndices,
            C1DDouble cnCalculated, 
            MixtureModel mixtureModel, 
            List<int> map,
            C1DInt cnAutoCall, 
            C1DDouble cnConfidence,
            C1DDouble cnZScore)
        {
            var maximumCopyNumber = CNVddCtClusteringAlgorithm.MaximumCopyNumber;
            // The j-th point writes to sample position sampleDetectorPairsIndices[j], so both must
            // be in the same order and that list must be at least as long as iDataPoints.
            for (int j = 0; j < iDataPoints.Length; j++)
            {
                var index = sampleDetectorPairsIndices[j];


                var clusterIndex = iDataPoints[j].ClusterIndex;
                // A cluster outside 0..MaximumCopyNumber is called -2 with confidence 0 and
                // z-score 999.
                if (clusterIndex < 0 || clusterIndex > maximumCopyNumber)
                {
                    cnAutoCall.m_data[index] = -2;
                    cnConfidence.m_data[index] = 0;
                    cnZScore.m_data[index] = 999;
                }
                else
                {
                    var copyNumber = map[clusterIndex];
                    // A map entry of -1 or a calculated value near -1 gives call -1 and confidence
                    // 0. The z-score is not written on this path.
                    if (copyNumber == -1 || ApproximatelyEqual(cnCalculated.m_data[index], -1))
                    {
                        cnAutoCall.m_data[index] = -1;
                        cnConfidence.m_data[index] = 0;
                    }
                    else
                    {
                        cnAutoCall.m_data[index] = copyNumber;
                        // Confidence is the point's responsibility, with NaN replaced by 0.
                        var prob = iDataPoints[j].r_nk;
                        if (cnAutoCall.m_data[index] != -1)
                        {
                            cnConfidence.m_data[index] = double.IsNaN(prob) ? 0 : prob;
                        }
                        else
                        {
                            cnConfidence.m_data[index] = 0;
                        }
                    }
                }
            }

            // Runs after the main loop, so invalid positions always end as -1 / 0 / 999 even if
            // the loop wrote to them.
            foreach (var index in invalidSampleDetectorPairsIndices)
            {
                cnAutoCall.m_data[index] = -1;
                cnConfidence.m_data[index] = 0;
                cnZScore.m_data[index] = 999;
            }
        }

        private void SetCNVMinMaxRange(C1DString CNVSampleDetectorPairKeys, C1D2DDouble deltaDeltaFold, int targetDetectorChannelIndex, C1DDouble cnMin, C1DDouble cnMax,C1DDouble cnRange)
        {
            int len = CNVSampleDetectorPairKeys.m_data.Length;
            for (int i = 0; i < len; i++)
            {
                var key = CNVSampleDetectorPairKeys.m_data[i];
                // Each sample key maps to the (x, y) chambers of its group. Keys with no chambers
                // are skipped, leaving their outputs untouched.
                var tuples = chamberGroupDictionary[key];
                if (tuples.Count < 1)
                    continue;
                double min = Double.MaxValue;
                double max = Double.MinValue;
                foreach (var tuple in tuples)
                {
                    var x = tuple.Item1;
                    var y = tuple.Item2;
                    var value = deltaDeltaFold.m_data[targetDetectorChannelIndex].m_data[x, y];
                    // Chamber values approximately 999 are placeholders and are ignored.
                    if(ApproximatelyEqual(value, 999))
                    {
                        continue;
                    }
                    if (value < min)
                    {
                        min = value;
                    }
                    if (value > max)
                    {
                        max = value;
                    }
                }
                // The extremes are doubled before storing. If every chamber was skipped,
                // MaxValue*2 and MinValue*2 overflow to positive and negative infinity, which the
                // checks below turn into 999. Example: values 0.9 and 1.1 give min 1.8, max 2.2
                // and range 0.4.
                min *= 2;
                max *= 2;

                cnMin.m_data[i] = double.IsPositiveInfinity(min) ? 999 : min;
                cnMax.m_data[i] = double.IsNegativeInfinity(max) ? 999 : max;
                cnRange.m_data[i] = (double.IsPositiveInfinity(min) || double.IsNegativeInfinity(max)) ? 999 : max - min;
            }
        }

        private void ModifyOutputDimension(ZenrevioData_base data, int size)
        {
            // Dimensions are rebuilt only when the first one differs, but Init is always called,
            // so the contents are reset either way.
            if ((int)data.Dim[0] != size)
            {
                ArrayList dim = new ArrayList();
                dim.Add(size);

                data.InitDim(dim);
            }
            data.Init();
        }

        private void ModifyOutputDimension(ZenrevioData_base data, int sampleSize, int detectorPairSize)
        {
            var outputSampleSize = (int)data.Dim[0];
            var outputPairSize = (int)data.Dim[1];

            // Same as the one-dimensional overload, with both sample and detector pair sizes
            // compared.
            if (outputSampleSize != sampleSize || outputPairSize != detectorPairSize)
            {
                ArrayList dim = new ArrayList();
                dim.Add(sampleSize);
                dim.Add(detectorPairSize);

                data.InitDim(dim);
            }
            data.Init();
        }

        private int GetCNVddCtTargetDetectorChannelIndex()
        {
            // With more than two colours, the target uses channel 2 when the reagent container has
            // the second probe type as reference, and channel 1 otherwise. The reference channel
            // method below picks the other one. With two or fewer colours both return 1.
            if (m_iNumColors > 2)
            {
                if (m_chipRun.ReagentContainerHasReference(m_fw.ProbeTypeNames[1]))
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 1;
            }
        }

        private int GetCNVddCtReferenceDetectorChannelIndex()
        {
            if (m_iNumColors > 2)
            {
                if (m_chipRun.ReagentContainerHasReference(m_fw.ProbeTypeNames[1]))
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            else
            {
                return 1;
            }
        }

        private bool ApproximatelyEqual(double a, double b)
        {
            // The exact-equality test covers a = b = 0, which would otherwise divide 0 by 0. NaN
            // fails every comparison and returns false.
            if(a == b)
            {
                return true;
            }
            double leftSide = 0;
            // The relative difference is taken against the larger magnitude, so the test is
            // symmetric in a and b. Example: a = -0.99999 and b = -1 give 0.00001, which is then
            // compared with EPSILON.
            if (Math.Abs(b) > Math.Abs(a))
            {
                leftSide = Math.Abs((a - b) / b);
            }
            else
            {
                leftSide = Math.Abs((a - b) / a);
            }
            double rightSide = ChamberFinder.EPSILON;

            if (leftSide < rightSide)
            {
                return true;
            }

            return false;
        }

        public eAnalysisERROR FillDIDSampleInfo(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            if (m_chipRun == null)
            {
                return eAnalysisERROR.AE_INVALID_CHIPRUN;
            }

            // Output slots 0 to 4 are required. Sample type and reagent type are filled only when
            // at least seven slots are passed.
            C2DString SampleName = (C2DString)output[0];
            C2DDouble SampleRelConc = (C2DDouble)output[1];
            C1D2DString ReagentName = (C1D2DString)output[2];
            C2DString ChamberID = (C2DString)output[3];
            C2DInt DIDBlockNumericIDs = (C2DInt)output[4];
            C2DString SampleType = null;
            C1D2DString ReagentType = null;

            if (output.Count >= 7)
            {
                SampleType = (C2DString)output[5];
                ReagentType = (C1D2DString)output[6];
            }

            ArrayList dim = new ArrayList();
            dim.Add(m_iNumXWells);
            dim.Add(m_iNumYWells);

            // Missing per-colour reagent arrays are allocated with the chip's well dimensions
            // before any chamber is written.
            for (int color = 1; color < m_iNumColors; ++color)
            {
                if (ReagentName.m_data[color] == null)
                {
                    ReagentName.m_data[color] = new C2DString(dim);
                    ReagentName.m_data[color].Init();
                }

                if (ReagentType != null && ReagentType.m_data[color] == null)
                {
                    ReagentType.m_data[color] = new C2DString(dim);
                    ReagentType.m_data[color].Init();
                }
            }

            string[] probeNames = new string[10];//we assume one chip can hold at most 10 colors including reference
            int index = 1;

            // Probe names are stored from index 1 so probeNames[color] lines up with the colour
            // loop below.
            foreach (ProbeType pt in m_chipRun.probeTypeArray)
            {
                probeNames[index] = pt.Name;
                index++;
            }
            for (int x = 0; x < m_iNumXWells; ++x)
            {
                for (int y = 0; y < m_iNumYWells; ++y)
                {
                    SampleName.m_data[x, y] = m_chipRun.GetSampleName(x, y);

                    if (SampleType != null)
                    {
                        SampleType.m_data[x, y] = m_chipRun.GetSampleTypeName(x, y);
                    }

                    SampleRelConc.m_data[x, y] = m_chipRun.GetSampleRelativeConc(x, y);

                    for (int color = 1; color < m_iNumColors; ++color)
                    {
                        // Reagent name and type are looked up per chamber by the probe name of the
                        // current colour.
                        ReagentName.m_data[color].m_data[x, y] = m_chipRun.GetReagentName(x, y, probeNames[color]);
                        if (ReagentType != null && ReagentType.m_data[color] != null)
                        {
                            ReagentType.m_data[color].m_data[x, y] = m_chipRun.GetReagentTypeName(x, y, probeNames[color]);
                        }
                    }

                    ChamberID.m_data[x, y] = m_chipRun.GetChamberID(x, y);
                    DIDBlockNumericIDs.m_data[x, y] = m_chipRun.GetDIDBlockNumericID(x, y);
                }
            }
            return eAnalysisERROR.AE_NONE;
        }

        public eAnalysisERROR SmoothCurves(ArrayList input, ref ArrayList output, ArrayList pars)
        {
            C2D2DDouble OriginalCurves = (C2D2DDouble)input[0];
            // Curves are indexed [cycle, colour], each entry being a per-chamber x, y grid.
            C2D2DDouble SmoothChannelCurves = (C2D2DDouble)output[0];

            int GaussianWindow = (int)pars[0];

            for (int colour = 1; colour < m_iNumColors; ++colour)
            {
                for (int chamber = 0; chamber < m_iNumShoots; ++chamber)
                {
                    C2DDouble OriginalCurve = OriginalCurves.m_data[chamber, colour];
                    // Missing output grids are allocated with the same dimensions as the matching
                    // input grid.
                    if (SmoothChannelCurves.m_data[chamber, colour] == null)
                    {
                        SmoothChannelCurves.m_data[chamber, colour] = new C2DDouble(OriginalCurve.Dim);
                        SmoothChannelCurves.m_data[chamber, colour].Init();
                    }
                }
            }

            // A half-window w needs 2w + 1 kernel weights.
            double[] coef = new double[(GaussianWindow << 1) + 1];

            // The native wrapper fills the weights, using the same half-window on both sides.
            m_chiprunWrapper.LocalPolynomialRegressionCoefficients(coef, GaussianWindow, GaussianWindow, 0, 2);

            // These buffers are reused for every chamber and fully overwritten each time.
            double[] OriginalCurve1D = new double[m_iNumShoots];
            double[] SmoothChannelCurve1D = new double[m_iNumShoots];

            for (int colour = 1; colour < m_iNumColors; ++colour)
            {
                for (int x = 0; x < m_iNumXWells; ++x)
                {
                    for (int y = 0; y < m_iNumYWells; ++y)
                    {
                        for (int cycle = 0; cycle < m_iNumShoots; ++cycle)
                        {
                            OriginalCurve1D[cycle] = OriginalCurves.m_data[cycle, colour].m_data[x, y];
                        }

                        for (int cycle = 0; cycle < m_iNumShoots; ++cycle)
                        {
                            // new pixel-value = Gaussian-Smooth-kernel {conv-by} original-value;
                            double sum = 0;
                            int cnt = 0;
                            SmoothChannelCurve1D[cycle] = 0;
                            // Indices past either end are clamped to the first or last sample, so
                            // the edges are padded with repeated values. Example: w = 2 at cycle 0
                            // reads samples 0, 0, 0, 1, 2. Dividing by the weight sum normalises
                            // the kernel.
                            for (int cycleIndex = cycle - GaussianWindow; cycleIndex <= cycle + GaussianWindow; ++cycleIndex)
                            {
                                if (cycleIndex <= 0)
                                    SmoothChannelCurve1D[cycle] += coef[cnt] * OriginalCurve1D[0];
                                else if (cycleIndex >= m_iNumShoots)
                                    SmoothChannelCurve1D[cycle] += coef[cnt] * OriginalCurve1D[m_iNumShoots - 1];
                                else
                                    SmoothChannelCurve1D[cycle] += coef[cnt] * OriginalCurve1D[cycleIndex];

                                sum += coef[cnt];
                                cnt++;
                            }
                            SmoothChannelCurve1D[cycle] /= sum;
                        }

                        for (int cycle = 0; cycle < m_iNumShoots; ++cycle)
                        {
                            SmoothChannelCurves.m_data[cycle, colour].m_data[x, y] = SmoothChannelCurve1D[cycle];
                        }
                    }
                }
            }

            return eAnalysisERROR.AE_NONE;
        }

        private bool GetCtTargetHitMarkingRange(string probeTypeName, string blockName, out double lowerBound, out double upperBound)
        {
            // Both bounds are 0 and the result is false unless a valid range with a valid maximum
            // is found.
            lowerBound = 0;
            upperBound = 0;
            bool rangeInfoFound = false;
            IParameterStore ips = m_chipRun as IParameterStore;
            if (ips != null && ips.Params != null)
            {
                var useSeparateParameters = ips.Params[BaseParameters.UseSeparateRippingParameters];
                var rippingParameters = ips.Params[BaseParameters.RippingRanges];

                if (useSeparateParameters != null && rippingParameters != null)
                {
                    // The parameter instance is keyed by probe type name, or by "probe::block"
                    // when UseSeparateRippingParameters is 1, giving each block its own range.
                    string instanceId = probeTypeName;
                    // use_separate_ripping_parameters == ripping_scope_blocks
                    if (useSeparateParameters.IntValue == 1)
                    {
                        instanceId = string.Format("{0}::{1}", probeTypeName, blockName);
                    }

                    // find the parameter in ripping_range collection
                    Parameter rippingRange = rippingParameters[instanceId];
                    if (rippingRange != null && rippingRange.ValueValid && rippingRange.MaxValueValid)
                    {
                        lowerBound = rippingRange.MinDoubleValue;
                        upperBound = rippingRange.MaxDoubleValue;
                        rangeInfoFound = true;
                    }
                }
            }
            return rangeInfoFound;
        }

        public eAnalysisERROR CtTargetHitMarking(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C1D2DDouble MyEndpointAnalysisResults = (C1D2DDouble)input[0];
            C1D2DByte ColorImages = (C1D2DByte)input[1];

            // Default bounds come from pars as consecutive pairs (lower, upper) per channel.
            // Math.Min clamps to the last pair when there are fewer pairs than channels. Example:
            // two pars and two channels let channel 2 read indices 0 and 1, the same as channel 1.
            double[] lowerBounds = new double[m_iNumColors - 1];
            double[] upperBounds = new double[m_iNumColors - 1];
            for (int i = 0; i < m_iNumColors - 1; ++i)
            {
                lowerBounds[i] = (double)pars[Math.Min(pars.Count - 2, 2 * i)];
                upperBounds[i] = (double)pars[Math.Min(pars.Count - 1, 2 * i + 1)];
            }

            C1D2DBool TargetHitMarking = (C1D2DBool)output[0];

            ArrayList dim = new ArrayList();
            dim.Add(m_iNumXWells);
            dim.Add(m_iNumYWells);

            var blockCount = m_chipRun.GetBlockCount();

            for (int color = 1; color < m_iNumColors; ++color)
            {
                if (TargetHitMarking.m_data[color] == null)
                {
                    TargetHitMarking.m_data[color] = new C2DBool(dim);
                    TargetHitMarking.m_data[color].Init();
                }

                for (int block = 0; block < blockCount; ++block)
                {
                    int minX = 0, minY = 0, maxX = 0, maxY = 0;
                    // Blocks are visited by numeric ID starting at 1 and converted to an index and
                    // a string ID. The string ID is used for the per-block range lookup.
                    var blockIndex = m_chipRun.GetDIDBlockIndexFromBlockNumericID(block + 1);
                    var blockNumericId = m_chipRun.GetDIDBlockNumericIDFromBlockIndex(blockIndex);
                    var blockId = m_chipRun.GetDIDBlockIDFromBlockNumbericID(blockNumericId);
                    double localLowerBound, localUpperBound;
                    // Colour c uses probe type c - 1, and falls back to the pars bounds when no
                    // range parameter is found.
                    if(!GetCtTargetHitMarkingRange(m_chipRun.probeTypeArray[color - 1].Name, blockId, out localLowerBound, out localUpperBound))
                    {
                        localLowerBound = lowerBounds[color - 1];
                        localUpperBound = upperBounds[color - 1];
                    }

                    m_chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(blockIndex, ref minX, ref minY, ref maxX, ref maxY);

                    // The bounding box is inclusive at both ends. Chambers outside every block box
                    // are not written here.
                    for (int x = minX; x <= maxX; ++x)
                    {
                        for (int y = minY; y <= maxY; ++y)
                        {
                            // A chamber is marked only when its value lies within the inclusive
                            // range and its image byte has the FillProper bit set.
                            if ((MyEndpointAnalysisResults.m_data[color].m_data[x, y] >= localLowerBound &&
                                MyEndpointAnalysisResults.m_data[color].m_data[x, y] <= localUpperBound) &&
                                ((ColorImages.m_data[color].m_data[x, y] & (byte)WellType.FillProper) != 0))
                            {
                                TargetHitMarking.m_data[color].m_data[x, y] = true;
                            }
                            else
                            {
                                TargetHitMarking.m_data[color].m_data[x, y] = false;
                            }
                        }
                    }
                }
            }

            return eAnalysisERROR.AE_NONE;
        }

        public eAnalysisERROR EndPointQualityScore(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2D2DBoxData RippingValues = (C2D2DBoxData)input[0];
            C1D2DDouble QualityScores = (C1D2DDouble)output[0];

            double vStdLowThre = 3;
            double vStdUpThre = 12;
            double bkStdLowThre = 4;
            double bkStdUpThre = 8;

            // Each threshold is overridden positionally only when pars is long enough to contain
            // it.
            if (pars.Count > 0)
                vStdLowThre = (double)pars[0];
            if (pars.Count > 1)
                vStdUpThre = (double)pars[1];
            if (pars.Count > 2)
                bkStdLowThre = (double)pars[2];
            if (pars.Count > 3)
                bkStdUpThre = (double)pars[3];

            ArrayList dim = new ArrayList();
            dim.Add(m_iNumXWells);
            dim.Add(m_iNumYWells);
            for (int color = 1; color < m_iNumColors; ++color)
            {
                if (QualityScores.m_data[color] == null)
                {
                    QualityScores.m_data[color] = new C2DDouble(dim);
                    QualityScores.m_data[color].Init();
                }
            }

            var blockCount = m_chipRun.GetBlockCount();
            // Unlike CtTargetHitMarking, blocks are visited directly by index from 0. Each chamber
            // is scored against its own block's bounding box.
            for (int block = 0; block < blockCount; ++block)
            {
                int minX = 0, minY = 0, maxX = 0, maxY = 0;
                m_chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(block, ref minX, ref minY, ref maxX, ref maxY);

                for (int x = minX; x <= maxX; ++x)
                {
                    for (int y = minY; y <= maxY; ++y)
                    {
                        SetPerChamberEndPointQualityScore(x, y, minX, maxX, minY, maxY, RippingValues, QualityScores, vStdLowThre, vStdUpThre, bkStdLowThre, bkStdUpThre);
                    }
                }
            }

            return eAnalysisERROR.AE_NONE;
        }

        private void SetPerChamberEndPointQualityScore(int x, int y, int x0, int x1, int y0, int y1,
                                                        C2D2DBoxData rippingValues, C1D2DDouble qualityScores,
                                                        double vStdLowThre, double vStdUpThre, double bkStdLowThre, double bkStdUpThre)
        {
            List<ChamberIndices> nearestTwentyFourChambersIndices = new List<ChamberIndices>();
            List<ChamberIndices> nearestBottomSixteenChambersIndices = new List<ChamberIndices>();

            // Fills the two neighbour lists for the chamber, bounded by its block box.
            GetNearestChambersIndices(x, y, x0, x1, y0, y1, nearestTwentyFourChambersIndices, nearestBottomSixteenChambersIndices);
            double nearestTwentyFourChambersNeighborhoodSTD = 0;
            double nearestTwentyFourChambersExpressionLevelMean = 0;
            double nearestSixteenChambersNeighborhoodSTD = 0;
            double nearestSixteenChambersExpressionLevelMean = 0;
            // The SI bounds start as NaN and keep that value unless the statistics step sets them.
            double chamberSILower = double.NaN;
            double chamberSIUpper = double.NaN;

            CalculateNearestChambersStatistics(x, y, nearestTwentyFourChambersIndices, nearestBottomSixteenChambersIndices, rippingValues,
                                                ref nearestTwentyFourChambersExpressionLevelMean, ref nearestTwentyFourChambersNeighborhoodSTD,
                                                ref nearestSixteenChambersExpressionLevelMean, ref nearestSixteenChambersNeighborhoodSTD,
                                                ref chamberSILower, ref chamberSIUpper);

            // A chamber within two positions of any box edge counts as near the border. Example:
            // with x0 = 0 and x1 = 9, x = 0, 1, 8 or 9 qualifies.
            int bd = 2;
            var isChamberNearBorder = x < x0 + bd || x > x1 - bd || y < y0 + bd || y > y1 - bd;

            // The expression level is read from entry [0, 0] of the ripping values only, so every
            // colour receives the same score.
            var currentChamberExpressionLevel = rippingValues.m_data[0,0].m_data[x, y].ave;
            var signalToNoiseScore = CalculateSignalToNoiseScore(currentChamberExpressionLevel, isChamberNearBorder,
                nearestSixteenChambersExpressionLevelMean, nearestSixteenChambersNeighborhoodSTD,
                chamberSILower, chamberSIUpper,
                bkStdLowThre, bkStdUpThre);

            var signalScore = CalculateSignalScore(currentChamberExpressionLevel, nearestTwentyFourChambersExpressionLevelMean, nearestTwentyFourChambersNeighborhoodSTD, vStdLowThre, vStdUpThre);

            // The lower of the two scores wins. Adding 0.5 before the integer cast rounds
            // non-negative values to two decimals: 0.8765 gives 88.15, then 88, then 0.88.
            var quality = Math.Min(signalToNoiseScore, signalScore);
            for (int color = 1; color < m_iNumColors; ++color)
            {
                qualityScores.m_data[color].m_data[x, y] = ((int)(100 * quality + 0.5)) / 100.0;
            }
        }
    }
}

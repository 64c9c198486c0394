/*
 * Turns one assay's chamber ratio data into cluster calls: NTC chambers are averaged, sample
 * points are shifted by that mean (or a global or database NTC center), k-means runs, and
 * per-chamber labels and confidences are written back. ClusteringPreProcessing must run first
 * because it builds the dataPoints and NTCData arrays that clustering and post-processing read.
 * The mixture-model path (SetBayesianSampleLevelOutputData) writes into the same
 * snpClusterModel.m_data[snp] entry. Each pass walks the same AssayChambersIterator with the same
 * IsGoodSample or IsGoodNTC filter, so array row i always maps to the i-th accepted chamber in
 * iterator order.
 */
using System;
using System.Drawing;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using System.Collections.Generic;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Writes per-chamber labels and confidences for one SNP from a fitted mixture model. Two
        /// counters move together: chamberInt2 counts every chamber, while goodChamberInt counts
        /// only chambers accepted by IsGoodSample. The mixture model's data points were built from
        /// those accepted chambers alone, so goodChamberInt is the row into the model.
        /// </summary>
        private void SetBayesianSampleLevelOutputData(MixtureModel mixtureModel, List<IMixtureComponent> mixtureComponents, int snp, int numPointsTotal, AssayChambersIterator assayChambersIterator, int numNTC, bool badChamberDataExists, C2DBool badChambers, C2DString sampleType, C2DInt snpManualCalls, AssayClusterInfo snpInfoInDatabase, C2DClusterModel snpClusterModel)
        {
            bool globalNTCNormalization = IsGlobalNTCNormalization();
            // With no NTC chamber on the chip and no global normalization, the points have no NTC
            // reference. Unless the database supplies an NTC cluster, the assay is left uncalled.
            if (numNTC == 0 && globalNTCNormalization == false)
            {
                if ((snpInfoInDatabase == null) ||
                    (snpInfoInDatabase.NTC == null) ||
                    (snpInfoInDatabase.NTC.numPoints == 0))
                {
                    // Fallback labelling: NTC chambers get label 3 with confidence 100, all others
                    // label 4 with confidence 0. Cluster centers and allele mapping are cleared.
                    int chamberInt = 0;
                    foreach (Point chamber in assayChambersIterator)
                    {
                        int x = chamber.X;
                        int y = chamber.Y;
                        if (sampleType.m_data[x, y] != eDNASampleType.NTC.ToString())
                        {
                            snpClusterModel.m_data[snp].m_pointLabels[chamberInt] = 4;
                            snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt] = 0;
                        }
                        else if (sampleType.m_data[x, y] == eDNASampleType.NTC.ToString())
                        {
                            snpClusterModel.m_data[snp].m_pointLabels[chamberInt] = 3;
                            snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt] = 100;
                        }
                        chamberInt++;
                    }
                    snpClusterModel.m_data[snp].m_clusteringConfidence = 0;
                    snpClusterModel.m_data[snp].m_numAutoClusters = 0;
                    snpClusterModel.m_data[snp].m_clusterCenter = null;
                    snpClusterModel.m_data[snp].m_clusterAlleleIdentification = null;
                    return;
                }
            }

            double maximumConfidenceValue = 0;
            // Counts only components that hold a meaningful share of the points, so a fit with one
            // real cluster takes the single-component branch below.
            int numberOfClusters = this.NumberOfEffectiveMixtureComponents(mixtureModel);
            int goodChamberInt = 0;
            
            int chamberInt2 = 0;
            foreach (Point chamber2 in assayChambersIterator)
            {
                int x2 = chamber2.X;
                int y2 = chamber2.Y;
                // Only accepted samples consume a mixture data point. The other branches label
                // chambers without advancing goodChamberInt.
                if (IsGoodSample(x2, y2, sampleType, snpManualCalls, badChamberDataExists, badChambers))
                {
                    // Computed before the NTC_OFFSET adjustment further down, which is applied to
                    // it only for chambers that get an allele.
                    double confidenceRadius = 0.02 * Clustering.radiusWeight;
                    IDataPoint datapoint = mixtureModel.GetDataPoint(goodChamberInt);
                    // ClusterIndex can be -1 here
                    int allele = -1;
                    // ClusterIndex is checked against 0..2 before indexing
                    // m_clusterAlleleIdentification. A negative or larger index leaves allele at
                    // -1, and the chamber falls to the label-4 branch.
                    if (null != datapoint && (datapoint.ClusterIndex>=0 && datapoint.ClusterIndex <= 2)) {
                        allele = snpClusterModel.m_data[snp].m_clusterAlleleIdentification[datapoint.ClusterIndex];
                    }
                    if (allele != -1)
                    {
                        snpClusterModel.m_data[snp].m_pointLabels[chamberInt2] = allele;
                        double confidenceValue = 0;
                        // With several effective components, confidence is the point's r_nk as a
                        // percentage. For example, r_nk 0.87 gives 87.
                        if (numberOfClusters > 1)
                        {
                            double normalizedProbability = datapoint.r_nk;
                            confidenceValue = normalizedProbability * 100;
                        }
                        else if (numberOfClusters == 1)
                        {
                            // a single student-t component will extend to infinity and thus the notion of how close a point is to a cluster
                            // is not relevant and suffers catastrophic roundoff
                            var studentMixtureComponent = mixtureComponents[datapoint.ClusterIndex] as IStudentMixtureComponent;

                            // The tail probability is remapped as p/(p+cutoff). For example, p =
                            // 0.00063 gives 0.5, so confidence is 50. p = 0.01 gives about 0.94,
                            // so confidence is 94. The clamp keeps the result in 0..1.
                            double probabilityComplement = 1 - studentMixtureComponent.CumulativeDistributionFunction(datapoint.Coordinates);
                            double studentCutoff = 0.00063; // student t distribution: the probability the disk of radius 1.5 about 3 sigma where sigma estimate is the expected value
                            probabilityComplement = probabilityComplement / (probabilityComplement + studentCutoff);
                            probabilityComplement = Math.Max(0, Math.Min(1, probabilityComplement));
                            confidenceValue = probabilityComplement * 100;
                        }
                        // Distance of the point from (NTC_OFFSET, NTC_OFFSET) in the model's
                        // coordinate space.
                        double dataPointX = datapoint.Coordinates[0,0] - NTC_OFFSET;
                        double dataPointY = datapoint.Coordinates[1,0] - NTC_OFFSET;
                        double distPointToMixtureMean = Math.Sqrt(dataPointX * dataPointX + dataPointY * dataPointY);
                        confidenceRadius = confidenceRadius - NTC_OFFSET;
                       
                        snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt2] = confidenceValue;
                        // Points inside the radius keep their allele label but have their
                        // confidence overwritten with zero.
                        if (distPointToMixtureMean <= confidenceRadius)
                        {
                            snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt2] = 0;
                        }
                    }
                    else
                    {
                        snpClusterModel.m_data[snp].m_pointLabels[chamberInt2] = 4;
                        snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt2] = 0;
                    }
                    goodChamberInt++;
                }
                else if (snpManualCalls.m_data[x2, y2] == 5)
                {
                    snpClusterModel.m_data[snp].m_pointLabels[chamberInt2] = 5;
                    snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt2] = 0;
                }
                else if (sampleType.m_data[x2, y2] == eDNASampleType.NTC.ToString())
                {
                    snpClusterModel.m_data[snp].m_pointLabels[chamberInt2] = 3;
                    snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt2] = 100;
                }
                else
                {
                    snpClusterModel.m_data[snp].m_pointLabels[chamberInt2] = 5;
                    snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt2] = 0;
                }
                // Despite the name, this is a running sum of every chamber's confidence, NTC
                // chambers included.
                maximumConfidenceValue += snpClusterModel.m_data[snp].m_autoCallConfidence[chamberInt2];
                chamberInt2++;
            }
            
            // The average is taken over all chambers. For example, confidences 100, 80, 0 and 20
            // over 4 chambers give 50.
            snpClusterModel.m_data[snp].m_clusteringConfidence = maximumConfidenceValue / numPointsTotal;
            // Records the number of components in the list, not the effective count used above.
            snpClusterModel.m_data[snp].m_numAutoClusters = mixtureComponents.Count;
        }

        /// <summary>
        /// A component counts as effective when its mixing coefficient times the number of data
        /// points exceeds 0.9, meaning it is expected to own roughly one point. With 100 points, a
        /// coefficient of 0.008 gives 0.8 and is not counted, while 0.01 gives 1.0 and is.
        /// </summary>
        private int NumberOfEffectiveMixtureComponents(MixtureModel mixtureModel)
        {
            int numMixCoeffs = mixtureModel.MixingCoefficients.RowDimension;
            double numDataPoints = mixtureModel.DataPoints.Count;
            int count = 0;
            int idx;
            for (idx = 0; idx < numMixCoeffs; ++idx)
                if (mixtureModel.MixingCoefficients[idx, 0] * numDataPoints > 0.9)
                    count++;
            return count;
        }

        /// <summary>
        /// useAssayDatabase is left unchanged when the chip run's application data is not
        /// GenoTypeAppData. Otherwise it becomes true only when classifiers exist and have
        /// UseDatabase set. assayClassifiers is null in the first case.
        /// </summary>
        void GetAssayDatabaseAndUsage(ref bool useAssayDatabase, out AssayClassifiers assayClassifiers)
        {
            assayClassifiers = null;
            if (m_chipRun.ApplicationData is GenoTypeAppData chipRunAppData)
            {
                assayClassifiers = chipRunAppData.ChipRunAssayClassifiers;
                useAssayDatabase = (assayClassifiers != null) && (assayClassifiers.UseDatabase);
            }
        }

        /// <summary>
        /// Calls the delegate for each assay in inlet order, passing a zero-based inlet index. The
        /// index advances whether the delegate returns true or false.
        /// </summary>
        void ForEachAssay(AssayDelegate assayDelegate)
        {
            ChipIteratorOrdering originalOrdering = ChipAssaysIterator.Ordering;
            // Inlet ordering is set for the loop and restored afterwards. An exception from the
            // delegate skips the restore and leaves InletOrder in place.
            ChipAssaysIterator.Ordering = ChipIteratorOrdering.InletOrder;
            int assayInletInt = 0;
            foreach (AssayChambersIterator assayChamberIterator in ChipAssaysIterator)
            {
                if (assayDelegate(assayInletInt, assayChamberIterator))
                {
                    ++assayInletInt;
                    continue;
                }
                ++assayInletInt;
            }
            ChipAssaysIterator.Ordering = originalOrdering;
        }

        /// <summary>
        /// Same pattern as ForEachAssay, applied to sample chamber groups. The shared
        /// ChipSamplesIterator's ordering is restored only after the loop finishes normally.
        /// </summary>
        void ForEachSample(SampleDelegate sampleDelegate)
        {
            ChipSamplesIterator samplesIterator = this.ChipSamplesIterator;
            ChipIteratorOrdering originalOrdering = samplesIterator.Ordering;
            samplesIterator.Ordering = ChipIteratorOrdering.InletOrder;
            int sampleInletInt = 0;
            foreach (SampleChambersIterator chamberIterator in samplesIterator)
            {
                if (sampleDelegate(sampleInletInt, chamberIterator))
                {
                    ++sampleInletInt;
                    continue;
                }
                ++sampleInletInt;
            }
            samplesIterator.Ordering = originalOrdering;
        }

        /// <summary>
        /// Runs the preprocessing steps in a fixed order. The NTC mean comes first because the
        /// centered NTCs and the shifted sample points both depend on it. Invalid chambers are then
        /// discounted so the sample count can size dataPoints. Returns false, with the assay
        /// already filled with default labels, when no usable sample remains.
        /// </summary>
        bool ClusteringPreProcessing(int snp, AssayChambersIterator assayChambersIterator, int numPointsTotal, C1D2DDouble snpRatioData, C2DString sampleType, C2DInt snpManualCalls, C2DClusterModel snpClusterModel, bool badChamberDataExists, C2DBool badChambers, AssayClusterInfo snpInfoInDatabase, ref double[][] dataPoints, ref int numNTC, ref double[][] NTCData, bool useAssayDatabase, AssayClassifiers assayClassifiers)
        {
            double meanNTC_X = 0;
            double meanNTC_Y = 0;
            int numPointsMinusNTC = 0;
            bool useGlobalNTCNormalization = IsGlobalNTCNormalization();

            // The mean and counters start at zero here because CalculateMeanOfNTCs adds to them
            // rather than assigning.
            CalculateMeanOfNTCs(assayChambersIterator, numPointsTotal, snpRatioData, sampleType, snpManualCalls, badChamberDataExists, badChambers, ref numNTC, ref numPointsMinusNTC, ref meanNTC_X, ref meanNTC_Y);
            NTCData = CollectNTCsCenteredOnMean(assayChambersIterator, snpRatioData, sampleType, snpManualCalls, badChamberDataExists, badChambers, numNTC, meanNTC_X, meanNTC_Y);
            ExcludeInvalidPoints(assayChambersIterator, snpRatioData, sampleType, snpManualCalls, badChamberDataExists, badChambers, ref numPointsMinusNTC);

            // numPointsMinusNTC now counts chambers that are neither good NTCs nor excluded. It
            // must match what IsGoodSample accepts, because it sizes the dataPoints array filled
            // next.
            if (numPointsMinusNTC < 1)
            {
                SetEmptyAssay(snp, assayChambersIterator, numPointsTotal, sampleType, snpClusterModel);
                return false;
            }
            dataPoints = MeanOfNTCSubtraction(assayChambersIterator, snp, snpRatioData, sampleType, snpManualCalls, badChamberDataExists, badChambers, numPointsMinusNTC, meanNTC_X, meanNTC_Y, useGlobalNTCNormalization);
            // number of clusters and mean centers may be overriden by database         
            snpInfoInDatabase = OptionalUseOfDatabaseNTC(assayChambersIterator, snpRatioData, sampleType, snpManualCalls, badChamberDataExists, badChambers, dataPoints, snp, numNTC, useAssayDatabase, assayClassifiers);
            return true;
        }

        /// <summary>
        /// Sums the ratio channels 1 and 2 over good NTC chambers and divides by their count. For
        /// example, 10 chambers with two good NTCs at X = 0.1 and 0.3 give numNTC 2, meanNTC_X 0.2
        /// and numPointsMinusNTC 8. With no NTC, the means stay zero.
        /// </summary>
        void CalculateMeanOfNTCs(AssayChambersIterator assayChambersIterator, int numPointsTotal, C1D2DDouble snpRatioData, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers, ref int numNTC, ref int numPointsMinusNTC, ref double meanNTC_X, ref double meanNTC_Y)
        {
            numPointsMinusNTC = numPointsTotal;
            foreach (Point chamber in assayChambersIterator)
            {
                int x = chamber.X;
                int y = chamber.Y;
                if (IsGoodNTC(x, y, sampleType, snpManualCalls, badChamberDataExists, badChambers))
                {
                    meanNTC_X += snpRatioData.m_data[1].m_data[x, y];
                    meanNTC_Y += snpRatioData.m_data[2].m_data[x, y];
                    --numPointsMinusNTC;
                }
            }
            numNTC = numPointsTotal - numPointsMinusNTC;
            if (numNTC > 0)
            {
                meanNTC_X /= numNTC;
                meanNTC_Y /= numNTC;
            }
        }
        /// <summary>
        /// Returns null when numNTC is zero. Otherwise it returns one two-element row per good NTC,
        /// in iterator order, each minus the NTC mean. The array is sized from numNTC, so IsGoodNTC
        /// must select the same chambers as in CalculateMeanOfNTCs.
        /// </summary>
        double[][] CollectNTCsCenteredOnMean(AssayChambersIterator assayChambersIterator, C1D2DDouble snpRatioData, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers, int numNTC, double meanNTC_X, double meanNTC_Y)
        {
            double[][] NTCData = null;
            if (numNTC > 0)
            {
                NTCData = new double[numNTC][];
                int numNTCReal = 0;
                foreach (Point chamber in assayChambersIterator)
                {
                    int x = chamber.X;
                    int y = chamber.Y;
                    if (IsGoodNTC(x, y, sampleType, snpManualCalls, badChamberDataExists, badChambers))
                    {
                        NTCData[numNTCReal] = new double[2];
                        NTCData[numNTCReal][0] = snpRatioData.m_data[1].m_data[x, y] - meanNTC_X;
                        NTCData[numNTCReal][1] = snpRatioData.m_data[2].m_data[x, y] - meanNTC_Y;
                        ++numNTCReal;
                    }
                }
            }
            return NTCData;
        }

        /// <summary>
        /// Lowers the count once for each chamber with manual call 5, an invalid sample name, or a
        /// bad-chamber flag (the flag is only checked when bad-chamber data exists).
        /// </summary>
        void ExcludeInvalidPoints(AssayChambersIterator assayChambersIterator, C1D2DDouble snpRatioData, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers, ref int numPointsMinusNTC)
        {
            foreach (Point chamber in assayChambersIterator)
            {
                int x = chamber.X;
                int y = chamber.Y;
                bool sampleNameIsInvalid = SampleNameAnnotatedAsInvalid(x, y);
                if ((snpManualCalls.m_data[x, y] == 5) || (sampleNameIsInvalid) || ((badChamberDataExists) && (badChambers.m_data[x, y] == true)))
                    --numPointsMinusNTC;
            }
        }

        /// <summary>
        /// Replaces the SNP's cluster entry with a fresh one sized to every chamber. NTC chambers
        /// get label 3 with confidence 100 and all others label 4 with confidence 0. Cluster and
        /// auto-cluster confidence are set to zero.
        /// </summary>
        void SetEmptyAssay(int snp, AssayChambersIterator assayChambersIterator, int numPointsTotal, C2DString sampleType, C2DClusterModel snpClusterModel)
        {
            snpClusterModel.m_data[snp] = new ClustersInSingleSNP();
            snpClusterModel.m_data[snp].m_pointLabels = new int[numPointsTotal];
            snpClusterModel.m_data[snp].m_autoCallConfidence = new double[numPointsTotal];
            int numPoints = 0;
            foreach (Point chamber in assayChambersIterator)
            {
                int x = chamber.X;
                int y = chamber.Y;
                if (sampleType.m_data[x, y] == eDNASampleType.NTC.ToString())
                {
                    snpClusterModel.m_data[snp].m_pointLabels[numPoints] = 3;
                    snpClusterModel.m_data[snp].m_autoCallConfidence[numPoints] = 100;
                }
                else
                {
                    snpClusterModel.m_data[snp].m_pointLabels[numPoints] = 4;
                    snpClusterModel.m_data[snp].m_autoCallConfidence[numPoints] = 0;
                }
                ++numPoints;
            }
            snpClusterModel.m_data[snp].m_clusteringConfidence = 0;
            snpClusterModel.m_data[snp].m_numAutoClusters = 0;
        }

        /// <summary>
        /// Builds one two-element row per chamber accepted by IsGoodSample: ratio channels 1 and 2
        /// minus the chosen NTC center. If more chambers pass than numPointsMinusNTC allows,
        /// indexing fails. If fewer pass, trailing rows stay null.
        /// </summary>
        double[][] MeanOfNTCSubtraction(AssayChambersIterator assayChambersIterator, int snp, C1D2DDouble snpRatioData, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers, int numPointsMinusNTC, double meanNTC_X, double meanNTC_Y, bool globalNTCNormalization)
        {
            if (globalNTCNormalization)
            {
                // create local variables to transfer out-of-bounds values properly to inner method
                double NTC_X = NTC_OFFSET;
                // Both ref values start at NTC_OFFSET, so whatever GetNTCForNormalization leaves
                // in them replaces the local NTC mean.
                double NTC_Y = NTC_OFFSET;
                bool isCartesian = true;
                GetNTCForNormalization(snp, ref NTC_X, ref NTC_Y, isCartesian);
                meanNTC_X = NTC_X;
                meanNTC_Y = NTC_Y;
            }

            double[][] dataPoints = new double[numPointsMinusNTC][];
            int numValidPtsMinusNTC = 0;
            foreach (Point chamber in assayChambersIterator)
            {
                int x = chamber.X;
                int y = chamber.Y;
                if (IsGoodSample(x, y, sampleType, snpManualCalls, badChamberDataExists, badChambers))
                {
                    dataPoints[numValidPtsMinusNTC] = new double[2];
                    dataPoints[numValidPtsMinusNTC][0] = snpRatioData.m_data[1].m_data[x, y] - meanNTC_X;
                    dataPoints[numValidPtsMinusNTC][1] = snpRatioData.m_data[2].m_data[x, y] - meanNTC_Y;
                    ++numValidPtsMinusNTC;
                }
            }
            return dataPoints;
        }

        /// <summary>
        /// Applies only when the chip has no NTC and the database is in use. The classifier is
        /// looked up by the assay's inlet index. With no classifier, a null NTC, or an empty NTC
        /// cluster, dataPoints stay as they are.
        /// </summary>
        AssayClusterInfo OptionalUseOfDatabaseNTC(AssayChambersIterator assayChambersIterator, C1D2DDouble snpRatioData, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers, double[][] dataPoints, int snp, int numNTC, bool useAssayDatabase, AssayClassifiers assayClassifiers)
        {
            AssayClusterInfo snpInfoInDatabase = null;
            if ((numNTC == 0) && useAssayDatabase)
            {
                int inletInt = assayChambersIterator.AssayInletIndex;
                snpInfoInDatabase = assayClassifiers.GetClassifierByInletIndex(inletInt);
                if ((snpInfoInDatabase != null) && (snpInfoInDatabase.NTC != null) && (snpInfoInDatabase.NTC.numPoints > 0))
                {
                    // centroid NTC to mean NTC form the NTC-cluster-database, for this assay
                    double[] NTCcenter = snpInfoInDatabase.NTC.AlleleBasedCenter;
                    // Rows are rewritten in the same iterator order and with the same IsGoodSample
                    // filter that built dataPoints, so row i still belongs to the same chamber.
                    int sampleInt = 0;
                    foreach (Point chamber in assayChambersIterator)
                    {
                        int x = chamber.X;
                        int y = chamber.Y;
                        if (IsGoodSample(x, y, sampleType, snpManualCalls, badChamberDataExists, badChambers))
                        {
                            dataPoints[sampleInt][0] = snpRatioData.m_data[1].m_data[x, y] - NTCcenter[0];
                            dataPoints[sampleInt][1] = snpRatioData.m_data[2].m_data[x, y] - NTCcenter[1];
                            ++sampleInt;
                        }
                    }
                }
            }
            return snpInfoInDatabase;
        }

        /// <summary>
        /// Clustering runs on polar coordinates and may search for 1 to 3 clusters. numPointsAreFew
        /// is only ever switched to false here, when the point count exceeds the downsampling
        /// threshold, so its incoming value otherwise stands. K-means then runs on the full polar
        /// set or on the downsampled one.
        /// </summary>
        void ClusteringDataPoints(double[][] dataPoints, double[][] dataPointsPolar, ClusterInfo clusterObj, int minimumSizeForDownsamplingOfClusters, AssayClusterInfo snpInfoInDatabase, bool useAssayDatabase, bool useDataBaseToGuideKmeans, AssayClassifiers assayClassifiers, ref bool numPointsAreFew, out ClusterInfo downsampledClusterPolar, out SamplingCluster bigSmallClusters)
        {
            clusterObj.dataPoints = dataPointsPolar;
            clusterObj.numMinClusters = 1;
            clusterObj.numMaxClusters = 3;
            if (dataPoints.Length > minimumSizeForDownsamplingOfClusters)
            {
                numPointsAreFew = false;
            }
            SetOptimalNumberOfClusters(clusterObj, numPointsAreFew, out downsampledClusterPolar, out bigSmallClusters);

            // analyze main cluster of points via kmeans cluster algorithm
            kMeansClusteringAlgo clusterAlgo = new kMeansClusteringAlgo();

            if (numPointsAreFew == true)
                clusterAlgo.Cluster = clusterObj;
            else
                clusterAlgo.Cluster = downsampledClusterPolar;

            // Seeds must be set after the Cluster assignment above, since they are given to the
            // same algorithm object.
            SetClusterCenters(clusterAlgo, dataPoints, clusterObj, snpInfoInDatabase, useAssayDatabase, useDataBaseToGuideKmeans, assayClassifiers);

            int numberOfRuns = 50;
            bool printRunningTime = false;
            clusterAlgo.RunSeveralTimes(numberOfRuns, printRunningTime);
        }
        /// <summary>
        /// With few points, the angle-based estimate runs on the full polar data and its automatic
        /// count becomes the specified count. Otherwise the data are converted to Cartesian,
        /// downsampled by SamplingCluster, converted back to polar, and the estimate runs on the
        /// smaller set. Both out values stay null on the few-points path.
        /// </summary>
        void SetOptimalNumberOfClusters(ClusterInfo clusterObj, bool numPointsAreFew, out ClusterInfo downsampledClusterPolar, out SamplingCluster bigSmallClusters)
        {
            downsampledClusterPolar = null;
            bigSmallClusters = null;

            if (numPointsAreFew == true)
            {
                // use first guess of clusters, based on angle of assay data
                Clustering.FindNumberOfClustersAngleBased(ref clusterObj);
                clusterObj.numSpecifiedClusters = clusterObj.numAutoClusters;
            }
            else
            {
                bigSmallClusters = new SamplingCluster();
                bigSmallClusters.MegaCluster = clusterObj.ConvertToCartesian();
                bigSmallClusters.DownSample();

                downsampledClusterPolar = bigSmallClusters.SmallCluster.ConvertToPolar();
                Clustering.FindNumberOfClustersAngleBased(ref downsampledClusterPolar);
            }
        }
        /// <summary>
        /// Database seeds are used only when both flags are set, a database entry exists and at
        /// least one seed survives estimation. They are computed in the shifted Cartesian space and
        /// converted to polar to match the clustering data. In every other case the algorithm gets
        /// null and picks its own starting centers.
        /// </summary>
        void SetClusterCenters(kMeansClusteringAlgo clusterAlgo, double[][] dataPoints, ClusterInfo clusterObj, AssayClusterInfo snpInfoInDatabase, bool useAssayDatabase, bool useDataBaseToGuideKmeans, AssayClassifiers assayClassifiers)
        {
            if (useAssayDatabase && useDataBaseToGuideKmeans)
            {
                if (snpInfoInDatabase != null)
                {
                    int estNumClus;
                    double[][] estSeeds;
                    bool alignNTCs = assayClassifiers.AlignNTCs;
                    EstimateKmeansInitialSeedsAndClustersFromDatabase(snpInfoInDatabase, alignNTCs, dataPoints, out estNumClus, out estSeeds);

                    if (estNumClus > 0)
                    {
                        clusterObj.numSpecifiedClusters = estNumClus;
                        clusterObj.numAutoClusters = estNumClus;
                        clusterAlgo.SetClusterCenters(Clustering.ConvertToPolarCoordinates(estSeeds));
                    }
                    else
                    {
                        clusterAlgo.SetClusterCenters(null); // set no guesses
                    }
                }
                else
                {
                    clusterAlgo.SetClusterCenters(null); // set no guesses
                }
            }
            else
            {
                clusterAlgo.SetClusterCenters(null); // set no guesses
            }
        }

        /// <summary>
        /// Assigns each point to its nearest database center, using Mahalanobis distance when NTCs
        /// are aligned and Euclidean otherwise. Each non-empty group's centroid becomes a seed.
        /// Empty centers are dropped and the remaining seeds keep database order. For example, with
        /// 3 database centers and 5, 0 and 3 points assigned, estNumClus is 2 and the seeds are the
        /// centroids of groups 0 and 2.
        /// </summary>
        void EstimateKmeansInitialSeedsAndClustersFromDatabase(AssayClusterInfo snpInfoInDatabase, bool alignNTCs, double[][] dataPoints, out int estNumClus, out double[][] estSeeds)
        {
            estNumClus = 0;
            estSeeds = null;
            double[][] dbSeeds = snpInfoInDatabase.ClusterCenters;
            int dbNumClus = snpInfoInDatabase.NumberOfClusters;
            int numPoints = dataPoints.GetLength(0);
            int[] initialLabels = new int[numPoints];
            int[] populations = new int[dbNumClus];
            int j;
            for (j = 0; j < dbNumClus; j++)
                populations[j] = 0;

            for (int i = 0; i < numPoints; i++)
            {
                // 1e49 acts as the starting best distance. A point keeps label -1, and is left out
                // of every population, when there are no database centers or no distance falls
                // below it.
                double bestMeasure = 1e49;
                int bestLabel = -1;
                int k;
                for (k = 0; k < dbNumClus; k++)
                {
                    double measure = alignNTCs ?
                        Clustering.MahalanobisDistance(dataPoints[i], dbSeeds[k], null) :
                        Clustering.EuclideanDistance(dataPoints[i], dbSeeds[k], null);
                    if (measure < bestMeasure)
                    {
                        bestMeasure = measure;
                        bestLabel = k;
                    }
                }

                initialLabels[i] = bestLabel;
                if (bestLabel != -1)
                    populations[bestLabel]++;
            }
            for (int k = 0; k < dbNumClus; k++)
            {
                if (populations[k] > 0)
                    estNumClus++;
            }
            // When no center attracted any point, estSeeds stays null and estNumClus zero, which
            // SetClusterCenters treats as no seeds.
            if (estNumClus == 0)
                return; // cannot cluster without any seeds!
            estSeeds = new double[estNumClus][];
            int estSeedCounter = 0;
            for (int k = 0; k < dbNumClus; k++)
            {
                if (populations[k] != 0)
                {
                    // calculate actual centroid for this subset of data points
                    double x = 0;
                    double y = 0;
                    for (int i = 0; i < numPoints; i++)
                    {
                        if (initialLabels[i] == k)
                        {
                            x += dataPoints[i][0];
                            y += dataPoints[i][1];
                        }
                    }
                    estSeeds[estSeedCounter] = new double[2];
                    estSeeds[estSeedCounter][0] = x / populations[k];
                    estSeeds[estSeedCounter][1] = y / populations[k];
                    ++estSeedCounter;
                }
            }
        }

        /// <summary>
        /// When downsampling was used, labels are first expanded back to every point. Confidences
        /// are then computed on a Cartesian copy and the output arrays written. badData stays false
        /// when there are no NTCs, since the bad-NTC check needs NTCData.
        /// </summary>
        void ClusteringPostProcessing(AssayChambersIterator assayChamberIterator, int snp, int numPointsTotal, int numNTC, double[][] dataPointsPolar, C2DString sampleType, C2DInt snpManualCalls, C2DClusterModel snpClusterModel, bool badChamberDataExists, C2DBool badChambers, AssayClusterInfo snpInfoInDatabase, ClusterInfo clusterObj, ref bool numPointsAreFew, ClusterInfo downsampledClusterPolar, SamplingCluster bigSmallClusters, double[][] NTCData)
        {
            if (numPointsAreFew == false) // then there was an oversampled number of data points in the chip-run
            {
                UpSampling(ref clusterObj, downsampledClusterPolar, bigSmallClusters);
            }

            bool badData = false;
            ClusterInfo clusterObjCart = clusterObj.ConvertToCartesian();

            CalculateDataConfidenceAndClusterConfidence(numNTC, NTCData, ref badData, clusterObjCart, clusterObj);
            SetClusteringOutputData(assayChamberIterator, snp, numPointsTotal, numNTC, dataPointsPolar, badData, sampleType, snpManualCalls, badChamberDataExists, badChambers, snpInfoInDatabase, clusterObj, snpClusterModel);
        }

        /// <summary>
        /// Hands the downsampled k-means labels, specified count and Cartesian centers to the
        /// SamplingCluster, expands them to the full point set, and converts that set back to
        /// polar. Both cluster counts are then copied from the downsampled result onto the new
        /// clusterObj, which replaces the caller's reference.
        /// </summary>
        void UpSampling(ref ClusterInfo clusterObj, ClusterInfo downsampledClusterPolar, SamplingCluster bigSmallClusters)
        {
            bigSmallClusters.SmallCluster.pointLabels = downsampledClusterPolar.pointLabels;
            bigSmallClusters.SmallCluster.SpecifiedNumberOfClusters = downsampledClusterPolar.numSpecifiedClusters;
            bigSmallClusters.SmallCluster.clusterCenters = downsampledClusterPolar.ConvertToCartesian().clusterCenters;
            bigSmallClusters.UpSample();
            clusterObj = bigSmallClusters.MegaCluster.ConvertToPolar();
            clusterObj.SpecifiedNumberOfClusters = downsampledClusterPolar.numSpecifiedClusters;
            clusterObj.numAutoClusters = downsampledClusterPolar.numAutoClusters;
        }

        /// <summary>
        /// Cluster and per-point confidences are computed on the Cartesian copy and copied into the
        /// polar object. The Array.Copy needs clusterObj.callConfidence to exist already, with at
        /// least as many entries as the Cartesian result.
        /// </summary>
        void CalculateDataConfidenceAndClusterConfidence(int numNTC, double[][] NTCData, ref bool badData, ClusterInfo clusterObjCart, ClusterInfo clusterObj)
        {
            Clustering.ComputeClusteringConfidence(clusterObjCart);
            clusterObj.clusterConfidence = clusterObjCart.clusterConfidence;
            Clustering.ComputeAutoCallConfidence(clusterObjCart);
            if (numNTC > 0)
            {
                bool globalNTCNormalization = IsGlobalNTCNormalization();
                badData = Clustering.DetectBadDataOrBadNTC(clusterObjCart, NTCData, globalNTCNormalization);
            }
            if (clusterObjCart.callConfidence != null)
            {
                Array.Copy(clusterObjCart.callConfidence, clusterObj.callConfidence, clusterObjCart.callConfidence.Length);
            }
        }
    }
}

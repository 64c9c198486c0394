/*
 * Prepares genotyping data and clusters it one assay at a time. A staged copy step passes the
 * per-colour SNP ratio grids through without rescaling. The clustering step either runs the
 * k-means pipeline (polar conversion, clustering, post-processing) or fits a Bayesian mixture
 * model, then writes each assay's clusters and labels into the output cluster model. The Bayesian
 * path shares state through instance fields: SetAssayDataPoints fills dataPoints,
 * RunBayesianClusteringAlgorithm builds genotypingClusteringAlgorithm from it, and
 * SetBayesianResultsToClusterDataModel reads that algorithm's mixture model. These three calls
 * must therefore run in that order for each assay. Progress messages estimate the remaining time
 * from startTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using ModuleManagement;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.Common;

using Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;

using StatisticalDistributionOptions = Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms.StatisticalDistributionOptions;
using GeneralMatrix = DotNetMatrix.GeneralMatrix;
using Pelmemex.VelnoRia.AnalysisEngine.Framework;
using AnalysisDataType = Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        #region Staged Amplification SNPRatio calculation

        /// <summary>
        /// Copies every colour's X by Y ratio grid from input[0] into output[0] unchanged. When the
        /// assay database is in use, it also records each assay's normalization as scale 1 and
        /// translation 0 together with the dose meter readings. It returns 0 in every case.
        /// </summary>
        private eAnalysisERROR SNPRatioNoNormalization(ArrayList input, ref ArrayList output)
        {
            C1D2DDouble fT = (C1D2DDouble)input[0];
            C1D2DDouble f = (C1D2DDouble)output[0];

            // Grid dimensions in X then Y order, used only to allocate output grids that do not
            // exist yet.
            ArrayList nchambers = new ArrayList();
            nchambers.Add(m_iNumXWells);
            nchambers.Add(m_iNumYWells);

            for (int i = 0; i < m_iNumColors; i++)
            {
                // Copy into the result.
                if (f.m_data[i] == null)
                {
                    // A grid is allocated only when the slot is empty; an existing grid is reused,
                    // and the loop below overwrites every cell of it.
                    f.m_data[i] = new C2DDouble(nchambers);
                    f.m_data[i].Init();
                }
                //copy the original data into empty data structure created above
                for (int j = 0; j < m_iNumXWells; j++)
                {
                    for (int k = 0; k < m_iNumYWells; k++)
                    {
                        f.m_data[i].m_data[j, k] = fT.m_data[i].m_data[j, k];
                    }
                }
           }

            bool useAssayDatabase = false;
            AssayClassifiers assayClassifiers;
            GetAssayDatabaseAndUsage(ref useAssayDatabase, out assayClassifiers);

            // These defaults of 1.0 stay in place unless the database is in use, because the
            // readings are fetched only in that case.
            double dDoseMeterReference = 1.0;
            double dDoseMeterReporterA1 = 1.0;
            double dDoseMeterReporterA2 = 1.0;

            if (useAssayDatabase)
            {
                GetDoseMeterReadings(ref dDoseMeterReference, ref dDoseMeterReporterA1, ref dDoseMeterReporterA2);
            }

            // Each assay gets a fresh NormalizationInfo keyed by its inlet index rather than
            // snpIndex. The lambda returns true for every assay, so no assay is skipped.
            ForEachAssay((int snpIndex, AssayChambersIterator assayChambersIterator) => {
                if (useAssayDatabase)
                {
                    NormalizationInfo normalizationInfo = new NormalizationInfo();
                    normalizationInfo.scaleA1 = 1.0;
                    normalizationInfo.scaleA2 = 1.0;
                    normalizationInfo.transA1 = 0.0;
                    normalizationInfo.transA2 = 0.0;
                    normalizationInfo.dosemeterRef = dDoseMeterReference;
                    normalizationInfo.dosemeterA1 = dDoseMeterReporterA1;
                    normalizationInfo.dosemeterA2 = dDoseMeterReporterA2;
                    int assayIndex = assayChambersIterator.AssayInletIndex;
                    assayClassifiers.UpdateNormalizationOfOneAssay(normalizationInfo, assayIndex);
                }
                return true;
            });

            return 0;
        }
        #endregion

        #region Clustering Functions based on kMeans

        

        /* K Means algorithm works in these steps:
            *          1. Initialize Data - This function first calculates the data points in polar coordinates and calculates their radii.  
            *                Outlier points are not included.  Single cluster is formed with all the data points in it.  
            *          2. Refine Clusters - Two clusters are created and data points are assigned to these based on the angle between the two allele cluster centers. This is done iteratively until the procedure converges.
            *              CreateClusterInfo - Creates AlleleID Cluster information for two new AlleleID Clusters that are split from parent Cluster
            *          3. CombineClusterWhereverNeeded - The clusters are merged using certain rules. This is also done iteratively.
            *              Reinitialize - Reinitializes the cluster after it is combined.
            *          4. CalculateCentersAndRadius - Model's center is calculated as well as estimated error.  Radii histogram is calculated to analyze the skew in the distribution.
         */


        public eAnalysisERROR kMeansClustering(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // Input layout: [0] is the ratio data, [1] the manual calls, [2] the sample types and
            // an optional [3] the bad-chamber mask. output[0] receives one cluster model entry per
            // assay.
            C1D2DDouble snpRatioData = (C1D2DDouble)input[0];
            C2DInt snpManualCalls = (C2DInt)input[1];
            C2DString sampleType = (C2DString)input[2];
            C2DClusterModel snpClusterModel = (C2DClusterModel)output[0];

            // The output model is resized so that it has one slot for each assay on the chip
            // before any assay is written by index.
            if (ChipAssaysIterator.NumberOfAssays != (int)snpClusterModel.Dim[0])
            {
                ModifyOutputC2DClusterModelDimension(snpClusterModel, ChipAssaysIterator.NumberOfAssays);
            }

            bool badChamberDataExists = false;
            C2DBool badChambers = null;
            // The bad-chamber mask is optional and is used only when a fourth input is supplied.
            // Otherwise badChambers stays null and the flag stays false.
            if (input.Count >= 4)
            {
                badChamberDataExists = true;
                badChambers = (C2DBool)input[3];
            }

            bool useDataBaseToGuideKmeans = false;
            // Minimum number of points for clusters that underwent downsampling before
            // running K-Means.  Larger cluster sizes give better centers, but increase
            // the time cost of the algorithm. 
            int minimumSizeForDownsamplingOfClusters = 256;
            // pars[0] is not read here. pars[1] equal to 1 turns on database-guided k-means, and
            // pars[2], if present, overrides the downsampling minimum of 256.
            if (pars.Count >= 2)
            {
                int parameterizedGuideKmeansFromDB = (int)pars[1];
                if (parameterizedGuideKmeansFromDB == 1)
                {
                    useDataBaseToGuideKmeans = true;
                }
                if (pars.Count >= 3)
                {
                    minimumSizeForDownsamplingOfClusters = (int)pars[2];
                }
            }

            bool useAssayDatabase = false;
            AssayClassifiers assayClassifiers;
            GetAssayDatabaseAndUsage(ref useAssayDatabase, out assayClassifiers);

            int numberOfAssays = ChipAssaysIterator.NumberOfAssays;
            // Holds one point array per assay. Entries for assays rejected by preprocessing are
            // never assigned and stay null.
            dataPointsAllAssays = new double[numberOfAssays][][];

            // These totals are the denominators of the Bayesian progress percentage. They are
            // returned as doubles so that the division is fractional.
            double totalNumberOfDirtyAssays = GetTotalNumberOfDirtyAssays();
            double totalNumberOfDirtyAssaysWithAssayInfo = 0.0;
            if (useAssayDatabase)
            {
                totalNumberOfDirtyAssaysWithAssayInfo = GetTotalNumberOfDirtyAssaysWithAssayInfo(assayClassifiers);
            }

            int dirtyAssaysCount = 0;

            GenotypingClusteringMethod genotypingClusteringMethod = GetClusteringMethod();
            // Only the Bayesian path reports a time estimate, so startTime is stamped only when
            // that path will run.
            if (genotypingClusteringMethod != GenotypingClusteringMethod.K_Means)
            {
                startTime = DateTime.Now;
            }

            // Runs once per assay. The lambda returns false when an assay is skipped and true once
            // it has been clustered or recorded as empty. snpInfoInDatabase is passed by value, so
            // it is still null in every later call for this assay.
            ForEachAssay((int snp, AssayChambersIterator assayChambersIterator) => {
                int numPointsTotal = assayChambersIterator.ChamberLocations.Count;
                double[][] dataPointsArray = null;
                int numNTC = 0;
                double[][] ntcOffsetVectors = null;
                AssayClusterInfo snpInfoInDatabase = null;

                // To prevent unnecessary close attention to assays that will not be analyzed
                // we will do minimal preprocessing until the assay has been approved for clustering.

                if (!ClusteringPreProcessing(snp, assayChambersIterator, numPointsTotal, snpRatioData, sampleType,
                    snpManualCalls, snpClusterModel, badChamberDataExists, badChambers, snpInfoInDatabase,
                    ref dataPointsArray, ref numNTC, ref ntcOffsetVectors, useAssayDatabase, assayClassifiers))
                {
                    // An assay that fails preprocessing is not clustered, and its
                    // dataPointsAllAssays slot is left null.
                    return false;
                }

                // We got valid data.  Save it away so it can be retrieved by a special class that
                // accumulates per snp cluster ratios averaged from the result rix files.. 
                dataPointsAllAssays[snp] = dataPointsArray;

                // The k-means path converts the points to polar form, clusters them, and then
                // post-processes the result into snpClusterModel. The converged flag is passed
                // between the clustering and post-processing calls.
                if (genotypingClusteringMethod == GenotypingClusteringMethod.K_Means)
                {
                    // Convert the array to Polar coordinates.				
                    double[][] vectorSet = Clustering.ConvertToPolarCoordinates(dataPointsArray);

                    bool converged = true;
                    ClusterInfo finalCluster;
                    SamplingCluster downSampleCluster;
                    ClusterInfo clusterInfo = new ClusterInfo();

                    ClusteringDataPoints(dataPointsArray, vectorSet, clusterInfo, minimumSizeForDownsamplingOfClusters,
                        snpInfoInDatabase, useAssayDatabase, useDataBaseToGuideKmeans, assayClassifiers,
                        ref converged, out finalCluster, out downSampleCluster);

                    ClusteringPostProcessing(assayChambersIterator, snp, numPointsTotal, numNTC, vectorSet, sampleType,
                        snpManualCalls, snpClusterModel, badChamberDataExists, badChambers, snpInfoInDatabase, clusterInfo,
                        ref converged, finalCluster, downSampleCluster, ntcOffsetVectors);
                }
                else
                {
                    // The Bayesian path reshapes the data to match the k-means input, and then
                    // fits a mixture model to the assay's two-channel points.
                    AdaptToKMeansCompatitableInput(snp, assayChambersIterator, sampleType, snpManualCalls,
                        badChamberDataExists, badChambers, dataPointsArray);

                    // This must come before RunBayesianClusteringAlgorithm, which builds its
                    // algorithm from the dataPoints field filled here.
                    SetAssayDataPoints(snp, dataPointsArray);
                    // Progress is reported before the dirty check, with the count of dirty assays
                    // clustered so far. For example, with 10 dirty assays and a count of 3, the
                    // message reads 4 out of 10 at 40%.
                    ReportBayesianProgress(dirtyAssaysCount, totalNumberOfDirtyAssays, useAssayDatabase,
                        totalNumberOfDirtyAssaysWithAssayInfo);

                    // Assays that are not dirty stop here after their points are loaded.
                    // dirtyAssaysCount is not incremented for them.
                    if (!IsAssayDirty(assayChambersIterator))
                    {
                        return false;
                    }

                    dirtyAssaysCount++;

                    // False selects the T-correlation distribution for the diploid clusters (see
                    // SetStatisticalDistributionOptions).
                    bool useGaussian = false;
                    bool success = false;

                    // Any exception from fitting is caught and counted as a failure, so one assay
                    // cannot stop the loop. The assay is then recorded as empty.
                    try {
                        success = RunBayesianClusteringAlgorithm(useGaussian);
                    } catch(Exception e) {
                        Console.WriteLine(e.Message);
                        success = false;
                    }

                    if (!success)
                    {
                        SetEmptyAssay(snp, assayChambersIterator, numPointsTotal, sampleType, snpClusterModel);
                    } else {
                        // Reads the mixture model from the genotypingClusteringAlgorithm field set
                        // by the run just above.
                        SetBayesianResultsToClusterDataModel(snp,
                            numPointsTotal,
                            assayChambersIterator,
                            numNTC,
                            badChamberDataExists,
                            badChambers,
                            sampleType,
                            snpManualCalls,
                            snpInfoInDatabase,
                            snpClusterModel);
                    }
                }

                return true;
            });

            return 0;
        }

        /// <summary>
        /// Re-dimensions the model only when its first dimension differs from size, but Init is
        /// called in either case.
        /// </summary>
        private void ModifyOutputC2DClusterModelDimension(C2DClusterModel data2DClusterModel, int size)
        {
            if ((int)data2DClusterModel.Dim[0] != size)
            {
                ArrayList darr = new ArrayList();
                darr.Add(size);
                data2DClusterModel.InitDim(darr);
            }
            data2DClusterModel.Init();
        }

        /// <summary>
        /// Counts the assays marked true in AutoCallOnlyResultsArray. It falls back to the total
        /// number of assays when there is no chip run or no such parameter.
        /// </summary>
        private double GetTotalNumberOfDirtyAssays()
        {
            int totalNumberOfAssays = ChipAssaysIterator.NumberOfAssays;

            IParameterStore ps = m_chipRun;
            if (ps == null)
            {
                return totalNumberOfAssays;
            }

            var resultsFilter = ps.Params[BaseParameters.AutoCallOnlyResultsArray];
            if (resultsFilter == null)
            {
                return totalNumberOfAssays;
            }

            int totalNumberOfDirtyAssays = 0;
            for (int i = 0; i < totalNumberOfAssays; i++)
            {
                // Indexes SelectionValues by assay position from 0 to NumberOfAssays - 1, so the
                // array needs at least that many entries.
                if ((bool)resultsFilter.SelectionValues[i])
                {
                    totalNumberOfDirtyAssays++;
                }
            }

            return totalNumberOfDirtyAssays;
        }

        /// <summary>
        /// Returns K_Means unless the chip run and framework both exist, the data has been
        /// processed, and a ClusteringMethod parameter is present. In that case the parameter's
        /// integer value is cast to the enum.
        /// </summary>
        private GenotypingClusteringMethod GetClusteringMethod()
        {
            if ((m_chipRun == null) || (m_fw == null))
            {
                return GenotypingClusteringMethod.K_Means;
            }

            if (m_fw != null && !m_fw.DataProcessed)
            {
                return GenotypingClusteringMethod.K_Means;
            }

            IParameterStore ps = m_chipRun;
            if (ps == null)
            {
                return GenotypingClusteringMethod.K_Means;
            }

            Parameter clusteringMethod = ps.Params[BaseParameters.ClusteringMethod];
            if (clusteringMethod == null)
            {
                return GenotypingClusteringMethod.K_Means;
            }

            return (GenotypingClusteringMethod)clusteringMethod.IntValue;
        }

        /// <summary>
        /// Reports only when a progress callback is set and there are at least two dirty assays,
        /// since total - 1 &gt; 0.5 fails for 0 or 1. Without the database, the percentage is
        /// (count + 1) * 100 / total, clamped to the range 1 to 100. With the database, the bar is
        /// split between a chip-run phase and a library phase.
        /// </summary>
        private void ReportBayesianProgress(int dirtyAssaysCount, double totalNumberOfDirtyAssays, bool useAssayDatabase,
            double totalNumberOfDirtyAssaysWithAssayInfo, bool inDatabaseClustering = false)
        {
            if ((m_backendReportProgress != null) && ((totalNumberOfDirtyAssays - 1.0) > 0.5))
            {
                int percentage;
                string message;

                if (!useAssayDatabase)
                {
                    percentage = (int)(((dirtyAssaysCount + 1) * 100.0) / totalNumberOfDirtyAssays);
                    percentage = Math.Max(1, percentage);
                    percentage = Math.Min(100, percentage);
                    string estimatedTimeRemainingString = GetEstimatedTimeRemainingString(percentage);
                    message = percentage + "%: clustering on " + (dirtyAssaysCount + 1) + " out of " + totalNumberOfDirtyAssays + " assays..." + "$$$" + estimatedTimeRemainingString;
                    m_backendReportProgress(this, new VelnoRiaProgressEventArgs(percentage, message));
                    return;
                }

                // The share of the bar taken by the chip-run phase weighs both assay counts by
                // FRACTION_OF_CHIPRUN_VS_DATABASE_TIME. For example, with 10 and 5 assays and a
                // fraction of 0.5, the weights are 5 and 2.5, so weightFactor is 2/3.
                double weightFromChipRun = totalNumberOfDirtyAssays * FRACTION_OF_CHIPRUN_VS_DATABASE_TIME;
                double weightFromDatabase = totalNumberOfDirtyAssaysWithAssayInfo * (1.0 - FRACTION_OF_CHIPRUN_VS_DATABASE_TIME);
                double weightFactor = weightFromChipRun / (weightFromChipRun + weightFromDatabase);

                if (!inDatabaseClustering)
                {
                    // The chip-run phase is scaled into the range 0 to weightFactor * 100. For
                    // example, 5 of 10 gives 50%, which becomes 33% when weightFactor is 2/3.
                    percentage = (int)(((dirtyAssaysCount + 1) * 100.0) / totalNumberOfDirtyAssays);
                    percentage = (int)((double)percentage * weightFactor);
                    percentage = Math.Max(1, percentage);
                    percentage = Math.Min(100, percentage);
                    string estimatedTimeRemainingString = GetEstimatedTimeRemainingString(percentage);
                    message = percentage + "%: clustering on " + (dirtyAssaysCount + 1) + " out of " + totalNumberOfDirtyAssays + " assays..." + "$$$" + estimatedTimeRemainingString;
                }
                else
                {
                    // The library phase starts at weightFactor * 100 and fills the rest of the
                    // bar. For example, 1 of 5 with weightFactor 2/3 gives 20 * (1/3) + 66.7,
                    // which is 73%.
                    percentage = (int)(((dirtyAssaysCount + 1) * 100.0) / totalNumberOfDirtyAssaysWithAssayInfo * (1.0 - weightFactor) + weightFactor * 100.0);
                    percentage = Math.Max(1, percentage);
                    percentage = Math.Min(100, percentage);
                    string estimatedTimeRemainingString = GetEstimatedTimeRemainingString(percentage);
                    message = percentage + "%: clustering with library on " + (dirtyAssaysCount + 1) + " out of " + totalNumberOfDirtyAssaysWithAssayInfo + " assays..." + "$$$" + estimatedTimeRemainingString;
                }

                m_backendReportProgress(this, new VelnoRiaProgressEventArgs(percentage, message));
            }
        }

        /// <summary>
        /// Extrapolates the elapsed time since startTime by the ratio of remaining to completed
        /// percent. For example, at 25% after 60 s, (75 / 25) * 60 = 180 s, which is shown as "3
        /// min.". Only non-zero components are appended, so a tiny estimate leaves just the prefix.
        /// The callers clamp percentage to at least 1, which keeps the division finite.
        /// </summary>
        private string GetEstimatedTimeRemainingString(double percentage)
        {
            DateTime now = DateTime.Now;
            long temp = now.Ticks - startTime.Ticks;

            double estimatedTicks = ((100.0 - percentage) / percentage) * temp;
            long estimatedTicks_long = (long)estimatedTicks;
            TimeSpan tmp_timespan = new TimeSpan(estimatedTicks_long);

            string estimatedTimeRemainingString = "Estimated Time Remaining : ";

            if (tmp_timespan.Days > 0)
            {
                estimatedTimeRemainingString += tmp_timespan.Days.ToString() + " day(s) ";
            }

            if (Convert.ToInt32(tmp_timespan.Hours) > 0)
            {
                estimatedTimeRemainingString += Convert.ToInt32(tmp_timespan.Hours).ToString() + " hour(s) ";
            }

            if (Convert.ToInt32(tmp_timespan.Minutes) > 0)
            {
                estimatedTimeRemainingString += Convert.ToInt32(tmp_timespan.Minutes).ToString() + " min. ";
            }

            if (Convert.ToInt32(tmp_timespan.Seconds) > 0)
            {
                estimatedTimeRemainingString += Convert.ToInt32(tmp_timespan.Seconds).ToString() + " sec.";
            }
            return estimatedTimeRemainingString;
        }

        /// <summary>
        /// When an attribute index is selected (not -1), an assay is dirty only if
        /// AutoCallOnlyResultsArray is true at its inlet index. A missing chip run then means not
        /// dirty. With no selection, every assay counts as dirty.
        /// </summary>
        private bool IsAssayDirty(AssayChambersIterator assayChambersIterator)
        {
            if (GetSelectedAttributeIndex() != -1)
            {
                IParameterStore ps = m_chipRun;
                if (ps == null)
                {
                    return false;
                }
                Parameter resultsFilter = ps.Params[BaseParameters.AutoCallOnlyResultsArray];
                int assayIndex = assayChambersIterator.AssayInletIndex;
                if (!(bool)resultsFilter.SelectionValues[assayIndex])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a new algorithm over the shared dataPoints list and stores it in
        /// genotypingClusteringAlgorithm, which later result writers read. It attaches the standard
        /// filters before running and returns Run's success flag.
        /// </summary>
        private bool RunBayesianClusteringAlgorithm(bool useGaussian, AnalysisDataType.ClustersInSingleSNP clustersInSingleSNP = null)
        {
            StatisticalDistributionOptions options = SetStatisticalDistributionOptions(useGaussian);
            genotypingClusteringAlgorithm = new GenotypingClusteringAlgorithm(dataPoints, options);
            AddClusteringAlgorithmDataFilters();
            return genotypingClusteringAlgorithm.Run(null);
        }

        #endregion

        /// <summary>
        /// Rebuilds the shared list in place, clearing it if it already exists. Only the first two
        /// columns of each row are used, as a 2x1 (x, y) column matrix tagged with the row index i.
        /// </summary>
        private void SetAssayDataPoints(int snp, double[][] dataPointsArray)
        {
            if (dataPoints == null)
            {
                dataPoints = new List<IDataPoint>();
            }
            else
            {
                dataPoints.Clear();
            }

            int size = dataPointsArray.GetLength(0);
            for (int i = 0; i < size; i++)
            {
                double x = dataPointsArray[i][0];
                double y = dataPointsArray[i][1];
                IDataPoint dataPoint = new DataPoint(new GeneralMatrix(new double[][] { new double[] { x }, new double[] { y } }), i);
                dataPoints.Add(dataPoint);
            }
        }

        /// <summary>
        /// Only the diploid distribution depends on useGaussian. The angle and channel
        /// distributions are always T-correlation.
        /// </summary>
        private StatisticalDistributionOptions SetStatisticalDistributionOptions(bool useGaussian)
        {
            StatisticalDistributionType diploidDistributionType = StatisticalDistributionType.UsingTCorrelation;
            if (useGaussian)
            {
                diploidDistributionType = StatisticalDistributionType.Gaussian;
            }

            StatisticalDistributionOptions statisticalDistributionOptions = new StatisticalDistributionOptions() {
                DiploidDistributionType = diploidDistributionType,
                AngleDistributionType = StatisticalDistributionType.UsingTCorrelation,
                ChannelDistributionType = StatisticalDistributionType.UsingTCorrelation
            };
            return statisticalDistributionOptions;
        }

        /// <summary>
        /// Filters are added in this order: null data, radial nearest neighbour, null cluster, and
        /// then subsampling. The first three are centred at NTC_OFFSET on both axes. The filters
        /// attach to the algorithm just created, so every run gets its own set.
        /// </summary>
        private void AddClusteringAlgorithmDataFilters()
        {
            // Set up two standard filters here. 
            double ntcCenterX = NTC_OFFSET;
            double ntcCenterY = NTC_OFFSET;

            IDataFilterService filterService = genotypingClusteringAlgorithm.DataFilterService;
            IDataFilter filter1 = new NullDataFilter(ntcCenterX, ntcCenterY);
            filter1.UseFilter = true;
            filterService.AddFilter(filter1);

            IDataFilter filter2 = new RadialNearestNeighborFilter(ntcCenterX, ntcCenterY);
            filter2.UseFilter = true;
            filterService.AddFilter(filter2);

            IDataFilter filter3 = new NullClusterFilter(ntcCenterX, ntcCenterY);
            filter3.UseFilter = true;
            filterService.AddFilter(filter3);

            double imx_Mean = 0.03;
            double imx_Variance = 0.03;
            // Mean and variance are both 0.03, and 192 is passed as the third argument.
            IDataFilter filter5 = new SubsamplingFilter(imx_Mean, imx_Variance, 192);
            filter5.UseFilter = true;
            filterService.AddFilter(filter5);
        }

        /// <summary>
        /// Replaces any earlier entry for this snp with a fresh ClustersInSingleSNP. The
        /// cluster-level data, which allocates the per-point arrays, is written before the
        /// sample-level data.
        /// </summary>
        private void SetBayesianResultsToClusterDataModel(int snp, 
            int numPointsTotal,
            AssayChambersIterator assayChambersIterator,
            int numNTC,
            bool badChamberDataExists,
            C2DBool badChambers,
            C2DString sampleType,
            C2DInt snpManualCalls,
            AssayClusterInfo snpInfoInDatabase,
            C2DClusterModel snpClusterModel)
        {
            snpClusterModel.m_data[snp] = new ClustersInSingleSNP();

            MixtureModel mixtureModel = genotypingClusteringAlgorithm.MixtureModel;
            List<IMixtureComponent> mixtureComponents = mixtureModel.MixtureComponents;

            SetBayesianClusterLevelOutputData(mixtureModel, mixtureComponents, snp, numPointsTotal, snpClusterModel);
            SetBayesianSampleLevelOutputData(mixtureModel, mixtureComponents, snp, numPointsTotal, assayChambersIterator, numNTC,
                badChamberDataExists, badChambers, sampleType, snpManualCalls, snpInfoInDatabase, snpClusterModel);
        }

        /// <summary>
        /// Maps each mixture component to an allele id through ComponentIndexToClusterIDMap. When
        /// isCallOrderSwitch is set, every id except -1 is mirrored across three clusters: 0
        /// becomes 2, 1 stays 1, and 2 becomes 0.
        /// </summary>
        private void SetBayesianClusterLevelOutputData(MixtureModel mixtureModel, List<IMixtureComponent> mixtureComponents,
            int snp, int numPointsTotal, C2DClusterModel snpClusterModel)
        {
            int numClusters = mixtureComponents.Count;
            ClustersInSingleSNP c = snpClusterModel.m_data[snp];
            c.m_clusterAlleleIdentification = new int[numClusters];

            List<int> clusterMap = genotypingClusteringAlgorithm.ComponentIndexToClusterIDMap;

            for (int i = 0; i < numClusters; i++)
            {
                int temp = clusterMap[i];
                int totalClusters = 3;
                c.m_clusterAlleleIdentification[i] = (isCallOrderSwitch && temp != -1) ? totalClusters - temp - 1 : temp;
            }

            // The per-point arrays are sized to every chamber of the assay, not only to the points
            // the model clustered.
            c.m_pointLabels = new int[numPointsTotal];
            c.m_autoCallConfidence = new double[numPointsTotal];

            // Indexed by component. A slot stays null for a null component or an NTC_NONE
            // component.
            c.m_clusterCenter = new double[numClusters][];

            int numVectors = mixtureModel.DataPoints.Count;
            for (int i = 0; i < numClusters; i++)
            {
                IMixtureComponent mixtureComponent = mixtureComponents[i];
                if (mixtureComponent != null)
                {
                    // Estimates cluster size from the mixing weight and the number of model
                    // points. For example, 0.25 * 200 = 50.
                    int numPointsInCluster = (int)Math.Round(mixtureModel.MixingCoefficients[i, 0] * numVectors);
                    int allele = c.m_clusterAlleleIdentification[i];
                    if (allele != (int)C2DClusterModel.AlleleIdentification.NTC_NONE)
                    {
                        if (allele == (int)C2DClusterModel.AlleleIdentification.AlleleX)
                        {
                            c.m_numberOfPointsXX = numPointsInCluster;
                        }
                        else if (allele == (int)C2DClusterModel.AlleleIdentification.AlleleXY)
                        {
                            c.m_numberOfPointsXY = numPointsInCluster;
                        }
                        else if (allele == (int)C2DClusterModel.AlleleIdentification.AlleleY)
                        {
                            c.m_numberOfPointsYY = numPointsInCluster;
                        }

                        GeneralMatrix center = mixtureComponent.Center;
                        double centerX = center[0, 0];
                        double centerY = center[1, 0];

                        c.m_clusterCenter[i] = new double[2];
                        c.m_clusterCenter[i][0] = centerX;
                        c.m_clusterCenter[i][1] = centerY;

                        // The component is treated as a GaussianMixtureComponent to read its 2x2
                        // covariance.
                        GeneralMatrix covariance = (mixtureComponent as GaussianMixtureComponent).Covariance;

                        double[] majorAxisVector = null;
                        double[] minorAxisVector = null;

                        if (allele == (int)C2DClusterModel.AlleleIdentification.AlleleX)
                        {
                            c.m_majorAxisXX = new double[2];
                            c.m_minorAxisXX = new double[2];
                            majorAxisVector = c.m_majorAxisXX;
                            minorAxisVector = c.m_minorAxisXX;
                        }
                        else if (allele == (int)C2DClusterModel.AlleleIdentification.AlleleXY)
                        {
                            c.m_majorAxisXY = new double[2];
                            c.m_minorAxisXY = new double[2];
                            majorAxisVector = c.m_majorAxisXY;
                            minorAxisVector = c.m_minorAxisXY;
                        }
                        else if (allele == (int)C2DClusterModel.AlleleIdentification.AlleleY)
                        {
                            c.m_majorAxisYY = new double[2];
                            c.m_minorAxisYY = new double[2];
                            majorAxisVector = c.m_majorAxisYY;
                            minorAxisVector = c.m_minorAxisYY;
                        }

                        // Fills the axis arrays just allocated for this allele, in place.
                        CalculateMajorMinorAxisVectors(covariance, majorAxisVector, minorAxisVector);
                    }
                }
            }
        }

        /// <summary>
        /// Rotates (majorLength, 0) and (0, minorLength) by the angle from GetMajorAxisAngle to
        /// give the two axis vectors. Their lengths are the standard deviations along the principal
        /// directions of the covariance.
        /// </summary>
        private void CalculateMajorMinorAxisVectors(GeneralMatrix covariance, double[] majorAxisVector, double[] minorAxisVector)
        {
            double majorAxisLength = 0.0;
            double minorAxisLength = 0.0;
            GetMajorMinorAxisLengths(covariance, ref majorAxisLength, ref minorAxisLength);
            double majorAxisAngle = GetMajorAxisAngle(covariance);

            GeneralMatrix majorAxisLengths = new GeneralMatrix(new double[][] { new double[] { majorAxisLength }, new double[] { 0.0 } });
            GeneralMatrix minorAxisLengths = new GeneralMatrix(new double[][] { new double[] { 0.0 }, new double[] { minorAxisLength } });

            GeneralMatrix rotationMatrix = GetRotationMatrix(majorAxisAngle);
            GeneralMatrix majorAxisAngleMatrix = rotationMatrix * majorAxisLengths;
            GeneralMatrix minorAxisAngleMatrix = rotationMatrix * minorAxisLengths;

            majorAxisVector[0] = majorAxisAngleMatrix[0, 0];
            majorAxisVector[1] = majorAxisAngleMatrix[1, 0];
            minorAxisVector[0] = minorAxisAngleMatrix[0, 0];
            minorAxisVector[1] = minorAxisAngleMatrix[1, 0];
        }

        private void GetMajorMinorAxisLengths(GeneralMatrix covariance, ref double majorAxisLength, ref double minorAxisLength)
        {
            double trace = covariance[0, 0] + covariance[1, 1];
            double difference = covariance[0, 0] - covariance[1, 1];

            // Calculates eigenvalues of 2x2 covariance matrix analytically
            double discriminant = Math.Sqrt(difference * difference + 4.0 * covariance[0, 1] * covariance[1, 0]);
            // Taking square roots turns the variances into standard deviations. For example, [[4,
            // 0], [0, 1]] gives trace 5, difference 3 and discriminant 3, so the eigenvalues are 4
            // and 1 and the lengths are 2 and 1.
            majorAxisLength = Math.Sqrt((trace + discriminant) / 2.0);
            minorAxisLength = Math.Sqrt((trace - discriminant) / 2.0);
        }

        /// <summary>
        /// Uses the principal-axis formula 0.5 * atan2(2 * c01, c00 - c11). For example, [[2, 1],
        /// [1, 2]] gives atan2(2, 0) = π/2, so the angle is π/4.
        /// </summary>
        private double GetMajorAxisAngle(GeneralMatrix covariance)
        {
            // Calculates the angle of the eigenvector corresponding to the larger eigenvalue, which corresponds to the major axis
            double angle = 0.5 * (Math.Atan2(2.0 * covariance[0, 1], covariance[0, 0] - covariance[1, 1]));
            if (angle > Math.PI)
            {
                angle -= Math.PI;
            }
            // The sign is flipped before the angle is returned. In the example above, the result
            // is -π/4, and that is the value used to build the rotation matrix.
            angle = -angle;
            return angle;
        }
    }
}

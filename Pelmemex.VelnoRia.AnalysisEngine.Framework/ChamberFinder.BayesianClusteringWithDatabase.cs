/*
 * Flags chambers that sit too close to the NTC point, by comparing each chamber's NTC-relative
 * radius with a cluster radius that is interpolated by angle between the database genotype
 * centers. It also relabels auto-called clusters by matching their mean positions to database
 * centers, and copies input cluster models into output models, taking predicted centers and axis
 * vectors from the assay database or from the input model. A further pass runs Bayesian clustering
 * with database priors on each dirty assay that has a classifier. The point labels in each
 * ClustersInSingleSNP are indexed in the order the AssayChambersIterator yields chambers, so every
 * per-chamber loop keeps its own counter in step with that iteration.
 */
using System;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using System.Drawing;

using DotNetMatrix;

using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using static Pelmemex.VelnoRia.Common.ImagingProcessing.Clustering;

using Pelmemex.VelnoRia.AnalysisEngine.GridRegistration;
using Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms;
using CNVddCtClusteringAlgorithms;


namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        #region Auto-Thresholds Status filter helpers

        /// <summary>
        /// Fills tooCloseToNTCFlags with one entry per chamber, in iterator order. An entry is true
        /// when the chamber's normalized radius falls below a threshold derived from
        /// dMinimumAutoThre. The array is replaced on every call, so any array the caller passes in
        /// is discarded. With zero database clusters the method returns early and every flag stays
        /// false.
        /// </summary>
        private void FilterDataPointsInTransformedDatabaseGenotypeCentersSpace(int snp, AssayChambersIterator assayChambersIterator, AssayClusterInfo assayInfo, ClusterVectors predicted, C2DBool badChambers, C2DClusterModel snpOutputClusterModel,
                                                                                        C1D2DDouble snpRatioData, ref bool[] tooCloseToNTCFlags, Double dMinimumAutoThre)
        {
            // The flag array is sized from the chamber count, so chamberIdx below must stay within
            // it and match the label index.
            int numChambers = assayChambersIterator.ChamberLocations.Count;
            tooCloseToNTCFlags = new bool[numChambers];
            tooCloseToNTCFlags.Initialize();

            int numberOfClusters = assayInfo.NumberOfClusters;
            if (numberOfClusters == 0)
            {
                return;
            }

            // R stays NaN unless there is exactly one database cluster; CalculateNormalizedRadius
            // relies on NaN to tell the one-cluster case from the polar-table case.
            double R = Double.NaN;

            //only compute R if ClusterCenters only contain 1 cluster
            if (numberOfClusters == 1)
            {
                // R is the distance of the only database center from the origin, not from the NTC
                // point used for the chamber radii below.
                double ref_x = assayInfo.ClusterCenters[0][0];
                double ref_y = assayInfo.ClusterCenters[0][1];
                R = Math.Sqrt(Math.Pow(ref_x, 2) + Math.Pow(ref_y, 2));
            }

            double ntcX = NTC_OFFSET;
            double ntcY = NTC_OFFSET;
            bool isRealNTC = true;
            // ntcX and ntcY start at NTC_OFFSET and are passed by ref, so whatever
            // GetNTCForNormalization leaves in them becomes the origin for every polar conversion
            // in this method.
            GetNTCForNormalization(snp, ref ntcX, ref ntcY, isRealNTC);

            double[][] p = null;

            if (numberOfClusters > 1)
            {
                // For two or three clusters, p holds each center as {radius, angle} relative to
                // the NTC point, sorted by ascending angle; more than three makes the call throw.
                p = this.GetARLGenotypeCentersInPolar(ntcX, ntcY, numberOfClusters, assayInfo);
            }



            // Threshold example: dMinimumAutoThre = 4 gives 0.5 * sqrt(0.04) = 0.1, so a chamber
            // whose radius is under a tenth of the interpolated cluster radius is flagged; 100
            // gives 0.5.
            double NormalizedRadius_threshold = 0.5 * Math.Sqrt(dMinimumAutoThre / 100);


            var clustersInSingleSNPOut = snpOutputClusterModel.m_data[snp];

            int chamberIdx = 0;
            foreach (Point pt in assayChambersIterator)
            {

                int well = pt.X;
                int chamber = pt.Y;

                // Bad chambers and chambers already labelled UNKNOWN or NTC are skipped and keep a
                // false flag. chamberIdx still advances, so later chambers stay aligned with their
                // labels.
                if ((badChambers != null && badChambers.m_data[pt.X, pt.Y]) ||
                        (clustersInSingleSNPOut.m_pointLabels[chamberIdx]) == (int)Pelmemex.VelnoRia.Common.ImagingProcessing.Clustering.QuadrantCallTypes.QuadrantCallType_UNKNOWN ||
                        (clustersInSingleSNPOut.m_pointLabels[chamberIdx]) == (int)Pelmemex.VelnoRia.Common.ImagingProcessing.Clustering.QuadrantCallTypes.QuadrantCallType_NTC)
                {
                    chamberIdx++;
                    continue;

                }
                // Channel 1 of the ratio data is used as the x coordinate and channel 2 as y, the
                // same convention the center averaging below uses.
                double chipRun_AllelicSpace_x = snpRatioData.m_data[1].m_data[pt.X, pt.Y];
                double chipRun_AllelicSpace_y = snpRatioData.m_data[2].m_data[pt.X, pt.Y];


                double adjusted_chipRun_AllelicSpace_x = chipRun_AllelicSpace_x - ntcX;
                double adjusted_chipRun_AllelicSpace_y = chipRun_AllelicSpace_y - ntcY;

                // Atan2 returns a value in (-π, π], the same range as the center angles in p, so
                // angles can be compared directly against the sorted table.
                double theta_chipRun = Math.Atan2(adjusted_chipRun_AllelicSpace_y, adjusted_chipRun_AllelicSpace_x); //range: -π < θ <= π 
                double r_chipRun = Math.Sqrt(Math.Pow(adjusted_chipRun_AllelicSpace_x, 2) + Math.Pow(adjusted_chipRun_AllelicSpace_y, 2));

                double NormalizedRadius = CalculateNormalizedRadius(theta_chipRun, r_chipRun, R, p);


                if (NormalizedRadius < NormalizedRadius_threshold)
                {
                    tooCloseToNTCFlags[chamberIdx] = true;
                }


                chamberIdx++;

            }



        }


        /// <summary>
        /// Picks the normalization rule. With one cluster (R set and no polar table) the radius is
        /// divided by that center's distance. Otherwise the reference radius is interpolated by
        /// angle from p. The callers never reach this with zero clusters, because FilterDataPoints
        /// returns first.
        /// </summary>
        private double CalculateNormalizedRadius(double theta_chipRun, double r_chipRun, double R, double[][] p)
        {
            double NormalizedRadius = 0;
            if (!Double.IsNaN(R) && p == null) //numberOfClusters == 1
            {
                // Example: r_chipRun = 0.3 and R = 1.5 give 0.2.
                NormalizedRadius = r_chipRun / R;
            }
            else
            {
                NormalizedRadius = InterpolateForNormalizedRadius(theta_chipRun, r_chipRun, p);
            }

            return NormalizedRadius;
        }

        /// <summary>
        /// Converts the first two or three database cluster centers into polar form {radius, angle}
        /// around (ntcX, ntcY). Entries are sorted by ascending angle so that
        /// InterpolateForNormalizedRadius can bracket a chamber angle between neighbours. The
        /// caller only uses this with two or more clusters, since indexes 0 and 1 are always read.
        /// </summary>
        private double[][] GetARLGenotypeCentersInPolar(double ntcX, double ntcY, int numberOfClusters, AssayClusterInfo assayInfo)
        {

            double[][] ARLGenotypeCentersInPolar = new double[numberOfClusters][];
            for (int i = 0; i < numberOfClusters; i++)
            {
                ARLGenotypeCentersInPolar[i] = new double[2];
                // Slots start as NaN, so any slot not filled below stays NaN rather than zero.
                ARLGenotypeCentersInPolar[i][0] = ARLGenotypeCentersInPolar[i][1] = Double.NaN;
            }



            double ARL_00_AllelicSpace_x = assayInfo.ClusterCenters[0][0];
            double ARL_00_AllelicSpace_y = assayInfo.ClusterCenters[0][1];

            double adjusted_ARL_00_AllelicSpace_x = ARL_00_AllelicSpace_x - ntcX;
            double adjusted_ARL_00_AllelicSpace_y = ARL_00_AllelicSpace_y - ntcY;

            ARLGenotypeCentersInPolar[0][0] = Math.Sqrt(Math.Pow(adjusted_ARL_00_AllelicSpace_x, 2) + Math.Pow(adjusted_ARL_00_AllelicSpace_y, 2));
            ARLGenotypeCentersInPolar[0][1] = Math.Atan2(adjusted_ARL_00_AllelicSpace_y, adjusted_ARL_00_AllelicSpace_x);


            double ARL_01_AllelicSpace_x = assayInfo.ClusterCenters[1][0];
            double ARL_01_AllelicSpace_y = assayInfo.ClusterCenters[1][1];

            double adjusted_ARL_01_AllelicSpace_x = ARL_01_AllelicSpace_x - ntcX;
            double adjusted_ARL_01_AllelicSpace_y = ARL_01_AllelicSpace_y - ntcY;

            ARLGenotypeCentersInPolar[1][0] = Math.Sqrt(Math.Pow(adjusted_ARL_01_AllelicSpace_x, 2) + Math.Pow(adjusted_ARL_01_AllelicSpace_y, 2));
            ARLGenotypeCentersInPolar[1][1] = Math.Atan2(adjusted_ARL_01_AllelicSpace_y, adjusted_ARL_01_AllelicSpace_x);
            // Two centers are ordered by angle with a single compare-and-swap.
            if (ARLGenotypeCentersInPolar[0][1] > ARLGenotypeCentersInPolar[1][1])
            {
                Swap(ARLGenotypeCentersInPolar[0], ARLGenotypeCentersInPolar[1]);
            }


            // The third center is inserted into the already sorted pair. Example angles 0.2, 1.3,
            // 0.5: the first swap gives 0.2, 0.5, 1.3, and the recheck of slots 0 and 1 finds them
            // in order. Angles 0.9, 1.3, 0.1: swap gives 0.9, 0.1, 1.3, then the recheck gives
            // 0.1, 0.9, 1.3.
            if (numberOfClusters == 3)
            {
                double ARL_11_AllelicSpace_x = assayInfo.ClusterCenters[2][0];
                double ARL_11_AllelicSpace_y = assayInfo.ClusterCenters[2][1];

                double adjusted_ARL_11_AllelicSpace_x = ARL_11_AllelicSpace_x - ntcX;
                double adjusted_ARL_11_AllelicSpace_y = ARL_11_AllelicSpace_y - ntcY;

                ARLGenotypeCentersInPolar[2][0] = Math.Sqrt(Math.Pow(adjusted_ARL_11_AllelicSpace_x, 2) + Math.Pow(adjusted_ARL_11_AllelicSpace_y, 2));
                ARLGenotypeCentersInPolar[2][1] = Math.Atan2(adjusted_ARL_11_AllelicSpace_y, adjusted_ARL_11_AllelicSpace_x);
                if (ARLGenotypeCentersInPolar[1][1] > ARLGenotypeCentersInPolar[2][1])
                {
                    Swap(ARLGenotypeCentersInPolar[1], ARLGenotypeCentersInPolar[2]);

                    if (ARLGenotypeCentersInPolar[0][1] > ARLGenotypeCentersInPolar[1][1])
                    {
                        Swap(ARLGenotypeCentersInPolar[0], ARLGenotypeCentersInPolar[1]);
                    }
                }
            }
            else if (numberOfClusters >3)
            {
                // This throw happens after the first two slots are computed. Nothing is returned,
                // and the exception propagates out of FilterDataPoints.
                throw new Exception("Number of Clusters more than 3!");
            }

            return ARLGenotypeCentersInPolar;
        }

        /// <summary>
        /// Exchanges contents element by element, radius and angle together, so each array object
        /// stays in its slot of the outer table.
        /// </summary>
        private void Swap(double[] p1, double[] p2)
        {
            for (int i = 0; i < 2; i++)
            {
                double temp = p1[i];
                p1[i] = p2[i];

                p2[i] = temp;
            }
        }

        /// <summary>
        /// Chooses which pair of angle-sorted centers brackets the chamber angle. It returns 0 when
        /// fewer than two centers exist, uses the only pair when there are two, and with three
        /// splits at the middle center's angle. A chamber angle outside the outermost centers still
        /// uses the nearest pair, so the reference radius is extrapolated linearly.
        /// </summary>
        private double InterpolateForNormalizedRadius(double theta_chipRun, double r_chipRun, double[][] p)
        {
            double R = 0;
            if (p.GetLength(0) < 2)
            {
                return R;
            }

            if (p.GetLength(0) == 2) //[cluster00 : cluster01]
            {
                R = InterpolateForNormalizedRadius(r_chipRun, theta_chipRun,
                                                                                   p[0][0], p[0][1],
                                                                                   p[1][0], p[1][1]);
                return R;
            }

            // Angles below the middle center use the segment between centers 0 and 1. Angles equal
            // to or above it use the segment between centers 1 and 2.
            if (theta_chipRun < p[1][1])
            {
                R = InterpolateForNormalizedRadius(r_chipRun, theta_chipRun,
                                                                                   p[0][0], p[0][1],
                                                                                   p[1][0], p[1][1]);
            }
            else
            {
                R = InterpolateForNormalizedRadius(r_chipRun, theta_chipRun,
                                                                                   p[1][0], p[1][1],
                                                                                   p[2][0], p[2][1]);
            }

            return R;

        }



        /// <summary>
        /// Linearly interpolates a reference radius between centers a and b by angular distance,
        /// then returns r_0 divided by that radius. Example: theta_a = 0 and r_a = 2, theta_b = π/2
        /// and r_b = 4, theta_0 = π/4 give r_cluster = (π/4*4 + π/4*2)/(π/2) = 3. With r_0 = 1.5
        /// the result is 0.5.
        /// </summary>
        private double InterpolateForNormalizedRadius(double r_0, double theta_0, double r_a, double theta_a, double r_b, double theta_b)
        {

            double delta_theta_sum = theta_b - theta_a;
            double delta_theta_true = theta_0 - theta_a;
            double delta_theta_false = theta_b - theta_0;

            // The weight on r_b grows as theta_0 moves away from theta_a. At theta_0 = theta_a the
            // result is r_a, and at theta_0 = theta_b it is r_b.
            double r_cluster = (delta_theta_true * r_b + delta_theta_false * r_a) / delta_theta_sum;

            // A reference radius below EPSILON, including a negative one from extrapolation, gives
            // 0, and a 0 result is always below a positive threshold.
            if (r_cluster < EPSILON)
            {
                return 0;
            }

            return r_0 / r_cluster;//normalized radius
        }



        #endregion Auto-Thresholds Status filter helpers



        #region Bayesian helpers

        /// <summary>
        /// Relabels the auto-called points of one assay using the database. The mean position of
        /// each non-empty X, XY and Y cluster is computed and handed, with the database centers and
        /// calls, to AllelicDatabaseCenterMatching. Each point is then rewritten to the type
        /// returned at the same index as its cluster. methodB_autocalls and methodB_conf must
        /// already hold at least one slot per chamber. sumConfB is added to, not reset, so it can
        /// accumulate across calls. The method always reports success.
        /// </summary>
        private eAnalysisERROR AssayDatabaseForLabelingFollowedByGenotypeMatching(int snp, AssayChambersIterator assayChambersIterator,
                                                            C2DClusterModel snpOutputClusterModel, C1D2DDouble snpRatioData, AssayClusterInfo assayInfo, ref int[] methodB_autocalls, ref double[] methodB_conf,
                                                            ref double sumConfB, C2DBool badChambers)
        {
            // Despite its name this is the chamber count of the assay, used as the label array
            // length in the first pass.
            int numWells = assayChambersIterator.ChamberLocations.Count;

            int numberOfClusters_Autocalled = 0;

            // First pass only counts how many of X, XY and Y have at least one point, so the
            // matching arrays can be sized exactly. Example: 5 X points, 0 XY and 3 Y give 2.
            for (int cluster = 0; cluster <= 2; cluster++)
            {
                QuadrantCallTypes clusterType = QuadrantCallTypes.QuadrantCallType_EMPTY;
                switch (cluster)
                {
                    case 0:
                        clusterType = QuadrantCallTypes.QuadrantCallType_X;
                        break;
                    case 1:
                        clusterType = QuadrantCallTypes.QuadrantCallType_XY;
                        break;
                    case 2:
                        clusterType = QuadrantCallTypes.QuadrantCallType_Y;
                        break;
                    default:
                        break;
                }

                int numPoints = 0;
                // This pass walks labels by plain index, while the next pass walks the iterator;
                // both depend on labels being stored in iterator order.
                for (int chamber = 0; chamber < numWells; chamber++)
                {
                    if (snpOutputClusterModel.m_data[snp].m_pointLabels[chamber] == (int)clusterType)
                    {
                        numPoints++;
                    }
                }

                if (numPoints > 0)
                {
                    numberOfClusters_Autocalled++;
                }
            }

            int counter = 0;

            QuadrantCallTypes[] GenotypeMatchingClusters_Types = new QuadrantCallTypes[numberOfClusters_Autocalled];


            double[][] GenotypeMatchingClusters_Centers = new double[numberOfClusters_Autocalled][];

            int k = 0;
            // Second pass fills the matching arrays in the fixed order X, XY, Y, skipping empty
            // types, so index k lines up with the count above. In the example, Types = [X, Y] with
            // the mean x and y of the 5 and 3 points.
            for (int cluster = 0; cluster <= 2; cluster++)
            {
                QuadrantCallTypes clusterType = QuadrantCallTypes.QuadrantCallType_EMPTY;
                switch (cluster)
                {
                    case 0:
                        clusterType = QuadrantCallTypes.QuadrantCallType_X;
                        break;
                    case 1:
                        clusterType = QuadrantCallTypes.QuadrantCallType_XY;
                        break;
                    case 2:
                        clusterType = QuadrantCallTypes.QuadrantCallType_Y;
                        break;
                    default:
                        break;
                }
                int numPoints = 0;
                double xSum = 0.0, ySum = 0.0;
                counter = 0;
                foreach (Point pt in assayChambersIterator)
                {
                    if (snpOutputClusterModel.m_data[snp].m_pointLabels[counter] == (int)clusterType)
                    {
                        numPoints++;
                        xSum += snpRatioData.m_data[1].m_data[pt.X, pt.Y];
                        ySum += snpRatioData.m_data[2].m_data[pt.X, pt.Y];
                    }
                    counter++;
                }
                if (numPoints != 0)
                {
                    var matchingCluster = GenotypeMatchingClusters_Centers[k] = new double[2];
                    GenotypeMatchingClusters_Types[k] = clusterType;

                    matchingCluster[0] = xSum / numPoints;
                    matchingCluster[1] = ySum / numPoints;

                    k++;
                }
            }

            // The returned array is indexed like GenotypeMatchingClusters_Types, which is how the
            // relabel loop below maps each auto-called type to a database type.
            QuadrantCallTypes[] DatabaseClusters_Types = AllelicDatabaseCenterMatching(assayInfo.NumberOfClusters, numberOfClusters_Autocalled, assayInfo.ClusterCenters, GenotypeMatchingClusters_Centers, assayInfo.ClusterCalls, GenotypeMatchingClusters_Types);

            counter = 0;

            foreach (Point pt2 in assayChambersIterator)
            {
                
                // Every chamber first gets its original label and zero confidence, so skipped
                // chambers and chambers whose label matches no autocalled type keep that default.
                methodB_autocalls[counter] = snpOutputClusterModel.m_data[snp].m_pointLabels[counter];
                methodB_conf[counter] = 0.0;

                if ((badChambers != null && badChambers.m_data[pt2.X, pt2.Y]) ||
                        (snpOutputClusterModel.m_data[snp].m_pointLabels[counter]) == (int)Pelmemex.VelnoRia.Common.ImagingProcessing.Clustering.QuadrantCallTypes.QuadrantCallType_UNKNOWN ||
                        (snpOutputClusterModel.m_data[snp].m_pointLabels[counter]) == (int)Pelmemex.VelnoRia.Common.ImagingProcessing.Clustering.QuadrantCallTypes.QuadrantCallType_NTC)
                {
                    counter++;
                    continue;

                }

                // At most one kk matches, because the types in GenotypeMatchingClusters_Types are
                // distinct. Only matched chambers carry their auto-call confidence into
                // methodB_conf and sumConfB.
                for (int kk = 0; kk < numberOfClusters_Autocalled; kk++)
                {
                    if (snpOutputClusterModel.m_data[snp].m_pointLabels[counter] == (int)GenotypeMatchingClusters_Types[kk])
                    {
                        methodB_autocalls[counter] = (int)(DatabaseClusters_Types[kk]);
                        methodB_conf[counter] = snpOutputClusterModel.m_data[snp].m_autoCallConfidence[counter];
                        sumConfB += methodB_conf[counter];

                    }
                }

                counter++;
            }

            return eAnalysisERROR.AnalysisError_Success;
        }

        /// <summary>
        /// Builds a fresh output cluster model for each assay from the input model. It copies
        /// labels, per-point confidences, clustering confidence, component allele IDs and non-empty
        /// centers, then fills predicted centers and axis vectors from the assay database when one
        /// is in use and has a classifier for the inlet, and otherwise from the input model. When
        /// the database is used with an adaptive classifier that has a reference library location,
        /// DatabaseSpaceToChipRunSpaceMatching runs first, before any assay is copied.
        /// SetupTranslationIndex runs after the per-assay pass.
        /// </summary>
        private void CopyInputToOutputForBayesian(
                                                    int numSNPs,
                                                    int numPoints,
                                                    bool useAssayDatabase,
                                                    AssayClassifiers assayClassifiers,
                                                    C2DClusterModel snpInputClusterModel,
                                                    C2DClusterModel snpOutputClusterModel,
                                                    C1DDouble snpClusterConfidence,
                                                    C1DDouble snpPanelMatchingScore,
                                                    C1DDouble snpPanelMeanMatchingScore,
                                                    C1DDouble snpPanelPercentUsed)
        {
            if (useAssayDatabase)
            {
                if (assayClassifiers is AdaptiveAssayClassifiers && !string.IsNullOrEmpty((assayClassifiers as AdaptiveAssayClassifiers).AdaptiveAssayReferenceLibraryLocation))
                {
                    DatabaseSpaceToChipRunSpaceMatching(assayClassifiers, snpInputClusterModel, snpPanelMatchingScore, snpPanelMeanMatchingScore, snpPanelPercentUsed);
                }
            }

            this.ForEachAssay((snp, assayChambersIterator) =>
            {

                ClustersInSingleSNP clustersInSingleSNPIn = snpInputClusterModel.m_data[snp];
                // A new ClustersInSingleSNP replaces whatever the output model held for this
                // assay, so nothing from an earlier run survives.
                ClustersInSingleSNP clustersInSingleSNPOut = snpOutputClusterModel.m_data[snp] = new ClustersInSingleSNP();

                int numComponents = clustersInSingleSNPOut.m_numAutoClusters = clustersInSingleSNPIn.m_numAutoClusters;
                clustersInSingleSNPOut.m_clusteringConfidence = snpInputClusterModel.m_data[snp].m_clusteringConfidence;
                snpClusterConfidence.m_data[snp] = snpInputClusterModel.m_data[snp].m_clusteringConfidence;

                // Labels and confidences are copied for exactly numPoints entries; the input
                // arrays must hold at least that many.
                clustersInSingleSNPOut.m_pointLabels = new int[numPoints];
                System.Array.Copy(clustersInSingleSNPIn.m_pointLabels, clustersInSingleSNPOut.m_pointLabels, numPoints);

                clustersInSingleSNPOut.m_autoCallConfidence = new double[numPoints];
                System.Array.Copy(clustersInSingleSNPIn.m_autoCallConfidence, clustersInSingleSNPOut.m_autoCallConfidence, numPoints);

                // An assay with no components keeps only labels and confidences. Allele IDs,
                // centers and predicted values are left unset.
                if (numComponents == 0)
                {
                    return false;
                }

                clustersInSingleSNPOut.m_clusterAlleleIdentification = new int[numComponents];
                System.Array.Copy(clustersInSingleSNPIn.m_clusterAlleleIdentification, clustersInSingleSNPOut.m_clusterAlleleIdentification, numComponents);

                clustersInSingleSNPOut.m_clusterCenter = new double[numComponents][];
                int length = clustersInSingleSNPOut.m_clusterAlleleIdentification.Length;
                for (int componentIndex = 0; componentIndex < length; componentIndex++)
                {
                    // Components marked EMPTY, or with no input center, keep a null center slot in
                    // the output.
                    if (clustersInSingleSNPOut.m_clusterAlleleIdentification[componentIndex] != (int)QuadrantCallTypes.QuadrantCallType_EMPTY
                        && clustersInSingleSNPIn.m_clusterCenter[componentIndex] != null)
                    {
                        clustersInSingleSNPOut.m_clusterCenter[componentIndex] = new double[2];
                        System.Array.Copy(clustersInSingleSNPIn.m_clusterCenter[componentIndex], clustersInSingleSNPOut.m_clusterCenter[componentIndex], 2);
                    }
                }



                int assayInletIndex = assayChambersIterator.AssayInletIndex;

                AssayClusterInfo assayInfo = null;
              
                if (useAssayDatabase)
                {
                    assayInfo = assayClassifiers.GetClassifierByInletIndex(assayInletIndex);
                }
                // The database path is taken only when the database is enabled and a classifier
                // exists for this inlet. Otherwise predicted values come from the input model's
                // own clusters.
                if (useAssayDatabase && assayInfo != null)
                {
                    SetAssayClassifierInfoForBayesian(snp, assayInfo, clustersInSingleSNPOut);
                }
                else
                {
                    SetSufficientStatisticsForBayesian(snp, clustersInSingleSNPIn, clustersInSingleSNPOut);
                }

                // This runs after the predicted values are set, so a component can get a predicted
                // center and still end up marked EMPTY here.
                ResetEmptyClustersMap(length, clustersInSingleSNPIn, clustersInSingleSNPOut);

                return true;
            });

            this.SetupTranslationIndex();
        }

        /// <summary>
        /// Takes per-genotype point counts from the database entries A1A1, A1A2 and A2A2. For each
        /// non-empty component it sets the matching predicted center and axis vectors. Centers are
        /// moved into chip-run space by subtracting this assay's snpOffsetX and snpOffsetY.
        /// </summary>
        private void SetAssayClassifierInfoForBayesian(int snp, AssayClusterInfo assayInfo, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            clustersInSingleSNPOut.m_numberOfPointsXX = assayInfo.A1A1.numPoints;
            clustersInSingleSNPOut.m_numberOfPointsXY = assayInfo.A1A2.numPoints;
            clustersInSingleSNPOut.m_numberOfPointsYY = assayInfo.A2A2.numPoints;

            // Example: a database center of (1.2, 0.3) with offsets (0.1, 0.05) becomes a
            // predicted center of (1.1, 0.25).
            double ntcShiftX = -snpOffsetX[snp];
            double ntcShiftY = -snpOffsetY[snp];

            int length = clustersInSingleSNPOut.m_clusterAlleleIdentification.Length;
            for (int componentIndex = 0; componentIndex < length; componentIndex++)
            {
                int clusterID = clustersInSingleSNPOut.m_clusterAlleleIdentification[componentIndex];
                if (clusterID != (int)QuadrantCallTypes.QuadrantCallType_EMPTY)
                {
                    this.SetPredictedCenterAndMajorMinorVectorsByClusterID(clusterID, assayInfo, ntcShiftX, ntcShiftY, clustersInSingleSNPOut);
                }
            }
        }

        /// <summary>
        /// Dispatches on the component's call type: X maps to the A1A1 entry, XY to A1A2 and Y to
        /// A2A2. Any other ID sets nothing.
        /// </summary>
        private void SetPredictedCenterAndMajorMinorVectorsByClusterID(int clusterID, AssayClusterInfo assayInfo, double ntcShiftX, double ntcShiftY, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_X)
            {
                this.SetHomozygousXXPredictedCenterAndMajorMinorVectors(assayInfo, ntcShiftX, ntcShiftY, clustersInSingleSNPOut);
            }
            else if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_XY)
            {
                this.SetHeterozygousXYPredictedCenterAndMajorMinorVectors(assayInfo, ntcShiftX, ntcShiftY, clustersInSingleSNPOut);
            }
            else if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_Y)
            {
                this.SetHomozygousYYPredictedCenterAndMajorMinorVectors(assayInfo, ntcShiftX, ntcShiftY, clustersInSingleSNPOut);
            }
        }

        private void SetHomozygousXXPredictedCenterAndMajorMinorVectors(AssayClusterInfo assayInfo, double ntcShiftX, double ntcShiftY, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            clustersInSingleSNPOut.m_predictedCenterXX = new double[2];
            clustersInSingleSNPOut.m_predictedCenterXX[0] = assayInfo.A1A1.AlleleBasedCenter[0] + ntcShiftX;
            clustersInSingleSNPOut.m_predictedCenterXX[1] = assayInfo.A1A1.AlleleBasedCenter[1] + ntcShiftY;
            this.SetMajorMinorAxisVectors(assayInfo.A1A1.GetPoolCovariance(), out clustersInSingleSNPOut.m_majorAxisXX, out clustersInSingleSNPOut.m_minorAxisXX);
        }

        private void SetHeterozygousXYPredictedCenterAndMajorMinorVectors(AssayClusterInfo assayInfo, double ntcShiftX, double ntcShiftY, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            clustersInSingleSNPOut.m_predictedCenterXY = new double[2];
            clustersInSingleSNPOut.m_predictedCenterXY[0] = assayInfo.A1A2.AlleleBasedCenter[0] + ntcShiftX;
            clustersInSingleSNPOut.m_predictedCenterXY[1] = assayInfo.A1A2.AlleleBasedCenter[1] + ntcShiftY;
            this.SetMajorMinorAxisVectors(assayInfo.A1A2.GetPoolCovariance(), out clustersInSingleSNPOut.m_majorAxisXY, out clustersInSingleSNPOut.m_minorAxisXY);
        }

        private void SetHomozygousYYPredictedCenterAndMajorMinorVectors(AssayClusterInfo assayInfo, double ntcShiftX, double ntcShiftY, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            clustersInSingleSNPOut.m_predictedCenterYY = new double[2];
            clustersInSingleSNPOut.m_predictedCenterYY[0] = assayInfo.A2A2.AlleleBasedCenter[0] + ntcShiftX;
            clustersInSingleSNPOut.m_predictedCenterYY[1] = assayInfo.A2A2.AlleleBasedCenter[1] + ntcShiftY;
            this.SetMajorMinorAxisVectors(assayInfo.A2A2.GetPoolCovariance(), out clustersInSingleSNPOut.m_majorAxisYY, out clustersInSingleSNPOut.m_minorAxisYY);
        }

        /// <summary>
        /// Copies a 2x2 covariance array into a GeneralMatrix. It allocates both output vectors
        /// with two elements, so they are non-null even before CalculateMajorMinorAxisVectors fills
        /// them in place.
        /// </summary>
        private void SetMajorMinorAxisVectors(double[,] covarianceArray, out double[] majorAxisVector, out double[] minorAxisVector)
        {
            majorAxisVector = new double[2];
            minorAxisVector = new double[2];
            DotNetMatrix.GeneralMatrix covarianceMatrix = new DotNetMatrix.GeneralMatrix(new double[][] { new double[] { covarianceArray[0, 0], covarianceArray[0, 1] }, new double[] { covarianceArray[1, 0], covarianceArray[1, 1] } });
            this.CalculateMajorMinorAxisVectors(covarianceMatrix, majorAxisVector, minorAxisVector);
        }

        /// <summary>
        /// Used when no database classifier applies. Point counts are copied from the input model,
        /// and each non-empty component with an input center gets its observed center as the
        /// predicted center, plus the input model's axis vectors for that genotype.
        /// </summary>
        private void SetSufficientStatisticsForBayesian(int snp, ClustersInSingleSNP clustersInSingleSNPIn, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            SetNumberOfPointsPerCluster(clustersInSingleSNPIn, clustersInSingleSNPOut);

            int length = clustersInSingleSNPOut.m_clusterAlleleIdentification.Length;
            for (int componentIndex = 0; componentIndex < length; componentIndex++)
            {
                int clusterID = clustersInSingleSNPOut.m_clusterAlleleIdentification[componentIndex];
                if (clusterID != (int)QuadrantCallTypes.QuadrantCallType_EMPTY 
                    && clustersInSingleSNPIn.m_clusterCenter[componentIndex] != null)
                {
                    // The center was already copied in CopyInputToOutputForBayesian; this recopies
                    // it into a new array before the predicted values are derived.
                    clustersInSingleSNPOut.m_clusterCenter[componentIndex] = new double[2];
                    System.Array.Copy(clustersInSingleSNPIn.m_clusterCenter[componentIndex], clustersInSingleSNPOut.m_clusterCenter[componentIndex], 2);

                    SetPredictedCenterAndMajorMinorAxesByClusterID(componentIndex, clusterID, clustersInSingleSNPIn, clustersInSingleSNPOut);
                }
            }
        }

        private void SetNumberOfPointsPerCluster(ClustersInSingleSNP clustersInSingleSNPIn, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            clustersInSingleSNPOut.m_numberOfPointsXX = clustersInSingleSNPIn.m_numberOfPointsXX;
            clustersInSingleSNPOut.m_numberOfPointsXY = clustersInSingleSNPIn.m_numberOfPointsXY;
            clustersInSingleSNPOut.m_numberOfPointsYY = clustersInSingleSNPIn.m_numberOfPointsYY;
        }

        /// <summary>
        /// Maps X to the XX fields, XY to the XY fields and Y to the YY fields; other IDs leave the
        /// output unchanged.
        /// </summary>
        private void SetPredictedCenterAndMajorMinorAxesByClusterID(int componentIndex, int clusterID, ClustersInSingleSNP clustersInSingleSNPIn, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_X)
            {
                this.SetHomozygousXXPredictedCenterAndMajorMinorAxes(componentIndex, clustersInSingleSNPIn, clustersInSingleSNPOut);
            }
            else if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_XY)
            {
                this.SetHeterozygousXYredictedCenterAndMajorMinorAxes(componentIndex, clustersInSingleSNPIn, clustersInSingleSNPOut);
            }
            else if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_Y)
            {
                this.SetHomozygousYYPredictedCenterAndMajorMinorAxes(componentIndex, clustersInSingleSNPIn, clustersInSingleSNPOut);
            }
        }

        private void SetHomozygousXXPredictedCenterAndMajorMinorAxes(int componentIndex, ClustersInSingleSNP clustersInSingleSNPIn, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            clustersInSingleSNPOut.m_predictedCenterXX = new double[2];
            clustersInSingleSNPOut.m_predictedCenterXX[0] = clustersInSingleSNPIn.m_clusterCenter[componentIndex][0];
            clustersInSingleSNPOut.m_predictedCenterXX[1] = clustersInSingleSNPIn.m_clusterCenter[componentIndex][1];

            // When isCallOrderSwitch is set, the XX output takes the input's YY axes, and the YY
            // method does the reverse. The center still comes from this component, and the XY axes
            // are never swapped.
            double[] axis1 = isCallOrderSwitch ? clustersInSingleSNPIn.m_majorAxisYY : clustersInSingleSNPIn.m_majorAxisXX;
            // Missing input axes leave the output axis null instead of allocating a zero vector.
            if (axis1 != null)
            {
                clustersInSingleSNPOut.m_majorAxisXX = new double[2];
                System.Array.Copy(axis1, clustersInSingleSNPOut.m_majorAxisXX, 2);
            }

            double[] axis2 = isCallOrderSwitch ? clustersInSingleSNPIn.m_minorAxisYY : clustersInSingleSNPIn.m_minorAxisXX;
            if (axis2 != null)
            {
                clustersInSingleSNPOut.m_minorAxisXX = new double[2];
                System.Array.Copy(axis2, clustersInSingleSNPOut.m_minorAxisXX, 2);
            }
        }

        private void SetHeterozygousXYredictedCenterAndMajorMinorAxes(int componentIndex, ClustersInSingleSNP clustersInSingleSNPIn, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            clustersInSingleSNPOut.m_predictedCenterXY = new double[2];
            clustersInSingleSNPOut.m_predictedCenterXY[0] = clustersInSingleSNPIn.m_clusterCenter[componentIndex][0];
            clustersInSingleSNPOut.m_predictedCenterXY[1] = clustersInSingleSNPIn.m_clusterCenter[componentIndex][1];

            if (clustersInSingleSNPIn.m_majorAxisXY != null)
            {
                clustersInSingleSNPOut.m_majorAxisXY = new double[2];
                System.Array.Copy(clustersInSingleSNPIn.m_majorAxisXY, clustersInSingleSNPOut.m_majorAxisXY, 2);
            }

            if (clustersInSingleSNPIn.m_minorAxisXY != null)
            {
                clustersInSingleSNPOut.m_minorAxisXY = new double[2];
                System.Array.Copy(clustersInSingleSNPIn.m_minorAxisXY, clustersInSingleSNPOut.m_minorAxisXY, 2);
            }
        }

        private void SetHomozygousYYPredictedCenterAndMajorMinorAxes(int componentIndex, ClustersInSingleSNP clustersInSingleSNPIn, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            clustersInSingleSNPOut.m_predictedCenterYY = new double[2];
            clustersInSingleSNPOut.m_predictedCenterYY[0] = clustersInSingleSNPIn.m_clusterCenter[componentIndex][0];
            clustersInSingleSNPOut.m_predictedCenterYY[1] = clustersInSingleSNPIn.m_clusterCenter[componentIndex][1];

            double[] axis1 = isCallOrderSwitch ? clustersInSingleSNPIn.m_majorAxisXX : clustersInSingleSNPIn.m_majorAxisYY;
            if (axis1 != null)
            {
                clustersInSingleSNPOut.m_majorAxisYY = new double[2];
                System.Array.Copy(axis1, clustersInSingleSNPOut.m_majorAxisYY, 2);
            }

            double[] axis2 = isCallOrderSwitch ? clustersInSingleSNPIn.m_minorAxisXX : clustersInSingleSNPIn.m_minorAxisYY;
            if (axis2 != null)
            {
                clustersInSingleSNPOut.m_minorAxisYY = new double[2];
                System.Array.Copy(axis2, clustersInSingleSNPOut.m_minorAxisYY, 2);
            }
        }

        /// <summary>
        /// Marks a component EMPTY when the input model counted zero points for its genotype. The
        /// counts come from the input model even when the output counts were taken from the
        /// database. Example: an X component with input m_numberOfPointsXX = 0 becomes EMPTY while
        /// XY and Y components keep their IDs.
        /// </summary>
        private void ResetEmptyClustersMap(int numberOfComponents, ClustersInSingleSNP clustersInSingleSNPIn, ClustersInSingleSNP clustersInSingleSNPOut)
        {
            for (int i = 0; i < numberOfComponents; i++)
            {
                int clusterID = clustersInSingleSNPOut.m_clusterAlleleIdentification[i];
                if (clusterID != (int)QuadrantCallTypes.QuadrantCallType_EMPTY)
                {
                    if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_X && clustersInSingleSNPIn.m_numberOfPointsXX == 0)
                    {
                        clustersInSingleSNPOut.m_clusterAlleleIdentification[i] = (int)QuadrantCallTypes.QuadrantCallType_EMPTY;
                    }
                    else if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_XY && clustersInSingleSNPIn.m_numberOfPointsXY == 0)
                    {
                        clustersInSingleSNPOut.m_clusterAlleleIdentification[i] = (int)QuadrantCallTypes.QuadrantCallType_EMPTY;
                    }
                    else if (clusterID == (int)QuadrantCallTypes.QuadrantCallType_Y && clustersInSingleSNPIn.m_numberOfPointsYY == 0)
                    {
                        clustersInSingleSNPOut.m_clusterAlleleIdentification[i] = (int)QuadrantCallTypes.QuadrantCallType_EMPTY;
                    }
                }
            }
        }

        /// <summary>
        /// Runs database-guided Bayesian clustering on every assay that has a database classifier
        /// and is dirty, writing results into that assay's slot of snpOutputClusterModel. The two
        /// totals and the running count feed ReportBayesianProgress.
        /// </summary>
        private void BayesianClusteringWithDatabase(AssayClassifiers assayClassifiers, bool UseDatabaseOnlyForLabeling, int numPoints,
                                                                                       C2DBool badChambers, C1D2DDouble snpRatioData, 
                                                                                       C2DClusterModel snpOutputClusterModel)
        {
            double totalNumberOfDirtyAssays = this.GetTotalNumberOfDirtyAssays();
            double totalNumberOfDirtyAssaysWithAssayInfo = this.GetTotalNumberOfDirtyAssaysWithAssayInfo(assayClassifiers);
            int dirtyAssaysCount = 0;

            this.ForEachAssay((snp, assayChambersIterator) =>
            {
                int assayInletIndex = assayChambersIterator.AssayInletIndex;


                AssayClusterInfo assayInfo = assayClassifiers.GetClassifierByInletIndex(assayInletIndex);
                // Assays without a classifier are skipped before any progress report, so they
                // never count toward dirtyAssaysCount.
                if (assayInfo == null) return false;
               
                bool isDirtyAssay = true;
                bool shouldReportProgress = isDirtyAssay;
                // Progress is reported before the dirty check with isDirtyAssay fixed to true, so
                // each assay that has a classifier triggers a report. The count passed is the
                // number of dirty assays processed before this one.
                this.ReportBayesianProgress(dirtyAssaysCount, totalNumberOfDirtyAssays, shouldReportProgress, totalNumberOfDirtyAssaysWithAssayInfo, isDirtyAssay);
                if (!this.IsAssayDirty(assayChambersIterator))
                {
                    return false;
                }

                bool useGaussian = false;
                // Gaussian distributions are always turned off here. The counter rises only for
                // assays that pass the dirty check.
                ++dirtyAssaysCount;

                // The assay's points are selected from dataPointsAllAssays before the algorithm is
                // created. RunBayesianClusteringAlgorithmWithDatabase builds its algorithm from
                // this.dataPoints, so this call must come first.
                this.SetAssayDataPoints(snp, this.dataPointsAllAssays[snp]);
 

                this.RunBayesianClusteringAlgorithmWithDatabase(snp, assayChambersIterator,  badChambers, assayInfo, useGaussian, snpOutputClusterModel.m_data[snp]);


                return true;
            });
        }

        /// <summary>
        /// Creates a new GenotypingClusteringAlgorithm for each call, replacing the one in
        /// this.genotypingClusteringAlgorithm, with this.dataPoints and distribution options built
        /// from useGaussian. When an output cluster model is given, the algorithm gets it before
        /// the data filters are added and before Run. Results are written back only when Run
        /// returns true, and that flag is returned to the caller.
        /// </summary>
        private bool RunBayesianClusteringAlgorithmWithDatabase(int snp, AssayChambersIterator assayChambersIterator,
                                                                                                   C2DBool badChambers, AssayClusterInfo assayInfo, bool useGaussian,
                                                    ClustersInSingleSNP clustersInSingleSNPOut )
        {
            StatisticalDistributionOptions statisticalDistributionOptions = SetStatisticalDistributionOptions(useGaussian);
            this.genotypingClusteringAlgorithm = new GenotypingClusteringAlgorithm(this.dataPoints, statisticalDistributionOptions);
            if (clustersInSingleSNPOut != null)
            {
                // Passing the output model hands the algorithm the predicted centers and axes that
                // CopyInputToOutputForBayesian stored there.
                this.genotypingClusteringAlgorithm.ClustersInSingleSNP = clustersInSingleSNPOut;
            }
            AddClusteringAlgorithmDataFilters();

            bool success = this.genotypingClusteringAlgorithm.Run(null);
            if (success)
            {
                // Only a successful run reaches SetBayesianResultsToClusterDataModelWithDatabase.
                // After a failed run the output model keeps its prior contents.
                SetBayesianResultsToClusterDataModelWithDatabase( snp,  assayChambersIterator, badChambers, assayInfo, clustersInSingleSNPOut);
            }

            return success;
        }
        #endregion Bayesian helpers

    }
}

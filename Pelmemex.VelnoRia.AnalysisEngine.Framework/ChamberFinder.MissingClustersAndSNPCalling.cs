/*
 * Turns per-assay clustering results into genotype calls for a grid of chambers. On the database
 * path it maps each mixture component to a genotype index and scores how often component
 * assignments match the stored point labels. It then rewrites those labels and each chamber's call
 * confidence from the component responsibilities. CalculateMissingClustersForBayesian fills absent
 * XX, XY or YY centers using midpoint and mirror rules around NTC_OFFSET, and gives missing
 * genotypes default ellipse axes. The public methods work on well grids sized m_iNumXWells by
 * m_iNumYWells: AutoSNPCalling gates calls by a confidence threshold and bad chambers,
 * CombineAutoAndManualCalls lets manual calls override them, and EnumToSymbolCall turns calls into
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using DotNetMatrix;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Counts assays that have a classifier for their inlet, while GetSelectedAttributeIndex is
        /// not -1, and whose entry in the FPRUNSELASSAYSFORANALYSISEXCLUDED parameter is true. The
        /// count is kept as an int and widened to double on return.
        /// </summary>
        private double GetTotalNumberOfDirtyAssaysWithAssayInfo(AssayClassifiers assayClassifiers)
        {
            int numberOfDirtyAssays = 0;
            ForEachAssay((snp, assayChambersIterator) =>
            {
                int snpIndex = assayChambersIterator.AssayInletIndex;
                
                if (assayClassifiers.GetClassifierByInletIndex(snpIndex) != null && GetSelectedAttributeIndex() != -1)
                {
                    // With no chip run there is no parameter to read, so the callback returns
                    // false for this assay without counting it.
                    if (m_chipRun == null)
                    {
                        return false;
                    }

                    Parameter parameter = m_chipRun.Params[BaseParameters.FPRUNSELASSAYSFORANALYSISEXCLUDED];
                    // SelectionValues is indexed by inlet index, the same value as snpIndex above,
                    // and each entry must unbox to bool or the cast fails.
                    var i = assayChambersIterator.AssayInletIndex;
                    if ((bool)parameter.SelectionValues[i])
                    {
                        numberOfDirtyAssays++;
                    }
                }
                return true;
            });

            return numberOfDirtyAssays;
        }
        
        /// <summary>
        /// Copies the fitted mixture results into clustersInSingleSNP in a fixed order. The
        /// genotype mapping comes first because the confidence step indexes
        /// m_clusterAlleleIdentification. Concordance comes before confidence because the
        /// confidence step overwrites the m_pointLabels that concordance compares against.
        /// </summary>
        private void SetBayesianResultsToClusterDataModelWithDatabase(int snp, AssayChambersIterator assayChambersIterator, C2DBool badChambers,
                                                                      AssayClusterInfo assayInfo, ClustersInSingleSNP clustersInSingleSNP)
        {
            var mixtureComponents = genotypingClusteringAlgorithm.MixtureModel.MixtureComponents;
            var componentIndexToClusterIDMap = genotypingClusteringAlgorithm.ComponentIndexToClusterIDMap;

            SetComponentIndexToAlleleID(clustersInSingleSNP, mixtureComponents, componentIndexToClusterIDMap);
            CalculateConcordanceWithDatabase(assayChambersIterator, badChambers, assayInfo, clustersInSingleSNP, componentIndexToClusterIDMap);
            CalculateCallConfidencWithDatabase(assayChambersIterator, badChambers, assayInfo, clustersInSingleSNP, mixtureComponents, componentIndexToClusterIDMap);
        }

        /// <summary>
        /// Builds m_clusterAlleleIdentification, one genotype index per mixture component, from the
        /// algorithm's component-to-cluster map. The array is replaced rather than resized, so its
        /// length equals the component count.
        /// </summary>
        private void SetComponentIndexToAlleleID(ClustersInSingleSNP clustersInSingleSNP,
                                                 List<IMixtureComponent> mixtureComponents,
                                                 List<int> componentIndexToClusterIDMap)
        {
            int size = mixtureComponents.Count;
            clustersInSingleSNP.m_clusterAlleleIdentification = new int[size];

            for (int i = 0; i < size; i++)
            {
                // When allele call order is switched for inverted SNP dyes,
                // the cluster ID of 0 or 2 changes to 2 or 0 respectialvey
                // Please refer to Defect Analysis/Defect #250970 SNP / Cluster order is wrong for inverted SNPs
                int alleleID = componentIndexToClusterIDMap[i];
                // With x = 3 a switched call order maps 0 to 2, 1 to 1 and 2 to 0. An unassigned
                // -1 is kept as -1, since the switch would make it 3, which is not a valid genotype index.
                int x = 3;
                clustersInSingleSNP.m_clusterAlleleIdentification[i] = (isCallOrderSwitch && alleleID != -1) ? x - alleleID - 1 : alleleID;
            }
        }

        /// <summary>
        /// Sets AnalysisCompatibility to the percentage of usable chambers whose data point's
        /// ClusterIndex equals the label already stored for that chamber. Chambers marked bad, or
        /// labelled P or E, are skipped. For example, 8 usable chambers with 6 matches give 6 / 8 *
        /// 100 = 75.
        /// </summary>
        private void CalculateConcordanceWithDatabase(AssayChambersIterator assayChambersIterator, C2DBool badChambers,
                                                      AssayClusterInfo assayInfo, ClustersInSingleSNP clustersInSingleSNP,
                                                      List<int> componentIndexToClusterIDMap)
        {
            double analysisCompatibility = 0.0;
            int allDataPointIndex = 0;
            int dataPointIndex = 0;
            var dataFilterService = genotypingClusteringAlgorithm.DataFilterService;

            // allDataPointIndex follows every chamber the iterator yields, in the order of
            // m_pointLabels, while dataPointIndex advances only for usable chambers. dataPoints is
            // read with the second index, so it must list the usable chambers in the same iterator
            // order.
            foreach (Point point in assayChambersIterator)
            {
                int x = point.X;
                int y = point.Y;

                // A null badChambers grid means no chamber is treated as bad.
                bool isBadChamber = (badChambers != null) && badChambers.m_data[x, y];
                

                if (isBadChamber ||
                    (clustersInSingleSNP.m_pointLabels[allDataPointIndex] == (int)SNP_Call.P) ||
                    (clustersInSingleSNP.m_pointLabels[allDataPointIndex] == (int)SNP_Call.E))
                {
                    allDataPointIndex++;
                    continue;
                }

                if (dataPoints[dataPointIndex].ClusterIndex == clustersInSingleSNP.m_pointLabels[allDataPointIndex])
                {
                    analysisCompatibility++;
                }

                dataPointIndex++;
                allDataPointIndex++;
            }

            // dataPointIndex now holds the usable chamber count. With none, the percentage would
            // divide by zero, so it is set to 0 instead.
            double assayInfoConcordance = dataPointIndex;
            if (assayInfoConcordance > EPSILON)
            {
                assayInfo.AnalysisCompatibility = analysisCompatibility / assayInfoConcordance * 100.0;
            }
            else
            {
                assayInfo.AnalysisCompatibility = 0.0;
            }
        }

        /// <summary>
        /// For each usable chamber, replaces the stored label with the genotype mapped from its
        /// data point's component and sets its auto call confidence from the responsibility r_nk.
        /// It then stores the mean confidence and the component count. Usable means not bad and not
        /// labelled P or E, checked before this pass rewrites the label.
        /// </summary>
        private void CalculateCallConfidencWithDatabase(AssayChambersIterator assayChambersIterator, C2DBool badChambers,
                                                        AssayClusterInfo assayInfo, ClustersInSingleSNP clustersInSingleSNP,
                                                        List<IMixtureComponent> mixtureComponents, List<int> componentIndexToClusterIDMap)
        {
            double avgClusteringConfidence = 0.0;
            int dataPointIndex = 0;
            int allDataPointIndex = 0;

            foreach (Point point in assayChambersIterator)
            {
                var x = point.X;
                var y = point.Y;
                var isGoodChamber = true;
                var row = y;
                var column = x;

                if ((badChambers != null) && badChambers.m_data[column, row])
                {
                    isGoodChamber = false;
                }

                if (isGoodChamber && (clustersInSingleSNP.m_pointLabels[allDataPointIndex] != (int)SNP_Call.P)
                                  && (clustersInSingleSNP.m_pointLabels[allDataPointIndex] != (int)SNP_Call.E))
                {
                    // Points within radiusWeight * 0.02 of the NTC origin get confidence 0 below.
                    // The limit depends only on Clustering.radiusWeight, even though it is
                    // computed for every chamber.
                    double distToJunctionRadius = Clustering.radiusWeight * 0.02;
                    IDataPoint dataPoint = dataPoints[dataPointIndex];

                    // A missing data point, or a ClusterIndex outside 0 to 2, yields an N call
                    // with confidence 0. A valid ClusterIndex is used as a component index, so it
                    // must be below the component count, and the genotype it maps to may be -1 for
                    // an unassigned component.
                    if (dataPoint != null && IsValidGenotypeCall(dataPoint.ClusterIndex))
                    {
                        int id = clustersInSingleSNP.m_clusterAlleleIdentification[dataPoint.ClusterIndex];
                        clustersInSingleSNP.m_pointLabels[allDataPointIndex] = id;

                        // The responsibility is scaled by 100, so an r_nk of 0.873 becomes a
                        // confidence of 87.3.
                        double clusterMembershipCofd = dataPoint.r_nk * 100.0;

                        // Distance is measured from (NTC_OFFSET, NTC_OFFSET). The comparison is
                        // inclusive, so a point exactly on the radius also gets 0.
                        double xCoordinate = dataPoint.Coordinates[0, 0] - NTC_OFFSET;
                        double yCoordinate = dataPoint.Coordinates[1, 0] - NTC_OFFSET;
                        double radius = Math.Sqrt(xCoordinate * xCoordinate + yCoordinate * yCoordinate);

                        // Defect #250909: auto call confidence is 0 when
                        // the point is inside the control center
                        clustersInSingleSNP.m_autoCallConfidence[allDataPointIndex] = clusterMembershipCofd;
                        if (radius <= distToJunctionRadius)
                        {
                            clustersInSingleSNP.m_autoCallConfidence[allDataPointIndex] = 0.0;
                        }
                    }
                    else
                    {
                        clustersInSingleSNP.m_pointLabels[allDataPointIndex] = (int)SNP_Call.N;
                        clustersInSingleSNP.m_autoCallConfidence[allDataPointIndex] = 0;
                    }

                    dataPointIndex++;
                }

                // The sum runs over every chamber, so skipped chambers add whatever confidence
                // they already hold, while the divisor below counts only usable chambers.
                avgClusteringConfidence += clustersInSingleSNP.m_autoCallConfidence[allDataPointIndex];
                allDataPointIndex++;
            }

            double assayInfoConfidence = dataPointIndex;
            if (assayInfoConfidence > EPSILON)
            {
                clustersInSingleSNP.m_clusteringConfidence = avgClusteringConfidence / dataPointIndex;
            }
            else
            {
                clustersInSingleSNP.m_clusteringConfidence = 0;
            }
            // GetClusterCentersConstrainedByNumberOfDataPoints later uses this component count as
            // its loop bound.
            clustersInSingleSNP.m_numAutoClusters = mixtureComponents.Count;
        }

        /// <summary>
        /// Accepts only 0, 1 and 2, the three genotype indices; -1 and anything from 3 up are
        /// rejected.
        /// </summary>
        private bool IsValidGenotypeCall(int clusterID)
        {
            return (clusterID > -1) && (clusterID < 3);
        }
        
        /// <summary>
        /// Adds this SNP's shifts from snpOffsetX and snpOffsetY to all three predicted centers, in
        /// place, with the same X and Y shift for each. All three arrays must be non-null, and a
        /// second call shifts them again.
        /// </summary>
        private void ResetBayesianOffsetsWithDatabase(int snp, ClustersInSingleSNP clustersInSingleSNP)
        {
            double ntcShiftX = snpOffsetX[snp];
            double ntcShiftY = snpOffsetY[snp];

            clustersInSingleSNP.m_predictedCenterXX[0] += ntcShiftX;
            clustersInSingleSNP.m_predictedCenterXX[1] += ntcShiftY;

            clustersInSingleSNP.m_predictedCenterXY[0] += ntcShiftX;
            clustersInSingleSNP.m_predictedCenterXY[1] += ntcShiftY;

            clustersInSingleSNP.m_predictedCenterYY[0] += ntcShiftX;
            clustersInSingleSNP.m_predictedCenterYY[1] += ntcShiftY;
        }

        /// <summary>
        /// For each assay, fills the predicted XX, XY and YY centers and sets default ellipse axes
        /// for genotypes with no found center. In normal mode, an assay with no auto clusters is
        /// given no-cluster output through InitializeOutputDataForNoClusters instead. With
        /// forMissingDatabaseCenter, the starting centers come from the predicted centers already
        /// stored, and zero-cluster assays are processed too.
        /// </summary>
        private void CalculateMissingClustersForBayesian(C2DClusterModel snpOutputClusterModel,
                                                         C1DInt snpClusterNumber,
                                                         C1DDouble snpClusterConfidence, 
                                                         bool forMissingDatabaseCenter = false)
        {
            ForEachAssay((snp, assayChambersIterator) =>
            {
                if (snpOutputClusterModel.m_data[snp].m_numAutoClusters == 0 && (forMissingDatabaseCenter == false))
                {
                    // snpClusterNumber and snpClusterConfidence are used only here.
                    InitializeOutputDataForNoClusters(snp, snpOutputClusterModel, snpClusterNumber, snpClusterConfidence);
                    return false; 
                }

                bool XXmissing = true;
                bool XYmissing = true;
                bool YYmissing = true;
                int foundNumberOfClusters = 0;
                // The flags start true, but GetFoundClusterCenters overwrites them before they are
                // read. They then choose which default axes to set.
                CalculatePredictedClusterCentersForBayesian(ref XXmissing, ref XYmissing, ref YYmissing, ref foundNumberOfClusters, 
                                                            snp, snpOutputClusterModel.m_data[snp], forMissingDatabaseCenter);
                SetDefaultAxesForCovarianceEllipsesForBayesian(XXmissing, XYmissing, YYmissing, foundNumberOfClusters,
                                                               snpOutputClusterModel.m_data[snp]);
                return true;
            });
        }

        /// <summary>
        /// Finds genotype centers, then predicts the missing ones. With two found, the third is
        /// derived; with one found, the other two are derived; with zero or three found, nothing is
        /// predicted. The resulting arrays replace the SNP's predicted centers, holding NaN
        /// wherever nothing was found or predicted.
        /// </summary>
        private void CalculatePredictedClusterCentersForBayesian(ref bool XXmissing, ref bool XYmissing, ref bool YYmissing, ref int foundNumberOfClusters,
                                                                 int snp, ClustersInSingleSNP clustersInSingleSNP, bool forMissingDatabaseCenter)
        {
            ClusterVectors foundCenter = GetFoundClusterCenters(clustersInSingleSNP, forMissingDatabaseCenter, out XXmissing, out XYmissing, out YYmissing);
            
            foundNumberOfClusters = CountNumberOfFoundClusters(clustersInSingleSNP, foundCenter, XXmissing, XYmissing, YYmissing);

            if (foundNumberOfClusters == 2)
            {
                PredictMissingClusterForTwoClustersPresentCases(snp, XXmissing, XYmissing, YYmissing, foundCenter, forMissingDatabaseCenter);
            }
            else if (foundNumberOfClusters == 1)
            {
                PredictMissingClusterForOneClusterPresentCases(snp, XXmissing, XYmissing, YYmissing, foundCenter, forMissingDatabaseCenter);
            }

            // These assignments come after CountNumberOfFoundClusters, so when no cluster was
            // found, the nulls it set are replaced here by NaN pairs.
            clustersInSingleSNP.m_predictedCenterXX = foundCenter.XX;
            clustersInSingleSNP.m_predictedCenterXY = foundCenter.XY;
            clustersInSingleSNP.m_predictedCenterYY = foundCenter.YY;
        }

        /// <summary>
        /// Starts each genotype center as a NaN pair, so a genotype counts as missing only when
        /// both coordinates are still NaN after the search. The search runs relaxed, needing at
        /// least one point of that genotype, and with zero NTC shifts.
        /// </summary>
        private ClusterVectors GetFoundClusterCenters(ClustersInSingleSNP clustersInSingleSNP, bool forMissingDatabaseCenter,
                                                     out bool XXmissing, out bool XYmissing, out bool YYmissing)
        {
            double[] XX = new double[] { double.NaN, double.NaN };
            double[] XY = new double[] { double.NaN, double.NaN };
            double[] YY = new double[] { double.NaN, double.NaN };
            double ntcShiftX = 0;
            double ntcShiftY = 0;
            var foundCenter = new ClusterVectors(XX, XY, YY);
            bool relax = true;

            GetClusterCentersConstrainedByNumberOfDataPoints(clustersInSingleSNP, forMissingDatabaseCenter, ntcShiftX, ntcShiftY, foundCenter, relax);

            XXmissing = double.IsNaN(foundCenter.XX[0]) && double.IsNaN(foundCenter.XX[1]);
            XYmissing = double.IsNaN(foundCenter.XY[0]) && double.IsNaN(foundCenter.XY[1]);
            YYmissing = double.IsNaN(foundCenter.YY[0]) && double.IsNaN(foundCenter.YY[1]);

            return foundCenter;
        }

        /// <summary>
        /// Walks components up to m_numAutoClusters and copies each mapped component's first two
        /// center values into the slot for its genotype. A copy happens only if that genotype has
        /// more than 0 points when relaxed, or more than 2 otherwise. Components mapped to -1 or
        /// with no center are skipped, and if two components share a genotype the later one wins.
        /// </summary>
        private void GetClusterCentersConstrainedByNumberOfDataPoints(ClustersInSingleSNP clustersInSingleSNP, bool forMissingDatabaseCenter,
                                                                      double ntcShiftX, double ntcShiftY, ClusterVectors foundCenter, bool relax = false)
        {
            int numClusters = clustersInSingleSNP.m_numAutoClusters;
            for (int ci = 0; ci < numClusters; ci++)
            {
                int clusterID = clustersInSingleSNP.m_clusterAlleleIdentification[ci];

                if (clusterID == -1)
                {
                    continue;
                }

                double[] clusterCenter = default(double[]);
                        
                // In database mode, the center comes from the SNP's stored predicted center for
                // that genotype rather than the component's own center. Values are moved with
                // Array.Copy, so foundCenter does not share an array with the source.
                if (forMissingDatabaseCenter)
                {
                    GetPredictdClusterCenter(clusterID, clustersInSingleSNP, out clusterCenter);

                    if (clusterCenter == null)
                    {
                        continue;
                    }
                }
                else
                {
                    clusterCenter = clustersInSingleSNP.m_clusterCenter[ci];

                    if (clusterCenter == null)
                    {
                        continue;
                    }
                    // The shift is added in place to the stored component center. The call from
                    // GetFoundClusterCenters passes zero shifts, which leaves it unchanged.
                    clusterCenter[0] += ntcShiftX;
                    clusterCenter[1] += ntcShiftY;
                }

                if (clusterID == (int)SNP_Call.XX)
                {
                    if (relax ? clustersInSingleSNP.m_numberOfPointsXX > 0 : clustersInSingleSNP.m_numberOfPointsXX > 2)
                    {
                        Array.Copy(clusterCenter, foundCenter.XX, 2);
                    }
                }
                else if (clusterID == (int)SNP_Call.XY)
                {
                    if (relax ? clustersInSingleSNP.m_numberOfPointsXY > 0 : clustersInSingleSNP.m_numberOfPointsXY > 2)
                    {
                        Array.Copy(clusterCenter, foundCenter.XY, 2);
                    }
                }
                else if (clusterID == (int)SNP_Call.YY)
                {
                    if (relax ? clustersInSingleSNP.m_numberOfPointsYY > 0 : clustersInSingleSNP.m_numberOfPointsYY > 2)
                    {
                        Array.Copy(clusterCenter, foundCenter.YY, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored predicted center array itself for a genotype index, or null for any
        /// other value, which makes the caller skip that component.
        /// </summary>
        private void GetPredictdClusterCenter(int clusterID, ClustersInSingleSNP clustersInSingleSNP, out double[] clusterCenter)
        {
            clusterCenter = null;

            if (clusterID == (int)SNP_Call.XX)
            {
                clusterCenter = clustersInSingleSNP.m_predictedCenterXX;
            }
            else if (clusterID == (int)SNP_Call.XY)
            {
                clusterCenter = clustersInSingleSNP.m_predictedCenterXY;
            }
            else if (clusterID == (int)SNP_Call.YY)
            {
                clusterCenter = clustersInSingleSNP.m_predictedCenterYY;
            }
        }

        /// <summary>
        /// Counts the genotypes that have a found center. When none is found, it sets all three
        /// predicted centers to null.
        /// </summary>
        private int CountNumberOfFoundClusters(ClustersInSingleSNP clustersInSingleSNP, ClusterVectors foundCenter, bool XXmissing, bool XYmissing, bool YYmissing)
        {           
            int foundNumberOfClusters = 0;
            if (!XXmissing) foundNumberOfClusters++;
            if (!XYmissing) foundNumberOfClusters++;
            if (!YYmissing) foundNumberOfClusters++;
            if (foundNumberOfClusters == 0)
            {
                clustersInSingleSNP.m_predictedCenterXX = null;
                clustersInSingleSNP.m_predictedCenterXY = null;
                clustersInSingleSNP.m_predictedCenterYY = null;
            }

            return foundNumberOfClusters;
        }

       /// <summary>
       /// With exactly two genotypes found, derives the third from the rule that XY lies midway
       /// between XX and YY, coordinate by coordinate: XX = 2XY - YY, XY = (XX + YY) / 2, YY = 2XY
       /// - XX. For example, relative XY (0.5, 0.5) and YY (0, 1) give XX (1, 0).
       /// </summary>
       private void PredictMissingClusterForTwoClustersPresentCases(int snp, bool XXmissing, bool XYmissing, bool YYmissing, 
                                                                     ClusterVectors foundCenter, bool forMissingDatabaseCenter)
        {                
            if (XXmissing)
            {
                var yOffset = (foundCenter.YY[0] - NTC_OFFSET) / 2;
                var xOffset = foundCenter.XY[0] - NTC_OFFSET - yOffset;
                var offset = xOffset * 0;
                foundCenter.XX[0] = 2 * xOffset + NTC_OFFSET - offset;

                var yOffset1 = (foundCenter.YY[1] - NTC_OFFSET) / 2;
                var xOffset1 = foundCenter.XY[1] - NTC_OFFSET - yOffset1;
                var offset1 = yOffset1 * 0;
                foundCenter.XX[1] = 2 * xOffset1 + NTC_OFFSET - offset1;
            }
            else if (XYmissing)
            {
                var xDistance = (foundCenter.XX[0] - NTC_OFFSET) / 2;
                var xDistance1 = (foundCenter.XX[1] - NTC_OFFSET) / 2;
                var yDistance = (foundCenter.YY[0] - NTC_OFFSET) / 2;
                var yDistance1 = (foundCenter.YY[1] - NTC_OFFSET) / 2;

                var offset = xDistance * 0;
                var offset1 = yDistance1 * 0;

                foundCenter.XY[0] = xDistance + yDistance + NTC_OFFSET - offset;
                foundCenter.XY[1] = yDistance1 + xDistance1 + NTC_OFFSET - offset1;
            }
            else if (YYmissing)
            {
                var xDistance1 = (foundCenter.XX[1] - NTC_OFFSET) / 2;
                var yDistance1 = foundCenter.XY[1] - NTC_OFFSET - xDistance1;
                var offset1 = yDistance1 * 0;
                foundCenter.YY[1] = 2 * yDistance1 + NTC_OFFSET - offset1;

                var xDistance = (foundCenter.XX[0] - NTC_OFFSET) / 2;
                var yDistance = foundCenter.XY[0] - NTC_OFFSET - xDistance;
                var offset = xDistance * 0;
                foundCenter.YY[0] = 2 * yDistance + NTC_OFFSET - offset;
            }
        }

        /// <summary>
        /// With exactly one genotype found, derives the other two, all relative to NTC_OFFSET. From
        /// XX, YY is XX with its coordinates swapped, and both XY coordinates are their mean:
        /// relative XX (0.8, 0.2) gives YY (0.2, 0.8) and XY (0.5, 0.5). From YY, the same mirror
        /// gives XX. Only one genotype is present, so exactly one branch applies.
        /// </summary>
        private void PredictMissingClusterForOneClusterPresentCases(int snp, bool XXmissing, bool XYmissing, bool YYmissing,
                                                                     ClusterVectors foundCenter, bool forMissingDatabaseCenter)
        {
            if (!XXmissing)
            {
                var xMinusaxB = (foundCenter.XX[0] - NTC_OFFSET) / 2;
                var xPluisaxB = (foundCenter.XX[1] - NTC_OFFSET) / 2;
                var ymina2B = xMinusaxB;
                var ypluisa2B = xPluisaxB;
                var offset = xMinusaxB * 0;
                var offset1 = ymina2B * 0;

                foundCenter.XY[0] = xMinusaxB + xPluisaxB + NTC_OFFSET - offset;
                foundCenter.XY[1] = ymina2B + ypluisa2B + NTC_OFFSET - offset1;
                foundCenter.YY[0] = 2 * xPluisaxB + NTC_OFFSET - offset;
                foundCenter.YY[1] = 2 * ymina2B + NTC_OFFSET - offset1;
            }
            else if (!XYmissing)
            {
                // From XY at relative (a, b), XX becomes (4a/3, 2b/3) and YY becomes (2a/3, 4b/3),
                // which keeps XY midway between them. For example, relative XY (0.6, 0.6) gives XX
                // (0.8, 0.4) and YY (0.4, 0.8).
                var onethird = 1.0 / 3.0;
                var onethirdOneMinusA = (foundCenter.XY[0] - NTC_OFFSET) * onethird;
                var oneMinusA = foundCenter.XY[0] - NTC_OFFSET - onethirdOneMinusA;
                var onethirdOnePlusA = (foundCenter.XY[1] - NTC_OFFSET) * onethird;
                var onePlusA = foundCenter.XY[1] - NTC_OFFSET - onethirdOnePlusA;

                var offset = oneMinusA * 0;
                var offset1 = onePlusA * 0;

                foundCenter.XX[0] = 2 * oneMinusA + NTC_OFFSET - offset;
                foundCenter.XX[1] = 2 * onethirdOnePlusA + NTC_OFFSET - offset1;
                foundCenter.YY[0] = 2 * onethirdOneMinusA + NTC_OFFSET - offset;
                foundCenter.YY[1] = 2 * onePlusA + NTC_OFFSET - offset1;
            }
            else if (!YYmissing)
            {
                var yPluisaXB = (foundCenter.YY[1] - NTC_OFFSET) / 2;
                var yMinusaxB = (foundCenter.YY[0] - NTC_OFFSET) / 2;

                var xminusa2B = yPluisaXB;
                var XPluisa2B = yMinusaxB;

                var offset = xminusa2B * 0;
                var offset1 = yPluisaXB * 0;

                foundCenter.XY[0] = xminusa2B + yMinusaxB + NTC_OFFSET - offset;
                foundCenter.XY[1] = yPluisaXB + XPluisa2B + NTC_OFFSET - offset1;
                foundCenter.XX[0] = 2 * xminusa2B + NTC_OFFSET - offset;
                foundCenter.XX[1] = 2 * XPluisa2B + NTC_OFFSET - offset1;
            }
        }

        /// <summary>
        /// Gives each missing genotype default ellipse axes. XX and YY get A and B rotated to a
        /// fixed angle when they have fewer than 2 points or no major axis; otherwise their major
        /// axis is kept and only a perpendicular minor axis is set. XY gets a circle instead.
        /// </summary>
        private void SetDefaultAxesForCovarianceEllipsesForBayesian(bool XXmissing, bool XYmissing, bool YYmissing, int foundNumberOfClusters,
                                                                    ClustersInSingleSNP clustersInSingleSNP)
        {            
            // A is a major axis of length 0.016 along x and B a minor axis of length 0.004 along
            // y, both 2 by 1 column vectors; new double[1] supplies each zero entry.
            GeneralMatrix A = new GeneralMatrix(new double[][] { new double[] { 0.016 } , new double[1] });
            GeneralMatrix B = new GeneralMatrix(new double[][] { new double[1], new double[] { 0.004 } });

            // Set default axes for XX cluster
            if (XXmissing)
            {
                if (clustersInSingleSNP.m_numberOfPointsXX < 2 || clustersInSingleSNP.m_majorAxisXX == null)
                {
                    // 0.3490658503988659 radians is 20 degrees, giving a default XX major axis of
                    // about (0.01504, 0.00547) and a minor axis of about (-0.00137, 0.00376).
                    double theta = 0.3490658503988659;
                    SetDefaultEllipseAxes(A, B, theta, out clustersInSingleSNP.m_majorAxisXX, out clustersInSingleSNP.m_minorAxisXX);
                }
                else
                {
                    SetDefaultEllipseMinorAxisWithMajorAxis(B, clustersInSingleSNP.m_majorAxisXX, out clustersInSingleSNP.m_minorAxisXX);
                }
            }

            // Default axis for XY cluster is every direction form the center to the default major axis length
            if (XYmissing)
            {
                // The XY default is a circle: the major axis becomes (radius, 0) and the minor
                // axis (0, radius). The radius is 0.016, or the length of the existing major axis,
                // whose direction is discarded.
                double radius = 0;
                if (clustersInSingleSNP.m_numberOfPointsXY < 2 || clustersInSingleSNP.m_majorAxisXY == null)
                {
                    clustersInSingleSNP.m_majorAxisXY = new double[2];
                    clustersInSingleSNP.m_minorAxisXY = new double[2];
                    radius = 0.016;
                }
                else
                {
                    clustersInSingleSNP.m_minorAxisXY = new double[2];
                    double majorAxisX = clustersInSingleSNP.m_majorAxisXY[0];
                    double majorAxisY = clustersInSingleSNP.m_majorAxisXY[1];
                    radius = Math.Sqrt(majorAxisX * majorAxisX + majorAxisY * majorAxisY);
                }

                clustersInSingleSNP.m_majorAxisXY[0] = radius;
                clustersInSingleSNP.m_majorAxisXY[1] = 0;
                clustersInSingleSNP.m_minorAxisXY[0] = 0;
                clustersInSingleSNP.m_minorAxisXY[1] = radius;
            }

            if (YYmissing)
            {
                if (clustersInSingleSNP.m_numberOfPointsYY < 2 || clustersInSingleSNP.m_majorAxisYY == null)
                {
                    // 1.3962634015954636 radians is 80 degrees, giving a default YY major axis of
                    // about (0.00278, 0.01576).
                    double theta = 1.3962634015954636;                
                    SetDefaultEllipseAxes(A, B, theta, out clustersInSingleSNP.m_majorAxisYY, out clustersInSingleSNP.m_minorAxisYY);
                }
                else
                {
                    SetDefaultEllipseMinorAxisWithMajorAxis(B, clustersInSingleSNP.m_majorAxisYY, out clustersInSingleSNP.m_minorAxisYY);
                }
            }
        }

        /// <summary>
        /// Rotates the column vectors A and B counterclockwise by theta to get the major and minor
        /// axes. Passing -theta to GetRotationMatrix is what makes the turn counterclockwise, given
        /// that matrix's layout.
        /// </summary>
        private void SetDefaultEllipseAxes(GeneralMatrix A, GeneralMatrix B, double theta, out double[] majorAxis, out double[] minorAxis)
        {
            majorAxis = new double[2];
            minorAxis = new double[2];
            GeneralMatrix rotationMatrix = GetRotationMatrix(-theta);
            
            GeneralMatrix tempA =  rotationMatrix * A;
            majorAxis[0] = tempA[0, 0];
            majorAxis[1] = tempA[1, 0];
            GeneralMatrix tempB = rotationMatrix * B;
            minorAxis[0] = tempB[0, 0];
            minorAxis[1] = tempB[1, 0];        
        }

        /// <summary>
        /// Takes the angle of the existing major axis with Atan2 and rotates B by it, giving a
        /// minor axis of length 0.004 perpendicular to the major axis. A major axis of (0, 0) gives
        /// an angle of 0, so the minor axis is then (0, 0.004).
        /// </summary>
        private void SetDefaultEllipseMinorAxisWithMajorAxis(GeneralMatrix B, double[] majorAxis, out double[] minorAxis)
        {
            double x = majorAxis[0];
            double y = majorAxis[1];
            double theta = Math.Atan2(y, x);

            GeneralMatrix rotationMatrix = GetRotationMatrix( - theta);
            GeneralMatrix C = rotationMatrix * B;
            minorAxis = new double[2];
            minorAxis[0] = C[0, 0];
            minorAxis[1] = C[1, 0];            
        }

        /// <summary>
        /// Builds [[cos, sin], [-sin, cos]], which rotates a column vector clockwise by theta. At
        /// 90 degrees it maps (1, 0) to (0, -1).
        /// </summary>
        private GeneralMatrix GetRotationMatrix(double theta)
        {
            double cos = Math.Cos(theta);
            double sin = Math.Sin(theta);

            return new GeneralMatrix( new double[][] { new double[]{ cos, sin },
                                                      new double[]{ -sin, cos } });
        }

        /// <summary>
        /// Rounds each auto call confidence to two decimals, half up: 87.456 becomes 8745.6 + 0.5 =
        /// 8746.1, truncated to 8746, then divided to give 87.46. The int cast truncates toward
        /// zero, so this is round-half-up for values that are not negative. numSNPs and numPoints
        /// must not exceed the model's SNP count or any SNP's confidence array length.
        /// </summary>
        private void RoundCallConfidenceTo2DigitsAfterDecimalPoint(int numSNPs, int numPoints, C2DClusterModel snpOutputClusterModel)
        {
            for (int s = 0; s < numSNPs; s++)
            {

                for (int c = 0; c < numPoints; c++)
                {
                    double confidence = snpOutputClusterModel.m_data[s].m_autoCallConfidence[c];
                    confidence = (confidence * 100) + 0.5;
                    confidence = ((int)confidence) / 100.0;
                    snpOutputClusterModel.m_data[s].m_autoCallConfidence[c] = confidence;
                }
            }
        }

        /// <summary>
        /// Writes a call and confidence for every chamber an assay covers, using that assay's point
        /// labels and auto call confidences from the cluster model in input[1]. An optional bad
        /// chamber grid comes in input[2]. output[0] and output[1] receive the call and confidence
        /// grids, and pars[0] is the minimum confidence for a genotype call.
        /// </summary>
        public eAnalysisERROR AutoSNPCalling(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C1D2DDouble chamber_centroid = (C1D2DDouble)input[0];
            C2DClusterModel snpClusterModel = (C2DClusterModel)input[1];

            C2DInt snpAutoCalls = (C2DInt)output[0];
            C2DDouble snpAutoCallsConfidence = (C2DDouble)output[1];
            double dMinimumAutoThre = (double)pars[0];

            bool badChamberDataExists = false;
            C2DBool badChambers = null;
            if (input.Count >= 3)
            {
                badChamberDataExists = true;
                badChambers = (C2DBool)input[2];
            }

            // SetupTranslationIndex runs before the loop that calls
            // TranslateSNPCallsFromClusteringToSNPDefinition.
            SetupTranslationIndex();
            // Every cell starts as N with confidence 0, so chambers that no assay covers keep that
            // result.
            for (int c = 0; c < m_iNumXWells; c++)
            {
                for (int r = 0; r < m_iNumYWells; r++)
                {
                    snpAutoCallsConfidence.m_data[c, r] = 0;
                    snpAutoCalls.m_data[c, r] = (int)SNP_Call.N;
                }//c
            }//r
            
            ForEachAssay((snp, assayChambersIterator) =>
            {
                // index follows the iterator order, which must match the order of m_pointLabels
                // and m_autoCallConfidence for this SNP.
                int index = 0;
                bool assayIsInvalid = IsInvalidAssay(assayChambersIterator.AssayInletIndex);

                foreach (Point point in assayChambersIterator)
                {
                    int x = point.X;
                    int y = point.Y;
                    int clusterAnnotation = snpClusterModel.m_data[snp].m_pointLabels[index];
                    int autoCall = TranslateSNPCallsFromClusteringToSNPDefinition(clusterAnnotation);
                    // The confidence is copied first, then zeroed by each branch that yields E or
                    // a below-threshold N.
                    snpAutoCallsConfidence.m_data[x, y] = snpClusterModel.m_data[snp].m_autoCallConfidence[index];

                    bool isSampleNameMarkedInvalid = SampleNameAnnotatedAsInvalid(x, y);

                    // The order of checks decides the result. An invalid assay or sample gives E,
                    // then a bad chamber gives E, then a genotype call is kept only at or above
                    // the threshold, and N, E or P labels pass through unchanged.
                    if (assayIsInvalid || isSampleNameMarkedInvalid)
                    {
                        snpAutoCalls.m_data[x, y] = (int)SNP_Call.E;
                        snpAutoCallsConfidence.m_data[x, y] = 0;
                    }
                    else if (badChamberDataExists && badChambers.m_data[x, y] == true)
                    {
                        // For detailed run information, it is always updated as E if data is missing or marked as "eSetEmptyAnalysis"
                        //      in RunDetailsGrid.AnalyzeData, RunDataGridView.RefreshDataGridSnpAndCNVListBoxTable, and RunDetailsGrid.AnalyzeData
                        //      Jira: FF-1258, FF-1172, and FF-1362
                        // However, All-Well Overview and QC/Run Summary report get the autoCall data from ChamberFinder.CombineAutoAndManualCalls
                        //      ChamberFinder.CombineAutoAndManualCalls decides autoCall data based on outAutoCall and manual call
                        //
                        // Scenario 1: If badChamberData exists, it is updated as "E" if sample is externally bad
                        //      For example, sample volume is not enough to be imaged
                        // Scenario 2: If badChamberData doesn't exist, it is updated as "E" if sample is internally bad
                        //      Currently internally bad means positive at blue and green channel
                        //      Please see defects #161649 and #206293 for detailed reason for this design
                        snpAutoCalls.m_data[x, y] = (int)SNP_Call.E;
                        snpAutoCallsConfidence.m_data[x, y] = 0;

                    }
                    else if ((autoCall != (int)SNP_Call.N) && (autoCall != (int)SNP_Call.E) && (autoCall != (int)SNP_Call.P))
                    {
                        //This is added since the ground truth file is made manually from the option "Set before analysis"
                        //we have it here to avoid lost of co-relation between ground truth and results
                        //1. Marked P,B,R by ChamberFinder::SetMetaDataToDataModel
                        //2. Client Marked P,B,R by Analysis::AnalyzeData
                        if (snpAutoCallsConfidence.m_data[x, y] >= dMinimumAutoThre)
                        {
                            snpAutoCalls.m_data[x, y] = TranslateSNPCallsFromClusteringToSNPDefinition(clusterAnnotation);// -1 at clustering refer to GenotypingClusteringAlgorithm::AssignClusterToSNP
                        }
                        else
                        {
                            // A genotype below the threshold becomes N; with pars[0] at 60, a
                            // confidence of 45 ends as N with confidence 0.
                            snpAutoCalls.m_data[x, y] = (int)SNP_Call.N;
                            snpAutoCallsConfidence.m_data[x, y] = 0;
                        }
                    }
                    else
                    {
                        snpAutoCalls.m_data[x, y] = TranslateSNPCallsFromClusteringToSNPDefinition(clusterAnnotation);// -1 at clustering refer to GenotypingClusteringAlgorithm::AssignClusterToSNP
                    }

                    index++;
                }

                return true;
            });

            return (eAnalysisERROR)(errno_t.S_OK);
        }

        /// <summary>
        /// Builds the final call grid from the auto calls, manual calls and auto call confidences
        /// in input[0] to input[2], with an optional bad chamber grid in input[3] and the threshold
        /// in pars[0].
        /// </summary>
        public eAnalysisERROR CombineAutoAndManualCalls(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2DInt outAutoCall = (C2DInt)input[0];
            C2DInt manualCall = (C2DInt)input[1];
            C2DDouble autoCallConfidence = (C2DDouble)input[2];
            C2DInt finalCall = (C2DInt)output[0];
            bool badChamberDataExists = false;
            C2DBool badChambers = null;

            if (input.Count >= 4)
            {
                badChamberDataExists = true;
                badChambers = (C2DBool)input[3];
            }

            double dMinimumAutoThre = (double)pars[0];

            for (int c = 0; c < m_iNumXWells; c++)
            {
                for (int r = 0; r < m_iNumYWells; r++)
                {
                    bool badChamber = badChamberDataExists && badChambers.m_data[c, r];
                    // RC Auto classification is manual call when available
                    if (manualCall.m_data[c, r] != -1)
                    {
                        // A manual call other than -1 wins even over a bad chamber. After that, a
                        // bad chamber gives E, and an auto call at or above the threshold is kept.
                        finalCall.m_data[c, r] = manualCall.m_data[c, r];
                    }
                    else if (badChamber)
                    {
                        finalCall.m_data[c, r] = (int)SNP_Call.E;
                    }
                    else if (autoCallConfidence.m_data[c, r] >= dMinimumAutoThre)
                    {
                        finalCall.m_data[c, r] = outAutoCall.m_data[c,r];
                    }
                    else
                    {
                        // Below the threshold, a genotype auto call becomes N, while N, E and P
                        // auto calls are kept. With a threshold of 60, XY at 45 gives N, and E at
                        // 0 stays E.
                        if ((outAutoCall.m_data[c, r] != (int)SNP_Call.N) && (outAutoCall.m_data[c, r] != (int)SNP_Call.E) && (outAutoCall.m_data[c, r] != (int)SNP_Call.P))
                        {
                            finalCall.m_data[c, r] = (int)SNP_Call.N;
                        }
                        else
                        {
                            finalCall.m_data[c, r] = outAutoCall.m_data[c, r];
                        }
                    }

                }
            }

            return (eAnalysisERROR)(errno_t.S_OK);
        }

        /// <summary>
        /// Converts each enum call to its display string. When input[1] and output[1] are both
        /// given, it also writes a converted allele call per chamber, using entries 1 and 2 of that
        /// C1D2DString. With only one of them given, the report grid is left untouched.
        /// </summary>
        public eAnalysisERROR EnumToSymbolCall(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2DInt enumCall = (C2DInt)input[0];
            C1D2DString allelecalls_reported = null;
            C2DString snpCallString = (C2DString)output[0];
            C2DString snpCallFinalReport = null;
            if (input.Count > 1)
            {
                allelecalls_reported = (C1D2DString)input[1];
            }
            if (output.Count > 1)
            {
                snpCallFinalReport = (C2DString)output[1];
            }
            for (int c = 0; c < m_iNumXWells; c++)
            {
                for (int r = 0; r < m_iNumYWells; r++)
                {
                    snpCallString.m_data[c,r] = SNPEnumCallToString(enumCall.m_data[c,r]);
                    if (allelecalls_reported != null && snpCallFinalReport != null)
                    {
                        snpCallFinalReport.m_data[c, r] = SNPEnumCallToConvertedAlleleCalls(enumCall.m_data[c, r], allelecalls_reported.m_data[1].m_data[c, r], allelecalls_reported.m_data[2].m_data[c, r]);
                    }
                }
            }

            return (eAnalysisERROR)(errno_t.S_OK);
        }
    }
}

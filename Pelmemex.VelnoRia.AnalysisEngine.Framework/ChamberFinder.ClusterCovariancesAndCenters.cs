/*
 * Post-processes the genotype clustering of one assay, selected by snp, whose points are ROX and
 * FAM ratios. First it gathers per-label local means and covariances from the current point
 * labels. These are pooled with global covariances into ellipse axes, turned into predicted XX, XY
 * and YY centers with heuristics for absent clusters, and then used to relabel points by
 * confidence. All steps share the snp entry of the output cluster model, and center prediction
 * reads the XY count that the pooling step stores, so pooling must come first. Reset helpers clear
 * that entry, and a two-pass routine fits an affine map between database and chip-run cluster
 * centers.
 */
using System;
using System.Linq;
using System.Drawing;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>
    /// The ChamberFinder class
    /// </summary>
    public partial class ChamberFinder
    {
        #region Clustering function
        /// <summary>
        /// Initialize output data for points without cluster
        /// </summary>
        /// <param name="snp">int</param>
        /// <param name="snpOutputClusterModel">C2DClusterModel</param>
        /// <param name="snpClusterNumber">C1DInt</param>
        /// <param name="snpClusterConfidence">C1DDouble</param>
        private void InitializeOutputDataForNoClusters(int snp, C2DClusterModel snpOutputClusterModel,
                                                       C1DInt snpClusterNumber, C1DDouble snpClusterConfidence)
        {
            // Every axis and predicted-center field gets a fresh two-element array of zeros, so an
            // assay without clusters shows zero vectors instead of whatever an earlier step left.
            // Point labels are not changed here, unlike in ResetOutputDataForOverlapEllipses.
            snpOutputClusterModel.m_data[snp].m_majorAxisXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_majorAxisXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_majorAxisYY = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisYY = new double[2];
            snpOutputClusterModel.m_data[snp].m_predictedCenterXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_predictedCenterXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_predictedCenterYY = new double[2];
            for (int i = 0; i < 2; i++)
            {
                snpOutputClusterModel.m_data[snp].m_majorAxisXY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_minorAxisXY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_majorAxisXX[i] = 0;
                snpOutputClusterModel.m_data[snp].m_minorAxisXX[i] = 0;
                snpOutputClusterModel.m_data[snp].m_majorAxisYY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_minorAxisYY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_predictedCenterYY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_predictedCenterXY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_predictedCenterXX[i] = 0;
            }

            // Confidence, auto-cluster count and cluster number are all set to zero, marking the
            // assay as having no clusters.
            snpClusterConfidence.m_data[snp] = 0;
            snpOutputClusterModel.m_data[snp].m_numAutoClusters = 0;
            snpClusterNumber.m_data[snp] = 0;
        }

        /// <summary>
        /// Compute the covariance matrices and means of the local cluster
        /// </summary>
        /// <param name="snpOutputClusterModel">C2DClusterModel</param>
        /// <param name="snpRatioData">C1D2DDouble</param>
        /// <param name="snp">int</param>
        /// <param name="assayChambersIterator">AssayChambersIterator</param>
        /// <param name="snpCov">ClusterMatrices</param>
        /// <param name="lmean">ClusterVectors Probe1 and Probe2</param>
        /// <param name="num">ClusterNumbers Probe1 and Probe2 number</param>
        /// <returns>eAnalysisERROR</returns>
        private eAnalysisERROR ComputeLocalCovariancesAndMeans(C2DClusterModel snpOutputClusterModel, C1D2DDouble snpRatioData, int snp, AssayChambersIterator assayChambersIterator,
                                                               ClusterMatrices snpCov, ClusterVectors lmean, ClusterNumbers num)
        {
            // The first pass only counts points per genotype label so each data matrix can be
            // sized exactly. nPtIndex advances for every point, including points with other
            // labels, because m_pointLabels is indexed in iterator order.
            int nPtIndex = 0;
            foreach (Point point in assayChambersIterator)
            {
                if (snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE1)
                {
                    num.XX++;
                }
                else if (snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE2)
                {
                    num.XY++;
                }
                else if (snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE2_ALLELE2)
                {
                    num.YY++;
                }
                nPtIndex++;
            }

            // XX cluster
            double[][] dataMatrixXX = null;
            // A label with no points leaves its matrix null, and that null is what reaches
            // CovarianceMatrix2x2 at the end.
            if (num.XX > 0)
            {
                // One row slot per point of this label; the rows themselves are created in the
                // second pass.
                dataMatrixXX = new double[num.XX][];
            }

            // XY cluster
            double[][] dataMatrixXY = null;
            if (num.XY > 0)
            {
                dataMatrixXY = new double[num.XY][];
            }

            // YY cluster
            double[][] dataMatrixYY = null;
            if (num.YY > 0)
            {
                dataMatrixYY = new double[num.YY][];
            }

            // The counts are reset and rebuilt in the second pass, where each also serves as the
            // next free row of its matrix; on return, num holds the per-label point counts. Both
            // passes must yield the same points in the same order, or rows and labels would not
            // line up.
            num.XX = num.XY = num.YY = 0;
            nPtIndex = 0;
            foreach (Point point in assayChambersIterator)
            {
                // Chamber coordinates index the two-dimensional ratio grids of each dye.
                int nXIndex = point.X;
                int nYIndex = point.Y;
                if (snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE1)
                {
                    dataMatrixXX[num.XX] = new double[2];
                    // Column 0 of each row is the ROX ratio and column 1 the FAM ratio; the means
                    // and the later relabelling use the same order.
                    dataMatrixXX[num.XX][0] = snpRatioData.m_data[(int)AssayFamily.ROX].m_data[nXIndex, nYIndex];
                    dataMatrixXX[num.XX][1] = snpRatioData.m_data[(int)AssayFamily.FAM].m_data[nXIndex, nYIndex];
                    // Sums are added onto lmean, so its vectors must start at zero for the
                    // division below to yield the mean.
                    lmean.XX[0] += dataMatrixXX[num.XX][0];
                    lmean.XX[1] += dataMatrixXX[num.XX][1];
                    num.XX++;
                }
                else if (snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE2)
                {
                    dataMatrixXY[num.XY] = new double[2];
                    dataMatrixXY[num.XY][0] = snpRatioData.m_data[(int)AssayFamily.ROX].m_data[nXIndex, nYIndex];
                    dataMatrixXY[num.XY][1] = snpRatioData.m_data[(int)AssayFamily.FAM].m_data[nXIndex, nYIndex];
                    lmean.XY[0] += dataMatrixXY[num.XY][0];
                    lmean.XY[1] += dataMatrixXY[num.XY][1];
                    num.XY++;
                }
                else if (snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE2_ALLELE2)
                {
                    dataMatrixYY[num.YY] = new double[2];
                    dataMatrixYY[num.YY][0] = snpRatioData.m_data[(int)AssayFamily.ROX].m_data[nXIndex, nYIndex];
                    dataMatrixYY[num.YY][1] = snpRatioData.m_data[(int)AssayFamily.FAM].m_data[nXIndex, nYIndex];
                    lmean.YY[0] += dataMatrixYY[num.YY][0];
                    lmean.YY[1] += dataMatrixYY[num.YY][1];
                    num.YY++;
                }
                nPtIndex++;
            }

            // The guard leaves an empty label's lmean as it was instead of dividing by zero, which
            // for doubles would give NaN. Example: two XX points with ROX 0.4 and 0.6 give
            // lmean.XX[0] = 1.0 / 2 = 0.5.
            if (num.XX > 0)
            {
                lmean.XX[0] /= num.XX;
                lmean.XX[1] /= num.XX;
            }
            if (num.XY > 0)
            {
                lmean.XY[0] /= num.XY;
                lmean.XY[1] /= num.XY;
            }
            if (num.YY > 0)
            {
                lmean.YY[0] /= num.YY;
                lmean.YY[1] /= num.YY;
            }

            // Each label's 2x2 covariance comes only from its own rows. The single return reports
            // ANALYSIS_ERR_NONE.
            snpCov.XX = Clustering.CovarianceMatrix2x2(dataMatrixXX);
            snpCov.XY = Clustering.CovarianceMatrix2x2(dataMatrixXY);
            snpCov.YY = Clustering.CovarianceMatrix2x2(dataMatrixYY);
            return eAnalysisERROR.ANALYSIS_ERR_NONE;
        }

        /// <summary>
        /// Calculate the local covariances using local data and global covariances training data
        /// </summary>
        /// <param name="snp">int</param>
        /// <param name="snpOutputClusterModel">C2DClusterModel</param>
        /// <param name="localClusterWeight">double</param>
        /// <param name="totalNum">nClusterNumbers</param>
        /// <param name="num">ClusterNumbers</param>
        /// <param name="cov">ClusterMatrices</param>
        /// <param name="snpCov">ClusterMatrices</param>
        /// <param name="pool">ClusterMatrices</param>
        /// <param name="axis">ClusterMatrices</param>
        private void ModifyLocalCovaraincesByWeightingAgainstGlobalCovarainces(int snp, C2DClusterModel snpOutputClusterModel, double localClusterWeight,
            ClusterNumbers totalNum, ClusterNumbers num, ClusterMatrices cov, ClusterMatrices snpCov, out ClusterMatrices pool, out ClusterMatrices axis)
        {
            // Global covariance cov is pooled with local snpCov for each genotype, with totalNum
            // and num as the point counts and 1.0 and localClusterWeight as the weights of the
            // global and local sides.
            double[,] poolXX = Clustering.PoolCovarianceMatrices(cov.XX, snpCov.XX, totalNum.XX, num.XX, 1.0, localClusterWeight);
            double[,] poolXY = Clustering.PoolCovarianceMatrices(cov.XY, snpCov.XY, totalNum.XY, num.XY, 1.0, localClusterWeight);
            double[,] poolYY = Clustering.PoolCovarianceMatrices(cov.YY, snpCov.YY, totalNum.YY, num.YY, 1.0, localClusterWeight);
            pool = new ClusterMatrices(poolXX, poolXY, poolYY);
            // Each pooled matrix is reduced to axes; row 0 of the result is stored below as the
            // major axis and row 1 as the minor axis.
            double[,] axisXX = Clustering.ComputeMajorMinorAxis(pool.XX);
            double[,] axisXY = Clustering.ComputeMajorMinorAxis(pool.XY);
            double[,] axisYY = Clustering.ComputeMajorMinorAxis(pool.YY);
            axis = new ClusterMatrices(axisXX, axisXY, axisYY);
            // The XY count stored here is what CalculatePredictedClusterCenters later tests to
            // decide whether the local XY mean may be used.
            snpOutputClusterModel.m_data[snp].m_numberOfPointsXY = num.XY;
            // When isCallOrderSwitch is set, the XX and YY outputs are swapped, both the counts
            // here and the axes below, while XY is unchanged. The pool and axis matrices returned
            // to the caller are never swapped.
            if (isCallOrderSwitch)
            {
                snpOutputClusterModel.m_data[snp].m_numberOfPointsXX = num.YY;
                snpOutputClusterModel.m_data[snp].m_numberOfPointsYY = num.XX;
            }
            else
            {
                snpOutputClusterModel.m_data[snp].m_numberOfPointsXX = num.XX;
                snpOutputClusterModel.m_data[snp].m_numberOfPointsYY = num.YY;
            }
            // New arrays are allocated and filled element by element, so the model entry does not
            // share storage with the axis matrices.
            snpOutputClusterModel.m_data[snp].m_majorAxisXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_majorAxisXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_majorAxisYY = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisYY = new double[2];
            for (int i = 0; i < 2; i++)
            {
                // XY axes are copied the same way whatever the call order.
                snpOutputClusterModel.m_data[snp].m_majorAxisXY[i] = axis.XY[0, i];
                snpOutputClusterModel.m_data[snp].m_minorAxisXY[i] = axis.XY[1, i];
                if (!isCallOrderSwitch)
                {
                    snpOutputClusterModel.m_data[snp].m_majorAxisXX[i] = axis.XX[0, i];
                    snpOutputClusterModel.m_data[snp].m_minorAxisXX[i] = axis.XX[1, i];
                    snpOutputClusterModel.m_data[snp].m_majorAxisYY[i] = axis.YY[0, i];
                    snpOutputClusterModel.m_data[snp].m_minorAxisYY[i] = axis.YY[1, i];
                }
                else // for ordered cleaning
                {
                    // Swapped case: the XX output takes the YY axes and the YY output takes the XX
                    // axes.
                    snpOutputClusterModel.m_data[snp].m_majorAxisXX[i] = axis.YY[0, i];
                    snpOutputClusterModel.m_data[snp].m_minorAxisXX[i] = axis.YY[1, i];
                    snpOutputClusterModel.m_data[snp].m_majorAxisYY[i] = axis.XX[0, i];
                    snpOutputClusterModel.m_data[snp].m_minorAxisYY[i] = axis.XX[1, i];
                }
            }
        }

        /// <summary>
        /// Caculate the predicted cluster centers
        /// </summary>
        /// <param name="snp">int</param>
        /// <param name="snpOutputClusterModel">C2DClusterModel</param>
        /// <param name="localClusterWeight">double</param>
        /// <param name="totalNum">nClusterNumbers</param>
        /// <param name="num">ClusterNumbers</param>
        /// <param name="mean">ClusterVectors</param>
        /// <param name="lmean">ClusterVectors</param>
        /// <param name="predicted">ClusterVectors</param>
        private void CalculatePredictedClusterCenters(int snp, C2DClusterModel snpOutputClusterModel, double localClusterWeight, ClusterNumbers totalNum,
            ClusterNumbers num, ClusterVectors mean, ClusterVectors lmean, out ClusterVectors predicted)
        {
            // Fresh center arrays are placed first; both branches at the end overwrite them, with
            // the prediction or with null.
            snpOutputClusterModel.m_data[snp].m_predictedCenterXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_predictedCenterXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_predictedCenterYY = new double[2];

            // A value of -1 in component 0 marks a genotype with no local center; this method and
            // MissingClusterPositionHeuristics test only component 0.
            ClusterVectors foundCenter = new ClusterVectors(
                new double[] { -1, -1 }, new double[] { -1, -1 }, new double[] { -1, -1 });

            // Each automatically found cluster contributes the local mean of its genotype label. A
            // label shared by several clusters just copies the same mean again.
            int numClusters = snpOutputClusterModel.m_data[snp].m_numAutoClusters;
            for (int i = 0; i < numClusters; i++)
            {
                // A label's local mean is used only when that genotype has points. The XX and YY
                // counts checked here are the local counts in num, which, like lmean, are never
                // swapped by the call order.
                if (num.XX != 0
                    && snpOutputClusterModel.m_data[snp].m_clusterAlleleIdentification[i] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE1)
                {
                    foundCenter.XX[0] = lmean.XX[0];
                    foundCenter.XX[1] = lmean.XX[1];
                }
                else if (snpOutputClusterModel.m_data[snp].m_numberOfPointsXY != 0
                    && snpOutputClusterModel.m_data[snp].m_clusterAlleleIdentification[i] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE2)
                {
                    foundCenter.XY[0] = lmean.XY[0];
                    foundCenter.XY[1] = lmean.XY[1];
                }
                else if (num.YY != 0
                    && snpOutputClusterModel.m_data[snp].m_clusterAlleleIdentification[i] == (int)MixtureIdentification.MixIdentification.MIX_ALLELE2_ALLELE2)
                {
                    foundCenter.YY[0] = lmean.YY[0];
                    foundCenter.YY[1] = lmean.YY[1];
                }
            }

            // Missing flags are taken before the heuristics fill in positions, so centers placed
            // by the heuristics are not blended with local data below.
            bool isMissingXX = foundCenter.XX[0] == -1;
            bool isMissingXY = foundCenter.XY[0] == -1;
            bool isMissingYY = foundCenter.YY[0] == -1;
            // The heuristics update foundCenter in place, using the global means in mean when only
            // one cluster was found.
            MissingClusterPositionHeuristics(numClusters, foundCenter, mean);
            predicted = new ClusterVectors();
            // Prediction combines the global means with the found centers. A false result leads to
            // the else branch, which stores null centers.
            if (Clustering.PredictionOfClusterCenters(mean.XX, mean.XY, mean.YY, foundCenter.XX, foundCenter.XY, foundCenter.YY,
                                                 ref predicted.XX, ref predicted.XY, ref predicted.YY))
            {
                // Each genotype that had a local center is blended with it: the prediction is
                // weighted by totalNum and the local mean by localClusterWeight times num.
                // Example: totalNum.XX = 100, predicted 0.5, weight 2, num.XX = 50 and local 0.8
                // give (50 + 80) / (100 + 100) = 0.65.
                if (!isMissingXX)
                {
                    predicted.XX[0] = (totalNum.XX * predicted.XX[0] + localClusterWeight * num.XX * foundCenter.XX[0])
                                      / (totalNum.XX + localClusterWeight * num.XX);
                    predicted.XX[1] = (totalNum.XX * predicted.XX[1] + localClusterWeight * num.XX * foundCenter.XX[1])
                                      / (totalNum.XX + localClusterWeight * num.XX);
                }
                // XY uses the same blend. Its local center needed m_numberOfPointsXY, set from
                // num.XY by the pooling step, to be non-zero.
                if (!isMissingXY)
                {
                    predicted.XY[0] = (totalNum.XY * predicted.XY[0] + localClusterWeight * num.XY * foundCenter.XY[0])
                                      / (totalNum.XY + localClusterWeight * num.XY);
                    predicted.XY[1] = (totalNum.XY * predicted.XY[1] + localClusterWeight * num.XY * foundCenter.XY[1])
                                      / (totalNum.XY + localClusterWeight * num.XY);
                }
                // YY follows the same rule, with num.YY taken from the local counts before any
                // call-order swap.
                if (!isMissingYY)
                {
                    predicted.YY[0] = (totalNum.YY * predicted.YY[0] + localClusterWeight * num.YY * foundCenter.YY[0])
                                      / (totalNum.YY + localClusterWeight * num.YY);
                    predicted.YY[1] = (totalNum.YY * predicted.YY[1] + localClusterWeight * num.YY * foundCenter.YY[1])
                                      / (totalNum.YY + localClusterWeight * num.YY);
                }
                // The model entry keeps the same array instances that are returned through
                // predicted.
                snpOutputClusterModel.m_data[snp].m_predictedCenterXX = predicted.XX;
                snpOutputClusterModel.m_data[snp].m_predictedCenterXY = predicted.XY;
                snpOutputClusterModel.m_data[snp].m_predictedCenterYY = predicted.YY;
            }
            else
            {
                // When prediction fails, the model records no predicted centers at all.
                snpOutputClusterModel.m_data[snp].m_predictedCenterXX = null;
                snpOutputClusterModel.m_data[snp].m_predictedCenterXY = null;
                snpOutputClusterModel.m_data[snp].m_predictedCenterYY = null;
            }
        }

        /// <summary>
        /// This function tries to overcome the problem when a cluster is missing by trying to find some
        /// sensible way to recover what the missing cluster should be.  In the past missing cluster
        /// positions could be tritying to be predicted and this would run the risk of having FAM and ROX negative
        /// values.  The new heuritics are described in detail in the code but they are basically attempt to
        /// move the missing cluster to the other cluster centroid in either radius or angle or both to
        /// determin the new position for the missing cluster
        /// </summary>
        /// <param name="numClusters">int</param>
        /// <param name="foundCenter">Cluster Vectors</param>
        /// <param name="mean">Cluster Vectors</param>
        /// <returns>eAnalysisERROR value</returns>
        private eAnalysisERROR MissingClusterPositionHeuristics(int numClusters, ClusterVectors foundCenter, ClusterVectors mean)
        {
            // Only numClusters of 1 or 2 moves anything. For any other count, or when no branch
            // matches, foundCenter is returned unchanged, and the result is always
            // ANALYSIS_ERR_NONE.
            eAnalysisERROR nRetVal = eAnalysisERROR.ANALYSIS_ERR_NONE;
            bool isMissingXX = (foundCenter.XX[0] == -1);
            bool isMissingXY = (foundCenter.XY[0] == -1);
            bool isMissingYY = (foundCenter.YY[0] == -1);
            // With two clusters, only the first missing center in the order XX, YY, XY is filled.
            // It is built from the polar forms of the two found centers, and mean is not used.
            if (numClusters == 2)
            {
                //
                // if it is XX cluster that is missing, assume it's located on the ray from
                // straight line from origin thru XY and YY.   Then move XX so that midpoint
                // between it and YY is on XY ray.  this corresponds to the assumption that
                // XX and YY are equilateral about XY in radial space
                //
                if (isMissingXX)
                {
                    double[] _xyPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.XY);
                    double[] _yyPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.YY);

                    double[] _xxPolarCoordinates = new double[2];
                    // XX's component 0 mirrors YY's about XY's, and component 1 is copied from YY.
                    // Example: XY 0.6 and YY 0.9 give XX 0.6 - 0.3 = 0.3.
                    _xxPolarCoordinates[0] = _xyPolarCoordinates[0] - (_yyPolarCoordinates[0] - _xyPolarCoordinates[0]);
                    _xxPolarCoordinates[1] = _yyPolarCoordinates[1];

                    foundCenter.XX = Clustering.ConvertToCartesianCoordinates(_xxPolarCoordinates);
                }

                //
                // if it is YY cluster that is missing, assume it's located on the ray from
                // straight line from origin thru XY and XX.   Then move YY so that midpoint
                // between it and XX is on XY ray.  this corresponds to the assumption that
                // XX and YY are equilateral about XY in radial space
                //
                else if (isMissingYY)
                {
                    double[] _xyPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.XY);
                    double[] _xxPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.XX);

                    double[] _yyPolarCoordinates = new double[2];
                    // This mirrors the XX branch: YY's component 0 is XX's reflected about XY's,
                    // so XY 0.6 and XX 0.3 give 0.9, and component 1 is copied from XX.
                    _yyPolarCoordinates[0] = _xyPolarCoordinates[0] + (_xyPolarCoordinates[0] - _xxPolarCoordinates[0]);
                    _yyPolarCoordinates[1] = _xxPolarCoordinates[1];
                    foundCenter.YY = Clustering.ConvertToCartesianCoordinates(_yyPolarCoordinates);
                }

                //
                // if it is XY cluster that is missing, assume it's located on the ray half way between
                // YY and XX, and at 70% the radius between YY and XX
                //
                else if (isMissingXY)
                {
                    double[] _yyPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.YY);
                    double[] _xxPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.XX);
                    double[] _xyPolarCoordinates = new double[2];
                    // XY takes the average of XX and YY in component 0, and 1.4 times their
                    // average, which is 0.7 times their sum, in component 1. Example: component 1
                    // values of 1.0 and 1.2 give 2.2 * 0.7 = 1.54.
                    _xyPolarCoordinates[0] = (_xxPolarCoordinates[0] + _yyPolarCoordinates[0]) * 0.5;
                    _xyPolarCoordinates[1] = (_xxPolarCoordinates[1] + _yyPolarCoordinates[1]) * 0.5 * 1.4;
                    foundCenter.XY = Clustering.ConvertToCartesianCoordinates(_xyPolarCoordinates);
                }
            }
            else if (numClusters == 1)
            {
                //
                // this case is harder.  if the missing cluster is YY, we predict that the found XX cluster is on
                // the other side of the center of the whole cluster.  we are going to move the XX cluster to the
                // on the ray from the center.  Then we are going to set center of that ray to 70% percent of the
                // distance then move the YY cluster to the ray coming out of the center again.  This does not
                // corresponds to any physical model, but seems to work pretty well in practive.
                //
                if (!isMissingXX)
                {
                    // With one cluster, the first found center in the order XX, YY, XY is kept,
                    // and the other two are built from it and the global means in mean. Here XY
                    // takes the global XY's component 0 and 1.4 times XX's component 1. YY mirrors
                    // XX's component 0 about the global XY and copies XX's component 1. Example:
                    // global XY 0.7 and XX 0.4 give YY 1.0.
                    double[] _centerPolarCoordinates = Clustering.ConvertToPolarCoordinates(mean.XY);
                    double[] _yyPolarCoordinates = Clustering.ConvertToPolarCoordinates(mean.YY);
                    double[] _xxPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.XX);

                    double[] _xyPolarCoordinates = new double[2];
                    _xyPolarCoordinates[0] = _centerPolarCoordinates[0];
                    _xyPolarCoordinates[1] = _xxPolarCoordinates[1] * 1.4;

                    double[] _yyZPolarCoordinates = new double[2];
                    _yyZPolarCoordinates[0] = _centerPolarCoordinates[0] + (_centerPolarCoordinates[0] - _xxPolarCoordinates[0]);
                    _yyZPolarCoordinates[1] = _xxPolarCoordinates[1];

                    foundCenter.XY = Clustering.ConvertToCartesianCoordinates(_xyPolarCoordinates);
                    foundCenter.YY = Clustering.ConvertToCartesianCoordinates(_yyZPolarCoordinates);
                }
                else if (!isMissingYY)
                {
                    // In this branch _xxPolarCoordinates holds the polar form of mean.YY. The new
                    // XX's component 0 works out to twice the global XY's component 0 minus the
                    // global YY's, and XX copies YY's component 1. XY takes the global XY's
                    // component 0 and 1.4 times YY's component 1.
                    double[] _centerPolarCoordinates = Clustering.ConvertToPolarCoordinates(mean.XY);
                    double[] _xxPolarCoordinates = Clustering.ConvertToPolarCoordinates(mean.YY);
                    double[] _yyPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.YY);

                    double[] _xyPolarCoordinates = new double[2];
                    _xyPolarCoordinates[0] = _centerPolarCoordinates[0];
                    _xyPolarCoordinates[1] = _yyPolarCoordinates[1] * 1.4;

                    double[] _xxZPolarCoordinates = new double[2];
                    _xxZPolarCoordinates[0] = _centerPolarCoordinates[0] - (_xxPolarCoordinates[0] - _xyPolarCoordinates[0]);
                    _xxZPolarCoordinates[1] = _yyPolarCoordinates[1];

                    foundCenter.XY = Clustering.ConvertToCartesianCoordinates(_xyPolarCoordinates);
                    foundCenter.XX = Clustering.ConvertToCartesianCoordinates(_xxZPolarCoordinates);
                }
                else if (!isMissingXY)
                {
                    // Component 0 of the new XX and YY reduces algebraically to the component 0 of
                    // the global XX and YY means. Both take 0.707 times XY's component 1, so an XY
                    // component of 1.0 puts both at 0.707.
                    double[] _xx2PolarCoordinates = Clustering.ConvertToPolarCoordinates(mean.XX);
                    double[] _yy2PolarCoordinates = Clustering.ConvertToPolarCoordinates(mean.YY);
                    double[] _xyPolarCoordinates = Clustering.ConvertToPolarCoordinates(foundCenter.XY);
                    double[] _xxZPolarCoordinates = new double[2];
                    _xxZPolarCoordinates[0] = _xyPolarCoordinates[0] - (_xyPolarCoordinates[0] - _xx2PolarCoordinates[0]);
                    _xxZPolarCoordinates[1] = _xyPolarCoordinates[1] * 0.707;
                    double[] _yyZPolarCoordinates = new double[2];
                    _yyZPolarCoordinates[0] = _xyPolarCoordinates[0] + (_yy2PolarCoordinates[0] - _xyPolarCoordinates[0]);
                    _yyZPolarCoordinates[1] = _xyPolarCoordinates[1] * 0.707;
                    foundCenter.XX = Clustering.ConvertToCartesianCoordinates(_xxZPolarCoordinates);
                    foundCenter.YY = Clustering.ConvertToCartesianCoordinates(_yyZPolarCoordinates);
                }
            }
            return nRetVal;
        }

        /// <summary>
        /// Reset output data of an assay whose cluster ellipses overlap
        /// </summary>
        /// <param name="snp">int</param>
        /// <param name="numPoints">int</param>
        /// <param name="snpOutputClusterModel">C2DClusterModel</param>
        /// <param name="snpClusterNumber">C1DInt</param>
        /// <param name="snpClusterConfidence">C1DDouble</param>
        private void ResetOutputDataForOverlapEllipses(int snp, int numPoints, C2DClusterModel snpOutputClusterModel,
                                                       C1DInt snpClusterNumber, C1DDouble snpClusterConfidence)
        {
            // Every point not marked NTC, including already-called ones, becomes NO_CALL with zero
            // confidence; NTC points keep their label and confidence. Indices 0 to numPoints - 1
            // are walked directly, so numPoints must not exceed the label and confidence arrays.
            for (int nPtIndex = 0; nPtIndex < numPoints; nPtIndex++)
            {
                if (snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] != (int)MixtureIdentification.MixIdentification.MIX_NTC)
                {
                    snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] = (int)MixtureIdentification.MixIdentification.MIX_NO_CALL;
                    snpOutputClusterModel.m_data[snp].m_autoCallConfidence[nPtIndex] = 0;
                }
            }

            // Axes and predicted centers are replaced by new two-element arrays, which C# fills
            // with zeros. The stored point counts are not touched.
            snpOutputClusterModel.m_data[snp].m_majorAxisXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_majorAxisXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_majorAxisYY = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_minorAxisYY = new double[2];
            snpOutputClusterModel.m_data[snp].m_predictedCenterXX = new double[2];
            snpOutputClusterModel.m_data[snp].m_predictedCenterXY = new double[2];
            snpOutputClusterModel.m_data[snp].m_predictedCenterYY = new double[2];
            for (int i = 0; i < 2; i++)
            {
                snpOutputClusterModel.m_data[snp].m_majorAxisXY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_minorAxisXY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_majorAxisXX[i] = 0;
                snpOutputClusterModel.m_data[snp].m_minorAxisXX[i] = 0;
                snpOutputClusterModel.m_data[snp].m_majorAxisYY[i] = 0;
                snpOutputClusterModel.m_data[snp].m_minorAxisYY[i] = 0;
            }

            // As in InitializeOutputDataForNoClusters, the assay's confidence, cluster count and
            // cluster number drop to zero.
            snpClusterConfidence.m_data[snp] = 0;
            snpOutputClusterModel.m_data[snp].m_numAutoClusters = 0;
            snpClusterNumber.m_data[snp] = 0;
        }

        /// <summary>
        /// Relabel the points by the highest confidence against the predicted centers and
        /// compute the mean confidence of the assay
        /// </summary>
        /// <param name="snp">int</param>
        /// <param name="assayChambersIterator">AssayChambersIterator</param>
        /// <param name="snpRatioData">C1D2DDouble</param>
        /// <param name="snpOutputClusterModel">C2DClusterModel</param>
        /// <param name="snpClusterConfidence">C1DDouble</param>
        /// <param name="pool">ClusterMatrices</param>
        /// <param name="predicted">ClusterVectors</param>
        private void OneStepFuzzyClusteringForKMeans(int snp, AssayChambersIterator assayChambersIterator, C1D2DDouble snpRatioData, C2DClusterModel snpOutputClusterModel,
                                                     C1DDouble snpClusterConfidence, ClusterMatrices pool, ClusterVectors predicted)
        {
            // Only XX, XY, YY and NO_CALL points are rescored. NTC and other labels keep their
            // label and confidence and stay out of the average, but nPtIndex still advances for
            // them to remain aligned with the iterator.
            double sumConfidence = 0;
            int numCalledPoints = 0;
            int nPtIndex = 0;
            foreach (Point point in assayChambersIterator)
            {
                int nXIndex = point.X;
                int nYIndex = point.Y;
                int label = snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex];
                if (label == (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE1
                    || label == (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE2
                    || label == (int)MixtureIdentification.MixIdentification.MIX_ALLELE2_ALLELE2
                    || label == (int)MixtureIdentification.MixIdentification.MIX_NO_CALL)
                {
                    // Ratios are read in the same ROX, FAM order used to build the local means.
                    double rox = snpRatioData.m_data[(int)AssayFamily.ROX].m_data[nXIndex, nYIndex];
                    double fam = snpRatioData.m_data[(int)AssayFamily.FAM].m_data[nXIndex, nYIndex];
                    // Each point is scored against all three genotypes using the predicted centers
                    // and the pooled, unswapped covariances.
                    double confidenceXX = Clustering.AutoCallConfidenceBasedOnCenters(rox, fam, (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE1,
                        predicted.XX, predicted.XY, predicted.YY, pool.XX, pool.XY, pool.YY);
                    double confidenceXY = Clustering.AutoCallConfidenceBasedOnCenters(rox, fam, (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE2,
                        predicted.XX, predicted.XY, predicted.YY, pool.XX, pool.XY, pool.YY);
                    double confidenceYY = Clustering.AutoCallConfidenceBasedOnCenters(rox, fam, (int)MixtureIdentification.MixIdentification.MIX_ALLELE2_ALLELE2,
                        predicted.XX, predicted.XY, predicted.YY, pool.XX, pool.XY, pool.YY);
                    double maxConfidence = Math.Max(Math.Max(confidenceXX, confidenceXY), confidenceYY);
                    // Ties go to the first match in the order XX, XY, YY, because equal
                    // confidences pass the earliest equality test.
                    if (maxConfidence == confidenceXX)
                    {
                        snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] = (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE1;
                    }
                    else if (maxConfidence == confidenceXY)
                    {
                        snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] = (int)MixtureIdentification.MixIdentification.MIX_ALLELE1_ALLELE2;
                    }
                    else if (maxConfidence == confidenceYY)
                    {
                        snpOutputClusterModel.m_data[snp].m_pointLabels[nPtIndex] = (int)MixtureIdentification.MixIdentification.MIX_ALLELE2_ALLELE2;
                    }
                    // The winning confidence is stored in every case, including for a former
                    // NO_CALL point that now gets a genotype.
                    snpOutputClusterModel.m_data[snp].m_autoCallConfidence[nPtIndex] = maxConfidence;
                    sumConfidence += snpOutputClusterModel.m_data[snp].m_autoCallConfidence[nPtIndex];
                    numCalledPoints++;
                }
                nPtIndex++;
            }

            // Assay confidence is the mean over scored points, so 0.9, 0.6 and 0.3 give 0.6; with
            // no scored points it is 0.
            if (numCalledPoints > 0)
            {
                snpClusterConfidence.m_data[snp] = sumConfidence / numCalledPoints;
            }
            else
            {
                snpClusterConfidence.m_data[snp] = 0;
            }
        }

        /// <summary>
        /// Get cluster center from k-Mean algorithm, when insufficient clusters are produced
        /// transfer to database, produce new cluster centers and apply new results to k-Mean
        /// algorithm run it again
        /// </summary>
        /// <param name="assayClassifiers">Assay classify</param>
        /// <param name="snpOutputClusterModel">C2DClusterModel</param>
        /// <param name="snpPanelMatchingScore">C1DDouble</param>
        /// <param name="snpPanelMeanMatchingScore">C1DDouble</param>
        /// <param name="snpPanelPercentUsed">C1DDouble</param>
        private void DatabaseSpaceToChipRunSpaceMatching(AssayClassifiers assayClassifiers, C2DClusterModel snpOutputClusterModel, C1DDouble snpPanelMatchingScore,
                                                                        C1DDouble snpPanelMeanMatchingScore, C1DDouble snpPanelPercentUsed)
        {
            // The two passes run in a fixed order. The first runs without a matching score, while
            // the second hands snpPanelMatchingScore, which the first pass passed to
            // CalculateMatchingScore, to GetClusterCenters and GetDatabaseClusterCenters.
            bool firstPass = true;
            OnePassDatabaseSpaceToChipRunSpaceMatching(assayClassifiers, snpOutputClusterModel,
                snpPanelMatchingScore, snpPanelMeanMatchingScore, snpPanelPercentUsed, firstPass);
            firstPass = false;
            OnePassDatabaseSpaceToChipRunSpaceMatching(assayClassifiers, snpOutputClusterModel,
                snpPanelMatchingScore, snpPanelMeanMatchingScore, snpPanelPercentUsed, firstPass);
        }

        /// <summary>
        /// Runs one matching pass. Cluster centers are gathered, an affine map A, B is fitted in
        /// closed form and stored on the classifiers, and database centers are fetched afterwards.
        /// Matching scores are then computed, and on the second pass the panel averages are
        /// refreshed.
        /// </summary>
        private void OnePassDatabaseSpaceToChipRunSpaceMatching(AssayClassifiers assayClassifiers, C2DClusterModel snpOutputClusterModel,
                                                                        C1DDouble snpPanelMatchingScore, C1DDouble snpPanelMeanMatchingScore, C1DDouble snpPanelPercentUsed,
                                                                        bool firstPass = true)
        {
            // On the first pass GetClusterCenters receives null in place of the matching score.
            Tuple<int, double[], double[], double[], double[], int[], int[]> clusterCenters = null;
            if (firstPass)
            {
                clusterCenters = GetClusterCenters(assayClassifiers, snpOutputClusterModel, null);
            }
            else
            {
                clusterCenters = GetClusterCenters(assayClassifiers, snpOutputClusterModel, snpPanelMatchingScore);
            }
            // Item1 is the point count, used again below for the percent used; Item2 to Item5 feed
            // the affine fit.
            int numberOfPoints = clusterCenters.Item1;
            double[] XX = clusterCenters.Item2;
            double[] XY = clusterCenters.Item3;
            double[] ROX = clusterCenters.Item4;
            double[] FAM = clusterCenters.Item5;

            Tuple<double[,], double[]> affineMatrix = CalculateAffineParametersInClosedForm(numberOfPoints, XX, XY, ROX, FAM);
            //if affine calculation fails return current values.
            if (affineMatrix == null)
                return;
            double[,] A = affineMatrix.Item1;
            double[] B = affineMatrix.Item2;
            // The transform is stored on assayClassifiers before GetDatabaseClusterCenters is
            // called below.
            SetAffineTransformationToDatabase(assayClassifiers, A, B);

            Tuple<double[], double[]> databaseClusterCenters = null;
            if (firstPass)
            {
                databaseClusterCenters = GetDatabaseClusterCenters(assayClassifiers, snpOutputClusterModel, null);
            }
            else
            {
                databaseClusterCenters = GetDatabaseClusterCenters(assayClassifiers, snpOutputClusterModel, snpPanelMatchingScore);
            }
            XX = databaseClusterCenters.Item1;
            XY = databaseClusterCenters.Item2;
            // On the second pass, every assay's percent used and mean score are first preset to
            // -1. They stay -1 if snpPanelMatchingScore is null and the averaging block is
            // skipped. The assay count here comes from Dim[0] of snpPanelMeanMatchingScore.
            if (!firstPass && snpPanelPercentUsed != null && snpPanelMeanMatchingScore != null)
            {
                int numberOfAssays = (int)snpPanelMeanMatchingScore.Dim[0];
                for (int i = 0; i < numberOfAssays; i++)
                {
                    snpPanelPercentUsed.m_data[i] = -1;
                    snpPanelMeanMatchingScore.m_data[i] = -1;
                }
            }
            // Scoring runs after the presets, with the pass flag passed on.
            CalculateMatchingScore(assayClassifiers, snpOutputClusterModel, snpPanelMatchingScore, firstPass);
            if (!firstPass && snpPanelMatchingScore != null && snpPanelPercentUsed != null && snpPanelMeanMatchingScore != null)
            {
                // Assay and sample counts come from the chip-wide iterator here, not from Dim[0]
                // as above.
                ChipAssaysIterator chipIterator = ChipAssaysIterator;
                int numberOfAssays = chipIterator.NumberOfAssays;
                int numberOfSamplesPerAssay = chipIterator.NumberOfSamplesPerAssay;
                // Percent used is the same for every assay: numberOfPoints / 3 /
                // numberOfSamplesPerAssay, so 240 points with 96 samples per assay give 0.833.
                double averagePercentUsed = (double)numberOfPoints / 3.0 / numberOfSamplesPerAssay;
                for (int index = 0; index < numberOfAssays; index++)
                {
                    snpPanelPercentUsed.m_data[index] = averagePercentUsed;
                }

                // Only strictly positive scores count toward the mean, so 0 and -1 entries are
                // skipped. Scores 0.8, 0, 0.6 and -1 give 1.4 / 2 = 0.7, which is then written to
                // every assay.
                double averageMatchingScoreSum = 0;
                int numberOfMatchingScores = 0;
                for (int index = 0; index < numberOfAssays; index++)
                {
                    if (snpPanelMatchingScore.m_data[index] > 0)
                    {
                        averageMatchingScoreSum += snpPanelMatchingScore.m_data[index];
                        numberOfMatchingScores++;
                    }
                }
                double averageMatchingScore = averageMatchingScoreSum / numberOfMatchingScores;
                for (int index = 0; index < numberOfAssays; index++)
                {
                    snpPanelMeanMatchingScore.m_data[index] = averageMatchingScore;
                }
            }
        }
        #endregion
    }
}

/*
 * Holds ChamberFinder's private helper types, enums and delegates, plus two groups of working
 * methods. The first group turns per-cycle, per-assay, per-call sums of x², y² and x·y into
 * variances and a covariance. It then turns those into the major and minor axis vectors of each
 * cluster's covariance ellipse, written into clusterTrajCovarianceAxes.
 * CalculateTrajectoryCovarianceFromSufficientStatistics must run before
 * SetupTrajectorCovarianceEllipseMajorMinorAxes, because the second reads the values the first
 * converts in place. The second group maps clustering calls to SNP definition calls and to text:
 * SetupTranslationIndex sets the shared isCallOrderSwitch flag, which
 * TranslateSNPCallsFromClusteringToSNPDefinition then reads to decide whether XX and YY swap.
 */
using DotNetMatrix;
using System;
using System.Collections;
using System.Collections.Generic;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.ErrorHandle;
using static Pelmemex.VelnoRia.AnalysisEngine.Framework.AnalysisPropertyLabelConstants;
using static Pelmemex.VelnoRia.AnalysisEngine.Framework.AnalysisDataLabelConstants;
using Pelmemex.VelnoRia.AnalysisEngine.GridRegistration;
using Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms;
using Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm;
using Pelmemex.VelnoRia.Common;
using AnalysisDataType = Pelmemex.VelnoRia.DataModel.AnalysisDataType;


namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        private string szLastBaselineRemoveMethod = "";
        private double dLastQualityScore = -1;
        private readonly string strProcessMessages = "Extracting amplification data...";
        private readonly string strPrimaryMessages = "Extracting primary data...";
        private readonly string strSecondaryMessages = "Extracting secondary data...";
        private List<int> shotIndexesToProcess = new List<int>();

        private Hashtable referenceSample_dCtReagentHashTable = new Hashtable();
        private Hashtable referenceSampleReagentReplicatedLocationsHashTable = new Hashtable();
        private double rawGlobalNTCX = double.MinValue;
        private double rawGlobalNTCY = double.MinValue;

        public enum CNVCallAlgorithm
        {
            Rounding,
            BayesianDecisionTheory,
            VariationalBayesClustering
        }

        #region Private types

        private class ReferenceMeanCt
        {
            public double MeanOfAllMeanCtValues { get; set; }
            public double MeanOfAllMeanCtQualities { get; set; }
            public string PassCount { get; set; }
            public string UsedCount { get; set; }
        }

        private class ReferenceSampleDeltaCtReagent
        {
            public int N { get; set; }
            public double referencedCt { get; set; }
            public double referenceQuality { get; set; }
            public string ddCtTotalReferenceCount { get; set; }
            public string ddCtPassReferenceCount { get; set; }
            public string ddCtUsedReferenceCount { get; set; }
        }

        private class ChamberIndices
        {
            public int X { get; set; }
            public int Y { get; set; }

            public ChamberIndices(int X, int Y)
            {
                this.X = X;
                this.Y = Y;
            }
        }

        private class SampleCalibratorData
        {
            public double MeanE { get; set; }
            public double MeanCq { get; set; }
            public double MeanCqQuality { get; set; }
            public double CalibratorFactor { get; set; }
        }

        /// <summary>
        /// With [Flags] these bit values combine, so Pass | Manual is 3. Because Fail is 0 it means
        /// no bit set, and HasFlag(Fail) is true for every value, so Fail has to be tested by
        /// equality with 0.
        /// </summary>
        [Flags]
        private enum RTCallTypes
        {
            Fail = 0,
            Pass = 1,
            Manual = 2,
            Invalid = 4,
            Propagation = 8
        }

        private enum ProjectionDirection
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Holds one count per genotype cluster (XX, XY and YY). The parameterless constructor
        /// leaves all three at 0.
        /// </summary>
        private class ClusterNumbers
        {
            public int XX;
            public int XY;
            public int YY;

            public ClusterNumbers() { }
            public ClusterNumbers(int XX, int XY, int YY)
            {
                this.XX = XX;
                this.XY = XY;
                this.YY = YY;
            }
        }

        /// <summary>
        /// Holds one double per genotype cluster, and the parameterless constructor leaves all
        /// three at 0.
        /// </summary>
        private class ClusterScalars
        {
            public double XX;
            public double XY;
            public double YY;

            public ClusterScalars() { }

            public ClusterScalars(double XX, double XY, double YY)
            {
                this.XX = XX;
                this.XY = XY;
                this.YY = YY;
            }
        }

        /// <summary>
        /// The default constructor gives each cluster a two-element array. The other constructor
        /// stores the given arrays by reference, so later changes to those arrays show through
        /// here.
        /// </summary>
        private class ClusterVectors
        {
            public double[] XX;
            public double[] XY;
            public double[] YY;

            public ClusterVectors()
            {
                XX = new double[2];
                XY = new double[2];
                YY = new double[2];
            }

            public ClusterVectors(double[] XX, double[] XY, double[] YY)
            {
                this.XX = XX;
                this.XY = XY;
                this.YY = YY;
            }
        }

        /// <summary>
        /// The default constructor gives each cluster a 2 by 2 array. The other constructor keeps
        /// references to the arrays it is given.
        /// </summary>
        private class ClusterMatrices
        {
            public double[,] XX;
            public double[,] XY;
            public double[,] YY;

            public ClusterMatrices()
            {
                XX = new double[2, 2];
                XY = new double[2, 2];
                YY = new double[2, 2];
            }

            public ClusterMatrices(double[,] XX, double[,] XY, double[,] YY)
            {
                this.XX = XX;
                this.XY = XY;
                this.YY = YY;
            }
        }

        /// <summary>
        /// KMeans shares its underlying value with K_Means, so the two compare equal and a switch
        /// may list only one of them.
        /// </summary>
        private enum GenotypingClusteringMethod
        {
            K_Means,
            KMeans = K_Means,
            Variational_Bayes
        };

        private delegate bool AssayDelegate(int snp, AssayChambersIterator assayChambersIterator);

        private DateTime startTime = DateTime.MinValue;

        private delegate bool SampleDelegate(int sample, SampleChambersIterator sampleChambersIterator);

        #endregion

        public delegate void ReportProgressDelegate(int n, string s);

        public delegate bool CancellationPendingDelegate();

        /// <summary>
        /// Target is an alias of Sample (both 0), so Reagent is the only other distinct value.
        /// </summary>
        private enum DeltaCtCalculateTypes { Sample, Reagent, Target = Sample } ;

        #region TrajectoryCovarianceEllipseFunctions

        /// <summary>
        /// Converts raw sums into central second moments in place. On entry, covariance[k, a, c,
        /// 0..2] must hold the sums of x², y² and x·y over the N[a, c] points of call c of assay a
        /// at cycle k, and clusterTraj must hold the matching means. Each sum is divided by N and
        /// the product of the means is subtracted: a sum of x² of 20 over N = 4 with mean x 2 gives
        /// 20/4 − 2·2 = 1. Entries with N of 0 are not touched, which avoids a division by zero.
        /// </summary>
        private void CalculateTrajectoryCovarianceFromSufficientStatistics(AnalysisDataType.C2D2DDouble clusterTraj, int numberOfAssays, int numberOfCalls, int[,] N, double[,,,] covariance)
        {
            for (int a = 0; a < numberOfAssays; ++a)
            {
                for (int c = 0; c < numberOfCalls; ++c)
                {
                    // The cycle count comes from m_iNumShoots, and the same point count N[a, c] is
                    // used at every cycle.
                    for (int k = 0; k < m_iNumShoots; ++k)
                    {
                        if (N[a, c] != 0)
                        {
                            double clusterX = clusterTraj.m_data[k, a].m_data[c, 0];
                            double clusterY = clusterTraj.m_data[k, a].m_data[c, 1];
                            covariance[k, a, c, 0] = covariance[k, a, c, 0] / N[a, c] - clusterX * clusterX;
                            covariance[k, a, c, 1] = covariance[k, a, c, 1] / N[a, c] - clusterY * clusterY;
                            covariance[k, a, c, 2] = covariance[k, a, c, 2] / N[a, c] - clusterX * clusterY;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after CalculateTrajectoryCovarianceFromSufficientStatistics has converted the sums.
        /// For every cycle, assay and call it derives the ellipse axes and stores them in
        /// clusterTrajCovarianceAxes.
        /// </summary>
        private void SetupTrajectorCovarianceEllipseMajorMinorAxes(double[,,,] covariance, int numberOfAssays, int numberOfCalls, int numberOfSpatialDimensions, AnalysisDataType.C2D2DDouble clusterTrajCovarianceAxes)
        {
            for (int a = 0; a < numberOfAssays; ++a)
            {
                for (int c = 0; c < numberOfCalls; ++c)
                {
                    for (int k = 0; k < m_iNumShoots; ++k)
                    {
                        Tuple<GeneralMatrix, GeneralMatrix> axisVectors = CalculateCovarianceEllipseGeometry(covariance, k, a, c);
                        SetTrajectorCovarianceEllipseMajorMinorAxes(axisVectors, k, a, c, numberOfSpatialDimensions, clusterTrajCovarianceAxes);
                    }
                }
            }
        }

        /// <summary>
        /// Reads variance x (slot 0), variance y (slot 1) and the covariance (slot 2) for one
        /// cycle, assay and call. It returns the major and minor axis vectors as 2 by 1 column
        /// matrices.
        /// </summary>
        private Tuple<GeneralMatrix, GeneralMatrix> CalculateCovarianceEllipseGeometry(double[,,,] covariance, int cycleIndex, int assayIndex, int callIndex)
        {
            double s11 = covariance[cycleIndex, assayIndex, callIndex, 0];
            double s22 = covariance[cycleIndex, assayIndex, callIndex, 1];
            double s12 = covariance[cycleIndex, assayIndex, callIndex, 2];

            Tuple<double, double> axisLengths = CalculateMajorMinorAxisLengths(s11, s22, s12);
            double theta = CalculateMajorAxisAngleWithXAxis(s11, s22, s12);

            return CalculateMajorMinorAxisVectors(axisLengths, theta);
        }

        /// <summary>
        /// The lengths are the square roots of the eigenvalues (s11 + s22 ± root) / 2 of the matrix
        /// [[s11, s12], [s12, s22]], where root is the value computed below. For s11 = 4, s22 = 1
        /// and s12 = 0, root is 3, so the major length is √4 = 2 and the minor length is √1 = 1. A
        /// minor eigenvalue that rounds below zero yields NaN from Math.Sqrt.
        /// </summary>
        private Tuple<double, double> CalculateMajorMinorAxisLengths(double s11, double s22, double s12)
        {
            double s11PlusS22 = s11 + s22;
            double axisSignedDifferenceHalved = Math.Sqrt((s11 - s22) * (s11 - s22) + 4.0 * s12 * s12);

            double majorAxisLength = Math.Sqrt((s11PlusS22 + axisSignedDifferenceHalved) / 2.0);
            double minorAxisLength = Math.Sqrt((s11PlusS22 - axisSignedDifferenceHalved) / 2.0);

            return new Tuple<double, double>(majorAxisLength, minorAxisLength);
        }

        /// <summary>
        /// Half of Atan2 gives the major axis angle in radians, within (−π/2, π/2]. With s11 = s22
        /// and s12 &gt; 0, Atan2 returns π/2, so theta is π/4 (the diagonal). With s12 = 0 and s11
        /// &gt; s22, theta is 0.
        /// </summary>
        private double CalculateMajorAxisAngleWithXAxis(double s11, double s22, double s12)
        {
            double theta = 0.5 * Math.Atan2(2 * s12, s11 - s22);

            if (theta > Math.PI)
            {
                theta -= Math.PI;
            }

            return theta;
        }

        /// <summary>
        /// Puts the major length on the x axis and the minor length on the y axis, then rotates
        /// both by theta with a 2 by 2 rotation matrix. The major vector becomes (L·cosθ, L·sinθ)
        /// and the minor vector (−l·sinθ, l·cosθ), perpendicular to it.
        /// </summary>
        private Tuple<GeneralMatrix, GeneralMatrix> CalculateMajorMinorAxisVectors(Tuple<double, double> axisLengths, double theta)
        {
            double majorAxisLength = axisLengths.Item1;
            double minorAxisLength = axisLengths.Item2;

            GeneralMatrix gmMajor = new GeneralMatrix(new double[][] { new double[] { majorAxisLength }, new double[] { 0 } });
            GeneralMatrix gmMinor = new GeneralMatrix(new double[][] { new double[] { 0 }, new double[] { minorAxisLength } });

            double cosTheta = Math.Cos(theta);
            double sinTheta = Math.Sin(theta);

            GeneralMatrix R = new GeneralMatrix(new double[][] { new double[] { cosTheta, -sinTheta }, new double[] { sinTheta, cosTheta } });

            return new Tuple<GeneralMatrix, GeneralMatrix>(R * gmMajor, R * gmMinor);
        }

        /// <summary>
        /// Each call owns a block of numberOfSpatialDimensions rows in the per-cycle, per-assay
        /// matrix. The block's first row holds the major axis as (x, y) and the next row the minor
        /// axis. With two dimensions, call 1 writes rows 2 and 3.
        /// </summary>
        private void SetTrajectorCovarianceEllipseMajorMinorAxes(Tuple<GeneralMatrix, GeneralMatrix> axisVectors, int cycleIndex, int assayIndex, int callIndex, int numberOfSpatialDimensions, AnalysisDataType.C2D2DDouble clusterTrajCovarianceAxes)
        {
            GeneralMatrix majorAxisVector = axisVectors.Item1;
            GeneralMatrix minorAxisVector = axisVectors.Item2;

            clusterTrajCovarianceAxes.m_data[cycleIndex, assayIndex].m_data[callIndex * numberOfSpatialDimensions + 0, 0] = majorAxisVector[0, 0];
            clusterTrajCovarianceAxes.m_data[cycleIndex, assayIndex].m_data[callIndex * numberOfSpatialDimensions + 0, 1] = majorAxisVector[1, 0];
            clusterTrajCovarianceAxes.m_data[cycleIndex, assayIndex].m_data[callIndex * numberOfSpatialDimensions + 1, 0] = minorAxisVector[0, 0];
            clusterTrajCovarianceAxes.m_data[cycleIndex, assayIndex].m_data[callIndex * numberOfSpatialDimensions + 1, 1] = minorAxisVector[1, 0];
        }

        /// <summary>
        /// Return the Euclidean distance between the point (x,y) and (xc,yc)
        /// </summary>
        private double EuclideanDistance(double x, double y, double xc, double yc)
        {
            double dX = x - xc;
            double dY = y - yc;
            return Math.Sqrt(dX * dX + dY * dY);
        }
        #endregion

        /// <summary>
        /// Indicates that the chip run is assay as column.
        /// This should only return true for the old style 48.48 GenotypingApplication, where there
        /// were 48 assays, and where assay/dyetype were located on the NGD as a "Column".
        /// 
        /// For ALL new chemistries and chips, this will return false.
        /// </summary>
        private bool IsAssayAsColumn()
        {
            // Returns true when there is no chip run, and also when the run's reagent mapping
            // method is eMethodA; any other method gives false.
            if (m_chipRun is null)
            {
                return true;
            }

            if (m_chipRun.GetReagentMappingMethod() == ChipDefinition.ChamberInfo.eMappingMethod.eMethodA)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the configured label for the call only when the run's application data is
        /// GenoTypeAppData and the integer is a defined SNPCallDefinition value; otherwise it
        /// returns the text Unknown.
        /// </summary>
        private string SNPEnumCallToString(int enumCall)
        {
            GenoTypeAppData genotypeApplicationData = m_chipRun.ApplicationData as GenoTypeAppData;
            string strCall = "Unknown";
            if (genotypeApplicationData != null && Enum.IsDefined(typeof(SNPCallDefinition), enumCall))
            {
                strCall = genotypeApplicationData.LabelSetup.GetCallLabel((SNPCallDefinition)enumCall);
            }
            return strCall;
        }

        private string SNPEnumCallToConvertedAlleleCalls(int enumCall, string szAllele1Name, string szAllele2Name)
        {
            string result = "Unknown";
            // A leading '>' on an allele name is stripped before use. In the mixed case it also
            // changes which side of the colon the name lands on.
            char SnpsName = ">".ToCharArray()[0];

            // Homozygous first allele: the name is doubled, so both A and >A give A:A, and an
            // empty name gives an empty string.
            if (enumCall == (int)SNPCallDefinition.eMeasurement0)
            {
                // XX
                if (String.IsNullOrEmpty(szAllele1Name))
                {
                    result = "";
                }
                else
                {
                    if (szAllele1Name[0] == SnpsName)
                    {
                        result = szAllele1Name.Remove(0, 1) + ":" + szAllele1Name.Remove(0, 1);
                    }
                    else
                    {
                        result = szAllele1Name + ":" + szAllele1Name;
                    }
                }
            }
            else if (enumCall == (int)SNPCallDefinition.eMeasurement1)
            {
                // Mixed
                if (String.IsNullOrEmpty(szAllele1Name) && String.IsNullOrEmpty(szAllele2Name))
                {
                    // For a mixed call, two empty names give an empty string.
                    result = "";
                }
                else if (String.IsNullOrEmpty(szAllele1Name))
                {
                    // With only the second name, >G gives G: but G gives :G. The branch for only
                    // the first name mirrors this: >A gives :A and A gives A:.
                    if (szAllele2Name[0] == SnpsName)
                    {
                        result = szAllele2Name.Remove(0, 1) + ":";
                    }
                    else
                    {
                        result = ":" + szAllele2Name;
                    }
                }
                else if (String.IsNullOrEmpty(szAllele2Name))
                {
                    if (szAllele1Name[0] == SnpsName)
                    {
                        result = ":" + szAllele1Name.Remove(0, 1);
                    }
                    else
                    {
                        result = szAllele1Name + ":";
                    }
                }
                else
                {
                    // With both names present, the order flips only when both carry '>': >A with
                    // >G gives G:A. Otherwise A with G gives A:G, and a name with a single '>'
                    // prefix keeps its '>'.
                    if (szAllele1Name[0] == SnpsName && szAllele2Name[0] == SnpsName)
                    {
                        result = szAllele2Name.Remove(0, 1) + ":" + szAllele1Name.Remove(0, 1);
                    }
                    else
                    {
                        result = szAllele1Name + ":" + szAllele2Name;
                    }
                }
            }
            else if (enumCall == (int)SNPCallDefinition.eMeasurement2)
            {
                // YY
                if (String.IsNullOrEmpty(szAllele2Name))
                {
                    // Homozygous second allele, built from szAllele2Name the same way as the XX
                    // case.
                    result = "";
                }
                else
                {
                    if (szAllele2Name[0] == SnpsName)
                    {
                        result = szAllele2Name.Remove(0, 1) + ":" + szAllele2Name.Remove(0, 1);
                    }
                    else
                    {
                        result = szAllele2Name + ":" + szAllele2Name;
                    }
                }
            }
            else
            {
                // Any other call, including no template control, falls back to the configured
                // label or Unknown.
                result = SNPEnumCallToString(enumCall);
            }
            return result;
        }


        //
        // when isCallOrderSwitch == false, the cluster order of Allele1 and Allele2 is 0:XX 1:Mixed 2:YY. 
        // when isCallOrderSwitch == true,  the cluster order of Allele1 and Allele2 is 0:YY 1:Mixed 2:XX.
        // The above situation depens on the reagent of first chamber assay. 
        // [Allele1]:[Allele2] == [FAM]:[VIC] or [HEX]:[TAMRA]
        //     isCallOrderSwitch == false
        // [Allele1]:[Allele2] == [VIC]:[FAM] or [TAMRA]:[HEX]
        //     isCallOrderSwitch == true
        private void SetupTranslationIndex()
        {
            // Leaves isCallOrderSwitch unchanged when the application data is not GenoTypeAppData.
            // Otherwise only probe type 0 decides: if its allele label equals Allele1Label the
            // order stays XX, Mixed, YY, and any other label switches it.
            GenoTypeAppData genotypeApplicationData = m_chipRun.ApplicationData as GenoTypeAppData;
            if (genotypeApplicationData != null)
            {
                string szAlleleLabel = genotypeApplicationData.LabelSetup.GetAlleleLabelFromProbeType(m_chipRun.probeTypeArray[0].Name);
                if (szAlleleLabel == genotypeApplicationData.LabelSetup.Allele1Label)
                {
                    isCallOrderSwitch = false;
                }
                else
                {
                    isCallOrderSwitch = true;
                }
            }
        }


        /// <summary>
        /// Keeps no template control and Mixed as they are. It swaps XX and YY when
        /// isCallOrderSwitch is set, so SetupTranslationIndex must run first. Low quality and every
        /// other value become eMeasurementUnknown. For example, with the switch set, a clustering
        /// call of eMeasurement2 comes back as eMeasurement0.
        /// </summary>
        private int TranslateSNPCallsFromClusteringToSNPDefinition(int clusteringCall)
        {
            int newCall = (int)SNPCallDefinition.eMeasurementUnknown;

            if (clusteringCall == (int)SNPCallDefinition.eNoTemplateControl)
            {
                newCall = (int)SNPCallDefinition.eNoTemplateControl;
            }
            else if (clusteringCall == (int)SNPCallDefinition.eMeasurement2) // YY
            {
                if (isCallOrderSwitch)
                {
                    newCall = (int)SNPCallDefinition.eMeasurement0; // XX
                }
                else
                {
                    newCall = (int)SNPCallDefinition.eMeasurement2; // YY
                }
            }
            else if (clusteringCall == (int)SNPCallDefinition.eMeasurement0) // XX
            {
                if (isCallOrderSwitch)
                {
                    newCall = (int)SNPCallDefinition.eMeasurement2; // YY
                }
                else
                {
                    newCall = (int)SNPCallDefinition.eMeasurement0; // XX
                }
            }
            else if (clusteringCall == (int)SNPCallDefinition.eMeasurement1) // Mixed
            {
                newCall = (int)SNPCallDefinition.eMeasurement1;
            }
            else if (clusteringCall == (int)SNPCallDefinition.eLowQuality)
            {
                newCall = (int)SNPCallDefinition.eMeasurementUnknown;
            }
            else
            {
                newCall = (int)SNPCallDefinition.eMeasurementUnknown;
            }

            return newCall;
        }
    }
}

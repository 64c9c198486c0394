using System;

namespace Pelmemex.VelnoRia.DataModel.AnalysisDataType
{
    /// <summary>Intensities found for one chamber: well and background averages and the well position.</summary>
    [Serializable]
    public class CBoxData
    {
        public ushort ave;
        public ushort aveBg;
        public ushort wellx;
        public ushort welly;
        public bool bwellfound;
        public ushort stderrWell;
        public ushort stderrBg;
        public ushort min;

        public CBoxData() { }

        public CBoxData(CBoxData source)
        {
            ave = source.ave;
            aveBg = source.aveBg;
            wellx = source.wellx;
            welly = source.welly;
            bwellfound = source.bwellfound;
            stderrWell = source.stderrWell;
            stderrBg = source.stderrBg;
            min = source.min;
        }
    }

    /// <summary>Chamber intensities for two dyes imaged together.</summary>
    [Serializable]
    public class CTwoDyeBoxData : CBoxData
    {
        public ushort aveSecondDye;
        public ushort stderrWellSecondDye;
        public double percentSpeckleInPrimaryWell;
    }

    /// <summary>Clusters found for one assay (SNP): labels and confidences of its points, cluster centres, axes and predicted centres per genotype.</summary>
    [Serializable]
    public class ClustersInSingleSNP
    {
        public int[] m_pointLabels;
        public double[] m_autoCallConfidence;
        public int m_numAutoClusters;
        public double[][] m_clusterCenter;
        public double m_clusteringConfidence;
        public int[] m_clusterAlleleIdentification;
        public double[] m_majorAxisXX;
        public double[] m_majorAxisXY;
        public double[] m_majorAxisYY;
        public double[] m_minorAxisXX;
        public double[] m_minorAxisXY;
        public double[] m_minorAxisYY;
        public double[] m_predictedCenterXX;
        public double[] m_predictedCenterXY;
        public double[] m_predictedCenterYY;
        public int m_numberOfPointsXX;
        public int m_numberOfPointsXY;
        public int m_numberOfPointsYY;
    }

    /// <summary>Serializable copy of a fitted mixture model (D dimensions, K components).</summary>
    [Serializable]
    public class MixtureModelProxy
    {
        public int D;
        public int K;
        public double[][] DataPoints;
        public int[] DataPointLabels;
        public double[] MixingCoefficients;
        public double[][] Centers;
        public double[][][] Covarainces;
        public double[] nu;
    }

    /// <summary>Known clusters of an assay from the genotyping database.</summary>
    [Serializable]
    public class AssayClusterInfo
    {
        /// <summary>One genotype cluster: its points, centre and pooled covariance.</summary>
        [Serializable]
        public class GenotypeCluster
        {
            public int numPoints;
            public double[] AlleleBasedCenter;
            public double[,] PoolCovariance;
            /// <summary>Sums of the NTC points' two dye values (NTC cluster only).</summary>
            public double ntcSumA1;
            public double ntcSumA2;

            public double[,] GetPoolCovariance()
            {
                return PoolCovariance;
            }

            public bool IsEmptyClusterWithZeroPoints()
            {
                return numPoints == 0;
            }
        }

        public GenotypeCluster A1A1 = new GenotypeCluster();
        public GenotypeCluster A1A2 = new GenotypeCluster();
        public GenotypeCluster A2A2 = new GenotypeCluster();
        public GenotypeCluster NTC = new GenotypeCluster();
        public int NumberOfClusters;
        public double[][] ClusterCenters;
        public Pelmemex.VelnoRia.Common.ImagingProcessing.Clustering.QuadrantCallTypes[] ClusterCalls;
        public double AnalysisCompatibility;
    }
}

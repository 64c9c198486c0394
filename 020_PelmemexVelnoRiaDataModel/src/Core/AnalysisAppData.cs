using System;
using System.Collections.Generic;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// A chip run put together from several original runs (composite genotyping, more samples):
    /// their files, dose-meter readings and where each sits in the combined chamber grid.
    /// </summary>
    [Serializable]
    public class CompositeChipRunData
    {
        public string[] ChipRunFileNames;
        /// <summary>[original run, shot, colour]</summary>
        public double[,,] DoseMeterReadings;
        public int NumOfXOrginalChipRuns = 1;
        public int NumOfYOrginalChipRuns = 1;
        /// <summary>Index of the original run at each position of the grid of original runs.</summary>
        public int[,] ChipRunLocs;
    }

    /// <summary>Sample ID of every chamber, [x, y].</summary>
    [Serializable]
    public class ChipRunSampleIDs
    {
        public string[,] SampleIDs;

        public ChipRunSampleIDs(int numX, int numY)
        {
            SampleIDs = new string[numX, numY];
        }
    }

    /// <summary>Normalisation of one assay's two-dye data: translation, scale and dose meters.</summary>
    [Serializable]
    public class NormalizationInfo
    {
        public double transA1;
        public double transA2;
        public double scaleA1 = 1.0;
        public double scaleA2 = 1.0;
        public double dosemeterRef = 1.0;
        public double dosemeterA1 = 1.0;
        public double dosemeterA2 = 1.0;
    }

    /// <summary>The genotyping database of the assays of a run: known clusters and normalisation per inlet.</summary>
    [Serializable]
    public class AssayClassifiers
    {
        public bool UseDatabase;
        public bool AlignNTCs;
        private readonly Dictionary<int, AssayClusterInfo> m_classifiers = new Dictionary<int, AssayClusterInfo>();
        private readonly Dictionary<int, NormalizationInfo> m_normalizations = new Dictionary<int, NormalizationInfo>();

        /// <summary>The database clusters of the assay at the inlet, or null.</summary>
        public AssayClusterInfo GetClassifierByInletIndex(int inletIndex)
        {
            AssayClusterInfo info;
            return m_classifiers.TryGetValue(inletIndex, out info) ? info : null;
        }

        public void SetClassifier(int inletIndex, AssayClusterInfo info)
        {
            m_classifiers[inletIndex] = info;
        }

        public void UpdateNormalizationOfOneAssay(NormalizationInfo normalizationInfo, int inletIndex)
        {
            m_normalizations[inletIndex] = normalizationInfo;
        }

        public NormalizationInfo GetNormalizationOfOneAssay(int inletIndex)
        {
            NormalizationInfo info;
            return m_normalizations.TryGetValue(inletIndex, out info) ? info : null;
        }
    }

    /// <summary>Application data of a genotyping run.</summary>
    [Serializable]
    public class GenoTypeAppData
    {
        public object LabelSetup;
        public CompositeChipRunData CompositeChipRun;
        public AssayClassifiers ChipRunAssayClassifiers;
    }

    /// <summary>Application data of a real-time (gene expression) run.</summary>
    [Serializable]
    public class RealTimeAppData
    {
        public CompositeChipRunData CompositeChipRun;
    }

    public enum MeltingCurveAnalysisType
    {
        Tm,
        TM = Tm,
        MD,
        GenotypingDiploid,
        GenotypingPolyploid,
    }

    /// <summary>Settings of one kind of melting-curve analysis.</summary>
    [Serializable]
    public class MeltingCurveAnalysis
    {
    }

    [Serializable]
    public class MeltingCurveTMAnalysis : MeltingCurveAnalysis
    {
        public static MeltingCurveTMAnalysis GetDefault() { return new MeltingCurveTMAnalysis(); }
    }

    [Serializable]
    public class MeltingCurveMDAnalysis : MeltingCurveAnalysis
    {
        public static MeltingCurveMDAnalysis GetDefault() { return new MeltingCurveMDAnalysis(); }
    }

    [Serializable]
    public class MeltingCurveGenotypingDiploidAnalysis : MeltingCurveAnalysis
    {
        public static MeltingCurveGenotypingDiploidAnalysis GetDefault() { return new MeltingCurveGenotypingDiploidAnalysis(); }
    }

    [Serializable]
    public class MeltingCurveGenotypingPolyploidAnalysis : MeltingCurveAnalysis
    {
        public static MeltingCurveGenotypingPolyploidAnalysis GetDefault() { return new MeltingCurveGenotypingPolyploidAnalysis(); }
    }

    /// <summary>Application data of a melting-curve run: the chosen analysis and its settings per kind.</summary>
    [Serializable]
    public class MeltingCurveAppData
    {
        public MeltingCurveAnalysisType AnalysisType;
        public CompositeChipRunData CompositeChipRun;
        private readonly Dictionary<MeltingCurveAnalysisType, MeltingCurveAnalysis> m_analyses = new Dictionary<MeltingCurveAnalysisType, MeltingCurveAnalysis>();

        /// <summary>The settings of the current analysis type, or null.</summary>
        public MeltingCurveAnalysis GetAnalysisObject()
        {
            MeltingCurveAnalysis analysis;
            return m_analyses.TryGetValue(AnalysisType, out analysis) ? analysis : null;
        }

        public void SetAnalysisObject(MeltingCurveAnalysisType type, MeltingCurveAnalysis analysis)
        {
            m_analyses[type] = analysis;
        }
    }
}

namespace Pelmemex.VelnoRia.DataModel
{
    using System.Collections;
    using System.Drawing;

    /// <summary>Chamber geometry of an assay-design (immuno) chip: adds where in a chamber to match and measure.</summary>
    [Serializable]
    public class ChamberInfoAD : ChipDefinition.ChamberInfo
    {
        public ChamberAnalysisDescription AnalysisDescription = new ChamberAnalysisDescription();
    }

    /// <summary>Lines to match a chamber's edges with and regions to measure in, in micrometres from the chamber's corner.</summary>
    [Serializable]
    public class ChamberAnalysisDescription
    {
        [Serializable]
        public class MatchLine
        {
            public PointF StartPos;
            public PointF EndPos;
        }

        [Serializable]
        public class CalculationRegion
        {
            public PointF[] Positions = new PointF[0];
        }

        /// <summary>MatchLine entries.</summary>
        public ArrayList MatchingCoordinates = new ArrayList();
        public CalculationRegion[] PassiveReferenceRegions = new CalculationRegion[0];
        public CalculationRegion[] ReporterRegions = new CalculationRegion[0];
        public CalculationRegion[] BackgroundRegions = new CalculationRegion[0];
    }
}

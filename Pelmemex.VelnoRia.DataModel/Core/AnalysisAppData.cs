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
        public string[] ChipRunNames;
        public string[] ChipRunBarcodes;
        /// <summary>Dose-meter reading of every image (index in the image list) of each original run.</summary>
        public double[][] DoseMeterReadings;
        public int NumOfXOrginalChipRuns = 1;
        public int NumOfYOrginalChipRuns = 1;
        /// <summary>Position of each original run in the grid of original runs (column, row).</summary>
        public System.Drawing.Point[] ChipRunLocs;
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

        public string this[int x, int y]
        {
            get { return SampleIDs[x, y]; }
            set { SampleIDs[x, y] = value; }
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

        /// <summary>Adds the translations to the assay's and multiplies the scales into it.</summary>
        public void AccumulativeUpdateNormalizationOfOneAssay(NormalizationInfo normalizationInfo, int inletIndex)
        {
            NormalizationInfo old = GetNormalizationOfOneAssay(inletIndex);
            if (old != null)
            {
                normalizationInfo.transA1 += old.transA1;
                normalizationInfo.transA2 += old.transA2;
                normalizationInfo.scaleA1 *= old.scaleA1;
                normalizationInfo.scaleA2 *= old.scaleA2;
            }
            m_normalizations[inletIndex] = normalizationInfo;
        }

        /// <summary>True when the database is used and knows at least one assay.</summary>
        public bool IsClassifierUsedForAnalysis()
        {
            return UseDatabase && m_classifiers.Count > 0;
        }

        public NormalizationInfo GetNormalizationOfOneAssay(int inletIndex)
        {
            NormalizationInfo info;
            return m_normalizations.TryGetValue(inletIndex, out info) ? info : null;
        }
    }

    /// <summary>A genotyping database that adapts from a reference library of earlier runs.</summary>
    [Serializable]
    public class AdaptiveAssayClassifiers : AssayClassifiers
    {
        public string AdaptiveAssayReferenceLibraryLocation;
    }

    /// <summary>Application data of a genotyping run.</summary>
    [Serializable]
    public class GenoTypeAppData
    {
        public GenoTypeLabelingSetup LabelSetup;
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
        GD = GenotypingDiploid,
        GenotypingPolyploid,
        GP = GenotypingPolyploid,
        NPT,
        T21,
        GenotypingAssay,
    }

    public enum MeltingCurveGenotypingAnalysisMethod
    {
        LabeledProbe,
        UnlabeledProbe,
    }

    /// <summary>The call types of a melting-curve analysis and their labels.</summary>
    [Serializable]
    public class MeltingCurveCallSetup
    {
        public string[] CallTypeNames = new string[0];

        public int NumberOfCallTypes { get { return CallTypeNames.Length; } }

        public string CallTypeName(int index) { return CallTypeNames[index]; }

        /// <summary>The configured label of the call (its call type name), else the call's name.</summary>
        public string GetCallLabel(MeltingCurveCallDefinition call)
        {
            int index = (int)call;
            return index < CallTypeNames.Length ? CallTypeNames[index] : call.ToString();
        }
    }

    /// <summary>Settings of one kind of melting-curve analysis.</summary>
    [Serializable]
    public class MeltingCurveAnalysis
    {
        public MeltingCurveAnalysisType AnalysisType;
        public MeltingCurveCallSetup CallSetup = new MeltingCurveCallSetup();
    }

    [Serializable]
    public class MeltingCurveTMAnalysis : MeltingCurveAnalysis
    {
        /// <summary>Melting peaks looked for per chamber (1 or 2).</summary>
        public int NumberOfPeaks = 1;

        public static MeltingCurveTMAnalysis GetDefault() { return new MeltingCurveTMAnalysis { AnalysisType = MeltingCurveAnalysisType.Tm }; }
    }

    [Serializable]
    public class MeltingCurveMDAnalysis : MeltingCurveAnalysis
    {
        public static MeltingCurveMDAnalysis GetDefault() { return new MeltingCurveMDAnalysis { AnalysisType = MeltingCurveAnalysisType.MD }; }
    }

    [Serializable]
    public class MeltingCurveGenotypingDiploidAnalysis : MeltingCurveAnalysis
    {
        public MeltingCurveGenotypingAnalysisMethod MeltingCurveGenotypingAnalysisMethod;

        public static MeltingCurveGenotypingDiploidAnalysis GetDefault() { return new MeltingCurveGenotypingDiploidAnalysis { AnalysisType = MeltingCurveAnalysisType.GenotypingDiploid }; }
    }

    [Serializable]
    public class MeltingCurveGenotypingPolyploidAnalysis : MeltingCurveAnalysis
    {
        public static MeltingCurveGenotypingPolyploidAnalysis GetDefault() { return new MeltingCurveGenotypingPolyploidAnalysis { AnalysisType = MeltingCurveAnalysisType.GenotypingPolyploid }; }
    }

    /// <summary>Application data of a melting-curve run: the chosen analysis and its settings per kind.</summary>
    [Serializable]
    public class MeltingCurveAppData
    {
        public MeltingCurveAnalysisType AnalysisType;
        public CompositeChipRunData CompositeChipRun;
        private readonly Dictionary<MeltingCurveAnalysisType, MeltingCurveAnalysis> m_analyses = new Dictionary<MeltingCurveAnalysisType, MeltingCurveAnalysis>();

        /// <summary>The settings of the current analysis type.</summary>
        public MeltingCurveAnalysis GetAnalysisObject()
        {
            return GetAnalysisObject(AnalysisType);
        }

        /// <summary>The settings of the given analysis type; the kind's default settings are stored on first use.</summary>
        public MeltingCurveAnalysis GetAnalysisObject(MeltingCurveAnalysisType type)
        {
            MeltingCurveAnalysis analysis;
            if (!m_analyses.TryGetValue(type, out analysis))
            {
                switch (type)
                {
                    case MeltingCurveAnalysisType.TM: analysis = MeltingCurveTMAnalysis.GetDefault(); break;
                    case MeltingCurveAnalysisType.MD: analysis = MeltingCurveMDAnalysis.GetDefault(); break;
                    case MeltingCurveAnalysisType.GD: analysis = MeltingCurveGenotypingDiploidAnalysis.GetDefault(); break;
                    case MeltingCurveAnalysisType.GP: analysis = MeltingCurveGenotypingPolyploidAnalysis.GetDefault(); break;
                    // stand-in: NPT, T21 and GenotypingAssay have no settings kind of their own here
                    default: analysis = new MeltingCurveAnalysis { AnalysisType = type }; break;
                }
                m_analyses[type] = analysis;
            }
            return analysis;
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
            public double LineThickness;
            public byte GradientDirections;
        }

        [Serializable]
        public class CalculationRegion
        {
            public PointF[] Positions = new PointF[0];
            /// <summary>How far (micrometres, x and y) the region may be moved to match the chamber.</summary>
            public PointF SearchingRange;
        }

        /// <summary>MatchLine entries.</summary>
        public ArrayList MatchingCoordinates = new ArrayList();
        public CalculationRegion[] PassiveReferenceRegions = new CalculationRegion[0];
        public CalculationRegion[] ReporterRegions = new CalculationRegion[0];
        public CalculationRegion[] BackgroundRegions = new CalculationRegion[0];
    }
}

namespace Pelmemex.VelnoRia.DataModel
{
    using System.Drawing;

    public partial class UnicellAnalysis
    {
        /// <summary>Cell-capture region, micrometres from the chamber's top-left corner (chip orientation).</summary>
        public RectangleF Region;

        /// <summary>
        /// The region in image pixels for the chamber whose top-left pixel is (wellx, welly): its
        /// micrometres divided by the pixel resolution, turned with the camera.
        /// </summary>
        public Rectangle GetRegionPixelDefinition(int wellx, int welly, double rotation, double spacingX, double spacingY, double resolutionX, double resolutionY)
        {
            bool turned = ((int)(rotation + 0.5) % 180) == 90;
            RectangleF r = turned ? new RectangleF(Region.Y, Region.X, Region.Height, Region.Width) : Region;
            return new Rectangle(wellx + (int)(r.X / resolutionX + 0.5), welly + (int)(r.Y / resolutionY + 0.5),
                (int)(r.Width / resolutionX + 0.5), (int)(r.Height / resolutionY + 0.5));
        }
    }

    /// <summary>
    /// A run whose protocol captures images both during PCR cycles and along a melt is analysed
    /// as two runs, extracted from it; the analysis waits until that is done.
    /// </summary>
    public static class ProtocolSegmentExtractor
    {
        public static bool PCRProtocolExtractionRequired(ChipRun chipRun)
        {
            return IsCombinedProtocol(chipRun) && chipRun.ApplicationType == VelnoRiaApplications.MeltingCurve;
        }

        public static bool MCAProtocolExtractionRequired(ChipRun chipRun)
        {
            return IsCombinedProtocol(chipRun) && chipRun.ApplicationType != VelnoRiaApplications.MeltingCurve;
        }

        private static bool IsCombinedProtocol(ChipRun chipRun)
        {
            return chipRun != null && chipRun.ModelProtocol != null && chipRun.ModelProtocol.IsForRealTimeQPCR() && chipRun.ModelProtocol.IsMeltingProtocol();
        }
    }
}

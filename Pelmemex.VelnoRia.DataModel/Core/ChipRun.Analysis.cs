using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// What the analysis framework reads of a chip run: the sample and reagent of each chamber
    /// (image coordinates), their kinds and references, images by dye and shot, chamber geometry
    /// in pixels, the melting temperatures, and the run's parameter store.
    /// </summary>
    public partial class ChipRun : IParameterStore
    {
        public bool IsModified;
        public bool IsReadOnly;
        public ChipRunSampleIDs ChipRunSampleIDs;
        private ParameterCollection parameters;

        public ParameterCollection Params
        {
            get { return parameters ?? (parameters = new ParameterCollection()); }
            set { parameters = value; }
        }

        /// <summary>True for a run of end-point images only (one image set).</summary>
        public bool IsEndPointRun
        {
            get { return ModelProtocol != null && !ModelProtocol.ContainsMultipleImageCaptures(); }
        }

        [NonSerialized]
        private int[,] sampleInlets, reagentInlets;

        /// <summary>Sample and reagent inlet (1 based, 0 for none) of every chamber, [x, y] in the image.</summary>
        private void CheckInletMaps()
        {
            ChipAssaysIterator assays = ChipAssaysIterator;
            if (sampleInlets != null && reagentInlets != null) return;
            int maxX = 0, maxY = 0;
            ChipIteratorOrdering ordering = assays.Ordering;
            assays.Ordering = ChipIteratorOrdering.InletOrder;
            for (int a = 0; a < assays.NumberOfAssays; a++)
                foreach (Point p in assays[a].ChamberLocationsByInletOrder)
                {
                    maxX = Math.Max(maxX, p.X + 1);
                    maxY = Math.Max(maxY, p.Y + 1);
                }
            sampleInlets = new int[maxX, maxY];
            reagentInlets = new int[maxX, maxY];
            for (int a = 0; a < assays.NumberOfAssays; a++)
            {
                List<Point> chambers = assays[a].ChamberLocationsByInletOrder;
                for (int s = 0; s < chambers.Count; s++)
                {
                    sampleInlets[chambers[s].X, chambers[s].Y] = s + 1;
                    reagentInlets[chambers[s].X, chambers[s].Y] = a + 1;
                }
            }
            assays.Ordering = ordering;
        }

        private Sample SampleAt(int x, int y)
        {
            CheckInletMaps();
            return x < sampleInlets.GetLength(0) && y < sampleInlets.GetLength(1) ? GetSampleByInlet(sampleInlets[x, y]) : null;
        }

        private ReagentMix ReagentMixAt(int x, int y)
        {
            CheckInletMaps();
            return x < reagentInlets.GetLength(0) && y < reagentInlets.GetLength(1) ? GetReagentMixByInlet(reagentInlets[x, y]) : null;
        }

        private Reagent ReagentAt(int x, int y, string probeTypeName)
        {
            ReagentMix mix = ReagentMixAt(x, y);
            return mix == null ? null : Array.Find(mix.ReagentArray, r => r.GetProbeTypeName() == probeTypeName);
        }

        /// <summary>Sample inlet (0 based) and reagent inlet (0 based) of the chamber at image (x, y).</summary>
        public bool ChamberImageIndexToInletIndex(int x, int y, object unused, out int sampleInlet, out int reagentInlet)
        {
            CheckInletMaps();
            sampleInlet = sampleInlets[x, y] - 1;
            reagentInlet = reagentInlets[x, y] - 1;
            return sampleInlet >= 0 && reagentInlet >= 0;
        }

        /// <summary>Reagent inlet (0 based) of the assay at an image index (assays in image order); -1 when none.</summary>
        public int GetReagentIndexFromImageIndex(int imageIndex)
        {
            ChipAssaysIterator assays = ChipAssaysIterator;
            if (imageIndex < 0 || imageIndex >= assays.NumberOfAssays) return -1;
            ChipIteratorOrdering ordering = assays.Ordering;
            assays.Ordering = ChipIteratorOrdering.NotSpecified;
            int inlet = assays[imageIndex].AssayInletIndex;
            assays.Ordering = ordering;
            return inlet;
        }

        public int GetBlockIndex(int x, int y)
        {
            CheckInletMaps();
            return reagentInlets[x, y] - 1;
        }

        public string GetSampleName(int x, int y) { Sample s = SampleAt(x, y); return s == null ? "" : s.Name; }

        public string GetSampleID(int x, int y) { Sample s = SampleAt(x, y); return s == null ? "" : s.SampleID; }

        public string GetSampleTypeName(int x, int y) { Sample s = SampleAt(x, y); return s == null ? eDNASampleType.NA.ToString() : s.SampleType; }

        public string GetSampleReferenceName(int x, int y) { Sample s = SampleAt(x, y); return s == null ? "" : s.ReferenceName; }

        public double GetSampleRelativeConc(int x, int y) { Sample s = SampleAt(x, y); return s == null ? 0 : s.Concentration; }

        public string GetReagentMixName(int x, int y) { ReagentMix m = ReagentMixAt(x, y); return m == null ? "" : m.Name; }

        public string GetReagentName(int x, int y, string probeTypeName) { Reagent r = ReagentAt(x, y, probeTypeName); return r == null ? "" : r.Name; }

        public string GetReagentTypeName(int x, int y, string probeTypeName) { Reagent r = ReagentAt(x, y, probeTypeName); return r == null ? eDetectorType.Test.ToString() : r.ReagentType; }

        public string GetReagentReferenceName(int x, int y, string probeTypeName) { Reagent r = ReagentAt(x, y, probeTypeName); return r == null ? "" : r.ReferenceName; }

        /// <summary>Sample inlet (1 based) of the chamber, as text.</summary>
        public string GetChipBasedSampleID(int x, int y) { CheckInletMaps(); return sampleInlets[x, y].ToString(); }

        /// <summary>Reagent inlet (1 based) of the chamber, as text.</summary>
        public string GetChipBasedReagentID(int x, int y) { CheckInletMaps(); return reagentInlets[x, y].ToString(); }

        /// <summary>"S&lt;sample inlet&gt;-A&lt;reagent inlet&gt;".</summary>
        public string GetChamberID(int x, int y) { CheckInletMaps(); return "S" + sampleInlets[x, y].ToString("00") + "-A" + reagentInlets[x, y].ToString("00"); }

        public string GetImmunoRowID(int x, int y) { return GetChipBasedSampleID(x, y); }

        public string GetImmunoColumnID(int x, int y) { return GetChipBasedReagentID(x, y); }

        public string GetImmunoRowName(int x, int y) { return GetSampleName(x, y); }

        public string GetImmunoRowTypeName(int x, int y) { return GetSampleTypeName(x, y); }

        /// <summary>The reagent of the chamber's column for the probe (columnKind names the antibody role).</summary>
        public string GetImmunoColumnName(int x, int y, string probeTypeName, string columnKind) { return GetReagentName(x, y, probeTypeName); }

        public string GetImmunoColumnTypeName(int x, int y, string probeTypeName, string columnKind) { return GetReagentTypeName(x, y, probeTypeName); }

        /// <summary>Block name of a digital-PCR chamber: its reagent inlet.</summary>
        public string GetDIDBlockID(int x, int y) { return GetDIDBlockIDFromBlockNumbericID(GetDIDBlockNumericID(x, y)); }

        public int GetDIDBlockNumericID(int x, int y) { CheckInletMaps(); return reagentInlets[x, y]; }

        public string GetDIDBlockIDFromBlockNumbericID(int numericID) { ReagentMix m = GetReagentMixByInlet(numericID); return m == null ? numericID.ToString() : m.Name; }

        public int GetDIDBlockNumericIDFromBlockIndex(int blockIndex) { return blockIndex + 1; }

        public int GetDIDBlockIndexFromBlockNumericID(int numericID) { return numericID - 1; }

        public bool IsDIDChipRun() { return ApplicationType == VelnoRiaApplications.DigitalPCR; }

        /// <summary>True for a genotyping run on a performance-test chip (its definition named so).</summary>
        public bool IsGTPerformanceRun()
        {
            return (ApplicationType == VelnoRiaApplications.Genotyping || ApplicationType == VelnoRiaApplications.SNPAssay)
                && chipDefinition != null && (chipDefinition.Name + " " + chipDefinition.Type).IndexOf("Performance", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool IsCombinedChipRun()
        {
            return CompositeData() != null;
        }

        private CompositeChipRunData CompositeData()
        {
            GenoTypeAppData g = ApplicationData as GenoTypeAppData;
            if (g != null) return g.CompositeChipRun;
            RealTimeAppData r = ApplicationData as RealTimeAppData;
            if (r != null) return r.CompositeChipRun;
            MeltingCurveAppData m = ApplicationData as MeltingCurveAppData;
            return m == null ? null : m.CompositeChipRun;
        }

        /// <summary>True when no image of the run has a dose-meter reading.</summary>
        public bool IsDoseMeterDisabled()
        {
            foreach (ImageBase image in ImageDataArrayList)
            {
                if (image.DoseMeterReading != 0) return false;
            }
            return true;
        }

        /// <summary>Mean dose-meter reading per dye of the original runs of a combined run.</summary>
        public double[] GetCombinedChipRunAverageDoseMeterReading()
        {
            int colors = 1 + probeTypeArray.Length;
            double[] sums = new double[colors];
            int[] counts = new int[colors];
            foreach (ImageBase image in ImageDataArrayList)
            {
                int c = image.DyeUsed == null || PassiveReferenceDye == null || image.DyeUsed.Name == PassiveReferenceDye.Name ? 0
                    : 1 + Array.FindIndex(probeTypeArray, p => p.ReporterDye != null && p.ReporterDye.Name == image.DyeUsed.Name);
                if (c < 0) continue;
                sums[c] += image.DoseMeterReading;
                counts[c]++;
            }
            for (int c = 0; c < colors; c++) sums[c] = counts[c] > 0 ? sums[c] / counts[c] : 0;
            return sums;
        }

        /// <summary>Index in ImageDataArrayList of the index-th image taken with the dye; -1 when none.</summary>
        public int FindImageArrayIndexFromDyeAndIndex(string dyeName, int index)
        {
            BMImage image = FindBMImageFromDyeAndIndex(dyeName, index);
            return image == null ? -1 : ImageDataArrayList.IndexOf(image);
        }

        public BMImage GetBMImageFromImageIndex(int index, string dyeName)
        {
            return FindBMImageFromDyeAndIndex(dyeName, index);
        }

        public bool SampleContainReference() { return sampleContainer.Samples.Exists(s => s.IsReference); }

        public bool SampleContainStandards() { return sampleContainer.Samples.Exists(s => s.SampleType == eDNASampleType.STANDARD.ToString()); }

        private IEnumerable<Reagent> ReagentsOf(string probeTypeName)
        {
            foreach (ReagentMix mix in reagentContainer.ReagentMixes)
                foreach (Reagent r in mix.ReagentArray)
                    if (r.GetProbeTypeName() == probeTypeName) yield return r;
        }

        public bool ReagentContainReference(string probeTypeName)
        {
            foreach (Reagent r in ReagentsOf(probeTypeName)) if (r.IsReference) return true;
            return false;
        }

        public bool ReagentContainerHasReference(string probeTypeName) { return ReagentContainReference(probeTypeName); }

        public bool ReagentContainControl(string probeTypeName)
        {
            foreach (Reagent r in ReagentsOf(probeTypeName)) if (r.ReagentType == eDetectorType.Control.ToString()) return true;
            return false;
        }

        /// <summary>Names of the reagents of the probe, each once, in inlet order.</summary>
        public List<string> GetReagentNames(string probeTypeName)
        {
            List<string> names = new List<string>();
            foreach (Reagent r in ReagentsOf(probeTypeName)) if (!names.Contains(r.Name)) names.Add(r.Name);
            return names;
        }

        public object GetAllReagentReferences(string probeTypeName)
        {
            List<string> names = new List<string>();
            foreach (Reagent r in ReagentsOf(probeTypeName)) if (r.IsReference && !names.Contains(r.Name)) names.Add(r.Name);
            return names;
        }

        public string GetReagentTypeNameFromName(string probeTypeName, string reagentName)
        {
            foreach (Reagent r in ReagentsOf(probeTypeName)) if (r.Name == reagentName) return r.ReagentType;
            return eDetectorType.Test.ToString();
        }

        /// <summary>Name of the reagent mix at a reagent inlet (1 based), or its inlet number.</summary>
        public string GetReagentInletIndexName(int inlet, bool withName)
        {
            ReagentMix mix = GetReagentMixByInlet(inlet);
            return withName && mix != null && mix.Name.Length > 0 ? mix.Name : inlet.ToString();
        }

        /// <summary>The probe's reagent at a reagent inlet (0 based).</summary>
        public string GetReagentNameByInletIndex(int inletIndex, string probeTypeName)
        {
            ReagentMix mix = GetReagentMixByInlet(inletIndex + 1);
            Reagent r = mix == null ? null : Array.Find(mix.ReagentArray, x => x.GetProbeTypeName() == probeTypeName);
            return r == null ? "" : r.Name;
        }

        /// <summary>Chambers of the same sample whose reagent of the probe is a reference, with their reagent inlet.</summary>
        public void GetReagentReferenceImageIndexes(int x, int y, string probeTypeName, ref List<Tuple<Point, int>> references)
        {
            CheckInletMaps();
            int sample = sampleInlets[x, y];
            for (int i = 0; i < sampleInlets.GetLength(0); i++)
                for (int j = 0; j < sampleInlets.GetLength(1); j++)
                {
                    Reagent r = ReagentAt(i, j, probeTypeName);
                    if (sampleInlets[i, j] == sample && r != null && r.IsReference) references.Add(Tuple.Create(new Point(i, j), reagentInlets[i, j] - 1));
                }
        }

        /// <summary>Chambers of the same reagent whose sample is a reference.</summary>
        public bool GetSampleReferenceImageIndexes(int x, int y, string probeTypeName, bool useActiveStatus, ref List<Point> referenceSamples)
        {
            CheckInletMaps();
            int reagent = reagentInlets[x, y];
            for (int i = 0; i < sampleInlets.GetLength(0); i++)
                for (int j = 0; j < sampleInlets.GetLength(1); j++)
                {
                    Sample s = GetSampleByInlet(sampleInlets[i, j]);
                    if (reagentInlets[i, j] == reagent && s != null && s.IsReference) referenceSamples.Add(new Point(i, j));
                }
            return referenceSamples.Count > 0;
        }

        /// <summary>Other chambers of the same sample with a reagent of the same name (replicates).</summary>
        public void GetRegentReplicateImageIndexes(int x, int y, string reagentName, List<Point> replicates)
        {
            CheckInletMaps();
            int sample = sampleInlets[x, y];
            for (int i = 0; i < sampleInlets.GetLength(0); i++)
                for (int j = 0; j < sampleInlets.GetLength(1); j++)
                {
                    ReagentMix mix = ReagentMixAt(i, j);
                    if (sampleInlets[i, j] == sample && mix != null && Array.Exists(mix.ReagentArray, r => r.Name == reagentName)) replicates.Add(new Point(i, j));
                }
        }

        /// <summary>Chambers of the probe's reagent with a standard sample of the name and concentration.</summary>
        public List<Point> GetMatchedChamberLocations(string probeTypeName, string reagentName, string sampleName, double concentration)
        {
            CheckInletMaps();
            List<Point> chambers = new List<Point>();
            for (int i = 0; i < sampleInlets.GetLength(0); i++)
                for (int j = 0; j < sampleInlets.GetLength(1); j++)
                {
                    Sample s = GetSampleByInlet(sampleInlets[i, j]);
                    if (s != null && s.Name == sampleName && s.Concentration == concentration && GetReagentName(i, j, probeTypeName) == reagentName) chambers.Add(new Point(i, j));
                }
            return chambers;
        }

        /// <summary>Standard samples, each name and concentration once; returns their count.</summary>
        public int GetStandardSampleNamesAndConcentrations(out List<string> names, out List<double> concentrations)
        {
            names = new List<string>();
            concentrations = new List<double>();
            foreach (Sample s in sampleContainer.Samples)
            {
                if (s.SampleType != eDNASampleType.STANDARD.ToString()) continue;
                bool known = false;
                for (int i = 0; i < names.Count; i++) known |= names[i] == s.Name && concentrations[i] == s.Concentration;
                if (!known) { names.Add(s.Name); concentrations.Add(s.Concentration); }
            }
            return names.Count;
        }

        /// <summary>Sample, reagent and probe links after the containers or probes changed.</summary>
        public void UpdateSampleReagentContainer()
        {
            UpdatePassiveReferenceInSampleContainer();
            UpdateProbeTypesInReagentContainer();
            sampleInlets = reagentInlets = null;
        }

        public void InitReferenceImageIndexHashTables()
        {
            sampleInlets = reagentInlets = null;
            CheckInletMaps();
        }

        private bool IsRotated() { return CCDCamera != null && IsCameraRotated90or270Degrees(); }

        /// <summary>Chamber rows and columns of the whole chip as the images show them.</summary>
        public void GetImageChamberNumberRowsAndColumns(out int rows, out int columns)
        {
            ChipDefinition.ChamberInfo c = chipDefinition.CamberInformation;
            columns = c.NumOfChambersPerBlock.X * c.NumOfBlocks.X;
            rows = c.NumOfChambersPerBlock.Y * c.NumOfBlocks.Y;
            if (IsRotated()) { int t = rows; rows = columns; columns = t; }
        }

        /// <summary>Chamber width and height and chamber pitch in pixels of the images.</summary>
        public void GetImageChamberSizeAndInterval(out int width, out int height, out double pitchX, out double pitchY)
        {
            ChipDefinition.ChamberInfo c = chipDefinition.CamberInformation;
            double rx = CCDCamera.PixelResolution.X, ry = CCDCamera.PixelResolution.Y;
            width = (int)(c.ChamberSize.dX / rx + 0.5);
            height = (int)(c.ChamberSize.dY / ry + 0.5);
            pitchX = c.Intra_Block_ChamberSpacing.dX / rx;
            pitchY = c.Intra_Block_ChamberSpacing.dY / ry;
            if (IsRotated()) { int t = width; width = height; height = t; double d = pitchX; pitchX = pitchY; pitchY = d; }
        }

        public void GetImageBlockIntervals(out double intervalX, out double intervalY)
        {
            ChipDefinition.ChamberInfo c = chipDefinition.CamberInformation;
            intervalX = c.Inter_Block_Spacing.dX / CCDCamera.PixelResolution.X;
            intervalY = c.Inter_Block_Spacing.dY / CCDCamera.PixelResolution.Y;
            if (IsRotated()) { double d = intervalX; intervalX = intervalY; intervalY = d; }
        }

        /// <summary>The capturing slice of the protocol whose temperature steps (the melt), or null.</summary>
        private ProtocolSliceTemplate MeltSlice(out int repeats)
        {
            repeats = 0;
            if (ModelProtocol == null) return null;
            foreach (ProtocolSegmentTemplate segment in ModelProtocol.Segments)
                foreach (ProtocolSliceTemplate slice in segment.Slices)
                    if (slice.CaptureImage && slice.TempIncrementEndSlice != null)
                    {
                        repeats = segment.Repeat;
                        return slice;
                    }
            return null;
        }

        /// <summary>Views a real-time genotyping run as gene expression: its application data become real-time data.</summary>
        public void ConvertSNPToGeneExpression()
        {
            GenoTypeAppData g = ApplicationData as GenoTypeAppData;
            ApplicationData = new RealTimeAppData { CompositeChipRun = g == null ? null : g.CompositeChipRun };
        }

        /// <summary>Views a two-probe gene-expression run as genotyping: its application data become genotyping data.</summary>
        public void ConvertGeneExpressionToSNP()
        {
            RealTimeAppData r = ApplicationData as RealTimeAppData;
            ApplicationData = new GenoTypeAppData { CompositeChipRun = r == null ? null : r.CompositeChipRun };
        }

        /// <summary>
        /// A run like the given one whose images are the named files: fileNames holds numShots
        /// names per dye, the dyes in the order of dyeNames (the passive reference first).
        /// </summary>
        public static ChipRun CreatedNewChipRunFromImages(ChipRun source, string[] dyeNames, int numShots, string[] fileNames)
        {
            ChipRun run = new ChipRun();
            run.Name = source.Name;
            run.Barcode = source.Barcode;
            run.ApplicationType = source.ApplicationType;
            run.ApplicationData = source.ApplicationData;
            run.chipDefinition = source.chipDefinition;
            run.CCDCamera = source.CCDCamera;
            run.ModelProtocol = source.ModelProtocol;
            run.PassiveReferenceDye = source.PassiveReferenceDye;
            run.probeTypeArray = source.probeTypeArray;
            run.sampleContainer = source.sampleContainer;
            run.reagentContainer = source.reagentContainer;
            run.DataPath = source.DataPath;
            for (int s = 0; s < numShots; s++)
            {
                for (int c = 0; c < dyeNames.Length; c++)
                {
                    BMImage image = new BMImage();
                    image.FileName = fileNames[c * numShots + s];
                    image.DyeUsed = c == 0 ? source.PassiveReferenceDye : Array.Find(source.probeTypeArray, p => p.ReporterDye != null && p.ReporterDye.Name == dyeNames[c]).ReporterDye;
                    image.DataIndex = run.ImageDataArrayList.Count;
                    run.ImageDataArrayList.Add(image);
                }
            }
            run.iNumOfImageData = run.ImageDataArrayList.Count;
            return run;
        }

        /// <summary>End and start temperature of the melt and the temperature step between its images.</summary>
        public void GetMeltingTemperatureRange(ref double end, ref double start, ref double step)
        {
            int repeats;
            ProtocolSliceTemplate slice = MeltSlice(out repeats);
            if (slice == null) return;
            start = slice.Temperature;
            end = slice.TempIncrementEndSlice.Value;
            step = repeats > 1 ? (end - start) / (repeats - 1) : 0;
        }

        /// <summary>Temperature at a (fractional) image index of the melt.</summary>
        public double GetMeltingTemperature(double index)
        {
            double end = 0, start = 0, step = 0;
            GetMeltingTemperatureRange(ref end, ref start, ref step);
            return start + index * step;
        }
    }

    public partial class Sample
    {
        /// <summary>eDNASampleType name.</summary>
        public string SampleType = eDNASampleType.Unknown.ToString();
        public string SampleID = "";
        public bool IsReference;
        public string ReferenceName = "";
        /// <summary>Concentration of a standard, relative concentration otherwise.</summary>
        public double Concentration;
    }

    public partial class Reagent
    {
        /// <summary>eDetectorType name.</summary>
        public string ReagentType = eDetectorType.Test.ToString();
        public bool IsReference;
        public string ReferenceName = "";
    }

    public partial class ChipRunControl
    {
        /// <summary>Makes the run saved in the file the current one; false when it cannot be read.</summary>
        public bool LoadSerialization(string fileName)
        {
            ChipRun chipRun = ChipRun.Open(fileName, false);
            if (chipRun == null) return false;
            currentChipRun = chipRun;
            return true;
        }
    }

    public partial class GenoTypeLabelingSetup
    {
        public string Allele1Label { get { return Allele1Symbol.ToString(); } }

        /// <summary>Allele symbol of the probe, or "" for another probe.</summary>
        public string GetAlleleLabelFromProbeType(string probeTypeName)
        {
            if (probeTypeName == Allele1ProbeType) return Allele1Symbol.ToString();
            if (probeTypeName == Allele2ProbeType) return Allele2Symbol.ToString();
            return "";
        }

        /// <summary>Text of a call: the two alleles' symbols for a genotype, else the call's name.</summary>
        public string GetCallLabel(SNPCallDefinition call)
        {
            switch (call)
            {
                case SNPCallDefinition.Allele11: return new string(new[] { Allele1Symbol, Allele1Symbol });
                case SNPCallDefinition.Allele12: return new string(new[] { Allele1Symbol, Allele2Symbol });
                case SNPCallDefinition.Allele22: return new string(new[] { Allele2Symbol, Allele2Symbol });
                case SNPCallDefinition.NTC: return "NTC";
                case SNPCallDefinition.NoCall: return "No Call";
                default: return "Invalid";
            }
        }
    }

    public partial class ChipDefinition
    {
        public enum eChamberShape
        {
            Rectangle,
            Ellipse,
        }

        public partial class AnalysisSetting
        {
            /// <summary>Grid-finding sensitivity; positive values replace the stop criterion, -100 places the grid as given.</summary>
            public int GridFindingSensitivity;
            public double dBackgroundBoxSizeX;
            public int GridFindingIntensityCompressionFactor = 1;
            public int WellIntensityCalculationMethod;
        }

        public partial class ChamberInfo
        {
            /// <summary>Chambers per block that can be imaged when fewer than all (0: all).</summary>
            public int NumOfXDetectableChambersPerBlock;
            public int NumOfYDetectableChambersPerBlock;
            public int[] PositionsOfXChambersPerBlock = new int[0];
            public int[] PositionsOfYChambersPerBlock = new int[0];
            public eChamberShape Shape;
            /// <summary>Single-cell analysis settings, for chips with cell-capture sites.</summary>
            public UnicellAnalysis UCAnalysis;
            /// <summary>True when the chambers of several blocks alternate row by row (or column by column).</summary>
            public bool BlockInterlaced;
            /// <summary>True when not every chamber position of the matrix holds a chamber.</summary>
            public bool SparseMatrix;

            public bool IsBlockInterlaced() { return BlockInterlaced; }

            public bool IsSparseMatrix() { return SparseMatrix; }
        }
    }

    /// <summary>Single-cell analysis settings of a chip definition.</summary>
    [Serializable]
    public partial class UnicellAnalysis
    {
    }
}

namespace Pelmemex.VelnoRia.DataModel.Images
{
    public partial class CameraBase
    {
        /// <summary>True when the camera is mounted turned by 90 or 270 degrees to the chip.</summary>
        public bool IsDirectionRotatedBy90Degrees
        {
            get
            {
                int rotation = (int)(ImageRotationRelatedToChipDefinition + 0.5) % 360;
                return rotation == 90 || rotation == 270;
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using Pelmemex.VelnoRia.DataModel.SystemCalibrations;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// One chip run: what was run (chip definition, protocol, dyes and probes, samples and
    /// reagents), the camera it was imaged with, the images captured (ImageDataArrayList, the
    /// reference dye image then one image per probe for each capture) and the application data of
    /// the analysis. Written and read as one binary file (ChipRun.bml).
    /// </summary>
    [Serializable]
    public partial class ChipRun
    {
        public string Name = "";
        public string Description = "";
        public string Barcode = "";
        public string SystemID = "";
        public string UserName = "";
        public string ProjectPath;
        /// <summary>The chip run file.</summary>
        public string Filename;
        /// <summary>Folder of the run's data files.</summary>
        public string DataPath;
        public string AcqVersion = "";
        public string AcqBuild = "";
        public DateTime StartTime;
        public DateTime EndTime;
        public VelnoRiaApplications ApplicationType;
        public object ApplicationData;
        /// <summary>The system configuration (XML text) the run was acquired with.</summary>
        public string SystemConfig;
        public ChipDefinition chipDefinition;
        public CameraBase CCDCamera;
        public ProtocolModelTemplate ModelProtocol;
        public Dye PassiveReferenceDye;
        public ProbeType[] probeTypeArray = new ProbeType[0];
        public SampleContainer sampleContainer = new SampleContainer();
        public ReagentContainer reagentContainer = new ReagentContainer();
        public ArrayList ImageDataArrayList = new ArrayList();
        public int iNumOfImageData;

        [NonSerialized]
        private FileStream file;
        [NonSerialized]
        private ChipAssaysIterator chipAssaysIterator;
        [NonSerialized]
        private ChipSamplesIterator chipSamplesIterator;

        [NonSerialized]
        private SystemCalibrationDB uniformityNormalization;

        /// <summary>
        /// The system calibrations copied into the run (Data/&lt;SystemID&gt;.scfdb beside the run
        /// file, see OpticalUniformityCorrection.CopySystemCalsToChipRun); null without them.
        /// </summary>
        public SystemCalibrationDB UniformityNormalization
        {
            get
            {
                if (uniformityNormalization == null && !string.IsNullOrEmpty(Filename))
                {
                    uniformityNormalization = OpticalUniformityCorrection.GetMySystemDB(Path.GetDirectoryName(Filename), SystemID);
                }
                return uniformityNormalization;
            }
        }

        [NonSerialized]
        private object[] iteratorsBuiltFor;

        /// <summary>Builds the iterators again when the chip definition or the camera was replaced since they were built.</summary>
        private void CheckIterators()
        {
            if (iteratorsBuiltFor == null || iteratorsBuiltFor[0] != chipDefinition || iteratorsBuiltFor[1] != CCDCamera)
            {
                iteratorsBuiltFor = new object[] { chipDefinition, CCDCamera };
                chipAssaysIterator = null;
                chipSamplesIterator = null;
            }
        }

        /// <summary>Chambers by assay (reagent), built from the chip definition and camera.</summary>
        public ChipAssaysIterator ChipAssaysIterator
        {
            get
            {
                CheckIterators();
                return chipAssaysIterator ?? (chipAssaysIterator = new ChipAssaysIterator(this));
            }
        }

        /// <summary>Chambers by sample, built from the chip definition and camera.</summary>
        public ChipSamplesIterator ChipSamplesIterator
        {
            get
            {
                CheckIterators();
                return chipSamplesIterator ?? (chipSamplesIterator = new ChipSamplesIterator(this));
            }
        }

        public ChipDefinition.ChamberInfo.eMappingMethod GetReagentMappingMethod()
        {
            return chipDefinition.CamberInformation.ReagentMappingMethod;
        }

        /// <summary>
        /// True for a run converted to more samples than the chip's sample inlets: its sample
        /// container holds more samples than the definition has sample wells.
        /// </summary>
        public bool IsConvertedMoreSampleChipRun()
        {
            return sampleContainer.Samples.Count > chipDefinition.sampleContainer.iNumberOfWells;
        }

        public bool IsCameraRotated90or270Degrees()
        {
            int rotation = (int)(CCDCamera.ImageRotationRelatedToChipDefinition + 0.5) % 360;
            return rotation == 90 || rotation == 270;
        }

        public int GetBlockCount()
        {
            return chipDefinition.CamberInformation.NumOfBlocks.X * chipDefinition.CamberInformation.NumOfBlocks.Y;
        }

        public int GetNumberOfAssays()
        {
            return chipDefinition.reagentContainer.iNumberOfWells;
        }

        public string[] GetProbeTypeNames()
        {
            return Array.ConvertAll(probeTypeArray, p => p.Name);
        }

        /// <summary>Name of the run's probe whose reporter is the given dye; null when none is.</summary>
        public string GetProbeTypeNameFromDyeName(string dyeName)
        {
            ProbeType probe = Array.Find(probeTypeArray, p => p.ReporterDye != null && p.ReporterDye.Name == dyeName);
            return probe == null ? null : probe.Name;
        }

        /// <summary>The image of a dye taken at a capture index (DataIndex); null when there is none.</summary>
        public BMImage FindBMImageFromDyeAndIndex(string dyeName, int index)
        {
            foreach (BMImage image in ImageDataArrayList)
            {
                if (image.DyeUsed != null && image.DyeUsed.Name == dyeName && image.DataIndex == index)
                {
                    return image;
                }
            }
            return null;
        }

        /// <summary>The image stored under a file name (compared without its folder); null when there is none.</summary>
        public BMImage FindBMImageFromFileName(string fileName)
        {
            foreach (BMImage image in ImageDataArrayList)
            {
                if (image.FileName != null && string.Equals(Path.GetFileName(image.FileName), Path.GetFileName(fileName), StringComparison.OrdinalIgnoreCase))
                {
                    return image;
                }
            }
            return null;
        }

        /// <summary>Sample of a sample inlet (1 based); null past the loaded samples.</summary>
        public Sample GetSampleByInlet(int inlet)
        {
            return inlet >= 1 && inlet <= sampleContainer.Samples.Count ? sampleContainer.Samples[inlet - 1] : null;
        }

        /// <summary>Reagent mix of a reagent inlet (1 based); null past the loaded mixes.</summary>
        public ReagentMix GetReagentMixByInlet(int inlet)
        {
            return inlet >= 1 && inlet <= reagentContainer.ReagentMixes.Count ? reagentContainer.ReagentMixes[inlet - 1] : null;
        }

        /// <summary>Gives every sample the run's passive reference dye.</summary>
        public void UpdatePassiveReferenceInSampleContainer()
        {
            foreach (Sample sample in sampleContainer.Samples)
            {
                sample.PassiveReferenceDye = PassiveReferenceDye;
            }
        }

        /// <summary>Points every reagent at the run's probe of the same name (none when the run has no such probe).</summary>
        public void UpdateProbeTypesInReagentContainer()
        {
            foreach (ReagentMix mix in reagentContainer.ReagentMixes)
            {
                foreach (Reagent reagent in mix.ReagentArray)
                {
                    string name = reagent.GetProbeTypeName();
                    reagent.ProbeType = Array.Find(probeTypeArray, p => p.Name == name);
                    reagent.ProbeTypeName = name;
                }
            }
        }

        /// <summary>Application data of a template can replace this run's when it is of the same kind.</summary>
        public bool IsApplicationDataCompatible(object applicationData)
        {
            return applicationData != null && (ApplicationData == null || ApplicationData.GetType() == applicationData.GetType());
        }

        /// <summary>
        /// Image position (column, row) of the chamber fed by a sample inlet and a reagent inlet
        /// (both 1 based); false when the inlets are outside the chip.
        /// </summary>
        public bool ChamberInletIndexToImageIndex(int sampleInlet, int reagentInlet, out int column, out int row)
        {
            column = row = -1;
            ChipAssaysIterator assays = ChipAssaysIterator;
            if (reagentInlet < 1 || reagentInlet > assays.NumberOfAssays || sampleInlet < 1 || sampleInlet > assays.NumberOfSamplesPerAssay)
            {
                return false;
            }
            ChipIteratorOrdering ordering = assays.Ordering;
            assays.Ordering = ChipIteratorOrdering.InletOrder;
            Point p = assays[reagentInlet - 1].ChamberLocationsByInletOrder[sampleInlet - 1];
            assays.Ordering = ordering;
            column = p.X;
            row = p.Y;
            return true;
        }

        /// <summary>Pixel box (inclusive) of a block in the run's images; false for an unknown block.</summary>
        public bool GetImageCoordinateBoundingBoxFromBlockIndex(int blockIndex, ref int xStart, ref int yStart, ref int xStop, ref int yStop)
        {
            ChipDefinition.ChamberInfo info = chipDefinition.CamberInformation;
            if (CCDCamera == null || blockIndex < 0 || blockIndex >= info.NumOfBlocks.X * info.NumOfBlocks.Y)
            {
                return false;
            }
            int left = 0, top = 0, width = 0, height = 0;
            info.GetBlockLocation(blockIndex, true, 1.0, CCDCamera.ActiveArea.Width, CCDCamera.ActiveArea.Height,
                CCDCamera.ImageRotationRelatedToChipDefinition, CCDCamera.PixelResolution.X, CCDCamera.PixelResolution.Y,
                ref left, ref top, ref width, ref height);
            xStart = left;
            yStart = top;
            xStop = left + width - 1;
            yStop = top + height - 1;
            return width > 0 && height > 0;
        }

        /// <summary>
        /// Sets each image's NormalizedDoseMeterReading: its dose-meter reading divided by the mean
        /// reading of the run's images of the same dye (1 when that mean is 0).
        /// </summary>
        public void CalculateNormalizedDoseMeterValues()
        {
            Dictionary<string, double> sums = new Dictionary<string, double>();
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (BMImage image in ImageDataArrayList)
            {
                string dye = image.DyeUsed == null ? "" : image.DyeUsed.Name;
                double sum;
                sums.TryGetValue(dye, out sum);
                sums[dye] = sum + image.DoseMeterReading;
                int count;
                counts.TryGetValue(dye, out count);
                counts[dye] = count + 1;
            }
            foreach (BMImage image in ImageDataArrayList)
            {
                string dye = image.DyeUsed == null ? "" : image.DyeUsed.Name;
                double mean = sums[dye] / counts[dye];
                image.NormalizedDoseMeterReading = mean == 0 ? 1 : image.DoseMeterReading / mean;
            }
        }

        /// <summary>Display name of an application.</summary>
        public static string GetApplicationTypeName(VelnoRiaApplications application)
        {
            switch (application)
            {
                case VelnoRiaApplications.GeneExpression: return "Gene Expression";
                case VelnoRiaApplications.Genotyping: return "Genotyping";
                case VelnoRiaApplications.SNPAssay: return "SNP Assay";
                case VelnoRiaApplications.GenotypingAssay: return "Genotyping Assay";
                case VelnoRiaApplications.DigitalPCR: return "Digital PCR";
                case VelnoRiaApplications.CNV: return "Copy Number Variation";
                case VelnoRiaApplications.MeltingCurve: return "Melting Curve";
                case VelnoRiaApplications.GenotypingQPCR: return "Genotyping qPCR";
                case VelnoRiaApplications.ASA: return "ASA";
                case VelnoRiaApplications.AdvancedGenotypingAssay: return "Advanced Genotyping Assay";
                case VelnoRiaApplications.Invader: return "Invader";
                case VelnoRiaApplications.DigitalIndexedSort: return "Digital Indexed Sort";
                case VelnoRiaApplications.DYNAMIC_INTEGRATED_FLUIDICS: return "Dynamic Integrated Fluidics";
                case VelnoRiaApplications.VelnoriaHDAutomation: return "VelnoRia HD Automation";
                case VelnoRiaApplications.PCR_ROX: return "PCR (ROX)";
                default: return application.ToString();
            }
        }

        /// <summary>Genotyping calls need two probes; every other application can run with one.</summary>
        public static bool ApplicationTypeAllowSingleColor(VelnoRiaApplications application)
        {
            return application != VelnoRiaApplications.Genotyping;
        }

        /// <summary>Melting curves and PCR (ROX) image one probe; the others may use several.</summary>
        public static bool ApplicationTypeAllowMultipleColor(VelnoRiaApplications application)
        {
            return application != VelnoRiaApplications.MeltingCurve && application != VelnoRiaApplications.PCR_ROX;
        }

        /// <summary>Applications analysed from amplification curves need images during the PCR cycles.</summary>
        public static bool ApplicationTypeRequireRealTimeQPCR(VelnoRiaApplications application)
        {
            return application == VelnoRiaApplications.GeneExpression || application == VelnoRiaApplications.CNV
                || application == VelnoRiaApplications.GenotypingQPCR;
        }

        /// <summary>
        /// Writes the chip run to a file, which stays open (readable by others) until CloseFile.
        /// </summary>
        public static bool SaveAs(ChipRun chipRun, string fileName)
        {
            chipRun.CloseFile();
            chipRun.Filename = fileName;
            chipRun.iNumOfImageData = chipRun.ImageDataArrayList.Count;
            chipRun.file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            new BinaryFormatter().Serialize(chipRun.file, chipRun);
            chipRun.file.Flush();
            return true;
        }

        /// <summary>
        /// Reads a chip run file (kept open until CloseFile). Without images, the image list is
        /// left empty (iNumOfImageData still tells how many the run has). Null when the file is not
        /// a chip run.
        /// </summary>
        public static ChipRun Open(string fileName, bool withImages)
        {
            FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new ChipRunSerializationBinder();
                ChipRun chipRun = formatter.Deserialize(stream) as ChipRun;
                if (chipRun == null)
                {
                    stream.Dispose();
                    return null;
                }
                chipRun.Filename = fileName;
                chipRun.file = stream;
                if (!withImages)
                {
                    chipRun.ImageDataArrayList.Clear();
                }
                return chipRun;
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                stream.Dispose();
                return null;
            }
        }

        /// <summary>Releases the chip run file.</summary>
        public void CloseFile()
        {
            if (file != null)
            {
                file.Dispose();
                file = null;
            }
        }
    }

    /// <summary>Holds the chip run being acquired.</summary>
    public partial class ChipRunControl
    {
        private static ChipRunControl singleton;
        private ChipRun currentChipRun;

        public static ChipRunControl GetSingleton()
        {
            if (singleton == null)
            {
                singleton = new ChipRunControl();
            }
            return singleton;
        }

        /// <summary>Starts a new, empty current chip run.</summary>
        public void CreateChipRun()
        {
            currentChipRun = new ChipRun();
        }

        public ChipRun GetCurrentChipRun()
        {
            return currentChipRun;
        }

        /// <summary>Adds a captured image to the current chip run; false without one.</summary>
        public bool Insert(BMImage image)
        {
            if (currentChipRun == null || image == null)
            {
                return false;
            }
            currentChipRun.ImageDataArrayList.Add(image);
            currentChipRun.iNumOfImageData = currentChipRun.ImageDataArrayList.Count;
            return true;
        }
    }
}

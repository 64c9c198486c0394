using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// What a run is to do: the application, the thermal protocol, the reference dye and probes
    /// with their exposures, and the post-processing to start afterwards. Passed between the GUI
    /// and the instrument, so serializable.
    /// </summary>
    [Serializable]
    public class ProtocolInformation
    {
        public string Name = "";
        public string Description = "";
        public VelnoRiaApplications Application;
        public ProtocolModelTemplate Protocol = new ProtocolModelTemplate();
        public Dye ReferenceDye;
        /// <summary>Exposure of the reference dye image, in seconds.</summary>
        public decimal ReferenceDyeExposure;
        public List<ProbeType> Probes = new List<ProbeType>();
        /// <summary>Exposure of each probe's image, in seconds.</summary>
        public Dictionary<ProbeType, decimal> ProbesExposure = new Dictionary<ProbeType, decimal>();
        public bool AutoFocus;
        public bool AutoExposure;
        public bool AutoCaptureTime;
        public bool CaptureFirstReferenceOnly;
        /// <summary>Digital PCR setup (template file) of the run, or null.</summary>
        public string DIDSetup;
        public GenoTypeLabelingSetup GenotypeSetup;
        public string PostProcessingExecutable;
        public string PostProcessingArgument;
    }

    /// <summary>
    /// Everything about one chip run before and while it runs: the protocol information plus the
    /// project paths, template and recovery choices, calibration results and progress. Saved as the
    /// recovery file and loaded back with Load.
    /// </summary>
    [Serializable]
    public class ChipRunInformation : ProtocolInformation
    {
        public string Path;
        /// <summary>Path with its tags replaced, where the run is written.</summary>
        public string ParsedPath;
        public string TemplatePath;
        public bool UseTemplate;
        public bool Recover;
        public bool UseCache;
        public string CachePath;
        public string Barcode;
        /// <summary>Time of the first capture and of each later one, in seconds.</summary>
        public decimal CaptureTimeFirst;
        public decimal CaptureTimeRemaining;
        public decimal Focus;
        public decimal CalibrationTemperature;
        /// <summary>Where a resumed run starts; null for a new run.</summary>
        public ProtocolLocation? StartLocation;
        public ProtocolLocation LastLocation;
        /// <summary>Blocks of a block-tracked chip this run uses.</summary>
        public bool[] ActiveBlocks = new bool[0];

        /// <summary>Index of the first active block; 0 when none is active.</summary>
        public int FirstActiveBlocks
        {
            get { return Math.Max(0, Array.IndexOf(ActiveBlocks, true)); }
        }

        private static string D(decimal v) { return v.ToString(CultureInfo.InvariantCulture); }
        private static decimal D(XElement e, string name) { return decimal.Parse((string)e.Element(name), CultureInfo.InvariantCulture); }
        private static XElement Location(string name, ProtocolLocation l)
        {
            return new XElement(name, new XAttribute("Segment", l.OriginalProtocolSegmentIndex),
                new XAttribute("Repeat", l.OriginalProtocolRepeat), new XAttribute("Slice", l.OriginalProtocolSliceIndex));
        }
        private static ProtocolLocation Location(XElement e)
        {
            return new ProtocolLocation { OriginalProtocolSegmentIndex = (int)e.Attribute("Segment"),
                OriginalProtocolRepeat = (int)e.Attribute("Repeat"), OriginalProtocolSliceIndex = (int)e.Attribute("Slice") };
        }

        /// <summary>
        /// Writes the information as XML; dyes and probes are written by name and found again in
        /// the chemistry data by Load.
        /// </summary>
        public void Save(string fileName)
        {
            XElement probes = new XElement("Probes");
            foreach (ProbeType probe in Probes)
            {
                XElement p = new XElement("Probe", new XAttribute("Name", probe.Name));
                decimal exposure;
                if (ProbesExposure.TryGetValue(probe, out exposure))
                {
                    p.Add(new XAttribute("Exposure", D(exposure)));
                }
                probes.Add(p);
            }
            XElement protocol = new XElement("Protocol", ToXml(Protocol));
            XElement root = new XElement("ChipRunInformation",
                new XElement("Name", Name), new XElement("Description", Description),
                new XElement("Application", Application.ToString()),
                protocol,
                new XElement("ReferenceDye", ReferenceDye == null ? "" : ReferenceDye.Name),
                new XElement("ReferenceDyeExposure", D(ReferenceDyeExposure)),
                probes,
                new XElement("AutoFocus", AutoFocus), new XElement("AutoExposure", AutoExposure),
                new XElement("AutoCaptureTime", AutoCaptureTime), new XElement("CaptureFirstReferenceOnly", CaptureFirstReferenceOnly),
                new XElement("DIDSetup", DIDSetup), new XElement("PostProcessingExecutable", PostProcessingExecutable),
                new XElement("PostProcessingArgument", PostProcessingArgument),
                new XElement("Path", Path), new XElement("ParsedPath", ParsedPath), new XElement("TemplatePath", TemplatePath),
                new XElement("UseTemplate", UseTemplate), new XElement("Recover", Recover),
                new XElement("UseCache", UseCache), new XElement("CachePath", CachePath), new XElement("Barcode", Barcode),
                new XElement("CaptureTimeFirst", D(CaptureTimeFirst)), new XElement("CaptureTimeRemaining", D(CaptureTimeRemaining)),
                new XElement("Focus", D(Focus)), new XElement("CalibrationTemperature", D(CalibrationTemperature)),
                Location("LastLocation", LastLocation),
                new XElement("ActiveBlocks", string.Join(",", Array.ConvertAll(ActiveBlocks, b => b ? "1" : "0"))));
            if (StartLocation.HasValue)
            {
                root.Add(Location("StartLocation", StartLocation.Value));
            }
            if (GenotypeSetup != null)
            {
                root.Add(new XElement("GenotypeSetup", ToXml(GenotypeSetup)));
            }
            root.Save(fileName);
        }

        /// <summary>
        /// Reads information written by Save. The reference dye and the probes are taken from the
        /// given chemistry lists by name; a name missing from them leaves the dye null or the probe
        /// out.
        /// </summary>
        public static ChipRunInformation Load(string fileName, IEnumerable<Dye> dyes, IEnumerable<ProbeType> probes)
        {
            XElement root = XElement.Load(fileName);
            ChipRunInformation info = new ChipRunInformation();
            info.Name = (string)root.Element("Name");
            info.Description = (string)root.Element("Description");
            info.Application = (VelnoRiaApplications)Enum.Parse(typeof(VelnoRiaApplications), (string)root.Element("Application"));
            using (System.Xml.XmlReader r = root.Element("Protocol").FirstNode is XElement p ? p.CreateReader() : null)
            {
                info.Protocol = (ProtocolModelTemplate)new XmlSerializer(typeof(ProtocolModelTemplate)).Deserialize(r);
            }
            string dyeName = (string)root.Element("ReferenceDye");
            foreach (Dye dye in dyes)
            {
                if (dye.Name == dyeName)
                {
                    info.ReferenceDye = dye;
                }
            }
            info.ReferenceDyeExposure = D(root, "ReferenceDyeExposure");
            foreach (XElement p in root.Element("Probes").Elements("Probe"))
            {
                foreach (ProbeType probe in probes)
                {
                    if (probe.Name == (string)p.Attribute("Name"))
                    {
                        info.Probes.Add(probe);
                        if (p.Attribute("Exposure") != null)
                        {
                            info.ProbesExposure[probe] = decimal.Parse((string)p.Attribute("Exposure"), CultureInfo.InvariantCulture);
                        }
                        break;
                    }
                }
            }
            info.AutoFocus = (bool)root.Element("AutoFocus");
            info.AutoExposure = (bool)root.Element("AutoExposure");
            info.AutoCaptureTime = (bool)root.Element("AutoCaptureTime");
            info.CaptureFirstReferenceOnly = (bool)root.Element("CaptureFirstReferenceOnly");
            info.DIDSetup = NullIfEmpty(root, "DIDSetup");
            info.PostProcessingExecutable = NullIfEmpty(root, "PostProcessingExecutable");
            info.PostProcessingArgument = NullIfEmpty(root, "PostProcessingArgument");
            info.Path = NullIfEmpty(root, "Path");
            info.ParsedPath = NullIfEmpty(root, "ParsedPath");
            info.TemplatePath = NullIfEmpty(root, "TemplatePath");
            info.UseTemplate = (bool)root.Element("UseTemplate");
            info.Recover = (bool)root.Element("Recover");
            info.UseCache = (bool)root.Element("UseCache");
            info.CachePath = NullIfEmpty(root, "CachePath");
            info.Barcode = NullIfEmpty(root, "Barcode");
            info.CaptureTimeFirst = D(root, "CaptureTimeFirst");
            info.CaptureTimeRemaining = D(root, "CaptureTimeRemaining");
            info.Focus = D(root, "Focus");
            info.CalibrationTemperature = D(root, "CalibrationTemperature");
            info.LastLocation = Location(root.Element("LastLocation"));
            if (root.Element("StartLocation") != null)
            {
                info.StartLocation = Location(root.Element("StartLocation"));
            }
            string blocks = (string)root.Element("ActiveBlocks");
            info.ActiveBlocks = blocks.Length == 0 ? new bool[0] : Array.ConvertAll(blocks.Split(','), b => b == "1");
            XElement genotype = root.Element("GenotypeSetup");
            if (genotype != null && genotype.FirstNode is XElement g)
            {
                info.GenotypeSetup = (GenoTypeLabelingSetup)new XmlSerializer(typeof(GenoTypeLabelingSetup)).Deserialize(g.CreateReader());
            }
            return info;
        }

        private static string NullIfEmpty(XElement root, string name)
        {
            string s = (string)root.Element(name);
            return string.IsNullOrEmpty(s) ? null : s;
        }

        private static XElement ToXml<T>(T value)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return XElement.Parse(writer.ToString());
        }
    }

    /// <summary>
    /// Capture calibration given to the instrument (LOAD_CALIBRATION) instead of calibrating:
    /// exposures and capture times in seconds, and the focus position.
    /// </summary>
    [Serializable]
    public class CalibrationInformation
    {
        public decimal ReferenceDyeExposure;
        public Dictionary<ProbeType, decimal> ProbesExposure = new Dictionary<ProbeType, decimal>();
        public decimal Focus;
        public decimal CaptureTimeFirst;
        public decimal CaptureTimeRemaining;
    }
}

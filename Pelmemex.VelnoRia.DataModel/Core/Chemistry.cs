/*
 * Reads the chemistry XML into the static ChemistryData arrays. RetrievePreDefinedAppData first
 * parses the Dyes element into Dye objects, then the ProbeTypes element into ProbeType objects
 * that refer to those dyes by name. Both arrays are published only once the whole file has been
 * read, so any failure returns false and leaves the earlier arrays in place. Callers reach the
 * loader through a singleton that is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// A fluorescent dye of the chemistry file (AppData_XML/Dyes/DyeN), with the filter wavelengths
    /// used to image it and the default auto-exposure targets of the Dyes element.
    /// </summary>
    [Serializable]
    public class Dye
    {
        public string Name = "";
        public double dEmissionFilterWaveLength;
        public double dExcitationFilterWaveLength;
        public bool bCanBeUsedAsPassiveReference;
        /// <summary>
        /// Stays 1.0 when the ExposureRatio60To20 attribute is absent.
        /// </summary>
        public double d60To20ExposureRatio = 1.0;
        public double dPassiveReferenceDefaultExposureTime;
        public double dTargetInitialUpperIntensity;
        public double dTargetInitialDesiredIntensity;
        public double dTargetInitialLowerIntensity;

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A probe of the chemistry file (AppData_XML/ProbeTypes/ProbeTypeN): a name, its reporter dye
    /// and its auto-exposure targets.
    /// </summary>
    [Serializable]
    public class ProbeType
    {
        public string Name = "";
        public Dye ReporterDye;
        public double dDefaultExposureTime;
        public double dTargetInitialUpperIntensity;
        public double dTargetInitialDesiredIntensity;
        public double dTargetInitialLowerIntensity;

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The dyes and probes loaded from the chemistry file by AppDataCollection.
    /// </summary>
    public static class ChemistryData
    {
        /// <summary>
        /// Both arrays start empty, so a Length of 0 means nothing has been loaded yet; the loader
        /// replaces each array whole rather than editing it.
        /// </summary>
        public static Dye[] DyeArray = new Dye[0];
        public static ProbeType[] ProbeTypeArray = new ProbeType[0];
    }

    /// <summary>
    /// Loads the predefined application data (the chemistry file XML_FILE_PATH.strAppDataXmlfile,
    /// the AppData_XML document the dye/probe editor writes) into ChemistryData.
    /// </summary>
    public class AppDataCollection
    {
        private static AppDataCollection singleton;

        /// <summary>
        /// Created on the first call; every later call returns the same instance.
        /// </summary>
        public static AppDataCollection GetSingleton()
        {
            if (singleton == null)
            {
                singleton = new AppDataCollection();
            }
            return singleton;
        }

        /// <summary>
        /// Reads the chemistry file; returns false when it is missing or malformed, or when a probe
        /// names a dye the file does not define. With reload false, data already loaded is kept.
        /// </summary>
        public bool RetrievePreDefinedAppData(bool reload)
        {
            // A file that defines no dyes leaves DyeArray empty, so in that case the file is read
            // again on every call.
            if (!reload && ChemistryData.DyeArray.Length > 0)
            {
                return true;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, DTDs and external entities referenced by the file are not
                // fetched during loading.
                doc.XmlResolver = null;
                doc.Load(XML_FILE_PATH.strAppDataXmlfile);
                XmlElement root = doc.DocumentElement;
                XmlElement dyesNode = root["Dyes"];
                // This element is optional. When it is present, every dye receives the same four
                // auto-exposure values from it; when it is absent, those values stay 0.
                XmlElement exposure = dyesNode["DefaultAutoExposure"];

                List<Dye> dyes = new List<Dye>();
                // Dyes are read as Dye1 to DyeN using the iNumOfDyes count; a missing count or a
                // missing DyeN element throws, and the catch below turns that into false.
                int numOfDyes = int.Parse(dyesNode.GetAttribute("iNumOfDyes"), CultureInfo.InvariantCulture);
                for (int i = 1; i <= numOfDyes; i++)
                {
                    XmlElement node = dyesNode["Dye" + i];
                    Dye dye = new Dye();
                    dye.Name = node.GetAttribute("Name");
                    dye.dEmissionFilterWaveLength = GetDouble(node, "EmissionFilterWaveLength", 0);
                    dye.dExcitationFilterWaveLength = GetDouble(node, "ExcitationFilterWaveLength", 0);
                    dye.bCanBeUsedAsPassiveReference = string.Equals(node.GetAttribute("bCanBeUsedAsPassiveReference"), "true", StringComparison.OrdinalIgnoreCase);
                    dye.d60To20ExposureRatio = GetDouble(node, "ExposureRatio60To20", 1.0);
                    if (exposure != null)
                    {
                        dye.dPassiveReferenceDefaultExposureTime = GetDouble(exposure, "dPassiveReferenceDefaultExposureTime", 0);
                        dye.dTargetInitialUpperIntensity = GetDouble(exposure, "dTargetInitialUpperIntensity", 0);
                        dye.dTargetInitialDesiredIntensity = GetDouble(exposure, "dTargetInitialDesiredIntensity", 0);
                        dye.dTargetInitialLowerIntensity = GetDouble(exposure, "dTargetInitialLowerIntensity", 0);
                    }
                    dyes.Add(dye);
                }

                List<ProbeType> probes = new List<ProbeType>();
                XmlElement probesNode = root["ProbeTypes"];
                int numOfProbes = int.Parse(probesNode.GetAttribute("iNumOfProbeTypes"), CultureInfo.InvariantCulture);
                for (int i = 1; i <= numOfProbes; i++)
                {
                    XmlElement node = probesNode["ProbeType" + i];
                    ProbeType probe = new ProbeType();
                    probe.Name = node.GetAttribute("Name");
                    string dyeName = node.GetAttribute("ReporterDye");
                    // Names must match exactly, including case; when two dyes share a name, the
                    // first one is used.
                    probe.ReporterDye = dyes.Find(d => d.Name == dyeName);
                    if (probe.ReporterDye == null)
                    {
                        // Returning here, before the arrays are assigned, keeps the previously
                        // loaded data.
                        return false;
                    }
                    probe.dDefaultExposureTime = GetDouble(node, "dDefaultExposureTime", 0);
                    probe.dTargetInitialUpperIntensity = GetDouble(node, "dTargetInitialUpperIntensity", 0);
                    probe.dTargetInitialDesiredIntensity = GetDouble(node, "dTargetInitialDesiredIntensity", 0);
                    probe.dTargetInitialLowerIntensity = GetDouble(node, "dTargetInitialLowerIntensity", 0);
                    probes.Add(probe);
                }

                // Both arrays are swapped in only after every dye and probe has been parsed.
                ChemistryData.DyeArray = dyes.ToArray();
                ChemistryData.ProbeTypeArray = probes.ToArray();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static double GetDouble(XmlElement node, string name, double defaultValue)
        {
            string s = node.GetAttribute(name);
            // An absent or empty attribute yields the default. Numbers are parsed with the
            // invariant culture, so "2.5" reads the same on every locale, while text that is not a
            // number throws.
            return s.Length == 0 ? defaultValue : double.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}

/*
 * Builds a SpectralCrossTalk from the SpectralCrossTalk section of the system-configuration XML
 * stored with a chip run. A null run, empty config or missing section gives a fresh default
 * instance.
 */
using System.Globalization;
using System.Xml;
using Pelmemex.VelnoRia.DataModel;

namespace Systems.SystemConfigManager
{
    public partial class SpectralCrossTalk
    {
        public static SpectralCrossTalk GetChipRunSpectralCrossTalk(ChipRun chipRun)
        {
            SpectralCrossTalk crossTalk = new SpectralCrossTalk();
            string systemConfig = chipRun == null ? null : chipRun.SystemConfig;
            if (string.IsNullOrEmpty(systemConfig))
                return crossTalk;
            XmlDocument document = new XmlDocument();
            document.LoadXml(systemConfig);
            // Only the first SpectralCrossTalk element is read; later ones are ignored.
            XmlNodeList tables = document.GetElementsByTagName("SpectralCrossTalk");
            if (tables.Count == 0)
                return crossTalk;
            foreach (XmlNode node in tables[0].ChildNodes)
            {
                XmlElement element = node as XmlElement;
                // Non-element children, such as comments or whitespace, are skipped.
                if (element == null)
                    continue;
                // The key is "SourceDye|TargetDye". For example, FAM to VIC with dSlope "0.05"
                // stores 0.05 under "FAM|VIC". A repeated pair overwrites the earlier slope.
                // Invariant culture makes the decimal point parse the same in every locale.
                crossTalk.m_Slopes[element.GetAttribute("SourceDye") + "|" + element.GetAttribute("TargetDye")] =
                    double.Parse(element.GetAttribute("dSlope"), CultureInfo.InvariantCulture);
            }
            return crossTalk;
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Pelmemex.VelnoRia.Common
{
    /// <summary>
    /// Company and system ID from the Header element of a configuration XML.
    /// </summary>
    public struct PelmemexXmlHeaderInfo
    {
        public string Company;
        public string SystemID;
    }

    /// <summary>
    /// Reads one configuration XML and looks up attributes by element name (the first element of
    /// that name below the root). A plain .xml is read as it is; an encoded .xmx goes to Cipher.
    /// </summary>
    public partial class CXMLParser
    {
        private XmlDocument m_Document;

        public CXMLParser()
        {
        }

        /// <summary>
        /// False when the file cannot be read or parsed, or its root element is not strRoot.
        /// </summary>
        public bool ParseXMLFile(string strFileName, string strRoot)
        {
            m_Document = null;
            try
            {
                XmlDocument document = new XmlDocument();
                using (XmlTextReader reader = GetXmlTextReaderFromXMXorXMLFile(strFileName))
                {
                    document.Load(reader);
                }
                if (document.DocumentElement == null || document.DocumentElement.Name != strRoot)
                    return false;
                m_Document = document;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Company and SystemID attributes of the Header element; null where absent.
        /// </summary>
        public PelmemexXmlHeaderInfo ReadHeaderInfo()
        {
            PelmemexXmlHeaderInfo header = new PelmemexXmlHeaderInfo();
            string value = null;
            if (GetAttributeValue("Header", "Company", ref value)) header.Company = value;
            if (GetAttributeValue("Header", "SystemID", ref value)) header.SystemID = value;
            return header;
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref string StrAttribute)
        {
            XmlAttribute attribute = FindAttribute(StrNodeName, StrAttributeName);
            if (attribute == null) return false;
            StrAttribute = attribute.Value;
            return true;
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref bool bAttribute)
        {
            bool value;
            XmlAttribute attribute = FindAttribute(StrNodeName, StrAttributeName);
            if (attribute == null || !bool.TryParse(attribute.Value.Trim(), out value)) return false;
            bAttribute = value;
            return true;
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref int iAttribute)
        {
            int value;
            XmlAttribute attribute = FindAttribute(StrNodeName, StrAttributeName);
            if (attribute == null || !int.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return false;
            iAttribute = value;
            return true;
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref short sAttribute)
        {
            short value;
            XmlAttribute attribute = FindAttribute(StrNodeName, StrAttributeName);
            if (attribute == null || !short.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return false;
            sAttribute = value;
            return true;
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref double dAttribute)
        {
            double value;
            XmlAttribute attribute = FindAttribute(StrNodeName, StrAttributeName);
            if (attribute == null || !double.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return false;
            dAttribute = value;
            return true;
        }

        private XmlAttribute FindAttribute(string StrNodeName, string StrAttributeName)
        {
            if (m_Document == null) return null;
            XmlNodeList nodes = m_Document.DocumentElement.GetElementsByTagName(StrNodeName);
            return nodes.Count == 0 ? null : nodes[0].Attributes[StrAttributeName];
        }

        /// <summary>
        /// The plain file when it exists, else its .xmx twin. An .xmx is handed to Cipher, which
        /// does not decode here and throws NotSupportedException.
        /// </summary>
        public static XmlTextReader GetXmlTextReaderFromXMXorXMLFile(string strFileName)
        {
            string xmxFileName = Path.ChangeExtension(strFileName, ".xmx");
            if (!File.Exists(strFileName) && File.Exists(xmxFileName))
                strFileName = xmxFileName;
            if (string.Compare(Path.GetExtension(strFileName), ".xmx", StringComparison.OrdinalIgnoreCase) == 0)
                return new XmlTextReader(new StringReader(Cipher.ReadEncodedFile(strFileName, Cipher.Scheme.RijndaelManaged)));
            return new XmlTextReader(strFileName);
        }
    }
}

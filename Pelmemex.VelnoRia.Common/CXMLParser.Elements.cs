using System.Collections;
using System.Xml;

namespace Pelmemex.VelnoRia.Common
{
    /// <summary>Attribute name and value of a CXMLElement.</summary>
    public struct StStringPair
    {
        public string m_strName;
        public string m_strValue;
    }

    /// <summary>
    /// One element of a parsed XML tree: its name, its attributes (StStringPair) and its child
    /// elements, reached through the indexer.
    /// </summary>
    public class CXMLElement
    {
        public string m_strElementName;
        public ArrayList m_arAttributes = new ArrayList();
        private readonly ArrayList m_children = new ArrayList();

        public int Count { get { return m_children.Count; } }

        public object this[int index] { get { return m_children[index]; } }

        internal static CXMLElement FromNode(XmlElement node)
        {
            CXMLElement element = new CXMLElement();
            element.m_strElementName = node.Name;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                StStringPair pair;
                pair.m_strName = attribute.Name;
                pair.m_strValue = attribute.Value;
                element.m_arAttributes.Add(pair);
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement)
                {
                    element.m_children.Add(FromNode((XmlElement)child));
                }
            }
            return element;
        }
    }

    public partial class CXMLParser
    {
        /// <summary>The root element of the file read by CXMLParser(path), as a CXMLElement tree.</summary>
        public ArrayList RootNodes = new ArrayList();

        /// <summary>Reads a whole XML file (an encoded .xmx goes to Cipher) into RootNodes.</summary>
        public CXMLParser(string strFileName)
        {
            XmlDocument document = new XmlDocument();
            using (XmlTextReader reader = GetXmlTextReaderFromXMXorXMLFile(strFileName))
            {
                document.Load(reader);
            }
            RootNodes.Add(CXMLElement.FromNode(document.DocumentElement));
        }
    }
}

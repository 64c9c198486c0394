/*
 * Holds an XML document in memory as a tree of GXDElement nodes. Each node has a name, text data,
 * named attributes, comments and named children. GXDFile reads a file into a hidden element named
 * Root by walking the XmlDocument's node lists recursively. It writes Root's children back out
 * through GetAsXmlNode and can mirror the tree into a Windows Forms TreeView. Name lookups are
 * exact and case-sensitive, and the add methods refuse a second attribute or child with a name
 * already present. The typed attribute getters throw GXDFindException for a missing name and
 * GXDConvertException for text that will not convert.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.IO;

namespace Pelmemex.Common.Seldenor.Tools.Xml
{
    /// <summary>
    /// A name and value pair; both start as empty strings, and GXDElement compares Name to keep
    /// attributes distinct within one element.
    /// </summary>
    public class GXDAttribute
    {
        public GXDAttribute()
        {
        }

        public GXDAttribute(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        //Properties
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        //Fields
        private string name = "";
        private string value = "";
    }

    /// <summary>
    /// Text of an XML comment without the delimiters, since it is taken from XmlComment.InnerText
    /// and written back through CreateComment.
    /// </summary>
    public class Comment
    {
        public Comment(string value)
        {
            this.value = value;
        }
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }
        private string value = "";
    }
    /// <summary>
    /// One node of the tree: Data holds the element's text, while attributes, comments and child
    /// elements sit in separate lists, so their relative order in the source is not kept.
    /// </summary>
    public class GXDElement
    {
        public GXDElement(string name)
        {
            this.name = name;
        }
        public GXDElement()
        {
        }

        //Properties
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public string Data
        {
            get { return data; }
            set { data = value; }
        }
        /// <summary>
        /// Builds a detached XmlElement in xmldoc and recurses for each child; content comes out as
        /// text first, then comments, then child elements, so a comment that sat between two
        /// children in the read file is written before all of them.
        /// </summary>
        public XmlNode GetAsXmlNode(XmlDocument xmldoc)
        {
            XmlNode node = xmldoc.CreateElement(name);
            node.InnerText = data;
            for (int i = 0; i < Attributes.Length; i++)
            {
                
                XmlAttribute attrib = xmldoc.CreateAttribute(Attributes[i].Name);
                attrib.Value = Attributes[i].Value;
                node.Attributes.Append(attrib);
            }
            for (int i = 0; i < Comments.Length; i++)
            {
                XmlComment comment = xmldoc.CreateComment(Comments[i].Value);
                node.AppendChild(comment);
            }
            for (int i = 0; i < Elements.Length; i++)
            {
                XmlNode child = Elements[i].GetAsXmlNode(xmldoc);
                node.AppendChild(child);
            }
            return node;
        }

        //Attributes
        public GXDAttribute[] Attributes
        {
            // ToArray returns a new array on each call, so callers may add attributes while
            // looping over it, but the GXDAttribute objects in it are the element's own, so
            // setting Value on one changes the element.
            get { return (GXDAttribute[])attributes.ToArray(typeof(GXDAttribute)); }
        }
        public GXDAttribute GetGXDAttribute(string name)
        {
            return null;
        }
        /// <summary>
        /// Returns false and leaves the existing attribute untouched when the name is already
        /// present; matching is exact, so "Id" and "id" can both exist.
        /// </summary>
        public bool AddAttribute(GXDAttribute attribute)
        {
            foreach (GXDAttribute a in Attributes)
            {
                if (a.Name == attribute.Name)
                {
                    //attribute already exits, don't add it twice
                    return false;
                }
            }
            attributes.Add(attribute);
            return true;
        }
        /// <summary>
        /// Finds the attribute, or appends it when create is true, and then sets its value; with
        /// create false and no match, nothing is stored and null comes back.
        /// </summary>
        public GXDAttribute SetAttribute(string name, string value, bool create)
        {
            GXDAttribute a = GetAttribute(name, create);
            if (a != null)
            {
                a.Value = value;
                return a;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Linear search by exact name; with create true, a missing attribute is appended with an
        /// empty value.
        /// </summary>
        public GXDAttribute GetAttribute(string name, bool create)
        {
            foreach (GXDAttribute a in Attributes)
            {
                if (a.Name == name)
                {
                    return a;
                }
            }
            if (create == true)
            {
                GXDAttribute a = new GXDAttribute();
                a.Name = name;
                attributes.Add(a);
                return a;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Uses Convert.ToInt32 under the current culture: "42" gives 42, while "4.2" or
        /// "3000000000" fail and are rethrown as GXDConvertException without the inner exception.
        /// </summary>
        public int GetAttributeValueAsInt(string name)
        {
            int value = 0;
            GXDAttribute a = GetAttribute(name, false);
            if (a == null)
            {
                throw new GXDFindException();
            }
            else
            {
                try
                {
                    value = System.Convert.ToInt32(a.Value);
                }
                catch
                {
                    throw new GXDConvertException();
                }
            }
            return value;
        }
        /// <summary>
        /// Parses with the invariant culture (1.5), as the files' writers write their doubles.
        /// </summary>
        public double GetAttributeValueAsDouble(string name)
        {
            double value = 0;
            GXDAttribute a = GetAttribute(name, false);
            if (a == null)
            {
                throw new GXDFindException();
            }
            else
            {
                try
                {
                    value = System.Convert.ToDouble(a.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    throw new GXDConvertException();
                }
            }
            return value;
        }
        /// <summary>
        /// Convert.ToBoolean accepts only true or false in any letter case, so "1" or "yes" ends as
        /// GXDConvertException.
        /// </summary>
        public bool GetAttributeValueAsBool(string name)
        {
            bool value = false;
            GXDAttribute a = GetAttribute(name, false);
            if (a == null)
            {
                throw new GXDFindException();
            }
            else
            {
                try
                {
                    value = System.Convert.ToBoolean(a.Value);
                }
                catch
                {
                    throw new GXDConvertException();
                }
            }
            return value;
        }
        /// <summary>
        /// No conversion is done, so only a missing name throws.
        /// </summary>
        public string GetAttributeValueAsString(string name)
        {
            GXDAttribute a = GetAttribute(name, false);
            if (a == null)
            {
                throw new GXDFindException();
            }
            else
            {
                return a.Value;
            }
        }

        //Comments
        public Comment[] Comments
        {
            get { return (Comment[])comments.ToArray(typeof(Comment)); }
        }
        /// <summary>
        /// Comments are not checked for duplicates, unlike attributes and child elements.
        /// </summary>
        public bool AddComment(Comment comment)
        {
            comments.Add(comment);
            return true;
        }

        //elements
        public GXDElement[] Elements
        {
            get { return (GXDElement[])elements.ToArray(typeof(GXDElement)); }
        }
        /// <summary>
        /// Removes the child that GetElement finds, the first one with that exact name; returns
        /// false when there is none.
        /// </summary>
        public bool RemoveElement(string name)
        {
            GXDElement e = GetElement(name, false);
            if (e == null)
            {
                return false;
            }
            else
            {
                elements.Remove(e);
                return true;
            }
        }
        public bool AddElement(GXDElement element)
        {
            foreach (GXDElement e in Elements)
            {
                if (e.Name == element.Name)
                {
                    //element already exits, don't add it twice
                    return false;
                }
            }
            elements.Add(element);
            return true;
        }
        /// <summary>
        /// Same find-or-create rule as GetAttribute; a created child has empty data and no
        /// attributes or children.
        /// </summary>
        public GXDElement GetElement(string name, bool create)
        {
            foreach (GXDElement e in Elements)
            {
                if (e.Name == name)
                {
                    return e;
                }
            }
            if (create == true)
            {
                GXDElement e = new GXDElement();
                e.Name = name;
                elements.Add(e);
                return e;
            }
            else
            {
                return null;
            }
        }

        //Fields
        private string name = "";
        private string data = "";
        private ArrayList attributes = new ArrayList();
        private ArrayList elements = new ArrayList();
        private ArrayList comments = new ArrayList();
    }

    public class GXDConvertException : GXDException
    {
        public GXDConvertException() : base("Failed to convert value to type") { }
    }
    public class GXDFindException : GXDException
    {
        public GXDFindException() : base("Failed to find value")
        {
        }
    }
    public class GXDException : Exception
    {
        public GXDException(string msg)
        {
            message = msg;
        }
        public string message = "";
    }

    /// <summary>
    /// Owns the hidden Root element; only its children are read from and written to a file.
    /// </summary>
    public class GXDFile
    {
        public GXDFile()
        {
        }
        /// <summary>
        /// Looks up a top-level element, meaning a direct child of Root.
        /// </summary>
        public GXDElement GetElement(string name, bool create)
        {
            return rootElement.GetElement(name, create);
        }
        public void WriteFile(string filepath)
        {
            try
            {
                XmlTextWriter writer = new XmlTextWriter(filepath, Encoding.UTF8);
                XmlDocument xmldoc = new XmlDocument();
                for (int i = 0; i < rootElement.Elements.Length; i++)
                {
                    XmlNode node = rootElement.Elements[i].GetAsXmlNode(xmldoc);
                    // An XmlDocument allows one document element, so if Root has two or more
                    // children this AppendChild throws, which is reported as "Error writing file".
                    xmldoc.AppendChild(node);
                }
                // Writes only the nodes held in xmldoc, so no XML declaration is written, through
                // a UTF-8 writer.
                xmldoc.WriteContentTo(writer);
                writer.Close();
            }
            catch
            {
                throw new GXDException("Error writing file");
            }
        }
        public void ReadFile(string filepath)
        {
            string contents;
            try
            {
                // StreamReader honours a byte order mark and otherwise reads the file as UTF-8.
                StreamReader reader = new StreamReader(filepath);
                contents = reader.ReadToEnd();
                reader.Close();
            }
            catch
            {
                throw new GXDException("Error reading file");
            }
            //Parse File
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(contents);
                // Parsed nodes are added to the existing Root, so a second ReadFile on the same
                // object merges into the first, and AddElement refuses a top-level element whose
                // name is already there.
                ReadXMLNodes(xmldoc.ChildNodes, rootElement);
            }
            catch
            {
                // Any parse or tree-building failure, malformed XML included, becomes this one
                // generic exception.
                throw new GXDException("Error parsing xml file");
            }
        }
        private void ReadXMLNodes(XmlNodeList nodes, GXDElement e)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlNode node = nodes[i];
                ReadXMLNode(node, e);
            }
        }
        private void ReadXMLNode(XmlNode node, GXDElement e)
        {
            Type type = node.GetType();
            // Compares exact runtime types, so CDATA sections, whitespace nodes, the XML
            // declaration and processing instructions all reach the last branch and are dropped;
            // each text node overwrites Data, so for <a>x<!--c-->y</a> Data ends as "y" and the
            // comment is kept.
            if (type == typeof(XmlElement))
            {
                ProcessElement(node, e);
            }
            else if (type == typeof(XmlComment))
            {
                ProcessComment(node, e);
            }
            else if (type == typeof(XmlText))
            {
                //Value
                e.Data = node.InnerText;
            }
            else
            {
                //Whitespace, do nothing
            }
        }
        private void ProcessComment(XmlNode node, GXDElement e)
        {
            Comment c = new Comment(((XmlComment)node).InnerText);
            e.AddComment(c);
        }
        /// <summary>
        /// Builds the new element from the XmlElement's name and attributes, then fills it through
        /// the same recursion.
        /// </summary>
        private void ProcessElement(XmlNode node, GXDElement e)
        {
            XmlElement element = (XmlElement)node;
            GXDElement ge = new GXDElement();
            ge.Name = element.Name;
            e.AddElement(ge);
            if (element.HasAttributes == true)
            {
                foreach (XmlAttribute attrib in element.Attributes)
                {
                    ge.AddAttribute(new GXDAttribute(attrib.Name, attrib.Value));
                }
            }
            // An element with a text child takes the recursive path, where the XmlText branch sets
            // Data; the else branch is reached only for an empty element such as <a/>, whose
            // InnerText is empty.
            if (element.HasChildNodes == true)
            {
                ReadXMLNodes(element.ChildNodes, ge);
            }
            else
            {
                // get data of element
                ge.Data = node.InnerText;
            }
        }

        /// <summary>
        /// Clears the control and lists Root's contents at the top level, with no node for Root
        /// itself.
        /// </summary>
        public void BuildTree(System.Windows.Forms.TreeView tree)
        {
            tree.Nodes.Clear();
            AddNodes(rootElement, tree.Nodes);
        }
        /// <summary>
        /// Attributes and comments become leaf nodes labelled "A : name = value" and "C : text";
        /// each child element becomes "name", or "name = data" when it has data, and its own
        /// contents are added beneath it recursively.
        /// </summary>
        private void AddNodes(GXDElement node, TreeNodeCollection treenode)
        {
            for (int i = 0; i < node.Attributes.Length; i++)
            {
                treenode.Add("A : " + node.Attributes[i].Name + " = " + node.Attributes[i].Value);
            }
            for (int i = 0; i < node.Comments.Length; i++)
            {
                treenode.Add("C : " + node.Comments[i].Value);
            }
            for (int i = 0; i < node.Elements.Length; i++)
            {
                TreeNode n = null;
                if (node.Elements[i].Data == "")
                {
                    n = treenode.Add(node.Elements[i].Name);
                }
                else
                {
                    n = treenode.Add(node.Elements[i].Name + " = " + node.Elements[i].Data);
                }
                AddNodes(node.Elements[i], n.Nodes);
            }
        }

        /// <summary>
        /// Serves only as a container; its name is never written to a file or shown in the tree.
        /// </summary>
        private GXDElement rootElement = new GXDElement("Root");
    }
}

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace ModuleManagement.AppXmlReader
{
    /// <summary>
    /// Reads the application's App.xml, a plain document:
    /// &lt;VelnoRiaApp&gt; with one element per setting (Application, Icon, Splash, RegistryKey,
    /// ApplicationVersion, AboutProductName, AboutDialogTitle, AttributeIncrementName, Algorithm,
    /// SecondaryAlgorithm), &lt;Modules&gt;&lt;Module Guid= Product= ModuleType= .../&gt;&lt;/Modules&gt;
    /// (the module discovery targets), and &lt;ToolsMenu&gt;/&lt;ReportsMenu&gt; lists of &lt;Item&gt;.
    /// A missing file or setting reads as empty.
    /// </summary>
    public class VelnoRiaAppXmlReader
    {
        private readonly XElement root;

        public VelnoRiaAppXmlReader(string path)
        {
            try { root = XDocument.Load(path).Root; }
            catch (Exception e) { Console.WriteLine("Can't read {0}.  {1}", path, e.Message); root = new XElement("VelnoRiaApp"); }
            Targets = new ArrayList();
            foreach (XElement m in Elements("Modules", "Module"))
                Targets.Add(new ModuleDiscoveryTarget
                {
                    Guid = Attr(m, "Guid"), Product = Attr(m, "Product"), ModuleType = Attr(m, "ModuleType"), ModuleName = Attr(m, "ModuleName"),
                    Name = Attr(m, "Name"), DisplayName = Attr(m, "DisplayName"), Tag1 = Attr(m, "Tag1"), Tag2 = Attr(m, "Tag2"),
                    IsRootView = Attr(m, "RootView") == "true", IsSplitView = Attr(m, "SplitView") == "true"
                });
        }

        /// <summary>The ModuleDiscoveryTarget entries, in file order.</summary>
        public ArrayList Targets { get; }

        private string Value(string name) { return (string)root.Element(name) ?? string.Empty; }
        private static string Attr(XElement e, string name) { return (string)e.Attribute(name) ?? string.Empty; }
        private System.Collections.Generic.IEnumerable<XElement> Elements(string list, string item)
        {
            XElement e = root.Element(list);
            return e == null ? new XElement[0] : e.Elements(item);
        }

        public string GetApplication() { return Value("Application"); }
        public string GetIcon() { return Value("Icon"); }
        public string GetSplash() { return Value("Splash"); }
        public string GetRegistryKey() { return Value("RegistryKey"); }
        public string GetApplicationVersion() { return Value("ApplicationVersion"); }
        public string GetAboutProductName() { return Value("AboutProductName"); }
        public string GetAboutDialogTitle() { return Value("AboutDialogTitle"); }
        public string GetAttributeIncrementName() { return Value("AttributeIncrementName"); }
        public string GetAlgorithm() { return Value("Algorithm"); }
        public string GetSecondaryAlgorithm() { return Value("SecondaryAlgorithm"); }

        public ArrayList GetToolsMenuItems()
        {
            ArrayList items = new ArrayList();
            foreach (XElement i in Elements("ToolsMenu", "Item"))
                items.Add(new ToolsMenuItem((int?)i.Attribute("ID") ?? 0, Attr(i, "Name"), Attr(i, "Path"), Attr(i, "ExternalSingleton") == "true"));
            return items;
        }

        public Collection<ReportsMenuItem> GetReportsMenuItems()
        {
            Collection<ReportsMenuItem> items = new Collection<ReportsMenuItem>();
            foreach (XElement i in Elements("ReportsMenu", "Item"))
                items.Add(new ReportsMenuItem((int?)i.Attribute("ID") ?? 0, Attr(i, "Name")));
            return items;
        }
    }
}

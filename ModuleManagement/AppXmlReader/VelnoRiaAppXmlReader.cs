/*
 * Loads App.xml once into an XElement tree and answers every later query by walking that tree.
 * Nothing is ever reloaded. The constructor does all the file I/O and fills Targets from the
 * Modules list. Settings are read from direct children of the root, and tree nodes are built
 * recursively on each GetTreeViewRootNodes call. Because a failed load falls back to an empty
 * root, every getter returns empty strings, empty lists, false or zero instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace ModuleManagement.AppXmlReader
{
    /// <summary>
    /// Reads the application's App.xml, a plain document:
    /// &lt;VelnoRiaApp&gt; with one element per setting (Application, Icon, Splash, RegistryKey,
    /// ApplicationVersion, AboutProductName, AboutDialogTitle, AttributeIncrementName, Algorithm,
    /// SecondaryAlgorithm), &lt;Modules&gt;&lt;Module Guid= Product= ModuleType= .../&gt;&lt;/Modules&gt;
    /// (the module discovery targets), &lt;ToolsMenu&gt;/&lt;ReportsMenu&gt; lists of &lt;Item&gt;,
    /// &lt;AppMenu&gt;&lt;Group Name=&gt;&lt;Item&gt;text&lt;/Item&gt;..., &lt;Tasks&gt;&lt;Task View= Task=/&gt;
    /// (the task module of a view) and &lt;TreeView&gt;: nested &lt;Node&gt; elements (attributes
    /// viewGUID, displayName, displayIcon, tag1, tag2, selectionProvider, RemovalKey, an optional
    /// &lt;XmlConfiguration&gt; child) with an optional &lt;SplitView id= splitTag1= splitTag2=
    /// attributeParent= allowDuelPrimaryViews=&gt; holding &lt;Primary&gt;/&lt;Secondary&gt; lists of
    /// &lt;View view1= view2= viewGUID= viewType= tag1= tag2= selectionProvider= RemovalKey=/&gt; and
    /// an optional &lt;Attribute displayIcon= incrementName= isInherit= RemovalKey=&gt; with its own
    /// &lt;Primary&gt;/&lt;Secondary&gt;. A missing file or setting reads as empty.
    /// </summary>
    public class VelnoRiaAppXmlReader
    {
        /// <summary>
        /// Each field holds its attribute's text, or empty when the attribute is absent.
        /// xmlConfiguration holds the text content of the XmlConfiguration child element.
        /// </summary>
        public class AppXmlViewDefinition
        {
            public string view1, view2, viewGUID, viewType, tag1, tag2, xmlConfiguration, selectionProvider, RemovalKey;
        }

        public class AppXmlAttributeDefinition
        {
            public string displayIcon, incrementName, RemovalKey;
            public bool isInherit;
            /// <summary>
            /// These lists start empty, and Node replaces them with the lists built by Views. A
            /// missing Primary or Secondary element therefore leaves an empty list, never null.
            /// </summary>
            public List<AppXmlViewDefinition> primaryViews = new List<AppXmlViewDefinition>(), secondaryViews = new List<AppXmlViewDefinition>();
        }

        public class AppXmlSplitViewDefinition
        {
            /// <summary>
            /// id is 0 when the attribute is missing. A non-integer id makes the int? conversion
            /// throw FormatException while the tree is being built.
            /// </summary>
            public int id;
            public string splitTag1, splitTag2;
            public bool attributeParent, allowDuelPrimaryViews;
            public List<AppXmlViewDefinition> primaryViews = new List<AppXmlViewDefinition>(), secondaryViews = new List<AppXmlViewDefinition>();
            /// <summary>
            /// Null unless the SplitView element has an Attribute child.
            /// </summary>
            public AppXmlAttributeDefinition attributeDef;
        }

        public class AppXmlTreeNodeDefinition
        {
            public string viewGUID, displayName, displayIcon, tag1, tag2, xmlConfiguration, selectionProvider, RemovalKey;
            /// <summary>
            /// Null when the Node element has no SplitView child. Callers must check it before use.
            /// </summary>
            public AppXmlSplitViewDefinition splitViewDef;
            public List<AppXmlTreeNodeDefinition> childViews = new List<AppXmlTreeNodeDefinition>();
        }

        /// <summary>
        /// Never null after the constructor: it is either the loaded document's root or an empty
        /// VelnoRiaApp element.
        /// </summary>
        private readonly XElement root;

        public VelnoRiaAppXmlReader(string path)
        {
            // Any load failure, such as a missing file or malformed XML, is caught and printed to
            // the console. An empty root then takes its place, so the reader stays usable.
            try { root = XDocument.Load(path).Root; }
            catch (Exception e) { Console.WriteLine("Can't read {0}.  {1}", path, e.Message); root = new XElement("VelnoRiaApp"); }
            // Flags count as true only for the exact text "true". "True" or "1" read as false.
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
        /// <summary>
        /// Casting a missing attribute to string gives null. The ?? turns that into an empty
        /// string, so callers never see null.
        /// </summary>
        private static string Attr(XElement e, string name) { return (string)e.Attribute(name) ?? string.Empty; }
        /// <summary>
        /// Returns the item elements under a top-level list element. A missing list gives an empty
        /// array, so callers' loops run zero times.
        /// </summary>
        private System.Collections.Generic.IEnumerable<XElement> Elements(string list, string item)
        {
            XElement e = root.Element(list);
            return e == null ? new XElement[0] : e.Elements(item);
        }

        /// <summary>
        /// Each getter reads the text of a direct child of the root every time it is called. The
        /// value is not cached.
        /// </summary>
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

        /// <summary>
        /// A null list element gives an empty list. Only View children are read; other children are
        /// ignored.
        /// </summary>
        private static List<AppXmlViewDefinition> Views(XElement list)
        {
            List<AppXmlViewDefinition> views = new List<AppXmlViewDefinition>();
            if (list != null)
                foreach (XElement v in list.Elements("View"))
                    views.Add(new AppXmlViewDefinition
                    {
                        view1 = Attr(v, "view1"), view2 = Attr(v, "view2"), viewGUID = Attr(v, "viewGUID"), viewType = Attr(v, "viewType"),
                        tag1 = Attr(v, "tag1"), tag2 = Attr(v, "tag2"), selectionProvider = Attr(v, "selectionProvider"), RemovalKey = Attr(v, "RemovalKey"),
                        xmlConfiguration = (string)v.Element("XmlConfiguration") ?? string.Empty
                    });
            return views;
        }

        /// <summary>
        /// Builds one tree node and then recurses into its direct Node children, so recursion depth
        /// matches the Node nesting. Node elements inside SplitView are not treated as children.
        /// </summary>
        private static AppXmlTreeNodeDefinition Node(XElement n)
        {
            AppXmlTreeNodeDefinition node = new AppXmlTreeNodeDefinition
            {
                viewGUID = Attr(n, "viewGUID"), displayName = Attr(n, "displayName"), displayIcon = Attr(n, "displayIcon"), tag1 = Attr(n, "tag1"), tag2 = Attr(n, "tag2"),
                selectionProvider = Attr(n, "selectionProvider"), RemovalKey = Attr(n, "RemovalKey"), xmlConfiguration = (string)n.Element("XmlConfiguration") ?? string.Empty
            };
            XElement split = n.Element("SplitView");
            if (split != null)
            {
                // The flags follow the same exact "true" rule as the module flags. The Primary and
                // Secondary lists are read the same way as plain view lists.
                node.splitViewDef = new AppXmlSplitViewDefinition
                {
                    id = (int?)split.Attribute("id") ?? 0, splitTag1 = Attr(split, "splitTag1"), splitTag2 = Attr(split, "splitTag2"),
                    attributeParent = Attr(split, "attributeParent") == "true", allowDuelPrimaryViews = Attr(split, "allowDuelPrimaryViews") == "true",
                    primaryViews = Views(split.Element("Primary")), secondaryViews = Views(split.Element("Secondary"))
                };
                // The Attribute definition is optional. Without it, attributeDef stays null.
                XElement a = split.Element("Attribute");
                if (a != null)
                    node.splitViewDef.attributeDef = new AppXmlAttributeDefinition
                    {
                        displayIcon = Attr(a, "displayIcon"), incrementName = Attr(a, "incrementName"), RemovalKey = Attr(a, "RemovalKey"),
                        isInherit = Attr(a, "isInherit") == "true", primaryViews = Views(a.Element("Primary")), secondaryViews = Views(a.Element("Secondary"))
                    };
            }
            foreach (XElement child in n.Elements("Node"))
                node.childViews.Add(Node(child));
            return node;
        }

        /// <summary>The top nodes of the tree view, with their children.</summary>
        public List<AppXmlTreeNodeDefinition> GetTreeViewRootNodes()
        {
            List<AppXmlTreeNodeDefinition> nodes = new List<AppXmlTreeNodeDefinition>();
            // Only Node elements directly under TreeView become roots. Nested ones arrive through
            // childViews.
            foreach (XElement n in Elements("TreeView", "Node"))
                nodes.Add(Node(n));
            return nodes;
        }

        /// <summary>The task module GUID of a view GUID; empty when it has none.</summary>
        public string GetTaskGUIDForViewGUID(string viewGUID)
        {
            // The first Task whose View matches wins, ignoring case, so "AB" matches "ab". A Task
            // without a View attribute reads as empty and matches an empty viewGUID. A matching
            // Task without a Task attribute returns empty, the same result as no match.
            foreach (XElement t in Elements("Tasks", "Task"))
                if (string.Equals(Attr(t, "View"), viewGUID, StringComparison.OrdinalIgnoreCase))
                    return Attr(t, "Task");
            return string.Empty;
        }

        /// <summary>The tags of a view module's discovery target.</summary>
        public void GetViewModuleTags(string guid, out string tag1, out string tag2)
        {
            // Both tags stay empty when no target's Guid matches. The Guid comparison ignores
            // case, and the first match wins.
            tag1 = tag2 = string.Empty;
            foreach (ModuleDiscoveryTarget target in Targets)
                if (string.Equals(target.Guid, guid, StringComparison.OrdinalIgnoreCase))
                {
                    tag1 = target.Tag1;
                    tag2 = target.Tag2;
                    return;
                }
        }

        /// <summary>Whether the split view with this id is an attribute parent.</summary>
        public bool IsAttributeParent(int id)
        {
            // Searches every SplitView in the whole document, not only those in the tree, and the
            // first one with this id decides. A SplitView without an id converts to null, which
            // never equals an int, so it is skipped.
            foreach (XElement split in root.Descendants("SplitView"))
                if ((int?)split.Attribute("id") == id)
                    return Attr(split, "attributeParent") == "true";
            return false;
        }

        public Collection<AppMenuGroup> GetAppMenuGroupItems()
        {
            Collection<AppMenuGroup> groups = new Collection<AppMenuGroup>();
            foreach (XElement g in Elements("AppMenu", "Group"))
            {
                AppMenuGroup group = new AppMenuGroup { Name = Attr(g, "Name") };
                // Each Item contributes its full text content, in document order.
                foreach (XElement i in g.Elements("Item"))
                    group.Items.Add(i.Value);
                groups.Add(group);
            }
            return groups;
        }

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

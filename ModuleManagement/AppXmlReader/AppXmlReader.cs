/*
 * Plain data records for report menu items, tool menu items and module discovery targets, each
 * made of private fields behind get/set properties with no checks, so any value, including null
 * strings, is stored unchanged. The two menu item types are classes with a no-argument constructor
 * and one that sets every field. The discovery target is a struct, so it is copied whenever it is
 * assigned or passed.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;

namespace ModuleManagement.AppXmlReader
{
    public class ReportsMenuItem
    {

        /// <summary>
        /// ID starts at 0 through this initializer, and the parameterless constructor does not
        /// change it; Name stays null until it is set.
        /// </summary>
        private int m_nID = 0;
        private string m_szName;

        /// <summary>
        /// Leaves ID at 0 and Name null. A public parameterless constructor together with public
        /// read/write properties is what XmlSerializer needs to create and fill an instance.
        /// </summary>
        public ReportsMenuItem()
        {
        }

        /// <summary>
        /// Stores both values as given, with no range or null check, so a negative ID or a null
        /// name is accepted.
        /// </summary>
        public ReportsMenuItem(int nID, string szName)
        {
            m_nID = nID;
            m_szName = szName;
        }

        public int ID
        {
            get { return m_nID; }
            set { m_nID = value; }
        }

        public string Name
        {
            get { return m_szName; }
            set { m_szName = value; }
        }

    }

    #region XML modules structures
    /// <summary>
    /// Because this is a struct, assigning or passing it copies all ten fields, and setting a
    /// property on a copy leaves the original unchanged. A default instance has null strings and
    /// both flags false.
    /// </summary>
    public struct ModuleDiscoveryTarget
    {
        string m_szGuid;
        string m_szProduct;
        string m_szModuleType;
        string m_szModuleName;
        bool m_bRootView;
        string m_szName;
        bool m_bSplitView;
        string m_szTag1;
        string m_szTag2;
        // For UI module only
        string m_szDisplayName;
        public string Guid
        {
            get { return m_szGuid; }
            set { m_szGuid = value; }
        }
        public string Product
        {
            get { return m_szProduct; }
            set { m_szProduct = value; }
        }
        public string ModuleType
        {
            get { return m_szModuleType; }
            set { m_szModuleType = value; }
        }
        public string ModuleName
        {
            get { return m_szModuleName; }
            set { m_szModuleName = value; }
        }
        public bool IsRootView
        {
            get { return m_bRootView; }
            set { m_bRootView = value; }
        }
        public bool IsSplitView
        {
            get { return m_bSplitView; }
            set { m_bSplitView = value; }
        }
        public string Name
        {
            get { return m_szName; }
            set { m_szName = value; }
        }
        public string Tag1
        {
            get { return m_szTag1; }
            set { m_szTag1 = value; }
        }
        public string Tag2
        {
            get { return m_szTag2; }
            set { m_szTag2 = value; }
        }
        public string DisplayName
        {
            get { return m_szDisplayName; }
            set { m_szDisplayName = value; }
        }
    }
    #endregion

    public class ToolsMenuItem
    {

        private int m_nID = 0;
        private string m_szName;
        private string m_szPath;
        /// <summary>
        /// Defaults to false, so an item made with the parameterless constructor is not an external
        /// singleton until the property is set.
        /// </summary>
        private bool m_bExternalSingleton = false;

        public ToolsMenuItem()
        {
        }

        /// <summary>
        /// Sets all four fields exactly as passed; nothing checks that the path exists or is
        /// non-empty.
        /// </summary>
        public ToolsMenuItem(int nID, string szName, string szPath, bool bExternalSingleton)
        {
            m_nID = nID;
            m_szName = szName;
            m_szPath = szPath;
            m_bExternalSingleton = bExternalSingleton;
        }


        public int ID
        {
            get { return m_nID; }
            set { m_nID = value; }
        }

        public string Name
        {
            get { return m_szName; }
            set { m_szName = value; }
        }

        public string Path
        {
            get { return m_szPath; }
            set { m_szPath = value; }
        }

        public bool IsExternalSingleton
        {
            get { return m_bExternalSingleton; }
            set { m_bExternalSingleton = value; }
        }


    }

}

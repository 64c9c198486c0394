/*
 * Holds the layout of one heat map grid: row and column counts, header names, header labels and
 * keys for each axis, the data labels that may be shown, and an optional custom layout with its
 * ordering flag. The static helpers build the list of layout method names a caller may offer and
 * test a chosen name against them while ignoring case. A name picked from one of those lists is
 * therefore recognized by IsInletBasedView, IsChipBasedView or IsCustomView.
 * BlockHeatMapLayoutInfo describes a block-based layout instead, keeping each block attribute in
 * its own public list.
 */
using System;
using System.Collections.Generic;
using Pelmemex.VelnoRia.DataModel;

namespace ModuleManagement
{
    public class HeatMapLayoutInfo
    {
        int m_nNumberOfColumns;
        string m_szColumnHeaderName;
        List <string> m_szlistColumnHeaderLabels;
        List<object> m_olistColumnKeys;
        int m_nNumberOfRows;
        string m_szRowHeaderName;
        List <string> m_szlistRowHeaderLabels;
        List<object> m_olistRowKeys;
        List<string> m_szlistAvailableDataLabels; 
        bool customOrder;
        /// <summary>
        /// These three strings are both the names returned by AvailableLayoutMethods and the values
        /// the Is...View helpers match against, so changing one changes what both produce and
        /// recognize.
        /// </summary>
        public const string szInletBasedView= "Inlet-based View";
        public const string szChipBasedView = "Chip-based View";
        public const string szCustomView = "Custom View";
        CustomHeatMapLayout customLayout;

        /// <summary>
        /// All five lists start empty, so callers can add to them at once. The counts stay zero and
        /// CustomLayout stays null until they are set.
        /// </summary>
        public HeatMapLayoutInfo()
        {
            m_szlistAvailableDataLabels = new List<string>(); 
            m_olistRowKeys = new List<object>(); 
            m_olistColumnKeys = new List<object>(); 
            m_szlistColumnHeaderLabels = new List<string>();
            m_szlistRowHeaderLabels = new List<string>();
        }

        public List<string> ColumnHeaderLabels
        {
            get { return m_szlistColumnHeaderLabels; }
            set { m_szlistColumnHeaderLabels = value; }
        }

        public List<string> RowHeaderLabels
        {
            get { return m_szlistRowHeaderLabels; }
            set { m_szlistRowHeaderLabels = value; }
        }

        public bool CustomOrder
        {
            get { return customOrder; }
            set { customOrder = value; }
        }

        public List<object> ColumnKeys
        {
            get { return m_olistColumnKeys; }
            set { m_olistColumnKeys = value; }
        }

        public List<object> RowKeys
        {
            get { return m_olistRowKeys; }
            set { m_olistRowKeys = value; }
        }

        /// <summary>
        /// Set separately from RowKeys and RowHeaderLabels; nothing in this class keeps this count
        /// in step with the length of those lists.
        /// </summary>
        public int NumberOfRows
        { 
            get{ return m_nNumberOfRows;}
            set{ m_nNumberOfRows = value;}
        }

        public int NumberOfColumns
        {
            get { return m_nNumberOfColumns; }
            set { m_nNumberOfColumns = value; }
        }

        public string RowName
        { 
            get{return m_szRowHeaderName;}
            set {m_szRowHeaderName = value;}
        }

        public string ColumnName
        { 
            get{return m_szColumnHeaderName;}
            set{m_szColumnHeaderName = value;}
        }

        public List<string> AvailableDataLabels
        {
            get{ return m_szlistAvailableDataLabels;}
            set{m_szlistAvailableDataLabels = value;}
        }

        /// <summary>
        /// Names come back in a fixed order, inlet view first and chip view second. Example:
        /// passing true yields only "Chip-based View"; passing false yields both names.
        /// </summary>
        public static List<string> AvailableLayoutMethods(bool ChipBasedViewOnly)
        {
            List<string> lstMethod = new List<string>();
            if(!ChipBasedViewOnly)
                lstMethod.Add(szInletBasedView);
            lstMethod.Add(szChipBasedView);
            return lstMethod;
        }

        /// <summary>
        /// Works like the one-argument form, with the custom view appended last when supportCustom
        /// is true. Example: false and true yields all three names.
        /// </summary>
        public static List<string> AvailableLayoutMethods(bool ChipBasedViewOnly, bool supportCustom)
        {
            List<string> lstMethod = new List<string>();
            if (!ChipBasedViewOnly)
                lstMethod.Add(szInletBasedView);
            lstMethod.Add(szChipBasedView);
            if (supportCustom)
                lstMethod.Add(szCustomView);
            return lstMethod;
        }

        /// <summary>
        /// Each view is added only when its own flag is set, so passing all three as false gives an
        /// empty list; the order is always inlet, chip, custom.
        /// </summary>
        public static List<string> AvailableLayoutMethods(bool chipBased, bool inletBased, bool supportCustom)
        {
            List<string> lstMethod = new List<string>();
            if(inletBased)
                lstMethod.Add(szInletBasedView);
            if(chipBased)
                lstMethod.Add(szChipBasedView);
            if (supportCustom)
                lstMethod.Add(szCustomView);
            return lstMethod;
        }

        /// <summary>
        /// Both sides are upper-cased before comparing, so "inlet-based view" also matches.
        /// </summary>
        public static bool IsInletBasedView(string szViewMethod)
        {
            return (HeatMapLayoutInfo.szInletBasedView.ToUpper() == szViewMethod.ToUpper());
        }

        public static bool IsChipBasedView(string szViewMethod)
        {
            return (HeatMapLayoutInfo.szChipBasedView.ToUpper() == szViewMethod.ToUpper());
        }

        public static bool IsCustomView(string szViewMethod)
        {
            return (HeatMapLayoutInfo.szCustomView.ToUpper() == szViewMethod.ToUpper());
        }

        public CustomHeatMapLayout CustomLayout
        {
            get { return customLayout; }
            set { customLayout = value; }
        }
    }

    public class BlockHeatMapLayoutInfo
    {
        List<string> m_szlistAvailableDataLabels;
        string m_szRowHeaderName;
        string m_szColumnHeaderName;

        public string RowName
        { 
            get{ return m_szRowHeaderName;}
            set{ m_szRowHeaderName = value;}
        }

        public string ColumnName
        { 
            get{ return m_szColumnHeaderName;}
            set{ m_szColumnHeaderName = value;}
        }

        public List<string> AvailableDataLabels
        {
            get{ return m_szlistAvailableDataLabels;}
            set{ m_szlistAvailableDataLabels = value;}
        }

        /// <summary>
        /// Each block's key, title, location, probe type and layout type are kept in separate
        /// lists. BlockSize is a single value and starts at 0 by 0.
        /// </summary>
        public List<string> BlockKeys = new List<string>();
        public List<string> BlockTitles = new List<string>();
        public List<System.Drawing.Point> BlockLocations = new List<System.Drawing.Point>();
        public List<string> ProbeTypes = new List<string>();
        public List<string> LayoutTypes = new List<string>();
        public System.Drawing.Size BlockSize = new System.Drawing.Size(0, 0);
    }
}

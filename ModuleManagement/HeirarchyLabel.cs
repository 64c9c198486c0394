/*
 * Builds a tree of labels, each node carrying a caption, a field name, a data type and display
 * flags. Its children live in a list that stays null until the list constructor or Add supplies
 * one. Count, Depth and DumpLabels treat that null list as having no children, while the indexer
 * reads the child list directly.
 */
using System;
using System.Collections.Generic;

namespace ModuleManagement
{
    public class HeirarchyLabel
    {
        private string m_szCaption;
        private string m_szFieldName;
        private Type dataType;
        private bool m_bUseFilter;
        private List<HeirarchyLabel> listLabel;
        private bool m_bIsFixed;
        private bool m_bVisible = true;
        /// <summary>
        /// Stays at -1 until a ProbeIndex is assigned.
        /// </summary>
        private int probeIndex = -1;

        public HeirarchyLabel()
        {
            m_szCaption = string.Empty;
            m_szFieldName = string.Empty;
            listLabel = null;
        }
        
        public HeirarchyLabel(string  szCaption, string szFieldName)
        {
			m_szCaption = szCaption;
			m_szFieldName = szFieldName;
			listLabel = null;
        }

        public HeirarchyLabel(string szCaption, string szFieldName, List<HeirarchyLabel> lst)
        {
            m_szCaption = szCaption;
            m_szFieldName = szFieldName;
            listLabel = lst;
        }
        
        public HeirarchyLabel this[int index]
        {
            get { return listLabel[index]; }
            set { listLabel[index] = value; }
        }

        public bool Fixed
        {
            get{ return m_bIsFixed;}
            set{ m_bIsFixed = value;}
        }
        
        /// <summary>
        /// Reports 0 rather than failing when no child list has been created.
        /// </summary>
        public int Count
        {
            get
            {
                if (listLabel != null)
                    return listLabel.Count;
                else
                    return 0;
            }
        }
        
        public string Label
        {
            get { return m_szCaption; }
            set { m_szCaption = value; }
        }

        public int ProbeIndex
        {
            get { return probeIndex; }
            set { probeIndex = value; }
        }

        public Type Type
        {
          get {return dataType;}
          set {dataType = value;}
        }
        
        public bool Filter
        {
            get { return m_bUseFilter; }
            set { m_bUseFilter = value; }
        }
        
        public List<HeirarchyLabel> List
        {
            get { return listLabel; }
            set {listLabel = value; }
        }
        
        public string FieldName
        {
            get { return m_szFieldName; } 
            set { m_szFieldName = value; }
        }
        
        public bool Visible
        {
            get{ return m_bVisible; } 
            set{ m_bVisible = value; }
        }
        
        /// <summary>
        /// Prints labels depth first, each node before its children, one label per line.
        /// </summary>
        public static void DumpLabels(HeirarchyLabel lbl)
        {
            Console.WriteLine(lbl.Label);
            if (lbl.Count > 0)
                foreach (HeirarchyLabel lb in lbl.List)
                    DumpLabels(lb);
        }
        
        /// <summary>
        /// Creates the child list on first use, so the first Add on a leaf turns it into a parent.
        /// </summary>
        public void Add(HeirarchyLabel fdlbl)
        {
            if (listLabel == null)
                listLabel = new List<HeirarchyLabel>();

            listLabel.Add(fdlbl);
        }

        /// <summary>
        /// A leaf returns 0, and each parent returns one more than its deepest child. Example: a
        /// root with one child that itself has one child gives 2.
        /// </summary>
        public static int Depth(HeirarchyLabel lbl)
        {
            if ((lbl.List == null) || (lbl.Count == 0))
                return 0;
            
            int nDepth = 0;
            foreach (HeirarchyLabel item in lbl.List)
                nDepth = Math.Max(nDepth, Depth(item));
            
            return nDepth + 1;
        }

        /// <summary>
        /// Counts grandchildren by summing the child list sizes of each direct child. Example: two
        /// children holding 3 and 2 labels give 5.
        /// </summary>
        public static int GetNumberChildNodes(HeirarchyLabel lbl)
        {
            int numEntries = 0;
            foreach (HeirarchyLabel item in lbl.List)
                numEntries += item.List.Count;

            return numEntries;
        }
    }
}

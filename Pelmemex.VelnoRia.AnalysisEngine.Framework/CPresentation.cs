/*
 * Reads a presentation XML file from the framework's configuration folder and turns each
 * recognized view element into column header trees of HeirarchyLabel objects. Alongside each tree
 * it builds parallel lists of leaf names, data-item indexes, value types and dye indexes, which
 * callers read through the accessors. InitPresentation must run first: it stores the file path,
 * hands each recognized top-level element to its view initializer, derives the type and dye-index
 * lists from the finished headers, then builds the graph headers. Each DataSource is resolved by
 * GetTypeFromDataObjectName against the application's data list and the current chip run.
 * GetPresentationNode reloads that file, decrypting an .xmx variant, and returns one node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.DataModel;
using ModuleManagement;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public class CPresentation
    {
        #region Private and public members

        /// <summary>
        /// Framework object that supplies the configuration file path, dye names, color count, chip
        /// run and application definition. The initializers read it throughout, so it must be fully
        /// set up before InitPresentation runs.
        /// </summary>
        public CZenrevioAlgFW m_fw;
        /// <summary>
        /// Application definition captured from the framework at construction. InitPresentation
        /// refuses to run while it is null, and the graph headers take their color count from it.
        /// It is read once here, so a later change of m_fw.APP is not seen through this field,
        /// although GetTypeFromDataObjectName reads m_fw.APP directly.
        /// </summary>
        public CZenrevioAppDefinition m_app;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fw">CfldmAlgFW</param>
        public CPresentation(CZenrevioAlgFW fw)
        {
            // The framework is stored before its APP property is read on the next line, so a null
            // fw fails here at construction rather than later during parsing.
            m_fw = fw;
            m_app = m_fw.APP;
         }
         #endregion
         
         #region Functions

      /// <summary>
      /// File name of the presentation file, not its full path. It starts as the default name and
      /// each InitPresentation(string) call overwrites it, so the parameterless InitPresentation
      /// reloads whichever name was used last.
      /// </summary>
      private string m_strXMLPresentationFileName = "Presentation.xml";

      /// <summary>
      /// Looks up one node by a path relative to Root_Element: path TableView gives the XPath
      /// //Root_Element/TableView, and the first match in document order is returned. The full path
      /// is stored only by InitPresentation(string), so before that call the result is null. It is
      /// also null when neither the file nor its .xmx variant exists, and when loading, decrypting
      /// or the XPath fails, so null means both not found and failed.
      /// </summary>
      public XmlNode GetPresentationNode(string path)
      {
            if (string.IsNullOrEmpty(m_strXMLPresentationFile))
            {
                return null;
            }

            string presentationFileName = m_strXMLPresentationFile;
            FileInfo fi = new FileInfo(presentationFileName);
            // A missing file is retried with its last character replaced by x, so Presentation.xml
            // becomes Presentation.xmx. Null is returned only when that name is missing as well.
            if (!fi.Exists)
            {
                presentationFileName = presentationFileName.Remove(presentationFileName.Length-1, 1);
                presentationFileName += "x";

                FileInfo tmp_fi = new FileInfo(presentationFileName);
                if (!tmp_fi.Exists)
                {
                    return null;
                }
            }

            try
            {
                XmlDocument doc = null;
                // an *.xmx file is encoded and is decrypted before parsing
                string extension = System.IO.Path.GetExtension(presentationFileName);
                // The extension is lowercased before the comparison, so .XMX and .Xmx also take
                // the decrypting path. The decoded text is parsed from memory with LoadXml rather
                // than loaded from disk.
                if (extension != string.Empty && extension.ToLower().CompareTo(".xmx") == 0)
                {
                    string xmlStr = Cipher.ReadEncodedFile(presentationFileName, Cipher.Scheme.Rijndael);
                    doc = new XmlDocument();
                    doc.LoadXml(xmlStr);
                }

                // not an encoded file, parse it as a plain *.xml file
                if (doc == null)
                {
                    // This branch runs whenever the extension was not .xmx. It reads the stored
                    // path m_strXMLPresentationFile from disk as plain XML.
                    doc = new XmlDocument();
                    doc.Load(m_strXMLPresentationFile);
                }
              
                // The double slash lets Root_Element sit at any depth in the document, and path
                // may itself be a multi-step XPath such as TableView/ProbeType.
                string strFullPart = @"//Root_Element/"+path;
              
                XmlNode root = doc.SelectSingleNode(strFullPart);
                if (root != null)
                {
                    return root;
                }
          
            }
            catch (Exception ex)
            {
                // Every failure in this block lands here: a missing or unreadable file, a
                // decryption error, malformed XML or an invalid XPath. The message is shown to the
                // user and the method falls through to return null.
                MessageBox.Show(ex.Message);              
            }
            return null;        
      }
        #endregion

         #region Accessors.
         /// <summary>
         /// Get the calibrator intesities
         /// </summary>
         public List<int> CalibratorIntensities
         {
             // Data-item indexes of the CalibratorIntensity entries, in document order, with -1
             // for a data source whose name is not in the application's data list. The list is
             // null until a CalibratorIntensity element has been parsed, and it is cleared in
             // place on later parses, so a held reference stays current.
             get
             {
                 return m_CalibratorIntensities;
             }
         }

         /// <summary>
         /// Get the table probe type indexes
         /// </summary>
         public List<int> TableProbeTypeIndex
         {
             // One entry per TableHeaderUsed name, in the same order. Each entry is the dye index,
             // from 1 to NumColors-1, whose probe type name appears among the first three
             // dot-separated parts of that name, or -1 when none does. It is rebuilt at the end of
             // every successful InitPresentation.
             get
             {
                 return m_tableProbeTypeIndex;
             }
         }
         /// <summary>
         /// Get the CNV table probe type indexes
         /// </summary>
         public List<int> CNVSecondaryTableProbeTypeIndex
         {
             // Same meaning as TableProbeTypeIndex but aligned with CNVSecondaryTableHeaderUsed.
             // It is left untouched while the CNV header list is null, that is, until a
             // CNVSecondaryTableView element has been parsed.
             get
             {
                 return m_cnvSecondaryTableProbeTypeIndex;
             }
         }
         /// <summary>
         /// Get the summary table probe type indexes
         /// </summary>
         public List<int> SummaryTableProbeTypeIndex
         {
             get
             {
                 // Dye indexes aligned one to one with SummaryTableHeaderUsed, computed by the
                 // same dot-split name match as the main table.
                 return m_summaryTableProbeTypeIndex;
             }
         }
        
         /// <summary>
         /// Get the second summary table probe type indexes
         /// </summary>
         public List<int> Summary2TableProbeTypeIndex
         {
             get
             {
                 // Dye indexes aligned one to one with Summary2TableHeaderUsed. The list is
                 // rebuilt as a new list object on each InitPresentation once the used list
                 // exists.
                 return m_summary2TableProbeTypeIndex;
             }
         }
         /// <summary>
         /// Get the secondary table probe type index.
         /// </summary>
         public List<int> SecondaryTableProbeTypeIndex
         {
             get
             {
                 // Dye indexes aligned one to one with SecondaryTableHeaderUsed. The list is left
                 // unchanged while that used list is null.
                 return m_secondaryTableProbeTypeIndex;
             }
         }
         /// <summary>
         /// Get the table type used.
         /// </summary>
         public List<Type> TableTypeUsed
         {
             get
             {
                 // Value types of the main table's leaf columns, collected by walking TableHeader
                 // three levels deep. Entry k is the type of the column whose field name is
                 // TableHeaderUsed[k] and whose data index is TableIndex[k], because all three
                 // lists are appended leaf by leaf in the same order.
                 return m_tableTypeUsed;
             }
         }
         /// <summary>
         /// Get the CNV table type used.
         /// </summary>
         public List<Type> CNVSecondaryTableTypeUsed
         {
             get
             {
                 // Leaf value types of the CNV secondary table, in header order. The list stays
                 // null until a CNVSecondaryTableView element has been parsed.
                 return m_cnvSecondaryTableTypeUsed  ;
             }
         }
         /// <summary>
         /// Get the summary table type used.
         /// </summary>
         public List<Type> SummaryTableTypeUsed
         {
             get
             {
                 // Leaf value types of the summary table, walked from SummaryTableHeader. A new
                 // list object is created each time, so a reference taken before re-initialization
                 // ends up empty.
                 return m_summaryTableTypeUsed;
             }
         }
         /// <summary>
         /// Get the second summary table type used.
         /// </summary>
         public List<Type> Summary2TableTypeUsed
         {
             get
             {
                 // Leaf value types of the second summary table, walked three levels deep from
                 // Summary2TableHeader.
                 return m_summary2TableTypeUsed;
             }
         }
         /// <summary>
         /// Get the secondary table type used.
         /// </summary>
         public List<Type> SecondaryTableTypeUsed
         {
             get
             {
                 // Leaf value types of the secondary table, walked three levels deep from
                 // SecondaryTableHeader.
                 return m_secondaryTableTypeUsed;
             }
         }
         /// <summary>
         /// Get the table header
         /// </summary>
         public List< HeirarchyLabel> TableHeader
         {
             get
             {
                 // Top level of the main table's column tree. Each entry is a group whose List
                 // holds sub-groups, and their Lists hold the leaf columns. The same list object
                 // is cleared and refilled on re-initialization, so a reference taken earlier sees
                 // the new columns.
                 return m_tableHeader;
             }
         }
         /// <summary>
         /// Get the CNV secondary table header
         /// </summary>
         public  List<HeirarchyLabel> CNVSecondaryTableHeader
         {
             get
             {
                 // Column tree of the CNV secondary table. Each CNVSecondaryTableView parse clears
                 // the old list and assigns a new one, so a reference taken before a re-parse ends
                 // up empty rather than updated.
                 return m_cnvSecondaryTableHeader;
             }
         }
         /// <summary>
         /// Get the summary table header
         /// </summary>
         public List<HeirarchyLabel> SummaryTableHeader
         {
             get
             {
                 // Column tree of the summary table. Groups with no children are left out by the
                 // summary sample initializer, so this tree can have fewer groups than the element
                 // has children.
                 return m_summaryTableHeader;
             }
         }
         /// <summary>
         /// Get the second summary table header
         /// </summary>
         public List<HeirarchyLabel> Summary2TableHeader
         {
             get
             {
                 // Column tree of the second summary table. It is replaced by a new list on each
                 // Summary2TableView parse after the old one is cleared.
                 return m_summary2TableHeader;
             }
         }
         /// <summary>
         /// Get the secondary table header.
         /// </summary>
         public List<HeirarchyLabel> SecondaryTableHeader
         {
             get
             {
                 // Column tree shared in shape by the secondary and CNV secondary builders. Here
                 // every sample and probe-type group is kept even when it has no children.
                 return m_secondaryTableHeader;
             }
         }
         /// <summary>
         /// Get the block data header.
         /// </summary>
         public List<HeirarchyLabel> BlockDataHeader
         {
             get
             {
                 // Flat list with one label per available block data source. Each label's
                 // FieldName is the full data source string, and this same list object is the
                 // child list of every block graph label.
                 return m_blockDataHeader;
             }
         }
         /// <summary>
         /// Get the data header.
         /// </summary>
         public List<HeirarchyLabel> DataHeader
         {
             get
             {
                 // Flat list with one label per available data source, where FieldName is the data
                 // source with any ::type suffix removed. This same list object is the child list
                 // of every graph data label.
                 return m_dataHeader;
             }
         }
         /// <summary>
         /// Get the heatmap header.
         /// </summary>
         public List<HeirarchyLabel> HeatmapHeader
         {
             get
             {
                 // Heatmap column tree, one section per child of the HeatmapView element.
                 // ProbeType sections expand per dye and other children become single sections.
                 return m_heatmapHeader;
             }

         }

         /// <summary>
         /// Get the summary heatmap header.
         /// </summary>
         public List<HeirarchyLabel> SummaryHeatmapHeader
         {
             get
             {
                 // Summary heatmap column tree. Every child of SummaryHeatmapView becomes one
                 // section without per-dye expansion.
                 return m_summaryHeatmapHeader;
             }
         }
         /// <summary>
         /// Get the graph view baner.
         /// </summary>
         public List<HeirarchyLabel> GraphViewBanner
         {
             get
             {
                 // Holds a single root label named by the first attribute of the GraphViewBanner
                 // element; the banner items are its descendants. GraphViewBannerIndex and
                 // GraphViewBannerProbeTypeIndex have one entry per data item, in the order the
                 // items were added.
                 return m_graphViewBanner;
             }
         }
         /// <summary>
         /// Get the tool tip.
         /// </summary>
         public List<HeirarchyLabel> ToolTip
         {
             get
             {
                 // Holds one root label taken from the ToolTip element's first attribute, with the
                 // tool tip items as descendants. ToolTipIndex and ToolTipProbeTypeIndex are
                 // aligned with those items.
                 return m_toolTip ;
             }
         }
         /// <summary>
         /// Get the smmary tool tip.
         /// </summary>
         public List<HeirarchyLabel> SummaryToolTip
         {
             get
             {
                 // Holds one root label from the SummaryToolTip element's first attribute, with
                 // one child per child element. SummaryToolTipIndex has one data index per child,
                 // and no dye-index list exists for this view.
                 return m_summaryToolTip ;
             }
         }
         /// <summary>
         /// Get the table index.
         /// </summary>
         public List<int> TableIndex
         {
             get
             {
                 // Data indexes aligned with TableHeaderUsed. Attribute columns and the Comments
                 // column have -1 because no data source is resolved for them.
                 return m_tableIndex;
             }
         }
         /// <summary>
         /// Get the summary table index.
         /// </summary>
         public List<int> SummaryTableIndex
         {
             get
             {
                 // Data indexes aligned with SummaryTableHeaderUsed, with -1 for the attribute
                 // columns of the SummaryTableView element.
                 return m_summaryTableIndex ;
             }
         }
         /// <summary>
         /// Get the second summary table index.
         /// </summary>
         public List<int> Summary2TableIndex
         {
             get
             {
                 // Data indexes aligned with Summary2TableHeaderUsed, with -1 for attribute
                 // columns.
                 return m_summary2TableIndex;
             }
         }
         /// <summary>
         /// Get the secondary table index
         /// </summary>
         public List<int> SecondaryTableIndex
         {
             get
             {
                 // Data indexes aligned with SecondaryTableHeaderUsed, with -1 for attribute
                 // columns.
                 return m_secondaryTableIndex;
             }
         }
         /// <summary>
         /// Get the CNV secondary table index
         /// </summary>
         public List<int> CNVSecondaryTableIndex
         {
             get
             {
                 // Data indexes aligned with CNVSecondaryTableHeaderUsed, with -1 for attribute
                 // columns.
                 return m_cnvSecondaryTableIndex;
             }
         }
         /// <summary>
         /// Get the data index.
         /// </summary>
         public List<int> DataIndex
         {
             get
             {
                 // One data index per DataHeader label, in the same order. Only items found
                 // available are listed, so an entry of -1 does not occur here unless the lookup
                 // itself returned it.
                 return m_dataIndex;
             }
         }
         /// <summary>
         /// Get the block data index.
         /// </summary>
         public List<int> BlockDataIndex
         {
             get
             {
                 // One data index per BlockDataHeader label, in the same order, listing available
                 // items only.
                 return m_blockDataIndex;
             }
         }
         /// <summary>
         /// Get the heatmap index list.
         /// </summary>
         public List<int> HeatmapIndex
         {
             get
             {
                 // Data indexes aligned with HeatmapHeaderUsed. ColorMapping entries carry -1
                 // because no data lookup is made for them.
                 return m_heatmapIndex;
             }
         }
         /// <summary>
         /// Get the summary heatmap index list.
         /// </summary>
         public List<int> SummaryHeatmapIndex
         {
             get
             {
                 // Data indexes aligned with SummaryHeatmapHeaderUsed, resolved with dye index 0.
                 return m_summaryHeatmapIndex;
             }
         }
         /// <summary>
         /// Get the table header used list.
         /// </summary>
         public List<string> TableHeaderUsed
         {
             get
             {
                 // Dot-joined field names of the main table's leaf columns; attribute Key, for
                 // example, gives Key.Key.Key. Names here have three parts, which
                 // InitTableProbeTypeIndex relies on.
                 return m_tableHeaderUsed;
             }
         }
         /// <summary>
         /// Get the summary table header used list.
         /// </summary>
         public List<string> SummaryTableHeaderUsed
         {
             get
             {
                 // Leaf field names of the summary table, appended in the same order as
                 // SummaryTableIndex entries.
                 return m_summaryTableHeaderUsed;
             }
         }
         /// <summary>
         /// Get the second summary table header used list.
         /// </summary>
         public List<string> Summary2TableHeaderUsed
         {
             get
             {
                 // Leaf field names of the second summary table, appended in the same order as
                 // Summary2TableIndex entries.
                 return m_summary2TableHeaderUsed;
             }
         }
         /// <summary>
         /// Get the secondary table header used list.
         /// </summary>
         public List<string> SecondaryTableHeaderUsed
         {
             get
             {
                 // Leaf field names of the secondary table, appended in the same order as
                 // SecondaryTableIndex entries.
                 return m_secondaryTableHeaderUsed;
             }
         }
         /// <summary>
         /// Get the secondary CNV table header used list.
         /// </summary>
         public List<string> CNVSecondaryTableHeaderUsed
         {
             get
             {
                 // Leaf field names of the CNV secondary table, appended in the same order as
                 // CNVSecondaryTableIndex entries.
                 return m_cnvSecondaryTableHeaderUsed;
             }
         }
         /// <summary>
         /// Get the data header used list.
         /// </summary>
         public List<string> DataHeaderUsed
         {
             get
             {
                 // Holds the DisplayName of each data view item, not its field name, aligned with
                 // DataHeader and DataIndex.
                 return m_dataHeaderUsed;
             }
         }
         /// <summary>
         /// Get the block data header used list.
         /// </summary>
         public List<string> BlockDataHeaderUsed
         {
             get
             {
                 // Holds the DisplayName of each block data item, aligned with BlockDataHeader and
                 // BlockDataIndex.
                 return m_blockDataHeaderUsed;
             }
         }
         /// <summary>
         /// Get the heatmap header used list.
         /// </summary>
         public List<string> HeatmapHeaderUsed
         {
             get
             {
                 // Leaf field names of the heatmap. Names from ungrouped sections have two
                 // dot-separated parts, and per-dye names have three.
                 return m_heatmapHeaderUsed;
             }
         }
         /// <summary>
         /// Get the summary heatmap header used list.
         /// </summary>
         public List<string> SummaryHeatmapHeaderUsed
         {
             get
             {
                 // Leaf field names of the summary heatmap, each of the form Name.Name or
                 // Group.Leaf, since sections there are never prefixed.
                 return m_summaryHeatmapHeaderUsed;
             }
         }
         /// <summary>
         /// Get the graph data header used.
         /// </summary>
         public List<HeirarchyLabel> GraphDataHeader
         {
             get
             {
                 // One label per dye from index 1, built after all elements are read. Each label's
                 // List is the DataHeader list object itself, or null when no DataView element was
                 // parsed.
                 return m_graphDataHeader;
             }
         }
         /// <summary>
         /// Get the block graph data header.
         /// </summary>
         public List<HeirarchyLabel> BlockGraphDataHeader
         {
             get
             {
                 // One label per dye from index 1 whose List is the BlockDataHeader list object
                 // itself, or null when no BlockDataView element was parsed.
                 return m_blockGraphDataHeader;
             }
         }
         /// <summary>
         /// Get the graph view banner list index.
         /// </summary>
         public List<int> GraphViewBannerIndex
         {
             get
             {
                 // Data indexes of the banner items, with -1 for a data source not found in the
                 // application's data list. The list is cleared in place on re-parse.
                 return m_graphViewBannerIndex;
             }
         }
         /// <summary>
         /// Get the tool tip list index.
         /// </summary>
         public List<int> ToolTipIndex
         {
             get
             {
                 // Data indexes of the tool tip items, in the order the items were added. The list
                 // is cleared in place on re-parse.
                 return m_toolTipIndex;
             }
         }
         /// <summary>
         /// Get the summary tool tip index.
         /// </summary>
         public List<int> SummaryToolTipIndex
         {
             get
             {
                 // Data indexes of the summary tool tip children, one per child, kept even when
                 // the item is not available.
                 return m_summaryToolTipIndex;
             }
         }
         /// <summary>
         /// Get the graph view banner probe type list index.
         /// </summary>
         public List<int> GraphViewBannerProbeTypeIndex
         {
             get
             {
                 // Dye index for each banner data item: -1 for the five fixed item kinds, and the
                 // dye number for items expanded from a ProbeType child.
                 return m_graphViewBannerProbeTypeIndex;
             }
         }
         /// <summary>
         /// Get the tool tip probe type list index.
         /// </summary>
         public List<int> ToolTipProbeTypeIndex
         {
             get
             {
                 // Dye index for each tool tip item: -1 for ordinary items, and the dye number for
                 // items expanded from a ProbeType child.
                 return m_toolTipProbeTypeIndex;
             }
         }
         /// <summary>
         /// Initial the preentation.
         /// </summary>
         /// <returns>eAnalysisERROR</returns>
         public eAnalysisERROR InitPresentation()
         {
             // The name field starts non-empty and is overwritten by every
             // InitPresentation(string) call. The literal fallback is therefore reached only after
             // an earlier call passed null or an empty name.
             if (!string.IsNullOrEmpty(m_strXMLPresentationFileName))
             {
                 return InitPresentation(m_strXMLPresentationFileName);
             }
             else
             {
                 return InitPresentation("Presentation.xml");
             }
         }
         /// <summary>
         /// Initial the preentation.
         /// </summary>
         /// <returns>eAnalysisERROR</returns>
         public eAnalysisERROR InitPresentation(string strPresentationXml)
         {
             // Checked before anything else, so a missing application definition returns
             // PRESENT_APP_NOT_LOADED with the stored path and all lists unchanged.
             if (null == m_app)
             {
                 return eAnalysisERROR.PRESENT_APP_NOT_LOADED;
             }
             string strXML = m_fw.ConfigXMLFile;
             // The presentation file is looked up in the configuration file's folder. For
             // ConfigXMLFile cfg\app.xml, the last backslash is at 3, the folder is cfg and the
             // path becomes cfg\Presentation.xml. The configuration path must contain at least one
             // backslash.
             int length = strXML.LastIndexOf('\\');
             string strPath = strXML.Substring(0, length );
             strPath = strPath + "\\" + strPresentationXml;
             // Both fields are stored before parsing, so GetPresentationNode and the parameterless
             // overload use this file even if parsing stops with an error.
             m_strXMLPresentationFile = strPath;
             m_strXMLPresentationFileName = strPresentationXml;
             // Only the first root node is used. Its direct children are the view elements, and
             // each of them is cast to CXMLElement.
             CXMLParser xmlParser = new CXMLParser(strPath);
             CXMLElement scope = (CXMLElement)xmlParser.RootNodes[0];
             eAnalysisERROR error = eAnalysisERROR.NONE;
             // Every child is matched by exact name, and children with other names are skipped.
             // The first initializer that reports an error ends the call, so views after it keep
             // their previous lists and the derived type, dye-index and graph lists below are not
             // rebuilt.
             for (int i = 0; i < scope.Count; i++)
             {
                 CXMLElement xe = (CXMLElement)scope[i];
                 
                 if (xe.m_strElementName == "TableView")
                 {
                     error = InitTableViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 if (xe.m_strElementName == "SummaryTableView")
                 {
                     error = InitSummaryTableViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 if (xe.m_strElementName == "Summary2TableView")
                 {
                     error = InitSummary2TableViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }

                 }
                 if (xe.m_strElementName == "SecondaryTableView")
                 {
                     error = InitSecondaryTableViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }

                 }
                 if (xe.m_strElementName == "CNVSecondaryTableView")
                 {
                     error = InitCNVSecondaryTableViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }

                 }
                 // From HeatmapView on, the checks form one else-if chain, whereas the five table
                 // checks above are separate ifs. An element has a single name, so at most one
                 // initializer runs per child either way.
                 if (xe.m_strElementName == "HeatmapView")
                 {
                     error = InitHeatmapViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (xe.m_strElementName == "SummaryHeatmapView")
                 {
                     error = InitSummaryHeatmapViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (xe.m_strElementName == "BlockDataView")
                 {
                     error = InitBlockDataViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }

                 }
                 else if (xe.m_strElementName == "DataView")
                 {
                     error = InitDataViewHeader(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (xe.m_strElementName == "GraphViewBanner")
                 {
                     error = InitializeGraphViewBanner(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (xe.m_strElementName == "ToolTip")
                 {
                     error = InitializeToolTip(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (xe.m_strElementName == "SummaryToolTip")
                 {
                     error = InitializeSummaryToolTip(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (xe.m_strElementName == "CalibratorIntensity")
                 {
                     error = InitializeCalibratorIntensity(xe);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
             }
             // These run only after every element has been read because they derive from the
             // finished header and used lists. InitTableTypeUsed and InitTableProbeTypeIndex read
             // the main table lists without a null check, so the file is expected to contain a
             // TableView element. The other derivations skip a view whose lists were never built.
             InitTableTypeUsed();
             InitSummaryTableTypeUsed();
             InitSummary2TableTypeUsed();
             InitSecondaryTableTypeUsed();
             InitCNVSecondaryTableTypeUsed();

             InitTableProbeTypeIndex();
             InitSummaryTableProbeTypeIndex();
             InitSummary2TableProbeTypeIndex();
             InitSecondaryTableProbeTypeIndex();
             InitCNVSecondaryTableProbeTypeIndex();
             // The graph headers come last because their labels point at the data and block data
             // header lists, which must already hold their final list objects.
             InitGraphDataHeader();
             InitBlockGraphDataHeader();
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the data header for the group graph.
         /// </summary>
         /// <returns></returns>
         private eAnalysisERROR InitGraphDataHeader()
         {
             // Clearing the old list before replacing it empties any GraphDataHeader list a caller
             // still holds instead of leaving it with stale labels.
             if (null != m_graphDataHeader)
             {
                 m_graphDataHeader.Clear();
             }

             m_graphDataHeader = new List<HeirarchyLabel>();

             // Dye index 0 is skipped, so an m_iNumColors of 3 yields two labels, for dyes 1 and
             // 2. Each is named by the chip run's probe type name for that dye, and that name also
             // serves as its field name.
             for (int i = 1; i < m_app.m_iNumColors; i++)
             {
                 HeirarchyLabel lb = new HeirarchyLabel();
                 lb.Label = m_fw.m_chipRun.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 lb.FieldName = lb.Label;
                 lb.Type = typeof(string);
                 // Every label shares the one DataHeader list object as its children, so all of
                 // them show the same data columns. A later DataView parse clears that object
                 // before replacing it, which also empties these labels' children.
                 lb.List = m_dataHeader;
                 m_graphDataHeader.Add(lb);
             }

             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the data header for the block group graph.
        /// </summary>
        /// <returns></returns>
         private eAnalysisERROR InitBlockGraphDataHeader()
         {
             // The old list is cleared before being replaced, so a BlockGraphDataHeader reference
             // held by a caller ends up empty after re-initialization.
             if (m_blockGraphDataHeader != null)
             {
                 m_blockGraphDataHeader.Clear();
             }

             m_blockGraphDataHeader = new List<HeirarchyLabel>();

             // Same per-dye loop as the group graph header: one label per dye from index 1, named
             // by the probe type for that dye.
             for (int i = 1; i < m_app.m_iNumColors; i++)
             {
                 HeirarchyLabel lb = new HeirarchyLabel();
                 lb.Label = m_fw.m_chipRun.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 lb.FieldName = lb.Label;
                 lb.Type = typeof(string);
                 // All block graph labels share the BlockDataHeader list object as their children.
                 // This is null when no BlockDataView element was parsed.
                 lb.List = m_blockDataHeader;
                 m_blockGraphDataHeader.Add(lb);
             }

             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the graph view banner.
        /// </summary>
        /// <param name="element">CXMLElement</param>
        /// <returns></returns>
         private eAnalysisERROR InitializeGraphViewBanner(CXMLElement element)
         {
             // The banner list itself is replaced, while the two index lists below are cleared and
             // reused. References to the index lists therefore stay valid across re-parses, and
             // references to the old banner list end up empty.
             if (null != m_graphViewBanner)
             {
                 m_graphViewBanner.Clear();
             }
             m_graphViewBanner = new List<HeirarchyLabel>();
             // The element's first attribute becomes the single root label, with its value as the
             // displayed text and its name as the field name. The element must carry at least one
             // attribute.
             StStringPair attribute = (StStringPair)element.m_arAttributes[0];
             HeirarchyLabel lb = new HeirarchyLabel();
             lb.Label = attribute.m_strValue;
             lb.FieldName = attribute.m_strName;
             lb.Visible = true;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             m_graphViewBanner.Add(lb);
             if (null != m_graphViewBannerIndex)
             {
                 m_graphViewBannerIndex.Clear();
             }
             else
             {
                 m_graphViewBannerIndex=new  List<int>();
             }
             if (null != m_graphViewBannerProbeTypeIndex)
             {
                 m_graphViewBannerProbeTypeIndex.Clear();
             }
             else
             {
                 m_graphViewBannerProbeTypeIndex = new List<int>();
             }
             eAnalysisERROR error=eAnalysisERROR.NONE ;
             for (int i = 0; i < element.Count; i++)
             {
                 CXMLElement xe = (CXMLElement)element[i];
                 // Each of these five item names produces one child label and one data index,
                 // paired with dye index -1 because it is not tied to a dye. Children with any
                 // other name except ProbeType are ignored.
                 if (xe.m_strElementName == "ChamberID" || xe.m_strElementName == "SampleName" || 
                     xe.m_strElementName == "AssayName" || xe.m_strElementName == "CallSymbol"
                     || xe.m_strElementName == "DetectorName")
                 {
                     error = InitializeDisplayNameAndDataSource(xe, ref lb, ref m_graphViewBannerIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                     m_graphViewBannerProbeTypeIndex.Add(-1);
                 }
                 else if (xe.m_strElementName == "ProbeType")
                 {
                     // A ProbeType child expands into one item per dye from index 1. The helper
                     // appends the dye number for each data index it adds, keeping the two index
                     // lists the same length.
                     error = InitializeMultipleProbesDisplayNameAndDataSource(xe, ref lb, ref m_graphViewBannerIndex,ref m_graphViewBannerProbeTypeIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }

                 }
             }

             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the calibrator intensity.
        /// </summary>
        /// <param name="element">CXMLElement</param>
        /// <returns></returns>
         private eAnalysisERROR InitializeCalibratorIntensity(CXMLElement element)
         {
             // The list is cleared in place when it exists, so a CalibratorIntensities reference
             // held by a caller stays valid across re-parses.
             if (null != m_CalibratorIntensities)
             {
                 m_CalibratorIntensities.Clear();
             }
             else
             {
                 m_CalibratorIntensities = new List<int>();
             }

             // InitializeDisplayNameAndDataSource must attach its label to a parent. This
             // throwaway parent collects those labels and is dropped when the method returns, so
             // only the data indexes in m_CalibratorIntensities are kept.
             HeirarchyLabel tempLb = new HeirarchyLabel();

             tempLb.Label = "dummy";
             tempLb.FieldName = "dummy";
             tempLb.Visible = true;
             tempLb.Type = typeof(string);
             tempLb.List = new List<HeirarchyLabel>();

             eAnalysisERROR error = eAnalysisERROR.NONE;
             for (int i = 0; i < element.Count; i++)
             {
                 CXMLElement xe = (CXMLElement)element[i];
                 // Only nested children that are also named CalibratorIntensity count, each adding
                 // one index in document order. Children with any other name are skipped.
                 if (xe.m_strElementName == "CalibratorIntensity")
                 {
                     error = InitializeDisplayNameAndDataSource(xe, ref tempLb, ref m_CalibratorIntensities);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }

                 }
             }

             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the tool tip.
         /// </summary>
         /// <param name="element">CXMLElement</param>
         /// <returns></returns>
        private eAnalysisERROR InitializeToolTip(CXMLElement element)
         {
             // All three tool tip lists are cleared in place rather than replaced, so references
             // obtained earlier stay valid.
             if (null != m_toolTip)
             {
                 m_toolTip.Clear();
             }
             else
             {
                 m_toolTip = new List<HeirarchyLabel>();
             }
             if (null != m_toolTipIndex)
             {
                 m_toolTipIndex.Clear();
             }
             else
             {
                 m_toolTipIndex = new List<int>();
             }
             if (null != m_toolTipProbeTypeIndex)
             {
                 m_toolTipProbeTypeIndex.Clear();
             }
             else
             {
                 m_toolTipProbeTypeIndex = new List<int>();
             }
             // The ToolTip element's first attribute names the single root label; the element must
             // have at least one attribute.
             StStringPair attribute = (StStringPair)element.m_arAttributes[0];
             HeirarchyLabel lb = new HeirarchyLabel();
             lb.Label = attribute.m_strValue;
             lb.FieldName = attribute.m_strName;
             lb.Visible = true;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             m_toolTip.Add(lb);
             eAnalysisERROR error = eAnalysisERROR.NONE;
             for (int i = 0; i < element.Count; i++)
             {
                 CXMLElement xe = (CXMLElement)element[i];
                 // ProbeType children expand per dye and record their dye numbers. Every other
                 // child, whatever its name, becomes one item with dye index -1, whereas the
                 // banner accepts only five item names.
                 if (xe.m_strElementName == "ProbeType")
                 {
                     error = InitializeMultipleProbesDisplayNameAndDataSource(xe, ref lb, ref m_toolTipIndex,ref m_toolTipProbeTypeIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }

                 }
                 else
                 {

                     error = InitializeDisplayNameAndDataSource(xe, ref lb, ref m_toolTipIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                     m_toolTipProbeTypeIndex.Add(-1);

                 }
             }

             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the summary tool tip.
        /// </summary>
        /// <param name="element">CXMLElement</param>
        /// <returns></returns>
         private eAnalysisERROR InitializeSummaryToolTip(CXMLElement element)
         {
             // Both summary tool tip lists are cleared in place, so a reference taken before
             // re-parsing sees the rebuilt items.
             if (null != m_summaryToolTip)
             {
                 m_summaryToolTip.Clear();
             }
             else
             {
                 m_summaryToolTip = new List<HeirarchyLabel>();
             }
             if (null != m_summaryToolTipIndex)
             {
                 m_summaryToolTipIndex.Clear();
             }
             else
             {
                 m_summaryToolTipIndex = new List<int>();
             }
             // The first attribute of the SummaryToolTip element names the root label, so the
             // element must carry at least one attribute.
             StStringPair attribute = (StStringPair)element.m_arAttributes[0];
             HeirarchyLabel lb = new HeirarchyLabel();
             lb.Label = attribute.m_strValue;
             lb.FieldName = attribute.m_strName;
             lb.Visible = true;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             m_summaryToolTip.Add(lb);
             eAnalysisERROR error = eAnalysisERROR.NONE;
             for (int i = 0; i < element.Count; i++)
             {
                 CXMLElement xe = (CXMLElement)element[i];
                 // Each child becomes one leaf whose DisplayName is both label and field name. The
                 // data source is resolved with dye index 0, and the leaf keeps type string unless
                 // the item is available.
                 HeirarchyLabel subLb = new HeirarchyLabel();
                 string Attr1 = "";
                 string Attr2 = "";
                 GetAttributes(xe, ref Attr1, ref Attr2);
                 // GetAttributes leaves an absent attribute as an empty string rather than null. A
                 // child missing DisplayName or DataSource therefore still yields a leaf, with an
                 // empty label or an unresolved source.
                 if (null == Attr1 || null == Attr2)
                 {
                     return eAnalysisERROR.PRESENT_ATTRIBUTES_NOT_ALL_FOUND;
                 }
                 subLb.Label = Attr1;
                 subLb.Visible = true;
                 subLb.Fixed = true;
                 subLb.FieldName = Attr1;
                 bool bExisted = false;
                 Type tp = typeof(string);
                 int iIndex = -1;
                 GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex, 0);
                 if (bExisted)
                 {
                     subLb.Type = tp;

                 }
                 // The data index is appended whether or not the item is available, so
                 // SummaryToolTipIndex keeps one entry per child.
                 m_summaryToolTipIndex.Add(iIndex);
                 subLb.List = new List<HeirarchyLabel>();
                 lb.List.Add(subLb);

             }

             // error is assigned only at its declaration, so NONE is returned once all children
             // are processed.
             return error;
         }
        /// <summary>
        /// Function for initializing the display name and data source.
        /// </summary>
        /// <param name="element">CXMLElement</param>
        /// <param name="parentLabel">HeirarchyLabel</param>
        /// <param name="lsIndex">Generic.List of int</param>
        /// <returns></returns>
         private eAnalysisERROR InitializeDisplayNameAndDataSource(CXMLElement element, ref HeirarchyLabel parentLabel, ref List<int> lsIndex)
         {
             eAnalysisERROR error ;
             HeirarchyLabel lb = new HeirarchyLabel();
             string DisplayName = "";
             string dataSource = "";
             // An absent DisplayName or DataSource leaves that value empty rather than null, so
             // the label is still created in that case.
             error = GetAttributes(element, ref DisplayName, ref dataSource);
             if (null == DisplayName || null == dataSource)
             {
                 return eAnalysisERROR.PRESENT_ATTRIBUTES_NOT_ALL_FOUND;
             }
             lb.Label = DisplayName;
             lb.Visible = true;
             lb.Fixed = true;
             lb.FieldName = DisplayName;
             bool bExisted = false;
             Type tp = typeof(string);
             int iIndex = -1;
             int ic = 0;
             // Dye index 0 is passed for availability. The label keeps type string when the item
             // is not available, but its data index is appended either way, so lsIndex gains
             // exactly one entry per label added to the parent.
             error=GetTypeFromDataObjectName(dataSource, ref tp, ref bExisted, ref iIndex,ic);
             if (bExisted)
             {
                 lb.Type = tp;
            
             }
             lsIndex.Add(iIndex);
             lb.List = new List<HeirarchyLabel>();
             // The new leaf is attached to the caller's parent label. The parent's List must
             // already exist, as every caller creates it first.
             parentLabel.List.Add(lb);
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the data source by the given display name.
        /// </summary>
        /// <param name="givenDisplayName">String</param>
        /// <param name="element">CXMLElement</param>
        /// <param name="parentLabel">HeirarchyLabel</param>
        /// <param name="lsIndex">Generic.List of int</param>
        /// <returns></returns>
         private eAnalysisERROR InitializeDataSourceWithGivenDisplayName(string  givenDisplayName, CXMLElement element, ref HeirarchyLabel parentLabel, ref List<int> lsIndex)
         {
             eAnalysisERROR error;
             HeirarchyLabel lb = new HeirarchyLabel();
             string DisplayName = String.Empty;
             string dataSource = string.Empty;
             error = GetAttributes(element, ref DisplayName, ref dataSource);
             // Unlike the method above, an empty value counts as missing. This
             // PRESENT_ATTRIBUTES_NOT_ALL_FOUND result is how the multi-probe caller learns that
             // the element is a group of child items, and nothing is appended in that case.
             if (DisplayName == String.Empty || dataSource == String.Empty)
             {
                 return eAnalysisERROR.PRESENT_ATTRIBUTES_NOT_ALL_FOUND;
             }
             // A placeholder in the display name is replaced by the given probe type name;
             // otherwise the whole name is replaced. With probe type P1, Ct of [Probe Type Name]
             // becomes Ct of P1, and plain Ct becomes P1.
             if (DisplayName.Contains("[Probe Type Name]"))
             {
                DisplayName=DisplayName.Replace("[Probe Type Name]",givenDisplayName);
             }
             else  
             {
                 DisplayName = givenDisplayName;
             }
             lb.Label = DisplayName;
             lb.Visible = true;
             lb.Fixed = true;
             lb.FieldName = DisplayName;
             bool bExisted = false;
             Type tp = typeof(string);
             int iIndex = -1;
             int ic = 0;
             // Availability is checked with index 0 whatever probe type the label names, so the
             // item is either shown for every dye or for none.
             error = GetTypeFromDataObjectName(dataSource, ref tp, ref bExisted, ref iIndex, ic);
             if (bExisted)
             {
                 lb.Type = tp;

             }
             lsIndex.Add(iIndex);
             lb.List = new List<HeirarchyLabel>();
             parentLabel.List.Add(lb);
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the display name and data source.
        /// </summary>
        /// <param name="element">CXMLElement</param>
        /// <param name="parentLabel">HeirarchyLabel</param>
        /// <param name="lsIndex">Generic.List of int</param>
        /// <returns></returns>
         private eAnalysisERROR InitializeMultipleProbesDisplayNameAndDataSource(CXMLElement element, ref HeirarchyLabel parentLabel, ref List<int> lsIndex, ref List<int> lsProbeTypeIndex)
         {
             eAnalysisERROR error;
             // One pass per dye from index 1, so with NumColors 3 the element is tried for dyes 1
             // and 2.
             int iArrangedSampleChipRunInfoLength = m_fw.NumColors;
             for (int i = 1; i < iArrangedSampleChipRunInfoLength; i++)
             {
                 string probeTypeName = m_fw.ChipRunObject.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 error = eAnalysisERROR.NONE;
                 error = InitializeDataSourceWithGivenDisplayName(probeTypeName, element,ref parentLabel, ref lsIndex);
                 // The helper returns either NONE, after adding exactly one leaf and one data
                 // index, or PRESENT_ATTRIBUTES_NOT_ALL_FOUND, after adding nothing. NONE records
                 // this dye number once, and the other result leads to the group form below.
                 if (error!= eAnalysisERROR.PRESENT_ATTRIBUTES_NOT_ALL_FOUND)
                 {
                     lsProbeTypeIndex.Add(i);
                 }
                 else
                 {
                     
                //Added to relax the restrict that the first attribute of probe type tag needs to be ProbeTypeName. 
                     HeirarchyLabel lb = new HeirarchyLabel();
                     lb.Visible = true;
                     lb.Type = typeof(string);
                     lb.List = new List<HeirarchyLabel>();
                     string DisplayName = String.Empty;
                     // An element with no attributes at all ends the whole expansion with NONE at
                     // the first dye, so no dye gets an item.
                     if(element.m_arAttributes.Count == 0)
                     {
                         return eAnalysisERROR.NONE;
                     }
                     else
                     {
                         // The last DisplayName attribute wins. Without one the label stays empty,
                         // which cannot contain the placeholder, so the probe type name becomes
                         // the label.
                         for (int j = 0; j < element.m_arAttributes.Count; j++)
                         {
                             StStringPair attribute = (StStringPair)element.m_arAttributes[j];
                             if (attribute.m_strName == "DisplayName")
                             {
                                 DisplayName = attribute.m_strValue;
                             }
                         }
                             lb.Label = DisplayName;
                             if (lb.Label.Contains("[Probe Type Name]"))
                             {
                                 lb.Label = lb.Label.Replace("[Probe Type Name]", probeTypeName);
                             }
                             else
                             {
                                 lb.Label = probeTypeName;
                             }

                           // Each child element becomes one leaf under this dye's group and adds
                           // one data index plus this dye's number. With two children and two
                           // dyes, four entries are added to each list.
                           for (int j = 0; j < element.Count; j++)
                            {
                                CXMLElement xe = (CXMLElement)element[j];
                                error = InitializeDisplayNameAndDataSource(xe, ref lb, ref lsIndex);
                                if (error != eAnalysisERROR.NONE)
                                {
                                    return error;
                                }
                                lsProbeTypeIndex.Add(i);
                            }

                            // The group is attached only after all its children succeed. A child
                            // error returns early and leaves the group out, although entries
                            // already appended to the index lists remain.
                            parentLabel.List.Add(lb);


                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the table view header.
        /// </summary>
        /// <param name="xe">CXMLElement</param>
        /// <returns>eAnalysisERROR</returns>
         private eAnalysisERROR InitTableViewHeader(CXMLElement xe)
         {
             // The three table lists are cleared in place when they exist, so references handed
             // out earlier see the rebuilt columns.
             if (m_tableHeader != null)
             {
                 m_tableHeader.Clear();
             }
             else
             {
                 m_tableHeader = new List<HeirarchyLabel>();
             }
             if (m_tableIndex != null)
             {
                 m_tableIndex.Clear();
             }
             else
             {
                 m_tableIndex = new List<int>();
             }
             if (m_tableHeaderUsed != null)
             {
                 m_tableHeaderUsed.Clear();
             }
             else
             {
                 m_tableHeaderUsed = new List<string>();
             }
             // Each attribute of the TableView element becomes a fixed three-level column with no
             // data source. Attribute Key gives field names Key, Key.Key and Key.Key.Key, and the
             // last goes into the used list with data index -1. Three levels match what
             // InitTableTypeUsed walks and the three name parts InitTableProbeTypeIndex reads.
             for (int i = 0; i < xe.m_arAttributes.Count; i++)
             {
                 StStringPair attribute = (StStringPair)xe.m_arAttributes[i];
                 HeirarchyLabel lb = new HeirarchyLabel();
                 lb.Label = attribute.m_strName;
                 lb.FieldName = attribute.m_strName;
                 lb.Visible = true;
                 lb.Type = typeof(string );
                 // Key and RowOrder columns stay in all lists, so positions stay aligned, but
                 // their top-level label is hidden.
                 if (attribute.m_strName == "Key" || attribute.m_strName == "RowOrder")
                 {
                     lb.Visible = false;
                 }
                 lb.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb1 = new HeirarchyLabel();
                 lb1.Label = attribute.m_strName;
                 lb1.Type = lb.Type;
                 lb1.FieldName = lb.FieldName + "." + attribute.m_strName;
                 lb1.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb2 = new HeirarchyLabel();
                 lb2.FieldName = lb1.FieldName + "." + attribute.m_strName;   
                 lb2.Label = attribute.m_strName;
                 lb2.Type = lb1.Type;
                 lb1.List.Add(lb2);
                 lb.List.Add(lb1);
                 m_tableHeaderUsed.Add(lb2.FieldName);
                 m_tableHeader.Add(lb);
                 m_tableIndex.Add(-1);
             }
             eAnalysisERROR error = eAnalysisERROR.NONE  ;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // ExperimentInfo matches any name containing it, while the other group names must
                 // match exactly. All of these append one group to m_tableHeader.
                 if (temp.m_strElementName.Contains("ExperimentInfo") || temp.m_strElementName == "SampleInfo"
                     || temp.m_strElementName == "Results" || temp.m_strElementName == "ImmunoRow" || temp.m_strElementName == "ImmunoColumn" || temp.m_strElementName == "ImmunoIntensity")
                 {
                     error = InitSampleOrExperimentInfo(temp);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     // ProbeType children add one group per dye from index 1, written into the
                     // main table's three lists.
                     error = InitProbeTypes(temp, ref m_tableHeader, ref m_tableHeaderUsed, ref m_tableIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (temp.m_strElementName == "ImmunoProbeType")
                 {
                     // ImmunoProbeType children add one group per dye starting at dye 0, named by
                     // the raw dye name.
                     error = InitImmunoProbeTypes(temp, ref m_tableHeader, ref m_tableHeaderUsed, ref m_tableIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (temp.m_strElementName == "Comments")
                 {
                     // A Comments child adds one fixed column built from its first child and that
                     // child's first child.
                     error = InitComments(temp);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the summary table view header.
        /// </summary>
        /// <param name="xe">CXMLElement</param>
        /// <returns></returns>
         private eAnalysisERROR InitSummaryTableViewHeader(CXMLElement xe)
         {
            
             // Each list is cleared and then replaced by a new object, so lists obtained earlier
             // through the accessors end up empty, whereas the main table reuses its lists.
             if (null != m_summaryTableHeader)
             {
                 m_summaryTableHeader.Clear();
             }
             m_summaryTableHeader = new List<HeirarchyLabel>();
             if (null !=m_summaryTableIndex)
             {
                 m_summaryTableIndex.Clear();
             }
             m_summaryTableIndex = new List<int>();
             if (null != m_summaryTableHeaderUsed)
             {
                 m_summaryTableHeaderUsed.Clear();

             }
             m_summaryTableHeaderUsed = new List<string>();
             // Attributes become three-level columns exactly as in the main table: hidden when
             // named Key or RowOrder, with data index -1.
             for (int i = 0; i < xe.m_arAttributes.Count; i++)
             {
                 StStringPair attribute = (StStringPair)xe.m_arAttributes[i];
                 HeirarchyLabel lb = new HeirarchyLabel();
                 lb.Label = attribute.m_strName;
                 lb.FieldName = attribute.m_strName;
                 lb.Visible = true;
                 lb.Type = typeof(string);
                 if (attribute.m_strName == "Key" || attribute.m_strName == "RowOrder")
                 {
                     lb.Visible = false;
                 }
                 lb.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb1 = new HeirarchyLabel();
                 lb1.Label = attribute.m_strName;
                 lb1.Type = lb.Type;
                 lb1.FieldName = lb.FieldName + "." + attribute.m_strName;
                 lb1.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb2 = new HeirarchyLabel();
                 lb2.FieldName = lb1.FieldName + "." + attribute.m_strName;
                 m_summaryTableHeaderUsed.Add(lb2.FieldName);
                 lb2.Label = attribute.m_strName;
                 lb2.Type = lb1.Type;
                 lb1.List.Add(lb2);
                 lb.List.Add(lb1);
                 m_summaryTableHeader.Add(lb);
                 m_summaryTableIndex.Add(-1);
             }
             eAnalysisERROR error=eAnalysisERROR.NONE;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // PanelScores is accepted only by the summary table. It is handled like sample or
                 // experiment information, followed by the empty-group check below.
                 if (temp.m_strElementName.Contains("ExperimentInfo") || temp.m_strElementName == "SampleInfo"
                     || temp.m_strElementName == "Results" || temp.m_strElementName == "PanelScores")
                 {
                     error = InitSummarySampleOrExperimentInfo(temp);
                     // After a PanelScores group, the last header in the list is dropped if its
                     // child list is empty. Groups without children are not added by the called
                     // method in the first place.
                     if (temp.m_strElementName == "PanelScores")
                     {
                         int index = m_summaryTableHeader.Count - 1;
                         if (m_summaryTableHeader[index].List.Count == 0)
                         {
                             m_summaryTableHeader.RemoveAt(index);
                         }
                     }
                     // The error is checked after the removal. The called method returns NONE on
                     // every path, so this branch does not return.
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;  
                     }
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     // Per-dye probe type groups are written into the summary table's own three
                     // lists.
                     error = InitProbeTypes(temp, ref m_summaryTableHeader, ref m_summaryTableHeaderUsed, ref m_summaryTableIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;  
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the summary 2 table view header.
        /// </summary>
        /// <param name="xe">CXMLElement</param>
        /// <returns></returns>
         private eAnalysisERROR InitSummary2TableViewHeader(CXMLElement xe)
         {
            
             // Cleared and then replaced, as for the first summary table, so a list held from an
             // earlier parse ends up empty.
             if (null != m_summary2TableHeader)
             {
                 m_summary2TableHeader.Clear();
             }
             m_summary2TableHeader = new List<HeirarchyLabel>();
             if (null !=m_summary2TableIndex)
             {
                 m_summary2TableIndex.Clear();
             }
             m_summary2TableIndex = new List<int>();
             if (null != m_summary2TableHeaderUsed)
             {
                 m_summary2TableHeaderUsed.Clear();

             }
             m_summary2TableHeaderUsed = new List<string>();
             // Attribute columns are built the same way as the other tables, each adding its
             // Name.Name.Name leaf with data index -1.
             for (int i = 0; i < xe.m_arAttributes.Count; i++)
             {
                 StStringPair attribute = (StStringPair)xe.m_arAttributes[i];
                 HeirarchyLabel lb = new HeirarchyLabel();
                 lb.Label = attribute.m_strName;
                 lb.FieldName = attribute.m_strName;
                 lb.Visible = true;
                 lb.Type = typeof(string);
                 if (attribute.m_strName == "Key" || attribute.m_strName == "RowOrder")
                 {
                     lb.Visible = false;
                 }
                 lb.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb1 = new HeirarchyLabel();
                 lb1.Label = attribute.m_strName;
                 lb1.Type = lb.Type;
                 lb1.FieldName = lb.FieldName + "." + attribute.m_strName;
                 lb1.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb2 = new HeirarchyLabel();
                 lb2.FieldName = lb1.FieldName + "." + attribute.m_strName;
                 m_summary2TableHeaderUsed.Add(lb2.FieldName);
                 lb2.Label = attribute.m_strName;
                 lb2.Type = lb1.Type;
                 lb1.List.Add(lb2);
                 lb.List.Add(lb1);
                 m_summary2TableHeader.Add(lb);
                 m_summary2TableIndex.Add(-1);
             }
             eAnalysisERROR error = eAnalysisERROR.NONE;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // Only ExperimentInfo-like, SampleInfo and Results groups are accepted here;
                 // PanelScores children are ignored in this view.
                 if (temp.m_strElementName.Contains("ExperimentInfo") || temp.m_strElementName == "SampleInfo"
                     || temp.m_strElementName == "Results" )
                 {
                     error = InitSummary2SampleOrExperimentInfo(temp);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;

                     }
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     error = InitProbeTypes(temp, ref m_summary2TableHeader, ref m_summary2TableHeaderUsed, ref m_summary2TableIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the secondary table view header.
        /// </summary>
        /// <param name="xe">CXMLElement</param>
        /// <returns></returns>
         private eAnalysisERROR InitSecondaryTableViewHeader(CXMLElement xe)
         {
             // Cleared and then replaced, so callers must re-read SecondaryTableHeader after each
             // InitPresentation.
             if (null != m_secondaryTableHeader)
             {
                 m_secondaryTableHeader.Clear();
             }
             m_secondaryTableHeader = new List<HeirarchyLabel>();
             if (null != m_secondaryTableIndex)
             {
                 m_secondaryTableIndex.Clear();
             }
             m_secondaryTableIndex = new List<int>();
             if (null != m_secondaryTableHeaderUsed)
             {
                 m_secondaryTableHeaderUsed.Clear();
             }
             m_secondaryTableHeaderUsed = new List<string>();
             // Attribute columns follow the same three-level, index -1 pattern as the main table.
             for (int i = 0; i < xe.m_arAttributes.Count; i++)
             {
                 StStringPair attribute = (StStringPair)xe.m_arAttributes[i];
                 HeirarchyLabel lb = new HeirarchyLabel();
                 lb.Label = attribute.m_strName;
                 lb.FieldName = attribute.m_strName;
                 lb.Visible = true;
                 lb.Type = typeof(string);
                 if (attribute.m_strName == "Key" || attribute.m_strName == "RowOrder")
                 {
                     lb.Visible = false;
                 }
                 lb.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb1 = new HeirarchyLabel();
                 lb1.Label = attribute.m_strName;
                 lb1.Type = lb.Type;
                 lb1.FieldName = lb.FieldName + "." + attribute.m_strName;
                 lb1.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb2 = new HeirarchyLabel();
                 lb2.FieldName = lb1.FieldName + "." + attribute.m_strName;
                 m_secondaryTableHeaderUsed.Add(lb2.FieldName);
                 lb2.Label = attribute.m_strName;
                 lb2.Type = lb1.Type;
                 lb1.List.Add(lb2);
                 lb.List.Add(lb1);
                 m_secondaryTableHeader.Add(lb);
                 m_secondaryTableIndex.Add(-1);
             }
             eAnalysisERROR error = eAnalysisERROR.NONE;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 if (temp.m_strElementName.Contains("ExperimentInfo") || temp.m_strElementName == "SampleInfo"
                     || temp.m_strElementName == "Results" )
                 {
                     // The secondary lists are passed in explicitly because the same helper also
                     // fills the CNV secondary view.
                     error = InitSecondarySampleOrExperimentInfo(temp, m_secondaryTableHeader, m_secondaryTableHeaderUsed, m_secondaryTableIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     error = InitProbeTypes(temp, ref m_secondaryTableHeader, ref m_secondaryTableHeaderUsed, ref m_secondaryTableIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Function for initializing the CNV secondary table view header 
        /// </summary>
        /// <param name="xe">CXMLElement</param>
        /// <returns></returns>
         private eAnalysisERROR InitCNVSecondaryTableViewHeader(CXMLElement xe)
         {
             // Cleared and then replaced, so the CNV accessors return new objects after each parse
             // of this element.
             if (null != m_cnvSecondaryTableHeader)
             {
                 m_cnvSecondaryTableHeader.Clear();
             }
             m_cnvSecondaryTableHeader = new List<HeirarchyLabel>();
             if (null != m_cnvSecondaryTableIndex)
             {
                 m_cnvSecondaryTableIndex.Clear();
             }
             m_cnvSecondaryTableIndex = new List<int>();
             if (null != m_cnvSecondaryTableHeaderUsed)
             {
                 m_cnvSecondaryTableHeaderUsed.Clear();
             }
             m_cnvSecondaryTableHeaderUsed = new List<string>();
             // Attribute columns follow the same three-level, index -1 pattern as the other
             // tables.
             for (int i = 0; i < xe.m_arAttributes.Count; i++)
             {
                 StStringPair attribute = (StStringPair)xe.m_arAttributes[i];
                 HeirarchyLabel lb = new HeirarchyLabel();
                 lb.Label = attribute.m_strName;
                 lb.FieldName = attribute.m_strName;
                 lb.Visible = true;
                 lb.Type = typeof(string);
                 if (attribute.m_strName == "Key" || attribute.m_strName == "RowOrder")
                 {
                     lb.Visible = false;
                 }
                 lb.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb1 = new HeirarchyLabel();
                 lb1.Label = attribute.m_strName;
                 lb1.Type = lb.Type;
                 lb1.FieldName = lb.FieldName + "." + attribute.m_strName;
                 lb1.List = new List<HeirarchyLabel>();
                 HeirarchyLabel lb2 = new HeirarchyLabel();
                 lb2.FieldName = lb1.FieldName + "." + attribute.m_strName;
                 m_cnvSecondaryTableHeaderUsed.Add(lb2.FieldName);
                 lb2.Label = attribute.m_strName;
                 lb2.Type = lb1.Type;
                 lb1.List.Add(lb2);
                 lb.List.Add(lb1);
                 m_cnvSecondaryTableHeader.Add(lb);
                 m_cnvSecondaryTableIndex.Add(-1);
             }
             eAnalysisERROR error = eAnalysisERROR.NONE;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // The CNV view accepts ExperimentInfo-like and Results groups but not SampleInfo.
                 if (temp.m_strElementName.Contains("ExperimentInfo") || temp.m_strElementName == "Results")
                 {
                     error = InitSecondarySampleOrExperimentInfo(temp, m_cnvSecondaryTableHeader, m_cnvSecondaryTableHeaderUsed, m_cnvSecondaryTableIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     error = InitProbeTypes(temp, ref m_cnvSecondaryTableHeader, ref m_cnvSecondaryTableHeaderUsed, ref m_cnvSecondaryTableIndex);
                     if (error != eAnalysisERROR.NONE)
                     {
                         return error;
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the summary sample or experiment info.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <returns>eAnalysisERROR</returns>
         private eAnalysisERROR InitSummarySampleOrExperimentInfo(CXMLElement xe)
         {
             HeirarchyLabel lb = new HeirarchyLabel();
             string Attr1 = "";
             string Attr2="";
             // The element's DisplayName names the group and becomes the prefix of each child's
             // field name; its DataSource is read but not used.
             GetAttributes(xe, ref Attr1, ref Attr2);
             lb.Label = Attr1;
             lb.Visible = true;
             lb.Fixed = true;
             lb.FieldName = Attr1;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // Children whose names contain ExperimentInfor or ResultData take the same path
                 // as any other child name, so only ProbeType children are handled differently.
                 if (temp.m_strElementName.Contains("ExperimentInfor") || temp.m_strElementName.Contains("ResultData"))
                 {
                     InitSummarySampleOrExperimentInfoSample(temp, ref lb);
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     InitSummarySampleInfoProbeType(temp, ref lb);
                 }
                 else
                 {
                     InitSummarySampleOrExperimentInfoSample(temp, ref lb);
                 }
             }
             // A summary group is kept when it has at least one child label, so its leaf entries
             // in the used and index lists always have a header.
             if (lb.List.Count > 0)
             {
                 m_summaryTableHeader.Add(lb);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the second summary sample or experiment info.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <returns></returns>
         private eAnalysisERROR InitSummary2SampleOrExperimentInfo(CXMLElement xe)
         {
             HeirarchyLabel lb = new HeirarchyLabel();
             string Attr1 = "";
             string Attr2 = "";
             // DisplayName names the group and prefixes each sample's field name. With DisplayName
             // Info and a sample named Run, leaves are named Info.Run.Leaf.
             GetAttributes(xe, ref Attr1, ref Attr2);
             lb.Label = Attr1;
             lb.Visible = true;
             lb.Fixed = true;
             lb.FieldName = Attr1;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // As in the first summary table, only ProbeType children take a different path;
                 // every other name builds a sample sub-group.
                 if (temp.m_strElementName.Contains("ExperimentInfor") || temp.m_strElementName.Contains("ResultData"))
                 {
                     InitSummary2SampleOrExperimentInfoSample(temp, ref lb);
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     InitSummary2SampleInfoProbeType(temp, ref lb);
                 }
                 else
                 {
                     InitSummary2SampleOrExperimentInfoSample(temp, ref lb);
                 }
             }
             // The group is added to the second summary table only when its Count is positive.
             if (lb.Count > 0)
             {
                 m_summary2TableHeader.Add(lb);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the secondary sample or experiment information
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="secondaryTableHeader">Generic.List of HeirarchyLabel</param>
         /// <param name="secondaryTableHeaderUsed">Generic.List of string</param>
         /// <param name="secondaryTableIndex">Generic.List of int</param>
         /// <returns></returns>
         private eAnalysisERROR InitSecondarySampleOrExperimentInfo(CXMLElement xe, List<HeirarchyLabel> secondaryTableHeader, List<string> secondaryTableHeaderUsed, List<int> secondaryTableIndex)
         {
             HeirarchyLabel lb = new HeirarchyLabel();
             string Attr1 = "";
             string Attr2 = "";
             // DisplayName names the group and prefixes the field names of its sub-groups.
             GetAttributes(xe, ref Attr1, ref Attr2);
             lb.Label = Attr1;
             lb.Visible = true;
             lb.Fixed = true;
             lb.FieldName = Attr1;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // Names containing ExperimentInfor or ResultData and all unmatched names share
                 // the same helper. ProbeType builds one sub-group per dye.
                 if (temp.m_strElementName.Contains("ExperimentInfor") || temp.m_strElementName.Contains("ResultData"))
                 {
                     InitSecondarySampleOrExperimentInfoSample2(temp, secondaryTableHeaderUsed,secondaryTableIndex, ref lb);
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     InitSecondarySampleInfoProbeType(temp, secondaryTableHeaderUsed, secondaryTableIndex, ref lb);
                 }
                 else
                 {
                     InitSecondarySampleOrExperimentInfoSample2(temp, secondaryTableHeaderUsed, secondaryTableIndex,ref lb);
                 }
             }
             // The group is appended even when none of its children produced a leaf, unlike the
             // summary views.
             secondaryTableHeader.Add(lb);
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the sample or experiment information
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <returns></returns>
         private eAnalysisERROR InitSampleOrExperimentInfo(CXMLElement xe)
         {
             string Attr1 = string.Empty;
             string Attr2 = string.Empty;
             // DisplayName names the group and becomes the first part of its leaves' field names.
             GetAttributes(xe, ref Attr1, ref Attr2);
             HeirarchyLabel lb = new HeirarchyLabel();
             lb.Label = Attr1;
             lb.Visible = true;
             lb.Fixed = true;
             lb.FieldName = Attr1;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             // Names containing ExperimentInfor, the name Sample, names containing ResultData, and
             // Columns and Rows all become sample sub-groups. ProbeType becomes one sub-group per
             // dye, and any other child is ignored.
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 if (temp.m_strElementName.Contains("ExperimentInfor"))
                 {
                     InitSampleOrExperimentInfoSample(temp, ref lb);
                 }
                 else if (temp.m_strElementName == "ProbeType")
                 {
                     InitSampleInfoProbeType(temp, ref lb);
                 }
                 else if (temp.m_strElementName == "Sample" || temp.m_strElementName.Contains("ResultData"))
                 {
                     InitSampleOrExperimentInfoSample(temp, ref lb);
                 }
                 else if (temp.m_strElementName == "Columns" || temp.m_strElementName == "Rows")
                 {
                     InitSampleOrExperimentInfoSample(temp, ref lb);
                 }
             }
             // The group is appended after its children are built and even when it is empty. Its
             // leaves' used and index entries therefore come before those of any later group,
             // matching the header order.
             m_tableHeader.Add(lb);
             return eAnalysisERROR.NONE;
         }

         /// <summary>
         /// Builds one fixed three-level column for the Comments element from its first child and
         /// that child's first child. With DisplayNames C, Note and Text, the leaf field name is
         /// C.Note.Text, stored with data index -1 since no data source is resolved. Further
         /// children are ignored, and both first children must exist.
         /// </summary>
         private eAnalysisERROR InitComments(CXMLElement xe)
         {
             string Attr1 = string.Empty;
             string Attr2 = string.Empty;
             GetAttributes(xe, ref Attr1, ref Attr2);
             HeirarchyLabel lb1 = new HeirarchyLabel();
             lb1.Label = Attr1;
             lb1.Visible = true;
             lb1.Fixed = true;
             lb1.FieldName = Attr1;
             lb1.Type = typeof(string);
             lb1.List = new List<HeirarchyLabel>();

             string attr1 = string.Empty;
             string attr2 = string.Empty;
             CXMLElement subELem = (CXMLElement)xe[0];
             GetAttributes(subELem, ref attr1, ref attr2);
             HeirarchyLabel lb2 = new HeirarchyLabel();
             lb2.Label = attr1;
             lb2.Type = typeof(string);
             lb2.FieldName = lb1.FieldName + "." + attr1;
             lb2.List = new List<HeirarchyLabel>();
             lb1.List.Add(lb2);

             string attr11 = string.Empty;
             string attr22 = string.Empty;
             CXMLElement subsubELem = (CXMLElement)subELem[0];
             GetAttributes(subsubELem, ref attr11, ref attr22);
             HeirarchyLabel lb3 = new HeirarchyLabel();
             lb3.Label = attr11;
             lb3.Type = typeof(string);
             lb3.FieldName = lb2.FieldName + "." + attr11;
             lb2.List.Add(lb3);
             m_tableHeaderUsed.Add(lb3.FieldName);

             m_tableHeader.Add(lb1);
             m_tableIndex.Add(-1);
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the summary sample or experiment information sample.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lbOut">HeirarchyLabel</param>
         /// <returns></returns>
         private eAnalysisERROR InitSummarySampleOrExperimentInfoSample(CXMLElement xe, ref HeirarchyLabel lbOut)
         {
             string Attr1 = string.Empty;
             string Attr2 = string.Empty;
             // Only DisplayName is used from the sample element. It is prefixed by the parent
             // group's label to form this sub-group's field name.
             GetAttributes(xe, ref Attr1, ref Attr2);
             HeirarchyLabel lb = new HeirarchyLabel();
             lb.Label = Attr1;
             lb.Visible = true;
             lb.FieldName = lbOut.Label + "." + Attr1;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             bool bExisted = false;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement subXe = (CXMLElement)xe[i];
                 int start_i = 0;
                 int end_i = 0;
                 // A child named ProbeType, in any case, is resolved once per probe type in the
                 // chip run, with j running from 1 to probeTypeArray.Length inclusive. Any other
                 // child runs once with j equal to 0, so with three probe types a ProbeType child
                 // is tried for j = 1, 2 and 3.
                 if (0 == string.Compare(subXe.m_strElementName, "ProbeType", true))
                 {
                     start_i = 1;
                     end_i = m_fw.m_chipRun.probeTypeArray.Length;
                 }

                 // for probeType, we need to loop through each probe type.
                 for(int j=start_i; j<=end_i; j++)
                 { 
                    string Attr11 = string.Empty;
                    string Attr22 = string.Empty;
                    int iIndex = -1;
                    GetAttributes((CXMLElement)xe[i], ref Attr11, ref Attr22);
                    Type tp = typeof(string);
                    // j is passed as the availability index, so probe type j-1 of the array is
                    // checked at index j, and index 0 is used for non-probe children.
                    GetTypeFromDataObjectName(Attr22, ref tp, ref bExisted, ref iIndex, j);
                    if (bExisted)
                    {
                        HeirarchyLabel sublabel = new HeirarchyLabel();
                        sublabel.List = new List<HeirarchyLabel>();
                        sublabel.Type = tp;
                        GetAttributes(subXe, ref Attr11, ref Attr22);
                        if (j == 0)
                        {
                            sublabel.FieldName = lb.FieldName + "." + Attr11;
                            sublabel.Label = Attr11;
                        }
                        else
                        {
                            // For probe types the field name ends in the probe type name, and TBD
                            // in the display name is replaced by it. DisplayName Ct TBD with probe
                            // type P1 gives label Ct P1 and field name Group.Sample.P1.
                            sublabel.FieldName = lb.FieldName + "." + m_fw.m_chipRun.probeTypeArray[j - 1].Name;
                            sublabel.Label = Attr11.Replace("TBD", m_fw.m_chipRun.probeTypeArray[j - 1].Name);
                        }
                        lb.List.Add(sublabel);
                        m_summaryTableHeaderUsed.Add(sublabel.FieldName);
                        // The used name and data index are appended together with the leaf,
                        // keeping the summary lists aligned.
                        m_summaryTableIndex.Add(iIndex);
                    }
                 } // for j

             }
             // The sample sub-group is attached to its parent only when its Count is positive.
             if (lb.Count > 0)
             {
                 lbOut.List.Add(lb);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the second summary sample or experiment information sample.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lbOut">HeirarchyLabel</param>
         /// <returns></returns>
         private eAnalysisERROR InitSummary2SampleOrExperimentInfoSample(CXMLElement xe, ref HeirarchyLabel lbOut)
         {
             string Attr1 = string.Empty;
             string Attr2 = string.Empty;
             // Same construction as the first summary sample builder, but the leaves go into the
             // second summary table's lists.
             GetAttributes(xe, ref Attr1, ref Attr2);
             HeirarchyLabel lb = new HeirarchyLabel();
             lb.Label = Attr1;
             lb.Visible = true;
             lb.FieldName = lbOut.Label + "." + Attr1;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             bool bExisted = false;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement subXe = (CXMLElement)xe[i];
                 int start_i = 0;
                 int end_i = 0;
                 // ProbeType children, in any case, loop over every probe type of the chip run
                 // from j = 1; other children run once with j = 0.
                 if (0 == string.Compare(subXe.m_strElementName, "ProbeType", true))
                 {
                     start_i = 1;
                     end_i = m_fw.m_chipRun.probeTypeArray.Length;
                 }

                 // for probeType, we need to loop through each probe type.
                 for (int j = start_i; j <= end_i; j++)
                 {
                     string Attr11 = string.Empty;
                     string Attr22 = string.Empty;
                     int iIndex = -1;
                     GetAttributes((CXMLElement)xe[i], ref Attr11, ref Attr22);
                     Type tp = typeof(string);
                     GetTypeFromDataObjectName(Attr22, ref tp, ref bExisted, ref iIndex, j);
                     if (bExisted)
                     {
                         HeirarchyLabel sublabel = new HeirarchyLabel();
                         sublabel.List = new List<HeirarchyLabel>();
                         sublabel.Type = tp;
                         GetAttributes(subXe, ref Attr11, ref Attr22);
                         if (j == 0)
                         {
                             sublabel.FieldName = lb.FieldName + "." + Attr11;
                             sublabel.Label = Attr11;
                         }
                         else
                         {
                             // Probe-type leaves are named after the probe type, and TBD in the
                             // display name is replaced by the probe type name.
                             sublabel.FieldName = lb.FieldName + "." + m_fw.m_chipRun.probeTypeArray[j - 1].Name;
                             sublabel.Label = Attr11.Replace("TBD", m_fw.m_chipRun.probeTypeArray[j - 1].Name);
                         }
                         lb.List.Add(sublabel);
                         m_summary2TableHeaderUsed.Add(sublabel.FieldName);
                         m_summary2TableIndex.Add(iIndex);
                     }
                 } // for j
             }
             // The sub-group is attached only when its Count is positive.
             if (lb.Count > 0)
             {
                 lbOut.List.Add(lb);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initialize the secondary sample or experiment information sample.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lbOut">HeirarchyLabel</param>
         /// <returns></returns>
         private eAnalysisERROR InitSecondarySampleOrExperimentInfoSample2(CXMLElement xe, List<string> secondaryTableHeaderUsed, List<int> secondaryTableIndex, ref HeirarchyLabel lbOut)
         {
             string Attr1 = "";
             string Attr2 = "";
             // Writes into the lists passed in, so one helper serves both the secondary and the
             // CNV secondary views.
             GetAttributes(xe, ref Attr1, ref Attr2);
             HeirarchyLabel lb = new HeirarchyLabel();
             lb.Label = Attr1;
             lb.Visible = true;
             lb.FieldName = lbOut.Label + "."+Attr1;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             bool bExisted = false;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement subXe = (CXMLElement)xe[i];
                 int start_i = 0;
                 int end_i = 0;
                 // ProbeType children, in any case, are resolved once per chip-run probe type with
                 // j from 1 to the array length; others once with j = 0.
                 if (0 == string.Compare(subXe.m_strElementName, "ProbeType", true))
                 {
                     start_i = 1;
                     end_i = m_fw.m_chipRun.probeTypeArray.Length;
                 }

                 // for probeType, we need to loop through each probe type.
                 for (int j = start_i; j <= end_i; j++)
                 {
                     string Attr11 = "";
                     string Attr22 = "";
                     int iIndex = -1;
                     GetAttributes((CXMLElement)xe[i], ref Attr11, ref Attr22);
                     HeirarchyLabel sublabel = new HeirarchyLabel();
                     Type tp = typeof(string);
                     GetTypeFromDataObjectName(Attr22, ref tp, ref bExisted, ref iIndex, j);
                     if (bExisted)
                     {
                         sublabel.List = new List<HeirarchyLabel>();
                         GetAttributes(subXe, ref Attr11, ref Attr22);
                         sublabel.Type = tp;
                         if (j == 0)
                         {
                             sublabel.FieldName = lb.FieldName + "." + Attr11;
                             sublabel.Label = Attr11;
                         }
                         else
                         {
                             // For probe types, the field name ends in the probe type name, and
                             // TBD in the label is replaced by that name.
                             sublabel.FieldName = lb.FieldName + "." + m_fw.m_chipRun.probeTypeArray[j-1].Name;
                             sublabel.Label = Attr11.Replace("TBD", m_fw.m_chipRun.probeTypeArray[j-1].Name);
                         }
                         lb.List.Add(sublabel);
                         secondaryTableHeaderUsed.Add(sublabel.FieldName);
                         secondaryTableIndex.Add(iIndex);
                     }
                 } // for j

             }
             // The sub-group is attached even when it has no leaves, which keeps every sample
             // visible in the secondary views.
             lbOut.List.Add(lb);
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initialize the sample or experiment information sample.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lbOut">HeirarchyLabel</param>
         /// <returns></returns>
         private eAnalysisERROR InitSampleOrExperimentInfoSample(CXMLElement xe, ref HeirarchyLabel lbOut)
         {
             string Attr1 = string.Empty;
             string Attr2 = string.Empty;
             // Main-table sample builder; the sub-group's field name is the parent label and this
             // element's DisplayName joined by a dot.
             GetAttributes(xe, ref Attr1, ref Attr2);
             HeirarchyLabel lb = new HeirarchyLabel();
             lb.Label = Attr1;
             lb.Visible = true;
             lb.FieldName = lbOut.Label + "." + Attr1;
             lb.Type = typeof(string);
             lb.List = new List<HeirarchyLabel>();
             bool bExisted = false;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement subXe = (CXMLElement)xe[i];
                 int start_i = 0;
                 int end_i = 0;
                 // ProbeType children, in any case, are tried once per chip-run probe type with j
                 // from 1; other children once with j = 0.
                 if (0 == string.Compare(subXe.m_strElementName, "ProbeType", true))
                 {
                     start_i = 1;
                     end_i = m_fw.m_chipRun.probeTypeArray.Length;
                 }

                 // for probeType, we need to loop through each probe type.
                 for (int j = start_i; j <= end_i; j++)
                 {
                     string Attr11 = string.Empty;
                     string Attr22 = string.Empty;
                     int iIndex = -1;
                     Type tp = typeof(string);
                     GetAttributes(subXe, ref Attr11, ref Attr22);
                     GetTypeFromDataObjectName(Attr22, ref tp, ref bExisted, ref iIndex, j);
                     if (bExisted)
                     {
                         HeirarchyLabel sublabel = new HeirarchyLabel();
                         sublabel.List = new List<HeirarchyLabel>();
                         sublabel.Type = tp;
                         if (j == 0)
                         {
                             sublabel.FieldName = lb.FieldName + "." + Attr11;
                             sublabel.Label = Attr11;
                         }
                         else
                         {
                             // Probe-type leaves use the probe type name as the last field-name
                             // part, and TBD in the label is replaced by it.
                             sublabel.FieldName = lb.FieldName + "." + m_fw.m_chipRun.probeTypeArray[j - 1].Name;
                             sublabel.Label = Attr11.Replace("TBD", m_fw.m_chipRun.probeTypeArray[j - 1].Name);
                         }
                         lb.List.Add(sublabel);
                         // The index is appended before the used name here, but both are appended
                         // once per leaf, so the main table lists stay aligned.
                         m_tableIndex.Add(iIndex);
                         m_tableHeaderUsed.Add(sublabel.FieldName);
                     }
                 }
             }
             // The sub-group is always attached, so an element whose children are all unavailable
             // still adds an empty sub-group.
             lbOut.List.Add(lb);
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the summary sample information of probe type.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lbOut">HeirarchyLabel</param>
         /// <returns></returns>
         private eAnalysisERROR InitSummarySampleInfoProbeType(CXMLElement xe, ref HeirarchyLabel lbOut)
         {
             string Attr1 = "";
             string Attr2 = "";
             // The ProbeType element's own attributes are read but not used; only its children
             // define leaves.
             GetAttributes(xe, ref Attr1, ref Attr2);
             bool bExisted = false;
             // One sub-group per dye from index 1, named by the probe type and prefixed by the
             // parent label: parent Info and probe type P1 give Info.P1, with leaves Info.P1.Leaf.
             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 string probeTypeName = m_fw.ChipRunObject.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 HeirarchyLabel lbprobeTypeName = new HeirarchyLabel();
                 lbprobeTypeName.Visible = true;
                 lbprobeTypeName.Type = typeof(string);
                 lbprobeTypeName.List = new List<HeirarchyLabel>();
                 lbprobeTypeName.Label = probeTypeName;
                 lbprobeTypeName.FieldName = lbOut.Label + "." + probeTypeName;
                 for (int j = 0; j < xe.Count; j++)
                 {
                     CXMLElement temp = (CXMLElement)xe[j];
                     string tempAttr1 = "";
                     string tempAttr2 = "";
                     int iIndex = -1;
                     GetAttributes((CXMLElement)xe[j], ref tempAttr1, ref tempAttr2);
                     HeirarchyLabel sublabel = new HeirarchyLabel();
                     Type tp = typeof(string);
                     // Availability is checked at dye index i, so an item can exist for one dye
                     // and be missing for another, leaving different leaf sets per dye.
                     GetTypeFromDataObjectName(tempAttr2, ref tp, ref bExisted, ref iIndex, i);
                     if (bExisted)
                     {
                         GetAttributes(temp, ref tempAttr1, ref tempAttr2);
                         sublabel.Type = tp;                     
                         sublabel.Label = tempAttr1;                        
                         sublabel.FieldName = lbprobeTypeName.FieldName + "." + tempAttr1;
                         lbprobeTypeName.List.Add(sublabel);
                         m_summaryTableIndex.Add(iIndex);
                         m_summaryTableHeaderUsed.Add(sublabel.FieldName);
                     }
                 }
                 // A dye sub-group is attached only when its Count is positive.
                 if (lbprobeTypeName.Count > 0)
                 {
                     lbOut.List.Add(lbprobeTypeName);
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the second summary sample information of probe type.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lbOut">HeirarchyLabel</param>
         /// <returns></returns>
         private eAnalysisERROR InitSummary2SampleInfoProbeType(CXMLElement xe, ref HeirarchyLabel lbOut)
         {
             string Attr1 = "";
             string Attr2 = "";
             GetAttributes(xe, ref Attr1, ref Attr2);
             bool bExisted = false;
             // One sub-group per dye from index 1 for the second summary table, named and prefixed
             // like the first summary version.
             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 string probeTypeName = m_fw.ChipRunObject.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 HeirarchyLabel lbprobeTypeName = new HeirarchyLabel();
                 lbprobeTypeName.Visible = true;
                 lbprobeTypeName.Type = typeof(string);
                 lbprobeTypeName.List = new List<HeirarchyLabel>();
                 lbprobeTypeName.Label = probeTypeName;
                 lbprobeTypeName.FieldName = lbOut.Label + "." + probeTypeName;
                 for (int j = 0; j < xe.Count; j++)
                 {
                     CXMLElement temp = (CXMLElement)xe[j];
                     string tempAttr1 = "";
                     string tempAttr2 = "";
                     int iIndex = -1;
                     GetAttributes((CXMLElement)xe[j], ref tempAttr1, ref tempAttr2);
                     HeirarchyLabel sublabel = new HeirarchyLabel();
                     Type tp = typeof(string);
                     // Each leaf's data source is checked for availability at this dye's index.
                     GetTypeFromDataObjectName(tempAttr2, ref tp, ref bExisted, ref iIndex, i);
                     if (bExisted)
                     {
                         GetAttributes(temp, ref tempAttr1, ref tempAttr2);
                         sublabel.Type = tp;
                         sublabel.Label = tempAttr1;
                         sublabel.FieldName = lbprobeTypeName.FieldName + "." + tempAttr1;
                         lbprobeTypeName.List.Add(sublabel);
                         m_summary2TableIndex.Add(iIndex);
                         m_summary2TableHeaderUsed.Add(sublabel.FieldName);
                     }
                 }
                 if (lbprobeTypeName.Count > 0)
                 {
                     lbOut.List.Add(lbprobeTypeName);
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the secondary sample information of probe type.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lbOut">HeirarchyLabel</param>
         /// <returns></returns>
         private eAnalysisERROR InitSecondarySampleInfoProbeType(CXMLElement xe, List<string> secondaryTableHeaderUsed, List<int> secondaryTableIndex, ref HeirarchyLabel lbOut)
         {
             string Attr1 = "";
             string Attr2 = "";
             GetAttributes(xe, ref Attr1, ref Attr2);
             bool bExisted = false;
             // One sub-group per dye from index 1, with the leaves written into the secondary
             // lists passed in.
             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 string probeTypeName = m_fw.ChipRunObject.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 HeirarchyLabel lbprobeTypeName = new HeirarchyLabel();
                 lbprobeTypeName.Visible = true;
                 lbprobeTypeName.Type = typeof(string);
                 lbprobeTypeName.List = new List<HeirarchyLabel>();
                 lbprobeTypeName.Label = probeTypeName;
                 lbprobeTypeName.FieldName = lbOut.Label + "." + probeTypeName;
                 for (int j = 0; j < xe.Count; j++)
                 {
                     CXMLElement temp = (CXMLElement)xe[j];
                     string tempAttr1 = "";
                     string tempAttr2 = "";
                     int iIndex = -1;
                     GetAttributes((CXMLElement)xe[j], ref tempAttr1, ref tempAttr2);
                     HeirarchyLabel sublabel = new HeirarchyLabel();
                     Type tp = typeof(string);
                     GetTypeFromDataObjectName(tempAttr2, ref tp, ref bExisted, ref iIndex, i);
                     if (bExisted)
                     {
                         GetAttributes(temp, ref tempAttr1, ref tempAttr2);
                         sublabel.Type = tp;
                         sublabel.Label = tempAttr1;
                         sublabel.FieldName = lbprobeTypeName.FieldName + "." + tempAttr1;
                         lbprobeTypeName.List.Add(sublabel);
                         secondaryTableIndex.Add(iIndex);
                         secondaryTableHeaderUsed.Add(sublabel.FieldName);
                     }
                 }
                 // The dye sub-group is attached even when it has no leaves, as in the other
                 // secondary builders.
                 lbOut.List.Add(lbprobeTypeName);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the sample information of probe type.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lbOut">HeirarchyLabel</param>
         /// <returns></returns>
         private eAnalysisERROR InitSampleInfoProbeType(CXMLElement xe, ref HeirarchyLabel lbOut)
         {
             string Attr1 = "";
             string Attr2 = "";
             GetAttributes(xe, ref Attr1, ref Attr2);
             bool bExisted = false;
             // One sub-group per dye from index 1 for the main table, with field names
             // Parent.ProbeType.Leaf.
             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 string probeTypeName = m_fw.ChipRunObject.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 HeirarchyLabel lbprobeTypeName = new HeirarchyLabel();
                 lbprobeTypeName.Visible = true;
                 lbprobeTypeName.Type = typeof(string);
                 lbprobeTypeName.List = new List<HeirarchyLabel>();
                 lbprobeTypeName.Label = probeTypeName;
                 lbprobeTypeName.FieldName = lbOut.Label + "." + probeTypeName;
                 for (int j = 0; j < xe.Count; j++)
                 {
                     CXMLElement temp = (CXMLElement)xe[j];
                     string tempAttr1 = "";
                     string tempAttr2 = "";
                     int iIndex = -1;
                     GetAttributes((CXMLElement)xe[j], ref tempAttr1, ref tempAttr2);
                     HeirarchyLabel sublabel = new HeirarchyLabel();
                     Type tp = typeof(string);
                     GetTypeFromDataObjectName(tempAttr2, ref tp, ref bExisted, ref iIndex, i);
                     if (bExisted)
                     {
                         GetAttributes(temp, ref tempAttr1, ref tempAttr2);
                         sublabel.Type = tp;
                         sublabel.Label = tempAttr1;
                         sublabel.FieldName = lbprobeTypeName.FieldName + "." + tempAttr1;
                         lbprobeTypeName.List.Add(sublabel);
                         m_tableIndex.Add(iIndex);
                         m_tableHeaderUsed.Add(sublabel.FieldName);
                     }
                 }
                 // Each dye sub-group is attached whether or not it holds leaves.
                 lbOut.List.Add(lbprobeTypeName);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the heat map labels.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lsHeader">Generic.List of HeirarchyLabel</param>
         /// <param name="lsUsed">Generic.List of string</param>
         /// <param name="lsIndex">Generic.List of int</param>
         /// <returns></returns>
         private eAnalysisERROR InitHeatMapLabels(CXMLElement xe, ref List<HeirarchyLabel> lsHeader, ref List<string> lsUsed, ref List<int> lsIndex)
         {
             // Dispatches by child name, ignoring case: ProbeType expands per probe type from dye
             // 1, ImmunoProbeType per dye from 0, and any other name becomes one ungrouped
             // section.
             if (0 == string.Compare(xe.m_strElementName, "ProbeType", true))
             {
                 return InitProbeTypes(xe, ref lsHeader, ref lsUsed, ref lsIndex);
             }
             if (0 == string.Compare(xe.m_strElementName, "ImmunoProbeType", true))
             {
                 return InitImmunoProbeTypes(xe, ref lsHeader, ref lsUsed, ref lsIndex);
             }
             else
             {
                 return InitNoneProbeTypes(xe, ref lsHeader, ref lsUsed, ref lsIndex);
             }
         }
         /// <summary>
         /// Function for initialing immuno probe types.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lsHeader">Generic.List of HeirarchyLabel</param>
         /// <param name="lsUsed">Generic.List of string</param>
         /// <param name="lsIndex">Generic.List of int</param>
         /// <returns></returns>
         private eAnalysisERROR InitImmunoProbeTypes(CXMLElement xe, ref List<HeirarchyLabel> lsHeader, ref List<string> lsUsed, ref List<int> lsIndex)
         {
             string Attr1 = "";
             string Attr2 = "";
             GetAttributes(xe, ref Attr1, ref Attr2);
             bool bExisted = false;
             // Starts at dye index 0 and names each group by the raw dye name rather than the
             // probe type name, so NumColors 3 yields up to three groups.
             for (int i = 0; i < m_fw.NumColors; i++)
             {
                 HeirarchyLabel lbprobeTypeName = new HeirarchyLabel();
                 lbprobeTypeName.Label = m_fw.DyeNames[i];
                 lbprobeTypeName.FieldName = lbprobeTypeName.Label;
                 lbprobeTypeName.List = new List<HeirarchyLabel>();
                 for (int j = 0; j < xe.Count; j++)
                 {
                     CXMLElement temp = (CXMLElement)xe[j];
                     GetAttributes(temp, ref Attr1, ref Attr2);
                     // A child without children of its own is a direct data item: DisplayName Ct
                     // under dye D gives field names D.Ct and D.Ct.Ct.
                     if (0 == temp.Count)
                     {
                         HeirarchyLabel lb1 = new HeirarchyLabel();
                         Type tp = typeof(string);
                         int iIndex = -1;
                         GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex, i);
                         if (bExisted)
                         {
                             lb1.Label = Attr1;
                             lb1.Type = tp;
                             lb1.FieldName = lbprobeTypeName.FieldName + "." + Attr1;
                             lb1.List = new List<HeirarchyLabel>();
                             HeirarchyLabel lb2 = new HeirarchyLabel();
                             lb2.FieldName = lb1.FieldName + "." + Attr1;
                             lb2.Type = lb1.Type;
                             lb2.Label = Attr1;
                             lb1.List.Add(lb2);
                             lbprobeTypeName.List.Add(lb1);
                             lsIndex.Add(iIndex);
                             lsUsed.Add(lb2.FieldName);
                         }
                     }
                     else
                     {
                         // A child with children becomes a sub-group named by its DisplayName, and
                         // each of its children becomes a leaf under it.
                         HeirarchyLabel lb1 = new HeirarchyLabel();
                         lb1.Label = Attr1;
                         lb1.FieldName = lbprobeTypeName.FieldName + "." + Attr1;
                         lb1.List = new List<HeirarchyLabel>();
                         for (int j1 = 0; j1 < temp.Count; j1++)
                         {
                             CXMLElement temp1 = (CXMLElement)temp[j1];
                             GetAttributes(temp1, ref Attr1, ref Attr2);
                             HeirarchyLabel lb2 = new HeirarchyLabel();
                             Type tp = typeof(string);
                             int iIndex = -1;
                             // A ColorMapping entry is kept without a data lookup: its DataSource
                             // value becomes the label, the type stays string and the index stays
                             // -1.
                             if (Attr1=="ColorMapping")
                             {
                                 bExisted = true;
                                 Attr1 = Attr2;

                             }
                             else
                             {
                                 GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex, i);
                             }
                             if (bExisted)
                             {
                                 lb2.Type = tp;
                                 lb2.FieldName = lb1.FieldName + "." + Attr1;
                                 lb2.Label = Attr1;
                                 lb1.List.Add(lb2);
                                 // The sub-group takes the type of its last kept leaf.
                                 lb1.Type = lb2.Type;
                                 lsUsed.Add(lb2.FieldName);
                                 lsIndex.Add(iIndex);
                             }
                         }
                         if (lb1.List.Count > 0)
                         {
                             lbprobeTypeName.List.Add(lb1);
                         }
                     }
                 } // for j
                 // Empty sub-groups and groups are dropped, so a dye with no available items adds
                 // nothing to any list.
                 if (lbprobeTypeName.List.Count > 0)
                 {
                     lsHeader.Add(lbprobeTypeName);
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the immuno heat map probe types.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lsHeader">Generic.List of HeirarchyLabel</param>
         /// <param name="lsUsed">Generic.List of string</param>
         /// <param name="lsIndex">Generic.List of int</param>
         /// <returns></returns>
         private eAnalysisERROR InitImmunoHeatMapProbeTypes(CXMLElement xe, ref List<HeirarchyLabel> lsHeader, ref List<string> lsUsed, ref List<int> lsIndex)
         {
             string Attr1 = "";
             string Attr2 = "";
             GetAttributes(xe, ref Attr1, ref Attr2);
             bool bExisted = false;
             // Same shape as InitImmunoProbeTypes, but groups are named by the probe type name
             // from dye 0, and the bare probe type name is the field-name prefix.
             for (int i = 0; i < m_fw.NumColors; i++)
             {
                 HeirarchyLabel lbprobeTypeName = new HeirarchyLabel();
                 string probeTypeName = m_fw.ChipRunObject.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 lbprobeTypeName.Label = probeTypeName;
                 lbprobeTypeName.FieldName = probeTypeName;
                 lbprobeTypeName.List = new List<HeirarchyLabel>();
                 for (int j = 0; j < xe.Count; j++)
                 {
                     CXMLElement temp = (CXMLElement)xe[j];
                     GetAttributes(temp, ref Attr1, ref Attr2);
                     if (0 == temp.Count)
                     {
                         HeirarchyLabel lb1 = new HeirarchyLabel();
                         Type tp = typeof(string);
                         int iIndex = -1;
                         GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex, i);
                         if (bExisted)
                         {
                             lb1.Label = Attr1;
                             lb1.Type = tp;
                             lb1.FieldName = probeTypeName + "." + Attr1;
                             lb1.List = new List<HeirarchyLabel>();
                             HeirarchyLabel lb2 = new HeirarchyLabel();
                             lb2.FieldName = lb1.FieldName + "." + Attr1;
                             lb2.Type = lb1.Type;
                             lb2.Label = Attr1;
                             lb1.List.Add(lb2);
                             lbprobeTypeName.List.Add(lb1);
                             lsIndex.Add(iIndex);
                             lsUsed.Add(lb2.FieldName);
                         }
                     }
                     else
                     {
                         HeirarchyLabel lb1 = new HeirarchyLabel();
                         lb1.Label = Attr1;
                         lb1.FieldName = probeTypeName + "." + Attr1;
                         lb1.List = new List<HeirarchyLabel>();
                         for (int j1 = 0; j1 < temp.Count; j1++)
                         {
                             CXMLElement temp1 = (CXMLElement)temp[j1];
                             GetAttributes(temp1, ref Attr1, ref Attr2);
                             HeirarchyLabel lb2 = new HeirarchyLabel();
                             Type tp = typeof(string);
                             int iIndex = -1;
                             // ColorMapping entries skip the lookup and use their DataSource value
                             // as the label, with index -1.
                             if (Attr1=="ColorMapping")
                             {
                                 bExisted = true;
                                 Attr1 = Attr2;
                             }
                             else
                             {
                                 GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex, i);
                             }
                             if (bExisted)
                             {
                                 lb2.Type = tp;
                                 lb2.FieldName = lb1.FieldName + "." + Attr1;
                                 lb2.Label = Attr1;
                                 lb1.List.Add(lb2);
                                 lb1.Type = lb2.Type;
                                 lsUsed.Add(lb2.FieldName);
                                 lsIndex.Add(iIndex);
                             }
                         }
                         if (lb1.List.Count > 0)
                         {
                             lbprobeTypeName.List.Add(lb1);
                         }
                     }
                 } // for j
                 // Only groups holding at least one sub-item are added to the header.
                 if (lbprobeTypeName.List.Count > 0)
                 {
                     lsHeader.Add(lbprobeTypeName);
                 }
             }
             return eAnalysisERROR.NONE;
         }       
          /// <summary>
          /// Checks if the given string indicates a melting curve analysis call label.
          /// </summary>
          /// <param name="label">The given string that is the heatmap label</param>
          /// <returns></returns>
          private bool IsMeltingCurveCallTypeLabel(string label)
         {
             // Matches text containing # of [Type followed by one or two digits and a closing
             // bracket, such as # of [Type3] or # of [Type12]. The pattern is not anchored, so the
             // text may appear anywhere in the label.
             string pattern = @"# of \[Type\d\d?]";
             return System.Text.RegularExpressions.Regex.IsMatch(label, pattern);
         }
 
          /// <summary>
          /// Get the meltingcurve call type name by giving the label name
          /// If the parsed integer is greater than the call type number, then should not display anything.
          /// The skip token is used.
          /// If the sample is a Melting Curve type, then call type will be displayed, otherwise empty result will be generated.
          /// </summary>
          /// <param name="label"></param>
          /// <returns></returns>
          private string GetMeltingCurveCallTypeLabel(string label)
         {
             string callTypeName = string.Empty;
             // When the chip run's application data is not MeltingCurveAppData the result stays
             // empty, which tells the caller to keep the original label.
             MeltingCurveAppData mcData = (m_fw.m_chipRun.ApplicationData as MeltingCurveAppData);
             if (mcData != null)
             {
                 MeltingCurveAnalysis mcAnal = mcData.GetAnalysisObject();

                 int callTypeCount = mcAnal.CallSetup.NumberOfCallTypes;

                 // The number is read at a fixed offset, which assumes the label starts with the
                 // prefix; the second Substring argument is a length. For # of [Type3], PrefixLen
                 // is 10 and ] is at 11, giving length 1 and text 3. For # of [Type12] the text is
                 // 12.
                 int PrefixLen = "# of [Type".Length;
                 int startIndex = label.IndexOf(']') - PrefixLen;
                 string typeString = label.Substring(PrefixLen, startIndex);
                 int typeVal = 0;
                 try
                 {
                     typeVal = Convert.ToInt32(typeString);
                     
                     // out of range
                     if (typeVal > callTypeCount)
                     {
                         return skipToken; 
                     }

                     // Call types are numbered from 1 in the label and from 0 in CallTypeName, so
                     // Type3 reads name index 2.
                     int index = typeVal - 1;
                     callTypeName = mcAnal.CallSetup.CallTypeName(index);
                 }
                 catch
                 {
                     // A parse failure or any exception from the call setup yields an empty
                     // string, which the caller treats as no replacement.
                     return string.Empty;
                 }
             }
             return callTypeName;
         }
         /// <summary>
         /// Overridden of the heat map labeling: use Call type name if MeltingCurve call type.
         /// </summary>
         /// <param name="lbName">HeatMap label name</param>
         /// <param name="lsIndex">List of the label</param>
         /// <param name="lsUsed">List of used label</param>
         /// <returns>true is skipable</returns>
         private bool ReplaceOrSkipMeltingCurveCallLabel(string lbName, Type tt, int iDataIndex, HeirarchyLabel lb, HeirarchyLabel lb2, HeirarchyLabel lb3, ref List<string> lsUsed, ref List<int> lsIndex)
         {
             // Returns true when the caller must not add its own leaf, either because a call type
             // leaf was added here or because the skip token drops the column. lb2 is the caller's
             // sub-group and lb3 is the leaf it created.
             bool isSkipable = false;
             if (IsMeltingCurveCallTypeLabel(lbName))
             {
                 string replaceLabel = GetMeltingCurveCallTypeLabel(lbName);
                 if (!string.IsNullOrEmpty(replaceLabel))
                 {
                     if (replaceLabel != skipToken)
                     {
                         // The leaf keeps the caller's type and data index but shows the call type
                         // name, and its field name is built from that name instead of the
                         // original label.
                         lb3.Type = tt;
                         lb3.Label = replaceLabel;
                         // keep the orginal track
                         lb3.FieldName = lb2.FieldName + "." + replaceLabel;

                         lb2.List.Add(lb3);
                         lb2.Type = lb3.Type;
                         lsUsed.Add(lb3.FieldName);
                         lsIndex.Add(iDataIndex);
                     }
                     // Both a real replacement and the skip token set this, so the caller's
                     // default leaf is suppressed in either case.
                     isSkipable = true;
                 }
             }
             return isSkipable;
         }
         /// <summary>
         /// Function for initializing probe types.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lsHeader">Generic.List of HeirarchyLabel</param>
         /// <param name="lsUsed">Generic.List of string.</param>
         /// <param name="lsIndex">Generic.List of int</param>
         /// <returns></returns>
         private eAnalysisERROR InitProbeTypes(CXMLElement xe, ref List<HeirarchyLabel> lsHeader, ref List<string> lsUsed, ref List<int> lsIndex)
         {
             string Attr1 = "";
             string Attr2 = "";
             // The element's own attributes only reset Attr1 and Attr2, which are overwritten for
             // each child below.
             GetAttributes(xe, ref Attr1, ref Attr2);
             bool bExisted = false;
             // One group per dye from index 1, named and prefixed by that dye's probe type name.
             // With probe type P1, a childless child Ct gives field name P1.Ct.Ct, and a child
             // Calls holding Count gives P1.Calls.Count.
             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 HeirarchyLabel lbprobeTypeName = new HeirarchyLabel();
                 string probeTypeName = m_fw.ChipRunObject.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
                 lbprobeTypeName.Label = probeTypeName;
                 lbprobeTypeName.FieldName = probeTypeName;
                 lbprobeTypeName.List = new List<HeirarchyLabel>();
                 for (int j = 0; j < xe.Count; j++)
                 {
                     CXMLElement temp = (CXMLElement)xe[j];
                     GetAttributes(temp, ref Attr1, ref Attr2);
                     // A child without children of its own is a direct data item with two labels,
                     // group item and leaf, both named by its DisplayName.
                     if (0 == temp.Count)
                     {
                         HeirarchyLabel lb1 = new HeirarchyLabel();
                         Type tp = typeof(string);
                         int iIndex = -1;
                         // Availability is checked at this dye's index i, so each dye can show a
                         // different set of items.
                         GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex,i);
                         if (bExisted)
                         {
                             lb1.Label = Attr1;
                             lb1.Type = tp;
                             lb1.FieldName = probeTypeName + "." + Attr1;                            
                             lb1.List = new List<HeirarchyLabel>();
                             HeirarchyLabel lb2 = new HeirarchyLabel();
                             lb2.FieldName = lb1.FieldName + "." + Attr1;
                             lb2.Type = lb1.Type;
                             lb2.Label = Attr1;
                             lb1.List.Add(lb2);
                             lbprobeTypeName.List.Add(lb1);
                             lsIndex.Add(iIndex);
                             lsUsed.Add(lb2.FieldName);
                         }
                     }
                     else
                     {
                         HeirarchyLabel lb1 = new HeirarchyLabel();
                         lb1.Label = Attr1;
                         lb1.FieldName = probeTypeName + "." + Attr1;
                         lb1.List = new List<HeirarchyLabel>();
                         for (int j1 = 0; j1 < temp.Count; j1++)
                         {
                             CXMLElement temp1 = (CXMLElement)temp[j1];
                             GetAttributes(temp1, ref Attr1, ref Attr2);
                             HeirarchyLabel lb2 = new HeirarchyLabel();
                             Type tp = typeof(string);
                             int iIndex = -1;
                             // ColorMapping entries are always kept: the DataSource value becomes
                             // the label, the type stays string and the index -1.
                             if (Attr1 == "ColorMapping")
                             {
                                 bExisted = true;
                                 Attr1 = Attr2;
                             }
                             else
                             {
                                 GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex, i);
                             }
                             if (bExisted)
                             {
                                 // Melting-curve call type labels are renamed or dropped here
                                 // before the default leaf would be added.
                                 if (ReplaceOrSkipMeltingCurveCallLabel(Attr1, tp, iIndex,
                                     lbprobeTypeName, lb1, lb2, ref lsUsed, ref lsIndex))
                                 {
                                     continue;
                                 }

                                 lb2.Type = tp;
                                 lb2.FieldName = lb1.FieldName + "." + Attr1;
                                 lb2.Label = Attr1;
                                 lb1.List.Add(lb2);
                                 // The sub-group takes the type of its last kept leaf.
                                 lb1.Type = lb2.Type;
                                 lsUsed.Add(lb2.FieldName);
                                 lsIndex.Add(iIndex);
                             }
                         }
                         // Empty sub-groups and empty dye groups are dropped, keeping the header
                         // free of columns with no leaves.
                         if (lb1.List.Count > 0)
                         {
                             lbprobeTypeName.List.Add(lb1);
                         }
                     }
                 } // for j
                 if (lbprobeTypeName.List.Count > 0)
                 {
                     lsHeader.Add(lbprobeTypeName);
                 }
             }
             return eAnalysisERROR.NONE;
         }

         /// <summary>
         /// Function for initialize none probe types. 
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lsHeader">Generic.List of HeirarchyLabel</param>
         /// <param name="lsUsed">Generic.List of string</param>
         /// <param name="lsIndex">Generic.List of int</param>
         /// <returns></returns>
         private eAnalysisERROR InitNoneProbeTypes(CXMLElement xe, ref List<HeirarchyLabel> lsHeader, ref List<string> lsUsed, ref List<int> lsIndex)
         {
             string Attr1 = "";
             string Attr2 = "";
             GetAttributes(xe, ref Attr1, ref Attr2);
             bool bExisted = false;
             HeirarchyLabel lbprobeTypeName = new HeirarchyLabel();
             // The section shows the element name and uses the element's DisplayName as its field
             // name, but children do not use it as a prefix. A childless child Ct gives field
             // names Ct and Ct.Ct, so names here have two parts.
             lbprobeTypeName.Label = xe.m_strElementName ;
             lbprobeTypeName.FieldName = Attr1;
             lbprobeTypeName.List = new List<HeirarchyLabel>();
             for (int j = 0; j < xe.Count; j++)
             {
                 CXMLElement temp = (CXMLElement)xe[j];
                 GetAttributes(temp, ref Attr1, ref Attr2);
                 if (0 == temp.Count)
                 {
                     HeirarchyLabel lb1 = new HeirarchyLabel();
                     Type tp = typeof(string);
                     int iIndex = -1;
                     // Non-probe sections are always checked with availability index 0.
                     GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex, 0);
                     if (bExisted)
                     {
                         lb1.Label = Attr1;
                         lb1.Type = tp;
                         lb1.FieldName = Attr1;
                         lb1.List = new List<HeirarchyLabel>();
                         HeirarchyLabel lb2 = new HeirarchyLabel();
                         lb2.FieldName = lb1.FieldName + "." + Attr1;
                         lb2.Type = lb1.Type;
                         lb2.Label = Attr1;
                         lb1.List.Add(lb2);
                         lbprobeTypeName.List.Add(lb1);
                         lsIndex.Add(iIndex);
                         lsUsed.Add(lb2.FieldName);
                     }
                 }
                 else
                 {
                     HeirarchyLabel lb1 = new HeirarchyLabel();
                     lb1.Label = Attr1;
                     lb1.FieldName = Attr1;
                     lb1.List = new List<HeirarchyLabel>();
                     for (int j1 = 0; j1 < temp.Count; j1++)
                     {
                         CXMLElement temp1 = (CXMLElement)temp[j1];
                         GetAttributes(temp1, ref Attr1, ref Attr2);
                         HeirarchyLabel lb2 = new HeirarchyLabel();
                         Type tp = typeof(string);
                         int iIndex = -1;
                         if (Attr1 == "ColorMapping")
                         {
                             bExisted = true;
                             Attr1 = Attr2;
                         }
                         else
                         {
                             // Leaves inside a sub-group are named SubGroup.Leaf and checked with
                             // index 0; ColorMapping entries skip the lookup.
                             GetTypeFromDataObjectName(Attr2, ref tp, ref bExisted, ref iIndex, 0);
                         }
                         if (bExisted)
                         {
                             lb2.Type = tp;
                             lb2.FieldName = lb1.FieldName + "." + Attr1;
                             lb2.Label = Attr1;
                             lb1.List.Add(lb2);
                             lb1.Type = lb2.Type;
                             lsUsed.Add(lb2.FieldName);
                             lsIndex.Add(iIndex);
                         }
                     }
                     if (lb1.List.Count > 0)
                     { 
                         lbprobeTypeName.List.Add(lb1); 
                     }
                 }
             } // for j
             // The section is added only when it holds at least one item.
             if (lbprobeTypeName.List.Count > 0)
             {
                 lsHeader.Add(lbprobeTypeName);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the heatmap view header.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <returns></returns>
         private eAnalysisERROR InitHeatmapViewHeader(CXMLElement xe)
         {
             // All three heatmap lists are cleared and then replaced, so references held from a
             // previous parse end up empty.
             if (null != m_heatmapHeader)
             {
                 m_heatmapHeader.Clear();
             }
             m_heatmapHeader = new List<HeirarchyLabel>();
             if (null != m_heatmapIndex)
             {
                 m_heatmapIndex.Clear();
             }
             m_heatmapIndex = new List<int>();
             if (null!=m_heatmapHeaderUsed)
             {
                 m_heatmapHeaderUsed.Clear();
             }
             m_heatmapHeaderUsed = new List<string>();         
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // Each child's result is ignored and the view always reports NONE. Every child of
                 // HeatmapView becomes its own section or set of per-dye groups.
                 InitHeatMapLabels(temp, ref m_heatmapHeader, ref m_heatmapHeaderUsed, ref m_heatmapIndex);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the summary heatmap view header.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <returns></returns>
         private eAnalysisERROR InitSummaryHeatmapViewHeader(CXMLElement xe)
         {
             // All three summary heatmap lists are cleared and then replaced by new objects.
             if (null != m_summaryHeatmapHeader)
             {
                 m_summaryHeatmapHeader.Clear();
             }
             m_summaryHeatmapHeader = new List<HeirarchyLabel>();
             if (null != m_summaryHeatmapIndex)
             {
                 m_summaryHeatmapIndex.Clear();
             }
             m_summaryHeatmapIndex = new List<int>();
             if (null != m_summaryHeatmapHeaderUsed)
             {
                 m_summaryHeatmapHeaderUsed.Clear();
             }
             m_summaryHeatmapHeaderUsed = new List<string>();
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 // Every child goes through InitNoneProbeTypes, so ProbeType children are not
                 // expanded per dye in the summary heatmap.
                 InitSummaryHeatMapLabels(temp, ref m_summaryHeatmapHeader, ref m_summaryHeatmapHeaderUsed, ref m_summaryHeatmapIndex);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the summray heatmap labels.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="lsHeader">Generic.List of HeirarchyLabel</param>
         /// <param name="lsUsed">Generic.List of string</param>
         /// <param name="lsIndex">Generic.List of int</param>
         /// <returns></returns>
         private eAnalysisERROR InitSummaryHeatMapLabels(CXMLElement xe, ref List<HeirarchyLabel> lsHeader, ref List<string> lsUsed, ref List<int> lsIndex)
         {
             return InitNoneProbeTypes(xe, ref lsHeader, ref lsUsed, ref lsIndex);         
         }
         /// <summary>
         /// Function for initializing the block data view header.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <returns></returns>
         private eAnalysisERROR InitBlockDataViewHeader(CXMLElement xe)
         {
             // The three block data lists are cleared and then replaced, so earlier references end
             // up empty.
             if (null != m_blockDataHeader)
             {
                 m_blockDataHeader.Clear();
             }
             m_blockDataHeader = new List<HeirarchyLabel>();
             if (null!=m_blockDataHeaderUsed)
             {
                 m_blockDataHeaderUsed.Clear();
             }
             m_blockDataHeaderUsed = new List<string>();
             if (null!=m_blockDataIndex)
             {
                 m_blockDataIndex.Clear();
             }
             m_blockDataIndex = new List<int>();

             string DisplayName = "";
             string dataSource = "";
             bool bExisted = false;
             Type tp = typeof(string);
             int iIndex = -1;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 GetAttributes(temp, ref DisplayName, ref dataSource);
                 HeirarchyLabel lb = new HeirarchyLabel();
                 // Availability is checked at index 1 for every item. tp, bExisted and iIndex are
                 // reset inside each lookup, so sharing them across iterations carries nothing
                 // over.
                 GetTypeFromDataObjectName(dataSource, ref tp, ref bExisted, ref iIndex,1);
                 if (bExisted)
                 {
                     lb.Type = tp;
                     lb.Label = DisplayName;
                     // FieldName keeps the full data source, including any ::type suffix, while
                     // the used list records the display name.
                     lb.FieldName = dataSource;
                     m_blockDataIndex.Add(iIndex);
                     m_blockDataHeaderUsed.Add(DisplayName);
                     m_blockDataHeader.Add(lb);
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function to init data view header.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <returns></returns>
         private eAnalysisERROR InitDataViewHeader(CXMLElement xe)
         {
             // The three data view lists are cleared and then replaced. Graph labels built from
             // the old list see it emptied.
             if (null != m_dataHeader)
             {
                 m_dataHeader.Clear();

             }
             m_dataHeader = new List<HeirarchyLabel>();
             if (null!=m_dataHeaderUsed)
             {
                 m_dataHeaderUsed.Clear();
             }
             m_dataHeaderUsed = new List<string>();
             if (null!=m_dataIndex)
             {
                 m_dataIndex.Clear();
             }
             m_dataIndex = new List<int>();

             string DisplayName = "";
             string dataSource = "";
             bool bExisted = false;
             Type tp = typeof(string);
             int iIndex = -1;
             for (int i = 0; i < xe.Count; i++)
             {
                 CXMLElement temp = (CXMLElement)xe[i];
                 GetAttributes(temp, ref DisplayName, ref dataSource);
                 HeirarchyLabel lb = new HeirarchyLabel();
                 // Each item is checked at index 1 and is listed only when available, so DataIndex
                 // holds only items found available.
                 GetTypeFromDataObjectName(dataSource, ref tp, ref bExisted, ref iIndex,1);
                 if (bExisted)
                 {
                     lb.Type = tp;
                     lb.Label = DisplayName;
                     // A suffix such as ::double is stripped, so Name::double gives field name
                     // Name, the same part GetTypeFromDataObjectName looks up in the data list.
                     if (dataSource.Contains("::"))
                         {
                             string[] seperator = { "::" };
                             string[] words = dataSource.Split(seperator, StringSplitOptions.None);
                             lb.FieldName = words[0];

                         }
                         else
                         {
                             lb.FieldName = dataSource;
                         }
                    m_dataIndex.Add(iIndex);
                    m_dataHeaderUsed.Add(DisplayName);
                    m_dataHeader.Add(lb);
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for getting type from the data object name.
         /// </summary>
         /// <param name="objName">String</param>
         /// <param name="tp">Type</param>
         /// <param name="bExisted">Boolean</param>
         /// <param name="iD">int</param>
         /// <param name="ic">int</param>
         /// <returns></returns>
         private eAnalysisERROR GetTypeFromDataObjectName(string objName, ref Type tp, ref bool bExisted, ref int iD, int ic)
         {
             // Resolves a data source of the form Name, Name::type or Name::type::[AppCheckData]
             // to a display type, the index of Name in the application's data list (iD, -1 when
             // absent) and whether the item is available at index ic. Callers mostly rely on
             // bExisted, which is false whenever an error code is returned.
             string dataName = objName;
             tp = typeof(string);
             bool existed = false;
             bool bCheckerData = true;
        
                
            string appBool;
            bool isExportRnDData = false;

            // The registry value is read on every call and counts only when it is exactly True.
            if (RegistryAccess.GetValue(RegistryAccess.ExportRnDData, out appBool))
            {   
               if(appBool == "True")
               {
                   isExportRnDData = true;
               }
            }

            

             bExisted = false;
             iD = -1;
             // Only the part before the first :: is looked up as the data item name; the second
             // part may name a type explicitly.
             if (objName.Contains("::"))
             {
                 string[] seperator = { "::" };
                 string[] words = objName.Split(seperator, StringSplitOptions.None);
                 dataName = words[0];
                 // Recognized explicit types are BITMAP or Bitmap, int, double, string and ushort,
                 // matched case-sensitively. A recognized type sets existed, which skips the
                 // DataType mapping further down.
                 if (words[1] == "BITMAP" || words[1] == "Bitmap")
                 {
                     tp = typeof(Bitmap);
                     existed = true;
                 }
                 if (words[1] == "int")
                 {
                     tp = typeof(int);
                     existed = true;
                 }
                 if (words[1] == "double")
                 {
                     tp = typeof(double);
                     existed = true;
                 }
                 if (words[1] == "string")
                 {
                     tp = typeof(string);
                     existed = true;
                 }
                if (words[1] == "ushort")
                 {
                     tp = typeof(ushort);
                     existed = true;
                 }


                 // Checker rules apply only with exactly three parts ending in [AppCheckData], a
                 // recognized type and a loaded chip run. The item then starts hidden, each
                 // application type has its own rule for showing it, and application types not
                 // listed keep it hidden.
                 if (((words.Length == 3 && words[2] == "[AppCheckData]") && existed) && (m_fw != null) && (m_fw.m_chipRun != null))
                 {
                     bCheckerData = false;
                     if (m_fw.m_chipRun.ApplicationType == VelnoRiaApplications.SNP)
                     {
                         if (words[0] == "RawData")
                         {
                             bCheckerData = isExportRnDData;
                         }
                         else
                         {
                             // For SNP runs, items other than RawData are shown only when the chip
                             // run has more than one probe type.
                             bool convertedMultiSamples = m_fw.m_chipRun.probeTypeArray.Length > 1;
                             bCheckerData = convertedMultiSamples;
                         }
                     }
                     if (m_fw.m_chipRun.ApplicationType == VelnoRiaApplications.HRM)
                     {
                         // For HRM runs, RawData follows the registry switch and TagIDs needs a
                         // converted multi-sample run; any other name stays hidden.
                         if (words[0] == "RawData")
                         {
                             bCheckerData = isExportRnDData;
                         }
                         else if (words[0] == "TagIDs")
                         {
                             bool convertedMultiSamples = m_fw.m_chipRun.IsConvertedMoreSampleChipRun();
                             bCheckerData = convertedMultiSamples;
                         }
                     }
                     if (m_fw.m_chipRun.ApplicationType == VelnoRiaApplications.MeltingCurve)
                     {
                         if (words[0] == "RawData")
                         {
                             bCheckerData = isExportRnDData;
                         }
                         else if (words[0] == "TmValues2")
                         {
                             // TmValues2 is shown only when the analysis object is a
                             // MeltingCurveTMAnalysis with exactly two peaks; any other analysis
                             // kind hides it.
                             MeltingCurveTMAnalysis tmMelt = (m_fw.m_chipRun.ApplicationData as MeltingCurveAppData).GetAnalysisObject() as MeltingCurveTMAnalysis;
                             if (tmMelt != null && tmMelt.NumberOfPeaks == 2)
                             {
                                 bCheckerData = true;
                             }
                             else
                             {
                                 bCheckerData = false;
                             }
                         }
                     }
                     if (m_fw.m_chipRun.ApplicationType == VelnoRiaApplications.GenoTyping)
                     {
                         GenoTypeAppData genAppData = m_fw.m_chipRun.ApplicationData as GenoTypeAppData;
                         // For genotyping, SampleID follows a registry setting. When shown, the
                         // method returns at once with bExisted true and skips the data lookup, so
                         // iD stays -1 and tp keeps the explicit type.
                         if (words[0] == "SampleID")
                         {
                             // Determine whether to show sample id  from the registry key
                             if (ShowSampleIDAnnotation())
                             {
                                 bExisted = true;
                                 return eAnalysisERROR.NONE;
                             }
                             else // not show the Sample ID
                             {
                                 bCheckerData = false;
                             }
                         }
                         else if (words[0] == "TagIDs")
                         {
                             // TagIDs is shown only for a converted multi-sample chip run.
                             bool convertedMultiSamples = m_fw.m_chipRun.IsConvertedMoreSampleChipRun();
                             if (convertedMultiSamples == false)
                             {
                                 bCheckerData = false;
                             }
                             else
                             {
                                 bCheckerData = convertedMultiSamples;
                             }
                         }
                         else if (words[0] == "NTCConfidence")
                         {
                             // NTCConfidence is shown only when the run's sample QC method is
                             // global NTC normalization.
                             bCheckerData = IsGlobalNTCNormalization();
                         }
                         else if (genAppData != null)
                         {
                             // Other genotyping items are shown only when the run's assay
                             // classifiers report use for analysis. Without GenoTypeAppData or
                             // classifiers they stay hidden.
                             if (genAppData.ChipRunAssayClassifiers != null)
                             {
                                 bCheckerData = genAppData.ChipRunAssayClassifiers.IsClassifierUsedForAnalysis();
                                 if (bCheckerData == true)
                                 {
                                     // The three SNPPanel scores additionally require the
                                     // classifiers to be AdaptiveAssayClassifiers.
                                     if (words[0] == "SNPPanelMatchingScore" ||
                                         words[0] == "SNPPanelMeanMatchingScore" ||
                                         words[0] == "SNPPanelPercentUsed")
                                     {
                                         bCheckerData = bCheckerData && (genAppData.ChipRunAssayClassifiers is AdaptiveAssayClassifiers);
                                     }
                                 }
                             }
                         }
                     }
                 }

                 if ((words.Length == 2 && words[1] == "[AppCheckData]") && existed && (m_fw != null) && (m_fw.m_chipRun != null))
                 {
                     if ((m_fw.m_chipRun.ApplicationType == VelnoRiaApplications.GenoTyping) || (m_fw.m_chipRun.ApplicationType == VelnoRiaApplications.MeltingCurve )
                         || (m_fw.m_chipRun.ApplicationType == VelnoRiaApplications.HRM))
                     {
                         if (words[0] == "RawData")
                         {
                             bCheckerData = isExportRnDData;
                         }
                         else if (words[0] == "TagIDs")
                         {
                             bool convertedMultiSamples = m_fw.m_chipRun.IsConvertedMoreSampleChipRun();
                             if (convertedMultiSamples == false)
                             {
                                 bCheckerData = false;
                             }
                             else
                             {
                                 bCheckerData = convertedMultiSamples;
                             }
                         }
                     }
                 }
                     

             } // end of check with :: then checker data
             // bExisted is reset before the lookups, so every error return below leaves the item
             // unavailable.
             bExisted = false;
             iD = GetDataIndexFromName(dataName);
             if (iD == -1)
             {
                 // A name not found returns this error with iD -1, and tp still holds string or
                 // the explicit type.
                 return eAnalysisERROR.PRESENT_DATA_ITEM_NOT_FOUND;
             }
             if (null == m_fw.APP)
             {
                 return eAnalysisERROR.PRESENT_APP_NOT_LOADED;
             }
             // Without an explicit type, the item's DataType picks the type. 1D2DInt, 2D2DInt,
             // 2DInt, 1DInt and 1D1DInt give int. 1D2DDouble, 1DDouble, 2D2DDouble, 2DDouble,
             // 1D1DDouble and 2D2DBoxData give double. 1D2DBool, 2D2DBool, 2DBool, 1D2DByte,
             // 2DByte and 1DByte give Bitmap. 1DBool gives bool, 2D2DUshort gives ushort, and any
             // other DataType keeps string.
             if (false == existed)
             {
                 if (m_fw.APP.m_dataList[iD].DataType == "1D2DInt")
                 {
                     tp = typeof(int);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2D2DInt")
                 {
                     tp = typeof(int);

                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2DInt")
                 {
                     tp = typeof(int);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1DInt")
                 {
                     tp = typeof(int);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1D1DInt")
                 {
                     tp = typeof(int);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1D2DDouble")
                 {
                     tp = typeof(double);

                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1DDouble")
                 {
                     tp = typeof(double);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2D2DDouble")
                 {
                     tp = typeof(double);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2DDouble")
                 {
                     tp = typeof(double);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1D1DDouble")
                 {
                     tp = typeof(double);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1DDouble")
                 {
                     tp = typeof(double);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1D2DBool")
                 {
                     tp = typeof(Bitmap);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2D2DBool")
                 {
                     tp = typeof(Bitmap);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2DBool")
                 {
                     tp = typeof(Bitmap);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1D2DByte")
                 {
                     tp = typeof(Bitmap);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2DByte")
                 {
                     tp = typeof(Bitmap);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1DByte")
                 {
                     tp = typeof(Bitmap);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1DInt")
                 {
                     tp = typeof(Bitmap);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1DBool")
                 {
                     tp = typeof(bool);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "1DByte")
                 {
                     tp = typeof(byte);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2D2DUshort")
                 {
                     tp = typeof(ushort);
                 }
                 else if (m_fw.APP.m_dataList[iD].DataType == "2D2DBoxData")
                 {
                     tp = typeof(double);
                 }
             }

             // Availability comes from the framework for item iD at index ic. Callers pass 0 for
             // dye-independent items, 1 for the data and block data views, and a dye or probe-type
             // number for per-dye items. A checker rule that hid the item overrides the answer.
             bExisted = m_fw.IsDataObjectAvailable(iD, ic);
             if (false == bCheckerData)
             {
                 bExisted = false;
             }
             return eAnalysisERROR.NONE;
         }

         /// <summary>
         /// Is global NTC normalziation enabled
         /// </summary>
         /// <returns></returns>
         private bool IsGlobalNTCNormalization()
         {
             bool isGlobalNTC = false;
             // Reads the chip run's GenotypingSampleQCMethod parameter. Without a chip run or the
             // parameter the result is false; otherwise the value, converted to int, is compared
             // with QCMethod.GlobalNTCNormalization.
             IParameterStore ips = m_fw.m_chipRun;
             if (ips != null)
             {
                 Parameter sampleQCMethod = ips.Params[BaseParameters.GenotypingSampleQCMethod];
                 if (sampleQCMethod != null)
                 {
                     isGlobalNTC = (Convert.ToInt32(sampleQCMethod.Value) == (int)QCMethod.GlobalNTCNormalization);
                 }
             }

             return isGlobalNTC;
         }

        /// <summary>
        /// Determine if sample id should be exported with data view and summary spreadsheet.
        /// </summary>
        /// <returns>True if registry setting has sample id.</returns>
         private bool ShowSampleIDAnnotation()
         {
             // Only a registry value of exactly True shows the sample ID; a missing key or any
             // other value hides it.
             string sampleIDSetting = string.Empty;
             // Check the registry setting to see whether to show sample id.
             if (RegistryAccess.GetValue(RegistryAccess.GenotypingAnnotationKeys.ShowSampleID.ToString(), out sampleIDSetting))
             {
                 if (sampleIDSetting == "True")
                 {
                     return true;
                 }
             }
             return false;
         }
         /// <summary>
         /// Function for getting data index from name.
         /// </summary>
         /// <param name="str">String</param>
         /// <returns>-1-not found</returns>
         private int GetDataIndexFromName(string str)
         {
             // Without a loaded application there is no data list, so every name is reported as
             // not found.
             if (null == m_fw.APP)
             {
                 return -1;
             }
             int iD = -1;
             // A linear, case-sensitive scan where the first item with an equal Name wins, so
             // duplicate names resolve to the lower index.
             for (int i = 0; i < m_fw.APP.m_dataList.Length; i++)
             {
                 if (str == m_fw.APP.m_dataList[i].Name)
                 {
                     iD = i;
                     break;
                 }
             }
             return iD;
         }
         /// <summary>
         /// Function for getting attributes.
         /// </summary>
         /// <param name="xe">CXMLElement</param>
         /// <param name="DisplayName">String</param>
         /// <param name="dataSource">String</param>
         /// <returns>eAnalysisERROR</returns>
         private eAnalysisERROR GetAttributes(CXMLElement xe, ref string DisplayName, ref string dataSource)
         {
             // Both outputs are reset to empty first, so nothing leaks from a previous call. Only
             // DisplayName and DataSource are read, a later duplicate attribute overwrites an
             // earlier one, and the result is always NONE.
             DisplayName = String.Empty ;
             dataSource = String.Empty ;
             if (0 == xe.m_arAttributes.Count)
             {
                 return eAnalysisERROR.NONE;
             }
             for (int i = 0; i < xe.m_arAttributes.Count; i++)
             {
                 StStringPair attribute = (StStringPair)xe.m_arAttributes[i];
                 if (attribute.m_strName == "DisplayName")
                 {
                     DisplayName = attribute.m_strValue;
                 }
                 else if (attribute.m_strName == "DataSource")
                 {
                     dataSource = attribute.m_strValue;
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the table type used.
         /// </summary>
         /// <returns></returns>
         private eAnalysisERROR InitTableTypeUsed()
         {
             // The list is cleared in place when it exists, so a TableTypeUsed reference held by a
             // caller stays current.
             if (m_tableTypeUsed != null)
             {
                 m_tableTypeUsed.Clear();
             }
             else
             {
                 m_tableTypeUsed = new List<Type>();
             }
             // Walks exactly three levels (group, sub-group, leaf) and records only leaf types. A
             // second-level label without children contributes nothing, which keeps this list
             // aligned with the used and index lists.
             for (int i = 0; i < m_tableHeader.Count; i++)
             {
                 for (int j = 0; j < m_tableHeader[i].List.Count; j++)
                 {
                     HeirarchyLabel lb = m_tableHeader[i].List[j];
                     for (int j1 = 0; j1 < lb.List.Count; j1++)
                     {
                         m_tableTypeUsed.Add(lb.List[j1].Type);
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the CNV table type used.
         /// </summary>
         /// <returns></returns>
         private eAnalysisERROR InitCNVSecondaryTableTypeUsed()
         {
             // Returns early until a CNVSecondaryTableView element has been parsed, leaving the
             // type list null.
             if (null == m_cnvSecondaryTableHeader)
             {
                 return eAnalysisERROR.NONE;
             }
             if (m_cnvSecondaryTableTypeUsed != null)
             {
                 m_cnvSecondaryTableTypeUsed.Clear();
             }
             else
             {
                 m_cnvSecondaryTableTypeUsed = new List<Type>();
             }
             // Collects the leaf types of the CNV table in header order, three levels deep.
             for (int i = 0; i < m_cnvSecondaryTableHeader.Count; i++)
             {
                 for (int j = 0; j < m_cnvSecondaryTableHeader[i].List.Count; j++)
                 {
                     HeirarchyLabel lb = m_cnvSecondaryTableHeader[i].List[j];
                     for (int j1 = 0; j1 < lb.List.Count; j1++)
                     {
                         m_cnvSecondaryTableTypeUsed.Add(lb.List[j1].Type);
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the summary table type used.
         /// </summary>
         /// <returns></returns>
         private eAnalysisERROR InitSummaryTableTypeUsed()
         {
             // Returns early when no SummaryTableView element has been parsed.
             if (null == m_summaryTableHeader)
             {
                 return eAnalysisERROR.NONE;
             }
             if (null != m_summaryTableTypeUsed)
             {

                 m_summaryTableTypeUsed.Clear();

             }
             // A new list replaces the cleared one, so a reference taken earlier ends up empty.
             m_summaryTableTypeUsed = new List<Type>();
             for (int i = 0; i < m_summaryTableHeader.Count; i++)
             {
                 for (int j = 0; j < m_summaryTableHeader[i].List.Count; j++)
                 {
                     HeirarchyLabel lb = m_summaryTableHeader[i].List[j];
                     for (int j1 = 0; j1 < lb.List.Count; j1++)
                     {
                         m_summaryTableTypeUsed.Add(lb.List[j1].Type);
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the summary 2 table type used.
         /// </summary>
         /// <returns></returns>
         private eAnalysisERROR InitSummary2TableTypeUsed()
         {
             // Returns early when no Summary2TableView element has been parsed.
             if (null == m_summary2TableHeader)
             {
                 return eAnalysisERROR.NONE;
             }
             if (null != m_summary2TableTypeUsed)
             {

                 m_summary2TableTypeUsed.Clear();

             }
             m_summary2TableTypeUsed = new List<Type>();
             // Collects leaf types three levels deep from the second summary table's header.
             for (int i = 0; i < m_summary2TableHeader.Count; i++)
             {
                 for (int j = 0; j < m_summary2TableHeader[i].List.Count; j++)
                 {
                     HeirarchyLabel lb = m_summary2TableHeader[i].List[j];
                     for (int j1 = 0; j1 < lb.List.Count; j1++)
                     {
                         m_summary2TableTypeUsed.Add(lb.List[j1].Type);
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the secondary table type used.
         /// </summary>
         /// <returns></returns>
         private eAnalysisERROR InitSecondaryTableTypeUsed()
         {
             // Returns early when no SecondaryTableView element has been parsed.
             if (null == m_secondaryTableHeader)
             {
                 return eAnalysisERROR.NONE;
             }
             if (null != m_secondaryTableTypeUsed)
             {
                 m_secondaryTableTypeUsed.Clear();
             }
             m_secondaryTableTypeUsed = new List<Type>();
             // Collects leaf types three levels deep from the secondary table's header.
             for (int i = 0; i < m_secondaryTableHeader.Count; i++)
             {
                 for (int j = 0; j < m_secondaryTableHeader[i].List.Count; j++)
                 {
                     HeirarchyLabel lb = m_secondaryTableHeader[i].List[j];
                     for (int j1 = 0; j1 < lb.List.Count; j1++)
                     {
                         m_secondaryTableTypeUsed.Add(lb.List[j1].Type);
                     }
                 }
             }
             return eAnalysisERROR.NONE;
         }

        /// <summary>
        /// Initializes the table probe type index.
        /// </summary>
        /// <returns></returns>
         private eAnalysisERROR InitTableProbeTypeIndex()
         {
             if (null != m_tableProbeTypeIndex)
             {
                 m_tableProbeTypeIndex.Clear();
             }
             else
             {
                 m_tableProbeTypeIndex = new List<int>();
             }
             // Slot 0 stays null and is never compared; slots 1 to NumColors-1 hold the probe type
             // name for each dye.
             string[] arProbeTypes = new String[m_fw.NumColors];

             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 arProbeTypes[i] = m_fw.m_chipRun.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
             }
             int index;
             for (int j = 0; j < m_tableHeaderUsed.Count; j++)
             {
                 // Each used name is split on dots and its first three parts compared. With P1 at
                 // dye 1 and P2 at dye 2, P2.Ct.Ct gives 2 and Sample.Info.Name gives -1. There is
                 // no break, so when several dyes match the highest index wins. Names must have at
                 // least three parts.
                 string[] words = m_tableHeaderUsed[j].Split('.');
                 index = -1;
                 for (int i = 1; i < m_fw.NumColors; i++)
                 {
                     if (words[0] == arProbeTypes[i] || words[1] == arProbeTypes[i] || words[2] == arProbeTypes[i])
                     {
                         index = i;

                     }
                 }
                 m_tableProbeTypeIndex.Add(index);
             }
             return eAnalysisERROR.NONE;
         }

        /// <summary>
        /// Initializes the CNV Secondary table probe type index.
        /// </summary>
        /// <returns></returns>
         private eAnalysisERROR InitCNVSecondaryTableProbeTypeIndex()
         {
             // Skipped until a CNVSecondaryTableView element has been parsed.
             if (null == m_cnvSecondaryTableHeader)
             {
                 return eAnalysisERROR.NONE;
             }
             if (null != m_cnvSecondaryTableProbeTypeIndex)
             {
                 m_cnvSecondaryTableProbeTypeIndex.Clear();
             }
             else
             {
                 m_cnvSecondaryTableProbeTypeIndex = new List<int>();
             }
             string[] arProbeTypes = new String[m_fw.NumColors];

             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 arProbeTypes[i] = m_fw.m_chipRun.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
             }
             int index;
             for (int j = 0; j < m_cnvSecondaryTableHeaderUsed.Count; j++)
             {
                 // Same three-part match as the main table, applied to each CNV used name in
                 // order.
                 string[] words = m_cnvSecondaryTableHeaderUsed[j].Split('.');
                 index = -1;
                 for (int i = 1; i < m_fw.NumColors; i++)
                 {
                     if (words[0] == arProbeTypes[i] || words[1] == arProbeTypes[i] || words[2] == arProbeTypes[i])
                     {
                         index = i;
                     }
                 }
                 m_cnvSecondaryTableProbeTypeIndex.Add(index);
             }
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Initializes the summary table probe type index.
        /// </summary>
        /// <returns></returns>
         private eAnalysisERROR InitSummaryTableProbeTypeIndex()
         {
             // Skipped until the summary used list exists.
             if (null == m_summaryTableHeaderUsed)
             {
                 return eAnalysisERROR.NONE;
             }
             if (null != m_summaryTableProbeTypeIndex)
             {
                 m_summaryTableProbeTypeIndex.Clear();
             }
             m_summaryTableProbeTypeIndex = new List<int>();
             string[] arProbeTypes = new String[m_fw.NumColors];

             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 arProbeTypes[i] = m_fw.m_chipRun.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
             }
            
             int index;
             for (int j = 0; j < m_summaryTableHeaderUsed.Count; j++)
             {
                 // Same three-part match as the main table, giving one dye index per summary used
                 // name.
                 string[] words = m_summaryTableHeaderUsed[j].Split('.');
                 index = -1;
                 for (int i = 1; i < m_fw.NumColors; i++)
                 {
                     if (words[0] == arProbeTypes[i] || words[1] == arProbeTypes[i] || words[2] == arProbeTypes[i])
                     {
                         index = i;
                     }
                 }
                 m_summaryTableProbeTypeIndex.Add(index);
             }
             return eAnalysisERROR.NONE;
         }
        /// <summary>
        /// Initializes the summary 2 table probe type index.
        /// </summary>
        /// <returns></returns>
         private eAnalysisERROR InitSummary2TableProbeTypeIndex()
         {
             // Skipped until the second summary used list exists.
             if (null == m_summary2TableHeaderUsed)
             {
                 return eAnalysisERROR.NONE;
             }
             if (null != m_summary2TableProbeTypeIndex)
             {
                 m_summary2TableProbeTypeIndex.Clear();
             }
             m_summary2TableProbeTypeIndex = new List<int>();
             string[] arProbeTypes = new String[m_fw.NumColors];

             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 arProbeTypes[i] = m_fw.m_chipRun.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
             }

             int index;
             for (int j = 0; j < m_summary2TableHeaderUsed.Count; j++)
             {
                 // Same three-part match, giving one dye index per second summary used name.
                 string[] words = m_summary2TableHeaderUsed[j].Split('.');
                 index = -1;
                 for (int i = 1; i < m_fw.NumColors; i++)
                 {
                     if (words[0] == arProbeTypes[i] || words[1] == arProbeTypes[i] || words[2] == arProbeTypes[i])
                     {
                         index = i;
                     }
                 }
                 m_summary2TableProbeTypeIndex.Add(index);
             }
             return eAnalysisERROR.NONE;
         }
         /// <summary>
         /// Function for initializing the secondary table probe type index.
         /// </summary>
         /// <returns></returns>
         private eAnalysisERROR InitSecondaryTableProbeTypeIndex()
         {
             // Skipped until the secondary used list exists.
             if (null == m_secondaryTableHeaderUsed)
             {
                 return eAnalysisERROR.NONE;
             }
             if (null != m_secondaryTableProbeTypeIndex)
             {
                 m_secondaryTableProbeTypeIndex.Clear();
             }
             m_secondaryTableProbeTypeIndex = new List<int>();
             string[] arProbeTypes = new String[m_fw.NumColors];

             for (int i = 1; i < m_fw.NumColors; i++)
             {
                 arProbeTypes[i] = m_fw.m_chipRun.GetProbeTypeNameFromDyeName(m_fw.DyeNames[i]);
             }

             int index;
             for (int j = 0; j < m_secondaryTableHeaderUsed.Count; j++)
             {
                 // Same three-part match, giving one dye index per secondary used name.
                 string[] words = m_secondaryTableHeaderUsed[j].Split('.');
                 index = -1;
                 for (int i = 1; i < m_fw.NumColors; i++)
                 {
                     if (words[0] == arProbeTypes[i] || words[1] == arProbeTypes[i] || words[2] == arProbeTypes[i])
                     {
                         index = i;
                     }
                 }
                 m_secondaryTableProbeTypeIndex.Add(index);
             }
             return eAnalysisERROR.NONE;
         }
         #endregion

         #region Members

         /// <summary>
         /// Table header list.
         /// </summary>
         private List<HeirarchyLabel> m_tableHeader;
         /// <summary>
         /// Summary table header list.
         /// </summary>
         private List<HeirarchyLabel> m_summaryTableHeader;
         /// <summary>
         /// Summary 2 table header list.
         /// </summary>
         private List<HeirarchyLabel> m_summary2TableHeader;
         /// <summary>
         /// Secondary cable header list
         /// </summary>
         private List<HeirarchyLabel> m_secondaryTableHeader;
         /// <summary>
         /// CNV Secondary cable header list
         /// </summary>
         private List<HeirarchyLabel> m_cnvSecondaryTableHeader;
         /// <summary>
         /// Data header list.
         /// </summary>
         private List<HeirarchyLabel> m_dataHeader;
         /// <summary>
         /// Block data header list.
         /// </summary>
         private List<HeirarchyLabel> m_blockDataHeader;
         /// <summary>
         /// Heatmap  header list.
         /// </summary>
         private List<HeirarchyLabel> m_heatmapHeader;
         /// <summary>
         /// Summary Heatmap header list.
         /// </summary>
         private List<HeirarchyLabel> m_summaryHeatmapHeader;

         #region Header Used List
         /// <summary>
         /// Table header used list.
         /// </summary>
         private List<string> m_tableHeaderUsed;
         /// <summary>
         /// Summary able header used list.
         /// </summary>
         private List<string> m_summaryTableHeaderUsed;
         /// <summary>
         /// Summary 2 able header used list.
         /// </summary>
         private List<string> m_summary2TableHeaderUsed;

         /// <summary>
         /// Secondary header used list.
         /// </summary>
         private List<string> m_secondaryTableHeaderUsed;
         /// <summary>
         /// CNV Secondary header used list.
         /// </summary>
         private List<string> m_cnvSecondaryTableHeaderUsed;
         /// <summary>
         /// Data header used list
         /// </summary>
         private List<string> m_dataHeaderUsed;
         /// <summary>
         /// Block data header used list.
         /// </summary>
         private List<string> m_blockDataHeaderUsed;  
         /// <summary>
         /// Heatmap header used list.
         /// </summary>
         private List<string> m_heatmapHeaderUsed;
         /// <summary>
         /// Summary heatmap header used list.
         /// </summary>
         private List<string> m_summaryHeatmapHeaderUsed;
         #endregion

         #region Tables Index
         /// <summary>
         /// Table index list.
         /// </summary>
         private List<int> m_tableIndex;
         /// <summary>
         /// Summary able index list.
         /// </summary>
         private List<int> m_summaryTableIndex;
         /// <summary>
         /// Summary 2 able index list.
         /// </summary>
         private List<int> m_summary2TableIndex;
         /// <summary>
         /// Secondary table index list.
         /// </summary>
         private List<int> m_secondaryTableIndex;
         /// <summary>
         /// CNV Secondary table index list.
         /// </summary>
         private List<int> m_cnvSecondaryTableIndex;
         /// <summary>
         /// Data header index list.
         /// </summary>
         private List<int> m_dataIndex;
         /// <summary>
         /// Block data header index list.
         /// </summary>
         private List<int> m_blockDataIndex;
         #endregion

         #region Probe Type Indexes
         /// <summary>
         /// Table probe type index list.
         /// </summary>
         private List<int> m_tableProbeTypeIndex;
         /// <summary>
         /// Summary able probe type index list
         /// </summary>
         private List<int> m_summaryTableProbeTypeIndex;
         /// <summary>
         /// Summary 2 able probe type index list
         /// </summary>
         private List<int> m_summary2TableProbeTypeIndex;
         /// <summary>
         /// Secondary table probe type index.
         /// </summary>
         private List<int> m_secondaryTableProbeTypeIndex;
         /// <summary>
         /// CNV Secondary table probe type index.
         /// </summary>
         private List<int> m_cnvSecondaryTableProbeTypeIndex;
         #endregion
         
         #region Heatmap Indexes and views
         /// <summary>
         /// Heatmap index list.
         /// </summary>
         private List<int> m_heatmapIndex;
         /// <summary>
         /// Summary heatmap index list.
         /// </summary>
         private List<int> m_summaryHeatmapIndex;
         #endregion

         #region Table Type Used
         /// <summary>
         /// Table type used list.
         /// </summary>
         private List<Type> m_tableTypeUsed;
         /// <summary>
         /// Summary table type used list.
         /// </summary>
         private List<Type> m_summaryTableTypeUsed;
         /// <summary>
         /// Summary 2 able type used list.
         /// </summary>
         private List<Type> m_summary2TableTypeUsed;
         /// <summary>
         /// Secondary table type used list.
         /// </summary>
         private List<Type> m_secondaryTableTypeUsed;
         /// <summary>
         /// CNV Secondary table type used list.
         /// </summary>
         private List<Type> m_cnvSecondaryTableTypeUsed;
         #endregion

            /// <summary>
            /// Path of xml presentation file.
            /// </summary>
         private string m_strXMLPresentationFile;
         #endregion

         #region Graph
         /// <summary>
         /// Group graph data header list.
         /// </summary>
         private List<HeirarchyLabel> m_graphDataHeader;
         /// <summary>
         /// Block group graph data header list.
         /// </summary>
         private List<HeirarchyLabel> m_blockGraphDataHeader;
         #endregion

         #region Banner and Tools
             #region Banner
         /// <summary>
         /// Graph view banner list.
         /// </summary>
         private List<HeirarchyLabel> m_graphViewBanner;
         /// <summary>
         /// Graph view banner index list.
         /// </summary>
         private List<int> m_graphViewBannerIndex;
         /// <summary>
         /// Graph view banner probe type index list.
         /// </summary>
         private List<int> m_graphViewBannerProbeTypeIndex;
         #endregion

             #region ToolTip
         /// <summary>
         /// Tool tip list.
         /// </summary>
         private List<HeirarchyLabel> m_toolTip;
         /// <summary>
         /// Tool tip index list.
         /// </summary>
         private List<int> m_toolTipIndex;
         /// <summary>
         /// Tool tip probe type index list.
         /// </summary>
         private List<int> m_toolTipProbeTypeIndex;
         #endregion
             #region SummaryToolTip
         /// <summary>
         /// Summary tool tip list.
         /// </summary>
         private List<HeirarchyLabel> m_summaryToolTip;
         /// <summary>
         /// Summary tool tip index list.
         /// </summary>
         private List<int> m_summaryToolTipIndex;
         #endregion
         #endregion

         #region Intensity
         /// <summary>
         /// Calibrator intensity list.
         /// </summary>
         private List<int> m_CalibratorIntensities;
         /// <summary>
         /// Returned by GetMeltingCurveCallTypeLabel for a call type number above the configured
         /// count. ReplaceOrSkipMeltingCurveCallLabel compares against it to drop that column
         /// instead of adding a leaf.
         /// </summary>
         private const string skipToken = "$$$$Skip$$$$";
         #endregion

     }
}

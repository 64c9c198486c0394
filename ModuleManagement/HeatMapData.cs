using System.Collections.Generic;
using System.Drawing;

namespace ModuleManagement
{
	/// <summary>
	/// Description of HeatMapData.
	/// </summary>
	public class HeatMapData
	{
		/// <summary>
		/// Starts as red so a heat map laid out with the explicit method still has a colour when
		/// none is set.
		/// </summary>
		private Color m_explicitLayoutColor = Color.Red;

		private string m_szCtColorMappingLookupTableName;
		private string m_szDataType;
		/// <summary>
		/// Typed as object so the range can hold whatever value type the data uses; callers must
		/// cast to that type.
		/// </summary>
		private object m_oDataRangeMax;
		/// <summary>
		/// Backs DataRangeMin despite the field name; rename both together.
		/// </summary>
		private object m_oDataRanegMin;
		private int m_nDataNumberOfDivision;

		/// <summary>
		/// When false the two selection colours below are left at their blue defaults by this
		/// class; callers decide whether to honour them.
		/// </summary>
		private bool m_overrideSelectionColor = false;
		private Color m_selectionColor = Color.Blue;
		private Color m_selectionColor2 = Color.Blue;

		private List<HeatMapDataItem> m_listHeatMapDataItems;
		/// <summary>
		/// Null until assigned, unlike the data item list, so callers must check before
		/// enumerating.
		/// </summary>
		private List<DiscreteLookupItem> m_listDiscreteLookupTable;
		HeatMapLayoutInfo m_layoutInfo;

		public HeatMapLayoutInfo LayoutInfo
		{
			get { return m_layoutInfo; }
			set { m_layoutInfo = value; }
		}

		/// <summary>
		/// Heat Map Data Items
		/// </summary>
		public List<HeatMapDataItem> HeatMapDataItems
		{
			get { return m_listHeatMapDataItems; }
			set { m_listHeatMapDataItems = value; }
		}

		/// <summary>
		/// Explicit color for the layout method 
		/// </summary>
		public Color ExplicitLayoutColor
		{
			get { return m_explicitLayoutColor; }
			set { m_explicitLayoutColor = value; }
		}

		/// <summary>
		/// Color to be used for highlighting heat map cell
		/// </summary>
		public Color SelectionColor2
		{
			get { return m_selectionColor2; }
			set { m_selectionColor2 = value; }
		}
		
		public Color SelectionColor
		{
			get { return m_selectionColor; }
			set { m_selectionColor = value; }
		}

		public bool OverrideSelectionColor
		{
			get { return m_overrideSelectionColor; }
			set { m_overrideSelectionColor = value; }
		}

		/// <summary>
		/// For discrete data, data will be matched to an element in this table based on the Description Code match to Data
		/// </summary>
		public List<DiscreteLookupItem> DiscreteLookupTable
		{
			get { return m_listDiscreteLookupTable; }
			set { m_listDiscreteLookupTable = value; }
		}

		/// <summary>
		/// For continuous data, the color will derive from this color lookup table.
		/// </summary>
		public string ColorLookupTableName
		{
			get { return m_szCtColorMappingLookupTableName; }
			set { m_szCtColorMappingLookupTableName = value; }
		}
		
		/// <summary>
		/// The data type of the collection of heat map data, associated with a heat map property
		/// Discrete or continuous.
		/// </summary>
		public string DataType
		{
			get { return m_szDataType; }
			set { m_szDataType = value; }
		}

		/// <summary>
		/// The number of division the heat map data is logically put into central to deciding the color range mapping
		/// </summary>
		public int DataNumberOfDivision
		{
			get { return m_nDataNumberOfDivision; }
			set { m_nDataNumberOfDivision = value; }
		}

		/// <summary>
		/// The maximu values of the data range
		/// </summary>
		public object DataRangeMax
		{
			get { return m_oDataRangeMax; }
			set { m_oDataRangeMax = value; }
		}

		/// <summary>
		/// the minimum value of the data range
		/// </summary>
		public object DataRangeMin
		{
			get { return m_oDataRanegMin; }
			set { m_oDataRanegMin = value; }
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public HeatMapData()
		{
			// Only the data item list is created here; layout info and the discrete lookup table
			// stay null until set.
			m_listHeatMapDataItems = new List<HeatMapDataItem>();
		}
	}
}

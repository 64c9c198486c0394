using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace Pelmemex.VelnoRia.MatrixUI
{
	/// <summary>
	/// n Row/Column Matrix grid cell. Tracks item value, tooltip, label, and shape.
	/// </summary>
	public class MatrixCell
	{
		/// <summary>
		/// Cell value
		/// </summary>
		protected float cellvalue;
		/// <summary>
		/// Cell value label. Often, value label will match value, but may be null or empty.
		/// </summary>
		protected string cellvaluelabel;
		/// <summary>
		/// Cell shape, rectangle, circle, or diamond
		/// </summary>
		protected CellShape shape;
		/// <summary>
		/// Use specified colors when drawing cell
		/// </summary>
		protected bool useSpecifiedColors;
		/// <summary>
		/// If true, show cross on cell
		/// </summary>
		protected bool showCross;
		/// <summary>
		/// Internally used flag indicating a cell is invalid, used to draw the cell.
		/// </summary>
		protected bool invalidOverride;
		/// <summary>
		/// Internally used to specify the colors when useSpecifiedColors is true.
		/// </summary>
		protected List<Color> specifiedColors = new List<Color>();
		/// <summary>
		/// Cell object tag
		/// </summary>
		protected object tag;
		/// <summary>
		/// Cell object tag
		/// </summary>
		protected object tag2;
		/// <summary>
		/// Cell object tag
		/// </summary>
		protected object tag3;
		/// <summary>
		/// Internally used to keep track of reordering cells. Used to keep track of the original
		/// position before reordering..
		/// </summary>
		protected Point ptLocation = new Point(-1, -1);
		/// <summary>
		/// Cell label
		/// </summary>
		protected string label = "";
		/// <summary>
		/// Cell name
		/// </summary>
		protected string name = "";
		/// <summary>
		/// Maintain tooltip strings
		/// </summary>
		protected ArrayList arToolTips = new ArrayList();
		/// <summary>
		/// Selection border
		/// </summary>
		protected int selectionborder = 0;

		public override string ToString()
		{
			// The tag's text is preferred over the name when the cell is shown as a string, so
			// setting a tag changes what lists and tooltips display.
			if (tag != null)
				return tag.ToString();
			// Name starts as an empty string, so an untagged, unnamed cell prints as empty rather
			// than null.
			return this.Name;
		}

		/// <summary>
		/// Cell value 
		/// </summary>
		public float Value
		{
			set
			{
				this.cellvalue = value;
			}
			get
			{
				return this.cellvalue;
			}
		}
		/// <summary>
		/// Cell value label. Often, value label will match value, but may be null or empty.
		/// </summary>
		public string ValueLabel
		{
			set
			{
				this.cellvaluelabel = value;
			}
			get
			{
				return this.cellvaluelabel;
			}
		}
		/// <summary>
		/// Cell shape, rectangle, circle, or diamond
		/// </summary>
		public CellShape Shape
		{
			set
			{
				this.shape = value;
			}
			get
			{
				return this.shape;
			}
		}
		/// <summary>
		/// Use specified colors when drawing cell
		/// </summary>
		public bool UseSpecifiedColors
		{
			set
			{
				this.useSpecifiedColors = value;
			}
			get
			{
				return this.useSpecifiedColors;
			}
		}
		/// <summary>
		/// There is no setter; callers fill this same list in place, and its order is the
		/// left-to-right order of the colour bars.
		/// </summary>
		public List<Color> SpecifiedColors
		{
			get
			{
				return this.specifiedColors;
			}
		}
		/// <summary>
		/// If true, cross the cell when drawing
		/// </summary>
		public bool ShowCross
		{
			set
			{
				this.showCross = value;
			}
			get
			{
				return this.showCross;
			}
		}
		/// <summary>
		/// Internally used flag indicating a cell is invalid, used to draw the cell.
		/// </summary>
		public bool InvalidOverride
		{
			set
			{
				this.invalidOverride = value;
			}
			get
			{
				return this.invalidOverride;
			}
		}
		/// <summary>
		/// Cell object tag
		/// </summary>
		public object Tag
		{
			set
			{
				this.tag = value;
			}
			get
			{
				return this.tag;
			}
		}
		/// <summary>
		/// Specifies the tag number used with SetTagXYZ
		/// </summary>
		public enum TagNumber { Tag1, Tag2, Tag3 }
		/// <summary>
		/// Cell object tag
		/// </summary>
		public object Tag2
		{
			set
			{
				this.tag2 = value;
			}
			get
			{
				return this.tag2;
			}
		}
		/// <summary>
		/// Cell location row and column 
		/// </summary>
		public Point Location
		{
			// Starts at (-1, -1), which marks a cell whose original position has not yet been
			// recorded.
			set
			{
				this.ptLocation = value;
			}
			get
			{
				return this.ptLocation;
			}
		}
		/// <summary>
		/// Cell object tag
		/// </summary>
		public object Tag3
		{
			set
			{
				this.tag3 = value;
			}
			get
			{
				return this.tag3;
			}
		}
		/// <summary>
		/// Selection border
		/// </summary>
		public int SelectionBorder
		{
			set
			{
				this.selectionborder = value;
			}
			get
			{
				return this.selectionborder;
			}
		}
		/// <summary>
		/// Cell label
		/// </summary>
		public string Label
		{
			set
			{
				this.label = value;
			}
			get
			{
				return this.label;
			}
		}
		/// <summary>
		/// Cell name
		/// </summary>
		public string Name
		{
			set
			{
				this.name = value;
			}
			get
			{
				return this.name;
			}
		}
		/// <summary>
		/// Tooltips
		/// </summary>
		public ArrayList ToolTips
		{
			// Holds strings only; PopulateTooltipControl casts each entry to string, so adding
			// another type there fails the cast.
			get
			{
				return this.arToolTips;
			}
		}
		/// <summary>
		/// Add tooltip string
		/// </summary>
		public void AddTooltip(string str)
		{
			// Duplicates are kept and each one shows as its own line in the tooltip list.
			arToolTips.Add(str);
		}
	}
}

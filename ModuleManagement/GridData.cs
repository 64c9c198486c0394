/*
 * Describes grid cells by position and index, and extra shapes drawn on them, each tagged with a
 * GridDataDrawingType.
 */
using System.Drawing;

namespace ModuleManagement
{
	public enum GridDataDrawingType {Filled, Raw, Calculated, Denominator, Exclude, Target, Subtarget, Reference, User, Unknown };

	public class GridDataDrawingObject
	{
		public GridDataDrawingType drawingType;
		public Rectangle boundingRect;
		public Color drawingColor;
	};


	public class GridDataItem
	{
        public int BlockIndex;

		public int X;
		public int X2;
		public int Y;
		public int Y2;

        public int RowIndex;
        public int ColumnIndex;

		public string Key = null;

		/// <summary>
		/// A new item defaults to red and to lime when selected; AdditionalDrawingObjects starts
		/// null, so readers must check before iterating.
		/// </summary>
		public Color Color = System.Drawing.Color.Red;
		public Color SelectedColor = System.Drawing.Color.Lime;

		public GridDataDrawingType drawingType;
		public System.Collections.ArrayList AdditionalDrawingObjects = null;
	};

}

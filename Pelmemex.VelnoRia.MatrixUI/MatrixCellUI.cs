using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Pelmemex.VelnoRia.UIControls;

namespace Pelmemex.VelnoRia.MatrixUI
{
	/// <summary>
	/// Matrixd grid cell UI.
	/// </summary>
	public class MatrixCellUI : ICustomTooltip
	{
		/// <summary>
		/// Row/column cell
		/// </summary>
		protected MatrixCell cell;
		/// <summary>
		/// Cell color
		/// </summary>
		protected Color color = Color.White;
		/// <summary>
		/// Cell shape
		/// </summary>
		protected CellShape shape;
		/// <summary>
		/// True if highlighted
		/// </summary>
		protected bool highlighted;
		/// <summary>
		/// True if selected
		/// </summary>
		protected bool selected;
		/// <summary>
		/// True if cell needs to be drawn
		/// </summary>
		protected bool invalidated;
		/// <summary>
		/// Matrix column
		/// </summary>
		protected int column;
		/// <summary>
		/// Matrix row
		/// </summary>
		protected int row;
		/// <summary>
		/// Cell rendered rectangle
		/// </summary>
		protected Rectangle renderedRect;
		/// <summary>
		/// Cell layout/drawing rectangle
		/// </summary>
		protected Rectangle layoutRect;
		/// <summary>
		/// Cell drawing location
		/// </summary>
		protected Point ptDrawLocation = new Point(-1, -1);
		/// <summary>
		/// Cell column for drawing using freeform removals
		/// </summary>
		protected int drawColumn = -1;
		/// <summary>
		/// Cell row for drawing using freeform removals
		/// </summary>
		protected int drawRow = -1;


		/// <summary>
		/// Row/Column matrix item to be drawn.
		/// </summary>
		/// <param name="col">Cell column</param>
		/// <param name="row">Cell row</param>
		public MatrixCellUI(int col, int row)
		{
			this.column = col;
			this.row = row;
		}

		public override string ToString()
		{
			return column.ToString() + " " + row.ToString();
		}

		/// <summary>
		/// Row/column matrix cell
		/// </summary>
		public MatrixCell Cell
		{
			set
			{
				this.cell = value;
			}
			get
			{
				return this.cell;
			}
		}
		/// <summary>
		/// Cell color
		/// </summary>
		public Color CellColor
		{
			set
			{
				this.color = value;
			}
			get
			{
				return this.color;
			}
		}
		/// <summary>
		/// Cell shape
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
		/// Rendered rectangle
		/// </summary>
		public Rectangle RenderedRect
		{
			set
			{
				this.renderedRect = value;
			}
			get
			{
				return this.renderedRect;
			}
		}
		/// <summary>
		/// Layout/drawing rectangle
		/// </summary>
		public Rectangle LayoutRect
		{
			set
			{
				this.layoutRect = value;
			}
			get
			{
				return this.layoutRect;
			}
		}
		/// <summary>
		/// Cell drawing location
		/// </summary>
		public Point DrawLocation
		{
			set
			{
				this.ptDrawLocation = value;
			}
			get
			{
				return this.ptDrawLocation;
			}
		}
		/// <summary>
		/// True if highlighted
		/// </summary>
		public bool Highlighted
		{
			set
			{
				this.highlighted = value;
				// Any change of highlight marks the cell for redraw, even when the value is
				// unchanged.
				Invalidated = true;
			}
			get
			{
				return this.highlighted;
			}
		}
		/// <summary>
		/// True if selected
		/// </summary>
		public bool Selected
		{
			set
			{
				this.selected = value;
				// Setting Selected always forces a redraw, so the selection class setting
				// Invalidated again afterwards is redundant but harmless.
				Invalidated = true;
			}
			get
			{
				return this.selected;
			}
		}
		/// <summary>
		/// True if cell needs to be drawn
		/// </summary>
		public bool Invalidated
		{
			set
			{
				this.invalidated = value;
			}
			get
			{
				return this.invalidated;
			}
		}
		/// <summary>
		/// Matrix column
		/// </summary>
		public int Column
		{
			get
			{
				return this.column;
			}
		}
		/// <summary>
		/// Matrix row
		/// </summary>
		public int Row
		{
			get
			{
				return this.row;
			}
		}
		/// <summary>
		/// Cell column for drawing using freeform removals
		/// </summary>
		public int DrawColumn
		{
			set
			{
				this.drawColumn = value;
			}
			get
			{
				return this.drawColumn;
			}
		}
		/// <summary>
		/// Cell row for drawing using freeform removals
		/// </summary>
		public int DrawRow
		{
			set
			{
				this.drawRow = value;
			}
			get
			{
				return this.drawRow;
			}
		}
		/// <summary>
		/// Populate the tooltip control (see ICustomTooltip interface implementation).
		/// </summary>
		public void PopulateTooltipControl(TooltipForm form)
		{
			// Create a small bitmap that contains a copy of the current cell.
			Bitmap bmp = new Bitmap(32, 32);
			// The preview reuses DrawCell at 32 by 32, so it matches the grid drawing in shape and
			// colours; the bitmap is handed to the form and not disposed here.
			Graphics gc = Graphics.FromImage(bmp);
			DrawCell(gc, new Rectangle(0, 0, 32, 32));
			form.TipImage = bmp;
			// Cell must be set before the tooltip is shown, since it is dereferenced without a
			// check.
			for (int i = 0; i < cell.ToolTips.Count; i++)
			{
				string str = (string)cell.ToolTips[i];
				form.TipListBox.Items.Add(str);
			}
		}
		/// <summary>
		/// Draw the cell
		/// </summary>
		public void DrawCell(Graphics gc, Rectangle rc)
		{
			// Drawing is skipped without a surface, but Cell is not checked and must be non-null.
			if (gc == null)
				return;

			MatrixCellUI thisItem = this;
			// If the cell contains more than one color...
			if (thisItem.Cell.UseSpecifiedColors)
			{
				// Divide up the width as best we can
				int left = rc.Left;
				int width = rc.Width;
				// An odd width is made even before splitting; the spare pixel goes to the first
				// bar below. Example: width 33 with 3 colours gives 32 / 3 = 10 per bar, the first
				// 11, total 31, leaving two pixels unfilled on the right.
				if (width % 2 == 1)
					width--;
				// Draw a section for as many cell colors that exist
				for (int i = 0; i < thisItem.Cell.SpecifiedColors.Count; i++)
				{
					Color theColor = thisItem.Cell.SpecifiedColors[i];
					// With an empty colour list the loop never runs and nothing is drawn, so the
					// division by zero is never reached.
					int barWidth = width / thisItem.Cell.SpecifiedColors.Count;
					if (i == 0 && rc.Width % 2 == 1)
						barWidth++;
					Rectangle barRect = new Rectangle(left, rc.Top, barWidth, rc.Height);
					left += barWidth;
					Brush barBrush = new SolidBrush(theColor);
					if (thisItem.Shape == CellShape.Rectangle)
						gc.FillRectangle(barBrush, barRect);
					else if (thisItem.Shape == CellShape.Circle)
					{
						Rectangle circleRect = barRect;
						// Circles shrink by one pixel on each side so neighbouring circles do not
						// touch.
						circleRect.Inflate(-1, -1);
						gc.FillEllipse(barBrush, circleRect);
					}
					else if (thisItem.Shape == CellShape.Diamond)
					{
						GraphicsPath path = new GraphicsPath();
						// The diamond joins the midpoints of the four sides, running top, left,
						// bottom, right and back to top.
						path.AddLine(barRect.Left + barRect.Width / 2, barRect.Top,
							barRect.Left, barRect.Top + barRect.Height / 2);
						path.AddLine(barRect.Left, barRect.Top + barRect.Height / 2,
							barRect.Left + barRect.Width / 2, barRect.Bottom);
						path.AddLine(barRect.Left + barRect.Width / 2, barRect.Bottom,
							barRect.Right, barRect.Top + barRect.Height / 2);
						path.AddLine(barRect.Right, barRect.Top + barRect.Height / 2,
							barRect.Left + barRect.Width / 2, barRect.Top);
						gc.FillPath(barBrush, path);
						path.Dispose();
					}
					barBrush.Dispose();
				}
			}
			else // Draw the cell using a single color
			{
				Color theColor = thisItem.CellColor;
				// An invalid cell is drawn black whatever its colour, but only in single-colour
				// mode; the multi-colour path ignores this flag.
				if (thisItem.Cell.InvalidOverride)
					theColor = Color.Black;
				Brush brush = new SolidBrush(theColor);
				if (thisItem.Shape == CellShape.Rectangle)
					gc.FillRectangle(brush, rc);
				else if (thisItem.Shape == CellShape.Circle)
				{
					Rectangle rect = rc;
					rect.Inflate(-1, -1);
					gc.FillEllipse(brush, rect);
				}
				else if (thisItem.Shape == CellShape.Diamond)
				{
					GraphicsPath path = new GraphicsPath();
					path.AddLine(rc.Left + rc.Width / 2, rc.Top,
						rc.Left, rc.Top + rc.Height / 2);
					path.AddLine(rc.Left, rc.Top + rc.Height / 2,
						rc.Left + rc.Width / 2, rc.Bottom);
					path.AddLine(rc.Left + rc.Width / 2, rc.Bottom,
						rc.Right, rc.Top + rc.Height / 2);
					path.AddLine(rc.Right, rc.Top + rc.Height / 2,
						rc.Left + rc.Width / 2, rc.Top);
					gc.FillPath(brush, path);
					path.Dispose();
				}
				brush.Dispose();
			}
		}
	}
}

/*
 * Keeps a grid of cell view objects indexed by column, row and depth, together with the selection,
 * zoom, colour table and draw order that apply to them, and paints them with GDI+ onto a Graphics
 * supplied by the caller. Callers size the grid through MatrixSize or InitMatrixArray, fill it
 * with SetCell, and then call DrawGrid, which repaints only cells whose Invalidated flag is set
 * and records each cell's rectangle for HitTest. Most state changes mark cells invalid and post a
 * GridMessage to every registered listener, so listeners learn of size, scroll, zoom, colour and
 * selection changes through messages. Columns and rows are drawn in the order of two draw lists
 * rebuilt by UpdateOrderedLists, and the selection is kept as a list of selection groups that the
 * Selection property flattens. Context menu entries are built from a data tree or copied from
 * another strip, and their clicks are forwarded to the event hub or to the copied item.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Pelmemex.VelnoRia.MatrixUI
{
	/// <summary>
	/// Has no base class, so nothing is painted on its own: drawing happens only when a caller
	/// passes a Graphics to DrawGrid or asks for GetBitmap.
	/// </summary>
	public class MatrixGridCtrl
	{
		/// <summary>
		/// Written only through VisibleArea, whose setter posts SizeChanged even when the value has
		/// not changed.
		/// </summary>
		private Rectangle visibleArea = new Rectangle();
		/// <summary>
		/// Holds IMatrixGridCtrlListener entries in registration order; AdviseListeners walks it by
		/// index and skips null slots.
		/// </summary>
		private ArrayList listeners = new ArrayList();
		/// <summary>
		/// Stored only; setting it through ScrollPosition posts ScrollChanged, but HitTest and the
		/// drawing code do not apply it as an offset.
		/// </summary>
		private Point scrollPosition = new Point(0, 0);

		/// <summary>
		/// The duplicate test compares references, so the same listener object is stored once. A
		/// null listener never matches and is added, but AdviseListeners skips it.
		/// </summary>
		public void AddListener(IMatrixGridCtrlListener listener)
		{
			for (int i = 0; i < listeners.Count; i++)
			{
				IMatrixGridCtrlListener l = (IMatrixGridCtrlListener)listeners[i];
				if (l != null && l == listener)
					return;
			}
			listeners.Add(listener);
		}

		/// <summary>
		/// Posts SizeChanged with no payload and leaves visibleArea as it is.
		/// </summary>
		public void GridResized()
		{
			AdviseListeners(GridMessage.SizeChanged, null);
		}

		/// <summary>
		/// Sends the message to each non-null listener in the order they were added; obj is the
		/// payload, for example the cell for CellSelected or the target point for ScrollToPoint.
		/// </summary>
		private void AdviseListeners(GridMessage msg, object obj)
		{
			for (int i = 0; i < listeners.Count; i++)
			{
				IMatrixGridCtrlListener l = (IMatrixGridCtrlListener)listeners[i];
				if (l != null) l.PostMessage(msg, obj);
			}
		}

		/// <summary>
		/// Shared strip filled by AddEventHubContextItems and AppendToApplicationContextMenu and
		/// emptied only by ClearApplicationContextMenu, so repeated calls without clearing keep
		/// appending.
		/// </summary>
		private ContextMenuStrip contextMenuApplication = new ContextMenuStrip(); 

		public void ClearApplicationContextMenu()
		{
			this.contextMenuApplication.Items.Clear();
		}

		/// <summary>
		/// The root node must carry Data whose upper-case text is "MENU" (so "Menu" passes as
		/// well); each direct child is then turned into a menu entry or a separator.
		/// </summary>
		public void AddEventHubContextItems(Pelmemex.VelnoRia.Common.DataTree menutree)
		{
			if (menutree == null)
				return;

			if (menutree.Data.ToString().ToUpper() != "MENU")
				return;

			foreach (Pelmemex.VelnoRia.Common.DataTree tree in menutree.ChildNodes)
			{
				AddEventHubMenuItem(this.contextMenuApplication, tree);
			}
		}

		/// <summary>
		/// Nodes that are neither a separator nor a "MENU ITEM" are ignored along with all their
		/// children. Children of a valid item are appended to the same flat strip after it, not as
		/// a submenu.
		/// </summary>
		private void AddEventHubMenuItem(ContextMenuStrip target, Pelmemex.VelnoRia.Common.DataTree item)
		{
			if (item == null)
				return;

			// The keyword is compared exactly as spelled here, after upper-casing.
			if (item.Data.ToString().ToUpper() == "SEPERATOR")
			{
				ToolStripSeparator menuSep = new ToolStripSeparator();
				target.Items.Add(menuSep);
				return;
			}

			if (item.Data.ToString().ToUpper() != "MENU ITEM")
				return;

			// Both Event and Text must be non-empty strings, otherwise the node and its children
			// are skipped; Image is optional and a non-Image value becomes null.
			string evt = item.DataTable["Event"] as string;
			if (string.IsNullOrEmpty(evt))
				return;

			string text = item.DataTable["Text"] as string;
			if (string.IsNullOrEmpty(text))
				return;

			Image image = item.DataTable["Image"] as Image;

			ToolStripMenuItem menuItem = new ToolStripMenuItem();
			menuItem.Text = text;
			menuItem.Image = image;
			menuItem.Tag = evt;

			// The event name is kept in Tag so that one shared handler can serve every generated
			// item.
			menuItem.Click += new EventHandler(this.EventHubMenuHandler);

			target.Items.Add(menuItem);

			// Recursion depth follows the depth of the data tree; every descendant lands in target
			// at the same level.
			foreach (Pelmemex.VelnoRia.Common.DataTree tree in item.ChildNodes)
				AddEventHubMenuItem(target, tree);
		}

		/// <summary>
		/// Fires the event name stored in Tag on ModuleManagement.EventHub, with this control as
		/// the sender and no argument; an empty Tag does nothing.
		/// </summary>
		private void EventHubMenuHandler(object sender, EventArgs e)
		{
			string evt = ((ToolStripItem)sender).Tag as string;
			if (!string.IsNullOrEmpty(evt))
			{
				ModuleManagement.EventHub.Fire(this, evt, null);
			}
		}

		/// <summary>
		/// A null or empty strip is ignored, so no stray separator is added for it.
		/// </summary>
		public void AppendToApplicationContextMenu(ContextMenuStrip strip)
		{
			if (strip == null)
				return;

			if (strip.Items.Count == 0)
				return;

			MergeContextMenus(this.contextMenuApplication, strip);
		}

		/// <summary>
		/// Copies only the top level of source: menu items become new items with the same text and
		/// image, separators become new separators, and any other kind of item is skipped. The
		/// source strip itself is not changed.
		/// </summary>
		private void MergeContextMenus(ContextMenuStrip target, ContextMenuStrip source)
		{
			if (source.Items.Count == 0)
				return;

			// A separator divides the new block from entries that are already there; an empty
			// target gets none.
			if (target.Items.Count > 0)
			{
				ToolStripSeparator menuSep = new ToolStripSeparator();
				target.Items.Add(menuSep);
			}

			foreach (ToolStripItem srcMenuItem in source.Items)
			{
				ToolStripMenuItem mItem = srcMenuItem as ToolStripMenuItem;

				if (mItem == null)
				{
					if (srcMenuItem is ToolStripSeparator)
					{
						ToolStripSeparator menuSep = new ToolStripSeparator();
						target.Items.Add(menuSep);
					}
					continue;
				}

				ToolStripMenuItem menuItem = new ToolStripMenuItem();
				menuItem.Text = mItem.Text;
				menuItem.Image = mItem.Image;
				// The copy keeps a reference to the original item so that a click can be passed
				// back to it.
				menuItem.Tag = srcMenuItem;

				menuItem.Click += new EventHandler(this.DefaultClickEventHandler);

				target.Items.Add(menuItem);
			}
		}

		/// <summary>
		/// Replays the click on the original item through PerformClick, so the handlers attached to
		/// the source strip run instead of any logic here.
		/// </summary>
		private void DefaultClickEventHandler(object sender, EventArgs e)
		{
			ToolStripItem tItem = ((ToolStripItem)sender).Tag as ToolStripItem;

			if (tItem != null)
			{
				tItem.PerformClick();
			}
		}


		public Rectangle VisibleArea
		{
			get { return visibleArea; }
			// Unlike GridResized, this also stores the new area before notifying.
			set { visibleArea = value; AdviseListeners(GridMessage.SizeChanged, null); }
		}

		public Point ScrollPosition
		{
			get { return scrollPosition; }
			// Any value is accepted and listeners are told each time, even when the position is
			// unchanged.
			set { scrollPosition = value; AdviseListeners(GridMessage.ScrollChanged, null); }
		}

		/// <summary>
		/// Only requests a scroll: the point is sent as the ScrollToPoint payload and
		/// scrollPosition is left unchanged.
		/// </summary>
		public void MoveToPosition(Point pt)
		{
			AdviseListeners(GridMessage.ScrollToPoint, pt);
		}

		/// <summary>
		/// Every member has an explicit number, so the values stay fixed if members are reordered.
		/// </summary>
		public enum GridMessage
		{
			SelectionShifted = 0,
			HeaderColumnSelected = 1,
			HeaderRowSelected = 2,
			SelectionChanged = 3,
			CellSelected = 4,
			ClearMultiGridSelection = 5,
			CellDeselected = 6,
			ScrollChanged = 7,
			ScrollToPoint = 8,
			SizeChanged = 9,
			ColorMatrixChanged = 10,
			ZoomChanged = 11,
			MatrixChanged = 12,
		}

		/// <summary>
		/// Upper bound for ZoomIn; FitToWidth and the Zoom setter do not clamp to it.
		/// </summary>
		private int maxZoom = 10;
		/// <summary>
		/// Cell size used in text mode, where zoom is not added to the width.
		/// </summary>
		private Size baseCellTextSize = new Size(40, 40);
		/// <summary>
		/// Cell size at zoom 0 without text; CalculateCellSize adds zoom to the width and derives
		/// the height from this aspect ratio.
		/// </summary>
		private Size baseCellSize = new Size(10, 10);
		private Size cellSize = new Size(10, 10);
		
		/// <summary>
		/// Width is the column count and Height the row count of matrixarray, not a size in pixels.
		/// </summary>
		private Size matrixsize = new Size(0, 0);

		/// <summary>
		/// Caller-supplied array indices that become the draw order only while useOrderedRows or
		/// useOrderedCols is set; UpdateOrderedLists copies them.
		/// </summary>
		private List<int> orderedRows = new List<int>();
		private List<int> orderedCols = new List<int>();

		/// <summary>
		/// Length of the third dimension of each cell slot; only the entry at selectedmatrixdepth
		/// is read or written in this class.
		/// </summary>
		private int matrixdepth = 1;

		/// <summary>
		/// Extra pixels added to baseCellSize.Width; ZoomIn and ZoomOut keep it within 0 to
		/// maxZoom.
		/// </summary>
		private int zoom = 0;
		private bool showCellText = false;
		/// <summary>
		/// Maps each MatrixCell passed to SetCell to its view object so that selection calls made
		/// with model cells can find the view; InitMatrixArray replaces it with an empty table.
		/// </summary>
		private Hashtable hashCellLookup = new Hashtable();
		private bool useOrderedRows = false;
		private bool useOrderedCols = false;
		/// <summary>
		/// Keyed by array index; InitMatrixArray fills both tables with one-based labels, so column
		/// 0 is named "1".
		/// </summary>
		private Hashtable columnNames = new Hashtable();
		private Hashtable rowNames = new Hashtable();

		/// <summary>
		/// Set by CalculateCellSize and cleared by DrawGridWithCellText after it refits the fonts,
		/// so the font fitting runs once per size change rather than on every paint.
		/// </summary>
		private bool updateCellTextSize = false;
		/// <summary>
		/// Sample text of three lines, 16 characters each, that the label font must fit inside a
		/// cell in text mode.
		/// </summary>
		private string cellTextFitString = "XXXXXXXXXXXXXXXX\nXXXXXXXXXXXXXXXX\nXXXXXXXXXXXXXXXX";
		
		protected MatrixCellUI hottrack;

		/// <summary>
		/// Index into the third dimension of matrixarray used by every lookup, selection and
		/// drawing loop.
		/// </summary>
		private int selectedmatrixdepth = 0;
		
		/// <summary>
		/// Jagged array indexed [column][row][depth]; slots stay null until SetCell fills them.
		/// </summary>
		private MatrixCellUI[][][] matrixarray;

		private float validDataRangeMin = 0.0F;
		private float validDataRangeMax = 40.0F;

		/// <summary>
		/// Integer key to ColorLookup. GetColorLookup(float) walks it in Hashtable order, which is
		/// not key order, so when ranges overlap the first match found in that order wins.
		/// </summary>
		private Hashtable colorCodes = new Hashtable();

		/// <summary>
		/// Selection groups, each a MatrixCellUISelection; a cell can sit in more than one group,
		/// which is why the Selection property removes duplicates.
		/// </summary>
		private ArrayList selection = new ArrayList();
		/// <summary>
		/// Cells inside the current drag rectangle, drawn with a translucent overlay until
		/// CommitDragSelection turns them into a selection group.
		/// </summary>
		private ArrayList dragselection = new ArrayList();
		/// <summary>
		/// Corner cell where a drag began; DragSelectRange does nothing while it is null.
		/// </summary>
		protected MatrixCellUI selectionanchor = null;

		private Color gridlinescolor = Color.Black;
		private bool drawgridLines = true;

		private Brush backgroundBrush = Brushes.LightGray;

		private Color selectbordercolor = Color.White;
		/// <summary>
		/// Used instead of selectbordercolor for selected cells whose SelectionBorder is greater
		/// than zero.
		/// </summary>
		private Color selectbordercolor2 = Color.FromArgb(255, 0, 0, 255);

		/// <summary>
		/// Checked by DrawCellSelection; GetBitmap turns it off for one draw when asked to hide the
		/// selection.
		/// </summary>
		private bool bDrawSelection = true;

		private ColorLookupTableGenerator tableGenerator = null;

		/// <summary>
		/// Effective draw order: the position in the list is the draw position and the value is the
		/// array index. For example, [2, 0] draws array column 2 first, then column 0, and does not
		/// draw column 1.
		/// </summary>
		private List<int> orderedColumnList = new List<int>();
		private List<int> orderedRowList = new List<int>();

		/// <summary>
		/// Passed by ref to FontFitter, which can change them; the label size falls back to 3 when
		/// the fit fails.
		/// </summary>
		private float cellTextFontSize = 6;
		private float cellTextNumberFontSize = 6;

		/// <summary>
		/// Starts with a 16-colour table spanning values 1 to 40, so cells get colours before any
		/// table is supplied; no listeners exist yet, so nothing is notified.
		/// </summary>
		public MatrixGridCtrl()
		{
			CreateDefaultColorTableFromGenerator();
		}

		public ContextMenuStrip ContextMenuApplication
		{
			get { return this.contextMenuApplication; }
		}

		public MatrixCellUI HotTrackedWell
		{
			get { return hottrack; }
			set { hottrack = value; }
        }
        public void ZoomScale(double dScale)
        {

        }
        // Get/set the zoom level
        public int Zoom
		{
			get { return zoom; }
			// Unlike ZoomIn, ZoomOut and FitToWidth, this setter neither clamps the value, nor
			// marks cells invalid, nor notifies listeners; it only recomputes cellSize.
			set { zoom = value;	CalculateCellSize(); }
		}
		// Get/set the max zoom level
		public int MaxZoom
		{
			get { return maxZoom; }
			// Recomputes the cell size but does not pull a current zoom above the new maximum back
			// down.
			set { maxZoom = value; CalculateCellSize(); }
		}
		// Get/set the base cell size
		public Size BaseCellTextSize
		{
			get { return baseCellTextSize; }
			set { baseCellTextSize = value; CalculateCellSize(); }
		}
		// Get/set the base cell size
		public Size BaseCellSize
		{
			get { return baseCellSize; }
			set { baseCellSize = value; CalculateCellSize(); }
		}

		// The cell rectangle size in use
		public Size CellSize
		{
			get { return cellSize; }
			// Writing here bypasses CalculateCellSize, so the minimum of 1 pixel is not applied
			// and the text fonts are not flagged for refitting.
			set { cellSize = value; }
		}

		// Turns on or off whether or not the text inside a cell is displayed
		public bool ShowCellText
		{
			get { return showCellText; }
			// The cell size is recomputed only on a real change, because text mode and normal mode
			// use different base sizes.
			set { if (value != showCellText) { showCellText = value; CalculateCellSize(); } }
		}

		// geometry of the control
		public Size MatrixSize
		{
			get { return matrixsize; }
			// Reallocates the whole array through InitMatrixArray, so every cell, the selection
			// and the row and column names are discarded even when the size is unchanged.
			set { matrixsize = value; InitMatrixArray(matrixsize.Width, matrixsize.Height); }
		}

		// geometry of the control
		public Size DrawMatrixSize
		{
			// Can differ from MatrixSize when ordered lists leave out some rows or columns, or
			// repeat them.
			get { return new Size(this.orderedColumnList.Count, this.orderedRowList.Count); }
		}

		// generic ordering for the rows + columns
		public bool UseOrderedRows
		{
			get { return this.useOrderedRows; }
			set { this.useOrderedRows = value; UpdateOrderedLists(); }
		}

		public bool UseOrderedCols
		{
			get { return this.useOrderedCols; }
			set { this.useOrderedCols = value; UpdateOrderedLists(); }
		}

		public List<int> OrderedRows
		{
			get { return this.orderedRows; }
			// The list is copied into the draw list at once, so later edits to the same List
			// object take effect only after UpdateOrderedLists runs again.
			set { this.orderedRows = value; UpdateOrderedLists(); }
		}

		public List<int> OrderedCols
		{
			get { return this.orderedCols; }
			set { this.orderedCols = value; UpdateOrderedLists(); }
		}

		/// <summary>
		/// Width comes from the base size (plus zoom outside text mode), and the height follows the
		/// base aspect ratio, rounded down. For example, base 10x6 at zoom 5 gives width 15 and
		/// height floor(15 * 0.6) = 9.
		/// </summary>
		public void CalculateCellSize()
		{
			int cellWidth = 0;
        	int cellHeight = 0;
            int maxZoom2 = Math.Max(this.zoom, this.maxZoom);
			
			// Text mode ignores zoom, so the text cell height works out to the base text height.
			if (showCellText)
			{
                cellWidth = this.baseCellTextSize.Width;
				cellHeight = (int)Math.Floor(cellWidth * ((float)this.baseCellTextSize.Height / (float)this.baseCellTextSize.Width));
			}
			else
			{
                cellWidth = this.baseCellSize.Width + this.zoom;
				cellHeight = (int)Math.Floor(cellWidth * ((float)this.baseCellSize.Height / (float)this.baseCellSize.Width));
			}

			this.CellSize = new Size(cellWidth, cellHeight);

			// Keeps each side at least one pixel, so a zero base size still yields a 1x1 cell.
			this.cellSize.Width = Math.Max(1, this.cellSize.Width);
			this.cellSize.Height = Math.Max(1, this.cellSize.Height);

			// Only flags the text fonts for refitting; the fitting itself needs a Graphics and
			// runs during the next text-mode draw.
			this.updateCellTextSize = true;
		}

		public int FitToHeight(int height)
		{
			// A zero height or an empty matrix leaves the zoom as it is, which also avoids
			// dividing by zero rows.
			if (height == 0)
				return this.Zoom;

			if (this.MatrixSize.Height == 0)
				return this.Zoom;

			// The height is divided by the row count, the cell height is converted to a cell width
			// through the base aspect ratio, and FitToWidth does the rest with the matching total
			// width.
			int suggestedCellHeight = (int)Math.Floor((float)(height - 20) / (float)this.MatrixSize.Height);
			int suggestedCellWidth = (int)Math.Floor(suggestedCellHeight * ((float)this.baseCellSize.Width / (float)this.baseCellSize.Height));

			if (this.showCellText)
				suggestedCellWidth = (int)Math.Floor(suggestedCellHeight * ((float)this.baseCellTextSize.Width / (float)this.baseCellTextSize.Height));

			// Example: height 420 with 40 rows gives a cell height of floor(400 / 40) = 10; with a
			// 10x10 base the width is 10, and 12 columns give FitToWidth(140).
			return this.FitToWidth(suggestedCellWidth * this.MatrixSize.Width + 20);
		}

		/// <summary>
		/// Sets zoom so that all columns fit in the given width, then invalidates every cell and
		/// posts ZoomChanged; it returns the resulting zoom.
		/// </summary>
		public int FitToWidth(int width)
		{
			if (width == 0)
				return this.Zoom;

			if (this.MatrixSize.Width == 0)
				return this.Zoom;

			// Example: width 140 with 12 columns gives floor(120 / 12) = 10, which is a zoom of 0
			// over a base width of 10; width 260 gives 20 and a zoom of 10.
			int suggestedCellWidth = (int)Math.Floor((float)(width - 20) / (float)this.MatrixSize.Width); // Add space for 10 col header plus about 10 more width	
            this.zoom = suggestedCellWidth - this.baseCellSize.Width; // base width is added back in CalculateCellSize
			// In text mode CalculateCellSize ignores zoom, so the value stored here does not
			// change the cell size in that mode.
			if (showCellText)
                this.zoom = suggestedCellWidth - this.baseCellTextSize.Width;

            // Only the lower bound is applied; a width large enough can leave zoom above maxZoom.
            if (this.zoom <= 0)
                this.zoom = 0;

            this.CalculateCellSize();
			this.InvalidateAllCells();

			// Each zoom change sends 1 as the ZoomChanged payload.
			this.AdviseListeners(GridMessage.ZoomChanged, 1);

			return this.Zoom;
		}

		/// <summary>
		/// Raises the zoom by one step up to maxZoom; at the limit it returns without recalculating
		/// or notifying, so listeners hear only of real changes.
		/// </summary>
		public int ZoomIn()
		{
			int startZoom = this.Zoom;

			// Also covers a zoom pushed above maxZoom by FitToWidth or the Zoom setter, which is
			// then left as it is.
			if (this.Zoom >= maxZoom)
				return this.Zoom;

			this.zoom++;
			this.zoom = Math.Min(zoom, maxZoom);

			if (startZoom == this.Zoom)
				return this.Zoom;

			this.CalculateCellSize();
			this.InvalidateAllCells();

			this.AdviseListeners(GridMessage.ZoomChanged, 1);

			return this.Zoom;
		}

		/// <summary>
		/// Mirror of ZoomIn with a floor of 0: it returns early without notifying when the zoom is
		/// already at the floor.
		/// </summary>
		public int ZoomOut()
		{
			int startZoom = this.Zoom;

			if (this.Zoom <= 0)
				return this.Zoom;

			this.zoom--;
			this.zoom = Math.Max(this.zoom, 0);

			if (startZoom == this.Zoom)
				return this.Zoom;

			this.CalculateCellSize();
			this.InvalidateAllCells();

			this.AdviseListeners(GridMessage.ZoomChanged, 1);
			
			return this.Zoom;
		}

		public Hashtable ColumnNames
		{
			get { return columnNames; }
			// Replaces the whole table and posts MatrixChanged; InitMatrixArray later overwrites
			// it with default numbering.
			set { columnNames = value; this.AdviseListeners(GridMessage.MatrixChanged, null); }
		}

		public Hashtable RowNames
		{
			get { return rowNames; }
			set { rowNames = value; this.AdviseListeners(GridMessage.MatrixChanged, null); }
		}

		/// <summary>
		/// An empty string falls back to twelve X characters and a null string throws. The new text
		/// is used at the next font refit and does not trigger one itself.
		/// </summary>
		public void SetCellTextFitString(string str)
		{
			if (str.Length == 0)
				cellTextFitString = "XXXXXXXXXXXX";
			else
				cellTextFitString = str;
		}

		/// <summary>
		/// Out-of-range indices, or an array that was never allocated, end up in the catch and
		/// return null instead of throwing.
		/// </summary>
		public MatrixCellUI GetCell(int col, int row)
		{
			try
			{
				return this.matrixarray[col][row][this.selectedmatrixdepth];
			}
			catch
			{
			}
			return null;
		}

		public float ValidDataRangeMin
		{
			get { return validDataRangeMin; }
			set { validDataRangeMin = value; }
		}
		public float ValidDataRangeMax
		{
			get { return validDataRangeMax; }
			set { validDataRangeMax = value; }
		}

		/// <summary>
		/// Reads only the selected depth; with no filled cells the result stays float.MinValue, so
		/// callers must treat that value as meaning there is no data.
		/// </summary>
		public float GetMaximumCellValue()
		{
			float fMax = float.MinValue;

			for (int x = 0; x < this.MatrixSize.Width; x++)
			{
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cell = matrixarray[x][y][this.selectedmatrixdepth];

					if (cell != null && cell.Cell != null && cell.Cell.Value > fMax)
						fMax = cell.Cell.Value;
				}
			}

			return fMax;
        }
        /// <summary>
        /// Values come out column by column in array order (all rows of column 0, then column 1,
        /// and so on), not in draw order, as boxed floats.
        /// </summary>
        public ArrayList GetValueArray()
        {
            ArrayList list=new ArrayList();
            for (int x = 0; x < this.MatrixSize.Width; x++)
            {
                for (int y = 0; y < this.MatrixSize.Height; y++)
                {
                    MatrixCellUI cell = matrixarray[x][y][this.selectedmatrixdepth];

                    if (cell != null && cell.Cell != null )
                        list.Add(cell.Cell.Value);
                }
            }
            return list;
        }
		/// <summary>
		/// Counterpart of GetMaximumCellValue; returns float.MaxValue when no cell has a value.
		/// </summary>
		public float GetMinimumCellValue()
		{
			float fMin = float.MaxValue;

			for (int x = 0; x < this.MatrixSize.Width; x++)
			{
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cell = matrixarray[x][y][this.selectedmatrixdepth];

					if (cell != null && cell.Cell != null && cell.Cell.Value < fMin)
						fMin = cell.Cell.Value;
				}
			}

			return fMin;
		}

		/// <summary>
		/// Rebuilds the grid empty: the selection, the cell lookup and the names are reset, each
		/// slot gets a fresh depth array, and the draw lists are rebuilt before listeners hear
		/// MatrixChanged.
		/// </summary>
		public void InitMatrixArray(int columns, int rows)
		{
			// The selection is cleared while the old cell objects still exist, so they are marked
			// unselected and CellDeselected is posted for them.
			this.ClearSelection();

			this.hashCellLookup = new Hashtable();
			this.columnNames = new Hashtable();
			this.rowNames = new Hashtable();

			this.matrixsize.Width = columns;
			this.matrixsize.Height = rows;
			matrixarray = null;
			// Only the jagged structure is created; every innermost entry is null until SetCell
			// fills it.
			matrixarray = new MatrixCellUI[this.matrixsize.Width][][];
			
			for (int x = 0; x < this.matrixsize.Width; x++)
			{
				// Writes the fields directly rather than the properties, so no extra MatrixChanged
				// is posted for the names. Example: 3 columns give names "1", "2" and "3" under
				// keys 0 to 2.
				this.columnNames[x] = (x + 1).ToString();

				matrixarray[x] = new MatrixCellUI[this.matrixsize.Height][];

				for (int y = 0; y < this.matrixsize.Height; y++)
				{
					matrixarray[x][y] = new MatrixCellUI[this.matrixdepth];
					this.rowNames[y] = (y + 1).ToString();
				}
			}

			// Ordered lists chosen earlier are kept if their flags are still set, so they must
			// still be valid indices for the new size.
			UpdateOrderedLists();
			this.AdviseListeners(GridMessage.MatrixChanged, null);
		}

		/// <summary>
		/// A value with no matching lookup, or any exception during the lookup, leaves the cell
		/// white.
		/// </summary>
		public void UpdateCellColor(MatrixCellUI cellUI)
		{
			try
			{
				ColorLookup lookup = this.GetColorLookup(cellUI.Cell.Value);

				if (lookup != null)
				{
					cellUI.CellColor = lookup.color;
				}
				else
				{
					cellUI.CellColor = Color.White;
				}
			}
			catch
			{
				cellUI.CellColor = Color.White;
			}
		}

		/// <summary>
		/// Only sets the flag; nothing is painted until the next DrawGrid, which repaints flagged
		/// cells and clears the flag.
		/// </summary>
		public void InvalidateCell(MatrixCellUI cellUI)
		{
			cellUI.Invalidated = true;
		}

		/// <summary>
		/// Wraps a model cell in a new view object, gives it draw positions and a colour, and
		/// stores it in the array and in hashCellLookup. A call before the array exists is silently
		/// ignored.
		/// </summary>
		public void SetCell(int col, int row, MatrixCell cell)
		{
			// Bounds are checked only after this, so an unallocated grid never throws here.
			if (matrixarray == null)
				return;

			// Negative or too large indices throw ArgumentException rather than being clipped.
			if (col < 0)
				throw new System.ArgumentException("column < 0");
			if (col >= this.matrixsize.Width)
				throw new System.ArgumentException("column > Width");
			if (row < 0)
				throw new System.ArgumentException("row < 0");
			if (row >= this.matrixsize.Height)
				throw new System.ArgumentException("row > Height");

			try
			{
				// A new view object is made on each call, so state held on an earlier view object
				// for the same slot does not carry over.
				MatrixCellUI cellUI = new MatrixCellUI(col, row);
				cellUI.Cell = cell; 
				cell.Location = new Point(col, row);
				// Draw positions are -1 when the column or row is not in the current draw lists.
				cellUI.DrawColumn = this.GetDrawColumnIndex(col);
				cellUI.DrawRow = this.GetDrawRowIndex(row);
				this.InvalidateCell(cellUI);

				try
				{
					// The shape is copied only when the colour lookup succeeds; if the lookup
					// throws, the cell still gets white but keeps its default shape.
					ColorLookup lookup = this.GetColorLookup(cell.Value);

					if (lookup != null)
					{
						cellUI.CellColor = lookup.color;
						cellUI.Shape = cell.Shape;
					}
					else
					{
						cellUI.CellColor = Color.White;
						cellUI.Shape = cell.Shape;
					}
				}
				catch
				{
					cellUI.CellColor = Color.White;
				}

				// Stored at the selected depth only, and keyed by the model cell, so later
				// selection by model cell finds this view object.
				this.matrixarray[col][row][this.selectedmatrixdepth] = cellUI;
				this.hashCellLookup[cell] = cellUI;
			}
			catch (System.Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Recolours every filled cell at the selected depth from the current table, with white for
		/// values no lookup covers. Cells are not marked invalid here, so a caller must invalidate
		/// them to see the change.
		/// </summary>
		private void UpdateCellColors()
		{
			if (matrixarray == null)
				return;

			for (int x = 0; x < this.MatrixSize.Width; x++)
			{
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cell = matrixarray[x][y][this.selectedmatrixdepth];

					if (cell != null && cell.Cell != null)
					{
						ColorLookup lookup = GetColorLookup(cell.Cell.Value);

						if (lookup != null)
						{
							cell.CellColor = lookup.color;
						}
						else
						{
							cell.CellColor = Color.White;
						}
					}
				}
			}
		}

		public Hashtable ColorCodes
		{
			get { return this.colorCodes; }
		}

		public ColorLookupTableGenerator TableGenerator
		{
			get { return this.tableGenerator; }
		}

		/// <summary>
		/// Returns false when no generator exists; otherwise the result of SaveToFile.
		/// </summary>
		public bool SaveColorTableGenerator(string strFileName)
		{
			if (this.tableGenerator == null)
				return false;

			return this.tableGenerator.SaveToFile(strFileName);
		   
		}

		/// <summary>
		/// Clears the colour table and stored generator first, then lets the supplied generator
		/// build lookups against this control before keeping it. Existing cells are not recoloured
		/// here; RefreshCellColors does that.
		/// </summary>
		public void SetColorTableFromGenerator(ColorLookupTableGenerator table)
		{
			this.ResetColorTable();

			// Runs after the reset so that the new lookups are not mixed with entries from the
			// previous table.
			table.GenerateColorLookups(this);

			this.tableGenerator = table;

			this.AdviseListeners(GridMessage.ColorMatrixChanged, null);
		}

		/// <summary>
		/// Builds a 16-colour generator for values 1 to 40 and applies it without notifying
		/// listeners.
		/// </summary>
		public void CreateDefaultColorTableFromGenerator()
		{
			this.tableGenerator = new ColorLookupTableGenerator();

			this.tableGenerator.MinValue = 1F;
			this.tableGenerator.MaxValue = 40F;
			this.tableGenerator.NumberOfColors = 16;

			this.tableGenerator.GenerateColorLookups(this);
		}
		
		/// <summary>
		/// An existing entry under the same key is replaced.
		/// </summary>
		public void SetColorLookup(int key, ColorLookup value)
		{
			if (colorCodes == null)
				this.colorCodes = new Hashtable();

			this.colorCodes[key] = value;
		}

		/// <summary>
		/// Reports the discrete flag of the first non-null lookup in Hashtable enumeration order,
		/// so a table that mixes discrete and range lookups can give either answer.
		/// </summary>
		public bool IsColorLookupDiscrete()
		{
			if (this.colorCodes == null)
				return false;

			if (this.colorCodes.Values.Count < 1)
				return false;

			// Returns on the first non-null lookup; the remaining entries are not examined.
			foreach (ColorLookup lookup in this.colorCodes.Values)
			{
				if (lookup != null)
					return lookup.discrete;
			}

			return false;
		}

		/// <summary>
		/// Looks up by key, not by value range. A missing key gives null from the Hashtable
		/// indexer, and an entry that is not a ColorLookup fails the cast and also gives null.
		/// </summary>
		public ColorLookup GetColorLookup(int key)
		{
			try
			{
				return (ColorLookup)this.colorCodes[key];
			}
			catch
			{
				return null;
			}
		}

		public void RefreshCellColors()
		{
			this.UpdateCellColors();
			this.AdviseListeners(GridMessage.ColorMatrixChanged, null);
		}
		
		public void ResetColorTable()
		{
			this.colorCodes = new Hashtable();
			this.tableGenerator = new ColorLookupTableGenerator();
		}

		/// <summary>
		/// Uses a starting hue of 0 and a range of 1, so the colours spread around the whole hue
		/// circle.
		/// </summary>
		public void GenerateColorTable(int nColorCount)
		{
			this.GenerateColorTable(nColorCount, 0f, 1f);
		}

		public void GenerateColorTable(int nColorCount, float startinghue)
		{
			this.GenerateColorTable(nColorCount, startinghue, 1f);
		}

		/// <summary>
		/// Maps a cell value to a lookup: discrete entries match on the value truncated to an
		/// integer, and range entries match on the half-open range from minimum to maximum.
		/// </summary>
		public ColorLookup GetColorLookup(float value)
		{
			foreach (DictionaryEntry entry in this.ColorCodes)
			{
				if (entry.Value != null)
				{
					ColorLookup lookup = (ColorLookup)entry.Value;

					if (lookup != null)
					{
						if (lookup.discrete)
						{
							// The cast truncates toward zero, so 3.7 matches discreteValue 3 and
							// -0.5 matches 0.
							if ((int)value == lookup.discreteValue)
								return lookup;
						}
						else
						{
							// The maximum is excluded: with the ranges made by GenerateColorTable,
							// 2.5 matches entry 2, while a value equal to the top maximum matches
							// nothing and the cell is drawn white. NaN matches no range.
							if (value >= lookup.minimum && value < lookup.maximum)
								return lookup;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Builds nColorCount range lookups, entry i covering values from i up to i + 1, with hues
		/// stepped evenly across range starting at startinghue, then recolours the cells and
		/// notifies listeners.
		/// </summary>
		public void GenerateColorTable(int nColorCount, float startinghue, float range)
		{
			this.colorCodes = new Hashtable();

			// A count of zero leaves the table empty and returns before recolouring, so cells keep
			// their old colours. A negative count passes this test, the loop then makes no
			// entries, and every cell turns white.
			if (nColorCount == 0)
				return;

			// A starting hue outside 0 up to 1 resets to 0; a range at or above 1, or below 0,
			// becomes 1, while a range of 0 gives every entry the same hue.
			if (startinghue >= 1f)
				startinghue = 0f;

			if (startinghue < 0f)
				startinghue = 0f;

			if (range >= 1f)
				range = 1f;

			if (range < 0f)
				range = 1f;

			// Example: 4 colours over a range of 1 give a step of 0.25; starting at 0.5 the hues
			// are 0.5, 0.75, then 0 after the wrap, then 0.25.
			float delta = range / nColorCount;

			float currentHue = startinghue;

			for (int i = 0; i < nColorCount; i++)
			{
				AdobeColors.AdobeColors.HSL hsl = new AdobeColors.AdobeColors.HSL();
				hsl.H = currentHue;
				hsl.L = 1.0;
				hsl.S = 1.0;

				ColorLookup lookup = new ColorLookup();
				lookup.minimum = i;
				lookup.maximum = i + 1;
				lookup.color = AdobeColors.AdobeColors.HSL_to_RGB(hsl);
				lookup.label = i.ToString();


				// Keys are the integers 0 to nColorCount - 1, matching the value ranges, so
				// GetColorLookup(int) can also find them by key.
				this.colorCodes[i] = lookup;

				currentHue+=delta;
				// The hue resets to 0 instead of wrapping by subtraction, so a step that lands
				// past 1 loses the overshoot.
				if (currentHue >= 1.0f)
					currentHue = 0f;
			}

			// Recolours only after the whole table is built, so no cell is coloured against a
			// partly filled table.
			this.UpdateCellColors();
			this.AdviseListeners(GridMessage.ColorMatrixChanged, null);
		}

		/// <summary>
		/// Builds a new flat list on each read, in group order and then cell order within each
		/// group; a cell found in several groups appears once.
		/// </summary>
		public ArrayList Selection
		{
			get
			{
				ArrayList list = new ArrayList();
				for (int i = 0; i < this.selection.Count; i++)
				{
					MatrixCellUISelection sel = ((MatrixCellUISelection)this.selection[i]);

					if (sel != null)
					{
						for (int j = 0; j < sel.Cells.Count; j++)
						{
							MatrixCellUI cell = ((MatrixCellUI)sel.Cells[j]);
							// Contains is a linear scan, so the cost grows with the square of the
							// selected cell count.
							if (cell != null && !list.Contains(cell))
								list.Add(cell);
						}
					}
				}
				return list; 
			}
		}

		// Arrow key has been pressed.  Shift selected cells as appropraite if possible.
		public MatrixCellUI ShiftSelection(Keys keyDown, bool append)
		{
			// Moves every selected cell one draw position in the arrow direction, optionally
			// keeping the originals, and returns the last target cell, or null if nothing moved.
			MatrixCellUI cell = null;
			Point ptIndent = new Point();

			// The offset is subtracted from the draw position, so Left gives (1, 0) and moves to
			// the column before, and Right moves to the next one. Example: Right from draw
			// position (3, 5) selects (4, 5). Other keys leave the offset at zero and reselect the
			// same cells.
			if (keyDown == Keys.Left)
				ptIndent = new Point(1, 0);
			else if (keyDown == Keys.Right)
				ptIndent = new Point(-1, 0);
			else if (keyDown == Keys.Down)
				ptIndent = new Point(0, -1);
			else if (keyDown == Keys.Up)
				ptIndent = new Point(0, 1);

			MatrixCellUISelection selNew = new MatrixCellUISelection();

			// Get list of offset cells
			for (int i = 0; i < this.selection.Count; i++)
			{
				MatrixCellUISelection sel = ((MatrixCellUISelection)this.selection[i]);

				if (sel != null)
				{
					foreach (MatrixCellUI curCell in sel.Cells)
					{
						// Uses draw positions so that movement follows the visible order, not the
						// array order.
						MatrixCellUI selCell = GetCellByDraw(curCell.DrawColumn - ptIndent.X, curCell.DrawRow - ptIndent.Y);

						// If any target lies outside the draw lists, the call returns null before
						// the selection is touched, so a block selection stops at the edge as a
						// whole.
						if (selCell == null)
							return null;

						cell = selCell;

						selNew.AddCell(selCell);
						// With append the original cell is kept, so the selection grows in the
						// direction of the key instead of moving.
						if (append)
							selNew.AddCell(curCell);
					}
				}
			}

			if (selNew.Cells.Count == 0)
				return null;

			// Old cells are flagged for repaint before the selection is dropped, so their
			// highlight is erased on the next draw.
			this.InvalidateSelection();
			this.ClearSelection();
			this.selection.Add(selNew);

			foreach (MatrixCellUI curCell in selNew.Cells)
			{
				curCell.Selected = true;
				this.InvalidateCell(curCell);
			}

			this.AdviseListeners(GridMessage.SelectionChanged, null);
			this.AdviseListeners(GridMessage.SelectionShifted, null);
		
			// SelectionChanged is posted before SelectionShifted; the returned cell is the last
			// one processed, in group and cell order.
			return cell;
		}

		/// <summary>
		/// One LayoutRect per non-null selection group, in group order.
		/// </summary>
		private List<Rectangle> GetSelectionRects()
		{
			List<Rectangle> rects = new List<Rectangle>();

			for (int i = 0; i < this.selection.Count; i++)
			{
				MatrixCellUISelection sel = ((MatrixCellUISelection)this.selection[i]);

				if (sel != null)
				{
					rects.Add(sel.LayoutRect);
				}
			}

			return rects;
        }
		/// <summary>
		/// Gets the currently selected well.
		/// </summary>
		/// <returns></returns>
		public MatrixCellUI GetCurrentSelection()
		{
			// Takes the first cell of the most recently added group, which is not necessarily the
			// last cell that was clicked.
			MatrixCellUI cell = null;

			if (this.selection.Count == 0)
				return cell;

			MatrixCellUISelection sel = ((MatrixCellUISelection)this.selection[this.selection.Count - 1]);

			if (sel == null)
				return cell;

			if (sel.Cells.Count == 0)
				return cell;

			cell = (MatrixCellUI)sel.Cells[0];

			return cell;
		}

		public MatrixCellUI SelectionAnchor
		{
			get { return this.selectionanchor; }
			// Old drag cells are flagged for repaint before the list is emptied, so their overlay
			// is removed on the next draw.
			set { this.selectionanchor = value; this.InvalidateDragSelection(); this.dragselection.Clear(); }
		}

		public ArrayList DragSelection
		{
			get { return this.dragselection; }
		}

		/// <summary>
		/// Collects, in array order, the filled cells whose chosen tag field is the very object
		/// given; a null tag returns an empty list.
		/// </summary>
		public ArrayList GetCellsByTag(object Tag, MatrixCell.TagNumber tagnumber)
		{
			ArrayList list = new ArrayList();

			if (Tag == null)
				return list; 

			for (int x = 0; x < this.MatrixSize.Width; x++)
			{
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cell = matrixarray[x][y][this.selectedmatrixdepth];

					if (cell != null && cell.Cell != null)
					{
						switch (tagnumber)
						{
							case MatrixCell.TagNumber.Tag1:

								// The != here has an object operand, so it compares references: an
								// equal but separate object, or a separately boxed value, does not
								// match.
								if (cell.Cell.Tag != Tag)
									continue;

								list.Add(cell);

								break;

							case MatrixCell.TagNumber.Tag2:

								if (cell.Cell.Tag2 != Tag)
									continue;

								list.Add(cell);

								break;

							case MatrixCell.TagNumber.Tag3:

								if (cell.Cell.Tag3 != Tag)
									continue;

								list.Add(cell);

								break;

							default:
								continue;	// means it wasnt one of the 3 supported MatrixCell.Tags (e.g. tagnumber was an invalid value) - just quit and move on, don't cause an error
						}
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Removes the cell from every group that holds it, then drops groups left empty; returns
		/// true if any group held the cell.
		/// </summary>
		public bool DeselectCell(MatrixCellUI cell)
		{
			bool success = false;

			for (int i = 0; i < this.selection.Count; i++)
			{
				MatrixCellUISelection sel = ((MatrixCellUISelection)this.selection[i]);

				if (sel != null)
				{
					if (sel.RemoveCell(cell))
						success = true;
				}
			}

			this.PurgeSelectionList();
			
			return success;
       }

		/// <summary>
		/// Removes empty groups, restarting the scan after each removal because removing shifts the
		/// later indices during the indexed loop.
		/// </summary>
		private void PurgeSelectionList()
		{
			bool completed = false;

			while (!completed)
			{
				completed = true;

				for (int i = 0; i < this.selection.Count; i++)
				{
					MatrixCellUISelection sel = ((MatrixCellUISelection)this.selection[i]);

					if (sel != null)
					{
						if (sel.Cells.Count == 0)
						{
							this.selection.Remove(sel);
							completed = false;
							// Leaves the for loop so that the while loop starts over on the
							// shortened list.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes model cells, maps them through hashCellLookup, and adds the ones found as one new
		/// group. Unknown cells are skipped, and no cell is invalidated and no listener is
		/// notified.
		/// </summary>
		public void SelectCells(ArrayList cells)
		{
			MatrixCellUISelection sel = new MatrixCellUISelection();
			
			for (int i = 0; i < cells.Count; i++)
			{
				MatrixCell cell = (MatrixCell)cells[i];

				if (cell != null)
				{
					MatrixCellUI cellUI = (MatrixCellUI)this.hashCellLookup[cell];

					if (cellUI != null)
						sel.AddCell(cellUI);
				}
			}

			if (sel.Cells.Count > 0)
				this.selection.Add(sel);
		}
	

		/// <summary>
		/// Returns true both when the cell is added and when it was already selected; no message is
		/// posted.
		/// </summary>
		public bool SelectCell(MatrixCell cell)
		{
			if (cell == null)
				return false;

			MatrixCellUI cellUI = this.hashCellLookup[cell] as MatrixCellUI;
			if (cellUI == null)
				return false;

			this.InvalidateCell(cellUI);

			// Checks the flattened selection, so a cell already in any group is not added again.
			if (!this.Selection.Contains(cellUI))
			{
				MatrixCellUISelection sel = new MatrixCellUISelection(cellUI);
				this.selection.Add(sel);
			}

			return true;
		}


		/// <summary>
		/// Adds each matching cell as its own group, on top of the existing selection; n matches
		/// post CellSelected and SelectionChanged n times each.
		/// </summary>
		public int SelectCellsByTag(object Tag, MatrixCell.TagNumber tagnumber)
		{
			ArrayList list = GetCellsByTag(Tag, tagnumber);

			if (list == null)
				return 0;
						
			for (int i = 0; i < list.Count; i++)
			{
				MatrixCellUI cell = (MatrixCellUI)list[i];

				if (cell != null)
				{
					this.InvalidateCell(cell);

					MatrixCellUISelection sel = new MatrixCellUISelection(cell);
					this.selection.Add(sel);

					// These messages are posted inside the loop, once per cell, rather than once
					// at the end.
					this.AdviseListeners(GridMessage.CellSelected, cell);
					this.AdviseListeners(GridMessage.SelectionChanged, null);
				}
			}

			return list.Count;
		}

		/// <summary>
		/// Without ctrl the selection is replaced by this cell; with ctrl a selected cell is
		/// removed and an unselected one is added. CellSelected is posted either way.
		/// </summary>
		public void Select(MatrixCellUI cell, bool ctrldown)
		{
			if (cell == null)
				return;

			// ClearMultiGridSelection carries this control as its payload and goes out before this
			// grid's own CellDeselected messages.
			if (!ctrldown)
				this.AdviseListeners(GridMessage.ClearMultiGridSelection, this);

			if (!ctrldown)
				this.ClearSelection();

			this.InvalidateCell(cell);

			if (!this.Selection.Contains(cell))
			{
				MatrixCellUISelection sel = new MatrixCellUISelection(cell);
				this.selection.Add(sel);
			}
			else
			{
				// Reached only with ctrl held, because without ctrl the selection was just cleared
				// and the cell cannot already be in it.
				if (ctrldown)
					this.DeselectCell(cell);
			}

			this.AdviseListeners(GridMessage.CellSelected, cell);
			this.AdviseListeners(GridMessage.SelectionChanged, null);
		}

		/// <summary>
		/// Scans the array at the selected depth instead of hashCellLookup, so it reports only
		/// cells stored in a slot right now.
		/// </summary>
		public bool ContainsCell(MatrixCell cell)
		{
			if (cell == null)
				return false;

			for (int x = 0; x < this.MatrixSize.Width; x++)
			{
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cellUI = matrixarray[x][y][this.selectedmatrixdepth];
					if (cellUI != null && cellUI.Cell == cell)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Hash lookup by model cell; null or unknown cells give null.
		/// </summary>
		public MatrixCellUI GetCellUI(MatrixCell cell)
		{
			if (cell == null)
				return null;

			return this.hashCellLookup[cell] as MatrixCellUI;
		}

		/// <summary>
		/// Selects the given array rows across every drawn column as one group; columns missing
		/// from the draw list are left out.
		/// </summary>
		public bool SelectRows(List<int> rows, bool ctrldown)
		{
			// Clearing and the message happen before the array check, so a call on an unallocated
			// grid still drops the selection and then returns false.
			if (!ctrldown)
				ClearSelection();

			if (!ctrldown)
				this.AdviseListeners(GridMessage.ClearMultiGridSelection, this);

			if (matrixarray == null)
				return false;

			try 
			{
				MatrixCellUISelection sel = new MatrixCellUISelection();

				List<int> columns = this.DrawColumnList;

				// Cells are added column by column; an out-of-range row throws, and the catch
				// returns false after CellSelected has already gone out for the cells before it,
				// with none of them kept.
				foreach (int col in columns)
				{
					foreach (int row in rows)
					{
						MatrixCellUI cellUI = this.matrixarray[col][row][this.selectedmatrixdepth];

						if (cellUI != null)
						{
							sel.AddCell(cellUI);
							this.AdviseListeners(GridMessage.CellSelected, cellUI);
						}
					}
				}

				if (sel.Cells.Count > 0)
					this.selection.Add(sel);

				this.AdviseListeners(GridMessage.SelectionChanged, null);
				this.AdviseListeners(GridMessage.HeaderRowSelected, null);
			}
			catch
			{
				// Any exception inside the block, such as a row index out of range, ends up here.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Selects one array row across the drawn columns. With ctrl held, a row whose drawn cells
		/// are all selected already is deselected instead.
		/// </summary>
		public bool SelectRow(int row, bool ctrldown)
		{
			if (!ctrldown)
				ClearSelection();

			if (!ctrldown)
				this.AdviseListeners(GridMessage.ClearMultiGridSelection, this);

			if (matrixarray == null)
				return false;

			try 
			{
				MatrixCellUISelection sel = new MatrixCellUISelection();

				// Create a list of weird overhead so we can check to ensure
				// neither duplicates nor destroys the existing selection. 
				// Ex: User ctrl-selects a row that is already selected should uncheck it
				// Ex: User adds to a row outside of the selection, looking for a row that was not in the selection (uncheck and inverse selection)
				List<MatrixCellUI> removeList = new List<MatrixCellUI>();

				List<int> columns = this.DrawColumnList;

				foreach (int col in columns)
				{
					MatrixCellUI cellUI = this.matrixarray[col][row][this.selectedmatrixdepth];

					if (cellUI != null)
					{
						sel.AddCell(cellUI);
						this.AdviseListeners(GridMessage.CellSelected, cellUI);
						if (ctrldown && this.Selection.Contains(cellUI))
							removeList.Add(cellUI);
					}
				}

				// Example: with 5 drawn columns all selected, the row is deselected; with 4 of 5
				// selected, the whole row is added as a new group and the 4 then sit in two
				// groups. An empty slot in the row stops the count from reaching the column count,
				// so such a row is never toggled off.
				if (removeList.Count == columns.Count)
				{
					// User pressed ctrl and all the cells were already selected - assume deselect requested
					foreach (MatrixCellUI cellui in removeList)
						this.DeselectCell(cellui);
				}
				else
				{ 
					if (sel.Cells.Count > 0)
						this.selection.Add(sel);
				}

				this.AdviseListeners(GridMessage.SelectionChanged, null);
				this.AdviseListeners(GridMessage.HeaderRowSelected, null);
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Selects every drawn cell as one group; failures are swallowed, and the message used is
		/// HeaderColumnSelected.
		/// </summary>
		public void SelectAll()
		{
			ClearSelection();

			this.AdviseListeners(GridMessage.ClearMultiGridSelection, this);

			try 
			{
				MatrixCellUISelection sel = new MatrixCellUISelection();

				List<int> columns = this.DrawColumnList;
				List<int> rows = this.DrawRowList;
					
				foreach (int col in columns)
				{
					foreach (int row in rows)
					{
						MatrixCellUI cellUI = this.matrixarray[col][row][this.selectedmatrixdepth];

						if (cellUI != null)
						{
							sel.AddCell(cellUI);
							this.AdviseListeners(GridMessage.CellSelected, cellUI);
						}
					}
				}

				if (sel.Cells.Count > 0)
					this.selection.Add(sel);

				this.AdviseListeners(GridMessage.SelectionChanged, null);
				this.AdviseListeners(GridMessage.HeaderColumnSelected, null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same as SelectRows with the roles swapped: the given array columns are selected across
		/// all drawn rows, row by row.
		/// </summary>
		public bool SelectColumns(List<int> columns, bool ctrldown)
		{
			if (!ctrldown)
				ClearSelection();

			if (!ctrldown)
				this.AdviseListeners(GridMessage.ClearMultiGridSelection, this);

			if (matrixarray == null)
				return false;

			try 
			{
				MatrixCellUISelection sel = new MatrixCellUISelection();

				List<int> rows = this.DrawRowList;
				
				foreach (int row in rows)
				{
					foreach (int col in columns)
					{
						MatrixCellUI cellUI = this.matrixarray[col][row][this.selectedmatrixdepth];

						if (cellUI != null)
						{
							sel.AddCell(cellUI);
							this.AdviseListeners(GridMessage.CellSelected, cellUI);
						}
					}
				}

				if (sel.Cells.Count > 0)
					this.selection.Add(sel);

				this.AdviseListeners(GridMessage.SelectionChanged, null);
				this.AdviseListeners(GridMessage.HeaderColumnSelected, null);
			}
			catch
			{
				return false;
			}

			return true;
		}
	
		/// <summary>
		/// Column counterpart of SelectRow, including the ctrl toggle that deselects a fully
		/// selected column.
		/// </summary>
		public bool SelectColumn(int column, bool ctrldown)
		{
			if (!ctrldown)
				ClearSelection();

			if (!ctrldown)
				this.AdviseListeners(GridMessage.ClearMultiGridSelection, this);

			if (matrixarray == null)
				return false;

			try 
			{
				MatrixCellUISelection sel = new MatrixCellUISelection();
			
				List<int> rows = this.DrawRowList;

				List<MatrixCellUI> removeList = new List<MatrixCellUI>();

				foreach (int row in rows)
				{
					MatrixCellUI cellUI = this.matrixarray[column][row][this.selectedmatrixdepth];

					if (cellUI != null)
					{
						sel.AddCell(cellUI);
						this.AdviseListeners(GridMessage.CellSelected, cellUI);
						if (ctrldown && this.Selection.Contains(cellUI))
							removeList.Add(cellUI);
					}
				}

				// As in SelectRow, the toggle needs every drawn row of the column to be filled and
				// already selected.
				if (removeList.Count == rows.Count)
				{
					// User pressed ctrl and all the cells were already selected - assume deselect requested
					foreach (MatrixCellUI cellui in removeList)
						this.DeselectCell(cellui);
				}
				else
				{
					if (sel.Cells.Count > 0)
						this.selection.Add(sel);
				}

				this.AdviseListeners(GridMessage.SelectionChanged, null);
				this.AdviseListeners(GridMessage.HeaderColumnSelected, null);
			}
			catch
			{
				return false;
			}

			return true;
        }
        /// <summary>
        /// Returns the array column indices that lie between two columns in draw order, both ends
        /// included, whichever end comes first.
        /// </summary>
        public List<int> GetColumnRange(int startColumn, int endColumn)
        {
            List<int> range = new List<int>();

            // Example: draw list [4, 2, 0, 1, 3] with columns 0 and 4 gives positions 2 and 0;
            // after the swap positions 0 to 2 give [4, 2, 0].
            int start = this.GetDrawColumnIndex(startColumn);
            int end = this.GetDrawColumnIndex(endColumn);
            if (start > end)
            {
                int temp = start;
                start = end;
                end = temp;
            }

            // If either column is not drawn its position is -1, which no index matches, so the
            // result is empty.
            bool include = false;
            for (int i = 0; i < this.DrawColumnList.Count; i++)
            {
                if (start == i) include = true;

                if (include)
                    range.Add(this.DrawColumnList[i]);

                if (end == i) include = false;
            }

            return range;
        }

        /// <summary>
        /// Row version of GetColumnRange; the same rules apply, including an empty result when
        /// either row is not drawn.
        /// </summary>
        public List<int> GetRowRange(int startRow, int endRow)
        {
            List<int> range = new List<int>();

            int start = this.GetDrawRowIndex(startRow);
            int end = this.GetDrawRowIndex(endRow);
            if (start > end)
            {
                int temp = start;
                start = end;
                end = temp;
            }

            bool include = false;
            for (int i = 0; i < this.DrawRowList.Count; i++)
            {
                if (start == i) include = true;
                
                if (include)
					range.Add(this.DrawRowList[i]);

				if (end == i) include = false;
			}

			return range;
		}

		/// <summary>
		/// Clears the selection and, when asked, posts a single SelectionChanged afterwards.
		/// </summary>
		public void ClearSelection(bool bAdvise)
		{
			ClearSelection();

			if (bAdvise)
				this.AdviseListeners(GridMessage.SelectionChanged, null);
		}

		/// <summary>
		/// Drops every group after marking its cells unselected and posting CellDeselected for
		/// each; a cell held by two groups is reported twice. The drag selection is left alone.
		/// </summary>
		public void ClearSelection()
		{
			// Cells are flagged before their state changes, so the next draw repaints them without
			// a highlight.
			InvalidateSelection();

			for (int i = 0; i < this.selection.Count; i++)
			{
				MatrixCellUISelection sel = ((MatrixCellUISelection)this.selection[i]);

				if (sel != null)
				{
					for (int j = 0; j < sel.Cells.Count; j++)
					{
						MatrixCellUI cell = ((MatrixCellUI)sel.Cells[j]);

						if (cell != null)
						{
							cell.Selected = false;
							// Posted while the groups are still in place, so a listener reading
							// Selection at this point still sees them.
							this.AdviseListeners(GridMessage.CellDeselected, cell);
						}
					}
				}
			}

			this.selection.Clear();
		}

		private void InvalidateSelection()
		{
			for (int i = 0; i < this.selection.Count; i++)
			{
				MatrixCellUISelection sel = ((MatrixCellUISelection)this.selection[i]);

				if (sel != null)
				{
					for (int j = 0; j < sel.Cells.Count; j++)
					{
						MatrixCellUI cell = ((MatrixCellUI)sel.Cells[j]);

						if (cell != null)
						{
							this.InvalidateCell(cell); 
						}
					}
				}
			}
		}


		/// <summary>
		/// Flags every drag cell for repaint without changing the list.
		/// </summary>
		private void InvalidateDragSelection()
		{
			for (int j = 0; j < this.dragselection.Count; j++)
			{
				MatrixCellUI cell = ((MatrixCellUI)this.dragselection[j]);

				if (cell != null)
				{
					this.InvalidateCell(cell);
            }
        }
    }

		/// <summary>
		/// Turns the current drag cells into one selection group, replacing the selection unless
		/// ctrl is held, and then ends the drag.
		/// </summary>
		public void CommitDragSelection(bool ctrldown)
		{
			if (!ctrldown)
				ClearSelection();

			if (!ctrldown)
				this.AdviseListeners(GridMessage.ClearMultiGridSelection, this);

			MatrixCellUISelection sel = new MatrixCellUISelection();

			for (int j = 0; j < this.dragselection.Count; j++)
			{
				MatrixCellUI cell = ((MatrixCellUI)this.dragselection[j]);

				if (cell != null)
				{
					if (!ctrldown)
					{
						sel.AddCell(cell);
					}
					else
					{
						sel.AddCell(cell);
					}
				}
			}

			// An empty drag adds no group, though SelectionChanged is still posted.
			if (sel.Cells.Count > 0)
				this.selection.Add(sel);

			// This must come after the group is built, because the setter empties dragselection.
			this.SelectionAnchor = null;

			this.AdviseListeners(GridMessage.SelectionChanged, null);
		}

		/// <summary>
		/// Rebuilds the drag selection as the rectangle in draw positions between the anchor and
		/// this cell. Cells already in the old drag stay as they are, so only cells entering or
		/// leaving the rectangle are repainted.
		/// </summary>
		public void DragSelectRange(MatrixCellUI cell, bool ctrldown)
		{
			if (cell == null)
				return;

			if (this.SelectionAnchor == null)
				return;

			if (!ctrldown)
				this.ClearSelection();

			if (!ctrldown)
				this.AdviseListeners(GridMessage.ClearMultiGridSelection, this);

			// Draw positions are used so that the rectangle follows the visible order. Example:
			// anchor at draw (2, 1) and cell at (0, 3) span columns 0 to 2 and rows 1 to 3, which
			// is 9 cells.
			int minX = this.GetDrawColumnIndex(this.SelectionAnchor.Column);
			int minY = this.GetDrawRowIndex(this.SelectionAnchor.Row);

			int maxX = this.GetDrawColumnIndex(cell.Column);
			int maxY = this.GetDrawRowIndex(cell.Row);

			// If either cell is not drawn its position is -1, the list access below throws, and
			// the catch leaves the drag selection empty.
			int minDrawX = Math.Min(maxX, minX);
			int maxDrawX = Math.Max(maxX, minX);

			int minDrawY = Math.Min(maxY, minY);
			int maxDrawY = Math.Max(maxY, minY);

			// replicate drag selection state since we will clear it
			ArrayList oldDragSelection = new ArrayList();
			// A copy is taken because the live list is cleared below and is needed to decide which
			// cells were already shown.
			for (int j = 0; j < this.dragselection.Count; j++)
			{
				MatrixCellUI obj = ((MatrixCellUI)this.dragselection[j]);

				if (obj != null)
				{
					oldDragSelection.Add(obj);
				}
			}

			// clear drag selection state
			this.InvalidateDragSelection();
			// Every old drag cell has just been flagged, so cells that fall outside the new
			// rectangle are repainted without the overlay.
			this.dragselection.Clear();

			try
			{
				List<int> columns = this.DrawColumnList;
				List<int> rows = this.DrawRowList;

				for (int i = minDrawX; i <= maxDrawX; i++)
				{
					int col = columns[i];

					for (int j = minDrawY; j <= maxDrawY; j++)
					{
						int row = rows[j];

						MatrixCellUI cellUI = this.matrixarray[col][row][this.selectedmatrixdepth];

						if (cellUI != null)
						{
							bool found = false;

							for (int k = 0; k < oldDragSelection.Count; k++)
							{
								if (((MatrixCellUI)oldDragSelection[k]) == cellUI)
								{
									found = true;
									// The cell was already drawn with the overlay, so its repaint
									// flag is taken back.
									cellUI.Invalidated = false;
									this.dragselection.Add(cellUI);
								}
							}

							if (!found)
							{
								// Newly covered cells are flagged and appended; ctrldown is passed
								// on but does not change what DragSelect does.
								DragSelect(cellUI, ctrldown);
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Flags the cell for repaint and adds it to the drag list.
		/// </summary>
		private void DragSelect(MatrixCellUI cell, bool ctrldown)
		{
 			this.InvalidateCell(cell);

			this.dragselection.Add(cell);
		}

		/// <summary>
		/// Linear search of the drag list, called for each cell during drawing.
		/// </summary>
		public bool IsDragSelected(MatrixCellUI cell)
		{
			if (this.dragselection.Contains(cell))
				return true;

			return false;
		}

		/// <summary>
		/// Size in pixels of the drawn cells without the extra pixel of the last border line.
		/// Example: 12 columns and 8 rows at 10x10 give 120x80.
		/// </summary>
		public Size CalculateSize()
		{
			List<int> columns = this.DrawColumnList;
			List<int> rows = this.DrawRowList;

			return new Size(columns.Count * this.cellSize.Width, rows.Count * this.cellSize.Height);
		}

		/// <summary>
		/// Returns the first drawn cell whose last LayoutRect contains the point. The point must be
		/// in the coordinates used by DrawGrid, which starts at 0,0; scrollPosition is not applied
		/// here.
		/// </summary>
		public MatrixCellUI HitTest(Point pt)
		{
			if (matrixarray == null)
				return null;

			Point copy = new Point(pt.X, pt.Y);

			List<int> columns = this.DrawColumnList;
			List<int> rows = this.DrawRowList;

			foreach (int col in columns)
			{
				foreach (int row in rows)
				{
					MatrixCellUI cellUI = this.matrixarray[col][row][this.selectedmatrixdepth];

					if (cellUI != null)
					{
						// Rectangle.Contains leaves out the right and bottom edges, so a point on
						// a shared edge belongs to only one cell.
						if (cellUI.LayoutRect.Contains(copy))
							return cellUI;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Flags every filled cell at the selected depth so the next draw repaints the whole grid.
		/// </summary>
		public void InvalidateAllCells()
		{
			if (matrixarray == null)
				return;

			for (int x = 0; x < this.MatrixSize.Width; x++)
			{
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cell = matrixarray[x][y][this.selectedmatrixdepth];

					if (cell != null)
					{
						this.InvalidateCell(cell);  
					}
				}
			}
		}

		/// <summary>
		/// The column is an array index, not a draw position.
		/// </summary>
		public void InvalidateCellsByColumn(int column)
		{
			if (matrixarray == null)
				return;

			// Indices past the end return early; a negative index throws inside the try and is
			// swallowed.
			if (column > this.MatrixSize.Width - 1)
				return;

			try
			{
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cell = matrixarray[column][y][this.selectedmatrixdepth];

					if (cell != null)
					{
						this.InvalidateCell(cell); 
					}
				}
			}
			catch
			{
			}
		}

		// Note: will expand rectangle by the size of a cell to ensure
		// at least one full row will be redrawn at the contact points within the
		// region
		public void InvalidateCells(Rectangle clip)
		{
			// Flags the cells whose last rendered top-left corner lies in the clip grown by two
			// cells on each side; the Rectangle is a copy, so the caller's value is not changed.
			if (matrixarray == null)
				return;

			// Example: with 10x10 cells, a clip of (50, 50, 10, 10) grows to (30, 30, 50, 50).
			clip.Inflate(this.cellSize.Width * 2, this.cellSize.Height * 2);

			for (int x = 0; x < this.MatrixSize.Width; x++)
			{
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cell = matrixarray[x][y][this.selectedmatrixdepth];

					if (cell != null)
					{
						// Only the top-left corner is tested, so a cell that overlaps the clip
						// only on its right or lower part relies on the margin to be caught.
						if (clip.Contains(cell.RenderedRect.Location))
						{
							this.InvalidateCell(cell);
						}
					}
				}
			}
		}

		public void DrawHeaderColumns(Graphics gc)
		{
			if (gc == null)
				return;

			if (matrixarray == null)
				return;
		}

		public Color GridLineColor
		{
			get { return this.gridlinescolor; }
			// This setter and the appearance setters below flag every cell, because DrawGrid
			// paints only flagged cells.
			set { this.gridlinescolor = value; this.InvalidateAllCells(); }
		}

		public bool DrawGridLines
		{
			get { return this.drawgridLines; }
			set { this.drawgridLines = value; this.InvalidateAllCells(); }
		}

		public Brush BackgroundBrush
		{
			get { return this.backgroundBrush; }
			// The brush is kept by reference and is not disposed here, so the caller keeps
			// ownership of it.
			set { this.backgroundBrush = value; this.InvalidateAllCells(); }
		}

		public Color SelectBorderColor
		{
			get { return this.selectbordercolor; }
			set { this.selectbordercolor = value; this.InvalidateAllCells(); }
		}

		public Color SelectBorderColor2
		{
			get { return this.selectbordercolor2; }
			set { this.selectbordercolor2 = value; this.InvalidateAllCells(); }
		}

		/// <summary>
		/// Renders the drawn cells into a new 24-bit bitmap that the caller owns, with or without
		/// the selection marks.
		/// </summary>
		public Bitmap GetBitmap(bool bHideSelection)
		{
			Rectangle size = new Rectangle(0, 0, 
				this.cellSize.Width * this.orderedColumnList.Count + 1, 
				this.cellSize.Height * this.orderedRowList.Count + 1);

			// One extra pixel on each side leaves room for the last grid line. Example: 12x8 cells
			// of 10 pixels give 121x81.
			Bitmap returnBitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			Graphics gc = Graphics.FromImage(returnBitmap);
			// Every cell must be flagged so that all of them paint into the new bitmap. Afterwards
			// they are marked as drawn, so an on-screen view needs them flagged again before it
			// repaints.
			this.InvalidateAllCells();

			// The flag is always set back to true afterwards, whatever DrawSelection held before
			// the call.
			this.bDrawSelection = !bHideSelection;
			this.DrawGrid(gc);
			this.bDrawSelection = true;

			return returnBitmap;
		}

		public bool DrawSelection
		{
			get { return this.bDrawSelection; }
			set { this.bDrawSelection = value; }
		}

		/// <summary>
		/// Returns the live list; UpdateOrderedLists replaces it with a new object, so a reference
		/// held across that call goes stale.
		/// </summary>
		public List<int> DrawColumnList
		{
			get { return this.orderedColumnList; }
		}

		public List<int> DrawRowList
		{
			get { return this.orderedRowList; }
		}

		/// <summary>
		/// Rebuilds both draw lists, either from the ordered lists or as 0 up to n - 1, then
		/// updates each cell's draw position and flags every cell for repaint.
		/// </summary>
		public void UpdateOrderedLists()
		{
			this.orderedColumnList = new List<int>();
			// An ordered list may leave indices out, which hides them, or hold indices outside the
			// matrix, which makes later array access throw. Example: orderedCols [2, 0] over 3
			// columns hides column 1 and draws column 2 first.
			if (useOrderedCols)
			{
				for (int i = 0; i < this.orderedCols.Count; i++)
				{
					orderedColumnList.Add(this.orderedCols[i]);
				}
			}
			else
			{
				for (int i = 0; i < this.MatrixSize.Width; i++)
				{
					orderedColumnList.Add(i);
				}
			}

			this.orderedRowList = new List<int>();
			if (useOrderedRows)
			{
				for (int i = 0; i < this.orderedRows.Count; i++)
				{
					orderedRowList.Add(this.orderedRows[i]);
				}
			}
			else
			{
				for (int i = 0; i < this.MatrixSize.Height; i++)
				{
					orderedRowList.Add(i);
				}
			}

			// Update in each individual cell their ordered location - unfortunate
			// but DrawControl is very low level(i.e. 1 level of drawing - handles matrixarray, not orderedColumns)
			for (int x = 0; x < this.MatrixSize.Width; x++)
			{
				// Cells that are not drawn get -1 as their draw position.
				for (int y = 0; y < this.MatrixSize.Height; y++)
				{
					MatrixCellUI cellUI = this.matrixarray[x][y][this.selectedmatrixdepth];
					if (cellUI != null)
					{
						cellUI.DrawColumn = this.GetDrawColumnIndex(x);
						cellUI.DrawRow = this.GetDrawRowIndex(y);
					}
				}
			}

			// The order change moves cells on screen, so every cell must be repainted.
			this.InvalidateAllCells();
		}


		/// <summary>
		/// Maps draw positions to array indices; positions outside the draw lists give null through
		/// the catch.
		/// </summary>
		private MatrixCellUI GetCellByDraw(int col, int row)
		{
			try
			{
				int exactColumn = this.DrawColumnList[col];
				int exactRow = this.DrawRowList[row];

				return this.matrixarray[exactColumn][exactRow][this.selectedmatrixdepth];
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Linear search that returns the draw position of an array column, or -1 if it is not
		/// drawn. Example: draw list [2, 0] gives 0 for column 2 and -1 for column 1.
		/// </summary>
		private int GetDrawColumnIndex(int column)
		{
			List<int> columns = this.DrawColumnList;

			for (int i = 0; i < columns.Count; i++)
			{
				if (column == columns[i])
					return i;
			}

			return -1;
		}

		private int GetDrawRowIndex(int row)
		{
			List<int> rows = this.DrawRowList;

			for (int i = 0; i < rows.Count; i++)
			{
				if (row == rows[i])
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Fills and outlines a selected cell within its last RenderedRect; the outline style
		/// depends on text mode and grid lines, and nothing is drawn while the selection is hidden.
		/// </summary>
		public void DrawCellSelection(Graphics gc, 
			MatrixCellUI cellUI, 
			Brush brushSelection, Pen penOutset, Pen penInset, 
			bool drawBorder, bool drawFill)
		{
			if (!cellUI.Selected)
				return;

			// Lets GetBitmap leave selection marks out without changing the selection itself.
			if (!this.bDrawSelection)
				return;

			Rectangle rc = new Rectangle(
				cellUI.RenderedRect.Left, 
				cellUI.RenderedRect.Top, 
				cellUI.RenderedRect.Width, 
				cellUI.RenderedRect.Height);

			// The fill pass and the border pass are separate calls, so the border can be laid over
			// neighbouring cells painted later.
			if (drawFill)
				gc.FillRectangle(brushSelection, rc);

			// In text mode and when grid lines are on, the outline runs along the cell edge in
			// place of the grid line.
			if (this.showCellText && drawBorder)
			{
				System.Drawing.RectangleF border = new RectangleF(
					cellUI.RenderedRect.Left, 
					cellUI.RenderedRect.Top, 
					cellUI.RenderedRect.Width, 
					cellUI.RenderedRect.Height);

				gc.DrawRectangle(penOutset, border.Left, border.Top, border.Width, border.Height);

				return;
			}
			else if (this.drawgridLines && drawBorder)
			{
				System.Drawing.RectangleF border = new RectangleF(
					cellUI.RenderedRect.Left, 
					cellUI.RenderedRect.Top, 
					cellUI.RenderedRect.Width, 
					cellUI.RenderedRect.Height);

				gc.DrawRectangle(penOutset, border.Left, border.Top, border.Width, border.Height);

				return;
			}
			else if (drawBorder)
			{
				if (cellUI.RenderedRect.Width < 6)	// best used with a 7 value width, even though 11+ is more useful
				{
					return;
				}

				// Without grid lines the outline is drawn one pixel inside the cell so that it
				// does not touch neighbouring cells.
				System.Drawing.RectangleF inner = new RectangleF(
					cellUI.RenderedRect.Left + 1, 
					cellUI.RenderedRect.Top + 1, 
					cellUI.RenderedRect.Width - 2, 
					cellUI.RenderedRect.Height - 2);

				gc.DrawRectangle(penOutset, inner.Left, inner.Top, inner.Width, inner.Height);
			}
		}

		/// <summary>
		/// Text-mode painter: each flagged cell gets a colour swatch and its value on the top
		/// third, and its label on the lower two thirds, then highlights and selection borders are
		/// drawn in later passes.
		/// </summary>
		private void DrawGridWithCellText(Graphics gc)
		{
			if (gc == null)
				return;

			if (matrixarray == null)
				return;

			gc.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
			gc.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			// Font sizes are refitted only after the cell size changed, because fitting measures
			// text and is costly.
			if (this.updateCellTextSize)
			{
				// The number font is fitted to a sample value in two thirds of the cell; the label
				// font is fitted to cellTextFitString in a box 10 pixels wider than the cell and
				// one tenth shorter.
				FontFitter.FitFont(gc, "MS Reference San Serif", 
					new Rectangle(0, 0, cellSize.Width / 3 * 2, cellSize.Height / 3 * 2), 
                    "000.00",
					12, 5, ref cellTextNumberFontSize, false);
                // When the label fit reports failure, the label font falls back to 3 points.
                if (!FontFitter.FitFont(gc, "MS Reference San Serif",
                    new Rectangle(0, 0, cellSize.Width + 10, cellSize.Height - cellSize.Height/10),
					this.cellTextFitString, 
					12, 3, ref cellTextFontSize, false))
					cellTextFontSize = 3;
				this.updateCellTextSize = false;
			}

			// Both fonts are created on every call and disposed at the end.
			Font numFont = new Font("MS Reference San Serif", cellTextNumberFontSize);
			Font cellFont = new Font("MS Reference San Serif", cellTextFontSize);

			// Alpha 64 makes the selection fill translucent, so the cell contents still show
			// through.
			Brush selectbrush = new SolidBrush(
				Color.FromArgb(
				64, 
				this.selectbordercolor));

			Pen selectpen = new Pen(this.selectbordercolor);
			selectpen.Width = 0.0f;

			Pen dragpen = new Pen(Color.Silver);
			Pen highlightpen = new Pen(Color.Black);
			Pen cellbordercolor = new Pen(this.gridlinescolor);
			Pen celldefaultcolor = new Pen(Color.FromArgb(255, 0, 255, 0));
			Pen invalidcolor = null;

			// The invalid colour is moved 4 percent toward white: with 50 steps each step is 0.02,
			// and entry 1 gives weight 0.04 to white.
			if (this.tableGenerator != null)
				invalidcolor = new Pen(BlendColors(this.tableGenerator.InvalidColor, Color.White, 50)[1], 1.0f);
			else
				invalidcolor = new Pen(Color.Black, 1.0f);

			try 
			{
				Size targetsize = new Size(
					this.cellSize.Width, 
					this.cellSize.Height);

                int renderedx = 0;
				int renderedy = 0;
				int arrayx = 0;
				int arrayy = 0;

                List<int> columns = this.DrawColumnList;
                List<int> rows = this.DrawRowList;

				List<MatrixCellUI> highlightList = new List<MatrixCellUI>(); // Track selected cells to render highlight AFTER cells draw

				// Columns and rows follow the draw lists; renderedx and renderedy are pixel
				// offsets and arrayx and arrayy count the cells drawn.
				foreach (int col in columns)
				{
					arrayy = 0;
					renderedy = 0;

					foreach (int row in rows)
					{
						MatrixCellUI cellUI = matrixarray[col][row][this.selectedmatrixdepth];

						// Slots without a model cell take no space, so the cells below them in the
						// same column move up.
						if (cellUI != null && (cellUI.Cell != null))
						{
							if (cellUI.Selected)
								highlightList.Add(cellUI);

							// DrawLocation records the count of drawn cells, not the array index.
							cellUI.DrawLocation = new Point(arrayx, arrayy);
							Rectangle rc = new Rectangle(renderedx, renderedy, targetsize.Width, targetsize.Height);

							if (cellUI.Invalidated)
							{
								Color cellColor = cellUI.CellColor;

								// Clears the cell area first, because the swatch covers only part
								// of the cell.
								gc.FillRectangle(
									System.Drawing.Brushes.WhiteSmoke,
									rc);

								// Example: a 60x45 cell gets a 20x15 swatch in its top-left
								// corner, the value in the 40x15 area to its right, and the label
								// below from 17 pixels down.
								Rectangle rcBounds = new Rectangle(rc.Left, rc.Top, rc.Width / 3, rc.Height / 3);
								this.DrawCell(gc, cellUI, rcBounds, false);

                                // The cross is inset by a quarter of the swatch width on each
                                // side, using the lightened invalid colour.
                                if (cellUI.Cell.ShowCross)
                                {
                                    Rectangle CrossrcBounds = rcBounds;
                                    float crossOffset = CrossrcBounds.Width / 4f;
                                    gc.DrawLine(invalidcolor, CrossrcBounds.Left + crossOffset, CrossrcBounds.Top + crossOffset, CrossrcBounds.Right - crossOffset, CrossrcBounds.Bottom - crossOffset);
                                    gc.DrawLine(invalidcolor, CrossrcBounds.Left + crossOffset, CrossrcBounds.Bottom - crossOffset, CrossrcBounds.Right - crossOffset, CrossrcBounds.Top + crossOffset);

                                }
                                		
								// The value is drawn to two decimals unless the cell supplies its
								// own ValueLabel, centred on one line.
								rcBounds = new Rectangle(rc.Left + rc.Width / 3, rc.Top, rc.Width / 3 * 2, rc.Height / 3);
								StringFormat stringFormatNumber = new StringFormat(StringFormatFlags.NoWrap);

								stringFormatNumber.LineAlignment = StringAlignment.Center;
								stringFormatNumber.Alignment = StringAlignment.Center;

								if (String.IsNullOrEmpty(cellUI.Cell.ValueLabel))
								{
                                    gc.DrawString(cellUI.Cell.Value.ToString("0.00"), numFont,
                                        Brushes.Black,
                                        rcBounds, stringFormatNumber);
								}
								else
								{
									gc.DrawString(cellUI.Cell.ValueLabel, numFont,
                                        Brushes.Black,
										rcBounds, stringFormatNumber);
								}

								// The label is drawn from the top left and trimmed with an
								// ellipsis when it does not fit.
								stringFormatNumber = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
								stringFormatNumber.Trimming = StringTrimming.EllipsisCharacter;
								stringFormatNumber.LineAlignment = StringAlignment.Near;
								stringFormatNumber.Alignment = StringAlignment.Near;
								// Two pixels of padding on each side keep the label off the grid
								// line.
								rcBounds = new Rectangle(rc.Left + 2, rc.Top + rc.Height / 3 + 2, rc.Width - 4, rc.Height / 3 * 2 - 2);
								gc.DrawString(cellUI.Cell.Label, cellFont, Brushes.Black, rcBounds, stringFormatNumber);

								if (this.IsDragSelected(cellUI))
								{
									Brush dragbrush = null;
									// The anchor gets a more opaque overlay (alpha 192 against
									// 128) so the start of the drag stays visible.
									if (cellUI == this.SelectionAnchor)
									{
										dragbrush = new SolidBrush(Color.FromArgb(192, Color.White));
									}
									else
									{
										dragbrush = new SolidBrush(Color.FromArgb(128, Color.White));
									}

									Rectangle dragrc = new Rectangle(rc.Left, rc.Top, rc.Width - 1, rc.Height - 1);

									gc.FillRectangle(dragbrush, dragrc);
									gc.DrawRectangle(dragpen, dragrc);

									dragbrush.Dispose();
								}

								// Render selection logic
								if (bDrawSelection && cellUI.Selected)
								{
										// Only the fill is drawn here; the border is drawn in the
										// last pass so that later cells cannot paint over it.
										this.DrawCellSelection(gc, cellUI, 
											selectbrush, 
											selectpen, 
											selectpen, 
											false, 
											true);
								}

								// Draw final square (end of previous part of 1st draw) and save the rendered location for the future
                                gc.DrawRectangle(cellbordercolor, rc);
								// These rectangles are what HitTest and InvalidateCells read
								// later, so they are refreshed each time the cell is repainted.
								cellUI.LayoutRect = rc;
								cellUI.RenderedRect = new Rectangle(rc.Left, rc.Top, rc.Width, rc.Height);
								cellUI.Invalidated = false;
							}

							// Offsets advance even for cells that were not repainted, so layout
							// stays the same however many cells are flagged.
							renderedy += targetsize.Height;
							arrayy++;
						}
					}

					renderedx += targetsize.Width;
					arrayx++;
                }

				// Draw highlights now that cells have been drawn
				foreach (int col in columns)
					foreach (int row in rows)
					{
						// This pass visits every cell, flagged or not, so highlights are redrawn
						// on every call.
						MatrixCellUI cellUI = matrixarray[col][row][this.selectedmatrixdepth];

						// With grid lines the highlight sits one pixel inside the rendered edge;
						// otherwise it sits two pixels inside the layout rectangle.
						if (cellUI != null && cellUI.Highlighted)
						{
							Rectangle rcinner = new Rectangle(
								cellUI.LayoutRect.Left + 2, 
								cellUI.LayoutRect.Top + 2, 
								cellUI.LayoutRect.Width - 5, 
								cellUI.LayoutRect.Height - 5);

							if (this.drawgridLines)
							{
								rcinner = new Rectangle(
									cellUI.RenderedRect.Left + 1, 
									cellUI.RenderedRect.Top + 1, 
									cellUI.RenderedRect.Width - 2, 
									cellUI.RenderedRect.Height - 2);
							}

							gc.DrawRectangle(highlightpen, rcinner);
						}
					}

				// Final overlaps
				foreach (MatrixCellUI cellu in highlightList)
				{
					{
							// Borders go last for every selected cell, including cells not
							// repainted this time, so they stay on top of neighbouring cells
							// redrawn above.
							this.DrawCellSelection(gc, cellu, 
							selectbrush, 
							selectpen, 
							selectpen, 
							true,
							false);
					}
				}

            }
            catch
			{
			}

            // The catch above swallows all errors, so these disposals run in every case.
            selectpen.Dispose();

			cellFont.Dispose();
			numFont.Dispose();

			celldefaultcolor.Dispose();
			highlightpen.Dispose();
			cellbordercolor.Dispose();
			dragpen.Dispose();
			selectbrush.Dispose();
			invalidcolor.Dispose();
		}

		/// <summary>
		/// Entry point for painting the grid; in text mode it hands over to DrawGridWithCellText.
		/// Otherwise it paints the flagged cells, then drag, selection, grid and highlight marks
		/// for the flagged cells, then the borders of all selected cells.
		/// </summary>
		public void DrawGrid(Graphics gc)
		{
			if (gc == null)
				return;

			if (matrixarray == null)
				return;

			// Text mode uses its own layout and returns without any of the passes below.
			if (this.showCellText)
			{
				this.DrawGridWithCellText(gc);
				return;
			}

			gc.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
			gc.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			Brush selectbrush = new SolidBrush(
				Color.FromArgb(
					64, 
					this.selectbordercolor));

			// A pen width of 0 draws the thinnest line GDI+ allows, whatever the scaling.
			Pen selectpen = new Pen(this.selectbordercolor);
			selectpen.Width = 0.0f;

            // The target pen is the selection colour combined with weight 0.25 with black or
            // white, whichever is farther from the selection colour's brightness.
            Color darkestcolor = Color.Black;
			// check closest match for contrast of target color between black and white
			if (Math.Abs(this.selectbordercolor.GetBrightness() - Color.Black.GetBrightness()) <
				Math.Abs(this.selectbordercolor.GetBrightness() - Color.White.GetBrightness()))
				darkestcolor = Color.White;

			Pen targetpen = new Pen(
				ColorLookupTableGenerator.RGBCombine(
				this.selectbordercolor, 
				darkestcolor, 
				.25f)); 

			Color darkestcolor2 = Color.Black;
			if (Math.Abs(this.selectbordercolor2.GetBrightness() - Color.Black.GetBrightness()) <
				Math.Abs(this.selectbordercolor2.GetBrightness() - Color.White.GetBrightness()))
				darkestcolor2 = Color.White;

			Pen secondarytargetpen = new Pen(
				ColorLookupTableGenerator.RGBCombine(
				this.selectbordercolor2, 
				darkestcolor2, 
				.25f)); 

			// The secondary selection fill uses alpha 16, much fainter than the primary fill at
			// 64.
			Brush secondaryselectbrush = new SolidBrush(
				Color.FromArgb(
				16, 
				this.selectbordercolor2));

			Pen secondaryselectpen = new Pen(this.selectbordercolor2);

			// Inset alignment keeps the secondary outline inside the cell rectangle.
			secondaryselectpen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;

			Pen dragpen = new Pen(Color.Silver);
			Pen highlightpen = new Pen(Color.Black);
			Pen cellbordercolor = new Pen(this.gridlinescolor);
			Pen celldefaultcolor = new Pen(Color.FromArgb(255, 0, 255, 0));
			Pen invalidcolor = null;

			// Lightened in the same way as in text mode: 4 percent toward white.
			if (this.tableGenerator != null)
				invalidcolor = new Pen(BlendColors(this.tableGenerator.InvalidColor, Color.White, 50)[1], 1.0f);
			else
				invalidcolor = new Pen(Color.Black, 1.0f);

			try 
			{
				Size targetsize = new Size(
					this.cellSize.Width, 
					this.cellSize.Height);

				int renderedx = 0;
				int renderedy = 0;
				int arrayx = 0;
				int arrayy = 0;

                List<int> columns = this.DrawColumnList;
                List<int> rows = this.DrawRowList;

                // First pass: the colour of each flagged cell is painted and its rectangles are
                // stored. The flag stays set so that the second pass knows which cells to finish.
                foreach (int col in columns)
                {
                    renderedy = 0;
                    arrayy = 0;


					foreach (int row in rows)
					{
						MatrixCellUI cellUI = matrixarray[col][row][this.selectedmatrixdepth];

						// Slots without a model cell take no space, so the cells below them in the
						// same column move up.
						if (cellUI != null)
						{
							if (cellUI.Cell != null)
							{
								cellUI.DrawLocation = new Point(arrayx, arrayy);
								Rectangle rc = new Rectangle(renderedx, renderedy, targetsize.Width, targetsize.Height);

								if (cellUI.Invalidated)
								{
									Color cellColor = cellUI.CellColor;

									this.DrawCell(gc, cellUI, rc, true);

                                    if (cellUI.Cell.ShowCross)
                                    {
                                        Rectangle rcCross = rc;
                                        // The cross lines start one eighth of the cell width in
                                        // from each corner. Example: a 16-pixel cell gives an
                                        // offset of 2.
                                        float crossOffset = rcCross.Width * 0.125f;
                                        gc.DrawLine(invalidcolor, rcCross.Left + crossOffset, rcCross.Top + crossOffset, rcCross.Right - crossOffset, rcCross.Bottom - crossOffset);
                                        gc.DrawLine(invalidcolor, rcCross.Left + crossOffset, rcCross.Bottom - crossOffset, rcCross.Right - crossOffset, rcCross.Top + crossOffset);

                                    }

									// save the rendered location for the future
									cellUI.LayoutRect = rc;
									// Stored rectangles are what HitTest, InvalidateCells and
									// DrawCellSelection use.
									cellUI.RenderedRect = new Rectangle(rc.Left, rc.Top, rc.Width, rc.Height);
								}

								// Offsets advance even for cells that were not repainted, so
								// positions stay the same.
								renderedy += targetsize.Height;
								arrayy++;
							}
						}
					}

					renderedx += targetsize.Width;
					arrayx++;
                }
                
                // Draw select borders
                List<MatrixCellUI> removeList0 = new List<MatrixCellUI>();
                // Second pass: collects every selected cell for the last pass and finishes the
                // flagged cells, clearing their flag.
                foreach (int col in columns)
				{
                    foreach (int row in rows)
					{
						MatrixCellUI cellUI = matrixarray[col][row][this.selectedmatrixdepth];
						if (cellUI != null)
						{
							if (cellUI.Selected) // must test every cell in frequent drag mode, therefore drawing cannot occur here due to performance loss
								removeList0.Add(cellUI);

							if (cellUI.Invalidated)	// over-tested to ensure all cells are drawn with curresponding select borders
							{
								// The flag is cleared here, not in the first pass, so that these
								// marks are drawn for exactly the cells just repainted.
								cellUI.Invalidated = false;
								Rectangle rcinner = cellUI.RenderedRect;

								// Render selection logic
								if (this.IsDragSelected(cellUI))
								{
									// A drag overlay takes the place of the selection fill and the
									// grid line for that cell.
									Brush dragbrush = null;
									if (cellUI == this.SelectionAnchor)
									{
										dragbrush = new SolidBrush(Color.FromArgb(192, Color.White));
									}
									else
									{
										dragbrush = new SolidBrush(Color.FromArgb(128, Color.White));
									}

									Rectangle dragrc = new Rectangle(rcinner.Left, rcinner.Top, rcinner.Width - 1, rcinner.Height - 1);

									gc.FillRectangle(dragbrush, dragrc);
									gc.DrawRectangle(dragpen, dragrc);

									dragbrush.Dispose();
								}
								// Render selection logic
								else if (cellUI.Selected)
								{
                                    // Cells with SelectionBorder greater than zero use the
                                    // secondary colour set.
                                    if (cellUI.Cell.SelectionBorder > 0)
                                    {
                                        this.DrawCellSelection(gc, cellUI,
                                            secondaryselectbrush,
                                            secondaryselectpen,
                                            secondarytargetpen,
                                            false,
                                            true);
                                    }
                                    else
                                    {
                                        this.DrawCellSelection(gc, cellUI,
                                            selectbrush,
                                            selectpen,
                                            targetpen,
                                            false,
                                            true);
                                    }
								} // Render a typical cell border instead of a select
								else if (this.drawgridLines)
								{
									// Grid lines are drawn per cell only for flagged cells that
									// are neither drag-selected nor selected.
									gc.DrawRectangle(cellbordercolor, rcinner);
								}

								// Render highlights
								if (cellUI.Highlighted)
								{
									// With grid lines the highlight sits one pixel inside the
									// rendered edge; otherwise it sits two pixels inside the
									// layout rectangle.
									Rectangle rchigh = new Rectangle(
										cellUI.LayoutRect.Left + 2, 
										cellUI.LayoutRect.Top + 2, 
										cellUI.LayoutRect.Width - 5, 
										cellUI.LayoutRect.Height - 5);

									if (this.drawgridLines)
									{
										rchigh = new Rectangle(
											cellUI.RenderedRect.Left + 1, 
											cellUI.RenderedRect.Top + 1, 
											cellUI.RenderedRect.Width - 2, 
											cellUI.RenderedRect.Height - 2);
									}

									gc.DrawRectangle(highlightpen, rchigh);
								}
							}
						}
                    }
                }
                // Select borders last step -> make sure select booders are never painted followed by cell redraw which would remove select borders from selected cells
                foreach (MatrixCellUI cellU in removeList0)
                {
                    // The border pass covers all selected cells, not only flagged ones, choosing
                    // the same colour set as the fill.
                    if (cellU.Cell.SelectionBorder > 0)
                    {
                        this.DrawCellSelection(gc, cellU,
                            secondaryselectbrush,
                            secondaryselectpen,
                            secondarytargetpen,
                            true,
                            false);
                    }
                    else
                    {
                        this.DrawCellSelection(gc, cellU,
                            selectbrush,
                            selectpen,
                            targetpen,
                            true,
                            false);
                    }
                }
			}

            catch
            {
            }
            finally
            {
                // The finally block releases every pen and brush made above, even when drawing
                // fails part way through.
                selectpen.Dispose();
                targetpen.Dispose();
                secondarytargetpen.Dispose();

                selectbrush.Dispose();
                secondaryselectbrush.Dispose();
                secondaryselectpen.Dispose();

                celldefaultcolor.Dispose();
                highlightpen.Dispose();
                cellbordercolor.Dispose();
                dragpen.Dispose();
                invalidcolor.Dispose();
            }
        }

		/// <summary>
		/// Paints one cell's colour in its shape into rc. When fillRectFirst is set, the background
		/// is painted first where the shape does not cover the rectangle.
		/// </summary>
		public void DrawCell(Graphics gc, MatrixCellUI cell, Rectangle rc, bool fillRectFirst)
		{
			if (cell == null)
				return;

			if (cell.Cell == null)
				return; 

			if (gc == null)
				return;

			bool bInvalid = false;

			// Specified colours split the cell into vertical strips of equal width, each drawn in
			// the cell's shape; a cell with no colours gets only the background.
			if (cell.Cell.UseSpecifiedColors)
			{
				int left = rc.Left;
				int width = rc.Width;

				// paint background and breaks so each part takes up comparable space
				if (width % 2 == 1)
					width--;

				// The whole rectangle is filled first here, because each strip's shape may not
				// cover its strip.
				if (fillRectFirst)
					gc.FillRectangle(this.backgroundBrush, rc);

				for (int i = 0; i < cell.Cell.SpecifiedColors.Count; i++)
				{
					Color cellColor = cell.Cell.SpecifiedColors[i];

					// Example: a width of 11 with 3 colours is cut to 10, so each strip is 3
					// pixels wide and the first gets one more, giving strips of 4, 3 and 3.
					int wid = width / cell.Cell.SpecifiedColors.Count;

					if (i == 0 && rc.Width % 2 == 1)
						wid += 1;

					Brush brush = new System.Drawing.SolidBrush(cellColor);

					Rectangle myRc = new Rectangle(left, rc.Top, wid, rc.Height);
					left += wid;


					// draw circles, ellipses
					if (cell.Shape == CellShape.Rectangle)
					{
						// Shapes other than the three handled here draw nothing for the strip.
						gc.FillRectangle(brush, myRc);
					}
					else if (cell.Shape == CellShape.Circle)
					{
						Rectangle rcBounds = myRc;

						// Circles are drawn one pixel inside their bounds so they do not touch
						// neighbouring cells.
						rcBounds.Inflate(-1, -1);
						gc.FillEllipse(brush, rcBounds);
					}
					else if (cell.Shape == CellShape.Diamond)
					{
						System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();

						// The diamond joins the midpoints of the four sides of the strip.
						gp.AddLine(myRc.Left + myRc.Width / 2, myRc.Top, myRc.Left, myRc.Top + myRc.Height / 2);
						gp.AddLine(myRc.Left, myRc.Top + myRc.Height / 2, myRc.Left + myRc.Width / 2, myRc.Bottom);
						gp.AddLine(myRc.Left + myRc.Width / 2, myRc.Bottom, myRc.Right, myRc.Top + myRc.Height / 2);
						gp.AddLine(myRc.Right, myRc.Top + myRc.Height / 2, myRc.Left + myRc.Width / 2, myRc.Top);

                        gc.FillPath(brush, gp);
                        gp.Dispose();
					}

					brush.Dispose();
				}

				return;
			}
			
			// Cells use the colour assigned from the lookup table unless they are forced to the
			// invalid colour below.
			Color hue = cell.CellColor;

			// InvalidOverride reads the stored generator, so it depends on tableGenerator being
			// set, as it is after construction.
			if (cell.Cell.InvalidOverride)
			{
				hue = tableGenerator.InvalidColor;
			}

			if (bInvalid && hue != tableGenerator.InvalidColor)
			{
				hue = BlendColors(hue, Color.Black, 20)[1];
			}

			// The brush is made per cell and disposed at the end of the call.
			SolidBrush colorbrush = new SolidBrush(hue);

			// draw rectangle
			if (cell.Shape == CellShape.Rectangle)
			{
				gc.FillRectangle(colorbrush, rc);
			}
			// draw circle, ellipse
			else if (cell.Shape == CellShape.Circle)
			{
				// Circles and diamonds do not fill the rectangle, so the background is painted
				// first when asked.
				Rectangle rcBounds = rc;

				if (fillRectFirst)
					gc.FillRectangle(this.backgroundBrush, rc);

				// Shrinks the circle by one pixel on each side so that it stays within the cell.
				rcBounds.Inflate(-1, -1);
				gc.FillEllipse(colorbrush, rcBounds);
			}
			// draw diamond
			else if (cell.Shape == CellShape.Diamond)
			{
				if (fillRectFirst)
					gc.FillRectangle(this.backgroundBrush, rc);

				System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
					
				// The diamond's points lie on the midpoints of the cell's four sides.
				gp.AddLine(rc.Left + rc.Width / 2, rc.Top, rc.Left, rc.Top + rc.Height / 2);
				gp.AddLine(rc.Left, rc.Top + rc.Height / 2, rc.Left + rc.Width / 2, rc.Bottom);
				gp.AddLine(rc.Left + rc.Width / 2, rc.Bottom, rc.Right, rc.Top + rc.Height / 2);
				gp.AddLine(rc.Right, rc.Top + rc.Height / 2, rc.Left + rc.Width / 2, rc.Top);


                gc.FillPath(colorbrush, gp);
                gp.Dispose();
			}

			colorbrush.Dispose();
		}

		/// <summary>
		/// Returns steps colours moving from start toward end, entry i with weight (i + 1) / steps
		/// on end, so the last entry equals end and start itself is not included.
		/// </summary>
		private Color[] BlendColors(Color start, Color end, int steps)
		{
			Color [] returnColor = new Color[steps];
			// Example: 50 steps give 0.02 per step, so entry 1 is 96 percent start and 4 percent
			// end. Zero steps make an empty array.
			double delta = ((100/((double)Convert.ToDouble(steps)))/100);
			for (int i = 0; i < steps; i++)
			{
				// Each channel is a weighted average of two values from 0 to 255, so the result
				// stays within the byte range.
				double intensityend = (i + 1) * delta;
				double intensitybegin = 1 - intensityend;
				returnColor[i] = Color.FromArgb(255, Math.Abs(Convert.ToInt32((end.R * intensityend + (start.R * intensitybegin)))),
					Math.Abs(Convert.ToInt32((end.G * intensityend + (start.G * intensitybegin)))),
					Math.Abs(Convert.ToInt32((end.B * intensityend + (start.B * intensitybegin)))));
			}
			return returnColor;
		}
	}
}

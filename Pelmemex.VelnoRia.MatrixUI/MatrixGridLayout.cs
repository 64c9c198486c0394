/*
 * Builds a matrix view from a grid, a column header, a row header, a corner cell and a title
 * panel, all held in nested split containers. Most matrix operations are passed on to one shared
 * MatrixGridCtrl. The constructor creates that controller with a zero size and gives it to the
 * grid and all three headers as their GridCtrl, registering each one as a listener. It also resets
 * the header orientations, since the designer sets all three to Vert. Zoom, fit, label and autofit
 * changes all end in LayoutHeaders, which measures the headers and writes the results into the
 * splitter distances. GetBitmap combines the title, corner, headers and matrix into one image.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.MatrixUI
{
	/// <summary>
	/// Matrix grid with headers and an optional title.
	/// Consists of four child controls 
	/// two are the headers, one is the matrix, and one is the corner
	/// </summary>
	public class MatrixGridLayout : System.Windows.Forms.UserControl, IMatrixGridInterface
	{
		private string columnHeader		= "I'm the Column Header";
		private string rowHeader			= "I'm the Row Header";
		private Color headerBackgroundColor = Color.WhiteSmoke;
		/// <summary>
		/// Static, so setting HeaderFont on any instance changes the font used for title measuring
		/// and drawing in every instance.
		/// </summary>
		private static Font headerFont		= new Font( SystemFonts.DefaultFont, FontStyle.Bold );
		private string gridTitle			= "No Title";

		/// <summary>
		/// Pushed to the AutoFit of all three headers each time LayoutHeaders runs.
		/// </summary>
		private bool	autoFitHeaders		= true;
		private bool	showColumnHeaders	= true;
		private bool	showPanelColumnHeaders	= true;
		private bool	showRowHeaders		= true;
		private bool	showTitles			= true;

		private MatrixGridCtrl matrixctrl;
		/// <summary>
		/// Stays false until the constructor has wired the controller, so SizeChanged events raised
		/// during InitializeComponent skip GridResized.
		/// </summary>
		private bool mg_init = false;
		/// <summary>
		/// Set through SyncHeaderSize, and set back to false by every LayoutHeaders call.
		/// </summary>
		private bool syncHeaders = false;
		/// <summary>
		/// Optional calibrator selector; the calibration methods fall back to defaults while it is
		/// null.
		/// </summary>
		private MatrixCalibratorSelector mcs;
		/// <summary>
		/// When true, the headers show labels rather than numeric indices, since LayoutHeaders sets
		/// ShowNumericIndex to its inverse.
		/// </summary>
		private bool showHeaderLabels = false;

		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// splitContainer3 puts the title (Panel1) above splitContainer1. splitContainer1 puts the
		/// row-header column (splitContainer7) left of splitContainer2. splitContainer7 stacks the
		/// corner over the row header, and splitContainer2 stacks the column header over the grid.
		/// </summary>
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer7;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private MatrixGrid matrixGrid1;
		private MatrixGridHeader matrixGridHeader2;
		private MatrixGridHeader matrixGridHeader1;
		private MatrixGridHeader matrixGridHeader3;
		protected System.Windows.Forms.SplitContainer splitContainer3;

		public Font HeaderFont 
		{
			get 
			{
				return headerFont;
			}
			set
			{
				headerFont = value;
			}
		}
		public string ColumnHeader
		{
			get 
			{
				return columnHeader;
			}
			set
			{
				columnHeader = value;
			}
		}
		public string RowHeader
		{
			get 
			{
				return rowHeader;
			}
			set
			{
				rowHeader = value;
			}
		}
		public Color HeaderBackgroundColor
		{
			get 
			{
				return headerBackgroundColor;
			}
			set
			{
				headerBackgroundColor = value;
			}
		}

		public MatrixGridCtrl MatrixCtrl
		{
			get { return matrixctrl; }
		}
		public MatrixGrid MatrixGrid
		{
			get { return  matrixGrid1; }
		}
		public MatrixGridLayout()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			matrixctrl					= new MatrixGridCtrl();
			// Starts empty; cells exist only after MatrixSize or InitMatrixArray is set through
			// the forwarding members.
			matrixctrl.MatrixSize		= new Size( 0, 0 );

			matrixGrid1.GridCtrl		= matrixctrl;
			matrixctrl.AddListener( matrixGrid1 );
			matrixGridHeader1.GridCtrl	= matrixctrl;
			matrixctrl.AddListener( matrixGridHeader1 );
			// The designer sets every header to Vert, so each orientation must be reset here for
			// header1 to act as the column strip and header3 as the corner.
			matrixGridHeader1.Orientation = MatrixGridHeader.OrientationEnum.Horz;
			matrixGridHeader2.GridCtrl	= matrixctrl;
			matrixctrl.AddListener( matrixGridHeader2 );
			matrixGridHeader2.Orientation = MatrixGridHeader.OrientationEnum.Vert;
			// Only the row header gets a reference back to this layout.
			matrixGridHeader2.GridLayout = this;
			matrixGridHeader3.GridCtrl = matrixctrl;
			matrixctrl.AddListener(matrixGridHeader3);
			matrixGridHeader3.Orientation = MatrixGridHeader.OrientationEnum.Corner;
			// Runs before mg_init is set.
			LayoutHeaders();
			mg_init = true;
		}

		public string GridTitle
		{
			get { return gridTitle; }
			// Re-measures the title panel on each change. The panel starts collapsed, so ShowTitle
			// must be set before the title is visible.
			set { gridTitle = value;
				AdjustGridTitleSize();
				}
		}

		public bool ShowTitle
		{
			get { return !splitContainer3.Panel1Collapsed; }
			set { splitContainer3.Panel1Collapsed = !value; }
		}

		/// <summary>
		/// Estimates how many text rows the title needs at the panel's width and sizes the title
		/// panel to fit them.
		/// </summary>
		public void AdjustGridTitleSize()
		{
			// Figure out the number of rows needed
			Rectangle r = splitContainer3.Panel1.ClientRectangle;
			// A zero or negative width would break the row estimate below, so the panel is left
			// unchanged.
			if (r.Width <= 0)
				return;

			Size textsize	= TextRenderer.MeasureText(gridTitle, HeaderFont, new Size(r.Width, r.Height));
			int nrows		= 1;
			if ( textsize.Width > r.Width )
			{
				// Adds 0.5 before rounding so partial rows count as a whole row. For example,
				// width 250 in a 100-wide panel gives 3.0, so 3 rows. Math.Round rounds halves to
				// even, so a ratio of exactly 2.0 gives 2.5 and then 2 rows.
				nrows = (int)Math.Round((float)textsize.Width / (float)r.Width + 0.5f);
			}
			if ( nrows < 1 )
				nrows = 1;

			int newSize = nrows * textsize.Height;

			// With 3 rows of 13-pixel text this sets the splitter to 47, including 8 pixels of
			// padding.
			splitContainer3.SplitterDistance = newSize + 8;
		}
		/// <summary>
		/// Disables autoscrollbar functionality.
		/// Needs to be called before gridname is added to screen.
		/// </summary>
		public void DisableAutoScroll()
		{
			matrixGrid1.AutoScroll = false;
			matrixGrid1.AutoScrollMargin = new Size(0, 0);
		}

		public void HideRowHeader(bool hide)
		{
			// Collapses the whole left column, hiding the corner as well as the row header.
			splitContainer1.Panel1Collapsed = hide;
		}

		public void HideColHeader(bool hide)
		{
			splitContainer2.Panel1Collapsed = hide;
		}

		public Size GetDesiredSize()
		{
			// Header strips are not counted. For a 20x20 cell size and a 10x5 matrix the result is
			// 204x104, and a shown 47-high title plus a 1-pixel splitter makes the height 152.
			int h = matrixctrl.CellSize.Height * matrixctrl.MatrixSize.Height + 4;

			if ( !splitContainer3.Panel1Collapsed )
			{
				h += splitContainer3.Panel1.Height;
				h += splitContainer3.SplitterWidth;
			}
			
			return new Size( matrixctrl.CellSize.Width * matrixctrl.MatrixSize.Width + 4,h);
		}
		/// <summary>
		/// Adds matrix grid to tooltip form
		/// </summary>
		/// <param name="form">form</param>
		public void AddTooltipControls(UIControls.TooltipForm form)
		{
			// A null form is ignored.
			if ( form != null )
			{
				form.AddControl( matrixGrid1 );
			}
		}

		public bool AutoFitHeaders
		{
			get { return autoFitHeaders; }
			// Re-runs the layout so the new AutoFit value takes effect at once.
			set { autoFitHeaders = value; LayoutHeaders(); }
		}

		public bool SyncHeaderSize
		{
			get { return syncHeaders; }
			set { syncHeaders = value; }
		}

		public void LayoutHeaders()
		{
			AdjustGridTitleSize();
			// Matches the Panel1MinSize of 16 that the designer gives each split container.
			int minsize = 16;
			matrixGridHeader1.AutoFit	= autoFitHeaders;
			matrixGridHeader2.AutoFit	= autoFitHeaders;
			matrixGridHeader3.AutoFit	= autoFitHeaders;
			matrixGridHeader1.ShowNumericIndex = !showHeaderLabels;
			matrixGridHeader2.ShowNumericIndex = !showHeaderLabels;

			// put this flag to false.   If the user wants it on, they will have to turn it
			// on again.
			syncHeaders = false;
			/* 
			 * getting fonts all consistently the same size is nearly impossible.
			 * we try a calculatation to get the new splitter widths without changing
			 * the font size,   and then a calculation with and trying to sync the header
			 * text sizes.   Take the one with the largest font.
			 */

			matrixGridHeader1.CalculateSplitterWidthNew(true);
			// First pass with true: each header measures itself, and the font size it settles on
			// is read back.
			float hsize = matrixGridHeader1.FontSize;
			matrixGridHeader2.CalculateSplitterWidthNew(true);
			float vsize = Math.Max( matrixGridHeader1.FontSize, hsize);
			matrixGridHeader1.FontSize = vsize;
			// Both headers get the same font size before the second pass, so their text sizes
			// match.
			matrixGridHeader2.FontSize = vsize;

			// Second pass with false returns the strip thicknesses that are used as splitter
			// distances below.
			int hheadersplitwidth = matrixGridHeader1.CalculateSplitterWidthNew(false);
			int vheadersplitwidth = matrixGridHeader2.CalculateSplitterWidthNew(false);
			if ( syncHeaders )
            {
				vheadersplitwidth = hheadersplitwidth = Math.Max(hheadersplitwidth, vheadersplitwidth);
			}

			// enforce the minimum splitter width
			hheadersplitwidth = Math.Max( minsize, hheadersplitwidth );
			vheadersplitwidth = Math.Max( minsize, vheadersplitwidth );
			// The column-header thickness goes to both splitContainer2 and splitContainer7, so the
			// corner stays as tall as the column header. The row-header thickness sets the width
			// of the left column.
			splitContainer2.Panel1MinSize	= hheadersplitwidth;
			splitContainer2.SplitterDistance		= hheadersplitwidth;
			splitContainer7.Panel1MinSize	= hheadersplitwidth;
			splitContainer7.SplitterDistance		= hheadersplitwidth;
			splitContainer1.Panel1MinSize	= vheadersplitwidth;
			splitContainer1.SplitterDistance		= vheadersplitwidth;


			// try to redraw again
			matrixGridHeader1.Invalidate();
			matrixGridHeader2.Invalidate();
			matrixGridHeader3.Invalidate();

			// Cell and header sizes may have changed, so the grid's scroll range is recomputed
			// before the whole control repaints at once.
			matrixGrid1.UpdateAutoScroll();
			this.Refresh();
		}

		/// <summary>
		/// Left empty so no base background is painted; the docked split containers cover the
		/// client area.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		private void matrixGrid1_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			// synchronize the scrolling position
			matrixctrl.ScrollPosition = matrixGrid1.AutoScrollPosition;
			matrixGridHeader1.Refresh();
			matrixGridHeader2.Refresh();
		}

		private void matrixGrid1_CellHotTracked(object sender, MatrixGrid.CellHotTrackedEventArgs e)
		{
			// always update the headers if hottracking.   ( showing selections on header )
			matrixGridHeader1.Invalidate();
			matrixGridHeader2.Invalidate();
		}


		private void matrixGrid1_CellClicked(object sender, MatrixGrid.CellClickedEventArgs e)
		{
		}

		private void MatrixGridLayout_TabIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void MatrixGridLayout_SizeChanged(object sender, System.EventArgs e)
		{
			matrixGrid1.Invalidate();
			matrixGridHeader1.Refresh();
			matrixGridHeader2.Refresh();
			// Guarded so the controller is not called while the constructor is still running.
			if ( mg_init )
			{
				matrixctrl.GridResized();
			}
			
		}

		public override Size GetPreferredSize(Size proposedSize)
			{
			// Ignores proposedSize; with AutoSize on, the control sizes itself from the cell count
			// and cell size.
			return  GetDesiredSize();
			}

		private void MatrixGridLayout_Load(object sender, System.EventArgs e)
		{
			// Runs the layout again once the control is loaded.
			LayoutHeaders();
		}

		/// <summary>
		/// Sets the nested container and header sizes by hand from the left column outward. For
		/// example, if splitContainer1 has a 441x362 client area with a 24-wide left panel, and the
		/// corner and column-header panels are 24 high, the row header becomes 24x338,
		/// splitContainer2 417x362 and the grid 417x338.
		/// </summary>
		private void MatrixGridLayout_ClientSizeChanged(object sender, System.EventArgs e)
		{
			// Fix the internal sizes
			int w1	= splitContainer1.Panel1.ClientSize.Width;
			int h1	= splitContainer1.Panel1.ClientSize.Height;

			splitContainer7.ClientSize = new Size(w1,h1);

			int w2	= splitContainer7.Panel2.Width;
			int h2	= h1 - splitContainer7.Panel1.Height;
			splitContainer7.Panel2.ClientSize = new Size( w2, h2 );
			matrixGridHeader2.Size			= new Size( w2, h2 );

			int w3	= splitContainer1.ClientSize.Width - splitContainer7.ClientSize.Width;
			int h3	= splitContainer1.ClientSize.Height;

			splitContainer2.ClientSize = new Size(w3, h3);

			int w4	= splitContainer2.ClientSize.Width;
			int h4	= splitContainer2.Panel1.ClientSize.Height;

			splitContainer2.Panel1.ClientSize = new Size(w4, h4);
			matrixGridHeader1.Size = new Size( w4, h4 );

			int w5	= splitContainer2.ClientSize.Width;
			int h5	= splitContainer2.ClientSize.Height - splitContainer2.Panel1.Height;

			splitContainer2.Panel2.ClientSize = new Size( w5, h5 );
			matrixGrid1.Size = new Size(w5, h5);
		}

		#region Control painting

		private void splitContainer2_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			// splitContainer7 has a fixed splitter, so it is moved here to keep the corner level
			// with the column header.
			splitContainer7.SplitterDistance = splitContainer2.SplitterDistance;
		}

		/// <summary>
		/// Draws a header that resembles a matrixchannelcell.
		/// The passed Graphics is the one retrieved by a
		/// wrapped OnPaint function.
		/// Assumes this rect is PIXEL based.
		/// </summary>
		public void DrawTitleHeader( Graphics gc, PaintEventArgs e, Rectangle rcRect )
		{
			Brush bkBrush = new SolidBrush(Color.LightGray);
			// Convert from int to float rectangles
			RectangleF r = new RectangleF( rcRect.Left, rcRect.Top, rcRect.Width, rcRect.Height );
			gc.FillRectangle( bkBrush, r );
			// Draws a black outer border and a dark gray inner border one pixel inside it. The -2
			// and -4 keep the right and bottom edges within the rectangle.
			gc.DrawRectangle( Pens.Black, r.Left, r.Top, r.Width - 2, r.Height - 2);
			gc.DrawRectangle( Pens.DarkGray, r.Left + 1, r.Top + 1, r.Width - 4, r.Height - 4);
			StringFormat	format		= new StringFormat();
			format.Alignment			= StringAlignment.Center;
			format.LineAlignment		= StringAlignment.Center;
			RectangleF rcText	= new RectangleF( r.Left, r.Top, r.Width, r.Height );
			// Centred both ways within the full rectangle, using the static HeaderFont.
			gc.DrawString( gridTitle , HeaderFont, Brushes.Black, rcText, format);
			bkBrush.Dispose();
		}

		private void splitContainer3_Panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics gc = e.Graphics;

			DrawTitleHeader( gc, e, splitContainer3.Panel1.ClientRectangle );
		}
		#endregion

		private void MatrixGridLayout_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		#region "Calibration panel"

		//gets the check mark state for each calibrator well in calibrator panel.
		public CheckBoxState GetCheckStateForCalibrator(int nRow)
		{
			// Without a selector every row reports MixedHot.
			if ( mcs == null )
				return CheckBoxState.MixedHot;
			return mcs.GetCheckStateForCalibrator(nRow);

		}

		public void ChangeCheckBoxState(int nRow)
		{
			if ( mcs == null )
				return;
			// Forwards the change to the selector, then repaints the whole control.
			mcs.ChangeCheckBoxState(nRow);
			Refresh();
		}

        public MatrixCalibratorSelector CaliSelector
        { 
            set { mcs = value; } 
            get { return mcs; }
        }
		#endregion

		#region IMATRIXINTERFACE REDIRECTION
		/// <summary>
		/// Every member in this region passes straight to the shared controller. Setting Zoom or
		/// MatrixSize here does not re-run LayoutHeaders, unlike IncrementZoom, DecrementZoom and
		/// SetZoomScale.
		/// </summary>
		public int Zoom 
		{ 
			set { matrixctrl.Zoom = value;} 
			get { return matrixctrl.Zoom;} 
		}

		public int MaxZoom
		{
			set { matrixctrl.MaxZoom = value;} 
			get { return matrixctrl.MaxZoom;} 
		}

		public Size BaseCellSize
		{
			set { matrixctrl.BaseCellSize = value;} 
			get { return matrixctrl.BaseCellSize;} 
		}

		public Size BaseCellTextSize
		{
			set { matrixctrl.BaseCellTextSize = value;} 
			get { return matrixctrl.BaseCellTextSize;} 
		}

		public bool DrawGridLines
		{
			set { matrixctrl.DrawGridLines = value;} 
			get { return matrixctrl.DrawGridLines;} 
		}
	
		public List<int> OrderedCols
		{
			set { matrixctrl.OrderedCols = value;} 
			get { return matrixctrl.OrderedCols;} 
		}

		public List<int> OrderedRows
		{
			set { matrixctrl.OrderedRows = value;} 
			get { return matrixctrl.OrderedRows;} 
		}

		public void AddEventHubContextItems(DataTree menuItems)
		{
			matrixctrl.AddEventHubContextItems(menuItems);
		}

		public void ClearApplicationContextMenu()
		{
			matrixctrl.ClearApplicationContextMenu();
		}
		
		public void AppendToApplicationContextMenu(ContextMenuStrip strip)
		{
			matrixctrl.AppendToApplicationContextMenu(strip);
		}

		public bool UseOrderedCols
		{
			set { matrixctrl.UseOrderedCols = value;} 
			get { return matrixctrl.UseOrderedCols;} 
		}
		
		public bool UseOrderedRows
		{
			set { matrixctrl.UseOrderedRows = value;} 
			get { return matrixctrl.UseOrderedRows;} 
		}
		
		public Size DrawMatrixSize
		{
			get { return matrixctrl.DrawMatrixSize;} 
		}

		public Size MatrixSize
		{
			set { matrixctrl.MatrixSize = value;} 
			get { return matrixctrl.MatrixSize;} 
		}

		public void InitMatrixArray( int columns, int rows)
		{
			matrixctrl.InitMatrixArray( columns, rows );
		}

		public void SetColorTableFromGenerator(ColorLookupTableGenerator table)
		{
			matrixctrl.SetColorTableFromGenerator( table );
		}
		public void InvalidateAllCells()
		{
			matrixctrl.InvalidateAllCells();
		}

		public float ValidDataRangeMin
		{
			set { matrixctrl.ValidDataRangeMin = value;}
			get { return matrixctrl.ValidDataRangeMin;}
		}
		public float ValidDataRangeMax
		{
			set { matrixctrl.ValidDataRangeMax = value;}
			get { return matrixctrl.ValidDataRangeMax;}
		}

		public void SetCell( int col, int row, MatrixCell cell )
		{
			matrixctrl.SetCell( col, row, cell );
		}
		public void SetCellTextFitString(string str)
		{
			matrixctrl.SetCellTextFitString(str);
		}

		public int SelectCellsByTag(object Tag, MatrixCell.TagNumber tagnumber)
		{
			return matrixctrl.SelectCellsByTag(Tag, tagnumber);
		}

		public Brush BackgroundBrush
		{
			set { matrixctrl.BackgroundBrush = value;} 
			get { return matrixctrl.BackgroundBrush;} 
		}

		/// <summary>
		/// bAdvise is passed on as given; the overload with no arguments below uses the
		/// controller's own overload.
		/// </summary>
		public void ClearSelection( bool bAdvise )
		{
			matrixctrl.ClearSelection( bAdvise );
		}

		public void UpdateCellColor( MatrixCellUI cellUI )
		{
			matrixctrl.UpdateCellColor(cellUI);
		}

		public ColorLookupTableGenerator TableGenerator
		{
			get { return matrixctrl.TableGenerator; }
		}

		public ColorLookup GetColorLookup( int key )
		{
			return matrixctrl.GetColorLookup(key);
		}

		public ArrayList GetValueArray()
		{
			return matrixctrl.GetValueArray();
		}

		public Color GridLineColor
		{
			set { matrixctrl.GridLineColor = value; }
			get { return matrixctrl.GridLineColor; }
		}

		public Color SelectBorderColor
		{
			set { matrixctrl.SelectBorderColor = value;}
			get { return matrixctrl.SelectBorderColor;}
		}

		public bool IsColorLookupDiscrete()
		{
			return matrixctrl.IsColorLookupDiscrete();
		}

		public MatrixCellUI GetCellUI( MatrixCell cell )
		{
			return matrixctrl.GetCellUI( cell );
		}
		public MatrixCellUI GetCell(int col, int row)
		{
			return matrixctrl.GetCell( col, row );
		}

		public void SelectCells( ArrayList cells )
		{
			matrixctrl.SelectCells( cells );
		}

		public Hashtable ColumnNames 
		{
			set { matrixctrl.ColumnNames = value;}
			get { return matrixctrl.ColumnNames;}
		}
		public Hashtable RowNames 
		{
			set { matrixctrl.RowNames = value;}
			get { return matrixctrl.RowNames;}
		}

		public void ResetColorTable()
		{
			matrixctrl.ResetColorTable();
		}	

		public ArrayList Selection
		{
			get { return matrixctrl.Selection;}
		}
		public Hashtable ColorCodes
		{
			get { return matrixctrl.ColorCodes;}
		}

		public void SetColorLookup(int key, ColorLookup value)
		{
			matrixctrl.SetColorLookup(key, value);
		}
		public bool SaveColorTableGenerator( string strFileName )
		{
			return matrixctrl.SaveColorTableGenerator(strFileName);
		}

		public Color SelectBorderColor2
		{
			get { return matrixctrl.SelectBorderColor2;}
			set { matrixctrl.SelectBorderColor2 = value;}
		}

		public bool SelectCell( MatrixCell cell )
		{
			return matrixctrl.SelectCell(cell);
		}

		public bool ShowCellText
		{
			get { return matrixctrl.ShowCellText;}
			set { matrixctrl.ShowCellText = value;}
		}

		public void ClearSelection()
		{
			matrixctrl.ClearSelection();
		}

		#endregion





		public void IncrementZoom()
		{
			if ( matrixctrl == null )
				return;

			matrixctrl.ZoomIn();
			// Header thickness depends on the cell size, so the layout is redone after each zoom
			// step.
			LayoutHeaders();
		}

		public void DecrementZoom()
		{
			if ( matrixctrl == null )
				return;

			matrixctrl.ZoomOut();
			LayoutHeaders();
		}

		/// <summary>
		/// DrawToBitmap renders the control itself rather than copying screen pixels, so windows on
		/// top of it are not captured. The caller owns the returned bitmap.
		/// </summary>
		public Bitmap GetBitmapFromScreen()
		{
			//Create a new bitmap.
			Bitmap bmpScreenCapture;
			Rectangle bounds = new Rectangle(0, 0, 
				this.ClientRectangle.Width, this.ClientRectangle.Height);

			bmpScreenCapture = new Bitmap(bounds.Width, 
				bounds.Height,
				System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			
			this.DrawToBitmap(bmpScreenCapture, this.ClientRectangle);


			return bmpScreenCapture;

		}


		public void SetZoomScale( int zoom )
		{
			if ( matrixctrl == null )
				return;

			matrixctrl.ZoomScale( zoom );
			// Re-runs the layout after rescaling so the headers match the new cell size.
			LayoutHeaders();
		}

		public void AutoFit()
		{
			// Fits along the longer side of the grid's client area; a 400x300 grid fits to width.
			if ( matrixGrid1.ClientRectangle.Width > matrixGrid1.ClientRectangle.Height )
			{
				FitToWidth();
			}
			else
				FitToHeight();

		}

		public void FitToWidth()
		{
			// Subtracts the horizontal scroll margin from the width, but FitToHeight uses the full
			// height.
			matrixctrl.FitToWidth( matrixGrid1.ClientRectangle.Width - matrixGrid1.AutoScrollMargin.Width );
			LayoutHeaders();
		}

		public void FitToHeight()
		{
			matrixctrl.FitToHeight( matrixGrid1.ClientRectangle.Height );
			LayoutHeaders();
		}


		//Centers on a cell
		//to show it prominently
		public void CenterViewOnCell( MatrixCellUI cellui )
		{
			matrixGrid1.CenterViewOnCell(cellui);
		}

		public void EnsureCellVisible( MatrixCellUI cellui )
		{
			matrixGrid1.EnsureCellVisible(cellui);
		}

		public void SetHeaderMinSize(string str)
		{
			matrixGridHeader1.FitString		= str;
			matrixGridHeader2.FitString		= str;
			// Both strips get the same fit string, and then the layout is redone to apply it.
			LayoutHeaders();
		}

		public void RefreshGrid()
		{
			matrixGrid1.Refresh();
		}

		public void DisableDoubleBufferDrawing()
		{
			matrixGrid1.DisableDoubleBufferDrawing();
		}

		public void EnableDoubleBufferDrawing()
		{
			matrixGrid1.EnableDoubleBufferDrawing();
		}

		public Bitmap GetBitmap(bool bHideSelection)
		{
			// Returns null without a controller, and also if any step in the try block throws.
			if ( matrixctrl == null )
				return null;

			Bitmap bitmapmatrix = null;
			Bitmap bitmapheaderx = null;
			Bitmap bitmapheadery = null;
			Bitmap bitmapcorner = null;
			Bitmap combinedimage = null;
			
			try
			{
				bitmapmatrix = matrixctrl.GetBitmap(bHideSelection);
				bitmapheaderx = matrixGridHeader1.GetBitmap();
				bitmapheadery = matrixGridHeader2.GetBitmap();
				bitmapcorner = matrixGridHeader3.GetBitmap();

				// Headers and corner are included only when both the row-header column and the
				// column-header panel are shown.
				bool bShowHeaders = !splitContainer1.Panel1Collapsed && !splitContainer2.Panel1Collapsed;
				// Adds one pixel between the corner and the matrix. With a 200x100 matrix, a 24x24
				// corner and a 47-high title, the image is 225x172.
				int combinedimagewidth			= bitmapmatrix.Width + 1;

				if ( bShowHeaders )
				{
					combinedimagewidth += bitmapcorner.Width;
				}

				int combinedimageheight		= bitmapmatrix.Height + 1;

				if ( bShowHeaders )
				{
					combinedimageheight += bitmapcorner.Height;
				}


				if ( !splitContainer3.Panel1Collapsed )
				{
					combinedimageheight += splitContainer3.Panel1.Height;
				}

				Rectangle combinedimageRect	= new Rectangle(0, 0, 
					combinedimagewidth, 
					combinedimageheight);

				//bitmap exception may occur if lack of memory
				combinedimage =	new Bitmap(combinedimageRect.Width, 
					combinedimageRect.Height,
					System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				
				Graphics bitmapGraphics = Graphics.FromImage(combinedimage);
				// The light gray fill shows through the one-pixel gaps between the parts.
				bitmapGraphics.FillRectangle(Brushes.LightGray, combinedimageRect);
				//add header bitmaps to final combined image

				int ypos = 0;
				if ( !splitContainer3.Panel1Collapsed )
				{
					Rectangle rtitle	= new Rectangle(0,
						0,
						splitContainer3.Panel1.Width,
						splitContainer3.Panel1.Height);

					Rectangle rtitlesrc = new Rectangle(0, 0, rtitle.Width, rtitle.Height);
					Rectangle rpaint	= new Rectangle(0, 0, rtitle.Width, rtitle.Height);

					// Built only to match DrawTitleHeader's signature; the title is drawn into its
					// own bitmap.
					PaintEventArgs		e	= new PaintEventArgs( bitmapGraphics, rpaint );
					// The title is drawn into its own bitmap sized to the title panel, then
					// copied to the top of the image so the rest is placed below it.
					Bitmap				bitmaptitle = new Bitmap(rtitle.Width, rtitle.Height,
						System.Drawing.Imaging.PixelFormat.Format24bppRgb);
					Graphics			bitmaptitlegc		= Graphics.FromImage(bitmaptitle);
					DrawTitleHeader( bitmaptitlegc, e, rpaint );

					bitmapGraphics.DrawImage(bitmaptitle, rtitlesrc, rpaint, GraphicsUnit.Pixel);
					bitmaptitlegc.Dispose();
					bitmaptitle.Dispose();
					// Everything else is drawn below the title.
					ypos = splitContainer3.Panel1.Height;
				}

				if ( bShowHeaders  )
				{
					bitmapGraphics.DrawImage(bitmapcorner, 0, ypos);
					// Headers are offset by the corner size plus one pixel. In the example above,
					// the column header starts at x 25 and the matrix at (25, ypos + 25).
					bitmapGraphics.DrawImage(bitmapheaderx, bitmapcorner.Width + 1, ypos);
					bitmapGraphics.DrawImage(bitmapheadery, 0, ypos + bitmapcorner.Height + 1);
					bitmapGraphics.DrawImage(bitmapmatrix, bitmapcorner.Width + 1,  ypos + bitmapcorner.Height + 1);

				}
				else
				{
					bitmapGraphics.DrawImage(bitmapmatrix, 0, ypos);
				}
			}
			catch
			{
				// Any failure, such as running out of memory for the bitmap, gives a null result.
				if ( combinedimage != null )
					combinedimage.Dispose();
				combinedimage = null;
			}
			finally
			{
				// The part bitmaps are disposed in all cases; only the combined image goes back to
				// the caller.
				if ( bitmapmatrix != null )
					bitmapmatrix.Dispose();
				if ( bitmapheaderx != null )
					bitmapheaderx.Dispose();
				if ( bitmapheadery != null )
					bitmapheadery.Dispose();
				if ( bitmapcorner != null )
					bitmapcorner.Dispose();
			}

			return combinedimage;
		}

		public MatrixCellUI GetCellUnderMouse()
		{
			if ( matrixctrl == null  )
				return null;

			// Converts the screen mouse position to grid client coordinates, then to grid
			// coordinates, and returns whatever the controller's HitTest gives for that point.
			Point client	= Control.MousePosition;
			Point cclient	= matrixGrid1.PointToClient( client );
			Point gridP		= matrixGrid1.GridPoint( cclient );
			return matrixctrl.HitTest( gridP );
		}


		public bool ShowHeaderLabels
		{
			get { return showHeaderLabels; }
			// Re-runs the layout so the headers switch between labels and numeric indices.
			set { showHeaderLabels = value; LayoutHeaders();}
		}

		public bool ShowColumnHeaders
		{
			get { return showColumnHeaders; }
			set { showColumnHeaders = value; }
		}
		public bool ShowPanelColumnHeaders
		{
			get { return showPanelColumnHeaders; }
			set { showPanelColumnHeaders = value; }
		}
		public bool ShowRowHeaders
		{
			get { return showRowHeaders; }
			set { showRowHeaders = value; }
		}
		public bool ShowTitles
		{
			get { return showTitles; }
			set { showTitles = value; }
		}

		public void ClearColorCodes()
		{
			// Empties the controller's table in place, so any code holding the Hashtable from
			// ColorCodes sees it cleared.
			matrixctrl.ColorCodes.Clear();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer7 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.splitContainer3 = new System.Windows.Forms.SplitContainer();
			this.matrixGridHeader3 = new MatrixGridHeader();
			this.matrixGridHeader2 = new MatrixGridHeader();
			this.matrixGridHeader1 = new MatrixGridHeader();
			this.matrixGrid1 = new MatrixGrid();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.splitContainer7.Panel1.SuspendLayout();
			this.splitContainer7.Panel2.SuspendLayout();
			this.splitContainer7.SuspendLayout();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.splitContainer3.Panel2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer7);
			this.splitContainer1.Panel1MinSize = 16;
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
			this.splitContainer1.Panel2MinSize = 16;
			this.splitContainer1.Size = new System.Drawing.Size(441, 362);
			this.splitContainer1.SplitterDistance = 24;
			this.splitContainer1.SplitterWidth = 1;
			this.splitContainer1.TabIndex = 0;
			// 
			// splitContainer7
			// 
			this.splitContainer7.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitContainer7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer7.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer7.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer7.IsSplitterFixed = true;
			this.splitContainer7.Location = new System.Drawing.Point(0, 0);
			this.splitContainer7.Name = "splitContainer7";
			this.splitContainer7.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer7.Panel1.BackColor = System.Drawing.Color.Transparent;
			this.splitContainer7.Panel1.Controls.Add(this.matrixGridHeader3);
			this.splitContainer7.Panel1MinSize = 16;
			this.splitContainer7.Panel2.BackColor = System.Drawing.Color.Transparent;
			this.splitContainer7.Panel2.Controls.Add(this.matrixGridHeader2);
			this.splitContainer7.Panel2MinSize = 16;
			this.splitContainer7.Size = new System.Drawing.Size(24, 362);
			this.splitContainer7.SplitterDistance = 24;
			this.splitContainer7.SplitterWidth = 1;
			this.splitContainer7.TabIndex = 0;
			// 
			// splitContainer2
			// 
			this.splitContainer2.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitContainer2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer2.ForeColor = System.Drawing.Color.Firebrick;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer2.Panel1.BackColor = System.Drawing.Color.Transparent;
			this.splitContainer2.Panel1.Controls.Add(this.matrixGridHeader1);
			this.splitContainer2.Panel1MinSize = 16;
			this.splitContainer2.Panel2.BackColor = System.Drawing.Color.DarkGray;
			this.splitContainer2.Panel2.Controls.Add(this.matrixGrid1);
			this.splitContainer2.Panel2MinSize = 16;
			this.splitContainer2.Size = new System.Drawing.Size(416, 362);
			this.splitContainer2.SplitterDistance = 24;
			this.splitContainer2.SplitterWidth = 1;
			this.splitContainer2.TabIndex = 0;
			this.splitContainer2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer2_SplitterMoved);
			// 
			// splitContainer3
			// 
			this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer3.IsSplitterFixed = true;
			this.splitContainer3.Location = new System.Drawing.Point(0, 0);
			this.splitContainer3.Margin = new System.Windows.Forms.Padding(0);
			this.splitContainer3.Name = "splitContainer3";
			this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer3.Panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.splitContainer3_Panel1_Paint);
			this.splitContainer3.Panel1Collapsed = true;
			this.splitContainer3.Panel1MinSize = 16;
			this.splitContainer3.Panel2.Controls.Add(this.splitContainer1);
			this.splitContainer3.Size = new System.Drawing.Size(441, 362);
			this.splitContainer3.SplitterDistance = 16;
			this.splitContainer3.SplitterWidth = 1;
			this.splitContainer3.TabIndex = 1;
			// 
			// matrixGridHeader3
			// 
			this.matrixGridHeader3.BackColor = System.Drawing.Color.Transparent;
			this.matrixGridHeader3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.matrixGridHeader3.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.matrixGridHeader3.GridCtrl = null;
			this.matrixGridHeader3.Location = new System.Drawing.Point(0, 0);
			this.matrixGridHeader3.Name = "matrixGridHeader3";
			this.matrixGridHeader3.Orientation = MatrixGridHeader.OrientationEnum.Vert;
			this.matrixGridHeader3.Size = new System.Drawing.Size(22, 22);
			this.matrixGridHeader3.TabIndex = 0;
			this.matrixGridHeader3.VertText = false;
			// 
			// matrixGridHeader2
			// 
			this.matrixGridHeader2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.matrixGridHeader2.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.matrixGridHeader2.GridCtrl = null;
			this.matrixGridHeader2.Location = new System.Drawing.Point(0, 0);
			this.matrixGridHeader2.Name = "matrixGridHeader2";
			this.matrixGridHeader2.Orientation = MatrixGridHeader.OrientationEnum.Vert;
			this.matrixGridHeader2.Size = new System.Drawing.Size(22, 335);
			this.matrixGridHeader2.TabIndex = 0;
			this.matrixGridHeader2.VertText = false;
			// 
			// matrixGridHeader1
			// 
			this.matrixGridHeader1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.matrixGridHeader1.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.matrixGridHeader1.GridCtrl = null;
			this.matrixGridHeader1.Location = new System.Drawing.Point(0, 0);
			this.matrixGridHeader1.Name = "matrixGridHeader1";
			this.matrixGridHeader1.Orientation = MatrixGridHeader.OrientationEnum.Vert;
			this.matrixGridHeader1.Size = new System.Drawing.Size(414, 22);
			this.matrixGridHeader1.TabIndex = 0;
			this.matrixGridHeader1.VertText = false;
			// 
			// matrixGrid1
			// 
			this.matrixGrid1.AutoScroll = true;
			this.matrixGrid1.AutoScrollMinSize = new System.Drawing.Size(414, 335);
			this.matrixGrid1.BackColor = System.Drawing.Color.Transparent;
			this.matrixGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.matrixGrid1.GridCtrl = null;
			this.matrixGrid1.Location = new System.Drawing.Point(0, 0);
			this.matrixGrid1.Name = "matrixGrid1";
			this.matrixGrid1.Selectable = false;
			this.matrixGrid1.Selected = false;
			this.matrixGrid1.Size = new System.Drawing.Size(414, 335);
			this.matrixGrid1.TabIndex = 0;
			this.matrixGrid1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.matrixGrid1_Scroll);
			this.matrixGrid1.CellClicked += new MatrixGrid.CellClickedEventHandler(this.matrixGrid1_CellClicked);
			this.matrixGrid1.CellHotTracked += new MatrixGrid.CellHotTrackedEventHandler(this.matrixGrid1_CellHotTracked);
			// 
			// MatrixGridLayout
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.splitContainer3);
			this.DoubleBuffered = true;
			this.Name = "MatrixGridLayout";
			this.Size = new System.Drawing.Size(441, 362);
			this.Load += new System.EventHandler(this.MatrixGridLayout_Load);
			this.TabIndexChanged += new System.EventHandler(this.MatrixGridLayout_TabIndexChanged);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MatrixGridLayout_KeyUp);
			this.SizeChanged += new System.EventHandler(this.MatrixGridLayout_SizeChanged);
			this.ClientSizeChanged += new System.EventHandler(this.MatrixGridLayout_ClientSizeChanged);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer7.Panel1.ResumeLayout(false);
			this.splitContainer7.Panel2.ResumeLayout(false);
			this.splitContainer7.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			this.splitContainer3.Panel2.ResumeLayout(false);
			this.splitContainer3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}

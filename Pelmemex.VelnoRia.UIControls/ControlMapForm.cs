#region Using Directives

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace Pelmemex.VelnoRia.UIControls
{
	/// <summary>
	/// This class implements a miniature map of the control parent class used to
	/// easily scroll around larger views.
	/// </summary>
	public class ControlMapForm : Form
	{
		#region Column Member Variables

		private Color viewWashOutColor = Color.FromArgb( 128, System.Drawing.Color.White );
		private Color viewRectangleColor = System.Drawing.Color.Blue;
		private int	mapWidth = 200;
		private int	mapHeight = 200;
		private float maxFitHeightRatio = 2;
		private int viewRectangleTransparency = 64;

		private static Hashtable formLocations = new Hashtable();

		#endregion Column Member Variables

		#region Local Variables

		private string			locationID;
		private Control			ctrlView;
		private ScrollableControl ctrlParent;
		private Bitmap			bmpView;
		private ToolStripButton	btnCheckState;

		private bool			bFitHeight;

		private Rectangle		rcCanvas;
		private Rectangle		rcControl;
		private Rectangle		rcCanvasVisible;
		private RectangleF		rcVisible;

		private bool			bDragging;

		private System.ComponentModel.IContainer components = null;
		private OverlayPanel	panelOverlay;

		#endregion Local Variables

		#region Public Properties

		/// <summary>
		/// This class is used to implement a hollow panel on top of the map.
		/// </summary>
		public class OverlayPanel : Panel
		{
			public OverlayPanel()
			{
				// Painting the overlay double-buffered avoids flicker when it is invalidated on
				// every drag move.
				this.SetStyle( ControlStyles.UserPaint | 
					ControlStyles.AllPaintingInWmPaint | 
					ControlStyles.OptimizedDoubleBuffer, true );
			}
		}

		/// <summary>
		/// This property is a reference to the control associated with the mini map.
		/// </summary>
		public Control CtrlView
		{
			get { return ctrlView; }
		}

		/// <summary>
		/// This property is a reference to the scrollable control parent.
		/// </summary>
		public ScrollableControl CtrlParent
		{
			get { return ctrlParent; }
		}

		/// <summary>
		/// This property is a bitmap of the control parent.
		/// </summary>
		public Bitmap BmpView
		{
			get { return bmpView; }
		}

		/// <summary>
		/// This property is the color to use when washing out the map.
		/// </summary>
		public System.Drawing.Color ViewWashOutColor
		{
			get { return viewWashOutColor; }
			set { viewWashOutColor = value; }
		}

		/// <summary>
		/// This property is the color to use when drawing the visible rectangle.
		/// </summary>
		public System.Drawing.Color ViewRectangleColor
		{
			get { return viewRectangleColor; }
			set { viewRectangleColor = value; }
		}

		/// <summary>
		/// Returns the Button object controlling this mini map.
		/// </summary>
		public ToolStripButton ControlButton
		{
			get { return btnCheckState; }
			set { btnCheckState = value; }
		}

		/// <summary>
		/// Gets or sets the width of the map.
		/// </summary>
		public int MapWidth
		{
			get { return mapWidth; }
			set { mapWidth = value; }
		}

		/// <summary>
		/// Gets or sets the height of the map.
		/// </summary>
		public int MapHeight
		{
			get { return mapHeight; }
			set { mapHeight = value; }
		}

		/// <summary>
		/// Gets or sets whether the map height follows the height to width ratio of the canvas.
		/// </summary>
		public bool FitHeight
		{
			get { return bFitHeight; }
			set 
			{ 
				bFitHeight = value;
				// Changing this recaptures the map at the current client size. It does not resize
				// the window.
				RefreshMap();
			}
		}

		/// <summary>
		/// Gets or sets the maximum canvas ratio allowed.
		/// </summary>
		public float MaxFitHeightRatio
		{
			get { return maxFitHeightRatio; }
			set { maxFitHeightRatio = value; }
		}

		/// <summary>
		/// Gets or sets how transparent the visible rectangle is (255 = opaque, 0 = clear).
		/// </summary>
		public int ViewRectangleTransparency
		{
			get { return viewRectangleTransparency; }
			set { viewRectangleTransparency = value; }
		}

		#endregion Public Properties

		#region Constructor

		/// <summary>
		/// This is the constructor for the ControlMapForm.
		/// </summary>
		/// <param name="strTitle">title of the map</param>
		/// <param name="strLocationID">ID used to store the map location between sessions</param>
		/// <param name="ctrl">Control to parent</param>
		public ControlMapForm( string strTitle, string strLocationID, Control ctrl )
		{
			InitializeComponent();

			Text = strTitle;
			locationID = strLocationID;

			ctrlView = ctrl;
			if ( ctrlView != null )
			{
				// Scroll tracking only works when the view sits directly in a ScrollableControl.
				// Otherwise ctrlParent stays null and CalculateCoordinates leaves the rectangles
				// unset.
				ctrlParent = ctrlView.Parent as System.Windows.Forms.ScrollableControl;
				if ( ctrlParent != null )
				{
					ctrlParent.Scroll += new ScrollEventHandler(scParent_Event);
					ctrlParent.SizeChanged += new System.EventHandler(scParent_Event);
				}
			}

			this.SetStyle( ControlStyles.UserPaint | 
				ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.OptimizedDoubleBuffer, true );

			// if last saved location, then set it
			if ( !String.IsNullOrEmpty( locationID ) && formLocations.ContainsKey( locationID ) )
			{
				// The saved location is taken out of the table when a form uses it and put back
				// when that form closes. Since the table is static, this lasts only while the
				// process runs and is shared by every map.
				Location = (System.Drawing.Point)formLocations[ locationID ];
				formLocations.Remove( locationID );
			}

			// The window is sized here, but the thumbnail is captured only once the form is shown,
			// because capturing needs the final client size.
			ResizeWindow();
		}

		#endregion Constructor

		#region Event handler Methods

		private void ControlMapForm_Shown(object sender, EventArgs e)
		{
			RefreshMap();
		}

		#endregion Event handler Methods

		#region Public Methods

		/// <summary>
		/// RefreshMap causes the Map to update itself.
		/// </summary>
		public void RefreshMap()
		{
			// The old thumbnail is released first because every refresh makes a new one at the
			// current client size.
			if ( bmpView != null )
				bmpView.Dispose();

			bmpView = null;

			if ( ctrlView == null )
				return;

			Rectangle rcBitmap = new System.Drawing.Rectangle( 0, 0, 
				ctrlView.DisplayRectangle.Width, 
				ctrlView.DisplayRectangle.Height );

			// Creating a Bitmap with zero width or height throws, so an empty view keeps bmpView
			// null, and OnPaintBackground then paints black.
			if ( rcBitmap.IsEmpty )
				return;

			try
			{
				using( Bitmap bmp = new System.Drawing.Bitmap( rcBitmap.Width, rcBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb ) )
				{
					ctrlView.DrawToBitmap( bmp, rcBitmap );
					// The full-size capture is scaled down to the client size. The full-size copy
					// is disposed when the using block ends, and only the thumbnail is kept.
					bmpView = new System.Drawing.Bitmap( bmp, ClientRectangle.Width, ClientRectangle.Height );
					using ( Graphics gr = Graphics.FromImage(bmpView) )
					{
						using( Brush brush = new SolidBrush( viewWashOutColor ) )
						{
							// Painting the translucent wash-out colour over the thumbnail fades it
							// so the visible rectangle stands out.
							gr.FillRectangle( brush, rcBitmap );
						}
					}
				}
			}
			catch
			{
				// If capturing fails for any reason, the map shows as black, but the coordinates
				// are still recalculated so the overlay keeps working.
				bmpView = new System.Drawing.Bitmap( ClientRectangle.Width, ClientRectangle.Height );
				using ( Graphics gr = Graphics.FromImage(bmpView) )
				{
					using( Brush brush = new SolidBrush( Color.Black ) )
					{
						gr.FillRectangle( brush, rcBitmap );
					}
				}
			}

			// This must run after the bitmap step because the scaling uses the current
			// ClientRectangle.
			this.CalculateCoordinates();
			this.Invalidate();
		}

		/// <summary>
		/// This method is used to set critical variables used throughout the painting process.
		/// </summary>
		public void CalculateCoordinates()
		{
			if ( ctrlView == null )
				return;

			if ( ctrlParent == null )
				return;			

			rcCanvas = ctrlParent.DisplayRectangle;
			// AutoScrollPosition reads as negative once scrolled, so subtracting it moves these
			// rectangles into canvas coordinates. Scrolled 300 px right gives X = -300, and a
			// client point at 0 becomes canvas 300.
			rcCanvas.Offset( -ctrlParent.AutoScrollPosition.X, -ctrlParent.AutoScrollPosition.Y );

			rcControl = new System.Drawing.Rectangle( ctrlView.Location, ctrlView.Size );
			rcControl.Offset( -ctrlParent.AutoScrollPosition.X, -ctrlParent.AutoScrollPosition.Y);

			rcCanvasVisible = ctrlParent.ClientRectangle;
			rcCanvasVisible.Offset( -ctrlParent.AutoScrollPosition.X, -ctrlParent.AutoScrollPosition.Y);

			// An empty control gives an empty visible rectangle, so the overlay draws nothing.
			if ( !rcControl.IsEmpty )
			{
				System.Drawing.PointF ptLT = this.CanvasToClient( new System.Drawing.Point( rcCanvasVisible.Left, rcCanvasVisible.Top ) );
				System.Drawing.PointF ptRB = this.CanvasToClient( new System.Drawing.Point( rcCanvasVisible.Right, rcCanvasVisible.Bottom ) );

				rcVisible = new RectangleF( ptLT.X, ptLT.Y, ptRB.X - ptLT.X, ptRB.Y - ptLT.Y );
			}
			else
			{
				rcVisible = new RectangleF();
			}
		}

		/// <summary>
		/// ResizeWindow causes the window to resize based on preset values.
		/// </summary>
		public void ResizeWindow()
		{
			if ( ctrlView == null  )
				return;

			if ( ctrlView.Parent == null )
				return;

			if ( !bFitHeight )
			{
				Width = mapWidth;
				Height = mapHeight;
			}
			else
			{
				if ( ctrlView.Parent.DisplayRectangle.Width > 0 )
				{
					// Map height follows the canvas shape, capped at maxFitHeightRatio. A
					// 1000x3000 canvas gives a ratio of 3, which is capped to 2, so a 200 px wide
					// map is 400 px high.
					float fRatio = (float)ctrlView.Parent.DisplayRectangle.Height / (float)ctrlView.Parent.DisplayRectangle.Width;
					Height = Convert.ToInt32( Width * Math.Min( fRatio, maxFitHeightRatio) );
				}
				else
				{
					Width = mapWidth;
					Height = mapHeight;
				}
			}
		}
		#endregion Public Methods		

		#region Form View Paint Methods

		/// <summary>
		/// Method that paints the visible rectangle.
		/// </summary>
		/// <param name="sender">Object that invoked the Paint event.</param>
		/// <param name="e">Paint Arguments</param>
		private void panelOverlay_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Pen pen = new Pen( viewRectangleColor, 2.0f );
			// The fill uses the configured alpha (0 is clear, 255 is opaque), while the 2 px
			// border uses the opaque colour.
			Brush brush = new SolidBrush( Color.FromArgb( viewRectangleTransparency, viewRectangleColor ) );

			e.Graphics.DrawRectangle( pen, rcVisible.X, rcVisible.Y, rcVisible.Width, rcVisible.Height );
			e.Graphics.FillRectangle( brush, rcVisible.X, rcVisible.Y, rcVisible.Width, rcVisible.Height );

			pen.Dispose();
			brush.Dispose();
        }

		/// <summary>
		/// Method that overrides the default paint background and paints
		/// the map instead.
		/// </summary>
		/// <param name="e">Paint event parameters</param>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			if ( bmpView == null )
			{
				e.Graphics.FillRectangle( System.Drawing.Brushes.Black, this.ClientRectangle );
				return;
			}

			// The thumbnail is stretched to fill the client area, so it still fits if the window
			// size changed since the last refresh.
			e.Graphics.DrawImage( bmpView, this.ClientRectangle, 
				0, 0, bmpView.Width, bmpView.Height, 
				GraphicsUnit.Pixel );
		}

		/// <summary>
		/// Utility cordinate transform method.
		/// </summary>
		/// <param name="pt">point on canvas</param>
		/// <returns>point on canvas in client space</returns>
		private System.Drawing.PointF CanvasToClient( System.Drawing.Point pt )
		{
			if (rcControl.IsEmpty)
			{
				return new PointF(0, 0);
			}

			// Map pixels per control pixel. A 194 px wide client over a 970 px wide control gives
			// 0.2, so canvas X 500 with the control at left 0 lands at map X 100.
			float ratioX = (float)this.ClientRectangle.Width / (float)rcControl.Width;
			float ratioY = (float)this.ClientRectangle.Height / (float)rcControl.Height;

			return new PointF( ( pt.X - rcControl.Left ) * ratioX, ( pt.Y - rcControl.Top ) * ratioY );
		}

		/// <summary>
		/// Utility cordinate transform method.
		/// </summary>
		/// <param name="pt">point in client space</param>
		/// <returns>point on canvas</returns>
		private System.Drawing.Point ClientToCanvas( System.Drawing.Point pt )
		{
			// Both sizes are checked here because either one is used as a divisor below.
			if (rcControl.Width == 0)
			{
				return new Point(0, 0);
			}

			if (rcControl.Height == 0)
			{
				return new Point(0, 0);
			}

			float ratioX = (float)this.ClientRectangle.Width / (float)rcControl.Width;
			float ratioY = (float)this.ClientRectangle.Height / (float)rcControl.Height;

			// Inverse of CanvasToClient. The result is truncated to whole canvas pixels, so it can
			// be off by one pixel.
			return new System.Drawing.Point( (int)( pt.X / ratioX + (float)rcControl.Left ),
				(int)( pt.Y / ratioY + (float)rcControl.Top ) );
		}

		#endregion Form View Paint Methods

		#region Form Events

		/// <summary>
		/// This method handles when the parent scrollable control resizes or the view changes.
		/// </summary>
		/// <param name="sender">object which invoked the event</param>
		/// <param name="e">event parameters</param>
		private void scParent_Event(object sender, System.EventArgs e)
		{
			// if view has resized, recalculate points, invalidate form
			this.CalculateCoordinates();

			// Scrolling and resizing only move the rectangle. The thumbnail is captured again only
			// by RefreshMap.
			panelOverlay.Invalidate();
		}

		/// <summary>
		/// This method handles when the form closes.
		/// </summary>
		/// <param name="sender">object which invoked the event</param>
		/// <param name="e">event parameters</param>
		private void ControlMapForm_FormClosed(object sender, FormClosedEventArgs e) 
		{
			// save last location
			if ( !String.IsNullOrEmpty( locationID ) )
			{
				// Forms with the same ID share one entry, and the form that closes last sets the
				// stored location.
				formLocations[ locationID ] = Location;
			}

			// check button control
			if ( btnCheckState != null )
				btnCheckState.Checked = false;
		}

		/// <summary>
		/// This method handles when the mouse clicks or drags to center the view at mouse position.
		/// </summary>
		/// <param name="sender">object firing this event</param>
		/// <param name="e">the parameters of the event</param>
		private void panelOverlay_MouseDown(object sender, MouseEventArgs e)
		{
			if ( ctrlParent == null )
				return;

			// offset to the top left of the visible extents
			System.Drawing.Point pt = ClientToCanvas( e.Location );
			// Subtracting half the visible size puts the clicked point at the centre of the view.
			// With a 400x300 view and a click that maps to canvas (1000,800), the view scrolls to
			// (800,650).
			pt.Offset( -( rcCanvasVisible.Width / 2 ), -( rcCanvasVisible.Height / 2 ) );

			// The AutoScrollPosition setter takes positive offsets even though the getter returns
			// negative ones, so the canvas point is passed as is.
			ctrlParent.AutoScrollPosition = new System.Drawing.Point( pt.X, pt.Y );

			// update cordinates
			CalculateCoordinates();
			panelOverlay.Invalidate();

			// While this flag is set, MouseMove keeps scrolling the view. MouseUp clears it.
			bDragging = true;
		}

		/// <summary>
		/// This method handles when the mouse button is released.
		/// </summary>
		/// <param name="sender">object firing this event</param>
		/// <param name="e">the parameters of the event</param>
		private void panelOverlay_MouseUp(object sender, MouseEventArgs e)
		{
			bDragging = false;
		}

		/// <summary>
		/// This method handles when the mouse is moved over the control.
		/// </summary>
		/// <param name="sender">object firing this event</param>
		/// <param name="e">the parameters of the event</param>
		private void panelOverlay_MouseMove(object sender, MouseEventArgs e)
		{
			if ( bDragging )
			{
				// offset to the top left of the visible extents
				System.Drawing.Point pt = ClientToCanvas( e.Location );
				pt.Offset( -( rcCanvasVisible.Width / 2 ), -( rcCanvasVisible.Height / 2 ) );

				ctrlParent.AutoScrollPosition = new System.Drawing.Point( pt.X, pt.Y );

				// update cordinates
				CalculateCoordinates();
				panelOverlay.Invalidate();
			}
		}
		#endregion Form Events

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion Dispose

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelOverlay = new OverlayPanel();
			this.SuspendLayout();
			// 
			// panelOverlay
			// 
			this.panelOverlay.BackColor = System.Drawing.Color.Transparent;
			this.panelOverlay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelOverlay.Location = new System.Drawing.Point(0, 0);
			this.panelOverlay.Name = "panelOverlay";
			this.panelOverlay.Size = new System.Drawing.Size(194, 162);
			this.panelOverlay.TabIndex = 0;
			this.panelOverlay.MouseDown +=new MouseEventHandler(panelOverlay_MouseDown);
			this.panelOverlay.MouseMove +=new MouseEventHandler(panelOverlay_MouseMove);
			this.panelOverlay.Paint +=new PaintEventHandler(panelOverlay_Paint);
			this.panelOverlay.MouseUp +=new MouseEventHandler(this.panelOverlay_MouseUp);
			// 
			// ControlMapForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(194, 162);
			this.Controls.Add(this.panelOverlay);
			this.Cursor = System.Windows.Forms.Cursors.Hand;
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ControlMapForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "ControlMapForm";
			this.TopMost = true;
			this.FormClosed +=new System.Windows.Forms.FormClosedEventHandler(this.ControlMapForm_FormClosed);
			this.Shown += new System.EventHandler(this.ControlMapForm_Shown);
			this.ResumeLayout(false);

		}
		#endregion
	}
}

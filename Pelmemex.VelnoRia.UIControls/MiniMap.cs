/*
 * Shows a small map of an image in two forms. MiniMap is an embeddable control drawn at a tenth of
 * the image size. MiniMapDlg is a floating tool window that scales the image to fill its client
 * area and draws a movable rectangle over it. The host pushes a region into that rectangle with
 * SetVisibleArea, and when the widget reports the rectangle was dragged, the form raises
 * VisibleAreaChanged. The rectangle is only created by the Load handler, and listeners added with
 * AddListener get Closing and Closed messages.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Pelmemex.VelnoRia.UIControls
{
	public class NavigationItemChangedEventArgs : EventArgs
	{
		public int Index = 0;
		public string Text = "";
		public Object Object = null;
	}

	public class MiniMap : UserControl
	{
		private System.ComponentModel.Container components = null;
		private ImageWidget imageWidget1;

		public MiniMap()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public void SetImage(Image img)
		{
			// Integer division truncates, so a 1025x768 image gives a 102x76 control; img must not
			// be null because its Width is read before anything else.
			Size = new Size(img.Width/10,img.Height/10);
			imageWidget1.DrawImage = img;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			this.imageWidget1 = new ImageWidget();
			this.SuspendLayout();
			// 
			// imageWidget1
			// 
			this.imageWidget1.AutoScroll = true;
			this.imageWidget1.BackColor = System.Drawing.Color.Transparent;
			this.imageWidget1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.imageWidget1.DrawImage = null;
			this.imageWidget1.EnableDragging = true;
			this.imageWidget1.Location = new System.Drawing.Point(0, 0);
			this.imageWidget1.Name = "imageWidget1";
			this.imageWidget1.ShowOverlay = true;
			this.imageWidget1.Size = new System.Drawing.Size(150, 150);
			this.imageWidget1.TabIndex = 0;
			this.imageWidget1.Zoom = 0F;
			// 
			// MiniMap
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.imageWidget1);
			this.DoubleBuffered = true;
			this.Name = "MiniMap";
			this.ResumeLayout(false);

		}
		#endregion

	}

	public class MiniMapDlg : System.Windows.Forms.Form
	{
		private Image image = null;
		private System.ComponentModel.Container components = null;
		private ImageWidget imageWidget1;
		private ImageWidgetGraphicOverlay visibleOverlay = null;

        /// <summary>
        /// Applied only before the first image is shown, so the widget has a starting area to
        /// compute its Fill zoom from.
        /// </summary>
        public System.Drawing.Size MiniMapSize = new System.Drawing.Size(200, 200);

		public class VisibleAreaChangedEventArgs : EventArgs
		{
			public Rectangle rcVisible;
		}

		public delegate void VisibleAreaChangedEventHandler
			(object sender, VisibleAreaChangedEventArgs args); 

		public event VisibleAreaChangedEventHandler VisibleAreaChanged = null;

		/// <summary>
		/// Builds the event rectangle from the overlay's current location and size; nothing is
		/// raised before the overlay exists or when no handler is attached.
		/// </summary>
		private void OnVisibleAreaChanged()
		{
			VisibleAreaChangedEventArgs e = new VisibleAreaChangedEventArgs();
			if (visibleOverlay != null)
			{
				e.rcVisible = new Rectangle(visibleOverlay.OverlayLocation.X
					,visibleOverlay.OverlayLocation.Y
					,visibleOverlay.OverlaySize.Width
					,visibleOverlay.OverlaySize.Height);

				if (VisibleAreaChanged != null)
				{
					VisibleAreaChanged(this,e); 
				}
			}
		}

		private ArrayList listeners = new ArrayList();

		public enum MiniMapFormMessage 
		{	Closing
		,	Closed
		} ;

		public interface IMiniMapFormListener
		{
			void PostMessage(MiniMapFormMessage msg, Object obj);
		}

		/// <summary>
		/// Compares by reference, so a listener already in the list is not added again and receives
		/// each message only once.
		/// </summary>
		public void AddListener(IMiniMapFormListener listener)
		{
			for (int i=0; i<listeners.Count; i++)
			{
				IMiniMapFormListener key 
					= (IMiniMapFormListener)listeners[i];

				if (key == null)
					continue;

				if (key == listener)
					return;
			}

			listeners.Add(listener);
		}

		/// <summary>
		/// Calls PostMessage on each non-null listener in the order they were added.
		/// </summary>
		private void AdviseListeners(MiniMapFormMessage msg, Object obj)
		{
			for (int i=0; i<listeners.Count; i++)
			{
				IMiniMapFormListener listener 
					= (IMiniMapFormListener)listeners[i];

				if (listener == null)
					continue;

				listener.PostMessage(msg, obj);
			}
		}

		public MiniMapDlg()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        private void CreateVisibleOverlay()
        {
            // Set up the overlay that highlights the portion 
            //	of the bitmap shown in the main window
            visibleOverlay = new ImageWidgetGraphicOverlay();

            visibleOverlay.Movable = true;
            visibleOverlay.Selectable = false;

            visibleOverlay.OverlayColor = Color.SteelBlue;
            visibleOverlay.OverlayColor2 = Color.FromArgb(32, Color.Blue);

            visibleOverlay.OverlayLineWidth = 1;
            visibleOverlay.OverlayLocation = new System.Drawing.Point(0, 0);
            // Placeholder size until the first SetVisibleArea call supplies the real region.
            visibleOverlay.OverlaySize = new System.Drawing.Size(1024, 1024);
            visibleOverlay.OverlayType = ImageWidgetGraphicOverlay.GraphicType.GraphicTypeRect;
            imageWidget1.ImageGraphicOverlays.Add(visibleOverlay);
        }

        /// <summary>
        /// The rectangle is created here, so SetVisibleArea and OnVisibleAreaChanged do nothing
        /// until the form has loaded.
        /// </summary>
        private void MiniMapDlg_Load(object sender, EventArgs e)
        {
            CreateVisibleOverlay();
        }

		/// <summary>
		/// Shrinks the region by 10 in each dimension, so a 300x200 rectangle is drawn as 290x190.
		/// The overlay is marked invalid and the widget refreshed so the change is repainted.
		/// </summary>
		public void SetVisibleArea(Rectangle rc)
		{
			if (visibleOverlay != null)
			{
				visibleOverlay.OverlayLocation = 
					new Point(rc.Left, rc.Top);
				visibleOverlay.OverlaySize = 
					new Size(rc.Width-10,rc.Height-10);
				visibleOverlay.IsInvalidated = true;
				imageWidget1.Refresh();
			}
		}
		public void SetImage(Image img)
		{
			image = img;

			if (image != null)
			{
				// Only the first image resets the form to MiniMapSize; later images start from
				// whatever size the form has then.
				if (imageWidget1.DrawImage == null)
					Size = MiniMapSize;

				imageWidget1.DrawImage = image;
				imageWidget1.Fit = ImageWidget.FitType.Fill;
                
				// Border and title bar size is the form size minus the client size; for example, a
				// 216x239 form with a 200x200 client gives 16x39.
				Size nonClientSize
					= new Size(Size.Width-this.ClientRectangle.Width
						,Size.Height-this.ClientRectangle.Height);

				// Makes the client area match the image at the zoom that Fill chose, plus the
				// borders; a 2000x1500 image at scale 0.1 gives a 200x150 client.
				Size = new Size(
					(int)(image.Width * imageWidget1.ZoomScale())+nonClientSize.Width
					,(int)(image.Height * imageWidget1.ZoomScale())+nonClientSize.Height);
			}			
			else
			{
				Size nonClientSize
					= new Size(Size.Width-this.ClientRectangle.Width
						,Size.Height-this.ClientRectangle.Height);

				// With no image, the form keeps its width and shrinks to its non-client height,
				// leaving only the title bar.
				Size = new Size(Size.Width, nonClientSize.Height);
			}
		}

		private void MiniMapDlg_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			AdviseListeners(MiniMapFormMessage.Closed,this);
		}

		private void MiniMapDlg_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			AdviseListeners(MiniMapFormMessage.Closing,this);
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			this.imageWidget1 = new ImageWidget();
			this.SuspendLayout();
			// 
			// imageWidget1
			// 
			this.imageWidget1.AutoScroll = true;
			this.imageWidget1.BackColor = System.Drawing.Color.Transparent;
			this.imageWidget1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.imageWidget1.DrawImage = null;
			this.imageWidget1.EnableDragging = true;
			this.imageWidget1.EnableZooming = false;
			this.imageWidget1.Fit = Pelmemex.VelnoRia.UIControls.ImageWidget.FitType.Fill;
			this.imageWidget1.HideSelectionOnBitmap = true;
			this.imageWidget1.Location = new System.Drawing.Point(0, 0);
			this.imageWidget1.Name = "imageWidget1";
			this.imageWidget1.ShowOverlay = true;
			this.imageWidget1.Size = new System.Drawing.Size(143, 80);
			this.imageWidget1.TabIndex = 0;
			this.imageWidget1.ToolTipDelayMS = 1000;
			this.imageWidget1.ToolTipOffset = new System.Drawing.Point(50, 50);
			this.imageWidget1.Zoom = 1F;
			this.imageWidget1.OverlayMoved += new Pelmemex.VelnoRia.UIControls.ImageWidget.OverlayMovedEventHandler(this.imageWidget1_OverlayMoved);
			// 
			// MiniMapDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(143, 80);
			this.Controls.Add(this.imageWidget1);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MiniMapDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Map";
			this.TopMost = true;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MiniMapDlg_FormClosed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MiniMapDlg_FormClosing);
            this.Load += new System.EventHandler(this.MiniMapDlg_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void imageWidget1_OverlayMoved(object sender, OverlayMovedEventArgs e)
		{
			// Moves of any other overlay are ignored, so only drags of the visible rectangle reach
			// VisibleAreaChanged.
			if (e.overlay == visibleOverlay && visibleOverlay != null)
			{
				OnVisibleAreaChanged();
			}
		}

		public void ClearOverlays()
		{
			// Removes one overlay per pass, skipping null entries and the visible rectangle, then
			// rescans from the start because removal shifts indices; stops when one overlay is
			// left.
			while (imageWidget1.ImageGraphicOverlays.Count > 1)
			{
				for (int i=0; i<imageWidget1.ImageGraphicOverlays.Count; i++)
				{
					ImageWidgetGraphicOverlay overlay 
						= (ImageWidgetGraphicOverlay)imageWidget1.ImageGraphicOverlays[i];

					if (overlay == null)
						continue;

					if (overlay == visibleOverlay)
						continue;

					imageWidget1.ImageGraphicOverlays.Remove(overlay);
					break;
				}
			}
			imageWidget1.Refresh();
		}

		/// <summary>
		/// Copies only the position and size into a new rectangle, so later changes to the source
		/// overlay are not shown here. Both colours are forced opaque, and because the copy can
		/// neither move nor be selected, it never triggers VisibleAreaChanged.
		/// </summary>
		public void AddSelectedOverlay(ImageWidgetGraphicOverlay overlay)
		{
			ImageWidgetGraphicOverlay selOverlay = new ImageWidgetGraphicOverlay();

			selOverlay.Movable = false;
			selOverlay.Selectable = false;
			selOverlay.IsInvalidated = true;
			selOverlay.OverlayColor = Color.FromArgb(255,overlay.SelectedColor);
			selOverlay.OverlayColor2 = Color.FromArgb(255,overlay.SelectedColor);
			selOverlay.OverlayLineWidth = 1;
			selOverlay.OverlayLocation = overlay.OverlayLocation; 
			selOverlay.OverlaySize = overlay.OverlaySize;
			selOverlay.OverlayType = ImageWidgetGraphicOverlay.GraphicType.GraphicTypeRect;
			imageWidget1.ImageGraphicOverlays.Add(selOverlay);
			imageWidget1.DrawInvalidatedOverlays();
		}
	}

}

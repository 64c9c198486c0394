/*
 * Shows an image at a fixed zoom or fitted to the control, with rectangle or ellipse overlays
 * drawn on top in image coordinates. ZoomScale gives the scale in use, and ImageToClient and
 * ClientToImage convert between image and control pixels with it and the scroll offset. A
 * left-button drag either moves a movable overlay, reporting it through OverlayMoved, or scrolls
 * the view. The mouse wheel changes the zoom.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UIControls
{
	/// <summary>
	/// A rectangle or ellipse drawn over an ImageWidget's image, in image pixels.
	/// </summary>
	public class ImageWidgetGraphicOverlay
	{
		public enum GraphicType { GraphicTypeRect, GraphicTypeEllipse }

		public bool Movable = false;
		public bool Selectable = true;
		public bool Selected = false;
		public bool IsInvalidated = true;
		public Color OverlayColor = Color.Red;
		public Color OverlayColor2 = Color.Transparent;
		public Color SelectedColor = Color.Yellow;
		public int OverlayLineWidth = 1;
		public Point OverlayLocation = Point.Empty;
		public Size OverlaySize = Size.Empty;
		public GraphicType OverlayType = GraphicType.GraphicTypeRect;

		/// <summary>
		/// Bounds is in image pixels; mouse hits are tested against it after the mouse point is
		/// converted with ClientToImage.
		/// </summary>
		public Rectangle Bounds => new Rectangle(OverlayLocation, OverlaySize);
	}

	public class OverlayMovedEventArgs : EventArgs
	{
		public ImageWidgetGraphicOverlay overlay;
	}

	/// <summary>
	/// A scrollable view of one image at a zoom or fitted to the control, with overlays that can
	/// be dragged (reported through OverlayMoved) and dragging/zooming of the view itself.
	/// </summary>
	public class ImageWidget : ScrollableControl
	{
		public enum FitType { None, Fill, FitBoth, FitWidth, FitHeight }

		public delegate void OverlayMovedEventHandler(object sender, OverlayMovedEventArgs e);
		public event OverlayMovedEventHandler OverlayMoved;

		private Image image;
		private float zoom = 1F;
		private FitType fit = FitType.None;
		private ImageWidgetGraphicOverlay dragOverlay;
		private Point dragStart;
		private Point dragOrigin;
		private bool panning;

		public bool EnableDragging { get; set; } = true;
		public bool EnableZooming { get; set; } = true;
		public bool ShowOverlay { get; set; } = true;
		public bool HideSelectionOnBitmap { get; set; }
		public int ToolTipDelayMS { get; set; } = 1000;
		public Point ToolTipOffset { get; set; } = new Point(50, 50);
		public IList ImageGraphicOverlays { get; } = new ArrayList();

		public ImageWidget()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
		}

		public Image DrawImage
		{
			get { return image; }
			set { image = value; UpdateScrollSize(); Invalidate(); }
		}

		/// <summary>Zoom factor (1 = one screen pixel per image pixel); setting it stops fitting.</summary>
		public float Zoom
		{
			get { return zoom; }
			set { zoom = value; fit = FitType.None; UpdateScrollSize(); Invalidate(); }
		}

		public FitType Fit
		{
			get { return fit; }
			set { fit = value; UpdateScrollSize(); Invalidate(); }
		}

		/// <summary>The scale the image is drawn at: the zoom, or the one the fit gives.</summary>
		public float ZoomScale()
		{
			// Without an image there is nothing to fit, so the zoom is returned, or 1 when it is
			// not positive.
			if (image == null || image.Width == 0 || image.Height == 0) return zoom > 0 ? zoom : 1F;
			float sx = (float)ClientSize.Width / image.Width, sy = (float)ClientSize.Height / image.Height;
			switch (fit)
			{
				case FitType.Fill:
				// For example, a 400x300 client and an 800x200 image give sx 0.5 and sy 1.5, so
				// FitBoth draws at 0.5.
				case FitType.FitBoth: return Math.Min(sx, sy);
				case FitType.FitWidth: return sx;
				case FitType.FitHeight: return sy;
			}
			// With no fit set, a zoom that is not positive falls back to fitting both sides.
			return zoom > 0 ? zoom : Math.Min(sx, sy);
		}

		public Point ImageToClient(Point p)
		{
			float s = ZoomScale();
			// AutoScrollPosition is negative when scrolled, so adding it shifts the drawn point up
			// and left; ClientToImage reverses this.
			return new Point((int)(p.X * s) + AutoScrollPosition.X, (int)(p.Y * s) + AutoScrollPosition.Y);
		}

		public Point ClientToImage(Point p)
		{
			float s = ZoomScale();
			return new Point((int)((p.X - AutoScrollPosition.X) / s), (int)((p.Y - AutoScrollPosition.Y) / s));
		}

		public void DrawInvalidatedOverlays()
		{
			// One flagged overlay is enough to repaint the whole control, and OnPaint then clears
			// every flag.
			foreach (ImageWidgetGraphicOverlay o in ImageGraphicOverlays)
				if (o != null && o.IsInvalidated) { Invalidate(); break; }
		}

		private void UpdateScrollSize()
		{
			if (image == null) { AutoScrollMinSize = Size.Empty; return; }
			float s = ZoomScale();
			// A scroll area is set only at a fixed zoom; in a fit mode the image already fits, so
			// no scroll bars are needed.
			AutoScrollMinSize = fit == FitType.None && zoom > 0
				? new Size((int)(image.Width * s), (int)(image.Height * s)) : Size.Empty;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollSize();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (image == null) return;
			float s = ZoomScale();
			// Nearest-neighbour keeps enlarged pixels as sharp blocks instead of blurring them.
			e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			e.Graphics.DrawImage(image, new RectangleF(AutoScrollPosition.X, AutoScrollPosition.Y, image.Width * s, image.Height * s));
			if (!ShowOverlay) return;
			foreach (ImageWidgetGraphicOverlay o in ImageGraphicOverlays)
			{
				if (o == null) continue;
				Point p = ImageToClient(o.OverlayLocation);
				Rectangle rc = new Rectangle(p, new Size((int)(o.OverlaySize.Width * s), (int)(o.OverlaySize.Height * s)));
				Color line = o.Selected && !HideSelectionOnBitmap ? o.SelectedColor : o.OverlayColor;
				// The fill is drawn before the outline; the default fill colour is transparent, so
				// only the outline shows.
				using (Brush b = new SolidBrush(o.OverlayColor2))
				using (Pen pen = new Pen(line, o.OverlayLineWidth))
				{
					if (o.OverlayType == ImageWidgetGraphicOverlay.GraphicType.GraphicTypeEllipse)
					{ e.Graphics.FillEllipse(b, rc); e.Graphics.DrawEllipse(pen, rc); }
					else
					{ e.Graphics.FillRectangle(b, rc); e.Graphics.DrawRectangle(pen, rc); }
				}
				o.IsInvalidated = false;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left) return;
			Point ip = ClientToImage(e.Location);
			dragOverlay = null;
			// The list is searched from the end because later overlays are drawn on top, so the
			// topmost one under the mouse is picked.
			for (int i = ImageGraphicOverlays.Count - 1; i >= 0; i--)
			{
				var o = ImageGraphicOverlays[i] as ImageWidgetGraphicOverlay;
				if (o != null && o.Movable && o.Bounds.Contains(ip)) { dragOverlay = o; dragOrigin = o.OverlayLocation; break; }
			}
			dragStart = e.Location;
			panning = dragOverlay == null && EnableDragging;
			// The offset is stored as a positive value because the AutoScrollPosition setter takes
			// one, although the getter returns it negated.
			if (panning) dragOrigin = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button != MouseButtons.Left) return;
			if (dragOverlay != null)
			{
				float s = ZoomScale();
				// The mouse movement is divided by the scale to turn it into image pixels: at zoom
				// 2, moving 10 pixels moves the overlay 5.
				dragOverlay.OverlayLocation = new Point(dragOrigin.X + (int)((e.X - dragStart.X) / s), dragOrigin.Y + (int)((e.Y - dragStart.Y) / s));
				dragOverlay.IsInvalidated = true;
				Invalidate();
			}
			else if (panning)
				AutoScrollPosition = new Point(dragOrigin.X - (e.X - dragStart.X), dragOrigin.Y - (e.Y - dragStart.Y));
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// A click without movement does not raise OverlayMoved.
			if (dragOverlay != null && dragOverlay.OverlayLocation != dragOrigin)
				OverlayMoved?.Invoke(this, new OverlayMovedEventArgs { overlay = dragOverlay });
			dragOverlay = null;
			panning = false;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (!EnableZooming || image == null) { base.OnMouseWheel(e); return; }
			// Each wheel step scales the current effective scale by 1.25 or 0.8. Setting Zoom
			// leaves any fit mode, so zooming from a fitted view starts at the fitted scale.
			Zoom = ZoomScale() * (e.Delta > 0 ? 1.25F : 0.8F);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
	/// <summary>
	/// The grid editor's view: an image at a zoom in a scrolling panel, with the chamber grid (the
	/// canvas's top entity) drawn over it and edited with the mouse through a Tracker. Viewport
	/// points are the content control's pixels, i.e. image pixels times Zoom.
	/// </summary>
	public class Viewport : Panel
	{
		private float zoom = 1f;
		private Image image;
		private Point panningStart;

		public Viewport()
		{
			AutoScroll = true;
			Content = new ContentControl { Location = Point.Empty };
			Controls.Add(Content);
			Canvas = new Canvas(this);
			Content.Paint += (s, e) => Canvas.Draw(e.Graphics);
			Content.MouseDown += (s, e) => Tracker?.OnMouseDown(e);
			Content.MouseMove += (s, e) => Tracker?.OnMouseMove(e);
			Content.MouseUp += (s, e) => Tracker?.OnMouseUp(e);
			Content.MouseLeave += (s, e) => Tracker?.OnMouseLeave(e);
		}

		public ContentControl Content { get; }
		public Canvas Canvas { get; }
		public Tracker Tracker { get; private set; }
		public Shape Shape { get; set; } = Shape.Rectangle;
		public EditingMode EditingMode { get; set; } = EditingMode.Block;

		public Image Image
		{
			get { return image; }
			set { image = value; UpdateContentSize(); }
		}

		public float Zoom
		{
			get { return zoom; }
			set { zoom = Math.Max(0.01f, value); UpdateContentSize(); }
		}

		/// <summary>Shows a grid or block over the image and starts editing it.</summary>
		public void SetTopGraphicsEntity(Quadrilateral entity)
		{
			Canvas.TopGraphicsEntity = entity;
			entity.Viewport = this;
			if (Shape != Shape.Rectangle)
				entity.SetShape(Shape, true, false);
			Tracker = new Tracker(this);
			Content.Invalidate();
		}

		private void UpdateContentSize()
		{
			Size size = image != null ? new Size((int)(image.Width * zoom), (int)(image.Height * zoom)) : ClientSize;
			Content.Size = size;
			Content.Invalidate();
		}

		public Point ImageToViewport(PointF p) { return new Point((int)Math.Round(p.X * zoom), (int)Math.Round(p.Y * zoom)); }
		public float ImageToViewport(float length) { return length * zoom; }
		public RectangleF ImageToViewport(RectangleF r) { return new RectangleF(r.X * zoom, r.Y * zoom, r.Width * zoom, r.Height * zoom); }
		public PointF ViewportToImage(Point p) { return new PointF(p.X / zoom, p.Y / zoom); }

		public void SetAutoScrollBarPanningInitialOffsets()
		{
			panningStart = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
		}

		/// <summary>Scrolls so that the image point under the drag start follows the mouse.</summary>
		public void SetAutoScrollBarPanningOffsets(PointF startPoint, PointF lastPoint)
		{
			AutoScrollPosition = new Point(panningStart.X - (int)((lastPoint.X - startPoint.X) * zoom), panningStart.Y - (int)((lastPoint.Y - startPoint.Y) * zoom));
		}

		/// <summary>Gives the selected entities the outline shape.</summary>
		public void SetShapeToSelected(Shape shape)
		{
			foreach (GraphicsEntity entity in Canvas.SelectedEntities.ToArray())
			{
				Quadrilateral q = entity as Quadrilateral;
				if (q != null && q.PreviousShape != shape)
					q.SetShape(shape, false, false);
			}
		}
	}

	/// <summary>What the viewport draws: the image, the top entity with its children, and the rubber band.</summary>
	public class Canvas
	{
		private readonly Viewport viewport;

		public Canvas(Viewport viewport) { this.viewport = viewport; }

		public GraphicsEntity TopGraphicsEntity { get; set; }
		public List<GraphicsEntity> SelectedEntities { get; } = new List<GraphicsEntity>();
		public bool DrawSelectionRectangle { get; set; }
		public Rectangle SelectionRectangle { get; set; }

		public void UnselectAll()
		{
			foreach (GraphicsEntity entity in SelectedEntities.ToArray())
				entity.Selected = false;
		}

		/// <summary>Selects the editable entities lying within the rectangle (the rubber band when empty).</summary>
		public void SelectInRectangle(Rectangle rectangle)
		{
			if (rectangle.IsEmpty) rectangle = SelectionRectangle;
			List<GraphicsEntity> candidates = viewport.Tracker?.ActiveGraphicsEntities;
			if (candidates == null) return;
			foreach (GraphicsEntity entity in candidates)
				if (rectangle.Contains(entity.InvalidateRectangle) || (entity is Chamber && rectangle.IntersectsWith(entity.InvalidateRectangle)))
					entity.Selected = true;
		}

		public void Draw(Graphics graphics)
		{
			if (viewport.Image != null)
				graphics.DrawImage(viewport.Image, new RectangleF(0, 0, viewport.Image.Width * viewport.Zoom, viewport.Image.Height * viewport.Zoom));
			TopGraphicsEntity?.Draw(graphics);
			foreach (GraphicsEntity entity in SelectedEntities)
				if (entity != TopGraphicsEntity) entity.DrawTracker(graphics);
			if (DrawSelectionRectangle)
				using (Pen pen = new Pen(Color.Yellow) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
					graphics.DrawRectangle(pen, SelectionRectangle);
		}
	}
}

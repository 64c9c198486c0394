using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
	/// <summary>Outline shapes, ordered by handle count: a lower value has fewer handles.</summary>
	public enum Shape { Rectangle, Quadrilateral, Biquadratic }

	public enum EditingMode { Panning, Grid, Block, Chamber, UniformBilinearQ4, UniformBiquadraticQ9 }

	/// <summary>HitTest results besides handle numbers (1 and up).</summary>
	public enum Reg { Inside = 0, Outside = -1 }

	public delegate void TrackMousePointEventHandler(Point point, EventArgs e);

	/// <summary>A map from design coordinates (-1..1 on each axis) onto handle points.</summary>
	public interface ILagrange
	{
		PointF GetInteriorPoint(PointF Zai);
		void SetShapeFunctions(DotNetMatrix.GeneralMatrix shapeMatrix, int rowIndex, PointF Zai);
		float[,] JacobianMatrix(PointF Zai);
		float[,] InverseOfJacobianMatrix(PointF Zai);
		PointF[] GetTopCurvePoints(int numberOfPoints);
		PointF[] GetRightCurvePoints(int numberOfPoints);
		PointF[] GetBottomCurvePoints(int numberOfPoints);
		PointF[] GetLeftCurvePoints(int numberOfPoints);
	}

	/// <summary>
	/// Something drawn over the image: positions are image pixels, mouse points are the viewport's
	/// (content) pixels. Selection is kept in the viewport's canvas.
	/// </summary>
	public class GraphicsEntity
	{
		private bool selected;

		public GraphicsEntity() { }

		public GraphicsEntity(Viewport viewport) { Viewport = viewport; }

		public virtual Viewport Viewport { get; set; }

		public virtual int PenWidth { get; set; } = 1;

		public bool Selected
		{
			get { return selected; }
			set
			{
				selected = value;
				Canvas canvas = Viewport?.Canvas;
				if (canvas == null) return;
				if (value && !canvas.SelectedEntities.Contains(this)) canvas.SelectedEntities.Add(this);
				if (!value) canvas.SelectedEntities.Remove(this);
			}
		}

		public virtual void Draw(Graphics graphics) { }
		public virtual void DrawTracker(Graphics graphics) { }
		/// <summary>A handle number (1 and up), Reg.Inside or Reg.Outside.</summary>
		public virtual int HitTest(Point point) { return (int)Reg.Outside; }
		public virtual Rectangle InvalidateRectangle { get { return Rectangle.Empty; } }
		public virtual void Move(Point startPoint, Point lastPoint) { }
		public virtual void FinalizeMove(Point startPoint, Point lastPoint) { }
		public virtual void RotateFromParent(PointF parentCenter, float d_angle) { }
		public virtual void FinalizeRotateFromParent(PointF parentCenter, float d_angle) { }
		public virtual Cursor GetHandleCursor(int handle) { return handle > 0 ? Cursors.Cross : Cursors.SizeAll; }
		public virtual void MoveHandleTo(Point point, int handle) { }
		public virtual void FinalizeReshapeOrRotate(Point point, int handle) { }

		protected static PointF Add(PointF a, PointF b) { return new PointF(a.X + b.X, a.Y + b.Y); }
		protected static PointF Subtract(PointF a, PointF b) { return new PointF(a.X - b.X, a.Y - b.Y); }

		/// <summary>The point turned by angle (degrees, clockwise on screen) about center.</summary>
		protected static PointF Rotate(PointF point, float angle, PointF center)
		{
			double r = angle * Math.PI / 180.0, c = Math.Cos(r), s = Math.Sin(r);
			float dx = point.X - center.X, dy = point.Y - center.Y;
			return new PointF(center.X + (float)(c * dx - s * dy), center.Y + (float)(s * dx + c * dy));
		}

		/// <summary>
		/// The offset of the rest position x0 from the material point X, turned by d_angle: the part
		/// of a child's position the parent's rotation carries along (the parent has already placed X).
		/// </summary>
		protected static PointF RotateVectorComponents(PointF X, PointF x0, float d_angle, PointF parentCenter)
		{
			return Rotate(Subtract(x0, X), d_angle, PointF.Empty);
		}

		/// <summary>Whether a viewport point lies in a rectangle given in image pixels.</summary>
		protected bool PointInRectangle(Point point, RectangleF imageRectangle)
		{
			return Viewport != null && Viewport.ImageToViewport(imageRectangle).Contains(point);
		}

		protected void Invalidate(RectangleF imageRectangle)
		{
			if (Viewport?.Content == null) return;
			Rectangle rect = Rectangle.Round(Viewport.ImageToViewport(imageRectangle));
			rect.Inflate(4, 4);
			Viewport.Content.Invalidate(rect);
		}

		protected void DrawRectangle(Graphics graphics, Pen pen, RectangleF imageRectangle)
		{
			if (Viewport == null) return;
			RectangleF r = Viewport.ImageToViewport(imageRectangle);
			graphics.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
		}

		/// <summary>Draws a path given in image pixels.</summary>
		protected void DrawPath(Graphics graphics, Pen pen, GraphicsPath path)
		{
			if (Viewport == null) return;
			using (GraphicsPath p = (GraphicsPath)path.Clone())
			using (Matrix m = new Matrix(Viewport.Zoom, 0, 0, Viewport.Zoom, 0, 0))
			{
				p.Transform(m);
				graphics.DrawPath(pen, p);
			}
		}
	}

	/// <summary>
	/// An outline with handles: 0 the centre, 1..4 the corners (design points (-1,-1), (1,-1),
	/// (1,1), (-1,1)), 5..8 the mid-sides (0,-1), (1,0), (0,1), (-1,0). X holds the material
	/// points, u their offsets (x0 = X + u is the rest position) and x the drawn points, which
	/// differ from x0 while a move, reshape or rotation is previewed. Children are placed from x.
	/// </summary>
	public class Quadrilateral : GraphicsEntity
	{
		protected const float EPSILON = 1e-6f;
		protected const int HandleSize = 6;

		public PointF[] X;
		public PointF[] u;
		public PointF[] x;
		protected PointF du = PointF.Empty;
		private Shape shape = Shape.Rectangle;

		public float Angle { get; set; }
		public float dAngle { get; set; }
		public Color DrawColor { get; set; } = Color.Blue;
		public Shape PreviousShape { get; protected set; } = Shape.Rectangle;

		public int TotalHandles { get { return 9; } }

		/// <summary>Handles in use: centre and corners, plus the mid-sides for a biquadratic outline.</summary>
		public int HandleCount { get { return shape == Shape.Biquadratic ? 9 : 5; } }

		public PointF[] x0
		{
			get
			{
				PointF[] rest = new PointF[TotalHandles];
				for (int i = 0; i < TotalHandles; i++)
					rest[i] = u == null ? X[i] : Add(X[i], u[i]);
				return rest;
			}
		}

		public Quadrilateral() { }

		public Quadrilateral(Viewport viewport) : base(viewport) { }

		/// <summary>Places the material handles of a width 2*halfWidth, height 2*halfHeight outline turned by Angle.</summary>
		protected void SetInitialHandlesMaterialCoordinates(PointF center, float halfWidth, float halfHeight)
		{
			float[] dx = { 0, -1, 1, 1, -1, 0, 1, 0, -1 };
			float[] dy = { 0, -1, -1, 1, 1, -1, 0, 1, 0 };
			for (int i = 0; i < TotalHandles; i++)
				X[i] = Rotate(new PointF(center.X + dx[i] * halfWidth, center.Y + dy[i] * halfHeight), Angle, center);
		}

		/// <summary>The outline through the drawn handles, in image pixels.</summary>
		protected GraphicsPath OutlinePath()
		{
			GraphicsPath path = new GraphicsPath();
			if (shape == Shape.Biquadratic)
			{
				LagrangeQ9 q9 = new LagrangeQ9(x);
				path.AddLines(q9.GetTopCurvePoints(20));
				path.AddLines(q9.GetRightCurvePoints(20));
				path.AddLines(q9.GetBottomCurvePoints(20));
				path.AddLines(q9.GetLeftCurvePoints(20));
			}
			else
				path.AddPolygon(new[] { x[1], x[2], x[3], x[4] });
			path.CloseFigure();
			return path;
		}

		public override void Draw(Graphics graphics)
		{
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			using (Pen pen = new Pen(DrawColor, PenWidth))
			using (GraphicsPath path = OutlinePath())
				DrawPath(graphics, pen, path);
			EditingMode mode = Viewport != null ? Viewport.EditingMode : EditingMode.Grid;
			if (mode == EditingMode.UniformBilinearQ4 || mode == EditingMode.UniformBiquadraticQ9)
				DrawUniformLagrangeInterpolatedChambers(graphics);
			else
			{
				DrawChildElementsReferenceLines(graphics);
				DrawChildElements(graphics);
			}
			if (Selected)
				DrawTracker(graphics);
		}

		/// <summary>Draws the handles in use as small squares.</summary>
		public override void DrawTracker(Graphics graphics)
		{
			if (Viewport == null) return;
			using (Brush brush = new SolidBrush(Color.DodgerBlue))
				for (int i = 1; i < HandleCount; i++)
					graphics.FillRectangle(brush, HandleRectangle(i));
		}

		private Rectangle HandleRectangle(int handle)
		{
			Point p = Viewport.ImageToViewport(x[handle]);
			return new Rectangle(p.X - HandleSize / 2, p.Y - HandleSize / 2, HandleSize, HandleSize);
		}

		public override int HitTest(Point point)
		{
			if (Viewport == null) return (int)Reg.Outside;
			if (Selected)
				for (int i = 1; i < HandleCount; i++)
					if (HandleRectangle(i).Contains(point)) return i;
			using (GraphicsPath path = OutlinePath())
				return path.IsVisible(Viewport.ViewportToImage(point)) ? (int)Reg.Inside : (int)Reg.Outside;
		}

		public override Rectangle InvalidateRectangle
		{
			get
			{
				if (Viewport == null) return Rectangle.Empty;
				using (GraphicsPath path = OutlinePath())
				{
					Rectangle rect = Rectangle.Round(Viewport.ImageToViewport(path.GetBounds()));
					rect.Inflate(HandleSize, HandleSize);
					return rect;
				}
			}
		}

		/// <summary>Drag preview: every handle moves by the drag, in image pixels.</summary>
		public override void Move(Point startPoint, Point lastPoint)
		{
			du = Subtract(Viewport.ViewportToImage(lastPoint), Viewport.ViewportToImage(startPoint));
			PointF[] rest = x0;
			for (int i = 0; i < TotalHandles; i++)
				x[i] = Add(rest[i], du);
			UpdateChildElements(false);
		}

		public override void FinalizeMove(Point startPoint, Point lastPoint)
		{
			du = Subtract(Viewport.ViewportToImage(lastPoint), Viewport.ViewportToImage(startPoint));
			for (int i = 0; i < TotalHandles; i++)
			{
				u[i] = Add(u[i], du);
				x[i] = x0[i];
			}
			du = PointF.Empty;
			UpdateChildElements(true);
		}

		/// <summary>
		/// Reshape preview: a corner or mid-side handle goes to the point; the centre handle (0) is
		/// never offered, so turning is done through Rotate.
		/// </summary>
		public override void MoveHandleTo(Point point, int handle)
		{
			if (handle <= 0 || handle >= TotalHandles) return;
			x[handle] = Viewport.ViewportToImage(point);
			if (shape != Shape.Biquadratic)
				x[0] = new PointF((x[1].X + x[2].X + x[3].X + x[4].X) / 4f, (x[1].Y + x[2].Y + x[3].Y + x[4].Y) / 4f);
			UpdateChildElements(false);
		}

		public override void FinalizeReshapeOrRotate(Point point, int handle)
		{
			MoveHandleTo(point, handle);
			for (int i = 0; i < TotalHandles; i++)
				u[i] = Subtract(x[i], X[i]);
			UpdateChildElements(true);
		}

		/// <summary>Rotation preview by angle (degrees) about the centre.</summary>
		public void Rotate(float angle)
		{
			dAngle = angle;
			PointF[] rest = x0;
			for (int i = 0; i < TotalHandles; i++)
				x[i] = Rotate(rest[i], angle, rest[0]);
			UpdateChildElements(false);
		}

		/// <summary>Commits a rotation by angle (degrees) about the centre into the handles and Angle.</summary>
		public void FinalizeRotate(float angle)
		{
			dAngle = angle;
			PointF[] rest = x0;
			for (int i = 0; i < TotalHandles; i++)
				x[i] = Rotate(rest[i], angle, rest[0]);
			UpdateChildElements(true);
			for (int i = 0; i < TotalHandles; i++)
			{
				X[i] = x[i];
				u[i] = PointF.Empty;
			}
			Angle += angle;
			dAngle = 0f;
		}

		/// <summary>
		/// Takes the new outline shape; handles gained (the mid-sides of a biquadratic outline) start
		/// half way along their sides.
		/// </summary>
		public virtual void SetShape(Shape shape, bool topLevel, bool degenerated)
		{
			PreviousShape = this.shape;
			this.shape = shape;
			if (shape == Shape.Biquadratic && PreviousShape != Shape.Biquadratic)
			{
				int[,] sides = { { 5, 1, 2 }, { 6, 2, 3 }, { 7, 3, 4 }, { 8, 4, 1 } };
				for (int s = 0; s < 4; s++)
				{
					int m = sides[s, 0], a = sides[s, 1], b = sides[s, 2];
					x[m] = new PointF((x[a].X + x[b].X) / 2f, (x[a].Y + x[b].Y) / 2f);
				}
			}
		}

		public virtual void UpdateChildElements(bool finalizingRotate = false, PointF rotationCenter = new PointF()) { }
		protected virtual void SetDesignLocationsForUniformLagrangeInterpolatedMaterialConfiguration(bool unevenColumns) { }
		protected virtual void UpdateChildElementsWithUniformLagrangeInterpolation() { }
		public virtual void ConstrainChamberCenters() { }
		protected virtual void DrawChildElements(Graphics graphics) { }
		protected virtual void DrawChildElementsReferenceLines(Graphics graphics) { }
		protected virtual void DrawUniformLagrangeInterpolatedChambers(Graphics graphics) { }
	}
}

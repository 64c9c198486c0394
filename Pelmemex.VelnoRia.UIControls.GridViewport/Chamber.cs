using DotNetMatrix;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
	/// <summary>
	/// A single chamber whose rest position x0 is the parent-placed center X plus its own offset u;
	/// x is the drawn position and may hold a preview.
	/// </summary>
	public class Chamber : GraphicsEntity
	{
		public int RowIndex { get; set; }
		public int ColumnIndex { get; set; }
		public float Angle { get; set; }     // for expanding in window.
		public float dAngle { get; set; }    // for rotation.

		public SizeF ChamberSize { get; set; }  // Makes it easy to unpack the shape and write XML.

		public PointF DesignCenter { get; set; }
		public PointF UniformDesignCenter { get; set; }

		private PointF X = new PointF(0.0F, 0.0F); // This is the physical material location of teh center.
		private PointF u = new PointF(0.0F, 0.0F);

		// These are for updating the location when parented by the Block.
		// These values mean that it is not rectangular, and it comes from the last time we already drew this locaiton.
		private PointF du = new PointF(0.0F, 0.0F);
		private PointF x = new PointF(0.0F, 0.0F);

		public PointF x0
		{
			get
			{
				return Add(X, u);
			}
		}

		public PointF Center
		{
			get
			{
				// The getter returns the rest position, not the drawn preview position x.
				return x0;  // This is a getter, so we never need to re-render.
			}
			set
			{
				// Setting the center keeps the chamber's own offset u, so an individual drag
				// survives when the block moves it.
				X = value;
				x = x0;  // we only interface with X when specifically using a setter.
				// There is no de-rendering going on with Chambers, because everything is new.
			}
		}

		private Color drawColor = Color.LightGreen;
		public Color DrawColor
		{
			get
			{
				return drawColor;
			}
			set
			{
				drawColor = value;
			}
		}

		private int penWidth = 1;
		public override int PenWidth
		{
			get
			{
				return penWidth;
			}
			set
			{
				penWidth = value;
			}
		}

		private Cursor cursor = Cursors.SizeAll;

		public Chamber() : base()
		{

		}

		public Chamber(int rowIndex, int columnIndex, PointF center, SizeF chamberSize, Viewport viewport) : base(viewport)
		{
			RowIndex = rowIndex;
			ColumnIndex = columnIndex;
			X = center;
			x = x0;
			ChamberSize = chamberSize;
		}
		public override void Draw(Graphics graphics)
		{
			RectangleF chamberRectangle = GetChamberRectangle();

			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			Pen pen = new Pen(DrawColor, (float)PenWidth);
			DrawRectangle(graphics, pen, chamberRectangle);
			pen.Dispose();
		}

		/// <summary>
		/// The tracker is drawn with a pen three times as thick, after which the normal width comes
		/// back.
		/// </summary>
		public override void DrawTracker(Graphics g)
		{
			int penWidth = this.PenWidth;
			this.PenWidth = this.PenWidth * 3;
			this.Draw(g);            
			this.PenWidth = penWidth;
		}
		public override int HitTest(Point point)
		{
			RectangleF chamberRectangle = GetChamberRectangle();

			if (PointInRectangle(point, chamberRectangle))
			{
				return (int)Reg.Inside;
			}

			return (int)Reg.Outside;
		}

		public override Rectangle InvalidateRectangle
		{
			get
			{
				RectangleF bounds = GetChamberRectangle();
				Rectangle rect = Rectangle.Round(bounds);
				// Padding covers the thicker tracker pen drawn along the edge.
				rect.Inflate(4, 4);  // Bigger for the thicker pens.
				return rect;
			}
		}

		/// <summary>
		/// Drag preview: only x moves; u stays as it is until FinalizeMove.
		/// </summary>
		public override void Move(Point startPoint, Point lastPoint)
		{
			PointF viewportStart = Viewport.ViewportToImage(startPoint);
			PointF viewportNext = Viewport.ViewportToImage(lastPoint);

			du = Subtract(viewportNext, viewportStart);

			x = Add(x0, du);

			Invalidate(GetChamberRectangle());
		}

		public override void FinalizeMove(Point startPoint, Point lastPoint)
		{
			PointF viewportStart = Viewport.ViewportToImage(startPoint);
			PointF viewportNext = Viewport.ViewportToImage(lastPoint);

			du = Subtract(viewportNext, viewportStart);

			// The drag displacement, in image coordinates, is added to the stored offset and the
			// preview is cleared.
			u = Add(u, du);

			du = new PointF(0.0F, 0.0F);
			x = x0;
		}

		public override void RotateFromParent(PointF parentCenter, float d_angle)
		{
			PointF vector = new PointF(0.0F, 0.0F);

			vector = RotateVectorComponents(X, x0, d_angle, parentCenter);

			x = Add(X, vector);
		}

		public override void FinalizeRotateFromParent(PointF parentCenter, float d_angle)
		{
			// The offset is replaced, not added to, so repeated rotations do not pile up error.
			u = RotateVectorComponents(X, x0, d_angle, parentCenter);

			// Just to prevent infinite accumulation!
			//    Otherwise fit will be off after hundres or thousands of unity rotations.
			x = x0;
		}

		/// <summary>
		/// Rectangle of ChamberSize centered on the drawn position x; it does not rotate with
		/// Angle.
		/// </summary>
		private RectangleF GetChamberRectangle()
		{
			float dx = this.ChamberSize.Width;
			float dy = this.ChamberSize.Height;

			float x = this.x.X;
			float y = this.x.Y;

			float px1 = x - dx / 2.0F;
			float py1 = y - dy / 2.0F;

			return new RectangleF(
				px1,
				py1,
				dx,
				dy);
		}
	}
}

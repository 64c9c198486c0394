using DotNetMatrix;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
	/// <summary>
	/// Block of chambers laid out on a grid inside a quadrilateral; chamber centers are stored in
	/// unit design coordinates and mapped onto the block outline by Lagrange interpolation.
	/// </summary>
	public class Block : Quadrilateral
	{
		private SizeF blockSize = new SizeF(0.0F, 0.0F);  // This is the initial block size.
		private Chamber[,] chambers;

		public int RowIndex { get; set; }
		public int ColumnIndex { get; set; }
		// These the native dimensions, in chamber units,

		// of the block, if it can be filled by regular rows.
		// Corners will be chopped based on the shape.
		// Ex. maximum sized A96 arrays 2 x 6,

		//     maximum sized A48 arrays is 6 x 8.
		public int NumberOfChamberRows { get; set; }
		public int NumberOfChamberColumns { get; set; }
		public SizeF ChamberSize { get; set; }

    public Chamber[,] Chambers { get { return chambers; } }

		public Chamber this[int row, int column]
		{
			get
			{
				ContrainsIndices(ref row, ref column);

				return chambers[row, column];
			}
			set
			{
				ContrainsIndices(ref row, ref column);

				chambers[row, column] = value;
			}
		}


		public override Viewport Viewport
		{
			get
			{
				return base.Viewport;
			}
			set
			{
				base.Viewport = value;
				for (int i = 0; i < NumberOfChamberRows; i++)
				{
					for (int j = 0; j < NumberOfChamberColumns; j++)
					{
						chambers[i, j].Viewport = this.Viewport;
					}
				}
			}
		}

		// These are the non-warped, desired center, and corners.
		public PointF DesignCenter { get; set; }
		public PointF UniformDesignCenter { get; set; }
		public PointF[] UniformDesignCorners { get; set; }


		/// <summary>
		/// The center is handle 0; setting it shifts every other handle by the same difference and
		/// discards any preview offsets.
		/// </summary>
		public PointF Center
		{
			get
			{
				return Add(X[0], u[0]);   // This is just the center corner handle, with offset.
			}
			set
			{
				PointF newCenter = value;
				PointF diff = Subtract(newCenter, X[0]);
				X[0] = newCenter;
				for (int i = 0; i < TotalHandles; i++)
				{
					if (i > 0)
					{
						X[i] = Add(X[i], diff);
					}
					x[i] = x0[i];
				}
			}
		}

		public SizeF BlockSize
		{
			get
			{
				return blockSize;
			}
			// Resizing rebuilds the initial handle positions around the current center from half
			// the width and height.
			set
			{
				this.blockSize.Width =  value.Width;
				this.blockSize.Height = value.Height;

				float halfWidth = this.blockSize.Width / 2.0F; // Left is negative.
				float halfHeight = this.blockSize.Height / 2.0F; // Up is negative.

				SetInitialHandlesMaterialCoordinates(X[0], halfWidth, halfHeight);
			}
		}

		public Block() : base()
		{

		}

		public Block(int rowIndex,
								 int columnIndex,
								 int numberOfChamberRows,
								 int numberOfChamberColumns,
							  SizeF chamberSize,
								bool initializeChildren,
								 SizeF blockSize,
								PointF center,
								float angle)
		{
			RowIndex = rowIndex;
			ColumnIndex = columnIndex;
			this.blockSize = blockSize;
      Angle = angle;

			NumberOfChamberRows = numberOfChamberRows;
			NumberOfChamberColumns = numberOfChamberColumns;

			// Room for ten handles, the center plus the outline points; only TotalHandles of them
			// are used in the loops.
			X = new PointF[10];      // "Actual physical coordinates for block".
			X[0] = center;         // This is the center.

			float halfWidth = this.blockSize.Width / 2.0F; // Left is negative.
			float halfHeight = this.blockSize.Height / 2.0F; // Up is negative.

			SetInitialHandlesMaterialCoordinates(X[0], halfWidth, halfHeight);

			u = new PointF[TotalHandles];

			x = new PointF[10];
			for (int i = 0; i < TotalHandles; i++)
			{
				x[i] = x0[i];
			}

			ChamberSize = chamberSize;
			// Without child initialization the array is allocated empty; callers must fill every
			// cell, since UpdateChildElements and the Viewport setter access each chamber.
			if (initializeChildren)
			{
				InitializeChildElements();  // We need the X set for this.
			}
			else
			{
				chambers = new Chamber[NumberOfChamberRows, NumberOfChamberColumns];
			}

			DrawColor = Color.Green;
		}

		/// <summary>
		/// Preview only: computes the rotated handle positions into x, leaving X and u untouched
		/// until FinalizeRotateFromParent.
		/// </summary>
		public override void RotateFromParent(PointF parentCenter, float d_angle)
		{
			PointF[] non_parentalDisplacement = new PointF[HandleCount];
			PointF[] newOffset = new PointF[HandleCount];

			for (int i = 0; i < HandleCount; i++)
			{
				// This is the "new" parental offset.
				newOffset[i] = RotateVectorComponents(X[i], x0[i], d_angle, parentCenter);

				if (i == 0)
				{
					non_parentalDisplacement[0] = X[0];
				}
				else
				{
					// Corner handles turn about the block's own center; the handle at index 0 is
					// that center and stays where it is.
					non_parentalDisplacement[i] = Rotate(X[i], d_angle, X[0]); // Rotate these corners with the regular (non parental) part of the vector.
				}

				x[i] = Add(non_parentalDisplacement[i], newOffset[i]);
			}
		}


		/// <summary>
		/// Commits the rotation: the parental part goes into u, the corners in X are rotated for
		/// good, and x is reset to the rest position x0.
		/// </summary>
		public override void FinalizeRotateFromParent(PointF parentCenter, float d_angle)
		{
			for (int i = 0; i < HandleCount; i++)
			{
				u[i] = RotateVectorComponents(X[i], x0[i], d_angle, parentCenter); // This is the non-material displacement.

				if (i != 0)
				{
					X[i] = Rotate(X[i], d_angle, X[0]); // Rotate these corners with the regular (non parental) part of the vector.
				}
				x[i] = x0[i];
			}
		}

			/// <summary>
			/// Maps each chamber's stored design center through the current block handles, then
			/// applies the pending block rotation dAngle about rotationCenter; an empty
			/// rotationCenter means the block's current center x[0].
			/// </summary>
			public override void UpdateChildElements(bool finalizingRotate = false, PointF rotationCenter = new PointF())
		{
			if (rotationCenter.IsEmpty)
			{
				rotationCenter = x[0];
			}

			/*  We need to use a Lagrange interpolation transform mapping to place the child elements.
			 *  The type of interpolation will depend on the border shape, rectangular (via blue handles)
			 *  and supper quadratic (no handles). */

			ILagrange lgrng = null;

			// A biquadratic viewport shape needs the nine-point mapping; every other shape, or no
			// viewport, uses the four-corner mapping.
			if (this.Viewport != null && this.Viewport.Shape == Shape.Biquadratic)
			{
				lgrng = new LagrangeQ9(x);
			}
			else
			{
				lgrng = new LagrangeQ4(x);
			}

			for (int r = 0; r < NumberOfChamberRows; r++)
			{
				for (int c = 0; c < NumberOfChamberColumns; c++)
				{
					PointF dc = chambers[r,c].DesignCenter;
					PointF newCenter = lgrng.GetInteriorPoint(dc);

					// The center has to be set before the rotation, because the rotation works
					// from the chamber's X and x0.
					chambers[r,c].Center = newCenter; // Now the center is correct before rotating the material coordinates.


					if (!finalizingRotate)
					{
						chambers[r, c].RotateFromParent(rotationCenter, dAngle);
					}
					else
					{
						chambers[r, c].FinalizeRotateFromParent(rotationCenter, dAngle);
						// On finalizing, the chamber takes over the block's total angle and its
						// pending rotation is cleared, so the next drag starts from zero.
						chambers[r, c].Angle = this.Angle + dAngle;
						chambers[r, c].dAngle = 0.0f;
					}
				}
			}
		}

		/// <summary>
		/// Clamps out-of-range indices to the nearest edge row or column instead of throwing, so a
		/// bad index silently reaches a border chamber.
		/// </summary>
		private void ContrainsIndices(ref int row, ref int column)
		{
			row = Math.Max(0, row);
			column = Math.Max(0, column);

			row = Math.Min(row, NumberOfChamberRows - 1);
			column = Math.Min(column, NumberOfChamberColumns - 1);
		}

		private void InitializeChildElements()
		{
			/*  We need to use a Lagrange interpolation transform mapping to place the child elements.
			 *  The type of interpolation will depend on the border shape, rectangular (via blue handles)
			 *  and supper quadratic (no handles. */

			ILagrange lgrng = null;

			if (this.Viewport != null && this.Viewport.Shape == Shape.Biquadratic)
			{
				lgrng = new LagrangeQ9(x);
			}
			else
			{
				lgrng = new LagrangeQ4(x);
			}


			chambers = new Chamber[NumberOfChamberRows, NumberOfChamberColumns];

			RectangleF unitCell = CalculateDesignElementUnitCell();

			for (int r = 0; r < NumberOfChamberRows; r++)
			{
				float y =  unitCell.Y + r * unitCell.Height;

				for (int c = 0; c < NumberOfChamberColumns; c++)
				{
					float x = unitCell.X + c * unitCell.Width;
					PointF dc = new PointF( x, y);

					// This happens only when creating the child chambers.
					PointF newCenter = lgrng.GetInteriorPoint(dc);
					Chamber chamber = new Chamber(r, c, newCenter, ChamberSize, this.Viewport);
					chamber.DesignCenter = dc;
					chambers[r, c] = chamber;
				}
			}
		}

		/// <summary>
		/// Returns the first chamber's design position and the design pitch, in unit coordinates
		/// spanning -1..1. For a block 60 wide with chambers 10 wide, cDim.Width is 1/6, so the
		/// first column sits at -5/6; with 6 columns the pitch is 2*(5/6)/5 = 1/3 and the last
		/// column lands at +5/6.
		/// </summary>
		private RectangleF CalculateDesignElementUnitCell()
		{
			// A zero block width or height makes these ratios non-finite, so the block size must
			// be set before chambers are placed.
			SizeF cDim = new SizeF(
				ChamberSize.Width / blockSize.Width,
				ChamberSize.Height / blockSize.Height);

			float lhandXUnit = -1.0F + cDim.Width;
			float lhandYUnit = -1.0F + cDim.Height;

			// With a single column or row the pitch stays zero, which avoids dividing by zero and
			// puts that chamber at -1 + cDim instead of the middle.
			float deltaX_unit = 0.0F;
			if (NumberOfChamberColumns > 1)
			{
				deltaX_unit = 2.0F * (1.0F - cDim.Width) / (NumberOfChamberColumns - 1);
			}
			float deltaY_unit = 0.0F;
			if (NumberOfChamberRows > 1)
			{
				deltaY_unit = 2.0F * (1.0F - cDim.Height) / (NumberOfChamberRows - 1);
			}

			return new RectangleF(lhandXUnit, lhandYUnit, deltaX_unit, deltaY_unit);
		}

		private bool IsDegenerated(Shape shape)
		{
			return shape < this.PreviousShape; // This means that we need to lose handles.
		}

		private void SetupNewShapeHandles(Shape shape, bool topLevel, bool degenerated)
		{
			base.SetShape(shape, topLevel, degenerated);

			// The child elements recall these values.
			if (!topLevel & degenerated)   // as opposed to rectangular.
			{
				//  If we are loosing handles, we most recover the hidden ones.
				// We recover our to a rectangular shape.

				float halfWidth = blockSize.Width / 2.0F; // Left is negative.
				float halfHeight = blockSize.Height / 2.0F; // Up is negative.

				SetInitialHandlesMaterialCoordinates(X[0], halfWidth, halfHeight);
			}

			// This is here to enable "move while undegenerating."
			// We might not move, we just shape change.
			du = new PointF(0.0F, 0.0F);

			for (int i = 0; i < TotalHandles; i++)
			{
				u[i] = Subtract(x[i], X[i]);
			}
		}

		/// <summary>
		/// The degenerated argument is ignored and recomputed from the previous shape.
		/// </summary>
		public override void SetShape(Shape shape, bool topLevel, bool degenerated)
		{
			degenerated = IsDegenerated(shape);

			bool rectangularize = degenerated && shape == Shape.Rectangle;
			float RecordingAngle = 0.0F;
			// The pending rotation is set aside while the handles are rebuilt, then put back as a
			// finalized rotation so the chambers keep the block's angle.
			if (rectangularize)
			{
				RecordingAngle = dAngle;
				dAngle = 0.0f;
			}

			SetupNewShapeHandles(shape, topLevel, degenerated);

			if (rectangularize)
			{
				// We were rectangular all along (just shape loss) but we have Angle.
				// If we don't re-rectangularize our child chambers, when they are combined
				// with our rotation, they will be missing our angle.
				FinalizeRotate(RecordingAngle - Angle);
			}
			else
			{
				bool finalizingRotate = true;
				UpdateChildElements(finalizingRotate);
			}

			if (this.Viewport != null)
			{
				// Assigning the viewport again pushes it down to every chamber.
				Viewport = this.Viewport;  // Kind of odd.
			}

		}

		protected override void DrawChildElements(Graphics graphics)
		{
			for (int i = 0; i < NumberOfChamberRows; i++)
			{
				for (int j = 0; j < NumberOfChamberColumns; j++)
				{
					var chamber = chambers[i, j];

					if (chamber != null)
					{
						chamber.Draw(graphics);
					}
				}
			}
		}

		protected override void DrawChildElementsReferenceLines(Graphics graphics)
		{
			Pen pen = new Pen(this.DrawColor, (float)PenWidth);

			RectangleF unitCell = CalculateDesignElementUnitCell();

			ILagrange lgrng = null;

			if (this.Viewport != null && this.Viewport.Shape == Shape.Biquadratic)
			{
				lgrng = new LagrangeQ9(x);
			}
			else
			{
				lgrng = new LagrangeQ4(x);
			}

			// Each reference line is sampled at 20 points across the full -1..1 design range and
			// drawn as a polyline through the mapping, so it bends with the outline.
			int imageSteps = 20;

			float lambdaStep = 2.0F / (imageSteps - 1);

			for (int c = 0; c < NumberOfChamberColumns; c++)
			{
				float xu = unitCell.X + c * unitCell.Width;

				PointF[] points = new PointF[imageSteps];

				for (int i = 0; i < imageSteps; i++)
				{
					float yu = -1.0F + i * lambdaStep;
					PointF dc = new PointF(xu, yu);

					PointF ic = lgrng.GetInteriorPoint(dc);
					points[i] = ic;
				}

				GraphicsPath path = new GraphicsPath();
				path.AddLines(points);

				DrawPath(graphics, pen, path);
			}

			for (int r = 0; r < NumberOfChamberRows; r++)
			{
				float yu = unitCell.Y + r * unitCell.Height;

				PointF[] points = new PointF[imageSteps];

				for (int i = 0; i < imageSteps; i++)
				{
					float xu = -1.0F + i * lambdaStep;
					PointF dc = new PointF(xu, yu);

					PointF ic = lgrng.GetInteriorPoint(dc);
					points[i] = ic;
				}

				GraphicsPath path = new GraphicsPath();
				path.AddLines(points);

				DrawPath(graphics, pen, path);
			}

			pen.Dispose();
		}
	}
}

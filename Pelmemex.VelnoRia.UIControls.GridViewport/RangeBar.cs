/*
 * Draws a horizontal bar with two sliders that mark a selected sub-range of an integer total
 * range. A mouse press picks the nearer slider, moving the mouse drags it and raises
 * RangeChanging, and releasing it raises RangeChanged. Values are converted to pixels and back
 * with a 4-pixel margin at each end.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
	public delegate void RangeChangedEventHandler(object sender, EventArgs e);

	/// <summary>
	/// A bar from TotalMinimum to TotalMaximum with a selected range between two sliders: dragging
	/// a slider raises RangeChanging, releasing it RangeChanged.
	/// </summary>
	public class RangeBar : Control
	{
		private int rangeMinimum, rangeMaximum = 100;
		/// <summary>
		/// -1 means no drag, 0 means the minimum slider is being dragged and 1 means the maximum
		/// slider.
		/// </summary>
		private int dragging = -1;

		public int TotalMinimum { get; set; }
		public int TotalMaximum { get; set; } = 100;

		public event RangeChangedEventHandler RangeChanged;
		public event RangeChangedEventHandler RangeChanging;

		public RangeBar()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		public int RangeMinimum
		{
			get { return rangeMinimum; }
			// The minimum is clamped between TotalMinimum and the current maximum, so the order of
			// setting matters. To move 0..100 to 150..200, set the maximum first, or else the
			// minimum stops at 100.
			set { rangeMinimum = Math.Max(TotalMinimum, Math.Min(value, rangeMaximum)); Invalidate(); }
		}

		public int RangeMaximum
		{
			get { return rangeMaximum; }
			set { rangeMaximum = Math.Min(TotalMaximum, Math.Max(value, rangeMinimum)); Invalidate(); }
		}

		/// <summary>
		/// For example, with a width of 208 and a total of 0..100, the value 50 maps to 4 + 50 *
		/// 200 / 100 = 104. The long product avoids overflow, and Max(1, ...) avoids dividing by
		/// zero.
		/// </summary>
		private int ToPixel(int value) { return 4 + (int)((long)(value - TotalMinimum) * (Width - 8) / Math.Max(1, TotalMaximum - TotalMinimum)); }
		private int ToValue(int pixel) { return TotalMinimum + (int)((long)(pixel - 4) * (TotalMaximum - TotalMinimum) / Math.Max(1, Width - 8)); }

		protected override void OnPaint(PaintEventArgs e)
		{
			int mid = Height / 2, a = ToPixel(rangeMinimum), b = ToPixel(rangeMaximum);
			e.Graphics.FillRectangle(SystemBrushes.ControlDark, 4, mid - 2, Width - 8, 4);
			e.Graphics.FillRectangle(Brushes.SteelBlue, a, mid - 3, Math.Max(1, b - a), 6);
			e.Graphics.FillRectangle(SystemBrushes.ControlText, a - 3, 2, 6, Height - 4);
			e.Graphics.FillRectangle(SystemBrushes.ControlText, b - 3, 2, 6, Height - 4);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// On a tie the minimum slider is chosen.
			dragging = Math.Abs(e.X - ToPixel(rangeMinimum)) <= Math.Abs(e.X - ToPixel(rangeMaximum)) ? 0 : 1;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (dragging < 0) return;
			// The setters clamp the value, so dragging past the other slider stops at it.
			if (dragging == 0) RangeMinimum = ToValue(e.X); else RangeMaximum = ToValue(e.X);
			RangeChanging?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (dragging < 0) return;
			dragging = -1;
			RangeChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

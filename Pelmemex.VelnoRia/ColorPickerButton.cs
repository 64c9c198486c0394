/*
 * Two WinForms colour controls: a button that paints the chosen colour as a swatch beside a small
 * drop-down arrow, and a borderless pop-up form that lays out fixed colour swatches plus a
 * "More..." button. The pop-up raises ItemClick with the picked colour after hiding itself. Call
 * Initialize before showing the pop-up, because the constructor adds no controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia
{
	/// <summary>A button showing a colour swatch (SelectedColor) with a drop-down arrow.</summary>
	public class ColorPickerButton : Button
	{
		private Color selectedColor = Color.Black;

		public Color SelectedColor
		{
			get { return selectedColor; }
			// Invalidate makes the button repaint, so the swatch shows a new colour at once.
			set { selectedColor = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The swatch is inset 4 px at the top, left and bottom and leaves 16 px on the right
			// for the arrow. For example, a 60x24 button gives a swatch at (4,4) of 40x16.
			// Math.Max keeps both sides at least 1 on very small buttons.
			Rectangle swatch = new Rectangle(4, 4, Math.Max(1, Width - 20), Math.Max(1, Height - 8));
			using (Brush brush = new SolidBrush(selectedColor))
				e.Graphics.FillRectangle(brush, swatch);
			e.Graphics.DrawRectangle(SystemPens.ControlDark, swatch);
			// The arrow is a downward triangle 6 px wide and 3 px high. It starts 12 px from the
			// right edge, just above the vertical centre.
			int ax = Width - 12, ay = Height / 2 - 1;
			e.Graphics.FillPolygon(SystemBrushes.ControlText, new[] { new Point(ax, ay), new Point(ax + 6, ay), new Point(ax + 3, ay + 3) });
		}
	}

	public class ColorPaletteItemClickEventArgs : EventArgs
	{
		public ColorPaletteItemClickEventArgs(Color selectedColor) { SelectedColor = selectedColor; }
		public Color SelectedColor { get; }
	}

	public delegate void ColorPaletteItemClickEventHandler(object sender, ColorPaletteItemClickEventArgs e);

	/// <summary>
	/// A borderless pop-up of colour swatches; clicking one raises ItemClick with its colour and
	/// closes the pop-up, as does leaving it. "More..." picks any colour.
	/// </summary>
	public class ColorPaletteDialog : Form
	{
		private static readonly Color[] palette =
		{
			Color.Black, Color.DimGray, Color.Gray, Color.Silver, Color.White, Color.Maroon, Color.Red, Color.Orange,
			Color.Yellow, Color.Olive, Color.Lime, Color.Green, Color.Teal, Color.Cyan, Color.Blue, Color.Navy,
			Color.Purple, Color.Magenta, Color.Pink, Color.Brown, Color.Gold, Color.SkyBlue, Color.SteelBlue, Color.Violet
		};

		public event ColorPaletteItemClickEventHandler ItemClick;

		public ColorPaletteDialog()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			TopMost = true;
			// Losing focus hides the form rather than closing it, so the same instance can be
			// shown again.
			Deactivate += (s, e) => Hide();
		}

		/// <summary>Builds the swatches.</summary>
		public void Initialize()
		{
			// Clearing first lets Initialize run again without stacking duplicate swatches.
			Controls.Clear();
			const int size = 18, columns = 8;
			for (int i = 0; i < palette.Length; i++)
			{
				Color color = palette[i];
				// Each swatch sits in an 8-column grid of 18 px cells with a 2 px margin. For
				// example, index 10 goes to column 2, row 1, at (38,20).
				Button swatch = new Button { BackColor = color, FlatStyle = FlatStyle.Flat, Size = new Size(size, size), Location = new Point(2 + i % columns * size, 2 + i / columns * size) };
				// color is a fresh local on each pass, so every handler captures its own swatch
				// colour.
				swatch.Click += (s, e) => OnItemClick(color);
				Controls.Add(swatch);
			}
			// This is ceiling division: 24 colours in 8 columns give 3 rows.
			int rows = (palette.Length + columns - 1) / columns;
			Button more = new Button { Text = "More...", Location = new Point(2, 2 + rows * size), Size = new Size(columns * size, 22) };
			more.Click += (s, e) =>
			{
				using (ColorDialog dlg = new ColorDialog { FullOpen = true })
					if (dlg.ShowDialog() == DialogResult.OK) OnItemClick(dlg.Color);
			};
			Controls.Add(more);
			// With 3 rows the client area is 148x82: the grid, the 22 px "More..." button and the
			// margins.
			ClientSize = new Size(columns * size + 4, rows * size + 28);
		}

		/// <summary>Shows the pop-up with its top-left corner at the screen point.</summary>
		public void Show(int x, int y)
		{
			Location = new Point(x, y);
			Show();
			// Activate gives the form focus, so clicking elsewhere raises Deactivate and hides it.
			Activate();
		}

		private void OnItemClick(Color color)
		{
			// Hiding happens before handlers run, so the pop-up is already gone when they react.
			Hide();
			ItemClick?.Invoke(this, new ColorPaletteItemClickEventArgs(color));
		}
	}
}

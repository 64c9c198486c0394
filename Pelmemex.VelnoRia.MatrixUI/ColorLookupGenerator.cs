/*
 * Edits a colour scale and shows a histogram of the valid grid values beneath its colour ramp. The
 * constructor builds the controls, and the public properties read and write those controls
 * directly. OnLoad fills the direction list and, if no colours were supplied, seeds a default
 * spectrum. Callers set Values, the valid bounds and the paths before showing the form. Open and
 * Save convert between the controls and a ColorLookupTableGenerator, while Auto Range fills Min
 * and Max from Values.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.MatrixUI
{
	/// <summary>
	/// The colour-scale editor: table name, range, number of colours, interpolation, direction, the
	/// colours of the ramp and the invalid colour, over a histogram of the grid's values. Schemes
	/// are opened from SysPath/UserPath and saved to UserPath (FilePath is the last one used).
	/// </summary>
	public class ColorLookupGenerator : Form
	{
		/// <summary>
		/// Boxed numbers of any type Convert.ToSingle accepts; both the histogram and Auto Range
		/// read them.
		/// </summary>
		public ArrayList Values = new ArrayList();
		/// <summary>
		/// Values below MinValidValue or above MaxValidValue are left out of the histogram and out
		/// of Auto Range.
		/// </summary>
		public float MinValidValue = float.MinValue;
		public float MaxValidValue = float.MaxValue;
		public string SysPath = "";
		public string UserPath = "";
		public string DirectionString_BiDirectional = "Bi-Directional";
		public string DirectionString_UniDirectional = "Uni-Directional";
		/// <summary>
		/// Colour objects, one per ramp step; ShowColors rebuilds a swatch button for each.
		/// </summary>
		public ArrayList ColorArray = new ArrayList();
		public string FilePath = "";

		private readonly TextBox textName = new TextBox();
		/// <summary>
		/// numColors is narrowed to whole numbers between 2 and 256 in the constructor.
		/// </summary>
		private readonly NumericUpDown numMin = Num(), numMax = Num(), numColors = Num();
		private readonly ComboBox comboInterpolation = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly ComboBox comboDirection = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly Button buttonInvalid = new Button { Text = "Invalid", Width = 60 };
		private readonly FlowLayoutPanel colorPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
		private readonly Panel histogram = new Panel { Dock = DockStyle.Bottom, Height = 120, BackColor = Color.White };

		private static NumericUpDown Num() => new NumericUpDown { DecimalPlaces = 2, Minimum = -1000000, Maximum = 1000000, Width = 80 };

		public ColorLookupGenerator()
		{
			Text = "Color Scale";
			Size = new Size(560, 420);
			StartPosition = FormStartPosition.CenterParent;
			numColors.DecimalPlaces = 0; numColors.Minimum = 2; numColors.Maximum = 256; numColors.Value = 16;
			numMax.Value = 40;
			// The interpolation names are listed in enum order, so a selected index can be cast
			// straight back to ColorTransition.
			comboInterpolation.Items.AddRange(Enum.GetNames(typeof(ColorLookupTableGenerator.ColorTransition)));
			comboInterpolation.SelectedIndex = 0;
			buttonInvalid.BackColor = Color.Black;
			// The invalid colour is held only as this button's BackColor, and ColorInvalid reads
			// it from there.
			buttonInvalid.Click += (s, e) => { Color c; if (PickColor(buttonInvalid.BackColor, out c)) buttonInvalid.BackColor = c; };

			var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 64 };
			top.Controls.AddRange(new Control[] { new Label { Text = "Name", AutoSize = true }, textName,
				new Label { Text = "Min", AutoSize = true }, numMin, new Label { Text = "Max", AutoSize = true }, numMax,
				new Label { Text = "Colors", AutoSize = true }, numColors, comboInterpolation, comboDirection, buttonInvalid });
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var add = new Button { Text = "Add Color" };
			var remove = new Button { Text = "Remove Color" };
			var open = new Button { Text = "Open..." };
			var save = new Button { Text = "Save..." };
			var auto = new Button { Text = "Auto Range" };
			add.Click += (s, e) => { Color c; if (PickColor(Color.White, out c)) { ColorArray.Add(c); ShowColors(); } };
			// At least two colours are always kept; Remove does nothing once only two are left.
			remove.Click += (s, e) => { if (ColorArray.Count > 2) { ColorArray.RemoveAt(ColorArray.Count - 1); ShowColors(); } };
			open.Click += (s, e) => OpenScheme();
			save.Click += (s, e) => SaveScheme();
			auto.Click += (s, e) => AutoRange();
			// Reading the controls before the dialog closes stores the chosen direction in the
			// field, so it survives after the combo box is gone.
			ok.Click += (s, e) => ReadControls();
			buttons.Controls.AddRange(new Control[] { cancel, ok, save, open, auto, remove, add });
			histogram.Paint += Histogram_Paint;
			// The Fill panel is added first so that it takes the space left after the docked top,
			// histogram and button panels are laid out.
			Controls.Add(colorPanel);
			Controls.Add(histogram);
			Controls.Add(top);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string TableName { get => textName.Text; set => textName.Text = value; }
		/// <summary>
		/// The setters clamp to the control's range rather than throwing: a MinValue of -5e6
		/// becomes -1,000,000.
		/// </summary>
		public float MinValue { get => (float)numMin.Value; set => numMin.Value = Clamp(value, numMin); }
		public float MaxValue { get => (float)numMax.Value; set => numMax.Value = Clamp(value, numMax); }
		/// <summary>
		/// NumberOfColors is clamped to 2..256, so setting 300 gives 256.
		/// </summary>
		public int NumberOfColors { get => (int)numColors.Value; set => numColors.Value = Clamp(value, numColors); }
		public Color ColorInvalid { get => buttonInvalid.BackColor; set => buttonInvalid.BackColor = value; }

		public ColorLookupTableGenerator.ColorTransition InterpolationMode
		{
			get => (ColorLookupTableGenerator.ColorTransition)comboInterpolation.SelectedIndex;
			set => comboInterpolation.SelectedIndex = (int)value;
		}

		private ColorLookupTableGenerator.Direction direction;
		public ColorLookupTableGenerator.Direction Direction
		{
			// The combo box stays empty until OnLoad, so before then the stored field is returned.
			// Its index is cast straight to Direction, so its item order (uni, then bi) must match
			// the enum's order.
			get => comboDirection.SelectedIndex < 0 ? direction : (ColorLookupTableGenerator.Direction)comboDirection.SelectedIndex;
			set { direction = value; if (comboDirection.Items.Count > 0) comboDirection.SelectedIndex = (int)value; }
		}

		private static decimal Clamp(float v, NumericUpDown n) => Math.Max(n.Minimum, Math.Min(n.Maximum, (decimal)v));

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Adding the direction strings here rather than in the constructor lets a caller
			// replace them before the form loads.
			comboDirection.Items.AddRange(new object[] { DirectionString_UniDirectional, DirectionString_BiDirectional });
			comboDirection.SelectedIndex = (int)direction;
			if (ColorArray.Count == 0)
			{
				// The default spectrum is built in the direction already chosen, so the direction
				// must be set before the form is shown.
				var def = new ColorLookupTableGenerator { DataDirection = direction };
				def.CreateDefaultSpectrum();
				foreach (ColorLookupTableGenerator.SerializableColor sc in def.ColorArray) ColorArray.Add(sc.color);
			}
			ShowColors();
		}

		private static bool PickColor(Color start, out Color picked)
		{
			using (var dlg = new ColorDialog { Color = start, FullOpen = true })
			{
				// picked is always assigned, but it should only be used when this returns true.
				bool ok = dlg.ShowDialog() == DialogResult.OK;
				picked = dlg.Color;
				return ok;
			}
		}

		private void ShowColors()
		{
			colorPanel.Controls.Clear();
			for (int i = 0; i < ColorArray.Count; i++)
			{
				// A copy of the loop variable is taken so that each swatch's handler edits its own
				// slot in ColorArray.
				int index = i;
				var b = new Button { Width = 40, Height = 40, BackColor = (Color)ColorArray[i], FlatStyle = FlatStyle.Flat };
				b.Click += (s, e) => { Color c; if (PickColor((Color)ColorArray[index], out c)) { ColorArray[index] = c; b.BackColor = c; } };
				colorPanel.Controls.Add(b);
			}
			histogram.Invalidate();
		}

		private void ReadControls()
		{
			direction = Direction;
		}

		/// <summary>Range of the valid values; bi-directional scales take the largest magnitude.</summary>
		private void AutoRange()
		{
			// Min and Max are computed from the same values, bounds and direction the histogram
			// uses, so a bi-directional scale gets a range symmetric around zero.
			var calc = new Utils.AutoSelectValueRangeDlg { Values = Values, MinValidValue = MinValidValue, MaxValidValue = MaxValidValue, Direction = Direction };
			MinValue = calc.MinValue;
			MaxValue = calc.MaxValue;
			histogram.Invalidate();
		}

		private ColorLookupTableGenerator ToTable()
		{
			var table = new ColorLookupTableGenerator
			{
				TableName = TableName, MinValue = MinValue, MaxValue = MaxValue, NumberOfColors = NumberOfColors,
				Interpolation = InterpolationMode, DataDirection = Direction, InvalidColor = ColorInvalid
			};
			foreach (Color c in ColorArray) table.ColorArray.Add(new ColorLookupTableGenerator.SerializableColor(c));
			return table;
		}

		private void OpenScheme()
		{
			// Opening starts in UserPath when that folder exists and falls back to SysPath
			// otherwise.
			using (var dlg = new OpenFileDialog { Filter = "Color schemes (*.xml)|*.xml", InitialDirectory = Directory.Exists(UserPath) ? UserPath : SysPath })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				ColorLookupTableGenerator table = ColorLookupTableGenerator.ReadFromFile(dlg.FileName);
				// A file that cannot be read leaves every control and FilePath unchanged.
				if (table == null) return;
				FilePath = dlg.FileName;
				TableName = table.TableName; MinValue = table.MinValue; MaxValue = table.MaxValue; NumberOfColors = table.NumberOfColors;
				InterpolationMode = table.Interpolation; Direction = table.DataDirection; ColorInvalid = table.InvalidColor;
				// The loaded colours replace the list entirely, and ShowColors then rebuilds the
				// swatches from the new list.
				ColorArray = new ArrayList();
				foreach (ColorLookupTableGenerator.SerializableColor sc in table.ColorArray) ColorArray.Add(sc.color);
				ShowColors();
			}
		}

		private void SaveScheme()
		{
			using (var dlg = new SaveFileDialog { Filter = "Color schemes (*.xml)|*.xml", InitialDirectory = UserPath, FileName = TableName + ".xml" })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				// FilePath changes only when SaveToFile reports success.
				if (ToTable().SaveToFile(dlg.FileName)) FilePath = dlg.FileName;
			}
		}

		private void Histogram_Paint(object sender, PaintEventArgs e)
		{
			if (Values == null || Values.Count == 0) return;
			float min = float.MaxValue, max = float.MinValue;
			foreach (object o in Values)
			{
				float v = Convert.ToSingle(o);
				if (v < MinValidValue || v > MaxValidValue) continue;
				min = Math.Min(min, v); max = Math.Max(max, v);
			}
			if (min > max) return;
			// Each bin is 4 pixels wide, 3 drawn and 1 gap. For example, 400 pixels gives 100
			// bins.
			int bins = Math.Max(1, histogram.Width / 4);
			int[] counts = new int[bins];
			foreach (object o in Values)
			{
				float v = Convert.ToSingle(o);
				if (v < MinValidValue || v > MaxValidValue) continue;
				// With min 0, max 10 and 100 bins, v = 10 gives 100, which is clamped to bin 99.
				// If every value is equal, all of them go to bin 0.
				counts[max > min ? Math.Min(bins - 1, (int)((v - min) / (max - min) * bins)) : 0]++;
			}
			// Starting at 1 keeps the height division defined when every bin is empty.
			int top = 1;
			foreach (int c in counts) top = Math.Max(top, c);
			for (int i = 0; i < bins; i++)
			{
				// Bars are scaled so the tallest bin fills the panel height minus a 4-pixel
				// margin.
				int h = counts[i] * (histogram.Height - 4) / top;
				e.Graphics.FillRectangle(Brushes.SteelBlue, i * 4, histogram.Height - h, 3, h);
			}
		}
	}
}

/*
 * Holds three small tools for the grid views. Preferences is a dialog for the grid line colour,
 * the selection colour and whether grid lines show. CustomOrderForm lets the user reorder a
 * MatrixGridLayout's columns or rows, writes the order back and asks the layout to redraw.
 * AutoSelectValueRangeDlg has no UI: it works out a value range from data for a colour table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.MatrixUI.Configuration
{
	/// <summary>
	/// The grid preferences: grid line colour, selection colour and whether grid lines show.
	/// </summary>
	public class Preferences : Form
	{
		/// <summary>
		/// Public fields that the caller sets before showing the dialog and reads back after OK;
		/// the colour pickers write them directly.
		/// </summary>
		public Color colorGrid = Color.Gray;
		public Color colorSelection = Color.Red;
		private readonly CheckBox checkShowGrid = new CheckBox { Text = "Show grid lines", AutoSize = true };

		public bool ShowGrid { get => checkShowGrid.Checked; set => checkShowGrid.Checked = value; }

		public Preferences()
		{
			Text = "Preferences";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(260, 130);
			var grid = new Button { Text = "Grid color...", Width = 110 };
			var sel = new Button { Text = "Selection color...", Width = 110 };
			// The field is passed by ref so that Pick updates it in place as well as colouring the
			// button.
			grid.Click += (s, e) => Pick(ref colorGrid, grid);
			sel.Click += (s, e) => Pick(ref colorSelection, sel);
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
			panel.Controls.AddRange(new Control[] { checkShowGrid, grid, sel, ok, cancel });
			panel.SetFlowBreak(checkShowGrid, true);
			panel.SetFlowBreak(sel, true);
			Controls.Add(panel);
			AcceptButton = ok;
			CancelButton = cancel;
			// Button colours are applied on Load, so values set after construction are still
			// shown.
			Load += (s, e) => { grid.BackColor = colorGrid; sel.BackColor = colorSelection; };
		}

		private void Pick(ref Color color, Button button)
		{
			using (var dlg = new ColorDialog { Color = color })
			{
				if (dlg.ShowDialog(this) == DialogResult.OK) { color = dlg.Color; button.BackColor = color; }
			}
		}
	}

	/// <summary>
	/// Reorders the columns or rows of a grid: the names in their current order, moved up and
	/// down; Apply sets the grid's order and raises ChangeApplied, Reset returns to the natural order.
	/// </summary>
	public class CustomOrderForm : Form
	{
		public enum OrderType { Columns, Rows }

		public event EventHandler ChangeApplied;

		/// <summary>
		/// The layout whose order lists and flags this form reads in Fill and writes in Apply.
		/// </summary>
		private readonly MatrixGridLayout layout;
		private readonly OrderType type;
		private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

		private class Item
		{
			/// <summary>
			/// Index is the column or row position in the grid; Name is only what the list shows.
			/// </summary>
			public int Index; public string Name;
			public override string ToString() => Name;
		}

		public CustomOrderForm(MatrixGridLayout layout, OrderType type, string header)
		{
			this.layout = layout;
			this.type = type;
			Text = header;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(220, 300);
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 80, FlowDirection = FlowDirection.TopDown };
			var up = new Button { Text = "Up" };
			var down = new Button { Text = "Down" };
			var apply = new Button { Text = "Apply" };
			var reset = new Button { Text = "Reset" };
			up.Click += (s, e) => Move(-1);
			down.Click += (s, e) => Move(1);
			apply.Click += (s, e) => Apply(true);
			reset.Click += (s, e) => Apply(false);
			buttons.Controls.AddRange(new Control[] { up, down, apply, reset });
			Controls.Add(list);
			Controls.Add(buttons);
			// The list is filled once from the layout's current state, and again only after a
			// Reset.
			Fill();
		}

		private bool Columns => type == OrderType.Columns;

		private void Fill()
		{
			list.Items.Clear();
			int count = Columns ? layout.MatrixSize.Width : layout.MatrixSize.Height;
			bool ordered = Columns ? layout.UseOrderedCols : layout.UseOrderedRows;
			List<int> order = Columns ? layout.OrderedCols : layout.OrderedRows;
			var names = Columns ? layout.ColumnNames : layout.RowNames;
			var indices = new List<int>();
			if (ordered && order != null) indices.AddRange(order);
			// Saved positions come first, then every missing position is appended in natural
			// order. For example, with 4 columns and a saved order of [2, 0], the list is 2, 0, 1,
			// 3.
			for (int i = 0; i < count; i++) if (!indices.Contains(i)) indices.Add(i);
			foreach (int i in indices)
				list.Items.Add(new Item { Index = i, Name = names != null && names[i] != null ? names[i].ToString() : (i + 1).ToString() });
		}

		private void Move(int step)
		{
			int i = list.SelectedIndex, j = i + step;
			// A move past either end, or with nothing selected, is ignored.
			if (i < 0 || j < 0 || j >= list.Items.Count) return;
			object item = list.Items[i];
			list.Items.RemoveAt(i);
			list.Items.Insert(j, item);
			list.SelectedIndex = j;
		}

		private void Apply(bool ordered)
		{
			var order = new List<int>();
			foreach (Item item in list.Items) order.Add(item.Index);
			// The order is stored even on Reset; only the Use flag is turned off.
			if (Columns) { layout.OrderedCols = order; layout.UseOrderedCols = ordered; }
			else { layout.OrderedRows = order; layout.UseOrderedRows = ordered; }
			// With the flag off, Fill ignores the saved order, so the list returns to 0..n-1.
			if (!ordered) Fill();
			// The headers must be laid out before the grid is refreshed, and listeners are told
			// only after both are done.
			layout.LayoutHeaders();
			layout.RefreshGrid();
			ChangeApplied?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace Pelmemex.VelnoRia.MatrixUI.Utils
{
	/// <summary>
	/// Finds a value range for a colour table from the data: the smallest and largest of the valid
	/// values; for a bi-directional table the range is symmetric around zero.
	/// </summary>
	public class AutoSelectValueRangeDlg
	{
		public System.Collections.ArrayList Values = new System.Collections.ArrayList();
		public float MinValidValue = float.MinValue;
		public float MaxValidValue = float.MaxValue;
		public ColorLookupTableGenerator.Direction Direction;

		/// <summary>
		/// Each property runs the whole scan again, so reading both scans Values twice.
		/// </summary>
		public float MinValue => Range().Item1;
		public float MaxValue => Range().Item2;

		private Tuple<float, float> Range()
		{
			float min = float.MaxValue, max = float.MinValue;
			foreach (object o in Values)
			{
				float v = Convert.ToSingle(o);
				// NaN values and values outside the valid bounds are skipped.
				if (float.IsNaN(v) || v < MinValidValue || v > MaxValidValue) continue;
				min = Math.Min(min, v);
				max = Math.Max(max, v);
			}
			// If no value is left, the valid bounds themselves are returned.
			if (min > max) return Tuple.Create(MinValidValue, MaxValidValue);
			if (Direction == ColorLookupTableGenerator.Direction.Bi_Directional)
			{
				// For example, min -3 and max 5 give -5..5.
				float m = Math.Max(Math.Abs(min), Math.Abs(max));
				return Tuple.Create(-m, m);
			}
			return Tuple.Create(min, max);
		}
	}
}

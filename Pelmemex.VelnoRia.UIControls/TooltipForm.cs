using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UIControls
{
	/// <summary>
	/// Controls whose items fill a TooltipForm with their own details.
	/// </summary>
	public interface ICustomTooltip
	{
		void PopulateTooltipControl(TooltipForm form);
	}

	/// <summary>
	/// A tooltip window with an image and a list of lines. Once the mouse rests on one of the added
	/// controls for TipDelayMS, UpdateTooltip asks the owner to fill it, and it shows at the cursor
	/// plus Offset when it holds anything. Moving or leaving hides it.
	/// </summary>
	public class TooltipForm : Form
	{
		public class TooltipUpdateEventArgs : EventArgs
		{
			public object sender;
		}
		public delegate void TooltipUpdateEventHandler(object sender, TooltipUpdateEventArgs e);
		public event TooltipUpdateEventHandler UpdateTooltip;

		private readonly Timer timer = new Timer();
		private readonly PictureBox pictureBox = new PictureBox();
		private Control hovered;
		private Point lastMouse;

		public Point Offset = new Point(20, 20);
		public ListBox TipListBox { get; } = new ListBox();

		public TooltipForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			BackColor = SystemColors.Info;
			pictureBox.Dock = DockStyle.Top;
			pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
			TipListBox.Dock = DockStyle.Fill;
			TipListBox.BorderStyle = BorderStyle.None;
			TipListBox.BackColor = SystemColors.Info;
			Controls.Add(TipListBox);
			Controls.Add(pictureBox);
			timer.Interval = 1000;
			timer.Tick += Timer_Tick;
		}

		public int TipDelayMS { get => timer.Interval; set => timer.Interval = Math.Max(1, value); }

		public Image TipImage { get => pictureBox.Image; set => pictureBox.Image = value; }

		public void AddControl(Control control)
		{
			control.MouseMove += (s, e) =>
			{
				if (e.Location == lastMouse && hovered == control) return;
				lastMouse = e.Location;
				hovered = control;
				Hide();
				timer.Stop();
				timer.Start();
			};
			control.MouseLeave += (s, e) => { timer.Stop(); hovered = null; Hide(); };
		}

		public void ClearTooltip()
		{
			TipListBox.Items.Clear();
			TipImage = null;
		}

		private void Timer_Tick(object s, EventArgs e)
		{
			timer.Stop();
			if (hovered == null) return;
			UpdateTooltip?.Invoke(this, new TooltipUpdateEventArgs { sender = hovered });
			if (TipListBox.Items.Count == 0 && TipImage == null) return;
			int width = Math.Max(TipImage?.Width ?? 0, 200);
			Size = new Size(width, (TipImage?.Height ?? 0) + TipListBox.ItemHeight * (TipListBox.Items.Count + 1));
			Location = Cursor.Position + new Size(Offset);
			Show();
		}
	}

	/// <summary>
	/// A one-line tooltip: the owner sets TipText from UpdateTooltip, given the mouse position in
	/// the control's coordinates. An empty text shows nothing.
	/// </summary>
	public class SingleTooltipForm
	{
		public class TooltipUpdateEventArgs : EventArgs
		{
			public Point mouseLocation;
		}
		public delegate void TooltipUpdateEventHandler(object sender, TooltipUpdateEventArgs e);
		public event TooltipUpdateEventHandler UpdateTooltip;

		private readonly ToolTip tip = new ToolTip();
		private readonly Timer timer = new Timer();
		private Control hovered;
		private Point lastMouse;

		public Point Offset = new Point(20, 20);
		public string TipText = string.Empty;

		public SingleTooltipForm()
		{
			timer.Tick += Timer_Tick;
			timer.Interval = 500;
		}

		public int TipDelayMS { get => timer.Interval; set => timer.Interval = Math.Max(1, value); }

		public void AddControl(Control control)
		{
			control.MouseMove += (s, e) =>
			{
				if (e.Location == lastMouse && hovered == control) return;
				lastMouse = e.Location;
				hovered = control;
				tip.Hide(control);
				timer.Stop();
				timer.Start();
			};
			control.MouseLeave += (s, e) => { timer.Stop(); tip.Hide(control); hovered = null; };
		}

		private void Timer_Tick(object s, EventArgs e)
		{
			timer.Stop();
			if (hovered == null) return;
			UpdateTooltip?.Invoke(this, new TooltipUpdateEventArgs { mouseLocation = lastMouse });
			if (!string.IsNullOrEmpty(TipText))
				tip.Show(TipText, hovered, lastMouse.X + Offset.X, lastMouse.Y + Offset.Y);
		}
	}
}

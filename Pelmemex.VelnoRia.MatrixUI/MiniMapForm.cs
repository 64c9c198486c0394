using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.MatrixUI
{
	/// <summary>
	/// Receives the Closing and Closed messages of a MiniMapForm.
	/// </summary>
	public interface IMiniMapFormListener
	{
		void PostMessage(MiniMapForm.MiniMapFormMessage msg, object obj);
	}

	/// <summary>
	/// The "Map" tool window of MatrixGridUI: a MatrixGridMiniMap of the whole grid.
	/// </summary>
	public class MiniMapForm : Form
	{
		public enum MiniMapFormMessage { Closing, Closed }

		private ArrayList listeners = new ArrayList();

		public MatrixGridMiniMap MiniMapCtrl { get; } = new MatrixGridMiniMap();

		public MiniMapForm()
		{
			MiniMapCtrl.Dock = DockStyle.Fill;
			Controls.Add(MiniMapCtrl);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Text = "Map";
			TopMost = true;
			FormClosing += (s, e) => AdviseListeners(MiniMapFormMessage.Closing, this);
			FormClosed += (s, e) => AdviseListeners(MiniMapFormMessage.Closed, this);
		}

		public void AddListener(IMiniMapFormListener listener)
		{
			if (!listeners.Contains(listener))
				listeners.Add(listener);
		}

		private void AdviseListeners(MiniMapFormMessage msg, object obj)
		{
			foreach (IMiniMapFormListener listener in listeners)
				if (listener != null)
					listener.PostMessage(msg, obj);
		}

		/// <summary>
		/// Sizes the client area to the map's preferred size (the grid's aspect within MiniMapSize).
		/// </summary>
		public void AdjustSize()
		{
			ClientSize = MiniMapCtrl.GetPreferredSize(MiniMapCtrl.MiniMapSize);
		}
	}
}

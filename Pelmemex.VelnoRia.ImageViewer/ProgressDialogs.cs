/*
 * Shows modal progress for a background job. LoadFileProgressDialog holds a caption, a bar and a
 * Cancel button, and CompressFilesProgressDialog adds elapsed and remaining time labels to the
 * same button row. The owner sets BackgroundWorker and pushes ProgressPercentage and the texts
 * from its progress handler. Cancel only asks that worker to stop, and with no control box the
 * owner must close the dialog.
 */
namespace Pelmemex.VelnoRia.ImageViewer
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Modal progress of a background job: a caption, a bar and Cancel, which asks the worker to
    /// stop. The job's owner closes it.
    /// </summary>
    public class LoadFileProgressDialog : Form
    {
        protected readonly Label caption = new Label { Dock = DockStyle.Top, Height = 20 };
        protected readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top, Height = 20 };
        /// <summary>
        /// Flows right to left, so the first control added, Cancel, sits at the right edge and
        /// later controls line up to its left.
        /// </summary>
        protected readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };

        public LoadFileProgressDialog()
        {
            Text = "Loading";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 80);
            Button cancel = new Button { Text = "Cancel" };
            // CancelAsync is called only when a worker is set and supports cancellation. The
            // worker must check CancellationPending itself, and the dialog stays open.
            cancel.Click += (s, e) => { if (BackgroundWorker != null && BackgroundWorker.WorkerSupportsCancellation) BackgroundWorker.CancelAsync(); };
            panel.Controls.Add(cancel);
            // Docked controls are laid out starting from the last one added, so caption takes the
            // top edge, bar goes just under it and panel fills the rest.
            Controls.Add(panel);
            Controls.Add(bar);
            Controls.Add(caption);
        }

        public BackgroundWorker BackgroundWorker { get; set; }

        public int ProgressPercentage
        {
            get { return bar.Value; }
            // Clamped because ProgressBar.Value throws outside its 0 to 100 default range, so 130
            // shows as 100 and -5 as 0.
            set { bar.Value = System.Math.Max(0, System.Math.Min(100, value)); }
        }

        public string CompressingImageFiles
        {
            get { return caption.Text; }
            set { caption.Text = value; }
        }
    }

    /// <summary>The save/merge progress: the load progress plus the time elapsed and remaining.</summary>
    public class CompressFilesProgressDialog : LoadFileProgressDialog
    {
        private readonly Label elapsed = new Label { AutoSize = true };
        private readonly Label remaining = new Label { AutoSize = true };

        public CompressFilesProgressDialog()
        {
            Text = "Saving";
            // Added after Cancel, so the row reads elapsed, remaining, Cancel from left to right.
            panel.Controls.Add(remaining);
            panel.Controls.Add(elapsed);
        }

        public string TimeElapsed
        {
            get { return elapsed.Text; }
            set { elapsed.Text = value; }
        }

        public string TimeRemaining
        {
            get { return remaining.Text; }
            set { remaining.Text = value; }
        }
    }
}

/*
 * Two wizard pages for the run itself. ChipRunPage sums up the chip run held in the GUI
 * environment and offers Start and Abort. While the run goes on, the main window pushes activity,
 * progress, times, exposure and analysis text into it. FinishPage reports how the run ended and
 * offers either ejecting the chip or keeping it inside. No button acts directly: each click queues
 * a named event on the GUI executor, and UpdatePage enables a button only while
 * PreviewTriggerEvent reports that its event can fire. ShowPage fills each page from the
 * environment and then calls UpdatePage.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Pelmemex.VelnoRia.DataModel;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// Wizard page that sums up the run and starts it; while the run goes on it shows the
    /// activity, progress, elapsed and finish times, exposure times and the real-time analysis,
    /// and lets the run be aborted.
    /// </summary>
    public class ChipRunPage : UserControl, IPageUpdate
    {
        private GUIExecutor gui;
        private GUIEnvironment env;
        private Label labelSummary = new Label();
        private Button buttonStart = new Button();
        private Button buttonAbort = new Button();
        private Label labelActivity = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private Label labelTimes = new Label();
        private Label labelExposures = new Label();
        private Label labelAnalysis = new Label();
        /// <summary>
        /// The main window writes these two texts, from its elapsed stopwatch and its estimated
        /// end, and then calls ShowTimes to join them. Both start empty, so the times line stays
        /// blank until the first update.
        /// </summary>
        internal string ElapsedText = "", FinishText = "";

        public ChipRunPage(GUIExecutor gui, GUIEnvironment env)
        {
            this.gui = gui;
            this.env = env;
            labelSummary.Bounds = new Rectangle(20, 20, 640, 140);
            buttonStart.Text = "Start Run";
            buttonStart.Bounds = new Rectangle(20, 170, 110, 30);
            // Start queues its event at once with no confirmation, unlike Abort below.
            buttonStart.Click += (s, e) => gui.QueueEvent("START_RUN");
            buttonAbort.Text = "Abort Run";
            buttonAbort.Bounds = new Rectangle(140, 170, 110, 30);
            buttonAbort.Click += buttonAbort_Click;
            labelActivity.Bounds = new Rectangle(20, 215, 640, 22);
            progressBar.Bounds = new Rectangle(20, 240, 640, 22);
            labelTimes.Bounds = new Rectangle(20, 270, 640, 22);
            labelExposures.Bounds = new Rectangle(20, 295, 640, 22);
            labelAnalysis.Bounds = new Rectangle(20, 320, 640, 44);
            Controls.AddRange(new Control[] { labelSummary, buttonStart, buttonAbort, labelActivity, progressBar, labelTimes, labelExposures, labelAnalysis });
        }

        private void buttonAbort_Click(object sender, EventArgs e)
        {
            // Only a Yes answer queues ABORT_RUN; No closes the dialog and the run goes on.
            if (MessageBox.Show("Abort the chip run?", "Abort Run", MessageBoxButtons.YesNo) == DialogResult.Yes)
                gui.QueueEvent("ABORT_RUN");
        }

        public void ShowPage()
        {
            // The run information and its Probes list are used without null checks, so the
            // environment must hold a chip run before this page is shown.
            ChipRunInformation info = env.ChipRunInformation;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Chip run: " + info.Name);
            sb.AppendLine("Location: " + info.ParsedPath);
            sb.AppendLine("Barcode: " + env.ScanBarcode + "    Chip definition: " + env.ChipDefinitionName);
            sb.AppendLine("Application: " + info.Application);
            sb.AppendLine("Reference dye: " + info.ReferenceDye + "    Probes: " + string.Join(", ", info.Probes.ConvertAll(p => p.Name).ToArray()));
            // The protocol line is written only when a protocol is set. The estimate is rounded to
            // whole seconds before it becomes a TimeSpan, so 3725.4 seconds shows as 01:02:05.
            if (info.Protocol != null)
                sb.AppendLine(string.Format("Protocol: {0} segments, {1} image sets, about {2}", info.Protocol.Segments.Count, info.Protocol.GetNumberOfImageSets(), TimeSpan.FromSeconds(Math.Round(info.Protocol.GetEstimatedProtocolTime()))));
            labelSummary.Text = sb.ToString();
            // Live fields from any earlier run are cleared here. The times line is left alone
            // because the main window's timer owns it.
            labelActivity.Text = "";
            labelExposures.Text = "";
            labelAnalysis.Text = "";
            progressBar.Value = 0;
            UpdatePage();
        }

        public void UpdatePage()
        {
            // Both buttons follow the state machine: each is enabled only while its event would be
            // accepted now.
            buttonStart.Enabled = gui.PreviewTriggerEvent("START_RUN");
            buttonAbort.Enabled = gui.PreviewTriggerEvent("ABORT_RUN");
        }

        public void ShowActivity(string activity, int progress)
        {
            labelActivity.Text = activity;
            // The value is clamped to the progress bar's default range of 0 to 100, so 130 shows
            // as 100 and -5 as 0, and the setter never throws.
            progressBar.Value = Math.Max(0, Math.Min(100, progress));
        }

        public void ShowTimes()
        {
            // The finish text, with its four-space gap, is appended only when it is non-empty.
            // Example: "Elapsed: 00:12:30    Estimated end: 15:30:00".
            labelTimes.Text = ElapsedText + (FinishText.Length > 0 ? "    " + FinishText : "");
        }

        public void ShowExposures(string text) { labelExposures.Text = text; }
        public void ShowAnalysis(string text) { labelAnalysis.Text = text; }
    }

    /// <summary>
    /// Wizard page at the end of a run: tells how it ended; the chip is ejected for removal or
    /// kept inside.
    /// </summary>
    public class FinishPage : UserControl, IPageUpdate
    {
        private GUIExecutor gui;
        private GUIEnvironment env;
        private Label labelResult = new Label();
        private Button buttonEject = new Button();
        private Button buttonKeep = new Button();

        public FinishPage(GUIExecutor gui, GUIEnvironment env)
        {
            this.gui = gui;
            this.env = env;
            labelResult.Bounds = new Rectangle(20, 20, 640, 60);
            buttonEject.Text = "Eject Chip";
            buttonEject.Bounds = new Rectangle(20, 100, 140, 30);
            buttonEject.Click += (s, e) => gui.QueueEvent("FINISH_RUN");
            buttonKeep.Text = "Keep Chip Inside";
            buttonKeep.Bounds = new Rectangle(170, 100, 140, 30);
            buttonKeep.Click += (s, e) => gui.QueueEvent("FINISH_RUN_KEEP_INSIDE");
            Controls.AddRange(new Control[] { labelResult, buttonEject, buttonKeep });
        }

        public void ShowPage()
        {
            // Success reads "finished" and Abort reads "was aborted"; every other termination
            // reason falls through to "stopped on an error".
            string how = env.TerminationReason == ChipRunTerminationReason.Success ? "finished" :
                env.TerminationReason == ChipRunTerminationReason.Abort ? "was aborted" : "stopped on an error";
            labelResult.Text = string.Format("The chip run {0} {1}.\nIt is saved in {2}", env.ChipRunInformation.Name, how, env.ChipRunInformation.ParsedPath);
            UpdatePage();
        }

        public void UpdatePage()
        {
            // Eject and Keep queue different finish events, so each button is enabled on its own
            // from the state machine.
            buttonEject.Enabled = gui.PreviewTriggerEvent("FINISH_RUN");
            buttonKeep.Enabled = gui.PreviewTriggerEvent("FINISH_RUN_KEEP_INSIDE");
        }
    }
}

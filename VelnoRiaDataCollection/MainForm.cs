/*
 * Builds the main window and carries calls from the GUI environment over to its thread. The
 * constructor lays out a header with state, run, lamp and monitor lines, and a footer with the
 * activity text and the Slave, Back, Next and Exit buttons. A content panel stacks the startup
 * page, one control per wizard page, the slave page and two message panels. Buttons queue events
 * on the GUI executor; after each step the executor raises StepDone, which re-enables the buttons
 * from PreviewTriggerEvent and refreshes the visible page. Public Show and Update methods wrap
 * their work in OnForm, and run details are forwarded to the ChipRunPage in the page dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Pelmemex.VelnoRia.DataModel;
using StateMachine;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// The main window: the start page or the current wizard page, the Back/Next/Exit bar, the
    /// slave-mode page, the instrument state line and the message panels. Every public method may
    /// be called from the GUI environment's thread; it runs on the window's thread.
    /// </summary>
    public class MainForm : Form
    {
        private GUIExecutor gui;
        private GUIEnvironment env;
        private StartupPage startupPage;
        /// <summary>
        /// Filled once in the constructor by AddPage, with one control per WizardPages value; it is
        /// exposed through the WizardPages property.
        /// </summary>
        private Dictionary<WizardPages, UserControl> wizardPages = new Dictionary<WizardPages, UserControl>();
        /// <summary>
        /// Set only by SwitchPage. While it is None, no page is found in the dictionary, so Next
        /// skips validation and UpdateNavigation refreshes no page.
        /// </summary>
        private WizardPages currentPage = VelnoRiaDataCollection.WizardPages.None;
        private Panel content = new Panel();
        private Panel slavePage = new Panel();
        private Label labelState = new Label();
        private Label labelRun = new Label();
        private Label labelLamp = new Label();
        private Label labelMonitor = new Label();
        private Label labelActivity = new Label();
        private Button buttonBack = new Button();
        private Button buttonNext = new Button();
        private Button buttonExit = new Button();
        private Button buttonSlave = new Button();
        private Panel panelMessage = new Panel();
        private Label labelMessage = new Label();
        private Panel panelMessageBox = new Panel();
        private Label labelMessageBox = new Label();
        private Button buttonMessage1 = new Button();
        private Button buttonMessage2 = new Button();
        private SystemNotReadyForm systemNotReadyForm;
        /// <summary>
        /// This is the Windows Forms timer, so Tick runs ShowElapsed on the window's thread once a
        /// second while a run is timed.
        /// </summary>
        private Timer elapsedTimer = new Timer();
        private Stopwatch elapsed = new Stopwatch();
        /// <summary>
        /// Volatile because AllowExit may be called off the window thread, while OnFormClosing
        /// reads the flag on it.
        /// </summary>
        private volatile bool allowExit;

        public StartupPage StartupPage { get { return startupPage; } }
        public Dictionary<WizardPages, UserControl> WizardPages { get { return wizardPages; } }

        public MainForm(GUIExecutor gui, GUIEnvironment env)
        {
            this.gui = gui;
            this.env = env;
            Text = "VelnoRia Data Collection";
            ClientSize = new Size(1000, 700);
            StartPosition = FormStartPosition.CenterScreen;

            Panel header = new Panel { Dock = DockStyle.Top, Height = 48, BackColor = Color.FromArgb(230, 236, 245) };
            labelState.Bounds = new Rectangle(10, 4, 480, 20);
            labelRun.Bounds = new Rectangle(10, 25, 480, 20);
            labelLamp.Bounds = new Rectangle(500, 4, 490, 20);
            labelMonitor.Bounds = new Rectangle(500, 25, 490, 20);
            header.Controls.AddRange(new Control[] { labelState, labelRun, labelLamp, labelMonitor });

            Panel footer = new Panel { Dock = DockStyle.Bottom, Height = 46 };
            labelActivity.Bounds = new Rectangle(10, 14, 480, 20);
            buttonSlave.Bounds = new Rectangle(500, 8, 120, 30);
            buttonBack.Bounds = new Rectangle(640, 8, 110, 30);
            buttonNext.Bounds = new Rectangle(760, 8, 110, 30);
            buttonExit.Bounds = new Rectangle(880, 8, 110, 30);
            buttonBack.Text = "< Back";
            buttonNext.Text = "Next >";
            buttonExit.Text = "Exit";
            buttonSlave.Text = "Slave Mode";
            // The slave-mode toggle is shown only when the executor reports a local session.
            buttonSlave.Visible = gui.IsLocal;
            buttonBack.Click += (s, e) => gui.QueueEvent(GUIEventNames.PreviousStep);
            buttonNext.Click += buttonNext_Click;
            buttonExit.Click += (s, e) => gui.QueueEvent(GUIEventNames.Exit);
            // The page's visibility decides the direction: a visible slave page queues SlaveOff, a
            // hidden one queues SlaveOn.
            buttonSlave.Click += (s, e) => gui.QueueEvent(slavePage.Visible ? GUIEventNames.SlaveOff : GUIEventNames.SlaveOn);
            footer.Controls.AddRange(new Control[] { labelActivity, buttonSlave, buttonBack, buttonNext, buttonExit });

            content.Dock = DockStyle.Fill;
            panelMessage.Bounds = new Rectangle(250, 200, 500, 80);
            panelMessage.BorderStyle = BorderStyle.FixedSingle;
            panelMessage.BackColor = Color.LightYellow;
            labelMessage.Dock = DockStyle.Fill;
            labelMessage.TextAlign = ContentAlignment.MiddleCenter;
            labelMessage.Font = new Font(Font.FontFamily, 12);
            panelMessage.Controls.Add(labelMessage);
            panelMessage.Visible = false;

            panelMessageBox.Bounds = new Rectangle(200, 150, 600, 200);
            panelMessageBox.BorderStyle = BorderStyle.FixedSingle;
            panelMessageBox.BackColor = Color.White;
            labelMessageBox.Bounds = new Rectangle(15, 15, 570, 130);
            buttonMessage1.Bounds = new Rectangle(15, 155, 270, 30);
            buttonMessage2.Bounds = new Rectangle(315, 155, 270, 30);
            buttonMessage1.Click += (s, e) => gui.QueueEvent(GUIEventNames.MessageAck);
            buttonMessage2.Click += (s, e) => gui.QueueEvent(GUIEventNames.MessageIgnore);
            panelMessageBox.Controls.AddRange(new Control[] { labelMessageBox, buttonMessage1, buttonMessage2 });
            panelMessageBox.Visible = false;

            slavePage.Dock = DockStyle.Fill;
            slavePage.Visible = false;
            slavePage.Controls.Add(new Label { Text = "Slave mode: the instrument is driven by a remote client (SiLA driver).", Bounds = new Rectangle(20, 20, 800, 24), Font = new Font(Font.FontFamily, 12) });

            startupPage = new StartupPage(gui, env);
            startupPage.Dock = DockStyle.Fill;
            startupPage.Visible = false;
            AddPage(VelnoRiaDataCollection.WizardPages.NewRun, new NewRunPage(gui, env));
            AddPage(VelnoRiaDataCollection.WizardPages.ResumeRun, new ResumeRunPage(gui, env));
            AddPage(VelnoRiaDataCollection.WizardPages.Project, new ProjectPage(gui, env));
            AddPage(VelnoRiaDataCollection.WizardPages.Application, new ApplicationPage(gui, env));
            AddPage(VelnoRiaDataCollection.WizardPages.Protocol, new ProtocolPage(gui, env));
            AddPage(VelnoRiaDataCollection.WizardPages.ChipRun, new ChipRunPage(gui, env));
            AddPage(VelnoRiaDataCollection.WizardPages.Finish, new FinishPage(gui, env));
            // In Windows Forms the control added first sits on top. The wizard pages are therefore
            // added above these panels here, which is why every later show calls BringToFront and
            // KeepMessagesInFront.
            content.Controls.Add(panelMessageBox);
            content.Controls.Add(panelMessage);
            content.Controls.Add(slavePage);
            content.Controls.Add(startupPage);

            // Docking runs from the back of the z-order forwards, so the header and footer, added
            // after content, dock first, and content then fills the space left between them.
            Controls.Add(content);
            Controls.Add(header);
            Controls.Add(footer);

            elapsedTimer.Interval = 1000;
            elapsedTimer.Tick += (s, e) => ShowElapsed();
            // The handler is attached last, once every control it touches exists.
            gui.StepDone += gui_StepDone;
        }

        /// <summary>
        /// Each page fills the content area and starts hidden; only SwitchPage makes one visible.
        /// </summary>
        private void AddPage(WizardPages page, UserControl control)
        {
            control.Dock = DockStyle.Fill;
            control.Visible = false;
            wizardPages.Add(page, control);
            content.Controls.Add(control);
        }

        private void OnForm(MethodInvoker call)
        {
            GUIEnvironment.OnForm(this, call);
        }

        private void gui_StepDone(object sender, EventArgs e)
        {
            // StepDone can arrive before the window has a handle. Such a call is dropped, because
            // BeginInvoke needs a handle to post to the window's thread.
            if (IsHandleCreated)
            {
                BeginInvoke((MethodInvoker)UpdateNavigation);
            }
        }

        private void UpdateNavigation()
        {
            // Each navigation button is enabled only while the state machine would accept its
            // event right now.
            buttonBack.Enabled = gui.PreviewTriggerEvent(GUIEventNames.PreviousStep);
            buttonNext.Enabled = gui.PreviewTriggerEvent(GUIEventNames.NextStep);
            buttonExit.Enabled = gui.PreviewTriggerEvent(GUIEventNames.Exit);
            buttonSlave.Text = slavePage.Visible ? "Exit Slave Mode" : "Slave Mode";
            // Leaving slave mode is checked with PreviewTriggerEventWithoutCondition, while
            // entering it uses the ordinary PreviewTriggerEvent.
            buttonSlave.Enabled = slavePage.Visible ? gui.PreviewTriggerEventWithoutCondition(GUIEventNames.SlaveOff) : gui.PreviewTriggerEvent(GUIEventNames.SlaveOn);
            UserControl page;
            // Only the current wizard page is refreshed; hidden pages update when SwitchPage shows
            // them again.
            if (wizardPages.TryGetValue(currentPage, out page) && page is IPageUpdate)
            {
                ((IPageUpdate)page).UpdatePage();
            }
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            UserControl page;
            // Pages that do not implement IPageValidation go straight to NextStep.
            if (wizardPages.TryGetValue(currentPage, out page) && page is IPageValidation)
            {
                List<string> errors = new List<string>();
                List<string> warnings = new List<string>();
                ((IPageValidation)page).ValidatePage(errors, warnings);
                // Any error blocks the step. All messages are shown together, one per line, and
                // nothing is queued.
                if (errors.Count > 0)
                {
                    MessageBox.Show(this, string.Join("\n", errors.ToArray()), "VelnoRia Data Collection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Warnings alone let the user continue; anything but Yes cancels the step without
                // queuing.
                if (warnings.Count > 0 && MessageBox.Show(this, string.Join("\n", warnings.ToArray()) + "\n\nContinue?", "VelnoRia Data Collection", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }
            }
            // Reached with no validating page, or after validation passed and any warnings were
            // accepted.
            gui.QueueEvent(GUIEventNames.NextStep);
        }

        /// <summary>Closing the window asks the GUI to exit, until exit is allowed.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Until AllowExit has run, every close is cancelled and turned into an Exit request
            // for the state machine. The window closes only when the next close finds the flag
            // set.
            if (!allowExit)
            {
                e.Cancel = true;
                // When Exit is not allowed right now, the close is simply ignored.
                if (gui.PreviewTriggerEvent(GUIEventNames.Exit))
                    gui.QueueEvent(GUIEventNames.Exit);
            }
            base.OnFormClosing(e);
        }

        public void AllowExit()
        {
            allowExit = true;
        }

        public void ShowStartup(bool show)
        {
            OnForm(() =>
            {
                // The startup page is refreshed only when it is being shown, then brought above
                // the wizard pages, with the message panels kept above it.
                if (show)
                {
                    startupPage.ShowPage();
                    startupPage.UpdatePage();
                    startupPage.BringToFront();
                    KeepMessagesInFront();
                }
                startupPage.Visible = show;
                UpdateNavigation();
            });
        }

        public void SwitchPage(WizardPages page)
        {
            OnForm(() =>
            {
                // Stored first, so that the UpdateNavigation call at the end refreshes the new
                // page.
                currentPage = page;
                foreach (KeyValuePair<WizardPages, UserControl> p in wizardPages)
                {
                    // ShowPage runs before the page turns visible, so it appears already filled.
                    // Controls that do not implement IPageUpdate are only shown or hidden.
                    if (p.Key == page && p.Value is IPageUpdate)
                        ((IPageUpdate)p.Value).ShowPage();
                    p.Value.Visible = p.Key == page;
                    if (p.Key == page) p.Value.BringToFront();
                }
                // Bringing the page forward would cover an open message, so both message panels
                // are raised again.
                KeepMessagesInFront();
                UpdateNavigation();
            });
        }

        /// <summary>
        /// The order sets the stacking: the message box is raised last, so it sits above the plain
        /// message panel.
        /// </summary>
        private void KeepMessagesInFront()
        {
            panelMessage.BringToFront();
            panelMessageBox.BringToFront();
        }

        public void ShowMessage(string message)
        {
            // Showing the message replaces any earlier text; only one plain message is visible at
            // a time.
            OnForm(() => { labelMessage.Text = message; panelMessage.Visible = true; panelMessage.BringToFront(); });
        }

        public void HideMessage()
        {
            OnForm(() => panelMessage.Visible = false);
        }

        public void ShowEjectLoadMessage(bool eject)
        {
            ShowMessage(eject ? "Ejecting the tray..." : "Loading the chip...");
        }

        public void HideEjectLoadMessage()
        {
            HideMessage();
        }

        /// <summary>A message with one button (MessageAck) or two (MessageAck, MessageIgnore).</summary>
        public void ShowMessageBox(string message)
        {
            ShowMessageBox(message, "OK", null);
        }

        public void ShowMessageBox(string message, string button1, string button2)
        {
            OnForm(() =>
            {
                labelMessageBox.Text = message;
                buttonMessage1.Text = button1;
                // The second button's text is cleared as well as hidden, so no label from an
                // earlier box is left on it.
                buttonMessage2.Text = button2 ?? "";
                buttonMessage2.Visible = button2 != null;
                panelMessageBox.Visible = true;
                panelMessageBox.BringToFront();
            });
        }

        public void HideMessageBox()
        {
            OnForm(() => panelMessageBox.Visible = false);
        }

        public void ShowSystemNotReady()
        {
            // The status is read before the switch to the window's thread; anything that is not a
            // SystemReadyStatus becomes null and leaves the shown status as it was.
            SystemReadyStatus status = gui.VelnoRiaServer.Get("SYSTEM_READY_STATUS") as SystemReadyStatus;
            OnForm(() =>
            {
                // The form is created again when it is missing or has been disposed, for example
                // after the user closed it.
                if (systemNotReadyForm == null || systemNotReadyForm.IsDisposed)
                    systemNotReadyForm = new SystemNotReadyForm(gui);
                if (status != null)
                    systemNotReadyForm.SetStatus(status);
                // It is shown modeless and owned by this window, and only when hidden, so repeated
                // calls just update the status.
                if (!systemNotReadyForm.Visible)
                    systemNotReadyForm.Show(this);
            });
        }

        public void HideSystemNotReady()
        {
            // Before the first ShowSystemNotReady there is no form, and the call does nothing.
            OnForm(() => { if (systemNotReadyForm != null) systemNotReadyForm.Hide(); });
        }

        public void ShowSlavePage(bool show)
        {
            OnForm(() =>
            {
                // Hiding the slave page leaves the stacking of the other pages unchanged; the
                // button text and state follow in UpdateNavigation.
                slavePage.Visible = show;
                if (show) slavePage.BringToFront();
                UpdateNavigation();
            });
        }

        public void UpdateState()
        {
            OnForm(() => labelState.Text = string.Format("Barcode: {0}    Chip definition: {1}", env.ScanBarcode, env.ChipDefinitionName));
        }

        public void UpdateProtocol()
        {
            // Read before the switch to the window's thread; the run line is blank when there is
            // no run or it has no name.
            ChipRunInformation info = env.ChipRunInformation;
            // A missing protocol is reported as 0 segments instead of failing.
            OnForm(() => labelRun.Text = info == null || string.IsNullOrEmpty(info.Name) ? "" :
                string.Format("Chip run: {0}    Probes: {1}    Protocol: {2} segments", info.Name, info.Probes.Count, info.Protocol == null ? 0 : info.Protocol.Segments.Count));
        }

        /// <summary>
        /// The cast holds because the constructor always registers a ChipRunPage under ChipRun.
        /// </summary>
        private ChipRunPage RunPage { get { return (ChipRunPage)wizardPages[VelnoRiaDataCollection.WizardPages.ChipRun]; } }

        public void ShowFinishTime(TimeSpan? remaining)
        {
            OnForm(() =>
            {
                // The end time is the current clock plus the remaining time: 14:00:00 plus 1:30:00
                // gives "Estimated end: 15:30:00". Null clears the text.
                RunPage.FinishText = remaining.HasValue ? "Estimated end: " + (DateTime.Now + remaining.Value).ToString("HH:mm:ss") : "";
                RunPage.ShowTimes();
            });
        }

        public void EnableElapsedTimer(bool enable)
        {
            OnForm(() =>
            {
                // Enabling restarts both the count and the display from zero, so a new run never
                // continues an old count.
                if (enable)
                {
                    elapsed.Reset();
                    elapsed.Start();
                    elapsedTimer.Start();
                }
                else
                {
                    // Disabling freezes the stopwatch; its last value stays on the page.
                    elapsed.Stop();
                    elapsedTimer.Stop();
                }
                // The display is refreshed at once, without waiting for the first tick.
                ShowElapsed();
            });
        }

        private void ShowElapsed()
        {
            TimeSpan t = elapsed.Elapsed;
            // Fractions of a second are dropped: 01:02:03.456 shows as "Elapsed: 01:02:03".
            RunPage.ElapsedText = "Elapsed: " + new TimeSpan(t.Hours, t.Minutes, t.Seconds);
            RunPage.ShowTimes();
        }

        public void UpdateAutoExposureTimes()
        {
            // Missing values, or values that are not a decimal array, leave the exposure line
            // unchanged. {0.5, 2} shows as "Exposure times (s): 0.5, 2".
            decimal[] exposures = gui.VelnoRiaServer.Get("EXPOSURE_TIMES") as decimal[];
            if (exposures == null) return;
            OnForm(() => RunPage.ShowExposures("Exposure times (s): " + string.Join(", ", Array.ConvertAll(exposures, x => x.ToString()))));
        }

        public void ShowAnalysis()
        {
            OnForm(() => RunPage.ShowAnalysis("Real-time analysis is running"));
        }

        public void ShowAnalysisError()
        {
            // The error object is read before the switch to the window's thread and shown through
            // its string form; null shows as nothing after the colon.
            object error = gui.VelnoRiaServer.Get("LAST_ANALYSIS_ERROR");
            OnForm(() => RunPage.ShowAnalysis("Real-time analysis error: " + error));
        }

        public void UpdateAnalysis()
        {
            // The count is shown as read; null gives "Real-time analysis:  image sets analysed".
            object shots = gui.VelnoRiaServer.Get("ANALYSIS_NUMBER_OF_SHOTS");
            OnForm(() => RunPage.ShowAnalysis("Real-time analysis: " + shots + " image sets analysed"));
        }

        public void UpdateMonitor(object ccdTemperature, object heatSinkTemperature)
        {
            OnForm(() => labelMonitor.Text = string.Format("Camera: {0}    Heat sink: {1}", ccdTemperature, heatSinkTemperature));
        }

        public void UpdateActivity(string activity, int progress)
        {
            OnForm(() =>
            {
                // The same activity goes to the footer, which is visible on every page, and to the
                // run page together with its progress.
                labelActivity.Text = activity;
                RunPage.ShowActivity(activity, progress);
            });
        }

        public void UpdateLamp(string lampStatus)
        {
            OnForm(() => labelLamp.Text = "Lamp: " + lampStatus);
        }
    }
}

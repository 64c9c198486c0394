/*
 * Wizard pages that load a chip at the start of a run. NewRunPage takes an optional typed barcode
 * and queues LOAD or LOAD_WITH_BARCODE. While AllowEvents is set, a chip definition picked from
 * the combo box goes back through the environment with a CHIP_DEFINITION_SELECTED event. Setters
 * called from outside go through DoInvoke, so they run on the control's thread once it has a
 * handle. ResumeRunPage shows the interrupted run from the environment and loads with plain LOAD.
 * On both pages, ShowPage refreshes the content from the environment and UpdatePage enables the
 * buttons from PreviewTriggerEvent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using StateMachine;
using Pelmemex.VelnoRia.DataModel;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// First wizard page of a new run: put the chip in the tray, optionally type its barcode, load
    /// it; when the instrument finds no chip definition for it, pick one.
    /// </summary>
    public class NewRunPage : UserControl, IPageUpdate
    {
        /// <summary>
        /// Protected, together with the instruction label and the two buttons, so that derived
        /// pages can reuse them and override ShowPage and UpdatePage.
        /// </summary>
        protected GUIExecutor gui;
        protected GUIEnvironment env;
        protected Label labelInstructions = new Label();
        private TextBox textBoxBarcode = new TextBox();
        private Label labelChipDefinition = new Label();
        private ComboBox comboBoxChipDefinition = new ComboBox();
        protected Button buttonLoad = new Button();
        protected Button buttonEject = new Button();
        /// <summary>
        /// Guards the combo box: while false, no selection is sent as an event, and the combo box
        /// is disabled at the next UpdatePage.
        /// </summary>
        private bool allowEvents;

        public NewRunPage(GUIExecutor gui, GUIEnvironment env)
        {
            this.gui = gui;
            this.env = env;
            labelInstructions.Bounds = new Rectangle(20, 20, 600, 40);
            labelInstructions.Text = "Place the chip in the tray, then click Load. Type the barcode if the instrument cannot read it.";
            Label labelBarcode = new Label { Text = "Chip barcode:", Bounds = new Rectangle(20, 75, 120, 22) };
            textBoxBarcode.Bounds = new Rectangle(150, 72, 220, 22);
            labelChipDefinition.Text = "Chip definition:";
            labelChipDefinition.Bounds = new Rectangle(20, 110, 120, 22);
            comboBoxChipDefinition.Bounds = new Rectangle(150, 107, 220, 22);
            comboBoxChipDefinition.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxChipDefinition.SelectedIndexChanged += comboBoxChipDefinition_SelectedIndexChanged;
            buttonLoad.Text = "Load";
            buttonLoad.Bounds = new Rectangle(150, 150, 100, 30);
            buttonLoad.Click += buttonLoad_Click;
            buttonEject.Text = "Eject";
            buttonEject.Bounds = new Rectangle(270, 150, 100, 30);
            buttonEject.Click += (s, e) => gui.QueueEvent("EJECT");
            Controls.AddRange(new Control[] { labelInstructions, labelBarcode, textBoxBarcode, labelChipDefinition, comboBoxChipDefinition, buttonLoad, buttonEject });
        }

        /// <summary>While set, picking a chip definition is sent to the instrument.</summary>
        public bool AllowEvents
        {
            get { return allowEvents; }
            // Every change re-runs UpdatePage, so the combo box's Enabled state follows the flag.
            set { allowEvents = value; DoInvoke(UpdatePage); }
        }

        private void DoInvoke(MethodInvoker method)
        {
            // Once a handle exists, the call is posted to the control's thread and returns at
            // once. Before that, it runs inline on the caller's thread.
            if (IsHandleCreated) BeginInvoke(method); else method();
        }

        public void SetBarcode(string barcode)
        {
            DoInvoke(() => textBoxBarcode.Text = barcode);
        }

        public void EnableBarcodeEdit(bool enable)
        {
            DoInvoke(() => textBoxBarcode.ReadOnly = !enable);
        }

        public void ResetChipInformations()
        {
            DoInvoke(() =>
            {
                textBoxBarcode.Text = "";
                // The field is cleared before the selection, so the SelectedIndexChanged raised by
                // index -1 queues nothing. The combo box's Enabled state waits for the next
                // UpdatePage, because the property setter is bypassed.
                allowEvents = false;
                comboBoxChipDefinition.SelectedIndex = -1;
            });
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            string barcode = textBoxBarcode.Text.Trim();
            // A typed barcode takes priority and is stored in the environment before
            // LOAD_WITH_BARCODE is queued, so that the handler can read it.
            if (barcode.Length > 0)
            {
                env.ChipBarcode = barcode;
                gui.QueueEvent("LOAD_WITH_BARCODE");
            }
            else if (env.BarcodeScannerUnavailable)
            {
                // No barcode and no scanner: nothing is queued until the user types one.
                MessageBox.Show("The barcode scanner is unavailable: type the chip barcode.", "New Run");
            }
            else
            {
                // With an empty text box and a working scanner, a plain LOAD leaves reading the
                // barcode to the instrument.
                gui.QueueEvent("LOAD");
            }
        }

        private void comboBoxChipDefinition_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChipDefinitionItem item = comboBoxChipDefinition.SelectedItem as ChipDefinitionItem;
            // Three conditions must hold: events are allowed, a real item is picked, and it
            // differs from the ID already stored. Selecting the same definition again therefore
            // sends no duplicate event.
            if (allowEvents && item != null && item.ID != env.MissingChipDefinitionSelectedID)
            {
                env.MissingChipDefinitionSelectedID = item.ID;
                gui.QueueEvent("CHIP_DEFINITION_SELECTED");
            }
        }

        public virtual void ShowPage()
        {
            // The list is rebuilt from the environment on every show. A null array leaves it
            // empty, and each item shows its Type property.
            comboBoxChipDefinition.Items.Clear();
            if (env.ChipDefinitions != null)
            {
                comboBoxChipDefinition.Items.AddRange(env.ChipDefinitions);
            }
            comboBoxChipDefinition.DisplayMember = "Type";
            UpdatePage();
        }

        public virtual void UpdatePage()
        {
            // Load is enabled when either load event is acceptable, because the click handler
            // decides at click time which of the two to queue.
            buttonLoad.Enabled = gui.PreviewTriggerEvent("LOAD") || gui.PreviewTriggerEvent("LOAD_WITH_BARCODE");
            buttonEject.Enabled = gui.PreviewTriggerEvent("EJECT");
            comboBoxChipDefinition.Enabled = allowEvents;
            labelChipDefinition.Text = env.ChipDefinitionMissing ? "Pick the chip definition:" : "Chip definition:";
            // A known definition is selected to match the environment, but only when none is
            // missing, so the user's pick is never overwritten while a choice is pending.
            if (!env.ChipDefinitionMissing && !string.IsNullOrEmpty(env.ChipDefinitionName))
            {
                foreach (ChipDefinitionItem item in comboBoxChipDefinition.Items)
                {
                    if (item.Type == env.ChipDefinitionName && comboBoxChipDefinition.SelectedItem != item)
                    {
                        // Events are switched off around the selection made in code, so it is not
                        // sent back as if the user had picked it; the earlier flag is restored
                        // afterwards.
                        bool allow = allowEvents;
                        allowEvents = false;
                        comboBoxChipDefinition.SelectedItem = item;
                        allowEvents = allow;
                    }
                }
            }
        }
    }

    /// <summary>
    /// First wizard page of a resumed run: shows the run being recovered; the chip goes in the tray
    /// and is loaded without a barcode scan.
    /// </summary>
    public class ResumeRunPage : UserControl, IPageUpdate
    {
        private GUIExecutor gui;
        private GUIEnvironment env;
        private Label labelRun = new Label();
        private Button buttonLoad = new Button();
        private Button buttonEject = new Button();

        public ResumeRunPage(GUIExecutor gui, GUIEnvironment env)
        {
            this.gui = gui;
            this.env = env;
            Label labelInstructions = new Label { Text = "Resume the interrupted chip run: place its chip in the tray, then click Load.", Bounds = new Rectangle(20, 20, 600, 40) };
            labelRun.Bounds = new Rectangle(20, 70, 600, 60);
            buttonLoad.Text = "Load";
            buttonLoad.Bounds = new Rectangle(20, 150, 100, 30);
            buttonLoad.Click += (s, e) => gui.QueueEvent("LOAD");
            buttonEject.Text = "Eject";
            buttonEject.Bounds = new Rectangle(140, 150, 100, 30);
            buttonEject.Click += (s, e) => gui.QueueEvent("EJECT");
            Controls.AddRange(new Control[] { labelInstructions, labelRun, buttonLoad, buttonEject });
        }

        public void ShowPage()
        {
            ChipRunInformation info = env.ChipRunInformation;
            // A null run gives an empty label; otherwise name, barcode and location each take a
            // line.
            labelRun.Text = info == null ? "" : string.Format("Chip run: {0}\nBarcode: {1}\nLocation: {2}", info.Name, info.Barcode, info.ParsedPath);
            UpdatePage();
        }

        public void UpdatePage()
        {
            // Resume has no barcode entry, so Load follows only the plain LOAD event.
            buttonLoad.Enabled = gui.PreviewTriggerEvent("LOAD");
            buttonEject.Enabled = gui.PreviewTriggerEvent("EJECT");
        }
    }
}

/*
 * A WinForms user control for editing the quenchers in an AppDataXML instance. The list box on the
 * left holds QuencherDefinition objects, and selecting one runs LoadQuencher, which fills and
 * shows the attribute group box. Each attribute control's Validated or CheckedChanged handler
 * writes its value back onto whichever quencher is selected in the list box and sets the Modified
 * flag. After AppData is assigned, callers must run RefreshData so that the filter combos and the
 * quencher list are filled from that data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UIControls.DyeQuencherProbeEditor
{
    public class QuencherEditor : UserControl
    {
        #region Private Members

        // The application database in memory
        private AppDataXML appData = new AppDataXML();

        // The Modified marker
        private bool bModified = false;

        // Required by the designer
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The items are the QuencherDefinition objects themselves. Every edit handler casts
        /// SelectedItem back and changes that object in place, so the list box selection decides
        /// which quencher an edit lands on.
        /// </summary>
        private ListBox listBoxQuenchers;
        private Button buttonDeleteDye;
        private Button buttonAddDye;
        /// <summary>
        /// Holds the user-selectable emission FilterParameters plus one trailing empty string.
        /// Handlers therefore check the item's type before casting it.
        /// </summary>
        private ComboBox comboEmissionFilters;
        private Label label6;
        private Label label1;
        private ComboBox comboExcitationFilter;
        private GroupBox groupBoxAttributes;
        private TextBox textDescription;
        private Label label10;
        private TextBox textBoxDyeName;
        private Label label7;
        private Label label12;
        private Label label11;
        private Label label13;
        /// <summary>
        /// Mirrors the quencher's EmissionType. It also enables or disables both wavelength inputs
        /// and both filter combos.
        /// </summary>
        private CheckBox checkBox1;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private NumericUpDown numericExcitationWaveLength;
        private NumericUpDown numericEmissionWaveLength;
        private SplitContainer splitContainer3;
        private Label label2;
        private Label labelEmission;
        private Label labelExcitation;

        #endregion

        #region Public Properties
        /// <summary>
        /// Assigning a new AppDataXML does not update the display; RefreshData must be called
        /// afterwards to rebuild the combos and the list.
        /// </summary>
        public AppDataXML AppData
        {
            get { return appData; }
            set { appData = value; }
        }

        /// <summary>
        /// This control only ever sets the flag to true, on add, delete, and each field edit made
        /// while a quencher is selected. Clearing it is left to the caller through this setter.
        /// </summary>
        public bool Modified
        {
            set { bModified = value; }
            get { return bModified; }
        }
        #endregion


        /// <summary>
        /// Until the AppData setter replaces it, appData is the fresh instance from the field
        /// initializer, and nothing is listed until RefreshData runs.
        /// </summary>
        public QuencherEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the control fields from the parameters of the current dye selected in
        /// the list box. Fields are not editable until a dye is selected.
        /// </summary>
        private void LoadQuencher(QuencherDefinition quencher)
        {
            // Every field is reset first, so a null quencher, or one whose filters match no combo
            // entry, never shows values left from the previous selection.
            textBoxDyeName.Text = string.Empty;
            textDescription.Text = string.Empty;
            numericEmissionWaveLength.Value = numericEmissionWaveLength.Minimum;
            numericExcitationWaveLength.Value = numericExcitationWaveLength.Minimum;
            comboEmissionFilters.SelectedItem = null;
            comboExcitationFilter.SelectedItem = null;

            // With no quencher, the group box is hidden and disabled and its title returns to the
            // generic text.
            if (quencher == null)
            {
                groupBoxAttributes.Text = "Attributes";
                groupBoxAttributes.Enabled = false;
                groupBoxAttributes.Visible = false;
                return;
            }
            else
            {
                groupBoxAttributes.Text = quencher.Name + " Attributes";
                groupBoxAttributes.Enabled = true;
                groupBoxAttributes.Visible = true;

                textBoxDyeName.Text = quencher.Name;
                textDescription.Text = quencher.Description;

                // Emission Type
                checkBox1.Checked = quencher.EmissionType;
                // The four wavelength and filter inputs are usable only when EmissionType is true;
                // checkBox1_CheckedChanged applies the same rule when the box is toggled.
                numericEmissionWaveLength.Enabled = quencher.EmissionType;
                numericExcitationWaveLength.Enabled = quencher.EmissionType;
                comboEmissionFilters.Enabled = quencher.EmissionType;
                comboExcitationFilter.Enabled = quencher.EmissionType;
                // NumericUpDown rejects values outside Minimum..Maximum (400 to 700 as designed),
                // and the catch falls back to the minimum for both. For example, emission 520 and
                // excitation 750: the first assignment succeeds, the second throws, and both then
                // show 400, while the quencher object keeps its stored values.
                try
                {
                    numericEmissionWaveLength.Value = Convert.ToDecimal(quencher.EmissionWaveLength);
                    numericExcitationWaveLength.Value = Convert.ToDecimal(quencher.ExcitationWaveLength);
                }
                catch
                {
                    numericEmissionWaveLength.Value = numericEmissionWaveLength.Minimum;
                    numericExcitationWaveLength.Value = numericExcitationWaveLength.Minimum;
                }

                // Select the correct emission filter based on bandwidth (there can be
                // more than one with the same wavelength
                for (int i = 0; i < AppData.EmissionFilters.Length; i++)
                {
                    FilterParameters parameters = AppData.EmissionFilters[i];
                    // A filter must match on both bandwidth and wavelength. The first match in
                    // array order is chosen, and if none matches the combo stays blank from the
                    // reset above.
                    if (parameters.Filter.Bandwidth == quencher.EmissionFilterWaveBandwidth &&
                        parameters.Filter.Wavelength == quencher.EmissionFilterWaveLength)
                    {
                        comboEmissionFilters.SelectedItem = parameters;
                        break;
                    }
                }

                // Select the correct excitation filter based on bandwidth (there can be
                // more than one with the same wavelength
                for (int i = 0; i < AppData.ExcitationFilters.Length; i++)
                {
                    FilterParameters parameters = AppData.ExcitationFilters[i];
                    // The same two-field match as for emission, applied to the excitation filter
                    // array.
                    if (parameters.Filter.Bandwidth == quencher.ExcitationFilterWaveBandwidth &&
                        parameters.Filter.Wavelength == quencher.ExcitationFilterWaveLength)
                    {
                        comboExcitationFilter.SelectedItem = parameters;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A null selection hides the attribute group; any other selection loads that quencher's
        /// values into the controls.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                LoadQuencher(null);
            }
            else
            {
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                if (quencher == null)
                {
                    return;
                }

                LoadQuencher(quencher);
            }
        }

        /// <summary>
        /// Combos are filled before the list so that the filter entries exist when a quencher is
        /// later loaded. Any exception from either step is caught and ignored, leaving whatever was
        /// filled so far. Since nothing is selected after the list is rebuilt, the attribute group
        /// is then hidden.
        /// </summary>
        public void RefreshData()
        {
            try
            {
                PopulateListBoxes();
                LoadQuencherDefinitions();
            }
            catch
            {
            }
            LoadQuencher(null);
        }

        /// <summary>
        /// The range labels come from each NumericUpDown's bounds, so with the designer values both
        /// read "(400 - 700)".
        /// </summary>
        private void QuencherEditor_Load(object sender, EventArgs e)
        {
            labelEmission.Text = "(" + numericEmissionWaveLength.Minimum.ToString() + " - " + numericEmissionWaveLength.Maximum.ToString() + ")";
            labelExcitation.Text = "(" + numericExcitationWaveLength.Minimum.ToString() + " - " + numericExcitationWaveLength.Maximum.ToString() + ")";
        }

        /// <summary>
        /// The list shows appData.Quenchers in array order. Each entry's text is the object's
        /// ToString, because no DisplayMember is set.
        /// </summary>
        private void LoadQuencherDefinitions()
        {
            listBoxQuenchers.Items.Clear();

            for (int i = 0; i < appData.Quenchers.Length; i++)
            {
                QuencherDefinition quencher = appData.Quenchers[i];

                listBoxQuenchers.Items.Add(quencher);
            }
        }

        /// <summary>
        /// Only filters flagged UserSelectable are offered. The empty string appended after each
        /// set gives a blank "no filter" choice, which the Validated handlers store as wavelength
        /// and bandwidth 0.
        /// </summary>
        private void PopulateListBoxes()
        {
            comboExcitationFilter.Items.Clear();
            for (int i = 0; i < AppData.ExcitationFilters.Length; i++)
            {
                FilterParameters parameters = AppData.ExcitationFilters[i];
                if (parameters.Filter.UserSelectable)
                {
                    comboExcitationFilter.Items.Add(parameters);
                }
            }

            comboExcitationFilter.Items.Add(string.Empty);

            comboEmissionFilters.Items.Clear();
            for (int i = 0; i < AppData.EmissionFilters.Length; i++)
            {
                FilterParameters parameters = AppData.EmissionFilters[i];
                if (parameters.Filter.UserSelectable)
                {
                    comboEmissionFilters.Items.Add(parameters);
                }
            }

            comboEmissionFilters.Items.Add(string.Empty);
        }

        private void buttonAddDye_Click(object sender, EventArgs e)
        {
            // A new quencher starts with a placeholder name and both wavelengths at the input
            // minimum (400 with the designer bounds). Selecting it in the list box before
            // AddQuencher already raises SelectedIndexChanged and loads it; focusing the name box
            // lets the user rename it at once, and the name is stored when that box validates.
            bModified = true;
            QuencherDefinition quencher = new QuencherDefinition();
            quencher.Name = "New Quencher";
            quencher.EmissionWaveLength = Convert.ToDouble(numericEmissionWaveLength.Minimum);
            quencher.ExcitationWaveLength = Convert.ToDouble(numericExcitationWaveLength.Minimum);
            listBoxQuenchers.Items.Add(quencher);
            listBoxQuenchers.SelectedItem = quencher;
            appData.AddQuencher(quencher);
            LoadQuencher(quencher);
            textBoxDyeName.Focus();
        }

        /// <summary>
        /// The quencher is removed from appData and from the list. If entries remain, the first is
        /// selected, which reloads the attribute group through SelectedIndexChanged.
        /// </summary>
        private void buttonDeleteDye_Click(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }

            bModified = true;
            QuencherDefinition Quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
            appData.RemoveQuencher(Quencher);

            listBoxQuenchers.Items.Remove(Quencher);
            if (listBoxQuenchers.Items.Count != 0)
            {
                listBoxQuenchers.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Stores EmissionType as soon as the box is toggled, not waiting for Validated, so that
        /// the four dependent inputs are enabled or disabled immediately.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }
            else
            {
                bModified = true;
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                quencher.EmissionType = checkBox1.Checked;

                numericEmissionWaveLength.Enabled = quencher.EmissionType;
                numericExcitationWaveLength.Enabled = quencher.EmissionType;
                comboEmissionFilters.Enabled = quencher.EmissionType;
                comboExcitationFilter.Enabled = quencher.EmissionType;
            }
        }

        /// <summary>
        /// Validated runs when focus leaves the control, so a value typed but not yet left is not
        /// stored on the quencher.
        /// </summary>
        private void numericEmissionFilterWaveLength_Validated(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }
            else
            {
                bModified = true;
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                try
                {
                    quencher.EmissionWaveLength = Convert.ToDouble(numericEmissionWaveLength.Value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writing the same object back into its slot makes the list box re-read its display text,
        /// so the entry shows the new name.
        /// </summary>
        private void textBoxDyeName_Validated(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }
            else
            {
                bModified = true;
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                quencher.Name = textBoxDyeName.Text;
                listBoxQuenchers.Items[listBoxQuenchers.SelectedIndex] = quencher;
            }
        }

        /// <summary>
        /// Stores the description text on the selected quencher; like the other fields, it is
        /// written only when focus leaves the box.
        /// </summary>
        private void textDescription_Validated(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }
            else
            {
                bModified = true;
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                quencher.Description = textDescription.Text;
            }
        }

        /// <summary>
        /// Writes the same EmissionType value that checkBox1_CheckedChanged already stored, when
        /// focus leaves the box.
        /// </summary>
        private void checkBox1_Validated(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }
            else
            {
                bModified = true;
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                quencher.EmissionType = checkBox1.Checked;
            }
        }

        /// <summary>
        /// Both fields are zeroed first, so a null selection or the blank entry leaves 0/0, which
        /// means no filter. Choosing a filter with wavelength 520 and bandwidth 10 stores 520/10.
        /// The exact type test sends the blank string entry down the zeroed path.
        /// </summary>
        private void comboEmissionFilters_Validated(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }
            else
            {
                bModified = true;
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                quencher.EmissionFilterWaveBandwidth = 0;
                quencher.EmissionFilterWaveLength = 0;

                if (comboEmissionFilters.SelectedItem == null)
                {
                    return;
                }
                else
                {
                    if (comboEmissionFilters.SelectedItem.GetType().Equals(typeof(FilterParameters)))
                    {
                        FilterParameters displayingFilter = (FilterParameters)comboEmissionFilters.SelectedItem;
                        quencher.EmissionFilterWaveLength = displayingFilter.Filter.Wavelength;
                        quencher.EmissionFilterWaveBandwidth = displayingFilter.Filter.Bandwidth;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the emission handler: the excitation filter becomes 0/0 unless a
        /// FilterParameters entry is selected.
        /// </summary>
        private void comboExcitationFilter_Validated(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }
            else
            {
                bModified = true;
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                quencher.ExcitationFilterWaveLength = 0;
                quencher.ExcitationFilterWaveBandwidth = 0;

                if (comboExcitationFilter.SelectedItem == null)
                {
                    return;
                }
                else
                {
                    if (comboExcitationFilter.SelectedItem.GetType().Equals(typeof(FilterParameters)))
                    {
                        FilterParameters displayingFilter = (FilterParameters)comboExcitationFilter.SelectedItem;
                        quencher.ExcitationFilterWaveLength = displayingFilter.Filter.Wavelength;
                        quencher.ExcitationFilterWaveBandwidth = displayingFilter.Filter.Bandwidth;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the excitation input onto the selected quencher when focus leaves it, just as the
        /// emission input does.
        /// </summary>
        private void numericExcitationWaveLength_Validated(object sender, EventArgs e)
        {
            if (listBoxQuenchers.SelectedItem == null)
            {
                return;
            }
            else
            {
                bModified = true;
                QuencherDefinition quencher = (QuencherDefinition)listBoxQuenchers.SelectedItem;
                try
                {
                    quencher.ExcitationWaveLength = Convert.ToDouble(numericExcitationWaveLength.Value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose call, not from the
            // finalizer path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuencherEditor));
            this.listBoxQuenchers = new System.Windows.Forms.ListBox();
            this.buttonAddDye = new System.Windows.Forms.Button();
            this.buttonDeleteDye = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.label2 = new System.Windows.Forms.Label();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.groupBoxAttributes = new System.Windows.Forms.GroupBox();
            this.labelExcitation = new System.Windows.Forms.Label();
            this.labelEmission = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.numericExcitationWaveLength = new System.Windows.Forms.NumericUpDown();
            this.label13 = new System.Windows.Forms.Label();
            this.comboExcitationFilter = new System.Windows.Forms.ComboBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.numericEmissionWaveLength = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.textDescription = new System.Windows.Forms.TextBox();
            this.comboEmissionFilters = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.textBoxDyeName = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.groupBoxAttributes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericExcitationWaveLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEmissionWaveLength)).BeginInit();
            this.SuspendLayout();
            // 
            // listBoxQuenchers
            // 
            this.listBoxQuenchers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxQuenchers.FormattingEnabled = true;
            this.listBoxQuenchers.IntegralHeight = false;
            this.listBoxQuenchers.Location = new System.Drawing.Point(8, 24);
            this.listBoxQuenchers.Name = "listBoxQuenchers";
            this.listBoxQuenchers.Size = new System.Drawing.Size(120, 368);
            this.listBoxQuenchers.TabIndex = 0;
            this.listBoxQuenchers.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // buttonAddDye
            // 
            this.buttonAddDye.FlatAppearance.BorderSize = 0;
            this.buttonAddDye.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonAddDye.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddDye.Image")));
            this.buttonAddDye.Location = new System.Drawing.Point(80, 0);
            this.buttonAddDye.Name = "buttonAddDye";
            this.buttonAddDye.Size = new System.Drawing.Size(24, 23);
            this.buttonAddDye.TabIndex = 1;
            this.buttonAddDye.UseVisualStyleBackColor = true;
            this.buttonAddDye.Click += new System.EventHandler(this.buttonAddDye_Click);
            // 
            // buttonDeleteDye
            // 
            this.buttonDeleteDye.FlatAppearance.BorderSize = 0;
            this.buttonDeleteDye.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDeleteDye.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteDye.Image")));
            this.buttonDeleteDye.Location = new System.Drawing.Point(104, 0);
            this.buttonDeleteDye.Name = "buttonDeleteDye";
            this.buttonDeleteDye.Size = new System.Drawing.Size(24, 23);
            this.buttonDeleteDye.TabIndex = 2;
            this.buttonDeleteDye.UseVisualStyleBackColor = true;
            this.buttonDeleteDye.Click += new System.EventHandler(this.buttonDeleteDye_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.label2);
            this.splitContainer1.Panel1.Controls.Add(this.buttonAddDye);
            this.splitContainer1.Panel1.Controls.Add(this.buttonDeleteDye);
            this.splitContainer1.Panel1.Controls.Add(this.listBoxQuenchers);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(540, 400);
            this.splitContainer1.SplitterDistance = 135;
            this.splitContainer1.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Quenchers";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer3);
            this.splitContainer2.Panel2Collapsed = true;
            this.splitContainer2.Size = new System.Drawing.Size(401, 400);
            this.splitContainer2.SplitterDistance = 290;
            this.splitContainer2.TabIndex = 5;
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer3.IsSplitterFixed = true;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer3.Panel1MinSize = 16;
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.groupBoxAttributes);
            this.splitContainer3.Size = new System.Drawing.Size(401, 400);
            this.splitContainer3.SplitterDistance = 16;
            this.splitContainer3.TabIndex = 1;
            // 
            // groupBoxAttributes
            // 
            this.groupBoxAttributes.Controls.Add(this.labelExcitation);
            this.groupBoxAttributes.Controls.Add(this.labelEmission);
            this.groupBoxAttributes.Controls.Add(this.label11);
            this.groupBoxAttributes.Controls.Add(this.numericExcitationWaveLength);
            this.groupBoxAttributes.Controls.Add(this.label13);
            this.groupBoxAttributes.Controls.Add(this.comboExcitationFilter);
            this.groupBoxAttributes.Controls.Add(this.checkBox1);
            this.groupBoxAttributes.Controls.Add(this.numericEmissionWaveLength);
            this.groupBoxAttributes.Controls.Add(this.label1);
            this.groupBoxAttributes.Controls.Add(this.textDescription);
            this.groupBoxAttributes.Controls.Add(this.comboEmissionFilters);
            this.groupBoxAttributes.Controls.Add(this.label10);
            this.groupBoxAttributes.Controls.Add(this.label6);
            this.groupBoxAttributes.Controls.Add(this.label12);
            this.groupBoxAttributes.Controls.Add(this.textBoxDyeName);
            this.groupBoxAttributes.Controls.Add(this.label7);
            this.groupBoxAttributes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxAttributes.Location = new System.Drawing.Point(0, 0);
            this.groupBoxAttributes.Name = "groupBoxAttributes";
            this.groupBoxAttributes.Size = new System.Drawing.Size(401, 380);
            this.groupBoxAttributes.TabIndex = 0;
            this.groupBoxAttributes.TabStop = false;
            this.groupBoxAttributes.Text = "Selected Quencher Attributes";
            // 
            // labelExcitation
            // 
            this.labelExcitation.AutoSize = true;
            this.labelExcitation.Location = new System.Drawing.Point(296, 164);
            this.labelExcitation.Name = "labelExcitation";
            this.labelExcitation.Size = new System.Drawing.Size(39, 13);
            this.labelExcitation.TabIndex = 26;
            this.labelExcitation.Text = "Range";
            // 
            // labelEmission
            // 
            this.labelEmission.AutoSize = true;
            this.labelEmission.Location = new System.Drawing.Point(296, 140);
            this.labelEmission.Name = "labelEmission";
            this.labelEmission.Size = new System.Drawing.Size(39, 13);
            this.labelEmission.TabIndex = 25;
            this.labelEmission.Text = "Range";
            // 
            // label11
            // 
            this.label11.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label11.Location = new System.Drawing.Point(16, 136);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(176, 20);
            this.label11.TabIndex = 16;
            this.label11.Text = "Emission Wavelength";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericExcitationWaveLength
            // 
            this.numericExcitationWaveLength.Location = new System.Drawing.Point(200, 160);
            this.numericExcitationWaveLength.Maximum = new decimal(new int[] {
            700,
            0,
            0,
            0});
            this.numericExcitationWaveLength.Minimum = new decimal(new int[] {
            400,
            0,
            0,
            0});
            this.numericExcitationWaveLength.Name = "numericExcitationWaveLength";
            this.numericExcitationWaveLength.Size = new System.Drawing.Size(96, 20);
            this.numericExcitationWaveLength.TabIndex = 23;
            this.numericExcitationWaveLength.Value = new decimal(new int[] {
            400,
            0,
            0,
            0});
            this.numericExcitationWaveLength.Validated += new System.EventHandler(this.numericExcitationWaveLength_Validated);
            // 
            // label13
            // 
            this.label13.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label13.Location = new System.Drawing.Point(16, 112);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(176, 20);
            this.label13.TabIndex = 21;
            this.label13.Text = "Emission Type";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboExcitationFilter
            // 
            this.comboExcitationFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboExcitationFilter.FormattingEnabled = true;
            this.comboExcitationFilter.Location = new System.Drawing.Point(200, 208);
            this.comboExcitationFilter.Name = "comboExcitationFilter";
            this.comboExcitationFilter.Size = new System.Drawing.Size(97, 21);
            this.comboExcitationFilter.TabIndex = 5;
            this.comboExcitationFilter.Validated += new System.EventHandler(this.comboExcitationFilter_Validated);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(200, 115);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(15, 14);
            this.checkBox1.TabIndex = 20;
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Validated += new System.EventHandler(this.checkBox1_Validated);
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // numericEmissionWaveLength
            // 
            this.numericEmissionWaveLength.Location = new System.Drawing.Point(200, 136);
            this.numericEmissionWaveLength.Maximum = new decimal(new int[] {
            700,
            0,
            0,
            0});
            this.numericEmissionWaveLength.Minimum = new decimal(new int[] {
            400,
            0,
            0,
            0});
            this.numericEmissionWaveLength.Name = "numericEmissionWaveLength";
            this.numericEmissionWaveLength.Size = new System.Drawing.Size(96, 20);
            this.numericEmissionWaveLength.TabIndex = 22;
            this.numericEmissionWaveLength.Value = new decimal(new int[] {
            400,
            0,
            0,
            0});
            this.numericEmissionWaveLength.Validated += new System.EventHandler(this.numericEmissionFilterWaveLength_Validated);
            // 
            // label1
            // 
            this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Location = new System.Drawing.Point(16, 184);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 20);
            this.label1.TabIndex = 7;
            this.label1.Text = "Emission Filter";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textDescription
            // 
            this.textDescription.Location = new System.Drawing.Point(200, 48);
            this.textDescription.Multiline = true;
            this.textDescription.Name = "textDescription";
            this.textDescription.Size = new System.Drawing.Size(184, 60);
            this.textDescription.TabIndex = 3;
            this.textDescription.Validated += new System.EventHandler(this.textDescription_Validated);
            // 
            // comboEmissionFilters
            // 
            this.comboEmissionFilters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboEmissionFilters.FormattingEnabled = true;
            this.comboEmissionFilters.Location = new System.Drawing.Point(200, 184);
            this.comboEmissionFilters.Name = "comboEmissionFilters";
            this.comboEmissionFilters.Size = new System.Drawing.Size(97, 21);
            this.comboEmissionFilters.TabIndex = 4;
            this.comboEmissionFilters.Validated += new System.EventHandler(this.comboEmissionFilters_Validated);
            // 
            // label10
            // 
            this.label10.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label10.Location = new System.Drawing.Point(16, 48);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(176, 20);
            this.label10.TabIndex = 15;
            this.label10.Text = "Description";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label6.Location = new System.Drawing.Point(16, 208);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(176, 20);
            this.label6.TabIndex = 8;
            this.label6.Text = "Excitation Filter";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label12
            // 
            this.label12.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label12.Location = new System.Drawing.Point(16, 160);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(176, 20);
            this.label12.TabIndex = 17;
            this.label12.Text = "Excitation Wavelength";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxDyeName
            // 
            this.textBoxDyeName.Location = new System.Drawing.Point(200, 24);
            this.textBoxDyeName.Name = "textBoxDyeName";
            this.textBoxDyeName.Size = new System.Drawing.Size(184, 20);
            this.textBoxDyeName.TabIndex = 0;
            this.textBoxDyeName.Validated += new System.EventHandler(this.textBoxDyeName_Validated);
            // 
            // label7
            // 
            this.label7.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label7.Location = new System.Drawing.Point(16, 24);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(176, 20);
            this.label7.TabIndex = 9;
            this.label7.Text = "Name";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // QuencherEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "QuencherEditor";
            this.Size = new System.Drawing.Size(540, 400);
            this.Load += new System.EventHandler(this.QuencherEditor_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.ResumeLayout(false);
            this.groupBoxAttributes.ResumeLayout(false);
            this.groupBoxAttributes.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericExcitationWaveLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEmissionWaveLength)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}

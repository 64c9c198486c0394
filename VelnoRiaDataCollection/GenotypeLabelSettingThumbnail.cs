/*
 * Shows one genotype labelling setup as a compact card: axis probe types with allele labels, six
 * call colour swatches, and the setup's file name. It keeps the setup object and its path, and
 * reports user actions only by raising the Selected, Edit and Deleted events; subscribers carry
 * out the actual selection, editing and deletion. EditMode switches between a wide card without a
 * selection button and a narrow, selectable one. After the setup object changes, RefreshSetup has
 * to be called to redraw the card.
 */
using Pelmemex.VelnoRia.DataModel;
using System;
using System.IO;
using System.Windows.Forms;

namespace VelnoRiaDataCollection
{
    public partial class GenotypeLabelSettingThumbnail : UserControl
    {
        /// <summary>
        /// Genotype labelling setup.
        /// </summary>
        GenoTypeLabelingSetup setup;

        /// <summary>
        /// Genotype labelling setup.
        /// </summary>
        public GenoTypeLabelingSetup Setup
        {
            get { return setup; }
        }

        /// <summary>
        /// Setup selected handler.
        /// </summary>
        public event EventHandler Selected;

        /// <summary>
        /// Setup deleted handler.
        /// </summary>
        public event EventHandler Deleted;

        /// <summary>
        /// Called when genotype labelling done/edit requested.
        /// </summary>
        public event EventHandler Edit;

        /// <summary>
        /// Edit mode flag.
        /// </summary>
        bool editMode;

        /// <summary>
        /// Edit mode flag.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return editMode;
            }
            set
            {
                // Widths go in pairs, 510 for the control and 500 for the line in edit mode and
                // 353 and 343 otherwise, keeping a 10 pixel margin; the radio button is hidden
                // while editing.
                editMode = value;
                checkBoxSelect.Visible = !editMode;
                this.Width = editMode ? 510 : 353;
                panelDecorativeLine.Width = editMode ? 500 : 343;
            }
        }

        /// <summary>
        /// Path to the setup file.
        /// </summary>
        string path;

        /// <summary>
        /// Setting Path does not change the displayed name until RefreshSetup runs.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Leaves setup and path null, so RefreshSetup would throw; EditMode is not applied here,
        /// so the designer width of 510 stays.
        /// </summary>
        public GenotypeLabelSettingThumbnail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs a non-null setup, since every label and swatch is read from it straight away.
        /// </summary>
        public GenotypeLabelSettingThumbnail(GenoTypeLabelingSetup setup, string path)
        {
            InitializeComponent();

            this.setup = setup;
            this.path = path;
            labelAxisX.Text = setup.GetXAxisProbeType() + " - " + setup.GetXAxisAlleleLabel();
            labelAxisY.Text = setup.GetYAxisProbeType() + " - " + setup.GetYAxisAlleleLabel();
            panelXX.BackColor = setup.GetCallColor(SNPCallDefinition.XX_CALL);
            panelXY.BackColor = setup.GetCallColor(SNPCallDefinition.XY_CALL);
            panelYY.BackColor = setup.GetCallColor(SNPCallDefinition.YY_CALL);
            panelNTC.BackColor = setup.GetCallColor(SNPCallDefinition.NTC);
            panelNoCall.BackColor = setup.GetCallColor(SNPCallDefinition.NC);
            panelInvalid.BackColor = setup.GetCallColor(SNPCallDefinition.Invalid);
            labelName.Text = System.IO.Path.GetFileNameWithoutExtension(path);

            EditMode = false;
        }

        /// <summary>
        /// Refresh the control after setup udpate.
        /// </summary>
        public void RefreshSetup()
        {
            // Repeats the constructor's reads, so changes made to the setup object appear once
            // this is called.
            labelAxisX.Text = setup.GetXAxisProbeType() + " - " + setup.GetXAxisAlleleLabel();
            labelAxisY.Text = setup.GetYAxisProbeType() + " - " + setup.GetYAxisAlleleLabel();
            panelXX.BackColor = setup.GetCallColor(SNPCallDefinition.XX_CALL);
            panelXY.BackColor = setup.GetCallColor(SNPCallDefinition.XY_CALL);
            panelYY.BackColor = setup.GetCallColor(SNPCallDefinition.YY_CALL);
            panelNTC.BackColor = setup.GetCallColor(SNPCallDefinition.NTC);
            panelNoCall.BackColor = setup.GetCallColor(SNPCallDefinition.NC);
            panelInvalid.BackColor = setup.GetCallColor(SNPCallDefinition.Invalid);
            labelName.Text = System.IO.Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Query selected state.
        /// </summary>
        public bool IsSelected
        {
            get { return checkBoxSelect.Checked; }
        }

        /// <summary>
        /// Called to select this instance.
        /// </summary>
        public void SelectSetup()
        {
            // Setting Checked to true raises CheckedChanged, which fires Selected, so calling this
            // on an unselected card notifies subscribers; on a card already checked only the
            // border turns orange.
            if (!checkBoxSelect.Checked)
            {
                checkBoxSelect.Checked = true;
            }
            panelControl1.Appearance.BorderColor = System.Drawing.Color.Orange;
        }

        /// <summary>
        /// Called to unselect this instance.
        /// </summary>
        public void Unselect()
        {
            // Each card's radio button sits in its own panel, so checking one card does not
            // uncheck the others; this method clears one card's border and check. Unchecking
            // raises CheckedChanged, but the handler ignores it.
            panelControl1.Appearance.BorderColor = System.Drawing.Color.Silver;
            if (checkBoxSelect.Checked)
            {
                checkBoxSelect.Checked = false;
            }
        }

        private void checkBoxSelect_CheckedChanged(object sender, EventArgs e)
        {
            // Only a change to checked is reported, so unchecking through Unselect raises no
            // event.
            if (checkBoxSelect.Checked)
            {
                if (Selected != null)
                {
                    Selected(this, EventArgs.Empty);
                }
            }
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            // The thumbnail itself is the sender, so a handler can read Setup and Path from it.
            if (Edit != null)
            {
                Edit(this, EventArgs.Empty);
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (Deleted != null)
            {
                Deleted(this, EventArgs.Empty);
            }
        }
    }
}

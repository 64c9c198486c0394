/*
 * Lets the user pick or create a chip usage tracking file, stores its path in the registry, and
 * lists the file's entries in a ListView. Load reopens the stored file. New and Browse replace
 * dbUsage and store the new path. Each successful change, and each toggle of the partial-only
 * check box, rebuilds the list through UpdateUsageList. Closing asks for confirmation while no
 * database is loaded.
 */
using System;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;

namespace VelnoRiaDataCollection
{
    public partial class FlexArrayUsageTrackingForm : Form
    {
        /// <summary>
        /// Tracking database being shown; it is null until a file is opened or created, and both
        /// UpdateUsageList and the closing prompt test for that.
        /// </summary>
        private ChipUsageDB dbUsage;

        public FlexArrayUsageTrackingForm()
        {
            InitializeComponent();
        }

        private void FlexArrayUsageTrackingForm_Load(object sender, EventArgs e)
        {
            string configFile = null;
            // If no path is stored, or Open returns null, the form starts with an empty list, a
            // blank file name and dbUsage null.
            if (RegistryAccess.GetValue(RegistryAccess.FlexArrayUsageTrackingFileName, out configFile))
            {
                dbUsage = ChipUsageDB.Open(configFile);
                if (dbUsage != null)
                {
                    tbDBFileName.Text = configFile;
                    UpdateUsageList();
                }
            }
        }

        private void bnNew_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfdlg = new SaveFileDialog();
            sfdlg.Title = "New FLEXsix Usage Tracking";
            sfdlg.Filter = "FLEXsix Usage Tracking (*.fut)|*.fut|All files (*.*)|*.*";
            sfdlg.FilterIndex = 0;
            if (sfdlg.ShowDialog() == DialogResult.OK)
            {
                dbUsage = new ChipUsageDB();
                if (dbUsage.SaveAs(sfdlg.FileName))
                {
                    // The path is stored only after a successful save, so Load reopens this file
                    // next time.
                    RegistryAccess.SetValue(RegistryAccess.FlexArrayUsageTrackingFileName, sfdlg.FileName);
                    tbDBFileName.Text = sfdlg.FileName;
                    UpdateUsageList();
                }
                else
                {
                    MessageBox.Show("Could not create tracking file.");
                }
            }
        }

        private void bnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofdlg = new OpenFileDialog();
            ofdlg.Title = "Open FLEXsix Usage Tracking";
            ofdlg.Filter = "FLEXsix Usage Tracking (*.fut)|*.fut|All files (*.*)|*.*";
            ofdlg.FilterIndex = 0;
            if (ofdlg.ShowDialog() == DialogResult.OK)
            {
                // A failed open sets dbUsage to null even when a file was loaded before; the old
                // rows stay visible, but closing will then prompt.
                dbUsage = ChipUsageDB.Open(ofdlg.FileName);
                if (dbUsage != null)
                {
                    RegistryAccess.SetValue(RegistryAccess.FlexArrayUsageTrackingFileName, ofdlg.FileName);
                    tbDBFileName.Text = ofdlg.FileName;
                    UpdateUsageList();
                }
                else
                {
                    MessageBox.Show("Could not create tracking file.");
                }
            }
        }

        void UpdateUsageList()
        {
            if (dbUsage == null)
                return;

            // Rows are cleared before refilling, so toggling the filter never duplicates entries;
            // a null list leaves the view empty.
            lvUsages.Items.Clear();

            // The check box state goes to the database, which picks the entries to show; each
            // returned entry becomes one row.
            var usageList = dbUsage.GetDisplayList(cbShowPartialOnly.Checked);
            if (usageList != null)
            {
                foreach (var item in usageList)
                {
                    ListViewItem lvItem = new ListViewItem(item);
                    lvUsages.Items.Add(lvItem);
                }
            }
        }

        private void cbShowPartialOnly_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUsageList();
        }

        private void bnDone_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FlexArrayUsageTrackingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a missing database triggers the question; answering No cancels the close and
            // keeps the form open.
            if (dbUsage == null)
            {
                if (MessageBox.Show("The tracking file has not defined.  Are you sure to exit?", "FLEXsix Usage Tracking", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
    }
}

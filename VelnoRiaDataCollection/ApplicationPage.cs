/*
 * A wizard page that shows and edits the chemistry in env.ChipRunInformation. ShowPage rebuilds
 * every list from the environment and preselects what the run information already holds. Changing
 * the application rebuilds the genotype setup thumbnails, and selectedSetup tracks the one chosen
 * there. ValidatePage checks the choices, and Apply writes them back on the UI thread, then
 * refreshes the main form's protocol.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using StateMachine;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// Wizard page for the chemistry of the run: the application (among those the chip definition
    /// allows), the reference dye, the probes and, for genotyping, the genotype labelling setup
    /// out of those the instrument lists (GENOTYPE_SETUPS), each shown by a
    /// GenotypeLabelSettingThumbnail whose Edit opens the allele settings dialog.
    /// </summary>
    public class ApplicationPage : UserControl, IPageUpdate, IPageValidation
    {
        private GUIExecutor gui;
        private GUIEnvironment env;
        private ComboBox comboBoxApplication = new ComboBox();
        private ComboBox comboBoxReferenceDye = new ComboBox();
        private CheckedListBox checkedListBoxProbes = new CheckedListBox();
        private TextBox textBoxDescription = new TextBox();
        private Label labelGenotype = new Label();
        private CheckBox checkBoxEditSetups = new CheckBox();
        private FlowLayoutPanel panelGenotypeSetups = new FlowLayoutPanel();
        /// <summary>
        /// The chosen setup, kept separately from the thumbnails because they are recreated on
        /// every application change. It is null when nothing is selected.
        /// </summary>
        private GenoTypeLabelingSetup selectedSetup;

        public ApplicationPage(GUIExecutor gui, GUIEnvironment env)
        {
            this.gui = gui;
            this.env = env;
            Controls.Add(new Label { Text = "Application:", Bounds = new Rectangle(20, 20, 120, 22) });
            comboBoxApplication.Bounds = new Rectangle(150, 17, 250, 22);
            comboBoxApplication.DropDownStyle = ComboBoxStyle.DropDownList;
            // Any application change, including one made from code in ShowPage, rebuilds the
            // genotype panel.
            comboBoxApplication.SelectedIndexChanged += (s, e) => ShowGenotypeSetups();
            Controls.Add(new Label { Text = "Reference dye:", Bounds = new Rectangle(20, 55, 120, 22) });
            comboBoxReferenceDye.Bounds = new Rectangle(150, 52, 250, 22);
            comboBoxReferenceDye.DropDownStyle = ComboBoxStyle.DropDownList;
            Controls.Add(new Label { Text = "Probes:", Bounds = new Rectangle(20, 90, 120, 22) });
            checkedListBoxProbes.Bounds = new Rectangle(150, 87, 250, 100);
            checkedListBoxProbes.CheckOnClick = true;
            Controls.Add(new Label { Text = "Description:", Bounds = new Rectangle(20, 200, 120, 22) });
            textBoxDescription.Bounds = new Rectangle(150, 197, 400, 22);
            labelGenotype.Text = "Genotype labelling setup:";
            labelGenotype.Bounds = new Rectangle(20, 235, 200, 22);
            checkBoxEditSetups.Text = "Edit setups";
            checkBoxEditSetups.Bounds = new Rectangle(230, 233, 120, 22);
            // Only thumbnails that already exist are updated here. New ones pick up the check box
            // state when they are created.
            checkBoxEditSetups.CheckedChanged += (s, e) => { foreach (GenotypeLabelSettingThumbnail t in panelGenotypeSetups.Controls) t.EditMode = checkBoxEditSetups.Checked; };
            panelGenotypeSetups.Bounds = new Rectangle(20, 260, 560, 150);
            panelGenotypeSetups.AutoScroll = true;
            panelGenotypeSetups.FlowDirection = FlowDirection.TopDown;
            panelGenotypeSetups.WrapContents = false;
            Controls.AddRange(new Control[] { comboBoxApplication, comboBoxReferenceDye, checkedListBoxProbes, textBoxDescription, labelGenotype, checkBoxEditSetups, panelGenotypeSetups });
        }

        public void ShowPage()
        {
            ChipRunInformation info = env.ChipRunInformation;
            comboBoxApplication.Items.Clear();
            // A null list from the environment is treated as empty.
            foreach (VelnoRiaApplicationItem app in env.Applications ?? new VelnoRiaApplicationItem[0])
            {
                // Only the applications the chip definition lists (none listed: all of them), each
                // once (the instrument lists one item per spelling of an application).
                if ((env.ChipDefinitionApplicationTypes == 0 || (env.ChipDefinitionApplicationTypes & app.ApplicationType) != 0)
                    && !comboBoxApplication.Items.Cast<VelnoRiaApplicationItem>().Any(a => a.ApplicationType == app.ApplicationType))
                {
                    comboBoxApplication.Items.Add(app);
                    // Because duplicates of a type are skipped, the stored application is matched
                    // against the first item of its type.
                    if (app.ApplicationType == info.Application)
                        comboBoxApplication.SelectedItem = app;
                }
            }
            // When the stored application is not offered, the first one is chosen.
            if (comboBoxApplication.SelectedIndex < 0 && comboBoxApplication.Items.Count > 0)
                comboBoxApplication.SelectedIndex = 0;

            comboBoxReferenceDye.Items.Clear();
            foreach (Dye dye in env.ReferenceDyes ?? new Dye[0])
            {
                comboBoxReferenceDye.Items.Add(dye);
                // Dyes are matched by Name, so a different Dye object with the same name is still
                // selected.
                if (info.ReferenceDye != null && dye.Name == info.ReferenceDye.Name)
                    comboBoxReferenceDye.SelectedItem = dye;
            }
            if (comboBoxReferenceDye.SelectedIndex < 0 && comboBoxReferenceDye.Items.Count > 0)
                comboBoxReferenceDye.SelectedIndex = 0;

            checkedListBoxProbes.Items.Clear();
            foreach (ProbeType probe in env.Probes ?? new ProbeType[0])
            {
                // Probes start checked when the run information holds one of the same name.
                // info.Probes must not be null.
                checkedListBoxProbes.Items.Add(probe, info.Probes.Exists(p => p.Name == probe.Name));
            }
            textBoxDescription.Text = info.Description;
            // Setting the field before rebuilding lets the matching thumbnail be selected. The
            // rebuild triggered earlier by the combo box used the previous value.
            selectedSetup = info.GenotypeSetup;
            ShowGenotypeSetups();
        }

        public void UpdatePage()
        {
        }

        private bool IsGenotyping
        {
            get
            {
                VelnoRiaApplicationItem app = comboBoxApplication.SelectedItem as VelnoRiaApplicationItem;
                // The application counts as genotyping when its type has any of these four flags.
                return app != null && (app.ApplicationType & (VelnoRiaApplications.Genotyping | VelnoRiaApplications.SNPAssay | VelnoRiaApplications.GenotypingAssay | VelnoRiaApplications.GenotypingQPCR)) != 0;
            }
        }

        private void ShowGenotypeSetups()
        {
            panelGenotypeSetups.Controls.Clear();
            labelGenotype.Visible = checkBoxEditSetups.Visible = panelGenotypeSetups.Visible = IsGenotyping;
            if (!IsGenotyping)
                return;
            // Anything other than a setup array from the server is treated as no setups.
            GenoTypeLabelingSetup[] setups = gui.VelnoRiaServer.Get("GENOTYPE_SETUPS") as GenoTypeLabelingSetup[] ?? new GenoTypeLabelingSetup[0];
            // The instrument lists the *.glb files of its genotype label folder in order; on this
            // machine that folder gives their names.
            string[] files = new string[0];
            // An unreadable or missing folder is ignored; names then fall back to numbered labels.
            try { files = Directory.GetFiles(DATACOLLECTION_WRITTABLE_FILE_PATH.GenoTypeLabelPath, "*.glb"); } catch { }
            for (int i = 0; i < setups.Length; i++)
            {
                // File names are used only when the counts match. Three setups with two files give
                // "Setup 1" to "Setup 3".
                GenotypeLabelSettingThumbnail thumbnail = new GenotypeLabelSettingThumbnail(setups[i], files.Length == setups.Length ? files[i] : "Setup " + (i + 1));
                thumbnail.EditMode = checkBoxEditSetups.Checked;
                thumbnail.Selected += thumbnail_Selected;
                thumbnail.Edit += thumbnail_Edit;
                thumbnail.Deleted += thumbnail_Deleted;
                panelGenotypeSetups.Controls.Add(thumbnail);
                // Setups are compared by value, so a stored setup matches the copy just fetched
                // from the server.
                if (selectedSetup != null && SameSetup(selectedSetup, setups[i]))
                    thumbnail.SelectSetup();
            }
        }

        private static bool SameSetup(GenoTypeLabelingSetup a, GenoTypeLabelingSetup b)
        {
            return a.Allele1ProbeType == b.Allele1ProbeType && a.Allele2ProbeType == b.Allele2ProbeType && a.Allele1Symbol == b.Allele1Symbol && a.Allele2Symbol == b.Allele2Symbol;
        }

        private void thumbnail_Selected(object sender, EventArgs e)
        {
            GenotypeLabelSettingThumbnail selected = (GenotypeLabelSettingThumbnail)sender;
            foreach (GenotypeLabelSettingThumbnail t in panelGenotypeSetups.Controls)
            {
                // Unselecting the others keeps at most one thumbnail selected.
                if (t != selected) t.Unselect();
            }
            selectedSetup = selected.Setup;
        }

        private void thumbnail_Edit(object sender, EventArgs e)
        {
            GenotypeLabelSettingThumbnail thumbnail = (GenotypeLabelSettingThumbnail)sender;
            ArrayList probes = new ArrayList();
            // The dialog receives the probe names, not the ProbeType objects.
            foreach (ProbeType probe in env.Probes ?? new ProbeType[0]) probes.Add(probe.Name);
            using (AlleleSettingsDialog dialog = new AlleleSettingsDialog(thumbnail.Setup, probes, false))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The edited setup is written back only when the thumbnail's path is an
                    // existing file, so numbered labels are never saved as files.
                    if (File.Exists(thumbnail.Path))
                        GenoTypeLabelingSetup.SaveAs(thumbnail.Setup, thumbnail.Path);
                    thumbnail.RefreshSetup();
                }
            }
        }

        private void thumbnail_Deleted(object sender, EventArgs e)
        {
            GenotypeLabelSettingThumbnail thumbnail = (GenotypeLabelSettingThumbnail)sender;
            panelGenotypeSetups.Controls.Remove(thumbnail);
            // A reference comparison: the selection clears only when it is this thumbnail's own
            // Setup object.
            if (selectedSetup == thumbnail.Setup) selectedSetup = null;
        }

        public void ValidatePage(List<string> errors, List<string> warnings)
        {
            VelnoRiaApplicationItem app = comboBoxApplication.SelectedItem as VelnoRiaApplicationItem;
            if (app == null)
            {
                errors.Add("Select an application");
                return;
            }
            if (comboBoxReferenceDye.SelectedItem == null)
                errors.Add("Select a reference dye");
            int probes = checkedListBoxProbes.CheckedItems.Count;
            // At least one probe is always required. A maximum of 0 means no upper limit. For
            // example, with minimum 2 and maximum 4, checking 1 probe adds the error.
            if (probes < Math.Max(1, app.MinimumNumberOfProbes) || (app.MaximumNumberOfProbes > 0 && probes > app.MaximumNumberOfProbes))
                errors.Add(string.Format("{0} needs {1} to {2} probes", app.Name, Math.Max(1, app.MinimumNumberOfProbes), app.MaximumNumberOfProbes));
            // A missing genotype setup is only a warning, so the wizard can continue.
            if (IsGenotyping && selectedSetup == null)
                warnings.Add("No genotype labelling setup is selected");
        }

        /// <summary>Copies the choices into the run information (on the page's thread, waiting for it).</summary>
        public void Apply()
        {
            // Invoke runs the copy on the control's thread and waits for it, so Apply can be
            // called from another thread.
            Invoke((MethodInvoker)(() =>
            {
                ChipRunInformation info = env.ChipRunInformation;
                VelnoRiaApplicationItem app = comboBoxApplication.SelectedItem as VelnoRiaApplicationItem;
                // With no application selected, the stored application stays as it was.
                if (app != null) info.Application = app.ApplicationType;
                info.ReferenceDye = comboBoxReferenceDye.SelectedItem as Dye;
                info.Probes.Clear();
                foreach (ProbeType probe in checkedListBoxProbes.CheckedItems) info.Probes.Add(probe);
                info.Description = textBoxDescription.Text;
                // Non-genotyping applications always store no genotype setup.
                info.GenotypeSetup = IsGenotyping ? selectedSetup : null;
                // The protocol is refreshed only after every field has been copied.
                gui.GUIEnvironment.MainForm.UpdateProtocol();
            }));
        }
    }
}

/*
 * Builds an options page of check boxes and text boxes, one for each export preference. Each Check
 * or Field call creates a control and registers two delegates: a load delegate that copies the
 * preference into the control, and a save delegate that copies it back. Load and Save run these
 * lists in creation order. The delegates read the prefs field only when they run, so prefs may
 * still be null during construction. Initialize, or the first Load or Save, fills it in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ModuleManagement;

namespace Pelmemex.VelnoRia.Common
{
    /// <summary>
    /// The "Data Export" page of the options dialog: the export preferences (ExportDataPrefs, kept
    /// in the registry) as check boxes and text boxes. Load shows the stored values, Save stores them.
    /// </summary>
    public class DataExportOptionsDlg : UserControl, IConfigurationModule
    {
        private ExportDataPrefs prefs;
        /// <summary>
        /// These are parallel lists of deferred actions, one pair per control. Each action closes
        /// over its own control and accessor pair.
        /// </summary>
        private readonly List<Action> loads = new List<Action>(), saves = new List<Action>();
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };

        public DataExportOptionsDlg()
        {
            Text = "Data Export";
            Controls.Add(panel);
            // The order of these calls is the on-screen order, because the panel flows top-down.
            Check("Use my own export folder", () => prefs.UserDefined, v => prefs.UserDefined = v);
            Field("Export folder", () => prefs.ExportUserPath, v => prefs.ExportUserPath = v);
            Check("Export comments", () => prefs.ExportComments, v => prefs.ExportComments = v);
            Check("Export sample/reagent plate information", () => prefs.ExportSRPlateInfor, v => prefs.ExportSRPlateInfor = v);
            Check("Export inlet to plate mappings", () => prefs.ExportSRInletToPlateMappings, v => prefs.ExportSRInletToPlateMappings = v);
            Check("Mark user pass/fail", () => prefs.ExportMarkUserPassFail, v => prefs.ExportMarkUserPassFail = v);
            Check("Fail low quality calls", () => prefs.ExportFailforLowQuality, v => prefs.ExportFailforLowQuality = v);
            Check("Export reagent reference count", () => prefs.ExportReagentReferenceCount, v => prefs.ExportReagentReferenceCount = v);
            Check("Export all analysis parameters", () => prefs.ExportAllAnalysisParameters, v => prefs.ExportAllAnalysisParameters = v);
            Check("Export het ratio", () => prefs.ExportHetRatio, v => prefs.ExportHetRatio = v);
            Check("Run a command after export", () => prefs.UsePostExportCommand, v => prefs.UsePostExportCommand = v);
            Field("Command", () => prefs.CommandFilePath, v => prefs.CommandFilePath = v);
            Field("Arguments", () => prefs.Arguments, v => prefs.Arguments = v);
            Check("Ask before running it", () => prefs.PromptForConfirmation, v => prefs.PromptForConfirmation = v);
        }

        private void Check(string label, Func<bool> get, Action<bool> set)
        {
            CheckBox box = new CheckBox { Text = label, AutoSize = true };
            panel.Controls.Add(box);
            loads.Add(() => box.Checked = get());
            // The setter runs only when the box differs from the stored value, so unchanged
            // preferences are not written.
            saves.Add(() => { if (box.Checked != get()) set(box.Checked); });
        }

        private void Field(string label, Func<string> get, Action<string> set)
        {
            TextBox box = new TextBox { Width = 300 };
            panel.Controls.Add(new Label { Text = label, AutoSize = true });
            panel.Controls.Add(box);
            loads.Add(() => box.Text = get());
            // As with check boxes, a setter is called only for text that was actually edited.
            saves.Add(() => { if (box.Text != get()) set(box.Text); });
        }

        /// <summary>
        /// Each call replaces prefs with a new ExportDataPrefs instance. The next Load then shows
        /// that instance's values.
        /// </summary>
        public void Initialize() { prefs = new ExportDataPrefs(); }
        public void Uninitialize() { }
        public void OnActivate() { }
        public void OnDeactivate() { }
        public void OnHelp() { }
        public bool OnValidate() { return true; }

        /// <summary>
        /// new hides the Load member that UserControl inherits.
        /// </summary>
        public new void Load()
        {
            // This creates prefs on first use, so the delegates never dereference a null prefs.
            if (prefs == null) Initialize();
            loads.ForEach(a => a());
        }

        public void Save()
        {
            // Save also initializes on demand. Saving before any Load compares the controls
            // against fresh preference values.
            if (prefs == null) Initialize();
            saves.ForEach(a => a());
        }
    }
}

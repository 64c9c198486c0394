/*
 * Lets the user set up a chip run either as a new run in a chosen folder or by importing an empty
 * pre-defined .bml chip run, and collects its name and location. ShowPage fills the controls from
 * env.ChipRunInformation, env.ProjectSetting and the registry, and the radio-button handlers and
 * OnRunChange keep useNewRun, template and the controls' read-only and visible states in step.
 * ValidatePage appends errors and warnings for the host to act on. Apply then writes the chosen
 * values back into env.ChipRunInformation on the UI thread. For chips with block tracking, the
 * array-usage control replaces the run-type group, and at least one active block is required.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.UIControls;
using StateMachine;
using VelnoRiaChip = Pelmemex.VelnoRia.DataModel.AcquisitionDataType.VelnoRiaChip;


namespace VelnoRiaDataCollection
{
    public partial class ProjectPage : System.Windows.Forms.UserControl, IPageUpdate, IPageValidation
    {
        /// <summary>
        /// Shared environment: ShowPage reads the stored run settings from it, Apply writes them
        /// back, and the import handler clears UseBarcodeAsName on it right away.
        /// </summary>
        private GUIEnvironment env;
        private GUIExecutor gui;
        /// <summary>
        /// Chip run read from the import file; the browse handler and ValidatePage set it, and
        /// OnRunChange clears it in new-run mode.
        /// </summary>
        private ChipRun template;
        /// <summary>
        /// True for a new run in a folder and false for importing a .bml file; it decides which
        /// dialog Browse opens and which branch Apply takes.
        /// </summary>
        private bool useNewRun = true;
        public bool UseNewRun { get { return useNewRun; } }

        public ProjectPage(GUIExecutor gui, GUIEnvironment env)
        {
            this.env = env;
            this.gui = gui;

            InitializeComponent();

            String projectPath;
            if (RegistryAccess.GetValue(RegistryAccess.LastDataCollectionProjectPath, out projectPath))
            {
                textBoxProjectLocation.Text = projectPath;
            }

            // Starts in new-run mode, and OnRunChange then sets the name box and the barcode
            // checkbox for that mode.
            radioButtonNewChipRun.Checked = true;
            OnRunChange();
        }

        /// <summary>
        /// While checked, the name box is locked and holds the scanned barcode; the choice is saved
        /// to the registry each time it changes, including when ShowPage sets it from
        /// env.UseBarcodeAsName.
        /// </summary>
        private void checkBoxUseBarcodeAsProjectName_CheckedChanged(object sender, EventArgs e)
        {
            textBoxProjectName.ReadOnly = checkBoxUseBarcodeAsProjectName.Checked;
            if (checkBoxUseBarcodeAsProjectName.Checked)
            {
                textBoxProjectName.Text = env.ScanBarcode;
            }
            RegistryAccess.SetValue(RegistryAccess.LastUseBarcodeAsChipRunName, checkBoxUseBarcodeAsProjectName.Checked);
        }

        private void buttonBrowseProjectLocation_Click(object sender, EventArgs e)
        {
            // Import mode picks a single .bml file, and new-run mode picks a parent folder.
            if (!useNewRun)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                String projectPath;
                if (RegistryAccess.GetValue(RegistryAccess.LastDataCollectionProjectPath, out projectPath))
                {
                    openFileDialog.InitialDirectory = projectPath;
                }
                else
                {
                    openFileDialog.InitialDirectory = DATA_FILE_PATH.ApplicationFolderPath;
                }
                openFileDialog.Title = "Import Chip Run";
                openFileDialog.Filter = "bml files (*.bml)|*.bml";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The file is closed at once; the checks below only read properties of the
                    // returned object.
                    template = ChipRun.Open(openFileDialog.FileName, false);
                    if (template == null)
                    {
                        MessageBox.Show("Could not open the selected chip run.", "Import Chip Run");
                        return;
                    }
                    else template.CloseFile();

                    // Only a template with no image data (iNumOfImageData of 0) is accepted.
                    if (template.iNumOfImageData > 0)
                    {
                        MessageBox.Show("The selected chip run file contains data.  Please select a different one.", "Import Chip Run");
                        return;
                    }

                    // A template with an empty barcode skips this check; a different barcode needs
                    // the user's OK, and Cancel leaves the location and name unchanged.
                    if (!string.IsNullOrEmpty(template.Barcode) && template.Barcode != env.ScanBarcode)
                    {
                        if (MessageBox.Show(string.Format("The barcode ({0}) is different from the chip barcode ({1}). Do you want to continue?", template.Barcode, env.ScanBarcode), "Chip Run Template", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                            return;
                    }

                    textBoxProjectLocation.Text = openFileDialog.FileName;

                    // A template that has its own name fixes the run name, so the box is locked;
                    // otherwise the name falls back to the barcode or is left blank for the user.
                    if (!string.IsNullOrEmpty(template.Name))
                    {
                        textBoxProjectName.Text = template.Name;
                        textBoxProjectName.ReadOnly = true;
                    }
                    else
                    {
                        if (env.UseBarcodeAsName)
                        {
                            textBoxProjectName.Text = env.ScanBarcode;
                        }
                        else
                        {
                            textBoxProjectName.Text = "";
                        }
                        textBoxProjectName.ReadOnly = false;
                    }
                }
            }
            else
            {
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                folderBrowserDialog.ShowNewFolderButton = true;
                folderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
                folderBrowserDialog.Description = "Choose New Chip Run Directory";
                String projectPath;
                if (RegistryAccess.GetValue(RegistryAccess.LastDataCollectionProjectPath, out projectPath))
                {
                    folderBrowserDialog.SelectedPath = projectPath;
                }
                else
                {
                    folderBrowserDialog.SelectedPath = DATA_FILE_PATH.ApplicationFolderPath;
                }

                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {

                    textBoxProjectLocation.Text = folderBrowserDialog.SelectedPath;
                    // Only folders picked in new-run mode are remembered; the import branch reads
                    // this registry value but never writes it.
                    RegistryAccess.SetValue(RegistryAccess.LastDataCollectionProjectPath, folderBrowserDialog.SelectedPath);
                }
            }

        }

        /// <summary>
        /// Does nothing; all refreshing happens in ShowPage.
        /// </summary>
        public void UpdatePage()
        {
        }

        /// <summary>
        /// The order matters: the name and location are filled first, then the run type is applied
        /// with those texts kept, then the layout is chosen, and OnRunChange runs last so the
        /// read-only states match the final mode.
        /// </summary>
        public void ShowPage()
        {
            checkBoxUseBarcodeAsProjectName.Checked = env.UseBarcodeAsName;

            // For a new run, the name comes from the barcode or from the stored name, and the box
            // is locked only when the barcode is used.
            if (!env.ChipRunInformation.UseTemplate)
            {
                if (checkBoxUseBarcodeAsProjectName.Checked)
                {
                    textBoxProjectName.Text = env.ScanBarcode;
                }
                else
                {
                    textBoxProjectName.Text = env.ChipRunInformation.Name;
                }
                textBoxProjectName.ReadOnly = checkBoxUseBarcodeAsProjectName.Checked;
            }
            else
            {
                // For a template, a stored name locks the box, as in the browse handler.
                if (!string.IsNullOrEmpty(env.ChipRunInformation.Name))
                {
                    textBoxProjectName.Text = env.ChipRunInformation.Name;
                    textBoxProjectName.ReadOnly = true;
                }
                else
                {
                    if (env.UseBarcodeAsName)
                    {
                        textBoxProjectName.Text = env.ScanBarcode;
                    }
                    else
                    {
                        textBoxProjectName.Text = "";
                    }
                    textBoxProjectName.ReadOnly = false;
                }
            }

            // Apply stores a new run's Path as location plus name, so the parent folder gives back
            // the location; for example, a Path of D:\Runs\Chip1 shows D:\Runs.
            if (env.ChipRunInformation.UseTemplate)
            {
                textBoxProjectLocation.Text = env.ChipRunInformation.TemplatePath;
            }
            else
            {
                if (!string.IsNullOrEmpty(env.ChipRunInformation.Path))
                {
                    try
                    {
                        textBoxProjectLocation.Text = System.IO.Directory.GetParent(env.ChipRunInformation.Path).FullName;
                    }
                    catch
                    {
                        // GetParent throws on a malformed path, and the location is then left
                        // blank instead.
                        textBoxProjectLocation.Text = "";
                    }
                }
                else if (env.ProjectSetting != null && !string.IsNullOrEmpty(env.ProjectSetting.Path))
                {
                    textBoxProjectLocation.Text = env.ProjectSetting.Path;
                }
                else
                {
                    String projectPath = "";
                    if (RegistryAccess.GetValue(RegistryAccess.LastDataCollectionProjectPath, out projectPath))
                    {
                        textBoxProjectLocation.Text = projectPath;
                    }
                    else
                    {
                        textBoxProjectLocation.Text = "";
                    }
                }
            }

            // When project settings exist, importing is not offered, and the next line forces a
            // new run even if the stored information says UseTemplate.
            if (env.ProjectSetting != null)
            {
                radioButtonImportChipRun.Enabled = false;
            }
            else
            {
                radioButtonImportChipRun.Enabled = true;
            }
            useNewRun = !env.ChipRunInformation.UseTemplate || env.ProjectSetting != null;
            // Checked raises CheckedChanged only on an actual change, so the handlers run only
            // when the run type switches here; the name and location filled above are put back
            // afterwards.
            string shownName = textBoxProjectName.Text;
            string shownLocation = textBoxProjectLocation.Text;
            radioButtonNewChipRun.Checked = useNewRun;
            radioButtonImportChipRun.Checked = !useNewRun;
            textBoxProjectName.Text = shownName;
            textBoxProjectLocation.Text = shownLocation;

            // With block tracking, the array-usage control takes the run-type group's place, and
            // the name group moves 10 pixels below it.
            ChipDefinition chip = VelnoRiaChip.GetChipDef(env.ChipDefinitionName);
            if (chip.ChipBlockTracking)
            {
                gbChipRunType.Visible = false;
                ucFlexArrayUsage.Visible = true;
                ucFlexArrayUsage.Top = gbChipRunType.Top;
                gbChipRunNameLoc.Top = ucFlexArrayUsage.Bottom + 10;
                // The used blocks and acquisition times for this barcode are loaded into the chip
                // definition before the control is initialized from it.
                bool[] usedBlocks = ChipUsageDB.GetChipUsage(env.ScanBarcode);
                DateTime[] acqTime = ChipUsageDB.GetChipAcqTime(env.ScanBarcode);
                chip.CamberInformation.SetUsedBlocks(usedBlocks, acqTime);
                ucFlexArrayUsage.Initialize(chip);
                // A negative number of remaining use days means the chip is past its expiration
                // interval, and the control shows a notice.
                if (ChipUsageDB.GetChipRemainingUseDays(env.ScanBarcode, chip.ExpirationDays) < 0)
                {
                    ucFlexArrayUsage.ChipMessage = "This chip\nhas passed the\nrecommended\nuse interval";
                }
                label_BarcoseStatus.Text = "Select Arrays, enter the chip run name and file location, and then click Next.";
            }
            else
            {
                gbChipRunType.Visible = true;
                ucFlexArrayUsage.Visible = false;
                // Without block tracking, the name group sits 12 pixels below the run-type group.
                gbChipRunNameLoc.Top = gbChipRunType.Bottom + 12;
                label_BarcoseStatus.Text = "Enter the chip run name and file location, and then click Next.";
            }

            OnRunChange();
        }

        /// <summary>
        /// Once a window handle exists, the method is queued with BeginInvoke and runs later on the
        /// UI thread, even when called from that thread; before that, it runs at once on the
        /// caller's thread.
        /// </summary>
        private void DoInvoke(MethodInvoker method)
        {
            if (InvokeRequired || IsHandleCreated)
            {
                BeginInvoke(method);
            }
            else
            {
                method.Invoke();
            }
        }

        /// <summary>
        /// Raised for both check and uncheck; only the newly checked side resets the fields, but
        /// OnRunChange runs either way.
        /// </summary>
        private void radioButtonNewChipRun_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonNewChipRun.Checked)
            {
                useNewRun = true;
                // The location is cleared so that a .bml file path from import mode is not kept as
                // a folder.
                textBoxProjectLocation.Text = "";
                if (checkBoxUseBarcodeAsProjectName.Checked)
                {
                    textBoxProjectName.Text = env.ScanBarcode;
                }
                else
                {
                    textBoxProjectName.Text = "";
                }
            }
            OnRunChange();
        }

        private void radioButtonImportChipRun_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonImportChipRun.Checked)
            {
                useNewRun = false;
                // This changes the environment at once, before Apply; Apply later sets it again
                // from the checkbox.
                env.UseBarcodeAsName = false;
                textBoxProjectLocation.Text = "";
                textBoxProjectName.Text = "";
            }
            OnRunChange();
        }

        /// <summary>
        /// Both branches give the group the same title. New-run mode lets the checkbox decide
        /// whether the name is editable and drops any template, while import mode locks the name
        /// and hides and disables the checkbox.
        /// </summary>
        private void OnRunChange()
        {
            if (useNewRun)
            {
                gbChipRunNameLoc.Text = "Chip Run Name and Location";
                textBoxProjectName.ReadOnly = checkBoxUseBarcodeAsProjectName.Checked;
                checkBoxUseBarcodeAsProjectName.Visible = true;
                checkBoxUseBarcodeAsProjectName.Enabled = true;
                template = null;
            }
            else
            {
                gbChipRunNameLoc.Text = "Chip Run Name and Location";
                textBoxProjectName.ReadOnly = true;
                checkBoxUseBarcodeAsProjectName.Visible = false;
                checkBoxUseBarcodeAsProjectName.Enabled = false;
            }
        }

        /// <summary>
        /// Runs the update through Invoke, so it executes on the UI thread and the caller waits
        /// until it finishes; this requires the control's handle to exist.
        /// </summary>
        public void Apply()
        {
            MethodInvoker myInovkeDelegate = new MethodInvoker(
                () =>
                {
                    env.UseBarcodeAsName = checkBoxUseBarcodeAsProjectName.Checked;

                    if (useNewRun)
                    {
                        env.ChipRunInformation.UseTemplate = false;
                        env.ChipRunInformation.TemplatePath = null;
                        if (checkBoxUseBarcodeAsProjectName.Checked)
                        {
                            env.ChipRunInformation.Name = env.ScanBarcode;
                            // The trimmed location is joined with the run name; for example, "
                            // D:\Runs " and "Run1" give D:\Runs\Run1, which is used for both Path
                            // and ParsedPath.
                            env.ChipRunInformation.Path = Path.Combine(textBoxProjectLocation.Text.Trim(), env.ScanBarcode);
                            env.ChipRunInformation.ParsedPath = env.ChipRunInformation.Path;
                        }
                        else
                        {
                            string name = textBoxProjectName.Text.Trim();
                            env.ChipRunInformation.Name = name;
                            env.ChipRunInformation.Path = Path.Combine(textBoxProjectLocation.Text.Trim(), name);
                            env.ChipRunInformation.ParsedPath = env.ChipRunInformation.Path;
                        }
                    }
                    else
                    {
                        // The name is stored untrimmed, and both Path and ParsedPath become the
                        // template file's folder; for example, D:\Runs\a.bml gives D:\Runs.
                        env.ChipRunInformation.UseTemplate = true;
                        env.ChipRunInformation.Name = textBoxProjectName.Text;
                        env.ChipRunInformation.TemplatePath = textBoxProjectLocation.Text.Trim();
                        env.ChipRunInformation.ParsedPath = Path.GetDirectoryName(env.ChipRunInformation.TemplatePath);
                        env.ChipRunInformation.Path = env.ChipRunInformation.ParsedPath;
                    }
                    ChipDefinition chip = VelnoRiaChip.GetChipDef(env.ChipDefinitionName);
                    if (chip.ChipBlockTracking)
                    {
                        // Copies the arrays the user selected in the usage control into the run
                        // settings.
                        env.ChipRunInformation.ActiveBlocks = chip.CamberInformation.GetActiveBlocks();
                    }

                }
            );
            Invoke(myInovkeDelegate);

        }

        /// <summary>
        /// Adds messages to the caller's lists and returns early at some failures, so later checks,
        /// including the array check at the end, are skipped after those.
        /// </summary>
        public void ValidatePage(List<string> errors, List<string> warnings)
        {
            // An empty name is an error only for a new run without the barcode option; in every
            // other case the name is still checked for characters that are invalid in paths.
            if (radioButtonNewChipRun.Checked && !checkBoxUseBarcodeAsProjectName.Checked && textBoxProjectName.Text.Trim().Length == 0)
            {
                errors.Add("The chip run name is empty");
            } 
            else
            {
                char[] inv = Path.GetInvalidPathChars();
                bool found = false;
                foreach (char c in inv)
                {
                    if(textBoxProjectName.Text.Trim().Contains(c.ToString()))
                        found = true;
                }
                if (found)
                {
                    errors.Add("Illegal Chip run name");
                }

            }

            // An empty location ends validation here, so the block-selection check below is not
            // reached.
            if (textBoxProjectLocation.Text.Trim().Length == 0)
            {
                errors.Add("The chip run path is empty");
                return;
            }
            else
            {
                if (radioButtonImportChipRun.Checked)
                {
                    try
                    {
                        // The file is reopened because its content may have changed since it was
                        // browsed; any exception while opening or closing it becomes an error and
                        // ends validation.
                        template = ChipRun.Open(textBoxProjectLocation.Text.Trim(), false);
                        template.CloseFile();
                    }
                    catch
                    {
                        errors.Add("The pre-defined chip run is not valid or cannot be accessed");
                        return;
                    }
                    if (template == null)
                    {
                        errors.Add("The pre-defined chip run is not valid or cannot be accessed");
                    }
                    if (template != null && template.iNumOfImageData > 0)
                    {
                        errors.Add("The pre-defined chip run is not empty");
                    }
                    if (template != null && !string.IsNullOrEmpty(template.Barcode) && template.Barcode != env.ScanBarcode)
                    {
                        warnings.Add(string.Format("The barcode contained in the pre-defined chip run ({0}) is different from the chip barcode ({1})", template.Barcode, env.ScanBarcode));
                    }
                }
                else if (radioButtonNewChipRun.Checked)
                {
                    string projectPath;
                    if (checkBoxUseBarcodeAsProjectName.Checked)
                    {
                        projectPath = Path.Combine(textBoxProjectLocation.Text.Trim(), env.ScanBarcode);
                    }
                    else
                    {
                        projectPath = Path.Combine(textBoxProjectLocation.Text.Trim(), textBoxProjectName.Text.Trim());
                    }

                    // The combined folder path is checked against the limit; for example, a
                    // 170-character location with a 10-character name gives 181 characters with
                    // the separator, which is over 180.
                    if (projectPath.Length > ParamLimit.MaxProjectPathLength)
                    {
                        errors.Add(string.Format("The length of chip run folder name should NOT be over {0}.", ParamLimit.MaxProjectPathLength));
                        return;
                    }
                    else
                    {
                        try
                        {
                            // A run file already present in the target folder is an error, and
                            // exceptions from building the path are ignored.
                            FileInfo bmlPath = new FileInfo(Path.Combine(projectPath, DATA_FILE_PATH.ChipRunFileNameWithoutPath));
                            if (bmlPath.Exists)
                            {
                                errors.Add(string.Format("There is already a chip run saved at {0}.\n", projectPath));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // For block-tracking chips, at least one array must be selected in the usage control.
            if (VelnoRiaChip.GetChipDef(env.ChipDefinitionName).ChipBlockTracking && !VelnoRiaChip.GetChipDef(env.ChipDefinitionName).CamberInformation.IsAnyActiveBlock())
            {
                errors.Add(String.Format("Please select one or more SubArray."));
            }
        }
    }

    /// <summary>
    /// Limit, in characters, on the folder path of a new chip run, as checked by ValidatePage.
    /// </summary>
    public class ParamLimit
    {
        public static int MaxProjectPathLength = 180;
    }
}

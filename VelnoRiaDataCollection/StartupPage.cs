/*
 * Start page of the data collection UI. It lets the user start a new run, resume a recovered one,
 * eject or close the tray, and pick a project setting loaded from .crs files. Button clicks queue
 * named events on the GUIExecutor. Each StepDone raised by that executor re-asks which events it
 * would accept and enables the buttons to match. ShowPage fills the setting list, and ShowRecovery
 * and ShowLampWarning toggle their panels. The chosen setting is written into the shared
 * GUIEnvironment and remembered in the registry under "LastProjectSettingName".
 */
using System;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;
using System.IO;
using StateMachine;
using Pelmemex.VelnoRia.DataModel;
using System.Collections.Generic;
namespace VelnoRiaDataCollection
{
  public partial class StartupPage : UserControl, IPageUpdate
  {
    private GUIExecutor gui;
    private GUIEnvironment env;

    public StartupPage(GUIExecutor gui, GUIEnvironment env)
    {
      this.gui = gui;
      this.env = env;
      gui.StepDone += new EventHandler(gui_StepDone);

      InitializeComponent();

      // Both image pairs share the same designer location, so only the pair that matches the
      // instrument model flag is made visible.
      if (env.IsVelnoRiaHD)
      {
        this.pbVelnoRiaHDLogo.Visible = true;
        this.pbVelnoRiaHDSystem.Visible = true;
        this.pbVelnoRiaLogo.Visible = false;
        this.pbVelnoRiaSystem.Visible = false;
      }
      else
      {
        this.pbVelnoRiaHDLogo.Visible = false;
        this.pbVelnoRiaHDSystem.Visible = false;
        this.pbVelnoRiaLogo.Visible = true;
        this.pbVelnoRiaSystem.Visible = true;
      }
    }

    /// <summary>
    /// Refreshes only while the page is visible; a hidden page keeps its last button states until
    /// UpdatePage runs again.
    /// </summary>
    void gui_StepDone(object sender, EventArgs e)
    {
      if (this.Visible)
      {
        this.UpdatePage();
      }
    }

    /// <summary>
    /// Once a window handle exists, the delegate is posted with BeginInvoke and runs later on the
    /// UI thread, even when called from that thread. Before the handle exists, it runs at once on
    /// the caller's thread.
    /// </summary>
    private void DoInvoke(MethodInvoker method)
    {
      if (this.InvokeRequired || this.IsHandleCreated)
      {
        this.BeginInvoke(method);
      }
      else
      {
        method();
      }
    }

    /// <summary>
    /// Show Recovery Info
    /// </summary>
    public void ShowRecovery(ChipRunInformation recoveryInfo)
    {
      this.DoInvoke(delegate()
        {
          // A null recovery record hides both the resume button and its details panel.
          if (recoveryInfo == null)
          {
            this.buttonResumeRun.Visible = false;
            this.panelResumeInformation.Visible = false;
          }
          else
          {
            this.buttonResumeRun.Visible = true;
            this.panelResumeInformation.Visible = true;
            this.labelChipBarcode.Text = recoveryInfo.Barcode;
            this.labelChipPath.Text = recoveryInfo.ParsedPath;
          }
        });
    }

    /// <summary>
    /// Shows or hides the lamp usage warning
    /// </summary>
    /// <param name="show">true/false value to show/hide warning message</param>
    public void ShowLampWarning(bool show)
    {
      this.DoInvoke(delegate()
        {
          this.warningTitle.Visible = show;
          this.lampUsageWarning.Visible = show;
        });
    }

    private void buttonNewRun_Click(object sender, EventArgs e)
    {
      //update gui environment
      if (this.comboBoxEditProjectSetting.SelectedItem != ProjectSetting.None)
      {
        // The None entry clears the setting to null. The as-cast also yields null when the
        // selected item is not a ProjectSetting.
        env.ProjectSetting = this.comboBoxEditProjectSetting.SelectedItem as ProjectSetting;
      }
      else
      {
        env.ProjectSetting = null;
      }

      // A stored name makes ShowPage reselect it and tick the box next time. An empty string makes
      // ShowPage select None and leave the box unticked.
      if (this.checkBoxRememberProjectSetting.Checked)
      {
        RegistryAccess.SetValue("LastProjectSettingName", this.env.ProjectSetting != null ? this.env.ProjectSetting.Name : "");
      }
      else
      {
        RegistryAccess.SetValue("LastProjectSettingName", "");
      }
      gui.QueueEvent(GUIEventNames.NewRun);
    }

    private void buttonResumeRun_Click(object sender, EventArgs e)
    {
      gui.QueueEvent(GUIEventNames.ResumeRun);
    }

    private void buttonEjectTray_Click(object sender, EventArgs e)
    {
      // EJECT is preferred when the executor accepts it, otherwise LOAD is tried; if neither is
      // accepted, the click does nothing.
      if (this.gui.PreviewTriggerEvent("EJECT"))
      {
        this.gui.QueueEvent("EJECT");
      }
      else if (this.gui.PreviewTriggerEvent("LOAD"))
      {
        this.gui.QueueEvent("LOAD");
      }
    }

    /// <summary>
    /// Touches controls directly without DoInvoke, so it has to be called on the UI thread.
    /// </summary>
    public void ShowPage()
    {
      List<ProjectSetting> projectSettingList = new List<ProjectSetting>();
      try
      {
        // A failure to list the folder is swallowed and treated like an empty folder; a file that
        // fails to open is skipped on its own.
        string[] cfgFiles = Directory.GetFiles(DATACOLLECTION_WRITTABLE_FILE_PATH.ProjectSettingsPath, "*.crs");
        foreach (string cfgFile in cfgFiles)
        {
          try
          {
            ProjectSetting projectSetting = ProjectSetting.Open(cfgFile);
            projectSetting.SettingPath = cfgFile;
            // The name is the file name without extension, e.g. Default.crs gives Default, and it
            // is the value stored in and matched against the registry.
            projectSetting.Name = Path.GetFileNameWithoutExtension(cfgFile);
            projectSettingList.Add(projectSetting);
          }
          catch (Exception) { }
        }
      }
      catch
      {
      }

      // With no usable settings, the selector, its label and the checkbox are hidden, and the
      // combo items are left as they were.
      if (projectSettingList.Count == 0)
      {
        comboBoxEditProjectSetting.Visible = false;
        labelSettings.Visible = false;
        checkBoxRememberProjectSetting.Visible = false;

        return;
      }

      comboBoxEditProjectSetting.Properties.Items.Clear();
      // None is always the first entry, so a run can start without a setting.
      comboBoxEditProjectSetting.Properties.Items.Add(ProjectSetting.None);
      foreach (ProjectSetting projectSetting in projectSettingList)
      {
        comboBoxEditProjectSetting.Properties.Items.Add(projectSetting);
      }

      string lastSelectedProjectSetting;
      RegistryAccess.GetValue("LastProjectSettingName", out lastSelectedProjectSetting);

      // If the stored name matches no loaded setting, the current selection is left unchanged.
      if (!string.IsNullOrEmpty(lastSelectedProjectSetting))
      {
        foreach (ProjectSetting projectSetting in comboBoxEditProjectSetting.Properties.Items)
        {
          if (projectSetting.Name != null &&
            projectSetting.Name == lastSelectedProjectSetting)
          {
            comboBoxEditProjectSetting.SelectedItem = projectSetting;

            break;
          }
        }
      }
      else
      {
        comboBoxEditProjectSetting.SelectedItem = ProjectSetting.None;
      }

      comboBoxEditProjectSetting.Visible = true;
      labelSettings.Visible = true;
      checkBoxRememberProjectSetting.Visible = true;

      // The box is ticked whenever a name was stored, even one that matched no file.
      checkBoxRememberProjectSetting.Checked = !string.IsNullOrEmpty(lastSelectedProjectSetting);
    }

    public void UpdatePage()
    {
      this.DoInvoke(delegate()
      {
        // If both events are accepted, the second check runs last and the button ends up reading
        // Close Tray.
        bool ejectable = this.gui.PreviewTriggerEvent("EJECT");
        bool closeable = this.gui.PreviewTriggerEvent("LOAD");

        this.buttonEjectTray.Enabled = ejectable || closeable;
        // Comparing the text first avoids reassigning the image on every step.
        if (ejectable && this.buttonEjectTray.Text != "Eject")
        {
          this.buttonEjectTray.Text = "Eject";
          this.buttonEjectTray.Image = Properties.Resources.eject_export;
        }
        if (closeable && this.buttonEjectTray.Text != "Close Tray")
        {
          this.buttonEjectTray.Text = "Close Tray";
          this.buttonEjectTray.Image = Properties.Resources.close_import;
        }

        this.buttonNewRun.Enabled = this.gui.PreviewTriggerEvent(GUIEventNames.NewRun);
        this.buttonResumeRun.Enabled = this.gui.PreviewTriggerEvent(GUIEventNames.ResumeRun);

        // This only ever hides recovery info, and only when the stored crash path is read
        // successfully and is empty. ShowRecovery posts again through DoInvoke, so the hiding
        // happens one turn later.
        string recPath = "";
        if (RegistryAccess.GetValue(RegistryAccess.LastCrashedProjectPath, out recPath) && string.IsNullOrEmpty(recPath))
        {
          ShowRecovery(null);
        }
      });
    }

    private void linkLabelPelmemexHome_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Hands the link text to the shell, which opens it with its default handler.
      System.Diagnostics.Process.Start(linkLabelPelmemexHome.Text);
    }
  }
}

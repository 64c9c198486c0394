namespace VelnoRiaDataCollection
{
  partial class StartupPage
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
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
      DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupPage));
      this.warningTitle = new System.Windows.Forms.Label();
      this.lampUsageWarning = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.linkLabelPelmemexHome = new System.Windows.Forms.LinkLabel();
      this.buttonResumeRun = new System.Windows.Forms.Button();
      this.panelResumeInformation = new System.Windows.Forms.Panel();
      this.labelChipPath = new System.Windows.Forms.Label();
      this.labelChipBarcode = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.buttonEjectTray = new System.Windows.Forms.Button();
      this.labelSettings = new System.Windows.Forms.Label();
      this.comboBoxEditProjectSetting = new DevExpress.XtraEditors.ComboBoxEdit();
      this.buttonNewRun = new System.Windows.Forms.Button();
      this.pbVelnoRiaSystem = new System.Windows.Forms.PictureBox();
      this.pbVelnoRiaLogo = new System.Windows.Forms.PictureBox();
      this.checkBoxRememberProjectSetting = new System.Windows.Forms.CheckBox();
      this.pbVelnoRiaHDSystem = new System.Windows.Forms.PictureBox();
      this.pbVelnoRiaHDLogo = new System.Windows.Forms.PictureBox();
      this.panelResumeInformation.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditProjectSetting.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbVelnoRiaSystem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbVelnoRiaLogo)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbVelnoRiaHDSystem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbVelnoRiaHDLogo)).BeginInit();
      this.SuspendLayout();
      // 
      // warningTitle
      // 
      this.warningTitle.AutoSize = true;
      this.warningTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.warningTitle.ForeColor = System.Drawing.Color.Red;
      this.warningTitle.Location = new System.Drawing.Point(465, 528);
      this.warningTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.warningTitle.Name = "warningTitle";
      this.warningTitle.Size = new System.Drawing.Size(78, 17);
      this.warningTitle.TabIndex = 19;
      this.warningTitle.Text = "Warning :";
      this.warningTitle.Visible = false;
      // 
      // lampUsageWarning
      // 
      this.lampUsageWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lampUsageWarning.ForeColor = System.Drawing.Color.Red;
      this.lampUsageWarning.Location = new System.Drawing.Point(556, 528);
      this.lampUsageWarning.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lampUsageWarning.Name = "lampUsageWarning";
      this.lampUsageWarning.Size = new System.Drawing.Size(424, 54);
      this.lampUsageWarning.TabIndex = 18;
      this.lampUsageWarning.Text = "Lamp has exceeded its expected life.  Please contact Pelmemex\'s technical support" +
          " to arrange for replacement\r\n";
      this.lampUsageWarning.Visible = false;
      // 
      // label1
      // 
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
      this.label1.Location = new System.Drawing.Point(375, 166);
      this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(377, 64);
      this.label1.TabIndex = 15;
      this.label1.Text = "Welcome to VelnoRia Data Collection Software. \r\n\r\nFor more product information," +
          " please visit:";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // linkLabelPelmemexHome
      // 
      this.linkLabelPelmemexHome.AutoSize = true;
      this.linkLabelPelmemexHome.Cursor = System.Windows.Forms.Cursors.Hand;
      this.linkLabelPelmemexHome.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.linkLabelPelmemexHome.Location = new System.Drawing.Point(451, 242);
      this.linkLabelPelmemexHome.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.linkLabelPelmemexHome.Name = "linkLabelPelmemexHome";
      this.linkLabelPelmemexHome.Size = new System.Drawing.Size(188, 18);
      this.linkLabelPelmemexHome.TabIndex = 16;
      this.linkLabelPelmemexHome.TabStop = true;
      this.linkLabelPelmemexHome.Text = "http://www.pelmemex.com";
      this.linkLabelPelmemexHome.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelPelmemexHome_LinkClicked);
      // 
      // buttonResumeRun
      // 
      this.buttonResumeRun.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.buttonResumeRun.Location = new System.Drawing.Point(455, 361);
      this.buttonResumeRun.Margin = new System.Windows.Forms.Padding(4);
      this.buttonResumeRun.Name = "buttonResumeRun";
      this.buttonResumeRun.Size = new System.Drawing.Size(209, 44);
      this.buttonResumeRun.TabIndex = 17;
      this.buttonResumeRun.Text = "Resume Run";
      this.buttonResumeRun.UseVisualStyleBackColor = true;
      this.buttonResumeRun.Visible = false;
      this.buttonResumeRun.Click += new System.EventHandler(this.buttonResumeRun_Click);
      // 
      // panelResumeInformation
      // 
      this.panelResumeInformation.Controls.Add(this.labelChipPath);
      this.panelResumeInformation.Controls.Add(this.labelChipBarcode);
      this.panelResumeInformation.Controls.Add(this.label2);
      this.panelResumeInformation.Controls.Add(this.label3);
      this.panelResumeInformation.Location = new System.Drawing.Point(437, 405);
      this.panelResumeInformation.Margin = new System.Windows.Forms.Padding(4);
      this.panelResumeInformation.Name = "panelResumeInformation";
      this.panelResumeInformation.Size = new System.Drawing.Size(512, 114);
      this.panelResumeInformation.TabIndex = 20;
      this.panelResumeInformation.Visible = false;
      // 
      // labelChipPath
      // 
      this.labelChipPath.Location = new System.Drawing.Point(25, 63);
      this.labelChipPath.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.labelChipPath.Name = "labelChipPath";
      this.labelChipPath.Size = new System.Drawing.Size(483, 52);
      this.labelChipPath.TabIndex = 2;
      this.labelChipPath.Text = "label4";
      // 
      // labelChipBarcode
      // 
      this.labelChipBarcode.AutoSize = true;
      this.labelChipBarcode.Location = new System.Drawing.Point(103, 14);
      this.labelChipBarcode.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.labelChipBarcode.Name = "labelChipBarcode";
      this.labelChipBarcode.Size = new System.Drawing.Size(46, 17);
      this.labelChipBarcode.TabIndex = 1;
      this.labelChipBarcode.Text = "label2";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(5, 42);
      this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(103, 17);
      this.label2.TabIndex = 0;
      this.label2.Text = "Chip Run Path:";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(5, 14);
      this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(97, 17);
      this.label3.TabIndex = 0;
      this.label3.Text = "Chip Barcode:";
      // 
      // buttonEjectTray
      // 
      this.buttonEjectTray.Image = Properties.Resources.eject_export;
      this.buttonEjectTray.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.buttonEjectTray.Location = new System.Drawing.Point(165, 514);
      this.buttonEjectTray.Margin = new System.Windows.Forms.Padding(4);
      this.buttonEjectTray.Name = "buttonEjectTray";
      this.buttonEjectTray.Size = new System.Drawing.Size(133, 31);
      this.buttonEjectTray.TabIndex = 21;
      this.buttonEjectTray.Text = "Eject";
      this.buttonEjectTray.UseVisualStyleBackColor = true;
      this.buttonEjectTray.Click += new System.EventHandler(this.buttonEjectTray_Click);
      // 
      // labelSettings
      // 
      this.labelSettings.AutoSize = true;
      this.labelSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelSettings.ForeColor = System.Drawing.SystemColors.ActiveCaption;
      this.labelSettings.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.labelSettings.Location = new System.Drawing.Point(681, 319);
      this.labelSettings.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.labelSettings.Name = "labelSettings";
      this.labelSettings.Size = new System.Drawing.Size(120, 17);
      this.labelSettings.TabIndex = 22;
      this.labelSettings.Text = "Project Setting:";
      this.labelSettings.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // comboBoxEditProjectSetting
      // 
      this.comboBoxEditProjectSetting.Location = new System.Drawing.Point(816, 310);
      this.comboBoxEditProjectSetting.Margin = new System.Windows.Forms.Padding(4);
      this.comboBoxEditProjectSetting.Name = "comboBoxEditProjectSetting";
      this.comboBoxEditProjectSetting.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
      this.comboBoxEditProjectSetting.Properties.AutoHeight = false;
      this.comboBoxEditProjectSetting.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo, "", 20, true, true, false, DevExpress.XtraEditors.ImageLocation.MiddleCenter, null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1, "", null, null, false)});
      this.comboBoxEditProjectSetting.Properties.DropDownRows = 12;
      this.comboBoxEditProjectSetting.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
      this.comboBoxEditProjectSetting.Properties.LookAndFeel.UseWindowsXPTheme = true;
      this.comboBoxEditProjectSetting.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
      this.comboBoxEditProjectSetting.Size = new System.Drawing.Size(213, 25);
      this.comboBoxEditProjectSetting.TabIndex = 23;
      // 
      // buttonNewRun
      // 
      this.buttonNewRun.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.buttonNewRun.Image = Properties.Resources.note_new;
      this.buttonNewRun.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.buttonNewRun.Location = new System.Drawing.Point(455, 302);
      this.buttonNewRun.Margin = new System.Windows.Forms.Padding(4);
      this.buttonNewRun.Name = "buttonNewRun";
      this.buttonNewRun.Size = new System.Drawing.Size(209, 44);
      this.buttonNewRun.TabIndex = 17;
      this.buttonNewRun.Text = "Start a New Run";
      this.buttonNewRun.UseVisualStyleBackColor = true;
      this.buttonNewRun.Click += new System.EventHandler(this.buttonNewRun_Click);
      // 
      // pbVelnoRiaSystem
      // 
      this.pbVelnoRiaSystem.Image = ((System.Drawing.Image)(resources.GetObject("pbVelnoRiaSystem.Image")));
      this.pbVelnoRiaSystem.Location = new System.Drawing.Point(61, 174);
      this.pbVelnoRiaSystem.Margin = new System.Windows.Forms.Padding(4);
      this.pbVelnoRiaSystem.Name = "pbVelnoRiaSystem";
      this.pbVelnoRiaSystem.Size = new System.Drawing.Size(282, 311);
      this.pbVelnoRiaSystem.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pbVelnoRiaSystem.TabIndex = 14;
      this.pbVelnoRiaSystem.TabStop = false;
      // 
      // pbVelnoRiaLogo
      // 
      this.pbVelnoRiaLogo.BackColor = System.Drawing.Color.White;
      this.pbVelnoRiaLogo.Image = ((System.Drawing.Image)(resources.GetObject("pbVelnoRiaLogo.Image")));
      this.pbVelnoRiaLogo.InitialImage = ((System.Drawing.Image)(resources.GetObject("pbVelnoRiaLogo.InitialImage")));
      this.pbVelnoRiaLogo.Location = new System.Drawing.Point(240, 29);
      this.pbVelnoRiaLogo.Margin = new System.Windows.Forms.Padding(4);
      this.pbVelnoRiaLogo.Name = "pbVelnoRiaLogo";
      this.pbVelnoRiaLogo.Size = new System.Drawing.Size(553, 113);
      this.pbVelnoRiaLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.pbVelnoRiaLogo.TabIndex = 13;
      this.pbVelnoRiaLogo.TabStop = false;
      // 
      // checkBoxRememberProjectSetting
      // 
      this.checkBoxRememberProjectSetting.AutoSize = true;
      this.checkBoxRememberProjectSetting.Location = new System.Drawing.Point(816, 361);
      this.checkBoxRememberProjectSetting.Margin = new System.Windows.Forms.Padding(4);
      this.checkBoxRememberProjectSetting.Name = "checkBoxRememberProjectSetting";
      this.checkBoxRememberProjectSetting.Size = new System.Drawing.Size(195, 21);
      this.checkBoxRememberProjectSetting.TabIndex = 24;
      this.checkBoxRememberProjectSetting.Text = "Remember Project Setting";
      this.checkBoxRememberProjectSetting.UseVisualStyleBackColor = true;
      // 
      // pbVelnoRiaHDSystem
      // 
      this.pbVelnoRiaHDSystem.Image = ((System.Drawing.Image)(resources.GetObject("pbVelnoRiaHDSystem.Image")));
      this.pbVelnoRiaHDSystem.Location = new System.Drawing.Point(61, 174);
      this.pbVelnoRiaHDSystem.Margin = new System.Windows.Forms.Padding(4);
      this.pbVelnoRiaHDSystem.Name = "pbVelnoRiaHDSystem";
      this.pbVelnoRiaHDSystem.Size = new System.Drawing.Size(282, 311);
      this.pbVelnoRiaHDSystem.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pbVelnoRiaHDSystem.TabIndex = 25;
      this.pbVelnoRiaHDSystem.TabStop = false;
      // 
      // pbVelnoRiaHDLogo
      // 
      this.pbVelnoRiaHDLogo.BackColor = System.Drawing.Color.White;
      this.pbVelnoRiaHDLogo.Image = ((System.Drawing.Image)(resources.GetObject("pbVelnoRiaHDLogo.Image")));
      this.pbVelnoRiaHDLogo.Location = new System.Drawing.Point(240, 29);
      this.pbVelnoRiaHDLogo.Margin = new System.Windows.Forms.Padding(4);
      this.pbVelnoRiaHDLogo.Name = "pbVelnoRiaHDLogo";
      this.pbVelnoRiaHDLogo.Size = new System.Drawing.Size(553, 113);
      this.pbVelnoRiaHDLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.pbVelnoRiaHDLogo.TabIndex = 26;
      this.pbVelnoRiaHDLogo.TabStop = false;
      // 
      // StartupPage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.pbVelnoRiaHDLogo);
      this.Controls.Add(this.pbVelnoRiaHDSystem);
      this.Controls.Add(this.checkBoxRememberProjectSetting);
      this.Controls.Add(this.comboBoxEditProjectSetting);
      this.Controls.Add(this.labelSettings);
      this.Controls.Add(this.buttonEjectTray);
      this.Controls.Add(this.panelResumeInformation);
      this.Controls.Add(this.warningTitle);
      this.Controls.Add(this.lampUsageWarning);
      this.Controls.Add(this.buttonResumeRun);
      this.Controls.Add(this.buttonNewRun);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.linkLabelPelmemexHome);
      this.Controls.Add(this.pbVelnoRiaSystem);
      this.Controls.Add(this.pbVelnoRiaLogo);
      this.Margin = new System.Windows.Forms.Padding(4);
      this.Name = "StartupPage";
      this.Size = new System.Drawing.Size(1033, 608);
      this.panelResumeInformation.ResumeLayout(false);
      this.panelResumeInformation.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditProjectSetting.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbVelnoRiaSystem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbVelnoRiaLogo)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbVelnoRiaHDSystem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbVelnoRiaHDLogo)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Label warningTitle;
    private System.Windows.Forms.Label lampUsageWarning;
    private System.Windows.Forms.Button buttonNewRun;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.LinkLabel linkLabelPelmemexHome;
    private System.Windows.Forms.PictureBox pbVelnoRiaSystem;
    private System.Windows.Forms.PictureBox pbVelnoRiaLogo;
    private System.Windows.Forms.Button buttonResumeRun;
    private System.Windows.Forms.Panel panelResumeInformation;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label labelChipBarcode;
    private System.Windows.Forms.Label labelChipPath;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button buttonEjectTray;
    private System.Windows.Forms.Label labelSettings;
    private DevExpress.XtraEditors.ComboBoxEdit comboBoxEditProjectSetting;
    private System.Windows.Forms.CheckBox checkBoxRememberProjectSetting;
    private System.Windows.Forms.PictureBox pbVelnoRiaHDSystem;
    private System.Windows.Forms.PictureBox pbVelnoRiaHDLogo;
  }
}

namespace VelnoRiaDataCollection
{
    partial class ProjectPage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectPage));
            this.checkBoxUseBarcodeAsProjectName = new System.Windows.Forms.CheckBox();
            this.buttonBrowseProjectLocation = new System.Windows.Forms.Button();
            this.labelName = new System.Windows.Forms.Label();
            this.labelLocation = new System.Windows.Forms.Label();
            this.textBoxProjectName = new System.Windows.Forms.TextBox();
            this.textBoxProjectLocation = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label_BarcoseStatus = new System.Windows.Forms.Label();
            this.gbChipRunType = new System.Windows.Forms.GroupBox();
            this.radioButtonImportChipRun = new System.Windows.Forms.RadioButton();
            this.radioButtonNewChipRun = new System.Windows.Forms.RadioButton();
            this.gbChipRunNameLoc = new System.Windows.Forms.GroupBox();
            this.ucFlexArrayUsage = new Pelmemex.VelnoRia.UIControls.FlexMicroPlateControl();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.gbChipRunType.SuspendLayout();
            this.gbChipRunNameLoc.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxUseBarcodeAsProjectName
            // 
            this.checkBoxUseBarcodeAsProjectName.AutoSize = true;
            this.checkBoxUseBarcodeAsProjectName.Location = new System.Drawing.Point(253, 50);
            this.checkBoxUseBarcodeAsProjectName.Name = "checkBoxUseBarcodeAsProjectName";
            this.checkBoxUseBarcodeAsProjectName.Size = new System.Drawing.Size(133, 17);
            this.checkBoxUseBarcodeAsProjectName.TabIndex = 4;
            this.checkBoxUseBarcodeAsProjectName.Text = "Use Barcode as Name";
            this.checkBoxUseBarcodeAsProjectName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.checkBoxUseBarcodeAsProjectName.UseVisualStyleBackColor = true;
            this.checkBoxUseBarcodeAsProjectName.CheckedChanged += new System.EventHandler(this.checkBoxUseBarcodeAsProjectName_CheckedChanged);
            // 
            // buttonBrowseProjectLocation
            // 
            this.buttonBrowseProjectLocation.Location = new System.Drawing.Point(316, 102);
            this.buttonBrowseProjectLocation.Name = "buttonBrowseProjectLocation";
            this.buttonBrowseProjectLocation.Size = new System.Drawing.Size(69, 22);
            this.buttonBrowseProjectLocation.TabIndex = 1;
            this.buttonBrowseProjectLocation.Text = "Browse...";
            this.buttonBrowseProjectLocation.UseVisualStyleBackColor = true;
            this.buttonBrowseProjectLocation.Click += new System.EventHandler(this.buttonBrowseProjectLocation_Click);
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelName.Location = new System.Drawing.Point(4, 27);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(41, 13);
            this.labelName.TabIndex = 3;
            this.labelName.Text = "Name :";
            // 
            // labelLocation
            // 
            this.labelLocation.AutoSize = true;
            this.labelLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLocation.Location = new System.Drawing.Point(4, 79);
            this.labelLocation.Name = "labelLocation";
            this.labelLocation.Size = new System.Drawing.Size(54, 13);
            this.labelLocation.TabIndex = 2;
            this.labelLocation.Text = "Location :";
            // 
            // textBoxProjectName
            // 
            this.textBoxProjectName.Location = new System.Drawing.Point(61, 24);
            this.textBoxProjectName.Name = "textBoxProjectName";
            this.textBoxProjectName.Size = new System.Drawing.Size(324, 20);
            this.textBoxProjectName.TabIndex = 1;
            // 
            // textBoxProjectLocation
            // 
            this.textBoxProjectLocation.Location = new System.Drawing.Point(61, 76);
            this.textBoxProjectLocation.Name = "textBoxProjectLocation";
            this.textBoxProjectLocation.ReadOnly = true;
            this.textBoxProjectLocation.Size = new System.Drawing.Size(324, 20);
            this.textBoxProjectLocation.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(52, 52);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // label_BarcoseStatus
            // 
            this.label_BarcoseStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_BarcoseStatus.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.label_BarcoseStatus.Location = new System.Drawing.Point(61, 3);
            this.label_BarcoseStatus.Name = "label_BarcoseStatus";
            this.label_BarcoseStatus.Size = new System.Drawing.Size(303, 52);
            this.label_BarcoseStatus.TabIndex = 7;
            this.label_BarcoseStatus.Text = "Enter the chip run name and file location, and then click Next.";
            this.label_BarcoseStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // gbChipRunType
            // 
            this.gbChipRunType.Controls.Add(this.radioButtonImportChipRun);
            this.gbChipRunType.Controls.Add(this.radioButtonNewChipRun);
            this.gbChipRunType.Location = new System.Drawing.Point(3, 68);
            this.gbChipRunType.Name = "gbChipRunType";
            this.gbChipRunType.Size = new System.Drawing.Size(394, 93);
            this.gbChipRunType.TabIndex = 6;
            this.gbChipRunType.TabStop = false;
            this.gbChipRunType.Text = "Chip Run";
            // 
            // radioButtonImportChipRun
            // 
            this.radioButtonImportChipRun.AutoSize = true;
            this.radioButtonImportChipRun.Location = new System.Drawing.Point(13, 58);
            this.radioButtonImportChipRun.Name = "radioButtonImportChipRun";
            this.radioButtonImportChipRun.Size = new System.Drawing.Size(150, 17);
            this.radioButtonImportChipRun.TabIndex = 6;
            this.radioButtonImportChipRun.TabStop = true;
            this.radioButtonImportChipRun.Text = "Use a pre-defined chip run";
            this.radioButtonImportChipRun.UseVisualStyleBackColor = true;
            this.radioButtonImportChipRun.CheckedChanged += new System.EventHandler(this.radioButtonImportChipRun_CheckedChanged);
            // 
            // radioButtonNewChipRun
            // 
            this.radioButtonNewChipRun.AutoSize = true;
            this.radioButtonNewChipRun.Location = new System.Drawing.Point(13, 28);
            this.radioButtonNewChipRun.Name = "radioButtonNewChipRun";
            this.radioButtonNewChipRun.Size = new System.Drawing.Size(128, 17);
            this.radioButtonNewChipRun.TabIndex = 5;
            this.radioButtonNewChipRun.TabStop = true;
            this.radioButtonNewChipRun.Text = "This is a new chip run";
            this.radioButtonNewChipRun.UseVisualStyleBackColor = true;
            this.radioButtonNewChipRun.CheckedChanged += new System.EventHandler(this.radioButtonNewChipRun_CheckedChanged);
            // 
            // gbChipRunNameLoc
            // 
            this.gbChipRunNameLoc.Controls.Add(this.textBoxProjectName);
            this.gbChipRunNameLoc.Controls.Add(this.textBoxProjectLocation);
            this.gbChipRunNameLoc.Controls.Add(this.labelLocation);
            this.gbChipRunNameLoc.Controls.Add(this.labelName);
            this.gbChipRunNameLoc.Controls.Add(this.checkBoxUseBarcodeAsProjectName);
            this.gbChipRunNameLoc.Controls.Add(this.buttonBrowseProjectLocation);
            this.gbChipRunNameLoc.Location = new System.Drawing.Point(3, 186);
            this.gbChipRunNameLoc.Name = "gbChipRunNameLoc";
            this.gbChipRunNameLoc.Size = new System.Drawing.Size(394, 133);
            this.gbChipRunNameLoc.TabIndex = 9;
            this.gbChipRunNameLoc.TabStop = false;
            this.gbChipRunNameLoc.Text = "Chip Run Name and Location";
            // 
            // ucFlexArrayUsage
            // 
            this.ucFlexArrayUsage.Location = new System.Drawing.Point(30, 325);
            this.ucFlexArrayUsage.Name = "ucFlexArrayUsage";
            this.ucFlexArrayUsage.Size = new System.Drawing.Size(343, 230);
            this.ucFlexArrayUsage.TabIndex = 10;
            // 
            // ProjectPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ucFlexArrayUsage);
            this.Controls.Add(this.gbChipRunNameLoc);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label_BarcoseStatus);
            this.Controls.Add(this.gbChipRunType);
            this.Name = "ProjectPage";
            this.Size = new System.Drawing.Size(400, 453);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.gbChipRunType.ResumeLayout(false);
            this.gbChipRunType.PerformLayout();
            this.gbChipRunNameLoc.ResumeLayout(false);
            this.gbChipRunNameLoc.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox checkBoxUseBarcodeAsProjectName;
        private System.Windows.Forms.Button buttonBrowseProjectLocation;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelLocation;
        private System.Windows.Forms.TextBox textBoxProjectName;
        private System.Windows.Forms.TextBox textBoxProjectLocation;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label_BarcoseStatus;
        private System.Windows.Forms.GroupBox gbChipRunType;
        private System.Windows.Forms.RadioButton radioButtonImportChipRun;
        private System.Windows.Forms.RadioButton radioButtonNewChipRun;
        private System.Windows.Forms.GroupBox gbChipRunNameLoc;
        private Pelmemex.VelnoRia.UIControls.FlexMicroPlateControl ucFlexArrayUsage;
    }
}

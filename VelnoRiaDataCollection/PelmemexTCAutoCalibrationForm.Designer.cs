namespace VelnoRiaDataCollection
{
    partial class PelmemexTCAutoCalibrationForm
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
            this.txtBoxBottomRight = new System.Windows.Forms.TextBox();
            this.txtBoxBottomLeft = new System.Windows.Forms.TextBox();
            this.txtBoxTopRight = new System.Windows.Forms.TextBox();
            this.txtBoxCentre = new System.Windows.Forms.TextBox();
            this.txtBoxTopLeft = new System.Windows.Forms.TextBox();
            this.txtBoxMin = new System.Windows.Forms.TextBox();
            this.lblMin = new System.Windows.Forms.Label();
            this.txtBoxMax = new System.Windows.Forms.TextBox();
            this.txtBoxMeanOfMeans = new System.Windows.Forms.TextBox();
            this.txtBoxMean = new System.Windows.Forms.TextBox();
            this.txtBoxRange = new System.Windows.Forms.TextBox();
            this.lblMax = new System.Windows.Forms.Label();
            this.lblMeanOfMeans = new System.Windows.Forms.Label();
            this.lblMean = new System.Windows.Forms.Label();
            this.lblRange = new System.Windows.Forms.Label();
            this.chartUniformity = new OxyPlot.WindowsForms.PlotView();
            this.butTTFDisconnect = new System.Windows.Forms.Button();
            this.butTTFConnect = new System.Windows.Forms.Button();
            this.lblTTFStatus = new System.Windows.Forms.Label();
            this.grpBoxTTFMode = new System.Windows.Forms.GroupBox();
            this.radButSAHD = new System.Windows.Forms.RadioButton();
            this.radButSAHoover = new System.Windows.Forms.RadioButton();
            this.radButTTF = new System.Windows.Forms.RadioButton();
            this.btnAutoCalCancel = new System.Windows.Forms.Button();
            this.btnAutoCalAbort = new System.Windows.Forms.Button();
            this.lblHeater3 = new System.Windows.Forms.Label();
            this.lblHeater2 = new System.Windows.Forms.Label();
            this.lblHeater4 = new System.Windows.Forms.Label();
            this.lblHeater1 = new System.Windows.Forms.Label();
            this.lblAutoCalInfo = new System.Windows.Forms.Label();
            this.btnStartAutomaticCal = new System.Windows.Forms.Button();
            this.btnSaveCalibration = new System.Windows.Forms.Button();
            this.grpBoxTTFMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtBoxBottomRight
            // 
            this.txtBoxBottomRight.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxBottomRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxBottomRight.Location = new System.Drawing.Point(366, 280);
            this.txtBoxBottomRight.Name = "txtBoxBottomRight";
            this.txtBoxBottomRight.ReadOnly = true;
            this.txtBoxBottomRight.Size = new System.Drawing.Size(43, 20);
            this.txtBoxBottomRight.TabIndex = 40;
            this.txtBoxBottomRight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBoxBottomLeft
            // 
            this.txtBoxBottomLeft.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxBottomLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxBottomLeft.Location = new System.Drawing.Point(258, 280);
            this.txtBoxBottomLeft.Name = "txtBoxBottomLeft";
            this.txtBoxBottomLeft.ReadOnly = true;
            this.txtBoxBottomLeft.Size = new System.Drawing.Size(43, 20);
            this.txtBoxBottomLeft.TabIndex = 39;
            this.txtBoxBottomLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBoxTopRight
            // 
            this.txtBoxTopRight.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxTopRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxTopRight.Location = new System.Drawing.Point(366, 232);
            this.txtBoxTopRight.Name = "txtBoxTopRight";
            this.txtBoxTopRight.ReadOnly = true;
            this.txtBoxTopRight.Size = new System.Drawing.Size(43, 20);
            this.txtBoxTopRight.TabIndex = 38;
            this.txtBoxTopRight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBoxCentre
            // 
            this.txtBoxCentre.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxCentre.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxCentre.Location = new System.Drawing.Point(313, 257);
            this.txtBoxCentre.Name = "txtBoxCentre";
            this.txtBoxCentre.ReadOnly = true;
            this.txtBoxCentre.Size = new System.Drawing.Size(43, 20);
            this.txtBoxCentre.TabIndex = 37;
            this.txtBoxCentre.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBoxTopLeft
            // 
            this.txtBoxTopLeft.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxTopLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxTopLeft.Location = new System.Drawing.Point(258, 232);
            this.txtBoxTopLeft.Name = "txtBoxTopLeft";
            this.txtBoxTopLeft.ReadOnly = true;
            this.txtBoxTopLeft.Size = new System.Drawing.Size(43, 20);
            this.txtBoxTopLeft.TabIndex = 36;
            this.txtBoxTopLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBoxMin
            // 
            this.txtBoxMin.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxMin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxMin.Location = new System.Drawing.Point(607, 75);
            this.txtBoxMin.Name = "txtBoxMin";
            this.txtBoxMin.ReadOnly = true;
            this.txtBoxMin.Size = new System.Drawing.Size(55, 20);
            this.txtBoxMin.TabIndex = 35;
            this.txtBoxMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblMin
            // 
            this.lblMin.AutoSize = true;
            this.lblMin.Location = new System.Drawing.Point(570, 77);
            this.lblMin.Name = "lblMin";
            this.lblMin.Size = new System.Drawing.Size(24, 13);
            this.lblMin.TabIndex = 34;
            this.lblMin.Text = "Min";
            // 
            // txtBoxMax
            // 
            this.txtBoxMax.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxMax.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxMax.Location = new System.Drawing.Point(607, 36);
            this.txtBoxMax.Name = "txtBoxMax";
            this.txtBoxMax.ReadOnly = true;
            this.txtBoxMax.Size = new System.Drawing.Size(55, 20);
            this.txtBoxMax.TabIndex = 33;
            this.txtBoxMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBoxMeanOfMeans
            // 
            this.txtBoxMeanOfMeans.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxMeanOfMeans.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxMeanOfMeans.Location = new System.Drawing.Point(559, 115);
            this.txtBoxMeanOfMeans.Name = "txtBoxMeanOfMeans";
            this.txtBoxMeanOfMeans.ReadOnly = true;
            this.txtBoxMeanOfMeans.Size = new System.Drawing.Size(55, 20);
            this.txtBoxMeanOfMeans.TabIndex = 32;
            this.txtBoxMeanOfMeans.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBoxMean
            // 
            this.txtBoxMean.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxMean.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxMean.Location = new System.Drawing.Point(499, 74);
            this.txtBoxMean.Name = "txtBoxMean";
            this.txtBoxMean.ReadOnly = true;
            this.txtBoxMean.Size = new System.Drawing.Size(55, 20);
            this.txtBoxMean.TabIndex = 31;
            this.txtBoxMean.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBoxRange
            // 
            this.txtBoxRange.BackColor = System.Drawing.SystemColors.Menu;
            this.txtBoxRange.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxRange.Location = new System.Drawing.Point(499, 34);
            this.txtBoxRange.Name = "txtBoxRange";
            this.txtBoxRange.ReadOnly = true;
            this.txtBoxRange.Size = new System.Drawing.Size(55, 20);
            this.txtBoxRange.TabIndex = 30;
            this.txtBoxRange.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblMax
            // 
            this.lblMax.AutoSize = true;
            this.lblMax.Location = new System.Drawing.Point(570, 36);
            this.lblMax.Name = "lblMax";
            this.lblMax.Size = new System.Drawing.Size(27, 13);
            this.lblMax.TabIndex = 29;
            this.lblMax.Text = "Max";
            // 
            // lblMeanOfMeans
            // 
            this.lblMeanOfMeans.AutoSize = true;
            this.lblMeanOfMeans.Location = new System.Drawing.Point(459, 122);
            this.lblMeanOfMeans.Name = "lblMeanOfMeans";
            this.lblMeanOfMeans.Size = new System.Drawing.Size(83, 13);
            this.lblMeanOfMeans.TabIndex = 28;
            this.lblMeanOfMeans.Text = "Mean Of Means";
            // 
            // lblMean
            // 
            this.lblMean.AutoSize = true;
            this.lblMean.Location = new System.Drawing.Point(459, 77);
            this.lblMean.Name = "lblMean";
            this.lblMean.Size = new System.Drawing.Size(34, 13);
            this.lblMean.TabIndex = 27;
            this.lblMean.Text = "Mean";
            // 
            // lblRange
            // 
            this.lblRange.AutoSize = true;
            this.lblRange.Location = new System.Drawing.Point(459, 36);
            this.lblRange.Name = "lblRange";
            this.lblRange.Size = new System.Drawing.Size(39, 13);
            this.lblRange.TabIndex = 26;
            this.lblRange.Text = "Range";
            // 
            // chartUniformity
            // 
            this.chartUniformity.Location = new System.Drawing.Point(17, 12);
            this.chartUniformity.Name = "chartUniformity";
            this.chartUniformity.Size = new System.Drawing.Size(322, 194);
            this.chartUniformity.TabIndex = 23;
            // 
            // butTTFDisconnect
            // 
            this.butTTFDisconnect.Enabled = false;
            this.butTTFDisconnect.Location = new System.Drawing.Point(348, 62);
            this.butTTFDisconnect.Name = "butTTFDisconnect";
            this.butTTFDisconnect.Size = new System.Drawing.Size(75, 23);
            this.butTTFDisconnect.TabIndex = 2;
            this.butTTFDisconnect.Text = "Disconnect";
            this.butTTFDisconnect.UseVisualStyleBackColor = true;
            this.butTTFDisconnect.Click += new System.EventHandler(this.butTTFDisconnect_Click);
            // 
            // butTTFConnect
            // 
            this.butTTFConnect.Location = new System.Drawing.Point(348, 31);
            this.butTTFConnect.Name = "butTTFConnect";
            this.butTTFConnect.Size = new System.Drawing.Size(75, 23);
            this.butTTFConnect.TabIndex = 1;
            this.butTTFConnect.Text = "Connect";
            this.butTTFConnect.UseVisualStyleBackColor = true;
            this.butTTFConnect.Click += new System.EventHandler(this.butTTFConnect_Click);
            // 
            // lblTTFStatus
            // 
            this.lblTTFStatus.AutoSize = true;
            this.lblTTFStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTTFStatus.Location = new System.Drawing.Point(345, 155);
            this.lblTTFStatus.Name = "lblTTFStatus";
            this.lblTTFStatus.Size = new System.Drawing.Size(241, 13);
            this.lblTTFStatus.TabIndex = 41;
            this.lblTTFStatus.Text = "It may take some time to connect To TTF";
            // 
            // grpBoxTTFMode
            // 
            this.grpBoxTTFMode.Controls.Add(this.radButSAHD);
            this.grpBoxTTFMode.Controls.Add(this.radButSAHoover);
            this.grpBoxTTFMode.Controls.Add(this.radButTTF);
            this.grpBoxTTFMode.Enabled = false;
            this.grpBoxTTFMode.Location = new System.Drawing.Point(34, 218);
            this.grpBoxTTFMode.Name = "grpBoxTTFMode";
            this.grpBoxTTFMode.Size = new System.Drawing.Size(106, 88);
            this.grpBoxTTFMode.TabIndex = 42;
            this.grpBoxTTFMode.TabStop = false;
            this.grpBoxTTFMode.Text = "TTF Mode";
            // 
            // radButSAHD
            // 
            this.radButSAHD.AutoSize = true;
            this.radButSAHD.Location = new System.Drawing.Point(7, 63);
            this.radButSAHD.Name = "radButSAHD";
            this.radButSAHD.Size = new System.Drawing.Size(58, 17);
            this.radButSAHD.TabIndex = 2;
            this.radButSAHD.TabStop = true;
            this.radButSAHD.Text = "SA-HD";
            this.radButSAHD.UseVisualStyleBackColor = true;
            this.radButSAHD.CheckedChanged += new System.EventHandler(this.radButTTFMode_CheckedChanged);
            // 
            // radButSAHoover
            // 
            this.radButSAHoover.AutoSize = true;
            this.radButSAHoover.Checked = true;
            this.radButSAHoover.Location = new System.Drawing.Point(7, 41);
            this.radButSAHoover.Name = "radButSAHoover";
            this.radButSAHoover.Size = new System.Drawing.Size(77, 17);
            this.radButSAHoover.TabIndex = 1;
            this.radButSAHoover.TabStop = true;
            this.radButSAHoover.Text = "SA-Hoover";
            this.radButSAHoover.UseVisualStyleBackColor = true;
            this.radButSAHoover.CheckedChanged += new System.EventHandler(this.radButTTFMode_CheckedChanged);
            // 
            // radButTTF
            // 
            this.radButTTF.AutoSize = true;
            this.radButTTF.Location = new System.Drawing.Point(7, 20);
            this.radButTTF.Name = "radButTTF";
            this.radButTTF.Size = new System.Drawing.Size(45, 17);
            this.radButTTF.TabIndex = 0;
            this.radButTTF.Text = "TTF";
            this.radButTTF.UseVisualStyleBackColor = true;
            this.radButTTF.CheckedChanged += new System.EventHandler(this.radButTTFMode_CheckedChanged);
            // 
            // btnAutoCalCancel
            // 
            this.btnAutoCalCancel.Enabled = false;
            this.btnAutoCalCancel.Location = new System.Drawing.Point(10, 533);
            this.btnAutoCalCancel.Name = "btnAutoCalCancel";
            this.btnAutoCalCancel.Size = new System.Drawing.Size(124, 35);
            this.btnAutoCalCancel.TabIndex = 54;
            this.btnAutoCalCancel.Text = "Cancel";
            this.btnAutoCalCancel.UseVisualStyleBackColor = true;
            this.btnAutoCalCancel.Click += new System.EventHandler(this.btnAutoCalClose_Click);
            // 
            // btnAutoCalAbort
            // 
            this.btnAutoCalAbort.Enabled = false;
            this.btnAutoCalAbort.Location = new System.Drawing.Point(559, 284);
            this.btnAutoCalAbort.Name = "btnAutoCalAbort";
            this.btnAutoCalAbort.Size = new System.Drawing.Size(75, 23);
            this.btnAutoCalAbort.TabIndex = 53;
            this.btnAutoCalAbort.Text = "Abort";
            this.btnAutoCalAbort.UseVisualStyleBackColor = true;
            this.btnAutoCalAbort.Click += new System.EventHandler(this.btnAbort_Click);
            // 
            // lblHeater3
            // 
            this.lblHeater3.AutoSize = true;
            this.lblHeater3.Location = new System.Drawing.Point(415, 282);
            this.lblHeater3.Name = "lblHeater3";
            this.lblHeater3.Size = new System.Drawing.Size(15, 13);
            this.lblHeater3.TabIndex = 52;
            this.lblHeater3.Text = "%";
            // 
            // lblHeater2
            // 
            this.lblHeater2.AutoSize = true;
            this.lblHeater2.Location = new System.Drawing.Point(415, 234);
            this.lblHeater2.Name = "lblHeater2";
            this.lblHeater2.Size = new System.Drawing.Size(15, 13);
            this.lblHeater2.TabIndex = 51;
            this.lblHeater2.Text = "%";
            // 
            // lblHeater4
            // 
            this.lblHeater4.AutoSize = true;
            this.lblHeater4.Location = new System.Drawing.Point(210, 284);
            this.lblHeater4.Name = "lblHeater4";
            this.lblHeater4.Size = new System.Drawing.Size(15, 13);
            this.lblHeater4.TabIndex = 50;
            this.lblHeater4.Text = "%";
            // 
            // lblHeater1
            // 
            this.lblHeater1.AutoSize = true;
            this.lblHeater1.Location = new System.Drawing.Point(210, 234);
            this.lblHeater1.Name = "lblHeater1";
            this.lblHeater1.Size = new System.Drawing.Size(15, 13);
            this.lblHeater1.TabIndex = 49;
            this.lblHeater1.Text = "%";
            // 
            // lblAutoCalInfo
            // 
            this.lblAutoCalInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAutoCalInfo.Location = new System.Drawing.Point(7, 319);
            this.lblAutoCalInfo.Name = "lblAutoCalInfo";
            this.lblAutoCalInfo.Size = new System.Drawing.Size(680, 206);
            this.lblAutoCalInfo.TabIndex = 48;
            this.lblAutoCalInfo.Text = "AutoCal Info";
            // 
            // btnStartAutomaticCal
            // 
            this.btnStartAutomaticCal.Enabled = false;
            this.btnStartAutomaticCal.Location = new System.Drawing.Point(559, 238);
            this.btnStartAutomaticCal.Name = "btnStartAutomaticCal";
            this.btnStartAutomaticCal.Size = new System.Drawing.Size(75, 23);
            this.btnStartAutomaticCal.TabIndex = 47;
            this.btnStartAutomaticCal.Text = "Start";
            this.btnStartAutomaticCal.UseVisualStyleBackColor = true;
            this.btnStartAutomaticCal.Click += new System.EventHandler(this.btnStartAutomaticCal_Click);
            // 
            // btnSaveCalibration
            // 
            this.btnSaveCalibration.Enabled = false;
            this.btnSaveCalibration.Location = new System.Drawing.Point(557, 528);
            this.btnSaveCalibration.Name = "btnSaveCalibration";
            this.btnSaveCalibration.Size = new System.Drawing.Size(124, 35);
            this.btnSaveCalibration.TabIndex = 55;
            this.btnSaveCalibration.Text = "Save Calibration";
            this.btnSaveCalibration.UseVisualStyleBackColor = true;
            this.btnSaveCalibration.Click += new System.EventHandler(this.btnSaveCalibration_Click);
            // 
            // PelmemexTCAutoCalibrationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(696, 575);
            this.ControlBox = false;
            this.Controls.Add(this.btnSaveCalibration);
            this.Controls.Add(this.btnAutoCalCancel);
            this.Controls.Add(this.btnAutoCalAbort);
            this.Controls.Add(this.lblHeater3);
            this.Controls.Add(this.lblHeater2);
            this.Controls.Add(this.lblHeater4);
            this.Controls.Add(this.lblHeater1);
            this.Controls.Add(this.lblAutoCalInfo);
            this.Controls.Add(this.btnStartAutomaticCal);
            this.Controls.Add(this.grpBoxTTFMode);
            this.Controls.Add(this.lblTTFStatus);
            this.Controls.Add(this.chartUniformity);
            this.Controls.Add(this.butTTFConnect);
            this.Controls.Add(this.butTTFDisconnect);
            this.Controls.Add(this.lblRange);
            this.Controls.Add(this.lblMean);
            this.Controls.Add(this.txtBoxBottomRight);
            this.Controls.Add(this.lblMeanOfMeans);
            this.Controls.Add(this.txtBoxBottomLeft);
            this.Controls.Add(this.lblMax);
            this.Controls.Add(this.txtBoxTopRight);
            this.Controls.Add(this.txtBoxRange);
            this.Controls.Add(this.txtBoxCentre);
            this.Controls.Add(this.txtBoxMean);
            this.Controls.Add(this.txtBoxTopLeft);
            this.Controls.Add(this.txtBoxMeanOfMeans);
            this.Controls.Add(this.txtBoxMin);
            this.Controls.Add(this.txtBoxMax);
            this.Controls.Add(this.lblMin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PelmemexTCAutoCalibrationForm";
            this.Text = "Pelmemex TC Manual Calibration Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PelmemexTCAutoCalibrationForm_FormClosing);
            this.grpBoxTTFMode.ResumeLayout(false);
            this.grpBoxTTFMode.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button butTTFDisconnect;
        private System.Windows.Forms.Button butTTFConnect;
        private OxyPlot.WindowsForms.PlotView chartUniformity;
        private System.Windows.Forms.TextBox txtBoxBottomRight;
        private System.Windows.Forms.TextBox txtBoxBottomLeft;
        private System.Windows.Forms.TextBox txtBoxTopRight;
        private System.Windows.Forms.TextBox txtBoxCentre;
        private System.Windows.Forms.TextBox txtBoxTopLeft;
        private System.Windows.Forms.TextBox txtBoxMin;
        private System.Windows.Forms.Label lblMin;
        private System.Windows.Forms.TextBox txtBoxMax;
        private System.Windows.Forms.TextBox txtBoxMeanOfMeans;
        private System.Windows.Forms.TextBox txtBoxMean;
        private System.Windows.Forms.TextBox txtBoxRange;
        private System.Windows.Forms.Label lblMax;
        private System.Windows.Forms.Label lblMeanOfMeans;
        private System.Windows.Forms.Label lblMean;
        private System.Windows.Forms.Label lblRange;
        private System.Windows.Forms.Label lblTTFStatus;
        private System.Windows.Forms.GroupBox grpBoxTTFMode;
        private System.Windows.Forms.RadioButton radButSAHD;
        private System.Windows.Forms.RadioButton radButSAHoover;
        private System.Windows.Forms.RadioButton radButTTF;
        private System.Windows.Forms.Button btnAutoCalCancel;
        private System.Windows.Forms.Button btnAutoCalAbort;
        private System.Windows.Forms.Label lblHeater3;
        private System.Windows.Forms.Label lblHeater2;
        private System.Windows.Forms.Label lblHeater4;
        private System.Windows.Forms.Label lblHeater1;
        private System.Windows.Forms.Label lblAutoCalInfo;
        private System.Windows.Forms.Button btnStartAutomaticCal;
        private System.Windows.Forms.Button btnSaveCalibration;
    }
}

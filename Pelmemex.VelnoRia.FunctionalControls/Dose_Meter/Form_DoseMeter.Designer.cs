namespace Pelmemex.VelnoRia.FunctionalControls.Dose_Meter
{
    partial class Form_DoseMeter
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBox_PS_DC_24V = new System.Windows.Forms.CheckBox();
            this.checkBox_ExcitationShutter = new System.Windows.Forms.CheckBox();
            this.checkBox_Lamp = new System.Windows.Forms.CheckBox();
            this.panel_DoseMeter = new System.Windows.Forms.Panel();
            this.textBox_DoseMeterReading = new System.Windows.Forms.TextBox();
            this.button_ReadDoseMeter = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBox_DoseMeterFreqRange1 = new System.Windows.Forms.CheckBox();
            this.checkBox_DoseMeterFreqRange0 = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox_ExposureTiming = new System.Windows.Forms.TextBox();
            this.button_Arm = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.panel_DoseMeter.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBox_PS_DC_24V);
            this.groupBox1.Controls.Add(this.checkBox_ExcitationShutter);
            this.groupBox1.Controls.Add(this.checkBox_Lamp);
            this.groupBox1.Location = new System.Drawing.Point(399, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(145, 99);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = " Pre Control Center ";
            // 
            // checkBox_PS_DC_24V
            // 
            this.checkBox_PS_DC_24V.AutoSize = true;
            this.checkBox_PS_DC_24V.Location = new System.Drawing.Point(26, 23);
            this.checkBox_PS_DC_24V.Name = "checkBox_PS_DC_24V";
            this.checkBox_PS_DC_24V.Size = new System.Drawing.Size(80, 17);
            this.checkBox_PS_DC_24V.TabIndex = 2;
            this.checkBox_PS_DC_24V.Text = "PS DC 24V";
            this.checkBox_PS_DC_24V.UseVisualStyleBackColor = true;
            this.checkBox_PS_DC_24V.CheckedChanged += new System.EventHandler(this.checkBox_PS_DC_24V_CheckedChanged);
            // 
            // checkBox_ExcitationShutter
            // 
            this.checkBox_ExcitationShutter.AutoSize = true;
            this.checkBox_ExcitationShutter.Location = new System.Drawing.Point(26, 68);
            this.checkBox_ExcitationShutter.Name = "checkBox_ExcitationShutter";
            this.checkBox_ExcitationShutter.Size = new System.Drawing.Size(109, 17);
            this.checkBox_ExcitationShutter.TabIndex = 1;
            this.checkBox_ExcitationShutter.Text = "Excitation Shutter";
            this.checkBox_ExcitationShutter.UseVisualStyleBackColor = true;
            this.checkBox_ExcitationShutter.CheckedChanged += new System.EventHandler(this.checkBox_ExcitationShutter_CheckedChanged);
            // 
            // checkBox_Lamp
            // 
            this.checkBox_Lamp.AutoSize = true;
            this.checkBox_Lamp.Location = new System.Drawing.Point(26, 46);
            this.checkBox_Lamp.Name = "checkBox_Lamp";
            this.checkBox_Lamp.Size = new System.Drawing.Size(52, 17);
            this.checkBox_Lamp.TabIndex = 0;
            this.checkBox_Lamp.Text = "Lamp";
            this.checkBox_Lamp.UseVisualStyleBackColor = true;
            this.checkBox_Lamp.CheckedChanged += new System.EventHandler(this.checkBox_Lamp_CheckedChanged);
            // 
            // panel_DoseMeter
            // 
            this.panel_DoseMeter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_DoseMeter.Controls.Add(this.textBox_DoseMeterReading);
            this.panel_DoseMeter.Location = new System.Drawing.Point(12, 12);
            this.panel_DoseMeter.Name = "panel_DoseMeter";
            this.panel_DoseMeter.Size = new System.Drawing.Size(381, 387);
            this.panel_DoseMeter.TabIndex = 1;
            this.panel_DoseMeter.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_DoseMeter_Paint);
            // 
            // textBox_DoseMeterReading
            // 
            this.textBox_DoseMeterReading.Location = new System.Drawing.Point(91, 25);
            this.textBox_DoseMeterReading.Name = "textBox_DoseMeterReading";
            this.textBox_DoseMeterReading.Size = new System.Drawing.Size(100, 20);
            this.textBox_DoseMeterReading.TabIndex = 0;
            // 
            // button_ReadDoseMeter
            // 
            this.button_ReadDoseMeter.Location = new System.Drawing.Point(430, 354);
            this.button_ReadDoseMeter.Name = "button_ReadDoseMeter";
            this.button_ReadDoseMeter.Size = new System.Drawing.Size(75, 23);
            this.button_ReadDoseMeter.TabIndex = 2;
            this.button_ReadDoseMeter.Text = "Read";
            this.button_ReadDoseMeter.UseVisualStyleBackColor = true;
            this.button_ReadDoseMeter.Click += new System.EventHandler(this.button_ReadDoseMeter_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkBox_DoseMeterFreqRange1);
            this.groupBox2.Controls.Add(this.checkBox_DoseMeterFreqRange0);
            this.groupBox2.Location = new System.Drawing.Point(401, 117);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(143, 72);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Dose Sensitivity Control";
            // 
            // checkBox_DoseMeterFreqRange1
            // 
            this.checkBox_DoseMeterFreqRange1.AutoSize = true;
            this.checkBox_DoseMeterFreqRange1.Location = new System.Drawing.Point(24, 42);
            this.checkBox_DoseMeterFreqRange1.Name = "checkBox_DoseMeterFreqRange1";
            this.checkBox_DoseMeterFreqRange1.Size = new System.Drawing.Size(67, 17);
            this.checkBox_DoseMeterFreqRange1.TabIndex = 2;
            this.checkBox_DoseMeterFreqRange1.Text = "Range 1";
            this.checkBox_DoseMeterFreqRange1.UseVisualStyleBackColor = true;
            this.checkBox_DoseMeterFreqRange1.CheckedChanged += new System.EventHandler(this.checkBox_DoseMeterFreqRange1_CheckedChanged);
            // 
            // checkBox_DoseMeterFreqRange0
            // 
            this.checkBox_DoseMeterFreqRange0.AutoSize = true;
            this.checkBox_DoseMeterFreqRange0.Location = new System.Drawing.Point(24, 19);
            this.checkBox_DoseMeterFreqRange0.Name = "checkBox_DoseMeterFreqRange0";
            this.checkBox_DoseMeterFreqRange0.Size = new System.Drawing.Size(67, 17);
            this.checkBox_DoseMeterFreqRange0.TabIndex = 1;
            this.checkBox_DoseMeterFreqRange0.Text = "Range 0";
            this.checkBox_DoseMeterFreqRange0.UseVisualStyleBackColor = true;
            this.checkBox_DoseMeterFreqRange0.CheckedChanged += new System.EventHandler(this.checkBox_DoseMeterFreqRange0_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.button_Arm);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.textBox_ExposureTiming);
            this.groupBox3.Location = new System.Drawing.Point(399, 195);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(143, 93);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = " Timing";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(102, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(27, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "sec.";
            // 
            // textBox_ExposureTiming
            // 
            this.textBox_ExposureTiming.Location = new System.Drawing.Point(21, 19);
            this.textBox_ExposureTiming.Name = "textBox_ExposureTiming";
            this.textBox_ExposureTiming.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.textBox_ExposureTiming.Size = new System.Drawing.Size(72, 20);
            this.textBox_ExposureTiming.TabIndex = 1;
            this.textBox_ExposureTiming.Text = "0.2";
            // 
            // button_Arm
            // 
            this.button_Arm.Location = new System.Drawing.Point(21, 55);
            this.button_Arm.Name = "button_Arm";
            this.button_Arm.Size = new System.Drawing.Size(75, 23);
            this.button_Arm.TabIndex = 5;
            this.button_Arm.Text = "Arm";
            this.button_Arm.UseVisualStyleBackColor = true;
            this.button_Arm.Click += new System.EventHandler(this.button_Arm_Click);
            // 
            // Form_DoseMeter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(556, 411);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.button_ReadDoseMeter);
            this.Controls.Add(this.panel_DoseMeter);
            this.Controls.Add(this.groupBox1);
            this.Name = "Form_DoseMeter";
            this.Text = "Form_DoseMeter";
            this.Load += new System.EventHandler(this.Form_DoseMeter_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel_DoseMeter.ResumeLayout(false);
            this.panel_DoseMeter.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBox_ExcitationShutter;
        private System.Windows.Forms.CheckBox checkBox_Lamp;
        private System.Windows.Forms.CheckBox checkBox_PS_DC_24V;
        private System.Windows.Forms.Panel panel_DoseMeter;
        private System.Windows.Forms.TextBox textBox_DoseMeterReading;
        private System.Windows.Forms.Button button_ReadDoseMeter;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox checkBox_DoseMeterFreqRange1;
        private System.Windows.Forms.CheckBox checkBox_DoseMeterFreqRange0;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox_ExposureTiming;
        private System.Windows.Forms.Button button_Arm;
    }
}

namespace VelnoRiaDataCollection
{
    partial class GenotypeLabelSettingThumbnail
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
            this.labelAxisX = new System.Windows.Forms.Label();
            this.labelAxisY = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panelXX = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.panelXY = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.panelYY = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.panelNTC = new System.Windows.Forms.Panel();
            this.panelNoCall = new System.Windows.Forms.Panel();
            this.panelInvalid = new System.Windows.Forms.Panel();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.panelDecorativeLine = new System.Windows.Forms.Panel();
            this.labelName = new System.Windows.Forms.Label();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxSelect = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelAxisX
            // 
            this.labelAxisX.AutoSize = true;
            this.labelAxisX.Location = new System.Drawing.Point(68, 24);
            this.labelAxisX.Name = "labelAxisX";
            this.labelAxisX.Size = new System.Drawing.Size(93, 13);
            this.labelAxisX.TabIndex = 1;
            this.labelAxisX.Text = "VIC-MFB - Allele X";
            // 
            // labelAxisY
            // 
            this.labelAxisY.AutoSize = true;
            this.labelAxisY.Location = new System.Drawing.Point(68, 45);
            this.labelAxisY.Name = "labelAxisY";
            this.labelAxisY.Size = new System.Drawing.Size(98, 13);
            this.labelAxisY.TabIndex = 1;
            this.labelAxisY.Text = "FAM-MFB - Allele Y";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(27, 44);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(39, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Y Axis:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(189, 26);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(24, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "XX:";
            // 
            // panelXX
            // 
            this.panelXX.BackColor = System.Drawing.Color.Olive;
            this.panelXX.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelXX.Location = new System.Drawing.Point(216, 24);
            this.panelXX.Name = "panelXX";
            this.panelXX.Size = new System.Drawing.Size(20, 16);
            this.panelXX.TabIndex = 4;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(245, 25);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(24, 13);
            this.label5.TabIndex = 3;
            this.label5.Text = "XY:";
            // 
            // panelXY
            // 
            this.panelXY.BackColor = System.Drawing.Color.Red;
            this.panelXY.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelXY.Location = new System.Drawing.Point(267, 24);
            this.panelXY.Name = "panelXY";
            this.panelXY.Size = new System.Drawing.Size(20, 16);
            this.panelXY.TabIndex = 4;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(306, 25);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(24, 13);
            this.label6.TabIndex = 3;
            this.label6.Text = "YY:";
            // 
            // panelYY
            // 
            this.panelYY.BackColor = System.Drawing.Color.Cyan;
            this.panelYY.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelYY.Location = new System.Drawing.Point(328, 24);
            this.panelYY.Name = "panelYY";
            this.panelYY.Size = new System.Drawing.Size(20, 16);
            this.panelYY.TabIndex = 4;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(181, 45);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(32, 13);
            this.label7.TabIndex = 3;
            this.label7.Text = "NTC:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(244, 45);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(25, 13);
            this.label8.TabIndex = 3;
            this.label8.Text = "NC:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(289, 45);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(41, 13);
            this.label9.TabIndex = 3;
            this.label9.Text = "Invalid:";
            // 
            // panelNTC
            // 
            this.panelNTC.BackColor = System.Drawing.Color.Olive;
            this.panelNTC.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelNTC.Location = new System.Drawing.Point(216, 44);
            this.panelNTC.Name = "panelNTC";
            this.panelNTC.Size = new System.Drawing.Size(20, 16);
            this.panelNTC.TabIndex = 4;
            // 
            // panelNoCall
            // 
            this.panelNoCall.BackColor = System.Drawing.Color.Red;
            this.panelNoCall.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelNoCall.Location = new System.Drawing.Point(267, 44);
            this.panelNoCall.Name = "panelNoCall";
            this.panelNoCall.Size = new System.Drawing.Size(20, 16);
            this.panelNoCall.TabIndex = 4;
            // 
            // panelInvalid
            // 
            this.panelInvalid.BackColor = System.Drawing.Color.Cyan;
            this.panelInvalid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelInvalid.Location = new System.Drawing.Point(328, 44);
            this.panelInvalid.Name = "panelInvalid";
            this.panelInvalid.Size = new System.Drawing.Size(20, 16);
            this.panelInvalid.TabIndex = 4;
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = System.Drawing.Color.White;
            this.panelControl1.Appearance.BorderColor = System.Drawing.Color.Silver;
            this.panelControl1.Appearance.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.Appearance.Options.UseBorderColor = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.checkBoxSelect);
            this.panelControl1.Controls.Add(this.panelDecorativeLine);
            this.panelControl1.Controls.Add(this.labelName);
            this.panelControl1.Controls.Add(this.buttonDelete);
            this.panelControl1.Controls.Add(this.buttonEdit);
            this.panelControl1.Controls.Add(this.labelAxisX);
            this.panelControl1.Controls.Add(this.panelInvalid);
            this.panelControl1.Controls.Add(this.labelAxisY);
            this.panelControl1.Controls.Add(this.panelYY);
            this.panelControl1.Controls.Add(this.label2);
            this.panelControl1.Controls.Add(this.panelNoCall);
            this.panelControl1.Controls.Add(this.label3);
            this.panelControl1.Controls.Add(this.panelXY);
            this.panelControl1.Controls.Add(this.label4);
            this.panelControl1.Controls.Add(this.panelNTC);
            this.panelControl1.Controls.Add(this.label7);
            this.panelControl1.Controls.Add(this.panelXX);
            this.panelControl1.Controls.Add(this.label5);
            this.panelControl1.Controls.Add(this.label9);
            this.panelControl1.Controls.Add(this.label8);
            this.panelControl1.Controls.Add(this.label6);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.UltraFlat;
            this.panelControl1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.panelControl1.Margin = new System.Windows.Forms.Padding(0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(510, 65);
            this.panelControl1.TabIndex = 15;
            this.panelControl1.Text = "panelControl1";
            // 
            // panelDecorativeLine
            // 
            this.panelDecorativeLine.BackColor = System.Drawing.Color.DimGray;
            this.panelDecorativeLine.Location = new System.Drawing.Point(3, 18);
            this.panelDecorativeLine.Name = "panelDecorativeLine";
            this.panelDecorativeLine.Size = new System.Drawing.Size(500, 2);
            this.panelDecorativeLine.TabIndex = 8;
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelName.ForeColor = System.Drawing.Color.Teal;
            this.labelName.Location = new System.Drawing.Point(4, 1);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(109, 15);
            this.labelName.TabIndex = 7;
            this.labelName.Text = "John Doe Setup";
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(444, 30);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(61, 23);
            this.buttonDelete.TabIndex = 6;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonEdit
            // 
            this.buttonEdit.Location = new System.Drawing.Point(364, 30);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new System.Drawing.Size(61, 23);
            this.buttonEdit.TabIndex = 6;
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(27, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(39, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "X Axis:";
            // 
            // checkBoxSelect
            // 
            this.checkBoxSelect.AutoSize = true;
            this.checkBoxSelect.Location = new System.Drawing.Point(3, 35);
            this.checkBoxSelect.Name = "checkBoxSelect";
            this.checkBoxSelect.Size = new System.Drawing.Size(14, 13);
            this.checkBoxSelect.TabIndex = 9;
            this.checkBoxSelect.TabStop = true;
            this.checkBoxSelect.UseVisualStyleBackColor = true;
            this.checkBoxSelect.CheckedChanged += new System.EventHandler(this.checkBoxSelect_CheckedChanged);
            // 
            // GenotypeLabelSettingThumbnail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelControl1);
            this.Name = "GenotypeLabelSettingThumbnail";
            this.Size = new System.Drawing.Size(510, 65);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelAxisX;
        private System.Windows.Forms.Label labelAxisY;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panelXX;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panelXY;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panelYY;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Panel panelNTC;
        private System.Windows.Forms.Panel panelNoCall;
        private System.Windows.Forms.Panel panelInvalid;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonEdit;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Panel panelDecorativeLine;
        private System.Windows.Forms.RadioButton checkBoxSelect;
    }
}

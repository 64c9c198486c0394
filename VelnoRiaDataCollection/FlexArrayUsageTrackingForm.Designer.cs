namespace VelnoRiaDataCollection
{
    partial class FlexArrayUsageTrackingForm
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.bnNewDB = new System.Windows.Forms.Button();
            this.bnBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbDBFileName = new System.Windows.Forms.TextBox();
            this.lvUsages = new System.Windows.Forms.ListView();
            this.chBarcode = new System.Windows.Forms.ColumnHeader();
            this.chAvailableSubArray = new System.Windows.Forms.ColumnHeader();
            this.chUsedSubArray = new System.Windows.Forms.ColumnHeader();
            this.chFirstTime = new System.Windows.Forms.ColumnHeader();
            this.chLastUse = new System.Windows.Forms.ColumnHeader();
            this.chExpiration = new System.Windows.Forms.ColumnHeader();
            this.cbShowPartialOnly = new System.Windows.Forms.CheckBox();
            this.bnDone = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // bnNewDB
            // 
            this.bnNewDB.Location = new System.Drawing.Point(713, 12);
            this.bnNewDB.Name = "bnNewDB";
            this.bnNewDB.Size = new System.Drawing.Size(58, 30);
            this.bnNewDB.TabIndex = 0;
            this.bnNewDB.Text = "New...";
            this.bnNewDB.UseVisualStyleBackColor = true;
            this.bnNewDB.Click += new System.EventHandler(this.bnNew_Click);
            // 
            // bnBrowse
            // 
            this.bnBrowse.Location = new System.Drawing.Point(629, 12);
            this.bnBrowse.Name = "bnBrowse";
            this.bnBrowse.Size = new System.Drawing.Size(75, 30);
            this.bnBrowse.TabIndex = 1;
            this.bnBrowse.Text = "Browse...";
            this.bnBrowse.UseVisualStyleBackColor = true;
            this.bnBrowse.Click += new System.EventHandler(this.bnBrowse_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Usage Tacking Filename:";
            // 
            // tbDBFileName
            // 
            this.tbDBFileName.Location = new System.Drawing.Point(146, 18);
            this.tbDBFileName.Name = "tbDBFileName";
            this.tbDBFileName.ReadOnly = true;
            this.tbDBFileName.Size = new System.Drawing.Size(477, 20);
            this.tbDBFileName.TabIndex = 3;
            // 
            // lvUsages
            // 
            this.lvUsages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chBarcode,
            this.chAvailableSubArray,
            this.chUsedSubArray,
            this.chFirstTime,
            this.chLastUse,
            this.chExpiration});
            this.lvUsages.FullRowSelect = true;
            this.lvUsages.Location = new System.Drawing.Point(15, 56);
            this.lvUsages.Name = "lvUsages";
            this.lvUsages.Size = new System.Drawing.Size(756, 327);
            this.lvUsages.TabIndex = 5;
            this.lvUsages.UseCompatibleStateImageBehavior = false;
            this.lvUsages.View = System.Windows.Forms.View.Details;
            // 
            // chBarcode
            // 
            this.chBarcode.Text = "Chip Barcode";
            this.chBarcode.Width = 100;
            // 
            // chAvailableSubArray
            // 
            this.chAvailableSubArray.Text = "Available Arrays";
            this.chAvailableSubArray.Width = 100;
            // 
            // chUsedSubArray
            // 
            this.chUsedSubArray.Text = "Used Arrays";
            this.chUsedSubArray.Width = 100;
            // 
            // chFirstTime
            // 
            this.chFirstTime.Text = "First Use";
            this.chFirstTime.Width = 150;
            // 
            // chLastUse
            // 
            this.chLastUse.Text = "Last Use";
            this.chLastUse.Width = 150;
            // 
            // chExpiration
            // 
            this.chExpiration.Text = "Expiration";
            this.chExpiration.Width = 150;
            // 
            // cbShowPartialOnly
            // 
            this.cbShowPartialOnly.AutoSize = true;
            this.cbShowPartialOnly.Location = new System.Drawing.Point(15, 389);
            this.cbShowPartialOnly.Name = "cbShowPartialOnly";
            this.cbShowPartialOnly.Size = new System.Drawing.Size(173, 17);
            this.cbShowPartialOnly.TabIndex = 6;
            this.cbShowPartialOnly.Text = "Show Partially Used Chips Only";
            this.cbShowPartialOnly.UseVisualStyleBackColor = true;
            this.cbShowPartialOnly.CheckedChanged += new System.EventHandler(this.cbShowPartialOnly_CheckedChanged);
            // 
            // bnDone
            // 
            this.bnDone.Location = new System.Drawing.Point(696, 389);
            this.bnDone.Name = "bnDone";
            this.bnDone.Size = new System.Drawing.Size(75, 30);
            this.bnDone.TabIndex = 7;
            this.bnDone.Text = "Done";
            this.bnDone.UseVisualStyleBackColor = true;
            this.bnDone.Click += new System.EventHandler(this.bnDone_Click);
            // 
            // FlexArrayUsageTrackingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(786, 423);
            this.Controls.Add(this.bnDone);
            this.Controls.Add(this.cbShowPartialOnly);
            this.Controls.Add(this.lvUsages);
            this.Controls.Add(this.tbDBFileName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bnBrowse);
            this.Controls.Add(this.bnNewDB);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FlexArrayUsageTrackingForm";
            this.ShowInTaskbar = false;
            this.Text = "FLEXsix Usage Tracking";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FlexArrayUsageTrackingForm_FormClosing);
            this.Load += new System.EventHandler(this.FlexArrayUsageTrackingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button bnNewDB;
        private System.Windows.Forms.Button bnBrowse;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbDBFileName;
        private System.Windows.Forms.ListView lvUsages;
        private System.Windows.Forms.ColumnHeader chBarcode;
        private System.Windows.Forms.ColumnHeader chAvailableSubArray;
        private System.Windows.Forms.ColumnHeader chUsedSubArray;
        private System.Windows.Forms.ColumnHeader chFirstTime;
        private System.Windows.Forms.ColumnHeader chLastUse;
        private System.Windows.Forms.CheckBox cbShowPartialOnly;
        private System.Windows.Forms.Button bnDone;
        private System.Windows.Forms.ColumnHeader chExpiration;
        #endregion
    }
}

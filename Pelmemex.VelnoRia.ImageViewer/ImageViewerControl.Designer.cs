namespace Pelmemex.VelnoRia.ImageViewer
{
    partial class ImageViewerControl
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
            this.components = new System.ComponentModel.Container();
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar2 = new DevExpress.XtraBars.Bar();
            this.mFile = new DevExpress.XtraBars.BarSubItem();
            this.iOpen = new DevExpress.XtraBars.BarButtonItem();
            this.iClose = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonCloseAll = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItemSaveAs = new DevExpress.XtraBars.BarSubItem();
            this.iSaveAs = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonSaveAs2k = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItemSaveAsAll = new DevExpress.XtraBars.BarSubItem();
            this.barButtonSaveAsAllTiff = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonSaveAsAllJ2k = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem2 = new DevExpress.XtraBars.BarButtonItem();
            this.iExit = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItemProcessing = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem3 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem4 = new DevExpress.XtraBars.BarButtonItem();
            this.mHelp = new DevExpress.XtraBars.BarSubItem();
            this.iAbout = new DevExpress.XtraBars.BarButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.backgroundWorkerSave = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerLoader = new System.ComponentModel.BackgroundWorker();
            this.bmImageWidget1 = new Pelmemex.VelnoRia.UIControls.BMImageWidget();
            this.comboBoxImageList = new DevExpress.XtraEditors.ComboBoxEdit();
            this.simpleButtonSortAZ = new DevExpress.XtraEditors.SimpleButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.simpleButtonSortZA = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButtonSortCreationZA = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButtonSortDateDescending = new DevExpress.XtraEditors.SimpleButton();
            this.backgroundWorkerMerge = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxImageList.Properties)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // barManager1
            // 
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar2});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.mFile,
            this.iOpen,
            this.iClose,
            this.iSaveAs,
            this.iExit,
            this.mHelp,
            this.iAbout,
            this.barButtonCloseAll,
            this.barSubItemSaveAs,
            this.barButtonSaveAs2k,
            this.barSubItemSaveAsAll,
            this.barButtonSaveAsAllTiff,
            this.barButtonSaveAsAllJ2k,
            this.barSubItemProcessing,
            this.barButtonItem1,
            this.barButtonItem2,
            this.barButtonItem3,
            this.barButtonItem4});
            this.barManager1.MainMenu = this.bar2;
            this.barManager1.MaxItemId = 17;
            this.barManager1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit1,
            this.repositoryItemComboBox1});
            // 
            // bar2
            // 
            this.bar2.BarName = "Main menu";
            this.bar2.DockCol = 0;
            this.bar2.DockRow = 0;
            this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.mFile),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemProcessing),
            new DevExpress.XtraBars.LinkPersistInfo(this.mHelp)});
            this.bar2.OptionsBar.AllowQuickCustomization = false;
            this.bar2.OptionsBar.DisableCustomization = true;
            this.bar2.OptionsBar.DrawDragBorder = false;
            this.bar2.OptionsBar.UseWholeRow = true;
            this.bar2.Text = "Main menu";
            // 
            // mFile
            // 
            this.mFile.Caption = "&File";
            this.mFile.Id = 0;
            this.mFile.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.iOpen),
            new DevExpress.XtraBars.LinkPersistInfo(this.iClose),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonCloseAll),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemSaveAs),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemSaveAsAll),
            new DevExpress.XtraBars.LinkPersistInfo(this.iExit)});
            this.mFile.Name = "mFile";
            // 
            // iOpen
            // 
            this.iOpen.Caption = "&Open";
            this.iOpen.Id = 4;
            this.iOpen.Name = "iOpen";
            this.iOpen.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.iOpen_ItemClick);
            // 
            // iClose
            // 
            this.iClose.Caption = "&Close";
            this.iClose.Id = 5;
            this.iClose.Name = "iClose";
            this.iClose.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.iClose_ItemClick);
            // 
            // barButtonCloseAll
            // 
            this.barButtonCloseAll.Caption = "Close All";
            this.barButtonCloseAll.Id = 1;
            this.barButtonCloseAll.Name = "barButtonCloseAll";
            this.barButtonCloseAll.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem1_ItemClick);
            // 
            // barSubItemSaveAs
            // 
            this.barSubItemSaveAs.Caption = "Save As";
            this.barSubItemSaveAs.Id = 2;
            this.barSubItemSaveAs.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.iSaveAs),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonSaveAs2k),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem1)});
            this.barSubItemSaveAs.Name = "barSubItemSaveAs";
            // 
            // iSaveAs
            // 
            this.iSaveAs.Caption = "Tiff";
            this.iSaveAs.Id = 8;
            this.iSaveAs.Name = "iSaveAs";
            this.iSaveAs.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.iSaveAs_ItemClick);
            // 
            // barButtonSaveAs2k
            // 
            this.barButtonSaveAs2k.Caption = "JPEG 2000";
            this.barButtonSaveAs2k.Id = 3;
            this.barButtonSaveAs2k.Name = "barButtonSaveAs2k";
            this.barButtonSaveAs2k.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem2_ItemClick);
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.Caption = "Text";
            this.barButtonItem1.Id = 13;
            this.barButtonItem1.Name = "barButtonItem1";
            this.barButtonItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem1_ItemClick_1);
            // 
            // barSubItemSaveAsAll
            // 
            this.barSubItemSaveAsAll.Caption = "Save All As";
            this.barSubItemSaveAsAll.Id = 4;
            this.barSubItemSaveAsAll.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonSaveAsAllTiff),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonSaveAsAllJ2k),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem2)});
            this.barSubItemSaveAsAll.Name = "barSubItemSaveAsAll";
            // 
            // barButtonSaveAsAllTiff
            // 
            this.barButtonSaveAsAllTiff.Caption = "Tiff";
            this.barButtonSaveAsAllTiff.Id = 5;
            this.barButtonSaveAsAllTiff.Name = "barButtonSaveAsAllTiff";
            this.barButtonSaveAsAllTiff.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem3_ItemClick);
            // 
            // barButtonSaveAsAllJ2k
            // 
            this.barButtonSaveAsAllJ2k.Caption = "JPEG 2000";
            this.barButtonSaveAsAllJ2k.Id = 6;
            this.barButtonSaveAsAllJ2k.Name = "barButtonSaveAsAllJ2k";
            this.barButtonSaveAsAllJ2k.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem4_ItemClick);
            // 
            // barButtonItem2
            // 
            this.barButtonItem2.Caption = "Text";
            this.barButtonItem2.Id = 14;
            this.barButtonItem2.Name = "barButtonItem2";
            this.barButtonItem2.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem2_ItemClick_1);
            // 
            // iExit
            // 
            this.iExit.Caption = "E&xit";
            this.iExit.Id = 9;
            this.iExit.Name = "iExit";
            this.iExit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.iExit_ItemClick);
            // 
            // barSubItemProcessing
            // 
            this.barSubItemProcessing.Caption = "&Processing";
            this.barSubItemProcessing.Id = 12;
            this.barSubItemProcessing.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem3),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem4)});
            this.barSubItemProcessing.Name = "barSubItemProcessing";
            this.barSubItemProcessing.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // barButtonItem3
            // 
            this.barButtonItem3.Caption = "Merge Images (Sum)";
            this.barButtonItem3.Id = 15;
            this.barButtonItem3.Name = "barButtonItem3";
            this.barButtonItem3.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem3_ItemClick_1);
            // 
            // barButtonItem4
            // 
            this.barButtonItem4.Caption = "Merge Images (Average)";
            this.barButtonItem4.Id = 16;
            this.barButtonItem4.Name = "barButtonItem4";
            this.barButtonItem4.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem4_ItemClick_1);
            // 
            // mHelp
            // 
            this.mHelp.Caption = "&Help";
            this.mHelp.Id = 10;
            this.mHelp.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.iAbout)});
            this.mHelp.Name = "mHelp";
            // 
            // iAbout
            // 
            this.iAbout.Caption = "&About";
            this.iAbout.Id = 11;
            this.iAbout.Name = "iAbout";
            this.iAbout.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.iAbout_ItemClick);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(671, 22);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 491);
            this.barDockControlBottom.Size = new System.Drawing.Size(671, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 22);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 469);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(671, 22);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 469);
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.AutoHeight = false;
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // 
            // repositoryItemComboBox1
            // 
            this.repositoryItemComboBox1.AutoHeight = false;
            this.repositoryItemComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemComboBox1.Name = "repositoryItemComboBox1";
            this.repositoryItemComboBox1.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // backgroundWorkerSave
            // 
            this.backgroundWorkerSave.WorkerReportsProgress = true;
            this.backgroundWorkerSave.WorkerSupportsCancellation = true;
            this.backgroundWorkerSave.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerSave_DoWork);
            this.backgroundWorkerSave.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerSave_ProgressChanged);
            this.backgroundWorkerSave.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerSave_RunWorkerCompleted);
            // 
            // backgroundWorkerLoader
            // 
            this.backgroundWorkerLoader.WorkerReportsProgress = true;
            this.backgroundWorkerLoader.WorkerSupportsCancellation = true;
            this.backgroundWorkerLoader.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorkerLoader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorkerLoader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // bmImageWidget1
            // 
            this.bmImageWidget1.ActiveImageType = "";
            this.bmImageWidget1.AutoSize = true;
            this.bmImageWidget1.CropImage = false;
            this.bmImageWidget1.CropRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bmImageWidget1.DefaultFitType = Pelmemex.VelnoRia.UIControls.ImageWidget.FitType.FitBoth;
            this.bmImageWidget1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bmImageWidget1.HideSelectionOnBitmap = true;
            this.bmImageWidget1.Location = new System.Drawing.Point(0, 56);
            this.bmImageWidget1.MergeImageText = "Fuse...";
            this.bmImageWidget1.MiniMapSize = new System.Drawing.Size(200, 200);
            this.bmImageWidget1.Name = "bmImageWidget1";
            this.bmImageWidget1.OverlayType = "";
            this.bmImageWidget1.ShowCB1Label = false;
            this.bmImageWidget1.ShowCB2Label = false;
            this.bmImageWidget1.ShowNavBar = false;
            this.bmImageWidget1.ShowNumericContrast = false;
            this.bmImageWidget1.ShowStatusStrip = true;
            this.bmImageWidget1.ShowToolbar = true;
            this.bmImageWidget1.SingleSelect = false;
            this.bmImageWidget1.Size = new System.Drawing.Size(671, 435);
            this.bmImageWidget1.TabIndex = 9;
            this.bmImageWidget1.TextCB1Label = "text1";
            this.bmImageWidget1.TextCB2Label = "text2";
            this.bmImageWidget1.ToolTipDelayMS = 1000;
            this.bmImageWidget1.ToolTipOffset = new System.Drawing.Point(50, 50);
            this.bmImageWidget1.UseGlobalLUT = true;
            // 
            // comboBoxImageList
            // 
            this.comboBoxImageList.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxImageList.Location = new System.Drawing.Point(54, 7);
            this.comboBoxImageList.MenuManager = this.barManager1;
            this.comboBoxImageList.Name = "comboBoxImageList";
            this.comboBoxImageList.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxImageList.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboBoxImageList.Size = new System.Drawing.Size(380, 20);
            this.comboBoxImageList.TabIndex = 10;
            this.comboBoxImageList.EditValueChanged += new System.EventHandler(this.comboBoxImageList_EditValueChanged);
            // 
            // simpleButtonSortAZ
            // 
            this.simpleButtonSortAZ.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.simpleButtonSortAZ.Image = global::Pelmemex.VelnoRia.Properties.Resources.sort_az_descending;
            this.simpleButtonSortAZ.Location = new System.Drawing.Point(440, 6);
            this.simpleButtonSortAZ.Name = "simpleButtonSortAZ";
            this.simpleButtonSortAZ.Size = new System.Drawing.Size(24, 22);
            this.simpleButtonSortAZ.TabIndex = 11;
            this.simpleButtonSortAZ.ToolTip = "Sort by filenames A to Z";
            this.simpleButtonSortAZ.Click += new System.EventHandler(this.simpleButtonSortAZ_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.comboBoxImageList);
            this.flowLayoutPanel1.Controls.Add(this.simpleButtonSortAZ);
            this.flowLayoutPanel1.Controls.Add(this.simpleButtonSortZA);
            this.flowLayoutPanel1.Controls.Add(this.simpleButtonSortCreationZA);
            this.flowLayoutPanel1.Controls.Add(this.simpleButtonSortDateDescending);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 22);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(3);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(671, 34);
            this.flowLayoutPanel1.TabIndex = 20;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Images";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // simpleButtonSortZA
            // 
            this.simpleButtonSortZA.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.simpleButtonSortZA.Image = global::Pelmemex.VelnoRia.Properties.Resources.sort_az_ascending;
            this.simpleButtonSortZA.Location = new System.Drawing.Point(470, 6);
            this.simpleButtonSortZA.Name = "simpleButtonSortZA";
            this.simpleButtonSortZA.Size = new System.Drawing.Size(24, 22);
            this.simpleButtonSortZA.TabIndex = 11;
            this.simpleButtonSortZA.ToolTip = "Sort by filenames Z to A";
            this.simpleButtonSortZA.Click += new System.EventHandler(this.simpleButtonSortZA_Click);
            // 
            // simpleButtonSortCreationZA
            // 
            this.simpleButtonSortCreationZA.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.simpleButtonSortCreationZA.Image = global::Pelmemex.VelnoRia.Properties.Resources.sort_descending;
            this.simpleButtonSortCreationZA.Location = new System.Drawing.Point(500, 6);
            this.simpleButtonSortCreationZA.Name = "simpleButtonSortCreationZA";
            this.simpleButtonSortCreationZA.Size = new System.Drawing.Size(24, 22);
            this.simpleButtonSortCreationZA.TabIndex = 11;
            this.simpleButtonSortCreationZA.ToolTip = "Sort by file creation time newest first";
            this.simpleButtonSortCreationZA.Visible = false;
            this.simpleButtonSortCreationZA.Click += new System.EventHandler(this.simpleButtonSortCreationZA_Click);
            // 
            // simpleButtonSortDateDescending
            // 
            this.simpleButtonSortDateDescending.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.simpleButtonSortDateDescending.Image = global::Pelmemex.VelnoRia.Properties.Resources.sort_ascending;
            this.simpleButtonSortDateDescending.Location = new System.Drawing.Point(530, 6);
            this.simpleButtonSortDateDescending.Name = "simpleButtonSortDateDescending";
            this.simpleButtonSortDateDescending.Size = new System.Drawing.Size(24, 22);
            this.simpleButtonSortDateDescending.TabIndex = 11;
            this.simpleButtonSortDateDescending.ToolTip = "Sort by file creation time oldest first";
            this.simpleButtonSortDateDescending.Visible = false;
            this.simpleButtonSortDateDescending.Click += new System.EventHandler(this.simpleButtonSortDate_Click);
            // 
            // backgroundWorkerMerge
            // 
            this.backgroundWorkerMerge.WorkerReportsProgress = true;
            this.backgroundWorkerMerge.WorkerSupportsCancellation = true;
            this.backgroundWorkerMerge.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerMergeAdd_DoWork);
            this.backgroundWorkerMerge.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerMergeAdd_ProgressChanged);
            this.backgroundWorkerMerge.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerMergeAdd_RunWorkerCompleted);
            // 
            // ImageViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bmImageWidget1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "ImageViewerControl";
            this.Size = new System.Drawing.Size(671, 491);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxImageList.Properties)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.DateTime startTime = System.DateTime.MinValue;
        private CompressFilesProgressDialog compressFilesProgressDialog;
        private LoadFileProgressDialog loadFileProgressDialog;
        private int sortOrder = 0;
        private bool suspend = false;

        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar2;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarSubItem mFile;
        private DevExpress.XtraBars.BarButtonItem iOpen;
        private DevExpress.XtraBars.BarButtonItem iClose;
        private DevExpress.XtraBars.BarButtonItem iSaveAs;
        private DevExpress.XtraBars.BarButtonItem iExit;
        private DevExpress.XtraBars.BarSubItem mHelp;
        private DevExpress.XtraBars.BarButtonItem iAbout;
        private DevExpress.XtraBars.BarButtonItem barButtonCloseAll;
        private DevExpress.XtraBars.BarSubItem barSubItemSaveAs;
        private DevExpress.XtraBars.BarButtonItem barButtonSaveAs2k;
        private DevExpress.XtraBars.BarSubItem barSubItemSaveAsAll;
        private System.ComponentModel.BackgroundWorker backgroundWorkerSave;
        private DevExpress.XtraBars.BarButtonItem barButtonSaveAsAllTiff;
        private DevExpress.XtraBars.BarButtonItem barButtonSaveAsAllJ2k;
        private System.ComponentModel.BackgroundWorker backgroundWorkerLoader;
        private Pelmemex.VelnoRia.UIControls.BMImageWidget bmImageWidget1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxImageList;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private DevExpress.XtraEditors.SimpleButton simpleButtonSortAZ;
        private DevExpress.XtraEditors.SimpleButton simpleButtonSortZA;
        private DevExpress.XtraEditors.SimpleButton simpleButtonSortDateDescending;
        private DevExpress.XtraEditors.SimpleButton simpleButtonSortCreationZA;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private DevExpress.XtraBars.BarButtonItem barButtonItem2;
        private DevExpress.XtraBars.BarSubItem barSubItemProcessing;
        private DevExpress.XtraBars.BarButtonItem barButtonItem3;
        private DevExpress.XtraBars.BarButtonItem barButtonItem4;
        private System.ComponentModel.BackgroundWorker backgroundWorkerMerge;
    }
}

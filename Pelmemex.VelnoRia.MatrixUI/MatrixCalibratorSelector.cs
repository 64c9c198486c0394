/*
 * A Windows Forms user control that places a matrix grid under a tool strip holding a color lookup
 * editor button, a hidden "Adjust Table" button and two drop-down lists. Most public members
 * forward to matrixGridLayout1.MatrixCtrl and return false or do nothing when it is null. The
 * editor button seeds a ColorLookupGenerator dialog from the grid and its current table generator;
 * on OK it builds a new generator, applies it to the grid and raises ColorLookupTableChanged.
 * Combo box selections are recorded as text and re-raised as this control's own selection events.
 * Per-row check box states live in a BindingList supplied by the host.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.ComponentModel;
using Microsoft.Win32;

namespace Pelmemex.VelnoRia.MatrixUI
{
    /// <summary>
    /// Summary description for MatrixCalibratorSelector.
    /// </summary>
    public class MatrixCalibratorSelector : UserControl
    {		
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowHistogram;
        private System.Windows.Forms.ToolStripButton toolStripButtonAdjustTable;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBox1;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBox2;

        /// <summary>
        /// Public so hosts can reach the grid directly; the grid holds a back-reference to this
        /// control through CaliSelector, assigned in the constructor.
        /// </summary>
        public MatrixGridLayout matrixGridLayout1;
        private int m_nRows;
        private int m_nCols;
        /// <summary>
        /// Both scheme paths are only handed to the color lookup editor dialog as SysPath and
        /// UserPath.
        /// </summary>
        private string sys_pathSchemes = "";
        private string user_pathSchemes = "";
        private string columnHeader = "I'm the Column Header";
        private string rowHeader = "I'm the Row Header";

        /// <summary>
        /// Only the tooltip's Offset and TipDelayMS are exposed by this control.
        /// </summary>
        private Pelmemex.VelnoRia.UIControls.TooltipForm tooltip = new Pelmemex.VelnoRia.UIControls.TooltipForm();
		
        /// <summary>
        /// The two direction labels are passed unchanged to the editor dialog each time it opens.
        /// </summary>
        private string directionStringBi = "Bi-Directional";
        private string directionStringUni = "Uni-Directional"; 

        /// <summary>
        /// The last selected texts keep their old value when a selection change leaves no item
        /// selected.
        /// </summary>
        private string m_szLastSelectedComboText1 = "";
        private string m_szLastSelectedComboText2 = "";
        private RegistryKey regKey;
		
        /// <summary>
        /// Summary description for MatrixCalibratorSelector.
        /// </summary>
        public MatrixCalibratorSelector()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the grid and sets its CaliSelector to
            // null.
            matrixGridLayout1.CaliSelector = this;          
        }

        /// <summary>
        /// Handlers attach to whatever list ListStates holds at subscription time; subscribing
        /// while it is null drops the handler, and replacing the list later does not move existing
        /// handlers.
        /// </summary>
        public event ListChangedEventHandler CheckBoxListChanged
        {
            add { if (listStates != null) listStates.ListChanged += value; }
            remove { if (listStates != null) listStates.ListChanged -= value; }
        }

        private BindingList<CheckBoxState> listStates = null;
        /// <summary>
        /// Indexed by row; GetCheckStateForCalibrator and ChangeCheckBoxState read and write it
        /// without a null check.
        /// </summary>
        public BindingList<CheckBoxState> ListStates
        {
            get { return listStates; }
            set{listStates = value;}
        }

        public ToolStripComboBox ComboBox1
        {
            get { return toolStripComboBox1; }
        }
        public ToolStripComboBox ComboBox2
        {
            get { return toolStripComboBox2; }
        }

        public string DirectionString_BiDirectional
        {
            get { return directionStringBi; }
            set { directionStringBi = value;}
        }

        public string DirectionString_UniDirectional
        {
            get { return directionStringUni; }
            set { directionStringUni = value;}
        }

        public string ColumnHeader
        {
            get { return columnHeader; }
            set{columnHeader = value;}
        }

        public string RowHeader
        {
            get { return rowHeader; }
            set { rowHeader = value;}
        }

        public string SysColorSchemePaths
        {
            get { return sys_pathSchemes; }
            set { sys_pathSchemes = value; }
        }

        public string UserColorSchemePaths
        {
            get { return user_pathSchemes; }
            set { user_pathSchemes = value; }
        }

        /// <summary>
        /// Setting the key loads the grid colors from it at once, and the boolean result is
        /// discarded; a null key changes nothing.
        /// </summary>
        public RegistryKey CalibratorRegistryKey
        {
            get { return regKey; }
            set 
            { 
                regKey = value;
                LoadRegistryData();
            }
        }

        public bool ShowHeaderLabels
        {
            get { return matrixGridLayout1.ShowHeaderLabels; }
            set { matrixGridLayout1.ShowHeaderLabels = value; }
        }

        public int RowCount
        {
            get { return this.m_nRows; }
            set { this.m_nRows = value; }
        }

        public int ColumnCount
        {
            get { return this.m_nCols; }
            set { this.m_nCols = value; }
        }

        public Point ToolTipOffset
        {
            get { return tooltip.Offset; }
            set { tooltip.Offset = value; }
        }

        public int ToolTipDelayMS
        {
            get { return tooltip.TipDelayMS; }
            set { tooltip.TipDelayMS = value; }
        }

        /// <summary>
        /// Both range values are read again by the editor button and passed to the dialog as
        /// MinValidValue and MaxValidValue; with no matrix control, these accessors throw
        /// NullReferenceException.
        /// </summary>
        public float ValidDataRangeMin
        {
            get { return matrixGridLayout1.MatrixCtrl.ValidDataRangeMin; }
            set { matrixGridLayout1.MatrixCtrl.ValidDataRangeMin = value; }
        }

        public float ValidDataRangeMax
        {
            get { return matrixGridLayout1.MatrixCtrl.ValidDataRangeMax; }
            set { matrixGridLayout1.MatrixCtrl.ValidDataRangeMax = value; }
        }
        public string LastSelectedComboBox1Text
        {
            get { return m_szLastSelectedComboText1; }
        }
        public string LastSelectedComboBox2Text
        {
            get { return m_szLastSelectedComboText2; }
        }

        //Methods
        #region Methods

        public ColorLookupTableGenerator GetColorLookupTableGenerator()
        {
            // Returns null either when there is no matrix control or when the control has no
            // generator.
            if (matrixGridLayout1.MatrixCtrl != null)
                return matrixGridLayout1.MatrixCtrl.TableGenerator;
            return null;
        }

        public bool SetCell(int col, int row, MatrixCell cell)
        {
            if (matrixGridLayout1.MatrixCtrl == null)
            {
                return false;
            }

            // Any exception from the grid's SetCell is swallowed and reported as false.
            try
            {
                matrixGridLayout1.MatrixCtrl.SetCell(col, row, cell);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void SetColorLookup(int key, ColorLookup value)
        {
            if (matrixGridLayout1.MatrixCtrl != null)
                matrixGridLayout1.MatrixCtrl.SetColorLookup(key, value);
        }

        public void ClearColorLookup()
        {
            // Empties the grid's ColorCodes collection, which SetColorLookup fills one key at a
            // time.
            if (matrixGridLayout1.MatrixCtrl != null)
                matrixGridLayout1.MatrixCtrl.ColorCodes.Clear();
        }

        /// <summary>
        /// No matrix control check here; the call goes to the layout itself.
        /// </summary>
        public void SetHeaderMinSize(string str)
        {
            matrixGridLayout1.SetHeaderMinSize(str);
        }

        public void SetCellTextFitString(string str)
        {
            if (matrixGridLayout1.MatrixCtrl == null)
                return;
            matrixGridLayout1.MatrixCtrl.SetCellTextFitString(str);
        }

        public void SetRowLabel(int row, string label)
        {
            // Does nothing without a matrix control; index range checking is left to RowNames.
            if (matrixGridLayout1.MatrixCtrl != null)
            matrixGridLayout1.MatrixCtrl.RowNames[row] = label;
        }

        public void SetColumnLabel(int col, string label)
        {
            if (matrixGridLayout1.MatrixCtrl != null)
            matrixGridLayout1.MatrixCtrl.ColumnNames[col] = label;
        }

        /// <summary>
        /// Unlike SetCell, failures are shown in a message box and then rethrown, so callers get
        /// the exception rather than false.
        /// </summary>
        public bool InitMatrixArray(int columns, int rows)
        {
            if (matrixGridLayout1.MatrixCtrl == null)
            {
                return false;
            }

            try
            {
                if (matrixGridLayout1.MatrixCtrl != null)
                {
                    matrixGridLayout1.MatrixCtrl.InitMatrixArray(columns, rows);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Each value must be stored as a 32-bit integer holding ARGB; for example -16776961
        /// (0xFF0000FF) gives opaque blue. A missing value makes the unboxing cast throw, which
        /// yields false, but a border color already applied stays applied. A null key yields true.
        /// </summary>
        public bool LoadRegistryData()
        {
            try
            {
                if(CalibratorRegistryKey != null)
                {
                    int key = (int)CalibratorRegistryKey.GetValue("SelectBorderColor");
                    matrixGridLayout1.MatrixCtrl.SelectBorderColor = Color.FromArgb(key);

                    key = (int)CalibratorRegistryKey.GetValue("GridLineColor");
                    matrixGridLayout1.MatrixCtrl.GridLineColor = Color.FromArgb(key);                   
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        #endregion //Methods

        //Event Handling
        #region Event Handling

        private void toolStripButtonShowHistogram_Click(object sender, EventArgs e)
        {
            if (matrixGridLayout1.MatrixCtrl == null)
            {
                return;
            }
            // The dialog always receives the valid range, the grid's value array, the scheme paths
            // and the direction labels; the table settings below are added only when a generator
            // exists.
            ColorLookupGenerator viewer = new ColorLookupGenerator();
            viewer.MinValidValue = matrixGridLayout1.MatrixCtrl.ValidDataRangeMin;
            viewer.MaxValidValue = matrixGridLayout1.MatrixCtrl.ValidDataRangeMax;
            ColorLookupTableGenerator generator = GetColorLookupTableGenerator();
            viewer.Values = matrixGridLayout1.MatrixCtrl.GetValueArray();
            viewer.SysPath = this.SysColorSchemePaths;
            viewer.UserPath = this.UserColorSchemePaths;
            viewer.DirectionString_BiDirectional = directionStringBi;
            viewer.DirectionString_UniDirectional = directionStringUni;

            if (generator != null)
            {
                viewer.TableName = generator.TableName;
                viewer.MaxValue = generator.MaxValue;
                viewer.MinValue = generator.MinValue;
                viewer.ColorInvalid = generator.InvalidColor;
                viewer.NumberOfColors = generator.NumberOfColors;
                viewer.InterpolationMode = generator.Interpolation;
                viewer.Direction = generator.DataDirection;
                viewer.ColorArray = new System.Collections.ArrayList();
                // The generator stores SerializableColor wrappers while the dialog works with
                // plain Color values, so each entry is unwrapped.
                for (int i = 0; i < generator.ColorArray.Count; i++)
                {
                    ColorLookupTableGenerator.SerializableColor c =
                        (ColorLookupTableGenerator.SerializableColor)generator.ColorArray[i];
                    viewer.ColorArray.Add(c.color);
                }
            }
            // On OK a new generator is built instead of editing the existing one; cancelling
            // leaves the grid untouched. FilePath is copied back from the dialog but never sent
            // into it.
            if (viewer.ShowDialog(this) == DialogResult.OK)
            {
                ColorLookupTableGenerator newGenerator = new ColorLookupTableGenerator();
                newGenerator.TableName = viewer.TableName;
                newGenerator.MaxValue = viewer.MaxValue;
                newGenerator.MinValue = viewer.MinValue;
                newGenerator.Interpolation = viewer.InterpolationMode;
                newGenerator.InvalidColor = viewer.ColorInvalid;
                newGenerator.NumberOfColors = viewer.NumberOfColors;
                newGenerator.ColorArray = new System.Collections.ArrayList();
                newGenerator.DataDirection = viewer.Direction;
                newGenerator.FilePath = viewer.FilePath;
                // Colors are wrapped again in SerializableColor to match the generator's storage.
                for (int i = 0; i < viewer.ColorArray.Count; i++)
                {
                    ColorLookupTableGenerator.SerializableColor c =
                        new ColorLookupTableGenerator.SerializableColor();
                    c.color = (Color)viewer.ColorArray[i];
                    newGenerator.ColorArray.Add(c);
                }

                // The grid is updated before the event fires, so handlers already see the new
                // colors.
                matrixGridLayout1.MatrixCtrl.SetColorTableFromGenerator(newGenerator);
                OnColorLookupTableChanged(newGenerator);
            }
        }

        /// <summary>
        /// The button is hidden in InitializeComponent, and its handler does nothing.
        /// </summary>
        private void toolStripButtonAdjustTable_Click(object sender, EventArgs e)
        {
        }

        public CheckBoxState GetCheckStateForCalibrator(int nRow)
        {
            // Throws if ListStates is null or nRow is outside the list.
            return(listStates[nRow]);
        }
        /// <summary>
        /// Toggles only between UncheckedNormal and CheckedNormal; any other state, such as a hot,
        /// pressed or disabled one, is left as is. Writing through the BindingList indexer raises
        /// ListChanged, so CheckBoxListChanged subscribers are notified.
        /// </summary>
        public void ChangeCheckBoxState(int nRow)
        {
            CheckBoxState state = listStates[nRow];
            switch(state)
            {
                case CheckBoxState.UncheckedNormal:
                    listStates[nRow] = CheckBoxState.CheckedNormal;
                    break;
                case CheckBoxState.CheckedNormal:
                    listStates[nRow] = CheckBoxState.UncheckedNormal;
                    break;
                    default:
                    break;
            }
        }

        /// <summary>
        /// Raised only after the editor dialog closes with OK; LoadColorTableFromGenerator does not
        /// raise it.
        /// </summary>
        public event ColorLookupTableChangedEventHandler ColorLookupTableChanged;
        public delegate void ColorLookupTableChangedEventHandler(object sender, MatrixGridUI.ColorLookupTableChangedEvents e);
        private void OnColorLookupTableChanged(ColorLookupTableGenerator generator)
        {
            MatrixGridUI.ColorLookupTableChangedEvents e = new MatrixGridUI.ColorLookupTableChangedEvents();
            e.generator = generator;
            if (ColorLookupTableChanged != null)
                ColorLookupTableChanged(this, e);
        }

        /// <summary>
        /// Both combo events share the delegate type named for box 1, whose argument class carries
        /// Index, Text and the selected Object.
        /// </summary>
        public event ComboBox1SelectionChangedEventHandler ComboBox1SelectionChanged; 
        public event ComboBox1SelectionChangedEventHandler ComboBox2SelectionChanged;
        public delegate void ComboBox1SelectionChangedEventHandler(object sender, MatrixGridUI.ComboBoxSelectionChangedEventHandler e);
        /// <summary>
        /// With no selected item, Index is -1 and Text keeps its default value.
        /// </summary>
        private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            MatrixGridUI.ComboBoxSelectionChangedEventHandler newargs = 
                new MatrixGridUI.ComboBoxSelectionChangedEventHandler();
            newargs.Index = ComboBox1.SelectedIndex;
            if(ComboBox1.SelectedItem !=null)
                newargs.Text = ComboBox1.SelectedItem.ToString();
            newargs.Object = ComboBox1.SelectedItem;
            if(ComboBox1SelectionChanged!=null)
                ComboBox1SelectionChanged(this,newargs);
        }

        /// <summary>
        /// Widens the drop-down list to the widest item plus 10 pixels of padding and never shrinks
        /// it. Example: with DropDownWidth 121 and a longest item measuring 150, the new width is
        /// 160. Every item must be a string, or the foreach cast throws.
        /// </summary>
        private void toolStripComboBox1_DropDown(object sender, EventArgs e)
        {
            int extraWidth = 10;
            int newWidth = toolStripComboBox1.DropDownWidth;
            foreach (string s in toolStripComboBox1.Items)
            {
                int width = TextRenderer.MeasureText(s, this.Font).Width;
                if (width + extraWidth > newWidth)
                {
                    newWidth = width + extraWidth;
                }
            }
            toolStripComboBox1.DropDownWidth = newWidth;
        }

        /// <summary>
        /// The text is stored before the event is raised, so handlers that read
        /// LastSelectedComboBox1Text see the new value.
        /// </summary>
        private void toolStripComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (toolStripComboBox1.SelectedItem != null)
                m_szLastSelectedComboText1 = toolStripComboBox1.SelectedItem.ToString();
            ComboBox1_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Same widening rule as box 1, applied to the second list.
        /// </summary>
        private void toolStripComboBox2_DropDown(object sender, EventArgs e)
        {
            int extraWidth = 10;
            int newWidth = toolStripComboBox2.DropDownWidth;
            foreach (string s in toolStripComboBox2.Items)
            {
                int width = TextRenderer.MeasureText(s, this.Font).Width;
                if (width + extraWidth > newWidth)
                {
                    newWidth = width + extraWidth;
                }
            }
            toolStripComboBox2.DropDownWidth = newWidth;
        }

        /// <summary>
        /// Builds the same arguments as the box 1 handler, but from the second combo box.
        /// </summary>
        private void ComboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            MatrixGridUI.ComboBoxSelectionChangedEventHandler newargs =
                new MatrixGridUI.ComboBoxSelectionChangedEventHandler();
            newargs.Index = ComboBox2.SelectedIndex;
            if (ComboBox2.SelectedItem != null)
                newargs.Text = ComboBox2.SelectedItem.ToString();
            newargs.Object = ComboBox2.SelectedItem;
            if(ComboBox2SelectionChanged!=null)
                ComboBox2SelectionChanged(this,newargs);
        }

        #endregion //Event Handling

        /// <summary>
        /// Records the text first for the same reason as box 1, then raises
        /// ComboBox2SelectionChanged.
        /// </summary>
        private void toolStripComboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (toolStripComboBox2.SelectedItem != null)
                m_szLastSelectedComboText2 = toolStripComboBox2.SelectedItem.ToString();
            ComboBox2_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Applies the table without raising ColorLookupTableChanged; a null generator or a missing
        /// matrix control returns false.
        /// </summary>
        public bool LoadColorTableFromGenerator(ColorLookupTableGenerator generator)
        {
            if (matrixGridLayout1.MatrixCtrl == null)
            {
                return false;
            }
            if (generator == null)
            {
                return false;
            }
            matrixGridLayout1.MatrixCtrl.SetColorTableFromGenerator(generator);
            return true;

        }

        #region Component Designer generated code
		
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the components container is released here; the base class disposes the child
            // controls.
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
		
        /// <summary>
        /// Docks the tool strip at the top and the grid as fill. The hidden Adjust Table button and
        /// DropDownList-style combos (list items only, no typed text) are set here, and so are the
        /// event wiring that the handlers above rely on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatrixCalibratorSelector));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.matrixGridLayout1 = new Pelmemex.VelnoRia.MatrixUI.MatrixGridLayout();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonShowHistogram = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAdjustTable = new System.Windows.Forms.ToolStripButton();
            this.toolStripComboBox1 = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripComboBox2 = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.matrixGridLayout1);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(541, 413);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(541, 438);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // matrixGridLayout1
            // 
            this.matrixGridLayout1.AutoSize = true;
            this.matrixGridLayout1.BackColor = System.Drawing.Color.Transparent;
            this.matrixGridLayout1.CaliSelector = null;
            this.matrixGridLayout1.ColumnHeader = "I\'m the Column Header";
            this.matrixGridLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.matrixGridLayout1.GridTitle = "No Title";
            this.matrixGridLayout1.HeaderBackgroundColor = System.Drawing.Color.WhiteSmoke;
            this.matrixGridLayout1.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.matrixGridLayout1.Location = new System.Drawing.Point(0, 0);
            this.matrixGridLayout1.Name = "matrixGridLayout1";
            this.matrixGridLayout1.RowHeader = "I\'m the Row Header";
            this.matrixGridLayout1.ShowHeaderLabels = false;
            this.matrixGridLayout1.ShowTitle = false;
            this.matrixGridLayout1.Size = new System.Drawing.Size(541, 413);
            this.matrixGridLayout1.TabIndex = 2;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonShowHistogram,
            this.toolStripButtonAdjustTable,
            this.toolStripComboBox1,
            this.toolStripComboBox2});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(272, 25);
            this.toolStrip1.TabIndex = 0;
            // 
            // toolStripButtonShowHistogram
            // 
            this.toolStripButtonShowHistogram.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowHistogram.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowHistogram.Image")));
            this.toolStripButtonShowHistogram.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowHistogram.Name = "toolStripButtonShowHistogram";
            this.toolStripButtonShowHistogram.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonShowHistogram.Text = "Color Lookup Editor";
            this.toolStripButtonShowHistogram.Click += new System.EventHandler(this.toolStripButtonShowHistogram_Click);
            // 
            // toolStripButtonAdjustTable
            // 
            this.toolStripButtonAdjustTable.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonAdjustTable.Image")));
            this.toolStripButtonAdjustTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAdjustTable.Name = "toolStripButtonAdjustTable";
            this.toolStripButtonAdjustTable.Size = new System.Drawing.Size(87, 22);
            this.toolStripButtonAdjustTable.Text = "Adjust Table";
            this.toolStripButtonAdjustTable.Visible = false;
            this.toolStripButtonAdjustTable.Click += new System.EventHandler(this.toolStripButtonAdjustTable_Click);
            // 
            // toolStripComboBox1
            // 
            this.toolStripComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.Size = new System.Drawing.Size(121, 25);
            this.toolStripComboBox1.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBox1_SelectedIndexChanged);
            this.toolStripComboBox1.DropDown += new System.EventHandler(this.toolStripComboBox1_DropDown);
            // 
            // toolStripComboBox2
            // 
            this.toolStripComboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox2.Name = "toolStripComboBox2";
            this.toolStripComboBox2.Size = new System.Drawing.Size(121, 25);
            this.toolStripComboBox2.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBox2_SelectedIndexChanged);
            this.toolStripComboBox2.DropDown += new System.EventHandler(this.toolStripComboBox2_DropDown);
            // 
            // MatrixCalibratorSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "MatrixCalibratorSelector";
            this.Size = new System.Drawing.Size(541, 438);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ContentPanel.PerformLayout();
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion //Component Designer generated code
    }
}

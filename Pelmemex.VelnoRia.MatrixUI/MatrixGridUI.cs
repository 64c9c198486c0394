/*
 * Hosts a matrix grid view, either one single grid (MatrixGridLayout) or a set of grid panels
 * (MatrixMultiGrid), behind the shared IMatrixGridInterface, and surrounds it with a toolbar,
 * painted row and column header strips and a legend. Almost every public call is forwarded to
 * matrixInterface, which points at whichever grid the last Configure…View call built. Settings
 * that must outlive a grid swap are kept in a CommonGridConfiguration (cgc) and written to both
 * the cache and the live grid. Grid notifications arrive through PostMessage or the multi-grid
 * events and are re-raised as this control's own events. Color tables move from a source
 * generator, optionally through an auto-ranged copy, to the grid. The bitmap methods compose the
 * grid image with header and legend images.
 */
namespace Pelmemex.VelnoRia.MatrixUI
{
    using Pelmemex.VelnoRia.Common;
    using MatrixUI.Configuration;
    using MatrixUI.Utils;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using static Pelmemex.VelnoRia.UIControls.TooltipForm;

    public partial class MatrixGridUI : UserControl, IMatrixGridCtrlListener, IMiniMapFormListener
    {
        /// <summary>
        /// Shared hover popup for the single-grid view: the constructor subscribes to its
        /// UpdateTooltip, ConfigureSingleGridView hands it to the layout through
        /// AddTooltipControls, and the tooltip properties below read and write it directly.
        /// </summary>
        private Pelmemex.VelnoRia.UIControls.TooltipForm tooltip = new Pelmemex.VelnoRia.UIControls.TooltipForm();

        // configuration settings for horizontal and vertical headers

        private string columnHeader = "I'm the Column Header";

        /// <summary>
        /// Text drawn vertically by DrawVerticalHeader in the row header strip; it is also passed
        /// as the title of the row order window. columnHeader plays the same part for the
        /// horizontal strip and the column order window.
        /// </summary>
        private string rowHeader = "I'm the Row Header";

        /// <summary>
        /// Optional registry key for user preferences. When it is non-null, LoadRegistryData reads
        /// from it, and ShowPreferences and the Show Grid and Auto Range menu handlers write back
        /// to it. When it is null, all of that persistence is skipped.
        /// </summary>
        private RegistryKey regKey;

        /// <summary>
        /// The grid that is currently active. Every forwarding call goes through it. Each
        /// Configure…View method assigns it as its last step, so during configuration it still
        /// refers to the previous grid.
        /// </summary>
        private IMatrixGridInterface matrixInterface;

        /// <summary>
        /// Set only while the multi-grid view is active. IsMultiGrid tests it, and each
        /// Configure…View method nulls it before building a new grid.
        /// </summary>
        private MatrixMultiGrid matrixMultiGrid1;

        /// <summary>
        /// Set only while the single-grid view is active. IsSingleGrid tests it, and the minimap,
        /// custom order forms and ShowCustomViewControls depend on it being non-null.
        /// </summary>
        private MatrixGridLayout matrixGridLayout1;

        /// <summary>
        /// Records which Configure…View method ran last; toolStripDropDownButton1_DropDownOpening
        /// uses it to decide whether the panel-only menu items are shown.
        /// </summary>
        private ViewConfiguration viewConfiguration;

        /// <summary>
        /// When true, header strips and legend are collapsed by the GridViewOnly setter and omitted
        /// from every composed bitmap.
        /// </summary>
        private bool gridViewOnly;

        /// <summary>
        /// The color table chosen by the user, whether loaded from a file, passed in, or edited.
        /// SetColorLookupTable clamps it to the valid data range, and it is the template that
        /// CreateAutoColorRangeTable copies when auto range is on.
        /// </summary>
        private ColorLookupTableGenerator sourceColorTable;

        /// <summary>
        /// Auto-ranged copy of sourceColorTable with min/max narrowed to the data. It is null
        /// whenever auto range is off or no copy could be built, and it is cleared each time the
        /// Auto Range check changes.
        /// </summary>
        private ColorLookupTableGenerator autoColorTable;

        /// <summary>
        /// Open column-order window, or null. columnForm_FormClosed resets it to null so the next
        /// button click creates a fresh window.
        /// </summary>
        private CustomOrderForm columnForm;

        /// <summary>
        /// Open row-order window, or null. rowForm_FormClosed resets it to null so the next button
        /// click creates a fresh window.
        /// </summary>
        private CustomOrderForm rowForm;

        /// <summary>
        /// Passed to the grid by GetBitmap(int) to choose whether the selection outline appears in
        /// the rendered image.
        /// </summary>
        private bool hideSelectionOnBitmap = true;

        /// <summary>
        /// Cache of edited color tables keyed "visibleData::TableName". For example, data "A" with
        /// table "B" gives the key "A::B". ShowColorLookupEditor stores into it, and
        /// SetColorLookupTable swaps in the cached generator when the same table is set again for
        /// the same data.
        /// </summary>
        private Hashtable colorLookupHashTable = new Hashtable();

        /// <summary>
        /// Values mirror the two Configure…View methods; Single is set by the constructor through
        /// ConfigureSingleGridView.
        /// </summary>
        public enum ViewConfiguration
        {
            Single = 0,
            Multi = 1,
        }

        /// <summary>
        /// Selector for HideButton and ShowButton. eColorSpectrumEditor maps to the color options
        /// drop-down and also switches the auto range feature off or on.
        /// </summary>
        public enum MatrixGridUIButtons
        {
            eColorSpectrumEditor = 0,
            eZoomIn = 1,
            eZoomOut = 2,
            eFit = 3,
        }

        /// <summary>
        /// InitializeComponent must run first, because ConfigureSingleGridView adds the layout to
        /// splitContainer2.Panel2 and binds matrixGridLegend1. ConfigureSingleGridView also creates
        /// cgc, so properties that read cgc work only after this constructor has finished. The
        /// tooltip then waits 1000 ms and appears offset by 50,50.
        /// </summary>
        public MatrixGridUI()
        {
            InitializeComponent();
            ConfigureSingleGridView();
            tooltip.UpdateTooltip += new Pelmemex.VelnoRia.UIControls.TooltipForm.TooltipUpdateEventHandler(tooltip_UpdateTooltip);
            tooltip.TipDelayMS = 1000;
            tooltip.Offset = new Point(50, 50);
        }

        /// <summary>
        /// Reads and writes the shared tooltip directly, so it affects the single-grid hover popup;
        /// the multi grid gets its own offset in ConfigureMultiGridView.
        /// </summary>
        public Point ToolTipOffset
        {
            get
            {
                return tooltip.Offset;
            }
            set
            {
                tooltip.Offset = value;
            }
        }

        /// <summary>
        /// Hover delay of the shared tooltip in milliseconds; the constructor starts it at 1000.
        /// </summary>
        public int ToolTipDelayMS
        {
            get
            {
                return tooltip.TipDelayMS;
            }
            set
            {
                tooltip.TipDelayMS = value;
            }
        }

        /// <summary>
        /// Backed by a static field, so setting it on one MatrixGridUI changes the header text font
        /// of every instance at their next paint. It is used by DrawHorizontalHeader and
        /// DrawVerticalHeader only; matrixGridLayout1 receives its own font in
        /// ConfigureSingleGridView.
        /// </summary>
        public Font HeaderFont
        {
            get
            {
                return MatrixGridUI.headerFont;
            }
            set
            {
                MatrixGridUI.headerFont = value;
            }
        }

        /// <summary>
        /// Bold variant of the system default font, shared by all instances.
        /// </summary>
        private static Font headerFont = new System.Drawing.Font(SystemFonts.DefaultFont, FontStyle.Bold);

        /// <summary>
        /// Cache of grid display settings held apart from any grid object, so a grid can be thrown
        /// away and rebuilt (single to multi and back) without losing zoom, colors or header
        /// choices. The constructor copies the settings from a grid, and ApplyGridConfiguration
        /// pushes them onto a grid.
        /// </summary>
        private class CommonGridConfiguration
        {
            public bool ShowCellText;

            /// <summary>
            /// The field initializers are overwritten, because the only constructor assigns every
            /// field from the grid passed in.
            /// </summary>
            public Size BaseCellSize = new Size(10, 10);

            public Size BaseCellTextSize = new Size(40, 40);
            public bool DrawGridLines = true;
            public bool AutoFitHeaders = true;
            public Color GridLineColor = Color.Black;
            public int MaxZoom = 20;
            public Color SelectBorderColor = Color.FromArgb(0, 0, 255);
            public Color SelectBorderColor2 = Color.FromArgb(0, 0, 255);
            public bool ShowColumnHeaders = true;
            public bool ShowRowHeaders = true;
            public bool ShowTitles = true;
            public bool ShowPanelColumnHeaders = true;

            public int Zoom;
            public bool ShowHeaderLabels;

            /// <summary>
            /// Called once, from the first ConfigureSingleGridView, so the starting values are
            /// whatever a fresh MatrixGridLayout reports.
            /// </summary>
            public CommonGridConfiguration(IMatrixGridInterface iGrid)
            {
                ShowCellText = iGrid.ShowCellText;
                BaseCellSize = iGrid.BaseCellSize;
                BaseCellTextSize = iGrid.BaseCellTextSize;
                DrawGridLines = iGrid.DrawGridLines;
                AutoFitHeaders = iGrid.AutoFitHeaders;
                GridLineColor = iGrid.GridLineColor;
                MaxZoom = iGrid.MaxZoom;
                SelectBorderColor = iGrid.SelectBorderColor;
                SelectBorderColor2 = iGrid.SelectBorderColor2;
                ShowColumnHeaders = iGrid.ShowColumnHeaders;
                ShowPanelColumnHeaders = iGrid.ShowPanelColumnHeaders;
                ShowRowHeaders = iGrid.ShowRowHeaders;
                ShowHeaderLabels = iGrid.ShowHeaderLabels;
                ShowTitles = iGrid.ShowTitles;
                Zoom = iGrid.Zoom;
            }

            /// <summary>
            /// Writes the cached values onto iGrid, including Zoom. It is applied to each new grid,
            /// before and after ConfigureSingleGridView sets its fixed layout properties.
            /// </summary>
            public void ApplyGridConfiguration(IMatrixGridInterface iGrid)
            {
                iGrid.ShowCellText = ShowCellText;
                iGrid.BaseCellSize = BaseCellSize;
                iGrid.BaseCellTextSize = BaseCellTextSize;
                iGrid.DrawGridLines = DrawGridLines;
                iGrid.AutoFitHeaders = AutoFitHeaders;
                iGrid.GridLineColor = GridLineColor;
                iGrid.MaxZoom = MaxZoom;
                iGrid.SelectBorderColor = SelectBorderColor;
                iGrid.SelectBorderColor2 = SelectBorderColor2;
                iGrid.ShowColumnHeaders = ShowColumnHeaders;
                iGrid.ShowRowHeaders = ShowColumnHeaders;
                iGrid.ShowHeaderLabels = ShowHeaderLabels;
                iGrid.ShowTitles = ShowTitles;
                iGrid.Zoom = Zoom;
                iGrid.ShowPanelColumnHeaders = ShowPanelColumnHeaders;
            }
        }

        /// <summary>
        /// Created on the first ConfigureSingleGridView and never replaced afterwards. The property
        /// setters below write both cgc and matrixInterface so that a value survives a later view
        /// switch.
        /// </summary>
        private CommonGridConfiguration cgc;

        /// <summary>
        /// Forwards to the active grid, which picks a zoom that fits the matrix height into the
        /// view.
        /// </summary>
        public void FitToHeight()
        {
            matrixInterface.FitToHeight();
        }

        /// <summary>
        /// Forwards to the active grid, which picks a zoom that fits the matrix width into the
        /// view.
        /// </summary>
        public void FitToWidth()
        {
            matrixInterface.FitToWidth();
        }

        /// <summary>
        /// The getter returns the cached value. The zoom buttons and fit menu items copy
        /// matrixInterface.Zoom back into cgc after changing it, which keeps this getter in step
        /// with the grid.
        /// </summary>
        public int Zoom
        {
            get { return this.cgc.Zoom; }
            set
            {
                this.cgc.Zoom = value;
                this.matrixInterface.Zoom = value;
            }
        }

        /// <summary>
        /// Upper limit for zoom steps; cached in cgc and applied to the live grid.
        /// </summary>
        public int MaxZoom
        {
            get { return this.cgc.MaxZoom; }
            set
            {
                this.cgc.MaxZoom = value;
                this.matrixInterface.MaxZoom = value;
            }
        }

        /// <summary>
        /// Base cell size at zoom scale 1, cached in cgc so a rebuilt grid starts with the same
        /// cell size.
        /// </summary>
        public Size DefaultCellSize
        {
            get { return this.cgc.BaseCellSize; }
            set
            {
                this.cgc.BaseCellSize = value;
                this.matrixInterface.BaseCellSize = value;
            }
        }

        /// <summary>
        /// Base cell size used while cell text is shown; cached in cgc and applied to the live
        /// grid.
        /// </summary>
        public Size DefaultCellTextSize
        {
            get { return this.cgc.BaseCellTextSize; }
            set
            {
                this.cgc.BaseCellTextSize = value;
                this.matrixInterface.BaseCellTextSize = value;
            }
        }

        private bool AutoFitHeaders
        {
            get { return this.cgc.AutoFitHeaders; }
            set
            {
                this.cgc.AutoFitHeaders = value;
                this.matrixInterface.AutoFitHeaders = value;
            }
        }

        // text fields to prepend to Visible artifact Color Maps
        private string directionStringBi = "Bi-Directional";

        /// <summary>
        /// Labels that tell bi-directional and uni-directional color maps apart; both are handed to
        /// the color editor in ShowColorLookupEditor.
        /// </summary>
        private string directionStringUni = "Uni-Directional";

        // main folder location to look for color maps
        private string sys_pathSchemes = "";

        /// <summary>
        /// Folders the color editor searches for schemes: sys_pathSchemes is passed as SysPath and
        /// user_pathSchemes as UserPath in ShowColorLookupEditor.
        /// </summary>
        private string user_pathSchemes = "";

        // color configurations
        private Color headerBackgroundColor = Color.WhiteSmoke;

        // coloring for box when zoomed out
        private Color viewRectangleColor = Color.Blue;

        private int viewRectangleTransparency = 64;

        /// <summary>
        /// Cleared by HideButton(eColorSpectrumEditor) and set by ShowButton. While it is false,
        /// CreateAutoColorRangeTable builds nothing and LoadRegistryData forces the Auto Range
        /// check off.
        /// </summary>
        private bool enableAutoRangeFunctionality = true;

        /// <summary>
        /// Text for the horizontal header strip. Changing it takes effect at the next repaint, such
        /// as the one RefreshGrid requests.
        /// </summary>
        public string ColumnHeader
        {
            get { return columnHeader; }
            set { columnHeader = value; }
        }

        public string RowHeader
        {
            get { return rowHeader; }
            set { rowHeader = value; }
        }


        // bi-directional and uni-directional color table names
        /// <summary>
        /// Unique string to designate whether a table is Bidirectional
        /// </summary>
        public string DirectionString_BiDirectional
        {
            get { return directionStringBi; }
            set { directionStringBi = value; }
        }

        public string DirectionString_UniDirectional
        {
            get { return directionStringUni; }
            set { directionStringUni = value; }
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
        /// Assigning a key immediately applies its stored preferences to the active grid and cgc
        /// through LoadRegistryData, whose success flag is discarded here.
        /// </summary>
        public RegistryKey registryKey
        {
            get { return regKey; }
            set
            {
                regKey = value;
                LoadRegistryData();
            }
        }

        // combobox configuration
        private bool showCB1 = false;

        /// <summary>
        /// Read only by MatrixGridUI_Load, which copies it to the combo box's Visible. Changing it
        /// after the control has loaded does not change the toolbar.
        /// </summary>
        public bool ShowComboBox1
        {
            get { return showCB1; }
            set { showCB1 = value; }
        }

        /// <summary>
        /// Exposes the toolbar combo so the host can fill its items; a change of selection raises
        /// ComboBox1SelectionChanged.
        /// </summary>
        public ToolStripComboBox ComboBox1
        {
            get { return this.toolStripComboBox1; }
        }

        private bool showCB2 = false;

        public bool ShowComboBox2
        {
            get { return showCB2; }
            set { showCB2 = value; }
        }

        public ToolStripComboBox ComboBox2
        {
            get { return this.toolStripComboBox2; }
        }

        private bool showCB3 = false;

        public bool ShowComboBox3
        {
            get { return showCB3; }
            set { showCB3 = value; }
        }

        public ToolStripComboBox ComboBox3
        {
            get { return this.toolStripComboBox3; }
        }

        private bool showCB4 = false;

        public bool ShowComboBox4
        {
            get { return showCB4; }
            set { showCB4 = value; }
        }

        public ToolStripComboBox ComboBox4
        {
            get { return this.toolStripComboBox4; }
        }

        /// <summary>
        /// Visibility of the label placed in front of combo box 1; the label starts hidden.
        /// </summary>
        public bool ShowCB1Label
        {
            get
            {
                return this.toolStripLabel1.Visible;
            }
            set
            {
                this.toolStripLabel1.Visible = value;
            }
        }
        public string TextCB1Label
        {
            get
            {
                return this.toolStripLabel1.Text;
            }
            set
            {
                this.toolStripLabel1.Text = value;
            }
        }
        public bool ShowCB2Label
        {
            get
            {
                return this.toolStripLabel2.Visible;
            }
            set
            {
                this.toolStripLabel2.Visible = value;
            }
        }

        public string TextCB2Label
        {
            get
            {
                return this.toolStripLabel2.Text;
            }
            set
            {
                this.toolStripLabel2.Text = value;
            }
        }

        /// <summary>
        /// Writes cgc and the live grid only. The Show Grid menu check is synchronized separately,
        /// by LoadRegistryData and ShowPreferences.
        /// </summary>
        public bool ShowGridLines
        {
            get { return this.cgc.DrawGridLines; }
            set
            {
                this.cgc.DrawGridLines = value;
                this.matrixInterface.DrawGridLines = value;
            }
        }

        private bool showCustomViewControls = false;

        /// <summary>
        /// Has an effect only in the single-grid view; otherwise the setter returns and keeps the
        /// old value. It toggles the row and column order buttons with their separator, and makes
        /// the grid use the ordered row and column lists.
        /// </summary>
        public bool ShowCustomViewControls
        {
            get { return this.showCustomViewControls; }
            set
            {
                if (!this.IsSingleGrid)
                    return;
                this.showCustomViewControls = value;
                toolStripColumnOrder.Visible = showCustomViewControls;
                toolStripRowOrder.Visible = showCustomViewControls;
                toolStripSeparatorOrder.Visible = showCustomViewControls;
                this.matrixInterface.UseOrderedCols = showCustomViewControls;
                this.matrixInterface.UseOrderedRows = showCustomViewControls;
            }
        }

        /// <summary>
        /// Null while the single-grid view is active.
        /// </summary>
        public MatrixMultiGrid MultiGrid
        {
            get { return matrixMultiGrid1; }
        }

        /// <summary>
        /// Drops whichever grid is current and builds a multi grid. The grid starts hidden until
        /// MultiGridDisplayVisibility(true) is called. GridSize and the cached cgc settings are set
        /// before CreateGridMatrix builds the gridMatrixSize arrangement of panels. The legend is
        /// attached as a listener. The multi grid's selection and tooltip events are mapped onto
        /// this control's events, and matrixInterface is switched over last.
        /// </summary>
        public void ConfigureMultiGridView(Size gridMatrixSize, Size gridSize)
        {
            this.viewConfiguration = ViewConfiguration.Multi;

            this.splitContainer2.Panel2.Controls.Clear();
            this.matrixGridLayout1 = null;
            this.matrixMultiGrid1 = null;

            this.matrixMultiGrid1 = new MatrixMultiGrid();
            matrixMultiGrid1.Visible = false;
            matrixMultiGrid1.GridSize = gridSize;
            cgc.ApplyGridConfiguration(matrixMultiGrid1);

            matrixMultiGrid1.CreateGridMatrix(gridMatrixSize);
            matrixMultiGrid1.AddLegendListener(this.matrixGridLegend1);

            this.matrixMultiGrid1.AutoScroll = true;
            this.matrixMultiGrid1.BackColor = System.Drawing.Color.DarkGray;
            this.matrixMultiGrid1.CellRatio = 1F;
            this.matrixMultiGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.matrixMultiGrid1.Location = new System.Drawing.Point(0, 0);
            this.matrixMultiGrid1.Name = "matrixMultiGrid1";
            this.matrixMultiGrid1.SelectBlocks = false;
            this.matrixMultiGrid1.SelectMatrixColor = System.Drawing.Color.LightGreen;
            this.matrixMultiGrid1.Size = new System.Drawing.Size(336, 331);
            this.matrixMultiGrid1.TabIndex = 0;

            this.matrixMultiGrid1.ToolTipDelayMS = 1000;
            this.matrixMultiGrid1.ToolTipOffset = new System.Drawing.Point(0, 20);
            this.matrixMultiGrid1.CellSelectionChanged += new Pelmemex.VelnoRia.MatrixUI.MatrixMultiGrid.CellSelectionChangedEventHandler(this.matrixMultiGrid1_CellSelectionChanged);
            this.matrixMultiGrid1.CellDeselected += new Pelmemex.VelnoRia.MatrixUI.MatrixMultiGrid.CellSelectedEventHandler(this.matrixMultiGrid1_CellDeselected);
            this.matrixMultiGrid1.CellSelected += new Pelmemex.VelnoRia.MatrixUI.MatrixMultiGrid.CellSelectedEventHandler(this.matrixMultiGrid1_CellSelected);
            this.matrixMultiGrid1.UpdateCellTooltip += new Pelmemex.VelnoRia.MatrixUI.MatrixMultiGrid.CellTooltipUpdateEventHandler(this.matrixMultiGrid1_UpdateCellTooltip);
            this.splitContainer2.Panel2.Controls.Add(this.matrixMultiGrid1);

            this.matrixInterface = this.matrixMultiGrid1;
        }

        /// <summary>
        /// Re-raises a multi-grid tooltip request as UpdateCellTooltip with this control as sender;
        /// the object that raised the original event is carried in ex.sender.
        /// </summary>
        private void matrixMultiGrid1_UpdateCellTooltip(object sender, MatrixMultiGrid.CellTooltipUpdateEventArgs e)
        {
            CellTooltipUpdateEventArgs ex = new CellTooltipUpdateEventArgs();
            ex.cell = e.cell;
            ex.sender = sender;
            if (this.UpdateCellTooltip != null)
            {
                this.UpdateCellTooltip(this, ex);
            }
        }

        /// <summary>
        /// Copies the multi grid's hit cell, column and row into this control's own
        /// CellSelectedEventArgs, so subscribers see one argument type in both views.
        /// </summary>
        private void matrixMultiGrid1_CellSelected(object sender, MatrixMultiGrid.CellSelectedEventArgs e)
        {
            CellSelectedEventArgs ex = new CellSelectedEventArgs();
            ex.HitCell = e.HitCell;
            ex.column = e.column;
            ex.row = e.row;
            if (this.CellSelected != null)
            {
                this.CellSelected(this, ex);
            }
        }

        /// <summary>
        /// Same copying as for selection, raised on CellDeselected.
        /// </summary>
        private void matrixMultiGrid1_CellDeselected(object sender, MatrixMultiGrid.CellSelectedEventArgs e)
        {
            CellSelectedEventArgs ex = new CellSelectedEventArgs();
            ex.HitCell = e.HitCell;
            ex.column = e.column;
            ex.row = e.row;
            if (this.CellDeselected != null)
            {
                this.CellDeselected(this, ex);
            }
        }

        /// <summary>
        /// Funnels multi-grid selection changes into the same raiser that the single grid uses
        /// through PostMessage.
        /// </summary>
        private void matrixMultiGrid1_CellSelectionChanged(object sender, EventArgs e)
        {
            this.OnCellSelectionChanged();
        }

        /// <summary>
        /// Both tests look at which grid field is non-null rather than at viewConfiguration.
        /// </summary>
        private bool IsSingleGrid { get { return this.matrixGridLayout1 != null; } }
        private bool IsMultiGrid { get { return this.matrixMultiGrid1 != null; } }
        public Pelmemex.VelnoRia.MatrixUI.MatrixGridUI.ViewConfiguration CurrentConfiguration { get { return this.viewConfiguration; } }

        /// <summary>
        /// Replaces the current grid with a fresh MatrixGridLayout. On the first call cgc is
        /// created from this new layout, which sets the defaults. Later calls, when returning from
        /// the multi view, reapply the saved settings. cgc is applied again after the fixed layout
        /// properties so cached values win. Then this control, the legend and the tooltip are
        /// hooked up, and matrixInterface is switched last.
        /// </summary>
        public void ConfigureSingleGridView()
        {
            this.viewConfiguration = ViewConfiguration.Single;

            this.splitContainer2.Panel2.Controls.Clear();
            this.matrixGridLayout1 = null;
            this.matrixMultiGrid1 = null;

            this.matrixGridLayout1 = new MatrixUI.MatrixGridLayout();

            if (this.cgc == null)
                this.cgc = new CommonGridConfiguration(this.matrixGridLayout1);

            this.cgc.ApplyGridConfiguration(this.matrixGridLayout1);
            this.matrixGridLayout1.AutoSize = true;
            this.matrixGridLayout1.BackColor = System.Drawing.Color.DarkGray;
            this.matrixGridLayout1.CaliSelector = null;
            this.matrixGridLayout1.ColumnHeader = "I\'m the Column Header";
            this.matrixGridLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.matrixGridLayout1.GridTitle = "No Title";
            this.matrixGridLayout1.HeaderBackgroundColor = System.Drawing.Color.WhiteSmoke;
            this.matrixGridLayout1.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F,
                                                                        System.Drawing.FontStyle.Bold);
            this.matrixGridLayout1.Location = new System.Drawing.Point(0, 0);
            this.matrixGridLayout1.Margin = new System.Windows.Forms.Padding(0);
            this.matrixGridLayout1.Name = "matrixGridLayout1";
            this.matrixGridLayout1.RowHeader = "I\'m the Row Header";
            this.matrixGridLayout1.Size = new System.Drawing.Size(1020, 50);
            this.matrixGridLayout1.SyncHeaderSize = false;
            this.matrixGridLayout1.TabIndex = 0;

            this.cgc.ApplyGridConfiguration(this.matrixGridLayout1);

            this.splitContainer2.Panel2.Controls.Add(this.matrixGridLayout1);


            // Registering this control makes the grid call PostMessage below, which turns grid
            // messages into CellSelected, CellDeselected and CellSelectionChanged.
            this.matrixGridLayout1.MatrixCtrl.AddListener(this);
            // The legend reads from the grid control and also listens to it; both links must point
            // at the new MatrixCtrl after each rebuild.
            this.matrixGridLegend1.GridCtrl = this.matrixGridLayout1.MatrixCtrl;
            this.matrixGridLayout1.MatrixCtrl.AddListener(this.matrixGridLegend1);

            this.matrixGridLayout1.AddTooltipControls(tooltip);

            this.matrixInterface = this.matrixGridLayout1;
        }

        /// <summary>
        /// The order list takes effect only while UseOrderedCols is on, which
        /// ShowCustomViewControls sets.
        /// </summary>
        public List<int> CustomColumnOrder
        {
            get { return this.matrixInterface.OrderedCols; }
            set { this.matrixInterface.OrderedCols = value; }
        }

        /// <summary>
        /// The order list takes effect only while UseOrderedRows is on, which
        /// ShowCustomViewControls sets.
        /// </summary>
        public List<int> CustomRowOrder
        {
            get { return this.matrixInterface.OrderedRows; }
            set { this.matrixInterface.OrderedRows = value; }
        }

        /// <summary>
        /// True collapses the row/corner header column, the column header strip and the legend.
        /// False restores the two header areas but leaves the legend as it is; InitMatrixArray,
        /// ShowLegend or Load with the legend button checked bring it back.
        /// </summary>
        public bool GridViewOnly
        {
            get { return this.gridViewOnly; }
            set
            {
                this.gridViewOnly = value;
                if (this.gridViewOnly)
                {
                    this.splitContainer1.Panel1Collapsed = true;
                    this.splitContainer2.Panel1Collapsed = true;
                    this.splitContainer3.Panel2Collapsed = true;
                }
                else
                {
                    this.splitContainer1.Panel1Collapsed = false;
                    this.splitContainer2.Panel1Collapsed = false;
                }
            }
        }

        /// <summary>
        /// Background color for headers and saved images
        /// </summary>
        public Color HeaderBackgroundColor
        {
            // Also used as the fill color by the three header drawing methods, so it shows in
            // composed bitmaps as well.
            get { return this.headerBackgroundColor; }
            set
            {
                this.headerBackgroundColor = value;
                this.splitContainer1.BackColor = value;
                this.splitContainer2.BackColor = value;
                this.splitContainer3.BackColor = value;
            }
        }

        /// <summary>
        /// Returns -1 when the selection is null or empty; otherwise it returns the row of the
        /// first entry, which is cast to MatrixCellUI.
        /// </summary>
        public int FirstSelectedCellRowIndex
        {
            get
            {
                ArrayList ary = this.matrixInterface.Selection;
                if (ary == null || ary.Count == 0)
                    return -1;

                MatrixCellUI cell = (MatrixCellUI)ary[0];
                return cell.Row;
            }
        }


        /// <summary>
        /// Returns -1 when the selection is null or empty; otherwise it returns the column of the
        /// first entry in selection order.
        /// </summary>
        public int FirstSelectedCellColumnIndex
        {
            get
            {
                ArrayList ary = this.matrixInterface.Selection;
                if (ary == null || ary.Count == 0)
                    return -1;

                MatrixCellUI cell = (MatrixCellUI)ary[0];
                return cell.Column;
            }
        }

        /// <summary>
        /// Color of view rectangle in the mini map
        /// </summary>
        public Color ViewRectangleColor
        {
            get { return this.viewRectangleColor; }
            set { this.viewRectangleColor = value; }
        }

        /// <summary>
        /// Transparency of view rectangle color in the mini map
        /// </summary>
        public int ViewRectangleTransparency
        {
            set { this.viewRectangleTransparency = value; }
            get { return this.viewRectangleTransparency; }
        }

        #region Toolbar

        /// <summary>
        /// Hides the map, zoom, fit, color and view option buttons, the legend button and
        /// separators 1 and 2. Save image, the order buttons, separator 3 and the combo boxes keep
        /// their state.
        /// </summary>
        public void HideAllButtons()
        {
            this.toolStripButton1.Visible = false;
            this.toolStripButton2.Visible = false;
            this.toolStripButton3.Visible = false;
            this.toolStripDropDownButton2.Visible = false;
            this.toolStripDropDownButton1.Visible = false;
            this.toolStripButton5.Visible = false;
            this.toolStripSeparator1.Visible = false;
            this.toolStripSeparator2.Visible = false;
            this.toolStripFitDropDown.Visible = false;
        }

        public void ShowAllButtons()
        {
            this.toolStripButton1.Visible = true;
            this.toolStripButton2.Visible = true;
            this.toolStripButton3.Visible = true;
            this.toolStripDropDownButton1.Visible = true;
            this.toolStripDropDownButton2.Visible = true;
            this.toolStripButton5.Visible = true;
            this.toolStripSeparator1.Visible = true;
            this.toolStripSeparator2.Visible = true;
            this.toolStripFitDropDown.Visible = true;
        }

        /// <summary>
        /// Hiding the color spectrum editor also disables auto range, so no auto table is built
        /// while that menu cannot be reached.
        /// </summary>
        public void HideButton(MatrixGridUIButtons button)
        {
            switch (button)
            {
                case MatrixGridUIButtons.eColorSpectrumEditor:
                    this.enableAutoRangeFunctionality = false;
                    this.toolStripDropDownButton2.Visible = false;
                    break;
                case MatrixGridUIButtons.eZoomIn:
                    this.toolStripButton2.Visible = false;
                    break;
                case MatrixGridUIButtons.eZoomOut:
                    this.toolStripButton3.Visible = false;
                    break;
                case MatrixGridUIButtons.eFit:
                    this.toolStripFitDropDown.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Showing the color spectrum editor re-enables auto range as well as the button.
        /// </summary>
        public void ShowButton(MatrixGridUIButtons button)
        {
            switch (button)
            {
                case MatrixGridUIButtons.eColorSpectrumEditor:
                    this.enableAutoRangeFunctionality = true;
                    this.toolStripDropDownButton2.Visible = true;
                    break;
                case MatrixGridUIButtons.eZoomIn:
                    this.toolStripButton2.Visible = true;
                    break;
                case MatrixGridUIButtons.eZoomOut:
                    this.toolStripButton3.Visible = true;
                    break;
                case MatrixGridUIButtons.eFit:
                    this.toolStripFitDropDown.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Keeps the legend button's check in step with the legend panel.
        /// </summary>
        public void ShowLegend()
        {
            this.toolStripButton5.Checked = true;
            this.splitContainer3.Panel2Collapsed = false;
        }

        /// <summary>
        /// Unchecks the legend button and collapses the legend panel together.
        /// </summary>
        public void HideLegend()
        {
            this.toolStripButton5.Checked = false;
            this.splitContainer3.Panel2Collapsed = true;
        }

        #endregion

        /// <summary>
        /// Applies the deferred toolbar choices when the control first loads. Separator 1 is
        /// visible only if at least one combo box is, and the legend panel follows the legend
        /// button's check. Headers are laid out once on the grid that is active at load time.
        /// </summary>
        private void MatrixGridUI_Load(object sender, EventArgs e)
        {
            if (showCB1 || showCB2 || showCB3 || showCB4)
                this.toolStripSeparator1.Visible = true;
            else
                this.toolStripSeparator1.Visible = false;

            this.toolStripComboBox1.Visible = showCB1;
            this.toolStripComboBox2.Visible = showCB2;
            this.toolStripComboBox3.Visible = showCB3;
            this.toolStripComboBox4.Visible = showCB4;

            if (this.toolStripButton5.Checked)
                this.splitContainer3.Panel2Collapsed = false;
            else
                this.splitContainer3.Panel2Collapsed = true;

            this.matrixInterface.LayoutHeaders();
        }

        /// <summary>
        /// SelectBorderColor and GridLineColor are stored as ARGB integers, matching what
        /// ShowPreferences writes. They are unboxed directly, so if either is missing the exception
        /// goes to the outer catch and the method returns false, and the later values are not read.
        /// DrawGridLines and AutoColorRange are optional, and each is guarded by a null check and
        /// its own catch.
        /// </summary>
        private bool LoadRegistryData()
        {
            try
            {
                if (registryKey != null)
                {
                    int selectColor = (int)registryKey.GetValue("SelectBorderColor");
                    matrixInterface.SelectBorderColor = Color.FromArgb(selectColor);
                    this.cgc.SelectBorderColor = Color.FromArgb(selectColor);

                    int gridColor = (int)registryKey.GetValue("GridLineColor");
                    matrixInterface.GridLineColor = Color.FromArgb(gridColor);
                    this.cgc.GridLineColor = Color.FromArgb(gridColor);

                    object drawGrid = registryKey.GetValue("DrawGridLines");
                    if (drawGrid != null)
                    {
                        try
                        {
                            matrixInterface.DrawGridLines = Convert.ToBoolean(drawGrid);
                            this.cgc.DrawGridLines = Convert.ToBoolean(drawGrid);
                        }
                        catch { }
                    }
                    // Setting this check fires showGridToolStripMenuItem_CheckedChanged, which
                    // stores DrawGridLines again and refreshes the grid.
                    this.showGridToolStripMenuItem.Checked = matrixInterface.DrawGridLines;

                    object autoRange = registryKey.GetValue("AutoColorRange");
                    if (autoRange != null)
                    {
                        try
                        {
                            // Changing this check fires autoRangeToolStripMenuItem_CheckedChanged,
                            // which rebuilds the color table and writes AutoColorRange back. When
                            // auto range is disabled, the next line unchecks it again, which fires
                            // the handler a second time.
                            this.autoRangeToolStripMenuItem.Checked = Convert.ToBoolean(autoRange);
                            if (!this.enableAutoRangeFunctionality)
                                this.autoRangeToolStripMenuItem.Checked = false;
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region Header Painting

        private void splitContainer1_Panel1_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Fills rcRect with the header background, then draws a black frame 2 px smaller and a
        /// dark gray frame inset by 1 px. For a 100x25 area the frames are (0,0,98,23) and
        /// (1,1,96,21). The column header text is centered on both axes. The bitmap methods call
        /// this with their own Graphics and an off-screen rectangle.
        /// </summary>
        public void DrawHorizontalHeader(Graphics gc, PaintEventArgs e, Rectangle rcRect)
        {
            Brush brush = new SolidBrush(this.HeaderBackgroundColor);
            RectangleF rect = new RectangleF(rcRect.Left, rcRect.Top, rcRect.Width, rcRect.Height);
            gc.FillRectangle(brush, rect);
            gc.DrawRectangle(Pens.Black, rect.Left, rect.Top, rect.Width - 2f, rect.Height - 2f);
            gc.DrawRectangle(Pens.DarkGray, rect.Left + 1f, rect.Top + 1f, rect.Width - 4f, rect.Height - 4f);

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            RectangleF textRect = new RectangleF(rect.Left, rect.Top, rect.Width, rect.Height);
            gc.DrawString(this.columnHeader, this.HeaderFont, Brushes.Black, textRect, format);
            brush.Dispose();
        }

        /// <summary>
        /// Paints the column header strip above the grid over the panel's full client area.
        /// </summary>
        private void splitContainer2_Panel1_Paint(object sender, PaintEventArgs e)
        {
            Graphics gc = e.Graphics;
            DrawHorizontalHeader(gc, e, this.splitContainer2.Panel1.ClientRectangle);
        }

        /// <summary>
        /// Paints the empty top-left corner above the row header strip.
        /// </summary>
        private void splitContainer5_Panel1_Paint(object sender, PaintEventArgs e)
        {
            Graphics gc = e.Graphics;
            DrawCornerHeader(gc, e, this.splitContainer5.Panel1.ClientRectangle);
        }

        /// <summary>
        /// Same fill and double frame as the horizontal header, without text.
        /// </summary>
        public void DrawCornerHeader(Graphics gc, PaintEventArgs e, Rectangle rcRect)
        {
            Brush brush = new SolidBrush(this.HeaderBackgroundColor);
            RectangleF rect = new RectangleF(rcRect.Left, rcRect.Top, rcRect.Width, rcRect.Height);
            gc.FillRectangle(brush, rect);
            gc.DrawRectangle(Pens.Black, rect.Left, rect.Top, rect.Width - 2f, rect.Height - 2f);
            gc.DrawRectangle(Pens.DarkGray, rect.Left + 1f, rect.Top + 1f, rect.Width - 4f, rect.Height - 4f);
            brush.Dispose();
        }

        /// <summary>
        /// Same fill and frames as the horizontal header. The row header text runs vertically
        /// through StringFormatFlags.DirectionVertical, and the text rectangle is 3 px narrower,
        /// which moves the centered text slightly left of the frame's middle.
        /// </summary>
        public void DrawVerticalHeader(Graphics gc, PaintEventArgs e, Rectangle rcRect)
        {
            Brush brush = new SolidBrush(this.HeaderBackgroundColor);
            RectangleF rect = new RectangleF(rcRect.Left, rcRect.Top, rcRect.Width, rcRect.Height);
            gc.FillRectangle(brush, rect);
            gc.DrawRectangle(Pens.Black, rect.Left, rect.Top, rect.Width - 2f, rect.Height - 2f);
            gc.DrawRectangle(Pens.DarkGray, rect.Left + 1f, rect.Top + 1f, rect.Width - 4f, rect.Height - 4f);

            StringFormat format = new StringFormat(StringFormatFlags.DirectionVertical);
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            RectangleF textRect = new RectangleF(rect.Left, rect.Top, rect.Width - 3f, rect.Height);
            gc.DrawString(this.rowHeader, this.HeaderFont, Brushes.Black, textRect, format);
            brush.Dispose();
        }

        /// <summary>
        /// Paints the row header strip down the left side of the grid.
        /// </summary>
        private void splitContainer5_Panel2_Paint(object sender, PaintEventArgs e)
        {
            Graphics gc = e.Graphics;
            DrawVerticalHeader(gc, e, this.splitContainer5.Panel2.ClientRectangle);
        }

        #endregion

        // show or hide the mini map
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            // The minimap exists only for the single grid. When the button becomes checked, a
            // minimap is created if none is open, bound to the grid control, and registered as a
            // grid listener. Its first position is the control's top-right corner; later positions
            // are where it was last closed. Unchecking closes it, and PostMessage(Closed) then
            // clears the field.
            if (!this.IsSingleGrid)
                return;

            if (this.toolStripButton1.Checked)
            {
                if (this.minimap == null)
                {
                    this.minimap = new MiniMapForm();
                    this.minimap.AddListener(this);
                    this.minimap.MiniMapCtrl.GridCtrl = this.matrixGridLayout1.MatrixCtrl;
                    this.minimap.MiniMapCtrl.ViewRectangleColor = this.viewRectangleColor;
                    this.minimap.AdjustSize();
                    this.matrixGridLayout1.MatrixCtrl.AddListener(this.minimap.MiniMapCtrl);

                    if (!this.bMinimapInitialized)
                    {
                        this.bMinimapInitialized = true;
                        // For example, with ClientRectangle.Right at 1120 and a minimap 200 wide,
                        // the point (920, 0) is converted to screen coordinates.
                        this.ptMinimapPosition = this.PointToScreen(new Point(this.ClientRectangle.Right - this.minimap.Width, this.ClientRectangle.Top));
                    }
                    this.minimap.Location = this.ptMinimapPosition;
                }
                this.minimap.Show();
            }
            else if (this.minimap != null)
            {
                this.minimap.Close();
            }
        }

        // zoom in
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            // The grid decides the new zoom step, and cgc copies the result so the Zoom getter and
            // later grid rebuilds match it.
            matrixInterface.IncrementZoom();
            this.cgc.Zoom = matrixInterface.Zoom;
        }

        // zoom out
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            // The grid decides the new zoom step, and cgc copies the result so the Zoom getter and
            // later grid rebuilds match it.
            matrixInterface.DecrementZoom();
            this.cgc.Zoom = matrixInterface.Zoom;
        }

        /// <summary>
        /// True if any of the three floating windows, the minimap or either order form, is open and
        /// visible.
        /// </summary>
        public bool IsMapVisible()
        {
            bool visible = false;
            if (this.minimap != null && this.minimap.Visible)
                visible = true;
            if (this.rowForm != null && this.rowForm.Visible)
                visible = true;
            if (this.columnForm != null && this.columnForm.Visible)
                visible = true;
            return visible;
        }

        /// <summary>
        /// Closes each floating window that is open; their close handlers reset the fields and
        /// button checks.
        /// </summary>
        public void CloseMap()
        {
            if (this.minimap != null)
                this.minimap.Close();
            if (this.rowForm != null)
                this.rowForm.Close();
            if (this.columnForm != null)
                this.columnForm.Close();
        }

        /// <summary>
        /// Consulted only by GetBitmap(int); GetFullBitmap takes the choice as a parameter instead.
        /// </summary>
        public bool HideSelectionOnBitmap
        {
            get { return this.hideSelectionOnBitmap; }
            set { this.hideSelectionOnBitmap = value; }
        }

        /// <summary>
        /// Swaps the built-in legend for a caller's control. Passing null leaves the legend panel
        /// empty. The splitter distance is width − control width − 5, so with the 1 px splitter the
        /// panel ends up 4 px wider than the control. For example, a 1096 container and an 80 px
        /// control give a distance of 1011 and an 84 px panel.
        /// </summary>
        public void SetLegend(UserControl userCtrl)
        {
            this.splitContainer3.Panel2.Controls.Remove(this.matrixGridLegend1);
            this.matrixGridLegend1.Hide();
            if (userCtrl == null)
                return;

            this.splitContainer3.Panel2.Controls.Add(userCtrl);
            this.splitContainer3.SplitterDistance = this.splitContainer3.Width - userCtrl.Width - 5;
            userCtrl.Dock = DockStyle.Fill;
            userCtrl.Show();
        }

        #region Bitmaps

        /// <summary>
        /// Composes an image of what the grid shows on screen, scaled to the given width with its
        /// aspect ratio kept. Header sizes come from the corner panel, and legendWidth is the
        /// legend panel width plus a 4 px gap. For example, a 500x250 grid image at width 400 gives
        /// height 200. With 25 px headers and a 75 px legend panel, the bitmap is 504x225 and the
        /// grid lands at (25,25,400,200).
        /// </summary>
        public Bitmap GetBitmapOfScreen(int width)
        {
            Bitmap gridImage = matrixInterface.GetBitmapFromScreen();
            if (gridImage == null)
                return null;
            if (gridImage.Width <= 0)
                return null;

            float ratio = (float)gridImage.Height / (float)gridImage.Width;
            int height = (int)(width * ratio);

            int headerWidth = this.splitContainer5.Panel1.Width;
            int headerHeight = this.splitContainer5.Panel1.Height;
            // In grid-only mode the headers take no space, so the grid starts at the origin.
            if (this.gridViewOnly)
            {
                headerWidth = 0;
                headerHeight = 0;
            }

            int legendGap = 4;
            int legendWidth = this.splitContainer3.Panel2.Width + legendGap;

            Bitmap bmp = new Bitmap(width + headerWidth + legendWidth, height + headerHeight, PixelFormat.Format24bppRgb);
            Graphics gc = Graphics.FromImage(bmp);
            gc.FillRectangle(Brushes.LightGray, new Rectangle(0, 0, bmp.Width, bmp.Height));

            Rectangle srcRect = new Rectangle(0, 0, gridImage.Width, gridImage.Height);
            Rectangle destRect = new Rectangle(headerWidth, headerHeight, bmp.Width - headerWidth - legendWidth, bmp.Height - headerHeight);
            gc.DrawImage(gridImage, destRect, srcRect, GraphicsUnit.Pixel);
            gridImage.Dispose();

            // Each header is drawn into its own bitmap with the same routine used on screen, then
            // copied into place. Corner, column and row strips are sized from headerWidth,
            // headerHeight, width and height.
            if (!this.gridViewOnly)
            {
                // corner header
                destRect = new Rectangle(0, 0, headerWidth, headerHeight);
                srcRect = new Rectangle(0, 0, headerWidth, headerHeight);
                PaintEventArgs pe = new PaintEventArgs(gc, srcRect);
                Bitmap corner = new Bitmap(headerWidth, headerHeight, PixelFormat.Format24bppRgb);
                Graphics cornerGc = Graphics.FromImage(corner);
                DrawCornerHeader(cornerGc, pe, srcRect);
                gc.DrawImage(corner, destRect, srcRect, GraphicsUnit.Pixel);
                corner.Dispose();

                // column header
                destRect = new Rectangle(headerWidth, 0, width, headerHeight);
                srcRect = new Rectangle(0, 0, width, headerHeight);
                pe = new PaintEventArgs(gc, srcRect);
                Bitmap columnHeaderImage = new Bitmap(width, headerHeight, PixelFormat.Format24bppRgb);
                Graphics columnGc = Graphics.FromImage(columnHeaderImage);
                DrawHorizontalHeader(columnGc, pe, srcRect);
                gc.DrawImage(columnHeaderImage, destRect, srcRect, GraphicsUnit.Pixel);
                columnHeaderImage.Dispose();

                // row header
                destRect = new Rectangle(0, headerHeight, headerWidth, height);
                srcRect = new Rectangle(0, 0, headerWidth, height);
                pe = new PaintEventArgs(gc, srcRect);
                Bitmap rowHeaderImage = new Bitmap(headerWidth, height, PixelFormat.Format24bppRgb);
                Graphics rowGc = Graphics.FromImage(rowHeaderImage);
                DrawVerticalHeader(rowGc, pe, srcRect);
                gc.DrawImage(rowHeaderImage, destRect, srcRect, GraphicsUnit.Pixel);
                rowHeaderImage.Dispose();
            }

            // Skipped when the legend panel has no width. A legend taller than the image is
            // squeezed to the full height; otherwise it is centered vertically. For example, an
            // image 225 high with a 150 px legend gives top = 37.
            if (legendWidth > legendGap)
            {
                Bitmap legend = this.matrixGridLegend1.GetBitmap(new Size(legendWidth - legendGap, height + headerHeight));
                if (legend.Height > height + headerHeight)
                {
                    destRect = new Rectangle(width + headerWidth + legendGap, 0, legendWidth - legendGap, height + headerHeight);
                }
                else
                {
                    int top = (height + headerHeight - legend.Height) / 2;
                    destRect = new Rectangle(width + headerWidth + legendGap, top, legendWidth - legendGap, legend.Height);
                }
                srcRect = new Rectangle(0, 0, legend.Width, legend.Height);
                gc.DrawImage(legend, destRect, srcRect, GraphicsUnit.Pixel);
                legend.Dispose();
            }

            return bmp;
        }

        /// <summary>
        /// Renders the whole grid at zoom scale 1 instead of the screen view, and honours
        /// HideSelectionOnBitmap. It then composes headers and legend exactly as GetBitmapOfScreen
        /// does and restores the previous zoom scale before returning.
        /// </summary>
        public Bitmap GetBitmap(int width)
        {
            int zoom = matrixInterface.Zoom;
            matrixInterface.SetZoomScale(1);

            Bitmap gridImage = matrixInterface.GetBitmap(this.hideSelectionOnBitmap);
            if (gridImage == null)
                return null;
            if (gridImage.Width <= 0)
                return null;

            float ratio = (float)gridImage.Height / (float)gridImage.Width;
            int height = (int)(width * ratio);

            int headerWidth = this.splitContainer5.Panel1.Width;
            int headerHeight = this.splitContainer5.Panel1.Height;
            if (this.gridViewOnly)
            {
                headerWidth = 0;
                headerHeight = 0;
            }

            int legendGap = 4;
            int legendWidth = this.splitContainer3.Panel2.Width + legendGap;

            Bitmap bmp = new Bitmap(width + headerWidth + legendWidth, height + headerHeight, PixelFormat.Format24bppRgb);
            Graphics gc = Graphics.FromImage(bmp);
            gc.FillRectangle(Brushes.LightGray, new Rectangle(0, 0, bmp.Width, bmp.Height));

            Rectangle srcRect = new Rectangle(0, 0, gridImage.Width, gridImage.Height);
            Rectangle destRect = new Rectangle(headerWidth, headerHeight, bmp.Width - headerWidth - legendWidth, bmp.Height - headerHeight);
            gc.DrawImage(gridImage, destRect, srcRect, GraphicsUnit.Pixel);
            gridImage.Dispose();

            if (!this.gridViewOnly)
            {
                // corner header
                destRect = new Rectangle(0, 0, headerWidth, headerHeight);
                srcRect = new Rectangle(0, 0, headerWidth, headerHeight);
                PaintEventArgs pe = new PaintEventArgs(gc, srcRect);
                Bitmap corner = new Bitmap(headerWidth, headerHeight, PixelFormat.Format24bppRgb);
                Graphics cornerGc = Graphics.FromImage(corner);
                DrawCornerHeader(cornerGc, pe, srcRect);
                gc.DrawImage(corner, destRect, srcRect, GraphicsUnit.Pixel);
                corner.Dispose();

                // column header
                destRect = new Rectangle(headerWidth, 0, width, headerHeight);
                srcRect = new Rectangle(0, 0, width, headerHeight);
                pe = new PaintEventArgs(gc, srcRect);
                Bitmap columnHeaderImage = new Bitmap(width, headerHeight, PixelFormat.Format24bppRgb);
                Graphics columnGc = Graphics.FromImage(columnHeaderImage);
                DrawHorizontalHeader(columnGc, pe, srcRect);
                gc.DrawImage(columnHeaderImage, destRect, srcRect, GraphicsUnit.Pixel);
                columnHeaderImage.Dispose();

                // row header
                destRect = new Rectangle(0, headerHeight, headerWidth, height);
                srcRect = new Rectangle(0, 0, headerWidth, height);
                pe = new PaintEventArgs(gc, srcRect);
                Bitmap rowHeaderImage = new Bitmap(headerWidth, height, PixelFormat.Format24bppRgb);
                Graphics rowGc = Graphics.FromImage(rowHeaderImage);
                DrawVerticalHeader(rowGc, pe, srcRect);
                gc.DrawImage(rowHeaderImage, destRect, srcRect, GraphicsUnit.Pixel);
                rowHeaderImage.Dispose();
            }

            if (legendWidth > legendGap)
            {
                Bitmap legend = this.matrixGridLegend1.GetBitmap(new Size(legendWidth - legendGap, height + headerHeight));
                if (legend.Height > height + headerHeight)
                {
                    destRect = new Rectangle(width + headerWidth + legendGap, 0, legendWidth - legendGap, height + headerHeight);
                }
                else
                {
                    int top = (height + headerHeight - legend.Height) / 2;
                    destRect = new Rectangle(width + headerWidth + legendGap, top, legendWidth - legendGap, legend.Height);
                }
                srcRect = new Rectangle(0, 0, legend.Width, legend.Height);
                gc.DrawImage(legend, destRect, srcRect, GraphicsUnit.Pixel);
                legend.Dispose();
            }

            matrixInterface.SetZoomScale(zoom);
            return bmp;
        }

        /// <summary>
        /// Uses the control's current client width as the target width.
        /// </summary>
        public Bitmap GetBitmap()
        {
            return GetBitmap(this.ClientRectangle.Width);
        }

        /// <summary>
        /// Composes the grid at its native rendered size with no scaling, so the column and row
        /// header strips are stretched to the grid image's width and height. SaveImageToDisk uses
        /// this with the selection hidden.
        /// </summary>
        public Bitmap GetFullBitmap(bool hideSelection)
        {
            Bitmap gridImage = matrixInterface.GetBitmap(hideSelection);
            if (gridImage == null)
                return null;
            if (gridImage.Width <= 0)
                return null;

            int headerWidth = this.splitContainer5.Panel1.Width;
            int headerHeight = this.splitContainer5.Panel1.Height;
            if (this.gridViewOnly)
            {
                headerWidth = 0;
                headerHeight = 0;
            }

            int legendGap = 4;
            int legendWidth = this.splitContainer3.Panel2.Width + legendGap;

            int width = gridImage.Width;
            int height = gridImage.Height;

            Bitmap bmp = new Bitmap(width + headerWidth + legendWidth, height + headerHeight, PixelFormat.Format24bppRgb);
            Graphics gc = Graphics.FromImage(bmp);
            gc.FillRectangle(Brushes.LightGray, new Rectangle(0, 0, bmp.Width, bmp.Height));

            Rectangle srcRect = new Rectangle(0, 0, gridImage.Width, gridImage.Height);
            Rectangle destRect = new Rectangle(headerWidth, headerHeight, bmp.Width - headerWidth - legendWidth, bmp.Height - headerHeight);
            gc.DrawImage(gridImage, destRect, srcRect, GraphicsUnit.Pixel);
            gridImage.Dispose();

            if (!this.gridViewOnly)
            {
                // corner header
                destRect = new Rectangle(0, 0, headerWidth, headerHeight);
                srcRect = new Rectangle(0, 0, headerWidth, headerHeight);
                PaintEventArgs pe = new PaintEventArgs(gc, srcRect);
                Bitmap corner = new Bitmap(headerWidth, headerHeight, PixelFormat.Format24bppRgb);
                Graphics cornerGc = Graphics.FromImage(corner);
                DrawCornerHeader(cornerGc, pe, srcRect);
                gc.DrawImage(corner, destRect, srcRect, GraphicsUnit.Pixel);
                corner.Dispose();

                // column header
                destRect = new Rectangle(headerWidth, 0, width, headerHeight);
                srcRect = new Rectangle(0, 0, width, headerHeight);
                pe = new PaintEventArgs(gc, srcRect);
                Bitmap columnHeaderImage = new Bitmap(width, headerHeight, PixelFormat.Format24bppRgb);
                Graphics columnGc = Graphics.FromImage(columnHeaderImage);
                DrawHorizontalHeader(columnGc, pe, srcRect);
                gc.DrawImage(columnHeaderImage, destRect, srcRect, GraphicsUnit.Pixel);
                columnHeaderImage.Dispose();

                // row header
                destRect = new Rectangle(0, headerHeight, headerWidth, height);
                srcRect = new Rectangle(0, 0, headerWidth, height);
                pe = new PaintEventArgs(gc, srcRect);
                Bitmap rowHeaderImage = new Bitmap(headerWidth, height, PixelFormat.Format24bppRgb);
                Graphics rowGc = Graphics.FromImage(rowHeaderImage);
                DrawVerticalHeader(rowGc, pe, srcRect);
                gc.DrawImage(rowHeaderImage, destRect, srcRect, GraphicsUnit.Pixel);
                rowHeaderImage.Dispose();
            }

            if (legendWidth > legendGap)
            {
                Bitmap legend = this.matrixGridLegend1.GetBitmap(new Size(legendWidth - legendGap, height + headerHeight));
                if (legend.Height > height + headerHeight)
                {
                    destRect = new Rectangle(width + headerWidth + legendGap, 0, legendWidth - legendGap, height + headerHeight);
                }
                else
                {
                    int top = (height + headerHeight - legend.Height) / 2;
                    destRect = new Rectangle(width + headerWidth + legendGap, top, legendWidth - legendGap, legend.Height);
                }
                srcRect = new Rectangle(0, 0, legend.Width, legend.Height);
                gc.DrawImage(legend, destRect, srcRect, GraphicsUnit.Pixel);
                legend.Dispose();
            }

            return bmp;
        }

        #endregion

        #region Cells and Selection

        /// <summary>
        /// Forwards to the active grid and returns its result unchanged.
        /// </summary>
        public int SelectCellsByTag(object Tag, MatrixCell.TagNumber tagnumber)
        {
            return matrixInterface.SelectCellsByTag(Tag, tagnumber);
        }

        /// <summary>
        /// Forwards to the active grid; the string is handed on unchanged for header sizing.
        /// </summary>
        public void SetHeaderMinSize(string str)
        {
            matrixInterface.SetHeaderMinSize(str);
        }

        /// <summary>
        /// Forwards to the active grid; the string is handed on unchanged for sizing cell text.
        /// </summary>
        public void SetCellTextFitString(string str)
        {
            matrixInterface.SetCellTextFitString(str);
        }

        /// <summary>
        /// Cached in cgc so the choice carries over when the grid is rebuilt.
        /// </summary>
        public bool ShowHeaderLabels
        {
            get { return this.cgc.ShowHeaderLabels; }
            set
            {
                this.cgc.ShowHeaderLabels = value;
                this.matrixInterface.ShowHeaderLabels = value;
            }
        }

        /// <summary>
        /// A null list is ignored; otherwise the list is passed to the grid unchanged.
        /// </summary>
        public void SelectCells(ArrayList cells)
        {
            if (cells == null)
                return;
            matrixInterface.SelectCells(cells);
        }

        public void SelectCell(MatrixCell cell)
        {
            matrixInterface.SelectCell(cell);
        }

        public void SetGridLineColor(Color clr)
        {
            this.cgc.GridLineColor = clr;
            matrixInterface.GridLineColor = clr;
        }

        /// <summary>
        /// Writes only the live grid; cgc keeps its earlier SelectBorderColor2, which is what a
        /// rebuilt grid receives.
        /// </summary>
        public void SetSelectedBorder2Color(Color clr)
        {
            matrixInterface.SelectBorderColor2 = clr;
        }

        /// <summary>
        /// Written to both cgc and the grid. ShowPreferences and LoadRegistryData are the other
        /// writers of this color.
        /// </summary>
        public void SetSelectedBorderColor(Color clr)
        {
            this.cgc.SelectBorderColor = clr;
            matrixInterface.SelectBorderColor = clr;
        }

        /// <summary>
        /// A null brush is ignored, leaving the grid's current background brush.
        /// </summary>
        public void SetBackgroundBrush(Brush brush)
        {
            if (brush == null)
                return;
            matrixInterface.BackgroundBrush = brush;
        }

        /// <summary>
        /// The public order is (row, column), while GetCell takes (column, row). Missing cells are
        /// ignored.
        /// </summary>
        public void CenterViewOnCell(int row, int column)
        {
            MatrixCellUI cellUI = matrixInterface.GetCell(column, row);
            if (cellUI == null)
                return;
            matrixInterface.CenterViewOnCell(cellUI);
        }

        /// <summary>
        /// Looks up the on-screen cell for a data cell; if the grid has no UI cell for it, nothing
        /// happens.
        /// </summary>
        public void CenterViewOnCell(MatrixCell cell)
        {
            MatrixCellUI cellUI = matrixInterface.GetCellUI(cell);
            if (cellUI == null)
                return;
            matrixInterface.CenterViewOnCell(cellUI);
        }

        /// <summary>
        /// The public order is (row, column), while GetCell takes (column, row). Missing cells are
        /// ignored.
        /// </summary>
        public void EnsureCellVisible(int row, int column)
        {
            MatrixCellUI cellUI = matrixInterface.GetCell(column, row);
            if (cellUI == null)
                return;
            matrixInterface.EnsureCellVisible(cellUI);
        }

        /// <summary>
        /// Looks up the on-screen cell for a data cell and scrolls just enough to show it; unknown
        /// cells are ignored.
        /// </summary>
        public void EnsureCellVisible(MatrixCell cell)
        {
            MatrixCellUI cellUI = matrixInterface.GetCellUI(cell);
            if (cellUI == null)
                return;
            matrixInterface.EnsureCellVisible(cellUI);
        }

        /// <summary>
        /// Copies the data cell's Shape onto its UI cell and asks the grid to recolor that one
        /// cell; unknown cells are ignored.
        /// </summary>
        public void UpdateUICellDisplayProperty(MatrixCell cell)
        {
            MatrixCellUI cellUI = matrixInterface.GetCellUI(cell);
            if (cellUI == null)
                return;
            cellUI.Shape = cell.Shape;
            matrixInterface.UpdateCellColor(cellUI);
        }

        /// <summary>
        /// Forwards to the active grid.
        /// </summary>
        public void ClearSelection()
        {
            matrixInterface.ClearSelection();
        }

        /// <summary>
        /// Returns the underlying MatrixCell objects, not the UI cells, in a new list built at call
        /// time. OfType drops entries of other types, and the Where drops nulls.
        /// </summary>
        public ArrayList GetSelection()
        {
            return new ArrayList(matrixInterface.Selection.OfType<MatrixCellUI>()
                                                         .Where(x => x != null)
                                                         .Select(x => x.Cell)
                                                         .ToArray());
        }

        /// <summary>
        /// Lazy sequence that reads the grid's selection each time it is enumerated, so it reflects
        /// the selection at enumeration time, not at call time.
        /// </summary>
        public IEnumerable<MatrixCell> GetMatrixCellSelection()
        {
            return matrixInterface.Selection.OfType<MatrixCellUI>()
                                            .Where(x => x != null)
                                            .Select(x => x.Cell);
        }

        /// <summary>
        /// Snapshot of the selected MatrixCellUI entries, with other types and nulls removed.
        /// </summary>
        public ArrayList GetCellUISelection()
        {
            return new ArrayList(matrixInterface.Selection.OfType<MatrixCellUI>()
                                                         .Where(x => x != null)
                                                         .ToArray());
        }

        /// <summary>
        /// Lazy counterpart of GetCellUISelection; it is evaluated when enumerated.
        /// </summary>
        public IEnumerable<MatrixCellUI> GetMatrixCellUISelection()
        {
            return matrixInterface.Selection.OfType<MatrixCellUI>()
                                            .Where(x => x != null);
        }

        /// <summary>
        /// Any exception from the grid, for example from an out-of-range index, is swallowed and
        /// reported as null.
        /// </summary>
        public MatrixCell GetCell(int col, int row)
        {
            try
            {
                MatrixCellUI cellUI = matrixInterface.GetCell(col, row);
                if (cellUI == null)
                    return null;
                return cellUI.Cell;
            }
            catch { }
            return null;
        }

        #endregion

        #region Color Lookup

        /// <summary>
        /// Forwards the key/lookup pair to the active grid.
        /// </summary>
        public void SetColorLookup(int key, ColorLookup value)
        {
            matrixInterface.SetColorLookup(key, value);
        }

        public void ClearColorLookup()
        {
            // Forwards to the grid's ClearColorCodes.
            matrixInterface.ClearColorCodes();
        }

        public ColorLookup GetColorLookup(int key)
        {
            return matrixInterface.GetColorLookup(key);
        }

        public bool IsColorLookupDiscrete()
        {
            return matrixInterface.IsColorLookupDiscrete();
        }

        /// <summary>
        /// Single path by which a generator reaches the grid. A cached edited table for the same
        /// data and table name replaces the argument. The chosen table is then clamped into the
        /// grid's valid range, changing the generator object itself; for example, with a valid
        /// range 0..100, a minimum of −5 becomes 0 and a maximum of 150 becomes 100. An inverted
        /// range is reset to the full valid range.
        /// </summary>
        private void SetColorLookupTable(ColorLookupTableGenerator generator)
        {
            if (generator == null)
                return;

            string tableName = string.Format("{0}::{1}", this.visibleData, generator.TableName);
            if (this.colorLookupHashTable.ContainsKey(tableName))
                this.sourceColorTable = (ColorLookupTableGenerator)this.colorLookupHashTable[tableName];
            else
                this.sourceColorTable = generator;

            if (this.sourceColorTable.MinValue < matrixInterface.ValidDataRangeMin || this.sourceColorTable.MinValue > matrixInterface.ValidDataRangeMax)
                this.sourceColorTable.MinValue = matrixInterface.ValidDataRangeMin;

            if (this.sourceColorTable.MaxValue < matrixInterface.ValidDataRangeMin || this.sourceColorTable.MaxValue > matrixInterface.ValidDataRangeMax)
                this.sourceColorTable.MaxValue = matrixInterface.ValidDataRangeMax;

            if (this.sourceColorTable.MaxValue < this.sourceColorTable.MinValue)
            {
                this.sourceColorTable.MinValue = matrixInterface.ValidDataRangeMin;
                this.sourceColorTable.MaxValue = matrixInterface.ValidDataRangeMax;
            }

            // With auto range on, a table is built only when none exists. Repeated calls keep the
            // current auto table until the Auto Range check changes, which clears it.
            if (this.autoRangeToolStripMenuItem.Checked)
            {
                if (this.autoColorTable == null)
                {
                    CreateAutoColorRangeTable(this.sourceColorTable);
                    if (this.autoColorTable != null)
                        matrixInterface.SetColorTableFromGenerator(this.autoColorTable);
                }
            }
            else
            {
                matrixInterface.SetColorTableFromGenerator(this.sourceColorTable);
            }
        }

        /// <summary>
        /// Always reports true; a null generator is silently ignored by SetColorLookupTable.
        /// </summary>
        public bool LoadColorTableFromGenerator(ColorLookupTableGenerator generator)
        {
            SetColorLookupTable(generator);
            return true;
        }

        /// <summary>
        /// Returns the grid's current generator, which may be the auto-ranged copy rather than
        /// sourceColorTable.
        /// </summary>
        public ColorLookupTableGenerator GetColorLookupTableGenerator()
        {
            return matrixInterface.TableGenerator;
        }

        /// <summary>
        /// Returns false if the dialog is cancelled or the file cannot be read into a generator.
        /// </summary>
        public bool LoadColorTableFromGeneratorWithDialog()
        {
            if (this.openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                ColorLookupTableGenerator generator = ColorLookupTableGenerator.ReadFromFile(this.openFileDialog1.FileName);
                if (generator != null)
                {
                    SetColorLookupTable(generator);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the grid's current generator straight to the given path; no dialog is shown on
        /// this overload.
        /// </summary>
        public bool SaveColorTableGeneratorWithDialog(string FileName)
        {
            return matrixInterface.SaveColorTableGenerator(FileName);
        }

        /// <summary>
        /// Returns false if the user cancels; otherwise it returns the grid's save result.
        /// </summary>
        public bool SaveColorTableGeneratorWithDialog()
        {
            if (this.saveFileDialog1.ShowDialog(this) != DialogResult.OK)
                return false;
            return matrixInterface.SaveColorTableGenerator(this.saveFileDialog1.FileName);
        }

        public void ResetColorTable()
        {
            matrixInterface.ResetColorTable();
        }

        /// <summary>
        /// Loads the first XML color map in the folder whose direction fits the data. A valid range
        /// straddling zero, such as −1..1, wants Bi_Directional; 0..1 wants Uni_Directional. An
        /// empty path, no match, or any exception while listing or reading returns false.
        /// </summary>
        public bool LoadDefaultColorMapFromDirectory(string strPath)
        {
            if (strPath.Length == 0)
                return false;

            ColorLookupTableGenerator.Direction direction = ColorLookupTableGenerator.Direction.Uni_Directional;
            if (matrixInterface.ValidDataRangeMin < 0f && matrixInterface.ValidDataRangeMax > 0f)
                direction = ColorLookupTableGenerator.Direction.Bi_Directional;

            try
            {
                foreach (string file in Directory.GetFiles(strPath, "*.xml"))
                {
                    ColorLookupTableGenerator generator = ColorLookupTableGenerator.ReadFromFile(file);
                    if (generator != null && generator.DataDirection == direction)
                        return LoadColorTableFromGenerator(generator);
                }
            }
            catch { }
            return false;
        }

        #endregion

        #region Labels and Matrix

        /// <summary>
        /// Replaces the grid's label table with an empty one; unlabelled columns then show the
        /// grid's default.
        /// </summary>
        public void ResetColumnLabels()
        {
            matrixInterface.ColumnNames = new Hashtable();
        }

        /// <summary>
        /// Labels are stored in the grid's table under the integer column index.
        /// </summary>
        public void SetColumnLabel(int col, string label)
        {
            matrixInterface.ColumnNames[col] = label;
        }

        public void ResetRowLabels()
        {
            matrixInterface.RowNames = new Hashtable();
        }

        /// <summary>
        /// Labels are stored in the grid's table under the integer row index.
        /// </summary>
        public void SetRowLabel(int row, string label)
        {
            matrixInterface.RowNames[row] = label;
        }

        public Size MatrixGridSize
        {
            get { return matrixInterface.MatrixSize; }
        }

        public Size MatrixGridDrawSize
        {
            get { return matrixInterface.DrawMatrixSize; }
        }

        /// <summary>
        /// After sizing the grid, a non-empty matrix shows the legend unless the view is grid-only,
        /// and the legend button is checked to match. A size with a zero dimension leaves the
        /// legend untouched. Any exception from the grid returns false.
        /// </summary>
        public bool InitMatrixArray(int columns, int rows)
        {
            try
            {
                matrixInterface.InitMatrixArray(columns, rows);
                if (columns > 0 && rows > 0)
                {
                    if (this.gridViewOnly)
                    {
                        this.toolStripButton5.Checked = false;
                        this.splitContainer3.Panel2Collapsed = true;
                    }
                    else
                    {
                        this.toolStripButton5.Checked = true;
                        this.splitContainer3.Panel2Collapsed = false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With auto range on, the auto table is rebuilt from sourceColorTable because cell values
        /// may have changed. CreateAutoColorRangeTable leaves it null when nothing could be built,
        /// so only a freshly built table is applied. Then headers are laid out and the cells
        /// redrawn, and the three header panels are repainted to pick up new header text.
        /// </summary>
        public void RefreshGrid()
        {
            if (this.autoRangeToolStripMenuItem.Checked)
            {
                CreateAutoColorRangeTable(this.sourceColorTable);
                if (this.autoColorTable != null)
                    matrixInterface.SetColorTableFromGenerator(this.autoColorTable);
            }

            matrixInterface.LayoutHeaders();
            matrixInterface.InvalidateAllCells();
            matrixInterface.RefreshGrid();
            this.splitContainer5.Panel1.Refresh();
            this.splitContainer5.Panel2.Refresh();
            this.splitContainer2.Panel1.Refresh();
        }

        /// <summary>
        /// Returns false when the grid throws, for example on an index outside the matrix.
        /// </summary>
        public bool SetCell(int col, int row, MatrixCell cell)
        {
            try
            {
                matrixInterface.SetCell(col, row, cell);
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Events

        // CellSelected

        /// <summary>
        /// Delegate for subscribing to a cell selected event
        /// </summary>
        /// <param name="sender">MatrixGridCtrl object</param>
        /// <param name="e">event arguments</param>
        public delegate void CellSelectedEventHandler(object sender, CellSelectedEventArgs e);

        /// <summary>
        /// Event generated when a cell is selected
        /// </summary>
        public event CellSelectedEventHandler CellSelected;

        /// <summary>
        /// arguments for the cell selected event
        /// </summary>
        public class CellSelectedEventArgs : EventArgs
        {
            /// <summary>
            /// Hit cell is the new cell that has been selected
            /// </summary>
            public MatrixCell HitCell = null;

            /// <summary>
            /// column index of the hit cell that has been selected
            /// </summary>
            public int column = -1;

            /// <summary>
            /// row index of the hit cell that has been selected
            /// </summary>
            public int row = -1;
        }

        // Selection of cell cleared

        /// <summary>
        /// Delegate for subscribing to a cell deselect event
        /// </summary>
        /// <param name="sender">MatrixGridCtrl object</param>
        /// <param name="e">event arguments</param>
        public delegate void CellDeselectedEventHandler(object sender, CellSelectedEventArgs e);

        /// <summary>
        /// Event generated when a selection of a cell is cleared
        /// </summary>
        public event CellSelectedEventHandler CellDeselected;

        // CellSelectionChanged

        /// <summary>
        /// Delegate for subscribing to a cell selection changed event.
        /// </summary>
        /// <param name="sender">MatrixGridCtrl object</param>
        /// <param name="e">event arguments</param>
        public delegate void CellSelectionChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Event generated when the cell selection changes
        /// </summary>
        public event CellSelectionChangedEventHandler CellSelectionChanged;

        // invokers of the event raising functions for the CellSelected and CellDeselected events

        /// <summary>
        /// Method to invoke if a cell is selected and the CellSelected event needs to be raised
        /// </summary>
        /// <param name="well">matrix grid cell ui</param>
        public virtual void OnCellSelected(MatrixCellUI well)
        {
            // Ignores a null UI cell or one with no data cell behind it, so subscribers always
            // receive a HitCell.
            if (well == null)
                return;

            if (well.Cell == null)
                return;

            CellSelectedEventArgs e = new CellSelectedEventArgs();
            e.HitCell = well.Cell;
            e.column = well.Column;
            e.row = well.Row;

            if (this.CellSelected != null)
            {
                this.CellSelected(this, e);
            }
        }

        /// <summary>
        /// Reached from both views: from PostMessage for the single grid and from
        /// matrixMultiGrid1_CellSelectionChanged for the multi grid.
        /// </summary>
        public virtual void OnCellSelectionChanged()
        {
            EventArgs e = new EventArgs();

            if (this.CellSelectionChanged != null)
            {
                this.CellSelectionChanged(this, e);
            }
        }

        /// <summary>
        /// Method to invoke if a selection of a cell is cleared. The CellDeselected event is raised.
        /// </summary>
        /// <param name="well">matrix grid cell ui</param>
        public virtual void OnCellDeselected(MatrixCellUI well)
        {
            // Ignores a null UI cell or one with no data cell behind it, as OnCellSelected does.
            if (well == null)
                return;

            if (well.Cell == null)
                return;


            CellSelectedEventArgs e = new CellSelectedEventArgs();
            e.HitCell = well.Cell;
            e.column = well.Column;
            e.row = well.Row;

            if (this.CellDeselected != null)
            {
                this.CellDeselected(this, e);
            }
        }


        public delegate void ColorLookupTableChangedEventHandler(object sender, ColorLookupTableChangedEvents e);

        /// <summary>
        /// Raised only after the color editor closes with OK, carrying the table now in use.
        /// </summary>
        public event ColorLookupTableChangedEventHandler ColorLookupTableChanged;

        public class ColorLookupTableChangedEvents : EventArgs
        {
            public ColorLookupTableGenerator generator = null;
        }

        private void OnColorLookupTableChanged(ColorLookupTableGenerator generator)
        {
            ColorLookupTableChangedEvents events = new ColorLookupTableChangedEvents();
            events.generator = generator;

            if (this.ColorLookupTableChanged != null)
            {
                this.ColorLookupTableChanged(this, events);
            }
        }

        // ComboBox selection events

        /// <summary>
        /// Delegate for subscribing to a combobox 1 selection changed event.
        /// </summary>
        /// <param name="sender">MatrixGridCtrl object</param>
        /// <param name="e">event arguments</param>
        public delegate void ComboBox1SelectionChangedEventHandler(object sender, ComboBoxSelectionChangedEventHandler e);

        /// <summary>
        /// Event generated when the selection of combobox 1 changes
        /// </summary>
        public event ComboBox1SelectionChangedEventHandler ComboBox1SelectionChanged;

        /// <summary>
        /// Event generated when the selection of combobox 2 changes
        /// </summary>
        public event ComboBox1SelectionChangedEventHandler ComboBox2SelectionChanged;


        /// <summary>
        /// Event generated when the selection of combobox 3 changes
        /// </summary>
        public event ComboBox1SelectionChangedEventHandler ComboBox3SelectionChanged;

        /// <summary>
        /// Event generated when the selection of combobox 4 changes
        /// </summary>
        public event ComboBox1SelectionChangedEventHandler ComboBox4SelectionChanged;

        /// <summary>
        /// Arguments for the combobox selection changed event
        /// </summary>
        public class ComboBoxSelectionChangedEventHandler : EventArgs
        {
            /// <summary>
            /// Set from SelectedIndex, so it is −1 when no item is selected.
            /// </summary>
            public int Index = 0;
            /// <summary>
            /// Selected item in combobox
            /// </summary>
            public object Object = null;

            /// <summary>
            /// Text of selected item in combobox
            /// </summary>
            public string Text = "";
        }

        /// <summary>
        /// Text stays empty and Object stays null when no item is selected; otherwise Text is the
        /// item's ToString().
        /// </summary>
        private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBoxSelectionChangedEventHandler ev = new ComboBoxSelectionChangedEventHandler();
            ev.Index = this.ComboBox1.SelectedIndex;
            if (this.ComboBox1.SelectedItem != null)
                ev.Text = this.ComboBox1.SelectedItem.ToString();
            ev.Object = ComboBox1.SelectedItem;
            if (this.ComboBox1SelectionChanged != null)
            {
                this.ComboBox1SelectionChanged(this, ev);
            }
        }

        /// <summary>
        /// Same packing as for combo box 2, raised on ComboBox2SelectionChanged.
        /// </summary>
        private void ComboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBoxSelectionChangedEventHandler ev = new ComboBoxSelectionChangedEventHandler();
            ev.Index = this.ComboBox2.SelectedIndex;
            if (this.ComboBox2.SelectedItem != null)
                ev.Text = this.ComboBox2.SelectedItem.ToString();
            ev.Object = ComboBox2.SelectedItem;
            if (this.ComboBox2SelectionChanged != null)
            {
                this.ComboBox2SelectionChanged(this, ev);
            }
        }

        /// <summary>
        /// Same packing as for combo box 3, raised on ComboBox3SelectionChanged.
        /// </summary>
        private void ComboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBoxSelectionChangedEventHandler ev = new ComboBoxSelectionChangedEventHandler();
            ev.Index = this.ComboBox3.SelectedIndex;
            if (this.ComboBox3.SelectedItem != null)
                ev.Text = this.ComboBox3.SelectedItem.ToString();
            ev.Object = ComboBox3.SelectedItem;
            if (this.ComboBox3SelectionChanged != null)
            {
                this.ComboBox3SelectionChanged(this, ev);
            }
        }

        /// <summary>
        /// Same packing as for combo box 4, raised on ComboBox4SelectionChanged.
        /// </summary>
        private void ComboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBoxSelectionChangedEventHandler ev = new ComboBoxSelectionChangedEventHandler();
            ev.Index = this.ComboBox4.SelectedIndex;
            if (this.ComboBox4.SelectedItem != null)
                ev.Text = this.ComboBox4.SelectedItem.ToString();
            ev.Object = ComboBox4.SelectedItem;
            if (this.ComboBox4SelectionChanged != null)
            {
                this.ComboBox4SelectionChanged(this, ev);
            }
        }


        /// <summary>
        /// Wired to the toolbar combo; it forwards to the raiser above.
        /// </summary>
        private void toolStripComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ComboBox1_SelectedIndexChanged(sender, e);
        }

        private void toolStripComboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ComboBox2_SelectedIndexChanged(sender, e);
        }

        private void toolStripComboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ComboBox3_SelectedIndexChanged(sender, e);
        }

        private void toolStripComboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ComboBox4_SelectedIndexChanged(sender, e);
        }

        #endregion

        /// <summary>
        /// The message received from the internal MatrixGridCtrl will be processed by this function.
        ///
        /// If the processing function is a user interface thread (e.g. form or user control), the arrival of
        /// the message can be considered asynchronous as the message is usually processed when the UI thread
        /// is idle.
        ///
        /// To receive messages, this object must be registered by the MatrixGridCtrl object.
        /// </summary>
        /// <param name="msg">message type received</param>
        /// <param name="obj">object associated with the message</param>
        public void PostMessage(MatrixGridCtrl.GridMessage msg, object obj)
        {
            // Select and deselect messages need a MatrixCellUI as obj; a null obj is ignored. A
            // selection-change message is raised whatever obj holds.
            if (msg == MatrixGridCtrl.GridMessage.CellSelected && obj != null)
            {
                OnCellSelected((MatrixCellUI)obj);
            }

            if (msg == MatrixGridCtrl.GridMessage.CellDeselected && obj != null)
            {
                OnCellDeselected((MatrixCellUI)obj);
            }


            if (msg == MatrixGridCtrl.GridMessage.SelectionChanged)
            {
                this.OnCellSelectionChanged();
            }
        }


        #region IMiniMapFormListener Members

        /// <summary>
        /// Message receiving method for messages coming from the MiniMapForm.
        /// </summary>
        /// <param name="msg">message type received</param>
        /// <param name="obj">object associated with the message</param>
        public void PostMessage(MiniMapForm.MiniMapFormMessage msg, object obj)
        {
            // When the minimap closes, the Map button is unchecked, the window's location is kept
            // for the next opening, and the reference is dropped so the next click creates a new
            // minimap.
            if (msg == MiniMapForm.MiniMapFormMessage.Closed)
            {
                this.toolStripButton1.Checked = false;
                ptMinimapPosition = this.minimap.Location;
                this.minimap = null;
            }
        }

        #endregion

        #region Events and Private Functions to handle events
        /// <summary>
        /// Unchecking Auto Range first fires its handler, which clears the auto table and reapplies
        /// the source table. The dialog is seeded with the valid range, the cell values, the scheme
        /// folders and a copy of the current source table. The SerializableColor wrappers are
        /// converted to plain Colors for editing.
        /// </summary>
        private void ShowColorLookupEditor()
        {
            this.autoRangeToolStripMenuItem.Checked = false;
            ColorLookupGenerator generator = new ColorLookupGenerator();
            generator.MinValidValue = this.matrixInterface.ValidDataRangeMin;
            generator.MaxValidValue = this.matrixInterface.ValidDataRangeMax;

            ColorLookupTableGenerator source = this.sourceColorTable;

            generator.Values = this.matrixInterface.GetValueArray();
            generator.SysPath = this.SysColorSchemePaths;
            generator.UserPath = this.UserColorSchemePaths;
            generator.DirectionString_BiDirectional = this.directionStringBi;
            generator.DirectionString_UniDirectional = this.directionStringUni;

            if (source != null)
            {
                generator.TableName = source.TableName;
                generator.MaxValue = source.MaxValue;
                generator.MinValue = source.MinValue;
                generator.ColorInvalid = source.InvalidColor;
                generator.NumberOfColors = source.NumberOfColors;
                generator.InterpolationMode = source.Interpolation;
                generator.Direction = source.DataDirection;
                generator.ColorArray = new ArrayList();
                for (int i = 0; i < source.ColorArray.Count; ++i)
                {
                    ColorLookupTableGenerator.SerializableColor sc = (ColorLookupTableGenerator.SerializableColor)source.ColorArray[i];
                    generator.ColorArray.Add(sc.color);
                }
            }

            DialogResult result = generator.ShowDialog(this);
            // On OK the existing source generator is edited in place, or a new one is made when
            // none exists. Colors are wrapped back into SerializableColor, the table is applied to
            // the grid, and it is cached under visibleData::TableName before
            // ColorLookupTableChanged is raised. Cancel changes no table, but Auto Range stays
            // off.
            if (result == DialogResult.OK)
            {
                ColorLookupTableGenerator newGenerator = source;
                if (newGenerator == null)
                    newGenerator = new ColorLookupTableGenerator();
                this.sourceColorTable = newGenerator;

                newGenerator.TableName = generator.TableName;
                newGenerator.MaxValue = generator.MaxValue;
                newGenerator.MinValue = generator.MinValue;
                newGenerator.Interpolation = generator.InterpolationMode;
                newGenerator.InvalidColor = generator.ColorInvalid;
                newGenerator.NumberOfColors = generator.NumberOfColors;
                newGenerator.ColorArray = new ArrayList();
                newGenerator.DataDirection = generator.Direction;
                newGenerator.FilePath = generator.FilePath;

                for (int i = 0; i < generator.ColorArray.Count; ++i)
                {
                    ColorLookupTableGenerator.SerializableColor sc = new ColorLookupTableGenerator.SerializableColor();
                    sc.color = (Color)generator.ColorArray[i];
                    newGenerator.ColorArray.Add(sc);
                }

                // set the colors
                matrixInterface.SetColorTableFromGenerator(this.sourceColorTable);

                string tableName = string.Format("{0}::{1}", this.visibleData, newGenerator.TableName);
                // The cache stores the grid's generator after it has been applied, which is what
                // SetColorLookupTable reuses for this data and table name.
                this.colorLookupHashTable[tableName] = this.matrixInterface.TableGenerator;

                this.OnColorLookupTableChanged(this.sourceColorTable);
            }
        }

        /// <summary>
        /// The dialog starts from the grid's current colors and grid-line flag. OK writes them to
        /// the grid and cgc and syncs the Show Grid check, which also triggers its handler. It then
        /// saves the colors as ARGB integers for LoadRegistryData; registry errors are ignored.
        /// </summary>
        private void ShowPreferences()
        {
            Preferences pref = new Preferences();
            pref.colorGrid = matrixInterface.GridLineColor;
            pref.colorSelection = matrixInterface.SelectBorderColor;
            pref.ShowGrid = matrixInterface.DrawGridLines;
            if (pref.ShowDialog(this) == DialogResult.OK)
            {
                matrixInterface.SelectBorderColor = pref.colorSelection;
                this.cgc.SelectBorderColor = pref.colorSelection;
                matrixInterface.GridLineColor = pref.colorGrid;
                this.cgc.GridLineColor = pref.colorGrid;
                matrixInterface.DrawGridLines = pref.ShowGrid;
                this.cgc.DrawGridLines = pref.ShowGrid;
                this.showGridToolStripMenuItem.Checked = matrixInterface.DrawGridLines;
                try
                {
                    if (registryKey != null)
                    {
                        registryKey.SetValue("SelectBorderColor", matrixInterface.SelectBorderColor.ToArgb());
                        registryKey.SetValue("GridLineColor", matrixInterface.GridLineColor.ToArgb());
                        registryKey.SetValue("DrawGridLines", matrixInterface.DrawGridLines);
                    }
                }
                catch { }
            }
        }
        // show or hide legend
        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            // The button has CheckOnClick set, so Checked already holds the new state when Click
            // fires.
            if (this.toolStripButton5.Checked)
            {
                this.splitContainer3.Panel2Collapsed = false;
            }
            else
            {
                this.splitContainer3.Panel2Collapsed = true;
            }
        }
        #endregion

        #region Tooltip

        /// <summary>
        /// Ignores events without a sender. Otherwise it asks the active grid which cell is under
        /// the mouse, raises UpdateCellTooltip for it, then clears the popup and lets the cell fill
        /// it.
        /// </summary>
        private void tooltip_UpdateTooltip(object sender, Pelmemex.VelnoRia.UIControls.TooltipForm.TooltipUpdateEventArgs e)
        {
            if ((object)e == null)
                return;
            if (e.sender == null)
                return;

            Point mousepos = Cursor.Position;

            MatrixCellUI cell = matrixInterface.GetCellUnderMouse();
            if ((object)cell != null)
            {
                this.OnCellTooltipUpdate(this, cell);

                tooltip.ClearTooltip();
                cell.PopulateTooltipControl(tooltip);
            }
        }

        #region CustomLayoutEventHandling

        public delegate void CustomLayoutChangedEventHandler(object sender, CustomLayoutEventArgs e);

        /// <summary>
        /// Both order lists are read from the grid after a change is applied in either order
        /// window.
        /// </summary>
        public class CustomLayoutEventArgs : EventArgs
        {
            public List<int> columnOrder;
            public List<int> rowOrder;
        }

        public event CustomLayoutChangedEventHandler CustomLayoutChanged;
        #endregion

        private string visibleData = string.Empty;
        private bool visibleDataChanged = false;

        /// <summary>
        /// Forms the first half of the color table cache key, so the host sets it when the
        /// displayed data set changes; edited tables are then kept per data set.
        /// </summary>
        public string VisibleData
        {
            get { return this.visibleData; }
            set
            {
                if (this.visibleData != value)
                    this.visibleDataChanged = true;

                this.visibleData = value;
            }
        }

        private bool setColorLookupRange = false;

        /// <summary>
        /// Valid data range of the grid; color tables are clamped into it, and
        /// LoadDefaultColorMapFromDirectory uses it to choose a direction.
        /// </summary>
        public float ValidDataRangeMin
        {
            get { return this.matrixInterface.ValidDataRangeMin; }
            set
            {
                if (value != this.matrixInterface.ValidDataRangeMin)
                    this.setColorLookupRange = true;

                this.matrixInterface.ValidDataRangeMin = value;
            }
        }

        /// <summary>
        /// Upper end of the grid's valid data range, used the same way as the minimum for clamping
        /// and choosing a direction.
        /// </summary>
        public float ValidDataRangeMax
        {
            get { return this.matrixInterface.ValidDataRangeMax; }
            set
            {
                if (value != this.matrixInterface.ValidDataRangeMax)
                    this.setColorLookupRange = true;

                this.matrixInterface.ValidDataRangeMax = value;
            }
        }

        #endregion

        #region CellToolTipProperty

        public delegate void TooltipUpdateEventHandler(object sender, TooltipUpdateEventArgs e);

        public class TooltipUpdateEventArgs : EventArgs
        {
            public MatrixCell cell;
            public Color valuecolor = Color.Black;

            public ListBox listbox;
            public Image image;
        }

        public event TooltipUpdateEventHandler UpdateTooltip;

        /// <summary>
        /// Clears the popup, hands the popup's list box to UpdateTooltip subscribers to fill, and
        /// shows an image only when a subscriber set one. A null cell is ignored.
        /// </summary>
        public virtual void OnTooltipUpdate(MatrixCellUI cell)
        {
            if (cell == null)
                return;

            this.tooltip.ClearTooltip();

            TooltipUpdateEventArgs e = new TooltipUpdateEventArgs();
            e.cell = cell.Cell;
            e.valuecolor = cell.CellColor;
            e.listbox = this.tooltip.TipListBox;
            if (this.UpdateTooltip != null)
            {
                this.UpdateTooltip(this, e);
            }

            // was the tip image set by the user?
            if (e.image != null)
            {
                this.tooltip.TipImage = e.image;
            }
        }
        #endregion

        public delegate void CellTooltipUpdateEventHandler(object sender, CellTooltipUpdateEventArgs e);

        public class CellTooltipUpdateEventArgs : EventArgs
        {
            public MatrixCell cell;
            public object sender;
        }

        public event CellTooltipUpdateEventHandler UpdateCellTooltip;

        /// <summary>
        /// Expects a non-null cell, since it reads cell.Cell without a check; tooltip_UpdateTooltip
        /// calls it only after its own null test.
        /// </summary>
        public virtual void OnCellTooltipUpdate(object sender, MatrixCellUI cell)
        {
            CellTooltipUpdateEventArgs e = new CellTooltipUpdateEventArgs();
            e.cell = cell.Cell;
            e.sender = sender;
            if (this.UpdateCellTooltip != null)
            {
                this.UpdateCellTooltip(this, e);
            }
        }

        /// <summary>
        /// Forwards to the grid's application context menu.
        /// </summary>
        public void ClearApplicationContextMenu() { matrixInterface.ClearApplicationContextMenu(); }
        /// <summary>
        /// A null menu tree is ignored; otherwise the items are handed to the grid.
        /// </summary>
        public void AddEventHubContextItems(DataTree menuItems)
        {
            if (menuItems == null)
                return;

            matrixInterface.AddEventHubContextItems(menuItems);
        }

        public void AppendApplicationContextMenu(ContextMenuStrip strip) { matrixInterface.AppendToApplicationContextMenu(strip); }

        private void toolStripComboBox1_DropDown(object sender, EventArgs e)
        {
            int border = 10;
            int width = toolStripComboBox1.DropDownWidth;
            foreach (string name in toolStripComboBox1.Items)
            {
                int flen = TextRenderer.MeasureText(name, this.Font).Width;
                if (flen + border > width)
                {
                    width = flen + border;
                }
            }
            toolStripComboBox1.DropDownWidth = width;
        }

        /// <summary>
        /// Saves the full-size composed image with the selection hidden. The format follows the
        /// file extension, case-insensitively: png, tiff, gif and bmp map to their formats and
        /// everything else, jpg included, is saved as JPEG. Any exception, including a null bitmap,
        /// disposes what was made and shows the error box.
        /// </summary>
        public void SaveImageToDisk()
        {
            if (this.saveFileDialogImage.ShowDialog(this) == DialogResult.OK)
            {
                System.Drawing.Image img = null;
                try
                {
                    img = this.GetFullBitmap(true);
                    string ext = Path.GetExtension(this.saveFileDialogImage.FileName).TrimStart('.');
                    if (ext.ToUpper() == "PNG")
                        img.Save(this.saveFileDialogImage.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    else if (ext.ToUpper() == "TIFF")
                        img.Save(this.saveFileDialogImage.FileName, System.Drawing.Imaging.ImageFormat.Tiff);
                    else if (ext.ToUpper() == "GIF")
                        img.Save(this.saveFileDialogImage.FileName, System.Drawing.Imaging.ImageFormat.Gif);
                    else if (ext.ToUpper() == "BMP")
                        img.Save(this.saveFileDialogImage.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                    else
                        img.Save(this.saveFileDialogImage.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                catch
                {
                    if (img != null)
                        img.Dispose();

                    img = null;
                }

                if (img == null)
                    MessageBox.Show("The resulting image was too large to generate.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region Events

        #region ButtonEvents

        /// <summary>
        /// Forwards the Save Image button to SaveImageToDisk.
        /// </summary>
        private void toolStripButtonSaveImage_Click(object sender, EventArgs e)
        {
            this.SaveImageToDisk();
        }

        /// <summary>
        /// Toggles the column order window: it opens modeless near the mouse, offset by 10 px,
        /// owned by this control, or closes if already open. It is bound to matrixGridLayout1, so
        /// it is meant for the single-grid view, where ShowCustomViewControls makes the button
        /// visible.
        /// </summary>
        private void toolStripColumnOrder_Click(object sender, EventArgs e)
        {
            if (this.columnForm == null)
            {
                columnForm = new CustomOrderForm(this.matrixGridLayout1, CustomOrderForm.OrderType.Columns, this.columnHeader);
                columnForm.Location = new Point(MousePosition.X + 10, MousePosition.Y + 10);
                columnForm.FormClosed += new FormClosedEventHandler(columnForm_FormClosed);
                columnForm.ChangeApplied += new EventHandler(columnForm_ChangeApplied);
                columnForm.Show(this);
            }
            else
                columnForm.Close();
        }

        /// <summary>
        /// Clears the reference and the button check so the next click opens a fresh window.
        /// </summary>
        private void columnForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            columnForm = null;
            toolStripColumnOrder.Checked = false;
        }

        /// <summary>
        /// Row counterpart of the column order toggle, bound to the single-grid layout and titled
        /// with the row header text.
        /// </summary>
        private void toolStripRowOrder_Click(object sender, EventArgs e)
        {
            if (this.rowForm == null)
            {
                this.rowForm = new CustomOrderForm(this.matrixGridLayout1, CustomOrderForm.OrderType.Rows, this.rowHeader);
                this.rowForm.Location = new Point(MousePosition.X + 10, MousePosition.Y + 10);
                this.rowForm.FormClosed += new FormClosedEventHandler(rowForm_FormClosed);
                this.rowForm.ChangeApplied += new EventHandler(rowForm_ChangeApplied);
                this.rowForm.Show(this);
            }
            else
                this.rowForm.Close();
        }

        /// <summary>
        /// Reports the current column and row orders together, whichever window applied the change.
        /// </summary>
        private void rowForm_ChangeApplied(object sender, EventArgs e)
        {
            CustomLayoutEventArgs ev = new CustomLayoutEventArgs();
            ev.columnOrder = matrixInterface.OrderedCols;
            ev.rowOrder = matrixInterface.OrderedRows;
            if (this.CustomLayoutChanged != null)
            {
                this.CustomLayoutChanged(this, ev);
            }
        }

        /// <summary>
        /// Reports the current column and row orders together, as the row handler does.
        /// </summary>
        private void columnForm_ChangeApplied(object sender, EventArgs e)
        {
            CustomLayoutEventArgs ev = new CustomLayoutEventArgs();
            ev.columnOrder = matrixInterface.OrderedCols;
            ev.rowOrder = matrixInterface.OrderedRows;
            if (this.CustomLayoutChanged != null)
            {
                this.CustomLayoutChanged(this, ev);
            }
        }

        /// <summary>
        /// Clears the reference and the button check so the next click opens a fresh window.
        /// </summary>
        private void rowForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.rowForm = null;
            this.toolStripRowOrder.Checked = false;
        }
        #endregion

        #endregion

        /// <summary>
        /// Starts by clearing autoColorTable, and returns false when auto range is disabled, the
        /// source is null or the grid has no values. The range dialog is not shown; it only
        /// computes MinValue and MaxValue from the values. The copy of the source gets that range
        /// widened by 0.25 on each side and clamped to the valid range. For example, 2..8 within
        /// 0..10 becomes 1.75..8.25.
        /// </summary>
        private bool CreateAutoColorRangeTable(ColorLookupTableGenerator source)
        {
            this.autoColorTable = null;
            if (!this.enableAutoRangeFunctionality)
                return false;

            if (source == null)
                return false;

            AutoSelectValueRangeDlg dlg = new AutoSelectValueRangeDlg();
            dlg.Values = this.matrixInterface.GetValueArray();
            if (dlg.Values.Count == 0)
                return false;

            dlg.MinValidValue = this.matrixInterface.ValidDataRangeMin;
            dlg.MaxValidValue = this.matrixInterface.ValidDataRangeMax;
            dlg.Direction = source.DataDirection;


            ColorLookupTableGenerator newGenerator = new ColorLookupTableGenerator(source);

            newGenerator.MaxValue = dlg.MaxValue;
            newGenerator.MinValue = dlg.MinValue;

            newGenerator.MaxValue = Math.Min(newGenerator.MaxValue + 0.25f, this.matrixInterface.ValidDataRangeMax);
            newGenerator.MinValue = Math.Max(newGenerator.MinValue - 0.25f, this.matrixInterface.ValidDataRangeMin);

            if (this.autoColorTable == null)
            {
                this.autoColorTable = newGenerator;
                return true;
            }

            if (newGenerator.MaxValue == this.autoColorTable.MaxValue &&
                newGenerator.MinValue == this.autoColorTable.MinValue)
            {
                return false;
            }

            this.autoColorTable = newGenerator;
            return true;
        }

        #region Minimap

        private MiniMapForm minimap;
        private bool bMinimapInitialized = false;
        private Point ptMinimapPosition = new Point();
        #endregion


        /// <summary>
        /// Turning cell text on disables the zoom, fit and Show Grid controls and switches off
        /// double-buffered drawing. Turning it off restores both. The full RefreshGrid follows,
        /// which also rebuilds an auto-ranged table.
        /// </summary>
        public bool ShowCellText
        {
            get => cgc.ShowCellText;
            set
            {
                cgc.ShowCellText = value;
                EnableZoomControls(!value);
                if (value)
                    this.matrixInterface.DisableDoubleBufferDrawing();
                else
                    this.matrixInterface.EnableDoubleBufferDrawing();
                this.matrixInterface.ShowCellText = value;
                RefreshGrid();
            }
        }
        /// <summary>
        /// Enables or disables the controls that would change cell size or grid lines, as one
        /// group.
        /// </summary>
        private void EnableZoomControls(bool enable)
        {
            toolStripButton2.Enabled = enable;
            toolStripButton3.Enabled = enable;
            toolStripFitDropDown.Enabled = enable;
            this.showGridToolStripMenuItem.Enabled = enable;
        }

        /// <summary>
        /// Opens the color editor from the color options menu.
        /// </summary>
        private void ediToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowColorLookupEditor();
        }

        private void autoRangeToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Dropping the auto table makes SetColorLookupTable build a fresh one when the check is
        /// on, or apply the source table when it is off. The new state is saved to the registry
        /// when a key is set.
        /// </summary>
        private void autoRangeToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            this.autoColorTable = null;
            SetColorLookupTable(this.sourceColorTable);
            if (registryKey != null)
                registryKey.SetValue("AutoColorRange", this.autoRangeToolStripMenuItem.Checked);
        }

        /// <summary>
        /// Opens the preferences dialog from the view options menu.
        /// </summary>
        private void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowPreferences();
        }

        /// <summary>
        /// Routes the menu check through the ShowCellText property, so the control enabling and the
        /// redraw happen.
        /// </summary>
        private void showCellTextToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            this.ShowCellText = this.showCellTextToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Writes cgc and the grid, saves the choice to the registry when a key is set, and redraws
        /// the grid.
        /// </summary>
        private void showGridToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            this.cgc.DrawGridLines = this.showGridToolStripMenuItem.Checked;
            this.matrixInterface.DrawGridLines = this.cgc.DrawGridLines;
            if (registryKey != null)
                registryKey.SetValue("DrawGridLines", this.matrixInterface.DrawGridLines);
            this.matrixInterface.RefreshGrid();
        }

        /// <summary>
        /// After the grid picks a fitting zoom, cgc copies it so the Zoom getter and later grid
        /// rebuilds agree.
        /// </summary>
        private void autoToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            matrixInterface.AutoFit();
            this.cgc.Zoom = matrixInterface.Zoom;
        }

        /// <summary>
        /// Fits the matrix width, then copies the resulting zoom into cgc.
        /// </summary>
        private void widghtToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            matrixInterface.FitToWidth();
            this.cgc.Zoom = matrixInterface.Zoom;
        }

        /// <summary>
        /// Fits the matrix height, then copies the resulting zoom into cgc.
        /// </summary>
        private void heightToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            matrixInterface.FitToHeight();
            this.cgc.Zoom = matrixInterface.Zoom;
        }
        /// <summary>
        /// The multi grid is created hidden, so the host calls this to show it; in the single view
        /// it does nothing.
        /// </summary>
        public void MultiGridDisplayVisibility(bool visible)
        {
            if (matrixMultiGrid1 == null)
                return;
            matrixMultiGrid1.Visible = visible;
        }

        /// <summary>
        /// Set while DropDownOpening mirrors the grid into the two menu checks, so their
        /// CheckedChanged handlers do not write the same values back and refresh the grid.
        /// </summary>
        private bool updatingCheck = false;

        /// <summary>
        /// Both panel items reflect the live grid each time the menu opens, and are offered only in
        /// the multi-grid view.
        /// </summary>
        private void toolStripDropDownButton1_DropDownOpening(object sender, EventArgs e)
        {
            updatingCheck = true;
            this.showPanelColumnHeadersToolStripMenuItem.Checked = this.matrixInterface.ShowPanelColumnHeaders;
            this.sToolStripMenuItem.Checked = this.matrixInterface.ShowTitles;
            updatingCheck = false;
            if(this.viewConfiguration == ViewConfiguration.Multi)
            {
                this.showPanelColumnHeadersToolStripMenuItem.Visible = true;
                this.sToolStripMenuItem.Visible = true;
            }
            else
            {    
                this.showPanelColumnHeadersToolStripMenuItem.Visible = false;
                this.sToolStripMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// Skipped while the menu is being synced. Otherwise the panel header choice goes to cgc
        /// and the grid, and the grid is redrawn.
        /// </summary>
        private void showPanelColumnHeadersToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingCheck)
                return;
            this.cgc.ShowPanelColumnHeaders = this.showPanelColumnHeadersToolStripMenuItem.Checked;
            this.matrixInterface.ShowPanelColumnHeaders = this.cgc.ShowPanelColumnHeaders;

            this.matrixInterface.RefreshGrid();
        }


        private void sToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Skipped while the menu is being synced. Otherwise the panel title choice goes to cgc and
        /// the grid, and the grid is redrawn.
        /// </summary>
        private void sToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingCheck)
                return;
            this.cgc.ShowTitles = this.sToolStripMenuItem.Checked;
            this.matrixInterface.ShowTitles = this.cgc.ShowTitles;
            this.matrixInterface.RefreshGrid();
        }
    }
}

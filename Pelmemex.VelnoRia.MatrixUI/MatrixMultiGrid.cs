using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.UIControls;

namespace Pelmemex.VelnoRia.MatrixUI
{
    /// <summary>
    /// Summary description for MatrixMultiGrid.
    /// </summary>
    public class MatrixMultiGrid : System.Windows.Forms.UserControl, IMatrixGridCtrlListener, IMatrixGridInterface
    {
        private TooltipForm tooltip = new TooltipForm();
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

        private Size gridSize = new System.Drawing.Size(10, 10);

        private int numberOfGrids;
        private int numberOfColumns;
        private int numberOfRows;
        private GridLayout[,] gridLayout;

        private bool selectBlocks;

        private int zoom;

        public MatrixMultiGrid()
        {
            InitializeComponent();
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer paints only in
            // WM_PAINT through an off-screen buffer, which avoids flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // These are defaults; ToolTipDelayMS and ToolTipOffset can override them later.
            tooltip.TipDelayMS = 1000;
            tooltip.Offset = new Point(50, 50);
            tooltip.UpdateTooltip += new TooltipForm.TooltipUpdateEventHandler(tooltip_UpdateTooltip);
            // numberOfGrids is still 0 here, so this leaves an empty table until NumberOfGrids is
            // set or CreateGridMatrix(Size) is called.
            CreateGridMatrix();
        }

        // int NumberOfGrids property Get/Set
        public int NumberOfGrids
        {
            get { return numberOfGrids; }
            set
            {
                // Every set, even to the same value, rebuilds all grids and discards their cells
                // and selection.
                numberOfGrids = value;
                CreateGridMatrix();
            }
        }
        public Size MatrixGridSize
        {
            get
            {
                // Counts grids across and down the table, not cells inside a grid.
                return new Size(numberOfColumns, numberOfRows);
            }
        }
        // set method for bool property and enable and disable bool state
        public bool SelectBlocks
        {
            set { selectBlocks = value; }
            get { return selectBlocks; }
        }

        public Size GridSize
        {
            get { return gridSize; }
            set { gridSize = value; }
        }

        public TableLayoutPanel Table
        {
            get { return tableLayoutPanel1; }
        }

        private bool showColumnHeaders = true;
        private bool showPanelColumnHeaders = true;
        public bool ShowColumnHeaders
        {
            get { return showColumnHeaders; }
            set { showColumnHeaders = value; }
        }
        public bool ShowPanelColumnHeaders
        {
            get { return showPanelColumnHeaders; }
            set
            {
                showPanelColumnHeaders = value;
                // Applied to existing grids at once and stored for grids created later.
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    GridLayout grid = (GridLayout)arMatrixGrids[i];
                    if (grid != null)
                        grid.ShowColHeader(showPanelColumnHeaders);
                }
            }
        }
        private bool showRowHeaders = true;
        public bool ShowRowHeaders
        {
            get { return showRowHeaders; }
            set { showRowHeaders = value; }
        }
        private bool showTitles = true;
        public bool ShowTitles
        {
            get { return showTitles; }
            set
            {
                showTitles = value;
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    GridLayout grid = (GridLayout)arMatrixGrids[i];
                    if (grid != null)
                    {
                        grid.ShowTitle = showTitles;
                    }
                }
            }
        }

        private void SyncGridTitleSizes()
        {
            // The largest title size is applied to every grid so titles take the same space in
            // each. With no grids, max stays -1 and nothing is set.
            int max = -1;
            // Detect biggest title size
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    max = Math.Max(grid.GridTitleSize, max);
                }
            }
            // Now set all the sizes
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    if (max >= 0)
                        grid.GridTitleSize = max;
                }
            }
        }

        private Size cellSize = new Size(5, 5);
        public Size CellSize
        {
            get { return cellSize; }
            set {
                cellSize = value;
            }
        }

        private ArrayList arMatrixGrids = new ArrayList();

        private float cellRatio = 1.0f;

        /// <summary>
        /// Property CellRatio
        /// Set and Get the cell ratio from height to width for a cell in a matrix grid layout
        ///
        /// </summary>
        public float CellRatio
        {
            get { return cellRatio; }
            set { cellRatio = value; }
        }

        /// <summary>
        /// Method GetMatrixGrid(int nIndex)
        /// Returns the matrix grid control at the nIndex location
        /// </summary>
        /// <returns> A matrix grid control</returns>
        public GridLayout GetMatrixGrid(int nIndex)
        {
            // The index follows arMatrixGrids order, column by column. An index at or past the
            // count gives null.
            if (nIndex < arMatrixGrids.Count)
                return (GridLayout)arMatrixGrids[nIndex];

            return null;
        }
        /// <summary>
        /// Method GetMatrixGrid(Point pt)
        /// Returns the matrix grid control using the grid location Point as the index
        /// </summary>
        /// <returns> A matrix grid control</returns>
        public GridLayout GetMatrixGrid(System.Drawing.Point pt)
        {
            // X is the table column and Y the row, matching gridLayout[column, row].
            if (gridLayout == null)
                return null;
            if (pt.X >= numberOfColumns)
                return null;
            if (pt.Y >= numberOfRows)
                return null;

            return gridLayout[pt.X, pt.Y];
        }


        private Color selectMatrixColor = Color.LightGreen;

        /// <summary>
        /// Property SelectMatrixColor
        /// This propperty delegates the SelectMatrixColor property to the MatrixGridCtrl
        /// </summary>
        /// <returns> A matrix grid control</returns>
        public Color SelectMatrixColor
        {
            get { return selectMatrixColor; }
            set
            {
                // Applied to existing grids only; InitMatrixGrids does not pass this colour to new
                // grids.
                selectMatrixColor = value;
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    ((GridLayout)arMatrixGrids[i]).MatrixGrid.SelectedColor = selectMatrixColor;
                }
                this.Refresh();
            }
        }

        /// <summary>
        /// Method CreateGridMatrix
        /// Creates a grid of matrix grids.  The number of grids can
        /// be set via the property NumberOfGrids.
        /// Grids are arrange in N/2 rows by 2 columns.
        /// </summary>
        public void CreateGridMatrix()
        {
            // Exactly one grid gets a single slot. Any other count, including 0, uses two columns.
            if (numberOfGrids == 1)
            {
                numberOfColumns = 1;
                numberOfRows = 1;
            }
            else
            {
                numberOfColumns = 2;
                // Two columns, with the row count from Math.Ceiling, which rounds any fraction up. 4
                // grids give 2 rows; 3 grids give 1.5, which rounds to 2 rows. InitMatrixGrids
                // then fills every slot, so 3 grids produce 4 layouts. A count of 0, as at
                // construction, gives 2 columns and 0 rows, so no layouts are made.
                numberOfRows = (int)System.Math.Ceiling((double)numberOfGrids / (double)numberOfColumns);
            }

            InitMatrixGrids();
        }
        /// <summary>
        /// Method CreateGridMatrix(Size sz)
        /// Creates a grid matrix of user dundefined rows and columsn sized by the Size sz,
        /// which has width and height properties specifying the size of the grid matrix.
        /// Created a grid of matrix grids. The number of grids are computed by the size and
        /// no properties need to set.
        /// Grids are arranges in N rows by M columns depending on the size.
        /// </summary>
        public void CreateGridMatrix(Size sz)
        {
            // Width is the column count and Height the row count, so (3, 2) gives 6 grids in 3
            // columns and 2 rows. Unlike CreateGridMatrix(), the grid count here always equals the
            // slot count.
            numberOfGrids = sz.Width * sz.Height;
            numberOfColumns = sz.Width;
            numberOfRows = sz.Height;

            InitMatrixGrids();
        }
        /// <summary>
        /// Method InitMatrixGrids()
        /// Implementation function for creating the grid matrix => initializes the MatrixGrids or MatixGridCtrl cotrols
        /// and places them in the table layout pane TableLayoutPanel1.
        /// See CreateGridMatrix().
        /// </summary>
        private void InitMatrixGrids()
        {
            // Rebuilding drops every existing grid with its cells, selection and any legend added
            // by AddLegendListener. CellSize, Zoom, MaxZoom, BaseCellSize, BaseCellTextSize,
            // GridSize, ShowRowHeaders and SelectBlocks reach the grids only here. Changing them
            // afterwards has no effect until the next rebuild.
            gridLayout = new GridLayout[numberOfColumns, numberOfRows];

            tableLayoutPanel1.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;

            arMatrixGrids.Clear();
            tableLayoutPanel1.Controls.Clear();

            // Styles are cleared before new ones are added so the style count matches ColumnCount
            // and RowCount. AutoSize lets each column and row take the size of its grid.
            tableLayoutPanel1.ColumnStyles.Clear();
            tableLayoutPanel1.ColumnCount = numberOfColumns;
            for (int i = 0; i < numberOfColumns; i++)
            {
                tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 0));
            }

            tableLayoutPanel1.RowStyles.Clear();
            tableLayoutPanel1.RowCount = numberOfRows;
            for (int i = 0; i < numberOfRows; i++)
            {
                tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize, 0));
            }

            int ind = 0;
            // Slots are filled column by column, so a grid's arMatrixGrids index is c *
            // numberOfRows + r. With 2 columns and 3 rows, index 4 is column 1, row 1.
            // GetMatrixGrid(int), GetValueArray, Selection and every first-grid lookup follow this
            // order.
            for (int c = 0; c < numberOfColumns; c++)
            {
                for (int r = 0; r < numberOfRows; r++)
                {
                    GridLayout grid = new GridLayout();
                    arMatrixGrids.Add(grid);

                    grid.Padding = new Padding(0);
                    grid.Margin = new Padding(0);
                    // Starting at zero size with no docking leaves sizing to the grid's own layout
                    // and the AutoSize table.
                    grid.Size = new Size(0, 0);
                    grid.TabIndex = ind++;
                    grid.Dock = DockStyle.None;

                    grid.ShowColHeader(showPanelColumnHeaders);
                    grid.ShowRowHeader(showRowHeaders);
                    grid.ShowTitle = showTitles;
                    // Each grid's own scrolling is turned off, while this control has AutoScroll
                    // set and scrolls the whole table.
                    grid.AutoScroll = false;

                    grid.DisableAutoScroll();

                    grid.HeaderFont = new Font("Microsoft Sans Serif", 7);

                    grid.MatrixCtrl.BaseCellSize = baseCellSize;
                    grid.MatrixCtrl.CellSize = cellSize;

                    grid.MatrixCtrl.Zoom = Zoom;

                    grid.MatrixCtrl.MaxZoom = this.maxZoom;

                    grid.MatrixCtrl.BaseCellTextSize = baseCellTextSize;
                    grid.MatrixCtrl.DrawGridLines = this.DrawGridLines;

                    grid.ShowHeaderLabels = showHeaderLabels;

                    grid.MatrixCtrl.ShowCellText = showCellText;
                    grid.MatrixCtrl.SelectBorderColor = this.SelectBorderColor;
                    grid.MatrixCtrl.GridLineColor = this.GridLineColor;

                    // Every grid gets a GridSize.Width by GridSize.Height cell matrix when it is
                    // created.
                    grid.MatrixCtrl.InitMatrixArray(this.GridSize.Width, this.GridSize.Height);
                    tableLayoutPanel1.Controls.Add(grid, c, r);
                    grid.MatrixCtrl.AddListener(this);
                    grid.MatrixGrid.Selectable = selectBlocks;
                    grid.MatrixGrid.GridClicked += new MatrixGrid.GridClickedEventHandler(this.matrixGrid_Clicked);
                    grid.AddTooltipControls(tooltip);
                    // The grid's menu is cleared and then given contextMenuStrip1, which holds
                    // everything merged so far by AppendApplicationContextMenu. Rebuilt grids
                    // therefore keep those entries.
                    grid.MatrixCtrl.ClearApplicationContextMenu();
                    grid.MatrixCtrl.AppendToApplicationContextMenu(contextMenuStrip1);
                    gridLayout[c, r] = grid;
                }
            }

            // Titles are equalised once all grids exist.
            SyncGridTitleSizes();
        }

        public void Clear()
        {
            // Selection and menus are cleared while arMatrixGrids still lists the grids. Both
            // steps loop over it, so running them after the final Clear would reach no grid.
            this.ClearSelection();
            ClearApplicationContextMenu();
            // Clear the array of all matrix cells
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                ((GridLayout)arMatrixGrids[i]).MatrixCtrl.InitMatrixArray(0, 0);
            }
            // Clears the table of matrix grids layouts
            tableLayoutPanel1.Controls.Clear();
            // Remove the grids
            gridLayout = null;
            // With no grids left, matrixctrl returns null, and the members that forward to it need
            // CreateGridMatrix first. numberOfColumns and numberOfRows keep their old values.
            arMatrixGrids.Clear();
        }

        /// <summary>
        /// method AddLegend
        /// Adds a custom legend to this matrix grid UI legend
        /// </summary>
        public void AddLegendListener(MatrixGridLegend legend)
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    // Only the first non-null grid gets the legend, so the legend is bound to that
                    // grid's control alone.
                    legend.GridCtrl = grid.MatrixCtrl;
                    grid.MatrixCtrl.AddListener(legend);
                    // Only add one legend
                    return;
                }
            }
        }

        /// <summary>
        /// UpdateUICellDisplayProperty
        /// The display property of the cell might have changed for this cell, this function
        /// Will cound all the MatrixCtrl in the MatrixMultiGrid's grid layout matrix and compare each
        /// MatrixGridCtrl's corrosponding MatrixCellUI cell to find the cell to update - the display
        /// is updated using the MatrixGrid.UpdateCellColor method.
        /// </summary>
        /// <param name="cell"> The cell with the property changed</param>
        public void UpdateUICellDisplayProperty(MatrixCell cell)
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    // Every grid that shows the cell gets the new shape and colour, not just the
                    // first.
                    MatrixCellUI ui = grid.MatrixCtrl.GetCellUI(cell);
                    if (ui != null)
                    {
                        // Update the UI cell value
                        ui.Shape = cell.Shape;
                        // Now update the color of the cell
                        grid.MatrixCtrl.UpdateCellColor(ui);
                    }
                }
            }
        }

        #region message_handlers
        // Some more event messages from the MatrixControl
        public delegate void CellDeselectedEventHandler(object sender, CellSelectedEventArgs e);
        public delegate void CellSelectedEventHandler(object sender, CellSelectedEventArgs e);
        public delegate void CellSelectionChangedEventHandler(object sender, System.EventArgs e);
        public delegate void CellTooltipUpdateEventHandler(object sender, CellTooltipUpdateEventArgs e);
        public delegate void GridSelectionChangedEventHandler(object sender, GridSelectedEventArgs e);

        public event CellTooltipUpdateEventHandler UpdateCellTooltip;
        public class CellTooltipUpdateEventArgs : System.EventArgs
        {
            public MatrixCell cell;
            public object sender;
            public CellTooltipUpdateEventArgs()
            {
            }
        }

        public event CellSelectedEventHandler CellSelected;
        public event CellSelectedEventHandler CellDeselected;

        public event CellSelectionChangedEventHandler CellSelectionChanged;
        public event GridSelectionChangedEventHandler GridSelectionChanged;
        public class GridSelectedEventArgs : System.EventArgs
        {
            public ArrayList selectedTags = new ArrayList();
            public GridSelectedEventArgs()
            {
            }
        }

        // Routed through the matrix grid and also could be forwarded to
        // other objects (such as the graph)

        public virtual void OnCellTooltipUpdate(object sender, MatrixCellUI cell)
        {
            // cell must be non-null because its Cell is read. The args carry the caller's sender,
            // while the event itself is raised with this control as sender.
            CellTooltipUpdateEventArgs args = new CellTooltipUpdateEventArgs();
            args.cell = cell.Cell;
            args.sender = sender;
            if (UpdateCellTooltip != null)
            {
                UpdateCellTooltip(this, args);
            }
        }

        public class CellSelectedEventArgs : System.EventArgs
        {
            public MatrixCell HitCell;		// Cell that was hit and clicked causing the call/message
            /// <summary>
            /// Column and row stay -1 unless they are filled from a hit cell.
            /// </summary>
            public int column = -1;			// Hit cell column
            public int row = -1;
            public CellSelectedEventArgs()
            {
            }
        }


        public virtual void OnCellSelected(MatrixCellUI well)
        {
            // UI cells without a MatrixCell raise nothing, so subscribers always get a non-null
            // HitCell.
            if (well == null)
                return;
            if (well.Cell == null)
                return;

            CellSelectedEventArgs args = new CellSelectedEventArgs();
            args.HitCell = well.Cell;
            args.column = well.Column;
            args.row = well.Row;
            if (CellSelected != null)
            {
                CellSelected(this, args);
            }
        }

        public virtual void OnCellSelectionChanged()
        {
            System.EventArgs args = new System.EventArgs();

            if (CellSelectionChanged != null)
            {
                CellSelectionChanged(this, args);
            }
        }

        public virtual void OnGridSelectionChanged()
        {
            GridSelectedEventArgs args = new GridSelectedEventArgs();

            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    // Tags of selected grids are collected in arMatrixGrids order. A selected grid
                    // whose Tag is null still adds a null entry.
                    if (grid.MatrixGrid.Selected)
                        args.selectedTags.Add(grid.Tag);
                }
            }
            if (GridSelectionChanged != null)
            {
                GridSelectionChanged(this, args);
            }
        }

        public virtual void OnCellDeselected(MatrixCellUI well)
        {
            if (well == null)
                return;
            if (well.Cell == null)
                return;

            CellSelectedEventArgs args = new CellSelectedEventArgs();
            args.HitCell = well.Cell;
            args.column = well.Column;
            args.row = well.Row;
            if (CellDeselected != null)
            {
                CellDeselected(this, args);
            }
        }


        public void PostMessage(MatrixGridCtrl.GridMessage msg, Object obj)
        {

            // For this message obj must be the sending MatrixGridCtrl, and any other type makes
            // the cast throw InvalidCastException. A null obj matches no grid, so every grid with
            // a selection is cleared.
            if (msg == MatrixGridCtrl.GridMessage.ClearMultiGridSelection)
            {
                // Clear all the selections on grid that the sender is not from
                MatrixGridCtrl grid = (MatrixGridCtrl)obj;
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    // Only the other grids that hold a selection are cleared and repainted. The
                    // sender keeps its selection, so cell selection stays within one grid, and
                    // grids with nothing selected are not repainted.
                    GridLayout gl = (GridLayout)arMatrixGrids[i];
                    if (gl != null)
                        if (gl.MatrixCtrl != grid)
                            if (gl.MatrixCtrl.Selection.Count > 0)
                            {
                                gl.MatrixCtrl.ClearSelection();
                                gl.RefreshGrid();
                            }
                }
            }
            if (msg == MatrixGridCtrl.GridMessage.CellSelected && obj != null)
                OnCellSelected((MatrixCellUI)obj);
            if (msg == MatrixGridCtrl.GridMessage.CellDeselected && obj != null)
                OnCellDeselected((MatrixCellUI)obj);

            if (msg == MatrixGridCtrl.GridMessage.SelectionChanged)
                OnCellSelectionChanged();
        }


        /// <summary>
        /// GetNextSelectedMatrixCell()
        /// Used by the MultiGrid to forward a call to get the next selected
        /// cell from the MatrixCtrl(s) that have a different grid coordinate
        /// </summary>
        /// <returns>
        /// Returns the MatrixCell with the next coordinate greater than the
        /// selected one.
        /// </returns>
        public MatrixCell GetNextSelectedMatrixCell()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout gl = (GridLayout)arMatrixGrids[i];
                if (gl != null)
                {
                    ArrayList ar = gl.MatrixCtrl.Selection;

                    // Find the selected within this grid
                    // and return the next cell within this grid
                    if (ar != null)
                        if (ar.Count > 0)
                        {
                            // Get the next cell within this grid
                            MatrixCellUI denom =
                                ar[0] as MatrixCellUI;
                            // Only the first selected cell of the first grid with a selection
                            // counts. A non-MatrixCellUI entry there ends the search with null;
                            // later grids are not tried.
                            if (denom == null)
                                return null;
                            int col = denom.Column + 1;
                            int row = denom.Row;
                            MatrixCellUI ncell;
                            // When GetCell finds nothing to the right, the search wraps to column
                            // 0 of the next row. If that is also missing, the result is null. This
                            // method only reads and never changes the selection.
                            ncell = gl.MatrixCtrl.GetCell(col, row);
                            if (ncell == null)
                                ncell = gl.MatrixCtrl.GetCell(0, row + 1);
                            if (ncell != null)
                                return ncell.Cell;
                            else
                                return null;
                        }
                }
            }
            return null;
        }

        public ArrayList GetSelection()
        {
            ArrayList ar = new ArrayList();
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout gl = (GridLayout)arMatrixGrids[i];
                if (gl != null)
                {
                    // This returns MatrixCell objects, whereas the Selection property returns the
                    // MatrixCellUI objects.
                    ArrayList gridselected = gl.MatrixCtrl.Selection;
                    for (int j = 0; j < gridselected.Count; j++)
                    {
                        MatrixCellUI cell = (MatrixCellUI)gridselected[j];
                        if (cell != null)
                            ar.Add(cell.Cell);
                    }
                }
            }
            return ar;
        }

        /// <summary>
        /// SelectNextCell
        /// </summary>
        /// <returns> Can return null - first checks if there is a selection
        /// if there is no selection then it will select the 0, 0 item in the lists
        /// and return that cell as the next cell</returns>
        public MatrixCell SelectNextCell()
        {
            if (arMatrixGrids.Count == 0)
                return null;

            // With no selection anywhere, the first grid is used and its cell (0, 0) is the
            // starting point. The cell that ends up selected is therefore the one after (0, 0),
            // not (0, 0) itself.
            GridLayout gl = arMatrixGrids[0] as GridLayout;
            // Get the first grid that has a selection
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    if (grid.MatrixCtrl.Selection.Count > 0)
                    {
                        gl = grid;
                        break;
                    }
                }
            }
            if (gl == null)
                return null;


            MatrixCellUI cell;
            cell = gl.MatrixCtrl.GetCell(0, 0);
            // Find if there is a selection and get the first location in the list
            ArrayList ar = gl.MatrixCtrl.Selection;
            if (ar.Count > 0)
            {
                cell = ar[0] as MatrixCellUI;
            }
            if (cell == null)
                return null;

            // Always select the next cell to the right, next row, first column
            MatrixCellUI ncell;
            // Same wrap rule as GetNextSelectedMatrixCell, but here the result is selected and the
            // grid is repainted.
            ncell = gl.MatrixCtrl.GetCell(cell.Column + 1, cell.Row);
            if (ncell == null)
                ncell = gl.MatrixCtrl.GetCell(0, cell.Row + 1);


            gl.MatrixCtrl.Select(ncell, false);
            gl.MatrixGrid.Refresh();

            if (ncell == null)
                return null;
            return ncell.Cell;
        }

        /// <summary>
        /// GetLayoutWithCell
        /// Gets the MatrixGridLayout that has the high level cell in
        /// its collection of MatrixCells.
        /// </summary>
        /// <param name="cell"> The MatrixCell that is contained in the returned MatrixGridLayout</param>
        /// <returns> Returns the MatrixGridLayout that has the cell in its collection (that has became
        /// the high level  MatrixCell)</returns>
        public GridLayout GetLayoutWithCell(MatrixCell cell)
        {
            if (cell == null)
                return null;

            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    if (grid.MatrixCtrl.ContainsCell(cell))
                    {
                        return grid;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// GetSelectedGrid
        /// Gets the MatrixGridLayout that shows the blue border around the cell set
        /// indicating it has been selected.
        /// </summary>
        /// <returns> Returns a MatrixGridLayout that has the selected grid</returns>
        public GridLayout GetSelectedGrid()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    if (grid.MatrixGrid.Selected)
                        return grid;
                }
            }
            return null;
        }

        #endregion
        private void tooltip_UpdateTooltip(object sender, TooltipForm.TooltipUpdateEventArgs e)
        {
            if (e == null)
                return;
            // Requests without a sender are ignored. Beyond this check the sender is not used,
            // because the cell is found by asking each grid.
            if (e.sender == null)
                return;

            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    // Every grid is asked, and each one that reports a cell clears and refills the
                    // tooltip. The last such grid in arMatrixGrids order wins. UpdateCellTooltip
                    // subscribers run before the clear and refill, so changes they make to the
                    // cell are what PopulateTooltipControl shows.
                    MatrixCellUI cell = grid.GetCellUnderMouse();
                    if (cell != null)
                    {
                        // Call an event update the cell information first
                        OnCellTooltipUpdate(this, cell);
                        // Clear the tooltip
                        tooltip.ClearTooltip();
                        // Populate the tooltip with all information about this cell
                        cell.PopulateTooltipControl(tooltip);
                    }
                }
            }
        }

        private void matrixGrid_Clicked(object sender, MatrixGrid.GridClickedEventArgs e)
        {
            // ModifierKeys is compared for equality, so only Ctrl pressed on its own keeps the
            // other grids selected. Ctrl+Shift counts as no Ctrl and clears them.
            if (Control.ModifierKeys != Keys.Control)
            {
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    GridLayout grid = (GridLayout)arMatrixGrids[i];
                    if (grid != null)
                    {
                        // The clicked grid itself is left untouched here.
                        if (grid.MatrixGrid != e.GridClicked)
                        {
                            if (grid.MatrixGrid.Selected)
                                grid.MatrixGrid.Selected = false;
                        }
                    }
                }

            }
            // Raised on every click, even when no other grid changed, so listeners always receive
            // the current set of selected grids.
            OnGridSelectionChanged();
        }

        private void MatrixMultiGrid_Load(object sender, System.EventArgs e)
        {

        }

        protected override System.Drawing.Point ScrollToControl(System.Windows.Forms.Control activeControl)
        {
            // Returning the current location prevents the panel from
            // scrolling to the active control when the panel loses and regains focus
            if (activeControl is MatrixGrid)
            {
                return base.ScrollToControl(this);
            }
            // Every child other than a MatrixGrid still gets the default scroll-into-view on
            // focus.
            return base.ScrollToControl(activeControl);
        }

        /// <summary>
        /// GetBitmap
        /// Method gets a bitmap of the complete grid with all cells, titles, and
        /// any GUI editing selections rendered.
        /// </summary>
        /// <returns> A Bitmap of the rendered multi grid matrix.</returns>
        public Bitmap GetBitmap(int width, bool hideSelection)
        {
            if (arMatrixGrids.Count == 0)
                return null;

            // The first grid is rendered only to measure it, and that bitmap is disposed right
            // after.
            Bitmap bmpgrid = ((GridLayout)(arMatrixGrids[0])).GetBitmap(hideSelection);
            Bitmap bmp;

            // The output size assumes every grid renders at the first grid's size. For example, a
            // 400x300 first grid in 2 columns and 3 rows gives 800x900. Each grid is then drawn at
            // its own size times its column and row.
            bmp = new Bitmap(bmpgrid.Width * tableLayoutPanel1.ColumnCount,
                bmpgrid.Height * tableLayoutPanel1.RowCount,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            bmpgrid.Dispose(); bmpgrid = null;

            Graphics g = Graphics.FromImage(bmp);

            for (int r = 0; r < tableLayoutPanel1.RowCount; r++)
            {
                for (int c = 0; c < tableLayoutPanel1.ColumnCount; c++)
                {
                    GridLayout grid = (GridLayout)tableLayoutPanel1.GetControlFromPosition(c, r);
                    if (grid != null)
                    {
                        Bitmap gbmp = grid.GetBitmap(hideSelection);
                        Rectangle srcrect, destrect;
                        srcrect = new Rectangle(0, 0, gbmp.Width, gbmp.Height);
                        destrect = new Rectangle(c * gbmp.Width,
                            r * gbmp.Height, gbmp.Width, gbmp.Height);
                        g.DrawImage(gbmp, destrect, srcrect, GraphicsUnit.Pixel);
                        gbmp.Dispose(); gbmp = null;
                    }
                }
            }
            return bmp;
        }

        public Bitmap GetFullBitmap(bool hideSelection)
        {
            if (arMatrixGrids.Count == 0)
                return null;

            Bitmap bmpgrid = ((GridLayout)(arMatrixGrids[0])).GetFullBitmap();
            if (bmpgrid == null)
                return null;
            // Only the size of the first full rendering is kept. The table counts come from
            // tableLayoutPanel1, which InitMatrixGrids set to numberOfColumns and numberOfRows.
            int gridwidth = bmpgrid.Width;
            int gridheight = bmpgrid.Height;
            bmpgrid.Dispose(); bmpgrid = null;

            Bitmap bmp = null;

            // Any failure while creating or drawing disposes the partial image and returns null
            // instead of throwing. One example is the Bitmap constructor rejecting a zero or
            // oversized dimension.
            try
            {
                bmp = new Bitmap(gridwidth * tableLayoutPanel1.ColumnCount,
                    gridheight * tableLayoutPanel1.RowCount,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);


                Graphics g = Graphics.FromImage(bmp);

                for (int r = 0; r < tableLayoutPanel1.RowCount; r++)
                {
                    for (int c = 0; c < tableLayoutPanel1.ColumnCount; c++)
                    {
                        GridLayout grid = (GridLayout)tableLayoutPanel1.GetControlFromPosition(c, r);
                        if (grid != null)
                        {
                            Bitmap gbmp = grid.GetFullBitmap();
                            Rectangle srcrect, destrect;
                            srcrect = new Rectangle(0, 0, gbmp.Width, gbmp.Height);
                            destrect = new Rectangle(c * gbmp.Width,
                                r * gbmp.Height, gbmp.Width, gbmp.Height);
                            g.DrawImage(gbmp, destrect, srcrect, GraphicsUnit.Pixel);
                            gbmp.Dispose(); gbmp = null;
                        }
                    }
                }
            }
            catch
            {
                if (bmp != null)
                    bmp.Dispose();
                bmp = null;
            }
            return bmp;
        }

        public Bitmap GetBitmap()
        {
            return GetBitmap(this.ClientRectangle.Width, true);
        }


        /// <summary>
        /// GetCellPosition
        /// Given a cell index into the tablelayoutpanel, returns the
        /// actual x,y of the position based on the heights of the preceding
        /// rows and columns
        /// </summary>
        private Point GetCellPosition(TableLayoutPanelCellPosition pos)
        {
            // Offsets are summed from the controls in column 0 and row 0. Each row is taken to be
            // as tall as its first control and each column as wide as its top control, so every
            // preceding slot must hold a control. With rows 300 high and columns 400 wide,
            // position (column 1, row 2) gives (400, 600).
            Point ptpos = new Point(0, 0);

            for (int r = 0; r < pos.Row; r++)
            {
                Control ctrl = tableLayoutPanel1.GetControlFromPosition(0, r);
                ptpos.Y += ctrl.Height;
            }
            for (int c = 0; c < pos.Column; c++)
            {
                Control ctrl = tableLayoutPanel1.GetControlFromPosition(c, 0);
                ptpos.X += ctrl.Width;
            }
            return ptpos;
        }

        /// <summary>
        /// CenterViewOnGrid
        /// Centers the view on the Matrix grid that is appearing in the
        /// tablelayoutpanel.  This just makes that cell visible, it does not
        /// zoom into the grid in any way.
        /// </summary>
        public void CenterViewOnGrid(GridLayout layout)
        {
            if (layout == null)
                return;
            TableLayoutPanelCellPosition position =
                tableLayoutPanel1.GetPositionFromControl(layout);
            Point ptpos = GetCellPosition(position);

            // AutoScrollPosition is set with positive offsets even though reading it back gives
            // negative values. This brings the grid's top-left corner to the top-left of the view.
            this.AutoScrollPosition = ptpos;
        }

        public void CenterViewOnCell(MatrixCell cell)
        {

            GridLayout delgrid = null;
            // IS the cell in one of the layouts first?
            // If its in one of the grids lets focus on that one
            MatrixCellUI fCellUI = null;
            // The first grid that renders the cell is used. A cell shown in several grids scrolls
            // to the earliest one in arMatrixGrids order.
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    fCellUI = grid.MatrixCtrl.GetCellUI(cell);
                    if (fCellUI != null)
                    {
                        delgrid = grid;
                        break;
                    }
                }
            }
            if (delgrid == null)
                return;

            // Get the screen position of the grid
            TableLayoutPanelCellPosition position =
                tableLayoutPanel1.GetPositionFromControl(delgrid);
            Point ptpos = GetCellPosition(position);
            // Then find the screen position of the actual cell
            // and add it to the grid position
            if (fCellUI != null)
            {
                ptpos.X = ptpos.X + fCellUI.RenderedRect.Left;
                ptpos.Y = ptpos.Y + fCellUI.RenderedRect.Top;
            }

            // The scroll target is the cell's top-left corner: the grid's offset in the table plus
            // the cell's RenderedRect position within that grid.
            this.AutoScrollPosition = ptpos;
        }

        /// <summary>
        /// AppendApplicationContextMenu
        /// Method was introduced so the MatrixGridDisplayDialog could
        /// append its Zoom in and Zoom out to the existing context menu
        /// that is already populated on each MatrixGridCtrl
        /// </summary>
        public void AppendApplicationContextMenu(ContextMenuStrip strip)
        {
            // The strip is merged into contextMenuStrip1 so that grids created later get it, and
            // it is appended directly to the existing grids.
            MergeContextMenus(contextMenuStrip1, strip);
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.MatrixCtrl.AppendToApplicationContextMenu(strip);
                }
            }
        }
        /// <summary>
        ///    Copies a context menu strip - if items have tags that are ContextCellItems then
        /// makes a copy
        /// </summary>
        /// <param name="target">This will get the new items</param>
        /// <param name="source">The source to copy the items from</param>
        private void MergeContextMenus(ContextMenuStrip target, ContextMenuStrip source)
        {
            // An empty source adds nothing, not even a separator.
            if (source.Items.Count == 0)
                return;

            // A separator divides the merged items from those already present. An empty target
            // gets none, so the menu never starts with a separator.
            if (target.Items.Count > 0)
                target.Items.Add(new ToolStripSeparator());

            // Items are copied rather than moved because a ToolStripItem belongs to one ToolStrip
            // at a time, and adding the original here would take it out of the source strip. Only
            // the text and image of top-level menu items are copied. Separators become new
            // separators, and any other item type is skipped.
            foreach (ToolStripItem item in source.Items)
            {
                ToolStripMenuItem menu = item as ToolStripMenuItem;
                if (menu == null)
                {
                    if (item is ToolStripSeparator)
                        target.Items.Add(new ToolStripSeparator());
                    continue;
                }
                ToolStripMenuItem newmenu = new ToolStripMenuItem();
                newmenu.Text = menu.Text;
                newmenu.Image = menu.Image;
                // The copy keeps the source item in Tag so DefaultClickEventHandler can forward
                // the click with PerformClick, which runs the source item's own handlers.
                newmenu.Tag = item;
                newmenu.Click += new EventHandler(DefaultClickEventHandler);
                target.Items.Add(newmenu);
            }
        }
        private void DefaultClickEventHandler(object sender, EventArgs e)
        {
            // Only items made by MergeContextMenus carry a ToolStripItem in Tag; for any other
            // sender this does nothing.
            ToolStripItem item = ((ToolStripItem)sender).Tag as ToolStripItem;
            if (item != null)
                item.PerformClick();
        }

        /// <summary>
        /// DEPRECATED - will be removed Need to use the GridLayout for any info on MatrixCtrl
        /// </summary>
        private MatrixGridCtrl matrixctrl
        {
            // The loop returns on its first pass, so this is the first grid's control, or null
            // when there are no grids. Every member that forwards through it reads and writes only
            // the first grid. Apart from the MatrixSize getter and the ColumnNames accessors, they
            // throw NullReferenceException when no grid exists.
            get
            {
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    GridLayout grid = (GridLayout)arMatrixGrids[i];
                    return grid.MatrixCtrl;
                }
                return null;
            }
        }

        /// <summary>
        /// Property matrixgrid
        ///
        /// Returns the left GridLayout in the shown on the screen.  This
        /// is used to sync multiple grids for panning and zooming.
        ///
        /// </summary>
        private GridLayout matrixgrid
        {
            get
            {
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    GridLayout grid = (GridLayout)arMatrixGrids[i];
                    return grid;
                }
                return null;
            }
        }

        /// <summary>
        /// Property Zoom
        /// </summary>
        public int Zoom
        {
            get { return zoom; }
            // The value is only stored, and existing grids keep their zoom. IncrementZoom,
            // DecrementZoom, FitToWidth and FitToHeight write it back from the grids.
            set { zoom = value; }
        }

        private int maxZoom = 10;
        /// <summary>
        /// Property MaxZoom
        /// </summary>
        public int MaxZoom
        {
            // Like Zoom, this reaches grids only when they are created.
            get { return maxZoom; }
            set { maxZoom = value; }
        }

        private Size baseCellSize = new Size(2, 2);
        private Size baseCellTextSize = new Size(2, 2);

        /// <summary>
        /// Property BaseCellSize
        /// Property Get/Set for the base cell size in the MatrixGridCtrl
        /// </summary>
        public System.Drawing.Size BaseCellSize
        {
            get { return baseCellSize; }
            set
            {
                baseCellSize = value;
                // Setting the base size also resets CellSize to it. Both reach grids only when the
                // grids are next created.
                CellSize = baseCellSize;
            }
        }
        /// <summary>
        /// Property BaseCellTextSize
        /// Property Get/Set for the base cell text size in the MatrixGridCtrl
        /// </summary>
        public System.Drawing.Size BaseCellTextSize
        {
            get { return baseCellTextSize; }
            set { baseCellTextSize = value; }
        }

        private bool drawGridLines = true;
        /// <summary>
        /// Property DrawGridLines
        /// </summary>
        public bool DrawGridLines
        {
            get { return drawGridLines; }
            set
            {
                // Applied to existing grids now and stored for grids created later.
                drawGridLines = value;
                foreach (GridLayout grid in arMatrixGrids)
                {
                    grid.MatrixCtrl.DrawGridLines = drawGridLines;
                }
            }
        }

        public System.Collections.Generic.List<int> OrderedCols
        {
            get { return matrixctrl.OrderedCols; }
            set { matrixctrl.OrderedCols = value; }
        }
        public System.Collections.Generic.List<int> OrderedRows
        {
            get { return matrixctrl.OrderedRows; }
            set { matrixctrl.OrderedRows = value; }
        }

        public void AddEventHubContextItems(DataTree menuItems)
        {
            matrixctrl.AddEventHubContextItems(menuItems);
        }

        /// <summary>
        /// Clears the application context menu
        /// Using this call will ensure that all grid layout controls get their context menu
        /// cleared
        /// </summary>
        public void ClearApplicationContextMenu()
        {
            // Clear out this menu
            contextMenuStrip1.Items.Clear();
            // The shared strip is cleared as well, so grids created after this start with an empty
            // application menu.
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.MatrixCtrl.ClearApplicationContextMenu();
                }
            }
        }


        public void AppendToApplicationContextMenu(ContextMenuStrip strip)
        {
            // Unlike AppendApplicationContextMenu, this reaches only existing grids, so grids
            // built later will not have the strip.
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.MatrixCtrl.AppendToApplicationContextMenu(strip);
                }
            }
        }

        /// <summary>
        /// Property UseOrderedCols
        /// </summary>
        public bool UseOrderedCols
        {
            get { return matrixctrl.UseOrderedCols; }
            set { matrixctrl.UseOrderedCols = value; }
        }
        /// <summary>
        /// Property UseOrderedRows
        /// </summary>
        public bool UseOrderedRows
        {
            get { return matrixctrl.UseOrderedRows; }
            set { matrixctrl.UseOrderedRows = value; }
        }

        /// <summary>
        /// Property DrawMatrixSize
        /// Size of matrix using DrawColumnOrder and DrawRowOrder
        /// </summary>
        public Size DrawMatrixSize
        {
            get { return matrixctrl.DrawMatrixSize; }
        }

        /// <summary>
        /// Property MatrixSize
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size MatrixSize
        {
            get
            {
                if (matrixctrl == null)
                    return new Size(0, 0);
                return matrixctrl.MatrixSize;
            }
            set { matrixctrl.MatrixSize = value; }
        }

        /// <summary>
        /// Method InitMatrixArray,
        /// Initializes the matrix using the columns, rows specified
        /// It creates columns x rows in size.
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="rows"></param>
        public void InitMatrixArray(int columns, int rows)
        {
            // Forwards to the first grid only, so at least one grid must exist.
            matrixctrl.InitMatrixArray(columns, rows);
        }

        /// <summary>
        /// Method SetColorTableFromGenerator
        /// Instantiates a set of ColorLookup for each range that the
        /// generator is responsible for. A lookup table is setup for each
        /// unique key of the generator.
        /// </summary>
        /// <param name="table"></param>
        public void SetColorTableFromGenerator(ColorLookupTableGenerator table)
        {
            foreach (GridLayout layout in arMatrixGrids)
            {
                layout.MatrixCtrl.SetColorTableFromGenerator(table);
            }
        }

        public void InvalidateAllCells()
        {
            foreach (GridLayout layout in arMatrixGrids)
            {
                layout.MatrixCtrl.InvalidateAllCells();
            }
        }

        public float ValidDataRangeMin
        {
            get { return matrixctrl.ValidDataRangeMin; }
            set { matrixctrl.ValidDataRangeMin = value; }
        }

        public float ValidDataRangeMax
        {
            get { return matrixctrl.ValidDataRangeMax; }
            set { matrixctrl.ValidDataRangeMax = value; }
        }

        public void SetCell(int col, int row, MatrixCell cell)
        {}

        /// <summary>
        /// Sets the string used to reserve space for the cell text during rendering,
        /// sets it in the MatrixCtrl that is used to draw the matrix
        /// </summary>
        public void SetCellTextFitString(string str)
        {
            foreach (GridLayout layout in arMatrixGrids)
            {
                layout.MatrixCtrl.SetCellTextFitString(str);
            }
        }

        /// <summary>
        /// Methods SelectCellsByTag
        /// Searches the cells for a cell with the matching Tag and including the Tag assigned to the MatrixCell
        /// and TagNumber flag specifiying one or more.
        /// </summary>
        public int SelectCellsByTag(object Tag, MatrixCell.TagNumber tagnumber)
        {
            // The count is the sum over all grids.
            int numcells = 0;
            foreach (GridLayout layout in arMatrixGrids)
            {
                numcells += layout.MatrixCtrl.SelectCellsByTag(Tag, tagnumber);
            }
            return numcells;
        }


        /// <summary>
        /// Property BackgroundBrush
        /// </summary>
        public Brush BackgroundBrush
        {
            get { return matrixctrl.BackgroundBrush; }
            set { matrixctrl.BackgroundBrush = value; }
        }

        /// <summary>
        /// Method UpdateCellColor
        /// The MatrixCellUI's color has been updated via the HighLevelCell's display color property
        /// This routine will now re-color the graphics of this MatrixCellUI to match the
        /// color.
        /// </summary>
        /// <param name="cellUI"> The MatrixCellUI to update the color of.</param>
        public void UpdateCellColor(MatrixCellUI cellUI)
        {
            // Update the UI for this cell and invalidate this cell if needed only
            // Tell all grids to update the color
            foreach (GridLayout layout in arMatrixGrids)
            {
                layout.MatrixCtrl.UpdateCellColor(cellUI);
            }
        }

        /// <summary>
        /// Property TableGenerator
        /// </summary>
        public ColorLookupTableGenerator TableGenerator
        {
            get { return matrixctrl.TableGenerator; }
        }

        /// <summary>
        /// Method GetColorLookup
        /// </summary>
        /// <param name="key"> Unique integer specifying identifying the ColorLookup</param>
        /// <returns> A ColorLookup</returns>
        public ColorLookup GetColorLookup(int key)
        {
            return matrixctrl.GetColorLookup(key);
        }
        /// <summary>
        /// Method GetValueArray
        /// Returns the results of the values of each cell
        /// </summary>
        /// <returns></returns>
        public ArrayList GetValueArray()
        {
            ArrayList valueArray = new ArrayList();
            foreach (GridLayout layout in arMatrixGrids)
            {
                // Values are concatenated grid by grid in arMatrixGrids order, which is column by
                // column over the table.
                valueArray.AddRange(layout.MatrixCtrl.GetValueArray());
            }
            return valueArray;
        }

        private Color gridlinescolor = Color.Black;
        /// <summary>
        /// Property GridLineColor
        /// Grid line draw color for grid cell display.
        /// </summary>
        public Color GridLineColor
        {
            get { return gridlinescolor; }
            set
            {
                gridlinescolor = value;
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    ((GridLayout)arMatrixGrids[i]).MatrixCtrl.GridLineColor = gridlinescolor;
                }
                this.Refresh();
            }
        }

        private Color selectbordercolor = Color.FromArgb(255, 0, 0, 255);
        /// <summary>
        /// Property SelectBorderColor
        /// Selected cell border (outline) color displayed when a cell is selected or multiple cells selected.
        /// </summary>
        public Color SelectBorderColor
        {
            get { return selectbordercolor; }
            set
            {
                selectbordercolor = value;
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    ((GridLayout)arMatrixGrids[i]).MatrixCtrl.SelectBorderColor = selectbordercolor;
                }
                this.Refresh();
            }
        }

        /// <summary>
        /// Method InColorLookupDiscreteMode
        /// See if the color table is discrete mode and not a range sample set ( same as
        /// SetColorCode in matrix grid in mt2)
        /// </summary>
        /// <returns> True if the color table is discrete similar setting as SetColorCode in Matrix grid based mt2 - discrete means it is not part of a uniform mapping</returns>
        public bool IsColorLookupDiscrete()
        {
            return matrixctrl.IsColorLookupDiscrete();
        }




        /// <summary>
        /// GetCellUI
        /// Resolves a high level cell to the MatrixCellUI, searches the grids to locate the CellUI
        /// </summary>
        /// <param name="cell"> The cell to locate</param>
        /// <returns> Returns the MatrixCellUI or null if failed to locate</returns>
        public MatrixCellUI GetCellUI(MatrixCell cell)
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    MatrixCellUI cellui = grid.MatrixCtrl.GetCellUI(cell);
                    if (cellui != null)
                        return cellui;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the MatrixCellUI at the given column and row.
        /// </summary>
        /// <param name="col"> 0-based column index</param>
        /// <param name="row"> 0-based row index</param>
        /// <returns> Returns the cell or null if not found</returns>
        public MatrixCellUI GetCell(int col, int row)
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    // col and row are cell coordinates within one grid, so the first grid that has
                    // that position answers.
                    MatrixCellUI cellui = grid.MatrixCtrl.GetCell(col, row);
                    if (cellui != null)
                        return cellui;
                }
            }
            return null;
        }

        /// <summary>
        /// Method SelectCells
        /// Select the specified cells by setting the Boolean Selected property = true on the MatrixCell
        /// Then calling invalidates on the cells which have been selected to re-draw them.
        /// The cells passed in as cells are of type MatrixCell, the selection property
        /// pointer should be an array of type MatrixCellUI.  This is because the Selection
        /// property is used for graphical tracking of which cells have been selected by the user.
        /// </summary>
        /// <param name="cells"></param>
        public void SelectCells(ArrayList cells)
        {
            if (cells == null)
                return;

            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.MatrixCtrl.SelectCells(cells);
                }
            }
        }

        /// <summary>
        /// Method SelectCell
        /// Called to select a given cell pointed to by the MatrixCell in the first grid that contains it.
        /// </summary>
        /// <param name="cell"></param>
        public bool SelectCell(MatrixCell cell)
        {
            // Select the cell in one of the matrixgrid
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    // Stops at the first grid that reports the cell selected; later grids are not
                    // asked.
                    bool bselected = grid.MatrixCtrl.SelectCell(cell);
                    if (bselected)
                        return bselected;
                }
            }
            return false;
        }

        /// <summary>
        /// Get/Set ColumnNames
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Collections.Hashtable ColumnNames
        {
            get
            {
                if (matrixctrl == null)
                    return new Hashtable();
                return matrixctrl.ColumnNames;
            }
            set
            {
                if (matrixctrl != null)
                    matrixctrl.ColumnNames = value;
            }
        }

        /// <summary>
        /// Get/Set RowNames
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Collections.Hashtable RowNames
        {
            get { return matrixctrl.RowNames; }
            set { matrixctrl.RowNames = value; }
        }

        /// <summary>
        /// Method ResetColorTable
        /// Clears the color codes array and calls invalidate to re-draw everything.
        /// </summary>
        public void ResetColorTable()
        {
            foreach (GridLayout layout in arMatrixGrids)
            {
                layout.MatrixCtrl.ResetColorTable();
            }
        }

        /// <summary>
        /// Property Selection
        /// </summary>
        public ArrayList Selection
        {
            get
            {
                ArrayList selection = new ArrayList();
                foreach (GridLayout layout in arMatrixGrids)
                {
                    // Holds MatrixCellUI objects from every grid in arMatrixGrids order;
                    // GetSelection returns the MatrixCell objects instead.
                    selection.AddRange(layout.MatrixCtrl.Selection);
                }
                return selection;
            }
        }

        /// <summary>
        /// Property ColorCodes
        /// </summary>
        public Hashtable ColorCodes
        {
            get { return matrixctrl.ColorCodes; }
        }

        /// <summary>
        /// Method SetColorLookup
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetColorLookup(int key, ColorLookup value)
        {
            foreach (GridLayout layout in arMatrixGrids)
            {
                layout.MatrixCtrl.SetColorLookup(key, value);
            }
        }

        /// <summary>
        /// Method SaveColorTable
        /// Serializes the colortable and saves it to the the file specified by the strFileName
        /// </summary>
        /// <param name="strFileName"> The full file name path to the file to serialize (save) the color table to.</param>
        public bool SaveColorTableGenerator(string strFileName)
        {
            return matrixctrl.SaveColorTableGenerator(strFileName);
        }


        private Color selectbordercolor2 = Color.FromArgb(255, 0, 0, 255);
        /// <summary>
        /// Property SelectBorderColor2
        /// </summary>
        /// <returns> Current select border color (default is bright blue), this is
        /// separate from SelectBorderColor which is the matrix grid's selection
        /// border.  One is used bySuperMatrix (this is SelectBorderColor2.)
        /// </returns>
        public Color SelectBorderColor2
        {
            get { return selectbordercolor2; }
            set
            {
                // Kept separate from SelectBorderColor and applied to existing grids only;
                // InitMatrixGrids does not pass it to new grids.
                selectbordercolor2 = value;
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    ((GridLayout)arMatrixGrids[i]).MatrixCtrl.SelectBorderColor2 = selectbordercolor2;
                }
                this.Refresh();
            }
        }

        private bool showCellText;
        /// <summary>
        /// Property ShowCellText
        /// </summary>
        public bool ShowCellText
        {
            get { return showCellText; }
            set
            {
                showCellText = value;
                foreach (GridLayout layout in arMatrixGrids)
                {
                    layout.MatrixCtrl.ShowCellText = showCellText;
                }
            }
        }


        /// <summary>
        /// Method Clear
        /// Clears the selection of this grid and all the contained
        /// grids.
        /// </summary>
        public void ClearSelection()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.MatrixCtrl.ClearSelection();
                    // Clears both the cell selection and the grid-level Selected flag of every
                    // grid.
                    grid.MatrixGrid.Selected = false;
                    grid.MatrixGrid.Invalidate();
                }
            }
        }

        /// <summary>
        /// Method Clear
        /// Clears the selection of this grid and all the contained
        /// grids.
        /// </summary>
        public void ClearSelection(bool bAdvise)
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    // bAdvise is only passed through to each grid's control.
                    grid.MatrixCtrl.ClearSelection(bAdvise);
                    grid.MatrixGrid.Selected = false;
                    grid.MatrixGrid.Invalidate();
                }
            }
        }

        /// <summary>
        /// Method IncrementZoom
        /// Zooms into the grid - re-centers the cells and fits the matrixgrid panel
        /// for this cell control
        /// </summary>
        public void IncrementZoom()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.IncrementZoom();
                    // Grids zoom independently, and the stored zoom ends as the last grid's value.
                    // Grids created by a later rebuild start from that value.
                    zoom = grid.MatrixCtrl.Zoom;
                }
            }
            // Grids may report new title sizes after zooming, so the titles are equalised again.
            SyncGridTitleSizes();
        }

        /// <summary>
        /// Method DecrementZoom
        /// Zooms out of the grid - re-centers the cells and fits the matrixgrid panel
        /// for this cell control
        /// </summary>
        public void DecrementZoom()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.DecrementZoom();
                    zoom = grid.MatrixCtrl.Zoom;
                }
            }
            SyncGridTitleSizes();
        }

        /// <summary>
        /// GetBitmap
        /// </summary>
        /// <returns> The bitmap created. </returns>
        public Bitmap GetBitmapFromScreen()
        {
            Bitmap bitmap;
            Rectangle selectionrect = new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
            // The 24bpp format has no alpha channel.
            bitmap = new Bitmap(selectionrect.Width, selectionrect.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // Captures only an image the size of the client area; GetFullBitmap builds an image
            // from every grid instead.
            this.DrawToBitmap(bitmap, this.ClientRectangle);
            return bitmap;
        }

        /// <summary>
        /// Method SetZoomScale
        /// Designed to: 'callback to matrix models, and set the matrix model zoom scale.
        /// This also calls re-center the cell matrix and then re-center all the grids.
        /// </summary>
        /// <param name="zoom"></param>
        public void SetZoomScale(int zoom)
        {
            if (matrixctrl == null)
                return;
            // Only the first grid's control is rescaled; the headers of every grid are then laid
            // out again.
            matrixctrl.ZoomScale(zoom);
            LayoutHeaders();
        }

        public void AutoFit()
        {
            // A client area wider than it is tall fits to width. A square or taller area fits to
            // height.
            if (this.ClientRectangle.Width > this.ClientRectangle.Height)
            {
                this.FitToWidth();
            }
            else
            {
                this.FitToHeight();
            }
        }
        private void SuspendGridDrawing(bool suspend)
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                }
            }
        }
        /// <summary>
        /// Method FitToWidth , fits the entire matrix to the passed in width.
        /// </summary>
        public void FitToWidth()
        {
            // Guards the division below. A zero column count can come from CreateGridMatrix(Size).
            if (this.numberOfColumns <= 0)
                return;

            // Each table column gets an equal, truncated share of the client width less
            // AutoScrollMargin.Width. For example, a width of 1010 with a margin of 0 and 2
            // columns gives 505 per grid. Each grid picks its own zoom, and zoom ends up as the
            // last grid's value.
            int newwidth1 = ((this.ClientRectangle.Width - AutoScrollMargin.Width) / this.numberOfColumns);
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.FitToWidth(newwidth1);
                    zoom = grid.MatrixCtrl.Zoom;
                }
            }
            SyncGridTitleSizes();
            this.LayoutHeaders();
        }
        /// <summary>
        /// Method FitToHeight , fits the entire matrix to the passed in height.
        /// </summary>
        public void FitToHeight()
        {
            // Guards the division below. Zero rows result from NumberOfGrids being 0 or from
            // CreateGridMatrix(Size).
            if (this.numberOfRows <= 0)
                return;
            // Unlike FitToWidth, no margin is taken off: a height of 900 with 3 rows gives 300 per
            // grid.
            int newheight = this.ClientRectangle.Height / this.numberOfRows;
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                if (grid != null)
                {
                    grid.FitToHeight(newheight);
                    zoom = grid.MatrixCtrl.Zoom;
                }
            }
            SyncGridTitleSizes();
            this.LayoutHeaders();
        }
        /// <summary>
        /// CenterViewOnCell
        /// This method computes the next block location (within the tablelayoutpanel)
        /// of the grid and then gets the Point (ptpos)
        /// Adds the cells local x,y to that position to get the actual screen position of the
        /// cell.  This is set as the AutoScrollPosition of the parent (this) scrollpanel;
        /// </summary>
        /// <param name="cellui">Cell to center the panel on</param>
        public void CenterViewOnCell(MatrixCellUI cellui)
        {
            this.CenterViewOnCell(cellui.Cell);
        }

        public void EnsureCellVisible(MatrixCellUI cellui)
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                grid.MatrixGrid.EnsureCellVisible(cellui);
            }
        }
        /// <summary>
        /// SetHeaderMinSize
        /// </summary>
        /// <param name="str"> Sets length of header width to the string (so all are the same size)</param>
        public void SetHeaderMinSize(string str)
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                grid.SetHeaderMinSize(str);
            }
        }
        /// <summary>
        /// Refreshes each grid with new settings, etc... (used for refreshing after each Edit-level undo to redraw whole thing)
        /// </summary>
        public void RefreshGrid()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                grid.RefreshGrid();
            }
        }

        /// <summary>
        /// DoubleBuffer assignments
        /// </summary>
        public void DisableDoubleBufferDrawing()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                grid.MatrixGrid.DisableDoubleBufferDrawing();
            }
        }
        public void EnableDoubleBufferDrawing()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                GridLayout grid = (GridLayout)arMatrixGrids[i];
                grid.MatrixGrid.EnableDoubleBufferDrawing();
            }
        }


        /// <summary>
        /// Method GetBitmap
        /// </summary>
        /// <param name="bHideSelection"></param>
        /// <returns></returns>
        public Bitmap GetBitmap(bool bHideSelection)
        {
            return GetBitmap(this.ClientRectangle.Width, bHideSelection);
        }

        public MatrixCellUI GetCellUnderMouse()
        {
            MatrixGridCtrl mmat = matrixctrl;
            if (mmat == null)
                return null;

            return null;
        }


        private bool showHeaderLabels = false;
        public bool ShowHeaderLabels
        {
            get { return showHeaderLabels; }
            set
            {
                showHeaderLabels = value;

                // Tell all grids to show header labels
                for (int i = 0; i < arMatrixGrids.Count; i++)
                {
                    GridLayout grid = (GridLayout)arMatrixGrids[i];
                    grid.ShowHeaderLabels = value;
                }
            }
        }

        private bool autoFitHeaders = false;
        public bool AutoFitHeaders
        {
            get { return autoFitHeaders; }
            set { autoFitHeaders = value; }
        }

        /// <summary>
        /// Method LayoutHeaders
        /// Called by the MatrixGridDisplay to re-layout the column and row
        /// headers when the Matrix scale has changed - the matrix grid
        /// gets updated width to match the new matrix scaling.
        /// </summary>
        public void LayoutHeaders()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
                ((GridLayout)arMatrixGrids[i]).LayoutHeaders();
        }

        /// <summary>
        /// Method ClearColorCodes
        /// Clears the color table of the cell text codes used to determine the format of
        /// the text codes.  Called before applying other color table formats.
        /// </summary>
        public void ClearColorCodes()
        {
            for (int i = 0; i < arMatrixGrids.Count; i++)
            {
                ((GridLayout)arMatrixGrids[i]).MatrixCtrl.ColorCodes.Clear();
            }
        }

        #region GUI support code
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.AutoScrollMargin = new System.Drawing.Size(200, 0);
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(0, 0);
            this.tableLayoutPanel1.TabIndex = 0;
            //
            // contextMenuStrip1
            //
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(153, 26);
            //
            // MatrixMultiGrid
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.Name = "MatrixMultiGrid";
            this.Size = new System.Drawing.Size(76, 55);
            this.Load += new System.EventHandler(this.MatrixMultiGrid_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #endregion
    }
}

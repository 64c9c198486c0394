/*
 * Displays a MatrixGridCtrl in a scrollable WinForms user control and turns mouse and keyboard
 * input into hit tests, hot-tracking and selection on that controller, raising events for host
 * code. Client coordinates become grid coordinates by subtracting AutoScrollPosition (GridPoint),
 * and drawing applies the opposite offset with TranslateTransform. PostMessage, the
 * IMatrixGridCtrlListener member, reacts to controller messages by redrawing, recomputing the
 * scroll range or scrolling. The control then pushes its scroll position and visible area back
 * into the controller. When Selectable is true, a click selects the whole control; otherwise
 * clicks and drags select cells. Right-clicks show a context menu rebuilt from copied items.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Pelmemex.VelnoRia.MatrixUI
{
    public partial class MatrixGrid : UserControl, IMatrixGridCtrlListener
    {
        /// <summary>
        /// Controller that does hit testing, selection state and drawing; the mouse handlers use it
        /// without a null check, so it is expected to be assigned before the control receives mouse
        /// input.
        /// </summary>
        protected MatrixGridCtrl gridctrl = null;

        /// <summary>
        /// Set by MouseDown when the press lands on a cell; cleared by MouseUp, or by MouseMove
        /// when the pointer has not moved since the press.
        /// </summary>
        protected bool bDragSelecting = false;
        protected bool bMouseButtonDown = false;

        private Color colorSelected = Color.LightGreen;
        /// <summary>
        /// When true, clicks select the control itself (GridClicked, border drawing) and cell
        /// selection, drag selection and arrow-key navigation are all bypassed.
        /// </summary>
        private bool isSelectable = false;
        private bool isSelected = false;
        private bool bDrawSelection = true;

        /// <summary>
        /// Extra scroll range added past the grid's calculated size in UpdateAutoScroll, so the
        /// user can scroll 20 pixels beyond the last row and column.
        /// </summary>
        public Size AutoScrollMargin = new Size(20, 20);
        /// <summary>
        /// Checked only by the WM_PAINT path (background and Paint handler); the direct DrawGrid
        /// path still draws while this is set.
        /// </summary>
        private bool suspendDrawing = false;
        public MatrixGrid()
        {
            InitializeComponent();
            // All drawing happens in WM_PAINT into an off-screen buffer, so erase and paint do not
            // flicker separately.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        /// <summary>
        /// The style flag and the DoubleBuffered property are changed together so both report the
        /// same state.
        /// </summary>
        public void DisableDoubleBufferDrawing()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            this.DoubleBuffered = false;
        }
        public void EnableDoubleBufferDrawing()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.DoubleBuffered = true;
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {           
            // Skipping the erase while suspended leaves the previous image on screen instead of
            // blanking it.
            if (suspendDrawing)
                return;
            base.OnPaintBackground(e);
        }
        public bool SuspendDrawing
        {
            get
            {
                return suspendDrawing;
            }

            set
            {
                suspendDrawing = value;
            }
        }
        public override Size GetPreferredSize(Size proposedSize)
        {
            if (gridctrl == null)
                return base.GetPreferredSize(proposedSize);
            // With a controller attached, the preferred size is the full grid size, ignoring the
            // proposed size.
            return gridctrl.CalculateSize();
        }
        /// <summary>
        /// Repaints only what WM_PAINT asked for: the dirty area is mapped into grid coordinates
        /// and handed to the controller before the whole grid is drawn with the scroll offset
        /// applied.
        /// </summary>
        private void MatrixGrid_Paint(object sender, PaintEventArgs e)
        {
            if(suspendDrawing)
                return;
            Graphics g = e.Graphics;
            if (gridctrl == null) return;
            Rectangle rectClip = new Rectangle(e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Width, e.ClipRectangle.Height);
            // AutoScrollPosition is zero or negative; scrolled 100 pixels right it is (-100,0), so
            // client x=0 maps to grid x=100.
            rectClip.Offset(-this.AutoScrollPosition.X, -this.AutoScrollPosition.Y);
            gridctrl.InvalidateCells(rectClip);

            // Shifts drawing by the same negative offset, so grid x=100 lands at client x=0.
            g.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
            gridctrl.DrawGrid(g);

            // draw control selection
            if (isSelected == true && bDrawSelection)
            {
                // The rectangle is one pixel smaller in width and height so its right and bottom
                // edges fall inside the client area.
                Pen p = new Pen(colorSelected, 2);
                g.DrawRectangle(p, new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Top,
                    this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
                p.Dispose();
            }
        }
        /// <summary>
        /// Immediate redraw outside WM_PAINT, used after input and controller messages; it draws
        /// with its own Graphics, does not mark any clip area on the controller and ignores
        /// SuspendDrawing.
        /// </summary>
        private void DrawGrid()
        {
            if (gridctrl == null) return;
            Graphics g = this.CreateGraphics();
            g.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
            gridctrl.DrawGrid(g);

            // draw control selection
            if (isSelected == true && bDrawSelection)
            {
                Pen p = new Pen(colorSelected, 2);
                g.DrawRectangle(p, new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Top,
                    this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
                p.Dispose();
            }
            g.Dispose();

            this.Validate(false);
            // Processes any pending paint messages now rather than waiting for the message loop.
            this.Update();
        }

        private void MatrixGrid_VisibleChanged(object sender, EventArgs e)
        {
        }

        private void MatrixGrid_Scroll(object sender, ScrollEventArgs e)
        {
            // Paints the area exposed by the scroll at once.
            this.Update();
        }

        /// <summary>
        /// Raised by MouseMove with the cell under the pointer, which is null over empty space, and
        /// by MouseLeave with both the cell and the mouse arguments null; handlers must allow both
        /// nulls.
        /// </summary>
        public event CellHotTrackedEventHandler CellHotTracked;

        public class CellHotTrackedEventArgs : EventArgs
        {
            public MatrixCellUI HitCell;
            public MouseEventArgs mouseEvents;
        }
        public delegate void CellHotTrackedEventHandler(object sender, CellHotTrackedEventArgs e);
        public virtual void OnCellHotTracked(MatrixCellUI well, MouseEventArgs  e)
        {
            CellHotTrackedEventArgs evt = new CellHotTrackedEventArgs();
            evt.HitCell = well;
            evt.mouseEvents = e;
            if (CellHotTracked != null)  // fire the event if its connected
                CellHotTracked(this, evt);
        }

        /// <summary>
        /// Raised from MouseClick in cell mode, after the clicked cell's selection has been
        /// updated.
        /// </summary>
        public event CellClickedEventHandler CellClicked;

        public class CellClickedEventArgs : EventArgs
        {
            public MatrixCellUI CellClicked;
            public MouseEventArgs mouseEvents;
        }
        public delegate void CellClickedEventHandler(object sender, CellClickedEventArgs e);
        public virtual void OnCellClickedTracked(MatrixCellUI well, MouseEventArgs e)
        {
            CellClickedEventArgs evt = new CellClickedEventArgs();
            evt.CellClicked = well;
            evt.mouseEvents = e;
            if (CellClicked != null)  
                CellClicked(this, evt);
        }
        
        /// <summary>
        /// Raised only in Selectable mode, after the control's own selected state has changed.
        /// </summary>
        public event GridClickedEventHandler GridClicked;
        public class GridClickedEventArgs : EventArgs
        {
            public MatrixGrid GridClicked;      // deprecated.  Redundant to sender
            public MouseEventArgs mouseEvents;
        }
        public delegate void GridClickedEventHandler(object sender, GridClickedEventArgs e);
        public virtual void OnGridClicked(MouseEventArgs e)
        {
            GridClickedEventArgs evt = new GridClickedEventArgs();
            evt.GridClicked = this;   // deprecated
            evt.mouseEvents = e;
            if (GridClicked != null)  
                GridClicked(this, evt);
        }

        public MatrixGridCtrl GridCtrl
        {
            set 
            {
                // The scroll range is recomputed at once from the new controller's size, or from
                // the client size when it is null.
                gridctrl = value;
                UpdateAutoScroll();
            } 
            get
            {
                return gridctrl;
            }
        }
        
        public Color SelectedColor
        {
            get { return colorSelected; }
            set { colorSelected = value; }
        }
        public bool Selectable
        {
            get { return isSelectable; }
            set { isSelectable = value; }
        }
        public bool Selected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // Refresh repaints synchronously so the selection border appears or disappears
                // immediately.
                this.Refresh();
            }
        }
        public bool DrawSelection
        {
            get { return bDrawSelection; }
            set { bDrawSelection = value; }
        }
        
        /// <summary>
        /// Converts a client point to grid coordinates; with AutoScrollPosition (-50,-30) the
        /// client point (10,10) becomes (60,40).
        /// </summary>
        public Point GridPoint(Point ptMouse)
        {
            Point ptClick;
            Point ptAutoScroll;
            Point ptFinal;
            try
            {
                ptClick = new Point(ptMouse.X, ptMouse.Y);
                ptAutoScroll = new Point(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
                ptFinal = new Point(ptClick.X - ptAutoScroll.X, ptClick.Y - ptAutoScroll.Y);
            }
            catch { return ptMouse; }
            return ptFinal;
        }
        /// <summary>
        /// Cell under the last right-click in cell mode; reset at the start of every click, so the
        /// Select Row and Select Column items act on the most recently right-clicked cell or do
        /// nothing.
        /// </summary>
        private MatrixCellUI rightClickAnchor = null;
        /// <summary>
        /// Handles a click in one of two modes: control selection when Selectable, otherwise cell
        /// selection at the clicked grid point, with a rebuilt context menu on right-click.
        /// </summary>
        private void MatrixGrid_MouseClick(object sender, MouseEventArgs e)
        {
            rightClickAnchor = null;
            // this is a control selection
            if (isSelectable)
            {
                // set the control's selected state
                if (Control.ModifierKeys == Keys.Control)
                    Selected = !Selected;   // ctrl toggles selection
                else
                    Selected = true;        // all others mouse up will select the control

                OnGridClicked(e);
                // In control mode only the controller's application items are offered, and no menu
                // is shown if it has none.
                if (e.Button == MouseButtons.Right)
                {
                    contextMenuMerged.Items.Clear();
                    if (gridctrl.ContextMenuApplication.Items.Count > 0)
                    {
                        MergeContextMenus(contextMenuMerged, gridctrl.ContextMenuApplication);
                        contextMenuMerged.Show(Control.MousePosition);
                    }
                }
                return;
            }

            // this is a grid selection
            Point ptGridClick = GridPoint(e.Location);
            MatrixCellUI HitCell = gridctrl.HitTest(ptGridClick);
            // A click is ignored while a drag selection is still pending, so the mouse-up that
            // ends a drag does not also select a single cell.
            if (HitCell != null && gridctrl.DragSelection.Count == 0)  // ignore clicks in the drag selection
            {
                // A right-click on an already selected cell keeps the current selection, so the
                // menu acts on it; any other click selects the hit cell.
                if (e.Button != MouseButtons.Right || !HitCell.Selected)  // dont allow for soft selection with right clicks
                {
                    // update selection
                    gridctrl.Select(HitCell, Control.ModifierKeys == Keys.Control);
                    OnCellClickedTracked(HitCell, e);
                    DrawGrid();
                }
                if (e.Button == MouseButtons.Right)
                {
                    rightClickAnchor = HitCell;
                    // The menu is rebuilt on each right-click: the row and column items first,
                    // then a separator and the application items if there are any.
                    contextMenuMerged.Items.Clear();
                    // merge the context menus
                    MergeContextMenus(contextMenuMerged, this.contextMenuMatrixCell);                                   
                    if (gridctrl.ContextMenuApplication.Items.Count > 0)
                        MergeContextMenus(contextMenuMerged, gridctrl.ContextMenuApplication);

                    contextMenuMerged.Show(Control.MousePosition);

                }

            }

        }
        /// <summary>
        /// Screen position of the last press on a cell, or (0,0) when the press missed; MouseMove
        /// compares it to detect that the pointer has not moved.
        /// </summary>
        private Point ptMouseDownScreenMousePosition = new Point(0, 0);

        /// <summary>
        /// Anchors a possible drag selection at the pressed cell; presses in control mode or over
        /// empty space start nothing.
        /// </summary>
        private void MatrixGrid_MouseDown(object sender, MouseEventArgs e)
        {
            // must not be a selectable control
            if (isSelectable)
                return;

            ptMouseDownScreenMousePosition = new Point(0, 0);

            // enable drag selection
            Point ptClick = GridPoint(e.Location);
            MatrixCellUI HitCell = gridctrl.HitTest(ptClick);

            if (HitCell != null)
            {
                bDragSelecting = true;
                gridctrl.SelectionAnchor = HitCell;
                ptMouseDownScreenMousePosition = Control.MousePosition;
            }
        }

        /// <summary>
        /// Commits only when the drag actually added cells; the drag flag is cleared either way.
        /// </summary>
        private void MatrixGrid_MouseUp(object sender, MouseEventArgs e)
        {
            // commit drag selection
            if (bDragSelecting && gridctrl.DragSelection.Count > 0)
            {
                gridctrl.CommitDragSelection(Control.ModifierKeys == Keys.Control);
                DrawGrid();
            }
          
            bDragSelecting = false;
        }

        /// <summary>
        /// While dragging, extends the range from the anchor to the hovered cell; otherwise moves
        /// the hot-track highlight and raises CellHotTracked.
        /// </summary>
        private void MatrixGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // highlite the well hot tracked
            Point ptClick = GridPoint(e.Location);
            MatrixCellUI HitCell = gridctrl.HitTest(ptClick);

            if (bDragSelecting  && HitCell != null)
            {
                // mouse up event must not have been received inside our control
                if (ptMouseDownScreenMousePosition == Control.MousePosition)
                {
                    bDragSelecting = false;
                    gridctrl.SelectionAnchor = null;
                    return;
                }

                // The anchor is taken again from the hovered cell if an earlier move cleared it.
                if (gridctrl.SelectionAnchor == null)   // if we dont have a selection anchor get one
                    gridctrl.SelectionAnchor = HitCell;

                // can drag select cells only
                if (HitCell != gridctrl.SelectionAnchor)
                    gridctrl.DragSelectRange(HitCell, Control.ModifierKeys == Keys.Control);
            }
            else
            {
                if (HitCell != null)
                {
                    if (gridctrl.HotTrackedWell != null)
                    {
                        // Staying on the same cell returns early, so the event and redraw happen
                        // only when the hot cell changes, though they repeat on every move over
                        // empty space.
                        if (gridctrl.HotTrackedWell == HitCell)
                            return;
                        else
                            gridctrl.HotTrackedWell.Highlighted = false;
                    }
                    HitCell.Highlighted = true;
                }
                else
                {
                    if (gridctrl.HotTrackedWell != null)
                        gridctrl.HotTrackedWell.Highlighted = false;
                }

                gridctrl.HotTrackedWell = HitCell;
                OnCellHotTracked(HitCell, e);
            }
            // Redraws the entire grid after each handled move.
            DrawGrid();
        }

        private void MatrixGrid_MouseLeave(object sender, System.EventArgs e)
        {
            // Clears the hot-track highlight when the pointer leaves and reports the change with a
            // null cell and null mouse arguments.
            if (gridctrl == null) return;
            if (gridctrl.HotTrackedWell != null)
            {
                // move the mouse ouside of the swim lane control
                gridctrl.HotTrackedWell.Highlighted = false;
                gridctrl.HotTrackedWell = null;
                DrawGrid();
                OnCellHotTracked(null, null);
            }
        }
        #region IMatrixGridCtrlListener Members

        /// <summary>
        /// Each message is tested separately rather than with else-if; ZoomChanged also raises
        /// SizeChanged so MatrixGrid_SizeChanged sends the new visible area to the controller.
        /// </summary>
        public void PostMessage(MatrixGridCtrl.GridMessage msg, object obj)
        {
            if (msg == MatrixGridCtrl.GridMessage.MatrixChanged)
            {
                DrawGrid();
                UpdateAutoScroll();
            }
            if (msg == MatrixGridCtrl.GridMessage.SizeChanged)
            {
                UpdateAutoScroll();
            }
            if (msg == MatrixGridCtrl.GridMessage.SelectionChanged)
            {
               DrawGrid();
            }
            if (msg == MatrixGridCtrl.GridMessage.HeaderColumnSelected)
            {
                DrawGrid();
            }
            if (msg == MatrixGridCtrl.GridMessage.HeaderRowSelected)
            {
                DrawGrid();
            }
            if (msg == MatrixGridCtrl.GridMessage.ZoomChanged)
            {
                this.Refresh();
                UpdateAutoScroll();
                OnSizeChanged(new EventArgs());
            }
            if (msg == MatrixGridCtrl.GridMessage.ColorMatrixChanged)
            {
                this.Refresh();
            }
            if (msg == MatrixGridCtrl.GridMessage.ScrollToPoint)
            {
                // obj is a grid point; the setter takes positive offsets, so target (500,400) in a
                // 200x100 client gives (400,350), putting the target at the centre. WinForms
                // clamps the value to the scroll range, and the clamped, negative result is passed
                // back.
                if (obj == null) return;
                Point ptScrollTarget = (Point)obj;
                this.AutoScrollPosition = new Point(ptScrollTarget.X - this.ClientRectangle.Width / 2, ptScrollTarget.Y - this.ClientRectangle.Height / 2);
                gridctrl.ScrollPosition = this.AutoScrollPosition;
                DrawGrid();
            }
        }        

        /// <summary>
        /// Sets the scrollable size: the client size without a controller, zero when AutoScroll is
        /// off, else grid size plus margin, so a 400x300 grid gives 420x320.
        /// </summary>
        public void UpdateAutoScroll()
        {
            if (gridctrl == null)
            {
                this.AutoScrollMinSize = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height);
                return;
            }
            else
            {
                if (this.AutoScroll == false)
                {
                    this.AutoScrollMinSize = new Size(0, 0);
                    return;
                }                 
                Size sApp = gridctrl.CalculateSize();
                this.AutoScrollMinSize = new Size(AutoScrollMargin.Width, AutoScrollMargin.Height);
                this.AutoScrollMinSize = new Size(sApp.Width + AutoScrollMargin.Width, sApp.Height + AutoScrollMargin.Height);
                // Resizing the scroll range can clamp the scroll position, so the current value is
                // passed back to the controller.
                gridctrl.ScrollPosition = this.AutoScrollPosition;
            }
        }
        #endregion

        private void MatrixGrid_SizeChanged(object sender, EventArgs e)
        {
            // Visible area in grid coordinates: a 200x150 client scrolled to (-40,-10) gives the
            // rectangle (40,10,200,150).
            Rectangle rectVisible = this.ClientRectangle;
            rectVisible.Offset(-this.AutoScrollPosition.X, -this.AutoScrollPosition.Y);
            if (gridctrl != null)
            {
                gridctrl.VisibleArea = rectVisible;
                gridctrl.ScrollPosition = this.AutoScrollPosition;
            }
        }

        private void MatrixGrid_Load(object sender, EventArgs e)
        {
            UpdateAutoScroll();
        }

        private void MatrixGrid_MouseHover(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Scrolls so the cell's centre meets the view's centre; the getter returns negative
        /// offsets while the setter takes positive ones, hence the negations. With current offset
        /// 50, view centre x=150 and cell centre x=400, the new X offset is 50+250=300. X and Y are
        /// set one after the other, and the Y step reads back the possibly clamped X.
        /// </summary>
        public void CenterViewOnCell(MatrixCellUI cell)
        {
            if (cell == null) return;

            Rectangle rectClient = this.ClientRectangle;
            Point ptClientTL = GridPoint(new Point(rectClient.Left, rectClient.Top));
            Point ptClientTopLeft = new Point(ptClientTL.X, ptClientTL.Y);
            Point ptClientBR = GridPoint(new Point(rectClient.Right, rectClient.Bottom));
            Point ptClientBottomRight = new Point(ptClientBR.X, ptClientBR.Y);

            Rectangle rectClientView = new Rectangle(ptClientTopLeft.X, ptClientTopLeft.Y, ptClientBottomRight.X - ptClientTopLeft.X, ptClientBottomRight.Y - ptClientTopLeft.Y);
            
            Point ptClientCenter = new Point(rectClientView.Width/2 + rectClientView.Left, rectClientView.Height/2 + rectClientView.Top);
            Point ptCellCenter = new Point(cell.RenderedRect.Width / 2 + cell.RenderedRect.Left, cell.RenderedRect.Height / 2 + cell.RenderedRect.Top);
            if (ptCellCenter.X > ptClientCenter.X)
                this.AutoScrollPosition = new Point(-this.AutoScrollPosition.X + (ptCellCenter.X - ptClientCenter.X), -this.AutoScrollPosition.Y);
            else
                this.AutoScrollPosition = new Point(-this.AutoScrollPosition.X - (ptClientCenter.X - ptCellCenter.X), -this.AutoScrollPosition.Y);
            if (ptCellCenter.Y > ptClientCenter.Y)
                this.AutoScrollPosition = new Point(-this.AutoScrollPosition.X , -this.AutoScrollPosition.Y + (ptCellCenter.Y - ptClientCenter.Y));
            else
                this.AutoScrollPosition = new Point(-this.AutoScrollPosition.X, -this.AutoScrollPosition.Y - (ptClientCenter.Y - ptCellCenter.Y));


            gridctrl.ScrollPosition = this.AutoScrollPosition;
        }
        /// <summary>
        /// Ensures that a cell is visible in the matrix.  Will scroll to position if needed, and update the view
        /// </summary>
        /// <param name="cell"></param>
        public void EnsureCellVisible(MatrixCellUI cell)
        {
            // Scrolls only when the cell is not wholly visible, by the smallest amount that brings
            // an edge into view.
            if (cell == null) return;

            if (IsCellVisible(cell))
                return;

            Rectangle rectClient = this.ClientRectangle;
            Point ptClientTL = GridPoint(new Point(rectClient.Left, rectClient.Top));
            Point ptClientTopLeft = new Point(ptClientTL.X, ptClientTL.Y);
            Point ptClientBR = GridPoint(new Point(rectClient.Right, rectClient.Bottom));
            Point ptClientBottomRight = new Point(ptClientBR.X, ptClientBR.Y);

            Rectangle rectClientView = new Rectangle(ptClientTopLeft.X, ptClientTopLeft.Y, ptClientBottomRight.X-ptClientTopLeft.X, ptClientBottomRight.Y-ptClientTopLeft.Y);


            // If the cell is taller than the view, aligning its bottom wins and its top stays
            // hidden; the horizontal check below prefers the right edge the same way.
            if (cell.RenderedRect.Bottom > rectClientView.Bottom)
                this.AutoScrollPosition = new Point(-this.AutoScrollPosition.X, -this.AutoScrollPosition.Y + (cell.RenderedRect.Bottom - rectClientView.Bottom));
            else if (cell.RenderedRect.Top < rectClientView.Top)
                this.AutoScrollPosition = new Point(-this.AutoScrollPosition.X, -this.AutoScrollPosition.Y - (rectClientView.Top - cell.RenderedRect.Top));
            if (cell.RenderedRect.Right > rectClientView.Right)
                this.AutoScrollPosition = new Point(-this.AutoScrollPosition.X + (cell.RenderedRect.Right - rectClientView.Right), -this.AutoScrollPosition.Y);
            else if (cell.RenderedRect.Left < rectClientView.Left)
                this.AutoScrollPosition = new Point(-this.AutoScrollPosition.X - (rectClientView.Left - cell.RenderedRect.Left), -this.AutoScrollPosition.Y);

            // The controller gets the final, possibly clamped position after both axes have moved.
            gridctrl.ScrollPosition = this.AutoScrollPosition;
        }
        /// <summary>
        /// Returns True if the specified cell is visible
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public bool IsCellVisible(MatrixCellUI cell)
        {
            // Only a cell wholly inside the view counts, so a partly visible cell returns false
            // and EnsureCellVisible will scroll.
            if (cell == null) return false;

            Rectangle rectClient = this.ClientRectangle;
            Point ptClientTL = GridPoint(new Point(rectClient.Left, rectClient.Top));
            Point ptClientTopLeft = new Point(ptClientTL.X, ptClientTL.Y);
            Point ptClientBR = GridPoint(new Point(rectClient.Right, rectClient.Bottom));
            Point ptClientBottomRight = new Point(ptClientBR.X, ptClientBR.Y);

            Rectangle rectClientView = new Rectangle(ptClientTopLeft.X, ptClientTopLeft.Y, ptClientBottomRight.X - ptClientTopLeft.X, ptClientBottomRight.Y - ptClientTopLeft.Y);

            if (rectClientView.Contains(cell.RenderedRect) == true)
                return true;
            return false;
        }
        private void MatrixGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Left ||
                e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.End ||
                e.KeyCode == Keys.Home ||
                e.KeyCode == Keys.PageDown ||
                e.KeyCode == Keys.PageUp ||
                e.KeyCode == Keys.Up ||
                e.KeyCode == Keys.Down)
            {
                // Navigation keys move the selection only in cell mode with a current selection,
                // then scroll the moved-to cell into view.
                if (gridctrl == null) return;
                // this is a control selection
                if (isSelectable)
                    return;
                if (gridctrl.GetCurrentSelection() == null)
                    return;

                MatrixCellUI cell = gridctrl.ShiftSelection(e.KeyCode, Control.ModifierKeys == Keys.Control);
                if (cell != null)
                    EnsureCellVisible(cell);
            }
            // Escape clears the selection in either mode and marks the key handled.
            if (e.KeyCode == Keys.Escape)
            {
                gridctrl.ClearSelection(true);
                e.Handled = true;
            }
        }

        private void selectColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the cell from the last right-click rather than the current selection, and does
            // nothing once a later click has cleared it.
            MatrixCellUI targetCell = rightClickAnchor;
            if (targetCell == null) return;
            gridctrl.SelectColumn(targetCell.Column, Control.ModifierKeys == Keys.Control);
        }

        private void selectRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MatrixCellUI targetCell = rightClickAnchor;
            if (targetCell == null) return;
            gridctrl.SelectRow(targetCell.Row, Control.ModifierKeys == Keys.Control);           
        }

        /// <summary>
        /// Copies items rather than moving them, because adding a ToolStripItem to another strip
        /// removes it from its current one. Copies keep only text and image, with a Tag pointing at
        /// the source item; separators are reproduced and other item kinds are skipped. A separator
        /// is added between groups only when the target already has items.
        /// </summary>
        private void MergeContextMenus(ContextMenuStrip target, ContextMenuStrip source)
        {
            if (source.Items.Count == 0) return;
            if (target.Items.Count > 0)
                target.Items.Add(new ToolStripSeparator());
            foreach (ToolStripItem tsItem in source.Items)
            {
                ToolStripMenuItem tsAppItem = tsItem as ToolStripMenuItem;
                if (tsAppItem == null)
                {
                    if (tsItem is ToolStripSeparator)
                        target.Items.Add(new ToolStripSeparator());
                    continue;// only handle menu items not labels etc
                }
                ToolStripMenuItem tsNewItem = new ToolStripMenuItem();
                tsNewItem.Text = tsAppItem.Text;
                tsNewItem.Image = tsAppItem.Image;
                tsNewItem.Tag = tsItem;             // reference the original item
                tsNewItem.Click += new EventHandler(this.DefaultClickEventHandler);
                target.Items.Add(tsNewItem);               
            }
        }
        private void DefaultClickEventHandler(object sender, EventArgs e)
        {
            // Forwards the click to the source item through PerformClick, so its own handlers run
            // with that item as sender.
            ToolStripItem item = ((ToolStripItem)sender).Tag as ToolStripItem;
            if (item != null)
                item.PerformClick();
        }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // The wheel scrolls the control in the base call, so the new position is passed to the
            // controller afterwards; no redraw is requested here.
            gridctrl.ScrollPosition = this.AutoScrollPosition;
        }
    }
}

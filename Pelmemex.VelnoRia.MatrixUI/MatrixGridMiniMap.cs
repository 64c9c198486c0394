/*
 * Draws a scaled-down picture of the whole grid held by the attached grid control, with one filled
 * rectangle per cell and a translucent rectangle showing the part of the grid currently visible.
 * The grid control reports changes through PostMessage, which recomputes the view rectangle's
 * centre from the grid's scroll position and requests a repaint. Dragging with the mouse moves
 * that rectangle with the pointer. On release, the pointer position is scaled up into grid
 * coordinates and handed to the grid's MoveToPosition. Until GridCtrl is set, only the two-pixel
 * border is painted.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Pelmemex.VelnoRia.MatrixUI
{
    public class MatrixGridMiniMap : UserControl, IMatrixGridCtrlListener
    {
        /// <summary>
        /// Set through GridCtrl; every drawing and positioning path returns early while it is null.
        /// </summary>
        protected MatrixGridCtrl gridctrl;

        #region Class Properties

        /// <summary>
        /// Bounding box for GetPreferredSize: the matrix's longer side gets the full length of this
        /// box and the shorter side is scaled down in proportion.
        /// </summary>
        private Size mapsize = new Size(200, 200);
        public Size MiniMapSize
        {
            get
            {
                return mapsize;
            }
            set
            {
                mapsize = value;
            }
        }

        /// <summary>
        /// Used for the outline of the view rectangle, and with ViewRectangleTransparency as the
        /// alpha for its fill.
        /// </summary>
        private Color viewRectangleColor = Color.Blue;
        public Color ViewRectangleColor
        {
            get
            {
                return viewRectangleColor;
            }
            set
            {
                viewRectangleColor = value;
            }
        }

        // Calculate a control size based on the matrix area
        public override Size GetPreferredSize(Size proposedSize)
        {
            // proposedSize is not used. For example, a 40x20 matrix with the default 200x200 box
            // gives a height of 20/40*200 = 100, so the result is 200x100. Square matrices fall
            // through to the unscaled box.
            if (gridctrl == null)
                return mapsize;

            if (gridctrl.MatrixSize.Width == 0 || gridctrl.MatrixSize.Height == 0)
                return mapsize;

            if (gridctrl.MatrixSize.Width > gridctrl.MatrixSize.Height)
            {
                int nHeight = (int)((float)gridctrl.MatrixSize.Height / (float)gridctrl.MatrixSize.Width * mapsize.Height);
                return new Size(mapsize.Width, nHeight);
            }
            else if (gridctrl.MatrixSize.Height > gridctrl.MatrixSize.Width)
                return new Size((int)((float)gridctrl.MatrixSize.Width / (float)gridctrl.MatrixSize.Height * mapsize.Width), mapsize.Height);
            return mapsize;
        }

        /// <summary>
        /// Alpha passed to Color.FromArgb, so it must stay within 0..255 or painting the view
        /// rectangle throws.
        /// </summary>
        private int viewRectangleTransparency = 64;
        public int ViewRectangleTransparency
        {
            get
            {
                return viewRectangleTransparency;
            }
            set
            {
                viewRectangleTransparency = value;
            }
        }

        /// <summary>
        /// Centre of the view rectangle in client coordinates. It is written by
        /// CalculateCenterPoint and also by mouse drags.
        /// </summary>
        private PointF ptCenter = new PointF(0, 0);

        public MatrixGridMiniMap()
        {
            InitializeComponent();
            SetStyle(ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Left empty so no background fill runs before the Paint handler.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        public MatrixGridCtrl GridCtrl
        {
            get
            {
                return gridctrl;
            }
            set
            {
                gridctrl = value;
            }
        }
        #endregion

        #region Message Handlers
        /// <summary>
        /// The border takes two pixels on each side, so cells fill the client area inset by 2. Cell
        /// sizes are kept as floats, so 100 inner pixels over 40 columns gives 2.5 pixels per cell.
        /// </summary>
        private void MatrixGridMiniMap_Paint(object sender, PaintEventArgs e)
        {
            // Draw border around the control
            Rectangle rc = ClientRectangle;
            e.Graphics.DrawRectangle(Pens.Black, rc);
            rc.Inflate(-1, -1);
            e.Graphics.DrawRectangle(Pens.DarkGray, rc);


            if (gridctrl == null)
                return;

            Rectangle rcClient = rc;
            rcClient.Inflate(-1, -1);

            // The minimap is a scaled-down representation of the grid, but it shows the entire grid area, not just what is visible
            float nWidth = rcClient.Width;
            // Calculate a factor for mapping a single cell - Width of one cell in the minimap
            float nCellWidth = nWidth / gridctrl.MatrixSize.Width;
            float nHeight = rcClient.Height;
            // Height of one cell in the minimap
            float nCellHeight = nHeight / gridctrl.MatrixSize.Height;

            float nStartX = rcClient.Left;
            for (int x = 0; x < gridctrl.MatrixSize.Width; x++, nStartX += nCellWidth)
            {
                float nStartY = rcClient.Top;
                for (int y = 0; y < gridctrl.MatrixSize.Height; y++, nStartY += nCellHeight)
                {
                    // Get the grid cell
                    MatrixCellUI cell = gridctrl.GetCell(x, y);

                    // Cells the grid returns as null are left unpainted.
                    if (cell != null)
                    {
                        // Draw a representation of the cell
                        RectangleF rcCell = new RectangleF(nStartX, nStartY, nCellWidth, nCellHeight);
                        Color color = Color.WhiteSmoke;
                        // If reading CellColor throws, the cell falls back to WhiteSmoke instead
                        // of aborting the paint.
                        try
                        {
                            color = cell.CellColor;
                        }
                        catch
                        {
                            color = Color.WhiteSmoke;
                        }
                        Brush brush = new SolidBrush(color);
                        e.Graphics.FillRectangle(brush, rcCell);
                        brush.Dispose();
                        // Selected cells get a white overlay at alpha 128, which lightens them by
                        // about half.
                        if (cell.Selected)
                        {
                            Brush brushSel = new SolidBrush(Color.FromArgb(128, Color.White));
                            e.Graphics.FillRectangle(brushSel, rcCell);
                            brushSel.Dispose();
                        }
                    }
                }
            }

            // Draw a rectangle in the minimap representing the ratio of what is visible to the entire grid
            Size size = gridctrl.CalculateSize();
            // Grid pixels per minimap pixel. For example, a 2000-pixel-wide grid in 100 minimap
            // pixels gives a ratio of 20, so a 500-pixel visible width becomes a 25-pixel
            // rectangle centred on ptCenter.
            if (size.Width > 0 && size.Height > 0)
            {
                // Calculate a width suitable for the minimap
                float ratioW = (float)size.Width / (float)rcClient.Width;
                float ratioH = (float)size.Height / (float)rcClient.Height;

                RectangleF rcArea = new RectangleF(ptCenter.X - gridctrl.VisibleArea.Width / ratioW / 2.0f, ptCenter.Y - gridctrl.VisibleArea.Height / ratioH / 2.0f, gridctrl.VisibleArea.Width / ratioW, gridctrl.VisibleArea.Height / ratioH);
                Pen pen = new Pen(viewRectangleColor, 2);
                Brush brush = new SolidBrush(Color.FromArgb(viewRectangleTransparency, viewRectangleColor));
                e.Graphics.FillRectangle(brush, rcArea.Left, rcArea.Top, rcArea.Width, rcArea.Height);
                e.Graphics.DrawRectangle(pen, rcArea.Left, rcArea.Top, rcArea.Width, rcArea.Height);
                pen.Dispose();
            }
        }

        /// <summary>
        /// Insets the client area by 2, the same area the cells are painted into. The rectangle's
        /// left edge is the inner origin minus ScrollPosition.X divided by the ratio, and the
        /// centre adds half the scaled visible width. For example, with a ratio of 20,
        /// ScrollPosition.X of -400 and a visible width of 500, left = 2 + 20 = 22 and the centre X
        /// = 22 + 12.5 = 34.5.
        /// </summary>
        private void CalculateCenterPoint()
        {
            if (gridctrl == null)
                return;

            Rectangle rcClient = ClientRectangle;
            rcClient.Inflate(-1, -1);
            Rectangle rcWin = rcClient;
            rcWin.Inflate(-1, -1);
            Size size = gridctrl.CalculateSize();

            // Calculate the scaling value from the grid control
            float ratioW = (float)size.Width / (float)rcWin.Width;
            float ratioH = (float)size.Height / (float)rcWin.Height;

            RectangleF rc = new RectangleF(rcWin.Left - gridctrl.ScrollPosition.X / ratioW,
                rcWin.Top - gridctrl.ScrollPosition.Y / ratioH,
                gridctrl.VisibleArea.Width / ratioW,
                gridctrl.VisibleArea.Height / ratioH);
            ptCenter = new PointF(rc.X + rc.Width / 2.0f, rc.Y + rc.Height / 2.0f);
        }

        /// <summary>
        /// The centre is recomputed before the message is checked, so any message, even one not
        /// listed below, updates ptCenter. Only the listed messages trigger a repaint.
        /// </summary>
        public void PostMessage(MatrixGridCtrl.GridMessage msg, object obj)
        {
            CalculateCenterPoint();
            if (msg == MatrixGridCtrl.GridMessage.SizeChanged)
            {
                Invalidate();
            }
            else if (msg == MatrixGridCtrl.GridMessage.SelectionChanged)
            {
                Invalidate();
            }
            else if (msg == MatrixGridCtrl.GridMessage.ScrollChanged)
            {
                Invalidate();
            }
            else if (msg == MatrixGridCtrl.GridMessage.MatrixChanged)
            {
                // The parent is resized rather than this control, using the matrix's new aspect
                // ratio.
                if (Parent != null)
                    Parent.Size = GetPreferredSize(mapsize);
                Invalidate();
            }
            else if (msg == MatrixGridCtrl.GridMessage.ColorMatrixChanged)
            {
                Invalidate();
            }
            else if (msg == MatrixGridCtrl.GridMessage.ZoomChanged)
            {
                Invalidate();
            }
            else if (msg == MatrixGridCtrl.GridMessage.ScrollToPoint)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Scales a client-coordinate point by the grid-to-minimap ratio. For example, a release at
        /// (25,10) with both ratios at 20 passes (500,200) to MoveToPosition. The local ptCenter
        /// hides the field, which keeps its dragged value until a grid message recomputes it.
        /// </summary>
        private void MoveGridToPoint(Point pt)
        {
            if (gridctrl == null)
                return;

            Rectangle rcClient = ClientRectangle;
            rcClient.Inflate(-2, -2);
            Size size = gridctrl.CalculateSize();

            // Calculate the scaling value from the grid control
            float ratioW = (float)size.Width / (float)rcClient.Width;
            float ratioH = (float)size.Height / (float)rcClient.Height;
            Point ptCenter = new Point((int)((float)pt.X * ratioW), (int)((float)pt.Y * ratioH));

            gridctrl.MoveToPosition(ptCenter);

            Invalidate();
        }

        /// <summary>
        /// The grid moves only if a drag is still active when the button is released.
        /// </summary>
        private void MatrixGridMiniMap_MouseUp(object sender, MouseEventArgs e)
        {
            if (bMoving)
            {
                MoveGridToPoint(e.Location);
                bMoving = false;
            }
        }

        private void MatrixGridMiniMap_MouseMove(object sender, MouseEventArgs e)
        {
            if (bMoving)
            {
                // Refresh repaints immediately, so the view rectangle follows the pointer during
                // the drag.
                ptCenter = e.Location;
                Refresh();
            }
        }

        /// <summary>
        /// Set by a press of any mouse button and cleared on release or when the pointer leaves.
        /// </summary>
        private bool bMoving = false;
        private void MatrixGridMiniMap_MouseDown(object sender, MouseEventArgs e)
        {
            bMoving = true;
        }

        /// <summary>
        /// Leaving the control cancels the drag without moving the grid, so ptCenter keeps the last
        /// dragged position until the next grid message.
        /// </summary>
        private void MatrixGridMiniMap_MouseLeave(object sender, System.EventArgs e)
        {
            if (bMoving)
            {
                bMoving = false;
                return;
            }
        }

        /// <summary>
        /// Gives the view rectangle its first position from the grid's current scroll state when
        /// the control loads.
        /// </summary>
        private void MatrixGridMiniMap_Load(object sender, EventArgs e)
        {
            CalculateCenterPoint();
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

    	#region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MatrixGridMiniMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.Transparent;
            this.DoubleBuffered = true;
            this.Name = "MatrixGridMiniMap";
            this.Size = new System.Drawing.Size(114, 108);
            this.Load += new System.EventHandler(this.MatrixGridMiniMap_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MatrixGridMiniMap_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MatrixGridMiniMap_MouseMove);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MatrixGridMiniMap_Paint);
            this.MouseLeave += new System.EventHandler(this.MatrixGridMiniMap_MouseLeave);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MatrixGridMiniMap_MouseUp);
            this.ResumeLayout(false);

        }
		#endregion
    }
}

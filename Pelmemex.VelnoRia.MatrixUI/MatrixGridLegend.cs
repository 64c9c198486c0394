using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Pelmemex.VelnoRia.MatrixUI
{
    /// <summary>
    /// Lists the attached grid's color codes in ascending key order, one row per code with a shape
    /// and a label. It repaints itself when the grid reports ColorMatrixChanged, and it can render
    /// the same layout to a bitmap.
    /// </summary>
    public class MatrixGridLegend : UserControl, IMatrixGridCtrlListener
    {
        protected MatrixGridCtrl gridctrl;

        public MatrixGridLegend()
        {
            InitializeComponent();

            // These three styles together paint background and content in one WM_PAINT into an
            // off-screen buffer, which keeps scrolling free of flicker.
            SetStyle(ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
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

        /// <summary>
        /// Returns null when no grid control is attached. The height is rows times 15 plus 4 above
        /// and 4 below, so 5 codes give 83 pixels. Only the width is taken from sz. The caller owns
        /// the returned bitmap.
        /// </summary>
        public Bitmap GetBitmap(Size sz)
        {
            if (gridctrl == null)
                return null;

            // Calculate the height of the whole legend based on the number of color codes
            int height = gridctrl.ColorCodes.Count * sizeColorCellHeight + sizeLegendPadding.Height + sizeLegendPadding.Height;
            Rectangle rc = new Rectangle(0, 0, sz.Width, height);

            // A 24bpp format has no alpha, so the light gray fill gives every pixel a defined
            // background.
            Bitmap bmp = new Bitmap(rc.Width, rc.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics gc = Graphics.FromImage(bmp);
            gc.FillRectangle(Brushes.LightGray, rc);

            DrawLegend(gc, rc);

            return bmp;
        }

        /// <summary>
        /// Uses the same layout as MatrixGridLegend_Paint, so both must change together for the
        /// image to match the screen. A row that throws is skipped without advancing the position,
        /// so it leaves no gap.
        /// </summary>
        private void DrawLegend(Graphics gc, Rectangle rc)
        {
            // Create a list of IDs
            ArrayList list = new ArrayList();
            foreach (System.Collections.DictionaryEntry de in gridctrl.ColorCodes)
            {
                if (de.Key != null)
                {
                    // Keys must be boxed ints. Any other key type throws here, outside the try,
                    // and ends the whole drawing.
                    ArrayKey key = new ArrayKey((int)de.Key);
                    list.Add(key);
                }
            }

            // Perform a sort on the color codes
            list.Sort();

            // Use the width from the control, with padding. A color block plus a description should fit in this
            Rectangle rcColorCell = new Rectangle(rc.Left + sizeLegendPadding.Width, rc.Top + sizeLegendPadding.Height, rc.Width - sizeLegendPadding.Width * 2, 20);

            // Starts at the top padding (4) and grows by 15 per drawn row. After the loop it is
            // the bottom of the last row.
            int nCurrentPos = rcColorCell.Top;

            // Look up the description string and the color for each of the color codes
            Font font = null;
            for (int i = 0; i < list.Count; i++)
            {
                ArrayKey key = (ArrayKey)list[i];
                try
                {
                    ColorLookup clr = (ColorLookup)gridctrl.ColorCodes[key.Key];
                    Rectangle rcCell = new Rectangle(rcColorCell.Left, nCurrentPos, rcColorCell.Width - 1, sizeColorCellHeight);

                    // Draw border around cell
                    gc.DrawRectangle(Pens.Black, rcCell);
                    // DrawRectangle includes Bottom, so this repaints the bottom edge dark gray
                    // between the corners. The next row's black top edge lands on the same y.
                    gc.DrawLine(Pens.DarkGray, rcCell.Left + 1, rcCell.Bottom, rcCell.Left + rcCell.Width - 1, rcCell.Bottom);

                    // The color block is in an inner window
                    Rectangle rcColorBlock = new Rectangle(rcCell.Left + sizeColorBlockPadding.Width, rcCell.Top + sizeColorBlockPadding.Height, sizeColorBlock.Width, sizeColorBlock.Height);

                    // Deflate the cell rectangle and offset it by half the width of the color block. The string will draw in here.
                    rcCell.Inflate(-rcColorBlock.Width, 0);
                    // Inflate takes 12 off each side and Offset adds 6, so the text area starts 18
                    // pixels in (past 2 padding and the 12-pixel block) and ends 6 pixels before
                    // the row's right edge.
                    rcCell.Offset(rcColorBlock.Width / 2, 0);

                    // Create a new string format that vertically centers within the rectangle, and doesn't wrap
                    StringFormat fmt = new StringFormat(StringFormatFlags.NoWrap);
                    fmt.Alignment = StringAlignment.Near;
                    fmt.LineAlignment = StringAlignment.Center;

                    // Convert to a floating-point rect for DrawString
                    RectangleF rcfCell = new RectangleF(rcCell.Left, rcCell.Top, rcCell.Width, rcCell.Height);

                    // The font is sized once, on the first drawn row, because every row has the
                    // same height. It is reused for the rest and disposed after the loop.
                    if (font == null)
                    {
                        // Size the font to fit the cell
                        float newTextSize = 0.0f;
                        float testSize = 99.9f;
                        // The sample text is the string form of 99.9 under the current culture,
                        // not a label. All rows therefore share one size whatever their label
                        // length, and labels wider than the area do not wrap.
                        FontFitter.FitFont(gc, "Veranda", rcfCell, testSize.ToString(), 8.0f, 5.0f, ref newTextSize, false);
                        font = new Font("Veranda", newTextSize);
                    }
                    gc.DrawString(clr.label, font, Brushes.Black, rcfCell, fmt);
                    DrawColorCell(gc, clr, rcColorBlock);
                    nCurrentPos += sizeColorCellHeight;
                }
                catch
                {
                    // Any failure in a row, such as a value that is not a ColorLookup, drops only
                    // that row.
                    continue;
                }
            }
            if (font != null)
                font.Dispose();

            // Draw border around legend
            rcColorCell = new Rectangle(rc.Left + sizeLegendPadding.Width, rc.Top + sizeLegendPadding.Height, rc.Width - sizeLegendPadding.Width * 2 - 1, nCurrentPos - sizeLegendPadding.Height);
            // The frame top is at 4 and its height is nCurrentPos - 4, so it ends at the last
            // row's bottom. Inflate(1, 1) moves it one pixel outside the rows.
            rcColorCell.Inflate(1, 1);
            gc.DrawRectangle(Pens.DarkGray, rcColorCell);

            // Draw border
            rcColorCell = new Rectangle(rc.Left, rc.Top, rc.Width - 1, nCurrentPos + sizeLegendPadding.Height - 1);
            // The -1 values allow for DrawRectangle covering width+1 and height+1 pixels. This
            // draws a black outer edge with a dark gray edge one pixel inside it.
            gc.DrawRectangle(Pens.Black, rcColorCell);
            rcColorCell.Inflate(-1, -1);
            gc.DrawRectangle(Pens.DarkGray, rcColorCell);
        }

        private void MatrixGridLegend_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics gc = e.Graphics;
            if (gridctrl == null)
                return;

            // AutoScrollPosition is zero or negative, so translating by it shifts the content up
            // and left as the user scrolls.
            gc.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);

            Rectangle rc = this.ClientRectangle;

            // Create a list of IDs
            ArrayList list = new ArrayList();
            foreach (System.Collections.DictionaryEntry de in gridctrl.ColorCodes)
            {
                if (de.Key != null)
                {
                    ArrayKey key = new ArrayKey((int)de.Key);
                    list.Add(key);
                }
            }

            // Perform a sort on the color codes
            list.Sort();

            // Use the width from the control, with padding. A color block plus a description should fit in this
            Rectangle rcColorCell = new Rectangle(rc.Left + sizeLegendPadding.Width, rc.Top + sizeLegendPadding.Height, rc.Width - sizeLegendPadding.Width * 2, 20);

            int nCurrentPos = rcColorCell.Top;

            // Look up the description string and the color for each of the color codes
            Font font = null;
            for (int i = 0; i < list.Count; i++)
            {
                ArrayKey key = (ArrayKey)list[i];
                try
                {
                    ColorLookup clr = (ColorLookup)gridctrl.ColorCodes[key.Key];
                    Rectangle rcCell = new Rectangle(rcColorCell.Left, nCurrentPos, rcColorCell.Width - 1, sizeColorCellHeight);

                    // Draw border around cell
                    gc.DrawRectangle(Pens.Black, rcCell);
                    gc.DrawLine(Pens.DarkGray, rcCell.Left + 1, rcCell.Bottom, rcCell.Left + rcCell.Width - 1, rcCell.Bottom);

                    // The color block is in an inner window
                    Rectangle rcColorBlock = new Rectangle(rcCell.Left + sizeColorBlockPadding.Width, rcCell.Top + sizeColorBlockPadding.Height, sizeColorBlock.Width, sizeColorBlock.Height);

                    // Deflate the cell rectangle and offset it by half the width of the color block. The string will draw in here.
                    rcCell.Inflate(-rcColorBlock.Width, 0);
                    rcCell.Offset(rcColorBlock.Width / 2, 0);

                    // Create a new string format that vertically centers within the rectangle, and doesn't wrap
                    StringFormat fmt = new StringFormat(StringFormatFlags.NoWrap);
                    fmt.Alignment = StringAlignment.Near;
                    fmt.LineAlignment = StringAlignment.Center;

                    // Convert to a floating-point rect for DrawString
                    RectangleF rcfCell = new RectangleF(rcCell.Left, rcCell.Top, rcCell.Width, rcCell.Height);

                    if (font == null)
                    {
                        // Size the font to fit the cell
                        float newTextSize = 0.0f;
                        float testSize = 99.9f;
                        FontFitter.FitFont(gc, "Veranda", rcfCell, testSize.ToString(), 8.0f, 5.0f, ref newTextSize, false);
                        font = new Font("Veranda", newTextSize);
                    }
                    gc.DrawString(clr.label, font, Brushes.Black, rcfCell, fmt);
                    DrawColorCell(gc, clr, rcColorBlock);
                    nCurrentPos += sizeColorCellHeight;
                }
                catch
                {
                    continue;
                }
            }
            if (font != null)
                font.Dispose();

            // Draw border around legend
            rcColorCell = new Rectangle(rc.Left + sizeLegendPadding.Width, rc.Top + sizeLegendPadding.Height, rc.Width - sizeLegendPadding.Width * 2 - 1, nCurrentPos - sizeLegendPadding.Height);
            rcColorCell.Inflate(1, 1);
            gc.DrawRectangle(Pens.DarkGray, rcColorCell);

            // Draw border
            rcColorCell = new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Width - 1, nCurrentPos + sizeLegendPadding.Height - 1);
            gc.DrawRectangle(Pens.Black, rcColorCell);
            rcColorCell.Inflate(-1, -1);
            gc.DrawRectangle(Pens.DarkGray, rcColorCell);

            // The content height is only known after drawing, so the scroll range is set here.
            // With 5 rows the content ends at 4 + 75 = 79, giving 83.
            AutoScrollMinSize = new Size(this.AutoScrollMinSize.Width, nCurrentPos + sizeLegendPadding.Height);
        }

        /// <summary>
        /// Only ColorMatrixChanged matters here; it triggers a synchronous repaint. All other
        /// messages are ignored.
        /// </summary>
        public void PostMessage(MatrixGridCtrl.GridMessage msg, object obj)
        {
            if (msg == MatrixGridCtrl.GridMessage.ColorMatrixChanged)
                this.Refresh();
        }

        /// <summary>
        /// Draws nothing when clr or gc is null, or when the shape is not one of the three handled
        /// here.
        /// </summary>
        private void DrawColorCell(Graphics gc, ColorLookup clr, Rectangle rc)
        {
            if (clr == null)
                return;
            if (gc == null)
                return;

            Brush brush = new SolidBrush(clr.color);
            if (clr.shape == CellShape.Square)
                gc.FillRectangle(brush, rc);
            else if (clr.shape == CellShape.Circle)
            {
                Rectangle ri = rc;
                // Shrinks the circle by one pixel on each side.
                ri.Inflate(-1, -1);
                gc.FillEllipse(brush, ri);
            }
            else if (clr.shape == CellShape.Diamond)
            {
                System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                // The vertices are the edge midpoints. For a 12x12 block at (x, y) they are (x+6,
                // y), (x, y+6), (x+6, y+12) and (x+12, y+6).
                path.AddLine(rc.Left + rc.Width / 2, rc.Top, rc.Left, rc.Top + rc.Height / 2);
                path.AddLine(rc.Left, rc.Top + rc.Height / 2, rc.Left + rc.Width / 2, rc.Bottom);
                path.AddLine(rc.Left + rc.Width / 2, rc.Bottom, rc.Right, rc.Top + rc.Height / 2);
                path.AddLine(rc.Right, rc.Top + rc.Height / 2, rc.Left + rc.Width / 2, rc.Top);
                gc.FillPath(brush, path);
                path.Dispose();
            }
            brush.Dispose();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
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
            // MatrixGridLegend
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.DoubleBuffered = true;
            this.Name = "MatrixGridLegend";
            this.Size = new System.Drawing.Size(100, 119);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MatrixGridLegend_Paint);
            this.ResumeLayout(false);

        }
        #endregion

        static Size sizeLegendPadding = new Size(4, 4);
        /// <summary>
        /// A row of 15 holds the block's 2-pixel padding, the 12-pixel block and one pixel to
        /// spare.
        /// </summary>
        static int sizeColorCellHeight = 15;
        static Size sizeColorBlock = new Size(12, 12);
        static Size sizeColorBlockPadding = new Size(2, 2);

        // The ArrayKey object is used to hold the color codes keys and sort them. The call to ArrayList.Sort() uses
        // the CompareTo function to order the items in the list
        public class ArrayKey : System.IComparable
        {
            int num;
            public ArrayKey(int num)
            {
                this.num = num;
            }
            public int Key
            {
                get
                {
                    return num;
                }
            }
            public override string ToString()
            {
                return num.ToString();
            }

            /// <summary>
            /// Orders by the int value ascending. A non-ArrayKey argument throws
            /// InvalidCastException, and null throws NullReferenceException.
            /// </summary>
            int IComparable.CompareTo(Object obj)
            {
                ArrayKey k = (ArrayKey)obj;
                if (num > k.num)
                    return 1;
                if (num < k.num)
                    return -1;
                return 0;
            }
        }
    }
}

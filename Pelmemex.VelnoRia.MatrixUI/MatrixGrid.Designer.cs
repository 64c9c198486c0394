namespace Pelmemex.VelnoRia.MatrixUI
{
    partial class MatrixGrid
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatrixGrid));
            this.contextMenuMatrixCell = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuMerged = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuMatrixCell.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuMatrixCell
            // 
            this.contextMenuMatrixCell.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectColumnToolStripMenuItem,
            this.selectRowToolStripMenuItem});
            this.contextMenuMatrixCell.Name = "contextMenuStrip1";
            this.contextMenuMatrixCell.Size = new System.Drawing.Size(153, 48);
            // 
            // selectColumnToolStripMenuItem
            // 
            this.selectColumnToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("selectColumnToolStripMenuItem.Image")));
            this.selectColumnToolStripMenuItem.Name = "selectColumnToolStripMenuItem";
            this.selectColumnToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.selectColumnToolStripMenuItem.Text = "Select Column";
            this.selectColumnToolStripMenuItem.Click += new System.EventHandler(this.selectColumnToolStripMenuItem_Click);
            // 
            // selectRowToolStripMenuItem
            // 
            this.selectRowToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("selectRowToolStripMenuItem.Image")));
            this.selectRowToolStripMenuItem.Name = "selectRowToolStripMenuItem";
            this.selectRowToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.selectRowToolStripMenuItem.Text = "Select Row";
            this.selectRowToolStripMenuItem.Click += new System.EventHandler(this.selectRowToolStripMenuItem_Click);
            // 
            // contextMenuMerged
            // 
            this.contextMenuMerged.Name = "contextMenuAppControlled";
            this.contextMenuMerged.Size = new System.Drawing.Size(61, 4);
            // 
            // MatrixGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.DoubleBuffered = true;
            this.Name = "MatrixGrid";
            this.Size = new System.Drawing.Size(180, 173);
            this.VisibleChanged += new System.EventHandler(this.MatrixGrid_VisibleChanged);
            this.Load += new System.EventHandler(this.MatrixGrid_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MatrixGrid_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MatrixGrid_MouseMove);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MatrixGrid_MouseClick);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.MatrixGrid_Scroll);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MatrixGrid_KeyUp);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MatrixGrid_Paint);
            this.MouseLeave += new System.EventHandler(this.MatrixGrid_MouseLeave);
            this.MouseHover += new System.EventHandler(this.MatrixGrid_MouseHover);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MatrixGrid_MouseUp);
            this.SizeChanged += new System.EventHandler(this.MatrixGrid_SizeChanged);
            this.contextMenuMatrixCell.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip contextMenuMatrixCell;
        private System.Windows.Forms.ToolStripMenuItem selectColumnToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectRowToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuMerged;
    }
}

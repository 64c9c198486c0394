using System.ComponentModel;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
    /// <summary>
    /// Double-buffered user control that hosts drawn content. Painting comes from Paint handlers or
    /// derived overrides.
    /// </summary>
    public class ContentControl : UserControl
    {
        private IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the ContentControl class.
        /// </summary>
        /// Must call InitializeComponent() if we want to use the designer
        public ContentControl()
        {
            InitializeComponent();
            // AllPaintingInWmPaint only takes effect together with UserPaint. With
            // OptimizedDoubleBuffer added, drawing goes to an off-screen buffer and the background
            // is not erased as a separate step, which avoids flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        protected override void Dispose(bool disposing)
        {
            // Contained components are released only on an explicit Dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}

// Stand-in for Pelmemex.Common.AboutDialog (the maker's shared about box; not to be had): a plain
// dialog with the logo, the program's name and version, and OK.
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.Common.AboutDialog
{
    public class AboutDialog : Form
    {
        private readonly PictureBox logo = new PictureBox { Dock = DockStyle.Left, Width = 80, SizeMode = PictureBoxSizeMode.CenterImage };

        public AboutDialog()
        {
            Text = "About " + Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(360, 120);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Text = Application.ProductName + "\nVersion " + Application.ProductVersion });
            Controls.Add(logo);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public Image Logo
        {
            get { return logo.Image; }
            set { logo.Image = value; }
        }
    }
}

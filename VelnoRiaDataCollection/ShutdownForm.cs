using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// Shown while the instrument shuts down. After an error it also shows the error and stays
    /// until the user closes it, which ends the application once the GUI has quit.
    /// </summary>
    public class ShutdownForm : Form
    {
        private Label labelError = new Label();
        private Button buttonClose = new Button();
        private bool errorVisibility;

        public ShutdownForm()
        {
            Text = "VelnoRia Data Collection";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 200);
            Label label = new Label { Text = "Shutting down VelnoRia...", Font = new Font(Font.FontFamily, 14), Bounds = new Rectangle(20, 20, 440, 30) };
            labelError.Bounds = new Rectangle(20, 60, 440, 80);
            labelError.ForeColor = Color.DarkRed;
            labelError.Visible = false;
            buttonClose.Text = "Close";
            buttonClose.Bounds = new Rectangle(370, 155, 90, 28);
            buttonClose.Visible = false;
            buttonClose.Enabled = false;
            buttonClose.Click += (s, e) => { Program.CloseForms(); Application.Exit(); };
            Controls.AddRange(new Control[] { label, labelError, buttonClose });
        }

        /// <summary>Whether the shutdown comes from an error (the error text and Close button show).</summary>
        public bool ErrorVisibility
        {
            get { return errorVisibility; }
            set
            {
                errorVisibility = value;
                GUIEnvironment.OnForm(this, () => { labelError.Visible = value; buttonClose.Visible = value; });
            }
        }

        public void SetError(string error)
        {
            labelError.Text = "VelnoRia stopped because of an error." + (string.IsNullOrEmpty(error) ? "" : "\n" + error);
        }

        public void AllowClose()
        {
            buttonClose.Enabled = true;
        }
    }
}

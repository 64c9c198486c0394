/*
 * Shows a fixed start window with a title, a status line, a hidden firmware line and a hidden
 * power panel. Each public method changes only these controls, and every change is passed to
 * GUIEnvironment.OnForm together with the form. The power panel's buttons do no work themselves.
 * They queue MessageAck or MessageIgnore on the GUIExecutor, which handles the answer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// The start window: the boot activity, the power check (acknowledge or cancel) and the
    /// firmware-update message. Its methods may be called from any thread.
    /// </summary>
    public class SplashForm : Form
    {
        private GUIExecutor gui;
        private Label labelMessage = new Label();
        private Label labelFirmware = new Label();
        private Panel panelPower = new Panel();

        public SplashForm(GUIExecutor gui)
        {
            this.gui = gui;
            Text = "VelnoRia Data Collection";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            // With no control box, the window offers no close button, so the power panel's buttons
            // are the only way to answer.
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 260);
            BackColor = Color.White;

            Label title = new Label { Text = "VelnoRia Data Collection", Font = new Font(Font.FontFamily, 18, FontStyle.Bold), Bounds = new Rectangle(20, 20, 440, 40) };
            labelMessage.Bounds = new Rectangle(20, 80, 440, 24);
            labelFirmware.Bounds = new Rectangle(20, 110, 440, 24);
            labelFirmware.ForeColor = Color.DarkBlue;
            labelFirmware.Visible = false;

            panelPower.Bounds = new Rectangle(20, 140, 440, 100);
            Label labelPower = new Label { Text = "The instrument has no power. Turn it on, then click OK (Cancel shuts the program down).", Bounds = new Rectangle(0, 0, 440, 40), ForeColor = Color.DarkRed };
            Button ok = new Button { Text = "OK", Bounds = new Rectangle(250, 50, 90, 28) };
            Button cancel = new Button { Text = "Cancel", Bounds = new Rectangle(350, 50, 90, 28) };
            // The clicks only queue events. Whatever follows an acknowledgement or a cancel
            // happens in the GUIExecutor's handling of these events.
            ok.Click += (s, e) => gui.QueueEvent(GUIEventNames.MessageAck);
            cancel.Click += (s, e) => gui.QueueEvent(GUIEventNames.MessageIgnore);
            panelPower.Controls.AddRange(new Control[] { labelPower, ok, cancel });
            panelPower.Visible = false;

            Controls.AddRange(new Control[] { title, labelMessage, labelFirmware, panelPower });
        }

        public void ShowPowerMessage(bool show)
        {
            // The panel starts hidden and appears only while a caller passes true.
            GUIEnvironment.OnForm(this, () => panelPower.Visible = show);
        }

        /// <summary>Shows or hides the firmware-update text; an error text is shown in red.</summary>
        public void ShowUpdateFwmMessage(bool show, string message, bool error)
        {
            // Text and colour are set even when show is false, so the next time the label appears
            // it shows the values from the last call.
            GUIEnvironment.OnForm(this, () =>
            {
                labelFirmware.Text = message;
                labelFirmware.ForeColor = error ? Color.DarkRed : Color.DarkBlue;
                labelFirmware.Visible = show;
            });
        }

        public void UpdateMessage(string message)
        {
            // Replaces the status line with each call. Nothing keeps the earlier messages.
            GUIEnvironment.OnForm(this, () => labelMessage.Text = message);
        }
    }
}

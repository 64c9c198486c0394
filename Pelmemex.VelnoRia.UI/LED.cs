/*
 * Shows an on/off state as a coloured user control. Setting LEDStatus stores the flag and then
 * calls UpdateScreen, which sets the background to GreenYellow when on and DarkGreen when off. The
 * constructor's InitializeComponent starts the control at 72 by 56 with a Green background.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.UI
{
    public class LED : System.Windows.Forms.UserControl
    {
        #region Public LED 'Parameters'

        public bool LEDStatus
        {
            get { return m_bLEDStatus; }
            // Every assignment recolours the control, even when the value does not change.
            set { m_bLEDStatus = value; UpdateScreen(); }
        }

        #endregion

        #region Private UI declarations
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The flag starts as false, but the control stays Green rather than DarkGreen until
        /// LEDStatus is first set.
        /// </summary>
        private bool m_bLEDStatus = false;
        #endregion


        public LED()
        {
            //
            // This call is required by the Windows.Forms Designer.
            //
            InitializeComponent();
        }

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

        #region Private Methods

        private void InitializeComponent()
        {
            this.BackColor = Color.Green;
            this.Name = "LED";
            this.Size = new System.Drawing.Size(72, 56);
            this.Resize += new System.EventHandler(this.LED_Resize);

        }

        private void LED_Resize(object sender, EventArgs e)
        {
        }


        // Update the LED color
        private static object UpdateScreenSync = new object();
        private void UpdateScreen()
        {
            // The lock object is static, so all LED instances share this one lock.
            lock (UpdateScreenSync)
            {
                if (LEDStatus == true)
                {
                    BackColor = Color.GreenYellow;
                }
                else
                {
                    BackColor = Color.DarkGreen;
                }
            }
        }

        #endregion
    }
}

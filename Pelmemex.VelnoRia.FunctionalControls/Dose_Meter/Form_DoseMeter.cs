/*
 * A Windows Forms panel for a dose meter that drives the hardware through one shared IO control
 * object. Each checkbox writes its checked state to a named digital output port: lamp power,
 * excitation shutter, 24 V supply and two frequency-range bits. Counting runs as a two-step cycle.
 * Arm passes the exposure time with the counter, reading and trigger ports, and Read then fetches
 * the count. Button enabling keeps the two steps in order while the shutter is closed, and any
 * failed call shows the IO object's ErrorMsg.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using NationalInstruments.DAQmx;
namespace Pelmemex.VelnoRia.FunctionalControls.Dose_Meter
{
    public partial class Form_DoseMeter : Form
    {
        /// <summary>
        /// Obtained once in the constructor and used by every handler, so its ErrorMsg is read
        /// right after a call that returned false.
        /// </summary>
        DoseMeter_IO_Control ObjDoseMeter;
        public Form_DoseMeter()
        {
            InitializeComponent();
            ObjDoseMeter = DoseMeter_IO_Control.GetSingleton();
        }
        private void checkBox_Lamp_CheckedChanged(object sender, EventArgs e)
        {
            // The port is driven straight from the new checked state, so the output follows the
            // checkbox after every toggle.
            ObjDoseMeter.SetChannelDO(NI6229_IO_Control_V2.LAMP_PWR_CTRL_PORT, checkBox_Lamp.Checked);
        }
        private void checkBox_ExcitationShutter_CheckedChanged(object sender, EventArgs e)
        {
            // An open shutter switches to direct reading, so timed arming is locked out. Closing
            // it re-enables Arm but leaves Read as it was.
            if (checkBox_ExcitationShutter.Checked)
            {
                textBox_ExposureTiming.Enabled = false;
                button_Arm.Enabled = false;
                button_ReadDoseMeter.Enabled = true;
            }
            else
            {
                textBox_ExposureTiming.Enabled = true;
                button_Arm.Enabled = true;
            }
            ObjDoseMeter.SetChannelDO(NI6229_IO_Control_V2.EX_SHUTTER_DO_PORT, checkBox_ExcitationShutter.Checked);
        }

        private void checkBox_PS_DC_24V_CheckedChanged(object sender, EventArgs e)
        {
            ObjDoseMeter.SetChannelDO(NI6229_IO_Control_V2.PS_24V_PORT, checkBox_PS_DC_24V.Checked);
        }

        private void checkBox_DoseMeterFreqRange0_CheckedChanged(object sender, EventArgs e)
        {
            // The two range bits are written by separate handlers, so the port pair only reaches
            // its intended combination after both boxes are set.
            ObjDoseMeter.SetChannelDO(NI6229_IO_Control_V2.FREQ_RANGE0_PORT, checkBox_DoseMeterFreqRange0.Checked);
        }

        private void checkBox_DoseMeterFreqRange1_CheckedChanged(object sender, EventArgs e)
        {
            ObjDoseMeter.SetChannelDO(NI6229_IO_Control_V2.FREQ_RANGE1_PORT, checkBox_DoseMeterFreqRange1.Checked);
        }

        private void button_ReadDoseMeter_Click(object sender, EventArgs e)
        {
            UInt32 DmCountValue = 0;
            // Cleared first so a failed read leaves no stale count.
            textBox_DoseMeterReading.Text = "";
            // With the shutter closed, a successful read ends the armed cycle: Read is disabled
            // and Arm re-enabled, so each arm gives one read.
            bool Status = ObjDoseMeter.ReadDoseMeterCount(checkBox_ExcitationShutter.Checked, out DmCountValue);
            if (Status)
            {
                if (!checkBox_ExcitationShutter.Checked)
                {
                    button_ReadDoseMeter.Enabled = false;
                    button_Arm.Enabled = true;
                }
                textBox_DoseMeterReading.Text = DmCountValue.ToString();
            }
            else
            {
                MessageBox.Show(ObjDoseMeter.ErrorMsg);
            }
        }

        private void panel_DoseMeter_Paint(object sender, PaintEventArgs e)
        {

        }

        private void Form_DoseMeter_Load(object sender, EventArgs e)
        {
            // Read stays disabled until Arm succeeds or the shutter opens.
            button_ReadDoseMeter.Enabled = false;
        }

        private void button_Arm_Click(object sender, EventArgs e)
        {
            double ExposureTime;
            // The invariant culture is tried first, then the current one. "1.5" parses as 1.5
            // either way. "0,5" fails invariantly because Float does not allow thousands
            // separators, then parses as 0.5 under a comma-decimal culture.
            if (!double.TryParse(textBox_ExposureTiming.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out ExposureTime)
                && !double.TryParse(textBox_ExposureTiming.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out ExposureTime))
            {
                MessageBox.Show("Invalid exposure time.");
                return;
            }
            // The exposure box's Enabled state is passed as a flag. The shutter handler sets it
            // false while the shutter is open and true once it closes.
            bool Status = ObjDoseMeter.ArmDoseMeterCount(NI6229_IO_Control_V2.COUNTER_IO_CTR1, NI6229_IO_Control_V2.DOSE_METER_READING_PORT,
                NI6229_IO_Control_V2.DOSE_METER_TRIGGER_PORT, textBox_ExposureTiming.Enabled, ExposureTime);
            if (Status)
            {
                // Arming hands control to Read and blocks a second arm until a read completes.
                button_ReadDoseMeter.Enabled = true;
                button_Arm.Enabled = false;
            }
            else
            {
                MessageBox.Show(ObjDoseMeter.ErrorMsg);
            }
        }
    }
}

/*
 * Engineering panel that lets an operator drive an I/O card's digital outputs by hand and watch
 * its digital and analog inputs. Each output checkbox handler copies the new Checked state onto
 * the LED beside it, then onto a property of the shared Functional_IO_CONTROL singleton held in
 * ObjFunction_IO_control. The lamp is the exception and goes through the Lamp_IO_Control singleton
 * instead. Inputs flow the other way: the Read Inputs button, the WinForms timer switched by the
 * Auto checkbox, and Callback_ReadInputs all funnel into UpdateReadInputs. UpdateReadInputs copies
 * singleton properties onto LEDs and text boxes. Disposing the control also calls
 * Functional_IO_CONTROL.CloseINCardsControl.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public partial class NI6229_IO_UserControl : UserControl
    {
        #region file scope methods
        /// <summary>
        /// Same pattern for every output handler below: the LED shows the commanded value, not one
        /// read back from the card. Setting Checked from code also raises CheckedChanged, so doing
        /// that drives the hardware output too.
        /// </summary>
        private void m_CheckBox_Status_Red_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_Status_Red.Checked;
            m_Led_Status_Red.LEDStatus = bValue;
            ObjFunction_IO_control.DO_STATUS_RED = bValue;

        }

        private void m_CheckBox_CAM_TRIGGER_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_CAM_TRIGGER_Switch.Checked;
            m_Led_CAM_TRIGGER.LEDStatus = bValue;
            ObjFunction_IO_control.DO_CAM_TRIGGER = bValue;
        }

        private void m_CheckBox_EM_SHUTTER_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_EM_SHUTTER_Switch.Checked;
            m_Led_EM_SHUTTER.LEDStatus = bValue;
            ObjFunction_IO_control.DO_BUZZER_ENABLE = bValue;
        }

        private void m_CheckBox_VAC_PMP_CTRL_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_VAC_PMP_CTRL_Switch.Checked;
            m_Led_VAC_PMP_CTRL.LEDStatus = bValue;
            ObjFunction_IO_control.DO_VAC_PMP_CTRL = bValue;
        }

        private void m_CheckBox_VAC_VALVE_CTRL_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_VAC_VALVE_CTRL_Switch.Checked;
            m_Led_VAC_VALVE_CTRL.LEDStatus = bValue;
            ObjFunction_IO_control.DO_VAC_VALVE_CTRL = bValue;
        }

        private void m_CheckBox_TC_PWR_CTRL_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_TC_PWR_CTRL_Switch.Checked;
            m_Led_TC_PWR_CTRL.LEDStatus = bValue;
            ObjFunction_IO_control.DO_TC_PWR_CTRL = bValue;
        }

        /// <summary>
        /// The lamp uses Lamp_IO_Control.TurnLamp with an eLampState rather than a DO property on
        /// ObjFunction_IO_control; checked maps to ON and unchecked to OFF.
        /// </summary>
        private void m_CheckBox_LAMP_PWR_CTRL_Switch_CheckedChanged(object sender, EventArgs e)
        {
            Lamp_IO_Control lampPowerObj = Lamp_IO_Control.GetSingleton();
            bool bValue = m_CheckBox_LAMP_PWR_CTRL_Switch.Checked;
            m_Led_LAMP_PWR_CTRL.LEDStatus = bValue;
            if (bValue) lampPowerObj.TurnLamp(Lamp_IO_Control.eLampState.ON);
            else lampPowerObj.TurnLamp(Lamp_IO_Control.eLampState.OFF);

        }

        private void m_CheckBox_PS_24V_CTRL_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_PS_24V_CTRL_Switch.Checked;
            m_Led_PS_24V_CTRL.LEDStatus = bValue;
            ObjFunction_IO_control.DO_PS_24V_CTRL = bValue;
        }

        private void m_CheckBox_OPTOS_PWR_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_OPTOS_PWR_Switch.Checked;
            m_Led_OPTOS_PWR.LEDStatus = bValue;
            ObjFunction_IO_control.DO_OPTOS_PWR = bValue;
        }

        private void m_CheckBox_Status_Green_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_Status_Green.Checked;
            m_Led_Status_Green.LEDStatus = bValue;
            ObjFunction_IO_control.DO_STATUS_GREEN = bValue;
        }

        private void m_CheckBox_SIO_1_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_SIO_1.Checked;
            m_Led_SIO_1.LEDStatus = bValue;
            ObjFunction_IO_control.DO_SIO_1 = bValue;
        }

        private void m_CheckBox_LED_CONTROL_Switch_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_LED_CONTROL_Switch.Checked;
            m_Led_LED_CONTROL.LEDStatus = bValue;
            ObjFunction_IO_control.DO_LED_CONTROL = bValue;
        }

        /// <summary>
        /// Manual one-shot refresh that takes the same path as each timer tick.
        /// </summary>
        private void m_Btn_ReadInputs_Click(object sender, EventArgs e)
        {
            UpdateReadInputs();
        }

        /// <summary>
        /// The timer interval is 1000 ms, set in InitializeComponent, so while Auto is checked the
        /// inputs refresh about once a second; unchecking stops further ticks. It is a
        /// System.Windows.Forms.Timer, so Tick runs on the UI thread and the handler can touch
        /// controls directly.
        /// </summary>
        private void m_checkBox_AutoReadInputs_CheckedChanged(object sender, EventArgs e)
        {
            if (m_checkBox_AutoReadInputs.Checked == true)
            {
                m_timer_ReadInputs.Enabled = true;
            }
            else
            {
                m_timer_ReadInputs.Enabled = false;
            }
        }

        /// <summary>
        /// The signature matches System.Threading.TimerCallback, and the state argument is ignored.
        /// After the refresh it traces the current time and
        /// ReadInputsChannelsWorkerTimer.uiCounter, which is post-incremented so successive calls
        /// log 0, 1, 2 and so on.
        /// </summary>
        private void Callback_ReadInputs(object state)
        {
                UpdateReadInputs();
                Trace.WriteLine(DateTime.Now.ToLongTimeString() + " Reading DI:" + ReadInputsChannelsWorkerTimer.uiCounter++);
        }

        /// <summary>
        /// Copies five digital inputs onto their LEDs and sixteen analog inputs into text boxes,
        /// reading each singleton property once per call in a fixed order.
        /// </summary>
        private void UpdateReadInputs()
        {
            m_Led_PLATE_SENSOR.LEDStatus = ObjFunction_IO_control.DI_PLATE_SENSOR;
            // Refresh repaints the LED immediately instead of waiting for the next paint message,
            // so each LED updates as soon as its input is read.
            m_Led_PLATE_SENSOR.Refresh();

            m_Led_GRIPPER_DOOR.LEDStatus = ObjFunction_IO_control.DI_GRIPPER_DOOR;
            m_Led_GRIPPER_DOOR.Refresh();

            m_Led_ACCESS_DOOR.LEDStatus = ObjFunction_IO_control.DI_ACCESS_DOOR;
            m_Led_ACCESS_DOOR.Refresh();

            m_Led_VACUUM_SW.LEDStatus = ObjFunction_IO_control.DI_VACUUM_SENSED;
            m_Led_VACUUM_SW.Refresh();

            m_Led_ATM_SW.LEDStatus = ObjFunction_IO_control.DI_ATM_SENSED;
            m_Led_ATM_SW.Refresh();

            // Each text box index equals the ai channel number in its label; for example,
            // m_tb_AI13 shows AI_PLUS_24V_POWER_SUPPLY under the label ai13. Values use the
            // default ToString, with no rounding or units added.
            m_tb_AI0.Text = ObjFunction_IO_control.AI_VAC_SW_ANALOG_OUT.ToString();
            m_tb_AI1.Text = ObjFunction_IO_control.AI_SPARE_DIF_AI1_SENSE.ToString();
            m_tb_AI2.Text = ObjFunction_IO_control.AI_SPARE_DIF_AI2_SENSE.ToString();
            m_tb_AI3.Text = ObjFunction_IO_control.AI_SPARE_DIF_AI3_SENSE.ToString();
            m_tb_AI4.Text = ObjFunction_IO_control.AI_SPARE_AI_0.ToString();
            m_tb_AI5.Text = ObjFunction_IO_control.AI_OI_PLUS_5V.ToString();
            m_tb_AI6.Text = ObjFunction_IO_control.AI_AUX_PLUS_12V.ToString();
            m_tb_AI7.Text = ObjFunction_IO_control.AI_EX_SHUTTER_DRIVE.ToString();
            m_tb_AI8.Text = ObjFunction_IO_control.AI_NI_PLUS_5V.ToString();
            m_tb_AI9.Text = ObjFunction_IO_control.AI_SPARE_DIF_AI1_REF.ToString();
            m_tb_AI10.Text = ObjFunction_IO_control.AI_SPARE_DIF_AI2_REF.ToString();
            m_tb_AI11.Text = ObjFunction_IO_control.AI_SPARE_DIF_AI3_REF.ToString();
            m_tb_AI12.Text = ObjFunction_IO_control.AI_PLUS_12V.ToString();
            m_tb_AI13.Text = ObjFunction_IO_control.AI_PLUS_24V_POWER_SUPPLY.ToString();
            m_tb_AI14.Text = ObjFunction_IO_control.AI_TC_AC_POWER_SENSE.ToString();
            m_tb_AI15.Text = ObjFunction_IO_control.AI_EM_SHUTTER_DRIVE.ToString();

        }

        /// <summary>
        /// Each tick does exactly what the Read Inputs button does.
        /// </summary>
        private void m_timer_ReadInputs_Tick(object sender, EventArgs e)
        {
            UpdateReadInputs();
        }

        private void m_CheckBox_SIO_0_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_SIO_0.Checked;
            m_Led_SIO_0.LEDStatus = bValue;
            ObjFunction_IO_control.DO_SIO_0 = bValue;
        }

        private void m_CheckBox_FREQ_RANGE_0_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_FREQ_RANGE_0.Checked;
            m_Led_FREQ_RANGE_0.LEDStatus = bValue;
            ObjFunction_IO_control.DO_FREQ_RANGE_0 = bValue;
        }

        private void m_CheckBox_AUX_ILLUM_CTRL_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_AUX_ILLUM_CTRL.Checked;
            m_Led_AUX_ILLUM_CTRL.LEDStatus = bValue;
            ObjFunction_IO_control.DO_AUX_ILLUM_CTRL = bValue;
        }

        private void m_CheckBox_FREQ_RANGE_1_CheckedChanged(object sender, EventArgs e)
        {
            bool bValue = m_CheckBox_FREQ_RANGE_1.Checked;
            m_Led_FREQ_RANGE_1.LEDStatus = bValue;
            ObjFunction_IO_control.DO_FREQ_RANGE_1 = bValue;
        }
        private void button_DoseMeter_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks until the dose-meter form closes. A form shown modally is not
            // disposed when it closes, so the Dispose call that follows is what releases it.
            Dose_Meter.Form_DoseMeter doseMeter = new Dose_Meter.Form_DoseMeter();
            doseMeter.ShowDialog();
            doseMeter.Dispose();
        }

        #endregion

        /// <summary>
        /// InitializeComponent wires this method to the lamp LED's Load event, so it must stay as
        /// long as that wiring does.
        /// </summary>
        private void m_Led_LAMP_PWR_CTRL_Load(object sender, EventArgs e)
        {

        }


    }
}

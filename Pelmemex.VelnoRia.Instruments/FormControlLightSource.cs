/*
 * A WinForms test panel that drives the light-source state machine by hand and times how long the
 * lamp has been on. Load fetches the ControlLightSource singleton, registers its transition table
 * and fills the simulation box, state log and warm-up field. Lamp On stores the warm-up seconds
 * and starts a one-second timer. Each tick advances a counter held in LampOnElapsedTimerState and
 * sets the warm-up-ended state when the count matches. Lamp Off stops the timer and resets the
 * count. A separate checkbox switches power through the Lamp_IO_Control singleton.
 */
using System;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.UI;

namespace Pelmemex.VelnoRia.Instruments
{
	/// <summary>
	/// Test panel for the light source. Its handlers use ObjControlLightSource, which is assigned
	/// only in the Load handler.
	/// </summary>
	public class FormControlLightSource : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Stays null until Load runs, so the handlers that use it assume the control has already
		/// been loaded.
		/// </summary>
		ControlLightSource  ObjControlLightSource = null;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button m_Btn_Init;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox m_CBox_Simulation;
		private System.Windows.Forms.Button m_Btn_GetState;
		private System.Windows.Forms.RichTextBox m_RTB_State;
		private System.Windows.Forms.Button m_Btn_Lamp_On;
		private System.Windows.Forms.Button m_Btn_Lamp_Off;
		private System.Windows.Forms.Label m_Lbl_WarmUpTime;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox m_TB_WarmUpTimeSetting;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button m_Btn_ClearSM;
		private System.Windows.Forms.Timer m_timer_ElapsedTime;
        private System.Windows.Forms.GroupBox groupBox4;
        private LED m_Led_LAMP_PWR_CTRL;
        private System.Windows.Forms.CheckBox m_CheckBox_LAMP_PWR_CTRL_Switch;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

		public FormControlLightSource()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The timer was created with the components container, so disposing that container
			// also disposes the timer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.m_Btn_Lamp_On = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_RTB_State = new System.Windows.Forms.RichTextBox();
            this.m_Btn_GetState = new System.Windows.Forms.Button();
            this.m_Btn_ClearSM = new System.Windows.Forms.Button();
            this.m_Btn_Init = new System.Windows.Forms.Button();
            this.m_Btn_Lamp_Off = new System.Windows.Forms.Button();
            this.m_Lbl_WarmUpTime = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_TB_WarmUpTimeSetting = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_timer_ElapsedTime = new System.Windows.Forms.Timer(this.components);
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.m_Led_LAMP_PWR_CTRL = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_LAMP_PWR_CTRL_Switch = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_Btn_Lamp_On
            // 
            this.m_Btn_Lamp_On.Location = new System.Drawing.Point(336, 136);
            this.m_Btn_Lamp_On.Name = "m_Btn_Lamp_On";
            this.m_Btn_Lamp_On.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_Lamp_On.TabIndex = 0;
            this.m_Btn_Lamp_On.Text = "Lamp On";
            this.m_Btn_Lamp_On.Click += new System.EventHandler(this.m_Btn_Lamp_On_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.m_CBox_Simulation);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.m_Btn_Init);
            this.panel1.Controls.Add(this.m_Btn_Lamp_Off);
            this.panel1.Controls.Add(this.m_Btn_Lamp_On);
            this.panel1.Location = new System.Drawing.Point(32, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(424, 240);
            this.panel1.TabIndex = 1;
            // 
            // m_CBox_Simulation
            // 
            this.m_CBox_Simulation.Checked = true;
            this.m_CBox_Simulation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_CBox_Simulation.Location = new System.Drawing.Point(328, 16);
            this.m_CBox_Simulation.Name = "m_CBox_Simulation";
            this.m_CBox_Simulation.Size = new System.Drawing.Size(80, 24);
            this.m_CBox_Simulation.TabIndex = 5;
            this.m_CBox_Simulation.Text = "Simulation";
            this.m_CBox_Simulation.CheckedChanged += new System.EventHandler(this.m_CBox_Simulation_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_RTB_State);
            this.groupBox1.Controls.Add(this.m_Btn_GetState);
            this.groupBox1.Controls.Add(this.m_Btn_ClearSM);
            this.groupBox1.Location = new System.Drawing.Point(16, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(304, 216);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Current State";
            // 
            // m_RTB_State
            // 
            this.m_RTB_State.Location = new System.Drawing.Point(8, 16);
            this.m_RTB_State.Name = "m_RTB_State";
            this.m_RTB_State.Size = new System.Drawing.Size(232, 192);
            this.m_RTB_State.TabIndex = 4;
            this.m_RTB_State.Text = "";
            // 
            // m_Btn_GetState
            // 
            this.m_Btn_GetState.Location = new System.Drawing.Point(248, 16);
            this.m_Btn_GetState.Name = "m_Btn_GetState";
            this.m_Btn_GetState.Size = new System.Drawing.Size(48, 24);
            this.m_Btn_GetState.TabIndex = 3;
            this.m_Btn_GetState.Text = "Get";
            this.m_Btn_GetState.Click += new System.EventHandler(this.m_Btn_GetState_Click);
            // 
            // m_Btn_ClearSM
            // 
            this.m_Btn_ClearSM.Location = new System.Drawing.Point(248, 56);
            this.m_Btn_ClearSM.Name = "m_Btn_ClearSM";
            this.m_Btn_ClearSM.Size = new System.Drawing.Size(48, 23);
            this.m_Btn_ClearSM.TabIndex = 6;
            this.m_Btn_ClearSM.Text = "Clear";
            this.m_Btn_ClearSM.Click += new System.EventHandler(this.m_Btn_ClearSM_Click);
            // 
            // m_Btn_Init
            // 
            this.m_Btn_Init.Location = new System.Drawing.Point(336, 56);
            this.m_Btn_Init.Name = "m_Btn_Init";
            this.m_Btn_Init.Size = new System.Drawing.Size(72, 24);
            this.m_Btn_Init.TabIndex = 3;
            this.m_Btn_Init.Text = "Init";
            this.m_Btn_Init.Click += new System.EventHandler(this.m_Btn_Init_Click);
            // 
            // m_Btn_Lamp_Off
            // 
            this.m_Btn_Lamp_Off.Location = new System.Drawing.Point(336, 96);
            this.m_Btn_Lamp_Off.Name = "m_Btn_Lamp_Off";
            this.m_Btn_Lamp_Off.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_Lamp_Off.TabIndex = 1;
            this.m_Btn_Lamp_Off.Text = "Lamp Off";
            this.m_Btn_Lamp_Off.Click += new System.EventHandler(this.m_Btn_Lamp_Off_Click);
            // 
            // m_Lbl_WarmUpTime
            // 
            this.m_Lbl_WarmUpTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Lbl_WarmUpTime.Location = new System.Drawing.Point(24, 24);
            this.m_Lbl_WarmUpTime.Name = "m_Lbl_WarmUpTime";
            this.m_Lbl_WarmUpTime.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_Lbl_WarmUpTime.Size = new System.Drawing.Size(120, 40);
            this.m_Lbl_WarmUpTime.TabIndex = 2;
            this.m_Lbl_WarmUpTime.Text = "0";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_Lbl_WarmUpTime);
            this.groupBox2.Location = new System.Drawing.Point(32, 280);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(168, 72);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Lamp ON elapsed Time";
            // 
            // m_TB_WarmUpTimeSetting
            // 
            this.m_TB_WarmUpTimeSetting.Location = new System.Drawing.Point(16, 24);
            this.m_TB_WarmUpTimeSetting.Name = "m_TB_WarmUpTimeSetting";
            this.m_TB_WarmUpTimeSetting.Size = new System.Drawing.Size(72, 20);
            this.m_TB_WarmUpTimeSetting.TabIndex = 4;
            this.m_TB_WarmUpTimeSetting.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.m_TB_WarmUpTimeSetting);
            this.groupBox3.Location = new System.Drawing.Point(216, 280);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(168, 72);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = " Warm Up Time setting ";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(104, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "Second(s)";
            // 
            // m_timer_ElapsedTime
            // 
            this.m_timer_ElapsedTime.Interval = 1000;
            this.m_timer_ElapsedTime.Tick += new System.EventHandler(this.m_timer_ElapsedTime_Tick);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.m_Led_LAMP_PWR_CTRL);
            this.groupBox4.Controls.Add(this.m_CheckBox_LAMP_PWR_CTRL_Switch);
            this.groupBox4.Location = new System.Drawing.Point(474, 24);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(102, 153);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Simple On/Off";
            // 
            // m_Led_LAMP_PWR_CTRL
            // 
            this.m_Led_LAMP_PWR_CTRL.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_LAMP_PWR_CTRL.LEDStatus = false;
            this.m_Led_LAMP_PWR_CTRL.Location = new System.Drawing.Point(20, 33);
            this.m_Led_LAMP_PWR_CTRL.Name = "m_Led_LAMP_PWR_CTRL";
            this.m_Led_LAMP_PWR_CTRL.Size = new System.Drawing.Size(16, 16);
            this.m_Led_LAMP_PWR_CTRL.TabIndex = 5;
            // 
            // m_CheckBox_LAMP_PWR_CTRL_Switch
            // 
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.Location = new System.Drawing.Point(63, 26);
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.Name = "m_CheckBox_LAMP_PWR_CTRL_Switch";
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.TabIndex = 4;
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_LAMP_PWR_CTRL_Switch_CheckedChanged);
            // 
            // FormControlLightSource
            // 
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.panel1);
            this.Name = "FormControlLightSource";
            this.Size = new System.Drawing.Size(592, 424);
            this.Load += new System.EventHandler(this.LoadControlLightSource);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		private void LoadControlLightSource(object sender, System.EventArgs e)
		{
			// The panel works on the shared singleton, so the mode and state shown here are the
			// same ones every other user of ControlLightSource sees.
			ObjControlLightSource = ControlLightSource.GetSingleton();
			ObjControlLightSource.RegisterTransitionTable(XML_FILE_PATH.LightSourceXmlFile);
			// Setting Checked raises CheckedChanged only when the value changes. The handler then
			// writes the same mode back, so this only syncs the box.
			if(ObjControlLightSource.SimulationMode == eSimulationMode.SIMULATION)
			{
				m_CBox_Simulation.Checked = true;
			}
			else
			{
				m_CBox_Simulation.Checked = false;
			}
			// Replaces any earlier text, so the log starts with one line; the Get handler appends
			// to it after that.
			m_RTB_State.Text = ObjControlLightSource.CurrentState.ToString()+"\n";
			// Fills the field from the stored warm-up time, because Lamp On parses this field and
			// writes the result back.
			m_TB_WarmUpTimeSetting.Text = ControlLightSource.WarmUpTime.ToString();
		}

		/// <summary>
		/// The designer sets Checked before it attaches this handler, so the first call comes from
		/// Load or a click, after the singleton is set.
		/// </summary>
		private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
		{
			if(m_CBox_Simulation.Checked == true)
			{
				ObjControlLightSource.SimulationMode = eSimulationMode.SIMULATION;
			}		
			if(m_CBox_Simulation.Checked == false)
			{
				ObjControlLightSource.SimulationMode = eSimulationMode.NON_SIMULATION;
			}
		}

		private void m_Btn_GetState_Click(object sender, System.EventArgs e)
		{
			m_RTB_State.Text = m_RTB_State.Text + ObjControlLightSource.CurrentState.ToString()+"\n";
			m_RTB_State.Focus();
			// Moves the caret to the end so the newest state line scrolls into view.
			m_RTB_State.SelectionStart = m_RTB_State.Text.Length;
			m_RTB_State.ScrollToCaret();
		}

		private void m_Btn_Init_Click(object sender, System.EventArgs e)
		{
			ObjControlLightSource.Transit(STATE_NAME.LAMP_SOURCE_INIT);
			// Reuses the Get handler to append the state reached after the transition.
			m_Btn_GetState_Click(sender,e);
		}

		private void m_Btn_Lamp_Off_Click(object sender, System.EventArgs e)
		{
			ObjControlLightSource.SetState(STATE_NAME.LAMP_OFF);
			m_TB_WarmUpTimeSetting.Enabled = true;
			// The elapsed counter is reset here, so the next Lamp On counts from zero.
			m_timer_ElapsedTime.Enabled    = false;
			LampOnElapsedTimerState.uiCounter = 0;
			m_Btn_GetState_Click(sender, e);
		}

		private void m_Btn_Lamp_On_Click(object sender, System.EventArgs e)
		{
			// The warm-up time entered is the one this Lamp On's count ends at.
			ControlLightSource.WarmUpTime = UInt32.Parse(m_TB_WarmUpTimeSetting.Text);
			// UInt32.Parse throws on empty, negative or non-numeric text, and this happens before
			// the state changes.
			ObjControlLightSource.SetState(STATE_NAME.LAMP_ON);
			// The warm-up setting is locked while the lamp is being timed.
			m_TB_WarmUpTimeSetting.Enabled = false;
			// The counter is not reset here, so pressing Lamp On twice without Lamp Off keeps
			// counting from the earlier total.
			m_timer_ElapsedTime.Enabled = true;		
			m_Btn_GetState_Click(sender,e);
		}

		/// <summary>
		/// With a warm-up time of 0, the first tick already gives 1, so the ended state is not set.
		/// </summary>
		private void UpdateLampOnElapsedTime(object state)
		{
			uint uiMins;
			uint uiSeconds;
			// The timer ticks every 1000 ms, so the counter counts seconds. The equality test sets
			// the warm-up-ended state once, on the tick where the count reaches WarmUpTime.
			if((++LampOnElapsedTimerState.uiCounter) == ControlLightSource.WarmUpTime)
			{
				ObjControlLightSource.SetState(STATE_NAME.LAMP_ON_WARM_UP_ENDED);
				// The GetState handler does not read its arguments, so null is passed for both.
				this.m_Btn_GetState_Click(null, null);
			}
			uiMins = LampOnElapsedTimerState.uiCounter/60;
			// After 125 s the label reads "2:5", because seconds are not zero-padded.
			uiSeconds = LampOnElapsedTimerState.uiCounter%60;
			m_Lbl_WarmUpTime.Text = uiMins.ToString() + ":" + uiSeconds.ToString();
		}

		private void m_Btn_ClearSM_Click(object sender, System.EventArgs e)
		{
			this.m_RTB_State.Clear();
		}

		private void m_timer_ElapsedTime_Tick(object sender, System.EventArgs e)
		{
			// A Forms timer raises Tick on the UI thread, so the update can set the label and
			// state directly. The unused state argument gets null.
			UpdateLampOnElapsedTime(null);		
		}

        private void m_CheckBox_LAMP_PWR_CTRL_Switch_CheckedChanged(object sender, System.EventArgs e)
        {
            bool bChecked = m_CheckBox_LAMP_PWR_CTRL_Switch.Checked;
            // Both the singleton and its client initialization are used again on every toggle.
            Lamp_IO_Control ObjSimplePowerControl = Lamp_IO_Control.GetSingleton();

            // The client control is initialized on every toggle, before the lamp is switched.
            ObjSimplePowerControl.InitClientControl();
            if (bChecked)
                ObjSimplePowerControl.TurnLamp(Lamp_IO_Control.eLampState.LAMP_ON);
            else
                ObjSimplePowerControl.TurnLamp(Lamp_IO_Control.eLampState.LAMP_OFF);
            // The LED shows the checkbox state, not a value read back from the lamp.
            m_Led_LAMP_PWR_CTRL.LEDStatus = bChecked;
        }
	}
}

/*
 * Provides a test panel for the vacuum chuck. On Load it takes the ControlVacuumChuck and
 * Functional_Vacuum_Control singletons, registers the chuck's transition table from its XML file
 * and sets the Simulation checkbox to the current mode. The Init, Hold and Release buttons ask the
 * state machine to transit and then log the resulting state. Read copies the pump and valve
 * outputs, both vacuum inputs and the analog value into the LEDs, checkboxes and text box as a
 * one-time snapshot.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Instruments;

using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.UI;
using Pelmemex.VelnoRia.FunctionalControls;

namespace Pelmemex.VelnoRia.Instruments
{
	/// <summary>
	/// Summary description for FormControlVacuumChuck.
	/// </summary>
	public class FormControlVacuumChuck : System.Windows.Forms.UserControl
	{
		ControlVacuumChuck ObjControlVacuumChuck;
		Functional_Vacuum_Control ObjFunctional_Vacuum_Control;

		
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox m_CBox_Simulation;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RichTextBox m_RTB_State;
		private System.Windows.Forms.Button m_Btn_GetState;
		private System.Windows.Forms.Button m_Btn_Init;
		private System.Windows.Forms.Button m_Btn_ClearSM;
		private System.Windows.Forms.Button m_Btn_Release;
		private System.Windows.Forms.Button m_Btn_Hold;
		private System.Windows.Forms.GroupBox groupBox5;
		private Pelmemex.VelnoRia.UI.LED m_Led_VAC_PMP_CTRL;
		private System.Windows.Forms.CheckBox m_CheckBox_VAC_PMP_CTRL_Switch;
		private System.Windows.Forms.GroupBox groupBox6;
		private Pelmemex.VelnoRia.UI.LED m_Led_VAC_VALVE_CTRL;
		private System.Windows.Forms.CheckBox m_CheckBox_VAC_VALVE_CTRL_Switch;
		private System.Windows.Forms.GroupBox groupBox20;
		private Pelmemex.VelnoRia.UI.LED m_Led_VACUUM_SW;
		private System.Windows.Forms.GroupBox groupBox21;
		private Pelmemex.VelnoRia.UI.LED m_Led_ATM_SW;
		private System.Windows.Forms.GroupBox groupBox34;
		private System.Windows.Forms.TextBox m_tb_AI0;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button m_Btn_Read;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormControlVacuumChuck()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components stays null unless container-owned components are added, so the null check
			// guards the Dispose call.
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
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_RTB_State = new System.Windows.Forms.RichTextBox();
			this.m_Btn_GetState = new System.Windows.Forms.Button();
			this.m_Btn_ClearSM = new System.Windows.Forms.Button();
			this.m_Btn_Init = new System.Windows.Forms.Button();
			this.m_Btn_Hold = new System.Windows.Forms.Button();
			this.m_Btn_Release = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.m_Led_VAC_PMP_CTRL = new Pelmemex.VelnoRia.UI.LED();
			this.m_CheckBox_VAC_PMP_CTRL_Switch = new System.Windows.Forms.CheckBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.m_Led_VAC_VALVE_CTRL = new Pelmemex.VelnoRia.UI.LED();
			this.m_CheckBox_VAC_VALVE_CTRL_Switch = new System.Windows.Forms.CheckBox();
			this.groupBox20 = new System.Windows.Forms.GroupBox();
			this.m_Led_VACUUM_SW = new Pelmemex.VelnoRia.UI.LED();
			this.groupBox21 = new System.Windows.Forms.GroupBox();
			this.m_Led_ATM_SW = new Pelmemex.VelnoRia.UI.LED();
			this.groupBox34 = new System.Windows.Forms.GroupBox();
			this.m_tb_AI0 = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.m_Btn_Read = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox20.SuspendLayout();
			this.groupBox21.SuspendLayout();
			this.groupBox34.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.m_CBox_Simulation);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Controls.Add(this.m_Btn_Init);
			this.panel1.Controls.Add(this.m_Btn_Hold);
			this.panel1.Controls.Add(this.m_Btn_Release);
			this.panel1.Location = new System.Drawing.Point(16, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(374, 240);
			this.panel1.TabIndex = 2;
			// 
			// m_CBox_Simulation
			// 
			this.m_CBox_Simulation.Checked = true;
			this.m_CBox_Simulation.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_CBox_Simulation.Location = new System.Drawing.Point(282, 14);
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
			this.groupBox1.Size = new System.Drawing.Size(248, 216);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Current State";
			// 
			// m_RTB_State
			// 
			this.m_RTB_State.Location = new System.Drawing.Point(8, 16);
			this.m_RTB_State.Name = "m_RTB_State";
			this.m_RTB_State.Size = new System.Drawing.Size(221, 152);
			this.m_RTB_State.TabIndex = 4;
			this.m_RTB_State.Text = "";
			// 
			// m_Btn_GetState
			// 
			this.m_Btn_GetState.Location = new System.Drawing.Point(181, 185);
			this.m_Btn_GetState.Name = "m_Btn_GetState";
			this.m_Btn_GetState.Size = new System.Drawing.Size(48, 24);
			this.m_Btn_GetState.TabIndex = 3;
			this.m_Btn_GetState.Text = "Get";
			this.m_Btn_GetState.Click += new System.EventHandler(this.m_Btn_GetState_Click);
			// 
			// m_Btn_ClearSM
			// 
			this.m_Btn_ClearSM.Location = new System.Drawing.Point(101, 186);
			this.m_Btn_ClearSM.Name = "m_Btn_ClearSM";
			this.m_Btn_ClearSM.Size = new System.Drawing.Size(56, 23);
			this.m_Btn_ClearSM.TabIndex = 6;
			this.m_Btn_ClearSM.Text = "Clear";
			this.m_Btn_ClearSM.Click += new System.EventHandler(this.m_Btn_ClearSM_Click);
			// 
			// m_Btn_Init
			// 
			this.m_Btn_Init.Location = new System.Drawing.Point(282, 46);
			this.m_Btn_Init.Name = "m_Btn_Init";
			this.m_Btn_Init.Size = new System.Drawing.Size(72, 24);
			this.m_Btn_Init.TabIndex = 3;
			this.m_Btn_Init.Text = "Init";
			this.m_Btn_Init.Click += new System.EventHandler(this.m_Btn_Init_Click);
			// 
			// m_Btn_Hold
			// 
			this.m_Btn_Hold.Location = new System.Drawing.Point(282, 86);
			this.m_Btn_Hold.Name = "m_Btn_Hold";
			this.m_Btn_Hold.Size = new System.Drawing.Size(72, 23);
			this.m_Btn_Hold.TabIndex = 1;
			this.m_Btn_Hold.Text = "Hold";
			this.m_Btn_Hold.Click += new System.EventHandler(this.m_Btn_Hold_Click);
			// 
			// m_Btn_Release
			// 
			this.m_Btn_Release.Location = new System.Drawing.Point(282, 126);
			this.m_Btn_Release.Name = "m_Btn_Release";
			this.m_Btn_Release.Size = new System.Drawing.Size(72, 23);
			this.m_Btn_Release.TabIndex = 0;
			this.m_Btn_Release.Text = "Release";
			this.m_Btn_Release.Click += new System.EventHandler(this.m_Btn_Release_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.m_Led_VAC_PMP_CTRL);
			this.groupBox5.Controls.Add(this.m_CheckBox_VAC_PMP_CTRL_Switch);
			this.groupBox5.Location = new System.Drawing.Point(450, 16);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(120, 56);
			this.groupBox5.TabIndex = 7;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "VAC_PMP_CTRL";
			// 
			// m_Led_VAC_PMP_CTRL
			// 
			this.m_Led_VAC_PMP_CTRL.BackColor = System.Drawing.Color.DarkGreen;
			this.m_Led_VAC_PMP_CTRL.LEDStatus = false;
			this.m_Led_VAC_PMP_CTRL.Location = new System.Drawing.Point(16, 24);
			this.m_Led_VAC_PMP_CTRL.Name = "m_Led_VAC_PMP_CTRL";
			this.m_Led_VAC_PMP_CTRL.Size = new System.Drawing.Size(16, 16);
			this.m_Led_VAC_PMP_CTRL.TabIndex = 3;
			// 
			// m_CheckBox_VAC_PMP_CTRL_Switch
			// 
			this.m_CheckBox_VAC_PMP_CTRL_Switch.Location = new System.Drawing.Point(56, 19);
			this.m_CheckBox_VAC_PMP_CTRL_Switch.Name = "m_CheckBox_VAC_PMP_CTRL_Switch";
			this.m_CheckBox_VAC_PMP_CTRL_Switch.Size = new System.Drawing.Size(16, 24);
			this.m_CheckBox_VAC_PMP_CTRL_Switch.TabIndex = 3;
			this.m_CheckBox_VAC_PMP_CTRL_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_VAC_PMP_CTRL_Switch_CheckedChanged);
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.m_Led_VAC_VALVE_CTRL);
			this.groupBox6.Controls.Add(this.m_CheckBox_VAC_VALVE_CTRL_Switch);
			this.groupBox6.Location = new System.Drawing.Point(450, 95);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(120, 56);
			this.groupBox6.TabIndex = 8;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "VAC_VALVE_CTRL";
			// 
			// m_Led_VAC_VALVE_CTRL
			// 
			this.m_Led_VAC_VALVE_CTRL.BackColor = System.Drawing.Color.DarkGreen;
			this.m_Led_VAC_VALVE_CTRL.LEDStatus = false;
			this.m_Led_VAC_VALVE_CTRL.Location = new System.Drawing.Point(16, 24);
			this.m_Led_VAC_VALVE_CTRL.Name = "m_Led_VAC_VALVE_CTRL";
			this.m_Led_VAC_VALVE_CTRL.Size = new System.Drawing.Size(16, 16);
			this.m_Led_VAC_VALVE_CTRL.TabIndex = 3;
			// 
			// m_CheckBox_VAC_VALVE_CTRL_Switch
			// 
			this.m_CheckBox_VAC_VALVE_CTRL_Switch.Location = new System.Drawing.Point(56, 19);
			this.m_CheckBox_VAC_VALVE_CTRL_Switch.Name = "m_CheckBox_VAC_VALVE_CTRL_Switch";
			this.m_CheckBox_VAC_VALVE_CTRL_Switch.Size = new System.Drawing.Size(16, 24);
			this.m_CheckBox_VAC_VALVE_CTRL_Switch.TabIndex = 3;
			// 
			// groupBox20
			// 
			this.groupBox20.Controls.Add(this.m_Led_VACUUM_SW);
			this.groupBox20.Location = new System.Drawing.Point(604, 16);
			this.groupBox20.Name = "groupBox20";
			this.groupBox20.Size = new System.Drawing.Size(112, 56);
			this.groupBox20.TabIndex = 9;
			this.groupBox20.TabStop = false;
			this.groupBox20.Text = "VACUUM_SW";
			// 
			// m_Led_VACUUM_SW
			// 
			this.m_Led_VACUUM_SW.BackColor = System.Drawing.Color.DarkGreen;
			this.m_Led_VACUUM_SW.LEDStatus = false;
			this.m_Led_VACUUM_SW.Location = new System.Drawing.Point(40, 32);
			this.m_Led_VACUUM_SW.Name = "m_Led_VACUUM_SW";
			this.m_Led_VACUUM_SW.Size = new System.Drawing.Size(16, 16);
			this.m_Led_VACUUM_SW.TabIndex = 5;
			// 
			// groupBox21
			// 
			this.groupBox21.Controls.Add(this.m_Led_ATM_SW);
			this.groupBox21.Location = new System.Drawing.Point(604, 95);
			this.groupBox21.Name = "groupBox21";
			this.groupBox21.Size = new System.Drawing.Size(112, 56);
			this.groupBox21.TabIndex = 10;
			this.groupBox21.TabStop = false;
			this.groupBox21.Text = "ATM_SW";
			// 
			// m_Led_ATM_SW
			// 
			this.m_Led_ATM_SW.BackColor = System.Drawing.Color.DarkGreen;
			this.m_Led_ATM_SW.LEDStatus = false;
			this.m_Led_ATM_SW.Location = new System.Drawing.Point(40, 32);
			this.m_Led_ATM_SW.Name = "m_Led_ATM_SW";
			this.m_Led_ATM_SW.Size = new System.Drawing.Size(16, 16);
			this.m_Led_ATM_SW.TabIndex = 5;
			// 
			// groupBox34
			// 
			this.groupBox34.Controls.Add(this.m_tb_AI0);
			this.groupBox34.Controls.Add(this.label6);
			this.groupBox34.Location = new System.Drawing.Point(450, 172);
			this.groupBox34.Name = "groupBox34";
			this.groupBox34.Size = new System.Drawing.Size(266, 30);
			this.groupBox34.TabIndex = 11;
			this.groupBox34.TabStop = false;
			// 
			// m_tb_AI0
			// 
			this.m_tb_AI0.Location = new System.Drawing.Point(175, 7);
			this.m_tb_AI0.Name = "m_tb_AI0";
			this.m_tb_AI0.Size = new System.Drawing.Size(85, 20);
			this.m_tb_AI0.TabIndex = 1;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(1, 10);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(166, 13);
			this.label6.TabIndex = 0;
			this.label6.Text = "ai0/AI_VAC_SW_ANALOG_OUT";
			// 
			// m_Btn_Read
			// 
			this.m_Btn_Read.Location = new System.Drawing.Point(450, 232);
			this.m_Btn_Read.Name = "m_Btn_Read";
			this.m_Btn_Read.Size = new System.Drawing.Size(72, 24);
			this.m_Btn_Read.TabIndex = 12;
			this.m_Btn_Read.Text = "Read";
			this.m_Btn_Read.Click += new System.EventHandler(this.m_Btn_Read_Click);
			// 
			// FormControlVacuumChuck
			// 
			this.Controls.Add(this.m_Btn_Read);
			this.Controls.Add(this.groupBox34);
			this.Controls.Add(this.groupBox21);
			this.Controls.Add(this.groupBox20);
			this.Controls.Add(this.groupBox6);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.panel1);
			this.Name = "FormControlVacuumChuck";
			this.Size = new System.Drawing.Size(800, 600);
			this.Load += new System.EventHandler(this.LoadControlVacuumChuck);
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox20.ResumeLayout(false);
			this.groupBox21.ResumeLayout(false);
			this.groupBox34.ResumeLayout(false);
			this.groupBox34.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The two singleton fields are set only here, so every handler below depends on Load
		/// having run first.
		/// </summary>
		private void LoadControlVacuumChuck(object sender, System.EventArgs e)
		{			
			ObjControlVacuumChuck		= ControlVacuumChuck.GetSingleton();
			ObjFunctional_Vacuum_Control= Functional_Vacuum_Control.GetSingleton();

			ObjControlVacuumChuck.RegisterTransitionTable(XML_FILE_PATH.VacuumChuckXmlFile);

			// Assigning Checked raises CheckedChanged when the value changes, and that handler
			// writes SimulationMode back. ObjControlVacuumChuck is already set by this point.
			if (ObjControlVacuumChuck.SimulationMode == eSimulationMode.SIMULATION_MODE)
				m_CBox_Simulation.Checked = true;
			else
				m_CBox_Simulation.Checked = false;
		
			m_RTB_State.Text = ObjControlVacuumChuck.CurrentState.ToString() + "\n";
		}

		/// <summary>
		/// Two separate ifs, and exactly one matches: checked maps to SIMULATION_MODE and unchecked
		/// to NORMAL_MODE.
		/// </summary>
		private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
		{
			if (m_CBox_Simulation.Checked == true)
				ObjControlVacuumChuck.SimulationMode = eSimulationMode.SIMULATION_MODE;

			if (m_CBox_Simulation.Checked == false)
				ObjControlVacuumChuck.SimulationMode = eSimulationMode.NORMAL_MODE;		
		}

		private void m_Btn_GetState_Click(object sender, System.EventArgs e)
		{
			// Appends rather than replaces, so the box keeps a history until Clear. Moving the
			// caret to the end before ScrollToCaret keeps the newest line in view.
			m_RTB_State.Text += (ObjControlVacuumChuck.CurrentState.ToString() + "\n");
			
			m_RTB_State.Focus();
			m_RTB_State.SelectionStart = m_RTB_State.Text.Length;
			m_RTB_State.ScrollToCaret();
		}

		// Init event
		private void m_Btn_Init_Click(object sender, System.EventArgs e)
		{
			// Logs the state reached after Transit returns by reusing the Get handler. Hold and
			// Release do the same.
			ObjControlVacuumChuck.Transit(STATE_NAME.FS_VAC_INIT);
			this.m_Btn_GetState_Click(sender, e);
		}

		// Hold event
		private void m_Btn_Hold_Click(object sender, System.EventArgs e)
		{
			ObjControlVacuumChuck.Transit(STATE_NAME.FS_VAC_HOLD);
			this.m_Btn_GetState_Click(sender, e);
		}

		// Release event
		private void m_Btn_Release_Click(object sender, System.EventArgs e)
		{
			ObjControlVacuumChuck.Transit(STATE_NAME.FS_VAC_RELEASE);
			this.m_Btn_GetState_Click(sender, e);
		}
		
		// Clear Button
		private void m_Btn_ClearSM_Click(object sender, System.EventArgs e)
		{
			m_RTB_State.Clear();
		}

		private void m_CheckBox_VAC_PMP_CTRL_Switch_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}

		private void m_Btn_Read_Click(object sender, System.EventArgs e)
		{
			// Setting this checkbox raises its CheckedChanged handler, which has no body, so the
			// panel only shows the outputs and never writes them.
			if (ObjFunctional_Vacuum_Control.DO_VAC_PMP_CTRL)
			{
				m_Led_VAC_PMP_CTRL.LEDStatus = true;
				m_CheckBox_VAC_PMP_CTRL_Switch.Checked = true;
			}
			else
			{
				m_Led_VAC_PMP_CTRL.LEDStatus = false;
				m_CheckBox_VAC_PMP_CTRL_Switch.Checked = false;
			}

			if (ObjFunctional_Vacuum_Control.DO_VAC_VALVE_CTRL)
			{
				m_Led_VAC_VALVE_CTRL.LEDStatus = true;
				m_CheckBox_VAC_VALVE_CTRL_Switch.Checked = true;
			}
			else
			{
				m_Led_VAC_VALVE_CTRL.LEDStatus = false;
				m_CheckBox_VAC_VALVE_CTRL_Switch.Checked = false;
			}

			if (ObjFunctional_Vacuum_Control.DI_VACUUM_SENSED)
				m_Led_VACUUM_SW.LEDStatus = true;
			else
				m_Led_VACUUM_SW.LEDStatus = false;

			if (ObjFunctional_Vacuum_Control.DI_ATM_SENSED)
				m_Led_ATM_SW.LEDStatus = true;
			else
				m_Led_ATM_SW.LEDStatus = false;

			// Shows the analog reading as Convert.ToString formats it. The value stays until the
			// next Read click.
			m_tb_AI0.Text = Convert.ToString(ObjFunctional_Vacuum_Control.AI_VAC_SW_ANALOG_OUT) ;
		}
	}
}

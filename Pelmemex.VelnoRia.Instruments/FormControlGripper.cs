/*
 * Gives an operator a panel for driving the gripper controller's state machine by hand and
 * watching its state. On load it takes the shared controller instance, registers the gripper
 * transition table, mirrors the controller's simulation mode into the checkbox and fills the
 * position list. The Init and Default buttons request transitions, and the Set button passes the
 * selected list index to SetState. After each of these requests, the Get handler appends the
 * controller's current state to the text box, and Clear empties that log. The controller field is
 * assigned only in Load, so the handlers depend on Load having run first.
 */
namespace Pelmemex.VelnoRia.Instruments
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
    using Pelmemex.VelnoRia.Common;
    using Pelmemex.VelnoRia.FunctionalControls;

	/// <summary>
	/// Summary description for FormControlGripper.
	/// </summary>
	public class FormControlGripper : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Holds the shared instance from ControlGripper.GetSingleton, so changes made here are
        /// seen by any other code using that singleton.
        /// </summary>
        private ControlGripper ObjControlGripper;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox m_CBox_Simulation;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox m_RTB_State;
        private System.Windows.Forms.Button m_Btn_GetState;
        private System.Windows.Forms.Button m_Btn_Init;
        private System.Windows.Forms.Button m_Btn_ClearSM;
        private System.Windows.Forms.Button m_Btn_DefaultPosition;
        private System.Windows.Forms.Button m_Btn_SetPosition;
        private System.Windows.Forms.ComboBox m_ComboBox_GripperPosition;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Builds the controls only; the controller is not bound until the Load event fires.
		/// </summary>
		public FormControlGripper()
		{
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_ComboBox_GripperPosition = new System.Windows.Forms.ComboBox();
            this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_RTB_State = new System.Windows.Forms.RichTextBox();
            this.m_Btn_GetState = new System.Windows.Forms.Button();
            this.m_Btn_ClearSM = new System.Windows.Forms.Button();
            this.m_Btn_Init = new System.Windows.Forms.Button();
            this.m_Btn_DefaultPosition = new System.Windows.Forms.Button();
            this.m_Btn_SetPosition = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.m_ComboBox_GripperPosition);
            this.panel1.Controls.Add(this.m_CBox_Simulation);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.m_Btn_Init);
            this.panel1.Controls.Add(this.m_Btn_DefaultPosition);
            this.panel1.Controls.Add(this.m_Btn_SetPosition);
            this.panel1.Location = new System.Drawing.Point(16, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(488, 240);
            this.panel1.TabIndex = 2;
            // 
            // m_ComboBox_GripperPosition
            // 
            this.m_ComboBox_GripperPosition.Items.AddRange(new object[] {
            "10",
            "15",
            "20",
            "25",
            "30",
            "35",
            "40"});
            this.m_ComboBox_GripperPosition.Location = new System.Drawing.Point(392, 169);
            this.m_ComboBox_GripperPosition.Name = "m_ComboBox_GripperPosition";
            this.m_ComboBox_GripperPosition.Size = new System.Drawing.Size(72, 21);
            this.m_ComboBox_GripperPosition.TabIndex = 7;
            this.m_ComboBox_GripperPosition.Text = "10";
            // 
            // m_CBox_Simulation
            // 
            this.m_CBox_Simulation.Checked = true;
            this.m_CBox_Simulation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_CBox_Simulation.Location = new System.Drawing.Point(392, 16);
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
            this.groupBox1.Size = new System.Drawing.Size(360, 216);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Current State";
            // 
            // m_RTB_State
            // 
            this.m_RTB_State.Location = new System.Drawing.Point(8, 16);
            this.m_RTB_State.Name = "m_RTB_State";
            this.m_RTB_State.Size = new System.Drawing.Size(344, 152);
            this.m_RTB_State.TabIndex = 4;
            this.m_RTB_State.Text = "";
            // 
            // m_Btn_GetState
            // 
            this.m_Btn_GetState.Location = new System.Drawing.Point(288, 184);
            this.m_Btn_GetState.Name = "m_Btn_GetState";
            this.m_Btn_GetState.Size = new System.Drawing.Size(48, 24);
            this.m_Btn_GetState.TabIndex = 3;
            this.m_Btn_GetState.Text = "Get";
            this.m_Btn_GetState.Click += new System.EventHandler(this.m_Btn_GetState_Click);
            // 
            // m_Btn_ClearSM
            // 
            this.m_Btn_ClearSM.Location = new System.Drawing.Point(216, 184);
            this.m_Btn_ClearSM.Name = "m_Btn_ClearSM";
            this.m_Btn_ClearSM.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_ClearSM.TabIndex = 6;
            this.m_Btn_ClearSM.Text = "Clear";
            this.m_Btn_ClearSM.Click += new System.EventHandler(this.m_Btn_ClearSM_Click);
            // 
            // m_Btn_Init
            // 
            this.m_Btn_Init.Location = new System.Drawing.Point(392, 48);
            this.m_Btn_Init.Name = "m_Btn_Init";
            this.m_Btn_Init.Size = new System.Drawing.Size(72, 24);
            this.m_Btn_Init.TabIndex = 3;
            this.m_Btn_Init.Text = "Init";
            this.m_Btn_Init.Click += new System.EventHandler(this.m_Btn_Init_Click);
            // 
            // m_Btn_DefaultPosition
            // 
            this.m_Btn_DefaultPosition.Location = new System.Drawing.Point(392, 88);
            this.m_Btn_DefaultPosition.Name = "m_Btn_DefaultPosition";
            this.m_Btn_DefaultPosition.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_DefaultPosition.TabIndex = 1;
            this.m_Btn_DefaultPosition.Text = "Default";
            this.m_Btn_DefaultPosition.Click += new System.EventHandler(this.m_Btn_DefaultPosition_Click);
            // 
            // m_Btn_SetPosition
            // 
            this.m_Btn_SetPosition.Location = new System.Drawing.Point(392, 128);
            this.m_Btn_SetPosition.Name = "m_Btn_SetPosition";
            this.m_Btn_SetPosition.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_SetPosition.TabIndex = 0;
            this.m_Btn_SetPosition.Text = "Set";
            this.m_Btn_SetPosition.Click += new System.EventHandler(this.m_Btn_SetPosition_Click);
            // 
            // FormControlGripper
            // 
            this.Controls.Add(this.panel1);
            this.Name = "FormControlGripper";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.LoadControlGripper);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        private void LoadControlGripper(object sender, System.EventArgs e)
        {
            this.ObjControlGripper = ControlGripper.GetSingleton();
            // Registered before any button can be clicked, so the Transit and SetState calls below
            // run against this table.
            this.ObjControlGripper.RegisterTransitionTable(Common.XML_FILE_PATH.GripperXmlFile);

            // The checkbox follows the controller's current mode instead of the designer's checked
            // default; for example, a controller with simulation off clears the box here.
            if (this.ObjControlGripper.SimulationMode == Common.eSimulationMode.enSimulationOn)
            {
                this.m_CBox_Simulation.Checked = true;
            }
            else
            {
                this.m_CBox_Simulation.Checked = false;
            }

            // Replaces the designer's numeric items, so the index picked in the list maps to the
            // eGripperPos order: 0 Close, 1 SemiOpen, 2 Open.
            this.m_ComboBox_GripperPosition.Items.Clear();
            this.m_ComboBox_GripperPosition.Items.Add(eGripperPos.enGripperPosClose.ToString());
            this.m_ComboBox_GripperPosition.Items.Add(eGripperPos.enGripperPosSemiOpen.ToString());
            this.m_ComboBox_GripperPosition.Items.Add(eGripperPos.enGripperPosOpen.ToString());
            // Selects Close so SelectedIndex is never -1 at load.
            this.m_ComboBox_GripperPosition.SelectedIndex = 0;

            // Assigns rather than appends, so the log starts with a single line holding the state
            // at load time.
            this.m_RTB_State.Text = this.ObjControlGripper.CurrentState.ToString() + "\n";

        }

        /// <summary>
        /// Checked maps to enSimulationOn and unchecked to enSimulationOff, so whichever value the
        /// box holds, one of the two tests applies.
        /// </summary>
        private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
        {
            // Setting Checked in Load raises this handler, so the mode read from the controller is
            // written straight back.
            if (this.m_CBox_Simulation.Checked == true)
                this.ObjControlGripper.SimulationMode = Pelmemex.VelnoRia.Common.eSimulationMode.enSimulationOn;

            if (this.m_CBox_Simulation.Checked == false)
                this.ObjControlGripper.SimulationMode = Pelmemex.VelnoRia.Common.eSimulationMode.enSimulationOff;
        }

        private void m_Btn_GetState_Click(object sender, System.EventArgs e)
        {
            // Appends and scrolls to the end so the latest state stays in view.
            this.m_RTB_State.Text = this.m_RTB_State.Text + this.ObjControlGripper.CurrentState.ToString() + "\n";
            // Setting Text resets the caret to the start, so the caret is moved to Text.Length
            // before ScrollToCaret.
            this.m_RTB_State.Focus();
            this.m_RTB_State.SelectionStart = this.m_RTB_State.Text.Length;
            this.m_RTB_State.ScrollToCaret(); 

        }

        private void m_Btn_Init_Click(object sender, System.EventArgs e)
        {
            int iRetTransit = 1;

            // The return code is ignored; the appended state line is the only feedback.
            iRetTransit = this.ObjControlGripper.Transit(Pelmemex.VelnoRia.Common.STATE_NAME.STATE_FORCED_TRANSIT_INIT);

            // Reuses the Get handler, so the state after the transit is logged exactly as a Get
            // click would log it.
            this.m_Btn_GetState_Click(sender, e);        
        }

        private void m_Btn_DefaultPosition_Click(object sender, System.EventArgs e)
        {
            int iRetTransit = 1;
            
            // Only a Transit is used, with no SetState first, so no position arguments are passed.
            iRetTransit = this.ObjControlGripper.Transit(Pelmemex.VelnoRia.Common.STATE_NAME.STATE_GRIPPER_DEFAULTPOSITION);
  
            // Logs the resulting state through the same Get handler as Init does.
            this.m_Btn_GetState_Click(sender, e);        
        }

        private void m_Btn_SetPosition_Click(object sender, System.EventArgs e)
        {
            int iRetCode = 1;

            // The list index is sent rather than the text, so the order of items added at load
            // sets the position meaning. If the operator has typed text, the index can be -1, and
            // nothing is sent.
            if (this.m_ComboBox_GripperPosition.SelectedIndex < 0)
                return;
            // With the items added at load, picking the second entry sends 1, which is SemiOpen.
            int iObj1 = this.m_ComboBox_GripperPosition.SelectedIndex;
            // The second argument is always 0 from this panel.
            int iObj2 = 0;


            // Only SetState is called, so no transition runs and the logged state shows whatever
            // SetState leaves.
            iRetCode = this.ObjControlGripper.SetState(Pelmemex.VelnoRia.Common.STATE_NAME.STATE_GRIPPER_SETPOSITION, iObj1, iObj2);
            this.m_Btn_GetState_Click(sender, e);

        }

        /// <summary>
        /// Clears only the on-screen log; the controller's state is not touched.
        /// </summary>
        private void m_Btn_ClearSM_Click(object sender, System.EventArgs e)
        {
            (this.m_RTB_State).Clear();
        }

	}
}

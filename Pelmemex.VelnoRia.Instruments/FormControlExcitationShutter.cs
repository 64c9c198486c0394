/*
 * Hosts a test panel for the excitation shutter state machine: on load it takes the shared
 * ControlExcitationShutter, registers its transition table from XML, mirrors its simulation mode
 * in the check box and shows the current state. The buttons request forced init, close or open
 * transitions and append each resulting state to a scrolling log.
 */
namespace Pelmemex.VelnoRia.Instruments
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
    using Pelmemex.VelnoRia.Common;

	/// <summary>
	/// Summary description for FormControlExcitationShutter.
	/// </summary>
	public class FormControlExcitationShutter : System.Windows.Forms.UserControl
	{

        /// <summary>
        /// Null until the Load event runs, so handlers that touch it rely on Load having fired
        /// first.
        /// </summary>
        private ControlExcitationShutter ObjControlExcitationShutter;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox m_CBox_Simulation;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox m_RTB_State;
        private System.Windows.Forms.Button m_Btn_GetState;
        private System.Windows.Forms.Button m_Btn_Init;
        private System.Windows.Forms.Button m_Btn_CloseExShutter;
        private System.Windows.Forms.Button m_Btn_OpenShutter;
       private System.Windows.Forms.Button m_Btn_ClearSM;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormControlExcitationShutter()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed; the shared state machine outlives this
			// control.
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
			this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_RTB_State = new System.Windows.Forms.RichTextBox();
			this.m_Btn_GetState = new System.Windows.Forms.Button();
			this.m_Btn_Init = new System.Windows.Forms.Button();
			this.m_Btn_CloseExShutter = new System.Windows.Forms.Button();
			this.m_Btn_OpenShutter = new System.Windows.Forms.Button();
			this.m_Btn_ClearSM = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.m_CBox_Simulation);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Controls.Add(this.m_Btn_Init);
			this.panel1.Controls.Add(this.m_Btn_CloseExShutter);
			this.panel1.Controls.Add(this.m_Btn_OpenShutter);
			this.panel1.Location = new System.Drawing.Point(16, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(488, 240);
			this.panel1.TabIndex = 2;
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
			// m_Btn_Init
			// 
			this.m_Btn_Init.Location = new System.Drawing.Point(392, 48);
			this.m_Btn_Init.Name = "m_Btn_Init";
			this.m_Btn_Init.Size = new System.Drawing.Size(72, 24);
			this.m_Btn_Init.TabIndex = 3;
			this.m_Btn_Init.Text = "Init";
			this.m_Btn_Init.Click += new System.EventHandler(this.m_Btn_Init_Click);
			// 
			// m_Btn_CloseExShutter
			// 
			this.m_Btn_CloseExShutter.Location = new System.Drawing.Point(392, 96);
			this.m_Btn_CloseExShutter.Name = "m_Btn_CloseExShutter";
			this.m_Btn_CloseExShutter.Size = new System.Drawing.Size(72, 23);
			this.m_Btn_CloseExShutter.TabIndex = 1;
			this.m_Btn_CloseExShutter.Text = "Close";
			this.m_Btn_CloseExShutter.Click += new System.EventHandler(this.m_Btn_CloseExShutter_Click);
			// 
			// m_Btn_OpenShutter
			// 
			this.m_Btn_OpenShutter.Location = new System.Drawing.Point(392, 136);
			this.m_Btn_OpenShutter.Name = "m_Btn_OpenShutter";
			this.m_Btn_OpenShutter.Size = new System.Drawing.Size(72, 23);
			this.m_Btn_OpenShutter.TabIndex = 0;
			this.m_Btn_OpenShutter.Text = "Open";
			this.m_Btn_OpenShutter.Click += new System.EventHandler(this.m_Btn_OpenShutter_Click);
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
			// FormControlExcitationShutter
			// 
			this.Controls.Add(this.panel1);
			this.Name = "FormControlExcitationShutter";
			this.Size = new System.Drawing.Size(800, 600);
			this.Load += new System.EventHandler(this.LoadControlExcitationShutter);
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Registers the transition table each time the control loads, then syncs the check box;
        /// the designer already checked it before subscribing CheckedChanged, so no handler ran
        /// while the field was null.
        /// </summary>
        private void LoadControlExcitationShutter(object sender, System.EventArgs e)
        {
            this.ObjControlExcitationShutter = ControlExcitationShutter.GetSingleton();
            this.ObjControlExcitationShutter.RegisterTransitionTable(Common.XML_FILE_PATH.ExcitationShutterXmlFile);

            if (this.ObjControlExcitationShutter.SimulationMode == Common.eSimulationMode.enSimulationOn)
            {
                // Checked only raises CheckedChanged when it changes, and the handler then writes
                // back the mode just read.
                this.m_CBox_Simulation.Checked = true;
            }
            else
            {
                this.m_CBox_Simulation.Checked = false;
            }

            // Replaces the log with a single line, unlike the Get button, which appends.
            this.m_RTB_State.Text = this.ObjControlExcitationShutter.CurrentState.ToString() + "\n";

        }

        /// <summary>
        /// Two separate tests cover both states, so exactly one mode is written per change.
        /// </summary>
        private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.m_CBox_Simulation.Checked == true)
                this.ObjControlExcitationShutter.SimulationMode = Pelmemex.VelnoRia.Common.eSimulationMode.enSimulationOn;

            if (this.m_CBox_Simulation.Checked == false)
                this.ObjControlExcitationShutter.SimulationMode = Pelmemex.VelnoRia.Common.eSimulationMode.enSimulationOff;
        }

        private void m_Btn_GetState_Click(object sender, System.EventArgs e)
        {
            // Appends rather than replaces, then puts the caret at the end and scrolls so the
            // newest state is visible.
            this.m_RTB_State.Text = this.m_RTB_State.Text + this.ObjControlExcitationShutter.CurrentState.ToString() + "\n";
            this.m_RTB_State.Focus();
            this.m_RTB_State.SelectionStart = this.m_RTB_State.Text.Length;
            this.m_RTB_State.ScrollToCaret(); 
        }

        private void m_Btn_Init_Click(object sender, System.EventArgs e)
        {
            int iRetTransit = 1;

            // The return code is kept but not shown; the logged state reflects the outcome.
            iRetTransit = this.ObjControlExcitationShutter.Transit(Pelmemex.VelnoRia.Common.STATE_NAME.STATE_FORCED_TRANSIT_INIT);

            this.m_Btn_GetState_Click(sender, e);        
        }

        private void m_Btn_CloseExShutter_Click(object sender, System.EventArgs e)
        {
            int iRetTransit = 1;

            iRetTransit = this.ObjControlExcitationShutter.Transit(Pelmemex.VelnoRia.Common.STATE_NAME.STATE_EXCITATIONSHUTTER_CLOSE);

            this.m_Btn_GetState_Click(sender, e);        
        }

        private void m_Btn_OpenShutter_Click(object sender, System.EventArgs e)
        {
            int iRetCode = 1;
            int iRetTransit = 1;

            // These two values go to SetState as a double 1 and an int 0.
            double iObj1 = 1;
            int iObj2 = 0;


            // Sets the open state first and logs it, then transits to the opened-check state and
            // logs again, so two lines are appended per click.
            iRetCode = this.ObjControlExcitationShutter.SetState(Pelmemex.VelnoRia.Common.STATE_NAME.STATE_EXCITATIONSHUTTER_OPEN, iObj1, iObj2);
            this.m_Btn_GetState_Click(sender, e);

            iRetTransit = this.ObjControlExcitationShutter.Transit(Pelmemex.VelnoRia.Common.STATE_NAME.STATE_ISEXCITATION_OPEN);

            this.m_Btn_GetState_Click(sender, e);
        }

        /// <summary>
        /// Empties only the log text; the state machine is untouched.
        /// </summary>
        private void m_Btn_ClearSM_Click(object sender, System.EventArgs e)
        {
            (this.m_RTB_State).Clear();
        }
	}

}

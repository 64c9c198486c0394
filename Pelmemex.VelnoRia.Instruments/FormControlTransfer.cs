/*
 * Lets an operator drive the transfer state machine singleton by hand. On Load it takes the shared
 * ControlTransfer, registers the transfer XML transition table, copies the instance's simulation
 * mode into the checkbox and shows the current state. Each action button calls Transit with a
 * transfer state name, then reuses the Get handler to append the resulting state to the rich text
 * box. The checkbox writes the mode back to the same singleton that GetSingleton hands to every
 * other caller, so toggling it here changes the mode for them too.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Common;




namespace Pelmemex.VelnoRia.Instruments
{
    /// <summary>
    /// Test panel that sends the transfer state machine into its init, tray out and tray in states
    /// and appends each resulting state to the log box.
    /// </summary>
    public class FormControlTransfer : System.Windows.Forms.UserControl
    {       
        /// <summary>
        /// Same instance every GetSingleton caller receives until ReleaseSingleton runs, so
        /// transitions and mode changes made here are shared process-wide.
        /// </summary>
        private ControlTransfer ObjControlTransfer;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox m_CBox_Simulation;
        private System.Windows.Forms.GroupBox groupBox1;		
		private System.Windows.Forms.RichTextBox m_RTB_State;
        private System.Windows.Forms.Button m_Btn_GetState;
        private System.Windows.Forms.Button m_Btn_Init;
        private System.Windows.Forms.Button m_Btn_ClearSM;
        private System.Windows.Forms.Button m_Btn_SendTrayOut;
        private System.Windows.Forms.Button m_Btn_TakeTrayIn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormControlTransfer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
            this.m_Btn_SendTrayOut = new System.Windows.Forms.Button();
            this.m_Btn_TakeTrayIn = new System.Windows.Forms.Button();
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
            this.panel1.Controls.Add(this.m_Btn_SendTrayOut);
            this.panel1.Controls.Add(this.m_Btn_TakeTrayIn);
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
            // m_Btn_SendTrayOut
            // 
            this.m_Btn_SendTrayOut.Location = new System.Drawing.Point(392, 88);
            this.m_Btn_SendTrayOut.Name = "m_Btn_SendTrayOut";
            this.m_Btn_SendTrayOut.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_SendTrayOut.TabIndex = 1;
            this.m_Btn_SendTrayOut.Text = "Tray Out";
            this.m_Btn_SendTrayOut.Click += new System.EventHandler(this.m_Btn_SendTrayOut_Click);
            // 
            // m_Btn_TakeTrayIn
            // 
            this.m_Btn_TakeTrayIn.Location = new System.Drawing.Point(392, 128);
            this.m_Btn_TakeTrayIn.Name = "m_Btn_TakeTrayIn";
            this.m_Btn_TakeTrayIn.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_TakeTrayIn.TabIndex = 0;
            this.m_Btn_TakeTrayIn.Text = "Tray In";
            this.m_Btn_TakeTrayIn.Click += new System.EventHandler(this.m_Btn_TakeTrayIn_Click);
            // 
            // FormControlTransfer
            // 
            this.Controls.Add(this.panel1);
            this.Name = "FormControlTransfer";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.LoadControlTransfer);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The state machine is fetched and its transition table registered on Load, not in the
        /// constructor. Any handler that runs before Load would find ObjControlTransfer null.
        /// </summary>
        private void LoadControlTransfer(object sender, System.EventArgs e)
        {
            ObjControlTransfer = ControlTransfer.GetSingleton();
            // The ids this table uses must match the MFIDs ControlTransfer maps to handlers (82400
            // to 82403).
            ObjControlTransfer.RegisterTransitionTable(XML_FILE_PATH.TransferXmlFile);

            // Setting Checked raises CheckedChanged, which writes the same mode back to the state
            // machine; the write is harmless.
            if (ObjControlTransfer.SimulationMode == eSimulationMode.SIMULATION_ON)
            {
                m_CBox_Simulation.Checked = true;
            }
            else
            {
                m_CBox_Simulation.Checked = false;
            }

            // Assigns rather than appends, so the log restarts with the state found at load time.
            m_RTB_State.Text = ObjControlTransfer.CurrentState.ToString() + "\n";
        }
		#endregion

       

        /// <summary>
        /// InitializeComponent sets Checked before attaching this handler, so the handler does not
        /// run during construction, while ObjControlTransfer is still null.
        /// </summary>
        private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_CBox_Simulation.Checked)
            {
                ObjControlTransfer.SimulationMode = eSimulationMode.SIMULATION_ON;
            }
            if (!m_CBox_Simulation.Checked)
            {
                ObjControlTransfer.SimulationMode = eSimulationMode.SIMULATION_OFF;
            }
        }

        private void m_Btn_GetState_Click(object sender, System.EventArgs e)
        {


            // Appends rather than replaces, so the box keeps a running history until Clear.
            m_RTB_State.Text += ObjControlTransfer.CurrentState.ToString() + "\n";


            // Focus is needed before ScrollToCaret so the box actually scrolls to the newest line.
            m_RTB_State.Focus();
            // Puts the caret at the end of the text so the newly appended state is the part
            // scrolled into view.
            m_RTB_State.SelectionStart = m_RTB_State.Text.Length;
            m_RTB_State.ScrollToCaret();

        }

        private void m_Btn_Init_Click(object sender, System.EventArgs e)
        {
            // Transit is called before the state is read, so the logged state is whatever Transit
            // left behind, including an error state.
            ObjControlTransfer.Transit(STATE_NAME.E_STATE_TRANSFER_INIT);
            // Shares the Get handler so every action button logs the same way, one line per click.
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_SendTrayOut_Click(object sender, System.EventArgs e)
        {
            // Requests the tray out state; the handler chosen for it depends on the current
            // simulation mode.
            ObjControlTransfer.Transit(STATE_NAME.E_STATE_TRANSFER_SEND_TRAY_OUT);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_TakeTrayIn_Click(object sender, System.EventArgs e)
        {
            ObjControlTransfer.Transit(STATE_NAME.E_STATE_TRANSFER_TAKE_TRAY_IN);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_ClearSM_Click(object sender, EventArgs e)
        {
            // Empties only the text box; the state machine and its current state are left
            // unchanged.
            m_RTB_State.Clear();
        }
	}
}

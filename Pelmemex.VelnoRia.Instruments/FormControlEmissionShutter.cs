/*
 * Hosts a test panel for the emission shutter controller. On load it takes the
 * ControlEmissionShutter singleton, registers its transition table from an XML file and syncs the
 * Simulation check box to the controller's mode. The Init, Close and Open buttons each request a
 * transition by state name and then append the resulting CurrentState to the text box. The check
 * box writes the chosen mode back to the controller. Every handler except Clear uses the
 * controller field, which Load sets.
 */
using Pelmemex.VelnoRia.Common;
using System;
using System.Windows.Forms;

namespace Pelmemex.VelnoRia.Instruments
{
    public class FormControlEmissionShutter : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Stays null until Load runs, and the check box and button handlers dereference it.
        /// </summary>
        private ControlEmissionShutter ObjControlEmissionShutter = null;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox m_CBox_Simulation;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox m_RTB_State;
        private System.Windows.Forms.Button m_Btn_GetState;
        private System.Windows.Forms.Button m_Btn_Init;
        private System.Windows.Forms.Button m_Btn_CloseEmShutter;
        private System.Windows.Forms.Button m_Btn_OpenShutter;
        private Button m_Btn_ClearSM;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        /// 
        private System.ComponentModel.Container components = null;

        public FormControlEmissionShutter()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing; base.Dispose runs in both
            // cases.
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
            this.m_Btn_Init = new System.Windows.Forms.Button();
            this.m_Btn_CloseEmShutter = new System.Windows.Forms.Button();
            this.m_Btn_OpenShutter = new System.Windows.Forms.Button();
            this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
            this.m_Btn_GetState = new System.Windows.Forms.Button();
            this.m_RTB_State = new System.Windows.Forms.RichTextBox();
            this.m_Btn_ClearSM = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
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
            this.panel1.Controls.Add(this.m_Btn_CloseEmShutter);
            this.panel1.Controls.Add(this.m_Btn_OpenShutter);
            this.panel1.Location = new System.Drawing.Point(16, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(488, 240);
            this.panel1.TabIndex = 2;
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
            // m_Btn_CloseEmShutter
            // 
            this.m_Btn_CloseEmShutter.Location = new System.Drawing.Point(392, 96);
            this.m_Btn_CloseEmShutter.Name = "m_Btn_CloseEmShutter";
            this.m_Btn_CloseEmShutter.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_CloseEmShutter.TabIndex = 1;
            this.m_Btn_CloseEmShutter.Text = "Close";
            this.m_Btn_CloseEmShutter.Click += new System.EventHandler(this.m_Btn_CloseEmShutter_Click);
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
            // m_Btn_GetState
            // 
            this.m_Btn_GetState.Location = new System.Drawing.Point(288, 184);
            this.m_Btn_GetState.Name = "m_Btn_GetState";
            this.m_Btn_GetState.Size = new System.Drawing.Size(48, 24);
            this.m_Btn_GetState.TabIndex = 3;
            this.m_Btn_GetState.Text = "Get";
            this.m_Btn_GetState.Click += new System.EventHandler(this.m_Btn_GetState_Click);
            // 
            // m_RTB_State
            // 
            this.m_RTB_State.Location = new System.Drawing.Point(8, 16);
            this.m_RTB_State.Name = "m_RTB_State";
            this.m_RTB_State.Size = new System.Drawing.Size(344, 152);
            this.m_RTB_State.TabIndex = 4;
            this.m_RTB_State.Text = "";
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
            // FormControlEmissionShutter
            // 
            this.Controls.Add(this.panel1);
            this.Name = "FormControlEmissionShutter";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.LoadControlEmissionShutter);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void LoadControlEmissionShutter(object sender, System.EventArgs e)
        {
            ObjControlEmissionShutter = ControlEmissionShutter.GetSingleton();

            ObjControlEmissionShutter.RegisterTransitionTable(XML_FILE_PATH.EmissionShutterXmlFile);

            // The designer sets Checked before attaching CheckedChanged, so no handler ran then.
            // Here, changing Checked from its default of true to false raises CheckedChanged,
            // which writes back NoSimulation, the value just read.
            if (ObjControlEmissionShutter.SimulationMode == eSimulationMode.Simulation)
            {
                m_CBox_Simulation.Checked = true;
            }
            else
            {
                m_CBox_Simulation.Checked = false;
            }

            // Replaces any earlier text, unlike the Get button, which appends.
            m_RTB_State.Text = ObjControlEmissionShutter.CurrentState.ToString() + "\n";
        }

        private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
        {
            // The two checks are exclusive, so exactly one mode is written per change.
            if (m_CBox_Simulation.Checked == true)
            {
                ObjControlEmissionShutter.SimulationMode = eSimulationMode.Simulation;
            }
            if (m_CBox_Simulation.Checked == false)
            {
                ObjControlEmissionShutter.SimulationMode = eSimulationMode.NoSimulation;
            }
        }

        private void m_Btn_GetState_Click(object sender, System.EventArgs e)
        {
            m_RTB_State.Text += ObjControlEmissionShutter.CurrentState.ToString() + "\n";
            // Focusing the box and moving the caret to the end let ScrollToCaret bring the newest
            // line into view.
            m_RTB_State.Focus();
            m_RTB_State.SelectionStart = m_RTB_State.Text.Length;
            m_RTB_State.ScrollToCaret();
        }

        private void m_Btn_Init_Click(object sender, System.EventArgs e)
        {
            ObjControlEmissionShutter.Transit(STATE_NAME.Emission_Shutter_Initialized);
            // Reuses the Get handler, so each transition is followed by a logged state line.
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_CloseEmShutter_Click(object sender, System.EventArgs e)
        {
            ObjControlEmissionShutter.Transit(STATE_NAME.Emission_Shutter_Closed);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_OpenShutter_Click(object sender, System.EventArgs e)
        {
            ObjControlEmissionShutter.Transit(STATE_NAME.Emission_Shutter_Opened);
            m_Btn_GetState_Click(sender, e);
            // after Opening shutter, it should also be reflected if it is opened or not.
            // so automatically issue emission_shutter_isOpened event.
            // to exercise the sm.
            ObjControlEmissionShutter.Transit(STATE_NAME.Emission_Shutter_IsOpened);
            // The state is logged after each of the two transitions, so one click adds two lines.
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_ClearSM_Click(object sender, EventArgs e)
        {
            m_RTB_State.Clear();
        }
    }
}

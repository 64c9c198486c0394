/*
 * Test panel that drives the ControlBarcode singleton by hand. On load it fetches the singleton,
 * registers its transition table from the barcode XML file, sets the Simulation box from the
 * current mode and shows the state. Toggling the box switches the mode. The Init, Enable, Disable
 * and Read buttons each call Transit with one target state and then append the state reached to
 * the log box; Read also shows the stored barcode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;
using System.ComponentModel;

namespace Pelmemex.VelnoRia.Instruments
{
    public class FormControlBarcode : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Assigned in LoadControlBarcode; every handler that uses it relies on Load having run
        /// first.
        /// </summary>
        private ControlBarcode ObjControlBarcode;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox m_CBox_Simulation;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox m_RTB_State;
        private System.Windows.Forms.Button m_Btn_GetState;
        private System.Windows.Forms.Button m_Btn_Init;
        private System.Windows.Forms.Button m_Btn_ClearSM;
        private System.Windows.Forms.Button m_Btn_DisableBarcode;
        private System.Windows.Forms.Button m_Btn_EnableBarcode;
        private System.Windows.Forms.TextBox m_TB_ReadString;
        private System.Windows.Forms.Button m_Btn_ReadString;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FormControlBarcode()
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
            // Designer components are disposed only on explicit disposal, then the base class
            // releases the control.
            if( disposing )
            {
                if (components != null) components.Dispose();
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
            this.m_Btn_ReadString = new System.Windows.Forms.Button();
            this.m_TB_ReadString = new System.Windows.Forms.TextBox();
            this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_RTB_State = new System.Windows.Forms.RichTextBox();
            this.m_Btn_GetState = new System.Windows.Forms.Button();
            this.m_Btn_ClearSM = new System.Windows.Forms.Button();
            this.m_Btn_Init = new System.Windows.Forms.Button();
            this.m_Btn_DisableBarcode = new System.Windows.Forms.Button();
            this.m_Btn_EnableBarcode = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.m_Btn_ReadString);
            this.panel1.Controls.Add(this.m_TB_ReadString);
            this.panel1.Controls.Add(this.m_CBox_Simulation);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.m_Btn_Init);
            this.panel1.Controls.Add(this.m_Btn_DisableBarcode);
            this.panel1.Controls.Add(this.m_Btn_EnableBarcode);
            this.panel1.Location = new System.Drawing.Point(16, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(488, 240);
            this.panel1.TabIndex = 2;
            // 
            // m_Btn_ReadString
            // 
            this.m_Btn_ReadString.Location = new System.Drawing.Point(392, 160);
            this.m_Btn_ReadString.Name = "m_Btn_ReadString";
            this.m_Btn_ReadString.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_ReadString.TabIndex = 7;
            this.m_Btn_ReadString.Text = "Read";
            this.m_Btn_ReadString.Click += new System.EventHandler(this.m_Btn_ReadString_Click);
            // 
            // m_TB_ReadString
            // 
            this.m_TB_ReadString.Location = new System.Drawing.Point(392, 192);
            this.m_TB_ReadString.Name = "m_TB_ReadString";
            this.m_TB_ReadString.Size = new System.Drawing.Size(72, 20);
            this.m_TB_ReadString.TabIndex = 6;
            this.m_TB_ReadString.Text = "";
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
            // m_Btn_DisableBarcode
            // 
            this.m_Btn_DisableBarcode.Location = new System.Drawing.Point(392, 80);
            this.m_Btn_DisableBarcode.Name = "m_Btn_DisableBarcode";
            this.m_Btn_DisableBarcode.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_DisableBarcode.TabIndex = 1;
            this.m_Btn_DisableBarcode.Text = "Disable";
            this.m_Btn_DisableBarcode.Click += new System.EventHandler(this.m_Btn_m_Btn_DisableBarcode_Click);
            // 
            // m_Btn_EnableBarcode
            // 
            this.m_Btn_EnableBarcode.Location = new System.Drawing.Point(392, 112);
            this.m_Btn_EnableBarcode.Name = "m_Btn_EnableBarcode";
            this.m_Btn_EnableBarcode.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_EnableBarcode.TabIndex = 0;
            this.m_Btn_EnableBarcode.Text = "Enable";
            this.m_Btn_EnableBarcode.Click += new System.EventHandler(this.m_Btn_m_Btn_EnableBarcode_Click);
            // 
            // FormControlBarcode
            // 
            this.Controls.Add(this.panel1);
            this.Name = "FormControlBarcode";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.LoadControlBarcode);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The checkbox handler is attached after Checked is set in InitializeComponent, so it can
        /// first fire here, once ObjControlBarcode exists; unchecking the box here runs it and sets
        /// the mode to NONE.
        /// </summary>
        private void LoadControlBarcode(object sender, System.EventArgs e)
        {
            ObjControlBarcode = ControlBarcode.GetSingleton();
            ObjControlBarcode.RegisterTransitionTable(XML_FILE_PATH.BarcodeXmlFile);
            if (ObjControlBarcode.SimulationMode == eSimulationMode.SIMULATION )
            {
                m_CBox_Simulation.Checked = true;
            }
            else
            {
                m_CBox_Simulation.Checked = false;
            }
            m_RTB_State.Text = ObjControlBarcode.CurrentState.ToString() + "\n";
        }

        /// <summary>
        /// Checked maps to SIMULATION and unchecked to NONE, so any other mode value becomes NONE
        /// once the box is unchecked.
        /// </summary>
        private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_CBox_Simulation.Checked == true)
            {
                ObjControlBarcode.SimulationMode = eSimulationMode.SIMULATION;
            }
            if (m_CBox_Simulation.Checked == false)
            {
                ObjControlBarcode.SimulationMode = eSimulationMode.NONE;
            }
        }


        /// <summary>
        /// Appends rather than replaces, then focuses the box and moves the caret to the end so
        /// ScrollToCaret brings the newest line into view.
        /// </summary>
        private void m_Btn_GetState_Click(object sender, System.EventArgs e)
        {
            m_RTB_State.Text += ObjControlBarcode.CurrentState.ToString() + "\n";
            m_RTB_State.Focus();
            m_RTB_State.SelectionStart = m_RTB_State.Text.Length;
            m_RTB_State.ScrollToCaret();
        }

        /// <summary>
        /// Each transition button reuses the Get handler so the log records the state reached after
        /// Transit.
        /// </summary>
        private void m_Btn_Init_Click(object sender, System.EventArgs e)
        {
            ObjControlBarcode.Transit(STATE_NAME.Barcode_ST_INIT_RDY);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_m_Btn_DisableBarcode_Click(object sender, System.EventArgs e)
        {
            ObjControlBarcode.Transit(STATE_NAME.Barcode_ST_DISABLE);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_m_Btn_EnableBarcode_Click(object sender, System.EventArgs e)
        {
            ObjControlBarcode.Transit(STATE_NAME.Barcode_ST_ENABLE);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_ClearSM_Click(object sender, System.EventArgs e)
        {
            m_RTB_State.Clear();
        }

        /// <summary>
        /// BarcodeString is read after the transit, so the box shows that read's result; null,
        /// after a failed read or an enable, leaves it empty.
        /// </summary>
        private void m_Btn_ReadString_Click(object sender, System.EventArgs e)
        {
            ObjControlBarcode.Transit(Common.STATE_NAME.Barcode_Get_String);
            m_Btn_GetState_Click(sender, e);

            if (ObjControlBarcode.BarcodeString == null)
            {
                m_TB_ReadString.Text = "";
            }
            else
            {
                m_TB_ReadString.Text = ObjControlBarcode.BarcodeString;
            }
        }
    }
}

/*
 * Test panel for the shared excitation filter controller. On Load it takes the singleton,
 * registers the transition table from the configured XML file, mirrors the simulation mode into
 * the checkbox and fills the filter list. No handler can run before Load. The Init, Home and Set
 * buttons request transitions and then append the resulting state to the state box, and Set
 * follows the move with a position check. Read fills the T-Axis boxes from the motion control's
 * motor info.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
 
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Logging;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.Instruments
{
    /// <summary>
    /// Summary description for FormControlExcitationFilter.
    /// </summary>
    public class FormControlExcitationFilter : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Set in the Load handler, not at construction; every handler below depends on it being
        /// non-null, so none can run before Load.
        /// </summary>
        ControlExcitationFilter ObjControlExcitationFilter = null;

        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// The designer sets Checked before it attaches CheckedChanged, so that default never
        /// reaches the controller. Load later overwrites it with the controller's mode.
        /// </summary>
        private System.Windows.Forms.CheckBox m_CBox_Simulation;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox m_RTB_State;
        private System.Windows.Forms.Button m_Btn_GetState;
        private System.Windows.Forms.Button m_Btn_ClearSM;
        private System.Windows.Forms.Button m_Btn_Init;
        private System.Windows.Forms.Button m_Btn_DefaultPosition;
        private System.Windows.Forms.Button m_Btn_SetFilterPosition;
        /// <summary>
        /// The three designer items are only placeholders. Load clears them and lists ten filters
        /// in enum order.
        /// </summary>
        private System.Windows.Forms.ComboBox m_ComboBox_FilterType;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox m_textBox_currentPosition;
        private System.Windows.Forms.TextBox m_textBox_StepSize;
        private System.Windows.Forms.TextBox m_textBox_StepsPerRev;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_textBox_UnitsPerRev;
        /// <summary>
        /// Reads the axis info straight from the motion control class and does not go through the
        /// state machine.
        /// </summary>
        private System.Windows.Forms.Button m_Btn_ReadTAxisInfo;
        private System.Windows.Forms.TextBox m_textBox_FilterSpacing;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox m_textBox_StatusWord;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox m_textBox_RampLUT;
        private System.Windows.Forms.Label label11;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// Builds only the controls. The controller is fetched later, in the Load handler.
        /// </summary>
        public FormControlExcitationFilter()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only components is disposed here. The child controls are disposed by the base class
            // through the Controls collection.
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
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
            this.m_ComboBox_FilterType = new System.Windows.Forms.ComboBox();
            this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_RTB_State = new System.Windows.Forms.RichTextBox();
            this.m_Btn_GetState = new System.Windows.Forms.Button();
            this.m_Btn_ClearSM = new System.Windows.Forms.Button();
            this.m_Btn_Init = new System.Windows.Forms.Button();
            this.m_Btn_DefaultPosition = new System.Windows.Forms.Button();
            this.m_Btn_SetFilterPosition = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_textBox_FilterSpacing = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_Btn_ReadTAxisInfo = new System.Windows.Forms.Button();
            this.m_textBox_currentPosition = new System.Windows.Forms.TextBox();
            this.m_textBox_StepSize = new System.Windows.Forms.TextBox();
            this.m_textBox_StepsPerRev = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_textBox_UnitsPerRev = new System.Windows.Forms.TextBox();
            this.m_textBox_StatusWord = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.m_textBox_RampLUT = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.m_ComboBox_FilterType);
            this.panel1.Controls.Add(this.m_CBox_Simulation);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.m_Btn_Init);
            this.panel1.Controls.Add(this.m_Btn_DefaultPosition);
            this.panel1.Controls.Add(this.m_Btn_SetFilterPosition);
            this.panel1.Location = new System.Drawing.Point(16, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(414, 240);
            this.panel1.TabIndex = 3;
            // 
            // m_ComboBox_FilterType
            // 
            this.m_ComboBox_FilterType.Items.AddRange(new object[] {
            "ROX",
            "FAM",
            "VIC"});
            this.m_ComboBox_FilterType.Location = new System.Drawing.Point(278, 175);
            this.m_ComboBox_FilterType.MaxDropDownItems = 12;
            this.m_ComboBox_FilterType.Name = "m_ComboBox_FilterType";
            this.m_ComboBox_FilterType.Size = new System.Drawing.Size(131, 21);
            this.m_ComboBox_FilterType.TabIndex = 6;
            this.m_ComboBox_FilterType.Text = "ROX";
            // 
            // m_CBox_Simulation
            // 
            this.m_CBox_Simulation.Checked = true;
            this.m_CBox_Simulation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_CBox_Simulation.Location = new System.Drawing.Point(288, 16);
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
            this.groupBox1.Size = new System.Drawing.Size(256, 216);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Current State";
            // 
            // m_RTB_State
            // 
            this.m_RTB_State.Location = new System.Drawing.Point(8, 16);
            this.m_RTB_State.Name = "m_RTB_State";
            this.m_RTB_State.Size = new System.Drawing.Size(232, 152);
            this.m_RTB_State.TabIndex = 4;
            this.m_RTB_State.Text = "";
            // 
            // m_Btn_GetState
            // 
            this.m_Btn_GetState.Location = new System.Drawing.Point(184, 176);
            this.m_Btn_GetState.Name = "m_Btn_GetState";
            this.m_Btn_GetState.Size = new System.Drawing.Size(48, 24);
            this.m_Btn_GetState.TabIndex = 3;
            this.m_Btn_GetState.Text = "Get";
            this.m_Btn_GetState.Click += new System.EventHandler(this.m_Btn_GetState_Click);
            // 
            // m_Btn_ClearSM
            // 
            this.m_Btn_ClearSM.Location = new System.Drawing.Point(112, 176);
            this.m_Btn_ClearSM.Name = "m_Btn_ClearSM";
            this.m_Btn_ClearSM.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_ClearSM.TabIndex = 6;
            this.m_Btn_ClearSM.Text = "Clear";
            this.m_Btn_ClearSM.Click += new System.EventHandler(this.m_Btn_ClearSM_Click);
            // 
            // m_Btn_Init
            // 
            this.m_Btn_Init.Location = new System.Drawing.Point(304, 47);
            this.m_Btn_Init.Name = "m_Btn_Init";
            this.m_Btn_Init.Size = new System.Drawing.Size(72, 24);
            this.m_Btn_Init.TabIndex = 3;
            this.m_Btn_Init.Text = "Init";
            this.m_Btn_Init.Click += new System.EventHandler(this.m_Btn_Init_Click);
            // 
            // m_Btn_DefaultPosition
            // 
            this.m_Btn_DefaultPosition.Location = new System.Drawing.Point(295, 97);
            this.m_Btn_DefaultPosition.Name = "m_Btn_DefaultPosition";
            this.m_Btn_DefaultPosition.Size = new System.Drawing.Size(88, 26);
            this.m_Btn_DefaultPosition.TabIndex = 1;
            this.m_Btn_DefaultPosition.Text = "Default(Home)";
            this.m_Btn_DefaultPosition.Click += new System.EventHandler(this.m_Btn_DefaultPosition_Click);
            // 
            // m_Btn_SetFilterPosition
            // 
            this.m_Btn_SetFilterPosition.Location = new System.Drawing.Point(304, 146);
            this.m_Btn_SetFilterPosition.Name = "m_Btn_SetFilterPosition";
            this.m_Btn_SetFilterPosition.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_SetFilterPosition.TabIndex = 0;
            this.m_Btn_SetFilterPosition.Text = "Set";
            this.m_Btn_SetFilterPosition.Click += new System.EventHandler(this.m_Btn_SetFilterPosition_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_textBox_StatusWord);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.m_textBox_RampLUT);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.m_textBox_FilterSpacing);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.m_Btn_ReadTAxisInfo);
            this.groupBox2.Controls.Add(this.m_textBox_currentPosition);
            this.groupBox2.Controls.Add(this.m_textBox_StepSize);
            this.groupBox2.Controls.Add(this.m_textBox_StepsPerRev);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.m_textBox_UnitsPerRev);
            this.groupBox2.Location = new System.Drawing.Point(471, 8);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(304, 248);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "T-Axis Info";
            // 
            // m_textBox_FilterSpacing
            // 
            this.m_textBox_FilterSpacing.Location = new System.Drawing.Point(128, 130);
            this.m_textBox_FilterSpacing.Name = "m_textBox_FilterSpacing";
            this.m_textBox_FilterSpacing.Size = new System.Drawing.Size(144, 20);
            this.m_textBox_FilterSpacing.TabIndex = 11;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(16, 134);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(112, 16);
            this.label5.TabIndex = 10;
            this.label5.Text = "Filter Spacing";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(16, 108);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(112, 16);
            this.label4.TabIndex = 7;
            this.label4.Text = "Units Per Revolution";
            // 
            // m_Btn_ReadTAxisInfo
            // 
            this.m_Btn_ReadTAxisInfo.Location = new System.Drawing.Point(116, 210);
            this.m_Btn_ReadTAxisInfo.Name = "m_Btn_ReadTAxisInfo";
            this.m_Btn_ReadTAxisInfo.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_ReadTAxisInfo.TabIndex = 6;
            this.m_Btn_ReadTAxisInfo.Text = "Read";
            this.m_Btn_ReadTAxisInfo.Click += new System.EventHandler(this.m_Btn_ReadTAxisInfo_Click);
            // 
            // m_textBox_currentPosition
            // 
            this.m_textBox_currentPosition.Location = new System.Drawing.Point(128, 78);
            this.m_textBox_currentPosition.Name = "m_textBox_currentPosition";
            this.m_textBox_currentPosition.Size = new System.Drawing.Size(144, 20);
            this.m_textBox_currentPosition.TabIndex = 5;
            // 
            // m_textBox_StepSize
            // 
            this.m_textBox_StepSize.Location = new System.Drawing.Point(128, 51);
            this.m_textBox_StepSize.Name = "m_textBox_StepSize";
            this.m_textBox_StepSize.Size = new System.Drawing.Size(144, 20);
            this.m_textBox_StepSize.TabIndex = 4;
            // 
            // m_textBox_StepsPerRev
            // 
            this.m_textBox_StepsPerRev.Location = new System.Drawing.Point(128, 24);
            this.m_textBox_StepsPerRev.Name = "m_textBox_StepsPerRev";
            this.m_textBox_StepsPerRev.Size = new System.Drawing.Size(144, 20);
            this.m_textBox_StepsPerRev.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 78);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 16);
            this.label3.TabIndex = 2;
            this.label3.Text = "Current Position";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(64, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "Step Size";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "StepsPerRev";
            // 
            // m_textBox_UnitsPerRev
            // 
            this.m_textBox_UnitsPerRev.Location = new System.Drawing.Point(128, 104);
            this.m_textBox_UnitsPerRev.Name = "m_textBox_UnitsPerRev";
            this.m_textBox_UnitsPerRev.Size = new System.Drawing.Size(144, 20);
            this.m_textBox_UnitsPerRev.TabIndex = 5;
            // 
            // m_textBox_StatusWord
            // 
            this.m_textBox_StatusWord.Location = new System.Drawing.Point(128, 184);
            this.m_textBox_StatusWord.Name = "m_textBox_StatusWord";
            this.m_textBox_StatusWord.Size = new System.Drawing.Size(144, 20);
            this.m_textBox_StatusWord.TabIndex = 18;
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(16, 187);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(152, 16);
            this.label12.TabIndex = 17;
            this.label12.Text = "Status Word";
            // 
            // m_textBox_RampLUT
            // 
            this.m_textBox_RampLUT.Location = new System.Drawing.Point(128, 159);
            this.m_textBox_RampLUT.Name = "m_textBox_RampLUT";
            this.m_textBox_RampLUT.Size = new System.Drawing.Size(144, 20);
            this.m_textBox_RampLUT.TabIndex = 16;
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(16, 164);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(152, 16);
            this.label11.TabIndex = 15;
            this.label11.Text = "Ramp LUT";
            // 
            // FormControlExcitationFilter
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.panel1);
            this.Name = "FormControlExcitationFilter";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.LoadControlExcitationFilter);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Controls Events Handling
        private void LoadControlExcitationFilter(object sender, System.EventArgs e)
        {
            string strPathFileName;
            // The panel drives the one shared controller, so any other user of that singleton sees
            // the same state and simulation mode.
            ObjControlExcitationFilter = ControlExcitationFilter.GetSingleton();
            strPathFileName = Pelmemex.VelnoRia.Common.XML_FILE_PATH.ExcitationFilterXmlFile;
            // Registered before any button can request a transition, so every Transit and SetState
            // call below has a table to use.
            ObjControlExcitationFilter.RegisterTransitionTable(strPathFileName);

            // Sets the checkbox from the controller. That raises CheckedChanged, which writes the
            // same mode back, so the mode is left as it was.
            if (ObjControlExcitationFilter.SimulationMode == eSimulationMode.SIMULATE)
                m_CBox_Simulation.Checked = true;
            else
                m_CBox_Simulation.Checked = false;

            // Replaces the designer's empty text, so the history in the box starts with the state
            // found at Load.
            m_RTB_State.Text = ObjControlExcitationFilter.CurrentState.ToString()+"\n";

            // Replaces the designer's three items with ten, in eExFilters order. The Set handler
            // casts SelectedIndex straight to eExFilters, so list order must match the enum.
            m_ComboBox_FilterType.Items.Clear();
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_ROX.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_VIC.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_FAM.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_Pos4.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_Pos5.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_Pos6.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_Pos7.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_Pos8.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_Pos9.ToString());
            m_ComboBox_FilterType.Items.Add(eExFilters.eExFilter_Pos10.ToString());
            // Without a selection SelectedIndex is -1, which the Set handler would cast to an
            // eExFilters value that is not listed here.
            m_ComboBox_FilterType.SelectedIndex = 0;
        }
        private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
        {
            // Two independent ifs on the same flag. Exactly one of them fires, so the mode is
            // always SIMULATE or REAL_RUN after a toggle.
            if (m_CBox_Simulation.Checked == true)
                ObjControlExcitationFilter.SimulationMode = eSimulationMode.SIMULATE;
            
            if (m_CBox_Simulation.Checked == false)
                ObjControlExcitationFilter.SimulationMode = eSimulationMode.REAL_RUN;
        }
        private void m_Btn_Init_Click(object sender, System.EventArgs e)
        {
            // The transition runs first and the state is logged after it. The box therefore shows
            // where Init left the machine, whether it succeeded or entered the error state.
            ObjControlExcitationFilter.Transit(STATE_NAME.SN_INIT_PERFORM_STATE);
            m_Btn_GetState_Click(sender,e);
        }
        private void m_Btn_DefaultPosition_Click(object sender, System.EventArgs e)
        {
            // Homing uses a plain Transit with no arguments, so the home handler gets no filter
            // index.
            ObjControlExcitationFilter.Transit(STATE_NAME.SN_EXFILTER_DEFAULT_POSITION_PERFORM_STATE);
            m_Btn_GetState_Click(sender,e);

        }       
        private void m_Btn_SetFilterPosition_Click(object sender, System.EventArgs e)
        {
            int iTemp2;
            // Index 0 (ROX) is sent as enum value 0. SetExFilter adds 1 to it, so it becomes wheel
            // position 1.
            if (m_ComboBox_FilterType.SelectedIndex < 0)
                return;
            // The value sent is the list position itself. Picking the third item sends
            // (eExFilters)2.
            eExFilters eTemp = (eExFilters)m_ComboBox_FilterType.SelectedIndex;
            // Second argument to the mapped handlers. The real SetExFilter does not read it.
            iTemp2 = 0;
            // SetState passes the filter and the extra value to the state's handler. The plain
            // Transit calls elsewhere pass no arguments.
            ObjControlExcitationFilter.SetState(STATE_NAME.SN_EXFILTER_SETFILTER_PERFORM_STATE, eTemp, iTemp2);
            // Logs the state the move left before the position check changes it.
            m_Btn_GetState_Click(sender,e);

            // Run only after the move request, so the position check follows it. The state is
            // logged after each step, so the panel shows both states.
            ObjControlExcitationFilter.Transit(STATE_NAME.SN_EXFILTER_ISPOSITON_PERFORM_STATE);            
            m_Btn_GetState_Click(sender,e);
        }
        /// <summary>
        /// Also called from the Init, Home and Set handlers with their sender and arguments. It
        /// reads only CurrentState, so it works from any caller.
        /// </summary>
        private void m_Btn_GetState_Click(object sender, System.EventArgs e)
        {
            // Appends rather than replaces, so the box keeps a history of states until Clear.
            m_RTB_State.Text = m_RTB_State.Text + ObjControlExcitationFilter.CurrentState.ToString() + "\n";
            m_RTB_State.Focus();
            // Moving the caret to the end and scrolling keeps the newest state in view.
            m_RTB_State.SelectionStart = m_RTB_State.Text.Length;
            m_RTB_State.ScrollToCaret();
        }
        private void m_Btn_ClearSM_Click(object sender, System.EventArgs e)
        {
            // Empties the history only. The state machine is left untouched, and the next Get
            // starts a fresh list.
            m_RTB_State.Clear();
        }
       
        private void m_Btn_ReadTAxisInfo_Click(object sender, System.EventArgs e)
        {
            MotorStepsInfo Info;
            // AxisID selects which axis GetMotorInfo reports. Only the T axis is shown on this
            // panel.
            Info.AxisID = eAxisID.AXIS_ID_T;
            // Fields are preset to -1 because a C# struct local must be fully assigned before it
            // can be passed by ref. Any -1 still shown in a box is a field the call did not fill.
            Info.dCalibratedUnitPerRev = -1;
            Info.dFilterSpacing = -1;
            Info.dCurrentPosition = -1;
            Info.dStepSize = -1;
            Info.iStepsPerRev = -1;
            Info.siStatusWord = -1;
            Info.iRampLUTIndex = -1;
            Info.iAxisMaxMove = -1;
            // Fills Info in place through ref. A field the call leaves alone keeps its -1.
            FunctionalMotionControlBaseClass.GetMotorInfo(ref Info);
            // Each box shows the number with the default ToString. The double fields follow the
            // current culture's decimal separator.
            m_textBox_StepsPerRev.Text = Info.iStepsPerRev.ToString();
            m_textBox_StepSize.Text = Info.dStepSize.ToString();
            m_textBox_currentPosition.Text = Info.dCurrentPosition.ToString();
            m_textBox_UnitsPerRev.Text = Info.dCalibratedUnitPerRev.ToString();
            m_textBox_FilterSpacing.Text = Info.dFilterSpacing.ToString();
            m_textBox_RampLUT.Text = Info.iRampLUTIndex.ToString();
            m_textBox_StatusWord.Text = Info.siStatusWord.ToString();
        }
        #endregion Controls Events Handling
    }

}

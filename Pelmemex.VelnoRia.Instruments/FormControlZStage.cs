/*
 * A WinForms user control for driving a Z stage by hand and inspecting it. On Load it takes the
 * ControlZStage singleton, registers its transition table, and syncs the simulation checkbox to
 * the stage's mode. It also fills the position and chip combos and shows calibration and
 * system-configuration values. The Init, Default and Set buttons call Transit or SetState on that
 * one object and append the resulting state to the log box through the Get handler. A separate
 * axis panel fills a MotorStepsInfo struct for the chosen axis and shows its fields. Shared state
 * lives in ObjControlZStage, the static selected-chip index of VelnoRiaChip and the static
 * Functional_Z_Stage_Control parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.FunctionalControls;
using VelnoRiaChip = Pelmemex.VelnoRia.DataModel.AcquisitionDataType.VelnoRiaChip;

namespace Pelmemex.VelnoRia.Instruments
{
	/// <summary>
	/// Summary description for FormControlZStage.
	/// </summary>
	public class FormControlZStage : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Holds the instance returned by ControlZStage.GetSingleton. Every stage command and state
		/// read in this control goes through this one reference.
		/// </summary>
		private ControlZStage ObjControlZStage = null;

		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// The designer starts this checked. Load then overwrites it with the stage's actual
		/// simulation mode.
		/// </summary>
		private System.Windows.Forms.CheckBox m_CBox_Simulation;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RichTextBox m_RTB_State;
		private System.Windows.Forms.Button m_Btn_GetState;
		private System.Windows.Forms.Button m_Btn_Init;
		private System.Windows.Forms.Button m_Btn_ClearSM;
		private System.Windows.Forms.Button m_Btn_DefaultPosition;
		private System.Windows.Forms.Button m_Btn_SetPosition;
		/// <summary>
		/// The designer's numeric items are placeholders that Load replaces with position names.
		/// The selected index of this box is what the Set button sends.
		/// </summary>
		private System.Windows.Forms.ComboBox m_ComboBox_ZStageHeight;
		private System.Windows.Forms.GroupBox groupBox2;
		/// <summary>
		/// Load replaces these placeholder items with chip types, one per chip, in chip-index
		/// order.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBox_ChipSelection;
		private System.Windows.Forms.TextBox textBox_CHIPCONTACT;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBox_HOME;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox_DOWN;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox_FOCUS;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox textBox_VACUUMON;
		private System.Windows.Forms.Label label8;
		/// <summary>
		/// Its designer default of 10 is added to textBox_Position when Set is pressed.
		/// </summary>
		private System.Windows.Forms.TextBox textBox_Step;
		private System.Windows.Forms.Label label7;
		/// <summary>
		/// Its designer default of 5000 is the base value for Set. With the step box's 10, the
		/// requested position is 5010.
		/// </summary>
		private System.Windows.Forms.TextBox textBox_Position;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.TextBox textBox_Chip_ContactOffset;
		private System.Windows.Forms.TextBox textBox_Chip_FocusOffset;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox textBox_Chip_FineFocusRange;
		private System.Windows.Forms.TextBox textBox_Chip_FineFocusStepping;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBox_Chip_CoarseFocusRange;
		private System.Windows.Forms.TextBox textBox_Chip_CoarseFocusStepping;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.GroupBox groupBox10;
		private System.Windows.Forms.TextBox textBox_Chip_DefaultTemperature;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.TextBox textBox_Chip_UseVacuum;
		private System.Windows.Forms.GroupBox groupBox11;
		private System.Windows.Forms.TextBox textBox_SYSCONFIG_UpperLimit;
		private System.Windows.Forms.GroupBox groupBox14;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox textBox_SYSCONFIG_PlateBaseOffset;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.TextBox textBox_SYSCONFIG_PlateBasePositionDefault;
		private System.Windows.Forms.GroupBox groupBox13;
		private System.Windows.Forms.TextBox textBox_SYSCONFIG_FocusNominalPosition;
		private System.Windows.Forms.GroupBox groupBox12;
		private System.Windows.Forms.TextBox textBox_SYSCONFIG_VacuumOnOffset;
		private System.Windows.Forms.GroupBox groupBox16;
		private System.Windows.Forms.TextBox textBox_SYSCONFIG_Down;
		private System.Windows.Forms.GroupBox groupBox15;
		private System.Windows.Forms.TextBox textBox_SYSCONFIG_Home;
		private System.Windows.Forms.GroupBox groupBox17;
		private System.Windows.Forms.TextBox m_textBox_AxisMaxMove;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox m_textBox_StatusWord;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.TextBox m_textBox_RampLUT;
		private System.Windows.Forms.Label label16;
		/// <summary>
		/// The item order X, Y, Z, F, T is turned into an axis ID by adding 1 to the selected
		/// index.
		/// </summary>
		private System.Windows.Forms.ComboBox m_comboBox_Axis_Selection;
		private System.Windows.Forms.TextBox m_textBox_FilterSpacing;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Button m_Btn_ReadAxisInfo;
		private System.Windows.Forms.TextBox m_textBox_currentPosition;
		private System.Windows.Forms.TextBox m_textBox_StepSize;
		private System.Windows.Forms.TextBox m_textBox_StepsPerRev;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.TextBox m_textBox_UnitsPerRev;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Only builds the child controls. Nothing touches the stage, the chips or the calibration
        /// data until the Load event.
        /// </summary>
        public FormControlZStage()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base class also disposes the child controls added in InitializeComponent.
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
			this.textBox_Position = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.textBox_Step = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.m_ComboBox_ZStageHeight = new System.Windows.Forms.ComboBox();
			this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_RTB_State = new System.Windows.Forms.RichTextBox();
			this.m_Btn_GetState = new System.Windows.Forms.Button();
			this.m_Btn_ClearSM = new System.Windows.Forms.Button();
			this.m_Btn_Init = new System.Windows.Forms.Button();
			this.m_Btn_DefaultPosition = new System.Windows.Forms.Button();
			this.m_Btn_SetPosition = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox16 = new System.Windows.Forms.GroupBox();
			this.textBox_SYSCONFIG_Down = new System.Windows.Forms.TextBox();
			this.groupBox15 = new System.Windows.Forms.GroupBox();
			this.textBox_SYSCONFIG_Home = new System.Windows.Forms.TextBox();
			this.groupBox14 = new System.Windows.Forms.GroupBox();
			this.label13 = new System.Windows.Forms.Label();
			this.textBox_SYSCONFIG_PlateBaseOffset = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.textBox_SYSCONFIG_PlateBasePositionDefault = new System.Windows.Forms.TextBox();
			this.groupBox13 = new System.Windows.Forms.GroupBox();
			this.textBox_SYSCONFIG_FocusNominalPosition = new System.Windows.Forms.TextBox();
			this.groupBox12 = new System.Windows.Forms.GroupBox();
			this.textBox_SYSCONFIG_VacuumOnOffset = new System.Windows.Forms.TextBox();
			this.groupBox11 = new System.Windows.Forms.GroupBox();
			this.textBox_SYSCONFIG_UpperLimit = new System.Windows.Forms.TextBox();
			this.textBox_FOCUS = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.textBox_VACUUMON = new System.Windows.Forms.TextBox();
			this.textBox_CHIPCONTACT = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textBox_HOME = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox_DOWN = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox_ChipSelection = new System.Windows.Forms.ComboBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.groupBox10 = new System.Windows.Forms.GroupBox();
			this.textBox_Chip_DefaultTemperature = new System.Windows.Forms.TextBox();
			this.groupBox9 = new System.Windows.Forms.GroupBox();
			this.textBox_Chip_UseVacuum = new System.Windows.Forms.TextBox();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.textBox_Chip_FineFocusRange = new System.Windows.Forms.TextBox();
			this.textBox_Chip_FineFocusStepping = new System.Windows.Forms.TextBox();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.textBox_Chip_CoarseFocusRange = new System.Windows.Forms.TextBox();
			this.textBox_Chip_CoarseFocusStepping = new System.Windows.Forms.TextBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.textBox_Chip_ContactOffset = new System.Windows.Forms.TextBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.textBox_Chip_FocusOffset = new System.Windows.Forms.TextBox();
			this.groupBox17 = new System.Windows.Forms.GroupBox();
			this.m_textBox_AxisMaxMove = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.m_textBox_StatusWord = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.m_textBox_RampLUT = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.m_comboBox_Axis_Selection = new System.Windows.Forms.ComboBox();
			this.m_textBox_FilterSpacing = new System.Windows.Forms.TextBox();
			this.label17 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.m_Btn_ReadAxisInfo = new System.Windows.Forms.Button();
			this.m_textBox_currentPosition = new System.Windows.Forms.TextBox();
			this.m_textBox_StepSize = new System.Windows.Forms.TextBox();
			this.m_textBox_StepsPerRev = new System.Windows.Forms.TextBox();
			this.label19 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.m_textBox_UnitsPerRev = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox16.SuspendLayout();
			this.groupBox15.SuspendLayout();
			this.groupBox14.SuspendLayout();
			this.groupBox13.SuspendLayout();
			this.groupBox12.SuspendLayout();
			this.groupBox11.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox10.SuspendLayout();
			this.groupBox9.SuspendLayout();
			this.groupBox8.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox17.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.textBox_Position);
			this.panel1.Controls.Add(this.label8);
			this.panel1.Controls.Add(this.textBox_Step);
			this.panel1.Controls.Add(this.label7);
			this.panel1.Controls.Add(this.m_ComboBox_ZStageHeight);
			this.panel1.Controls.Add(this.m_CBox_Simulation);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Controls.Add(this.m_Btn_Init);
			this.panel1.Controls.Add(this.m_Btn_DefaultPosition);
			this.panel1.Controls.Add(this.m_Btn_SetPosition);
			this.panel1.Location = new System.Drawing.Point(16, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(416, 240);
			this.panel1.TabIndex = 2;
			// 
			// textBox_Position
			// 
			this.textBox_Position.Location = new System.Drawing.Point(294, 197);
			this.textBox_Position.Name = "textBox_Position";
			this.textBox_Position.Size = new System.Drawing.Size(62, 20);
			this.textBox_Position.TabIndex = 22;
			this.textBox_Position.Text = "5000";
			this.textBox_Position.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(304, 181);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(43, 13);
			this.label8.TabIndex = 21;
			this.label8.Text = "position";
			// 
			// textBox_Step
			// 
			this.textBox_Step.Location = new System.Drawing.Point(362, 197);
			this.textBox_Step.Name = "textBox_Step";
			this.textBox_Step.Size = new System.Drawing.Size(49, 20);
			this.textBox_Step.TabIndex = 20;
			this.textBox_Step.Text = "10";
			this.textBox_Step.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(369, 181);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(27, 13);
			this.label7.TabIndex = 9;
			this.label7.Text = "step";
			// 
			// m_ComboBox_ZStageHeight
			//
			this.m_ComboBox_ZStageHeight.Items.AddRange(new object[] {
            "10",
            "15",
            "20",
            "25",
            "30",
            "35",
            "40"});
			this.m_ComboBox_ZStageHeight.Location = new System.Drawing.Point(294, 157);
			this.m_ComboBox_ZStageHeight.Name = "m_ComboBox_ZStageHeight";
			this.m_ComboBox_ZStageHeight.Size = new System.Drawing.Size(117, 21);
			this.m_ComboBox_ZStageHeight.TabIndex = 6;
			this.m_ComboBox_ZStageHeight.Text = "10";
			// 
			// m_CBox_Simulation
			// 
			this.m_CBox_Simulation.Checked = true;
			this.m_CBox_Simulation.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_CBox_Simulation.Location = new System.Drawing.Point(316, 16);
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
			this.groupBox1.Size = new System.Drawing.Size(272, 216);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Current State";
			// 
			// m_RTB_State
			// 
			this.m_RTB_State.Location = new System.Drawing.Point(8, 16);
			this.m_RTB_State.Name = "m_RTB_State";
			this.m_RTB_State.Size = new System.Drawing.Size(248, 152);
			this.m_RTB_State.TabIndex = 4;
			this.m_RTB_State.Text = "";
			// 
			// m_Btn_GetState
			// 
			this.m_Btn_GetState.Location = new System.Drawing.Point(194, 184);
			this.m_Btn_GetState.Name = "m_Btn_GetState";
			this.m_Btn_GetState.Size = new System.Drawing.Size(48, 24);
			this.m_Btn_GetState.TabIndex = 3;
			this.m_Btn_GetState.Text = "Get";
			this.m_Btn_GetState.Click += new System.EventHandler(this.m_Btn_GetState_Click);
			// 
			// m_Btn_ClearSM
			// 
			this.m_Btn_ClearSM.Location = new System.Drawing.Point(106, 184);
			this.m_Btn_ClearSM.Name = "m_Btn_ClearSM";
			this.m_Btn_ClearSM.Size = new System.Drawing.Size(56, 23);
			this.m_Btn_ClearSM.TabIndex = 6;
			this.m_Btn_ClearSM.Text = "Clear";
			this.m_Btn_ClearSM.Click += new System.EventHandler(this.m_Btn_ClearSM_Click);
			// 
			// m_Btn_Init
			// 
			this.m_Btn_Init.Location = new System.Drawing.Point(316, 46);
			this.m_Btn_Init.Name = "m_Btn_Init";
			this.m_Btn_Init.Size = new System.Drawing.Size(72, 24);
			this.m_Btn_Init.TabIndex = 3;
			this.m_Btn_Init.Text = "Init";
			this.m_Btn_Init.Click += new System.EventHandler(this.m_Btn_Init_Click);
			// 
			// m_Btn_DefaultPosition
			// 
			this.m_Btn_DefaultPosition.Location = new System.Drawing.Point(316, 83);
			this.m_Btn_DefaultPosition.Name = "m_Btn_DefaultPosition";
			this.m_Btn_DefaultPosition.Size = new System.Drawing.Size(72, 23);
			this.m_Btn_DefaultPosition.TabIndex = 1;
			this.m_Btn_DefaultPosition.Text = "Default";
			this.m_Btn_DefaultPosition.Click += new System.EventHandler(this.m_Btn_SetDefaultPosition_Click);
			// 
			// m_Btn_SetPosition
			// 
			this.m_Btn_SetPosition.Location = new System.Drawing.Point(316, 128);
			this.m_Btn_SetPosition.Name = "m_Btn_SetPosition";
			this.m_Btn_SetPosition.Size = new System.Drawing.Size(72, 23);
			this.m_Btn_SetPosition.TabIndex = 0;
			this.m_Btn_SetPosition.Text = "Set";
			this.m_Btn_SetPosition.Click += new System.EventHandler(this.m_Btn_SetZStage_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.groupBox16);
			this.groupBox2.Controls.Add(this.groupBox15);
			this.groupBox2.Controls.Add(this.groupBox14);
			this.groupBox2.Controls.Add(this.groupBox13);
			this.groupBox2.Controls.Add(this.groupBox12);
			this.groupBox2.Controls.Add(this.groupBox11);
			this.groupBox2.Location = new System.Drawing.Point(448, 16);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(142, 404);
			this.groupBox2.TabIndex = 3;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "System Configuration";
			// 
			// groupBox16
			// 
			this.groupBox16.Controls.Add(this.textBox_SYSCONFIG_Down);
			this.groupBox16.Location = new System.Drawing.Point(6, 320);
			this.groupBox16.Name = "groupBox16";
			this.groupBox16.Size = new System.Drawing.Size(130, 48);
			this.groupBox16.TabIndex = 36;
			this.groupBox16.TabStop = false;
			this.groupBox16.Text = "Down";
			// 
			// textBox_SYSCONFIG_Down
			// 
			this.textBox_SYSCONFIG_Down.Location = new System.Drawing.Point(29, 19);
			this.textBox_SYSCONFIG_Down.Name = "textBox_SYSCONFIG_Down";
			this.textBox_SYSCONFIG_Down.Size = new System.Drawing.Size(68, 20);
			this.textBox_SYSCONFIG_Down.TabIndex = 25;
			this.textBox_SYSCONFIG_Down.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox15
			// 
			this.groupBox15.Controls.Add(this.textBox_SYSCONFIG_Home);
			this.groupBox15.Location = new System.Drawing.Point(6, 264);
			this.groupBox15.Name = "groupBox15";
			this.groupBox15.Size = new System.Drawing.Size(130, 48);
			this.groupBox15.TabIndex = 35;
			this.groupBox15.TabStop = false;
			this.groupBox15.Text = "Home";
			// 
			// textBox_SYSCONFIG_Home
			// 
			this.textBox_SYSCONFIG_Home.Location = new System.Drawing.Point(29, 19);
			this.textBox_SYSCONFIG_Home.Name = "textBox_SYSCONFIG_Home";
			this.textBox_SYSCONFIG_Home.Size = new System.Drawing.Size(68, 20);
			this.textBox_SYSCONFIG_Home.TabIndex = 25;
			this.textBox_SYSCONFIG_Home.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox14
			// 
			this.groupBox14.Controls.Add(this.label13);
			this.groupBox14.Controls.Add(this.textBox_SYSCONFIG_PlateBaseOffset);
			this.groupBox14.Controls.Add(this.label12);
			this.groupBox14.Controls.Add(this.textBox_SYSCONFIG_PlateBasePositionDefault);
			this.groupBox14.Location = new System.Drawing.Point(6, 190);
			this.groupBox14.Name = "groupBox14";
			this.groupBox14.Size = new System.Drawing.Size(130, 67);
			this.groupBox14.TabIndex = 34;
			this.groupBox14.TabStop = false;
			this.groupBox14.Text = "PlateBasePosition";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(72, 24);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(35, 13);
			this.label13.TabIndex = 30;
			this.label13.Text = "Offset";
			// 
			// textBox_SYSCONFIG_PlateBaseOffset
			// 
			this.textBox_SYSCONFIG_PlateBaseOffset.Location = new System.Drawing.Point(72, 41);
			this.textBox_SYSCONFIG_PlateBaseOffset.Name = "textBox_SYSCONFIG_PlateBaseOffset";
			this.textBox_SYSCONFIG_PlateBaseOffset.Size = new System.Drawing.Size(52, 20);
			this.textBox_SYSCONFIG_PlateBaseOffset.TabIndex = 29;
			this.textBox_SYSCONFIG_PlateBaseOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(6, 24);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(41, 13);
			this.label12.TabIndex = 28;
			this.label12.Text = "Default";
			// 
			// textBox_SYSCONFIG_PlateBasePositionDefault
			// 
			this.textBox_SYSCONFIG_PlateBasePositionDefault.Location = new System.Drawing.Point(6, 41);
			this.textBox_SYSCONFIG_PlateBasePositionDefault.Name = "textBox_SYSCONFIG_PlateBasePositionDefault";
			this.textBox_SYSCONFIG_PlateBasePositionDefault.Size = new System.Drawing.Size(52, 20);
			this.textBox_SYSCONFIG_PlateBasePositionDefault.TabIndex = 25;
			this.textBox_SYSCONFIG_PlateBasePositionDefault.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox13
			// 
			this.groupBox13.Controls.Add(this.textBox_SYSCONFIG_FocusNominalPosition);
			this.groupBox13.Location = new System.Drawing.Point(6, 131);
			this.groupBox13.Name = "groupBox13";
			this.groupBox13.Size = new System.Drawing.Size(130, 48);
			this.groupBox13.TabIndex = 33;
			this.groupBox13.TabStop = false;
			this.groupBox13.Text = "FocusNominalPosition";
			// 
			// textBox_SYSCONFIG_FocusNominalPosition
			// 
			this.textBox_SYSCONFIG_FocusNominalPosition.Location = new System.Drawing.Point(29, 19);
			this.textBox_SYSCONFIG_FocusNominalPosition.Name = "textBox_SYSCONFIG_FocusNominalPosition";
			this.textBox_SYSCONFIG_FocusNominalPosition.Size = new System.Drawing.Size(68, 20);
			this.textBox_SYSCONFIG_FocusNominalPosition.TabIndex = 25;
			this.textBox_SYSCONFIG_FocusNominalPosition.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox12
			// 
			this.groupBox12.Controls.Add(this.textBox_SYSCONFIG_VacuumOnOffset);
			this.groupBox12.Location = new System.Drawing.Point(6, 77);
			this.groupBox12.Name = "groupBox12";
			this.groupBox12.Size = new System.Drawing.Size(130, 48);
			this.groupBox12.TabIndex = 32;
			this.groupBox12.TabStop = false;
			this.groupBox12.Text = "VacuumOnOffset";
			// 
			// textBox_SYSCONFIG_VacuumOnOffset
			// 
			this.textBox_SYSCONFIG_VacuumOnOffset.Location = new System.Drawing.Point(29, 19);
			this.textBox_SYSCONFIG_VacuumOnOffset.Name = "textBox_SYSCONFIG_VacuumOnOffset";
			this.textBox_SYSCONFIG_VacuumOnOffset.Size = new System.Drawing.Size(68, 20);
			this.textBox_SYSCONFIG_VacuumOnOffset.TabIndex = 25;
			this.textBox_SYSCONFIG_VacuumOnOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox11
			// 
			this.groupBox11.Controls.Add(this.textBox_SYSCONFIG_UpperLimit);
			this.groupBox11.Location = new System.Drawing.Point(6, 23);
			this.groupBox11.Name = "groupBox11";
			this.groupBox11.Size = new System.Drawing.Size(130, 48);
			this.groupBox11.TabIndex = 31;
			this.groupBox11.TabStop = false;
			this.groupBox11.Text = "UpperLimit";
			// 
			// textBox_SYSCONFIG_UpperLimit
			// 
			this.textBox_SYSCONFIG_UpperLimit.Location = new System.Drawing.Point(29, 19);
			this.textBox_SYSCONFIG_UpperLimit.Name = "textBox_SYSCONFIG_UpperLimit";
			this.textBox_SYSCONFIG_UpperLimit.Size = new System.Drawing.Size(68, 20);
			this.textBox_SYSCONFIG_UpperLimit.TabIndex = 25;
			this.textBox_SYSCONFIG_UpperLimit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// textBox_FOCUS
			// 
			this.textBox_FOCUS.Location = new System.Drawing.Point(351, 287);
			this.textBox_FOCUS.Name = "textBox_FOCUS";
			this.textBox_FOCUS.Size = new System.Drawing.Size(72, 20);
			this.textBox_FOCUS.TabIndex = 18;
			this.textBox_FOCUS.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(299, 290);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(43, 13);
			this.label6.TabIndex = 17;
			this.label6.Text = "FOCUS";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(270, 315);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(75, 13);
			this.label5.TabIndex = 16;
			this.label5.Text = "VACUUM_ON";
			// 
			// textBox_VACUUMON
			// 
			this.textBox_VACUUMON.Location = new System.Drawing.Point(351, 312);
			this.textBox_VACUUMON.Name = "textBox_VACUUMON";
			this.textBox_VACUUMON.Size = new System.Drawing.Size(72, 20);
			this.textBox_VACUUMON.TabIndex = 15;
			this.textBox_VACUUMON.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// textBox_CHIPCONTACT
			// 
			this.textBox_CHIPCONTACT.Location = new System.Drawing.Point(351, 338);
			this.textBox_CHIPCONTACT.Name = "textBox_CHIPCONTACT";
			this.textBox_CHIPCONTACT.Size = new System.Drawing.Size(72, 20);
			this.textBox_CHIPCONTACT.TabIndex = 13;
			this.textBox_CHIPCONTACT.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(258, 341);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(89, 13);
			this.label3.TabIndex = 12;
			this.label3.Text = "CHIP_CONTACT";
			// 
			// textBox_HOME
			// 
			this.textBox_HOME.Location = new System.Drawing.Point(351, 364);
			this.textBox_HOME.Name = "textBox_HOME";
			this.textBox_HOME.Size = new System.Drawing.Size(72, 20);
			this.textBox_HOME.TabIndex = 11;
			this.textBox_HOME.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(303, 367);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(39, 13);
			this.label2.TabIndex = 10;
			this.label2.Text = "HOME";
			// 
			// textBox_DOWN
			// 
			this.textBox_DOWN.Location = new System.Drawing.Point(351, 390);
			this.textBox_DOWN.Name = "textBox_DOWN";
			this.textBox_DOWN.Size = new System.Drawing.Size(72, 20);
			this.textBox_DOWN.TabIndex = 9;
			this.textBox_DOWN.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(303, 397);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(42, 13);
			this.label1.TabIndex = 8;
			this.label1.Text = "DOWN";
			// 
			// comboBox_ChipSelection
			// 
			this.comboBox_ChipSelection.Items.AddRange(new object[] {
            "10",
            "15",
            "20",
            "25",
            "30",
            "35",
            "40"});
			this.comboBox_ChipSelection.Location = new System.Drawing.Point(6, 20);
			this.comboBox_ChipSelection.Name = "comboBox_ChipSelection";
			this.comboBox_ChipSelection.Size = new System.Drawing.Size(130, 21);
			this.comboBox_ChipSelection.TabIndex = 7;
			this.comboBox_ChipSelection.SelectedIndexChanged += new System.EventHandler(this.comboBox_ChipSelection_SelectedIndexChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Location = new System.Drawing.Point(246, 262);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(186, 158);
			this.groupBox3.TabIndex = 22;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Z-Stage Distance (um)";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.groupBox10);
			this.groupBox4.Controls.Add(this.groupBox9);
			this.groupBox4.Controls.Add(this.groupBox8);
			this.groupBox4.Controls.Add(this.groupBox7);
			this.groupBox4.Controls.Add(this.groupBox6);
			this.groupBox4.Controls.Add(this.groupBox5);
			this.groupBox4.Controls.Add(this.comboBox_ChipSelection);
			this.groupBox4.Location = new System.Drawing.Point(614, 16);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(142, 404);
			this.groupBox4.TabIndex = 4;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Chip Configuration";
			// 
			// groupBox10
			// 
			this.groupBox10.Controls.Add(this.textBox_Chip_DefaultTemperature);
			this.groupBox10.Location = new System.Drawing.Point(6, 349);
			this.groupBox10.Name = "groupBox10";
			this.groupBox10.Size = new System.Drawing.Size(130, 48);
			this.groupBox10.TabIndex = 31;
			this.groupBox10.TabStop = false;
			this.groupBox10.Text = "Default Temperature";
			// 
			// textBox_Chip_DefaultTemperature
			// 
			this.textBox_Chip_DefaultTemperature.Location = new System.Drawing.Point(41, 19);
			this.textBox_Chip_DefaultTemperature.Name = "textBox_Chip_DefaultTemperature";
			this.textBox_Chip_DefaultTemperature.Size = new System.Drawing.Size(46, 20);
			this.textBox_Chip_DefaultTemperature.TabIndex = 25;
			this.textBox_Chip_DefaultTemperature.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox9
			// 
			this.groupBox9.Controls.Add(this.textBox_Chip_UseVacuum);
			this.groupBox9.Location = new System.Drawing.Point(6, 295);
			this.groupBox9.Name = "groupBox9";
			this.groupBox9.Size = new System.Drawing.Size(130, 48);
			this.groupBox9.TabIndex = 30;
			this.groupBox9.TabStop = false;
			this.groupBox9.Text = "Use Vacuum";
			// 
			// textBox_Chip_UseVacuum
			// 
			this.textBox_Chip_UseVacuum.Location = new System.Drawing.Point(41, 19);
			this.textBox_Chip_UseVacuum.Name = "textBox_Chip_UseVacuum";
			this.textBox_Chip_UseVacuum.Size = new System.Drawing.Size(46, 20);
			this.textBox_Chip_UseVacuum.TabIndex = 25;
			this.textBox_Chip_UseVacuum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox8
			// 
			this.groupBox8.Controls.Add(this.label10);
			this.groupBox8.Controls.Add(this.label11);
			this.groupBox8.Controls.Add(this.textBox_Chip_FineFocusRange);
			this.groupBox8.Controls.Add(this.textBox_Chip_FineFocusStepping);
			this.groupBox8.Location = new System.Drawing.Point(6, 222);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(130, 64);
			this.groupBox8.TabIndex = 29;
			this.groupBox8.TabStop = false;
			this.groupBox8.Text = "FineFocus";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(75, 21);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(49, 13);
			this.label10.TabIndex = 28;
			this.label10.Text = "Stepping";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(6, 21);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(39, 13);
			this.label11.TabIndex = 27;
			this.label11.Text = "Range";
			// 
			// textBox_Chip_FineFocusRange
			// 
			this.textBox_Chip_FineFocusRange.Location = new System.Drawing.Point(6, 38);
			this.textBox_Chip_FineFocusRange.Name = "textBox_Chip_FineFocusRange";
			this.textBox_Chip_FineFocusRange.Size = new System.Drawing.Size(46, 20);
			this.textBox_Chip_FineFocusRange.TabIndex = 26;
			this.textBox_Chip_FineFocusRange.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// textBox_Chip_FineFocusStepping
			// 
			this.textBox_Chip_FineFocusStepping.Location = new System.Drawing.Point(78, 38);
			this.textBox_Chip_FineFocusStepping.Name = "textBox_Chip_FineFocusStepping";
			this.textBox_Chip_FineFocusStepping.Size = new System.Drawing.Size(46, 20);
			this.textBox_Chip_FineFocusStepping.TabIndex = 25;
			this.textBox_Chip_FineFocusStepping.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox7
			// 
			this.groupBox7.Controls.Add(this.label9);
			this.groupBox7.Controls.Add(this.label4);
			this.groupBox7.Controls.Add(this.textBox_Chip_CoarseFocusRange);
			this.groupBox7.Controls.Add(this.textBox_Chip_CoarseFocusStepping);
			this.groupBox7.Location = new System.Drawing.Point(6, 152);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(130, 64);
			this.groupBox7.TabIndex = 26;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "CoarseFocus";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(75, 21);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(49, 13);
			this.label9.TabIndex = 28;
			this.label9.Text = "Stepping";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 21);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(39, 13);
			this.label4.TabIndex = 27;
			this.label4.Text = "Range";
			// 
			// textBox_Chip_CoarseFocusRange
			// 
			this.textBox_Chip_CoarseFocusRange.Location = new System.Drawing.Point(6, 38);
			this.textBox_Chip_CoarseFocusRange.Name = "textBox_Chip_CoarseFocusRange";
			this.textBox_Chip_CoarseFocusRange.Size = new System.Drawing.Size(46, 20);
			this.textBox_Chip_CoarseFocusRange.TabIndex = 26;
			this.textBox_Chip_CoarseFocusRange.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// textBox_Chip_CoarseFocusStepping
			// 
			this.textBox_Chip_CoarseFocusStepping.Location = new System.Drawing.Point(78, 38);
			this.textBox_Chip_CoarseFocusStepping.Name = "textBox_Chip_CoarseFocusStepping";
			this.textBox_Chip_CoarseFocusStepping.Size = new System.Drawing.Size(46, 20);
			this.textBox_Chip_CoarseFocusStepping.TabIndex = 25;
			this.textBox_Chip_CoarseFocusStepping.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.textBox_Chip_ContactOffset);
			this.groupBox6.Location = new System.Drawing.Point(6, 96);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(130, 43);
			this.groupBox6.TabIndex = 24;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "ContactOffset";
			// 
			// textBox_Chip_ContactOffset
			// 
			this.textBox_Chip_ContactOffset.Location = new System.Drawing.Point(29, 17);
			this.textBox_Chip_ContactOffset.Name = "textBox_Chip_ContactOffset";
			this.textBox_Chip_ContactOffset.Size = new System.Drawing.Size(72, 20);
			this.textBox_Chip_ContactOffset.TabIndex = 25;
			this.textBox_Chip_ContactOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.textBox_Chip_FocusOffset);
			this.groupBox5.Location = new System.Drawing.Point(6, 47);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(130, 43);
			this.groupBox5.TabIndex = 4;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "FocusOffset";
			// 
			// textBox_Chip_FocusOffset
			// 
			this.textBox_Chip_FocusOffset.Location = new System.Drawing.Point(29, 17);
			this.textBox_Chip_FocusOffset.Name = "textBox_Chip_FocusOffset";
			this.textBox_Chip_FocusOffset.Size = new System.Drawing.Size(72, 20);
			this.textBox_Chip_FocusOffset.TabIndex = 23;
			this.textBox_Chip_FocusOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox17
			// 
			this.groupBox17.Controls.Add(this.m_textBox_AxisMaxMove);
			this.groupBox17.Controls.Add(this.label14);
			this.groupBox17.Controls.Add(this.m_textBox_StatusWord);
			this.groupBox17.Controls.Add(this.label15);
			this.groupBox17.Controls.Add(this.m_textBox_RampLUT);
			this.groupBox17.Controls.Add(this.label16);
			this.groupBox17.Controls.Add(this.m_comboBox_Axis_Selection);
			this.groupBox17.Controls.Add(this.m_textBox_FilterSpacing);
			this.groupBox17.Controls.Add(this.label17);
			this.groupBox17.Controls.Add(this.label18);
			this.groupBox17.Controls.Add(this.m_Btn_ReadAxisInfo);
			this.groupBox17.Controls.Add(this.m_textBox_currentPosition);
			this.groupBox17.Controls.Add(this.m_textBox_StepSize);
			this.groupBox17.Controls.Add(this.m_textBox_StepsPerRev);
			this.groupBox17.Controls.Add(this.label19);
			this.groupBox17.Controls.Add(this.label20);
			this.groupBox17.Controls.Add(this.label21);
			this.groupBox17.Controls.Add(this.m_textBox_UnitsPerRev);
			this.groupBox17.Location = new System.Drawing.Point(16, 262);
			this.groupBox17.Name = "groupBox17";
			this.groupBox17.Size = new System.Drawing.Size(224, 248);
			this.groupBox17.TabIndex = 23;
			this.groupBox17.TabStop = false;
			this.groupBox17.Text = "Axis Info";
			// 
			// m_textBox_AxisMaxMove
			// 
			this.m_textBox_AxisMaxMove.Location = new System.Drawing.Point(128, 138);
			this.m_textBox_AxisMaxMove.Name = "m_textBox_AxisMaxMove";
			this.m_textBox_AxisMaxMove.Size = new System.Drawing.Size(80, 20);
			this.m_textBox_AxisMaxMove.TabIndex = 16;
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(16, 142);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(88, 16);
			this.label14.TabIndex = 15;
			this.label14.Text = "Max. Move";
			// 
			// m_textBox_StatusWord
			// 
			this.m_textBox_StatusWord.Location = new System.Drawing.Point(128, 114);
			this.m_textBox_StatusWord.Name = "m_textBox_StatusWord";
			this.m_textBox_StatusWord.Size = new System.Drawing.Size(80, 20);
			this.m_textBox_StatusWord.TabIndex = 14;
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(16, 117);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(88, 16);
			this.label15.TabIndex = 13;
			this.label15.Text = "Status Word";
			// 
			// m_textBox_RampLUT
			// 
			this.m_textBox_RampLUT.Location = new System.Drawing.Point(128, 89);
			this.m_textBox_RampLUT.Name = "m_textBox_RampLUT";
			this.m_textBox_RampLUT.Size = new System.Drawing.Size(80, 20);
			this.m_textBox_RampLUT.TabIndex = 12;
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(16, 94);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(88, 16);
			this.label16.TabIndex = 11;
			this.label16.Text = "Ramp LUT";
			// 
			// m_comboBox_Axis_Selection
			// 
			this.m_comboBox_Axis_Selection.FormattingEnabled = true;
			this.m_comboBox_Axis_Selection.Items.AddRange(new object[] {
            "X-Axis",
            "Y-Axis",
            "Z-Axis",
            "F-Axis",
            "T-Axis"});
			this.m_comboBox_Axis_Selection.Location = new System.Drawing.Point(11, 219);
			this.m_comboBox_Axis_Selection.Name = "m_comboBox_Axis_Selection";
			this.m_comboBox_Axis_Selection.Size = new System.Drawing.Size(96, 21);
			this.m_comboBox_Axis_Selection.TabIndex = 10;
			// 
			// m_textBox_FilterSpacing
			// 
			this.m_textBox_FilterSpacing.Location = new System.Drawing.Point(128, 192);
			this.m_textBox_FilterSpacing.Name = "m_textBox_FilterSpacing";
			this.m_textBox_FilterSpacing.Size = new System.Drawing.Size(80, 20);
			this.m_textBox_FilterSpacing.TabIndex = 9;
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(11, 194);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(112, 16);
			this.label17.TabIndex = 8;
			this.label17.Text = "Filter Spacing";
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(11, 171);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(112, 16);
			this.label18.TabIndex = 7;
			this.label18.Text = "Units Per Revolution";
			// 
			// m_Btn_ReadAxisInfo
			// 
			this.m_Btn_ReadAxisInfo.Location = new System.Drawing.Point(128, 218);
			this.m_Btn_ReadAxisInfo.Name = "m_Btn_ReadAxisInfo";
			this.m_Btn_ReadAxisInfo.Size = new System.Drawing.Size(80, 23);
			this.m_Btn_ReadAxisInfo.TabIndex = 6;
			this.m_Btn_ReadAxisInfo.Text = "Read";
			this.m_Btn_ReadAxisInfo.Click += new System.EventHandler(this.m_Btn_ReadAxisInfo_Click);
			// 
			// m_textBox_currentPosition
			// 
			this.m_textBox_currentPosition.Location = new System.Drawing.Point(128, 64);
			this.m_textBox_currentPosition.Name = "m_textBox_currentPosition";
			this.m_textBox_currentPosition.Size = new System.Drawing.Size(80, 20);
			this.m_textBox_currentPosition.TabIndex = 5;
			// 
			// m_textBox_StepSize
			// 
			this.m_textBox_StepSize.Location = new System.Drawing.Point(128, 41);
			this.m_textBox_StepSize.Name = "m_textBox_StepSize";
			this.m_textBox_StepSize.Size = new System.Drawing.Size(80, 20);
			this.m_textBox_StepSize.TabIndex = 4;
			// 
			// m_textBox_StepsPerRev
			// 
			this.m_textBox_StepsPerRev.Location = new System.Drawing.Point(128, 18);
			this.m_textBox_StepsPerRev.Name = "m_textBox_StepsPerRev";
			this.m_textBox_StepsPerRev.Size = new System.Drawing.Size(80, 20);
			this.m_textBox_StepsPerRev.TabIndex = 3;
			// 
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(16, 69);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(88, 16);
			this.label19.TabIndex = 2;
			this.label19.Text = "Current Position";
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point(16, 44);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(64, 16);
			this.label20.TabIndex = 1;
			this.label20.Text = "Step Size";
			// 
			// label21
			// 
			this.label21.Location = new System.Drawing.Point(16, 21);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(88, 16);
			this.label21.TabIndex = 0;
			this.label21.Text = "StepsPerRev";
			// 
			// m_textBox_UnitsPerRev
			// 
			this.m_textBox_UnitsPerRev.Location = new System.Drawing.Point(128, 168);
			this.m_textBox_UnitsPerRev.Name = "m_textBox_UnitsPerRev";
			this.m_textBox_UnitsPerRev.Size = new System.Drawing.Size(80, 20);
			this.m_textBox_UnitsPerRev.TabIndex = 5;
			// 
			// FormControlZStage
			// 
			this.Controls.Add(this.groupBox17);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.textBox_FOCUS);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.textBox_DOWN);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox_VACUUMON);
			this.Controls.Add(this.textBox_HOME);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox_CHIPCONTACT);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.groupBox3);
			this.Name = "FormControlZStage";
			this.Size = new System.Drawing.Size(800, 600);
			this.Load += new System.EventHandler(this.LoadControlZStage);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox16.ResumeLayout(false);
			this.groupBox16.PerformLayout();
			this.groupBox15.ResumeLayout(false);
			this.groupBox15.PerformLayout();
			this.groupBox14.ResumeLayout(false);
			this.groupBox14.PerformLayout();
			this.groupBox13.ResumeLayout(false);
			this.groupBox13.PerformLayout();
			this.groupBox12.ResumeLayout(false);
			this.groupBox12.PerformLayout();
			this.groupBox11.ResumeLayout(false);
			this.groupBox11.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox10.ResumeLayout(false);
			this.groupBox10.PerformLayout();
			this.groupBox9.ResumeLayout(false);
			this.groupBox9.PerformLayout();
			this.groupBox8.ResumeLayout(false);
			this.groupBox8.PerformLayout();
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox17.ResumeLayout(false);
			this.groupBox17.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event callback functions
		/// <summary>
		/// InitializeComponent wires this to the Load event. It fills every display box and must
		/// finish before the buttons can reach the stage.
		/// </summary>
		private void LoadControlZStage(Object sender, System.EventArgs e)
		{
			// ObjControlZStage stays null until Load runs, and every button handler relies on it
			// being set here.
			ObjControlZStage = ControlZStage.GetSingleton();
			// The transition table must be registered before any Transit or SetState call made
			// from the buttons.
			ObjControlZStage.RegisterTransitionTable(XML_FILE_PATH.ZStageXmlFile);
			// Setting Checked raises CheckedChanged only when the value actually changes. The
			// handler then writes the same mode back to the stage.
			if (ObjControlZStage.SimulationMode == eSimulationMode.Simulation)
			{
				m_CBox_Simulation.Checked = true;
			}
			else
			{
				m_CBox_Simulation.Checked = false;
			}
			// Assigning Text rather than appending starts the log with the initial state. Later
			// Get presses append below it.
			m_RTB_State.Text = ObjControlZStage.CurrentState.ToString() + "\n";			

			// This replaces the placeholder items from the designer with the position names. Their
			// order defines the index sent by the Set button.
			m_ComboBox_ZStageHeight.Items.Clear();
			m_ComboBox_ZStageHeight.Items.Add(eZStagePos.DownPosition.ToString());
			m_ComboBox_ZStageHeight.Items.Add(eZStagePos.HomePosition.ToString());
			m_ComboBox_ZStageHeight.Items.Add(eZStagePos.ContactPosition.ToString());
			m_ComboBox_ZStageHeight.Items.Add(eZStagePos.VacuumOnPosition.ToString());
			m_ComboBox_ZStageHeight.Items.Add(eZStagePos.DefaultFocusPosition.ToString());
			m_ComboBox_ZStageHeight.Items.Add(eZStagePos.WallOutPosition.ToString());
			// With the items above this selects DownPosition.
			m_ComboBox_ZStageHeight.SelectedIndex = 0;

			// This removes the designer's placeholder items. Each chip type is then added in index
			// order, so combo index i stands for chip i.
			comboBox_ChipSelection.Items.Clear();
			for (int i = 0; i < VelnoRiaChip.NumOfChips; i++)
			{
				// Reading each chip's type changes the shared selected-chip index as a side
				// effect. After the loop it points at the last chip.
				VelnoRiaChip.CurrentSelectedChipIndex = i;
				// The combo shows each chip's Type. The index-to-chip mapping holds only because
				// items are appended in loop order.
				comboBox_ChipSelection.Items.Add(VelnoRiaChip.CurrestSelectedChip.Type);
			}
			// This fires SelectedIndexChanged, which sets the shared index back to chip 0 and
			// fills the chip boxes. It throws ArgumentOutOfRangeException if NumOfChips is 0.
			comboBox_ChipSelection.SelectedIndex = 0;

            /// Update calibration information
            Functional_Z_Stage_Control objFunctionControl = Functional_Z_Stage_Control.GetSingleton();
            // The calibration data is read first so the position and configuration values below
            // reflect it.
            objFunctionControl.ReadZStageCalibrationData();
            /// Position
            textBox_DOWN.Text = objFunctionControl.DownPosition.ToString();
            // The position boxes below are only written here. No handler reads them back, so
            // editing them changes nothing on the stage.
            textBox_HOME.Text = objFunctionControl.HomePosition.ToString();
            textBox_CHIPCONTACT.Text = objFunctionControl.ChipContactPosition.ToString();
            textBox_VACUUMON.Text = objFunctionControl.VacuumOnPosition.ToString();
            textBox_FOCUS.Text = objFunctionControl.DefaultFocusPosition.ToString();
            /// System configuration
            textBox_SYSCONFIG_UpperLimit.Text = Functional_Z_Stage_Control.CurrentZStagePositionParameter.dUpperLimit.ToString();
            // These static parameter values are read after ReadZStageCalibrationData, so they show
            // whatever that call left in CurrentZStagePositionParameter. ToString formats them
            // with the current culture.
            textBox_SYSCONFIG_VacuumOnOffset.Text = Functional_Z_Stage_Control.CurrentZStagePositionParameter.dVacuumOnOffset.ToString();
            textBox_SYSCONFIG_FocusNominalPosition.Text = Functional_Z_Stage_Control.CurrentZStagePositionParameter.dFocusNominalPosition.ToString();
            textBox_SYSCONFIG_PlateBasePositionDefault.Text = Functional_Z_Stage_Control.CurrentZStagePositionParameter.dPlateBasePositionDefault.ToString();
            textBox_SYSCONFIG_PlateBaseOffset.Text = Functional_Z_Stage_Control.CurrentZStagePositionParameter.dPlateBasePositionOffset.ToString();
            textBox_SYSCONFIG_Home.Text = Functional_Z_Stage_Control.CurrentZStagePositionParameter.dHome.ToString();
            textBox_SYSCONFIG_Down.Text = Functional_Z_Stage_Control.CurrentZStagePositionParameter.dDownPosition.ToString();
		}

		/// <summary>
		/// The designer sets Checked before attaching this handler, so it runs only on later
		/// changes, after Load has assigned ObjControlZStage.
		/// </summary>
		private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
		{
			// Since Checked is a bool, exactly one of the two branches runs on each change.
			if (m_CBox_Simulation.Checked == true)
			{
				ObjControlZStage.SimulationMode = eSimulationMode.Simulation;
			}
			if (m_CBox_Simulation.Checked == false)
			{
				ObjControlZStage.SimulationMode = eSimulationMode.RealMotion;
			}
		}

		/// <summary>
		/// The other buttons also call this handler directly, passing their own sender and args, to
		/// log the state after a command.
		/// </summary>
		private void m_Btn_GetState_Click(object sender, System.EventArgs e)
		{
			// Appends the current state rather than replacing the text, so the box keeps a running
			// log until Clear is pressed.
			m_RTB_State.Text += ObjControlZStage.CurrentState + "\n";
			m_RTB_State.Focus();
			// Moves the caret to the end and scrolls, so the newest state line stays visible.
			m_RTB_State.SelectionStart = m_RTB_State.Text.Length;
			// The caret was moved to the end just before, so this scrolls the newest line into
			// view.
			m_RTB_State.ScrollToCaret();
		}

		private void m_Btn_Init_Click(object sender, System.EventArgs e)
		{
			// The state after the transition is logged immediately through the Get handler.
			ObjControlZStage.Transit(STATE_NAME.INITIALZED);
			// The log therefore shows the state right after Transit returns, whether the
			// transition succeeded or not.
			m_Btn_GetState_Click(sender, e);
		}

		private void m_Btn_SetDefaultPosition_Click(object sender, System.EventArgs e)
		{
			// The state after the transition is logged the same way as for Init.
			ObjControlZStage.Transit(STATE_NAME.SET_DEFAULT_POSITION);
			m_Btn_GetState_Click(sender, e);
		}

		private void m_Btn_SetZStage_Click(object sender, System.EventArgs e)
		{
			double dPosition = Convert.ToDouble(textBox_Position.Text) + Convert.ToDouble(textBox_Step.Text);
			// The selected index is passed as the position kind, so it depends on the item order
			// set in LoadControlZStage (0 Down, 1 Home, 2 Contact, 3 VacuumOn, 4 DefaultFocus, 5
			// WallOut). Reordering those items changes which position is requested.
			ObjControlZStage.SetState(STATE_NAME.SET_ZSTAGE, m_ComboBox_ZStageHeight.SelectedIndex, dPosition);	
			// Logging here, between SetState and the finishing transition, records the
			// intermediate state as well as the final one.
			m_Btn_GetState_Click(sender, e);
			
			//Check the final position and make adjustments if required.
			ObjControlZStage.Transit(STATE_NAME.FINISH_ZSTAGE_MOVE);
			// This second log line shows the state after the finishing transition, so one Set
			// press adds two lines.
			m_Btn_GetState_Click(sender, e);
		}

		private void m_Btn_ClearSM_Click(object sender, System.EventArgs e)
		{
			// This empties the whole log, including the initial state written at Load.
			m_RTB_State.Clear();
		}

		/// <summary>
		/// Change chip selection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void comboBox_ChipSelection_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// This sets the shared selected-chip index, so other code reading CurrestSelectedChip
			// sees the chip picked here.
			VelnoRiaChip.CurrentSelectedChipIndex = comboBox_ChipSelection.SelectedIndex;
			// This value and the ones below are read from the chip just selected above. They are
			// display-only, and edits are not written back to the chip settings.
			textBox_Chip_FocusOffset.Text = VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.FocusOffset.ToString();
			textBox_Chip_ContactOffset.Text = VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.dContactOffset.ToString();
			textBox_Chip_CoarseFocusRange.Text = VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.CoarseFocusRange.ToString();
			textBox_Chip_CoarseFocusStepping.Text = VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.CoarseFocusStepping.ToString();
			textBox_Chip_FineFocusRange.Text = VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.FineFocusRange.ToString();
			textBox_Chip_FineFocusStepping.Text = VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.FineFocusStepping.ToString();
			textBox_Chip_UseVacuum.Text = VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.bUseVacuum.ToString();
			textBox_Chip_DefaultTemperature.Text = VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.dDefaultTemperature.ToString();			
		}

		/// <summary>
		/// Example: choosing "Z-Axis" gives index 2, so Info is 3. "T-Axis" gives index 4, so Info
		/// is 5.
		/// </summary>
		private void m_Btn_ReadAxisInfo_Click(object sender, System.EventArgs e)
		{
			// The cast below assumes eAxisID values follow the combo order X, Y, Z, F, T starting
			// at 1. With no axis selected, SelectedIndex is -1 and Info becomes 0.
			int Info = m_comboBox_Axis_Selection.SelectedIndex+1;
			MotorStepsInfo stepsTable;
			stepsTable.AxisID = (eAxisID) Info;
			// Every field of this local struct must be assigned before it can be passed by ref.
			// The -1 values also show in the boxes for any field GetMotorInfo leaves unchanged.
			stepsTable.dCalibratedUnitPerRev = -1;
			stepsTable.dFilterSpacing = -1;
			stepsTable.dCurrentPosition = -1;
			stepsTable.dStepSize = -1;
			stepsTable.iStepsPerRev = -1;
			stepsTable.siStatusWord  = -1;
			stepsTable.iRampLUTIndex = -1;
			stepsTable.iAxisMaxMove  = -1;
			// GetMotorInfo is static on the base class and returns its results by filling the ref
			// struct in place.
			FunctionalMotionControlBaseClass.GetMotorInfo(ref stepsTable);

			// Any field the call leaves at its sentinel shows as "-1" here and in the boxes below.
			m_textBox_StepsPerRev.Text = stepsTable.iStepsPerRev.ToString();
			m_textBox_StepSize.Text = stepsTable.dStepSize.ToString();
			m_textBox_currentPosition.Text = stepsTable.dCurrentPosition.ToString();
			m_textBox_RampLUT.Text = stepsTable.iRampLUTIndex.ToString();
			m_textBox_StatusWord.Text = stepsTable.siStatusWord.ToString();
			m_textBox_AxisMaxMove.Text = stepsTable.iAxisMaxMove.ToString();


			// Units per revolution and filter spacing are shown only for the two filter axes.
			if ((stepsTable.AxisID == eAxisID.AXIS_F_FILTER_CONROUSEL)
				 || (stepsTable.AxisID == eAxisID.AXIS_T_FILTER_TURRET))
			{
				// These two values appear only when the chosen axis is the filter carousel or the
				// filter turret.
				m_textBox_UnitsPerRev.Text = stepsTable.dCalibratedUnitPerRev.ToString();
				m_textBox_FilterSpacing.Text = stepsTable.dFilterSpacing.ToString();
			}
			else
			{
				// These boxes are cleared for other axes so values from an earlier filter-axis
				// read do not linger.
				m_textBox_UnitsPerRev.Text = "";
				// Clearing the filter spacing box as well keeps both filter-only boxes empty for
				// non-filter axes.
				m_textBox_FilterSpacing.Text = "";
			}
		}

        private void button_StartAotuFocus_Click(object sender, EventArgs e)
        {
        }

        #endregion
        #region Properties
        #endregion
        #region Methods
        #endregion
    }
}

/*
 * Provides a service panel that drives the image-capture state machine by hand and runs repeated
 * timed captures with the excitation shutter. Load fetches the capture singleton, registers its
 * transition table and copies the static capture settings and data folder into the controls, so
 * every other handler relies on Load having run first. The state buttons call Transit or SetState
 * on that shared object and then append the resulting state to a history box. The Capture button
 * runs the full camera and shutter sequence in a loop and inserts one row per capture at the top
 * of four lists. Save later writes those rows, oldest first, to a tab-separated file from the save
 * dialog's FileOk event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.FunctionalControls;
using Microsoft.Win32;
using System.IO;

namespace Pelmemex.VelnoRia.Instruments
{
    /// <summary>
    /// Service panel that steps the image-capture state machine by hand and runs timed capture
    /// loops together with the excitation shutter.
    /// </summary>
    public class FormControlImageCapture : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Shared capture controller. It is assigned in Load and again at the start of each capture
        /// run, and all other handlers call it directly.
        /// </summary>
        private ControlImageCapture ObjControlImageCapture = null;
        /// <summary>
        /// Assigned only when a capture run starts, and used only inside that run.
        /// </summary>
        private ControlExcitationShutter ObjControlExcitationShutter = null;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// The designer checks this box; Load then sets it from the controller's actual simulation
        /// mode.
        /// </summary>
        private System.Windows.Forms.CheckBox m_CBox_Simulation;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox m_RTB_State;
        private System.Windows.Forms.Button m_Btn_GetState;
        private System.Windows.Forms.Button m_Btn_Init;
        private System.Windows.Forms.Button m_Btn_Idle;
        private System.Windows.Forms.Button m_Btn_ArmCCD;
        private System.Windows.Forms.Button m_Btn_CaptureOn;
        private System.Windows.Forms.Button m_Btn_CaptureOff;
        private System.Windows.Forms.Button m_Btn_DataTransfer;
        private System.Windows.Forms.Panel PanelPereGrineAPI;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RichTextBox m_RTB_CCDStatus;
        private System.Windows.Forms.Button m_Btn_GetCCDStatus;
        private System.Windows.Forms.Button m_Btn_ClearCCDStaus;
        private System.Windows.Forms.Button m_Btn_CaptureImage;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox m_CheckBox_ExternalShutterEnabled;
        private System.Windows.Forms.CheckBox m_CheckBox_ExternalTriggerEnabled;
        private System.Windows.Forms.TextBox m_TB_IntegrationTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_TB_TimeOut;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox m_TB_Width;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox m_TB_Height;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.TextBox m_TB_CCDTemperature;
        private System.Windows.Forms.Button m_Btn_GetTemperature;
        private System.Windows.Forms.Button m_Btn_ResetCCD;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button m_Btn_GetVersion;
        private System.Windows.Forms.TextBox m_TB_VersionInfo;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.GroupBox groupBox9;
        /// <summary>
        /// The four result lists (arm time, integration plus transfer, dose meter, exposure) gain
        /// one item each per finished capture, newest at index 0.
        /// </summary>
        private System.Windows.Forms.ListBox m_LB_ArmTimeList;
        private System.Windows.Forms.ListBox m_LB_InterationAndDataTx;
        private System.Windows.Forms.TextBox m_TB_CaptureTimes;
        private System.Windows.Forms.TextBox m_TB_CapturedCounter;
        private System.Windows.Forms.Button m_Btn_SaveImageCaptureTime;
        /// <summary>
        /// Its FileOk event is wired to SaveLogFile, so the log is written only when the user
        /// confirms a name.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog m_saveFileDialog;
        private System.Windows.Forms.Button m_Btn_ClearSM;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.TextBox m_TB_OutputFolder;
        private System.Windows.Forms.Button m_Btn_Browse;
        private System.Windows.Forms.FolderBrowserDialog m_folderBrowserDialog;
        private System.Windows.Forms.GroupBox groupBox11;
        private ListBox listBox_DoseMeterCount;
        private System.Windows.Forms.GroupBox groupBox12;
        private ListBox listBox_ExposureTime;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button button_GetCCDBufferSize;
        /// <summary>
        /// Released in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Only the controls are built here; the singletons stay unset until the Load event.
        /// </summary>
        public FormControlImageCapture()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Releases the component container on an explicit dispose before the base class releases
        /// the control itself.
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

        /// <summary>
        /// Creates each control, suspends layout on every container while positions and event
        /// handlers are set, and then resumes layout at the end. The button named m_Btn_Idle is
        /// labelled Config and is wired to m_Btn_Config.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_Btn_DataTransfer = new System.Windows.Forms.Button();
            this.m_Btn_CaptureOff = new System.Windows.Forms.Button();
            this.m_Btn_CaptureOn = new System.Windows.Forms.Button();
            this.m_CBox_Simulation = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_RTB_State = new System.Windows.Forms.RichTextBox();
            this.m_Btn_GetState = new System.Windows.Forms.Button();
            this.m_Btn_ClearSM = new System.Windows.Forms.Button();
            this.m_Btn_Init = new System.Windows.Forms.Button();
            this.m_Btn_Idle = new System.Windows.Forms.Button();
            this.m_Btn_ArmCCD = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.m_TB_Height = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_TB_Width = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.PanelPereGrineAPI = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_Btn_ClearCCDStaus = new System.Windows.Forms.Button();
            this.m_RTB_CCDStatus = new System.Windows.Forms.RichTextBox();
            this.m_Btn_GetCCDStatus = new System.Windows.Forms.Button();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.listBox_ExposureTime = new System.Windows.Forms.ListBox();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.listBox_DoseMeterCount = new System.Windows.Forms.ListBox();
            this.m_Btn_SaveImageCaptureTime = new System.Windows.Forms.Button();
            this.m_TB_CapturedCounter = new System.Windows.Forms.TextBox();
            this.m_TB_CaptureTimes = new System.Windows.Forms.TextBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.m_LB_InterationAndDataTx = new System.Windows.Forms.ListBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.m_LB_ArmTimeList = new System.Windows.Forms.ListBox();
            this.m_Btn_CaptureImage = new System.Windows.Forms.Button();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.m_TB_OutputFolder = new System.Windows.Forms.TextBox();
            this.m_Btn_Browse = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.m_Btn_GetVersion = new System.Windows.Forms.Button();
            this.m_TB_VersionInfo = new System.Windows.Forms.TextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.m_Btn_GetTemperature = new System.Windows.Forms.Button();
            this.m_TB_CCDTemperature = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_TB_TimeOut = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_TB_IntegrationTime = new System.Windows.Forms.TextBox();
            this.m_CheckBox_ExternalTriggerEnabled = new System.Windows.Forms.CheckBox();
            this.m_CheckBox_ExternalShutterEnabled = new System.Windows.Forms.CheckBox();
            this.m_Btn_ResetCCD = new System.Windows.Forms.Button();
            this.m_saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.m_folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.button_GetCCDBufferSize = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.PanelPereGrineAPI.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.m_Btn_DataTransfer);
            this.panel1.Controls.Add(this.m_Btn_CaptureOff);
            this.panel1.Controls.Add(this.m_Btn_CaptureOn);
            this.panel1.Controls.Add(this.m_CBox_Simulation);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.m_Btn_Init);
            this.panel1.Controls.Add(this.m_Btn_Idle);
            this.panel1.Controls.Add(this.m_Btn_ArmCCD);
            this.panel1.Location = new System.Drawing.Point(16, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(328, 248);
            this.panel1.TabIndex = 2;
            // 
            // m_Btn_DataTransfer
            // 
            this.m_Btn_DataTransfer.Location = new System.Drawing.Point(229, 206);
            this.m_Btn_DataTransfer.Name = "m_Btn_DataTransfer";
            this.m_Btn_DataTransfer.Size = new System.Drawing.Size(88, 24);
            this.m_Btn_DataTransfer.TabIndex = 8;
            this.m_Btn_DataTransfer.Text = "Data Transfer";
            this.m_Btn_DataTransfer.Click += new System.EventHandler(this.m_Btn_DataTransfer_Click);
            //
            // m_Btn_CaptureOff
            //
            this.m_Btn_CaptureOff.Location = new System.Drawing.Point(229, 174);
            this.m_Btn_CaptureOff.Name = "m_Btn_CaptureOff";
            this.m_Btn_CaptureOff.Size = new System.Drawing.Size(88, 23);
            this.m_Btn_CaptureOff.TabIndex = 7;
            this.m_Btn_CaptureOff.Text = "Capture Off";
            this.m_Btn_CaptureOff.Click += new System.EventHandler(this.m_Btn_CaptureOff_Click);
            //
            // m_Btn_CaptureOn
            //
            this.m_Btn_CaptureOn.Location = new System.Drawing.Point(229, 142);
            this.m_Btn_CaptureOn.Name = "m_Btn_CaptureOn";
            this.m_Btn_CaptureOn.Size = new System.Drawing.Size(88, 23);
            this.m_Btn_CaptureOn.TabIndex = 6;
            this.m_Btn_CaptureOn.Text = "Capture On";
            this.m_Btn_CaptureOn.Click += new System.EventHandler(this.m_Btn_CaptureOn_Click);
            //
            // m_CBox_Simulation
            //
            this.m_CBox_Simulation.Checked = true;
            this.m_CBox_Simulation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_CBox_Simulation.Location = new System.Drawing.Point(237, 14);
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
            this.groupBox1.Size = new System.Drawing.Size(207, 224);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Current State";
            //
            // m_RTB_State
            //
            this.m_RTB_State.Location = new System.Drawing.Point(8, 16);
            this.m_RTB_State.Name = "m_RTB_State";
            this.m_RTB_State.Size = new System.Drawing.Size(183, 160);
            this.m_RTB_State.TabIndex = 4;
            this.m_RTB_State.Text = "";
            //
            // m_Btn_GetState
            //
            this.m_Btn_GetState.Location = new System.Drawing.Point(104, 182);
            this.m_Btn_GetState.Name = "m_Btn_GetState";
            this.m_Btn_GetState.Size = new System.Drawing.Size(64, 24);
            this.m_Btn_GetState.TabIndex = 3;
            this.m_Btn_GetState.Text = "Get";
            this.m_Btn_GetState.Click += new System.EventHandler(this.m_Btn_GetState_Click);
            //
            // m_Btn_ClearSM
            //
            this.m_Btn_ClearSM.Location = new System.Drawing.Point(23, 182);
            this.m_Btn_ClearSM.Name = "m_Btn_ClearSM";
            this.m_Btn_ClearSM.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_ClearSM.TabIndex = 6;
            this.m_Btn_ClearSM.Text = "Clear";
            this.m_Btn_ClearSM.Click += new System.EventHandler(this.m_Btn_ClearSM_Click);
            //
            // m_Btn_Init
            //
            this.m_Btn_Init.Location = new System.Drawing.Point(229, 46);
            this.m_Btn_Init.Name = "m_Btn_Init";
            this.m_Btn_Init.Size = new System.Drawing.Size(88, 24);
            this.m_Btn_Init.TabIndex = 3;
            this.m_Btn_Init.Text = "Init";
            this.m_Btn_Init.Click += new System.EventHandler(this.m_Btn_Init_Click);
            // 
            // m_Btn_Idle
            // 
            this.m_Btn_Idle.Location = new System.Drawing.Point(229, 78);
            this.m_Btn_Idle.Name = "m_Btn_Idle";
            this.m_Btn_Idle.Size = new System.Drawing.Size(88, 23);
            this.m_Btn_Idle.TabIndex = 1;
            this.m_Btn_Idle.Text = "Config";
            this.m_Btn_Idle.Click += new System.EventHandler(this.m_Btn_Config);
            // 
            // m_Btn_ArmCCD
            // 
            this.m_Btn_ArmCCD.Location = new System.Drawing.Point(229, 110);
            this.m_Btn_ArmCCD.Name = "m_Btn_ArmCCD";
            this.m_Btn_ArmCCD.Size = new System.Drawing.Size(88, 23);
            this.m_Btn_ArmCCD.TabIndex = 0;
            this.m_Btn_ArmCCD.Text = "Arm CCD";
            this.m_Btn_ArmCCD.Click += new System.EventHandler(this.m_Btn_ArmCCD_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.button_GetCCDBufferSize);
            this.groupBox4.Controls.Add(this.m_TB_Height);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Controls.Add(this.m_TB_Width);
            this.groupBox4.Controls.Add(this.label3);
            this.groupBox4.Location = new System.Drawing.Point(24, 224);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(224, 48);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "CCD Buffer Size";
            // 
            // m_TB_Height
            // 
            this.m_TB_Height.Location = new System.Drawing.Point(125, 16);
            this.m_TB_Height.Name = "m_TB_Height";
            this.m_TB_Height.Size = new System.Drawing.Size(40, 20);
            this.m_TB_Height.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(84, 18);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(40, 16);
            this.label4.TabIndex = 8;
            this.label4.Text = "Height";
            // 
            // m_TB_Width
            // 
            this.m_TB_Width.Location = new System.Drawing.Point(41, 16);
            this.m_TB_Width.Name = "m_TB_Width";
            this.m_TB_Width.Size = new System.Drawing.Size(40, 20);
            this.m_TB_Width.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(5, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(40, 16);
            this.label3.TabIndex = 7;
            this.label3.Text = "Width";
            // 
            // PanelPereGrineAPI
            // 
            this.PanelPereGrineAPI.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PanelPereGrineAPI.Controls.Add(this.label5);
            this.PanelPereGrineAPI.Controls.Add(this.groupBox2);
            this.PanelPereGrineAPI.Controls.Add(this.groupBox7);
            this.PanelPereGrineAPI.Location = new System.Drawing.Point(350, 16);
            this.PanelPereGrineAPI.Name = "PanelPereGrineAPI";
            this.PanelPereGrineAPI.Size = new System.Drawing.Size(434, 536);
            this.PanelPereGrineAPI.TabIndex = 3;
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = System.Drawing.Color.Red;
            this.label5.Location = new System.Drawing.Point(5, 91);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(370, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Please initialize Excitation shutter and Lamp before the capture.";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_Btn_ClearCCDStaus);
            this.groupBox2.Controls.Add(this.m_RTB_CCDStatus);
            this.groupBox2.Controls.Add(this.m_Btn_GetCCDStatus);
            this.groupBox2.Location = new System.Drawing.Point(8, 8);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(336, 80);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "CCD Status";
            //
            // m_Btn_ClearCCDStaus
            //
            this.m_Btn_ClearCCDStaus.Location = new System.Drawing.Point(280, 48);
            this.m_Btn_ClearCCDStaus.Name = "m_Btn_ClearCCDStaus";
            this.m_Btn_ClearCCDStaus.Size = new System.Drawing.Size(48, 23);
            this.m_Btn_ClearCCDStaus.TabIndex = 5;
            this.m_Btn_ClearCCDStaus.Text = "Clear";
            this.m_Btn_ClearCCDStaus.Click += new System.EventHandler(this.m_Btn_ClearCCDStaus_Click);
            //
            // m_RTB_CCDStatus
            //
            this.m_RTB_CCDStatus.Location = new System.Drawing.Point(8, 16);
            this.m_RTB_CCDStatus.Name = "m_RTB_CCDStatus";
            this.m_RTB_CCDStatus.Size = new System.Drawing.Size(264, 56);
            this.m_RTB_CCDStatus.TabIndex = 4;
            this.m_RTB_CCDStatus.Text = "";
            //
            // m_Btn_GetCCDStatus
            //
            this.m_Btn_GetCCDStatus.Location = new System.Drawing.Point(280, 16);
            this.m_Btn_GetCCDStatus.Name = "m_Btn_GetCCDStatus";
            this.m_Btn_GetCCDStatus.Size = new System.Drawing.Size(48, 24);
            this.m_Btn_GetCCDStatus.TabIndex = 3;
            this.m_Btn_GetCCDStatus.Text = "Get";
            this.m_Btn_GetCCDStatus.Click += new System.EventHandler(this.m_Btn_GetCCDStatus_Click);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.groupBox12);
            this.groupBox7.Controls.Add(this.groupBox11);
            this.groupBox7.Controls.Add(this.m_Btn_SaveImageCaptureTime);
            this.groupBox7.Controls.Add(this.m_TB_CapturedCounter);
            this.groupBox7.Controls.Add(this.m_TB_CaptureTimes);
            this.groupBox7.Controls.Add(this.groupBox9);
            this.groupBox7.Controls.Add(this.groupBox8);
            this.groupBox7.Controls.Add(this.m_Btn_CaptureImage);
            this.groupBox7.Controls.Add(this.groupBox10);
            this.groupBox7.Location = new System.Drawing.Point(8, 104);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(344, 423);
            this.groupBox7.TabIndex = 8;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = " Image Capture ";
            //
            // groupBox12
            //
            this.groupBox12.Controls.Add(this.listBox_ExposureTime);
            this.groupBox12.Location = new System.Drawing.Point(264, 62);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(74, 273);
            this.groupBox12.TabIndex = 9;
            this.groupBox12.TabStop = false;
            this.groupBox12.Text = "Exposure Time(ms)";
            //
            // listBox_ExposureTime
            //
            this.listBox_ExposureTime.Location = new System.Drawing.Point(3, 32);
            this.listBox_ExposureTime.Name = "listBox_ExposureTime";
            this.listBox_ExposureTime.Size = new System.Drawing.Size(65, 238);
            this.listBox_ExposureTime.TabIndex = 1;
            // 
            // groupBox11
            //
            this.groupBox11.Controls.Add(this.listBox_DoseMeterCount);
            this.groupBox11.Location = new System.Drawing.Point(0, 62);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(91, 273);
            this.groupBox11.TabIndex = 8;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Dose Meter Count";
            //
            // listBox_DoseMeterCount
            //
            this.listBox_DoseMeterCount.Location = new System.Drawing.Point(5, 32);
            this.listBox_DoseMeterCount.Name = "listBox_DoseMeterCount";
            this.listBox_DoseMeterCount.Size = new System.Drawing.Size(77, 238);
            this.listBox_DoseMeterCount.TabIndex = 0;
            //
            // m_Btn_SaveImageCaptureTime
            //
            this.m_Btn_SaveImageCaptureTime.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_Btn_SaveImageCaptureTime.Location = new System.Drawing.Point(277, 16);
            this.m_Btn_SaveImageCaptureTime.Name = "m_Btn_SaveImageCaptureTime";
            this.m_Btn_SaveImageCaptureTime.Size = new System.Drawing.Size(48, 23);
            this.m_Btn_SaveImageCaptureTime.TabIndex = 11;
            this.m_Btn_SaveImageCaptureTime.Text = "Save";
            this.m_Btn_SaveImageCaptureTime.Click += new System.EventHandler(this.m_Btn_SaveImageCaptureTime_Click);
            // 
            // m_TB_CapturedCounter
            // 
            this.m_TB_CapturedCounter.Location = new System.Drawing.Point(124, 19);
            this.m_TB_CapturedCounter.Name = "m_TB_CapturedCounter";
            this.m_TB_CapturedCounter.ReadOnly = true;
            this.m_TB_CapturedCounter.Size = new System.Drawing.Size(48, 20);
            this.m_TB_CapturedCounter.TabIndex = 10;
            this.m_TB_CapturedCounter.Text = "0";
            this.m_TB_CapturedCounter.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // m_TB_CaptureTimes
            // 
            this.m_TB_CaptureTimes.Location = new System.Drawing.Point(68, 19);
            this.m_TB_CaptureTimes.Name = "m_TB_CaptureTimes";
            this.m_TB_CaptureTimes.Size = new System.Drawing.Size(48, 20);
            this.m_TB_CaptureTimes.TabIndex = 9;
            this.m_TB_CaptureTimes.Text = "1";
            this.m_TB_CaptureTimes.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.m_LB_InterationAndDataTx);
            this.groupBox9.Location = new System.Drawing.Point(174, 62);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(84, 273);
            this.groupBox9.TabIndex = 8;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Intgn+Data Tx";
            // 
            // m_LB_InterationAndDataTx
            // 
            this.m_LB_InterationAndDataTx.Location = new System.Drawing.Point(3, 32);
            this.m_LB_InterationAndDataTx.Name = "m_LB_InterationAndDataTx";
            this.m_LB_InterationAndDataTx.Size = new System.Drawing.Size(77, 238);
            this.m_LB_InterationAndDataTx.TabIndex = 1;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.m_LB_ArmTimeList);
            this.groupBox8.Location = new System.Drawing.Point(88, 62);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(84, 273);
            this.groupBox8.TabIndex = 7;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Arm(ms)";
            // 
            // m_LB_ArmTimeList
            // 
            this.m_LB_ArmTimeList.Location = new System.Drawing.Point(4, 32);
            this.m_LB_ArmTimeList.Name = "m_LB_ArmTimeList";
            this.m_LB_ArmTimeList.Size = new System.Drawing.Size(76, 238);
            this.m_LB_ArmTimeList.TabIndex = 0;
            // 
            // m_Btn_CaptureImage
            // 
            this.m_Btn_CaptureImage.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_Btn_CaptureImage.Location = new System.Drawing.Point(6, 16);
            this.m_Btn_CaptureImage.Name = "m_Btn_CaptureImage";
            this.m_Btn_CaptureImage.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_CaptureImage.TabIndex = 6;
            this.m_Btn_CaptureImage.Text = "Capture";
            this.m_Btn_CaptureImage.Click += new System.EventHandler(this.m_Btn_CaptureImage_Click);
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.m_TB_OutputFolder);
            this.groupBox10.Controls.Add(this.m_Btn_Browse);
            this.groupBox10.Location = new System.Drawing.Point(16, 345);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(312, 72);
            this.groupBox10.TabIndex = 9;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = " Output Folder for Image Files";
            // 
            // m_TB_OutputFolder
            // 
            this.m_TB_OutputFolder.Location = new System.Drawing.Point(8, 48);
            this.m_TB_OutputFolder.Name = "m_TB_OutputFolder";
            this.m_TB_OutputFolder.Size = new System.Drawing.Size(296, 20);
            this.m_TB_OutputFolder.TabIndex = 10;
            // 
            // m_Btn_Browse
            // 
            this.m_Btn_Browse.Location = new System.Drawing.Point(232, 16);
            this.m_Btn_Browse.Name = "m_Btn_Browse";
            this.m_Btn_Browse.Size = new System.Drawing.Size(72, 24);
            this.m_Btn_Browse.TabIndex = 9;
            this.m_Btn_Browse.Text = "Browse";
            this.m_Btn_Browse.Click += new System.EventHandler(this.m_Btn_Browse_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.groupBox6);
            this.groupBox3.Controls.Add(this.groupBox5);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.m_TB_TimeOut);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.m_TB_IntegrationTime);
            this.groupBox3.Controls.Add(this.m_CheckBox_ExternalTriggerEnabled);
            this.groupBox3.Controls.Add(this.m_CheckBox_ExternalShutterEnabled);
            this.groupBox3.Controls.Add(this.groupBox4);
            this.groupBox3.Controls.Add(this.m_Btn_ResetCCD);
            this.groupBox3.Location = new System.Drawing.Point(16, 272);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(272, 280);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = " CCD Control ";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.m_Btn_GetVersion);
            this.groupBox6.Controls.Add(this.m_TB_VersionInfo);
            this.groupBox6.Location = new System.Drawing.Point(24, 168);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(224, 48);
            this.groupBox6.TabIndex = 8;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = " Version info ";
            // 
            // m_Btn_GetVersion
            // 
            this.m_Btn_GetVersion.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_Btn_GetVersion.Location = new System.Drawing.Point(136, 16);
            this.m_Btn_GetVersion.Name = "m_Btn_GetVersion";
            this.m_Btn_GetVersion.Size = new System.Drawing.Size(64, 24);
            this.m_Btn_GetVersion.TabIndex = 9;
            this.m_Btn_GetVersion.Text = "Get";
            this.m_Btn_GetVersion.Click += new System.EventHandler(this.m_Btn_GetVersion_Click);
            // 
            // m_TB_VersionInfo
            // 
            this.m_TB_VersionInfo.Location = new System.Drawing.Point(16, 16);
            this.m_TB_VersionInfo.Name = "m_TB_VersionInfo";
            this.m_TB_VersionInfo.ReadOnly = true;
            this.m_TB_VersionInfo.Size = new System.Drawing.Size(104, 20);
            this.m_TB_VersionInfo.TabIndex = 8;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.m_Btn_GetTemperature);
            this.groupBox5.Controls.Add(this.m_TB_CCDTemperature);
            this.groupBox5.Location = new System.Drawing.Point(24, 112);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(224, 48);
            this.groupBox5.TabIndex = 7;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = " Temperature ";
            // 
            // m_Btn_GetTemperature
            // 
            this.m_Btn_GetTemperature.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_Btn_GetTemperature.Location = new System.Drawing.Point(136, 16);
            this.m_Btn_GetTemperature.Name = "m_Btn_GetTemperature";
            this.m_Btn_GetTemperature.Size = new System.Drawing.Size(64, 24);
            this.m_Btn_GetTemperature.TabIndex = 9;
            this.m_Btn_GetTemperature.Text = "Get";
            this.m_Btn_GetTemperature.Click += new System.EventHandler(this.m_Btn_GetTemperature_Click);
            // 
            // m_TB_CCDTemperature
            // 
            this.m_TB_CCDTemperature.Location = new System.Drawing.Point(16, 16);
            this.m_TB_CCDTemperature.Name = "m_TB_CCDTemperature";
            this.m_TB_CCDTemperature.ReadOnly = true;
            this.m_TB_CCDTemperature.Size = new System.Drawing.Size(56, 20);
            this.m_TB_CCDTemperature.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(96, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 23);
            this.label2.TabIndex = 5;
            this.label2.Text = "Time Out (sec)";
            // 
            // m_TB_TimeOut
            // 
            this.m_TB_TimeOut.Location = new System.Drawing.Point(24, 88);
            this.m_TB_TimeOut.Name = "m_TB_TimeOut";
            this.m_TB_TimeOut.Size = new System.Drawing.Size(56, 20);
            this.m_TB_TimeOut.TabIndex = 4;
            this.m_TB_TimeOut.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(96, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "Integration time (sec)";
            // 
            // m_TB_IntegrationTime
            // 
            this.m_TB_IntegrationTime.Location = new System.Drawing.Point(24, 64);
            this.m_TB_IntegrationTime.Name = "m_TB_IntegrationTime";
            this.m_TB_IntegrationTime.Size = new System.Drawing.Size(56, 20);
            this.m_TB_IntegrationTime.TabIndex = 2;
            this.m_TB_IntegrationTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // m_CheckBox_ExternalTriggerEnabled
            // 
            this.m_CheckBox_ExternalTriggerEnabled.Location = new System.Drawing.Point(24, 40);
            this.m_CheckBox_ExternalTriggerEnabled.Name = "m_CheckBox_ExternalTriggerEnabled";
            this.m_CheckBox_ExternalTriggerEnabled.Size = new System.Drawing.Size(152, 24);
            this.m_CheckBox_ExternalTriggerEnabled.TabIndex = 1;
            this.m_CheckBox_ExternalTriggerEnabled.Text = "External Trigger Enabled";
            this.m_CheckBox_ExternalTriggerEnabled.CheckedChanged += new System.EventHandler(this.m_CheckBox_ExternalTriggerEnabled_CheckedChanged);
            //
            // m_CheckBox_ExternalShutterEnabled
            //
            this.m_CheckBox_ExternalShutterEnabled.Location = new System.Drawing.Point(24, 16);
            this.m_CheckBox_ExternalShutterEnabled.Name = "m_CheckBox_ExternalShutterEnabled";
            this.m_CheckBox_ExternalShutterEnabled.Size = new System.Drawing.Size(152, 24);
            this.m_CheckBox_ExternalShutterEnabled.TabIndex = 0;
            this.m_CheckBox_ExternalShutterEnabled.Text = "External Shuter Enabled";
            this.m_CheckBox_ExternalShutterEnabled.CheckedChanged += new System.EventHandler(this.m_CheckBox_ExternalShutterEnabled_CheckedChanged);
            // 
            // m_Btn_ResetCCD
            // 
            this.m_Btn_ResetCCD.Location = new System.Drawing.Point(184, 16);
            this.m_Btn_ResetCCD.Name = "m_Btn_ResetCCD";
            this.m_Btn_ResetCCD.Size = new System.Drawing.Size(72, 23);
            this.m_Btn_ResetCCD.TabIndex = 7;
            this.m_Btn_ResetCCD.Text = "Reset CCD";
            this.m_Btn_ResetCCD.Click += new System.EventHandler(this.m_Btn_ResetCCD_Click);
            // 
            // m_saveFileDialog
            // 
            this.m_saveFileDialog.DefaultExt = "txt";
            this.m_saveFileDialog.Filter = "Log file|*.txt";
            this.m_saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.SaveLogFile);
            //
            // button_GetCCDBufferSize
            //
            this.button_GetCCDBufferSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button_GetCCDBufferSize.Location = new System.Drawing.Point(174, 14);
            this.button_GetCCDBufferSize.Name = "button_GetCCDBufferSize";
            this.button_GetCCDBufferSize.Size = new System.Drawing.Size(44, 24);
            this.button_GetCCDBufferSize.TabIndex = 10;
            this.button_GetCCDBufferSize.Text = "Get";
            this.button_GetCCDBufferSize.Click += new System.EventHandler(this.button_GetCCDBufferSize_Click);
            //
            // FormControlImageCapture
            //
            this.Controls.Add(this.PanelPereGrineAPI);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox3);
            this.Name = "FormControlImageCapture";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.LoadControlImageCapture);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.PanelPereGrineAPI.ResumeLayout(false);
            this.PanelPereGrineAPI.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox12.ResumeLayout(false);
            this.groupBox11.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
        }

        private void LoadControlImageCapture(object sender, EventArgs e)
        {
            // The same singleton instance is shared with the rest of the program, so mode and
            // state changes made here are seen elsewhere.
            ObjControlImageCapture = ControlImageCapture.GetSingleton();
            // The transition table is registered before any Transit call on this panel.
            ObjControlImageCapture.RegisterTransitionTable(Common.XML_FILE_PATH.ImageCaptureXmlFile);

            // Only Simulation_ON checks the box; any other mode value clears it.
            if (ObjControlImageCapture.SimulationMode == eSimulationMode.Simulation_ON)
            {
                m_CBox_Simulation.Checked = true;
            }
            else
            {
                m_CBox_Simulation.Checked = false;
            }

            // The checkboxes and text boxes are loaded from the static settings, so the panel
            // shows the current configuration.
            m_CheckBox_ExternalShutterEnabled.Checked = ControlImageCapture.ExternalShutterControl;
            m_CheckBox_ExternalTriggerEnabled.Checked = ControlImageCapture.ExternalTriggerControl;
            // Both values are shown in seconds, matching the labels next to the boxes.
            m_TB_IntegrationTime.Text = ControlImageCapture.IntegrationTime.ToString();
            m_TB_TimeOut.Text = ControlImageCapture.TimeOut.ToString();
            // NA is shown until the buffer size is read with its Get button.
            m_TB_Width.Text = "NA";
            m_TB_Height.Text = "NA";

            // Seeds the state history with the state found at load.
            m_RTB_State.Text = ObjControlImageCapture.CurrentState.ToString() + "\n";
            // The output folder box mirrors the static data path, which Browse also updates.
            m_TB_OutputFolder.Text = FunctionalImageCapture.DataFilePath;
        }

        private void m_Btn_Init_Click(object sender, System.EventArgs e)
        {
            // Each state button refreshes the state log afterward, so the result of the transition
            // is visible.
            ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_INITIALIZE);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_Config(object sender, System.EventArgs e)
        {
            ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_CONFIGURE);
            m_Btn_GetState_Click(sender, e);
        }

        /// <summary>
        /// Arms the CCD with an image type built from the boxes, without running the shutter.
        /// </summary>
        private void m_Btn_ArmCCD_Click(object sender, System.EventArgs e)
        {
            IMAGE_TYPE imageType = new IMAGE_TYPE();
            // The fixed name UNKNOWN is placed in the image type passed to SetState.
            imageType.ImageTypeName = "UNKNOWN";
            // The same integration time is used as the exposure for both the emission and
            // excitation filter entries.
            imageType.EmFilterInfo.ExposureTime = Double.Parse(m_TB_IntegrationTime.Text);
            imageType.ExFilterInfo.ExposureTime = Double.Parse(m_TB_IntegrationTime.Text);
            // Both boxes must hold numbers, because Double.Parse throws otherwise. Unlike the
            // capture loop, these values go straight to SetState and the static IntegrationTime
            // and TimeOut are left unchanged.
            double timeOut = Double.Parse(m_TB_TimeOut.Text);

            // Arming takes the image type and timeout directly, unlike the other buttons, which
            // use plain Transit.
            ObjControlImageCapture.SetState(STATE_NAME.G_IMAGECAPTURE_STATE_ARM, imageType, timeOut);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_CaptureOn_Click(object sender, System.EventArgs e)
        {
            ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_TURNON_CAPTURING);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_CaptureOff_Click(object sender, System.EventArgs e)
        {
            ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_TURNOFF_CAPTURING);
            m_Btn_GetState_Click(sender, e);
        }

        private void m_Btn_DataTransfer_Click(object sender, System.EventArgs e)
        {
            ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_DATA_TRANSFER);
            m_Btn_GetState_Click(sender, e);
        }

        /// <summary>
        /// Also called by each state button after its transition, so every step adds one line to
        /// the history.
        /// </summary>
        private void m_Btn_GetState_Click(object sender, System.EventArgs e)
        {
            // The state text is appended, not replaced, so the box keeps a history of states. The
            // caret is moved to the end to keep the newest entry in view.
            m_RTB_State.Text = m_RTB_State.Text + ObjControlImageCapture.CurrentState.ToString() + "\n";
            // Focus moves to the state box, then the caret is placed after the last character.
            m_RTB_State.Focus();
            m_RTB_State.SelectionStart = m_RTB_State.Text.Length;
            m_RTB_State.ScrollToCaret();
        }

        /// <summary>
        /// Setting Checked at load also raises this event, which writes the same mode back.
        /// </summary>
        private void m_CBox_Simulation_CheckedChanged(object sender, System.EventArgs e)
        {
            // The two checks are exclusive, so exactly one mode is written for each change.
            if (m_CBox_Simulation.Checked)
            {
                ObjControlImageCapture.SimulationMode = Common.eSimulationMode.Simulation_ON;
            }

            if (!m_CBox_Simulation.Checked)
            {
                ObjControlImageCapture.SimulationMode = Common.eSimulationMode.Simulation_OFF;
            }
        }

        private void m_Btn_GetCCDStatus_Click(object sender, System.EventArgs e)
        {
            // AppendText keeps earlier status lines, so repeated Get presses build a log until
            // Clear is pressed.
            m_RTB_CCDStatus.AppendText(ObjControlImageCapture.GetStatus() + "\n");
        }

        /// <summary>
        /// The CCD status box, the arm and transfer lists and the counter are reset. The dose-meter
        /// and exposure lists keep their rows.
        /// </summary>
        private void m_Btn_ClearCCDStaus_Click(object sender, System.EventArgs e)
        {
            m_RTB_CCDStatus.Clear();
            m_LB_ArmTimeList.Items.Clear();
            m_LB_InterationAndDataTx.Items.Clear();
            m_TB_CapturedCounter.Text = "0";
        }

        private void m_Btn_ClearSM_Click(object sender, System.EventArgs e)
        {
            m_RTB_State.Clear();
        }

        /// <summary>
        /// Runs a timed capture loop. Each pass steps the camera through initialize, configure,
        /// arm, capture on, capture off and data transfer, with the shutter opened and triggered
        /// before arming and closed before the transfer.
        /// </summary>
        private void m_Btn_CaptureImage_Click(object sender, System.EventArgs e)
        {
            // The box must hold an integer. A value of zero or less skips the loop, but the
            // shutter check below still runs.
            int captureTimes = Int32.Parse(m_TB_CaptureTimes.Text);

            // The singletons are fetched again here rather than relying only on the ones set at
            // load.
            ObjControlImageCapture = ControlImageCapture.GetSingleton();
            ObjControlExcitationShutter = ControlExcitationShutter.GetSingleton();

            // A closed excitation shutter is initialized first. If that fails, the run ends before
            // any camera step.
            if (ObjControlExcitationShutter.GetState() == (int)STATE_NAME.SHUTTER_EXCITATION_STATE_CLOSED)
            {
                // A return value of 1 means success for every shutter and camera call in this
                // method. Any other value ends the run at once, leaving the devices in the state
                // they reached and keeping the rows already added.
                if (1 != ObjControlExcitationShutter.Transit(STATE_NAME.G_GLOBAL_STATE_INITIALIZE))
                {
                    return;
                }
            }

            // These statics are set once before the loop, so every capture in the run uses the
            // same integration time and timeout.
            ControlImageCapture.IntegrationTime = Double.Parse(m_TB_IntegrationTime.Text);
            ControlImageCapture.TimeOut = Double.Parse(m_TB_TimeOut.Text);

            //
            // Perform X number of image captures
            //
            for (int i = 0; i < captureTimes; i++)
            {
                // Start of the arm phase. The time from here to 'capture' covers initialize,
                // configure, shutter open, trigger and arm.
                DateTime start = System.DateTime.Now;
                
                // Each pass starts again from initialize, so every capture goes through the whole
                // state sequence rather than just re-arming.
                if (1 != ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_INITIALIZE))
                {
                    return;
                }
                if (1 != ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_CONFIGURE))
                {
                    return;
                }

                // The shutter is opened for the integration time and triggered before the CCD is
                // armed. This keeps excitation in place when capturing starts.
                if (1 != ObjControlExcitationShutter.SetState(Common.STATE_NAME.SHUTTER_EXCITATION_EVENT_OPEN, ControlImageCapture.IntegrationTime, 0))
                {
                    return;
                }

                if (1 != ObjControlExcitationShutter.SetState(Common.STATE_NAME.SHUTTER_EXCITATION_EVENT_TRIGGER))
                {
                    return;
                }

                // This arm call passes no image type or timeout, so it depends on the statics set
                // before the loop.
                if (1 != ObjControlImageCapture.SetState(Common.STATE_NAME.G_IMAGECAPTURE_STATE_ARM))
                {
                    return;
                }

                // Split point between the two timings. The time from here to 'end' covers capture
                // on, capture off, shutter close and data transfer.
                DateTime capture = System.DateTime.Now;
                // Turning capture on and then off brackets the integration, and both steps are
                // timed inside t2.
                if (1 != ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_TURNON_CAPTURING))
                {
                    return;
                }

                if (1 != ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_TURNOFF_CAPTURING))
                {
                    return;
                }

                // The shutter is closed after capture is turned off and before the data transfer,
                // so the transfer time in t2 includes the close.
                if (1 != ObjControlExcitationShutter.SetState(STATE_NAME.SHUTTER_EXCITATION_EVENT_CLOSE))
                {
                    return;
                }

                // The transfer is the last step in the pass, and only a successful transfer leads
                // to rows being added.
                if (1 != ObjControlImageCapture.Transit(Common.STATE_NAME.G_IMAGECAPTURE_STATE_DATA_TRANSFER))
                {
                    return;
                }

                
                // Taken after the transfer succeeds, so a failed pass adds no timing rows.
                DateTime end = System.DateTime.Now;
                // t1 feeds the Arm(ms) list and t2 the Intgn+Data Tx list. For example, a start at
                // 0 ms, capture at 120 ms and end at 1620 ms gives 120 and 1500.
                TimeSpan t1 = capture - start;
                TimeSpan t2 = end - capture;

                // The dose-meter count is read after the data transfer, so each row pairs it with
                // the capture just finished.
                Functional_Shutter_Excitation shutter = Functional_Shutter_Excitation.GetSingleton();
                // Every list uses Insert(0, ...), so one index holds the values of a single
                // capture in all four lists.
                listBox_DoseMeterCount.Items.Insert(0, shutter.CurrentDoseMeterCount);
                // The handler runs on the UI thread, so Refresh repaints each list while the loop
                // is still running.
                listBox_DoseMeterCount.Refresh();

                // TotalMilliseconds is a double, so fractional milliseconds are kept in the list
                // and in the saved file.
                m_LB_ArmTimeList.Items.Insert(0, t1.TotalMilliseconds);
                m_LB_ArmTimeList.Refresh();

                m_LB_InterationAndDataTx.Items.Insert(0, t2.TotalMilliseconds);
                m_LB_InterationAndDataTx.Refresh();

                // Seconds to milliseconds, read from the box text. For example, 0.5 gives 500.
                double expTime = (Double.Parse(m_TB_IntegrationTime.Text) * 1000); // (1000 is to change it from sec to ms)
                // Parsed from the same box text as IntegrationTime before the loop, so each row
                // shows that value times 1000.
                listBox_ExposureTime.Items.Insert(0, expTime);
                listBox_ExposureTime.Refresh();

                // i is zero-based, so i + 1 is the number of captures finished.
                m_TB_CapturedCounter.Text = (i + 1).ToString();
                // Ends a run showing the number of passes that finished. An early return leaves
                // the count of the last finished pass.
                m_TB_CapturedCounter.Refresh();
            }
        }

        /// <summary>
        /// Writes the box state into the static setting read by the capture controller. When Load
        /// changes the box, this handler writes the same value back.
        /// </summary>
        private void m_CheckBox_ExternalShutterEnabled_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_CheckBox_ExternalShutterEnabled.Checked)
            {
                ControlImageCapture.ExternalShutterControl = true;
                return;
            }

            ControlImageCapture.ExternalShutterControl = false;
        }

        /// <summary>
        /// Same pattern as the shutter box, applied to the external trigger setting.
        /// </summary>
        private void m_CheckBox_ExternalTriggerEnabled_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_CheckBox_ExternalTriggerEnabled.Checked)
            {
                ControlImageCapture.ExternalTriggerControl = true;
                return;
            }

            ControlImageCapture.ExternalTriggerControl = false;
        }

        private void m_Btn_GetTemperature_Click(object sender, System.EventArgs e)
        {
            Double temperature;

            // The box is updated only when the read succeeds. Otherwise it keeps the last value.
            if (ObjControlImageCapture.GetDeviceTemperature(out temperature))
            {
                m_TB_CCDTemperature.Text = temperature.ToString();
            }
        }

        private void m_Btn_ResetCCD_Click(object sender, System.EventArgs e)
        {
            // ResetDevice returns success as a bool, and the result picks one of the two messages.
            if (ObjControlImageCapture.ResetDevice())
            {
                // After a reset the camera has to be initialized again before it is used.
                m_RTB_CCDStatus.Text += "Reset CCD successfully. << Need to perform Initialize >>\n";
            }
            else
            {
                m_RTB_CCDStatus.Text += "Reset CCD failed.\n";
            }

            // The status is always appended, whether the reset worked or not.
            m_RTB_CCDStatus.Text += "Status = " + ObjControlImageCapture.GetStatus() + "\n";
        }

        /// <summary>
        /// Shows the returned text unchanged, replacing any earlier value.
        /// </summary>
        private void m_Btn_GetVersion_Click(object sender, System.EventArgs e)
        {
            String versionInfo = ObjControlImageCapture.GetVersionInfo();

            m_TB_VersionInfo.Text = versionInfo;
        }

        /// <summary>
        /// Prepares the default log file name and opens the save dialog. The file itself is written
        /// by SaveLogFile.
        /// </summary>
        private void m_Btn_SaveImageCaptureTime_Click(object sender, System.EventArgs e)
        {
            // Reads the Capture Times box, not the finished counter. A negative number passes the
            // zero check, and SaveLogFile then writes only the header.
            int captureTimes = Int32.Parse(m_TB_CaptureTimes.Text);

            // Zero capture times means there are no rows to save, so the dialog is not opened.
            if (captureTimes == 0)
            {
                System.Windows.Forms.MessageBox.Show("No Image Capture Data is available.");
                return;
            }

            // The default name is built from these parts with a YYMMDD stamp. The user can still
            // change it in the dialog.
            m_saveFileDialog.FileName = Common.Utilities.ComposeFileName("CaptureTime",
                "DoseMeter", "txt", Common.Utilities.eTimeStamp.YYMMDD);
            // The dialog result is ignored here, because writing happens only through FileOk.
            m_saveFileDialog.ShowDialog();
        }

        /// <summary>
        /// Runs from the save dialog's FileOk, after the user has confirmed a name. FileMode.Create
        /// overwrites an existing file.
        /// </summary>
        private void SaveLogFile(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The file is created before the row count is worked out, so even zero rows leave a
            // file holding the header line.
            FileStream fileStream = new FileStream(m_saveFileDialog.FileName, System.IO.FileMode.Create);
            System.IO.StreamWriter streamWriter = new StreamWriter(fileStream);
            // The row count comes from the Capture Times box as it reads now, limited to the
            // number of items in the shortest list.
            int captureTimes = Int32.Parse(m_TB_CaptureTimes.Text);
            // Example: with the box at 5 and four lists of 3 items each, 3 rows are written. With
            // the box at 2 and lists of 3, only indices 1 and 0 are written, which are the two
            // newest captures, older first.
            captureTimes = Math.Min(captureTimes, Math.Min(Math.Min(listBox_DoseMeterCount.Items.Count, m_LB_ArmTimeList.Items.Count),
                Math.Min(m_LB_InterationAndDataTx.Items.Count, listBox_ExposureTime.Items.Count)));

            // Tab-separated header. Its column order must match the order of the values written
            // for each row below.
            String s = "Dose_Meter" + "\t" + "Arm_Time(ms)" + "\t" + "Arm+Save_Time(ms)" + "\t" + "ExposureTime(ms)";

            streamWriter.WriteLine(s);

            // The lists are filled with Insert(0, ...), so index 0 holds the newest capture.
            // Walking down from captureTimes-1 writes the oldest capture first. For example, with
            // 3 captures the lists hold [c3, c2, c1], and i = 2, 1, 0 writes c1, c2, c3. Each list
            // must hold at least captureTimes items, or indexing throws.
            for (int i = (captureTimes-1); i >= 0; i--)
            {
                // Each value is written with its ToString form, so the text follows the current
                // culture's number format.
                s = listBox_DoseMeterCount.Items[i].ToString() + "\t";
                s += m_LB_ArmTimeList.Items[i].ToString() + "\t";
                s += m_LB_InterationAndDataTx.Items[i].ToString() + "\t";
                s += listBox_ExposureTime.Items[i].ToString();
                
                streamWriter.WriteLine(s);
            }

            // Closing the writer flushes its buffer and also closes the underlying stream, so the
            // later FileStream.Close has nothing left to release.
            streamWriter.Close();
            fileStream.Close();
        }

        /// <summary>
        /// Lets the user pick the image output folder, stores it in the static data path, and shows
        /// it in the box.
        /// </summary>
        private void m_Btn_Browse_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current data folder. If it is cancelled, SelectedPath keeps
            // that value and the folder is unchanged.
            m_folderBrowserDialog.SelectedPath = FunctionalImageCapture.DataFilePath;

            m_folderBrowserDialog.ShowDialog();
            // The stored path changes immediately, so later image files use the new folder.
            FunctionalImageCapture.DataFilePath = m_folderBrowserDialog.SelectedPath;

            // Checking if the last character is '\'
            String lastChar = FunctionalImageCapture.DataFilePath.Substring( FunctionalImageCapture.DataFilePath.Length - 1);
            // A trailing backslash is added when it is missing. For example, D:\Images becomes
            // D:\Images\, while D:\ is kept as it is.
            if (lastChar.CompareTo("\\") != 0)
            {
                FunctionalImageCapture.DataFilePath += "\\";
            }

            m_TB_OutputFolder.Text = FunctionalImageCapture.DataFilePath;
        }

        /// <summary>
        /// Reads the CCD full size through an out parameter and shows it in place of the NA
        /// placeholders set at load.
        /// </summary>
        private void button_GetCCDBufferSize_Click(object sender, EventArgs e)
        {
            Size size;

            // The returned size is shown directly in the width and height boxes.
            ObjControlImageCapture.GetCCDFullSize(out size);

            // The boxes show whatever size the out parameter holds after the call.
            m_TB_Width.Text = size.Width.ToString();
            m_TB_Height.Text = size.Height.ToString();

        }
	}
}

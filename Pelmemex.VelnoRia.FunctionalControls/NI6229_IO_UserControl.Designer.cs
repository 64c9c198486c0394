namespace Pelmemex.VelnoRia.FunctionalControls
{
    partial class NI6229_IO_UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public NI6229_IO_UserControl()
        {
            InitializeComponent();
        }

        public NI6229_IO_UserControl(System.ComponentModel.IContainer container) : this()
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                Pelmemex.VelnoRia.FunctionalControls.Functional_IO_CONTROL.CloseINCardsControl();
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
            this.components = new System.ComponentModel.Container();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_Led_Status_Red = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_Status_Red = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_Led_CAM_TRIGGER = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_CAM_TRIGGER_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.m_Led_EM_SHUTTER = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_EM_SHUTTER_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.m_Led_VAC_PMP_CTRL = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_VAC_PMP_CTRL_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.m_Led_VAC_VALVE_CTRL = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_VAC_VALVE_CTRL_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.m_Led_TC_PWR_CTRL = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_TC_PWR_CTRL_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.m_Led_LAMP_PWR_CTRL = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_LAMP_PWR_CTRL_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.m_Led_PS_24V_CTRL = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_PS_24V_CTRL_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.groupBox22 = new System.Windows.Forms.GroupBox();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.m_Led_OPTOS_PWR = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_OPTOS_PWR_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.groupBox27 = new System.Windows.Forms.GroupBox();
            this.button_DoseMeter = new System.Windows.Forms.Button();
            this.groupBox26 = new System.Windows.Forms.GroupBox();
            this.m_Led_FREQ_RANGE_1 = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_FREQ_RANGE_1 = new System.Windows.Forms.CheckBox();
            this.groupBox25 = new System.Windows.Forms.GroupBox();
            this.m_Led_AUX_ILLUM_CTRL = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_AUX_ILLUM_CTRL = new System.Windows.Forms.CheckBox();
            this.groupBox24 = new System.Windows.Forms.GroupBox();
            this.m_Led_SIO_0 = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_SIO_0 = new System.Windows.Forms.CheckBox();
            this.groupBox23 = new System.Windows.Forms.GroupBox();
            this.m_Led_FREQ_RANGE_0 = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_FREQ_RANGE_0 = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox16 = new System.Windows.Forms.GroupBox();
            this.m_Led_LED_CONTROL = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_LED_CONTROL_Switch = new System.Windows.Forms.CheckBox();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.groupBox21 = new System.Windows.Forms.GroupBox();
            this.m_Led_ATM_SW = new Pelmemex.VelnoRia.UI.LED();
            this.groupBox20 = new System.Windows.Forms.GroupBox();
            this.m_Led_VACUUM_SW = new Pelmemex.VelnoRia.UI.LED();
            this.groupBox19 = new System.Windows.Forms.GroupBox();
            this.m_Led_ACCESS_DOOR = new Pelmemex.VelnoRia.UI.LED();
            this.groupBox18 = new System.Windows.Forms.GroupBox();
            this.m_Led_GRIPPER_DOOR = new Pelmemex.VelnoRia.UI.LED();
            this.groupBox17 = new System.Windows.Forms.GroupBox();
            this.m_Led_PLATE_SENSOR = new Pelmemex.VelnoRia.UI.LED();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.m_Led_SIO_1 = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_SIO_1 = new System.Windows.Forms.CheckBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.m_Led_Status_Green = new Pelmemex.VelnoRia.UI.LED();
            this.m_CheckBox_Status_Green = new System.Windows.Forms.CheckBox();
            this.m_Btn_ReadInputs = new System.Windows.Forms.Button();
            this.m_checkBox_AutoReadInputs = new System.Windows.Forms.CheckBox();
            this.m_timer_ReadInputs = new System.Windows.Forms.Timer(this.components);
            this.groupBox28 = new System.Windows.Forms.GroupBox();
            this.groupBox37 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI15 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.groupBox38 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI14 = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox39 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI13 = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.groupBox40 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI12 = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.groupBox41 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI11 = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.groupBox42 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI10 = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.groupBox43 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI9 = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.groupBox44 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI8 = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.groupBox32 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI7 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox33 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI6 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox35 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI5 = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox36 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI4 = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox30 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI3 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox31 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI2 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox29 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox34 = new System.Windows.Forms.GroupBox();
            this.m_tb_AI0 = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.groupBox27.SuspendLayout();
            this.groupBox26.SuspendLayout();
            this.groupBox25.SuspendLayout();
            this.groupBox24.SuspendLayout();
            this.groupBox23.SuspendLayout();
            this.groupBox16.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.groupBox21.SuspendLayout();
            this.groupBox20.SuspendLayout();
            this.groupBox19.SuspendLayout();
            this.groupBox18.SuspendLayout();
            this.groupBox17.SuspendLayout();
            this.groupBox15.SuspendLayout();
            this.groupBox14.SuspendLayout();
            this.groupBox28.SuspendLayout();
            this.groupBox37.SuspendLayout();
            this.groupBox38.SuspendLayout();
            this.groupBox39.SuspendLayout();
            this.groupBox40.SuspendLayout();
            this.groupBox41.SuspendLayout();
            this.groupBox42.SuspendLayout();
            this.groupBox43.SuspendLayout();
            this.groupBox44.SuspendLayout();
            this.groupBox32.SuspendLayout();
            this.groupBox33.SuspendLayout();
            this.groupBox35.SuspendLayout();
            this.groupBox36.SuspendLayout();
            this.groupBox30.SuspendLayout();
            this.groupBox31.SuspendLayout();
            this.groupBox29.SuspendLayout();
            this.groupBox34.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_Led_Status_Red);
            this.groupBox1.Controls.Add(this.m_CheckBox_Status_Red);
            this.groupBox1.Location = new System.Drawing.Point(8, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(122, 56);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "STATUS_RED";
            // 
            // m_Led_Status_Red
            // 
            this.m_Led_Status_Red.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_Status_Red.LEDStatus = false;
            this.m_Led_Status_Red.Location = new System.Drawing.Point(16, 32);
            this.m_Led_Status_Red.Name = "m_Led_Status_Red";
            this.m_Led_Status_Red.Size = new System.Drawing.Size(16, 16);
            this.m_Led_Status_Red.TabIndex = 3;
            // 
            // m_CheckBox_Status_Red
            // 
            this.m_CheckBox_Status_Red.Location = new System.Drawing.Point(56, 32);
            this.m_CheckBox_Status_Red.Name = "m_CheckBox_Status_Red";
            this.m_CheckBox_Status_Red.Size = new System.Drawing.Size(16, 16);
            this.m_CheckBox_Status_Red.TabIndex = 3;
            this.m_CheckBox_Status_Red.CheckedChanged += new System.EventHandler(this.m_CheckBox_Status_Red_Switch_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_Led_CAM_TRIGGER);
            this.groupBox2.Controls.Add(this.m_CheckBox_CAM_TRIGGER_Switch);
            this.groupBox2.Location = new System.Drawing.Point(8, 16);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(130, 56);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "CAM_TRIGGER(for External)";
            // 
            // m_Led_CAM_TRIGGER
            // 
            this.m_Led_CAM_TRIGGER.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_CAM_TRIGGER.LEDStatus = false;
            this.m_Led_CAM_TRIGGER.Location = new System.Drawing.Point(16, 26);
            this.m_Led_CAM_TRIGGER.Name = "m_Led_CAM_TRIGGER";
            this.m_Led_CAM_TRIGGER.Size = new System.Drawing.Size(16, 16);
            this.m_Led_CAM_TRIGGER.TabIndex = 3;
            // 
            // m_CheckBox_CAM_TRIGGER_Switch
            // 
            this.m_CheckBox_CAM_TRIGGER_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_CAM_TRIGGER_Switch.Name = "m_CheckBox_CAM_TRIGGER_Switch";
            this.m_CheckBox_CAM_TRIGGER_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_CAM_TRIGGER_Switch.TabIndex = 3;
            this.m_CheckBox_CAM_TRIGGER_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_CAM_TRIGGER_Switch_CheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.m_Led_EM_SHUTTER);
            this.groupBox4.Controls.Add(this.m_CheckBox_EM_SHUTTER_Switch);
            this.groupBox4.Location = new System.Drawing.Point(12, 151);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(104, 56);
            this.groupBox4.TabIndex = 5;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "EM_SHUTTER (for External)";
            // 
            // m_Led_EM_SHUTTER
            // 
            this.m_Led_EM_SHUTTER.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_EM_SHUTTER.LEDStatus = false;
            this.m_Led_EM_SHUTTER.Location = new System.Drawing.Point(16, 29);
            this.m_Led_EM_SHUTTER.Name = "m_Led_EM_SHUTTER";
            this.m_Led_EM_SHUTTER.Size = new System.Drawing.Size(16, 16);
            this.m_Led_EM_SHUTTER.TabIndex = 3;
            // 
            // m_CheckBox_EM_SHUTTER_Switch
            // 
            this.m_CheckBox_EM_SHUTTER_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_EM_SHUTTER_Switch.Name = "m_CheckBox_EM_SHUTTER_Switch";
            this.m_CheckBox_EM_SHUTTER_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_EM_SHUTTER_Switch.TabIndex = 3;
            this.m_CheckBox_EM_SHUTTER_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_EM_SHUTTER_Switch_CheckedChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.m_Led_VAC_PMP_CTRL);
            this.groupBox5.Controls.Add(this.m_CheckBox_VAC_PMP_CTRL_Switch);
            this.groupBox5.Location = new System.Drawing.Point(8, 213);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(112, 56);
            this.groupBox5.TabIndex = 6;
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
            this.m_CheckBox_VAC_PMP_CTRL_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_VAC_PMP_CTRL_Switch.Name = "m_CheckBox_VAC_PMP_CTRL_Switch";
            this.m_CheckBox_VAC_PMP_CTRL_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_VAC_PMP_CTRL_Switch.TabIndex = 3;
            this.m_CheckBox_VAC_PMP_CTRL_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_VAC_PMP_CTRL_Switch_CheckedChanged);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.m_Led_VAC_VALVE_CTRL);
            this.groupBox6.Controls.Add(this.m_CheckBox_VAC_VALVE_CTRL_Switch);
            this.groupBox6.Location = new System.Drawing.Point(10, 275);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(128, 56);
            this.groupBox6.TabIndex = 7;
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
            this.m_CheckBox_VAC_VALVE_CTRL_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_VAC_VALVE_CTRL_Switch.Name = "m_CheckBox_VAC_VALVE_CTRL_Switch";
            this.m_CheckBox_VAC_VALVE_CTRL_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_VAC_VALVE_CTRL_Switch.TabIndex = 3;
            this.m_CheckBox_VAC_VALVE_CTRL_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_VAC_VALVE_CTRL_Switch_CheckedChanged);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.m_Led_TC_PWR_CTRL);
            this.groupBox7.Controls.Add(this.m_CheckBox_TC_PWR_CTRL_Switch);
            this.groupBox7.Location = new System.Drawing.Point(8, 337);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(112, 56);
            this.groupBox7.TabIndex = 8;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "TC_PWR_CTRL";
            // 
            // m_Led_TC_PWR_CTRL
            // 
            this.m_Led_TC_PWR_CTRL.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_TC_PWR_CTRL.LEDStatus = false;
            this.m_Led_TC_PWR_CTRL.Location = new System.Drawing.Point(16, 24);
            this.m_Led_TC_PWR_CTRL.Name = "m_Led_TC_PWR_CTRL";
            this.m_Led_TC_PWR_CTRL.Size = new System.Drawing.Size(16, 16);
            this.m_Led_TC_PWR_CTRL.TabIndex = 3;
            // 
            // m_CheckBox_TC_PWR_CTRL_Switch
            // 
            this.m_CheckBox_TC_PWR_CTRL_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_TC_PWR_CTRL_Switch.Name = "m_CheckBox_TC_PWR_CTRL_Switch";
            this.m_CheckBox_TC_PWR_CTRL_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_TC_PWR_CTRL_Switch.TabIndex = 3;
            this.m_CheckBox_TC_PWR_CTRL_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_TC_PWR_CTRL_Switch_CheckedChanged);
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.m_Led_LAMP_PWR_CTRL);
            this.groupBox8.Controls.Add(this.m_CheckBox_LAMP_PWR_CTRL_Switch);
            this.groupBox8.Location = new System.Drawing.Point(6, 401);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(120, 56);
            this.groupBox8.TabIndex = 9;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "LAMP_PWR_CTRL";
            // 
            // m_Led_LAMP_PWR_CTRL
            // 
            this.m_Led_LAMP_PWR_CTRL.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_LAMP_PWR_CTRL.LEDStatus = false;
            this.m_Led_LAMP_PWR_CTRL.Location = new System.Drawing.Point(16, 24);
            this.m_Led_LAMP_PWR_CTRL.Name = "m_Led_LAMP_PWR_CTRL";
            this.m_Led_LAMP_PWR_CTRL.Size = new System.Drawing.Size(16, 16);
            this.m_Led_LAMP_PWR_CTRL.TabIndex = 3;
            this.m_Led_LAMP_PWR_CTRL.Load += new System.EventHandler(this.m_Led_LAMP_PWR_CTRL_Load);
            // 
            // m_CheckBox_LAMP_PWR_CTRL_Switch
            // 
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.Name = "m_CheckBox_LAMP_PWR_CTRL_Switch";
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.TabIndex = 3;
            this.m_CheckBox_LAMP_PWR_CTRL_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_LAMP_PWR_CTRL_Switch_CheckedChanged);
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.m_Led_PS_24V_CTRL);
            this.groupBox9.Controls.Add(this.m_CheckBox_PS_24V_CTRL_Switch);
            this.groupBox9.Location = new System.Drawing.Point(6, 465);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(120, 56);
            this.groupBox9.TabIndex = 10;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "PS_24V_CTRL";
            // 
            // m_Led_PS_24V_CTRL
            // 
            this.m_Led_PS_24V_CTRL.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_PS_24V_CTRL.LEDStatus = false;
            this.m_Led_PS_24V_CTRL.Location = new System.Drawing.Point(16, 24);
            this.m_Led_PS_24V_CTRL.Name = "m_Led_PS_24V_CTRL";
            this.m_Led_PS_24V_CTRL.Size = new System.Drawing.Size(16, 16);
            this.m_Led_PS_24V_CTRL.TabIndex = 3;
            // 
            // m_CheckBox_PS_24V_CTRL_Switch
            // 
            this.m_CheckBox_PS_24V_CTRL_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_PS_24V_CTRL_Switch.Name = "m_CheckBox_PS_24V_CTRL_Switch";
            this.m_CheckBox_PS_24V_CTRL_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_PS_24V_CTRL_Switch.TabIndex = 3;
            this.m_CheckBox_PS_24V_CTRL_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_PS_24V_CTRL_Switch_CheckedChanged);
            // 
            // groupBox10
            // 
            this.groupBox10.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.groupBox10.Controls.Add(this.groupBox22);
            this.groupBox10.Controls.Add(this.groupBox2);
            this.groupBox10.Controls.Add(this.groupBox6);
            this.groupBox10.Controls.Add(this.groupBox7);
            this.groupBox10.Controls.Add(this.groupBox4);
            this.groupBox10.Controls.Add(this.groupBox9);
            this.groupBox10.Controls.Add(this.groupBox5);
            this.groupBox10.Controls.Add(this.groupBox8);
            this.groupBox10.Location = new System.Drawing.Point(152, 8);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(144, 528);
            this.groupBox10.TabIndex = 11;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "PFI:0..7/P1:0..7";
            // 
            // groupBox22
            // 
            this.groupBox22.Location = new System.Drawing.Point(8, 80);
            this.groupBox22.Name = "groupBox22";
            this.groupBox22.Size = new System.Drawing.Size(130, 56);
            this.groupBox22.TabIndex = 15;
            this.groupBox22.TabStop = false;
            this.groupBox22.Text = "EX_SHUTTER_TRIGGER / ctr0 [Output]";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.m_Led_OPTOS_PWR);
            this.groupBox11.Controls.Add(this.m_CheckBox_OPTOS_PWR_Switch);
            this.groupBox11.Location = new System.Drawing.Point(6, 18);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(112, 56);
            this.groupBox11.TabIndex = 12;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "OPTOS_PWR(Control all Home Sw)";
            // 
            // m_Led_OPTOS_PWR
            // 
            this.m_Led_OPTOS_PWR.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_OPTOS_PWR.LEDStatus = false;
            this.m_Led_OPTOS_PWR.Location = new System.Drawing.Point(16, 28);
            this.m_Led_OPTOS_PWR.Name = "m_Led_OPTOS_PWR";
            this.m_Led_OPTOS_PWR.Size = new System.Drawing.Size(16, 16);
            this.m_Led_OPTOS_PWR.TabIndex = 3;
            // 
            // m_CheckBox_OPTOS_PWR_Switch
            // 
            this.m_CheckBox_OPTOS_PWR_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_OPTOS_PWR_Switch.Name = "m_CheckBox_OPTOS_PWR_Switch";
            this.m_CheckBox_OPTOS_PWR_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_OPTOS_PWR_Switch.TabIndex = 3;
            this.m_CheckBox_OPTOS_PWR_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_OPTOS_PWR_Switch_CheckedChanged);
            // 
            // groupBox12
            // 
            this.groupBox12.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.groupBox12.Controls.Add(this.groupBox27);
            this.groupBox12.Controls.Add(this.groupBox26);
            this.groupBox12.Controls.Add(this.groupBox25);
            this.groupBox12.Controls.Add(this.groupBox24);
            this.groupBox12.Controls.Add(this.groupBox23);
            this.groupBox12.Controls.Add(this.groupBox3);
            this.groupBox12.Controls.Add(this.groupBox16);
            this.groupBox12.Controls.Add(this.groupBox11);
            this.groupBox12.Location = new System.Drawing.Point(304, 8);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(138, 528);
            this.groupBox12.TabIndex = 13;
            this.groupBox12.TabStop = false;
            this.groupBox12.Text = "PFI:8..15/P2:0..7";
            // 
            // groupBox27
            // 
            this.groupBox27.Controls.Add(this.button_DoseMeter);
            this.groupBox27.Location = new System.Drawing.Point(2, 466);
            this.groupBox27.Name = "groupBox27";
            this.groupBox27.Size = new System.Drawing.Size(130, 56);
            this.groupBox27.TabIndex = 19;
            this.groupBox27.TabStop = false;
            this.groupBox27.Text = "DOSE_METER_FREQ_IN / ctr1 [Input]";
            // 
            // button_DoseMeter
            // 
            this.button_DoseMeter.Location = new System.Drawing.Point(24, 27);
            this.button_DoseMeter.Name = "button_DoseMeter";
            this.button_DoseMeter.Size = new System.Drawing.Size(76, 23);
            this.button_DoseMeter.TabIndex = 0;
            this.button_DoseMeter.Text = "Dose Meter";
            this.button_DoseMeter.UseVisualStyleBackColor = true;
            this.button_DoseMeter.Click += new System.EventHandler(this.button_DoseMeter_Click);
            // 
            // groupBox26
            // 
            this.groupBox26.Controls.Add(this.m_Led_FREQ_RANGE_1);
            this.groupBox26.Controls.Add(this.m_CheckBox_FREQ_RANGE_1);
            this.groupBox26.Location = new System.Drawing.Point(10, 337);
            this.groupBox26.Name = "groupBox26";
            this.groupBox26.Size = new System.Drawing.Size(112, 56);
            this.groupBox26.TabIndex = 18;
            this.groupBox26.TabStop = false;
            this.groupBox26.Text = "FREQ_RANGE_1";
            // 
            // m_Led_FREQ_RANGE_1
            // 
            this.m_Led_FREQ_RANGE_1.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_FREQ_RANGE_1.LEDStatus = false;
            this.m_Led_FREQ_RANGE_1.Location = new System.Drawing.Point(16, 24);
            this.m_Led_FREQ_RANGE_1.Name = "m_Led_FREQ_RANGE_1";
            this.m_Led_FREQ_RANGE_1.Size = new System.Drawing.Size(16, 16);
            this.m_Led_FREQ_RANGE_1.TabIndex = 3;
            // 
            // m_CheckBox_FREQ_RANGE_1
            // 
            this.m_CheckBox_FREQ_RANGE_1.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_FREQ_RANGE_1.Name = "m_CheckBox_FREQ_RANGE_1";
            this.m_CheckBox_FREQ_RANGE_1.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_FREQ_RANGE_1.TabIndex = 3;
            this.m_CheckBox_FREQ_RANGE_1.CheckedChanged += new System.EventHandler(this.m_CheckBox_FREQ_RANGE_1_CheckedChanged);
            // 
            // groupBox25
            // 
            this.groupBox25.Controls.Add(this.m_Led_AUX_ILLUM_CTRL);
            this.groupBox25.Controls.Add(this.m_CheckBox_AUX_ILLUM_CTRL);
            this.groupBox25.Location = new System.Drawing.Point(8, 275);
            this.groupBox25.Name = "groupBox25";
            this.groupBox25.Size = new System.Drawing.Size(124, 56);
            this.groupBox25.TabIndex = 17;
            this.groupBox25.TabStop = false;
            this.groupBox25.Text = "AUX_ILLUM_CTRL";
            // 
            // m_Led_AUX_ILLUM_CTRL
            // 
            this.m_Led_AUX_ILLUM_CTRL.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_AUX_ILLUM_CTRL.LEDStatus = false;
            this.m_Led_AUX_ILLUM_CTRL.Location = new System.Drawing.Point(16, 24);
            this.m_Led_AUX_ILLUM_CTRL.Name = "m_Led_AUX_ILLUM_CTRL";
            this.m_Led_AUX_ILLUM_CTRL.Size = new System.Drawing.Size(16, 16);
            this.m_Led_AUX_ILLUM_CTRL.TabIndex = 3;
            // 
            // m_CheckBox_AUX_ILLUM_CTRL
            // 
            this.m_CheckBox_AUX_ILLUM_CTRL.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_AUX_ILLUM_CTRL.Name = "m_CheckBox_AUX_ILLUM_CTRL";
            this.m_CheckBox_AUX_ILLUM_CTRL.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_AUX_ILLUM_CTRL.TabIndex = 3;
            this.m_CheckBox_AUX_ILLUM_CTRL.CheckedChanged += new System.EventHandler(this.m_CheckBox_AUX_ILLUM_CTRL_CheckedChanged);
            // 
            // groupBox24
            // 
            this.groupBox24.Controls.Add(this.m_Led_SIO_0);
            this.groupBox24.Controls.Add(this.m_CheckBox_SIO_0);
            this.groupBox24.Location = new System.Drawing.Point(6, 146);
            this.groupBox24.Name = "groupBox24";
            this.groupBox24.Size = new System.Drawing.Size(112, 56);
            this.groupBox24.TabIndex = 16;
            this.groupBox24.TabStop = false;
            this.groupBox24.Text = "SIO_0";
            // 
            // m_Led_SIO_0
            // 
            this.m_Led_SIO_0.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_SIO_0.LEDStatus = false;
            this.m_Led_SIO_0.Location = new System.Drawing.Point(16, 24);
            this.m_Led_SIO_0.Name = "m_Led_SIO_0";
            this.m_Led_SIO_0.Size = new System.Drawing.Size(16, 16);
            this.m_Led_SIO_0.TabIndex = 3;
            // 
            // m_CheckBox_SIO_0
            // 
            this.m_CheckBox_SIO_0.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_SIO_0.Name = "m_CheckBox_SIO_0";
            this.m_CheckBox_SIO_0.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_SIO_0.TabIndex = 3;
            this.m_CheckBox_SIO_0.CheckedChanged += new System.EventHandler(this.m_CheckBox_SIO_0_CheckedChanged);
            // 
            // groupBox23
            // 
            this.groupBox23.Controls.Add(this.m_Led_FREQ_RANGE_0);
            this.groupBox23.Controls.Add(this.m_CheckBox_FREQ_RANGE_0);
            this.groupBox23.Location = new System.Drawing.Point(6, 213);
            this.groupBox23.Name = "groupBox23";
            this.groupBox23.Size = new System.Drawing.Size(112, 56);
            this.groupBox23.TabIndex = 15;
            this.groupBox23.TabStop = false;
            this.groupBox23.Text = "FREQ_RANGE_0";
            // 
            // m_Led_FREQ_RANGE_0
            // 
            this.m_Led_FREQ_RANGE_0.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_FREQ_RANGE_0.LEDStatus = false;
            this.m_Led_FREQ_RANGE_0.Location = new System.Drawing.Point(16, 24);
            this.m_Led_FREQ_RANGE_0.Name = "m_Led_FREQ_RANGE_0";
            this.m_Led_FREQ_RANGE_0.Size = new System.Drawing.Size(16, 16);
            this.m_Led_FREQ_RANGE_0.TabIndex = 3;
            // 
            // m_CheckBox_FREQ_RANGE_0
            // 
            this.m_CheckBox_FREQ_RANGE_0.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_FREQ_RANGE_0.Name = "m_CheckBox_FREQ_RANGE_0";
            this.m_CheckBox_FREQ_RANGE_0.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_FREQ_RANGE_0.TabIndex = 3;
            this.m_CheckBox_FREQ_RANGE_0.CheckedChanged += new System.EventHandler(this.m_CheckBox_FREQ_RANGE_0_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Location = new System.Drawing.Point(6, 78);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(126, 56);
            this.groupBox3.TabIndex = 14;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "CCD_EXPOSE_OUT";
            // 
            // groupBox16
            // 
            this.groupBox16.Controls.Add(this.m_Led_LED_CONTROL);
            this.groupBox16.Controls.Add(this.m_CheckBox_LED_CONTROL_Switch);
            this.groupBox16.Location = new System.Drawing.Point(6, 405);
            this.groupBox16.Name = "groupBox16";
            this.groupBox16.Size = new System.Drawing.Size(112, 56);
            this.groupBox16.TabIndex = 13;
            this.groupBox16.TabStop = false;
            this.groupBox16.Text = "LED_CONTROL";
            // 
            // m_Led_LED_CONTROL
            // 
            this.m_Led_LED_CONTROL.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_LED_CONTROL.LEDStatus = false;
            this.m_Led_LED_CONTROL.Location = new System.Drawing.Point(16, 24);
            this.m_Led_LED_CONTROL.Name = "m_Led_LED_CONTROL";
            this.m_Led_LED_CONTROL.Size = new System.Drawing.Size(16, 16);
            this.m_Led_LED_CONTROL.TabIndex = 3;
            // 
            // m_CheckBox_LED_CONTROL_Switch
            // 
            this.m_CheckBox_LED_CONTROL_Switch.Location = new System.Drawing.Point(56, 24);
            this.m_CheckBox_LED_CONTROL_Switch.Name = "m_CheckBox_LED_CONTROL_Switch";
            this.m_CheckBox_LED_CONTROL_Switch.Size = new System.Drawing.Size(16, 24);
            this.m_CheckBox_LED_CONTROL_Switch.TabIndex = 3;
            this.m_CheckBox_LED_CONTROL_Switch.CheckedChanged += new System.EventHandler(this.m_CheckBox_LED_CONTROL_Switch_CheckedChanged);
            // 
            // groupBox13
            // 
            this.groupBox13.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.groupBox13.Controls.Add(this.groupBox21);
            this.groupBox13.Controls.Add(this.groupBox20);
            this.groupBox13.Controls.Add(this.groupBox19);
            this.groupBox13.Controls.Add(this.groupBox18);
            this.groupBox13.Controls.Add(this.groupBox17);
            this.groupBox13.Controls.Add(this.groupBox15);
            this.groupBox13.Controls.Add(this.groupBox14);
            this.groupBox13.Controls.Add(this.groupBox1);
            this.groupBox13.Location = new System.Drawing.Point(8, 8);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Size = new System.Drawing.Size(136, 528);
            this.groupBox13.TabIndex = 14;
            this.groupBox13.TabStop = false;
            this.groupBox13.Text = "P0:0..7";
            // 
            // groupBox21
            // 
            this.groupBox21.Controls.Add(this.m_Led_ATM_SW);
            this.groupBox21.Location = new System.Drawing.Point(8, 464);
            this.groupBox21.Name = "groupBox21";
            this.groupBox21.Size = new System.Drawing.Size(112, 56);
            this.groupBox21.TabIndex = 9;
            this.groupBox21.TabStop = false;
            this.groupBox21.Text = "ATM_SENSED";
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
            // groupBox20
            // 
            this.groupBox20.Controls.Add(this.m_Led_VACUUM_SW);
            this.groupBox20.Location = new System.Drawing.Point(8, 400);
            this.groupBox20.Name = "groupBox20";
            this.groupBox20.Size = new System.Drawing.Size(120, 56);
            this.groupBox20.TabIndex = 8;
            this.groupBox20.TabStop = false;
            this.groupBox20.Text = "VACUUM_SENSED";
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
            // groupBox19
            // 
            this.groupBox19.Controls.Add(this.m_Led_ACCESS_DOOR);
            this.groupBox19.Location = new System.Drawing.Point(8, 336);
            this.groupBox19.Name = "groupBox19";
            this.groupBox19.Size = new System.Drawing.Size(112, 56);
            this.groupBox19.TabIndex = 7;
            this.groupBox19.TabStop = false;
            this.groupBox19.Text = "ACCESS_DOOR";
            // 
            // m_Led_ACCESS_DOOR
            // 
            this.m_Led_ACCESS_DOOR.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_ACCESS_DOOR.LEDStatus = false;
            this.m_Led_ACCESS_DOOR.Location = new System.Drawing.Point(40, 32);
            this.m_Led_ACCESS_DOOR.Name = "m_Led_ACCESS_DOOR";
            this.m_Led_ACCESS_DOOR.Size = new System.Drawing.Size(16, 16);
            this.m_Led_ACCESS_DOOR.TabIndex = 5;
            // 
            // groupBox18
            // 
            this.groupBox18.Controls.Add(this.m_Led_GRIPPER_DOOR);
            this.groupBox18.Location = new System.Drawing.Point(8, 272);
            this.groupBox18.Name = "groupBox18";
            this.groupBox18.Size = new System.Drawing.Size(112, 56);
            this.groupBox18.TabIndex = 6;
            this.groupBox18.TabStop = false;
            this.groupBox18.Text = "GRIPPER_DOOR";
            // 
            // m_Led_GRIPPER_DOOR
            // 
            this.m_Led_GRIPPER_DOOR.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_GRIPPER_DOOR.LEDStatus = false;
            this.m_Led_GRIPPER_DOOR.Location = new System.Drawing.Point(40, 32);
            this.m_Led_GRIPPER_DOOR.Name = "m_Led_GRIPPER_DOOR";
            this.m_Led_GRIPPER_DOOR.Size = new System.Drawing.Size(16, 16);
            this.m_Led_GRIPPER_DOOR.TabIndex = 17;
            // 
            // groupBox17
            // 
            this.groupBox17.Controls.Add(this.m_Led_PLATE_SENSOR);
            this.groupBox17.Location = new System.Drawing.Point(8, 208);
            this.groupBox17.Name = "groupBox17";
            this.groupBox17.Size = new System.Drawing.Size(112, 56);
            this.groupBox17.TabIndex = 5;
            this.groupBox17.TabStop = false;
            this.groupBox17.Text = "PLATE_SENSOR";
            // 
            // m_Led_PLATE_SENSOR
            // 
            this.m_Led_PLATE_SENSOR.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_PLATE_SENSOR.LEDStatus = false;
            this.m_Led_PLATE_SENSOR.Location = new System.Drawing.Point(40, 32);
            this.m_Led_PLATE_SENSOR.Name = "m_Led_PLATE_SENSOR";
            this.m_Led_PLATE_SENSOR.Size = new System.Drawing.Size(16, 16);
            this.m_Led_PLATE_SENSOR.TabIndex = 4;
            // 
            // groupBox15
            // 
            this.groupBox15.Controls.Add(this.m_Led_SIO_1);
            this.groupBox15.Controls.Add(this.m_CheckBox_SIO_1);
            this.groupBox15.Location = new System.Drawing.Point(8, 144);
            this.groupBox15.Name = "groupBox15";
            this.groupBox15.Size = new System.Drawing.Size(120, 56);
            this.groupBox15.TabIndex = 4;
            this.groupBox15.TabStop = false;
            this.groupBox15.Text = "SIO_1";
            // 
            // m_Led_SIO_1
            // 
            this.m_Led_SIO_1.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_SIO_1.LEDStatus = false;
            this.m_Led_SIO_1.Location = new System.Drawing.Point(16, 32);
            this.m_Led_SIO_1.Name = "m_Led_SIO_1";
            this.m_Led_SIO_1.Size = new System.Drawing.Size(16, 16);
            this.m_Led_SIO_1.TabIndex = 3;
            // 
            // m_CheckBox_SIO_1
            // 
            this.m_CheckBox_SIO_1.Location = new System.Drawing.Point(56, 32);
            this.m_CheckBox_SIO_1.Name = "m_CheckBox_SIO_1";
            this.m_CheckBox_SIO_1.Size = new System.Drawing.Size(16, 16);
            this.m_CheckBox_SIO_1.TabIndex = 3;
            this.m_CheckBox_SIO_1.CheckedChanged += new System.EventHandler(this.m_CheckBox_SIO_1_Switch_CheckedChanged);
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.m_Led_Status_Green);
            this.groupBox14.Controls.Add(this.m_CheckBox_Status_Green);
            this.groupBox14.Location = new System.Drawing.Point(8, 80);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(120, 56);
            this.groupBox14.TabIndex = 3;
            this.groupBox14.TabStop = false;
            this.groupBox14.Text = "STATUS_GREEN";
            // 
            // m_Led_Status_Green
            // 
            this.m_Led_Status_Green.BackColor = System.Drawing.Color.DarkGreen;
            this.m_Led_Status_Green.LEDStatus = false;
            this.m_Led_Status_Green.Location = new System.Drawing.Point(16, 32);
            this.m_Led_Status_Green.Name = "m_Led_Status_Green";
            this.m_Led_Status_Green.Size = new System.Drawing.Size(16, 16);
            this.m_Led_Status_Green.TabIndex = 3;
            // 
            // m_CheckBox_Status_Green
            // 
            this.m_CheckBox_Status_Green.Location = new System.Drawing.Point(56, 32);
            this.m_CheckBox_Status_Green.Name = "m_CheckBox_Status_Green";
            this.m_CheckBox_Status_Green.Size = new System.Drawing.Size(16, 16);
            this.m_CheckBox_Status_Green.TabIndex = 3;
            this.m_CheckBox_Status_Green.CheckedChanged += new System.EventHandler(this.m_CheckBox_Status_Green_Switch_CheckedChanged);
            // 
            // m_Btn_ReadInputs
            // 
            this.m_Btn_ReadInputs.Location = new System.Drawing.Point(96, 544);
            this.m_Btn_ReadInputs.Name = "m_Btn_ReadInputs";
            this.m_Btn_ReadInputs.Size = new System.Drawing.Size(75, 23);
            this.m_Btn_ReadInputs.TabIndex = 15;
            this.m_Btn_ReadInputs.Text = "Read Inputs";
            this.m_Btn_ReadInputs.Click += new System.EventHandler(this.m_Btn_ReadInputs_Click);
            // 
            // m_checkBox_AutoReadInputs
            // 
            this.m_checkBox_AutoReadInputs.Location = new System.Drawing.Point(16, 544);
            this.m_checkBox_AutoReadInputs.Name = "m_checkBox_AutoReadInputs";
            this.m_checkBox_AutoReadInputs.Size = new System.Drawing.Size(48, 24);
            this.m_checkBox_AutoReadInputs.TabIndex = 16;
            this.m_checkBox_AutoReadInputs.Text = "Auto";
            this.m_checkBox_AutoReadInputs.CheckedChanged += new System.EventHandler(this.m_checkBox_AutoReadInputs_CheckedChanged);
            // 
            // m_timer_ReadInputs
            // 
            this.m_timer_ReadInputs.Interval = 1000;
            this.m_timer_ReadInputs.Tick += new System.EventHandler(this.m_timer_ReadInputs_Tick);
            // 
            // groupBox28
            // 
            this.groupBox28.Controls.Add(this.groupBox37);
            this.groupBox28.Controls.Add(this.groupBox38);
            this.groupBox28.Controls.Add(this.groupBox39);
            this.groupBox28.Controls.Add(this.groupBox40);
            this.groupBox28.Controls.Add(this.groupBox41);
            this.groupBox28.Controls.Add(this.groupBox42);
            this.groupBox28.Controls.Add(this.groupBox43);
            this.groupBox28.Controls.Add(this.groupBox44);
            this.groupBox28.Controls.Add(this.groupBox32);
            this.groupBox28.Controls.Add(this.groupBox33);
            this.groupBox28.Controls.Add(this.groupBox35);
            this.groupBox28.Controls.Add(this.groupBox36);
            this.groupBox28.Controls.Add(this.groupBox30);
            this.groupBox28.Controls.Add(this.groupBox31);
            this.groupBox28.Controls.Add(this.groupBox29);
            this.groupBox28.Controls.Add(this.groupBox34);
            this.groupBox28.Location = new System.Drawing.Point(448, 8);
            this.groupBox28.Name = "groupBox28";
            this.groupBox28.Size = new System.Drawing.Size(273, 528);
            this.groupBox28.TabIndex = 17;
            this.groupBox28.TabStop = false;
            this.groupBox28.Text = "Analog Inputs";
            // 
            // groupBox37
            // 
            this.groupBox37.Controls.Add(this.m_tb_AI15);
            this.groupBox37.Controls.Add(this.label9);
            this.groupBox37.Location = new System.Drawing.Point(6, 468);
            this.groupBox37.Name = "groupBox37";
            this.groupBox37.Size = new System.Drawing.Size(261, 30);
            this.groupBox37.TabIndex = 23;
            this.groupBox37.TabStop = false;
            // 
            // m_tb_AI15
            // 
            this.m_tb_AI15.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI15.Name = "m_tb_AI15";
            this.m_tb_AI15.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI15.TabIndex = 1;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(1, 11);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(161, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "ai15/AI_EM_SHUTTER_DRIVE";
            // 
            // groupBox38
            // 
            this.groupBox38.Controls.Add(this.m_tb_AI14);
            this.groupBox38.Controls.Add(this.label10);
            this.groupBox38.Location = new System.Drawing.Point(6, 438);
            this.groupBox38.Name = "groupBox38";
            this.groupBox38.Size = new System.Drawing.Size(261, 30);
            this.groupBox38.TabIndex = 22;
            this.groupBox38.TabStop = false;
            // 
            // m_tb_AI14
            // 
            this.m_tb_AI14.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI14.Name = "m_tb_AI14";
            this.m_tb_AI14.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI14.TabIndex = 1;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(1, 10);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(171, 13);
            this.label10.TabIndex = 0;
            this.label10.Text = "ai14/AI_TC_AC_POWER_SENSE";
            // 
            // groupBox39
            // 
            this.groupBox39.Controls.Add(this.m_tb_AI13);
            this.groupBox39.Controls.Add(this.label11);
            this.groupBox39.Location = new System.Drawing.Point(6, 408);
            this.groupBox39.Name = "groupBox39";
            this.groupBox39.Size = new System.Drawing.Size(261, 30);
            this.groupBox39.TabIndex = 21;
            this.groupBox39.TabStop = false;
            // 
            // m_tb_AI13
            // 
            this.m_tb_AI13.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI13.Name = "m_tb_AI13";
            this.m_tb_AI13.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI13.TabIndex = 1;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(1, 11);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(121, 13);
            this.label11.TabIndex = 0;
            this.label11.Text = "ai13/AI_PLUS_24V_PS";
            // 
            // groupBox40
            // 
            this.groupBox40.Controls.Add(this.m_tb_AI12);
            this.groupBox40.Controls.Add(this.label12);
            this.groupBox40.Location = new System.Drawing.Point(6, 378);
            this.groupBox40.Name = "groupBox40";
            this.groupBox40.Size = new System.Drawing.Size(261, 30);
            this.groupBox40.TabIndex = 20;
            this.groupBox40.TabStop = false;
            // 
            // m_tb_AI12
            // 
            this.m_tb_AI12.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI12.Name = "m_tb_AI12";
            this.m_tb_AI12.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI12.TabIndex = 1;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(1, 11);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(101, 13);
            this.label12.TabIndex = 0;
            this.label12.Text = "ai12/AI_PLUS_12V";
            // 
            // groupBox41
            // 
            this.groupBox41.Controls.Add(this.m_tb_AI11);
            this.groupBox41.Controls.Add(this.label13);
            this.groupBox41.Location = new System.Drawing.Point(6, 348);
            this.groupBox41.Name = "groupBox41";
            this.groupBox41.Size = new System.Drawing.Size(261, 30);
            this.groupBox41.TabIndex = 19;
            this.groupBox41.TabStop = false;
            // 
            // m_tb_AI11
            // 
            this.m_tb_AI11.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI11.Name = "m_tb_AI11";
            this.m_tb_AI11.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI11.TabIndex = 1;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(1, 8);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(156, 13);
            this.label13.TabIndex = 0;
            this.label13.Text = "ai11/AI_SPARE_DIF_AI3_REF";
            // 
            // groupBox42
            // 
            this.groupBox42.Controls.Add(this.m_tb_AI10);
            this.groupBox42.Controls.Add(this.label14);
            this.groupBox42.Location = new System.Drawing.Point(6, 318);
            this.groupBox42.Name = "groupBox42";
            this.groupBox42.Size = new System.Drawing.Size(261, 30);
            this.groupBox42.TabIndex = 18;
            this.groupBox42.TabStop = false;
            // 
            // m_tb_AI10
            // 
            this.m_tb_AI10.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI10.Name = "m_tb_AI10";
            this.m_tb_AI10.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI10.TabIndex = 1;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(3, 8);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(156, 13);
            this.label14.TabIndex = 0;
            this.label14.Text = "ai10/AI_SPARE_DIF_AI2_REF";
            // 
            // groupBox43
            // 
            this.groupBox43.Controls.Add(this.m_tb_AI9);
            this.groupBox43.Controls.Add(this.label15);
            this.groupBox43.Location = new System.Drawing.Point(6, 288);
            this.groupBox43.Name = "groupBox43";
            this.groupBox43.Size = new System.Drawing.Size(261, 30);
            this.groupBox43.TabIndex = 17;
            this.groupBox43.TabStop = false;
            // 
            // m_tb_AI9
            // 
            this.m_tb_AI9.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI9.Name = "m_tb_AI9";
            this.m_tb_AI9.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI9.TabIndex = 1;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(1, 11);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(150, 13);
            this.label15.TabIndex = 0;
            this.label15.Text = "ai9/AI_SPARE_DIF_AI1_REF";
            // 
            // groupBox44
            // 
            this.groupBox44.Controls.Add(this.m_tb_AI8);
            this.groupBox44.Controls.Add(this.label16);
            this.groupBox44.Location = new System.Drawing.Point(6, 258);
            this.groupBox44.Name = "groupBox44";
            this.groupBox44.Size = new System.Drawing.Size(261, 30);
            this.groupBox44.TabIndex = 16;
            this.groupBox44.TabStop = false;
            // 
            // m_tb_AI8
            // 
            this.m_tb_AI8.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI8.Name = "m_tb_AI8";
            this.m_tb_AI8.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI8.TabIndex = 1;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(1, 8);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(106, 13);
            this.label16.TabIndex = 0;
            this.label16.Text = "ai8/AI_NI_PLUS_5V";
            // 
            // groupBox32
            // 
            this.groupBox32.Controls.Add(this.m_tb_AI7);
            this.groupBox32.Controls.Add(this.label4);
            this.groupBox32.Location = new System.Drawing.Point(6, 226);
            this.groupBox32.Name = "groupBox32";
            this.groupBox32.Size = new System.Drawing.Size(261, 30);
            this.groupBox32.TabIndex = 15;
            this.groupBox32.TabStop = false;
            // 
            // m_tb_AI7
            // 
            this.m_tb_AI7.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI7.Name = "m_tb_AI7";
            this.m_tb_AI7.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI7.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 11);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(153, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "ai7/AI_EX_SHUTTER_DRIVE";
            // 
            // groupBox33
            // 
            this.groupBox33.Controls.Add(this.m_tb_AI6);
            this.groupBox33.Controls.Add(this.label5);
            this.groupBox33.Location = new System.Drawing.Point(6, 196);
            this.groupBox33.Name = "groupBox33";
            this.groupBox33.Size = new System.Drawing.Size(261, 30);
            this.groupBox33.TabIndex = 14;
            this.groupBox33.TabStop = false;
            // 
            // m_tb_AI6
            // 
            this.m_tb_AI6.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI6.Name = "m_tb_AI6";
            this.m_tb_AI6.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI6.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(1, 12);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(123, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "ai6/AI_AUX_PLUS_12V";
            // 
            // groupBox35
            // 
            this.groupBox35.Controls.Add(this.m_tb_AI5);
            this.groupBox35.Controls.Add(this.label7);
            this.groupBox35.Location = new System.Drawing.Point(6, 166);
            this.groupBox35.Name = "groupBox35";
            this.groupBox35.Size = new System.Drawing.Size(261, 30);
            this.groupBox35.TabIndex = 13;
            this.groupBox35.TabStop = false;
            // 
            // m_tb_AI5
            // 
            this.m_tb_AI5.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI5.Name = "m_tb_AI5";
            this.m_tb_AI5.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI5.TabIndex = 1;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(3, 10);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(106, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "ai5/AI_OI_PLUS_5V";
            // 
            // groupBox36
            // 
            this.groupBox36.Controls.Add(this.m_tb_AI4);
            this.groupBox36.Controls.Add(this.label8);
            this.groupBox36.Location = new System.Drawing.Point(6, 136);
            this.groupBox36.Name = "groupBox36";
            this.groupBox36.Size = new System.Drawing.Size(261, 30);
            this.groupBox36.TabIndex = 12;
            this.groupBox36.TabStop = false;
            // 
            // m_tb_AI4
            // 
            this.m_tb_AI4.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI4.Name = "m_tb_AI4";
            this.m_tb_AI4.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI4.TabIndex = 1;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(1, 10);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(100, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "ai4/AI_SPARE_AI0";
            // 
            // groupBox30
            // 
            this.groupBox30.Controls.Add(this.m_tb_AI3);
            this.groupBox30.Controls.Add(this.label2);
            this.groupBox30.Location = new System.Drawing.Point(6, 106);
            this.groupBox30.Name = "groupBox30";
            this.groupBox30.Size = new System.Drawing.Size(261, 30);
            this.groupBox30.TabIndex = 11;
            this.groupBox30.TabStop = false;
            // 
            // m_tb_AI3
            // 
            this.m_tb_AI3.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI3.Name = "m_tb_AI3";
            this.m_tb_AI3.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI3.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(1, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(165, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "ai3/AI_SPARE_DIF_AI3_SENSE";
            // 
            // groupBox31
            // 
            this.groupBox31.Controls.Add(this.m_tb_AI2);
            this.groupBox31.Controls.Add(this.label3);
            this.groupBox31.Location = new System.Drawing.Point(6, 76);
            this.groupBox31.Name = "groupBox31";
            this.groupBox31.Size = new System.Drawing.Size(261, 30);
            this.groupBox31.TabIndex = 10;
            this.groupBox31.TabStop = false;
            // 
            // m_tb_AI2
            // 
            this.m_tb_AI2.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI2.Name = "m_tb_AI2";
            this.m_tb_AI2.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI2.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(1, 11);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(165, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "ai2/AI_SPARE_DIF_AI2_SENSE";
            // 
            // groupBox29
            // 
            this.groupBox29.Controls.Add(this.m_tb_AI1);
            this.groupBox29.Controls.Add(this.label1);
            this.groupBox29.Location = new System.Drawing.Point(6, 46);
            this.groupBox29.Name = "groupBox29";
            this.groupBox29.Size = new System.Drawing.Size(261, 30);
            this.groupBox29.TabIndex = 9;
            this.groupBox29.TabStop = false;
            // 
            // m_tb_AI1
            // 
            this.m_tb_AI1.Location = new System.Drawing.Point(170, 8);
            this.m_tb_AI1.Name = "m_tb_AI1";
            this.m_tb_AI1.Size = new System.Drawing.Size(85, 20);
            this.m_tb_AI1.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(165, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "ai1/AI_SPARE_DIF_AI1_SENSE";
            // 
            // groupBox34
            // 
            this.groupBox34.Controls.Add(this.m_tb_AI0);
            this.groupBox34.Controls.Add(this.label6);
            this.groupBox34.Location = new System.Drawing.Point(6, 16);
            this.groupBox34.Name = "groupBox34";
            this.groupBox34.Size = new System.Drawing.Size(261, 30);
            this.groupBox34.TabIndex = 8;
            this.groupBox34.TabStop = false;
            // 
            // m_tb_AI0
            // 
            this.m_tb_AI0.Location = new System.Drawing.Point(170, 10);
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
            // NI6229_IO_UserControl
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.groupBox28);
            this.Controls.Add(this.m_checkBox_AutoReadInputs);
            this.Controls.Add(this.m_Btn_ReadInputs);
            this.Controls.Add(this.groupBox13);
            this.Controls.Add(this.groupBox12);
            this.Controls.Add(this.groupBox10);
            this.Name = "NI6229_IO_UserControl";
            this.Size = new System.Drawing.Size(800, 600);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox10.ResumeLayout(false);
            this.groupBox11.ResumeLayout(false);
            this.groupBox12.ResumeLayout(false);
            this.groupBox27.ResumeLayout(false);
            this.groupBox26.ResumeLayout(false);
            this.groupBox25.ResumeLayout(false);
            this.groupBox24.ResumeLayout(false);
            this.groupBox23.ResumeLayout(false);
            this.groupBox16.ResumeLayout(false);
            this.groupBox13.ResumeLayout(false);
            this.groupBox21.ResumeLayout(false);
            this.groupBox20.ResumeLayout(false);
            this.groupBox19.ResumeLayout(false);
            this.groupBox18.ResumeLayout(false);
            this.groupBox17.ResumeLayout(false);
            this.groupBox15.ResumeLayout(false);
            this.groupBox14.ResumeLayout(false);
            this.groupBox28.ResumeLayout(false);
            this.groupBox37.ResumeLayout(false);
            this.groupBox37.PerformLayout();
            this.groupBox38.ResumeLayout(false);
            this.groupBox38.PerformLayout();
            this.groupBox39.ResumeLayout(false);
            this.groupBox39.PerformLayout();
            this.groupBox40.ResumeLayout(false);
            this.groupBox40.PerformLayout();
            this.groupBox41.ResumeLayout(false);
            this.groupBox41.PerformLayout();
            this.groupBox42.ResumeLayout(false);
            this.groupBox42.PerformLayout();
            this.groupBox43.ResumeLayout(false);
            this.groupBox43.PerformLayout();
            this.groupBox44.ResumeLayout(false);
            this.groupBox44.PerformLayout();
            this.groupBox32.ResumeLayout(false);
            this.groupBox32.PerformLayout();
            this.groupBox33.ResumeLayout(false);
            this.groupBox33.PerformLayout();
            this.groupBox35.ResumeLayout(false);
            this.groupBox35.PerformLayout();
            this.groupBox36.ResumeLayout(false);
            this.groupBox36.PerformLayout();
            this.groupBox30.ResumeLayout(false);
            this.groupBox30.PerformLayout();
            this.groupBox31.ResumeLayout(false);
            this.groupBox31.PerformLayout();
            this.groupBox29.ResumeLayout(false);
            this.groupBox29.PerformLayout();
            this.groupBox34.ResumeLayout(false);
            this.groupBox34.PerformLayout();
            this.ResumeLayout(false);

        }

        private UI.LED m_Led_Status_Red;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox m_CheckBox_Status_Red;
        private System.Windows.Forms.GroupBox groupBox2;
        private UI.LED m_Led_CAM_TRIGGER;
        private System.Windows.Forms.CheckBox m_CheckBox_CAM_TRIGGER_Switch;
        private System.Windows.Forms.GroupBox groupBox4;
        private UI.LED m_Led_EM_SHUTTER;
        private System.Windows.Forms.CheckBox m_CheckBox_EM_SHUTTER_Switch;
        private System.Windows.Forms.GroupBox groupBox5;
        private UI.LED m_Led_VAC_PMP_CTRL;
        private System.Windows.Forms.CheckBox m_CheckBox_VAC_PMP_CTRL_Switch;
        private System.Windows.Forms.GroupBox groupBox6;
        private UI.LED m_Led_VAC_VALVE_CTRL;
        private System.Windows.Forms.CheckBox m_CheckBox_VAC_VALVE_CTRL_Switch;
        private System.Windows.Forms.GroupBox groupBox7;
        private UI.LED m_Led_TC_PWR_CTRL;
        private System.Windows.Forms.CheckBox m_CheckBox_TC_PWR_CTRL_Switch;
        private System.Windows.Forms.GroupBox groupBox8;
        private UI.LED m_Led_LAMP_PWR_CTRL;
        private System.Windows.Forms.CheckBox m_CheckBox_LAMP_PWR_CTRL_Switch;
        private System.Windows.Forms.GroupBox groupBox9;
        private UI.LED m_Led_PS_24V_CTRL;
        private System.Windows.Forms.CheckBox m_CheckBox_PS_24V_CTRL_Switch;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.GroupBox groupBox11;
        private UI.LED m_Led_OPTOS_PWR;
        private System.Windows.Forms.CheckBox m_CheckBox_OPTOS_PWR_Switch;
        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.GroupBox groupBox14;
        private UI.LED m_Led_Status_Green;
        private System.Windows.Forms.CheckBox m_CheckBox_Status_Green;
        private System.Windows.Forms.GroupBox groupBox15;
        private UI.LED m_Led_SIO_1;
        private System.Windows.Forms.CheckBox m_CheckBox_SIO_1;
        private System.Windows.Forms.GroupBox groupBox16;
        private UI.LED m_Led_LED_CONTROL;
        private System.Windows.Forms.CheckBox m_CheckBox_LED_CONTROL_Switch;
        private System.Windows.Forms.GroupBox groupBox17;
        private System.Windows.Forms.GroupBox groupBox18;
        private System.Windows.Forms.GroupBox groupBox19;
        private System.Windows.Forms.GroupBox groupBox20;
        private System.Windows.Forms.GroupBox groupBox21;
        private System.Windows.Forms.Button m_Btn_ReadInputs;
        private System.Windows.Forms.CheckBox m_checkBox_AutoReadInputs;
        private UI.LED m_Led_PLATE_SENSOR;
        private UI.LED m_Led_GRIPPER_DOOR;
        private UI.LED m_Led_ACCESS_DOOR;
        private UI.LED m_Led_VACUUM_SW;
        private UI.LED m_Led_ATM_SW;
        private System.Windows.Forms.Timer m_timer_ReadInputs;
        private System.Windows.Forms.GroupBox groupBox28;
        private System.Windows.Forms.GroupBox groupBox34;
        private System.Windows.Forms.TextBox m_tb_AI0;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox37;
        private System.Windows.Forms.TextBox m_tb_AI15;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.GroupBox groupBox38;
        private System.Windows.Forms.TextBox m_tb_AI14;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBox39;
        private System.Windows.Forms.TextBox m_tb_AI13;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.GroupBox groupBox40;
        private System.Windows.Forms.TextBox m_tb_AI12;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.GroupBox groupBox41;
        private System.Windows.Forms.TextBox m_tb_AI11;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.GroupBox groupBox42;
        private System.Windows.Forms.TextBox m_tb_AI10;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.GroupBox groupBox43;
        private System.Windows.Forms.TextBox m_tb_AI9;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.GroupBox groupBox44;
        private System.Windows.Forms.TextBox m_tb_AI8;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.GroupBox groupBox32;
        private System.Windows.Forms.TextBox m_tb_AI7;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox33;
        private System.Windows.Forms.TextBox m_tb_AI6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox35;
        private System.Windows.Forms.TextBox m_tb_AI5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox36;
        private System.Windows.Forms.TextBox m_tb_AI4;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox30;
        private System.Windows.Forms.TextBox m_tb_AI3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox31;
        private System.Windows.Forms.TextBox m_tb_AI2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox29;
        private System.Windows.Forms.TextBox m_tb_AI1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox22;
        private System.Windows.Forms.GroupBox groupBox23;
        private UI.LED m_Led_FREQ_RANGE_0;
        private System.Windows.Forms.CheckBox m_CheckBox_FREQ_RANGE_0;
        private System.Windows.Forms.GroupBox groupBox24;
        private UI.LED m_Led_SIO_0;
        private System.Windows.Forms.CheckBox m_CheckBox_SIO_0;
        private System.Windows.Forms.GroupBox groupBox25;
        private UI.LED m_Led_AUX_ILLUM_CTRL;
        private System.Windows.Forms.CheckBox m_CheckBox_AUX_ILLUM_CTRL;
        private System.Windows.Forms.GroupBox groupBox27;
        private System.Windows.Forms.GroupBox groupBox26;
        private UI.LED m_Led_FREQ_RANGE_1;
        private System.Windows.Forms.CheckBox m_CheckBox_FREQ_RANGE_1;
        private System.Windows.Forms.Button button_DoseMeter;
        private Functional_IO_CONTROL ObjFunction_IO_control = Functional_IO_CONTROL.GetSingleton();
        #endregion
    }
}

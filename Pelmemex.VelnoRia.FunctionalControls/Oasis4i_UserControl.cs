/*
 * A Windows Forms control for driving five motion axes (X, Y, Z, F and T) by hand through the
 * Wrappers.Oasis4i calls. Loading the control selects the motion card, and the Open/Init button
 * tries to initialise it and shows NORMAL or SIMULATION depending on the result. Each axis panel
 * has a Read button that shows the current position, or "ERROR" when the wrapper returns a nonzero
 * code. Its Write (+) and Write (-) buttons send a signed relative step taken from the panel's
 * distance box, and after a successful step they call that axis's read handler to refresh the
 * display. The Axis Info panel fills a MotorStepsInfo through
 * FunctionalMotionControlBaseClass.GetMotorInfo for the axis chosen in the combo box, and Dispose
 * closes the wrapper.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Wrappers;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// Summary description for Oasis4i_UserControl.
    /// </summary>
    public class Oasis4i_UserControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button m_Btn_Open;
        /// <summary>
        /// Filled by m_Btn_ReadFaxisPos_Click, which writes either the position or "ERROR"; a
        /// failed step leaves whatever was there before.
        /// </summary>
        private System.Windows.Forms.TextBox m_textBox_CurrentFaxisPos;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button m_Btn_ReadFaxisPos;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.TextBox m_textBox_OperationMode;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.Button m_Btn_WriteFAxisStep_Plus;
        private System.Windows.Forms.TextBox m_textBox_FAxisMoveDistance;
        private System.Windows.Forms.Button m_Btn_WriteFAxisStep_Minus;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button m_Btn_WriteTAxisStep_Minus;
        private System.Windows.Forms.Button m_Btn_WriteTAxisStep_Plus;
        private System.Windows.Forms.TextBox m_textBox_TAxisMoveDistance;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.Button m_Btn_ReadTaxisPos;
        private System.Windows.Forms.TextBox m_textBox_CurrentTaxisPos;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button m_Btn_WriteZAxisStep_Minus;
        private System.Windows.Forms.Button m_Btn_WriteZAxisStep_Plus;
        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.Button m_Btn_ReadZaxisPos;
        private System.Windows.Forms.TextBox m_textBox_ZAxisMoveDistance;
        private System.Windows.Forms.TextBox m_textBox_CurrentZaxisPos;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button m_Btn_WriteXAxisStep_Minus;
        private System.Windows.Forms.Button m_Btn_WriteXAxisStep_Plus;
        private System.Windows.Forms.TextBox m_textBox_XAxisMoveDistance;
        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.Button m_Btn_ReadXaxisPos;
        /// <summary>
        /// X and Y both come from one OI_ReadXY call, so this box and m_textBox_CurrentYaxisPos are
        /// filled by separate reads of the same pair.
        /// </summary>
        private System.Windows.Forms.TextBox m_textBox_CurrentXaxisPos;
        private System.Windows.Forms.GroupBox groupBox15;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button m_Btn_WriteYAxisStep_Minus;
        private System.Windows.Forms.Button m_Btn_WriteYAxisStep_Plus;
        private System.Windows.Forms.TextBox m_textBox_YAxisMoveDistance;
        private System.Windows.Forms.GroupBox groupBox16;
        private System.Windows.Forms.Button m_Btn_ReadYaxisPos;
        private System.Windows.Forms.TextBox m_textBox_CurrentYaxisPos;
        private System.Windows.Forms.GroupBox groupBox17;
        private System.Windows.Forms.TextBox m_textBox_FilterSpacing;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button m_Btn_ReadAxisInfo;
        private System.Windows.Forms.TextBox m_textBox_currentPosition;
        private System.Windows.Forms.TextBox m_textBox_StepSize;
        private System.Windows.Forms.TextBox m_textBox_StepsPerRev;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox m_textBox_UnitsPerRev;
        /// <summary>
        /// Items are ordered X, Y, Z, F, T, and the read handler casts SelectedIndex + 1 to
        /// eAxisID, so reordering or inserting items changes which axis gets queried.
        /// </summary>
        private System.Windows.Forms.ComboBox m_comboBox_Axis_Selection;
        private System.Windows.Forms.TextBox m_textBox_RampLUT;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox m_textBox_StatusWord;
        private System.Windows.Forms.TextBox m_textBox_AxisMaxMove;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.GroupBox groupBox5;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Only builds the child controls. No hardware call is made until the Load event runs
        /// Oasis4i_UserControl_Load.
        /// </summary>
        public Oasis4i_UserControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The components container is released only on an explicit dispose, not on the
            // finaliser path.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
            // OI_Close runs on every Dispose call, whether disposing is true or false, and only
            // after the base control has been torn down.
            Wrappers.Oasis4i.OI_Close();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_Btn_WriteXAxisStep_Minus = new System.Windows.Forms.Button();
            this.m_Btn_WriteXAxisStep_Plus = new System.Windows.Forms.Button();
            this.m_textBox_XAxisMoveDistance = new System.Windows.Forms.TextBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.m_Btn_ReadXaxisPos = new System.Windows.Forms.Button();
            this.m_textBox_CurrentXaxisPos = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_Btn_WriteYAxisStep_Minus = new System.Windows.Forms.Button();
            this.m_Btn_WriteYAxisStep_Plus = new System.Windows.Forms.Button();
            this.m_textBox_YAxisMoveDistance = new System.Windows.Forms.TextBox();
            this.groupBox16 = new System.Windows.Forms.GroupBox();
            this.m_Btn_ReadYaxisPos = new System.Windows.Forms.Button();
            this.m_textBox_CurrentYaxisPos = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_Btn_WriteZAxisStep_Minus = new System.Windows.Forms.Button();
            this.m_Btn_WriteZAxisStep_Plus = new System.Windows.Forms.Button();
            this.m_textBox_ZAxisMoveDistance = new System.Windows.Forms.TextBox();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.m_Btn_ReadZaxisPos = new System.Windows.Forms.Button();
            this.m_textBox_CurrentZaxisPos = new System.Windows.Forms.TextBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_Btn_WriteFAxisStep_Minus = new System.Windows.Forms.Button();
            this.m_Btn_WriteFAxisStep_Plus = new System.Windows.Forms.Button();
            this.m_textBox_FAxisMoveDistance = new System.Windows.Forms.TextBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.m_Btn_ReadFaxisPos = new System.Windows.Forms.Button();
            this.m_textBox_CurrentFaxisPos = new System.Windows.Forms.TextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_Btn_WriteTAxisStep_Minus = new System.Windows.Forms.Button();
            this.m_Btn_WriteTAxisStep_Plus = new System.Windows.Forms.Button();
            this.m_textBox_TAxisMoveDistance = new System.Windows.Forms.TextBox();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.m_Btn_ReadTaxisPos = new System.Windows.Forms.Button();
            this.m_textBox_CurrentTaxisPos = new System.Windows.Forms.TextBox();
            this.m_Btn_Open = new System.Windows.Forms.Button();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.m_textBox_OperationMode = new System.Windows.Forms.TextBox();
            this.groupBox17 = new System.Windows.Forms.GroupBox();
            this.m_textBox_AxisMaxMove = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.m_textBox_StatusWord = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.m_textBox_RampLUT = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.m_comboBox_Axis_Selection = new System.Windows.Forms.ComboBox();
            this.m_textBox_FilterSpacing = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.m_Btn_ReadAxisInfo = new System.Windows.Forms.Button();
            this.m_textBox_currentPosition = new System.Windows.Forms.TextBox();
            this.m_textBox_StepSize = new System.Windows.Forms.TextBox();
            this.m_textBox_StepsPerRev = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.m_textBox_UnitsPerRev = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.groupBox14.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox15.SuspendLayout();
            this.groupBox16.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox17.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox13);
            this.groupBox1.Controls.Add(this.groupBox14);
            this.groupBox1.Location = new System.Drawing.Point(8, 56);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(207, 240);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "X Axis/Gripper_Clamp/Len X";
            // 
            // groupBox13
            // 
            this.groupBox13.Controls.Add(this.label4);
            this.groupBox13.Controls.Add(this.m_Btn_WriteXAxisStep_Minus);
            this.groupBox13.Controls.Add(this.m_Btn_WriteXAxisStep_Plus);
            this.groupBox13.Controls.Add(this.m_textBox_XAxisMoveDistance);
            this.groupBox13.Location = new System.Drawing.Point(23, 124);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Size = new System.Drawing.Size(160, 72);
            this.groupBox13.TabIndex = 8;
            this.groupBox13.TabStop = false;
            this.groupBox13.Text = "Move  from current position";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(96, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 23);
            this.label4.TabIndex = 3;
            this.label4.Text = "Microns";
            // 
            // m_Btn_WriteXAxisStep_Minus
            // 
            this.m_Btn_WriteXAxisStep_Minus.Location = new System.Drawing.Point(16, 40);
            this.m_Btn_WriteXAxisStep_Minus.Name = "m_Btn_WriteXAxisStep_Minus";
            this.m_Btn_WriteXAxisStep_Minus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteXAxisStep_Minus.TabIndex = 2;
            this.m_Btn_WriteXAxisStep_Minus.Text = "Write (-)";
            this.m_Btn_WriteXAxisStep_Minus.Click += new System.EventHandler(this.m_Btn_WriteXAxisStep_Minus_Click);
            // 
            // m_Btn_WriteXAxisStep_Plus
            // 
            this.m_Btn_WriteXAxisStep_Plus.Location = new System.Drawing.Point(96, 40);
            this.m_Btn_WriteXAxisStep_Plus.Name = "m_Btn_WriteXAxisStep_Plus";
            this.m_Btn_WriteXAxisStep_Plus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteXAxisStep_Plus.TabIndex = 1;
            this.m_Btn_WriteXAxisStep_Plus.Text = "Write (+)";
            this.m_Btn_WriteXAxisStep_Plus.Click += new System.EventHandler(this.m_Btn_WriteXAxisStep_Plus_Click);
            // 
            // m_textBox_XAxisMoveDistance
            // 
            this.m_textBox_XAxisMoveDistance.Location = new System.Drawing.Point(16, 16);
            this.m_textBox_XAxisMoveDistance.Name = "m_textBox_XAxisMoveDistance";
            this.m_textBox_XAxisMoveDistance.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_XAxisMoveDistance.TabIndex = 0;
            this.m_textBox_XAxisMoveDistance.Text = "10000";
            this.m_textBox_XAxisMoveDistance.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.m_Btn_ReadXaxisPos);
            this.groupBox14.Controls.Add(this.m_textBox_CurrentXaxisPos);
            this.groupBox14.Location = new System.Drawing.Point(23, 44);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(160, 48);
            this.groupBox14.TabIndex = 7;
            this.groupBox14.TabStop = false;
            this.groupBox14.Text = "Current X Axis Position";
            // 
            // m_Btn_ReadXaxisPos
            // 
            this.m_Btn_ReadXaxisPos.Location = new System.Drawing.Point(88, 16);
            this.m_Btn_ReadXaxisPos.Name = "m_Btn_ReadXaxisPos";
            this.m_Btn_ReadXaxisPos.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_ReadXaxisPos.TabIndex = 1;
            this.m_Btn_ReadXaxisPos.Text = "Read";
            this.m_Btn_ReadXaxisPos.Click += new System.EventHandler(this.m_Btn_ReadXaxisPos_Click);
            // 
            // m_textBox_CurrentXaxisPos
            // 
            this.m_textBox_CurrentXaxisPos.Location = new System.Drawing.Point(8, 16);
            this.m_textBox_CurrentXaxisPos.Name = "m_textBox_CurrentXaxisPos";
            this.m_textBox_CurrentXaxisPos.Size = new System.Drawing.Size(72, 20);
            this.m_textBox_CurrentXaxisPos.TabIndex = 0;
            this.m_textBox_CurrentXaxisPos.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.groupBox15);
            this.groupBox2.Controls.Add(this.groupBox16);
            this.groupBox2.Location = new System.Drawing.Point(275, 56);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(216, 240);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Y Axis/Gripper_Transfer/Len Y";
            // 
            // groupBox15
            // 
            this.groupBox15.Controls.Add(this.label5);
            this.groupBox15.Controls.Add(this.m_Btn_WriteYAxisStep_Minus);
            this.groupBox15.Controls.Add(this.m_Btn_WriteYAxisStep_Plus);
            this.groupBox15.Controls.Add(this.m_textBox_YAxisMoveDistance);
            this.groupBox15.Location = new System.Drawing.Point(25, 124);
            this.groupBox15.Name = "groupBox15";
            this.groupBox15.Size = new System.Drawing.Size(160, 72);
            this.groupBox15.TabIndex = 8;
            this.groupBox15.TabStop = false;
            this.groupBox15.Text = "Move  from current position";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(96, 16);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(48, 23);
            this.label5.TabIndex = 3;
            this.label5.Text = "Microns";
            // 
            // m_Btn_WriteYAxisStep_Minus
            // 
            this.m_Btn_WriteYAxisStep_Minus.Location = new System.Drawing.Point(16, 40);
            this.m_Btn_WriteYAxisStep_Minus.Name = "m_Btn_WriteYAxisStep_Minus";
            this.m_Btn_WriteYAxisStep_Minus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteYAxisStep_Minus.TabIndex = 2;
            this.m_Btn_WriteYAxisStep_Minus.Text = "Write (-)";
            this.m_Btn_WriteYAxisStep_Minus.Click += new System.EventHandler(this.m_Btn_WriteYAxisStep_Minus_Click);
            // 
            // m_Btn_WriteYAxisStep_Plus
            // 
            this.m_Btn_WriteYAxisStep_Plus.Location = new System.Drawing.Point(96, 40);
            this.m_Btn_WriteYAxisStep_Plus.Name = "m_Btn_WriteYAxisStep_Plus";
            this.m_Btn_WriteYAxisStep_Plus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteYAxisStep_Plus.TabIndex = 1;
            this.m_Btn_WriteYAxisStep_Plus.Text = "Write (+)";
            this.m_Btn_WriteYAxisStep_Plus.Click += new System.EventHandler(this.m_Btn_WriteYAxisStep_Plus_Click);
            // 
            // m_textBox_YAxisMoveDistance
            // 
            this.m_textBox_YAxisMoveDistance.Location = new System.Drawing.Point(16, 16);
            this.m_textBox_YAxisMoveDistance.Name = "m_textBox_YAxisMoveDistance";
            this.m_textBox_YAxisMoveDistance.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_YAxisMoveDistance.TabIndex = 0;
            this.m_textBox_YAxisMoveDistance.Text = "1000";
            this.m_textBox_YAxisMoveDistance.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox16
            // 
            this.groupBox16.Controls.Add(this.m_Btn_ReadYaxisPos);
            this.groupBox16.Controls.Add(this.m_textBox_CurrentYaxisPos);
            this.groupBox16.Location = new System.Drawing.Point(25, 44);
            this.groupBox16.Name = "groupBox16";
            this.groupBox16.Size = new System.Drawing.Size(160, 48);
            this.groupBox16.TabIndex = 7;
            this.groupBox16.TabStop = false;
            this.groupBox16.Text = "Current Y Axis Position";
            // 
            // m_Btn_ReadYaxisPos
            // 
            this.m_Btn_ReadYaxisPos.Location = new System.Drawing.Point(88, 16);
            this.m_Btn_ReadYaxisPos.Name = "m_Btn_ReadYaxisPos";
            this.m_Btn_ReadYaxisPos.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_ReadYaxisPos.TabIndex = 1;
            this.m_Btn_ReadYaxisPos.Text = "Read";
            this.m_Btn_ReadYaxisPos.Click += new System.EventHandler(this.m_Btn_ReadYaxisPos_Click);
            // 
            // m_textBox_CurrentYaxisPos
            // 
            this.m_textBox_CurrentYaxisPos.Location = new System.Drawing.Point(8, 16);
            this.m_textBox_CurrentYaxisPos.Name = "m_textBox_CurrentYaxisPos";
            this.m_textBox_CurrentYaxisPos.Size = new System.Drawing.Size(72, 20);
            this.m_textBox_CurrentYaxisPos.TabIndex = 0;
            this.m_textBox_CurrentYaxisPos.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.groupBox11);
            this.groupBox3.Controls.Add(this.groupBox12);
            this.groupBox3.Location = new System.Drawing.Point(551, 56);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(213, 240);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Z Axis/Z_Stage/Len Z";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.label3);
            this.groupBox11.Controls.Add(this.m_Btn_WriteZAxisStep_Minus);
            this.groupBox11.Controls.Add(this.m_Btn_WriteZAxisStep_Plus);
            this.groupBox11.Controls.Add(this.m_textBox_ZAxisMoveDistance);
            this.groupBox11.Location = new System.Drawing.Point(27, 124);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(160, 72);
            this.groupBox11.TabIndex = 6;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Move  from current position";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(96, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 23);
            this.label3.TabIndex = 3;
            this.label3.Text = "Microns";
            // 
            // m_Btn_WriteZAxisStep_Minus
            // 
            this.m_Btn_WriteZAxisStep_Minus.Location = new System.Drawing.Point(16, 40);
            this.m_Btn_WriteZAxisStep_Minus.Name = "m_Btn_WriteZAxisStep_Minus";
            this.m_Btn_WriteZAxisStep_Minus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteZAxisStep_Minus.TabIndex = 2;
            this.m_Btn_WriteZAxisStep_Minus.Text = "Write (-)";
            this.m_Btn_WriteZAxisStep_Minus.Click += new System.EventHandler(this.m_Btn_WriteZAxisStep_Minus_Click);
            // 
            // m_Btn_WriteZAxisStep_Plus
            // 
            this.m_Btn_WriteZAxisStep_Plus.Location = new System.Drawing.Point(96, 40);
            this.m_Btn_WriteZAxisStep_Plus.Name = "m_Btn_WriteZAxisStep_Plus";
            this.m_Btn_WriteZAxisStep_Plus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteZAxisStep_Plus.TabIndex = 1;
            this.m_Btn_WriteZAxisStep_Plus.Text = "Write (+)";
            this.m_Btn_WriteZAxisStep_Plus.Click += new System.EventHandler(this.m_Btn_WriteZAxisStep_Plus_Click);
            // 
            // m_textBox_ZAxisMoveDistance
            // 
            this.m_textBox_ZAxisMoveDistance.Location = new System.Drawing.Point(16, 16);
            this.m_textBox_ZAxisMoveDistance.Name = "m_textBox_ZAxisMoveDistance";
            this.m_textBox_ZAxisMoveDistance.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_ZAxisMoveDistance.TabIndex = 0;
            this.m_textBox_ZAxisMoveDistance.Text = "1000";
            this.m_textBox_ZAxisMoveDistance.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.m_Btn_ReadZaxisPos);
            this.groupBox12.Controls.Add(this.m_textBox_CurrentZaxisPos);
            this.groupBox12.Location = new System.Drawing.Point(27, 44);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(160, 48);
            this.groupBox12.TabIndex = 5;
            this.groupBox12.TabStop = false;
            this.groupBox12.Text = "Current Z Axis Position";
            // 
            // m_Btn_ReadZaxisPos
            // 
            this.m_Btn_ReadZaxisPos.Location = new System.Drawing.Point(88, 16);
            this.m_Btn_ReadZaxisPos.Name = "m_Btn_ReadZaxisPos";
            this.m_Btn_ReadZaxisPos.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_ReadZaxisPos.TabIndex = 1;
            this.m_Btn_ReadZaxisPos.Text = "Read";
            this.m_Btn_ReadZaxisPos.Click += new System.EventHandler(this.m_Btn_ReadZaxisPos_Click);
            // 
            // m_textBox_CurrentZaxisPos
            // 
            this.m_textBox_CurrentZaxisPos.Location = new System.Drawing.Point(8, 16);
            this.m_textBox_CurrentZaxisPos.Name = "m_textBox_CurrentZaxisPos";
            this.m_textBox_CurrentZaxisPos.Size = new System.Drawing.Size(72, 20);
            this.m_textBox_CurrentZaxisPos.TabIndex = 0;
            this.m_textBox_CurrentZaxisPos.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.groupBox8);
            this.groupBox4.Controls.Add(this.groupBox6);
            this.groupBox4.Location = new System.Drawing.Point(16, 328);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(199, 240);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "F Axis/Emission Filters Wheel";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.label1);
            this.groupBox8.Controls.Add(this.m_Btn_WriteFAxisStep_Minus);
            this.groupBox8.Controls.Add(this.m_Btn_WriteFAxisStep_Plus);
            this.groupBox8.Controls.Add(this.m_textBox_FAxisMoveDistance);
            this.groupBox8.Location = new System.Drawing.Point(23, 128);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(160, 72);
            this.groupBox8.TabIndex = 2;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Move  from current position";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(96, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "Microns";
            // 
            // m_Btn_WriteFAxisStep_Minus
            // 
            this.m_Btn_WriteFAxisStep_Minus.Location = new System.Drawing.Point(16, 40);
            this.m_Btn_WriteFAxisStep_Minus.Name = "m_Btn_WriteFAxisStep_Minus";
            this.m_Btn_WriteFAxisStep_Minus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteFAxisStep_Minus.TabIndex = 2;
            this.m_Btn_WriteFAxisStep_Minus.Text = "Write (-)";
            this.m_Btn_WriteFAxisStep_Minus.Click += new System.EventHandler(this.m_Btn_WriteFAxisStep_Minus_Click);
            // 
            // m_Btn_WriteFAxisStep_Plus
            // 
            this.m_Btn_WriteFAxisStep_Plus.Location = new System.Drawing.Point(96, 40);
            this.m_Btn_WriteFAxisStep_Plus.Name = "m_Btn_WriteFAxisStep_Plus";
            this.m_Btn_WriteFAxisStep_Plus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteFAxisStep_Plus.TabIndex = 1;
            this.m_Btn_WriteFAxisStep_Plus.Text = "Write (+)";
            this.m_Btn_WriteFAxisStep_Plus.Click += new System.EventHandler(this.m_Btn_WriteFAxisStep_Plus_Click);
            // 
            // m_textBox_FAxisMoveDistance
            // 
            this.m_textBox_FAxisMoveDistance.Location = new System.Drawing.Point(16, 16);
            this.m_textBox_FAxisMoveDistance.Name = "m_textBox_FAxisMoveDistance";
            this.m_textBox_FAxisMoveDistance.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_FAxisMoveDistance.TabIndex = 0;
            this.m_textBox_FAxisMoveDistance.Text = "1000";
            this.m_textBox_FAxisMoveDistance.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.m_Btn_ReadFaxisPos);
            this.groupBox6.Controls.Add(this.m_textBox_CurrentFaxisPos);
            this.groupBox6.Location = new System.Drawing.Point(23, 48);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(160, 48);
            this.groupBox6.TabIndex = 1;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Current F Axis Position";
            // 
            // m_Btn_ReadFaxisPos
            // 
            this.m_Btn_ReadFaxisPos.Location = new System.Drawing.Point(88, 16);
            this.m_Btn_ReadFaxisPos.Name = "m_Btn_ReadFaxisPos";
            this.m_Btn_ReadFaxisPos.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_ReadFaxisPos.TabIndex = 1;
            this.m_Btn_ReadFaxisPos.Text = "Read";
            this.m_Btn_ReadFaxisPos.Click += new System.EventHandler(this.m_Btn_ReadFaxisPos_Click);
            // 
            // m_textBox_CurrentFaxisPos
            // 
            this.m_textBox_CurrentFaxisPos.Location = new System.Drawing.Point(8, 16);
            this.m_textBox_CurrentFaxisPos.Name = "m_textBox_CurrentFaxisPos";
            this.m_textBox_CurrentFaxisPos.Size = new System.Drawing.Size(72, 20);
            this.m_textBox_CurrentFaxisPos.TabIndex = 0;
            this.m_textBox_CurrentFaxisPos.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.groupBox9);
            this.groupBox5.Controls.Add(this.groupBox10);
            this.groupBox5.Location = new System.Drawing.Point(276, 328);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(215, 240);
            this.groupBox5.TabIndex = 4;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "T Axis/5th Axis/Excitation Filters Wheel";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.label2);
            this.groupBox9.Controls.Add(this.m_Btn_WriteTAxisStep_Minus);
            this.groupBox9.Controls.Add(this.m_Btn_WriteTAxisStep_Plus);
            this.groupBox9.Controls.Add(this.m_textBox_TAxisMoveDistance);
            this.groupBox9.Location = new System.Drawing.Point(26, 124);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(160, 72);
            this.groupBox9.TabIndex = 4;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Move  from current position";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(96, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Microns";
            // 
            // m_Btn_WriteTAxisStep_Minus
            // 
            this.m_Btn_WriteTAxisStep_Minus.Location = new System.Drawing.Point(16, 40);
            this.m_Btn_WriteTAxisStep_Minus.Name = "m_Btn_WriteTAxisStep_Minus";
            this.m_Btn_WriteTAxisStep_Minus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteTAxisStep_Minus.TabIndex = 2;
            this.m_Btn_WriteTAxisStep_Minus.Text = "Write (-)";
            this.m_Btn_WriteTAxisStep_Minus.Click += new System.EventHandler(this.m_Btn_WriteTAxisStep_Minus_Click);
            // 
            // m_Btn_WriteTAxisStep_Plus
            // 
            this.m_Btn_WriteTAxisStep_Plus.Location = new System.Drawing.Point(96, 40);
            this.m_Btn_WriteTAxisStep_Plus.Name = "m_Btn_WriteTAxisStep_Plus";
            this.m_Btn_WriteTAxisStep_Plus.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_WriteTAxisStep_Plus.TabIndex = 1;
            this.m_Btn_WriteTAxisStep_Plus.Text = "Write (+)";
            this.m_Btn_WriteTAxisStep_Plus.Click += new System.EventHandler(this.m_Btn_WriteTAxisStep_Plus_Click);
            // 
            // m_textBox_TAxisMoveDistance
            // 
            this.m_textBox_TAxisMoveDistance.Location = new System.Drawing.Point(16, 16);
            this.m_textBox_TAxisMoveDistance.Name = "m_textBox_TAxisMoveDistance";
            this.m_textBox_TAxisMoveDistance.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_TAxisMoveDistance.TabIndex = 0;
            this.m_textBox_TAxisMoveDistance.Text = "1000";
            this.m_textBox_TAxisMoveDistance.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.m_Btn_ReadTaxisPos);
            this.groupBox10.Controls.Add(this.m_textBox_CurrentTaxisPos);
            this.groupBox10.Location = new System.Drawing.Point(26, 44);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(160, 48);
            this.groupBox10.TabIndex = 3;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Current T Axis Position";
            // 
            // m_Btn_ReadTaxisPos
            // 
            this.m_Btn_ReadTaxisPos.Location = new System.Drawing.Point(88, 16);
            this.m_Btn_ReadTaxisPos.Name = "m_Btn_ReadTaxisPos";
            this.m_Btn_ReadTaxisPos.Size = new System.Drawing.Size(56, 23);
            this.m_Btn_ReadTaxisPos.TabIndex = 1;
            this.m_Btn_ReadTaxisPos.Text = "Read";
            this.m_Btn_ReadTaxisPos.Click += new System.EventHandler(this.m_Btn_ReadTaxisPos_Click);
            // 
            // m_textBox_CurrentTaxisPos
            // 
            this.m_textBox_CurrentTaxisPos.Location = new System.Drawing.Point(8, 16);
            this.m_textBox_CurrentTaxisPos.Name = "m_textBox_CurrentTaxisPos";
            this.m_textBox_CurrentTaxisPos.Size = new System.Drawing.Size(72, 20);
            this.m_textBox_CurrentTaxisPos.TabIndex = 0;
            this.m_textBox_CurrentTaxisPos.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // m_Btn_Open
            // 
            this.m_Btn_Open.Location = new System.Drawing.Point(136, 16);
            this.m_Btn_Open.Name = "m_Btn_Open";
            this.m_Btn_Open.Size = new System.Drawing.Size(64, 32);
            this.m_Btn_Open.TabIndex = 5;
            this.m_Btn_Open.Text = "Open/Init";
            this.m_Btn_Open.Click += new System.EventHandler(this.m_Btn_Open_Click);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.m_textBox_OperationMode);
            this.groupBox7.Location = new System.Drawing.Point(16, 8);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(104, 40);
            this.groupBox7.TabIndex = 6;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Operation Mode";
            // 
            // m_textBox_OperationMode
            // 
            this.m_textBox_OperationMode.Location = new System.Drawing.Point(8, 16);
            this.m_textBox_OperationMode.Name = "m_textBox_OperationMode";
            this.m_textBox_OperationMode.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_OperationMode.TabIndex = 1;
            this.m_textBox_OperationMode.Text = "Unknown";
            // 
            // groupBox17
            // 
            this.groupBox17.Controls.Add(this.m_textBox_AxisMaxMove);
            this.groupBox17.Controls.Add(this.label13);
            this.groupBox17.Controls.Add(this.m_textBox_StatusWord);
            this.groupBox17.Controls.Add(this.label12);
            this.groupBox17.Controls.Add(this.m_textBox_RampLUT);
            this.groupBox17.Controls.Add(this.label11);
            this.groupBox17.Controls.Add(this.m_comboBox_Axis_Selection);
            this.groupBox17.Controls.Add(this.m_textBox_FilterSpacing);
            this.groupBox17.Controls.Add(this.label6);
            this.groupBox17.Controls.Add(this.label7);
            this.groupBox17.Controls.Add(this.m_Btn_ReadAxisInfo);
            this.groupBox17.Controls.Add(this.m_textBox_currentPosition);
            this.groupBox17.Controls.Add(this.m_textBox_StepSize);
            this.groupBox17.Controls.Add(this.m_textBox_StepsPerRev);
            this.groupBox17.Controls.Add(this.label8);
            this.groupBox17.Controls.Add(this.label9);
            this.groupBox17.Controls.Add(this.label10);
            this.groupBox17.Controls.Add(this.m_textBox_UnitsPerRev);
            this.groupBox17.Location = new System.Drawing.Point(522, 314);
            this.groupBox17.Name = "groupBox17";
            this.groupBox17.Size = new System.Drawing.Size(242, 248);
            this.groupBox17.TabIndex = 7;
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
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(16, 142);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(88, 16);
            this.label13.TabIndex = 15;
            this.label13.Text = "Max. Move";
            // 
            // m_textBox_StatusWord
            // 
            this.m_textBox_StatusWord.Location = new System.Drawing.Point(128, 114);
            this.m_textBox_StatusWord.Name = "m_textBox_StatusWord";
            this.m_textBox_StatusWord.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_StatusWord.TabIndex = 14;
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(16, 117);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(88, 16);
            this.label12.TabIndex = 13;
            this.label12.Text = "Status Word";
            // 
            // m_textBox_RampLUT
            // 
            this.m_textBox_RampLUT.Location = new System.Drawing.Point(128, 89);
            this.m_textBox_RampLUT.Name = "m_textBox_RampLUT";
            this.m_textBox_RampLUT.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_RampLUT.TabIndex = 12;
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(16, 94);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(88, 16);
            this.label11.TabIndex = 11;
            this.label11.Text = "Ramp LUT";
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
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(11, 194);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(112, 16);
            this.label6.TabIndex = 8;
            this.label6.Text = "Filter Spacing";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(11, 171);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(112, 16);
            this.label7.TabIndex = 7;
            this.label7.Text = "Units Per Revolution";
            // 
            // m_Btn_ReadAxisInfo
            // 
            this.m_Btn_ReadAxisInfo.Location = new System.Drawing.Point(126, 218);
            this.m_Btn_ReadAxisInfo.Name = "m_Btn_ReadAxisInfo";
            this.m_Btn_ReadAxisInfo.Size = new System.Drawing.Size(87, 23);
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
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(16, 69);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(88, 16);
            this.label8.TabIndex = 2;
            this.label8.Text = "Current Position";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(16, 44);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(64, 16);
            this.label9.TabIndex = 1;
            this.label9.Text = "Step Size";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(16, 21);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(88, 16);
            this.label10.TabIndex = 0;
            this.label10.Text = "StepsPerRev";
            // 
            // m_textBox_UnitsPerRev
            // 
            this.m_textBox_UnitsPerRev.Location = new System.Drawing.Point(128, 168);
            this.m_textBox_UnitsPerRev.Name = "m_textBox_UnitsPerRev";
            this.m_textBox_UnitsPerRev.Size = new System.Drawing.Size(80, 20);
            this.m_textBox_UnitsPerRev.TabIndex = 5;
            // 
            // Oasis4i_UserControl
            // 
            this.Controls.Add(this.groupBox17);
            this.Controls.Add(this.groupBox7);
            this.Controls.Add(this.m_Btn_Open);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "Oasis4i_UserControl";
            this.Size = new System.Drawing.Size(800, 600);
            this.Load += new System.EventHandler(this.Oasis4i_UserControl_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox13.ResumeLayout(false);
            this.groupBox13.PerformLayout();
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox15.ResumeLayout(false);
            this.groupBox15.PerformLayout();
            this.groupBox16.ResumeLayout(false);
            this.groupBox16.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.groupBox12.ResumeLayout(false);
            this.groupBox12.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox17.ResumeLayout(false);
            this.groupBox17.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region head gear drive function
        /// <summary>
        /// When selecting axis and press read-button, read the axis information from local variable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_Btn_ReadAxisInfo_Click(object sender, EventArgs e)
        {
            // Maps the combo position onto eAxisID by adding one: "X-Axis" at index 0 becomes 1,
            // and "F-Axis" at index 3 becomes 4. With no selection, SelectedIndex is -1, giving 0,
            // but the Load handler sets index 0 first.
            int selectedIndex = m_comboBox_Axis_Selection.SelectedIndex + 1;
            MotorStepsInfo axisInfo = new MotorStepsInfo();
            axisInfo.AxisID = (eAxisID)selectedIndex;
            // Every output field starts at -1, so any field GetMotorInfo does not set shows up as
            // -1 in its text box instead of an old value.
            axisInfo.dCalibratedUnitPerRev = -1;
            axisInfo.dFilterSpacing = -1;
            axisInfo.dCurrentPosition = -1;
            axisInfo.dStepSize = -1;
            axisInfo.iStepsPerRev = -1;
            axisInfo.siStatusWord = -1;
            axisInfo.iRampLUTIndex = -1;
            axisInfo.iAxisMaxMove = -1;

            // The struct is passed by ref, and the lines below read back whatever this call has
            // written into it.
            FunctionalMotionControlBaseClass.GetMotorInfo(ref axisInfo);
            m_textBox_StepsPerRev.Text = axisInfo.iStepsPerRev.ToString();
            m_textBox_StepSize.Text = axisInfo.dStepSize.ToString();
            m_textBox_currentPosition.Text = axisInfo.dCurrentPosition.ToString();
            m_textBox_RampLUT.Text = axisInfo.iRampLUTIndex.ToString();
            m_textBox_StatusWord.Text = axisInfo.siStatusWord.ToString();
            m_textBox_AxisMaxMove.Text = axisInfo.iAxisMaxMove.ToString();
            // Units per revolution and filter spacing are shown only for the two filter-wheel
            // axes. For every other axis both boxes are cleared, so values from an earlier filter
            // read do not linger.
            if (axisInfo.AxisID == eAxisID.EMISSION_FILTER || axisInfo.AxisID == eAxisID.EXCITATION_FILTER)
            {
                m_textBox_UnitsPerRev.Text = axisInfo.dCalibratedUnitPerRev.ToString();
                m_textBox_FilterSpacing.Text = axisInfo.dFilterSpacing.ToString();
            }
            else
            {
                m_textBox_UnitsPerRev.Text = "";
                m_textBox_FilterSpacing.Text = "";
            }
            
        }
       
        #endregion
        #region Open and Init 
        
        /// <summary>
        /// Runs once when the control loads. The motion card is selected before any button can be
        /// used, and the axis combo is given a valid selection so that Read on the Axis Info panel
        /// never sees index -1.
        /// </summary>
        private void Oasis4i_UserControl_Load(object sender, System.EventArgs e)
        {
            Oasis4i_Control.SelectMotionCard();
            m_comboBox_Axis_Selection.SelectedIndex = 0;
        }

        private void m_Btn_Open_Click(object sender, System.EventArgs e)
        {

            // A false result from InitMotionCard is reported as SIMULATION mode and true as
            // NORMAL. The text box is the only record of this result in the control.
            if (false == Oasis4i_Control.InitMotionCard())
            {
                m_textBox_OperationMode.Text = "SIMULATION";
            }
            else
            {
                m_textBox_OperationMode.Text = "NORMAL";
            }
        }
        #endregion  
        #region Emission Filter Functions
        private void m_Btn_ReadFaxisPos_Click(object sender, System.EventArgs e)
        {
            double dStep = 0;

            // The wrapper writes the position into dStep and returns 0 on success. Any other code
            // is logged as OASIS4i_HEAD_NOT_READY, and the box shows "ERROR" instead of a stale
            // number.
            int iRet = Wrappers.Oasis4i.OI_ReadF(ref dStep);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_NOT_READY, "Read F Axis Position Failed.");
                m_textBox_CurrentFaxisPos.Text = "ERROR";
                return;
            }
            else
            {
                m_textBox_CurrentFaxisPos.Text = dStep.ToString();
            }
        }

        /// <summary>
        /// Moves the F axis forward by the amount in the distance box, for example "1000" becomes
        /// OI_StepF(1000, 1).
        /// </summary>
        private void m_Btn_WriteFAxisStep_Plus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
           
            double dStep = System.Convert.ToDouble(m_textBox_FAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepF(dStep, 1);
            if ( iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE F Axis Position Failed.");
                return;
            }
            else
            {
                // Refreshes the position box by calling the read handler directly; it ignores its
                // sender and event arguments, so passing null is enough. A failed step skips this
                // refresh.
                m_Btn_ReadFaxisPos_Click(this, null);
            }
        }

        /// <summary>
        /// Mirror of the plus handler that negates the parsed distance, so "1000" becomes
        /// OI_StepF(-1000, 1). Entering a negative number here therefore moves in the positive
        /// direction.
        /// </summary>
        private void m_Btn_WriteFAxisStep_Minus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
            
            double dStep = System.Convert.ToDouble(m_textBox_FAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepF(-dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE F Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadFaxisPos_Click(this, null);
            }
        }

        #endregion
        #region Excitation Filter Functions

        /// <summary>
        /// Same read pattern as the F axis, but through OI_ReadT. The result goes to the T position
        /// box, or "ERROR" when the wrapper returns nonzero.
        /// </summary>
        private void m_Btn_ReadTaxisPos_Click(object sender, System.EventArgs e)
        {
            double dStep = 0;

            int iRet = Wrappers.Oasis4i.OI_ReadT(ref dStep);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_NOT_READY, "Read T Axis Position Failed.");
                m_textBox_CurrentTaxisPos.Text = "ERROR";
                return;
            }
            else
            {
                m_textBox_CurrentTaxisPos.Text = dStep.ToString();
            }
        }

        /// <summary>
        /// Steps the T axis by the parsed distance and then re-reads its position. A motion error
        /// is logged and leaves the position box unchanged.
        /// </summary>
        private void m_Btn_WriteTAxisStep_Plus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
            
            double dStep = System.Convert.ToDouble(m_textBox_TAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepT(dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE T Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadTaxisPos_Click(this, null);
            }
        }

        /// <summary>
        /// Negates the T distance before stepping, so the same box value drives both directions.
        /// </summary>
        private void m_Btn_WriteTAxisStep_Minus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
            
            double dStep = System.Convert.ToDouble(m_textBox_TAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepT(-dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE T Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadTaxisPos_Click(this, null);
            }
        }
        #endregion
        #region Z Axis Functions


        /// <summary>
        /// Reads only the Z position through OI_ReadZ. A nonzero return is logged and the box shows
        /// "ERROR".
        /// </summary>
        private void m_Btn_ReadZaxisPos_Click(object sender, System.EventArgs e)
        {
            double dStep = 0;

            int iRet = Wrappers.Oasis4i.OI_ReadZ(ref dStep);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_NOT_READY, "Read Z Axis Position Failed.");
                m_textBox_CurrentZaxisPos.Text = "ERROR";
                return;
            }
            else
            {
                m_textBox_CurrentZaxisPos.Text = dStep.ToString();
            }
        }

        /// <summary>
        /// The minus handler for Z is declared before the plus handler, but apart from the sign it
        /// does the same thing.
        /// </summary>
        private void m_Btn_WriteZAxisStep_Minus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
           
            double dStep = System.Convert.ToDouble(m_textBox_ZAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepZ(-dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE Z Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadZaxisPos_Click(this, null);
            }
        }

        private void m_Btn_WriteZAxisStep_Plus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
           
            double dStep = System.Convert.ToDouble(m_textBox_ZAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepZ(dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE Z Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadZaxisPos_Click(this, null);
            }
        }

        #endregion
        #region X Axis Functions
        /// <summary>
        /// OI_ReadXY always returns both coordinates. Only the X value is shown here, and the Y
        /// value is discarded.
        /// </summary>
        private void m_Btn_ReadXaxisPos_Click(object sender, System.EventArgs e)
        {
            double dXStep = 0;
            double dYStep = 0;

            // A failure of the combined XY read is logged as an X failure, even though Y was
            // requested in the same call.
            int iRet = Wrappers.Oasis4i.OI_ReadXY(ref dXStep, ref dYStep);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_NOT_READY, "Read X Axis Position Failed.");
                m_textBox_CurrentXaxisPos.Text = "ERROR";
                return;
            }
            else
            {
                m_textBox_CurrentXaxisPos.Text = dXStep.ToString();
            }
        }

        /// <summary>
        /// Sends -distance to OI_StepX and refreshes through the X read handler. The X distance box
        /// starts at "10000" rather than "1000", so the first default move is ten times larger than
        /// on the other axes.
        /// </summary>
        private void m_Btn_WriteXAxisStep_Minus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
            
            double dStep = System.Convert.ToDouble(m_textBox_XAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepX(-dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE X Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadXaxisPos_Click(this, null);
            }
        }

        /// <summary>
        /// Sends +distance to OI_StepX and, on a return of 0, re-reads X, which performs a full XY
        /// read.
        /// </summary>
        private void m_Btn_WriteXAxisStep_Plus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
            
            double dStep = System.Convert.ToDouble(m_textBox_XAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepX(dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE X Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadXaxisPos_Click(this, null);
            }
        }
        #endregion
        #region Y Axis Functions
        /// <summary>
        /// Performs the same OI_ReadXY call as the X handler but shows only the Y value, so
        /// refreshing Y also reads X without displaying it.
        /// </summary>
        private void m_Btn_ReadYaxisPos_Click(object sender, System.EventArgs e)
        {
            double dXStep = 0;
            double dYStep = 0;

            int iRet = Wrappers.Oasis4i.OI_ReadXY(ref dXStep, ref dYStep);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_NOT_READY, "Read Y Axis Position Failed.");
                m_textBox_CurrentYaxisPos.Text = "ERROR";
                return;
            }
            else
            {
                m_textBox_CurrentYaxisPos.Text = dYStep.ToString();
            }
        }

        /// <summary>
        /// Negates the Y distance before OI_StepY, and re-reads Y only when the wrapper returns 0.
        /// </summary>
        private void m_Btn_WriteYAxisStep_Minus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
            
            double dStep = System.Convert.ToDouble(m_textBox_YAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepY(-dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE Y Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadYaxisPos_Click(this, null);
            }
        }

        /// <summary>
        /// Steps Y forward by the parsed distance. As with every write handler, non-numeric text
        /// throws before any motion starts.
        /// </summary>
        private void m_Btn_WriteYAxisStep_Plus_Click(object sender, System.EventArgs e)
        {
            int iRet = -1;
           
            double dStep = System.Convert.ToDouble(m_textBox_YAxisMoveDistance.Text);
            iRet = Wrappers.Oasis4i.OI_StepY(dStep, 1);
            if (iRet != 0)
            {
                ErrorHandlingManager.ErrorLog(eAcqERROR.OASIS4i_HEAD_MOTION_ERROR, "WRITE Y Axis Position Failed.");
                return;
            }
            else
            {
                m_Btn_ReadYaxisPos_Click(this, null);
            }
        }
        #endregion
    }
}

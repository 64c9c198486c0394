/*
 * Collects timestamped log lines in a static text buffer and shows them in one shared log window,
 * which can also append each line to a file. A caller first constructs a LogBase or Log so the
 * static event gets its handler, then calls the static WriteLine(object). String arguments get a
 * timestamp, are added to LogMessage and are passed to FormLogManager.AppendMessage. AppendMessage
 * creates the single form on first use, moves the update onto the form's thread, and writes to a
 * file when the Log To File checkbox has set the static flag. Log_Old skips the event and writes
 * straight to its own buffer and the same form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Pelmemex.VelnoRia.Common;
namespace Pelmemex.VelnoRia.Logging
{
    public class LogBase
    {
        /// <summary>
        /// Shared by all instances and set by the first constructor only while still empty; the
        /// Save button offers it as the default file name.
        /// </summary>
        private static string m_strLogFileName = "";
        public static string LogFileName
        {
            get { return m_strLogFileName; }
            set { m_strLogFileName = value; }
        }

        private bool m_bLogToFile;
        public bool LogToFie
        {
            set { m_bLogToFile = value; }
            get { return m_bLogToFile; }
        }
        
        /// <summary>
        /// Holds every line written since start or since the last Clear; the Save dialog writes
        /// this text.
        /// </summary>
        private static string m_strLogMessage = "";
        public static string LogMessage
        {
            set { m_strLogMessage = value; }
            get { return m_strLogMessage; }
        }
        
        // Define a delegate
        private delegate void _LoggingAction(Object Obj1);
        // Define an event
        private static event _LoggingAction LoggingActionEvent;

        /// <summary>
        /// Ensures the handler is attached once for all instances; without it each new LogBase
        /// would add another handler, and every message would be written again per instance.
        /// </summary>
        private static bool m_bInited = false;

        public LogBase()
        {
            if (!m_bInited)
            {
                // In the constructor, assign actions (methods) to the event
                LoggingActionEvent += new LogBase._LoggingAction(LogBase_LoggingActionEvent);
                if (m_strLogFileName.Length == 0)
                {
                    // Built from the configured folder plus a composed name; skipped when
                    // LogFileName was already assigned.
                    LogFileName = XML_FILE_PATH.LogFilePathName + Utilities.ComposeFileName("Matrix", "Log", "txt", Utilities.eTimeStamp.DateTime);
                }
                m_bInited = true;
            }
        }

        private static void WriteLine(string strMsg)
        {
            // A message "Started" becomes "[" + date-time + "]Started\r\n", with no space after
            // the bracket.
            string strTemp = "[" + Utilities.GetDateTime() + "]" + strMsg + "\r\n";
            LogMessage += strTemp;
            FormLogManager.AppendMessage(strTemp);
        }
        // Handle the event
        void LogBase_LoggingActionEvent(Object Obj1)
        {
            // Only strings are written; an int or any other type falls to default and is dropped.
            // A null Obj1 throws here, because GetType is called on it.
            switch (Type.GetTypeCode(Obj1.GetType()))
            {
                case TypeCode.String:
                    WriteLine((string)Obj1);
                    break;
                default:
                    break;
            }
        }
        // Helper function to make it easier to Raise the event
        public static void WriteLine(Object Obj1)
        {
            // When working with events you must always check for null
            if (LoggingActionEvent != null)
            {
                LoggingActionEvent(Obj1);
            }
        }
        
    }

    public class FormLogManager:Form
    {
        /// <summary>
        /// Target of LogToFile; the constructor sets a default, and checking Log To File replaces
        /// it with the text box value.
        /// </summary>
        private static string m_StrLogFileName ;
        public static string LogFileName
        {
            set { m_StrLogFileName = value; }
            get { return m_StrLogFileName; }
        }

        /// <summary>
        /// Static, so setting IsLogToFile before the form loads makes Load lock file logging on.
        /// </summary>
        private static bool m_bLogToFile = false;
        public static bool IsLogToFile
        {
            set { m_bLogToFile = value; }
            get { return m_bLogToFile; }
        }
        
        static object syncLock = new object();
        static object instance;
        delegate void UpdataLogCallback(string strMsg);

        /// <summary>
        /// Double-checked lock, so only one form is ever built; it is created on whichever thread
        /// first calls this.
        /// </summary>
        public static FormLogManager GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new FormLogManager();
                    }
                }
            }
            return (FormLogManager)instance;
        }

        private System.Windows.Forms.Button m_Btn_Clear;
        private System.Windows.Forms.Button m_Btn_Save;
        private System.Windows.Forms.SaveFileDialog m_saveFileDialog;
        private Button button_BrowseFile;
        private TextBox textBox_LogFileName;
        private CheckBox checkBox_LogToFile;
        private System.Windows.Forms.RichTextBox m_RTB_Message;
        private System.ComponentModel.Container components;
        public FormLogManager()
        {
            InitializeComponent();
            m_StrLogFileName = XML_FILE_PATH.LogFilePathName;
            // Creates the log folder first, then the computer-name file name is appended to that
            // folder path.
            Directory.CreateDirectory(m_StrLogFileName);
            m_StrLogFileName = m_StrLogFileName + Utilities.ComposeFileName(SystemInformation.ComputerName, "", "Log", Utilities.eTimeStamp.DateTime);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.m_RTB_Message = new System.Windows.Forms.RichTextBox();
            this.m_Btn_Clear = new System.Windows.Forms.Button();
            this.m_Btn_Save = new System.Windows.Forms.Button();
            this.m_saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.button_BrowseFile = new System.Windows.Forms.Button();
            this.textBox_LogFileName = new System.Windows.Forms.TextBox();
            this.checkBox_LogToFile = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_RTB_Message
            // 
            this.m_RTB_Message.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255))))
                                                                        ,((int)(((byte)(255))))
                                                                        ,((int) (((byte)(192)))));;
            this.m_RTB_Message.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_RTB_Message.Location = new System.Drawing.Point(0, 2);
            this.m_RTB_Message.Name = "m_RTB_Message";
            this.m_RTB_Message.Size = new System.Drawing.Size(243, 338);
            this.m_RTB_Message.TabIndex = 0;
            this.m_RTB_Message.Text = "";
            // 
            // m_Btn_Clear
            // 
            this.m_Btn_Clear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_Btn_Clear.Location = new System.Drawing.Point(12, 391);
            this.m_Btn_Clear.Name = "m_Btn_Clear";
            this.m_Btn_Clear.Size = new System.Drawing.Size(75, 23);
            this.m_Btn_Clear.TabIndex = 1;
            this.m_Btn_Clear.Text = "Clear";
            this.m_Btn_Clear.Click += new System.EventHandler(this.m_Btn_Clear_Click);
            // 
            // m_Btn_Save
            // 
            this.m_Btn_Save.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_Btn_Save.Location = new System.Drawing.Point(158, 391);
            this.m_Btn_Save.Name = "m_Btn_Save";
            this.m_Btn_Save.Size = new System.Drawing.Size(75, 23);
            this.m_Btn_Save.TabIndex = 2;
            this.m_Btn_Save.Text = "Save";
            this.m_Btn_Save.Click += new System.EventHandler(this.m_Btn_Save_Click);
            // 
            // m_saveFileDialog
            // 
            this.m_saveFileDialog.DefaultExt = "txt";
            this.m_saveFileDialog.Filter = "Log files|*.log|All files|*.*";
            this.m_saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.SaveLogFile);
            // 
            // button_BrowseFile
            // 
            this.button_BrowseFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_BrowseFile.Location = new System.Drawing.Point(183, 341);
            this.button_BrowseFile.Name = "button_BrowseFile";
            this.button_BrowseFile.Size = new System.Drawing.Size(50, 23);
            this.button_BrowseFile.TabIndex = 5;
            this.button_BrowseFile.Text = "Browse";
            this.button_BrowseFile.Click += new System.EventHandler(this.button_BrowseFile_Click);
            // 
            // textBox_LogFileName
            // 
            this.textBox_LogFileName.Location = new System.Drawing.Point(12, 365);
            this.textBox_LogFileName.Name = "textBox_LogFileName";
            this.textBox_LogFileName.Size = new System.Drawing.Size(221, 20);
            this.textBox_LogFileName.TabIndex = 4;
            // 
            // checkBox_LogToFile
            // 
            this.checkBox_LogToFile.AutoSize = true;
            this.checkBox_LogToFile.Location = new System.Drawing.Point(12, 346);
            this.checkBox_LogToFile.Name = "checkBox_LogToFile";
            this.checkBox_LogToFile.Size = new System.Drawing.Size(79, 17);
            this.checkBox_LogToFile.TabIndex = 3;
            this.checkBox_LogToFile.Text = "Log To File";
            this.checkBox_LogToFile.UseVisualStyleBackColor = true;
            this.checkBox_LogToFile.CheckedChanged += new System.EventHandler(this.checkBox_LogToFile_CheckedChanged);
            // 
            // FormLogManager
            // 
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(245, 420);
            this.Controls.Add(this.button_BrowseFile);
            this.Controls.Add(this.textBox_LogFileName);
            this.Controls.Add(this.checkBox_LogToFile);
            this.Controls.Add(this.m_Btn_Save);
            this.Controls.Add(this.m_Btn_Clear);
            this.Controls.Add(this.m_RTB_Message);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FormLogManager";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Log";
            this.Resize += new System.EventHandler(this.FormLogManager_Resize);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLogManager_FormClosing);
            this.Load += new System.EventHandler(this.FormLogManager_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        public static void AppendMessage(string strMsg)
        {
            FormLogManager.GetSingleton().UpdateLog(strMsg);
        }
            
        /// <summary>
        /// Off the form's thread, the method re-runs itself through a blocking Invoke and returns,
        /// so the file write happens once, in the marshalled call. While hidden, lines are not
        /// shown and are not added later, though LogBase.LogMessage still keeps them.
        /// </summary>
        private void UpdateLog(string strMsg)
        {
            if (m_RTB_Message.InvokeRequired)
            {
                UpdataLogCallback callback = new UpdataLogCallback(this.UpdateLog);
                this.Invoke(callback, new object[] { strMsg });
                return;
            }
            else
            {
                if (this.Visible)
                {
                    // Moving the caret to the end lets ScrollToCaret keep the newest line in view.
                    m_RTB_Message.Text += strMsg;
                    m_RTB_Message.Focus();
                    m_RTB_Message.SelectionStart = m_RTB_Message.Text.Length;
                    m_RTB_Message.ScrollToCaret();
                }
            }
            // Runs whether or not the window is visible.
            if (m_bLogToFile == true)
            {
                LogToFile(strMsg);
           }
        }

        private void LogToFile(string StrMsg)
        {
            FileStream fileStream;
            StreamWriter streamWriter;
            // Opens, writes and closes the file for each message; FileMode.Append creates the file
            // if it is missing.
            fileStream = new FileStream(m_StrLogFileName, FileMode.Append);
            streamWriter = new StreamWriter(fileStream);
            streamWriter.Write(StrMsg);
            streamWriter.Close();
            fileStream.Close();
        }

        

        private void m_Btn_Clear_Click(object sender, System.EventArgs e)
        {
            this.m_RTB_Message.Clear();
            // Also empties the shared buffer, so a later Save holds only newer lines.
            LogBase.LogMessage = "";
        }

        private void m_Btn_Save_Click(object sender, System.EventArgs e)
        {
            this.m_saveFileDialog.FileName = LogBase.LogFileName;
            // The actual write happens in SaveLogFile, which is attached to the dialog's FileOk
            // event.
            this.m_saveFileDialog.ShowDialog();
        }

        private void SaveLogFile(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FileStream fileStream;
            StreamWriter streamWriter;
            // FileMode.Create overwrites an existing file; WriteLine adds one more line break
            // after the buffer.
            fileStream = new FileStream(m_saveFileDialog.FileName, FileMode.Create);
            streamWriter = new StreamWriter(fileStream);
            streamWriter.WriteLine(LogBase.LogMessage);
            streamWriter.Close();
            fileStream.Close();

        }

        private void FormLogManager_Resize(object sender, System.EventArgs e)
        {
            int iWidth = this.ClientSize.Width;
           int iHeight = this.ClientSize.Height;
            // Only grows the text box when the window gets larger, leaving 35 pixels of height
            // below it; shrinking the window never shrinks the box.
            if (iWidth > m_RTB_Message.Width || iHeight > m_RTB_Message.Height)
            {
                m_RTB_Message.Width = iWidth;
                m_RTB_Message.Height = iHeight-35;
            }
        }

        private void FormLogManager_FormClosing(object sender, FormClosingEventArgs e)
        {
        }
        private void button_BrowseFile_Click(object sender, EventArgs e)
        {
            // FileOk is detached so picking a file here only chooses a name instead of saving the
            // log into it. If the dialog is cancelled, FileName still holds any earlier choice,
            // and that name is copied into the text box.
            m_saveFileDialog.FileOk -= new System.ComponentModel.CancelEventHandler(this.SaveLogFile);
            m_saveFileDialog.ShowDialog();
            m_saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.SaveLogFile);
            if (m_saveFileDialog.FileName.Length > 0)
            {
                this.textBox_LogFileName.Text = m_saveFileDialog.FileName;
            }
        }
        private void checkBox_LogToFile_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBox_LogToFile.Checked)
            {
                if (this.textBox_LogFileName.Text.Length == 0)
                {
                    // Unchecking raises CheckedChanged again, which runs the else branch and
                    // re-enables the buttons before the message appears.
                    this.checkBox_LogToFile.Checked = false;
                    MessageBox.Show("Please specify the Log file name first.");
                    return;
                }
                m_StrLogFileName = this.textBox_LogFileName.Text;
                m_bLogToFile = true;
                // The buttons stay disabled while logging to file, so the file name cannot be
                // changed or browsed mid-log.
                this.m_Btn_Clear.Enabled = false;
                this.m_Btn_Save.Enabled = false;
                this.button_BrowseFile.Enabled = false;

            }
            else
            {
                m_bLogToFile = false;
                this.m_Btn_Clear.Enabled = true;
                this.m_Btn_Save.Enabled = true;
                 this.button_BrowseFile.Enabled = true;
            }
        }

        private void FormLogManager_Load(object sender, EventArgs e)
        {
            // When file logging was switched on before the form loaded, the stored name is shown
            // and the checkbox is locked. Setting Checked raises CheckedChanged, which copies the
            // same name back and disables the buttons again.
            if (m_bLogToFile)
            {
                this.m_Btn_Clear.Enabled = false;
                this.m_Btn_Save.Enabled = false;
                this.button_BrowseFile.Enabled = false;

                this.textBox_LogFileName.Text = m_StrLogFileName;
                this.checkBox_LogToFile.Checked = true;
                checkBox_LogToFile.Enabled = false;
            }

        }
   }

    /// <summary>
    /// Adds nothing; constructing it runs the LogBase constructor, which hooks the logging event.
    /// </summary>
    public class Log : LogBase
    {
        public Log()
        {
            // constructor
        }
    }


    /// <summary>
    /// Keeps its own static buffer and file name, separate from LogBase. Its lines reach the
    /// window, but Save and Clear only use LogBase.LogMessage.
    /// </summary>
    public class Log_Old
    {
        private static string m_strLogFileName = "";
        public static string LogFileName
        {
            get { return m_strLogFileName; }
            set { m_strLogFileName = value; }
        }

        private bool m_bLogToFile;
        public bool LogToFie
        {
            set { m_bLogToFile = value; }
            get { return m_bLogToFile; }
        }

        private static string m_strLogMessage = "";
        public static string LogMessage
        {
            set { m_strLogMessage = value; }
            get { return m_strLogMessage; }
        }
        
        public Log_Old()
        {
            // constructor
            if (m_strLogFileName.Length == 0)
            {
                LogFileName = XML_FILE_PATH.LogFilePathName + Utilities.ComposeFileName("Matrix", "Log", "txt", Utilities.eTimeStamp.DateTime);
            }
        }
        /// <summary>
        /// Needs no instance and no event handler, and accepts only strings.
        /// </summary>
        public static void WriteLine(string strMsg)
        {
            string strTemp = "[" + Utilities.GetDateTime() + "]" + strMsg + "\r\n";
            LogMessage += strTemp;
            FormLogManager.AppendMessage(strTemp);
        }
    }

}

/*
 * Drives a serial-port barcode reader through two lazily created singletons:
 * Functional_Barcode_Control is the outward facade and Opticon_Barcode_Reader owns the SerialPort
 * and the command framing. Init must run before the other calls, because it is where the port
 * object is created from SystemConfigManager settings, opened and loaded with a fixed series of
 * setup commands. Every command goes out as one 0x1B byte, the ASCII command text, then one 0x0D
 * byte. A reading is taken from the port up to its CR, decoded and stripped to letters, digits and
 * underscore before the caller sees it. Releasing the facade singleton also drops the reader
 * singleton, but neither release closes the port; only CloseSerialPort or the reader's finalizer
 * does.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Pelmemex.VelnoRia.Systems;
using Logger;
using System.IO.Ports;
using System.Text.RegularExpressions;
using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;
using Pelmemex.VelnoRia.Systems.SystemDataTypes;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// Facade over the reader singleton; obtained only through GetSingleton, since its constructor
    /// is private.
    /// </summary>
    public class Functional_Barcode_Control
    {
        /// <summary>
        /// Guards both creation in GetSingleton and clearing in ReleaseSingleton; instance is kept
        /// as object and cast back on each GetSingleton.
        /// </summary>
        private static Object syncLock = new Object();
        private static object instance = null;
        public string BarcodeReadingString
        {
            get
            {
                return m_StrBarcodeReading;
            }
            set
            {
                m_StrBarcodeReading = value;
            }
        }
        /// <summary>
        /// Holds the last cleaned reading; starts empty and is overwritten by each successful
        /// GetBarcodeReading.
        /// </summary>
        private string m_StrBarcodeReading = "";
        private Opticon_Barcode_Reader ObjOpticon_Barcode_Reader;
        /// <summary>
        /// The reader reference is captured once here, so after
        /// Opticon_Barcode_Reader.ReleaseSingleton an existing facade keeps using the old reader
        /// object.
        /// </summary>
        private Functional_Barcode_Control()
        {
            ObjOpticon_Barcode_Reader = Opticon_Barcode_Reader.GetSingleton();
        }

        /// <summary>
        /// Returns true at once if the port is already open, without rereading settings or
        /// resending setup commands.
        /// </summary>
        public bool Init()
        {
            return ObjOpticon_Barcode_Reader.Init();
        }

        /// <summary>
        /// Returns false as soon as the chosen reader call fails; the reader logs which command
        /// failed.
        /// </summary>
        public bool EnableBarCodeReader(bool bEnable)
        {
            if (bEnable == true)
            {
                if (!ObjOpticon_Barcode_Reader.Enable())
                    return false;
            }
            else
            {
                if (!ObjOpticon_Barcode_Reader.Disable())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// First get how many bytes have been received
        /// </summary>
        /// <returns></returns>
        public String GetBarcodeReading()
        {
            // Null means nothing is waiting or Receive failed, while an empty string means a
            // reading arrived but held no kept characters.
            int iBytesReceived = GetNumOfBytesReceived();
            if (iBytesReceived == 0)
            {
                return null;
            }

            byte[] ReceivedData = new byte[iBytesReceived];
            // Receive replaces the array with one whole reading, up to the CR that ends it.
            if (!ObjOpticon_Barcode_Reader.Receive(ref ReceivedData))
                return null;

            // The bytes came from ASCII encoding, so any non-ASCII character is already a question
            // mark, which the filter below then removes; for example a received "AB-12 3" ends up
            // as "AB123".
            m_StrBarcodeReading = Encoding.UTF8.GetString(ReceivedData);
            // Only letters, digits and underscore are kept, so any framing bytes and separators
            // are removed.
            m_StrBarcodeReading = Regex.Replace(m_StrBarcodeReading, @"[^a-zA-Z0-9_]", string.Empty);

            return m_StrBarcodeReading;
        }


        private int GetNumOfBytesReceived()
        {
            return ObjOpticon_Barcode_Reader.GetNumOfBytesReceived();
        }

        /// <summary>
        /// Check whether the prefix matches the manufacture ID of any known chip
        /// </summary>
        /// <returns></returns>
        public bool CheckValidChipPrefix(String strChipIDPrefix)
        {
            // Walks the chips by setting the shared selected-chip index, so after the call the
            // selection is left on the matching chip, or on the last index when none matches.
            int iMaxNumOfChips = VelnoRiaChip.NumOfChips;
            for (int i = 0; i < iMaxNumOfChips; i++)
            {
                VelnoRiaChip.CurrentSelectedChipIndex = i;
                if (VelnoRiaChip.CurrestSelectedChip.IsMyManufactureID(strChipIDPrefix))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a singleton instance of this class.
        /// </summary>
        /// <returns>Functional_Barcode_Control:this class instance</returns>
        public static Functional_Barcode_Control GetSingleton()
        {
            // Double-checked lock.
            if (instance == null)
            {
                // The second null check inside the lock keeps two threads that both saw null from
                // building two instances.
                lock (syncLock)
                {                    
                    if (instance == null)
                    {
                        instance = new Functional_Barcode_Control();
                    }
                }
            }
            return (Functional_Barcode_Control)instance;
        }

        /// <summary>
        /// Delete singleton instance
        /// </summary>
        public static void ReleaseSingleton()
        {
            // Both references are dropped under this class's lock; the reader's open port is not
            // closed here.
            lock (syncLock)
            {
                instance = null;
                Opticon_Barcode_Reader.ReleaseSingleton();
            }
        }
    }

    /// <summary>
    /// Owns the serial port: Init opens and configures it, Send frames nothing itself and writes
    /// raw bytes, and Receive reads one CR-terminated reading at a time.
    /// </summary>
    class Opticon_Barcode_Reader
    {
        public class BarcodeCtrlByte
        {
            /// <summary>
            /// Framing bytes added by ComposeCommand around every command text; the strings below
            /// are the command texts and are public static fields, not constants.
            /// </summary>
            public static Byte Prefix = 0x1B;
            public static Byte Suffix = 0x0D;
            public static string EnableFactoryDefaultSettings = "U2";
            public static string AutoTriggerDisable = "+F";
            public static string MinVolumn = "T3";
            public static string TenMSBuzzer = "W4";
            public static string DisableAllCodes = "B0";
            public static string EnableCode128 = "B6";
            public static string NoQuietZone = "YN";
            public static string EnableTrigger = "S8";
            public static string SixSecondTriggerTimeout = "Y6";
            public static string SingleRead = "S0";
            public static string DecodeTwice = "X1";
            public static string TransmitSoftwareVersion = "Z1";
            public static string AutoTriggerEnable = "+I";
            public static string LaserAlwaysON = "S7";
            public static string LaserAlwaysOFF = "S8";
            public static string ActivateTrigger = "Z";
            public static string OneSecondTriggerTimeOut = "Y1";
            public static string IndefiniteTriggerTimeout = "YM";
        }

        /// <summary>
        /// Filled by GetBarcodeSerialPortSetting during Init.
        /// </summary>
        private BarcodeReaderSerialPortConfig m_SerialPortConfig;
        /// <summary>
        /// Null until Init gets past reading the configuration; Reset, Send, GetNumOfBytesReceived
        /// and Receive all dereference it.
        /// </summary>
        private SerialPort m_SerialPort;
        /// <summary>
        /// Holds the message of the last exception caught in Init, Send or Receive.
        /// </summary>
        private string m_StrErrorMsg;
        private static Object syncLock = new Object();
        private static Object instance = null;

        /// <summary>
        /// ErrorMsg
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return m_StrErrorMsg;
            }
            set
            {
                m_StrErrorMsg = value;
            }
        }
        /// <summary>
        /// Creates a singleton instance of this class.
        /// </summary>
        /// <returns>Opticon_Barcode_Reader:this class instance</returns>
        public static Opticon_Barcode_Reader GetSingleton()
        {
            // Same double-checked creation as the facade, with its own lock object.
            if (instance == null)
            {
                lock (syncLock)
                {                    
                    if (instance == null)
                    {
                        instance = new Opticon_Barcode_Reader();
                    }
                }
            }
            return (Opticon_Barcode_Reader)instance;
        }

        /// <summary>
        /// Delete singleton instance
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                // Only the reference is dropped; the port stays open until CloseSerialPort or the
                // finalizer runs.
                instance = null;
            }
        }

        public bool Init()
        {
            if (m_SerialPort != null)
            {
                if (m_SerialPort.IsOpen == true)
                    return true;
            }
            // This context is ended on each of the three return paths below, so any new exit must
            // end it too.
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("BarcodeReaderInitialization");
            SystemConfigManager ObjSystemConfigManager = SystemConfigManager.GetSingleton();
            // On failure the port is never created, so a later Send or Reset would find
            // m_SerialPort still null.
            if (ObjSystemConfigManager.GetBarcodeSerialPortSetting(ref m_SerialPortConfig) == false)
            {
                Logger.Log.AppendError("Unable to read barcode reader configuration");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return false;
            }
            try
            {
                // A fresh SerialPort is built on every attempt that reaches here, replacing any
                // earlier closed one.
                m_SerialPort = new SerialPort();
                m_SerialPort.PortName = m_SerialPortConfig.SerialPortName;
                m_SerialPort.BaudRate = m_SerialPortConfig.iBaudRate;
                m_SerialPort.DataBits = m_SerialPortConfig.iDataBits;
                m_SerialPort.StopBits = m_SerialPortConfig.StopBits;
                m_SerialPort.Parity = m_SerialPortConfig.Parity;
                m_SerialPort.Open();
                // The result of Reset is not checked, so Init returns true once the port opens
                // even if a setup command fails; those failures are only logged.
                Reset();
            }
            catch( Exception ex)
            {
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR, "Unable to initialize barcode reader serial port",
                    Logger.Log.FormatContent("Exception", ex.Message));
                ErrorMsg = ex.Message;
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return false;
            }
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            return true;
        }
        /// <summary>
        /// Reset
        /// </summary>
        /// <returns></returns>
        public bool Reset()
        {
            // Expects m_SerialPort to exist, so this runs only after Init has created it.
            if (m_SerialPort.IsOpen == false)
            {
                String strErrStringMsg = "Serial port is not opened. Please init first.";
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR, "Serial port is not open");
                return false;
            }
            if (SetBarcodeReaderToDefault() == false)
                return false;
            return true;
        }
        private bool SetBarcodeReaderToDefault()
        {
            // Ten commands go out in a fixed order starting with the factory-defaults one, each
            // followed by a 100 ms pause, so a full setup takes about one second; the first failed
            // send stops the sequence and returns false.
            Byte[] Cmd2Send = ComposeCommand(BarcodeCtrlByte.EnableFactoryDefaultSettings);
            string strErrMsg;
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.EnableFactoryDefaultSettings.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.AutoTriggerDisable);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.AutoTriggerDisable.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.MinVolumn);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.MinVolumn.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.TenMSBuzzer);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.TenMSBuzzer.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.DisableAllCodes);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.DisableAllCodes.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.EnableCode128);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.EnableCode128.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.NoQuietZone);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.NoQuietZone.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.EnableTrigger);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.EnableTrigger.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.SixSecondTriggerTimeout);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.SixSecondTriggerTimeout.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.SingleRead);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.SingleRead.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.DecodeTwice);
            if (Send(Cmd2Send) == false)
            {
                strErrMsg = "Set Barcode command error -> " + BarcodeCtrlByte.DecodeTwice.ToString();
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_COMMAND, strErrMsg);
                return false;
            }
            Thread.Sleep(100);
            // Reached only when all ten sends succeeded.
            return true;        
        }

        /// <summary>
        /// enable and activate the trigger.
        /// </summary>
        public bool Enable()
        {
            Logger.Log.Append("Enabling barcode reader");
            // Sends the indefinite timeout first, then after 100 ms the trigger command; a failure
            // of either returns false.
            Byte[] Cmd2Send = ComposeCommand(BarcodeCtrlByte.IndefiniteTriggerTimeout);
            if (Send(Cmd2Send) == false)
            {
                Logger.Log.AppendError("Could not make the trigger time out indefinite");
                return false;
            }
            Thread.Sleep(100);
            Cmd2Send = ComposeCommand(BarcodeCtrlByte.ActivateTrigger);
            if (Send(Cmd2Send) == false)
            {
                Logger.Log.AppendError("Could not activate the trigger");
                return false;
            }
            Logger.Log.Append("Barcode reader was enabled");
            return true;
        }
        /// <summary>
        /// disable and deactivate the trigger.
        /// </summary>
        public bool Disable()
        {
            Logger.Log.Append("Disabling barcode reader");
            // Sends only the one-second timeout command, with no separate trigger-off command.
            Byte[] Cmd2Send = ComposeCommand(BarcodeCtrlByte.OneSecondTriggerTimeOut);
            if (Send(Cmd2Send) == false)
            {
                Logger.Log.AppendError("Could not disable barcode reader");
                return false;
            }
            Logger.Log.Append("Barcode reader was disabled");
            return true;
        }

        /// <summary>
        /// Closes the port if the instance is collected while the port is still open.
        /// </summary>
        ~Opticon_Barcode_Reader()
        {
            CloseSerialPort();
        }

        public void CloseSerialPort()
        {
            // The null check lets this run even when Init never created a port.
            if (m_SerialPort != null && m_SerialPort.IsOpen)
                m_SerialPort.Close();
        }
        /// <summary>
        /// Pre-pend and Post-pend the suffix and prefix for each command
        /// </summary>
        /// <param name="strCmd"></param>
        /// <returns></returns>
        public Byte[] ComposeCommand(String strCmd)
        {
            // Two extra bytes for prefix and suffix; for example "U2" becomes the four bytes 0x1B,
            // 'U', '2', 0x0D.
            int iWholeCmdLength = strCmd.Length + 2;
            Byte[] Cmd2Send = new Byte[iWholeCmdLength];
            Cmd2Send[0] = BarcodeCtrlByte.Prefix;
            // ASCII encoding yields one byte per character, so the array length matches
            // strCmd.Length even for non-ASCII text, which becomes question marks.
            byte[] bOrgCmdArr = Encoding.ASCII.GetBytes(@strCmd.ToCharArray());
            int i;
            for (i = 1; i <= strCmd.Length; i++)
            {
                Cmd2Send[i] = bOrgCmdArr[i - 1];
            }
            // After the loop i equals strCmd.Length + 1, the last slot of the array.
            Cmd2Send[i] = BarcodeCtrlByte.Suffix;
            return Cmd2Send;
        }
        /// <summary>
        /// Sending message to barcode reader by using serial port
        /// </summary>
        /// <param name="BarCodeCommand"></param>
        /// <returns></returns>
        public bool Send(Byte[] BarCodeCommand)
        {
            // A closed port is logged and reported as false rather than thrown.
            if (m_SerialPort.IsOpen == false)
            {
                String strErrStringMsg = "Serial port is not opened. Send command is aborted."; 
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR, "Unable to send command because serial port is closed");
                return false;
            }
            try
            {
                // Any exception from Write is caught, logged and stored in ErrorMsg, and the
                // caller gets false.
                m_SerialPort.Write(BarCodeCommand, 0, BarCodeCommand.Length);
            }
            catch (Exception ex)
            {
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_SEND, "Unable to send command to barcode reader",
                    Logger.Log.FormatContent("Exception", ex.Message));
                ErrorMsg = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// First get how many bytes have been received
        /// </summary>
        /// <returns></returns>
        public int GetNumOfBytesReceived()
        {
            // Counts all buffered bytes, which can include a reading whose CR has not arrived yet.
            return m_SerialPort.BytesToRead;
        }

        public bool Receive(ref Byte[] ReceivedData)
        {
            // With nothing buffered it returns false at once instead of waiting for data.
            if (m_SerialPort.BytesToRead < 1)
            {
                return false;
            }
            // Init never sets ReadTimeout, so it keeps the SerialPort default of infinite and
            // ReadTo blocks until a CR arrives; the catch handles failures such as a closed port.
            try
            {
                // A reading ends with CR: one still arriving is waited for, so it is not returned
                // in two parts. Bytes after the CR stay for the next call.
                ReceivedData = Encoding.ASCII.GetBytes(m_SerialPort.ReadTo("\r"));
            }
            catch (Exception ex)
            {
                Logger.Log.AppendError(eAcqERROR.ACQCTRLERR_FUNCTIONAL_CONTROL_ERROR_SEND, "Unable to receive data from barcode reader",
                    Logger.Log.FormatContent("Exception", ex.Message));
                ErrorMsg = ex.Message;
                return false;
            }
            return true;
        }

    }
}

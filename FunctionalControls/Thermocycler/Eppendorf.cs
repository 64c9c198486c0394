/*
 * Drives a thermal cycler over a serial port using framed ASCII commands and converts temperatures
 * through calibration points read from the system configuration. The constructor loads the points.
 * Start must run before any command, because it fills the command-code dictionaries, opens the
 * port and selects the block sensor. A readback runs GetCommand, BuildGetCommand, ReadGetAnswer
 * and ParseGetAnswer in that order, while a write runs SetCommand and BuildSetCommand and then
 * judges one reply byte. ReadTemperature, SetTemperature and SetRamp wrap these calls in a retry
 * loop that resets the port and pauses between attempts.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;

using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Systems;

namespace FunctionalControls.Thermocycler
{
    public class Eppendorf : BaseThermalCycler
    {
        #region Eppendorf Calibration Members
        /// <summary>
        /// The member names double as configuration attribute names: ReadThermoCyclerData passes
        /// each member's ToString() to GetAttributeValue, so renaming a member changes the key that
        /// is looked up.
        /// </summary>
        public enum eThermoCyclerCalibrationXmlAttributes
        {
            iNumberOfCalibrations = 0,      // Specified as int in eThermoCyclerCalibration
            InterpolationMethod,            // Used as a specialized string
            ExtrapolationMethod,            // Used as a specialized string
            // -->Calibration Attributes
            dDesign,                        // Tag passed must be a double & formatted with Calibration Number
            dActual,                        // Tag passed must be a double & formatted with Calibration Number
        };

        /// <summary>
        /// Calibration is suffixed with a 1-based index when it is used as an element name, so the
        /// first point lives under element "Calibration1".
        /// </summary>
        public enum eThermoCyclerCalibrationXmlElements
        {
            TemperatureCalibration = 0,
            // -->Requires Concatination of Count
            Calibration, // Prepend "Calibration" to string
        };
        /// <summary>
        /// Filled by ReadThermoCyclerData during construction; as a struct it starts with zero
        /// points and null arrays until a read succeeds.
        /// </summary>
        private Eppendorf._ThermoCyclerCalibration m_EppendorfThermoCyclerCalibration = new Eppendorf._ThermoCyclerCalibration();


        /// <summary>
        /// Parallel arrays: index i of dDesign and dActual form one calibration point, and both
        /// arrays are sized to the configured point count.
        /// </summary>
        public struct _TemperatureCalibration
        {
            public double[] dDesign;                 // Design temperature calibration value set #n
            public double[] dActual;                 // Actual temperature calibration value set #n
        };

        /// <summary>
        /// iNumberOfCalibrations is written last by ReadThermoCyclerData and decides whether the
        /// conversion methods use the arrays at all.
        /// </summary>
        public struct _ThermoCyclerCalibration
        {
            // Number of calibrations
            public int iNumberOfCalibrations;               // Allows flexibility in the array size...

            // Thermocycler
            public Eppendorf._TemperatureCalibration TemperatureCalibration;                 // Temperature

            /// <summary>
            /// Both methods are set from configuration to linear or spline and are passed unchanged
            /// to Utilities.GetApproximationAtX.
            /// </summary>
            public eApproximationMethod InterpolationMethod;  // Interpolation method for temperature calibration
            public eApproximationMethod ExtrapolationMethod;  // Extrapolation method for temperature calibration
        };

        #endregion
        #region Eppendorf
        /// <summary>
        /// Internal names for readback commands; Start maps each one to its three-character wire
        /// code in getCommandValues.
        /// </summary>
        private enum GetCommandType
        {
            GetTemperature = 0,
            GetError,
            GetVersion,
        }

        /// <summary>
        /// Internal names for write commands; Start maps each one to its three-character wire code
        /// in setCommandValues.
        /// </summary>
        private enum SetCommandType
        {
            SetBlockSensor = 0,
            SetTemperature,
            SetRamp, 
        }
       
        /// <summary>
        /// EOT opens every outgoing frame and ENQ ends a readback request. STX and ETX bracket the
        /// command text, and NAK as the reply to a write marks it as rejected.
        /// </summary>
        private static Byte EOT = 0x04;
        private static Byte ENQ = 0x05;
        static Byte STX = 0x02;
        static Byte ETX = 0x03;
        static Byte ACK = 0x06;
        static Byte NAK = 0x15;

        /// <summary>
        /// Address bytes sent right after EOT in every readback and write frame.
        /// </summary>
        private byte typeAddress = 0x23;
        private byte subAddress = 0x20;
        private byte blockSensorPointer = 0x00;

        /// <summary>
        /// Start creates the port and Stop sets it to null; the command methods use it without a
        /// null check, so Start must have succeeded first.
        /// </summary>
        private System.IO.Ports.SerialPort port;

        public System.IO.Ports.SerialPort Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// False before Start, after Stop sets the port to null, and after Abort closes the port
        /// while keeping the object.
        /// </summary>
        public override bool IsOpen
        {
            get { return port != null && port.IsOpen; }
        }

        // SetCommandCodes maybe changed form machine to machine
        private System.Collections.Generic.Dictionary<SetCommandType, string> setCommandValues =
            new System.Collections.Generic.Dictionary<SetCommandType, string>();

        // GetCommandCodes maybe changed form machine to machin
        private System.Collections.Generic.Dictionary<GetCommandType, string> getCommandValues =
            new System.Collections.Generic.Dictionary<GetCommandType, string>();

        /// <summary>
        /// Receive scratch space reused by ReadGetAnswer; a reply uses at most its first 15 bytes
        /// before they are copied out.
        /// </summary>
        private byte[] buffer = new byte[128];

        /// <summary>
        /// Attempt count for the retrying methods; those methods raise values below 1 to 1, so each
        /// command is tried at least once.
        /// </summary>
        private int numberOfRetry = 5;

        /// <summary>
        /// The result of ReadThermoCyclerData is ignored, so a failed read only logs and leaves
        /// zero points counted; the convert methods then pass temperatures through unchanged.
        /// </summary>
        public Eppendorf()
            : base()
        {
            ReadThermoCyclerData();
        }
       
        /// <summary>
        /// Opens the port. PortName specificies the port to use.
        /// </summary>
        public override bool Start()
        {
            // The Bank needs time to boot up.
            Thread.Sleep(5000);
            // Clearing first lets Start run again without Add throwing on duplicate keys. The
            // dictionaries must be filled before any frame is built, because the builders index
            // them by command type and ParseGetAnswer looks replies up by code.
            setCommandValues.Clear();
            getCommandValues.Clear();
            setCommandValues.Add(SetCommandType.SetBlockSensor, "200");
            getCommandValues.Add(GetCommandType.GetTemperature, "201");
            setCommandValues.Add(SetCommandType.SetTemperature, "020");
            getCommandValues.Add(GetCommandType.GetError, "013");
            getCommandValues.Add(GetCommandType.GetVersion, "001");
            setCommandValues.Add(SetCommandType.SetRamp, "021");
            Logger.Log.Append("Opening Eppendorf thermocycler communication on port " + this.PortName);
            // 9600 baud, even parity, 8 data bits and one stop bit.
            Port = new System.IO.Ports.SerialPort(PortName, 9600, Parity.Even, 8, StopBits.One);
            // The 5000 ms read timeout bounds each ReadByte while a reply is read; the 1000 ms
            // write timeout bounds each frame write.
            Port.ReadTimeout = 5000;
            Port.WriteTimeout = 1000;
            Port.Open();
            // Drops bytes already queued on either side so that the first reply read does not
            // start with stale data.
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();
            // Selects the block sensor before any temperature traffic.
            SetCommand(SetCommandType.SetBlockSensor, "0");
            // Returns true whenever no exception escapes; failures in Open or in the block-sensor
            // command propagate instead of producing false.
            return true;
        }
      
        /// <summary>
        /// Returns null rather than the base class's empty string, so callers must handle null.
        /// </summary>
        public override string GetVersion()
        {
            //Bank-n02 has no version command
            return null;
        }

        public override string GetError()
        {
            // Sent once with no retry; a timeout, framing error or command mismatch goes straight
            // to the caller.
            return GetCommand(GetCommandType.GetError);
        }

        public override void Stop()
        {
            // Afterwards Port is null, so any command, Abort or Reset throws
            // NullReferenceException until Start runs again.
            Logger.Log.Append("Closing thermocycler communication");
            Port.Close();
            Port.Dispose();
            Port = null;
        }

       
        public override void Abort()
        {
            // The port is closed but the object is kept, so IsOpen turns false; a later Start
            // builds a new SerialPort.
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();
            Port.Close();
        }
     
        public override void Reset()
        {
            // Called between retries so that the next attempt does not read bytes left over from
            // the failed exchange.
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();
        }

        public override void SetActive(bool bActive)
        {
        }

        public override decimal ReadTemperature()
        {

            // Up to numberOfRetry attempts are made. Each failure (timeout, bad frame, mismatched
            // command or unparsable number) is logged, the port is reset and the loop waits 350
            // ms. The failure on the last attempt is rethrown; with the default 5 that happens
            // when i is 4.
            int retries = Math.Max(numberOfRetry, 1);
            int i = 0;
            while (i < retries)
            {
                try
                {
                    string Result = GetCommand(GetCommandType.GetTemperature);
                    // Parsing with the invariant culture reads '.' as the decimal point under any
                    // system locale, so reply text "37.5" gives 37.5m.
                    return (decimal.Parse(Result, CultureInfo.InvariantCulture));
                }
                catch
                {
                    if (i == (retries - 1))
                    {
                        Logger.Log.AppendError("Too many communication retries on thermocycler");
                        throw;
                    }
                    else
                    {
                        Logger.Log.AppendError(string.Format("Retrying read temperature command on thermocycler. Retry #{0}", i));
                        this.Reset();
                        Thread.Sleep(350);
                        i++;
                        continue;
                    }
                }
            }
            // Reached only if the loop runs zero times, which Math.Max rules out; otherwise every
            // pass returns or rethrows.
            return 0;
        }

        public override void SetTemperature(decimal temp)
        {
            // Only 4.0 to 99.0 inclusive is accepted; out-of-range values throw before anything is
            // sent and are not retried.
            if (temp < 4.0m || temp > 99.0m)
                throw new ApplicationException("Invalid tempeature");

            int retries = Math.Max(numberOfRetry, 1);
            int i = 0;
            while(i < retries)
            {
                try
                {
                    // Sent with one decimal place and a '.' separator: 60m becomes "60.0" and
                    // 37.24m becomes "37.2".
                    SetCommand(SetCommandType.SetTemperature, temp.ToString("0.0", CultureInfo.InvariantCulture));
                    return;
                }
                catch
                {
                    if (i == (retries - 1))
                    {
                        Logger.Log.AppendError("Too many communication retries on thermocycler");
                        throw;
                    }
                    else
                    {
                        Logger.Log.AppendError(string.Format("Retrying set temperature command on thermocycler. Retry #{0}", i));
                        this.Reset();
                        Thread.Sleep(350);
                        i++;
                        continue;
                    }
                }
            }
        }

        public override int ReadTemperatureInterval()
        {
            //Bank returns in 0.9 seconds
            return 1000;
        }

        #region Calibration Methods
        /// <summary>
        /// Normalize the calibration to design temperature value
        /// </summary>
        /// <param name="actual_temperature">Actual (non normalized temperature)</param>
        /// <param name="design_temperature">Normalized design temperature</param>
        /// <returns>true or false </returns>
        public override bool ConvertDesignToActualTemperature(decimal design_temperature, ref decimal actual_temperature)
        {
            // The output starts as the input, so with fewer than two calibration points the design
            // value passes through unchanged and true is returned.
            actual_temperature = design_temperature;
            if (m_EppendorfThermoCyclerCalibration.iNumberOfCalibrations > 1)
            {
                double temp = 0;
                // The arrays are passed in the opposite order to ConvertActualToDesignTemperature
                // and the input is the design value, so the same point set is read in the other
                // direction. On failure the method returns false while actual_temperature still
                // holds the design value.
                if (Utilities.GetApproximationAtX(m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dActual,
                    m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dDesign,
                    m_EppendorfThermoCyclerCalibration.iNumberOfCalibrations,
                    m_EppendorfThermoCyclerCalibration.InterpolationMethod,
                    m_EppendorfThermoCyclerCalibration.ExtrapolationMethod,
                    (double)design_temperature,
                    ref temp))
                {
                    // Casting to decimal throws OverflowException if the result is NaN or lies
                    // outside the decimal range.
                    actual_temperature = (decimal)temp;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Calibrate the actual temperature to design values.
        /// </summary>
        /// <param name="actual_temperature">Actual (non normalized temperature)</param>
        /// <param name="design_temperature">Normalized design temperature</param>
        /// <returns>true or false </returns>
        /// <remarks>When called first time, temperature should be set as 0</remarks>
        public override bool ConvertActualToDesignTemperature(decimal actual_temperature, ref decimal design_temperature)
        {
            // At least two points are needed; with zero or one point the actual value is returned
            // unchanged as the design value, along with true.
            design_temperature = actual_temperature;

            // Both calibration should be there
            if (m_EppendorfThermoCyclerCalibration.iNumberOfCalibrations > 1)
            {
                double temp = 0;
                // The array order is dDesign then dActual, with the actual value as input. A false
                // result returns false with design_temperature still equal to the input.
                if (Utilities.GetApproximationAtX(m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dDesign,
                    m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dActual,
                    m_EppendorfThermoCyclerCalibration.iNumberOfCalibrations,
                    m_EppendorfThermoCyclerCalibration.InterpolationMethod,
                    m_EppendorfThermoCyclerCalibration.ExtrapolationMethod,
                    (double)actual_temperature,
                    ref temp))
                {
                    design_temperature = (decimal)temp;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Calibrate the maximum temperature according to calibrations.
        /// </summary>
        /// <param name="maxTCTemperature">The raw maximum allowable temperature</param>
        /// <returns>(double) the calibrated maximum temperature</returns>
        /// <remarks>When called first time, temperature should be set as 0</remarks>
        public override decimal GetMaxDesignTemperature(decimal maxTCTemperature)
        {
            // Unlike the convert methods there is no point-count guard and the result flag is
            // ignored, so without calibration points the limit passes through unchanged.
            double temp = (double)maxTCTemperature;

            // Same array order as ConvertActualToDesignTemperature, so the limit is treated as an
            // actual temperature and mapped to a design one. temp starts as the raw limit, which
            // is what comes back if the approximation leaves it untouched.
            Utilities.GetApproximationAtX(m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dDesign,
                m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dActual,
                m_EppendorfThermoCyclerCalibration.iNumberOfCalibrations,
                m_EppendorfThermoCyclerCalibration.InterpolationMethod,
                m_EppendorfThermoCyclerCalibration.ExtrapolationMethod,
                (double)maxTCTemperature,
                ref temp);

            return (decimal)temp;
        }

        /// <summary>
        /// Calibrate the minimum temperature according to calibrations.
        /// </summary>
        /// <param name="minTCTemperature">The raw minimum allowable temperature</param>
        /// <returns>(double) the calibrated minimum temperature</returns>
        /// <remarks>When called first time, temperature should be set as 0</remarks>
        public override decimal GetMinDesignTemperature(decimal minTCTemperature)
        {
            double temp = (double)minTCTemperature;

            // Mirrors GetMaxDesignTemperature: no point-count guard, the result flag is ignored
            // and the array order is the same.
            Utilities.GetApproximationAtX(m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dDesign,
                m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dActual,
                m_EppendorfThermoCyclerCalibration.iNumberOfCalibrations,
                m_EppendorfThermoCyclerCalibration.InterpolationMethod,
                m_EppendorfThermoCyclerCalibration.ExtrapolationMethod,
                (double)minTCTemperature,
                ref temp);

            return (decimal)temp;
        }
        #endregion

        public override void SetRamp(int ramp)
        {
            // Clamped to 1..10 before sending, so 0 becomes 1 and 15 becomes 10; the value is then
            // sent as plain integer text.
            ramp = Math.Max(1, Math.Min(ramp, 10));

            // Same retry scheme as SetTemperature: log, reset, 350 ms pause, and a rethrow after
            // the last attempt.
            int retries = Math.Max(numberOfRetry, 1);
            int i = 0;
            while (i < retries)
            {
                try
                {
                    SetCommand(SetCommandType.SetRamp, ramp.ToString());
                    return;
                }
                catch
                {
                    if (i == (retries - 1))
                    {
                        Logger.Log.AppendError("Too many communication retries on thermocycler");
                        throw;
                    }
                    else
                    {
                        Logger.Log.AppendError(string.Format("Retrying set ramp rate on thermocycler. Retry #{0}", i));
                        this.Reset();
                        Thread.Sleep(350);
                        i++;
                        continue;
                    }
                }
            }
        }
       
        /// <summary>
        /// Read the temperature calibration table, leaving its original state
        /// </summary>
        /// <returns>Boolean</returns>
        /// <remarks>None</remarks>
        private bool ReadThermoCyclerData()
        {
            // Each lookup failure below logs a hardware-failure error and returns false at once,
            // so later settings stay unread.
            SystemConfigManager system_config = SystemConfigManager.GetSingleton();

            // Holds the interpolation name and is later reused for the extrapolation name.
            string sTemperatureInterpolationMethod = "";

            // Temperature InterpolationMethod
            if (!system_config.GetAttributeValue(eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString(),
                eThermoCyclerCalibrationXmlAttributes.InterpolationMethod.ToString(),
                ref sTemperatureInterpolationMethod))
            {
                Logger.Log.AppendError(eAcqERROR.HARDWARE_FAILURE,
                    "Failed to retrieve " +
                    eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString() + "->" +
                    eThermoCyclerCalibrationXmlAttributes.InterpolationMethod.ToString());
                return false;
            }
            else
            {
                // The comparison is exact and case-sensitive against the enum member names, and
                // only the linear and spline names are accepted; anything else logs and aborts the
                // read.
                if (0 == string.Compare(sTemperatureInterpolationMethod, eApproximationMethod.eApprox_Linear.ToString()))
                    m_EppendorfThermoCyclerCalibration.InterpolationMethod = eApproximationMethod.eApprox_Linear;
                else if (0 == string.Compare(sTemperatureInterpolationMethod, eApproximationMethod.eApprox_Spline.ToString()))
                    m_EppendorfThermoCyclerCalibration.InterpolationMethod = eApproximationMethod.eApprox_Spline;
                else
                {
                    Logger.Log.AppendError(eAcqERROR.HARDWARE_FAILURE,
                        "Unknown InterpolationMethod in " +
                        eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString() + "->" +
                        eThermoCyclerCalibrationXmlAttributes.InterpolationMethod.ToString());
                    return false;
                }
            }

            // Temperature ExtrapolationMethod
            if (!system_config.GetAttributeValue(eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString(),
                eThermoCyclerCalibrationXmlAttributes.ExtrapolationMethod.ToString(),
                ref sTemperatureInterpolationMethod))
            {
                Logger.Log.AppendError(eAcqERROR.HARDWARE_FAILURE,
                    "Failed to retrieve " +
                    eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString() + "->" +
                    eThermoCyclerCalibrationXmlAttributes.ExtrapolationMethod.ToString());
                return false;
            }
            else
            {
                // The extrapolation name is held in the same reused string and is matched against
                // the same two names.
                if (0 == string.Compare(sTemperatureInterpolationMethod, eApproximationMethod.eApprox_Linear.ToString()))
                    m_EppendorfThermoCyclerCalibration.ExtrapolationMethod = eApproximationMethod.eApprox_Linear;
                else if (0 == string.Compare(sTemperatureInterpolationMethod, eApproximationMethod.eApprox_Spline.ToString()))
                    m_EppendorfThermoCyclerCalibration.ExtrapolationMethod = eApproximationMethod.eApprox_Spline;
                else
                {
                    Logger.Log.AppendError(eAcqERROR.HARDWARE_FAILURE,
                    "Unknown InterpolationMethod in " +
                        eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString() + "->" +
                        eThermoCyclerCalibrationXmlAttributes.ExtrapolationMethod.ToString());
                    return false;
                }
            }

            // Counts below 1 are rejected next. A count of 1 is stored, but the convert methods
            // apply calibration only when the count is above 1.
            int iNumberOfCalibrations = 0;
            // NumberOfCalibrations
            if (!system_config.GetAttributeValue(eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString(),
                eThermoCyclerCalibrationXmlAttributes.iNumberOfCalibrations.ToString(),
                ref iNumberOfCalibrations))
            {
                Logger.Log.AppendError(eAcqERROR.HARDWARE_FAILURE,
                    "Failed to retrieve " +
                    eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString() + "->" +
                    eThermoCyclerCalibrationXmlAttributes.iNumberOfCalibrations.ToString());
                return false;
            }

            if (iNumberOfCalibrations < 1)
            {
                Logger.Log.AppendError(eAcqERROR.HARDWARE_FAILURE,
                    "Failed to retrieve " +
                    eThermoCyclerCalibrationXmlElements.TemperatureCalibration.ToString() + "->" +
                    eThermoCyclerCalibrationXmlAttributes.iNumberOfCalibrations.ToString() +
                    " iNumberOfCalibrations = 0");
                return false;
            }

            // The count is stored only after every point was read, so an early return below
            // leaves no zero-filled entries counted and conversions pass temperatures through.
            m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dActual = new double[iNumberOfCalibrations];
            m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dDesign = new double[iNumberOfCalibrations];

            // Point i is read from element "Calibration" + (i + 1), so i = 0 reads Calibration1's
            // dDesign and dActual attributes; both are written into the arrays through ref.
            for (int i = 0; i < iNumberOfCalibrations; i++)
            {
                // Design temperature
                string Container = eThermoCyclerCalibrationXmlElements.Calibration.ToString() + (i + 1).ToString();
                if (!system_config.GetAttributeValue(Container,
                    eThermoCyclerCalibrationXmlAttributes.dDesign.ToString(),
                    ref m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dDesign[i]))
                {
                    Logger.Log.AppendError(eAcqERROR.HARDWARE_FAILURE,
                        "Failed to retrieve " + Container + "->" +
                        eThermoCyclerCalibrationXmlAttributes.dDesign.ToString());
                    return false;
                }

                // Actual temperature
                if (!system_config.GetAttributeValue(Container,
                    eThermoCyclerCalibrationXmlAttributes.dActual.ToString(),
                    ref m_EppendorfThermoCyclerCalibration.TemperatureCalibration.dActual[i]))
                {
                    Logger.Log.AppendError(eAcqERROR.HARDWARE_FAILURE,
                        "Failed to retrieve " + Container + "->" +
                        eThermoCyclerCalibrationXmlAttributes.dActual.ToString());
                    return false;
                }
            }
            m_EppendorfThermoCyclerCalibration.iNumberOfCalibrations = iNumberOfCalibrations;

            return true;
        }
        /// <summary>
        /// Gets a readback command from the system.
        /// </summary>
        /// <param name="commandType"></param>
        /// <returns></returns>
        private string GetCommand(GetCommandType commandType)
        {
            // Sends one request and blocks until a full reply arrives or a byte read times out. A
            // reply that carries a different command code throws a mismatch, which the retry loops
            // catch before they reset and resend.
            byte[] tempBuff = BuildGetCommand(commandType);
            Port.Write(tempBuff, 0, tempBuff.Length);

            byte[] tempAnswer = ReadGetAnswer();

            GetCommandType answerCommandType;
            string text;
            ParseGetAnswer(out answerCommandType, out text, tempAnswer);

            if (answerCommandType != commandType)
                throw new ApplicationException("Command Type mismatch");

            return text;
        }

        //    Sets a Command in the Eppendorf machine        
        private void SetCommand(SetCommandType commandType, string text)
        {
            byte[] tempBuff = BuildSetCommand(commandType, text);
            Port.Write(tempBuff, 0, tempBuff.Length);
            // ReadByte waits up to the 5000 ms ReadTimeout and throws TimeoutException if nothing
            // arrives. Only the first reply byte is checked, and only NAK counts as failure; any
            // other byte is taken as success.
            byte tempResult = (byte)Port.ReadByte();
          
            if (tempResult == NAK)
            {
                throw new ApplicationException("Set command NAK");
            }
        }
        private byte[] BuildSetCommand(SetCommandType commandType, string text)
        {
            // Layout: EOT, two address bytes, STX, three code characters, '=', the text, ETX and a
            // checksum, which is 10 fixed bytes plus the text. "60.0" for SetTemperature therefore
            // gives a 14-byte frame.
            byte[] tempBuff = new byte[10 + text.Length];
            tempBuff[0] = EOT;
            tempBuff[1] = typeAddress;
            tempBuff[2] = subAddress;
            tempBuff[3] = STX;
            string tempCommand = setCommandValues[commandType];
            // The code string must have at least three characters. Characters are cast to bytes
            // one at a time, keeping only their low 8 bits.
            tempBuff[4] = (byte)tempCommand[0];
            tempBuff[5] = (byte)tempCommand[1];
            tempBuff[6] = (byte)tempCommand[2];
            tempBuff[7] = (byte)('=');
            int tempBuffIndex = 8;
            for (int i = 0; i < text.Length; i++)
            {
                tempBuff[tempBuffIndex] = (byte)text[i];
                tempBuffIndex++;
            }
            tempBuff[tempBuffIndex] = ETX;
            tempBuffIndex++;
            // The checksum is the XOR of every byte from the first code character through ETX; the
            // addresses and STX are left out. For "020=60.0" it works out as
            // 0x30^0x32^0x30^0x3D^0x36^0x30^0x2E^0x30^0x03 = 0x14.
            byte CheckSum = tempBuff[4];
            for (int i = 5; i < tempBuffIndex; i++)
                CheckSum ^= tempBuff[i];
            tempBuff[tempBuffIndex] = CheckSum;

            tempBuffIndex++;

            if (tempBuffIndex != tempBuff.Length)
                throw new ApplicationException("Invalid Set command ");

            return tempBuff;
        }

        //    Gets a readback command from the Eppendorf machine.
        private byte[] BuildGetCommand(GetCommandType commandType)
        {
            // A readback request is a fixed 7 bytes: EOT, the two address bytes, the three code
            // characters and ENQ. Unlike write frames it has no STX, ETX or checksum.
            byte[] tempBuff = new byte[7];
            tempBuff[0] = EOT;
            tempBuff[1] = typeAddress;
            tempBuff[2] = subAddress;
            string tempCommand = getCommandValues[commandType];
            tempBuff[3] = (byte)tempCommand[0];
            tempBuff[4] = (byte)tempCommand[1];
            tempBuff[5] = (byte)tempCommand[2];
            tempBuff[6] = ENQ;

            return (tempBuff);
        }
        /// <summary>
        /// Expects STX, a three-character code, '=', the text, then ETX. The ETX search begins at
        /// index 6, so the text must be at least one byte long or the reply is rejected.
        /// </summary>
        private void ParseGetAnswer(out GetCommandType commandType, out string text, byte[] data)
        {
            //Check Stx
            if (data[0] != STX)
                throw new ApplicationException("First byte is not STX");

            //Check '='
            if (data[4] != '=')
                throw new ApplicationException("Fourth byte is not '='");

            //Check Etx
            int indexETX = -1;
            for (int i = 6; i < data.Length; i++)
            {
                if(data[i] == ETX)
                {
                    indexETX = i;
                    break;
                }
            }
            if (indexETX < 0)
                throw new ApplicationException("ETX byte was not found");                            
            
            // Bytes 1–3 are decoded and looked up by value in getCommandValues; a code with no
            // matching entry throws.
            string commandCode = Encoding.UTF8.GetString(data, 1, 3);
            bool found = false;
            commandType = GetCommandType.GetError;//we need to initialize as the compiler complains
            foreach (var pair in getCommandValues)
            {
                if (pair.Value == commandCode)
                {
                    commandType = pair.Key;
                    found = true;
                    break;
                }
            }
            if (!found)
                throw new ApplicationException(string.Format("Command type {0} is unknown", commandCode));
            
            // The length is indexETX - 5: with ETX at index 9, the text is the 4 bytes at indices
            // 5–8, such as "37.5".
            text = Encoding.UTF8.GetString(data, 5, indexETX - 5);           
        }
        /// <summary>
        /// Bytes before STX are discarded without counting. From STX on, each byte is stored
        /// through ETX, then the one byte after ETX is stored and the reply is returned. Because
        /// STX, code, '=', text, ETX and the trailing byte must fit in 15 stored bytes, reply text
        /// can be at most 8 characters. A line with no STX ends only through the read timeout.
        /// </summary>
        private byte[] ReadGetAnswer()
        {
            int bufferIndex = 0;
            bool STXReceived = false;
            bool ETXReceived = false;
            while (bufferIndex < 15)
            {
                byte tempByte = (byte)Port.ReadByte();
                if (!STXReceived && tempByte == STX)
                {
                    buffer[bufferIndex] = tempByte;
                    STXReceived = true;
                    bufferIndex++;
                }
                else if (STXReceived)
                {
                    buffer[bufferIndex] = tempByte;
                    bufferIndex++;
                    if (tempByte == ETX)
                    {
                        STXReceived = false;
                        ETXReceived = true;
                    }
                    else
                        continue;
                }
                else if (ETXReceived)
                {
                    buffer[bufferIndex] = tempByte;
                    bufferIndex++;
                    STXReceived = false;
                    ETXReceived = false;
                    byte[] result = new byte[bufferIndex];
                    Array.Copy(buffer, result, bufferIndex);
                    return result;
                }
            }
            // Reached when 15 bytes have been stored without completing the STX…ETX frame plus its
            // following byte.
            throw new ApplicationException("STX or ETX not received after 15 bytes");
        }
     
        #endregion
    }
}

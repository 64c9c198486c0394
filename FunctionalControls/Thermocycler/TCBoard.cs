using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Logger;
using FirmwareInterface;

namespace FunctionalControls.Thermocycler
{
    /// <summary>
    /// TCBoard
    /// </summary>
    public class TCBoard : MicrocontrollerDevice
    {
        #region constants

        // The new EEPROM location to store the serial number on TC boards
        public static int BoardSerialNumberEEPROMAddress = 56;

        // Flash EEPROM Locations
        public static int MagicNumberEEPROMAddress = 8;
        /// <summary>
        /// The same value is written as a literal in WriteMagicNumber and as the ramp-rate marker,
        /// so changing it here alone leaves those two out of step.
        /// </summary>
        public static UInt16 MagicNumber = 0x4731;
        public static int CurrentAdjustmentAddress = 20;
        public static int RampRateAdjustmentAddress = 28;

        // Lid Calibration
        public static int CalibrationStoredEEPROMAddress = 72;
        /// <summary>
        /// Marker word that IsCalibrationStored compares against; any other value, including an
        /// erased 0xFFFF, reads as "not stored".
        /// </summary>
        public static UInt16 CalibrationStoredNumber = 0x4839;
        public static int CalibrationCode1EEPROMAddress = 74;
        public static int CalibrationCode2EEPROMAddress = 76;
        /// <summary>
        /// Layout from here: the length word, then the 16-byte MD5 at +2 to +17, then the data
        /// words from +18 up.
        /// </summary>
        public static int CalibrationDataEEPROMAddress = 78;
        #endregion

        #region variables
        // Firmware interface classes
        MessageInterface serialInterface;
        /// <summary>
        /// Makes the board's interface from the configuration. Mono never raises
        /// SerialPort.DataReceived, so a test hands a stand-in board in here.
        /// </summary>
        public static Func<HardwareConfiguration, MessageInterface> CreateInterface =
            config => new SerialPortMessageInterface(config.BoardSerialPort, config.BoardSerialPortSpeed);
        HardwareConfiguration configuration;
        /// <summary>
        /// Stored Configuration
        /// </summary>
        public HardwareConfiguration Configuration { get { return configuration; } }
        #endregion

        #region Calibration Data Buffer

        /// <summary>
        /// Calibration Buffer
        /// </summary>
        public byte[] dataBuffer = new byte[2048];
        /// <summary>
        /// Once set by a save or load, later loads return dataBuffer without reading the EEPROM
        /// again.
        /// </summary>
        private bool dataBufferValid = false;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public TCBoard(HardwareConfiguration config)
        {
            // A null configuration is rejected before any serial interface is built, so the object
            // never exists half set up.
            if (config == null)
                throw new ArgumentNullException("TC configuration");
            configuration = config;

            serialInterface = CreateInterface(config);

            AddMessageInterface(serialInterface);
            Log.Append("Open serial port at " + config.BoardSerialPort + " with speed " + config.BoardSerialPortSpeed.ToString());

        }
        #endregion

        #region EERPOM routines

        //--------- Read_TC_Board_Serial_Number -----------

        // Read the ascii code for the Serial Number as a string
        // The routine should allow for any length string from the EEPROM from none
        // to 32 characers.
        public string ReadBoardSerialNumber()
        {
            UInt16 data = 0xffff;
            // addr counts bytes and steps by 2 for each 16-bit word, so 8 words give at most 16
            // characters.
            int addr = 0;
            int strptr = 0;
            byte b;
            byte[] bytestring = new byte[32];
            BeginEEPROM();
            while (addr < 16)
            {
                data = ReadEEPROM((UInt16)(addr + BoardSerialNumberEEPROMAddress));
                // The low byte is the first character. A 0x00 or 0xFF byte ends the string, so
                // both the zero terminator and erased memory stop the read.
                b = (byte)(data & 255);
                if ((b == 0) || (b == 255))
                {
                    break;
                }
                bytestring[strptr] = b;
                strptr++;
                b = (byte)(data >> 8);
                if ((b == 0) || (b == 255))
                {
                    break;
                }
                bytestring[strptr] = b;
                strptr++;
                addr += 2;
            }
            // GO back to the idle state
            EndEEPROM();
            // strptr can be zero, and then an empty string is returned.
            return System.Text.Encoding.ASCII.GetString(bytestring, 0, strptr);

        }	//--------- Read_TC_Board_Serial_Number -----------

        //--------- Write_TC_Board_Serial_Number -----------

        // Routine to write the ASCII characters for the Serial Number to the EEPROM
        // Is passed a pointer to SN as an argument.

        public void WriteBoardSerialNumber(string serialNumber)
        {
            // The 32-byte limit is larger than the 16 bytes the write loop stores, so a longer
            // string is truncated and then fails the read-back check below.
            if (System.Text.Encoding.ASCII.GetByteCount(serialNumber) > 32)
                throw new ArgumentOutOfRangeException("Serial Number", "Must be less than 32 ascii characters");
            byte[] ByteString = System.Text.Encoding.ASCII.GetBytes(serialNumber);
            ushort data = 0xffff;
            Int16 EEAddr = 0;
            int Bytepointer = 0;
            byte byte1, byte2;
            BeginEEPROM();
            // While were are still not done writing. Don't Write more than all of the space allowed
            while (EEAddr < 16)
            {
                // IF were are still passed the end of the string
                if (Bytepointer < ByteString.Length)
                {
                    // Read the next byte (we're doing two bytes per program cycle)
                    byte1 = ByteString[Bytepointer];
                    // Two characters are packed into each word, first in the low byte: "AB"
                    // becomes 0x4241.
                    Bytepointer++;
                    // If we have another byte then combine it 
                    if (Bytepointer < ByteString.Length)
                    {
                        // Take the next byte
                        byte2 = ByteString[Bytepointer];
                        // And combine it with the first to create one data word.
                        data = (UInt16)((byte2 * 256) + byte1);
                        // Write the new data location to EEProm
                        WriteEEPROM((UInt16)(EEAddr + BoardSerialNumberEEPROMAddress), data);
                        //Bump the string pointer
                        //and write another word
                        Bytepointer++;
                        EEAddr += 2;
                    }
                    else
                    {
                        // only had one byte in the string and we're done writing now
                        data = byte1;
                        // An odd length ends with a word whose high byte is 0, and that zero ends
                        // the string on read.
                        WriteEEPROM((UInt16)(EEAddr + BoardSerialNumberEEPROMAddress), data);
                        break;
                    }
                }
                else
                {
                    // Else we have at end of string and are writing zeros to get rid of the last of the bytes
                    data = 0;
                    // An even length gets a trailing zero word so that old characters after it are
                    // not read back.
                    WriteEEPROM((UInt16)(EEAddr + BoardSerialNumberEEPROMAddress), data);
                    break;
                }
            }
            // Return to idle
            EndEEPROM();
            // Verify the integrity of the serial number. allow for failure
            string sr = ReadBoardSerialNumber();
            // The read-back comparison is the only failure signal; no error is reported by the
            // writes themselves.
            if (sr != serialNumber) throw new MicrocontrollerDeviceException("Unable to write serial number - write and read operations do not match");

        }
        //--------- Write_TC_Board_Serial_Number -----------

        /// <summary>
        /// Read Magic Number
        /// </summary>
        /// <returns></returns>
        public UInt16 ReadMagicNumber()
        {
            BeginEEPROM();
            UInt16 rv = ReadEEPROM(MagicNumberEEPROMAddress);
            EndEEPROM();
            return rv;
        }

        /// <summary>
        /// Write Magic Number
        /// </summary>
        public void WriteMagicNumber()
        {
            BeginEEPROM();
            UInt16 data = 0x4731;
            WriteEEPROM(MagicNumberEEPROMAddress, data);
            EndEEPROM();
        }

        /// <summary>
        /// Write Magic Number
        /// </summary>
        public void WriteMagicNumber(UInt16 data)
        {
            BeginEEPROM();
            WriteEEPROM(MagicNumberEEPROMAddress, data);
            EndEEPROM();
        }

        /// <summary>
        /// Write Ramp Rate parameters
        /// </summary>
        public void WriteRampRateAdjustment(decimal heat_delta, decimal cool_delta)
        {
            BeginEEPROM();
            WriteEEPROM(RampRateAdjustmentAddress, 0x4731);
            // The delta is stored as 1000 + 1000*delta: 0.05 becomes 1050. The (UInt16) cast
            // truncates fractions below 0.001, and a value outside 0..65535 makes the decimal
            // conversion throw.
            WriteEEPROM(RampRateAdjustmentAddress + 2, (UInt16)(new decimal(1000) + (new decimal(1000) * heat_delta) ));
            WriteEEPROM(RampRateAdjustmentAddress + 4, (UInt16)(new decimal(1000) + (new decimal(1000) * cool_delta) ));
            EndEEPROM();
            SetRampRateDelta(heat_delta, cool_delta);
        }


        /// <summary>
        /// Read Ramp Rate parameters
        /// </summary>
        public void ReadRampRateAdjustment(ref decimal heat_delta, ref decimal cool_delta)
        {
            BeginEEPROM();

            // Both deltas stay 0 when the marker word is missing, so an unprogrammed board still
            // applies zero adjustment.
            heat_delta = 0;
            cool_delta = 0;
            if (ReadEEPROM(RampRateAdjustmentAddress) == 0x4731)
            {
                // This reverses the write encoding: 1050 gives (1050-1000)/1000 = 0.05.
                heat_delta = (ReadEEPROM(RampRateAdjustmentAddress + 2) - new decimal(1000)) / new decimal(1000);
                cool_delta = (ReadEEPROM(RampRateAdjustmentAddress + 4) - new decimal(1000)) / new decimal(1000);
            }
            SetRampRateDelta(heat_delta, cool_delta);

            EndEEPROM();
        }



        public void SetCalibrationStored()
        {
            BeginEEPROM();
            WriteEEPROM(CalibrationStoredEEPROMAddress, CalibrationStoredNumber);
            EndEEPROM();
        }

        public void ClearCalibrationStored()
        {
            BeginEEPROM();
            WriteEEPROM(CalibrationStoredEEPROMAddress, 0);
            EndEEPROM();
        }

        /// <summary>
        /// Check the flags for calibration.
        /// </summary>
        /// <returns></returns>
        public bool IsCalibrationStored()
        {
            BeginEEPROM();
            bool rv = (ReadEEPROM(CalibrationStoredEEPROMAddress) == CalibrationStoredNumber);
            EndEEPROM();
            return rv;
        }

        public bool IsSameCalibrationCode(UInt16 code1, UInt16 code2)
        {
            BeginEEPROM();
            UInt16 tmpCode1 = ReadEEPROM(CalibrationCode1EEPROMAddress);
            UInt16 tmpCode2 = ReadEEPROM(CalibrationCode2EEPROMAddress);
            EndEEPROM();
            return ((code1 == tmpCode1) && (code2 == tmpCode2));
        }

        public void SaveCalibrationCode(UInt16 code1, UInt16 code2)
        {
            BeginEEPROM();
            WriteEEPROM(CalibrationCode1EEPROMAddress, code1);
            WriteEEPROM(CalibrationCode2EEPROMAddress, code2);
            EndEEPROM();
        }

        public void SaveCalibrationStreamToEEPROM()
        {
            BeginEEPROM();
            // Determine the calibration file length
            // Normalize this to have it be an even number of locations.
            int length = dataBuffer.Length;
            // Four zero bytes of padding let tmp[k+1] be read safely when the length is odd.
            byte[] tmp = new byte[length + 4];
            for (int i = 0; i < length; i++)
                tmp[i] = dataBuffer[i];
            for (int i = length; i < (length + 4); i++)
                tmp[i] = 0;

            int k = 0;
            UInt16 data;
            // Data starts 18 bytes past the length word, after the 2-byte length and the 16-byte
            // checksum.
            Int16 addr = (Int16)(CalibrationDataEEPROMAddress + 18);
            data = 0;
            while (k < length)
            {
                // Our data structure is big endian
                data = (UInt16)(tmp[k] * 256 + tmp[k + 1]);
                WriteEEPROM(addr, data);
                k += 2;
                addr += 2;
            }

            // Write the data length
            data = (UInt16)length;
            // The length is stored unpadded. It is written after the data, so an interrupted save
            // leaves the old length and checksum to fail verification.
            WriteEEPROM(CalibrationDataEEPROMAddress, data);

            // Test it read it now.
            UInt16 LengthTest = ReadEEPROM(CalibrationDataEEPROMAddress);

            #region Write the Check Sum
            // We've got our count, write our check sum
            MD5 md5 = MD5.Create();
            // The checksum covers only the first length bytes and not the padding, matching the
            // verify and load paths.
            byte[] md5Sum = md5.ComputeHash(tmp, 0, length);

            for (int i = 0; i < 16; i += 2)
            {
                data = (UInt16)(md5Sum[i] * 256 + md5Sum[i + 1]);
                WriteEEPROM((UInt16)(CalibrationDataEEPROMAddress + 2 + i), data);
            }
            #endregion

            // dataBuffer is marked valid without reading it back, so later loads return this
            // buffer as it is.
            dataBufferValid = true;

            EndEEPROM();
        }

        public bool VerifyCalibrationStreamFromEEPROM()
        {
            BeginEEPROM();
            // Verify the CheckSum
            UInt16 data = 0xffff;
            data = ReadEEPROM(CalibrationDataEEPROMAddress);
            int length = data;

            // Checksum the data

            byte[] transmittedSum = new byte[16];
            for (int i = 0; i < 16; i += 2)
            {
                data = ReadEEPROM((UInt16)(CalibrationDataEEPROMAddress + 2 + i));
                transmittedSum[i] = (byte)(data >> 8);
                transmittedSum[i + 1] = (byte)(data & 255);
            }

            // The length comes from a 16-bit word, so it is never negative; the 10000 cap only
            // rejects some bad values.
            if ((length < 0) || (length > 10000))   // Some rediculous number
            {
                EndEEPROM();
                return false;
            }

            // The four extra bytes take in the last word when length is odd.
            byte[] buffer = new byte[length + 4];
            for (int i = 0; i < length; i += 2)
            {
                data = ReadEEPROM((UInt16)(CalibrationDataEEPROMAddress + 18 + i));
                buffer[i] = (byte)(data >> 8);
                buffer[i + 1] = (byte)(data & 255);
            }

            EndEEPROM();

            MD5 md5 = MD5.Create();
            byte[] CalcedSum = md5.ComputeHash(buffer, 0, length);

            bool rVal = true;
            // Every byte is compared even after a mismatch; the result is false if any byte
            // differs.
            for (int i = 0; i < 16; i++)
                if (transmittedSum[i] != CalcedSum[i])
                    rVal = false;


            return rVal;
        }

        public byte[] LoadCalibrationStreamFromEEPROM()
        {
            // The cached buffer is returned as is, including bytes past the stored length left
            // from earlier use.
            if (dataBufferValid == true)
                return dataBuffer;
            // Translate the calibration file from flash EEPROM fomat to file format
            BeginEEPROM();

            // Verify the CheckSum
            UInt16 data = 0xffff;
            data = ReadEEPROM(CalibrationDataEEPROMAddress);
            int length = data;

            // Checksum the data

            byte[] transmittedSum = new byte[16];
            for (int i = 0; i < 16; i += 2)
            {
                data = ReadEEPROM((UInt16)(CalibrationDataEEPROMAddress + 2 + i));
                transmittedSum[i] = (byte)(data >> 8);
                transmittedSum[i + 1] = (byte)(data & 255);
            }


            // There was a problem veryfing, throw the error so that it can be handled
            if ((length < 0) || (length > 10000) || (length > dataBuffer.Length))   // Some rediculous number
            {
                EndEEPROM();
                throw new MicrocontrollerDeviceException("Wrong data length or buffer too small");
            }
            byte[] buffer = new byte[length + 4];
            for (int i = 0; i < length; i += 2)
            {
                data = ReadEEPROM((UInt16)(CalibrationDataEEPROMAddress + 18 + i));
                buffer[i] = (byte)(data >> 8);
                buffer[i + 1] = (byte)(data & 255);
            }

            EndEEPROM();

            // The checksum is read here but never compared, so corrupted data is loaded without
            // error; call VerifyCalibrationStreamFromEEPROM first.
            for (int i = 0; i < length; i++)
                dataBuffer[i] = buffer[i];
            dataBufferValid = true;
            return dataBuffer;
        }

        #endregion

        #region Standard Query Routines
        public void StopBoot()
        {
        }
        public void Boot()
        {
            serialInterface.Open();
            // This reset differs from Reset(), which passes no argument.
            serialInterface.Reset(0x5f);
        }
        public void Stop()
        {
            serialInterface.Close();
            Cleanup();
        }
        public void Reset()
        {
            serialInterface.Reset();
        }

        public void Abort()
        {
            serialInterface.Reset();
            serialInterface.Close();
        }

        /// <summary>
        /// True when the serial port is open
        /// </summary>
        public bool IsOpen
        {
            // Null-safe, but it still depends on SerialPort not being null once the interface
            // exists.
            get { if (serialInterface == null) return false; return (serialInterface as SerialPortMessageInterface)?.SerialPort.IsOpen ?? true; }
        }
        #endregion
    }
}

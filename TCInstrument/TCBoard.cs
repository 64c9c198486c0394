/*
 * Reads and writes the thermocycler control board's EEPROM over a serial message interface: a
 * serial number, a calibrated marker, ramp-rate deltas, a calibration-stored flag with two code
 * words, and a calibration byte stream guarded by a length word and an MD5 hash. Each EEPROM
 * access in the class sits between BeginEEPROM and EndEEPROM from the MicrocontrollerDevice base.
 * The calibration stream passes through the public dataBuffer: callers fill it and call
 * SaveCalibrationStreamToEEPROM, or call LoadCalibrationStreamFromEEPROM, which reads the board,
 * checks the hash and copies the bytes in. dataBufferValid is shared by both as a cache flag, so
 * once set, later loads return the buffer without reading the board.
 */
namespace TCInstrument
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    using FirmwareInterface;

    /// <summary>
    /// Control board access; EEPROM addresses are byte offsets holding 16-bit words, so consecutive
    /// words are 2 apart.
    /// </summary>
    public class TCBoard : MicrocontrollerDevice
    {
        /// <summary>
        /// Word read and written by the magic-number methods; callers compare the read value with
        /// MagicNumber themselves.
        /// </summary>
        public static int MagicNumberEEPROMAddress = 8;

        // Hardcoded magic number that indicates that the board has been calibrated
        public static UInt16 MagicNumber = 0x4731;

        public static int CurrentAdjustmentAddress = 20;

        public static int RampRateAdjustmentAddress = 28;

        /// <summary>
        /// The serial number loops run i from 0 to 0x10 in steps of 2, so the serial area is the 8
        /// words at 56 to 70, ending before the calibration-stored flag at 72.
        /// </summary>
        public static int BoardSerialNumberEEPROMAddress = 56;

        /// <summary>
        /// Holds CalibrationStoredNumber when set and 0 when cleared; IsCalibrationStored counts
        /// any other value as not stored.
        /// </summary>
        public static int CalibrationStoredEEPROMAddress = 72;

        public static UInt16 CalibrationStoredNumber = 0x4839;

        /// <summary>
        /// The two code words at 74 and 76 are written and compared as a pair, matching the low and
        /// high halves that GetCode1 and GetCode2 produce.
        /// </summary>
        public static int CalibrationCode1EEPROMAddress = 74;

        public static int CalibrationCode2EEPROMAddress = 76;

        /// <summary>
        /// Start of the calibration block: the length word at 78, the MD5 words at 80 to 94, and
        /// the data from 96.
        /// </summary>
        public static int CalibrationDataEEPROMAddress = 78;

        private SerialPortMessageInterface serialInterface;

        private HardwareConfiguration configuration;

        public HardwareConfiguration Configuration
        {
            get { return this.configuration; }
        }

        /// <summary>
        /// Calibration byte image; saving and loading go through this buffer, and its full
        /// 2048-byte length is what gets saved.
        /// </summary>
        public byte[] dataBuffer = new byte[2048];

        /// <summary>
        /// Set after a save or a successful load, and never cleared here; while set,
        /// LoadCalibrationStreamFromEEPROM skips the board and returns dataBuffer.
        /// </summary>
        private bool dataBufferValid = false;

        public TCBoard(HardwareConfiguration config)
        {
            // Checked before the serial interface is built, since the port name and speed come
            // from config.
            if (config == null)
            {
                throw new ArgumentNullException("TC configuration");
            }

            this.configuration = config;
            this.serialInterface = new SerialPortMessageInterface(config.BoardSerialPort, config.BoardSerialPortSpeed);
            this.AddMessageInterface(this.serialInterface);
        }

        /// <summary>
        /// Reads up to 16 words (32 characters), low byte first, and stops at the first 0x00 or
        /// 0xFF byte.
        /// </summary>
        public string ReadBoardSerialNumber()
        {
            UInt16 data = 0xFFFF;
            int i = 0, j = 0;
            byte c;
            byte[] buffer = new byte[32];

            BeginEEPROM();
            // Eight iterations of two characters each, so at most 16 characters come back; a 0x00
            // or 0xFF byte ends the string early, and an erased word reading 0xFFFF gives an empty
            // string.
            for (i = 0; i < 0x10; i += 2)
            {
                data = ReadEEPROM((short) (i + BoardSerialNumberEEPROMAddress));
                c = (byte) (data & 0xFF);
                if (c == 0 || c == 0xFF)
                {
                    break;
                }
                buffer[j] = c;
                ++j;
                c = (byte) (data >> 8);
                if (c == 0 || c == 0xFF)
                {
                    break;
                }
                buffer[j] = c;
                ++j;
            }
            EndEEPROM();

            // Only the j bytes actually collected are decoded, so the unused tail of buffer is
            // ignored.
            return Encoding.ASCII.GetString(buffer, 0, j);
        }

        /// <summary>
        /// Packs two characters per word, low byte first; a trailing odd character or a zero word
        /// marks the end, so a 32-character serial has no terminator. The value is then read back
        /// and compared.
        /// </summary>
        public void WriteBoardSerialNumber(string serialNumber)
        {
            if (Encoding.ASCII.GetByteCount(serialNumber) > 32)
            {
                throw new ArgumentOutOfRangeException("Serial Number", "Must be less than 32 ascii characters");
            }
            byte[] buffer = Encoding.ASCII.GetBytes(serialNumber);
            UInt16 data = 0xFFFF;
            short i = 0;
            int j = 0;

            BeginEEPROM();
            // Worked trace for "ABC": 'A' and 'B' pack to ('B' << 8) + 'A' at 56, then 'C' alone
            // is written as the word at 58 and the loop stops. For "AB" the pair goes to 56 and a
            // zero word goes to 58; for an empty string a zero word goes to 56.
            while (i < 0x10)
            {
                if (j < buffer.Length)
                {
                    byte c = (byte) buffer[j];
                    ++j;
                    if (j < buffer.Length)
                    {
                        data = (UInt16) ((((UInt16) buffer[j]) << 8) + c);
                        WriteEEPROM((short) (i + BoardSerialNumberEEPROMAddress), data);
                        j++;
                        i += 2;
                    }
                    else
                    {
                        data = c;
                        WriteEEPROM((short) (i + BoardSerialNumberEEPROMAddress), data);
                        break;
                    }
                }
                else
                {
                    data = 0;
                    WriteEEPROM((short) (i + BoardSerialNumberEEPROMAddress), data);
                    break;
                }
            }
            EndEEPROM();

            // The read-back uses the same stop rules, so only a serial that survives packing,
            // termination and the 8-word limit compares equal.
            if (ReadBoardSerialNumber() != serialNumber)
            {
                throw new MicrocontrollerDeviceException(
                    "Unable to write serial number - write and read operations do not match");
            }
        }

        public UInt16 ReadMagicNumber()
        {
            UInt16 data = 0;
            BeginEEPROM();
            data = ReadEEPROM(MagicNumberEEPROMAddress);
            EndEEPROM();
            return data;
        }

        public void WriteMagicNumber()
        {
            UInt16 data = MagicNumber;
            BeginEEPROM();
            WriteEEPROM(MagicNumberEEPROMAddress, data);
            EndEEPROM();
        }

        public void WriteMagicNumber(UInt16 data)
        {
            BeginEEPROM();
            WriteEEPROM(MagicNumberEEPROMAddress, data);
            EndEEPROM();
        }


        /// <summary>
        /// Stored as a 0x4731 marker followed by 1000 + delta*1000; for example, a delta of 0.25 is
        /// stored as 1250. Deltas below -1 or above 64.535 overflow the 16-bit word.
        /// </summary>
        public void WriteRampRateAdjustment(decimal heat_delta, decimal cool_delta)
        {
            BeginEEPROM();
            // The marker goes in before the two values, so ReadRampRateAdjustment takes the values
            // only when the marker word matches.
            WriteEEPROM(RampRateAdjustmentAddress, 0x4731);
            // The decimal-to-UInt16 conversion drops the fraction, so a delta of 0.2505 gives
            // 1250.5 and is stored as 1250.
            WriteEEPROM(RampRateAdjustmentAddress + 2, (UInt16) (1000 + (heat_delta*1000)));
            WriteEEPROM(RampRateAdjustmentAddress + 4, (UInt16) (1000 + (cool_delta*1000)));
            EndEEPROM();

            // Passes the deltas just requested, not values read back from the EEPROM.
            SetRampRateDelta(heat_delta, cool_delta);
        }

        /// <summary>
        /// Without the marker both deltas are 0, and the board is updated with those zeros all the
        /// same.
        /// </summary>
        public void ReadRampRateAdjustment(ref decimal heat_delta, ref decimal cool_delta)
        {
            BeginEEPROM();
            heat_delta = 0;
            cool_delta = 0;
            if (ReadEEPROM(RampRateAdjustmentAddress) == 0x4731)
            {
                // Reverses the write encoding: a stored 1250 gives (1250 - 1000) / 1000 = 0.25,
                // and a stored 900 gives -0.1.
                heat_delta = ((decimal) ReadEEPROM(RampRateAdjustmentAddress + 2) - 1000.0M)/1000.0M;
                cool_delta = ((decimal) ReadEEPROM(RampRateAdjustmentAddress + 4) - 1000.0M)/1000.0M;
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

        public bool IsCalibrationStored()
        {
            bool isStored = false;

            BeginEEPROM();
            isStored = (ReadEEPROM(CalibrationStoredEEPROMAddress) == CalibrationStoredNumber);
            EndEEPROM();

            return isStored;
        }

        public bool IsSameCalibrationCode(UInt16 code1, UInt16 code2)
        {
            UInt16 calCode1, calCode2;

            BeginEEPROM();
            calCode1 = ReadEEPROM(CalibrationCode1EEPROMAddress);
            calCode2 = ReadEEPROM(CalibrationCode2EEPROMAddress);
            EndEEPROM();

            // Both words must match; a board holding only one of the two codes counts as a
            // different calibration.
            return code1 == calCode1 && code2 == calCode2;
        }

        public void SaveCalibrationCode(UInt16 code1, UInt16 code2)
        {
            BeginEEPROM();
            WriteEEPROM(CalibrationCode1EEPROMAddress, code1);
            WriteEEPROM(CalibrationCode2EEPROMAddress, code2);
            EndEEPROM();
        }

        /// <summary>
        /// Layout: length word at the base address, MD5 in the next 8 words, data from base+0x12,
        /// stored high byte first. The 4 padding bytes cover the pair read for an odd length.
        /// </summary>
        public void SaveCalibrationStreamToEEPROM()
        {
            int dataLength = dataBuffer.Length;
            // Four zero bytes follow the copy, so the pair t[j] and t[j + 1] never indexes past
            // the end.
            byte[] t = new byte[dataLength + 4];
            for (int i = 0; i < dataLength; ++i)
            {
                t[i] = dataBuffer[i];
            }
            for (int i = dataLength; i < dataLength + 4; ++i)
            {
                t[i] = 0;
            }

            int j = 0;
            // Data starts 0x12 bytes after the base: 2 for the length word plus 16 for the MD5.
            short addr = (short) (CalibrationDataEEPROMAddress + 0x12);
            UInt16 data = 0;
            BeginEEPROM();
            // With the 2048-byte buffer this writes 1024 words, first byte in the high half, at
            // addresses 96 up to 2142.
            while (j < dataLength)
            {
                data = (UInt16) (t[j]*256 + t[j + 1]);
                WriteEEPROM(addr, data);
                j += 2;
                addr += 2;
            }

            // write data length
            data = (UInt16) dataLength;
            WriteEEPROM(CalibrationDataEEPROMAddress, data);
            data = ReadEEPROM(CalibrationDataEEPROMAddress);

            using (MD5 hash = MD5.Create())
            {
                // The hash covers only the dataLength data bytes, not the padding, matching what
                // the load and verify methods hash.
                byte[] hashCode = hash.ComputeHash(t, 0, dataLength);

                for (int i = 0; i < 16; i += 2)
                {
                    // Each pair of hash bytes is stored high byte first, the same split the
                    // readers undo when they rebuild eepromMD5.
                    data = (UInt16) (hashCode[i]*256 + hashCode[i + 1]);
                    WriteEEPROM((short) (CalibrationDataEEPROMAddress + 2 + i), data);
                }
            }

            EndEEPROM();

            // Marked valid because dataBuffer now matches what was just written, so a later load
            // serves it without reading the board.
            dataBufferValid = true;
        }

        /// <summary>
        /// Checks the MD5 of the stored data without touching dataBuffer; lengths above 10000 are
        /// rejected.
        /// </summary>
        public bool VerifyCalibrationStreamFromEEPROM()
        {
            BeginEEPROM();
            UInt16 data = 0xFFFF;
            data = ReadEEPROM(CalibrationDataEEPROMAddress);
            int dataLength = data;
            byte[] eepromMD5 = new byte[16];
            for (int i = 0; i <= 14; i += 2)
            {
                data = ReadEEPROM((short) (CalibrationDataEEPROMAddress + 2 + i));
                eepromMD5[i] = (byte) (data >> 8);
                eepromMD5[i + 1] = (byte) data;
            }

            // Checked only after the length and hash words are read; an erased length word of
            // 0xFFFF, 65535, fails here and returns false.
            if (dataLength < 0 || dataLength > 0x2710)
            {
                EndEEPROM();
                return false;
            }

            // Four spare bytes take the second byte of the last pair when the length is odd; for a
            // length of 5 the loop reads words at i = 0, 2 and 4 and fills buffer[5], which the
            // hash then leaves out.
            byte[] buffer = new byte[dataLength + 4];
            for (int i = 0; i < dataLength; i += 2)
            {
                data = ReadEEPROM((short) (CalibrationDataEEPROMAddress + 0x12 + i));
                buffer[i] = (byte) (data >> 8);
                buffer[i + 1] = (byte) data;
            }
            EndEEPROM();

            using (MD5 hash = MD5.Create())
            {
                byte[] computedMD5 = hash.ComputeHash(buffer, 0, dataLength);
                bool isEqual = true;
                for (int i = 0; i < 16; i++)
                {
                    if (eepromMD5[i] != computedMD5[i])
                    {
                        isEqual = false;
                        break;
                    }
                }

                return isEqual;
            }
        }

        /// <summary>
        /// Returns the cached buffer once it is valid; otherwise reads it, checks it against the
        /// stored MD5 and copies it in, throwing on a bad length or a hash mismatch.
        /// </summary>
        public byte[] LoadCalibrationStreamFromEEPROM()
        {
            if (this.dataBufferValid)
            {
                return dataBuffer;
            }

            BeginEEPROM();
            UInt16 data = 0xFFFF;
            data = ReadEEPROM(CalibrationDataEEPROMAddress);
            int dataLength = data;
            byte[] eepromMD5 = new byte[16];
            for (int i = 0; i <= 14; i += 2)
            {
                data = ReadEEPROM((short) (CalibrationDataEEPROMAddress + 2 + i));
                eepromMD5[i] = (byte) (data >> 8);
                eepromMD5[i + 1] = (byte) data;
            }

            // Besides the 10000 limit, the stored length must fit dataBuffer, 2048 bytes here,
            // because the data is copied into it.
            if (dataLength < 0 || dataLength > 0x2710 || dataLength > this.dataBuffer.Length)
            {
                EndEEPROM();
                throw new MicrocontrollerDeviceException("Wrong data length or buffer too small");
            }

            byte[] buffer = new byte[dataLength + 4];
            for (int i = 0; i < dataLength; i += 2)
            {
                data = ReadEEPROM((short) (CalibrationDataEEPROMAddress + 0x12 + i));
                buffer[i] = (byte) (data >> 8);
                buffer[i + 1] = (byte) data;
            }
            EndEEPROM();

            using (MD5 hash = MD5.Create())
            {
                byte[] computedMD5 = hash.ComputeHash(buffer, 0, dataLength);
                bool isEqual = true;
                for (int i = 0; i < 0x10; i++)
                {
                    if (eepromMD5[i] != computedMD5[i])
                    {
                        isEqual = false;
                        break;
                    }
                }
                // On a mismatch dataBuffer is left as it was and dataBufferValid stays false, so
                // the next call reads the board again.
                if (!isEqual)
                {
                    throw new MicrocontrollerDeviceException("Wrong MD5 hash");
                }
            }

            // assign data to the buffer
            for (int i = 0; i < dataLength; ++i)
            {
                this.dataBuffer[i] = buffer[i];
            }
            this.dataBufferValid = true;

            return this.dataBuffer;
        }

        public void StopBoot()
        {
        }

        /// <summary>
        /// Opens the port and then resets the board; Reset's argument meaning is defined by
        /// SerialPortMessageInterface.
        /// </summary>
        public void Boot()
        {
            serialInterface.Open();
            serialInterface.Reset(95);
        }

        public void Shutdown()
        {
            // Closes the port that Boot opened.
            serialInterface.Close();
        }
    }
}

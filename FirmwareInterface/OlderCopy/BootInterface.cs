/*
 * Runs a serial bootloader protocol on top of byte-level transport methods. Those transport
 * methods are virtual no-ops here and do real I/O only when a subclass overrides them. The helpers
 * build on one another: WriteWord checks each byte's echo, WriteAddress sends two words, and
 * Program sends command headers that the device acknowledges with 0xFF, then reads framed replies
 * through ReadResponse after polling in WaitForResponse. ReadResponse keeps the last status byte
 * in lastResponseCode, which each failure passes into BootInterfaceCommandException. AutoBaudLock
 * leaves the read timeout at 2000, and that timeout applies to all later reads.
 */
namespace FirmwareInterface
{
    using System;
    using System.Threading;

    public class BootInterface
    {
        /// <summary>
        /// Success matches the 0x10 state byte that ReadResponse tests for; ReadResponse itself
        /// returns only Success, Error or CommunicationError.
        /// </summary>
        public enum BootCommandResponse
        {
            Success = 0x10,
            Error = 0x1,
            CommunicationError = 0x2,
            Continue = 0xFF,
        }

        /// <summary>
        /// Each value is sent as the single byte that follows the two header bytes in WriteCommand.
        /// </summary>
        public enum BootCommand
        {
            Prepare = 0xF0,
            Program = 0xF,
            Load = 0x33,
            ToggleTest = 0x85,
            Echo = 0x18,
        }

        /// <summary>
        /// Fourth byte of the last framed response. It is left unchanged when the header check
        /// fails, so it can still hold a value from an earlier reply.
        /// </summary>
        protected Byte lastResponseCode = 0;

        /// <summary>
        /// Percentage set by Program: 10 after Prepare, then rising to 100 as the blocks finish.
        /// </summary>
        public int Progress = 0;

        public BootInterface()
        {

        }

        public virtual void Boot(int mode)
        {

        }

        public virtual void Open()
        { }

        public virtual void Close()
        { }

        public virtual void Purge()
        { }

        public virtual void SetReadTimeout(int timeout)
        { }

        public virtual void WriteByte(byte c)
        { }

        public virtual byte ReadByte()
        { return 0; }

        public virtual bool  HasReceivedBytes()
        { return false; }

        /// <summary>
        /// Sends the low byte, then the high byte, and requires each to come back unchanged; for
        /// 0x1234 it writes 0x34, then 0x12.
        /// </summary>
        public void WriteWord(UInt16 word)
        {
            byte data = (byte)(word & 0xFF);
            WriteByte(data);
            if (ReadByte() != data)
            {
                throw new UnexceptedResponseException();
            }
            data = (byte)((word >> 8) & 0xFF);
            WriteByte(data);
            if (ReadByte() != data)
            {
                throw new UnexceptedResponseException();
            }
        }

        /// <summary>
        /// High half first: 0x12345678 goes out as the words 0x1234 and 0x5678, which is the bytes
        /// 0x34 0x12 0x78 0x56 on the wire.
        /// </summary>
        public void WriteAddress(UInt32 address)
        {
            UInt16 data = (UInt16)((address >> 16) & 0xFFFF);
            WriteWord(data);
            data = (UInt16)(address & 0xFFFF);
            WriteWord(data);
        }

        /// <summary>
        /// Repeats 0x61 under a 500 ms read timeout until the same byte is echoed back.
        /// </summary>
        public void AutoBaudLock()
        {
            int speedAttempts = 0;
            byte c = 0x61;

            SetReadTimeout(500);
            while (true)
            {
                // The counter rises before the check, so ten misses continue and the eleventh
                // throws, which gives at most eleven writes.
                ++speedAttempts;
                WriteByte(c);
                // Stays 0 when the read times out; 0 never equals 0x61, so a timeout counts as a
                // miss.
                byte response = 0;
                try
                {
                    response = ReadByte();
                }
                catch (TimeoutException)
                {
                }
                if (response != c)
                {
                    if (speedAttempts > 10)
                    {
                        throw new AutoBaudLockException();
                    }
                    continue;
                }
                break;
            }
            SetReadTimeout(2000);
        }

        /// <summary>
        /// Sends the fixed word 0x8AA, then eight 0x101 words, then the address, with every byte
        /// checked against its echo.
        /// </summary>
        public void WriteEntryAddress(UInt32 entryAddress)
        {
            WriteWord(0x8AA);
            for (int i = 0; i < 8; ++i)
            {
                WriteWord(0x101);
            }
            WriteAddress(entryAddress);
        }

        /// <summary>
        /// Streams the raw file bytes one at a time and throws on the first byte that does not come
        /// back unchanged.
        /// </summary>
        public void WriteBootHexFile(BootHexFile h)
        {
            Byte d;
            for (int i = 0; i < h.Data.Length; ++i)
            {
                d = h.Data[i];
                WriteByte(d);
                if (ReadByte() != d)
                {
                    throw new UnexceptedResponseException();
                }
            }
        }

        /// <summary>
        /// Expects a four-byte frame: 0x1F, 0x23, a state byte and a code byte. A bad header
        /// returns at once, leaving the rest of the frame unread.
        /// </summary>
        public virtual BootCommandResponse ReadResponse()
        {
            if (ReadByte() != 0x1F)
            {
                return BootCommandResponse.CommunicationError;
            }
            if (ReadByte() != 0x23)
            {
                return BootCommandResponse.CommunicationError;
            }
            byte commandState = ReadByte();
            lastResponseCode = ReadByte();
            // Only state 0x10 counts as success; any other state becomes Error, and the code byte
            // is kept for the exception.
            if (commandState == 0x10)
            {
                return BootCommandResponse.Success;
            }
            return BootCommandResponse.Error;
        }


        /// <summary>
        /// Unlike WriteWord, the device must answer with 0xFF here instead of echoing the byte.
        /// </summary>
        private void VerifiedWriteByte(Byte c)
        {
            WriteByte(c);
            if (ReadByte() != 0xFF)
            {
                throw new UnexceptedResponseException();
            }
        }

        public virtual void WriteCommand(BootCommand command)
        {
            VerifiedWriteByte(0x1F);
            VerifiedWriteByte(0x23);
            VerifiedWriteByte((Byte)command);
        }

        /// <summary>
        /// Only the low 16 bits of length are sent. Every element of data follows regardless of
        /// length, each word low byte first through WriteWord.
        /// </summary>
        public void WriteProgramBlock(UInt16[] data, UInt32 loadAddress, UInt32 length)
        {
            WriteWord((UInt16)(length));
            WriteAddress(loadAddress);
            for (int j = 0; j < data.Length; ++j)
            {
                WriteWord(data[j]);
            }
        }

        public void WriteEndProgramBlock()
        {
            WriteWord(0);
        }

        /// <summary>
        /// Pauses 500 ms after each block; after the last block, WriteEndProgramBlock sends a zero
        /// word.
        /// </summary>
        public void WriteHexFileProgram(HexFile file)
        {
            foreach (HexFileBlock DataBlock in file.Blocks)
            {
                WriteProgramBlock(DataBlock.Data, DataBlock.StartAddress, DataBlock.BlockLength);
                Thread.Sleep(500);
            }
            WriteEndProgramBlock();
        }

        /// <summary>
        /// Waits only for a first byte and consumes nothing. The clock is checked before each
        /// one-second sleep, so with a limit of 2 the throw comes at the check near 3 s.
        /// </summary>
        public void WaitForResponse(int maxTimeInSeconds)
        {
            DateTime now = System.DateTime.Now;

            while(true)
            {
                if(this.HasReceivedBytes())
                {
                    break;
                }
                else if((System.DateTime.Now - now).TotalSeconds > maxTimeInSeconds)
                {
                    throw new TimeoutBootInterfaceException();
                }
                Thread.Sleep(1000);
            }        
        }

        public void VerifyEcho()
        {
            WriteCommand(BootCommand.Echo);
            WaitForResponse(2);
            BootCommandResponse response = ReadResponse();
            if (response != BootCommandResponse.Success)
            {
                throw new BootInterfaceCommandException(response, lastResponseCode);
            }
        }

        public event EventHandler ProgramProgressUpdated;

        /// <summary>
        /// Runs Prepare with a 180 s wait, then for each block sends Load with its data and then
        /// Program. Each step is answered by a framed response, and any result other than success
        /// throws and ends the run.
        /// </summary>
        public void Program(HexFile file)
        {
            this.Progress = 0;
            int blockNumber = 0, totalBlockNumber = file.Blocks.Count;

            WriteCommand(BootCommand.Prepare);
            WaitForResponse(180);
            BootCommandResponse response = ReadResponse();
            if (response != BootCommandResponse.Success)
            {
                throw new BootInterfaceCommandException(response, lastResponseCode);
            }
            this.Progress = 10;
            // Handlers run synchronously on the calling thread before Program continues.
            if(this.ProgramProgressUpdated != null)
            {
                this.ProgramProgressUpdated(this, EventArgs.Empty);
            }

            foreach (HexFileBlock DataBlock in file.Blocks)
            {
                WriteCommand(BootCommand.Load);
                // The address goes out big-endian in four bytes, followed by the block length
                // big-endian in two bytes.
                VerifiedWriteByte((byte)((DataBlock.StartAddress >> 24) &0xFF));
                VerifiedWriteByte((byte)((DataBlock.StartAddress >> 16) & 0xFF));
                VerifiedWriteByte((byte)((DataBlock.StartAddress >> 8) & 0xFF));
                VerifiedWriteByte((byte)(DataBlock.StartAddress & 0xFF));
                VerifiedWriteByte((byte)((DataBlock.BlockLength >> 8) & 0xFF));
                VerifiedWriteByte((byte)(DataBlock.BlockLength & 0xFF));
                UInt16[] data = DataBlock.Data;
                // Reads BlockLength entries of Data, so Data must hold at least that many. Each
                // word goes high byte first, the opposite order from WriteWord.
                for (int j = 0; j < DataBlock.BlockLength; ++j)
                {
                    VerifiedWriteByte((byte)((data[j] >> 8) & 0xFF));
                    VerifiedWriteByte((byte)(data[j] & 0xFF));
                }
                // Four zero bytes close each Load before its response is awaited.
                UInt32 address = 0;
                VerifiedWriteByte((byte)((address >> 24) & 0xFF));
                VerifiedWriteByte((byte)((address >> 16) & 0xFF));
                VerifiedWriteByte((byte)((address >> 8) & 0xFF));
                VerifiedWriteByte((byte)(address & 0xFF));

                WaitForResponse(10);
                response = ReadResponse();
                if (response != BootCommandResponse.Success)
                {
                    throw new BootInterfaceCommandException(response, lastResponseCode);
                }
                WriteCommand(BootCommand.Program);
                WaitForResponse(60);
                response = ReadResponse();
                if (response != BootCommandResponse.Success)
                {
                    throw new BootInterfaceCommandException(response, lastResponseCode);
                }
                ++blockNumber;
                // Integer math: with 3 blocks, Progress goes 40, 70, 100. With no blocks the loop
                // never runs, so no division by zero occurs and Progress stays at 10.
                Progress = (10 + blockNumber * 90 / totalBlockNumber);
                if(this.ProgramProgressUpdated != null)
                {
                    this.ProgramProgressUpdated(this, EventArgs.Empty);
                }       
            }
        }

    }
}

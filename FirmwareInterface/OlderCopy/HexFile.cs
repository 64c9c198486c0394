/*
 * Reads two kinds of firmware image text into memory. BootHexFile.Load turns a plain byte listing
 * into a trimmed byte array, and it reuses HexFile.ParseByte to do so. HexFile.Load walks Intel
 * HEX records and groups their 16-bit words into HexFileBlock instances found or created by
 * GetBlock. While it reads, it widens StartAddress and EndAddress over every data record. The
 * constructor is private, so an instance only comes from Load.
 */
namespace FirmwareInterface
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    /// <summary>
    /// A raw byte image read as text of two hex digits per three characters; lines shorter than 3
    /// are skipped. The image can hold at most 512 KiB.
    /// </summary>
    public class BootHexFile
    {
        public Byte[] Data;

        public static BootHexFile Load(string path)
        {
            BootHexFile bootHexFile = new BootHexFile();
            // Fixed scratch buffer of 524288 bytes; a file with more bytes than that makes
            // data[counter] throw IndexOutOfRangeException.
            Byte[] data = new Byte[512 * 1024];
            int counter = 0;
            using (StreamReader sr = new StreamReader(path))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    if (line.Length >= 3)
                    {
                        // Each step reads characters i and i+1 and skips the separator at i+2, so
                        // "1A 2B" gives 0x1A and then 0x2B.
                        for (int i = 0; i < line.Length; i += 3)
                        {
                            data[counter] = (Byte)HexFile.ParseByte(line, i);
                            counter++;
                        }
                    }
                }
            }
            // Trims the result to the bytes actually read, so a file with no usable lines gives an
            // empty array.
            bootHexFile.Data = new Byte[counter];
            Array.Copy(data, bootHexFile.Data, counter);
            return bootHexFile;
        }
    }

    public class HexFile
    {
        public List<HexFileBlock> Blocks = new List<HexFileBlock>();

        public UInt32 StartAddress;
        public UInt32 EndAddress;

        private HexFile()
        {
            // Sentinels that let the first data record set both bounds through Math.Min and
            // Math.Max; a file without data records keeps these values.
            StartAddress = UInt32.MaxValue;
            EndAddress = 0;
        }

        /// <summary>
        /// No validation; non-hex characters yield meaningless values.
        /// </summary>
        public static UInt32 ParseHex(char c)
        {
            if(c >= '0' && c <='9')
            {
                return (UInt32)(c - '0');
            }
            c = char.ToLower(c);

            // Lowering maps 'A' to 'F' the same as 'a' to 'f'; for example 'C' becomes 'c', which
            // gives 2 + 10 = 12.
            return (UInt32)(c - 'a' + 10);
        }

        public static UInt32 ParseByte(string s, int position)
        {
            return ParseHex(s[position]) * 16 + ParseHex(s[position+1]);
        }

        public static UInt32 ParseUInt16(string s, int position)
        {
            // Shift binds tighter than '|', so this is (hi << 8) | lo; for example "1A2B" gives
            // 0x1A2B = 6699.
            return ParseByte(s, position) << 8 | ParseByte(s, position + 2);
        }

        public static UInt32 ParseUInt32(string s, int position)
        {
            return ParseByte(s, position) << 24 | ParseByte(s, position + 2) << 16 | ParseByte(s, position + 4) << 8 | ParseByte(s, position + 6);
        }

        /// <summary>
        /// Returns the first block that can take the address, otherwise appends a new block
        /// starting there.
        /// </summary>
        public HexFileBlock GetBlock(UInt32 address)
        {
            foreach (HexFileBlock hfb in this.Blocks)
            {
                if (hfb.CanContainsAddress(address))
                {
                    return hfb;
                }
            }

            HexFileBlock result = new HexFileBlock (address);
            this.Blocks.Add(result);

            return result;
        }

        /// <summary>
        /// Intel HEX parser; data is taken as big-endian 16-bit words, and type 4 sets the upper 16
        /// address bits. The checksum is not checked, and other record types throw.
        /// </summary>
        public static HexFile Load(string path)
        {

            HexFile hexFile = new HexFile();
            
            bool lastLine = false;
            UInt32 offset = 0;
            // One record's words; a two-digit byte count is at most 255, which is 127 words.
            UInt16[] data = new UInt16[256];
            using (StreamReader sr = new StreamReader(path))
            {
                while (!sr.EndOfStream && !lastLine)
                {
                    string line = sr.ReadLine();
                    // Lines that are empty or don't start with ':' are skipped.
                    if (!string.IsNullOrEmpty(line) && line[0] == ':')
                    {
                        // Record fields: byte count at index 1, 16-bit address at 3, record type
                        // at 7, data from 9.
                        UInt32 byteCount = ParseByte(line, 1);
                        UInt32 address = ParseUInt16(line, 3);
                        UInt32 command = ParseByte(line, 7);
                        // Bytes are paired big-endian, so "12" "34" gives 0x1234; with an odd
                        // count the last byte is not read.
                        for (int i = 0; i < byteCount / 2; i++)
                        {
                            data[i] = (UInt16)(ParseByte(line, 9 + i * 4) * 256 + ParseByte(line, 9 + i * 4 + 2));
                        }
                        switch (command)
                        {
                            case 0:
                                    UInt32 c = 0;
                                    // A record may span several blocks; AppendData returns how
                                    // many words it accepted.
                                    while (c < byteCount / 2)
                                    {
                                        HexFileBlock hfb = hexFile.GetBlock(address + c + offset);
                                        c += hfb.AppendData(address + offset + c, data, c, byteCount / 2 - c);
                                    }
                                hexFile.StartAddress = Math.Min(hexFile.StartAddress, address + offset);
                                // EndAddress is one past the last word; for example 8 bytes at
                                // 0x10 with offset 0 are words 0x10 to 0x13, which gives 0x14.
                                hexFile.EndAddress = Math.Max(hexFile.EndAddress, address + offset + byteCount / 2);
                                break;
                            case 1:
                                // Ends the read loop, so any later lines are ignored.
                                lastLine = true;
                                break;
                            case 4:
                                // The record's first word becomes the upper 16 bits of the
                                // following addresses; "0001" gives 0x00010000.
                                offset = (UInt32)data[0] << 16;
                                break;
                            default:
                                throw new HexParserException();
                                
                        }
                    }
                }
            }

            return hexFile;
        }
    }
}

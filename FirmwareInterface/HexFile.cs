using System;
using System.Collections.Generic;
using System.IO;

namespace FirmwareInterface;

/// <summary>
/// A class that holds the contents of a IHEX8 file, as used for flash programming Atmel and Freescale(Motorola) uC
/// </summary>
public class HexFile
{
  /// <summary>
  /// Holds a list of data blocks.
  /// There might be 'holes' between these blocks.
  /// </summary>
  public List<HexFileBlock> Blocks = new List<HexFileBlock>();

  /// <summary>
  /// Start at uint.MaxValue and 0 so the first data record sets both. A file without data records
  /// keeps these values.
  /// </summary>
  public uint StartAddress;

  public uint EndAddress;

  private HexFile()
  {
    StartAddress = uint.MaxValue;
    EndAddress = 0;
  }

  /// <summary>
  /// Parses the specified character into a hex value, only 0-F are allowed, no other input will raise a Exception
  /// </summary>
  /// <param name="c">The character to parse.</param>
  /// <returns>The parsed value of a character.</returns>
  public static UInt32 ParseHex(char c)
  {
    // Digits give 0 to 9, and letters are lowered so 'A' to 'F' and 'a' to 'f' give 10 to 15.
    // Example: 'B' gives 11.
    if (c >= '0' && c <= '9')
      return (uint)c - 48;
    else
    {
      c = char.ToLower(c);
      return (uint)c - 97 + 10;
    }
  }

  /// <summary>
  /// Parses two characters starting at the provided position and returns the mathematical value of the resulting hex-value.
  /// Example ParseByte("1A")->26
  /// </summary>
  /// <param name="s">The string to parse.</param>
  /// <param name="position">The position.</param>
  /// <returns></returns>
  public static UInt32 ParseByte(string s, int position)
  {
    return ParseHex(s[position]) * 16 + ParseHex(s[position + 1]);
  }

  /// <summary>
  /// Parses four characters starting at the provided position and returns the mathematical value of the resulting hex-value.
  /// Example ParseUInt16("1A2B")->6699
  /// </summary>
  /// <param name="s">The string to parse.</param>
  /// <param name="position">The position.</param>
  /// <returns></returns>
  public static UInt32 ParseUInt16(string s, int position)
  {
    return (ParseByte(s, position) << 8) | ParseByte(s, position + 2);
  }

  /// <summary>
  /// Parses eigth characters starting at the provided position and returns the mathematical value of the resulting hex-value.
  /// Example ParseUInt32("1A2B3C4D")->439041101
  /// </summary>
  /// <param name="s">The string to parse.</param>
  /// <param name="position">The position.</param>
  /// <returns></returns>
  public static UInt32 ParseUInt32(string s, int position)
  {
    return (ParseByte(s, position) << 24) | (ParseByte(s, position + 2) << 16) | (ParseByte(s, position + 4) << 8) | ParseByte(s, position + 6);
  }


  /// <summary>
  /// Function that finds the next block from the hex file that can contain the address.
  /// If no fitting block can be found, a new block is created, that can contain the address
  /// </summary>
  /// <param name="address">The address to access.</param>
  /// <returns>The block that matches the provided address.</returns>
  public HexFileBlock GetBlock(uint address)
  {
    // First match wins. The match uses each block's fixed 512-word window from its start, not its
    // filled length. A new block starts exactly at the address, so windows are not aligned to
    // multiples of 512.
    foreach (HexFileBlock block in Blocks)
    {
      if (block.CanContainsAddress(address))
        return block;
    }

    HexFileBlock result = new HexFileBlock(address);
    Blocks.Add(result);
    return result;
  }

  /// <summary>
  /// Loads a hex file from the path. Does simple file parsing and removes all special characters like CR LF and EOF. No checksums are tested currently.
  /// </summary>
  /// <param name="path">The path.</param>
  /// <returns></returns>
  public static HexFile Load(string path)
  {
    HexFile f = new HexFile();
    
    bool eof = false;
    uint paddress = 0;
    // One record's data as 16-bit words. A two-digit byte count is at most 255, which is 127
    // words.
    ushort[] words = new ushort[256];

    using (StreamReader reader = new StreamReader(path))
    {
      while (!reader.EndOfStream && !eof)
      {
        // Read a line from the hex file
        string s = reader.ReadLine();
        // Lines not starting with ':' are skipped; checksums are never checked.
        if (string.IsNullOrEmpty(s) || s[0] != ':')
          continue;  // Dummy line, contains nothing. This occurs on the last line of the file.

        // Record layout: count at index 1, 16-bit address at 3, record type at 7, data from 9.
        uint byteCount = ParseByte(s, 1);
        uint wordAddress = ParseUInt16(s, 3);
        uint command = ParseByte(s, 7);

        // Bytes are paired big-endian into words: "12" "34" gives 0x1234. With an odd count, the
        // last byte is not read.
        for (int j = 0; j < byteCount / 2; j++)
          words[j] = (ushort)((ParseByte(s, 9 + j * 4) * 256) + (ParseByte(s, 9 + j * 4 + 2)));

        switch (command)
        {
          case 0:
            // add the command to the buffer.
            {
              uint count = 0;

              while (count < byteCount / 2)
              {
                // A record may cross a block window. AppendData returns how many words fit, and
                // the loop gets or creates a block for the rest. Example: block at 0x0000 and 4
                // words at 0x01FE: 2 fit, and 2 start a new block at 0x0200.
                HexFileBlock block = f.GetBlock(wordAddress + count + paddress);

                count += block.AppendData(wordAddress + paddress + count, words, count, (byteCount / 2) - count);
              }
              f.StartAddress = Math.Min(f.StartAddress, wordAddress + paddress);
              f.EndAddress = Math.Max(f.EndAddress, wordAddress + paddress + byteCount / 2);
            }
            break;

          // Stops reading; any later lines are ignored.
          case 1:
            // end of file
            eof = true;
            break;

          // The first data word becomes the upper 16 bits of all following addresses. Example:
          // "0001" gives 0x00010000.
          case 4:
            // second command word is address for following commands.
            paddress = ((uint)words[0]) << 16;
            break;

          // Record types other than 0, 1 and 4 abort loading.
          default:
            throw new HexParserException();
        }
      }
    }

    return f;
  }


}

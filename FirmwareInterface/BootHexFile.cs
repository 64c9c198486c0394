using System;
using System.IO;

namespace FirmwareInterface;

/// <summary>
/// Different than HexFile, here we don't conatin blocks and addresses, we just have raw data.
/// </summary>
public class BootHexFile
{
  /// <summary>
  /// The data blob in the Fileformat used by AN908C.ZIP
  /// </summary>
  public byte[] Data;

  /// <summary>
  /// Loads the specified hexfile.
  /// </summary>
  /// <param name="path">The path of the file to load.</param>
  /// <returns>The BootHexFile that has been parsed.</returns>
  public static BootHexFile Load(string path)
  {
    BootHexFile h = new BootHexFile();

    // Fixed 524288-byte scratch buffer. A file holding more bytes throws IndexOutOfRangeException.
    byte[] data = new byte[524288];
    int l = 0;

    using (StreamReader reader = new StreamReader(path))
    {
      while (!reader.EndOfStream)
      {
        string s = reader.ReadLine();
        // Each byte takes three characters: two hex digits and a separator.
        if (s.Length >= 3) // Dummy line, contains /n only. This occurs on the last line of the file.
          for (int j = 0; j < s.Length; j += 3)
          {
            data[l] = (byte)HexFile.ParseByte(s, j);
            l++;
          }
      }
    }
    // Trimmed to the number of bytes actually parsed.
    h.Data = new byte[l];
    Array.Copy(data, h.Data, l);

    return h;
  }
}

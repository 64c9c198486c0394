using System;
namespace FirmwareInterface;

/// <summary>
/// Bootloader interface à la HC908
/// </summary>
public class BootInterface
{
  /// <summary>
  /// The last read response code
  /// </summary>
  protected byte lastResponseCode;

  /// <summary>
  /// Command codes sent as the third byte after the fixed two-byte prefix in WriteCommand.
  /// </summary>
  public enum BootCommand
  {
    Prepare = 0xF0,
    Program = 0x0F,
    Load = 0x33,
    ToggleTest = 0x85,
    Echo = 0x18,
  }

  /// <summary>
  /// Possible Response to the command
  /// </summary>
  public enum BootCommandResponse
  {
    Success = 16,
    Error = 1,
    CommunicationError = 2,
    Continue = 0xFF,
  }

  /// <summary>
  /// Boot the device, this does the bootloader mode selection.
  /// </summary>
  /// <param name="mode">The mode.
  /// For 908-HC devices, this is 0 to enter boot or -1 to wait for manual reset
  /// For AVR-STK600, this is a bit pattern also containing bootenable</param>
  public virtual void Boot(int mode)
  {
  }

  public virtual void Open()
  {
  }

  public virtual void Close()
  {
  }

  public virtual void Purge()
  {
  }

  /// <summary>
  /// Sets the read timeout.
  /// </summary>
  /// <param name="timeout">The timeout.</param>
  public virtual void SetReadTimeout(int timeout)
  { }

  /// <summary>
  /// Writes a byte.
  /// </summary>
  /// <param name="c">The byte to write.</param>
  public virtual void WriteByte(byte c)
  {
  }

  /// <summary>
  /// Reads a byte
  /// </summary>
  /// <returns>The byte that has been read.</returns>
  public virtual byte ReadByte()
  {
    return 0;
  }

  public virtual bool HasReceivedBytes()
  {
    return false;
  }


  /// <summary>
  /// Writes a word. Word-Based commands are echoed 
  /// byte-wise to determine if both bytes have been written successfully.
  /// </summary>
  /// <param name="word">The word to write.</param>
  /// <exception cref="UnexceptedResponseException">If the echoed data does not match the written data</exception>
  public void WriteWord(UInt16 word)
  {
    // Low byte first, and each byte must echo back before the next is sent. A mismatch on the
    // first byte throws with the second unsent. Example: 0x1234 goes out as 0x34, 0x12.
    byte t = (byte)(word & 0xFF);

    WriteByte(t);
    if (ReadByte() != t)
      // Echo Error
      throw new UnexceptedResponseException();

    t = (byte)(word >> 8 & 0xFF);
    WriteByte(t);
    if (ReadByte() != t)
      // Echo Error
      throw new UnexceptedResponseException();
  }


  /// <summary>
  /// Writes an address
  /// </summary>
  /// <param name="address">The address</param>
  public void WriteAddress(UInt32 address)
  {
    // High word first, each word low byte first. Example: 0x00012345 goes out as 0x01, 0x00, 0x45,
    // 0x23.
    UInt16 t = (ushort)(address >> 16 & 0xFFFF);
    WriteWord(t);

    t = (ushort)(address & 0xFFFF);
    WriteWord(t);
  }

  /// <summary>
  /// Tries to lock the bootloader to the correct baud rate
  /// </summary>
  public void AutoBaudLock()
  {
    int cnt = 0;
    byte commandByte = 0x61;
    // The short timeout while probing bounds each unanswered try to about 500 ms.
    SetReadTimeout(500);
    while (true)
    {
      // Gives up after 11 tries without a matching echo. A read timeout counts as a failed try
      // because r stays 0.
      cnt++;
      WriteByte(commandByte);
      byte r = 0;

      try
      {
        r = ReadByte();
      }
      catch (TimeoutException)
      {
        // Ignore the exception, try again
      }

      if (r == commandByte)
        break;

      if (cnt > 10)
        throw new AutoBaudLockException();
    }

    // Longer timeout for the rest of the session. If AutoBaudLockException is thrown, the timeout
    // stays at 500 ms.
    SetReadTimeout(2000);
  }

  /// <summary>
  /// Forces the bootloader to jump to the specified address
  /// This functionality is only supported by 4-bytes address capapable bootloaders
  /// Take care to select a proper entry address (NO EEPROM, RAM, or bootloader)
  /// </summary>
  /// <param name="entryAddress">The entry address</param>
  public void WriteEntryAddress(UInt32 entryAddress)
  {
    // Sends this word and eight 0x0101 words before the address, each one echo-checked.
    WriteWord(0x08AA);

    for (int i = 0; i < 8; i++)
      WriteWord(0x0101);

    WriteAddress(entryAddress);
  }

  /// <summary>
  /// Writes the bootloader hex file.
  /// </summary>
  /// <param name="h">The hex file to access.</param>
  public void WriteBootHexFile(BootHexFile h)
  {
    // Each byte must echo back unchanged. The first mismatch throws and leaves the rest of the
    // file unsent.
    for (int i = 0; i < h.Data.Length; i++)
    {
      WriteByte(h.Data[i]);
      byte d = ReadByte();
      if (d != h.Data[i])
        throw new UnexceptedResponseException();
    }
  }

  /// <summary>
  /// Read a response code
  /// </summary>
  /// <returns>The read response code</returns>
  public virtual BootCommandResponse ReadResponse()
  {
    // The frame is four bytes: two fixed header bytes, a status byte (0x10 is success) and a code
    // kept in lastResponseCode. A wrong header returns CommunicationError and leaves the remaining
    // bytes unread.
    byte c = ReadByte();
    if (c != 0x1F)
      return BootCommandResponse.CommunicationError;

    c = ReadByte();
    if (c != 0x23)
      return BootCommandResponse.CommunicationError;

    c = ReadByte();
    lastResponseCode = ReadByte();

    if (c == 0x10)
      return BootCommandResponse.Success;
    else
      return BootCommandResponse.Error;
  }

  /// <summary>
  /// The acknowledgement is always 0xFF, not an echo of the byte sent.
  /// </summary>
  private void VerifiedWriteByte(byte c)
  {
    WriteByte(c);

    // only the 0xFF response here
    byte r = ReadByte();
    if (r != 0xFF)
      throw new UnexceptedResponseException();
  }

  /// <summary>
  /// Write a command to the boot loader
  /// </summary>
  /// <param name="command">The command to send</param>
  public virtual void WriteCommand(BootCommand command)
  {
    // Every command is this two-byte prefix plus the command code, each byte acknowledged.
    VerifiedWriteByte(0x1F);
    VerifiedWriteByte(0x23);
    VerifiedWriteByte((byte)command);
  }

  /// <summary>
  /// Writes a program block in AN908C format
  /// </summary>
  /// <param name="data">The byte buffer of the block (we assume 512 byte)</param>
  /// <param name="loadAddress">The start address the block to load (we assume always 512 bytes)</param>
  /// <param name="length">the length of the data block</param>
  public void WriteProgramBlock(UInt16[] data, UInt32 loadAddress, UInt32 length)
  {
    // Every element of data is sent, independent of length.
    WriteWord((ushort)length);
    WriteAddress(loadAddress);
    for (int i = 0; i < data.Length; i++)
      WriteWord(data[i]);
  }

  /// <summary>
  /// Finishes the programming job of the bootloader
  /// </summary>
  public void WriteEndProgramBlock()
  {
    // A zero length word ends the block sequence.
    WriteWord(0x00);
  }


  /// <summary>
  /// Writes a whole program file in one go
  /// </summary>
  /// <param name="file">The file to write</param>
  public void WriteHexFileProgram(HexFile file)
  {
    foreach (HexFileBlock block in file.Blocks)
    {
      WriteProgramBlock(block.Data, block.StartAddress, block.BlockLength);
      // Fixed 500 ms pause per block; this path reads no response from the device.
      System.Threading.Thread.Sleep(500);
    }
    WriteEndProgramBlock();
  }

  /// <summary>
  /// Waits until the device sends a response
  /// </summary>
  /// <param name="maxTimeInSeconds">The maximum time in seconds.</param>
  /// <exception cref="TimeoutBootInterfaceException"></exception>
  public void WaitForResponse(int maxTimeInSeconds)
  {
    // Polls once per second, so the timeout fires up to about 1 s after maxTimeInSeconds. It only
    // waits for a first byte, not the whole response.
    DateTime t = DateTime.Now;
    while (true)
    {
      if (HasReceivedBytes())
        break;

      if ((DateTime.Now - t).TotalSeconds > maxTimeInSeconds)
        throw new TimeoutBootInterfaceException();

      System.Threading.Thread.Sleep(1000);
    }
  }

  /// <summary>
  /// Verifies the echo command and throws an exception on error
  /// </summary>
  /// <exception cref="BootInterfaceCommandException"></exception>
  public void VerifyEcho()
  {
    WriteCommand(BootCommand.Echo);

    WaitForResponse(2);
    BootCommandResponse response = ReadResponse();
    if (response != BootCommandResponse.Success)
      throw new BootInterfaceCommandException(response, lastResponseCode);
  }

  public event EventHandler ProgramProgressUpdated;
  public int Progress;

  /// <summary>
  /// Programs a hex file.
  /// </summary>
  /// <param name="file">The file to be programmed</param>
  /// <exception cref="BootInterfaceCommandException"></exception>
  /// <exception cref="TimeoutBootInterfaceException"></exception>
  /// <exception cref="UnexceptedResponseException"></exception>
  /// <exception cref="ArgumentOutOfRangeException"></exception>
  public void Program(HexFile file)
  {
    // Progress reads 10 after Prepare succeeds, then 10 + 90 * done / total. Example: 4 blocks
    // give 32, 55, 77, 100.
    Progress = 0;
    int finishedBlocks = 0;
    int totalBlocks = file.Blocks.Count;
    
    WriteCommand(BootCommand.Prepare);
    // Prepare may take up to 180 s before its first response byte.
    WaitForResponse(180);
    BootCommandResponse response = ReadResponse();
    if (response != BootCommandResponse.Success)
      throw new BootInterfaceCommandException(response, lastResponseCode);

    Progress = 10;
    ProgramProgressUpdated?.Invoke(this, EventArgs.Empty);

    // Program all blocks
    foreach (HexFileBlock block in file.Blocks)
    {
      // Enter addreal and length of block
      WriteCommand(BootCommand.Load);
      // The address and length go most significant byte first, unlike WriteAddress and WriteWord.
      // Each byte is acknowledged with 0xFF.
      VerifiedWriteByte((byte)(block.StartAddress >> 24 & 0xFF));
      VerifiedWriteByte((byte)(block.StartAddress >> 16 & 0xFF));
      VerifiedWriteByte((byte)(block.StartAddress >> 8 & 0xFF));
      VerifiedWriteByte((byte)(block.StartAddress & 0xFF));
      VerifiedWriteByte((byte)(block.BlockLength >> 8 & 0xFF));
      VerifiedWriteByte((byte)(block.BlockLength & 0xFF));

      // Write data
      var e = block.Data;
      // Only BlockLength words are sent, high byte first. BlockLength never exceeds MaxBlockSize,
      // so e[i] stays in range.
      for (int i = 0; i < block.BlockLength; i++)
      {
        VerifiedWriteByte((byte)((e[i] >> 8) & 0xFF));
        VerifiedWriteByte((byte)((e[i]) & 0xFF));
      }

      // wait for response, which is expected, because we are in 908 mode
      uint zero = 0;
      // Four zero bytes follow the data before the device replies.
      VerifiedWriteByte((byte)(zero >> 24 & 0xFF));
      VerifiedWriteByte((byte)(zero >> 16 & 0xFF));
      VerifiedWriteByte((byte)(zero >> 8 & 0xFF));
      VerifiedWriteByte((byte)(zero & 0xFF));
      WaitForResponse(10);
      response = ReadResponse();
      if (response != BootCommandResponse.Success)
        throw new BootInterfaceCommandException(response, lastResponseCode);

      // Program flash
      WriteCommand(BootCommand.Program);
      // Flashing one block may take up to 60 s before a reply.
      WaitForResponse(60);
      response = ReadResponse();
      if (response != BootCommandResponse.Success)
        throw new BootInterfaceCommandException(response, lastResponseCode);

      // Tell about the progress
      finishedBlocks++;
      // With no blocks the loop never runs, so there is no division by zero and Progress stays at
      // 10.
      Progress = 10 + (finishedBlocks * 90 / totalBlocks);
      ProgramProgressUpdated?.Invoke(this, EventArgs.Empty);
    }
  }
}

using System;
namespace FirmwareInterface;

/// <summary>
/// Class that stores data of a fixed size.
/// </summary>
public class HexFileBlock
{
  /// <summary>
  /// Capacity in 16-bit words. Data is always allocated at this size, however little is filled.
  /// </summary>
  public static int MaxBlockSize = 512;
  public ushort[] Data;

  private uint startAddress;
  private uint blockLength;
  public uint StartAddress => startAddress;
  public uint EndAddress => startAddress + blockLength;
  public uint BlockLength => blockLength;

  /// <summary>
  /// Initializes a new instance of the <see cref="HexFileBlock"/> class.
  /// </summary>
  /// <param name="startAddress">The start address of the new block.</param>
  public HexFileBlock(uint startAddress)
  {
    Data = new ushort[MaxBlockSize];
    this.startAddress = startAddress;
    this.blockLength = 0;
  }

  /// <summary>
  /// Determines whether this block can contain the specifed address, not considering the current block length.
  /// </summary>
  /// <param name="address">The address to access.</param>
  /// <returns>
  ///   <c>true</c> if the specified address contains address; otherwise, <c>false</c>.
  /// </returns>
  public bool CanContainsAddress(uint address)
  {
    // The window is fixed at MaxBlockSize from startAddress, whatever has been filled.
    return address >= startAddress && address < startAddress + MaxBlockSize;
  }

  /// <summary>
  /// Appends data to the text.
  /// The correct array start index of the destination will be calculated using the address start.
  /// The function will return how many of the bytes could be copied.
  /// For multiple block copy, this should be used in a while loop
  /// </summary>
  /// <param name="address">The address to insert the data.</param>
  /// <param name="data">The source data.</param>
  /// <param name="startData">The start data.</param>
  /// <param name="dataLength">Length of the data.</param>
  /// <returns>the number of bytes copied</returns>
  public uint AppendData(uint address, ushort[] data, uint startData, uint dataLength)
  {
    // Copies only up to the window end. Example: start 0x100 and address 0x2F0 leave room for 0x10
    // words. address must not be below startAddress.
    uint copylength = (uint)Math.Min(dataLength, startAddress + MaxBlockSize - address);
    
    Array.Copy(data, (int)startData, Data, (int)(address - startAddress), (int)copylength);
    // BlockLength becomes the end offset of this write, so it only grows while writes come in
    // ascending address order.
    blockLength = address - startAddress + copylength;
    return copylength;
  }
}

/*
 * A fixed-capacity buffer of up to MaxBlockSize 16-bit words that begins at StartAddress, with
 * addresses counted in words. AppendData copies as much as fits and returns the count, so a caller
 * splits longer data across several blocks.
 */
using System;

namespace FirmwareInterface
{
    public class HexFileBlock
    {
        /// <summary>
        /// Read when a block is constructed, so changing it later does not resize existing blocks.
        /// </summary>
        public static int MaxBlockSize = 512;

        public ushort[] Data ;

        private uint startAddress;

        private uint blockLength;

        public uint StartAddress
        {
            get { return startAddress; }
        }

        public uint EndAddress
        {
            get { return startAddress + blockLength; }
        }

        public uint BlockLength
        {
            get { return blockLength; }
        }

        public HexFileBlock(uint startAddress)
        {

            Data = new ushort[MaxBlockSize];
            this.startAddress = startAddress;
            blockLength = 0;
        }

        public bool CanContainsAddress(uint address)
        {
            // Tests only the capacity window, not how much has been filled.
            return address >= this.startAddress && address < (this.startAddress + MaxBlockSize);
        }

        public uint AppendData(uint address, ushort[] data, uint startData, uint dataLength)
        {
            // Example: start 0x100, address 0x2F0, dataLength 100 leaves room for 0x100 + 512 -
            // 0x2F0 = 16 words, so 16 are copied and returned. The address must lie inside the
            // window, because the arithmetic is unsigned.
            uint length = (uint)Math.Min(dataLength, startAddress + MaxBlockSize - address);

            Array.Copy(data, startData, Data, address - startAddress, length);
            // The length is taken from this append's end, so an append at a lower address shortens
            // it.
            blockLength = address - startAddress + length;

            return length;
        }
    }
}

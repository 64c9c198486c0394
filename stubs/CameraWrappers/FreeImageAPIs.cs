// Stand-in for the FreeImage image-file wrapper (Pelmemex.VelnoRia.Wrappers.FreeImageAPIs over the
// native FreeImage library) used by FunctionalImageCapture. It writes what the program saves:
// one uncompressed grayscale TIFF of 16-bit (or 8-bit) samples, whatever the file extension.
using System.IO;

namespace Pelmemex.VelnoRia.Wrappers
{
    public static unsafe class FreeImageAPIs
    {
        public static bool SaveToImageFile(sbyte* pData, int width, int height, int bitsPerSample, string fileName)
        {
            int bytes = width * height * (bitsPerSample > 8 ? 2 : 1);
            using (BinaryWriter w = new BinaryWriter(File.Create(fileName)))
            {
                w.Write((ushort)0x4949); w.Write((ushort)42); w.Write(8);   // little-endian header, IFD at 8
                ushort[,] tags = { { 256, 4 }, { 257, 4 }, { 258, 3 }, { 259, 3 }, { 262, 3 }, { 273, 4 }, { 277, 3 }, { 278, 4 }, { 279, 4 } };
                uint[] values = { (uint)width, (uint)height, bitsPerSample > 8 ? 16u : 8u, 1, 1, 8 + 2 + 9 * 12 + 4, 1, (uint)height, (uint)bytes };
                w.Write((ushort)9);
                for (int i = 0; i < 9; i++)
                {
                    w.Write(tags[i, 0]); w.Write(tags[i, 1]); w.Write(1);
                    if (tags[i, 1] == 3) { w.Write((ushort)values[i]); w.Write((ushort)0); } else w.Write(values[i]);
                }
                w.Write(0);
                for (int i = 0; i < bytes; i++)
                    w.Write((byte)pData[i]);
            }
            return true;
        }
    }
}

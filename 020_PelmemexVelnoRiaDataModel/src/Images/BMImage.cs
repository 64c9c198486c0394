using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Pelmemex.VelnoRia.DataModel.Images
{
    /// <summary>
    /// A captured image with its pixels: PixelData holds a ushort[] of size.Width x size.Height
    /// values, row by row. The pixels are not saved with the chip run; LoadFromFile reads them.
    /// </summary>
    [Serializable]
    public class BMImage : ImageBase
    {
        [NonSerialized]
        private object pixelData;

        public object PixelData { get { return pixelData; } set { pixelData = value; } }

        /// <summary>
        /// Loads size and pixels from an image file. The camera's 16-bit single-channel
        /// uncompressed TIFFs are read sample by sample, since GDI+ reduces them to 8 bits; any
        /// other image is read through System.Drawing, each pixel the mean of its colour channels.
        /// False when the file cannot be read.
        /// </summary>
        public bool LoadFromFile(string fileName)
        {
            try
            {
                Size imageSize;
                ushort[] pixels = ReadGray16Tiff(fileName, out imageSize);
                if (pixels == null)
                {
                    using (Bitmap bitmap = new Bitmap(fileName))
                    {
                        imageSize = bitmap.Size;
                        pixels = ReadBitmap(bitmap);
                    }
                }
                size = imageSize;
                PixelData = pixels;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static ushort[] ReadBitmap(Bitmap bitmap)
        {
            int w = bitmap.Width, h = bitmap.Height;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] row = new byte[w * 4];
                ushort[] pixels = new ushort[w * h];
                for (int y = 0; y < h; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    for (int x = 0; x < w; x++)
                    {
                        pixels[y * w + x] = (ushort)((row[4 * x] + row[4 * x + 1] + row[4 * x + 2]) / 3);
                    }
                }
                return pixels;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>The samples of a 16-bit, one-sample, uncompressed TIFF; null for any other file.</summary>
        private static ushort[] ReadGray16Tiff(string fileName, out Size imageSize)
        {
            imageSize = Size.Empty;
            byte[] file = File.ReadAllBytes(fileName);
            if (file.Length < 8) return null;
            bool little = file[0] == 'I' && file[1] == 'I';
            if (!little && !(file[0] == 'M' && file[1] == 'M')) return null;
            Func<long, int> u16 = p => little ? file[p] | file[p + 1] << 8 : file[p] << 8 | file[p + 1];
            Func<long, long> u32 = p => little ? (uint)(u16(p) | u16(p + 2) << 16) : (uint)(u16(p) << 16 | u16(p + 2));
            if (u16(2) != 42) return null;
            long ifd = u32(4);
            int width = 0, height = 0, bits = 1, samples = 1, compression = 1, rowsPerStrip = int.MaxValue;
            long[] offsets = null, counts = null;
            int entries = u16(ifd);
            for (int i = 0; i < entries; i++)
            {
                long e = ifd + 2 + 12 * i;
                int tag = u16(e), type = u16(e + 2);
                long count = u32(e + 4);
                int size = type == 3 ? 2 : 4;
                long at = count * size > 4 ? u32(e + 8) : e + 8;
                Func<int, long> value = k => size == 2 ? u16(at + 2 * k) : u32(at + 4 * k);
                long[] values = new long[count];
                for (int k = 0; k < count; k++) values[k] = value(k);
                switch (tag)
                {
                    case 256: width = (int)values[0]; break;
                    case 257: height = (int)values[0]; break;
                    case 258: bits = (int)values[0]; break;
                    case 259: compression = (int)values[0]; break;
                    case 273: offsets = values; break;
                    case 277: samples = (int)values[0]; break;
                    case 278: rowsPerStrip = (int)values[0]; break;
                    case 279: counts = values; break;
                }
            }
            if (bits != 16 || samples != 1 || compression != 1 || offsets == null || width <= 0 || height <= 0) return null;
            ushort[] pixels = new ushort[width * height];
            int n = 0;
            for (int s = 0; s < offsets.Length && n < pixels.Length; s++)
            {
                long end = offsets[s] + (counts != null ? counts[s] : 2L * width * Math.Min(rowsPerStrip, height));
                for (long p = offsets[s]; p + 1 < end && n < pixels.Length; p += 2)
                {
                    pixels[n++] = (ushort)u16(p);
                }
            }
            imageSize = new Size(width, height);
            return pixels;
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Pelmemex.VelnoRia.DataModel.Images
{
    /// <summary>
    /// A captured image with its pixels: PixelData holds a ushort[] of size.Width x size.Height
    /// values, row by row. The pixels are not saved with the chip run; LoadFromFile reads them and
    /// SaveAs writes them as a 16-bit TIFF.
    /// </summary>
    [Serializable]
    public class BMImage : ImageBase
    {
        [NonSerialized]
        private object pixelData;

        public override object PixelData { get { return pixelData; } set { pixelData = value; } }

        /// <summary>
        /// Loads size and pixels from an image file. The camera's 16-bit single-channel
        /// uncompressed TIFFs are read sample by sample, since GDI+ reduces them to 8 bits; any
        /// other image is read through System.Drawing, each pixel the mean of its colour channels.
        /// False when the file cannot be opened; a file that is not an image throws (the image
        /// viewer reports the exception's message).
        /// </summary>
        public override bool LoadFromFile(string fileName)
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
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the pixels as a 16-bit, one-sample, uncompressed little-endian TIFF. Only .tif
        /// and .tiff names are written (no JPEG 2000 encoder is at hand); false otherwise.
        /// </summary>
        public override bool SaveAs(string fileName)
        {
            ushort[] pixels = PixelData as ushort[];
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            if (pixels == null || (extension != ".tif" && extension != ".tiff"))
            {
                return false;
            }
            try
            {
                int w = size.Width, h = size.Height, entries = 8, dataOffset = 8 + 2 + entries * 12 + 4;
                int[,] tags = { { 256, w }, { 257, h }, { 258, 16 }, { 259, 1 }, { 262, 1 }, { 273, dataOffset }, { 277, 1 }, { 279, 2 * w * h } };
                using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
                {
                    writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
                    writer.Write(8);
                    writer.Write((ushort)entries);
                    for (int i = 0; i < entries; i++)
                    {
                        bool isLong = tags[i, 0] == 256 || tags[i, 0] == 257 || tags[i, 0] == 273 || tags[i, 0] == 279;
                        writer.Write((ushort)tags[i, 0]);
                        writer.Write((ushort)(isLong ? 4 : 3));
                        writer.Write(1);
                        if (isLong) writer.Write(tags[i, 1]); else { writer.Write((ushort)tags[i, 1]); writer.Write((ushort)0); }
                    }
                    writer.Write(0);
                    for (int i = 0; i < w * h; i++)
                    {
                        writer.Write(pixels[i]);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Keeps only the given rectangle of the pixels; size becomes its size.</summary>
        public override void CropImage(int left, int top, int width, int height)
        {
            ushort[] pixels = (ushort[])PixelData;
            ushort[] cropped = new ushort[width * height];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(pixels, (top + y) * size.Width + left, cropped, y * width, width);
            }
            PixelData = cropped;
            size = new Size(width, height);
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

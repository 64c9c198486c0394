using System.Collections.Generic;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>Names of data objects of the pipeline definition that get special shapes or handling.</summary>
    public static class AnalysisDataLabelConstants
    {
        public const string Ct2DThreshold = "Ct2DThreshold";
        public const string AssayRange2DLowerBound = "AssayRange2DLowerBound";
        public const string AssayRange2DUpperBound = "AssayRange2DUpperBound";
        public const string TargetCountPerBlock = "TargetCountPerBlock";
    }

    /// <summary>Names of chip-run properties the analysis reads.</summary>
    public static class AnalysisPropertyLabelConstants
    {
    }

    /// <summary>A dictionary that gives its keys back in the order they were added.</summary>
    public class OrderedDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> m_values = new Dictionary<TKey, TValue>();
        private readonly List<TKey> m_keys = new List<TKey>();

        public void Add(TKey key, TValue value)
        {
            m_values.Add(key, value);
            m_keys.Add(key);
        }

        public bool ContainsKey(TKey key)
        {
            return m_values.ContainsKey(key);
        }

        public TValue this[TKey key]
        {
            get { return m_values[key]; }
            set
            {
                if (!m_values.ContainsKey(key)) m_keys.Add(key);
                m_values[key] = value;
            }
        }

        public IList<TKey> Keys { get { return m_keys.AsReadOnly(); } }

        public int Count { get { return m_keys.Count; } }
    }
}

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>C runtime error codes as the algorithms return them (0 is success).</summary>
    public enum errno_t
    {
        S_OK = 0,
    }
}

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    using System;
    using System.Drawing;
    using Pelmemex.VelnoRia.DataModel.Images;

    /// <summary>
    /// Progress of a long analysis for the window that shows it: an inner loop of steps with a
    /// caption. Listeners follow ProgressChanged.
    /// </summary>
    public class ProgressForm
    {
        private static readonly ProgressForm singleton = new ProgressForm();

        public static ProgressForm Singleton { get { return singleton; } }

        public string InnerCaption { get; private set; }
        public int InnerTotal { get; private set; }
        public int InnerStep { get; private set; }

        public event EventHandler ProgressChanged;

        public void BeginInnerLoop(string caption, int totalSteps)
        {
            InnerCaption = caption;
            InnerTotal = totalSteps;
            InnerStep = 0;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        public void StepInnerLoop()
        {
            InnerStep = Math.Min(InnerStep + 1, InnerTotal);
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Whole-image operations used to prepare images for grid registration.</summary>
    public static class ImageStatistics
    {
        /// <summary>Replaces every pixel by the minimum of the kernel-sized window centred on it.</summary>
        public static void MinimumFiltering(ref ushort[] pixels, int width, int height, Size kernel)
        {
            ushort[] rows = new ushort[pixels.Length];
            int hx = kernel.Width / 2, hy = kernel.Height / 2;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    ushort m = ushort.MaxValue;
                    for (int k = Math.Max(0, x - hx); k <= Math.Min(width - 1, x + hx); k++) m = Math.Min(m, pixels[y * width + k]);
                    rows[y * width + x] = m;
                }
            ushort[] result = new ushort[pixels.Length];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    ushort m = ushort.MaxValue;
                    for (int k = Math.Max(0, y - hy); k <= Math.Min(height - 1, y + hy); k++) m = Math.Min(m, rows[k * width + x]);
                    result[y * width + x] = m;
                }
            pixels = result;
        }

        /// <summary>Replaces the image by the biquadratic surface a + bx + cy + dx² + exy + fy² fitted to its pixels.</summary>
        public static void SmoothImageWithBiQuadraticFitting(BMImage image)
        {
            ushort[] pixels = (ushort[])image.PixelData;
            int w = image.size.Width, h = image.size.Height;
            int step = Math.Max(1, (int)Math.Sqrt((double)w * h / 20000));
            System.Collections.Generic.List<double[]> rows = new System.Collections.Generic.List<double[]>();
            System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
            for (int y = 0; y < h; y += step)
                for (int x = 0; x < w; x += step)
                {
                    rows.Add(Terms(x, y, w, h));
                    values.Add(pixels[y * w + x]);
                }
            DotNetMatrix.GeneralMatrix A = new DotNetMatrix.GeneralMatrix(rows.ToArray());
            DotNetMatrix.GeneralMatrix b = new DotNetMatrix.GeneralMatrix(values.Count, 1);
            for (int i = 0; i < values.Count; i++) b.Array[i][0] = values[i];
            DotNetMatrix.GeneralMatrix c = A.Solve(b);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double[] t = Terms(x, y, w, h);
                    double v = 0;
                    for (int k = 0; k < t.Length; k++) v += t[k] * c.Array[k][0];
                    pixels[y * w + x] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, v));
                }
        }

        private static double[] Terms(int x, int y, int w, int h)
        {
            double u = (double)x / w, v = (double)y / h;
            return new double[] { 1, u, v, u * u, u * v, v * v };
        }

        /// <summary>Divides the image by the background and scales it back by the background's mean.</summary>
        public static void FlatFielding(BMImage image, BMImage background)
        {
            ushort[] pixels = (ushort[])image.PixelData, bg = (ushort[])background.PixelData;
            double mean = 0;
            foreach (ushort v in bg) mean += v;
            mean /= Math.Max(1, bg.Length);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (ushort)Math.Min(ushort.MaxValue, pixels[i] * mean / Math.Max(1, (int)bg[i]));
            }
        }
    }
}

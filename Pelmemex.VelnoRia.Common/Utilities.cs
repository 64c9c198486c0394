// Small helpers shared by the parts, written from their callers: file names, time stamps, the
// CSV delimiter, table interpolation, version strings and index rotation.
using System;
using System.Globalization;

namespace Pelmemex.VelnoRia.Common
{
    /// <summary>How a table is interpolated or extrapolated: the names are read from the configuration files.</summary>
    public enum eApproximationMethod
    {
        eApprox_Linear,
        eApprox_Spline,
        /// <summary>First order, i.e. linear.</summary>
        First,
        /// <summary>Spline where three or more points are given, else linear.</summary>
        Auto,
    }

    public class Utilities
    {
        public enum eTimeStamp
        {
            USE_NONE,
            YYMMDD,
            DateTime,
        }

        /// <summary>The last position the Z stage was sent to.</summary>
        public static double ZCurrentStagePos;

        /// <summary>The last Z stage position as text, for file names.</summary>
        public static string ZStagePos => ZCurrentStagePos.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>Joins prefix, suffix and time stamp with "_" (empty parts left out) and adds the extension.</summary>
        public static string ComposeFileName(string prefix, string suffix, string extension, eTimeStamp timeStamp)
        {
            string name = prefix ?? "";
            if (!string.IsNullOrEmpty(suffix))
                name += (name.Length > 0 ? "_" : "") + suffix;
            string stamp = timeStamp == eTimeStamp.YYMMDD ? DateTime.Now.ToString("yyMMdd")
                         : timeStamp == eTimeStamp.DateTime ? DateTime.Now.ToString("yyyyMMdd_HHmmss") : "";
            if (stamp.Length > 0)
                name += (name.Length > 0 ? "_" : "") + stamp;
            return string.IsNullOrEmpty(extension) ? name : name + "." + extension;
        }

        public static string GetDateTime() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

        /// <summary>The list separator of the current culture, used between CSV fields.</summary>
        public static string CSVDelimitor() => CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        /// <summary>True while no more than timeOutMS milliseconds lie between start and end.</summary>
        public static bool CheckTimeInRange(DateTime start, DateTime end, int timeOutMS) =>
            (end - start).TotalMilliseconds <= timeOutMS;

        /// <summary>The product version and the assembly's build version as text.</summary>
        public static void GetVersionAndBuild(string productVersion, Version assemblyVersion, out string version, out string build)
        {
            version = productVersion;
            build = assemblyVersion == null ? "" : assemblyVersion.ToString();
        }

        /// <summary>
        /// Value of the table (x ascending, n points) at atX: inside the table by the interpolation
        /// method, outside it by the extrapolation method; a one-point table is constant. False when
        /// no point is given.
        /// </summary>
        public static bool GetApproximationAtX(double[] x, double[] y, int n, eApproximationMethod interpolation,
            eApproximationMethod extrapolation, double atX, ref double result)
        {
            if (x == null || y == null || n < 1 || x.Length < n || y.Length < n)
                return false;
            if (n == 1)
            {
                result = y[0];
                return true;
            }
            bool inside = atX >= x[0] && atX <= x[n - 1];
            bool spline = IsSpline(inside ? interpolation : extrapolation, n);
            result = spline ? Spline(x, y, n, atX) : Linear(x, y, n, atX);
            return !double.IsNaN(result);
        }

        /// <summary>The table's value at atX less its value at the reference refX.</summary>
        public static bool GetApproximationAtXWithReference(double[] x, double[] y, int n, eApproximationMethod interpolation,
            eApproximationMethod extrapolation, double refX, double atX, ref double result)
        {
            double atRef = 0, at = 0;
            if (!GetApproximationAtX(x, y, n, interpolation, extrapolation, refX, ref atRef) ||
                !GetApproximationAtX(x, y, n, interpolation, extrapolation, atX, ref at))
                return false;
            result = at - atRef;
            return true;
        }

        static bool IsSpline(eApproximationMethod m, int n) =>
            m == eApproximationMethod.eApprox_Spline || (m == eApproximationMethod.Auto && n >= 3);

        // Straight line through the segment holding atX, or the end segment beyond the table.
        static double Linear(double[] x, double[] y, int n, double atX)
        {
            int i = 0;
            while (i < n - 2 && atX > x[i + 1])
                i++;
            return y[i] + (y[i + 1] - y[i]) * (atX - x[i]) / (x[i + 1] - x[i]);
        }

        // Natural cubic spline; beyond the table it continues the end polynomial.
        static double Spline(double[] x, double[] y, int n, double atX)
        {
            double[] m = new double[n], c = new double[n], d = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double h0 = x[i] - x[i - 1], h1 = x[i + 1] - x[i];
                double diag = 2 * (h0 + h1) - h0 * c[i - 1];
                c[i] = h1 / diag;
                d[i] = (6 * ((y[i + 1] - y[i]) / h1 - (y[i] - y[i - 1]) / h0) - h0 * d[i - 1]) / diag;
            }
            for (int i = n - 2; i > 0; i--)
                m[i] = d[i] - c[i] * m[i + 1];
            int k = 0;
            while (k < n - 2 && atX > x[k + 1])
                k++;
            double h = x[k + 1] - x[k], a = (x[k + 1] - atX) / h, b = (atX - x[k]) / h;
            return a * y[k] + b * y[k + 1] + ((a * a * a - a) * m[k] + (b * b * b - b) * m[k + 1]) * h * h / 6;
        }

        /// <summary>
        /// Turns index (x, y) of a width x height grid by the camera rotation (degrees, clockwise,
        /// rounded to a quarter turn) and gives the turned index and the turned grid size.
        /// </summary>
        public static void RotateCoordinateIndex(int x, int y, int width, int height, double rotation,
            ref int resultX, ref int resultY, ref int resultWidth, ref int resultHeight)
        {
            int quarter = ((int)Math.Round(rotation / 90.0) % 4 + 4) % 4;
            switch (quarter)
            {
                case 1: resultX = height - 1 - y; resultY = x; resultWidth = height; resultHeight = width; break;
                case 2: resultX = width - 1 - x; resultY = height - 1 - y; resultWidth = width; resultHeight = height; break;
                case 3: resultX = y; resultY = width - 1 - x; resultWidth = height; resultHeight = width; break;
                default: resultX = x; resultY = y; resultWidth = width; resultHeight = height; break;
            }
        }
    }
}

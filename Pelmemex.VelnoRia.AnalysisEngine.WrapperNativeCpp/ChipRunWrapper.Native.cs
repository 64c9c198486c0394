// Stand-in for the native C++ analysis core behind ChipRunWrapper (the C++/CLI half that is not
// here: text-log reader, prerequisite and image structs, well finding, baseline removal, threshold
// Ct, fits). Plain managed code computed from the images and the chip geometry handed in: wells
// are placed between the chip corners and refined on the reference image, intensities are box
// means, curves are fitted by least squares. The structs keep the fields the wrapper reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;

namespace Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp
{
    /// <summary>
    /// File names of a run read from its text log. Slots of 255 bytes: reference image of shot k
    /// at 20 + 255k, targets of colours 1 and 2 at 25520 + 255k and 51020 + 255k, dye names at
    /// 76520 + 255c; the ints at 0 and 8 are -1 when the first or second target is absent.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 77548)]
    public struct CTextLogFileReader
    {
        [FieldOffset(77540)] public int m_iNumShoots;
        [FieldOffset(77544)] public int m_iNumColors;
    }

    public struct CPoint
    {
        public int m_iX;
        public int m_iY;
    }

    public struct CTableFindingPars
    {
        public int m_iActualWellArea;
        public int m_iActualHorWellGap;
        public int m_iHorWellGap;
        public int m_iVerWellGap;
        public int m_iSearchX0;
        public int m_iSearchY0;
    }

    /// <summary>Settings of the analysis of one chip: image and well sizes, well counts.</summary>
    public struct CDAPrerequisite
    {
        public int m_iImageWidth;
        public int m_iImageHeight;
        public int m_iNumOfDetectableWellsX;
        public int m_iNumOfDetectableWellsY;
        public int m_iShootNum;
        public int m_iColumnIncrement;
        public int m_iRowIncrement;
        public int m_iSubarrayIncrement;
        public int m_iWellWidth;
        public int m_iWellHeight;
        public CTableFindingPars m_TableFindingPars;
    }

    public struct CFindWellPars
    {
        public int m_bWithReference;
        public int m_bWellWithZeroDigitalValueFiltered;
        public int m_bWellWithBlankDigitalValueFiltered;
        public int m_bSearchWholeChip;
        public int m_iNHor;
        public int m_iNVer;
        public int m_iRowStart;
        public int m_iColStart;
        public int m_iWellArea;
        public int m_iHorWellGap;
        public int m_iVerWellGap;
        public int m_iActualColStart;
        public int m_iActualRowStart;
        public int m_iActualWellArea;
        public int m_iActualHorWellGap;
        public int m_iChipWidth;
        public int m_iChipHeight;
        public int m_iChipY0;
        public int m_iChipX0;
        public int m_iUsedNx;
        public int m_iUsedNy;
        public int m_iColumnIncrement;
        public int m_iRowIncrement;
        public int m_iSubarrayIncrement;
    }

    /// <summary>The image being analysed and the callbacks the core reports through.</summary>
    public unsafe struct CSingleImage
    {
        public int* m_pReportProgress;
        public int* m_pCancellationPending;
    }

    unsafe public partial class ChipRunWrapper
    {
        [NonSerialized] private double[,] m_wellLeft, m_wellTop;
        [NonSerialized] private int[,] m_predictedX, m_predictedY;
        [NonSerialized] private CPoint[] m_corners;
        private static bool s_thresholdFindingHighQuality;

        #region text log and structs

        private static void StrToLPSTR(string s, sbyte* buffer, int size)
        {
            int n = 0;
            foreach (byte b in System.Text.Encoding.Default.GetBytes(s ?? ""))
            {
                if (n >= size - 1) break;
                buffer[n++] = (sbyte)b;
            }
            buffer[n] = 0;
        }

        private static CTextLogFileReader* CTextLogFileReader_Construct(CTextLogFileReader* p)
        {
            byte* b = (byte*)p;
            for (int i = 0; i < sizeof(CTextLogFileReader); i++) b[i] = 0;
            *(int*)b = -1;
            *(int*)(b + 8) = -1;
            return p;
        }

        /// <summary>
        /// Reads a text log of the run's images, one per line: shot, colour (0 the reference) and
        /// file name, tab separated; a line "Dye", colour, name names the dyes. 0 when unreadable.
        /// </summary>
        private static int CTextLogFileReader_LoadFileNameFromLogFile(CTextLogFileReader* p, sbyte* fileName)
        {
            string path = new string(fileName);
            if (!File.Exists(path)) return 0;
            byte* b = (byte*)p;
            int shots = 0, colors = 0;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split('\t');
                int shot, color;
                if (f.Length == 3 && f[0] == "Dye" && int.TryParse(f[1], out color) && color < 4)
                {
                    WriteSlot(b + 76520 + 255 * color, f[2]);
                    colors = Math.Max(colors, color + 1);
                }
                else if (f.Length == 3 && int.TryParse(f[0], out shot) && int.TryParse(f[1], out color) && shot < 100 && color < 3)
                {
                    WriteSlot(b + 20 + 25500 * color + 255 * shot, f[2]);
                    if (color > 0) *(int*)(b + 8 * (color - 1)) = 0;
                    shots = Math.Max(shots, shot + 1);
                    colors = Math.Max(colors, color + 1);
                }
            }
            p->m_iNumShoots = shots;
            p->m_iNumColors = colors;
            return colors > 0 ? 1 : 0;
        }

        private static void WriteSlot(byte* slot, string text)
        {
            byte[] bytes = System.Text.Encoding.Default.GetBytes(text);
            for (int i = 0; i < 255; i++) slot[i] = i < bytes.Length ? bytes[i] : (byte)0;
        }

        private static CDAPrerequisite* CDAPrerequisite_Construct(CDAPrerequisite* p)
        {
            *p = new CDAPrerequisite();
            return p;
        }

        private static void ReleaseCDAPrerequisite(CDAPrerequisite* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        private static void ReleaseCBasicImage(CSingleImage* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        private void CSingleImage_ReleaseCppImageBlock(CSingleImage* p)
        {
            m_pixels = null;
        }

        private static void ResetWellDimensionParameters(CDAPrerequisite* pre, int wellWidth, int unused1, int wellHeight, int unused2)
        {
            pre->m_iWellWidth = Math.Max(1, wellWidth);
            pre->m_iWellHeight = Math.Max(1, wellHeight);
        }

        #endregion

        #region wells

        [NonSerialized] private ushort[] m_pixels;
        [NonSerialized] private int m_width, m_height;

        /// <summary>Corners of the chip's chamber area: upper-left, lower-left, upper-right, lower-right.</summary>
        private void AddBoxToPre2(CDAPrerequisite* pre, CPoint* corners)
        {
            m_corners = new CPoint[4];
            for (int i = 0; i < 4; i++) m_corners[i] = corners[i];
        }

        /// <summary>Four corners per block, block columns outermost.</summary>
        private void AddBlockBoxesToPre(CDAPrerequisite* pre, CPoint* corners)
        {
            int n = Math.Max(1, m_iNumXBlocks * m_iNumYBlocks) * 4;
            m_corners = new CPoint[n];
            for (int i = 0; i < n; i++) m_corners[i] = corners[i];
        }

        /// <summary>Top-left of every well, spread bilinearly between the corner wells of the box.</summary>
        private void GeneratePts(CDAPrerequisite* pre, int box)
        {
            m_wellLeft = new double[m_iNumXWells, m_iNumYWells];
            m_wellTop = new double[m_iNumXWells, m_iNumYWells];
            PlaceWells(pre, 4 * box, 0, 0, m_iNumXWells, m_iNumYWells);
        }

        private void GenerateBlockPts(CDAPrerequisite* pre)
        {
            m_wellLeft = new double[m_iNumXWells, m_iNumYWells];
            m_wellTop = new double[m_iNumXWells, m_iNumYWells];
            int bx = Math.Max(1, m_iNumXBlocks), by = Math.Max(1, m_iNumYBlocks);
            int nx = m_iNumXWells / bx, ny = m_iNumYWells / by;
            // four corners per block, block columns outermost (as the block-based chamber finding gives them)
            for (int i = 0; i < bx; i++)
                for (int j = 0; j < by; j++)
                    PlaceWells(pre, 4 * (i * by + j), i * nx, j * ny, nx, ny);
        }

        private void PlaceWells(CDAPrerequisite* pre, int first, int x0, int y0, int nx, int ny)
        {
            int w = pre->m_iWellWidth, h = pre->m_iWellHeight;
            CPoint ul = m_corners[first], ll = m_corners[first + 1], ur = m_corners[first + 2], lr = m_corners[first + 3];
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                {
                    double u = nx > 1 ? (double)i / (nx - 1) : 0, v = ny > 1 ? (double)j / (ny - 1) : 0;
                    double left = (1 - u) * (1 - v) * ul.m_iX + u * (1 - v) * (ur.m_iX - w) + (1 - u) * v * ll.m_iX + u * v * (lr.m_iX - w);
                    double top = (1 - u) * (1 - v) * ul.m_iY + u * (1 - v) * ur.m_iY + (1 - u) * v * (ll.m_iY - h) + u * v * (lr.m_iY - h);
                    m_wellLeft[x0 + i, y0 + j] = left;
                    m_wellTop[x0 + i, y0 + j] = top;
                }
        }

        /// <summary>Mean of the well box whose top-left pixel is (x, y) in the current image.</summary>
        private ushort GetWellAvg(CSingleImage* image, ushort x, ushort y)
        {
            double sd, min;
            return (ushort)Math.Min(ushort.MaxValue, BoxMean(x, y, m_pPre->m_iWellWidth, m_pPre->m_iWellHeight, out sd, out min));
        }

        private double BoxMean(int left, int top, int w, int h, out double sd, out double min)
        {
            double sum = 0, sum2 = 0;
            int n = 0;
            min = double.MaxValue;
            for (int y = Math.Max(0, top); y < Math.Min(m_height, top + h); y++)
                for (int x = Math.Max(0, left); x < Math.Min(m_width, left + w); x++)
                {
                    double v = m_pixels[y * m_width + x];
                    sum += v; sum2 += v * v; n++;
                    min = Math.Min(min, v);
                }
            if (n == 0) { sd = 0; min = 0; return 0; }
            double mean = sum / n;
            sd = Math.Sqrt(Math.Max(0, sum2 / n - mean * mean));
            return mean;
        }

        /// <summary>Mean and spread of the frame of width border around the well box.</summary>
        private double FrameMean(int left, int top, int w, int h, int border, out double sd)
        {
            double outerSd, outerMin, innerSd, innerMin;
            int ow = w + 2 * border, oh = h + 2 * border;
            double outer = BoxMean(left - border, top - border, ow, oh, out outerSd, out outerMin);
            double inner = BoxMean(left, top, w, h, out innerSd, out innerMin);
            int outerN = CountInImage(left - border, top - border, ow, oh), innerN = CountInImage(left, top, w, h);
            int n = outerN - innerN;
            sd = outerSd;
            return n > 0 ? (outer * outerN - inner * innerN) / n : outer;
        }

        private int CountInImage(int left, int top, int w, int h)
        {
            int cw = Math.Min(m_width, left + w) - Math.Max(0, left), ch = Math.Min(m_height, top + h) - Math.Max(0, top);
            return Math.Max(0, cw) * Math.Max(0, ch);
        }

        private void SetImage(BMImage image)
        {
            m_pixels = (ushort[])image.PixelData;
            m_width = image.size.Width;
            m_height = image.size.Height;
            if (m_pPre == null) SetImageDimension(m_width, m_height);
            if (m_pImage == null)
            {
                m_pImage = (CSingleImage*)Marshal.AllocHGlobal(sizeof(CSingleImage));
                *m_pImage = new CSingleImage();
            }
        }

        /// <summary>
        /// Finds the wells of a reference image: each starts at its predicted place (given
        /// locations, else between the chip corners) and moves, within a quarter of the well
        /// pitch, to where the well box is brightest; then its intensities are measured.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool FindWellsFromBMImage(BMImage image, C2DBoxData output, int interpolationFactor, [MarshalAs(UnmanagedType.U1)] bool isFirstReferenceImage,
            [MarshalAs(UnmanagedType.U1)] bool refineCorners, [MarshalAs(UnmanagedType.U1)] bool includeDefaultWellSize)
        {
            if (output == null || image.PixelData == null || m_pPre == null) return false;
            SetImage(image);
            if (m_predictedX != null)
            {
                m_wellLeft = new double[m_iNumXWells, m_iNumYWells];
                m_wellTop = new double[m_iNumXWells, m_iNumYWells];
                for (int i = 0; i < m_iNumXWells; i++)
                    for (int j = 0; j < m_iNumYWells; j++)
                    {
                        m_wellLeft[i, j] = m_predictedX[j, i];
                        m_wellTop[i, j] = m_predictedY[j, i];
                    }
            }
            if (m_wellLeft == null) return false;
            int w = m_pPre->m_iWellWidth, h = m_pPre->m_iWellHeight;
            int reachX = (int)Math.Max(1, Pitch(m_wellLeft, true) / 4), reachY = (int)Math.Max(1, Pitch(m_wellTop, false) / 4);
            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    int x0 = (int)Math.Round(m_wellLeft[i, j]), y0 = (int)Math.Round(m_wellTop[i, j]);
                    int bestX = x0, bestY = y0;
                    double best = double.MinValue, sd, min;
                    for (int dy = -reachY; dy <= reachY; dy++)
                        for (int dx = -reachX; dx <= reachX; dx++)
                        {
                            double m = BoxMean(x0 + dx, y0 + dy, w, h, out sd, out min);
                            if (m > best) { best = m; bestX = x0 + dx; bestY = y0 + dy; }
                        }
                    output.m_data[i, j] = Measure(bestX, bestY);
                }
                if (OnCancellationPending()) return false;
            }
            OnReportProgress(100);
            return true;
        }

        /// <summary>Measures the image at the wells found in the reference.</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool FindWellsFromBMImageUseReference(BMImage image, C2DBoxData reference, C2DBoxData output, int interpolationFactor)
        {
            if (reference == null || output == null || image.PixelData == null || m_pPre == null) return false;
            SetImage(image);
            for (int i = 0; i < m_iNumXWells; i++)
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    CBoxData r = reference.m_data[i, j];
                    if (r == null) return false;
                    output.m_data[i, j] = Measure(r.wellx, r.welly);
                    output.m_data[i, j].bwellfound = r.bwellfound;
                }
            OnReportProgress(100);
            return true;
        }

        /// <summary>Well locations (top-left, [row, column]) to start the well search from.</summary>
        public void InputPredictedWellLocations(int[,] wellLocationsX, int[,] wellLocationsY)
        {
            m_predictedX = wellLocationsX;
            m_predictedY = wellLocationsY;
        }

        private CBoxData Measure(int left, int top)
        {
            int w = m_pPre->m_iWellWidth, h = m_pPre->m_iWellHeight;
            // the background is the one-pixel frame around the well box
            int border = 1;
            double sd, min, sdBg;
            CBoxData box = new CBoxData();
            box.wellx = (ushort)Math.Max(0, left);
            box.welly = (ushort)Math.Max(0, top);
            box.ave = ToUShort(BoxMean(left, top, w, h, out sd, out min));
            box.min = ToUShort(min);
            box.stderrWell = ToUShort(sd / Math.Sqrt(Math.Max(1, CountInImage(left, top, w, h))));
            box.aveBg = ToUShort(FrameMean(left, top, w, h, border, out sdBg));
            box.stderrBg = ToUShort(sdBg);
            box.bwellfound = box.ave > box.aveBg;
            return box;
        }

        private static ushort ToUShort(double v)
        {
            return (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(v)));
        }

        private double Pitch(double[,] positions, bool alongX)
        {
            int n = alongX ? positions.GetLength(0) : positions.GetLength(1);
            if (n < 2) return alongX ? m_pPre->m_iWellWidth * 2 : m_pPre->m_iWellHeight * 2;
            return alongX ? (positions[n - 1, 0] - positions[0, 0]) / (n - 1) : (positions[0, n - 1] - positions[0, 0]) / (n - 1);
        }

        private void OnReportProgress(int percent)
        {
            ReportProgressDelegate handler = ReportProgressEvent;
            if (handler != null) handler(percent, "Finding wells");
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool BoxDataFromImage(CSingleImage* pImage, C2DBoxData pOuput, bool useReference)
        {
            if (m_wellLeft == null || m_pixels == null) return false;
            for (int i = 0; i < m_iNumXWells; i++)
                for (int j = 0; j < m_iNumYWells; j++)
                    pOuput.m_data[i, j] = Measure((int)Math.Round(m_wellLeft[i, j]), (int)Math.Round(m_wellTop[i, j]));
            return true;
        }

        #endregion

        #region curves

        /// <summary>
        /// The (fractional, 1-based) cycle at which the curve first climbs to the threshold,
        /// interpolated between the shots around the crossing (on the log of the curve when the
        /// high-quality threshold finding is set); 0 when it never does.
        /// </summary>
        private static double CalculateThresholdCt(double threshold, int n, double* curve, int* work)
        {
            if (threshold <= 0) return 0;
            for (int k = 1; k < n; k++)
            {
                work[k] = curve[k] >= threshold ? 1 : 0;
                if (curve[k] >= threshold && curve[k - 1] < threshold)
                {
                    double a = curve[k - 1], b = curve[k], t = threshold;
                    if (s_thresholdFindingHighQuality && a > 0)
                    {
                        a = Math.Log(a); b = Math.Log(b); t = Math.Log(t);
                    }
                    return k + (t - a) / (b - a);
                }
            }
            return 0;
        }

        private static void CT_SetThresholdFindingR(bool highQuality)
        {
            s_thresholdFindingHighQuality = highQuality;
        }

        /// <summary>Least-squares line through curve[from..to); returns the residual spread.</summary>
        private static double LineFit(double* curve, int from, int to, out double slope, out double offset)
        {
            int n = Math.Max(0, to - from);
            slope = 0; offset = n > 0 ? curve[from] : 0;
            if (n < 2) return 0;
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int k = from; k < to; k++) { sx += k; sy += curve[k]; sxx += (double)k * k; sxy += k * curve[k]; }
            double d = n * sxx - sx * sx;
            slope = d != 0 ? (n * sxy - sx * sy) / d : 0;
            offset = (sy - slope * sx) / n;
            double r = 0;
            for (int k = from; k < to; k++) r += Math.Pow(curve[k] - offset - slope * k, 2);
            return Math.Sqrt(r / n);
        }

        /// <summary>Noise of the baseline: residual spread of a line through cycles iB .. iB + length.</summary>
        private static double ThresholdOfBaselineLinearRemoval(int iB, int iE, int length, double* curve)
        {
            double slope, offset;
            return LineFit(curve, iB, Math.Min(iE, iB + length), out slope, out offset);
        }

        /// <summary>Baseline noise of the window from iB to the corner, clamped to [iB + iMinLength, iMaxLength].</summary>
        private static double ThresholdOfBaselineLinearRemoval(int iB, int iE, int iMinLength, int iMaxLength, double average, double* curve, bool untilCorner)
        {
            double slope, offset;
            int end = Math.Max(iB + iMinLength, Math.Min(iMaxLength, iE));
            return LineFit(curve, iB, Math.Min(end, iE), out slope, out offset);
        }

        /// <summary>
        /// Removes a linear baseline fitted from iB up to the corner cycle (at least iMinLength, at
        /// most iMaxLength cycles) and returns the threshold: ten times the baseline noise, at least
        /// the given average noise.
        /// </summary>
        private static double ThresholdOfBaselineLinearRemoval(int iB, int iE, int iMinLength, int iMaxLength, double average, int corner, double quality, double* curve, double* corrected)
        {
            int end = Math.Min(iE, Math.Min(iMaxLength, Math.Max(iB + iMinLength, corner)));
            double slope, offset;
            double noise = LineFit(curve, iB, end, out slope, out offset);
            for (int k = 0; k < iE; k++) corrected[k] = curve[k] - offset - slope * k;
            return 10 * Math.Max(noise, average);
        }

        private static double ThresholdAfterBaselineRemoval(int iB, int iE, int corner, double quality, double* curve, double* corrected)
        {
            return ThresholdOfBaselineLinearRemoval(iB, iE, 3, iE, 0, corner, quality, curve, corrected);
        }

        private static double ThresholdAfterBaselineRemoval(int iB, int iE, int iMinLength, double average, int corner, double* curve, double* corrected)
        {
            return ThresholdOfBaselineLinearRemoval(iB, iE, iMinLength, iE, average, corner, 0, curve, corrected);
        }

        /// <summary>Removes the mean of cycles iB up to the corner; threshold ten times their spread.</summary>
        private static double ThresholdOfRemovalConstantBaselineAndSecondThresholding(int iB, int iE, int corner, double quality, double* curve, double* corrected)
        {
            int end = Math.Min(iE, Math.Max(iB + 2, corner));
            double sum = 0, sum2 = 0;
            for (int k = iB; k < end; k++) { sum += curve[k]; sum2 += curve[k] * curve[k]; }
            int n = Math.Max(1, end - iB);
            double mean = sum / n, sd = Math.Sqrt(Math.Max(0, sum2 / n - mean * mean));
            for (int k = 0; k < iE; k++) corrected[k] = curve[k] - mean;
            return 10 * sd;
        }

        /// <summary>As the constant removal, optionally clipping the curve after its maximum.</summary>
        private static double ThresholdOfRemovalConstantBaselineForDerivativeProcessing(int iB, int iE, bool clippingAtMax, int corner, double quality, double* curve, double* corrected)
        {
            double threshold = ThresholdOfRemovalConstantBaselineAndSecondThresholding(iB, iE, corner, quality, curve, corrected);
            if (clippingAtMax)
            {
                int top = 0;
                for (int k = 1; k < iE; k++) if (corrected[k] > corrected[top]) top = k;
                for (int k = top + 1; k < iE; k++) corrected[k] = corrected[top];
            }
            return threshold;
        }

        /// <summary>
        /// Corner (cycle where amplification starts: the largest second difference of the curve
        /// smoothed over window cycles, before maxCycle) and raw amplification quality (rise over
        /// baseline noise) of every well of colours 1 and up.
        /// </summary>
        public void CornerPoint(int threshold, int maxCycle, int window, C2D2DDouble rn, C1D2DInt corners, C1D2DDouble quality)
        {
            int n = m_iNumShoots;
            double[] s = new double[n];
            for (int c = 1; c < m_iNumColors; c++)
                for (int x = 0; x < m_iNumXWells; x++)
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        for (int k = 0; k < n; k++)
                        {
                            double sum = 0; int cnt = 0;
                            for (int q = Math.Max(0, k - window / 2); q <= Math.Min(n - 1, k + window / 2); q++) { sum += rn.m_data[q, c].m_data[x, y]; cnt++; }
                            s[k] = sum / cnt;
                        }
                        int corner = Math.Min(threshold, n - 1);
                        double best = double.MinValue;
                        for (int k = 1; k < Math.Min(n - 1, maxCycle); k++)
                        {
                            double d2 = s[k + 1] - 2 * s[k] + s[k - 1];
                            if (d2 > best) { best = d2; corner = k; }
                        }
                        double noise, slope, offset;
                        fixed (double* p = s) noise = LineFit(p, 0, Math.Max(2, corner), out slope, out offset);
                        corners.m_data[c].m_data[x, y] = corner;
                        quality.m_data[c].m_data[x, y] = (s[n - 1] - s[0]) / Math.Max(noise, 1e-9);
                    }
        }

        /// <summary>Largest distance of data[0 .. max-min) from their least-squares line.</summary>
        public double MaxDeviationFromFitting(double[] data, int minIndex, int maxIndex, double deviation)
        {
            int n = Math.Min(data.Length, maxIndex - minIndex);
            double slope, offset;
            fixed (double* p = data) LineFit(p, 0, n, out slope, out offset);
            deviation = 0;
            for (int k = 0; k < n; k++) deviation = Math.Max(deviation, Math.Abs(data[k] - offset - slope * k));
            return deviation;
        }

        /// <summary>Least-squares polynomial of the given order through (x, y); coefficients lowest order first.</summary>
        private static void Fitting(int n, double* x, double* y, double* coefficients, int order)
        {
            DotNetMatrix.GeneralMatrix A = new DotNetMatrix.GeneralMatrix(n, order + 1);
            DotNetMatrix.GeneralMatrix b = new DotNetMatrix.GeneralMatrix(n, 1);
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j <= order; j++) A.Array[i][j] = Math.Pow(x[i], j);
                b.Array[i][0] = y[i];
            }
            DotNetMatrix.GeneralMatrix c = A.Solve(b);
            for (int j = 0; j <= order; j++) coefficients[j] = c.Array[j][0];
        }

        /// <summary>
        /// Savitzky-Golay coefficients: the weights of points -nl .. nr (in that order) giving the
        /// m-th derivative of a local polynomial of order n at point 0.
        /// </summary>
        private static void LocalPolyn(double* coefficients, int nl, int nr, int n, int m)
        {
            int size = nl + nr + 1;
            DotNetMatrix.GeneralMatrix A = new DotNetMatrix.GeneralMatrix(size, n + 1);
            for (int i = 0; i < size; i++)
                for (int j = 0; j <= n; j++)
                    A.Array[i][j] = Math.Pow(i - nl, j);
            DotNetMatrix.GeneralMatrix At = A.Transpose();
            DotNetMatrix.GeneralMatrix H = (At * A).Inverse() * At;
            double factorial = 1;
            for (int k = 2; k <= m; k++) factorial *= k;
            for (int i = 0; i < size; i++) coefficients[i] = factorial * H.Array[m][i];
        }

        /// <summary>
        /// Levenberg-Marquardt fit of the five-parameter logistic
        /// y = p0 + (p1 - p0) / (1 + (x / p2)^p3)^p4 to the points; p holds the start and the result.
        /// </summary>
        private static void Mrqfit(int numParameters, double* p, int numDataPoints, double* x, double* y)
        {
            double[] xs = new double[numDataPoints], ys = new double[numDataPoints];
            for (int i = 0; i < numDataPoints; i++) { xs[i] = x[i]; ys[i] = y[i]; }
            Func<double, double[], double> f = (t, q) => q[0] + (q[1] - q[0]) / Math.Pow(1 + Math.Pow(Math.Abs(t / q[2]), q[3]), q[4]);
            try
            {
                double[] r = Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm.LeastSquaresCurveFit.Fit(f, xs, ys, new[] { p[0], p[1], p[2], p[3], p[4] });
                for (int i = 0; i < 5; i++) p[i] = r[i];
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}

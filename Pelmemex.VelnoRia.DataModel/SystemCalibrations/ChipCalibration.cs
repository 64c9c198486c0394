/*
 * Reads the calibration chip scan layout from a CSV file in the chip run directory. It then turns
 * the run's images into two gain and offset maps. Init must succeed first, because both
 * calibration methods depend on the sizes, counts, scan orders and chamber locations it fills.
 * GetScanSystemCals uses the first block of images to build a scan-size map, averaging a
 * per-chamber fit against dose-meter readings. GetChipCalibration reads the images that follow
 * that block. It tiles a full-chip map and divides each fitted gain by the system map's gain at
 * the same scan cell. Every image index points at the second of each image pair, and every
 * intensity comes from color index 1.
 */
namespace Pelmemex.VelnoRia.DataModel.SystemCalibrations
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Drawing;
    using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
    using Pelmemex.VelnoRia.DataModel.Images;

    class ChipCalibration : CalibrationBase
    {
        /// <summary>
        /// The first column of each CSV row is compared with these keys after upper-casing both, so
        /// the match ignores case. Rows with any other key are skipped.
        /// </summary>
        private const string Chip_FullSize = "Chip Full Size";
        private const string Chip_ScanSize = "Chip Scan Size";
        private const string SysCal_TPS = "SysCal Total Position Scan";
        private const string SysCal_SO = "SysCal Scan Order";
        private const string SysCal_TSEP = "SysCal Time Scan At Each Position";
        private const string SysCal_NCalChambers = "Number of Calibiration Chambers";
        /// <summary>
        /// This is a prefix. The rest of the first column is the chamber number, counted from 1.
        /// </summary>
        private const string SysCal_CalChamber = "Calibration Chamber Location #";

        private const string ChipCal_TPS = "ChipCal Total Position Scan";
        private const string ChipCal_SO = "ChipCal Scan Order";
        private const string ChipCal_TSEP = "ChipCal Time Scan At Each Position";

        // Containers for Calibration Chip Scan Config.
        Point nChipFullSize = new Point();                 // Full Size of the Chip
        Point nChipScanSize = new Point();                 // Scan Size of the Chip
        Point nNumOfSysCalScans = new Point();             // Num of row scan and column scan for System Cal.
        int nTimeForSysCals = 0;                    // Num of Timing for System Calibration
        /// <summary>
        /// Stays null until the chamber-count row is read. That row must come before any chamber
        /// location row, and every chamber number must fall within that count.
        /// </summary>
        Point[] nCalChamberLocs = null;             // Array of chamber positions for System Calibration
        /// <summary>
        /// Keeps the enum's default value if the file has no scan order row. The calibration
        /// methods then return null unless that default is the order they require.
        /// </summary>
        ScanOrder enSysCalScanOrder;

        Point nNumOfChipCalScans = new Point();           // Num of row scan and column scan
        int nTimeForChipCals = 0;                   // Num of Timing in Dose Meter response for Chip Calibration
        ScanOrder enChipCalScanOrder;

        /// <summary>
        /// Returns false if the file is missing. It also returns false if any row throws while
        /// being parsed, for example a missing column, a non-numeric field, an unknown scan order
        /// name or a chamber row with no array to write into. Rows read before the failure stay in
        /// the fields. Returns true only when every row parses.
        /// </summary>
        public bool Init(string chiprunDirectory)
        {
            string filename = Path.Combine(chiprunDirectory, "CalibrationChipScanConfig (510x).csv");
            if (!File.Exists(filename))
            {
                return false;
            }

            bool result = true;

            StreamReader sr = null;
            try
            {
                char[] EquSign = new char[] { ',' };

                sr = new StreamReader(filename);

                string line = sr.ReadLine();
                while (line != null)
                {
                    string[] values = line.Split(EquSign);
                    // A blank line splits into a single empty field, matches no key and is
                    // ignored.
                    if (values[0].ToUpper() == Chip_FullSize.ToUpper())
                    {
                        nChipFullSize.X = Convert.ToInt32(values[1]);
                        nChipFullSize.Y = Convert.ToInt32(values[2]);
                    }
                    else if (values[0].ToUpper() == Chip_ScanSize.ToUpper())
                    {
                        nChipScanSize.X = Convert.ToInt32(values[1]);
                        nChipScanSize.Y = Convert.ToInt32(values[2]);
                    }
                    else if (values[0].ToUpper() == SysCal_TPS.ToUpper())
                    {
                        nNumOfSysCalScans.X = Convert.ToInt32(values[1]);
                        nNumOfSysCalScans.Y = Convert.ToInt32(values[2]);
                    }
                    else if (values[0].ToUpper() == ChipCal_TPS.ToUpper())
                    {
                        nNumOfChipCalScans.X = Convert.ToInt32(values[1]);
                        nNumOfChipCalScans.Y = Convert.ToInt32(values[2]);
                    }
                    else if (values[0].ToUpper() == SysCal_SO.ToUpper())
                    {
                        enSysCalScanOrder = (ScanOrder)Enum.Parse(typeof(ScanOrder), values[1]);
                    }
                    else if (values[0].ToUpper() == ChipCal_SO.ToUpper())
                    {
                        enChipCalScanOrder = (ScanOrder)Enum.Parse(typeof(ScanOrder), values[1]);
                    }
                    else if (values[0].ToUpper() == SysCal_TSEP.ToUpper())
                    {
                        nTimeForSysCals = Convert.ToInt32(values[1]);
                    }
                    else if (values[0].ToUpper() == ChipCal_TSEP.ToUpper())
                    {
                        nTimeForChipCals = Convert.ToInt32(values[1]);
                    }
                    else if (values[0].ToUpper() == SysCal_NCalChambers.ToUpper())
                    {
                        nCalChamberLocs = new Point[Convert.ToInt32(values[1])];
                    }
                    else if (values[0].ToUpper().StartsWith(SysCal_CalChamber.ToUpper()))
                    {
                        // For example, "Calibration Chamber Location #3" leaves "3" after the
                        // prefix, so the point goes into slot 2.
                        int pos = Convert.ToInt32(values[0].Substring(SysCal_CalChamber.Length)) - 1;
                        nCalChamberLocs[pos].X = Convert.ToInt32(values[1]);
                        nCalChamberLocs[pos].Y = Convert.ToInt32(values[2]);
                    }
                    line = sr.ReadLine();
                }
            }
            catch
            {
                result = false;
            }
            finally
            {
                // Closing in finally releases the file whether the parse finished or failed.
                if (sr != null)
                {
                    sr.Close();
                }
                sr = null;
            }

            return result;
        }

        /// <summary>
        /// Returns null unless the system scan order is bottom-right to top-left row by row.
        /// Otherwise it visits scan positions from the last row and column backward and takes
        /// nTimeForSysCals images at each. It records each chamber's mean intensity and dose-meter
        /// reading at its shifted cell. Then it fits gain and offset per chamber and cell and
        /// averages the fits over the chambers.
        /// </summary>
        public GainAtColor GetScanSystemCals(Dye dye, C2D2DBoxData cData, ArrayList imageList)
        {
            if (enSysCalScanOrder != ScanOrder.RowByRow_BR2TL)
                return null;

            int sparseXN = nChipScanSize.X;    // sparse scan
            int sparseYN = nChipScanSize.Y;    // sparse scan

            GainAtColor syscal = new GainAtColor(sparseXN, sparseYN, dye);

            int nch = nCalChamberLocs.Length;
            // Both arrays are indexed by cell x, cell y, chamber and time. Cells a chamber never
            // reaches keep zeros.
            double[,,,] bimaDN = new double[sparseXN, sparseYN, nch, nTimeForSysCals];
            double[,,,] doseMeter = new double[sparseXN, sparseYN, nch, nTimeForSysCals];

            int cnt_scanned_image = 0;

            Point[,] prevLoc = null;

            syscal.MaxScanShift = 0;
            // The search starts from image 0 in color 1, the same image the first loop pass reads.
            InitPrevLoc(ref prevLoc, cData, 1, cnt_scanned_image, sparseXN, sparseYN);

            for (int yn = nNumOfSysCalScans.Y - 1; yn >= 0; yn--)
            {
                for (int xn = nNumOfSysCalScans.X - 1; xn >= 0; xn--)
                {
                    for (int k = 0; k < nTimeForSysCals; k++)
                    {
                        // A round of imaging
                        syscal.MaxScanShift = GetMaxScanShift(ref prevLoc, cData, 1, syscal.MaxScanShift, cnt_scanned_image, sparseXN, sparseYN);

                        for (int i = 0; i < nch; i++)
                        {
                            // The shift grows as xn falls. With 3 scan columns, xn = 2 adds 0 and
                            // xn = 0 adds 2, so a chamber at x = 5 is read at cells 5, 6 and 7.
                            int xcnt = nCalChamberLocs[i].X + (nNumOfSysCalScans.X - 1 - xn);
                            int ycnt = nCalChamberLocs[i].Y + (nNumOfSysCalScans.Y - 1 - yn);
                            // Shifted positions outside the scan grid are skipped, which leaves
                            // their entries at zero.
                            if (xcnt >= 0 && xcnt < sparseXN && ycnt >= 0 && ycnt < sparseYN)
                            {
                                bimaDN[xcnt, ycnt, i, k] = cData.m_data[cnt_scanned_image, 1].m_data[xcnt, ycnt].ave;
                                // Images come in pairs, and only the second of each pair (index
                                // 2n+1) supplies the dose-meter reading.
                                Pelmemex.VelnoRia.DataModel.Images.BMImage bmImage = imageList[cnt_scanned_image * 2 + 1] as Pelmemex.VelnoRia.DataModel.Images.BMImage;
                                doseMeter[xcnt, ycnt, i, k] = bmImage.DoseMeterReading;
                            }
                        }
                        // One counter runs across every position and time step. The image list
                        // must therefore be ordered with rows descending, then columns descending,
                        // then time.
                        cnt_scanned_image++;
                    }
                }
            }

            for (int yc = 0; yc < sparseYN; yc++)
            {
                for (int xc = 0; xc < sparseXN; xc++)
                {
                    double gain_sum = 0, ofst_sum = 0;
                    for (int i = 0; i < nch; i++)
                    {
                        double[] Bkgd = new double[nTimeForSysCals];
                        double[] DoseMeter = new double[nTimeForSysCals];

                        for (int k = 0; k < nTimeForSysCals; k++)
                        {
                            Bkgd[k] = bimaDN[xc, yc, i, k];
                            DoseMeter[k] = doseMeter[xc, yc, i, k];
                        }

                        double gainAtXY = 0, ofstAtXY = 0;
                        // The dose-meter series and the intensity series for one chamber go to
                        // SolveGainAndOffset, which returns the gain and offset through the two
                        // ref arguments.
                        SolveGainAndOffset(DoseMeter, Bkgd, ref gainAtXY, ref ofstAtXY);
                        gain_sum += gainAtXY;
                        ofst_sum += ofstAtXY;
                    }
                    // Each chamber's fit counts equally in the average, including fits made from
                    // the all-zero series of chambers that never reached this cell.
                    syscal.gains[xc, yc] = gain_sum / nch;
                    syscal.offsets[xc, yc] = ofst_sum / nch;
                }
            }

            syscal.NormalizeGains();

            return syscal;
        }

        /// <summary>
        /// Returns null unless the chip scan order is column-to-column zigzag. It builds a
        /// full-chip map from tiles of scan size. It reads nTimeForChipCals images for every tile
        /// and fits each cell against the dose-meter readings. Each gain is stored relative to the
        /// system calibration gain at the same cell within the tile.
        /// </summary>
        public GainAtColor GetChipCalibration(Dye dye, C2D2DBoxData cData, ArrayList imageList, GainAtColor sysCal)
        {
            // Only ScanOrder_Col2Col support for Chip calibration
            if (enChipCalScanOrder != ScanOrder.Col2Col_ZIG)
                return null;

            int fullSzX = nChipFullSize.X;       // full size of chip
            int fullSzY = nChipFullSize.Y;       // full size of chip

            GainAtColor chipCal = new GainAtColor(fullSzX, fullSzY, dye);

            int sparseXN = nChipScanSize.X;    // sparse scan
            int sparseYN = nChipScanSize.Y;    // sparse scan

            // The chip images follow the system images. For example, a 3 by 2 system scan with 4
            // time steps uses images 0 to 23, so the chip images start at 24.
            int cnt_scanned_image = nNumOfSysCalScans.X * nNumOfSysCalScans.Y * nTimeForSysCals;

            Point[,] prevLoc = null;

            chipCal.MaxScanShift = 0;
            // Initial find location for each smaller chamber.
            InitPrevLoc(ref prevLoc, cData, 1, cnt_scanned_image - 1, sparseXN, sparseYN);

            // Despite the names, xn steps through tiles along Y up to the Y count, and yn steps
            // through tiles along X, as the destination index shows.
            for (int xn = 0; xn < nNumOfChipCalScans.Y; xn++)
            {
                for (int yn = 0; yn < nNumOfChipCalScans.X; yn++)
                {
                    for (int yc = 0; yc < sparseYN; yc++)
                    {
                        for (int xc = 0; xc < sparseXN; xc++)
                        {
                            double[] Bkgd = new double[nTimeForChipCals];
                            double[] DoseMeter = new double[nTimeForChipCals];

                            for (int k = 0; k < nTimeForChipCals; k++)
                            {
                                // For example, with 2 tiles along X and 3 time steps, tile xn = 1,
                                // yn = 0 at k = 2 reads image base + (1*2 + 0)*3 + 2 = base + 8.
                                int cur_image_index = cnt_scanned_image + (xn * nNumOfChipCalScans.X + yn) * nTimeForChipCals + k;
                                Pelmemex.VelnoRia.DataModel.Images.BMImage bmImage = imageList[cur_image_index * 2 + 1] as Pelmemex.VelnoRia.DataModel.Images.BMImage;
                                // The scan shift is updated once per image, only while the first
                                // cell of the tile is being read.
                                if (xc == 0 && yc == 0)
                                {
                                    chipCal.MaxScanShift = GetMaxScanShift(ref prevLoc, cData, 1, chipCal.MaxScanShift, cur_image_index, sparseXN, sparseYN);
                                }
                                DoseMeter[k] = bmImage.DoseMeterReading;
                                Bkgd[k] = cData.m_data[cur_image_index, 1].m_data[xc, yc].ave;
                            }

                            double gainAtXY = 0, offsetAtXY = 0;
                            SolveGainAndOffset(DoseMeter, Bkgd, ref gainAtXY, ref offsetAtXY);
                            // Dividing by the system gain at the same scan cell makes this gain
                            // relative to that cell. So sysCal must be at least scan size, and a
                            // zero gain there yields an infinite or NaN value.
                            double relativeGain = gainAtXY / sysCal.gains[xc, yc];
                            // Tile offsets place the cell in the full-chip map. For example, with
                            // 10 scan columns, yn = 1 and xc = 3 land in column 13.
                            chipCal.gains[yn * sparseXN + xc, xn * sparseYN + yc] = relativeGain;
                            chipCal.offsets[yn * sparseXN + xc, xn * sparseYN + yc] = offsetAtXY;
                        }
                    }
                }
            }
            chipCal.NormalizeGains();

            return chipCal;
        }
    }
}

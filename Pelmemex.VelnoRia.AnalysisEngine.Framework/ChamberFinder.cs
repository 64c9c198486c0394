/*
 * Rips chamber positions for chips whose blocks are interlaced, counts cells in each well, and
 * computes the ratio of reporter intensity to reference intensity for each well. Primary ripping
 * first sets the block layout to a single block and reorders the box data so that the rows or
 * columns of the blocks alternate. It then rips colour 0 of each shot that still needs it, maps
 * the result back into block order, and restores the block counts from the chip-run wrapper. The
 * ratio methods can smooth backgrounds and correct for dose-meter readings, spectral cross-talk
 * and uniformity. They clamp low values to the caller's invalid marker and then run a median
 * filter over the result. Well, shot and colour counts are shared fields that most methods read;
 * the counts used here are copied from the wrapper during primary ripping.
 */
#region << Using statements >>

using Pelmemex.VelnoRia.AnalysisEngine.GenotypingClusteringAlgorithms;
using Pelmemex.VelnoRia.AnalysisEngine.GridRegistration;
using Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.Protocol;
using Pelmemex.VelnoRia.ErrorHandle;
using ModuleManagement;
using ModuleManagement.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Systems.SystemConfigManager;

#endregion

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {

        #region << Variables >>

        #region << Public Variables >>

        public CZenrevioAlgFW m_fw;
        /// <summary>
        /// Supplies the chip's well, block, shot and colour counts, the corner flags and the data
        /// folder. This code only reads it, so RestoreSystemParameters can always copy the real
        /// block layout back from it.
        /// </summary>
        public ChipRunWrapper m_chiprunWrapper;
        public ChipRun m_chipRun;
        public VelnoRia.Common.ImagingProcessing.GridFinderManagedLayer myGridFinder;
        /// <summary>
        /// Well counts for the whole chip, copied from the wrapper. Unlike the block counts, they
        /// have the same values during primary ripping and after it.
        /// </summary>
        public int m_iNumXWells;
        public int m_iNumYWells;
        public int m_iNumShoots;
        public int m_iNumColors;
        /// <summary>
        /// Block counts are forced to 1 while primary ripping runs, so the interlaced chip is
        /// ripped as one block, and are copied back from the wrapper afterwards. Methods that need
        /// the real layout read the wrapper's counts instead.
        /// </summary>
        public int m_iNumXBlocks;
        public int m_iNumYBlocks;
        /// <summary>
        /// Index 0 is the reference dye, whose net intensity is the ratio denominator. Each index j
        /// from 1 on is a reporter dye, matched with probeTypeArray[j - 1].
        /// </summary>
        public string[] m_strDyeNames;

        #endregion

        #region << Private Variables >>

        /// <summary>
        /// Set to true only when GridFindingSensitivity is exactly -100; any other value leaves it
        /// false.
        /// </summary>
        private bool m_bPlaceGridInPlace = false;
        /// <summary>
        /// Both corner flags are copied from the wrapper at the start of primary ripping.
        /// </summary>
        private bool m_bHasChipConrners = false;
        private bool m_bCornersWereManuallyFound = false;
        private bool bLastCtThresholdByControl = false;
        bool[,] astrayedChambers;
        public Point[] chipCorners;
        public Point[] blockCorners;
        bool isVelnoriaXTagChecked = false;
        bool has_velnoriaXtag = false;
        bool isEP1TagChecked = false;
        bool has_ep1tag = false;
        private const int DEGREES_OF_FREEDOM_PER_NODE = 2;
        private const double PanelBasedThresholdIndicator = 90909;
        private const double EPSILON = 1e-12;
        C1D2DDouble amplificationQuality;
        C2D2DDouble Rn;
        C1D2DInt corners;
        C1D2DDouble rampQuality;
        private OrderedDictionary<string, List<Tuple<int, int>>> chamberGroupDictionary;
        private bool manualCallResetFlag = false;
        /// <summary>
        /// Static, so one value is shared by every ChamberFinder instance.
        /// </summary>
        private static bool isCallOrderSwitch = false;
        #endregion

        #region << NTC related >>

        private const double NTC_OFFSET = 0.1;
        double[] meanNTCXs;
        double[] meanNTCYs;
        bool[] validNTC; //whether there is enough data point to determine the NTC of a subarray, if there is not enough data in that subarray, the value will be zero 
        double globalNTC_X = 0, globalNTC_Y = 0; //The NTC neasured from the entire chip
        double meanOfMeanNTCXs = 0, meanOfMeanNTCYs = 0;
        #endregion

        #region << SNP relatedd >>

        private double[] snpOffsetX;
        private double[] snpOffsetY;
        private double[][] affineParameters;
        #endregion

        #region << Data Points Across Multiple Assays >>

        private double[][][] dataPointsAllAssays;
        #endregion

        #region << Constants >>

        private const double FRACTION_OF_CHIPRUN_VS_DATABASE_TIME = 0.75; //Denote how many fraction of total progress bar that is for chip run; the rest is for database.
        private const bool reportProgress = true; // Flag for progress bar
        private List<IDataPoint> dataPoints;
        private GenotypingClusteringAlgorithm genotypingClusteringAlgorithm;
        private double[] tempSnpPanelMatchingScore;

        //This is used in normalized intensity calculation for PanelBased method.
        //We tried this parameter to make Rox normalized intensity look like what was done before integrating CNV for DDPCR: 0 and 0.2. Either is fine for phase 2.
        //At this moment, this UNSPECIFIED_CONTRIBUTION_FACTOR should always be set as 0 if not they drift enough that it affects calls.
        private const double UNSPECIFIED_CONTRIBUTION_FACTOR = 0;

        #endregion

        #endregion
        /// <summary>
        /// Rips only colour 0, and only for shots whose first well is still null, so shots already
        /// ripped are left alone. pars must hold exactly two ints, the iteration limit and the dot
        /// stop count; anything else keeps the defaults of 1 and 0. In real-time mode only shots
        /// listed in shotIndexesToProcess are visited. Block counts are collapsed to 1 for the
        /// ripping and restored from the wrapper before each return.
        /// </summary>
        public eAnalysisERROR PrimaryRippingM1InterlaceBlockBased(ArrayList input, ArrayList pars, ref ArrayList output, bool realTime = false) // stop criteria. if there are less than this number of valid objects in one block, stop ripping
        {
            int maxIterationTimes = 1;
            int iDotStopCriteria = 0; // if there are less than this number of valid objects in one block, stop ripping
            if (pars != null)
            {
                if (pars.Count == 2)
                {
                    if (pars[0] is int && pars[1] is int)
                    {
                        maxIterationTimes = (int)pars[0];
                        iDotStopCriteria = (int)pars[1];
                    }
                }
            }
            #region << Overwrite original RipSingleRowInterlaceBlock in AnalysisEngine >>

            // A positive sensitivity in the chip definition overrides the stop count passed in
            // pars.
            if (this.m_chipRun.chipDefinition.AnalysisSettings.GridFindingSensitivity > 0)
            {
                iDotStopCriteria = this.m_chipRun.chipDefinition.AnalysisSettings.GridFindingSensitivity;
            }

            // The value -100 is checked on its own; because it is not positive, it leaves the stop
            // count from pars unchanged.
            m_bPlaceGridInPlace = (m_chipRun.chipDefinition.AnalysisSettings.GridFindingSensitivity == -100); //revised for reduxtools.

            //Override the global system parameter temporarily because the different function is called for this sigle block interlace design.
            SetSingleInterlaceBlockSystemParamters();
            // Shot, colour and corner settings are refreshed from the wrapper on every call,
            // before anything below uses them.
            m_iNumShoots = m_chiprunWrapper.m_iNumShoots;
            m_iNumColors = m_chiprunWrapper.m_iNumColors;
            m_bHasChipConrners = m_chiprunWrapper.m_bHasChipConrners;
            m_bCornersWereManuallyFound = m_chiprunWrapper.m_bCornersWereManuallyFound;
            #endregion

            // Reports 0% before any ripping. A failing handler is rethrown as a progress-report
            // exception, which ends the call before any shot is ripped.
            if (m_backendReportProgress != null)
            {
                try
                {
                    m_backendReportProgress(this, new VelnoRiaProgressEventArgs(0, this.strProcessMessages));
                }
                catch
                {
                    throw new PelmemexProgressReportException("Progress failed at primary ripping start.");
                }
            }

            // progressUnit is the share of 99% given to each shot-colour pair. For example, 40
            // shots and 2 colours give 99 / 80 = 1.2375, and this value is passed to each ripping
            // call.
            double progressUnit = m_iNumShoots * m_iNumColors;

            progressUnit = 99 / progressUnit;

            // al holds the whole-chip grid size that every new C2DBoxData below is built with.
            ArrayList al = new ArrayList();
            al.Add(m_iNumXWells);
            al.Add(m_iNumYWells);

            //700963: Single_Block design timing issue.
            //The original results box data cannot be used because interlace row/columns are requiered to organize the results box. If getting from original data box, percentage drop and the actual
            //results area are different (shifted postion). Needs an interlace conversion back.
            C2D2DBoxData ddBox = (C2D2DBoxData)output[0];
            // Starts with the same shot-by-colour size as the output, so ripping works in a
            // separate container that holds wells in interlaced order.
            C2D2DBoxData ddBoxInterlaced = new C2D2DBoxData(ddBox.Dim);
            ddBoxInterlaced.Init();
            // In real-time mode, the latest listed shot that already has colour-0 data is placed
            // into the interlaced container before any new shot is ripped.
            if (realTime)
            {
                RestoreInterlacedBoxDataFromBoxDataForPrimaryRipping(ddBox, al, ddBoxInterlaced);
            }

            for (int s = 0; s < m_iNumShoots; s++)
            {
                if (!realTime || shotIndexesToProcess.Contains(s))
                {
                    // Only colour 0 is ripped here, because the loop bound is 1 and not
                    // m_iNumColors.
                    for (int color = 0; color < 1; color++)
                    {
                        // A missing colour-0 box for the shot is created at whole-chip size before
                        // the shot is checked for earlier ripping.
                        if (ddBox.m_data[s, color] == null)
                        {
                            ddBox.m_data[s, color] = new C2DBoxData(al);
                            ddBox.m_data[s, color].Init();
                        }

                        // A null first well marks a shot that has not been ripped yet.
                        if (ddBox.m_data[s, color].m_data[0, 0] == null)
                        {
                            if (ddBoxInterlaced.m_data[s, color] == null)
                            {
                                ddBoxInterlaced.m_data[s, color] = new C2DBoxData(al);
                                ddBoxInterlaced.m_data[s, color].Init();
                            }

                            // Ripping runs while both block counts are 1, so it sees the whole
                            // chip as one block in interlaced order.
                            eAnalysisERROR error = RipSingleRowInterlaceBlock(maxIterationTimes, iDotStopCriteria, progressUnit, al, s, ddBoxInterlaced);

                            if (error != eAnalysisERROR.EA_NO_ERROR)
                            {
                                // Block counts must be restored before this early return;
                                // otherwise later callers would still see a single block.
                                RestoreSystemParameters();
                                return error;
                            }

                            C2DBoxData dBoxInterlaced = ddBoxInterlaced.m_data[s, color];
                            C2DBoxData dBox = ddBox.m_data[s, color];
                            // Copies the ripped interlaced wells back into block order in the
                            // output box.
                            AssignSingleInterlaceBlock_dBoxDataToTwoBlocks_dBoxData(dBoxInterlaced, dBox);
                        }
                    }
                }
            }
            RestoreSystemParameters();
            return eAnalysisERROR.EA_NO_ERROR;
        }

        /// <summary>
        /// Keeps the well counts at whole-chip values and sets one block in each direction;
        /// RestoreSystemParameters undoes this.
        /// </summary>
        private void SetSingleInterlaceBlockSystemParamters()
        {
            m_iNumXWells = m_chiprunWrapper.m_iNumXWells;
            m_iNumYWells = m_chiprunWrapper.m_iNumYWells;

            m_iNumXBlocks = 1;
            m_iNumYBlocks = 1;
        }

        /// <summary>
        /// Copies all four layout counts back from the wrapper, so it also undoes any other change
        /// made to them in the meantime.
        /// </summary>
        private void RestoreSystemParameters()
        {
            m_iNumXWells = m_chiprunWrapper.m_iNumXWells;
            m_iNumYWells = m_chiprunWrapper.m_iNumYWells;
            m_iNumXBlocks = m_chiprunWrapper.m_iNumXBlocks;
            m_iNumYBlocks = m_chiprunWrapper.m_iNumYBlocks;
        }

        private void RestoreInterlacedBoxDataFromBoxDataForPrimaryRipping(C2D2DBoxData ddBox, ArrayList al, C2D2DBoxData ddBoxInterlaced)
        {
            // Works on colour 0 only. Nothing is restored when no listed shot has colour-0 data
            // yet.
            int cycleIndex = GetRestoreCycleIndex(ddBox, 0);
            if (cycleIndex >= 0)
            {
                RestoreInterlacedBoxDataFromBoxData(ddBox, cycleIndex, 0, al, ddBoxInterlaced);
            }
        }

        /// <summary>
        /// Walks shotIndexesToProcess in list order and keeps the last shot whose box for the
        /// colour exists, or returns -1 if none does. For example, a list of 3, 4, 5 with boxes
        /// only for shots 3 and 4 gives 4.
        /// </summary>
        private int GetRestoreCycleIndex(C2D2DBoxData ddBox, int for_color)
        {
            int cycleIndex = -1;
            foreach (int i in shotIndexesToProcess)
            {
                if (ddBox.m_data[i, for_color] != null)
                    cycleIndex = i;
            }
            return cycleIndex;
        }

        /// <summary>
        /// Builds a new interlaced box for shot i and colour j from the box in block order, using
        /// the whole-chip grid size held in al.
        /// </summary>
        private void RestoreInterlacedBoxDataFromBoxData(C2D2DBoxData ddBox, int i, int j, ArrayList al, C2D2DBoxData ddBoxInterlaced)
        {
            C2DBoxData dBox = ddBox.m_data[i, j];
            // Only this one cell of the interlaced container is replaced; the others are kept.
            ddBoxInterlaced.m_data[i, j] = new C2DBoxData(al);
            ddBoxInterlaced.m_data[i, j].Init();
            C2DBoxData dBoxInterlaced = ddBoxInterlaced.m_data[i, j];
            SetInterlaceBoxDataFromBoxData(dBox, dBoxInterlaced);
        }

        /// <summary>
        /// Reorders wells from block order to interlaced order using the wrapper's real block
        /// counts; only one direction may have more than one block. With blocks stacked in Y, row j
        /// of block yBlock goes to interlaced row j * numYBlocks + yBlock. For example, 2 blocks of
        /// 5 rows put source row 6 (block 1, row 1) at row 3, so the rows of the two blocks
        /// alternate. Blocks placed side by side are handled the same way on columns.
        /// </summary>
        private void SetInterlaceBoxDataFromBoxData(C2DBoxData dBox, C2DBoxData dBoxInterlaced)
        {
            int numXBlocks = m_chiprunWrapper.m_iNumXBlocks;
            int numYBlocks = m_chiprunWrapper.m_iNumYBlocks;

            if (numXBlocks > 1 && numYBlocks > 1)
                throw new Exception("Interlaced blocks are allowed in only one direction!");

            // Integer division: if the well count is not a multiple of the block count, the
            // leftover wells fall outside every block and are not moved.
            int numWellsInOneBlockX = m_iNumXWells / numXBlocks;
            int numWellsInOneBlockY = m_iNumYWells / numYBlocks;

            if (numYBlocks > 1 && numXBlocks == 1)
            {
                for (int j = 0; j < numWellsInOneBlockY; j++)
                {
                    for (int i = 0; i < numWellsInOneBlockX; i++)
                    {
                        for (int yBlock = 0; yBlock < numYBlocks; yBlock++)
                        {
                            int yOffset = yBlock * numWellsInOneBlockY;
                            CBoxData child = dBox.m_data[i, j + yOffset];
                            int k = j * numYBlocks + yBlock;
                            dBoxInterlaced.m_data[i, k] = child;
                        }
                    }
                }
            }
            else
            {
                // Also taken when there is one block in both directions; numXBlocks is then 1 and
                // each well maps to itself.
                for (int j = 0; j < numWellsInOneBlockY; j++)
                {
                    for (int i = 0; i < numWellsInOneBlockX; i++)
                    {
                        for (int xBlock = 0; xBlock < numXBlocks; xBlock++)
                        {
                            int xOffset = xBlock * numWellsInOneBlockX;
                            CBoxData child = dBox.m_data[i + xOffset, j];
                            int k = i * numXBlocks + xBlock;
                            dBoxInterlaced.m_data[k, j] = child;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of SetInterlaceBoxDataFromBoxData. Interlaced cell (numXBlocks * i + xBlock,
        /// numYBlocks * j + yBlock) goes to (i + numWellsInOneBlockX * xBlock, j +
        /// numWellsInOneBlockY * yBlock). For example, with 2 X blocks of 4 columns, interlaced
        /// column 5 (i 2, xBlock 1) lands in column 6. Each destination receives a new CBoxData
        /// built from the interlaced one.
        /// </summary>
        private void AssignSingleInterlaceBlock_dBoxDataToTwoBlocks_dBoxData(C2DBoxData dBoxInterlaced, C2DBoxData dBox)
        {
            // Uses the wrapper's block counts rather than m_iNumXBlocks and m_iNumYBlocks, because
            // those fields are 1 while primary ripping runs.
            int numYBlocks = m_chiprunWrapper.m_iNumYBlocks;
            int numXBlocks = m_chiprunWrapper.m_iNumXBlocks;

            int numWellsInOneBlockY = m_iNumYWells / numYBlocks;
            int numWellsInOneBlockX = m_iNumXWells / numXBlocks;

            for (int j = 0; j < m_iNumYWells / numYBlocks; j++)
            {
                for (int i = 0; i < m_iNumXWells / numXBlocks; i++)
                {
                    for (int yBlock = 0; yBlock < numYBlocks; yBlock++)
                    {
                        for (int xBlock = 0; xBlock < numXBlocks; xBlock++)
                        {
                            int yOffset = numYBlocks * j + yBlock;
                            int xOffset = numXBlocks * i + xBlock;
                            CBoxData child = dBoxInterlaced.m_data[xOffset, yOffset];
                            int yDestination = j + numWellsInOneBlockY * yBlock;
                            int xDestination = i + numWellsInOneBlockX * xBlock;
                            dBox.m_data[xDestination, yDestination] = new CBoxData(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Need to rebuild data box for second ripping because thermal couple is not using the same interlace patern as the background color.
        /// </summary>
        private void RestoreInterlaceBoxDataFromBoxDataForSecondaryRipping(C2D2DBoxData ddBox, ArrayList al, C2D2DBoxData ddBoxInterlaced)
        {
            // The shot is chosen by looking at colour 1, before the interlaced container is
            // initialised.
            int cycleIndex = GetRestoreCycleIndex(ddBox, 1);
            ddBoxInterlaced.Init();
            // Colour 0 is restored for every shot that has data, not only for the shots in
            // shotIndexesToProcess.
            for (int i = 0; i < m_iNumShoots; i++)
            {
                if (ddBox.m_data[i, 0] != null)
                {
                    RestoreInterlacedBoxDataFromBoxData(ddBox, i, 0, al, ddBoxInterlaced);
                }
            }
            // Colours 1 and above are restored only from that one shot. The value -1 (none found)
            // is excluded.
            if (cycleIndex >= 0)
            {
                for (int j = 1; j < m_iNumColors; j++)
                {
                    RestoreInterlacedBoxDataFromBoxData(ddBox, cycleIndex, j, al, ddBoxInterlaced);
                }
            }
        }

        #region << Progress Event >>

        /// <summary>
        /// Handlers are added and removed through BackendReportProgress. The ripping code raises
        /// this field directly and skips it when no handler is attached.
        /// </summary>
        private event OnVelnoRiaReportProgress m_backendReportProgress;

        /// <summary>
        /// Progress event.
        /// </summary>
        public event OnVelnoRiaReportProgress BackendReportProgress
        {
            add
            {
                this.m_backendReportProgress += value;
            }
            remove
            {
                this.m_backendReportProgress -= value;
            }
        }

        #endregion

        /// <summary>
        /// Returns the list object itself, so a caller that changes it also changes which shots
        /// real-time ripping and restoring visit.
        /// </summary>
        public List<int> ShotIndexesToProcess
        {
            get
            {
                return shotIndexesToProcess;
            }
        }

        /// <summary>
        /// Counts cells in each well for every colour from 1 on, using shot 0's image and box
        /// positions; colour 0 gets no count. Does nothing when the chip definition has no
        /// UnicellAnalysis. If an image fails to load, the call ends with EA_IMAGE_LOADING_FAILED
        /// and the counts already written for earlier colours stay in place.
        /// </summary>
        public eAnalysisERROR CountingCells(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            C2D2DBoxData ddBox = (C2D2DBoxData)input[0];
            C1D2DDouble d1 = (C1D2DDouble)output[0];
            if (m_chipRun.chipDefinition.CamberInformation.UCAnalysis == null)
                return eAnalysisERROR.EA_NO_ERROR;
            ArrayList al = new ArrayList();
            al.Add(m_iNumXWells);
            al.Add(m_iNumYWells);
            for (int color2 = 1; color2 < m_iNumColors; color2++)
            {
                // A grid is created only when it is missing, so an existing grid for the colour is
                // overwritten well by well.
                if (d1.m_data[color2] == null)
                {
                    d1.m_data[color2] = new C2DDouble(al);
                    d1.m_data[color2].Init();
                }
                BMImage image = m_chipRun.GetBMImageFromImageIndex(0, m_strDyeNames[color2]);
                if (!image.LoadFromFile(m_chiprunWrapper.m_strDataFolder + image.FileName))
                {
                    return eAnalysisERROR.EA_IMAGE_LOADING_FAILED;
                }
                UnicellAnalysis ucAnalysis = m_chipRun.chipDefinition.CamberInformation.UCAnalysis;
                for (int welly = 0; welly < m_iNumYWells; welly++)
                {
                    for (int wellx = 0; wellx < m_iNumXWells; wellx++)
                    {
                        // The region is placed from the well's position in shot 0's box for this
                        // colour, then adjusted by the camera rotation and scaled by chamber
                        // spacing and pixel resolution.
                        Rectangle roi = ucAnalysis.GetRegionPixelDefinition((int)ddBox.m_data[0, color2].m_data[wellx, welly].wellx, (int)ddBox.m_data[0, color2].m_data[wellx, welly].welly, m_chipRun.CCDCamera.ImageRotationRelatedToChipDefinition,
                            m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX, m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY, m_chipRun.CCDCamera.PixelResolution.X, m_chipRun.CCDCamera.PixelResolution.Y);
                        int thre = GetThre(color2, wellx, welly, ddBox);
                        d1.m_data[color2].m_data[wellx, welly] = GetNumberOfCells(image, roi, thre);
                    }
                }
                // Releases the pixel array once this colour is counted, before the next colour's
                // image is loaded.
                image.PixelData = null;
            }
            return eAnalysisERROR.EA_NO_ERROR;
        }

        /// <summary>
        /// The threshold is twice the lowest mean well intensity in a 7 x 7 window of wells centred
        /// on (x, y), cut off at the grid edges. A corner well therefore looks at only a 4 x 4
        /// window, and a lowest mean of 400 gives a threshold of 800.
        /// </summary>
        private int GetThre(int c, int x, int y, C2D2DBoxData ddBox)
        {
            int xmin = x - 3;
            int xmax = x + 3;
            int ymin = y - 3;
            int ymax = y + 3;
            int v_min = 65535;
            xmin = Math.Max(xmin, 0);
            xmax = Math.Min(xmax, m_iNumXWells - 1);
            ymin = Math.Max(ymin, 0);
            ymax = Math.Min(ymax, m_iNumYWells - 1);
            // x and y are reused as loop variables; their original values are no longer needed
            // once the window bounds are set.
            for (y = ymin; y <= ymax; y++)
            {
                for (x = xmin; x <= xmax; x++)
                {
                    if (v_min > ddBox.m_data[0, c].m_data[x, y].ave)
                    {
                        v_min = ddBox.m_data[0, c].m_data[x, y].ave;
                    }
                }
            }
            return v_min * 2;
        }

        /// <summary>
        /// Counts pixels brighter than thre inside roi, including Right and Bottom, reading rows
        /// with the image width as stride. It then divides the count by 30 and rounds to the
        /// nearest whole number: 74 pixels give 2.97, which becomes 2, and 75 pixels give 3.
        /// </summary>
        private int GetNumberOfCells(BMImage bm_image, Rectangle roi, int thre)
        {
            int number = 0;
            ushort[] image = (ushort[])bm_image.PixelData;
            for (int y = roi.Top; y <= roi.Bottom; y++)
            {
                for (int x = roi.Left; x <= roi.Right; x++)
                {
                    if (image[y * bm_image.size.Width + x] > thre)
                    {
                        number++;
                    }
                }
            }
            return (int)((number / 30.0) + 0.5);
        }

        //Split out this method to facilitate UseDosemeter related patch for 701567, which only uses this patched version in FW 4.0.081.
        //The patched version uses double switch. One is for skip dosemeter on 701567, the other is for singleplex failed dyes.
        //Originally it only checkes whether dosemeter is disabled.
        private bool GetUseDoseMeter(bool useDosemter)
        {
            // True only when the caller's flag is set and the chip run does not report the dose
            // meter as disabled.
            return useDosemter && !m_chipRun.IsDoseMeterDisabled();
        }

        /// <summary>
        /// For each shot and each reporter colour j from 1 on, computes per well the ratio of the
        /// reporter's net signal (ave minus aveBg) to the net signal of reference colour 0. pars[0]
        /// above zero turns on background smoothing first, pars[5] is the invalid marker and floor,
        /// and a non-zero pars[6] asks for dose-meter use. Only colour entries 1 and up of the
        /// ratio container are filled here.
        /// </summary>
        public eAnalysisERROR RatioOfReferences(ArrayList input, ref ArrayList output, ArrayList pars)
        {
            C2D2DBoxData raw = (C2D2DBoxData)input[0];
            C2D2DDouble ddRatio = (C2D2DDouble)output[0];

            int i, j, k, l;

            double INVALID = (double)pars[5];
            bool usingBG = false;
            if ((int)pars[0] > 0)
            {
                usingBG = true;
            }

            bool useDosemter = GetUseDoseMeter((int)pars[6] != 0); ;

            if (usingBG)
            {
                // Changes aveBg inside raw itself, so every later user of raw sees the smoothed
                // backgrounds.
                doBKGCorrection(raw);
            }

            SpectralCrossTalk spectralCrossTalk = null;
            if (useDosemter)
            {
                // Cross-talk slopes are looked up from dose-meter readings, so the correction is
                // applied only when the dose meter is in use.
                spectralCrossTalk = SpectralCrossTalk.GetChipRunSpectralCrossTalk(m_chipRun);
            }
            double[] slopeValue = new double[m_iNumColors];
            double[] slopeOffset = new double[m_iNumColors];
            double xOffset = 0;
            double yOffset = 0;
            // When composite data is present, normalization factors for each chip run replace the
            // relative-dose correction below.
            CompositeChipRunData compositeData = GetCompositeChipRunData();
            double[, ,] normFactorArray = GetCombinedDoseMeterNormalizationFactors();

            for (j = 1; j < m_iNumColors; j++)
            {
                SurfaceModel bgSurfModel = null;

                // Uniformity surface for this reporter and the passive reference dye. It is
                // evaluated in sensor coordinates, so the corner of the active area is added to
                // each well position.
                if (m_chipRun.UniformityNormalization != null)
                {
                    bgSurfModel = m_chipRun.UniformityNormalization.GetSurfModel("", m_chipRun.probeTypeArray[j - 1].ReporterDye, m_chipRun.PassiveReferenceDye);
                    xOffset = m_chipRun.CCDCamera.ActiveArea.Left;
                    yOffset = m_chipRun.CCDCamera.ActiveArea.Top;
                }

                for (i = 0; i < m_iNumShoots; i++)
                {
                    C2DBoxData dBox = raw.m_data[i, j];
                    if (ddRatio.m_data[i, j] == null)
                    {
                        ddRatio.m_data[i, j] = new C2DDouble(dBox.Dim);
                        ddRatio.m_data[i, j].Init();
                    }

                    double ref_relative_dose = 1;
                    double color_relative_dose = 1;
                    // Relative doses are read only when there is no composite data; a reading of 0
                    // is treated as 1, so the division below never divides by zero.
                    if (useDosemter && compositeData == null)
                    {
                        ref_relative_dose = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], i).NormalizedDoseMeterReading;
                        if (ref_relative_dose == 0)
                        {
                            ref_relative_dose = 1;
                        }
                        color_relative_dose = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[j], i).NormalizedDoseMeterReading;
                        if (color_relative_dose == 0)
                        {
                            color_relative_dose = 1;
                        }
                    }

                    // slopeValue[k] is the cross-talk slope from reporter k into the reference
                    // dye, and slopeValue[0] is 0 so the reference never corrects itself.
                    // slopeOffset[k] is the slope from dye k into reporter j, where k of 0 means
                    // the reference dye, and slopeOffset[j] is 0. Both sets are recomputed per
                    // shot from that shot's dose-meter readings.
                    if (spectralCrossTalk != null)
                    {
                        Dye targetDye = m_chipRun.PassiveReferenceDye;
                        double sourceDoseMeterReading = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], i).DoseMeterReading;
                        slopeValue[0] = 0;
                        for (k = 1; k < m_iNumColors; k++)
                        {
                            double value = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[k], i).DoseMeterReading;
                            Dye sourceDye = m_chipRun.probeTypeArray[k - 1].ReporterDye;
                            slopeValue[k] = spectralCrossTalk.GetSpectralCrossTalkSlope(sourceDye, value, targetDye, sourceDoseMeterReading);
                        }
                        targetDye = m_chipRun.probeTypeArray[j - 1].ReporterDye;
                        sourceDoseMeterReading = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[j], i).DoseMeterReading;
                        slopeOffset[j] = 0;
                        for (k = 0; k < m_iNumColors; k++)
                        {
                            if (k != j)
                            {
                                double value = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[k], i).DoseMeterReading;
                                Dye sourceDye;
                                if (k == 0)
                                {
                                    sourceDye = m_chipRun.PassiveReferenceDye;
                                }
                                else
                                {
                                    sourceDye = m_chipRun.probeTypeArray[k - 1].ReporterDye;
                                }
                                slopeOffset[k] = spectralCrossTalk.GetSpectralCrossTalkSlope(sourceDye, value, targetDye, sourceDoseMeterReading);
                            }
                        }
                    }
                    for (l = 0; l < m_iNumXWells; l++)
                    {
                        for (k = 0; k < m_iNumYWells; k++)
                        {
                            // Each well starts as INVALID and keeps that value when its reference
                            // net signal is exactly zero.
                            ddRatio.m_data[i, j].m_data[l, k] = INVALID;
                            if (raw.m_data[i, 0].m_data[l, k].ave - raw.m_data[i, 0].m_data[l, k].aveBg != 0)
                            {
                                double color_value = (double)(dBox.m_data[l, k].ave - dBox.m_data[l, k].aveBg);
                                double ref_value = (double)(raw.m_data[i, 0].m_data[l, k].ave - raw.m_data[i, 0].m_data[l, k].aveBg);

                                int chipRunIndex = 0;
                                if (compositeData != null)
                                {
                                    // Each well is mapped to the chip run it came from, and every
                                    // net signal is divided by that run's factor for the dye and
                                    // shot.
                                    chipRunIndex = Get1DChipRunIndex(l, k, compositeData);
                                    double denominator = normFactorArray[j, chipRunIndex, i];
                                    color_value = color_value / denominator;
                                    denominator = normFactorArray[0, chipRunIndex, i];
                                    ref_value = ref_value / denominator;
                                }

                                if (spectralCrossTalk != null)
                                {
                                    // Subtracts each dye's net signal multiplied by its slope; the
                                    // zero entries for the reporter itself and for the reference
                                    // leave those terms out. For example, a slope of 0.05 and a
                                    // net signal of 2000 take 100 off.
                                    for (int dye_index = 0; dye_index < m_iNumColors; dye_index++)
                                    {
                                        double value = (double)(raw.m_data[i, dye_index].m_data[l, k].ave - raw.m_data[i, dye_index].m_data[l, k].aveBg);
                                        if (compositeData != null)
                                        {
                                            double denominator = normFactorArray[dye_index, chipRunIndex, i];
                                            value = value / denominator;
                                        }
                                        color_value -= slopeOffset[dye_index] * value;
                                        ref_value -= slopeValue[dye_index] * value;
                                    }
                                }

                                // Example without cross-talk: the reporter gives 1500 - 500 = 1000
                                // and the reference 2500 - 500 = 2000. A colour dose of 1.25 and a
                                // reference dose of 1 then give 800 / 2000 = 0.4.
                                color_value = color_value / color_relative_dose;
                                ref_value = ref_value / ref_relative_dose;

                                ddRatio.m_data[i, j].m_data[l, k] = color_value
                                    / ref_value;

                                // Dividing by the surface value at the well's sensor position
                                // evens out intensity differences across the image.
                                if (bgSurfModel != null)
                                {
                                    double bgValue = bgSurfModel.Calc(raw.m_data[i, 0].m_data[l, k].wellx + xOffset, raw.m_data[i, 0].m_data[l, k].welly + yOffset);
                                    ddRatio.m_data[i, j].m_data[l, k] /= bgValue;
                                }

                                // INVALID also acts as a floor, so any ratio below it is replaced
                                // by INVALID.
                                if (ddRatio.m_data[i, j].m_data[l, k] < INVALID)
                                {
                                    ddRatio.m_data[i, j].m_data[l, k] = INVALID;
                                }
                            }
                        }
                    }
                }
            }

            // Runs over the whole ratio container only after every shot and colour has been
            // computed.
            MedianFilter3(ddRatio);
            // For dynamic integrated fluidics runs with exactly two shots, the result of
            // DIDCalculateT0Tn is returned in place of success.
            if (m_chipRun.ApplicationType == VelnoRiaApplications.DYNAMIC_INTEGRATED_FLUIDICS && m_iNumShoots == 2)
                return DIDCalculateT0Tn(ddRatio);

            return eAnalysisERROR.EA_NO_ERROR;
        }

        /// <summary>
        /// Smooths the background with a three-point median along each column and then along each
        /// row. The edge wells keep their values. Updates happen in place, so a well sees the value
        /// its neighbour already has after smoothing. Example: backgrounds 100, 300, 120 make the
        /// middle value 120. Each colour pass reads and writes the box of that colour.
        /// </summary>
        private void doBKGCorrection(C2D2DBoxData raw)
        {
            for (int i = 0; i < m_iNumShoots; i++)
            {
                for (int color = 0; color < m_iNumColors; color++)
                {
                    //correct row one by one
                    for (int j = 0; j < m_iNumXWells; j++)
                    {
                        // k starts at 1 and stops before the last well, so a grid with fewer than
                        // three wells in this direction is left unchanged.
                        for (int k = 1; k < m_iNumYWells - 1; k++)
                        {
                            ushort k_1 = raw.m_data[i, color].m_data[j, k - 1].aveBg;
                            ushort k_0 = raw.m_data[i, color].m_data[j, k].aveBg;
                            ushort k1 = raw.m_data[i, color].m_data[j, k + 1].aveBg;
                            // Takes the median of three values: the middle well if it lies between
                            // its neighbours, otherwise the lower-index neighbour if that one lies
                            // between, otherwise the higher-index one. Ties keep the middle well,
                            // so 5, 5, 9 keeps 5.
                            if ((k_1 <= k_0 && k_0 <= k1) || (k_1 >= k_0 && k_0 >= k1))
                            {
                                raw.m_data[i, color].m_data[j, k].aveBg = k_0;
                            }
                            else if ((k_0 <= k_1 && k_1 <= k1) || (k_0 >= k_1 && k_1 >= k1))
                            {
                                raw.m_data[i, color].m_data[j, k].aveBg = k_1;
                            }
                            else
                            {
                                raw.m_data[i, color].m_data[j, k].aveBg = k1;
                            }
                        }
                    }
                    // This second pass reads backgrounds that the first pass has already smoothed.
                    for (int j = 0; j < m_iNumYWells; j++)
                    {
                        for (int k = 1; k < m_iNumXWells - 1; k++)
                        {
                            ushort k_1 = raw.m_data[i, color].m_data[k - 1, j].aveBg;
                            ushort k_0 = raw.m_data[i, color].m_data[k, j].aveBg;
                            ushort k1 = raw.m_data[i, color].m_data[k + 1, j].aveBg;
                            if ((k_1 <= k_0 && k_0 <= k1) || (k_1 >= k_0 && k_0 >= k1))
                            {
                                raw.m_data[i, color].m_data[k, j].aveBg = k_0;
                            }
                            else if ((k_0 <= k_1 && k_1 <= k1) || (k_0 >= k_1 && k_1 >= k1))
                            {
                                raw.m_data[i, color].m_data[k, j].aveBg = k_1;
                            }
                            else
                            {
                                raw.m_data[i, color].m_data[k, j].aveBg = k1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes the same reporter-to-reference ratio as RatioOfReferences, but without
        /// background smoothing, cross-talk, composite or uniformity corrections. Multiplying by
        /// the reference dose over the colour dose is the same as dividing each signal by its own
        /// dose. After the median filter, each well's series over shots is divided by its shot 0
        /// value.
        /// </summary>
        public eAnalysisERROR NormalizedRatioOfReferences(ArrayList input, ref ArrayList output, ArrayList pars)
        {
            C2D2DBoxData raw = (C2D2DBoxData)input[0];
            C2D2DDouble ddRatio = (C2D2DDouble)output[0];

            int i, j, k, l;

            double INVALID = (double)pars[5];
            bool UseDosemeter = GetUseDoseMeter((int)pars[6] != 0);

            for (j = 1; j < m_iNumColors; j++)
            {
                for (i = 0; i < m_iNumShoots; i++)
                {
                    C2DBoxData dBox = raw.m_data[i, j];
                    if (ddRatio.m_data[i, j] == null)
                    {
                        ddRatio.m_data[i, j] = new C2DDouble(dBox.Dim);
                        ddRatio.m_data[i, j].Init();
                    }

                    double ref_relative_dose = 1;
                    double color_relative_dose = 1;
                    // Unlike RatioOfReferences, dose readings are used whenever UseDosemeter is
                    // set, with no check for composite data.
                    if (UseDosemeter)
                    {
                        ref_relative_dose = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], i).NormalizedDoseMeterReading;
                        if (ref_relative_dose == 0)
                        {
                            ref_relative_dose = 1;
                        }
                        color_relative_dose = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[j], i).NormalizedDoseMeterReading;
                        if (color_relative_dose == 0)
                        {
                            color_relative_dose = 1;
                        }
                    }

                    for (l = 0; l < m_iNumXWells; l++)
                    {
                        for (k = 0; k < m_iNumYWells; k++)
                        {
                            ddRatio.m_data[i, j].m_data[l, k] = INVALID;
                            if (raw.m_data[i, 0].m_data[l, k].ave - raw.m_data[i, 0].m_data[l, k].aveBg != 0)
                            {
                                ddRatio.m_data[i, j].m_data[l, k] = (double)(dBox.m_data[l, k].ave - dBox.m_data[l, k].aveBg)
                                    / (double)(raw.m_data[i, 0].m_data[l, k].ave - raw.m_data[i, 0].m_data[l, k].aveBg);

                                ddRatio.m_data[i, j].m_data[l, k] *= ref_relative_dose / color_relative_dose;

                                if (ddRatio.m_data[i, j].m_data[l, k] < INVALID)
                                {
                                    ddRatio.m_data[i, j].m_data[l, k] = INVALID;
                                }
                            }
                        }
                    }
                }
            }

            MedianFilter3(ddRatio);

            for (j = 1; j < m_iNumColors; j++)
            {
                for (l = 0; l < m_iNumXWells; l++)
                {
                    for (k = 0; k < m_iNumYWells; k++)
                    {
                        // middleDIDFastCold is 0, so this is plain division by the shot 0 ratio;
                        // shot 0 at 0.8 and shot 3 at 1.2 become 1 and 1.5. A shot 0 value of zero
                        // or below leaves the multiplier at 1, and that well's series is
                        // unchanged.
                        double middleDIDFastCold = 0;
                        double middleDIDFastHot = 1;
                        double tempDIDFastValue = 0;
                        if (ddRatio.m_data[0, j].m_data[l, k] - middleDIDFastCold > 0)
                        {
                            middleDIDFastHot =
                                1 / (ddRatio.m_data[0, j].m_data[l, k] - middleDIDFastCold);
                        }
                        // The multiplier is fixed before this loop, so overwriting shot 0 first
                        // does not change how the later shots are scaled.
                        for (i = 0; i < m_iNumShoots; i++)
                        {
                            tempDIDFastValue = ddRatio.m_data[i, j].m_data[l, k];
                            ddRatio.m_data[i, j].m_data[l, k] =
                                (tempDIDFastValue - middleDIDFastCold) * middleDIDFastHot;
                        }
                    }
                }
            }
            return eAnalysisERROR.EA_NO_ERROR;
        }
    }
}

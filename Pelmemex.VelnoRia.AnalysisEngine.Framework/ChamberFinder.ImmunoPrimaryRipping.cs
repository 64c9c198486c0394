/*
 * Locates the chip's wells in each shoot's reference image and records, for each well, its
 * position and three masked intensity readings with their spread values in dye slot 0 of the
 * output box data. For each shoot it loads the reference image and configures the shared grid
 * finder with the image, chamber info, sensitivity and flattened target mask. It then either lets
 * the grid finder detect wells block by block or, when chip corners are known, fits an affine grid
 * through four edge-refined corners and refines each well by mask correlation. The four masks and
 * the chamber size in pixels are built once and reused across shoots. Progress is reported per
 * well, and the image's pixel data is released after each shoot.
 */
using ModuleManagement;
using System;
using System.Drawing;
using System.Collections;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.ErrorHandle;
using Logger;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Returns OK once all shoots are processed. It returns GENERAL_ERROR when a shoot's
        /// reference image is not found or fails to load, IMPROPER_WELLS when any block reports
        /// missing edge rows or columns, and CHANNELS_FAILED when block grid finding does not
        /// succeed. Results are written into the object passed as output[0], so earlier shoots stay
        /// filled when a later shoot returns an error.
        /// </summary>
        public eAnalysisERROR PrimaryRippingM1Immuno(
            ArrayList input, // image files
            ArrayList pars,  // sensitivity
            ref ArrayList output) // expr
        {
            // output[0] must already hold a C2D2DTwoDyeBoxData, because the cast throws otherwise;
            // results are written into that object in place.
            C2D2DTwoDyeBoxData expr = (C2D2DTwoDyeBoxData)output[0];
            // pars[0] must be a boxed int; -1 selects the default sensitivity.
            int iSensitivity = (int)pars[0];
            if (iSensitivity == -1) iSensitivity = 55; // BR default

            // Well counts passed to each new per-shoot, per-dye container so it sizes its well
            // grid.
            ArrayList alWellXY = new ArrayList();
            alWellXY.Add(m_iNumXWells);
            alWellXY.Add(m_iNumYWells);
            // renew old TwoDyeData first
            int iShoot;
            // 2FAM:HEX dyes
            for (iShoot = 0; iShoot < m_iNumShoots; iShoot++)
            {
                // Only missing slots are created, so containers already present in expr are kept;
                // the loops below write only dye index 0.
                for (int iDye = 0; iDye < m_iNumColors; iDye++)
                    if (expr.m_data[iShoot, iDye] == null)
                    {
                        expr.m_data[iShoot, iDye] = new C2DTwoDyeBoxData(alWellXY);
                        expr.m_data[iShoot, iDye].Init();
                    }
            }

            // A fixed 4 x 4 resolution is used for the masks and the image, and chamber sizes are
            // divided by it to get pixels.
            _PixelResolution myPixelResolution = new _PixelResolution();
            myPixelResolution.X = 4;
            myPixelResolution.Y = 4;

            ChamberInfoAD myCameraInfo = m_chipRun.chipDefinition.CamberInformation as ChamberInfoAD;

            // Four masks of the same chamber geometry, chosen by purpose: the target mask locates
            // wells, and the reference, reporter and background masks give the three intensity
            // readings.
            byte[,] targetMask = CreateMaskFromChamberInfoAD(myCameraInfo, myPixelResolution, "LineMatch");
            byte[,] refMask = CreateMaskFromChamberInfoAD(myCameraInfo, myPixelResolution, "ReferenceCalc");
            byte[,] repMask = CreateMaskFromChamberInfoAD(myCameraInfo, myPixelResolution, "ReporterCalc");
            byte[,] bgMask = CreateMaskFromChamberInfoAD(myCameraInfo, myPixelResolution, "BackgroundCalc");
            // Chamber size is rounded to whole pixels, e.g. a 50 x 30 chamber at resolution 4
            // gives 12.5 + 0.5 → 13 and 7.5 + 0.5 → 8.
            Point myChamberSizeInPixels = new Point(
                (int)((myCameraInfo.ChamberSize.dX / myPixelResolution.X) + 0.5),
                (int)((myCameraInfo.ChamberSize.dY / myPixelResolution.Y) + 0.5));

            // A 90 or 270 degree camera rotation swaps the image axes, so the pixel width and
            // height are swapped to match.
            if (this.m_chipRun.IsCameraRotated90or270Degrees())
            {
                int temp = myChamberSizeInPixels.X;
                myChamberSizeInPixels.X = myChamberSizeInPixels.Y;
                myChamberSizeInPixels.Y = temp;
            }

            int iSensitivityValue = iSensitivity;
            // Flatten Mask
            byte[] MaskArray = new byte[targetMask.GetLength(0) * targetMask.GetLength(1)];
            // Row-major flatten: element [i, j] lands at i * columns + j in the array handed to
            // the grid finder.
            int iIndex = 0;
            for (int i = 0; i < targetMask.GetLength(0); i++)
            {
                for (int j = 0; j < targetMask.GetLength(1); j++)
                    MaskArray[iIndex++] = targetMask[i, j];
            }

            // Total well count across all shoots, used as the denominator for percentage progress;
            // e.g. 2 shoots of 20 x 10 wells gives 400, so 100 processed wells report 25%.
            double dScale = m_iNumShoots * m_iNumYWells * m_iNumXWells;
            for (iShoot = 0; iShoot < m_iNumShoots; iShoot++)
            {
                // There is one reference image per shoot, indexed by shoot; the stored name
                // includes the extension and is joined to the data folder when loading.
                string sPath = (string)m_chiprunWrapper.m_strReferences[iShoot];
                BMImage myBMImage = m_chipRun.FindBMImageFromFileName(sPath); // this path is including extension

                // A missing or unloadable image aborts the whole run and leaves earlier shoots'
                // results in expr.
                if (myBMImage == null)
                    return eAnalysisERROR.ePelmemexAlgorithm_GENERAL_ERROR;

                if (myBMImage.LoadFromFile(m_chiprunWrapper.m_strDataFolder + sPath) == false)
                    return eAnalysisERROR.ePelmemexAlgorithm_GENERAL_ERROR;

                Pelmemex.VelnoRia.DataModel.ChipDefinition.ChamberInfo chamberInfo = m_chipRun.chipDefinition.CamberInformation;

                // The image takes the same resolution as the masks before it is given to the grid
                // finder, which is shared across shoots and so is re-seeded with every input here
                // on each shoot.
                myBMImage.PixelResolution = myPixelResolution;

                // Reset Grid Finder
                myGridFinder.SetImage(myBMImage);
                myGridFinder.SetChamberInfo(chamberInfo);
                myGridFinder.SetSensitivity(iSensitivityValue);
                myGridFinder.SetMaskImage(MaskArray);

                int iProgress = 0;
                // VelnoRia Progress Events
                if (this.m_backendReportProgress != null)
                {
                    // Any failure in the progress handler is replaced by a
                    // PelmemexProgressReportException, which ends the analysis.
                    try
                    {
                        this.m_backendReportProgress(this, new VelnoRiaProgressEventArgs(0, "Initializing Immuno Grid Finder.  This may take a while."));
                    }
                    catch
                    {
                        throw new ModuleManagement.Exceptions.PelmemexProgressReportException("Progress failed at Initializing immuno grid finder.");
                    }
                }
                // SetProgress receives the grid finder's own progress while it runs; in the
                // automatic path it is detached right after RunOnBlocks.
                myGridFinder.MyManagedProgressCallback += SetProgress;

                // Without known chip corners, wells come from block-wise automatic grid finding;
                // otherwise they come from an affine fit through the four corners.
                if (m_chiprunWrapper.m_bHasChipConrners == false)
                {
                    GridFinderManagedLayer.EGridFinderResults iResult;
                    // Any result other than SUCCESS returns CHANNELS_FAILED.
                    iResult = this.myGridFinder.RunOnBlocks();
                    myGridFinder.MyManagedProgressCallback -= SetProgress;
                    if (iResult == GridFinderManagedLayer.EGridFinderResults.SUCCESS)
                    {
                        GridFinderManagedLayer.BlockGridFinderManagedVelnoRiaOutputs OutputsToConvert;
                        OutputsToConvert = this.myGridFinder.GetVelnoRiaBlockResults();
                        // All blocks are checked before any well is written, so one block with
                        // missing leading or trailing rows or columns rejects the shoot with
                        // IMPROPER_WELLS.
                        for (int i = 0; i < OutputsToConvert.ArrayBlockOutputs.Length; i++)
                        {
                            GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs MyBlockOutput;
                            MyBlockOutput = OutputsToConvert.ArrayBlockOutputs[i];
                            if (MyBlockOutput.NumberOfColumnsMissingInBeginningOrEnd != 0 || MyBlockOutput.NumberOfRowsMissingInBeginningOrEnd != 0)
                            {
                                return eAnalysisERROR.ePelmemexAlgorithm_IMPROPER_WELLS;
                            }
                        }
                        // Each block's positions are written into the same dye-0 grid of this
                        // shoot, indexed only by well.
                        for (int i = 0; i < OutputsToConvert.ArrayBlockOutputs.Length; i++)
                        {
                            GridFinderManagedLayer.GridFinderManagedVelnoRiaOutputs MyOutputWell = OutputsToConvert.ArrayBlockOutputs[i];

                            // Using flipped coordinates
                            for (int iSpot = 0; iSpot < m_iNumXWells; iSpot++)
                            {
                                for (int jSpot = 0; jSpot < m_iNumYWells; jSpot++)
                                {
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot] = new CTwoDyeBoxData();
                                    // Grid finder arrays are indexed [row, column], the reverse of
                                    // expr's [x, y], hence the swapped indices. Half the chamber
                                    // size is subtracted, the same offset applied to corners in
                                    // the other path, and the result is stored as ushort.
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx = (ushort)(MyOutputWell.WellXPositions[jSpot, iSpot] - myChamberSizeInPixels.X / 2);
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly = (ushort)(MyOutputWell.WellYPositions[jSpot, iSpot] - myChamberSizeInPixels.Y / 2);

                                    // var is reused for the three readings; after each call, the
                                    // value left in it is rounded to nearest and stored as that
                                    // reading's spread.
                                    double var = -1;
                                    // Target Reference - Target Quasar 570 using refMask
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].ave = this.ExtractIntensityUsingMask(
                                            myBMImage,
                                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx,
                                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly,
                                            refMask,
                                            ref var);
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].stderrWell = (ushort)(var + 0.5);
                                    // Target Background - Target Quasar 570 using bgMask
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].aveBg = this.ExtractIntensityUsingMask(
                                            myBMImage,
                                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx,
                                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly,
                                            bgMask,
                                            ref var);
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].stderrBg = (ushort)(var + 0.5);

                                    // Target Reference - Target Fam520 using repMask
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].aveSecondDye = this.ExtractIntensityUsingMask(
                                            myBMImage,
                                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx,
                                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly,
                                            repMask,
                                            ref var);
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].stderrWellSecondDye = (ushort)(var + 0.5);

                                    iProgress++;
                                    if (this.m_backendReportProgress != null)
                                    {
                                        try
                                        {
                                            // Integer truncation: with dScale 400, the first well
                                            // gives 0.25 → 0%.
                                            int iRealProgress = (int)(((double)iProgress / dScale) * 100);
                                            // The count runs once per well for every block, so it
                                            // can exceed dScale; the clamp keeps the reported
                                            // value at or below 100.
                                            if (iRealProgress > 100)
                                                iRealProgress = 100;
                                            this.m_backendReportProgress(this, new VelnoRiaProgressEventArgs(iRealProgress, strPrimaryMessages));
                                        }
                                        catch (Exception e)
                                        {
                                            throw (new ModuleManagement.Exceptions.PelmemexProgressReportException("Progress failed at primary ripping."));
                                        }
                                    }
                                } // iWell loop
                            } // jWell loop
                        } // for i
                    }
                    else
                    {
                        return eAnalysisERROR.ePelmemexAlgorithm_CHANNELS_FAILED;
                    }
                }
                else
                {

                    // The matrix rows below fix the corner order: 0 at the first column and row, 1
                    // at the first column and last row, 2 at the last column and first row, 3 at
                    // the far corner.
                    Point[] aptCorners = new Point[4];
                    // Get the four corners associated with this shoot
                    for (int kCorners = 0; kCorners < 4; kCorners++)
                    {
                        object ptCorner = null;
                        // A null corner leaves the default (0, 0) point before the half-chamber
                        // offset is applied.
                        this.m_fw.GetCorner(kCorners, out ptCorner);
                        if (ptCorner != null)
                            aptCorners[kCorners] = (Point)ptCorner;

                        // Shift by half the chamber size, matching the offset used for grid-finder
                        // positions.
                        aptCorners[kCorners].X = aptCorners[kCorners].X - myChamberSizeInPixels.X / 2;
                        aptCorners[kCorners].Y = aptCorners[kCorners].Y - myChamberSizeInPixels.Y / 2;

                        Point myEdgeFinderPoint = new Point();
                        myEdgeFinderPoint.X = aptCorners[kCorners].X;
                        myEdgeFinderPoint.Y = aptCorners[kCorners].Y;
                        Point searchArea = new Point();
                        searchArea.X = 10;
                        searchArea.Y = 10;
                        // Refines the corner estimate by correlating the target mask within a
                        // search area of 10 in X and Y.
                        Point newPoint = this.CorrelateEdgeMask(myBMImage, targetMask, myEdgeFinderPoint, searchArea);
                        // Passing through ushort keeps the corner within the 16-bit range of the
                        // well coordinates stored later.
                        aptCorners[kCorners].X = (int)(ushort)(newPoint.X);
                        aptCorners[kCorners].Y = (int)(ushort)(newPoint.Y);
                    }

                    DotNetMatrix.GeneralMatrix A = new DotNetMatrix.GeneralMatrix(4, 3);
                    DotNetMatrix.GeneralMatrix b = new DotNetMatrix.GeneralMatrix(4, 2);

                    // Every row starts as (0, 0, 1), and the assignments after the loop put the
                    // last column or row index into rows 1 to 3.
                    for (int i = 0; i < 4; i++)
                    {
                        b.Array[i][0] = aptCorners[i].X;
                        b.Array[i][1] = aptCorners[i].Y;
                        A.Array[i][0] = 0;
                        A.Array[i][1] = 0;
                        A.Array[i][2] = 1;
                    }
                    A.Array[1][1] = m_iNumYWells - 1;
                    A.Array[2][0] = m_iNumXWells - 1;
                    A.Array[3][0] = m_iNumXWells - 1;
                    A.Array[3][1] = m_iNumYWells - 1;

                    // The 4 x 3 inverse is a least-squares solve, since four corners
                    // over-determine the three affine coefficients per axis. x is 3 x 2: its rows
                    // scale the column index and the row index and add an offset, for pixel x and
                    // y.
                    DotNetMatrix.GeneralMatrix x = A.Inverse() * b;

                    // Indexed [row, column], mirroring the grid finder layout.
                    Point[,] myResults = new Point[m_iNumYWells, m_iNumXWells];

                    for (int i = 0; i < m_iNumXWells; i++)
                    {
                        for (int j = 0; j < m_iNumYWells; j++)
                        {
                            DotNetMatrix.GeneralMatrix point = new DotNetMatrix.GeneralMatrix(1, 3);
                            point.Array[0][0] = i;
                            point.Array[0][1] = j;
                            point.Array[0][2] = 1;
                            // e.g. with 5 x 5 wells and corners at (100,100), (100,500), (500,100)
                            // and (500,500), x has rows (100,0), (0,100) and (100,100), so well
                            // i=2, j=3 maps to (300, 400).
                            DotNetMatrix.GeneralMatrix myResult = point * x;
                            // Adding 0.5 and then truncating rounds non-negative values to the
                            // nearest pixel.
                            myResults[j, i].X = (int)((myResult.Array[0][0]) + 0.5);
                            myResults[j, i].Y = (int)((myResult.Array[0][1]) + 0.5);
                        }
                    }

                    for (int iSpot = 0; iSpot < m_iNumXWells; iSpot++)
                    {
                        for (int jSpot = 0; jSpot < m_iNumYWells; jSpot++)
                        {
                            // Each well starts from the fitted grid position and is then refined
                            // by mask correlation with a smaller search area of 7.
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot] = new CTwoDyeBoxData();
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx = (ushort)myResults[jSpot, iSpot].X;
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly = (ushort)myResults[jSpot, iSpot].Y;

                            Point myEdgeFinderPoint = new Point();

                            myEdgeFinderPoint.X = (int)(expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx);
                            myEdgeFinderPoint.Y = (int)(expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly);

                            Point searchArea = new Point();
                            searchArea.X = 7;
                            searchArea.Y = 7;
                            Point newPoint = this.CorrelateEdgeMask(myBMImage, targetMask, myEdgeFinderPoint, searchArea);
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx = (ushort)newPoint.X;
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly = (ushort)newPoint.Y;

                            // Target Reference - Target Quasar 570 using refMask
                            double var = -1;
                            // These are the same three readings as in the automatic path, taken at
                            // the refined position.
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].ave = this.ExtractIntensityUsingMask(
                                    myBMImage,
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx,
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly,
                                    refMask,
                                    ref var);
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].stderrWell = (ushort)(var + 0.5);
                            // Target Background - Target Quasar 570 using bgMask
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].aveBg = this.ExtractIntensityUsingMask(
                                    myBMImage,
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx,
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly,
                                    bgMask,
                                    ref var);
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].stderrBg = (ushort)(var + 0.5);

                            // Target Reference - Target Fam520 using repMask
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].aveSecondDye = this.ExtractIntensityUsingMask(
                                    myBMImage,
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].wellx,
                                    expr.m_data[iShoot, 0].m_data[iSpot, jSpot].welly,
                                    repMask,
                                    ref var);
                            expr.m_data[iShoot, 0].m_data[iSpot, jSpot].stderrWellSecondDye = (ushort)(var + 0.5);

                            // Here the count runs once per well, so it reaches dScale after the
                            // last well of the last shoot.
                            iProgress++;
                            if (this.m_backendReportProgress != null)
                            {
                                try
                                {
                                    int iRealProgress = (int)(((double)iProgress / dScale) * 100);
                                    if (iRealProgress > 100)
                                        iRealProgress = 100;
                                    this.m_backendReportProgress(this, new VelnoRiaProgressEventArgs(iRealProgress, strPrimaryMessages));
                                }
                                catch (Exception e)
                                {
                                    throw (new ModuleManagement.Exceptions.PelmemexProgressReportException("Progress failed at primary ripping."));
                                }
                            }
                        } // iWell loop
                    } // jWell loop
                }
                // Releases this shoot's pixels once all its wells are read, so loaded images are
                // not kept across shoots.
                myBMImage.PixelData = null;
            } // i - ref for-loop
            // Reached only when every shoot completes without an early return.
            return eAnalysisERROR.ePelmemexAlgorithm_OK;
        }

    }
}

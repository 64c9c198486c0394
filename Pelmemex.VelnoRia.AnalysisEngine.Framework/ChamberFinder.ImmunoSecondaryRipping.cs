/*
 * Measures the secondary (non-zero color) channels of an immuno chip run, then merges the per-shot
 * measurements into per-well values corrected for focus. SecondaryRippingM1Immuno makes two passes
 * over the shots. The first pass places each secondary color's wells at color 0's positions plus
 * one average offset, found by correlating masks on the reference images. The second pass loads
 * each shot's target image, refines each non-dim well with a local correlation search, and stores
 * well, background and ReferenceCalc-mask intensities in the shared C2D2DTwoDyeBoxData.
 * ImmunoWarpingCorrection reads that data afterwards: it finds a best-focus height per well from
 * color 1 across shots, smooths those heights into a quadratic surface, and fits every stored
 * trace at the smoothed height.
 */
using System;
using System.Collections;
using System.Drawing;
using DotNetMatrix;

using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.ErrorHandle;
using ModuleManagement.Exceptions;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Returns IMAGE_LOADING_ERROR as soon as a reference or target image can't be found or
        /// loaded, and results already written for earlier shots stay in output[0]. With one color
        /// or fewer it changes nothing and returns NO_ERROR. output[0] must already hold color 0
        /// well positions for every shot, since all later steps start from them.
        /// </summary>
        public eAnalysisERROR SecondaryRippingM1Immuno(ArrayList input, ArrayList pars, ref ArrayList output)
        {

            // output[0] is both read and written: color 0 entries are read as the anchor grid, and
            // colors 1 and up are filled in place.
            C2D2DTwoDyeBoxData referenceData = (C2D2DTwoDyeBoxData)output[0];
            Point searchingArea = new Point();
            // pars[0] and pars[1] must be boxed ints; -1 in either selects a default of 4 pixels
            // for that axis.
            searchingArea.X = (int)pars[0];
            searchingArea.Y = (int)pars[1];

            // This value is only used later, as the base of the half-width of the per-well
            // refinement search (searchingArea + 3).
            if (searchingArea.X == -1)
                searchingArea.X = 4;
            if (searchingArea.Y == -1)
                searchingArea.Y = 4;

            // Well-grid dimensions used when a missing color slot has to be created.
            ArrayList dims = new ArrayList();
            dims.Add(m_iNumXWells);
            dims.Add(m_iNumYWells);

            if (m_iNumColors > 1)
            {
                // Masks and ranges are built at a fixed 4.0 units per pixel, so chamber-definition
                // lengths are divided by 4 and rounded to whole pixels.
                _PixelResolution pixelReso = new _PixelResolution();

                pixelReso.X = 4.0;
                pixelReso.Y = 4.0;
                ChamberInfoAD chamberInfo = m_chipRun.chipDefinition.CamberInformation as ChamberInfoAD;

                // Get Pixel Mask for the two dye
                byte[,] firstDyeMask = CreateMaskFromChamberInfoAD(chamberInfo, pixelReso, "ReferenceCalc");
                byte[,] secondDyeMask = CreateMaskFromChamberInfoAD(chamberInfo, pixelReso, "ReporterCalc");
                byte[,] backgroundMask = CreateMaskFromChamberInfoAD(chamberInfo, pixelReso, "BackgroundCalc");

                Point shift = new Point();
                // TrimMask returns a reduced copy of the reporter mask and reports in shift the
                // offset to add to a well position to address that copy. The offset is added
                // before every correlation and subtracted again when positions are stored.
                byte[,] discardSecondDyeMask = TrimMask(secondDyeMask, ref shift);
           
                // Only the first reporter region's searching range is used. Example: a range of 10
                // by 6 at 4.0 per pixel gives (int)(2.5 + 0.5) = 3 and (int)(1.5 + 0.5) = 2
                // pixels.
                PointF pt = chamberInfo.AnalysisDescription.ReporterRegions[0].SearchingRange;
                Point searchingRange = new Point((int)(pt.X / pixelReso.X + 0.5), (int)(pt.Y / pixelReso.Y + 0.5));

                Point chamberSize;

                // With the camera turned by 90 or 270 degrees the image axes are exchanged, so the
                // X and Y ranges are swapped to match image coordinates.
                if (m_chipRun.IsCameraRotated90or270Degrees() == true)
                {
                    int temp = searchingRange.X;
                    searchingRange.X = searchingRange.Y;
                    searchingRange.Y = temp;
                }

                chamberSize = new Point((int)(chamberInfo.ChamberSize.dX / pixelReso.X + 0.5), (int)(chamberInfo.ChamberSize.dY / pixelReso.Y + 0.5));

                if (m_chipRun.IsCameraRotated90or270Degrees() == true)
                {
                    int temp = chamberSize.X;
                    chamberSize.X = chamberSize.Y;
                    chamberSize.Y = temp;
                }

                // reference shoot
                for (int shootIndex = 0; shootIndex < m_iNumShoots; shootIndex++)
                {
                    // Both the image lookup and the load must succeed; this shot's reference pixel
                    // buffer is cleared once all its colors are placed.
                    String firstDyeImageFile = (String)(m_chiprunWrapper.m_strReferences[shootIndex]);
                    BMImage firstDyeImage = m_chipRun.FindBMImageFromFileName(firstDyeImageFile);
                    if (firstDyeImage == null || firstDyeImage.LoadFromFile(m_chiprunWrapper.m_strDataFolder + firstDyeImageFile) == false)
                    {
                        return eAnalysisERROR.IMAGE_LOADING_ERROR;
                    }
                    ushort[] firstDyeImagePixels = (ushort[])firstDyeImage.PixelData;

                    // targets shoot

                    //It is 1 because color mask file can have only 2 primary masks for now, this needs to change later on as color masks become flexible
                    for (int colorIndex = 1; colorIndex < m_iNumColors; colorIndex++)
                    {

                        // Secondary color slots are created only when missing; an existing slot is
                        // reused, but each measured well in it is replaced below.
                        if (referenceData.m_data[shootIndex, colorIndex] == null)
                        {
                            referenceData.m_data[shootIndex, colorIndex] = new C2DTwoDyeBoxData(dims);
                            referenceData.m_data[shootIndex, colorIndex].Init();
                        }

                        int nTotalCount = 0, totalDiffX = 0, totalDiffY = 0;

                        for (int i = 0; i < m_iNumXWells; i++)
                        {
                            for (int j = 0; j < m_iNumYWells; j++)
                            {
                                // Only wells with a color 0 entry are handled; wells missing in
                                // color 0 stay untouched in every other color.
                                if (referenceData.m_data[shootIndex, 0].m_data[i, j] != null)
                                {
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j] = new CTwoDyeBoxData();
                                    Point pos = new Point();
                                    // Correlation runs on the reference image with the trimmed
                                    // reporter mask. It starts from the color 0 position moved
                                    // into trimmed-mask coordinates, and the result is moved back
                                    // by subtracting shift.
                                    pos.X = shift.X + referenceData.m_data[shootIndex, 0].m_data[i, j].wellx;
                                    pos.Y = shift.Y + referenceData.m_data[shootIndex, 0].m_data[i, j].welly;
                                    Point refPos = CorrelateMask(firstDyeImage, discardSecondDyeMask, pos, searchingRange, true);

                                    // The (ushort) cast keeps only the low 16 bits, so correlated
                                    // positions are meaningful only within 0..65535.
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx = (ushort)(refPos.X - shift.X);
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly = (ushort)(refPos.Y - shift.Y);

                                    // Per-well offsets are summed only to get one shared offset
                                    // per shot and color; the next loop overwrites the
                                    // individually correlated positions.
                                    totalDiffX += referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx - referenceData.m_data[shootIndex, 0].m_data[i, j].wellx;
                                    totalDiffY += referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly - referenceData.m_data[shootIndex, 0].m_data[i, j].welly;
                                    nTotalCount++;
                                }
                            }
                        }

                        // Integer division truncates toward zero: offsets summing to -7 over 4
                        // wells give -1, not -2.
                        int diffx = totalDiffX / nTotalCount;
                        int diffy = totalDiffY / nTotalCount;

                        // Calc all the wells based on summation
                        for (int i = 0; i < m_iNumXWells; i++)
                        {
                            for (int j = 0; j < m_iNumYWells; j++)
                            {
                                if (referenceData.m_data[shootIndex, 0].m_data[i, j] != null)
                                {
                                    // Every well gets color 0's position moved by the same average
                                    // offset, so the secondary grid keeps color 0's layout and is
                                    // only translated.
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx = (ushort)(referenceData.m_data[shootIndex, 0].m_data[i, j].wellx + diffx);
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly = (ushort)(referenceData.m_data[shootIndex, 0].m_data[i, j].welly + diffy);
                                }
                            }
                        }
                    }
                    // Releases the reference pixels after all colors of this shot have been
                    // placed.
                    firstDyeImage.PixelData = null;
                }

                // Counts handled wells across all shots and colors. It is never reset, so progress
                // accumulates over the whole second pass.
                int nCounterForProgressUpdate = 0;
                // reference shoot
                for (int shootIndex = 0; shootIndex < m_iNumShoots; shootIndex++)
                {
                    // The second pass measures the first target image list (m_strTargets[0]) for
                    // every secondary color, using the positions set in the first pass.
                    String secondDyeImageFile = (String)(m_chiprunWrapper.m_strTargets[0][shootIndex]);
                    BMImage secondDyeImage = m_chipRun.FindBMImageFromFileName(secondDyeImageFile);
                    if (secondDyeImage == null || secondDyeImage.LoadFromFile(m_chiprunWrapper.m_strDataFolder + secondDyeImageFile) == false)
                    {
                        return eAnalysisERROR.IMAGE_LOADING_ERROR;
                    }

                    // Per-shot speckle map in image coordinates, indexed [row, column] and
                    // starting all false. FindSpecklesInWell marks pixels in it during refinement,
                    // and it is handed to the dim check and to the speckle-ignoring extraction.
                    bool[,] specklesMask = new bool[secondDyeImage.size.Height, secondDyeImage.size.Width];
                    for (int i = 0; i < specklesMask.GetLength(0); i++)
                    {
                        for (int j = 0; j < specklesMask.GetLength(1); j++)
                        {
                            specklesMask[i, j] = false;
                        }
                    }

                    // Collects the image positions of wells judged dim.
                    ArrayList specklesArray = new ArrayList();

                    // Flat row-major pixel buffer: pixel (row, col) sits at row * Width + col,
                    // which is how the correlation search below indexes it.
                    ushort[] secondDyeImagePixels = (ushort[])secondDyeImage.PixelData;

                    // It is 1 because color mask file can have only 2 primary masks for now, this needs to change later on as color masks become flexible
                    // here colorIndex != 0 means, this is not CROX or FAM, this is the secondary immuno ripping
                    for (int colorIndex = 1; colorIndex < m_iNumColors; colorIndex++)
                    {
                        // This first loop over the wells measures at the unrefined positions.
                        // Wells later judged dim keep these values, while refined wells have them
                        // overwritten.
                        double sum = 0, meansq = 0, wellcnt = 0;
                        for (int i = 0; i < m_iNumXWells; i++)
                        {
                            for (int j = 0; j < m_iNumYWells; j++)
                            {
                                if (referenceData.m_data[shootIndex, 0].m_data[i, j] != null)
                                {
                                    // ExtractIntensityUsingMask reports the spread through this
                                    // ref value. Adding 0.5 before the ushort cast rounds it to
                                    // the nearest whole number.
                                    double stderr = -1;
                                    ushort intensity = ExtractIntensityUsingMask(secondDyeImage,
                                        referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx,
                                        referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly,
                                        secondDyeMask, ref stderr);

                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].ave = intensity;
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].stderrWell = (ushort)(stderr + 0.5);
                                    sum += intensity;
                                    meansq += intensity * intensity;
                                    wellcnt++;


                                    // The same position is measured with the background mask and
                                    // then with the ReferenceCalc mask; the ReferenceCalc result
                                    // goes into the SecondDye fields.
                                    intensity = ExtractIntensityUsingMask(secondDyeImage,
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx,
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly,
                                    backgroundMask, ref stderr);


                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].aveBg = intensity;
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].stderrBg = (ushort)(stderr + 0.5);

                                    intensity = ExtractIntensityUsingMask(secondDyeImage,
                                        referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx,
                                        referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly,
                                        firstDyeMask, ref stderr);

                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].aveSecondDye = intensity;
                                    referenceData.m_data[shootIndex, colorIndex].m_data[i, j].stderrWellSecondDye = (ushort)(stderr + 0.5);
                                }
                            }
                        }
                        double param_avg = sum / wellcnt;
                        double secondDyemean = Math.Sqrt((meansq - wellcnt * param_avg * param_avg) / wellcnt);

                        // From here the search half-width comes from pars rather than from the
                        // chamber definition. The default 4 gives 7, so offsets run from -7 to 7
                        // on each axis, 225 candidates per well.
                        searchingRange.X = searchingArea.X + 3;
                        searchingRange.Y = searchingArea.Y + 3;

                        for (int i = 0; i < m_iNumXWells; i++)
                        {
                            for (int j = 0; j < m_iNumYWells; j++)
                            {
                                if (referenceData.m_data[shootIndex, 0].m_data[i, j] != null)
                                {
                                    int minx, miny;
                                    bool dimMark;

                                    int nCounter;

                                    double maxval;
                                    int sx, sy;
                                    double wellAve;

                                    // A well already judged dim at its current position is not
                                    // refined: its position and first-pass intensities are kept,
                                    // and it is only counted for progress.
                                    if (CheckForImmunoDimWell(secondDyeImage,
                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx,
                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly,
                                            backgroundMask, secondDyeMask, specklesMask) == true)
                                    {
                                        Point newSpeckle = new Point();

                                        newSpeckle.X = referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx;
                                        newSpeckle.Y = referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly;
                                        specklesArray.Add(newSpeckle);

                                        UpdateImmunoSecondaryRippipngProgress(nCounterForProgressUpdate);
                                        nCounterForProgressUpdate++;
                                    }
                                    else
                                    {
                                        // first maximize the speckle match
                                        maxval = 0;
                                        // The best offset (sx, sy) is relative to the stored
                                        // position. maxval starts at 0, so when no candidate
                                        // scores above 0 the offset stays (0, 0).
                                        sx = 0;
                                        sy = 0;
                                        dimMark = false;
                                        nCounter = 0;
                                        minx = -1;
                                        miny = -1;

                                        // At most two search passes are made. After each new
                                        // offset, FindSpecklesInWell marks speckles around the
                                        // shifted position in specklesMask.
                                        while (dimMark == false && nCounter < 2)
                                        {
                                            nCounter++;

                                            for (int dx = -searchingRange.X; dx <= searchingRange.X; dx++)
                                            {
                                                for (int dy = -searchingRange.Y; dy <= searchingRange.Y; dy++)
                                                {
                                                    // Score of one candidate offset: the sum of mask
                                                    // weight times pixel value over the trimmed mask.
                                                    // Its outermost row and column on each side are
                                                    // skipped, and so is any mask value of 255.
                                                    double accu = 0;

                                                    for (int mi = 1; mi < discardSecondDyeMask.GetLength(0) - 1; mi++)
                                                    {
                                                        // The mask's top-left maps to image row welly +
                                                        // shift.Y + dy and column wellx + shift.X + dx. The
                                                        // stored position plus the search range and the mask
                                                        // size must stay inside the image for these indices
                                                        // to be valid.
                                                        int pi = mi + dy + referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly + shift.Y;
                                                        int toppx = dx + referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx + shift.X;
                                                        for (int mj = 1; mj < discardSecondDyeMask.GetLength(1) - 1; mj++)
                                                        {
                                                            int pj = mj + toppx;

                                                            if (discardSecondDyeMask[mi, mj] != 255)
                                                            {
                                                                // The product fits in an int, at most 255 * 65535 =
                                                                // 16,711,425, and accu is a double, so the running
                                                                // total can't overflow.
                                                                int val = discardSecondDyeMask[mi, mj] * secondDyeImagePixels[pi * secondDyeImage.size.Width + pj];
                                                                accu += val;
                                                            }
                                                        }
                                                    }
                                                    // Strict greater-than keeps the first maximum in
                                                    // scan order (dx outer, dy inner) when scores tie.
                                                    if (accu > maxval)
                                                    {
                                                        maxval = accu;
                                                        sx = dx;
                                                        sy = dy;
                                                    }
                                                }
                                            }

                                            // Getting the same offset twice ends the search before
                                            // FindSpecklesInWell runs again.
                                            if (minx == sx && miny == sy)
                                            {
                                                break;
                                            }
                                            minx = sx;
                                            miny = sy;

                                            // Speckles are searched with the full reporter mask at
                                            // the candidate position; the ushort casts wrap
                                            // negative offsets the same way as the position update
                                            // further down.
                                            FindSpecklesInWell(secondDyeImage,
                                                (ushort)(referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx + sx),
                                                (ushort)(referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly + sy),
                                                secondDyeMask, ref specklesMask);
                                        }

                                        // The dim check is repeated at the refined position, now
                                        // with the speckles marked during the search.
                                        if (CheckForImmunoDimWell(secondDyeImage,
                                            (ushort)(referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx + sx),
                                            (ushort)(referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly + sy),
                                            backgroundMask, secondDyeMask, specklesMask) == true)
                                        {
                                            Point newSpeckle = new Point();

                                            newSpeckle.X = (ushort)(referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx + sx);
                                            newSpeckle.Y = (ushort)(referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly + sy);
                                            specklesArray.Add(newSpeckle);

                                            UpdateImmunoSecondaryRippipngProgress(nCounterForProgressUpdate);
                                            nCounterForProgressUpdate++;
                                        }
                                        else
                                        {
                                            wellAve = -1;
                                            double percentSpeckle = 0;
                                            // Adding the offset through a ushort cast still
                                            // subtracts for negative offsets, because ushort
                                            // arithmetic wraps: wellx 100 with sx -2 becomes 100 +
                                            // 65534 = 65634, stored as 98.
                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx += (ushort)sx;
                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly += (ushort)sy;
                                            //ignore speckles in calculation
                                            ushort intensity = ExtractIntensityUsingMaskIgnoringSpeckles(secondDyeImage,
                                                referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx,
                                                referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly,
                                                secondDyeMask, specklesMask, ref wellAve, ref percentSpeckle);

                                            // The speckle-ignoring extraction returns the spread
                                            // through wellAve, stored rounded in stderrWell.
                                            // percentSpeckle is kept per well and later averaged
                                            // over shots by ImmunoWarpingCorrection.
                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].ave = intensity;
                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].stderrWell = (ushort)(wellAve + 0.5);

                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].percentSpeckleInPrimaryWell = percentSpeckle;

                                            // Background and ReferenceCalc values are measured
                                            // again at the refined position, overwriting the
                                            // first-pass values.
                                            intensity = ExtractIntensityUsingMask(secondDyeImage,
                                                referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx,
                                                referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly,
                                                backgroundMask, ref wellAve);
                                             referenceData.m_data[shootIndex, colorIndex].m_data[i, j].aveBg = intensity;
                                             referenceData.m_data[shootIndex, colorIndex].m_data[i, j].stderrBg = (ushort)(wellAve + 0.5);

                                            intensity = ExtractIntensityUsingMask(secondDyeImage,
                                                referenceData.m_data[shootIndex, colorIndex].m_data[i, j].wellx,
                                                referenceData.m_data[shootIndex, colorIndex].m_data[i, j].welly,
                                                firstDyeMask, ref wellAve);
                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].aveSecondDye = intensity;
                                            referenceData.m_data[shootIndex, colorIndex].m_data[i, j].stderrWellSecondDye = (ushort)(wellAve + 0.5);

                                            UpdateImmunoSecondaryRippipngProgress(nCounterForProgressUpdate);
                                            nCounterForProgressUpdate++;
                                        }
                                    }
                                }
                            }
                        }

                        // One extra report after each color with the current count; the counter is
                        // not advanced here.
                        UpdateImmunoSecondaryRippipngProgress(nCounterForProgressUpdate);
                    }

                    // do not need to carry pixel data for immuno anymore, we have extracted all the required values
                    secondDyeImage.PixelData = null;
                }
            }
            // Also reached with nothing done when there is only one color.
            return eAnalysisERROR.NO_ERROR;
        }
        

        // Secondary progress will calculate the percentage based on wells being calculated
        private void UpdateImmunoSecondaryRippipngProgress(int nCounter)
        {
            // Nothing is reported when no handler is attached. The total counts shoots times wells
            // but not colors, so with more than one secondary color the counter passes the total
            // and the percentage is held at 100.
            if (m_backendReportProgress != null)
            {
                int totalCount = m_iNumShoots * m_iNumXWells * m_iNumYWells;

                try
                {
                    // Truncates: 150 of 400 wells gives 37.5, reported as 37.
                    int progress = (int)((((double)nCounter) / ((double)totalCount)) * 100.0);
                    if (progress > 100)
                        progress = 100;

                    m_backendReportProgress(this, new ModuleManagement.VelnoRiaProgressEventArgs((int)progress, strSecondaryMessages));
                }
                catch (Exception)
                {
                    // Any exception from building or raising the event, including one thrown by a
                    // handler, is replaced by a PelmemexProgressReportException with a fixed
                    // message.
                    throw new PelmemexProgressReportException("Progress failed at secondary ripping");
                }
            }
        }

        // Immuno warping -- take two signals to determine the position
        // two dyes share the same position
        public eAnalysisERROR ImmunoWarpingCorrection(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // input[0] must hold the data filled by SecondaryRippingM1Immuno, and output[0..6]
            // must be existing containers. They receive the well mean, background mean, well
            // spread, background spread, ReferenceCalc-mask mean, its spread, and the speckle
            // ratio.
            C2D2DTwoDyeBoxData boxdata = (C2D2DTwoDyeBoxData)input[0];
            C1D2DInt outputMean = (C1D2DInt)output[0];
            C1D2DInt outputBGMean = (C1D2DInt)output[1];
            C1D2DInt outputSE = (C1D2DInt)output[2];
            C1D2DInt outputBGSE = (C1D2DInt)output[3];
            C1D2DInt outSecondDyeMean = (C1D2DInt)output[4];
            C1D2DInt outputSecondDyeSE = (C1D2DInt)output[5];
            C1D2DDouble outputSpeckleRatio = (C1D2DDouble)output[6];

            ArrayList dims = new ArrayList();
            dims.Add(m_iNumXWells);
            dims.Add(m_iNumYWells);

            // Exactly two color slots are created in every output, whatever m_iNumColors is, and
            // only colors 0 and 1 are read from the input.
            for (int colorIndex = 0; colorIndex < 2; colorIndex++)
            {
                outputMean.m_data[colorIndex] = new C2DInt(dims);
                outputMean.m_data[colorIndex].Init();
                outputBGMean.m_data[colorIndex] = new C2DInt(dims);
                outputBGMean.m_data[colorIndex].Init();
                outputSE.m_data[colorIndex] = new C2DInt(dims);
                outputSE.m_data[colorIndex].Init();
                outputBGSE.m_data[colorIndex] = new C2DInt(dims);
                outputBGSE.m_data[colorIndex].Init();
                outSecondDyeMean.m_data[colorIndex] = new C2DInt(dims);
                outSecondDyeMean.m_data[colorIndex].Init();
                outputSecondDyeSE.m_data[colorIndex] = new C2DInt(dims);
                outputSecondDyeSE.m_data[colorIndex].Init();
                outputSpeckleRatio.m_data[colorIndex] = new C2DDouble(dims);
                outputSpeckleRatio.m_data[colorIndex].Init();
            }

            double[] zHeights = new double[m_iNumShoots];

            for (int shootIndex = 0; shootIndex < m_iNumShoots; shootIndex++)
            {
                // Each shot's focus height is the Z of the first target image's position. The
                // image is loaded before Position.Z is read, and its pixels are released right
                // after.
                String firstDyeImageFile = (String)(m_chiprunWrapper.m_strTargets[0][shootIndex]);
                BMImage firstDyeImage = m_chipRun.FindBMImageFromFileName(firstDyeImageFile);
                if (firstDyeImage == null || firstDyeImage.LoadFromFile(m_chiprunWrapper.m_strDataFolder + firstDyeImageFile) == false)
                {
                    return eAnalysisERROR.IMAGE_LOADING_ERROR;
                }

                zHeights[shootIndex] = firstDyeImage.Position.Z;

                firstDyeImage.PixelData = null;
            }

            // Indexed [x, y]: one best-focus height per well.
            double[,] zposition = new double[m_iNumXWells, m_iNumYWells];

            for (int wellx = 0; wellx < m_iNumXWells; wellx++)
            {
                for (int welly = 0; welly < m_iNumYWells; welly++)
                {
                    double[] vals = new double[m_iNumShoots];

                    for (int i = 0; i < m_iNumShoots; i++)
                    {
                        // Focus is judged only from color 1's well mean across the shots.
                        vals[i] = boxdata.m_data[i, 1].m_data[wellx, welly].ave;
                    }

                    zposition[wellx, welly] = QuadraticCurveFitting(vals, zHeights);
                }

            }


            // Smooth warpping surface
            double[,] smoothPosition = SmoothWarpSurface(zposition);

            //Update info
            for (int wellx = 0; wellx < m_iNumXWells; wellx++)
            {
                for (int welly = 0; welly < m_iNumYWells; welly++)
                {
                    // traceArr is reused for every trace of this well; each fill loop overwrites
                    // all m_iNumShoots entries before its fit.
                    double[] traceArr = new double[m_iNumShoots];

                    // BG
                    for (int i = 0; i < m_iNumShoots; i++)
                    {
                        // Background traces of both colors are fitted at this well's smoothed
                        // focus height rather than its own raw height.
                        traceArr[i] = boxdata.m_data[i, 0].m_data[wellx, welly].aveBg;
                    }
                    
                    // Color 0 and color 1 backgrounds are fitted for any shot count.
                    outputBGMean.m_data[0].m_data[wellx, welly] = ConstrainedQuadraticCurveFitting(traceArr, zHeights, smoothPosition[wellx, welly]);

                    for (int i = 0; i < m_iNumShoots; i++)
                    {
                        traceArr[i] = boxdata.m_data[i, 1].m_data[wellx, welly].aveBg;
                    }
                    outputBGMean.m_data[1].m_data[wellx, welly] = ConstrainedQuadraticCurveFitting(traceArr, zHeights, smoothPosition[wellx, welly]);

                    // Spread outputs are filled only for a single shot, copied straight from that
                    // shot; with more shots they keep whatever Init set.
                    if (m_iNumShoots == 1) // handling the standard error for single shoot case
                    {
                        outputBGSE.m_data[0].m_data[wellx, welly] = boxdata.m_data[0, 0].m_data[wellx, welly].stderrBg;
                        outputBGSE.m_data[1].m_data[wellx, welly] = boxdata.m_data[0, 1].m_data[wellx, welly].stderrBg;
                    }


                    // Reference
                    for (int i = 0; i < m_iNumShoots; i++)
                    {
                        traceArr[i] = boxdata.m_data[i, 0].m_data[wellx, welly].ave;
                    }

                    // Color 0 results go to slot 0 and color 1 results to slot 1; the SecondDye
                    // traces below are mapped the same way.
                    outputMean.m_data[0].m_data[wellx, welly] = ConstrainedQuadraticCurveFitting(traceArr, zHeights, smoothPosition[wellx, welly]);

                    if (m_iNumShoots == 1) // handling the standard error for single shoot case
                    {
                        outputSE.m_data[0].m_data[wellx, welly] = boxdata.m_data[0, 0].m_data[wellx, welly].stderrWell;
                    }

                    for (int i = 0; i < m_iNumShoots; i++)
                    {
                        traceArr[i] = boxdata.m_data[i, 1].m_data[wellx, welly].ave;
                    }

                    outputMean.m_data[1].m_data[wellx, welly] = ConstrainedQuadraticCurveFitting(traceArr, zHeights, smoothPosition[wellx, welly]);

                    if (m_iNumShoots == 1) // handling the standard error for single shoot case
                    {
                        outputSE.m_data[1].m_data[wellx, welly] = boxdata.m_data[0, 1].m_data[wellx, welly].stderrWell;
                    }

                    for (int i = 0; i < m_iNumShoots; i++)
                    {
                        traceArr[i] = boxdata.m_data[i, 1].m_data[wellx, welly].aveSecondDye;
                    }

                    outSecondDyeMean.m_data[1].m_data[wellx, welly] = ConstrainedQuadraticCurveFitting(traceArr, zHeights, smoothPosition[wellx, welly]);


                    if (m_iNumShoots == 1) // handling the standard error for single shoot case
                    {
                        outputSecondDyeSE.m_data[1].m_data[wellx, welly] = boxdata.m_data[0, 1].m_data[wellx, welly].stderrWellSecondDye;
                    }

                    for (int i = 0; i < m_iNumShoots; i++)
                    {
                        traceArr[i] = boxdata.m_data[i, 0].m_data[wellx, welly].aveSecondDye;
                    }

                    outSecondDyeMean.m_data[0].m_data[wellx, welly] = ConstrainedQuadraticCurveFitting(traceArr, zHeights, smoothPosition[wellx, welly]);

                    if (m_iNumShoots == 1) // handling the standard error for single shoot case
                    {
                        outputSecondDyeSE.m_data[0].m_data[wellx, welly] = boxdata.m_data[0, 0].m_data[wellx, welly].stderrWellSecondDye;
                    }

                    // The speckle ratio is the plain mean of color 1's percentSpeckleInPrimaryWell
                    // over the shots; color 0's slot is never written here.
                    double accuAssign = 0.0;

                    for (int i = 0; i < m_iNumShoots; i++)
                    {
                        accuAssign += boxdata.m_data[i, 1].m_data[wellx, welly].percentSpeckleInPrimaryWell;
                    }
                    outputSpeckleRatio.m_data[1].m_data[wellx, welly] = accuAssign / m_iNumShoots;
                }
            }

            // Reached only after every well is written. An earlier image-loading failure returns
            // with the outputs holding only their freshly initialized color slots.
            return eAnalysisERROR.NO_ERROR;
        }


        // Given a set of intensity values and z heights, find out best focal point
        private double QuadraticCurveFitting(double[] intensityArr, double[] zHeights)
        {

            // Short inputs are decided without fitting: a single height is returned as is, and
            // with two heights the one with the higher intensity wins, the second on a tie.
            if (zHeights.Length == 1)
            {
                return zHeights[0];
            }


            if (zHeights.Length == 2)
            {
                if (intensityArr[0] > intensityArr[1])
                    return zHeights[0];

                return zHeights[1];
            }

            //Solidifying invariant, all the zHeights have to be different
            bool equal = false;

            // Any repeated height ends the fit early, and the first height is returned.
            for (int i = 0; i < zHeights.Length - 1; i++)
            {
                for (int j = i + 1; j < zHeights.Length; j++)
                {
                    if (zHeights[i] == zHeights[j])
                    {
                        equal = true;
                    }
                }
            }

            if (equal == true)
            {
                return zHeights[0];
            }

            // Rows are [1, z, z²], so the solution holds the coefficients c0, c1, c2 of intensity
            // = c0 + c1·z + c2·z².
            GeneralMatrix IntensityMatrix = new GeneralMatrix(intensityArr.Length, 1);
            GeneralMatrix ZHeightsMatrix = new GeneralMatrix(zHeights.Length, 3);

            double minZ = 1e+49;
            double maxZ = -1e+49;

            for (int i = 0; i < zHeights.Length; i++)
            {
                IntensityMatrix.Array[i][0] = intensityArr[i];

                for (int j = 0; j < 3; j++)
                {
                    ZHeightsMatrix.Array[i][j] = Math.Pow(zHeights[i], j);
                }
                if (zHeights[i] > maxZ)
                {
                    maxZ = zHeights[i];
                }
                if (zHeights[i] < minZ)
                {
                    minZ = zHeights[i];
                }
            }

            // With three heights the matrix is square and this is an exact solve; with more,
            // DotNetMatrix's Inverse of a non-square matrix gives a least-squares solution.
            GeneralMatrix q2dCoef = ZHeightsMatrix.Inverse() * IntensityMatrix;

            // The peak is found by sampling 10000 steps rather than from the vertex, so the result
            // always lies inside [minZ, maxZ], even when the curve opens upward. Example: heights
            // 0, 10, 20 with intensities 1, 3, 1 give 1 + 0.4z - 0.02z², sampled every 0.002, with
            // a peak near z = 10.
            double Res = 10000;
            double step = (maxZ - minZ) / Res;

            double maxY = -1e+49;
            double z = (minZ + maxZ) / 2;

            // The midpoint starting value is replaced at the first sample, since any finite value
            // exceeds -1e+49.
            for (double tempz = minZ; tempz <= maxZ; tempz += step)
            {
                double temp = q2dCoef.Array[0][0] + q2dCoef.Array[1][0] * tempz +
                    q2dCoef.Array[2][0] * tempz * tempz;

                if (temp > maxY)
                {
                    maxY = temp;
                    z = tempz;
                }

            }

            return z;
        }
        
        /// <summary>
        /// Replaces each height by one least-squares quadratic surface z = a + b·i + c·j + d·i·j +
        /// e·i² + f·j² fitted over all cells, where i is the second index and j the first. The
        /// result has the input's shape, so [x, y] indexing from the caller carries through
        /// unchanged.
        /// </summary>
        private double[,] SmoothWarpSurface(double[,] zArr)
        {
            // for now we use 2nd order quadratic curve

            int xDim = zArr.GetLength(1);
            // The six basis columns must be independent, which needs at least three distinct
            // indices along each axis; a 3 by 3 array gives 9 equations for 6 unknowns.
            int yDim = zArr.GetLength(0);

            double[,] returnZ = new double[yDim, xDim];


            GeneralMatrix smoothBase = new GeneralMatrix(xDim * yDim, 1);
            GeneralMatrix smoothLeft = new GeneralMatrix(xDim * yDim, 6);

            for (int j = 0; j < yDim; j++)
            {
                for (int i = 0; i < xDim; i++)
                {
                    // Cells are flattened row by row, so cell [j, i] becomes row j * xDim + i, and
                    // the same index reads the fitted value back.
                    int index = j * xDim + i;
                    smoothBase.Array[index][0] = zArr[j, i];
                    smoothLeft.Array[index][0] = 1;
                    smoothLeft.Array[index][1] = i;
                    smoothLeft.Array[index][2] = j;
                    smoothLeft.Array[index][3] = i * j;
                    smoothLeft.Array[index][4] = i * i;
                    smoothLeft.Array[index][5] = j * j;
                }
            }

            // Inverting the tall N by 6 matrix gives the least-squares coefficients; multiplying
            // back evaluates the fitted surface at every cell.
            GeneralMatrix smoothZCoeff = smoothLeft.Inverse() * smoothBase;
            GeneralMatrix smoothZarr = smoothLeft * smoothZCoeff;

            for (int j = 0; j < yDim; j++)
            {
                for (int i = 0; i < xDim; i++)
                {
                    int index = j * xDim + i;
                    returnZ[j, i] = smoothZarr.Array[index][0];
                }
            }

            return returnZ;
        }

    }
}

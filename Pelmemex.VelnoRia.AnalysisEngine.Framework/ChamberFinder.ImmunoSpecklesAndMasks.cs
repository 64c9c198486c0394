/*
 * Image-analysis helpers for one well of a chip image: they build per-chamber masks, place them on
 * the image, find and screen bright speckles, and reduce masked pixels to intensity statistics.
 * CreateMaskFromChamberInfoAD fills a byte mask with 0xFF for unused cells, then draws weighted
 * lines (RasterizeLine) or outlines polygons and flood-fills them with 1 (RasterizePolygon,
 * FloodFill). TrimMask crops such a mask to its used cells, and CorrelateMask or CorrelateEdgeMask
 * slide the cropped mask over a search window to find the best offset. FindSpecklesInWell adds
 * pixels to a shared boolean speckle grid, which CheckForImmunoDimWell and
 * ExtractIntensityUsingMaskIgnoringSpeckles then read to leave those pixels out.
 * ConstrainedQuadraticCurveFitting combines intensities taken at several z heights into one value.
 */
using System;
using DotNetMatrix;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using System.Collections;
using System.Drawing;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Estimates the intensity at height zMax from intensities sampled at the heights in
        /// zHeights (the two arrays are paired by index). It fits intensity = a + b·(z − zMax) +
        /// c·(z − zMax)² and returns a, the fitted value at zMax, rounded. Because the model is
        /// centred on zMax, no evaluation step is needed after the fit.
        /// </summary>
        private int ConstrainedQuadraticCurveFitting(double[] intensityArr, double[] zHeights, double zMax)
        {
            int optiIntensity;
            // A quadratic needs at least three distinct heights. With one sample that intensity is
            // returned, and with two the larger one is returned; both are truncated to int, not
            // rounded.
            if (zHeights.Length == 1)
            {
                return (int)intensityArr[0];
            }
            else if (zHeights.Length == 2)
            {
                if (intensityArr[0] > intensityArr[1])
                {
                    return (int)intensityArr[0];
                }
                else
                {
                    return (int)intensityArr[1];
                }
            }

            bool zDupl = false;   // duplicated z

            // Pairwise test for repeated heights. When a height repeats, two rows of the design
            // matrix are identical, so no fit is attempted.
            for (int i = 0; i < zHeights.Length - 1; i++)
            {
                for (int j = i + 1; j < zHeights.Length; j++)
                {
                    if (zHeights[i] == zHeights[j])
                    {
                        zDupl = true;
                        break;
                    }
                }
            }

            // When any height repeats, the first intensity is returned as is, whatever its height.
            if (zDupl)
            {
                return (int)intensityArr[0];
            }
            // pixV is the n×1 column of observed intensities, and Zmat is the n×3 design matrix
            // with one row per height.
            GeneralMatrix pixV = new DotNetMatrix.GeneralMatrix(intensityArr.Length, 1);
            GeneralMatrix Zmat = new GeneralMatrix(zHeights.Length, 3);

            double lowZ = 1e+49;
            double highZ = -1e+49;
            for (int i = 0; i < zHeights.Length; i++)
            {
                pixV.Array[i][0] = intensityArr[i];
                for (int j = 0; j < 3; j++)
                {
                    // Column j holds (z − zMax)^j, so column 0 is all ones (Math.Pow(x, 0) is 1)
                    // and carries the constant term that the method returns.
                    Zmat.Array[i][j] = Math.Pow(zHeights[i] - zMax, j);
                }
                if (zHeights[i] > highZ)
                {
                    highZ = zHeights[i];
                }

                if (zHeights[i] < lowZ)
                {
                    lowZ = zHeights[i];
                }

            }
            // For exactly three heights Zmat is square and the parabola passes through all three
            // points. For more heights the JAMA-style Inverse returns the least-squares
            // pseudo-inverse, so this gives the least-squares coefficients. Example: z = 1, 2, 3,
            // zMax = 2, intensities 10, 14, 12 give rows [1,−1,1], [1,0,0], [1,1,1]; the exact fit
            // gives a = 14, and adding 0.5 before truncating returns 14.
            optiIntensity = (int)((Zmat.Inverse() * pixV).Array[0][0] + 0.5);
            return (int)(optiIntensity);
        }

        /// <summary>
        /// Finds compact bright blobs inside one well and marks them true in specklePixMask, which
        /// is indexed in image coordinates as [y, x]. maskWell is indexed [row, column] relative to
        /// the well origin (wellX, wellY). The method takes statistics of the well pixels not yet
        /// marked, seeds on very bright pixels, grows each seed through moderately bright
        /// neighbours, and marks only the connected groups that pass CheckForSpeckleShape. It only
        /// sets cells to true, so marks from earlier wells stay in place.
        /// </summary>
        private void FindSpecklesInWell(BMImage bmImg, ushort wellX, ushort wellY, byte[,] maskWell, ref bool[,] specklePixMask)
        {
            // The seed threshold is mean + 2.8σ and the growth threshold is mean + 1.8σ. A blob
            // must contain at least one pixel above the higher threshold, and it then spreads
            // through pixels above the lower one.
            double specklePixIntensityMuMultiple = 2.8;
            double initiatePixIntensityMuMultiple = 1.8;
            ushort[] ptrPixData = (ushort[])bmImg.PixelData;

            // Dimension 1 is the width (x, columns) and dimension 0 is the height (y, rows). Every
            // Point below uses X = column and Y = row in mask-local coordinates.
            int maskWidth = maskWell.GetLength(1);
            int maskHeight = maskWell.GetLength(0);

            double muTotal = 0.0;
            double sigmaTotal = 0.0;
            int countNonSpeckle = 0;
            // First pass: the sum and sum of squares of in-mask pixels that lie inside the image
            // and are not already marked as speckle. Excluding earlier marks keeps known speckles
            // from inflating the statistics.
            for (int x = 0; x < maskWidth; x++)
            {
                for (int y = 0; y < maskHeight; y++)
                {
                    if (maskWell[y, x] == 1)   // in mask
                    {
                        int xChamber = x + wellX;
                        int yChamber = y + wellY;
                        // Mask cells that fall outside the image are skipped, not clamped to the
                        // edge as the extraction methods below do.
                        if (xChamber < 0 || xChamber > (bmImg.size.Width - 1) ||
                            yChamber < 0 || yChamber > (bmImg.size.Height - 1))
                        {
                            continue;
                        }
                        // Pixels already marked as speckle are left out of the statistics.
                        if (specklePixMask[yChamber, xChamber])
                        {
                            continue;
                        }
                        double imgPixIntensity = (double)ptrPixData[yChamber * bmImg.size.Width + xChamber];
                        muTotal += imgPixIntensity;
                        sigmaTotal += (imgPixIntensity * imgPixIntensity);
                        countNonSpeckle++;
                    }
                }
            }

            // The mean is rounded to ushort, and the sample standard deviation comes from Σx² −
            // n·mean², divided by n − 1. Example: pixels 10, 20, 30 give sums 60 and 1400, n = 3
            // and mean 20; 1400 − 3·400 = 200, and 200 / 2 = 100, so σ = 10.
            ushort muWell = (ushort)(muTotal / countNonSpeckle + 0.5);
            double stdWell = sigmaTotal - countNonSpeckle * muWell * muWell;
            stdWell = Math.Sqrt(stdWell / (countNonSpeckle - 1));

            // A well whose coefficient of variation σ/mean is below 0.8 is treated as having no
            // speckles and is left untouched. In the example above, 10/20 = 0.5, so the method
            // returns here.
            if (stdWell / muWell < 0.8)
            {
                return;
            }
            // With mean 100 and σ 100 these evaluate to 380 (seed) and 280 (growth).
            double specklePixIntensityThresh = muWell + specklePixIntensityMuMultiple * stdWell;
            double initiatePixelThresh = muWell + initiatePixIntensityMuMultiple * stdWell;

            ArrayList specklePixToConsider = new ArrayList();
            // Label grid in mask coordinates. 0 means unlabelled, and each seed gets its own label
            // starting at 1 so that the groups can be told apart and merged later.
            int[,] patchSpeckleLabel = new int[maskHeight, maskWidth];
            Array.Clear(patchSpeckleLabel, 0, patchSpeckleLabel.Length);
            int labelCount = 1;
            for (int i = 0; i < maskWidth; i++)
            {
                for (int j = 0; j < maskHeight; j++)
                {
                    if (maskWell[j, i] == 1)   // in mask
                    {
                        int xChamber = i + wellX;
                        int yChamber = j + wellY;
                        if (xChamber < 0 || xChamber > (bmImg.size.Width - 1) ||
                            yChamber < 0 || yChamber > (bmImg.size.Height - 1))
                        {
                            continue;
                        }
                        if (specklePixMask[yChamber, xChamber])
                        {
                            continue;
                        }
                        // Only unmarked in-mask pixels above the seed threshold become seeds, and
                        // each one is both queued and labelled.
                        if (ptrPixData[yChamber * bmImg.size.Width + xChamber] > specklePixIntensityThresh)
                        {
                            Point bg = new Point(i, j);
                            specklePixToConsider.Add(bg);
                            patchSpeckleLabel[j, i] = labelCount;
                            labelCount++;
                        }
                    }
                }
            }

            // Region growing, one full pass per iteration. Every queued pixel is copied to the
            // next list together with any newly labelled 8-neighbours, so the list only grows.
            // Labelled pixels are always in the list, and each pixel is added at most once because
            // only unlabelled neighbours are appended.
            while (true)
            {
                ArrayList specklePixReplacement = new ArrayList();
                for (int n = 0; n < specklePixToConsider.Count; n++)
                {
                    Point thisPixelLoc = (Point)specklePixToConsider[n];
                    specklePixReplacement.Add(thisPixelLoc);
                    for (int ii = -1; ii <= 1; ii++)
                    {
                        for (int jj = -1; jj <= 1; jj++)
                        {
                            if ((ii == 0) && (jj == 0))
                            {
                                continue;
                            }
                            int tempI = thisPixelLoc.X + ii;
                            int tempJ = thisPixelLoc.Y + jj;
                            // Growth is limited by the mask rectangle and the image bounds. It
                            // does not consult maskWell's in-mask values or specklePixMask, so a
                            // blob can extend onto mask cells whose value is not 1.
                            if (tempI < 0 || tempI > maskWidth - 1 || tempJ < 0 || tempJ > maskHeight - 1)
                            {
                                continue;
                            }

                            if (tempI + wellX < 0 || tempJ + wellY < 0 || tempI + wellX >= bmImg.size.Width ||
                                tempJ + wellY >= bmImg.size.Height)
                            {
                                continue;
                            }
                            // Neighbours above the growth threshold join the blob. Dimmer
                            // neighbours stop the growth in that direction.
                            if (ptrPixData[(tempJ + wellY) * bmImg.size.Width + tempI + wellX] > initiatePixelThresh)
                            {
                                // An unlabelled bright neighbour inherits the current pixel's
                                // label and is queued for the next pass, where its own neighbours
                                // are examined.
                                if (patchSpeckleLabel[tempJ, tempI] == 0)
                                {
                                    //add to specklePixelsToConsider, give it the same label
                                    Point dummy = new Point();
                                    dummy.X = tempI;
                                    dummy.Y = tempJ;
                                    specklePixReplacement.Add(dummy);
                                    patchSpeckleLabel[tempJ, tempI] = patchSpeckleLabel[thisPixelLoc.Y, thisPixelLoc.X];
                                }
                                else   // already has a label, assign the minimum label value throughout the connected component
                                {
                                    // Two labelled pixels touching means their groups are one
                                    // blob. Every cell holding the neighbour's label is rewritten
                                    // to the smaller of the two labels, which costs a scan of the
                                    // whole grid. When the neighbour's label is already the
                                    // smaller one nothing changes here; the merge happens when
                                    // that neighbour is visited, because adjacency is symmetric
                                    // and it is in the list.
                                    int minLabel = Math.Min(patchSpeckleLabel[tempJ, tempI], patchSpeckleLabel[thisPixelLoc.Y, thisPixelLoc.X]);
                                    int neighbourLabel = patchSpeckleLabel[tempJ, tempI];
                                    for (int kkk = 0; kkk < maskHeight; kkk++)
                                    {
                                        for (int lll = 0; lll < maskWidth; lll++)
                                        {
                                            if (patchSpeckleLabel[kkk, lll] == neighbourLabel)
                                            {
                                                patchSpeckleLabel[kkk, lll] = minLabel;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The loop stops after a pass that adds no pixel. At that point every blob is
                // complete, and merges between already-labelled pixels have also been done in that
                // pass.
                if (specklePixToConsider.Count == specklePixReplacement.Count)
                {
                    break;
                }
                specklePixToConsider.Clear();
                for (int n = 0; n < specklePixReplacement.Count; n++)
                {
                    specklePixToConsider.Add(specklePixReplacement[n]);
                }
            }// End of while, finished Connected component analysis

            // Evaluate the connected component
            ArrayList countedLabels = new ArrayList();
            // All pixels from the final list start as candidates, and whole blobs that fail the
            // shape test are taken out again below.
            ArrayList specklePixToRemove = new ArrayList();
            for (int n = 0; n < specklePixToConsider.Count; n++)
            {
                specklePixToRemove.Add(specklePixToConsider[n]);
            }
            // Each distinct label is evaluated once. countedLabels records the labels already
            // handled, and for a new label all pixels carrying it are gathered into one blob.
            for (int n = 0; n < specklePixToConsider.Count; n++)
            {
                Point thisPixelLoc = (Point)specklePixToConsider[n];
                int thisLabel = patchSpeckleLabel[thisPixelLoc.Y, thisPixelLoc.X];
                bool foundLabel = false;
                for (int kk = 0; kk < countedLabels.Count; kk++)
                {
                    if ((int)countedLabels[kk] == thisLabel)
                    {
                        foundLabel = true;
                        break;
                    }
                }
                if (!foundLabel)   // count this label
                {
                    countedLabels.Add(thisLabel);

                    //trace all pixels with this label
                    ArrayList thisSpecklePixArr = new ArrayList();
                    for (int kk = 0; kk < specklePixToConsider.Count; kk++)
                    {
                        Point thisPointP = (Point)specklePixToConsider[kk];
                        if (patchSpeckleLabel[thisPointP.Y, thisPointP.X] == thisLabel)
                        {
                            thisSpecklePixArr.Add(thisPointP);
                        }
                    }

                    // A blob rejected by CheckForSpeckleShape keeps none of its pixels, so no
                    // speckle marks are added for it.
                    if (!CheckForSpeckleShape(thisSpecklePixArr))
                    {
                        for (int kk = 0; kk < thisSpecklePixArr.Count; kk++)
                        {
                            // Point is a value type, so ArrayList.Remove matches by X and Y
                            // equality and removes the one list entry for that pixel.
                            specklePixToRemove.Remove((Point)thisSpecklePixArr[kk]);
                        }
                    }
                }
            }

            // Mask-local points are shifted by the well origin into image coordinates before they
            // are marked.
            for (int kkk = 0; kkk < specklePixToRemove.Count; kkk++)
            {
                Point thisspeclePt = (Point)specklePixToRemove[kkk];
                specklePixMask[thisspeclePt.Y + wellY, thisspeclePt.X + wellX] = true;
            }
        }

        /// <summary>
        /// Decides from its pixel list whether a connected blob is compact enough to count as a
        /// speckle. Blobs of fewer than 3 or more than 30 pixels are rejected, blobs of 3 to 8
        /// pixels are accepted, and blobs of 9 to 30 pixels are judged by how elongated their
        /// spatial spread is.
        /// </summary>
        private bool CheckForSpeckleShape(ArrayList objectPts)
        {
            bool isSpeckle = false;

            if (objectPts.Count < 3 || objectPts.Count > 30)
            {
                return false;
            }
            // Small blobs are accepted without a shape test.
            if (objectPts.Count < 9)
            {
                return true;
            }

            double[][] xx = new double[objectPts.Count][];
            for (int dot = 0; dot < objectPts.Count; dot++)
            {
                xx[dot] = new double[2];
                xx[dot][0] = ((Point)objectPts[dot]).X;
                xx[dot][1] = ((Point)objectPts[dot]).Y;
            }
            // The covariance of the pixel coordinates is reduced by
            // Clustering.ComputeMajorMinorAxis to two row vectors, and a and b below are their
            // Euclidean lengths.
            double[,] covMat = Clustering.CovarianceMatrix2x2(xx);
            double[,] mjmn = Clustering.ComputeMajorMinorAxis(covMat);
            double majorAxisNorm = mjmn[0, 0] * mjmn[0, 0] + mjmn[0, 1] * mjmn[0, 1];
            double minorAxisNorm = mjmn[1, 0] * mjmn[1, 0] + mjmn[1, 1] * mjmn[1, 1];
            majorAxisNorm = Math.Sqrt(majorAxisNorm);
            minorAxisNorm = Math.Sqrt(minorAxisNorm);

            // (a − b)/(a + b) > 0.5 holds exactly when a > 3b, and such a blob is rejected as too
            // elongated. Example: a = 4, b = 1 gives 0.6 and is rejected; a = 2, b = 1 gives 0.33
            // and is accepted.
            if ((majorAxisNorm - minorAxisNorm) / (majorAxisNorm + minorAxisNorm) > 0.5)
            {
                isSpeckle = false;
            }
            else
            {
                isSpeckle = true;
            }

            return isSpeckle;
        }

        /// <summary>
        /// Returns true when the median intensity of the well region is less than 1.5 times the
        /// median of the background region. Both masks are placed at the same origin (wellX,
        /// wellY), and pixels marked in specklePixMask are not read.
        /// </summary>
        private bool CheckForImmunoDimWell(BMImage bmImg, ushort wellX, ushort wellY, byte[,] maskBkgd, byte[,] maskWell, bool[,] specklePixMask)
        {
            bool isImmunoDim = false;
            int maskWidth = maskBkgd.GetLength(1);
            int maskHeight = maskBkgd.GetLength(0);

            // The background mask is counted first so that the value array can be sized to hold
            // every in-mask pixel.
            int pixelCount = 0;
            for (int x = 0; x < maskWidth; x++)
            {
                for (int y = 0; y < maskHeight; y++)
                {
                    if (maskBkgd[y, x] == 1)   // in mask
                    {
                        pixelCount++;
                    }
                }
            }
            ushort[] ptrPixData = (ushort[])bmImg.PixelData;
            double[] bkgdPixSet = new double[pixelCount];
            int currentP = 0;
            for (int x = 0; x < maskWidth; x++)
            {
                for (int y = 0; y < maskHeight; y++)
                {
                    if (maskBkgd[y, x] == 1)   // in mask
                    {
                        int xChamber = x + wellX;
                        int yChamber = y + wellY;
                        // Coordinates are clamped to the image, so mask cells beyond an edge read
                        // the nearest edge pixel instead of being skipped.
                        xChamber = Math.Max(0, xChamber);
                        xChamber = Math.Min(bmImg.size.Width - 1, xChamber);
                        yChamber = Math.Max(0, yChamber);
                        yChamber = Math.Min(bmImg.size.Height - 1, yChamber);
                        // A speckle pixel still uses up its slot (currentP advances) but the slot
                        // stays 0.0. After sorting, such zeros sit at the low end and pull the
                        // median position toward lower intensities.
                        if (!specklePixMask[yChamber, xChamber])
                        {
                            double imgPixIntensity = ptrPixData[yChamber * bmImg.size.Width + xChamber];
                            bkgdPixSet[currentP] = imgPixIntensity;
                        }
                        currentP++;
                    }
                }
            }


            // The size and count variables are reused for the well mask, which may differ in size
            // from the background mask. Its pixels are gathered the same way.
            maskWidth = maskWell.GetLength(1);
            maskHeight = maskWell.GetLength(0);
            pixelCount = 0;
            for (int x = 0; x < maskWidth; x++)
            {
                for (int y = 0; y < maskHeight; y++)
                {
                    if (maskWell[y, x] == 1)   // in mask
                    {
                        pixelCount++;
                    }
                }
            }
            double[] wellPixSet = new double[pixelCount];

            currentP = 0;
            for (int x = 0; x < maskWidth; x++)
            {
                for (int y = 0; y < maskHeight; y++)
                {
                    if (maskWell[y, x] == 1)   // in mask
                    {
                        int xChamber = x + wellX;
                        int yChamber = y + wellY;
                        xChamber = Math.Max(0, xChamber);
                        xChamber = Math.Min(bmImg.size.Width - 1, xChamber);
                        yChamber = Math.Max(0, yChamber);
                        yChamber = Math.Min(bmImg.size.Height - 1, yChamber);

                        if (!specklePixMask[yChamber, xChamber])
                        {
                            double imgPixIntensity = ptrPixData[yChamber * bmImg.size.Width + xChamber];
                            wellPixSet[currentP] = imgPixIntensity;
                        }
                        currentP++;
                    }
                }
            }
            // After sorting, element Length/2 is the median for an odd count and the upper of the
            // two middle values for an even count. Each mask needs at least one in-mask cell for
            // this index to exist.
            Array.Sort(bkgdPixSet);
            Array.Sort(wellPixSet);
            double bkgdMed = bkgdPixSet[bkgdPixSet.Length / 2];
            // Example: a background median of 1000 and a well median of 1400 give 1.4 < 1.5, so
            // the well is dim; a well median of 1600 gives 1.6, so it is not.
            if (wellPixSet[wellPixSet.Length / 2] / bkgdMed < 1.5)
            {
                isImmunoDim = true;
            }
            else
            {
                isImmunoDim = false;
            }

            return isImmunoDim;
        }

        /// <summary>
        /// Returns the rounded mean intensity of all in-mask pixels and writes their sample
        /// standard deviation to std. The result is meant for a mask placed at (wellX, wellY).
        /// </summary>
        private ushort ExtractIntensityUsingMask(BMImage bmImg, ushort wellX, ushort wellY, byte[,] mask, ref double std)
        {
            ushort iChamberSignalIntensity;
            int maskWidth = mask.GetLength(1);
            int maskHeight = mask.GetLength(0);
            double sumIntensity = 0;
            double sumIntensitySq = 0;
            double countPixel = 0;

            ushort[] ptrPixData = (ushort[])bmImg.PixelData;
            for (int i = 0; i < maskWidth; i++)
            {
                for (int j = 0; j < maskHeight; j++)
                {
                    if (mask[j, i] == 1)   // in mask
                    {
                        int xChamber = i + wellX;
                        int yChamber = j + wellY;
                        // Out-of-image cells are clamped to the nearest edge pixel, so every
                        // in-mask cell contributes one sample.
                        xChamber = Math.Max(0, xChamber);
                        xChamber = Math.Min(bmImg.size.Width - 1, xChamber);
                        yChamber = Math.Max(0, yChamber);
                        yChamber = Math.Min(bmImg.size.Height - 1, yChamber);
                        double imgPixIntensity = (double)ptrPixData[yChamber * bmImg.size.Width + xChamber];
                        sumIntensity += imgPixIntensity;
                        sumIntensitySq += (imgPixIntensity * imgPixIntensity);
                        countPixel++;
                    }
                }
            }
            // The mean is rounded to ushort before the variance is formed from Σx² − n·mean².
            // Example: 10, 20, 30 give 20 and std 10.
            iChamberSignalIntensity = (ushort)(sumIntensity / countPixel + 0.5);
            std = sumIntensitySq - countPixel * iChamberSignalIntensity * iChamberSignalIntensity;
            std = Math.Sqrt(std / (countPixel - 1));

            return iChamberSignalIntensity;
        }

        /// <summary>
        /// Same statistics as ExtractIntensityUsingMask, but pixels marked in speckleLocations are
        /// left out. specklePercent receives the share of in-mask cells that were marked.
        /// </summary>
        private ushort ExtractIntensityUsingMaskIgnoringSpeckles(BMImage bmImg, ushort wellX, ushort wellY, byte[,] mask,
            bool[,] speckleLocations, ref double std, ref double specklePercent)
        {
            ushort iChamberSignalIntensity = 0;
            int maskWidth = mask.GetLength(1);
            int maskHeight = mask.GetLength(0);
            double sumIntensity = 0;
            double sumIntensitySq = 0;
            double countPixel = 0;

            ushort[] ptrPixData = (ushort[])bmImg.PixelData;

            double countSpeckles = 0;
            for (int i = 0; i < maskWidth; i++)
            {
                for (int j = 0; j < maskHeight; j++)
                {
                    if (mask[j, i] == 1)   // in mask
                    {
                        int xChamber = i + wellX;
                        int yChamber = j + wellY;
                        xChamber = Math.Max(0, xChamber);
                        xChamber = Math.Min(bmImg.size.Width - 1, xChamber);
                        yChamber = Math.Max(0, yChamber);
                        yChamber = Math.Min(bmImg.size.Height - 1, yChamber);
                        double imgPixIntensity = (double)ptrPixData[yChamber * bmImg.size.Width + xChamber];
                        // The speckle grid is read at the clamped image coordinates, the same
                        // position the intensity is read from.
                        if (!speckleLocations[yChamber, xChamber])
                        {
                            sumIntensity += imgPixIntensity;
                            sumIntensitySq += (imgPixIntensity * imgPixIntensity);
                            countPixel++;
                        }
                        else
                        {
                            countSpeckles++;
                        }
                    }
                }
            }

            // The denominator is every in-mask cell. Example: 5 marked out of 100 cells gives 5.0.
            specklePercent = countSpeckles / (countSpeckles + countPixel) * 100;

            iChamberSignalIntensity = 0;
            std = 0;
            // With at most one unmarked pixel, the intensity and std both stay 0, because the n −
            // 1 divisor needs two samples.
            if (countPixel > 1)
            {
                iChamberSignalIntensity = (ushort)(sumIntensity / countPixel + 0.5);
                std = sumIntensitySq - countPixel * iChamberSignalIntensity * iChamberSignalIntensity;
                std = Math.Sqrt(std / (countPixel - 1));
            }
            return iChamberSignalIntensity;
        }

        /// <summary>
        /// Draws a thick line segment into mask with a Bresenham-style stepper. At each step it
        /// lays a short run of pixels perpendicular to the line, and each pixel in the run gets a
        /// weight from 1 to thickness that rises or falls across the width. Cells still at 0xFF
        /// take the weight, and other cells add it to their current value.
        /// </summary>
        private void RasterizeLine(byte[,] mask, Point start, Point end, int thickness, byte direction)
        {
            // A zero-length segment draws nothing, and this return also keeps dx from being 0 in
            // the division below.
            if ((start.X == end.X) && (start.Y == end.Y))
            {
                return;
            }
            int maskWidth = mask.GetLength(1);
            int maxkHeight = mask.GetLength(0);

            // The thickness is split around the centre line. Example: thickness 4 gives offsets
            // −2..1, thickness 1 gives only 0, and thickness 0 gives −1/2 = 0 in C# and a rest of
            // −1, so the width loop runs zero times and nothing is drawn.
            int xHalfWidth = (thickness - 1) / 2;
            int xRestWidth = (thickness - 1) - xHalfWidth;

            bool topFlag = true;
            // Directions 2 and 8 reverse the order of the weights across the line, and every other
            // value keeps them ascending from the −xRestWidth side.
            if ((direction == 2) || (direction == 8))
            {
                topFlag = false;
            }

            double angle;
            // The angle is the line direction, used to find the perpendicular. A vertical segment
            // takes π/2 whichever way it points.
            if (end.X != start.X)
            {
                angle = Math.Atan((double)(end.Y - start.Y) / (end.X - start.X));
            }
            else
            {
                angle = Math.PI / 2.0;
            }

            // Atan only covers −π/2..π/2, so a segment going down-left (dy > 0, dx < 0) is turned
            // by π to point the right way. Its sine and cosine then both change sign, which
            // mirrors the perpendicular offsets.
            if ((end.Y - start.Y > 0) && (end.X - start.X < 0))
            {
                angle += Math.PI;
            }
            double sinAngle = Math.Sin(angle);
            double cosAngle = Math.Cos(angle);

            // Steep lines are stepped along y by swapping the axes, so the loop always advances
            // along the longer axis and dx ≥ dy.
            bool swapFlag = Math.Abs(start.Y - end.Y) > Math.Abs(end.X - start.X);
            int x0 = start.X;
            int y0 = start.Y;
            int x1 = end.X;
            int y1 = end.Y;
            if (swapFlag)
            {
                x0 = start.Y;
                y0 = start.X;
                x1 = end.Y;
                y1 = end.X;
            }
            // The endpoints are ordered so that the major coordinate increases. Because the loop
            // stops before x1, which end gets left out depends on this ordering.
            if (x0 > x1)
            {
                int tmp = x1; x1 = x0; x0 = tmp;
                int tmp1 = y1; y1 = y0; y0 = tmp1;
            }
            int dx = x1 - x0;
            int dy = Math.Abs(y1 - y0);
            double error = 0;
            // deltaError is the minor-axis change per major step, between 0 and 1.
            double deltaError = (double)dy / (double)dx;
            int y_step;
            if (y0 < y1)
            {
                y_step = 1;
            }
            else
            {
                y_step = -1;
            }

            int y = y0;
            // x runs from x0 up to, but not including, x1, so the far endpoint pixel is not drawn
            // by this loop.
            for (int x = x0; x < x1; x++)
            {
                int xx, yy;
                if (swapFlag)
                {
                    xx = y; yy = x;
                }
                else
                {
                    xx = x; yy = y;
                }

                // One perpendicular run per step, offsets −xRestWidth..xHalfWidth.
                for (int w = -xRestWidth; w <= xHalfWidth; w++)
                {
                    // The offset direction (−sin, cos) is perpendicular to the line, and adding
                    // 0.5 before the cast rounds non-negative coordinates to the nearest pixel.
                    int xS = (int)(xx - w * sinAngle + 0.5);
                    int yS = (int)(yy + w * cosAngle + 0.5);
                    // Pixels pushed off the mask are clamped onto its border, not dropped.
                    xS = Math.Max(xS, 0);
                    xS = Math.Min(xS, maskWidth - 1);
                    yS = Math.Max(yS, 0);
                    yS = Math.Min(yS, maxkHeight - 1);
                    byte singleDir;
                    // Example with thickness 4: the ascending order gives weights 1, 2, 3, 4 for
                    // offsets −2..1, and the reversed order gives 4, 3, 2, 1.
                    if (topFlag)
                    {
                        singleDir = (byte)(w + xRestWidth);
                    }
                    else
                    {
                        singleDir = (byte)(xHalfWidth - w);
                    }
                    singleDir++;
                    // 0xFF marks a cell that has not been drawn, so it is overwritten. A cell that
                    // was already drawn accumulates the weight, so crossings and overlaps get
                    // larger values.
                    if (mask[yS, xS] != 0xFF)
                    {
                        mask[yS, xS] += singleDir;
                    }
                    else
                    {
                        mask[yS, xS] = singleDir;
                    }
                }

                // Classic error accumulation: the minor coordinate moves one step once the
                // accumulated error reaches half a pixel. Example: slope 0.3 gives errors 0.3, 0.6
                // (step, back to −0.4), −0.1, 0.2, 0.5 (step).
                error += deltaError;
                if (error >= 0.5)
                {
                    y += y_step;
                    error--;
                }
            }
        }

        /// <summary>
        /// Builds a byte mask the size of the chamber in pixels from the chamber's analysis
        /// description. typeOfMask chooses the content: weighted match lines ("LineMatch") or
        /// filled polygons (reference, reporter or background regions). Cells not drawn keep 0xFF,
        /// line cells hold weights, and polygon interiors hold 1.
        /// </summary>
        private byte[,] CreateMaskFromChamberInfoAD(ChamberInfoAD chinfo, _PixelResolution pixRes, string typeOfMask)
        {
            // The physical size is divided by the pixel resolution and rounded. Example: dX 100
            // with pixRes.X 2.5 gives 40 columns.
            int maskWidth = (int)(chinfo.ChamberSize.dX / pixRes.X + 0.5);
            int maskHeight = (int)(chinfo.ChamberSize.dY / pixRes.Y + 0.5);
            // When the camera is rotated by 90 or 270 degrees, width and height trade places, and
            // every coordinate below swaps X and Y in the same way.
            if (m_chipRun.IsCameraRotated90or270Degrees())
            {
                int dummy = maskWidth;
                maskWidth = maskHeight;
                maskHeight = dummy;
            }

            // Every cell starts at 0xFF, the "not drawn" value that RasterizeLine overwrites and
            // that TrimMask and the correlators ignore.
            byte[,] chamberMask = new byte[maskHeight, maskWidth];
            for (int j = 0; j < maskHeight; j++)
            {
                for (int i = 0; i < maskWidth; i++)
                {
                    chamberMask[j, i] = 0xFF;
                }
            }

            // The mask type names are compared exactly, including case. A string that matches none
            // of them returns the all-0xFF mask.
            if (typeOfMask == "LineMatch")
            {
                for (int iLine = 0; iLine < chinfo.AnalysisDescription.MatchingCoordinates.Count; iLine++)
                {
                    ChamberAnalysisDescription.MatchLine analLine = (ChamberAnalysisDescription.MatchLine)chinfo.AnalysisDescription.MatchingCoordinates[iLine];
                    Point pos0 = new Point(), pos1 = new Point();
                    if (!m_chipRun.IsCameraRotated90or270Degrees())
                    {
                        pos0.X = (int)(analLine.StartPos.X / pixRes.X + 0.5);
                        pos0.Y = (int)(analLine.StartPos.Y / pixRes.Y + 0.5);
                        pos1.X = (int)(analLine.EndPos.X / pixRes.X + 0.5);
                        pos1.Y = (int)(analLine.EndPos.Y / pixRes.Y + 0.5);
                    }
                    else
                    {
                        // Rotated case: each axis is still scaled by its own resolution, and the
                        // results are stored in the swapped fields.
                        pos0.Y = (int)(analLine.StartPos.X / pixRes.X + 0.5);
                        pos0.X = (int)(analLine.StartPos.Y / pixRes.Y + 0.5);
                        pos1.Y = (int)(analLine.EndPos.X / pixRes.X + 0.5);
                        pos1.X = (int)(analLine.EndPos.Y / pixRes.Y + 0.5);
                    }
                    // Line thickness in pixels is truncated, not rounded, so a thickness below one
                    // pixel gives 0 and the line is not drawn. GradientDirections chooses the
                    // weight order in RasterizeLine.
                    int thick = (int)(analLine.LineThickness / pixRes.X);
                    RasterizeLine(chamberMask, pos0, pos1, thick, analLine.GradientDirections);
                }
            }
            else if (typeOfMask == "ReferenceCalc")
            {
                // Each region's vertices are converted to pixel coordinates and drawn as a filled
                // polygon. The reporter and background branches below follow the same steps on
                // their own region lists.
                ChamberAnalysisDescription.CalculationRegion[] analPoly = chinfo.AnalysisDescription.PassiveReferenceRegions;
                for (int iLine = 0; iLine < analPoly.Length; iLine++)
                {
                    Point[] polyPts = new Point[analPoly[iLine].Positions.Length];
                    for (int iPt = 0; iPt < polyPts.Length; iPt++)
                    {
                        if (!m_chipRun.IsCameraRotated90or270Degrees())
                        {
                            polyPts[iPt].X = (int)(analPoly[iLine].Positions[iPt].X / pixRes.X + 0.5);
                            polyPts[iPt].Y = (int)(analPoly[iLine].Positions[iPt].Y / pixRes.Y + 0.5);
                        }
                        else
                        {
                            polyPts[iPt].Y = (int)(analPoly[iLine].Positions[iPt].X / pixRes.X + 0.5);
                            polyPts[iPt].X = (int)(analPoly[iLine].Positions[iPt].Y / pixRes.Y + 0.5);
                        }

                    }
                    RasterizePolygon(polyPts, ref chamberMask);
                }
            }
            else if (typeOfMask == "ReporterCalc")
            {
                ChamberAnalysisDescription.CalculationRegion[] analPoly = chinfo.AnalysisDescription.ReporterRegions;
                for (int iLine = 0; iLine < analPoly.Length; iLine++)
                {
                    Point[] polyPts = new Point[analPoly[iLine].Positions.Length];
                    for (int iPt = 0; iPt < polyPts.Length; iPt++)
                    {
                        if (!m_chipRun.IsCameraRotated90or270Degrees())
                        {
                            polyPts[iPt].X = (int)(analPoly[iLine].Positions[iPt].X / pixRes.X + 0.5);
                            polyPts[iPt].Y = (int)(analPoly[iLine].Positions[iPt].Y / pixRes.Y + 0.5);
                        }
                        else
                        {
                            polyPts[iPt].Y = (int)(analPoly[iLine].Positions[iPt].X / pixRes.X + 0.5);
                            polyPts[iPt].X = (int)(analPoly[iLine].Positions[iPt].Y / pixRes.Y + 0.5);
                        }
                    }
                    RasterizePolygon(polyPts, ref chamberMask);
                }
            }
            else if (typeOfMask == "BackgroundCalc")
            {
                ChamberAnalysisDescription.CalculationRegion[] analPoly = chinfo.AnalysisDescription.BackgroundRegions;
                for (int iLine = 0; iLine < analPoly.Length; iLine++)
                {
                    Point[] polyPts = new Point[analPoly[iLine].Positions.Length];
                    for (int iPt = 0; iPt < polyPts.Length; iPt++)
                    {
                        if (!m_chipRun.IsCameraRotated90or270Degrees())
                        {
                            polyPts[iPt].X = (int)(analPoly[iLine].Positions[iPt].X / pixRes.X + 0.5);
                            polyPts[iPt].Y = (int)(analPoly[iLine].Positions[iPt].Y / pixRes.Y + 0.5);
                        }
                        else
                        {
                            polyPts[iPt].Y = (int)(analPoly[iLine].Positions[iPt].X / pixRes.X + 0.5);
                            polyPts[iPt].X = (int)(analPoly[iLine].Positions[iPt].Y / pixRes.Y + 0.5);
                        }
                    }
                    RasterizePolygon(polyPts, ref chamberMask);
                }
            }

            // All regions of the chosen type are drawn into this one mask.
            return chamberMask;
        }

        /// <summary>
        /// Draws a closed polygon outline with thickness-1 lines of weight 1, then flood-fills from
        /// the centre of the vertices' bounding box. The fill assumes that this centre lies inside
        /// the polygon, which holds for convex shapes. Regions already filled with 1 in the same
        /// mask also act as walls for the fill.
        /// </summary>
        private void RasterizePolygon(Point[] points, ref byte[,] mask)
        {
            int xMin = 99999999;
            int xMax = 0;
            int yMin = 99999999;
            int yMax = 0;

            for (int iPts = 0; iPts < points.Length; iPts++)
            {
                Point start = new Point(), end = new Point();
                start.X = points[iPts].X;
                start.Y = points[iPts].Y;
                // The last vertex joins back to the first to close the outline.
                if (iPts < points.Length - 1)
                {
                    end.X = points[iPts + 1].X;
                    end.Y = points[iPts + 1].Y;
                }
                else
                {
                    end.X = points[0].X;
                    end.Y = points[0].Y;
                }
                // Direction 1 with thickness 1 gives weight 1, so on cells still at 0xFF the
                // outline holds exactly the value 1 that FloodFill treats as a wall.
                int thick = 1;
                byte dir = 1;
                RasterizeLine(mask, start, end, thick, dir);
                if (start.X < xMin) xMin = start.X;
                if (start.X > xMax) xMax = start.X;
                if (start.Y < yMin) yMin = start.Y;
                if (start.Y > yMax) yMax = start.Y;
            }
            // Example: vertices spanning x 2..10 and y 4..8 start the fill at (6, 6). With no
            // vertices the start point is far outside the mask and FloodFill returns at once.
            Point fillStart = new Point((xMin + xMax) / 2, (yMin + yMax) / 2);
            FloodFill(fillStart, ref mask);
        }
        /// <summary>
        /// Recursive 4-connected fill that sets cells to 1. Any value other than 1, including 0xFF
        /// and line weights, counts as fillable, so only 1-valued cells and the mask border stop
        /// it.
        /// </summary>
        private void FloodFill(Point pt, ref byte[,] mask)
        {
            int m = mask.GetLength(0);
            int n = mask.GetLength(1);
            // A start point outside the mask fills nothing.
            if (pt.X < 0 || pt.X >= n || pt.Y < 0 || pt.Y >= m)
            {
                return;
            }
            // The cell is set before recursing, so a neighbour's call will not step back into it.
            mask[pt.Y, pt.X] = 1;
            if (pt.X > 0 && mask[pt.Y, pt.X - 1] != 1)
            {
                FloodFill(new Point(pt.X - 1, pt.Y), ref mask);
            }
            if (pt.Y > 0 && mask[pt.Y - 1, pt.X] != 1)
            {
                FloodFill(new Point(pt.X, pt.Y - 1), ref mask);
            }
            if (pt.X < n - 1 && mask[pt.Y, pt.X + 1] != 1)
            {
                FloodFill(new Point(pt.X + 1, pt.Y), ref mask);
            }
            if (pt.Y < m - 1 && mask[pt.Y + 1, pt.X] != 1)
            {
                FloodFill(new Point(pt.X, pt.Y + 1), ref mask);
            }
        }
        /// <summary>
        /// Crops mask to the bounding box of its drawn cells (values other than 0 and 0xFF) and
        /// returns the copy. cornerPt receives the top-left of that box in the original mask, which
        /// a caller needs to map positions in the cropped mask back to the full mask.
        /// </summary>
        private byte[,] TrimMask(byte[,] mask, ref Point cornerPt)
        {
            cornerPt.X = 0;
            cornerPt.Y = 0;
            bool loopBreak = false;
            // Top edge: the first row that holds a drawn cell. The next loop finds the first such
            // column, and the two after it scan backwards for the bottom row and right column.
            for (int i = 0; i < mask.GetLength(0) && !loopBreak; i++)
            {
                for (int j = 0; j < mask.GetLength(1); j++)
                {
                    if (mask[i, j] != 0 && mask[i, j] != 0xFF)
                    {
                        cornerPt.Y = i;
                        loopBreak = true;
                        break;
                    }
                }
            }
            loopBreak = false;
            for (int j = 0; j < mask.GetLength(1) && !loopBreak; j++)
            {
                for (int i = 0; i < mask.GetLength(0); i++)
                {
                    if (mask[i, j] != 0 && mask[i, j] != 0xFF)
                    {
                        cornerPt.X = j;
                        loopBreak = true;
                        break;
                    }
                }
            }

            // If nothing is drawn, the bottom-right stays at the last cell and the top-left at (0,
            // 0), so the whole mask is copied.
            Point cornerPtBottomRight = new Point(mask.GetLength(1) - 1, mask.GetLength(0) - 1);
            loopBreak = false;
            for (int i = mask.GetLength(0) - 1; i >= 0 && !loopBreak; i--)
            {
                for (int j = 0; j < mask.GetLength(1); j++)
                {
                    if (mask[i, j] != 0 && mask[i, j] != 0xFF)
                    {
                        cornerPtBottomRight.Y = i;
                        loopBreak = true;
                        break;
                    }
                }
            }
            loopBreak = false;
            for (int j = mask.GetLength(1) - 1; j >= 0 && !loopBreak; j--)
            {
                for (int i = 0; i < mask.GetLength(0); i++)
                {
                    if (mask[i, j] != 0 && mask[i, j] != 0xFF)
                    {
                        cornerPtBottomRight.X = j;
                        loopBreak = true;
                        break;
                    }
                }
            }

            // The result is (bottom − top + 1) by (right − left + 1) and keeps the original
            // values, including any 0xFF cells inside the box.
            byte[,] newMask = new byte[cornerPtBottomRight.Y - cornerPt.Y + 1, cornerPtBottomRight.X - cornerPt.X + 1];
            for (int i = cornerPt.Y; i <= cornerPtBottomRight.Y; i++)
            {
                for (int j = cornerPt.X; j <= cornerPtBottomRight.X; j++)
                {
                    newMask[i - cornerPt.Y, j - cornerPt.X] = mask[i, j];
                }
            }
            return newMask;
        }

        /// <summary>
        /// Slides the weighted mask over every offset within ±searchRadius around initialPosition.
        /// At each offset it sums weight × pixel over the cells that are not 0xFF, and it returns
        /// the absolute position with the lowest sum (dark area) or the highest sum. Image indices
        /// are built as one flat index with no bounds check, so the caller must keep the whole
        /// search window inside the image.
        /// </summary>
        private Point CorrelateMask(BMImage bmImage, byte[,] TrimmedImmunoRepoMask, Point initialPosition,
            Point searchRadius, bool lookingForDarkArea)
        {
            ushort[] ptrImageData = (ushort[])bmImage.PixelData;
            int imgXSize = bmImage.size.Width;
            Point correlationPosition = new Point(initialPosition.X, initialPosition.Y);

            double convolutionValue;
            // The starting best value makes the first candidate win when searching for the
            // minimum. When searching for the maximum it starts at 0, so if no sum is positive
            // initialPosition is returned.
            if (lookingForDarkArea)
            {
                convolutionValue = 1e+49;
            }
            else
            {
                convolutionValue = 0;
            }

            // X offsets are the outer loop and Y offsets the inner one, and because the
            // comparisons are strict a tie keeps the earliest offset, which has the smallest X and
            // then the smallest Y.
            for (int i = -searchRadius.X; i <= searchRadius.X; i++)
            {
                for (int j = -searchRadius.Y; j <= searchRadius.Y; j++)
                {
                    long thisConvolutionValue = 0;
                    for (int yMask = 0; yMask < TrimmedImmunoRepoMask.GetLength(0); yMask++)
                    {
                        int yIndex = yMask + j + initialPosition.Y;
                        for (int xMask = 0; xMask < TrimmedImmunoRepoMask.GetLength(1); xMask++)
                        {
                            int xIndex = xMask + i + initialPosition.X;
                            // Cells at 0xFF are outside the template. Cells with weight 0 are
                            // visited but add nothing.
                            if (TrimmedImmunoRepoMask[yMask, xMask] != 0xFF)
                            {
                                int maskval = TrimmedImmunoRepoMask[yMask, xMask] * ptrImageData[yIndex * imgXSize + xIndex];
                                thisConvolutionValue += maskval;

                            }
                        }
                    }
                    // The best position is stored as image coordinates, initialPosition plus the
                    // offset, not as the offset alone.
                    if ((convolutionValue > thisConvolutionValue) && (lookingForDarkArea))
                    {
                        convolutionValue = thisConvolutionValue;
                        correlationPosition.X = initialPosition.X + i;
                        correlationPosition.Y = initialPosition.Y + j;
                    }
                    else if ((convolutionValue < thisConvolutionValue) && (!lookingForDarkArea))
                    {
                        convolutionValue = thisConvolutionValue;
                        correlationPosition.X = initialPosition.X + i;
                        correlationPosition.Y = initialPosition.Y + j;
                    }
                }
            }

            return correlationPosition;
        }

        /// <summary>
        /// Like CorrelateMask, it slides the mask over the ±searchRadius window, but it scores each
        /// offset by how well the mask weights and the image pixels vary together, using the cells
        /// that are not 0xFF. It returns the position of the highest positive score. The same
        /// bounds precondition on the search window applies.
        /// </summary>
        private Point CorrelateEdgeMask(BMImage bmImage, byte[,] TrimmedImmunoRepoMask, Point initialPosition, Point searchRadius)
        {
            ushort[] ptrImageData = (ushort[])bmImage.PixelData;
            int imgXSize = bmImage.size.Width;
            Point correlationPosition = new Point(initialPosition.X, initialPosition.Y);

            // Starting at 0 means only positively related placements are accepted, and if none
            // scores above 0 initialPosition is returned.
            double maxCorr = 0;
            for (int i = -searchRadius.X; i <= searchRadius.X; i++)
            {
                for (int j = -searchRadius.Y; j <= searchRadius.Y; j++)
                {
                    double S_XY = 0; double S_X = 0; double S_Y = 0; double S_XX = 0; double S_YY = 0; double N = 0;
                    for (int yMask = 0; yMask < TrimmedImmunoRepoMask.GetLength(0); yMask++)
                    {
                        int yIndex = yMask + j + initialPosition.Y;
                        for (int xMask = 0; xMask < TrimmedImmunoRepoMask.GetLength(1); xMask++)
                        {
                            int xIndex = xMask + i + initialPosition.X;
                            if (TrimmedImmunoRepoMask[yMask, xMask] != 0xFF)
                            {
                                double maskval = TrimmedImmunoRepoMask[yMask, xMask];
                                double imageVal = ptrImageData[yIndex * imgXSize + xIndex];
                                S_XY += maskval * imageVal;
                                S_X += maskval;
                                S_Y += imageVal;
                                S_XX += maskval * maskval;
                                S_YY += imageVal * imageVal;
                                N++;
                            }
                        }
                    }
                    
                    // Score = centred cross sum / centred sum of squares of the mask / centred sum
                    // of squares of the image, with no square root. So this is not a normalised
                    // Pearson coefficient, and its scale depends on the image contrast at that
                    // offset.
                    double thisCorr = (S_XY - S_X * S_Y / N) / (S_XX - S_X * S_X / N) / (S_YY - S_Y * S_Y / N);
                    if (maxCorr < thisCorr)
                    {
                        maxCorr = thisCorr;
                        correlationPosition.X = initialPosition.X + i;
                        correlationPosition.Y = initialPosition.Y + j;
                    }
                }
            }

            return correlationPosition;
        }

        /// <summary>
        /// Writes two text files, both overwritten: one line "row,column" for each true cell of
        /// speckleLocations, and one line "X,Y" for each Point in dimWellLocations. Every element
        /// of dimWellLocations must be a boxed Point, or the cast throws.
        /// </summary>
        private void SaveImmunoResultsForDebugging(bool[,] speckleLocations, string filenameSpeckles, ArrayList dimWellLocations, string filenameDimWells)
        {
            System.IO.StreamWriter writer = new System.IO.StreamWriter(filenameSpeckles, false);
            for (int i = 0; i < speckleLocations.GetLength(0); i++)
            {
                for (int j = 0; j < speckleLocations.GetLength(1); j++)
                {
                    if (speckleLocations[i, j])
                    {
                        // The first number is dimension 0, the row or y index, so speckle lines
                        // are in y,x order, while dim-well lines below are in X,Y order.
                        writer.Write(i);
                        writer.Write(",");
                        writer.Write(j);
                        writer.WriteLine();
                    }
                }
            }
            writer.Close();

            // The writer is reused for the second file after the first has been closed.
            writer = new System.IO.StreamWriter(filenameDimWells, false);
            for (int i = 0; i < dimWellLocations.Count; i++)
            {
                Point dummy = (Point)dimWellLocations[i];
                writer.Write(dummy.X);
                writer.Write(",");
                writer.Write(dummy.Y);
                writer.WriteLine();
            }
            writer.Close();
        }
    }
}

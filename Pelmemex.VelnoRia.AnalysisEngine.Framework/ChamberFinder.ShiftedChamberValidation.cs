/*
 * Checks the chamber grid found on chip images for one block of chamber rows. It flags chambers
 * whose positions or intensities do not fit by setting entries in a shared bad-chamber grid and
 * clearing bwellfound in the per-cycle, per-dye box results. MarkShiftedChambersOneBlock clears
 * the block's flags, then runs the location checks and after them the intensity checks; several
 * later checks skip chambers an earlier one flagged, so the order decides which chambers take part
 * in later fits. Location checks fit reference-dye positions along rows and columns to quadratics,
 * fit row and column mean positions to weighted lines, and map each other dye onto the reference
 * dye with a least-squares linear transform. Intensity checks compare each chamber's signal with
 * its background and with a fitted intensity surface across the whole chip, and helpers derive
 * chamber size and output grid dimensions from the chip configuration for chamber matching.
 */
using System;
using System.Collections;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common;
using Logger;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.AnalysisEngine.Framework;
using DotNetMatrix;


namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    #region Class Declarations

    public partial class ChamberFinder
    {
        // Mark bad chambers, one Y-block only
        eAnalysisERROR MarkShiftedChambersOneBlock(ArrayList input, ArrayList pars, ref ArrayList output, int ybegin, int yend, int nNumYWellsPerBlock)
        {
            // input[0] must hold box results indexed by cycle and dye, and output[0] the
            // bad-chamber grid indexed by column and row; these casts and the pars casts sit
            // outside the try, so a missing entry or a wrong type throws to the caller instead of
            // being caught below.
            var inputData = (C2D2DBoxData)input[0];
            var badData = (C2DBool)output[0];

            // pars is read by position: slot 0 is the spatial fit threshold, slot 1 the threshold
            // handed to the signal-versus-background check, and slot 2 the value passed on as the
            // cross-dye consistency argument; each slot must hold a boxed double for the unboxing
            // cast to succeed.
            double spatialCurveFittingErrorThreshold = (double)pars[0];
            double intensityMinimumThreshold = (double)pars[1];
            double gapThreshold = (double)pars[2];

            // Start and end are equal, so every check below looks at the last shoot only; with
            // m_iNumShoots of 40, for example, only cycle 39 is tested.
            int nTestCycleStart = m_iNumShoots - 1;
            int nTestCycleEnd = m_iNumShoots - 1;


            try
            {
                // Only rows ybegin to yend - 1 are reset, so flags in other blocks survive while
                // the checks start from an all-good block.
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    for (int j = ybegin; j < yend; j++)
                    {
                        badData.m_data[i, j] = false;
                    }
                }

                // Location checks run before intensity checks, and the intensity surface fit skips
                // chambers already flagged by the location checks.
                ValidateChamberLocations(nTestCycleStart,
                                          nTestCycleEnd,
                                          ybegin,
                                          yend,
                                          nNumYWellsPerBlock,
                                          spatialCurveFittingErrorThreshold,
                                          gapThreshold,
                                          inputData,
                                          badData);

                ValidateChamberIntensities(nTestCycleStart,
                                            nTestCycleEnd,
                                            ybegin,
                                            yend,
                                            intensityMinimumThreshold,
                                            inputData,
                                            badData);
            }
            catch
            {

                // Any exception from the checks, such as a failed matrix inversion, lands here and
                // clears the block's flags again, so a failed block reports no bad chambers;
                // bwellfound values cleared before the exception, and flags set in rows outside
                // the block by the whole-chip surface step, are left as they are.
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    for (int j = ybegin; j < yend; j++)
                    {
                        badData.m_data[i, j] = false;
                    }
                }
            }
            // eSUCCESS is returned on every path, including after an exception, so the caller sees
            // a failed block only as an all-clear block.
            return eAnalysisERROR.eSUCCESS;
        }

        /// <summary>
        /// Validates chamber locations.
        /// </summary>
        /// <param name="nTestCycleStart"></param>
        /// <param name="nTestCycleEnd"></param>
        /// <param name="ybegin"></param>
        /// <param name="yend"></param>
        /// <param name="nNumYWellsPerBlock"></param>
        /// <param name="spatialCurveFittingErrorThreshold"></param>
        /// <param name="consistencyDyesThreshold"></param>
        /// <param name="rippingResults"></param>
        /// <param name="badChambers"></param>
        private void ValidateChamberLocations(int nTestCycleStart,
                                               int nTestCycleEnd,
                                               int ybegin,
                                               int yend,
                                               int nNumYWellsPerBlock,
                                               double spatialCurveFittingErrorThreshold,
                                               double consistencyDyesThreshold,
                                               C2D2DBoxData rippingResults,
                                               C2DBool badChambers)
        {
            // Lattice fits treat every column index 0..m_iNumXWells-1 and every block row as a
            // point on a regular grid and run only when the layout is not a sparse matrix; the
            // cross-dye check runs whenever IsEP1System is false, so both, one or neither may run.
            if (!m_chipRun.chipDefinition.CamberInformation.IsSparseMatrix())
            {

                this.ValidateROXChamberLocationsAgainstLatticePattern(
                                                                       nTestCycleStart,
                                                                       nTestCycleEnd,
                                                                       ybegin,
                                                                       yend,
                                                                       nNumYWellsPerBlock,
                                                                       spatialCurveFittingErrorThreshold,
                                                                       rippingResults,
                                                                       badChambers);
            }

            // The cross-dye check runs after the lattice fits but does not consult their flags;
            // its transform fit takes every chamber of the block.
            if (!IsEP1System())
            {
                this.ValidateChamberLocaitionsConsistencyAcrossDyes(nTestCycleStart,
                                                                     nTestCycleEnd,
                                                                     ybegin,
                                                                     yend,
                                                                     consistencyDyesThreshold,
                                                                     rippingResults,
                                                                     badChambers);
            }
        }

        /// <summary>
        /// Validates the ROX chamber locations against a lattice pattern.
        /// </summary>
        /// <param name="nTestCycleStart"></param>
        /// <param name="nTestCycleEnd"></param>
        /// <param name="ybegin"></param>
        /// <param name="yend"></param>
        /// <param name="nNumYWellsPerBlock"></param>
        /// <param name="spatialCurveFittingErrorThreshold"></param>
        /// <param name="rippingResults"></param>
        /// <param name="badChambers"></param>
        private void ValidateROXChamberLocationsAgainstLatticePattern(
            int nTestCycleStart,
            int nTestCycleEnd,
            int ybegin,
            int yend,
            int nNumYWellsPerBlock,
            double spatialCurveFittingErrorThreshold,
            C2D2DBoxData rippingResults,
            C2DBool badChambers)
        {
            // Quadratic row and column fits run before the straight-line profile fits, so the
            // profile means are built only from chambers that survived the quadratic fits.
            this.FittingRowsAndColumnsToSecondOrderCurves(
                nTestCycleStart,
                                             nTestCycleEnd,
                                             ybegin,
                                             yend,
                spatialCurveFittingErrorThreshold,
                                             rippingResults,
                                             badChambers);

            this.FittingProjectedProfilesToLines(
                nTestCycleStart,
                                                  nTestCycleEnd,
                                                  ybegin,
                                                  yend,
                                                  nNumYWellsPerBlock,
                spatialCurveFittingErrorThreshold,
                                                  rippingResults,
                                                  badChambers);
        }

        /// <summary>
        /// Fitting rows of chamber locations to second order curves
        /// </summary>
        /// <param name="nTestCycleStart"></param>
        /// <param name="nTestCycleEnd"></param>
        /// <param name="ybegin"></param>
        /// <param name="yend"></param>
        /// <param name="spatialCurveFittingErrorThreshold"></param>
        /// <param name="rippingResults"></param>
        /// <param name="badChambers"></param>
        private void FittingRowsAndColumnsToSecondOrderCurves(
            int nTestCycleStart,
                                          int nTestCycleEnd,
                                          int ybegin,
                                          int yend,
            double spatialCurveFittingErrorThreshold,
                                          C2D2DBoxData rippingResults,
                                          C2DBool badChambers)
        {
            // Rows are fitted first using every chamber; the column pass then fits only the
            // chambers the row pass left unflagged.
            this.FittingChamberLocationsPerRowToSecondOrderCurve(
                nTestCycleStart,
                                                  nTestCycleEnd,
                                                  ybegin,
                                                  yend,
                spatialCurveFittingErrorThreshold,
                                                  rippingResults,
                                                  badChambers);

            this.FittingChamberLocationsPerColumnToSecondOrderCurve(
                nTestCycleStart,
                                                     nTestCycleEnd,
                                                     ybegin,
                                                     yend,
                spatialCurveFittingErrorThreshold,
                                                     rippingResults,
                                                     badChambers);
        }

        /// <summary>
        /// Fitting chamber rows to second order curves
        /// </summary>
        /// <param name="nTestCycleStart"></param>
        /// <param name="nTestCycleEnd"></param>
        /// <param name="ybegin"></param>
        /// <param name="yend"></param>
        /// <param name="spatialCurveFittingErrorThreshold"></param>
        /// <param name="rippingResults"></param>
        /// <param name="badChambers"></param>
        private void FittingChamberLocationsPerRowToSecondOrderCurve(
            int nTestCycleStart,
                                                      int nTestCycleEnd,
                                                      int ybegin,
                                                      int yend,
            double spatialCurveFittingErrorThreshold,
                                                      C2D2DBoxData rippingResults,
                                                      C2DBool badChambers)
        {
            // Design matrix for a quadratic in the column index, with row i equal to [1, i, i*i].
            // It depends only on the column count, so its inverse is computed once for all rows
            // and cycles. For a tall matrix, DotNetMatrix Inverse solves by QR and gives the
            // least-squares pseudo-inverse, so at least three columns are needed for the three
            // coefficients.
            GeneralMatrix MatrixA = new GeneralMatrix(m_iNumXWells, 3);
            for (int i = 0; i < m_iNumXWells; i++)
            {
                MatrixA.Array[i][0] = 1;
                MatrixA.Array[i][1] = i;
                MatrixA.Array[i][2] = i * i;
            }
            GeneralMatrix MatrixA_inv = MatrixA.Inverse();

            // Each block row is fitted on its own from the reference dye (dye index 0) positions
            // of every chamber in the row, whether or not an earlier step flagged it.
            for (int j = ybegin; j < yend; j++)
            {
                // Two right-hand columns, x and y, share one design, so a single multiplication
                // fits both coordinates as quadratics in the column index.
                GeneralMatrix MatrixY = new GeneralMatrix(m_iNumXWells, 2);
                for (int n = nTestCycleStart; n <= nTestCycleEnd; n++)
                {
                    for (int i = 0; i < m_iNumXWells; i++)
                    {
                        double x = rippingResults.m_data[n, 0].m_data[i, j].wellx;
                        double y = rippingResults.m_data[n, 0].m_data[i, j].welly;
                        MatrixY.Array[i][0] = x;
                        MatrixY.Array[i][1] = y;
                    }
                    // A fresh flag array is made per row and cycle, and SecondOrderCurveFitting
                    // writes every slot, so no stale value carries over.
                    bool[] pointDoesNotFit = new bool[this.m_iNumXWells];
                    SecondOrderCurveFitting(MatrixA, MatrixY, MatrixA_inv, spatialCurveFittingErrorThreshold, ref pointDoesNotFit);
                    // A chamber that misses its row curve is marked in both outputs: bwellfound is
                    // cleared in the reference dye's results and the shared grid flag is set.
                    for (int i = 0; i < m_iNumXWells; i++)
                        if (pointDoesNotFit[i])
                        {
                            rippingResults.m_data[n, 0].m_data[i, j].bwellfound = false;
                            badChambers.m_data[i, j] = true;
                        }
                }
            }
        }

        /// <summary>
        /// Fitting chamber columns to second order curves
        /// </summary>
        /// <param name="nTestCycleStart"></param>
        /// <param name="nTestCycleEnd"></param>
        /// <param name="ybegin"></param>
        /// <param name="yend"></param>
        /// <param name="spatialCurveFittingErrorThreshold"></param>
        /// <param name="rippingResults"></param>
        /// <param name="badChambers"></param>
        private void FittingChamberLocationsPerColumnToSecondOrderCurve(
            int nTestCycleStart,
                                                         int nTestCycleEnd,
                                                         int ybegin,
                                                         int yend,
            double spatialCurveFittingErrorThreshold,
                                                         C2D2DBoxData rippingResults,
                                                         C2DBool badChambers)
        {
            // Unlike the row pass, each column fit uses only chambers not yet flagged, so the
            // design matrix differs per column and is built and inverted inside the loop.
            for (int n = nTestCycleStart; n <= nTestCycleEnd; n++)
            {
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    int nGoodNum = 0;
                    for (int j = ybegin; j < yend; j++)
                    {
                        if (!(badChambers.m_data[i, j]))
                        {
                            nGoodNum++;
                        }
                    }

                    // Three coefficients need at least three points, so a column with fewer good
                    // chambers in the block is left unchecked rather than fitted.
                    if (nGoodNum >= 3)
                    {
                        GeneralMatrix MatrixA_y = new GeneralMatrix(nGoodNum, 3);
                        int index = 0;
                        for (int j = ybegin; j < yend; j++)
                        {
                            if (!(badChambers.m_data[i, j]))
                            {
                                // The abscissa is the row offset within the block, so skipped rows
                                // leave gaps: with ybegin 10, yend 16 and row 12 flagged, the five
                                // points use x = 0, 1, 3, 4, 5.
                                double x = j - ybegin;
                                MatrixA_y.Array[index][0] = 1;
                                MatrixA_y.Array[index][1] = x;
                                MatrixA_y.Array[index][2] = Math.Pow(x, 2);
                                index++;
                            }
                        }
                        GeneralMatrix Matrix_y_inv = MatrixA_y.Inverse();

                        // All three passes over j use the same order and the same flag test, so a
                        // given index in the design, the data and pointDoesNotFit always refers to
                        // the same chamber.
                        GeneralMatrix MatrixY = new GeneralMatrix(nGoodNum, 2);
                        index = 0;
                        for (int j = ybegin; j < yend; j++)
                        {
                            if (!(badChambers.m_data[i, j]))
                            {
                                double x = rippingResults.m_data[n, 0].m_data[i, j].wellx;
                                double y = rippingResults.m_data[n, 0].m_data[i, j].welly;
                                MatrixY.Array[index][0] = x;
                                MatrixY.Array[index][1] = y;
                                index++;
                            }
                        }

                        bool[] pointDoesNotFit = new bool[nGoodNum];
                        SecondOrderCurveFitting(MatrixA_y, MatrixY, Matrix_y_inv, spatialCurveFittingErrorThreshold, ref pointDoesNotFit);
                        index = 0;
                        // Setting the flag for row j here does not shift that mapping, because the
                        // test for row j runs before its own flag changes and no other row's flag
                        // is touched.
                        for (int j = ybegin; j < yend; j++)
                        {
                            if (!(badChambers.m_data[i, j]))
                            {
                                if (pointDoesNotFit[index])
                                {
                                    rippingResults.m_data[n, 0].m_data[i, j].bwellfound = false;
                                    badChambers.m_data[i, j] = true;
                                }
                                index++;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Second order curve fitting
        /// </summary>
        /// <param name="A"></param>
        /// <param name="b"></param>
        /// <param name="A_inv"></param>
        /// <param name="threshold"></param>
        /// <param name="pointDoesNotFit"></param>
        /// <returns></returns>
        eAnalysisERROR SecondOrderCurveFitting(GeneralMatrix A, GeneralMatrix b, GeneralMatrix A_inv, double threshold, ref bool[] pointDoesNotFit)
        {
            // X holds two columns of three coefficients, one for x and one for y, and Ax holds the
            // fitted positions; pointDoesNotFit.Length sets how many rows are checked, so it must
            // equal the row count of A and b.
            GeneralMatrix X = A_inv * b;
            GeneralMatrix Ax = A * X;
            int nSize = pointDoesNotFit.Length;
            for (int i = 0; i < nSize; i++)
            {
                // A point fails when its larger axis residual exceeds the threshold: observed
                // (105.0, 40.2) against fitted (103.5, 40.0) gives residuals 1.5 and 0.2, so z is
                // 1.5, and the point fails for a threshold of 1.0 but passes for 2.0.
                double x = Math.Abs(b.Array[i][0] - Ax.Array[i][0]);
                double y = Math.Abs(b.Array[i][1] - Ax.Array[i][1]);
                double z = Math.Max(x, y);
                pointDoesNotFit[i] = z > threshold;
            }

            // eSUCCESS comes back in every case; the outcome travels only through pointDoesNotFit.
            return eAnalysisERROR.eSUCCESS;
        }

        /// <summary>
        /// Fits row mean y positions against row index, and column mean x positions against column
        /// index, to straight lines, then flags whole rows or columns that stray; the vertical pass
        /// runs first, so the horizontal means skip rows it flagged.
        /// </summary>
        private void FittingProjectedProfilesToLines(
            int nTestCycleStart,
                                                      int nTestCycleEnd,
                                                      int ybegin,
                                                      int yend,
                                                      int nNumYWellsPerBlock,
            double spatialCurveFittingErrorThreshold,
                                                      C2D2DBoxData rippingResults,
                                                      C2DBool badChambers)
        {
            this.FittingProjectedVerticalProfileToLine(nTestCycleStart,
                                                        nTestCycleEnd,
                                                        ybegin,
                                                        yend,
                                                        nNumYWellsPerBlock,
                                                        spatialCurveFittingErrorThreshold,
                                                        rippingResults,
                                                        badChambers);

            this.FittingProjectedHorizontalProfileToLine(nTestCycleStart,
                                                          nTestCycleEnd,
                                                          ybegin,
                                                          yend,
                                                          spatialCurveFittingErrorThreshold,
                                                          rippingResults,
                                                          badChambers);
        }


        private void FittingProjectedVerticalProfileToLine(
            int nTestCycleStart,
                                                            int nTestCycleEnd,
                                                            int ybegin,
                                                            int yend,
                                                            int nNumYWellsPerBlock,
            double spatialCurveFittingErrorThreshold,
                                                            C2D2DBoxData rippingResults,
                                                            C2DBool badChambers)
        {
            // For each cycle, MeanY and InvWt hold one slot per block row, indexed by j - ybegin,
            // so the block must not span more rows than nNumYWellsPerBlock.
            for (int n = nTestCycleStart; n <= nTestCycleEnd; n++)
            {
                double[] MeanY = new double[nNumYWellsPerBlock];
                double[] InvWt = new double[nNumYWellsPerBlock];

                for (int j = ybegin; j < yend; j++)
                {
                    // Mean and population standard deviation of y over the row's unflagged
                    // chambers come from running sums, with sd = sqrt(E[y^2] - mean^2); y values
                    // 100, 102 and 104 give mean 102 and sd sqrt(10406.67 - 10404), about 1.63.
                    int m_goodWells = 0;
                    double chamberAvg = 0, chamberSqrAvg = 0, wellY;
                    for (int i = 0; i < m_iNumXWells; i++)
                    {
                        if (!(badChambers.m_data[i, j]))
                        {
                            wellY = rippingResults.m_data[n, 0].m_data[i, j].welly;
                            chamberAvg += wellY;
                            chamberSqrAvg += Math.Pow(wellY, 2);
                            m_goodWells++;
                        }
                    }
                    if (m_goodWells > 0)
                    {
                        MeanY[j - ybegin] = chamberAvg / m_goodWells;
                        InvWt[j - ybegin] = Math.Sqrt(chamberSqrAvg / m_goodWells - Math.Pow(MeanY[j - ybegin], 2));
                    }
                    else
                    {
                        // A value of -1 in both arrays marks a row with no unflagged chambers;
                        // WeightedLinearFitting leaves such rows out of the fit and reports them
                        // as failed.
                        MeanY[j - ybegin] = -1;
                        InvWt[j - ybegin] = -1;
                    }
                }

                bool[] bResults = new bool[nNumYWellsPerBlock];

                // The standard deviation serves as an inverse weight, so rows whose chambers
                // spread less in y pull the line harder.
                WeightedLinearFitting(MeanY, InvWt, spatialCurveFittingErrorThreshold, ref bResults, nNumYWellsPerBlock);

                // A failing row is rejected whole: every chamber in it loses bwellfound and is
                // flagged, including chambers that fit their own quadratic.
                for (int j = ybegin; j < yend; j++)
                {
                    if (bResults[j - ybegin])
                    {
                        for (int i = 0; i < m_iNumXWells; i++)
                        {
                            rippingResults.m_data[n, 0].m_data[i, j].bwellfound = false;
                            badChambers.m_data[i, j] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the vertical profile check along the other axis: for each column, the mean x
        /// over unflagged chambers in the block rows is fitted against column index, and a failing
        /// column is flagged across all block rows.
        /// </summary>
        private void FittingProjectedHorizontalProfileToLine(
            int nTestCycleStart,
                                                              int nTestCycleEnd,
                                                              int ybegin,
                                                              int yend,
            double spatialCurveFittingErrorThreshold,
                                                              C2D2DBoxData rippingResults,
                                                              C2DBool badChambers)
        {
            for (int n = nTestCycleStart; n <= nTestCycleEnd; n++)
            {
                double[] MeanX = new double[m_iNumXWells];
                double[] InvWt = new double[m_iNumXWells];
                // MeanX and InvWt use one slot per column, sized m_iNumXWells, with -1 in both for
                // a column that has no unflagged chamber in the block.
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    int m_goodWells = 0;
                    double chamberAvg = 0, chamberSqrAvg = 0, wellX;
                    for (int j = ybegin; j < yend; j++)
                    {
                        if (!(badChambers.m_data[i, j]))
                        {
                            wellX = rippingResults.m_data[n, 0].m_data[i, j].wellx;
                            chamberAvg += wellX;
                            chamberSqrAvg += Math.Pow(wellX, 2);
                            m_goodWells++;
                        }
                    }
                    if (m_goodWells > 0)
                    {
                        MeanX[i] = chamberAvg / m_goodWells;
                        InvWt[i] = Math.Sqrt(chamberSqrAvg / m_goodWells - Math.Pow(MeanX[i], 2));
                    }
                    else
                    {
                        MeanX[i] = -1;
                        InvWt[i] = -1;
                    }
                }

                bool[] bResults = new bool[this.m_iNumXWells];

                WeightedLinearFitting(MeanX, InvWt, spatialCurveFittingErrorThreshold, ref bResults, this.m_iNumXWells);

                // A failing column is flagged in every block row, and bwellfound is cleared only
                // in the reference dye's results.
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    if (bResults[i])
                    {
                        for (int j = ybegin; j < yend; j++)
                        {
                            rippingResults.m_data[n, 0].m_data[i, j].bwellfound = false;
                            badChambers.m_data[i, j] = true;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Weighted least-squares line X[i] ≈ a + b*i over entries whose invWt is not the -1
        /// sentinel. Each row of the system is scaled by wt = 1/invWt, or by 10 when invWt is 0,
        /// which means all chambers sat at the same position. At least two usable entries are
        /// needed to solve for the two coefficients.
        /// </summary>
        eAnalysisERROR WeightedLinearFitting(double[] X, double[] invWt, double threshold, ref bool[] results, int nSize)
        {
            // Good entries are counted over invWt.Length but filled over nSize; both callers pass
            // arrays of length nSize, which keeps the matrix rows and the index in step.
            int nGoodWells = 0;
            for (int i = 0; i < invWt.Length; i++)
                if (invWt[i] != -1)
                    nGoodWells++;

            GeneralMatrix A = new GeneralMatrix(nGoodWells, 2);
            GeneralMatrix y = new GeneralMatrix(nGoodWells, 1);

            int index = 0;
            for (int i = 0; i < nSize; i++)
            {
                if (invWt[i] != -1)
                {
                    double wt = 10;
                    if (invWt[i] != 0)
                        wt = 1.0 / invWt[i];
                    A.Array[index][0] = wt * 1;
                    A.Array[index][1] = wt * (i);
                    y.Array[index][0] = wt * X[i];
                    index++;
                }
            }

            // Inverting the tall weighted matrix gives the least-squares coefficients in X1, and
            // Xy holds the weighted fitted values.
            GeneralMatrix X1 = A.Inverse() * y;
            GeneralMatrix Xy = A * X1;

            index = 0;
            for (int i = 0; i < nSize; i++)
            {
                if (invWt[i] != -1)
                {
                    // Dividing the weighted residual by wt returns it to position units, so
                    // weights shape the line but not the pass limit; for example, invWt 0.5 gives
                    // wt 2, and X of 50.0 against a fitted 49.0 gives a weighted residual of 2.0,
                    // which becomes 1.0 and fails only for a threshold below 1.0.
                    double Residue = Math.Abs(y.Array[index][0] - Xy.Array[index][0]);
                    double wt = 10;
                    if (invWt[i] != 0)
                        wt = 1.0 / invWt[i];
                    Residue /= wt;
                    results[i] = (Residue > threshold);
                    index++;
                }
                else
                {
                    // Sentinel entries always report failure, so the caller rejects that row or
                    // column.
                    results[i] = true;
                }
            }


            return eAnalysisERROR.eSUCCESS;
        }

        /// <summary>
        /// Validates chamber locaitions consistency across the dyes.
        /// </summary>
        /// <param name="nTestCycleStart"></param>
        /// <param name="nTestCycleEnd"></param>
        /// <param name="ybegin"></param>
        /// <param name="yend"></param>
        /// <param name="consistencyDyesThreshold"></param>
        /// <param name="rippingResults"></param>
        /// <param name="badChambers"></param>
        private void ValidateChamberLocaitionsConsistencyAcrossDyes(int nTestCycleStart,
                                                                     int nTestCycleEnd,
                                                                     int ybegin,
                                                                     int yend,
                                                                     double consistencyDyesThreshold,
                                                                     C2D2DBoxData rippingResults,
                                                                     C2DBool badChambers)
        {
            // The cohort is every chamber in the block rows, flagged or not, so averages and
            // moments include chambers that earlier checks rejected. The allowed deviation is a
            // third of the chamber width and height: a chamber 30 wide and 24 high allows 10 along
            // x and 8 along y.
            double nCohortSize = (yend - ybegin) * m_iNumXWells;
            double width = 0;
            double height = 0;
            this.GetChamberSize(ref width, ref height);
            double tempX = (double)width / 3;
            double tempY = (double)height / 3;

            // astrayedChambers is a member field reallocated for the whole chip on every call, so
            // its entries start false each time this runs.
            this.astrayedChambers = new bool[this.m_iNumXWells, this.m_iNumYWells];

            for (int n = nTestCycleStart; n <= nTestCycleEnd; n++)
            {
                // Dye 0 is the reference, and each other dye is compared with it separately, cycle
                // by cycle.
                for (int i = 1; i < m_iNumColors; i++)
                {
                    double sumreferenceX = 0, sumreferenceY = 0, sumcurrentX = 0, sumcurrentY = 0;

                    for (int j = ybegin; j < yend; j++)
                    {
                        for (int k = 0; k < m_iNumXWells; k++)
                        {
                            double wellX = rippingResults.m_data[n, 0].m_data[k, j].wellx;
                            double wellY = rippingResults.m_data[n, 0].m_data[k, j].welly;
                            sumreferenceX += wellX;
                            sumreferenceY += wellY;
                            double wellXi = rippingResults.m_data[n, i].m_data[k, j].wellx;
                            double wellYi = rippingResults.m_data[n, i].m_data[k, j].welly;
                            sumcurrentX += wellXi;
                            sumcurrentY += wellYi;
                        }
                    }

                    double avgreferenceX = sumreferenceX / nCohortSize;
                    double avgreferenceY = sumreferenceY / nCohortSize;

                    double avgcurrentX = sumcurrentX / nCohortSize;
                    double avgcurrentY = sumcurrentY / nCohortSize;

                    // Centered second moments of the reference positions (x, y), plus cross
                    // moments between reference and current dye (tx, ty), feed a least-squares fit
                    // of current ≈ M·(reference − reference mean) + current mean, where M is the
                    // cross-moment matrix times the inverse of the reference covariance.
                    double mxxd2 = 0;
                    double mxyd2 = 0;
                    double myyd2 = 0;
                    double mxtxd2 = 0;
                    double mxtyd2 = 0;
                    double mytxd2 = 0;
                    double mytyd2 = 0;
                    double mtxtxd2 = 0;
                    double mtxtyd2 = 0;
                    double mtytyd2 = 0;
                    for (int j = ybegin; j < yend; j++)
                    {
                        for (int k = 0; k < m_iNumXWells; k++)
                        {
                            // reference
                            double x_d0 = rippingResults.m_data[n, 0].m_data[k, j].wellx;
                            double y_d0 = rippingResults.m_data[n, 0].m_data[k, j].welly;

                            double wellXd0R = x_d0 - avgreferenceX;
                            double wellYd0R = y_d0 - avgreferenceY;

                            mxxd2 += wellXd0R * wellXd0R;
                            mxyd2 += wellXd0R * wellYd0R;
                            myyd2 += wellYd0R * wellYd0R;

                            // current dye
                            double xi_d0 = rippingResults.m_data[n, i].m_data[k, j].wellx;
                            double yi_d0 = rippingResults.m_data[n, i].m_data[k, j].welly;

                            double wellXd0C = xi_d0 - avgcurrentX;
                            double wellYd0C = yi_d0 - avgcurrentY;

                            mtxtxd2 += wellXd0C * wellXd0C;
                            mtxtyd2 += wellXd0C * wellYd0C;
                            mtytyd2 += wellYd0C * wellYd0C;

                            // reference and current dye
                            mxtxd2 += wellXd0R * wellXd0C;
                            mxtyd2 += wellXd0R * wellYd0C;

                            mytxd2 += wellYd0R * wellXd0C;
                            mytyd2 += wellYd0R * wellYd0C;
                        }
                    }

                    double cxxd2 = mxxd2 / nCohortSize;
                    double cxyd2 = mxyd2 / nCohortSize;
                    double cyyd2 = myyd2 / nCohortSize;
                    double cxtxd2 = mxtxd2 / nCohortSize;
                    double cxtyd2 = mxtyd2 / nCohortSize;
                    double cytxd2 = mytxd2 / nCohortSize;
                    double cytyd2 = mytyd2 / nCohortSize;

                    // Determinant of the 2x2 reference covariance; a value near zero means the
                    // reference positions lie along a line, and the covariance cannot be inverted.
                    double determinant = cxxd2 * cyyd2 - cxyd2 * cxyd2;

                    // too small determinat ( along a line)
                    double zeroTolerance = 0.0000000000001;
                    // A degenerate determinant ends the whole method, so any remaining dyes and
                    // cycles go unchecked for this block.
                    if (determinant < zeroTolerance)
                        return;

                    // Entries are the closed-form product of the cross moments with the inverse
                    // covariance [[cyy, −cxy], [−cxy, cxx]] / determinant; row 0 predicts current
                    // x and row 1 predicts current y.
                    double[,] matrixdd2 = new double[2, 2];
                    matrixdd2[0, 0] = (cxtxd2 * cyyd2 - cytxd2 * cxyd2) / determinant;
                    matrixdd2[0, 1] = (cxxd2 * cytxd2 - cxyd2 * cxtxd2) / determinant;
                    matrixdd2[1, 0] = (cxtyd2 * cyyd2 - cytyd2 * cxyd2) / determinant;
                    matrixdd2[1, 1] = (cxxd2 * cytyd2 - cxyd2 * cxtyd2) / determinant;

                    //Verify
                    for (int j = ybegin; j < yend; j++)
                    {
                        for (int k = 0; k < m_iNumXWells; k++)
                        {
                            double d0x = rippingResults.m_data[n, 0].m_data[k, j].wellx;
                            double d0y = rippingResults.m_data[n, 0].m_data[k, j].welly;

                            float dibi_d0x = rippingResults.m_data[n, i].m_data[k, j].wellx;
                            float dibi_d0y = rippingResults.m_data[n, i].m_data[k, j].welly;

                            d0x = d0x - avgreferenceX;
                            d0y = d0y - avgreferenceY;

                            // Each chamber's reference position is mapped through the fitted
                            // transform and compared with where the current dye actually found
                            // that chamber.
                            double dibi_d0x_predicted = matrixdd2[0, 0] * d0x + matrixdd2[0, 1] * d0y + avgcurrentX;
                            double dibi_d0y_predicted = matrixdd2[1, 0] * d0x + matrixdd2[1, 1] * d0y + avgcurrentY;

                            double dx0 = Math.Abs(dibi_d0x_predicted - dibi_d0x);
                            double dy0 = Math.Abs(dibi_d0y_predicted - dibi_d0y);

                            // A mismatch flags the chamber in the shared grid and clears
                            // bwellfound only in the current dye's results, leaving the reference
                            // dye's entry as it is.
                            if (dx0 > tempX || dy0 > tempY)
                            {
                                rippingResults.m_data[n, i].m_data[k, j].bwellfound = false;
                                badChambers.m_data[k, j] = true;
                            }
                            if (dx0 > 2 || dy0 > 2)
                                this.astrayedChambers[k, j] = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Validates chamber intensities.
        /// </summary>
        /// <param name="nTestCycleStart"></param>
        /// <param name="nTestCycleEnd"></param>
        /// <param name="ybegin"></param>
        /// <param name="yend"></param>
        /// <param name="roxLowGapThreshold"></param>
        /// <param name="rippingResults"></param>
        /// <param name="badChambers"></param>
        private void ValidateChamberIntensities(int nTestCycleStart,
                                                 int nTestCycleEnd,
                                                 int ybegin,
                                                 int yend,
                                                 double roxLowGapThreshold,
                                                 C2D2DBoxData rippingResults,
                                                 C2DBool badChambers)
        {
            // The signal-versus-background check covers the block rows first; the surface-model
            // step then covers the whole chip and skips anything flagged so far.
            this.ValidateRoxChambersIntensities(nTestCycleStart,
                                                 nTestCycleEnd,
                                                 ybegin,
                                                 yend,
                                                 roxLowGapThreshold,
                                                 rippingResults,
                                                 badChambers);

            this.ValidateChambersByIntensityVariationFromSurfaceModel(nTestCycleStart,
                                                                       nTestCycleEnd,
                                                                       rippingResults,
                                                                       badChambers);
        }

        /// <summary>
        /// Indicates whether or not passive reference uniformity should be checked
        /// </summary>
        /// <returns></returns>
        private bool IsCheckPassiveReferenceUniformity()
        {
            // Defaults to true when the registry value is absent; when it is present, only the
            // exact string "True" enables the check, so "true" or "1" turn it off.
            bool isCheckPassiveReferenceUniformity = true;
            string value = string.Empty;

            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.CheckPassiveReferenceUniformity.ToString(), out value))
            {
                isCheckPassiveReferenceUniformity = value == "True";
            }

            return isCheckPassiveReferenceUniformity;
        }

        /// <summary>
        /// Rejects reference-dye chambers whose background-subtracted signal is small next to the
        /// averaged standard errors, testing difference / (mean std err × roxLowGapThreshold) &lt;
        /// 1, so a negative difference always fails. Example: ave 500, aveBg 300, std errs 40 and
        /// 60 and threshold 3 give range 150 and ratio 1.33, which passes; with threshold 5 the
        /// range is 250, the ratio 0.8, and the chamber is flagged.
        /// </summary>
        private void ValidateRoxChambersIntensities(int nTestCycleStart,
                                                     int nTestCycleEnd,
                                                     int ybegin,
                                                     int yend,
                                                     double roxLowGapThreshold,
                                                     C2D2DBoxData rippingResults,
                                                     C2DBool badChambers)
        {
            for (int n = nTestCycleStart; n <= nTestCycleEnd; n++)
            {
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    for (int j = ybegin; j < yend; j++)
                    {
                        double wellSignal = rippingResults.m_data[n, 0].m_data[i, j].ave;
                        double wellStdErr = (double)rippingResults.m_data[n, 0].m_data[i, j].stderrWell;
                        double bgAvg = rippingResults.m_data[n, 0].m_data[i, j].aveBg;
                        double bgStdErr = (double)rippingResults.m_data[n, 0].m_data[i, j].stderrBg;
                        double difference = wellSignal - bgAvg;
                        double averageStdErrRange = (wellStdErr + bgStdErr) / 2.0f * roxLowGapThreshold;
                        // When both standard errors are 0 the range is 0: a positive difference
                        // gives +Infinity and passes, a negative one gives −Infinity and fails,
                        // and a zero difference gives NaN, which compares false and passes.
                        if (difference / averageStdErrRange < 1)
                        {
                            rippingResults.m_data[n, 0].m_data[i, j].bwellfound = false;
                            badChambers.m_data[i, j] = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The method catches chambers whose intensities are more or less than surface intensities.
        /// </summary>
        /// <param name="nTestCycleStart"></param>
        /// <param name="nTestCycleEnd"></param>
        /// <param name="rippingResults"></param>
        /// <param name="badChambers"></param>
        private void ValidateChambersByIntensityVariationFromSurfaceModel(int nTestCycleStart,
                                                                           int nTestCycleEnd,
                                                                          C2D2DBoxData rippingResults,
                                                                           C2DBool badChambers)
        {
            // Runs over every row and column of the chip, not just one block, on the reference
            // dye's boxes for each tested cycle; intensities here are background subtracted
            // throughout.
            bool backgroundSubtracted = true;

            for (int n = nTestCycleStart; n <= nTestCycleEnd; n++)
            {
                CBoxData[,] boxDataArray = rippingResults.m_data[n, 0].m_data;

                double[,] wellIntensities = this.GetChamberIntensities(boxDataArray, backgroundSubtracted);

                int[,,] chamberCoordinates = this.GetChamberCoordinates(boxDataArray);

                // The score grid copies each box's min field and is used only for the fixed cutoff
                // of 350 below.
                ushort[,] sobelScoreArray = this.GetSobelScore(boxDataArray);
                // Intensity test to trim chambers first using 2.33*stdev
                this.TrimOutliers(badChambers, boxDataArray, n, ref wellIntensities, ref chamberCoordinates);

                // Together these values put each cutoff 5 × 5%, or 25% of the mean interpolated
                // intensity, below its reference value, both for the local surface value and for
                // the mean itself.
                double deviationMultiplier = 5;
                double intensityTolerance = 0.05;
                double absoluteIntensityTolerance = 0;

                double[,] interpolatedIntensities = null;
                // Only VelnoriaX without busline removal uses the tiled 2D surface; other systems
                // use one surface for the whole chip.
                if (!this.IsVelnoriaXSystem())
                {
                    // Both surface calls receive wellIntensities after TrimOutliers, so the NaN
                    // entries it set reach the SurfaceModel.
                    interpolatedIntensities = this.InterpolateIntensitiesFromBiquadraticSurface(badChambers,
                                                                                                 n,
                                                                                                 ref wellIntensities,
                                                                                                 ref chamberCoordinates);
                }
                else
                {
                    // VelnoriaX needs to reject half of the chambers per block on the left jumping or walking
                    // side of the chip. However the bias in intensties was quite different when walking along the
                    // X-axis versus the Y-axis because of the noise due to background BUSLINE structures. Thus, better
                    // results are obtained for VelnoriaX image analysis when walking pass a 2D chip replica interval,
                    // such as one of every 5 chambers by one of every 5 chambers, rather than picking a chamber across the
                    //whole chip in a 1-dimensional swath.
                    if (!IsBuslineRemovalRequired())
                    {
                        int intervalWidth = 5; // 1 of every 5 chamber columns
                        int intervalLength = 5; // 1 of every 5 chamber rows
                        interpolatedIntensities = this.InterpolateIntensitiesFrom2DArrayOfBiquadraticSurface(badChambers,
                                                                                                             n,
                                                                                                             intervalWidth,
                                                                                                             intervalLength,
                                                                                                             ref wellIntensities,
                                                                                                             ref chamberCoordinates);
                    }
                    else
                    {
                        interpolatedIntensities = this.InterpolateIntensitiesFromBiquadraticSurface(badChambers,
                                                                                                     n,
                                                                                                     ref wellIntensities,
                                                                                                     ref chamberCoordinates);
                    }
                }


                // Mean over the non-NaN entries of the interpolated grid; if every entry is NaN
                // the mean is 0/0 = NaN, and all intensity comparisons below then come out false.
                double meanIntensity = this.MeanIntesnity(ref interpolatedIntensities);
                absoluteIntensityTolerance = meanIntensity * intensityTolerance;

                for (int i = 0; i < m_iNumXWells; i++)
                {
                    for (int j = 0; j < m_iNumYWells; j++)
                    {
                        if (!badChambers.m_data[i, j])
                        {
                            // The test reads raw ave minus aveBg from the boxes rather than the
                            // trimmed array, so chambers that TrimOutliers set to NaN are still
                            // tested here.
                            double chamberIntensityU = boxDataArray[i, j].ave;

                            if (backgroundSubtracted)
                            {
                                chamberIntensityU = chamberIntensityU - boxDataArray[i, j].aveBg;
                            }

                            double chamberIntensityMax = interpolatedIntensities[i, j] - deviationMultiplier * absoluteIntensityTolerance;
                            double totalImageIntensityMax = meanIntensity - deviationMultiplier * absoluteIntensityTolerance;


                            // Only dim chambers are caught, and only when they fall below both
                            // cutoffs: mean 1000, interpolated 900 and tolerance 50 give cutoffs
                            // 750 and 650; a chamber at 600 is flagged, while one at 700 is kept
                            // because it sits above the local cutoff.
                            bool recommendAsBadChamber = (chamberIntensityU < totalImageIntensityMax && chamberIntensityU < chamberIntensityMax);

                            // chambers with sobelScore >350 is a bad one with confidence
                            bool recommendAsBadChamberSobelScore = (sobelScoreArray[i, j] > 350);

                            // Either test alone rejects a chamber; flagging one here does not
                            // change the result for other chambers, because the mean and the
                            // interpolated grid are fixed before the loop.
                            if (recommendAsBadChamber || recommendAsBadChamberSobelScore)
                            {
                                badChambers.m_data[i, j] = true;
                                rippingResults.m_data[n, 0].m_data[i, j].bwellfound = false;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds a column-by-row grid of each box's ave, minus aveBg when backgroundSubtracted is
        /// true; the grid covers the whole chip and ignores the bad flags.
        /// </summary>
        private double[,] GetChamberIntensities(CBoxData[,] boxDataArray, bool backgroundSubtracted = false)
        {
            double[,] wellIntensities = new double[this.m_iNumXWells, this.m_iNumYWells];

            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {

                    wellIntensities[i, j] = boxDataArray[i, j].ave;

                    if (backgroundSubtracted)
                    {
                        wellIntensities[i, j] -= boxDataArray[i, j].aveBg;
                    }
                }
            }

            return wellIntensities;
        }

        /// <summary>
        /// Copies each box's wellx and welly into an [x, y, 2] integer array, slot 0 for x and slot
        /// 1 for y, which the surface fit and its evaluation use.
        /// </summary>
        private int[,,] GetChamberCoordinates(CBoxData[,] boxDataArray)

        {
            int coordinateArraySize = 2;

            int[,,] chamberCoordinates = new int[this.m_iNumXWells, this.m_iNumYWells, coordinateArraySize];

            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    chamberCoordinates[i, j, 0] = boxDataArray[i, j].wellx;
                    chamberCoordinates[i, j, 1] = boxDataArray[i, j].welly;
                }
            }

            return chamberCoordinates;
        }

        /// <summary>
        /// Copies each box's min field into a ushort grid of the same shape, read as the Sobel
        /// score.
        /// </summary>
        private ushort[,] GetSobelScore(CBoxData[,] boxDataArray)

        {
            ushort[,] sodelScoreArray = new ushort[this.m_iNumXWells, this.m_iNumYWells];

            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    sodelScoreArray[i, j] = boxDataArray[i, j].min;
                }
            }

            return sodelScoreArray;
        }

        /// <summary>
        /// Fits a surface to the current intensities, measures the RMS residual over unflagged
        /// chambers, and replaces each intensity outside ±2.33 of that spread with NaN in the
        /// caller's grid, leaving the bad-chamber flags unchanged. Example: interpolated 800 and
        /// deviation 40 give a band of 706.8 to 893.2.
        /// </summary>
        private void TrimOutliers(C2DBool badChambers, CBoxData[,] boxDataArray, int cycle, ref double[,] intensities, ref int[,,] chamberCoordinates)
        {
            double[,] interpolatedIntensities = this.InterpolateIntensitiesFromBiquadraticSurface(badChambers,
                                                                                                    cycle,
                                                                                                    ref intensities,
                                                                                                    ref chamberCoordinates);

            // This call resolves to the double[,] overload, which skips NaN entries as well as
            // flagged chambers.
            double standardDeviation = this.GetStandardDeviationFromBiquadraticSurface(badChambers, intensities, ref interpolatedIntensities);

            double deviationMultiplier = 2.33;

            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    if (!badChambers.m_data[i, j])
                    {
                        double interpolatedIntensity = interpolatedIntensities[i, j];
                        double maxIntensity = interpolatedIntensity + deviationMultiplier * standardDeviation;
                        double minIntensity = interpolatedIntensity - deviationMultiplier * standardDeviation;
                        // The test uses the same intensities that the surface was fitted to.
                        double chamberIntensity = intensities[i, j];

                        if (chamberIntensity > maxIntensity || chamberIntensity < minIntensity)
                        {
                            intensities[i, j] = double.NaN;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The reference dye's image for the cycle supplies only width and height; SurfaceModel is
        /// built from the intensity grid and chamber coordinates and is evaluated at each unflagged
        /// chamber's position, while flagged chambers keep 0 in the returned grid.
        /// </summary>
        private double[,] InterpolateIntensitiesFromBiquadraticSurface(C2DBool badChambers,
                                                                        int cycle,
                                                                ref double[,] intensities,
                                                                ref int[,,] chamberCoordinates)
        {
            BMImage image = this.m_chipRun.FindBMImageFromDyeAndIndex(this.m_strDyeNames[0], cycle);
            int imageWidth = image.size.Width;
            int imageHeight = image.size.Height;

            Pelmemex.VelnoRia.DataModel.SurfaceModel surfaceModel = new Pelmemex.VelnoRia.DataModel.SurfaceModel(imageWidth,
                                                                                                                 imageHeight,
                                                                                                                 ref intensities,
                                                                                                                 ref chamberCoordinates);

            double[,] interpolatedIntensities = new double[m_iNumXWells, m_iNumYWells];
            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    if (!badChambers.m_data[i, j])
                    {
                        int chamberX = chamberCoordinates[i, j, 0];
                        int chamberY = chamberCoordinates[i, j, 1];

                        interpolatedIntensities[i, j] = surfaceModel.Calc((double)chamberX, (double)chamberY);
                    }
                }
            }

            return interpolatedIntensities;
        }

        /// <summary>
        /// Root mean square of observed minus interpolated intensity over unflagged chambers with a
        /// non-NaN intensity; with no such chamber it returns 0/0, which is NaN.
        /// </summary>
        private double GetStandardDeviationFromBiquadraticSurface(C2DBool badChambers,
                                                          double[,] trimedIntensities,
                                                          ref double[,] interpolatedIntensities)
        {
            double intensityVarianceSum = 0;
            double chamberCount = 0;

            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    // NaN intensities are skipped too, since the bad chamber check alone does not filter them out
                    double chamberIntensity = trimedIntensities[i, j];
                    if (!badChambers.m_data[i, j] && !double.IsNaN(chamberIntensity))
                    {
                        double interpolatedIntensity = interpolatedIntensities[i, j];

                        double intensityDifference = chamberIntensity - interpolatedIntensity;
                        intensityVarianceSum += intensityDifference * intensityDifference;

                        chamberCount++;
                    }
                }
            }

            return Math.Sqrt(intensityVarianceSum / chamberCount);
        }

        /// <summary>
        /// Computes the same RMS as the other overload, but takes raw ave from the boxes, with no
        /// background subtraction and no NaN skip.
        /// </summary>
        private double GetStandardDeviationFromBiquadraticSurface(C2DBool badChambers,
                                                                  CBoxData[,] boxDataArray,
                                                                  ref double[,] interpolatedIntensities)

        {
            double intensityVarianceSum = 0;
            double chamberCount = 0;

            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    if (!badChambers.m_data[i, j])
                    {
                        double chamberIntensity = boxDataArray[i, j].ave;
                        double interpolatedIntensity = interpolatedIntensities[i, j];

                        double intensityDifference = chamberIntensity - interpolatedIntensity;
                        intensityVarianceSum += intensityDifference * intensityDifference;

                        chamberCount++;
                    }
                }
            }

            return Math.Sqrt(intensityVarianceSum / chamberCount);
        }

        /// <summary>
        /// Averages the whole chip grid, skipping NaN entries and counting every other entry,
        /// including 0.
        /// </summary>
        private double MeanIntesnity(ref double[,] intensities)
        {
            double intensitySum = 0;
            double count = 0;
            for (int i = 0; i < m_iNumXWells; i++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {

                    double intensity = intensities[i, j];
                    if (!double.IsNaN(intensity))
                    {
                        intensitySum += intensity;
                        count++;
                    }
                }
            }

            return intensitySum / count;
        }

        /// <summary>
        /// Matches chambers on one image and returns the box grid through output, plus the chamber
        /// size from the chip configuration; it returns false when MatchChambers fails, and width
        /// and height are filled in either way.
        /// </summary>
        public bool RunWellFindingAlgorithm(BMImage bmImage, out C2DBoxData output,
                                                 ref double chamberWidth, ref double chamberHeight)
        {
            output = null;
            bool result = true;
            // Block-interlaced chips are matched into a grid sized by SetupOutputData and then
            // redistributed into an m_iNumXWells by m_iNumYWells grid laid out as two blocks; if
            // matching fails, output stays null.
            if (m_chipRun.chipDefinition.CamberInformation.IsBlockInterlaced())
            {
                var outputbox = SetupOutputData();
                if (MatchChambers(bmImage, outputbox))
                {
                    ArrayList outdim = new ArrayList();
                    outdim.Add(m_iNumXWells);
                    outdim.Add(m_iNumYWells);
                    output = new C2DBoxData(outdim);
                    output.Init();

                    //translate to 2 blocks
                    this.AssignSingleInterlaceBlock_dBoxDataToTwoBlocks_dBoxData(outputbox, output);

                }
                else
                    result = false;
            }
            else
            {
                // Other chips are matched directly into the configured grid, which is returned
                // through output even when matching fails.
                output = this.SetupOutputData();
                if (!MatchChambers(bmImage, output))
                    result = false;
            }

            this.GetChamberSize(ref chamberWidth, ref chamberHeight);

            return result;
        }

        /// <summary>
        /// Keeps only chamber width and height from the chip configuration call and discards its
        /// other outputs.
        /// </summary>
        private void GetChamberSize(ref double chamberWidth, ref double chamberHeight)
        {
            double chamberOriginX = 0;
            double chamberOriginY = 0;
            double subArraySpacingX = 0;
            double subArraySpacingY = 0;
            double forbiddenRegionWidth = 0;
            double forbiddenRegionHeight = 0;
            int blockConfigX = 0;
            int blockConfigY = 0;

            this.GetChipConfigurationParameters(ref chamberOriginX,
                                                 ref chamberOriginY,
                                                 ref subArraySpacingX,
                                                 ref subArraySpacingY,
                                                 ref chamberWidth,
                                                 ref chamberHeight,
                                                 ref forbiddenRegionWidth,
                                                 ref forbiddenRegionHeight,
                                                 ref blockConfigX,
                                                 ref blockConfigY);
        }

        /// <summary>
        /// Makes the same configuration call as GetChamberSize, but keeps its last two integer
        /// outputs as the chamber counts.
        /// </summary>
        private void GetChamberDimensions(ref int numChambersX, ref int numChambersY)
        {
            double chamberOriginX = 0;
            double chamberOriginY = 0;
            double subArraySpacingX = 0;
            double subArraySpacingY = 0;
            double forbiddenRegionWidth = 0;
            double forbiddenRegionHeight = 0;
            double chamberWidth = 0;
            double chamberHeight = 0;

            this.GetChipConfigurationParameters(ref chamberOriginX,
                                                 ref chamberOriginY,
                                                 ref subArraySpacingX,
                                                 ref subArraySpacingY,
                                                 ref chamberWidth,
                                                 ref chamberHeight,
                                                 ref forbiddenRegionWidth,
                                                 ref forbiddenRegionHeight,
                                                 ref numChambersX,
                                                 ref numChambersY);
        }

        /// <summary>
        /// Output size is the counts from GetChamberDimensions times m_iNumXBlocks and
        /// m_iNumYBlocks: 12 by 8 with 4 by 2 blocks gives a 48 by 16 grid. Init runs before the
        /// grid is returned, so MatchChambers receives an initialised grid.
        /// </summary>
        private C2DBoxData SetupOutputData()
        {
            int numChambersX = 0;
            int numChambersY = 0;
            //initialization
            this.GetChamberDimensions(ref numChambersX, ref numChambersY);
            var outputbox = new C2DBoxData(new ArrayList() { (numChambersX) * m_iNumXBlocks, (numChambersY) * m_iNumYBlocks });
            outputbox.Init();
            return outputbox;
        }

        #region rx4

        public event ReportProgressDelegate ReportProgressEvent;

        #endregion
    }
    #endregion
}

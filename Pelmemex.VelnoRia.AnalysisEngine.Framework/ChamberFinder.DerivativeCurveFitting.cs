/*
 * Turns per-chamber, per-shoot fluorescence into per-channel Cq, curve, quality and efficiency
 * grids, then decides which of those results to discard or accept. DerivativeCurveFitting drives
 * the main path. It sizes the outputs, derives a chip-normalised factor from channel 0 box data
 * and a per-channel maximum sweep, then runs one shared first-derivative fitter on every chamber
 * of channels 1 and up and stores baseline-shifted curves. After each channel, the flat-curve pass
 * builds per-assay medians of intensity at Cq and at m from high-quality chambers, and resets weak
 * chambers to Cq 999 with zero efficiency and quality. LinearDerivativeBaselineQuality and
 * QualityFactoring are separate steps that turn such grids into a score and pass/fail flags, and
 * no step here writes channel 0.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;

using DotNetMatrix;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.ErrorHandle;


namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
	public partial class ChamberFinder
	{
        #region Baseline Removal

        /// <summary>
        /// Linear derivative baseline quality
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pars"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        private eAnalysisERROR LinearDerivativeBaselineQuality(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // input[0] = C1D2DDouble, input[1]=C1D2DDouble 
            C1D2DDouble input0;
            // input[1] holds per-chamber values in which 999 marks a chamber without a result, the
            // same marker DerivativeCurveFitting writes into Cq. When input[3] is present, the
            // input[1] value also picks which four shoots are read for that chamber.
            C1D2DDouble input1;
            C2D2DDouble input2 = null;

            input0 = (C1D2DDouble)input[0];
            input1 = (C1D2DDouble)input[1];
            // The per-shoot grid input[3] is optional; without it the method takes the simple
            // pass-through branch below.
            if(input.Count>=4)
            {
                C1D2DDouble reflectance = (C1D2DDouble)input[2];
                input2 = (C2D2DDouble)input[3];
            }

            if (pars != null && pars.Count > 0)
            {
                double baseline = (double)pars[0];
            }
            // output[0] = C1D2DDouble - quality factor
            // all 0-base
            C1D2DDouble output0 = (C1D2DDouble)output[0];
            // Output grids are created only for channels 1 and up and only when missing, so an
            // existing grid is reused and each chamber is overwritten in the loops below.
            ArrayList dim = new ArrayList();
            dim.Add(this.m_iNumXWells);
            dim.Add(this.m_iNumYWells);
            for (int c = 1; c < this.m_iNumColors; c++)
            {
                if (output0.m_data[c] == null)
                {
                    output0.m_data[c] = new C2DDouble(dim);
                    output0.m_data[c].Init();
                }
            }
            //begin - calculate curve features, Cq, and quality score
            if (input2 == null)
            {
                // Without per-shoot data, the result is input[0] copied through, except that
                // chambers marked 999 in input[1] get 0.
                for (int c = 1; c < this.m_iNumColors; c++)
                {
                    for (int px = 0; px < this.m_iNumXWells; px++)
                    {
                        for (int py = 0; py < this.m_iNumYWells; py++)
                        {
                            if (input1.m_data[c].m_data[px, py] == 999)
                            {
                                output0.m_data[c].m_data[px, py] = 0;
                            }
                            else
                            {
                                output0.m_data[c].m_data[px, py] = input0.m_data[c].m_data[px, py];
                            }
                        }
                    }
                }
            }
            else
            {
                // Fit the baseline correction factor as a function of Cy0
                double[] fittingCoefs = new double[4];
                // These arrays form the four (x, y) points (1.8, 1), (0.8, 1), (0.25, 0.65) and
                // (0, 0): xx is passed as x and fittingCoefs as y, the same argument order the
                // later per-chamber fits use.
                double[] xx = new double[4];
                fittingCoefs[0] = 1;
                fittingCoefs[1] = 1;
                fittingCoefs[2] = 0.65;
                fittingCoefs[3] = 0;
                xx[0] = 1.8;
                xx[1] = 0.8;
                xx[2] = 0.25;
                xx[3] = 0;

                double[] param = LeastSquareSolver.Solve(xx, fittingCoefs, 2);
                // Reading param as ascending coefficients a + b·x + c·x², -b/(2c) is the x of the
                // quadratic's turning point; the score uses the quadratic up to this x and a line
                // beyond it.
                double Cy0_extremum = -param[1] / (2 * param[2]);

                fittingCoefs = new double[2];
                xx = new double[2];
                fittingCoefs[0] = 0;
                // The second piece is a line through two points: the quadratic's value at the
                // turning point and 0 at x = 5. The two pieces therefore meet at the turning point
                // and the score falls to 0 at 5.
                fittingCoefs[1] = LeastSquareSolver.Evaluate(param, Cy0_extremum);
                xx[0] = 5;
                xx[1] = Cy0_extremum;

                double[] param1 = LeastSquareSolver.Solve(xx, fittingCoefs, 1);

                // Use the fitted function to calculate baseline correction factor, i.e. quality score

                for (int c = 1; c < m_iNumColors; c++)
                {
                    for (int px = 0; px < m_iNumXWells; px++)
                        for (int py = 0; py < m_iNumYWells; py++)
                        {
                            // Cases are tested in order: a low input[0] below 0.15 with a real
                            // result is kept as is; a 999 marker or a value outside
                            // 1..m_iNumShoots-2 gives 0; everything else is scored from the shoot
                            // data.
                            if (input0.m_data[c].m_data[px, py] < 0.15 && input1.m_data[c].m_data[px, py] != 999)
                                output0.m_data[c].m_data[px, py] = input0.m_data[c].m_data[px, py];
                            else if (input1.m_data[c].m_data[px, py] == 999
                                || input1.m_data[c].m_data[px, py] < 1 || input1.m_data[c].m_data[px, py] > (m_iNumShoots - 2))
                                output0.m_data[c].m_data[px, py] = 0;
                            else
                            {
                                double[] CyN = new double[4];
                                double[] shoot_data = new double[4];
                                int startIndex;
                                // The value is truncated toward zero before the shift, e.g. 12.7
                                // gives startIndex 11, and shoots 11 through 14 are read.
                                startIndex = (int)(input1.m_data[c].m_data[px, py] - 1);
                                int cc = 0;
                                double small_value = 0.001;
                                double dCyTemp = 0;
                                double dX = 0;
                                // Only the run of positive values after the last value at or below
                                // 0.001 is kept, because cc drops back to 0 there and later values
                                // overwrite the start. For example, 0.5, 0.0005, 2, 4 leaves
                                // CyN[0] = 1, CyN[1] = 2 (log2) and cc = 2.
                                for (int i = 0; i < 4; i++)
                                {
                                    CyN[cc] = input2.m_data[(startIndex + i), c].m_data[px, py];
                                    shoot_data[cc] = cc;
                                    if (CyN[cc] <= small_value)
                                        cc = 0;
                                    else
                                    {
                                        CyN[cc] = Math.Log(CyN[cc], 2);
                                        cc++;
                                    }
                                }

                                double cNormal = 0;
                                // Two or fewer usable shoots give dCyTemp = 0, which makes the
                                // quality factor below 0, so the chamber's output is 0 whatever dX
                                // is.
                                if (cc <= 2)
                                { cNormal = 0; dCyTemp = 0; }
                                else if (cc < 4)
                                {
                                    // With three usable shoots only the first cc entries are
                                    // valid, so they are copied into exact-length arrays before
                                    // fitting a line of log2 intensity against shoot offset.
                                    double[] xx1 = new double[cc];
                                    double[] shoot_data1 = new double[cc];
                                    for (int i = 0; i < cc; i++)
                                    {
                                        xx1[i] = shoot_data[i];
                                        shoot_data1[i] = CyN[i];
                                    }
                                    // Element [1] of the order-1 fit is the slope of log2
                                    // intensity per shoot, and Solve also writes a second figure
                                    // into dCyTemp through the ref argument.
                                    cNormal = LeastSquareSolver.Solve(xx1, shoot_data1, 1, ref dCyTemp)[1];
                                }
                                else
                                    cNormal = LeastSquareSolver.Solve(shoot_data, CyN, 1, ref dCyTemp)[1];

                                dX = 0;
                                // The slope picks the piece of the fitted function: the quadratic
                                // up to the turning point and the line after it.
                                if (cNormal <= Cy0_extremum)
                                    dX = LeastSquareSolver.Evaluate(param, cNormal);
                                else
                                    dX = LeastSquareSolver.Evaluate(param1, cNormal);

                                double I0CtThreshold = 0.85;
                                // dCyTemp is scaled so that 0.85 maps to 1; e.g. 0.68 gives 0.8,
                                // and anything at or above 0.85 is capped to 1 in the product
                                // below.
                                double dCalculatedQualityScore = (dCyTemp / I0CtThreshold);

                                // The stored score is clamp(dX, 0, 1) × min(1, dCyTemp/0.85) ×
                                // lowCycleSweep, where lowCycleSweep is 0 below 2, rises linearly
                                // to 1 at 5 and stays 1 after. For example, 3.5 gives 0.5, so dX
                                // 0.9 and dCyTemp 0.68 yield 0.9 × 0.8 × 0.5 = 0.36.
                                double detectFluor = input1.m_data[c].m_data[px, py];
                                double lowCycleSweep = 1;
                                if (detectFluor < 2)
                                    lowCycleSweep = 0;
                                else if (detectFluor < 5.0)
                                    lowCycleSweep = (detectFluor - 2) / (5 - 2);

                                //Final Result
                                output0.m_data[c].m_data[px, py] = Math.Max(0, Math.Min(1, dX)) * Math.Min(1, dCalculatedQualityScore) * lowCycleSweep;
                            }
                        }
                }
            }

            return eAnalysisERROR.eNoError;
        }



        /// <summary>
        /// Derivative Curve Fitting
        /// </summary>
        /// <param name="pars"></param>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public eAnalysisERROR DerivativeCurveFitting(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            // When the method name, quality threshold and control-threshold flag all match the
            // previous call, the outputs from that call are left untouched and the method returns
            // at once.
            if (szLastBaselineRemoveMethod == "Derivative Curve Fitting"
                && dLastQualityScore == this.m_fw.QualityThreshold()
                && bLastCtThresholdByControl == m_fw.IsCtThresholdByControl())
            {
                //Nothing Has Changed Hence No Need To Recalculate The Ct
                return eAnalysisERROR.eNoError;
            }
            // These cache fields are updated before any computation, so they describe the settings
            // of the run now starting.
            szLastBaselineRemoveMethod = "Derivative Curve Fitting";
            dLastQualityScore = this.m_fw.QualityThreshold();
            bLastCtThresholdByControl = m_fw.IsCtThresholdByControl();
            // The control-threshold setting is handed to the chip run wrapper before fitting, with
            // the same value that was just cached.
            this.m_chiprunWrapper.SetThresholdFindingR(m_fw.IsCtThresholdByControl()); 

            //Input Data
            C2D2DUshort raw = (C2D2DUshort)input[0];
            C2D2DBoxData boxData = (C2D2DBoxData)input[1];	//IMPORTANT: BY ASSAY!


            //Output Data
            C1D2DDouble Cq = (C1D2DDouble)output[0];
            // ctCurves is indexed [shoot, channel], while Cq, quality and efficiency are indexed
            // by channel alone. All four are indexed [x, y] inside.
            C2D2DDouble ctCurves = (C2D2DDouble)output[1];
            C1D2DDouble qualityScore = (C1D2DDouble)output[2];
            C1D2DDouble performanceFactor = (C1D2DDouble)output[3];
            //----------------------------------
            this.InitializeDerivativeCurveFittingOutputData(raw, Cq, qualityScore, ctCurves, performanceFactor);
            //----------------------------------

            Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm.PCRCurveFitting curveFitting = new Pelmemex.VelnoRia.AnalysisEngine.SigmoidalCurveFittingAlgorithm.PCRCurveFitting();
            // One fitter object is configured once and reused for every chamber and channel; only
            // the tolerance and the chamber indices change per call.
            curveFitting.UseInterceptOfInflectionPointTangentAsCq = false;
            curveFitting.BaselineStartIndex = 1;
            curveFitting.RnMaxMinDiffThreshold = NTC_OFFSET;
            curveFitting.CqLowerBound = 5.0;
            curveFitting.CqUpperBound = 40.0;

            // The channel 0 factor is computed once and shared by every channel's efficiency
            // calculation.
            double[,] rboxFactor = CalculateMeanRoxFactor(boxData);
           
            //To create the F(I) cut-off. The maximum fluorescence sweep of all the wells is stored here and will be the denominator in F(I)
            double[] maxCurveExpression = CalculateMaxCurveExpression(raw);

            //Lets determine Cq for each channel beginning with Channel 1
            for (int channelIndex = 1; channelIndex < m_iNumColors; channelIndex++)
            {
                // The convergence tolerance scales with the channel's largest sweep, e.g. a sweep
                // of 20000 gives 2.
                curveFitting.MaximumErrorForConvergence = maxCurveExpression[channelIndex] * 0.0001;

                // Chambers whose fit fails keep 0 here, and CalculatePerAssayThresholds skips
                // zeros, so failed chambers never influence the per-assay medians.
                double[,] intensityAtCq = new double[m_iNumXWells, m_iNumYWells];
                intensityAtCq.Initialize();

                double[,] intensityAt_m = new double[m_iNumXWells, m_iNumYWells];
                intensityAt_m.Initialize();

                //Cycle Through All X Wells
                for (int x = 0; x < m_iNumXWells; x++)
                {
                    //Cycle Through All Y Wells
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        // The ushort shoot values are widened to double, one per shoot, before
                        // fitting.
                        double[] pcrCurve1 = new double[m_iNumShoots];
                        //Copy The Fluorescence For Channel X At Chamber Y
                        for (int shootIndex = 0; shootIndex < m_iNumShoots; shootIndex++)
                        {
                            pcrCurve1[shootIndex] = raw.m_data[shootIndex, channelIndex].m_data[x, y];
                        }

                        //It Is Possible That The Calculation Methods (Due To Numerics And Such) May Produce
                        //Unreliable/Inconsistent Results, And We Cannot Take This Chamber Into Account
                        //In Those Situations, We Will Still Calculate Cq... But It Will Be Ignored In The
                        //Extra Ct Step
                        bool analysisSucceeded = false;
                        try
                        {
                            // The chamber indices are set before every run because the same fitter
                            // instance carries them between chambers.
                            curveFitting.xChamberIndex = x;
                            curveFitting.yChamberIndex = y;

                            analysisSucceeded = curveFitting.RunFirstDerivative(pcrCurve1, maxCurveExpression[channelIndex]);
                        }
                        catch (SystemException)
                        {
                            //Throws An Exception To Detect Control Flow Due To Native Code Crash
                            //Of Maintaining Control Flow Return Value For Failure - This Is Much Easier To Maintain
                            throw;
                        }

                        //Here We Use The Parameters To Reconstruct And Rescale The Curves For Further Ananlysis.
                        if (analysisSucceeded && !Double.IsNaN(curveFitting.Cq))
                        {
                            // A successful fit without Parameters cannot feed the efficiency
                            // formula, so the chamber is reported as no result.
                            if (curveFitting.Parameters == null)
                            {
                                Cq.m_data[channelIndex].m_data[x, y] = 999;
                                performanceFactor.m_data[channelIndex].m_data[x, y] = 0;
                                qualityScore.m_data[channelIndex].m_data[x, y] = 0;
                            }
                            else
                            {
                                Cq.m_data[channelIndex].m_data[x, y] = curveFitting.Cq;
                                performanceFactor.m_data[channelIndex].m_data[x, y] = this.CalculateSingleReactionAmplificationEfficiency(channelIndex, x, y, curveFitting.Parameters, rboxFactor);
                                qualityScore.m_data[channelIndex].m_data[x, y] = curveFitting.QualityScore;
                            }
                            // Intensities at Cq and at m are recorded for every successful fit,
                            // including the case where Parameters is null.
                            intensityAtCq[x, y] = curveFitting.F_Cq;
                            intensityAt_m[x, y] = curveFitting.F_m;
                        }
                        else
                        {
                            // On failure, a NaN Cq becomes 999, and efficiency and quality fall to
                            // 0 when either they are NaN or the Cq is 999; otherwise the fitter's
                            // values are kept.
                            Cq.m_data[channelIndex].m_data[x, y] = Double.IsNaN(curveFitting.Cq) ? 999 : curveFitting.Cq;
                            performanceFactor.m_data[channelIndex].m_data[x, y] =
                                (Double.IsNaN(curveFitting.E) || Cq.m_data[channelIndex].m_data[x, y] == 999 ? 0 : curveFitting.E);
                            qualityScore.m_data[channelIndex].m_data[x, y] =
                                (Double.IsNaN(curveFitting.QualityScore) || Cq.m_data[channelIndex].m_data[x, y] == 999 ? 0 : curveFitting.QualityScore);
                        }

                        // The baseline index is chosen from the values ctCurves holds before this
                        // chamber's curve is written below.
                        int indexOfMinimum = 0;

                        //This Expresses The dRn With Ct0 Subtracted From Subsequent Shoot For Plotting
                        for (int t = 0; t < 3; t++)
                        {
                            // The index is the first of shoots 0 and 1 whose value is below the
                            // next, else 2. For example, stored 5, 3, 4 gives 1, because 5 < 3
                            // fails and 3 < 4 holds.
                            if (t == 2 || ctCurves.m_data[t, channelIndex].m_data[x, y] < ctCurves.m_data[t + 1, channelIndex].m_data[x, y])
                            {
                                indexOfMinimum = t;
                                break;
                            }
                        }

                        for (int t = 0; t < m_iNumShoots; t++)
                        {
                            // Every shoot is shifted by the same dRn value, so the plotted curve
                            // is 0 at the chosen index.
                            ctCurves.m_data[t, channelIndex].m_data[x, y] = curveFitting.dRn[t] - curveFitting.dRn[indexOfMinimum];
                        }
                    }
                }

                // Flat-curve overwrite runs once per channel after all chambers are fitted,
                // because its medians need every chamber of that channel.
                this.FlatCurveOverwritePerAssay(channelIndex, raw, ctCurves, Cq, performanceFactor, qualityScore, intensityAtCq, intensityAt_m);
            }

            return eAnalysisERROR.eNoError;
        }

        /// <summary>
        /// Creates any missing channel 1+ grids with the chamber dimensions; curves get one grid
        /// per shoot per channel.
        /// </summary>
        private void InitializeDerivativeCurveFittingOutputData(C2D2DUshort raw, C1D2DDouble Cq, C1D2DDouble qualityScore, C2D2DDouble ctCurves, C1D2DDouble E)
        {
            ArrayList dim = new ArrayList();
            dim.Add(this.m_iNumXWells);
            dim.Add(this.m_iNumYWells);
            for (int c = 1; c < this.m_iNumColors; c++)
            {
                // Cq is used without a null check, whereas qualityScore and E may be null and are
                // then skipped.
                if (Cq.m_data[c] == null)
                {
                    Cq.m_data[c] = new C2DDouble(dim);
                    Cq.m_data[c].Init();
                }
                if (qualityScore != null && qualityScore.m_data[c] == null)
                {
                    qualityScore.m_data[c] = new C2DDouble(dim);
                    qualityScore.m_data[c].Init();
                }
                // Curve grids take the dimensions of the raw grid at shoot 0, channel 1.
                ArrayList curveDim = raw.m_data[0, 1].Dim;
                for (int t = 0; t < this.m_iNumShoots; t++)
                {
                    if (ctCurves.m_data[t, c] == null)
                    {
                        ctCurves.m_data[t, c] = new C2DDouble(curveDim);
                        ctCurves.m_data[t, c].Init();
                    }
                }

                if (E != null && E.m_data[c] == null)
                {
                    E.m_data[c] = new C2DDouble(dim);
                    E.m_data[c].Init();
                }
            }
        }

        /// <summary>
        /// Builds one channel 0 factor per chamber: the background-subtracted box average divided
        /// by the shot's dose meter reading and averaged over shoots, then divided by the chip mean
        /// so the factors average to 1.
        /// </summary>
        private double[,] CalculateMeanRoxFactor(C2D2DBoxData boxData)
        {       
            double[,] meanRoxFactor = new double[this.m_iNumXWells, this.m_iNumYWells];
            meanRoxFactor.Initialize();
       
            bool bRoxFactoringWithDoseMeter = true;
            bool bRoxStraightOffsetSubtraction = true;       
            for (int shootIndex = 0; shootIndex < m_iNumShoots; shootIndex++)
            {
                C2DBoxData boxd = boxData.m_data[shootIndex, 0];
                double doseMeterReading = 1;
                //Dose Meter Factoring - Optional
                if (bRoxFactoringWithDoseMeter)
                {
                    // A dose meter reading of 0 is replaced by 1, so that shot is left unscaled
                    // instead of dividing by zero.
                    doseMeterReading = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[0], shootIndex).NormalizedDoseMeterReading;
                    if(doseMeterReading == 0)
                        doseMeterReading = 1;
                }

                for (int x = 0; x < m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        // Each shot contributes (ave − aveBg) / dose meter reading, summed per
                        // chamber before averaging.
                        double roxFactor = boxd.m_data[x, y].ave;

                        if (bRoxStraightOffsetSubtraction)
                        {
                            roxFactor -= boxd.m_data[x, y].aveBg;
                        }

                        if (bRoxFactoringWithDoseMeter)
                        {
                            roxFactor /= doseMeterReading;
                        }
                        
                        meanRoxFactor[x, y] += roxFactor;
                    }
                }
            }

            for (int x = 0; x < m_iNumXWells; x++)
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    // Dividing by the shoot count turns the sums into per-chamber means over all
                    // shoots.
                    meanRoxFactor[x, y] /= m_iNumShoots;
                }
            }

            //Rox Factoring By Normalizing Over The Mean Of The Chip
            double totalRox = 0;
            for (int x = 0; x < m_iNumXWells; x++)
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    totalRox += meanRoxFactor[x, y];
                }
            }
            
            // For example, two chambers with means 2 and 6 give a chip mean of 4 and factors 0.5
            // and 1.5.
            double totalMeanRox = totalRox / (m_iNumXWells * m_iNumYWells);
            for (int x = 0; x < m_iNumXWells; x++)
            {
                for (int y = 0; y < m_iNumYWells; y++)
                {
                    meanRoxFactor[x, y] /= totalMeanRox;
                }
            }

            return meanRoxFactor;
        }

        /// <summary>
        /// Replaces the per-chamber factors with a nine-parameter surface fitted over the chambers'
        /// image positions, so the result varies smoothly across the chip.
        /// </summary>
        private double[,] SmoothMeanRoxFactorByBiquadraticSurface(C2D2DBoxData boxData, double[,] meanRoxFactor)
        {
            int totalChambers = this.m_iNumXWells * this.m_iNumYWells;
            int biquadraticSurfaceParameterCount = 9;
            
            // Values are stacked x-major (all y for x = 0, then x = 1, …), and the rows of A below
            // must follow the same order.
            GeneralMatrix y = new GeneralMatrix(totalChambers, 1);
            int c = 0;
            for (int x = 0; x < this.m_iNumXWells; x++)
            {
                for (int py = 0; py < this.m_iNumYWells; py++)
                {
                    y.Array[c++][0] = meanRoxFactor[x, py];
                }
            }

            GeneralMatrix A = new GeneralMatrix(totalChambers, biquadraticSurfaceParameterCount);
            c = 0;
            
            //Use The Image Dimensions To Modify The Box Offsets; Since They're Ideally Linearly Proportic
            BMImage img = m_chipRun.FindBMImageFromDyeAndIndex(this.m_strDyeNames[0], 0);
            double imageSizeX = img.size.Width;
            double imageSizeY = img.size.Height;

            C2DBoxData boxd = boxData.m_data[0, 0];
            for (int x = 0; x < this.m_iNumXWells; x++)
            {
                for (int py = 0; py < this.m_iNumYWells; py++)
                {
                    double boxOffsetX = boxd.m_data[x, py].wellx;
                    double boxOffsetY = boxd.m_data[x, py].welly;

                    // Well coordinates map to −1..1 across the first channel 0 image, e.g. wellx
                    // 300 on a width of 600 gives 0 and wellx 0 gives −1.
                    Single ptsx = (Single)((((double)boxOffsetX) / (((double)imageSizeX) / 2)) - 1);
                    Single ptsy = (Single)((((double)boxOffsetY) / (((double)imageSizeY) / 2)) - 1);

                    PointF pt = new PointF(ptsx, ptsy);

                    Q9Shapes shape = new Q9Shapes(pt);

                    // Each chamber fills row c of A from its normalised point, in the same x-major
                    // order as y.
                    shape.SetShapeMatrix(A, c++);
                }
            }
    
            //Solve The Linear System (Create A Least Square Fit To Answer)
            GeneralMatrix result = A.Solve(y);

            // DotNetMatrix solves this overdetermined system in the least-squares sense, and the
            // first nine entries of the single result column are copied out as surface
            // coefficients.
            double[] betaparameter = new double[biquadraticSurfaceParameterCount];
         
            for (int t = 0; t < biquadraticSurfaceParameterCount; t++)
            {
                betaparameter[t] = result.Array[t][0];
            }

            // The generated surface is indexed [y, x], so it is transposed back into the [x, y]
            // layout used by callers.
            double[,] biquadraticSurface = new BiquadraticSurface(betaparameter).GenerateSurface(this.m_iNumYWells, this.m_iNumXWells);

            double[,] resultingMeanRoxFactor = new double[this.m_iNumXWells, this.m_iNumYWells];
            for (int x = 0; x < this.m_iNumXWells; x++)
            {
                for (int py = 0; py < this.m_iNumYWells; py++)
                {
                    resultingMeanRoxFactor[x, py] = biquadraticSurface[py, x];
                }
            }
            
            return resultingMeanRoxFactor;
        }

        /// <summary>
        /// For each channel 1 and up, takes the largest last-shoot minus first-shoot rise over all
        /// chambers; entry 0 stays 0.
        /// </summary>
        private double[] CalculateMaxCurveExpression(C2D2DUshort raw)
        {
            double[] maxCurveExpression = new double[this.m_iNumColors];

            for (int channelIndex = 1; channelIndex < this.m_iNumColors; channelIndex++)
            {
                // Starting at Double.MinValue means a channel where every chamber falls still
                // yields a negative maximum, not 0.
                double max = Double.MinValue;

                for (int x = 0; x < this.m_iNumXWells; x++)
                {
                    for (int py = 0; py < this.m_iNumYWells; py++)
                    {
                        // Both ushort values are converted to double before subtracting, so a
                        // falling curve gives a negative difference.
                        double t = (double)raw.m_data[this.m_iNumShoots - 1, channelIndex].m_data[x, py] - (double)raw.m_data[0, channelIndex].m_data[x, py];
                        if (t > max)
                        {
                            max = t;
                        }
                    }
                }
                maxCurveExpression[channelIndex] = max;
            }

            return maxCurveExpression;
        }

        /// <summary>
        /// Efficiency from fit parameters: c = parameters[2] divided by the chamber's factor, g =
        /// parameters[3], and e = 2g(((1 + e^c)/2)^(1/g) − 1), clamped to 0..1.
        /// </summary>
        private double CalculateSingleReactionAmplificationEfficiency(int color, int x, int y, double[] parameters, double[,] meanRoxFactor)
        {
            double c = parameters[2];
            //Divided By The Mean Rox Factor
            c /= meanRoxFactor[x, y];

            double g = parameters[3];
            // For example, c = 0 gives ((1+1)/2)^(1/g) = 1 and e = 0; with g = 1 and c = ln 1.5,
            // (2.5/2) − 1 = 0.25 and e = 0.5; with c = ln 3, e = 2, which is then capped to 1.
            double e = 2 * g * (Math.Pow((1 + Math.Exp(c)) / 2, (1 / g)) - 1);
            e = Math.Max(0, e);
            e = Math.Min(1, e);
            return e;
        }
        #endregion Baseline Removal

        #region Flat Curve Overwrite
        /// <summary>
        /// Runs two overwrite passes for one channel. The first sets each chamber to no result when
        /// its curve is weaker than its assay's threshold. The second runs only with at least two
        /// per-assay entries and compares assays with weak thresholds against a chip-wide median.
        /// </summary>
        private void FlatCurveOverwritePerAssay(int color, C2D2DUshort raw, C2D2DDouble ctCurves, C1D2DDouble Cq, C1D2DDouble E, C1D2DDouble qualityScore, double[,] intensityAtCq, double[,] intensityAt_m)
        {
            double qualityThreshold = this.m_fw.QualityThreshold();

            List<double> intensityAt_mThresholdList = new List<double>();
            List<double> intensityAt_CqThresholdList = new List<double>();

            // The per-assay median intensity at Cq is multiplied by 1.5 to form the cut-off that
            // chamber curves must reach.
            const double NACCqThresholdFactoring = 1.5;
            this.OverwriteNTCSamples(
                color,
                ctCurves,
                Cq, E, qualityScore,
                qualityThreshold,
                NACCqThresholdFactoring,
                intensityAt_m, intensityAt_mThresholdList,
                intensityAtCq, intensityAt_CqThresholdList);
            // The counts include NaN entries for assays without high-quality chambers, so this
            // checks how many assays were visited, not how many had data.
            if(intensityAt_mThresholdList.Count < 2 || intensityAt_CqThresholdList.Count < 2)
                return;

            this.OverwriteNACAssays(
                color,
                ctCurves, Cq, E, qualityScore,
                intensityAt_mThresholdList,
                intensityAt_CqThresholdList);
        }

        /// <summary>
        /// For each assay, first computes its thresholds, then sets every chamber whose curve
        /// expression falls below the Cq threshold to Cq 999 with zero efficiency and quality.
        /// </summary>
        private void OverwriteNTCSamples(
            int color,
            C2D2DDouble ctCurves,
            C1D2DDouble Cq, C1D2DDouble E, C1D2DDouble qualityScore,
            double qualityThreshold, double CqThresholdFactor,
            double[,] intensityAt_m, List<double> intensityAt_mThresholdList,
            double[,] intensityAtCq, List<double> intensityAt_CqThresholdList)
        {
            // These dictionaries are new on each call, so per-assay lists collect values from this
            // channel only.
            Dictionary<int, List<double>> intensityAt_mDictionary = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> intensityAt_CqDictionary = new Dictionary<int, List<double>>();

            this.ForEachAssay(
                delegate(int assay, AssayChambersIterator assayChambersIterator)
                {
                    double intensityAt_mThreshold = Double.NaN;
                    double intensityAt_CqThreshold = Double.NaN;
                    this.CalculatePerAssayThresholds(
                        assay,
                        assayChambersIterator,
                        color,
                        qualityScore,
                        qualityThreshold,
                        intensityAt_m, intensityAt_mDictionary, intensityAt_mThresholdList,
                        intensityAtCq, intensityAt_CqDictionary, intensityAt_CqThresholdList,
                        CqThresholdFactor,
                        ref intensityAt_mThreshold,
                        ref intensityAt_CqThreshold);

                    foreach (Point p in assayChambersIterator)
                    {
                        int x = p.X;
                        int y = p.Y;

                        // The assay's intensity-at-m median is passed so that curves not exceeding
                        // it are measured after removing their early slope.
                        double ctCurveExpression = this.CalculateCurveExpression(ctCurves, color, x, y, intensityAt_mThreshold);

						// A NaN threshold, from an assay with no usable high-quality chamber,
						// leaves every chamber of that assay unchanged.
						if (!Double.IsNaN(intensityAt_CqThreshold) && ctCurveExpression < intensityAt_CqThreshold)
						{
							Cq.m_data[color].m_data[x, y] = 999;
							E.m_data[color].m_data[x, y] = 0;
							qualityScore.m_data[color].m_data[x, y] = 0;
						}
                    }
                    return true;
                });
        }

        /// <summary>
        /// Collects intensity at m and at Cq from chambers whose quality is strictly above the
        /// threshold and returns their medians. It also appends both values to the running lists,
        /// one entry per assay in visiting order.
        /// </summary>
        private void CalculatePerAssayThresholds(
            int assay, AssayChambersIterator assayChambersIterator,
            int color,
            C1D2DDouble qualityScore,
            double qualityThreshold,
            double[,] intensityAt_m, Dictionary<int, List<double>> intensityAt_mDictionary, List<double> intensityAt_mThresholdList,
            double[,] intensityAtCq, Dictionary<int, List<double>> intensityAt_CqDictionary, List<double> intensityAt_CqThresholdList,
            double CqThresholdFactor,
            ref double intensityAt_mThreshold,
            ref double intensityAt_CqThreshold)
        {
            List<double> intensityAt_mList = null;
            if (!intensityAt_mDictionary.ContainsKey(assay))
            {
                intensityAt_mList = new List<double>();
                intensityAt_mDictionary.Add(assay, intensityAt_mList);
            }
            else
            {
                intensityAt_mList = intensityAt_mDictionary[assay];
            }

            List<double> intensityAt_CqList = null;
            if (!intensityAt_CqDictionary.ContainsKey(assay))
            {
                intensityAt_CqList = new List<double>();
                intensityAt_CqDictionary.Add(assay, intensityAt_CqList);
            }
            else
            {
                intensityAt_CqList = intensityAt_CqDictionary[assay];
            }

            foreach (Point p in assayChambersIterator)
            {
                int x = p.X;
                int y = p.Y;
                // The comparison is strict, so a chamber whose quality equals the threshold does
                // not contribute.
                if (qualityScore.m_data[color].m_data[x, y] > qualityThreshold)
                {
                    // Zero and NaN intensities are excluded, which drops chambers whose fit failed
                    // and kept the initial 0.
                    if (intensityAt_m[x, y] != 0 && !Double.IsNaN(intensityAt_m[x, y]))
                        intensityAt_mList.Add(intensityAt_m[x, y]);

                    if (intensityAtCq[x, y] != 0 && !Double.IsNaN(intensityAtCq[x, y]))
                        intensityAt_CqList.Add(intensityAtCq[x, y]);
                }
            }

            ////
            // Have all the intensity at m for all high qaulity points
            intensityAt_mThreshold = Double.NaN;
            if (intensityAt_mList.Count > 0)
            {
                intensityAt_mList.Sort();
                // The median is the element at Count/2 after sorting, the upper middle for even
                // counts: 1, 3, 5, 7 gives index 2 and value 5.
                int index = intensityAt_mList.Count / 2;
                intensityAt_mThreshold = intensityAt_mList[index];
            }
            // The threshold is appended even when it is NaN, so the list position matches the
            // order in which assays were visited.
            intensityAt_mThresholdList.Add(intensityAt_mThreshold);

            ////
            //Have all the intensity at Cq for all high quality points
            intensityAt_CqThreshold = Double.NaN;
            if (intensityAt_CqList.Count > 0)
            {
                intensityAt_CqList.Sort();
                int index = intensityAt_CqList.Count / 2;
                // For example, a median intensity at Cq of 5 with the factor 1.5 gives a threshold
                // of 7.5.
                intensityAt_CqThreshold = intensityAt_CqList[index] * CqThresholdFactor;
            }
            intensityAt_CqThresholdList.Add(intensityAt_CqThreshold);
        }

        private void OverwriteNACAssays(
            int color,
            C2D2DDouble ctCurves, C1D2DDouble Cq, C1D2DDouble E, C1D2DDouble qualityScore,
            List<double> intensityAt_mThresholdList, List<double> intensityAt_CqThresholdList)
        {
            // The unsorted array is kept because it is indexed by assay number below, which
            // requires ForEachAssay to visit assays 0, 1, 2, … in order, as it did when the list
            // was filled.
            double[] assay_mThresholds = intensityAt_mThresholdList.ToArray();
            // List sort uses double.CompareTo, which places NaN before every number, so NaN
            // entries gather at the front and can shift the median.
            intensityAt_mThresholdList.Sort();
            int index = intensityAt_mThresholdList.Count / 2;
            // For example, per-assay thresholds NaN, 300, 600 and 900 give index 2, so the median
            // is 600 and the global threshold is 200.
            double global_mMedianThreshold = intensityAt_mThresholdList[index] / 3.0;

            this.ForEachAssay(
                delegate(int assay, AssayChambersIterator assayChambersIterator)
                {
                    double maximumIntensityForAssay = assay_mThresholds[assay];
                    // Assays with a real threshold above the global one are left as they are; only
                    // assays at or below it, or without data, are checked chamber by chamber.
                    if (!Double.IsNaN(maximumIntensityForAssay) && maximumIntensityForAssay > global_mMedianThreshold)
                    {
                        return true;
                    }

                    foreach (Point p in assayChambersIterator)
                    {
                        int x = p.X;
                        int y = p.Y;

                        // The assay's own threshold, which may be NaN, decides whether slope
                        // removal applies, while the cut-off is twice the global threshold: 400 in
                        // the example above.
                        double ctCurveExpression = this.CalculateCurveExpression(ctCurves, color, x, y, maximumIntensityForAssay);
                        double maximumIntensity = global_mMedianThreshold * 2;
                        if (!Double.IsNaN(maximumIntensity) && ctCurveExpression < maximumIntensity)
                        {
                            Cq.m_data[color].m_data[x, y] = 999;
                            E.m_data[color].m_data[x, y] = 0;
                            qualityScore.m_data[color].m_data[x, y] = 0;
                        }
                    }
                    return true;
                });
        }

        /// <summary>
        /// Measures a curve as its max minus min. A threshold of 0, the default, returns that range
        /// directly; otherwise curves not exceeding a real threshold are measured after removing a
        /// straight trend.
        /// </summary>
        private double CalculateCurveExpression(C2D2DDouble ctCurves, int color, int x, int y, double intensityAt_mThreshold = 0)
        {
            double min = Double.MaxValue;
            double max = Double.MinValue;

            //Min and Max Fluorescence of the Curve
            for (int cyc = 0; cyc < m_iNumShoots; cyc++)
            {
                if (ctCurves.m_data[cyc, color].m_data[x, y] < min)
                    min = ctCurves.m_data[cyc, color].m_data[x, y];
                if (ctCurves.m_data[cyc, color].m_data[x, y] > max)
                    max = ctCurves.m_data[cyc, color].m_data[x, y];
            }
            double q = max - min; //Expression

            // A threshold of exactly 0 returns the plain range, skipping the slope step.
            if (intensityAt_mThreshold == 0)
            {
                return q;
            }
            
            bool calculateEffectOfCurveSlope = true;
            // A NaN threshold never disables slope removal, because the comparison runs only for
            // real values.
            if (!Double.IsNaN(intensityAt_mThreshold) && q > intensityAt_mThreshold)
            {
                calculateEffectOfCurveSlope = false;
            }

            //Additional intensity allowance because of fluorescence sweep due to large slope.
            //This step seeks to give an advantage in the flat curve overwrite to very highly expressed samples in high expressed assays to avoid being flattened
            if((m_iNumShoots > 11) && calculateEffectOfCurveSlope)
            {
                // The trend runs through shoots 1 and 10 and needs more than 11 shoots, so both
                // indices exist and the curve continues past the fitted stretch.
                int numShootUsedForSlopeFinding = 10;
                int startCyc = 1;
                int endCyc = numShootUsedForSlopeFinding;

                double numIteration = (endCyc - startCyc);
                double startCycIntensity = ctCurves.m_data[startCyc, color].m_data[x, y];
                // Slope per shoot is the rise from shoot 1 to shoot 10 divided by 9.
                double slope = (ctCurves.m_data[endCyc, color].m_data[x, y] - startCycIntensity) / numIteration ;

                //Sets the new fluorescence threshold outside of which the 'flattening' will not take place
                min = Double.MaxValue;
                max = Double.MinValue;
                for (int cyc = 0; cyc < m_iNumShoots; cyc++)
                {
                    // Each shoot is compared with a line anchored at shoot 0 with the shoot 1
                    // value. For values 10·cyc, slope 10 and anchor 10 make every residual −10, so
                    // the range is 0 instead of the plain span.
                    double temp = slope * cyc + startCycIntensity;
                    double difference = ctCurves.m_data[cyc, color].m_data[x, y] - temp;
                    if (difference < min)
                        min = difference;
                    if (difference > max)
                        max = difference;
                }
                q = max - min;
            }

            return q;
        }
        #endregion Flat Curve Overwrite

        #region Performance Factoring
        /// <summary>
        /// Marks each chamber of channels 1 and up as passing when its quality is at or above
        /// pars[0], then records a method code unless the veto bit is set.
        /// </summary>
        public eAnalysisERROR QualityFactoring(ArrayList pars, ArrayList input, ref ArrayList output)
        {
            C1D2DDouble qualityFactor = (C1D2DDouble)input[0];
            C1D2DBool factoredQualityFactor = (C1D2DBool)output[0];
            C1D2DByte factoredQualityFactor_m_Method = (C1D2DByte)output[1];

            // pars[0] must hold a boxed double, because the cast unboxes it directly.
            double threshold = (double)pars[0];

            ArrayList dim = new ArrayList();
            dim.Add(this.m_iNumXWells);
            dim.Add(this.m_iNumYWells);
            // Missing flag and method grids are created; existing ones keep their previous codes,
            // which the veto check below reads.
            for (int c = 1; c < this.m_iNumColors; c++)
            {
                if (factoredQualityFactor.m_data[c] == null)
                {
                    factoredQualityFactor.m_data[c] = new C2DBool(dim);
                    factoredQualityFactor.m_data[c].Init();
                }
                
                if (factoredQualityFactor_m_Method.m_data[c] == null)
                {
                    factoredQualityFactor_m_Method.m_data[c] = new C2DByte(dim);
                    factoredQualityFactor_m_Method.m_data[c].Init();
                }
            }

            for (int c = 1; c < this.m_iNumColors; c++)
            {
                for (int x = 0; x < this.m_iNumXWells; x++)
                {
                    for (int y = 0; y < m_iNumYWells; y++)
                    {
                        // This pass test is inclusive (>=), unlike the strict test in
                        // CalculatePerAssayThresholds.
                        if (qualityFactor.m_data[c].m_data[x, y] >= threshold)
                        {
                            factoredQualityFactor.m_data[c].m_data[x, y] = true;
                        }
                        else
                        {
                            factoredQualityFactor.m_data[c].m_data[x, y] = false;
                        }

                        //Treatment For Event Pos Reactions In Endpoint (Heterogeneity Results Are Not Cooked
                        //It Gets Bit Cooked By Later Steps)
                        int algorithmVetoMask = 2;
                        // A prior code with bit value 2 set keeps its code, e.g. 3 & 2 = 2 skips
                        // the update, while a prior 1 gives 1 & 2 = 0 and is recomputed. The pass
                        // flag above is written either way.
                        if ((factoredQualityFactor_m_Method.m_data[c].m_data[x, y] & algorithmVetoMask) == algorithmVetoMask)
                        {
                            //Skip The Algorithm Result Since It Was Vetoed
                            continue;
                        }
                      
                        if (factoredQualityFactor.m_data[c].m_data[x, y])
                        {
                            // Code 1 marks a pass, 4 a fail in an endpoint genotyping run, and 0
                            // any other fail.
                            factoredQualityFactor_m_Method.m_data[c].m_data[x, y] = 1;
                        }
                        else
                        {
                            if (m_chipRun.IsEndPointRun && m_chipRun.ApplicationType == VelnoRiaApplications.GenotypingQPCR)
                            {
                                factoredQualityFactor_m_Method.m_data[c].m_data[x, y] = 4;
                            }
                            else
                            {
                                //We didnt Veto - we just cooked it into a uninterpretable category which at the end will go to NOAMP
                                factoredQualityFactor_m_Method.m_data[c].m_data[x, y] = 0;
                            }
                        }
                    }
                }
            }
            return eAnalysisERROR.eNoError;
        }
        #endregion Performance Factoring
    }
}

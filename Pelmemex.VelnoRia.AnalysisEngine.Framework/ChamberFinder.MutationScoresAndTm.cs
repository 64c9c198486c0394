namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Initialises the manual genotyping calls.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="pars">Pars.</param>
        /// <param name="output">Output.</param>
        public Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR InitialiseMCAManualGenotypingCalls(System.Collections.ArrayList input, System.Collections.ArrayList pars, ref System.Collections.ArrayList output)
        {
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt manualCalls = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt)output[0];

            System.Collections.ArrayList dims = new System.Collections.ArrayList();
            dims.Add(this.m_iNumXWells);
            dims.Add(this.m_iNumYWells);

            // Index 0 is skipped in all these per-dye loops; only dye indices 1..m_iNumColors-1
            // are allocated and filled.
            for (int k = 1; k < this.m_iNumColors; k++)
            {
                if (null == manualCalls.m_data[k])
                {
                    manualCalls.m_data[k] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DInt(dims);
                    manualCalls.m_data[k].Init();
                }
            }

            for (int k = 1; k < this.m_iNumColors; k++)
            {
                for (int i = 0; i < this.m_iNumXWells; i++)
                {
                    for (int j = 0; j < this.m_iNumYWells; j++)
                    {
                        // Every chamber is reset on each call, so any earlier manual calls in this
                        // output are discarded.
                        manualCalls.m_data[k].m_data[i, j] = -4;
                        // "-4" is the default/passive value for result if manual calls are not opted. 
                    }  // end for j.
                } // end for i.
            } //end for k.

            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.NoError;
        }

        /// <summary>
        /// Combine the automatic and the manual genotyping calls.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="pars">Pars.</param>
        /// <param name="output">Output.</param>
        public Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR CombineMCAAutoAndManualCallsIntoFinalCalls(System.Collections.ArrayList input, System.Collections.ArrayList pars, ref System.Collections.ArrayList output)
        {
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt autoCalls = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt)input[0];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt manualCalls = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt)input[1];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble confidenceLevel = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)input[2];

            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt finalCalls = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt)output[0];

            double confidenceThreshold = (double)pars[0];
            // Probe_result == 1 (positive), -1(Negative), 0(empty), -2(NoAmplification), -3(Excluded), -4(Passive) [ since the default value is -1]
            // Final Result: -1, 0 and 1. Only for passsive chambers, FinalCall will be the AutoCall.
            // if manualCall is -1 or 1 or 0, final call will be  equal to manual call. 
            // In all other cases final call will be the autocall.

            System.Collections.ArrayList dims = new System.Collections.ArrayList();
            dims.Add(this.m_iNumXWells);
            dims.Add(this.m_iNumYWells);

            for (int k = 1; k < this.m_iNumColors; k++)
            {
                if (null == finalCalls.m_data[k])
                {
                    finalCalls.m_data[k] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DInt(dims);
                    finalCalls.m_data[k].Init();
                }
            }

            for (int k = 1; k < this.m_iNumColors; k++)
            {
                for (int i = 0; i < this.m_iNumXWells; i++)
                {
                    for (int j = 0; j < this.m_iNumYWells; j++)
                    {

                        // -4 means no manual call was made for this chamber; any other manual
                        // value, whatever it is, overrides the automatic result.
                        if (-4 == manualCalls.m_data[k].m_data[i, j])
                        {
                            if (IsTmAnalysisType())
                            {
                                // In Tm analysis a low-confidence chamber is forced to 1 in the
                                // auto-call array itself, so the caller's auto calls are changed
                                // as well as the final ones.
                                if (confidenceLevel.m_data[k].m_data[i, j] >= confidenceThreshold)
                                {
                                    // If the auto call is valid, then we retain
                                    // the autocall.
                                    autoCalls.m_data[k].m_data[i, j] = autoCalls.m_data[k].m_data[i, j];
                                }
                                else
                                {
                                    // Make all the passive chambers whose
                                    // call confidence is less than the
                                    // critical value a "Positive" to identify 
                                    // outlying Tm's or invalid curves.
                                    autoCalls.m_data[k].m_data[i, j] = 1;
                                }

                                // Copy the updated result from the autocalls object to the final calls which will
                                // be updated to the dataModel through exporter.
                                finalCalls.m_data[k].m_data[i, j] = autoCalls.m_data[k].m_data[i, j];
                            }
                            else
                            {
                                // If the autocalls confidence level is greater, then we assign the Automatic
                                // Cluster as the User assigned cluster.
                                if (confidenceLevel.m_data[k].m_data[i, j] >= confidenceThreshold)
                                {
                                    // Outside Tm analysis, low-confidence auto calls become -1 in
                                    // the final calls only; the auto calls are left as they were.
                                    finalCalls.m_data[k].m_data[i, j] = autoCalls.m_data[k].m_data[i, j];
                                }
                                else
                                {
                                    //If the Calls are less than Confidence threshold, we will tag them as -1.
                                    finalCalls.m_data[k].m_data[i, j] = -1;
                                }
                            }
                        }
                        else
                        {
                            //Assign the final calls to be the user assigned result.
                            finalCalls.m_data[k].m_data[i, j] = manualCalls.m_data[k].m_data[i, j];
                        }
                    } // end for j.
                } // end for i.
            } //end for k.

            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.NoError;
        }

        /// <summary>
        /// Calculates the mutation scores.
        /// </summary>
        /// <param name="input">Input Parameters.</param>
        /// <param name="output">Output Parameters.</param>
        public Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR CalculateMutationScores(System.Collections.ArrayList input, ref System.Collections.ArrayList output, System.Collections.ArrayList pars)
        {
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble derivative
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble)input[0];           // in
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble MeltingTMs
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)input[1];           // in

            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble mutationCalls
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)output[0];          // out

            double dMax;   //changing variables.
            double dMin;
            double dInc;

            // Set up the data structure for the Output Vaiables.
            for (int colorIndex = 1; colorIndex < m_iNumColors; colorIndex++)
            {
                Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble derivData = derivative.m_data[0, colorIndex];
                if (null == mutationCalls.m_data[colorIndex])
                {
                    mutationCalls.m_data[colorIndex] = 
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(derivData.Dim);
                    mutationCalls.m_data[colorIndex].Init();
                }
            }

            // Wild type minimal range.
            dMax = 0.0;
            dMin = 0.0;
            dInc = 0.0;
            m_chipRun.GetMeltingTemperatureRange(ref dMax, ref dMin, ref dInc);

            // Loop through all the dyes.
            for (int colorIndex = 1;
                            colorIndex < m_iNumColors; colorIndex++)
            {
                double startTM = dMin;
                double endTM = dMax;
                m_fw.MeltingTMRange(colorIndex, ref startTM, ref endTM);

                // WT range defined on reduced Tm range.
                int startIndex = System.Math.Max(0, (int)((startTM - dMin) / dInc));
                int endIndex = System.Math.Min(m_iNumShoots - 1, (int)((endTM - dMin) / dInc));

                // Loop through all the chambers.
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    for (int i = 0; i < m_iNumXWells; i++)
                    {
                        // Time interval along my summation window.
                        double[] xVals = new double[m_iNumShoots];

                        // Derivative lookup vector.
                        for (int shootIndex = 0; shootIndex < m_iNumShoots; shootIndex++)
                        {
                            xVals[shootIndex] = derivative.m_data[shootIndex, colorIndex].m_data[i, j];
                        }

                        // Extract the Tm point.
                        double TM = MeltingTMs.m_data[colorIndex].m_data[i, j];

                        // Translate Tm to index.
                        int TMIndex = (int)((TM - dMin) / dInc);

                        // Now we can define the mutation score.
                        double mutationScore;
                        // 999 in the Tm array marks a chamber with no Tm; that, or a Tm whose
                        // index falls outside the dye's window, yields the 999 no-data score
                        // instead of an asymmetry.
                        if (TMIndex < startIndex || TMIndex > endIndex || 999 == TM)
                        {
                            mutationScore = 999.0; // No data.
                        }
                        else
                        {
                            mutationScore = AsymmetryMeltingDerivativeCurve(
                                xVals, startIndex, endIndex, TMIndex);
                        }

                        // Fill/update output variable.
                        mutationCalls.m_data[colorIndex].m_data[i, j] = mutationScore;
                    } // end for i.
                } // end for j.
            } // end for channel data.

            // Post processing to get rid of invali responses and finally convert
            // to percent.
            for (int colorIndex = 1;
                            colorIndex < m_iNumColors; colorIndex++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    for (int i = 0; i < m_iNumXWells; i++)
                    {
                        // Only scores that are neither 999 nor negative and whose Tm is present
                        // are scaled to percent, e.g. 0.62 becomes 62; every other chamber ends at
                        // 999.
                        if (999.0 != MeltingTMs.m_data[colorIndex].m_data[i, j] &&
                            999.0 != mutationCalls.m_data[colorIndex].m_data[i, j] &&
                            0 <= mutationCalls.m_data[colorIndex].m_data[i, j])
                        {
                            mutationCalls.m_data[colorIndex].m_data[i, j] =
                                (mutationCalls.m_data[colorIndex].m_data[i, j] * 100.0);
                        }
                        else
                        {
                            mutationCalls.m_data[colorIndex].m_data[i, j] = 999.0;
                        }
                    } // end for i.
                } // end for j.
            } // end for color index.

            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.NoError;
        }

        /// <summary>
        /// Asymmetry curve.
        /// </summary>
        /// <param name="x">Array.</param>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="tmIdx">Tm IDx.</param>
        private double AsymmetryMeltingDerivativeCurve(double[] x, int start, int end, int tmIdx)
        {
            // -1 is returned whenever the peak lies outside the window, the window leaves no
            // margin, or both sums are zero; the caller turns any negative score into 999.
            double asym = -1.0;

            // Boundary Checks.
            if (tmIdx < start || tmIdx > end)
            {
                return asym;
            }
            // The window must leave at least one sample before start for the baseline statistics
            // and one after end, otherwise the baseline divides by zero and the right scan can
            // reach the last sample.
            if (start < 1 || end > x.Length - 2)
            {
                return asym;
            }

            // First get a coarse threshold by using 3 std above the mean of the intensities before the start index.
            int i = 0;
            double Sum = 0;
            double aa = 0;
            for (i = 0; i < start; i++)
            {
                Sum += x[i];
                aa += x[i] * x[i];
            }
            // start is at least 1 here, so the mean and spread are always taken over samples
            // 0..start-1; with start = 1 the spread is zero and the threshold falls back to the
            // peak-height fraction.
            double Average = Sum / start;
            double Std = System.Math.Sqrt((aa - start * Average * Average) / start);
            double Max = x[tmIdx];
            int TmMaxIndex = tmIdx;

            // The threshold is the larger of baseline mean plus three standard deviations and a
            // fixed fraction of the peak height, so a flat baseline cannot pull it to near zero.
            double Threshold = System.Math.Max(Average + 3.0 * Std, NTC_OFFSET * Max); // 3 std above.

            // Get all the points to the left, above the coarse threshold.
            double left = 0.0;
            double right = 0.0;
            for (i = TmMaxIndex; i >= start; i--)
            {
                if (x[i] < Threshold)
                {
                    break;
                }
                left += x[i];
            }
            // After the left scan i sits one below the last accepted index, so RightEnd is the
            // count of accepted left points; e.g. peak at 50 with points 50..46 above threshold
            // and 45 below gives i = 45 and RightEnd = 5.
            int RightEnd = TmMaxIndex - i;
            // Get all the points to the right, above the coarse threshold. Also bounded by as many points as the left hand side integral.
            for (i = TmMaxIndex; i <= System.Math.Min(TmMaxIndex + RightEnd, x.Length - 1); i++)
            {
                if (x[i] < Threshold)
                {
                    break;
                }
                right += x[i];
            }

            //  Stopping point. Might want to make sure this is not zero.
            if (left + right > 0.0)
            {
                // The ratio runs from 0 (all area right of the peak) to 1 (all area left); e.g.
                // left 30 and right 10 give 0.75. The clamps only matter if negative derivative
                // values pull a sum below zero.
                asym = left / (left + right);
                asym = System.Math.Max(asym, 0.0);
                asym = System.Math.Min(asym, 1.0);
            }
            return asym;
        }

        /// <summary>
        /// Makes the mca auto calls.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="output">Output.</param>
        /// <param name="pars">Pars.</param>
        public Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR MakeAutoMutationCalls(System.Collections.ArrayList input, ref System.Collections.ArrayList output, System.Collections.ArrayList pars)
        {
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt autoCalls
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt)output[0];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble mutationScores
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)input[0];

            int threshold = (int)pars[0];

            for (int colorIndex = 1; colorIndex < m_iNumColors; colorIndex++)
            {
                Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble curMutationData = mutationScores.m_data[colorIndex];
                if (null == autoCalls.m_data[colorIndex])
                {
                    autoCalls.m_data[colorIndex] = new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DInt(curMutationData.Dim);
                    autoCalls.m_data[colorIndex].Init();
                }
            }

            for (int colorIndex = 1; colorIndex < m_iNumColors; colorIndex++)
            {
                for (int j = 0; j < m_iNumYWells; j++)
                {
                    for (int i = 0; i < m_iNumXWells; i++)
                    {
                        // A score equal to the threshold counts as positive. Scores of 999 for
                        // no-data chambers are at or above any threshold up to 999, so they are
                        // called positive too.
                        if (mutationScores.m_data[colorIndex].m_data[i, j] >= threshold)
                        {
                            autoCalls.m_data[colorIndex].m_data[i, j] = 1; // Positive
                        }
                        else
                        {
                            autoCalls.m_data[colorIndex].m_data[i, j] = 0; // Negative
                        }
                    } //  for i.
                } // for j.
            } // for color index.
            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.NoError;

        }

        /// <summary>
        /// Calculates the derivative.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="output">Output.</param>
        /// <param name="pars">Pars.</param>
        public Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR CalculateDerivative(System.Collections.ArrayList input, ref System.Collections.ArrayList output, System.Collections.ArrayList pars)
        {
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble MeltingCurves             // input  
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble)input[0];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DString wellStatus              // input
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DString)input[1];

            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble drv                  // output
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble)output[0];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble darange                  // output
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble)output[1];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble INTrange                  // output
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble)output[2];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble smoothed_curves             // output
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble)output[3];

            // Defintions of parameters and defaults.
            double Span = 0.5;   // essentially a smoothing parameter
            int Passes = 2;   // essentially a smoothing parameter
            int dlocal;              // derivative peak exclusion window size
            double RangePercent = 3;     // NTC 
            bool removeBaseline = false;

            // Read parameters.
            try { Span = (double)pars[0]; }
            catch { Span = 0.5; }

            try { int TempLimit = (int)pars[1]; }
            catch { }

            try { Passes = (int)pars[2]; }
            catch { Passes = 2; }

            // The value is unboxed as int, so a boxed double in this slot throws and the default
            // 3.0 is used instead.
            try { RangePercent = (int)pars[3]; }
            catch { RangePercent = 3.0; }

            try { removeBaseline = (bool)pars[4]; }
            catch { removeBaseline = false; }

            // Relax derivative window size if needed.
            double Inc = 0.0;
            double max = 0.0;
            double min = 0.0;
            m_chipRun.GetMeltingTemperatureRange(ref max, ref min, ref Inc);
            // The span in degrees converted to samples on both sides and rounded; e.g. Span 0.5
            // and Inc 0.25 give 4.
            int TempRange = (int)(Span / Inc * 2 + 0.5);
            double TempInc = Span / Inc;
            // The exclusion window is RangePercent/2 degrees in samples, rounded, but at least 2
            // and at most half the sample count; e.g. RangePercent 3 and Inc 0.5 give 3.
            int IntTempInc = dlocal = System.Math.Min(System.Math.Max((int)(RangePercent / 2 / Inc + 0.5), 2), m_iNumShoots / 2);
            int TempSpan1 = 1;
            int TempArrayDepth = Passes;

            // Store the interval index of the dominant peak in each curve.
            // Declare range vectors here.
            TmAlgorithm tmAlgo
                = new TmAlgorithm(this.m_chipRun, this.m_chiprunWrapper, this.m_fw, this.m_iNumShoots,
                                    this.m_iNumColors, this.m_iNumXWells, this.m_iNumYWells, min, max,
                                    Inc, removeBaseline, IsGenotypingDiploidUnlabeledProbeMethod(), IsTmAnalysisType());

            // Choose the tm algorithm.
            tmAlgo.Initialize(TempRange, TempInc, TempSpan1, TempArrayDepth, ref dlocal, ref IntTempInc);

            // Process input curves. Interpolate and smooth curves, then calculate first derivatives.
            bool isGenotypingDipSNPHomHetNegativeChipFlow = IsStandardHierarchicalClusteringMethod();
            int imageIndexFromInlet = -1; // Inlet Index.
            bool[] mappedDirtyFlags = null;
            // Dirty flags and the inlet image index are only looked up outside Tm analysis and the
            // hierarchical-clustering flow; otherwise -1 and null are passed on.
            if (!IsTmAnalysisType() && !isGenotypingDipSNPHomHetNegativeChipFlow)
            {
                int selectedAttributeIndex = GetSelectedAttributeIndex();
                imageIndexFromInlet = GetImageIndexFromReagentInletIndex(selectedAttributeIndex);
                mappedDirtyFlags = GetMappedDirtyAssayFlagsFromParameterStore();
                // With no dirty-assay parameter stored, every one of the m_iNumXWells entries is
                // marked dirty.
                if (null == mappedDirtyFlags)
                {
                    int numWellsInX = this.m_iNumXWells;
                    
                    mappedDirtyFlags = new bool[numWellsInX]; // The array elements all default to false.
                    for (int flagIndex = 0; flagIndex < numWellsInX; ++flagIndex)
                    {
                        mappedDirtyFlags[flagIndex] = true;
                    }
                }
            }

            tmAlgo.CalculateDerivative(imageIndexFromInlet,
                mappedDirtyFlags,
                MeltingCurves, wellStatus,
                drv, smoothed_curves, darange, INTrange);

            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.NoError;
        }

        /// <summary>
        /// Extracts Dirty Assay Flags as Mapped using the ParameterStore
        /// and the ReagentInlet to ImageIndex Mapping.
        /// 
        /// Note: Use this API only for SNP/Duplex analysis types.
        /// </summary>
        /// <returns>Assay Dirty Flags.</returns>
        private bool[] GetMappedDirtyAssayFlagsFromParameterStore()
        {
            // Locals.
            Pelmemex.VelnoRia.Common.IParameterStore paramStore = this.m_chipRun;
            if (null == paramStore)
            {
                return null;
            }
            
            Pelmemex.VelnoRia.Common.Parameter dirtyAssaysParameter = paramStore.Params[Pelmemex.VelnoRia.Common.BaseParameters.RP_DirtyAssays];
            if (null == dirtyAssaysParameter)
            {
                return null;
            }
            
            // The array is sized by the number of selection values but written at the mapped image
            // index, so the mapping must stay within 0..Count-1; a failed mapping returns -1 and
            // cannot be used as an index.
            bool[] localMappedDirtyFlags = new bool[dirtyAssaysParameter.SelectionValues.Count];
            for (int flagIndex = 0; flagIndex < dirtyAssaysParameter.SelectionValues.Count; ++flagIndex)
            {
                int imageIndex = GetImageIndexFromReagentInletIndex(flagIndex);
                if (0 > imageIndex)
                {
                    continue;
                }
                localMappedDirtyFlags[imageIndex] = (bool)dirtyAssaysParameter.SelectionValues[flagIndex];
            }            

            return localMappedDirtyFlags;
        }

        /// <summary>
        /// Returns the corresponding ImageIndex for a given ReagentInletIndex.        
        /// </summary>
        /// <param name="inletIndex">Reagent Inlet Index.</param>
        /// <returns>Studied Image Index.</returns>
        private int GetImageIndexFromReagentInletIndex(int inletIndex)
        {
            int studiedColorIndex = -1;
            int studiedDyeIndex = -1;
            // Negative inlet indices return -1 without querying the chip run.
            if (-1 >= inletIndex)
            {                
                return -1;
            }

            // 1-based.
            if (false == m_fw.m_chipRun.ChamberInletIndexToImageIndex(1, inletIndex + 1, out studiedColorIndex, out studiedDyeIndex))
            {
                // Problem.
                return -1;
            }

            // Whether the image index is the dye index or the color index depends on whether
            // assays are laid out as columns.
            if (false == IsAssayAsColumn())
            {
                return studiedDyeIndex;
            }
            else
            {
                return studiedColorIndex;
            }               
        }

        /// <summary>
        /// Checks if the chip-run test type is Tm.
        /// </summary>
        private bool IsTmAnalysisType()
        {
            Pelmemex.VelnoRia.DataModel.MeltingCurveAppData meltingCurveData
            = this.m_chipRun.ApplicationData as Pelmemex.VelnoRia.DataModel.MeltingCurveAppData;

            if (null != meltingCurveData)
            {
                Pelmemex.VelnoRia.DataModel.MeltingCurveAnalysis meltingCurveAnalysis = meltingCurveData.GetAnalysisObject();

                if (null != meltingCurveAnalysis)
                {
                    if (Pelmemex.VelnoRia.DataModel.MeltingCurveAnalysisType.Tm == meltingCurveAnalysis.AnalysisType)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool IsTmAnalysisDualPeaks()
        {
            Pelmemex.VelnoRia.DataModel.MeltingCurveAppData meltingCurveData
            = this.m_chipRun.ApplicationData as Pelmemex.VelnoRia.DataModel.MeltingCurveAppData;

            if (null != meltingCurveData)
            {
                Pelmemex.VelnoRia.DataModel.MeltingCurveAnalysis meltingCurveAnalysis = meltingCurveData.GetAnalysisObject();
                Pelmemex.VelnoRia.DataModel.MeltingCurveTMAnalysis meltingCurveTMAnalysis = meltingCurveAnalysis as Pelmemex.VelnoRia.DataModel.MeltingCurveTMAnalysis;


                if (null != meltingCurveAnalysis)
                {
                    if (Pelmemex.VelnoRia.DataModel.MeltingCurveAnalysisType.Tm == meltingCurveAnalysis.AnalysisType)
                    {
                        // Dual peaks needs both a Tm analysis type and NumberOfPeaks equal to 2.
                        if (meltingCurveTMAnalysis.NumberOfPeaks == 2)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            return false;
        }

        private bool IsGenotypingDiploidUnlabeledProbeMethod()
        {
            Pelmemex.VelnoRia.DataModel.MeltingCurveAppData meltingCurveData
            = this.m_chipRun.ApplicationData as Pelmemex.VelnoRia.DataModel.MeltingCurveAppData;
            if (null != meltingCurveData)
            {
                Pelmemex.VelnoRia.DataModel.MeltingCurveAnalysis meltingCurveAnalysis = meltingCurveData.GetAnalysisObject();
                if (null != meltingCurveAnalysis)
                {
                    if (Pelmemex.VelnoRia.DataModel.MeltingCurveAnalysisType.GenotypingDiploid == meltingCurveAnalysis.AnalysisType)
                    {
                        Pelmemex.VelnoRia.DataModel.MeltingCurveGenotypingDiploidAnalysis diploidTestType =
                        meltingCurveAnalysis as Pelmemex.VelnoRia.DataModel.MeltingCurveGenotypingDiploidAnalysis;
                        if (null != diploidTestType)
                        {
                            if (Pelmemex.VelnoRia.DataModel.MeltingCurveGenotypingAnalysisMethod.UnlabeledProbe
                                == diploidTestType.MeltingCurveGenotypingAnalysisMethod)
                            {
                                // Only the unlabeled-probe diploid method returns false; every
                                // other case, including missing analysis data, returns true.
                                return false;
                            }
                        }
                    }
                }
            }

            // Default.
            return true;
        }

        /// <summary>
        /// Subtract the linearly interpolated baseline from the 
        /// whole melting curve.
        /// </summary>
        /// <param name="x">X.</param>
        /// <param name="a">Start index.</param>
        /// <param name="b">End index.</param>
        /// <param name="c">Value.</param>
        /// <param name="d">Value.</param>
        public void RemoveBaselineMeltingCurveLinear(ref double[] x, int a, int b, int c, int d)
        {
            // Average the first part of melt curve below NTC.
            int from = c;
            int End = a;
            // If c is past a the leading average starts at index 0 instead, so the average always
            // covers c..a or 0..a.
            if (from > End)
            {
                from = 0;
            }
            double sumStart = 0;
            double Avg_Start;

            if (End >= from)
            {
                for (int i = from; i <= End; i++)
                {
                    sumStart += x[i];
                }
            }
            else
            {
                return;
            }
            // The divisor is the inclusive count of samples, e.g. indices 2..6 give 5.
            Avg_Start = sumStart / (End - from + 1);

            from = b;
            End = x.Length - d;
            // If b is past x.Length - d the trailing average runs to the last sample instead.
            if (from > End)
            {
                End = x.Length - 1;
            }

            double sumEnd = 0;
            double Avg_End;
            if (End >= from)
            {
                for (int i = from; i <= End; i++)
                {
                    sumEnd += x[i];
                }
            }
            else
            {
                return;
            }
            Avg_End = sumEnd / (End - from + 1);

            double min = 1e+49;
            // The boundary samples are read from this copy because x is overwritten in place as
            // the loop advances.
            double[] prevx = new double[x.Length];
            System.Array.Copy(x, prevx, x.Length);

            for (int i = 0; i < x.Length; i++)
            {

                // Samples before c and after x.Length - d are a blend of a quarter of their own
                // value and the boundary sample, minus the end average, rather than a pure
                // baseline subtraction.
                if (i < c)
                {
                    x[i] = x[i] * 0.25
                        + prevx[c] * FRACTION_OF_CHIPRUN_VS_DATABASE_TIME
                        - Avg_Start;
                }
                else if (i > x.Length - d)
                {
                    x[i] = x[i] * 0.25
                        + prevx[x.Length - d] * FRACTION_OF_CHIPRUN_VS_DATABASE_TIME
                        - Avg_End;
                }
                else
                {
                    if (i < a)
                    {
                        x[i] -= Avg_Start;
                    }
                    else if (i > b)
                    {
                        x[i] -= Avg_End;
                    }
                    else
                    {
                        double end1 = Avg_Start;
                        double end2 = Avg_End;

                        // Interpolate between the ends - just with straight chords. Floating pt.
                        double baseline = ((i - a) * (end2) + (b - i) * end1) / (b - a);
                        x[i] -= baseline;

                    }
                } // end if i.

                // Record Minima for the shift in the end.
                if (x[i] < min)
                {
                    min = x[i];
                }
            } // end for i.

            // Shift entire vector up by min in case of negative values. This can happen - especially at the ends.
            for (int i = 0; i < x.Length; i++)
            {
                // Subtracting the minimum makes the smallest value exactly 0 and everything else
                // non-negative.
                x[i] -= min;
            }
        }

        /// <summary>
        /// Normal Linear Line fitting.
        /// </summary>
        /// <param name="x">X.</param>
        /// <param name="y">Y.</param>
        /// <param name="m">M.</param>
        /// <param name="b">B.</param>
        public void LineFitting(double[] x, double[] y, out double m, out double b)
        {
            // Initialize m and b.
            m = 0.0;
            b = 0.0;

            // Declare intermediate variables.
            double sumOfXCoord = 0.0;
            double sumOfYCoord = 0.0;
            double sumOfXCoordSquared = 0.0;
            double sumOfYCoordSquared = 0.0;
            double sumOfXYCoordProduct = 0.0;
            double n = x.Length;

            // Calculate intermediate values.
            for (int i = 0; i < x.Length; i++)
            {
                sumOfXCoord = sumOfXCoord + x[i];
                sumOfYCoord = sumOfYCoord + y[i];
                sumOfXCoordSquared = sumOfXCoordSquared + x[i] * x[i];
                sumOfYCoordSquared = sumOfYCoordSquared + y[i] * y[i];
                sumOfXYCoordProduct = sumOfXYCoordProduct + x[i] * y[i];
            }

            // Precompute denominator for calculating slope and intercept.
            double denominator = n * sumOfXCoordSquared - sumOfXCoord * sumOfXCoord;

            // A zero denominator means fewer than two distinct x values; m and b then stay 0.
            if (0.0 != denominator)
            {
                // Calculate slope 'm'.
                m = (n * sumOfXYCoordProduct - sumOfXCoord * sumOfYCoord) / denominator;

                // Calculate intercept 'b'.
                b = (sumOfXCoordSquared * sumOfYCoord - sumOfXCoord * sumOfXYCoordProduct) / denominator;
            }
        }

        /// <summary>
        /// Calculates the Tms.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="output">Output.</param>
        /// <param name="pars">Pars.</param>
        public Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR CalculateTm(System.Collections.ArrayList input, ref System.Collections.ArrayList output, System.Collections.ArrayList pars)
        {
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble derivative               // input
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble)input[0];

            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble tms                      // output
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)output[0];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble tms2                     // output
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)output[1];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt ClusteringLabels            // output
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt)output[2];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble callConfidences          // output
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)output[3];


            // Read parameters.
            int sensitivity = 3;
            int sensitivityRange = 4;

            double trough = 65.0;
            double trough2 = 90.0;

            if (null != pars && 1 < pars.Count)
            {
                sensitivity = (int)pars[0];
                // The peak-distance range is never below 4 degrees; both parameters are only read
                // when at least two are supplied, else the defaults 3 and 4 stand.
                sensitivityRange = System.Math.Max(4, (int)pars[1]);
            }

            // Default initialisation.
            for (int i = 1; i < m_iNumColors; i++)
            {
                // NOTE: The multi-dimension derivative indexers/accessors are transposed.
                Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble deriv = derivative.m_data[0, i];
                if (null == tms.m_data[i])
                {
                    tms.m_data[i] =
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(deriv.Dim);
                    tms.m_data[i].Init();
                }
                if (null == tms2.m_data[i])
                {
                    tms2.m_data[i] =
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(deriv.Dim);
                    tms2.m_data[i].Init();
                }
                if (null == ClusteringLabels.m_data[i])
                {
                    ClusteringLabels.m_data[i] =
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DInt(deriv.Dim);
                    ClusteringLabels.m_data[i].Init();
                }
                if (null == callConfidences.m_data[i])
                {
                    callConfidences.m_data[i] =
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(deriv.Dim);
                    callConfidences.m_data[i].Init();
                }
            }

            bool dualPeaks = IsTmAnalysisDualPeaks();

            // Loop through dyes and Determine TMs.
            for (int colorIndex = 1; colorIndex < m_iNumColors; colorIndex++)
            {
                double dInc = 0.0;
                double dMax = 0.0;
                double dMin = 0.0;
                m_chipRun.GetMeltingTemperatureRange(ref dMax, ref dMin, ref dInc);
                // trough and trough2 are passed by ref and not reset per dye, so each dye's range
                // call starts from the previous dye's result.
                m_fw.MeltingTMRange(colorIndex, ref trough, ref trough2);

                // The search start is clamped to the sample range on both sides; the end is only
                // clamped above.
                int dStartSearch = System.Math.Max(0, System.Math.Min(m_iNumShoots - 1, (int)((trough - dMin) / dInc)));
                int dEndSearch = System.Math.Min(m_iNumShoots - 1, (int)((trough2 - dMin) / dInc));
                // Degrees converted to samples with rounding; e.g. range 4 and dInc 0.5 give 8,
                // and oneD gives 2 samples per degree.
                int peakDistance = (int)(sensitivityRange / dInc + 0.5);
                int oneD = (int)(1.0 / dInc + 0.5);

                double dSTD = 0.0;
                CalculateStdForValidatingPeaks(colorIndex, dStartSearch, dEndSearch, peakDistance, oneD, sensitivityRange,
                                    dMin, dInc, derivative, ref dSTD);
                double dSensScaler = 5.0;
                double dSensScaler2 = dSensScaler;
                double dSTD2 = dSTD;
                CalculateTmForSingleOrDualPeaks(dualPeaks,
                    colorIndex, dStartSearch, dEndSearch, peakDistance, oneD, sensitivity, sensitivityRange,
                    dMin, dInc, dSensScaler, dSensScaler2, dSTD, dSTD2,
                    derivative,
                    tms, tms2, ClusteringLabels, callConfidences);
            } //end for color index.       

            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.NoError;
        }


        /// <summary>
        /// Calculates the QPCR Tms.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="output">Output.</param>
        /// <param name="pars">Pars.</param>
        public Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR CalculateQPCRTms(System.Collections.ArrayList input, ref System.Collections.ArrayList output,  System.Collections.ArrayList pars)
        {
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble derivative                 // in
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble)input[0];

            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble tms                        // out
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)output[0];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble tms2                       // out
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)output[1];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble peaks                      // out
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble)output[2];
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DByte peakFinderFlags              // out
                = (Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DByte)output[3];

            // Defaults.
            int sensitivity = 3;
            int sensitivityRange = 4;

            double trough = 65.0;
            double trough2 = 90.0;

            double dPeakScaler = 1.0;

            // Read parameters.
            sensitivity = (int)pars[0];
            sensitivityRange = System.Math.Max(4, (int)pars[1]);
            // Unlike CalculateTm, the parameters here are read unconditionally, so pars must hold
            // at least five entries with an int at 0 and 1 and a double at 4.
            dPeakScaler = (double)pars[4];

            // Determine TMs.
            // Default initialisation.
            for (int i = 1; i < m_iNumColors; i++)
            {
                // NOTE: The multi-dimension derivative indexers/accessors are transposed.
                Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble deriv = derivative.m_data[0, i];
                if (null == tms.m_data[i])
                {
                    tms.m_data[i] =
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(deriv.Dim);
                    tms.m_data[i].Init();
                }
                if (null == tms2.m_data[i])
                {
                    tms2.m_data[i] =
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(deriv.Dim);
                    tms2.m_data[i].Init();
                }
                if (null == peaks.m_data[i])
                {
                    peaks.m_data[i] =
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DDouble(deriv.Dim);
                    peaks.m_data[i].Init();
                }
                if (null == peakFinderFlags.m_data[i])
                {
                    peakFinderFlags.m_data[i] =
                        new Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2DByte(deriv.Dim);
                    peakFinderFlags.m_data[i].Init();
                }
            }

            // Loop through dyes and Determine TMs.
            for (int colorIndex = 1; colorIndex < m_iNumColors; colorIndex++)
            {
                double dInc = 0.0;
                double dMax = 0.0;
                double dMin = 0.0;
                m_chipRun.GetMeltingTemperatureRange(ref dMax, ref dMin, ref dInc);
                m_fw.MeltingTMRange(colorIndex, ref trough, ref trough2);

                int dStartSearch = System.Math.Max(0, System.Math.Min(m_iNumShoots - 1, (int)((trough - dMin) / dInc)));
                int dEndSearch = System.Math.Min(m_iNumShoots - 1, (int)((trough2 - dMin) / dInc));
                int peakDistance = (int)(sensitivityRange / dInc + 0.5);
                int oneD = (int)(1.0 / dInc + 0.5);

                double dSTD = 0.0;
                CalculateStdForValidatingPeaks(colorIndex, dStartSearch, dEndSearch, peakDistance, oneD, sensitivityRange,
                                    dMin, dInc, derivative, ref dSTD);
                
                double dSensScaler = 3.0;
                CalculateQPCRTmsPeaks(colorIndex, dStartSearch, dEndSearch, peakDistance, oneD, sensitivity,
                    sensitivityRange, dMin, dInc, dSensScaler, dSTD, dPeakScaler, derivative, tms, tms2, peaks, peakFinderFlags);
            }

            return Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.NoError;
        }

        private void CalculateStdForValidatingPeaks(int c, int nStartSearch, int nEndSearch, int nPeakDistance, int nOneD, int nSensitivityRange,
            double dMin, double dInc, Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble derivative, ref double dSTD)
        {
            // Calculate STD on working peaks.
            int N_STD = 0;
            // The slots are indexed by N_STD from 1 upward after the summing call increments it,
            // hence the extra entry; the size is the X by Y well count.
            double[] Std = new double[m_iNumXWells * m_iNumYWells + 1];
            double STDsum = 0.0;
            double Std2 = 0.0;

            // Loop through all the wells.
            for (int j = 0; j < m_iNumYWells; j++)
            {
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    // Look for peaks/Tms on derivative curve.
                    double dStartTemperature = -1;
                    double dEndTemperature = -1;
                    if (GetTemperatureRange(c, i, j, out dStartTemperature, out dEndTemperature))
                    {
                        // A per-well temperature range replaces the search bounds for this and all
                        // later wells, since the parameters are not restored.
                        nStartSearch = (int)System.Math.Floor(dStartTemperature);
                        nEndSearch = (int)System.Math.Ceiling(dEndTemperature);
                    }
                    int myStart = nStartSearch;
                    int myEnd = nEndSearch;
                    SumStandardDeviationOnPeak(c, i, j, myStart, myEnd, derivative, nPeakDistance, nOneD, nSensitivityRange,
                         ref STDsum, ref N_STD, ref Std2);
                    // Only a positive per-well value is stored; Std2 is passed by ref and not
                    // reset, so a well that adds nothing can leave the previous well's value.
                    if (Std2 > 0.0)
                    {
                        Std[N_STD] = Std2;
                    }
                } // end for i.
            } // end for j.

            dSTD = 0.0;
            if (N_STD > 0)
            {
                // A first mean is used only to drop outliers at or above three times it; the final
                // value averages the rest.
                dSTD = STDsum / N_STD;

                // Filter out 3 std STDs.

                double dSTDsum = 0.0;
                int dSTDnum = 0;
                for (int i = 1; i <= N_STD; i++)
                {
                    if (Std[i] < 3.0 * dSTD)
                    {
                        dSTDsum += Std[i];
                        dSTDnum++;
                    }
                }
                // If every stored value is filtered out dSTDnum is 0 and the result is NaN.
                dSTD = (dSTDsum / dSTDnum);
            } // end if N_STD.
        }

        // Calculate Tm for both Peaks, In case of single Peak if dualPeaks false  dSensScaler2 and dSTD2 will not be considered.
        private void CalculateTmForSingleOrDualPeaks(bool dualPeaks, int c, 
            double dStartSearch, double dEndSearch,
            int nPeakDistance, int nOneD, int nSensitivity, int nSensitivityRange,
            double dMin, double dInc, double dSensScaler, double dSensScaler2, double dSTD, double dSTD2,
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C2D2DDouble derivative,
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble tms, Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble tms2,
            Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DInt clusteringLabels, Pelmemex.VelnoRia.DataModel.AnalysisDataType.C1D2DDouble callConfidences)
        {
            // Start with single or composite depending on the mode.
            // Added to support splitting of Composite signals.
            for (int j = 0; j < m_iNumYWells; j++)
            {
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    // Look for peaks/Tms on derivative curve.
                    double dStartTemperature = -1;
                    double dEndTemperature = -1;
                    if (GetTemperatureRange(c, i, j, out dStartTemperature, out dEndTemperature))
                    {
                        // As above, a per-well range carries over to later wells that have none.
                        dStartSearch = dStartTemperature;
                        dEndSearch = dEndTemperature;
                    }

                    double SensScaler = GetPeakThreshold(c, i, j);

                    // -4 here marks that the per-chamber computation ran, so a later pass can tell
                    // computed chambers apart.
                    clusteringLabels.m_data[c].m_data[i, j] = -4;// init clustering label so we can tell a computation happened in FW.

                    // -4 is for default but in Standard Gno it means different.so like to have a two pass approach.
                    if (!dualPeaks)
                    {
                        // Determine Tms and categorise and get confidences.
                        int sTemp = (int)System.Math.Floor(dStartSearch);
                        int eTemp = (int)System.Math.Ceiling(dEndSearch);
                        SetMeltingTemperature(c, i, j, sTemp, eTemp, dStartSearch, dEndSearch, SensScaler,
                                derivative, tms, clusteringLabels, callConfidences, nPeakDistance, nOneD, nSensitivity, nSensitivityRange,
                                dSensScaler, dInc, dSTD, true);
                        // In single-peak mode the second Tm is always 999, the no-Tm marker.
                        tms2.m_data[c].m_data[i, j] = 999.0;
                    }
                    else
                    {
                        double dTemperatureDivide = GetTemperatureDivide(c, i, j);
                        // The divide temperature is truncated to a sample index and clamped to
                        // 0..m_iNumShoots-1; the first peak is searched up to it and the second
                        // from it.
                        double mid = (int)((dTemperatureDivide - dMin) / dInc);
                        mid = System.Math.Max(0.0, mid);
                        mid = System.Math.Min(mid, (double)(m_iNumShoots - 1));

                        // First Tm.
                        int sTemp = (int)System.Math.Floor(dStartSearch);
                        int eTemp = (int)System.Math.Ceiling(mid);

                        // Determine Tms and categorise and get confidences.
                        SetMeltingTemperature(c, i, j, sTemp, eTemp, dMin, dTemperatureDivide, SensScaler,
                            derivative, tms, clusteringLabels, callConfidences, nPeakDistance, nOneD, nSensitivity, nSensitivityRange,
                                dSensScaler, dInc, dSTD, true);

                        // Second Tm.
                        sTemp = (int)System.Math.Floor(mid);
                        eTemp = (int)System.Math.Ceiling(dEndSearch);
                        // The second search's upper temperature is the end of the sampled range,
                        // dMin plus dInc times the sample count.
                        SetMeltingTemperature(c, i, j, sTemp, eTemp, dTemperatureDivide, dMin + dInc * m_iNumShoots, SensScaler,
                            derivative, tms2, clusteringLabels, callConfidences, nPeakDistance, nOneD, nSensitivity, nSensitivityRange,
                                dSensScaler2, dInc, dSTD2, true);
                    }
                }
            }
        }

    }
}

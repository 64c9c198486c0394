/*
 * Clusters melting-curve derivative data for each assay and colour into call labels and
 * confidences, turns numeric calls into their label strings, and counts call statistics per assay
 * or per block. The clustering path reads two chip-run parameters once. It then takes each assay's
 * chambers through three passes that must visit them in the same order: one selects curves, one
 * copies their derivative windows, one writes results back. Results gather in local arrays that
 * start as sentinels, and only entries that were written reach the caller's outputs. All
 * per-colour outputs start at colour index 1, and every method reads the shared well counts
 * `m_iNumColors`, `m_iNumXWells` and `m_iNumYWells`.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        #region Public Methods

        /// <summary>
        /// Perform clustering of diploid assays.
        /// </summary>
        /// <param name="derivative"></param>
        /// <param name="tmValues"></param>
        /// <param name="manualCalls"></param>
        /// <param name="sampleType"></param>
        /// <param name="assayRange2DLowerBound"></param>
        /// <param name="assayRange2DUpperBound"></param>
        /// <param name="clusteringLabels"></param>
        /// <param name="callConfidences"></param>
        /// <returns></returns>
        private eAnalysisERROR MCA_Genotyping_Diploid_Clustering(C2D2DDouble derivative, C1D2DDouble tmValues,
            C1D2DInt manualCalls, C2DString sampleType, C2DDouble assayRange2DLowerBound, C2DDouble assayRange2DUpperBound,
            ref C1D2DInt clusteringLabels, ref C1D2DDouble callConfidences)
        {
            // get the TM range
            double highestThreshold = 0;
            double highestTM = 0, lowestTM = 0;
            m_chipRun.GetMeltingTemperatureRange(ref lowestTM, ref highestTM, ref highestThreshold);

            // Read once before the colour loop. A missing run, missing framework data, unprocessed
            // data or an absent parameter all yield false, which selects the Bayesian path.
            bool standardAgglomerativeHierarchicalClustering = IsStandardHierarchicalClusteringMethod();
            // -1 means no per-assay attribute filter. The filter below applies only on the
            // Bayesian path and only when this index is not -1.
            int indexSelectedAttributeInXslt = GetSelectedAttributeIndex();

            // create local labels and confidences that are thread safe
            var localClusteringLabels = new int[m_iNumColors, m_iNumXWells, m_iNumYWells];
            // These arrays are indexed [colour, x, y] like the outputs. They are merged into
            // `clusteringLabels` and `callConfidences` only after every colour and assay has run.
            var localCallConfidences = new double[m_iNumColors, m_iNumXWells, m_iNumYWells];
            for (int color = 0; color < m_iNumColors; color++)
            {
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    for (int j = 0; j < m_iNumYWells; j++)
                    {
                        // int.MinValue and NaN mark chambers never written by clustering. The
                        // copy-back at the end skips them, so the caller's existing values stay in
                        // place.
                        localClusteringLabels[color, i, j] = int.MinValue;
                        localCallConfidences[color, i, j] = double.NaN;
                    }
                }
            }

            // Sizes the per-assay selection mask. Each assay's chamber iterator must yield no more
            // than this many points, or `runCurveAlgorithm[cntr]` goes out of range.
            int numCurves = ChipAssaysIterator.NumberOfSamplesPerAssay;

            // loop through all colors for the entire snp chip
            for (int color = 1; color < m_iNumColors; color++)
            {
                #region foreach loop
                // `snp` is the assay's image index. It selects the assay's temperature bounds and
                // its attribute filter entry. The lambda returns false for assays it skips and
                // true once it has tried clustering.
                ForEachAssay((int snp, AssayChambersIterator assayChambersIterator) =>
                {
                    if (!standardAgglomerativeHierarchicalClustering && indexSelectedAttributeInXslt != -1)
                    {
                        // check if the chip attributes have filtered this assay
                        int assayIndex = GetReagentIndexFromImageIndex(snp);
                        // The assay is skipped, leaving its chambers at the sentinels, when there
                        // is no run or when its entry in the selected attribute's
                        // `SelectionValues` is false. That entry is looked up by reagent index,
                        // not by image index.
                        if (m_chipRun is null || m_chipRun.Params[BaseParameters.SelectedAttributeValueArray].SelectionValues[assayIndex] is false)
                            return false;
                    }

                    // The bounds are cast to int, which truncates: a lower bound of 40.7 becomes
                    // 40. The window is inclusive at both ends, so the upper bound must not be
                    // below the lower bound.
                    int localLowestThreshold = (int)assayRange2DLowerBound.m_data[color, snp];
                    int localHighestThreshold = (int)assayRange2DUpperBound.m_data[color, snp];

                    // extract the data from the derivative and place them into the vector to prepare for the clustering algorithm

                    // first check if each of the curves should be clustered or not.
                    //Example: if the curve has been manually called with -3 "Call Failed" or has a sample type of 2 "NTC"  --> no clustering
                    var runCurveAlgorithm = new bool[numCurves];
                    // `cntr` is the chamber's position in iteration order. It indexes
                    // `runCurveAlgorithm` in all three passes.
                    int cntr = 0;

                    int numCurvesToRunAlgorithm = 0;
                    // First pass: mark which chambers take part and count them. The count decides
                    // the row count of the clustering input.
                    foreach (Point t in assayChambersIterator)
                    {
                        int i = t.X;
                        int j = t.Y;

                        // A chamber is clustered only if its manual call for this colour is not
                        // INVALID and its sample type string differs from the NTC enum name.
                        // Either condition alone excludes it.
                        if ((manualCalls.m_data[color].m_data[i, j] != (int)MeltingCurveCallDefinition
                            .INVALID && sampleType.m_data[i, j] != eDNASampleType.NTC.ToString()))
                        {
                            runCurveAlgorithm[cntr] = true;
                            numCurvesToRunAlgorithm++;
                        }
                        else
                        {
                            runCurveAlgorithm[cntr] = false;
                        }

                        cntr++;
                    }

                    // No eligible curve means nothing to cluster. Every chamber of this assay
                    // keeps its sentinel, so its outputs are left unchanged.
                    if (numCurvesToRunAlgorithm == 0)
                    {
                        return false;
                    }

                    // One row per eligible curve, packed with no gaps. Row r is the r-th eligible
                    // chamber in iteration order, which is what `newCntr` tracks.
                    var derivativeDataForClusteringAlgorithmSimple = new double[numCurvesToRunAlgorithm][];

                    cntr = 0;
                    int newCntr = 0;

                    // Second pass over the same iterator. It relies on the same chamber order as
                    // the first pass, so `runCurveAlgorithm[cntr]` refers to the same chamber.
                    foreach (Point assayPoint in assayChambersIterator)
                    {
                        int i = assayPoint.X;
                        int j = assayPoint.Y;

                        if (runCurveAlgorithm[cntr])
                        {
                            // Row length is the inclusive window width: bounds 40 and 59 give 59 -
                            // 40 + 1 = 20 samples.
                            derivativeDataForClusteringAlgorithmSimple[newCntr] =
                                new double[localHighestThreshold - localLowestThreshold + 1];
                            for (int k = localLowestThreshold; k <= localHighestThreshold; k++)
                            {
                                // The derivative is indexed by temperature step and colour first,
                                // then by chamber. Step k lands at offset k - lower bound, so step
                                // 40 goes to slot 0.
                                derivativeDataForClusteringAlgorithmSimple[newCntr][k - localLowestThreshold] =
                                    derivative.m_data[k, color].m_data[i, j];
                            }

                            newCntr++;
                        }

                        cntr++;
                    }

                    // Each clustering routine gets arrays already sized to the eligible curves.
                    // Entries it does not assign keep -1 and 0.
                    int[] labels = new int[numCurvesToRunAlgorithm];           // initialize the output 
                    double[] confidences = new double[numCurvesToRunAlgorithm];     // initialize the output
                    for (newCntr = 0; newCntr < numCurvesToRunAlgorithm; newCntr++)
                    {
                        labels[newCntr] = -1;   // no clusters so far
                        confidences[newCntr] = 0;     // zero confidence
                    }

                    // 3 is the value passed in by reference to the Bayesian routine. The bottom-up
                    // routine assigns it through its out parameter.
                    int numClustersFound = 3;

                    bool clusteringSucceeded = false;
                    // The same 0.9 threshold is passed to both bottom-up calls, whether bottom-up
                    // is configured or used as the fallback.
                    double clusteringPFalseThreshold = 0.9;

                    if (standardAgglomerativeHierarchicalClustering)
                    {
                        clusteringSucceeded = Clustering.CurveBottomUpClustering(
                            derivativeDataForClusteringAlgorithmSimple, ref labels, ref confidences,
                            out numClustersFound, clusteringPFalseThreshold);
                    }
                    else
                    {
                        // On this path the Bayesian method is tried first. If it returns false,
                        // bottom-up clustering runs on the same data, with the same label and
                        // confidence arrays passed by reference.
                        clusteringSucceeded = BayesianHierarchicalClustering(
                            derivativeDataForClusteringAlgorithmSimple, ref labels, ref confidences,
                            ref numClustersFound);

                        if (!clusteringSucceeded)
                        {
                            clusteringSucceeded = Clustering.CurveBottomUpClustering(
                            derivativeDataForClusteringAlgorithmSimple, ref labels, ref confidences,
                            out numClustersFound, clusteringPFalseThreshold);
                        }
                    }

                    // If both routines fail, or the only routine fails, nothing is written for
                    // this assay. Its chambers keep their sentinels and the caller's outputs stay
                    // as they were.
                    if (clusteringSucceeded)
                    {
                        // save clustering results
                        cntr = 0;
                        newCntr = 0;
                        // Third pass in the same chamber order. `newCntr` walks the packed result
                        // arrays while `cntr` walks all chambers of the assay.
                        foreach (Point t in assayChambersIterator)
                        {
                            int i = t.X;
                            int j = t.Y;
                            if (runCurveAlgorithm[cntr])
                            {
                                // The label and confidence of the r-th eligible curve go back to
                                // that curve's chamber for this colour.
                                localClusteringLabels[color, i, j] = labels[newCntr];
                                localCallConfidences[color, i, j] = confidences[newCntr];
                                newCntr++;
                            }
                            else
                            {
                                // Excluded chambers get fixed results: NTC samples get label -2
                                // with confidence 100. The rest, those excluded by a manual
                                // INVALID call, get label -1 with confidence 0.
                                if (sampleType.m_data[i, j] == eDNASampleType.NTC.ToString())
                                {
                                    localClusteringLabels[color, i, j] = -2;
                                    localCallConfidences[color, i, j] = 100;
                                }
                                else
                                {
                                    localClusteringLabels[color, i, j] = -1;
                                    localCallConfidences[color, i, j] = 0;
                                }
                            }

                            cntr++;
                        }
                    }

                    // True is returned even when clustering failed; skipped assays return false.
                    return true;
                });
                #endregion
            }   // end of for loop

            // assign the local clustering results to the outputs
            for (int color = 1; color < m_iNumColors; color++)
            {
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    for (int j = 0; j < m_iNumYWells; j++)
                    {
                        // Only entries written above reach the output; int.MinValue marks
                        // untouched chambers. Colour 0 is not copied, because this loop starts at
                        // 1.
                        if (localClusteringLabels[color, i, j] > int.MinValue)
                        {
                            clusteringLabels.m_data[color].m_data[i, j] = localClusteringLabels[color, i, j];
                        }

                        // Confidence is checked on its own against NaN, separately from the label.
                        if (!double.IsNaN(localCallConfidences[color, i, j]))
                        {
                            callConfidences.m_data[color].m_data[i, j] = localCallConfidences[color, i, j];
                        }
                    }
                }
            }   // end of for loop

            // This method returns ANALYSIS_OK on every path that completes; clustering failures
            // show only as unchanged output entries.
            return eAnalysisERROR.ANALYSIS_OK;
        }


        /// <summary>
        /// check what is the value of "HierarchicalClusteringMethod" in chip.xslt.
        /// 0 = Standard Agglomerative Hierarchical Clustering
        /// 1 = Bayesian Hierarchical Clustering
        /// </summary>
        /// <returns></returns>
        private bool IsStandardHierarchicalClusteringMethod()
        {
            // With no run or no framework, false is returned. The caller then takes the Bayesian
            // path.
            if(m_chipRun is null || m_fw is null)
                return false;
            // Data not yet processed also gives false. The parameter is read only after
            // processing.
            if (m_fw != null && !m_fw.DataProcessed)
            {
                return false;
            }
            var hierarchicalClusteringAttribute =
                    m_chipRun?.Params["HierarchicalClusteringMethod"];
            if (hierarchicalClusteringAttribute is null)
                return false;

            // Only an integer value of 0 selects standard bottom-up clustering. Any other value
            // selects the Bayesian method.
            return hierarchicalClusteringAttribute.IntValue == 0;
        }

        /// <summary>
        /// Get the selected attribute value index which is different
        /// for each assay
        /// </summary>
        /// <returns></returns>
        private int GetSelectedAttributeIndex()
        {
            // -1 is the "no filter" value the clustering method tests for. It is returned for a
            // missing run or framework, unprocessed data, or an absent parameter.
            if (m_chipRun is null || m_fw is null)
                return -1;
            if (m_fw != null && !m_fw.DataProcessed)
            {
                return -1;
            }
            var selectedAttributeIndex =
                    m_chipRun?.Params["SelectedAttributeIndex"];
            if (selectedAttributeIndex is null)
                return -1;

            // The parameter's integer value is passed on unchanged. Any value other than -1 turns
            // on the attribute filter in the Bayesian path.
            return selectedAttributeIndex.IntValue;
        }

        /// <summary>
        /// Compute clustering of the specific data under assumption that data are ordered.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="labels"></param>
        /// <param name="confidences"></param>
        /// <param name="numClusters"></param>
        private bool BayesianHierarchicalClustering(double[][] data, ref int[] labels, ref double[] confidences,
            ref int numClusters)
        {
            // `success` starts as true, so after `AdaptData` the algorithm always runs. Each later
            // step runs only if the step before it succeeded.
            bool success = true;

            // Bayesian Hierarchical Clustering
            var bayesianMatrixData = new BayesianHierarchicalClusteringAlgorithm();
            DotNetMatrix.GeneralMatrix matrixData;
            DotNetMatrix.GeneralMatrix matrixCovariances;

            // Convert double[][] into matrixData format for further computation
            bayesianMatrixData.AdaptData(data, out matrixData, out matrixCovariances);
            // `AdaptData` turns the jagged rows into a data matrix and a covariance matrix. Both
            // are used by `RunAlgorithm`.
            if (success)
                success = bayesianMatrixData.RunAlgorithm(matrixData, matrixCovariances, ref numClusters);
            if (success)
                success = bayesianMatrixData.SetResults(ref labels, ref confidences);

            return success;
        }


        /// <summary>
        /// Maps an integer call to its configured label text. "Unknown" is returned when the run's
        /// application data is not melting-curve data, or when the integer is not a defined
        /// `MeltingCurveCallDefinition` value.
        /// </summary>
        private String MeltingCurveEnumCallToString(int enumCall)
        {
            // Access Melting Call Labels
            var mcaApp = m_chipRun.ApplicationData as MeltingCurveAppData;
            string callResult = "Unknown";
            // The `IsDefined` check keeps undefined integers away from `GetCallLabel`. An
            // undefined integer would otherwise be cast to an enum value with no name.
            if (mcaApp != null && Enum.IsDefined(typeof(DataModel.MeltingCurveCallDefinition), enumCall))
                callResult = mcaApp.GetAnalysisObject().CallSetup
                    .GetCallLabel((DataModel.MeltingCurveCallDefinition)enumCall);
            return callResult;
        }

        /// <summary>
        /// Converts the Melting Curve calls into their call labels.
        /// </summary>
        /// <returns></returns>
        public eAnalysisERROR MeltingCurveEnumToSymbolCall(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // variable info
            var enumMeltingCurveFinalCalls = (C1D2DInt)input[0];
            // `output[0]` must already hold a `C1D2DString`. It is filled in place, so the caller
            // sees the labels through its own list.
            var strSymbolMeltingCurveFinalCalls = (C1D2DString)output[0];

            // create memory for output
            for (int color = 1; color < m_iNumColors; color++)
            {
                ArrayList aryList = enumMeltingCurveFinalCalls.m_data[color].Dim;
                // A colour's string array is created only if it is missing, with the dimensions of
                // the matching integer call array. An array that already exists is reused as it
                // is.
                if (strSymbolMeltingCurveFinalCalls.m_data[color] == null)
                {
                    strSymbolMeltingCurveFinalCalls.m_data[color] = new C2DString(aryList);
                    strSymbolMeltingCurveFinalCalls.m_data[color].Init();      // will have blank values for now
                }
            }

            for (int color = 1; color < m_iNumColors; color++)
            {
                for (int i = 0; i < m_iNumXWells; i++)
                {
                    for (int j = 0; j < m_iNumYWells; j++)
                    {
                        // Every chamber of every colour from 1 up is overwritten. `Init` values
                        // left in a fresh array are never seen by the caller.
                        strSymbolMeltingCurveFinalCalls.m_data[color].m_data[i, j] = MeltingCurveEnumCallToString(
                            enumMeltingCurveFinalCalls.m_data[color].m_data[i, j]);
                    }
                }
            }   // end of for loop

            return eAnalysisERROR.ANALYSIS_OK;
        }
        #endregion

        /// <summary>
        /// Calculates the call rate (>= 1 call) for the Melting Curve Assay.
        /// </summary>
        /// <param name="input">Melting Curve final calls at index 0.</param>
        /// <param name="pars">No parameters should be passed to this method.</param>
        /// <param name="output">The call rate will stored to index 0.</param>
        /// <returns></returns>
        public eAnalysisERROR MeltingCurveCallStatistics(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            // Get Input data
            var meltingCurveFinalCalls = (C1D2DInt)input[0];
            // The inputs are final calls at index 0, automatic calls at index 1 and automatic
            // confidences at index 2, all indexed per colour and then by chamber.
            var meltingCurveAutoCalls = (C1D2DInt)input[1];
            var meltingCurveAutoConfidence = (C1D2DDouble)input[2];

            // Create Output data
            var meltingCurveCallRate = (C1D1DDouble)output[0];
            // Index 0 receives the call-rate percentage and index 1 the average confidence, one
            // value per assay or per block.
            var meltingCurveCallConf = (C1D1DDouble)output[1];
            // Enum Call types
            var meltingCurveType1 = (C1D1DInt)output[2];
            // Indexes 2 to 11 count, in order: LowTm, HighTm, MediumTm, PeakTypeA to PeakTypeF,
            // and PeakUndetermined.
            var meltingCurveType2 = (C1D1DInt)output[3];
            var meltingCurveType3 = (C1D1DInt)output[4];
            var meltingCurveType4 = (C1D1DInt)output[5];
            var meltingCurveType5 = (C1D1DInt)output[6];
            var meltingCurveType6 = (C1D1DInt)output[7];
            var meltingCurveType7 = (C1D1DInt)output[8];
            var meltingCurveType8 = (C1D1DInt)output[9];
            var meltingCurveType9 = (C1D1DInt)output[10];
            var meltingCurveType10 = (C1D1DInt)output[11];
            // Special Call Types
            var meltingCurveCallNTC = (C1D1DInt)output[12];
            // Indexes 12 to 14 count NTC, NOCALL and INVALID final calls. These three do not add
            // to the call-rate numerator.
            var meltingCurveCallNoCall = (C1D1DInt)output[13];
            var meltingCurveCallInvalid = (C1D1DInt)output[14];

            int blockCount = m_chipRun.GetBlockCount();

            // This single-dimension size is the block count on DID chips and the assay count
            // otherwise. Each output row holds one slot per block or per assay.
            var aryListOut = new ArrayList();
            int numberOfCurvesPerAssay = 0;
            if (IsDIDChip())
            {
                // On DID chips the expected curve count is the block's chamber grid: 4 × 6
                // chambers per block gives 24.
                numberOfCurvesPerAssay = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X* m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y;
                aryListOut.Add(blockCount);
            }
            else
            {
                numberOfCurvesPerAssay = ChipAssaysIterator.NumberOfSamplesPerAssay;
                int assayCount = ChipAssaysIterator.NumberOfAssays;
                aryListOut.Add(assayCount);
            }

            // Every output array is rebuilt for each colour on every call. The counts below add
            // onto the values `Init` leaves in each entry.
            for (int color = 1; color < m_iNumColors; color++)
            {
                meltingCurveCallRate.m_data[color] = new C1DDouble(aryListOut);
                meltingCurveCallRate.m_data[color].Init();

                meltingCurveCallConf.m_data[color] = new C1DDouble(aryListOut);
                meltingCurveCallConf.m_data[color].Init();

                meltingCurveType1.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType1.m_data[color].Init();

                meltingCurveType2.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType2.m_data[color].Init();

                meltingCurveType3.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType3.m_data[color].Init();

                meltingCurveType4.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType4.m_data[color].Init();

                meltingCurveType5.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType5.m_data[color].Init();

                meltingCurveType6.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType6.m_data[color].Init();

                meltingCurveType7.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType7.m_data[color].Init();

                meltingCurveType8.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType8.m_data[color].Init();

                meltingCurveType9.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType9.m_data[color].Init();

                meltingCurveType10.m_data[color] = new C1DInt(aryListOut);
                meltingCurveType10.m_data[color].Init();

                meltingCurveCallNTC.m_data[color] = new C1DInt(aryListOut);
                meltingCurveCallNTC.m_data[color].Init();

                meltingCurveCallNoCall.m_data[color] = new C1DInt(aryListOut);
                meltingCurveCallNoCall.m_data[color].Init();

                meltingCurveCallInvalid.m_data[color] = new C1DInt(aryListOut);
                meltingCurveCallInvalid.m_data[color].Init();

                if (IsDIDChip())
                {
                    for (int block = 0; block < blockCount; block++)
                    {
                        int iStart = 0, jStart = 0, iEnd = 0, jEnd = 0;
                        // The bounding box is inclusive on both axes, so every chamber from
                        // `iStart` to `iEnd` and from `jStart` to `jEnd` is visited.
                        m_chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(block, ref iStart, ref jStart, ref iEnd, ref jEnd);

                        // `curveNoCall` is the divisor for this block's average confidence. It
                        // counts curves whose automatic call is taken into account, not only
                        // curves with no call.
                        int curveNoCall = 0;

                        for (int ix = iStart; ix <= iEnd; ix++)
                        {
                            for (int jy = jStart; jy <= jEnd; jy++)
                            {
                                // Each of the ten call types raises its own counter and the
                                // call-rate numerator. The chain is exclusive, so a chamber adds
                                // to at most one counter.
                                if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.LowTm)
                                {
                                    meltingCurveType1.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.HighTm)
                                {
                                    meltingCurveType2.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.MediumTm)
                                {
                                    meltingCurveType3.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.PeakTypeA)
                                {
                                    meltingCurveType4.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.PeakTypeB)
                                {
                                    meltingCurveType5.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.PeakTypeC)
                                {
                                    meltingCurveType6.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.PeakTypeD)
                                {
                                    meltingCurveType7.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.PeakTypeE)
                                {
                                    meltingCurveType8.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.PeakTypeF)
                                {
                                    meltingCurveType9.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.PeakUndetermined)
                                {
                                    meltingCurveType10.m_data[color].m_data[block]++;
                                    meltingCurveCallRate.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.NTC)
                                {
                                    // NTC, NOCALL and INVALID raise only their own counters. They
                                    // are left out of the call-rate numerator.
                                    meltingCurveCallNTC.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.NOCALL)
                                {
                                    meltingCurveCallNoCall.m_data[color].m_data[block]++;
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.INVALID)
                                {
                                    meltingCurveCallInvalid.m_data[color].m_data[block]++;
                                }

                                //Avg Confidence
                                if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == meltingCurveAutoCalls.m_data[color].m_data[ix, jy] ||
                                    (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] == (int)MeltingCurveCallDefinition.NOCALL && meltingCurveAutoCalls.m_data[color].m_data[ix, jy] != (int)MeltingCurveCallDefinition.NOCALL))
                                {
                                    // Reached when the final call equals the automatic call, or
                                    // when the final call is NOCALL and the automatic call is not.
                                    // Matching INVALID or NTC calls are skipped.
                                    if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] != (int)MeltingCurveCallDefinition.INVALID && meltingCurveFinalCalls.m_data[color].m_data[ix, jy] != (int)MeltingCurveCallDefinition.NTC)
                                    {
                                        if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] != (int)MeltingCurveCallDefinition.NOCALL)
                                        {
                                            // Only real final calls add confidence. A NOCALL,
                                            // whether matching or overridden, still adds to the
                                            // divisor on the next line and pulls the average down.
                                            meltingCurveCallConf.m_data[color].m_data[block] += meltingCurveAutoConfidence.m_data[color].m_data[ix, jy];
                                        }
                                        curveNoCall++;
                                    }
                                }
                                else if (meltingCurveFinalCalls.m_data[color].m_data[ix, jy] != meltingCurveAutoCalls.m_data[color].m_data[ix, jy]
                                    && meltingCurveAutoCalls.m_data[color].m_data[ix, jy] != (int)MeltingCurveCallDefinition.NOCALL
                                    && meltingCurveAutoCalls.m_data[color].m_data[ix, jy] != (int)MeltingCurveCallDefinition.INVALID
                                    && meltingCurveAutoCalls.m_data[color].m_data[ix, jy] != (int)MeltingCurveCallDefinition.NTC)
                                {
                                    // A final call that overrode a real automatic call adds to the
                                    // divisor only. Its automatic confidence is not added.
                                    curveNoCall++;
                                }
                            }
                        }

                        // NTC and INVALID curves are removed from the expected total: 24 curves
                        // with 2 NTC and 2 INVALID leaves 20.
                        int numOfCurvesToCount = numberOfCurvesPerAssay - meltingCurveCallNTC.m_data[color].m_data[block] - meltingCurveCallInvalid.m_data[color].m_data[block];

                        if (numOfCurvesToCount >= 1)
                        {
                            // The call count is replaced by a percentage. Continuing the example,
                            // 15 called curves out of 20 give 100 * 15 / 20 = 75.
                            meltingCurveCallRate.m_data[color].m_data[block] = 100 * meltingCurveCallRate.m_data[color].m_data[block] / numOfCurvesToCount;
                        }
                        else
                        {
                            // A block that is entirely NTC or INVALID gets a call rate of 0
                            // instead of dividing by zero or a negative number.
                            meltingCurveCallRate.m_data[color].m_data[block] = 0;
                        }

                        if (curveNoCall > 0)
                        {
                            // For example, matching calls with confidences 90, 80 and 70 plus one
                            // curve overridden to NOCALL give 240 / 4 = 60.
                            meltingCurveCallConf.m_data[color].m_data[block] = meltingCurveCallConf.m_data[color].m_data[block] / curveNoCall;
                        }
                        else
                        {
                            meltingCurveCallConf.m_data[color].m_data[block] = 0;
                        }
                    }
                }
                else
                {
                    // The non-DID path applies the same counting rules per assay. It indexes every
                    // output by `snp` and uses the chambers yielded by the assay iterator instead
                    // of a bounding box.
                    ForEachAssay((int snp, AssayChambersIterator assayChambersIterator) =>
                    {
                        // Reset for each assay; it is the divisor for this assay's average
                        // confidence.
                        int curveNoCall = 0;

                        foreach (Point assayPoint in assayChambersIterator)
                        {
                            int i = assayPoint.X;
                            int j = assayPoint.Y;

                            // Same exclusive chain as the block path: the ten call types raise
                            // their own counter and the call-rate numerator.
                            if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                (int)MeltingCurveCallDefinition.LowTm)
                            {
                                meltingCurveType1.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                (int)MeltingCurveCallDefinition.HighTm)
                            {
                                meltingCurveType2.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.MediumTm)
                            {
                                meltingCurveType3.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.PeakTypeA)
                            {
                                meltingCurveType4.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.PeakTypeB)
                            {
                                meltingCurveType5.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.PeakTypeC)
                            {
                                meltingCurveType6.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.PeakTypeD)
                            {
                                meltingCurveType7.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.PeakTypeE)
                            {
                                meltingCurveType8.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.PeakTypeF)
                            {
                                meltingCurveType9.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.PeakUndetermined)
                            {
                                meltingCurveType10.m_data[color].m_data[snp]++;
                                meltingCurveCallRate.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.NTC)
                            {
                                // NTC, NOCALL and INVALID raise only their own counters here too.
                                meltingCurveCallNTC.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.NOCALL)
                            {
                                meltingCurveCallNoCall.m_data[color].m_data[snp]++;
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                     (int)MeltingCurveCallDefinition.INVALID)
                            {
                                meltingCurveCallInvalid.m_data[color].m_data[snp]++;
                            }

                            //Avg Confidence
                            if (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                meltingCurveAutoCalls.m_data[color].m_data[i, j] ||
                                (meltingCurveFinalCalls.m_data[color].m_data[i, j] ==
                                 (int) MeltingCurveCallDefinition.NOCALL &&
                                 meltingCurveAutoCalls.m_data[color].m_data[i, j] !=
                                 (int) MeltingCurveCallDefinition.NOCALL))
                            {
                                // Same rule as the block path: matching or NOCALL-overridden
                                // curves count toward the divisor unless the final call is INVALID
                                // or NTC.
                                if (meltingCurveFinalCalls.m_data[color].m_data[i, j] !=
                                    (int) MeltingCurveCallDefinition.INVALID &&
                                    meltingCurveFinalCalls.m_data[color].m_data[i, j] !=
                                    (int) MeltingCurveCallDefinition.NTC)
                                {
                                    if (meltingCurveFinalCalls.m_data[color].m_data[i, j] !=
                                        (int) MeltingCurveCallDefinition.NOCALL)
                                    {
                                        // Only final calls other than NOCALL add their automatic
                                        // confidence to the sum.
                                        meltingCurveCallConf.m_data[color].m_data[snp] +=
                                            meltingCurveAutoConfidence.m_data[color].m_data[i, j];
                                    }

                                    curveNoCall++;
                                }
                            }
                            else if (meltingCurveFinalCalls.m_data[color].m_data[i, j] !=
                                     meltingCurveAutoCalls.m_data[color].m_data[i, j]
                                    && meltingCurveAutoCalls.m_data[color].m_data[i, j] !=
                                    (int) MeltingCurveCallDefinition.NOCALL
                                    && meltingCurveAutoCalls.m_data[color].m_data[i, j] !=
                                    (int) MeltingCurveCallDefinition.INVALID
                                    && meltingCurveAutoCalls.m_data[color].m_data[i, j] !=
                                    (int) MeltingCurveCallDefinition.NTC)
                            {
                                // A final call that overrode a real automatic call raises the
                                // divisor without adding confidence.
                                curveNoCall++;
                            }

                        }

                        // The expected count is the same for every assay, less this assay's NTC
                        // and INVALID counts.
                        int numOfCurvesToCount = numberOfCurvesPerAssay - meltingCurveCallNTC.m_data[color].m_data[snp] - meltingCurveCallInvalid.m_data[color].m_data[snp];

                        if (numOfCurvesToCount >= 1)
                        {
                            // Percentage of the counted curves that got one of the ten call types.
                            // It is 0 when none remain.
                            meltingCurveCallRate.m_data[color].m_data[snp] = 100 * meltingCurveCallRate.m_data[color].m_data[snp] / numOfCurvesToCount;
                        }
                        else
                        {
                            meltingCurveCallRate.m_data[color].m_data[snp] = 0;
                        }

                        if (curveNoCall > 0)
                        {
                            // The sum becomes an average over `curveNoCall`. It is 0 when no curve
                            // qualified.
                            meltingCurveCallConf.m_data[color].m_data[snp] = meltingCurveCallConf.m_data[color].m_data[snp] / curveNoCall;
                        }
                        else
                        {
                            meltingCurveCallConf.m_data[color].m_data[snp] = 0;
                        }

                        return true;
                    });
                }
            }

            // This method returns ANALYSIS_OK on every path that completes.
            return eAnalysisERROR.ANALYSIS_OK;
        }
    }
}

/*
 * Turns per-assay clustering results into genotype labels and confidences for a chip run.
 * ClusterAllelicIdentification is the entry point. It reads ratio data and an input cluster model,
 * sizes the output containers, then follows either the k-means path or the Bayesian path chosen by
 * GetClusteringMethod. On the k-means path, the cluster centres of confident assays are pooled to
 * learn chip-wide angle thresholds, each assay's clusters are mapped to alleles, and chip-wide
 * means and covariances are built from the labelled points; each assay is then blended with those
 * global statistics before an ellipse-overlap check and fuzzy relabelling. Both paths end by
 * rounding call confidences, and SetClusteringOutputData and AdaptToKMeansCompatitableInput map
 * between arrays of usable chambers and arrays of every chamber.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;


namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public partial class ChamberFinder
    {
        /// <summary>
        /// Fills the output cluster model for one assay from a finished clustering run. The
        /// clusterObj arrays are indexed only over chambers that pass IsGoodSample, while the
        /// output arrays cover every chamber the iterator visits, so two counters walk them in
        /// step. The iterator must therefore yield the good chambers in the same order used when
        /// clusterObj was built.
        /// </summary>
        private void SetClusteringOutputData(AssayChambersIterator assayChambersIterator, int snp, int numPointsTotal, int numNTC, double[][] dataPointsPolar, bool badData, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers, AssayClusterInfo snpInfoInDatabase, ClusterInfo clusterObj, C2DClusterModel snpClusterModel)
        {
            // A fresh entry replaces whatever the slot held; centres and allele identifications
            // are sized by the requested cluster count, labels and confidences by numPointsTotal.
            snpClusterModel.m_data[snp] = new ClustersInSingleSNP();
            snpClusterModel.m_data[snp].m_clusterCenter  = new double[clusterObj.numSpecifiedClusters][];
            snpClusterModel.m_data[snp].m_pointLabels    = new int[numPointsTotal];
            snpClusterModel.m_data[snp].m_autoCallConfidence  = new double[numPointsTotal];
            snpClusterModel.m_data[snp].m_clusterAlleleIdentification = new int[clusterObj.numSpecifiedClusters];   
            // Centres are copied value by value into new two-element arrays, so the model does not
            // share storage with clusterObj.
            for (int i = 0; i < clusterObj.numSpecifiedClusters; i++)
            {
                snpClusterModel.m_data[snp].m_clusterCenter[i] = new double[2];
                snpClusterModel.m_data[snp].m_clusterCenter[i][0] = (double)clusterObj.clusterCenters[i][0];
                snpClusterModel.m_data[snp].m_clusterCenter[i][1] = (double)clusterObj.clusterCenters[i][1];
            }

            var isGlobalNTCNormalization = IsGlobalNTCNormalization();
            // The assay is abandoned when its data is flagged bad, or when it has no NTC chambers
            // and neither global NTC normalization nor a stored NTC reference with at least one
            // point can stand in for them.
            if (badData || (numNTC == 0 && !isGlobalNTCNormalization && (snpInfoInDatabase == null || snpInfoInDatabase.NTC == null || snpInfoInDatabase.NTC.numPoints == 0)))
            {
                var pt = 0;
                // In the abandoned case every chamber gets a fixed label: NTC chambers get label 3
                // with confidence 100, and every other chamber gets label 4 with confidence 0.
                foreach (System.Drawing.Point point in assayChambersIterator)
                {
                    var chipRow = point.X;
                    var chipCol = point.Y;
                    if (sampleType.m_data[chipRow, chipCol] != eDNASampleType.NTC.ToString())
                    {
                        snpClusterModel.m_data[snp].m_pointLabels[pt] = 4;
                        snpClusterModel.m_data[snp].m_autoCallConfidence[pt] = 0.0;
                    }
                    else if (sampleType.m_data[chipRow, chipCol] == eDNASampleType.NTC.ToString())
                    {
                        snpClusterModel.m_data[snp].m_pointLabels[pt] = 3;
                        snpClusterModel.m_data[snp].m_autoCallConfidence[pt] = 100.0;
                    }

                    pt = pt + 1;
                }

                // The centres and allele identifications built above are dropped, and a zero
                // cluster count marks the assay for later steps that test m_numAutoClusters.
                snpClusterModel.m_data[snp].m_clusteringConfidence = 0.0;
                snpClusterModel.m_data[snp].m_numAutoClusters = 0;
                snpClusterModel.m_data[snp].m_clusterCenter = null;
                snpClusterModel.m_data[snp].m_clusterAlleleIdentification = null;
                return;
            }

            // pt1 indexes clusterObj and dataPointsPolar and advances only on good samples; pt2
            // indexes the output arrays and advances for every chamber.
            var averageConfidence = 0.0;
            var pt1 = 0;
            var pt2 = 0;
            foreach (System.Drawing.Point point in assayChambersIterator)
            {
                var chipRow = point.X;
                var chipCol = point.Y;

                if (IsGoodSample(chipRow, chipCol, sampleType, snpManualCalls, badChamberDataExists, badChambers))
                {

					// The threshold scales with Clustering.radiusWeight and is recomputed on each
					// pass, although it does not depend on the chamber.
					double normThreshold = 0.02 * Clustering.radiusWeight;

                    var labelTmp = clusterObj.pointLabels[pt1];
                    // A clustering label of -1 goes to the outer else branch; label 3 is rewritten
                    // to 5 with zero confidence; any other label is kept as is.
                    if (labelTmp != -1)
                    {
                        if (labelTmp != 3)
                        {
                            snpClusterModel.m_data[snp].m_pointLabels[pt2] = labelTmp;

                            // A labelled point keeps its clustering confidence only if its second
                            // polar component exceeds the threshold. Otherwise it keeps its label
                            // but contributes zero confidence to the average.
                            if (dataPointsPolar[pt1][1] > normThreshold)
                            {

                                var callConfidence0 = clusterObj.callConfidence[pt1];
                                snpClusterModel.m_data[snp].m_autoCallConfidence[pt2] = callConfidence0;
                            }
                            else
                            {
                                snpClusterModel.m_data[snp].m_autoCallConfidence[pt2] = 0.0;
                            }

                        }
                        else
                        {
                            snpClusterModel.m_data[snp].m_pointLabels[pt2] = 5;
                            snpClusterModel.m_data[snp].m_autoCallConfidence[pt2] = 0.0;
                        } 
                    }
                    else
                    {
						// Low confidence automa call, this sample will be reviewed
						snpClusterModel.m_data[snp].m_pointLabels[pt2] = 4;
                        snpClusterModel.m_data[snp].m_autoCallConfidence[pt2] = 0.0;
                    }
                    pt1 = pt1 + 1;
                }
                else
                {
                    // Chambers excluded from clustering are labelled from other sources. A manual
                    // call of 5 stays 5, NTC chambers become 3 with full confidence, and the rest
                    // become 5 with zero confidence.
                    if (snpManualCalls.m_data[chipRow, chipCol] == 5)
                    {
                        snpClusterModel.m_data[snp].m_pointLabels[pt2] = 5;
                        snpClusterModel.m_data[snp].m_autoCallConfidence[pt2] = 0.0;
                    }
                    else if (sampleType.m_data[chipRow, chipCol] == eDNASampleType.NTC.ToString())
                    {
                        snpClusterModel.m_data[snp].m_pointLabels[pt2] = 3;
                        snpClusterModel.m_data[snp].m_autoCallConfidence[pt2] = 100.0;
                    }
                    else
                    {
                        snpClusterModel.m_data[snp].m_pointLabels[pt2] = 5;
                        snpClusterModel.m_data[snp].m_autoCallConfidence[pt2] = 0.0;
                    }

                }

                // Every chamber, including those with zero confidence, adds to the sum, so the
                // average is taken over all chambers and not only the clustered ones.
                averageConfidence = averageConfidence + snpClusterModel.m_data[snp].m_autoCallConfidence[pt2];
                pt2 = pt2 + 1;
            }

            // Example: four chambers with confidences 90, 80, 0 and 100 give 270 / 4 = 67.5.
            snpClusterModel.m_data[snp].m_clusteringConfidence = averageConfidence / numPointsTotal;
            snpClusterModel.m_data[snp].m_numAutoClusters      = clusterObj.numAutoClusters;
        }

	    /// <summary>
	    /// Shifts the data points of good, non-NTC chambers by NTC_OFFSET on both axes and, when a
	    /// per-assay offset is known, subtracts it. The array must hold exactly those chambers,
	    /// packed in iterator order, because i advances only when a point is adjusted.
	    /// </summary>
	    private void AdaptToKMeansCompatitableInput(int snp, AssayChambersIterator assayChambersIterator, C2DString sampleType, C2DInt snpManualCalls, bool badChamberDataExists, C2DBool badChambers, double[][] dataPointsArray)
		{
			int i = 0;
			foreach (System.Drawing.Point point in assayChambersIterator)
			{
				int chipRow = point.X;
				int chipCol = point.Y;
				if (IsGoodChamber(chipRow, chipCol, snpManualCalls, badChamberDataExists, badChambers)) {
					if (sampleType.m_data[chipRow, chipCol] != eDNASampleType.NTC.ToString())
					{
						dataPointsArray[i][0] += NTC_OFFSET;
						// A missing offset array or a NaN entry leaves the point shifted by
						// NTC_OFFSET alone; each axis is checked separately.
						if (snpOffsetX != null && !Double.IsNaN(snpOffsetX[snp])) dataPointsArray[i][0] -= snpOffsetX[snp]; // SNP NTC normalization
						dataPointsArray[i][1] += NTC_OFFSET;
						if (snpOffsetY != null && !Double.IsNaN(snpOffsetY[snp])) dataPointsArray[i][1] -= snpOffsetY[snp];
						i += 1;
					}
				}
			}
		}


        /// <summary>
        /// Entry point for allelic identification of every assay on the chip. input holds the ratio
        /// data, the input cluster model and an optional bad-data flag array. output holds the
        /// cluster model, cluster counts and clustering confidences, plus three optional
        /// panel-matching arrays. pars holds a per-assay weight, a known-label flag and a k-means
        /// weight. Output containers are resized in place, so callers must pass objects that
        /// already exist. The shown code returns eANALYSIS_OK on every path.
        /// </summary>
        public eAnalysisERROR ClusterAllelicIdentification(ArrayList input, ArrayList pars, ref ArrayList output)
        {
            var chipIterator = ChipAssaysIterator;
            var numSNPs = chipIterator.NumberOfAssays;
    
            var snpRatioData    = (C1D2DDouble)input[0];
            var snpInputClusterModel = (C2DClusterModel)input[1];

            C2DBool bad_data = null;
            // Without a third input, bad_data stays null and is passed on as null to the database
            // clustering routines.
            if (input.Count >= 3)
            {
                bad_data = (C2DBool)input[2];
            }

            var snpOutputClusterModel = (C2DClusterModel)output[0];
            // The output model is re-dimensioned only when its assay count differs, while Init is
            // called on the count and confidence arrays on every call.
            if (numSNPs != (int)snpOutputClusterModel.Dim[0])
            {
                 ModifyOutputC2DClusterModelDimension(snpOutputClusterModel, numSNPs);
            }

            var snpClusterNumber = (C1DInt)output[1];
            ModifyOutputC1DIntDimension(snpClusterNumber, numSNPs);

            var snpClusterConfidence = (C1DDouble)output[2];
            ModifyOutputC1DDoubleDimension(snpClusterConfidence, numSNPs);

            C1DDouble snpPanelMatchingScore = null;
            C1DDouble snpPanelMatchingConfidence = null;
            C1DDouble snpPanelMatchingSNPCalls = null;
            // Panel-matching outputs are optional; when they are absent, scores go into
            // tempSnpPanelMatchingScore instead.
            if (output.Count > 3)
            {
                snpPanelMatchingScore = (C1DDouble)output[3];
                ModifyOutputC1DDoubleDimension(snpPanelMatchingScore, numSNPs);

                snpPanelMatchingConfidence = (C1DDouble)output[4];
                ModifyOutputC1DDoubleDimension(snpPanelMatchingConfidence, numSNPs);

                snpPanelMatchingSNPCalls = (C1DDouble)output[5];
                ModifyOutputC1DDoubleDimension(snpPanelMatchingSNPCalls, numSNPs);
            }

            // Temporary for testing only, may be removed after all testing
            else
            {
                tempSnpPanelMatchingScore = new double[numSNPs];
            }


			var weightForKMeans =  (double)pars[2]; // BayesianCovWeightForKMeans
			var numPoints       =  chipIterator.NumberOfSamplesPerAssay;
            // The per-assay weight is scaled by the number of assays, so 0.5 with 48 assays gives
            // 24. The result is passed on as localClusterWeight when local and global statistics
            // are blended.
            var maxAllowedTotalClusterWeight = (double)pars[0] * numSNPs;

            // knownPointLabel 
            // 1 for pre-defined by the user
            // 0 for dynamic determined based on cluster center information
            var knownPointLabel = false;  
            // pars[1] is read only when at least two parameters are present; any non-zero value
            // turns on known point labels.
            if (pars.Count >= 2 && (int)pars[1] != 0) knownPointLabel = true;

            // Retrive available assay specific cluster information stored in database
            var database_available= false;                   

            AssayClassifiers snpInfoInDatabase;
            GetAssayDatabaseAndUsage(ref database_available, out snpInfoInDatabase);

            // The adaptive path needs an available database, classifiers of type
            // AdaptiveAssayClassifiers, and a non-empty reference library location.
            var adaptiveAssayAvailable = database_available && (snpInfoInDatabase as AdaptiveAssayClassifiers) != null && !string.IsNullOrEmpty((snpInfoInDatabase as AdaptiveAssayClassifiers).AdaptiveAssayReferenceLibraryLocation);



            var seletedClusteringMethod = GetClusteringMethod();
            if (seletedClusteringMethod == GenotypingClusteringMethod.KMeans)
            {
                // Starting covariances and means for the three genotype clusters. They seed the
                // global statistics and are replaced by ComputeGlobalCovariancesAndMeans when at
                // least one confident assay supplies cluster centres.
                var cov = new ClusterMatrices(
                    new double[,] { { 0.030, 0.010 }, { 0.010, 0.012 } },
                    new double[,] { { 0.025, 0.012 }, { 0.012, 0.025 } },
                    new double[,] { { 0.012, 0.010 }, { 0.010, 0.030 } });
                var mean = new ClusterVectors(new double[] { 1.0, 0.3 }, new double[] { 1.0, 1.0 }, new double[] { 0.3, 1.0 });
                // Each prior count is an equal third of all points, using integer division. For
                // example, 96 points times 48 assays is 4608, giving 1536 per cluster.
                var totalNum = new ClusterNumbers(numPoints * numSNPs / 3, numPoints * numSNPs / 3, numPoints * numSNPs / 3);

                // Order matters here: labelling must fill the output model and the global
                // statistics before the per-assay blending reads them.
                ClusterLabelingBasedOnClusterCentersOfAllAssays(numSNPs, numPoints,
                    snpRatioData, snpInputClusterModel, snpOutputClusterModel,
                    snpClusterNumber, snpClusterConfidence,
                    cov, mean, totalNum);

                CalculateCovariancesAndFuzzyLabelingForKMeans(numPoints, maxAllowedTotalClusterWeight, snpRatioData, snpOutputClusterModel,
                    snpClusterNumber, snpClusterConfidence,
                    cov, mean, totalNum);

                // Every assay gets -1 in the panel-matching arrays. When an adaptive assay is
                // available, these arrays are then handed to DatabaseSpaceToChipRunSpaceMatching.
                if(snpPanelMatchingScore != null && snpPanelMatchingConfidence!=null && snpPanelMatchingSNPCalls != null)
                {
                    for (var snp = 0; snp < numSNPs; snp++)
                    {
                        snpPanelMatchingScore.m_data[snp] = -1.0;
                        snpPanelMatchingConfidence.m_data[snp] = -1.0;
                        snpPanelMatchingSNPCalls.m_data[snp] = -1.0;
                    }                
                }
                else
                {
                    // Temporary for testing only
                    for (var snp = 0; snp < numSNPs; snp++)
                    {
                        tempSnpPanelMatchingScore[snp] = -1.0; 
                    }
                }

                if (database_available)
                {
					if (adaptiveAssayAvailable) DatabaseSpaceToChipRunSpaceMatching(snpInfoInDatabase, snpOutputClusterModel, snpPanelMatchingScore, snpPanelMatchingConfidence, snpPanelMatchingSNPCalls);
                    // Database refinement runs after the chip-wide labelling and fuzzy step, so it
                    // works on the relabelled output model.
                    KMeansClusteringWithDatabase(snpInfoInDatabase, knownPointLabel, numPoints, bad_data, snpRatioData, snpOutputClusterModel, adaptiveAssayAvailable, weightForKMeans);
                } 
            }
            else
            {
                // The Bayesian path copies the input model to the output rather than running the
                // chip-wide relabelling.
                CopyInputToOutputForBayesian(numSNPs, numPoints, database_available, snpInfoInDatabase, snpInputClusterModel, snpOutputClusterModel, snpClusterConfidence, snpPanelMatchingScore, snpPanelMatchingConfidence, snpPanelMatchingSNPCalls);

                if (database_available)
                {
                    // The flag given to CalculateMissingClustersForBayesian depends only on
                    // whether a database is available: true with one, false without.
                    bool doNotIsolateMissingClusterErr = true;
                    CalculateMissingClustersForBayesian(snpOutputClusterModel, snpClusterNumber, snpClusterConfidence, doNotIsolateMissingClusterErr);
                    BayesianClusteringWithDatabase(snpInfoInDatabase, knownPointLabel, numPoints, bad_data, snpRatioData, snpOutputClusterModel);
                }
                else
                {
                    bool doNotIsolateMissingClusterErr = false; // Reference: hdfm - 14492 - non-human
                    CalculateMissingClustersForBayesian(snpOutputClusterModel, snpClusterNumber, snpClusterConfidence, doNotIsolateMissingClusterErr);
                }
            }

			// Rounding runs last, so both the k-means and the Bayesian paths leave confidences
			// rounded to two decimals.
			RoundCallConfidenceTo2DigitsAfterDecimalPoint(numSNPs, numPoints, snpOutputClusterModel);
			return eAnalysisERROR.eANALYSIS_OK;
        }

        /// <summary>
        /// Re-dimensions to a single length only when the current first dimension differs, then
        /// calls Init in either case.
        /// </summary>
        private void ModifyOutputC1DIntDimension(C1DInt data1DInt, int size)
        {
            if ((int)data1DInt.Dim[0] != size)
            {
                var temp = new ArrayList();
                temp.Add(size);
                data1DInt.InitDim(temp);
            }
            data1DInt.Init();
        }

        /// <summary>
        /// Same as the integer version, for a one-dimensional double array.
        /// </summary>
        private void ModifyOutputC1DDoubleDimension(C1DDouble data1DDboule, int size)
        {
            if ((int)data1DDboule.Dim[0] != size)
            {
                var temp = new ArrayList();
                temp.Add(size);
                data1DDboule.InitDim(temp);
            }
            data1DDboule.Init();
        }

        /// <summary>
        /// Sets up a size1 by size2 grid whose cells are each a new size3 by size4 double array.
        /// The outer InitDim receives the inner sizes first, as the inline note describes.
        /// </summary>
        private void ModifyOutputC2D2DDoubleDimension(C2D2DDouble data2D2DDouble, int size1, int size2, int size3, int size4)
        {
            var temp = new ArrayList();
            temp.Add(size3); // reversed order, default is column-first for C# in constructor
            temp.Add(size4);
            temp.Add(size1);
            temp.Add(size2);
            data2D2DDouble.InitDim(temp);
            data2D2DDouble.Init();
            // Each cell gets its own C2DDouble, so no two cells share storage.
            for (int i = 0; i < size1; i++)
            {
                for (int j = 0; j < size2; j++)
                {
                    temp = new ArrayList();
                    temp.Add(size3);
                    temp.Add(size4);
                    var temp2 = new C2DDouble(temp);
                    temp2.Init();
                    data2D2DDouble.m_data[i, j] = temp2;

                }
            }
        }
       
        /// <summary>
        /// Runs chip-wide labelling, then replaces the prior means and covariances with chip-wide
        /// values only when labelling collected at least one cluster centre; otherwise the caller's
        /// priors stay in place. SetupTranslationIndex is called afterwards in either case.
        /// </summary>
        private void ClusterLabelingBasedOnClusterCentersOfAllAssays(int numSNPs, int numPoints,
            C1D2DDouble snpRatioData, C2DClusterModel snpInputClusterModel, C2DClusterModel snpOutputClusterModel,
            C1DInt snpClusterNumber, C1DDouble snpClusterConfidence,
            ClusterMatrices cov, ClusterVectors mean, ClusterNumbers totalNum)
        {
            var triAngleClusters = 0;
            LabelClustersBasedOnEntireChipRun(snpInputClusterModel, snpOutputClusterModel, snpClusterNumber, snpClusterConfidence, ref triAngleClusters);

            if (triAngleClusters > 0)
            {
                ComputeGlobalCovariancesAndMeans(snpOutputClusterModel, snpRatioData, cov, mean, totalNum);
            }

            SetupTranslationIndex();
        }

        /// <summary>
        /// Copies each assay's labels, confidences and centres from the input model to the output
        /// model, then learns angle thresholds from the centres of confident assays across the
        /// chip. It maps each assay's clusters to allele calls and relabels points to match.
        /// dataPointCount is added to its incoming value and leaves as the number of centres
        /// collected.
        /// </summary>
        private eAnalysisERROR LabelClustersBasedOnEntireChipRun(C2DClusterModel snpInputClusterModel, C2DClusterModel snpOutputClusterModel,
            C1DInt snpClusterNumber, C1DDouble snpClusterConfidence, ref int dataPointCount)
        {
            //
            // A. Prepare arguments and variables for angle-based call thresholds by all good chambers across all assay
            // 
            var chipIterator = ChipAssaysIterator;
            var numSNPs = chipIterator.NumberOfAssays;
            var numPoints = chipIterator.NumberOfSamplesPerAssay;

            // mc1 lists the assays with exactly three clusters; mc2 counts the assays with exactly
            // two.
            var mc1 = new List<int>();
            var mc2 = 0;
            // Preselection data for calculating call thresholds
            for (var snp = 0; snp < numSNPs; snp++)
            {
                var angNum = snpInputClusterModel.m_data[snp].m_numAutoClusters;
                // Only assays with at least two clusters and clustering confidence above 70
                // contribute centres. The same test is repeated when the array is filled, which is
                // what makes pt3 finish at dataPointCount.
                if (angNum >= 2 && snpInputClusterModel.m_data[snp].m_clusteringConfidence > 70.0)
                {
                    dataPointCount = dataPointCount + angNum;
                }
            }
            double[][] dataPointsArray = null;
            if (dataPointCount > 0) dataPointsArray = new double[dataPointCount][];
            var pt3 = 0;

            for (var snp = 0; snp < numSNPs; snp++)
            {
                var angNum = snpInputClusterModel.m_data[snp].m_numAutoClusters;
                snpOutputClusterModel.m_data[snp] = new ClustersInSingleSNP();
                snpOutputClusterModel.m_data[snp].m_numAutoClusters = angNum;
                snpOutputClusterModel.m_data[snp].m_clusteringConfidence = snpInputClusterModel.m_data[snp].m_clusteringConfidence;
                snpOutputClusterModel.m_data[snp].m_pointLabels = new int[numPoints];
                // Labels and confidences are copied into new arrays, so later relabelling does not
                // alter the input model.
                Array.Copy(snpInputClusterModel.m_data[snp].m_pointLabels, snpOutputClusterModel.m_data[snp].m_pointLabels, numPoints);
                snpOutputClusterModel.m_data[snp].m_autoCallConfidence = new double[numPoints];
                Array.Copy(snpInputClusterModel.m_data[snp].m_autoCallConfidence, snpOutputClusterModel.m_data[snp].m_autoCallConfidence, numPoints);
                if (angNum != 0) {
                    if(angNum == 3) {
                        mc1.Add(snp);
                    } else if (angNum == 2) {
                        mc2 = mc2 + 1;
                    }
                    snpOutputClusterModel.m_data[snp].m_clusterCenter = new double[angNum][];

                    for (var cls = 0; cls < angNum; cls++)
                    {
                        snpOutputClusterModel.m_data[snp].m_clusterCenter[cls] = new double[2];
                        snpOutputClusterModel.m_data[snp].m_clusterCenter[cls][0] = snpInputClusterModel.m_data[snp].m_clusterCenter[cls][0];
                        snpOutputClusterModel.m_data[snp].m_clusterCenter[cls][1] = snpInputClusterModel.m_data[snp].m_clusterCenter[cls][1];

                        if (dataPointsArray != null && angNum >= 2 && snpInputClusterModel.m_data[snp].m_clusteringConfidence > 70.0) {
                            dataPointsArray[pt3] = new double[2];
                            dataPointsArray[pt3][0] = snpOutputClusterModel.m_data[snp].m_clusterCenter[cls][0];
                            dataPointsArray[pt3][1] = snpOutputClusterModel.m_data[snp].m_clusterCenter[cls][1];
                            pt3++;
                        }
                    }
                }
            }

            // examples with three clusters are rare. to avoid their interference in determination of call threshold, synthetic examples are added to create new examples.s
            if (mc1.Count > 1 && mc2 > mc1.Count * 2)
            {
                // Example: with three 3-cluster assays and 20 2-cluster assays, 20 exceeds 6,
                // newpr is 20 / 2 - 3 = 7, and 21 centres are appended, three from each randomly
                // drawn 3-cluster assay.
                var newpr = mc2 / 2 - mc1.Count;
                if (newpr > 1)
                {
                    // The enlarged array keeps the original centres first and places the synthetic
                    // ones after them, three slots per draw.
                    var dataPointCount2 = dataPointCount + newpr * 3;
                    var dpa = new double[dataPointCount2][];
                    for(var i = 0; i < dataPointCount; i++)
                    {
                        dpa[i] = new double[2];
                        Array.Copy(dataPointsArray[i], dpa[i], 2);
                    }
                    // The Random is created without a seed, so the synthetic centres, and the
                    // thresholds learned from them, can differ between runs on the same data.
                    var r      = new Random();
                    for (var i = 0; i < newpr; i++)
                    {
                        var j      = mc1[r.Next(0, mc1.Count - 1)];
                        for(var clusNo = 0; clusNo < 3; clusNo++)
                        {
                            var clusPt = dataPointCount + i * 3 + clusNo;
                            dpa[clusPt] = new double[2];
                            dpa[clusPt][0] = snpOutputClusterModel.m_data[j].m_clusterCenter[clusNo][0];
                            dpa[clusPt][1] = snpOutputClusterModel.m_data[j].m_clusterCenter[clusNo][1];
                        }
                    }
                    // The copy back into a fresh dataPointsArray hands the enlarged set to the
                    // k-means step.
                    dataPointsArray = new double[dataPointCount2][];
                    for (var i = 0; i < dataPointCount2; i++)
                    {
                        dataPointsArray[i] = new double[2];
                        Array.Copy(dpa[i], dataPointsArray[i], 2);
                    }
                }
            }

            //
            // B. Find angle-base call thresholds and make adjustment
            //
            double[] angleThreshold;
            // Three clusters are fitted to the collected centres, with 20 iterations per run and
            // 50 runs. Clustering.AllelicAngleBasedThresholds then turns the result into three
            // angle thresholds.
            if (dataPointCount > 0)
            {
                var maxIter = 20;
                var clusterObj = new ClusterInfo();
                var kmc = new kMeansClusteringAlgo { NumberOfIterations = maxIter };
                clusterObj.dataPoints = dataPointsArray;
                clusterObj.numSpecifiedClusters = 3;
                kmc.Cluster = clusterObj;
                kmc.RunSeveralTimes(50, false);
                angleThreshold = Clustering.AllelicAngleBasedThresholds(clusterObj);
            }
            else
            {
                // When no assay supplied centres, fixed thresholds of 10, 45 and 80 are used
                // instead.
                angleThreshold = new double[3];
                angleThreshold[0] = 10.0;
                angleThreshold[1] = 45.0;
                angleThreshold[2] = 80.0;
            }

            //
            // C. Labeling by individual samples chipNo
            //
            for (var snp = 0; snp < numSNPs; snp++)
            {
                var clusterNum = snpInputClusterModel.m_data[snp].m_numAutoClusters;
                // Assays with no clusters are skipped here, so their entries in
                // snpClusterConfidence and snpClusterNumber keep whatever Init gave them.
                if (clusterNum != 0)
                {
                    snpClusterConfidence.m_data[snp] = snpInputClusterModel.m_data[snp].m_clusteringConfidence;
                    snpOutputClusterModel.m_data[snp].m_clusterAlleleIdentification = new int[clusterNum];
                    var numberOfIdentifiedAlleles = clusterNum;
                    // The heuristic classifies each centre against the angle thresholds and may
                    // change numberOfIdentifiedAlleles. The new count replaces m_numAutoClusters,
                    // while all clusterNum classifications are stored.
                    var clusCallTypes = Clustering.AllelicAngleBasedHeuristic(snpOutputClusterModel.m_data[snp].m_clusterCenter, ref numberOfIdentifiedAlleles, angleThreshold);
                    snpOutputClusterModel.m_data[snp].m_numAutoClusters = numberOfIdentifiedAlleles;
                    snpClusterNumber.m_data[snp] = numberOfIdentifiedAlleles;
                    for (var cls = 0; cls < clusterNum; cls++)
                    {
                        snpOutputClusterModel.m_data[snp].m_clusterAlleleIdentification[cls] = (int)clusCallTypes[cls];
                    }
                }
            }

            //
            // D. Some reselection for singular points
            //
            for (var snp = 0; snp < numSNPs; snp++)
            {
                // Uses the count set in step C, so an assay whose heuristic left zero alleles
                // keeps its copied labels.
                if (snpOutputClusterModel.m_data[snp].m_numAutoClusters != 0)
                {

                    for (var chipRow = 0; chipRow < numPoints; chipRow++)
                    {
                        // Labels equal to the XX, XY and YY values are treated as cluster indices
                        // 0, 1 and 2 and replaced by those clusters' allele identifications; all
                        // other labels are left untouched.
                        if (snpOutputClusterModel.m_data[snp].m_pointLabels[chipRow] == (int)ClusterLabel.XX)
                        {
                            snpOutputClusterModel.m_data[snp].m_pointLabels[chipRow] = snpOutputClusterModel.m_data[snp].m_clusterAlleleIdentification[0];
                        }
                        else if (snpOutputClusterModel.m_data[snp].m_pointLabels[chipRow] == (int)ClusterLabel.XY)
                        {
                            snpOutputClusterModel.m_data[snp].m_pointLabels[chipRow] = snpOutputClusterModel.m_data[snp].m_clusterAlleleIdentification[1];
                        }
                        else if (snpOutputClusterModel.m_data[snp].m_pointLabels[chipRow] == (int)ClusterLabel.YY)
                        {
                            snpOutputClusterModel.m_data[snp].m_pointLabels[chipRow] = snpOutputClusterModel.m_data[snp].m_clusterAlleleIdentification[2];
                        }
                    }
                }
            } 

            return eAnalysisERROR.eANALYSIS_OK;
        }

        /// <summary>
        /// Builds chip-wide genotype means and covariances from the ratio data of every point
        /// labelled XX, XY or YY in assays that have clusters. Means are summed across the chip and
        /// divided by the total count at the end. Covariances are pooled assay by assay, weighted
        /// by the points seen before and within that assay, and totalNum receives the final
        /// per-genotype counts.
        /// </summary>
        private eAnalysisERROR ComputeGlobalCovariancesAndMeans(C2DClusterModel snpOutputClusterModel,
            C1D2DDouble snpRatioData, ClusterMatrices cov, ClusterVectors mean, ClusterNumbers totalNum)
        {
            var chipIterator = ChipAssaysIterator;
            var numSNPs = chipIterator.NumberOfAssays;
            var numPoints = chipIterator.NumberOfSamplesPerAssay;

            // Calculate covariance matrix across chip-run
            var numding = new ClusterNumbers(0, 0, 0);
            // Means are zeroed, so the values passed in are discarded; a genotype with no points
            // ends with a zero mean.
            mean.XX[0] = mean.XX[1] = mean.XY[0] = mean.XY[1] = mean.YY[0] = mean.YY[1] = 0.0;
			var oldOrdering = chipIterator.Ordering;
			// Assays are visited in column-major order and matched to snp by position; the
			// caller's ordering is put back after the loop.
			chipIterator.Ordering = ChipIteratorOrdering.ColMajor;
			int snp = 0;
			foreach (AssayChambersIterator ACI in chipIterator)
			{
				// The counter must still advance for skipped assays so that it stays aligned with
				// the iterator.
				if (snpOutputClusterModel.m_data[snp].m_numAutoClusters == 0)
				{
					snp = snp + 1;
					continue;
				}

				var tmpNumding = new ClusterNumbers(0, 0, 0);
				int pt = 0;
				// The first pass only counts points per genotype, for this assay and across the
				// chip, so the second pass can allocate arrays of exact size.
				foreach (System.Drawing.Point point in ACI)
				{

					var xx = snpOutputClusterModel.m_data[snp].m_pointLabels[pt];
					if (xx == (int)ClusterLabel.XX)
					{
						numding.XX++;
						tmpNumding.XX++;
					}
					else if (xx == (int)ClusterLabel.XY)
					{
						numding.XY++;
						tmpNumding.XY++;
					}
					else if (xx == (int)ClusterLabel.YY)
					{
						numding.YY++;
						tmpNumding.YY++;
					}
					pt = pt + 1;
				} // foreach signle snp ch First Run

                  //
                  // Recompute mean and covariance matrix according to local information
                  //
                double[][] xxg = null;
				// An array stays null when its genotype has no points in this assay, and it is
				// still passed to CovarianceMatrix2x2.
				if (tmpNumding.XX > 0) xxg = new double[tmpNumding.XX][];
				double[][] xyg = null;
				if (tmpNumding.XY > 0) xyg = new double[tmpNumding.XY][];
				double[][] yyg = null;
				if (tmpNumding.YY > 0) yyg = new double[tmpNumding.YY][];
				// The counts are reset and reused as write indices in the second pass, and they
				// end equal to the first-pass counts.
				tmpNumding.XX = 0;
				tmpNumding.XY = 0;
				tmpNumding.YY = 0;
				pt = 0;
				foreach (System.Drawing.Point point in ACI)
				{
					int chipRow = point.X;
					int chipCol = point.Y;
					var xx = snpOutputClusterModel.m_data[snp].m_pointLabels[pt];
					if (xx == (int)ClusterLabel.XX)
					{
						xxg[tmpNumding.XX] = new double[2];
						// Channel 1 of the ratio data supplies the first coordinate and channel 2
						// the second.
						xxg[tmpNumding.XX][0] = snpRatioData.m_data[1].m_data[chipRow, chipCol];
						xxg[tmpNumding.XX][1] = snpRatioData.m_data[2].m_data[chipRow, chipCol];
                        mean.XX[0] += xxg[tmpNumding.XX][0];
                        mean.XX[1] += xxg[tmpNumding.XX][1];
						tmpNumding.XX++;
					}
					else if (xx == (int)ClusterLabel.XY)
					{
						xyg[tmpNumding.XY] = new double[2];
						xyg[tmpNumding.XY][0] = snpRatioData.m_data[1].m_data[chipRow, chipCol];
						xyg[tmpNumding.XY][1] = snpRatioData.m_data[2].m_data[chipRow, chipCol];
                        mean.XY[0] += xyg[tmpNumding.XY][0];
                        mean.XY[1] += xyg[tmpNumding.XY][1];
						tmpNumding.XY++;
					}
					else if (xx == (int)ClusterLabel.YY)
					{
						yyg[tmpNumding.YY] = new double[2];
						yyg[tmpNumding.YY][0] = snpRatioData.m_data[1].m_data[chipRow, chipCol];
						yyg[tmpNumding.YY][1] = snpRatioData.m_data[2].m_data[chipRow, chipCol];
                        mean.YY[0] += yyg[tmpNumding.YY][0];
                        mean.YY[1] += yyg[tmpNumding.YY][1];
						tmpNumding.YY++;
					}
					pt = pt + 1;
				}

				var covar = new ClusterMatrices(Clustering.CovarianceMatrix2x2(xxg), Clustering.CovarianceMatrix2x2(xyg), Clustering.CovarianceMatrix2x2(yyg));
                // The running pooled covariance carries the weight of points from earlier assays,
                // which is numding minus this assay's count. The new local matrix carries the
                // weight of this assay's points. Example: 30 XX points earlier and 10 here give
                // weights 30 and 10.
                cov.XX = Clustering.PoolCovarianceMatrices(cov.XX, covar.XX, numding.XX - tmpNumding.XX, tmpNumding.XX, 1.0, 1.0);
                cov.XY = Clustering.PoolCovarianceMatrices(cov.XY, covar.XY, numding.XY - tmpNumding.XY, tmpNumding.XY, 1.0, 1.0);
                cov.YY = Clustering.PoolCovarianceMatrices(cov.YY, covar.YY, numding.YY - tmpNumding.YY, tmpNumding.YY, 1.0, 1.0);

				snp = snp + 1;
			}
			chipIterator.Ordering = oldOrdering;

            // Division happens only for genotypes that have points, which avoids a 0/0.
            if(numding.XX > 0) {
                mean.XX[0] /= numding.XX;
                mean.XX[1] /= numding.XX;
            }
            if(numding.XY > 0) {
                mean.XY[0] /= numding.XY;
                mean.XY[1] /= numding.XY;
            }
            if (numding.YY > 0) {
                mean.YY[0] /= numding.YY;
                mean.YY[1] /= numding.YY;
            }

            totalNum.XX = numding.XX;
            totalNum.XY = numding.XY;
            totalNum.YY = numding.YY;

			return eAnalysisERROR.eANALYSIS_OK;
        }

        /// <summary>
        /// For each assay with clusters, computes local means and covariances from its own labelled
        /// points, blends them with the chip-wide values using localClusterWeight, and predicts
        /// cluster centres. If the three reference ellipses overlap, the assay's output is reset.
        /// Otherwise a single fuzzy clustering step relabels the assay with the blended covariances
        /// and centres.
        /// </summary>
        private void CalculateCovariancesAndFuzzyLabelingForKMeans(
            int numPoints, double localClusterWeight, C1D2DDouble snpRatioData, 
            C2DClusterModel snpOutputClusterModel,
            C1DInt snpClusterNumber, C1DDouble snpClusterConfidence,
            ClusterMatrices cov, ClusterVectors mean, ClusterNumbers totalNum)
        {
            var genotypingClusteringMethod = GetClusteringMethod();

            ForEachAssay((snp, assayChambersIterator) =>
            {
                // Reference: hdfm - 17121 - Prevent use-case 1 and Use-case 2 failures due to cluster-breakdown due to low number of total points)
                if (snpOutputClusterModel.m_data[snp].m_numAutoClusters == 0)
                {
                    // Assays without clusters get their no-cluster output initialised and the
                    // lambda returns false; processed assays return true.
                    InitializeOutputDataForNoClusters(snp, snpOutputClusterModel, snpClusterNumber, snpClusterConfidence);
                    return false;
                }

                var cx   = new ClusterMatrices();
                var mx   = new ClusterVectors();
                var tnx  = new ClusterNumbers();
                //
                // Recompute mean and covariance matrix according to local information
                //
                ComputeLocalCovariancesAndMeans(snpOutputClusterModel, snpRatioData, snp, assayChambersIterator, cx, mx, tnx);

                ClusterMatrices covNew;
                ClusterMatrices covRef;
                // covNew feeds the fuzzy step, while covRef is used only for the overlap test.
                ModifyLocalCovaraincesByWeightingAgainstGlobalCovarainces(snp, snpOutputClusterModel, localClusterWeight, totalNum, tnx, cov, cx, out covNew, out covRef);
                ClusterVectors meanNew;
                CalculatePredictedClusterCenters(snp, snpOutputClusterModel, localClusterWeight, totalNum, tnx, mean, mx, out meanNew);

                if (genotypingClusteringMethod == GenotypingClusteringMethod.KMeans)
                {
                    // When the reference ellipses around the predicted centres overlap, the assay
                    // is reset instead of being relabelled.
                    if (Clustering.EllipseOverlap(covRef.XX, covRef.XY, covRef.YY, meanNew.XX, meanNew.XY, meanNew.YY))
                    {
     
                        ResetOutputDataForOverlapEllipses(snp, numPoints, snpOutputClusterModel, snpClusterNumber, snpClusterConfidence);
                    }
                    else
                    {
                        //
                        // Re-compute call thresholds here based on merged chip center position
                        //

                        OneStepFuzzyClusteringForKMeans(
                            snp, 
                            assayChambersIterator,
                            snpRatioData,
                            snpOutputClusterModel,
                            snpClusterConfidence,
                            covNew, 
                            meanNew
                            );
                    }
                }
                return true;
            });
        }
    }
}

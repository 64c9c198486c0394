/*
 * Runs named analysis steps on ArrayLists of typed data frames. ExcuteAlgorithm finds the name's
 * position in m_strAlgNames and calls the delegate at the same position in m_Algorithms, which
 * InitAlgorithmList fills in matching order. Most steps are private static wrappers that build an
 * ordered list of expected runtime type names, check the input and output lists against it with
 * Verify, and on success pass input, output and pars to the static chamberFinder, returning its
 * result unchanged. Of the dispatched steps, RawCalculation alone computes its result here,
 * copying box averages into a ushort frame. All state is static and shared, and output is passed
 * by ref so a step can fill or replace the caller's list.
 */
using System;
using System.Windows;
using System.Collections;

using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;


namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
   /// <summary>
   /// No member needs an instance. The name table, the delegate table and chamberFinder are all
   /// static, so every caller in the application domain shares one dispatch table and one core
   /// object.
   /// </summary>
   public  class Algorithm
   {
            //implementation using the internal cs code


       public static CAlgorithmVersionInfo[] AlgorithmVersionInfo = new CAlgorithmVersionInfo[] { 
                                                          new CAlgorithmVersionInfo("PrimaryRippingM1",                             "1.000"),
                                                          new CAlgorithmVersionInfo("SecondaryRippingM1",                           "1.000"),
                                                          new CAlgorithmVersionInfo("Quality_ChamberUniformityByCV",                "1.000"),
                                                          new CAlgorithmVersionInfo("Quality_ReferenceStabilityByCV",               "1.000"),
                                                          new CAlgorithmVersionInfo("Quality_AmplificationBySlope",                 "1.000"),
                                                          new CAlgorithmVersionInfo("Quality_BrightnessByStdLocalBackground",       "1.000"),
                                                          new CAlgorithmVersionInfo("QualityScore_WeightedFour",                    "1.000"),
                                                          new CAlgorithmVersionInfo("QualityFactoring",                             "1.000"),
                                                          new CAlgorithmVersionInfo("RawCalculation",                               "1.000"),
                                                          new CAlgorithmVersionInfo("RatioOfReferences",                            "1.000"),
                                                          new CAlgorithmVersionInfo("RatioByBkdgAndReferenceAverage",               "1.000"),
                                                          new CAlgorithmVersionInfo("RatioByReferenceAverage",                      "1.000"),
                                                          new CAlgorithmVersionInfo("AutoCtThresholdGlobal",                        "1.100"),
                                                          new CAlgorithmVersionInfo("AutoCtThresholdDetectors",                     "1.100"),
                                                          new CAlgorithmVersionInfo("InputCtThresholdGlobal",                       "1.000"),
                                                          new CAlgorithmVersionInfo("InputCtThresholdDetectors",                    "1.000"),
                                                          new CAlgorithmVersionInfo("CtCalculation",                                "1.100"),
                                                          new CAlgorithmVersionInfo("Quality_ChamberLocationConsistency",           "1.000"),
                                                          new CAlgorithmVersionInfo("QualityScore_MinimumOfFour",                   "1.000"),
                                                          new CAlgorithmVersionInfo("QualityScore_MinimumOfTwo",                    "1.000"),
                                                          new CAlgorithmVersionInfo("QualityScore_MinimumOfTwoWithCt",              "1.000"),
                                                          new CAlgorithmVersionInfo("QualityScore_ClippedWithCt",                   "1.000"),
                                                          new CAlgorithmVersionInfo("FillSampleInfo",                               "1.200"),
                                                          new CAlgorithmVersionInfo("Quality_QualityMetric",                        "1.000"),
                                                          new CAlgorithmVersionInfo("Quality_QualityMetricWithCorner",              "1.000"),
                                                          new CAlgorithmVersionInfo("CornerPoint",                                  "1.100"),
                                                          new CAlgorithmVersionInfo("BaselineRemoval",                              "1.000"),
                                                          new CAlgorithmVersionInfo("BaselineConstantRemoval",                      "1.000"),
                                                          new CAlgorithmVersionInfo("BaselineLinearRemoval",                        "1.000"),
                                                          new CAlgorithmVersionInfo("DeltaCtSampleCalculation",                     "0.100"),
                                                          new CAlgorithmVersionInfo("DeltaCtReagentCalculation",                    "0.100"),
                                                          new CAlgorithmVersionInfo("DeltaDeltaCtCalculation",                      "0.100"),
                                                          new CAlgorithmVersionInfo("FillSampleReferenceInfo",                      "0.000"),
                                                          new CAlgorithmVersionInfo("FillReagentReferenceInfo",                     "0.000"),
                                                          new CAlgorithmVersionInfo("CalibrationModelComputation",                  "0.000"),
                                                          new CAlgorithmVersionInfo("CalibrationModelApplication",                  "0.000"),
                                                          new CAlgorithmVersionInfo("FillDIDSampleInfo",                            "1.000"),
                                                          new CAlgorithmVersionInfo("CtTargetHitMarking",                           "1.000"),
                                                          new CAlgorithmVersionInfo("TargetHitCountingPerBlock",                    "1.000"),
                                                          new CAlgorithmVersionInfo("CtTargetConcentrationComputingPerBlock",       "1.000"),
                                                          new CAlgorithmVersionInfo("AutoCrossTalkAndBackgroundCorrection",         "1.000"),
                                                          new CAlgorithmVersionInfo("SNPRatioOfReferences",                         "1.000"),
                                                          new CAlgorithmVersionInfo("SelectCyclePoint",                             "1.000"),
                                                          new CAlgorithmVersionInfo("SNPRatioDataNormalization",                    "1.000"),
                                                          new CAlgorithmVersionInfo("SNPRatioDataIdentityComputation",              "1.000"),
                                                          new CAlgorithmVersionInfo("SNPRatioDataManualCorrection",                 "1.000"),
                                                          new CAlgorithmVersionInfo("kMeansClustering",                             "1.000"),
                                                          new CAlgorithmVersionInfo("AutoSNPCalling",                               "1.000"),
                                                          new CAlgorithmVersionInfo("CombineAutoAndManualCalls",                    "1.000"),
                                                          new CAlgorithmVersionInfo("FillSNPSampleInfo",                            "1.000"),
                                                          new CAlgorithmVersionInfo("InitializeManualCalls",                        "1.000"),
                                                          new CAlgorithmVersionInfo("EnumToSymbolCall",                             "1.001"),
                                                          new CAlgorithmVersionInfo("ClusterAllelicIdentification",                 "1.000"),
                                                          new CAlgorithmVersionInfo("SNPCallStatistics",                            "1.000"),
                                                          new CAlgorithmVersionInfo("MarkShiftedChambers",                          "1.000"),
                                                          new CAlgorithmVersionInfo("FillImmunoSampleInfo",                         "1.000"),
                                                          new CAlgorithmVersionInfo("ImmunoWarpingCorrection",                         "1.000"),
                                                          new CAlgorithmVersionInfo("PrimaryRippingM1Immuno",                       "1.000"),
                                                          new CAlgorithmVersionInfo("SecondaryRippingM1Immuno",                     "1.000"),
                                                          new CAlgorithmVersionInfo("CalculateDerivative",                     "1.000"),
                                                          new CAlgorithmVersionInfo("CalculateTm",                        "1.000"),
                                                          new CAlgorithmVersionInfo("RealTimePrimaryRippingM1",              "1.000"),
                                                          new CAlgorithmVersionInfo("RealTimeSecondaryRippingM1",            "1.000"),
                                                          new CAlgorithmVersionInfo("RatioTargetHitMarking",                 "1.000"),
                                                          new CAlgorithmVersionInfo("EndPointQualityScore",                  "1.000"),
                                                          new CAlgorithmVersionInfo("AutoCtThresholdPanel",                  "1.000"),
                                                          new CAlgorithmVersionInfo("InputCtThresholdPanel",                 "1.000"),
                                                          new CAlgorithmVersionInfo("RatioAutoThresholdGlobal",              "1.000"),
                                                          new CAlgorithmVersionInfo("RatioAutoThresholdPanel",               "1.000"),
                                                          new CAlgorithmVersionInfo("RatioUserThresholdGlobal",              "1.000"),
                                                          new CAlgorithmVersionInfo("RatioUserThresholdPanel",               "1.000"),
                                                          new CAlgorithmVersionInfo("MeltingCurveClustering",                     "1.000"),
                                                          new CAlgorithmVersionInfo("InitialiseMCAManualGenotypingCalls",               "1.000"),
                                                          new CAlgorithmVersionInfo("CombineMCAAutoAndManualCallsIntoFinalCalls",       "1.000"),
                                                          new CAlgorithmVersionInfo("BaselineIndvLinearRemoval",                   "1.000"),
                                                          new CAlgorithmVersionInfo("NormalizedRatioOfReferences",                 "1.000"),
                                                          new CAlgorithmVersionInfo("MeltingCurveEnumToSymbolCall",                "1.000"),
                                                          new CAlgorithmVersionInfo("MeltingCurveCallStatistics",                  "1.000"),
                                                          new CAlgorithmVersionInfo("SmoothCurves",                                "1.000"),
                                                          new CAlgorithmVersionInfo("CalculateQPCRTms",                                  "1.000"),
                                                          new CAlgorithmVersionInfo("SampleCallStatistics",                          "1.000"),
                                                          new CAlgorithmVersionInfo("CountingCells",                          "1.000"),
                                                          new CAlgorithmVersionInfo("CallStatistics",                             "1.000"),
                                                          new CAlgorithmVersionInfo("CalcClusterTrajectory",                     "1.000"),
                                                          new CAlgorithmVersionInfo("CalcClusterTrajectoryCovarianceAxes",       "1.000"),
                                                          new CAlgorithmVersionInfo("FillSampleDetectorPairKeys",              "1.000"),
                                                          new CAlgorithmVersionInfo("CNVddCtCalculation",              "1.000"),
                                                          new CAlgorithmVersionInfo("DerivativeCurveFitting",              "1.000"),
                                                          new CAlgorithmVersionInfo("AutoCtThresholdByControlGlobal",              "1.100")
                                                        };
                                                          

        //used by the changed chip analysis
        public static ChamberFinder chamberFinder;
        
        /// <summary>
        /// Entry i of this array is dispatched to entry i of m_Algorithms built in
        /// InitAlgorithmList, so the two lists must keep the same length and order. Inserting or
        /// removing a name without the matching delegate shifts every later step onto the wrong
        /// method.
        /// </summary>
        static string[] m_strAlgNames = 
        {
            "PrimaryRippingM1",                             // predefined type #0
            "SecondaryRippingM1",                           // predefined type #1 
            "Quality_ChamberUniformityByCV"  ,              // predefined type #2 
            "Quality_ReferenceStabilityByCV" ,              // predefined type #3 
            "Quality_AmplificationBySlope"   ,              // predefined type #4 
            "Quality_BrightnessByStdLocalBackground",       // predefined type #5 
            "QualityScore_WeightedFour",                    // predefined type #6 
            "QualityFactoring",                             // predefined type #7 
            "RawCalculation",                               // predefined type #8 
            "RatioOfReferences",                            // predefined type #9 
            "RatioByBkdgAndReferenceAverage",               // predefined type #10 
            "RatioByReferenceAverage",                      // predefined type #11 
            "AutoCtThresholdGlobal",                        // predefined type #12 
            "AutoCtThresholdDetectors",                     // predefined type #13 
            "InputCtThresholdGlobal",                       // predefined type #14 
            "InputCtThresholdDetectors" ,                   // predefined type #15 
            "CtCalculation",                                // predefined type #16  
            "Quality_ChamberLocationConsistency",           // predefined type #17  
            "QualityScore_MinimumOfFour",                   // predefined type #18 
            "QualityScore_MinimumOfTwo",                    // predefined type #19 
            "QualityScore_MinimumOfTwoWithCt",              // predefined type #20 
            "QualityScore_ClippedWithCt",                   // predefined type #21 
            "FillSampleInfo",                               // predefined type #22 
            "Quality_QualityMetric",                        // predefined type #23
            "Quality_QualityMetricWithCorner",              // predefined type #24
            "CornerPoint",                                   // predefined type #25
            "BaselineRemoval",                               // predefined type #26
            "BaselineConstantRemoval",                      // predefined type #27
            "BaselineLinearRemoval",                        // predefined type #28
            "DeltaCtSampleCalculation",                      // predefined type #29
            "DeltaCtReagentCalculation",                   // predefined type #30
            "DeltaDeltaCtCalculation",                     // predefined type #31
            "FillSampleReferenceInfo",                     // predefined type #32
            "FillReagentReferenceInfo",                    // predefined type #33     
            "CalibrationModelComputation",                  // predefined type #34
            "CalibrationModelApplication",                  // predefined type #35  
            "FillDIDSampleInfo",                            // predefined type #36
            "CtTargetHitMarking",                             // predefined type #37
            "TargetHitCountingPerBlock",                     // predefined type #38
            "CtTargetConcentrationComputingPerBlock",         // predefined type #39
            "FillSNPInfo",                                   // predefined type #40
            "AutoCrossTalkAndBackgroundCorrection",          // predefined type #41
            "SNPRatioOfReferences",                          // predefined type #42
            "SelectCyclePoint",                              // predefined type #43
            "SNPRatioDataNormalization",                     // predefined type #44
            "SNPRatioDataIdentityComputation",               // predefined type #45
            "SNPRatioDataManualCorrection",                  // predefined type #46
            "kMeansClustering",                              // predefined type #47
            "ClusterAllelicIdentification",                  // predefined type #48
            "AutoSNPCalling",                                // predefined type #49
            "CombineAutoAndManualCalls",                     // predefined type #50
            "FillSNPSampleInfo",                             // predefined type #51
            "InitializeManualCalls",                         // predefined type #52
            "EnumToSymbolCall",                              // predefined type #53
            "SNPCallStatistics",                             // predefined type #54
            "MarkShiftedChambers",                           // predefined type #55
            "FillImmunoSampleInfo",                          // predefined type #56 
            "ImmunoWarpingCorrection",                       // predefined type #57 
            "PrimaryRippingM1Immuno",
            "SecondaryRippingM1Immuno",
            "CalculateDerivative",                            // predefined type #60 
            "CalculateTm",                                   // predefined type #61 
            
            "RealTimePrimaryRippingM1",
            "RealTimeSecondaryRippingM1",                    // predefined type #63
            "RatioTargetHitMarking",                         // predefined type #64 
            "EndPointQualityScore",                          // predefined type #65
            "AutoCtThresholdPanel",                          // predefined type #66
            "InputCtThresholdPanel",                          // predefined type #67
            "RatioAutoThresholdGlobal",                       // predefined type #68
            "RatioAutoThresholdPanel",                       // predefined type #69
            "RatioUserThresholdGlobal",                          // predefined type #70             
            "RatioUserThresholdPanel",                       // predefined type #71
            "MeltingCurveClustering",                              // predefined type #72
            "InitialiseMCAManualGenotypingCalls",            // predefined type #73
            "CombineMCAAutoAndManualCallsIntoFinalCalls",    // predefined type #74
            "BaselineIndvLinearRemoval",                     // predefined type #75
            "NormalizedRatioOfReferences",                   // predefined type #76
            "MeltingCurveEnumToSymbolCall",                  // predefined type #77
            "MeltingCurveCallStatistics",                    // predefined type #78
            "SmoothCurves",                                  // predefined type #79     
            "CalculateQPCRTms",                              // predefined type #80      
            "SampleCallStatistics",                          // predefined type #81    
            "CountingCells",                          // predefined type #82 
            "CallStatistics",                          // predefined type #83 
            "CalcClusterTrajectory",                   // predefined type #84
            "CalcClusterTrajectoryCovarianceAxes",      // predefined type #85
            "FillSampleDetectorPairKeys",                // predefined type #86
            "CNVddCtCalculation",  // predefined type #87
            "DerivativeCurveFitting",     // predefined type #88 
            "AutoCtThresholdByControlGlobal"         // predefined type #89  
         };

        /// <summary>
        /// This bounds the search loop in ExcuteAlgorithm. It is set from the name array when the
        /// type initializes and set again whenever the delegate table is built, so it tracks the
        /// name count even if the array were reassigned.
        /// </summary>
        static int m_iNumAlgorithms = m_strAlgNames.Length;
        /// <summary>
        /// Stays null until InitAlgorithmList runs. The field is private and so are the wrappers,
        /// so code outside this class can reach a step only by name through ExcuteAlgorithm.
        /// </summary>
        static AlgorithmDelegate[] m_Algorithms;
        /// <summary>
        /// ExcuteAlgorithm tests this flag before every lookup. While it is false, that call builds
        /// the delegate table again before searching.
        /// </summary>
        static bool m_bInited = false;

        /// <summary>
        /// Matches case-insensitively by upper-casing both sides. A null name throws rather than
        /// returning NameUnknown.
        /// </summary>
        public static eAnalysisERROR VerifyName(string strName)
        {
            // Walks the names in list order and stops at the first case-insensitive match. It
            // reads only the name array, so it works before InitAlgorithmList has ever run and
            // does not touch chamberFinder.
            for (int iName = 0; iName < m_strAlgNames.Length; iName++)
            {
                // ToUpper with no argument follows the current culture, and both sides go through
                // the same call. For example "ctcalculation" and "CtCalculation" both become
                // "CTCALCULATION" and match, although ExcuteAlgorithm would reject the lower-case
                // spelling.
                if (strName.ToUpper() == m_strAlgNames[iName].ToUpper())
                {
                    // A match only confirms that the name is in the table. Nothing runs, and no
                    // input, output or parameter shape is checked.
                    return eAnalysisERROR.Success; // name existing
                }

            }

            // Also the result for an empty string, since no entry in the table is empty.
            return eAnalysisERROR.NameUnknown;      // name not existing
        }

        /// <summary>
        /// Matching here uses Equals, so it is case-sensitive. A name that passes VerifyName in
        /// different casing still returns NameUnknown here. A null name throws.
        /// </summary>
        public static eAnalysisERROR ExcuteAlgorithm(string strAlgName, ArrayList input, ref ArrayList output,
                                            ArrayList pars)
        {
            // The table must exist before the index found below is used to read it. Without this
            // step m_Algorithms is still null on the first call and indexing it throws.
            if (!m_bInited)             // put here for lazy Init
            {
                InitAlgorithmList();
            }

            // Stays -1 when no name matches. That is the only way NameUnknown is returned from
            // this method.
            int index = -1;
            // Names in the table are all distinct, so at most one can match. The break keeps the
            // first match and skips the rest of the scan.
            for (int iAlg = 0; iAlg < m_iNumAlgorithms; iAlg++)
            {
                // String.Equals(string) compares ordinally, character by character. A name with a
                // trailing space, such as "CtCalculation ", therefore misses and ends as
                // NameUnknown.
                if (strAlgName.Equals(m_strAlgNames[iAlg]))
                {
                    // The same index serves both tables. "CtCalculation" sits at position 16, so
                    // m_Algorithms[16], the CtCalculation wrapper, is the delegate that runs.
                    index = iAlg;
                    break;
                }

            }

            // An unknown name returns before any step is invoked, so the caller's output list is
            // left exactly as it was passed in.
            if (index == -1)
            {
                return eAnalysisERROR.NameUnknown;      // name not existing
            }

            // Every wrapper forwards to the static chamberFinder, so it must be assigned before
            // the first call. Otherwise the step throws after its type checks pass.
            return m_Algorithms[index](input, ref output, pars);
        }

        /// <summary>
        /// Each entry is a method group converted to AlgorithmDelegate, so every step must keep the
        /// shape (ArrayList input, ref ArrayList output, ArrayList pars) returning eAnalysisERROR,
        /// or the table stops compiling. Calling this again replaces the array with a new one
        /// holding the same methods. The wrappers keep no state of their own, so a rebuild changes
        /// only the array instance.
        /// </summary>
        static void InitAlgorithmList()
        {
            // Recomputed from the name array so the dispatch loop bound always equals the number
            // of names.
            m_iNumAlgorithms = m_strAlgNames.Length;
            // Delegates are listed in exactly the order of m_strAlgNames. Index 40 must stay
            // FillSNPInfo and index 89 AutoCtThresholdByControlGlobal, or ExcuteAlgorithm runs a
            // different step than the one named.
            m_Algorithms = new AlgorithmDelegate[]
            {
                PrimaryRippingM1,
                SecondaryRippingM1,

                Quality_ChamberUniformityByCV,
                Quality_ReferenceStabilityByCV,
                Quality_AmplificationBySlope,
                Quality_BrightnessByStdLocalBackground,
                QualityScore_WeightedFour,
                QualityFactoring,

                RawCalculation,
                RatioOfReferences,
                RatioByBkdgAndReferenceAverage,
                RatioByReferenceAverage,

                AutoCtThresholdGlobal,
                AutoCtThresholdDetectors,

                InputCtThresholdGlobal,
                InputCtThresholdDetectors,

                CtCalculation,

                Quality_ChamberLocationConsistency,
                QualityScore_MinimumOfFour,
                QualityScore_MinimumOfTwo,
                QualityScore_MinimumOfTwoWithCt,
                QualityScore_ClippedWithCt,

                FillSampleInfo,
                Quality_QualityMetric,
                Quality_QualityMetricWithCorner,

                CornerPoint,

                BaselineRemoval,
                BaselineConstantRemoval,
                BaselineLinearRemoval,

                DeltaCtSampleCalculation,
                DeltaCtReagentCalculation,
                DeltaDeltaCtCalculation,
                FillSampleReferenceInfo,
                FillReagentReferenceInfo,
                CalibrationModelComputation,
                CalibrationModelApplication,
                FillDIDSampleInfo,

                CtTargetHitMarking,
                TargetHitCountingPerBlock,
                CtTargetConcentrationComputingPerBlock,

                FillSNPInfo,

                AutoCrossTalkAndBackgroundCorrection,

                SNPRatioOfReferences,

                SelectCyclePoint,

                SNPRatioDataNormalization,

                SNPRatioDataIdentityComputation,

                SNPRatioDataManualCorrection,

                kMeansClustering,
                ClusterAllelicIdentification,
                AutoSNPCalling,
                CombineAutoAndManualCalls,

                FillSNPSampleInfo,
                InitializeManualCalls,
                EnumToSymbolCall,
                SNPCallStatistics,

                MarkShiftedChambers,

                FillImmunoSampleInfo,
                ImmunoWarpingCorrection,
                PrimaryRippingM1Immuno,
                SecondaryRippingM1Immuno,

                CalculateDerivative,

                CalculateTm,

                RealTimePrimaryRippingM1,
                RealTimeSecondaryRippingM1,
                RatioTargetHitMarking,

                EndPointQualityScore,

                AutoCtThresholdPanel,
                InputCtThresholdPanel,
                RatioAutoThresholdGlobal,
                RatioAutoThresholdPanel,
                RatioUserThresholdGlobal,
                RatioUserThresholdPanel,

                MeltingCurveClustering,
                InitialiseMCAManualGenotypingCalls,
                CombineMCAAutoAndManualCallsIntoFinalCalls,
                BaselineIndvLinearRemoval,
                NormalizedRatioOfReferences,
                MeltingCurveEnumToSymbolCall,
                MeltingCurveCallStatistics,
                SmoothCurves,
                CalculateQPCRTms,
                SampleCallStatistics,
                CountingCells,
                CallStatistics,
                CalcClusterTrajectory,
                CalcClusterTrajectoryCovarianceAxes,

                FillSampleDetectorPairKeys,

                CNVddCtCalculation,

                DerivativeCurveFitting,

                AutoCtThresholdByControlGlobal
            };

        }
        #region Chip analysis macros

        #region 01:PrimaryRippingM1

        /// <summary>
        /// Only the output frame type is checked. The input is handed to the core as is.
        /// </summary>
        static eAnalysisERROR PrimaryRippingM1(ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Verify also compares counts, so output must hold exactly one item and its runtime
            // type name must be C2D2DBoxData. The input list is never counted here, so even an
            // empty input reaches the core.
            mydatatpyes.Add("C2D2DBoxData");
            // Verify's own result is discarded on failure and DataTypeMismatch is returned
            // instead. A count mismatch and a wrong type therefore look the same to the caller.
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core takes (input, pars, ref output). Output goes by ref, so whatever list the
            // core leaves in it is what the caller of ExcuteAlgorithm sees afterwards.
            return chamberFinder.PrimaryRippingM1(input, pars, ref output);
        }

        #endregion
      
        #region 02:SecondaryRippingM1

        /// <summary>
        /// Only the output frame type is checked. The input is handed to the core as is.
        /// </summary>
        static eAnalysisERROR SecondaryRippingM1( ArrayList input, ref ArrayList output,
                                     ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Same single-frame output rule as PrimaryRippingM1. An output list holding two
            // C2D2DBoxData frames fails on count before any type is compared.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // Whatever the core returns, success or an error, passes straight back through
            // ExcuteAlgorithm.
            return chamberFinder.SecondaryRippingM1(input, pars, ref output);
        }

        #endregion

        #region 02:RealTimePrimaryRippingM1

        /// <summary>
        /// Only the output frame type is checked. The input is handed to the core as is.
        /// </summary>
        static eAnalysisERROR RealTimePrimaryRippingM1(ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // The check is identical to PrimaryRippingM1's: one C2D2DBoxData in output, input
            // unchecked. Only the core method called differs.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // Argument order matches the other ripping steps: input, pars, then output by ref.
            return chamberFinder.RealTimePrimaryRippingM1(input, pars, ref output);
        }

        #endregion

        #region 02:RealTimeSecondaryRippingM1

        /// <summary>
        /// Only the output frame type is checked. The input is handed to the core as is.
        /// </summary>
        static eAnalysisERROR RealTimeSecondaryRippingM1(ArrayList input, ref ArrayList output,
                                     ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // One C2D2DBoxData output, as in the other ripping steps. A mismatch returns before
            // chamberFinder is touched.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // The core result is returned as is, so any error code it chooses reaches the caller
            // unchanged.
            return chamberFinder.RealTimeSecondaryRippingM1(input, pars, ref output);
        }

        #endregion

        #region 15:Quality_ChamberLocationConsistency

        /// <summary>
        /// Turns one box frame into one C1D2DDouble result through the core. Both lists must hold
        /// exactly one item, and both failures report DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR Quality_ChamberLocationConsistency(ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Input is checked before output. With both lists wrong, the failure therefore comes
            // from the input check and output is never examined.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            // The same list object is reused for the output check. Without Clear, output would be
            // expected to hold two items, C2D2DBoxData then C1D2DDouble, and a correct one-item
            // output would fail on count.
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            return chamberFinder.Quality_ChamberLocationConsistency(input, pars, ref output);
        }

        #endregion

      
        #region 18:Quality_ChamberUniformityByCV

        /// <summary>
        /// Same shape as Quality_ChamberLocationConsistency: one C2D2DBoxData in, one C1D2DDouble
        /// out, with DataTypeMismatch for either failure.
        /// </summary>
        static eAnalysisERROR Quality_ChamberUniformityByCV(
                                        ArrayList input, ref ArrayList output,
                                        ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // A frame whose type only derives from C2D2DBoxData fails here, because Verify
            // compares the exact runtime type name.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // The core fills or replaces the single C1D2DDouble in output. This wrapper does not
            // look at the result.
            return chamberFinder.Quality_ChamberUniformityByCV(input, pars, ref output);
        }

        #endregion

        #region 19

        /// <summary>
        /// Box frame in, one C1D2DDouble out, the same contract as the other box-based quality
        /// steps.
        /// </summary>
        static eAnalysisERROR Quality_ReferenceStabilityByCV( ArrayList input, ref ArrayList output,
                                          ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Exactly one input item. A second frame appended to the list makes the count check
            // fail before any type is compared.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
           
            // Core order is input, pars, then output by ref, and its return value goes back
            // unchanged.
            return chamberFinder.Quality_ReferenceStabilityByCV(input, pars, ref output);
        }

        #endregion

        #region 20

        /// <summary>
        /// Unlike the neighbouring quality steps, this one reads a C2D2DDouble input rather than
        /// box data. Passing the raw box frame here fails.
        /// </summary>
        static eAnalysisERROR Quality_AmplificationBySlope(ArrayList input, ref ArrayList output,
                                           ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // A C2D2DBoxData frame in this slot fails on its type name, even though the count of
            // one matches.
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
          
            
            // Reached only when input is one C2D2DDouble and output is one C1D2DDouble.
            return chamberFinder.Quality_AmplificationBySlope(input, pars, ref output);
         }

        #endregion

        #region 21

        /// <summary>
        /// Box frame in, one C1D2DDouble out, checked in the same way as the uniformity and
        /// stability steps.
        /// </summary>
        static eAnalysisERROR Quality_BrightnessByStdLocalBackground(
                                                ArrayList input, ref ArrayList output,
                                                ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // The input check runs first. Its failure returns DataTypeMismatch without reading
            // output.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
           
            // pars is never inspected by this wrapper. Its contents and length are left entirely
            // to the core.
            return chamberFinder.Quality_BrightnessByStdLocalBackground(input, pars, ref output);
        }

        #endregion

    
        #region 23

        /// <summary>
        /// Combines four per-chamber C1D2DDouble inputs into one C1D2DDouble score through the
        /// core.
        /// </summary>
        static eAnalysisERROR QualityScore_WeightedFour(ArrayList input, ref ArrayList output,
                                        ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // All four expected names are the same, so Verify cannot tell the inputs apart.
            // Swapping two of them still passes, and only the core's use of each position gives it
            // meaning.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            // Clearing before the output check matters here. Otherwise output would be expected to
            // hold five items, not one.
            mydatatpyes.Clear();
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // Any value the core returns reaches the caller, including a non-Success code produced
            // after both checks passed.
            return chamberFinder.QualityScore_WeightedFour(input, pars, ref output);


        }

        #endregion

        #region 22

        /// <summary>
        /// Same four-in, one-out contract as QualityScore_WeightedFour. Only the core method
        /// differs.
        /// </summary>
        static eAnalysisERROR QualityScore_MinimumOfFour(
                                        ArrayList input, ref ArrayList output,
                                        ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Exactly four C1D2DDouble inputs. Three or five items fail on count.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
         
            // Both checks have passed by this point, so the core receives four C1D2DDouble inputs
            // and a one-item C1D2DDouble output.
            return chamberFinder.QualityScore_MinimumOfFour(input, pars, ref output);
        }

        #endregion

        #region 24

        /// <summary>
        /// The two-input form of the minimum score. Input is exactly two C1D2DDouble and output
        /// exactly one.
        /// </summary>
        static eAnalysisERROR QualityScore_MinimumOfTwo(ArrayList input, ref ArrayList output,
                                        ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // With both entries sharing one type name, input order is not checked. The core alone
            // decides which position is which.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
  
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
          
            mydatatpyes.Add("C1D2DDouble"); 
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
           
            // Forwarded in the usual order: input, pars, then output by ref.
            return chamberFinder.QualityScore_MinimumOfTwo(input, pars, ref output);
        }

        #endregion

        #region 25

        /// <summary>
        /// The number of inputs chooses between two accepted shapes. The choice is made before
        /// Verify runs, from input.Count alone.
        /// </summary>
        static eAnalysisERROR QualityScore_ClippedWithCt(ArrayList input, ref ArrayList output,
                                         ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");

            // The two extra items are only expected when four or more inputs are given. With
            // exactly 2 inputs the list is two C1D2DDouble. With 3 inputs the expected count stays
            // 2, so the call fails with a count mismatch. With 4 inputs all four types are
            // checked, and with 5 or more the counts differ again.
            if (input.Count >= 4)
            {
                mydatatpyes.Add("C1D2DDouble");
                // For input.Count of 4 the expected list becomes C1D2DDouble, C1D2DDouble,
                // C1D2DDouble, C2D2DDouble. The fourth input is the only
                // two-dimensional-per-chamber frame accepted by this step.
                mydatatpyes.Add("C2D2DDouble"); //= algorithm #28 result
            }

            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C1D2DDouble");  
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
          

            // Output is always a single C1D2DDouble, whichever input shape was accepted.
            return chamberFinder.QualityScore_ClippedWithCt(input, pars, ref output);
        }
        #endregion

        #region 26

        /// <summary>
        /// Three C1D2DDouble inputs, one C1D2DDouble output. Unlike QualityScore_ClippedWithCt, no
        /// input count is optional.
        /// </summary>
        static eAnalysisERROR QualityScore_MinimumOfTwoWithCt(ArrayList input, ref ArrayList output,
                                              ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();

           // Three inputs exactly. Two or four inputs fail on count.
           mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
           
            // The core's result is returned unchanged.
            return chamberFinder.QualityScore_MinimumOfTwoWithCt(input, pars, ref output);
        }
        #endregion

        #region 27

        /// <summary>
        /// Error codes here are WrongInput/WrongOutputDataTypeProvided, not DataTypeMismatch.
        /// Callers that test for one code will miss the other.
        /// </summary>
        static eAnalysisERROR RawCalculation(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // The input is the box frame whose per-cell ave values will be copied. A list of two
            // frames fails the count check and returns WrongInputDataTypeProvided.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
         
            // The output frame must already exist in output[0]. The loop below fills its cells but
            // never creates the frame itself.
            mydatatpyes.Add("C2D2DUshort");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
          

            // The casts cannot fail here because Verify has just matched the type names of item 0
            // in each list.
            C2D2DBoxData pInDataFrame = (C2D2DBoxData)input[0];
            // Only item 0 of each list is used, and Verify has already made each list exactly one
            // item long.
            C2D2DUshort pOutDataFrame = (C2D2DUshort)output[0];

            // Each nonzero entry of pars[0] to pars[5] sets one bit. For example, pars {1, 0, 1,
            // 0, 0, 1} gives 0x01 | 0x04 | 0x20 = 0x25. A zero entry leaves its bit clear, and any
            // nonzero value, negative included, sets it.
            int cflag = 0;
            // pars must hold at least six entries, each a boxed int. A boxed long or double throws
            // InvalidCastException, and a shorter list throws ArgumentOutOfRangeException.
            if ((int)pars[0] != 0) cflag |= 0x01;
            if ((int)pars[1] != 0) cflag |= 0x02;
            if ((int)pars[2] != 0) cflag |= 0x04;
            if ((int)pars[3] != 0) cflag |= 0x08;
            if ((int)pars[4] != 0) cflag |= 0x10;
            if ((int)pars[5] != 0) cflag |= 0x20;
            
            
            // Dim[2] and Dim[3] index the grid of boxes in the frame. The output frame's m_data
            // must already be sized at least that large.
            for (int j = 0; j < (int)pInDataFrame.Dim[2]; j++)
            {
                // The inner grid loop runs Dim[3] times for every j. A 2 x 3 grid of boxes
                // therefore visits six [j, k] cells.
                for (int k = 0; k < (int)pInDataFrame.Dim[3]; k++)
                {
                    C2DBoxData pInBox = pInDataFrame.m_data[j, k];
                    // Each output cell is replaced with a new array shaped like its input box, so
                    // the output shape always follows the input, whatever was there before.
                    pOutDataFrame.m_data[j, k] = new C2DUshort(pInBox.Dim);
                    ((ZenrevioData_base)pOutDataFrame.m_data[j,k]).Init();

                        // Dim[0] is the row count and Dim[1] the column count of one box. For
                        // example, a 4 x 6 box copies 24 ave values.
                        for (int iy = 0; iy < (int)pInBox.Dim[0]; iy++)
                        {
                            for (int ix = 0; ix < (int)pInBox.Dim[1]; ix++)
                            {

                                // Only the ave member of each input cell is taken, giving one
                                // value per cell at the same [iy, ix] position in the new output
                                // box.
                                pOutDataFrame.m_data[j, k].m_data[iy, ix] =
                                    pInBox.m_data[iy, ix].ave;
                                }
                            }
                        }
                    }
                   
            // Success is returned whenever the loops finish. Nothing inside them reports an error,
            // so a failure here can only appear as an exception.
            return eAnalysisERROR.Success;
        }
        #endregion

        #region 28

        /// <summary>
        /// One box frame in, one C2D2DDouble out. Failures use the input and output specific codes
        /// rather than DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR RatioOfReferences(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // The input check runs first. A wrong input returns WrongInputDataTypeProvided even
            // when output is also wrong.
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
           
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
           
            // The core takes (input, ref output, pars) here, unlike most steps, which pass pars
            // second.
            return chamberFinder.RatioOfReferences(input, ref output, pars);
        }
        #endregion

        #region 29
        #region MMM
        /// <summary>
        /// Reduces one box frame to one C1D2DDouble through the core. Input and output failures
        /// carry separate codes.
        /// </summary>
        static eAnalysisERROR CountingCells(ArrayList input, ref ArrayList output,
                                                ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }

            // This core call uses the common order, with pars second, unlike the ratio steps
            // around it.
            return chamberFinder.CountingCells(input, pars, ref output);
        }

        /// <summary>
        /// Same checks as RatioOfReferences: one C2D2DBoxData in, one C2D2DDouble out, with input
        /// and output specific error codes.
        /// </summary>
        static eAnalysisERROR NormalizedRatioOfReferences(
                                       ArrayList input, ref ArrayList output,
                                       ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C2D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }

            // As in RatioOfReferences, the core takes output by ref in the second position and
            // pars last.
            return chamberFinder.NormalizedRatioOfReferences(input, ref output, pars);
        }
        #endregion
        /// <summary>
        /// One box frame in, one C2D2DDouble out, checked and reported in the same way as
        /// RatioOfReferences.
        /// </summary>
        static eAnalysisERROR RatioByBkdgAndReferenceAverage(
                                          ArrayList input, ref ArrayList output,
                                          ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
           
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
           
            
            // pars is passed last here, matching the other ratio cores.
            return chamberFinder.RatioByBkdgAndReferenceAverage(input, ref output, pars);
        }

        /// <summary>
        /// Same contract as RatioByBkdgAndReferenceAverage. Only the core method differs.
        /// </summary>
        static eAnalysisERROR RatioByReferenceAverage(
                                        ArrayList input, ref ArrayList output,
                                        ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
          
            // The core receives (input, ref output, pars) and its code comes back unchanged.
            return chamberFinder.RatioByReferenceAverage(input, ref output, pars);
        }

        /// <summary>
        /// Input and output must each be exactly one C2D2DDouble. The step maps one curve frame to
        /// another of the same type.
        /// </summary>
        static eAnalysisERROR SmoothCurves(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars) 
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Because input and output share one type name, passing the same list for both still
            // passes Verify. Whether that is meaningful is decided in the core.
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
           
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
           
            
            // Core order is input, ref output, then pars, as in the ratio steps.
            return chamberFinder.SmoothCurves(input, ref output, pars);
        }

        #endregion

        #region 30
        #region MMM
        /// <summary>
        /// Two C1D2DDouble inputs and a single C2DDouble output. Either failure uses the input or
        /// output specific code.
        /// </summary>
        static eAnalysisERROR AutoCtThresholdGlobal(
                            ArrayList input, ref ArrayList output,
                            ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Both expected names are equal, so Verify cannot tell which input is which. The core
            // relies on their positions.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
            
            // Output is one C2DDouble, a different type from the inputs, so an input-shaped list
            // passed as output fails on type.
            mydatatpyes.Add("C2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
            
            // The core takes pars before input here. Keep this order when editing the call.
            return chamberFinder.AutoCtThresholdGlobal(pars, input, ref output);
        }

        /// <summary>
        /// Checks exactly as AutoCtThresholdGlobal does. Only the core method reached after the
        /// checks differs.
        /// </summary>
        static eAnalysisERROR AutoCtThresholdByControlGlobal(
                            ArrayList input, ref ArrayList output,
                            ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Two C1D2DDouble inputs. A third item of any type fails on count.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }

            // pars comes first in this core call, as in AutoCtThresholdGlobal.
            return chamberFinder.AutoCtThresholdByControlGlobal(pars, input, ref output);
        }


        #endregion
        /// <summary>
        /// Same two-in, one-out shape as the global threshold step. Only the core method differs.
        /// </summary>
        static eAnalysisERROR AutoCtThresholdDetectors(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Input order is not distinguishable by Verify because both entries are C1D2DDouble.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
           
            mydatatpyes.Add("C2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
           
            // The core takes pars first, then input, then output by ref.
            return chamberFinder.AutoCtThresholdDetectors(pars, input, ref output);
        }
        #region MMM
        /// <summary>
        /// Only the output list is checked. Input items are passed through without any type check,
        /// so the core must cope with whatever it receives.
        /// </summary>
        static eAnalysisERROR InputCtThresholdGlobal(
                                    ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();

            // Output is exactly one C2DDouble, the same shape the automatic threshold steps
            // produce.
            mydatatpyes.Add("C2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
            
            // Input reaches the core whatever its length or types, because only output was
            // verified.
            return chamberFinder.InputCtThresholdGlobal(pars, input, ref output);
        }
        #endregion
        /// <summary>
        /// Only the output list is checked. Input is passed through unverified.
        /// </summary>
        static eAnalysisERROR InputCtThresholdDetectors(
                            ArrayList input, ref ArrayList output,
                            ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();

            // One C2DDouble output, the same shape as InputCtThresholdGlobal.
            mydatatpyes.Add("C2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
          
            // pars first, then the unverified input, then output by ref.
            return chamberFinder.InputCtThresholdDetectors(pars, input,  ref output);
        }
        /// <summary>
        /// Same checks as AutoCtThresholdGlobal: two C1D2DDouble in, one C2DDouble out.
        /// </summary>
        static eAnalysisERROR AutoCtThresholdPanel(
                               ArrayList input, ref ArrayList output,
                               ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Both inputs carry the same type name, so their order is left to the core.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
           
            // The core's return value goes straight back to the caller.
            return chamberFinder.AutoCtThresholdPanel(pars, input, ref output);
        }
        #region MMM
        /// <summary>
        /// Only the output list is checked. Input is passed through unverified.
        /// </summary>
        static eAnalysisERROR InputCtThresholdPanel(
                            ArrayList input, ref ArrayList output,
                            ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();

            // One C2DDouble output is required. A two-item output list fails on count.
            mydatatpyes.Add("C2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
           
            // pars first, then input, then output by ref.
            return chamberFinder.InputCtThresholdPanel(pars, input, ref output);
        }
         #endregion
        #endregion

        #region 32

        /// <summary>
        /// No type or count check is made here. Whatever lists are passed go straight to the core.
        /// Note the core's argument order: pars first.
        /// </summary>
        static eAnalysisERROR QualityFactoring(
                            ArrayList input, ref ArrayList output,
                            ArrayList pars)
        {
            // Because nothing is checked, a null or empty list passes through here, and any
            // handling of it is up to the core.
            return chamberFinder.QualityFactoring(pars, input, ref output);
        }
        #endregion

        #region 31

        /// <summary>
        /// Input is exactly three items in a fixed order of three different types. Output takes one
        /// to three C1D2DDouble.
        /// </summary>
        static eAnalysisERROR CtCalculation(
                             ArrayList input, ref ArrayList output,
                             ArrayList pars)
        {
            ArrayList mydatatpyes = new ArrayList();
            // The three input types differ, so unlike the all-C1D2DDouble steps, Verify here does
            // enforce their order.
            mydatatpyes.Add("C2D2DDouble");

            mydatatpyes.Add("C2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C1D2DDouble");

            // Output may hold 1, 2 or 3 C1D2DDouble items. Any count above 3 still expects only 3
            // and fails the count check.
            if (output.Count > 1) mydatatpyes.Add("C1D2DDouble");
            if (output.Count > 2) mydatatpyes.Add("C1D2DDouble");
            
            // A failing output returns WrongOutputDataTypeProvided. A failing input returned
            // WrongInputDataTypeProvided before this point.
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
           
            
            // The core method is named Ct, not CtCalculation.
            return chamberFinder.Ct(input, ref output, pars);
        }

        #region CurveFittingMethod
        /// <summary>
        /// Failing input returns WrongInputDataTypeProvided and failing output returns
        /// WrongOutputDataTypeProvided, matching CtCalculation's codes.
        /// </summary>
        static eAnalysisERROR DerivativeCurveFitting(
                            ArrayList input, ref ArrayList output,
                            ArrayList pars)
        {
            ArrayList mydatatpyes = new ArrayList();
            // The input order is checked strictly, because the two names differ. The ushort frame
            // must come before the box frame.
            mydatatpyes.Add("C2D2DUshort");
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
            // Output positions 0, 2 and 3 are C1D2DDouble and position 1 is C2D2DDouble. Putting
            // the two-dimensional frame anywhere else fails.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }


            // The core takes pars first. Input is exactly one C2D2DUshort then one C2D2DBoxData,
            // and output is exactly four items in the listed order.
            return chamberFinder.DerivativeCurveFitting(pars, input, ref output);
        }
        #endregion
        #endregion

        #region 33

        /// <summary>
        /// Input must be exactly these seven items in this order. Failing input returns
        /// DataTypeMismatch, and failing output returns WrongOutputDataTypeProvided.
        /// </summary>
        static eAnalysisERROR CalibrationModelComputation(
                                      ArrayList input, ref ArrayList output,
                                      ArrayList pars)
        {
            // Builds one C2DCalibrationModel from seven ordered inputs through the core.
            ArrayList mydatatpyes = new ArrayList();

            // Items 0 and 1 share the name C2DString, so Verify cannot catch those two being
            // swapped. The other types are distinct from their neighbours.
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DDouble");

            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C1D2DByte");
            mydatatpyes.Add("C1D2DDouble");

            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            // Output must be exactly one C2DCalibrationModel. This is the item
            // CalibrationModelApplication later expects at input position 5.
            mydatatpyes.Add("C2DCalibrationModel");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
          
            // The core takes input, pars, then output by ref.
            return chamberFinder.CalibrationModelComputation(input, pars, ref output);
        }

        /// <summary>
        /// Same input layout as CalibrationModelComputation, except item 5 is the computed
        /// C2DCalibrationModel instead of a C1D2DByte.
        /// </summary>
        static eAnalysisERROR CalibrationModelApplication(
                                      ArrayList input, ref ArrayList output,
                                      ArrayList pars)
        {
            // Applies a calibration model to produce one C1D2DDouble. Both checks must pass before
            // the core runs.
            ArrayList mydatatpyes = new ArrayList();

            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DDouble");

            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C1D2DString");
            // Position 5 holds the model, the output of CalibrationModelComputation. A C1D2DByte
            // here, as the computation step takes, fails.
            mydatatpyes.Add("C2DCalibrationModel");
            mydatatpyes.Add("C1D2DDouble");


            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            // Output is exactly one C1D2DDouble, and a failure reports
            // WrongOutputDataTypeProvided.
            mydatatpyes.Add("C1D2DDouble");
            
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
           
            // Same core argument order as CalibrationModelComputation.
            return chamberFinder.CalibrationModelApplication(input, pars, ref output);
        }

        #endregion

        #region 14
        /// <summary>
        /// Input is exactly three C1D2DBool, and output is exactly three C1D1DInt.
        /// </summary>
        static eAnalysisERROR CallStatistics(ArrayList input, ref ArrayList output,
                                      ArrayList pars)
        {
            // Input failures return WrongInputDataTypeProvided and output failures return
            // WrongOutputDataTypeProvided.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DBool");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
            // All three outputs share one type name, so their order is not checked. The core
            // decides what goes in each.
            mydatatpyes.Add("C1D1DInt");
            mydatatpyes.Add("C1D1DInt");
            mydatatpyes.Add("C1D1DInt");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongOutputDataTypeProvided;
            }
            // The core takes input, pars, then output by ref.
            return chamberFinder.CallStatistics(input, pars, ref output);
        }
        #endregion

        #region 16

        /// <summary>
        /// Only the output shape is checked (exactly these eight items). Input and pars go to the
        /// core unverified.
        /// </summary>
        static eAnalysisERROR FillSampleInfo(ArrayList input, ref ArrayList output,
                                         ArrayList pars) 
        {
            // The eight output slots mix C2DString, C2DDouble and C1D2DString. Verify enforces
            // their order, except where neighbouring entries share a name.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DDouble");
            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");
            // Output is the only list checked, and a failure returns DataTypeMismatch.
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // Input and pars reach the core as passed, including null.
            return chamberFinder.FillSampleInfo(input, pars, ref output);
        }
        #endregion

        #region 51

        /// <summary>
        /// Only the output shape is checked (exactly these seven items).
        /// </summary>
        static eAnalysisERROR FillDIDSampleInfo(ArrayList input, ref ArrayList output,
                                         ArrayList pars)
        {
           
            // The seven output types must appear in exactly this order. A C2DInt at position 4 is
            // what sets this step apart from FillSampleInfo.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DDouble");
            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DInt");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C1D2DString");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // The core is reached only after the output shape matches.
            return chamberFinder.FillDIDSampleInfo(input, pars, ref output);
        }
        #endregion

        #region 41

        /// <summary>
        /// Only the output shape is checked (exactly these seven items).
        /// </summary>
        static eAnalysisERROR FillSNPSampleInfo(ArrayList input, ref ArrayList output,
                                          ArrayList pars)
        {
            // Output is six C2DString with one C1D2DString at position 3. Only that position is
            // distinguishable, so swapping any two C2DString entries still passes.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C1D2DString");

            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");

            mydatatpyes.Add("C2DString");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
           
            // Input and pars are forwarded unverified.
            return chamberFinder.FillSNPSampleInfo(input, pars, ref output);
        }
        #endregion

        #region 52

        /// <summary>
        /// Only the output shape is checked: one C1D2DInt.
        /// </summary>
        static eAnalysisERROR InitialiseMCAManualGenotypingCalls(
                                    ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {
            // Exactly one C1D2DInt output. A C2DInt, as InitializeManualCalls expects, fails here.
            ArrayList mydatatpyes = new ArrayList();

            mydatatpyes.Add("C1D2DInt");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
           

            // Input and pars reach the core unverified.
            return chamberFinder.InitialiseMCAManualGenotypingCalls(input, pars, ref output);
        }

        /// <summary>
        /// Input failures give WrongInputDataTypeProvided while output failures give
        /// DataTypeMismatch, a different pairing from the other steps nearby.
        /// </summary>
        static eAnalysisERROR CombineMCAAutoAndManualCallsIntoFinalCalls(
                                      ArrayList input, ref ArrayList output,
                                      ArrayList pars)
        {
            ArrayList mydatatpyes = new ArrayList();

            // Two C1D2DInt, then one C1D2DDouble. The first two share a name, so their order is
            // not checked.
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();

            // Output is exactly one C1D2DInt.
            mydatatpyes.Add("C1D2DInt");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
           
            
            // Forwarded in the usual order: input, pars, then output by ref.
            return chamberFinder.CombineMCAAutoAndManualCallsIntoFinalCalls(input, pars, ref output);
        }

        #endregion

        #region 53

        /// <summary>
        /// Only the output shape is checked: one C2DInt.
        /// </summary>
        static eAnalysisERROR InitializeManualCalls(
                                        ArrayList input, ref ArrayList output,
                                        ArrayList pars) 
        {
            // One C2DInt output is required. Input is not checked and may be empty.
            ArrayList mydatatpyes = new ArrayList();

            mydatatpyes.Add("C2DInt");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core receives input and pars exactly as given.
            return chamberFinder.InitializeManualCalls(input, pars, ref output);
        }

       
        /// <summary>
        /// Input failure returns WrongInputDataTypeProvided and output failure returns
        /// DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR Quality_QualityMetric(ArrayList input, ref ArrayList output,
                                          ArrayList pars)
        {
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
           
            // Output is exactly one C1D2DDouble.
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
           
            return chamberFinder.Quality_QualityMetric(input, pars, ref output);
        }

        /// <summary>
        /// Same codes as Quality_QualityMetric, with an extra C1D2DInt input after the curve frame.
        /// </summary>
        static eAnalysisERROR Quality_QualityMetricWithCorner(ArrayList input, 
            ref ArrayList output, ArrayList pars)
        {
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DDouble");
            // The second input is the C1D2DInt, in the same position as the first output of
            // CornerPoint.
            mydatatpyes.Add("C1D2DInt");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
           
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
          
            // The core takes input, pars, then output by ref.
            return chamberFinder.Quality_QualityMetricWithCorner(input,  pars, ref output);
        }

        /// <summary>
        /// Only the output is checked, and it expects the two-dye box type rather than
        /// C2D2DBoxData.
        /// </summary>
        static eAnalysisERROR PrimaryRippingM1Immuno(
                                              ArrayList input, ref ArrayList output,
                                              ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // A C2D2DBoxData frame, which the non-Immuno ripping steps accept, fails here on its
            // type name.
            mydatatpyes.Add("C2D2DTwoDyeBoxData");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // Input is not counted or typed before this call.
            return chamberFinder.PrimaryRippingM1Immuno(input, pars, ref output);
        }



        /// <summary>
        /// Only the output is checked, and it expects the two-dye box type rather than
        /// C2D2DBoxData.
        /// </summary>
        static eAnalysisERROR SecondaryRippingM1Immuno(
                                              ArrayList input, ref ArrayList output,
                                              ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Same single two-dye frame output as PrimaryRippingM1Immuno.
            mydatatpyes.Add("C2D2DTwoDyeBoxData");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // The core result comes back unchanged.
            return chamberFinder.SecondaryRippingM1Immuno(input, pars, ref output);
        }

        /// <summary>
        /// Reads one two-dye box frame. Input failures return WrongInputDataTypeProvided and output
        /// failures return DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR ImmunoWarpingCorrection(
                                        ArrayList input, ref ArrayList output,
                                        ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // The input must be the same two-dye frame type the Immuno ripping steps write as
            // their output.
            mydatatpyes.Add("C2D2DTwoDyeBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.WrongInputDataTypeProvided;
            }
            mydatatpyes.Clear();
           
            // Output must be exactly six C1D2DInt followed by one C1D2DDouble.
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // Reached only when the input is one two-dye frame and the output has the seven listed
            // items.
            return chamberFinder.ImmunoWarpingCorrection(input, pars, ref output);
        }

        
        /// <summary>
        /// Only the output shape is checked (exactly these ten items).
        /// </summary>
        static eAnalysisERROR FillImmunoSampleInfo(ArrayList input, ref ArrayList output,
                                          ArrayList pars)
        {
            // Ten output slots. C2DString and C1D2DString entries alternate in groups, and Verify
            // enforces their order wherever neighbours differ.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DDouble");
            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");

            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C1D2DString");

            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DString");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // Input and pars are passed through unverified.
            return chamberFinder.FillImmunoSampleInfo(input, pars, ref output);
        }

        

        #endregion


        /// <summary>
        /// Checks that the list holds exactly as many items as DataTypeList and that item idx has a
        /// runtime type whose short name (no namespace) equals DataTypeList[idx]. Order matters:
        /// the pair {C1D2DDouble, C1D2DInt} does not match a list holding the same objects swapped.
        /// A null item throws, because GetType is called on it.
        /// </summary>
        static eAnalysisERROR Verify(ArrayList input, ArrayList DataTypeList)
        {
            // The count is checked first, so an extra or missing trailing item is reported as an
            // argument-count mismatch before any type is looked at.
            if (input.Count != DataTypeList.Count) return eAnalysisERROR.Number_Of_Arguments_Mismatch;

            // Stays false unless some item's type name differs from its expected entry.
            bool  bDataTypeMatch= false;
            // When both lists are empty the loop is skipped and Success follows. No caller passes
            // an empty type list, so an empty checked list always fails on count.
            for (int idx =0; idx<input.Count; idx++)
            {
                // Only the exact type name matches. A subclass of the expected type has a
                // different Name and is rejected.
                if (!input[idx].GetType().Name.Equals(DataTypeList[idx]))
                {
                    // The flag is set on the first mismatching item, and the loop stops there.
                    bDataTypeMatch = true;
                    break;
                }
            }

            // True here means item idx failed. Items after it were never examined.
            if (bDataTypeMatch)
            {
                 // This code is returned for output lists too. Callers replace it with their own
                 // error code, so the value seen by ExcuteAlgorithm depends on the step.
                 return eAnalysisERROR.WrongInputDataTypeProvided;
            }

            // Reached only when counts are equal and every name matched in position.
            return eAnalysisERROR.Success;
        }

        #endregion


        #region      Melting curve algorithm


        /// <summary>
        /// One curve frame in, two outputs out. Both failures return DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR CornerPoint(ArrayList input, ref ArrayList output,
                                          ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Input is exactly one C2D2DDouble.
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
          
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DDouble");
            // Output order is the C1D2DInt first, then the C1D2DDouble. It is checked
            // positionally.
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
          
            // The core fills the two outputs, which the baseline steps then take as their second
            // and third inputs.
            return chamberFinder.CornerPoint(input, pars, ref output);
        }


        /// <summary>
        /// Three ordered inputs, two ordered outputs, with DataTypeMismatch for every failure.
        /// </summary>
        static eAnalysisERROR BaselineRemoval(
                                      ArrayList input, ref ArrayList output,
                                      ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DDouble");
            // Input order is curves, then C1D2DInt, then C1D2DDouble, matching the two outputs of
            // CornerPoint after the curve data.
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            // Output is a C2D2DDouble frame followed by a C1D2DDouble, in that order.
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core takes input, pars, then output by ref.
            return chamberFinder.BaselineRemoval(input, pars, ref output);
        }

      

        /// <summary>
        /// Same input and output contract as BaselineRemoval. Only the core method differs.
        /// </summary>
        static eAnalysisERROR BaselineConstantRemoval(
                                              ArrayList input, ref ArrayList output,
                                              ArrayList pars) 
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // The curve frame first, then the C1D2DInt, then the C1D2DDouble. Any other order
            // fails on type.
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            // Output order is a C2D2DDouble then a C1D2DDouble, as in the other baseline steps.
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core result is returned as is.
            return chamberFinder.BaselineConstantRemoval(input, pars, ref output);
        }
      
        /// <summary>
        /// Same checks as BaselineRemoval and BaselineConstantRemoval.
        /// </summary>
        static eAnalysisERROR BaselineLinearRemoval(
                                        ArrayList input, ref ArrayList output,
                                        ArrayList pars) 
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Exactly three inputs. The CornerPoint outputs follow the curve frame.
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
           
            // The core takes input, pars, then output by ref.
            return chamberFinder.BaselineLinearRemoval(input, pars, ref output);

        }

        /// <summary>
        /// Same checks as the other baseline removal steps. Only the core differs.
        /// </summary>
        static eAnalysisERROR BaselineIndvLinearRemoval(
                                        ArrayList input, ref ArrayList output,
                                        ArrayList pars)
        {
            //0 Algo Macro(okay)
            ArrayList mydatatpyes = new ArrayList();
            // Three ordered inputs. A fourth item fails on count.
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DInt");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

           
            // Returned unchanged from the core.
            return chamberFinder.BaselineIndvLinearRemoval(input, pars, ref output);
        }


        /// <summary>
        /// Input takes 4 or 5 items and output takes 4, 7 or 8. All failures return
        /// DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR DeltaCtSampleCalculation(
                                        ArrayList input, ref ArrayList output,
                                        ArrayList pars)
        {
            ArrayList mydatatpyes = new ArrayList();
            // The base order is two C1D2DDouble, then a C1D2DBool, then a C1D2DByte. Only the
            // first two share a name, so only they could be swapped unnoticed.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");
            // Input accepts 4 items, or 5 with a trailing C1D2DDouble. For 6 or more the expected
            // list stays at 5, so the count check fails.
            if (input.Count > 4)
            {
                mydatatpyes.Add("C1D2DDouble");
            }
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            // The output base mirrors the input base: two C1D2DDouble, one C1D2DBool, one
            // C1D2DByte.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");

            // Valid output counts are 4, 7 and 8. For example, 5 or 6 outputs expect 7 types and
            // fail on count, and 9 expects 8.
            if (output.Count > 4)
            {
                mydatatpyes.Add("C1D2DString");
                mydatatpyes.Add("C1D2DString");
                mydatatpyes.Add("C1D2DString");

                if (output.Count > 7)
                {
                    mydatatpyes.Add("C1D2DDouble");
                }
            }

            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
           
            // The core receives whichever of the accepted shapes passed.
            return chamberFinder.DeltaCtSampleCalculation(input, pars, ref output);
        }

        /// <summary>
        /// Input is fixed at 4 items, unlike DeltaCtSampleCalculation, which also takes 5. Output
        /// takes 4 or 7.
        /// </summary>
        static eAnalysisERROR DeltaCtReagentCalculation(
                                            ArrayList input, ref ArrayList output,
                                            ArrayList pars) 
        {
            ArrayList mydatatpyes = new ArrayList();
            // A fifth input item, accepted by DeltaCtSampleCalculation, fails on count here.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");

            // Output is either 4 items or 7 (three trailing C1D2DString). Any count from 5 to 6,
            // or above 7, fails the count check.
            if (output.Count > 4)
            {
                mydatatpyes.Add("C1D2DString");
                mydatatpyes.Add("C1D2DString");
                mydatatpyes.Add("C1D2DString");
            }

           
            
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core takes input, pars, then output by ref.
            return chamberFinder.DeltaCtReagentCalculation(input, pars, ref output);
        }

        /// <summary>
        /// Two C1D2DString inputs and three C1DString outputs. All failures return
        /// DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR FillSampleDetectorPairKeys(
                                       ArrayList input, ref ArrayList output,
                                       ArrayList pars) 
        {

            ArrayList mydatatpyes = new ArrayList();
            // Both inputs share one name, so their order is left to the core.
            mydatatpyes.Add("C1D2DString");
            mydatatpyes.Add("C1D2DString");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            // Output must be exactly three C1DString.
            mydatatpyes.Add("C1DString");
            mydatatpyes.Add("C1DString");
            mydatatpyes.Add("C1DString");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // Forwarded in the usual order.
            return chamberFinder.FillSampleDetectorPairKeys(input, pars, ref output);
        }


        /// <summary>
        /// Input is two groups of four, eight items in all. Output takes 4, 5 or 8 items.
        /// </summary>
        static eAnalysisERROR DeltaDeltaCtCalculation(
                                       ArrayList input, ref ArrayList output,
                                       ArrayList pars) 
        {

            ArrayList mydatatpyes = new ArrayList();
            // Each group is two C1D2DDouble, one C1D2DBool and one C1D2DByte, the same layout as
            // the DeltaCt step outputs. Verify cannot tell the two groups apart.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            // The output base is the same four-item layout as each input group.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");
            
            // Valid output counts are 4, 5 and 8. Six or seven outputs expect 8 types and fail.
            if (output.Count > 4 )
            {
                mydatatpyes.Add("C1D2DDouble");

                if ( output.Count > 5 )
                {
                    mydatatpyes.Add( "C1D2DString" );
                    mydatatpyes.Add( "C1D2DString" );
                    mydatatpyes.Add( "C1D2DString" );
                }
            }

            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core result is returned unchanged.
            return chamberFinder.DeltaDeltaCtCalculation(input, pars, ref output);
        }

        /// <summary>
        /// The largest fixed shapes in this dispatcher: 17 ordered inputs and a long fixed output
        /// list, with no optional items in either.
        /// </summary>
        static eAnalysisERROR CNVddCtCalculation(
                                       ArrayList input, ref ArrayList output,
                                       ArrayList pars) 
        {

            ArrayList mydatatpyes = new ArrayList();
            // Three four-item or five-item groups of per-chamber data. Each ends in a C1D2DBool
            // and a C1D2DByte, and three C1DString follow.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DBool");
            mydatatpyes.Add("C1D2DByte");

            // The three one-dimensional string lists close the input. A C1D2DString here fails on
            // type.
            mydatatpyes.Add("C1DString");
            mydatatpyes.Add("C1DString");
            mydatatpyes.Add("C1DString");


            // Input must be exactly these 17 items in this order. It has no optional tail.
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();

            // The output list built below has 34 entries: groups of C1D types, then C2DInt,
            // C2DBool and C2DDouble, then C1DMixtureModel and two C1DInt. An output list of any
            // other length fails on count.
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DInt");
            mydatatpyes.Add("C1DInt");
            mydatatpyes.Add("C1DInt");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DByte");

            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");

            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DBool");
            mydatatpyes.Add("C1DByte");

            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DBool");
            mydatatpyes.Add("C1DByte");

            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DBool");
            mydatatpyes.Add("C1DByte");

            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DBool");
            mydatatpyes.Add("C1DByte");

            // The two-dimensional entries begin here, after 28 one-dimensional ones.
            mydatatpyes.Add("C2DInt");
            mydatatpyes.Add("C2DBool");
           
            mydatatpyes.Add("C2DDouble");

            // The mixture model slot is position 31, counting from zero.
            mydatatpyes.Add("C1DMixtureModel"); 
            mydatatpyes.Add("C1DInt");
            mydatatpyes.Add("C1DInt");            

            // Output must be exactly 36 items in this order, including one C1DMixtureModel.
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core takes input, pars, then output by ref.
            return chamberFinder.CNVddCtCalculation(input, pars, ref output);
        }
        
        /// <summary>
        /// Only the output shape is checked: one C2DString.
        /// </summary>
        static eAnalysisERROR FillSampleReferenceInfo(ArrayList input, ref ArrayList output,
                                            ArrayList pars)
        {
            // Exactly one C2DString output. Input and pars go to the core unverified.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2DString");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core result is returned unchanged.
            return chamberFinder.FillSampleReferenceInfo(input, pars, ref output);
        }



        /// <summary>
        /// Only the output shape is checked: one C1D2DString.
        /// </summary>
        static eAnalysisERROR FillReagentReferenceInfo(ArrayList input, ref ArrayList output,
                                            ArrayList pars) 
        {
            // Exactly one C1D2DString output, the one-dimensional-per-chamber counterpart of
            // FillSampleReferenceInfo.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C1D2DString");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // Input and pars reach the core as given.
            return chamberFinder.FillReagentReferenceInfo(input, pars, ref output);
        }
        #endregion



        #region Template

        /// <summary>
        /// Returns Success without reading or changing input, output or pars. It has no entry in
        /// m_Algorithms, so no name reaches it through ExcuteAlgorithm.
        /// </summary>
        static eAnalysisERROR AlgTemplate(
                                 ArrayList input, ref ArrayList output,
                                 ArrayList pars) 
        {

             return eAnalysisERROR.Success;
        }

        #endregion
        /// <summary>
        /// One C1D2DDouble and one C1D2DByte in, one C1D2DBool out. Every failure returns
        /// DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR CtTargetHitMarking(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars)
        {

            ArrayList mydatatpyes = new ArrayList();
            // The two input types differ, so their order is enforced.
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C1D2DByte");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                 return eAnalysisERROR.DataTypeMismatch;
            }

            mydatatpyes.Clear();
            mydatatpyes.Add("C1D2DBool"); 
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core takes input, pars, then output by ref.
            return chamberFinder.CtTargetHitMarking(input, pars, ref output);
        }

        /// <summary>
        /// A C2D2DDouble frame and a C1D2DByte in, one C1D2DDouble out.
        /// </summary>
        static eAnalysisERROR RatioAutoThresholdGlobal(
                                    ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {

            ArrayList mydatatpyes = new ArrayList();
            // The frame must come first. Swapping the two inputs fails on type at position 0.
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DByte");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                    return eAnalysisERROR.DataTypeMismatch;
            }

            mydatatpyes.Clear();
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // Forwarded in the usual order and returned unchanged.
            return chamberFinder.RatioAutoThresholdGlobal(input, pars, ref output);
        }

        /// <summary>
        /// Same checks as RatioAutoThresholdGlobal. Only the core method differs.
        /// </summary>
        static eAnalysisERROR RatioAutoThresholdPanel(
                                    ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DByte");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            mydatatpyes.Clear();
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core result comes back as is.
            return chamberFinder.RatioAutoThresholdPanel(input, pars, ref output);
        }

       
        /// <summary>
        /// Only the output list is checked. Input is passed through unverified.
        /// </summary>
        static eAnalysisERROR RatioUserThresholdGlobal(
                                    ArrayList input, ref ArrayList output,
                                    ArrayList pars) 
        {
            // Exactly one C1D2DDouble output, the same shape the automatic ratio thresholds
            // produce.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // Input and pars reach the core unverified.
            return chamberFinder.RatioUserThresholdGlobal(input, pars, ref output);
        }

        /// <summary>
        /// Only the output list is checked. Input is passed through unverified.
        /// </summary>
        static eAnalysisERROR RatioUserThresholdPanel(
                                    ArrayList input, ref ArrayList output,
                                    ArrayList pars
                                    )
        {
            // One C1D2DDouble output, the same as RatioUserThresholdGlobal.
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // Forwarded unchanged.
            return chamberFinder.RatioUserThresholdPanel(input, pars, ref output);
        }

        /// <summary>
        /// Three ordered inputs: the ratio frame, a C1D2DByte and a C1D2DDouble. Output is one
        /// C1D2DBool.
        /// </summary>
        static eAnalysisERROR RatioTargetHitMarking(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars)
        {

            ArrayList mydatatpyes = new ArrayList();
            // All three input names differ, so their order is fully enforced.
            mydatatpyes.Add("C2D2DDouble");
            mydatatpyes.Add("C1D2DByte");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            mydatatpyes.Add("C1D2DBool");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            // The core takes input, pars, then output by ref.
            return chamberFinder.RatioTargetHitMarking(input, pars, ref output);
        }

        /// <summary>
        /// One box frame in, one C1D2DDouble out. Both failures return DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR EndPointQualityScore(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars)
        {
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
          
            // The core result is returned unchanged.
            return chamberFinder.EndPointQualityScore(input, pars, ref output);
        }

        /// <summary>
        /// One C1D2DBool in, one C2DInt out. This shape takes the C1D2DBool that CtTargetHitMarking
        /// and RatioTargetHitMarking produce.
        /// </summary>
        static eAnalysisERROR TargetHitCountingPerBlock(
                                    ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {

            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C1D2DBool");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C2DInt");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
          
            // Forwarded in the usual order.
            return chamberFinder.TargetHitCountingPerBlock(input, pars, ref output);
        }
        /// <summary>
        /// Input pairs a C2DInt, the TargetHitCountingPerBlock output shape, with a C1D2DDouble, in
        /// that order.
        /// </summary>
        static eAnalysisERROR CtTargetConcentrationComputingPerBlock(
                                    ArrayList input, ref ArrayList output,
                                    ArrayList pars)
        {

            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2DInt");
            mydatatpyes.Add("C1D2DDouble");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            // Output pairs a C2DDouble with a C1DString, in that order.
            mydatatpyes.Add("C2DDouble");
            mydatatpyes.Add("C1DString");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core takes input, pars, then output by ref.
            return chamberFinder.CtTargetConcentrationComputingPerBlock(input, pars, ref output);
        }
    
        /// <summary>
        /// One box frame in, one C2DBool out. Both failures return DataTypeMismatch.
        /// </summary>
        static eAnalysisERROR MarkShiftedChambers(ArrayList input, ref ArrayList output,
                                    ArrayList pars) 
        {
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C2DBool");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
             
            // The core result is returned as is.
            return chamberFinder.MarkShiftedChambers(input, pars, ref output);
        }

        
        /// <summary>
        /// Only the output shape is checked: one C1D2DString.
        /// </summary>
        static eAnalysisERROR FillSNPInfo(ArrayList input, ref ArrayList output, 
                                        ArrayList pars) 
        {
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C1D2DString");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }

            // Input and pars reach the core unverified.
            return chamberFinder.FillSNPInfo(input, pars, ref output);
        }

        /// <summary>
        /// Box frame in, one C2D2DUshort out, the same output type RawCalculation writes.
        /// </summary>
        static eAnalysisERROR AutoCrossTalkAndBackgroundCorrection(ArrayList input, 
                                          ref ArrayList output, ArrayList pars) 
        {
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DBoxData");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C2D2DUshort");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // Forwarded in the usual order.
            return chamberFinder.AutoCrossTalkAndBackgroundCorrection(input, pars, ref output);
        }

        /// <summary>
        /// Takes the C2D2DUshort frame, the output type of AutoCrossTalkAndBackgroundCorrection,
        /// and yields one C2D2DDouble.
        /// </summary>
        static eAnalysisERROR SNPRatioOfReferences(ArrayList input, 
                                           ref ArrayList output, ArrayList pars) 
        {
            ArrayList mydatatpyes = new ArrayList();
            mydatatpyes.Add("C2D2DUshort");
            if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            mydatatpyes.Clear();
            
            mydatatpyes.Add("C2D2DDouble");
            if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
            {
                return eAnalysisERROR.DataTypeMismatch;
            }
            
            // The core result is returned unchanged.
            return chamberFinder.SNPRatioOfReferences(input, pars, ref output);
        }

       
    /// <summary>
    /// One curve frame in, one C1D2DDouble out. Both failures return DataTypeMismatch.
    /// </summary>
    static eAnalysisERROR SelectCyclePoint(ArrayList input, 
                                     ref ArrayList output, ArrayList pars)
    {
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C2D2DDouble");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        mydatatpyes.Add("C1D2DDouble");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // The core takes input, pars, then output by ref.
        return chamberFinder.SelectCyclePoint(input, pars, ref output);
    }

    /// <summary>
    /// Three or four ordered inputs, one C1D2DDouble out.
    /// </summary>
    static eAnalysisERROR SNPRatioDataNormalization(ArrayList input, 
                                             ref ArrayList output, ArrayList pars)
    {
        ArrayList mydatatpyes = new ArrayList();
        // A C1D2DDouble, then a C2DInt, then a C2DString. All three differ, so order is enforced.
        // Five inputs expect four and fail on count.
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DString");
        // A fourth C2DBool input is optional, so valid input counts are 3 and 4.
        if (input.Count > 3)
        {
            mydatatpyes.Add("C2DBool");
        }

        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        mydatatpyes.Add("C1D2DDouble");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // Forwarded in the usual order.
        return chamberFinder.SNPRatioDataNormalization(input, pars, ref output);
    }

    /// <summary>
    /// One C1D2DDouble in, one out. The same list passed for both would still pass Verify.
    /// </summary>
    static eAnalysisERROR SNPRatioDataIdentityComputation(ArrayList input, 
                                                   ref ArrayList output, ArrayList pars) 
    {
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C1D2DDouble");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        mydatatpyes.Add("C1D2DDouble");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // The core result is returned unchanged.
        return chamberFinder.SNPRatioDataIdentityComputation(input, pars, ref output);
    }

    

    /// <summary>
    /// Same one-in, one-out C1D2DDouble contract as SNPRatioDataIdentityComputation.
    /// </summary>
    static eAnalysisERROR SNPRatioDataManualCorrection(ArrayList input, 
                                               ref ArrayList output, ArrayList pars) 
    {
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C1D2DDouble");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();
        
        mydatatpyes.Add("C1D2DDouble");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // Forwarded in the usual order.
        return chamberFinder.SNPRatioDataManualCorrection(input, pars, ref output);
    }

    /// <summary>
    /// Same input rules as SNPRatioDataNormalization. Output is a single C2DClusterModel.
    /// </summary>
    static eAnalysisERROR kMeansClustering(ArrayList input, 
                                     ref ArrayList output, ArrayList pars) 
    {
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DString");
        // A fourth C2DBool input is optional, so valid input counts are 3 and 4.
        if (input.Count > 3)
        {
            mydatatpyes.Add("C2DBool");
        }
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        // The model written here is the C2DClusterModel that the allelic identification and
        // calling steps expect as their second input.
        mydatatpyes.Add("C2DClusterModel");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // The core takes input, pars, then output by ref.
        return chamberFinder.kMeansClustering(input, pars, ref output);
    }

    /// <summary>
    /// Two or three inputs, with the cluster model second. Output takes 3 or 6 items.
    /// </summary>
    static eAnalysisERROR ClusterAllelicIdentification(ArrayList input, 
                                              ref ArrayList output, ArrayList pars) 
    {
        ArrayList mydatatpyes = new ArrayList();
        // Four inputs expect three and fail on count.
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C2DClusterModel");
        // A third C2DBool input is optional, so valid input counts are 2 and 3.
        if (input.Count > 2)
        {
            mydatatpyes.Add("C2DBool");
        }
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        // The base output starts with a C2DClusterModel, then a C1DInt and a C1DDouble.
        mydatatpyes.Add("C2DClusterModel");
        mydatatpyes.Add("C1DInt");
        mydatatpyes.Add("C1DDouble");
        // Output holds either 3 items or 6. Counts 4 and 5 expect 6 and fail on count.
        if (output.Count > 3)
        {
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");
            mydatatpyes.Add("C1DDouble");

        }
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // The core result is returned unchanged.
        return chamberFinder.ClusterAllelicIdentification(input, pars, ref output);
    }

    /// <summary>
    /// Same input rules as ClusterAllelicIdentification. Output is a C2DInt followed by a
    /// C2DDouble.
    /// </summary>
    static eAnalysisERROR AutoSNPCalling(ArrayList input, 
                                  ref ArrayList output, ArrayList pars)
    {
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C2DClusterModel");
        // A third C2DBool input is optional, so valid input counts are 2 and 3.
        if (input.Count > 2)
        {
            mydatatpyes.Add("C2DBool");
        }
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        // The two output types differ, so swapping them fails on type.
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DDouble");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // Forwarded in the usual order.
        return chamberFinder.AutoSNPCalling(input, pars, ref output);
    }

    /// <summary>
    /// Three or eight inputs, and 8 or 9 outputs. All failures return DataTypeMismatch.
    /// </summary>
    static eAnalysisERROR SNPCallStatistics(ArrayList input, 
                                     ref ArrayList output, ArrayList pars)
    {
        ArrayList mydatatpyes = new ArrayList();
          // The base starts with two C2DInt, which Verify cannot tell apart, then a C2DDouble.
          mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DDouble");
        // Input is either the 3 base items or 8 items. Counts from 4 to 7 expect 8 and fail.
        if ( input.Count > 3 )
        {
            mydatatpyes.Add("C1D2DDouble");
            mydatatpyes.Add("C2DInt");
            mydatatpyes.Add("C2DString");
            mydatatpyes.Add("C2DBool");
            mydatatpyes.Add("C2DClusterModel");

        }
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        // Two C1DDouble, then six C1DInt. Ten outputs expect nine and fail on count.
        mydatatpyes.Add("C1DDouble");
        mydatatpyes.Add("C1DDouble");
        mydatatpyes.Add("C1DInt");
        mydatatpyes.Add("C1DInt");
        mydatatpyes.Add("C1DInt");
        mydatatpyes.Add("C1DInt");
        mydatatpyes.Add("C1DInt");
        mydatatpyes.Add("C1DInt");
            // Output is 8 items, or 9 with a trailing C1DDouble.
            if (output.Count > 8)
            {
            mydatatpyes.Add("C1DDouble");
        }
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // The core takes input, pars, then output by ref.
        return chamberFinder.SNPCallStatistics(input, pars, ref output);
    }

    /// <summary>
    /// Three or four inputs, and two or three outputs.
    /// </summary>
    static eAnalysisERROR SampleCallStatistics(ArrayList input,
                                    ref ArrayList output, ArrayList pars)
    {
        ArrayList mydatatpyes = new ArrayList();
        // The same three-item base as SNPCallStatistics. Five inputs expect four and fail.
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DDouble");
        // Input is 3 items, or 4 with a trailing C1D2DString.
        if ( input.Count > 3)
        {
            mydatatpyes.Add("C1D2DString");

        }
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        // Four outputs expect three and fail on count.
        mydatatpyes.Add("C1DDouble");
        mydatatpyes.Add("C1DDouble");
        // Output is 2 items, or 3 with a trailing C1DDouble.
        if (output.Count > 2)
        {
            mydatatpyes.Add("C1DDouble");
        }
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }

        // Forwarded in the usual order.
        return chamberFinder.SampleCallStatistics(input, pars, ref output);
    }

    /// <summary>
    /// A C2DInt and a C2D2DDouble in, two C2D2DDouble out, all in fixed order.
    /// </summary>
    static eAnalysisERROR CalcClusterTrajectory(ArrayList input,
                                    ref ArrayList output, ArrayList pars)
    {
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2D2DDouble");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        // The two outputs share one name, so their order is left to the core.
        // CalcClusterTrajectoryCovarianceAxes reads them back in the same positions.
        mydatatpyes.Add("C2D2DDouble");
        mydatatpyes.Add("C2D2DDouble");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
         
        // The core result is returned unchanged.
        return chamberFinder.CalcClusterTrajectory(input, pars, ref output);
    }

    static eAnalysisERROR CalcClusterTrajectoryCovarianceAxes(ArrayList input,
                                    ref ArrayList output, ArrayList pars)
    {
        // Input is the C2DInt followed by the two C2D2DDouble outputs of CalcClusterTrajectory, in
        // that order.
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2D2DDouble");
        mydatatpyes.Add("C2D2DDouble");
       
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        // Output is exactly one C2D2DDouble.
        mydatatpyes.Add("C2D2DDouble");

        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }

        // The core takes input, pars, then output by ref.
        return chamberFinder.CalcClusterTrajectoryCovarianceAxes(input, pars, ref output);
    }

  

    /// <summary>
    /// Three or four inputs, one C2DInt output.
    /// </summary>
    static eAnalysisERROR CombineAutoAndManualCalls(ArrayList input, 
                                               ref ArrayList output, ArrayList pars) 
    {
        ArrayList mydatatpyes = new ArrayList();
        // The two leading C2DInt share a name, so Verify does not enforce which one comes first.
        // Five inputs expect four and fail.
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DInt");
        mydatatpyes.Add("C2DDouble");
        // Input is 3 items, or 4 with a trailing C2DBool.
        if ( input.Count > 3)
        {
            mydatatpyes.Add("C2DBool");
        }

        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        mydatatpyes.Add("C2DInt");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // Forwarded in the usual order.
        return chamberFinder.CombineAutoAndManualCalls(input, pars, ref output);
    }

    /// <summary>
    /// All failures return DataTypeMismatch. The input and output counts are chosen independently
    /// of each other.
    /// </summary>
    static eAnalysisERROR EnumToSymbolCall(ArrayList input, 
                                    ref ArrayList output, ArrayList pars)
    {
        ArrayList mydatatpyes = new ArrayList();
        // Three inputs expect two and fail on count, as do three outputs.
        mydatatpyes.Add("C2DInt");
        // Input is a single C2DInt, or 2 items with a C1D2DString second. Output likewise takes
        // one or two C2DString items.
        if (input.Count > 1)
        {
            mydatatpyes.Add("C1D2DString");
        }
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        mydatatpyes.Add("C2DString");
        if (output.Count > 1)
        {
            mydatatpyes.Add("C2DString");
        }
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        // The core takes input, pars, then output by ref.
        return chamberFinder.EnumToSymbolCall(input, pars, ref output);
    }
        
    /// <summary>
    /// The core takes (input, ref output, pars). Output must be exactly the four listed items.
    /// </summary>
    static eAnalysisERROR CalculateDerivative(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars)
    {

        // Input failures return WrongInputDataTypeProvided and output failures return
        // WrongOutputDataTypeProvided.
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C2D2DDouble");
        mydatatpyes.Add("C2DString");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.WrongInputDataTypeProvided;
        }
        mydatatpyes.Clear();

        // Frame, two C2DDouble, frame. Only the boundaries between C2D2DDouble and C2DDouble are
        // enforced, not swaps within a pair of equal names.
        mydatatpyes.Add("C2D2DDouble");
        mydatatpyes.Add("C2DDouble");
        mydatatpyes.Add("C2DDouble");
        mydatatpyes.Add("C2D2DDouble");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.WrongOutputDataTypeProvided;
        }


        return chamberFinder.CalculateDerivative(input, ref output, pars);

    }

    /// <summary>
    /// One curve frame in, four ordered outputs. Failures use the input and output specific codes.
    /// </summary>
    static eAnalysisERROR CalculateTm(
                                 ArrayList input, ref ArrayList output,
                                 ArrayList pars)
    {

        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C2D2DDouble");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.WrongInputDataTypeProvided;
        }
        mydatatpyes.Clear();

        // Two C1D2DDouble, a C1D2DInt, then a C1D2DDouble. The C1D2DInt must sit at position 2.
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C1D2DInt");
        mydatatpyes.Add("C1D2DDouble");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.WrongOutputDataTypeProvided;
        }


        // The core takes (input, ref output, pars), as in CalculateDerivative.
        return chamberFinder.CalculateTm(input, ref output, pars);

    }

    /// <summary>
    /// One curve frame in, four outputs ending in a C1D2DByte.
    /// </summary>
    static eAnalysisERROR CalculateQPCRTms(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars)
    {

        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C2D2DDouble");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.WrongInputDataTypeProvided;
        }
        mydatatpyes.Clear();

        // Three C1D2DDouble, then the byte list. The byte list at any earlier position fails on
        // type.
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C1D2DByte");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.WrongOutputDataTypeProvided;
        }


        // Core order is input, ref output, then pars.
        return chamberFinder.CalculateQPCRTms(input, ref output, pars);
    }
    /// <summary>
    /// Input must be exactly six items in this order. The core takes (input, ref output, pars).
    /// </summary>
    static eAnalysisERROR MeltingCurveClustering(
                                ArrayList input, ref ArrayList output,
                                ArrayList pars) 
    {
        // Failures return WrongInputDataTypeProvided or WrongOutputDataTypeProvided.
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C2D2DDouble");
        mydatatpyes.Add("C1D2DDouble");
        mydatatpyes.Add("C1D2DInt");
        mydatatpyes.Add("C2DString");
        mydatatpyes.Add("C2DDouble");
        mydatatpyes.Add("C2DDouble");
        if (Verify (input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.WrongInputDataTypeProvided;
        }
        mydatatpyes.Clear();
        
        // Output is a C1D2DInt followed by a C1D2DDouble, the same pair of types CornerPoint
        // writes.
        mydatatpyes.Add("C1D2DInt");
        mydatatpyes.Add("C1D2DDouble");
        
        if (Verify (output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.WrongOutputDataTypeProvided;
        }
        
       
        // The core result is returned unchanged.
        return chamberFinder.MeltingCurveClustering(input, ref output, pars);
    }

    /// <summary>
    /// One C1D2DInt in, one C1D2DString out. Both failures return DataTypeMismatch.
    /// </summary>
    static eAnalysisERROR MeltingCurveEnumToSymbolCall(ArrayList input, 
                                   ref ArrayList output, ArrayList pars) 
    {
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C1D2DInt");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();
    
        mydatatpyes.Add("C1D2DString");
        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        
        
        // The core takes input, pars, then output by ref.
        return chamberFinder.MeltingCurveEnumToSymbolCall(input, pars, ref output);
    }

    /// <summary>
    /// Output must be exactly fifteen one-dimensional items: two C1D1DDouble followed by thirteen
    /// C1D1DInt.
    /// </summary>
    static eAnalysisERROR MeltingCurveCallStatistics(
                                 ArrayList input, ref ArrayList output,
                                 ArrayList pars) 
    {
        // Takes the same three-item input layout as CombineMCAAutoAndManualCallsIntoFinalCalls.
        // All failures return DataTypeMismatch.
        ArrayList mydatatpyes = new ArrayList();
        mydatatpyes.Add("C1D2DInt");
        mydatatpyes.Add("C1D2DInt");
        mydatatpyes.Add("C1D2DDouble");
        if (Verify(input, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }
        mydatatpyes.Clear();

        // Output types here are C1D1D rather than C1D2D, so a per-chamber C1D2DInt in any slot
        // fails on type.
        mydatatpyes.Add("C1D1DDouble");
        mydatatpyes.Add("C1D1DDouble");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");

        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");
        mydatatpyes.Add("C1D1DInt");

        if (Verify(output, mydatatpyes) != eAnalysisERROR.Success)
        {
            return eAnalysisERROR.DataTypeMismatch;
        }

        
        // Forwarded in the usual order, and the core's code is returned unchanged.
        return chamberFinder.MeltingCurveCallStatistics(input, pars, ref output);
    }

    }
}

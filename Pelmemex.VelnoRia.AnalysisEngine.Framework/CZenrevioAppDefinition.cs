/*
 * Loads an analysis pipeline from a parsed XML tree, checks it, runs its algorithms in list order
 * and writes their results to CSV text. Initialize fills the data, choice and algorithm arrays and
 * gives m_dataObjectList one slot per data element. It then runs the name checks and applies
 * framework defaults, followed by registry overrides. The run methods find each algorithm's inputs
 * among the data objects already produced and allocate its outputs into the matching slots, so
 * later algorithms read what earlier ones wrote. The export methods read those slots by data name
 * and append blocks to one file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Drawing;
using System.Windows.Forms;

using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>
    /// Holds one analysis pipeline read from the "VelnoRia" XML definition: data elements, choices,
    /// algorithms, the data objects they produce, and chip geometry and threshold defaults. The
    /// [OptionalField] members are reset in SetOptionalDataToDefault after loading.
    /// </summary>
    [Serializable]
    public class CZenrevioAppDefinition : CZenrevioBase
    {
        public ArrayList m_reserved;
        public string m_strSoftwareVersion;
        public string m_strSoftwareBuildVersion;

        public CZenrevioAppInfo m_appInfo;
        public CZenrevioAppType m_appType;
        /**< Define all the data elements used in the framework */
        public CZenrevioData[] m_dataList;
        /**< Define all the data element choices used in the framework */
        public CZenrevioChoice[] m_choiceList;
        /**< Define all the algorithms used in the framework */
        public CZenrevioAlgorithm[] m_algList;
        /**< Array of data objects used in the framework */
        public ZenrevioData_base[] m_dataObjectList;
        /**< Define all the dimensions used in the framework */
        public ArrayList m_alDims;
        // Parameter List Starts
        public string[] m_strDyes;
        /// <summary>
        /// These counts start at -1. The export loops and InitializeDefaults use them as loop
        /// bounds. Color 0 is the passive reference, and colors from 1 up are probes, which match
        /// objChipRun.probeTypeArray at color minus one.
        /// </summary>
        public int m_iNumXWells = -1;
        public int m_iNumYWells = -1;
        public int m_iNumShoots = -1;
        public int m_iNumColors = -1;
        /**< Number of chip regions in the X direction for block based calculations when needed */
        [OptionalField]
        public int m_iNumXBlocks = -1;
        /**< Number of chip regions in the Y direction for block based calculations when needed */
        [OptionalField]
        public int m_iNumYBlocks = -1;
        public Size m_szChamber;
        /// <summary>
        /// InitializeDefaults sets this to parameter 0 of InputCtThresholdGlobal when that
        /// algorithm exists, and to 0.01 otherwise.
        /// </summary>
        public double m_dCtThresholdDefault;
        /// <summary>
        /// Built only when an InputCtThresholdDetectors algorithm exists, and otherwise stays null.
        /// Its first index is the color and its second is the X well.
        /// </summary>
        public C2DDouble m_dCtThresholdDetectorDefault;
        /// <summary>
        /// Taken from QualityFactoring parameter 0, or 0.6 when that algorithm is absent. A
        /// registry value can then replace it for gene expression and digital array application
        /// types.
        /// </summary>
        public double m_dQualityThresholdDefault;
        // this is used to make sure that the ct thresholds are loaded only after the quality factoring thresholds are setup in the tree view 
        [NonSerialized]
        public bool m_bInitManualThreshold;
        /// <summary>
        /// Set to 0.65 or to CNVddCtCalculation parameter 0, and then possibly to a registry value
        /// in SetGEAdditionalParameters.
        /// </summary>
        [OptionalField]
        public double m_dCNVThresholdDefault;

        /// <summary>
        /// Handlers are not stored on this object. Adding or removing one forwards straight to the
        /// progress event of Algorithm.chamberFinder, so subscribers hear whatever that object
        /// reports.
        /// </summary>
        public event ModuleManagement.OnVelnoRiaReportProgress BackendReportProgress
        {
            add
            {
                Algorithm.chamberFinder.BackendReportProgress += value;
            }
            remove
            {
                Algorithm.chamberFinder.BackendReportProgress -= value;
            }
        }

        public CZenrevioAppDefinition()
        {
        }

        public override eAnalysisERROR Initialize(CXMLElement nl)
        {
            {
                // Stops if the root element is not "VelnoRia".
                if (CheckInput("VelnoRia", nl) != 0)
                {
                    return eAnalysisERROR.eINCORRECT_INPUT_PARAMETER;
                }

                // Children named anything other than the four sections below are ignored. A
                // section that appears twice replaces the arrays built from the earlier one.
                for (int i = 0; i < nl.Count; i++)
                {
                    CXMLElement n0 = (CXMLElement)nl[i];
                    if (n0.m_strElementName == "Info")
                    {
                        m_appInfo = new CZenrevioAppInfo();
                        // A failing child stops loading at once, and any sections parsed before it
                        // stay assigned.
                        eAnalysisERROR retVal = m_appInfo.Initialize(n0);
                        if (retVal != eAnalysisERROR.eNOERROR)
                        {
                            return retVal;
                        }
                    }
                    else if (n0.m_strElementName == "Application")
                    {
                        m_appType = new CZenrevioAppType();
                        eAnalysisERROR retVal = m_appType.Initialize(n0);
                        if (retVal != eAnalysisERROR.eNOERROR)
                        {
                            return retVal;
                        }
                    }
                    else if (n0.m_strElementName == "DataList")
                    {
                        // Array positions follow the child order in the XML. The same position is
                        // later used to index m_dataObjectList, so the two arrays must stay
                        // parallel.
                        m_dataList = new CZenrevioData[n0.Count];
                        for (int j = 0; j < n0.Count; ++j)
                        {
                            m_dataList[j] = new CZenrevioData();

                            CXMLElement n1 = (CXMLElement)n0[j];
                            eAnalysisERROR retVal = m_dataList[j].Initialize(n1);
                            if (retVal != eAnalysisERROR.eNOERROR)
                            {
                                return retVal;
                            }
                        }
                    }
                    else if (n0.m_strElementName == "ChoiceList")
                    {
                        m_choiceList = new CZenrevioChoice[n0.Count];
                        for (int j = 0; j < n0.Count; ++j)
                        {
                            m_choiceList[j] = new CZenrevioChoice();
                            eAnalysisERROR retVal = m_choiceList[j].Initialize((CXMLElement)n0[j]);
                            if (retVal != eAnalysisERROR.eNOERROR)
                            {
                                return retVal;
                            }
                        }
                    }
                    else if (n0.m_strElementName == "AlgorithmList")
                    {
                        m_algList = new CZenrevioAlgorithm[n0.Count];
                        for (int j = 0; j < n0.Count; ++j)
                        {
                            m_algList[j] = new CZenrevioAlgorithm();
                            eAnalysisERROR retVal = m_algList[j].Initialize((CXMLElement)n0[j]);
                            // The version is looked up by algorithm name from
                            // Algorithm.AlgorithmVersionInfo, right after each algorithm is
                            // parsed.
                            FillAlgorithmVersionInfo(m_algList[j]);
                            if (retVal != eAnalysisERROR.eNOERROR)
                            {
                                return retVal;
                            }
                        }
                    }
                }

                // Sizing the object list must come before any run method, which indexes it in
                // parallel with m_dataList. With no DataList section, reading the null array's
                // Length throws inside InitObjectList's try, and loading ends with
                // eUNABLE_TO_ALLOCATE_MEMORY.
                eAnalysisERROR err = InitObjectList();
                if (err != eAnalysisERROR.eNOERROR)
                {
                    return err;
                }
                // The checks run in a fixed order: data types, then choice data names, then
                // algorithm names, then the data and choice names each algorithm refers to. The
                // first failure's code is returned and the defaults are not applied.
                err = CheckDataTypes();
                if (err != eAnalysisERROR.eNOERROR)
                {
                    return err;
                }
                err = CheckChoiceNames();
                if (err != eAnalysisERROR.eNOERROR)
                {
                    return err;
                }
                err = CheckAlgorithmNames();
                if (err != eAnalysisERROR.eNOERROR)
                {
                    return err;
                }
                err = CheckAlgorithmDataNames();
                if (err != eAnalysisERROR.eNOERROR)
                {
                    return err;
                }

                // Framework defaults are read first so that the registry step after them can
                // overwrite both the algorithm parameters and the cached threshold defaults.
                InitializeDefaults();
                ModifyCustomDefaultFromWindowsRegistry();

                return eAnalysisERROR.eNOERROR;
            }
        }

        /// <summary>
        /// Runs every algorithm in list order, except that a used algorithm whose InputChoiceList
        /// names another algorithm makes the loop skip ahead to that one. Example with algorithms 0
        /// to 5, where algorithm 1 names algorithm 4: 0 runs, 1 runs and sets the target to 4, 2
        /// and 3 are skipped, 4 runs and clears the target, and 5 runs. The first error code
        /// returned stops the loop.
        /// </summary>
        public eAnalysisERROR ExcuteCommandList()
        {
            eAnalysisERROR lRetVal;

            int iAlgNext = -1;
            for (int iAlg = 0; iAlg < m_algList.Length; iAlg++)
            {
                // A jump is only looked up while none is pending. The target algorithm therefore
                // does not follow its own choice list in the iteration where it is reached.
                if (iAlgNext == -1 && m_algList[iAlg].UseAlgorithm == true)
                {
                    iAlgNext = GetNextAlgorithmIndex(iAlg);
                    if (iAlgNext != -1)
                    {
                        // goto index
                        lRetVal = ExcuteAlgorithmByIndex(iAlg);
                        if (lRetVal != eAnalysisERROR.eNOERROR)
                        {
                            return lRetVal;
                        }
                        // The algorithm that set the jump has already run, so it must not fall
                        // through and run a second time.
                        continue;
                    }
                }
                if (iAlgNext != -1)
                {
                    // Algorithms between the jumping one and its target are passed over without
                    // running.
                    if (iAlg < iAlgNext)
                    {
                        continue;
                    }
                    else if (iAlg == iAlgNext)
                    {
                        // Reaching the target clears the jump, so the target runs below and later
                        // algorithms can set new jumps.
                        iAlgNext = -1;
                    }
                }

                // Unused algorithms also reach this call; ExcuteAlgorithmByIndex returns eNOERROR
                // for them without doing anything.
                lRetVal = ExcuteAlgorithmByIndex(iAlg);
                if (lRetVal != eAnalysisERROR.eNOERROR)
                {
                    return lRetVal;
                }
            }

            return eAnalysisERROR.eNOERROR;
        }

        /// <summary>
        /// Takes the choice names of algorithm i in order and returns the index of the first
        /// algorithm whose name matches one exactly. The first choice with any match wins. A null
        /// or empty choice list, or no match, gives -1. Because CheckAlgorithmDataNames also
        /// requires each choice name to match a choice element (ignoring case), a jump needs a name
        /// that is valid as both a choice and an algorithm.
        /// </summary>
        private int GetNextAlgorithmIndex(int i)
        {
        
            int returnIndex = -1;
            string[] ss= m_algList[i].InputChoiceList;
            if (ss != null && ss.Length > 0)
            {
                for (int j = 0; j < ss.Length; j++)
                {
                    for (int k = 0; k < m_algList.Length; k++)
                    {
                        if (ss[j] == m_algList[k].Name)
                        {
                            returnIndex = k;
                            break;
                        }
                    }

                    if (returnIndex != -1)
                    {
                        break;
                    }
                }

            }

            return returnIndex;
        }

        public bool IsGeneratedBySameFramework(CZenrevioAppDefinition app)
        {
            bool processCustomXML = false;
            string specialProcessRegValue;
            // The special-process flag counts only when the registry value exists and reads
            // exactly "True".
            if (RegistryAccess.GetValue(RegistryAccess.SpecialFileProcess, out specialProcessRegValue))
            {
                if (specialProcessRegValue == "True")
                {
                    processCustomXML = true;
                }
            }
            // User want to re-process old file
            if ((Control.ModifierKeys == Keys.Control) & processCustomXML)
            {
                return false;
            }

            if (app == null)
            {
                return false;
            }

            // Another definition with more than five data elements, five algorithms and five data
            // objects is accepted without being compared to this one. For example, counts of 6, 6
            // and 6 return true even when this instance has 40, 30 and 40.
            if (app.m_dataList.Length > 5 && app.m_algList.Length > 5 && app.m_dataObjectList.Length > 5)
            {
                // This is a quick and hackish way to determine that the bam was definitely generated credibly, and not hand-edited in some crazy way
                return true;
            }

            // For smaller definitions, all three array lengths must equal this instance's lengths;
            // the names and contents are not compared.
            if (m_dataList.Length != app.m_dataList.Length)
            {
                return false;
            }

            if (m_algList.Length != app.m_algList.Length)
            {
                return false;
            }

            if (m_dataObjectList.Length != app.m_dataObjectList.Length)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Exact, case-sensitive search that returns the first data element with the name, or -1.
        /// </summary>
        public int GetDataIndexFromName(string str)
        {
            int returnIndex = -1;

            for (int i = 0; i < m_dataList.Length; i++)
            {
                if (str == m_dataList[i].Name)
                {
                    returnIndex = i;
                    break;
                }
            }

            return returnIndex;
        }

        /// <summary>
        /// Every slot starts null and is filled only when an algorithm lists that data element as
        /// an output and runs.
        /// </summary>
        public eAnalysisERROR InitObjectList()
        {
            try
            {
                m_dataObjectList = new ZenrevioData_base[m_dataList.Length];

            }
            catch (Exception)
            {
                return eAnalysisERROR.eUNABLE_TO_ALLOCATE_MEMORY;
            }

            return eAnalysisERROR.eNOERROR;

        }

        /// <summary>
        /// An unknown name is an error. A known name whose algorithm is switched off returns
        /// eNOERROR without running. Only the one algorithm runs; choice jumps are not followed.
        /// </summary>
        public eAnalysisERROR ExcuteAlgorithmByName(string strAlgName)
        {
            int iAlg = GetAlgoirthmIndexFromName(strAlgName);

            if (iAlg == -1)
            {
                return eAnalysisERROR.eALGORITHM_NOT_FOUND;
            }

            if (m_algList[iAlg].UseAlgorithm == false)
            {
                return eAnalysisERROR.eNOERROR;
            }

            eAnalysisERROR lRetVal = ExcuteAlgorithmByIndex(iAlg);

            return lRetVal;
        }

        /// <summary>
        /// Re-runs the pipeline from the named algorithm to the end, using the same jump rules as
        /// ExcuteCommandList, and advances an inner progress loop once per algorithm that is not
        /// skipped. The named algorithm itself is treated like any other, so if it is unused, the
        /// run simply continues with the next one.
        /// </summary>
        public eAnalysisERROR UpdateResultsFromAlgorithmName(string strAlgName)
        {
            int iAlg = GetAlgoirthmIndexFromName(strAlgName);

            if (iAlg == -1)
            {
                return eAnalysisERROR.eALGORITHM_NOT_FOUND;
            }

            eAnalysisERROR lRetVal = eAnalysisERROR.eNOERROR;


            // The inner loop is sized by GetStepCount so that the number of StepInnerLoop calls
            // below matches the algorithms actually stepped over.
            int totalSteps = GetStepCount(iAlg);
            ProgressForm.Singleton.BeginInnerLoop("Performing Analysis", totalSteps);

            int iAlgNext = -1;
            for (int iAlg_i = iAlg; iAlg_i < m_algList.Length; iAlg_i++)
            {
                if (iAlgNext == -1 && m_algList[iAlg_i].UseAlgorithm == true)
                {
                    iAlgNext = GetNextAlgorithmIndex(iAlg_i);
                    if (iAlgNext != -1)
                    {
                        // goto index
                        lRetVal = ExcuteAlgorithmByIndex(iAlg_i);
                        if (lRetVal != eAnalysisERROR.eNOERROR)
                        {
                            return lRetVal;
                        }
                        // The jumping algorithm counts as a step, because the continue that
                        // follows skips the step call at the bottom of the loop.
                        ProgressForm.Singleton.StepInnerLoop();
                        continue;
                    }
                }
                if (iAlgNext != -1)
                {
                    if (iAlg_i < iAlgNext)
                    {
                        continue;
                    }
                    else if (iAlg_i == iAlgNext)
                    {
                        iAlgNext = -1;
                    }
                }

                lRetVal = ExcuteAlgorithmByIndex(iAlg_i);
                if (lRetVal != eAnalysisERROR.eNOERROR)
                {
                    return lRetVal;
                }

                ProgressForm.Singleton.StepInnerLoop();
            }
            return eAnalysisERROR.eNOERROR;
        }

        /// <summary>
        /// Counts the algorithms from iAlg to the end, less those a choice jump would skip.
        /// Example: with 6 algorithms, iAlg 0 and algorithm 1 naming algorithm 4, the count starts
        /// at 6, algorithms 2 and 3 are subtracted, and 4 is returned. Here jumps are looked up for
        /// each algorithm without checking UseAlgorithm.
        /// </summary>
        private int GetStepCount(int iAlg)
        {
            int steps = m_algList.Length - iAlg;
            int iAlgNext = -1;
            for (int iAlg_i = iAlg; iAlg_i < m_algList.Length; iAlg_i++)
            {
                if (iAlgNext == -1)
                {
                    iAlgNext = GetNextAlgorithmIndex(iAlg_i);
                    if (iAlgNext != -1)
                    {
                        continue;
                    }
                }

                if (iAlgNext != -1)
                {
                    if (iAlg_i < iAlgNext)
                    {
                        // Do Not Perform the Algorithm because re-doing already performed operation.
                        steps--;
                        continue;
                    }
                    else
                    {
                        iAlgNext = -1;
                    }
                }
            }

            return steps;

        }

        public eAnalysisERROR InputAlgorithmParameters(string strAlgName, object obj)
        {
            return eAnalysisERROR.eNOERROR;
        }

        /// <summary>
        /// Exact, case-sensitive search that returns the first algorithm with the name, or -1. The
        /// default and registry code depend on it to find algorithms by fixed names.
        /// </summary>
        public int GetAlgoirthmIndexFromName(string strAlgName)
        {
            int returnValue = -1;
            for (int i = 0; i < m_algList.Length; ++i)
            {
                if (strAlgName == m_algList[i].Name)
                {
                    returnValue = i;
                    break;
                }
            }

            return returnValue;
        }

		/// <summary>
		/// Writes, in order, the dose meter table, raw data for every color including the passive
		/// reference, and background data for every color, all labelled with probe names and
		/// chamber IDs. With export_processed_curves set, it also writes amplification and melting
		/// curves for the probe colors. The int results of the export calls are not checked, so
		/// eNOERROR is returned even if a block was skipped.
		/// </summary>
		public eAnalysisERROR ExportRippingResults(string szInputFile, string szOutputFile, ChipRun objChipRun, bool export_processed_curves = false)
		{
            ExportDoseMeterReading(szOutputFile, true, true, objChipRun);

			for (int i = 0; i < m_iNumColors; ++i)
			{
				ExportRawData(szOutputFile, true, i, true, objChipRun);
			}

			for (int i = 0; i < m_iNumColors; ++i)
			{
                ExportBkgdData(szOutputFile, true, i, true, objChipRun);
			}

            if (export_processed_curves)
            {
                // Curves start at color 1 because ExportCurves returns -1 for color 0 without
                // writing anything.
                for (int i = 1; i < m_iNumColors; ++i)
                {
                    ExportCurves(szOutputFile, true, i, "CtCurves", "Amplification Curves", true, objChipRun);
                }

                for (int i = 1; i < m_iNumColors; ++i)
                {
                    ExportCurves(szOutputFile, true, i, "FirstOrderDerivative", "Melting Curves", true, objChipRun);
                }
            }
			return eAnalysisERROR.eNOERROR;
		}

        /// <summary>
        /// Appends every per-probe block (Ct values, quality, quality metric, curves, ratios) for
        /// colors 1 and up. Raw data, background data and chamber locations are written for probes
        /// first and for the passive reference (color 0) last. The dose meter table goes at the
        /// end. Labels here use dye names and sample/detector positions rather than chamber IDs.
        /// </summary>
        public eAnalysisERROR ExportAll(string szInputFile, string szOutputFile, ChipRun objChipRun)
        {
            for (int i = 1; i < m_iNumColors; ++i)
            {
                ExportCtValues(szOutputFile, true, i);
            }

            for (int i = 1; i < m_iNumColors; ++i)
            {
                ExportCtQuality(szOutputFile, true, i);
            }

            for (int i = 1; i < m_iNumColors; ++i)
            {
                ExportCtQualityMetric(szOutputFile, true, i);
            }


            for (int i = 1; i < m_iNumColors; ++i)
            {
                ExportCtCurves(szOutputFile, true, i);
            }

            for (int i = 1; i < m_iNumColors; ++i)
            {
                ExportRatioCurves(szOutputFile, true, i);
            }

            for (int i = 1; i < m_iNumColors; ++i)
            {
                ExportRawData(szOutputFile, true, i, false, objChipRun);
            }
            // The passive reference block follows the probe blocks, which puts it last in each
            // group.
            ExportRawData(szOutputFile, true, 0, false, objChipRun);

            for (int i = 1; i < m_iNumColors; ++i)
            {
                ExportBkgdData(szOutputFile, true, i, false, objChipRun);
            }
            ExportBkgdData(szOutputFile, true, 0, false, objChipRun);

            for (int i = 1; i < m_iNumColors; ++i)
            {
                ExportChamberLocations(szOutputFile, true, i);
            }
            ExportChamberLocations(szOutputFile, true, 0);

            ExportDoseMeterReading(szOutputFile, true, false, objChipRun);

            return eAnalysisERROR.eNOERROR;

        }

        /// <summary>
        /// Returns true only when a "RippingResults" data element is defined and an algorithm has
        /// already produced its object.
        /// </summary>
        public bool CanbeSaved()
        {
            int iIndex = GetDataIndexFromName("RippingResults");
            if (iIndex == -1) return false;

            if (m_dataObjectList[iIndex] == null) return false;

            return true;

        }

		/// <summary>
		/// Writes one grid of Ct values for a color: a title, a header of detector columns, then
		/// one row per Y well. Returns 1 for an empty file name and -1 when no "CtValues" element
		/// is defined. Each call opens its own StreamWriter, and append must be true for blocks to
		/// accumulate in the same file.
		/// </summary>
		private int ExportCtValues(string strFileName, bool append, int iColor)
		{
            string stringDelimitor = Common.Utilities.CSVDelimitor();
            int iResult = OpenFileCheck(strFileName);
			if (iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName("CtValues");

			if (iIndex < 0)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, append);

			swCsvFile.WriteLine("Ct Values for Probe " + m_strDyes[iColor]);

            string strBuffer = stringDelimitor;

			// Column headers number the X wells from 1 with two digits, e.g. X wells 0 and 11 give
			// " D01" and " D12".
			for (int j = 0; j < m_iNumXWells; j++)
			{
                strBuffer = strBuffer + String.Format(" D{0:00}", (j + 1)) + stringDelimitor;
			}
			swCsvFile.WriteLine(strBuffer);

			// The slot must already hold a C1D2DDouble, which means the algorithm producing
			// "CtValues" has run. A null slot or another type makes the cast or the member access
			// throw.
			double[,] adTemp = ((C1D2DDouble)m_dataObjectList[iIndex]).m_data[iColor].m_data;
			for (int i = 0; i < m_iNumYWells; i++)
			{
                // Rows are numbered in reverse. With 48 Y wells, i = 0 is labelled S48 and i = 47
                // is labelled S01.
                strBuffer = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    // Values are indexed [X, Y], so each row walks the X wells of one Y well. They
                    // are written with the default number format.
                    strBuffer = strBuffer + adTemp[j, i].ToString() + stringDelimitor;
				}
				swCsvFile.WriteLine(strBuffer);
			}
			swCsvFile.Close();

			return 0;
		}

        /// <summary>
        /// Same layout as ExportCtValues, but it reads "QualityScore" and writes each value with
        /// two decimals, e.g. 0.8734 becomes 0.87.
        /// </summary>
        private int ExportCtQuality(string strFileName, bool Append, int iColor)
		{
            string stringDelimitor = Common.Utilities.CSVDelimitor();
            int iResult = OpenFileCheck(strFileName);
			if(iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName("QualityScore");

			if(iIndex < 0)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, Append);

			swCsvFile.WriteLine("Ct Quality for Probe " + m_strDyes[iColor]);

			string strBuffer = stringDelimitor;

			for (int j = 0; j < m_iNumXWells; j++)
			{
                strBuffer = strBuffer + String.Format(" D{0:00}", (j + 1)) + stringDelimitor;
			}
			swCsvFile.WriteLine(strBuffer);

			double[,] temp = ((C1D2DDouble)m_dataObjectList[iIndex]).m_data[iColor].m_data;
			for (int i = 0; i < m_iNumYWells; i++)
			{
                strBuffer = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    strBuffer = strBuffer + temp[j, i].ToString("0.00") + stringDelimitor;
				}
				swCsvFile.WriteLine(strBuffer);	
			}
			swCsvFile.Close();

			return 0;
		}

		/// <summary>
		/// Same layout as ExportCtQuality, reading "QualityMetric", with two decimals per value.
		/// </summary>
		private int ExportCtQualityMetric(string strFileName, bool Append, int iColor)
		{
            string stringDelimitor = Common.Utilities.CSVDelimitor();
            int iResult = OpenFileCheck(strFileName);
			if(iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName("QualityMetric");

			if(iIndex < 0)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, Append);

			swCsvFile.WriteLine("Ct Quality Metric for Probe " + m_strDyes[iColor]);

			string strBuffer = stringDelimitor;

			for (int j = 0; j < m_iNumXWells; j++)
			{
                strBuffer = strBuffer + String.Format(" D{0:00}", (j + 1)) + stringDelimitor;
			}
			swCsvFile.WriteLine(strBuffer);

			double[,] temp = ((C1D2DDouble)m_dataObjectList[iIndex]).m_data[iColor].m_data;
			for (int i = 0; i < m_iNumYWells; i++)
			{
                strBuffer = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    strBuffer = strBuffer + temp[j, i].ToString("0.00") + stringDelimitor;
				}
				swCsvFile.WriteLine(strBuffer);	
			}
			swCsvFile.Close();

			return 0;
		}

		/// <summary>
		/// Sets the version to "0.000" first, so an algorithm whose name is not in
		/// Algorithm.AlgorithmVersionInfo keeps that value. Otherwise it copies the version of the
		/// first entry with the same name.
		/// </summary>
		private void FillAlgorithmVersionInfo(CZenrevioAlgorithm alg)
		{
			int index = -1;
			alg.Version = "0.000";
			for (int i = 0; i < Algorithm.AlgorithmVersionInfo.Length; ++i)
			{
				if (alg.Name == Algorithm.AlgorithmVersionInfo[i].Name)
				{
					index = i;
					break;
				}
			}
			if (index != -1)
			{
				alg.Version = Algorithm.AlgorithmVersionInfo[index].Version;
			}
		}


		/// <summary>
		/// Writes one line per well of a color, Y well by Y well, with its value for every shot.
		/// Each line starts with the reversed sample label and the detector label. The "CtCurves"
		/// object is indexed [shot, color] and then [X, Y].
		/// </summary>
		private int ExportCtCurves(string strFileName, bool append, int iColor)
		{
            string stringDelimitor = Common.Utilities.CSVDelimitor();
            int iResult = OpenFileCheck(strFileName);
			if (iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName("CtCurves");

			if (iIndex < 0)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, append);

			swCsvFile.WriteLine("Baseline Removed Curves for Probe " + m_strDyes[iColor]);

			string strBuffer = "Sample" + stringDelimitor + "Detector" + stringDelimitor;
			C2D2DDouble temp = (C2D2DDouble)m_dataObjectList[iIndex];
			string strRowHeader;

			for (int j = 0; j < m_iNumShoots; j++)
			{
                // The custom format "##" drops leading zeros, so shots 1 and 40 print as "1" and
                // "40".
                strBuffer = strBuffer + String.Format("{0:##}", (j + 1)) + stringDelimitor;
			}
			swCsvFile.WriteLine(strBuffer);

			for (int i = 0; i < m_iNumYWells; i++)
			{
                strRowHeader = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
                strBuffer = strRowHeader;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    strBuffer = strBuffer + String.Format("D{0:00}", (j + 1)) + stringDelimitor;

					for (int k = 0; k < m_iNumShoots; k++)
					{
                        strBuffer = strBuffer + temp.m_data[k, iColor].m_data[j, i].ToString() + stringDelimitor;
					}

					swCsvFile.WriteLine(strBuffer);
                    // Each well line restarts from the sample label, so the next detector's values
                    // do not follow the previous line's values.
                    strBuffer = strRowHeader;
				}
			}
			swCsvFile.Close();

			return 0;
		}

		/// <summary>
		/// Same layout as ExportCtCurves, reading "RatioData". The shot headers here carry a
		/// leading space.
		/// </summary>
		private int ExportRatioCurves(string strFileName, bool append, int iColor)
		{
            string stringDelimitor = Common.Utilities.CSVDelimitor();
            int iResult = OpenFileCheck(strFileName);
			if (iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName("RatioData");

			if (iIndex < 0)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, append);

			swCsvFile.WriteLine("Ratio Data for Probe " + m_strDyes[iColor]);

			string strBuffer = "Sample" + stringDelimitor + "Detector" + stringDelimitor;
			C2D2DDouble temp = (C2D2DDouble)m_dataObjectList[iIndex];
			string strRowHeader;

			for (int j = 0; j < m_iNumShoots; j++)
			{
                strBuffer = strBuffer + String.Format(" {0:##}", (j + 1)) + stringDelimitor;
			}
			swCsvFile.WriteLine(strBuffer);

			for (int i = 0; i < m_iNumYWells; i++)
			{
                strRowHeader = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
                strBuffer = strRowHeader;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    strBuffer = strBuffer + String.Format("D{0:00}", (j + 1)) + stringDelimitor;

					for (int k = 0; k < m_iNumShoots; k++)
					{
                        strBuffer = strBuffer + temp.m_data[k, iColor].m_data[j, i].ToString() + stringDelimitor;
					}

					swCsvFile.WriteLine(strBuffer);
                    strBuffer = strRowHeader;
				}
			}
			swCsvFile.Close();

			return 0;
		}

		/// <summary>
		/// Writes per-shot mean intensities from "RippingResults" for one color. With use_expid,
		/// each line starts with the chamber ID from "ExperimentID" and the title uses the probe
		/// type name. Otherwise lines use sample/detector labels and the title uses the dye name.
		/// Color 0 always uses the passive reference title.
		/// </summary>
		private int ExportRawData(string strFileName, bool Append, int iColor, bool use_expid, ChipRun objChipRun)
		{
            string stringDelimitor = Common.Utilities.CSVDelimitor();
            int iResult = OpenFileCheck(strFileName);
			if(iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName("RippingResults");
            int expid_id = DataIndexFromName("ExperimentID");
            // && binds tighter than ||. The method returns -1 when "RippingResults" is missing, or
            // when "ExperimentID" is missing and chamber IDs were asked for.
            if (iIndex < 0 || expid_id < 0 && use_expid)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, Append);
			swCsvFile.WriteLine("");
			if (iColor == 0)
			{
				swCsvFile.WriteLine("Raw Data for Passive Reference " + m_strDyes[0]);
			}
            else if (use_expid)
            {
                // Probe types are stored without the passive reference, so color 1 maps to
                // probeTypeArray[0].
                swCsvFile.WriteLine("Raw Data for Probe " + objChipRun.probeTypeArray[iColor-1].Name);
            }
            else
			{
				swCsvFile.WriteLine("Raw Data for Probe " + m_strDyes[iColor]);
			}

			string strBuffer;

            if(use_expid)
            {
                 strBuffer= "Chamber ID" + stringDelimitor;
            }
            else
            {
                strBuffer = "Sample" + stringDelimitor + "Detector" + stringDelimitor;
            }
			C2D2DBoxData temp = (C2D2DBoxData)m_dataObjectList[iIndex];
            C2DString id_data = null;
            if(use_expid)
            {
                id_data = (C2DString)m_dataObjectList[expid_id];
            }
			string strRowHeader;

			for (int j = 0; j < m_iNumShoots; j++)
			{
                strBuffer = strBuffer + String.Format(" {0:##}", (j + 1)) + stringDelimitor;
			}
			swCsvFile.WriteLine(strBuffer);

			for (int i = 0; i < m_iNumYWells; i++)
			{
                if(!use_expid)
                {
                    strBuffer = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
                }
                // In chamber-ID mode, strBuffer still holds the header text here. That text is
                // never used as a line start, because every well line below begins fresh from the
                // chamber ID.
                strRowHeader = strBuffer;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    if(use_expid)
                    {
                        // Chamber IDs are indexed [X, Y], like the intensity grids.
                        strBuffer = id_data.m_data[j, i] + stringDelimitor;
                    }
                    else
                    {
                        strBuffer = strBuffer + String.Format("D{0:00}", (j + 1)) + stringDelimitor;
                    }
					for (int k = 0; k < m_iNumShoots; k++)
					{
                        // Each value is the box's mean rounded to a whole number by the "0"
                        // format, e.g. 1523.6 becomes 1524.
                        strBuffer = strBuffer + temp.m_data[k, iColor].m_data[j, i].ave.ToString("0") + stringDelimitor;
					}

					swCsvFile.WriteLine(strBuffer);
                    strBuffer = strRowHeader;
				}
			}
			swCsvFile.Close();

			return 0;
		}

        /// <summary>
        /// Same structure and labelling as ExportRawData, but each value is the box's background
        /// mean (aveBg), rounded to a whole number.
        /// </summary>
        private int ExportBkgdData(string strFileName, bool Append, int iColor, bool use_expid, ChipRun objChipRun)
        {
            string stringDelimitor = Common.Utilities.CSVDelimitor();

            int iResult = OpenFileCheck(strFileName);
			if(iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName("RippingResults");
            int expid_id = DataIndexFromName("ExperimentID");
            if (iIndex < 0 || expid_id < 0 && use_expid)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, Append);
			swCsvFile.WriteLine("");
			if(iColor == 0)
			{
				swCsvFile.WriteLine("Bkgd Data for Passive Reference " + m_strDyes[0]);
			}
            else if (use_expid)
            {
                swCsvFile.WriteLine("Bkgd Data for Probe " + objChipRun.probeTypeArray[iColor-1].Name);
            }
            else
			{
				swCsvFile.WriteLine("Bkgd Data for Probe " + m_strDyes[iColor]);
			}
			string strBuffer;


            if(use_expid)
            {
                strBuffer = "Chamber ID" + stringDelimitor;
            }
            else
            {
                strBuffer = "Sample" + stringDelimitor + "Detector" + stringDelimitor;
            }
			C2D2DBoxData temp = (C2D2DBoxData)m_dataObjectList[iIndex];
            C2DString id_data=null;
            if (use_expid)
            {
                id_data = (C2DString)m_dataObjectList[expid_id];
            }
			string strRowHeader;

			for (int j = 0; j < m_iNumShoots; j++)
			{
                strBuffer = strBuffer + String.Format(" {0:##}", (j + 1)) + stringDelimitor;
			}
			swCsvFile.WriteLine(strBuffer);

			for (int i = 0; i < m_iNumYWells; i++)
			{
				if(!use_expid)
                {
                    strBuffer = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
                }
                strRowHeader = strBuffer;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    if(use_expid)
                    {
                        strBuffer = id_data.m_data[j, i] + stringDelimitor;
                    }
                    else
                    {
                        strBuffer = strBuffer + String.Format("D{0:00}", (j + 1)) + stringDelimitor;
                    }

					for (int k = 0; k < m_iNumShoots; k++)
					{
                        strBuffer = strBuffer + temp.m_data[k, iColor].m_data[j, i].aveBg.ToString("0") + stringDelimitor;
					}

					swCsvFile.WriteLine(strBuffer);
                    strBuffer = strRowHeader;
				}
			}
			swCsvFile.Close();

			return 0;
		}

        /// <summary>
        /// Writes the curve stored under data_name for one probe color: one line per well, one
        /// value per shot, each with eight decimals. data_label supplies the title, and use_expid
        /// chooses between chamber-ID labels with probe names and sample/detector labels with dye
        /// names.
        /// </summary>
        private int ExportCurves(string strFileName, bool Append, int iColor, string data_name, string data_label, bool use_expid, ChipRun objChipRun)
		{
            string stringDelimitor = Common.Utilities.CSVDelimitor();

            int iResult = OpenFileCheck(strFileName);
			if(iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName(data_name);
            int expid_id = DataIndexFromName("ExperimentID");
            // Color 0 is refused along with missing data. With use_expid set, the probeTypeArray
            // lookup at color minus one would otherwise have no entry for it.
            if (iIndex < 0 || iColor == 0 || expid_id < 0 && use_expid)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, Append);
			swCsvFile.WriteLine("");
            if (use_expid)
            {
                swCsvFile.WriteLine(data_label + " for Probe " + objChipRun.probeTypeArray[iColor-1].Name);
            }
			else
			{
				swCsvFile.WriteLine(data_label + " for Probe " + m_strDyes[iColor]);
			}
			string strBuffer;


            if (use_expid)
            {
                strBuffer = "Chamber ID" + stringDelimitor;
            }
            else
            {
                strBuffer = "Sample" + stringDelimitor + "Detector" + stringDelimitor;
            }
			C2D2DDouble temp = (C2D2DDouble)m_dataObjectList[iIndex];
            C2DString id_data = null;
            if (use_expid)
            {
                id_data = (C2DString)m_dataObjectList[expid_id];
            }
			string strRowHeader;

			for (int j = 0; j < m_iNumShoots; j++)
			{
                strBuffer = strBuffer + String.Format(" {0:##}", (j + 1)) + stringDelimitor;
			}
			swCsvFile.WriteLine(strBuffer);

			for (int i = 0; i < m_iNumYWells; i++)
			{
                if (!use_expid)
                {
                    strBuffer = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
                }
                strRowHeader = strBuffer;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    if (use_expid)
                    {
                        strBuffer = id_data.m_data[j, i] + stringDelimitor;
                    }
                    else
                    {
                        strBuffer = strBuffer + String.Format("D{0:00}", (j + 1)) + stringDelimitor;
                    }

					for (int k = 0; k < m_iNumShoots; k++)
					{
                        // Eight fixed decimals, e.g. 0.5 becomes 0.50000000.
                        strBuffer = strBuffer + temp.m_data[k, iColor].m_data[j, i].ToString("0.00000000") + stringDelimitor;
					}

					swCsvFile.WriteLine(strBuffer);
                    strBuffer = strRowHeader;
				}
			}
			swCsvFile.Close();

			return 0;
		}

		/// <summary>
		/// Writes the X and Y location of every well for every shot in one color, taken from
		/// "RippingResults". Each call writes a general title followed by a color-specific title.
		/// </summary>
		private int ExportChamberLocations(string strFileName, bool Append, int iColor)
		{
            string stringDelimitor = Common.Utilities.CSVDelimitor();
            int iResult = OpenFileCheck(strFileName);
			if(iResult != 0)
				return iResult;

			int iIndex = DataIndexFromName("RippingResults");

			if(iIndex < 0)
				return (-1);

			StreamWriter swCsvFile = new StreamWriter(strFileName, Append);

			swCsvFile.WriteLine("Chamber Location Data");
			if(iColor == 0)
			{
				swCsvFile.WriteLine("Chamber Location Data for Passive Reference " + m_strDyes[0]);
			}
			else
			{
				swCsvFile.WriteLine("Chamber Location Data for Probe " + m_strDyes[iColor]);
			}

			string strBuffer = "Sample" + stringDelimitor + "Detector" + stringDelimitor;
			C2D2DBoxData temp = (C2D2DBoxData)m_dataObjectList[iIndex];
			string strRowHeader;

			for (int j = 0; j < m_iNumShoots; j++)
			{
                // Each shot takes two columns, X then Y, so its number appears twice in the
                // header.
                strBuffer = strBuffer + String.Format(" {0:##}", (j + 1)) + stringDelimitor + String.Format(" {0:##}", (j + 1)) + stringDelimitor ;
			}
			swCsvFile.WriteLine(strBuffer);

			for (int i = 0; i < m_iNumYWells; i++)
			{
                strBuffer = String.Format("S{0:00}", (m_iNumYWells - i)) + stringDelimitor;
                strRowHeader = strBuffer;
				for (int j = 0; j < m_iNumXWells; j++)
				{
                    strBuffer = strBuffer + String.Format("D{0:00}", (j + 1)) + stringDelimitor;
					for (int k = 0; k < m_iNumShoots; k++)
					{
                        // Locations are rounded to whole numbers with the "0" format.
                        strBuffer = strBuffer + temp.m_data[k, iColor].m_data[j, i].wellx.ToString("0") + stringDelimitor + temp.m_data[k, iColor].m_data[j, i].welly.ToString("0") + stringDelimitor;
					}

					swCsvFile.WriteLine(strBuffer);
                    strBuffer = strRowHeader;
				}
			}
			swCsvFile.Close();

			return 0;
		}

         /// <summary>
         /// Writes one row per color with the dose meter reading of each shot's image. Row 0 is the
         /// passive reference dye. Probe rows are labelled by probe type name with use_expid, and
         /// by reporter dye name without it. No data element is needed, so only the empty-file-name
         /// check can stop it.
         /// </summary>
         private int ExportDoseMeterReading(string strFileName, bool Append, bool use_expid, ChipRun objChipRun)
        {
            string stringDelimitor = Common.Utilities.CSVDelimitor();
            int iResult = OpenFileCheck(strFileName);
            if (iResult != 0)
                return iResult;

            StreamWriter swCsvFile = new StreamWriter(strFileName, Append);
            swCsvFile.WriteLine("");
            swCsvFile.WriteLine("Dose Meter Reading Data");
            string strBuffer = "Cycle Number" + stringDelimitor;

            for (int j = 0; j < m_iNumShoots; j++)
            {
                
                strBuffer = strBuffer + String.Format(" {0:##}", (j + 1)) + stringDelimitor;
            }
            swCsvFile.WriteLine(strBuffer);

            for (int i = 0; i < m_iNumColors; ++i)
            {
                if (i == 0)
                {
                    // The passive reference row is labelled with its dye name in both modes.
                    strBuffer = objChipRun.PassiveReferenceDye.Name;
                    for (int j = 0; j < m_iNumShoots; j++)
                    {
                        BMImage objBMImage = objChipRun.FindBMImageFromDyeAndIndex(objChipRun.PassiveReferenceDye.Name, j);                       

                        strBuffer = strBuffer + stringDelimitor + objBMImage.DoseMeterReading.ToString();
                    }

                }
                else
                {
                    if (use_expid)
                    {
                        strBuffer = objChipRun.probeTypeArray[i - 1].Name;
                    }
                    else
                    {
                        strBuffer = objChipRun.probeTypeArray[i - 1].ReporterDye.Name;
                    }
                    for (int j = 0; j < m_iNumShoots; j++)
                    {
                        // Probe images are always found by reporter dye name and shot index,
                        // whatever label the row uses.
                        BMImage objBMImage = objChipRun.FindBMImageFromDyeAndIndex(objChipRun.probeTypeArray[i - 1].ReporterDye.Name, j);

                        strBuffer = strBuffer + stringDelimitor + objBMImage.DoseMeterReading.ToString();
                    }
                }

                swCsvFile.WriteLine(strBuffer);

            }

            swCsvFile.Close();

            return 0;
        }

        /// <summary>
        /// Unlike GetDataIndexFromName, this keeps searching after a match. If a name appears twice
        /// it returns the last index, e.g. a name at 2 and 7 gives 7 here and 2 there.
        /// </summary>
        private int DataIndexFromName(string strName)
        {
            int returnValue = -1;

            for (int i = 0; i < m_dataList.Length; i++)
            {
                if (m_dataList[i].Name == strName)
                {
                    returnValue = i;
                }
            }

            return returnValue;
        }

		/// <summary>
		/// Returns 1 for a null or empty name and 0 otherwise. The exports pass that 1 back as
		/// their result without writing anything. The file itself is not opened or checked.
		/// </summary>
		private int OpenFileCheck(string strFileName)
		{
			if (String.IsNullOrEmpty(strFileName))
			{
				return (1);
			}
			return (0);
		}

        private void InitializeDefaults()     
        {
            int index;

            // Initialize to the software default
            m_dCtThresholdDefault = 0.01;
            m_dQualityThresholdDefault = 0.6;
  

            // check in the framework the algorithm for ct global threshold
            index = GetAlgoirthmIndexFromName("InputCtThresholdGlobal");
            if (index != -1)
            {
                // Parameters holds objects, so this cast unboxes. It succeeds only when parameter
                // 0 was stored as a boxed double; any other stored type throws
                // InvalidCastException.
                m_dCtThresholdDefault = (double)(m_algList[index].Parameters[0]);
            }

            // check in the framework the algorithm for quality factor threshold
            index = GetAlgoirthmIndexFromName("QualityFactoring");
            if (index != -1)
            {
                m_dQualityThresholdDefault = (double)(m_algList[index].Parameters[0]);
            }

            m_dCNVThresholdDefault = 0.65;
            index = GetAlgoirthmIndexFromName("CNVddCtCalculation");
            if (index != -1)
            {
                // using the default set from framework
                m_dCNVThresholdDefault = (double)(m_algList[index].Parameters[0]);
            }

            index = GetAlgoirthmIndexFromName("InputCtThresholdDetectors");
            if (index != -1)
            {
                // The threshold grid is sized by color count and X well count, so both must
                // already hold real counts when this runs.
                ArrayList al = new ArrayList();
                al.Add(m_iNumColors);
                al.Add(m_iNumXWells);
                m_dCtThresholdDetectorDefault = new C2DDouble(al);
                m_dCtThresholdDetectorDefault.Init();
                // Row 0, the passive reference, keeps the value given by Init; only probe rows are
                // filled.
                for (int j = 1; j < m_iNumColors; ++j)
                {
                    // Use the last default value if number of detectors are greater than default values
                    int maxIndex = m_algList[index].Parameters.Count - 1;
                    for (int i = 0; i < m_iNumXWells; ++i)
                    {
                        // Column i takes parameter i, or the last parameter when there are fewer
                        // parameters than wells. With 3 parameters and 5 wells, the columns get
                        // parameters 0, 1, 2, 2 and 2.
                        m_dCtThresholdDetectorDefault.m_data[j, i] = (double)m_algList[index].Parameters[Math.Min(i, maxIndex)];
                    }
                }
            }

        }

        /// <summary>
        /// Chooses which registry overrides apply from the application type string, which must
        /// match one of the exact names below. Any other type changes nothing. Gene expression and
        /// digital array types share the common quality and baseline settings and then add their
        /// own.
        /// </summary>
        private void ModifyCustomDefaultFromWindowsRegistry()
        {
            string applicationType = m_appType.ApplicationType;

            if (applicationType == "Gene Expression Analysis")
            {
                SetGEandDACommonParameters();
                SetGEAdditionalParameters();
            }
            else if (applicationType == "Genotyping Analysis")
            {
                SetGTParameters();
            }
            else if (applicationType == "Digital Array Analysis")
            {
                SetGEandDACommonParameters();
                SetDAAdditionalParameters();
            }
            else if (applicationType == "Digital Array End Point Analysis")
            {
                SetDAEndPointParamters();
            }

            else if (applicationType == "Melting Curve Analysis")
            {
                SetMCAParameters();
            }
        }

        /// <summary>
        /// Reads the quality threshold and the baseline method from the registry. A value that is
        /// missing or does not parse leaves the framework setting as it was, because each parse
        /// failure is caught and ignored.
        /// </summary>
        private void SetGEandDACommonParameters()
        {
            string keyValue = string.Empty;

            // Set Quality factoring threshold
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_QualityThreshold.ToString(), out keyValue))
            {
                try
                {
                    // double.Parse follows the current culture's number format, so the stored text
                    // must use that culture's decimal separator.
                    double thresholdValue = double.Parse(keyValue);
                    SetAlgorithmFrameworkParameterValue("QualityFactoring", 0, thresholdValue);
                    // The cached default is updated together with the algorithm parameter so that
                    // both keep the same value.
                    m_dQualityThresholdDefault = thresholdValue;
                }
                catch
                { }
            }

            // Set Background Subtraction Algorithm
            keyValue = string.Empty;
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_BaseLineCorrectionType.ToString(), out keyValue))
            {
                try
                {
                    // The registry value is a position in this array. For example, 1 enables
                    // BaselineLinearRemoval and disables the other two.
                    string[] algorithmNames = { "BaselineConstantRemoval", "BaselineLinearRemoval", "BaselineIndvLinearRemoval" };
                    int selectedIndex = int.Parse(keyValue);
                    SetAlgorithmToUse(algorithmNames, selectedIndex);
                }
                catch
                { }
            }



           
        }

        private void SetGEAdditionalParameters()
        {
            string keyValue = string.Empty;

            // Set which Ct Theshold Calculation to use
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_CtThresholdCalculationType.ToString(), out keyValue))
            {
                try
                {
                    // Positions 0 to 4 select one of these five threshold methods. Any other
                    // number leaves every UseAlgorithm flag as it was.
                    string[] algorithmNames = { "AutoCtThresholdGlobal", "AutoCtThresholdDetectors", "InputCtThresholdGlobal", "InputCtThresholdDetectors", "AutoCtThresholdByControlGlobal" };
                    int selectedIndex = int.Parse(keyValue);
                    SetAlgorithmToUse(algorithmNames, selectedIndex);
                }
                catch
                { }
            }

            // Set CNV Threshold
            keyValue = string.Empty;
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_CNVThresholdValue.ToString(), out keyValue))
            {
                try
                {
                    // Stored in CNVddCtCalculation parameter 0 and in m_dCNVThresholdDefault,
                    // replacing the value InitializeDefaults read.
                    double cnv_thd = double.Parse(keyValue);
                    SetAlgorithmFrameworkParameterValue("CNVddCtCalculation", 0, cnv_thd);
                    m_dCNVThresholdDefault = cnv_thd;
                }
                catch
                { }
            }

        }

        private void SetGTParameters()
        {
            string keyValue = string.Empty;

            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_GTClusterMethod.ToString(), out keyValue))
            {
                try
                {
                    // The parsed integer is stored as a double in CombineAutoAndManualCalls
                    // parameter 0.
                    int isUseVUProgram = int.Parse(keyValue);
                    SetAlgorithmFrameworkParameterValue("CombineAutoAndManualCalls", 0, (double)isUseVUProgram);
                }
                catch
                { }
            }
        }

        private void SetDAAdditionalParameters()
        {
            string keyValue = string.Empty;

            // Set which Ct Theshold Calculation to use
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_CtThresholdCalculationType.ToString(), out keyValue))
            {
                try
                {
                    // Digital array analysis selects among four methods, a different list from
                    // gene expression, even though both read the same registry key.
                    string[] algorithmNames = { "AutoCtThresholdGlobal", "AutoCtThresholdPanel", "InputCtThresholdGlobal", "InputCtThresholdPanel" };
                    int selectedIndex = int.Parse(keyValue);
                    SetAlgorithmToUse(algorithmNames, selectedIndex);
                }
                catch
                { }
            }
            keyValue = string.Empty;
            // The target hit value goes to CtTargetHitMarking parameter 0 and the maximum Ct goes
            // to parameter 1.
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_CtTargetHitValue.ToString(), out keyValue))
            {
                try
                {
                    double thresholdValue = double.Parse(keyValue);
                    SetAlgorithmFrameworkParameterValue("CtTargetHitMarking", 0, thresholdValue);
                }
                catch
                { }
            }
            keyValue = string.Empty;
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_CtMaximumValue.ToString(), out keyValue))
            {
                try
                {
                    double thresholdValue = double.Parse(keyValue);
                    SetAlgorithmFrameworkParameterValue("CtTargetHitMarking", 1, thresholdValue);
                }
                catch
                { }
            }
        }

        private void SetDAEndPointParamters()
        {
            string keyValue = string.Empty;

            // Set Quality factoring threshold
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_QualityScoreThreshold.ToString(), out keyValue))
            {
                try
                {
                    // Only the QualityFactoring parameter is changed here;
                    // m_dQualityThresholdDefault keeps its framework value.
                    double thresholdValue = double.Parse(keyValue);
                    SetAlgorithmFrameworkParameterValue("QualityFactoring", 0, thresholdValue);
                }
                catch
                { }
            }

            // Set which Ratio Theshold Calculation to use
            keyValue = string.Empty;
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_RatioThesholdType.ToString(), out keyValue))
            {
                try
                {
                    // Positions 0 to 3 pick one of the four ratio threshold algorithms; other
                    // numbers change nothing.
                    string[] algorithmNames = { "RatioAutoThresholdGlobal", "RatioAutoThresholdPanel", "RatioUserThresholdGlobal", "RatioUserThresholdPanel" };
                    int selectedIndex = int.Parse(keyValue);
                    SetAlgorithmToUse(algorithmNames, selectedIndex);
                }
                catch
                { }
            }
            
        }

        private void SetMCAParameters()
        {
            string keyValue = string.Empty;

            // Set tM calcualtion algorithm
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_MCA_TmCalcType.ToString(), out keyValue))
            {
                try
                {
                    int influence_level = int.Parse(keyValue);
                    // The parsed int is stored as an int in parameter 0. Parameter 4 gets a double
                    // from its own registry value.
                    SetAlgorithmFrameworkParameterValue("CalculateQPCRTms", 0, influence_level);
                }
                catch
                { }
            }


            // Set TmInfluenceLevel
            keyValue = string.Empty;
            if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.AnalysisParamter_MCA_TmInfluenceValue.ToString(), out keyValue))
            {
                try
                {
                    double influence_level = double.Parse(keyValue);
                    SetAlgorithmFrameworkParameterValue("CalculateQPCRTms", 4, influence_level);
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Does nothing when the algorithm is absent. A parameterIndex beyond the algorithm's
        /// Parameters makes the ArrayList indexer throw ArgumentOutOfRangeException, which the
        /// callers' empty catch blocks absorb.
        /// </summary>
        private void SetAlgorithmFrameworkParameterValue(string name, int parameterIndex, object value)
        {
            // check in the framework the algorithm
            int algorithmIndex = GetAlgoirthmIndexFromName(name);
            if (algorithmIndex == -1)
            {
                return;
            }

            m_algList[algorithmIndex].Parameters[parameterIndex] = value;
        }

        /// <summary>
        /// Turns on exactly the algorithm at the chosen position and turns off the others in the
        /// list, going through the names in order. An out-of-range position changes nothing. If a
        /// name has no algorithm, the method stops there: names before it are already set and names
        /// after it are left alone. Example: names {A, B, C} with position 1 give A off, B on and C
        /// off.
        /// </summary>
        private void SetAlgorithmToUse(string[] algorithmNames, int selectedAlgorithmNamesIndex)
        {
            int length = algorithmNames.Length;

            if( selectedAlgorithmNamesIndex < 0 || selectedAlgorithmNamesIndex >= length)
            {
                // do not set any algorithm to use
                return;
            }

            // check in the framework the algorithm
            int counter = 0;
            foreach(string name in algorithmNames)
            {
                int algorithmIndex = GetAlgoirthmIndexFromName(name);
                if (algorithmIndex == -1)
                {
                    return;
                }
                m_algList[algorithmIndex].UseAlgorithm = (counter == selectedAlgorithmNamesIndex ? true : false);
                counter++;
            }

        }

        // Do ACTUAL processing
        private eAnalysisERROR ExcuteAlgorithmByIndex(int iAlg)
        {

            // if not ust, then we don't have to do any thing
            if (m_algList[iAlg].UseAlgorithm == false)
            {
                return eAnalysisERROR.eNOERROR;
            }

            // store input data
            ArrayList alIn = null;
            // Inputs are matched against the MeasureName of data objects already produced. An
            // input no earlier algorithm has made yet fails with eUNRECOGNIZED_DATA_TYPE, so list
            // order must put producers first. alIn stays null when the algorithm has no input
            // list.
            int iData = -1;
            if (m_algList[iAlg].InputDataList != null)
            {
                alIn = new ArrayList();
                for (int i = 0; i < m_algList[iAlg].InputDataList.Length; ++i)
                {
                    iData = -1;
                    for (int j = 0; j < m_dataObjectList.Length; ++j)
                    {
                        if (m_dataObjectList[j] != null)
                        {
                            // Matching here is exact and case-sensitive, while
                            // CheckAlgorithmDataNames accepts names that differ only in case. A
                            // name that passes the check can still fail this lookup.
                            if (m_algList[iAlg].InputDataList[i] == m_dataObjectList[j].MeasureName)
                            {
                                iData = j;
                                break;
                            }
                        }
                    }

                    if (iData == -1)
                    {
                        return eAnalysisERROR.eUNRECOGNIZED_DATA_TYPE;
                    }
                    alIn.Add(m_dataObjectList[iData]);
                }
            }

            ArrayList alOut = null;
            if (m_algList[iAlg].OutputDataList != null)
            {
                alOut = new ArrayList();
                iData = -1;
                for (int i = 0; i < m_algList[iAlg].OutputDataList.Length; ++i)
                {
                    iData = -1;
                    for (int j = 0; j < m_dataObjectList.Length; ++j)
                    {
                        // Outputs are matched by data element name. The loop bound uses the object
                        // list length, which equals m_dataList's length after InitObjectList.
                        if (m_algList[iAlg].OutputDataList[i] == m_dataList[j].Name)
                        {
                            iData = j;
                            break;
                        }
                    }
                    if (iData == -1)
                    {
                        return eAnalysisERROR.eUNRECOGNIZED_DATA_TYPE;
                    }

                    // CreateData receives the slot by reference and creates the data object for
                    // it, sized by m_alDims. The new object becomes the value later algorithms and
                    // exports read.
                    eAnalysisERROR retVal = DataAllocations.CreateData(m_dataList[iData].DataType, ref m_dataObjectList[iData], m_alDims, m_dataList[iData].Name);
                    if (retVal != eAnalysisERROR.eNOERROR)
                    {
                        return retVal;
                    }
                    alOut.Add(m_dataObjectList[iData]);
                }
            }
            // The algorithm is dispatched by name with the collected inputs, outputs and its
            // parameter list, and its error code is returned unchanged.
            eAnalysisERROR lRetVal = Algorithm.ExcuteAlgorithm(m_algList[iAlg].Name, alIn, ref alOut, m_algList[iAlg].Parameters);

            return lRetVal;

        }

        /// <summary>
        /// Each data element's type must be known to DataAllocations; the first unknown type fails
        /// with eDATA_TYPE_NOT_FOUND. A missing data list passes.
        /// </summary>
        private eAnalysisERROR CheckDataTypes()
        {
            if (m_dataList == null)
            {
                return eAnalysisERROR.eNOERROR;
            }

            for (int i = 0; i < m_dataList.Length; ++i)
            {
                if (DataAllocations.VerifyDataType(m_dataList[i].DataType) != eAnalysisERROR.eNOERROR)
                {
                    return eAnalysisERROR.eDATA_TYPE_NOT_FOUND;
                }
            }

            return eAnalysisERROR.eNOERROR;

        }

        /// <summary>
        /// Every data name listed by every choice must match a data element, ignoring case. Each
        /// choice's DataList must therefore be non-null.
        /// </summary>
        private eAnalysisERROR CheckChoiceNames()
        {
            if (m_choiceList == null)
            {
                return eAnalysisERROR.eNOERROR;
            }

            for (int i = 0; i < m_choiceList.Length; ++i)
            {
                for (int j = 0; j < m_choiceList[i].DataList.Length; ++j)
                {
                    if (VerifyDataName(m_choiceList[i].DataList[j]) != eAnalysisERROR.eNOERROR)
                    {
                        return eAnalysisERROR.eUNRECOGNIZED_DATA_TYPE;
                    }
                }
            }

            return eAnalysisERROR.eNOERROR;

        }

        /// <summary>
        /// Compares upper-cased names, so "ctvalues" matches "CtValues". With no data list at all,
        /// every name is accepted.
        /// </summary>
        private eAnalysisERROR VerifyDataName(string strName)
        {
            if (m_dataList == null)
            {
                return eAnalysisERROR.eNOERROR;
            }

            for (int i = 0; i < m_dataList.Length; ++i)
            {
                if (strName.ToUpper() == m_dataList[i].Name.ToUpper())
                {
                    return eAnalysisERROR.eNOERROR;
                }
            }

            return eAnalysisERROR.eUNRECOGNIZED_DATA_TYPE;
        }

        /// <summary>
        /// Same case-insensitive rule as VerifyDataName, applied to choice names. A null choice
        /// list accepts any name.
        /// </summary>
        private eAnalysisERROR VerifyChoiceName(string strName)
        {
            if (m_choiceList == null)
            {
                return eAnalysisERROR.eNOERROR;
            }

            for (int i = 0; i < m_choiceList.Length; ++i)
            {
                if (strName.ToUpper() == m_choiceList[i].Name.ToUpper())
                {
                    return eAnalysisERROR.eNOERROR;
                }
            }

            return eAnalysisERROR.eCHOICE_NAME_NOT_FOUND;

        }

        /// <summary>
        /// Every algorithm name must be known to Algorithm.VerifyName, otherwise loading fails with
        /// eALGORITHM_NOT_FOUND.
        /// </summary>
        private eAnalysisERROR CheckAlgorithmNames()
        {
            if (m_algList == null)
            {
                return eAnalysisERROR.eNOERROR;
            }

            for (int i = 0; i < m_algList.Length; ++i)
            {
                if (Algorithm.VerifyName(m_algList[i].Name) != eAnalysisERROR.eNOERROR)
                {
                    return eAnalysisERROR.eALGORITHM_NOT_FOUND;
                }
            }

            return eAnalysisERROR.eNOERROR;

        }

        /// <summary>
        /// Reports a different code for each kind of bad reference: an unknown input data name or
        /// choice name gives eINCORRECT_INPUT_PARAMETER, and an unknown output data name gives
        /// eNOT_IN_SPECIFIED_RANGE.
        /// </summary>
        private eAnalysisERROR CheckAlgorithmDataNames()
        {
            if (m_algList == null)
            {
                return eAnalysisERROR.eNOERROR;
            }

            for (int i = 0; i < m_algList.Length; ++i)
            {
                if (m_algList[i].InputDataList != null)
                {
                    for (int j = 0; j < m_algList[i].InputDataList.Length; ++j)
                    {
                        if (VerifyDataName(m_algList[i].InputDataList[j]) != eAnalysisERROR.eNOERROR)
                        {
                            return eAnalysisERROR.eINCORRECT_INPUT_PARAMETER;
                        }
                    }
                }
                if (m_algList[i].OutputDataList != null)
                {
                    for (int j = 0; j < m_algList[i].OutputDataList.Length; ++j)
                    {
                        if (VerifyDataName(m_algList[i].OutputDataList[j]) != eAnalysisERROR.eNOERROR)
                        {
                            return eAnalysisERROR.eNOT_IN_SPECIFIED_RANGE;
                        }
                    }
                }
                if (m_algList[i].InputChoiceList != null)
                {
                    for (int j = 0; j < m_algList[i].InputChoiceList.Length; ++j)
                    {
                        if (VerifyChoiceName(m_algList[i].InputChoiceList[j]) != eAnalysisERROR.eNOERROR)
                        {
                            return eAnalysisERROR.eINCORRECT_INPUT_PARAMETER;
                        }
                    }
                }
            }

            return eAnalysisERROR.eNOERROR;

        }
        #region DeSerialization
        /// <summary>
        /// Field initializers do not run during deserialization, so block counts missing from older
        /// serialized data read 0. Any count below 1 is raised to 1 so that block-based
        /// calculations always have at least one region per direction.
        /// </summary>
        [OnDeserialized]
        internal void SetOptionalDataToDefault(StreamingContext sc)
        {
            if (m_iNumXBlocks < 1)
            {
                m_iNumXBlocks = 1;
            }
            if (m_iNumYBlocks < 1)
            {
                m_iNumYBlocks = 1;
            }
        }
        #endregion

    }

}

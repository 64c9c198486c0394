/*
 * Opens a chip run for one analysis type, builds the matching analysis definition, then either
 * reuses saved results or recomputes them. Each Init...FrameWork method calls its Init...Info
 * loader. The loader calls InitWrapper, which loads the chip run and fills the chip counts and dye
 * names. InitAppInfo copies these into a definition built from the configuration XML, and the
 * saved results file is read and either adopted whole or mined for raw data before recomputing.
 * Corner and chamber placement (SetCorner, SetAllChambers, RegisterGridWithAllChambers) write into
 * both the wrapper and the static Algorithm.chamberFinder that InitWrapper recreates.
 * SyncronizeChipRunParameterStore merges configuration parameters, with registry values winning,
 * into the chip run's parameter store.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Systems;
using GeneralMatrix = DotNetMatrix.GeneralMatrix;
namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
	/// <summary>
	/// Framework that ties one chip run to its analysis definition: it builds the wrapper and
	/// chamber finder, reads or recomputes the saved results file, and sets up the presentation.
	/// Most members assume one of the Init...FrameWork methods has run first.
	/// </summary>
	public class CZenrevioAlgFW
	{
		/// <summary>
		/// Signature for the progress reports the chamber finder raises during grid finding.
		/// OnReportProgress passes n and s on to any subscribers unchanged.
		/// </summary>
		public delegate void ReportProgressDelegate(int n, string s);
		/// <summary>
		/// Signature for asking whether the user has requested a stop. A true return asks the
		/// finder to stop, and OnCancellationPending answers false when nothing is subscribed.
		/// </summary>
		public delegate bool CancellationPendingDelegate();
		/// <summary>
		/// Created by InitWrapper whenever a data file name is set. It holds the BML and data
		/// folders, the reference and target image name lists and the chip counts, and the static
		/// chamber finder points at the same instance.
		/// </summary>
		public ChipRunWrapper m_chiprunWrapper;
		public ChipRun m_chipRun;
		/// <summary>
		/// Full path of the processed results file, set by each Init...Info loader. The
		/// melting-curve loader can point it first at a source file for conversion and then at the
		/// sub-analysis file. CreateBackupFileSet copies it when asked to back up the bin file.
		/// </summary>
		public string m_strDAResultsOutputFilename;
		/// <summary>
		/// Message text set when a chip run cannot be opened or the user cancels a choice. Nothing
		/// in this class clears it, so a caller reading it after a later success may see an older
		/// message.
		/// </summary>
		public string FileOpenError;
		public CZenrevioAppDefinition m_appDefinition;
		/// <summary>
		/// Created in LoadChipRunWrapperFromBmlFile with a size equal to chambers per block in X
		/// times Y, taken from the full counts and not the detectable counts. It stays null on the
		/// chip-run constructor path.
		/// </summary>
		public PoissonStatistics m_poissonStatistics;
		private CPresentation m_presentation;
		/// <summary>
		/// The application this framework opens runs as. LoadChipRunWrapperFromBmlFile compares it
		/// with the chip run's own type, and the TmAnalysis value selects separate colour, shoot
		/// and dye-name rules.
		/// </summary>
		public VelnoRiaApplications ApplicationType = VelnoRiaApplications.GeneExpression;
		/// <summary>
		/// The chip counts start at -1 and are filled by InitPreRequisite_FromChipRun or
		/// InitPreRequisite_FromLogFile. After that the well counts are chip-wide totals, with
		/// per-block count times block count, already swapped for a rotated camera.
		/// </summary>
		private int m_iNumXWells = -1;
		private int m_iNumYWells = -1;
		private int m_iNumShoots = -1;
		private int m_iNumColors = -1;
		private int m_iNumXBlocks = -1;
		private int m_iNumYBlocks = -1;
		/// <summary>
		/// Chamber box size in pixels, including the outer border on both sides, as computed in the
		/// prerequisite builders. InitAppInfo passes it to the definition as the chamber size.
		/// </summary>
		private int m_iWellDimX = -1;
		private int m_iWellDimY = -1;
		/// <summary>
		/// Dye name per colour slot. Slot 0 is the passive reference and the later slots follow
		/// probe-type order, so an index here is the same as a colour or channel index everywhere
		/// else in the class.
		/// </summary>
		private string[] m_strDyeNames;
		private string[] m_strProbeTypeNames;
		/// <summary>
		/// Null until InitCorners first runs, then kept for the life of the object. SetCorner
		/// writes user corners into it and nudges them inward in place, so later reads through
		/// GetCorner see the nudged values.
		/// </summary>
		private Point[] m_ptChipCorners;
		private string m_strConfiguratinXMLFile = "";
		private string m_strEndPointConfiguratinXMLFile = "";
		private string m_strCNVddCtConfigurationXMLFile = "";
		private string m_strDataFile = "";
		/// <summary>
		/// True once results have been adopted from the file or recomputed. InitWrapper copies it
		/// to the wrapper before the loader resets it to false, so the wrapper receives the value
		/// from before this load.
		/// </summary>
		private bool m_bDataProcessed;
		/// <summary>
		/// Set by LoadChipRunWrapperFromBmlFile when a run was opened as the other application
		/// type. InitInfo and InitSNPInfo then refuse to adopt the stored definition and clear the
		/// flag after rebuilding.
		/// </summary>
		private bool m_bApplicationTypeConverted;
		private string m_szApplicationTypeConvertedMsg;
		/// <summary>
		/// One flag per corner for SetCorner. They are all cleared after a full set of four is
		/// processed, so a partial set survives across calls until the missing corners arrive.
		/// </summary>
		private bool[] m_pCornerSetted = new bool[4];
		/// <summary>
		/// When true, the Init...FrameWork methods still build m_presentation but skip
		/// InitPresentation and report success.
		/// </summary>
		private bool doNotUsePresentation;
		/// <summary>
		/// When true, InitFileNamesForWrapper always takes the BML path, and that path reuses an
		/// existing m_chipRun instead of loading one from disk.
		/// </summary>
		private bool isSecondaryAnalysis;
		/// <summary>
		/// Static, so the setting is shared by every framework in the process. While it is true,
		/// opening a combined genotyping run fails when the processed results file is absent from
		/// its folder.
		/// </summary>
		private static bool m_bCheckForProcessedBinFileForMultipleChipRun = true;
		public bool ForceManualFinding;
		/// <summary>
		/// Raised only by SetMCASubAnalysisType. The handler writes its choice back into the event
		/// args, where -1 means cancel.
		/// </summary>
		public event ModuleManagement.SubAnalysisTypeEventHandler RequestSubAnalysisType;
		public string ApplicationTypeConvertedMsg => m_szApplicationTypeConvertedMsg;
		public bool DoNotUsePresentation
		{
			get
			{
				return doNotUsePresentation;
			}
			set
			{
				doNotUsePresentation = value;
			}
		}
		public bool DataProcessed
		{
			get
			{
				return m_bDataProcessed;
			}
			set
			{
				m_bDataProcessed = value;
			}
		}
		public string DataFile
		{
			get
			{
				return m_strDataFile;
			}
			set
			{
				m_strDataFile = value;
			}
		}
		public string ConfigXMLFile => m_strConfiguratinXMLFile;
		public string EndPointAnalysisConfigXMLFile
		{
			get
			{
				return m_strEndPointConfiguratinXMLFile;
			}
			set
			{
				m_strEndPointConfiguratinXMLFile = value;
			}
		}
		public string CNVddCtConfigurationXMLFile
		{
			get
			{
				return m_strCNVddCtConfigurationXMLFile;
			}
			set
			{
				m_strCNVddCtConfigurationXMLFile = value;
			}
		}
		public CPresentation Presentation => m_presentation;
		public CZenrevioAppDefinition APP => m_appDefinition;
		public int NumColors => m_iNumColors;
		public string[] DyeNames => m_strDyeNames;
		public string[] ProbeTypeNames => m_strProbeTypeNames;
		public ChipRun ChipRunObject => m_chipRun;
		public ChipRunWrapper ChipRunWrapper => m_chiprunWrapper;
		public bool IsSecondaryAnalysis
		{
			get
			{
				return isSecondaryAnalysis;
			}
			set
			{
				isSecondaryAnalysis = value;
			}
		}
		/// <summary>
		/// Leaves every file name empty. InitWrapper then builds no new wrapper and uses whatever
		/// m_chiprunWrapper is already set.
		/// </summary>
		public CZenrevioAlgFW()
		{
		}
		/// <summary>
		/// Takes the configuration XML and the chip-run data path. No chip run is held yet, so
		/// InitFileNamesForWrapper loads it from the BML file.
		/// </summary>
		public CZenrevioAlgFW(string strXMLFileName, string strDataFileName)
		{
			m_strConfiguratinXMLFile = strXMLFileName;
			m_strDataFile = strDataFileName;
		}
		/// <summary>
		/// Takes an already loaded chip run and the path it came from. Unless IsSecondaryAnalysis
		/// is set, the wrapper is then filled from this object through
		/// LoadChipRunWrapperFromChipRun.
		/// </summary>
		public CZenrevioAlgFW(string strXMLFileName, ChipRun chipRun, string chipRunPath)
		{
			m_strConfiguratinXMLFile = strXMLFileName;
			m_chipRun = chipRun;
			m_strDataFile = chipRunPath;
		}
		~CZenrevioAlgFW()
		{
		}
		/// <summary>
		/// Cuts the links between this framework, its presentation and the static chamber finder,
		/// then nulls the finder so the next InitWrapper builds a fresh one. m_appDefinition is
		/// kept, and members that read m_chipRun or the wrapper throw afterwards.
		/// </summary>
		public void ClearData()
		{
			m_chiprunWrapper = null;
			m_chipRun = null;
			if (m_presentation != null)
			{
				m_presentation.m_fw = null;
				m_presentation.m_app = null;
			}
			if (Algorithm.chamberFinder != null)
			{
				Algorithm.chamberFinder.m_chipRun = null;
				Algorithm.chamberFinder.m_chiprunWrapper = null;
				Algorithm.chamberFinder.m_fw = null;
				Algorithm.chamberFinder = null;
			}
		}
		/// <summary>
		/// Returns the folder that image names are resolved against: the "Data" subfolder of the
		/// BML folder when it exists, otherwise the BML folder or, for text-log runs, the log's
		/// folder.
		/// </summary>
		public string GetTifFileFolder()
		{
			return m_chiprunWrapper.m_strDataFolder;
		}
		/// <summary>
		/// Gene-expression entry point. When a definition already exists, InitOtherInfo does
		/// nothing, so only the presentation and sample information are rebuilt over the current
		/// state.
		/// </summary>
		public eAnalysisERROR InitFrameWork()
		{
			if (m_appDefinition != null)
			{
				InitOtherInfo();
			}
			else
			{
				// On a loader error the method returns before m_presentation is replaced, so any
				// earlier presentation stays in place.
				eAnalysisERROR eAnalysisERROR = InitInfo();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
			}
			// The presentation object is built on every successful path, even when
			// DoNotUsePresentation is set, because other members reach the framework through it.
			m_presentation = new CPresentation(this);
			// The sample-fill algorithms run only when the chip run has at least one image. A run
			// with no images keeps whatever sample information the definition already holds.
			if (m_chipRun != null && m_chipRun.ImageDataArrayList != null && m_chipRun.ImageDataArrayList.Count > 0)
			{
				UpdateSampleInfo();
			}
			if (!doNotUsePresentation)
			{
				return m_presentation.InitPresentation();
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Digital-array variant. It loads through InitDIDInfo, fills sample information with the
		/// digital-array step and chooses the end-point or regular presentation file.
		/// </summary>
		public eAnalysisERROR InitDIDFrameWork()
		{
			if (m_appDefinition != null)
			{
				InitOtherInfo();
			}
			else
			{
				eAnalysisERROR eAnalysisERROR = InitDIDInfo();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
			}
			m_presentation = new CPresentation(this);
			if (m_chipRun != null && m_chipRun.ImageDataArrayList != null && m_chipRun.ImageDataArrayList.Count > 0)
			{
				UpdateDIDSampleInfo();
			}
			if (!doNotUsePresentation)
			{
				// m_chipRun is read without a null check, so this path requires a loaded chip run
				// whenever the presentation is in use.
				if (m_chipRun.IsEndPointRun)
				{
					return m_presentation.InitPresentation("PresentationEP.xml");
				}
				return m_presentation.InitPresentation("Presentation.xml");
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Genotyping variant. It loads through InitSNPInfo and fills sample information with the
		/// genotyping step before using the default presentation file.
		/// </summary>
		public eAnalysisERROR InitSNPFrameWork()
		{
			if (m_appDefinition != null)
			{
				InitOtherInfo();
			}
			else
			{
				eAnalysisERROR eAnalysisERROR = InitSNPInfo();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
			}
			m_presentation = new CPresentation(this);
			if (m_chipRun != null && m_chipRun.ImageDataArrayList != null && m_chipRun.ImageDataArrayList.Count > 0)
			{
				UpdateSNPSampleInfo();
			}
			if (!doNotUsePresentation)
			{
				return m_presentation.InitPresentation();
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Melting-curve variant. It loads through InitMCAInfo, uses the general sample-fill steps
		/// and picks the presentation file from the selected sub-analysis.
		/// </summary>
		public eAnalysisERROR InitMCAFrameWork()
		{
			if (m_appDefinition != null)
			{
				InitOtherInfo();
			}
			else
			{
				eAnalysisERROR eAnalysisERROR = InitMCAInfo();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
			}
			m_presentation = new CPresentation(this);
			if (m_chipRun != null && m_chipRun.ImageDataArrayList != null && m_chipRun.ImageDataArrayList.Count > 0)
			{
				UpdateSampleInfo();
			}
			if (!doNotUsePresentation)
			{
				MeltingCurveAppData meltingCurveAppData = m_chipRun.ApplicationData as MeltingCurveAppData;
				// The Tm presentation is the default. The call presentation is used only when the
				// run has melting-curve data holding an analysis object whose type is not TM.
				bool flag = true;
				if (meltingCurveAppData != null)
				{
					MeltingCurveAnalysis analysisObject = meltingCurveAppData.GetAnalysisObject();
					if (analysisObject != null)
					{
						flag = analysisObject.AnalysisType == MeltingCurveAnalysisType.TM;
					}
				}
				if (flag)
				{
					return m_presentation.InitPresentation("PresentationForTm.xml");
				}
				return m_presentation.InitPresentation("PresentationForCall.xml");
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Immunoassay variant. It loads through InitImmunoAssayInfo and fills sample information
		/// with the immunoassay step.
		/// </summary>
		public eAnalysisERROR InitImmunoMatrixFrameWork()
		{
			if (m_appDefinition != null)
			{
				InitOtherInfo();
			}
			else
			{
				eAnalysisERROR eAnalysisERROR = InitImmunoAssayInfo();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
			}
			m_presentation = new CPresentation(this);
			if (m_chipRun != null && m_chipRun.ImageDataArrayList != null && m_chipRun.ImageDataArrayList.Count > 0)
			{
				UpdateImmunoSampleInfo();
			}
			if (!doNotUsePresentation)
			{
				return m_presentation.InitPresentation();
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Reruns InitPresentation with its default file, whichever file the Init...FrameWork
		/// variant first chose. It needs m_presentation to exist unless presentation is disabled.
		/// </summary>
		public eAnalysisERROR UpdatePresentation()
		{
			if (!doNotUsePresentation)
			{
				return m_presentation.InitPresentation();
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Refreshes the chip run's sample and reagent container first so that the fill algorithms
		/// see current assignments. The three fill steps then run in order and stop at the first
		/// nonzero error, which is returned.
		/// </summary>
		public eAnalysisERROR UpdateSampleInfo()
		{
			eAnalysisERROR eAnalysisERROR2 = eAnalysisERROR.eAnalysisERROR_None;
			m_chipRun.UpdateSampleReagentContainer();
			eAnalysisERROR2 = m_appDefinition.ExcuteAlgorithmByName("FillSampleInfo");
			if (eAnalysisERROR2 != 0)
			{
				return eAnalysisERROR2;
			}
			eAnalysisERROR2 = m_appDefinition.ExcuteAlgorithmByName("FillSampleReferenceInfo");
			if (eAnalysisERROR2 != 0)
			{
				return eAnalysisERROR2;
			}
			return m_appDefinition.ExcuteAlgorithmByName("FillReagentReferenceInfo");
		}
		/// <summary>
		/// Same container refresh as UpdateSampleInfo, then the single immunoassay fill step, whose
		/// error is returned as is.
		/// </summary>
		public eAnalysisERROR UpdateImmunoSampleInfo()
		{
			m_chipRun.UpdateSampleReagentContainer();
			return m_appDefinition.ExcuteAlgorithmByName("FillImmunoSampleInfo");
		}
		/// <summary>
		/// Same container refresh, then the single digital-array fill step.
		/// </summary>
		public eAnalysisERROR UpdateDIDSampleInfo()
		{
			m_chipRun.UpdateSampleReagentContainer();
			return m_appDefinition.ExcuteAlgorithmByName("FillDIDSampleInfo");
		}
		/// <summary>
		/// Same container refresh, then the single genotyping fill step.
		/// </summary>
		public eAnalysisERROR UpdateSNPSampleInfo()
		{
			m_chipRun.UpdateSampleReagentContainer();
			return m_appDefinition.ExcuteAlgorithmByName("FillSNPSampleInfo");
		}
		/// <summary>
		/// Three data names are answered from chip-run state instead of the stored object.
		/// "SampleReference" is an exact match, while the "ChipRun" and "PredictedQuantity" checks
		/// match any name that starts with them, because IndexOf returns 0 only for a prefix.
		/// </summary>
		public bool IsDataObjectAvailable(int iDataIndex, int iColor)
		{
			if (m_appDefinition.m_dataList[iDataIndex].Name == "SampleReference")
			{
				return m_chipRun.SampleContainReference();
			}
			if (m_appDefinition.m_dataList[iDataIndex].Name.IndexOf("ChipRun") == 0)
			{
				return m_chipRun.IsCombinedChipRun();
			}
			if (m_appDefinition.m_dataList[iDataIndex].Name.IndexOf("PredictedQuantity") == 0)
			{
				return m_chipRun.SampleContainStandards();
			}
			// Any other data object that was never allocated counts as unavailable. Allocated ones
			// are checked per colour by DataAllocations.
			if (m_appDefinition.m_dataObjectList[iDataIndex] == null)
			{
				return false;
			}
			return DataAllocations.IsDataObjectAvailable(m_appDefinition.m_dataList[iDataIndex].DataType, m_appDefinition.m_dataObjectList[iDataIndex], iColor);
		}
		/// <summary>
		/// Reads the first parameter of the "QualityFactoring" algorithm, preferring the untyped
		/// Parameters list and falling back to JalsanexParameters. When the algorithm is absent
		/// from the definition, 0.65 is returned.
		/// </summary>
		public double QualityThreshold()
		{
			int algoirthmIndexFromName = m_appDefinition.GetAlgoirthmIndexFromName("QualityFactoring");
			if (algoirthmIndexFromName == -1)
			{
				return 0.65;
			}
			if (m_appDefinition.m_algList[algoirthmIndexFromName].Parameters != null)
			{
				return (double)m_appDefinition.m_algList[algoirthmIndexFromName].Parameters[0];
			}
			return m_appDefinition.m_algList[algoirthmIndexFromName].JalsanexParameters[0].DValue;
		}
		/// <summary>
		/// True only when "AutoCtThresholdByControlGlobal" is in the definition and marked in use.
		/// An absent algorithm reads as false.
		/// </summary>
		public bool IsCtThresholdByControl()
		{
			int algoirthmIndexFromName = m_appDefinition.GetAlgoirthmIndexFromName("AutoCtThresholdByControlGlobal");
			if (algoirthmIndexFromName == -1)
			{
				return false;
			}
			return m_appDefinition.m_algList[algoirthmIndexFromName].UseAlgorithm;
		}
		/// <summary>
		/// Same lookup as QualityThreshold but on "CNVddCtCalculation". It also returns 0.65 when
		/// the algorithm is absent.
		/// </summary>
		public double CNVThreshold()
		{
			int algoirthmIndexFromName = m_appDefinition.GetAlgoirthmIndexFromName("CNVddCtCalculation");
			if (algoirthmIndexFromName == -1)
			{
				return 0.65;
			}
			if (m_appDefinition.m_algList[algoirthmIndexFromName].Parameters != null)
			{
				return (double)m_appDefinition.m_algList[algoirthmIndexFromName].Parameters[0];
			}
			return m_appDefinition.m_algList[algoirthmIndexFromName].JalsanexParameters[0].DValue;
		}
		/// <summary>
		/// True only when "BaselineIndvLinearRemoval" exists and is in use.
		/// </summary>
		public bool IsDerivativeBaselineMethod()
		{
			int algoirthmIndexFromName = m_appDefinition.GetAlgoirthmIndexFromName("BaselineIndvLinearRemoval");
			if (algoirthmIndexFromName == -1)
			{
				return false;
			}
			return m_appDefinition.m_algList[algoirthmIndexFromName].UseAlgorithm;
		}
		/// <summary>
		/// True only when "DerivativeCurveFitting" exists and is in use. UpdateCts uses this to
		/// pick its starting algorithm.
		/// </summary>
		public bool IsDerivativeCurveFittingBaselineMethod()
		{
			int algoirthmIndexFromName = m_appDefinition.GetAlgoirthmIndexFromName("DerivativeCurveFitting");
			if (algoirthmIndexFromName == -1)
			{
				return false;
			}
			return m_appDefinition.m_algList[algoirthmIndexFromName].UseAlgorithm;
		}
		/// <summary>
		/// Looks up "CalculateTm" first, then "CalculateQPCRTms". dMin and dMax are set to 60 and
		/// 95 before any lookup, so a false return still leaves those defaults in the caller's
		/// variables.
		/// </summary>
		public bool MeltingTMRange(int nColor, ref double dMin, ref double dMax)
		{
			int algoirthmIndexFromName = m_appDefinition.GetAlgoirthmIndexFromName("CalculateTm");
			if (algoirthmIndexFromName == -1)
			{
				algoirthmIndexFromName = m_appDefinition.GetAlgoirthmIndexFromName("CalculateQPCRTms");
			}
			dMin = 60.0;
			dMax = 95.0;
			if (algoirthmIndexFromName == -1)
			{
				return false;
			}
			if (m_appDefinition.m_algList[algoirthmIndexFromName].Parameters != null)
			{
				// Colour ranges are stored as pairs from index 2 onward. nColor 1 reads indices 2
				// and 3, and nColor 2 reads 4 and 5, which requires Count of at least 6. A list
				// too short for the colour falls back to the first pair.
				if (m_appDefinition.m_algList[algoirthmIndexFromName].Parameters.Count >= 2 + nColor * 2)
				{
					dMin = (double)m_appDefinition.m_algList[algoirthmIndexFromName].Parameters[2 + (nColor - 1) * 2];
					dMax = (double)m_appDefinition.m_algList[algoirthmIndexFromName].Parameters[3 + (nColor - 1) * 2];
				}
				else
				{
					dMin = (double)m_appDefinition.m_algList[algoirthmIndexFromName].Parameters[2];
					dMax = (double)m_appDefinition.m_algList[algoirthmIndexFromName].Parameters[3];
				}
			}
			else
			{
				// When only JalsanexParameters exist, the first pair at indices 2 and 3 is used
				// for every colour.
				dMin = m_appDefinition.m_algList[algoirthmIndexFromName].JalsanexParameters[2].DValue;
				dMax = m_appDefinition.m_algList[algoirthmIndexFromName].JalsanexParameters[3].DValue;
			}
			if (m_chipRun != null)
			{
				double meltingTemperatureEnd = 0.0;
				double meltingTemperatureStart = 0.0;
				double meltingRange = 0.0;
				m_chipRun.GetMeltingTemperatureRange(ref meltingTemperatureEnd, ref meltingTemperatureStart, ref meltingRange);
				// When either configured bound lies outside the run's measured range, both are
				// replaced by the run range. For example, a configured 55 to 95 against a run of
				// 60 to 90 becomes 60 to 90. Note the ref order: end, then start.
				if (dMin < meltingTemperatureStart || dMax > meltingTemperatureEnd)
				{
					dMax = meltingTemperatureEnd;
					dMin = meltingTemperatureStart;
				}
			}
			return true;
		}
		/// <summary>
		/// Refreshes sample and reagent assignments before asking the definition to update results
		/// by the delta-Ct algorithm name.
		/// </summary>
		public eAnalysisERROR UpdateDeltaCts()
		{
			m_chipRun.UpdateSampleReagentContainer();
			return m_appDefinition.UpdateResultsFromAlgorithmName("DeltaCtSampleCalculation");
		}
		/// <summary>
		/// The starting algorithm depends on run state. A disabled dose meter, or a description
		/// containing the marker text, selects "RatioOfReferences". Otherwise derivative curve
		/// fitting is used when enabled, and "QualityScore_MinimumOfTwo" in every other case.
		/// </summary>
		public eAnalysisERROR UpdateCts()
		{
			m_chipRun.UpdateSampleReagentContainer();
			if (m_chipRun.IsDoseMeterDisabled() || (m_chipRun.Description != null && m_chipRun.Description.Contains("Start From RatioOfReferences")))
			{
				return m_appDefinition.UpdateResultsFromAlgorithmName("RatioOfReferences");
			}
			if (IsDerivativeCurveFittingBaselineMethod())
			{
				return m_appDefinition.UpdateResultsFromAlgorithmName("DerivativeCurveFitting");
			}
			return m_appDefinition.UpdateResultsFromAlgorithmName("QualityScore_MinimumOfTwo");
		}
		/// <summary>
		/// End-point counterpart of UpdateCts. Only the description marker selects
		/// "RatioOfReferences", and the dose meter state is not checked.
		/// </summary>
		public eAnalysisERROR UpdateEndPointDiDAnalysis()
		{
			m_chipRun.UpdateSampleReagentContainer();
			if (m_chipRun.Description != null && m_chipRun.Description.Contains("Start From RatioOfReferences"))
			{
				return m_appDefinition.UpdateResultsFromAlgorithmName("RatioOfReferences");
			}
			return m_appDefinition.UpdateResultsFromAlgorithmName("EndPointQualityScore");
		}
		/// <summary>
		/// Tm counterpart. A disabled dose meter selects "RatioOfReferences", and
		/// "CalculateDerivative" is used otherwise.
		/// </summary>
		public eAnalysisERROR UpdateTmAnalysis()
		{
			m_chipRun.UpdateSampleReagentContainer();
			if (m_chipRun.IsDoseMeterDisabled())
			{
				return m_appDefinition.UpdateResultsFromAlgorithmName("RatioOfReferences");
			}
			return m_appDefinition.UpdateResultsFromAlgorithmName("CalculateDerivative");
		}
		public bool IsProcessed()
		{
			return m_bDataProcessed;
		}
		/// <summary>
		/// Ensures the corner array exists, then boxes a copy of the requested Point. The default
		/// assignment is overwritten at once. iCorner must be 0 to 3.
		/// </summary>
		public void GetCorner(int iCorner, out object obj)
		{
			InitCorners();
			obj = default(Point);
			obj = m_ptChipCorners[iCorner];
		}
		/// <summary>
		/// Estimates spectral cross-talk from the last shoot using background-subtracted
		/// intensities. The fit is done per block and then averaged. The variances returned are the
		/// largest per-block deviations relative to the mean.
		/// </summary>
		public bool GetCrossTalk(int srcChanl, int readChanl, int normChanl, out double slope, out double slope_var, out double offset, out double offset_var, out double srcDose, out double readDose)
		{
			// All outputs are zeroed first, so a false return, when "RippingResults" is not in the
			// definition, leaves every out value at 0.
			slope = (slope_var = (offset = (offset_var = 0.0)));
			srcDose = (readDose = 0.0);
			int dataIndexFromName = m_appDefinition.GetDataIndexFromName("RippingResults");
			if (dataIndexFromName < 0)
			{
				return false;
			}
			// Block counts come from the definition, and chambers per block come from the chip
			// definition, swapped for a rotated camera so that x and y match image axes.
			int numXBlocks = m_appDefinition.m_iNumXBlocks;
			int numYBlocks = m_appDefinition.m_iNumYBlocks;
			int x = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X;
			int y = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y;
			if (m_chipRun.IsCameraRotated90or270Degrees())
			{
				x = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y;
				y = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X;
			}
			double[,] array = new double[numXBlocks, numYBlocks];
			double[,] array2 = new double[numXBlocks, numYBlocks];
			double[] array3 = new double[x * y];
			double[] array4 = new double[x * y];
			C2D2DBoxData c2D2DBoxData = m_appDefinition.m_dataObjectList[dataIndexFromName] as C2D2DBoxData;
			// Only the last shoot is used. Its index is the shoot count minus one.
			int num = m_appDefinition.m_iNumShoots - 1;
			for (int i = 0; i < numXBlocks; i++)
			{
				for (int j = 0; j < numYBlocks; j++)
				{
					int num2 = 0;
					for (int k = 0; k < x; k++)
					{
						for (int l = 0; l < y; l++)
						{
							// num3 and num4 are chip-wide chamber coordinates. For example, with
							// 10 chambers per block in X, chamber k=3 of block i=1 is column 13.
							int num3 = i * x + k;
							int num4 = j * y + l;
							// Each value is the chamber's mean intensity minus its mean
							// background, computed separately for the source and read channels.
							array3[num2] = (double)c2D2DBoxData.m_data[num, srcChanl].m_data[num3, num4].ave - c2D2DBoxData.m_data[num, srcChanl].m_data[num3, num4].aveBg;
							array4[num2] = (double)c2D2DBoxData.m_data[num, readChanl].m_data[num3, num4].ave - c2D2DBoxData.m_data[num, readChanl].m_data[num3, num4].aveBg;
							// A negative normChanl turns normalisation off. Otherwise both values
							// are divided by the normalising channel's background-subtracted
							// intensity for the same chamber.
							if (normChanl >= 0)
							{
								double num5 = (double)c2D2DBoxData.m_data[num, normChanl].m_data[num3, num4].ave - c2D2DBoxData.m_data[num, normChanl].m_data[num3, num4].aveBg;
								array3[num2] /= num5;
								array4[num2] /= num5;
							}
							num2++;
						}
					}
					array2[i, j] = (array[i, j] = 0.0);
					// One slope and offset are fitted per block from that block's chamber pairs.
					// The array slots are zeroed first so that a fit that writes nothing leaves 0.
					SystemConfigManager.SpectralCrossTalk.CalcSpectralCrossTalk(array3, array4, out array[i, j], out array2[i, j]);
					slope += array[i, j];
					offset += array2[i, j];
				}
			}
			// Per-block fits are averaged. For example, two blocks with slopes 0.10 and 0.14 give
			// a mean of 0.12, the largest deviation is 0.02, and the division that follows turns
			// it into about 0.167.
			slope /= (double)(numXBlocks * numYBlocks);
			offset /= (double)(numXBlocks * numYBlocks);
			for (int m = 0; m < numXBlocks; m++)
			{
				for (int n = 0; n < numYBlocks; n++)
				{
					if (Math.Abs(slope - array[m, n]) > slope_var)
					{
						slope_var = Math.Abs(slope - array[m, n]);
					}
					if (Math.Abs(offset - array2[m, n]) > offset_var)
					{
						offset_var = Math.Abs(offset - array2[m, n]);
					}
				}
			}
			// When the mean slope or offset is zero this division gives infinity or NaN.
			slope_var /= slope;
			offset_var /= offset;
			// Dose readings come from the last-shoot images of the source and read dyes, looked up
			// by dye name. A missing image makes the property access throw.
			BMImage bMImage = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[srcChanl], num);
			srcDose = bMImage.DoseMeterReading;
			bMImage = m_chipRun.FindBMImageFromDyeAndIndex(m_strDyeNames[readChanl], num);
			readDose = bMImage.DoseMeterReading;
			return true;
		}
		public event ReportProgressDelegate ReportProgressEvent;
		/// <summary>
		/// Forwards finder progress to this framework's own subscribers. It is attached to the
		/// finder only while RegisterGridWithAllChambers runs.
		/// </summary>
		private void OnReportProgress(int n, string s)
		{
			if (this.ReportProgressEvent != null)
			{
				this.ReportProgressEvent(n, s);
			}
		}
		public event CancellationPendingDelegate CancellationPendingEvent;
		/// <summary>
		/// Answers the finder's cancel query from this framework's subscriber. When nothing is
		/// subscribed the answer is false, so finding never stops on its own.
		/// </summary>
		private bool OnCancellationPending()
		{
			bool result = false;
			if (this.CancellationPendingEvent != null)
			{
				result = this.CancellationPendingEvent();
			}
			return result;
		}
		/// <summary>
		/// Runs the chamber finder on the first reference image. The progress and cancel handlers
		/// are attached only for the duration of the call.
		/// </summary>
		public bool RegisterGridWithAllChambers(out object obj)
		{
			obj = null;
			// Uses the first reference image name and resolves it against the data folder. The
			// image must load from disk before finding begins, or the method returns false with
			// obj null.
			string text = (string)m_chiprunWrapper.m_strReferences[0];
			BMImage bMImage = m_chipRun.FindBMImageFromFileName(text);
			if (bMImage == null || !bMImage.LoadFromFile(m_chiprunWrapper.m_strDataFolder + text))
			{
				return false;
			}
			int width = bMImage.size.Width;
			int height = bMImage.size.Height;
			// The wrapper is told the image size before the finder runs.
			m_chiprunWrapper.SetImageDimension(width, height);
			C2DBoxData output;
			double gridFindingSigma = 0.0;
			double initialWallThickness = 0.0;
			Algorithm.chamberFinder.ReportProgressEvent += OnReportProgress;
			Algorithm.chamberFinder.CancellationPendingEvent += OnCancellationPending;
			// Sigma and wall thickness start at 0 and are passed by reference. Whatever the finder
			// writes back is not used afterwards.
			bool result = Algorithm.chamberFinder.RunWellFindingAlgorithm(bMImage, out output, ref gridFindingSigma, ref initialWallThickness);
			Algorithm.chamberFinder.ReportProgressEvent -= OnReportProgress;
			Algorithm.chamberFinder.CancellationPendingEvent -= OnCancellationPending;
			// Grid output is converted whenever the finder produced one, so obj can hold chamber
			// centres even when result is false.
			if (output != null)
			{
				obj = SetOutputToGridResults(output);
				output = null;
			}
			return result;
		}
		/// <summary>
		/// Converts the finder's per-well boxes into centre points. The points are stored row by
		/// row, with X varying fastest, and the count is blocks times wells on each axis.
		/// </summary>
		private ModuleManagement.GridResults SetOutputToGridResults(C2DBoxData output)
		{
			ModuleManagement.GridResults gridResults = new ModuleManagement.GridResults();
			int regionWidth = 0;
			int regionHeight = 0;
			double regionOffsetX = 0.0;
			double regionOffsetY = 0.0;
			// regionWidth and regionHeight receive the chambers per block on each axis.
			// regionOffsetX and regionOffsetY receive the chamber width and height in pixels.
			GetChamberDimensions(ref regionWidth, ref regionHeight, ref regionOffsetX, ref regionOffsetY);
			// For example, 2 X blocks of 10 chambers and 1 Y block of 20 chambers give 2*10*1*20 =
			// 400 centres.
			int num = m_iNumXBlocks * regionWidth * m_iNumYBlocks * regionHeight;
			gridResults.ChamberCenters = new Point[num];
			int num2 = 0;
			for (int i = 0; i < m_iNumYBlocks * regionHeight; i++)
			{
				for (int j = 0; j < m_iNumXBlocks * regionWidth; j++)
				{
					// Half the chamber size is added to move from the box origin to the chamber
					// centre. The result is rounded half up by adding 0.5 and truncating, which
					// holds for non-negative coordinates.
					double num3 = (double)output.m_data[j, i].wellx + regionOffsetX / 2.0;
					double num4 = (double)output.m_data[j, i].welly + regionOffsetY / 2.0;
					gridResults.ChamberCenters[num2].X = (int)(num3 + 0.5);
					gridResults.ChamberCenters[num2].Y = (int)(num4 + 0.5);
					num2++;
				}
			}
			return gridResults;
		}
		/// <summary>
		/// obj must be a boxed bool. It sets both the has-corners flag and the manually-found flag
		/// on the wrapper to the same value.
		/// </summary>
		public void SetCornersWereManuallyFound(object obj)
		{
			bool flag = (m_chiprunWrapper.m_bHasChipConrners = (bool)obj);
			m_chiprunWrapper.m_bCornersWereManuallyFound = flag;
		}
		/// <summary>
		/// Recognises a few specific layouts by block and chip-wide well counts. Only these layouts
		/// get the predicted well grid from SetCorner's affine fit.
		/// </summary>
		private bool IsHighDensityChip()
		{
			bool isTwoByTwentyFourBlocks = m_iNumXBlocks == 2 && m_iNumYBlocks == 24;
			bool flag = m_iNumXBlocks == 2 && m_iNumYBlocks == 1 && m_iNumXWells == 148 && m_iNumYWells == 275;
			bool flag2 = m_iNumXBlocks == 2 && m_iNumYBlocks == 1 && ((m_iNumXWells == 398 || m_iNumXWells == 396 || m_iNumXWells == 348) && m_iNumYWells == 507 || (m_iNumXWells == 348 && m_iNumYWells == 561));
			return isTwoByTwentyFourBlocks || flag || flag2;
		}
		/// <summary>
		/// obj must be a boxed Point and iCorner must be 0 to 3. The detectable counts are read
		/// before InitCorners, so m_chipRun must be loaded.
		/// </summary>
		public void SetCorner(int iCorner, object obj)
		{
			ChamberInfo cambeInformation = m_chipRun.chipDefinition.CamberInformation;
			// Detectable-chamber counts override the full per-block counts when they are nonzero.
			// The same rule is used in GetChipConfigurationParameters and InitCorners.
			int num = ((cambeInformation.NumOfXDetectableChambersPerBlock == 0) ? cambeInformation.NumOfChambersPerBlock.X : cambeInformation.NumOfXDetectableChambersPerBlock);
			int num2 = ((cambeInformation.NumOfYDetectableChambersPerBlock == 0) ? cambeInformation.NumOfChambersPerBlock.Y : cambeInformation.NumOfYDetectableChambersPerBlock);
			// Each call stores one corner. Nothing is computed until all four corners have been
			// set since the last completed set.
			InitCorners();
			m_ptChipCorners[iCorner] = (Point)obj;
			m_pCornerSetted[iCorner] = true;
			// num3 counts corners not yet set since the last completed set of four.
			int num3 = 0;
			for (int i = 0; i < 4; i++)
			{
				if (!m_pCornerSetted[i])
				{
					num3++;
				}
			}
			if (num3 != 0)
			{
				return;
			}
			// All four corners are set, so each is moved one pixel inward. Corner 0 is top-left, 1
			// bottom-left, 2 top-right and 3 bottom-right, matching the sign of each nudge.
			m_ptChipCorners[0].X++;
			m_ptChipCorners[0].Y++;
			m_ptChipCorners[1].X++;
			m_ptChipCorners[1].Y--;
			m_ptChipCorners[2].X--;
			m_ptChipCorners[2].Y++;
			m_ptChipCorners[3].X--;
			m_ptChipCorners[3].Y--;
			// num4 is the block count from the wrapper's copies of the block counts, which equal
			// this object's after InitFileNamesForWrapper.
			int num4 = m_chiprunWrapper.m_iNumXBlocks * m_chiprunWrapper.m_iNumYBlocks;
			double num5;
			double dy;
			int num6;
			int numY;
			double pixelResolutionY;
			double pixelResolutionX;
			double wellDeltaY;
			double wellDeltaX;
			double yBlockLength;
			double xBlockLength;
			// On a camera rotated 90 or 270 degrees the chip's X and Y definitions swap roles, so
			// every spacing and count is taken from the other axis.
			if (m_chipRun.IsCameraRotated90or270Degrees())
			{
				num5 = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dY;
				dy = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dX;
				num6 = num2;
				numY = num;
				wellDeltaY = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY;
				wellDeltaX = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX;
				pixelResolutionY = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
				pixelResolutionX = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
				yBlockLength = (double)(num2 - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
				xBlockLength = (double)(num - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
			}
			else
			{
				num5 = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dX;
				dy = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dY;
				num6 = num;
				numY = num2;
				wellDeltaY = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX;
				wellDeltaX = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY;
				pixelResolutionY = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
				pixelResolutionX = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
				yBlockLength = (double)(num - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
				xBlockLength = (double)(num2 - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
			}
			// Euclidean lengths of the four sides. The squared terms are computed in int, and the
			// result is converted to double before the square root.
			double distance02 = Math.Sqrt((double)((m_ptChipCorners[0].X - m_ptChipCorners[2].X) * (m_ptChipCorners[0].X - m_ptChipCorners[2].X) + (m_ptChipCorners[0].Y - m_ptChipCorners[2].Y) * (m_ptChipCorners[0].Y - m_ptChipCorners[2].Y)));
			double distance13 = Math.Sqrt((double)((m_ptChipCorners[1].X - m_ptChipCorners[3].X) * (m_ptChipCorners[1].X - m_ptChipCorners[3].X) + (m_ptChipCorners[1].Y - m_ptChipCorners[3].Y) * (m_ptChipCorners[1].Y - m_ptChipCorners[3].Y)));
			double distance01 = Math.Sqrt((double)((m_ptChipCorners[0].X - m_ptChipCorners[1].X) * (m_ptChipCorners[0].X - m_ptChipCorners[1].X) + (m_ptChipCorners[0].Y - m_ptChipCorners[1].Y) * (m_ptChipCorners[0].Y - m_ptChipCorners[1].Y)));
			double distance23 = Math.Sqrt((double)((m_ptChipCorners[2].X - m_ptChipCorners[3].X) * (m_ptChipCorners[2].X - m_ptChipCorners[3].X) + (m_ptChipCorners[2].Y - m_ptChipCorners[3].Y) * (m_ptChipCorners[2].Y - m_ptChipCorners[3].Y)));
			// The chip is sized in pixels from the four corners by averaging opposite sides. num7
			// averages the 0-2 and 1-3 sides, the horizontal span, and num8 averages the 0-1 and
			// 2-3 sides, the vertical span.
			double num7 = (distance02 + distance13) / 2.0;
			double num8 = (distance01 + distance23) / 2.0;
			// The chip's physical span is blocks times inter-block pitch, plus wells times
			// intra-block pitch, plus one chamber. For example 2 blocks at pitch 5000, 10 wells at
			// pitch 200 and a chamber of 150 give 5000 + 1800 + 150 = 6950.
			double num9 = (double)(m_iNumXBlocks - 1) * num5;
			num9 += (double)(num6 - 1) * wellDeltaY;
			num9 += pixelResolutionY;
			double num10 = (double)(m_iNumYBlocks - 1) * dy;
			num10 += (double)(numY - 1) * wellDeltaX;
			num10 += pixelResolutionX;
			_PixelResolution pixelResolution = default(_PixelResolution);
			// Resolution in physical units per pixel comes from the measured corner span when both
			// spans are nonzero. If the corners coincide the camera value is used, and 15.15 is
			// the fallback when that is missing or zero.
			if (num7 != 0.0 && num8 != 0.0)
			{
				pixelResolution.X = (pixelResolution.Y = (num9 / num7 + num10 / num8) / 2.0);
			}
			else if (m_chipRun != null && m_chipRun.CCDCamera != null)
			{
				pixelResolution = m_chipRun.CCDCamera.PixelResolution;
				if (pixelResolution.X == 0.0 || pixelResolution.Y == 0.0)
				{
					pixelResolution.X = 15.15;
					pixelResolution.Y = 15.15;
				}
			}
			else
			{
				pixelResolution.X = 15.15;
				pixelResolution.Y = 15.15;
			}
			// These estimated corners of the first block are derived from the chip corners. They
			// seed the per-block corner list, which the affine fit below overwrites when there is
			// more than one block.
			Point[] array = new Point[4];
			double num11 = num5 / pixelResolution.X;
			double num12 = dy / pixelResolution.Y;
			double num13 = (double)num6 / pixelResolution.X;
			double num14 = (double)numY / pixelResolution.Y;
			array[0] = m_ptChipCorners[0];
			array[1].X = m_ptChipCorners[1].X;
			// The first block's far corners are moved back from the chip corners by one block
			// pitch per extra block, converted to pixels with the resolution just derived.
			array[1].Y = (int)((double)m_ptChipCorners[1].Y - (double)(m_chiprunWrapper.m_iNumYBlocks - 1) * num12 + num14 + 0.5);
			array[2].X = (int)((double)m_ptChipCorners[2].X - (double)(m_chiprunWrapper.m_iNumXBlocks - 1) * num11 + num13 + 0.5);
			array[2].Y = m_ptChipCorners[2].Y;
			array[3].X = (int)((double)m_ptChipCorners[3].X - (double)(m_chiprunWrapper.m_iNumXBlocks - 1) * num11 + num13 + 0.5);
			array[3].Y = (int)((double)m_ptChipCorners[3].Y - (double)(m_chiprunWrapper.m_iNumYBlocks - 1) * num12 + num14 + 0.5);
			int num15 = 0;
			// The layout is eight ints per block: four corners, each as X then Y, in the corner
			// order 0..3. Blocks run X-major, with index = xBlock * numYBlocks + yBlock.
			int[] array2 = new int[8 * num4];
			for (int j = 0; j < m_chiprunWrapper.m_iNumXBlocks; j++)
			{
				for (int k = 0; k < m_chiprunWrapper.m_iNumYBlocks; k++)
				{
					for (int l = 0; l < 8; l += 2)
					{
						// Each block's corners are the first block's corners shifted by j X
						// pitches and k Y pitches, rounded half up. Even X slots are filled first,
						// then odd Y slots.
						array2[l + num15 * 8] = (int)((double)array[l / 2].X + (double)j * num11 + 0.5);
					}
					for (int m = 1; m < 8; m += 2)
					{
						array2[m + num15 * 8] = (int)((double)array[m / 2].Y + (double)k * num12 + 0.5);
					}
					num15++;
				}
			}
			if (m_chiprunWrapper.m_iNumXBlocks > 1 || m_chiprunWrapper.m_iNumYBlocks > 1)
			{
				// An affine map from chip-physical coordinates to image pixels is fitted from the
				// four corners. The rows are [u, v, 1] and the solution is a 3x2 matrix. The
				// system has 4 rows and 3 columns, so Inverse gives a least-squares fit rather
				// than an exact one.
				GeneralMatrix generalMatrix = new GeneralMatrix(4, 3);
				GeneralMatrix generalMatrix2 = new GeneralMatrix(4, 2);
				generalMatrix.Array[0][0] = 0.0;
				generalMatrix.Array[0][1] = 0.0;
				generalMatrix.Array[1][0] = 0.0;
				generalMatrix.Array[1][1] = num10;
				generalMatrix.Array[2][0] = num9;
				generalMatrix.Array[2][1] = 0.0;
				generalMatrix.Array[3][0] = num9;
				generalMatrix.Array[3][1] = num10;
				for (int n = 0; n < 4; n++)
				{
					generalMatrix2.Array[n][0] = m_ptChipCorners[n].X;
					generalMatrix2.Array[n][1] = m_ptChipCorners[n].Y;
					generalMatrix.Array[n][2] = 1.0;
				}
				// generalMatrix3 is the 3x2 map. Multiplying a row [u, v, 1] by it gives the pixel
				// X and Y of the physical point (u, v).
				GeneralMatrix generalMatrix3 = generalMatrix.Inverse() * generalMatrix2;
				GeneralMatrix generalMatrix4 = new GeneralMatrix(m_iNumXBlocks * m_iNumYBlocks * 4, 3);
				for (int num16 = 0; num16 < m_iNumXBlocks; num16++)
				{
					for (int num17 = 0; num17 < m_iNumYBlocks; num17++)
					{
						for (int num18 = 0; num18 < 4; num18++)
						{
							int num19 = 4 * (num16 * m_iNumYBlocks + num17) + num18;
							// Corner index num18 / 2 selects the far X edge and num18 % 2 selects
							// the far Y edge, so the order is 0=(0,0), 1=(0,far), 2=(far,0),
							// 3=(far,far), the same order as the chip corners.
							generalMatrix4.Array[num19][0] = (double)(num18 / 2) * yBlockLength + (double)num16 * num5;
							// yBlockLength, the X-direction span of one block despite its name, is
							// added for the far X edge. xBlockLength is added for the far Y edge,
							// and each block is offset by its index times the inter-block pitch.
							generalMatrix4.Array[num19][1] = (double)(num18 % 2) * xBlockLength + (double)num17 * dy;
							generalMatrix4.Array[num19][2] = 1.0;
						}
					}
				}
				// Each row of generalMatrix5 is one block corner in pixels, ordered 4 * (xBlock *
				// numYBlocks + yBlock) + corner, the same order as array2.
				GeneralMatrix generalMatrix5 = generalMatrix4 * generalMatrix3;
				for (int num20 = 0; num20 < m_chiprunWrapper.m_iNumXBlocks; num20++)
				{
					for (int num21 = 0; num21 < m_chiprunWrapper.m_iNumYBlocks; num21++)
					{
						for (int num22 = 0; num22 < 4; num22++)
						{
							int num23 = 4 * (num20 * m_iNumYBlocks + num21) + num22;
							// The fitted corners replace the shifted estimates in array2, rounded
							// half up.
							array2[2 * num23] = (int)(generalMatrix5.Array[num23][0] + 0.5);
							array2[2 * num23 + 1] = (int)(generalMatrix5.Array[num23][1] + 0.5);
						}
					}
				}
				// Every chamber's physical origin is mapped through the same affine fit. The
				// predicted well grid is only passed to the wrapper for the high-density chip
				// layouts.
				GeneralMatrix a5 = new GeneralMatrix(m_iNumXBlocks * m_iNumYBlocks * num6 * numY, 3);
				int num24 = 0;
				for (int num25 = 0; num25 < m_iNumXBlocks; num25++)
				{
					double num26 = (double)num25 * num5;
					for (int num27 = 0; num27 < m_iNumYBlocks; num27++)
					{
						double num28 = (double)num27 * dy;
						for (int num29 = 0; num29 < numY; num29++)
						{
							double num30 = num28 + (double)num29 * wellDeltaX;
							for (int num31 = 0; num31 < num6; num31++)
							{
								double num32 = num26 + (double)num31 * wellDeltaY;
								a5.Array[num24][0] = num32;
								a5.Array[num24][1] = num30;
								a5.Array[num24][2] = 1.0;
								num24++;
							}
						}
					}
				}
				GeneralMatrix generalMatrix6 = a5 * generalMatrix3;
				// Both grids are indexed [row, column] over the whole chip, with rows from Y
				// blocks and columns from X blocks. Each entry is a chamber's physical origin
				// mapped to pixels.
				int[,] array3 = new int[m_iNumYBlocks * numY, m_iNumXBlocks * num6];
				int[,] array4 = new int[m_iNumYBlocks * numY, m_iNumXBlocks * num6];
				num24 = 0;
				for (int num33 = 0; num33 < m_iNumXBlocks; num33++)
				{
					for (int num34 = 0; num34 < m_iNumYBlocks; num34++)
					{
						for (int num35 = 0; num35 < numY; num35++)
						{
							int num36 = num34 * numY + num35;
							for (int num37 = 0; num37 < num6; num37++)
							{
								int num38 = num33 * num6 + num37;
								array3[num36, num38] = (int)(generalMatrix6.Array[num24][0] + 0.5);
								array4[num36, num38] = (int)(generalMatrix6.Array[num24][1] + 0.5);
								num24++;
							}
						}
					}
				}
				// Other multi-block chips get only block corners, and the wrapper works out the
				// wells from those.
				if (IsHighDensityChip())
				{
					m_chiprunWrapper.InputPredictedWellLocations(array3, array4);
				}
			}
			// The finder must receive the corners before the wrapper. The corner-set flags are
			// cleared last so that the next four SetCorner calls start a fresh set.
			SetChipCornersAndBlockCorners(num4, array2);
			m_chiprunWrapper.InputChipCornersBlockBased(array2);
			m_chiprunWrapper.m_bHasChipConrners = true;
			m_chiprunWrapper.m_bCornersWereManuallyFound = true;
			for (int num39 = 0; num39 < 4; num39++)
			{
				m_pCornerSetted[num39] = false;
			}
		}
		/// <summary>
		/// Copies the chip corners into the static finder and unpacks the flat X/Y list into
		/// Points, keeping the order 4 * (xBlock * numYBlocks + yBlock) + corner. The loop bounds
		/// come from the wrapper and the stride from this object, which match after
		/// InitFileNamesForWrapper.
		/// </summary>
		private void SetChipCornersAndBlockCorners(int numBlocksOnChip, int[] pInt)
		{
			Algorithm.chamberFinder.chipCorners = new Point[4];
			for (int i = 0; i < 4; i++)
			{
				Algorithm.chamberFinder.chipCorners[i] = m_ptChipCorners[i];
			}
			Algorithm.chamberFinder.blockCorners = new Point[4 * numBlocksOnChip];
			for (int j = 0; j < m_chiprunWrapper.m_iNumXBlocks; j++)
			{
				for (int k = 0; k < m_chiprunWrapper.m_iNumYBlocks; k++)
				{
					for (int l = 0; l < 4; l++)
					{
						int num = 4 * (j * m_iNumYBlocks + k) + l;
						int x = pInt[num * 2];
						int y = pInt[num * 2 + 1];
						Algorithm.chamberFinder.blockCorners[num] = new Point(x, y);
					}
				}
			}
		}
		/// <summary>
		/// Accepts chamber centres from grid finding or manual placement. From them it derives the
		/// well origins, the chip corners and, on multi-block chips, the block corners. A null
		/// result is ignored.
		/// </summary>
		public void SetAllChambers(object obj)
		{
			// The chamber counts and pixel sizes are fetched before the null check, so a null obj
			// still requires a loaded chip run. A non-null obj must be a GridResults.
			int numChambersX = 0;
			int numChambersY = 0;
			double chamberWidth = 0.0;
			double chamberHeight = 0.0;
			GetChamberDimensions(ref numChambersX, ref numChambersY, ref chamberWidth, ref chamberHeight);
			ModuleManagement.GridResults gridResults = (ModuleManagement.GridResults)obj;
			if (gridResults == null)
			{
				return;
			}
			Point[] chamberCenters = gridResults.ChamberCenters;
			// Both grids span the whole chip, with rows equal to Y blocks times chambers and
			// columns equal to X blocks times chambers. They are filled with top-left chamber
			// origins, each being the centre minus half the chamber size.
			int[,] wellLocsX = new int[m_iNumYBlocks * numChambersY, m_iNumXBlocks * numChambersX];
			int[,] wellLocsY = new int[m_iNumYBlocks * numChambersY, m_iNumXBlocks * numChambersX];
			// The two fill methods differ only in how the centre array is indexed. Interlaced
			// chips store centres block by block.
			if (!m_chipRun.chipDefinition.CamberInformation.IsBlockInterlaced())
			{
				SetWellLocations(numChambersX, numChambersY, chamberWidth, chamberHeight, chamberCenters, wellLocsX, wellLocsY);
			}
			else
			{
				SetWellLocationsInterlaceBlocks(numChambersX, numChambersY, chamberWidth, chamberHeight, chamberCenters, wellLocsX, wellLocsY);
			}
			m_chiprunWrapper.InputPredictedWellLocations(wellLocsX, wellLocsY);
			Algorithm.chamberFinder.chipCorners = new Point[4];
			// Each chip corner is the corner chamber's centre pushed out by half a chamber on both
			// axes, rounded half up.
			Algorithm.chamberFinder.chipCorners[0].X = (int)((double)chamberCenters[0].X - chamberWidth / 2.0 + 0.5);
			Algorithm.chamberFinder.chipCorners[0].Y = (int)((double)chamberCenters[0].Y - chamberHeight / 2.0 + 0.5);
			// Index m_iNumXWells * (m_iNumYWells - 1) is the first centre of the last row, which
			// is the bottom-left chamber. m_iNumXWells - 1 is the top-right chamber and the last
			// index is the bottom-right. The centre array must hold the whole chip in row-major
			// order.
			Algorithm.chamberFinder.chipCorners[1].X = (int)((double)chamberCenters[m_iNumXWells * (m_iNumYWells - 1)].X - chamberWidth / 2.0 + 0.5);
			Algorithm.chamberFinder.chipCorners[1].Y = (int)((double)chamberCenters[m_iNumXWells * (m_iNumYWells - 1)].Y + chamberHeight / 2.0 + 0.5);
			Algorithm.chamberFinder.chipCorners[2].X = (int)((double)chamberCenters[m_iNumXWells - 1].X + chamberWidth / 2.0 + 0.5);
			Algorithm.chamberFinder.chipCorners[2].Y = (int)((double)chamberCenters[m_iNumXWells - 1].Y - chamberHeight / 2.0 + 0.5);
			Algorithm.chamberFinder.chipCorners[3].X = (int)((double)chamberCenters[m_iNumXWells * m_iNumYWells - 1].X + chamberWidth / 2.0 + 0.5);
			Algorithm.chamberFinder.chipCorners[3].Y = (int)((double)chamberCenters[m_iNumXWells * m_iNumYWells - 1].Y + chamberHeight / 2.0 + 0.5);
			// The four corners are flattened to X, Y pairs in corner order 0 to 3, the layout
			// InputChipCorners takes.
			int[] array = new int[8];
			for (int i = 0; i < 8; i += 2)
			{
				int num = i / 2;
				array[i] = Algorithm.chamberFinder.chipCorners[num].X;
				array[i + 1] = Algorithm.chamberFinder.chipCorners[num].Y;
			}
			m_chiprunWrapper.InputChipCorners(array);
			// Block corners are built only for multi-block chips. For a single block the chip
			// corners serve as its corners.
			if (m_chipRun.GetBlockCount() > 1)
			{
				int num2 = m_iNumXBlocks;
				int num3 = m_iNumYBlocks;
				int num4 = num2 * num3;
				int num5 = numChambersX;
				int num6 = numChambersY;
				int num7 = num5 * num6;
				int num8 = num2 * num5;
				Algorithm.chamberFinder.blockCorners = new Point[4 * num4];
				for (int j = 0; j < num2; j++)
				{
					for (int k = 0; k < num3; k++)
					{
						int num9 = 4 * (j * num3 + k);
						// num10 is the top-left chamber of the block in the row-major centre
						// array. num11 is the same column on the block's last row, num12 is the
						// last column on its first row, and num13 is the far corner.
						int num10 = k * num7 * num2 + j * num5;
						int num11 = num10 + (num6 - 1) * num8;
						int num12 = num10 + num5 - 1;
						int num13 = num11 + num5 - 1;
						Algorithm.chamberFinder.blockCorners[num9].X = (int)((double)chamberCenters[num10].X - chamberWidth / 2.0 + 0.5);
						Algorithm.chamberFinder.blockCorners[num9].Y = (int)((double)chamberCenters[num10].Y - chamberHeight / 2.0 + 0.5);
						Algorithm.chamberFinder.blockCorners[num9 + 1].X = (int)((double)chamberCenters[num11].X - chamberWidth / 2.0 + 0.5);
						Algorithm.chamberFinder.blockCorners[num9 + 1].Y = (int)((double)chamberCenters[num11].Y + chamberHeight / 2.0 + 0.5);
						Algorithm.chamberFinder.blockCorners[num9 + 2].X = (int)((double)chamberCenters[num12].X + chamberWidth / 2.0 + 0.5);
						Algorithm.chamberFinder.blockCorners[num9 + 2].Y = (int)((double)chamberCenters[num12].Y - chamberHeight / 2.0 + 0.5);
						Algorithm.chamberFinder.blockCorners[num9 + 3].X = (int)((double)chamberCenters[num13].X + chamberWidth / 2.0 + 0.5);
						Algorithm.chamberFinder.blockCorners[num9 + 3].Y = (int)((double)chamberCenters[num13].Y + chamberHeight / 2.0 + 0.5);
					}
				}
				// All block corners are flattened the same way, eight ints per block, before going
				// to the wrapper.
				array = new int[8 * num4];
				for (int l = 0; l < 8 * num4; l += 2)
				{
					int num14 = l / 2;
					array[l] = Algorithm.chamberFinder.blockCorners[num14].X;
					array[l + 1] = Algorithm.chamberFinder.blockCorners[num14].Y;
				}
				m_chiprunWrapper.InputChipCornersBlockBased(array);
			}
		}
		/// <summary>
		/// The centres are already row-major across the whole chip, so each one maps straight to
		/// its (row, column) well origin.
		/// </summary>
		private void SetWellLocations(int numChambersX, int numChambersY, double chamberWidth, double chamberHeight, Point[] points, int[,] wellLocsX, int[,] wellLocsY)
		{
			// The centre index is row times chip width plus column. For example, row 2 on a chip
			// 20 chambers wide at column 5 reads index 45.
			for (int i = 0; i < m_iNumYBlocks; i++)
			{
				for (int j = 0; j < m_iNumXBlocks; j++)
				{
					for (int k = 0; k < numChambersY; k++)
					{
						int num = i * numChambersY + k;
						for (int l = 0; l < numChambersX; l++)
						{
							int num2 = j * numChambersX + l;
							int index = num * m_iNumXBlocks * numChambersX + num2;
							Point point = points[index];
							wellLocsX[num, num2] = (int)((double)point.X - chamberWidth / 2.0 + 0.5);
							wellLocsY[num, num2] = (int)((double)point.Y - chamberHeight / 2.0 + 0.5);
						}
					}
				}
			}
		}
		/// <summary>
		/// Interlaced blocks have chambers of different blocks alternating within each row or
		/// column. The centres are stored block by block and are re-indexed here so that the chip's
		/// rows and columns interleave them.
		/// </summary>
		private void SetWellLocationsInterlaceBlocks(int numChambersX, int numChambersY, double chamberWidth, double chamberHeight, Point[] points, int[,] wellLocsX, int[,] wellLocsY)
		{
			// Interlacing along both axes at once is rejected with an exception, which propagates
			// out of SetAllChambers.
			if (m_iNumXBlocks > 1 && m_iNumYBlocks > 1)
			{
				throw new Exception("Interlaced blocks are allowed in only one direction!");
			}
			// Blocks stacked in Y: block k's row i becomes chip row i * numYBlocks + k. For
			// example, with 2 blocks, rows from block 0 go to 0, 2, 4 and rows from block 1 go to
			// 1, 3, 5.
			if (m_iNumYBlocks > 1 && m_iNumXBlocks == 1)
			{
				int num = numChambersX * numChambersY;
				for (int i = 0; i < numChambersY; i++)
				{
					for (int j = 0; j < numChambersX; j++)
					{
						for (int k = 0; k < m_iNumYBlocks; k++)
						{
							// Block k's centres form a contiguous run of num entries. For example,
							// with 4 by 3 chambers (num=12), k=1, i=2 and j=3 read index
							// 12+8+3=23, which goes to chip row 2*2+1=5, column 3.
							int index = num * k + numChambersX * i + j;
							Point point = points[index];
							int num2 = i * m_iNumYBlocks + k;
							int num3 = j;
							wellLocsX[num2, num3] = (int)((double)point.X - chamberWidth / 2.0 + 0.5);
							wellLocsY[num2, num3] = (int)((double)point.Y - chamberHeight / 2.0 + 0.5);
						}
					}
				}
			}
			else if (m_iNumYBlocks == 1 && m_iNumXBlocks > 1)
			{
				// Blocks side by side in X: block n's column l becomes chip column l * numXBlocks
				// + n. The source index steps numChambersX per block within a row of num4 centres.
				int num4 = numChambersX * m_iNumXBlocks;
				for (int l = 0; l < numChambersX; l++)
				{
					for (int m = 0; m < numChambersY; m++)
					{
						for (int n = 0; n < m_iNumXBlocks; n++)
						{
							// For example, with 4 chambers across and 2 blocks (num4=8), m=1, n=1
							// and l=2 read index 8+4+2=14, which lands in row 1, column 2*2+1=5.
							int index2 = num4 * m + numChambersX * n + l;
							Point point2 = points[index2];
							int num5 = m;
							int num6 = l * m_iNumXBlocks + n;
							wellLocsX[num5, num6] = (int)((double)point2.X - chamberWidth / 2.0 + 0.5);
							wellLocsY[num5, num6] = (int)((double)point2.Y - chamberHeight / 2.0 + 0.5);
						}
					}
				}
			}
		}
		/// <summary>
		/// Thin wrapper over GetChipConfigurationParameters. It keeps only the per-block chamber
		/// counts and the chamber size in pixels and discards the spans and pitches.
		/// </summary>
		private void GetChamberDimensions(ref int numChambersX, ref int numChambersY, ref double chamberWidth, ref double chamberHeight)
		{
			double totalWidth = 0.0;
			double totalHeight = 0.0;
			double blockWidth = 0.0;
			double blockHeight = 0.0;
			double intraChamberDeltaX = 0.0;
			double intraChamberDeltaY = 0.0;
			GetChipConfigurationParameters(ref totalWidth, ref totalHeight, ref blockWidth, ref blockHeight, ref chamberWidth, ref chamberHeight, ref intraChamberDeltaX, ref intraChamberDeltaY, ref numChambersX, ref numChambersY);
		}
		/// <summary>
		/// Returns the chip's pixel geometry from the chip definition, with the axes swapped for
		/// rotated cameras. All outputs are physical sizes divided by the pixel resolution, which
		/// falls back to 15.15 when the camera gives none or gives zero.
		/// </summary>
		private void GetChipConfigurationParameters(ref double totalWidth, ref double totalHeight, ref double blockWidth, ref double blockHeight, ref double wellWidth, ref double wellHeight, ref double intraChamberDeltaX, ref double intraChamberDeltaY, ref int numChambersX, ref int numChambersY)
		{
			ChamberInfo cambeInformation = m_chipRun.chipDefinition.CamberInformation;
			int num = ((cambeInformation.NumOfXDetectableChambersPerBlock == 0) ? cambeInformation.NumOfChambersPerBlock.X : cambeInformation.NumOfXDetectableChambersPerBlock);
			int num2 = ((cambeInformation.NumOfYDetectableChambersPerBlock == 0) ? cambeInformation.NumOfChambersPerBlock.Y : cambeInformation.NumOfYDetectableChambersPerBlock);
			double num3;
			double num4;
			double num5;
			double num6;
			double num7;
			double num8;
			double num9;
			double num10;
			// In the rotated branch the Y definitions feed the image X values. Unrotated, num5 is
			// the X chamber pitch and num6 the Y chamber pitch.
			if (m_chipRun.IsCameraRotated90or270Degrees())
			{
				num3 = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dY;
				num4 = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dX;
				numChambersX = num2;
				numChambersY = num;
				num5 = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY;
				num6 = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX;
				num10 = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
				num9 = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
				num8 = (double)(num2 - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
				num7 = (double)(num - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
			}
			else
			{
				num3 = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dX;
				num4 = m_chipRun.chipDefinition.CamberInformation.Inter_Block_Spacing.dY;
				numChambersX = num;
				numChambersY = num2;
				num6 = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY;
				num5 = m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX;
				num10 = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
				num9 = m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
				num8 = (double)(num - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dX + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX;
				num7 = (double)(num2 - 1) * m_chipRun.chipDefinition.CamberInformation.Intra_Block_ChamberSpacing.dY + m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY;
			}
			// The full chip span is blocks times block pitch, plus chambers times chamber pitch,
			// plus one chamber width. It is the same formula SetCorner uses.
			double num11 = (double)(m_iNumXBlocks - 1) * num3;
			num11 += (double)(numChambersX - 1) * num5;
			num11 += num10;
			double num12 = (double)(m_iNumYBlocks - 1) * num4;
			num12 += (double)(numChambersY - 1) * num6;
			num12 += num9;
			_PixelResolution pixelResolution = default(_PixelResolution);
			// Resolution comes from the camera. A missing camera, or a zero on either axis,
			// replaces both axes with the fallback value.
			if (m_chipRun != null && m_chipRun.CCDCamera != null)
			{
				pixelResolution = m_chipRun.CCDCamera.PixelResolution;
				if (pixelResolution.X == 0.0 || pixelResolution.Y == 0.0)
				{
					pixelResolution.X = 15.15;
					pixelResolution.Y = 15.15;
				}
			}
			else
			{
				pixelResolution.X = 15.15;
				pixelResolution.Y = 15.15;
			}
			// Every output is physical size divided by resolution. For example, a span of 6950 at
			// a resolution of 10 becomes 695 pixels wide.
			totalWidth = num11 / pixelResolution.X;
			totalHeight = num12 / pixelResolution.Y;
			blockWidth = num8 / pixelResolution.X;
			blockHeight = num7 / pixelResolution.Y;
			intraChamberDeltaX = num5 / pixelResolution.X;
			intraChamberDeltaY = num6 / pixelResolution.Y;
			wellWidth = num10 / pixelResolution.X;
			wellHeight = num9 / pixelResolution.Y;
		}
		/// <summary>
		/// obj is null when the first reference image is not in the chip run or fails to load from
		/// the data folder. Otherwise it is that image, now loaded.
		/// </summary>
		public void GetFirstRefereceImage(out object obj)
		{
			BMImage bMImage = m_chipRun.FindBMImageFromFileName((string)m_chiprunWrapper.m_strReferences[0]);
			obj = null;
			if (bMImage != null && bMImage.LoadFromFile(m_chiprunWrapper.m_strDataFolder + (string)m_chiprunWrapper.m_strReferences[0]))
			{
				obj = bMImage;
			}
		}
		/// <summary>
		/// Looks for "ChipRun.Processed.bin" in the BML file's own folder. Any exception, such as
		/// from an invalid path, is treated as not processed.
		/// </summary>
		private bool IsChipRunProcessed(string szBMLFileName)
		{
			bool result = false;
			try
			{
				FileInfo fileInfo = new FileInfo(szBMLFileName);
				result = File.Exists(fileInfo.DirectoryName + "\\" + "ChipRun.Processed.bin");
				return result;
			}
			catch
			{
				return result;
			}
		}
		/// <summary>
		/// Used by every Init...FrameWork method when a definition already exists. It changes
		/// nothing and always reports no error.
		/// </summary>
		private eAnalysisERROR InitOtherInfo()
		{
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// The extension gets a leading dot if it lacks one, so "orig" and ".orig" act alike. Each
		/// copy is named source path plus extension, such as "ChipRun.bml.orig". Copy errors are
		/// swallowed and the method returns true.
		/// </summary>
		public bool CreateBackupFileSet(string extension, bool force, bool backupBinFile)
		{
			if (!extension.StartsWith("."))
			{
				extension = $".{extension}";
			}
			if (backupBinFile && !string.IsNullOrEmpty(m_strDAResultsOutputFilename) && File.Exists(m_strDAResultsOutputFilename))
			{
				string destFileName = $"{m_strDAResultsOutputFilename}{extension}";
				try
				{
					File.Copy(m_strDAResultsOutputFilename, destFileName, force);
				}
				catch
				{
				}
			}
			if (!string.IsNullOrEmpty(m_strDataFile) && File.Exists(m_strDataFile))
			{
				string destFileName2 = $"{m_strDataFile}{extension}";
				try
				{
					File.Copy(m_strDataFile, destFileName2, force);
				}
				catch
				{
				}
			}
			return true;
		}
		/// <summary>
		/// Builds the gene-expression definition from the configuration file and then tries to
		/// reuse the saved results. A results file from a matching framework is taken whole.
		/// Otherwise fresh data objects are allocated, and only the raw ripping data plus any
		/// manual quality marks and tag IDs are carried over before recomputing.
		/// </summary>
		private eAnalysisERROR InitInfo()
		{
			// InitWrapper runs first because it loads the chip run and sets the counts and dye
			// names that InitAppInfo and the probe-type lookup use below.
			eAnalysisERROR eAnalysisERROR = InitWrapper();
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			// By default the results file sits in the BML folder. m_strBMLFolder ends with a
			// separator on the BML path, which the plain concatenation relies on.
			m_strDAResultsOutputFilename = $"{m_chiprunWrapper.m_strBMLFolder}ChipRun.Processed.bin";
			// For a run loaded from a text log, results are kept beside the data rather than
			// beside the BML. This check assumes the data file name has at least three characters.
			if (m_strDataFile.Substring(m_strDataFile.Length - 3, 3) == "txt")
			{
				m_strDAResultsOutputFilename = $"{m_chiprunWrapper.m_strDataFolder}ChipRun.Processed.bin";
			}
			CZenrevioAppDefinition output = null;
			m_appDefinition = new CZenrevioAppDefinition();
			m_bDataProcessed = false;
			CXMLParser cXMLParser = null;
			// CNV runs build their definition from the CNV configuration file, and every other run
			// from the main configuration file.
			if (ChipRunObject != null && ChipRunObject.ApplicationType == VelnoRiaApplications.CNVddCt)
			{
				cXMLParser = new CXMLParser(m_strCNVddCtConfigurationXMLFile);
			}
			else
			{
				cXMLParser = new CXMLParser(m_strConfiguratinXMLFile);
			}
			// Only the first root node of the parsed configuration is used.
			CXMLElement cXMLElement = (CXMLElement)((ArrayList)cXMLParser.RootNodes)[0];
			// InitAppInfo must precede Initialize so that the definition already has its dye names
			// and dimension list. Its return value is not checked.
			InitAppInfo();
			eAnalysisERROR = m_appDefinition.Initialize(cXMLElement);
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			// If the read fails, the freshly initialised definition is kept unprocessed and
			// nothing is recomputed here.
			eAnalysisERROR eAnalysisERROR2 = ZenrevioDataSrialization.Read(m_strDAResultsOutputFilename, ref output);
			// Slot 0 is the passive reference dye, whose probe type name is the dye name itself.
			// The remaining slots are looked up by reporter dye.
			m_strProbeTypeNames = new string[m_iNumColors];
			m_strProbeTypeNames[0] = m_strDyeNames[0];
			for (int i = 1; i < m_iNumColors; i++)
			{
				m_strProbeTypeNames[i] = m_chipRun.GetProbeTypeNameFromDyeName(m_strDyeNames[i]);
			}
			if (eAnalysisERROR2 == eAnalysisERROR.eAnalysisERROR_None)
			{
				// An empty first dye name in the definition is refilled from the chip run: the
				// passive reference goes in first, then each probe type's reporter dye.
				if (m_appDefinition.m_strDyes != null && m_appDefinition.m_strDyes[0].Length < 1 && m_chipRun != null)
				{
					m_appDefinition.m_strDyes[0] = m_chipRun.PassiveReferenceDye.Name;
					for (int j = 0; j < m_chipRun.probeTypeArray.Length; j++)
					{
						m_appDefinition.m_strDyes[j + 1] = m_chipRun.probeTypeArray[j].ReporterDye.Name;
					}
				}
				// A converted run must never take the stored definition as is, because the stored
				// one was made for the other application type.
				if (m_appDefinition.IsGeneratedBySameFramework(output) && !m_bApplicationTypeConverted)
				{
					m_appDefinition = output;
					m_bDataProcessed = true;
				}
				else
				{
					// A ".orig" copy of the BML is kept before results are rebuilt. With force
					// false, an existing copy is not replaced.
					CreateBackupFileSet(".orig", force: false, backupBinFile: false);
					m_bDataProcessed = false;
					m_bApplicationTypeConverted = false;
					// Every data object in the new definition is allocated at the chip's
					// dimensions before selected stored objects replace some of the slots.
					int num = m_appDefinition.m_dataObjectList.Length;
					for (int k = 0; k < num; k++)
					{
						string dataType = m_appDefinition.m_dataList[k].DataType;
						string name = m_appDefinition.m_dataList[k].Name;
						DataAllocations.CreateData(dataType, ref m_appDefinition.m_dataObjectList[k], m_appDefinition.m_alDims, name);
					}
					int dataIndexFromName = m_appDefinition.GetDataIndexFromName("RippingResults");
					// This assumes the stored results contain "RippingResults". A missing entry
					// gives index -1 and the copy fails.
					int dataIndexFromName2 = output.GetDataIndexFromName("RippingResults");
					m_appDefinition.m_dataObjectList[dataIndexFromName] = output.m_dataObjectList[dataIndexFromName2];
					int dataIndexFromName3 = output.GetDataIndexFromName("CtQualityManual");
					int dataIndexFromName4 = m_appDefinition.GetDataIndexFromName("CtQualityManual");
					if (dataIndexFromName3 >= 0 && dataIndexFromName4 >= 0)
					{
						m_appDefinition.m_dataObjectList[dataIndexFromName4] = output.m_dataObjectList[dataIndexFromName3];
					}
					dataIndexFromName3 = output.GetDataIndexFromName("TagIDs");
					dataIndexFromName4 = m_appDefinition.GetDataIndexFromName("TagIDs");
					if (dataIndexFromName3 >= 0 && dataIndexFromName4 >= 0)
					{
						m_appDefinition.m_dataObjectList[dataIndexFromName4] = output.m_dataObjectList[dataIndexFromName3];
					}
					// When the PCR protocol still needs extraction, recomputation is left for
					// later and the run stays unprocessed.
					if (!ProtocolSegmentExtractor.PCRProtocolExtractionRequired(ChipRunObject))
					{
						// The sample-fill result is not checked here. A failure in
						// "RawCalculation" stops the load with that error, leaving the run
						// unprocessed.
						UpdateSampleInfo();
						eAnalysisERROR = m_appDefinition.UpdateResultsFromAlgorithmName("RawCalculation");
						if (eAnalysisERROR != 0)
						{
							return eAnalysisERROR;
						}
						// Marks the chip run as changed so the rebuilt results can be saved.
						m_chipRun.IsModified = true;
						m_bDataProcessed = true;
					}
				}
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Merges the parameters from the active configuration file into the chip run's parameter
		/// store. The end-point file is chosen first, then the CNV file, then the default. Existing
		/// entries are updated in place, new ones are added, and entries not in the file are left
		/// untouched.
		/// </summary>
		public void SyncronizeChipRunParameterStore()
		{
			// Does nothing without a chip run. The second check guards the interface view of the
			// same object.
			if (m_chipRun == null)
			{
				return;
			}
			IParameterStore chipRun = m_chipRun;
			if (chipRun == null)
			{
				return;
			}
			if (chipRun.Params == null)
			{
				// A missing parameter store is created empty so that every configuration entry is
				// added below.
				chipRun.Params = new ParameterCollection();
			}
			string path = m_strConfiguratinXMLFile;
			if (ChipRunObject != null && ChipRunObject.IsEndPointRun && !string.IsNullOrEmpty(m_strEndPointConfiguratinXMLFile))
			{
				path = m_strEndPointConfiguratinXMLFile;
			}
			else if (ChipRunObject != null && ChipRunObject.ApplicationType == VelnoRiaApplications.CNVddCt)
			{
				path = m_strCNVddCtConfigurationXMLFile;
			}
			// A null read result, such as an unreadable file, leaves the store unchanged.
			ParameterCollection parameterCollection = ParameterCollection.ReadXmlFromFile(path);
			if (parameterCollection == null)
			{
				return;
			}
			// Values saved in the registry override the file defaults before the merge, so they
			// win over the configuration file.
			ModifyCustomDefaultFromWindowsRegistry(path, parameterCollection);
			foreach (Parameter item in parameterCollection)
			{
				// Parameters are matched by name. Existing ones take values through Update, and
				// new ones are added as the configuration's own Parameter objects.
				Parameter parameter = chipRun.Params[item.Name];
				if (parameter == null)
				{
					chipRun.Params.Add(item);
				}
				else
				{
					parameter.Update(item);
				}
			}
		}
		/// <summary>
		/// The configuration file's application type attribute picks which registry groups apply.
		/// Gene expression and digital array share a common group. An unknown or empty type changes
		/// nothing.
		/// </summary>
		private void ModifyCustomDefaultFromWindowsRegistry(string analysisConfigurationFilePath, ParameterCollection configParams)
		{
			string aNALYSIS_APPLICATION_TYPE = GetAnalysisConfigurationXMLApplicationType(analysisConfigurationFilePath);
			switch (aNALYSIS_APPLICATION_TYPE)
			{
			case "Gene Expression Analysis":
				SetGEandDACommonParameters(configParams);
				SetGEAdditionalParameters(configParams);
				break;
			case "Genotyping Analysis":
				SetGTParameters(configParams);
				break;
			case "Digital Array Analysis":
				SetGEandDACommonParameters(configParams);
				SetDAAdditionalParameters(configParams);
				break;
			case "Digital Array End Point Analysis":
				SetDAEndPointParamters(configParams);
				break;
			default:
				if (aNALYSIS_APPLICATION_TYPE == "Melting Curve Analysis")
				{
					SetMCAParameters(configParams);
				}
				break;
			}
		}
		/// <summary>
		/// Returns the "Type" attribute of the root's "Application" child, or an empty string when
		/// the document cannot be loaded or the node is missing. Other errors show a message box
		/// and also return an empty string.
		/// </summary>
		private string GetAnalysisConfigurationXMLApplicationType(string analysisConfigurationFilePath)
		{
			string result = string.Empty;
			System.Xml.XmlDocument analysisConfigurationXMLDocument = GetAnalysisConfigurationXMLDocument(analysisConfigurationFilePath);
			if (analysisConfigurationXMLDocument == null)
			{
				return result;
			}
			try
			{
				System.Xml.XmlNode xmlNode = analysisConfigurationXMLDocument.DocumentElement.SelectSingleNode("Application");
				if (xmlNode != null)
				{
					result = xmlNode.Attributes["Type"].Value;
				}
				return result;
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
				return result;
			}
		}
		/// <summary>
		/// Falls back to the encrypted ".xmx" form when the plain file is absent. It returns null
		/// on a missing file or on any load error. External entity resolution is switched off.
		/// </summary>
		private System.Xml.XmlDocument GetAnalysisConfigurationXMLDocument(string analysisConfigurationFilePath)
		{
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			xmlDocument.XmlResolver = null;
			if (!File.Exists(analysisConfigurationFilePath))
			{
				analysisConfigurationFilePath = Path.ChangeExtension(analysisConfigurationFilePath, ".xmx");
				if (!File.Exists(analysisConfigurationFilePath))
				{
					return null;
				}
			}
			try
			{
				// The extension comparison ignores case through ToUpper, so ".xmx" and ".XMX" both
				// take the decode path.
				if (Path.GetExtension(analysisConfigurationFilePath).ToUpper() == ".XMX")
				{
					string xml = Cipher.ReadEncodedFile(analysisConfigurationFilePath, Cipher.Scheme.RijndaelManaged);
					xmlDocument.LoadXml(xml);
				}
				else
				{
					xmlDocument.Load(analysisConfigurationFilePath);
				}
				return xmlDocument;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Each registry value is applied independently. A missing key or an unparsable value
		/// leaves the configuration default in place.
		/// </summary>
		private void SetGEandDACommonParameters(ParameterCollection configParams)
		{
			// Values are parsed with the current culture's number format, so a registry value
			// written under another culture may fail to parse and be skipped.
			string value = string.Empty;
			if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.QualityFactor.ToString(), out value))
			{
				try
				{
					double num = double.Parse(value);
					configParams[BaseParameters.QFThreshold].Value = num;
				}
				catch
				{
					// ignored
				}
			}
			value = string.Empty;
			if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.TargetCalibrationRefCycleNum.ToString(), out value))
			{
				try
				{
					int num2 = int.Parse(value);
					configParams[BaseParameters.RefCycleNumber].Value = num2;
				}
				catch
				{
					// ignored
				}
			}
			value = string.Empty;
			if (!RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.NormalityCalibrationRefCycleNum.ToString(), out value))
			{
				return;
			}
			try
			{
				int num3 = int.Parse(value);
				configParams[BaseParameters.NormRefCycleNumber].Value = num3;
			}
			catch
			{
				// ignored
			}
		}
		/// <summary>
		/// Only the normalisation multiplier is read for gene expression, on top of the common
		/// group.
		/// </summary>
		private void SetGEAdditionalParameters(ParameterCollection configParams)
		{
			string value = string.Empty;
			if (!RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.NormalizationMultiplier.ToString(), out value))
			{
				return;
			}
			try
			{
				double num = double.Parse(value);
				configParams[BaseParameters.NormMultiplier].Value = num;
			}
			catch
			{
				// ignored
			}
		}
		/// <summary>
		/// Genotyping reads only the exclusion distance, parsed as an integer.
		/// </summary>
		private void SetGTParameters(ParameterCollection configParams)
		{
			string value = string.Empty;
			if (!RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.ExclusionDistance.ToString(), out value))
			{
				return;
			}
			try
			{
				int num = int.Parse(value);
				configParams[BaseParameters.ExclusionDistance].Value = num;
			}
			catch
			{
				// ignored
			}
		}
		/// <summary>
		/// Minimum and maximum chamber area are independent, so either bound can be overridden
		/// alone.
		/// </summary>
		private void SetDAAdditionalParameters(ParameterCollection configParams)
		{
			string value = string.Empty;
			if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.ExpectedChamberAreaMin.ToString(), out value))
			{
				try
				{
					double num = double.Parse(value);
					configParams[BaseParameters.ExpectedChamberAreaRange].MinValue = num;
				}
				catch
				{
					// ignored
				}
			}
			value = string.Empty;
			if (!RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.ExpectedChamberAreaMax.ToString(), out value))
			{
				return;
			}
			try
			{
				double num2 = double.Parse(value);
				configParams[BaseParameters.ExpectedChamberAreaRange].MaxValue = num2;
			}
			catch
			{
				// ignored
			}
		}
		/// <summary>
		/// End-point runs have their own quality and reference-cycle registry keys, but they write
		/// into the same QFThreshold and NormRefCycleNumber parameters as the common group.
		/// </summary>
		private void SetDAEndPointParamters(ParameterCollection configParams)
		{
			string value = string.Empty;
			if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.EndPointQualityFactor.ToString(), out value))
			{
				try
				{
					double num = double.Parse(value);
					configParams[BaseParameters.QFThreshold].Value = num;
				}
				catch
				{
					// ignored
				}
			}
			value = string.Empty;
			if (!RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.EndPointRefCycleNum.ToString(), out value))
			{
				return;
			}
			try
			{
				int num2 = int.Parse(value);
				configParams[BaseParameters.NormRefCycleNumber].Value = num2;
			}
			catch
			{
				// ignored
			}
		}
		/// <summary>
		/// Melting-curve runs read an integer exclusion distance and a decimal caller score.
		/// </summary>
		private void SetMCAParameters(ParameterCollection configParams)
		{
			string value = string.Empty;
			if (RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.MCAExclusionDistance.ToString(), out value))
			{
				try
				{
					int num = int.Parse(value);
					configParams[BaseParameters.MCAExclusionDistance].Value = num;
				}
				catch
				{
					// ignored
				}
			}
			value = string.Empty;
			if (!RegistryAccess.GetValue(RegistryAccess.AnalysisParamterKeys.MCACallerScore.ToString(), out value))
			{
				return;
			}
			try
			{
				double num2 = double.Parse(value);
				configParams[BaseParameters.CallerScoreThreshold].Value = num2;
			}
			catch
			{
				// ignored
			}
		}
		/// <summary>
		/// Works like InitInfo for immunoassay runs. The raw data carried over is "ImmunoRawData",
		/// the recompute starts at "ImmunoWarpingCorrection", and the probe type names are only
		/// built when there is at least one colour.
		/// </summary>
		private eAnalysisERROR InitImmunoAssayInfo()
		{
			// Unlike InitInfo, this loader always uses the main configuration file and does not
			// consult the conversion flag when adopting stored results.
			eAnalysisERROR eAnalysisERROR = InitWrapper();
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			m_strDAResultsOutputFilename = $"{m_chiprunWrapper.m_strBMLFolder}ChipRun.Processed.bin";
			if (m_strDataFile.Substring(m_strDataFile.Length - 3, 3) == "txt")
			{
				m_strDAResultsOutputFilename = $"{m_chiprunWrapper.m_strDataFolder}ChipRun.Processed.bin";
			}
			CZenrevioAppDefinition output = null;
			m_appDefinition = new CZenrevioAppDefinition();
			m_bDataProcessed = false;
			CXMLParser cXMLParser = new CXMLParser(m_strConfiguratinXMLFile);
			CXMLElement cXMLElement = (CXMLElement)((ArrayList)cXMLParser.RootNodes)[0];
			InitAppInfo();
			eAnalysisERROR = m_appDefinition.Initialize(cXMLElement);
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			eAnalysisERROR eAnalysisERROR2 = ZenrevioDataSrialization.Read(m_strDAResultsOutputFilename, ref output);
			// With zero colours, m_strProbeTypeNames is not rebuilt and keeps its earlier value.
			if (m_iNumColors > 0)
			{
				m_strProbeTypeNames = new string[m_iNumColors];
				m_strProbeTypeNames[0] = m_strDyeNames[0];
				for (int i = 1; i < m_iNumColors; i++)
				{
					m_strProbeTypeNames[i] = m_chipRun.GetProbeTypeNameFromDyeName(m_strDyeNames[i]);
				}
			}
			if (eAnalysisERROR2 == eAnalysisERROR.eAnalysisERROR_None)
			{
				if (m_appDefinition.m_strDyes != null && m_appDefinition.m_strDyes[0].Length < 1 && m_chipRun != null)
				{
					m_appDefinition.m_strDyes[0] = m_chipRun.PassiveReferenceDye.Name;
					for (int j = 0; j < m_chipRun.probeTypeArray.Length; j++)
					{
						m_appDefinition.m_strDyes[j + 1] = m_chipRun.probeTypeArray[j].ReporterDye.Name;
					}
				}
				if (m_appDefinition.IsGeneratedBySameFramework(output))
				{
					m_appDefinition = output;
					m_bDataProcessed = true;
				}
				else
				{
					CreateBackupFileSet(".orig", force: false, backupBinFile: false);
					m_bDataProcessed = false;
					int num = m_appDefinition.m_dataObjectList.Length;
					for (int k = 0; k < num; k++)
					{
						string dataType = m_appDefinition.m_dataList[k].DataType;
						string name = m_appDefinition.m_dataList[k].Name;
						DataAllocations.CreateData(dataType, ref m_appDefinition.m_dataObjectList[k], m_appDefinition.m_alDims, name);
					}
					int dataIndexFromName = m_appDefinition.GetDataIndexFromName("ImmunoRawData");
					int dataIndexFromName2 = output.GetDataIndexFromName("ImmunoRawData");
					m_appDefinition.m_dataObjectList[dataIndexFromName] = output.m_dataObjectList[dataIndexFromName2];
					// The sample-fill result is not checked. Only the warping-correction result
					// can stop the load.
					UpdateImmunoSampleInfo();
					eAnalysisERROR = m_appDefinition.UpdateResultsFromAlgorithmName("ImmunoWarpingCorrection");
					if (eAnalysisERROR != 0)
					{
						return eAnalysisERROR;
					}
					m_chipRun.IsModified = true;
					m_bDataProcessed = true;
				}
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Genotyping variant. Besides the raw data it carries over tag IDs, shifted chambers and
		/// manual calls. When no manual calls are stored they are initialised fresh.
		/// </summary>
		private eAnalysisERROR InitSNPInfo()
		{
			// Same structure as InitInfo, including the conversion flag check, but it carries over
			// genotyping data objects instead of the manual Ct quality marks.
			eAnalysisERROR eAnalysisERROR = InitWrapper();
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			m_strDAResultsOutputFilename = $"{m_chiprunWrapper.m_strBMLFolder}ChipRun.Processed.bin";
			if (m_strDataFile.Substring(m_strDataFile.Length - 3, 3) == "txt")
			{
				m_strDAResultsOutputFilename = $"{m_chiprunWrapper.m_strDataFolder}ChipRun.Processed.bin";
			}
			CZenrevioAppDefinition output = null;
			m_appDefinition = new CZenrevioAppDefinition();
			m_bDataProcessed = false;
			CXMLParser cXMLParser = new CXMLParser(m_strConfiguratinXMLFile);
			CXMLElement cXMLElement = (CXMLElement)((ArrayList)cXMLParser.RootNodes)[0];
			InitAppInfo();
			eAnalysisERROR = m_appDefinition.Initialize(cXMLElement);
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			eAnalysisERROR eAnalysisERROR2 = ZenrevioDataSrialization.Read(m_strDAResultsOutputFilename, ref output);
			m_strProbeTypeNames = new string[m_iNumColors];
			m_strProbeTypeNames[0] = m_strDyeNames[0];
			for (int i = 1; i < m_iNumColors; i++)
			{
				m_strProbeTypeNames[i] = m_chipRun.GetProbeTypeNameFromDyeName(m_strDyeNames[i]);
			}
			if (eAnalysisERROR2 == eAnalysisERROR.eAnalysisERROR_None)
			{
				if (m_appDefinition.m_strDyes != null && m_appDefinition.m_strDyes[0].Length < 1 && m_chipRun != null)
				{
					m_appDefinition.m_strDyes[0] = m_chipRun.PassiveReferenceDye.Name;
					for (int j = 0; j < m_chipRun.probeTypeArray.Length; j++)
					{
						m_appDefinition.m_strDyes[j + 1] = m_chipRun.probeTypeArray[j].ReporterDye.Name;
					}
				}
				if (m_appDefinition.IsGeneratedBySameFramework(output) && !m_bApplicationTypeConverted)
				{
					m_appDefinition = output;
					m_bDataProcessed = true;
				}
				else
				{
					CreateBackupFileSet(".orig", force: false, backupBinFile: false);
					m_bDataProcessed = false;
					int num = m_appDefinition.m_dataObjectList.Length;
					for (int k = 0; k < num; k++)
					{
						string dataType = m_appDefinition.m_dataList[k].DataType;
						string name = m_appDefinition.m_dataList[k].Name;
						DataAllocations.CreateData(dataType, ref m_appDefinition.m_dataObjectList[k], m_appDefinition.m_alDims, name);
					}
					int dataIndexFromName = m_appDefinition.GetDataIndexFromName("RippingResults");
					int dataIndexFromName2 = output.GetDataIndexFromName("RippingResults");
					m_appDefinition.m_dataObjectList[dataIndexFromName] = output.m_dataObjectList[dataIndexFromName2];
					int dataIndexFromName3 = output.GetDataIndexFromName("TagIDs");
					int dataIndexFromName4 = m_appDefinition.GetDataIndexFromName("TagIDs");
					if (dataIndexFromName3 >= 0 && dataIndexFromName4 >= 0)
					{
						m_appDefinition.m_dataObjectList[dataIndexFromName4] = output.m_dataObjectList[dataIndexFromName3];
					}
					dataIndexFromName3 = output.GetDataIndexFromName("ShiftedChambers");
					dataIndexFromName4 = m_appDefinition.GetDataIndexFromName("ShiftedChambers");
					if (dataIndexFromName3 >= 0 && dataIndexFromName4 >= 0)
					{
						m_appDefinition.m_dataObjectList[dataIndexFromName4] = output.m_dataObjectList[dataIndexFromName3];
					}
					dataIndexFromName3 = output.GetDataIndexFromName("SNPManualCalls");
					dataIndexFromName4 = m_appDefinition.GetDataIndexFromName("SNPManualCalls");
					if (dataIndexFromName3 >= 0 && dataIndexFromName4 >= 0)
					{
						m_appDefinition.m_dataObjectList[dataIndexFromName4] = output.m_dataObjectList[dataIndexFromName3];
					}
					else
					{
						// When either side lacks "SNPManualCalls", fresh manual calls come from an
						// initialisation algorithm instead of staying in their newly allocated
						// state.
						m_appDefinition.ExcuteAlgorithmByName("InitializeManualCalls");
					}
					UpdateSNPSampleInfo();
					// The recompute starts at shifted-chamber marking when the definition has that
					// step, and at cross-talk correction otherwise.
					if (m_appDefinition.GetAlgoirthmIndexFromName("MarkShiftedChambers") >= 0)
					{
						eAnalysisERROR = m_appDefinition.UpdateResultsFromAlgorithmName("MarkShiftedChambers");
					}
					else
					{
						eAnalysisERROR = m_appDefinition.UpdateResultsFromAlgorithmName("AutoCrossTalkAndBackgroundCorrection");
					}
					if (eAnalysisERROR != 0)
					{
						return eAnalysisERROR;
					}
					m_chipRun.IsModified = true;
					m_bDataProcessed = true;
				}
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Digital-array variant. End-point runs use their own configuration file when one is set.
		/// The recompute starts at "RawCalculation" when present and falls back to
		/// "RatioOfReferences".
		/// </summary>
		private eAnalysisERROR InitDIDInfo()
		{
			// Same structure as InitInfo without the conversion flag check. It carries over raw
			// ripping data and manual Ct quality marks.
			eAnalysisERROR eAnalysisERROR = InitWrapper();
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			m_strDAResultsOutputFilename = $"{m_chiprunWrapper.m_strBMLFolder}ChipRun.Processed.bin";
			if (m_strDataFile.Substring(m_strDataFile.Length - 3, 3) == "txt")
			{
				m_strDAResultsOutputFilename = $"{m_chiprunWrapper.m_strDataFolder}ChipRun.Processed.bin";
			}
			CZenrevioAppDefinition output = null;
			m_appDefinition = new CZenrevioAppDefinition();
			m_bDataProcessed = false;
			CXMLParser cXMLParser = null;
			if (ChipRunObject != null && ChipRunObject.IsEndPointRun && !string.IsNullOrEmpty(m_strEndPointConfiguratinXMLFile))
			{
				cXMLParser = new CXMLParser(m_strEndPointConfiguratinXMLFile);
			}
			else
			{
				cXMLParser = new CXMLParser(m_strConfiguratinXMLFile);
			}
			CXMLElement cXMLElement = (CXMLElement)((ArrayList)cXMLParser.RootNodes)[0];
			InitAppInfo();
			eAnalysisERROR = m_appDefinition.Initialize(cXMLElement);
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			eAnalysisERROR eAnalysisERROR2 = ZenrevioDataSrialization.Read(m_strDAResultsOutputFilename, ref output);
			m_strProbeTypeNames = new string[m_iNumColors];
			m_strProbeTypeNames[0] = m_strDyeNames[0];
			for (int i = 1; i < m_iNumColors; i++)
			{
				m_strProbeTypeNames[i] = m_chipRun.GetProbeTypeNameFromDyeName(m_strDyeNames[i]);
			}
			if (eAnalysisERROR2 == eAnalysisERROR.eAnalysisERROR_None)
			{
				if (m_appDefinition.m_strDyes != null && m_appDefinition.m_strDyes[0].Length < 1 && m_chipRun != null)
				{
					m_appDefinition.m_strDyes[0] = m_chipRun.PassiveReferenceDye.Name;
					for (int j = 0; j < m_chipRun.probeTypeArray.Length; j++)
					{
						m_appDefinition.m_strDyes[j + 1] = m_chipRun.probeTypeArray[j].ReporterDye.Name;
					}
				}
				if (m_appDefinition.IsGeneratedBySameFramework(output))
				{
					m_appDefinition = output;
					m_bDataProcessed = true;
				}
				else
				{
					CreateBackupFileSet(".orig", force: false, backupBinFile: false);
					m_bDataProcessed = false;
					int num = m_appDefinition.m_dataObjectList.Length;
					for (int k = 0; k < num; k++)
					{
						string dataType = m_appDefinition.m_dataList[k].DataType;
						string name = m_appDefinition.m_dataList[k].Name;
						DataAllocations.CreateData(dataType, ref m_appDefinition.m_dataObjectList[k], m_appDefinition.m_alDims, name);
					}
					int dataIndexFromName = m_appDefinition.GetDataIndexFromName("RippingResults");
					int dataIndexFromName2 = output.GetDataIndexFromName("RippingResults");
					m_appDefinition.m_dataObjectList[dataIndexFromName] = output.m_dataObjectList[dataIndexFromName2];
					int dataIndexFromName3 = output.GetDataIndexFromName("CtQualityManual");
					int dataIndexFromName4 = m_appDefinition.GetDataIndexFromName("CtQualityManual");
					// The manual quality marks carry over only when both the stored results and
					// the new definition have them.
					if (dataIndexFromName4 >= 0 && dataIndexFromName3 >= 0)
					{
						m_appDefinition.m_dataObjectList[dataIndexFromName4] = output.m_dataObjectList[dataIndexFromName3];
					}
					UpdateDIDSampleInfo();
					if (m_appDefinition.GetAlgoirthmIndexFromName("RawCalculation") >= 0)
					{
						eAnalysisERROR = m_appDefinition.UpdateResultsFromAlgorithmName("RawCalculation");
					}
					else
					{
						eAnalysisERROR = m_appDefinition.UpdateResultsFromAlgorithmName("RatioOfReferences");
					}
					if (eAnalysisERROR != 0)
					{
						return eAnalysisERROR;
					}
					m_chipRun.IsModified = true;
					m_bDataProcessed = true;
				}
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Picks the results file for the current melting-curve sub-analysis. It returns true when
		/// that file is missing but the generic file or another sub-analysis file exists, meaning
		/// that file should be read and then converted.
		/// </summary>
		private bool GetProcessBinFileNames(string szFolder, ref string szAnalysisName, ref string szConvertionName)
		{
			// For example, with sub-analysis GD and only "ChipRun.Processed.bin" present,
			// szAnalysisName is the GD file, szConvertionName is the generic file and the result
			// is true. If no candidate exists, the result is false and the GD name is still
			// returned, so the later read fails.
			string text = "ChipRun.Processed.bin";
			string[] array = new string[4] { "ChipRun.TM.Processed.bin", "ChipRun.MD.Processed.bin", "ChipRun.GD.Processed.bin", "ChipRun.GP.Processed.bin" };
			int num = 0;
			MeltingCurveAppData meltingCurveAppData = m_chipRun.ApplicationData as MeltingCurveAppData;
			if (meltingCurveAppData != null)
			{
				// The analysis type value indexes the file name array, so TM, MD, GD and GP must
				// stay 0..3 in that order.
				num = (int)meltingCurveAppData.GetAnalysisObject().AnalysisType;
			}
			szAnalysisName = array[num];
			szConvertionName = "";
			if (File.Exists(szFolder + szAnalysisName))
			{
				return false;
			}
			if (File.Exists(szFolder + text))
			{
				szConvertionName = text;
				return true;
			}
			// The scan covers all four sub-analysis files. The current one is already known to be
			// absent, so any hit is another sub-analysis's file.
			for (int i = 0; i < 4; i++)
			{
				if (File.Exists(szFolder + array[i]))
				{
					szConvertionName = array[i];
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The sub-analysis type must be settled before the results file is chosen, because
		/// GetProcessBinFileNames indexes its file list by that type.
		/// </summary>
		private eAnalysisERROR InitMCAInfo()
		{
			string text;
			string text2;
			string option;
			eAnalysisERROR eAnalysisERROR2;
			eAnalysisERROR eAnalysisERROR = (eAnalysisERROR2 = InitWrapper());
			if (eAnalysisERROR2 != 0)
			{
				return eAnalysisERROR;
			}
			eAnalysisERROR = (eAnalysisERROR2 = SetMCASubAnalysisType());
			if (eAnalysisERROR2 != 0)
			{
				return eAnalysisERROR;
			}
			// At this point m_strDAResultsOutputFilename holds only the folder. It is completed to
			// a file path a few lines below.
			text = (m_strDAResultsOutputFilename = m_chiprunWrapper.m_strBMLFolder);
			if (m_strDataFile.Substring(m_strDataFile.Length - 3, 3) == "txt")
			{
				text = m_chiprunWrapper.m_strDataFolder;
			}
			text2 = "";
			option = "";
			bool processBinFileNames = GetProcessBinFileNames(text, ref text2, ref option);
			// On conversion the source file is read, and the output name is switched to the
			// sub-analysis file only after the read succeeds.
			m_strDAResultsOutputFilename = ((!processBinFileNames) ? (text + text2) : (text + option));
			CZenrevioAppDefinition output = null;
			m_appDefinition = new CZenrevioAppDefinition();
			m_bDataProcessed = false;
			CXMLParser cXMLParser = new CXMLParser(m_strConfiguratinXMLFile);
			CXMLElement cXMLElement = (CXMLElement)((ArrayList)cXMLParser.RootNodes)[0];
			InitAppInfo();
			eAnalysisERROR = m_appDefinition.Initialize(cXMLElement);
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			eAnalysisERROR eAnalysisERROR3 = ZenrevioDataSrialization.Read(m_strDAResultsOutputFilename, ref output);
			m_strProbeTypeNames = new string[m_iNumColors];
			m_strProbeTypeNames[0] = m_strDyeNames[0];
			for (int i = 1; i < m_iNumColors; i++)
			{
				m_strProbeTypeNames[i] = m_chipRun.GetProbeTypeNameFromDyeName(m_strDyeNames[i]);
			}
			if (eAnalysisERROR3 == eAnalysisERROR.eAnalysisERROR_None)
			{
				if (processBinFileNames)
				{
					// The backup copies only the data file, so the switch of the output name to
					// the sub-analysis file does not affect it.
					CreateBackupFileSet(".orig", force: false, backupBinFile: false);
					m_strDAResultsOutputFilename = text + text2;
				}
				if (m_appDefinition.m_strDyes != null && m_appDefinition.m_strDyes[0].Length < 1 && m_chipRun != null)
				{
					m_appDefinition.m_strDyes[0] = m_chipRun.PassiveReferenceDye.Name;
					for (int j = 0; j < m_chipRun.probeTypeArray.Length; j++)
					{
						m_appDefinition.m_strDyes[j + 1] = m_chipRun.probeTypeArray[j].ReporterDye.Name;
					}
				}
				// Converted data is always recomputed. Manual clustering calls are not carried
				// over from another sub-analysis.
				if (m_appDefinition.IsGeneratedBySameFramework(output) && !processBinFileNames)
				{
					m_appDefinition = output;
					m_bDataProcessed = true;
				}
				else
				{
					CreateBackupFileSet(".orig", force: false, backupBinFile: false);
					m_bDataProcessed = false;
					int num = m_appDefinition.m_dataObjectList.Length;
					for (int k = 0; k < num; k++)
					{
						string dataType = m_appDefinition.m_dataList[k].DataType;
						string name = m_appDefinition.m_dataList[k].Name;
						DataAllocations.CreateData(dataType, ref m_appDefinition.m_dataObjectList[k], m_appDefinition.m_alDims, name);
					}
					int dataIndexFromName = m_appDefinition.GetDataIndexFromName("RippingResults");
					int dataIndexFromName2 = output.GetDataIndexFromName("RippingResults");
					m_appDefinition.m_dataObjectList[dataIndexFromName] = output.m_dataObjectList[dataIndexFromName2];
					int dataIndexFromName3 = output.GetDataIndexFromName("ManualClusteringCalls");
					int dataIndexFromName4 = m_appDefinition.GetDataIndexFromName("ManualClusteringCalls");
					// Manual clustering calls carry over only from a file of the same
					// sub-analysis. In every other case they are initialised fresh.
					if (dataIndexFromName3 >= 0 && dataIndexFromName4 >= 0 && !processBinFileNames)
					{
						m_appDefinition.m_dataObjectList[dataIndexFromName4] = output.m_dataObjectList[dataIndexFromName3];
					}
					else
					{
						m_appDefinition.ExcuteAlgorithmByName("InitialiseMCAManualGenotypingCalls");
					}
					if (!ProtocolSegmentExtractor.MCAProtocolExtractionRequired(ChipRunObject))
					{
						UpdateSampleInfo();
						// The result of "RawCalculation" is not checked, and the run is marked
						// processed either way.
						m_appDefinition.UpdateResultsFromAlgorithmName("RawCalculation");
						m_chipRun.IsModified = true;
						m_bDataProcessed = true;
					}
				}
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Recreates the shared static chamber finder and points it at this framework. Any earlier
		/// framework's finder is replaced. When no data file is set, an existing wrapper must
		/// already be present.
		/// </summary>
		private eAnalysisERROR InitWrapper()
		{
			// With no data file, no wrapper is built here and m_chiprunWrapper must already be
			// set, or the next line throws.
			if (m_strDataFile.Length > 0)
			{
				m_chiprunWrapper = new ChipRunWrapper();
				eAnalysisERROR eAnalysisERROR = InitFileNamesForWrapper();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
			}
			m_chiprunWrapper.m_bAllProcessed = m_bDataProcessed;
			// Each call replaces the static finder and sets its counts, chip run, dye names and
			// back-reference from this framework. A framework created later takes over the finder
			// from any earlier one.
			Algorithm.chamberFinder = new ChamberFinder();
			Algorithm.chamberFinder.m_chiprunWrapper = m_chiprunWrapper;
			Algorithm.chamberFinder.myGridFinder = new GridFinderManagedLayer();
			Algorithm.chamberFinder.m_iNumColors = m_chiprunWrapper.m_iNumColors;
			Algorithm.chamberFinder.m_iNumShoots = m_chiprunWrapper.m_iNumShoots;
			Algorithm.chamberFinder.m_iNumXWells = m_chiprunWrapper.m_iNumXWells;
			Algorithm.chamberFinder.m_iNumYWells = m_chiprunWrapper.m_iNumYWells;
			Algorithm.chamberFinder.m_iNumXBlocks = m_chiprunWrapper.m_iNumXBlocks;
			Algorithm.chamberFinder.m_iNumYBlocks = m_chiprunWrapper.m_iNumYBlocks;
			Algorithm.chamberFinder.m_chipRun = m_chipRun;
			Algorithm.chamberFinder.m_strDyeNames = m_strDyeNames;
			Algorithm.chamberFinder.m_fw = this;
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// For each sub-analysis type whose default exists, asks the melting-curve data for that
		/// type's analysis object. The returned objects are not kept here.
		/// </summary>
		private void SetDefaultAnalysisObjects(MeltingCurveAppData meltingCurveAppData)
		{
			MeltingCurveAnalysis @default = MeltingCurveTMAnalysis.GetDefault();
			if (@default != null)
			{
				meltingCurveAppData.GetAnalysisObject(MeltingCurveAnalysisType.TM);
			}
			@default = MeltingCurveMDAnalysis.GetDefault();
			if (@default != null)
			{
				meltingCurveAppData.GetAnalysisObject(MeltingCurveAnalysisType.MD);
			}
			@default = MeltingCurveGenotypingDiploidAnalysis.GetDefault();
			if (@default != null)
			{
				meltingCurveAppData.GetAnalysisObject(MeltingCurveAnalysisType.GD);
			}
			@default = MeltingCurveGenotypingPolyploidAnalysis.GetDefault();
			if (@default != null)
			{
				meltingCurveAppData.GetAnalysisObject(MeltingCurveAnalysisType.GP);
			}
		}
		/// <summary>
		/// Treats every multi-block chip as a digital array chip except the two chip types matched
		/// by substring in the definition's type name.
		/// </summary>
		private bool IsDIDChip()
		{
			if (m_chipRun.GetBlockCount() > 1 && !m_chipRun.chipDefinition.Type.Contains("FR192.24 (160x)") && !m_chipRun.chipDefinition.Type.Contains("192.24 (166x)"))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Only runs without melting-curve data get a sub-analysis chosen. Multi-block runs and
		/// runs with several probe types are forced to TM. Otherwise the handler is asked, and if
		/// there is none the choice defaults to 0.
		/// </summary>
		private eAnalysisERROR SetMCASubAnalysisType()
		{
			MeltingCurveAppData meltingCurveAppData = m_chipRun.ApplicationData as MeltingCurveAppData;
			if (meltingCurveAppData == null)
			{
				meltingCurveAppData = new MeltingCurveAppData();
				m_chipRun.ApplicationData = meltingCurveAppData;
				int num = -1;
				// num starts at -1 and takes the new data object's default type when that is not
				// -1, giving the handler a preselected choice.
				if ((int)meltingCurveAppData.AnalysisType != -1)
				{
					num = (int)meltingCurveAppData.AnalysisType;
				}
				bool flag = IsDIDChip();
				if (flag || m_chipRun.probeTypeArray.Length > 1)
				{
					meltingCurveAppData.AnalysisType = MeltingCurveAnalysisType.TM;
				}
				else
				{
					if (this.RequestSubAnalysisType != null)
					{
						// The handler gets the current choice and the chip flag, and its reply is
						// read back from the same args object.
						ModuleManagement.SubAnalysisTypeEventArgs subAnalysisTypeEventArgs = new ModuleManagement.SubAnalysisTypeEventArgs(num, flag);
						this.RequestSubAnalysisType(this, subAnalysisTypeEventArgs);
						num = subAnalysisTypeEventArgs.SubAnalysisType;
					}
					else
					{
						num = 0;
					}
					// An integer that is not a member of the enum is rejected before the cast. A
					// defined -1 then counts as a cancel.
					if (!Enum.IsDefined(typeof(MeltingCurveAnalysisType), num))
					{
						return eAnalysisERROR.eAnalysisERROR_UnknownInfo;
					}
					MeltingCurveAnalysisType analysisType = (MeltingCurveAnalysisType)num;
					// A returned -1 means the user cancelled the selection, which aborts opening
					// the run.
					if ((int)analysisType == -1)
					{
						FileOpenError = "Open chip run canceled.\nYou have canceled the analysis type selection dialog.";
						return eAnalysisERROR.eAnalysisERROR_UnknownInfo;
					}
					meltingCurveAppData.AnalysisType = analysisType;
				}
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// The wrapper counts are copied from the fields that the loaders just filled, so this must
		/// come after the load.
		/// </summary>
		private eAnalysisERROR InitFileNamesForWrapper()
		{
			// Secondary analysis and a missing chip run both load from the BML file, and a
			// supplied chip run is used directly otherwise.
			eAnalysisERROR eAnalysisERROR;
			if (isSecondaryAnalysis)
			{
				eAnalysisERROR = LoadChipRunWrapperFromBmlFile();
			}
			else if (m_chipRun == null)
			{
				eAnalysisERROR = LoadChipRunWrapperFromBmlFile();
			}
			else
			{
				eAnalysisERROR = LoadChipRunWrapperFromChipRun();
			}
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			// The wrapper's counts come from this object's fields, which the loader just set.
			m_chiprunWrapper.m_iNumShoots = m_iNumShoots;
			m_chiprunWrapper.m_iNumColors = m_iNumColors;
			m_chiprunWrapper.m_iNumXWells = m_iNumXWells;
			m_chiprunWrapper.m_iNumYWells = m_iNumYWells;
			m_chiprunWrapper.m_iNumXBlocks = m_iNumXBlocks;
			m_chiprunWrapper.m_iNumYBlocks = m_iNumYBlocks;
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Static switch for the combined-run processed-file check in
		/// LoadChipRunWrapperFromBmlFile. Changing it affects every instance.
		/// </summary>
		public static bool CheckForProcessedBinFileForMultipleChipRun
		{
			get
			{
				return m_bCheckForProcessedBinFileForMultipleChipRun;
			}
			set
			{
				m_bCheckForProcessedBinFileForMultipleChipRun = value;
			}
		}
		/// <summary>
		/// The prerequisite step comes first because it sets m_iNumColors, which sizes the target
		/// lists and dye names in InitChipRunWrapper_fromBMLFile.
		/// </summary>
		private eAnalysisERROR LoadChipRunWrapperFromChipRun()
		{
			eAnalysisERROR eAnalysisERROR = InitPreRequisite_FromChipRun();
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			eAnalysisERROR = InitChipRunWrapper_fromBMLFile();
			if (eAnalysisERROR != 0)
			{
				return eAnalysisERROR;
			}
			// The chip run's data path is pointed at the folder the wrapper resolved, either
			// "Data" or the BML folder.
			m_chipRun.DataPath = m_chiprunWrapper.m_strDataFolder;
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Loads the chip run from its BML, or from a BML beside the configuration file for
		/// text-log runs. It rejects application types that cannot be converted. Gene expression
		/// and genotyping can be opened as each other read-only, but only if already processed.
		/// </summary>
		private eAnalysisERROR LoadChipRunWrapperFromBmlFile()
		{
			ChipRun chipRun = null;
			string text = m_strDataFile;
			bool isLogFileRun = false;
			eAnalysisERROR eAnalysisERROR = eAnalysisERROR.eAnalysisERROR_None;
			if (isSecondaryAnalysis && m_chipRun != null)
			{
				chipRun = m_chipRun;
			}
			else
			{
				if (m_strDataFile.Substring(m_strDataFile.Length - 3, 3) == "txt")
				{
					// A text-log run expects "ChipRun.bml" in the configuration file's folder. The
					// BML folder set here has no trailing separator.
					int num2 = m_strConfiguratinXMLFile.LastIndexOf('\\');
					string text2 = m_strConfiguratinXMLFile.Substring(0, num2);
					m_chiprunWrapper.m_strBMLFolder = text2;
					text = text2 + "\\ChipRun.bml";
					isLogFileRun = true;
				}
				// The loaded run is held by the shared ChipRunControl singleton and fetched back
				// as its current chip run.
				ChipRunControl singleton = ChipRunControl.GetSingleton();
				if (!singleton.LoadSerialization(text))
				{
					return eAnalysisERROR.eAnalysisERROR_NoSuchInfo;
				}
				chipRun = singleton.GetCurrentChipRun();
			}
			m_bApplicationTypeConverted = false;
			if (chipRun.ApplicationType != ApplicationType)
			{
				bool flag = false;
				// The chip definition's application types form a bit set. Conversion is possible
				// only when the requested type's bit is present.
				if ((chipRun.chipDefinition.ApplicationTypes & (uint)ApplicationType) != 0)
				{
					// 90 or more images is the threshold this code uses to treat a genotyping run
					// as real-time.
					if (ApplicationType == VelnoRiaApplications.GeneExpression && chipRun.ApplicationType == VelnoRiaApplications.Genotyping && chipRun.iNumOfImageData >= 90)
					{
						if (IsChipRunProcessed(text))
						{
							chipRun.IsReadOnly = true;
							chipRun.ApplicationType = VelnoRiaApplications.GeneExpression;
							chipRun.ConvertSNPToGeneExpression();
							m_bApplicationTypeConverted = true;
							m_szApplicationTypeConvertedMsg = "The selected real-time Genotyping Chip Run is opened for viewing and exporting analysis results only.";
							flag = true;
						}
						else
						{
							FileOpenError = "To view the analysis results of a real-time Genotyping Chip Run, you will have to process it in the Genotyping Analysis software first.";
							return eAnalysisERROR.eAnalysisERROR_NoSuchInfo;
						}
					}
					else if (ApplicationType == VelnoRiaApplications.Genotyping && chipRun.ApplicationType == VelnoRiaApplications.GeneExpression && chipRun.probeTypeArray.Length == 2)
					{
						if (IsChipRunProcessed(text))
						{
							chipRun.IsReadOnly = true;
							chipRun.ApplicationType = VelnoRiaApplications.Genotyping;
							chipRun.ConvertGeneExpressionToSNP();
							m_bApplicationTypeConverted = true;
							m_szApplicationTypeConvertedMsg = "The selected real-time Genotyping Chip Run is opened for viewing and exporting analysis results only.";
							flag = true;
						}
						else
						{
							FileOpenError = "To view the analysis results of a real-time Gene Expression Chip Run, you will have to process it in the Gene Expression Analysis software first.";
							return eAnalysisERROR.eAnalysisERROR_NoSuchInfo;
						}
					}
					else if (ApplicationType == VelnoRiaApplications.GeneExpression && chipRun.ApplicationType == VelnoRiaApplications.CNVddCt)
					{
						flag = true;
					}
				}
				if (!flag)
				{
					FileOpenError = "Could not open the selected chip run, which was acquired for " + chipRun.ApplicationType.ToString() + " application.";
					return eAnalysisERROR.eAnalysisERROR_NoSuchInfo;
				}
			}
			if (CheckForProcessedBinFileForMultipleChipRun && IsInvalidValidCombinedChipRun(text, chipRun))
			{
				FileOpenError = "Invalid combined chip run file.  Missing ChipRun.Processed.bin file in the same directory.";
				return eAnalysisERROR.eAnalysisERROR_NoSuchInfo;
			}
			chipRun.Filename = text;
			m_chipRun = chipRun;
			if (m_chipRun != null && m_chipRun.chipDefinition != null)
			{
				// Sized from the full chambers per block on both axes, not the detectable counts.
				int size = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X * m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y;
				m_poissonStatistics = new PoissonStatistics(size);
			}
			if (isLogFileRun)
			{
				// A log whose image names cannot be read fails the load as an invalid application.
				if (!m_chiprunWrapper.LoadFileNamesFromLogFile(m_strDataFile))
				{
					return eAnalysisERROR.eAnalysisERROR_InvalidApplication;
				}
				eAnalysisERROR = InitPreRequisite_FromLogFile();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
				int num2 = m_strDataFile.LastIndexOf('\\');
				m_chiprunWrapper.m_strDataFolder = m_strDataFile.Substring(0, num2);
				m_chiprunWrapper.m_strDataFolder += "\\";
				// For log runs the counts come from the wrapper's log parse, overriding what
				// InitPreRequisite_FromLogFile derived from the chip definition.
				m_iNumColors = m_chiprunWrapper.m_iNumColors;
				m_iNumShoots = m_chiprunWrapper.m_iNumShoots;
				m_iNumXBlocks = m_chiprunWrapper.m_iNumXBlocks;
				m_iNumYBlocks = m_chiprunWrapper.m_iNumYBlocks;
				// Log-file image names are stored without extensions, so ".tif" is appended to
				// each reference and target.
				for (int i = 0; i < m_iNumShoots; i++)
				{
					m_chiprunWrapper.m_strReferences[i] += ".tif";
					for (int j = 0; j < m_iNumColors - 1; j++)
					{
						m_chiprunWrapper.m_strTargets[j][i] += ".tif";
					}
				}
				m_strDyeNames = new string[m_iNumColors];
				// The log lists the reference dye last, so it is rotated to slot 0. Names are then
				// cut to three characters.
				m_strDyeNames[0] = (string)m_chiprunWrapper.m_strDyeNames[m_iNumColors - 1];
				for (int k = 1; k < m_iNumColors; k++)
				{
					m_strDyeNames[k] = (string)m_chiprunWrapper.m_strDyeNames[k - 1];
				}
				for (int l = 0; l < m_iNumColors; l++)
				{
					if (m_strDyeNames[l].Length > 3)
					{
						m_strDyeNames[l] = m_strDyeNames[l].Substring(0, 3);
					}
				}
				// The run is rebuilt from the log's images and written as "ChipRun.BML" in the
				// data folder. SaveChipRunBMLFile also replaces m_chipRun, and its result is not
				// checked here.
				SaveChipRunBMLFile(m_chiprunWrapper.m_strDataFolder + "ChipRun.BML");
			}
			else
			{
				eAnalysisERROR = InitPreRequisite_FromChipRun();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
				eAnalysisERROR = InitChipRunWrapper_fromBMLFile();
				if (eAnalysisERROR != 0)
				{
					return eAnalysisERROR;
				}
			}
			m_chipRun.DataPath = m_chiprunWrapper.m_strDataFolder;
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// True only for a genotyping run with a composite chip run and no "ChipRun.Processed.bin"
		/// in the BML folder. The file name comparison is case-sensitive.
		/// </summary>
		private bool IsInvalidValidCombinedChipRun(string blmFile, ChipRun chipRun)
		{
			bool result = false;
			bool flag = false;
			GenoTypeAppData genoTypeAppData = null;
			if (chipRun != null)
			{
				genoTypeAppData = chipRun.ApplicationData as GenoTypeAppData;
			}
			if (genoTypeAppData != null)
			{
				flag = genoTypeAppData.CompositeChipRun != null;
			}
			if (!flag)
			{
				return result;
			}
			bool flag2 = false;
			DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(blmFile));
			if (directoryInfo != null)
			{
				FileInfo[] files = directoryInfo.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					if (fileInfo.Name == "ChipRun.Processed.bin")
					{
						flag2 = true;
						break;
					}
				}
				if (!flag2)
				{
					result = true;
				}
			}
			return result;
		}
		private eAnalysisERROR InitAppInfo()
		{
			// The dye list is copied, so later edits to the definition's dyes leave m_strDyeNames
			// unchanged.
			m_appDefinition.m_strDyes = new string[m_iNumColors];
			for (int i = 0; i < m_iNumColors; i++)
			{
				m_appDefinition.m_strDyes[i] = m_strDyeNames[i];
			}
			m_appDefinition.m_szChamber.Width = m_iWellDimX;
			m_appDefinition.m_szChamber.Height = m_iWellDimY;
			// Dimensions are added in the order X wells, Y wells, shoots, colours, X blocks, Y
			// blocks. DataAllocations.CreateData receives this list for every data object.
			m_appDefinition.m_alDims = new ArrayList();
			m_appDefinition.m_alDims.Add(m_iNumXWells);
			m_appDefinition.m_alDims.Add(m_iNumYWells);
			m_appDefinition.m_alDims.Add(m_iNumShoots);
			m_appDefinition.m_alDims.Add(m_iNumColors);
			m_appDefinition.m_alDims.Add(m_iNumXBlocks);
			m_appDefinition.m_alDims.Add(m_iNumYBlocks);
			m_appDefinition.m_iNumShoots = m_iNumShoots;
			m_appDefinition.m_iNumColors = m_iNumColors;
			m_appDefinition.m_iNumXWells = m_iNumXWells;
			m_appDefinition.m_iNumYWells = m_iNumYWells;
			m_appDefinition.m_iNumXBlocks = m_iNumXBlocks;
			m_appDefinition.m_iNumYBlocks = m_iNumYBlocks;
			// The software version and build recorded in the definition come from the entry
			// assembly and the application's product version.
			Version version = Assembly.GetEntryAssembly().GetName().Version;
			Pelmemex.VelnoRia.Common.Utilities.GetVersionAndBuild(System.Windows.Forms.Application.ProductVersion, version, out var strSoftwareVersion, out var strVersion);
			m_appDefinition.m_strSoftwareBuildVersion = strVersion;
			m_appDefinition.m_strSoftwareVersion = strSoftwareVersion;
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Builds the positional argument list for InitDAPrerequisite. The order of the Add calls
		/// is the contract, so entries must not be reordered or dropped.
		/// </summary>
		private eAnalysisERROR InitPreRequisite_FromChipRun()
		{
			// The list opens with four zero entries that hold their positions in the prerequisite
			// list.
			ArrayList arrayList = new ArrayList();
			int num = 0;
			arrayList.Add(num);
			arrayList.Add(num);
			arrayList.Add(num);
			arrayList.Add(num);
			bool isRotated = m_chipRun.IsCameraRotated90or270Degrees();
			ChamberInfo cambeInformation = m_chipRun.chipDefinition.CamberInformation;
			if (isRotated)
			{
				m_iNumXWells = cambeInformation.NumOfChambersPerBlock.Y;
				m_iNumYWells = cambeInformation.NumOfChambersPerBlock.X;
				m_iNumXBlocks = cambeInformation.NumOfBlocks.Y;
				m_iNumYBlocks = cambeInformation.NumOfBlocks.X;
			}
			else
			{
				m_iNumXWells = cambeInformation.NumOfChambersPerBlock.X;
				m_iNumYWells = cambeInformation.NumOfChambersPerBlock.Y;
				m_iNumXBlocks = cambeInformation.NumOfBlocks.X;
				m_iNumYBlocks = cambeInformation.NumOfBlocks.Y;
			}
			// Well counts become chip-wide totals: per-block count times block count on each axis.
			m_iNumXWells *= m_iNumXBlocks;
			m_iNumYWells *= m_iNumYBlocks;
			arrayList.Add(m_iNumXWells);
			arrayList.Add(m_iNumYWells);
			// The colour count is one reference plus one per probe type. TmAnalysis runs without
			// probe types drop to zero colours.
			m_iNumColors = 1;
			int num3 = 1;
			if (ApplicationType != VelnoRiaApplications.TmAnalysis)
			{
				ProbeType[] probeTypeArray = m_chipRun.probeTypeArray;
				foreach (ProbeType probeType in probeTypeArray)
				{
					_ = probeType;
					num3++;
				}
				m_iNumColors = num3;
				// Images are split evenly across the colours, where the colour count is the
				// reference plus one per probe type. For example, 40 images with 3 probe types
				// gives 4 colours and 10 shoots.
				m_iNumShoots = m_chipRun.iNumOfImageData / num3;
				arrayList.Add(m_iNumShoots - 1);
			}
			else if (ApplicationType == VelnoRiaApplications.TmAnalysis)
			{
				// With no probe types, zero colours and zero shoots are used, and 0 is added to
				// the list where other paths add the shoot count minus one.
				if (m_chipRun.probeTypeArray == null || m_chipRun.probeTypeArray.Length == 0)
				{
					num3 = 0;
					m_iNumColors = num3;
					m_iNumShoots = num3;
					arrayList.Add(m_iNumShoots);
				}
				else
				{
					ProbeType[] probeTypeArray = m_chipRun.probeTypeArray;
					foreach (ProbeType probeType2 in probeTypeArray)
					{
						_ = probeType2;
						num3++;
					}
					m_iNumColors = num3;
					m_iNumShoots = m_chipRun.iNumOfImageData / num3;
					arrayList.Add(m_iNumShoots - 1);
				}
			}
			if (m_chipRun.CCDCamera != null)
			{
				// Chamber size in pixels plus the outer border on both sides, rounded half up. For
				// example, a chamber of 150 at a resolution of 10 with a border of 2 gives 15 + 4
				// + 0.5, truncated to 19.
				m_iWellDimX = (int)(m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX / m_chipRun.CCDCamera.PixelResolution.X + 2.0 * m_chipRun.chipDefinition.AnalysisSettings.dChamberlOuterBorderInPixel + 0.5);
				m_iWellDimY = (int)(m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY / m_chipRun.CCDCamera.PixelResolution.Y + 2.0 * m_chipRun.chipDefinition.AnalysisSettings.dChamberlOuterBorderInPixel + 0.5);
				if (isRotated)
				{
					int num4 = m_iWellDimX;
					m_iWellDimX = m_iWellDimY;
					m_iWellDimY = num4;
				}
			}
			else
			{
				// Without a camera the chamber box defaults to 1 by 1 pixel.
				int num5 = (m_iWellDimY = 1);
				m_iWellDimX = num5;
			}
			arrayList.Add(m_iWellDimX);
			arrayList.Add(m_iWellDimY);
			num = 0;
			arrayList.Add(num);
			arrayList.Add(num);
			arrayList.Add(num);
			arrayList.Add(num);
			int num6 = 1;
			// Background box width in pixels, truncated. It is 1 when there is no camera.
			num6 = ((m_chipRun.CCDCamera != null) ? ((int)(m_chipRun.chipDefinition.AnalysisSettings.dBackgroundBoxSizeX / m_chipRun.CCDCamera.PixelResolution.X)) : 1);
			arrayList.Add(num6);
			arrayList.Add(num);
			arrayList.Add(m_iNumXBlocks);
			arrayList.Add(m_iNumYBlocks);
			if (m_chipRun.CCDCamera != null && !m_chipRun.IsCombinedChipRun())
			{
				if (m_chipRun.chipDefinition.CamberInformation.NumOfXDetectableChambersPerBlock != 0)
				{
					if (isRotated)
					{
						// The markers uint.MaxValue - 1 and - 2 flag which axis the
						// detectable-chamber positions apply to. The marker swaps when the camera
						// is rotated.
						arrayList.Add(uint.MaxValue - 1);
					}
					else
					{
						arrayList.Add(uint.MaxValue - 2);
					}
					arrayList.Add(m_chipRun.chipDefinition.CamberInformation.NumOfXDetectableChambersPerBlock);
					// One entry is added per detectable X position across the whole chip, which is
					// chambers per block times blocks on the definition's X axis.
					int num7 = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X * m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.X;
					for (int j = 0; j < num7; j++)
					{
						int num8 = 0;
						int resultIndexX = 0;
						int resultIndexY = 0;
						int resultXUie = 0;
						int resultYUie = 0;
						int index = m_chipRun.chipDefinition.CamberInformation.PositionsOfXChambersPerBlock[j];
						int in_indexBase = 0;
						Pelmemex.VelnoRia.Common.Utilities.RotateCoordinateIndex(index, in_indexBase, m_chipRun.chipDefinition.CamberInformation.NumOfYDetectableChambersPerBlock, 1, m_chipRun.CCDCamera.ImageRotationRelatedToChipDefinition, ref resultIndexX, ref resultIndexY, ref resultXUie, ref resultYUie);
						// Whichever rotated index lands on the image X axis, according to
						// resultXUie, is the one recorded.
						num8 = ((resultXUie != 1) ? resultIndexX : resultIndexY);
						arrayList.Add(num8);
					}
				}
				else if (m_chipRun.chipDefinition.CamberInformation.NumOfYDetectableChambersPerBlock != 0)
				{
					if (isRotated)
					{
						arrayList.Add(uint.MaxValue - 2);
					}
					else
					{
						arrayList.Add(uint.MaxValue - 1);
					}
					arrayList.Add(m_chipRun.chipDefinition.CamberInformation.NumOfYDetectableChambersPerBlock);
					int num9 = m_chipRun.chipDefinition.CamberInformation.PositionsOfYChambersPerBlock.Length;
					for (int k = 0; k < num9; k++)
					{
						int num10 = 0;
						int resultIndexX2 = 0;
						int resultIndexY2 = 0;
						int resultXUie2 = 0;
						int resultYUie2 = 0;
						int in_indexBase2 = m_chipRun.chipDefinition.CamberInformation.PositionsOfYChambersPerBlock[k];
						int index2 = 0;
						Pelmemex.VelnoRia.Common.Utilities.RotateCoordinateIndex(index2, in_indexBase2, 1, m_chipRun.chipDefinition.CamberInformation.NumOfYDetectableChambersPerBlock, m_chipRun.CCDCamera.ImageRotationRelatedToChipDefinition, ref resultIndexX2, ref resultIndexY2, ref resultXUie2, ref resultYUie2);
						num10 = ((resultXUie2 != 1) ? resultIndexX2 : resultIndexY2);
						arrayList.Add(num10);
					}
				}
			}
			// Three entries close the list: chamber shape, grid-finding intensity compression and
			// the well intensity method.
			arrayList.Add((int)m_chipRun.chipDefinition.CamberInformation.Shape);
			arrayList.Add(m_chipRun.chipDefinition.AnalysisSettings.GridFindingIntensityCompressionFactor);
			arrayList.Add(m_chipRun.chipDefinition.AnalysisSettings.WellIntensityCalculationMethod);
			m_chiprunWrapper.InitDAPrerequisite(arrayList);
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Same list layout as InitPreRequisite_FromChipRun without the detectable-chamber section.
		/// Colours and shoots come from the parsed log, and a camera is required because its
		/// resolution is read without a null check.
		/// </summary>
		private eAnalysisERROR InitPreRequisite_FromLogFile()
		{
			ArrayList arrayList = new ArrayList();
			int num = 0;
			arrayList.Add(num);
			arrayList.Add(num);
			arrayList.Add(num);
			arrayList.Add(num);
			m_iNumXWells = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.X;
			m_iNumYWells = m_chipRun.chipDefinition.CamberInformation.NumOfChambersPerBlock.Y;
			if (m_chipRun.IsCameraRotated90or270Degrees())
			{
				int iNumXWells = m_iNumXWells;
				m_iNumXWells = m_iNumYWells;
				m_iNumYWells = iNumXWells;
			}
			if (m_chipRun.IsCameraRotated90or270Degrees())
			{
				m_iNumXBlocks = m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.Y;
				m_iNumYBlocks = m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.X;
			}
			else
			{
				m_iNumXBlocks = m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.X;
				m_iNumYBlocks = m_chipRun.chipDefinition.CamberInformation.NumOfBlocks.Y;
			}
			m_iNumXWells *= m_iNumXBlocks;
			m_iNumYWells *= m_iNumYBlocks;
			arrayList.Add(m_iNumXWells);
			arrayList.Add(m_iNumYWells);
			m_iNumColors = m_chiprunWrapper.m_iNumColors;
			m_iNumShoots = m_chiprunWrapper.m_iNumShoots;
			arrayList.Add(m_iNumShoots - 1);
			m_iWellDimX = (int)(m_chipRun.chipDefinition.CamberInformation.ChamberSize.dX / m_chipRun.CCDCamera.PixelResolution.X + 2.0 * m_chipRun.chipDefinition.AnalysisSettings.dChamberlOuterBorderInPixel + 0.5);
			m_iWellDimY = (int)(m_chipRun.chipDefinition.CamberInformation.ChamberSize.dY / m_chipRun.CCDCamera.PixelResolution.Y + 2.0 * m_chipRun.chipDefinition.AnalysisSettings.dChamberlOuterBorderInPixel + 0.5);
			if (m_chipRun.IsCameraRotated90or270Degrees())
			{
				int iWellDimX = m_iWellDimX;
				m_iWellDimX = m_iWellDimY;
				m_iWellDimY = iWellDimX;
			}
			arrayList.Add(m_iWellDimX);
			arrayList.Add(m_iWellDimY);
			num = 0;
			arrayList.Add(num);
			arrayList.Add(num);
			arrayList.Add(num);
			arrayList.Add(num);
			int num2 = (int)(m_chipRun.chipDefinition.AnalysisSettings.dBackgroundBoxSizeX / m_chipRun.CCDCamera.PixelResolution.X);
			arrayList.Add(num2);
			arrayList.Add(num);
			arrayList.Add(m_iNumXBlocks);
			arrayList.Add(m_iNumYBlocks);
			arrayList.Add((int)m_chipRun.chipDefinition.CamberInformation.Shape);
			arrayList.Add(m_chipRun.chipDefinition.AnalysisSettings.GridFindingIntensityCompressionFactor);
			arrayList.Add(m_chipRun.chipDefinition.AnalysisSettings.WellIntensityCalculationMethod);
			m_chiprunWrapper.InitDAPrerequisite(arrayList);
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Sets the folders: "Data\" under the BML folder when it exists, otherwise the BML folder
		/// itself. Image file names are then sorted into reference and per-colour target lists by
		/// matching each image's dye name.
		/// </summary>
		private eAnalysisERROR InitChipRunWrapper_fromBMLFile()
		{
			// The BML folder is everything before the last slash of either kind, with the platform
			// separator added back. For example, "runs\a\ChipRun.bml" gives the folder "runs\a\"
			// and the data folder "runs\a\Data\".
			int num = m_strDataFile.LastIndexOfAny(new char[] { '\\', '/' });
			m_chiprunWrapper.m_strBMLFolder = m_strDataFile.Substring(0, num);
			m_chiprunWrapper.m_strBMLFolder += Path.DirectorySeparatorChar;
			m_chiprunWrapper.m_strDataFolder = m_chiprunWrapper.m_strBMLFolder + "Data" + Path.DirectorySeparatorChar;
			if (!Directory.Exists(m_chiprunWrapper.m_strDataFolder))
			{
				m_chiprunWrapper.m_strDataFolder = m_chiprunWrapper.m_strBMLFolder;
			}
			m_chiprunWrapper.m_strReferences = new ArrayList();
			// One target list per non-reference colour. A TmAnalysis run with zero colours gets no
			// target lists.
			if (ApplicationType != VelnoRiaApplications.TmAnalysis)
			{
				m_chiprunWrapper.m_strTargets = new ArrayList[m_iNumColors - 1];
				for (int i = 0; i < m_iNumColors - 1; i++)
				{
					m_chiprunWrapper.m_strTargets[i] = new ArrayList();
				}
			}
			else if (ApplicationType == VelnoRiaApplications.TmAnalysis && m_iNumColors > 0)
			{
				m_chiprunWrapper.m_strTargets = new ArrayList[m_iNumColors - 1];
				for (int j = 0; j < m_iNumColors - 1; j++)
				{
					m_chiprunWrapper.m_strTargets[j] = new ArrayList();
				}
			}
			// The folders and lists are already set when a missing chip run makes the method
			// return the null-pointer error.
			ChipRun chipRun = m_chipRun;
			if (chipRun == null)
			{
				return eAnalysisERROR.eAnalysisERROR_PointerNULL;
			}
			if (ApplicationType != VelnoRiaApplications.TmAnalysis)
			{
				m_strDyeNames = new string[m_iNumColors];
				m_strDyeNames[0] = m_chipRun.PassiveReferenceDye.Name;
				int num2 = 1;
				ProbeType[] probeTypeArray = m_chipRun.probeTypeArray;
				foreach (ProbeType probeType in probeTypeArray)
				{
					m_strDyeNames[num2] = probeType.ReporterDye.Name;
					num2++;
				}
			}
			else if (ApplicationType == VelnoRiaApplications.TmAnalysis)
			{
				// With zero colours, m_strDyeNames keeps its previous value and no probe dyes are
				// written.
				if (m_iNumColors != 0)
				{
					m_strDyeNames = new string[m_iNumColors];
					m_strDyeNames[0] = m_chipRun.PassiveReferenceDye.Name;
				}
				int num3 = 1;
				if (m_chipRun.probeTypeArray != null && m_chipRun.probeTypeArray.Length != 0)
				{
					ProbeType[] probeTypeArray = m_chipRun.probeTypeArray;
					foreach (ProbeType probeType2 in probeTypeArray)
					{
						m_strDyeNames[num3] = probeType2.ReporterDye.Name;
						num3++;
					}
				}
			}
			if (chipRun.ImageDataArrayList != null)
			{
				for (int l = 0; l < chipRun.ImageDataArrayList.Count; l++)
				{
					BMImage bMImage = (BMImage)chipRun.ImageDataArrayList[l];
					// Images with a negative data index are left out of both lists.
					if (bMImage.DataIndex >= 0)
					{
						string text = bMImage.FileName;
						// An image joins the list of every slot whose dye name matches. An image
						// whose dye matches no slot is dropped.
						for (int m = 0; m < m_iNumColors; m++)
						{
							if (bMImage.DyeUsed.Name != m_strDyeNames[m])
							{
								continue;
							}
							if (m == 0)
							{
								m_chiprunWrapper.m_strReferences.Add(text);
								continue;
							}
							m_chiprunWrapper.m_strTargets[m - 1].Add(text);
						}
					}
				}
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Adds images that arrived after the lists were built, appending only when the shoot index
		/// is past the current list length. Existing entries are never replaced.
		/// </summary>
		public eAnalysisERROR RefreshChipRunWrapperImageList()
		{
			ChipRun chipRun = m_chipRun;
			if (chipRun == null)
			{
				return eAnalysisERROR.eAnalysisERROR_PointerNULL;
			}
			if (chipRun.ImageDataArrayList != null)
			{
				for (int i = 0; i < chipRun.ImageDataArrayList.Count; i++)
				{
					BMImage bMImage = (BMImage)chipRun.ImageDataArrayList[i];
					if (bMImage.DataIndex >= 0)
					{
						string text = bMImage.FileName;
						// This assumes the images are interleaved by colour, so i / colours is the
						// shoot index. Only shoots not yet listed are appended.
						int num = i / m_iNumColors;
						for (int j = 0; j < m_iNumColors; j++)
						{
							if (bMImage.DyeUsed.Name != m_strDyeNames[j])
							{
								continue;
							}
							if (j == 0)
							{
								if (num >= m_chiprunWrapper.m_strReferences.Count)
								{
									m_chiprunWrapper.m_strReferences.Add(text);
								}
							}
							else if (num >= m_chiprunWrapper.m_strTargets[j - 1].Count)
							{
								m_chiprunWrapper.m_strTargets[j - 1].Add(text);
							}
						}
					}
				}
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// The names are laid out colour by colour: all references first, then each target colour's
		/// shoots. With 3 shoots and 2 colours the order is R0, R1, R2, T0, T1, T2.
		/// </summary>
		private eAnalysisERROR SaveChipRunBMLFile(string fileName)
		{
			string[] array = new string[m_iNumShoots * m_iNumColors];
			for (int i = 0; i < m_iNumShoots; i++)
			{
				array[i] = (string)m_chiprunWrapper.m_strReferences[i];
			}
			for (int j = 1; j < m_iNumColors; j++)
			{
				for (int k = 0; k < m_iNumShoots; k++)
				{
					array[j * m_iNumShoots + k] = (string)m_chiprunWrapper.m_strTargets[j - 1][k];
				}
			}
			ChipRun chipRun = ChipRun.CreatedNewChipRunFromImages(m_chipRun, m_strDyeNames, m_iNumShoots, array);
			// m_chipRun is replaced by the rebuilt run before saving, so it stays replaced even
			// when the save fails and the no-source error is returned.
			m_chipRun = chipRun;
			if (!ChipRun.SaveAs(chipRun, fileName))
			{
				return eAnalysisERROR.eAnalysisERROR_NoSource;
			}
			return eAnalysisERROR.eAnalysisERROR_None;
		}
		/// <summary>
		/// Creates the initial corner guesses once. When a camera and an image are available, the
		/// expected chip span is centred in the image with a 4-pixel minimum margin. Otherwise
		/// fixed default points are used.
		/// </summary>
		private void InitCorners()
		{
			// Later calls return at once, so corners edited by SetCorner are never reset to these
			// guesses.
			if (m_ptChipCorners != null)
			{
				return;
			}
			m_ptChipCorners = new Point[4]
			{
				new Point(59, 52),
				new Point(51, 1842),
				new Point(1844, 63),
				new Point(1834, 1856)
			};
			if (m_chipRun != null && m_chipRun.CCDCamera != null && m_chipRun.ImageDataArrayList != null && m_chipRun.ImageDataArrayList.Count >= 1)
			{
				_PixelResolution pixelResolution = default(_PixelResolution);
				if (m_chipRun != null && m_chipRun.CCDCamera != null)
				{
					pixelResolution = m_chipRun.CCDCamera.PixelResolution;
					if (pixelResolution.X == 0.0 || pixelResolution.Y == 0.0)
					{
						pixelResolution.X = 15.15;
						pixelResolution.Y = 15.15;
					}
				}
				else
				{
					pixelResolution.X = 15.15;
					pixelResolution.Y = 15.15;
				}
				BMImage bMImage = m_chipRun.ImageDataArrayList[0] as BMImage;
				int width = bMImage.size.Width;
				int height = bMImage.size.Height;
				ChamberInfo cambeInformation = m_chipRun.chipDefinition.CamberInformation;
				int num = ((cambeInformation.NumOfXDetectableChambersPerBlock == 0) ? cambeInformation.NumOfChambersPerBlock.X : cambeInformation.NumOfXDetectableChambersPerBlock);
				int num2 = ((cambeInformation.NumOfYDetectableChambersPerBlock == 0) ? cambeInformation.NumOfChambersPerBlock.Y : cambeInformation.NumOfYDetectableChambersPerBlock);
				// Spans use the chip definition's own axes. They are swapped when the camera
				// reports a 90-degree rotation, before being converted to pixels.
				double num3 = (double)((cambeInformation.NumOfBlocks.X - 1) * cambeInformation.Inter_Block_Spacing.dX) + (double)(num - 1) * cambeInformation.Intra_Block_ChamberSpacing.dX + cambeInformation.ChamberSize.dX;
				double num4 = (double)((cambeInformation.NumOfBlocks.Y - 1) * cambeInformation.Inter_Block_Spacing.dY) + (double)(num2 - 1) * cambeInformation.Intra_Block_ChamberSpacing.dY + cambeInformation.ChamberSize.dY;
				if (m_chipRun.CCDCamera.IsDirectionRotatedBy90Degrees)
				{
					double num5 = num3;
					num3 = num4;
					num4 = num5;
				}
				int val;
				int val2;
				// For example, a 2048-pixel-wide image with a chip spanning 1800 pixels gives
				// corner X = (2048 - 1800) / 2 = 124 on the left and 1924 on the right.
				val = (int)Math.Max(4.0, ((double)width - num3 / pixelResolution.X) / 2.0);
				val2 = (int)Math.Max(4.0, ((double)height - num4 / pixelResolution.Y) / 2.0);
				m_ptChipCorners[0] = new Point(val, val2);
				val = (int)Math.Max(4.0, ((double)width - num3 / pixelResolution.X) / 2.0);
				// Far edges are capped 4 pixels inside the image, just as near edges are floored
				// at 4 pixels.
				val2 = (int)Math.Min(height - 4, (double)height - ((double)height - num4 / pixelResolution.Y) / 2.0);
				m_ptChipCorners[1] = new Point(val, val2);
				val = (int)Math.Min(width - 4, (double)width - ((double)width - num3 / pixelResolution.X) / 2.0);
				val2 = (int)Math.Max(4.0, ((double)height - num4 / pixelResolution.Y) / 2.0);
				m_ptChipCorners[2] = new Point(val, val2);
				val = (int)Math.Min(width - 4, (double)width - ((double)width - num3 / pixelResolution.X) / 2.0);
				val2 = (int)Math.Min(height - 4, (double)height - ((double)height - num4 / pixelResolution.Y) / 2.0);
				m_ptChipCorners[3] = new Point(val, val2);
			}
		}
	}
}

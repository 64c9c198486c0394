/*
 * Defines event argument classes that carry data from the code raising an event to its handlers.
 * Some are fixed once built and expose only getters, while others offer setters or a public field,
 * so a handler can change values on the same instance that the raiser holds. Several classes carry
 * an untyped object payload that the receiver must cast itself. No constructor or setter here
 * checks ranges or nulls, so values pass through unchanged.
 */
using System;
using System.Data;

namespace ModuleManagement
{
	/// <summary>
	/// Progress report whose parameterless form means finished with no text, since it sets 100
	/// percent and an empty string.
	/// </summary>
	public class VelnoRiaProgressEventArgs:EventArgs
	{
		protected	int						m_nProgressPercentage;
		protected	string					m_szProgressText;

		public	VelnoRiaProgressEventArgs()
		{
			m_nProgressPercentage = 100;
			m_szProgressText = string.Empty;
		}

		/// <summary>
		/// Stores both values as given; nothing limits the percentage to 0..100 or replaces a null
		/// text.
		/// </summary>
		public	VelnoRiaProgressEventArgs(int nProgressPercentage, string szProgressText)
		{
			m_nProgressPercentage = nProgressPercentage;
			m_szProgressText = szProgressText;
		}

		/// <summary>
		/// No setter, so the percentage is fixed once the instance is built, and the same holds for
		/// ProgressText.
		/// </summary>
		public	int		ProgressPercentage
		{
			get
			{
				return m_nProgressPercentage;
			}
		}

		public	string	ProgressText
		{
			get
			{
				return m_szProgressText;
			}
		}
	}

	/// <summary>
	/// Cancellation notice whose AdditionalInformation is an untyped payload, null when the
	/// parameterless constructor is used.
	/// </summary>
	public class VelnoRiaProgressCancelledEventArgs:EventArgs
	{
		protected	object	m_oAdditionalInformation;

		public	VelnoRiaProgressCancelledEventArgs()
		{
			m_oAdditionalInformation = null;
		}

		public	VelnoRiaProgressCancelledEventArgs(object oAdditionalInformation)
		{
			m_oAdditionalInformation = oAdditionalInformation;
		}

		public	object AdditionalInformation
		{
			get
			{
				return m_oAdditionalInformation;
			}
		}
	}

	/// <summary>
	/// Cancelled is a public writable field, so a handler can set it to true and anyone holding the
	/// same instance sees the change.
	/// </summary>
	public	class	ChangingViewViaControllerEventArgs:EventArgs
	{
		protected string m_szNewModuleGUID;
		public	bool Cancelled;

		/// <summary>
		/// Cancelled is not assigned here and so keeps the bool default of false.
		/// </summary>
		public		ChangingViewViaControllerEventArgs()
		{
			m_szNewModuleGUID = null;
		}

		/// <summary>
		/// The argument is typed object but kept only when it is a string: the as-cast turns any
		/// other type, or null, into a null NewModuleGUID rather than throwing.
		/// </summary>
		public		ChangingViewViaControllerEventArgs(Object szNewModuleGUID)
		{
			m_szNewModuleGUID = szNewModuleGUID as string;
			Cancelled = false;
		}

		public		string		NewModuleGUID
		{
			get
			{
				return m_szNewModuleGUID;
			}
		}
	}

	/// <summary>
	/// Untyped payload that is null when built without an argument and read-only afterwards.
	/// </summary>
	public	class	ParentViewListenerEventArgs:EventArgs
	{
		protected	object	m_oAdditionalInformation;

		public		ParentViewListenerEventArgs()
		{
			m_oAdditionalInformation = null;
		}

		public		ParentViewListenerEventArgs(object oAdditionInformation)
		{
			m_oAdditionalInformation = oAdditionInformation;
		}

		public	object AdditionalInformation
		{
			get
			{
				return m_oAdditionalInformation;
			}
		}
	}

	/// <summary>
	/// The parameterless form starts with an empty string rather than null, and the setter lets a
	/// handler replace the probe type.
	/// </summary>
	public		class	ProbeTypeChangedEventArgs:EventArgs
	{
		string m_szProbeType;

		public	ProbeTypeChangedEventArgs()
		{
			m_szProbeType = "";
		}
		public	ProbeTypeChangedEventArgs(string szProbeType)
		{
			m_szProbeType = szProbeType;
		}

		public	string		ProbeType
		{
			get
			{
				return m_szProbeType;
			}
			set
			{
				m_szProbeType = value;
			}
		}
	}

	/// <summary>
	/// Analysis settings whose constructors differ in which optional inputs they fill: CtThreshold
	/// stays null except through the array overload, DataSet stays null except through the DataSet
	/// overload, and InitManualThreshold is true only when that overload passes true or the setter
	/// is used.
	/// </summary>
	public class	TaskAnalyzeEventArgs:EventArgs
	{
		int		m_nCommand;
		int		m_nBaselineMethod;
		double[]	m_dCtThreshold;
		double		m_dQualityThreshold;
		System.Data.DataSet	m_DataSet = null;
		bool	m_InitManualThreshold;
		double m_dCNVThreshold;

		public		TaskAnalyzeEventArgs()
		{
			m_nCommand = 0;
			m_nBaselineMethod = 0;
			m_dCtThreshold = null;
			m_dQualityThreshold = 0.0;
			m_InitManualThreshold = false;
			m_dCNVThreshold = 0.0;
		}

		/// <summary>
		/// CNVThreshold falls back to 0.0 when omitted, so new TaskAnalyzeEventArgs(1, 2, 0.5)
		/// gives Command 1, BaselineMethod 2, QualityThreshold 0.5, CNVThreshold 0.0 and a null
		/// CtThreshold.
		/// </summary>
		public		TaskAnalyzeEventArgs(int nCommand, int nBaselineMethod, double dQualityThreshold, double dCNVThreshold = 0.0)
		{
			m_nCommand = nCommand;
			m_nBaselineMethod = nBaselineMethod;
			m_dCtThreshold = null;
			m_dQualityThreshold = dQualityThreshold;
			m_InitManualThreshold = false;
			m_dCNVThreshold = dCNVThreshold;
		}

		/// <summary>
		/// The array is stored by reference, not copied, so later changes to its elements by the
		/// caller show through CtThreshold.
		/// </summary>
		public		TaskAnalyzeEventArgs(int nCommand, int nBaselineMethod, double dQualityThreshold, double[] dCtThreshold, double dCNVThreshold = 0.0)
		{
			m_nCommand = nCommand;
			m_nBaselineMethod = nBaselineMethod;
			m_dCtThreshold = dCtThreshold;
			m_dQualityThreshold = dQualityThreshold;
			m_InitManualThreshold = false;
			m_dCNVThreshold = dCNVThreshold;
		}

		/// <summary>
		/// m_dCtThreshold is not assigned here and keeps its null default; the DataSet is kept by
		/// reference.
		/// </summary>
		public		TaskAnalyzeEventArgs(int nCommand, int nBaselineMethod, double dQualityThreshold, System.Data.DataSet dataSet, bool InitManualThreshold, double dCNVThreshold = 0.0)
		{
			m_nCommand = nCommand;
			m_nBaselineMethod = nBaselineMethod;
			m_dQualityThreshold = dQualityThreshold;
			m_DataSet = dataSet;
			m_InitManualThreshold = InitManualThreshold;
			m_dCNVThreshold = dCNVThreshold;
		}

		public		double[]		CtThreshold
		{
			get
			{
				return m_dCtThreshold;
			}
			set
			{
				m_dCtThreshold = value;
			}
		}

		public		double 		QualityThreshold
		{
			get
			{
				return m_dQualityThreshold;
			}
			set
			{
				m_dQualityThreshold = value;
			}
		}

        public double CNVThreshold
        {
            get
            {
                return m_dCNVThreshold;
            }
            set
            {
                m_dCNVThreshold = value;
            }
        }

		public		System.Data.DataSet		DataSet
		{
			get
			{
				return m_DataSet;
			}
			set
			{
				m_DataSet = value;
			}
		}

		public int Command
		{
			get
			{
				return this.m_nCommand;
			}
			set
			{
				this.m_nCommand = value;
			}
		}

		public int BaselineMethod
		{
			get
			{
				return this.m_nBaselineMethod;
			}
			set
			{
				this.m_nBaselineMethod = value;
			}
		}

		public bool InitManualThreshold
		{
			get
			{
				return this.m_InitManualThreshold;
			}
			set
			{
				this.m_InitManualThreshold = value;
			}
		}
	};


    /// <summary>
    /// Genotyping analysis settings; the parameterless form gives Command 0, confidence threshold
    /// 99, cycle index -1 and AssayDatabaseOptions.None, and leaves NormalizationMethod null.
    /// </summary>
    public class GenoTypingTaskAnalyzeEventArgs : EventArgs
    {
        private int m_nCommand;
        private double m_dConfidenceThreshold;
        private int m_nCycleIndexForAnalysis;
        private string m_szNormalizationMethod;
        private AssayDatabaseOptions m_assayDatabaseOption;
				
        public GenoTypingTaskAnalyzeEventArgs()
        {
            m_nCommand = 0;
            m_dConfidenceThreshold = 99;
            m_nCycleIndexForAnalysis = -1;
            m_assayDatabaseOption = AssayDatabaseOptions.None;
        }

        /// <summary>
        /// Every argument is stored as passed, including a null normalization method.
        /// </summary>
        public GenoTypingTaskAnalyzeEventArgs(
            int nCommand, 
            double dConfidenceThreshold, 
            int nCycleIndexForAnalysis, 
			string szNormalizationMethod,
            AssayDatabaseOptions assayDatabaseOption)
        {
            m_nCommand = nCommand;
            m_dConfidenceThreshold = dConfidenceThreshold;
            m_nCycleIndexForAnalysis = nCycleIndexForAnalysis;
            m_szNormalizationMethod = szNormalizationMethod;
            m_assayDatabaseOption = assayDatabaseOption;
        }

        public int Command
        {
            get
            {
                return this.m_nCommand;
            }
            set
            {
                this.m_nCommand = value;
            }
        }

        public double ConfidenceThreshold
        {
            get
            {
                return this.m_dConfidenceThreshold;
            }
            set
            {
                this.m_dConfidenceThreshold = value;
            }
        }

        public int CycleIndexForAnalysis
        {
            get
            {
                return this.m_nCycleIndexForAnalysis;
            }
            set
            {
                this.m_nCycleIndexForAnalysis = value;
            }
        }
		public string NormalizationMethod
		{
			get
			{
					return this.m_szNormalizationMethod;
			}
			set
			{
				this.m_szNormalizationMethod = value;
			}
		}
		
        public AssayDatabaseOptions AssayDatabaseOption
        {
            get
            {
                return this.m_assayDatabaseOption;
            }
            set
            {
                this.m_assayDatabaseOption = value;
            }
        }

 }

    /// <summary>
    /// Melting curve analysis settings; the parameterless form gives confidence 99, peak
    /// sensitivity 7, baseline method index 0 and no forced auto detection.
    /// </summary>
    public class MeltingCurveTaskAnalyzeEventArgs : EventArgs
    {
        private double m_dConfidenceThreshold;
        private int m_nPeakSensitivity;
        private int m_nbaselineMethodIndex;
        private bool m_bForceAutoDetection;
				
        public MeltingCurveTaskAnalyzeEventArgs()
        {
            m_dConfidenceThreshold = 99;
            m_nPeakSensitivity = 7;
            m_nbaselineMethodIndex = 0;
            m_bForceAutoDetection = false;
        }

        public MeltingCurveTaskAnalyzeEventArgs(
            double dConfidenceThreshold,
            int nPeakSensitivity, 
            int nbaselineMethodIndex,
            bool bForceAutoDetection)
        {
            m_dConfidenceThreshold = dConfidenceThreshold;
            m_nPeakSensitivity = nPeakSensitivity;
            m_nbaselineMethodIndex = nbaselineMethodIndex;
            m_bForceAutoDetection = bForceAutoDetection;
        }

        public double ConfidenceThreshold
        {
            get
            {
                return this.m_dConfidenceThreshold;
            }
            set
            {
                this.m_dConfidenceThreshold = value;
            }
        }

        public int PeakSensitivity
        {
            get
            {
                return this.m_nPeakSensitivity;
            }
            set
            {
                this.m_nPeakSensitivity = value;
            }
        }


        /// <summary>
        /// Reads and writes m_nbaselineMethodIndex, so the public name and the field name differ.
        /// </summary>
        public int BaselineMethod
        {
            get
            {
                return this.m_nbaselineMethodIndex;
            }
            set
            {
                this.m_nbaselineMethodIndex = value;
            }
        }

        public bool ForceAutoDetection
        {
            get
            {
                return this.m_bForceAutoDetection;
            }
            set
            {
                this.m_bForceAutoDetection = value;
            }
        }

	}

	/// <summary>
	/// Untyped payload for a data update, null when built without an argument and read-only
	/// afterwards.
	/// </summary>
	public	class	UpdateDataViaControllerEventArgs:EventArgs
	{
		protected	object	m_oAdditionalInformation;

		public		UpdateDataViaControllerEventArgs()
		{
			m_oAdditionalInformation = null;
		}

		public		UpdateDataViaControllerEventArgs(object oAdditionInformation)
		{
			m_oAdditionalInformation = oAdditionInformation;
		}

		public	object AdditionalInformation
		{
			get
			{
				return m_oAdditionalInformation;
			}
		}
	}

	/// <summary>
	/// Same shape as the data update arguments: one untyped payload, set only through the
	/// constructor.
	/// </summary>
	public	class	UpdateViewTaskModuleEventArgs:EventArgs
	{
		protected	object	m_oAdditionalInformation;

		public		UpdateViewTaskModuleEventArgs()
		{
			m_oAdditionalInformation = null;
		}

		public		UpdateViewTaskModuleEventArgs(object oAdditionalInformation)
		{
			m_oAdditionalInformation = oAdditionalInformation;
		}

		public	object AdditionalInformation
		{
			get
			{
				return m_oAdditionalInformation;
			}
		}
	}
}

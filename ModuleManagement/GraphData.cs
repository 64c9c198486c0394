/*
 * Holds the data needed to draw one curve: axis names, primary and secondary point arrays, axis
 * ranges, colors, thresholds, target hit range settings and two Tm values with their colors. Every
 * member is a plain get and set over a private field with no validation and no cross-checks, so
 * keeping related values consistent, such as the lengths of paired arrays or a minimum below its
 * maximum, is left to the code that fills the object. Arrays and reference values are stored as
 * given, not copied.
 */
using System;
using System.Drawing;
using Pelmemex.VelnoRia.Common;

namespace ModuleManagement
{
	public class GraphData
	{
		#region Private Ivars

		private string		m_szXaxis;
		private string		m_szYaxis;
		private string		m_szY2axis;

		/// <summary>
		/// Untyped key that is stored and returned unchanged, so what it means depends on what the
		/// filling code puts in.
		/// </summary>
		private object		m_oKey;

		private double		m_dCtValue;
		private bool		m_bCtQualityManual;

		/// <summary>
		/// The primary and secondary point arrays start null until assigned.
		/// </summary>
		private double[]	m_alDataPoints;
		private double[]	m_alXDataPoints;

		private double[]	m_alSecondaryDataPoints;
		private double[]	m_alSecondaryXDataPoints;

		/// <summary>
		/// Threshold, its string key, the probe type and the Type value start at 0 or null.
		/// </summary>
		private double		m_dThreshold;
		private string		m_szThresholdKey;
		private string		m_szProbeType;
		private Type 		m_Type;

		/// <summary>
		/// The primary and secondary Y ranges start at 0, and nothing checks that a minimum is
		/// below its maximum.
		/// </summary>
		private float		m_fMinimumY;
		private float		m_fMaximumY;

		private float		m_fMinimumY2;
		private float		m_fMaximumY2;
		/// <summary>
		/// IsVisibleY2 starts false until a caller sets it.
		/// </summary>
		private bool		m_bIsVisibleY2;

		private Color		m_CurveColor;
		private Color		m_SelectedCurveColor;
		private int			m_Priority;
		private int			m_ChartOrder;

		private bool		m_bUseSecondaryCurveColor;
		/// <summary>
		/// Secondary color defaults to black; UseSecondaryCurveColor starts false.
		/// </summary>
		private Color		m_SecondaryCurveColor = Color.Black;

		private string		m_ColorKey;

		/// <summary>
		/// Both Tm values start at -1.0 rather than 0, while their colors default to black.
		/// </summary>
		private double		m_dTmValue = -1.0;

		private double		m_dTmValue2 = -1.0;

		/// <summary>
		/// The target hit range starts marked invalid with min and max at 0; the bounds are not
		/// checked against each other or against TargetHitRangeValid.
		/// </summary>
		private bool		m_bTargetHitRangeValid;
		private double		m_dTargetHitRangeMin;
		private double		m_dTargetHitRangeMax;
        /// <summary>
        /// Default colors for the hit range and its divide, which can be replaced through their
        /// properties.
        /// </summary>
        private Color targetHitRangeColor = Color.SteelBlue;
        private Color targetHitDivideColor = Color.Cyan;

		/// <summary>
		/// Keys and RowIDs start null and are handed back as the same array instances that were
		/// assigned.
		/// </summary>
		private int[]			m_nRowIDs;
		private string[]		m_szKeys;


        /// <summary>
        /// Parameter references start null; this class stores them without reading any of their
        /// members.
        /// </summary>
        private Parameter thresholdParameter;
        private Parameter hitRangeParameter;

        /// <summary>
        /// UseHitRangeDivide starts false.
        /// </summary>
        private bool useHitRangeDivide = false;

        /// <summary>
        /// TempColor1 and TempColor2 default to white.
        /// </summary>
        private Color tempColor1 = Color.White;
        private Color tempColor2 = Color.White;

        private Color colorTmValue = Color.Black;
        private Color colorTmValue2 = Color.Black;

        private Parameter paramTargetHitRange;
        private Parameter verticalParameter;

        /// <summary>
        /// IsInvalid starts false.
        /// </summary>
        private bool isInvalid;
		#endregion



        public Parameter ThresholdParameter
        {
            get
            {
                return thresholdParameter;
            }
            set
            {
                thresholdParameter = value;
            }
        }

        public Color TargetHitRangeColor
        {
            get
            {
                return targetHitRangeColor;
            }
            set
            {
                targetHitRangeColor = value;
            }
        }

        public Parameter HitRangeParameter
        {
            get
            {
                return hitRangeParameter;
            }
            set
            {
                hitRangeParameter = value;
            }
        }

        public bool UseHitRangeDivide
        {
            get
            {
                return useHitRangeDivide;
            }
            set
            {
                useHitRangeDivide = value;
            }
        }

        public Color TargetHitDivideColor
        {
            get
            {
                return targetHitDivideColor;
            }
            set
            {
                targetHitDivideColor = value;
            }
        }

        public Parameter ParamTargetHitRange
        {
            get
            {
                return paramTargetHitRange;
            }
            set
            {
                paramTargetHitRange = value;
            }
        }



		public bool TargetHitRangeValid
		{
			get 
			{
                return m_bTargetHitRangeValid;
			}
			set 
			{
                m_bTargetHitRangeValid = value;
			}
		}



		public double TargetHitRangeMin
		{
			get 
			{
				return m_dTargetHitRangeMin;
			}
			set 
			{
				m_dTargetHitRangeMin = value;
			}
		}



		public double TargetHitRangeMax
		{
			get 
			{
				return m_dTargetHitRangeMax;
			}
			set 
			{
				m_dTargetHitRangeMax = value;
			}
		}



        public Parameter VerticalParameter
        {
            get
            {
                return verticalParameter;
            }
            set
            {
                verticalParameter = value;
            }
        }

        public Color TempColor1
        {
            get
            {
                return tempColor1;
            }
            set
            {
                tempColor1 = value;
            }
        }

        public Color TempColor2
        {
            get
            {
                return tempColor2;
            }
            set
            {
                tempColor2 = value;
            }
        }

        public bool IsInvalid
        {
            get
            {
                return this.isInvalid;
            }
            set
            {
                this.isInvalid = value;
            }
        }



        public string[] Keys
		{
			get
			{
				return m_szKeys;
			}
			set
			{
				m_szKeys = value;
			}
		}
 
        public int[] RowIDs
		{
			get
			{
				return m_nRowIDs;
			}
			set
			{
				m_nRowIDs = value;
			}
		}

        public bool IsVisibleY2
        {
            get 
			{
                return m_bIsVisibleY2;
			}
			set 
			{
                m_bIsVisibleY2 = value;
			}
        } 

		public float MaximumY
		{
			get 
			{
				return m_fMaximumY;
			}
			set 
			{
				m_fMaximumY = value;
			}
		}

        public float MinimumY
        {
			get 
			{
				return m_fMinimumY;
			}
			set 
			{
				m_fMinimumY = value;
			}
        }

        public float MaximumY2
        {
            get 
			{
                return m_fMaximumY2;
			}
			set 
			{
                m_fMaximumY2 = value;
			}
        } 

        public float MinimumY2
        {
            get 
			{
                return m_fMinimumY2;
			}
			set 
			{
                m_fMinimumY2 = value;
			}
        }


		public object Key
		{
			get
			{
				return m_oKey;
			}
			set
			{
				m_oKey = value;
			}
		}



		public Color CurveColor
		{
			get
			{
				return m_CurveColor;
			}
			set
			{
				m_CurveColor = value;
			}
		}



		public Color SecondaryCurveColor
		{
			get
			{
				return m_SecondaryCurveColor;
			}
			set
			{
				m_SecondaryCurveColor = value;
			}
		}



		/// <summary>
		/// Only a flag; neither the CurveColor nor the SecondaryCurveColor getter consults it, so
		/// the reader of this object decides which color to use.
		/// </summary>
		public bool UseSecondaryCurveColor
		{
			get
			{
                return m_bUseSecondaryCurveColor;
			}
			set
			{
                m_bUseSecondaryCurveColor = value;
			}
		}



		public Color SelectedCurveColor
		{
			get
			{
				return m_SelectedCurveColor;
			}
			set
			{
				m_SelectedCurveColor = value;
			}
		}



		/// <summary>
		/// ChartOrder and Priority are plain ints that default to 0, and no ordering is applied
		/// inside this class.
		/// </summary>
		public int ChartOrder
		{
			get
			{
				return m_ChartOrder;
			}
			set
			{
				m_ChartOrder = value;
			}
		}



		public int Priority
		{
			get
			{
				return m_Priority;
			}
			set
			{
				m_Priority = value;
			}
		}



		/// <summary>
		/// Stored string only; no color lookup happens here.
		/// </summary>
		public string ColorKey
		{
			get
			{
				return m_ColorKey;
			}
			set
			{
				m_ColorKey = value;
			}
		}



		public string XAxis
		{
			get
			{
				return m_szXaxis;
			}
			set
			{
				m_szXaxis = value;
			}
		}



		public string YAxis
		{
			get
			{
				return m_szYaxis;
			}
			set
			{
				m_szYaxis = value;
			}
		}


		public string Y2Axis
		{
			get
			{
				return m_szY2axis;
			}
			set
			{
				m_szY2axis = value;
			}
		}



		/// <summary>
		/// The getter returns the stored array itself, so changing its elements changes this
		/// object's data.
		/// </summary>
		public double[]  DataPoints
		{
			get
			{
				return m_alDataPoints;
			}
			set
			{
				m_alDataPoints = value;
			}
		}



		public double[] XDataPoints
		{
			get
			{
				return m_alXDataPoints;
			}
			set
			{
				m_alXDataPoints = value;
			}
		}



		public double[]  SecondaryDataPoints
		{
			get
			{
				return m_alSecondaryDataPoints;
			}
			set
			{
				m_alSecondaryDataPoints = value;
			}
		}



		public double[] SecondaryXDataPoints
		{
			get
			{
				return m_alSecondaryXDataPoints;
			}
			set
			{
				m_alSecondaryXDataPoints = value;
			}
		}



		public bool CtQualityManual
		{
			get
			{
				return m_bCtQualityManual;
			}
			set
			{
				m_bCtQualityManual = value;
			}
		}



		public double CtValue
		{
			get
			{
				return m_dCtValue;
			}
			set
			{
				m_dCtValue = value;
			}
		}



		public double Threshold
		{
			get
			{
				return m_dThreshold;
			}
			set
			{
				m_dThreshold = value;
			}
		}



		public string ThresholdKey
		{
			get
			{
				return m_szThresholdKey;
			}
			set
			{
				m_szThresholdKey = value;
			}
		}



		public string ProbeType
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



		public Type Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}



		/// <summary>
		/// Returns -1.0 until a value is assigned, and TmValue2 does the same.
		/// </summary>
		public double TmValue
		{
			get
			{
				return m_dTmValue;
			}
			set
			{
				m_dTmValue = value;
			}
		}

        public Color ColorTmValue
        {
            get
            {
                return this.colorTmValue;
            }
            set
            {
                this.colorTmValue = value;
            }
        }


        public double TmValue2
        {
			get
			{
                return m_dTmValue2;
			}
			set
			{
                m_dTmValue2 = value;
			}
        }

        public Color ColorTmValue2
        {
            get
            {
                return this.colorTmValue2;
            }
            set
            {
                this.colorTmValue2 = value;
            }
        }
	}
}

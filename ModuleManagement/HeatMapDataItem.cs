/*
 * Holds one heat map cell: an untyped key and value, a pass flag, text labels, an optional list of
 * explicit colors, and further flags and a predicted quantity. Both constructors create fresh
 * empty lists, so Labels and ExplicitColors are non-null unless a caller assigns null to Labels.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ModuleManagement
{   
	public class HeatMapDataItem
	{
		public		HeatMapDataItem ()
		{
			this.m_oKey = null;
			this.m_oValue = null;
			this.m_bIsPass = false;
			this.m_listLabels = new List<string>();
			this.m_listExplicitCellColors = new List<Color>();
		}

		/// <summary>
		/// This constructor sets the key, value and pass flag, with empty label and explicit color lists.
		/// </summary>
		public		HeatMapDataItem (object oKey, object oValue, bool bIsPass)
		{
			this.m_oKey = oKey;
			this.m_oValue = oValue;
			this.m_bIsPass = bIsPass;
			this.m_listLabels = new List<string>();
			this.m_listExplicitCellColors = new List<Color>();
		}
		/// <summary>
		/// Appends to whatever list Labels currently holds, including one a caller assigned.
		/// </summary>
		public void	Add(string szLabel)
		{
			this.m_listLabels.Add(szLabel);
		}

		/// <summary>
		/// No setter, but the returned list is the live one, so callers add colors to it directly.
		/// </summary>
		public List<Color> ExplicitColors
		{
			get
			{
				return m_listExplicitCellColors;
			}
		}

		/// <summary>
		/// Clears only the labels; explicit colors, key, value and flags are kept.
		/// </summary>
		public void	Clear()
		{
			this.m_listLabels.Clear();
		}

		/// <summary>
		/// The setter replaces the list reference, so a list passed in is shared, not copied.
		/// </summary>
		public	List<string>		Labels
		{
			get			
			{
				return this.m_listLabels;
			}
			set			
			{
				this.m_listLabels = value;
			}
		}

		public	bool				InvalidOverride
		{
			get			
			{
				return this.m_bInvalidOverride;
			}
			set			
			{
				this.m_bInvalidOverride = value;
			}
		}

		public	object			Key
		{
			get			
			{
				return this.m_oKey;
			}
			set			
			{
				this.m_oKey = value;
			}
		}

		public	object			Value
		{
			get			            {
				return this.m_oValue;
			}
			set			            {
				this.m_oValue = value;
			}
		}

		/// <summary>
		/// ValueLabel, IsUserCall, InvalidOverride, DisplayShape and PredictedQuantity are not set
		/// by either constructor and start at null, false or 0.
		/// </summary>
		public	object		ValueLabel
		{
			get			            {
                    return this.m_oValueLabel;
			}
			set			            {
				this.m_oValueLabel = value;
			}
		}

		public	bool			IsPassed
		{
			get			            {
				return this.m_bIsPass;
			}
			set			            {
				this.m_bIsPass = value;
			}
		}

		public	bool			IsUserCall
		{
			get	            		{
				return this.m_bUserCall;
			}
			set	            		{
				this.m_bUserCall = value;
			}
		}

        public	int     DisplayShape
		{
			get	            		{
				return this.m_DisplayShape;
			}
			set	            		{
		      this.m_DisplayShape = value;
			}
		}
        
		public double PredictedQuantity { get => m_dPredictedQuantity; set => m_dPredictedQuantity = value; }

        private		object					m_oKey;
		private		object					m_oValue;
		private		object					m_oValueLabel;
		private		bool					m_bIsPass;
		private		bool					m_bUserCall;
		private		bool					m_bInvalidOverride;
		private     int                 m_DisplayShape;
		private     List<string> 			m_listLabels;
		private     List<Color>             m_listExplicitCellColors;
		private double m_dPredictedQuantity;
	}
}

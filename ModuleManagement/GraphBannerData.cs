/*
 * Collects the values shown for one graph banner. Each string or value setter stores its field and
 * also appends the value to an internal list that the integer indexer reads back by position. The
 * list order is therefore the order in which setters were called, and setting a property twice
 * adds two entries. The validity flags and CtTargetHitValid only store a bool and add nothing to
 * the list.
 */
using System;
using System.Collections;

namespace ModuleManagement
{

	public class GraphBannerData
	{

		private string chamberID = string.Empty;
		private string sampleName = string.Empty;
		private string assayName = string.Empty;
		private string detectorName = string.Empty;
		private bool ctValuesValid = true;
        private bool ctQualityManualValid = true;

		private double ctValues;
        private bool ctQualityManual;
		private bool ctTargetHit;
        private bool ctTargetHitValid;

		private string callSymbol;

        /// <summary>
        /// Backing list for the indexer; it only grows, since no member removes entries.
        /// </summary>
        private ArrayList objectArrayList = new ArrayList();

		public GraphBannerData()
		{
			
		}



		/// <summary>
		/// Returns null for an index outside 0..Count-1 instead of throwing; a stored null, such as
		/// the one written for an invalid Ct value, also comes back as null.
		/// </summary>
		public object this[int index]{

			get
			{
			if (index >=0 && index < objectArrayList.Count)
				{
					return  objectArrayList[index];
				}
			return null;
			}
		}



		public string ChamberID
		{
			get { return chamberID; }
			set
			{
				chamberID = value;
				objectArrayList.Add(chamberID);
			}
		}



		public string SampleName
		{
			get { return sampleName; }
			set
			{
				sampleName = value;
				objectArrayList.Add(sampleName);
			}
		}

		public string AssayName
		{
			get { return assayName; }
			set
			{
				assayName = value;
				objectArrayList.Add(assayName);
			}
		}

		public string DetectorName
		{
			get { return detectorName; }
			set
			{
				detectorName = value;
				objectArrayList.Add(detectorName);
			}
		}



		public bool CtValuesValid
		{
			get
			{
				return ctValuesValid;
			}
			set
			{
				ctValuesValid = value;
			}
		}

		/// <summary>
		/// Reads CtValuesValid when the value is set, so that flag has to be set first; with it
		/// false a null entry is appended in place of the number, which still takes up one
		/// position.
		/// </summary>
		public double CtValues
		{
			get { return ctValues; }
			set
			{
				ctValues = value;

				if(ctValuesValid)
				{
					objectArrayList.Add(ctValues);

				}
				else
				{
					objectArrayList.Add(null);
				}
			}
		}



        /// <summary>
        /// Only stored; no setter in this class reads it.
        /// </summary>
        public bool CtQualityManualValid
        {
            get
            {
                return ctQualityManualValid;
            }
            set
            {
                ctQualityManualValid = value;
            }
        }

        public bool CtQualityManual
		{
			get
			{
				return ctQualityManual;
			}
			set
			{
				ctQualityManual = value;
				objectArrayList.Add(ctQualityManual);
			}
		}


		public bool CtTargetHit
		{
			get
			{
				return ctTargetHit;
			}
			set
			{
				ctTargetHit = value;
				objectArrayList.Add(ctTargetHit);
			}
		}


        public bool CtTargetHitValid
        {
            get { return ctTargetHitValid; }
            set 
            {
                ctTargetHitValid = value;
            }
        }


		public string CallSymbol
		{
			get { return callSymbol; }
			set
			{
				callSymbol = value;
				objectArrayList.Add(callSymbol);
			}
		}

	}

}

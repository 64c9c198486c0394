/*
 * Loads the excitation filter wheel settings from system configuration and answers lookups over
 * them. Init_ExcitationFilter calls ReadExcitationFilterCalibrationData, which writes wheel-wide
 * values into the inherited ExFilterInfo and builds one parameter entry per configured position;
 * only on success does it mark the current filter type as excitation. The lookup methods scan that
 * array linearly by wavelength or by Position, so they need a successful read first. The
 * wavelength-test methods ask the lamp singleton for its type on every call. A shared instance
 * comes from a lazily created, lock-guarded singleton.
 */
using System;
using System.Collections;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;


namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// This class acts as an interface between the User and the Hardware Control (belt buckle on the
    /// USBFilterWheelControl.dll). It selects the filters for the Cy5, Cy5, user color specified, FAM and HEX
    /// </summary>
    public class FunctionalExcitationFilterWheel : FunctionalFilterWheelControl
    {
        /// <summary>
        /// One entry per configured position: index i holds element EX_Filter(i+1), so array order
        /// follows the configuration numbering, not the Position values. Stays null until the first
        /// read reaches the per-position stage.
        /// </summary>
        private FilterTypeParameters[] m_EX_FilterTypeParameters;
        private static object syncLock = new object();

        /// <summary>
        /// This class stores and excitation filter parameters for a single observation
        /// </summary>
        public FilterTypeParameters[] EX_FilterTypeParameters
        {
            // Returns the live array, not a copy, so it is null before the first read and becomes
            // a different array after each re-read.
            get { return m_EX_FilterTypeParameters; }
        }

        #region Singleton

        /// <summary>
        /// Typed as object, so GetSingleton casts on return.
        /// </summary>
        private static object instance;

        /// <summary>
        /// Public, so an instance made with new holds its own filter array, separate from the one
        /// GetSingleton hands out.
        /// </summary>
        public FunctionalExcitationFilterWheel()
        {
        }

        public static FunctionalExcitationFilterWheel GetSingleton()
        {
            // The outer check skips the lock once the instance exists; the inner check stops two
            // threads that both passed the outer check from each creating an instance.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new FunctionalExcitationFilterWheel();
                    }
                }
            }
            return (FunctionalExcitationFilterWheel)instance;
        }
        #endregion

        /// <summary>
        /// Returns 1 on success and -1 when any required calibration value cannot be read.
        /// </summary>
        public int Init_ExcitationFilter(eSimulationMode simulationMode)
        {
            // Every return path below closes this context with End, keeping Begin and End paired.
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ExcitationFilterInitialization");

            bool bResult = false;

            bResult = ReadExcitationFilterCalibrationData();
            if (!bResult)
            {
                Logger.Log.AppendError(eAcqERROR.FILTER_WHEEL_NOT_INITIALIZED, "Failed to retrieve Calibration Data.");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }

            // Set only after a successful read, so a failed init leaves the previous filter type
            // in place.
            CurrentFilterType = eFilterType.EXCITATION_FILTER;

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            return 1;
        }

        public bool RequireWaveLengthSelectionTesting()
        {
            // Case-insensitive comparison; LampType may trigger a configuration read.
            return Lamp_IO_Control.GetSingleton().LampType().ToUpper() == "LumencorLED".ToUpper();
        }

        /// <summary>
        /// Returns null, not an empty list, for other lamp types, so callers must check for null.
        /// </summary>
        public ArrayList GetWaveLengthTestingFilterPositions()
        {
            ArrayList testPos = null;

            // Same lamp-type test as RequireWaveLengthSelectionTesting, repeated here rather than
            // shared.
            if (Lamp_IO_Control.GetSingleton().LampType().ToUpper() == "LumencorLED".ToUpper())
            {
                testPos = new ArrayList();
                // Wheel positions, not array indexes.
                testPos.Add(2);//RRN 525nm
                // Callers receive the positions in insertion order, position 2 before position 1.
                testPos.Add(1);//ORGB 550nm

            }
            return testPos;
        }


        #region private method

        /// <summary>
        /// Values are read in a fixed order and the first missing one logs its element and
        /// attribute and returns false, so later values are not read at all.
        /// </summary>
        private bool ReadExcitationFilterCalibrationData()
        {
            SystemConfigManager config_manager = SystemConfigManager.GetSingleton();
            string element;

            // The position count also sizes the per-position array below. A count of 0 gives an
            // empty array, so every lookup returns its not-found value; a negative count makes the
            // array allocation throw.
            if (!config_manager.GetAttributeValue(eFilterControlInfo.Excitation_Filter.ToString(), eFilterControlInfo.iNumberOfPositions.ToString(), ref ExFilterInfo.iNumberOfPositions))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Excitation_Filter.ToString() + "->" + eFilterControlInfo.iNumberOfPositions.ToString());
                return false;
            }

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Excitation_Filter.ToString(), eFilterControlInfo.dFilterHomeOffset.ToString(), ref ExFilterInfo.dFilterHomeOffset))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Excitation_Filter.ToString() + "->" + eFilterControlInfo.dFilterHomeOffset.ToString());
                return false;
            }

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Excitation_Filter.ToString(), eFilterControlInfo.CrusingSpeed_iFast.ToString(), ref ExFilterInfo.CrusingSpeed.iFast))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Excitation_Filter.ToString() + "->" + eFilterControlInfo.CrusingSpeed_iFast.ToString());
                return false;
            }
            // The configured value is read but then always overridden; the read still has to
            // succeed or init fails.
            ExFilterInfo.CrusingSpeed.iFast = 193;

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Excitation_Filter.ToString(), eFilterControlInfo.CrusingSpeed_iNormal.ToString(), ref ExFilterInfo.CrusingSpeed.iNormal))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Excitation_Filter.ToString() + "->" + eFilterControlInfo.CrusingSpeed_iNormal.ToString());
                return false;
            }
            ExFilterInfo.CrusingSpeed.iNormal = 193;

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Excitation_Filter.ToString(), eFilterControlInfo.CrusingSpeed_iSlow.ToString(), ref ExFilterInfo.CrusingSpeed.iSlow))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Excitation_Filter.ToString() + "->" + eFilterControlInfo.CrusingSpeed_iSlow.ToString());
                return false;
            }
            ExFilterInfo.CrusingSpeed.iSlow = 47;

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Excitation_Filter.ToString(), eFilterControlInfo.sRampLUT.ToString(), ref ExFilterInfo.sRampLUT))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Excitation_Filter.ToString() + "->" + eFilterControlInfo.sRampLUT.ToString());
                return false;
            }

            // Gear ratio is the last wheel-wide value; after it the per-position elements are
            // read.
            if (!config_manager.GetAttributeValue(eFilterControlInfo.Excitation_Filter.ToString(), eFilterControlInfo.dGearRatio.ToString(), ref ExFilterInfo.dGearRatio))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Excitation_Filter.ToString() + "->" + eFilterControlInfo.dGearRatio.ToString());
                return false;
            }


            // Read EX_Filter info
            m_EX_FilterTypeParameters = new FilterTypeParameters[ExFilterInfo.iNumberOfPositions];
            // Elements are named EX_Filter1 onward, one per configured position.
            for (int iCount = 0; iCount < ExFilterInfo.iNumberOfPositions; iCount++)
            {
                element = eFilterTypeParameters.EX_Filter.ToString() + Convert.ToString(iCount + 1);

                // A failed required attribute returns at once, but the array has already been
                // replaced, so earlier entries are filled while this one and later ones keep
                // default values.
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Name.ToString(), ref m_EX_FilterTypeParameters[iCount].Name))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Name.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Alias.ToString(), ref m_EX_FilterTypeParameters[iCount].Alias))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Alias.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Position.ToString(), ref m_EX_FilterTypeParameters[iCount].Position))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Position.ToString());
                    return false;
                }
                // IOCode is optional; -1 marks its absence, matching the not-found value of
                // GetIOCodeFromPosition.
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.IOCode.ToString(), ref m_EX_FilterTypeParameters[iCount].IOCode))
                {
                    m_EX_FilterTypeParameters[iCount].IOCode = -1;//set default value
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Wavelength.ToString(), ref m_EX_FilterTypeParameters[iCount].Wavelength))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Wavelength.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Bandwidth.ToString(), ref m_EX_FilterTypeParameters[iCount].Bandwidth))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Bandwidth.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Attenuation.ToString(), ref m_EX_FilterTypeParameters[iCount].Attenuation))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Attenuation.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.UserSelectable.ToString(), ref m_EX_FilterTypeParameters[iCount].UserSelectable))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.UserSelectable.ToString());
                    return false;
                }

            }//for
            // Reached only when every position supplied all its required attributes.
            return true;
        }

        /// <summary>
        /// Exact floating-point match; returns an empty string when no filter matches.
        /// </summary>
        public string GetExFilterName(double dFilterWaveLength)
        {
            string exFilterName = "";

            // Needs the array built by a successful read; before that it is null and accessing
            // Length throws.
            for (int i = 0; i < m_EX_FilterTypeParameters.Length; i++)
            {
                if (dFilterWaveLength == m_EX_FilterTypeParameters[i].Wavelength)
                {
                    exFilterName = m_EX_FilterTypeParameters[i].Name + " " + m_EX_FilterTypeParameters[i].Alias;
                    // The first match wins, so with duplicate wavelengths only the lowest-index
                    // entry is reachable. Name and Alias are joined by one space, so Name "X" and
                    // Alias "Y" give "X Y".
                    return exFilterName;
                }
            }
            return exFilterName;
        }

        /// <summary>
        /// Returns the array index, not the wheel Position; -1 when not found.
        /// </summary>
        public int GetExFilterIndex(double dFilterWaveLength)
        {
            int exFilterIndex = -1;
            for (int i = 0; i < m_EX_FilterTypeParameters.Length; i++)
            {
                if (dFilterWaveLength == m_EX_FilterTypeParameters[i].Wavelength)
                {
                    // This index can be used directly with EX_FilterTypeParameters.
                    return i;
                }
            }
            return exFilterIndex;
        }

        /// <summary>
        /// Looks up by the configured Position field, not by array index. A missing IOCode and an
        /// unknown position both return -1.
        /// </summary>
        public int GetIOCodeFromPosition(int Position)
        {
            for (int i = 0; i < m_EX_FilterTypeParameters.Length; i++)
            {
                // With duplicate Position values the lowest-index entry answers.
                if (Position == this.m_EX_FilterTypeParameters[i].Position)
                {
                    return this.m_EX_FilterTypeParameters[i].IOCode;
                }
            }
            return -1;
        }

        /// <summary>
        /// 0 means no filter has that position.
        /// </summary>
        public double GetWavelengthFromPosition(int Position)
        {
            for (int i = 0; i < m_EX_FilterTypeParameters.Length; i++)
            {
                if (Position == this.m_EX_FilterTypeParameters[i].Position)
                {
                    // A filter configured with wavelength 0 also returns 0, so it cannot be told
                    // apart from an unknown position.
                    return this.m_EX_FilterTypeParameters[i].Wavelength;
                }
            }
            return 0;
        }

        #endregion // private methods

    }
}

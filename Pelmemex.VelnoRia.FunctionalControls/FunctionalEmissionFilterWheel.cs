/*
 * Loads the emission filter wheel's calibration from the system configuration and answers lookups
 * over the per-position filter table it builds. Init_EmissionFilter must run first: it fills the
 * wheel-wide settings held in the inherited EmFilterInfo and the per-filter array, and marks the
 * inherited current filter type as emission. Until that read succeeds the array is null, so
 * GetPositionWithHighestWavelength, GetEmFilterName and GetEmFilterIndex depend on a prior
 * successful initialisation. A single shared instance is handed out through GetSingleton, so every
 * caller using it sees the same table.
 */
using System;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// This class acts as an interface between the User and the Hardware Control (belt buckle on the
    /// USBFilterWheelControl.dll). It selects the filters for the cy3, cy5, user color specified, FAM and HEX
    /// </summary>
    public class FunctionalEmissionFilterWheel : FunctionalFilterWheelControl
    {
        /// <summary>
        /// Shared by GetSingleton's double-checked lock so that racing first callers create only
        /// one instance.
        /// </summary>
        private static object syncLock = new object();
        /// <summary>
        /// One entry per wheel position, in configuration order (EM_Filter1 is index 0); it is
        /// replaced each time the calibration is read.
        /// </summary>
        private FilterTypeParameters[] m_EM_FilterTypeParameters;

        /// <summary>
        /// This class stores and emission filter parameters for a single observation
        /// </summary>
        public FilterTypeParameters[] EM_FilterTypeParameters
        {
            get { return m_EM_FilterTypeParameters; }
        }

        #region Singleton

        /// <summary>
        /// This variable stores the instance of the object.
        /// </summary>
        private static object instance;

        public FunctionalEmissionFilterWheel()
        {
        }

        /// <summary>
        /// This method ensures that only one instance of the object is created.
        /// </summary>
        /// <returns>The instance of the object.</returns>
        public static FunctionalEmissionFilterWheel GetSingleton()
        {
            // The unlocked check skips the lock once the instance exists; the second check inside
            // the lock stops a thread that waited on the lock from creating a second instance.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new FunctionalEmissionFilterWheel();
                    }
                }
            }
            return (FunctionalEmissionFilterWheel)instance;
        }

        #endregion

        /// <summary>
        /// Returns 1 on success and -1 when any calibration value is missing; only on success is
        /// the current filter type switched to emission.
        /// </summary>
        public int Init_EmissionFilter(eSimulationMode simulationMode)
        {
            // Each exit path below ends this log context, so any early return added here must also
            // call End.
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("EmissionFilterInitialization");

            bool bResult = false;

            bResult = ReadEmissionFilterCalibrationData();
            if (!bResult)
            {
                Logger.Log.AppendError(eAcqERROR.FILTER_WHEEL_NOT_INITIALIZED, "Failed to retrieve Calibration Data.");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }

            CurrentFilterType = eFilterType.EMISSION_FILTER;

            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            return 1;
        }

        /// <summary>
        /// Returns the Position field (not the array index) of the user-selectable filter with the
        /// largest wavelength strictly above the argument, or -1 if none qualifies. Example:
        /// selectable filters at 570 nm (position 2) and 670 nm (position 4) plus a non-selectable
        /// 700 nm; for 550 the loop takes 570, then replaces it with 670 and ignores 700, returning
        /// 4. It picks the highest qualifying filter, not the nearest one above.
        /// </summary>
        public int GetPositionWithHighestWavelength(double wavelength)
        {
            int position = -1;
            // Starting at zero means a filter with a wavelength of zero or below can never be
            // chosen.
            double max_wavelength = 0.0;

            for (int item = 0; item < m_EM_FilterTypeParameters.Length; item++)
            {
                if (m_EM_FilterTypeParameters[item].UserSelectable &&
                    m_EM_FilterTypeParameters[item].Wavelength > max_wavelength &&
                    m_EM_FilterTypeParameters[item].Wavelength > wavelength)
                {
                    max_wavelength = m_EM_FilterTypeParameters[item].Wavelength;
                    position = m_EM_FilterTypeParameters[item].Position;
                }
            }

            return position;
        }


        #region private method

        /// <summary>
        /// Reads seven wheel-wide attributes from the Emission_Filter element, then seven
        /// attributes for each position, stopping at the first missing value with a logged XML
        /// error and a false result.
        /// </summary>
        private bool ReadEmissionFilterCalibrationData()
        {
            SystemConfigManager config_manager = SystemConfigManager.GetSingleton();
            string element;

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Emission_Filter.ToString(), eFilterControlInfo.iNumberOfPositions.ToString(), ref EmFilterInfo.iNumberOfPositions))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Emission_Filter.ToString() + "->" + eFilterControlInfo.iNumberOfPositions.ToString());
                return false;
            }

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Emission_Filter.ToString(), eFilterControlInfo.dFilterHomeOffset.ToString(), ref EmFilterInfo.dFilterHomeOffset))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Emission_Filter.ToString() + "->" + eFilterControlInfo.dFilterHomeOffset.ToString());
                return false;
            }

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Emission_Filter.ToString(), eFilterControlInfo.CrusingSpeed_iFast.ToString(), ref EmFilterInfo.CrusingSpeed.iFast))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Emission_Filter.ToString() + "->" + eFilterControlInfo.CrusingSpeed_iFast.ToString());
                return false;
            }

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Emission_Filter.ToString(), eFilterControlInfo.CrusingSpeed_iNormal.ToString(), ref EmFilterInfo.CrusingSpeed.iNormal))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Emission_Filter.ToString() + "->" + eFilterControlInfo.CrusingSpeed_iNormal.ToString());
                return false;
            }

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Emission_Filter.ToString(), eFilterControlInfo.CrusingSpeed_iSlow.ToString(), ref EmFilterInfo.CrusingSpeed.iSlow))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Emission_Filter.ToString() + "->" + eFilterControlInfo.CrusingSpeed_iSlow.ToString());
                return false;
            }

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Emission_Filter.ToString(), eFilterControlInfo.sRampLUT.ToString(), ref EmFilterInfo.sRampLUT))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Emission_Filter.ToString() + "->" + eFilterControlInfo.sRampLUT.ToString());
                return false;
            }

            if (!config_manager.GetAttributeValue(eFilterControlInfo.Emission_Filter.ToString(), eFilterControlInfo.dGearRatio.ToString(), ref EmFilterInfo.dGearRatio))
            {
                Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + eFilterControlInfo.Emission_Filter.ToString() + "->" + eFilterControlInfo.dGearRatio.ToString());
                return false;
            }

            // Read EM_Filter info
            m_EM_FilterTypeParameters = new FilterTypeParameters[EmFilterInfo.iNumberOfPositions];
            for (int iCount = 0; iCount < EmFilterInfo.iNumberOfPositions; iCount++)
            {
                // Element names are one-based: index 0 reads EM_Filter1, index 1 reads EM_Filter2.
                element = eFilterTypeParameters.EM_Filter.ToString() + Convert.ToString(iCount + 1);

                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Name.ToString(), ref m_EM_FilterTypeParameters[iCount].Name))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Name.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Alias.ToString(), ref m_EM_FilterTypeParameters[iCount].Alias))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Alias.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Position.ToString(), ref m_EM_FilterTypeParameters[iCount].Position))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Position.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Wavelength.ToString(), ref m_EM_FilterTypeParameters[iCount].Wavelength))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Wavelength.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Bandwidth.ToString(), ref m_EM_FilterTypeParameters[iCount].Bandwidth))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Bandwidth.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.Attenuation.ToString(), ref m_EM_FilterTypeParameters[iCount].Attenuation))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.Attenuation.ToString());
                    return false;
                }
                if (!config_manager.GetAttributeValue(element, eFilterTypeParameters.UserSelectable.ToString(), ref m_EM_FilterTypeParameters[iCount].UserSelectable))
                {
                    Logger.Log.AppendError(eAcqERROR.XML_FILE_ERROR, "Failed to retrieve " + element + "->" + eFilterTypeParameters.UserSelectable.ToString());
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Matches by exact double equality and returns "Name Alias" of the first matching filter,
        /// or an empty string when no wavelength matches exactly.
        /// </summary>
        public string GetEmFilterName(double dFilterWaveLength)
        {
            string emFilterName = "";

            for (int i = 0; i < m_EM_FilterTypeParameters.Length; i++)
            {
                if (dFilterWaveLength == m_EM_FilterTypeParameters[i].Wavelength)
                {
                    emFilterName = m_EM_FilterTypeParameters[i].Name + " " + m_EM_FilterTypeParameters[i].Alias;
                    return emFilterName;
                }
            }
            return emFilterName;
        }

        /// <summary>
        /// Like GetEmFilterName this matches wavelengths exactly, but it returns the array index
        /// rather than the Position field, and -1 when nothing matches.
        /// </summary>
        public int GetEmFilterIndex(double dFilterWaveLength)
        {
            int emFilterIndex = -1;
            for (int i = 0; i < m_EM_FilterTypeParameters.Length; i++)
            {
                if (dFilterWaveLength == m_EM_FilterTypeParameters[i].Wavelength)
                {
                    return i;
                }
            }
            return emFilterIndex;
        }
        #endregion // private method
    }
}

/*
 * Declares shared imaging types: image type indexes, filter descriptions, monitor input kinds,
 * excitation and emission filter positions, and the auto-exposure set and focus image type in
 * their own namespaces. Several enums give extra names to existing values. Such names compare
 * equal, and a switch cannot list two of them as separate cases because the constants would be
 * duplicates.
 */
using System.Xml.Serialization;
using Soap = System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using Pelmemex.VelnoRia.ErrorHandle;
using System.IO.Ports;

namespace Pelmemex.VelnoRia.Systems
{
    #region Normal Structure

    #region IMAGE_TYPE_STRUCT
    public enum eImageTypeIndex
    {
        Ambient_Fluorescein = 0,
        Ambient_Red,
        Dark,
        FAM,
        FAM_dim10X,
        ROX,
        ROX_dim10X,
        VIC,
        VIC_dim10X
    }
    #endregion

    #region FILTER_INFO_STRUCT
    /// <summary>
    /// Only -1, 4 and 5 are named, so default(eFilterType), which is 0, matches none of the
    /// members.
    /// </summary>
    public enum eFilterType
    {
        UNKNOWN_FILTER_TYPE = -1,
        EMISSION_FILTER = 4,
        EXCITATION_FILTER = 5,
    }

    /// <summary>
    /// A struct, so copying it, or an IMAGE_TYPE that holds two of them, copies every field, while
    /// the strings are still shared references.
    /// </summary>
    public struct FILTER_INFO
    {
        #region Member Variables
        public string FilterName;
        public string FilterAlien;
        public int FilterPosIdx;
        public eFilterType FilterType;
        public double ExposureTime;
        public double WaveLength;
        #endregion
    }
    #endregion

    /// <summary>
    /// Combines an excitation and an emission filter description under a single name.
    /// </summary>
    public struct IMAGE_TYPE
    {
        #region Member Variables
        public string ImageTypeName;
        public FILTER_INFO ExFilterInfo;
        public FILTER_INFO EmFilterInfo;
        #endregion
    }
    #endregion

    #region Monitor Inputs
    /// <summary>
    /// Since Current equals Voltage, Enum.ToString on the value 2 may yield either name.
    /// </summary>
    public enum MonitorInputType
    {
        Temperature = 0,
        Vacuum,
        Voltage,
        // The name the state machine (VelnoRiaControl) and the system XML use for a supply voltage input such as "24V".
        Current = Voltage
    }
    #endregion

    #region Filters
    /// <summary>
    /// The first ten names take 0 to 9. Each later alias is pinned to its value, so eExFilter_Pos4
    /// equals ROX_DIM10X_580_25_OD1, which is 3.
    /// </summary>
    public enum eExFilters
    {
        ROX_580_25 = 0,
        VIC_530_20,
        FAM_485_20,
        ROX_DIM10X_580_25_OD1,
        VIC_DIM10X_530_20_OD1,
        FAM_DIM10X_485_20_OD1,
        Filter7,
        Filter8,
        Filter9,
        Filter10,
        // The names the instrument forms (FormControlExcitationFilter) use for the same ten positions.
        eExFilter_ROX = ROX_580_25,
        eExFilter_VIC = VIC_530_20,
        eExFilter_FAM = FAM_485_20,
        eExFilter_Pos4 = ROX_DIM10X_580_25_OD1,
        eExFilter_Pos5 = VIC_DIM10X_530_20_OD1,
        eExFilter_Pos6 = FAM_DIM10X_485_20_OD1,
        eExFilter_Pos7 = Filter7,
        eExFilter_Pos8 = Filter8,
        eExFilter_Pos9 = Filter9,
        eExFilter_Pos10 = Filter10
    };

    /// <summary>
    /// Five positions, 0 to 4, with no aliases.
    /// </summary>
    public enum eEmFilters
    {
        ROX_645_75 = 0,
        VIC_570_30,
        FAM_525_25,
        Filter4,
        Filter5,
    };
    #endregion
}

namespace Pelmemex.VelnoRia.Systems.AutoExposure
{
    #region BMAutoExposure
    /// <summary>
    /// A struct, so storing it in the ArrayList boxes it, and each lookup hands back a copy.
    /// </summary>
    public struct AutoExposureSet
    {
        public string DyeName;
        public double dRecommendedExposureTime_1_InSec;
        public double dRecommendedExposureTime_2_InSec;
        public double dRecommendedExposureTime_3_InSec;
    }
    #endregion
}

namespace Pelmemex.VelnoRia.Systems.AutoFocus
{
    #region BMAutoFocus
    /// <summary>
    /// Four extra names share the two underlying values, 0 and 1.
    /// </summary>
    public enum eFocusImageType
    {
        CoarseFocusImage = 0,
        FineFocusImage,
        // The names the state machine's focus controls use.
        eCoarse = CoarseFocusImage,
        eFine = FineFocusImage,
        eFT_Coarse = CoarseFocusImage,
        eFT_Fine = FineFocusImage,
    }
    #endregion
}

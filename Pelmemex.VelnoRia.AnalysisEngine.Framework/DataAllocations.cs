/*
 * Maps a data-type name to a container class and back. VerifyDataType checks a name
 * case-insensitively against a fixed static list. CreateData builds the matching object from a
 * parameter list, labels it with strName and returns the result of its Init. IsDataObjectAvailable
 * casts an existing object back to its class by the same name and tests one slot for null. The
 * methods share no state beyond the name list, so a caller must give IsDataObjectAvailable the
 * same type string that was used to create the object. A few measure names change how CreateData
 * sizes an object: threshold and assay-range tables are made square, and the per-block target
 * count is reshaped.
 */
using System;
using System.Linq;
using System.Collections;

using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel;
using AnalysisDataType = Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public class DataAllocations
    {
        /// <summary>
        /// Used only for the case-insensitive check in VerifyDataType. Several names appear twice,
        /// and "2DString" is accepted by CreateData but is not in this list.
        /// </summary>
        static string[] m_strDataTypes = new string[] { "1D2DBool", "1D2DByte", "1D2DInt", "2D2DUshort",
            "2DDouble", "1D2DDouble", "2D2DDouble", "2D2DBoxData", "2DString", "1D2DString", "2DInt", "1DString", "1DDouble",
           "2DClusterModel", "1DInt", "2D2DTwoDyeBoxData", "2DCalibrationModel", "2DBool", "1D1DDouble", "1D1DInt", "1DString",
           "1DDouble", "1DInt", "1DByte", "1DBool", "1DMixtureModel"};

        /// <summary>
        /// Returns success on the first match, so duplicate entries are harmless. A null strName
        /// throws on the ToUpper call rather than returning an error code.
        /// </summary>
        public static eAnalysisERROR VerifyDataType(string strName)
        {
            for (int i = 0; i < m_strDataTypes.Length; i++)
            {
                // Both sides are upper-cased on every pass, so "2ddouble" matches "2DDouble".
                if (strName.ToUpper() == m_strDataTypes[i].ToUpper())
                {
                    return eAnalysisERROR.eSuccessful;
                }
            }

            // Reached only after every entry has been compared without a match.
            return eAnalysisERROR.eAnalysisDataTypeNotSupported;

        }


        /// <summary>
        /// An object that already exists is returned as is, without a new name or Init. Type names
        /// are matched case-sensitively here, unlike VerifyDataType.
        /// </summary>
        public static eAnalysisERROR CreateData(string strDataType, ref ZenrevioData_base obj, ArrayList pars, string strName)
        {
            // A non-null obj skips both the MeasureName assignment and Init, so an object created
            // earlier keeps its original name and contents.
            if (obj != null)
            {
                return eAnalysisERROR.eSuccessful;
            }
            else
            {
                // Each branch compares exact strings, and the first branch that matches decides
                // the class.
                if (strDataType == "1D2DBool")
                {
                    obj = new C1D2DBool(pars);
                }
                else if (strDataType == "1D2DByte")
                {
                    obj = new C1D2DByte(pars);
                }
                else if (strDataType == "1D2DInt")
                {
                    obj = new C1D2DInt(pars);
                }
                else if (strDataType == "2D2DUshort")
                {
                    obj = new C2D2DUshort(pars);
                }
                else if (strDataType == "2DDouble")
                {
                    // Threshold and assay-range tables are forced square at max(pars[0], pars[1]),
                    // for example 48 and 96 give 96x96.
                    if (string.Compare(strName, AnalysisDataLabelConstants.Ct2DThreshold, true) == 0 || string.Compare(strName, AnalysisDataLabelConstants.AssayRange2DLowerBound, true) == 0 || string.Compare(strName, AnalysisDataLabelConstants.AssayRange2DUpperBound, true) == 0)
                    {
                        ArrayList tmpPars = new ArrayList();
                        // pars[0] and pars[1] must be boxed ints, or the unboxing casts throw
                        // InvalidCastException.
                        int iMax = Math.Max((int)pars[0], (int)pars[1]);
                        tmpPars.Add(iMax);
                        tmpPars.Add(iMax);
                        obj = new C2DDouble(tmpPars);
                    }
                    else
                    {
                        // For any other measure name, the caller's pars are passed through
                        // unchanged.
                        obj = new C2DDouble(pars);
                    }
                }
                else if (strDataType == "1D2DDouble")
                {
                    obj = new C1D2DDouble(pars);
                }
                else if (strDataType == "2D2DDouble")
                {
                    obj = new C2D2DDouble(pars);
                }
                else if (strDataType == "2D2DBoxData")
                {
                    obj = new C2D2DBoxData(pars);
                }
                else if (strDataType == "2DString")
                {
                    obj = new C2DString(pars);
                }
                else if (strDataType == "1D2DString")
                {
                    obj = new C1D2DString(pars);
                }
                else if (strDataType == "2DInt")
                {
                    // Per-block target count is sized pars[3] by pars[4]*pars[5], so pars must
                    // hold at least six ints.
                    if (string.Compare(strName, AnalysisDataLabelConstants.TargetCountPerBlock, true) == 0)
                    {
                        ArrayList tmpPars = new ArrayList();
                        // Example: pars[3]=4, pars[4]=8 and pars[5]=12 give a 4 by 96 array.
                        tmpPars.Add((int)pars[3]);
                        tmpPars.Add((int)pars[4] * (int)pars[5]);
                        obj = new C2DInt(tmpPars);
                    }
                    else
                    {
                        obj = new C2DInt(pars);
                    }
                }
                else if (strDataType == "1DBool")
                {
                    obj = new C1DBool(pars);
                }
                else if (strDataType == "1DByte")
                {
                    obj = new C1DByte(pars);
                }
                else if (strDataType == "1DString")
                {
                    obj = new C1DString(pars);
                }
                else if (strDataType == "1DDouble")
                {
                    obj = new C1DDouble(pars);
                }
                else if (strDataType == "1DInt")
                {
                    obj = new C1DInt(pars);
                }
                else if (strDataType == "2DClusterModel")
                {
                    obj = new C2DClusterModel(pars);
                }
                else if (strDataType == "2D2DTwoDyeBoxData")
                {
                    obj = new C2D2DTwoDyeBoxData(pars);
                }
                else if (strDataType == "2DCalibrationModel")
                {
                    obj = new C2DCalibrationModel(pars);
                }
                else if (strDataType == "2DBool")
                {
                    obj = new C2DBool(pars);
                }
                else if (strDataType == "1D1DDouble")
                {
                    obj = new C1D1DDouble(pars);
                }
                else if (strDataType == "1D1DInt")
                {
                    obj = new C1D1DInt(pars);
                }
                else if (strDataType == "1DMixtureModel")
                {
                    obj = new C1DMixtureModel(pars);
                }
                else
                {
                    // An unknown name returns here, before MeasureName and Init run, and obj is
                    // left null.
                    return eAnalysisERROR.eAnalysisDataTypeNotSupported;
                }
            }
            // This runs only for objects built in this call. Init's error code becomes the
            // method's result, so a failed Init still leaves obj assigned.
            obj.MeasureName = strName;            
            return obj.Init();
        }


        /// <summary>
        /// Checks that slot ic (the second index for 2D containers, with the first fixed at 0) has
        /// been allocated. Types not listed always count as available.
        /// </summary>
        public static bool IsDataObjectAvailable(string strDataType, AnalysisDataType.ZenrevioData_base obj, int ic)
        {
            // Each branch casts obj to the class that CreateData builds for the same name. A
            // mismatched object throws InvalidCastException, and a null obj throws
            // NullReferenceException in any listed branch.
            if (strDataType == "1D2DBool")
            {
                // An ic outside the array's range throws IndexOutOfRangeException rather than
                // returning false.
                return ((C1D2DBool)obj).m_data[ic] != null;
            }
            else if (strDataType == "1D2DByte")
            {
                return ((C1D2DByte)obj).m_data[ic] != null;
            }
            else if (strDataType == "1D2DInt")
            {
                return ((C1D2DInt)obj).m_data[ic] != null;
            }
            else if (strDataType == "2D2DUshort")
            {
                // For the containers indexed by two numbers, only row 0 is inspected. A slot that
                // is filled in row 0 but empty in other rows still counts as available.
                return ((C2D2DUshort)obj).m_data[0, ic] != null;
            }
            else if (strDataType == "1D2DDouble")
            {
                return ((C1D2DDouble)obj).m_data[ic] != null;
            }
            else if (strDataType == "2D2DDouble")
            {
                return ((C2D2DDouble)obj).m_data[0, ic] != null;
            }
            else if (strDataType == "2D2DBoxData")
            {
                return ((C2D2DBoxData)obj).m_data[0, ic] != null;
            }
            else if (strDataType == "1D2DString")
            {
                return ((C1D2DString)obj).m_data[ic] != null;
            }
            else if (strDataType == "2DClusterModel")
            {
                // This type is read with a single index, like the 1D2D types, even though its name
                // starts with 2D.
                return ((C2DClusterModel)obj).m_data[ic] != null;
            }
            else if (strDataType == "2D2DTwoDyeBoxData")
            {
                // Like the other two-index containers, this checks only row 0.
                return ((C2D2DTwoDyeBoxData)obj).m_data[0, ic] != null;
            }
            else if (strDataType == "2DCalibrationModel")
            {
                return ((C2DCalibrationModel)obj).m_data[ic] != null;
            }
            else if (strDataType == "1D1DDouble")
            {
                return ((C1D1DDouble)obj).m_data[ic] != null;
            }
            else if (strDataType == "1D1DInt")
            {
                return ((C1D1DInt)obj).m_data[ic] != null;
            }
            else if (strDataType == "1DMixtureModel")
            {
                return ((C1DMixtureModel)obj).m_data[ic] != null;
            }
            else
            {
                // This covers the types whose data is allocated as a whole, such as "2DDouble",
                // "2DInt" and "1DDouble". For those the result is true without touching obj, even
                // when obj is null.
                return true;
            }
        }
    }
}

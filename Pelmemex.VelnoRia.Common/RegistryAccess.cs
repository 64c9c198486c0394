// The program's settings in the registry (Mono keeps them under ~/.mono/registry), written from
// its callers: per-user values under HKCU\Software\Pelmemex\<ApplicationKey>, machine values under
// HKLM\Software\Pelmemex\<ApplicationKey>.
using System;
using Microsoft.Win32;

namespace Pelmemex.VelnoRia.Common
{
    /// <summary>
    /// Keeps the program's settings as named text values under one subkey, which SubKey rebuilds
    /// from ApplicationKey on every access, so changing ApplicationKey moves all later reads and
    /// writes. Every read and write goes through the private Read and Write helpers. Each call
    /// opens the key, disposes it and turns any exception into a false return. Values are stored
    /// with ToString, so typed reads convert back from text. The LocalMachine pair works like the
    /// per-user methods but against the machine hive.
    /// </summary>
    public static class RegistryAccess
    {
        /// <summary>The application's key name under Software\Pelmemex.</summary>
        public static string ApplicationKey = "VelnoRia Data Collection";

        // Key names
        public const string LastDataCollectionProjectPath = "LastDataCollectionProjectPath";
        public const string LastCrashedProjectPath = "LastCrashedProjectPath";
        public const string LastCrashedChipRunFileName = "LastCrashedChipRunFileName";
        public const string LastLampFanFailure = "LastLampFanFailure";
        public const string LastUseBarcodeAsChipRunName = "LastUseBarcodeAsChipRunName";
        public const string ExportRnDData = "ExportRnDData";
        public const string ExportCommandDirectory = "ExportCommandDirectory";
        public const string FlexArrayUsageTrackingFileName = "FlexArrayUsageTrackingFileName";
        public const string MaxCalibrationTemperature = "MaxCalibrationTemperature";
        public const string ForcePCRCompensation = "ForcePCRCompensation";
        public const string HDSystem = "HDSystem";
        public const string SaveCalImages = "SaveCalImages";
        public const string SpecialFileProcess = "SpecialFileProcess";

        public enum DataExportKeys
        {
            UserDefined, UserExportPath, ExportComments, ExportSRPlateInfo, ExportSRInletToPlateMappings,
            ExportMarkUserPassFail, ExportFailForLowQuality, ExportReagentReferenceCount,
            ExportAllAnalysisParameters, ExportHetRatio,
        }

        public enum AnalysisParamterKeys
        {
            AnalysisParamter_QualityThreshold, AnalysisParamter_BaseLineCorrectionType,
            AnalysisParamter_CtThresholdCalculationType, AnalysisParamter_CNVThresholdValue,
            AnalysisParamter_GTClusterMethod, AnalysisParamter_CtTargetHitValue, AnalysisParamter_CtMaximumValue,
            AnalysisParamter_QualityScoreThreshold, AnalysisParamter_RatioThesholdType,
            AnalysisParamter_MCA_TmCalcType, AnalysisParamter_MCA_TmInfluenceValue,
            QualityFactor, TargetCalibrationRefCycleNum, NormalityCalibrationRefCycleNum, NormalizationMultiplier,
            ExclusionDistance, ExpectedChamberAreaMin, ExpectedChamberAreaMax, EndPointQualityFactor,
            EndPointRefCycleNum, MCAExclusionDistance, MCACallerScore, CheckPassiveReferenceUniformity,
        }

        public enum GenotypingAnnotationKeys
        {
            ShowSampleID,
        }

        static string SubKey => @"Software\Pelmemex\" + ApplicationKey;

        /// <summary>
        /// Returns false, with value null, both when the subkey is absent (OpenSubKey gives null,
        /// so key?. yields null) and when the value name is absent.
        /// </summary>
        static bool Read(RegistryKey root, string name, out string value)
        {
            // The out parameter must be set before the catch path can return.
            value = null;
            try
            {
                using (RegistryKey key = root.OpenSubKey(SubKey))
                {
                    object o = key?.GetValue(name);
                    if (o == null)
                        return false;
                    // A value of any registry type comes back as its text, e.g. a stored DWORD 5
                    // reads as "5".
                    value = o.ToString();
                    return true;
                }
            }
            catch (Exception)
            {
                // Denied access and other failures read as "not there", so callers cannot tell
                // them from a missing value.
                return false;
            }
        }

        static bool Write(RegistryKey root, string name, object value)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so the first SetValue needs no prior
                // setup.
                using (RegistryKey key = root.CreateSubKey(SubKey))
                {
                    // Null is stored as an empty string; a later GetValue then returns true with
                    // "".
                    key.SetValue(name, value == null ? "" : value.ToString());
                    return true;
                }
            }
            catch (Exception)
            {
                // For example, writing under LocalMachine without rights returns false instead of
                // throwing.
                return false;
            }
        }

        /// <summary>Reads a user value; false when it is not there.</summary>
        public static bool GetValue(string name, out string value) => Read(Registry.CurrentUser, name, out value);

        /// <summary>
        /// Reads a user value as T (e.g. string, or bool written as True/False); the variable keeps
        /// its value when it is not there or does not convert. (Generic, as it stands beside the
        /// out-string overload.)
        /// </summary>
        public static bool GetValue<T>(string name, ref T value)
        {
            // On false the ref variable is left untouched, so the caller's initial value acts as
            // the default.
            if (!Read(Registry.CurrentUser, name, out string s))
                return false;
            try
            {
                // The conversion uses the invariant culture, e.g. "True" gives true for bool and
                // "2.5" gives 2.5 for double.
                value = (T)Convert.ChangeType(s, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                // Text that does not convert, e.g. "" read as int, returns false and leaves the
                // variable unchanged.
                return false;
            }
        }

        public static bool SetValue(string name, object value) => Write(Registry.CurrentUser, name, value);

        /// <summary>True when the user value reads "True" (any case).</summary>
        public static bool IsValueTrue(string name) =>
            GetValue(name, out string s) && string.Equals(s, "True", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Only text is read here, and value keeps its old contents when this returns false.
        /// </summary>
        public static bool GetLocalMachineValue(string name, ref string value)
        {
            if (!Read(Registry.LocalMachine, name, out string s))
                return false;
            value = s;
            return true;
        }

        public static bool SetLocalMachineValue(string name, object value) => Write(Registry.LocalMachine, name, value);
    }
}

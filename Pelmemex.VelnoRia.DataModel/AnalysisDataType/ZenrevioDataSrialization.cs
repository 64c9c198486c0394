using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.DataModel.AnalysisDataType
{
    /// <summary>Binary files of analysis results (ChipRun.Processed.bin and its kin).</summary>
    public static class ZenrevioDataSrialization
    {
        /// <summary>Reads the object saved in the file; CANNOT_OPEN_FILE when it is missing or unreadable.</summary>
        public static eAnalysisERROR Read<T>(string fileName, ref T output) where T : class
        {
            if (!File.Exists(fileName))
            {
                return eAnalysisERROR.CANNOT_OPEN_FILE;
            }
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    output = (T)new BinaryFormatter().Deserialize(stream);
                }
                return eAnalysisERROR.eNOERROR;
            }
            catch (Exception)
            {
                return eAnalysisERROR.CANNOT_OPEN_FILE;
            }
        }

        /// <summary>Saves the object, replacing the file; with backup, a former file is kept as .bak.</summary>
        public static eAnalysisERROR Write<T>(string fileName, T data, bool backup)
        {
            if (backup && File.Exists(fileName))
            {
                File.Copy(fileName, fileName + ".bak", true);
            }
            using (FileStream stream = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(stream, data);
            }
            return eAnalysisERROR.eNOERROR;
        }
    }
}

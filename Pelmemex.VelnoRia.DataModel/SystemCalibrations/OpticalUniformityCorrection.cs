/*
 * Builds per-dye gain calibrations from a chip run's images, and stores and reloads calibration
 * objects as binary-serialized files. GetChipCalibrationBySubArrayScan makes a chip calibration
 * from the run directory and images. GetSystemCalibration then looks up chip calibrations by
 * barcode and dye wavelengths, and uses them to make one system calibration for the passive
 * reference and for each reporter dye, in that order. SaveCals and OpenCals write and read the
 * files. GetMySystemDB reads a run's copy placed by CopySystemCalsToChipRun and rejects it when
 * its SystemID differs.
 */
namespace Pelmemex.VelnoRia.DataModel.SystemCalibrations
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
    using Pelmemex.VelnoRia.DataModel.Images;
    using DotNetMatrix;
    using Microsoft.Win32;
    using Pelmemex.VelnoRia.Common;

    public class OpticalUniformityCorrection
    {
        /// <summary>
        /// Only the first probe type's reporter dye is calibrated. The method returns null at the
        /// first failed step, and on success stamps the result with the run's system ID, start time
        /// and barcode.
        /// </summary>
        public GainAtColor GetChipCalibrationBySubArrayScan( ChipRun objChipRun,  C2D2DBoxData cData )
        {
            string Barcode = objChipRun.Barcode;
            string ChipRunDirName = Path.GetDirectoryName(objChipRun.Filename);
            Dye FluorescentDye = objChipRun.probeTypeArray[0].ReporterDye;
            ArrayList imageList = objChipRun.ImageDataArrayList;

            ChipCalibration chipCall = new ChipCalibration();
            if (false == chipCall.Init(ChipRunDirName))
            {
                // Failed to obtain Chip Cal
                return null;
            }

            // The scan-system gains are an input to the chip calibration below, so this step must
            // run first.
            GainAtColor elementGainAtSub = chipCall.GetScanSystemCals(FluorescentDye, cData, imageList);
            if (elementGainAtSub == null)
            {
                // Failed to obtain Scan System Cal 
                return null;
            }

            GainAtColor chipGainAtSub = chipCall.GetChipCalibration(FluorescentDye, cData, imageList, elementGainAtSub );
            if (chipGainAtSub == null)
            {
                // Failed to obtain Chip Cal
                return null;
            }

            chipGainAtSub.SystemID = objChipRun.SystemID;
            chipGainAtSub.AcqTime = objChipRun.StartTime;
            chipGainAtSub.Barcode = objChipRun.Barcode;

            return chipGainAtSub;
        }

        public List<GainAtColor> GetSystemCalibration(
            ChipRun objChipRun, C2D2DBoxData cData, List<GainAtColor> lChipCals)
        {

            // Returns null as soon as any dye fails, dropping the calibrations already collected
            // in this list.
            List<GainAtColor> lSysCals = new List<GainAtColor>();
            string Barcode = objChipRun.Barcode;
            string ChipRunDirName = Path.GetDirectoryName(objChipRun.Filename);
            ArrayList imageList = objChipRun.ImageDataArrayList;
            SystemCalibration sysCall = new SystemCalibration();

            // Images are taken as grouped into sets of nColor per motor position. For example, 2
            // probe types give nColor 3, and 30 images give 10 positions. Integer division drops
            // any leftover images.
            int nColor = objChipRun.probeTypeArray.Length + 1;     // Passive Ref + number of assay dye
            int nMotorPosition = objChipRun.ImageDataArrayList.Count / nColor;    // Number of Motor Movements

            int numCalChambersX = objChipRun.chipDefinition.sampleContainer.iNumberOfWells;
            int numCalChambersY = objChipRun.chipDefinition.reagentContainer.iNumberOfWells;

            // Divides the chamber size by the camera's pixel resolution, so the chamber size is
            // given in pixels.
            double ChamberSize_X = objChipRun.chipDefinition.CamberInformation.ChamberSize.dX / objChipRun.CCDCamera.PixelResolution.X;
            double ChamberSize_Y = objChipRun.chipDefinition.CamberInformation.ChamberSize.dY / objChipRun.CCDCamera.PixelResolution.Y;

            // With MatrixColumn mapping, the X and Y chamber counts swap between the reagent and
            // sample containers.
            if (objChipRun.GetReagentMappingMethod() == ChipDefinition.ChamberInfo.eMappingMethod.MatrixColumn)
            {
                numCalChambersX = objChipRun.chipDefinition.reagentContainer.iNumberOfWells;
                numCalChambersY =  objChipRun.chipDefinition.sampleContainer.iNumberOfWells;
            }
            // Beccause the direction of motor VS. Array of wells image, all is reversed.

            GainAtColor chipCal = GetMatchingGAC(objChipRun.PassiveReferenceDye, Barcode, lChipCals);
            if (chipCal == null)
                return null;

            // Color index 0 is the passive reference. This matches the nColor count, which adds
            // one to the number of probe types.
            GainAtColor syscalW = sysCall.GetSystemCalibration(
                objChipRun.PassiveReferenceDye, cData, 0, nColor, nMotorPosition,
                numCalChambersX, numCalChambersY, ChamberSize_X, ChamberSize_Y, imageList, chipCal
                );

            if (syscalW == null)
            {
                return null;
            }

            syscalW.SystemID = objChipRun.SystemID;
            syscalW.AcqTime = objChipRun.StartTime;
            syscalW.Barcode = objChipRun.Barcode;

            lSysCals.Add(syscalW);

            // Reporter dyes take color indexes 1 to n, following probeTypeArray order, so the
            // output list order is passive reference first, then each probe type.
            int k = 1;
            foreach (ProbeType probeType in objChipRun.probeTypeArray)
            {
                chipCal = GetMatchingGAC(probeType.ReporterDye, Barcode, lChipCals);
                if (chipCal == null)
                    return null;

                GainAtColor syscalF = sysCall.GetSystemCalibration(
                    probeType.ReporterDye, cData, k, nColor, nMotorPosition,
                     numCalChambersX, numCalChambersY, ChamberSize_X, ChamberSize_Y, imageList, chipCal
                    );

                if (syscalF == null)
                {
                    return null;
                }

                syscalF.SystemID = objChipRun.SystemID;
                syscalF.AcqTime = objChipRun.StartTime;
                syscalF.Barcode = objChipRun.Barcode;

                lSysCals.Add(syscalF);

                k++;
            }
            return lSysCals;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Only SerializationException is turned into a
        /// false result. Other exceptions from Serialize still close the stream in finally and then
        /// propagate, and an exception from opening the file is thrown before the try block.
        /// </summary>
        public static bool SaveCals(string filename, object l_cals)
        {
            FileStream sw = new FileStream(filename, FileMode.Create );

            BinaryFormatter bf = new BinaryFormatter();
            bool status = true;
            try
            {
                bf.Serialize(sw, l_cals);
            }
            catch (SerializationException se)
            {
                System.Console.WriteLine("Failed to serialize. Reason: " + se.Message);
                status = false;
            }
            finally
            {
                sw.Close();
            }
            return status;
        }

        /// <summary>
        /// Returns null when the file does not exist, cannot be opened, or fails to deserialize
        /// with a SerializationException. Otherwise it returns the object read, which callers cast
        /// to the type they expect.
        /// </summary>
        public static object OpenCals(string filename)
        {
            object l_cals = null;

            FileStream sw = null;
            try
            {
                // Any exception while opening is swallowed and treated the same as a missing file.
                if (File.Exists(filename))
                {
                    sw = new FileStream(filename, FileMode.Open, FileAccess.Read);
                }
            }
            catch
            {
                sw = null;
            }

            if (sw == null)
            {
                return null;
            }

            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The binder is given the types a calibration file is expected to hold: the
                // database, the gain list and its elements, dyes and rectangles.
                bf.Binder = new AdmittedTypesBinder(typeof(SystemCalibrationDB), typeof(List<GainAtColor>), typeof(GainAtColor), typeof(Dye), typeof(System.Drawing.Rectangle));
                l_cals = bf.Deserialize(sw);
            }
            catch (SerializationException se)
            {
                System.Console.WriteLine("Failed to deserialize. Reason: " + se.Message);
                l_cals = null;
            }
            finally
            {
                sw.Close();
            }

            return l_cals;
        }

        /// <summary>
        /// Copies the file named "&lt;system_id&gt;.scfdb" from the configuration prefix path into
        /// the run's Data folder, overwriting any existing copy. Nothing happens if the source file
        /// or the Data folder is missing, and exceptions are rethrown to the caller.
        /// </summary>
        public static void CopySystemCalsToChipRun(string system_id, string chiprun_dirname)
        {
            string originalFile = Path.Combine(XML_FILE_PATH.ConfigPrefixPath, system_id) + ".scfdb";
            try
            {
                if (File.Exists(originalFile))
                {
                    string dataDirname = Path.Combine(chiprun_dirname, "Data");
                    if (Directory.Exists(dataDirname))
                    {
                        string targetFile = Path.Combine(dataDirname, system_id) + ".scfdb";
                        File.Copy(originalFile, targetFile, true);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the same path that CopySystemCalsToChipRun writes. Returns null for an empty
        /// system ID, a file that is missing or unreadable, content that is not a
        /// SystemCalibrationDB, or a database whose SystemID does not match.
        /// </summary>
        public static SystemCalibrationDB GetMySystemDB(string chipRunPath, string systemID)
        {
            if (string.IsNullOrEmpty(systemID))
            {
                return null;
            }
            string filename = Path.Combine(Path.Combine(chipRunPath, "Data"), systemID) + ".scfdb";
            SystemCalibrationDB list = OpenCals(filename) as SystemCalibrationDB;
            if (list != null && list.SystemID != systemID)
            {
                list = null;
                return null;
            }
            return list;
        }

        /// <summary>
        /// Returns the first entry in list order whose barcode matches and whose emission and
        /// excitation wavelengths equal the ones the entry reports for dye d. Returns null when
        /// nothing matches or the list is empty.
        /// </summary>
        private GainAtColor GetMatchingGAC(Dye d, string barcode, List<GainAtColor> l_gac)
        {
            foreach (GainAtColor g in l_gac)
            {
                if (g.Barcode == barcode &&
                    g.EmWaveLength == g.GetDyeEmWaveLength(d) &&
                    g.ExWaveLength == g.GetDyeExWaveLength(d))
                {
                    return g;
                }
            }
            return null;
        }
    };
}

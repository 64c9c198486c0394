using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel.Images;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// Sample and reagent definitions loaded into a chip run from files (the command-line
    /// annotation), and its end-point copy. The files are text, one line per row, fields split by
    /// the CSV delimiter the program's CSV exports use (Utilities.CSVDelimitor()):
    /// - a definition file (.plt plate definition, or .csv) holds one row per position, in order:
    ///   a sample row is its name; a reagent row is the mix name followed by reagent name and probe
    ///   type name pairs. Without a dispense mapping, position N feeds inlet N.
    /// - a dispense mapping (.dsp, .cdsp) holds rows "inlet, position" (both 1 based): the inlet
    ///   gets the definition at that position; inlets no row names get an empty one.
    /// </summary>
    public partial class ChipRun
    {
        /// <summary>Loads the samples of a plate definition file; false when it can't be read.</summary>
        public bool LoadSampleContainer(string fileName)
        {
            return LoadSamples(fileName, eContainerType.ePlateContainer);
        }

        /// <summary>Loads the samples, by inlet, of a .csv definition; false when it can't be read.</summary>
        public bool LoadSampleContainerFromCSV(string fileName)
        {
            return LoadSamples(fileName, eContainerType.eChipContainer);
        }

        /// <summary>Loads the reagent mixes of a plate definition file; false when it can't be read.</summary>
        public bool LoadReagentContainer(string fileName)
        {
            return LoadReagents(fileName, eContainerType.ePlateContainer);
        }

        /// <summary>Loads the reagent mixes, by inlet, of a .csv definition; false when it can't be read.</summary>
        public bool LoadReagentContainerFromCSV(string fileName)
        {
            return LoadReagents(fileName, eContainerType.eChipContainer);
        }

        /// <summary>Puts the loaded samples in the inlets a dispense mapping names; false for an unreadable or wrong mapping.</summary>
        public bool LoadSampleDispenseMapping(string fileName)
        {
            return Dispense(sampleContainer.Samples, fileName);
        }

        /// <summary>Puts the loaded reagent mixes in the inlets a dispense mapping names; false for an unreadable or wrong mapping.</summary>
        public bool LoadReagentDispenseMapping(string fileName)
        {
            return Dispense(reagentContainer.ReagentMixes, fileName);
        }

        /// <summary>
        /// Writes an end-point copy of this run into a folder: its ChipRun.bml holds only the
        /// images of one capture (DataIndex captureIndex; -1 for the last capture), whose files,
        /// and the run's system calibrations, are copied from this run's Data folder to the new
        /// one. This run is left as it is. False, with szMessage, when the files can't be written.
        /// </summary>
        public bool ConvertToEndPoint(string outputDirectoryName, ref string szMessage, int captureIndex)
        {
            if (captureIndex < 0)
            {
                foreach (ImageBase image in ImageDataArrayList)
                {
                    captureIndex = Math.Max(captureIndex, image.DataIndex);
                }
            }
            ChipRun endPoint;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                stream.Position = 0;
                endPoint = (ChipRun)formatter.Deserialize(stream);
            }
            string sourceData = Path.Combine(Path.GetDirectoryName(Filename), "Data");
            string targetData = Path.Combine(outputDirectoryName, "Data");
            try
            {
                Directory.CreateDirectory(targetData);
                ArrayList images = endPoint.ImageDataArrayList;
                endPoint.ImageDataArrayList = new ArrayList();
                foreach (ImageBase image in images)
                {
                    if (image.DataIndex == captureIndex)
                    {
                        File.Copy(Path.Combine(sourceData, image.FileName), Path.Combine(targetData, image.FileName), true);
                        endPoint.ImageDataArrayList.Add(image);
                    }
                }
                string calibrations = Path.Combine(sourceData, SystemID + ".scfdb");
                if (File.Exists(calibrations))
                {
                    File.Copy(calibrations, Path.Combine(targetData, SystemID + ".scfdb"), true);
                }
                endPoint.DataPath = targetData;
                SaveAs(endPoint, Path.Combine(outputDirectoryName, DATA_FILE_PATH.ChipRunFileNameWithoutPath));
                endPoint.CloseFile();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                szMessage = e.Message;
                return false;
            }
            return true;
        }

        private static string[][] ReadRows(string fileName)
        {
            try
            {
                return Array.ConvertAll(File.ReadAllLines(fileName), line => Array.ConvertAll(line.Split(new[] { Utilities.CSVDelimitor() }, StringSplitOptions.None), field => field.Trim()));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        private bool LoadSamples(string fileName, eContainerType containerType)
        {
            string[][] rows = ReadRows(fileName);
            if (rows == null)
            {
                return false;
            }
            sampleContainer = new SampleContainer { ContainerType = containerType };
            foreach (string[] row in rows)
            {
                sampleContainer.Samples.Add(new Sample { Name = row[0] });
            }
            UpdatePassiveReferenceInSampleContainer();
            return true;
        }

        private bool LoadReagents(string fileName, eContainerType containerType)
        {
            string[][] rows = ReadRows(fileName);
            if (rows == null)
            {
                return false;
            }
            reagentContainer = new ReagentContainer { ContainerType = containerType };
            foreach (string[] row in rows)
            {
                Reagent[] reagents = new Reagent[(row.Length - 1) / 2];
                for (int i = 0; i < reagents.Length; i++)
                {
                    reagents[i] = new Reagent { Name = row[2 * i + 1], ProbeTypeName = row[2 * i + 2] };
                }
                reagentContainer.ReagentMixes.Add(new ReagentMix { Name = row[0], ReagentArray = reagents });
            }
            UpdateProbeTypesInReagentContainer();
            return true;
        }

        private static bool Dispense<T>(List<T> definitions, string fileName) where T : new()
        {
            string[][] rows = ReadRows(fileName);
            if (rows == null)
            {
                return false;
            }
            List<T> byInlet = new List<T>();
            foreach (string[] row in rows)
            {
                int inlet, position;
                if (row.Length < 2 || !int.TryParse(row[0], out inlet) || !int.TryParse(row[1], out position)
                    || inlet < 1 || position < 1 || position > definitions.Count)
                {
                    return false;
                }
                while (byInlet.Count < inlet)
                {
                    byInlet.Add(new T());
                }
                byInlet[inlet - 1] = definitions[position - 1];
            }
            definitions.Clear();
            definitions.AddRange(byInlet);
            return true;
        }
    }
}

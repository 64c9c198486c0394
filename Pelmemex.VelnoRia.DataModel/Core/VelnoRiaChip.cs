using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.DataModel.AcquisitionDataType
{
    /// <summary>
    /// A chip definition as stored in the chip-definitions folder: one XML file per chip type,
    /// root element VelnoRiaChipDefinition, the fields of ChipDefinition as elements.
    /// </summary>
    [Serializable]
    public class VelnoRiaChipDefinition : ChipDefinition
    {
    }

    /// <summary>
    /// The chip definitions known to the instrument, loaded from XML_FILE_PATH.ChipDefinitionsPath,
    /// and the one currently selected.
    /// </summary>
    public class VelnoRiaChip
    {
        private static List<VelnoRiaChipDefinition> chipDefinitions = new List<VelnoRiaChipDefinition>();

        public static int CurrentSelectedChipIndex;

        public static int NumOfChips
        {
            get { return chipDefinitions.Count; }
        }

        public static VelnoRiaChipDefinition CurrestSelectedChip
        {
            get
            {
                if (CurrentSelectedChipIndex < 0 || CurrentSelectedChipIndex >= chipDefinitions.Count)
                {
                    return null;
                }
                return chipDefinitions[CurrentSelectedChipIndex];
            }
        }

        /// <summary>The definition whose Type or Name is the given one, or null.</summary>
        public static VelnoRiaChipDefinition GetChipDef(string name)
        {
            return chipDefinitions.Find(d => d.Type == name) ?? chipDefinitions.Find(d => d.Name == name);
        }

        /// <summary>
        /// Reads every *.xml file of the chip-definitions folder, in name order; files that are not
        /// chip definitions are skipped. False when no definition could be loaded.
        /// </summary>
        public bool RetrieveChipDefinitions()
        {
            List<VelnoRiaChipDefinition> list = new List<VelnoRiaChipDefinition>();
            string folder = XML_FILE_PATH.ChipDefinitionsPath;
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*.xml");
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                XmlSerializer serializer = new XmlSerializer(typeof(VelnoRiaChipDefinition));
                foreach (string file in files)
                {
                    try
                    {
                        using (FileStream stream = File.OpenRead(file))
                        {
                            list.Add((VelnoRiaChipDefinition)serializer.Deserialize(stream));
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
            chipDefinitions = list;
            CurrentSelectedChipIndex = 0;
            return list.Count > 0;
        }
    }
}

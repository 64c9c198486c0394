using System;
using System.IO;
using System.Xml.Serialization;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// A project setting (.crs file, plain XML) offered on the start page: the folder new chip
    /// runs go to by default. None stands for "no project setting".
    /// </summary>
    [Serializable]
    public class ProjectSetting
    {
        public static readonly ProjectSetting None = new ProjectSetting { Name = "None" };

        /// <summary>Default folder of the project's chip runs.</summary>
        public string Path;
        [XmlIgnore]
        public string Name;
        /// <summary>The .crs file the setting was read from.</summary>
        [XmlIgnore]
        public string SettingPath;

        /// <summary>Reads a .crs file; throws when it is missing or not a project setting.</summary>
        public static ProjectSetting Open(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                ProjectSetting setting = (ProjectSetting)new XmlSerializer(typeof(ProjectSetting)).Deserialize(stream);
                setting.SettingPath = fileName;
                setting.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                return setting;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

// The one class of this TCInstrument folder in the build, in the namespace of the thermocycler classes
// that call it (FunctionalControls.Thermocycler and VelnoRiaDataCollection); the rest of TCInstrument is an older copy of those classes.
namespace FunctionalControls.Thermocycler
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// XML file helpers; every read or write creates a new XmlSerializer for the type involved.
    /// </summary>
    public class Storage
    {
        public static object LoadXml(Type objType, string path)
        {
            XmlSerializer ser = new XmlSerializer(objType);
            object obj;
            using (FileStream stream = File.OpenRead(path))
            {
                obj = ser.Deserialize(stream);
            }

            return obj;
        }

        public static T LoadXml<T>(string path)
        {
            XmlSerializer s = new XmlSerializer(typeof (T));
            object obj;
            using (FileStream stream = File.OpenRead(path))
            {
                obj = s.Deserialize(stream);
            }

            return (T) obj;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so a serialisation failure partway through
        /// leaves a partial file behind.
        /// </summary>
        public static void SaveXml(object o, string path)
        {
            XmlSerializer ser = new XmlSerializer(o.GetType());
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(stream, o);
            }
        }
    }
}

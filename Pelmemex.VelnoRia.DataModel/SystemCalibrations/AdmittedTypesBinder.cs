using System;
using System.Runtime.Serialization;

namespace Pelmemex.VelnoRia.DataModel.SystemCalibrations
{
    /// <summary>
    /// Binds only the given types when a binary file or blob is read; any other type in it throws
    /// a SerializationException before an object of it is made.
    /// </summary>
    public class AdmittedTypesBinder : SerializationBinder
    {
        private readonly Type[] admitted;

        public AdmittedTypesBinder(params Type[] admitted)
        {
            this.admitted = admitted;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            if (Array.IndexOf(admitted, type) < 0)
            {
                throw new SerializationException("Type not admitted: " + typeName);
            }
            return type;
        }
    }
}

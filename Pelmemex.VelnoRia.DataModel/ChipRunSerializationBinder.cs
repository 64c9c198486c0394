/*
 * Redirects type names met while deserializing chip run data. Three names under the DataModel
 * namespace are matched case-insensitively and bound to ParameterCollection, Parameter and the
 * clustering algorithm's Range type. Every other name is resolved from its own assembly-qualified
 * form.
 */
using Pelmemex.VelnoRia.Common;
using System.Runtime.Serialization;
using Range = Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm.Range;

namespace Pelmemex.VelnoRia.DataModel
{
    public class ChipRunSerializationBinder : SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (typeName.ToUpper() == "Pelmemex.VelnoRia.DataModel.ParameterCollection".ToUpper())
            {
                return typeof(ParameterCollection);
            }

            if (typeName.ToUpper() == "Pelmemex.VelnoRia.DataModel.Range".ToUpper())
            {
                return typeof(Range);
            }

            if (typeName.ToUpper() == "Pelmemex.VelnoRia.DataModel.Parameter".ToUpper())
            {
                return typeof(Parameter);
            }

            // Type.GetType returns null when the combined name cannot be resolved.
            return System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
        }
    }
}

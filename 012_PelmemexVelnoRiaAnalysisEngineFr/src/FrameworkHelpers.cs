using System.Collections.Generic;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>Names of data objects of the pipeline definition that get special shapes or handling.</summary>
    public static class AnalysisDataLabelConstants
    {
        public const string Ct2DThreshold = "Ct2DThreshold";
        public const string AssayRange2DLowerBound = "AssayRange2DLowerBound";
        public const string AssayRange2DUpperBound = "AssayRange2DUpperBound";
        public const string TargetCountPerBlock = "TargetCountPerBlock";
    }

    /// <summary>Names of chip-run properties the analysis reads.</summary>
    public static class AnalysisPropertyLabelConstants
    {
    }

    /// <summary>A dictionary that gives its keys back in the order they were added.</summary>
    public class OrderedDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> m_values = new Dictionary<TKey, TValue>();
        private readonly List<TKey> m_keys = new List<TKey>();

        public void Add(TKey key, TValue value)
        {
            m_values.Add(key, value);
            m_keys.Add(key);
        }

        public bool ContainsKey(TKey key)
        {
            return m_values.ContainsKey(key);
        }

        public TValue this[TKey key]
        {
            get { return m_values[key]; }
            set
            {
                if (!m_values.ContainsKey(key)) m_keys.Add(key);
                m_values[key] = value;
            }
        }

        public IList<TKey> Keys { get { return m_keys.AsReadOnly(); } }

        public int Count { get { return m_keys.Count; } }
    }
}

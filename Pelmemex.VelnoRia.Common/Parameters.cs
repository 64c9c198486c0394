// Analysis parameters kept with a chip run (analysis engine, data model, module management),
// written from their callers. A
// parameter has a value (the low end when it is a range), an optional maximum and divide value,
// selection values, a value range and named sub-parameters ("<probe>::<inlet>").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Range = Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm.Range;

namespace Pelmemex.VelnoRia.Common
{
    /// <summary>Names of the analysis parameters callers look up.</summary>
    public enum BaseParameters
    {
        AutoCallOnlyResultsArray, CNVddCtClusteringAlgorithm, COOLED_TEMPERATURE_RANGES, CallerScoreThreshold,
        ClusteringMethod, ExclusionDistance, ExpectedChamberAreaRange, FPRUNSELASSAYSFORANALYSISEXCLUDED,
        GenotypingSampleQCMethod, INLET__nMCA_ERROR_Threshhold, MCAExclusionDistance,
        MELTING_CURVE_BASED__INLET_RANGES, NORMALIZATION_METHOD, NormMultiplier, NormRefCycleNumber,
        QFThreshold, RP_DirtyAssays, RS_GlobalNTC, RS_NTCNormalization, RefCycleNumber, RippingRanges,
        SNPAssayCyclesToUse, SNPBestCycle, SNPSelectBestCycle, SelectedAttributeValueArray,
        UseSeparateRippingParameters,
    }

    /// <summary>Something that keeps analysis parameters (the chip run).</summary>
    public interface IParameterStore
    {
        ParameterCollection Params { get; set; }
    }

    [Serializable]
    public class Parameter
    {
        readonly ParameterCollection subParameters = new ParameterCollection();

        public Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public object Value { get; set; }
        /// <summary>The low end of a range parameter: the same as Value.</summary>
        public object MinValue { get => Value; set => Value = value; }
        public object MaxValue { get; set; }
        public object DefaultValue { get; set; }
        public object DivideValue { get; set; }
        public ArrayList SelectionValues { get; set; }
        public Range ValueRange { get; set; }
        public bool NeedsInitialization { get; set; }

        public bool ValueValid => Value != null;
        public bool MaxValueValid => MaxValue != null;
        /// <summary>The value, or the default value while no value is set.</summary>
        public int IntValue => Convert.ToInt32(Value ?? DefaultValue, CultureInfo.InvariantCulture);
        public double DoubleValue => Convert.ToDouble(Value ?? DefaultValue, CultureInfo.InvariantCulture);
        public double MinDoubleValue => DoubleValue;
        public double MaxDoubleValue => Convert.ToDouble(MaxValue, CultureInfo.InvariantCulture);
        public double DivideDoubleValue => Convert.ToDouble(DivideValue, CultureInfo.InvariantCulture);

        /// <summary>The sub-parameter of that name, or null.</summary>
        public Parameter this[string name] => subParameters[name];

        /// <summary>Takes over the values and sub-parameters of another parameter of the same name.</summary>
        public void Update(Parameter other)
        {
            Value = other.Value;
            MaxValue = other.MaxValue;
            DefaultValue = other.DefaultValue;
            DivideValue = other.DivideValue;
            SelectionValues = other.SelectionValues;
            ValueRange = other.ValueRange;
            NeedsInitialization = other.NeedsInitialization;
            foreach (Parameter sub in other.subParameters)
            {
                if (subParameters[sub.Name] == null)
                    subParameters.Add(sub);
                else
                    subParameters[sub.Name].Update(sub);
            }
        }

        internal void AddSubParameter(Parameter sub) => subParameters.Add(sub);
    }

    /// <summary>Parameters by name (case ignored); a missing name gives null.</summary>
    [Serializable]
    public class ParameterCollection : IEnumerable
    {
        readonly List<Parameter> items = new List<Parameter>();

        public Parameter this[string name] =>
            items.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public Parameter this[BaseParameters name] => this[name.ToString()];

        /// <summary>Adds the parameter, replacing one of the same name.</summary>
        public void Add(Parameter parameter)
        {
            items.RemoveAll(p => string.Equals(p.Name, parameter.Name, StringComparison.OrdinalIgnoreCase));
            items.Add(parameter);
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();

        /// <summary>
        /// Reads the parameters of an analysis configuration file: every &lt;Parameter Name=".."
        /// Value=".." MaxValue=".." DefaultValue=".." DivideValue=".." NeedsInitialization=".."&gt;
        /// element not inside another one, with nested &lt;Parameter&gt; sub-parameters and
        /// &lt;SelectionValue&gt; children. Null when the file is missing or not XML.
        /// </summary>
        public static ParameterCollection ReadXmlFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (XmlException)
            {
                return null;
            }
            ParameterCollection result = new ParameterCollection();
            foreach (XmlElement e in doc.GetElementsByTagName("Parameter"))
            {
                if (e.ParentNode.Name != "Parameter")
                    result.Add(Read(e));
            }
            return result;
        }

        static Parameter Read(XmlElement e)
        {
            Parameter p = new Parameter(e.GetAttribute("Name"));
            p.Value = ParseValue(e.GetAttributeNode("Value")?.Value);
            p.MaxValue = ParseValue(e.GetAttributeNode("MaxValue")?.Value);
            p.DefaultValue = ParseValue(e.GetAttributeNode("DefaultValue")?.Value);
            p.DivideValue = ParseValue(e.GetAttributeNode("DivideValue")?.Value);
            p.NeedsInitialization = string.Equals(e.GetAttribute("NeedsInitialization"), "true", StringComparison.OrdinalIgnoreCase);
            foreach (XmlNode child in e.ChildNodes)
            {
                if (child.Name == "Parameter")
                    p.AddSubParameter(Read((XmlElement)child));
                else if (child.Name == "SelectionValue")
                    (p.SelectionValues ?? (p.SelectionValues = new ArrayList())).Add(ParseValue(child.InnerText));
            }
            return p;
        }

        // Whole numbers become int, other numbers double, true/false bool, anything else text.
        static object ParseValue(string s)
        {
            if (s == null)
                return null;
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                return i;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                return d;
            if (bool.TryParse(s, out bool b))
                return b;
            return s;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>One analysis step: the input data objects, the output data objects, the parameters.</summary>
    public delegate eAnalysisERROR AlgorithmDelegate(ArrayList input, ref ArrayList output, ArrayList pars);

    /// <summary>
    /// Base of the elements of the XML pipeline definition (root element "VelnoRia"): each reads
    /// itself from its CXMLElement.
    /// </summary>
    [Serializable]
    public abstract class CZenrevioBase
    {
        public abstract eAnalysisERROR Initialize(CXMLElement nl);

        /// <summary>eNOERROR when the element is named strName, else eINCORRECT_INPUT_PARAMETER.</summary>
        public eAnalysisERROR CheckInput(string strName, CXMLElement nl)
        {
            if (nl == null || nl.m_strElementName != strName)
            {
                return eAnalysisERROR.eINCORRECT_INPUT_PARAMETER;
            }
            return eAnalysisERROR.eNOERROR;
        }

        /// <summary>The value of the attribute strName, or null.</summary>
        protected static string GetAttribute(CXMLElement nl, string strName)
        {
            foreach (StStringPair pair in nl.m_arAttributes)
            {
                if (string.Compare(pair.m_strName, strName, true) == 0)
                {
                    return pair.m_strValue;
                }
            }
            return null;
        }

        /// <summary>The Name attributes of the children of nl named strElement; null when there are none.</summary>
        protected static string[] GetChildNames(CXMLElement nl, string strElement)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < nl.Count; i++)
            {
                CXMLElement child = (CXMLElement)nl[i];
                if (child.m_strElementName == strElement)
                {
                    names.Add(GetAttribute(child, "Name"));
                }
            }
            return names.Count == 0 ? null : names.ToArray();
        }
    }

    /// <summary>The "Info" element: name and version of the pipeline definition.</summary>
    [Serializable]
    public class CZenrevioAppInfo : CZenrevioBase
    {
        public string Name;
        public string Version;

        public override eAnalysisERROR Initialize(CXMLElement nl)
        {
            Name = GetAttribute(nl, "Name");
            Version = GetAttribute(nl, "Version");
            return eAnalysisERROR.eNOERROR;
        }
    }

    /// <summary>The "Application" element: the assay type the pipeline analyses (Type attribute).</summary>
    [Serializable]
    public class CZenrevioAppType : CZenrevioBase
    {
        public string ApplicationType;

        public override eAnalysisERROR Initialize(CXMLElement nl)
        {
            ApplicationType = GetAttribute(nl, "Type");
            return eAnalysisERROR.eNOERROR;
        }
    }

    /// <summary>A "Data" element: a named data object and its type name (as DataAllocations knows it).</summary>
    [Serializable]
    public class CZenrevioData : CZenrevioBase
    {
        public string Name;
        public string DataType;

        public override eAnalysisERROR Initialize(CXMLElement nl)
        {
            Name = GetAttribute(nl, "Name");
            DataType = GetAttribute(nl, "Type");
            if (Name == null || DataType == null)
            {
                return eAnalysisERROR.eINCORRECT_INPUT_PARAMETER;
            }
            return eAnalysisERROR.eNOERROR;
        }
    }

    /// <summary>A "Choice" element: a name for a group of data objects ("Data" children).</summary>
    [Serializable]
    public class CZenrevioChoice : CZenrevioBase
    {
        public string Name;
        public string[] DataList;

        public override eAnalysisERROR Initialize(CXMLElement nl)
        {
            Name = GetAttribute(nl, "Name");
            DataList = GetChildNames(nl, "Data") ?? new string[0];
            return Name == null ? eAnalysisERROR.eINCORRECT_INPUT_PARAMETER : eAnalysisERROR.eNOERROR;
        }
    }

    /// <summary>A "Parameter" of an algorithm: its type name and value text.</summary>
    [Serializable]
    public class CZenrevioParameter
    {
        public string Type;
        public string Value;

        public double DValue
        {
            get { return Convert.ToDouble(ToObject(), CultureInfo.InvariantCulture); }
        }

        /// <summary>The value as the type names it: double, int, bool or string.</summary>
        public object ToObject()
        {
            switch ((Type ?? "string").ToLowerInvariant())
            {
                case "double": return double.Parse(Value, CultureInfo.InvariantCulture);
                case "int": return int.Parse(Value, CultureInfo.InvariantCulture);
                case "bool": return bool.Parse(Value);
                default: return Value;
            }
        }
    }

    /// <summary>
    /// An "Algorithm" element: Name (one of Algorithm's names), Use ("true"/"false"), children
    /// Input, Output and Choice (each with a Name attribute) and Parameter (Type, Value) in order.
    /// </summary>
    [Serializable]
    public class CZenrevioAlgorithm : CZenrevioBase
    {
        public string Name;
        public bool UseAlgorithm = true;
        public string Version;
        public string[] InputDataList;
        public string[] OutputDataList;
        public string[] InputChoiceList;
        /// <summary>The parameter values, typed; null when the algorithm has none.</summary>
        public ArrayList Parameters;
        public CZenrevioParameter[] JalsanexParameters = new CZenrevioParameter[0];

        public override eAnalysisERROR Initialize(CXMLElement nl)
        {
            if (CheckInput("Algorithm", nl) != eAnalysisERROR.eNOERROR)
            {
                return eAnalysisERROR.eINCORRECT_INPUT_PARAMETER;
            }
            Name = GetAttribute(nl, "Name");
            string use = GetAttribute(nl, "Use");
            UseAlgorithm = use == null || bool.Parse(use);
            InputDataList = GetChildNames(nl, "Input");
            OutputDataList = GetChildNames(nl, "Output");
            InputChoiceList = GetChildNames(nl, "Choice");
            List<CZenrevioParameter> pars = new List<CZenrevioParameter>();
            for (int i = 0; i < nl.Count; i++)
            {
                CXMLElement child = (CXMLElement)nl[i];
                if (child.m_strElementName == "Parameter")
                {
                    pars.Add(new CZenrevioParameter { Type = GetAttribute(child, "Type"), Value = GetAttribute(child, "Value") });
                }
            }
            JalsanexParameters = pars.ToArray();
            if (pars.Count > 0)
            {
                Parameters = new ArrayList();
                foreach (CZenrevioParameter p in pars)
                {
                    Parameters.Add(p.ToObject());
                }
            }
            return Name == null ? eAnalysisERROR.eINCORRECT_INPUT_PARAMETER : eAnalysisERROR.eNOERROR;
        }
    }
}

/*
 * Wraps an array of Parameter values as one data contract and XML element. The array is required
 * by the data contract.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRoot(Namespace = "", IsNullable = true)]
    [DataContract(Namespace = "http://sila-standard.org")]
    [Serializable()]
    public class ParameterSet
    {
        /// <summary>
        /// XmlSerializer writes each entry as a repeated Parameter element, with no wrapper element
        /// around them.
        /// </summary>
        [DataMember(IsRequired = true, Order = 1)]
        [XmlElement("Parameter", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Parameter[] Parameter { get; set; }
    }
}

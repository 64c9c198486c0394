/*
 * Wraps one SiLA parameter so that both XmlSerializer and DataContractSerializer can write it.
 * XmlSerializer writes Item as one of fourteen typed elements, picked by ItemElementName, and
 * writes name and parameterType as attributes. DataContractSerializer writes all four members in
 * the Order given.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    /// <summary>
    /// One named SiLA parameter: its value is written as the element named by ItemElementName
    /// (the type names of ItemChoiceType), its name and type as attributes.
    /// </summary>
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [DataContract(Namespace = "http://sila-standard.org")]
    [Serializable()]
    public class Parameter
    {
        /// <summary>
        /// Duration and String both map to string, so the runtime type of Item cannot pick the
        /// element on its own. ItemElementName must be set, and it must agree with the type of
        /// Item.
        /// </summary>
        [DataMember(Order = 1)]
        [XmlElement("Boolean", typeof(bool))]
        [XmlElement("Byte", typeof(sbyte))]
        [XmlElement("DateTime", typeof(DateTime))]
        [XmlElement("Duration", typeof(string))]
        [XmlElement("Float32", typeof(float))]
        [XmlElement("Float64", typeof(double))]
        [XmlElement("Int32", typeof(int))]
        [XmlElement("Int64", typeof(long))]
        [XmlElement("Short", typeof(short))]
        [XmlElement("String", typeof(string))]
        [XmlElement("unsignedByte", typeof(byte))]
        [XmlElement("unsignedInt", typeof(uint))]
        [XmlElement("unsignedLong", typeof(ulong))]
        [XmlElement("unsignedShort", typeof(ushort))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        /// <summary>
        /// XmlIgnore keeps this out of the XML because the element name already carries it. The
        /// data contract still writes it as its own member.
        /// </summary>
        [DataMember(Order = 2)]
        [XmlIgnore()]
        public ItemChoiceType ItemElementName { get; set; }

        [DataMember(Order = 3)]
        [XmlAttribute()]
        public string name { get; set; }

        [DataMember(Order = 4)]
        [XmlAttribute()]
        public AllowedType parameterType { get; set; }
    }
}

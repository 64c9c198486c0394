/*
 * Reports a change of device state: the device id and URI, the new state, when the state changed,
 * a message, optional hints and current value, and extension strings. It carries markup for both
 * the data contract serializer and XmlSerializer with unqualified element names. ToString lists
 * every public property through TypeDescriptor.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DataContract(Namespace = "http://sila-standard.org")]
    [Serializable()]
    public class StatusEvent
    {
        [DataMember(Order = 1)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DeviceId { get; set; }

        [DataMember(Order = 2)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DeviceURI { get; set; }

        /// <summary>
        /// State is a value type, so this member is always written, even when it was never set.
        /// </summary>
        [DataMember(Order = 3)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public State DeviceState { get; set; }

        /// <summary>
        /// DateTime is a value type, so an unset time is still serialized, as DateTime.MinValue.
        /// </summary>
        [DataMember(Order = 4)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime StateChangeTime { get; set; }

        [DataMember(Order = 5)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string StatusMessage { get; set; }

        [DataMember(IsRequired= false, Order = 6)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FaultCorrectionHints { get; set; }

        [DataMember(IsRequired = false, Order = 7)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CurrentValue { get; set; }

        /// <summary>
        /// XmlSerializer writes each string as a repeated Extension element with no wrapper
        /// element. The array itself shows as System.String[] in ToString.
        /// </summary>
        [DataMember(IsRequired = false, Order = 8)]
        [XmlElement("Extension", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Extension { get; set; }

        public override string ToString()
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendFormat("{0}: ", GetType().Name);
                // Each property adds "Name=Value, ", for example "StatusEvent: DeviceId=7, ...".
                // The trailing separator is trimmed, and any exception gives the fallback line.
                foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(this))
                {
                    builder.AppendFormat("{0}={1}, ", pd.Name, pd.GetValue(this));
                }
                return builder.ToString().TrimEnd(',', ' ');
            }
            catch (Exception)
            {
                return string.Format("{0} ToString threw an exception", GetType().Name);
            }
        }
    }
}

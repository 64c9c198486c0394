/*
 * Describes one recovery task that is offered to the user, with its type, text and extension
 * objects, for both the data contract serializer and XmlSerializer. ToString lists every public
 * property through TypeDescriptor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [DataContract(Namespace = "http://sila-standard.org")]
    [Serializable()]
    public class ContinuationTaskTask
    {
        [DataMember(Order = 1)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaskType { get; set; }

        [DataMember(Order = 2)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaskText { get; set; }

        /// <summary>
        /// These are typed as object, unlike the string arrays of the default and selected tasks.
        /// The constructors that copy from this type therefore cast each entry to String.
        /// </summary>
        [DataMember(IsRequired = false, Order = 3)]
        [XmlElement("Extension", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object[] Extension { get; set; }

        public override string ToString()
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendFormat("{0}: ", GetType().Name);
                // Each property adds "Name=Value, ", and TrimEnd then removes the last separator.
                // A null property prints as an empty value.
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

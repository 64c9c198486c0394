/*
 * Describes the default recovery task with its type, text, timeout and extension strings, for both
 * the data contract serializer and XmlSerializer. A constructor builds it from an offered
 * ContinuationTaskTask. ToString lists every public property through TypeDescriptor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [DataContract(Namespace = "http://sila-standard.org")]
    [Serializable()]
    public class ContinuationTaskDefaultTask
    {
        public ContinuationTaskDefaultTask()
        {
        }

        /// <summary>
        /// Copies TaskType, TaskText and Extension only, so UserInteractionTimeout stays null and
        /// AutomaticAfterTimeout stays false. A null copyFrom throws NullReferenceException.
        /// Cast&lt;String&gt; throws InvalidCastException when any object in the source Extension
        /// array is not a string.
        /// </summary>
        public ContinuationTaskDefaultTask(ContinuationTaskTask copyFrom)
        {
            if (copyFrom.Extension != null)
            {
                var copyfromExtension = copyFrom.Extension.Cast<String>().ToArray();
                Extension = copyfromExtension;
            }
            TaskType = copyFrom.TaskType;
            TaskText = copyFrom.TaskText;
        }

        [DataMember(Order = 1)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaskType { get; set; }

        [DataMember(Order = 2)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaskText { get; set; }

        /// <summary>
        /// With DataType "duration", XmlSerializer writes this string as an xs:duration value.
        /// </summary>
        [DataMember(Order = 3)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "duration")]
        public string UserInteractionTimeout { get; set; }

        [DataMember(IsRequired = false, Order = 4)]
        [XmlElement("Extension", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Extension { get; set; }

        /// <summary>
        /// XmlAttribute makes XmlSerializer write this as an attribute of the element, not as a
        /// child element.
        /// </summary>
        [DataMember(IsRequired = true, Order = 5)]
        [XmlAttribute()]
        public bool AutomaticAfterTimeout { get; set; }

        public override string ToString()
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendFormat("{0}: ", GetType().Name);
                // Each property adds "Name=Value, ", and the trailing separator is trimmed at the
                // end. This gives text such as "ContinuationTaskDefaultTask: TaskType=A,
                // TaskText=B, ...". Array properties show their type name, for example
                // System.String[], and not their contents.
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

/*
 * Records which recovery task was picked, keeping only its type and extension strings, for both
 * the data contract serializer and XmlSerializer. It can be built from a default task or from an
 * offered task. ToString lists every public property through TypeDescriptor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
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
    public class ContinuationTaskSelectedTask
    {
        public ContinuationTaskSelectedTask()
        {
        }
        /// <summary>
        /// Copies only TaskType and Extension, so TaskText and the timeout settings are not kept.
        /// ToArray gives this object its own new array, not the caller's array.
        /// </summary>
        public ContinuationTaskSelectedTask(ContinuationTaskDefaultTask copyFrom)
        {
            if (copyFrom.Extension != null)
            {
                var copyfromExtension = copyFrom.Extension.ToArray();
                Extension = copyfromExtension;
            }
            TaskType = copyFrom.TaskType;
        }
        /// <summary>
        /// The source Extension holds objects, so Cast&lt;String&gt; converts them. It throws
        /// InvalidCastException if any entry is not a string, and a null copyFrom throws
        /// NullReferenceException.
        /// </summary>
        public ContinuationTaskSelectedTask(ContinuationTaskTask copyFrom)
        {
            if (copyFrom.Extension != null)
            {
                var copyfromExtension = copyFrom.Extension.Cast<String>().ToArray();
                Extension = copyfromExtension;
            }
            TaskType = copyFrom.TaskType;
        }

        [DataMember(Order = 1)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TaskType { get; set; }

        [DataMember(IsRequired = false, Order = 2)]
        [XmlElement("Extension", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Extension { get; set; }

        public override string ToString()
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendFormat("{0}: ", GetType().Name);
                // Produces "ContinuationTaskSelectedTask: TaskType=X, Extension=System.String[]".
                // The final TrimEnd removes the trailing ", ".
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

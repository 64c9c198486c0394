/*
 * Describes the recovery choices offered after an error: an error message, a default task, the
 * array of available tasks, an optional selected task and extension strings. The type carries
 * markup for both the data contract serializer and XmlSerializer, with unqualified element names.
 * ToString builds a multiline summary from the message, the default task and the available tasks,
 * and hands each task's text to that task's own ToString.
 */
using System;
using System.ComponentModel;
using System.Linq;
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
    public class ContinuationTask
    {
        [DataMember(Order = 1)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ErrorMessage { get; set; }

        [DataMember(IsRequired = true, Order = 2)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ContinuationTaskDefaultTask DefaultTask { get; set; }

        /// <summary>
        /// XmlElement with no XmlArray writes each array entry as its own repeated Task element,
        /// with no wrapper element around them.
        /// </summary>
        [DataMember(IsRequired = true, Order = 3)]
        [XmlElement("Task", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ContinuationTaskTask[] Task { get; set; }

        [DataMember(IsRequired = false, Order = 4)]
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ContinuationTaskSelectedTask SelectedTask { get; set; }

        [DataMember(IsRequired = false, Order = 5)]
        [XmlElement("Extension", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Extension { get; set; }

        /// <summary>
        /// SelectedTask and Extension do not appear in this text. Any exception turns the whole
        /// result into the one-line fallback message.
        /// </summary>
        public override string ToString()
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendFormat("{0}:", GetType().Name).AppendLine();
                builder.AppendFormat("ErrorMessage={0}", ErrorMessage).AppendLine();
                builder.AppendLine("Default task for recovery:");
                if (DefaultTask != null) builder.AppendLine(DefaultTask.ToString());
                builder.AppendLine("Available tasks for recovery:");
                // Null entries are skipped. A null Task array makes Where throw, and the catch
                // then returns the fallback text instead of a partial summary.
                foreach (var availableTask in Task.Where(availableTask => availableTask != null))
                {
                    builder.AppendLine(availableTask.ToString());
                }
                return builder.ToString();
            }
            catch (Exception)
            {
                return string.Format("{0} ToString threw an exception", GetType().Name);
            }
        }
    }
}

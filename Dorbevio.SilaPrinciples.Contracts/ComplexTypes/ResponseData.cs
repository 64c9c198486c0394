/*
 * Collects the result items of a command in an internal list. The list is exposed as an array for
 * serialization and grows through AddItem. Both the constructor and the deserialization hook
 * create an empty list, so Items and AddItem never meet a null list.
 */
using System;
using System.Collections.Generic;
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
    [XmlRoot(Namespace = "", IsNullable = true)]
    [DataContract(Namespace = "http://sila-standard.org")]
    [Serializable()]
    public class ResponseData
    {
        /// <summary>
        /// XmlSerializer picks the element name from each item's runtime type: Parameter items
        /// become Parameter elements, ParameterSet items become ParameterSet elements, and other
        /// objects become AnyData elements.
        /// </summary>
        [DataMember(IsRequired = false, Order = 1)]
        [XmlElement("Parameter", typeof(Parameter), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlElement("ParameterSet", typeof(ParameterSet), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlElement("AnyData", typeof(object), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object[] Items
        {
            // Each read returns a new array copied from the list, so changing the returned array
            // does not change the stored items.
            get { return itemsList.ToArray(); }
            set
            {
                // A null value becomes an empty list. Any other value is copied into a new list,
                // so the caller's array is not kept.
                itemsList = value == null ? new List<object>() : value.ToList();
            }
        }

        private List<object> itemsList;

        public ResponseData()
        {
            itemsList = new List<object>();
        }

        /// <summary>
        /// Deserialization does not run the constructor, and Items is optional. Without this hook,
        /// itemsList would stay null when the data has no Items, and the getter would throw.
        /// </summary>
        [OnDeserializing]
        private void InitializeOnDeserializing(StreamingContext context)
        {
            itemsList = new List<object>();
        }

        public void AddItem(Object item)
        {
            itemsList.Add(item);
        }

        public override string ToString()
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendFormat("{0}: ", GetType().Name);
                if (Items == null)
                {
                    builder.Append("Items = null");
                }
                else
                {
                    foreach (var item in Items)
                    {
                        // Each item is shown through its own ToString, with a trailing ", " that
                        // the TrimEnd below removes. Two items give "ResponseData: a, b".
                        builder.AppendFormat("{0}, ", item);
                    }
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

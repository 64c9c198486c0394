/*
 * Base record for the instrument objects, holding a name and an index as protected fields that
 * subclasses and XML serialization reach through public properties.
 */
namespace TCInstrument
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class TCObject
    {
        // Fields
        protected string name;

        protected int index;

        // Properties
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }
    }
}

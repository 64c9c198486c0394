namespace TCInstrument
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class Vacuum : TCObject
    {
        // The port and channel refer to the physical ad8801 connection of a dig in/out connection
        // on the board that is connected to a vacuum solenoid.
        private char port;

        private int channel;

        private bool state;

        // Properties
        public char Port
        {
            get { return this.port; }
            set { this.port = value; }
        }

        public int Channel
        {
            get { return this.channel; }
            set { this.channel = value; }
        }

        // This field stores the current vacuum state if read. Since it may or may not be acquired by
        // the TCObject client, we set it to be ignored by the serializer.
        [XmlIgnore]
        public bool State
        {
            get { return this.state; }
            set { this.state = value; }
        }
    }
}

/*
 * Serializable record of one position input: a port letter and channel, its last state and an
 * invert flag, plus the name and index inherited from TCObject.
 */
namespace TCInstrument
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class PositionSensor : TCObject
    {
        private char port;

        private int channel;

        private bool state;

        private bool invert;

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

        /// <summary>
        /// State carries no XmlIgnore, so XmlSerializer writes it along with the other properties.
        /// </summary>
        public bool State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        public bool Invert
        {
            get { return this.invert; }
            set { this.invert = value; }
        }
    }
}

using System;

namespace FunctionalControls.Thermocycler
{
    /// <summary>
    /// Vacuum
    /// </summary>
    [Serializable]
    public class Vacuum : TCObject
    {
        #region Member Variables
        /// <summary>
        /// Port and channel are plain fields with no range check, so whatever the loaded
        /// configuration holds is used as given.
        /// </summary>
        char port;
        int channel;
        bool state;
        #endregion

        #region Member Properties
        /// <summary>
        /// Port and Channel to talk to this device.
        /// </summary>
        public char Port
        {
            get { return port; }
            set { port = value; }
        }
        /// <summary>
        /// Port and Channel to talk to this device.
        /// </summary>
        public int Channel
        {
            get { return channel; }
            set { channel = value; }
        }
        /// <summary>
        /// true to enable device
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public bool State
        {
            // State is left out of XML serialization, so a deserialized Vacuum always starts with
            // State false whatever was saved.
            get { return state; }
            set { state = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Vacuum() { }
        #endregion

    }
}

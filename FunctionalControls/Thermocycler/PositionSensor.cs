using System;

namespace FunctionalControls.Thermocycler
{
    /// <summary>
    /// Position sensor
    /// </summary>
    [Serializable]
    public class PositionSensor : TCObject
    {
        #region Member Variables
        /// <summary>
        /// Port and channel are stored exactly as set; nothing here checks them against real
        /// hardware.
        /// </summary>
        char port;
        int channel;
        bool state;
        /// <summary>
        /// Invert defaults to false; this class only stores the flag and never applies it to State
        /// itself.
        /// </summary>
        bool invert = false;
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
        /// Current state
        /// </summary>
        public bool State
        {
            get { return state; }
            set { state = value; }
        }
        /// <summary>
        /// Invert
        /// </summary>
        public bool Invert
        {
            get { return invert; }
            set { invert = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public PositionSensor() { }
        #endregion

    }
}

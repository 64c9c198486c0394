/*
 * Adds linear calibration data to a TCObject: a voltage range plus a slope and an offset, kept as
 * serializable fields behind plain properties.
 */
namespace TCInstrument
{
    using System;

    // Calibration types
    [Serializable]
    public class CalibratedTCObject : TCObject
    {
        /// <summary>
        /// These fields are protected so that derived sensors can use them directly in their
        /// conversions.
        /// </summary>
        protected decimal offset;

        // Fields
        protected decimal maximumVoltage;

        protected decimal minimumVoltage;

        protected decimal slope;

        // Properties
        public decimal MinimumVoltage
        {
            get { return this.minimumVoltage; }
            set { this.minimumVoltage = value; }
        }

        public decimal MaximumVoltage
        {
            get { return this.maximumVoltage; }
            set { this.maximumVoltage = value; }
        }

        public decimal Slope
        {
            get { return this.slope; }
            set { this.slope = value; }
        }

        public decimal Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }
    }
}

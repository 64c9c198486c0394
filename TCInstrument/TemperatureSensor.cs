namespace TCInstrument
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class TemperatureSensor : CalibratedTCObject
    {
        private int channel;

        private decimal temperature;

        public int Channel
        {
            get { return this.channel; }
            set { this.channel = value; }
        }

        // This field stores the current temperature if acquired. Since it may or may not be used
        // by a TC type, we set it to be ignored by the serializer.
        [XmlIgnore]
        public decimal Temperature
        {
            get { return this.temperature; }
            set { this.temperature = value; }
        }

        // Methods
        public decimal VoltageToTemperature(decimal voltage)
            {
            return Math.Max(0.0M, ((voltage*this.slope) + this.offset));
        }

        public TemperatureSensor()
            {
            this.minimumVoltage = 0;
            this.maximumVoltage = 5;
        }

        /// <summary>
        /// Inverse of the linear map, clamped to the voltage range; a zero slope throws
        /// DivideByZeroException.
        /// </summary>
        public decimal TemperatureToVoltage(decimal p)
        {
            return Math.Max(this.minimumVoltage, Math.Min(this.maximumVoltage,((p - this.offset) / this.slope)));
        }
    }
}

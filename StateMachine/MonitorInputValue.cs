using Pelmemex.VelnoRia.Systems;

namespace StateMachine
{
    /// <summary>
    /// The last reading of one monitored input (a system XML monitor input or one of the
    /// RequiredMonitorInputTypes), kept in the unit of its UnitValue. The reading is in error when
    /// it lies outside the input's Min..Max range; an input without a range (Min not below Max)
    /// is never in error.
    /// </summary>
    public class MonitorInputValue
    {
        private MonitorInput input;
        private UnitValue unitValue;

        public MonitorInputValue(MonitorInput input, UnitValue unitValue)
        {
            this.input = input;
            this.unitValue = unitValue;
        }

        public string Name
        {
            get { return input.Name; }
        }

        public UnitValue UnitValue
        {
            get { return unitValue; }
        }

        public decimal Min
        {
            get { return (decimal)input.Min; }
        }

        public decimal Max
        {
            get { return (decimal)input.Max; }
        }

        public bool Error
        {
            get
            {
                decimal? value = unitValue.Value;
                return value != null && Min < Max && (value < Min || value > Max);
            }
        }

        /// <summary>
        /// Stores a new reading; null clears it.
        /// </summary>
        public void Update(decimal? value)
        {
            unitValue.Value = value;
        }
    }
}

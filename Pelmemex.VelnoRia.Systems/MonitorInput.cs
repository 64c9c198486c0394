namespace Pelmemex.VelnoRia.Systems
{
    /// <summary>
    /// One monitored analog input of the system XML (Monitor/InputN): its kind, name, the NI
    /// channel it is read on, the scale and offset turning volts into its unit, and its allowed
    /// and warning ranges.
    /// </summary>
    public class MonitorInput
    {
        public MonitorInputType Type;
        public string Name;
        public string NIPath;
        public double Scale;
        public double Offset;
        public double Min;
        public double Max;
        public double WarningMin;
        public double WarningMax;
    }
}

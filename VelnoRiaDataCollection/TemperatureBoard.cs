using System;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// Standard interface to the sensor plate.  This can be subclassed to provide
    /// a simulation interface when a sensor plate is not available.
    /// </summary>
    public interface ITemperatureBoard : ITimeReferenceTarget
    {
        event EventHandler<TemperaturePoint> TemperaturePointReceived;

        bool IsOpen { get; }

        void Open();
        void Close();
        bool IsBoardConnected();
        TemperaturePoint ReadTemperatures();
        void LoadConfiguration();
        void SetDataStreamOff(bool state);
        TemperatureBoardConfiguration Configuration { get; }
    }

    /// <summary>
    /// Lets a set of sources share a common zero point for timestamps.
    /// </summary>
    public interface ITimeReferenceTarget
    {
        void ResetTimeReference(TimeSpan timeReference);
    }
}

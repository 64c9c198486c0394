/*
 * Stands in for a board when no hardware is used: open, close, configuration loading and stream
 * control do nothing, IsOpen reports true while IsBoardConnected reports false. Each read returns
 * 16 zeroed raw and temperature values stamped with elapsed time.
 */
using System;

namespace VelnoRiaDataCollection
{
    public class SimulatedTemperatureBoard : ITemperatureBoard
    {
        public event EventHandler<TemperaturePoint> TemperaturePointReceived;

        private TimeSpan timeReference = new TimeSpan(0);
        private DateTime timeReferenceDateTime = DateTime.Now;
        private TemperatureBoardConfiguration configuration;

        public TemperatureBoardConfiguration Configuration { get => configuration; }

        public bool IsOpen => true;

        public void Open()
        {
            return;
        }

        public void Close()
        {
            return;
        }

        public bool IsBoardConnected()
        {
            return false;
        }

        public TemperaturePoint ReadTemperatures()
        {
            // Elapsed time is the time since the last reset plus the offset passed to it;
            // resetting to 10 s and reading 2 s later gives 12 s.
            return new TemperaturePoint()
            {
                Timestamp = DateTime.Now - timeReferenceDateTime + timeReference,
                Raw = new uint[16],
                Temperatures = new double[16]
            };
        }

        public void ResetTimeReference(TimeSpan timeReference)
        {
            this.timeReference = timeReference;
            // Later timestamps count from this moment, so the offset applies from this call
            // onward.
            timeReferenceDateTime = DateTime.Now;
        }

        public void LoadConfiguration()
        {
            return;
        }
        public void SetDataStreamOff(bool state)
        {
            return;
        }
    }
}

/*
 * Carries temperature samples in a form a plotter can read. DataPointReceivedEventArgs holds a raw
 * timestamp and one raw reading per sensor. TemperaturePoint holds elapsed time, raw counts and
 * converted temperatures, and implements IMultiFloatItemConverter to supply a series name, sensor
 * labels, float values and a tick count.
 */
using System;
using System.Collections.Generic;

namespace VelnoRiaDataCollection
{
    public class DataPointReceivedEventArgs : EventArgs
    {
        public uint Timestamp;
        /// <summary>
        /// Allocated with one slot per sensor, so a producer can fill it in place.
        /// </summary>
        public uint[] Values = new uint[TemperatureBoard.SensorCount];
    }

    public class TemperaturePoint : EventArgs, IMultiFloatItemConverter
    {
        public TimeSpan Timestamp;
        public uint[] Raw;
        public double[] Temperatures;

        public double this[int index]
        {
            get { return Temperatures[index]; }
        }
        public string Name => "Temperature Array";

        /// <summary>
        /// Returns the names of the items to plot.
        /// </summary>
        public List<string> GetNames()
        {
            var names = new List<string>();
            // Labels follow TemperatureBoard.SensorCount rather than Temperatures.Length; with a
            // count of 3 they are "Sensor 0" to "Sensor 2".
            for (int i = 0; i < TemperatureBoard.SensorCount; i++)
                names.Add(string.Format("Sensor {0}", i));
            return names;
        }

        /// <summary>
        /// Returns the values as floats
        /// </summary>
        public float[] GetValues()
        {
            var result = new float[Temperatures.Length];
            for (int i = 0; i < Temperatures.Length; i++)
                result[i] = (float)Temperatures[i];
            return result;
        }

        /// <summary>
        /// Timestamp in 100-nanosecond ticks; 1.5 s gives 15,000,000.
        /// </summary>
        public long Tick => Timestamp.Ticks;
    }

    public interface IMultiFloatItemConverter
    {
        string Name { get; }

        List<string> GetNames();
        float[] GetValues();
        long Tick { get; }
    }
}

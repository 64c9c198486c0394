// Stand-in for National Instruments NI-DAQmx .NET (NationalInstruments.DAQmx.dll), the driver of the
// NI-6229 I/O card. Only the members the program calls. No card here: lines are kept in memory, so a
// digital line written by one task reads back in any later task; analog inputs read 0 V, counters 0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DAQmx
{
    public enum ChannelLineGrouping { OneChannelForEachLine, OneChannelForAllLines }
    public enum AITerminalConfiguration { Rse, Nrse, Differential, Pseudodifferential }
    public enum AIVoltageUnits { Volts }
    public enum CICountEdgesActiveEdge { Rising, Falling }
    public enum CICountEdgesCountDirection { CountUp, Up = CountUp, CountDown }
    public enum COPulseTimeUnits { Seconds }
    public enum COPulseIdleState { Low, High }
    public enum DigitalEdgeStartTriggerEdge { Rising, Falling }
    public enum DigitalEdgeArmStartTriggerEdge { Rising, Falling }

    public class TaskDoneEventArgs : EventArgs { }
    public delegate void TaskDoneEventHandler(object sender, TaskDoneEventArgs e);

    public class Channel : IDisposable
    {
        public string PhysicalName;
        public void Dispose() { }
    }
    /// <summary>
    /// InvertLines is only stored; values reach the line unchanged, whereas NI-DAQmx inverts the
    /// lines when it is set.
    /// </summary>
    public class DOChannel : Channel { public bool InvertLines { get; set; } }
    public class DIChannel : Channel { }
    public class AIChannel : Channel { }
    public class CIChannel : Channel { public string CountEdgesTerminal { get; set; } }
    public class COChannel : Channel { public string PulseTerminal { get; set; } }

    public class ChannelCollection<T> where T : Channel, new()
    {
        internal readonly List<T> List = new List<T>();
        public T All { get; } = new T();
        public T this[int index] { get { return List[index]; } }
        internal T Add(string physicalChannel)
        {
            // "Dev1/port0/line0:3" style ranges are not used by the program: one line per channel
            T c = new T { PhysicalName = physicalChannel };
            List.Add(c);
            return c;
        }
        public T CreateChannel(string lines, string name, ChannelLineGrouping grouping) { return Add(lines); }
        public T CreateVoltageChannel(string physicalChannel, string name, AITerminalConfiguration config, double min, double max, AIVoltageUnits units) { return Add(physicalChannel); }
        public T CreateCountEdgesChannel(string counter, string name, CICountEdgesActiveEdge edge, long initialCount, CICountEdgesCountDirection direction) { return Add(counter); }
        public T CreatePulseChannelTime(string counter, string name, COPulseTimeUnits units, COPulseIdleState idle, double initialDelay, double lowTime, double highTime) { return Add(counter); }
    }

    public class DigitalEdgeTrigger
    {
        public string Source { get; private set; }
        /// <summary>
        /// Only the source is kept: the edge is ignored and nothing waits for a trigger, so a
        /// started task runs at once, unlike NI-DAQmx.
        /// </summary>
        public void ConfigureDigitalEdgeTrigger(string source, DigitalEdgeStartTriggerEdge edge) { Source = source; }
        public void ConfigureDigitalEdgeTrigger(string source, DigitalEdgeArmStartTriggerEdge edge) { Source = source; }
    }
    public class Triggers
    {
        public DigitalEdgeTrigger StartTrigger { get; } = new DigitalEdgeTrigger();
        public DigitalEdgeTrigger ArmStartTrigger { get; } = new DigitalEdgeTrigger();
    }

    public class DaqStream
    {
        internal DaqStream(Task t) { Task = t; }
        internal readonly Task Task;
    }

    public class Task : IDisposable
    {
        /// <summary>Line states of the simulated card, by physical name ("Dev1/port1/line6").</summary>
        internal static readonly Dictionary<string, bool> Lines = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public Task(string name) { Stream = new DaqStream(this); }
        public ChannelCollection<DOChannel> DOChannels { get; } = new ChannelCollection<DOChannel>();
        public ChannelCollection<DIChannel> DIChannels { get; } = new ChannelCollection<DIChannel>();
        public ChannelCollection<AIChannel> AIChannels { get; } = new ChannelCollection<AIChannel>();
        public ChannelCollection<CIChannel> CIChannels { get; } = new ChannelCollection<CIChannel>();
        public ChannelCollection<COChannel> COChannels { get; } = new ChannelCollection<COChannel>();
        public Triggers Triggers { get; } = new Triggers();
        public DaqStream Stream { get; }
        public bool IsDone { get; private set; } = true;
        /// <summary>
        /// Done is never raised in this stub, unlike NI-DAQmx, which raises it when the task stops.
        /// </summary>
        public event TaskDoneEventHandler Done;
        public void Start() { IsDone = false; }
        public void Stop() { IsDone = true; }
        /// <summary>
        /// Returns at once and ignores the timeout, marking the task done; NI-DAQmx blocks until
        /// the task finishes or throws on timeout.
        /// </summary>
        public void WaitUntilDone(int millisecondTimeout) { Stop(); }
        public void Dispose() { IsDone = true; }

        internal void Write(IList<Channel> channels, bool[] values)
        {
            lock (Lines)
                for (int i = 0; i < channels.Count && i < values.Length; i++)
                    Lines[channels[i].PhysicalName] = values[i];
        }
        internal bool[] Read(IList<Channel> channels)
        {
            lock (Lines)
                return channels.Select(c => Lines.TryGetValue(c.PhysicalName, out bool v) && v).ToArray();
        }
    }

    public class DigitalSingleChannelWriter
    {
        private readonly Task task;
        public DigitalSingleChannelWriter(DaqStream stream) { task = stream.Task; }
        public void WriteSingleSampleSingleLine(bool autoStart, bool value) { task.Write(task.DOChannels.List.ToArray(), new[] { value }); }
    }
    public class DigitalMultiChannelWriter
    {
        private readonly Task task;
        public DigitalMultiChannelWriter(DaqStream stream) { task = stream.Task; }
        public void WriteSingleSampleSingleLine(bool autoStart, bool[] values) { task.Write(task.DOChannels.List.ToArray(), values); }
    }
    public class DigitalSingleChannelReader
    {
        private readonly Task task;
        public DigitalSingleChannelReader(DaqStream stream) { task = stream.Task; }
        public bool ReadSingleSampleSingleLine() { return task.Read(task.DIChannels.List.ToArray()).FirstOrDefault(); }
        public bool[] ReadSingleSampleMultiLine() { return task.Read(task.DIChannels.List.ToArray()); }
    }
    public class AnalogMultiChannelReader
    {
        private readonly Task task;
        public AnalogMultiChannelReader(DaqStream stream) { task = stream.Task; }
        public double[] ReadSingleSample() { return new double[task.AIChannels.List.Count]; }
    }
    public class CounterReader
    {
        public CounterReader(DaqStream stream) { }
        public uint ReadSingleSampleUInt32() { return 0; }
    }
}

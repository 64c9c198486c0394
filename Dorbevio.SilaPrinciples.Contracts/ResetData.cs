using System;
using Dorbevio.SilaPrinciples.Contracts.DeviceCommands;

namespace Dorbevio.SilaPrinciples.Contracts
{
    /// <summary>
    /// Container to hold reset data to make running reset asynchronously when the ErrorHandlingMethod equals StopAsynchronously easily possible.
    /// </summary>
    public class ResetData
    {
        /// <summary>
        /// These values are copied into the reset that runs when a lock times out.
        /// </summary>
        public string PmsId { get; set; }
        
        public TimeSpan ErrorHandlingTimeout { get; set; }

        public bool SimulationMode { get; set; }

        public IDeviceCommand ResetDeviceCommand { get; set; }
    }
}

using System.Collections.Generic;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;

// The instructions a parsed protocol is run as. The state machine (namespace StateMachine, part
// 026) queues and dispatches them by type without importing a DataModel namespace, so they are
// declared in that namespace.
namespace StateMachine
{
    /// <summary>One step of the running protocol, with the protocol location it comes from and its time estimates (seconds).</summary>
    public abstract class VelnoRiaInstruction
    {
        public ProtocolLocation Location;
        /// <summary>PCR cycle (zero based) of the step; -1 outside the PCR cycles.</summary>
        public int PCRCycle = -1;
        public string LocationDescription = "";
        public int EstimatedTime;
        /// <summary>Estimated time left in the run when this step starts, this step included.</summary>
        public int RemainingTime;
    }

    /// <summary>Hold for WaitTime seconds.</summary>
    public class WaitInstruction : VelnoRiaInstruction
    {
        public int WaitTime;
    }

    /// <summary>Set the thermocycler to Temperature (degrees C) at RampRate; with Wait, wait until it is reached.</summary>
    public class SetTemperatureInstruction : VelnoRiaInstruction
    {
        public decimal Temperature;
        public int RampRate;
        public bool Wait;
    }

    /// <summary>Capture one image per item.</summary>
    public class CaptureInstruction : VelnoRiaInstruction
    {
        public List<CaptureImageItem> Images = new List<CaptureImageItem>();
    }

    /// <summary>One image to capture: the dye, its filters, exposure (seconds) and focus position, and the run folder.</summary>
    public class CaptureImageItem
    {
        public Dye Dye;
        public FilterTypeParameters EmissionFilter;
        public FilterTypeParameters ExcitationFilter;
        public decimal ExposureTime;
        public decimal FocusPosition;
        public string Path;
    }

    /// <summary>Instead of capturing, reuse the run's image at SourceIndex (the first reference image).</summary>
    public class DuplicateReferenceImageItem : CaptureImageItem
    {
        public int SourceIndex;
    }
}

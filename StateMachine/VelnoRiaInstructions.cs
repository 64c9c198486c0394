using System.Collections.Generic;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;

namespace StateMachine
{
    /// <summary>
    /// One step of a parsed protocol, run by the PROTOCOL_RUNNING machine. Times are in seconds;
    /// RemainingTime counts this instruction and all those after it.
    /// </summary>
    public class VelnoRiaInstruction
    {
        public ProtocolLocation Location;
        public int PCRCycle;
        public string LocationDescription;
        public int EstimatedTime;
        public int RemainingTime;
    }

    /// <summary>Moves the block to Temperature (°C) at RampRate; with Wait the run waits until it is reached.</summary>
    public class SetTemperatureInstruction : VelnoRiaInstruction
    {
        public decimal Temperature;
        public int RampRate;
        public bool Wait;
    }

    /// <summary>Holds the block for WaitTime seconds.</summary>
    public class WaitInstruction : VelnoRiaInstruction
    {
        public int WaitTime;
    }

    /// <summary>Takes one image per item, the reference dye first.</summary>
    public class CaptureInstruction : VelnoRiaInstruction
    {
        public List<CaptureImageItem> Images = new List<CaptureImageItem>();
    }

    /// <summary>One image of a capture: the dye, its filters, its exposure (s) and focus, and the run path.</summary>
    public class CaptureImageItem
    {
        public Dye Dye;
        public FilterTypeParameters EmissionFilter;
        public FilterTypeParameters ExcitationFilter;
        public decimal ExposureTime;
        public decimal FocusPosition;
        public string Path;
    }

    /// <summary>Reuses the image at SourceIndex of the chip run instead of taking it again.</summary>
    public class DuplicateReferenceImageItem : CaptureImageItem
    {
        public int SourceIndex;
    }
}

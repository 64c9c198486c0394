/*
 * Vacuum states numbered Undefined 0, On 1, Off 2, unlike FirmwareInterface.VacuumStates.
 */
namespace TCInstrument
{
    public enum VaccumStates
    {
        Undefined = 0,
        On = 1,
        Off = 2
    }
}

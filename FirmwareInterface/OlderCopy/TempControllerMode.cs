/*
 * Controller modes with gapped values 0, 1, 4, 7 and 10, which SetTempControllerMode sends as
 * ints.
 */
namespace FirmwareInterface
{
    public enum TempControllerMode
    {
        Off = 0,
        FanOnly = 1,
        SteadyState = 4,
        Burn = 7,
        Full = 10
    };
}

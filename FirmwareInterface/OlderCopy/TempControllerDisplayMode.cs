/*
 * Names display modes 0 to 2. Both SetTempControllerDisplayMode overloads take a plain int
 * instead.
 */
namespace FirmwareInterface
{
    public enum TempControllerDisplayMode
    {
        Nothing = 0,
        Direct = 1,
        Simulated = 2
    };
}

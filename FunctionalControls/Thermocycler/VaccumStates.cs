/*
 * Vacuum states where zero means Undefined and Off is 2, unlike the firmware's VacuumStates
 * numbering.
 */
namespace FunctionalControls.Thermocycler
{
    public enum VaccumStates
    {
        Undefined = 0,
        On = 1,
        Off = 2,
    }
}

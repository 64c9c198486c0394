/*
 * A static counter and timer shared across the process, with no logic.
 */
namespace Pelmemex.VelnoRia.Instruments
{
    using System.Threading;

    internal class LampOnElapsedTimerState
    {
        public static uint uiCounter;
        public static Timer tmr;
    }
}

/*
 * Static state shared for timer-driven reading of input channels: a reading flag, a counter, and
 * the timer, which stays null until it is assigned.
 */
using System.Threading;

namespace Pelmemex.VelnoRia.FunctionalControls
{
	class ReadInputsChannelsWorkerTimer
	{
		static bool m_bReading = false;
        public static bool IsReading
        {
            get { return m_bReading; }
            set { m_bReading = value; }
        }

		public static uint uiCounter = 0 ;

		public static System.Threading.Timer tmr = null ;
	}
}

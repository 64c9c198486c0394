/*
 * Runs registered callbacks at whole multiples of a base tick driven by a System.Threading.Timer.
 * Register stores a delegate and its period in the next slot and returns the slot index as its ID.
 * Pause or Unregister clear that slot's flag, and Resume sets it again. Start creates the timer,
 * and each tick bumps a static counter and invokes every flagged callback whose tick count divides
 * the counter. Stop disposes the timer, waits one tick and drops all registrations, so callbacks
 * must be registered again afterwards.
 */
using System;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Pelmemex.VelnoRia.Components
{
    public class TimeDispatcher
    {
        // Declare function pointer.
        public delegate void FunctionDispatch(Int32 iExpectDispatchInMs);

        private const Int32 MAX_DISPATCH_FUNCTIONS = 100;
        private Int32 m_iNumOfDispatchFunctions;
        private DISPATCH_FUNCTION[] m_DispatchFunctions;
        /// <summary>
        /// Counts ticks and is never reset by Stop or Start, so after a restart each callback's
        /// phase depends on the ticks already counted.
        /// </summary>
        public static uint uiCounter = 0;

        private bool m_IsStarted;

        private struct DISPATCH_FUNCTION
        {
            /// <summary>
            /// Slots are never removed; unregistering only clears this flag.
            /// </summary>
            public bool bRegistered;
            public Int32 iRegID;
            /// <summary>
            /// The requested period, which is also passed back to the callback as its argument.
            /// </summary>
            public Int32 iTimeToDispatchInMs;
            public FunctionDispatch functionDispatch;
        };


        public Int32 TimerResolutionInMs
        {
            get { return m_iTimerResolutionInMs; }
        }
        private Int32 m_iTimerResolutionInMs = 100;

        /// <summary>
        /// Static, so the timer is shared by every instance, while the registrations belong to each
        /// instance.
        /// </summary>
        public static Timer tmr = null;

        public TimeDispatcher()
        {
            m_DispatchFunctions = new DISPATCH_FUNCTION[MAX_DISPATCH_FUNCTIONS];
        }

        ~TimeDispatcher()
        {
            if (m_DispatchFunctions != null)
            {
                for (int i = 0; i < m_iNumOfDispatchFunctions; i++)
                {
                    m_DispatchFunctions[i].functionDispatch = null;
                }
                m_DispatchFunctions = null;
            }
        }

        static object instance = null;
        static object syncLock = new object();

        public void Start()
        {
            Start(m_iTimerResolutionInMs);
        }

        public void Start(Int32 iTimeresolutionInMs)
        {
            // A second Start while running is ignored, even one with a different resolution.
            if (m_IsStarted )
            {
                return;
            }

            // Due time and period are both the resolution, so the first tick comes one resolution
            // after Start. The callback does not read the state argument.
            tmr = new Timer(DispatchFunctions_WorkerTimer_Callback, 0, iTimeresolutionInMs, iTimeresolutionInMs);
            m_iTimerResolutionInMs = iTimeresolutionInMs;

            Logger.Log.Append("TimeDispatcher was successfully started",
            Logger.Log.FormatContent("Periodicity (ms)", iTimeresolutionInMs));

            m_IsStarted = true;
        }

        public void Stop()
        {
            if (tmr != null)
            {
                tmr.Dispose();
                tmr = null;
                // After the timer is disposed, this sleep gives a tick already in progress one
                // resolution to finish before the table below is cleared.
                System.Threading.Thread.Sleep(m_iTimerResolutionInMs);

                m_IsStarted = false;
            }

            if (m_DispatchFunctions != null)
            {
                for (int i = 0; i < m_iNumOfDispatchFunctions; i++)
                {
                    m_DispatchFunctions[i].functionDispatch = null;
                }
                m_DispatchFunctions = null;
            }
            // With the count at 0, the next Register allocates a fresh array and IDs start from 0
            // again, so IDs handed out earlier now name new registrations.
            m_iNumOfDispatchFunctions = 0;

            Logger.Log.Append("TimeDispatcher was successfully stopped");
        }

        public Int32 Register(TimeDispatcher.FunctionDispatch objRegFunction, Int32 iEventTimeInMs)
        {
            if (objRegFunction == null)
            {
                return -1;
            }
            if (m_DispatchFunctions == null)
            {
                m_DispatchFunctions = new DISPATCH_FUNCTION[MAX_DISPATCH_FUNCTIONS];
            }
            m_DispatchFunctions[m_iNumOfDispatchFunctions].functionDispatch = objRegFunction;
            m_DispatchFunctions[m_iNumOfDispatchFunctions].iTimeToDispatchInMs = iEventTimeInMs;
            // The ID is the slot index, which is the count before the increment; the first
            // registration gets 0.
            m_DispatchFunctions[m_iNumOfDispatchFunctions].iRegID = m_iNumOfDispatchFunctions;
            m_DispatchFunctions[m_iNumOfDispatchFunctions].bRegistered = true;
            Int32 iRegID = m_DispatchFunctions[m_iNumOfDispatchFunctions].iRegID;
            m_iNumOfDispatchFunctions++;

            return iRegID;
        }

        public bool Unregister(Int32 iRegId)
        {
            if (iRegId < 0 || iRegId >= m_iNumOfDispatchFunctions)
            {
                return false;
            }
            // Same effect as Pause; Resume can turn an unregistered slot back on.
            m_DispatchFunctions[iRegId].bRegistered = false;
            return true;
        }

        public void Pause(Int32 iRegID)
        {
            if (iRegID < 0 || iRegID >= m_iNumOfDispatchFunctions)
            {
                return;
            }
            m_DispatchFunctions[iRegID].bRegistered = false;
        }

        public void Resume(Int32 iRegID)
        {
            if (iRegID < 0 || iRegID >= m_iNumOfDispatchFunctions)
            {
                return;
            }
            m_DispatchFunctions[iRegID].bRegistered = true;
        }

        public static TimeDispatcher GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new TimeDispatcher();
                    }
                }
            }
            return (TimeDispatcher)instance;
        }

        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                // Only the shared reference is dropped; the static timer keeps running until Stop
                // is called.
                instance = null;
            }
        }

        private void DispatchFunctions_WorkerTimer_Callback(Object state)
        {
            // Ticks that arrive before Start finishes or after Stop return at once.
            if (m_IsStarted == false)
            {
                return;
            }

            int iDispatchInMSIdx;
            // The counter is raised before the test, so the first tick is 1. A callback due every
            // 2 ticks first runs on the second tick.
            uiCounter++;
            for (int i = 0; i < m_iNumOfDispatchFunctions; i++)
            {

                // Integer division. At a 100 ms resolution, 250 ms gives 2, so the callback runs
                // every second tick (every 200 ms). An interval shorter than one resolution runs
                // every tick.
                iDispatchInMSIdx = Math.Max(1, m_DispatchFunctions[i].iTimeToDispatchInMs/ m_iTimerResolutionInMs) ;

                // The period test comes before the flag test, so a paused callback skips its turns
                // but keeps its phase when resumed.
                if ((uiCounter % (iDispatchInMSIdx))== 0)
                {
                    if (m_DispatchFunctions[i].bRegistered == true
                    && m_DispatchFunctions[i].functionDispatch != null)
                    {
                        // Runs on the timer's thread-pool thread, and a slow callback delays the
                        // ones after it in this pass.
                        m_DispatchFunctions[i].functionDispatch.Invoke(m_DispatchFunctions[i].iTimeToDispatchInMs);
                    }
                }
            }
        }
    }
}

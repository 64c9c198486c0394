/*
 * Keeps a fixed table of up to ten named Thread objects and lets callers look them up by name to
 * change priority, read state, suspend, resume or abort them. Threads are created here but never
 * started, so the caller must start the returned Thread. Each by-name operation goes through
 * GetThreadIdx, a linear search over the first m_iThreadCount slots that compares Thread.Name.
 * Creating a thread under an existing name reuses that slot only if its thread has stopped, and
 * slots are never freed. The single-thread suspend, resume and abort calls spin-poll ThreadState
 * and throw if it does not change in time. The all-threads variants act on each eligible thread
 * without waiting and build a status report.
 */
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using ThreadState = System.Threading.ThreadState;

namespace Pelmemex.VelnoRia.Components
{
    /// <summary>
    /// CThreadManager  //< <br> </br>
    ///A Thread manager with C#
    ///<b>See example cpp file </b>//< <br> </br>
    /// 
    /// 
    /// void main()//< <br> </br>
    /// {//< <br> </br>
    ///     CThreadManager* pThreadManager; <br> </br>
    ///     pThreadManager = CThreadManager::GetSingleton();//< <br> </br>
    ///     if(!pThreadManager->SuspendAllThreads())//< <br> </br>
    ///     cout << " Failed to suspend all threads.Existing." << endl;//< <br> </br>
    ///     else//< <br> </br> 
    ///     cout << "  Succeeded to suspend all threads.Existing." << endl;//< <br> </br>
    ///  }//< <br> </br>
    /// </summary>
    /// 
    public interface IThreadManager
    {
        /// <summary>
        /// Returns null on every refusal instead of throwing; the two parameter objects are
        /// accepted but not passed to the thread.
        /// </summary>
        Thread CreateThread(string ThreadName, ThreadPriority threadPriority, ThreadStart threadFunction, object parameter1, object parameter2);
        Thread GetThreadHandle(string strThreadName);
        bool GetThreadPriority(string strThreadName, out ThreadPriority threadPriority);
        bool SetThreadPriority(string strThreadName, ThreadPriority threadPriority);
        bool GetThreadState(string strThreadName, out ThreadState threadState);
        string GetManagedThreadsStatus();
        bool SuspendThread(string strThreadName);
        bool SuspendAllThreads();
        bool ResumeThread(string strThreadName);
        bool ResumeAllThreads();
        bool AbortThread(string strThreadName);
        bool AbortAllThreads();
    }
    public class CThreadManager : IThreadManager
    {
        /// <summary>
        /// One table slot: the start delegate and the Thread constructed from it.
        /// </summary>
        struct ThreadArray
        {
           public ThreadStart threadStartHandle;
           public Thread threadHandle;
        }

        /// <summary>
        /// Size of the slot table, allocated once in the constructor.
        /// </summary>
        private const int kiThreadNumber = 10;

        ThreadArray[] m_threadArray;
        /// <summary>
        /// Number of used slots and the bound of every search and loop. Only CreateThread raises
        /// it, and nothing lowers it.
        /// </summary>
        int m_iThreadCount;
        /// <summary>
        /// Shared scratch text for messages; each call overwrites it.
        /// </summary>
        string m_StrMsg;

        public CThreadManager()
        {
            m_threadArray = new ThreadArray[kiThreadNumber];
        }
        ~CThreadManager()
        {

        }
        static object instance = null;
        static object syncLock = new object();

        /// <summary>
        /// Double-checked lock: the outer test skips locking once the instance exists, and the
        /// inner test stops two racing first callers from each building one. The public constructor
        /// still allows separate instances.
        /// </summary>
        public static CThreadManager GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new CThreadManager();
                    }
                }
            }
            return (CThreadManager)instance;
        }
        public virtual void Dispose() { }
        #region managed Thread added
        public Thread CreateThread(string ThreadName,
            ThreadPriority threadPriority,
            System.Threading.ThreadStart threadFunction,
            Object parameter1,
            Object parameter2)
	    {

		    // This is checked before the name lookup, so once ten slots are used, even the name of
		    // a stopped thread cannot be recreated.
		    if (m_iThreadCount >= kiThreadNumber)
		    {
			    Trace.WriteLine("Thread allowance exceeded");
                return null;
		    }
		    // A name already in the table takes the reuse path and never consumes a new slot.
		    int iTreadIndex = GetThreadIdx(ThreadName);
		    if(iTreadIndex > -1)
		    {
			    // Not stopped thread cannot be created.
			    if(ThreadState.Stopped != m_threadArray[iTreadIndex].threadHandle.ThreadState)
			    {
				    // The test above demands exactly Stopped, so a thread under this name that is
				    // still Unstarted also blocks recreation.
				    m_StrMsg="Failed to create the thread name " + ThreadName;
				    m_StrMsg += "\n It's still running and state is ";
				    m_StrMsg +=  m_threadArray[iTreadIndex].threadHandle.ThreadState.ToString();
				    Trace.WriteLine(m_StrMsg);
                    return null;
			    }

			    m_threadArray[iTreadIndex].threadStartHandle = threadFunction;
                // The old Thread in this slot is replaced by a new one, and m_iThreadCount is
                // unchanged.
                m_threadArray[iTreadIndex].threadHandle = new Thread(m_threadArray[iTreadIndex].threadStartHandle);
			    m_threadArray[iTreadIndex].threadHandle.Name = ThreadName;
			    m_threadArray[iTreadIndex].threadHandle.Priority = threadPriority ;

 			    return(m_threadArray[iTreadIndex].threadHandle);
            }

            // A new name goes into the next free slot, whose index equals the current count.
            m_threadArray[m_iThreadCount].threadStartHandle = threadFunction;
            m_threadArray[m_iThreadCount].threadHandle = new Thread(m_threadArray[m_iThreadCount].threadStartHandle);
            if (m_threadArray[m_iThreadCount].threadHandle == null)
            {
                m_StrMsg = "Failed to create the thread " + threadFunction.ToString();
                Trace.WriteLine(m_StrMsg);
                return null;
            }

            m_threadArray[m_iThreadCount].threadHandle.Name = ThreadName;
            m_threadArray[m_iThreadCount].threadHandle.Priority = threadPriority;

            // The count is raised only after the slot is filled, so m_iThreadCount - 1 below is
            // the slot just written.
            m_iThreadCount++;

            return (m_threadArray[m_iThreadCount - 1].threadHandle);
        }

        public Thread GetThreadHandle(string strThreadName)
        {
            int iTreadIndex = GetThreadIdx(strThreadName);
            if (-1 == iTreadIndex)
            {
                m_StrMsg = "Failed to get Thead Handle from thread Name " + strThreadName;
                Trace.WriteLine(m_StrMsg);
                return null;
            }
            return (m_threadArray[iTreadIndex].threadHandle);

        }

        public bool GetThreadPriority(string strThreadName, out ThreadPriority threadPriority)
        {
            int iTreadIndex = GetThreadIdx(strThreadName);
            // Lowest is what the out parameter holds when the name is not found and false is
            // returned.
            threadPriority = ThreadPriority.Lowest ;

            if (-1 == iTreadIndex)
            {
                m_StrMsg = "Failed to get Thead Priority from thread Name " + strThreadName;
                Trace.WriteLine(m_StrMsg);
                return false;
            }

            threadPriority = m_threadArray[iTreadIndex].threadHandle.Priority ;

            return true;
        }
        public bool SetThreadPriority(string strThreadName, ThreadPriority threadPriority)
        {
            int iTreadIndex = GetThreadIdx(strThreadName);
            if (-1 == iTreadIndex)
            {
                m_StrMsg = "Failed to Set Thead Priority from thread Name " + strThreadName;
                Trace.WriteLine(m_StrMsg);
                return false;
            }

            m_threadArray[iTreadIndex].threadHandle.Priority = threadPriority;

            return true;
        }
        public string GetManagedThreadsStatus()
        {
            if (m_iThreadCount == 0)
            {
                m_StrMsg = "No threads existing in Thread Manager.\n";
                Trace.WriteLine(m_StrMsg);
                return m_StrMsg;
            }
            m_StrMsg = "Total number of Threads = " + m_iThreadCount.ToString() + "\n";
            // The report grows with each thread, and each iteration traces the whole text so far,
            // so earlier lines appear again in the trace output.
            for (int i = 0; i < m_iThreadCount; i++)
            {
                m_StrMsg = m_StrMsg + m_threadArray[i].threadHandle.Name + "->";
                m_StrMsg = m_StrMsg + m_threadArray[i].threadHandle.ThreadState.ToString() + "  [Priority -> ";
                // For a stopped thread, NA replaces the priority. Thread.Priority throws
                // ThreadStateException once a thread has reached a final state.
                if (m_threadArray[i].threadHandle.ThreadState == ThreadState.Stopped)
                {
                    m_StrMsg += "NA]\n";
                }
                else
                {
                    m_StrMsg = m_StrMsg + m_threadArray[i].threadHandle.Priority.ToString() + "]\n";
                }
                Trace.WriteLine(m_StrMsg);
            }
            return m_StrMsg;
        }
        public bool GetThreadState(string strThreadName, out ThreadState threadState)
        {
            // On a missing name the out value is Unstarted and the result is false, so callers
            // must check the result before trusting the state.
            threadState = ThreadState.Unstarted;
            int iTreadIndex = GetThreadIdx(strThreadName);
            if (-1 == iTreadIndex)
            {
                return false;
            }
            threadState = m_threadArray[iTreadIndex].threadHandle.ThreadState;
            return true;
        }
    #endregion

        private ThreadArray[] threadArray
        {
            get { return (m_threadArray); }
            set { m_threadArray = value; }
        }

        private Int32 iThreadCount
        {
            get { return (m_iThreadCount); }
            set { m_iThreadCount = value; }
        }
        /// <summary>
        /// Returns the first slot whose thread name compares equal, else -1. string.CompareTo is
        /// culture-sensitive, and a null strName throws NullReferenceException.
        /// </summary>
        private Int32 GetThreadIdx(string strName)
        {
            string strMatchName;
            for (int i = 0; i < m_iThreadCount; i++)
            {
                strMatchName = m_threadArray[i].threadHandle.Name;
                if (strName.CompareTo(strMatchName) == 0)
                {
                    return (i);
                }
            }
            return (-1);
        }
        public bool SuspendThread(string strThreadName)
        {

            int iTreadIndex = GetThreadIdx(strThreadName);
            if (-1 == iTreadIndex)
            {
                return false;
            }
            ThreadState previousState;
            // Captured only for the exception message.
            previousState = m_threadArray[iTreadIndex].threadHandle.ThreadState ;

            m_threadArray[iTreadIndex].threadHandle.Suspend();
            // Busy-waits without sleeping for up to 100000 polls, then throws. The state must
            // carry the Suspended or SuspendRequested flag to end the wait.
            int iWaitcnt = 100000;
            for (; ; )
            {
                if ((m_threadArray[iTreadIndex].threadHandle.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
                {
                    break;
                }
                if (0 > --iWaitcnt)
                {
                    throw new InvalidOperationException
                        (
                        "Failed to suspend the thread, " + strThreadName +
                            " from state = " + previousState.ToString()
                        );
                }
            }
            return true;
        }
        public bool SuspendAllThreads()
        {
            if (m_iThreadCount == 0)
            {
                m_StrMsg = "No threads existing in Thread Manager.\n";
                Trace.WriteLine(m_StrMsg);
                return true;
            }

            m_StrMsg = "Total number of Threads = " + m_iThreadCount.ToString() + "\n";
            for (int i = 0; i < m_iThreadCount; i++)
            {
                m_StrMsg = m_StrMsg + m_threadArray[i].threadHandle.Name + "->";
                m_StrMsg = m_StrMsg + m_threadArray[i].threadHandle.ThreadState.ToString() + "  [Priority -> ";
                // A thread not yet started or already stopped cannot be suspended and is skipped;
                // every other one gets Suspend. This loop does not wait for the suspension to take
                // effect.
                if ((m_threadArray[i].threadHandle.ThreadState & (ThreadState.Stopped | ThreadState.Unstarted)) != 0)
                {
                    m_StrMsg += "NA] <<CAN NOT suspend it>>\n";
                }
                else
                {
                    m_threadArray[i].threadHandle.Suspend();
                    m_StrMsg = m_StrMsg + m_threadArray[i].threadHandle.Priority.ToString() + "] <<Suspened it>>\n";
                }
                Trace.WriteLine(m_StrMsg);
            }
            return true;
        }
        public bool ResumeThread(string strThreadName)
        {
            int iTreadIndex = GetThreadIdx(strThreadName);
            if (-1 == iTreadIndex)
            {
                return false;
            }
            ThreadState CurrentState, previousState;

            previousState = m_threadArray[iTreadIndex].threadHandle.ThreadState;
            m_threadArray[iTreadIndex].threadHandle.Resume();
            int iWaitcnt = 100000;
            // Spins without sleeping until the state is neither exactly Suspended nor exactly
            // SuspendRequested. CompareTo compares whole enum values, so a state that combines
            // Suspended with another flag already ends the loop.
            for (; ; )
            {
                CurrentState = m_threadArray[iTreadIndex].threadHandle.ThreadState;
                if ((CurrentState.CompareTo(ThreadState.Suspended) != 0)
                    && (CurrentState.CompareTo(ThreadState.SuspendRequested) != 0))

                {
                    break;
                }
                // The same 100000-count limit as SuspendThread; running out throws with the state
                // seen before Resume.
                if (0 > --iWaitcnt)
                {
                    throw new InvalidOperationException
                        (
                        "Failed to resume the thread, " + strThreadName +
                            " from state = " + previousState.ToString()
                        );
                }
            }
            return true;
        }
        public bool ResumeAllThreads()
        {
            string strMessage;

            if (m_iThreadCount == 0)
            {
                strMessage = "No threads existing in Thread Manager.\n";
                Trace.WriteLine(strMessage);
                return true;
            }

            strMessage = "Total number of Threads = " + m_iThreadCount.ToString() + "\n";
            for (int i = 0; i < m_iThreadCount; i++)
            {
                ThreadState CurrentState = m_threadArray[i].threadHandle.ThreadState;

                strMessage = strMessage + m_threadArray[i].threadHandle.Name + "->";
                strMessage = strMessage + CurrentState.ToString() + "  [Priority -> ";

                // Unlike ResumeThread, this tests flags bitwise, so any state carrying Suspended
                // or SuspendRequested is resumed. Every other state is reported as NA, and the
                // loop does not wait for the resume to take effect.
                if (((int)CurrentState & (int)ThreadState.Suspended) == (int)ThreadState.Suspended
                    || ((int)CurrentState & (int)ThreadState.SuspendRequested) == (int)ThreadState.SuspendRequested)
                {
                    m_threadArray[i].threadHandle.Resume();
                    strMessage = strMessage + m_threadArray[i].threadHandle.Priority.ToString() + "] <<Resume it>>\n";
                }
                else
                {
                    strMessage += "NA] <<CAN NOT resume it>>\n";
                }
                // As in the status report, the whole accumulated text is traced on each iteration.
                Trace.WriteLine(strMessage);
            }
            return true;
        }
        public bool AbortThread(string strThreadName)
        {
            int iTreadIndex = GetThreadIdx(strThreadName);
            if (-1 == iTreadIndex)
            {
                return false;
            }
            ThreadState previousState;
            previousState = m_threadArray[iTreadIndex].threadHandle.ThreadState;

            // Abort is requested, then the loop spins without sleeping until the state equals
            // exactly Stopped, throwing after the count runs out.
            m_threadArray[iTreadIndex].threadHandle.Abort();
            int iWaitcnt = 100000;
            for (; ; )
            {
                if (m_threadArray[iTreadIndex].threadHandle.ThreadState == ThreadState.Stopped)
                {
                    break;
                }
                if (0 > --iWaitcnt)
                {
                    throw new InvalidOperationException
                        (
                        "Failed to stop the thread, " + strThreadName +
                            " from state = " + previousState.ToString()
                        );
                }
            }
            return true;
        }
        public bool AbortAllThreads()
        {
            string strMessage;

            if (m_iThreadCount == 0)
            {
                strMessage = "No threads existing in Thread Manager.\n";
                Trace.WriteLine(strMessage);
                return true;
            }

            strMessage = "Total number of Threads = " + m_iThreadCount.ToString() + "\n";
            for (int i = 0; i < m_iThreadCount; i++)
            {
                ThreadState CurrentState = m_threadArray[i].threadHandle.ThreadState;

                strMessage = strMessage + m_threadArray[i].threadHandle.Name + "->";
                strMessage = strMessage + CurrentState.ToString() + "  [Priority -> ";

                // Only threads that are exactly Stopped or StopRequested are skipped. Unstarted
                // threads get Abort too, unlike SuspendAllThreads, which skips them. No wait
                // follows the abort.
                if (CurrentState == ThreadState.Stopped || CurrentState == ThreadState.StopRequested)
                {
                    strMessage += "NA] <<CAN NOT abort it>>\n";
                }
                else
                {
                    m_threadArray[i].threadHandle.Abort();
                    strMessage = strMessage + m_threadArray[i].threadHandle.Priority.ToString() + "] <<Stop it>>\n";
                }
                Trace.WriteLine(strMessage);
            }
            return true;
        }
    }
}

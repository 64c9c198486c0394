/*
 * Holds progress state for a protocol run and turns each status callback into a BackgroundWorker
 * progress report. InitChipRunStatus resets the cycle timer, cycle and protocol before a run, and
 * AddMessage fills a list that status values later index. UpdateStatus reads the PCR cycle from
 * Obj1 and a packed progress and message index from Obj2. It times each cycle advance to ask the
 * protocol for a remaining-time estimate, reports all of it, and copies the cycle into
 * FunctionalImageCapture's CurrentDataIndex. GetSingleton gives one shared instance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;

namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlChipRunStatus
    {
        static private Object syncLock = new Object();
        private BackgroundWorker m_BkgdWorker = null;
        private DoWorkEventArgs m_DoWorkEventArgs = null;
        private ArrayList m_aryMessages = new ArrayList();
        /// <summary>
        /// -1 means no cycle seen yet; a cycle step is timed only when this is already zero or
        /// more.
        /// </summary>
        private int m_CurrentPCRCycle = -1;
        private ProtocolModelTemplate m_Protocol = null;
        /// <summary>
        /// A year of 2000 marks the cycle timer as not started; UpdateStatus starts it at the first
        /// cycle of zero or more.
        /// </summary>
        private DateTime m_LastCycleTime = new DateTime(2000, 1, 1);

        // Object declaration for Singleton
        static private object instance;

        #region "Properties"
        public BackgroundWorker BkgdWorker
        {
            get { return m_BkgdWorker; }
            set { m_BkgdWorker = value; }
        }

        public DoWorkEventArgs DoWorkEventArgs
        {
            get { return m_DoWorkEventArgs; }
            set { m_DoWorkEventArgs = value; }
        }

        public int CurrentPCRCycle
        {
            get { return m_CurrentPCRCycle; }
            set { m_CurrentPCRCycle = value; }
        }
        #endregion

        public void ClearMessages()
        {
            m_aryMessages.Clear();
        }

        /// <summary>
        /// Returns the new message's index, which the caller can place above the low 8 bits of
        /// UpdateStatus's Obj2 to select this text.
        /// </summary>
        public int AddMessage(String msg)
        {
            return m_aryMessages.Add(msg);
        }

        /// <summary>
        /// Call before each run so the timer sentinel, protocol and cycle start fresh; the message
        /// list is kept, and ClearMessages empties it.
        /// </summary>
        public void InitChipRunStatus(ProtocolModelTemplate Protocol)
        {
            m_LastCycleTime = new DateTime(2000, 1, 1);
            m_Protocol = Protocol;
            m_CurrentPCRCycle = -1;
        }

        public int UpdateStatus(Object Obj1, Object Obj2)
        {
            // Cancellation is checked first and returns STF before any state changes;
            // m_DoWorkEventArgs must be set whenever a worker is.
            if (m_BkgdWorker != null && m_BkgdWorker.CancellationPending == true)
            {
                m_DoWorkEventArgs.Cancel = true;
                m_DoWorkEventArgs.Result = eErrorMsg.ERROR_NONE.ToString();
                return (int)STATE_RETURN.STF;
            }
            int Progress = 0;
            int iMsgIdx = 0;
            double EstRemainingTime = -1;

            // Obj1 indicates the current PCR cycle
            if (Obj1 != null)
            {
                int passedCurrentPCRCycle = (int)Obj1;
                if (m_LastCycleTime.Year == 2000 && passedCurrentPCRCycle >= 0)
                {
                    // We've started our timer
                    m_LastCycleTime = DateTime.Now;
                }

                // Only a forward step from a known cycle is timed: going from cycle 3 to 4
                // measures the time since the cycle-3 timestamp, while a repeated or backward
                // cycle keeps the old timestamp.
                if (m_CurrentPCRCycle != passedCurrentPCRCycle && m_CurrentPCRCycle < passedCurrentPCRCycle && m_CurrentPCRCycle >= 0)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan cycleDuration = now - m_LastCycleTime;
                    double estimatedRemainingDuration = 0;

                    if (m_Protocol != null && m_Protocol.ConstrainedModel)
                    {
                        estimatedRemainingDuration = m_Protocol.GetEstimatedProtocolRemainingTime(passedCurrentPCRCycle, cycleDuration);
                        // An estimate is requested only for constrained protocols, and a
                        // non-positive one is dropped so the report carries -1.
                        if (estimatedRemainingDuration > 0)
                        {
                            EstRemainingTime = estimatedRemainingDuration;
                        }
                    }
                    m_LastCycleTime = now;
                }
                m_CurrentPCRCycle = passedCurrentPCRCycle;
            }
            else
            {
                m_CurrentPCRCycle = -1;
            }

            // Obj2 indicates the Status
            // 8 LSB indicate the Progress (0 to 100)
            // the remaining bits indicate the index of message array
            if (Obj2 != null)
            {
                // Example: 0x0232 gives Progress 0x32 = 50 and message index 2; a negative value
                // shifts to a negative index and falls back to the default text.
                int temp = (int)Obj2;
                Progress = temp & 0xff;
                iMsgIdx = temp >> 8;
            }

            // The mask keeps Progress within 0 to 255, so values 101 to 255 are clamped to 100
            // before ReportProgress.
            if (Progress < 0)
            {
                Progress = 0;
            }
            else if (Progress > 100)
            {
                Progress = 100;
            }

            if (m_BkgdWorker != null)
            {
                ThreadsParamsInfo passedParams;
                passedParams.type = eThreadInfoType.RUN_PROTOCOL_STATUS;
                // An index outside the list shows the default text; with Obj2 null the index is 0,
                // so the first message appears if one exists.
                if (iMsgIdx >= 0 && iMsgIdx < m_aryMessages.Count)
                {
                    passedParams.strVal = (String)m_aryMessages[iMsgIdx];
                }
                else
                {
                    passedParams.strVal = "Running...";
                }
                passedParams.dVal = EstRemainingTime;
                passedParams.iVal = 0;
                // BackgroundWorker.ReportProgress throws InvalidOperationException unless the
                // worker has WorkerReportsProgress set.
                m_BkgdWorker.ReportProgress(Progress, passedParams);
            }

            // Runs on every call that was not cancelled, so a null Obj1 writes -1 here too.
            FunctionalImageCapture.GetSingleton().CurrentDataIndex = m_CurrentPCRCycle;

            return (int )STATE_RETURN.SUCCESS;
        }

        #region "Singleton"
        public static ControlChipRunStatus GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ControlChipRunStatus();
                    }
                }
            }
            return (ControlChipRunStatus)instance;
        }

        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
            }
        }
        #endregion
    }
}

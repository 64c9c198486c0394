/*
 * Sends messages out through a list of message interfaces and runs one background thread that
 * drains their receive queues, acknowledges incoming data messages and raises events for them.
 * Outgoing Normal messages can be tracked: a tracked entry is resent when a Nack with its ID
 * arrives or when 2000 ms pass without an Ack. Once an entry has more than ten tries, the handler
 * raises CommunicationError and drops every tracked entry. Callers and the receive thread share
 * the tracked list under a lock on the list itself. StartReceive begins receiving, and Dispose
 * signals the thread to stop and waits for it.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace FirmwareInterface
{
    public class AsyncMessageHandler : IDisposable
    {
        /// <summary>
        /// Entries waiting for an Ack; callers of Send and the receive thread both change it,
        /// always inside lock(trackedMessages).
        /// </summary>
        private List<TrackedMessage> trackedMessages = new List<TrackedMessage>();
        /// <summary>
        /// Slot 0 of the wait array in ReceiveThread; Dispose sets it so the thread wakes at once
        /// rather than after the 250 ms timeout.
        /// </summary>
        private EventWaitHandle abortEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        private bool disposed = false;

        private List<MessageInterface> messageInterfaces;
        /// <summary>
        /// Last ID handed out by GenerateMessageID; starting at 1 makes the first generated ID 2.
        /// </summary>
        private int currentMessageID = 1;
        private object messageIDLock = new object();

        private Thread receiveThread;

        private bool doAbort;

        /// <summary>
        /// Ensures receiveThread is started at most once, and lets Dispose abort and join only a
        /// thread that was actually started.
        /// </summary>
        private bool startReceiveThread = false;

        public event EventHandler CommunicationError;
        public event MessageReceivedEventHandler MessageReceived;

        public AsyncMessageHandler(List<MessageInterface> messageInterfaces)
        {
            this.messageInterfaces = messageInterfaces;

            startReceiveThread = false;
            receiveThread = new Thread(ReceiveThread);
        }

        public void StartReceive()
        {
            if (!startReceiveThread)
            {
                receiveThread.Start();

                startReceiveThread = true;
            }
        }


        /// <summary>
        /// Only messages with a positive ID that are not debug and are of type Normal get tracked;
        /// Acks, Nacks, Done, Error and ID 0 go out once with no retries. TryCount 1 counts this
        /// first send, and the entry is added before queuing so a fast Ack can find it.
        /// </summary>
        public void Send(Message message, bool track)
        {
            if (track && message.ID > 0 && message.IsDebug == false && message.MessageType == MessageTypes.Normal)
            {
                TrackedMessage trackedMessage = new TrackedMessage();
                trackedMessage.OriginalMessage = message;
                trackedMessage.TryCount = 1;
                trackedMessage.LastTryTime = DateTime.Now;

                lock (trackedMessages)
                {
                    trackedMessages.Add(trackedMessage);
                }
            }

            Send(message);
        }

        /// <summary>
        /// A message whose MessageInterface is null is queued on every interface; otherwise it goes
        /// only to the interface equal to it.
        /// </summary>
        public void Send(Message message)
        {
            foreach (MessageInterface messageInterface in messageInterfaces)
            {
                if ((message.MessageInterface == null) || (message.MessageInterface == messageInterface))
                    messageInterface.Queue(message);
            }
        }

        /// <summary>
        /// Each loop waits up to 250 ms, drains all received messages, then checks tracked
        /// timeouts. A null or empty interface list returns at once, so nothing is received and
        /// nothing is retried. A thread abort from Dispose is caught so the thread ends quietly.
        /// </summary>
        protected void ReceiveThread()
        {
            try
            {
                if (messageInterfaces == null)
                {
                    Logger.Log.Append("Exit AysncMessageHandler ReceiveThread()");
                    return;
                }
                if (messageInterfaces.Count == 0)
                {
                    Logger.Log.Append("Exit AysncMessageHandler ReceiveThread()");
                    return;
                }
                Logger.Log.Append("Start AysncMessageHandler ReceiveThread().messageInterfaces.Count=" + messageInterfaces.Count.ToString());

                // Index 0 is the abort event and index i+1 maps to messageInterfaces[i]. With two
                // interfaces the array has three handles, and WaitAny returning 2 means
                // messageInterfaces[1].
                WaitHandle[] waitHandles = new WaitHandle[messageInterfaces.Count + 1];
                waitHandles[0] = abortEvent;
                for (int ii = 0; ii < messageInterfaces.Count; ii++)
                    waitHandles[ii + 1] = messageInterfaces[ii].ReceiveEvent;
                // Scratch list reused for each Ack or Nack and cleared before use.
                List<TrackedMessage> trackedMessagesToRemove = new List<TrackedMessage>();

                while (!doAbort)
                {

                    // On timeout this returns WaitHandle.WaitTimeout, which falls through, so the
                    // retry check below still runs every 250 ms with no traffic.
                    int handleIndex = WaitHandle.WaitAny(waitHandles, 250, false);
                    if (handleIndex == 0 || doAbort)
                    {
                        return;
                    }

                    while (!doAbort)
                    {
                        Message message = null;
                        // First try the interface whose event fired; if it is empty, or the wait
                        // timed out, poll each interface in order. The drain loop ends only when
                        // every queue is empty.
                        if ((handleIndex != WaitHandle.WaitTimeout) && (handleIndex > 0) && (handleIndex <= messageInterfaces.Count))
                            message = messageInterfaces[handleIndex - 1].TryReceiveDequeue();

                        if (message == null)
                        {
                            foreach (MessageInterface messageInterface in messageInterfaces)
                            {
                                message = messageInterface.TryReceiveDequeue();
                                if (message != null)
                                    break;
                            }
                        }

                        if (message != null)
                        {
                            switch (message.MessageType)
                            {
                                case MessageTypes.Ack:
                                case MessageTypes.Nack:
                                    // Several tracked entries can share one ID; all matches are
                                    // collected, and the first in list order is the one kept for
                                    // retry.
                                    if (message.ID > 0 && message.IsDebug == false)
                                    {
                                        TrackedMessage firstTrackedMessage = null;
                                        trackedMessagesToRemove.Clear();

                                        lock (trackedMessages)
                                        {
                                            foreach (TrackedMessage trackedMessage in trackedMessages)
                                            {
                                                if (trackedMessage.OriginalMessage.ID == message.ID)
                                                {
                                                    trackedMessagesToRemove.Add(trackedMessage);

                                                    if (firstTrackedMessage == null)
                                                        firstTrackedMessage = trackedMessage;
                                                }
                                            }
                                        }

                                        if (firstTrackedMessage != null)
                                        {
                                            // An Ack removes every matching entry. A Nack removes
                                            // the duplicates but keeps the first and resends it at
                                            // once. If its TryCount already exceeds 10, it raises
                                            // the error and clears the list instead. For example,
                                            // a Nack at TryCount 10 makes it 11 and resends; the
                                            // next Nack raises the error.
                                            if (message.MessageType == MessageTypes.Ack)
                                            {
                                                lock (trackedMessages)
                                                {
                                                    foreach (TrackedMessage t in trackedMessagesToRemove)
                                                        trackedMessages.Remove(t);
                                                }
                                            }
                                            else
                                            {
                                                lock (trackedMessages)
                                                {
                                                    foreach (TrackedMessage t in trackedMessagesToRemove)
                                                    {
                                                        if (t != firstTrackedMessage)
                                                            trackedMessages.Remove(t);
                                                    }
                                                }

                                                if (firstTrackedMessage.TryCount > 10)
                                                {
                                                    OnCommunicationError();

                                                    lock (trackedMessages)
                                                    {
                                                        trackedMessages.Clear();
                                                    }
                                                }
                                                else
                                                {
                                                    firstTrackedMessage.LastTryTime = DateTime.Now;
                                                    firstTrackedMessage.TryCount++;
                                                    // track is false so the resend adds no second entry;
                                                    // the existing entry keeps the count.
                                                    Send(firstTrackedMessage.OriginalMessage, false);
                                                }
                                            }
                                        }
                                    }
                                    break;

                                case MessageTypes.Normal:
                                case MessageTypes.Done:
                                case MessageTypes.Error:
                                    // Each Normal, Done or Error message is acknowledged on the
                                    // interface it came from, with its own ID so the peer can
                                    // match it, except messages named "rtd". All of them are still
                                    // delivered. Any message type not listed in this switch is
                                    // dequeued and ignored.
                                    if (message.Name != "rtd")
                                    {
                                        Message ackMessage = new Message(MessageTypes.Ack, message.ID);
                                        ackMessage.MessageInterface = message.MessageInterface;
                                        Send(ackMessage, false);
                                    }

                                    OnHandleMessage(message);
                                    break;
                            }
                        }
                        else
                        {
                            // No interface has anything left, so fall through to the timeout
                            // check.
                            break;
                        }
                    }

                    //check on tracked messages
                    DateTime cur = DateTime.Now;
                    // An entry resends when more than 2000 ms have passed since its last try.
                    // Counting the first send as try 1, the timeout seen at TryCount 11 raises the
                    // error, so the message goes out 11 times. Clearing waits until after the
                    // foreach because the list cannot change while it is enumerated. The error can
                    // fire once per expired entry in the same pass.
                    bool doClearTrackedMessages = false;
                    lock (trackedMessages)
                    {
                        foreach (TrackedMessage trackedMessage in trackedMessages)
                        {
                            TimeSpan ts = cur - trackedMessage.LastTryTime;
                            if (ts.TotalMilliseconds > 2000)
                            {
                                if (trackedMessage.TryCount > 10)
                                {
                                    doClearTrackedMessages = true;
                                    OnCommunicationError();
                                }
                                else
                                {
                                    trackedMessage.LastTryTime = cur;
                                    trackedMessage.TryCount++;
                                    Send(trackedMessage.OriginalMessage, false);
                                }
                            }
                        }
                        if (doClearTrackedMessages)
                            trackedMessages.Clear();
                    }
                }
            }
            catch (ThreadAbortException)
            {

            }
        }


        /// <summary>
        /// Runs on the receive thread, so further receiving waits until the handlers return.
        /// </summary>
        protected virtual void OnHandleMessage(Message message)
        {
            if (MessageReceived != null)
                MessageReceived(this, new MessageEventArgs(message));
        }

        /// <summary>
        /// Raised from the receive thread, from either the Nack path or the timeout check.
        /// </summary>
        protected virtual void OnCommunicationError()
        {
            if (CommunicationError != null)
                CommunicationError(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cycles through 1..64: after 64, (64 % 64) + 1 gives 1. The lock makes the update and
        /// read one step across threads.
        /// </summary>
        protected int GenerateMessageID()
        {
            lock (messageIDLock)
            {
                currentMessageID = (currentMessageID % 64) + 1;
                return currentMessageID;
            }
        }

        /// <summary>
        /// Passes false, which does nothing in Dispose(bool) because all its work is under
        /// disposing.
        /// </summary>
        ~AsyncMessageHandler()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting doAbort and the abort event first lets the thread leave its loop on its own
        /// before Abort and Join. The disposed flag makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    doAbort = true;

                    if (abortEvent != null)
                        abortEvent.Set();
                    if (startReceiveThread)
                    {
                        receiveThread.Abort();
                        receiveThread.Join();
                    }

                    disposed = true;
                }
            }
        }
    }
}

/*
 * Sends messages through one or more MessageInterface instances and runs a background thread that
 * receives, acknowledges and dispatches incoming messages. Outgoing Normal messages with an ID may
 * be tracked. A tracked message is resent on a Nack, or after 2000 ms without an Ack. After more
 * than 10 tries, CommunicationError is raised and every tracked message is dropped. Incoming
 * Normal, Done and Error messages are acked, except those named "rtd", and are handed to the
 * virtual OnHandleMessage. StartReceive must be called before anything is received, and Dispose
 * stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Ports;

namespace FirmwareInterface
{
    /// <summary>
    /// Bookkeeping for one outgoing message that awaits an Ack. TryCount counts sends, including
    /// the first.
    /// </summary>
    public class TrackedMessage
    {
        public Message OriginalMessage;
        public DateTime LastTryTime;
        public int TryCount;
    }

    public class AsyncMessageHandler : IDisposable
    {
        /// <summary>
        /// Both events are raised on the receive thread, not on the caller's thread.
        /// </summary>
        public event EventHandler CommunicationError;
        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// The list's order fixes each interface's index in the receive thread's wait array (index
        /// + 1).
        /// </summary>
        private List<MessageInterface> messageInterfaces;

        /// <summary>
        /// Shared by callers of Send and by the receive thread; always locked on itself.
        /// </summary>
        private List<TrackedMessage> trackedMessages = new List<TrackedMessage>();
        private Thread receiveThread;
        /// <summary>
        /// Sits at index 0 of the wait array, so a WaitAny result of 0 means stop.
        /// </summary>
        private EventWaitHandle abortEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

        /// <summary>
        /// GenerateMessageID increments before returning, so the first ID handed out is 2; IDs then
        /// cycle through 1..64.
        /// </summary>
        private int currentMessageID = 1;
        private Object messageIDLock = new Object();
        private bool doAbort;

        private bool disposed;
        /// <summary>
        /// Records whether the thread was started. A Thread can be started only once, and Dispose
        /// aborts it only when this is true.
        /// </summary>
        private bool startReceiveThread;

        public AsyncMessageHandler(List<MessageInterface> messageInterfaces)
        {
            this.messageInterfaces = messageInterfaces;
            startReceiveThread = false;
            // Created here but not started until StartReceive.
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
        /// A message is tracked only if track is true, its ID is above 0, it is not debug and its
        /// type is Normal. Acks and resends are sent with track false, so they never add entries.
        /// The entry is added before queuing, so a fast Ack finds it.
        /// </summary>
        public void Send(Message message, bool track)
        {
            if (track && message.ID > 0 && message.IsDebug == false && message.MessageType == MessageTypes.Normal)
            {
                TrackedMessage tm = new TrackedMessage();
                tm.OriginalMessage = message;
                tm.TryCount = 1;
                tm.LastTryTime = DateTime.Now;

                lock (trackedMessages)
                {
                    trackedMessages.Add(tm);
                }
            }

            Send(message);
        }

        /// <summary>
        /// Queues the message on the interface named by message.MessageInterface, or on every
        /// interface when that is null. Queue only enqueues; each interface writes from its own
        /// thread.
        /// </summary>
        public void Send(Message message)
        {
            foreach (MessageInterface messageInterface in messageInterfaces)
            {
                if (message.MessageInterface == null || message.MessageInterface == messageInterface)
                {
                    messageInterface.Queue(message);
                }
            }
        }

        /// <summary>
        /// Runs until doAbort is set or the abort event fires. Each pass drains all received
        /// messages, then checks tracked messages for resend or give-up.
        /// </summary>
        protected void ReceiveThread()
        {
            try
            {
                // wait handle array, place each waithandle in array and remember position of abort handle
                WaitHandle[] waitHandles = new WaitHandle[messageInterfaces.Count + 1];

                waitHandles[0] = abortEvent;
                for (int i = 0; i < messageInterfaces.Count; i++)
                {
                    waitHandles[i + 1] = messageInterfaces[i].ReceiveEvent;
                }

                Message message;
                List<TrackedMessage> matchingTrackedMessages = new List<TrackedMessage>();

                while (!doAbort)
                {
                    // wait for receive event or abort/timeout
                    int result = WaitHandle.WaitAny(waitHandles, 250);

                    if (result == 0 || doAbort)
                        return;

                    // process all received messages
                    while (!doAbort)
                    {
                        message = null;

                        // The interface that signalled is tried first. Once it is empty, every
                        // interface is scanned, because each auto-reset event was consumed by the
                        // wait, or never waited for, on the other interfaces.
                        if (result != WaitHandle.WaitTimeout && result > 0 && result <= messageInterfaces.Count)
                        {
                            message = messageInterfaces[result - 1].TryReceiveDequeue();
                        }

                        if (message == null)
                        {
                            // check all message interfaces
                            foreach (MessageInterface mi in messageInterfaces)
                            {
                                message = mi.TryReceiveDequeue();
                                if (message != null)
                                    break;
                            }
                        }

                        // no more received messages, move on
                        if (message == null)
                            break;

                        // ack, nack or normal message?
                        switch (message.MessageType)
                        {
                            case MessageTypes.Ack:
                            case MessageTypes.Nack:

                                // ignore messages without an id, and debug messages
                                if (message.ID > 0 && message.IsDebug == false)
                                {
                                    TrackedMessage firstMatch = null;
                                    matchingTrackedMessages.Clear();

                                    lock (trackedMessages)
                                    {
                                        // More than one entry can share an ID, for example when
                                        // the same message is sent twice with tracking or IDs wrap
                                        // at 64.
                                        foreach (TrackedMessage matchingTrackedMessage in trackedMessages)
                                        {
                                            if (matchingTrackedMessage.OriginalMessage.ID == message.ID)
                                            {
                                                matchingTrackedMessages.Add(matchingTrackedMessage);
                                                if (firstMatch == null)
                                                    firstMatch = matchingTrackedMessage;
                                            }
                                        }
                                    }

                                    // This break leaves the switch, not the loop, so an Ack or
                                    // Nack for an untracked ID is dropped.
                                    if (firstMatch == null)
                                        break;

                                    // An Ack removes every entry with that ID.
                                    if (message.MessageType == MessageTypes.Ack)
                                    {
                                        lock (trackedMessages)
                                        {
                                            foreach (TrackedMessage matchingTrackedMessage in matchingTrackedMessages)
                                            {
                                                trackedMessages.Remove(matchingTrackedMessage);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        lock (trackedMessages)
                                        {
                                            // On a Nack, only the first match is kept and resent;
                                            // other entries with the same ID are dropped.
                                            foreach (TrackedMessage matchingTrackedMessage in matchingTrackedMessages)
                                            {
                                                if (matchingTrackedMessage != firstMatch)
                                                {
                                                    trackedMessages.Remove(matchingTrackedMessage);
                                                }
                                            }
                                        }

                                        // TryCount starts at 1 and grows by one per resend, so the
                                        // error comes on the Nack that follows the 11th send. The
                                        // clear then drops every tracked message, not only this
                                        // one.
                                        if (firstMatch.TryCount > 10)
                                        {
                                            OnCommunicationError();

                                            lock (trackedMessages)
                                            {
                                                trackedMessages.Clear();
                                            }
                                        }
                                        else
                                        {
                                            firstMatch.LastTryTime = DateTime.Now;
                                            firstMatch.TryCount++;

                                            // Resent with track false, so no second entry is
                                            // created.
                                            Send(firstMatch.OriginalMessage, false);
                                        }
                                    }
                                }
                                break;

                            case MessageTypes.Normal:
                            case MessageTypes.Done:
                            case MessageTypes.Error:

                                // send ack if normal message received
                                if (message.Name != "rtd")
                                {
                                    Message ack = new Message(MessageTypes.Ack, message.ID);
                                    ack.MessageInterface = message.MessageInterface;
                                    Send(ack, false);
                                }

                                // pass all received normal messages to controller to receive 
                                OnHandleMessage(message);

                                break;
                        }
                    }

                    // check tracked messages for resend
                    DateTime currentTime = DateTime.Now;
                    bool error = false;

                    lock (trackedMessages)
                    {
                        foreach (TrackedMessage trackedMessage in trackedMessages)
                        {
                            if ((currentTime - trackedMessage.LastTryTime).TotalMilliseconds > 2000)
                            {
                                if (trackedMessage.TryCount > 10)
                                {
                                    error = true;
                                    OnCommunicationError();
                                }
                                else
                                {
                                    trackedMessage.LastTryTime = currentTime;
                                    trackedMessage.TryCount++;

                                    Send(trackedMessage.OriginalMessage, false);
                                }
                            }
                        }

                        // The clear is deferred until after the foreach, because changing a List
                        // during enumeration throws InvalidOperationException.
                        if (error)
                        {
                            trackedMessages.Clear();
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Runs on the receive thread, so MessageReceived handlers block further receiving while
        /// they run.
        /// </summary>
        protected virtual void OnHandleMessage(Message message)
        {
            if (MessageReceived != null)
                MessageReceived(this, new MessageEventArgs(message));
        }

        protected virtual void OnCommunicationError()
        {
            if (CommunicationError != null)
                CommunicationError(this, EventArgs.Empty);
        }

        /// <summary>
        /// Example: 64 gives (64 % 64) + 1 = 1 and 1 gives 2, so IDs never reach 0 and stay in
        /// 1..64.
        /// </summary>
        protected int GenerateMessageID()
        {
            lock (messageIDLock)
            {
                currentMessageID = (currentMessageID % 64) + 1;
                
                return currentMessageID;
            }
        }

        // Destructor
        ~AsyncMessageHandler()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true); // Dispose of unmanaged resources.

            GC.SuppressFinalize(this); // Suppress finalization (no additional finalizations required)
        }

        /// <summary>
        /// Only the disposing path does work; the finalizer path does nothing. The flag and event
        /// let the thread return at its next check, and Abort ends it if it is busy. disposed is
        /// set only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.

                    // terminate receive thread before dispose
                    
                    // stop thread to receive from sexport port
                    doAbort = true;

                    if (abortEvent != null)
                        abortEvent.Set();

                    if (startReceiveThread)
                    {
                        receiveThread.Abort();
                        // Join waits for the thread to end, so no callbacks run after Dispose
                        // returns.
                        receiveThread.Join();
                    }

                    // Note disposing has been done.
                    disposed = true;
                }
            }
        }
    }
}

/*
 * Base transport with a transmit queue and a receive queue, each locked on itself, and an
 * auto-reset event that is signalled after every enqueue. Callers post outgoing messages with
 * Queue; a subclass's transmit thread waits on txEvent and drains with TryDequeue. A subclass
 * calls Receive for each parsed message, and AsyncMessageHandler waits on ReceiveEvent and drains
 * with TryReceiveDequeue. Open, Close, Reset and Send do nothing here. TrafficIn and TrafficOut
 * report raw text for logging.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace FirmwareInterface
{
    public class DataTrafficEventArgs : EventArgs
    {
        public string Data { get; private set; }

        public DataTrafficEventArgs(string data)
        {
            Data = data;
        }
    }

    public class MessageInterface
    {
        public EventWaitHandle ReceiveEvent
        {
            get { return rxEvent; }
        }

        public event DataTrafficEventHandler TrafficIn;
        public event DataTrafficEventHandler TrafficOut;

        /// <summary>
        /// Auto-reset: several enqueues before a wait collapse into one signal, so consumers must
        /// drain until the dequeue returns null.
        /// </summary>
        protected AutoResetEvent rxEvent = new AutoResetEvent(false);
        protected AutoResetEvent txEvent = new AutoResetEvent(false);

        private Queue<Message> rxQueue = new Queue<Message>();
        private Queue<Message> txQueue = new Queue<Message>();

        public virtual void Send(Message message) { }

        public void Queue(Message message) {
            lock (txQueue)
            {
                txQueue.Enqueue(message);
            }

            // Set after the lock is released, so the woken thread can take the lock at once.
            txEvent.Set();
        }

        /// <summary>
        /// Never blocks; returns null when the queue is empty.
        /// </summary>
        public Message TryDequeue()
        {
            lock (txQueue)
            {
                if (txQueue.Count == 0)
                    return null;

                return txQueue.Dequeue();
            }
        }

        public Message TryReceiveDequeue()
        {
            lock (rxQueue)
            {
                if (rxQueue.Count == 0)
                    return null;

                return rxQueue.Dequeue();
            }
        }

        protected void Receive(Message message) {
            lock (rxQueue)
            {
                rxQueue.Enqueue(message);
            }

            rxEvent.Set();
        }

        public virtual void Open() { }

        public virtual void Close() { }

        public virtual void Reset() { }

        public virtual void Reset(int mode) { }

        protected void OnTrafficIn(string data)
        {
            if (TrafficIn != null)
                TrafficIn(this, new DataTrafficEventArgs(data));
        }

        protected void OnTrafficOut(string data)
        {
            if (TrafficOut != null)
                TrafficOut(this, new DataTrafficEventArgs(data));
        }
    }
}

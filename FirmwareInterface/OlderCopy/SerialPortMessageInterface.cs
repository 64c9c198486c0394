/*
 * MessageInterface over a serial port. Incoming bytes arrive through the SerialPort.DataReceived
 * event, where port_DataReceived builds frames from start character to end character. A complete
 * frame is parsed with Message.FromString and passed to Receive, while a bad or overlong frame
 * gets a Nack on the transmit queue. Open starts TransmitThread, which waits on txEvent or
 * abortEvent and writes the text of each queued message. Close stops that thread and closes the
 * port, and Reset drops a partial frame and the port's buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO.Ports;
using System.Threading;

namespace FirmwareInterface
{
    public class SerialPortMessageInterface : MessageInterface
    {
        /// <summary>
        /// Caps both a received frame, where reaching 256 stored characters triggers a Nack, and a
        /// transmitted string, where longer texts are not written.
        /// </summary>
        static int maxMessageLength = 256;

        private int speed;

        private SerialPort serialPort;
        private string portNumber;

        private char[] messageBuffer; //BufferArray for the message currently being received
        private char[] receiveBuffer;

        /// <summary>
        /// -1 means no frame is in progress. Its default of 0 means characters received before any
        /// start character or Reset are stored as a frame in progress.
        /// </summary>
        private int currentMessageBufferIndex;

        private Thread transmitThread;

        /// <summary>
        /// Auto-reset, at index 1 of the transmit wait array, so a result of 1 ends the thread.
        /// </summary>
        private EventWaitHandle abortEvent;
        private bool doAbort;

        public SerialPort SerialPort
        {
            get { return serialPort; }
        }

        public SerialPortMessageInterface(int portNumber, int speed)
            : this("COM" + portNumber, speed)
        {
       }

        public SerialPortMessageInterface(string portNumber, int speed)
        {
            this.portNumber = portNumber;

            this.serialPort = new SerialPort(portNumber, speed, Parity.None, 8, StopBits.One);
            this.serialPort.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
            serialPort.ReadTimeout = 500;
            // A write blocked for 2000 ms throws TimeoutException, which TransmitThread catches,
            // and the message is dropped.
            serialPort.WriteTimeout = 2000;

            messageBuffer = new char[4096];
            receiveBuffer = new char[4096];

            abortEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        /// <summary>
        /// The event and flag are reset, and a new thread is created on each call, so the interface
        /// can be opened again after Close.
        /// </summary>
        public override void Open()
        {
            serialPort.Open();

            abortEvent.Reset();
            doAbort = false;
            
            transmitThread = new Thread(TransmitThread);
            transmitThread.Start();
        }

        public override void Close()
        {
            doAbort = true;
            abortEvent.Set();
            
            // The flag and event let the thread leave on its own. Where the runtime supports it,
            // Abort ends it if it is blocked in Write, which can last up to WriteTimeout (2000 ms).
            try
            {
                transmitThread.Abort();
            }
            catch (PlatformNotSupportedException) { }
            // The port is closed only after the thread has ended, so no write runs on a closed
            // port.
            transmitThread.Join();

            serialPort.Close();
        }

        public override void Reset()
        {
            // Drops any partial frame; receiving resumes at the next start character.
            currentMessageBufferIndex = -1;

            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
        }

        public override void Reset(int mode)
        {
            // Same DTR/RTS mode sequence as SerialPortBootInterface.Boot, followed by Reset().
            serialPort.RtsEnable = false;
            serialPort.DtrEnable = false;

            Thread.Sleep(350);

            for (int i = 6; i >= 0; i--)
            {
                serialPort.DtrEnable = (mode & (1 << i)) > 0;
                serialPort.RtsEnable = true;

                Thread.Sleep(2);
                serialPort.RtsEnable = false;
            }


            Reset();
        }

        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // this handler gets called if one or more bytes are in the serial port buffer
            // it extracts messages adn triggers the event.
            {
                // Reads the bytes available now as characters, decoded with the port's Encoding.
                int count = serialPort.Read(receiveBuffer, 0, serialPort.BytesToRead);

                char c;
                int errParamInt;
                MessageErrorCodes errCode;

                for (int i = 0; i < count; i++)
                {
                    c = receiveBuffer[i];
                    // A start or debug start character always begins a new frame, discarding any
                    // partial one.
                    if (c == Message.StartCharacter || c == Message.StartDebugCharacter)
                    {
                        currentMessageBufferIndex = 0;
                        messageBuffer[currentMessageBufferIndex] = c;
                        currentMessageBufferIndex++;
                    }
                    else if (c == Message.EndCharacter && currentMessageBufferIndex > 3)
                    {
                        if (currentMessageBufferIndex > 0)
                        {
                            // The text runs from the start character up to, but not including, the
                            // end character.
                            string s = new string(messageBuffer, 0, currentMessageBufferIndex);
                            
                            OnTrafficIn(s);

                            Message m = Message.FromString(s, out errParamInt, out errCode);
                            if (m == null)
                            {
                                // On a parse failure, a Nack with the ID and error code from
                                // FromString goes straight onto this interface's transmit queue,
                                // untracked.
                                Queue(new Message(MessageTypes.Nack, errParamInt, new IntParameter((int)errCode)));
                            }
                            else
                            {
                                Receive(m);
                            }
                        }

                        // Back to idle until the next start character.
                        currentMessageBufferIndex = -1;
                    }
                    else if (currentMessageBufferIndex >= 0)
                    {
                        // Example: a start character plus 255 more makes the index 256, so the
                        // next character resets the receiver, queues a Nack with code 11 and is
                        // itself dropped.
                        if (currentMessageBufferIndex >= maxMessageLength)
                        {
                            // the received message seems too long, reset receiver 
                            currentMessageBufferIndex = -1;

                            // send Nack
                            int messageID = Message.TryParseID(messageBuffer);
                            Queue(new Message(MessageTypes.Nack, messageID, new IntParameter((int)11)));
                            continue;
                        }

                        messageBuffer[currentMessageBufferIndex] = c;
                        currentMessageBufferIndex++;
                    }
                }
            }
        }

        protected void TransmitThread()
        {
            try
            {
                WaitHandle[] waitHandles = new WaitHandle[2];
                waitHandles[0] = txEvent;
                waitHandles[1] = abortEvent;

                int i;
                char[] txBuffer = new char[maxMessageLength];
                Message message = null;

                while (!doAbort)
                {
                    // wait for new tx message, abort or timeout
                    i = WaitHandle.WaitAny(waitHandles, 250);

                    // process all tx messages
                    while (!doAbort)
                    {
                        message = null;

                        // check if wait returned by abort
                        if (i == 1 || doAbort)
                            return;
                            
                        message = TryDequeue();

                        if (message == null)
                            break;

                        string s = message.ToString();

                        OnTrafficOut(s);

                        // Texts longer than maxMessageLength are reported to TrafficOut but not
                        // written.
                        if (s.Length <= maxMessageLength)
                        {
                            s.CopyTo(0, txBuffer, 0, s.Length);
                            try
                            {
                                // Write errors are swallowed and the message is lost here; only
                                // tracked messages are resent, by AsyncMessageHandler.
                                serialPort.Write(txBuffer, 0, s.Length);
                            }
                            catch (TimeoutException) { }
                            catch (System.IO.IOException) { }
                            catch (InvalidOperationException) { }
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
        }
    }
}

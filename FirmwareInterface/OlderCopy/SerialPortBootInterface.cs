/*
 * BootInterface over a System.IO.Ports serial port set to 8 data bits, no parity and one stop bit,
 * reading and writing one byte at a time. It either owns a new port or shares the port of a
 * SerialPortMessageInterface. Boot and Reset(int) clock a 7-bit mode value to the target on the
 * DTR and RTS lines and then discard buffered data. Open and Close call the base class first, then
 * the port.
 */
using System.IO.Ports;
using System.Threading;

namespace FirmwareInterface
{
    public class SerialPortBootInterface : BootInterface
    {
        private int speed;
        private int portNumber;

        private SerialPort serialPort;

        private SerialPortMessageInterface messageSerialInterface;
        private byte[] readBuffer = new byte[512];
        private byte[] writeBuffer = new byte[512];

        public SerialPortBootInterface(int speed, int portNumber)
        {
            this.speed = speed;
            this.portNumber = portNumber;

            serialPort = new SerialPort("COM" + portNumber, speed, Parity.None, 8, StopBits.One);
           }

        public SerialPortBootInterface(SerialPortMessageInterface messageInterface)
        {
            this.serialPort = messageInterface.SerialPort;
            this.messageSerialInterface = messageInterface;
            this.speed = serialPort.BaudRate;
            // Expects a name of the form "COM<number>": "COM12" gives 12, and any other form makes
            // int.Parse throw.
            this.portNumber = int.Parse(serialPort.PortName.Substring(3));
        }

        public override void SetReadTimeout(int timeout)
        {
            // Governs ReadByte; when it expires, SerialPort.ReadByte throws TimeoutException.
            serialPort.ReadTimeout = timeout;
        }

        public override void Open()
        {
            base.Open();

            serialPort.Open();

            // Drops bytes left over from before the port was opened.
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
        }

        public override void Close()
        {
            base.Close();

            serialPort.Close();
        }

        public void Reset()
        {
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
        }

        public void Reset(int mode)
        {
            serialPort.RtsEnable = false;
            serialPort.DtrEnable = false;

            // Both lines are held low for 350 ms before the mode bits are sent.
            Thread.Sleep(350);

            // Sends bits 6 down to 0, each on DTR with a 2 ms RTS pulse. Example: mode 5 (0000101)
            // sets DTR low, low, low, low, high, low, high; bits above 6 are ignored.
            for (int i = 6; i >= 0; i--)
            {
                serialPort.DtrEnable = (mode & (1 << i)) > 0; 
                serialPort.RtsEnable = true;

                Thread.Sleep(2);
                serialPort.RtsEnable = false;
            }

            Reset();
        }

        public override void Purge()
        {
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();

            // Reads and discards anything that arrived after the discard calls.
            serialPort.ReadExisting();
        }

        /// <summary>
        /// Same line sequence as Reset(int), then discards buffers directly instead of calling
        /// Reset().
        /// </summary>
        public override void Boot(int mode)
        {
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

            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
        }

        public override void WriteByte(byte c)
        {
            // Writes through the first slot of writeBuffer.
            writeBuffer[0] = c;
            serialPort.Write(writeBuffer, 0, 1);
        }

        public override byte ReadByte()
        {
            // Blocks for up to ReadTimeout, then throws TimeoutException.
            return (byte)serialPort.ReadByte();
        }
        
        public override bool HasReceivedBytes()
        {
            return serialPort.BytesToRead > 0;
        }
    }
}

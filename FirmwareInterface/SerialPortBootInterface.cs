namespace FirmwareInterface;

/// <summary>
/// Interface class that provides the bootloader interface via the serial port.
/// </summary>
public class SerialPortBootInterface : BootInterface
{
  private int speed;
  private int portNumber;
  private System.IO.Ports.SerialPort serialPort;

  // Used to obtain the serial port from the message interface, and to hold its receive handler off
  // that port while this interface has it open
  private SerialPortMessageInterface messageSerialInterface;

  // Byte buffers to read and write from/to the serial port.
  private byte[] readBuffer = new byte[512];
  private byte[] writeBuffer = new byte[512];

  /// <summary>
  /// Initializes a new instance of the <see cref="SerialPortBootInterface"/> class.
  /// </summary>
  /// <param name="speed">The speed.</param>
  /// <param name="portNumber">The port number.</param>
  public SerialPortBootInterface(int speed, int portNumber)
  {
    this.speed = speed;
    this.portNumber = portNumber;
    this.serialPort = new System.IO.Ports.SerialPort("COM" + portNumber.ToString(), speed, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="SerialPortBootInterface"/> class.
  /// </summary>
  /// <param name="speed">speed.</param>
  /// <param name="portName">port name.</param>
  public SerialPortBootInterface(int speed, string portName)
  {
    this.speed = speed;
    // Expects "COM" followed by digits. A non-numeric suffix throws FormatException. The name is
    // rebuilt from the number.
    portNumber = int.Parse(portName.Substring(3));
    this.serialPort = new System.IO.Ports.SerialPort("COM" + portNumber.ToString(), speed, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="SerialPortBootInterface"/> class.
  /// </summary>
  /// <param name="messageInterface">The message interface (we use the port from there, but not the message functionality).</param>
  public SerialPortBootInterface(SerialPortMessageInterface messageInterface)
  {
    // Uses the message interface's port object. Open, Close and SetReadTimeout here act on that
    // interface's port, and opening an already open SerialPort throws InvalidOperationException.
    this.serialPort = messageInterface.SerialPort;
    this.messageSerialInterface = messageInterface;
    this.speed = serialPort.BaudRate;
    this.portNumber = int.Parse(serialPort.PortName.Substring(3));
  }

  public override void SetReadTimeout(int timeout)
  {
    // On a shared port this also changes the timeout the message interface uses.
    serialPort.ReadTimeout = timeout;
  }

  public override void Open()
  {
    base.Open();

    // Drops stale bytes right after opening, so they never reach an echo check or ReadResponse.
    // On a shared port the message interface's receive handler is detached first, or it would
    // consume the boot loader's bytes before ReadByte sees them.
    serialPort.Open();
    if (messageSerialInterface != null)
      serialPort.DataReceived -= messageSerialInterface.port_DataReceived;
    serialPort.DiscardInBuffer();
    serialPort.DiscardOutBuffer();
  }

  public override void Close()
  {
    base.Close();
    serialPort.Close();
    // The message interface gets its receive handler back (once, even after a failed Open).
    if (messageSerialInterface != null)
    {
      serialPort.DataReceived -= messageSerialInterface.port_DataReceived;
      serialPort.DataReceived += messageSerialInterface.port_DataReceived;
    }
  }

  public void Reset()
  {
    serialPort.DiscardInBuffer();
    serialPort.DiscardOutBuffer();
  }

  /// <summary>
  /// Same seven-bit DTR/RTS sequence as SerialPortMessageInterface.Reset(int), followed by clearing
  /// both buffers.
  /// </summary>
  public void Reset(int mode)
  {
    serialPort.RtsEnable = false;
    serialPort.DtrEnable = false;
    System.Threading.Thread.Sleep(350);

    for (int i = 6; i >= 0; i--)
    {
      serialPort.DtrEnable = (mode & (1 << i)) > 0;
      serialPort.RtsEnable = true;
      System.Threading.Thread.Sleep(2);
      serialPort.RtsEnable = false;
    }

    Reset();
  }

  public override void Purge()
  {
    serialPort.DiscardInBuffer();
    serialPort.DiscardOutBuffer();
    // ReadExisting also drains bytes still held by the SerialPort object after DiscardInBuffer.
    serialPort.ReadExisting();
  }

  /// <summary>
  /// Same mode sequence as Reset(int): bits 6 to 0 on DTR, each followed by an RTS pulse, then both
  /// buffers cleared.
  /// </summary>
  public override void Boot(int mode)
  {
    serialPort.RtsEnable = false;
    serialPort.DtrEnable = false;
    System.Threading.Thread.Sleep(350);

    for (int i = 6; i >= 0; i--)
    {
      serialPort.DtrEnable = (mode & (1 << i)) > 0;
      serialPort.RtsEnable = true;
      System.Threading.Thread.Sleep(2);
      serialPort.RtsEnable = false;
    }

    serialPort.DiscardInBuffer();
    serialPort.DiscardOutBuffer();
  }

  /// <summary>
  /// One byte per Write call; writeBuffer is reused across calls.
  /// </summary>
  public override void WriteByte(byte c)
  {
    writeBuffer[0] = c;
    serialPort.Write(writeBuffer, 0, 1);
  }

  public override byte ReadByte()
  {
    // Throws TimeoutException when nothing arrives within ReadTimeout; AutoBaudLock catches it to
    // retry.
    return (byte)serialPort.ReadByte();
  }

  public override bool HasReceivedBytes()
  {
    // Counts bytes already received without consuming them.
    return serialPort.BytesToRead > 0;
  }
}  

namespace FirmwareInterface;

/// <summary>
/// Message interface over a serial port. Uses a thread to handle transmission of messages.
/// </summary>
public class SerialPortMessageInterface : MessageInterface
{
  /// <summary>
  /// Speed of the serial port
  /// </summary>
  private int speed;

  /// <summary>
  /// The serial port connection
  /// </summary>
  private System.IO.Ports.SerialPort serialPort;

  /// <summary>
  /// Port number, as used by the serial port class
  /// </summary>
  private string portNumber;

  /// <summary>
  /// The message buffer.
  /// </summary>
  private char[] messageBuffer;

  /// <summary>
  /// The receive buffer.
  /// </summary>
  private char[] receiveBuffer;

  /// <summary>
  /// Index in the message buffer, where the next incoming character should be put.
  /// If this is negative, no message is in the buffer.
  /// </summary>
  private int currentMessageBufferIndex;

  /// <summary>
  /// Access to the port, in order to change properties
  /// </summary>
  /// <value>
  /// The serial port.
  /// </value>
  public System.IO.Ports.SerialPort SerialPort => serialPort;

  /// <summary>
  /// The transmit thread.
  /// </summary>
  private System.Threading.Thread transmitThread;

  /// <summary>
  /// Reception abortion event.
  /// </summary>
  private System.Threading.EventWaitHandle abortEvent;

  /// <summary>
  /// Flag that indicates, if the thread should treminate
  /// </summary>
  private bool doAbort;

  /// <summary>
  /// Upper bound, in characters, for one message when receiving and when transmitting.
  /// </summary>
  private static int maxMessageLength = 256;

  /// <summary>
  /// Initializes a new instance of the <see cref="SerialPortMessageInterface"/> class.
  /// </summary>
  /// <param name="portNumber">The COM port Number (i.e. 7).</param>
  /// <param name="speed">The speed (i.e. 115200).</param>
  public SerialPortMessageInterface(int portNumber, int speed) : this($"COM{portNumber}", speed)
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="SerialPortMessageInterface"/> class.
  /// </summary>
  /// <param name="portNumber">The COM port Number (i.e. "COM0").</param>
  /// <param name="speed">The speed (i.e. 115200).</param>
  public SerialPortMessageInterface(string portNumber, int speed)
  {
    this.portNumber = portNumber;
    this.serialPort = new System.IO.Ports.SerialPort(portNumber, speed, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
    this.serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(port_DataReceived);
    // The port object is shared with a SerialPortBootInterface built on this instance, whose
    // SetReadTimeout overwrites this value.
    this.serialPort.ReadTimeout = 500;
    this.serialPort.WriteTimeout = 2000;

    // messageBuffer never holds more than maxMessageLength characters. receiveBuffer takes the raw
    // chunk of one DataReceived call.
    this.messageBuffer = new char[maxMessageLength * 16];
    this.receiveBuffer = new char[maxMessageLength * 16];
    this.abortEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
  }

  public override void Open()
  {
    serialPort.Open();

    // abortEvent is cleared before the new thread starts, so a Set left by an earlier Close cannot
    // end that thread at once.
    abortEvent.Reset();
    doAbort = false;
    transmitThread = new System.Threading.Thread(TransmitThread);
    transmitThread.Start();
  }

  public override void Close()
  {
    // close thread
    doAbort = true;
    // The flag and the event end the wait loop. Where the runtime supports it, Abort also ends a
    // thread that is inside Write, and its ThreadAbortException is caught in TransmitThread;
    // otherwise Write returns after WriteTimeout. Join returns before the port closes.
    abortEvent.Set();
    try
    {
      transmitThread.Abort();
    }
    catch (System.PlatformNotSupportedException)
    { }
    transmitThread.Join();

    // close interface
    serialPort.Close();
  }

  public override void Reset()
  {
    // -1 means no message is in progress, so characters before the next start character are
    // dropped.
    currentMessageBufferIndex = -1;

    serialPort.DiscardInBuffer();
    serialPort.DiscardOutBuffer();
  }

  public override void Reset(int mode)
  {
    serialPort.RtsEnable = false;
    serialPort.DtrEnable = false;
    System.Threading.Thread.Sleep(350);

    // Sends bits 6 down to 0 of mode, most significant first. DTR carries the bit level, and a 2
    // ms RTS pulse follows each bit. Example: mode 5 gives DTR low for bits 6 to 3, then high,
    // low, high.
    for (int i = 6; i >= 0; i--)
    {
      serialPort.DtrEnable = (mode & (1 << i)) > 0;
      serialPort.RtsEnable = true;
      System.Threading.Thread.Sleep(2);
      serialPort.RtsEnable = false;
    }

    // Clears the framing state and both port buffers, so bytes received during the sequence are
    // dropped.
    Reset();
  }

  // =============
  // receive thread
  // =============

  /// <summary>
  /// Handles the DataReceived event of the _port control.
  /// </summary>
  /// <param name="sender">The source of the event.</param>
  /// <param name="e">The <see cref="System.IO.Ports.SerialDataReceivedEventArgs"/> instance containing the event data.</param>
  internal void port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
  {
    // Runs on a thread-pool thread and reads only what is already buffered. A message can span
    // several calls, which is why the framing state lives in fields.
    int receiveCount = serialPort.Read(receiveBuffer, 0, serialPort.BytesToRead);

    for (int i = 0; i < receiveCount; i++)
    {
      char c = receiveBuffer[i];

      // A start character always restarts framing and discards any partial message.
      if (c == Message.StartCharacter || c == Message.StartDebugCharacter)
      {
        currentMessageBufferIndex = 0;
        messageBuffer[currentMessageBufferIndex] = c;
        currentMessageBufferIndex++;
      }
      else if (c == Message.EndCharacter && currentMessageBufferIndex > 3)
      {
        // Reached only with more than 3 characters buffered. The end character of a shorter frame
        // is stored as data by the else branch. The end character is not part of messageString.
        if (currentMessageBufferIndex > 0)
        {
          // translate char array in string
          string messageString = new string(this.messageBuffer, 0, currentMessageBufferIndex);
          // Reported before parsing, so malformed frames show up in the traffic log too.
          OnTrafficIn(messageString);

          // parse string into message
          int errorId;
          MessageErrorCodes parsingErrorCode;
          Message message = Message.FromString(messageString, out errorId, out parsingErrorCode);

          // if parsing fails, send NACK
          if (message == null)
          {
            // The NACK carries the ID FromString could recover and the parse error code. It goes
            // through the transmit queue, not Send.
            Queue(new Message(MessageTypes.Nack, errorId, new IntParameter((int)parsingErrorCode)));
          }
          // if parsing success, queue message
          else
          {
            Receive(message);
          }
        }

        // wait for new message
        currentMessageBufferIndex = -1;
      }
      else
      {
        // ignore everything while no message is in buffer
        if (currentMessageBufferIndex < 0)
          continue;

        // prevent buffer overflow
        if (currentMessageBufferIndex >= maxMessageLength)
        {
          // The partial message is dropped and NACKed with whatever ID TryParseID finds. Later
          // characters are ignored until the next start character.
          currentMessageBufferIndex = -1;
          Queue(new Message(MessageTypes.Nack, Message.TryParseID(messageBuffer), new IntParameter((int)MessageErrorCodes.TooLong)));
          continue;
        }

        // append this character
        messageBuffer[currentMessageBufferIndex] = c;
        currentMessageBufferIndex++;
      }
    }
  }

  // ============
  // Transmit Thread
  // ============

  /// <summary>
  /// Function for the transmitting thread.
  /// </summary>
  protected void TransmitThread()
  {
    try
    {
      System.Threading.WaitHandle[] waitHandles = new System.Threading.WaitHandle[2];
      waitHandles[0] = txEvent;
      waitHandles[1] = abortEvent;

      char[] transmitBuffer = new char[maxMessageLength];

      int result;

      while (!doAbort)
      {
        // The 250 ms timeout makes the loop recheck doAbort even without a signal. Index 1 is
        // abortEvent; a timeout falls through and drains the queue.
        result = System.Threading.WaitHandle.WaitAny(waitHandles, 250);
        if (result == 1 || doAbort)
          return;

        // Drains everything per wake-up, because several Queue calls may have produced a single
        // auto-reset signal.
        while (!doAbort)
        {
          // try to get the next message to transmit
          Message message = TryDequeue();
          if (message == null)
            break;

          string txstring = message.ToString();
          OnTrafficOut(txstring);

          // Longer messages are still reported through TrafficOut but are not written to the port.
          if (txstring.Length <= maxMessageLength)
          {
            txstring.CopyTo(0, transmitBuffer, 0, txstring.Length);
            try
            {
              serialPort.Write(transmitBuffer, 0, txstring.Length);
            }
            catch (System.TimeoutException) { }
            catch (System.IO.IOException) { }
            catch (System.InvalidOperationException) { }
          }
        }
      }
    }
    catch (System.Threading.ThreadAbortException)
    { }
  }
}

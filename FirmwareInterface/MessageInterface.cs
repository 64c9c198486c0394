using System;
using System.Collections.Generic;
namespace FirmwareInterface;

/// <summary>
/// Handler for TrafficIn and TrafficOut; Data is the raw message text, before parsing on the way in
/// and after formatting on the way out.
/// </summary>
public delegate void DataTrafficEventHandler(object sender, DataTrafficEventArgs e);

/// <summary>
/// Base Class for the different Message handling interfaces, like serial Port, USB etc.
/// </summary>
public class MessageInterface
{
  /// <summary>
  /// Event is set if a received message is to read
  /// </summary>
  public System.Threading.EventWaitHandle ReceiveEvent => rxEvent;

  /// <summary>
  /// Auto-reset, so one Set wakes one waiter and several Receive calls can collapse into a single
  /// signal; a consumer has to drain TryReceiveDequeue until it returns null.
  /// </summary>
  protected System.Threading.AutoResetEvent rxEvent = new System.Threading.AutoResetEvent(false);
  protected System.Threading.AutoResetEvent txEvent = new System.Threading.AutoResetEvent(false);

  private Queue<Message> rxQueue = new Queue<Message>();
  private Queue<Message> txQueue = new Queue<Message>();

  public event DataTrafficEventHandler TrafficIn;
  public event DataTrafficEventHandler TrafficOut;

  /// <summary>
  /// Send a message directly without sending this through the queue.
  /// This is used during resets and to send reset commands
  /// </summary>
  /// <param name="message">The message.</param>
  public virtual void Send(Message message)
  { }

  /// <summary>
  /// Places a new message into the queue.
  /// </summary>
  /// <param name="message">The message.</param>
  public void Queue(Message message)
  {
    // The lock guards only the queue; txEvent is set after it is released, and the transmit thread
    // drains every waiting message per signal.
    lock (txQueue)
    {
      txQueue.Enqueue(message);
    }
    txEvent.Set();
  }

  /// <summary>
  /// Tries the queue for un-transmitted message. If no message exist, returns null
  /// </summary>
  /// <returns></returns>
  public Message TryDequeue()
  {
    lock (txQueue)
    {
      // An empty queue gives null instead of throwing, so callers loop until null.
      if (txQueue.Count == 0)
        return null;

      return txQueue.Dequeue();
    }
  }

  /// <summary>
  /// Tries the receive queue for received messages that have not yet been processed
  /// </summary>
  /// <returns></returns>
  public Message TryReceiveDequeue()
  {
    lock (rxQueue)
    {
      if (rxQueue.Count == 0)
        return null;

      return rxQueue.Dequeue();
    }
  }

  /// <summary>
  /// Saves a received message (called by the lower layer like the serial port) to a received message queue.
  /// When this is called, this will set the rx event that can be used by the processing layer.
  /// </summary>
  /// <param name="message">The message.</param>
  protected void Receive(Message message)
  {
    // The lock is needed because the serial receive callback enqueues on a pool thread while the
    // consumer dequeues on another.
    lock (rxQueue)
    {
      rxQueue.Enqueue(message);
    }
    rxEvent.Set();
  }

  /// <summary>
  /// Opens the communication bus
  /// </summary>
  public virtual void Open()
  {
  }

  /// <summary>
  /// Closes the communication bus
  /// </summary>
  public virtual void Close()
  {
  }

  /// <summary>
  /// Reset the bus and output buffer
  /// </summary>
  public virtual void Reset()
  {
  }

  public virtual void Reset(int mode)
  {
  }

  /// <summary>
  /// Handlers run synchronously on the calling thread, which for incoming traffic is the serial
  /// port's receive callback.
  /// </summary>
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

public class DataTrafficEventArgs : EventArgs
{
  public string Data { get; private set; }

  public DataTrafficEventArgs(string data)
  {
    Data = data;
  }
}

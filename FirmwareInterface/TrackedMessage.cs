using System;
namespace FirmwareInterface;

/// <summary>
/// Retry state for one outgoing message: the time of the last send and the number of attempts.
/// </summary>
public class TrackedMessage
{
  /// <summary>
  /// The original message.
  /// The id of this message gets updated each time the message is send to the MessageInterface
  /// </summary>
  public Message OriginalMessage;

  /// <summary>
  /// The last time we tried to send this message.
  /// </summary>
  public DateTime LastTryTime;

  /// <summary>
  /// The try count.
  /// </summary>
  public int TryCount;
}

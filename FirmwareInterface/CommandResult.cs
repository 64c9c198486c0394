namespace FirmwareInterface;

/// <summary>
/// Holds the state and the result of a sent command message
/// </summary>
internal class CommandResult
{
  public CommandMessage OriginalCommand;
  public CommandMessageResult Result;
  public CommandMessageStates State;
  public int? ErrorCode;
  /// <summary>
  /// A manual-reset event stays signalled once set, so every waiter sees completion, not just the
  /// first.
  /// </summary>
  public System.Threading.ManualResetEvent WaitHandle;
}

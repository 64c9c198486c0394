using System.Collections.Generic;
namespace FirmwareInterface;

/// <summary>
/// Class to store and holds the result of a command message call
/// </summary>
public class CommandMessageResult
{
  public string Name { get; private set; }
  /// <summary>
  /// Created here and never replaced, so Parameters is never null.
  /// </summary>
  private List<MessageParameter> parameters = new List<MessageParameter>();
  public List<MessageParameter> Parameters => parameters;

  public CommandMessageResult(string name)
  {
    Name = name;
  }
}

using System;
namespace FirmwareInterface;

/// <summary>
/// Exception, caused by parsing a hex file
/// </summary>
public class HexParserException : Exception
{
}

/// <summary>
/// Base exception caused by communicating with the boot loader interface
/// </summary>
public class BootInterfaceException : Exception
{
}

/// <summary>
/// Exception by the command interface
/// </summary>
public class BootInterfaceCommandException : BootInterfaceException
{
  public BootInterface.BootCommandResponse Response { get; set; }
  public int ErrorCode { get; set; }

  /// <summary>
  /// BootInterface passes its lastResponseCode here as errorCode, the last byte of the response
  /// frame.
  /// </summary>
  public BootInterfaceCommandException(BootInterface.BootCommandResponse response, int errorCode)
  {
    Response = response;
    ErrorCode = errorCode;
  }
}

/// <summary>
/// Exception, caused by a timeout in the communication
/// </summary>
public class TimeoutBootInterfaceException : BootInterfaceException
{
}

/// <summary>
/// Exception, caused by a unexpected response by the uC
/// </summary>
public class UnexceptedResponseException : BootInterfaceException
{
}

/// <summary>
/// Exception, caused by a problem during baud locking
/// </summary>
public class AutoBaudLockException : BootInterfaceException
{
}


/// <summary>
/// Exception to report a error code, when sending commands
/// </summary>
public class ErrorCommandMessageException : Exception
{
  public int ErrorCode { get; private set; }

  public ErrorCommandMessageException(int errorCode)
  {
    ErrorCode = errorCode;
  }
}

/// <summary>
/// Carries the command that got no answer in time.
/// </summary>
public class TimeoutCommandMessageException : Exception
{
  public CommandMessage CommandMessage { get; private set; }

  public TimeoutCommandMessageException(CommandMessage cm)
  {
    CommandMessage = cm;
  }
}

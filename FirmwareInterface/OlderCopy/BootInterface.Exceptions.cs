/*
 * Exception types for hex-file parsing and the boot interface. All but HexParserException derive
 * from BootInterfaceException, so one catch of it covers command, timeout, unexpected-response and
 * auto-baud failures. None carries a message text; only BootInterfaceCommandException carries
 * data, the boot response and an error code.
 */
using System;

namespace FirmwareInterface
{
    public class HexParserException : Exception
    {
        public HexParserException() { }
    }

    public class BootInterfaceException : Exception
    {
        public BootInterfaceException() { }
    }

    public class BootInterfaceCommandException : BootInterfaceException
    {
        public BootInterface.BootCommandResponse Response { get; set; }
        public int ErrorCode { get; set; }

        public BootInterfaceCommandException(BootInterface.BootCommandResponse response, int errorCode)
        {
            this.Response = response;
            this.ErrorCode = errorCode;
        }
    }

    public class TimeoutBootInterfaceException : BootInterfaceException
    { 
        public TimeoutBootInterfaceException() {}
    }

    public class UnexceptedResponseException : BootInterfaceException
    { 
        public UnexceptedResponseException() { }
    }

    public class AutoBaudLockException : BootInterfaceException
    { 
        public AutoBaudLockException() { }
    }
}

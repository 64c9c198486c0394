/*
 * Defines the shared value sets for talking to the firmware: vacuum and temperature-controller
 * states, message kinds and error codes, command progress, and the delegate type for reply
 * handlers. The numbers are explicit, so turning a raw integer into one of these enums depends on
 * them.
 */
namespace FirmwareInterface
{
    ///////////////////////////////////////////////////////////////////////////
    //                            Variables                                  //
    ///////////////////////////////////////////////////////////////////////////
    public enum VacuumStates
    {
        /// <summary>
        /// Unknown is 2 rather than 0, so a default or zeroed VacuumStates reads as Off, not
        /// Unknown.
        /// </summary>
        Unknown = 2,
        Off = 0,
        On = 1
    }

    public enum TempControllerDisplayMode
    {
        Nothing = 0,
        Direct = 1,
        Simulated = 2
    }

    public enum TempControllerMode
    {
        Off = 0,
        FanOnly = 1,
        /// <summary>
        /// The values jump from 1 to 4, 7 and 10, so casting an integer such as 2 gives a value
        /// with no name.
        /// </summary>
        SteadyState = 4,
        Burn = 7,
        Full = 10
    }

    public enum MessageErrorCodes
    {
        None = 0,
        Undefined = 1,
        UnknownName = 10,
        TooLong = 11,
        NameTooLong = 12,
        NameMissing = 13,
        LengthMismatch = 14,
        InvalidFormat = 15,
        UnknownParameterType = 16,
        MissingParameterType = 17,
        ParameterTooLong = 18,
        InvalidParameterFormat = 19,
        ParameterMissing = 20,
        NameNotImplemented = 21
    }

    public enum TempControllerPowerStates
    {
        Unknown = 2,
        Off = 0,
        On = 1
    }

    public enum MessageTypes
    {
        Normal = 0,
        Ack = 100,
        Nack = 110,
        Done = 101,
        Error = 102
    }

    public enum CommandMessageStates
    {
        Running = 0,
        Error = 1,
        Done = 2
    }

    // Custom delegates to pass string data back when firmware sends a reply
    public delegate void MessageReceivedEventHandler(object sender, MessageEventArgs e);
}

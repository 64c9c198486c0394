/*
 * Enumerates the three states Running, Error and Done, numbered 0 to 2.
 */
namespace FirmwareInterface
{
    public enum CommandMessageStates
    {
        Running,
        Error,
        Done
    }
}

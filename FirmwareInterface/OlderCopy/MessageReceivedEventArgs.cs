/*
 * Declares the delegate that MicrocontrollerDevice uses to pass on received messages with
 * MessageEventArgs.
 */
namespace FirmwareInterface
{
    public delegate void MessageReceivedEventHandler(
        object sender, MessageEventArgs e);
}

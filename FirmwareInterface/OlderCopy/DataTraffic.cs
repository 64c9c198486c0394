/*
 * Declares the delegate type for handlers that receive DataTrafficEventArgs from a sender.
 */
namespace FirmwareInterface
{
    public delegate void DataTrafficEventHandler(
        object sender, DataTrafficEventArgs e);
}

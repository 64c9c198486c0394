namespace FirmwareInterface;

 /// <summary>
 /// Class to manage the handling of @ and * commands response interface for a serial port.
 /// This class handles the automatic ID generation,
 /// as well as supports the named parameters of the message.
 /// </summary>
public class CommandMessage : Message
{
}

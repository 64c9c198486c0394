/*
 * Exception for device protocol failures such as a wrong echo reply. Description always holds the
 * text, but only the two-argument constructor also passes it to the base Message.
 */
using System;

namespace FirmwareInterface
{
    public class MicrocontrollerDeviceException : Exception
    {
        public string Description { get; private set; }

        public MicrocontrollerDeviceException(string description)
        {
            Description = description;
        }

        public MicrocontrollerDeviceException(string description, Exception innerException)
            : base(description, innerException)
        {
            Description = description;
        }
    }
}

/*
 * Exception that carries a Description string; the two-argument constructor also passes it to the
 * base message and wraps an inner exception.
 */
using System;

namespace FirmwareInterface
{
    public class MicrocontrollerDeviceException : Exception
    {
        public String Description { get; private set; }

        public MicrocontrollerDeviceException(String description)
        {
            Description = description;
        }

        public MicrocontrollerDeviceException(String description, Exception innerException)
            : base(description, innerException)
        {
            Description = description;
        }
    }
}

/*
 * Exception that carries a message and an optional inner exception, passing both straight to
 * Exception.
 */
namespace TCInstrument
{
    using System;

    public class DIOException : Exception
    {
        public DIOException(string message) : this(message, null)
        {
        }

        public DIOException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

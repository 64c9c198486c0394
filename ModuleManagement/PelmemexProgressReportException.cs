using System;

namespace ModuleManagement.Exceptions
{
    /// <summary>Raised by the analysis when a progress report to its listener fails.</summary>
    public class PelmemexProgressReportException : Exception
    {
        public PelmemexProgressReportException(string message) : base(message) { }
    }
}

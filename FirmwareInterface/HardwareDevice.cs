using System.IO.Ports;
using System;

namespace FirmwareInterface
{
    public class HardwareDevice : IDisposable
    {
        protected bool disposed = false;

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        // Finalizer is called when object is being garbage-collected
        // and SupressFinalize was not called.
        ~HardwareDevice()
        {
            Dispose(false);
        }

        protected virtual void Cleanup()
        {

        }

        protected virtual void Dispose(bool disposing)
        {
            // Ensure that any dispose method doesn't run twice
            if (!this.disposed)
            {
                // The finalizer passes false, so Cleanup runs only on an explicit Dispose.
                if (disposing)
                {
                    Cleanup();
                    // Set only after Cleanup returns, so if Cleanup throws, a later Dispose
                    // retries it.
                    disposed = true;
                }
            }
        }
    }
}

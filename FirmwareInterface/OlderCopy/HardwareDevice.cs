/*
 * Base class giving devices the disposable pattern. Subclasses put their release work in Cleanup,
 * which runs once, on the first explicit Dispose call. The finalizer calls Dispose(false), which
 * does nothing, and it leaves the disposed flag false.
 */
using System;

namespace FirmwareInterface
{
    public class HardwareDevice : IDisposable
    {
        protected bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            //"this" is no longer valid

            GC.SuppressFinalize(this);
            //the destructor now doesn't run
        }

        ~HardwareDevice()
        {
            Dispose(false);
        }

        protected virtual void Cleanup()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Cleanup();
                    disposed = true;
                }
            }
        }
    }
}

namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// Singleton of the NI-6229 line, counter and shutter-pulse calls for the dose-meter form.
    /// </summary>
    public class DoseMeter_IO_Control : NI6229_IO_Control_V2
    {
        private static readonly object syncLock = new object();
        private static DoseMeter_IO_Control instance;

        private DoseMeter_IO_Control()
        {
        }

        public static DoseMeter_IO_Control GetSingleton()
        {
            lock (syncLock)
            {
                if (instance == null)
                    instance = new DoseMeter_IO_Control();
                return instance;
            }
        }
    }
}

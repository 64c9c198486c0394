/*
 * Log settings made of two flags, kept in a shared base and inherited unchanged by the system-log
 * and error-log classes.
 */
namespace Pelmemex.VelnoRia.Systems.SystemDataTypes
{
    public class CLogControlBase
    {
        public bool bLogToFile;
        public bool bViewWindow;

        public CLogControlBase() { }
    }

    public class CSystemLogControl : CLogControlBase
    {
        public CSystemLogControl() : base() { }
    }

    public class CErrorLogControl : CLogControlBase
    {
        public CErrorLogControl() : base() { }
    }
}

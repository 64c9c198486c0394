// Writes acquisition errors to the program's log (the Logger library).
namespace Pelmemex.VelnoRia.ErrorHandle
{
    public static class ErrorHandlingManager
    {
        public static void ErrorLog(eAcqERROR error, string message)
        {
            Logger.Log.AppendError(error, message);
        }
    }
}

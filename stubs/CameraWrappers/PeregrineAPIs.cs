// Stand-in for the Peregrine camera API (Pelmemex.VelnoRia.Wrappers.PeregrineAPIs over the native
// FLD_* driver) used by Functional_Peregrine. The driver can't be had here: no camera answers,
// so every call reports E_NotConnected.
namespace Pelmemex.VelnoRia.Wrappers
{
    public enum PeregrineAPIsStatus { E_Success = 0, E_Error = 1, E_NeedsReset = 2, E_NotConnected = 3, E_Exposing = 22, E_Idle = 23 }

    public static unsafe class PeregrineAPIs
    {
        private const int NotConnected = (int)PeregrineAPIsStatus.E_NotConnected;

        public static int FLD_Initialize(int camera, int option) { return NotConnected; }
        public static bool FLD_IsInitialized() { return false; }
        public static void FLD_Close() { }
        public static int FLD_Reset(bool hard) { return NotConnected; }
        public static int FLD_GetStatus() { return NotConnected; }
        public static int FLD_GetVersion(sbyte* buffer, int length) { return NotConnected; }
        public static int FLD_SetIntegrationTime(uint ms) { return NotConnected; }
        public static int FLD_GetIntegrationTime(ref uint ms) { return NotConnected; }
        public static int FLD_SetTimeout(uint ms) { return NotConnected; }
        public static int FLD_GetTimeout(ref uint ms) { return NotConnected; }
        public static int FLD_SetTemperature(double celsius) { return NotConnected; }
        public static int FLD_GetTemperature(ref double celsius) { return NotConnected; }
        public static int FLD_SetShutterMode(int mode) { return NotConnected; }
        public static int FLD_GetShutterMode(ref int mode) { return NotConnected; }
        public static int FLD_SetTriggerMode(int mode) { return NotConnected; }
        public static int FLD_GetTriggerMode(ref int mode) { return NotConnected; }
        public static int FLD_GetOutputBufferWidth() { return 0; }
        public static int FLD_GetOutputBufferHeight() { return 0; }
        public static int FLD_SingleImageBufferCapture(sbyte* buffer, int width, int height) { return NotConnected; }
        /// <summary>Idle at once: no capture is running.</summary>
        public static int FLD_IsCaptureComplete() { return (int)PeregrineAPIsStatus.E_Idle; }
    }
}

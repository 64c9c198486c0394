// Stand-in for the FingerLakes (FLI) camera wrapper (Pelmemex.VelnoRia.Wrappers.WrapperFingerLakesLibrary
// over FLI's native driver) used by Functional_FingerLake. The driver can't be had here: no camera
// answers, so every camera call fails with that reason in GetLastError.
namespace Pelmemex.VelnoRia.Wrappers
{
    public unsafe class WrapperFingerLakesLibrary
    {
        public const int DefectEnd = 0, DefectPoint = 1, DefectColumn = 2;
        private const int NoCamera = -1;
        private const string NoDriver = "No FingerLakes camera driver on this machine";

        public WrapperFingerLakesLibrary(bool bHasShutter) { }
        public string GetLastError() { return NoDriver; }
        public bool InitCamera() { return false; }
        public void CloseCamera() { }
        public bool SetCCDTemperature(double dTemperature) { return false; }
        public bool GetCCDTemperature(ref double dTemperature) { return false; }
        public bool SetCameraBinningAndSize(int nBin, int nStartX, int nStartY, int nWidth, int nHeight) { return false; }
        public void GetDefectPixels(int* pDefects, int nLength) { if (nLength > 0) pDefects[0] = DefectEnd; }
        public bool SetupControlLines(bool bExternalShutter, bool bExternalTrigger) { return false; }
        public bool ResetSystem() { return false; }
        public bool GetCameraVersion(ref string version) { return false; }
        public bool StartCapture(double dExposure, double dTimeout) { return false; }
        public int GetImagingStatus() { return NoCamera; }
        public int GetDefaultSuccessStatus() { return 0; }
        public bool SUCCESS(int iStatus) { return iStatus == 0; }
        public string GetImagingStatusString(int iStatus) { return iStatus == NoCamera ? NoDriver : iStatus.ToString(); }
        public bool GetFullSize(ref int width, ref int height) { return false; }
        public bool Set16BitAcq(bool b16Bits) { return b16Bits; }
    }
}

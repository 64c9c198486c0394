// Stand-in for the Apogee camera's COM interop (apogeemetadata, the tlbimp of Apogee's ActiveX
// driver Apogee.Camera2) used by WrapperApogeeAPIs. No camera here: settings are kept, an
// exposure is ready at once, the cooler reaches its set point and the image read leaves the buffer as is.
namespace apogeemetadata
{
    public enum Apn_Interface { Apn_Interface_NET, Apn_Interface_USB }
    public enum Apn_CameraMode { Apn_CameraMode_Normal, Apn_CameraMode_TDI, Apn_CameraMode_Test, Apn_CameraMode_ExternalTrigger, Apn_CameraMode_ExternalShutter }
    public enum Apn_FanMode { Apn_FanMode_Off, Apn_FanMode_Low, Apn_FanMode_Medium, Apn_FanMode_High }
    public enum Apn_Resolution { Apn_Resolution_16_Bit, Apn_Resolution_12_Bit }
    public enum Apn_Status
    {
        Apn_Status_DataError = -2, Apn_Status_PatternError = -1, Apn_Status_Idle = 0, Apn_Status_Exposing = 1,
        Apn_Status_ImagingActive = 2, Apn_Status_ImageReady = 3, Apn_Status_Flushing = 4, Apn_Status_WaitingOnTrigger = 5,
        Apn_Status_ConnectionError = 6
    }

    public class Camera2Class
    {
        public void Init(Apn_Interface iface, int camIdOne, int camIdTwo, int option) { ImagingStatus = Apn_Status.Apn_Status_Idle; }
        public void ResetSystem() { ImagingStatus = Apn_Status.Apn_Status_Idle; }
        public void Close() { }
        public void Expose(double duration, bool light) { ImagingStatus = Apn_Status.Apn_Status_ImageReady; }
        public void GetImage(int pImageBuffer) { ImagingStatus = Apn_Status.Apn_Status_Idle; }

        public Apn_CameraMode CameraMode { get; set; }
        public bool CoolerEnable { get; set; }
        public Apn_FanMode FanMode { get; set; }
        public Apn_Resolution DataBits { get; set; }
        public bool ForceShutterOpen { get; set; }
        public bool DisableShutter { get; set; }
        public int IoPortAssignment { get; set; }
        public int IoPortDirection { get; set; }
        public int IoPortData { get; set; }
        public Apn_Status ImagingStatus { get; private set; } = Apn_Status.Apn_Status_ConnectionError;
        public string CameraSerialNumber { get; } = "";
        public string CameraModel { get; } = "";
        public string DriverVersion { get; } = "";
        public double CoolerSetPoint { get; set; }
        public double TempCCD { get { return CoolerSetPoint; } }
        public bool DigitizeOverscan { get; set; }
        public int RoiBinningH { get; set; } = 1;
        public int RoiBinningV { get; set; } = 1;
        public int RoiStartX { get; set; }
        public int RoiStartY { get; set; }
        public int RoiPixelsH { get; set; }
        public int RoiPixelsV { get; set; }
        // The stand-in's sensor: 1024 x 1024 pixels, as the shipped system XML's camera.
        public int ImagingColumns { get; } = 1024;
        public int ImagingRows { get; } = 1024;
    }
}

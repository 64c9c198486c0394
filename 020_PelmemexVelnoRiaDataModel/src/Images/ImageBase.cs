using System;

namespace Pelmemex.VelnoRia.DataModel.Images
{
    /// <summary>
    /// What is known of one captured image: the camera description (base), its file, kind, stage
    /// position, dye and filters, exposure, dose-meter reading, cycle index and capture time.
    /// </summary>
    [Serializable]
    public class ImageBase : CameraBase
    {
        public enum eImageType
        {
            eIT_Unknown,
            rawData,
            AUTOFOCUS,
        }

        /// <summary>Stage position of the capture (Z is the focus height).</summary>
        [Serializable]
        public class _Position
        {
            public double X;
            public double Y;
            public double Z;

            public _Position(double x, double y, double z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public override string ToString()
            {
                return string.Format("({0}, {1}, {2})", X, Y, Z);
            }
        }

        public string FileName { get; set; }
        public eImageType ImageType { get; set; }
        public _Position Position { get; set; }
        public Dye DyeUsed { get; set; }
        public string ExcitationFilter { get; set; }
        public string EmissionFilter { get; set; }
        public double ExposureTime { get; set; }
        public double DoseMeterReading { get; set; }
        public int DataIndex { get; set; }
        public DateTime CapturedTimeStamp { get; set; }
        public double TC_Temperature { get; set; }
        public bool IsEP1 { get; set; }

        /// <summary>Dose-meter reading per unit of exposure time; 0 without an exposure time.</summary>
        public double NormalizedDoseMeterReading
        {
            get { return ExposureTime > 0 ? DoseMeterReading / ExposureTime : 0.0; }
        }
    }
}

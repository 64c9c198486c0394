using System;

namespace Pelmemex.VelnoRia.DataModel.Images
{
    /// <summary>
    /// What is known of one captured image: the camera description (base), its file, kind, stage
    /// position, dye and filters, exposure, dose-meter reading, cycle index and capture time;
    /// the pixels are read, cropped and written by the image kind (BMImage).
    /// </summary>
    [Serializable]
    public abstract class ImageBase : CameraBase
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

        /// <summary>The dose-meter reading relative to the run's other images of the dye (set by the chip run).</summary>
        public double NormalizedDoseMeterReading { get; set; }

        public abstract object PixelData { get; set; }

        public abstract bool LoadFromFile(string fileName);

        public abstract bool SaveAs(string fileName);

        public abstract void CropImage(int left, int top, int width, int height);
    }
}

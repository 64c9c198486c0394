// Stand-in for the native half of the auto-focus / auto-exposure layer (the C++/CLI engine with its
// grid finder and Sobel focus score), which is not in the repo. What it computed is done here in a
// plain way from the images handed in, with no grid search:
// - focus score of an image: the mean squared Sobel gradient over the ROI (RoiRect when set, else
//   the whole image); the best focus of a stack is the image with the highest score;
// - recommended exposure: the given time scaled so that the mean intensity of the image reaches
//   the desired intensity (GetNewExpTime), done while the intensity is outside the target range.
using System.Drawing;
using Pelmemex.VelnoRia.DataModel.Images;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    /// <summary>
    /// Output block of the native grid finder. The stand-in finds no grid, so none is allocated.
    /// </summary>
    public struct VelnoRiaGridFinderBlockOutputs
    {
    }

    public partial class AutoFocuserManagedLayer
    {
        unsafe private void RunWithImageInMemory()
        {
            double[] pixels = new double[Width * Height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = Depth > 8 ? ((ushort*)ImageData)[i] : ImageData[i];
            SobelScore = GetFocusScore(pixels, Width, Height);
        }

        private void RunWithImageOnDisk()
        {
            BMImage image = new BMImage();
            if (!image.LoadFromFile(FileName))
                return;
            Width = image.size.Width;
            Height = image.size.Height;
            SobelScore = GetFocusScore(GetPixels(image), Width, Height);
        }

        /// <summary>
        /// Scores every image of the stack and keeps the index of the sharpest.
        /// </summary>
        public EAutoFocuserResults RunBMImageStackAlgorithm()
        {
            if (DynamicImageStackHeight == 0)
                return EAutoFocuserResults.eAlgorithmFailure;
            BestFocusIndex = 0;
            SobelScore = -1.0;
            for (int i = 0; i < DynamicImageStackHeight; i++)
            {
                double[] pixels = GetPixels(BMImageStack[i]);
                if (pixels == null)
                    return EAutoFocuserResults.ePointerIsNULL;
                double score = GetFocusScore(pixels, Width, Height);
                if (FirstPassResults != null && i < FirstPassResults.Length)
                    FirstPassResults[i] = score;
                if (score > SobelScore)
                {
                    SobelScore = score;
                    BestFocusIndex = i;
                }
            }
            return EAutoFocuserResults.eNoError;
        }

        protected static double[] GetPixels(BMImage image)
        {
            ushort[] data = image == null ? null : image.PixelData as ushort[];
            if (data == null)
                return null;
            double[] pixels = new double[data.Length];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = data[i];
            return pixels;
        }

        /// <summary>
        /// The pixels of the ROI (inside a one-pixel border) that GetFocusScore and the exposure
        /// test look at.
        /// </summary>
        protected Rectangle GetRoi(int width, int height)
        {
            Rectangle roi = RoiRect is Rectangle ? (Rectangle)RoiRect : new Rectangle(0, 0, width, height);
            roi.Intersect(new Rectangle(1, 1, width - 2, height - 2));
            return roi;
        }

        protected double GetFocusScore(double[] p, int width, int height)
        {
            Rectangle roi = GetRoi(width, height);
            double sum = 0.0;
            for (int y = roi.Top; y < roi.Bottom; y++)
            {
                for (int x = roi.Left; x < roi.Right; x++)
                {
                    int i = y * width + x;
                    double gx = p[i - width + 1] + 2 * p[i + 1] + p[i + width + 1] - p[i - width - 1] - 2 * p[i - 1] - p[i + width - 1];
                    double gy = p[i + width - 1] + 2 * p[i + width] + p[i + width + 1] - p[i - width - 1] - 2 * p[i - width] - p[i - width + 1];
                    sum += gx * gx + gy * gy;
                }
            }
            return roi.Width * roi.Height > 0 ? sum / (roi.Width * roi.Height) : 0.0;
        }
    }

    public partial class AutoExposureManagedLayer
    {
        /// <summary>
        /// Success once the mean intensity lies in [low, high] without saturation; otherwise the
        /// scaled time and eTryAgain, or a failure when the time range or the retries run out.
        /// </summary>
        public EAutoExposureStatusResults GetRecommendedExposureTime(BMImage bmImage, double givenExpTime,
                                                                     bool useGridFinder,
                                                                     double targetIntensityLow,
                                                                     double targetIntensityDesired,
                                                                     double targetIntensityHigh,
                                                                     bool wellUniformityExpected,
                                                                     ref double recommendExpTime)
        {
            double[] pixels = GetPixels(bmImage);
            if (pixels == null || givenExpTime <= 0.0 ||
                targetIntensityLow > targetIntensityDesired || targetIntensityDesired > targetIntensityHigh)
                return EAutoExposureStatusResults.eWrongParameters;

            int maxValue = Depth > 0 && Depth <= 16 ? (1 << Depth) - 1 : 65535;
            Histogram = new int[maxValue + 1];
            Rectangle roi = GetRoi(bmImage.size.Width, bmImage.size.Height);
            double sum = 0.0;
            for (int y = roi.Top; y < roi.Bottom; y++)
            {
                for (int x = roi.Left; x < roi.Right; x++)
                {
                    double v = pixels[y * bmImage.size.Width + x];
                    sum += v;
                    Histogram[v >= maxValue ? maxValue : (v <= 0 ? 0 : (int)v)]++;
                }
            }
            int count = roi.Width * roi.Height;
            double intensity = count > 0 ? sum / count : 0.0;
            bool saturated = Histogram[maxValue] > count / 100;

            recommendExpTime = GetNewExpTime(targetIntensityDesired, intensity, givenExpTime, saturated);

            EIntensityTestStatus status = intensity < targetIntensityLow ? EIntensityTestStatus.eIntensityBelowRange :
                (intensity > targetIntensityHigh || saturated ? EIntensityTestStatus.eIntensityAboveRange : EIntensityTestStatus.eIntensityInRange);
            if (RetryCounter < SIZE_OF_HISTORY)
            {
                HistoryExposureTimes[RetryCounter] = givenExpTime;
                HistoryIntensities[RetryCounter] = intensity;
            }
            RetryCounter++;
            if (PreviousIntensityStatus != EIntensityTestStatus.eBegin && PreviousIntensityStatus != status)
                IsConsistentLowOrHigh = false;
            PreviousIntensityStatus = status;

            if (status == EIntensityTestStatus.eIntensityInRange)
                return EAutoExposureStatusResults.eSuccess;
            if (status == EIntensityTestStatus.eIntensityBelowRange && givenExpTime >= HighestExposureTime)
                return EAutoExposureStatusResults.eFailedTooDim;
            if (status == EIntensityTestStatus.eIntensityAboveRange && givenExpTime <= LowestExposureTime)
                return EAutoExposureStatusResults.eFailedTooBright;
            if (RetryCounter >= MaxRetryCount)
                return EAutoExposureStatusResults.eFailedTooManyAttempts;
            return EAutoExposureStatusResults.eTryAgain;
        }
    }
}

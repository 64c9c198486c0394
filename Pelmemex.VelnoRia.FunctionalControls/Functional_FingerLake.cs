/*
 * Drives a Finger Lakes camera through WrapperFingerLakesLibrary for the FunctionalImageCapture
 * base. InitHardware must run first. It creates the wrapper, sets the sensor temperature and
 * programs the readout window. It then reads the chip's defect map, keeps only the defects inside
 * that window and turns them into a per-pixel interpolation table. ConfigCCD and
 * SetCCDIntegrationTimeAndTimeOut store control-line and timing settings that BeginCapture later
 * passes to the wrapper. FillDefectiveAreas uses the table to overwrite each defective pixel in a
 * buffer laid out over activeROI with a weighted mix of its nearest good neighbors, while most
 * other methods forward status, temperature, size and version queries to the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.Wrappers;
using Pelmemex.VelnoRia.Systems;
using System.Drawing;
using Logger;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    internal class Functional_FingerLake : FunctionalImageCapture
    {
        /// <summary>
        /// Passed to the wrapper's constructor in InitHardware; the parameterless constructor
        /// leaves it true.
        /// </summary>
        private bool m_bHasShutter = true;
        /// <summary>
        /// Created only in InitHardware, so every method that calls into the camera needs
        /// InitHardware to have run first, or this field is still null.
        /// </summary>
        private Pelmemex.VelnoRia.Wrappers.WrapperFingerLakesLibrary m_FingerLakesAPIs = null;
        private double m_dExposureTime = 0;
        /// <summary>
        /// Both are in seconds and are set by SetCCDIntegrationTimeAndTimeOut, then passed
        /// unchanged to StartCapture in BeginCapture; they stay 0 until that call.
        /// </summary>
        private double m_dExposureTimeoutTime = 0;
        /// <summary>
        /// Readout window in camera coordinates, set by InitHardware. GetPixelValue, SetPixelValue,
        /// the defect filter and the neighbor search all treat it as the extent of the image
        /// buffer, with Right and Bottom exclusive.
        /// </summary>
        private Rectangle activeROI;
        /// <summary>
        /// Holds one entry per defective pixel that has at least one usable neighbor; built by
        /// BuildDefectivePixelLookupList and read by FillDefectiveAreas.
        /// </summary>
        private List<DefectivePixelInterpolationInfo> interpolationList;

        private UInt16 [] pAcqData = null;
        private int AcqDataSize = 0;

        public Functional_FingerLake()
        {
            m_bHasShutter = true;
        }

        public Functional_FingerLake(bool bHasShutter)
        {
            m_bHasShutter = bHasShutter;
        }

        /// <summary>
        /// Returns 1 on success, simulation included, and -1 on any failure; every return path ends
        /// the log context begun at the top.
        /// </summary>
        public override unsafe int InitHardware(eSimulationMode simulationMode)
        {
            Log.ActiveLog.GetContext(nameof(VelnoRia)).Begin("FingerLakesCameraInitialization");
            if (!RetrieveImageInfo())
            {
                ErrorMsg = "Failed to retrieve Image Size info from XML.\n";
                Log.AppendError("Unable to retrieve image size information from xml configuration file");
                Log.ActiveLog.GetContext(nameof(VelnoRia)).End();
                return -1;
            }
            
            m_FingerLakesAPIs = new WrapperFingerLakesLibrary(m_bHasShutter);
            m_simulationMode = simulationMode;
            // Simulation returns before any hardware call, so m_bCCDInitialized stays false,
            // activeROI stays empty and no interpolation table is built.
            if (simulationMode == eSimulationMode.SIMULATION)
            {
                Log.Append("Finger Lakes camera is in simulation mode");
                Log.ActiveLog.GetContext(nameof(VelnoRia)).End();
                return 1;
            }

            // Init CCD
            if (!m_FingerLakesAPIs.InitCamera())
            {
                ErrorMsg = "Failed to init CCD. Status = " + m_FingerLakesAPIs.GetLastError() + "\n";
                Log.AppendError("Unable to initialize camera", Log.FormatContent("Last error", m_FingerLakesAPIs.GetLastError()));
                Log.ActiveLog.GetContext(nameof(VelnoRia)).End();
                return -1;
            }
            // Set as soon as InitCamera succeeds, so GetCCDTemperature can read the sensor even if
            // a later step below fails.
            m_bCCDInitialized = true;  
            SystemCamera readout = SystemCamera.GetSingleton();            
            // Set the temperature of the camera
            if (!m_FingerLakesAPIs.SetCCDTemperature(readout.CCDReadyTemerature))
            {
                ErrorMsg = "Failed to Set Camera Temperature.  Status = " + m_FingerLakesAPIs.GetLastError() + "\n";
                Log.AppendError("Unable to set camera temperature to " + readout.CCDReadyTemerature.ToString(), Log.FormatContent("Last error", m_FingerLakesAPIs.GetLastError()));
                Log.ActiveLog.GetContext(nameof(VelnoRia)).End();
                return -1;
            }
            // Set the camera active area
            int x, y, width, height;
            // For models whose name contains 8300 the configured active area is used as is; for
            // other models the axes are swapped and the configured Y range is mirrored against the
            // sensor height.
            if(readout.ModelName.Contains("8300"))
            {
                x = readout.ActiveArea.X;
                y = readout.ActiveArea.Y;
                width = readout.ActiveArea.Width;
                height = readout.ActiveArea.Height;
            }
            else
            {
                // Example: size.Height 2000 and ActiveArea (10, 20, 300, 400) give x = 2000 - 420
                // + 1 = 1581, y = 10, width 400, height 300.
                x = readout.size.Height - (readout.ActiveArea.Y + readout.ActiveArea.Height) + 1;
                y = readout.ActiveArea.X;
                height = readout.ActiveArea.Width;
                width = readout.ActiveArea.Height;
            }

            if (!m_FingerLakesAPIs.SetCameraBinningAndSize(1, x , y , width, height))
            {
                ErrorMsg = "Failed to Set Camera Active Area.  Status = " + m_FingerLakesAPIs.GetLastError() + "\n";
                Log.AppendError("Unable to set active area to " + readout.ActiveArea.ToString(), Log.FormatContent("Last error", m_FingerLakesAPIs.GetLastError()));
                Log.ActiveLog.GetContext(nameof(VelnoRia)).End();
                return -1;
            }
            Log.Append("Active area set to " + readout.ActiveArea.ToString());
            // Setup the code buffer parameters
            if (readout.ModelName.Contains("8300"))
            {
                // Buffer dimensions and activeROI repeat the window just programmed in each
                // branch, so the buffer layout and the ROI always agree.
                m_CCDParameters.iCCDOutputBufferWidth = readout.ActiveArea.Width;
                m_CCDParameters.iCCDOutputBufferHeight = readout.ActiveArea.Height;
                activeROI = new Rectangle(readout.ActiveArea.X, readout.ActiveArea.Y, readout.ActiveArea.Width, readout.ActiveArea.Height);
            }
            else
            {
                m_CCDParameters.iCCDOutputBufferWidth = readout.ActiveArea.Height;
                m_CCDParameters.iCCDOutputBufferHeight = readout.ActiveArea.Width;
                activeROI = new Rectangle(readout.size.Height - (readout.ActiveArea.Y + readout.ActiveArea.Height) + 1, readout.ActiveArea.X, readout.ActiveArea.Height, readout.ActiveArea.Width);
            }

            bmImageRunTime = new BMImage();

            // check for flip or rotation in configuration file
            if (readout.ReadoutRotation != 0 || readout.ReadoutXFlip != false || readout.ReadoutYFlip == true)
            {            
                Log.AppendError("Flip and rotation configuration not supported on Finger Lakes camera");
                Log.ActiveLog.GetContext(nameof(VelnoRia)).End();
                return -1;
            }
            // Initialize Defective Areas list
            readout.InitDefectiveAreas();
            // Acquire defect pixel info from FLI DLL
            int[] defectPixels = new int[2048];
            int i = 0;
            // The first slot is preset to DefectEnd, so if the wrapper writes nothing the parsing
            // loop below ends at once.
            defectPixels[i] = WrapperFingerLakesLibrary.DefectEnd;
            fixed (int* pDefectPixels = defectPixels)
            {
                m_FingerLakesAPIs.GetDefectPixels(pDefectPixels, 2048);
            }
            // Records are read in sequence. A DefectPoint marker is followed by x and y (three
            // ints), a DefectColumn marker only by the column x (two ints), and parsing stops at
            // the DefectEnd marker.
            while (defectPixels[i] != WrapperFingerLakesLibrary.DefectEnd)
            {

                
                if (defectPixels[i] == WrapperFingerLakesLibrary.DefectPoint)
                {
                    DefectivePixelInfo pixel = new DefectivePixelInfo();
                    pixel.X = defectPixels[i + 1];
                    pixel.Y = defectPixels[i + 2];
                    
                    //the Finger Lakes API returns defects for the whole chip and not just the ROI... which makes sense.
                    //so we need to filter any points or lines that are outside of the desired ROI
                    if (activeROI.Contains(pixel.X, pixel.Y))
                    {
                        readout.DefectiveAreas.Add(pixel);
                    }
                    i += 3;
                }
                else if (defectPixels[i] == WrapperFingerLakesLibrary.DefectColumn)
                {
                    // Usually a full or partial column/row defect
                    DefectiveRectangleInfo rect = new DefectiveRectangleInfo();
                    rect.X = rect.EndX = defectPixels[i + 1];
                    // A column defect is stored as the full ROI height at that x, whatever part of
                    // the chip column the camera reported.
                    rect.Y = activeROI.Top;
                    rect.EndY = activeROI.Bottom;

                    //the Finger Lakes API returns defects for the whole chip and not just the ROI... which makes sense.
                    //so we need to filter any points or lines that are outside of the desired ROI
                    if (activeROI.Left <= rect.X && rect.X <= activeROI.Right)
                    {
                        readout.DefectiveAreas.Add(rect);
                    }
                    i += 2; // Only one value is returned for columns/rows
                }
            }
            //list defective areas
            defectiveAreas = new List<DefectiveAreaInfo>();
            // IsPixelDefective reads this combined list, so it must be filled before
            // BuildDefectivePixelLookupList runs.
            defectiveAreas.AddRange(readout.DefectiveAreas);
            StringBuilder sb = new StringBuilder();
            foreach (DefectiveAreaInfo area in defectiveAreas)
            {
                sb.AppendLine(area.ToString());
            }
            Log.AppendHeader("Finger Lakes camera has the following defective areas", sb.ToString());
            //build defective pixel lookup list
            try
            {
                // The table build scans every ROI pixel against the defect list; any exception it
                // throws fails initialization.
                BuildDefectivePixelLookupList();
            }
            catch(Exception ex)
            {
                Log.AppendError("Unable to build defective pixel lookup list", Log.FormatContent("Exception", ex.Message), Log.FormatContent("StackTrace", ex.StackTrace));
                Log.ActiveLog.GetContext(nameof(VelnoRia)).End();
                return -1;
            }
            Log.Append("Finger Lakes camera was properly initialized");
            Log.ActiveLog.GetContext(nameof(VelnoRia)).End();
            return 1;
        }

        /// <summary>
        /// The parameters are stored first, so CCDParameters holds the new values even when
        /// control-line setup fails and -1 is returned.
        /// </summary>
        public override int ConfigCCD(CCDCameraParameters ParamCCD)
        {            
            CCDParameters = ParamCCD;
            
            // Setup camera control signals
            if (!m_FingerLakesAPIs.SetupControlLines(CCDParameters.bExternalShutterControl, CCDParameters.bExternalTriggerControl))
            {
                ErrorMsg = "Control Line Setup Error = " + m_FingerLakesAPIs.GetLastError() + "\n";
                Log.AppendError("Unable to configure control lines", Log.FormatContent("Last error", m_FingerLakesAPIs.GetLastError()));
                return -1;
            }          

            return 1;
        }

        public override bool SetCCDIntegrationTimeAndTimeOut(double dIntegrationTimeInSec, double dTimeOutInSec)
        {
            // Example: 1 s integration and a 10 s timeout give an exposure of 1.2 s and a timeout
            // of max(10, 21.2) = 21.2 s; the timeout is always at least 20 s past the padded
            // exposure.
            m_dExposureTime = dIntegrationTimeInSec + 0.2; // add 200ms to the value
            // Exposure timeout should be following:
            // 1. Not greater than readout timeout
            // 2. Not less than exposure + timeout required for camera to be ready
            m_dExposureTimeoutTime = Math.Max(dTimeOutInSec, m_dExposureTime + 20);            
            return true;
        }

        public override bool ResetCCD()
        {
            // Reset the CCD 
            if (!m_FingerLakesAPIs.ResetSystem())
            {
                ErrorMsg = "Reset System failed :" + m_FingerLakesAPIs.GetLastError() + "\n";
                Log.AppendError("Unable to reset camera", Log.FormatContent("Last error", m_FingerLakesAPIs.GetLastError()));
                return false;
            }

            return true;
        }

        public override string GetVersionInfo()
        {
            String version = "";
            // version starts as an empty string and is returned even when the wrapper call fails,
            // with the error recorded in ErrorMsg and the log.
            if (!m_FingerLakesAPIs.GetCameraVersion(ref version))
            {
                ErrorMsg = "Get Camera version failed :" + m_FingerLakesAPIs.GetLastError() + "\n";
                Log.AppendError("Unable to retrieve camera version", Log.FormatContent("Last error", m_FingerLakesAPIs.GetLastError()));
            }

            return version;
        }

        public override int CaptureImageOn()
        {           
            // Returns 1 without any camera call.
            return 1;
        }

        public override int BeginCapture()
        {            
            // Start Capturing 
            if (!m_FingerLakesAPIs.StartCapture(m_dExposureTime, m_dExposureTimeoutTime))
            {
                ErrorMsg = "Capture Error: " + m_FingerLakesAPIs.GetLastError() + "\n";
                Log.AppendError("Unable to start image capture", Log.FormatContent("Last error", m_FingerLakesAPIs.GetLastError()));
            }

            // The imaging status is returned whether or not StartCapture succeeded; on failure,
            // ErrorMsg and the log carry the wrapper's last error.
            return m_FingerLakesAPIs.GetImagingStatus();
        }

        private float GetPixelValue(UInt16[] pData, int x, int y)
        {
            // pData is row-major over activeROI. Example: Left 10, Top 20 and Width 300 put pixel
            // (12, 21) at index (21-20)*300 + 12-10 = 302.
            return pData[(y - activeROI.Top) * activeROI.Width + x - activeROI.Left];
        }

        private void SetPixelValue(int x, int y, UInt16 v, UInt16[] pData)
        {
            pData[(y - activeROI.Top) * activeROI.Width + x - activeROI.Left] = v;
        }        

        /// <summary>
        /// Each entry's neighbors are pixels that IsPixelDefective rejected, so writing a repaired
        /// pixel never changes a value another entry reads, and list order does not matter. The
        /// weighted sum is truncated, not rounded, by the UInt16 cast. The list exists only after a
        /// non-simulated InitHardware has reached the table build.
        /// </summary>
        private void FillDefectiveAreas(UInt16[] pData)
        {
            foreach(DefectivePixelInterpolationInfo interpolation in interpolationList)
            {
                float sum = 0;
                for(int i=0; i<4; i++)
                {
                    if(interpolation.UsePoint[i])
                    {
                        sum += GetPixelValue(pData, interpolation.X[i], interpolation.Y[i]) * interpolation.Weights[i];
                    }
                }
                SetPixelValue(interpolation.Px, interpolation.Py, (UInt16)sum, pData);
            }
        }

        /// <summary>
        /// This is a linear scan over all defective areas, so building the table costs one scan for
        /// each ROI pixel.
        /// </summary>
        private bool IsPixelDefective(int x, int y)
        {
            foreach (DefectiveAreaInfo area in defectiveAreas)
            {
                if (area.Contains(x, y))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Steps outward one pixel at a time from (x, y) and returns the first non-defective pixel
        /// within 5 pixels. If it leaves activeROI or passes 5 pixels first, it returns false with
        /// cx and cy at 0. Example: from x = 100 going left with 99 and 98 defective, it returns
        /// (97, y).
        /// </summary>
        private bool FindClosestPixel(int x, int y, int xdirection, int ydirection, out int cx, out int cy)
        {
            cx = 0;
            cy = 0;

            int nx = x + xdirection;
            int ny = y + ydirection;

            while (nx >= activeROI.Left && nx < activeROI.Right && ny >= activeROI.Top && ny < activeROI.Bottom)
            {
                if (Math.Abs(nx - x) > 5 && xdirection != 0)
                {
                    return false;
                }
                if (Math.Abs(ny - y) > 5 && ydirection != 0)
                {
                    return false;
                }

                if (!IsPixelDefective(nx, ny))
                {
                    cx = nx;
                    cy = ny;
                    return true;
                }

                nx += xdirection;
                ny += ydirection;
            }

            return false;
        }

        /// <summary>
        /// Every pixel in activeROI is tested, and for each defective one the four axis directions
        /// (left, right, up, down) are searched for the nearest good pixel.
        /// </summary>
        private void BuildDefectivePixelLookupList()
        {
            interpolationList = new List<DefectivePixelInterpolationInfo>();

            for (int x = activeROI.Left; x < activeROI.Right; x++)
            {
                for (int y = activeROI.Top; y < activeROI.Bottom; y++)
                {
                    if (IsPixelDefective(x, y))
                    {
                        int[] xx = new int[4];
                        int[] yy = new int[4];
                        float[] ddd = new float[4];
                        bool[] uuu = new bool[4];
                        int[] xdirection = new int[4];
                        int[] ydirection = new int[4];
                        xdirection[0] = -1;
                        ydirection[0] = 0;
                        xdirection[1] = 1;
                        ydirection[1] = 0;
                        xdirection[2] = 0;
                        ydirection[2] = -1;
                        xdirection[3] = 0;
                        ydirection[3] = 1;

                        float ddists = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            uuu[i] = FindClosestPixel(x, y, xdirection[i], ydirection[i], out xx[i], out yy[i]);
                            if (uuu[i])
                            {
                                ddd[i] = (float)Math.Sqrt((x - xx[i]) * (x - xx[i]) + (y - yy[i]) * (y - yy[i]));
                                ddists += ddd[i];
                            }
                            else
                            {
                                // Directions with no good pixel get a huge distance. Their weights
                                // are still computed below but are never used, because UsePoint is
                                // false for them.
                                ddd[i] = int.MaxValue;
                            }
                        }

                        // A found neighbor is at least one pixel away, so ddists is positive
                        // whenever any direction succeeds. Pixels with no good neighbor within 5
                        // pixels get no entry and keep their raw value.
                        if ((uuu[0] || uuu[1] || uuu[2] || uuu[3]) && ddists > 0)
                        {
                            DefectivePixelInterpolationInfo ip = new DefectivePixelInterpolationInfo();
                            ip.Distances = ddd;
                            ip.UsePoint = uuu;
                            ip.X = xx;
                            ip.Y = yy;
                            ip.Px = x;
                            ip.Py = y;

                            ip.Weights = new float[4];

                            // Weights are inverse distances (ddists / d), then normalized by the
                            // sum over the used directions. Example: left at 1 and right at 2,
                            // with up and down missing, give ddists = 3, raw weights 3 and 1.5, a
                            // total of 4.5, and final weights 0.667 and 0.333.
                            for (int i = 0; i < 4; i++)
                                ip.Weights[i] = ddists / ddd[i];

                            float tw = 0;
                            for (int i = 0; i < 4; i++)
                            {
                                if (uuu[i])
                                    tw += ip.Weights[i];
                            }

                            for (int i = 0; i < 4; i++)
                                ip.Weights[i] /= tw;

                            interpolationList.Add(ip);
                        }
                    }
                }
            }
        }
        
        public override int AbortCapture()
        {
            // Reports the wrapper's default success status without sending any command to the
            // camera.
            return m_FingerLakesAPIs.GetDefaultSuccessStatus();
        }

        public override bool GetCCDTemperature(out double dTemperature)
        {
            // The out value starts at 100 and is returned as 100 with false when the camera was
            // never initialized.
            dTemperature = 100;

            if (!m_bCCDInitialized)
                return false;

            if (!m_FingerLakesAPIs.GetCCDTemperature(ref dTemperature))
            {
                Log.AppendError("Unable to read camera CCD temperature", Log.FormatContent("Last error", m_FingerLakesAPIs.GetLastError()));
                return false;
            }
           
            return true;
        }

        public override bool GetCCDFullSize(out Size size)
        {
            int width = 0;
            int height = 0;
            bool flag = false;
            Size ss = new Size(0,0);

            // size stays 0 by 0 and false is returned unless the wrapper reports the full size.
            size = ss;

            if(m_FingerLakesAPIs.GetFullSize(ref width, ref height))
            {
                ss.Width = width;
                ss.Height = height;
                size = ss;
                flag = true;
            }

            return flag;
        }

        public override void CloseCapture()
        {
            m_FingerLakesAPIs.CloseCamera();
        }

        public override bool SUCCESS(int iStatus)
        {
            return m_FingerLakesAPIs.SUCCESS(iStatus);
        }

        public override int GetCCDStatus()
        {
            return m_FingerLakesAPIs.GetImagingStatus();
        }

        public override string GetCCDStatusToString()
        {            
            return m_FingerLakesAPIs.GetImagingStatusString(m_FingerLakesAPIs.GetImagingStatus());
        }

        public override string GetCCDStatusToString(int iStatus)
        {            
            return m_FingerLakesAPIs.GetImagingStatusString(iStatus);
        }

        public override bool SetFastAcqSpeed(bool bFast)
        {
            // A fast request maps to 16-bit acquisition off: bFast true passes false to
            // Set16BitAcq, and false passes true.
            if (m_FingerLakesAPIs.Set16BitAcq(!bFast))
                return false;
            return true;
        }

        public override double GetReadoutTimeInSecs()
        {
            // Rough amount of time from start of exposure to start of readout. this can be slightly longer than exposure time.
            return 3;
        }
    }
}

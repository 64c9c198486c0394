/*
 * Adapts the FunctionalImageCapture contract to a camera driven through WrapperApogeeAPIs, turning
 * the wrapper's boolean results into int status codes, ErrorMsg text and log entries. InitHardware
 * must run first: it creates the wrapper, initializes and configures the camera, records the
 * active area as activeROI and precomputes an interpolation entry for each configured defective
 * pixel. SetCCDIntegrationTimeAndTimeOut stores the exposure and timeout that BeginCapture later
 * passes on. EndCapture reads the frame into m_pCCDImageArray and then overwrites each listed
 * defective pixel with an inverse-distance weighted mix of its nearest good neighbours.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.Wrappers;
using Pelmemex.VelnoRia.Common;
using NationalInstruments.DAQmx;

#endregion

namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// One wrapper instance is created lazily and kept for the object's lifetime; every member
    /// except the constructors dereferences it, so InitHardware must be called before any of them.
    /// </summary>
    class Functional_Apogee : FunctionalImageCapture
    {
        #region Variables
        /// <summary>
        /// Active area in sensor coordinates; sensor pixel (x, y) maps to buffer index (y - Top) *
        /// Width + (x - Left), e.g. Left 10, Top 20, Width 100 puts pixel (15, 22) at 2 * 100 + 5 =
        /// 205.
        /// </summary>
        private Rectangle activeROI;
        private WrapperApogeeAPIs m_ApogeeAPIs = null;
        /// <summary>
        /// Set only by SetCCDIntegrationTimeAndTimeOut and read by BeginCapture; both stay 0.0 if
        /// that setter is never called.
        /// </summary>
        private double m_dExposureTime = 0.0;
        private double m_dExposureTimeoutTime = 0.0;
        /// <summary>
        /// Filled by BuildDefectivePixelLookupList with one entry per defective pixel that has at
        /// least one good neighbour within reach; read by FillDefectiveAreas after every capture.
        /// </summary>
        private List<DefectivePixelInterpolationInfo> interpolationList;
        /// <summary>
        /// Read only when the wrapper is constructed in InitHardware, so changing it afterwards has
        /// no effect on an existing wrapper.
        /// </summary>
        private bool m_bHasShutter = true;
        #endregion

        #region Constructor
        public Functional_Apogee()
        {
            // Without an argument the camera is treated as having a shutter.
            m_bHasShutter = true;
        }

        public Functional_Apogee( bool bHasShutter )
        {
            m_bHasShutter = bHasShutter;
        }

        #endregion
        //========================================================================//
        #region Public Methods

        /// <summary>Initialize the hardware</summary>
        /// <param name="simulationMode">1-simulation, 0-normal</param>
        /// <returns>1 if success, -1 if fail</returns>
        public override int InitHardware(eSimulationMode simulationMode)
        {
            // This log context is ended on every return path below, so any new early return must
            // also call End.
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ApogeeCameraInitialization");

            if( !RetrieveImageInfo() )
            {
                ErrorMsg = "Failed to retrieve Image Size info from XML.\n";
                Logger.Log.AppendError("Unable to retrieve image size information from xml configuration file");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }

            // Create Apoge Object if not already created
            if (null == m_ApogeeAPIs) m_ApogeeAPIs = new WrapperApogeeAPIs( m_bHasShutter );

            // The simulation branch returns success before touching the hardware, leaving
            // m_bCCDInitialized unchanged and activeROI, defectiveAreas and interpolationList
            // unset.
            m_simulationMode = simulationMode;
            if (simulationMode == eSimulationMode.Yes)
            {
                Logger.Log.Append("Apogee camera is in simulation mode");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return 1;
            }

            // Camera initialization comes before temperature and area setup, which both talk to
            // the initialized camera.
            if (!m_ApogeeAPIs.InitCamera())
            {
                ErrorMsg = "Failed to init CCD. Status = " + m_ApogeeAPIs.GetLastError() + "\n";
                Logger.Log.AppendError("Unable to initialize camera", Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }

            // CCD is initialized
            m_bCCDInitialized = true;

            // Set the camera configuration
            SystemCamera systemCamera = SystemCamera.GetSingleton();

            // Set the camera temperatures
            if (!m_ApogeeAPIs.SetCCDTemperature(systemCamera.CCDReadyTemerature))
            {
                // A failure here or in any later step returns -1 with m_bCCDInitialized already
                // true, so GetCCDTemperature will still query the camera.
                ErrorMsg = "Failed to Set Camera Temperature.  Status = " + m_ApogeeAPIs.GetLastError() + "\n";
                Logger.Log.AppendError("Unable to set camera temperature to " + systemCamera.CCDReadyTemerature.ToString(),
                    Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }

            // Configure the ActiveArea 
            if (!m_ApogeeAPIs.SetCameraBinningAndSize(1, systemCamera.ActiveArea.X, systemCamera.ActiveArea.Y, systemCamera.ActiveArea.Width, systemCamera.ActiveArea.Height))
            {
                ErrorMsg = "Failed to Set Camera Active Area.  Status = " + m_ApogeeAPIs.GetLastError() + "\n";
                Logger.Log.AppendError("Unable to set active area to " + systemCamera.ActiveArea.ToString(),
                    Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
            Logger.Log.Append("Active area set to " + systemCamera.ActiveArea.ToString());

            // Populate basic information.
            m_CCDParameters.iCCDOutputBufferWidth = systemCamera.ActiveArea.Width;
            // The output buffer size equals the active area, which is what the row-major index
            // formula used by the pixel helpers relies on.
            m_CCDParameters.iCCDOutputBufferHeight = systemCamera.ActiveArea.Height;
            // activeROI bounds every pixel loop below; Right and Bottom are exclusive, so loops
            // run from Left to Right - 1 and Top to Bottom - 1.
            activeROI = new Rectangle(systemCamera.ActiveArea.X,
                                      systemCamera.ActiveArea.Y,
                                      systemCamera.ActiveArea.Width,
                                      systemCamera.ActiveArea.Height);

            // Create internal BMImage
            bmImageRunTime = new BMImage();

            // Validate code does not support flip or rotation configs for this feature
            if ( (systemCamera.ReadoutRotation != 0 || systemCamera.ReadoutXFlip) || systemCamera.ReadoutYFlip )
            {
                // This check runs after the camera has been configured, so rejecting the
                // configuration does not undo those hardware settings.
                Logger.Log.AppendError("Flip and rotation configuration not supported on Apogee camera");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }

            // The areas are placed in a fresh list so the defect lookup uses the set read at
            // initialization.
            defectiveAreas = new List<DefectiveAreaInfo>();
            defectiveAreas.AddRange(systemCamera.DefectiveAreas);

            StringBuilder builder = new StringBuilder();
            foreach (DefectiveAreaInfo info in defectiveAreas)
            {
                builder.AppendLine(info.ToString());
            }
            // All defective areas are logged in one header entry, one line per area.
            Logger.Log.AppendHeader("Apogee camera has the following defective areas", builder.ToString());

            try
            {
                // The lookup build can throw; the exception is logged and initialization reports
                // -1 instead of propagating it.
                BuildDefectivePixelLookupList();
            }
            catch (Exception e)
            {
                Logger.Log.AppendError("Unable to build defective pixel lookup list",
                    Logger.Log.FormatContent("Exception", e.Message),
                    Logger.Log.FormatContent("StackTrace", e.StackTrace));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
            Logger.Log.Append("Apogee camera was properly initialized");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            return 1;
        }

        /// <summary>Configure the CCD</summary>
        /// <param name="ParamCCD">CCD parameter</param>
        /// <returns>1 if success, -1 if fail</returns>
        public override int ConfigCCD(CCDCameraParameters ParamCCD)
        {
            // Parameters are stored first so the control-line setup below reads the new external
            // shutter and trigger flags.
            CCDParameters = ParamCCD;

            // we have to do this command on first capture.
            if (!m_ApogeeAPIs.SetupControlLines(CCDParameters.bExternalShutterControl, CCDParameters.bExternalTriggerControl))
            {
                ErrorMsg = "Control Line Setup Error = " + m_ApogeeAPIs.GetLastError() + "\n";
                Logger.Log.AppendError("Unable to configure control lines",
                        Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Example: 1.5 s integration with a 10 s timeout stores exposure 1.7 s and timeout max(10,
        /// 1.7 + 20) = 21.7 s. Always returns true; nothing is sent to the camera here.
        /// </summary>
        public override bool SetCCDIntegrationTimeAndTimeOut( double dIntegrationTimeInSec, double dTimeOutInSec )
        {
            // 200ms is the command delay time
            m_dExposureTime = dIntegrationTimeInSec + 0.2;

            // Timeout minimum of 20sec extra
            m_dExposureTimeoutTime = Math.Max( dTimeOutInSec, m_dExposureTime + 20 );

            return true;
        }

        /// <summary>Reset the CCD and clear hardware buffers</summary>
        /// <returns>true if success, false if fail</returns>
        public override bool ResetCCD()
        {
            // On failure the wrapper's last error is copied into ErrorMsg and the log before
            // returning false.
            if (!m_ApogeeAPIs.ResetSystem())
            {
                ErrorMsg = "Reset System failed :" + m_ApogeeAPIs.GetLastError() + "\n";
                Logger.Log.AppendError("Unable to reset camera", Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
                return false;
            }
            return true;
        }

        /// <summary>Get the hardware version</summary>
        /// <returns>string of hardware version</returns>
        public override string GetVersionInfo()
        {
            // Failure is reported only through ErrorMsg and the log; the returned string is
            // whatever the wrapper left in the out parameter.
            string sCCDVersion = "";
            if (!m_ApogeeAPIs.GetCameraVersion(out sCCDVersion))
            {
                ErrorMsg = "Get Camera version failed :" + m_ApogeeAPIs.GetLastError() + "\n";
                Logger.Log.AppendError("Unable to retrieve camera version", Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
            }

            return sCCDVersion;
        }

        /// <summary>Align control line before image capture begins</summary>
        /// <returns>1 if success</returns>
        public override int CaptureImageOn()
        {
            // No control-line work is done before capture, so this always reports success.
            return 1;
        }

        /// <summary>Begin capturing the image</summary>
        /// <returns>CCD status</returns>
        public override int BeginCapture()
        {
            // Even when starting fails, the method returns the current imaging status rather than
            // a fixed error code, so callers must judge the result through SUCCESS.
            if (!m_ApogeeAPIs.StartCapture( m_dExposureTime, m_dExposureTimeoutTime ))
            {
                ErrorMsg = "Capture Error: " + m_ApogeeAPIs.GetLastError() + "\n";
                Logger.Log.AppendError("Unable to start image capture", Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
            }

            return m_ApogeeAPIs.GetImagingStatus();
        }

        /// <summary>End the capturing process</summary>
        /// <returns>CCD status</returns>
        public override int EndCapture()
        {
            // The frame is written into m_pCCDImageArray in place; a failed read returns the
            // wrapper's default error status without attempting defect repair.
            if (!m_ApogeeAPIs.GetCapturedImage(m_pCCDImageArray))
            {
                ErrorMsg = "Failed to retrieve Image data:" + m_ApogeeAPIs.GetLastError() + "\n";
                Logger.Log.AppendError("Unable to end image capture and retrieve image", Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
                return m_ApogeeAPIs.GetDefaultErrorStatus();
            }

            try
            {
                // Defect repair runs only on a successfully read frame and edits the same buffer.
                FillDefectiveAreas();
            }
            catch (Exception e)
            {
                Logger.Log.AppendError("Unable to fill defective areas",
                    Logger.Log.FormatContent("Exception", e.Message));
                // A repair failure returns -1 rather than a wrapper status code.
                return -1;
            }

            return m_ApogeeAPIs.GetDefaultSuccessStatus();
        }

        #endregion

        //========================================================================//
        #region WrapperApogeeAPIs

        /////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //  This routine fixes pixets after they are read from the camera

        private float GetPixelValue( int x, int y )
        {
            // Returns the raw buffer value as a float so the weighted sum in FillDefectiveAreas
            // keeps fractions until the final cast.
            return m_pCCDImageArray[(y - activeROI.Top) * activeROI.Width + x - activeROI.Left];
        }

        private void SetPixelValue( int x, int y, ushort v )
        {
            m_pCCDImageArray[(y - activeROI.Top) * activeROI.Width + x - activeROI.Left] = v;
        }

        /// <summary>
        /// Every neighbour point comes from FindClosestPixel and is never itself defective, so each
        /// repair reads only raw camera values and the order of entries does not change the result.
        /// Used weights sum to 1, so neighbours of 100 and 200 with weights 0.5 each give 150; the
        /// cast to UInt16 truncates any fraction.
        /// </summary>
        private void FillDefectiveAreas()
        {
            foreach (DefectivePixelInterpolationInfo info in interpolationList)
            {
                float result = 0.0f;
                for (int i = 0; i < 4; ++i)
                {
                    if (info.UsePoint[i])
                    {
                        result += (GetPixelValue(info.X[i], info.Y[i]) * info.Weights[i]);
                    }
                }
                m_pCCDImageArray[(info.Py - activeROI.Top) * activeROI.Width + info.Px - activeROI.Left] = (UInt16)result;
            }
        }

        /// <summary>
        /// Linear scan over all defective areas; it is called for every pixel of the active area
        /// during the lookup build, so build cost grows with pixel count times area count.
        /// </summary>
        private bool IsPixelDefective(int x, int y)
        {
            foreach (DefectiveAreaInfo info in defectiveAreas)
            {
                if (info.Contains(x, y))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks from (x, y) one step at a time in the given unit direction, skipping defective
        /// pixels, and returns the first good pixel in cx, cy. The walk fails at the active-area
        /// edge or once the offset exceeds 5, so offsets 1 to 5 are accepted. Example: starting at
        /// x = 50 moving right with 51 and 52 defective yields cx = 53. On failure cx and cy are
        /// left at 0.
        /// </summary>
        private bool FindClosestPixel(int x, int y, int xdirection, int ydirection, out int cx, out int cy)
        {
            cx = 0;
            cy = 0;
            int tx = x + xdirection;
            int ty = y + ydirection;
            while (tx >= activeROI.Left && tx < activeROI.Right && ty >= activeROI.Top && ty < activeROI.Bottom)
            {
                if( Math.Abs(tx - x) > 5 && xdirection != 0 ) return false;
                if( Math.Abs(ty - y) > 5 && ydirection != 0 ) return false;

                if (IsPixelDefective(tx, ty))
                {
                    tx += xdirection;
                    ty += ydirection;
                }
                else
                {
                    cx = tx;
                    cy = ty;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every active pixel and, for each defective one, searches left, right, up and down
        /// for a good neighbour. Weights are inverse-distance: each is the sum of used distances
        /// divided by that point's distance, then normalized. Example: left at distance 1, right at
        /// distance 3, up and down not found gives raw weights 4 and 4/3, total 5.33, normalized
        /// 0.75 and 0.25. A defective pixel with no good neighbour within 5 pixels in any direction
        /// gets no entry and keeps its raw value.
        /// </summary>
        private void BuildDefectivePixelLookupList()
        {
            interpolationList = new List<DefectivePixelInterpolationInfo>();
            for (int x = activeROI.Left; x < activeROI.Right; ++x)
            {
                for (int y = activeROI.Top; y < activeROI.Bottom; ++y)
                {
                    if (IsPixelDefective(x, y))
                    {
                        int[] cx = new int[4];
                        int[] cy = new int[4];
                        float[] distances = new float[4];
                        bool[] usepoint = new bool[4];
                        int[] xdirections = new int[4];
                        int[] ydirections = new int[4];
                        xdirections[0] = -1;
                        ydirections[0] = 0;
                        xdirections[1] = 1;
                        ydirections[1] = 0;
                        xdirections[2] = 0;
                        ydirections[2] = -1;
                        xdirections[3] = 0;
                        ydirections[3] = 1;

                        float totalWeight = 0.0f;
                        for (int index = 0; index < 4; ++index)
                        {
                            usepoint[index] = FindClosestPixel(x, y, xdirections[index], ydirections[index], out cx[index], out cy[index]);
                            if (usepoint[index])
                            {
                                distances[index] = (float)Math.Sqrt((x - cx[index]) * (x - cx[index]) + (y - cy[index]) * (y - cy[index]));
                                totalWeight += distances[index];
                            }
                            else
                            {
                                // Converted to float, this huge distance leaves an unused point a
                                // near-zero weight, and FillDefectiveAreas skips such points
                                // through UsePoint anyway.
                                distances[index] = int.MaxValue; // So the weight will be near 0
                            }
                        }

                        // If at least one point is usable
                        if( ( usepoint[0] || usepoint[1] || usepoint[2] || usepoint[3] ) && totalWeight > 0.0f )
                        {
                            DefectivePixelInterpolationInfo item = new DefectivePixelInterpolationInfo();
                            item.Distances = distances;
                            item.UsePoint = usepoint;
                            item.X = cx;
                            item.Y = cy;
                            item.Px = x;
                            item.Py = y;
                            item.Weights = new float[4];
                            for (int index = 0; index < 4; ++index)
                                item.Weights[index] = totalWeight / distances[index];
                            // Only used points contribute to the normalizing total, so the used
                            // weights alone sum to 1.
                            float weightTotal = 0.0f;
                            for (int index = 0; index < 4; ++index)
                            {
                                if (usepoint[index])
                                    weightTotal += item.Weights[index];
                            }
                            for (int index = 0; index < 4; ++index)
                                item.Weights[index] /= weightTotal;

                            interpolationList.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is sent to the camera; the wrapper's success status is always returned.
        /// </summary>
        public override int AbortCapture()
        {
            return m_ApogeeAPIs.GetDefaultSuccessStatus();
        }

        public override bool GetCCDTemperature(out double dTemperature)
        {
            // 100.0 is returned together with false when the camera was never initialized; after
            // initialization the wrapper supplies the value.
            dTemperature = 100.0;

            if (!m_bCCDInitialized) return false;

            if (!m_ApogeeAPIs.GetCCDTemperature(out dTemperature))
            {
                Logger.Log.AppendError( "Unable to read camera CCD temperature",
                    Logger.Log.FormatContent("Last error", m_ApogeeAPIs.GetLastError()));
                return false;
            }

            return true;
        }

        public override bool GetCCDFullSize( out System.Drawing.Size size )
        {
            int full_width, full_height;
            bool bIsSuccess = false;
            Size capturedImageSize = new Size( 0, 0 );
            // On failure size stays 0 by 0 and false is returned.
            size = capturedImageSize;
            if( m_ApogeeAPIs.GetFullSize( out full_width, out full_height ) )
            {
                capturedImageSize.Width = full_width;
                capturedImageSize.Height = full_height;
                size = capturedImageSize;
                bIsSuccess = true;
            }
            return bIsSuccess;
        }

        public override void CloseCapture()
        {
            m_ApogeeAPIs.CloseCamera();
        }

        //Test status value
        public override bool SUCCESS(int iStatus)
        {
            // Status codes are interpreted by the wrapper, which also produced them.
            return m_ApogeeAPIs.SUCCESS( iStatus );
        }


        //Get Status of CCD camera
        public override int GetCCDStatus()
        {
            return m_ApogeeAPIs.GetImagingStatus();
        }

        public override string GetCCDStatusToString()
        {
            // Queries the current imaging status and converts it to text in one call.
            return m_ApogeeAPIs.GetImagingStatusString( m_ApogeeAPIs.GetImagingStatus() );
        }

        public override string GetCCDStatusToString(int iStatus)
        {
            return m_ApogeeAPIs.GetImagingStatusString(iStatus);
        }

        public override bool SetFastAcqSpeed(bool bFast)
        {
            // Fast acquisition is requested by turning 16-bit acquisition off, and the wrapper's
            // result is negated, so this returns true exactly when Set16BitAcq returns false.
            return !m_ApogeeAPIs.Set16BitAcq(!bFast);
        }

        public override double GetReadoutTimeInSecs()
        {
            // A fixed 6 seconds, independent of active area or acquisition speed.
            return 6.0;
        }

        #endregion //WrapperApogeeAPIs
    }
}

using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.Wrappers;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    internal class Functional_Peregrine : FunctionalImageCapture
    {
        #region private data

        //Full Size FCCD image access
        private ushort[] m_pPeregrineCCDImageArray = null;
        private int m_nPeregrineCCDImageArrayWidth = 0;
        private int m_nPeregrineCCDImageArrayHeight = 0;

        #endregion

        #region override abstract methods and properties
        #region public overrides


        /// <summary>
        /// Sets the CCD integration time and time out
        /// </summary>
        /// <param name="dIntegrationTimeInSec">CCD integration time in seconds</param>
        /// <param name="dTimeOutInSec">TimeOut in Seconds</param>
        /// <returns>ture on success, false on error (see ErrorMsg)</returns>
        public override bool SetCCDIntegrationTimeAndTimeOut(double dIntegrationTimeInSec, double dTimeOutInSec)
        {
            // The extra integration time is added because the user calculates the exact integration time required, 
            // but the peregrine capture time is often larger (by 150-200ms, depending on the system)
            // than the desired capture time. This means that there is a gap between images.
            // Here we add an extra 200ms, so that the exposure is longer than the desired integration time.
            // There will be a gap, but it is always the same size, so background estimation 
            // would be unaffected (it will appear as if there is a small dark gap between frames).
            uint luintIntegrationTimeInMs = System.Convert.ToUInt32(dIntegrationTimeInSec * 1000.0 + 200);
            // The timeout gets the same 200 ms margin as the integration time, so a 2.0 s timeout
            // becomes 2200 ms. Convert.ToUInt32 rounds to the nearest whole millisecond and throws
            // OverflowException for negative input, so negative seconds never reach the camera.
            uint luintTimeOutInMs = System.Convert.ToUInt32(dTimeOutInSec * 1000.0 + 200.0);
            // Scratch value for the read-back checks. Starting at zero makes a call that never
            // writes it fail the comparison, unless the requested value was also zero.
            uint luintTryOut = 0x0;
            //
            // Set the intergration time
            //
            int liResult = PeregrineAPIs.FLD_SetIntegrationTime(luintIntegrationTimeInMs);
            if (SUCCESS(liResult) == false)
            {
                ErrorMsg = "CCD Set Integration Time failed. Status = " + GetCCDStatusToString() + "\n";
                Logger.Log.AppendError("Unable to set integration time", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                return false;
            }
            // The value is read back and compared because a set call that reports success is not
            // taken as proof that the camera applied exactly this value. Only the read-back value
            // decides the outcome; the status of the get call itself is not checked.
            liResult = PeregrineAPIs.FLD_GetIntegrationTime(ref luintTryOut) ;
            if (luintTryOut != luintIntegrationTimeInMs)
            {
                ErrorMsg = "CCD Set and Get Integration is different. Status = " + GetCCDStatusToString() + "\n";
                Logger.Log.AppendError("Unable to set integration time", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                return false;
            }
            //
            // Setting the time out
            //
            liResult = PeregrineAPIs.FLD_SetTimeout(luintTimeOutInMs);
            if (SUCCESS(liResult) == false)
            {
                ErrorMsg = "CCD Set TimeOut failed. Status = " + GetCCDStatusToString() + "\n";
                Logger.Log.AppendError("Unable to set time-out", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                return false;
            }
            // The same read-back rule applies here: the camera must report exactly the millisecond
            // value that was sent.
            liResult = PeregrineAPIs.FLD_GetTimeout(ref luintTryOut);
            if (luintTryOut != luintTimeOutInMs)
            {
                ErrorMsg = "CCD Set and Get TimeOut is different. Status = " + GetCCDStatusToString() + "\n";
                Logger.Log.AppendError("Unable to set time-out", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets/Re-initializes the CCD - Used to recover from E_NeedsReset error
        /// </summary>
        /// <returns>true on success, false on error (see ErrorMsg)</returns>
        public override bool ResetCCD()
        {
            // don't setup external shutter mode
            int liResult = PeregrineAPIs.FLD_Reset(false);
            // In this call 1 means success, while most other calls in this class treat 0 as
            // success through SUCCESS(). Keep each comparison matched to its own call.
            if (1 != liResult)
            {
                Logger.Log.AppendError("Unable to reset camera", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
            }
            return (1 == liResult);
        }




        /// <summary>
        /// Get CCD Version information
        /// </summary>
        /// <returns>Version Information String</returns>
        public override unsafe string GetVersionInfo()
        {
            // Fixed native buffer size. The same length is passed to the library, so it will not
            // write past the array.
            const int liBufferLenInSBytes = 1024;
            int liResult;
            sbyte[] lsbyteVersionInfo = new sbyte[liBufferLenInSBytes];
            // The array is pinned so that the native call can write through the pointer without
            // the garbage collector moving it.
            fixed (sbyte* prtVersionInfo = lsbyteVersionInfo)
            {
                liResult = PeregrineAPIs.FLD_GetVersion(prtVersionInfo, liBufferLenInSBytes);
            }
            if (1 != liResult)
            {
                Logger.Log.AppendError("Unable to get camera version", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
            }
            // One extra slot stays '\0', so the char array always ends with a terminator even when
            // the library fills all 1024 bytes.
            char[] lcharsetVersionInfo = new char[liBufferLenInSBytes + 1];
            for (int liIndex = 0; liIndex < liBufferLenInSBytes; liIndex++)
            {
                // Each signed byte is widened to a char one by one. This only gives readable text
                // for ASCII; bytes above 127 become negative values and map to unexpected
                // characters.
                lcharsetVersionInfo[liIndex] = (char)lsbyteVersionInfo[liIndex];
            }
            string lstrVersion = "";
            // Trailing NULs left over from the unused part of the buffer are removed. Any NUL in
            // the middle of the text is kept.
            lstrVersion = lstrVersion + new string(lcharsetVersionInfo).TrimEnd('\0');
            return lstrVersion;
        }


        /// <summary>
        /// The size comes straight from the camera's output buffer, not from the configured active
        /// area. The method always returns true.
        /// </summary>
        public override bool GetCCDFullSize(out System.Drawing.Size size)
        {
            System.Drawing.Size luSize = new System.Drawing.Size();
            luSize.Width = PeregrineAPIs.FLD_GetOutputBufferWidth();
            luSize.Height = PeregrineAPIs.FLD_GetOutputBufferHeight();
            size = luSize;
            return true;
        }

        

        /// <summary>
        /// First step to capture CCD image
        /// CaptureImageOn() should be followed by BeginCapture().
        /// </summary>
        /// <returns> 
        /// -1 -- Error (see ErrorMsg)
        ///  1 -- OK
        /// </returns>
        public override int CaptureImageOn()
        {
            // Nothing to do here for Peregrine cameras.
            // The imaging begins when BeginCapture is called.
            return 1;
        }


        /// <summary>
        /// Last step to capture CCD image. 
        /// BeginCapture() should follow CaptureImageOn().
        /// </summary>
        /// <returns> 
        /// -1 -- Error (see ErrorMsg)
        ///  1 -- OK
        /// </returns>
        public override unsafe int BeginCapture()
        {
            // Stays -1 unless the native capture call runs. A fatal returned code ends the capture
            // at once; otherwise the polling loop decides the result.
            int result = -1;

            // Pins the full-size frame buffer that InitHardware allocates. The native call writes
            // pixels straight into it, so InitHardware must run first or the pointer is null.
            fixed (ushort* imageArray = m_pPeregrineCCDImageArray)
            {
                result = PeregrineAPIs.FLD_SingleImageBufferCapture((sbyte*)imageArray, m_nPeregrineCCDImageArrayWidth, m_nPeregrineCCDImageArrayHeight);
            }
            if ((PeregrineAPIsStatus)result == PeregrineAPIsStatus.E_NeedsReset ||
                (PeregrineAPIsStatus)result == PeregrineAPIsStatus.E_Error)
            {
                ErrorMsg = "CCD capture failed. Status = " + GetCCDStatusToString(result) + "\n";
                Logger.Log.AppendError("Unable to capture image", Logger.Log.FormatContent("Last error", GetCCDStatusToString(result)));
                return -1;
            }

            // E_Idle      = 23
            // FLD_SingleImageBufferCapture will return E_Exposing to client thread.
            while (PeregrineAPIs.FLD_IsCaptureComplete() != 23)
            {
                // The status is read fresh on every pass. Any status other than the two fatal ones
                // keeps the loop waiting.
                PeregrineAPIsStatus eStatus = (PeregrineAPIsStatus)GetCCDStatus();

                if (eStatus == PeregrineAPIsStatus.E_NeedsReset ||
                    eStatus == PeregrineAPIsStatus.E_Error)
                {
                    Logger.Log.AppendError("Unable to capture image", Logger.Log.FormatContent("Last statis", eStatus.ToString()));
                    return -1;
                }
                System.Threading.Thread.Sleep(500);
            }

            return 1;   // OK
        }

        /// <summary>
        /// Get Image after capture is complete and save it to image array
        /// Post-Processing are performed according to the settings before pixel data are saved into the image array.
        /// </summary>
        /// <returns> 
        /// -1 -- Error (see ErrorMsg)
        ///  0 -- Last image of a sequence was aquired, this is actually success
        /// </returns>
        public override int EndCapture()
        {
            // Copies the active-area window out of the full camera frame into m_pCCDImageArray,
            // row by row, into a packed buffer.
            Systems.SystemCamera cam = Systems.SystemCamera.GetSingleton();
            int iIndex = 0;
            int startX = cam.ActiveArea.X;
            int startY = cam.ActiveArea.Y;
            // The window size comes from m_nImageArrayWidth and m_nImageArrayHeight, offset by the
            // active-area origin. The window must lie inside the full frame or indexing throws.
            int endY = m_nImageArrayHeight + startY;
            int endX = m_nImageArrayWidth + startX;
            for (int iRow = startY; iRow < endY; iRow++)
            {
                for (int iColumn = startX; iColumn < endX; iColumn++)
                    m_pCCDImageArray[iIndex++] = m_pPeregrineCCDImageArray[iRow + iColumn * m_nPeregrineCCDImageArrayWidth];
            }

            // Always reports the last image of a sequence. No error path exists here.
            return 0;   // Last image of a sequence was aquired, this is actually success
        }

        /// <summary>
        /// Abort image capture. Abort pending image capture, clear image plane, and put the capture state in idle state.
        /// </summary>
        /// <returns>
        /// -1 -- Error (see ErrorMsg)
        ///  0 -- Successful.
        /// </returns>
        public override int AbortCapture()
        {
            // Nothing is cancelled on the camera; the method always reports success.
            return 0;
        }

        /// <summary>
        /// Initialize CCD hardware and must be called before any image function is called.
        /// </summary>
        /// <returns>
        /// -1 -- Error (see ErrorMsg)
        ///  0 -- Successful.
        ///  1 - OK
        /// </returns>
        public unsafe override int InitHardware(Common.eSimulationMode simulationMode)
        {
            // Every return path below must call End() on this context to keep Begin and End
            // balanced.
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("PeregrineCameraInitialization");
            //
            // Retrieve the CCD Configurations from xml file for hardware initialization
            //
            if (RetrieveImageInfo() == false)
            {
                ErrorMsg = "Failed to retrieve Image Size info from XML.\n";
                Logger.Log.AppendError("Unable to retrieve image size information from xml configuration file");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
            // Recorded before the simulation check, so that GetCCDTemperature can report the
            // simulated value later.
            m_simulationMode = simulationMode;
            //
            // Check if CCD Camera is in Simulation Mode
            //
            if (simulationMode == Common.eSimulationMode.ON)
            {
                Logger.Log.Append("Apogee camera is in simulation mode");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                // Simulation mode returns before m_bCCDInitialized is set and before the frame
                // buffer is allocated. GetCCDTemperature therefore returns false, and BeginCapture
                // has no buffer to capture into.
                return 1;   // No handle under simulation mode
            }
            //
            // Begin communication with CCD Camera
            //
            int liResult = PeregrineAPIs.FLD_Initialize(1, 0);
            // FLD_Initialize returns 0 on success. Its result and FLD_IsInitialized are both
            // required to pass.
            if (liResult != 0)
            {
                ErrorMsg = "Failed to init CCD. Status = " + GetCCDStatusToString() + "\n";
                Logger.Log.AppendError("Unable to initialize camera", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
            if (!PeregrineAPIs.FLD_IsInitialized())
            {
                ErrorMsg = "Failed to init CCD. Status = " + GetCCDStatusToString() + "\n";
                Logger.Log.AppendError("Unable to initialize camera", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
            // Set as soon as communication works, so it stays true even if a later step such as
            // the temperature setting fails.
            m_bCCDInitialized = true;
            //
            // Set the CCD to the desired temperture.
            //
            Systems.SystemCamera cam = Systems.SystemCamera.GetSingleton();
            // Temperature setting returns 0 on success; the target comes from the system camera
            // configuration.
            if (PeregrineAPIs.FLD_SetTemperature(cam.CCDReadyTemerature) != 0)
            {
                ErrorMsg = "Failed to Set Camera Temperature.  Status = " + GetCCDStatusToString() + "\n";
                Logger.Log.AppendError("Unable to set camera temperature to " + cam.CCDReadyTemerature, Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
            // The output buffer size stored in the parameters is the active area, not the full
            // sensor. EndCapture crops to this window.
            m_CCDParameters.iCCDOutputBufferWidth = cam.ActiveArea.Width;
            m_CCDParameters.iCCDOutputBufferHeight = cam.ActiveArea.Height;
            Logger.Log.Append("Active area set to " + cam.ActiveArea.ToString());

            bmImageRunTime = new BMImage();

            // Only a 90 degree rotation with an X flip and no Y flip is accepted, because
            // EndCapture hard-codes that transposed indexing.
            if (cam.ReadoutRotation != 90 || cam.ReadoutXFlip == false || cam.ReadoutYFlip == true)
            {
                Logger.Log.AppendError("Flip and rotation configuration not supported on Peregrine camera");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
            // The full-frame buffer is sized from the camera after initialization, so it holds the
            // whole output buffer, not just the active area.
            m_nPeregrineCCDImageArrayWidth = PeregrineAPIs.FLD_GetOutputBufferWidth();
            m_nPeregrineCCDImageArrayHeight = PeregrineAPIs.FLD_GetOutputBufferHeight();
            m_pPeregrineCCDImageArray = new ushort[m_nPeregrineCCDImageArrayWidth * m_nPeregrineCCDImageArrayHeight];

            Logger.Log.Append("Peregrine was properly initialized");
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();

            return 1;   // OK
        }

        /// <summary>
        /// CCD configuration.  
        /// Should be called at least once after the camera is initialized, before any image is aquired
        /// Also needs to be called every time a config parameter is changed.
        /// </summary>
        /// <param name="ParamCCD">CameraParameteres (integration time, binning, modes etc)</param>
        /// <returns>                        
        /// -1 -- Error (see ErrorMsg)
        ///  0 -- Successful.
        ///  1 - OK
        /// </returns>
        public override int ConfigCCD(CCDCameraParameters ParamCCD)
        {
            // Stored before any check, so the new parameters are kept even if the camera later
            // rejects them.
            CCDParameters = ParamCCD;
            int luiResult;
            int shutterMode = -1;

            //
            // Check if CCD Camera is ready
            //
            if (SUCCESS(GetCCDStatus()) == false)
            {
                ErrorMsg = "CCD is not ready. Status = " + GetCCDStatusToString() + "\n";
                Logger.Log.AppendError("Camera is not ready. status: " + GetCCDStatusToString());
                return -1;
            }
            //
            // Set External Shutter Mode.
            if (CCDParameters.bExternalShutterControl)
            {
                // Shutter mode 1 means external control. Each mode is written, then read back, and
                // must match exactly.
                luiResult = PeregrineAPIs.FLD_SetShutterMode(1);
                if (SUCCESS(luiResult) == false)
                {
                    ErrorMsg = "Set CCD Shutter Mode failed. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to enable external shutter mode", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                // shutterMode is reused as the read-back target for both shutter and trigger mode.
                // Its initial -1 matches neither 0 nor 1.
                luiResult = PeregrineAPIs.FLD_GetShutterMode(ref shutterMode);
                if (SUCCESS(luiResult) == false)
                {
                    ErrorMsg = "Get CCD Shutter Mode failed. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to enable external shutter mode", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                if (shutterMode != 1)
                {
                    ErrorMsg = "Incorrect Setting Shutter Mode. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to enable external shutter mode", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                Logger.Log.Append("External shutter mode was successfully enabled");
            }
            else
            {
                luiResult = PeregrineAPIs.FLD_SetShutterMode(0);
                if (SUCCESS(luiResult) == false)
                {
                    ErrorMsg = "Set CCD Shutter Mode failed. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to disable external shutter mode", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                luiResult = PeregrineAPIs.FLD_GetShutterMode(ref shutterMode);
                if (SUCCESS(luiResult) == false)
                {
                    ErrorMsg = "Get CCD Shutter Mode failed. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to disable external shutter mode", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                if (shutterMode != 0)
                {
                    ErrorMsg = "Incorrect Setting Shutter Mode. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to disable external shutter mode", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                Logger.Log.Append("External shutter mode was successfully disabled");
            }


            // Set External Trigger Mode
            if (CCDParameters.bExternalTriggerControl == true)
            {
                // Trigger mode follows the same write, read-back and compare sequence as the
                // shutter mode, with 1 for external and 0 for internal.
                luiResult = PeregrineAPIs.FLD_SetTriggerMode(1);
                if (SUCCESS(luiResult) == false)
                {
                    ErrorMsg = "Set CCD Trigger Mode failed. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to enable external trigger", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                luiResult = PeregrineAPIs.FLD_GetTriggerMode(ref shutterMode);
                if (SUCCESS(luiResult) == false)
                {
                    ErrorMsg = "Get CCD Trigger Mode failed. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to enable external trigger", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                if (shutterMode != 1)
                {
                    ErrorMsg = "Incorrect Setting Trigger Mode. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to enable external trigger", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                Logger.Log.Append("External trigger was successfully enabled");
            }
            else
            {
                luiResult = PeregrineAPIs.FLD_SetTriggerMode(0);
                if (SUCCESS(luiResult) == false)
                {
                    ErrorMsg = "Set CCD Trigger Mode failed. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to disable external trigger", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                luiResult = PeregrineAPIs.FLD_GetTriggerMode(ref shutterMode);
                if (SUCCESS(luiResult) == false)
                {
                    ErrorMsg = "Get CCD Trigger Mode failed. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to disable external trigger", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                if (shutterMode != 0)
                {
                    ErrorMsg = "Incorrect Setting Trigger Mode. Status = " + GetCCDStatusToString() + "\n";
                    Logger.Log.AppendError("Unable to disable external trigger", Logger.Log.FormatContent("Last error", GetCCDStatusToString()));
                    return -1;
                }
                Logger.Log.Append("External trigger was successfully disabled");
            }


            return 1;   // OK
        }

        /// <summary>
        /// Retrieves the actual CCD operating temperature.
        /// </summary>
        /// <param name="dTemperature">retrieved operational temperture</param>
        /// <returns>true on success</returns>
        public override bool GetCCDTemperature(out double dTemperature)
        {
            // Default value returned when the camera is not initialized. The return value, not
            // this number, signals failure.
            dTemperature = 20.0;
            if (m_bCCDInitialized == false)
                return false;
            if (m_simulationMode == Common.eSimulationMode.ON)
            {
                // Simulation returns a fixed -20 degrees and reports success.
                dTemperature = -20.0;
                return true;
            }
            //
            // Assign the temperature at liTemperature
            // and Check if ret value is 0 (OK)
            // If the return is not 0, then something wrong in initialize the temperature
            // therefore assign a weired value as indication of failed action.
            int liResult;
            double liTemperature = -1.0;

            liResult = PeregrineAPIs.FLD_GetTemperature(ref liTemperature);

            if (liResult != 0)
            {
                // Out-of-range marker so that a failed reading cannot be mistaken for a real
                // temperature. Here the result code itself is logged as the status.
                dTemperature = -999999;
                Logger.Log.AppendError("Unable to read camera CCD temperature", Logger.Log.FormatContent("Last error", ((PeregrineAPIsStatus)liResult).ToString()));
                return false;
            }
            dTemperature = liTemperature;

            return true;
        }

        #endregion

        #region interface methods

        /// <summary>
        /// CloseCapture before shut down device
        /// </summary>
        public override void CloseCapture()
        {
            // Note: The image array bmpImage is freed in OnFormClosing event
            PeregrineAPIs.FLD_Close();
        }

        public override bool SUCCESS(int iStatus)
        {
            // Status 0 means success for every call checked through SUCCESS().
            return iStatus == 0;
        }

        public override int GetCCDStatus()
        {
            PeregrineAPIsStatus eStatus;
            eStatus = (PeregrineAPIsStatus)PeregrineAPIs.FLD_GetStatus();
            return (int)eStatus;
        }

        /// <summary>
        /// Translate CCD status to string to be used for debugging
        /// </summary>
        /// <returns></returns>
        public override string GetCCDStatusToString()
        {
            PeregrineAPIsStatus eStatus;
            eStatus = (PeregrineAPIsStatus)GetCCDStatus();
            return eStatus.ToString();
        }

        /// <summary>
        /// Translate CCD status to string to be used for debugging
        /// </summary>
        /// <param name="iStatus">CCD Status Code</param>
        /// <returns></returns>
        public override string GetCCDStatusToString(int iStatus)
        {
            PeregrineAPIsStatus eStatus;
            eStatus = (PeregrineAPIsStatus)iStatus;
            return eStatus.ToString();
        }
        #endregion
        #endregion
    }
}

using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Logger;
using System.Collections.Generic;

using Pelmemex.VelnoRia.Wrappers;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.Systems;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    //Errmsg:-1		fail
    //Errmsg:1		pass
    public class FunctionalImageCapture
    {
		protected SystemConfigManager ObjSystemConfigManager = SystemConfigManager.GetSingleton();
        protected SystemCamera ObjSystemCamera = SystemCamera.GetSingleton();

        #region attributes
 		protected BMImage bmImageRunTime;
        protected string m_strErrMsg;
        protected CCDCameraParameters m_CCDParameters;
        protected ushort[] m_pCCDImageArray;
		protected bool m_bCCDInitialized = false;
        protected eSimulationMode m_simulationMode	= eSimulationMode.Hardware;

		static protected uint m_uiIntegrationtime    = 500;  //ms
		static protected uint m_uiTimeOut    = 1500;  //ms


		protected bool m_SaveImageDataToFile = false;		// Flag to determine if an image should be saved
        public bool SaveImageDataToFile
        {
            get { return m_SaveImageDataToFile; }
            set { m_SaveImageDataToFile = value; }
        }

		protected int m_CurrentDataIndex = -1;

        static protected string m_strDataFilePath = DATA_FILE_PATH.DataFilePath;
        public string m_strCurrentFileSavedName;
        protected string m_strFileNamePrefix = "";
		
        protected int m_nImageArrayWidth = 0;
        protected int m_nImageArrayHeight = 0;

        protected List<DefectiveAreaInfo> defectiveAreas;
        #endregion
        
        public FunctionalImageCapture()
        {

		}
        ~FunctionalImageCapture()
        {
        }

        #region Properties
        public string ErrorMsg
        {
            get { return m_strErrMsg; }
            set { m_strErrMsg = value; }
        }
        public int CurrentDataIndex
        {
            get { return m_CurrentDataIndex; }
            set { m_CurrentDataIndex = value; }
        }
        public CCDCameraParameters CCDParameters
        {
            get { return m_CCDParameters; }
            set { m_CCDParameters = value; }
        }
        public static uint IntegrationTime
        {
            get { return m_uiIntegrationtime; }
            set { m_uiIntegrationtime = value; }
        }
        public static uint TimeOut
        {
            get { return m_uiTimeOut; }
            set { m_uiTimeOut = value; }
        }
        public static string DataFilePath
        {
            get {return m_strDataFilePath; }
            set { m_strDataFilePath = value; }
        }


        public List<DefectiveAreaInfo> DefectiveAreas
        {
            get { return this.defectiveAreas; }
        }
    
        #endregion

        #region Create/Destory/Release a sigleton
        private static object instance;
        private static object syncLock = new Object();

		/// <summary>
		/// The camera driver is chosen once, from the manufacturer name in the camera settings. Any
		/// name other than "Apogee" or "FingerLake" gets the Peregrine driver. The lock with the
		/// second null check makes sure concurrent first calls build only one driver.
		/// </summary>
		public static FunctionalImageCapture GetSingleton()
		{
			if (instance == null)
			{
				lock (syncLock)
				{
					if (instance == null) 
					{
                        SystemCamera objXMLAcqutionSetting = SystemCamera.GetSingleton();
                        if (objXMLAcqutionSetting.ManufactureName == "Apogee")
                        {
                            // The Apogee driver is told it has a shutter unless the model name
                            // contains "-NoShutter".
                            instance = new Functional_Apogee(!objXMLAcqutionSetting.ModelName.Contains("-NoShutter"));
                        }
                        else if (objXMLAcqutionSetting.ManufactureName == "FingerLake")
                        {
                            instance = new Functional_FingerLake();
                        }
						else //Peregrine 
						{
							instance = new Functional_Peregrine();
						}
					}
				}
			}
			return (FunctionalImageCapture)instance;
		}
		/// <summary>
		/// Closes the camera before dropping the instance. The next GetSingleton builds a new
		/// driver, so a changed manufacturer setting takes effect then.
		/// </summary>
		public static void ReleaseSingleton()
		{
			lock (syncLock)
			{
				// The "as" cast leaves f null when no instance exists, so releasing twice is
				// harmless.
				FunctionalImageCapture f = (instance as FunctionalImageCapture);
				if (f != null)
					f.CloseCapture();

				instance = null;
			}
		}
        #endregion

		public int ConfigCCD(bool bExternalShutterControl, bool bExternalTriggerControl)
		{
			// The flags are stored in the held parameters, so later calls through CCDParameters
			// see them too.
			m_CCDParameters.bExternalShutterControl = bExternalShutterControl;
			m_CCDParameters.bExternalTriggerControl = bExternalTriggerControl;
			return ConfigCCD(this.CCDParameters);
		}

        /// <summary>
        /// Virtual function to configure CCD with given parameters
        /// </summary>
        /// <param name="ParamCCD">CCD camera parameter</param>
        /// <returns>Write a log message if it fails to configure the camera and return -1, otherwise it returns 1</returns>
        /// 
		public virtual int ConfigCCD(CCDCameraParameters ParamCCD)
        {
            // Base versions of the hardware calls report failure (-1, false or empty). Each driver
            // is expected to override them.
            return -1;
        }

        /// <summary>
        /// Set CCD integration time and time out
        /// </summary>
        /// <param name="dIntegrationTimeInSec">integration time of camera</param>
        /// <param name="dTimeOutInSec">time out of camera</param>
        /// <returns>returns true if succeed and otherwise returns false</returns>
        /// 
        public virtual bool SetCCDIntegrationTimeAndTimeOut(double dIntegrationTimeInSec, double dTimeOutInSec)
		{
			return false;		
		}

        /// <summary>
        /// Reset CCD camera
        /// </summary>
        /// <returns>returns true if succeed and otherwise returns false</returns>
        /// 
		public virtual bool ResetCCD()
		{
			return false;		
		}

        /// <summary>
        /// Get version information
        /// </summary>
        /// <returns>returns version information</returns>
        /// 
		public virtual string GetVersionInfo()
		{
			return "";		
		}

        /// <summary>
        /// Virtual function to get CCD full size
        /// </summary>
        /// <param name="size">object Size that includes both active and dark area</param>
        /// <returns>returns false if it fails to get CCD information, otherwise true</returns>
		public virtual bool GetCCDFullSize(out Size size)
		{
			size = Size.Empty;
	
			return false;		
		}


        /// <summary>
        /// virtual function to begin capture
        /// </summary>
        /// <returns>Write a log message if it fails to begin capture and return -1, otherwise it returns 1</returns>
		public virtual int BeginCapture()
		{
			return -1;
		}

		/// <summary>
        /// virtual function to open external shutter
        /// </summary>
        /// <returns>Write a log message if it fails to capture image and return -1, otherwise it returns 1</returns>
        public virtual int CaptureImageOn()
		{
			return -1;
		}

        /// <summary>
        /// virtual function to end capture
        /// </summary>
        /// <returns>Write a log message if it fails to end capture and return -1, otherwise it returns 1</returns>
		public virtual int EndCapture()
		{
			return -1;
		}

        /// <summary>
        /// virtual function to abort capture
        /// </summary>
        /// <returns>Write a log message if it fails to abort capture and return -1, otherwise it returns 1</returns>
		public virtual int AbortCapture()
		{
			return -1;
		}
		
        /// <summary>
        /// Virtual function to initialize hardware. Set the state of camera and dose meter.
        /// </summary>
        /// <param name = "simulationMode">Simulation, PartialHardware or Hardware mode</param>
		/// <returns>Write a log message if it fails to initialize hardware and returns -1; otherwise, it returns 1</returns>
        public virtual int InitHardware(eSimulationMode simulationMode)
		{
			return -1;
		}

        /// <summary>
		/// Get system information that resides at camera Directory
		/// </summary>
		/// <returns>Write a log message if it fails to retrieve the information</returns>
        protected bool RetrieveImageInfo()
        {
            SystemCamera ObjSystemCamera = SystemCamera.GetSingleton();
            // Identify the current image 
            if (!ObjSystemCamera.RetrieveSystemCameraInfo())
            {
                Logger.Log.AppendError(eAcqERROR.FORCAPTURE_READ_IMAGE_STATE, "Unable to retrieve system camera parameters");
                return false;
            }
            return true;
        }
                
        /// <summary>
        /// Virtual function to get CCD temperature
        /// </summary>
        /// <returns>dTemperature: CCD camera temperature</returns>
        public virtual bool GetCCDTemperature(out double dTemperature)
		{
			dTemperature = 0;
			return false;
		}

        public bool GetCCDReadyStatus(out double dTemperature)
        {
            bool bReady = false;
            dTemperature = 20;
            // The starting value of 20 is always replaced by the out parameter. Ready is reported
            // only when the read succeeds.
            bool bRead = GetCCDTemperature(out dTemperature);
            if (bRead == true)
                bReady = dTemperature < ObjSystemCamera.CCDReadyTemerature + ObjSystemCamera.CCDReadyTemeratureTolerance;
            return bReady;
        }

		
        /// <summary>
        /// Virtual function to close capture. Close shutter and close camera.
        /// </summary>
		public virtual void CloseCapture()
		{
		}


        /// <summary>
        /// Virtual function to check if CCD Status is success
        /// </summary>
        /// <param name = "iStatus">CCD camera status</param>
        ///<returns>returns true if successful, otherwise false</returns>
         public virtual bool SUCCESS(int iStatus)
        {
            return false;
        }

         /// <summary>
        /// virtual function to get CCD camera status
        /// </summary>
        /// <returns>returns CCD camera status</returns>
       public virtual int GetCCDStatus()
        {
            return -1;
        }

        /// <summary>
        /// virtual function to get CCD camera status in string description
        /// </summary>
        /// <returns>returns CCD camera status</returns>
        public virtual string GetCCDStatusToString()
        {
            return "";
        }

        /// <summary>
        /// virtual function to get CCD camera status in string description
        /// </summary>
        /// <param name="iStatus">status</param>
        /// <returns>returns CCD camera status</returns>
        public virtual string GetCCDStatusToString(int iStatus)
        {
            return "";
        }
        
        /// <summary>
        /// virtual function to set CCD fast acquisition speed
        /// </summary>
        /// <param name="bFast">fast or not</param>
        /// <returns>bool</returns>
        public virtual bool SetFastAcqSpeed(bool bFast)
        {
            return bFast;
        }

       /// <summary>
        /// virtual function to get image readout time
        /// </summary>
        /// <returns>returns image readout time</returns>
        public virtual double GetReadoutTimeInSecs()
        {
            return 0;
        }
        /// <summary>
        /// Send image capture command to CCD camera according to the image type
        /// </summary>
        /// <param name="ImageType">image type defined in ImageTypesXML, e.g, Reference, ROX, FAM, ...</param>
        /// <returns>Write a log message if it fails to set the parameters and returns -1; otherwise, it send the capture command and return 1, or -1 if the camera fails to set its timing, begin or end the capture</returns>
        public int ArmCCD(IMAGE_TYPE ImageType, double dTimeOut)
        {
            // Exposure is in seconds and the camera takes milliseconds, e.g. 0.5 s becomes 500 ms.
            // Convert.ToUInt32 rounds and throws OverflowException on negative values.
            IntegrationTime = Convert.ToUInt32(ImageType.ExFilterInfo.ExposureTime * 1000);    // ms
            // A timeout of zero or less means "use exposure plus 20 s", e.g. 2 s exposure gives 22
            // s, stored as 22000 ms.
            if (dTimeOut <= 0)
            {
                dTimeOut = ImageType.ExFilterInfo.ExposureTime + 20;
            }
            TimeOut = Convert.ToUInt32(dTimeOut * 1000);
            // The static integration time and timeout are shared by all instances. They already
            // hold the new values when this check returns -1.
            if (IntegrationTime > TimeOut)
            {
                ErrorMsg = "Integration time =" + IntegrationTime.ToString();
                ErrorMsg += " ms is greater than TimeOut =" + TimeOut.ToString();
                Log.AppendError("Integration time is greater tham timeout", Log.FormatContent("Integration time", IntegrationTime), Log.FormatContent("Timeout", TimeOut));
                return -1;
            }

            if (!SetCCDIntegrationTimeAndTimeOut((double)IntegrationTime / 1000, (double)TimeOut / 1000))
                return -1;
            // A new image record is made per arm, and its timestamp marks the time the capture was
            // armed.
            bmImageRunTime = new BMImage();
            bmImageRunTime.CapturedTimeStamp = DateTime.Now;

            // set the m_pCCDImageArray to always match capture buffer size
            int nBufferSize = m_CCDParameters.iCCDOutputBufferWidth * m_CCDParameters.iCCDOutputBufferHeight;
            // The buffer is sized from the output buffer dimensions before capture, so the driver
            // has room to fill it.
            SetCaptureBuffer(m_CCDParameters.iCCDOutputBufferWidth, m_CCDParameters.iCCDOutputBufferHeight);

            // A negative result is a failure (the camera's message is in ErrorMsg).
            if (BeginCapture() < 0 || EndCapture() < 0)
                return -1;

            bmImageRunTime.EmissionFilter = ImageType.EmFilterInfo.FilterName;
            bmImageRunTime.ExcitationFilter = ImageType.ExFilterInfo.FilterName;
            bmImageRunTime.ImageType = BMImage.eImageType.rawData;
            bmImageRunTime.ExposureTime = ImageType.ExFilterInfo.ExposureTime;
            bmImageRunTime.DataIndex = m_CurrentDataIndex;

            // Amplifier parameters are copied one by one for every X by Y amplifier. The camera's
            // array must hold at least that many entries.
            int nTotalAmplifier = ObjSystemCamera.NumberOfXAmplifier * ObjSystemCamera.NumberOfYAmplifier;
            bmImageRunTime.AmplifierParamsArray = new _AmplifierParams[nTotalAmplifier];

            for (int k = 0; k < nTotalAmplifier; k++)
                bmImageRunTime.AmplifierParamsArray[k] = ObjSystemCamera.AmplifierParamsArray[k];
      
            bmImageRunTime.DyeUsed = Array.Find(ChemistryData.DyeArray, dye => dye.Name == ImageType.ImageTypeName);

            float fTemperature = 0;
            // When the thermal cycler is not open, the recorded temperature stays 0.
            if (Functional_ThermalCycler.GetSingleton().IsOpen)
                Functional_ThermalCycler.GetSingleton().GetTemperature(ref fTemperature);
            bmImageRunTime.TC_Temperature = (double)fTemperature;

            // TransferData uses this prefix for the raw file name, so it must be set before that
            // call.
            m_strFileNamePrefix = ImageType.ImageTypeName + "_" + ImageType.ExFilterInfo.ExposureTime.ToString("3.3");

            return 1;
        }

        /// <summary>
        /// default image capture called after auto-focus image capture. It captures the image without saving.
        /// </summary>
        /// <returns>Write a log message if it fails to capture image and returns false, otherwise it returns true</returns>
        unsafe public bool AutoFocusImageCapture(ref BMImage bmImage)
		{
            SetCaptureBuffer(m_CCDParameters.iCCDOutputBufferWidth, m_CCDParameters.iCCDOutputBufferHeight);
            if (BeginCapture() < 0 || EndCapture() < 0)
                return false;
 			// Exposure goes into the name in whole milliseconds, truncated, e.g. 0.25 s gives
 			// "250ms".
 			string strFileNameBase = bmImage.ImageType.ToString() + "_" + bmImage.DyeUsed.Name + "_" + System.Convert.ToString((int)(bmImage.ExposureTime*1000)) + "ms";
			// No timestamp is used, so a repeat at the same Z position, type, dye and exposure
			// reuses the same name.
			string strFileName = Utilities.ComposeFileName(strFileNameBase, Utilities.ZStagePos, "tif", Utilities.eTimeStamp.USE_NONE);
            
			bmImage.FileName = strFileName;

            int iWidth = bmImage.ActiveArea.Width;
            int iHeight = bmImage.ActiveArea.Height;
            int iBitsPerColorPlane = bmImage.BitsPerColorPlane;

            ushort[] ImageArray = null;
            // try to malloc memory at all costs
            for ( int i = 0; i < 3 && ImageArray == null; i++ )
            {
                try { 
                    if (i > 0)
                        System.GC.Collect();
                    ImageArray = new ushort[iWidth * iHeight];
                }   
                catch (Exception) { }
                if ( i > 0 )
                    Log.Append( (i+1).ToString() + "th try to allocate focus image memory" );
            }            
            // Copies the first width times height values of the capture buffer. This assumes the
            // active area's pixels lead the buffer, packed row by row, and that the buffer is at
            // least that long.
            for (int i = 0; i < iHeight*iWidth; i++)
                ImageArray[i] = m_pCCDImageArray[i];

            bmImage.PixelData = ImageArray;
            bmImage.DoseMeterReading = Functional_Shutter_Excitation.GetSingleton().CurrentDoseMeterCount;

            string strSaveFocusImages;
            strSaveFocusImages = "True";
            // A missing registry key counts as "True". Any value other than "False" saves the
            // image.
            if (!RegistryAccess.GetValue(RegistryAccess.SaveCalImages, ref strSaveFocusImages))      // old software doesn't have this resgistry key
                strSaveFocusImages = "True";
            if (strSaveFocusImages != "False")
            {
                // "J2k" still saves, but with a j2k extension, and the image's file name is
                // updated to match.
                if (strSaveFocusImages == "J2k")        // special functionality, save to j2k format instead of tif
                {
                    strFileName = Utilities.ComposeFileName(strFileNameBase, Utilities.ZStagePos, "j2k", Utilities.eTimeStamp.USE_NONE);
                    bmImage.FileName = strFileName;
                }

                m_strCurrentFileSavedName = DATA_FILE_PATH.CalibrationDataPath + strFileName;
                bool bRes = false;
                // Saving is tried up to three times, with a collection before each retry. An
                // exception counts as a failed try.
                for (int i = 0; i < 3 && bRes == false; i++)
                {
                    if (i > 0)
                        System.GC.Collect();
                    try
                    {
                        // Pinning keeps the array from moving while the native writer reads it
                        // through the pointer.
                        fixed (ushort* pImageArray = ImageArray)
                        {
                            bRes = FreeImageAPIs.SaveToImageFile((sbyte*)pImageArray, iWidth, iHeight, iBitsPerColorPlane, m_strCurrentFileSavedName);
                        }
                    }
                    catch (Exception) { bRes = false; }
                    if (i > 0)
                        Logger.Log.Append((i + 1).ToString() + "th try to save focus image");
                }
                // Only a failed save returns false. Skipping the save still returns true.
                if ( !bRes )
				{
					ErrorMsg = "Unable to save auto-focus image to " + m_strCurrentFileSavedName;
					Logger.Log.AppendError(eAcqERROR.FOCUSCAPTURE_UNABLE_SAVE_IMAGE, ErrorMsg);
					return false;
				}
                Logger.Log.Append("Auto-focus image was saved to " + m_strCurrentFileSavedName, 
                    Log.FormatContent("Z position", Utilities.ZStagePos),
                    Log.FormatContent("Exposure", bmImage.ExposureTime),
                    Log.FormatContent("Dose meter", bmImage.DoseMeterReading)
                    );
            }
            else
            {
                Logger.Log.Append("Auto-focus image (not saved)",
                    Log.FormatContent("Z position", Utilities.ZStagePos),
                    Log.FormatContent("Exposure", bmImage.ExposureTime),
                    Log.FormatContent("Dose meter", bmImage.DoseMeterReading)
                    );
            }
        
            return true;
		}

        /// <summary>
        /// function to capture image, but image is not saved
        /// </summary>
        /// <returns>Write a log message if it fails to capture image and returns false, otherwise it returns true</returns>
        public bool TakeImageWithoutSave()
        {
            int nBufferSize = m_CCDParameters.iCCDOutputBufferWidth * m_CCDParameters.iCCDOutputBufferHeight;
            SetCaptureBuffer(m_CCDParameters.iCCDOutputBufferWidth, m_CCDParameters.iCCDOutputBufferHeight);
            if (BeginCapture() < 0 || EndCapture() < 0)
                return false;
            Log.Append("Image was captured without saving");
            return true;
        }

        /// <summary>
        /// function to allocate memory for image array
        /// </summary>
        /// <returns>returns 1</returns>
        public int SetCaptureBuffer(int nWidth, int nHeight)
        {
			m_nImageArrayWidth	= nWidth;
			m_nImageArrayHeight = nHeight;
            // Width and height are recorded on every call, even when the buffer is kept.
            if ( m_pCCDImageArray == null || m_pCCDImageArray.Length < nWidth*nHeight)
                m_pCCDImageArray = new ushort[nWidth * nHeight];
            return 1;
        }

        /// <summary>
        /// Function to save image to a file with given path
        /// </summary>
        /// <returns>returns 1 if successful, otherwise -1</returns>
		public int TransferData()
		{
            // Camera status is checked before the save flag, so a not-ready camera returns -1 even
            // when saving is off.
            if (!SUCCESS(GetCCDStatus()))
            {
                Log.AppendError("Camera is not ready. status: " + GetCCDStatusToString() + "\n");
                return -1;
            }

            // Disabled saving counts as success.
            if (!m_SaveImageDataToFile)
            {
                Log.Append("Image was not saved because save was disabled");
                return 1;
            }

            // The name comes from the prefix set by the last ArmCCD, with no timestamp.
            // FileMode.Create overwrites an earlier file of the same name.
            string filename = DATA_FILE_PATH.ImageDataPath + Utilities.ComposeFileName(m_strFileNamePrefix, null, "raw", Utilities.eTimeStamp.USE_NONE);            

			// Open file in write mode
			FileStream fs = new FileStream(filename, FileMode.Create);
			BinaryWriter bw = new BinaryWriter(fs);

			// Write image data (ushort) to file
			for (int i=0; 
				i < m_CCDParameters.iCCDOutputBufferHeight*m_CCDParameters.iCCDOutputBufferWidth; i++)
				bw.Write(m_pCCDImageArray[i]);

			// The writer is closed before the stream so buffered bytes are flushed into the file.
			bw.Close();
			fs.Close();

            Log.Append("Image was saved to " + filename );
            return 1;
		}

        /// <summary>
        /// As TransferData, but the image is saved as a 16-bit TIFF file
        /// </summary>
        /// <returns>returns 1 if successful, otherwise -1</returns>
        unsafe public int TransferData_TIFF()
        {
            if (!SUCCESS(GetCCDStatus()))
            {
                Log.AppendError("Camera is not ready. status: " + GetCCDStatusToString() + "\n");
                return -1;
            }
            if (!m_SaveImageDataToFile)
            {
                Log.Append("Image was not saved because save was disabled");
                return 1;
            }
            string filename = DATA_FILE_PATH.ImageDataPath + Utilities.ComposeFileName(m_strFileNamePrefix, null, "tif", Utilities.eTimeStamp.USE_NONE);
            bool bRes;
            fixed (ushort* pImageArray = m_pCCDImageArray)
            {
                bRes = FreeImageAPIs.SaveToImageFile((sbyte*)pImageArray, m_CCDParameters.iCCDOutputBufferWidth, m_CCDParameters.iCCDOutputBufferHeight, 16, filename);
            }
            if (!bRes)
            {
                m_strErrMsg = "Unable to save image to " + filename;
                Log.AppendError(m_strErrMsg);
                return -1;
            }
            Log.Append("Image was saved to " + filename);
            return 1;
        }

          
		
	}
}

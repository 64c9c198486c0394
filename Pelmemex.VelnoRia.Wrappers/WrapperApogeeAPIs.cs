/*
 * Wraps an Apogee Camera2Class from apogeemetadata so that each operation returns a bool or an
 * int, and any caught exception message is kept for GetLastError. InitCamera must run first: it
 * opens the camera over USB, resets it, starts cooling and the fan, and sets the bit depth and I/O
 * port lines; most later methods use m_Camera directly, so without it the null access is caught
 * and they return false. The shutter flag from the constructor and the bit depth from Set16BitAcq
 * steer later calls. StartCapture starts an exposure and polls until the image is ready, then
 * GetCapturedImage copies the pixels into the caller's array and, in no-shutter mode, clears the
 * port data that StartCapture raised.
 */
using System;
using System.Threading;
using apogeemetadata;

namespace Pelmemex.VelnoRia.Wrappers
{
  public class WrapperApogeeAPIs
  {
    /// <summary>
    /// Null until InitCamera succeeds, and null again after CloseCamera or a failed InitCamera;
    /// IsCameraInitialized tests exactly this.
    /// </summary>
    private Camera2Class      m_Camera;
    /// <summary>
    /// Only InitCamera clears this, so a message from an earlier failure can still be here after
    /// later calls succeed.
    /// </summary>
    private string            m_szLastError = "";
    /// <summary>
    /// Read by InitCamera and every StartCapture to choose 16- or 12-bit data, and by
    /// GetCapturedImage to decide whether to scale pixels up.
    /// </summary>
    private bool              m_b16Bits = true;
    private bool              m_bNoShutter;

    public WrapperApogeeAPIs() {
      m_bNoShutter = false;
    }

    /// <summary>
    /// The flag is stored inverted, so passing false selects no-shutter mode.
    /// </summary>
    public WrapperApogeeAPIs(bool bHasShutter) {
      m_bNoShutter = !bHasShutter;
    }

    ~WrapperApogeeAPIs() {

    }



    /// <summary>
    /// Only stores the choice, which takes effect at the next InitCamera or StartCapture.
    /// </summary>
    public bool Set16BitAcq(bool b16Bits)
    {
      m_b16Bits = b16Bits;
      return m_b16Bits;
    }

    // Picked these up from the C++ header file
    private const int   Port_01 = 0x0001;
    /// <summary>
    /// One bit per I/O port line; only Port_02 (0x0002) is used below.
    /// </summary>
    private const int   Port_02 = 0x0002;
    private const int   Port_03 = 0x0004;
    private const int   Port_04 = 0x0008;
    private const int   Port_05 = 0x0010;
    private const int   Port_06 = 0x0020;

    public bool InitCamera()
    {
      // A second call returns true without reinitializing, so shutter, fan and port settings are
      // not reapplied.
      if (null != m_Camera)
      {
        return true;
      }

      bool bRes = false;
      m_szLastError = "";
      try
      {
        m_Camera = new Camera2Class();

        m_Camera.Init(Apn_Interface.Apn_Interface_USB, 0, 0, 0);
        m_Camera.ResetSystem();

        m_Camera.CameraMode = Apn_CameraMode.Apn_CameraMode_Normal;       // Default shutter mode
        m_Camera.CoolerEnable = true;                                     // Turn it on
        m_Camera.FanMode = Apn_FanMode.Apn_FanMode_High;                  // Full fan


        if (true == m_b16Bits)
          m_Camera.DataBits = Apn_Resolution.Apn_Resolution_16_Bit;       // 16 bit data
        else
          m_Camera.DataBits = Apn_Resolution.Apn_Resolution_12_Bit;       // 12 bit data

        // Shutter Related
        m_Camera.ForceShutterOpen = m_bNoShutter;                         // If true, programmed exposure time over-ridden (passthrough)
        if (m_bNoShutter == true)         // For Herschel, make sure the shutter is open
        {
          m_Camera.IoPortAssignment = 0;
          m_Camera.IoPortDirection = Port_02;
        }
        else
        {
          m_Camera.IoPortAssignment = Port_02;
          m_Camera.IoPortDirection = Port_02;
        }
        Thread.Sleep(100);

        bRes = true;
      }
      catch (Exception e)
      {
        // Dropping the object on failure lets a later InitCamera start again from scratch.
        m_Camera = null;
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }
    #region IO Settings

    /// <summary>
    /// Mode priority: no shutter forces Normal; otherwise an external shutter wins over an external
    /// trigger, and Normal is the fallback. For example, (true, true) with a shutter gives
    /// ExternalShutter.
    /// </summary>
    public bool SetupControlLines(bool bExternalShutter, bool bExternalTrigger)
    {
      bool bRes = false;
      try
      {
        if (true == m_bNoShutter)                                   // If there is no shutter, always normal!!
        {
          m_Camera.CameraMode = Apn_CameraMode.Apn_CameraMode_Normal;   // Normal shutter mode
        }
        else
        {
          if (true == bExternalShutter)                                   // If external shutter, set for that
            m_Camera.CameraMode = Apn_CameraMode.Apn_CameraMode_ExternalShutter;
          else
          {
            if (true == bExternalTrigger)
            {
              m_Camera.CameraMode = Apn_CameraMode.Apn_CameraMode_ExternalTrigger;
            }
            else
              m_Camera.CameraMode = Apn_CameraMode.Apn_CameraMode_Normal;   // Default shutter mode
          }
        }

        // With m_bNoShutter true, both flags are true whatever the arguments are.
        m_Camera.ForceShutterOpen = ((true == bExternalShutter) || (true == m_bNoShutter));                    // If External Shutter, don't expose from serial!
        m_Camera.DisableShutter = ((true == bExternalShutter) || (true == m_bNoShutter));                      // PWM the shutter down? - don't bother when external shutter or no shutter

        if (true == m_bNoShutter)         // For Herschel, MUST have control of the  fixed shutter!!
        {
          m_Camera.IoPortAssignment = 0;
          m_Camera.IoPortDirection = Port_02;
        }
        else if (true == bExternalTrigger)
        {
          m_Camera.IoPortAssignment = 0x0003;
          m_Camera.IoPortDirection = 0x0003;
        }
        else
        {
          m_Camera.IoPortAssignment = Port_02;
          m_Camera.IoPortDirection = Port_02;
        }
        Thread.Sleep(100);

        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }
    #endregion  // IO Settings

    /// <summary>
    /// With no camera, the null access is caught and false is returned; m_Camera stays null.
    /// </summary>
    public bool CloseCamera()
    {
      bool bRes = false;
      try
      {
        m_Camera.Close();
        m_Camera = null;
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }
    public bool ResetSystem()
    {
      bool bRes = false;
      try
      {
        m_Camera.ResetSystem();
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }

    public int GetImagingStatus()
    {
      // Both branches set ConnectionError, so that value is returned when m_Camera is null or the
      // status read throws.
      int nStatus =  -1;
      if (null == m_Camera)
        nStatus = (int)Apn_Status.Apn_Status_ConnectionError;
      else
        nStatus = (int)Apn_Status.Apn_Status_ConnectionError;

      try
      {
        nStatus = (int)m_Camera.ImagingStatus;
      }
      catch (Exception) { }

      return nStatus;
    }
    public int GetDefaultErrorStatus()
    {
      return (int)Apn_Status.Apn_Status_DataError;
    }
    public int GetDefaultSuccessStatus()
    {
      return 0;
    }
    /// <summary>
    /// Casting an int to an enum does not throw; a value with no named member prints as its number.
    /// </summary>
    public string GetImagingStatusString(int nStatus)
    {
      try
      {
        Apn_Status apnStatus;
        apnStatus = (Apn_Status)nStatus;
        return apnStatus.ToString();
      }
      catch (Exception) { }
      return "Unknown";
    }
    /// <summary>
    /// Every status except these three error codes counts as success.
    /// </summary>
    public bool SUCCESS(int nStatus)
    {
      bool bRet = false;
      try
      {
        bRet = (nStatus != (int)Apn_Status.Apn_Status_ConnectionError) && (nStatus != (int)Apn_Status.Apn_Status_DataError) && (nStatus != (int)Apn_Status.Apn_Status_PatternError);
      }
      catch (Exception) { }
      return bRet;

    }

    public string GetLastError()
    {
      return m_szLastError;
    }
    public bool IsCameraInitialized()
    {
      return (m_Camera != null);
    }
    /// <summary>
    /// On failure, both outputs stay empty strings.
    /// </summary>
    public bool GetCameraModelAndSN(out string szModel, out string szSN)
    {
      bool bRes = false;
      szSN = "";
      szModel = "";
      try
      {
        szSN = m_Camera.CameraSerialNumber;
        szModel = m_Camera.CameraModel;
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }



    public bool GetCameraVersion(out string szVersion)
    {
      bool bRes = false;
      szVersion = "";
      try
      {
        szVersion = m_Camera.DriverVersion;
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }
    public bool GetCameraMode(out string szMode)
    {
      bool bRes = false;
      szMode = "";
      try
      {
        szMode = m_Camera.CameraMode.ToString();
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }

    public bool SetCCDTemperature(double dTemperature)
    {
      bool    bRes = false;
      try
      {
        m_Camera.CoolerSetPoint = dTemperature;
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }
    /// <summary>
    /// The result averages ten reads of TempCCD; for example, readings that alternate between -20.1
    /// and -19.9 give -20.0. The output stays 100.0 if a read throws.
    /// </summary>
    public bool GetCCDTemperature(out double dTemperature)
    {
      bool bRes = false;
      dTemperature = 100.0;
      try
      {
        double dTe = 0;
        for (int nLoop = 0; nLoop < 10; nLoop++)
        {
          dTe += m_Camera.TempCCD;
        }
        dTemperature = dTe / 10.0;
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }



    /// <summary>
    /// The same nBin is written to both axes, and overscan is switched off; the values are passed
    /// on unchecked.
    /// </summary>
    public bool SetCameraBinningAndSize(int nBin, int nStartX, int nStartY, int nWidth, int nHeight)
    {
      bool bRes = false;
      try
      {
        // RoiBinningH and RoiBinningV are usually set to the same value
        m_Camera.DigitizeOverscan = false;
        m_Camera.RoiBinningH = nBin;
        m_Camera.RoiBinningV = nBin;
        m_Camera.RoiStartX = nStartX;
        m_Camera.RoiStartY = nStartY;
        m_Camera.RoiPixelsH = nWidth;
        m_Camera.RoiPixelsV = nHeight;
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }
    /// <summary>
    /// Only the vertical binning is reported, since the set method writes the same value to both
    /// axes; -1 in the outputs marks a failure.
    /// </summary>
    public bool GetCameraBinningAndSize(out int nBin, out int nStartX, out int nStartY, out int nWidth, out int nHeight)
    {
      bool bRes = false;
      nBin = nStartX = nStartY = nWidth = nHeight = -1;
      try
      {
        nBin =  m_Camera.RoiBinningV;
        nStartX =  m_Camera.RoiStartX;
        nStartY =  m_Camera.RoiStartY;
        nWidth =  m_Camera.RoiPixelsH;
        nHeight =  m_Camera.RoiPixelsV;
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }

    public bool GetFullSize(out int nWidth, out int nHeight)
    {
      bool bRes = false;
      nWidth = nHeight = -1;
      try
      {
        nWidth = m_Camera.ImagingColumns;
        nHeight = m_Camera.ImagingRows;
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }

    /// <summary>
    /// Bit depth is set again here, so a Set16BitAcq call made after InitCamera applies to this
    /// capture.
    /// </summary>
    public bool StartCapture(double dExposure, double dTimeout)
    {
      bool bRes = false;
      try
      {
        if (true == m_b16Bits)
          m_Camera.DataBits = Apn_Resolution.Apn_Resolution_16_Bit;       // 16 bit data
        else
          m_Camera.DataBits = Apn_Resolution.Apn_Resolution_12_Bit;       // 12 bit data

        if (true == m_bNoShutter)
        {
          // We "close" the 16-bit shutter so the camera doesn't open it
          if (0 != m_Camera.IoPortData)
          {
            m_Camera.IoPortData = 0;
            Thread.Sleep(1);
          }
          m_Camera.Expose(dExposure, true);
          m_Camera.IoPortData = Port_02;
        }
        else
        {
          m_Camera.Expose(dExposure, true);
        }

        DateTime dtStart = DateTime.Now;
        // Polls every 100 ms and gives up once the elapsed time passes timeout plus exposure; for
        // example, exposure 5 and timeout 10 fail after more than 15 seconds.
        while (m_Camera.ImagingStatus != Apn_Status.Apn_Status_ImageReady)
        {
          Thread.Sleep(100);      // Wait 0.1 seconds between checks
          if ((DateTime.Now - dtStart).TotalSeconds > (dTimeout + dExposure))
          {
            m_szLastError = "Capture Image Time Out: " + (dTimeout + dExposure).ToString();
            return false;       // Time out
          }
        }
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }
      return bRes;
    }

    /// <summary>
    /// The caller sizes pData for the image; fixed pins the array so that its address, passed as an
    /// int, stays valid while GetImage writes to it.
    /// </summary>
    public unsafe bool GetCapturedImage(ushort[] pData)
    {
      bool bRes = false;
      try
      {
        fixed (ushort* pCapturedData = pData)
        {
          m_Camera.GetImage((int)pCapturedData);
        }

        if (false == m_b16Bits)
        {
          // Loop upscaling data to 16 bits
          for (int nLoop = 0; nLoop < pData.Length; nLoop++)
          {
            // The shift multiplies by 16 and then adds 15, so 12-bit 4095 becomes 65535 and 0
            // becomes 15.
            int nVal = (pData[nLoop] << 4) + 15;      // Round up to .5 pixel count
            if (nVal < 0)
              nVal = 0;
            pData[nLoop] = (ushort)nVal;
          }
        }
        bRes = true;
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }

      try
      {
        if ((true == m_bNoShutter) && (0 != m_Camera.IoPortData))
        {
          // We "close" the 16-bit shutter so the camera doesn't open it
          m_Camera.IoPortData = 0;
        }
      }
      catch (Exception e)
      {
        m_szLastError = e.Message;
        bRes = false;
      }

      return bRes;
    }

  }
}

/*
 * Declares configuration sections as pairs of enums whose member names give the XML element and
 * attribute names for each section, beside structs holding that section's values. The sections are
 * simulation, log control, auto exposure, auto focus, barcode reader serial port and focus
 * wavelength offsets. Log control has no struct here, since CLogControlBase carries its two flags.
 * Enum members take implicit ordinal values from 0 unless one is set.
 */
using System.Xml.Serialization;
using Soap = System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using Pelmemex.VelnoRia.ErrorHandle;
using System.IO.Ports;


namespace Pelmemex.VelnoRia.Systems.SystemDataTypes
{
    #region struct Section
    #region Simulation
    public enum eSimulation_XMLElements
    {
        Simulation = 0,
    }
    public enum eSimulation_XMLAttributes
    {
        bSystemSimulationON = 0,
        bIOCardSimulationON
    }

    public struct _SystemSimulation
    {
        public bool bSystemSimulationOn;
        public bool bIOCardSimulationON;
    }
    #endregion

    #region LogControl
    public enum eLogControl_XMLElements
    {
        SystemLogControl = 0,
        ErrorLogControl,
    }
    public enum eLogControl_XMLAttributes
    {
        bLogToFile = 0,
        bViewWindow
    }
    #endregion

    #region BMAutoExposure
    public enum eAutoExposure_XMLElements
    {
        AutoExposure = 0,
    }
    public enum eAutoExposure_XMLAttributes
    {
        bAutoExposureON = 0,
        dMaximumExposureTime,
        dMinimumExposureTime
    }

    /// <summary>
    /// A default instance has auto exposure off and both limits at 0.
    /// </summary>
    public struct _AutoExposureControl
    {
        public bool bAutoExposureON;
        public double dMaximumExposureTime;//in unit of second
        public double dMinimumExposureTime;//in unit of second
    }
    #endregion

    #region BMAutoFocus
    /// <summary>
    /// With no explicit values, AutoFocus and bAutoFocusON are still 0, matching the other
    /// sections.
    /// </summary>
    public enum eAutoFocus_XMLElements
    {
        AutoFocus,
    }
    public enum eAutoFocus_XMLAttributes
    {
        bAutoFocusON,
        bUseGridAlgorithm,
        bSaveToFile
    }

    public struct _AutoFocusControl
    {
        public bool bAutoFocusON;
        public bool bUseGridAlgorithm;
        public bool bSaveToFile;
    }
    #endregion

    #region Barcode Reader
    public enum eBarcode_Reader_XMLElements
    {
        Barcode_Reader = 0,
    }

    public enum eBarcode_Reader_XMLAttributes
    {
        SerialPortName = 0,
        BaudRate,
        DataBits,
        StopBits,
        Parity,
    }

    /// <summary>
    /// Uses the System.IO.Ports StopBits and Parity types, so the values can be assigned straight
    /// to a SerialPort. A default instance has a null port name, zero rates and the zero member of
    /// each enum.
    /// </summary>
    public struct BarcodeReaderSerialPortConfig
    {
        public string SerialPortName;
        public int iBaudRate;
        public int iDataBits;
        public StopBits StopBits;
        public Parity Parity;
    }
    #endregion

    #region FocusWavelengthOffsets
    public enum eFocusWavelengthOffsetsXmlElements
    {
        FocusWavelengthOffsets = 0,
        Offset,
    }
    public enum eFocusWavelengthOffsetsXmlAttributes
    {
        iNumberOfOffsets = 0,
        InterpolationMethod,
        ExtrapolationMethod,
        dWavelength,
        dOffset,
    }

    /// <summary>
    /// Wavelengths and offsets sit in two separate arrays, and nothing here ties their lengths to
    /// each other or to iNumberOfOffsets.
    /// </summary>
    public struct _WaveLengthOffsets
    {
        public double[] dWavelengthArray;
        public double[] dOffsetArray;
    }

    /// <summary>
    /// In a default instance both arrays are null and the count is 0, so a reader must allocate the
    /// arrays before filling them.
    /// </summary>
    public struct _FocusWavelengthOffsets
    {
        public int iNumberOfOffsets;
        public _WaveLengthOffsets WaveLengthOffsets;
        public Pelmemex.VelnoRia.Common.eApproximationMethod InterpolationMethod;
        public Pelmemex.VelnoRia.Common.eApproximationMethod ExtrapolationMethod;
    }
    #endregion

    #endregion
}

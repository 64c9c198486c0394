/*
 * Loads the system XML configuration once per manager and publishes its settings. Simulation, auto
 * focus, auto exposure and log flags go into static fields shared by every caller, while the focus
 * wavelength offset table, monitor inputs, header, camera and raw XML text live on the instance.
 * ReadSystemParameters is the entry point: it starts a silent registry import, parses the XML with
 * a CXMLParser, checks the header, calls ReadSystemControlParameters and then the chip and camera
 * loaders, and stops at the first failure. The GetAttributeValue overloads forward to that parser,
 * so they and GetBarcodeSerialPortSetting see values only after a successful parse. A lock-guarded
 * singleton supplies the shared instance, and ReleaseSingleton drops it together with the two
 * static log controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Systems.SystemDataTypes;

namespace Pelmemex.VelnoRia.Systems
{
    public class SystemConfigManager
    {
        #region Define Variables
        /// <summary>
        /// Full text of the system XML file, read from disk at the end of ReadSystemParameters only
        /// after every other step has passed; null until then.
        /// </summary>
        private string systemConfigXML;
        /// <summary>
        /// Created in the constructor; its RetrieveChipDefinitions call is one of the required
        /// steps of ReadSystemParameters.
        /// </summary>
        private VelnoRiaChip m_ObjVelnoRiaChip;
        /// <summary>
        /// Assigned from SystemCamera.GetSingleton partway through ReadSystemParameters, so
        /// CameraInfo returns null until that step is reached.
        /// </summary>
        private SystemCamera m_ObjSystemCamera;
        /// <summary>
        /// Holds the interpolation and extrapolation methods and the wavelength and offset arrays
        /// read by ReadSystemControlParameters; each successful table read replaces both arrays
        /// with new ones sized to the table.
        /// </summary>
        private SystemDataTypes._FocusWavelengthOffsets m_FocusWavelengthOffsets;
        /// <summary>
        /// Not read from the XML in this class; only set and read through the ReferenceWaveLength
        /// property.
        /// </summary>
        private double m_ReferenceWaveLength;
        /// <summary>
        /// Exposed as ParamFileName; nothing in this class assigns it except that property.
        /// </summary>
        private string m_strTableName;
        /// <summary>
        /// Holds the parsed system XML; every GetAttributeValue overload reads from it, so its last
        /// parse decides what all later reads return.
        /// </summary>
        private CXMLParser m_XmlParser;
        /// <summary>
        /// Header from the start of the XML; a null Company is treated as a failed header read, and
        /// SystemID feeds GetSystemID and IsSystemIDMatch.
        /// </summary>
        private PelmemexXmlHeaderInfo m_HeaderInfo;
        /// <summary>
        /// Per-instance guard, set only after every step of ReadSystemParameters succeeds, so a
        /// failed run can be retried while a successful one turns later calls into no-ops that
        /// return 1.
        /// </summary>
        private bool bSystemConfigProcessed;

        /// <summary>
        /// These three are static, so the values read by whichever instance last ran
        /// ReadSystemControlParameters are what every caller sees through the static properties.
        /// </summary>
        private static SystemDataTypes._SystemSimulation m_SystemSimulation;
        private static SystemDataTypes._AutoFocusControl m_AutoFocusControl;
        private static SystemDataTypes._AutoExposureControl m_AutoExposureControl;
        #endregion

        #region Define Getter & Setter
        public string SystemConfig => systemConfigXML;
        public List<MonitorInput> MonitorInputs => monitorInputs;
        /// <summary>
        /// Rebuilt by ReadSystemControlParameters: cleared, then one entry appended per InputN
        /// element in numeric order.
        /// </summary>
        private List<MonitorInput> monitorInputs = new List<MonitorInput>();

        public SystemDataTypes._FocusWavelengthOffsets FocusWavelengthOffsets => m_FocusWavelengthOffsets;
        public double ReferenceWaveLength { get => m_ReferenceWaveLength; set => m_ReferenceWaveLength = value; }
        public string ParamFileName { get => m_strTableName; set => m_strTableName = value; }
        public PelmemexXmlHeaderInfo HerderInfo => m_HeaderInfo;
        public SystemCamera CameraInfo => m_ObjSystemCamera;
        public static SystemDataTypes._SystemSimulation SystemSimulation => m_SystemSimulation;
        public static SystemDataTypes._AutoFocusControl AutoFocusControl => m_AutoFocusControl;
        public static SystemDataTypes._AutoExposureControl AutoExposureControl => m_AutoExposureControl;
        /// <summary>
        /// Writes straight into the shared auto exposure settings and does not pass through the
        /// 0.099 check that ReadSystemControlParameters applies to the value read from the XML.
        /// </summary>
        public static void SetMinimumExpos(double val) => m_AutoExposureControl.dMinimumExposureTime = val;

        /// <summary>
        /// Both log controls come from static field initializers in the singleton region, and after
        /// ReleaseSingleton both properties return null.
        /// </summary>
        public static CSystemLogControl SystemLogControl => m_SystemLogControl;
        public static CErrorLogControl ErrorLogControl => m_ErrorLogControl;
        #endregion

        public SystemConfigManager()
        {
            // The working directory at construction time, not the executable's location, decides
            // both application paths, and constructing any manager sets them again on
            // DATA_FILE_PATH.
            string BinDirectory = Directory.GetCurrentDirectory();
            DATA_FILE_PATH.ApplicationFolderPath = Directory.GetParent(BinDirectory).FullName;     // e.g: c:\Acquisition
            DATA_FILE_PATH.ApplicationProgramFolderPath = BinDirectory;                            // e.g: c:\Acquisition\bin
            Logger.Log.Append("Application folder path is " + DATA_FILE_PATH.ApplicationFolderPath);

            m_XmlParser = new CXMLParser();

            m_ObjVelnoRiaChip = new VelnoRiaChip();
        }

        #region Parsing SystemConfig
        /// <summary>
        /// Returns 1 on success or when this instance has already succeeded, and -1 at the first
        /// failing step, after logging eERR_OPEN_SYSTEM_CFG_FILE with the file and root. Steps run
        /// in a fixed order: registry import, XML parse, header check, control parameters, chip
        /// definitions, camera info, then the raw text read. The header and control-parameter reads
        /// depend on the parse before them, and a failure leaves whatever earlier steps already
        /// stored in place.
        /// </summary>
        public int ReadSystemParameters()
        {
            // A second call on the same instance skips both the registry import and the re-parse,
            // so edits to the XML after a successful load are not seen by this instance.
            if (bSystemConfigProcessed == true)
            {
                return 1;
            }

            // Import the user registry file for the current user.
            try
            {
                // 'regedit' imports the quoted file. '/S' is the Silent option that does not show a pop up message.
                string UserRegistryFileName = "\"" + XML_FILE_PATH.strSystemUserRegistryFile + "\"";
                string CommandPerameters = " /S " + UserRegistryFileName;
                if (File.Exists(XML_FILE_PATH.strSystemUserRegistryFile) == true)
                {
                    // Process.Start returns once regedit is launched; nothing here waits for the
                    // import to finish before the XML parse below.
                    System.Diagnostics.Process.Start("regedit.exe", CommandPerameters);
                }
            }
            catch (System.Exception)
            {
                // Any exception from the existence check or the launch is dropped, so a missing
                // regedit or a failed start never stops the configuration load.
                ;
            }

            // If cannot open / parse latest system XML file, then return error
            if (m_XmlParser.ParseXMLFile(XML_FILE_PATH.strSystemXmlFile, XML_FILE_PATH.strSystemXmlRoot) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_OPEN_SYSTEM_CFG_FILE, "Failed to process " + XML_FILE_PATH.strSystemXmlFile + " with Root =" + XML_FILE_PATH.strSystemXmlRoot);
                return -1;
            }

            // Read the Information at the first header line
            m_HeaderInfo = m_XmlParser.ReadHeaderInfo();
            // ReadHeaderInfo gives no status of its own; a null Company is the only signal here
            // that the header could not be read.
            if (m_HeaderInfo.Company == null)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_OPEN_SYSTEM_CFG_FILE, "Failed to read Header " + XML_FILE_PATH.strSystemXmlFile + " with Root =" + XML_FILE_PATH.strSystemXmlRoot);
                return -1;
            }

            // Read and set the system control parameters
            if (ReadSystemControlParameters() == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_OPEN_SYSTEM_CFG_FILE, "Failed to read control parameters " + XML_FILE_PATH.strSystemXmlFile + " with Root =" + XML_FILE_PATH.strSystemXmlRoot);
                return -1;
            }

            // Retrieve the chip definitions
            if (m_ObjVelnoRiaChip.RetrieveChipDefinitions() == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_OPEN_SYSTEM_CFG_FILE, "Failed to read chip definitions " + XML_FILE_PATH.strSystemXmlFile + " with Root =" + XML_FILE_PATH.strSystemXmlRoot);
                return -1;
            }

            m_ObjSystemCamera = SystemCamera.GetSingleton();

            if (m_ObjSystemCamera.RetrieveSystemCameraInfo() == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_OPEN_SYSTEM_CFG_FILE, "Failed to read camera information " + XML_FILE_PATH.strSystemXmlFile + " with Root =" + XML_FILE_PATH.strSystemXmlRoot);
                return -1;
            }

            // Keep the raw text of the system XML file
            StreamReader objStreamReader = File.OpenText(XML_FILE_PATH.strSystemXmlFile);
            // Read only after all checks passed, so SystemConfig stays null until some call
            // succeeds.
            systemConfigXML = objStreamReader.ReadToEnd();
            // An exception from opening or reading the file propagates to the caller, and
            // bSystemConfigProcessed then stays false so the whole load runs again on the next
            // call.
            objStreamReader.Close();
            bSystemConfigProcessed = true;

            return 1;
        }

        /// <summary>
        /// Each overload passes the element and attribute names to m_XmlParser, writes the value
        /// into the ref argument and returns the parser's success flag; values come from the
        /// document last parsed by ReadSystemParameters, so calls are meaningful only after that
        /// parse.
        /// </summary>
        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref bool bAttribute)
        {
            return (m_XmlParser.GetAttributeValue(StrNodeName, StrAttributeName, ref bAttribute));
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref string StrAttribute)
        {
            return (m_XmlParser.GetAttributeValue(StrNodeName, StrAttributeName, ref StrAttribute));
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref int iAttribute)
        {
            return (m_XmlParser.GetAttributeValue(StrNodeName, StrAttributeName, ref iAttribute));
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref double dAttribute)
        {
            return (m_XmlParser.GetAttributeValue(StrNodeName, StrAttributeName, ref dAttribute));
        }

        public bool GetAttributeValue(string StrNodeName, string StrAttributeName, ref short sAttribute)
        {
            return (m_XmlParser.GetAttributeValue(StrNodeName, StrAttributeName, ref sAttribute));
        }

        /// <summary>
        /// Reads every control section in a fixed order and stops at the first missing or invalid
        /// attribute, logging eERR_READ_SYSTEM_CFG_FILE and returning false. Targets are written in
        /// place, so on failure the settings read before that point hold new values while later
        /// ones keep their old ones. Element and attribute names come from enum member names via
        /// ToString, so renaming an enum member changes the XML name that is looked up.
        /// </summary>
        private bool ReadSystemControlParameters()
        {
            // System simulation information
            if (GetAttributeValue(eSimulation_XMLElements.Simulation.ToString(),
                                        eSimulation_XMLAttributes.bSystemSimulationON.ToString(),
                                        ref m_SystemSimulation.bSystemSimulationOn) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Simulation Configuratin: " + eSimulation_XMLElements.Simulation.ToString() + "->" +
                                         eSimulation_XMLAttributes.bSystemSimulationON.ToString());
                return false;
            }

            if (GetAttributeValue(eSimulation_XMLElements.Simulation.ToString(),
                                        eSimulation_XMLAttributes.bIOCardSimulationON.ToString(),
                                        ref m_SystemSimulation.bIOCardSimulationON) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Simulation Configuratin: " + eSimulation_XMLElements.Simulation.ToString() + "->" +
                                         eSimulation_XMLAttributes.bIOCardSimulationON.ToString());
                return false;
            }

            // Auto focus information
            if (GetAttributeValue(eAutoFocus_XMLElements.AutoFocus.ToString(),
                                        eAutoFocus_XMLAttributes.bAutoFocusON.ToString(),
                                        ref m_AutoFocusControl.bAutoFocusON) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve AutoFocus Configuratin: " + eAutoFocus_XMLElements.AutoFocus.ToString() + "->" +
                                         eAutoFocus_XMLAttributes.bAutoFocusON.ToString());
                return false;
            }

            if (GetAttributeValue(eAutoFocus_XMLElements.AutoFocus.ToString(),
                                        eAutoFocus_XMLAttributes.bUseGridAlgorithm.ToString(),
                                        ref m_AutoFocusControl.bUseGridAlgorithm) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve UseGridAlgorithm Configuratin: " + eAutoFocus_XMLElements.AutoFocus.ToString() + "->" +
                                         eAutoFocus_XMLAttributes.bUseGridAlgorithm.ToString());
                return false;
            }

            if (GetAttributeValue(eAutoFocus_XMLElements.AutoFocus.ToString(),
                                        eAutoFocus_XMLAttributes.bSaveToFile.ToString(),
                                        ref m_AutoFocusControl.bSaveToFile) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve AutoFocus Configuratin: " + eAutoFocus_XMLElements.AutoFocus.ToString() + "->" +
                                         eAutoFocus_XMLAttributes.bSaveToFile.ToString());
                return false;
            }

            // Auto exposure information
            if (GetAttributeValue(eAutoExposure_XMLElements.AutoExposure.ToString(),
                                        eAutoExposure_XMLAttributes.bAutoExposureON.ToString(),
                                        ref m_AutoExposureControl.bAutoExposureON) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve AutoExposure Configuratin: " + eAutoExposure_XMLElements.AutoExposure.ToString() + "->" +
                                         eAutoExposure_XMLAttributes.bAutoExposureON.ToString());
                return false;
            }

            if (GetAttributeValue(eAutoExposure_XMLElements.AutoExposure.ToString(),
                eAutoExposure_XMLAttributes.dMaximumExposureTime.ToString(),
                ref m_AutoExposureControl.dMaximumExposureTime) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve AutoExposure Configuratin: " + eAutoExposure_XMLElements.AutoExposure.ToString() + "->" +
                                         eAutoExposure_XMLAttributes.dMaximumExposureTime.ToString());
                return false;
            }

            if (GetAttributeValue(eAutoExposure_XMLElements.AutoExposure.ToString(),
                                        eAutoExposure_XMLAttributes.dMinimumExposureTime.ToString(),
                                        ref m_AutoExposureControl.dMinimumExposureTime) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve AutoExposure Configuratin: " + eAutoExposure_XMLElements.AutoExposure.ToString() + "->" +
                                         eAutoExposure_XMLAttributes.dMinimumExposureTime.ToString());
                return false;
            }

            // Any configured minimum of 0.099 or more is replaced by 0.05: a value of 0.1 becomes
            // 0.05, while 0.098 is kept as read.
            if (m_AutoExposureControl.dMinimumExposureTime >= 0.099)
            {
                m_AutoExposureControl.dMinimumExposureTime = 0.05;
            }

            // System Log control information
            if (GetAttributeValue(eLogControl_XMLElements.SystemLogControl.ToString(),
                                        eLogControl_XMLAttributes.bLogToFile.ToString(),
                                        ref m_SystemLogControl.bLogToFile) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve System Log Control Configuratin: " + eLogControl_XMLElements.SystemLogControl.ToString() + "->" +
                                         eLogControl_XMLAttributes.bLogToFile.ToString());
                return false;
            }

            if (GetAttributeValue(eLogControl_XMLElements.SystemLogControl.ToString(),
                                        eLogControl_XMLAttributes.bViewWindow.ToString(),
                                        ref m_SystemLogControl.bViewWindow) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve System Log Control Configuratin: " + eLogControl_XMLElements.SystemLogControl.ToString() + "->" +
                                         eLogControl_XMLAttributes.bViewWindow.ToString());
                return false;
            }
            // Error Log control information
            if (GetAttributeValue(eLogControl_XMLElements.ErrorLogControl.ToString(),
                                        eLogControl_XMLAttributes.bLogToFile.ToString(),
                                        ref m_ErrorLogControl.bLogToFile) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Error Log Control Configuratin: " + eLogControl_XMLElements.ErrorLogControl.ToString() + "->" +
                                         eLogControl_XMLAttributes.bLogToFile.ToString());
                return false;
            }
            if (GetAttributeValue(eLogControl_XMLElements.ErrorLogControl.ToString(),
                                        eLogControl_XMLAttributes.bViewWindow.ToString(),
                                        ref m_ErrorLogControl.bViewWindow) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Error Log Control Configuratin: " + eLogControl_XMLElements.ErrorLogControl.ToString() + "->" +
                                         eLogControl_XMLAttributes.bViewWindow.ToString());
                return false;
            }

            // StrValue is reused for the interpolation and extrapolation reads; each value is
            // turned into an enum before the next read overwrites it.
            string StrValue = "";
            // Read Waveleng Offset Table approximation method
            if (GetAttributeValue(eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString(),
                                   eFocusWavelengthOffsetsXmlAttributes.InterpolationMethod.ToString(),
                                   ref StrValue) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve " + eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString() + "->" +
                                                                                                     eFocusWavelengthOffsetsXmlAttributes.InterpolationMethod.ToString());
                return false;
            }
            // Only the exact, case-sensitive names First and Auto are accepted; any other text,
            // such as auto in lower case, fails the whole read.
            if (string.Compare(StrValue, eApproximationMethod.First.ToString()) == 0)
            {
                m_FocusWavelengthOffsets.InterpolationMethod = eApproximationMethod.First;
            }
            else if (string.Compare(StrValue, eApproximationMethod.Auto.ToString()) == 0)
            {
                m_FocusWavelengthOffsets.InterpolationMethod = eApproximationMethod.Auto;
            }
            else
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Unknown InterpolationMethod in " + eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString() + "->" +
                                                                                                     eFocusWavelengthOffsetsXmlAttributes.InterpolationMethod.ToString());
                return false;
            }

            // Read Waveleng Offset Table extrapolation method
            if (GetAttributeValue(eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString(),
                                   eFocusWavelengthOffsetsXmlAttributes.ExtrapolationMethod.ToString(),
                                   ref StrValue) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve " + eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString() + "->" +
                                                                                                     eFocusWavelengthOffsetsXmlAttributes.ExtrapolationMethod.ToString());
                return false;
            }
            if (string.Compare(StrValue, eApproximationMethod.First.ToString()) == 0)
            {
                m_FocusWavelengthOffsets.ExtrapolationMethod = eApproximationMethod.First;
            }
            else if (string.Compare(StrValue, eApproximationMethod.Auto.ToString()) == 0)
            {
                m_FocusWavelengthOffsets.ExtrapolationMethod = eApproximationMethod.Auto;
            }
            else
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Unknown ExtrapolationMethod in " + eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString() + "->" +
                                                                                                     eFocusWavelengthOffsetsXmlAttributes.ExtrapolationMethod.ToString());
                return false;
            }

            // Read Waveleng Offset Table size
            int WaveLengthOffsetTableSize = 0;
            if (GetAttributeValue(eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString(),
                                   eFocusWavelengthOffsetsXmlAttributes.iNumberOfOffsets.ToString(),
                                   ref WaveLengthOffsetTableSize) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve " + eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString() + "->" +
                                                                                                     eFocusWavelengthOffsetsXmlAttributes.iNumberOfOffsets.ToString());
                return false;
            }
            // A size of zero or less is rejected, so the offset table always has at least one
            // entry when this method succeeds.
            if (WaveLengthOffsetTableSize < 1)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve " + eFocusWavelengthOffsetsXmlElements.FocusWavelengthOffsets.ToString() + "->" +
                                                                                                     eFocusWavelengthOffsetsXmlAttributes.iNumberOfOffsets.ToString() +
                                                                                                     " iNumOfWaveLengthOffset = 0");
                return false;
            }

            m_FocusWavelengthOffsets.iNumberOfOffsets = WaveLengthOffsetTableSize;

            // Fresh arrays replace any from an earlier read, and each index is then filled by
            // reference from the XML.
            m_FocusWavelengthOffsets.WaveLengthOffsets.dOffsetArray = new double[WaveLengthOffsetTableSize];
            m_FocusWavelengthOffsets.WaveLengthOffsets.dWavelengthArray = new double[WaveLengthOffsetTableSize];

            // Read waveleng and offset table
            string StrElement;
            for (int iCnt = 0; iCnt < WaveLengthOffsetTableSize; iCnt++)
            {
                // Elements are numbered from 1 while array slots start at 0: with a size of 3,
                // Offset1, Offset2 and Offset3 fill indexes 0, 1 and 2, and a missing Offset2 ends
                // the read with indexes 1 and 2 still 0.
                StrElement = eFocusWavelengthOffsetsXmlElements.Offset.ToString() + (iCnt + 1).ToString();
                if (GetAttributeValue(StrElement,
                                       eFocusWavelengthOffsetsXmlAttributes.dWavelength.ToString(),
                                       ref m_FocusWavelengthOffsets.WaveLengthOffsets.dWavelengthArray[iCnt]) == false)
                {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve " + StrElement + "->" +
                                                                                                         eFocusWavelengthOffsetsXmlAttributes.dWavelength.ToString());
                    return false;
                }

                if (GetAttributeValue(StrElement,
                                       eFocusWavelengthOffsetsXmlAttributes.dOffset.ToString(),
                                       ref m_FocusWavelengthOffsets.WaveLengthOffsets.dOffsetArray[iCnt]) == false)
                {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve " + StrElement + "->" +
                                                                                                         eFocusWavelengthOffsetsXmlAttributes.dOffset.ToString());
                    return false;
                }
            }

            // The count comes from the NumberOfInputs attribute of the Monitor element; zero or a
            // negative count skips the loop and leaves the list empty.
            int numInputs = 0;
            if (GetAttributeValue("Monitor", "NumberOfInputs", ref numInputs) == false) {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve # of monitoring inputs");
                return false;
            }
            // Set when any input is named exactly Vacuum, with case mattering.
            bool bVacuum = false;
            // Inputs are read from Input1 to InputN, each with every attribute required. Each
            // input is appended to monitorInputs. The list is cleared first.
            monitorInputs.Clear();
            for (int i = 0; i < numInputs; i++) {
                // A new MonitorInput on each pass, so no two list entries share an instance.
                MonitorInput mi = new MonitorInput();
                string sTemp = "";
                if (GetAttributeValue("Input" + (i + 1).ToString(), "Type", ref sTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input Type");
                    return false;
                }
                // Enum.Parse is case-sensitive here and throws on text it cannot match; the catch
                // turns that into a logged failure and a false return instead of an exception.
                try {
                    mi.Type = (MonitorInputType)Enum.Parse(typeof(MonitorInputType), sTemp);
                } catch {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Invalid Input Type - " + sTemp);
                    return false;
                }
                // sTemp and dTemp are reused for every attribute; each value is copied into mi
                // before the next read, so one attribute never carries into another.
                double dTemp = 0;
                if (GetAttributeValue("Input" + (i + 1).ToString(), "Name", ref sTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input Name");
                    return false;
                }
                mi.Name = sTemp;
                if (GetAttributeValue("Input" + (i + 1).ToString(), "Scale", ref dTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input Scale");
                    return false;
                }
                mi.Scale = dTemp;
                if (GetAttributeValue("Input" + (i + 1).ToString(), "Offset", ref dTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input Offset");
                    return false;
                }
                mi.Offset = dTemp;
                if (GetAttributeValue("Input" + (i + 1).ToString(), "Min", ref dTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input Min");
                    return false;
                }
                mi.Min = dTemp;
                if (GetAttributeValue("Input" + (i + 1).ToString(), "Max", ref dTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input Max");
                    return false;
                }
                mi.Max = dTemp;
                if (GetAttributeValue("Input" + (i + 1).ToString(), "WarningMin", ref dTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input Warning Min");
                    return false;
                }
                mi.WarningMin = dTemp;
                if (GetAttributeValue("Input" + (i + 1).ToString(), "WarningMax", ref dTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input Warning Max");
                    return false;
                }
                mi.WarningMax = dTemp;
                if (GetAttributeValue("Input" + (i + 1).ToString(), "NIPath", ref sTemp) == false) {
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to retrieve Input NI path");
                    return false;
                }
                mi.NIPath = sTemp;
                if (mi.Name == "Vacuum") bVacuum = true;
                // Appended only after all nine attributes were read, so a failure partway through
                // an input leaves the earlier inputs in the list and drops the partial one.
                monitorInputs.Add(mi);
            }
            // Only logs; the method goes on to return true whether or not a Vacuum input was
            // found.
            if (!bVacuum) Logger.Log.AppendError(eAcqERROR.eERR_READ_SYSTEM_CFG_FILE, "Failed to find Vacuum Input");


            return true;
        }
        #endregion

        /// <summary>
        /// Returns the SystemID from the header stored by ReadSystemParameters.
        /// </summary>
        public string GetSystemID()
        {
            return m_HeaderInfo.SystemID;
        }

        /// <summary>
        /// Returns false on a mismatch without touching any file; the comparison lowers both sides,
        /// so a SystemID of abc01 matches a computer name of ABC01.
        /// </summary>
        public bool IsSystemIDMatch()
        {
            // If System ID is not maching, then return error
            string StrNetBios = SystemInformation.ComputerName;
            int iCompare = string.Compare(GetSystemID().ToLower(), StrNetBios.ToLower());
            if (iCompare != 0) return false;

            // We are done about reading the System XML file. Copy over the last good XML file
            if (File.Exists(XML_FILE_PATH.strSystemXmlFile_LastGoodOne) == true)
            {
                // File.Copy with overwrite fails on a read-only destination, so the attributes are
                // reset to Normal first.
                File.SetAttributes(XML_FILE_PATH.strSystemXmlFile_LastGoodOne, FileAttributes.Normal);
            }
            // Overwrites the last-good copy with the file just checked; exceptions from the copy
            // are not caught here and reach the caller.
            File.Copy(XML_FILE_PATH.strSystemXmlFile, XML_FILE_PATH.strSystemXmlFile_LastGoodOne, true);

            return true;
        }

        /// <summary>
        /// Fills the caller's config field by field through ref, logging
        /// eERR_READ_BARCODE_READER_CFG and returning false at the first missing or rejected value;
        /// fields set before a failure keep their new values.
        /// </summary>
        public bool GetBarcodeSerialPortSetting(ref BarcodeReaderSerialPortConfig ObjBarcodeReaderSerialPortConfig)
        {
            if (GetAttributeValue(eBarcode_Reader_XMLElements.Barcode_Reader.ToString(),
                                        eBarcode_Reader_XMLAttributes.SerialPortName.ToString(),
                                        ref ObjBarcodeReaderSerialPortConfig.SerialPortName) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_BARCODE_READER_CFG, "Failed to retrieve Barcode Reader Configuratin: " + eBarcode_Reader_XMLElements.Barcode_Reader.ToString() + "->" +
                                         eBarcode_Reader_XMLAttributes.SerialPortName.ToString());
                return false;
            }

            if (GetAttributeValue(eBarcode_Reader_XMLElements.Barcode_Reader.ToString(),
                                        eBarcode_Reader_XMLAttributes.BaudRate.ToString(),
                                        ref ObjBarcodeReaderSerialPortConfig.iBaudRate) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_BARCODE_READER_CFG, "Failed to retrieve Barcode Reader Configuratin: " + eBarcode_Reader_XMLElements.Barcode_Reader.ToString() + "->" +
                                         eBarcode_Reader_XMLAttributes.BaudRate.ToString());
                return false;
            }

            if (GetAttributeValue(eBarcode_Reader_XMLElements.Barcode_Reader.ToString(),
                                        eBarcode_Reader_XMLAttributes.DataBits.ToString(),
                                        ref ObjBarcodeReaderSerialPortConfig.iDataBits) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_BARCODE_READER_CFG, "Failed to retrieve Barcode Reader Configuratin: " + eBarcode_Reader_XMLElements.Barcode_Reader.ToString() + "->" +
                                         eBarcode_Reader_XMLAttributes.DataBits.ToString());
                return false;
            }

            // Get Stop Bits
            int iTempValue = -1;
            if (GetAttributeValue(eBarcode_Reader_XMLElements.Barcode_Reader.ToString(),
                                        eBarcode_Reader_XMLAttributes.StopBits.ToString(),
                                        ref iTempValue) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_BARCODE_READER_CFG, "Failed to retrieve Barcode Reader Configuratin: " + eBarcode_Reader_XMLElements.Barcode_Reader.ToString() + "->" +
                                         eBarcode_Reader_XMLAttributes.StopBits.ToString());
                return false;
            }
            // The XML gives the stop bits as a number matched against System.IO.Ports.StopBits
            // values: 0, 1 and 2 map to None, One and Two, and 15 maps to OnePointFive; any other
            // number, including 3, is rejected.
            switch (iTempValue)
            {
                case (int)StopBits.None:
                    ObjBarcodeReaderSerialPortConfig.StopBits = StopBits.None;
                    break;
                case (int)StopBits.One:
                    ObjBarcodeReaderSerialPortConfig.StopBits = StopBits.One;
                    break;
                case 15:
                    ObjBarcodeReaderSerialPortConfig.StopBits = StopBits.OnePointFive;
                    break;
                case (int)StopBits.Two:
                    ObjBarcodeReaderSerialPortConfig.StopBits = StopBits.Two;
                    break;
                default:
                    Logger.Log.AppendError(eAcqERROR.eERR_READ_BARCODE_READER_CFG, "Incorrect Barcode Reader Configuratin: " + eBarcode_Reader_XMLElements.Barcode_Reader.ToString() + "->" +
                                             eBarcode_Reader_XMLAttributes.StopBits.ToString() + "= " + iTempValue.ToString() + " bits.");
                    return false;
            }

            // Get Parity
            string StrElementName = "";
            if (GetAttributeValue(eBarcode_Reader_XMLElements.Barcode_Reader.ToString(),
                                        eBarcode_Reader_XMLAttributes.Parity.ToString(),
                                        ref StrElementName) == false)
            {
                Logger.Log.AppendError(eAcqERROR.eERR_READ_BARCODE_READER_CFG, "Failed to retrieve Barcode Reader Configuratin: " + eBarcode_Reader_XMLElements.Barcode_Reader.ToString() + "->" +
                                         eBarcode_Reader_XMLAttributes.Parity.ToString());
                return false;
            }

            // Names are compared exactly and case-sensitively against the five
            // System.IO.Ports.Parity names.
            if (string.Compare(StrElementName, "None") == 0)
            {
                ObjBarcodeReaderSerialPortConfig.Parity = Parity.None;
            }
            else if (string.Compare(StrElementName, "Even") == 0)
            {
                ObjBarcodeReaderSerialPortConfig.Parity = Parity.Even;
            }
            else if (string.Compare(StrElementName, "Odd") == 0)
            {
                ObjBarcodeReaderSerialPortConfig.Parity = Parity.Odd;
            }
            else if (string.Compare(StrElementName, "Mark") == 0)
            {
                ObjBarcodeReaderSerialPortConfig.Parity = Parity.Mark;
            }
            else if (string.Compare(StrElementName, "Space") == 0)
            {
                ObjBarcodeReaderSerialPortConfig.Parity = Parity.Space;
            }
            return true;
        }


        /// <summary>
        /// The spectral cross-talk of Systems.SystemConfigManager under the name the analysis engine
        /// framework uses (SystemConfigManager.SpectralCrossTalk).
        /// </summary>
        public class SpectralCrossTalk : global::Systems.SystemConfigManager.SpectralCrossTalk { }

        #region Singleton
        /// <summary>
        /// Guards both creation and release of the instance, which is held as object and cast back
        /// in GetSingleton.
        /// </summary>
        private static object syncLock = new object();
        private static object instance = null;
        /// <summary>
        /// Created once when the class is first used; ReleaseSingleton sets both to null and
        /// nothing in this class creates them again, so after a release the static log-control
        /// properties return null even after a new instance exists.
        /// </summary>
        private static CSystemLogControl m_SystemLogControl = new CSystemLogControl();
        private static CErrorLogControl m_ErrorLogControl = new CErrorLogControl();

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once an instance exists, and the
        /// inner test stops two threads that both saw null from each building a manager. Each new
        /// manager's constructor also resets the application folder paths.
        /// </summary>
        public static SystemConfigManager GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new SystemConfigManager();
                    }
                }
            }
            return (SystemConfigManager)instance;
        }

        /// <summary>
        /// Drops the shared instance so the next GetSingleton builds a fresh, unparsed manager that
        /// must run ReadSystemParameters again; the static simulation, focus and exposure settings
        /// are not cleared and keep their last values.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
                m_SystemLogControl = null;
                m_ErrorLogControl = null;
            }
        }
        #endregion
    }
}
